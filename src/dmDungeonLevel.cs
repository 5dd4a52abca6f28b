/*
 * Builds, runs and saves one dungeon floor on top of the shared world-data base class. Generation
 * carves rooms and places stairways, doors, chests, shops and monsters, and it records room links
 * and depths that later placement rules read. DoBaseGenerateWorldFunctionsForDungeon has to run
 * first: it seeds the random generator, loads the dungeon data and sets the floor number, and
 * threat, save names and stair destinations all come from that number. During play, Update
 * recomputes fog of war and EndOfHeroTurnUpdate drives the wandering-monster countdown, while hero
 * deaths are written back into the gazetteer entry held in myGDE. Saving writes tiles, rooms and
 * stair positions to a binary stream, and after loading, PostLoadMapCleanup rebuilds stair lists,
 * the exit gateway and render data from the loaded actors.
 */
namespace DungeonMans
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using System.IO;
    using System.Runtime.Remoting;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Tile iOwningRoom values and room ids both index ListOfRooms, so rooms must stay in id order
    /// and must not be removed once tiles refer to them.
    /// </summary>
    public class dmDungeonLevel : wgWorldData
    {
        public int iRoomCount;
        public int difficulty;
        /// <summary>
        /// One-based floor number. Floor 1 is the entrance floor: its up stairs lead out of the
        /// dungeon and its entrance room gets no spawns.
        /// </summary>
        public int floorNum;
        /// <summary>
        /// Indexed by room id and by tile iOwningRoom; null until a subclass or ReadFromBinaryFile
        /// fills it, which several methods check before use.
        /// </summary>
        protected List<dmDungeonRoom> ListOfRooms;
        protected List<dmDungeonHall> ListOfHalls;
        /// <summary>
        /// Refers to the same object as genData once generation or loading has run; the two are
        /// assigned together.
        /// </summary>
        public dmDungeonData dunData;
        /// <summary>
        /// Gazetteer entry for this dungeon. It supplies base threat and boss data, receives stair
        /// counts and death records, and is null for areas with no dungeon entry.
        /// </summary>
        public GazetteerDungeonEntry myGDE;
        public dmMenace menace;

        /// <summary>
        /// Up gateways in build order, so a gateway's gatewayIdForLevel is its index here; after
        /// loading the list is rebuilt and sorted.
        /// </summary>
        public List<dmGateway> stairsUp;
        public List<dmGateway> stairsDown;



        /// <summary>
        /// Gateway used by LeaveArea. After a load only iGatewayOutOfAreaID is known until
        /// PostLoadMapCleanup matches it to an actor.
        /// </summary>
        public dmGateway     gatewayOutOfArea;
        /// <summary>
        /// Actor m_id of the exit gateway as read from a save; 0 stands for none.
        /// </summary>
        public int           iGatewayOutOfAreaID;

        


        


        /// <summary>
        /// Overwritten from genData each time PopulateRoom runs.
        /// </summary>
        public string treasureTable;
        public string[] strTerrainArchetypeList;
        public string strSpecialRoomClass;

        public bool bInExitAreaButDeclined;
        public bool bIntroMessagePlayed;
        public bool bRandomChampionSpawned;
        public bool bHasDungeonBoss;
        public bool bHasWanderingMonsters;
        /// <summary>
        /// Hero turns left before the next wandering monster; counts down only while
        /// bHasWanderingMonsters is set.
        /// </summary>
        public int iTicksTillWanderingMonster;

        /// <summary>
        /// Creatures gathered while the floor is populated; CreateRandomChampions picks its
        /// champions from this list.
        /// </summary>
        public List<dmCreature> listOfCreaturesDuringSpawning;

        /// <summary>
        /// Last computed threat, written both by SetThreatLevel and by DetermineThreatFromLocation.
        /// </summary>
        public int iActualThreat; 


        /// <summary>
        /// Set by using dungeon data, considered a debug method
        /// </summary>
        /// <param name="theGame"></param>
        public virtual void InitializeFromData(dmGame theGame)
        {
            // Without dunData the two colors keep their current values, but the gazetteer lookup
            // and the spawn list are still set up.
            if (dunData != null)
            {
                unlitColor = dunData.unlitColor;
                dungeonBGColor = dunData.bgColor;
            }
            int off = 0;
            // The lookup goes by levelName, so the name must be assigned before this runs; the
            // offset it returns through off is discarded.
            myGDE = dmGazetteer.GetGDEForDungeon(levelName, ref off);

            // Each call makes a new list and drops any creatures collected earlier.
            listOfCreaturesDuringSpawning = new List<dmCreature>();
        }

        /// <summary>
        /// The three overloads accept a tile, coordinates or a location, and none of them does
        /// anything at this level; subclasses supply the behaviour.
        /// </summary>
        public virtual void MarkAsExpansionSeed(ref WorldTile thisTile, int iRoomNum)
        {
        }

        public virtual void MarkAsExpansionSeed(int x, int y, int iRoomNum)
        {
        }

        public virtual void MarkAsExpansionSeed(LocValue vHere, int iRoomNum)
        {
        }

        /// <summary>
        /// Generate a base area to begin placing terrrain types
        /// </summary>
        /// <param name="WorldGenSeed"></param>
        /// <param name="_theGame"></param>
        /// <param name="strAreaName"></param>
        public virtual void DoBaseGenerateWorldFunctionsForDungeon(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, 
                                                                     string strGenData, int iBaseThreat)
        {
            // Seeding first makes every later random roll during generation repeat for the same
            // WorldGenSeed.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);
            theGame = _theGame;
            // genData and dunData end up as the same object; a generation archetype that is not
            // dungeon data makes the cast throw.
            genData = (dmDungeonData)theGame.GetGenerationDataArchetype(strGenData);
            dunData = (dmDungeonData)genData;
            baseThreat = iBaseThreat;
            // floorNum has to be set before SetThreatLevel, which derives the threat from it.
            floorNum = _floorNum;
            SetThreatLevel(iBaseThreat);
            

            levelName = strAreaName;
            // For an area named "Old Mine" on floor 2 this gives "Old_Mine_F_2". BuildUpStairway
            // and BuildDownStairway build the same pattern for the neighbouring floors, so all
            // three must stay in step.
            saveName = levelName.Replace(' ', '_');
            saveName = saveName + "_F_" + floorNum.ToString();

            // Runs last because the gazetteer lookup inside uses the levelName set just above.
            InitializeFromData(theGame);
        }

        /// <summary>
        /// Convenience form that always walls the map edge.
        /// </summary>
        protected virtual void GenerateClearDungeonBaseMap(string baseArc)
        {
            GenerateClearDungeonBaseMap(baseArc, true);
        }

        protected virtual void GenerateClearDungeonBaseMap(string baseArc, bool bWallEdges)
        {
            // Allocates a fresh tile array, replacing any existing map, and fills every slot with
            // a lit tile of the base archetype.
            worldTileData = new WorldTile[iMaxTiles];
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(baseArc);
                worldTileData[i].iTileID = i;
                worldTileData[i].bIsLit = true;
                // Row-major layout: with iWorldSizeX of 80, index 165 sits at x 5, y 2.
                worldTileData[i].Location.X = (i % iWorldSizeX);
                worldTileData[i].Location.Y = (i / iWorldSizeX);
                if (bWallEdges)
                {
                    // Walls the outer two rings. With a width of 80 that means columns 0, 1, 78
                    // and 79, and the same rule applies to the top and bottom rows.
                    if (i % iWorldSizeX < 2 ||
                        i / iWorldSizeX < 2 ||
                        i % iWorldSizeX > iWorldSizeX - 3 ||
                        i / iWorldSizeX > iWorldSizeY - 3)
                    {
                        ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
                    }
                }
            }
        }

        public override dmDungeonData GetAreaDungeonData()
        {
            return dunData;
        }

        protected void SetThreatLevel(int iBaseThreat)
        {
            // Floor 3 with base threat 2 gives 4. Floor 1 with base 0 gives 0, which is raised to
            // the minimum of 1.
            iActualThreat = floorNum + iBaseThreat - 1;
            if (iActualThreat < 1)
            {
                iActualThreat = 1;
            }
        }

        /// <summary>
        /// Create world for dungeon level, pieces here and in functions in subclasses
        /// sometimes called by other dungeon subclasses.
        /// </summary>
        /// <param name="WorldGenSeed"></param>
        /// <param name="theGame"></param>
        /// <param name="strAreaName"></param>
        /// <param name="_floorNum"></param>
        /// <param name="gde"></param>
        /// <param name="iBaseThreat"></param>
        public virtual void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, 
                                            int _floorNum, GazetteerDungeonEntry gde, int iBaseThreat)
        {
            // The entry is stored here because the string overload only receives its archetype
            // name.
            myGDE = gde;

            GenerateWorld(WorldGenSeed, theGame, strAreaName, _floorNum, gde.dungeonArchetype, iBaseThreat);
        }

        //okay = I'm making this a virtual so I can stick with the same definition for generateworld for both the dungeon
        //and the overworld so I can use a more general purpose LoadArea function.
        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, 
                                            string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            // Uses the floorNum already on the object; the _floorNum argument is not applied in
            // this override.
            SetThreatLevel(iBaseThreat);
            
            GenerateRenderTiles();
            //the rest should go in the overridden functions of subclasses
        }


        protected virtual void BuildRoom(int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType,
                                        ref dmDungeonRoom room)
        {
            // The base version only decides ambient light: a remainder from 26 to 99 lights the
            // room. Carving the room is left to subclasses.
            room.bRoomHasAmbientLight = (dmUtilities.RandomInt() % 100) > 25;
        }

        /// <summary>
        /// Spawns an up gateway at location, adds it to the tile and to stairsUp, and returns its
        /// index in that list. dunData must already be loaded.
        /// </summary>
        protected virtual int BuildUpStairway(LocValue location)
        {
            dmGateway upStairway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");
            
            // A sprite name of "none" keeps the gateway archetype's default sprite.
            if (dunData.stairsUpSprite != null && dunData.stairsUpSprite != "none")
            {
                upStairway.AssignSprite(dunData.stairsUpSprite);
            }

            // Up stairs on the first floor leave the dungeon instead of loading another floor.
            if (floorNum == 1)
            {
                upStairway.bSendToOverworld = true;
                upStairway.levelName = "̉ ࢛ ė ۖ ";
            }
            else
            {
                upStairway.bSendToOverworld = false;
                // Other floors point at the same dungeon one floor up. On floor 3 the save name
                // ends in _F_2, matching what DoBaseGenerateWorldFunctionsForDungeon builds for
                // floor 2.
                upStairway.levelName = levelName;
                upStairway.saveName = upStairway.levelName.Replace(' ', '_');
                upStairway.saveName = upStairway.saveName + "_F_" + (floorNum - 1).ToString();
            }

            upStairway.Location = location;
            upStairway.iDestinationFloor = floorNum - 1;
            upStairway.direction = GatewayDirection.up;
            AddObjectToTile(upStairway, GetTile(upStairway.Location));

            if (this.stairsUp == null)
            {
                stairsUp = new List<dmGateway>();
            }
            // The id is the list count before adding, so ids run 0, 1, 2 in build order.
            // GetStartLocation uses these ids to pair stairs between adjacent floors.
            upStairway.gatewayIdForLevel = stairsUp.Count;
            upStairway.areaGenerationData = dunData.ArchetypeName;
            upStairway.worldArchetypeToLoad = dunData.worldArchetype;

            stairsUp.Add(upStairway);

            return upStairway.gatewayIdForLevel;
        }

        /// <summary>
        /// Down counterpart of BuildUpStairway; it returns the gateway itself instead of its index,
        /// and its destination is always the next floor of the same dungeon.
        /// </summary>
        protected virtual dmGateway BuildDownStairway(LocValue location)
        {
            dmGateway dnStairway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");

            if (dunData.stairsDownSprite != null && dunData.stairsDownSprite != "none")
            {
                dnStairway.AssignSprite(dunData.stairsDownSprite);
            }

            dnStairway.bSendToOverworld = false;
            dnStairway.iDestinationFloor = floorNum + 1;
            dnStairway.levelName = levelName;
            dnStairway.saveName = dnStairway.levelName.Replace(' ', '_');
            dnStairway.saveName = dnStairway.saveName + "_F_" + (floorNum + 1).ToString();

            dnStairway.Location = location;
            dnStairway.direction = GatewayDirection.down;

            AddObjectToTile(dnStairway, GetTile(location));
            if (stairsDown == null)
            {
                stairsDown = new List<dmGateway>();
            }
            // Same numbering rule as the up stairs, so down stair n on this floor pairs with up
            // stair n on the floor below.
            dnStairway.gatewayIdForLevel = stairsDown.Count;

            dnStairway.areaGenerationData = dunData.ArchetypeName;
            dnStairway.worldArchetypeToLoad = dunData.worldArchetype;
            
            stairsDown.Add(dnStairway);


            return dnStairway;
        }

        /// <summary>
        /// Stores how many down stairways this floor has in the gazetteer slot for the floor (floor
        /// 1 uses index 0), or zero when none were built. myGDE must be set.
        /// </summary>
        protected void FinalizeDownStairwellCount()
        {
            if (stairsDown == null)
            {
                myGDE.downStairwaysOnFloor[floorNum - 1] = 0;
            }
            else
            {
                myGDE.downStairwaysOnFloor[floorNum - 1] = stairsDown.Count;
            }
        }

        public virtual dmContainer CreateTreasureChestInRoom(dmDungeonRoom TargetRoom, string strOptionalChestArc, string strOptionalNumItemsDieRoll)
        {
            // Returns null when there is no room or the room reports no free tile; otherwise the
            // chest is built by CreateTreasureChestAtLocation.
            if (TargetRoom == null)
            {
                return null;
            }

            LocValue targetLoc = TargetRoom.GetFreeSpaceInRoom(this);
            if (!targetLoc.IsValid())
            {
                return null;
            }

            return CreateTreasureChestAtLocation(targetLoc, strOptionalChestArc, strOptionalNumItemsDieRoll);
        }

        public dmContainer CreateTreasureChestAtLocation(LocValue chestLoc, string strOptionalChestArc, string strOptionalNumItemsDieRoll)
        {
            // A null archetype falls back to the dungeon's chest type. An archetype that spawns
            // nothing makes the method return null with nothing placed.
            string chestArc = strOptionalChestArc == null ? dunData.chestType : strOptionalChestArc;
            dmContainer treasureChest = (dmContainer)theGame.SpawnActorFromArchetype(chestArc);
            if (treasureChest == null)
            {
                return null;
            }

            treasureChest.treasureTable = dunData.masterAreaTreasureTable;
            // Rank comes from the floor's threat; the dungeon version of
            // DetermineThreatFromLocation ignores the position it is given.
            treasureChest.iTreasureRank = DetermineThreatFromLocation(chestLoc);
            // The default item count is 2 + 1d3, so 3 to 5 items.
            treasureChest.numItems = strOptionalNumItemsDieRoll == null ? dmUtilities.RollDice("2+1d3") :
                                                                          dmUtilities.RollDice(strOptionalNumItemsDieRoll);

            //with class feature 512 enabled, bump the chest rank and item count by one.
            if (theGame.dungeonMans != null)
            {
                if ((theGame.dungeonMans.enabledClassFeatures & 512) != 0)
                {
                    treasureChest.iTreasureRank += 1;
                    treasureChest.numItems += 1;
                }
            }

            AddObjectToTile(treasureChest, chestLoc.X, chestLoc.Y);

            return treasureChest;
        }

        public override WorldTile TurnTileToRoad(ref WorldTile changeTile, dmGame theGame, string roadTileType)
        {
            // The terrain is read before the base conversion replaces the tile, so a road cut
            // through a wall or door tile gets a door on the new tile.
            bool bWasWall = false;

            if (changeTile.iTerrain == TerrainType.TT_WALL || changeTile.iTerrain == TerrainType.TT_DOOR)
            {
                bWasWall = true;
            }

            WorldTile newTile = base.TurnTileToRoad(ref changeTile, theGame, roadTileType);

            if (bWasWall)
            {
                CreateDoorAtLocation(newTile, theGame);
            }

            return newTile;
        }

        /// <summary>
        /// Removes everything on the tile, builds a fresh tile of the first terrain type that
        /// carries over the old tile's active data, and places the tree on it. The new tile
        /// replaces the old one in worldTileData at the old tile's id.
        /// </summary>
        public virtual dmActor CreateTreeAtLocation(WorldTile checkTile, dmGame theGame, string treeArchetype)
        {
            List<dmActor> containedObjs = checkTile.ContainedObjects();
            foreach (dmActor containedObject in containedObjs)
            {
                containedObject.RemoveMeFromGame(theGame);
            }

            WorldTile tile = theGame.CreateTileFromArchetype(dunData.terrainTileTypes[0]); 
            tile.CopyActiveInformation(checkTile);
       
            dmActor anObj = theGame.SpawnActorFromArchetype(treeArchetype);
            anObj.Location.X = tile.Location.X;
            anObj.Location.Y = tile.Location.Y;

            tile.Location = anObj.Location;

            if (anObj != null)
            {
                AddObjectToTile(anObj, tile);
            }

            //Singular Tiles after all are the only tiletype that's random.
            worldTileData[checkTile.iTileID] = tile;
            return anObj;
        }

        /// <summary>
        /// Same replacement pattern as CreateTreeAtLocation but with the door terrain and
        /// dunData.doorType. The spawned actor is cast to dmDoor, so that archetype must produce a
        /// door.
        /// </summary>
        public virtual dmDoor CreateDoorAtLocation(WorldTile checkTile, dmGame theGame)
        {
            List<dmActor> containedObjs = checkTile.ContainedObjects();
            foreach (dmActor containedObject in containedObjs)
            {
                containedObject.RemoveMeFromGame(theGame);
            }

            WorldTile tile = theGame.CreateTileFromArchetype(dunData.terrainTileTypes[13]); //door
            tile.CopyActiveInformation(checkTile);

            dmActor newDoor = theGame.SpawnActorFromArchetype(dunData.doorType);
            AddObjectToTile(newDoor, tile);

            //Singular Tiles after all are the only tiletype that's random.
            worldTileData[tile.iTileID] = tile;
            return (dmDoor)newDoor;
        }

        public override dmDoor AddDoorToRoom(WorldTile checkTile, dmDungeonRoom room, dmGame theGame)
        {
            dmDoor newDoor = CreateDoorAtLocation(checkTile, theGame);
            if (room != null)
            {
                // Stores the tile id, not the door actor; ConvertRoomToShop and
                // AddDungeonMerchantToRoom later walk these ids to find the door actors on them.
                room.doorsInRoom.Add(checkTile.iTileID);
            }
            return newDoor;
        }

        public virtual void LightUpRoom(dmDungeonRoom chkRoom, dmGame theGame)
        {
            // Lights every room tile and its eight neighbours, so the walls and doorways around
            // the room are lit as well; the room is then flagged as lit.
            foreach (int i in chkRoom.tilesInRoom)
            {
                WorldTile chkTile = worldTileData[i];
                chkTile.ChangeTileLighting(true);

                //trace around the tile to turn on the lights to all surrounding tiles,
                // this means some tiles will get turned on, and then off again even from a
                // single room perspective
                for (int j = 0; j < 8; j++)
                {
                    WorldTile neighbor = GetTileNeighbor(chkTile, j);
                    if (neighbor != null)
                    {
                        neighbor.ChangeTileLighting(true);
                    }
                }
            }

            chkRoom.bRoomHasBeenLit = true;
        }

        public virtual void ApplyWallAndFloorVariants()
        {
            // When iFloorVariant is positive, tiles owned by rooms with a purpose are skipped.
            // Otherwise a tile whose roll leaves remainder zero, about one in ten, may get a wall
            // variant.
            for (int i = 0; i < worldTileData.Length; i++)
            {
                WorldTile chkTile = worldTileData[i];

                if (dunData.iFloorVariant > 0 && chkTile.iOwningRoom >= 0 && ListOfRooms.Count > 0)
                {
                    dmDungeonRoom chkRoom = ListOfRooms[chkTile.iOwningRoom];
                    if (chkRoom != null && chkRoom.bHasPurpose == true)
                    {
                        continue;
                    }    
                }

                if ((dmUtilities.RandomInt() % 10) <= 0)
                {

                    if (chkTile.iTerrain == TerrainType.TT_WALL && dunData.iWallVariant > 0)
                    {
                        foreach (dmActor chkObj in chkTile.ContainedObjects())                        
                        {
                            if (chkObj.ArchetypeName == dunData.terrainTileTypes[27])
                            {
                                // Shifts the sprite right by whole 64-pixel frames from 1 to
                                // iWallVariant; with iWallVariant 3 the shift is 64, 128 or 192.
                                chkObj.sprite.xLoc += 64 * ((dmUtilities.RandomInt() % dunData.iWallVariant)+1);
                            }                    
                        }
                    }
                }
            }

            // Render data is rebuilt so the shifted sprites are used.
            CreateOokRenderDataForTiles();
        }

        /// <summary>
        /// Used by CreateOverworld to set variance on the look of the tile.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetOutdoorWildGrassTileVariance()
        {
            // Picks a variance from 0 to 3 when the first roll's remainder is under 5, and from 0
            // to 5 otherwise, so the low values come up more often.
            if ((dmUtilities.RandomInt() % 10) < 5)
            {
                return dmUtilities.RandomInt() % 4;
            }
            return dmUtilities.RandomInt() % 6;
        }

        public override void LeaveArea(dmGame theGame)
        {
            // Only sets the flags. The map change happens later when the game acts on
            // currentActivatedGateway and bChangeMapThisFrame.
            theGame.currentActivatedGateway = this.gatewayOutOfArea;            
            theGame.bChangeMapThisFrame = true;
            theGame.bUpdateWorldThisTick = true;
        }

        public override void ProcessFogOfWar(dmGame theGame)
        {
            // Skips the whole pass while HalfDoneSmoothMoving reports false, so lighting keeps its
            // previous state during that part of a move.
            if (!theGame.dungeonMans.HalfDoneSmoothMoving())
            {
                return;
            }

            LocValue dmans = (LocValue)theGame.dungeonMans.GetWorldPosition();
            // The loops run from 30 below to 29 above the hero on each axis, a 60 by 60 window;
            // tiles outside it keep their last lighting.
            int startX = dmans.X - 30;
            int endX = dmans.X + 30;
            int startY = dmans.Y - 30;
            int endY = dmans.Y + 30;
                       

            //okay get all visible tiles, set tintColor
            for (int i = startX; i < endX; i++)
            {
                for (int j = startY; j < endY; j++)
                {
                    WorldTile vTile = GetTile(i, j);
                    if (vTile != null)
                    {
                        // With line of sight enforced, every tile in the window starts unseen:
                        // explored tiles drop to 0.2 and unexplored ones to 0.
                        // FadeLightingOverArea relies on that exact 0.2 value.
                        if (enforceLOS())
                        {
                            vTile.bHasHeroLOS = false;
                            vTile.fBrightness = vTile.bExplored ? 0.2f : 0.0f;
                        }
                        else
                        {
                            // Without line of sight every tile in the window counts as seen, and
                            // the lighting calculation and fades below are skipped.
                            vTile.bHasHeroLOS = true;
                        }
                        vTile.tintColor = Color.White;
                    }
                }
            }

            //calc los
            if (enforceLOS())
            {
                // Runs after the reset so it marks sight on a clean window.
                DoLineOfSightCalcuationForActor(theGame.dungeonMans, LOSCalculationType.LOSCalc_IsLit, theGame.dungeonMans.iLightRadius, theGame);
            }

            //update visibility, lit, explored, seen
            for (int i = startX; i < endX; i++)
            {
                for (int j = startY; j < endY; j++)
                {
                    WorldTile vTile = GetTile(i, j);
                    if (vTile != null)
                    {
                        vTile.tintColor = Color.White;
                        // A tile is revealed and its objects are told they were seen only when it
                        // is both in sight and lit.
                        if (vTile.bHasHeroLOS && vTile.bIsLit)
                        {
                            RevealTile(ref vTile);
                            List<dmActor> actorList = vTile.ContainedObjects();
                            foreach (dmActor seenObject in actorList)
                            {
                                seenObject.SeenBy(theGame.dungeonMans, theGame);
                            }

                            if (theGame.dungeonMans.bDebugMode)
                            {
                                vTile.tintColor = Color.Pink;
                            }
                        }
                        else if (theGame.dungeonMans.bDebugMode)
                        {                            
                            vTile.tintColor = EvlatroColor.Cyan;
                        }
                    }
                }
            }

            // The hero's own tile gets full brightness whether or not the calculation reached it.
            WorldTile hTile = GetTile(dmans);
            //light hero by default, for now.
            if (hTile != null)
            {
                hTile.fBrightness = 1.0f;
            }
            

            //fade immediate area
            if (enforceLOS())
            {
                // Four passes build a gradient. The 0.9 pass may dim and touches only tiles in
                // sight; each later pass raises explored 0.2 tiles that border brighter ones to
                // its threshold, so light steps down through 0.75 and 0.4 to the 0.2 level.
                FadeLightingOverArea(startX, endX, startY, endY, 0.9f, true, false);
                FadeLightingOverArea(startX, endX, startY, endY, 0.75f, false, true);
                FadeLightingOverArea(startX, endX, startY, endY, 0.4f, false, true);
                FadeLightingOverArea(startX, endX, startY, endY, 0.2f, false, true);
            }

            //use colors in fog of war array to change tile brightness.
            theGame.theRenderer.AdjustFOWColorArray(this, true, false, false);
        }
        /// <summary>
        /// Runs the same reset, sight calculation and fades first around originLoc and then around
        /// destLoc, each in a 40 by 40 window from 20 below to 19 above. Each result goes to the
        /// renderer with a different flag set, and the method does nothing when line of sight is
        /// not enforced.
        /// </summary>
        public void CreateLOSGradientFromOriginToDest(LocValue originLoc, LocValue destLoc)
        {
            if (enforceLOS())
            {
                int smallX = originLoc.X - 20;
                int bigX = originLoc.X + 20;
                int smallY = originLoc.Y - 20;
                int bigY = originLoc.Y + 20;

                for (int i = smallX; i < bigX; i++)
                {
                    for (int j = smallY; j < bigY; j++)
                    {
                        WorldTile chkTile = GetTile(i, j);
                        if (chkTile != null)
                        {
                            chkTile.fBrightness = chkTile.bExplored ? 0.2f : 0.0f;
                            chkTile.tintColor = Color.White;
                            chkTile.bHasHeroLOS = false;
                        }
                    }
                }
                // Sight is traced from originLoc rather than from the hero's own position, using
                // the hero's light radius.
                DoLineOfSightCalcuationForActorFromLocation(theGame.dungeonMans, originLoc, LOSCalculationType.LOSCalc_IsLit, theGame.dungeonMans.iLightRadius, theGame);

                // The origin tile is used without a null check, so originLoc, and later destLoc,
                // must lie on the map.
                GetTile(originLoc).fBrightness = 1.0f;

                //fade immediate area
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.9f, true, false);
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.75f, false, true);
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.4f, false, true);
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.2f, false, true);

                //use colors in fog of war array to change tile brightness.
                theGame.theRenderer.AdjustFOWColorArray(this, false, true, false);


                // Same steps for destLoc. Tiles shared by both windows are reset again, so the
                // second result overwrites the first before it goes to the renderer.
                smallX = destLoc.X - 20;
                bigX = destLoc.X + 20;
                smallY = destLoc.Y - 20;
                bigY = destLoc.Y + 20;

                for (int i = smallX; i < bigX; i++)
                {
                    for (int j = smallY; j < bigY; j++)
                    {
                        WorldTile chkTile = GetTile(i, j);
                        if (chkTile != null)
                        {
                            chkTile.fBrightness = chkTile.bExplored ? 0.2f : 0.0f;
                            chkTile.tintColor = Color.White;
                            chkTile.bHasHeroLOS = false;
                        }
                    }
                }
                DoLineOfSightCalcuationForActorFromLocation(theGame.dungeonMans, destLoc, LOSCalculationType.LOSCalc_IsLit, theGame.dungeonMans.iLightRadius, theGame);


                GetTile(destLoc).fBrightness = 1.0f;

                //fade immediate area
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.9f, true, false);
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.75f, false, true);
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.4f, false, true);
                FadeLightingOverArea(smallX, bigX, smallY, bigY, 0.2f, false, true);
                //use colors in fog of war array to change tile brightness.
                theGame.theRenderer.AdjustFOWColorArray(this, false, false, true);
                // Set only after both results have gone to the renderer.
                theGame.theRenderer.bDebugBlendFOWHasBeenSet = true;
            }
        }

        /// <summary>
        /// Changes only the tiles on a brightness edge inside the rectangle, and applies the
        /// changes after the scan so each pass moves the edge by one ring.
        /// </summary>
        private void FadeLightingOverArea(int x1, int x2, int y1, int y2, float fLightThreshold, bool bAllowTileDimming, bool bAllowNonLOSTilesToBeThisBright)
        {
            List<int> lightTiles = new List<int>();

            for (int i = x1; i < x2; i++)
            {
                for (int j = y1; j < y2; j++)
                {
                    WorldTile chkTile = GetTile(i, j);
                    if (chkTile != null)
                    {
                        // Exact float equality works because the reset code assigns the literal
                        // 0.2f. Such a tile is collected when any of its eight neighbours is
                        // brighter than 0.2.
                        bool isHighest = false;
                        //First find the highest values
                        if (chkTile.fBrightness == 0.2f)
                        {
                            isHighest = true;
                        }

                        // Other tiles at or above the threshold are collected when any neighbour
                        // is below it, which is the rim of the bright region.
                        if (isHighest || chkTile.fBrightness >= fLightThreshold)
                        {
                            //go through all neighbors
                            bool belowBounds = false;
                            // The scan of the 3 by 3 block stops at the first neighbour that
                            // qualifies; neighbours off the map are ignored.
                            for (int x = i - 1; x <= i + 1 && !belowBounds; x++)
                            {
                                for (int y = j - 1; y <= j + 1 && !belowBounds; y++)
                                {
                                    WorldTile checkTile = GetTile(x, y);
                                    if (checkTile != null && checkTile != chkTile)
                                    {
                                        if (isHighest && checkTile.fBrightness > 0.2f)
                                        {
                                            belowBounds = true;
                                        }
                                        else if (!isHighest && checkTile.fBrightness < fLightThreshold)
                                        {
                                            belowBounds = true;
                                        }
                                    }
                                }
                            }

                            // The Contains check keeps each tile id in the list once.
                            if (belowBounds && !lightTiles.Contains(chkTile.iTileID))
                            {
                                lightTiles.Add(chkTile.iTileID);
                            }
                        }
                    }
                }
            }

            foreach (int i in lightTiles)
            {
                WorldTile chkTile = GetTile(i);

                // Without bAllowTileDimming only tiles at or below the threshold change, so a pass
                // can raise brightness but never lower it: at 0.75 a 0.2 tile becomes 0.75, while
                // a 0.9 tile stays as it is. Tiles out of sight change only when
                // bAllowNonLOSTilesToBeThisBright is set.
                if (bAllowTileDimming || chkTile.fBrightness <= fLightThreshold)
                {
                    if (bAllowNonLOSTilesToBeThisBright || chkTile.bHasHeroLOS)
                    {
                        chkTile.fBrightness = fLightThreshold;
                    }
                }
            }
        }

        public virtual void AddDungeonMerchantToRoom(dmGame theGame, ref dmDungeonRoom thisRoom)
        {
            // The shopkeeper goes on a free tile away from walls and exits; the torches below sit
            // on its east and west neighbours, which must exist.
            LocValue shopCenter = thisRoom.GetFreeSpaceThatDoesntTouchWallsOrBlockExit(this, false);
            dmShopkeeper shopkeeper = (dmShopkeeper)theGame.SpawnActorFromArchetype("npc_dungeon_merchant");
            AddObjectToTile(shopkeeper, shopCenter.X, shopCenter.Y);

            // Every door actor on the room's recorded door tiles will alert the shopkeeper when it
            // opens.
            foreach (int doorTerrainTileID in thisRoom.doorsInRoom)
            {
                WorldTile doorTerrainTile = GetTile(doorTerrainTileID);
                List<dmActor> contObjects = doorTerrainTile.ContainedObjects();
                foreach (dmActor a in contObjects)
                {
                    //let any doors sent a message when shop is closed (this effects their graphic)
                    if (a is dmDoor)
                    {
                        dmDoor chkDoor = (dmDoor)a;
                        chkDoor.actorsToAlertWhenIAmOpened.Add(shopkeeper);
                    }
                }
            }

            WorldTile showTile = GetTile(shopCenter);
            WorldTile tileToMoveTo = GetTileNeighbor(showTile, CompassDirection.CD_E);
            dmActor movActor = theGame.SpawnActorFromArchetype("dungeon_merchant_torch");//post torch
            AddObjectToTile(movActor, tileToMoveTo);
            movActor.Location = tileToMoveTo.Location;
            tileToMoveTo = GetTileNeighbor(showTile, CompassDirection.CD_W);
            movActor = theGame.SpawnActorFromArchetype("dungeon_merchant_torch");//post torch
            AddObjectToTile(movActor, tileToMoveTo);
            movActor.Location = tileToMoveTo.Location;
            // Marking the room purposeful keeps later passes out of it: wall variants, free-space
            // searches, wandering-monster spawns and random shop selection all skip such rooms.
            thisRoom.bHasPurpose = true;   
        }

        public dmDungeonRoom GetRoomFromID(int roomid)
        {
            // Returns null for -1, for a level without rooms, and for ids past the end of the
            // list.
            if (roomid == -1 || ListOfRooms == null || roomid >= ListOfRooms.Count)
            {
                return null;
            }

            return ListOfRooms[roomid];
        }


        public override void Update(GameTime gameTime, dmGame theGame)
        {
            // Fog of war is updated before the base update runs.
            this.ProcessFogOfWar(theGame);
            base.Update(gameTime, theGame);
        }

        //I've restructured my tile, so now the way I remove the Walls when you tread in is to remove walls from in front
        //and around to the sides.
        public void RevealTile(ref WorldTile tile)
        {
            // Marks the tile explored first; wall tiles are then cleaned up using the wall
            // archetype at index 27 of the terrain table.
            OnTileExplored(tile);
            if (tile.iTerrain == TerrainType.TT_WALL)
            {
                CleanUpWallTiles(ref tile, dunData.terrainTileTypes[27]); //wall
            }
        }

        /// <summary>
        /// Layout: archetype name length and characters, floor, world size, level name, start
        /// location, visibility flag, one record per tile, rooms, down stairs, up stairs and the
        /// exit gateway id. ReadFromBinaryFile reads the same fields in the same order, so any
        /// change here must be mirrored there.
        /// </summary>
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            char[] ArchNam = dunData.ArchetypeName.ToCharArray();
            // The length comes from genData and the characters from dunData; they are the same
            // object, so the count matches what ReadFromBinaryFile passes to ReadChars.
            w.Write(genData.ArchetypeName.Length);
            w.Write(ArchNam);
            w.Write(floorNum);
            w.Write(WorldSizeX);
            w.Write(WorldSizeY);
            w.Write(levelName);
            w.Write(startLocation.X);
            w.Write(startLocation.Y);

            w.Write(bAlwaysVisible);

            // Each tile record holds a terrain byte, an explored byte and two texture coordinate
            // ints. Actors on the tile are not part of it.
            for (int i = 0; i < worldTileData.Length; i++)
            {
                WorldTile wt = GetTile(i);
                int terrainType = (int)wt.iTerrain;
                w.Write((byte)terrainType);
                // Throws when the dungeon data has no tile archetype for a terrain, because
                // loading recreates every tile from that table.
                if (dunData.terrainTileTypes[terrainType] == null)
                {
                    throw new Exception("Ɲ ͯ ̈ " + (TerrainType)terrainType + "");
                }

                w.Write((byte)(wt.bExplored ? 1 : 0));

                w.Write(wt.texCoords.X);
                w.Write(wt.texCoords.Y);
            }

            // no need to save actors or doors, they are saved implicitly with the object list.

            if (ListOfRooms == null)
            {
                // A level without a room list writes a count of zero.
                w.Write(0);
            }
            else
            {
                //rooms
                w.Write(ListOfRooms.Count);
                
                foreach (dmDungeonRoom room in ListOfRooms)
                {
                    w.Write(room.iRoomID);
                    // An empty class name is written as "none", which tells the loader to build a
                    // plain dmDungeonRoom.
                    if (room.strClassNameForSaving == "")
                    {
                        w.Write("none");
                    }
                    else
                    {
                        w.Write(room.strClassNameForSaving);
                    }
                    
                    room.WriteToBinaryFile(ref w);
                }
            }

            //stairsdown
            if (stairsDown == null)
            {
                // Stair counts are single bytes, each followed by its X,Y pairs. The loader reads
                // these positions only to keep the stream in step.
                w.Write((byte)0);
            }
            else
            {
                w.Write((byte)stairsDown.Count);
                for (int i = 0; i < stairsDown.Count; i++)
                {
                    w.Write(stairsDown[i].Location.X);
                    w.Write(stairsDown[i].Location.Y);
                }
            }

            //stairsup
            if (stairsUp == null)
            {
                w.Write((byte)0);
            }
            else
            {
                w.Write((byte)stairsUp.Count);
                for (int i = 0; i < stairsUp.Count; i++)
                {
                    w.Write(stairsUp[i].Location.X);
                    w.Write(stairsUp[i].Location.Y);
                }
            }

            // 0 is written when there is no exit gateway; the loader treats 0 as none.
            if (gatewayOutOfArea != null)
            {
                w.Write(gatewayOutOfArea.m_id);
            }
            else
            {
                w.Write(0);
            }
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            // The archetype name comes first because the dungeon data it names is needed to
            // rebuild every tile.
            int ArchNamLen = r.ReadInt32();
            char[] ArchNam = r.ReadChars(ArchNamLen);

            string strArchetypeName = new string(ArchNam);

            theGame = _theGame;
            // Loading replaces theGame, genData and dunData from the save, whatever they held
            // before.
            genData = (dmAreaData)_theGame.GetGenerationDataArchetype(strArchetypeName);
            dunData = (dmDungeonData)genData;

            floorNum = r.ReadInt32();
            int wsx = r.ReadInt32();
            int wsy = r.ReadInt32();
            string strLevelName = r.ReadString();
            // InitializeWorld runs before the tile loop, which fills worldTileData using the saved
            // size.
            InitializeWorld(wsx, wsy, strLevelName, _theGame);

            startLocation.X = r.ReadInt32();
            startLocation.Y = r.ReadInt32();

            bAlwaysVisible = r.ReadBoolean();

            int totalTiles = wsx * wsy;
            for (int i = 0; i < totalTiles; i++)
            {
                byte terrainTypeInByteForTile = r.ReadByte();
                int terrainTypeForTile = (int) terrainTypeInByteForTile;

                // The terrain byte indexes the dungeon's tile archetype table, the same table
                // WriteToBinaryFile checked before saving.
                worldTileData[i] = theGame.CreateTileFromArchetype(dunData.terrainTileTypes[terrainTypeForTile]);
                worldTileData[i].iTileID = i;
                worldTileData[i].iTerrain = (TerrainType)terrainTypeForTile;
                worldTileData[i].Location.X = (i % wsx);
                worldTileData[i].Location.Y = (i / wsx);
                bool isExplored = r.ReadByte() == 1 ? true : false;
                worldTileData[i].bExplored = isExplored;
                // Every loaded tile starts lit; only the explored flag and texture coordinates
                // come from the save.
                worldTileData[i].bIsLit = true;
                worldTileData[i].texCoords.X = r.ReadInt32();
                worldTileData[i].texCoords.Y = r.ReadInt32();
            }
            
            /*
             *  I don't need to recreate actors or doors since I save all the actors in the game list 
             *  and then relink to the doors and tiles when I load them, and then I save the tiles and relink them 
             * 
             */

            //rooms
            ListOfRooms = new List<dmDungeonRoom>();
            // Halls are not saved, so the list starts empty after a load.
            ListOfHalls = new List<dmDungeonHall>();

            int roomCount = r.ReadInt32();
            
            for (int i = 0; i < roomCount; i++)
            {
                dmDungeonRoom loadingRoom = null;
                int roomID =  r.ReadInt32();
                string strArchClassName = r.ReadString();

                // Room subclasses are rebuilt by reflection from the saved class name inside the
                // DungeonMans namespace, so a renamed room class can no longer be loaded. "none"
                // gives a plain dmDungeonRoom.
                if (strArchClassName != "none")
                {
                    ObjectHandle objHandle = Activator.CreateInstance(null, "DungeonMans." + strArchClassName);
                    loadingRoom = (dmDungeonRoom)objHandle.Unwrap();
                }
                else
                {
                    loadingRoom = new dmDungeonRoom();
                }

                loadingRoom.ReadFromBinaryFile(ref r, (dmGame)theGame, this, roomID);
                loadingRoom.PostLoadCleanup(this);
                ListOfRooms.Add(loadingRoom);
            }

            //stairway
            int stairsDownCount = r.ReadByte();
            // The stair positions are read and dropped; both lists stay empty until
            // PostLoadMapCleanup rebuilds them from the gateway actors.
            stairsDown = new List<dmGateway>();
            for (int i = 0; i < stairsDownCount; i++)
            {
                int stairX = r.ReadInt32();
                int stairY = r.ReadInt32();
            }

            int stairsUpCount = r.ReadByte();
            stairsUp = new List<dmGateway>();
            for (int i = 0; i < stairsUpCount; i++)
            {
                int stairX = r.ReadInt32();
                int stairY = r.ReadInt32();
            }
            // Resolved into gatewayOutOfArea by PostLoadMapCleanup once the actors exist.
            iGatewayOutOfAreaID = r.ReadInt32();
        }

        public override void PostLoadMapCleanup(dmGame theGame)
        {
            // Requires dunData, so ReadFromBinaryFile must have run first.
            unlitColor = dunData.unlitColor;
            dungeonBGColor = dunData.bgColor;

            // A missing name is taken from the game's current level, which the gazetteer lookup
            // below needs.
            if (levelName == null || levelName == "")
            {
                levelName = theGame.theCurrentLevel.levelName;
            }

            int off = 0;
            myGDE = dmGazetteer.GetGDEForDungeon(levelName, ref off);

            // Both stair lists are rebuilt from scratch out of every gateway actor in the game,
            // sorted by direction.
            stairsDown = new List<dmGateway>();
            stairsUp = new List<dmGateway>();
            
            foreach (dmActor chkObj in theGame.allActors)
            {
                if (chkObj is dmGateway)
                {
                    dmGateway chkGateway = (dmGateway)chkObj;
                    if (chkGateway.direction == GatewayDirection.down)
                    {
                        stairsDown.Add(chkGateway);
                    }
                    else if (chkGateway.direction == GatewayDirection.up)
                    {
                        stairsUp.Add(chkGateway);
                    }
                }

                // An id of 0 means no exit gateway was saved, so no actor is matched for it.
                if (iGatewayOutOfAreaID != 0 && chkObj.m_id == iGatewayOutOfAreaID)
                {
                    gatewayOutOfArea = (dmGateway)chkObj;
                }
            }

            //These need to be sorted when they're brought in, because that's where the order
            //is generally set.
            stairsDown.Sort(new Comparison<dmGateway>(dmUtilities.SortStairways));
            // After sorting, the stair lists have the order GetStartLocation expects when it
            // indexes them by gatewayIdForLevel.
            stairsUp.Sort(new Comparison<dmGateway>(dmUtilities.SortStairways));

            // Rooms get a second cleanup now that the stair and gateway links are back.
            if (ListOfRooms != null)
            {
                foreach (dmDungeonRoom room in ListOfRooms)
                {
                    room.PostLoadCleanup(this);
                }
            }

            // The order matters: wall variants first, then render data for the tiles, then the
            // render tiles themselves.
            ApplyWallAndFloorVariants();
            CreateOokRenderDataForTiles();

            GenerateRenderTiles();
        }

        public virtual dmCreature SpawnCreature(LocValue location, string arch, int anchorRange = -1)
        {
            // The creature is added to the tile's contents and given the location; the archetype
            // must spawn a dmCreature.
            dmCreature create = (dmCreature)theGame.SpawnActorFromArchetype(arch);
            GetTile(location).AddObjectToContainedList((dmActor)create);
            create.Location = location;
            // anchorRange defaults to -1, which leaves the creature unanchored; 0 or more anchors
            // it to its spawn point with that range.
            if (anchorRange >= 0)
            {
                create.SetAnchorLocation(location, anchorRange);
            }      
            return create;
        }

        /// <summary>
        /// When we go into the dungeon level we want to look to see if any dungeonmans have died on this level of dungeon
        /// </summary>
        public virtual void BuildPyresForEachFallenDungeonmans()
        {
            // A null list means no fallen heroes are waiting on this floor.
            List<RecordOfPlayerCharacter> list = dmGazetteer.GetUncollectedDungeonmansWhoDiedHere(myGDE, floorNum);
            if (list == null)
            {
                return;
            }

            LocValue startLoc = startLocation;
            // The fallback spot is a clear tile next to the first up stair when there is one, and
            // the level's start location otherwise.
            if (this.stairsUp != null && this.stairsUp.Count > 0)
            {
                startLoc = FindClearSpaceAdjacentTo(stairsUp[0].Location, false, true);
            }                

            foreach (RecordOfPlayerCharacter record in list)
            {
                dmDeadDungeonmansMemorial pyre = (dmDeadDungeonmansMemorial)theGame.SpawnActorFromArchetype("hero_memorial");
                // Each memorial gets its own random free tile. If the search fails, every memorial
                // that fails goes on the same fallback tile.
                LocValue memValue = GetFreeSpaceInLevel();
                if (!memValue.IsValid())
                {
                    memValue = startLoc;
                }
                AddObjectToTile(pyre, memValue.X, memValue.Y);
                pyre.BuildFromHeroRecord(record);
            }
        }

        public LocValue GetFreeSpaceInLevel()
        {
            bool foundFree = false;
            LocValue returnVal = new LocValue();
            returnVal.Invalidate();

            int loopCount = 0;
            // Tries up to 10000 random tiles and returns an invalidated location if none
            // qualifies.
            while (!foundFree && loopCount < 10000)
            {
                loopCount++;
                int x = dmUtilities.RandomInt() % iWorldSizeX;
                int y = dmUtilities.RandomInt() % iWorldSizeY;
                WorldTile wt = GetTile(x,y);

                if (wt != null)
                {
                    // Clipped, wall, base-terrain and reserved tiles are rejected, as are tiles
                    // holding a blocking object or a door.
                    if (!wt.bClipped && !wt.IsWall() && wt.iTerrain != TerrainType.TT_DUNGEON_BASE && !(wt.bNotFreeSpaceOrStairs))
                    {
                        bool nonDilbertCompatible = false;
                        List<dmActor> contObjs = wt.ContainedObjects();
                        foreach (dmActor objA in contObjs)
                        {
                            if (objA.bBlockTileEntry)
                            {
                                nonDilbertCompatible = true;
                            }

                            if (objA is dmDoor)
                            {
                                nonDilbertCompatible = true;
                            }
                        }

                        if (!nonDilbertCompatible)
                        {
                            // Tiles in rooms with a purpose or rooms that forbid stairs are
                            // rejected too, keeping stairs and memorials out of shops and special
                            // rooms.
                            if (wt.iOwningRoom > 0)
                            {
                                int index = wt.iOwningRoom;

                                if (ListOfRooms != null && ListOfRooms.Count > index && (ListOfRooms[index].bHasPurpose || ListOfRooms[index].bForbidStairs))
                                {
                                    nonDilbertCompatible = true;
                                }
                            }
                        }

                        if (!nonDilbertCompatible)
                        {
                            returnVal = wt.Location;
                            foundFree = true;
                        }
                    }
                }
            }

            return returnVal;
        }

        public virtual void CreateBorderAroundMap(int iBorderThickness, TerrainType newTerrain)
        {
            int yMax = iWorldSizeY - 1;
            int xMax = iWorldSizeX - 1;

            // Each pass i draws one ring of lines, so a thickness of 2 converts the two outermost
            // rows on each side.
            for (int i = 0; i < iBorderThickness; i++)
            {
                // Pass i's top line runs from (0, i) to (xMax, i), and its bottom line runs from
                // (0, yMax - i) to (xMax, yMax - i).
                WorldTile startTile = GetTile(i * iWorldSizeX);
                WorldTile endTile = GetTile((iWorldSizeX - 1) + (i * iWorldSizeX));

                ConvertLineToTerrain(startTile, endTile, newTerrain, false, true);

                startTile = GetTile((yMax - i) * iWorldSizeX);
                endTile = GetTile((yMax - i) * iWorldSizeX + xMax);

                ConvertLineToTerrain(startTile, endTile, newTerrain, false, true);


                // The left line for pass i runs down column i from row 0 to row yMax.
                startTile = GetTile(i);
                endTile = GetTile((yMax * iWorldSizeX) + i);

                ConvertLineToTerrain(startTile, endTile, newTerrain, false, true);

                startTile = GetTile(xMax - i);
                endTile = GetTile((yMax * iWorldSizeX) + xMax);

                ConvertLineToTerrain(startTile, endTile, newTerrain, false, true);
            }
        }

        /// <summary>
        /// Finds a Tile in the area specified that doesn't qualify as a Wall, Forest, or Mountain, but doesn't block Entry, 
        /// or has a door on it. if bEmpty is false, it will return a valid location as long as it can cleanly walk to it (no mountains)
        /// the difference is location validity requires no actors.
        /// After a thousand misses, function drops trou and gives up.
        /// </summary>
        public LocValue GetFreeSpaceInArea(int xMin, int yMin, int width, int height, bool bEmpty)
        {
            bool foundFree = false;
            LocValue returnVal = new LocValue();
            returnVal.Invalidate();
            // Negative minimums give an invalid location at once. width and height must be
            // positive, since the modulo below throws on zero.
            if (xMin < 0 || yMin < 0)
            {
                return returnVal;
            }
            int loopCount = 0;
            // Gives up after 1000 random probes and returns the invalidated location.
            while (!foundFree && loopCount < 1000)
            {
                loopCount++;
                int x = xMin + (dmUtilities.RandomInt() % width);
                int y = yMin + (dmUtilities.RandomInt() % height);
                WorldTile wt = GetTile(x, y);

                if (wt != null)
                {
                    if (wt.iTerrain != TerrainType.TT_WALL && wt.iTerrain != TerrainType.TT_FOREST && wt.iTerrain != TerrainType.TT_MOUNTAIN)
                    {
                        bool nonDilbertCompatible = false;
                        List<dmActor> contObjs = wt.ContainedObjects();
                        foreach (dmActor objA in contObjs)
                        {
                            // With bEmpty set, any object at all disqualifies the tile; otherwise
                            // only blocking objects and doors do.
                            if (bEmpty)
                            {
                                nonDilbertCompatible = true;
                            }

                            if (objA.bBlockTileEntry)
                            {
                                nonDilbertCompatible = true;
                            }

                            if (objA is dmDoor)
                            {
                                nonDilbertCompatible = true;
                            }
                        }

                        if (!nonDilbertCompatible)
                        {
                            returnVal = wt.Location;
                            foundFree = true;
                        }
                    }
                }
            }
            return returnVal;
        }
        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            int iStairwayID = 0;
            if (stairwell.direction == GatewayDirection.down)
            {
                // Arriving by a down stairway lands on the up stairway with the same id on this
                // floor. An id past the end falls back to stair 0, so arriving by down stair 2 on
                // a floor with two up stairs lands on up stair 0.
                iStairwayID = stairwell.gatewayIdForLevel < stairsUp.Count ? stairwell.gatewayIdForLevel : 0;
                return (stairsUp[iStairwayID].Location);
            }
            else if (stairwell.direction == GatewayDirection.up)
            {
                // Arriving by an up stairway lands on the matching down stairway, with the same
                // fallback.
                iStairwayID = stairwell.gatewayIdForLevel < stairsDown.Count ? stairwell.gatewayIdForLevel : 0;
                return (stairsDown[iStairwayID].Location);
            }

            // Any other direction logs a message and uses the first up stair, so stairsUp must not
            // be empty.
            theGame.AddStringToLog("^1Whoops: GetStartLocation is confused about finding a stairwell here^7");
            return (stairsUp[0].Location);
        }

        // Functions for Dungeon Generation
        /// <summary>
        /// Assign a connection between two rooms within this world data,
        /// this allows this connection to be validated during the room generation
        /// process.
        /// </summary>
        public void RecordConnectionBetweenRooms(int iRoomID1, int iRoomID2)
        {
            // A link from a room to itself is ignored.
            if (iRoomID2 == iRoomID1)
            {
                return;
            }

            // Negative ids throw. Ids past the end of ListOfRooms throw from the indexer below.
            if (iRoomID1 < 0 || iRoomID2 < 0)
            {
                throw new SystemException("");
            }

            dmDungeonRoom fromRoom = ListOfRooms[iRoomID1];
            dmDungeonRoom toRoom = ListOfRooms[iRoomID2];

            // Links are stored in both rooms and never duplicated, so calling this twice for the
            // same pair changes nothing.
            if (!fromRoom.connectedRooms.Contains(iRoomID2))
            {
                fromRoom.connectedRooms.Add(iRoomID2);
            }

            if (!toRoom.connectedRooms.Contains(iRoomID1))
            {
                toRoom.connectedRooms.Add(iRoomID1);
            }
        }

       public void ListAllRoomConnections()
        {
            foreach (dmDungeonRoom room in ListOfRooms)
            {
                foreach (int roomConnection in room.connectedRooms)
                {
                    
                }
            }
        }

        /// <summary>
        /// Spreads depths outward from a room whose own depth is already set, with 0 for the
        /// entrance. A neighbour is updated when it has no depth (-1) or when this path is shorter,
        /// and the update then recurses from it. If a room first reached at depth 3 is later found
        /// by a path giving 2, it and everything beyond it are lowered.
        /// </summary>
        public void DetermineRoomDepth(ref dmDungeonRoom thisRoom)
        {
            foreach (int chkRmID in thisRoom.connectedRooms)
            {
                dmDungeonRoom chkRoom = ListOfRooms[chkRmID];
                if (chkRoom.iRoomDepthFromEntrance == -1 || chkRoom.iRoomDepthFromEntrance > thisRoom.iRoomDepthFromEntrance+1)
                {
                    chkRoom.iRoomDepthFromEntrance = thisRoom.iRoomDepthFromEntrance + 1;
                    DetermineRoomDepth(ref chkRoom);
                }
            }

            // Each room's tiles take its depth, and they are restamped whenever the room is
            // reached by a shorter path.
            foreach (int i in thisRoom.tilesInRoom)
            {
                WorldTile chkTerTile = GetTile(i);
                chkTerTile.iDepthFromCenter = thisRoom.iRoomDepthFromEntrance;
            }
        }
        
        public virtual void PopulateRoom(ref dmDungeonRoom room, dmGame theGame)
        {
            //do not spawn monsters (or anything else like loot) in the starting room of floor 1.
            if (room.iRoomDepthFromEntrance == 0 && floorNum == 1)
            {
                // The first room of the first floor stays empty of monsters, traps and loot.
                return;
            }

            //spawn monsters first
            int chance = 70 + (10 * room.iRoomDepthFromEntrance);
            // Monster chance is 70 + 10 per depth step + half the tile count. Depth 2 with 40
            // tiles gives 110; above 100 the chance is doubled to 220 and gives 2 encounters with
            // no roll. Otherwise one encounter is placed unless the roll's remainder exceeds the
            // chance.
            chance += room.tilesInRoom.Count / 2;

            int spawnCount = 0;

            if (chance > 100)
            {
                chance *= 2;
                spawnCount = chance / 100;
            }
            else if ((dmUtilities.RandomInt() % 100) > chance)
            {
                return;
            }
            else
            {
                spawnCount = 1;
            }

            while (spawnCount > 0)
            {
                dmUtilities.PlaceEncounterInThisRoom(room, this);
                spawnCount--;
            }

            // Traps are placed whenever the level has a trap table, with no chance roll.
            if (trapTable != null)
            {
                dmDungeonLevel thisLevel = this;
                dmUtilities.PlaceTrapsInThisRoom(trapTable, ref room, theGame, ref thisLevel);
            }

            //Treasure Spawning
            int iRank = DetermineThreatFromLocation(room.NWCorner);

            // The rank computed above is the same for every room because dungeon threat ignores
            // position.
            treasureTable = this.genData.masterAreaTreasureTable;

            // Entrance rooms on deeper floors get monsters and traps but no treasure or barrels.
            if (room.iRoomDepthFromEntrance == 0)
            {
                return;
            }

            // Treasure chance is 40 + 20 per depth step + the full tile count. Depth 1 with 30
            // tiles gives 90, a single roll; depth 3 with 50 tiles gives 150, which is doubled to
            // 300 for 3 drops.
            chance = 40 + (20 * room.iRoomDepthFromEntrance);
            chance += room.tilesInRoom.Count;

            spawnCount = 0;

            if (IsTrivial(theGame.dungeonMans))
            {
                // Floors that IsTrivial reports for the hero have their treasure chance set to
                // zero before the roll.
                chance = 0;
            }

            if (chance > 100)
            {
                chance *= 2;
                spawnCount = chance / 100;
            }
            else if ((dmUtilities.RandomInt() % 100) > chance)
            {
                return;
            }
            else
            {
                spawnCount = 1;
            }

            // Without the class feature only the first drop placed on a free tile can be a chest,
            // at 5 in 100, and later ones are plain items. With the feature each such drop gets a
            // fresh 15 in 100 chance, because the value is set again on every pass.
            int chanceToSpawnContainer = 5;

            while (spawnCount > 0)
            {
                LocValue chestLoc = room.GetFreeSpaceInRoom(this);
                if (chestLoc.IsValid())
                {
                    if (theGame.dungeonMans != null)
                    {
                        if ((theGame.dungeonMans.enabledClassFeatures & 512) != 0)
                        {
                            chanceToSpawnContainer = 15;
                        }
                    }

                    if (dmUtilities.RollDice("1d100") <= chanceToSpawnContainer)
                    {
                        CreateTreasureChestAtLocation(chestLoc, null, null);
                    }
                    else
                    {
                        // A non-chest drop puts one item from the master treasure table, at the
                        // floor's rank, on the free tile.
                        dmUtilities.GenerateItemFromMasterTable(dunData.masterAreaTreasureTable, iRank, GetTile(chestLoc), null, null);
                    }

                    chanceToSpawnContainer = 0;
                }
                spawnCount--;
            }


            //Spawns barrels
            if ((dmUtilities.RandomInt() % 100) < 15)
            {
                // About 15 rooms in 100 get 3d4 barrel attempts (3 to 12); an attempt is skipped
                // when the room reports no free tile.
                int iBarrels = dmUtilities.RollDice("3d4");
                for (int i = 0; i < iBarrels; i++)
                {
                    LocValue chestLoc = room.GetFreeSpaceInRoom(this);
                    if (chestLoc.IsValid())
                    {
                        this.SpawnActorProp(chestLoc.X, chestLoc.Y, "barrel_short");
                    }
                }  
            }
        }

        /// <summary>
        /// Wrapper for SpawningNPC to set location etc...
        /// </summary>
        /// <param name="theGame"></param>
        /// <param name="room"></param>
        /// <param name="npcArc"></param>
        /// <returns></returns>
        public dmTownsmans SpawnNPCInRoom(dmGame theGame, dmDungeonRoom room, string npcArc, bool bAssignToRoom, bool bSpawnInCenter)
        {
            // The archetype must spawn a dmTownsmans. With bSpawnInCenter the NPC goes on the room
            // centre whether or not that tile is free.
            dmTownsmans npc = (dmTownsmans)theGame.SpawnActorFromArchetype(npcArc);
            LocValue spawnLoc = bSpawnInCenter ? room.roomCenter : room.GetFreeSpaceInRoom(this);
           
            GetTile(spawnLoc).AddObjectToContainedList((dmActor)npc);
            npc.Location = spawnLoc;
            // Assigning the NPC also marks the room purposeful, which keeps later placement passes
            // out of it.
            if (bAssignToRoom)
            {
                npc.assignedRoom = room.iRoomID;
                room.bHasPurpose = true;
            }
            return npc;
        }

        /// <summary>
        /// Spawns a shopkeeper in the room and puts a sign on the wall beside the first door.
        /// </summary>
        public dmShopkeeper ConvertRoomToShop(dmGame theGame, ref dmDungeonRoom room, string npcArc, string signArc)
        {
            // The shopkeeper is assigned to the room, so the room is already purposeful here; the
            // archetype must spawn a dmShopkeeper.
            dmTownsmans shopGuy = SpawnNPCInRoom(theGame, room, npcArc, true, false);
            dmShopkeeper merchant = (dmShopkeeper)shopGuy;

            int i = 0;
            LocValue billboardLoc = new LocValue(-1, -1);

            foreach (int doorTileID in room.doorsInRoom)
            {
                WorldTile sDr = GetTile(doorTileID);
                foreach (dmActor obj in sDr.ContainedObjects())
                {
                    // Matches the exact dmDoor type, so door subclasses neither alert the
                    // shopkeeper nor count as the first door.
                    if (obj.GetType() == typeof(dmDoor))
                    {
                        dmDoor door = (dmDoor)obj;
                        door.actorsToAlertWhenIAmOpened.Add((dmActor)shopGuy);
                        //only do the first door
                        if (i == 0)
                        {
                            // From the first door, directions 0, 2, 4 and 6 are tried in order,
                            // and the first wall tile found holds the sign; if none is a wall, no
                            // sign is placed.
                            for (int j = 0; j < 8; j += 2)
                            {
                                //move in a direction
                                Vector2 vDirection = dmUtilities.GetVectorFromCompassDirection((CompassDirection)j);

                                //find valid space
                                LocValue testPosition = obj.Location + vDirection;
                                WorldTile overTile = GetTile(testPosition);
                                if (overTile.iTerrain == TerrainType.TT_WALL)
                                {
                                    billboardLoc = testPosition;
                                    break;
                                }
                            }
                        }
                        i++;
                    }
                }
            }

            room.bHasPurpose = true;

            if (billboardLoc.IsValid())
            {              
                dmBillboard shapeSign = (dmBillboard) theGame.SpawnActorFromArchetype(signArc);              
                shapeSign.Location = billboardLoc;
                GetTile(billboardLoc).AddObjectToContainedList(shapeSign);
            }

            return merchant;
        }

        /// <summary>
        /// Tries to build an L-shaped counter in each room corner in turn: north-west, north-east,
        /// south-east, then south-west. The L uses two sides of a rectangle (width + 1) by (height
        /// + 1) so that it encloses the corner. On success it returns the tile one step right and
        /// down from the rectangle's north-west corner; if no corner fits, it returns an invalid
        /// location.
        /// </summary>
        public virtual LocValue BuildCountertop(ref dmDungeonRoom room, int width, int height, dmGame theGame, dmShopkeeper shopkeeper)
        {
            LocValue ntRet = new LocValue();
            ntRet.Invalidate();

            //nope can't make it fit
            if (room.roomWidth < width + 2 || room.roomHeight < height + 2)
            {
                return ntRet;
            }

            bool isSet = false;

            ntRet = room.NWCorner;
            
            // North-west corner: counters run along the rectangle's east column (except its top
            // tile) and its bottom row (except its leftmost tile).
            if (CheckRoomAreaForEmptyness(room, ntRet, width, height, true))
            {
                for (int i = ntRet.X; i <= ntRet.X + width; i++)
                {
                    for (int j = ntRet.Y; j <= ntRet.Y + height; j++)
                    {
                        if ((i == ntRet.X + width && j > ntRet.Y) || (i > ntRet.X && j == (ntRet.Y + height)))
                        {
                            dmUsableActor obj = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                            obj.Location.X = i;
                            obj.Location.Y = j;

                            AddObjectToTile(obj, GetTile(i, j));
                        }
                    }
                }
                ntRet.X = ntRet.X + 1;
                ntRet.Y = ntRet.Y + 1;
                isSet = true;
            }
            
            //#B
            if (!isSet)
            {
                // North-east corner: the rectangle is moved right by roomWidth - width, and the
                // counters run down its west column and along its bottom row.
                ntRet.X = ntRet.X + (room.roomWidth - width);

                if (CheckRoomAreaForEmptyness(room, ntRet, width, height, true))
                {
                    for (int i = ntRet.X; i <= ntRet.X + width; i++)
                    {
                        for (int j = ntRet.Y; j <= ntRet.Y + height; j++)
                        {
                            if ((i == ntRet.X && j > ntRet.Y) || (i < ntRet.X + width && j == (ntRet.Y + height)))
                            {
                                dmUsableActor obj = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                                obj.Location.X = i;
                                obj.Location.Y = j;

                                AddObjectToTile(obj, GetTile(i, j));
                            }
                        }
                    }
                    ntRet.X = ntRet.X + 1;
                    ntRet.Y = ntRet.Y + 1;
                    isSet = true;
                }
            }

            //#C
            if (!isSet)
            {
                // South-east corner: the rectangle ends at the room's south-east corner, and the
                // counters run up its west column and along its top row.
                ntRet = room.SECorner;
                ntRet.X = ntRet.X - width;
                ntRet.Y = ntRet.Y - height;

                if (CheckRoomAreaForEmptyness(room, ntRet, width, height, true))
                {
                    for (int i = ntRet.X; i <= ntRet.X + width; i++)
                    {
                        for (int j = ntRet.Y; j <= ntRet.Y + height; j++)
                        {
                            if ((i == ntRet.X && j < ntRet.Y + height) || (i < ntRet.X + width && j == (ntRet.Y)))
                            {
                                dmUsableActor obj = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                                obj.Location.X = i;
                                obj.Location.Y = j;

                                AddObjectToTile(obj, GetTile(i, j));
                            }
                        }
                    }
                    ntRet.X = ntRet.X + 1;
                    ntRet.Y = ntRet.Y + 1;
                    isSet = true;
                }
            }

            //#D
            if (!isSet)
            {
                // South-west corner: the rectangle starts at the room's west edge and ends at its
                // bottom, and the counters use its east column and top row.
                ntRet = room.SECorner;
                ntRet.X = room.NWCorner.X;
                ntRet.Y = ntRet.Y - height;

                if (CheckRoomAreaForEmptyness(room, ntRet, width, height, true))
                {
                    for (int i = ntRet.X; i <= ntRet.X + width; i++)
                    {
                        for (int j = ntRet.Y; j <= ntRet.Y + height; j++)
                        {
                            if ((i == ntRet.X + width && j < ntRet.Y + height) || (i > ntRet.X  && j == ntRet.Y))
                            {
                                dmUsableActor obj = (dmUsableActor)theGame.SpawnActorFromArchetype("usable_countertop");
                                obj.Location.X = i;
                                obj.Location.Y = j;

                                AddObjectToTile(obj, GetTile(i, j));
                            }
                        }
                    }
                    ntRet.X = ntRet.X + 1;
                    ntRet.Y = ntRet.Y + 1;
                    isSet = true;
                }
            }

            //ending result - we didn't fit anything 
            if (!isSet)
            {
                ntRet.Invalidate();
                return ntRet;
            }

            //Now assign sprites correctly to these counters
            for (int k = 0; k < room.tilesInRoom.Count; k++)
            {
                WorldTile chkTile = GetTile(room.tilesInRoom[k]);
                List<dmActor> tileActors = chkTile.ContainedObjects();
                foreach (dmActor obj in tileActors)
                {
                    
                    if (obj.ArchetypeName == "usable_countertop")
                    {
                        dmUsableActor counter = (dmUsableActor)obj;

                        // A null shopkeeper leaves the counters without an owner.
                        if (shopkeeper != null)
                        {
                            counter.actorsWhoOwnMe.Add(shopkeeper);
                        }

                        //top
                        if (IsObjectOfArchetypeInTile(GetTile(chkTile.Location.X, chkTile.Location.Y - 1), "usable_countertop"))
                        {
                            //make part of long image
                            counter.sprite.xLoc += 64;
                            if (IsObjectOfArchetypeInTile(GetTile(chkTile.Location.X - 1, chkTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 128;
                            }
                            else if (IsObjectOfArchetypeInTile(GetTile(chkTile.Location.X + 1, chkTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 128;
                                // The right-hand neighbour case also sets bFacingRight, so the
                                // sprite faces the other way.
                                counter.bFacingRight = true;
                            }
                        }
                        //bottom
                        else if (IsObjectOfArchetypeInTile(GetTile(chkTile.Location.X, chkTile.Location.Y + 1), "usable_countertop"))
                        {
                            //make part of long image
                            counter.sprite.xLoc += 64;
                            //find right/left ends
                            if (IsObjectOfArchetypeInTile(GetTile(chkTile.Location.X - 1, chkTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 64;
                            }
                            else if (IsObjectOfArchetypeInTile(GetTile(chkTile.Location.X + 1, chkTile.Location.Y), "usable_countertop"))
                            {
                                counter.sprite.xLoc += 64;
                                counter.bFacingRight = true;
                            }
                        }
                    }
                }
            }
            return ntRet;
        }

        public bool IsObjectOfArchetypeInTile(WorldTile checkTile, string archetype)
        {
            // The tile must not be null; objects are matched by archetype name only.
            foreach (dmObject obj in checkTile.ContainedObjects())
            {
                if (obj.ArchetypeName == archetype)
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void GenerateCircularArea(WorldTile center, int radius, List<int> endPoints, float fStepValue)
        {
            // Casts one ray per fStepValue radians from 0 to 6.28, each radius tiles long, and
            // turns the tiles on it into floor. A step of 0.5 gives 13 rays. The step must be
            // positive, or the loop never ends.
            for (float f = 0.0f; f <= 6.28f; f += fStepValue)
            {
                Vector2 direction = new Vector2(0.0f, 1.0f);
                direction = dmUtilities.RotateVector(direction, f);
                direction *= radius;

                WorldTile dest = GetTile(center.Location + direction);
                // The first ray whose end falls off the map stops the whole method, leaving the
                // remaining rays undrawn.
                if (dest == null)
                {
                    return;
                }
                ConvertLineToTerrain(center, dest, TerrainType.TT_FLOOR);
                // Each ray's end tile is added to endPoints once.
                if (!endPoints.Contains(dest.iTileID))
                {                
                    endPoints.Add(dest.iTileID);
                }
            }
        }

        public virtual bool CheckRoomAreaForEmptyness(dmDungeonRoom room, LocValue nwCornerOfRect, int width, int height, bool bWallsOk)
        {
            // The checked area includes both ends, covering (width + 1) by (height + 1) tiles.
            // Each tile must be on the map, because its result is used without a null check.
            for (int i = nwCornerOfRect.X; i <= nwCornerOfRect.X + width; i++)
            {
                for (int j = nwCornerOfRect.Y; j <= nwCornerOfRect.Y + height; j++)
                {
                    bool bIsWall = false;
                    if (GetTile(i, j).iTerrain == TerrainType.TT_WALL)
                    {
                        if (bWallsOk == false)
                        {
                            return false;
                        }
                        bIsWall = true;
                    }
                    // Door terrain always fails the check, even when walls are allowed.
                    if (GetTile(i, j).iTerrain == TerrainType.TT_DOOR)
                    {
                        return false;
                    }

                    foreach (dmObject obj in GetTile(i, j).ContainedObjects())
                    {
                        // Objects flagged for removal are ignored. Doors fail the check on any
                        // tile, and other blocking objects fail it only on non-wall tiles.
                        if (!obj.bRemove)
                        {
                            if (obj is dmDoor)
                            {
                                return false;
                            }
                            else if (bIsWall == false && obj.bBlockTileEntry)
                            {
                                return false;
                            }
                        }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// This function is called when the map is done pretty much 
        /// </summary>
        /// <param name="iChampionCount"></param>
        public virtual void CreateRandomChampions(int iChampionCount)
        {
            // With no creatures collected during spawning there is nothing to promote.
            if (listOfCreaturesDuringSpawning.Count == 0)
            {
                return;
            }

            // Dungeon threat ignores position, so the coordinates passed here have no effect.
            int iRank = DetermineThreatFromLocation(0,0);
            int iChampionsMade = 0;

            for (int i = 0; i < iChampionCount; i++)
            {
                // Up to 100 redraws look for an entry that is not null and not already a champion;
                // if none is found, this slot makes no champion.
                int failSafe = 100;
                int index = dmUtilities.RandomInt() % listOfCreaturesDuringSpawning.Count;
                dmCreature champ = listOfCreaturesDuringSpawning[index];
                while ((champ == null || champ.iChampionTier > 0) && failSafe > 0)
                {
                    failSafe--;
                    index = dmUtilities.RandomInt() % listOfCreaturesDuringSpawning.Count;
                    champ = listOfCreaturesDuringSpawning[index];
                }
                if (champ != null && champ.iChampionTier <= 0)
                {
                    // The champion is promoted at the floor's threat or its own level, whichever
                    // is higher, and a treasure chest is added to its room.
                    champ.PromoteToChampion(theGame, true, Math.Max(iRank, champ.iLevel));
                    iChampionsMade++;
                    WorldTile wt = GetTile(champ.Location);
                    if (wt != null)
                    {
                        dmDungeonRoom room = ListOfRooms[wt.iOwningRoom];
                        if (room != null)
                        {
                            CreateTreasureChestInRoom(room, null, null);
                        }
                    }
                }
            }

            // The sense message is sent only when at least one champion was made.
            if (iChampionsMade == 1)
            {
                AddDungeonSenseMessage("", dmUtilities.RollDice("20d6"));
            }
            else if (iChampionsMade > 1)
            {
                AddDungeonSenseMessage("", dmUtilities.RollDice("20d6"));
            }
        }

        public virtual void CreateRandomShopInDungeon(dmGame theGame)
        {
            // Up to 1000 random picks look for a room at depth 2 or more, with no purpose, and at
            // least 6 by 6. ListOfRooms must not be empty, since the pick uses a modulo by its
            // count.
            int count = 0;
            dmDungeonRoom shopRoom = null;
            while (count < 1000 && shopRoom == null)
            {
                int roomInd = dmUtilities.RandomInt() % ListOfRooms.Count;
                dmDungeonRoom room = ListOfRooms[roomInd];
                if (room.iRoomDepthFromEntrance < 2 || room.bHasPurpose)
                {
                    count++;
                    continue;
                }

                if (room.roomWidth < 6 || room.roomHeight < 6)
                {
                    count++;
                    continue;
                }

                shopRoom = room;
            }
            if (shopRoom != null)
            {
                // AddDungeonMerchantToRoom marks the room purposeful, so a second call will not
                // choose the same room.
                AddDungeonMerchantToRoom(theGame, ref shopRoom);
                AddDungeonSenseMessage("", dmUtilities.RollDice("20d6"));
            }
        }

        public virtual void UpdateWanderingMonsterCheck()
        {
            if (!bHasWanderingMonsters)
            {
                return;
            }

            // Called once per hero turn from EndOfHeroTurnUpdate; each call lowers the counter by
            // one.
            iTicksTillWanderingMonster -= 1;
            if (iTicksTillWanderingMonster <= 0)
            {
                LocValue heroLoc = theGame.dungeonMans.Location;
                WorldTile heroTile = GetTile(heroLoc);
                if (heroTile == null)
                {
                    return;
                }

                List<int> vacancies = new List<int>();

                // Candidate tiles come from a 120 by 120 window around the hero.
                int xMin = heroLoc.X - 60;
                int xMax = heroLoc.X + 60;
                int yMin = heroLoc.Y - 60;
                int yMax = heroLoc.Y + 60;

                //step 1 get all tiles that are: not in a room with a purpose, not the hero's room, not close, not near up stairs,
                //explored, out of the hero's sight, not a wall
                for (int i = xMin; i < xMax; i++)
                {
                    for (int j = yMin; j < yMax; j++)
                    {
                        WorldTile chkTile = GetTile(i, j);
                        if (chkTile != null)
                        {
                            // Tiles in purposeful rooms are skipped, as are tiles in the hero's
                            // own room, tiles closer than 9 to the hero, and tiles within 10 of
                            // any up stair.
                            if (chkTile.iOwningRoom >= 0 && ListOfRooms[chkTile.iOwningRoom].bHasPurpose)
                            {
                                continue;
                            }

                            if (chkTile.iOwningRoom > 0 && chkTile.iOwningRoom == heroTile.iOwningRoom)
                            {
                                continue;
                            }

                            if (chkTile.Location.FlatTileDistanceFrom(heroLoc) < 9)
                            {
                                continue;
                            }

                            bool closeToStairCase = false;
                            foreach (dmGateway chkGateway in stairsUp)
                            {
                                if (chkGateway.Location.FlatTileDistanceFrom(chkTile.Location) < 10)
                                {
                                    closeToStairCase = true;
                                }
                            }

                            if (closeToStairCase)
                            {
                                continue;
                            }

                            // Only explored tiles out of the hero's sight that are not walls
                            // remain candidates.
                            if (!chkTile.bHasHeroLOS && chkTile.bExplored && !chkTile.IsWall())
                            {
                                vacancies.Add(chkTile.iTileID);
                            }
                        }
                    }
                }

                //step 2 - from list pick a valid replacement, spawn wandering monster.
                if (vacancies.Count > 0)
                {
                    // If no candidate exists the counter is not reset, so the search runs again on
                    // the next turn.
                    int something = dmUtilities.RandomInt() % vacancies.Count; 
                    int vacanciesIndex = vacancies[something];
                    SpawnWanderingMonsterAtLocation(GetTile(vacanciesIndex).Location, theGame);
                    //wandering monsters come more often nearer to the bottom.
                    iTicksTillWanderingMonster = dmUtilities.GetIntValue("5d8 + 20") - (2 * floorNum);
                    // The next delay is 5d8 + 20 minus twice the floor number, with a floor of 10
                    // turns. Floor 5 with a 5d8 roll of 22 gives 32; floor 20 with a roll of 5
                    // gives -15, which is raised to 10.
                    if (iTicksTillWanderingMonster < 10)
                    {
                        iTicksTillWanderingMonster = 10;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an archetype template, not a spawned creature, or null when the encounter is
        /// missing or its chosen entry is not a dmCreature.
        /// </summary>
        public dmCreature GetSpecificCreatureArchetypeFromRandomEncounterForThisFloor()
        {
            dmDungeonLevel thisLevel = this;
            string strEncounter = dmUtilities.GetEncounterForThisFloor(thisLevel, 0);
            dmEncounterData myEncounter = (dmEncounterData)theGame.GetGenerationDataArchetype(strEncounter);
            if (myEncounter == null)
            {
                theGame.AddStringToConsole("^1ঀ ॻ ĝ ͅ " + strEncounter + "!^7");
                return null;
            }
                
            // The encounter must list at least one element, since the pick uses a modulo by the
            // count.
            int index = dmUtilities.RandomInt() % myEncounter.encounterElements.Count;
            string strCreature = myEncounter.encounterElements[index].monster;
            return theGame.GetActorArchetype(strCreature) as dmCreature;

        }

        public void SpawnWanderingMonsterAtLocation(LocValue location, dmGame theGame)
        {            
            dmDungeonLevel thisLevel = this;
            string strEncounter = dmUtilities.GetEncounterForThisFloor(thisLevel, 0);
            dmEncounterData myEncounter = (dmEncounterData)theGame.GetGenerationDataArchetype(strEncounter);

            if (myEncounter == null)
            {
                theGame.AddStringToConsole("^1ঀ ॻ ĝ ͅ " + strEncounter + "!^7");
                return;
            }

            for (int i = 0; i < myEncounter.encounterElements.Count; i++)
            {
                // The first element of an encounter always spawns; each later one is skipped with
                // a 30 in 100 chance. All of them share the one location.
                if (i > 0 && dmUtilities.RandomDouble() < 0.3)
                {
                    continue;
                }

                dmEncounterElement chkElem = myEncounter.encounterElements[i];
                dmMonster myCreature = (dmMonster)theGame.SpawnActorFromArchetype(chkElem.monster);

                // A failed spawn logs and ends the whole encounter, so later elements are not
                // spawned.
                if (myCreature == null)
                {
                    theGame.AddStringToLog("" + chkElem.monster + "" + myEncounter.ArchetypeName + "");
                    return;
                }

                myCreature.Location = location;
                GetTile(location).AddObjectToContainedList(myCreature);

                // Half the spawned monsters start active, and an active one also targets the hero
                // when it is within 60 tiles.
                if (dmUtilities.RandomDouble() < 0.5)
                {
                    myCreature.bActivated = true;
                    if (myCreature.Location.FlatTileDistanceFrom(theGame.dungeonMans.Location) <= 60)
                    {
                        myCreature.goalObject = theGame.dungeonMans;
                    }
                }
            }
        }

        /// <summary>
        /// Get the level name, adjusted for the floor we are on.
        /// </summary>
        /// <returns></returns>
        public override string GetDescriptionString()
        {
            string dungeonLevel = "";
            // Floors 1 to 3 have fixed prefixes; deeper floors get a prefix built around the floor
            // number.
            switch(floorNum)
            {
                case 1:
                    dungeonLevel = "1֬ ";
                    break;
                case 2:
                    dungeonLevel = "2֬ ";
                    break;
                case 3:
                    dungeonLevel = "3֬ ";
                    break;
                default:
                    dungeonLevel = "̈ " + floorNum + "֬ ۲ ح ̺ ";
                    break;
            }

            return dungeonLevel + levelName;
                        
        }

        public override string GetAreaStringForTitleBar()
        {
            // An area named "Old Mine" on floor 3 gives "Old Mine B3F".
            return levelName + " B" + floorNum + "F";
        }

        public override string GetNameOfPreviousFloor()
        {
            // The first floor returns a fixed name for the place the up stairs lead to; other
            // floors return the title-bar form of the floor above.
            if (floorNum == 1)
            {
                return "̉ Đ ė ۖ ";
            }

            return levelName + " B" + (floorNum - 1).ToString() + "F";
        }

        public override string GetNameOfNextFloor()
        {
            return levelName + " B" + (floorNum + 1).ToString() + "F";
        }

        /// <summary>
        /// For Dungeons, we use the base Threat + the floor on this dungeon we are on.
        /// </summary>
        /// <param name="xLoc"></param>
        /// <param name="yLoc"></param>
        /// <returns></returns>
        public override int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            // Without a gazetteer entry the threat is 1 and iActualThreat is left unchanged.
            if (myGDE == null)
            {
                return 1;
            }

            // The coordinates are ignored: base threat 4 on floor 3 gives 6, and results below 1
            // are raised to 1.
            int val = myGDE.baseThreat + (floorNum - 1);
            if (val < 1)
            {
                val = 1;
            }
            iActualThreat = val;
            return val;
        }

        public override void EndOfHeroTurnUpdate()        
        {
            // The wandering-monster countdown runs before the base end-of-turn work.
            UpdateWanderingMonsterCheck();
            base.EndOfHeroTurnUpdate();
        }

        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            // Every room checks its special conditions against the hero's position; the position
            // itself is always accepted.
            if (ListOfRooms != null)
            {
                foreach (dmDungeonRoom chkRoom in ListOfRooms)
                {
                    chkRoom.CheckSpecialConditionsBasedOnHeroPosition(this, theGame.dungeonMans);
                }
            }
            return true;
        }

        public override string GetTrueBossName()
        {
            // Returns null both without a gazetteer entry and when no boss name is recorded, so
            // callers only have to test for null.
            if (myGDE == null)
            {
                return null;
            }

            if (myGDE.strNameOfDungeonBoss == null || myGDE.strNameOfDungeonBoss == "")
            {
                return null;
            }

            return myGDE.strNameOfDungeonBoss;
        }

        public virtual string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
        {
            //step1 did we die to the dungeon itself?
            if (killer == null)
            {
                // Deaths with no killer and deaths the hero caused himself both get only the first
                // sentence, without the killer and past-victory parts.
                return "" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " +
                    theGame.dungeonMans.strFriendlyClassName + "ੲ ̈ ̉ մ Đ " + floorNum.ToString() + " of " + theGame.theCurrentLevel.levelName + "";
            }

            //step 2 - did we kill ourselves, through our own actions
            if (victim == killer)
            {
                return "" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " +
                    theGame.dungeonMans.strFriendlyClassName + "ੲ ̈ ̉ մ Đ " + floorNum.ToString() + " of " + theGame.theCurrentLevel.levelName + "";
            }



            //step 3 - did we die to a monster, who was not a boss monster.
            //the monster is not a boss and it's not a named overseer
            if (killer is dmMonster)
            {
                dmMonster killerMonster = (dmMonster)killer;
                // An ordinary monster gets a name at this point, so the epitaph can mention it;
                // bosses and overseers keep their names.
                if (!killerMonster.bIsBossMonster && !dmUtilities.IsOverseerMonster(killerMonster))
                {
                    killerMonster.GenerateAndAssignName();                
                }
            }

            //step 4 - first part of epitaph.
            string epitaph = "" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " +
                    theGame.dungeonMans.strFriendlyClassName + "ੲ ̈ ̉ մ Đ " + floorNum.ToString() + " of " + theGame.theCurrentLevel.levelName + ".";

            // From here on killer must not be null, which the returns above ensure.
            epitaph += "\n\nࢡ ^1Ǵ ࣺ " + killer.Name + "^7, ";

            //Step 5 - list the previous victories, if there are any.
            if (myGDE != null && myGDE.strDefeatedDungeonmens != null && myGDE.strDefeatedDungeonmens.Count > 0)
            {
                // The wording depends on whether the killer is the recorded dungeon boss.
                if (killer.Name == myGDE.strNameOfDungeonBoss)
                {
                    epitaph += "Ţ ĸ ɬ ƫ ";
                }
                else
                {
                    epitaph += "Ţ Ծ Ź ́ ^1۲ ҇ đ " + myGDE.strNameOfDungeonBoss + "^7";
                }

                // A one-item array passes each earlier victim's name into the boss title table.
                string[] chngs = new string[1];
               
                //add previous kills to list of epitaph results
                for (int i = 0; i < myGDE.strDefeatedDungeonmens.Count; i++)
                {
                    chngs[0] = myGDE.strDefeatedDungeonmens[i];
                    string connect = ", ";
                    // Entries are joined with ", " and the last one with ", and ". With two
                    // earlier victims the text reads "..., title 0, and title 1", where each title
                    // is taken by its index in the list.
                    if (i == myGDE.strDefeatedDungeonmens.Count - 1)
                    {
                        connect = ", and ";
                    }
                    epitaph += connect + dmUtilities.GetTableEntry("boss_titles_for_hero_kills", i, chngs);

                }

                epitaph += "" + myGDE.strNameOfDungeonBoss + "";
                
            }
            else if (dmUtilities.IsOverseerMonster(killer))
            {
                epitaph += "";
            }
            else
            {
                epitaph += "";
            }
            return epitaph;
        }


        public override void HandleDeadHero(dmHero victim, dmActor killer)
        {
            //don't call Die() on the hero in this function.  The only place on this the victim dm_actor->Die is called
            //is in game->update.  We could literally call theGame.dungeonMans.Die(theGame) here, but that doesn't
            //scale for multiplayer and I want to know where this guy is destroyed() until I get that part to work better.

            //set the death location of the hero (during non-overworld for now.
            RecordOfPlayerCharacter record = dmGazetteer.GetRecordOfPlayerCharacter(victim.Name);

            // The record is looked up by the victim's name and is used without a null check, so
            // every hero must have one.
            record.iDeathLocation_Floor = floorNum;

            // A town is registered in the gazetteer as a town entry: its level has no dungeon entry to mark.
            if (myGDE == null)
            {
                // Without a dungeon entry there is no death to record beyond the epitaph.
                theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);
                return;
            }
            record.iDeathLocation_GDE_ID = myGDE.id;

            // Any death here marks the dungeon unavenged, whoever or whatever the killer was.
            myGDE.status = LocationStatus.unavenged;

            if (victim != killer && killer != null && killer.ShouldReactToKillingHero(victim))
            {

                //set up spawning/telling the gazetteer that a Boss has risen out of this killer.
                dmMonster killerMonster = (dmMonster)killer;
                // The killer becomes the boss only when the dungeon data allows it, the entry is
                // still claimable, and the hero was not engaged with a boss. The claim then
                // closes, so later killers cannot take it over.
                if (dunData.bAllowBossClaiming && myGDE.bCanBeClaimedByDmansKiller && victim.engagedWithBosses == 0)
                {
                    myGDE.strNameOfDungeonBoss = killerMonster.GenerateAndAssignName();
                    myGDE.strArchetypeOfDungeonBoss = killerMonster.ArchetypeName;
                    myGDE.bCanBeClaimedByDmansKiller = false;
                    if (ListOfRooms != null)
                    { 
                        foreach (dmDungeonRoom room in ListOfRooms)
                        { 
                            if (room is dmRoom_BossArena)
                            {
                                dmRoom_BossArena bossRoom = (dmRoom_BossArena)room;
                                // The bosses of other arenas are removed, so the claiming killer
                                // is the only boss left on the floor.
                                if (bossRoom.bossCreature != null && bossRoom.bossCreature != killerMonster)
                                {
                                    bossRoom.bossCreature.RemoveMeFromGame(theGame);
                                }
                            }
                        }
                    }
                    // Setting the flag before the epitaph is built keeps
                    // GenerateEpitaphBasedOnDungeonDeath from renaming the new boss.
                    killerMonster.bIsBossMonster = true;
                }

            }

        // The epitaph is written before the victim is added below, so it lists only earlier
        // victims.
        theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);

            if (myGDE.strDefeatedDungeonmens == null)
            {
                myGDE.strDefeatedDungeonmens = new List<string>();
            }

            // The list is created on first use; each death adds the victim's name, with no check
            // for duplicates.
            myGDE.strDefeatedDungeonmens.Add(victim.Name);                   
        }

        public override int GetSightRadiusForMapType()
        {
            // Dungeon floors use a fixed sight radius of 8.
            return 8;
        }

        public virtual bool AreaHasStairs()
        {
            // Subclasses can return false for floors built without stairs.
            return true;
        }

        public override void BossHasSightedPlayer(dmMonster boss)
        {
            if (ListOfRooms != null)
            { 
                foreach (dmDungeonRoom room in ListOfRooms)
                {
                    // Sighting the player starts the battle in every boss arena on the floor, not
                    // only the arena of the boss that saw them.
                    if (room is dmRoom_BossArena)
                    {
                        ((dmRoom_BossArena)room).StartBossBattle(this);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses to react to a boss death.
        /// </summary>
        public virtual void OnBossKilled(dmMonster boss)
        {

        }

        public List<int> GetDeadEndHallways()
        {
            List<int> deadEndList = new List<int>();

         
            for (int i = 0; i < worldTileData.Length; i++)
            {
                WorldTile wt = worldTileData[i];

                // A dead end is a hallway tile with exactly one open tile among its eight
                // neighbours.
                if (wt != null && wt.iTerrain == TerrainType.TT_HALLWAY)
                {
                    if (NumAdjacentOpenTiles(wt) == 1)
                    {
                        deadEndList.Add(wt.iTileID);
                    }
                }
            }

            return deadEndList;
        }

        public int NumAdjacentOpenTiles(WorldTile wt)
        {
            int iRetVal = 0;

            
            for (int i = 0; i < 8; i++)
            {
                WorldTile testTile = GetTileNeighbor(wt, (CompassDirection)i);
                // A neighbour counts as open unless it is off the map, clipped, a fence, a wall,
                // an expansion seed, a mountain, a forest mountain or water.
                if (testTile != null && !testTile.bClipped && !testTile.IsFence() && !testTile.IsWall() && 
                    testTile.iTerrain != TerrainType.TT_DUNGEON_EXPANSION_SEED && testTile.iTerrain  != TerrainType.TT_MOUNTAIN &&
                    testTile.iTerrain != TerrainType.TT_FORESTMOUNTAIN && testTile.iTerrain != TerrainType.TT_WATER)
                {
                    iRetVal++;
                }
            }
            

            return iRetVal;
        }
    }
}
