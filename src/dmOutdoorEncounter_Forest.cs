/*
 * Builds a 60 by 60 forest map by scattering trees, bushes and rocks over open ground. It then
 * carves rough clearings around a list of centers, draws plains lines between each pair of
 * centers, and places an encounter in every clearing but the first. clearingCenters is filled in
 * GenerateWorld and read by PlaceEncountersInField, so encounters can only be placed after
 * generation. The save and load overrides add nothing to the base format, so the center list does
 * not survive a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace DungeonMans
{
    // forest clearing encounter
    public class dmOutdoorEncounter_Forest : dmOutdoorEncounter
    {
        /// <summary>
        /// Centers in order are the west edge, the east edge, the start location and seven random
        /// points. Index 0 is skipped when encounters are placed.
        /// </summary>
        List<LocValue> clearingCenters;

        override public void InitializeFromData(dmGame theGame)
        {
            // A fixed 60 by 60 map gives 3600 tiles.
            iWorldSizeX = 60;
            iWorldSizeY = 60;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        /// <summary>
        /// Half the rolls return a variant from 0 to 3 and the other half from 0 to 5, so 0 to 3
        /// each come up about 5/24 of the time and 4 and 5 about 1/12.
        /// </summary>
        override protected int GetOutdoorWildGrassTileVariance()
        {
            if (dmUtilities.RandomInt() % 10 < 5)
            {
                return dmUtilities.RandomInt() % 4;
            }

            return dmUtilities.RandomInt() % 6;
        }

        override public void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName,
                                                    int _floorNum, string strGenData, int iBaseThreat)
        {
            
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
            

            FillWithOpenGround();


            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
            AddObjectToTile(gatewayOutOfArea, 0, 0);                

            if (theGame.oe_startCondition == OverworldEncounterStartCondition.normal)
            {
                // A normal start sits near the west edge; any other start condition puts the hero
                // at x 30.
                startLocation = new LocValue(5, (iWorldSizeY / 2));
            }
            else
            {
                startLocation = new LocValue(30, (iWorldSizeY / 2)); // coming though teleport
            }

           
             // Each tile stays bare 15% of the time. Otherwise r runs 1 to 10: 1 to 7 gives a
             // tree, 8 a bush, 9 or 10 a rock. Overall that is about 59.5% trees, 8.5% bushes and
             // 17% rocks.
             for (int i = 0; i < iMaxTiles; i++)
            {
                if (dmUtilities.RandomDouble() < .15)
                {
                    continue;
                }

                WorldTile w = GetTile(i);

                int r = (dmUtilities.RandomInt() % 10) + 1;
    
                if (r < 8)
                {
                    AddTree(w);
                }
                else if (r < 9)
                {
                    SpawnActorProp(w, "outdoor_bush");
                }
                else
                {
                    SpawnActorProp(w, "outdoor_rock");
                }
            }

             clearingCenters = new List<LocValue>();
            // On this 60 by 60 map the edge centers are (4, 30) and (55, 30).
            clearingCenters.Add(new LocValue(4, iWorldSizeY / 2));
            clearingCenters.Add(new LocValue(iWorldSizeX - 5, iWorldSizeY / 2));
            clearingCenters.Add(startLocation);

            for (int i = 0; i < 7; i++)
            {
                // RandomInt % 48 plus 4 puts random centers at 4 to 51 on each axis.
                int rx = (dmUtilities.RandomInt() % (iWorldSizeX - 12)) + 4;
                int ry = (dmUtilities.RandomInt() % (iWorldSizeY - 12)) + 4;

                clearingCenters.Add(new LocValue(rx, ry));
            }

            foreach (LocValue l in clearingCenters)
            {
                int x = l.X;
                int y = l.Y;

                // remove anyhting from center area
                for (int i = x - 5; i <= x + 5; i++)
                {
                    for (int j = y - 3; j <= y + 3; j++)
                    {
                        WorldTile w = GetTile(i, j);

                        if (w != null)
                        {
                            bool bPurge = false;

                            // round out clearing as you get farther from center
                            if (Math.Abs(x - i) < 2 || Math.Abs(y - j) < 2)
                            {
                                bPurge = true;
                            }
                            else if (dmUtilities.RollDice("1d5") >= Math.Abs(x - i))
                            {
                                bPurge = true;
                            }

                            if (bPurge)
                            {
                                // Each contained object is removed from the game before the tile's
                                // list is emptied.
                                foreach (dmObject a2 in w.ContainedObjects())
                                {
                                    a2.RemoveMeFromGame(theGame);
                                }
                                w.ClearContainedObjectsList();
                            }
                        }
                    }
                }

                // Every center draws a plains line to every other center, so each pair is joined
                // from both ends.
                foreach (LocValue l2 in clearingCenters)
                {
                    if (l2 == l) continue;

                    ConvertLineToTerrain(l, l2, TerrainType.TT_PLAINS, false, false);
                }

            }


            // Encounters are placed only once the clearings are carved.
            PlaceEncountersInField();


            LightEverything(true);
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            return startLocation;            
        }
        public override LocValue GetAmbushPlayerStart()
        {
            // An ambush always starts the hero at (40, 30).
            return new LocValue(40, iWorldSizeY / 2); // coming though teleport
        }

        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {           
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
        }

        /// <summary>
        /// Same tree offset, path and grass pass as the camp, followed by the base variant pass.
        /// </summary>
        public override void ApplyWallAndFloorVariants()
        {                    
            List<int> pathList = new List<int>();

                      
            // look through tiles for trees to swap to the path code so as to endure they get proper 
            // tile variants
            foreach (WorldTile T in worldTileData)
            {
                foreach (dmActor a in T.ContainedObjects())
                {
                    if (a.ArchetypeName == "outdoor_tree_01")
                    {
                        pathList.Add(T.iTileID);

                        a.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice("1d22-2") * -1;
                        a.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice("1d32-16");

                    }
                    
                }

                if (T.iTerrain == TerrainType.TT_FLOOR)
                {
                    T.iXVariance = GetOutdoorWildGrassTileVariance();
                }
            }

            foreach (int z in pathList)
            {
                ChangeTileToArchetype(z, TerrainType.TT_PATH1, true);
            }

            AddPolymorphicActorArcToUpdate("obstacle_barricade");

            base.ApplyWallAndFloorVariants();
        }

        override public void PostLoadMapCleanup(dmGame theGame)
        {
            ApplyWallAndFloorVariants();
            base.PostLoadMapCleanup(theGame);
            GenerateRenderTiles();
        }

        override public void PlaceEncountersInField()
        {
            // Starting at 1 skips the west-edge center. The east edge, the start clearing and the
            // seven random clearings each get an encounter from the dungeon's encounter table,
            // with 2 and 2 as the area arguments.
            for (int i = 1; i < clearingCenters.Count; i++)
            {
                WorldTile w = GetTile(clearingCenters[i]);

                dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, w, 2, 2, this);
            }


            base.PlaceEncountersInField();
            
        }
        
    }
}
