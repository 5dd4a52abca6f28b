using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// A walled 10x10 reading room that a structured dungeon floor may anchor on: bookshelves line
    /// its inner walls and a few encounters guard them.
    /// </summary>
    public class dmRoom_DungeonLibrary : dmDungeonRoom
    {
        private int xCorner;
        private int yCorner;
        private dmDungeonLevel level;

        public dmRoom_DungeonLibrary()
        {
            init();
        }

        protected override void init()
        {
            base.init();

            bRoomHasBeenLit = true;
            bRoomHasAmbientLight = true;
            bHasPurpose = true;
            bForbidStairs = true;

            strClassNameForSaving = "dmRoom_DungeonLibrary";
        }

        public override void PostLoadCleanup( dmDungeonLevel owningLevel )
        {
        }

        public override void CreateSpecialRoomType( int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel )
        {
            xCorner = 5 + dmUtilities.RandomInt() % (iWorldSizeX - 30);
            yCorner = 5 + dmUtilities.RandomInt() % (iWorldSizeY - 30);
            level = owningLevel;

            for( int x = xCorner; x <= xCorner + 9; x++ )
            {
                for( int y = yCorner; y <= yCorner + 9; y++ )
                {
                    bool bWall = x == xCorner || x == xCorner + 9 || y == yCorner || y == yCorner + 9;
                    WorldTile curTile = owningLevel.GetTile( x, y );
                    owningLevel.ChangeTileToArchetype( x, y, bWall ? TerrainType.TT_WALL : TerrainType.TT_FLOOR, false );
                    tilesInRoom.Add( curTile.iTileID );
                    curTile.iOwningRoom = iRoomID;
                }
            }

            // One gap in the middle of each wall leads out and seeds the rest of the floor.
            int[,] gaps = { { 0, 5 }, { 9, 4 }, { 4, 0 }, { 5, 9 } };
            for( int i = 0; i < 4; i++ )
            {
                level.ChangeTileToArchetype( xCorner + gaps[i, 0], yCorner + gaps[i, 1], TerrainType.TT_DUNGEON_BASE, false );
                level.MarkAsExpansionSeed( xCorner + gaps[i, 0], yCorner + gaps[i, 1], iRoomID );
            }

            // Shelves stand along the inside of the north and south walls, clear of the gaps.
            for( int x = 2; x <= 7; x++ )
            {
                if( x != 4 )
                    PlaceBookshelf( x, 1 );
                if( x != 5 )
                    PlaceBookshelf( x, 8 );
            }

            dmUtilities.PlaceEncounterInArea( level.dunData.strEncounterTable, level.GetTile( xCorner + 3, yCorner + 3 ), 4, 4, level );
            dmUtilities.PlaceEncounterInArea( level.dunData.strEncounterTable, level.GetTile( xCorner + 3, yCorner + 3 ), 4, 4, level );
        }

        private void PlaceBookshelf( int x, int y )
        {
            dmBookshelf shelf = (dmBookshelf)dmUtilities.theGame.SpawnActorFromArchetype( "usable_bookshelf" );
            shelf.Location = new LocValue( xCorner + x, yCorner + y );
            level.AddObjectToTile( shelf, xCorner + x, yCorner + y );
        }
    }
}
