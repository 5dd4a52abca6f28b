/*
 * Builds a small outdoor camp map from one of two baked room layouts. Each character of the chosen
 * layout acts as a tile instruction: it can place trees, chance trees, barricades, ranged guards,
 * rolled encounters, barrels, chests, a boss or the hero's start point. The layout name is the
 * only state this class adds. InitializeFromData sizes the map from the room it names, so the name
 * must be set first; GenerateWorld sets it on a new map and ReadFromBinaryFile restores it before
 * handing off to the base reader. Saving writes the name ahead of the base data, and loading reads
 * it back in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace DungeonMans
{
    public class dmOutdoorEncounter_Camp : dmOutdoorEncounter
    {
        /// <summary>
        /// Name of the baked room layout used for this camp. It fixes the map size and tile
        /// contents and is written into the save.
        /// </summary>
        string strBakedAreaName;

        /// <summary>
        /// Returns true unconditionally, so camps always enforce line of sight.
        /// </summary>
        override public bool enforceLOS()
        {
            return true;
        }

        /// <summary>
        /// Takes width and height from the baked room before base initialization, so the tile count
        /// matches the layout; a 20 by 15 room gives 300 tiles.
        /// </summary>
        override public void InitializeFromData(dmGame theGame)
        {
            dmBakedRoomInfo room = theGame.GetSpecialBakedRoom(strBakedAreaName);

            iWorldSizeX = room.iRoomWide;
            iWorldSizeY = room.iRoomTall;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        override public void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName,
                                                    int _floorNum, string strGenData, int iBaseThreat)
        {
            // A 1d10 roll of 1 to 5 picks the first layout and 6 to 10 the second, an even split.
            if (dmUtilities.RollDice("1d10") <= 5)
            {
                strBakedAreaName = "forest_camp_01";
            }
            else
            {
                strBakedAreaName = "forest_camp_02";
            }

            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
            
            // The same index i addresses both this array and room.areaData, so the layout string
            // has to hold iMaxTiles characters.
            worldTileData = new WorldTile[iMaxTiles];

            dmBakedRoomInfo room = theGame.GetSpecialBakedRoom(strBakedAreaName);
            dmOutdoorAreaCampData camp = (dmOutdoorAreaCampData)genData;
            

            // Tiles are row-major: on a 20-wide map tile 25 sits at (5, 1). Every tile starts as
            // the first terrain type from the gen data, explored and fully lit, with hero LOS off.
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);

                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = false;
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1.0f;
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();

                // 'T' always gets a tree, 't' gets one on a 1d100 roll of 40 or less (40%), and
                // any digit gets a barricade prop.
                if(room.areaData[i] == 'T')
                {
                    AddTree(worldTileData[i]);
                }
                else if (room.areaData[i] == 't')
                {
                    if (dmUtilities.RollDice("1d100") <= 40)
                    {
                        AddTree(worldTileData[i]);
                    }
                }
                else if (room.areaData[i] >= '0' && room.areaData[i] <= '9')
                {
                    SpawnActorProp(worldTileData[i], "obstacle_barricade");
                }

            }

            
            List<LocValue> locs = room.GetListOfTilesMarked('f');

            // Each 'r' mark gets one creature of the camp data's ranged archetype.
            locs = room.GetListOfTilesMarked('r');
            foreach (LocValue l in locs)
            {
                SpawnCreature(l, camp.strRangedGuy, 1);
            }
            // Each 'c' mark rolls the camp's encounter table and places the result at that tile,
            // passing 3 and 3 as the area arguments.
            locs = room.GetListOfTilesMarked('c');
            foreach (LocValue l in locs)
            {
                string enc = dmUtilities.RollOnTable(camp.strEncounterTable, 0);
                dmUtilities.PlaceSpecifcEncounterInArea(enc, GetTile(l.X, l.Y), 3, 3, this, l);
            }
            locs = room.GetListOfTilesMarked('p');
            // Each '[' mark gets a short barrel prop.
            locs = room.GetListOfTilesMarked('[');
            foreach (LocValue l in locs)
            {
                SpawnActorProp(l.X, l.Y, "barrel_short");
            }
            locs = room.GetListOfTilesMarked('C');
            // Each 'C' mark gets a chest of the camp's chest type, with "1d3" passed to the chest
            // creation.
            foreach (LocValue l in locs)
            {
                CreateTreasureChestAtLocation(l, camp.chestType, "1d3");

            }

            locs = room.GetListOfTilesMarked('B');
            foreach (LocValue l in locs)
            {
                // The boss is promoted to champion at the greater of its level plus one and the
                // location's threat. A level 4 boss at threat 7 is promoted at 7; at threat 3 it
                // is promoted at 5.
                dmCreature boss = SpawnCreature(l, camp.bossArchetype, -1);
                boss.PromoteToChampion(dmUtilities.theGame, true, Math.Max(boss.iLevel + 1, DetermineThreatFromLocation()));

                // A boss with this tag has a 1 in 10 chance to take the class name of a rejected
                // applicant record, which is then flagged as used. If no record comes back, the
                // boss keeps its own name.
                if (boss.tags.Contains("can_be_rejected_pc"))
                {
                    // randomly swap that guy
                    if (dmUtilities.RollDice("1d10") == 1)
                    {
                        RecordOfPlayerCharacter applicant = dmGazetteer.GetRandomUnusedRejectedApplicant();
                        if (applicant != null)
                        {
                            boss.Name = applicant.strClassName;
                            applicant.bIsUsedInWorld = true;
                        }
                    }
                }
            }


            // The exit gateway sits hidden on tile (0, 0) rather than at a visible spot on the
            // map.
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
            gatewayOutOfArea.bDontDrawMe = true;
            AddObjectToTile(gatewayOutOfArea, 0, 0);                


            // The start point comes from the layout's 's' mark, and GetStartLocation returns it
            // whichever gateway is passed in.
            startLocation = room.GetLocationOfTileMarked('s');
            

            LightEverything(true);
            ApplyWallAndFloorVariants();
            // Render tiles are built after the variant pass, because that pass turns tree tiles
            // into path terrain.
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            return startLocation;
        }


        /// <summary>
        /// Save format is an Int32 character count followed by the characters. ReadFromBinaryFile
        /// reads the same two fields in the same order before the base data.
        /// </summary>
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {          
            // my name length
            w.Write(strBakedAreaName.Length);

            char[] nameChars = strBakedAreaName.ToCharArray();

            // my name
            w.Write(nameChars);

            base.WriteToBinaryFile(ref w);

        }

        /// <summary>
        /// The name is read first so the base reader sits at the right offset. Grass variance is
        /// then rolled fresh for floor tiles, so their look can differ from before the save.
        /// </summary>
        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            // my name
            int nameLength = r.ReadInt32();
            char[] nameChars = r.ReadChars(nameLength);
            strBakedAreaName = new string(nameChars);

            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

            for (int i = 0; i < iMaxTiles; i++)
            {
                //we must set vertical varaince on reload
                if (worldTileData[i].iTerrain == TerrainType.TT_FLOOR)
                {
                    worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
                }
            }
        }

        // used to properly update stuff after a load from the old format
        // eg adding new values to old gateways..
        override public void PostLoadMapCleanup(dmGame theGame)
        {
            // Variants are applied before the base cleanup, and render tiles are rebuilt last so
            // they reflect both.
            ApplyWallAndFloorVariants();
            base.PostLoadMapCleanup(theGame);
            GenerateRenderTiles();
        }

         /// <summary>
         /// Each tree gets a random sprite offset: vertical 1d22-2 negated, which is -20 to 1, and
         /// horizontal 1d32-16, which is -15 to 16. Tree tile IDs are collected during the scan and
         /// switched to path terrain afterwards. Floor tiles get a new grass variance.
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
        }

         public override void HandleDeadHero(dmHero victim, dmActor killer)
         {
             base.HandleDeadHero(victim, killer);
         }
    }
}
