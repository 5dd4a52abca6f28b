/*
 * Builds a special armory room at a random spot in a dungeon level. The room is a 10x10 walled
 * square with gaps in its outer wall that become expansion seeds, and inside it sits a small
 * walled vault entered through one door, holding gear racks and a champion boss, with more gear
 * racks and extra encounter groups placed around it. CreateSpecialRoomType first stores the corner
 * and the level in fields. The private helpers RoomCT, PlaceGearRack and PromoteToArmoryBoss then
 * work from those fields in room-relative offsets, so they can only run after that assignment.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class dmRoom_DungeonArmory : dmDungeonRoom
    {
        /// <summary>
        /// Top-left tile of the room in level coordinates; the helpers add their local 0 to 9
        /// offsets to it.
        /// </summary>
        private int xCorner;
        private int yCorner;
        /// <summary>
        /// The level the room is carved into; it is set in CreateSpecialRoomType and read by RoomCT
        /// and PlaceGearRack.
        /// </summary>
        private dmDungeonLevel level;

        // --------------------------------

        public dmRoom_DungeonArmory()
        {
            init();
        }

        // --------------------------------
        
        protected override void init()
        {
            base.init();

            // The room counts as already lit with ambient light, and stairs are not to be placed
            // in it.
            bRoomHasBeenLit = true;
            bRoomHasAmbientLight = true;
            bHasPurpose = true;

            bForbidStairs = true;

            // The saved class name is the exact name of this class.
            strClassNameForSaving = "dmRoom_DungeonArmory";
        }

        // --------------------------------

        public override void PostLoadCleanup( dmDungeonLevel owningLevel )
        {
        }

        // --------------------------------

        public override void CreateSpecialRoomType( int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel )
        {
            // Room is built as a 10x10 square
            xCorner = 5 + dmUtilities.RandomInt() % (iWorldSizeX - 30);
            // For a non-negative roll, the corner lands between 5 and size minus 26, so a width of
            // 100 gives 5 to 74 and the whole square stays inside the map.
            yCorner = 5 + dmUtilities.RandomInt() % (iWorldSizeY - 30);

            level = owningLevel;

            dmGame gamePtr = dmUtilities.theGame;

            int iMaxX = xCorner + 9;
            int iMaxY = yCorner + 9;

            for( int x = xCorner; x <= iMaxX; x++ )
            {
                for( int y = yCorner; y <= iMaxY; y++ )
                {
                    TerrainType newTerr = TerrainType.TT_FLOOR;

                    // Only the outer ring at local 0 and 9 becomes wall, and the 8x8 interior
                    // stays floor.
                    if( x == xCorner || x == iMaxX || y == yCorner || y == iMaxY )
                    {
                        newTerr = TerrainType.TT_WALL;
                    }

                    WorldTile curTile = owningLevel.GetTile( x, y );

                    owningLevel.ChangeTileToArchetype( x, y, newTerr, false );

                    tilesInRoom.Add( curTile.iTileID ); // list of idx's of our tiles
                    // Each of the 100 tiles is recorded in the room's tile list and tagged with
                    // this room's ID.
                    curTile.iOwningRoom = iRoomID;
                }
            }

            // Two gaps on each outer side become base terrain, and RoomCT also marks each one as
            // an expansion seed for this room.
            RoomCT( 0, 3, TerrainType.TT_DUNGEON_BASE );
            RoomCT( 0, 6, TerrainType.TT_DUNGEON_BASE );
            RoomCT( 9, 3, TerrainType.TT_DUNGEON_BASE );
            RoomCT( 9, 6, TerrainType.TT_DUNGEON_BASE );
            RoomCT( 2, 0, TerrainType.TT_DUNGEON_BASE );
            RoomCT( 7, 0, TerrainType.TT_DUNGEON_BASE );
            RoomCT( 2, 9, TerrainType.TT_DUNGEON_BASE );
            RoomCT( 7, 9, TerrainType.TT_DUNGEON_BASE );

            RoomCT( 1, 4, TerrainType.TT_WALL );
            RoomCT( 1, 5, TerrainType.TT_WALL );
            RoomCT( 8, 4, TerrainType.TT_WALL );
            RoomCT( 8, 5, TerrainType.TT_WALL );
            RoomCT( 2, 2, TerrainType.TT_WALL );
            RoomCT( 7, 2, TerrainType.TT_WALL );
            RoomCT( 2, 7, TerrainType.TT_WALL );
            RoomCT( 7, 7, TerrainType.TT_WALL );
            // These four pieces and the loop below close a wall ring from (3,3) to (6,6) around
            // the 2x2 vault at (4,4), (5,4), (4,5) and (5,5).
            RoomCT( 3, 4, TerrainType.TT_WALL );
            RoomCT( 6, 4, TerrainType.TT_WALL );
            RoomCT( 3, 5, TerrainType.TT_WALL );
            RoomCT( 6, 5, TerrainType.TT_WALL );

            for( int i = 3; i <= 6; i++ )
            {
                RoomCT( i, 3, TerrainType.TT_WALL );
                RoomCT( i, 6, TerrainType.TT_WALL );
            }

            // The vault's only opening is cut at local (5,6) in the ring's lower side, and the
            // level's door actor is placed there.
            level.ChangeTileToArchetype( xCorner + 5, yCorner + 6, TerrainType.TT_FLOOR, false );

            dmActor tempPtr = gamePtr.SpawnActorFromArchetype( level.dunData.doorType );

            level.AddObjectToTile( tempPtr, xCorner + 5, yCorner + 6 );

            // Place gear racks
            PlaceGearRack( 4, 4, 100, 4 );
            // The rack at (4,4) inside the vault gets a chance of 100 and a threat bonus of 4. The
            // rest, one more inside the vault and four outside it, get 50 and 0.
            PlaceGearRack( 5, 4, 50, 0 );
            PlaceGearRack( 3, 2, 50, 0 );
            PlaceGearRack( 6, 2, 50, 0 );
            PlaceGearRack( 3, 7, 50, 0 );
            PlaceGearRack( 6, 7, 50, 0 );

            // Place a boss guardian from the monster tables, promoted to champion
            string myGenericGuardian = dmUtilities.GetTableEntry( "generic_humanoid_boss", level.DetermineThreatFromLocation( 0, 0 ), null );
            
            // The spawned actor is cast to dmMonster, so the table entry must name a monster
            // archetype. The boss stands at vault tile (5,5), just inside the door.
            dmMonster bossMonster = (dmMonster)gamePtr.SpawnActorFromArchetype( myGenericGuardian );
			level.AddObjectToTile( bossMonster, xCorner + 5, yCorner + 5 );

            PromoteToArmoryBoss( bossMonster );

            // Put in some random guardians
            dmUtilities.PlaceEncounterInArea( level.dunData.strEncounterTable, level.GetTile( xCorner + 4, yCorner + 4 ), 4, 4, level );
            // Three separate calls place three encounter rolls from the level's table, each given
            // the same anchor tile at local (4,4) and a size of 4 by 4.
            dmUtilities.PlaceEncounterInArea( level.dunData.strEncounterTable, level.GetTile( xCorner + 4, yCorner + 4 ), 4, 4, level );
            dmUtilities.PlaceEncounterInArea( level.dunData.strEncounterTable, level.GetTile( xCorner + 4, yCorner + 4 ), 4, 4, level );
        }

        // --------------------------------

        private void RoomCT(int x, int y, TerrainType terrain)
        {
            // Offsets are relative to the stored corner, so (9,3) with a corner of (20,30) changes
            // tile (29,33).
            level.ChangeTileToArchetype( xCorner + x, yCorner + y, terrain, false );

            if( terrain == TerrainType.TT_DUNGEON_BASE )
            {
                level.MarkAsExpansionSeed( xCorner + x, yCorner + y, iRoomID );
            }
        }

        // --------------------------------

        private void PromoteToArmoryBoss( dmMonster monstar )
        {
            dmGame game = dmUtilities.theGame;

            monstar.PromoteToChampion( game, true );
            // The archetype fetched as "perk_armory_boss" is cast through object to dmPerk and
            // given to the promoted monster.
            monstar.AssignPerk( (dmPerk)(object)game.GetGameSystemDataArchetype( "perk_armory_boss" ) );

            // A fixed prefix is put in front of the monster's current name.
            monstar.Name = "ী ॹ ́ ϔ " + monstar.Name;
        }

        // --------------------------------

        private void PlaceGearRack( int x, int y, int iChance, int iThreatBonus )
        {
            dmGame game = dmUtilities.theGame;
            dmGearRack theRack = null;

			// On 1d10, rolls of 1 to 5 give an armor rack and 6 to 10 a weapon rack, an even
			// split.
			if( dmUtilities.RollDice( "1d10" ) <= 5 )
			{
				theRack = (dmGearRack)game.SpawnActorFromArchetype("usable_armor_rack");
			}
			else
			{
				theRack = (dmGearRack)game.SpawnActorFromArchetype("usable_weapon_rack");			
			}

            theRack.iChanceOfItem = iChance;
            theRack.iThreatModifier = iThreatBonus;
            // Location is set to the same tile that AddObjectToTile receives below.
            theRack.Location = new LocValue( xCorner + x, yCorner + y );

            level.AddObjectToTile( theRack, xCorner + x, yCorner + y );
        }

        // --------------------------------
        
        private void PlaceBookshelf( int x, int y, dmDungeonLevel owningLevel )
        {
            dmBookshelf newBookRack = (dmBookshelf)dmUtilities.theGame.SpawnActorFromArchetype( "usable_bookshelf" );

            // Unlike in PlaceGearRack, x and y here are level coordinates rather than offsets from
            // the corner, and the level comes in as a parameter instead of from the field.
            newBookRack.Location = new LocValue( x, y );

            owningLevel.AddObjectToTile( newBookRack, owningLevel.GetTile(newBookRack.Location) );
        }        
    }
}
