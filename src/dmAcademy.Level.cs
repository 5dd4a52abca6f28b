/*
 * Builds and runs the Academy hub level, a fixed 200 by 200 map that is fully lit and has no
 * line-of-sight limits. GenerateWorld first fills every tile with lawn, then builds the main hall,
 * the hall of text, the south path, the library, the alchemy lab, the armory, the museum, the
 * cemetery and the fighting pit, and then the ghost teacher rooms. Each room build stores the four
 * tiles just outside its doors in shared anchor fields, and the next wing is placed from those
 * anchors, so the order of the build calls sets the layout. After that, walls are finalized,
 * everything is lit and render data is computed. The remaining overrides handle the start
 * location, exit warnings near the map edges, reward dialogs during Update and academy-specific
 * tile texturing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.IO; //for writing to binary files
using System.Diagnostics; //contains Trace object - allows us to use Asserts

namespace DungeonMans
{
    /// <summary>
    /// An academy level that reuses the town machinery and overrides generation, exit checks and
    /// rendering.
    /// </summary>
    public class dmAcademy : dmTown
    {

        /// <summary>
        /// Tile IDs just outside the main hall's four doors. They are copied from the recent-room
        /// anchors right after the courtyard is built, and the east and west values are later
        /// replaced by the far ends of their hallways.
        /// </summary>
        int mainHallEastAnchorTileID;
        int mainHallWestAnchorTileID;
        int mainHallNorthAnchorTileID;
        int mainHallSouthAnchorTileID;
        /// <summary>
        /// Tile IDs just outside the four doors of the room built most recently by
        /// BuildAcademyRoom. Every room build overwrites them, so a caller has to read them before
        /// the next room is built.
        /// </summary>
        int recentRoomEastAnchorTileID;
        int recentRoomWestAnchorTileID;
        int recentRoomNorthAnchorTileID;
        int recentRoomSouthAnchorTileID;
        /// <summary>
        /// Counts the grand-library book pedestals built so far. It indexes academyBookstandsLooted
        /// and supplies each pedestal's ID.
        /// </summary>
        int iNumBookstandsCreated;


        public override string GetWorldArchetype() { return "dmAcademy"; }

        /// <summary>
        /// The academy turns line-of-sight enforcement off. GenerateWorld also marks every tile as
        /// explored, lit and in the hero's view.
        /// </summary>
        public override bool enforceLOS()
        {
            return false;
        }

        public override void InitializeFromData(dmGame _theGame)
        {
            // Map size is fixed at 200 by 200. Every hard-coded coordinate in GenerateWorld
            // assumes these bounds.
            iWorldSizeX = 200;
            iWorldSizeY = 200;

            theGame = _theGame;
            InitializeWorld(iWorldSizeX, iWorldSizeY, "Dungeonmans Academy", theGame);

            // New lists are created here, so rooms and NPCs from any earlier generation are
            // dropped.
            ListOfRooms = new System.Collections.Generic.List<dmDungeonRoom>();
            ListOfNPCs = new System.Collections.Generic.List<dmTownsmans>();
        }

        // Generate the Academy
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            // Runs the whole academy build in a required order. Each BuildAcademyRoom call
            // overwrites the recent-room anchors, so every wing has to read them before the next
            // room is built. Anchors meant for ghost teacher rooms are held in queues until all
            // other rooms exist. The variable i counts dead-hero records during teacher placement.
            InitializeFromData(_theGame);
            int i = 0;

            // Hold anchor tiles where ghost teacher rooms can attach. North gets two entries and
            // east and west one each, so at most four teacher rooms fit.
            System.Collections.Generic.Queue<int> residenceEastQueue = new System.Collections.Generic.Queue<int>();
            System.Collections.Generic.Queue<int> residenceWestQueue = new System.Collections.Generic.Queue<int>();
            System.Collections.Generic.Queue<int> residenceNorthQueue = new System.Collections.Generic.Queue<int>();

            // Seeding first makes every later RandomInt call, such as shelf choices and student
            // types, repeatable for the same seed.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            // Setup tiles
            genData = (dmAcademyData)theGame.GetGenerationDataArchetype(strGenData);
            // The same generation data is also kept as dungeon data for base-class code that reads
            // dunData.
            dunData = (dmDungeonData)genData;

            int curTile;
            for (curTile = 0; curTile < iMaxTiles; curTile++)
            {
                //Create floor
                worldTileData[curTile] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                // The tile ID equals its index, so X = index % 200 and Y = index / 200. For
                // example, tile 34100 is at (100,170).
                worldTileData[curTile].iTileID = curTile; // Just like positional renderinglol
                worldTileData[curTile].Location.X = curTile % iWorldSizeX;
                worldTileData[curTile].Location.Y = curTile / iWorldSizeX;
                // Every tile starts explored, in the hero's sight and fully bright, which matches
                // enforceLOS returning false.
                worldTileData[curTile].bExplored = true;
                worldTileData[curTile].bHasHeroLOS = true;
                worldTileData[curTile].bIsLit = true;
                worldTileData[curTile].fBrightness = 1;
                // (x%2)+(y%2) gives a checkerboard value. It is 0 when both coordinates are even,
                // 2 when both are odd and 1 otherwise, and CreateOokRenderDataForTiles uses it to
                // choose a lawn texture for unshadowed outdoor tiles.
                worldTileData[curTile].ookAcademyLawnValue = ((curTile % iWorldSizeX) % 2) + ((curTile / iWorldSizeY) % 2);
            }

            // This gateway is set as the active gateway whenever the hero first steps into the
            // exit zone in CheckPotentialHeroPosition.
            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");

            // Create courtyard in middle  150-180 at 100
            // Court yard should always start at x=100
            dmActor newProp = null;
            LocValue propLoc;

            // ======= MAIN HALL ======
            // Courtyard
            BuildAcademyRoom(9, 13, 100, 170, true);

            // Carpet dippy pad
            int dippyPadTileTextureStart = 0x01;
            // The 3 by 3 pad covers x 99..101 and y 169..171. It gets seal indices 1 through 9 in
            // row order, and these nonzero indices later send the carpet tiles to the multi-tile
            // art path instead of the plain carpet.
            for (int y = 169; y <= 171; y++)
                for (int x = 99; x <= 101; x++)
                {
                    GetTile(x, y).iFancyFloorSealIDX = dippyPadTileTextureStart++;
                }

            // Set anchor tiles - Main hall
            mainHallEastAnchorTileID = recentRoomEastAnchorTileID;
            // The courtyard of width 9 and length 13, centred on (100,170), spans x 96..104 and y
            // 164..176. Its anchors are (105,170) east, (95,170) west, (100,163) north and
            // (100,177) south.
            mainHallWestAnchorTileID = recentRoomWestAnchorTileID;
            mainHallNorthAnchorTileID = recentRoomNorthAnchorTileID;
            mainHallSouthAnchorTileID = recentRoomSouthAnchorTileID;

            // Candelabras

            for (int c = 0; c < 4; c++)
            {
                // The four stands go on the carpet ring at (98,165), (102,165), (98,175) and
                // (102,175). The term c%2 picks the column and c>1 picks the far row.
                newProp = theGame.SpawnActorFromArchetype("fancy_candle_stand");
                int cX = 98 + (c % 2) * (4);
                int cY = 165 + (c > 1 ? 10 : 0);

                propLoc = new LocValue(cX, cY);
                GetTile(propLoc).AddObjectToContainedList(newProp);
                newProp.Location = propLoc;
            }

            // The headmaster stands at the courtyard centre. The start location (100,171) is set
            // one tile south of it.
            dmTownsmans academyHeadMaster = (dmTownsmans)theGame.SpawnActorFromArchetype("npc_academy_headmaster");
            propLoc = new LocValue(100, 170);
            GetTile(propLoc).AddObjectToContainedList(academyHeadMaster);
            academyHeadMaster.Location = propLoc;
            academyHeadMaster.SetAnchorLocation(propLoc, 3);

            // North hallway
            LocValue nHallLoc = GetTile(mainHallNorthAnchorTileID).Location;

            // Guards off hero's position on march
            SpawnTownsmans(new LocValue(nHallLoc.X - 1, nHallLoc.Y + 2), "npc_academy_guard", 0);
            // With the north anchor at (100,163), the two guards stand at (99,165) and (101,165)
            // inside the hall, and the war chest is placed at (100,167).
            SpawnTownsmans(new LocValue(nHallLoc.X + 1, nHallLoc.Y + 2), "npc_academy_guard", 0);



            SpawnActorProp(nHallLoc.X, nHallLoc.Y + 4, "academy_warchest");

            // Main hall eastern path
            mainHallEastAnchorTileID = BuildAcademyHallway(mainHallEastAnchorTileID, 3, 0, true);
            // Main hall western path
            mainHallWestAnchorTileID = BuildAcademyHallway(mainHallWestAnchorTileID, -3, 0, true);

            // Hall of music
            WorldTile tile = GetTile(mainHallNorthAnchorTileID);
            // The hall of text lies north of the main hall's north door, with the tile variable at
            // (100,163). The large text prop goes at y 158, and the loop lays textured floor
            // strips at y 159 and 160.
            SpawnActorProp(tile.Location.X, tile.Location.Y - 5, "wall_of_text_2");
            int wallTextureTracker = 0;
            int i2;
            // Six columns run from x 98 to 103. The tracker goes from 0 to 5, so source rectangles
            // start at x 64 and step by 64 up to 384. Invisible blocking props are added only for
            // the first five columns.
            for (i2 = tile.Location.X - 2; i2 <= tile.Location.X + 3; i2++)
            {
                if (wallTextureTracker < 5)
                {

                    SpawnActorProp(i2, tile.Location.Y - 5, "wall_of_text_invisible");
                }
                WorldTile tile1 = GetTile(i2, tile.Location.Y - 3);
                // A nonzero special texture makes CreateOokRenderDataForTiles skip these tiles, so
                // the hand-set source rectangles below stay as they are.
                tile1.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/walloftext");
                tile1.rectOokFloor = new Rectangle(64 + (wallTextureTracker * 64), 192, 64, 64);

                // Stick another one of these up top tre
                WorldTile tile2 = GetTile(i2, tile.Location.Y - 4);
                tile2.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/walloftext");
                tile2.rectOokFloor = new Rectangle(64 + (wallTextureTracker * 64), 128, 64, 64);

                wallTextureTracker++;
            }

            // More invisible props on the upper strip at x 98 and 102, the ends of the row.
            SpawnActorProp(tile.Location.X - 2, tile.Location.Y - 4, "wall_of_text_invisible");
            SpawnActorProp(tile.Location.X + 2, tile.Location.Y - 4, "wall_of_text_invisible");

            // Bottom of the wall monster
            // Spawn the ring of streamer
            dmTreasure ringOfStreamerTreasure = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
            // The ring is placed inside a treasure actor at (100,157), north of the text wall.
            dmItem ringOfStreamer = theGame.SpawnItemFromArchetype("ring_of_streamer");
            ringOfStreamerTreasure.AssignItem(ringOfStreamer, tile.Location);
            AddObjectToTile(ringOfStreamerTreasure, tile.Location.X, tile.Location.Y - 6);

            // Spawn questioning orb
            SpawnActorProp(tile.Location.X, tile.Location.Y - 1, "academy_star_orb");

            // also spawn guards
            SpawnTownsmans(new LocValue(nHallLoc.X - 2, nHallLoc.Y - 2), "npc_academy_guard", 0);
            // The second pair of guards stands at (98,161) and (102,161), beside the orb at
            // (100,162).
            SpawnTownsmans(new LocValue(nHallLoc.X + 2, nHallLoc.Y - 2), "npc_academy_guard", 0);


            // Build side-walls for hall of echoes just like the cemetary path. Inverse
            ConvertLineToTerrain(new LocValue(tile.Location.X - 4, tile.Location.Y + 1), new LocValue(tile.Location.X - 4, tile.Location.Y - 7), TerrainType.TT_WALL);
            // The walls close the hall on three sides: columns x 96 and 104 from y 164 up to 156,
            // and the top row y 156. The hall stays open to the courtyard door at its bottom.
            ConvertLineToTerrain(new LocValue(tile.Location.X + 4, tile.Location.Y + 1), new LocValue(tile.Location.X + 4, tile.Location.Y - 7), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(tile.Location.X - 4, tile.Location.Y - 7), new LocValue(tile.Location.X + 4, tile.Location.Y - 7), TerrainType.TT_WALL);

            // ======= SOUTH PATH ========
            // Spawn guards at mainHallSouthAnchorTileID
            WorldTile southHall = GetTile(mainHallSouthAnchorTileID);
            // The south anchor is (100,177), so these guards flank it at (99,177) and (101,177).
            SpawnTownsmans(new LocValue(southHall.Location.X - 1, southHall.Location.Y), "npc_academy_guard", 0);
            SpawnTownsmans(new LocValue(southHall.Location.X + 1, southHall.Location.Y), "npc_academy_guard", 0);

            // ==== MAIN HALL FENCING ====
            // The fence bars
            ConvertLineToTerrain(GetTile(40, 196), GetTile(180, 196), TerrainType.TT_FENCE2);
            // Horizontal fence lines run at y 196 and y 152 from x 40 to 180. Two short posts at x
            // 97 and 103, from y 192 to 196, flank the south path.
            ConvertLineToTerrain(GetTile(40, 152), GetTile(180, 152), TerrainType.TT_FENCE2);

            ConvertLineToTerrain(GetTile(southHall.Location.X - 3, 196), GetTile(southHall.Location.X - 3, 192), TerrainType.TT_FENCE2);
            ConvertLineToTerrain(GetTile(southHall.Location.X + 3, 196), GetTile(southHall.Location.X + 3, 192), TerrainType.TT_FENCE2);

            // South path
            int treeNum = 0;
            // The walk starts one tile south of the anchor, at (100,178), and moves south until
            // the map edge or a null neighbour, turning a three-wide strip into path.
            southHall = GetTileNeighbor(southHall, CompassDirection.CD_S);
            // The null test stops the walk at the bottom edge of the map.
            while (southHall != null && southHall.Location.Y < 200)
            {
                ChangeTileToArchetype(ref southHall, TerrainType.TT_PATH1, true);
                ChangeTileToArchetype(GetTileNeighbor(southHall, CompassDirection.CD_E).iTileID, TerrainType.TT_PATH1, true);
                ChangeTileToArchetype(GetTileNeighbor(southHall, CompassDirection.CD_W).iTileID, TerrainType.TT_PATH1, true);

                // Add trees
                if(southHall.Location.Y % 2 == 0 && treeNum < 9)
                {
                    // Trees go only on even rows, and at most nine pairs are placed: Y 178, 180, …
                    // 194. The fourth and fifth pairs, treeNum 3 and 4 at Y 184 and 186, sit one
                    // tile wider at ±3. The others sit at ±2.
                    if (treeNum >= 3 && treeNum <= 4)
                    {
                        AddAcademyTree(southHall.Location.X - 3, southHall.Location.Y, theGame);
                        AddAcademyTree(southHall.Location.X + 3, southHall.Location.Y, theGame);
                    }
                    else
                    {
                        AddAcademyTree(southHall.Location.X - 2, southHall.Location.Y, theGame);
                        AddAcademyTree(southHall.Location.X + 2, southHall.Location.Y, theGame);
                    }
                    

                    treeNum++;
                }
                southHall = GetTileNeighbor(southHall, CompassDirection.CD_S);
            }

            // ======= LIBRARY == (east)
            LocValue libDoorLoc = GetTile(mainHallEastAnchorTileID).Location;
            // The library grows east from the door at the end of the main hall's east hallway,
            // (108,170) in this layout. Its own east and north anchors are queued for ghost
            // teacher rooms.
            BuildLibrary(libDoorLoc);
            residenceEastQueue.Enqueue(recentRoomEastAnchorTileID);
            residenceNorthQueue.Enqueue(recentRoomNorthAnchorTileID);

            // == SPAWN CHEMISTRY SHIT == (west)
            LocValue chemDoorLoc = GetTile(mainHallWestAnchorTileID).Location;
            // The lab's east door sits on the west hallway's end door at (92,170). The armory is
            // then built from the lab's west anchor, so it has to follow straight after the lab,
            // before any other room resets the anchors.
            BuildAlchemyLab(chemDoorLoc);
            chemDoorLoc = GetTile(recentRoomWestAnchorTileID).Location;
            BuildArmory(chemDoorLoc);
            residenceWestQueue.Enqueue(recentRoomWestAnchorTileID);

            // At this point the recent north anchor belongs to the armory, so the museum rises
            // north of the armory. Whether or not the museum is built, the current north anchor is
            // queued next.
            if (dmGazetteer.IsMuseumUnlocked())
            {
                // ======= MUSEUM (north)
                BuildMuseum(recentRoomNorthAnchorTileID);
            }
            residenceNorthQueue.Enqueue(recentRoomNorthAnchorTileID);


            // ====== BUILD OTHER PATHS ====
            // WEST SOUTH OF ARMORY... toward cemetary fence by statue
            
            // Path to Cemetery for now -- -4 north to start with
            int trueSouthPathTile = 100 + (185 * iWorldSizeX);
            // A 5 by 5 path square covers x 98..102 and y 183..187. BuildGraveyard's eastward path
            // stops when it reaches this square.
            for (int m = 98; m < 103; m++)
                for (int n = 183; n < 188; n++)
                    ChangeTileToArchetype(m, n, TerrainType.TT_PATH1, false);

            // The centre of the square, (100,185), is turned back to plains before the memorial
            // stone is placed there.
            ChangeTileToArchetype(trueSouthPathTile, TerrainType.TT_PLAINS, false);

            // ====== BUILD CEMETARY ==========
            dmMemorialStone monstroStone = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
            monstroStone.GenerateCrushfeldMemorial();
            WorldTile midCemMonstroTile = GetTile(trueSouthPathTile);
            AddObjectToTile(monstroStone, midCemMonstroTile);
            // The graveyard starts at (90,185) and extends west from there.
            BuildGraveyard(90 + (185 * iWorldSizeX));

            // The fighting pit's corner is (106,181), so the pit covers x 106..115 and y 181..190,
            // east of the path square.
            BuildFightingPit(theGame, new LocValue(106, 181));


            // == PLACE THE GHOST PROFS! == DANG THEY SHOULD BE JUST COMING FROM THE RESIDENCE HALLS
            // Each side of main hall should have one teacher ghost, and anyone with dropped mastery classes should be in their own room off side paths if available, with one spare main path than ghost teachers
            
            try {

                // Every dead-hero record advances i, but only teachers get a room. The value i%4
                // chooses N, E, N, W in turn, drawing from the matching queue.
                List<RecordOfPlayerCharacter> deadHeroes = dmGazetteer.GetDeadHeroCharacters();
                foreach (RecordOfPlayerCharacter r in deadHeroes)
                {
                    if (r.bIsTeacher)
                    {
                        // Queue.Dequeue throws InvalidOperationException on an empty queue. The
                        // empty catch below then ends teacher placement, and generation carries on
                        // with the steps after it.
                        switch (i % 4)
                        {
                            case 0: // N
                                BuildGhostTeacherRoom(residenceNorthQueue.Dequeue(), CompassDirection.CD_N, r);
                                break;
                            case 1: // E
                                BuildGhostTeacherRoom(residenceEastQueue.Dequeue(), CompassDirection.CD_E, r);
                                break;
                            case 2: // N
                                BuildGhostTeacherRoom(residenceNorthQueue.Dequeue(), CompassDirection.CD_N, r);
                                break;
                            case 3: // W
                                BuildGhostTeacherRoom(residenceWestQueue.Dequeue(), CompassDirection.CD_W, r);
                                break;
                        }
                    }
                    ++i;
                }
            }
            catch { }

            // Finishing steps. Outer walls are switched to the exterior wall type before lighting
            // and render data are computed, so the texturing sees the final terrain.
            FinalizeWalls();
            LightEverything(true);
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();

            
            // == OVERRIDE STARTING LOCATION ==
            startLocation = new LocValue(100, 171);
        }


        public override void PostLoadMapCleanup(dmGame theGame)
        {
            // Closes every door actor after a map load.
            foreach (dmActor curActor in theGame.allActors)
                if (curActor is dmDoor)
                    ((dmDoor)curActor).TryCloseDoor(null);
        }

        // Set all unset tiles to walls
        private void FinalizeWalls()
        {
            // Scans every tile and turns walls that IsWallAnOutsideWall accepts into TT_WALL, so
            // they use exterior wall textures. Walls with room floor to their south keep their
            // interior type.
            WorldTile tile = null;
            for (int curTile = 0; curTile < iMaxTiles; curTile++)
            {
                tile = GetTile(curTile);

                    if (IsWallAnOutsideWall(tile))
                        ChangeTileToArchetype(curTile, TerrainType.TT_WALL, true);
            }

        }

        // ========================================================
        // == Build the ARMORY! ("West wing") ==
        private void BuildArmory(LocValue eastDoor)
        {
            
            int hallX = 7;
            // Moving one tile east puts the armory's east wall on the lab's west wall. With the
            // lab's west anchor at (85,170), the armory spans x 80..86 and its east door lands on
            // x 86.
            eastDoor.X += 1;
            BuildAcademyRoom(hallX, 7, eastDoor.X - (hallX / 2), eastDoor.Y, false);

            // Setup research mill
            LocValue centerMillTable = new LocValue(eastDoor.X - (hallX / 2), eastDoor.Y);

            // The anvil sits at the room centre with a table on each side. Two forges sit two rows
            // north of the tables.
            SpawnActorProp(centerMillTable, "blacksmith_anvil");
            SpawnActorProp(centerMillTable.X - 1, centerMillTable.Y, "blacksmith_table");
            SpawnActorProp(centerMillTable.X + 1, centerMillTable.Y, "blacksmith_table");
            SpawnActorProp(centerMillTable.X - 1, centerMillTable.Y - 2, "blacksmith_forge");
            SpawnActorProp(centerMillTable.X + 1, centerMillTable.Y - 2, "blacksmith_forge");

            int numArmorers = 2;
            SpawnTownsmans(new LocValue(eastDoor.X - 2, eastDoor.Y - 2), "npc_academy_armorer", numArmorers);

        }

        // Building for academyBlacksmithyThings
        private string SpawnBlacksmithyThing()
        {
            // R / 3
            int dieholder = dmUtilities.RandomInt() % 3;
            // A remainder of 0..2 picks an anvil, forge or table name. The default branch covers
            // any other remainder.
            switch(dieholder)
            {
                case 0: return "blacksmith_anvil";
                case 1: return "blackmisth_forge";
                case 2: return "blacksmith_table";
                default: return "blacksmith_table";
            }
        }



        // ======================================================
        // ======== GHOST OF IN-GAME UNIVERSITY LECTURER =======
        private void BuildGhostTeacherRoom(int iStartTile, CompassDirection cStartTileEdge, RecordOfPlayerCharacter r){
            // Attaches a 7 by 7 classroom to an anchor tile on the given side. A one-step hallway
            // floors only the anchor tile and walls it in. The room centre is four tiles away,
            // which puts the room's near wall and door right next to the anchor. Directions other
            // than N, E or W leave the location at its default value.
            WorldTile startTile = GetTile(iStartTile);
            LocValue newLoc = new LocValue();
            NPCAcademyGhostTeacher ghostTeacher;
            switch (cStartTileEdge)
            {
                case CompassDirection.CD_N:
                    // With a delta of 0,-1, the hallway loop floors only the start tile, because
                    // it stops before the target tile.
                    BuildAcademyHallway(iStartTile, 0, -1, false);
                    newLoc.X = startTile.Location.X;
                    newLoc.Y = startTile.Location.Y - 4;
                    break;
                case CompassDirection.CD_E:
                    BuildAcademyHallway(iStartTile, 1, 0, false);
                    newLoc.X = startTile.Location.X + 4;
                    newLoc.Y = startTile.Location.Y;
                    break;
                case CompassDirection.CD_W:
                    BuildAcademyHallway(iStartTile, -1, 0, false);
                    newLoc.X = startTile.Location.X - 4;
                    newLoc.Y = startTile.Location.Y;
                    break;


                
            }
            
          
            // A centre four tiles north gives rows Y-7..Y-1, so the south door at Y-1 touches the
            // anchor at Y. The east and west cases work the same way on the X axis.
            BuildAcademyRoom(7, 7, newLoc.X, newLoc.Y, false);

            // Add desks
            SpawnActorProp(newLoc.X - 1, newLoc.Y + 1, "cluttered_desk_prop");
            SpawnActorProp(newLoc.X + 1, newLoc.Y + 1, "cluttered_desk_prop");
            // Two desks are placed one row south of centre, each with a random student type one
            // row further south.
            SpawnTownsmans(new LocValue(newLoc.X - 1, newLoc.Y + 2), RandomAcademyStudentType(), 1);
            SpawnTownsmans(new LocValue(newLoc.X + 1, newLoc.Y + 2), RandomAcademyStudentType(), 1);

            // Spawn ghost teacher towards "lectern"
            ghostTeacher = (NPCAcademyGhostTeacher)SpawnTownsmans(new LocValue(newLoc.X, newLoc.Y - 1), "npc_academy_ghost_teacher", 0);


            // build char
            ghostTeacher.BuildFromPlayerCharacterRecord(r);


            // Blackboard... for fancy!
            SpawnActorProp(newLoc.X + 1, newLoc.Y - 2, "walldecoration_academy_blackboard");
            SpawnActorProp(newLoc.X - 1, newLoc.Y - 2, "walldecoration_academy_interior");
            
        }

        string RandomAcademyStudentType()
        {
            // A remainder of 0..3 picks one of four student archetypes. The default branch returns
            // the male trainee for any other remainder.
            switch (dmUtilities.RandomInt() % 4)
            {
                case 0:
                    return "npc_academy_trainee_male";
                case 1:
                    return "npc_academy_trainee_female";
                case 2:
                    return "npc_academy_apprentice";
                case 3:
                    return "npc_academy_junior_scientist";
                default:
                    return "npc_academy_trainee_male";
            }
        }



        // ===========================================================
        // ==== SETUP ACADEMY ROOM / HALLWAY ====
        // Room utilities
        private void BuildAcademyRoom(int iHallWidth, int iHallLength, int hallCenterX, int hallCenterY, bool bAddCarpet)
        {
            // Lays a rectangle of floor with interior walls on its border, carpet when asked, and
            // a door at the middle of each side, then records the four tiles just outside those
            // doors. For a room of width 7, length 6 and centre (89,170): x runs 86..92 and y runs
            // 167..172, the doors are at (89,167), (89,172), (86,170) and (92,170), and the east
            // anchor is (93,170).
            int hallStartX = hallCenterX - (iHallWidth / 2);
            int hallEndX = hallStartX + iHallWidth - 1;

            int hallStartY = hallCenterY - (iHallLength / 2);
            int hallEndY = hallStartY + iHallLength - 1;

            int curX;
            int curY;
            int iTile;
            WorldTile curTile;

            for (curX = hallStartX; curX <= hallEndX; curX++)
                for (curY = hallStartY; curY <= hallEndY; curY++)
                {
                    // First create the carpet aka floor
                    iTile = curX + (curY * iWorldSizeX);
                    curTile = worldTileData[iTile];
                    ChangeTileToArchetype(ref curTile, TerrainType.TT_FLOOR, true);

                    if (bAddCarpet)
                    {
                        // With carpet on, the ring one tile inside the walls stays plain floor and
                        // the inside becomes TT_FLOOR2. In the courtyard that ring is x 97 and 103
                        // and y 165 and 175.
                        if (curX == hallStartX + 1 || curX == hallEndX - 1 || curY == hallStartY + 1 || curY == hallEndY - 1)
                            ChangeTileToArchetype(ref curTile, TerrainType.TT_FLOOR, true);
                        else
                            ChangeTileToArchetype(ref curTile, TerrainType.TT_FLOOR2, true);

                    }


                    // Create walls if necessary
                    if (curX == hallEndX || curX == hallStartX || curY == hallStartY || curY == hallEndY)
                    {
                        // A border tile that is already a door stays a door. When a new room
                        // shares a wall with an earlier room, the earlier connecting door is kept.
                        if (curTile.iTerrain != TerrainType.TT_DOOR)
                            ChangeTileToArchetype(ref curTile, TerrainType.TT_WALL_INTERIOR, true);


                    }
                }

            // Enable 4 entrances -- N, S, E, W
            int doorX = hallStartX + (iHallWidth / 2);
            // The door positions equal the centre for both odd and even sizes. For length 6, for
            // example, startY+3 gives back the centre row.
            int doorY = hallStartY + (iHallLength / 2);

            CreateDoorAtLocation(GetTile(doorX, hallStartY), theGame);
            CreateDoorAtLocation(GetTile(doorX, hallEndY), theGame);
            CreateDoorAtLocation(GetTile(hallStartX, doorY), theGame);
            CreateDoorAtLocation(GetTile(hallEndX, doorY), theGame);

            // Set anchor tilesids
            recentRoomEastAnchorTileID = hallEndX + 1 + (doorY * iWorldSizeX);
            // Each anchor is the tile one step outside a door, stored as a tile index.
            recentRoomWestAnchorTileID = hallStartX - 1 + (doorY * iWorldSizeX);
            recentRoomNorthAnchorTileID = doorX + ((hallStartY - 1) * iWorldSizeY);
            recentRoomSouthAnchorTileID = doorX + ((hallEndY + 1) * iWorldSizeY);

        }

        // Returns the last tile in the hall
        private int BuildAcademyHallway(int iStartTile, int _xDelta, int _yDelta, bool bEndWithDoorway)
        {

            // Floors tiles from the start toward start+(dx,dy), stepping both axes toward the
            // target each iteration and stopping before the target itself. It then walls every
            // non-floor, non-hallway, non-door neighbour of each floored tile. From (105,170) with
            // 3,0, tiles 105..107 are floored and (108,170) is the end. It returns the end tile's
            // ID.
            WorldTile hStart = GetTile(iStartTile);
            LocValue newTileLoc = hStart.Location + new LocValue(_xDelta, _yDelta);
            WorldTile hEnd = GetTile(newTileLoc);

            LocValue nextTile = hStart.Location;

            List<int> tileArray = new List<int>();

            int xDir = 0;
            int yDir = 0;

            // Only the sign of each delta is used, so each loop step moves at most one tile per
            // axis. When both deltas are nonzero the path runs diagonally until one axis reaches
            // its target.
            if (_xDelta != 0)
                xDir = _xDelta > 0 ? 1 : -1;

            if (_yDelta != 0)
                yDir = _yDelta > 0 ? 1 : -1;



            while (nextTile != newTileLoc)
            {
                WorldTile newTile = GetTile(nextTile);
                ChangeTileToArchetype(ref newTile, TerrainType.TT_FLOOR, false);
                tileArray.Add(newTile.iTileID);

                if (nextTile.X != newTileLoc.X)
                    nextTile.X += xDir;

                if (nextTile.Y != newTileLoc.Y)
                    nextTile.Y += yDir;
            }

            foreach (int curTileID in tileArray)
            {
                WorldTile curTileIt = GetTile(curTileID);
                // Build walls on sides - if not end
                if (curTileIt != hEnd || !bEndWithDoorway)
                {
                    // All eight neighbours are checked (0..7), so diagonal neighbours get walls as
                    // well.
                    for (int d = 0; d < 8; d++)
                    {
                        WorldTile nextTileIt = GetTileNeighbor(curTileIt, d);
                        if (nextTileIt.iTerrain != TerrainType.TT_FLOOR &&
                            nextTileIt.iTerrain != TerrainType.TT_HALLWAY &&
                            nextTileIt.iTerrain != TerrainType.TT_DOOR)
                        {
                            ChangeTileToArchetype(ref nextTileIt, TerrainType.TT_WALL_INTERIOR, false);
                        }
                    }
                }
            }

            // The door is created after the walls, so it replaces any wall just put on the end
            // tile.
            if (bEndWithDoorway)
                CreateDoorAtLocation(hEnd, theGame);

            return hEnd.iTileID;
        }


        // ==== AREA SETUP ==

        // === BUILD THE LIBRARY OF THE ACADEMY!
        private void BuildLibrary(LocValue westDoor)
        {
            // OH BOY TIEM FE BUID
            int libraryRank = dmGazetteer.academyProgress.GetLibraryRank();
            // Builds one of five library layouts chosen by the academy's library rank. Each room
            // is centred so its west wall falls on the given door tile and its west door meets the
            // hallway. Rank 0 uses a 7 by 6 room, rank 1 a 9 by 7 room, rank 2 a 13 by 9 room,
            // rank 3 a 13 by 11 room and rank 4 a carpeted 19 by 19 hall. The librarian is spawned
            // last at the location the chosen case sets.
            LocValue librarianLocation = new LocValue();
            int i;
            int j;
            int k;
            int l;
            switch (libraryRank)
            {
                case 0: // nothing
                    // A centre of X+3 with width 7 gives x from X to X+6, which puts the west door
                    // at X. The other ranks keep this by centring at X + width/2.
                    BuildAcademyRoom(7, 6, westDoor.X + 3, westDoor.Y, false);
                    
                    // The rank 0 shelves stand in rows Y-2 and Y+1, inside the room's y range of
                    // Y-3 to Y+2. Column X+3 stays clear for the librarian.
                    SpawnActorProp(westDoor.X + 1, westDoor.Y - 2, "usable_bookshelf_dusty");
                    SpawnActorProp(westDoor.X + 2, westDoor.Y - 2, "usable_bookshelf_empty");
                    SpawnActorProp(westDoor.X + 4, westDoor.Y - 2, "usable_bookshelf_empty");
                    SpawnActorProp(westDoor.X + 5, westDoor.Y - 2, "usable_bookshelf_dusty");
                    SpawnActorProp(westDoor.X + 1, westDoor.Y + 1, "usable_bookshelf_dusty");
                    SpawnActorProp(westDoor.X + 2, westDoor.Y + 1, "usable_bookshelf_empty");
                    SpawnActorProp(westDoor.X + 4, westDoor.Y + 1, "usable_bookshelf_empty");
                    SpawnActorProp(westDoor.X + 5, westDoor.Y + 1, "usable_bookshelf_dusty");
                    librarianLocation.X = westDoor.X + 3;
                    librarianLocation.Y = westDoor.Y;
                    break;
                case 1: // small
                     BuildAcademyRoom(9, 7, westDoor.X + 4, westDoor.Y, false);
                     SpawnActorProp(westDoor.X + 1, westDoor.Y - 2, "usable_bookshelf_dusty");
                     SpawnActorProp(westDoor.X + 2, westDoor.Y - 2, "usable_bookshelf");
                     SpawnActorProp(westDoor.X + 3, westDoor.Y - 2, "usable_bookshelf");
                     SpawnActorProp(westDoor.X + 5, westDoor.Y - 2, "usable_bookshelf_empty");
                     SpawnActorProp(westDoor.X + 6, westDoor.Y - 2, "usable_bookshelf_neat");
                     SpawnActorProp(westDoor.X + 7, westDoor.Y - 2, "usable_bookshelf_empty");
                     SpawnActorProp(westDoor.X + 1, westDoor.Y + 2, "usable_bookshelf");
                     SpawnActorProp(westDoor.X + 2, westDoor.Y + 2, "usable_bookshelf_neat");
                     SpawnActorProp(westDoor.X + 3, westDoor.Y + 2, "usable_bookshelf_empty");
                     SpawnActorProp(westDoor.X + 5, westDoor.Y + 2, "usable_bookshelf_neat");
                     SpawnActorProp(westDoor.X + 6, westDoor.Y + 2, "usable_bookshelf");
                     SpawnActorProp(westDoor.X + 7, westDoor.Y + 2, "usable_bookshelf_dusty");
                     SpawnActorProp(westDoor.X + 2, westDoor.Y, "usable_bookshelf_empty");
                     SpawnActorProp(westDoor.X + 3, westDoor.Y, "usable_bookshelf_empty");
                     SpawnActorProp(westDoor.X + 5, westDoor.Y, "usable_bookshelf");
                     SpawnActorProp(westDoor.X + 6, westDoor.Y, "usable_bookshelf_empty");
                     librarianLocation.X = westDoor.X + 3;
                     librarianLocation.Y = westDoor.Y;
                     break;
                case 2: // medium
                     BuildAcademyRoom(13, 9, westDoor.X + 6, westDoor.Y, false);
                     SpawnActorProp(westDoor.X + 1, westDoor.Y - 3, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 11, westDoor.Y - 3, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 1, westDoor.Y + 3, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 11, westDoor.Y + 3, "fancy_candle_stand");


                     // In the medium library the shelves fill rows Y-3, Y-1, Y+1 and Y+3 from X+2
                     // to X+10, skipping column X+6 to leave a central aisle. RandomInt()%10<6
                     // makes each shelf neat on remainders 0..5, about six in ten.
                     for (i = westDoor.X + 2; i <= westDoor.X + 10; i++)
                     {
                         if (i != westDoor.X + 6)
                         {
                             SpawnActorProp(i, westDoor.Y - 3, ((dmUtilities.RandomInt()%10 < 6)?"usable_bookshelf_neat":"usable_bookshelf"));
                             SpawnActorProp(i, westDoor.Y + 3, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             SpawnActorProp(i, westDoor.Y - 1, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             SpawnActorProp(i, westDoor.Y + 1, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                         }
                     }

                     // Two shelves flank the librarian's spot at (X+6,Y) on the aisle row.
                     SpawnActorProp(westDoor.X + 5, westDoor.Y, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                     SpawnActorProp(westDoor.X + 7, westDoor.Y, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
               
                     SpawnTownsmans(new LocValue(westDoor.X + 2, westDoor.Y - 2), "npc_academy_apprentice", 4);
                     SpawnTownsmans(new LocValue(westDoor.X + 9, westDoor.Y + 2), "npc_academy_apprentice", 4);

                     librarianLocation.X = westDoor.X + 6;
                     librarianLocation.Y = westDoor.Y;

                     break;
                case 3: // large
                     BuildAcademyRoom(13, 11, westDoor.X + 6, westDoor.Y, false);

                     // In the large library the end columns X+1 and X+11 get shelves at Y±2 and
                     // Y±3. The inner columns, apart from the X+6 aisle, get shelves on the outer
                     // rows Y±4. Columns X+3 and X+9 also get a block of shelves at Y-1..Y+1.
                     for (j = westDoor.X + 1; j <= westDoor.X + 11; j++)
                     {
                         if (j == westDoor.X + 1 || j == westDoor.X + 11)
                         {
                             SpawnActorProp(j, westDoor.Y - 2, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             SpawnActorProp(j, westDoor.Y + 2, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             SpawnActorProp(j, westDoor.Y - 3, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             SpawnActorProp(j, westDoor.Y + 3, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                         }
                         else if (j != westDoor.X + 6)
                         {
                             SpawnActorProp(j, westDoor.Y - 4, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             SpawnActorProp(j, westDoor.Y + 4, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));

                             if (j == westDoor.X + 3 || j == westDoor.X + 9)
                             {
                                 SpawnActorProp(j, westDoor.Y - 1, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                                 SpawnActorProp(j, westDoor.Y + 1, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                                 SpawnActorProp(j, westDoor.Y, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             }

                             // Inner columns other than X+2 and X+10 also get shelves at Y±2.
                             if (j != westDoor.X + 2 && j != westDoor.X + 10)
                             {
                                 SpawnActorProp(j, westDoor.Y - 2, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                                 SpawnActorProp(j, westDoor.Y + 2, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                             }
                         }
                     }

                     SpawnActorProp(westDoor.X + 5, westDoor.Y, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                     SpawnActorProp(westDoor.X + 7, westDoor.Y, ((dmUtilities.RandomInt() % 10 < 6) ? "usable_bookshelf_neat" : "usable_bookshelf"));
                     
                     // Candle stands go on the end columns, at Y±4 and Y±1.
                     SpawnActorProp(westDoor.X + 1, westDoor.Y - 4, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 1, westDoor.Y + 4, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 1, westDoor.Y - 1, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 1, westDoor.Y + 1, "fancy_candle_stand");

                     SpawnActorProp(westDoor.X + 11, westDoor.Y - 4, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 11, westDoor.Y + 4, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 11, westDoor.Y - 1, "fancy_candle_stand");
                     SpawnActorProp(westDoor.X + 11, westDoor.Y + 1, "fancy_candle_stand");


                     librarianLocation.X = westDoor.X + 6;
                     librarianLocation.Y = westDoor.Y;

                     SpawnTownsmans(new LocValue(westDoor.X + 2, westDoor.Y - 3), "npc_academy_apprentice", 4);
                     SpawnTownsmans(new LocValue(westDoor.X + 2, westDoor.Y + 3), "npc_academy_apprentice", 4);

                     SpawnTownsmans(new LocValue(westDoor.X + 6, westDoor.Y - 2), "npc_academy_apprentice", 4);
                     SpawnTownsmans(new LocValue(westDoor.X + 10, westDoor.Y + 2), "npc_academy_apprentice", 4);
                     break;

                case 4: // grand
                     // The grand hall spans x X..X+18 and y Y-9..Y+9. Four book areas fill its
                     // quadrants, and the shelf lines at Y±1 and at X+8 and X+10 leave a cross of
                     // aisles meeting at the librarian's spot (X+9,Y).
                     BuildAcademyRoom(19, 19, westDoor.X + 9, westDoor.Y, true);

                     // BOOKSTORAGE CRYSTALS
                     BuildGrandLibraryBookArea(new LocValue(westDoor.X + 2, westDoor.Y - 7));
                     BuildGrandLibraryBookArea(new LocValue(westDoor.X + 12, westDoor.Y - 7));
                     BuildGrandLibraryBookArea(new LocValue(westDoor.X + 2, westDoor.Y + 3));
                     BuildGrandLibraryBookArea(new LocValue(westDoor.X + 12, westDoor.Y + 3));

                     for (k = westDoor.X + 2; k <= westDoor.X + 17; k++)
                     {
                         // Columns X+8..X+10 are skipped so the north-south aisle stays open.
                         if (k < westDoor.X + 8 || k > westDoor.X + 10)
                         {
                             SpawnActorProp(k, westDoor.Y + 1, "usable_bookshelf_neat");
                             SpawnActorProp(k, westDoor.Y - 1, "usable_bookshelf_neat");
                         }
                     }
                     for (l = westDoor.Y - 7; l <= westDoor.Y + 7; l++)
                     {
                         // Rows Y-1..Y+1 are skipped so the east-west aisle stays open.
                         if (l < westDoor.Y - 1 || l > westDoor.Y + 1)
                         {
                             SpawnActorProp(westDoor.X + 8, l, "usable_bookshelf_neat");
                             SpawnActorProp(westDoor.X + 10, l, "usable_bookshelf_neat");
                         }
                     }

                     librarianLocation.X = westDoor.X + 9;
                     librarianLocation.Y = westDoor.Y;
                     break;
            }

            SpawnTownsmans(librarianLocation, "npc_academy_librarian", 3);
        }

        // For the larger library of academy
        void BuildGrandLibraryBookArea(LocValue c)
        {
            // Puts twelve shelves around a 5 by 5 area in corner L shapes, with the middle of each
            // edge left open. A book pedestal goes at the centre and an apprentice just north of
            // it.
            SpawnActorProp(c.X, c.Y, "usable_bookshelf_neat");
            SpawnActorProp(c.X, c.Y + 1, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 1, c.Y, "usable_bookshelf_neat");
            SpawnActorProp(c.X, c.Y + 3, "usable_bookshelf_neat");
            SpawnActorProp(c.X, c.Y + 4, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 1, c.Y + 4, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 3, c.Y, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 4, c.Y + 1, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 4, c.Y, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 3, c.Y + 4, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 4, c.Y + 4, "usable_bookshelf_neat");
            SpawnActorProp(c.X + 4, c.Y + 3, "usable_bookshelf_neat");

            dmContainer cry = (dmContainer)SpawnActorProp(c.X + 2, c.Y + 2, "usable_book_on_pedestal_academy");
            // The looted flag is read at the count before the increment and the ID is assigned
            // after it. The first pedestal checks index 0 and gets ID 1, the second checks index 1
            // and gets ID 2, and so on. A looted pedestal is exhausted right away.
            if (theGame.dungeonMans != null && theGame.dungeonMans.academyBookstandsLooted[iNumBookstandsCreated] == true)
                cry.Exhaust(null, theGame);

            cry.iBookstandID = ++iNumBookstandsCreated;

            // Spawn a bookkeeper in each of these guys... totally distracted mind...
            SpawnTownsmans(new LocValue(c.X + 2, c.Y + 1), "npc_academy_apprentice", 5);
        }

        // === BUILD THE ALCHEMY LAB ("West Path") ==
        private void BuildAlchemyLab(LocValue eastDoor)
        {
            // Builds the lab west of the given door using the alchemist unlock count. The count
            // picks a 7 by 6 room for 0, 9 by 6 for 1 and 9 by 8 for anything else. Each room's
            // east door falls on the given door tile. For example, width 9 centred at X-4 spans
            // X-8..X.
            int unlockCount = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST);

            switch (unlockCount)
            {
                case 0:
                    // A centre of X-3 with width 7 gives x from X-6 to X, so the east door sits on
                    // the hallway's end door.
                    BuildAcademyRoom(7, 6, eastDoor.X - 3, eastDoor.Y, false);
                    SpawnActorProp(eastDoor.X - 4, eastDoor.Y, "cluttered_desk_prop");
                    SpawnActorProp(eastDoor.X - 3, eastDoor.Y, "chemistry_set_01");
                    SpawnTownsmans(new LocValue(eastDoor.X - 3, eastDoor.Y - 2), "npc_academy_alchemist", 2);
                    break;
                case 1:
                    BuildAcademyRoom(9, 6, eastDoor.X - 4, eastDoor.Y, false);
                    SpawnActorProp(eastDoor.X - 6, eastDoor.Y, "chemistry_set_01");
                    SpawnActorProp(eastDoor.X - 5, eastDoor.Y, "chemistry_set_02");
                    SpawnActorProp(eastDoor.X - 4, eastDoor.Y, "cluttered_desk_prop");
                    SpawnActorProp(eastDoor.X - 3, eastDoor.Y, "chemistry_set_01");
                    SpawnTownsmans(new LocValue(eastDoor.X - 4, eastDoor.Y - 2), "npc_academy_alchemist", 2);
                    SpawnTownsmans(new LocValue(eastDoor.X - 5, eastDoor.Y + 1), "npc_academy_junior_scientist", 2);
                    break;
                default:
                    BuildAcademyRoom(9, 8, eastDoor.X - 4, eastDoor.Y, false);

                    // The largest lab has two bench rows, Y+1 and Y-1, each four tiles wide from
                    // X-6 to X-3.
                    SpawnActorProp(eastDoor.X - 6, eastDoor.Y + 1, "chemistry_set_01");
                    SpawnActorProp(eastDoor.X - 5, eastDoor.Y + 1, "chemistry_set_02");
                    SpawnActorProp(eastDoor.X - 4, eastDoor.Y + 1, "cluttered_desk_prop");
                    SpawnActorProp(eastDoor.X - 3, eastDoor.Y + 1, "chemistry_set_01");

                    SpawnActorProp(eastDoor.X - 6, eastDoor.Y - 1, "cluttered_desk_prop");
                    SpawnActorProp(eastDoor.X - 5, eastDoor.Y - 1, "chemistry_set_02");
                    SpawnActorProp(eastDoor.X - 4, eastDoor.Y - 1, "chemistry_set_01");
                    SpawnActorProp(eastDoor.X - 3, eastDoor.Y - 1, "cluttered_desk_prop");

                    SpawnTownsmans(new LocValue(eastDoor.X - 4, eastDoor.Y - 2), "npc_academy_alchemist", 2);
                    SpawnTownsmans(new LocValue(eastDoor.X - 6, eastDoor.Y), "npc_academy_junior_scientist", 2);
                    SpawnTownsmans(new LocValue(eastDoor.X - 2, eastDoor.Y + 2), "npc_academy_junior_scientist", 2);
                    break;
            }
            return;
        }
        #region buildmuseum
        /// <summary>
        /// Builds a carpeted room north of the given door whose length grows with the number of
        /// monsters the player knows, and puts statues in pairs. The centre offset 1+n/2 keeps the
        /// room's south wall on the door row for any count. With 4 known monsters and the door at
        /// Y, the room spans Y-8..Y.
        /// </summary>
        private void BuildMuseum(int iSouthernDoorID)
        {
            // Build a tree of knowledge for monsters. Sorted in order
            WorldTile southDoor = GetTile(iSouthernDoorID);

            // Count monsters
            int discoveredMonsterCount = 0;
            List<dmMonsterKnowledge> monsterList = new List<dmMonsterKnowledge>();
            // Only monsters with a knowledge rank above zero get a statue.
            for (int i = 0; i < dmGazetteer.academyMonsterKnowledge.Length; i++)
                if (dmGazetteer.academyMonsterKnowledge[i].iCurrentKnowledgeRank > 0)
                    monsterList.Add(dmGazetteer.academyMonsterKnowledge[i]);

            discoveredMonsterCount = monsterList.Count;
            // The room is always 7 wide. Its length is 5 plus one row per known monster.
            BuildAcademyRoom(7, 5 + (discoveredMonsterCount), southDoor.Location.X, southDoor.Location.Y - (1 + (discoveredMonsterCount / 2)), true);

            // place monsters - 3 StatueSlots per 2
            int currentY = southDoor.Location.Y - 1;
            // Statues alternate between X-1 and X+1 and move up two rows after each pair. With the
            // door at (83,166), four statues land at (82,165), (84,165), (82,163) and (84,163).
            bool left = true;
            LocValue newMonsterLoc;
            foreach (dmMonsterKnowledge curMonsterKnowledge in monsterList)
            {
                if (curMonsterKnowledge.iCurrentKnowledgeRank > 0)
                {
                    newMonsterLoc = new LocValue(southDoor.Location.X + (left? -1: 1), currentY);
                    dmMonsterStatue statue = (dmMonsterStatue)theGame.SpawnActorFromArchetype("academy_base_monster_statue");
                    statue.SetKnowledge(curMonsterKnowledge);
                    AddObjectToTile(statue, GetTile(newMonsterLoc));

                    if (left)
                        left = false;
                    else { left = true; currentY -= 2; }
                }
                   
            }

            SpawnTownsmans(new LocValue(southDoor.Location.X, southDoor.Location.Y - 1), "npc_academy_curator", 3);
        }
        #endregion


        #region buildgraveyard

        /// <summary>
        /// Lays a path from the given tile east to the existing path, then puts a memorial stone
        /// for every dead-hero record in rows north and south of a westward centre line. Starting
        /// at (90,185) with 3 heroes: the first two columns (89 and 87) get only fence posts,
        /// heroes 0 and 1 go at (85,184) and (85,186), hero 2 goes at (83,184), and the closing
        /// fence goes at x 81. It returns the final tile index.
        /// </summary>
        private int BuildGraveyard(int iStartTile)
        {
            int iArchwayTile = iStartTile;

            // Path from Academy to graveyard entrance
            WorldTile curTile;
            // The walk stops at the first tile whose pathTerrain is already TT_PATH1, the square
            // laid earlier at x 98..102, or at a null neighbour.
            for (curTile = GetTile(iArchwayTile); curTile != null && curTile.pathTerrain != TerrainType.TT_PATH1; curTile = GetTileNeighbor(curTile, CompassDirection.CD_E))
                ChangeTileToArchetype(ref curTile, TerrainType.TT_PATH1, true);

            // Spawn and anchor the grave keeper to a location off the path on the left side
            SpawnTownsmans(GetTile(iArchwayTile - 3).Location, "npc_academy_gravedigger", 3);


            // (begin) Build  small neat square fence around middle with opening for point of interest and connecting path

            // First and last fence on main cemetery path
            int currentPathTile = iArchwayTile;
            
            // The entrance column covers rows Y-2..Y+2 of the start column and leaves the start
            // row open as the gateway.
            for (int y  = currentPathTile - (2 * WorldSizeX); y < currentPathTile + (3 * WorldSizeX); y += WorldSizeX)
            {
                if(y!=currentPathTile)
                    ChangeTileToArchetype(y, TerrainType.TT_FENCE, false);
            }
            currentPathTile--; // move to center path

            // === Line the fences with tombs ===
            // N tombs, then S tombs then middle S tombs, then middle N tombs...
            List<RecordOfPlayerCharacter> DeadHeroes = dmGazetteer.GetDeadHeroCharacters();

            int deadHeroesCount = DeadHeroes.Count;

            dmMemorialStone curTomb;
            WorldTile tombTile;

            // Starting at -4 adds two empty fenced columns before the first tombs. Each step puts
            // an even-index hero north of the path and the next hero south, then moves two columns
            // west.
            for (int i = -4; i < deadHeroesCount; i += 2)
            {
                curTomb = null;
                tombTile = null;
                if (i >= 0)
                {
                    curTomb = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
                    curTomb.GenerateMemorial(DeadHeroes[i]);
                    tombTile = GetTile(currentPathTile - WorldSizeX);
                    AddObjectToTile(curTomb, tombTile);
                }

                // The south tomb only appears when i+1 is a valid index, so an odd number of
                // heroes leaves the last south slot empty.
                if (i + 1 > 0 && i + 1 < deadHeroesCount)
                {
                    curTomb = (dmMemorialStone)theGame.SpawnActorFromArchetype("usable_memorial_stone");
                    curTomb.GenerateMemorial(DeadHeroes[i + 1]);
                    tombTile = GetTile(currentPathTile + WorldSizeX);
                    AddObjectToTile(curTomb, tombTile);
                }
                
                // Each set of graves three distance from path adds fences, no?
                ChangeTileToArchetype(currentPathTile + (WorldSizeX * 2), TerrainType.TT_FENCE, false);
                // Fence posts two rows above and below the path, in this column and the one to its
                // west, build the enclosure two columns at a time.
                ChangeTileToArchetype(currentPathTile - (WorldSizeX * 2), TerrainType.TT_FENCE, false);
                ChangeTileToArchetype(currentPathTile - 1 + (WorldSizeX * 2), TerrainType.TT_FENCE, false);
                ChangeTileToArchetype(currentPathTile - 1 - (WorldSizeX * 2), TerrainType.TT_FENCE, false);
                
                currentPathTile -= 2;
            }

            // Close off the end with a line of fence
            for (int y = currentPathTile - (2 * WorldSizeX); y < currentPathTile + (3 * WorldSizeX); y += WorldSizeX)
            {
                    ChangeTileToArchetype(y, TerrainType.TT_FENCE, false);
            }

            return currentPathTile;
        }
        #endregion

        // ======= STUDENT FIGHTING PIT ===
        private void BuildFightingPit(dmGame theGame, LocValue topLeftCorner)
        {
            // Build fence
            for (int i = topLeftCorner.X; i < topLeftCorner.X + 9; i++)
            {
                // The fence ring covers rows y and y+9 from x to x+8, and columns x and x+9 from y
                // to y+9, which closes all four corners. The inside, x+1..x+8 by y+1..y+8, becomes
                // sand.
                ChangeTileToArchetype(i, topLeftCorner.Y, TerrainType.TT_FENCE2, false);
                ChangeTileToArchetype(i, topLeftCorner.Y + 9, TerrainType.TT_FENCE2, false);
            }

            for (int i = topLeftCorner.Y; i < topLeftCorner.Y + 10; i++)
            {
                ChangeTileToArchetype(topLeftCorner.X, i, TerrainType.TT_FENCE2, false);
                ChangeTileToArchetype(topLeftCorner.X + 9, i, TerrainType.TT_FENCE2, false);
            }

            //Build sand and rims
            for (int x = topLeftCorner.X + 1; x < topLeftCorner.X + 9; x++)
                for (int y = topLeftCorner.Y + 1; y < topLeftCorner.Y + 9; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_PATH2, false);
                }

            // A single plains tile in the west fence at y+4 is the pit's entrance.
            ChangeTileToArchetype(topLeftCorner.X, topLeftCorner.Y + 4, TerrainType.TT_PLAINS, false);

            // Spawn npcs
            SpawnTownsmans(new LocValue(topLeftCorner.X + 2, topLeftCorner.Y + 4), "npc_academy_drill_sgt", 1);
            SpawnTownsmans(new LocValue(topLeftCorner.X + 3, topLeftCorner.Y + 5), "npc_academy_trainee_male", 1);
            SpawnTownsmans(new LocValue(topLeftCorner.X + 4, topLeftCorner.Y + 5), "npc_academy_trainee_female", 1);
        }

        // ========= OVERRIDES ======

        public override LocValue GetStartLocation(dmGateway entry)
        {
            // A hero who has never left arrives at the courtyard start location. Any other hero,
            // or a game with no hero set, arrives at (100,195) near the bottom of the south path.
            if (theGame.dungeonMans != null && theGame.dungeonMans.bNeverLeftAcademy)
                return startLocation;
            else return new LocValue(100, 195);
        }


        public override void Update(GameTime gameTime, dmGame theGame)
        {
            // Everything is re-lit on every update, after the base update.
            base.Update(gameTime, theGame);

            // === MAKE SURE TO LIGHT ALL THE LIGHTS ANYWAY
            LightEverything(true);

            // To be revised as more dialog happens in academy
            if (!theGame.bDialogBoxMode && dmGazetteer.academyRewardsInfo.Count > 0) {
                // At most one reward message is shown per update, and only while no dialog box is
                // open, so queued messages come up one after another.
                string dialogItem = dmGazetteer.academyRewardsInfo.Dequeue();
                dmDialogBox tdb = new dmDialogBox();
                tdb.strDialogText = dialogItem;
                tdb.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("chest_warchest_sprite"));
                tdb.iNumResponses = 1;
                tdb.dialogResponses[0] = "̓ ͘ ľ ੯ ";
                theGame.SpawnDialog(tdb);
            }
        }

        //Checks to make sure hero is valid after exit space. Subclasses can override this to enforce distances, etc
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            // Returns whether the hero may move to the given tile, treating tiles near the
            // academy's edges as an exit zone. The zone covers tiles within 2 of a map edge, x ≥
            // 140, x ≤ 55, or y < 155. On the first step into it, the move is refused and an exit
            // dialog opens. A later step while still inside is allowed. Leaving the zone resets
            // the flag, so the prompt can come up again.
            bool wasOutsideExit = false;
            if (iXLoc < 2 || this.iWorldSizeX - iXLoc < 2 || iYLoc < 2 || this.iWorldSizeY - iYLoc < 2)
                    wasOutsideExit = true;
            if (iXLoc >= 140)
                wasOutsideExit = true;
            if (iXLoc <= 55)
                wasOutsideExit = true;
            // For example, (100,154) counts as an exit because y < 155, while (100,160) does not.
            if (iYLoc < 155)
                wasOutsideExit = true;


            if (wasOutsideExit == true)
            {
                if (bInExitAreaButDeclined)
                    return true;
                else
                {
                    bInExitAreaButDeclined = true;

                    // Any of these three checks leads to the warning dialog: unspent mastery
                    // points, an empty right hand or an empty chest slot. Only a hero with none of
                    // these gets the normal leave prompt.
                    if (theGame.dungeonMans.iUnspentMasteryPoints > 0)
                    {
                        SpawnWarningExitDialog();
                    }
                    else if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_RightHand) == null)
                    {
                        SpawnWarningExitDialog();

                    }
                    else if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_Chest) == null)
                    {
                        SpawnWarningExitDialog();

                    }
                    else
                    {
                        SpawnNormalExitDialog();
                    }

                    // The exit gateway is made current so that the leave-area choice in the dialog
                    // has a gateway to use.
                    theGame.currentActivatedGateway = gatewayOutOfArea;


                    // Refusing the move keeps the hero in place while the dialog is open.
                    // bInExitAreaButDeclined lets the next attempt through.
                    return false;
                }

            }

            bInExitAreaButDeclined = false;
            return true;
        }

        private void SpawnNormalExitDialog()
        {
            String[] dialogs = new String[2];
            dialogs[0] = "Ȏ М ̉ Đ ė ۖ ੯ ";
            dialogs[1] = "";
            // The area name is appended to the question, and the dialog reason is set to leaving
            // the area so the hero handles the answer as a leave choice.
            dmDialogBox tdb = new dmDialogBox(theGame.dungeonMans, "ƍ Ǧ ̻ ͘ ݂ Ͼ ľ ʄ " + levelName + "?", dialogs);
            theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
            tdb.bUseSmallBox = true;
            theGame.SpawnDialog(tdb);
        }

        private void SpawnWarningExitDialog()
        {
            String WarningText = "܈ ۲ ݂ Ͼ Ͳ \u09E5 ";
            String missingText = "";
            bool leaveImpairedDialog = false;
            // Each missing condition adds a fragment to the warning text. Equipment problems also
            // mark the dialog as the impaired-leave kind.
            if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_RightHand) == null)
            {
                missingText += " ^1Ē ࢥ ̻ ׃ ˱ ";
                leaveImpairedDialog = true;
            }
            if (theGame.dungeonMans.GetItemForSlot(ESlot.ES_Chest) == null)
            {
                leaveImpairedDialog = true;
                if (missingText == "")
                    missingText += "";
                else
                    missingText += " Ѻ ࠓ ۑ ";
            }




            int lvls = theGame.dungeonMans.iUnspentMasteryPoints;
            if (lvls > 0)
            {
                // The first fragment added to the text gets the ^1 prefix. Fragments that follow
                // do not, and the remaining code adds no prefix of its own.
                if (missingText == "")
                    missingText += " ^1ʦ " + lvls + "" + dmUtilities.Pluralize("٬ Ԗ ", lvls);
                else
                    missingText += " ʦ " + lvls + "" + dmUtilities.Pluralize("٬ Ԗ ", lvls);

            }

            WarningText += missingText + "?^7";


            String[] dialogs;

            // The two response sets differ only in their first entry. Which one is used depends on
            // whether exactly one mastery point is unspent with no equipment missing.
            if (lvls == 1 && !leaveImpairedDialog)
            {
                dialogs = new String[2];
                dialogs[0] = "";
                dialogs[1] = "ʷ ,ʲ ʔ !";
            }
            else
            {
                dialogs = new String[2];
                dialogs[0] = "Ƶ Ծ ͆ ܁ ć";
                dialogs[1] = "ʷ ,ʲ ʔ !";
            }

            dmDialogBox tdb = new dmDialogBox(theGame.dungeonMans, WarningText, dialogs);
            theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
            // The warning shows the headmaster's sprite, while the normal leave prompt shows none.
            tdb.bUseInstigatorSpriteList = true;
            tdb.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("npc_academy_headmaster"));
            tdb.bUseSmallBox = true;
            theGame.SpawnDialog(tdb);
        }

        public override void LeaveArea(dmGame theGame)
        {
            if (theGame.dungeonMans != null)
            {
                // Clearing this flag makes GetStartLocation send the hero to the south entrance on
                // any later visit.
                theGame.dungeonMans.bNeverLeftAcademy = false;
                theGame.dungeonMans.bHeardIntroductoryTalk = true;
            }

            base.LeaveArea(theGame);
        }


        // ============= READ / WRITE ====
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
        }
        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {


        }


        public void AddAcademyTree(int x, int y, dmGame theGame)
        {
            WorldTile givenTile = GetTile(x, y);

            dmActor prop;
            
                // Trees use the tree actor type from the generation data, and the sprite is
                // shifted 16 pixels relative to the bottom of its tile.
                prop = SpawnActorProp(x, y, genData.treeActorType);
                prop.iVerticalOffsetFromBottomOfSprite = -16;
            



        }

        public override string GetAreaStringForTitleBar() { return "̉ ڔ Ͳ \u09E5 "; }



        public override void HandleDeadHero(dmHero victim, dmActor killer)
        {
            // The epitaph built here is the player's name, level and class name.
            theGame.strEpitaph = "" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + "";
        }

        /// <summary>
        /// Works out the floor and wall source rectangles for every tile without a special texture.
        /// It applies academy rules for shadows, carpets, lawn colours and exterior walls. Fancy
        /// walls are switched off only while this loop runs and restored at the end.
        /// </summary>
        public override void CreateOokRenderDataForTiles()
        {

            this.bOokRendering_ForceNoFancyWalls = true;

            for (int i = 0; i < this.iMaxTiles; i++)
            {
                WorldTile iWorldTile = this.GetTile(i);

                // Sorry special snowflakes
                if (iWorldTile != null && iWorldTile.iSpecialSnowflakeTexture == 0)
                {

                    // calculate tile's floor source rect if the tile is a floor
                    if (iWorldTile.IsFloor() || iWorldTile.iTerrain == TerrainType.TT_UNSET)
                        this.DetermineOokFloorData(iWorldTile);

                    // calculate tile's wall source rect if the tile is a wall
                    else if (iWorldTile.IsWall())
                        this.DetermineOokWallData(iWorldTile, false);

                    // calculate the path data (but not if they're walls- walls cannot have pathdata)
                    if (iWorldTile.pathTerrain != TerrainType.TT_UNSET)
                        this.DetermineOokWallData(iWorldTile, true);

                    // Shouldn't nullref

                    if (iWorldTile.iTerrain == TerrainType.TT_WALL_INTERIOR)
                        PointWallTileAtInteriorWallTexture(iWorldTile);
                    else if (iWorldTile.iTerrain == TerrainType.TT_FLOOR)
                    {
                        // A bottom-middle shadow switches to its second style at x 128 when the
                        // tile to the north is not the matching middle wall piece.
                        if (iWorldTile.floorShadowStyle == WorldTile.ookTileShadow.bottom_middle_01)
                        {
                            WorldTile ntile = GetTileNeighbor(iWorldTile, CompassDirection.CD_N);
                            if (ntile.bottomWallStyle != WorldTile.ookBottomWallStyle.wall_middle_01)
                            {
                                iWorldTile.floorShadowStyle = WorldTile.ookTileShadow.bottom_middle_02;
                                iWorldTile.rectOokFloor.X = 128;
                            }
                        }
                        PointRegularFloorAtInteriorFloor(iWorldTile);
                        // An unshadowed interior floor is drawn unmirrored from x 0.
                        if (iWorldTile.floorShadowStyle == WorldTile.ookTileShadow.none)
                        {
                            iWorldTile.bMirrorFloorTile = false;
                            iWorldTile.rectOokFloor.X = 0;
                        }
                    }
                    else if (iWorldTile.iTerrain == TerrainType.TT_FLOOR2)
                    {
                        // Carpet tiles with no seal index get the plain carpet. The nine pad tiles
                        // seeded with indices 1..9 in GenerateWorld get the multi-tile art at x
                        // 192.
                        if (iWorldTile.iFancyFloorSealIDX == 0)
                        {
                            ConvertFloorToSpecialCarpetTile(iWorldTile, new Vector2(0, 0));
                        }
                        else
                            ConvertFloorToMutliTileArt(iWorldTile, new Vector2(192, 0));
                    }
                    else
                    {
                        // Check exterior floor tile first or you'll overwrite this stufffff
                        if (IsExteriorFloorTile(iWorldTile) )
                        {
                            // Outdoor tiles below the map edge or below a fence get no shadow.
                            WorldTile ntile = this.GetTileNeighbor(iWorldTile, CompassDirection.CD_N);
                            
                            if (ntile == null ||
                                ntile.iTerrain == TerrainType.TT_FENCE ||
                                ntile.iTerrain == TerrainType.TT_FENCE2)
                                iWorldTile.floorShadowStyle = WorldTile.ookTileShadow.none;

                            if (iWorldTile.floorShadowStyle == WorldTile.ookTileShadow.bottom_middle_01
                                || iWorldTile.floorShadowStyle == WorldTile.ookTileShadow.bottom_middle_02)
                            {
                                WorldTile neCorner = this.GetTileNeighbor(iWorldTile, CompassDirection.CD_NE);
                                WorldTile rightExt = this.GetTileNeighbor(iWorldTile, CompassDirection.CD_N);
                                WorldTile eastExt = this.GetTileNeighbor(iWorldTile, CompassDirection.CD_E);

                                bool showFakeCorner = false;
                                // A fake corner is used when any of the north, northeast or east
                                // neighbours is missing, when northeast differs from north, or
                                // when all three share one terrain.
                                if (neCorner == null || rightExt == null || eastExt == null)
                                    showFakeCorner = true;
                                else if (neCorner.iTerrain != rightExt.iTerrain)
                                    showFakeCorner = true;
                                else if (neCorner.iTerrain == rightExt.iTerrain
                                    && neCorner.iTerrain == eastExt.iTerrain)
                                    showFakeCorner = true;

                                if (showFakeCorner)
                                    iWorldTile.floorShadowStyle = WorldTile.ookTileShadow.academy_exception_corner;

                            }


                            // Exterior texture data has to be set before the lawn override, or it
                            // would replace the chosen lawn rectangle.
                            ConvertTileFloorTextureDataToExteriorFloor(iWorldTile);
                            if (iWorldTile.floorShadowStyle == WorldTile.ookTileShadow.none)
                            {
                                // Only unshadowed lawn gets one of three rectangles from the
                                // checkerboard value set during tile creation. For example, a tile
                                // at even X and odd Y has value 1 and uses (320,448).
                                switch(iWorldTile.ookAcademyLawnValue)
                                {
                                    case 0: // Red
                                        iWorldTile.rectOokFloor.X = 320;
                                        iWorldTile.rectOokFloor.Y = 384;
                                        break;
                                    case 1: // Orange
                                        iWorldTile.rectOokFloor.X = 320;
                                        iWorldTile.rectOokFloor.Y = 448;
                                        break;
                                    case 2: // Yellowish
                                        iWorldTile.rectOokFloor.X = 384;
                                        iWorldTile.rectOokFloor.Y = 320;
                                        break;
                                }
                                

                            }
                        }
                        else if (iWorldTile.IsWall() &&
                            iWorldTile.iTerrain != TerrainType.TT_FENCE &&
                            iWorldTile.iTerrain != TerrainType.TT_FENCE2 &&
                            iWorldTile.iTerrain != TerrainType.TT_FENCE3)
                            PointRegularWallAtExteriorWallTexture(iWorldTile);
                    }
                }
            }

            this.bOokRendering_ForceNoFancyWalls = false;
        }


        // Make sure fences and SPECIAL SNOWFLAKES dont get included
        public override bool IsWallAnOutsideWall(WorldTile checkTile)
        {
            // Returns true for a non-fence wall whose southern neighbour exists and is neither
            // floor type. A wall at the bottom edge of the map therefore stays as it is.
            if (checkTile == null || checkTile.IsWall() == false)
                return false;


            // Make sure this isn't a fence or special snowflake - this would overwrite the special snowflake
            if (checkTile.iTerrain == TerrainType.TT_FENCE ||
                checkTile.iTerrain == TerrainType.TT_FENCE2 ||
                checkTile.iTerrain == TerrainType.TT_FENCE3)
                return false;
            // check south tile
            WorldTile southTile = GetTileNeighbor(checkTile, CompassDirection.CD_S);

            if (southTile != null && southTile.iTerrain != TerrainType.TT_FLOOR && southTile.iTerrain != TerrainType.TT_FLOOR2)
                return true;

            return false;
        }

        public override bool IsExteriorFloorTile(WorldTile checkTile)
        {
            // Every tile starts with the first terrain type from the generation data, and any tile
            // no build step changes stays TT_UNSET and is textured as outdoor lawn.
            if (checkTile.iTerrain == TerrainType.TT_UNSET)  // unset terrain in an academy gets assigned lawn
                return true;
            else return false;
        }


        /// <summary>
        /// Return true if the parameterized tile is governed by texture rules for interior floor tiles
        /// </summary>
        public override bool IsFloorTile(WorldTile checkTile)
        {
            // Unset tiles count as floor here, as in CreateOokRenderDataForTiles, so lawn follows
            // the floor texture rules.
            if (checkTile == null || (checkTile.IsFloor() == false && checkTile.iTerrain != TerrainType.TT_UNSET))
                return false;
            else
                return true;
        }

    }
}
