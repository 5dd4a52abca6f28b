/*
 * Generates and runs a town level on a 40 by 40 tile grid. GenerateWorld seeds the world
 * generator, loads the town generation data and fills every tile with the first terrain type. It
 * then reads the character map in theGame.townLayouts[1] into terrain, trees and building anchors,
 * and stamps 12 by 12 building blueprints onto those anchors through CreateBuilding. After that it
 * adds a hidden overworld gateway and the mayor, and finishes with PostLoadMapCleanup. That
 * cleanup remaps road and counter tiles, closes doors, resolves a gateway ID stored by
 * ReadFromBinaryFile, places a memorial stone and builds render data. Update keeps every tile
 * explored and lit.
 */
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace DungeonMans
{
    /// <summary>
    /// Town level built on the dungeon level base: line of sight is not enforced, there are no
    /// stairs, and every tile stays visible.
    /// </summary>
    public class dmTown : dmDungeonLevel
    {
        
        public int iWalledCityChance;
        public int iTownSizeX;      //maximum
        public int iTownSizeY;      //maximum
        /// <summary>
        /// Set to (2,2) by InitializeFromData.
        /// </summary>
        public LocValue townNWCorner;
        /// <summary>
        /// Starts as the grid middle in InitializeFromData and is then moved to the baked map's 's'
        /// cell. The fountain, the mayor and the memorial stone are all placed relative to it. It
        /// is saved and restored with the level.
        /// </summary>
        public LocValue townCenter;
        protected string strTownName;
        /// <summary>
        /// Replaced with an empty list by InitializeFromData; BuildAnInn adds its innkeeper here.
        /// </summary>
        public List<dmTownsmans> ListOfNPCs;
        /// <summary>
        /// Filled by AddBuildingAnchor in placement order; CreateTownLayout1 and CreateTownLayout2
        /// walk it to stamp one building per anchor.
        /// </summary>
        public List<TownBuildingAnchor> buildingAnchors;
        /// <summary>
        /// Allocated with four entries in InitializeFromData.
        /// </summary>
        public int[] townGates;
        /// <summary>
        /// DetermineThreatFromLocation returns this one value for every tile, and it is written to
        /// and read from the save file.
        /// </summary>
        public int iOverworldThreatAtThisLocation;       //used to populate the actors in the area -- the miles value on the overworld map from which this was spawned
        /// <summary>
        /// Towns skip line-of-sight checks; Update also marks every tile as seen and lit on each
        /// call.
        /// </summary>
        public override bool enforceLOS()
        {
            return false;
        }
        /// <summary>
        /// The entry gateway is ignored: every arrival lands on the start position chosen by the
        /// layout code.
        /// </summary>
        public override LocValue GetStartLocation(dmGateway entry)
        {
            return startLocation;
        }
        /// <summary>
        /// Reads genData.unlitColor and genData.bgColor and passes strTownName to InitializeWorld,
        /// so genData and strTownName must be assigned before this runs, as GenerateWorld does. The
        /// grid is fixed at 40 by 40, which puts the first townCenter at (20,20). The base
        /// initializer runs last, after the room, NPC and anchor lists exist.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            iWorldSizeX = 40;
            iWorldSizeY = 40;
            townNWCorner.X = 2; townNWCorner.Y = 2;
            townCenter.X = iWorldSizeX / 2; townCenter.Y = iWorldSizeY / 2;
            InitializeWorld(iWorldSizeX, iWorldSizeY, strTownName, theGame);
            iWalledCityChance = 60;
            ListOfRooms = new List<dmDungeonRoom>();
            ListOfNPCs = new List<dmTownsmans>();
            buildingAnchors = new List<TownBuildingAnchor>();
            
            townGates = new int[4];
            unlitColor = genData.unlitColor;
            dungeonBGColor = genData.bgColor;
            base.InitializeFromData(theGame);
        }
        /// <summary>
        /// Order matters here: the seed is set before any random call, genData is set before
        /// InitializeFromData reads it, and the layout is built before the gateway, the mayor and
        /// the final cleanup are added.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            // Seeding comes first so that the grass variance, the tree offsets and the building
            // picks below all draw from the generator after this seed is applied.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);
            // genData and dunData refer to the same object; CreateBuilding reads the door
            // archetype through dunData.
            genData = (dmTownData)theGame.GetGenerationDataArchetype(strGenData);
            dunData = (dmDungeonData)genData;
            iOverworldThreatAtThisLocation = iBaseThreat;
            strTownName = strAreaName;

            InitializeFromData(theGame);
            bAlwaysVisible = true;
            levelName = strTownName;
            // A name such as "Low Hill" becomes "Low_Hill".
            saveName = levelName.Replace(' ', '_');
             
            
            int i = 0;
            //initialize all tiles
            for (i = 0; i < iMaxTiles; i++)
            {
               // Each tile starts as the first terrain type. Its ID is its array index, and its
               // coordinates come from that index: with width 40, index 85 gives x = 85 % 40 = 5
               // and y = 85 / 40 = 2.
               worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
               worldTileData[i].iTileID = i;
               worldTileData[i].Location.X = i % iWorldSizeX;
               worldTileData[i].Location.Y = i / iWorldSizeX;
                // Towns start fully explored, in view and at full brightness, so nothing is
                // hidden.
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS= true;
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1.0f;
                // Each tile gets its own grass variance value here; building cells marked ','
                // later get a new random one.
                worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
            }
            
            // The step is height minus 1, so j takes only the values 0 and 39 before reaching 78
            // and stopping. Only the top and bottom rows are clipped, which are tiles 0–39 and
            // 1560–1599.
            for (int j = 0; j < iWorldSizeY; j+=iWorldSizeY-1)
            {
                
                
                    for (int k = 0; k < iWorldSizeX; k++)
                    {
                        worldTileData[k + (j * iWorldSizeX)].bClipped = true;
                    }
               
            }
            //gateway to the overworld

            CreateTownLayoutFromBakedMap();
            // The exit gateway sits at tile (0,0) and is not drawn. WriteToBinaryFile saves it by
            // its m_id.
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            gatewayOutOfArea.Location.X = 0;
            gatewayOutOfArea.Location.Y = 0;
            AddObjectToTile(gatewayOutOfArea, 0, 0);
            gatewayOutOfArea.bDontDrawMe = true;

            //spawn the mayor
            NPCTownMayor mayor = (NPCTownMayor)SpawnCreature(new LocValue(townCenter.X + 2, townCenter.Y), "npc_town_mayor", 2);
            // By now townCenter comes from the baked map's 's' cell, so the mayor stands two tiles
            // east of the fountain. The mayor is linked to the gazetteer entry found under the
            // level name.
            int townIndex = 0;
            mayor.myTown = dmGazetteer.GetGTEForTown(levelName, ref townIndex);
            mayor.strTownName = levelName;

            // Run for freshly generated towns as well, so the road and counter remapping, door
            // closing and render data are set up before first use.
            PostLoadMapCleanup(theGame);
        }

        /// <summary>
        /// Groups every blueprint in theGame.buildingLayouts into one list per building type,
        /// indexed by the type's integer value, keeping their original order within each list.
        /// </summary>
        protected List<dmTownBuildingInfo>[] SortBuildingBlueprints()
        {
            List<dmTownBuildingInfo>[] bldgList = new List<dmTownBuildingInfo>[(int)TownBuildingTypes.TBT_MAX];
            for (int i = 0; i < (int)TownBuildingTypes.TBT_MAX; i++)
            {
                bldgList[i] = new List<dmTownBuildingInfo>();
            }
            foreach (dmTownBuildingInfo tbi in theGame.buildingLayouts)
            {
                // Each blueprint's buildingType must be from 0 up to one less than TBT_MAX; any
                // other value throws IndexOutOfRangeException here.
                bldgList[tbi.buildingType].Add(tbi);
            }

            return bldgList;
        }

        /// <summary>
        /// Empty virtual hook; GenerateWorld builds its layout through CreateTownLayoutFromBakedMap
        /// instead.
        /// </summary>
        public virtual void CreateTownLayout(dmGame _theGame)
        {

        }

        /// <summary>
        /// Reads baked layout 1 one character per tile, in row-major order with 40 tiles per row.
        /// It sets terrain, trees, the start position, townCenter and up to four corner anchors,
        /// then places the fountain and fills the first three corner anchors with buildings.
        /// </summary>
        private void CreateTownLayoutFromBakedMap()
        {
            // The layout is always taken from index 1 of theGame.townLayouts.
            dmTownLayoutInfo baker = theGame.townLayouts[1];
            TownBuildingAnchor[] cornerAnchors = new TownBuildingAnchor[4];
            int startPos = 0;
            //first load map from data
            for (int i = 0; i < baker.areaData.Length; i++)
            {
                // Characters that are not listed in the switch, including the anchor digits, leave
                // the tile as plains.
                TerrainType ttToUse = TerrainType.TT_PLAINS;
                // Index i maps to x = i % 40 and y = i / 40; for example, i = 605 is tile (5,15).
                char charAtThisPos = baker.areaData[i];
                bool bSpawnTree = false;

                switch (charAtThisPos)
                {
                    case '#':
                        ttToUse = TerrainType.TT_WALL;
                        break;
                    case '.':
                        ttToUse = TerrainType.TT_PLAINS;
                        // The value is discarded, but each plain tile still advances the
                        // generator. Later random picks therefore depend on how many '.' cells the
                        // map has.
                        dmUtilities.RandomInt();
                        break;
                    case 'r':
                        ttToUse = TerrainType.TT_ROAD;
                        break;
                    case '1':
                        // Anchors '1' and '2' face north and '3' and '4' face south. Each is
                        // stored in its own slot, so a repeated digit overwrites the earlier
                        // anchor in cornerAnchors but still adds an extra entry to
                        // buildingAnchors.
                        cornerAnchors[0] = AddBuildingAnchor(i % 40, i / 40, CompassDirection.CD_N);
                        break;
                    case '2':
                        cornerAnchors[1] = AddBuildingAnchor(i % 40, i / 40, CompassDirection.CD_N);
                        break;
                    case '3':
                        cornerAnchors[2] = AddBuildingAnchor(i % 40, i / 40, CompassDirection.CD_S);
                        break;
                    case '4':
                        cornerAnchors[3] = AddBuildingAnchor(i % 40, i / 40, CompassDirection.CD_S);
                        break;
                    case 'S':
                        ttToUse = TerrainType.TT_PATH1;
                        // If the map has no 'S' cell, startPos stays 0 and the hero starts at
                        // (0,0).
                        startPos = i;
                        break;
                    case 's':
                        ttToUse = TerrainType.TT_PATH1;
                        // If there are several 's' cells, the last one read becomes the town
                        // center.
                        townCenter = new LocValue(i % 40, i / 40);
                        break;
                    case 't':
                        ttToUse = TerrainType.TT_PLAINS;
                        bSpawnTree = true;
                        break;
                    default:
                        break;
                }
                // Every cell is changed, including the anchor cells, which get the plains default.
                ChangeTileToArchetype(i, ttToUse, false);
                if (bSpawnTree)
                {
                    AddTree(i % 40, i / 40);
                }
                bSpawnTree = false;
            }

            startLocation = new LocValue(startPos % 40, startPos / 40);
            SpawnActorProp(townCenter.X, townCenter.Y, "fountain_splashy");
            List<dmTownBuildingInfo>[] theList = SortBuildingBlueprints();
            // Only slots 0 to 2 are used, and (i % 2) + 1 picks type list 1 for slots 0 and 2 and
            // type list 2 for slot 1. Empty slots are skipped.
            for (int i = 0; i < 3; i++)//last one tends to end up on top of water etc.
            {
                TownBuildingAnchor tba = cornerAnchors[(int)i];
                if (tba != null)
                {
                    // Keeps only blueprints whose area link status for the anchor's facing
                    // direction is nonzero. At least one must match, because the modulo on the
                    // next line divides by the list count and would throw on an empty list.
                    List<dmTownBuildingInfo> buildingType = theList[(i % 2) + 1].FindAll((b) => { return b.GetAreaLinkStatus(tba.directionOfProperty) != 0; });
                    dmTownBuildingInfo dinky = buildingType[dmUtilities.RandomInt() % buildingType.Count];
                    // The blueprint is stamped with its top-left cell on the anchor's NW corner.
                    CreateBuilding(tba.propertyNWCorner.X, tba.propertyNWCorner.Y, dinky);
                }
            }
            
          }
        /// <summary>
        /// Hand-placed layout: a plaza and fountain, a three-row road running west, a road loop to
        /// the south-east, nine anchors filled with random buildings, and each inn blueprint at
        /// (33,20).
        /// </summary>
        public virtual void CreateTownLayout1()
        {
            List<dmTownBuildingInfo>[] theList = SortBuildingBlueprints();
            //create town center
            townCenter.X = 30;
            townCenter.Y = 17;
            // The town center is (30,17).
            int i = 0, j = 0;
            //town center
            for (i = townCenter.X - 2; i <= townCenter.X + 2; i++)
            {
                // The plaza covers x 28 to 32 and y 16 to 19, which is one row above the center
                // and two below it.
                for (j = townCenter.Y - 1; j <= townCenter.Y + 2; j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_ROAD, false);
                }
            }
            SpawnActorProp(townCenter.X, townCenter.Y, "fountain_splashy");
            //long road
            for (j = townCenter.Y - 1; j <= townCenter.Y + 1; j++)
            {
                // Three road rows (16, 17 and 18) run from the center column west to the map edge
                // at x = 0.
                ConvertLineToTerrain(new LocValue(townCenter.X, j), new LocValue(0, j), TerrainType.TT_ROAD);
            }
            // i takes the values 5, 11, 17 and 23. Each pass turns three road cells on row 17 back
            // into plains and puts a tree on the two end cells.
            for (i = 5; i < 25; i += 6)
            {
                ConvertLineToTerrain(new LocValue(i, townCenter.Y), new LocValue(i + 2, townCenter.Y), TerrainType.TT_PLAINS);
                AddTree(i, townCenter.Y);
                AddTree(i + 2, townCenter.Y);
            }
            // One tree goes on each diagonal corner of the plaza, two tiles out from the center.
            AddTree(townCenter.X - 2, townCenter.Y - 2);
            AddTree(townCenter.X - 2, townCenter.Y + 2);
            AddTree(townCenter.X + 2, townCenter.Y - 2);
            AddTree(townCenter.X + 2, townCenter.Y + 2);

            // Four lines trace a 15 by 15 road square with its north-west corner on the center:
            // east, the bottom edge, the east side and south.
            ConvertLineToTerrain(townCenter, new LocValue(townCenter.X + 15, townCenter.Y), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(townCenter.X, townCenter.Y + 15), new LocValue(townCenter.X + 15, townCenter.Y + 15), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(townCenter.X + 15, townCenter.Y), new LocValue(townCenter.X + 15, townCenter.Y + 15), TerrainType.TT_ROAD);
            ConvertLineToTerrain(townCenter, new LocValue(townCenter.X, townCenter.Y + 15), TerrainType.TT_ROAD);
            //create anchors
            AddBuildingAnchor(5, 5, CompassDirection.CD_N);
            // The first row of north-facing anchors is spaced 10 tiles apart on y = 5.
            AddBuildingAnchor(15, 5, CompassDirection.CD_N);
            AddBuildingAnchor(25, 5, CompassDirection.CD_N);
            AddBuildingAnchor(35, 5, CompassDirection.CD_N);
            AddBuildingAnchor(45, 5, CompassDirection.CD_N);
 
            AddBuildingAnchor(5, 20, CompassDirection.CD_S);
            AddBuildingAnchor(15, 20, CompassDirection.CD_S);

            // The east-facing anchors sit 17 tiles east of the center, at x = 47.
            AddBuildingAnchor(townCenter.X + 17, 20, CompassDirection.CD_E);
            AddBuildingAnchor(townCenter.X + 17, 30, CompassDirection.CD_E);
           
     
            // The hero starts on the plaza, one tile south of the fountain.
            startLocation.X = townCenter.X;
            startLocation.Y = townCenter.Y + 1;
            //place the stuff randomly
            int specialBuildingsPlaced = 0;
            // Each anchor is filled in the order it was added.
            foreach (TownBuildingAnchor tba in buildingAnchors)
            {
                // A roll of 0 to 5 gives a house, 6 or 7 an item shop, and 8 or 9 a weapon shop.
                int buildingType = dmUtilities.RandomInt() % 10;
                int buildingTypeChoice = 0;
                // Once three shops of either kind are placed, every remaining anchor gets a house
                // whatever the roll.
                if (buildingType < 6 || specialBuildingsPlaced >= 3)
                {
                    buildingTypeChoice = (int)TownBuildingTypes.TBT_HOUSE;
                }
                else if (buildingType < 8)
                {
                    buildingTypeChoice = (int)TownBuildingTypes.TBT_ITEMSHOP;
                    specialBuildingsPlaced++;
                }
                else 
                {
                    buildingTypeChoice = (int)TownBuildingTypes.TBT_WEAPONSHOP;
                    specialBuildingsPlaced++;
                }


                List<dmTownBuildingInfo> buildingsOfTypeToUse = theList[buildingTypeChoice];

                // Same direction filter as in the baked layout: the filtered list must not be
                // empty, or the modulo below divides by zero.
                List<dmTownBuildingInfo> myList = buildingsOfTypeToUse.FindAll((b) => { return b.GetAreaLinkStatus(tba.directionOfProperty) != 0; });
                //pick a random one
                dmTownBuildingInfo dinky = myList[dmUtilities.RandomInt() % myList.Count];
                CreateBuilding(tba.propertyNWCorner.X, tba.propertyNWCorner.Y, dinky);
            }
            // Every blueprint of the inn type is stamped at the same spot, so with several inn
            // blueprints the later ones overwrite the earlier ones.
            foreach (dmTownBuildingInfo tdi in theGame.buildingLayouts)
            {
                if (tdi.buildingType == (int)TownBuildingTypes.TBT_INN)
                {
                    CreateBuilding(33, 20, tdi);
                }
            }
        }

        /// <summary>
        /// Second hand-placed layout: ten fixed anchors, two-lane roads joined at x 25–26, a small
        /// fountain square at (18,34) with trees, random buildings on the anchors, and each inn
        /// blueprint at (28,2).
        /// </summary>
        public virtual void CreateTownLayout2()
        {
            List<dmTownBuildingInfo>[] theList = SortBuildingBlueprints();
           
            townCenter.X = 30;
            townCenter.Y = 20;

            //create building anchors
            AddBuildingAnchor(3, 3, CompassDirection.CD_N);
            // Anchor facings follow the roads they border: north on the top row, south below the
            // west and east roads, west and east at the lower anchors.
            AddBuildingAnchor(14, 5, CompassDirection.CD_N);

            AddBuildingAnchor(3, 16, CompassDirection.CD_S);
            AddBuildingAnchor(3, 29, CompassDirection.CD_W);
            AddBuildingAnchor(14, 19, CompassDirection.CD_S);

            AddBuildingAnchor(42, 3, CompassDirection.CD_N);
            AddBuildingAnchor(39, 16, CompassDirection.CD_S);
            AddBuildingAnchor(50, 16, CompassDirection.CD_S);

            AddBuildingAnchor(28, 17, CompassDirection.CD_E);
            AddBuildingAnchor(28, 28, CompassDirection.CD_E);
            // The paired lines make roads two tiles wide. The western road runs on rows 14–15,
            // then steps to rows 16–17 to reach the central road.
            ConvertLineToTerrain(new LocValue(0, 14), new LocValue(13, 14), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(0, 15), new LocValue(14, 15), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(12, 16), new LocValue(26, 16), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(13, 17), new LocValue(26, 17), TerrainType.TT_ROAD);
            // A two-column road on x 25–26 runs the full height from y = 0 to y = 39.
            ConvertLineToTerrain(new LocValue(25, 0), new LocValue(25, 39), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(26, 0), new LocValue(26, 39), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(26, 14), new LocValue(59, 14), TerrainType.TT_ROAD);
            ConvertLineToTerrain(new LocValue(26, 15), new LocValue(59, 15), TerrainType.TT_ROAD);

            // The hero starts on the west end of the western road.
            startLocation.X = 2;
            startLocation.Y = 14;

            LocValue secondTown = new LocValue(18, 34);
             // This fills a 3 by 3 road patch, x 17–19 and y 33–35, around the second fountain.
             for (int x = secondTown.X - 1; x <= secondTown.X + 1; x++)
            {
                for (int y = secondTown.Y - 1; y <= secondTown.Y + 1; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_ROAD, false);
                }
            }
            ConvertLineToTerrain(secondTown, new LocValue(25, 34), TerrainType.TT_ROAD);
            SpawnActorProp(secondTown, "fountain_splashy");
            // Trees line both sides of the short road on row 34, from x = 20 to x = 24.
            for (int x = 20 ; x < 25 ; x++)
            {
                AddTree(x, 33);
                AddTree(x, 35);
            }
            AddTree(15, 30);
            AddTree(21, 31);
            AddTree(18, 37);
            AddTree(15, 36);
            AddTree(22, 39);

           
           
            //place buildings in the anchors, if there are enough
            int specialBuildingsPlaced = 0;
            // Same weighted pick as CreateTownLayout1: roughly six houses in ten until three shops
            // exist, then houses only.
            foreach (TownBuildingAnchor tba in buildingAnchors)
            {
                int buildingType = dmUtilities.RandomInt() % 10;
                int buildingTypeChoice = 0;
                if (buildingType < 6 || specialBuildingsPlaced >= 3)
                {
                    buildingTypeChoice = (int)TownBuildingTypes.TBT_HOUSE;
                }
                else if (buildingType < 8)
                {
                    buildingTypeChoice = (int)TownBuildingTypes.TBT_ITEMSHOP;
                    specialBuildingsPlaced++;
                }
                else
                {
                    buildingTypeChoice = (int)TownBuildingTypes.TBT_WEAPONSHOP;
                    specialBuildingsPlaced++;
                }


                List<dmTownBuildingInfo> buildingsOfTypeToUse = theList[buildingTypeChoice];

                List<dmTownBuildingInfo> myList = buildingsOfTypeToUse.FindAll((b) => { return b.GetAreaLinkStatus(tba.directionOfProperty) != 0; });
                //pick a random one
                dmTownBuildingInfo dinky = myList[dmUtilities.RandomInt() % myList.Count];
                CreateBuilding(tba.propertyNWCorner.X, tba.propertyNWCorner.Y, dinky);
            }
            foreach (dmTownBuildingInfo tdi in theGame.buildingLayouts)
            {
                if (tdi.buildingType == (int)TownBuildingTypes.TBT_INN)
                {
                    // Every inn blueprint is stamped at (28,2), and a later one overwrites an
                    // earlier one.
                    CreateBuilding(28, 2, tdi);
                }
            }
        }
        /// <summary>
        /// Appends the anchor to buildingAnchors and also returns it, so the baked layout can keep
        /// its own reference by corner slot.
        /// </summary>
        public TownBuildingAnchor AddBuildingAnchor(int x, int y, CompassDirection propertyDirection)
        {
            TownBuildingAnchor newAnchor = new TownBuildingAnchor();
            newAnchor.directionOfProperty = propertyDirection;
            newAnchor.propertyNWCorner = new LocValue(x, y);
            buildingAnchors.Add(newAnchor);
            return newAnchor;
        }
        /// <summary>
        /// Stamps a blueprint's 12 by 12 grid with its top-left at (x, y). Each character sets the
        /// cell's terrain and may name an actor, which is spawned right after the terrain change.
        /// Cells marked '0' are collected and turned into countertops owned by the shopkeeper once
        /// the whole grid is done.
        /// </summary>
        public void CreateBuilding(int x, int y, dmTownBuildingInfo td)
        {
            //create the building from a blueprint. Blueprint size is 12x12, with 12 wide by 12 high
            //place props/special stuff (tables, chairs, beds).

            string npc1 = "";
            // These stay empty for building types that GetSpecialNPCSForBuildingType does not
            // handle, and prop2 stays empty for inns.
            string npc2 = "";
            string prop1 = "";
            string prop2 = "";
            TerrainType ttProp1 = TerrainType.TT_FLOOR;
            TerrainType ttProp2 = TerrainType.TT_FLOOR2;

            // Tile indices of the '0' cells, saved so that countertops can be linked to the
            // shopkeeper, who may be spawned after them.
            List<int> countertops = new List<int>();
            dmTownsmans shopKeeper = null;

            GetSpecialNPCSForBuildingType(td.buildingType, ref npc1, ref npc2, ref prop1, ref prop2, ref ttProp1, ref ttProp2);


            // Reading starts at index 2 of areaData and advances once per cell across all rows
            // without resetting. The 144 cells therefore use indices 2 to 145, so areaData needs
            // at least 146 characters.
            int bldgPos = 2;
            // Declared outside the loops, so cells that set no terrain ('/' and unlisted
            // characters) reuse the previous cell's terrain. Before any terrain is set, the value
            // is TT_DUNGEON_BASE.
            TerrainType ttToChange = TerrainType.TT_DUNGEON_BASE;
            LocValue location = new LocValue(x, y);
            string actorToSpawn = "";
            int xVar = 0;
            for (int iRow = 0; iRow < 12; iRow++)
            {
                for (int iCol = 0; iCol < 12; bldgPos++, iCol++)
                {
                    location.X = x + iCol;
                    location.Y = y + iRow;
                    actorToSpawn = "";
                    char charAtThisPos = td.areaData[bldgPos];
                    switch (charAtThisPos)
                    {
                        case '#':
                            ttToChange = TerrainType.TT_WALL;
                            break;
                        case ',':
                            ttToChange = TerrainType.TT_PLAINS;
                            // A result of 0 leaves the tile's grass variance unchanged, because
                            // only nonzero values are written after the terrain change.
                            xVar = dmUtilities.RandomInt() % 8;
                            break;
                        case '.':
                            ttToChange = TerrainType.TT_FLOOR;
                            break;
                        case 'H':
                            ttToChange = TerrainType.TT_FENCE;
                            break;
                        case 'D':
                            //spawn a door/
                            ttToChange = TerrainType.TT_FLOOR;
                            // The door actor comes from the dungeon data's door type, so doors
                            // match the generation data in use.
                            actorToSpawn = dunData.doorType;
                            break;
                        case 'B':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "bed_prop";
                            break;
                        case '1':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "specialnpc1";
                            break;
                        case '2':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "specialnpc2";
                            break;
                        case '3':
                            // Prop cells take their floor from the building type, for example
                            // plains under an item shop's outdoor sign.
                            ttToChange = ttProp1;
                            actorToSpawn =  "prop1";
                            break;
                        case '4':
                            ttToChange = ttProp2;
                            actorToSpawn = "prop2";
                            break;
                         case '0':
                            ttToChange = TerrainType.TT_FLOOR5;
                            // Stored as a tile index; with width 40, a counter at (10,7) is 10 + 7
                            // × 40 = 290.
                            countertops.Add(location.X + (location.Y * iWorldSizeX));
                            break;

                        case 'r':
                            ttToChange = TerrainType.TT_PLAINS;
                            actorToSpawn = "barrel_short";
                            break;
                        case 'T':
                            ttToChange = TerrainType.TT_PLAINS;
                            actorToSpawn = "town_tree";
                            break;
                        case 't':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "house_table_prop";
                            break;
                        case 'S':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "stove_prop";
                            break;
                        case 's':
                            ttToChange = TerrainType.TT_FLOOR3;
                            break;
                        case 'P':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "npc";
                            break;
                        case 'p':
                            ttToChange = TerrainType.TT_PLAINS;
                            actorToSpawn = "npc";
                            break;
                        case 'b':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "usable_bookshelf";
                            break;
                        // Keeps the previous cell's terrain and spawns nothing.
                        case '/':
                            break;
                        case 'g':
                            ttToChange = TerrainType.TT_FLOOR;
                            actorToSpawn = "red_yellow_rug_prop";
                            break;
                        default:
                            break;
                    }
                    ChangeTileToArchetype(location.X, location.Y, ttToChange, false);
                    
                    // The variance is applied only after the terrain change, so
                    // ChangeTileToArchetype cannot reset it, and it is cleared for the next cell.
                    if (xVar != 0)
                    {
                        WorldTile tt = GetTile(location.X, location.Y);
                        tt.iXVariance = xVar;
                        xVar = 0;
                    }

                     switch (actorToSpawn)
                    {
                        case "":
                            break;
                        case "npc":
                             //spawn npc generic
                            int myAnchorRange = 2;
                            
                            // Generic townsfolk stay anchored within two tiles of where they
                            // spawn.
                            SpawnTownsmans(location, "npc_generic_town", myAnchorRange);
                            break;
                        case "prop1":
                            SpawnActorProp(location, prop1);
                            break;
                        case "prop2":
                            SpawnActorProp(location, prop2);
                            break;
                        case "specialnpc1":
                            // If the blueprint has several '1' cells, the last one spawned becomes
                            // the counters' owner.
                            shopKeeper = SpawnTownsmans(location, npc1, 2);
                            
                            break;
                        case "specialnpc2":
                            SpawnTownsmans(location, npc2, 2);
                            break;
                        default:
                            SpawnActorProp(location, actorToSpawn);
                            break;
                    }
                }
            }
            // Without a shopkeeper, the '0' cells keep their TT_FLOOR5 terrain but get no
            // countertop actor.
            if (shopKeeper != null)
            {
                foreach (int i in countertops)
                {
                     // The cast assumes the countertop archetype spawns a usable actor, and each
                     // one lists the shopkeeper as an owner.
                     dmUsableActor toRegister = (dmUsableActor)SpawnActorProp(i, "usable_countertop");
                     toRegister.actorsWhoOwnMe.Add(shopKeeper);
                }
            }
            
            
        }
        /// <summary>
        /// Fills in the NPC, prop and prop-floor choices for item shops, weapon shops and inns; for
        /// any other type all six ref values keep what the caller passed.
        /// </summary>
        public void GetSpecialNPCSForBuildingType(int iType, ref string npc1, ref string npc2, ref string prop1, ref string prop2, ref TerrainType ttProp1, ref TerrainType ttProp2)
        {
            switch (iType)
            {
                case (int)TownBuildingTypes.TBT_ITEMSHOP:
                    // Assuming the usual 1 to 10 range for 1d10, rolls 1–5 choose the male
                    // shopkeeper and 6–10 the female.
                    npc1 = dmUtilities.RollDice("1d10") <= (int)5 ? "npc_shopkeeper_male" : "npc_shopkeeper_female";
                    npc2 = "npc_town_guard";
                    prop1 = "shop_shelf_prop";
                    prop2 = "sign_item_shop";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_PLAINS;
                    break;
                case (int)TownBuildingTypes.TBT_WEAPONSHOP:
                    npc1 = "npc_weaponsmith";
                    npc2 = "npc_town_guard";
                    prop1 = "shop_armor_or_weapon_prop";
                    prop2 = "sign_weapon_shop";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_PLAINS;
                    break;
                // The inn sets no prop2, so its '4' cells try to spawn whatever prop2 the caller
                // passed in, which CreateBuilding sets to an empty string.
                case (int)TownBuildingTypes.TBT_INN:
                    npc1 = "npc_innkeeper";
                    npc2 = "npc_waitress";
                    prop1 = "barstool_prop";
                    ttProp1 = TerrainType.TT_FLOOR;
                    ttProp2 = TerrainType.TT_PLAINS;
                   break;
            }
        }

        /// <summary>
        /// Spawns the generation data's tree prop and nudges its sprite. 1d11 gives a horizontal
        /// offset from -5 to +5, and 1d10 gives a vertical offset from -11 to -20, so rows of trees
        /// look uneven.
        /// </summary>
        public void AddTree(int x, int y)
        {
            WorldTile temp = GetTile(x, y);
            dmActor newTree = SpawnActorProp(x, y, genData.treeActorType);
            // If the prop cannot be spawned, the tile is left without a tree.
            if (newTree == null) return;
            newTree.iHorizontalOffsetFromLeftOfTile = -6 + (int)dmUtilities.RollDice("1d11");
            newTree.iVerticalOffsetFromBottomOfSprite = -10 - (int)dmUtilities.RollDice("1d10");
        }
        
        /// <summary>
        /// Clears every actor from the tile and swaps in a fresh tile of the first terrain type
        /// that copies the old tile's active information. It then puts the new tree on it and
        /// writes the fresh tile into the same slot of worldTileData.
        /// </summary>
        public override dmActor CreateTreeAtLocation(WorldTile checkTile, dmGame theGame, string treeArchetype)
        {
            foreach (dmActor da in checkTile.ContainedObjects())
            {
                da.RemoveMeFromGame(theGame);
            }
            WorldTile replacementTile = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
            replacementTile.CopyActiveInformation(checkTile);

            dmActor newTree = theGame.SpawnActorFromArchetype(treeArchetype);
            newTree.Location.X = replacementTile.Location.X;
            newTree.Location.Y = replacementTile.Location.Y;
            replacementTile.Location = newTree.Location;

             if (newTree != null) AddObjectToTile(newTree, replacementTile);

            // The replacement reuses the old tile's ID as its array slot, so every later lookup by
            // index finds the new tile.
            worldTileData[checkTile.iTileID] = replacementTile;

            return newTree;
        }
        /// <summary>
        /// Must write fields in the same order that ReadFromBinaryFile reads them: threat, gateway
        /// ID, then the center's X and Y.
        /// </summary>
        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            base.WriteToBinaryFile(ref w);
            w.Write(iOverworldThreatAtThisLocation);
            w.Write(gatewayOutOfArea.m_id);
            w.Write(townCenter.X);
            w.Write(townCenter.Y);
        }

        /// <summary>
        /// Only the gateway's ID is read here; PostLoadMapCleanup turns it back into the gateway
        /// actor.
        /// </summary>
        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {
           base.ReadFromBinaryFile(ref r, theGame, SavedVersion);
           iOverworldThreatAtThisLocation = r.ReadInt32();
           iGatewayOutOfAreaID = r.ReadInt32();
           townCenter.X = r.ReadInt32();
           townCenter.Y = r.ReadInt32();
        }

        /// <summary>
        /// Walks every tile to remap road and counter tiles and force full light. It then closes
        /// all doors, resolves the saved gateway, places the memorial if one is due, and rebuilds
        /// render data before calling the base cleanup.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile temp = GetTile(i);
                if (temp != null)
                {
                  
                    // The tile takes on the path archetype, but its terrain is set back to road
                    // afterwards, so it still counts as road.
                    if (temp.iTerrain == TerrainType.TT_ROAD)
                    {
                        //make it path one, of course, overwriting as necessary.
                        ChangeTileToArchetype(ref temp, TerrainType.TT_PATH1, true);
                        temp.iTerrain = TerrainType.TT_ROAD;//restore so changing it back to a road will work
                       
                    }
                    // Counter tiles (TT_FLOOR5) get the PATH2 archetype the same way, keeping
                    // TT_FLOOR5 as their terrain.
                    if (temp.iTerrain == TerrainType.TT_FLOOR5)
                    {
                        ChangeTileToArchetype(ref temp, TerrainType.TT_PATH2, true);
                        temp.iTerrain = TerrainType.TT_FLOOR5;

                    }
                   
                    // Every tile is lit, explored and at full brightness, which matches the
                    // visibility forced in Update.
                    temp.ChangeTileLighting(true);
                    temp.bExplored = true;
                    temp.fBrightness = 1.0f;
                     
                }
            }

            //make all doors closed for fairness
            foreach (dmActor da in theGame.allActors)
            {
                // Loops over every actor in the game, not only this level's, and closes each door
                // it finds.
                if (da is dmDoor)
                {
                    ((dmDoor)da).TryCloseDoor(null);
                }
            }

            //setup gateway here
            if (iGatewayOutOfAreaID != 0)
            {
                // When the saved ID is 0, the gateway reference already set by GenerateWorld is
                // kept.
                gatewayOutOfArea = (dmGateway)dmUtilities.GetGameActorByID(iGatewayOutOfAreaID);
            }
            
            //see if there is a hero memorial to place; if the player has busted then this will put a stone of her victory in the center as a commemorative.
            PlaceHeroStatueIfNeeded();
            // Render data is built after the terrain remapping above, so it sees the final
            // archetypes; the base cleanup runs last.
            CreateOokRenderDataForTiles();
            GenerateRenderTiles(); 
            base.PostLoadMapCleanup(theGame);
        }

        /// <summary>
        /// Every location in a town has the overworld threat it was spawned with.
        /// </summary>
        public override int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            return iOverworldThreatAtThisLocation;
        }


        /// <summary>
        /// The bounds are inclusive, so a width of 4 from x = 3 covers x 3 to 7. Every tile in the
        /// area is cleared of actors and floored, and then its outer ring is turned into wall.
        /// </summary>
        protected override void BuildRoom(int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType, ref dmDungeonRoom room)
        {
            for (int i = iXCorner; i <= iXCorner + iWidth; i++)
            {
                for (int j = iYCorner; j <= iYCorner + iHeight; j++)
                {
                    WorldTile temp = GetTile(i, j);
                    //remove any objects on this tile, 
                    foreach (dmActor da in temp.ContainedObjects())
                    {
                        // Actors are removed first so that nothing is left standing inside the new
                        // floor or walls.
                        da.RemoveMeFromGame(theGame);
                    }
                    ChangeTileToArchetype(ref temp, floorType, true);
                    // With a null room, the area is only carved; no tiles are registered and no
                    // room bounds are stored.
                    if (room != null)
                    {
                        room.tilesInRoom.Add(temp.iTileID);
                        temp.iOwningRoom = room.iRoomID;
                    }
                }
            }
            if (room != null)
            {
                room.roomHeight = iHeight;
                room.roomWidth = iWidth;
                room.NWCorner.X = iXCorner;
                room.NWCorner.Y = iYCorner;
                room.SECorner.X = iXCorner + iWidth;
                room.SECorner.Y = iYCorner + iHeight;
                // Integer division: corner x 3 with width 5 gives center x 5.
                room.roomCenter.X = iXCorner + iWidth / 2;
                room.roomCenter.Y = iYCorner + iHeight / 2;
            }
            // The perimeter is walled after flooring, so the room's edge tiles end up as wall even
            // though they were also added to the room.
            int xStart = iXCorner, xEnd = iXCorner + iWidth, yStart = iYCorner, yEnd = iYCorner + iHeight;
            for (int i = xStart; i <= xEnd; i++)
            {
                ChangeTileToArchetype(i, iYCorner, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(i, yEnd, TerrainType.TT_WALL, true);
            }
            for (int i = yStart; i <= yEnd; i++)
            {
                ChangeTileToArchetype(iXCorner, i, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(xEnd, i, TerrainType.TT_WALL, true);
            }
        }

        /// <summary>
        /// Resets explored, line-of-sight and lit flags on every tile each update before running
        /// the base update, so towns never fall into shadow.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, dmGame theGame)
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;
            }
            base.Update(gameTime, theGame);
        }
        /// <summary>
        /// Tries four free spots for holes, the first two of one hole type and the last two of
        /// another, and skips any spot that is invalid. It then puts a stove next to a wall.
        /// </summary>
        public virtual void BuildRundownHouse(ref dmDungeonRoom useRoom, dmGame theGame)
        {
            //spawn holes
            for (int i = 0; i < 4; i++)
            {
                LocValue tileLoc = useRoom.GetFreeSpaceInRoom(this, true);
                if (tileLoc.IsValid())
                {
                    dmActor newHole = theGame.SpawnActorFromArchetype(i < 2 ? "floor_hole_01" : "floor_hole_02");
                    newHole.Location = tileLoc;
                    AddObjectToTile(newHole, GetTile(newHole.Location));
                }
            }

            //spawn stove
            LocValue stoveLoc = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this, true);
            stoveLoc = useRoom.GetFreeSpaceNextToWallInRoom(this, true);
            if (stoveLoc.IsValid())
            {
                dmActor newStove = theGame.SpawnActorFromArchetype("stove_prop");
                newStove.Location = stoveLoc;
                AddObjectToTile(newStove, GetTile(newStove.Location));
            }
        }

        /// <summary>
        /// Furnishes a house room with up to two bookshelves against walls, a table with chairs and
        /// a rug away from the walls and exit, and a stove by a wall. Each piece is skipped when no
        /// valid spot is found.
        /// </summary>
        public virtual void BuildHouse(ref dmDungeonRoom useRoom, dmGame theGame)
        {
            //spawn bookshelves up against x2 walls
            for (int i = 0; i < 2; i++)
            {
                LocValue oneByWall = useRoom.GetFreeSpaceNextToWallInRoom(this, true);
                if (oneByWall.IsValid())
                {
                    dmBookshelf myOneByWall = (dmBookshelf)theGame.SpawnActorFromArchetype("usable_bookshelf");
                    myOneByWall.Location = oneByWall;
                    AddObjectToTile(myOneByWall, GetTile(myOneByWall.Location));
                }
            }

            //spawn table/chair down
            LocValue tableLoc = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this, true);
            if (tableLoc.IsValid())
            {
                dmActor myTable = theGame.SpawnActorFromArchetype("table_two_chairs_prop");
                myTable.Location = tableLoc;
                AddObjectToTile(myTable, GetTile(myTable.Location));
            } 
            //spawn rug
            LocValue rugLoc = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this, true);
            if (rugLoc.IsValid())
            {
                dmActor rug = theGame.SpawnActorFromArchetype("red_yellow_rug_prop");
                rug.Location = rugLoc;
                AddObjectToTile(rug, GetTile(rug.Location));
            }  
       
            // The stove goes in last, so it takes a wall spot that the bookshelves have not
            // already used.
            LocValue stoveLoc = useRoom.GetFreeSpaceNextToWallInRoom(this, true);
            if (stoveLoc.IsValid())
            {
            dmActor newStove = theGame.SpawnActorFromArchetype("stove_prop");
            newStove.Location = stoveLoc;
            AddObjectToTile(newStove, GetTile(newStove.Location));
            }
        }
        /// <summary>
        /// Turns the room into a weapon shop, builds a counter, and moves the smith onto the
        /// counter location. Finally it marks the room as having a purpose.
        /// </summary>
        public virtual void BuildAWeaponShop(ref dmDungeonRoom useRoom, dmGame theGame)
        {
            dmActor shopKeep = ConvertRoomToShop(theGame, ref useRoom, "npc_weaponsmith", "sign_weapon_shop");
            LocValue counterTopLoc = BuildCountertop(ref useRoom, 3, 2, theGame, (dmShopkeeper)shopKeep);
            // The smith is removed from its old tile's contents before its location changes, so it
            // is not listed on two tiles.
            GetTile(shopKeep.Location).RemoveObjectFromContainedList(shopKeep);
            shopKeep.Location = counterTopLoc;
            AddObjectToTile(shopKeep, GetTile(counterTopLoc));
            useRoom.bHasPurpose = true;
        }

        /// <summary>
        /// Turns the room into an inn, records the innkeeper in ListOfNPCs, and adds three beds
        /// owned by the innkeeper. It also places bookshelves, a table and a rug.
        /// </summary>
        public virtual void BuildAnInn(ref dmDungeonRoom useRoom, dmGame theGame)
        {
            dmShopkeeper innKeeper = ConvertRoomToShop(theGame, ref useRoom, "npc_innkeeper", "sign_inn") as dmShopkeeper;
            // The as casts give null if the spawned keeper is not of that type, and the null is
            // added to the list as it is.
            ListOfNPCs.Add(innKeeper as dmTownsmans);
            
            useRoom.bHasPurpose = true;
            //add beds
            for (int i = 0; i < 3; i++)
            {
                // Ownership ties each bed to the innkeeper.
                dmUsableActor newBed = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_bed");
                newBed.Location = useRoom.GetFreeSpaceNextToWallInRoom(this, true);
                AddObjectToTile(newBed, GetTile(newBed.Location));
                newBed.actorsWhoOwnMe.Add(innKeeper as dmActor);
            }
            //spawn bookshelves up against x 2 walls
            for (int i = 0; i < 2; i++)
            {
                LocValue oneByWall = useRoom.GetFreeSpaceNextToWallInRoom(this, true);
                if (oneByWall.IsValid())
                {
                    dmBookshelf myOneByWall = (dmBookshelf)theGame.SpawnActorFromArchetype("usable_bookshelf");
                    myOneByWall.Location = oneByWall;
                    AddObjectToTile(myOneByWall, GetTile(myOneByWall.Location));
                }
            }
            //spawn table/chair down
            LocValue tableLoc = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this, true);
            if (tableLoc.IsValid())
            {
                dmActor myTable = theGame.SpawnActorFromArchetype("table_two_chairs_prop");
                myTable.Location = tableLoc;
                AddObjectToTile(myTable, GetTile(myTable.Location));
            }
            //spawn rug
            LocValue rugLoc = useRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this, true);
            if (rugLoc.IsValid())
            {
                dmActor rug = theGame.SpawnActorFromArchetype("red_yellow_rug_prop");
                rug.Location = rugLoc;
                AddObjectToTile(rug, GetTile(rug.Location));
            }
        }

        /// <summary>
        /// Positions within two tiles of the grid edge open a leave-area dialog instead of allowing
        /// the move. With width 40, x = 0, 1 or 39 triggers it, because 40 - 38 = 2 is not below 2.
        /// </summary>
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            if (iXLoc < 2 || (iWorldSizeX - iXLoc) < 2 || iYLoc < 2 || iWorldSizeY - iYLoc < 2)
            {
                string[] questionArray = new string[2];
                questionArray[0] = "Exit " + levelName + "?";
                questionArray[1] = "";
                dmDialogBox theQuestion = new dmDialogBox(theGame.dungeonMans, "Exit " + levelName + "?", questionArray);
                // The dialog reason tells the hero's dialog handling that this question is about
                // leaving the area.
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
                theQuestion.bUseSmallBox = true;
                theGame.SpawnDialog(theQuestion);                
                // Returning false stops the move into the edge band.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Removes every tree prop, matched by archetype name, from the square of side 2 × iRange +
        /// 1 around the center. Off-map coordinates give a null tile and are skipped.
        /// </summary>
        public virtual void RemoveTreesWithinRangeOfLocation(LocValue centerLoc, int iRange, dmGame theGame)
        {
                for (int x = centerLoc.X - iRange; x <= centerLoc.X + iRange; x++)
                {
                    for (int y = centerLoc.Y - iRange; y <= centerLoc.Y + iRange; y++)
                    {
                        WorldTile checkTile = GetTile(x, y);
                        if (checkTile != null)
                        {
                            foreach (dmActor daChild in checkTile.ContainedObjects())
                            {
                                if (daChild.ArchetypeName == genData.treeActorType)
                                {                                    
                                    daChild.RemoveMeFromGame(theGame);
                                }
                            }
                        }
                    }
                }
            
        }

        /// <summary>
        /// Places a memorial only when the gazetteer records a hero who brought this town maximum
        /// prosperity and that hero is no longer alive. The stone replaces the fountain on the
        /// townCenter tile.
        /// </summary>
        public void PlaceHeroStatueIfNeeded()
        {
            dmGame theGame =  dmUtilities.theGame;
            //set up memorial if the player is ready
            int townIndex = 0;
            GazetteerTownEntry currentTown = dmGazetteer.GetGTEForTown(levelName, ref townIndex);
            // Null or empty means no hero is recorded, so nothing is placed.
            if (currentTown.heroWhoBroughtMaximumProsperity == null || currentTown.heroWhoBroughtMaximumProsperity == "")
            {
                return;
            }
            // The hero record is looked up by the name stored on the town entry.
            RecordOfPlayerCharacter hero = dmGazetteer.GetRecordOfPlayerCharacter(currentTown.heroWhoBroughtMaximumProsperity);
            //living heroes don't get a memorial stone
            if (hero.bIsAlive)
            {
                return;
            }
            //spawn a memorial stone in the center of town. Make the fountain retire.
            dmMemorialStone myStone = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
            myStone.GenerateMemorial(hero);

            // The stone goes on the townCenter tile, which is where the layout code put the
            // fountain.
            WorldTile fountain = GetTile(townCenter);
            foreach(dmActor child in fountain.ContainedObjects())
            {
                if (child.ArchetypeName == "fountain_splashy")
                {
                    child.RemoveMeFromGame(theGame);
                }
            }
            AddObjectToTile(myStone, fountain);



        }

        public override string GetDescriptionString()
        {
            return "The friendly town of " + levelName;
        }
        public override string GetAreaStringForTitleBar()
        {
            return levelName;
        }

        /// <summary>
        /// Towns have no stairs; they are left through the edge dialog and the overworld gateway.
        /// </summary>
        public override bool AreaHasStairs()
        {
            return false;
        }
        /// <summary>
        /// Spawns a townsman, puts it on the tile and anchors it there when anchorRange is zero or
        /// more. If the town has an unassigned quest and this townsman can give quests, the quest's
        /// giver name and sprite are set to this townsman and the townsman is given the quest name.
        /// </summary>
        public virtual dmTownsmans SpawnTownsmans(LocValue location, string arch, int anchorRange)
        {
            dmTownsmans newTownsman = (dmTownsmans)theGame.SpawnActorFromArchetype(arch);
            GetTile(location).AddObjectToContainedList(newTownsman);
            newTownsman.Location = location;
            // A negative range leaves the townsman without an anchor.
            if (anchorRange >= 0) newTownsman.SetAnchorLocation(location, anchorRange);

            // The town's quest (made with the world) goes to the first townsman who can give one.
            dmQuest quest = dmGazetteer.GetUnassignedQuestForTown(levelName);
            if (quest != null && newTownsman.bCanGiveQuest)
            {
                quest.questGiver = newTownsman.Name;
                quest.questGiverSprite = newTownsman.sprite;
                newTownsman.questToGive = quest.questName;
            }
            return newTownsman;
        }

        /// <summary>
        /// Builds floor, wall and path render data for every tile with fancy walls turned off. It
        /// then chooses textures: exterior or interior wall, interior floor, shadowed exterior
        /// floor, or town grass with a random cell of the grass sheet.
        /// </summary>
        public override void CreateOokRenderDataForTiles()
        {
            bOokRendering_ForceNoFancyWalls = true;//true for towns, because they were all designed before the cap and corner changes
                        for (int i = 0; i < iMaxTiles; i++)
                        {
                            WorldTile checkTile = GetTile(i);
                
                            if (checkTile != null)
                            {
                                // Plains count as floor here, so grass gets floor render data.
                                if (checkTile.IsFloor() || checkTile.iTerrain == TerrainType.TT_PLAINS)
                                {
                                    DetermineOokFloorData(checkTile);
                                }
                
                                else if (checkTile.IsWall())
                                {
                                    DetermineOokWallData(checkTile);
                                }
                                // Tiles with a path terrain get a second pass of wall data with
                                // the path flag set, which draws the path over the floor.
                                if (checkTile.pathTerrain != TerrainType.TT_NULL)
                                {
                                    DetermineOokWallData(checkTile, true);
                                }

                                //figure out the corners
                                if (checkTile.IsWall())
                                {
                                    // A wall whose south side opens onto the outdoors or the map
                                    // edge takes the exterior wall texture; other walls take the
                                    // interior one.
                                    if (IsWallAnOutsideWall(checkTile))
                                    {

                                       
                                            PointRegularWallAtExteriorWallTexture(checkTile);
                                        
                                        
                                    }
                                    else
                                    {

                                        PointWallTileAtInteriorWallTexture(checkTile);
                                    }
                                    
                                }
                                else if (checkTile.iTerrain==TerrainType.TT_FLOOR || checkTile.iTerrain == TerrainType.TT_FLOOR5)//if it's a floor tile set it as the floor normally
                                {
                                    
                                    // Counter tiles (TT_FLOOR5) use the indoor floor texture, the
                                    // same as plain floors.
                                    PointRegularFloorAtInteriorFloor(checkTile);
                                }
                                else if (IsExteriorFloorTile(checkTile))
                                {
                                    //if it's a snow shadow tile then change it to snow
                                    if (checkTile.floorShadowStyle != WorldTile.ookTileShadow.none)//for snow
                                    {
                                        // Exterior tiles with a shadow style use the exterior
                                        // floor conversion instead of the plain grass sheet.
                                        ConvertTileFloorTextureDataToExteriorFloor(checkTile);
                                    }
                                    else
                                    {
                                        // Grass tiles use the town grass sheet, which has 64-pixel
                                        // cells.
                                        checkTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");

                                        if (checkTile.iTerrain == TerrainType.TT_PLAINS)//normal grass floor
                                        {
                                            checkTile.rectOokFloor.Y = 0;
                                            // One of four cells on the top row: X is 0, 64, 128 or
                                            // 192.
                                            checkTile.rectOokFloor.X = 64 * (dmUtilities.RandomInt() % 4);
                                        }
                                        if (checkTile.iTerrain == TerrainType.TT_FLOOR3)//grass floor with flowers
                                        {
                                            checkTile.rectOokFloor.Y = 64;
                                            // One of six cells on the flowers row: X is 0 to 320
                                            // in steps of 64.
                                            checkTile.rectOokFloor.X = 64 * (dmUtilities.RandomInt() % 6);
                                        }
                                        if (checkTile.iTerrain == TerrainType.TT_FLOOR5)//grass floor with path
                                        {
                                            Debugger.Break();
                                        }
                                    }
                                }

                            }
                        }
            // The flag is cleared again so that other levels are not drawn without fancy walls.
            bOokRendering_ForceNoFancyWalls = false;

        }

         /// <summary>
         /// A wall counts as outside only when the tile south of it is off the map or is an
         /// exterior floor; fences and non-walls never do. For example, a wall on the bottom row
         /// has no south neighbor and so is outside.
         /// </summary>
         public override bool IsWallAnOutsideWall(WorldTile checkTile)
        {
            if (checkTile == null ||checkTile.IsFence()||!checkTile.IsWall())
            {
            	return false;
            }
            // Only the south neighbor is checked, so a wall with open ground only to its north,
            // east or west is treated as interior.
            WorldTile checkTile2 = GetTileNeighbor(checkTile, CompassDirection.CD_S);
            if (checkTile2 == null)
            {
                return true;
            }
            if (IsExteriorFloorTile(checkTile2))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plains, flowers (TT_FLOOR3) and snow shadow (TT_FLOOR4) are outdoor floors. The tile
        /// must not be null, because its terrain is read without a check.
        /// </summary>
        public override bool IsExteriorFloorTile(WorldTile checkTile)
        {
            if (checkTile.iTerrain == TerrainType.TT_PLAINS)
            {
                return true;
            }
            if (checkTile.iTerrain == TerrainType.TT_FLOOR3)//flowers
            {
                return true;
            }
            if (checkTile.iTerrain == TerrainType.TT_FLOOR4)//snowshadow
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null tile returns false; plains count as floor as well as anything IsFloor accepts.
        /// </summary>
        public override bool IsFloorTile(WorldTile checkTile)
        {
            if (checkTile != null)
            {
                if (checkTile.IsFloor() || checkTile.iTerrain == TerrainType.TT_PLAINS)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
