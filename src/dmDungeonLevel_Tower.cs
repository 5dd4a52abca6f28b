/*
 * Builds a four-floor tower level on a fixed 100 by 100 map and handles what happens while the
 * hero moves through it. GenerateWorld carves a disc of floor around tile 49,49 on floors other
 * than 4 and rings it with walls. It then reads a 40 by 40 symbol grid from theGame.towerLayouts
 * to place walls, doors, encounters, chests, stair spots and treasury spots. The floor number then
 * picks the extras: an outdoor approach with a road and trees on floor 1, stairs on middle floors,
 * treasury guards and coin hoards on floor 3, and a locked boss arena on floor 4. Render-data
 * creation is overridden so tiles outside the tower become grass on floor 1 and are clipped on
 * other floors, and movement near the map edge triggers a leave-area dialog.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// Every branch keys off floorNum: 1 is the entrance floor with its outdoor area, 2 and 3 are
    /// middle floors with stairs both ways, and 4 is the boss floor.
    /// </summary>
    public class dmDungeonLevel_Tower : dmDungeonLevel
    {
        /// <summary>
        /// Sets the fixed 100 by 100 size before InitializeWorld receives it, and starts with an
        /// empty room list that only floor 4 fills later, in GenerateWorld.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            iRoomCount = 1;
            iWorldSizeX = 100;
            iWorldSizeY = 100;

            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);

            ListOfRooms = new List<dmDungeonRoom>();

            // You can have wandering monsters in the tower, but we don't have any
            bHasWanderingMonsters = false;
            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            // Fills the whole map with the dungeon base terrain, so anything not carved or changed
            // below stays as base tile.
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[(int)TerrainType.TT_DUNGEON_BASE]);

            // Open up a giant area and insert paths through the middle
            WorldTile middleTile = GetTile(49, 49);

            // Floor 4 skips the disc and its wall ring; instead its layout symbols are applied to
            // every cell of the window through the floorNum == 4 test further down.
            if (floorNum != 4)
            {
                // A radius of 19 around 49,49 spans coordinates 30 to 68, which lies inside the 29
                // to 68 window the layout loop reads.
                int radius = 19;


                // Make a circle of local level type
                for (int iY = -radius; iY <= radius; iY++)
                {
                    for (int iX = -radius; iX <= radius; iX++)
                    {
                        // Keeps offsets inside the circle, so 19,0 is included because 361 <= 361,
                        // while the corner offset 14,14 gives 392 and stays base terrain.
                        if (iX * iX + iY * iY <= radius * radius)
                        {
                            ChangeTileToArchetype(middleTile.Location.X + iX, middleTile.Location.Y + iY, TerrainType.TT_FLOOR, true);
                        }
                    }
                }

                // Make the middle four tiles into walls
                ChangeTileToArchetype(middleTile.Location.X - radius, middleTile.Location.Y, TerrainType.TT_WALL, true);
                // At offsets of exactly ±19 on one axis, only the 0 offset on the other axis
                // passes the circle test, so each of these four rim points is a lone tile jutting
                // out of the disc; making them walls evens the outline.
                ChangeTileToArchetype(middleTile.Location.X + radius, middleTile.Location.Y, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(middleTile.Location.X, middleTile.Location.Y + radius, TerrainType.TT_WALL, true);
                ChangeTileToArchetype(middleTile.Location.X, middleTile.Location.Y - radius, TerrainType.TT_WALL, true);

                // Turns every base tile that has at least one floor neighbour into wall, giving a
                // one-tile wall ring; new tiles become wall, not floor, so tiles scanned later
                // never see them as floor and the ring stays one tile thick.
                for (int i = 0; i < iMaxTiles; i++)
                {
                    WorldTile iTile = worldTileData[i];
                    if (iTile.iTerrain == TerrainType.TT_DUNGEON_BASE)
                    {
                        for (CompassDirection cd = CompassDirection.CD_N; cd < CompassDirection.CD_MAX; cd++)
                        {
                            WorldTile testTile = GetTileNeighbor(iTile, cd);
                            if (testTile != null && testTile.iTerrain == TerrainType.TT_FLOOR)
                            {
                                ChangeTileToArchetype(i, TerrainType.TT_WALL, false);
                                // Setting cd to CD_MAX ends the direction loop after the first
                                // floor neighbour, so each tile is converted once.
                                cd = CompassDirection.CD_MAX;
                            }
                        }
                    }
                }
            }
            // Both stay at 0,0 unless the layout holds an 's' or 'u' symbol.
            LocValue upstairslocation = new LocValue(0, 0);
            LocValue downstairslocation = new LocValue(0, 0);

            // Layouts are looked up by floorNum - 1, so floor 1 uses the first entry.
            dmTowerLayoutInfo layout = theGame.towerLayouts[floorNum - 1];
            string doortype = dunData.doorType;
            List<WorldTile> locationsOf1s = new List<WorldTile>();

            // Floor 3 doors use the treasury door type in place of the dungeon's own door type.
            if (floorNum == 3)
            {
                doortype = "tower_treasury_door";
            }



            // The index advances for every cell, skipped ones included, so areaData is read as 40
            // rows of 40 symbols in row order: index = (iY - 29) * 40 + (iX - 29), so tile 49,49
            // reads symbol 820.
            int areaDataIndex = 0;
            for (int iY = 29; iY < 69; iY++)
            {
                for (int iX = 29; iX < 69; iX++)
                {
                    WorldTile iTile = GetTile(iX, iY);
                    // On floors 1 to 3 only carved floor tiles take a symbol, so symbols that fall
                    // on base terrain or the wall ring are ignored.
                    if (iTile.iTerrain == TerrainType.TT_FLOOR || floorNum == 4)
                    {
                        char theSymbol = layout.areaData[areaDataIndex];
                        // A symbol not listed here leaves the tile as it is.
                        switch (theSymbol)
                        {
                            case 'w':
                                ChangeTileToArchetype(ref iTile, TerrainType.TT_WALL);
                                break;
                            case 'd':
                                SpawnActorProp(iX, iY, doortype);
                                break;
                            case 'm':
                                dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, iTile, 3, 3, this);
                                break;
                            case 't':
                                CreateTreasureChestAtLocation(iTile.Location, dunData.chestType, "1d2+4"); // light chest
                                break;
                            case 's':
                                // If the layout holds the same stair symbol more than once, the
                                // last one in scan order wins.
                                upstairslocation = iTile.Location;
                                break;
                            case 'u':
                                downstairslocation = iTile.Location;
                                break;
                            case '1':
                                // These cells are only used on floor 3, where each one anchors a
                                // guard, an encounter and a 10 by 5 coin hoard.
                                locationsOf1s.Add(iTile);
                                break;

                            case '.':
                                ChangeTileToArchetype(ref iTile, TerrainType.TT_FLOOR2);
                                break;
                                
                        }
                    }
                    ++areaDataIndex;
                }
            }

            // Handle logistics
            if (floorNum == 1)
            {
                // Add outside-the-building stuff
                startLocation = new LocValue(49, 80);
                // Floor 1 gets only a down stairway; leaving the tower goes through the outdoor
                // area and the overworld gateway spawned below.
                BuildDownStairway(downstairslocation);

                // Small mod lets us make a 3-wide invalid space
                for (int iX = 48; iX <= 50; iX++)
                {

                    // Covers columns 48 to 50 from row 68 to the bottom edge at row 99, a
                    // three-wide strip running south from the tower.
                    for (int iY = 68; iY < iWorldSizeY; iY++)
                    {
                        var iTile = GetTile(iX, iY);
                        // Row 68 is the disc's south rim, where 49 + 19 put a wall at 49,68;
                        // making it floor with a door opens the tower to the road.
                        if (iY == 68)
                        {
                            ChangeTileToArchetype(ref iTile, TerrainType.TT_FLOOR);
                            SpawnActorProp(iX, iY, doortype);
                        }
                        else
                        {
                            // The tile takes the path archetype and is then retagged as road,
                            // which IsFloorTile accepts and ConvertOutsideOfTowerToProperSpace
                            // later looks for to give it the grass texture.
                            ChangeTileToArchetype(ref iTile, TerrainType.TT_PATH1, true);
                            iTile.iTerrain = TerrainType.TT_ROAD;
                        }
                    }
                }

                // Build trees into both sides

                
                for (int iX = 2; iX < 48; iX++)
                {
                    // Rows 70 to 99 get trees on the left band, columns 2 to 47, and on the
                    // mirrored band 52 to 97 through 50 + iX, so the road columns and column 51
                    // stay clear; each tile has a 1 in 10 chance per side.
                    for (int iY = 70; iY < iWorldSizeY; iY++)
                    {
                        var iTile = GetTile(iX, iY);
                        if (dmUtilities.RollDice("1d10") == 1)
                        {
                            AddTree(iTile);
                        }
                        iTile = GetTile(50 + iX, iY);
                        if (iTile != null && dmUtilities.RollDice("1d10") == 1)
                        {
                            AddTree(iTile);
                        }
                    }
                }
                
               
            }
            // Middle floors would have an up and a down
            else if (floorNum < 4)
            {
                // Middle floors start the hero on the up-stairs cell.
                BuildUpStairway(upstairslocation);
                BuildDownStairway(downstairslocation);
                startLocation = upstairslocation;
            }
            else
            {
                // Ending boss area, make it into a big empty room
                foreach (WorldTile iTile in worldTileData)
                {
                    // Only FLOOR2 cells, from the layout's '.' symbol, and walls survive;
                    // everything else, plain floor included, becomes NODRAW, leaving the arena
                    // floor drawn by the layout alone.
                    if ((iTile.iTerrain != TerrainType.TT_FLOOR2) && (iTile.iTerrain != TerrainType.TT_WALL))
                    {
                        iTile.iTerrain = TerrainType.TT_NODRAW;
                    }
                }
                startLocation = new LocValue(49, 53);
                LightEverything(true);
            }

            // Handle per-floor restrictions.  Third floor has a treasury guard and a special encounter
            if (floorNum == 3)
            {
                // The main guard stands one tile west of the down stairs, holds the treasury key
                // perk and is scaled one level above the hero.
                dmMonster treasuryGuard = (dmMonster)SpawnCreature(new LocValue(downstairslocation.X-1,downstairslocation.Y), "treasury_guard");
                treasuryGuard.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_treasury_key_holder"));
                dmUtilities.AdjustMonsterStatsForLevel(treasuryGuard, theGame.dungeonMans.iLevel + 1);
                LocValue newValue = treasuryGuard.Location;
                List<dmCreature> nextGuards = dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(treasuryGuard.Location), 8, 4, this);
                // Only the first member of this encounter becomes a champion, while every member
                // of the hoard encounters below does.
                if (nextGuards[0] != null)
                {
                    nextGuards[0].PromoteToChampion(theGame, true);
                }
                // Each '1' cell gets its own key-holding guard, an all-champion encounter placed 5
                // tiles east and 2 south, and a coin hoard.
                foreach(WorldTile iTile in locationsOf1s)
                {
                    treasuryGuard = (dmMonster)SpawnCreature(iTile.Location, "treasury_guard");
                    treasuryGuard.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_treasury_key_holder"));
                    dmUtilities.AdjustMonsterStatsForLevel(treasuryGuard, theGame.dungeonMans.iLevel + 1);
                    newValue = new LocValue(iTile.Location.X + 5, iTile.Location.Y + 2); // Cheap hack, location is location of the door for these chests
                    nextGuards = dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(newValue), 8, 4, this);
                    foreach (dmCreature nextGuard in nextGuards)
                    {
                        nextGuard.PromoteToChampion(theGame, true);
                    }

                    // Place the coins here and be done with it
                    for (int iX = iTile.Location.X; iX < iTile.Location.X + 10; iX++)
                    {
                        for (int iY = iTile.Location.Y; iY < iTile.Location.Y + 5; iY++)
                        {
                            int iFloorBoostFactor = 20 + 1;
                            // The base is 12 * 50 * 21 = 12600; a random draw of 0.5 adds 0.5 *
                            // 126000 = 63000, giving 75600 before the hero's bonus percent is
                            // added on top.
                            int iCoins = 12 * 50 * iFloorBoostFactor;
                            // Added multiplier here
                            iCoins += (int)(dmUtilities.RandomDouble() * (iCoins * 10));
                            if (theGame.dungeonMans != null)
                            {
                                // Factor in bonus object drop
                                iCoins += (int)(iCoins * theGame.dungeonMans.GetBonusCoinDropPercent());
                            }
                            dmCoins coinsActor = dmUtilities.CreateCoinActorForMoney(iCoins);
                            coinsActor.iQuantity = iCoins;
                            coinsActor.Location = new LocValue(iX, iY);
                            // Coin tiles here are also the only places
                            // BuildPyresForEachFallenDungeonmans will put memorials on floor 3.
                            AddObjectToTile(coinsActor, coinsActor.Location.X, coinsActor.Location.Y);
                        }
                    }
                    
                }
            }

            if (floorNum == 4)
            {
                // The boss arena is the floor's only room; it is built over the whole world size
                // and starts with its doors locked.
                dmRoom_TowerBossArena specialTRoomData = new dmRoom_TowerBossArena();
                specialTRoomData.iRoomDepthFromEntrance = 0;
                specialTRoomData.iRoomID = 0;
                specialTRoomData.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);
                specialTRoomData.strClassNameForSaving = "dmRoom_TowerBossArena";
                specialTRoomData.bArenaDoorsLocked = true;

                ListOfRooms.Add(specialTRoomData);
                iRoomCount = 1;

                
            }

            if (floorNum == 1)
            {
                // This gateway becomes the current activated gateway when the hero confirms
                // leaving through the map edge in CheckPotentialHeroPosition.
                gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            }

            // --> Drop memorials in here now that we've done all the normal stuff
            BuildPyresForEachFallenDungeonmans();
            // CreateOokRenderDataForTiles here also converts the outdoor tiles and runs
            // GenerateRenderTiles again, so it must follow all terrain changes above.
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
        }
        /// <summary>
        /// For each uncollected record of a hero who died on this floor, spawns a memorial and
        /// keeps picking random tiles until one qualifies: plain or FLOOR2 floor on most floors, or
        /// a tile holding coins on floor 3.
        /// </summary>
        public override void BuildPyresForEachFallenDungeonmans()
        {
            var listOfDeadPCs = dmGazetteer.GetUncollectedDungeonmansWhoDiedHere(myGDE, floorNum);
            foreach (var record in listOfDeadPCs)
            {
                var corpse = (dmDeadDungeonmansMemorial)theGame.SpawnActorFromArchetype("hero_memorial");
                LocValue newLocation = new LocValue(-1, -1);

                while (!newLocation.IsValid())
                {
                    // Tiles are drawn by flat index over the whole map, so a pick lands on the
                    // outdoor area, the walls and the tower alike and simply retries until a tile
                    // qualifies.
                    var checkTile = GetTile(dmUtilities.RandomInt() % worldTileData.Length);

                    if (floorNum != 3)
                    {
                        if ((checkTile.iTerrain == TerrainType.TT_FLOOR) ||
                           (checkTile.iTerrain == TerrainType.TT_FLOOR2))
                        {
                            newLocation = checkTile.Location;
                        }
                    }
                    else
                    {
                        // Find the coin hoard
                        foreach (var actor in checkTile.ContainedObjects())
                        {
                            if (actor is dmCoins)
                            {
                                newLocation = checkTile.Location;
                            }
                        }
                    }
                }

                // The memorial is placed on its tile first and filled from the hero record
                // afterwards.
                AddObjectToTile(corpse, newLocation.X, newLocation.Y);
                corpse.BuildFromHeroRecord(record);
            }
        }

        /// <summary>
        /// Spawns a tree prop on the tile and nudges its sprite by a random offset; a null spawn
        /// leaves nothing to offset.
        /// </summary>
        private void AddTree(WorldTile checkTile)
        {
            var testActor = SpawnActorProp(checkTile.iTileID, genData.treeActorType);
            if (testActor == null)
            {
                return;
            }

            // 1d11 gives 1 to 11, so the horizontal offset runs from -5 to 5, and the vertical
            // offset from -11 to -20.
            testActor.iHorizontalOffsetFromLeftOfTile = -6 + dmUtilities.RollDice("1d11");
            testActor.iVerticalOffsetFromBottomOfSprite = -10 - dmUtilities.RollDice("1d10");
        }

        /// <summary>
        /// Besides the base rules, unset terrain, NODRAW, dungeon base and road all count as floor,
        /// which covers the outdoor area and the boss floor's void.
        /// </summary>
        public override bool IsFloorTile(WorldTile checkTile)
        {
            if (checkTile.iTerrain == default(TerrainType) ||
                checkTile.iTerrain == TerrainType.TT_NODRAW ||
                checkTile.iTerrain == TerrainType.TT_DUNGEON_BASE ||
                checkTile.iTerrain == TerrainType.TT_ROAD)
            {
                return true;
            }
            return base.IsFloorTile(checkTile);
        }

        public override bool ShouldDrawBackdrop()
        {
            return true;
        }

        /// <summary>
        /// Floor 4 always starts at its fixed start location; on floor 1, arriving through any
        /// gateway not pointing up puts the hero outdoors at startLocation, while an up-direction
        /// stairwell uses the first down stair.
        /// </summary>
        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            // Customize the entrance still
            if (floorNum == 4)
            {
                return startLocation;
            }

            if (floorNum == 1)
            {
                if (stairwell.direction != GatewayDirection.GD_UP)
                {
                    return startLocation;
                }
                else
                {
                    return stairsDown[0].Location;
                }
            }
            else
            {
                return base.GetStartLocation(stairwell);
            }
        }

        public override void CreateOokRenderDataForTiles()
        {
            // The base render data is built first so the outdoor conversion below can override it
            // tile by tile.
            base.CreateOokRenderDataForTiles();
            ConvertOutsideOfTowerToProperSpace();
        }

        /// <summary>
        /// On floor 1, base, unset and NODRAW tiles become plains with a grass texture; on other
        /// floors they are clipped. Road tiles on any floor get the path archetype again, keep the
        /// road tag and take the same grass texture.
        /// </summary>
        private void ConvertOutsideOfTowerToProperSpace()
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile checkTile = worldTileData[i];
                if (checkTile.iTerrain == TerrainType.TT_DUNGEON_BASE ||
                    checkTile.iTerrain == default(TerrainType) ||
                    checkTile.iTerrain == TerrainType.TT_NODRAW)
                {
                    if (floorNum == 1)
                    {
                        checkTile = ChangeTileToArchetype(i, TerrainType.TT_PLAINS,true);
                        DetermineOokFloorData(checkTile);
                        checkTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");
                        checkTile.rectOokFloor.Y = 0;
                        // Picks one of four 64-pixel frames in the grass texture; a draw of 6
                        // gives 6 % 4 = 2, the frame at x 128.
                        checkTile.rectOokFloor.X = 64 * ((dmUtilities.RandomInt() % 4));
                        checkTile.rectOokFloor.Width = 64;
                        checkTile.rectOokFloor.Height = 64;
                    }
                    else
                    {
                        // Won't be drawn
                        checkTile.bClipped = true;
                    }
                }

                if (checkTile.iTerrain == TerrainType.TT_ROAD)
                {
                    ChangeTileToArchetype(ref checkTile, TerrainType.TT_PATH1, true);
                    checkTile.iTerrain = TerrainType.TT_ROAD;
                    DetermineOokFloorData(checkTile);
                    checkTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath("textures/town_grass_64");
                    checkTile.rectOokFloor.Y = 0;
                    checkTile.rectOokFloor.X = 64 * ((dmUtilities.RandomInt() % 4));
                    checkTile.rectOokFloor.Width = 64;
                    checkTile.rectOokFloor.Height = 64;
                }
            }
            // Render tiles are rebuilt so the terrain and texture changes made here show.
            GenerateRenderTiles();
        }

        public override string GetAreaStringForTitleBar()
        {
            // Floor 2 shows as the level name followed by 2F.
            return levelName + " " + floorNum + "F";
        }

        public override string GetNameOfPreviousFloor()
        {
            // Floor 1's previous area is the outside, named with the "Outside" prefix.
            if (floorNum == 1)
            {
                return "Outside " + levelName;
            }
            return levelName + " " + (floorNum - 1) + "F";
        }

        public override string GetNameOfNextFloor()
        {
            // No upper cap is applied, so floor 4 reports a 5F name.
            return levelName + " " + (floorNum + 1) + "F";
        }

        /// <summary>
        /// The base result is discarded. Combined, the tests send the hero toward leaving when x is
        /// outside 11 to 89 or y is below 2 or above 80; the outdoor start 49,80 stays inside,
        /// while 49,81 triggers the prompt.
        /// </summary>
        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            base.CheckPotentialHeroPosition(iXLoc, iYLoc, theGame);

            bool bLeavingBoard = false;

            // Detect going off any side
            if (iXLoc < 2 ||
                iWorldSizeX - iXLoc < 2 ||
                iYLoc < 2 ||
                iWorldSizeY - iYLoc < 2)
            {
                bLeavingBoard = true;
            }

            // Hard-coded bounds of the outdoor area
            if (iXLoc >= 90)
            {
                bLeavingBoard = true;
            }
            if (iXLoc <= 10)
            {
                bLeavingBoard = true;
            }
            if (iYLoc > 80)
            {
                bLeavingBoard = true;
            }

            if (bLeavingBoard)
            {
                // The first step into the exit zone shows the dialog and blocks the move; further
                // steps while still in the zone are allowed, and stepping back inside clears the
                // flag so the next entry asks again.
                if (bInExitAreaButDeclined)
                {
                    return true;
                }
                else
                {
                    bInExitAreaButDeclined = true;
                    string[] strOptions = { "Return to " + levelName, "" };
                    dmDialogBox newDialog = new dmDialogBox(theGame.dungeonMans, "Do you prefer the comfort of the room you started in to your exploration of " + levelName + "?", strOptions);
                    theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
                    newDialog.bUseSmallBox = true;
                    theGame.SpawnDialog(newDialog);
                    // Points the dialog's answer at this level's overworld gateway, which floor 1
                    // spawns in GenerateWorld.
                    theGame.currentActivatedGateway = gatewayOutOfArea;
                    return false;
                }
            }
            else
            {
                bInExitAreaButDeclined = false;
            }

            return true;
        }

        public override bool IsTrivial(dmCreature dmans)
        {
          
            // No creature is treated as trivial on this level, whatever is passed in.
            return false;
        }

        public override string GenerateEpitaphBasedOnDungeonDeath(dmHero victim, dmActor killer)
        {

            // With no killer, and below with self-inflicted death, the text returns early and
            // skips the markup conversion applied at the end.
            if (killer == null)
            {
               return "" + theGame.strPlayerName + "^7 the level " +  theGame.dungeonMans.iLevel +" " +
                   theGame.dungeonMans.strFriendlyClassName + "ੲ ̈ ̉ մ Đ " + floorNum + " of " + theGame.theCurrentLevel.levelName + "";
            }

            if (victim == killer)
            {
                return "" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " +
                   theGame.dungeonMans.strFriendlyClassName + "ੲ ̈ ̉ մ Đ " + floorNum + " of " + theGame.theCurrentLevel.levelName + "";
            }

            // A non-boss monster gets a generated name before it is used in the epitaph.
            if (killer is dmMonster)
            {
                dmMonster theMonster = (dmMonster)killer;
                if (!theMonster.bIsBossMonster)
                {
                    theMonster.GenerateAndAssignName();
                }
            }
            // Overall encounter is unique enough that we'll just go with the killer
            string epitaphLine = "";
            // Floor 4 builds the line around the killer's name, while other floors use the hero's
            // own Name.
            if (floorNum == 4)
            {
                epitaphLine = "" + levelName + "" + killer.Name + "" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " "
                + theGame.dungeonMans.strFriendlyClassName + "^7.";
            }
            else
            {
                epitaphLine = "" + theGame.strPlayerName + "^7 the level " + 
                   theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + "ੲ ̈ ̉ մ Đ "
               + floorNum + " of " + theGame.theCurrentLevel.levelName + "" + theGame.dungeonMans.Name + "";
            }

            // Every line that reaches this point is passed through markup conversion with the hero
            // as context before being returned.
            epitaphLine = dmUtilities.ConvertStringMarkupToWords(epitaphLine, theGame.dungeonMans);
            return epitaphLine;
        }
    }
}
