/*
 * Builds and runs a hand-laid dungeon floor: two mirrored wings of throne rooms, room pairs and
 * hourglass passages, joined by two double hallways to a central chamber whose stairs lie behind a
 * locked door. GenerateWorld builds the west wing first because its between room records where the
 * first hallway starts. Each hallway returns its far end, which places the next piece. Builders
 * fill encounterTiles and doorGuardians as they go. At play time the door opens only once
 * doorGuardians is empty, and saved guardian and door ids are turned back into actors by
 * PostLoadMapCleanup.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmDungeonLevel_PurpleSpire : dmDungeonLevel
    {
        public List<int> throneTiles;
        /// <summary>
        /// One champion per throne room. Update unlocks the door only when this list is empty, and
        /// EndOfHeroTurnUpdate drops members flagged bRemove.
        /// </summary>
        public List<dmMonster> doorGuardians;
        /// <summary>
        /// Set by BuildBetweenHourglassRoom just outside the inner wall of a wing's between room;
        /// the west value is where GenerateWorld starts the first hallway.
        /// </summary>
        LocValue WestSideEntranceToMain, EastSideEntranceToMain;
        /// <summary>
        /// Floor tile just south of the locked center door. Standing on it raises the door dialog
        /// in Update; the tile two rows north of it is the teleport trigger.
        /// </summary>
        LocValue doorAlertLocation;
        /// <summary>
        /// Tile ids gathered by every builder during GenerateWorld; an encounter is placed at each
        /// one after all geometry and crystals exist.
        /// </summary>
        public List<int> encounterTiles;
        /// <summary>
        /// Incremented before each table lookup, so the four throne rooms draw entries 1, 2, 3 and
        /// 4 in build order.
        /// </summary>
        int iBossCount;

        /// <summary>
        /// Keeps the dialog from repeating while the hero stays on the alert tile; it is cleared
        /// once per hero turn, and only while the door is locked.
        /// </summary>
        bool bHasTalkedAboutDoorThisFrame;

        /// <summary>
        /// Centre of the walled box behind the locked door, where the portal prop is spawned.
        /// </summary>
        LocValue entranceToHighChamber;

        /// <summary>
        /// Locked, uncrushable door into the box by the chamber; Update unlocks it once no
        /// guardians remain.
        /// </summary>
        dmDoor specialDoor;

        /// <summary>
        /// Actor ids read from a save; PostLoadMapCleanup looks them up after base loading and
        /// turns them back into actors.
        /// </summary>
        List<int> id_doorGuardians;
        int id_specialDoor;

        /// <summary>
        /// Allocates the 300 by 300 tile world with a single room and creates the per-level lists,
        /// then hands on to the base initialization.
        /// </summary>
        public override void InitializeFromData( dmGame theGame )
        {
            iRoomCount = 1;
            iWorldSizeX = 300;
            iWorldSizeY = 300;
            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
            throneTiles = new List<int>();
            doorGuardians = new List<dmMonster>();
            bHasWanderingMonsters = true;

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            // Starts from a map filled with one terrain type from the dungeon data; every later
            // builder carves over it.
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[18]);

            encounterTiles = new List<int>();

            // West wing traced from (10, 30): throne room 30–47, room pair at 48, sub hallway at
            // 65, hourglass 68–83, between room at 84, hourglass 95–110, sub hallway at 111, room
            // pair at 114, throne room at 131. Its between room sets WestSideEntranceToMain to
            // (29, 85).
            int areaStartingX = 10, areaStartingY = 30;
            BuildDungeonSideChambers(areaStartingX, areaStartingY, true);

            LocValue exitNextArea;
            // From (29, 85) the hallway covers x 29–52 and returns (53, 85), which is the center
            // area's corner and the west edge of the 30-wide gap.
            exitNextArea = BuildHallwayTowardCenter(WestSideEntranceToMain.X, WestSideEntranceToMain.Y);

            // Starting at x 83 leaves columns 53–82 for the center area. This hallway ends at
            // (107, 85), and that x is the east wing's left edge. Its between room then sets
            // EastSideEntranceToMain to (106, 85), the hallway's last floor column.
            LocValue upHalfChance = BuildHallwayTowardCenter(exitNextArea.X + 30, WestSideEntranceToMain.Y); // distance between exit of west branch and entrance of east branch is 30 tiles

            BuildDungeonSideChambers(upHalfChance.X, areaStartingY, false);
            
            // Crystals are scattered before the center is carved, so the random pass never sees
            // the center layout, which places its own crystals by hand.
            CrystalizeDungeon(350);

            BuildCenterArea(exitNextArea.X, exitNextArea.Y);

            // Runs only after every builder, including BuildCenterArea, has added its tiles.
            for (int i = 0; i < encounterTiles.Count; i++)
            {
                dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(encounterTiles[i]), 4, 4, this);
            }


            strSpecialRoomClass = "dmRoom_FinalBossRoom";
            dmRoom_FinalBossRoom bossRoom = new dmRoom_FinalBossRoom();
            bossRoom.iRoomDepthFromEntrance = 0;
            bossRoom.iRoomID = 0;
            bossRoom.strClassNameForSaving = strSpecialRoomClass;
            bossRoom.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);
            // The boss room becomes the only entry in ListOfRooms, replacing any list set earlier,
            // so Update's room loop checks just this room.
            ListOfRooms = new List<dmDungeonRoom>(); ListOfRooms.Add(bossRoom);

            FinalizeDownStairwellCount();
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();

            // Runs after render tiles are generated; PostLoadMapCleanup runs it again on load.
            PurpleizeFloors();

        }
        /// <summary>
        /// Makes five tries per requested crystal. Each try loops until it draws a random tile that
        /// is empty floor, then rejects it if two or more of its eight neighbours are walls or
        /// blocking actors. A rejected try still uses up an attempt, so fewer crystals than asked
        /// may appear; for 350 there are 1750 tries.
        /// </summary>
        void CrystalizeDungeon( int iNumCrystals )
        {
            int iAttemptsLeft = iNumCrystals * 5;
            for ( int j=0; j<iAttemptsLeft && iNumCrystals > 0; j++ )
            {
                WorldTile crystalSpot = null;
                while ( crystalSpot == null )
                {
                    int iRandomTileID = dmUtilities.RandomInt() % iMaxTiles;
                    crystalSpot = GetTile(iRandomTileID);

                    if (crystalSpot == null || crystalSpot.iTerrain != TerrainType.TT_FLOOR || crystalSpot.IsEmpty() == false)
                        crystalSpot = null;
                }
                int iNumAdjacentWallsAndObjects = 0;
                // Casting 0 to 7 to CompassDirection visits all eight neighbours; neighbours that
                // come back null add nothing.
                for (int k = 0; k < 8; k++)
                {
                    WorldTile tileAdjacent = GetTileNeighbor( crystalSpot, (CompassDirection) k );
                    if ( tileAdjacent != null )
                    {
                        if ( tileAdjacent.IsWall() )
                            iNumAdjacentWallsAndObjects++;
                        else
                        {
                            List<dmActor> adjacentActors = tileAdjacent.ContainedObjects();
                            foreach (dmActor actor in adjacentActors)
                            {
                                // A door adds 10, so one adjacent door always fails the < 2 test
                                // below.
                                if (actor is dmDoor)
                                    iNumAdjacentWallsAndObjects += 10; // Don't want doors to be blocked. At all.
                                else if (actor.bBlockTileEntry)
                                    iNumAdjacentWallsAndObjects++;
                            }
                        }
                    }
                }

                // Example: one wall plus one blocking prop scores 2 and rejects the spot; a single
                // wall scores 1 and the crystal is placed.
                if ( iNumAdjacentWallsAndObjects < 2 )
                {
                    string crystalType;
                    
                    if (dmUtilities.RollDice("1d100") < 15) // small chance for large crystal
                        crystalType = "dungeon_crystal_large";
                    else
                        crystalType = "dungeon_crystal_small";

                    SpawnActorProp(crystalSpot, crystalType);
                    // Only a placement counts down; the loop stops when this reaches 0 or the
                    // attempts run out.
                    iNumCrystals--;
                }
            }
        }

        /// <summary>
        /// Every tile of this floor reports the same threat of 15.
        /// </summary>
        public override int DetermineThreatFromLocation( int xLoc, int yLoc )
        {
            return 15;
        }



        /// <summary>
        /// All the other bits of the dungeon have been constructed, port to port, and now
        /// it's time to build the room where most of the doors end up.
        /// </summary>
        void BuildCenterArea(int xCorner, int yCorner)
        {
            // Build black void space for central area

            for (int x = xCorner; x < xCorner + 30; x++)
            {
                // The whole 30 by 40 block is walled first, so later steps open only what they
                // mean to.
                for (int y = yCorner; y < yCorner + 40; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_WALL, false);
                }
            }

            // Walls the columns just outside the block for rows y+10 to y+15, below the rows where
            // the hallways join.
            ConvertLineToTerrain(new LocValue( xCorner - 1, yCorner + 10 ), new LocValue( xCorner - 1, yCorner + 15 ), TerrainType.TT_WALL );
            ConvertLineToTerrain(new LocValue(xCorner + 30, yCorner + 10), new LocValue(xCorner + 30, yCorner + 15), TerrainType.TT_WALL);

            // Opens the top 15 rows as the chamber the two hallways lead into.
            for (int x = xCorner; x < xCorner + 30; x++)
            {
                for (int y = yCorner; y < yCorner + 15; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }

            // A 7-wide corridor, x+12 to x+18, runs from the chamber floor down to row y+30, the
            // pit holding the up stairs.
            for (int x = xCorner + 12; x < xCorner + 19; x++)
            {
                for (int y = yCorner + 15; y < yCorner + 31; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }

            // Build upwards pointing V hallway

            int iBuilderX = xCorner, iBuilderW = 30;
            // Each row upward shifts the start by 2 and narrows by 4, giving widths 30, 26, 22,
            // 18, 14, 10, 6 over rows y to y-6. The last stripe's only floor tile is x+15, which
            // the next step walls off.
            for (int y = yCorner; y > yCorner - 7; y--)
            {
                BuildHourglassHallwayStripeHorizontal(iBuilderX, y, iBuilderW);
                iBuilderX += 2;
                iBuilderW -= 4;
            }

            // Base of V hallway has a vertical wall

            ChangeTileToArchetype(xCorner + 15, yCorner - 6, TerrainType.TT_WALL, false);

            // Build staircase at bottom of pit

            BuildUpStairway(new LocValue(xCorner + 15, yCorner + 27));

            // Small wall shafts surround the stairs leading to the final boss fight

            ConvertLineToTerrain(new LocValue(xCorner + 12, yCorner + 23), new LocValue(xCorner + 14, yCorner + 23), TerrainType.TT_WALL);
            // Row y+23 is walled either side of x+15, leaving that tile for the door below; row
            // y+24 leaves only x+14 to x+16 open.
            ConvertLineToTerrain(new LocValue(xCorner + 16, yCorner + 23), new LocValue(xCorner + 18, yCorner + 23), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner + 12, yCorner + 24), new LocValue(xCorner + 13, yCorner + 24), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 17, yCorner + 24), new LocValue(xCorner + 18, yCorner + 24), TerrainType.TT_WALL);

            BuildRegularDoor(xCorner + 15, yCorner + 23);

            SpawnActorProp(xCorner + 14, yCorner + 25, "dungeon_crystal_large");
            SpawnActorProp(xCorner + 16, yCorner + 25, "dungeon_crystal_large");

            SpawnActorProp(xCorner + 13, yCorner + 27, "dungeon_crystal_large");
            SpawnActorProp(xCorner + 17, yCorner + 27, "dungeon_crystal_large");

            SpawnActorProp(xCorner + 14, yCorner + 29, "dungeon_crystal_large");
            SpawnActorProp(xCorner + 16, yCorner + 29, "dungeon_crystal_large");

            // Runs for y = 21, 18, 15, 12, 9, lining the corridor and chamber with five pairs of
            // large crystals.
            for (int y = 21; y > 8; y-=3)
            {
                SpawnActorProp(xCorner + 13, yCorner + y, "dungeon_crystal_large");
                SpawnActorProp(xCorner + 17, yCorner + y, "dungeon_crystal_large");
            }

            // Shafts on either side of the hallway to the north show you're close

            ConvertLineToTerrain(new LocValue(xCorner + 13, yCorner + 3), new LocValue(xCorner + 17, yCorner + 3), TerrainType.TT_WALL);
            // With the line above, these four lines form a 5 by 5 wall box over x+13..x+17 and
            // y+3..y+7, whose bottom side gets the locked door.
            ConvertLineToTerrain(new LocValue(xCorner + 13, yCorner + 7), new LocValue(xCorner + 17, yCorner + 7), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 13, yCorner + 3), new LocValue(xCorner + 13, yCorner + 7), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 17, yCorner + 3), new LocValue(xCorner + 17, yCorner + 7), TerrainType.TT_WALL);

            SpawnActorProp(xCorner + 14, yCorner + 4, "dungeon_crystal_large");            
            SpawnActorProp(xCorner + 14, yCorner + 6, "dungeon_crystal_large");

            SpawnActorProp(xCorner + 16, yCorner + 4, "dungeon_crystal_large");
            SpawnActorProp(xCorner + 16, yCorner + 6, "dungeon_crystal_large");


            // 3 by 3 wall blocks; the one at (x+15, y-1) covers rows y-2 to y in the narrow part
            // of the V.
            BuildLittleWallBox(xCorner + 9, yCorner + 5);
            BuildLittleWallBox(xCorner + 21, yCorner + 5);

            BuildLittleWallBox(xCorner + 15, yCorner -1);

            // The final big final boss door

            specialDoor = BuildRegularDoor(xCorner + 15, yCorner + 7);

            specialDoor.bLocked = true;
            specialDoor.bCantBeCrushed = true;

            // One tile south of the door, on the chamber floor.
            doorAlertLocation = new LocValue(xCorner + 15, yCorner + 8);

            // A shaft entrance to the final boss room right by the northernmost entrance

            entranceToHighChamber = new LocValue(xCorner + 15, yCorner + 5);

            // The tile Update treats as the teleport trigger is (x+15, y+6), just inside the door,
            // next to this prop.
            SpawnActorProp(xCorner + 15, yCorner + 5, "fakey_portal");
        }

        /// <summary>
        /// Walls a 3 by 3 block centred on the given tile, one row line at a time.
        /// </summary>
        void BuildLittleWallBox(int xCenter, int yCenter)
        {
            for (int y = yCenter - 1; y <= yCenter + 1; y++)
            {
                ConvertLineToTerrain(new LocValue(xCenter - 1, y), new LocValue(xCenter + 1, y), TerrainType.TT_WALL);
            }
        }

        /// <summary>
        /// Opens an 18 by 18 floor, walls both sides and one end, places four large crystals around
        /// the centre and a champion at (x+9, y+9). bExitsToSouth walls the top edge and leaves the
        /// bottom to the next room's wall; false does the reverse.
        /// </summary>
        void BuildThroneRoom( int xCorner, int yCorner, bool bExitsToSouth )
        {
            for (int x = xCorner; x < xCorner + 18; x++)
            {
                for (int y = yCorner; y < yCorner + 18; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }

            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 18), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 18), TerrainType.TT_WALL);

            if (bExitsToSouth)
                ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_WALL);
            else
                ConvertLineToTerrain(new LocValue(xCorner, yCorner + 18), new LocValue(xCorner + 18, yCorner + 18), TerrainType.TT_WALL);

            SpawnActorProp(xCorner + 7, yCorner + 7, "dungeon_crystal_large");
            SpawnActorProp(xCorner + 11, yCorner + 7, "dungeon_crystal_large");

            SpawnActorProp(xCorner + 7, yCorner + 11, "dungeon_crystal_large");
            SpawnActorProp(xCorner + 11, yCorner + 11, "dungeon_crystal_large");

            WorldTile spawnLoc = GetTile(xCorner + 9, yCorner + 9);

            iBossCount++;

            // Two throne rooms per wing and two wings bring the counter to 4, the same 4 that
            // Update counts against.
            string monster = dmUtilities.GetTableEntry("purple_unique_bosses", iBossCount, null);

            dmMonster newMonster = (dmMonster)SpawnCreature(spawnLoc.Location, monster, -1);
            newMonster.PromoteToChampion(theGame, false);
            // Adding the boss here makes it one of the guardians that keep the center door locked.
            doorGuardians.Add(newMonster);

            // Two encounters flank the boss, five tiles either side of the centre.
            encounterTiles.Add(GetTile(xCorner + 4, yCorner + 9).iTileID);
            encounterTiles.Add(GetTile(xCorner + 14, yCorner + 9).iTileID);
        }

        /// <summary>
        /// Opens a 24-wide hallway with interior rows y to y+8 between wall rows y-1 and y+9. The
        /// first and last eight columns also wall rows y and y+8, so each end is 7 rows tall. A 4
        /// by 5 block at x+10..x+13, rows y+2..y+6, splits the middle into two lanes.
        /// </summary>
        LocValue BuildHallwayTowardCenter(int xCorner, int yCorner)
        {
            for (int x = xCorner; x < xCorner + 24; x++)
            {
                for (int y = yCorner - 1; y < yCorner + 9; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }

            ConvertLineToTerrain(new LocValue(xCorner, yCorner - 1), new LocValue(xCorner + 24, yCorner - 1), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner, yCorner + 9), new LocValue(xCorner + 24, yCorner + 9), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner + 7, yCorner), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner, yCorner + 8), new LocValue(xCorner + 7, yCorner + 8), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner + 16, yCorner), new LocValue(xCorner + 23, yCorner), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 16, yCorner + 8), new LocValue(xCorner + 23, yCorner + 8), TerrainType.TT_WALL);

            // A wall long piece of wall in the middle of the hallway to make it this weird kind of double-hallway

            for (int y = 2; y < 7; y++)
            {
                ConvertLineToTerrain(new LocValue(xCorner + 10, yCorner + y), new LocValue(xCorner + 13, yCorner + y), TerrainType.TT_WALL);
            }

            // Encounters!

            encounterTiles.Add(GetTile(xCorner + 12, yCorner + 2).iTileID);
            encounterTiles.Add(GetTile(xCorner + 12, yCorner + 6).iTileID);

            // Returns the first column past the hallway at the same y, where the next builder
            // starts.
            return new LocValue(xCorner + 24, yCorner);
        }

        /// <summary>
        /// Stacks one wing top to bottom, moving yAreaStart past each piece. The steps of 18, 17,
        /// 3, 11, 3 and 17, plus the 16 rows each hourglass returns, make neighbouring pieces share
        /// their edge walls. bWestSide chooses the side that gets the between room's outer doors
        /// and the entrance field that is set.
        /// </summary>
        void BuildDungeonSideChambers(int xAreaStart, int yAreaStart, bool bWestSide)
        {
            BuildThroneRoom(xAreaStart, yAreaStart, true); // true if throneroom exits to the south

            yAreaStart += 18;

            BuildHorizontalRoomPair(xAreaStart, yAreaStart);

            yAreaStart += 17;

            BuildSubHallwayHorizontal(xAreaStart, yAreaStart, true); // true if doors lead to south
            yAreaStart += 3;

            // Hourglasses start two columns left because their widest stripe is 22 wide; its floor
            // from x+1 to x+17 then lines up with the 18-wide rooms.
            yAreaStart = BuildHourglass(xAreaStart - 2, yAreaStart);

            BuildBetweenHourglassRoom(xAreaStart, yAreaStart, bWestSide);
            yAreaStart += 11;

            yAreaStart = BuildHourglass(xAreaStart - 2, yAreaStart);
            BuildSubHallwayHorizontal(xAreaStart, yAreaStart, false);

            yAreaStart += 3;

            BuildHorizontalRoomPair(xAreaStart, yAreaStart);

            yAreaStart += 17;

            BuildThroneRoom(xAreaStart, yAreaStart, false);
        }

        /// <summary>
        /// Six rows narrow by one tile per side (widths 22 to 12), three neck rows at width 10
        /// leave a 5-tile floor, then seven rows widen from 10 back to 22. The hourglass spans 16
        /// rows in all.
        /// </summary>
        int BuildHourglass(int xCorner, int yCorner)
        {
            int iBuilderW = 22;
            int xBuilder = xCorner, yBuilder = yCorner;
            for (int y = yBuilder; y < yBuilder + 6; y++)
            {
                BuildHourglassHallwayStripeHorizontal(xBuilder, y, iBuilderW);
                iBuilderW -= 2;
                xBuilder++;
            }

            yBuilder += 6;

            for (int y = yBuilder; y < yBuilder + 3; y++)
            {
                BuildHourglassHallwayStripeHorizontal(xBuilder, y, iBuilderW);
            }

            encounterTiles.Add(GetTile(xBuilder + 2, yBuilder).iTileID);

            yBuilder += 3;

            for (int y = yBuilder; y < yBuilder + 7; y++)
            {
                BuildHourglassHallwayStripeHorizontal(xBuilder, y, iBuilderW);
                iBuilderW += 2;
                xBuilder--;
            }

            // The first row after the hourglass, where the caller places the next piece.
            return yBuilder + 7;
        }

        /// <summary>
        /// Opens an 18 by 16 area split by a full wall at x+9 and a partial wall at row y+8 from
        /// x+5 to x+13. Each end gets a group of four doors, two in the dividing wall and two in
        /// the outer wall, linked so opening one alerts the other three.
        /// </summary>
        void BuildHorizontalRoomPair(int xCorner, int yCorner)
        {
            for (int x = xCorner; x < xCorner + 18; x++)
            {
                for (int y = yCorner; y < yCorner + 16; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }

            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner, yCorner + 16), new LocValue(xCorner + 18, yCorner + 16), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner + 5, yCorner + 8), new LocValue(xCorner + 13, yCorner + 8), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 16), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 9, yCorner), new LocValue(xCorner + 9, yCorner + 16), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 16), TerrainType.TT_WALL);

            List<dmDoor> Doors = new List<dmDoor>();

            BuildDoorForLinkedDoors(xCorner + 9, yCorner + 13, Doors);
            BuildDoorForLinkedDoors(xCorner + 9, yCorner + 15, Doors);

            BuildDoorForLinkedDoors(xCorner + 8, yCorner + 16, Doors);
            BuildDoorForLinkedDoors(xCorner + 10, yCorner + 16, Doors);

            LinkDoors(Doors);
            // A new list keeps the top group from being linked to the bottom group.
            Doors = new List<dmDoor>();

            BuildDoorForLinkedDoors(xCorner + 9, yCorner + 3, Doors);
            BuildDoorForLinkedDoors(xCorner + 9, yCorner + 1, Doors);

            BuildDoorForLinkedDoors(xCorner + 8, yCorner, Doors);
            BuildDoorForLinkedDoors(xCorner + 10, yCorner, Doors);

            LinkDoors(Doors);

            encounterTiles.Add(GetTile(xCorner + 4, yCorner + 4).iTileID);
            encounterTiles.Add(GetTile(xCorner + 12, yCorner + 4).iTileID);

            encounterTiles.Add(GetTile(xCorner + 4, yCorner + 12).iTileID);
            encounterTiles.Add(GetTile(xCorner + 12, yCorner + 12).iTileID);
        }

        /// <summary>
        /// Opens three rows, then walls one row back: row y+2 when the doors face south, row y
        /// otherwise. This leaves two floor rows, with doors at x+1 and x+17 in the walled row.
        /// </summary>
        void BuildSubHallwayHorizontal( int xCorner, int yCorner, bool bDoorsOnSouthSide )
        {
            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_FLOOR);
            ConvertLineToTerrain(new LocValue(xCorner, yCorner + 1), new LocValue(xCorner + 18, yCorner + 1), TerrainType.TT_FLOOR);
            ConvertLineToTerrain(new LocValue(xCorner, yCorner + 2), new LocValue(xCorner + 18, yCorner + 2), TerrainType.TT_FLOOR);
            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 3), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 3), TerrainType.TT_WALL);
            
            int iWallY = bDoorsOnSouthSide ? yCorner + 2 : yCorner;
            
            ConvertLineToTerrain(new LocValue(xCorner, iWallY), new LocValue(xCorner + 18, iWallY), TerrainType.TT_WALL);

            BuildRegularDoor(xCorner + 1, iWallY);
            BuildRegularDoor(xCorner + 17, iWallY);

            encounterTiles.Add(GetTile(xCorner + 9, yCorner + 1).iTileID);
        }

        /// <summary>
        /// Walls x to x+width, then reopens x+3 to x+width-3; with width 6 only x+3 stays open.
        /// </summary>
        void BuildHourglassHallwayStripeHorizontal(int x, int y, int width)
        {
            ConvertLineToTerrain(new LocValue(x, y), new LocValue(x + width, y), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(x + 3, y), new LocValue(x + width - 3, y), TerrainType.TT_FLOOR);
        }

        /// <summary>
        /// Opens an 18 by 10 room with two doors top, two bottom and two on one side.
        /// bDoorsOnEastSide picks the side column and which entrance field is set, one tile outside
        /// that wall at row y+1. The side doors at y+3 and y+7 fall inside the 7-row ends of the
        /// hallway built from that entrance.
        /// </summary>
        void BuildBetweenHourglassRoom( int xCorner, int yCorner, bool bDoorsOnEastSide )
        {
            for (int x = xCorner; x < xCorner + 18; x++)
            {
                for (int y = yCorner; y < yCorner + 10; y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }

            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner + 18, yCorner), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner, yCorner + 10), new LocValue(xCorner + 18, yCorner + 10), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner, yCorner), new LocValue(xCorner, yCorner + 10), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 18, yCorner), new LocValue(xCorner + 18, yCorner + 10), TerrainType.TT_WALL);

            int iXIdent = bDoorsOnEastSide ? xCorner + 18 : xCorner;

            if (bDoorsOnEastSide)
                WestSideEntranceToMain = new LocValue(iXIdent + 1,yCorner + 1);
            else
                EastSideEntranceToMain = new LocValue(iXIdent - 1,yCorner + 1);

            // Portal doors

            BuildRegularDoor(iXIdent, yCorner + 3);
            BuildRegularDoor(iXIdent, yCorner + 7);

            BuildRegularDoor(xCorner + 6, yCorner);
            BuildRegularDoor(xCorner + 12, yCorner);
            BuildRegularDoor(xCorner + 6, yCorner + 10);
            BuildRegularDoor(xCorner + 12, yCorner + 10);

            // Side walls where inner portals are

            ConvertLineToTerrain(new LocValue(xCorner + 3, yCorner + 3), new LocValue(xCorner + 3, yCorner + 7), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 15, yCorner + 3), new LocValue(xCorner + 15, yCorner + 7), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner + 5, yCorner), new LocValue(xCorner + 5, yCorner + 3), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 5, yCorner + 7), new LocValue(xCorner + 5, yCorner + 10), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner + 13, yCorner), new LocValue(xCorner + 13, yCorner + 3), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 13, yCorner + 7), new LocValue(xCorner + 13, yCorner + 10), TerrainType.TT_WALL);

            // Foreshadowy wall pieces

            ConvertLineToTerrain(new LocValue(xCorner + 5, yCorner + 3), new LocValue(xCorner + 7, yCorner + 3), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 11, yCorner + 3), new LocValue(xCorner + 13, yCorner + 3), TerrainType.TT_WALL);

            ConvertLineToTerrain(new LocValue(xCorner + 5, yCorner + 7), new LocValue(xCorner + 7, yCorner + 7), TerrainType.TT_WALL);
            ConvertLineToTerrain(new LocValue(xCorner + 11, yCorner + 7), new LocValue(xCorner + 13, yCorner + 7), TerrainType.TT_WALL);

            encounterTiles.Add(GetTile(xCorner + 3, yCorner + 6).iTileID);
            encounterTiles.Add(GetTile(xCorner + 6, yCorner + 6).iTileID);
            encounterTiles.Add(GetTile(xCorner + 9, yCorner + 6).iTileID);
            encounterTiles.Add(GetTile(xCorner + 12, yCorner + 6).iTileID);
        }

        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            // Order: guardian count, each guardian id, door id, alert X, alert Y, then base data.
            // ReadFromBinaryFile must read in exactly this order.
            w.Write(doorGuardians.Count);

            for (int i = 0; i < doorGuardians.Count; i++)
                w.Write(doorGuardians[i].m_id);

            w.Write(specialDoor.m_id);

            w.Write(doorAlertLocation.X);
            w.Write(doorAlertLocation.Y);

            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            int iNumGuardians = r.ReadInt32();
            id_doorGuardians = new List<int>();

            for (int i = 0; i < iNumGuardians; i++)
                id_doorGuardians.Add(r.ReadInt32());

            id_specialDoor = r.ReadInt32();


            // C# evaluates arguments left to right, so X is read before Y, matching the write
            // order.
            doorAlertLocation = new LocValue(r.ReadInt32(), r.ReadInt32());


            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
        }

        /// <summary>
        /// Rebuilds the guardian list from saved ids only if it is missing or shorter than the
        /// saved list, and resolves the door. After base cleanup it sets the wandering flag again
        /// and rolls the floor variants again.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            if ((doorGuardians == null) || doorGuardians.Count < id_doorGuardians.Count)
            {
                doorGuardians = new List<dmMonster>();

                for (int i = 0; i < id_doorGuardians.Count; i++)
                    doorGuardians.Add((dmMonster)dmUtilities.GetGameActorByID(id_doorGuardians[i]));
            }

            specialDoor = (dmDoor)dmUtilities.GetGameActorByID(id_specialDoor);

            base.PostLoadMapCleanup(theGame);

            this.bHasWanderingMonsters = true;

            PurpleizeFloors();
        }

        /// <summary>
        /// Clears floor mirroring on every tile. Tiles of floor style 3 roll 0 to 3: 1 to 3 pick
        /// one of three 64-pixel source rectangles at x 192, 256 or 320 in the same row, and 0
        /// leaves the current one. Because this runs on each load, variants can differ between
        /// sessions.
        /// </summary>
        public void PurpleizeFloors()
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile thisTile = GetTile(i);

                thisTile.bMirrorFloorTile = false;

                if (thisTile.basicFloorStyle == 3)
                {
                    switch ((dmUtilities.RandomInt() % 4))
                    {
                        case 1:
                            thisTile.rectOokFloor = new Microsoft.Xna.Framework.Rectangle(192, 448, 64, 64);
                            break;
                        case 2:
                            thisTile.rectOokFloor = new Microsoft.Xna.Framework.Rectangle(256, 448, 64, 64);
                            break;
                        case 3:
                            thisTile.rectOokFloor = new Microsoft.Xna.Framework.Rectangle(320, 448, 64, 64);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each door every other door in the list as an alert target; n doors make n(n-1)
        /// entries, so a group of four makes 12.
        /// </summary>
        void LinkDoors(List<dmDoor> doors)
        {
            for (int i = 0; i < doors.Count; i++)
            {
                for (int j = 0; j < doors.Count; j++)
                {
                    if (doors[i] != doors[j])
                    {
                        doors[i].actorsToAlertWhenIAmOpened.Add(doors[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the tile to floor first so the door never sits in wall, spawns the dungeon data's
        /// door archetype, then sets its Location and registers it on the tile. The returned door
        /// lets BuildCenterArea lock the special door.
        /// </summary>
        dmDoor BuildRegularDoor( int xLoc, int yLoc )
        {
            ChangeTileToArchetype( xLoc, yLoc, TerrainType.TT_FLOOR, false ); // we'll bless your doors with a solid floor

            dmDoor instance = (dmDoor)theGame.SpawnActorFromArchetype(dunData.doorType);
            instance.Location = new LocValue(xLoc, yLoc);
            AddObjectToTile(instance, xLoc, yLoc);

            return instance;
        }

        /// <summary>
        /// Same steps as BuildRegularDoor, but collects the door for LinkDoors instead of returning
        /// it.
        /// </summary>
        void BuildDoorForLinkedDoors( int xLoc, int yLoc, List<dmDoor> doorList)
        {
            ChangeTileToArchetype( xLoc, yLoc, TerrainType.TT_FLOOR, false );
            dmDoor instance = (dmDoor)theGame.SpawnActorFromArchetype(dunData.doorType);
            instance.Location = new LocValue(xLoc, yLoc);
            AddObjectToTile(instance, xLoc, yLoc);
            doorList.Add(instance);
        }


        public override void EndOfHeroTurnUpdate()
        {
            // if the door is locked and we've been treated to dialogue as to why and how to open it, zero out the talk bool

            if (specialDoor.bLocked)
                bHasTalkedAboutDoorThisFrame = false;
            int oldNum = doorGuardians.Count;
            // Removing flagged guardians here shrinks the count Update checks; any change writes
            // an empty line to the log.
            doorGuardians.RemoveAll(delegate(dmMonster m) { return m.bRemove; });

            if (oldNum != doorGuardians.Count)
                theGame.AddStringToLog("");

            base.EndOfHeroTurnUpdate();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, dmGame theGame)
        {
            if ( bHasTalkedAboutDoorThisFrame == false && theGame.dungeonMans.Location == doorAlertLocation)
            {
                bHasTalkedAboutDoorThisFrame = true;

                dmDialogBox dbox = new dmDialogBox();
                dbox.instigatorSprites.Add(theGame.theRenderer.GetSpriteByName("dungeon_door_purple"));

                int iNumGuardians = doorGuardians.Count;

                // Example: with 3 guardians alive, iDifference is 1, so the text asks for 3 more
                // and adds the shortcut line ending in 1. With none alive it is 4 and the door
                // unlocks.
                int iDifference = 4 - iNumGuardians;

                if (iDifference == 4)
                {
                    dbox.strDialogText = "The big purple door has mysteriously unlocked!";
                    specialDoor.bLocked = false;
                }
                else
                {
                    dbox.strDialogText = "The big purple door!\n\nAs soon as I approach, I hear a sound like rolling thunder - then a deep voice speaking an eldritch language.\n\nAt the same time, I'm drawn backward until I stand in the middle of the chamber.\n\nIt seems like I'm going to have to take care of " + iNumGuardians + " more of the Vessel's minions before I can try again.";
                    if (iDifference != 0)
                        dbox.strDialogText += "\n\nAs I take care of minions, maybe I'll be able to open shortcuts... they've been following me, but don't know the Cube's inherent color-shifting ability.  But they seem capable of moving between tiles verrrrry quickly... " + iDifference + "";
                    else if (iNumGuardians == 0)
                        dbox.strDialogText += "\n\nJK, looks like I'm finished! Now I should be able to break through to the next part.";
                }

                dbox.iNumResponses = 1;
                dbox.dialogResponses[0] = "Leave me in peace!";

                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;

                theGame.SpawnDialog(dbox);
            }
            else if (theGame.dungeonMans.Location == new LocValue(doorAlertLocation.X, doorAlertLocation.Y - 2)) // recently teleletransported
            {
                // Relocate back to the center

                theGame.MoveActorToTile(theGame.dungeonMans, 155, 160, false);
                // The trigger tile is two rows north of the alert tile, past the locked door.
                // Moving the hero to the fixed tile (155, 160) also takes it off the trigger, so
                // this branch runs once per arrival.
                theGame.dungeonMans.smoothMovement.vCurrentPosition = new Microsoft.Xna.Framework.Vector2(155, 160);
                // Current and destination match, so smooth movement does not glide the sprite from
                // the old tile.
                theGame.dungeonMans.smoothMovement.vDestinationPosition = theGame.dungeonMans.smoothMovement.vCurrentPosition;
                theGame.dungeonMans.Location = new LocValue(155, 160);

                theGame.theRenderer.TelebamfCameraToPoint(new LocValue(155, 160));

                dmEmitter newEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
                newEmitter.Location = theGame.dungeonMans.Location;

                theGame.dungeonMans.iCurrentAP = 0;

                dmAudio.PlayFX("ui_reveal");

                // Each room, here only the boss room, gets to react to the hero's new position.
                if (ListOfRooms != null)
                {
                    foreach (dmDungeonRoom room in ListOfRooms)
                    {
                        room.CheckSpecialConditionsBasedOnHeroPosition(this, theGame.dungeonMans);
                    }
                }
            }

            base.Update(gameTime, theGame);
        }

        /// <summary>
        /// Stores the death floor and location id on the hero's gazetteer record, marks the
        /// location unavenged, sets the epitaph, and adds the hero's name to the defeated list,
        /// creating the list on the first death.
        /// </summary>
        public override void HandleDeadHero(dmHero victim, dmActor killer)
        {
            RecordOfPlayerCharacter hero = dmGazetteer.GetRecordOfPlayerCharacter(victim.Name);
            hero.iDeathLocation_Floor = floorNum;
            hero.iDeathLocation_GDE_ID = myGDE.id;

            myGDE.status = LocationStatus.unavenged;

            theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);

            if (myGDE.strDefeatedDungeonmens == null)
                myGDE.strDefeatedDungeonmens = new List<string>();

            myGDE.strDefeatedDungeonmens.Add(victim.Name);
        }

        public override string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
        {
            // Built from the player name, the hero's level and its class name.
            return "Here lies " + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName;
        }
    }
}
