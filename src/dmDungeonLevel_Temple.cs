/*
 * Builds and runs a temple dungeon level with a fixed plan on a 100 by 100 grid. On floor 1,
 * GenerateWorld carves eight fixed chambers joined by randomly styled core hallways. It then grows
 * the rest of the map from expansion seeds in two passes, the outer ring first and the interior
 * second, before placing doors, chests, traps, stairs and champion monsters. The champion in
 * chamber 7 becomes the door warden, and Update unlocks the two sealed doors above the entrance
 * chamber once that warden is dead. Other floors get a single boss arena room instead. Saving
 * writes the door and warden IDs ahead of the base data, and PostLoadMapCleanup must run after
 * ReadFromBinaryFile to turn those IDs back into actors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using System.Xml.Serialization;

namespace DungeonMans
{
    public class dmDungeonLevel_Temple : dmDungeonLevel_Structured
    {

        /// <summary>
        /// The two sealed doors spawned in the entrance chamber's north wall on floor 1; they stay
        /// null on the boss floor.
        /// </summary>
        List<dmDoor> lockedDoors;
        /// <summary>
        /// Door IDs read from a save, held until PostLoadMapCleanup resolves them; left null when
        /// the save recorded zero doors.
        /// </summary>
        List<int> id_lockedDoors;

        /// <summary>
        /// Champion whose death unlocks lockedDoors; set back to null once Update has handled the
        /// death, so the unlock runs only once.
        /// </summary>
        dmMonster doorWarden;
        /// <summary>
        /// Warden ID read from a save, where -1 means there is no living warden to restore.
        /// </summary>
        int id_doorWarden;

        /// <summary>
        /// Sets the fixed 100 by 100 size and the expansion caps that GenerateWorld's growth loops
        /// read, then creates the empty room, hall, seed and treasure lists that generation fills.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            iRoomCount = 1;

            iWorldSizeX = 100;
            iWorldSizeY = 100;

            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);

            ListOfRooms = new List<dmDungeonRoom>();
            ListOfHalls = new List<dmDungeonHall>();
            SeedTiles = new List<WorldTile>();
            TreasureTiles = new List<WorldTile>();

            // GenerateWorld stops each growth pass after 1000 successful or 10000 failed
            // TryExpanding calls, whichever comes first.
            MAX_FLOOR_SECTIONS = 1000;
            MAX_FAILED_EXPANSIONS = 10000;

            bHasWanderingMonsters = true;

            if (dunData != null)
            {
                unlitColor = dunData.unlitColor;
                dungeonBGColor = dunData.bgColor;
            }

            // Only the returned entry is kept; the level number written through ref is not used.
            int level = 0;
            // myGDE supplies the base threat in DetermineThreatFromLocation, which falls back to 1
            // when this is null.
            myGDE = dmGazetteer.GetGDEForDungeon(levelName, ref level);
            listOfCreaturesDuringSpawning = new List<dmCreature>();
        }

        /// <summary>
        /// Writes the door count and each door ID, then the warden ID or -1, then the base level
        /// data; ReadFromBinaryFile must read in exactly this order.
        /// </summary>
        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {

            if (lockedDoors == null || lockedDoors.Count == 0)
            {
                w.Write(0);
            }
            else
            {
                w.Write(lockedDoors.Count);
                foreach (dmDoor d in lockedDoors)
                {
                    w.Write(d.m_id);
                }
            }

            // A dead warden is saved as -1, so a reloaded level never repeats the unlock and
            // dialog, which already ran while the warden was being cleared.
            if (doorWarden == null || doorWarden.bDead == true)
            {
                w.Write(-1);
            }
            else
            {
                w.Write(doorWarden.m_id);
            }

            base.WriteToBinaryFile(ref w);
        }

        /// <summary>
        /// Mirrors WriteToBinaryFile: a count, that many door IDs, the warden ID, then the base
        /// data. Only IDs are kept here because the actors exist only after the base map loads.
        /// </summary>
        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            int count = r.ReadInt32();

            if (count > 0)
            {
                id_lockedDoors = new List<int>();
                for (int jj = 0; jj < count; jj++)
                {
                    id_lockedDoors.Add(r.ReadInt32());
                }
            }

            id_doorWarden = r.ReadInt32();

            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);

        }

        /// <summary>
        /// Turns the saved IDs into actor references by looking each one up, which is why it has to
        /// follow the base load that recreates the actors.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            if (id_lockedDoors != null)
            {
                lockedDoors = new List<dmDoor>();
                foreach (int id in id_lockedDoors)
                {
                    lockedDoors.Add((dmDoor)dmUtilities.GetGameActorByID(id));
                }
            }

            if (id_doorWarden > -1)
            {
                doorWarden = (dmMonster)dmUtilities.GetGameActorByID(id_doorWarden);
            }

            bHasWanderingMonsters = true;
            base.PostLoadMapCleanup(theGame);
        }


        #region UPDATE

        /// <summary>
        /// Polls the warden every frame; on its death it unlocks each sealed door, makes them
        /// tossable, crushable and damageable, shows a one-response dialog from the warden, and
        /// clears doorWarden.
        /// </summary>
        public override void Update(GameTime gameTime, dmGame theGame)
        {
            if (doorWarden != null)
            {
                if (doorWarden.bDead == true)
                {
                    foreach (dmDoor d in lockedDoors)
                    {
                        d.bLocked = false;
                        d.bCanNeverBeTossed = false;
                        d.bCantBeCrushed = false;
                        d.bCanTakeDamage = true;
                    }

                    dmDialogBox dBox = new dmDialogBox();
                    dBox.dialogInstigator = doorWarden;
                    dBox.strDialogText = "";
                    dBox.iNumResponses = 1;
                    dBox.dialogResponses[0] = "";
                    theGame.SpawnDialog(dBox);
                    // Clearing the reference stops later frames from running the unlock and dialog
                    // again.
                    doorWarden = null;
                }
            }
            base.Update(gameTime, theGame);
        }

        #endregion


        /// <summary>
        /// Builds the non-first floors as one boss arena room with ID 0 over the whole world, with
        /// its arena doors locked, then runs the same finishing steps as the floor 1 path.
        /// </summary>
        void CreateTempleBossFloor()
        {
            dmRoom_TempleBossArena room = new dmRoom_TempleBossArena();
            room.iRoomDepthFromEntrance = 0;
            room.iRoomID = 0;
            room.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);
            room.strClassNameForSaving = "dmRoom_TempleBossArena";
            room.bArenaDoorsLocked = true;
            ListOfRooms.Add(room);

            iRoomCount = 1;
            // GetStartLocation hands out this fixed point on every floor other than 1, so it has
            // to be set here.
            startLocation = new LocValue(50, 50);

            FinalizeDownStairwellCount();
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
        }

        /// <summary>
        /// Returns the first room that is a boss arena, or null when none exists, as on floor 1.
        /// </summary>
        public dmRoom_TempleBossArena GetBossRoom()
        {
            foreach (dmDungeonRoom room in ListOfRooms)
            {
                if (room is dmRoom_TempleBossArena)
                {
                    return (dmRoom_TempleBossArena)room;
                }
            }

            return null;
        }


        /// <summary>
        /// Floor 1 layout: the entrance chamber (ID 0) sits at the bottom middle, three chambers
        /// line each side, and chamber 7 sits at the top middle. Core hallways join the bottom and
        /// top rows, and the edges of those halls seed the later growth.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[18]);

            // Every floor except 1 becomes the boss arena, and generation ends there.
            if (_floorNum != 1)
            {
                CreateTempleBossFloor();
                return;
            }

            // The rectangle spans x 44 to 55 and y 74 to 89 inclusive, so the interior floor runs
            // x 45 to 54 and y 75 to 88; walls at x 48 and x 51 on row 88 flank the up stairways
            // built later at x 49 and 50.
            dmDungeonRoom dr = BuildLargeTempleChamber(new Rectangle(44, 74, 11, 15), 0);
            dr.iRoomID = 0;
            dmDungeonRoom entranceRoom = dr;
            ChangeTileToArchetype(48, 88, TerrainType.TT_WALL, false);
            ChangeTileToArchetype(51, 88, TerrainType.TT_WALL, false);


            dr = BuildLargeTempleChamber(new Rectangle(11, 74, 12, 15), 0);
            dr.iRoomID = 1;
            dr = BuildLargeTempleChamber(new Rectangle(76, 74, 12, 15), 0);
            dr.iRoomID = 2;
            dr = BuildLargeTempleChamber(new Rectangle(11, 38, 12, 15), 0);
            dr.iRoomID = 3;
            dr = BuildLargeTempleChamber(new Rectangle(76, 38, 12, 15), 0);
            dr.iRoomID = 4;
            dr = BuildLargeTempleChamber(new Rectangle(11, 2, 12, 15), 0);
            dr.iRoomID = 5;
            dr = BuildLargeTempleChamber(new Rectangle(76, 2, 12, 15), 0);
            dr.iRoomID = 6;
            dr = BuildLargeTempleChamber(new Rectangle(44, 2, 11, 15), 0);
            dr.iRoomID = 7;

            // Horizontal halls link the side chambers to the middle ones along the bottom (y 78)
            // and top (y 7) rows; vertical halls link the side columns between y 17 and y 75.
            GenerateHorizontalCoreHallway(new Rectangle(23, 78, 22, 6), 0);
            GenerateHorizontalCoreHallway(new Rectangle(55, 78, 22, 6), 0);
            GenerateHorizontalCoreHallway(new Rectangle(23, 7, 22, 6), 0);
            GenerateHorizontalCoreHallway(new Rectangle(55, 7, 22, 6), 0);

            GenerateVerticalCoreHallway(new Rectangle(14, 53, 6, 22), 0);
            GenerateVerticalCoreHallway(new Rectangle(79, 53, 6, 22), 0);
            GenerateVerticalCoreHallway(new Rectangle(14, 17, 6, 22), 0);
            GenerateVerticalCoreHallway(new Rectangle(79, 17, 6, 22), 0);

            // Blocks the whole centre, x 24 to 75 and y 18 to 73, so the first growth pass fills
            // only the ring around it.
            for (int xx = 24; xx < 76; xx++)
            {
                for (int yy = 18; yy < 74; yy++)
                {
                    GetTile(xx, yy).bPreventDungeonExpansion = true;
                }
            }

            int numSeedsPassed = 0;
            int numSeedsFailed = 0;

            // Grows floor sections from SeedTiles until 1000 successes, 10000 failures, or no
            // seeds remain.
            while (numSeedsPassed < MAX_FLOOR_SECTIONS && numSeedsFailed < MAX_FAILED_EXPANSIONS
                && SeedTiles.Count > 0)
            {
                bool bResult = TryExpanding(false);
                if (bResult == true)
                {
                    numSeedsPassed++;
                }
                else
                {
                    numSeedsFailed++;
                }
            }

            lockedDoors = new List<dmDoor>();

            // The two sealed doors sit in the entrance chamber's top wall at y 74, and each wall
            // tile is set to floor before its door prop is spawned.
            ChangeTileToArchetype(49, 74, TerrainType.TT_FLOOR, false);
            lockedDoors.Add((dmDoor)SpawnActorProp(49, 74, "temple_sealed_door"));
            ChangeTileToArchetype(50, 74, TerrainType.TT_FLOOR, false);
            lockedDoors.Add((dmDoor)SpawnActorProp(50, 74, "temple_sealed_door"));

            // Carves a spike-trap corridor north from the sealed doors. Rows 59 to 70 cover x 47
            // to 52, with the outer columns as walls and the four inner columns as trapped floor,
            // while rows 71 to 73 keep only columns 49 and 50. Each trap starts in a random state.
            for (int xx = 47; xx <= 52; xx++)
            {
                for (int yy = 59; yy < 74; yy++)
                {
                    if (yy <= 70 || (xx > 48 && xx < 51))
                    {
                        if (xx == 47 || xx == 52)
                        {
                            ChangeTileToArchetype(xx, yy, TerrainType.TT_WALL, true);
                            WorldTile t = GetTile(xx, yy);
                            t.iOwningRoom = 0;
                            // These corridor side walls become seeds owned by room 0, so the
                            // second pass grows the interior outward from the corridor.
                            SeedTiles.Add(t);
                        }
                        else
                        {
                            ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, true);
                            dmOscillatingTrap trp = (dmOscillatingTrap)SpawnActorProp(xx, yy, "trap_oscillating_spike");
                            trp.ForceTrapState((dmUtilities.RandomDouble() < 0.5), 2);
                        }
                    }
                }
            }

            // Reopens x 27 to 72 and y 21 to 70 for growth; the three-tile band between this box
            // and the earlier blocked box stays blocked.
            for (int xx = 27; xx < 73; xx++)
            {
                for (int yy = 21; yy < 71; yy++)
                {
                    GetTile(xx, yy).bPreventDungeonExpansion = false;
                }
            }

            numSeedsPassed = 0;
            numSeedsFailed = 0;

            while (numSeedsPassed < MAX_FLOOR_SECTIONS && numSeedsFailed < MAX_FAILED_EXPANSIONS
                && SeedTiles.Count > 0)
            {
                bool bResult = TryExpanding(false);
                if (bResult == true)
                {
                    numSeedsPassed++;
                }
                else
                {
                    numSeedsFailed++;
                }
            }

            // Walks in random directions from (50, 27) until it reaches floor, and that tile gets
            // the down stairway.
            WorldTile chestTile = GetTile(50, 27);
            while (chestTile.iTerrain != TerrainType.TT_FLOOR)
            {
                // 1d8-1 rolls 0 to 7, which is cast straight to a direction; the walk has no step
                // limit and ends only on a floor tile.
                chestTile = GetTileNeighbor(chestTile, (CompassDirection)dmUtilities.RollDice("1d8-1"));
            }

            int xLoc = chestTile.Location.X;
            int yLoc = chestTile.Location.Y;
            // Covers the 7 by 7 square centred on the stair tile: actors on its outer ring are
            // removed, and the inner 5 by 5 becomes floor, leaving the stairway an open area. For
            // a stair tile at (50, 30), x 47 to 53 and y 27 to 33 are visited, and x 48 to 52 and
            // y 28 to 32 are floored.
            for (int xx = xLoc - 3; xx <= xLoc + 3; xx++)
            {
                for (int yy = yLoc - 3; yy <= yLoc + 3; yy++)
                {
                    if (xx == xLoc - 3 || xx == xLoc + 3 || yy == yLoc - 3 || yy == yLoc + 3)
                    {
                        foreach (dmActor a in GetTile(xx, yy).ContainedObjects())
                        {
                            a.RemoveMeFromGame(theGame);
                        }
                    }
                    else
                    {
                        ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, false);
                    }
                }
            }

            BuildDownStairway(chestTile.Location);
            BuildUpStairway(new LocValue(49, 88));
            BuildUpStairway(new LocValue(50, 88));
            

            // Dead ends are gathered before hallway tiles are turned into floor below.
            List<int> deadends = GetDeadEndHallways();

            // Closes off generation: leftover seed and base tiles become walls, and hallway tiles
            // become plain floor.
            for (int i = 0; i < iMaxTiles; i++)
            {
                if (worldTileData[i].iTerrain == TerrainType.TT_DUNGEON_EXPANSION_SEED ||
                    worldTileData[i].iTerrain == TerrainType.TT_DUNGEON_BASE)
                {
                    ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
                }
                else if (worldTileData[i].iTerrain == TerrainType.TT_HALLWAY)
                {
                    ChangeTileToArchetype(i, TerrainType.TT_FLOOR, true);
                }
            }

            List<WorldTile> wallTiles = FindWallTilesThatCouldConnectTwoRooms(true);

            // Tries to place 40 doors, with at most 10000 random picks from the wall tiles that
            // could join two rooms.
            int iDesiredDoorCount = 40;
            int iDoorResult = 0;

            int iSafetyLimit = 10000;
            List<dmDoor> listOfDoors = new List<dmDoor>();

            while (iDoorResult < iDesiredDoorCount && iSafetyLimit > 0)
            {
                iSafetyLimit--;
                WorldTile test = wallTiles[dmUtilities.RandomInt() % wallTiles.Count];
                int r1, r2;
                // r1 and r2 are the two rooms the candidate wall touches, and they are compared
                // with the rooms each nearby door joins.
                IsTileNeighboredByMoreThanOneRoom(test, true, true, out r1, out r2);

                // A candidate is rejected when any door within range 4 is at most one tile away,
                // or when such a door already joins the same pair of rooms in either order.
                bool bFairDistance = true;
                List<dmActor> doorsInRange = dmUtilities.GetAllActorsOfTypeInAndRange(test.Location, 4, typeof(dmDoor), false, this);
                foreach (dmDoor d in doorsInRange)
                {
                    if (d.Location.FlatTileDistanceFrom(test.Location) <= 1)
                    {
                        bFairDistance = false;
                    }
                    int ra1, ra2;
                    IsTileNeighboredByMoreThanOneRoom(GetTile(d.Location), false, false, out ra1, out ra2);
                    if ((ra1 == r1 && ra2 == r2) || (ra1 == r2 && ra2 == r1))
                    {
                        bFairDistance = false;
                    }
                }

                if (bFairDistance == true)
                {
                    foreach (dmDoor d in listOfDoors)
                    {
                        if (d.Location.FlatTileDistanceFrom(test.Location) <= 1)
                        {
                            System.Diagnostics.Debugger.Break();
                        }
                    }
                    iDoorResult++;
                    listOfDoors.Add(CreateDoorAtLocation(test, theGame));
                    // Only an accepted tile leaves the candidate list; rejected tiles can be
                    // picked again on a later try.
                    wallTiles.Remove(test);
                }
            }

            // Each dead end is checked again after the doors are placed, and only tiles with
            // exactly one open neighbour get a treasure chest.
            if (deadends != null)
            {
                foreach (int i in deadends)
                {
                    if (NumAdjacentOpenTiles(GetTile(i)) == 1)
                    {
                        CreateTreasureChestAtLocation(GetTile(i).Location, null, null);
                    }
                }
            }


            // Places up to 20 flame pillar traps, with at most 2000 random tile picks.
            int trapNum = 20;
            int trapResult = 0;
            int iSafetyAmount = 0;

            while(trapResult < trapNum && iSafetyAmount < 2000)
            {
                iSafetyAmount++;
                WorldTile test = GetTile(dmUtilities.RandomInt() % this.worldTileData.Length);
                if (test == null || test.bClipped)
                {
                    continue;
                }
                // Despite its name, bFailResult stays true only while every neighbour checked so
                // far is present, unclipped, not a wall and empty, and true means the tile passes.
                bool bFailResult = true;
                CompassDirection c;
                // Checks directions from CD_N up to but not including CD_C, and stops at the first
                // neighbour that fails.
                for (c = CompassDirection.CD_N; c < CompassDirection.CD_C && bFailResult != false; c = (CompassDirection)(c+1))
                {
                    WorldTile testNeighbor = GetTileNeighbor(test, c);
                    if (testNeighbor == null || testNeighbor.bClipped || testNeighbor.IsWall() || !testNeighbor.IsEmpty())
                    {
                        bFailResult = false;
                    }
                }

                if (bFailResult == true)
                {
                    ChangeTileToArchetype(ref test, TerrainType.TT_FLOOR, false);
                    dmRotatingThrowTrap rThro = (dmRotatingThrowTrap)SpawnActorProp(test.Location.X, test.Location.Y, "trap_rotating_flame_pillar");
                    // The start rotation is (RandomInt() % 4) * 2, which gives 0, 2, 4 or 6 as the
                    // direction value.
                    rThro.SetTrapStartingRotation((dmUtilities.RandomDouble() > 0.5), 1, (CompassDirection)(dmUtilities.RandomInt() % 4 * 2));
                    trapResult++;
                }
            }

            // Room depths are measured from the entrance chamber once all doors exist.
            DetermineRoomDepth(ref entranceRoom);

            // Indices 1 to 7 are expected to be chambers 1 to 7 built above. Each gets a promoted
            // champion from the generic_humanoid_boss table at its centre, plus four encounters.
            for (int ii = 1; ii <= 7; ii++)
            {
                dmDungeonRoom room = ListOfRooms[ii];

                dmCreature c;
                String monName = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel, null);
                c = SpawnCreature(room.roomCenter, monName, -1);
                c.PromoteToChampion(theGame, true, theGame.dungeonMans.iLevel);

                AddObjectToTile(c, room.roomCenter.X, room.roomCenter.Y);
                // The warden is chosen by room ID 7, the top middle chamber, not by list index.
                if (room.iRoomID == 7)
                {
                    doorWarden = (dmMonster)c;
                    doorWarden.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_temple_portal_guardian"));
                    doorWarden.GenerateAndAssignName();
                    doorWarden.Name = "ܺ ϳ ͷ ɉ " + doorWarden.Name;
                }
                dmUtilities.PlaceEncounterInThisRoom(room, this);
                dmUtilities.PlaceEncounterInThisRoom(room, this);
                dmUtilities.PlaceEncounterInThisRoom(room, this);
                dmUtilities.PlaceEncounterInThisRoom(room, this);
            }

            // Every room, the entrance included, then gets one more encounter and a 50% chance of
            // another.
            foreach (dmDungeonRoom room in ListOfRooms)
            {
                dmUtilities.PlaceEncounterInThisRoom(room, this);
                if (dmUtilities.RollDice("1d100") <= 50)
                {
                    dmUtilities.PlaceEncounterInThisRoom(room, this);
                }
            }

            FinalizeDownStairwellCount();

            ApplyWallAndFloorVariants();

            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
        }

        /// <summary>
        /// The loops include Right and Bottom, so the area is one tile wider and taller than the
        /// rectangle's size. For (44, 74, 11, 15) that means x 44 to 55 and y 74 to 89. Every tile
        /// in it is blocked from expansion. Only the interior becomes floor and is recorded as a
        /// room tile index x + y * WorldSizeX, and the border tiles keep their terrain.
        /// </summary>
        dmDungeonRoom BuildLargeTempleChamber(Rectangle rectIncludingWalls, int iDepthFromEntrance)
        {
            dmDungeonRoom dr = new dmDungeonRoom();
            for (int xx = rectIncludingWalls.X; xx <= rectIncludingWalls.Right; xx++)
            {
                for (int yy = rectIncludingWalls.Y; yy <= rectIncludingWalls.Bottom; yy++)
                {
                    WorldTile t = GetTile(xx, yy);
                    t.bPreventDungeonExpansion = true;
                    if (xx != rectIncludingWalls.X && xx != rectIncludingWalls.Right
                        && yy != rectIncludingWalls.Y && yy != rectIncludingWalls.Bottom)
                    {
                        ChangeTileToArchetype(xx, yy, TerrainType.TT_FLOOR, true);
                        dr.tilesInRoom.Add(xx + yy * WorldSizeX);
                    }
                }
            }
            ListOfRooms.Add(dr);
            dr.iRoomDepthFromEntrance = iDepthFromEntrance;
            // The centre uses the rectangle's own size, so (44, 74, 11, 15) gives (49, 81), which
            // is where a chamber's champion spawns.
            dr.roomCenter = new LocValue(rectIncludingWalls.Center.X, rectIncludingWalls.Center.Y);
            return dr;
        }

        /// <summary>
        /// Adds 2 to the base threat strictly inside x 28 to 72 and y 22 to 70, the interior grown
        /// in the second pass. With a base threat of 5, (50, 40) gives 7 and (10, 10) gives 5. It
        /// also stores the result in iActualThreat.
        /// </summary>
        public override int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            if (myGDE == null)
            {
                return 1;
            }
            int newThreat = myGDE.baseThreat;
            
            if ((xLoc > 27 && xLoc < 73 && yLoc > 21 && yLoc < 71))
            {
                newThreat = newThreat + 2;
            }
            
            iActualThreat = newThreat;
            return newThreat;
        }

        /// <summary>
        /// Forces the tile to floor before the base builder runs, whatever terrain it had before.
        /// </summary>
        protected override int BuildUpStairway(LocValue location)
        {
            ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR, false);

            return base.BuildUpStairway(location);
        }

        /// <summary>
        /// Forces the tile to floor first as well, since the chosen location comes from a random
        /// walk.
        /// </summary>
        protected override dmGateway BuildDownStairway(LocValue location)
        {
            ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR, false);

            return base.BuildDownStairway(location);
        }


        /// <summary>
        /// Rolls one of four layouts for the hall's interior, then marks every non-floor tile on
        /// the top and bottom edges as an expansion seed, so growth can branch off the hall.
        /// </summary>
        private void GenerateHorizontalCoreHallway(Rectangle coreRect, int iRoomNum)
        {
            int layout = dmUtilities.RandomInt() % 4;

            switch (layout)
            {
                case 0:
                    HorizontalHallway1(coreRect, iRoomNum);
                    break;
                case 1:
                    HorizontalHallway2(coreRect, iRoomNum);
                    break;
                case 2:
                    HorizontalHallway3(coreRect, iRoomNum);
                    break;
                case 3:
                    HorizontalHallway4(coreRect, iRoomNum);
                    break;
            }

            ConvertHorizontalCoreHallwayNSEdgesIntoExpansionTiles(coreRect, iRoomNum);
        }

        /// <summary>
        /// All four cases call VerticalHallway1, so every vertical hall gets the same pillar
        /// layout; the roll still uses up one random number.
        /// </summary>
        void GenerateVerticalCoreHallway(Rectangle coreRect, int iRoomNum)
        {
            int layout = dmUtilities.RandomInt() % 4;

            switch (layout)
            {
                case 0:
                    VerticalHallway1(coreRect, iRoomNum);
                    break;
                case 1:
                    VerticalHallway1(coreRect, iRoomNum);
                    break;
                case 2:
                    VerticalHallway1(coreRect, iRoomNum);
                    break;
                case 3:
                    VerticalHallway1(coreRect, iRoomNum);
                    break;
            }

            ConvertVerticalCoreHallwayEWEdgesIntoExpansionTiles(coreRect, iRoomNum);
        }

        /// <summary>
        /// Floors rows Y+1 to Bottom-1 in each column and puts pillars on row Y+3 where i % 6 is 1
        /// or 2. For a 22-wide hall that is offsets 1, 2, 7, 8, 13, 14, 19 and 20.
        /// </summary>
        void HorizontalHallway1(Rectangle hallway, int iRoomNum)
        {
            for (int i = 0; i < hallway.Width; i++)
            {
                ConvertLineToTerrain(new LocValue(hallway.X + i, hallway.Y + 1), new LocValue(hallway.X + i, hallway.Bottom - 1), TerrainType.TT_FLOOR);
                if (i % 6 == 1 || i % 6 == 2)
                {
                    ChangeTileToArchetype(hallway.X + i, hallway.Y + 3, TerrainType.TT_WALL, true);
                }
            }
        }

        /// <summary>
        /// Makes two full-length lanes on rows Y+2 and Bottom-2, joined by a solid block in the
        /// middle fifth. For X 23 and width 22, the block covers columns 31 to 35, because 8.8 and
        /// 13.2 truncate to 8 and 13.
        /// </summary>
        void HorizontalHallway2(Rectangle hallway, int iRoomNum)
        {
            ConvertLineToTerrain(new LocValue(hallway.X, hallway.Y + 2), new LocValue(hallway.Right, hallway.Y + 2), TerrainType.TT_FLOOR);
            ConvertLineToTerrain(new LocValue(hallway.X, hallway.Bottom - 2), new LocValue(hallway.Right, hallway.Bottom - 2), TerrainType.TT_FLOOR);
            for (int i = (int)(hallway.Width*0.4f) + hallway.X; i < (int)(hallway.Width * 0.6f) + hallway.X; i++)
            {
                ConvertLineToTerrain(new LocValue(i, hallway.Y + 1), new LocValue(i, hallway.Bottom - 1), TerrainType.TT_FLOOR);
            }
        }

        /// <summary>
        /// Floors the full interior, then places pillars at offsets 2, 4, 6 and 8 from both ends on
        /// rows Y+2 and Bottom-2, and resets edge offsets 9 to 13 on the top and bottom rows to
        /// dungeon base.
        /// </summary>
        void HorizontalHallway3(Rectangle hallway, int iRoomNum)
        {

            for (int i = hallway.Y + 1; i <= hallway.Bottom - 1; i++)
            {
                ConvertLineToTerrain(new LocValue(hallway.X, i), new LocValue(hallway.Right, i), TerrainType.TT_FLOOR);
            }

            for (int i = 2; i <= 8; i+=2)
            {
                ChangeTileToArchetype(hallway.X + i, hallway.Y + 2, TerrainType.TT_WALL, false);
                ChangeTileToArchetype(hallway.X + i, hallway.Bottom - 2, TerrainType.TT_WALL, false);
                ChangeTileToArchetype(hallway.Right - i, hallway.Y + 2, TerrainType.TT_WALL, false);
                ChangeTileToArchetype(hallway.Right - i, hallway.Bottom - 2, TerrainType.TT_WALL, false);
            }
            for (int i = 9; i <= 13; i++)
            {
                ChangeTileToArchetype(hallway.X + i, hallway.Y, TerrainType.TT_DUNGEON_BASE, false);
                ChangeTileToArchetype(hallway.X + i, hallway.Bottom, TerrainType.TT_DUNGEON_BASE, false);
            }
        }

        /// <summary>
        /// Floors the interior, then puts 3 by 3 wall blocks against both edges at offsets 5 to 7
        /// from the left and 6 to 8 from the right. With a height of 6, those columns are open only
        /// on row Y+3. For X 23 and Right 45, the blocks cover columns 28 to 30 and 37 to 39.
        /// </summary>
        void HorizontalHallway4(Rectangle hallway, int iRoomNum)
        {
            for (int i = hallway.Y + 1; i <= hallway.Bottom - 1; i++)
            {
                ConvertLineToTerrain(new LocValue(hallway.X, i), new LocValue(hallway.Right, i), TerrainType.TT_FLOOR);
            }

            for (int i = 6; i < 9; i++)
            {
                ChangeTileToArchetype(hallway.X + i - 1, hallway.Y, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.X + i - 1, hallway.Y + 1, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.X + i - 1, hallway.Y + 2, TerrainType.TT_WALL, true);

                ChangeTileToArchetype(hallway.X + i - 1, hallway.Bottom - 2, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.X + i - 1, hallway.Bottom - 1, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.X + i - 1, hallway.Bottom, TerrainType.TT_WALL, true);

                ChangeTileToArchetype(hallway.Right - i, hallway.Y, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.Right - i, hallway.Y + 1, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.Right - i, hallway.Y + 2, TerrainType.TT_WALL, true);

                ChangeTileToArchetype(hallway.Right - i, hallway.Bottom - 2, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.Right - i, hallway.Bottom - 1, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(hallway.Right - i, hallway.Bottom, TerrainType.TT_WALL, true);


            }
        }
       
        /// <summary>
        /// The vertical form of HorizontalHallway1: each row floors columns X+1 to Right-1, and
        /// pillars go in column X+3 where i % 6 is 1 or 2.
        /// </summary>
        void VerticalHallway1(Rectangle hallway, int iRoomNum)
        {
            for (int i = 0; i < hallway.Height; i++)
            {
                ConvertLineToTerrain(new LocValue(hallway.X+1, hallway.Y + i), new LocValue(hallway.Right-1, hallway.Y + i), TerrainType.TT_FLOOR);
                if (i % 6 == 1 || i % 6 == 2)
                {
                    ChangeTileToArchetype(hallway.X + 3, hallway.Y + i, TerrainType.TT_WALL, true);
                }
            }
        }

        void VerticalHallway2(Rectangle hallway, int iRoomNum)
        {
            for (int i = 0; i < hallway.Height; i++)
            {
                ConvertLineToTerrain(new LocValue(hallway.X + 1, hallway.Y + i), new LocValue(hallway.Right - 1, hallway.Y + i), TerrainType.TT_FLOOR);
                if (i % 6 == 1 || i % 6 == 2)
                {
                    ChangeTileToArchetype(hallway.X + 3, hallway.Y + i, TerrainType.TT_WALL, true);
                }
            }
        }

        /// <summary>
        /// Walks the left and right edge columns from Y+1 to Bottom-1, leaving out the corners, and
        /// marks each non-floor tile as a seed for iRoomNum.
        /// </summary>
        void ConvertVerticalCoreHallwayEWEdgesIntoExpansionTiles(Rectangle hallway, int iRoomNum)
        {
            for (int i = hallway.Y + 1; i < hallway.Bottom; i++)
            {
                if (GetTile(hallway.X, i).iTerrain != TerrainType.TT_FLOOR)
                {
                    MarkAsExpansionSeed(new LocValue(hallway.X,i), iRoomNum);
                }
                if (GetTile(hallway.Right, i).iTerrain != TerrainType.TT_FLOOR)
                {
                    MarkAsExpansionSeed(new LocValue(hallway.Right, i), iRoomNum);
                }
            }
        }

        /// <summary>
        /// Walks the top and bottom edge rows from X+1 to Right-1, leaving out the corners, and
        /// marks each non-floor tile as a seed for iRoomNum.
        /// </summary>
        void ConvertHorizontalCoreHallwayNSEdgesIntoExpansionTiles(Rectangle hallway, int iRoomNum)
        {
            for (int i = hallway.X + 1; i < hallway.Right; i++)
            {
                if (GetTile(i, hallway.Y).iTerrain != TerrainType.TT_FLOOR)
                {
                    MarkAsExpansionSeed(new LocValue(i, hallway.Y), iRoomNum);
                }
                if (GetTile(i, hallway.Bottom).iTerrain != TerrainType.TT_FLOOR)
                {
                    MarkAsExpansionSeed(new LocValue(i, hallway.Bottom), iRoomNum);
                }
            }
        }

        /// <summary>
        /// Floor 1 and below use the base stairway lookup, and every other floor returns the fixed
        /// (50, 50) point that CreateTempleBossFloor sets.
        /// </summary>
        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            if (this.floorNum <= 1)
            {
                return base.GetStartLocation(stairwell);

            }
            else
            {
                return startLocation;
            }
        }
    }
}
