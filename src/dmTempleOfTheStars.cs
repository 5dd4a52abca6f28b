/*
 * Builds a 40 by 40 open map with a paved block in the middle and a broken paved strip running
 * south. It adds six tall columns and a stellar anvil that is handed the star orb spawned beside
 * it, then scatters trees over bare plain ground. The hidden exit gateway sits at (0, 0) and the
 * hero starts on the paved strip.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace DungeonMans
{
    public class dmTempleOfTheStars : dmOutdoorEncounter
    {
        /// <summary>
        /// Both fields are set only during generation, where the anvil is linked to the orb.
        /// </summary>
        dmStarshardOrb templeOrb = null;
        dmStellarAnvil anvil = null;

        override public void InitializeFromData(dmGame theGame)
        {
            iWorldSizeX = 40;
            iWorldSizeY = 40;
            
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        override public void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName,
                                                    int _floorNum, string strGenData, int iBaseThreat)
        {

            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);


            FillWithOpenGround();



            // The paved block covers x 16 to 24 and y 15 to 24, 9 tiles wide by 10 tall.
            for (int x = 16; x < 25; x++)
            {
                for (int y = 15; y < 25; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR2, false);
                }
            }
            // The strip covers columns 19 to 21 from y 25 to 39. A RandomInt % 10 value below 4
            // paves a tile, a 40% chance, which leaves gaps.
            for (int x = 19; x <= 21; x++)
            {
                for (int y = 25; y < 40; y++)
                {
                    int z = dmUtilities.RandomInt() % 10;

                    if (z < 4)
                    {
                        ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR2, false);
                    }
                }
            }

            SpawnActorProp(new LocValue(18, 16), "ruin_column_tall");
            SpawnActorProp(new LocValue(22, 16), "ruin_column_tall");
            SpawnActorProp(new LocValue(17, 20), "ruin_column_tall");
            SpawnActorProp(new LocValue(23, 20), "ruin_column_tall");
            SpawnActorProp(new LocValue(18, 24), "ruin_column_tall");
            SpawnActorProp(new LocValue(22, 24), "ruin_column_tall");
            // The casts assume these archetypes spawn these types. The anvil at (20, 21) sits two
            // tiles below the orb at (20, 19).
            anvil = (dmStellarAnvil)SpawnActorProp(new LocValue(20, 21), "stellar_anvil");
            templeOrb = (dmStarshardOrb)SpawnActorProp(new LocValue(20, 19), "temple_star_orb");
            anvil.myOrb = templeOrb;

            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
            gatewayOutOfArea.bDontDrawMe = true;
            AddObjectToTile(gatewayOutOfArea, 0, 0);


            // (20, 35) lies on the southern strip, which the tree loop below keeps clear.
            startLocation = new LocValue(20, 35);

            // 1000 random draws, not 1000 trees: only plain floor tiles with nothing on them get a
            // tree, so paved tiles, props and the hero's start tile stay clear.
            for (int r = 0; r < 1000; r++)
            {
                int r2 = dmUtilities.RandomInt() % iMaxTiles;

                WorldTile w2 = GetTile(r2);

                if (w2.iTerrain == TerrainType.TT_FLOOR && w2.IsEmpty() && w2.Location != startLocation)
                {
                    AddTree(w2);
                }
            }

            LightEverything(true);
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            return startLocation;
        }

        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {           
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

            // Reloaded floor tiles get newly rolled grass variance rather than the values they had
            // when saved.
            for (int i = 0; i < iMaxTiles; i++)
            {
                //we must set vertical varaince on reload
                if (worldTileData[i].iTerrain == TerrainType.TT_FLOOR)
                {
                    worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
                }
            }
        }
    }
}
