using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    /// <summary>
    /// The world map of a save slot, built on the world generation thread. A subclass lays the
    /// terrain; this class puts the academy at the start location (where a new hero first steps
    /// out, see dmGame.PrepareNewDungeonmans), the towns, the roads between them and the dungeon
    /// entrances on it, registers every site in the gazetteer and reports progress through
    /// dmGame.iThreadCompleteNumber (100 once the map is saved).
    /// </summary>
    public abstract class dmOverworld : dmOverworldArea
    {
        public const string kAcademyData = "academy_data";
        public const string kTownData = "town_generation_data";
        public const string kBravianTownData = "bravian_town_generation_data";
        public const string kHermitData = "hermit_merchant";
        // Not-random table listing dungeon data for sites placed once per world (graveyards, caves...).
        public const string kSpecialSitesTable = "overworld_special_sites";

        protected List<LocValue> sites;

        protected abstract void GenerateTerrain();

        public override void GenerateWorldViaThread()
        {
            base.GenerateWorldViaThread();
            theGame.iThreadCompleteNumber = 100;
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            dmUtilities.SeedWorldGenerator(WorldGenSeed);
            theGame = _theGame;
            genData = (dmAreaData)theGame.GetGenerationDataArchetype(strGenData);
            dunData = (dmDungeonData)genData;
            floorNum = _floorNum;
            baseThreat = iBaseThreat;
            levelName = strAreaName;
            saveName = "overworld";
            unlitColor = dunData.unlitColor;
            dungeonBGColor = dunData.bgColor;
            // A new hero leaves the academy onto tile (10,10) (dmGame.lastOverworldPosition).
            startLocation = new LocValue(10, 10);
            sites = new List<LocValue>();

            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile tile = theGame.CreateTileFromArchetype(dunData.terrainTileTypes[(int)TerrainType.TT_PLAINS]);
                tile.iTileID = i;
                tile.Location = new LocValue(i % iWorldSizeX, i / iWorldSizeX);
                tile.bIsInOverworld = true;
                tile.bIsLit = false;
                tile.bExplored = false;
                tile.fBrightness = 1.0f;
                worldTileData[i] = tile;
            }
            theGame.iThreadCompleteNumber = 5;

            GenerateTerrain();
            CreateBorderAroundMap(2, TerrainType.TT_MOUNTAIN);
            theGame.iThreadCompleteNumber = 45;

            PlaceSettlements();
            theGame.iThreadCompleteNumber = 70;

            PlaceDungeons();
            PlaceQuests();
            theGame.iThreadCompleteNumber = 90;

            CreateOokRenderDataForTiles();
            GenerateRenderTiles();
            theGame.iThreadCompleteNumber = 95;
        }

        // The academy, the towns, the Bravian ranch and a hermit's house; all but the hermit are
        // joined by roads.
        protected virtual void PlaceSettlements()
        {
            List<LocValue> roadStops = new List<LocValue>();

            PlaceSite(GetTile(startLocation), kAcademyData, "Dungeonmans Academy", "dungeonmans_academy", 0);
            roadStops.Add(startLocation);

            int iTowns = Math.Max(2, iMaxTiles / 1600);
            for (int i = 0; i < iTowns; i++)
            {
                string strName = RollSiteName(kTownData);
                roadStops.Add(PlaceSite(FindSiteTile(14), kTownData, strName, strName.Replace(' ', '_'), 1).Location);
            }
            roadStops.Add(PlaceSite(FindSiteTile(14), kBravianTownData, "Wurmrest Ranch", "Wurmrest_Ranch", 1).Location);

            string strHermit = RollSiteName(kHermitData);
            PlaceSite(FindSiteTile(10), kHermitData, strHermit, strHermit.Replace(' ', '_') + "_F_0", 0);
            theGame.iThreadCompleteNumber = 55;

            // Each stop is joined to the nearest stop already on the network; new roads follow old
            // ones where they can (dmRoadBuilder makes existing road cheap).
            dmCreature roadBuilder = new dmRoadBuilder();
            for (int i = 1; i < roadStops.Count; i++)
            {
                LocValue to = roadStops[i];
                LocValue from = roadStops.Take(i).OrderBy(l => l.SquareDistanceFrom(to)).First();
                if (FindBestPath(GetTile(from), GetTile(to), ref roadBuilder, true))
                {
                    GenerateRoadAlongPath(roadBuilder, theGame, true, "grass_road");
                }
            }
        }

        protected virtual void PlaceDungeons()
        {
            int iDungeons = iMaxTiles / 320;
            for (int i = 0; i < iDungeons; i++)
            {
                WorldTile tile = FindSiteTile(6);
                GenerateDungeon(theGame, tile, (string)null);
                sites.Add(tile.Location);
                // Trees would hide the entrance.
                if (tile.iTerrain == TerrainType.TT_FOREST)
                {
                    ChangeTileToArchetype(tile.iTileID, TerrainType.TT_PLAINS, true);
                }
                theGame.iThreadCompleteNumber = 70 + (15 * i) / iDungeons;
            }

            int iSpecials = dmUtilities.GetNumberOfTableEntries(kSpecialSitesTable);
            for (int i = 1; i <= iSpecials; i++)
            {
                string strArc = dmUtilities.GetTableEntry(kSpecialSitesTable, i);
                dmAreaData data = (dmAreaData)theGame.GetGenerationDataArchetype(strArc);
                WorldTile west = FindSiteTile(8);
                if (data.worldArchetype == "dmDungeonLevel_Cave")
                {
                    // A cave runs under the land from a west mouth to an east mouth ten tiles away.
                    WorldTile east = GetTile(west.Location.X + 10, west.Location.Y);
                    while (east == null || east.bClipped || !east.IsEmpty())
                    {
                        west = FindSiteTile(8);
                        east = GetTile(west.Location.X + 10, west.Location.Y);
                    }
                    BuildCaveEastAndWestEntrances(east, west, strArc);
                    sites.Add(east.Location);
                }
                else
                {
                    GenerateDungeon(theGame, west, strArc);
                }
                sites.Add(west.Location);
            }
        }

        // One quest for each town, from a quest definition picked at random, set in the dungeon nearest the town. The
        // town hands it to a townsman when it is first built (dmTown.SpawnTownsmans).
        protected virtual void PlaceQuests()
        {
            List<dmQuestData> questDefs = theGame.gameSystemArchetypes.OfType<dmQuestData>().ToList();
            foreach (GazetteerTownEntry gte in dmGazetteer.locationDictionary.Values.OfType<GazetteerTownEntry>().Where(t => t.townArchetype == kTownData).ToList())
            {
                GazetteerDungeonEntry gde = dmGazetteer.GetClosestDungeonToTown(gte);
                dmQuest quest = new dmQuest();
                quest.InitFromArchetype(questDefs[dmUtilities.RandomInt() % questDefs.Count]);
                quest.questGiverAreaName = gte.strLocationName;
                quest.areaName = gde.strLocationName;
                quest.iFirstDungeonFloor = 1;
                quest.iLastDungeonFloor = gde.numFloors;
                if (quest.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER)
                {
                    quest.namedMonstersToCrush.Add(new QuestNamedMonsterTarget { monsterArc = quest.targetMonster, monsterName = quest.targetNPCName, strDungeonToSpawnIn = gde.strLocationName, iFloorToSpawnIn = gde.numFloors });
                }

                // [s1] town, [s2] dungeon, [s3] how many, [s4] monster, [s5] item, [s6] named monster
                string[] seeds = { gte.strLocationName, gde.strLocationName, quest.iGoalQuantity.ToString(), quest.targetMonster, quest.targetItem, quest.targetNPCName };
                quest.questName = quest.GenerateQuestName(theGame, seeds);
                quest.questPetition = quest.GenerateQuestPetition(theGame, seeds);
                quest.questCompletion = quest.GenerateQuestCompletion(theGame, seeds);
                dmGazetteer.questList.Add(quest);
            }
        }

        /// <summary>
        /// Puts the entrance of a dungeon entry on the tile (or returns the one already there).
        /// </summary>
        public dmGateway GenerateDungeon(dmGame _theGame, WorldTile tile, GazetteerDungeonEntry gde)
        {
            foreach (dmObject o in tile.ContainedObjects())
            {
                if (o is dmGateway && ((dmGateway)o).locationDataID == gde.id)
                {
                    return (dmGateway)o;
                }
            }

            dmGateway gateway = PlaceAreaEntranceForDataType(tile, gde.dungeonArchetype);
            gateway.levelName = gde.strLocationName;
            gateway.saveName = gde.strLocationName.Replace(' ', '_') + "_F_1";
            gateway.iDestinationFloor = 1;
            gateway.nextAreaThreat = gde.baseThreat;
            gateway.direction = GatewayDirection.down;
            gateway.locationDataID = gde.id;
            return gateway;
        }

        /// <summary>
        /// Registers a new dungeon at the tile (of the given data, or of one chosen by the terrain
        /// when null) and puts its entrance there.
        /// </summary>
        public dmGateway GenerateDungeon(dmGame _theGame, WorldTile tile, string strArchetype)
        {
            int iThreat = DetermineThreatFromLocation(tile.Location);
            if (strArchetype == null)
            {
                strArchetype = _theGame.GetDungeonTypeForLocation(tile, iThreat);
            }
            int id = dmGazetteer.GenerateDungeonEntryForLocation(tile, iThreat, strArchetype, RollSiteName(strArchetype));
            return GenerateDungeon(_theGame, tile, dmGazetteer.GetGDEForDungeon(id));
        }

        protected dmGateway PlaceSite(WorldTile tile, string strDataArc, string strName, string strSaveName, int iFloor)
        {
            if (tile.iTerrain != TerrainType.TT_PLAINS)
            {
                tile = ChangeTileToArchetype(tile.iTileID, TerrainType.TT_PLAINS, true);
            }

            dmGateway gateway = PlaceAreaEntranceForDataType(tile, strDataArc);
            gateway.levelName = strName;
            gateway.saveName = strSaveName;
            gateway.iDestinationFloor = iFloor;
            gateway.nextAreaThreat = DetermineThreatFromLocation(tile.Location);
            gateway.direction = GatewayDirection.down;
            gateway.locationDataID = dmGazetteer.AddTownInfo(strName, strDataArc, tile.Location, gateway.nextAreaThreat);
            sites.Add(tile.Location);
            return gateway;
        }

        // A name from the data's naming table that no other site has; after 20 rerolls the id to
        // come is appended, as map files are named after their site.
        protected string RollSiteName(string strDataArc)
        {
            dmAreaData data = (dmAreaData)theGame.GetGenerationDataArchetype(strDataArc);
            string strName = dmUtilities.RollOnTable(data.strNamingTable);
            int id = 0;
            for (int tries = 0; dmGazetteer.GetGTEForTown(strName, ref id) != null || dmGazetteer.GetGDEForDungeon(strName, ref id) != null; tries++)
            {
                strName = (tries < 20) ? dmUtilities.RollOnTable(data.strNamingTable) : strName + " " + dmGazetteer.iLocationIDIndex;
            }
            return strName;
        }

        /// <summary>
        /// A random empty dry tile off the roads, at least iMinSpacing tiles from every site so
        /// far; the spacing is relaxed by one every 200 misses.
        /// </summary>
        protected WorldTile FindSiteTile(int iMinSpacing)
        {
            for (int tries = 0; ; tries++)
            {
                WorldTile tile = GetTile(4 + dmUtilities.RandomInt() % (iWorldSizeX - 8), 4 + dmUtilities.RandomInt() % (iWorldSizeY - 8));
                int iSpacing = iMinSpacing - tries / 200;
                if (!tile.bClipped && tile.IsEmpty() && tile.iTerrain != TerrainType.TT_WATER && tile.iTerrain != TerrainType.TT_ROAD &&
                    !sites.Exists(s => s.FlatTileDistanceFrom(tile.Location) < iSpacing))
                {
                    return tile;
                }
            }
        }
    }
}
