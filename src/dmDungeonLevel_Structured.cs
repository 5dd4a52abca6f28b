/*
 * Builds one dungeon floor by growing rooms and hallways outward from a single anchor room.
 * GenerateWorld places the anchor, then calls TryExpanding again and again; each call picks a
 * random tile from SeedTiles (border tiles marked TT_DUNGEON_EXPANSION_SEED) and grows a prebaked
 * room, a plain room, a hallway or a secret room from it. The builders mark the new border tiles
 * as fresh seeds, so the map keeps growing until the section target or the failure cap is reached.
 * Some secret-room contents stamp a separate baked room elsewhere through
 * TryToPlaceSpecialRoomSomewhere and link it with teleportals. GenerateWorld then turns leftover
 * seeds into walls, places stairs, populates rooms, adds champions and extra doors, and builds
 * render tiles, using the SeedTiles and TreasureTiles lists created in InitializeFromData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Room ids double as ListOfRooms indices: each room-creating path in this class sets iRoomID =
    /// iRoomCount, appends the room and then increments the count. TryExpanding and the
    /// room-ownership checks rely on this when they index ListOfRooms with a tile's iOwningRoom.
    /// </summary>
    public class dmDungeonLevel_Structured : dmDungeonLevel
    {
        /// <summary>
        /// Tiles that can currently serve as growth points, each tagged through iOwningRoom with
        /// the room it grew from; hallway side tiles carry the id of the room the hallway started
        /// from. Entries are added with Contains checks against duplicates and are removed when a
        /// door is cut through them.
        /// </summary>
        protected List<WorldTile> SeedTiles;
        /// <summary>
        /// Floor tiles stamped from a baked room's 't' marks in TryToBuildBakedRoomAtLocation;
        /// CreateTreasureChestInRoom prefers these over a random free tile.
        /// </summary>
        protected List<WorldTile> TreasureTiles;

        /// <summary>
        /// Number of successful expansions the main GenerateWorld loop aims for; InitializeFromData
        /// sets it to 11 plus floorNum d4, so floor 2 gets 13 to 19.
        /// </summary>
        protected int MAX_FLOOR_SECTIONS;
        /// <summary>
        /// Cap on failed expansion attempts in the main loop, and on total attempts in the
        /// secret-room loop.
        /// </summary>
        protected int MAX_FAILED_EXPANSIONS;

        /// <summary>
        /// Stamps the "monster_arena_01" baked room somewhere free on the map, joins it to
        /// teleporterLocation with a pair of portals, and fills it with three chests, a champion
        /// boss and encounters. Returns false with nothing spawned when no placement is found.
        /// </summary>
        protected bool BuildPrebakedMonsterParty(LocValue teleporterLocation)
        {
            dmBakedRoomInfo bri = theGame.GetSpecialBakedRoom("monster_arena_01");
            dmDungeonRoom createdRoom = null;
            // Returns an invalid location after 10000 failed random placements, and createdRoom is
            // then null, so all the spawning below waits on IsValid.
            LocValue upperLeftCorner = TryToPlaceSpecialRoomSomewhere(bri, ref createdRoom);
            if (upperLeftCorner.IsValid())
            {
                // 's' marks the arrival tile inside the layout; without one, the room-relative
                // offset (3,3) is used.
                LocValue lLocation = bri.GetLocationOfTileMarked('s');
                if (!lLocation.IsValid())
                {
                    lLocation = new LocValue(3, 3);
                }
                
                // Entry portal
                dmTeleportal t = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
                // The entry portal sits on the caller's tile, the secret room centre, and sends
                // the player to the arrival tile.
                AddObjectToTile(t, teleporterLocation.X, teleporterLocation.Y);
                // Layout marks are relative to the room's corner, so they are added to
                // upperLeftCorner; for a corner at (40,12) and a mark at (3,3) the arrival is
                // (43,15).
                LocValue roomTargetLocation = upperLeftCorner + lLocation;
                t.teleportLocation = roomTargetLocation;
                t.strEntryDialogText = "";
                t.strResponse1 = "";
                t.strResponse2 = "Ē ੲ Ѹ ̓ ΅ л Ѻ Ү Ъ ľ ć";

                // Exit portal
                LocValue arcadeExitLocation = bri.GetLocationOfTileMarked('1');
                // The exit portal on the '1' mark returns to the entry portal's tile, so the trip
                // works both ways.
                arcadeExitLocation = upperLeftCorner + arcadeExitLocation;
                t = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
                AddObjectToTile(t, arcadeExitLocation.X, arcadeExitLocation.Y);
                t.teleportLocation = teleporterLocation;
                t.strEntryDialogText = "";
                t.strResponse1 = "";
                t.strResponse2 = "";

                // Treasure arc
                LocValue treasArc = bri.GetLocationOfTileMarked('2');
                treasArc = upperLeftCorner + treasArc;
                dmContainer c1 = CreateTreasureChestAtLocation(treasArc, "chest_fancy", "1");
                // Each of the three chests, on the '2', '3' and '4' marks, rolls one item from the
                // epic table at one rank above the current level.
                c1.iTreasureRank = theGame.dungeonMans.iLevel + 1;
                c1.treasureTable = "epic_loot_master_treasure_table";
                c1.numItems = 1;

                // Treasure degard
                treasArc = bri.GetLocationOfTileMarked('3');
                treasArc = upperLeftCorner + treasArc;
                c1 = CreateTreasureChestAtLocation(treasArc, "chest_fancy", "1");
                c1.iTreasureRank = theGame.dungeonMans.iLevel + 1;
                c1.treasureTable = "epic_loot_master_treasure_table";
                c1.numItems = 1;

                // Treasure ulalak
                treasArc = bri.GetLocationOfTileMarked('4');
                treasArc = upperLeftCorner + treasArc;
                c1 = CreateTreasureChestAtLocation(treasArc, "chest_fancy", "1");
                c1.iTreasureRank = theGame.dungeonMans.iLevel + 1;
                c1.treasureTable = "epic_loot_master_treasure_table";
                c1.numItems = 1;

                // Boss Guy
                LocValue bossGuy = bri.GetLocationOfTileMarked('5');
                bossGuy = upperLeftCorner + bossGuy;

                // The boss archetype comes from the boss table at one level above the current one;
                // it is then promoted to champion and given a perk.
                string strBossType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 1);

                dmMonster m = (dmMonster)theGame.SpawnActorFromArchetype(strBossType);
                AddObjectToTile(m, bossGuy.X, bossGuy.Y);
                m.PromoteToChampion(theGame, true);
                m.AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_dance_commander"));
                m.Name = "巴 巴 巴 " + m.Name;

                // Five encounters are placed with a 7 by 7 area argument and thirty with 19 by 19,
                // all anchored on the arrival tile and at one level above the current one.
                for (int i = 0; i < 5; i++)
                {
                    dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(roomTargetLocation), 7, 7, this, roomTargetLocation, theGame.dungeonMans.iLevel + 1);
                }
                for (int i = 0; i < 30; i++)
                {
                    dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(roomTargetLocation), 19, 19, this, roomTargetLocation, theGame.dungeonMans.iLevel + 1);
                }

                // Flagging every room tile bNotFreeSpaceOrStairs keeps the trap-portal searches in
                // this file from landing here; null tiles are skipped.
                foreach (int i in createdRoom.tilesInRoom)
                {             
                    WorldTile w = GetTile(i);
                    if (w != null)
                    {
                        w.bNotFreeSpaceOrStairs = true;
                    }
                }
                // The room was stamped with bDontAddSeeds set, so it added no seeds and got
                // bHasPurpose, which keeps it out of stair placement and population in
                // GenerateWorld.
                createdRoom.PreventDungeonExpansionAtBorders(this);                
                return true;
            }
            return false;
        }


        // Bee market
        protected bool BuildBeeMarketplace(LocValue teleporterLocation)
        {
            // Stamps "bee_marketplace_01" elsewhere on the map and links it by portals like the
            // monster arena. It then retextures the floor and sets up eight shopkeepers, each with
            // the counters it owns. Returns false with nothing spawned when placement fails.
            dmBakedRoomInfo bri = theGame.GetSpecialBakedRoom("bee_marketplace_01");
            dmDungeonRoom createdRoom = null;
            LocValue upperLeftCorner = TryToPlaceSpecialRoomSomewhere(bri, ref createdRoom);
            if (upperLeftCorner.IsValid())
            {
                LocValue targetLocation = bri.GetLocationOfTileMarked('s');
                if (!targetLocation.IsValid())
                {
                    targetLocation = new LocValue(3, 3);
                }

                dmTeleportal t = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
                AddObjectToTile(t, teleporterLocation.X, teleporterLocation.Y);
                LocValue roomTargetLocation = upperLeftCorner + targetLocation;
                t.teleportLocation = roomTargetLocation;
                t.strEntryDialogText = "";
                t.strResponse1 = "";
                t.strResponse2 = "";

                dmTeleportal exitTele;
                // 'z' marks where the return portal goes.
                LocValue exitTeleLoc = bri.GetLocationOfTileMarked('z');
                exitTeleLoc = upperLeftCorner + exitTeleLoc;
                exitTele = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
                AddObjectToTile(exitTele, exitTeleLoc.X, exitTeleLoc.Y);
                exitTele.teleportLocation = teleporterLocation;
                exitTele.strEntryDialogText = "";
                exitTele.strResponse1 = "";
                exitTele.strResponse2 = "";

                // Beat the floor tiles differently
                int idx, jdx;
                WorldTile t0;
                // Walks the layout's full bounding box; only plain TT_FLOOR tiles become
                // TT_FLOOR5, which CreateSingleRenderTile draws with the wooden-floor texture.
                for (idx = upperLeftCorner.X; idx < upperLeftCorner.X + bri.iRoomWide; idx++)
                {
                    for (jdx = upperLeftCorner.Y; jdx < upperLeftCorner.Y + bri.iRoomTall; jdx++)
                    {
                        t0 = GetTile(idx, jdx);
                        if (t0.iTerrain == TerrainType.TT_FLOOR)
                        {
                            ChangeTileToArchetype(ref t0, TerrainType.TT_FLOOR5, true);
                        }
                    }
                }

                // The layout must supply at least eight 'a' marks. Shopkeeper idx owns the
                // counters marked with the digit '1' + idx, so shopkeeper 0 gets the '1' tiles and
                // shopkeeper 7 gets the '8' tiles.
                List<LocValue> merchantList = bri.GetListOfTilesMarked('a');
                for (idx = 0; idx < 8; idx++)
                {
                    LocValue spawnLoc = merchantList[idx] + upperLeftCorner;
                    // RandomInt() % 3 picks one of three shopkeeper archetypes by their trailing
                    // digit.
                    dmCreature c = SpawnCreature(spawnLoc, "npc_bee_shopkeeper_0" + (dmUtilities.RandomInt() % 3).ToString(), 1);
                    foreach (LocValue j in bri.GetListOfTilesMarked((char)('1' + idx)))
                    {
                        LocValue cLoc = upperLeftCorner + j;
                        WorldTile x1 = GetTile(cLoc);
                        // Counter tiles become TT_FLOOR4, which ApplyWallAndFloorVariants and
                        // PostLoadMapCleanup later reskin with the TT_PATH1 archetype while
                        // keeping the TT_FLOOR4 label.
                        ChangeTileToArchetype(ref x1, TerrainType.TT_FLOOR4, false);
                        dmUsableActor u = (dmUsableActor)SpawnActorProp(cLoc, "usable_countertop");
                        // Adding the shopkeeper to actorsWhoOwnMe ties each countertop to its own
                        // merchant.
                        u.actorsWhoOwnMe.Add(c);
                    }
                }

                foreach (int i in createdRoom.tilesInRoom)
                {
                    WorldTile w = GetTile(i);
                    if (w != null)
                    {
                        w.bNotFreeSpaceOrStairs = true;
                    }
                }
                createdRoom.PreventDungeonExpansionAtBorders(this);
                return true;
            }
            return false;
        }



        /// <summary>
        /// Stamps "hall_of_champions_01" elsewhere and links it by portals. Inside it places four
        /// champions, one ultra champion and two one-way ground teleportals. Returns false with
        /// nothing spawned when placement fails.
        /// </summary>
        protected bool BuildHallOfChampions(LocValue teleporterLocation)
        {
            dmBakedRoomInfo bri = theGame.GetSpecialBakedRoom("hall_of_champions_01");
            dmDungeonRoom createdRoom = null;
            LocValue upperLeftCorner = TryToPlaceSpecialRoomSomewhere(bri, ref createdRoom);
            if (upperLeftCorner.IsValid())
            {
                LocValue targetLocation = bri.GetLocationOfTileMarked('s');
                if (!targetLocation.IsValid())
                {
                    targetLocation = new LocValue(3, 3);
                }

                dmTeleportal t = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
                AddObjectToTile(t, teleporterLocation.X, teleporterLocation.Y);
                LocValue roomTargetLocation = upperLeftCorner + targetLocation;
                t.teleportLocation = roomTargetLocation;
                t.strEntryDialogText = "";
                t.strResponse1 = "";
                t.strResponse2 = "";

                dmTeleportal exitTele;
                LocValue exitTeleLoc = bri.GetLocationOfTileMarked('z');
                exitTeleLoc = upperLeftCorner + exitTeleLoc;
                exitTele = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
                AddObjectToTile(exitTele, exitTeleLoc.X, exitTeleLoc.Y);
                exitTele.teleportLocation = teleporterLocation;
                exitTele.strEntryDialogText = "Ǧ ̻ ͘ ǳ ɡ ľ ʄ ੲ ࡌ ৴ ੴ ";
                exitTele.strResponse1 = "";
                exitTele.strResponse2 = "";

                // Spawn wanderers
                List<LocValue> spawnArray = bri.GetListOfTilesMarked('c');
                // One boss archetype, rolled once at level + 1, is shared by the four champions on
                // the first four 'c' marks; the layout must have at least four.
                string strRandomUltraChampType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 1);
                int idx;
                for (idx = 0; idx < 4; idx++)
                {
                    LocValue vSpawn = upperLeftCorner + spawnArray[idx];
                    dmCreature c = SpawnCreature(vSpawn, strRandomUltraChampType, -1);
                    c.PromoteToChampion(theGame, true);
                    AddObjectToTile(c, vSpawn.X, vSpawn.Y);
                }

                // The ultra champion on the '1' mark is rolled and promoted at level + 2, one step
                // above the others.
                strRandomUltraChampType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 2);
                LocValue spawnLoc = upperLeftCorner + bri.GetLocationOfTileMarked('1');
                dmCreature c2 = SpawnCreature(spawnLoc, strRandomUltraChampType, -1);
                c2.PromoteToUltraChampion(theGame, true, theGame.dungeonMans.iLevel + 2);
                AddObjectToTile(c2, spawnLoc.X, spawnLoc.Y);

                LocValue tLoc = bri.GetLocationOfTileMarked('2');
                LocValue ttarg = bri.GetLocationOfTileMarked('4');
                tLoc += upperLeftCorner;
                ttarg += upperLeftCorner;
                // Both ground portals trigger on their own: '2' leads to '4' and is visible, while
                // '3' leads to '5' and stays hidden until used.
                dmTeleportal ot = (dmTeleportal)SpawnActorProp(tLoc, "ground_teleportal");
                ot.bHiddenUntilUsed = false;
                ot.bAutoPortal = true;
                ot.teleportLocation = ttarg;

                tLoc = bri.GetLocationOfTileMarked('3');
                ttarg = bri.GetLocationOfTileMarked('5');
                tLoc += upperLeftCorner;
                ttarg += upperLeftCorner;
                ot = (dmTeleportal)SpawnActorProp(tLoc, "ground_teleportal");
                ot.bHiddenUntilUsed = true;
                ot.bAutoPortal = true;
                ot.teleportLocation = ttarg;

                foreach (int i in createdRoom.tilesInRoom)
                {
                    WorldTile w = GetTile(i);
                    if (w != null)
                    {
                        w.bNotFreeSpaceOrStairs = true;
                    }
                }
                createdRoom.PreventDungeonExpansionAtBorders(this);
                return true;
            }
            return false;
        }


        // Merchant Room
        protected bool BuildDungeonBookshopMerchant(LocValue merchantLoc, dmSecretDoor sd)
        {
            // The centre of a 7 to 9 tile secret room has floor on all eight sides, so the shelves
            // one tile either side in X land on floor. Clearing strOnOpening on the secret door is
            // repeated by each builder that receives the door.
            SpawnCreature(merchantLoc, "npc_dungeon_merchant_bookshop", 0);
            SpawnActorProp(merchantLoc.X - 1, merchantLoc.Y, "dungeon_bookshelf_lowchance_01");
            SpawnActorProp(merchantLoc.X + 1, merchantLoc.Y, "dungeon_bookshelf_lowchance_01");
            sd.strOnOpening = "";

            return true;
        }

        protected bool BuildPoolRoom(LocValue poolLoc)
        {
            // The four pools go on the centre's diagonal neighbours. In a 7-tile secret room the
            // floor spans offsets 2 to 4 with the centre at 3, so the pools fill the corners of
            // that 3 by 3 floor.
            SpawnActorProp(poolLoc.X - 1, poolLoc.Y - 1, "mysterious_pool");
            SpawnActorProp(poolLoc.X - 1, poolLoc.Y + 1, "mysterious_pool");
            SpawnActorProp(poolLoc.X + 1, poolLoc.Y - 1, "mysterious_pool");
            SpawnActorProp(poolLoc.X + 1, poolLoc.Y + 1, "mysterious_pool");
            return true;
        }

        /// <summary>
        /// The champion type is drawn from the table two levels above the current one, but it is
        /// promoted at the current level.
        /// </summary>
        protected bool BuildOutOfDepthChampRoom(LocValue champLoc, dmSecretDoor sd)
        {
            string strRandomUltraChampType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 2);
            dmCreature c = SpawnCreature(champLoc, strRandomUltraChampType, -1);
            c.PromoteToChampion(theGame, true, theGame.dungeonMans.iLevel);
            AddObjectToTile(c, champLoc.X, champLoc.Y);
            sd.strOnOpening = "";
            
            return true;
        }

        /// <summary>
        /// Archetype from three levels up, promoted to ultra champion at level + 2, with an epic
        /// one-item chest placed on the same tile.
        /// </summary>
        protected bool BuildKingChampRoom(LocValue champLoc, dmSecretDoor sd)
        {
            string strRandomUltraChampType = dmUtilities.GetTableEntry("generic_humanoid_boss", theGame.dungeonMans.iLevel + 3);
            dmCreature c = SpawnCreature(champLoc, strRandomUltraChampType, -1);
            c.PromoteToUltraChampion(theGame, true, theGame.dungeonMans.iLevel + 2);
            AddObjectToTile(c, champLoc.X, champLoc.Y);
            sd.strOnOpening = "";

            dmContainer k = CreateTreasureChestAtLocation(champLoc, "chest_fancy", "1");
            k.iTreasureRank = theGame.dungeonMans.iLevel + 1;
            k.treasureTable = "epic_loot_master_treasure_table";
            k.numItems = 1;

            return true;
        }

        /// <summary>
        /// Spawns a compy on every empty TT_FLOOR tile within a 7 by 7 square around the centre
        /// that shares the centre tile's iOwningRoom. A 9-tile secret room has a 5 by 5 floor, so
        /// up to 25 tiles qualify; a 7-tile room has 3 by 3.
        /// </summary>
        protected bool BuildCompyStompRoom(LocValue center)
        {
            int iRoomNum = GetTile(center).iOwningRoom;
            for (int i = center.X - 3; i <= center.X + 3; i++)
            {
                for (int j = center.Y - 3; j <= center.Y + 3; j++)
                {
                    WorldTile wt = GetTile(i, j);
                    if (wt != null && !wt.IsWall() && wt.iTerrain == TerrainType.TT_FLOOR && wt.IsEmpty() && wt.iOwningRoom == iRoomNum)
                    {
                        SpawnCreature(new LocValue(i, j), "scorpion_compy", -1);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Puts a default chest on the centre, then gives each of its eight neighbours a 6 in 10
        /// chance (1d10 below 7) of a hidden trap portal, with at most five placed. Neighbours are
        /// visited in CompassDirection order 0 to 7, so later directions lose out once the cap is
        /// reached.
        /// </summary>
        protected bool BuildTreasureRoomWithPortals(LocValue center)
        {
            CreateTreasureChestAtLocation(center, null, null);
            WorldTile wt = GetTile(center);
            int iPortalMax = 0;
            for (int i = 0; i < 8; i++)
            {                
                WorldTile wtn = GetTileNeighbor(wt, (CompassDirection)i);
                if (dmUtilities.RollDice("1d10") < 7 && iPortalMax < 5)
                {
                    // The call may return null when no landing tile is found; the counter still
                    // rises.
                    CreateTrapTeleportalFromHereToSomewhere(wtn.Location);
                    iPortalMax++;
                }
            }
            return true;
        }

        /// <summary>
        /// Places a slot-machine statue at reaperLocation and stamps "treasure_challenge_01"
        /// elsewhere as its vault. The statue gets every 't' mark as a treasure spot and the 's'
        /// mark as its teleportDestination. Returns false with nothing spawned if the vault cannot
        /// be placed.
        /// </summary>
        protected bool BuildBlingReaperRoom(LocValue reaperLocation)
        {
            dmBakedRoomInfo bri = theGame.GetSpecialBakedRoom("treasure_challenge_01");
            dmDungeonRoom createdRoom = null;
            LocValue upperLeftCorner = TryToPlaceSpecialRoomSomewhere(bri, ref createdRoom);
            if (upperLeftCorner.IsValid())
            {
                LocValue teleporterLocation = reaperLocation;
                // The return portal targets the tile one step up in Y from the statue rather than
                // the statue's own tile.
                teleporterLocation.Y = teleporterLocation.Y + 1;
                
                // Summoning slot machine!
                dmBlingReaper a = (dmBlingReaper)SpawnActorProp(reaperLocation, "statue_slotmachine");
                List<LocValue> treasurePoints = bri.GetListOfTilesMarked('t');
                foreach (LocValue l in treasurePoints)
                {
                    a.AddTreasureLocation(l + upperLeftCorner);
                }
                a.teleportDestination = bri.GetLocationOfTileMarked('s') + upperLeftCorner;

                // Exit portal
                dmTeleportal t;
                // 'z' marks the vault's exit portal; no entry portal is spawned here, because the
                // statue holds teleportDestination instead.
                LocValue exitTeleLoc = bri.GetLocationOfTileMarked('z');
                exitTeleLoc = upperLeftCorner + exitTeleLoc;
                t = (dmTeleportal)theGame.SpawnActorFromArchetype("blue_portal_teleportal");
                AddObjectToTile(t, exitTeleLoc.X, exitTeleLoc.Y);
                t.teleportLocation = teleporterLocation;
                t.strEntryDialogText = "";
                t.strResponse1 = "";
                t.strResponse2 = "";

                foreach (int i in createdRoom.tilesInRoom)
                {
                    WorldTile w = GetTile(i);
                    if (w != null)
                    {
                        w.bNotFreeSpaceOrStairs = true;
                    }
                }
                createdRoom.PreventDungeonExpansionAtBorders(this);                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds a random landing tile and drops a hidden, auto-triggering ground portal at here
        /// that sends whoever steps on it there. It tries up to 10000 random tile indices. A target
        /// must be TT_FLOOR, at least 12 flat tiles away, not flagged bNotFreeSpaceOrStairs, and
        /// not in a room with bHasPurpose or bForbidStairs. Returns null and spawns nothing if
        /// every try fails.
        /// </summary>
        protected dmTeleportal CreateTrapTeleportalFromHereToSomewhere(LocValue here)
        {
            int fuse = 0;
            LocValue there = new LocValue();
            there.Invalidate();
            while (fuse < 10000 && !there.IsValid())
            {
                ++fuse;
                // During GenerateWorld's calls, hallway tiles are still TT_HALLWAY and so fail the
                // floor test; tiles whose iOwningRoom is outside ListOfRooms skip the room check.
                int iRandom = dmUtilities.RandomInt() % iMaxTiles;
                WorldTile testTile = GetTile(iRandom);
                if (testTile != null)
                {
                    if (testTile.iTerrain == TerrainType.TT_FLOOR)
                    {
                        if (testTile.Location.FlatTileDistanceFrom(here) >= 12)
                        {
                            if (!testTile.bNotFreeSpaceOrStairs)
                            {
                                // We're looking for uninterupted floor - stay out of rooms with purpose or things that would block doorway/stairway placement
                                if (testTile.iOwningRoom >= 0 && testTile.iOwningRoom < ListOfRooms.Count)
                                {
                                    dmDungeonRoom owningRoom = ListOfRooms[testTile.iOwningRoom];
                                    // continue moves on to the next try; the fuse has already been
                                    // counted.
                                    if (owningRoom.bHasPurpose || owningRoom.bForbidStairs) continue;
                                }

                                // Otherwise - we've found our landing zone!  Build the portal!
                                there = testTile.Location;
                            }
                        }
                    }
                }
            }

            if (!there.IsValid())
            {
                // Totally failed to find a target.
                return null;
            }

            dmTeleportal trapTele = (dmTeleportal)theGame.SpawnActorFromArchetype("ground_teleportal");
            AddObjectToTile(trapTele, here.X, here.Y);
            trapTele.bHiddenUntilUsed = true;
            trapTele.bAutoPortal = true;
            trapTele.teleportLocation = there;

            return trapTele;
        }

        /// <summary>
        /// Sizes the square map from the floor number (floor 3 gives 30 + 30 = 60 tiles a side) and
        /// creates the room, hall, seed and treasure lists that GenerateWorld and the expansion
        /// methods write to.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            iRoomCount = 1;
            iWorldSizeX = 30 + 10 * floorNum;
            iWorldSizeY = 30 + 10 * floorNum;
            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
            ListOfRooms = new List<dmDungeonRoom>();
            ListOfHalls = new List<dmDungeonHall>();
            SeedTiles = new List<WorldTile>();
            TreasureTiles = new List<WorldTile>();

            // RollDice takes a dice string, so floor 2 builds "2d4".
            MAX_FLOOR_SECTIONS = 11 + dmUtilities.RollDice(floorNum + "d4");
            MAX_FAILED_EXPANSIONS = 10000;

            bHasWanderingMonsters = true;

            // Base initialisation runs after the sizes and lists are set.
            base.InitializeFromData(theGame);
        }

        /// <summary>
        /// After a saved map loads, TT_FLOOR4 counter tiles are reskinned with the TT_PATH1
        /// archetype and then relabelled TT_FLOOR4. They keep that archetype's setup while
        /// CreateSingleRenderTile still treats them as wooden floor.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile w = GetTile(i);
                if (w != null && w.iTerrain == TerrainType.TT_FLOOR4)
                {
                    ChangeTileToArchetype(ref w, TerrainType.TT_PATH1, true);
                    w.iTerrain = TerrainType.TT_FLOOR4;
                }
            }
            base.PostLoadMapCleanup(theGame);
            // Set after the base call, so this level has wandering monsters whatever the base
            // cleanup leaves.
            bHasWanderingMonsters = true;
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[18]);

            // Start with a room!
            dmDungeonRoom AnchorRoom = null;
            int startRoomWidth = 8;
            int startRoomHeight = 8;
            // The anchor's corner is drawn so that an 8 by 8 room fits; on a 40-tile map the range
            // is 32, giving corners 0 to 31.
            int startRoomWidthRange = iWorldSizeX - startRoomWidth;
            int startRoomHeightRange = iWorldSizeY - startRoomHeight;
            int startRoomSWCornerX = dmUtilities.RandomInt() % startRoomWidthRange;
            int startRoomSWCornerY = dmUtilities.RandomInt() % startRoomHeightRange;

            strSpecialRoomClass = null;
            // The last floor of the area, or an area with only one floor, gets a boss arena as its
            // anchor. Other floors have a 1 in 10 chance of an armory or library anchor, each
            // equally likely and each announced by a dungeon sense message.
            if (floorNum == myGDE.numFloors || theGame.bNextAreaOnlyHasOneFloor)
            {
                strSpecialRoomClass = "dmRoom_BossArena";
            }
            else if (dmUtilities.RollDice("1d10") <= 1)
            {
                switch (dmUtilities.RollDice("1d2"))
                {
                    case 1: strSpecialRoomClass = "dmRoom_DungeonArmory"; AddDungeonSenseMessage("", 30); break;
                    case 2: strSpecialRoomClass = "dmRoom_DungeonLibrary"; AddDungeonSenseMessage("", 30); break;
                }
            }

            dmDungeonRoom SpecialAnchorRoom = null;
            if (strSpecialRoomClass != null)
            {
                // The anchor class is created by name through reflection. A null assembly name
                // makes Activator search the executing assembly, so the type must be in the
                // DungeonMans namespace with a public parameterless constructor.
                // CreateSpecialRoomType lays the room out itself, and strClassNameForSaving
                // records the class name.
                SpecialAnchorRoom = (dmDungeonRoom)System.Activator.CreateInstance(null, "DungeonMans." + strSpecialRoomClass).Unwrap();
                SpecialAnchorRoom.iRoomDepthFromEntrance = 0;
                SpecialAnchorRoom.iRoomID = 0;
                SpecialAnchorRoom.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);
                SpecialAnchorRoom.strClassNameForSaving = strSpecialRoomClass;
                ListOfRooms.Add(SpecialAnchorRoom);
                iRoomCount = 1;
            }
            else
            {
                AnchorRoom = new dmDungeonRoom();
                AnchorRoom.iRoomDepthFromEntrance = 0;
                AnchorRoom.iRoomID = 0;
                // An 8 by 8 BuildRoom gives a 6 by 6 floor, and its outer ring becomes the first
                // expansion seeds.
                BuildRoom(startRoomSWCornerX, startRoomSWCornerY, startRoomWidth, startRoomHeight, theGame, TerrainType.TT_FLOOR, ref AnchorRoom);
                ListOfRooms.Add(AnchorRoom);
                iRoomCount = 1;
            }
            int idx=0;
            // Dragging dungeon expansion
            int failedExpansions = 0;
            // Stops after MAX_FLOOR_SECTIONS successes or MAX_FAILED_EXPANSIONS failures,
            // whichever comes first. TryExpanding takes a modulo by SeedTiles.Count, so at least
            // one seed must exist.
            while (idx < MAX_FLOOR_SECTIONS && failedExpansions < MAX_FAILED_EXPANSIONS)
            {
                bool ret = TryExpanding(false);
                if (ret)
                {
                    ++idx;
                }
                else
                {
                    ++failedExpansions;
                }
            }

            int idxSecret = 0;
            failedExpansions = 0;
            // 1d6 - 3 ranges from -2 to 3, so rolls of 1 to 3 give no secret rooms and rolls of 4,
            // 5 and 6 give one, two or three. Here every attempt counts toward the fuse, whether
            // it succeeds or not.
            int secretMax = dmUtilities.RollDice("1d6")-3;
            while (failedExpansions < MAX_FAILED_EXPANSIONS && idxSecret < secretMax)
            {
                ++failedExpansions;
                if (TryExpanding(true))
                {
                    ++idxSecret;
                }
            }

            // Threat measured at (0,0) decides this. Above 5, one to three trap portals are
            // scattered on empty TT_FLOOR tiles that are unflagged and outside purpose or
            // no-stairs rooms.
            if (DetermineThreatFromLocation(0,0) > 5)
            {
                int teleportFuse = 0;
                int iTeleports = dmUtilities.RollDice("1d3");
                while (iTeleports > 0 && teleportFuse < 10000)
                {
                    ++teleportFuse;
                    int iRandom = dmUtilities.RandomInt() % iMaxTiles;
                    WorldTile testTile = GetTile(iRandom);
                    if (testTile != null)
                    {
                        if (testTile.iTerrain == TerrainType.TT_FLOOR)
                        {
                            if (!testTile.bNotFreeSpaceOrStairs && testTile.IsEmpty())
                            {
                                // We're looking for uninterupted floor
                                if (testTile.iOwningRoom >= 0 && testTile.iOwningRoom < ListOfRooms.Count)
                                {
                                    dmDungeonRoom owningRoom = ListOfRooms[testTile.iOwningRoom];
                                    if (owningRoom.bHasPurpose || owningRoom.bForbidStairs) continue;
                                }
                                CreateTrapTeleportalFromHereToSomewhere(testTile.Location);
                                --iTeleports;
                            }
                        }
                    }
                }
            }

            // Clear up prepare for stair and monster placement
            foreach (dmDungeonRoom dr in ListOfRooms)
            {
                foreach (int n in dr.tilesInRoom)
                {
                    worldTileData[n].bExplored = false;
                }
            }

            int idx2;
            // Unused seeds become walls, and existing walls are re-applied so they take the wall
            // archetype; this happens before stairs and population.
            for (idx2 = 0; idx2 < iMaxTiles; idx2++)
            {
                if (worldTileData[idx2].iTerrain == TerrainType.TT_DUNGEON_EXPANSION_SEED /* OR tile is a wall */ || worldTileData[idx2].iTerrain == TerrainType.TT_WALL)
                {
                    ChangeTileToArchetype(idx2, TerrainType.TT_WALL, true);
                }
            }

            // Place stairs (a room + stair combo)
            dmDungeonRoom stairRoom = ListOfRooms[0];
            // Room 0 is the anchor. If it is the special anchor or a purpose room, random rooms
            // from index 1 to Count - 1 are tried until one qualifies; with 5 rooms, RandomInt() %
            // 4 + 1 gives 1 to 4.
            while (stairRoom == SpecialAnchorRoom || stairRoom.bHasPurpose) // baked secret rooms have no free tiles for stairs
            {
                stairRoom = ListOfRooms[(dmUtilities.RandomInt()%(ListOfRooms.Count-1))+1];
            }
            // DetermineRoomDepth is given the stair room before depths are read, and deepestLevel
            // becomes the largest depth found.
            DetermineRoomDepth(ref stairRoom);
            int deepestLevel = -1;
            for (idx2 = 0; idx2 < ListOfRooms.Count; idx2++)
            {
                if (ListOfRooms[idx2].iRoomDepthFromEntrance > deepestLevel)
                {
                    deepestLevel = ListOfRooms[idx2].iRoomDepthFromEntrance;
                }
            }

            LocValue upStair = stairRoom.GetFreeSpaceInRoom(this);
            BuildUpStairway(upStair);
            dmDungeonRoom createdRoom = null;
            if (floorNum != myGDE.numFloors && !theGame.bNextAreaOnlyHasOneFloor)
            {
                // Down stair room will be as deep as possible, except the up staircase
                int newRoomDepth = -2;
                // The down stairs go in the deepest room that is neither the up-stair room nor a
                // purpose room. Starting at -2 lets any depth of -1 or more qualify, and the
                // strict comparison keeps the first room found on ties.
                for (idx2 = 0; idx2 < ListOfRooms.Count; idx2++)
                {
                    if (ListOfRooms[idx2].iRoomDepthFromEntrance > newRoomDepth && ListOfRooms[idx2] != stairRoom && !ListOfRooms[idx2].bHasPurpose)
                    {
                        newRoomDepth = ListOfRooms[idx2].iRoomDepthFromEntrance;
                        createdRoom = ListOfRooms[idx2];
                    }
                }

                LocValue downStair = createdRoom.GetFreeSpaceInRoom(this);
                BuildDownStairway(downStair);
            }
            else
            {
                // The final floor of the area has no down stairs.
                stairsDown = null;
            }

            List<dmDungeonRoom> DungeonmansRooms = new List<dmDungeonRoom>();
            foreach (dmDungeonRoom r in ListOfRooms)
            {
                if (r.iRoomDepthFromEntrance == deepestLevel)
                {
                    DungeonmansRooms.Add(r);
                }
            }

            BuildPyresForEachFallenDungeonmans();

            // Populate!
            for (idx = 0; idx < iMaxTiles; idx++) worldTileData[idx].bExplored = false;
            // bExplored is reset on every tile again before room connections are listed and rooms
            // are populated.
            ListAllRoomConnections();
            listOfCreaturesDuringSpawning = new List<dmCreature>();
            for (idx2 = 0; idx2 < ListOfRooms.Count; idx2++)
            {
                dmDungeonRoom r = ListOfRooms[idx2];
                if (r.bHasPurpose) continue; // Rooms with purpose are static rooms and have to be templated (primarily so points-of-interest catalogued on map are not trash in secret areas)
                PopulateRoom(ref r, theGame);
            }

            if (trapHallTable != null)
            {
                foreach (dmDungeonHall h in ListOfHalls)
                {
                    // A local copy of this is needed because PlaceTrapsInThisHall takes the level
                    // by ref, and this cannot be passed by ref inside a class.
                    dmDungeonLevel dunLevel = this;
                    // Halls lose their room ownership before traps are placed; after this, the
                    // extra-door test treats their tiles as unowned.
                    ClearHallway(h);
                    dmUtilities.PlaceTrapsInThisHall(trapHallTable, h, theGame, ref dunLevel);
                }
            }


            // The champion chance in percent is 10 plus 10 per threat point, plus 25 when that bit
            // of enabledClassFeatures is set. Threat 3 gives 40, or 65 with the bit. The 1d100
            // roll must come in under iChance, so 40 means rolls 1 to 39.
            int iChampionsEnabled = DetermineThreatFromLocation(0,0);
            int iChance = 10 + (10 * iChampionsEnabled);

            bool bHighChampionAbility = false;
            if (theGame.dungeonMans != null)
            {
                if ((theGame.dungeonMans.enabledClassFeatures & 0x80000) != 0)
                {
                    bHighChampionAbility = true;
                }
            }

            if (bHighChampionAbility)
            {
                iChance = iChance + 25;
            }

            // Random roving champions!
            if (dmUtilities.RollDice("1d100") < iChance)
            {
                // 1d4 - 2 gives -1 to 2 and is clamped to at least 1, so rolls 1 to 3 mean one
                // champion and a roll of 4 means two. The bit adds 0 to 2 more through 1d3 - 1.
                int iNumChampions = dmUtilities.RollDice("1d4-2");
                if (iNumChampions < 1) iNumChampions = 1;
                if (bHighChampionAbility)
                {
                    iNumChampions = iNumChampions + dmUtilities.RollDice("1d3-1");
                }
                CreateRandomChampions(iNumChampions);
                bRandomChampionSpawned = true;
            }

            // Clean
            for (idx2 = 0; idx2 < iMaxTiles; idx2++)
            {
                // Hallway terrain becomes ordinary floor and untouched base tiles become walls;
                // CreateSingleRenderTile breaks into the debugger if a base tile survives to
                // rendering.
                if (worldTileData[idx2].iTerrain == TerrainType.TT_HALLWAY)
                {
                    ChangeTileToArchetype(idx2, TerrainType.TT_FLOOR, true);
                }

                if (worldTileData[idx2].iTerrain == TerrainType.TT_DUNGEON_BASE)
                {
                    ChangeTileToArchetype(idx2, TerrainType.TT_WALL, true);
                }
            }

            // Extra doors between rooms
            int doorCount = 4 + (floorNum * 2);
            // Wants 4 plus 2 doors per floor (floor 3 wants 10), with up to 10000 random picks. A
            // wall qualifies if its east-west or north-south neighbours pass
            // TestForGoodExtraDoorLocation and it lies more than 8 flat tiles from each door
            // already placed by this loop. It then becomes floor with a door actor on it.
            int fuse = 10000;
            List<WorldTile> vPlacedDoors = new List<WorldTile>();
            while (fuse > 0 && doorCount > 0)
            {
                --fuse;
                int random = dmUtilities.RandomInt() % iMaxTiles;
                WorldTile possibleSpot = GetTile(random);
                if (possibleSpot.iTerrain == TerrainType.TT_WALL)
                {
                    bool bSkip = false;
                    if (!TestForGoodExtraDoorLocation(GetTileNeighbor(possibleSpot, CompassDirection.CD_E), GetTileNeighbor(possibleSpot, CompassDirection.CD_W)) &&
                        !TestForGoodExtraDoorLocation(GetTileNeighbor(possibleSpot, CompassDirection.CD_N), GetTileNeighbor(possibleSpot, CompassDirection.CD_S)))
                    {
                        bSkip = true;
                    }

                    if (!bSkip)
                    {
                        foreach (WorldTile check in vPlacedDoors)
                        {
                            if (check.Location.FlatTileDistanceFrom(possibleSpot.Location) <= 8)
                            {
                                bSkip = true;
                            }                                
                        }
                    }

                    if (!bSkip)
                    {
                        ChangeTileToArchetype(ref possibleSpot, TerrainType.TT_FLOOR, true);
                        dmActor a = theGame.SpawnActorFromArchetype(dunData.doorType);
                        AddObjectToTile(a, possibleSpot);
                        vPlacedDoors.Add(possibleSpot);
                        --doorCount;                            
                    }
                }
            }

            // Down-stair bookkeeping comes first, then wall and floor variants, then render tiles,
            // so the variant pass has set the archetypes before render tiles are built.
            FinalizeDownStairwellCount();
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();    
        }

        /// <summary>
        /// Applies the same TT_FLOOR4 reskin as PostLoadMapCleanup, during generation. The label is
        /// restored so CreateSingleRenderTile still applies the wooden texture, and the reskin runs
        /// before the base variant pass.
        /// </summary>
        public override void ApplyWallAndFloorVariants()
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile w = GetTile(i);
                if (w != null && w.iTerrain == TerrainType.TT_FLOOR4)
                {
                    w = ChangeTileToArchetype(w.iTileID, TerrainType.TT_PATH1, true);
                    w.iTerrain = TerrainType.TT_FLOOR4;
                }
            }
            base.ApplyWallAndFloorVariants();
        }

        public override void CreateSingleRenderTile(int iTileIdx)
        {
            WorldTile checkTile = GetTile(iTileIdx);
            if (checkTile.iTerrain == TerrainType.TT_DUNGEON_BASE || checkTile.iTerrain == TerrainType.TT_NODRAW)
            {
                // Debugger.Break signals a breakpoint when a tile reaching rendering is still
                // TT_DUNGEON_BASE or TT_NODRAW.
                System.Diagnostics.Debugger.Break();
            }
            if (checkTile.iTerrain == TerrainType.TT_FLOOR5 || checkTile.iTerrain == TerrainType.TT_FLOOR4)
            {
                // TT_FLOOR5, the bee market floor, and TT_FLOOR4, the counter tiles, get a wooden
                // tile from the town tileset before the base render.
                PrepareWoodenFloorTile(checkTile);
            }
            base.CreateSingleRenderTile(iTileIdx);
        }

        /// <summary>
        /// Picks one of four 64-pixel tiles from row 4 of the town tileset: RandomInt() % 4 of 2
        /// gives the source rectangle (128, 256, 64, 64).
        /// </summary>
        protected virtual void PrepareWoodenFloorTile(WorldTile checkTile)
        {
            checkTile.iSpecialSnowflakeTexture = dmUtilities.theGame.theRenderer.GetIDFromTexturePath("textures/town_tileset");
            checkTile.rectOokFloor = new Rectangle((dmUtilities.RandomInt() % 4) * 64, 4 * 64, 64, 64);
        }
        
        
        /// <summary>
        /// Checks the two tiles on opposite sides of a candidate wall. Both must exist, be
        /// unclipped and not be walls, and they must not share a room id, though two unowned -1
        /// tiles pass. Neither may belong to a bHasPurpose room, which keeps extra doors out of
        /// stamped special rooms.
        /// </summary>
        private bool TestForGoodExtraDoorLocation(WorldTile buddy1, WorldTile buddy2)
        {
            if (buddy1 == null || buddy2 == null) return false;
            if (buddy1.bClipped || buddy2.bClipped) return false;
            if (buddy1.iOwningRoom >= 0 && buddy1.iOwningRoom == buddy2.iOwningRoom) return false;
            if (buddy1.IsWall() || buddy2.IsWall()) return false;
            dmDungeonRoom r;
            if (buddy1.iOwningRoom >= 0)
            {
                r = ListOfRooms[buddy1.iOwningRoom];
                if (r != null)
                {
                    if (r.bHasPurpose)
                    {
                        return false;
                    }
                }
            }
            if (buddy2.iOwningRoom >= 0)
            {
                r = ListOfRooms[buddy2.iOwningRoom];
                if (r != null)
                {
                    if (r.bHasPurpose)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the first empty 't' treasure tile owned by the target room; if there is none, falls
        /// back to GetFreeSpaceInRoom. Returns null for a null room or when no free space is found.
        /// </summary>
        public override dmContainer CreateTreasureChestInRoom(dmDungeonRoom TargetRoom, string strOptionalChestArc = null, string strOptionalNumItemsDieRoll = null)
        {
            if (TargetRoom == null) return null;
            List<WorldTile> tilesInRoom = new List<WorldTile>();
            foreach (WorldTile w in TreasureTiles)
            {
                if (w.iOwningRoom == TargetRoom.iRoomID)
                {
                    tilesInRoom.Add(w);
                }
            }
            if (tilesInRoom.Count > 0)
            {
                foreach (WorldTile w in tilesInRoom)
                {
                    if (w.IsEmpty())
                    {
                        return CreateTreasureChestAtLocation(w.Location, strOptionalChestArc, strOptionalNumItemsDieRoll);
                    }
                }
            }
            LocValue target = TargetRoom.GetFreeSpaceInRoom(this);
            if (!target.IsValid()) return null;
            return CreateTreasureChestAtLocation(target, strOptionalChestArc, strOptionalNumItemsDieRoll);
        }


        /// <summary>
        /// Floors the interior, which is the footprint minus its outer ring, and marks the ring as
        /// seeds for this room. For corner (10,10) and size 8, floor covers 11 to 16 on both axes,
        /// the ring is rows and columns 10 and 17, and roomCenter is (14,14). MarkAsExpansionSeed
        /// leaves ring tiles that are already used by another structure as they are.
        /// </summary>
        protected override void BuildRoom(int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType, ref dmDungeonRoom room)
        {
            for (int i = iXCorner + 1; i < iXCorner + iWidth - 1; i++)
            {
                for (int j = iYCorner + 1; j < iYCorner + iHeight - 1; j++)
                {
                    WorldTile w = GetTile(i, j);
                    w.iOwningRoom = 33;
                    ChangeTileToArchetype(ref w, floorType, true);
                    if (room != null)
                    {
                        room.tilesInRoom.Add(w.iTileID);
                        w.iOwningRoom = room.iRoomID;
                    }
                }
            }

            // Updated Room data!
            room.roomHeight = iHeight;
            room.roomWidth = iWidth;

            room.NWCorner.X = iXCorner;
            room.NWCorner.Y = iYCorner;
            room.SECorner.X = iXCorner + iWidth - 1;
            room.SECorner.Y = iYCorner + iHeight - 1;

            room.roomCenter.X = iXCorner + (iWidth / 2);
            room.roomCenter.Y = iYCorner + (iHeight / 2);

            int roomEastSideX = iXCorner + iWidth - 1;
            int roomNorthSideY = iYCorner + iHeight - 1;

            for (int x = iXCorner; x <= roomEastSideX; x++)
            {
                MarkAsExpansionSeed(x, iYCorner, room.iRoomID);
                MarkAsExpansionSeed(x, roomNorthSideY, room.iRoomID);
            }

            for (int y = iYCorner; y <= roomNorthSideY; y++)
            {
                MarkAsExpansionSeed(iXCorner, y, room.iRoomID);
                MarkAsExpansionSeed(roomEastSideX, y, room.iRoomID);
            }

            base.BuildRoom(iXCorner, iYCorner, iWidth, iHeight, theGame, floorType, ref room);
        }


        /// <summary>
        /// Only TT_DUNGEON_BASE tiles become seeds, so floors, walls and existing seeds keep their
        /// terrain and owner.
        /// </summary>
        public override void MarkAsExpansionSeed(int x, int y, int iRoomNum)
        {
            WorldTile t = GetTile(x, y);
            if (t == null) return;      // Off map.  No seeds!
            if (t.iTerrain != TerrainType.TT_DUNGEON_BASE) return; // Not part of dungeon, cannot have expansion potential
            MarkAsExpansionSeed(ref t, iRoomNum);
        }
        /// <summary>
        /// This overload skips the terrain check and only guards against duplicates, with a linear
        /// Contains; a tile already in SeedTiles keeps its first owner. GenerateHallway calls it
        /// directly for side tiles that IsClearSpaceForHallway checked.
        /// </summary>
        public override void MarkAsExpansionSeed(ref WorldTile thisTile, int iRoomNum)
        {
            if (SeedTiles.Contains(thisTile)) return;
            thisTile.iTerrain = TerrainType.TT_DUNGEON_EXPANSION_SEED;
            thisTile.iOwningRoom = iRoomNum;
            SeedTiles.Add(thisTile);
        }
        public override void MarkAsExpansionSeed(LocValue vHere, int iRoomNum)
        {
            WorldTile t = GetTile(vHere);
            if (t == null) return;      // Off map.  No seeds!
            if (t.iTerrain != TerrainType.TT_DUNGEON_BASE) return; // Not part of dungeon, cannot have expansion potential
            MarkAsExpansionSeed(ref t, iRoomNum);
        }


        /// <summary>
        /// Tries up to 10000 random corners anywhere on the map, stamping the layout with no seed
        /// room and bDontAddSeeds set, so the room gets bHasPurpose and no seeds. Stamping requires
        /// each counted tile to be TT_DUNGEON_BASE without bPreventDungeonExpansion, so the counted
        /// tiles of a special room do not overlap existing structures. Returns the corner on
        /// success, otherwise an invalid location.
        /// </summary>
        protected virtual LocValue TryToPlaceSpecialRoomSomewhere(dmBakedRoomInfo bri, ref dmDungeonRoom createdRoom)
        {
            int fuse = 0;
            bool bRoomCreated = false;
                
            // Try to place in a wall
            LocValue putItHere = new LocValue(0, 0);
            while (fuse < 10000 && !bRoomCreated)
            {
                ++fuse;
                putItHere = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
                createdRoom = TryToBuildBakedRoomAtLocation(putItHere, putItHere, null, bri, true); // Now they won't spawn on top of each other
                bRoomCreated = (createdRoom != null);
                
                if (!bRoomCreated)
                {
                    putItHere.Invalidate();
                }
            }
            return putItHere;
        }

        /// <summary>
        /// Picks a random seed and grows from it. The seed must have exactly one orthogonal
        /// TT_DUNGEON_BASE neighbour, which fixes the growth direction. A seed midway along a
        /// room's east ring has floor to the west, seeds north and south and base to the east, so
        /// it grows east; a ring corner with base on two sides is rejected. Secret rooms are
        /// square, 7 to 9 tiles a side.
        /// </summary>
        protected virtual bool TryExpanding(bool bBuildSecretRoom)
        {
            // With an empty SeedTiles the modulo divides by zero, so callers need at least one
            // seed.
            WorldTile seed = SeedTiles[dmUtilities.RandomInt() % SeedTiles.Count];
            dmDungeonRoom seedRoom = ListOfRooms[seed.iOwningRoom];
            CompassDirection dir = CompassDirection.CD_N;

            // If there are no exits, we cannot proceed!  //
            int iExits = 0;
            LocValue loc = seed.Location;
            int iDesiredLength = 4 + dmUtilities.RandomInt() % 10;
            if (IsTileOfType(loc + (LocValue)(dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_N)), TerrainType.TT_DUNGEON_BASE))
            {
                dir = CompassDirection.CD_N;
                iExits++;
            }
            if (IsTileOfType(loc + (LocValue)(dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_E)), TerrainType.TT_DUNGEON_BASE))
            {
                dir = CompassDirection.CD_E;
                iExits++;
            }
            if (IsTileOfType(loc + (LocValue)(dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_S)), TerrainType.TT_DUNGEON_BASE))
            {
                dir = CompassDirection.CD_S;
                iExits++;
            }
            if (IsTileOfType(loc + (LocValue)(dmUtilities.GetVectorFromCompassDirection(CompassDirection.CD_W)), TerrainType.TT_DUNGEON_BASE))
            {
                dir = CompassDirection.CD_W;
                iExits++;
            }

            if (iExits != 1)
            {
                return false;
            }

            if (bBuildSecretRoom)
            {
                int secretRoomSize = dmUtilities.RollDice("1d3+6");
                return TryToBuildRoom(dir, loc, secretRoomSize, secretRoomSize, ref seedRoom, true);
            }
            else
            {
                // Otherwise, 6 in 10 attempts try up to 50 random baked rooms at this seed; the
                // rest try a hallway of 4 to 13 tiles, which IsClearSpaceForHallway may shorten.
                if (dmUtilities.RandomInt() % 10 < 6)
                {
                    int fuse = 0;
                    bool bContinue = false;
                    while (!bContinue && fuse < 50)
                    {
                        ++fuse;
                        bContinue = (TryToBuildBakedRoom(dir, loc, seedRoom, false) != null);
                    }
                    return bContinue;
                }
                else
                {
                    if (!IsClearSpaceForHallway(dir, loc, ref iDesiredLength))
                    {
                        return false;
                    }
                    return GenerateHallway(dir, loc, iDesiredLength, seedRoom.iRoomID);
                }
            }
        }

        /// <summary>
        /// Picks a random prebaked layout (preBakedRooms must be non-empty), takes the connector
        /// edge that GetMatchingEdgeLocation reports for dir, and positions the layout so the
        /// connector touches doorLocation. Returns null when there is no such edge or the layout
        /// does not fit.
        /// </summary>
        protected virtual dmDungeonRoom TryToBuildBakedRoom(CompassDirection dir, LocValue doorLocation, dmDungeonRoom seedRoom, bool bDontAddSeeds)
        {
            dmBakedRoomInfo bri = theGame.preBakedRooms[dmUtilities.RandomInt() % theGame.preBakedRooms.Count];
            int MatchingEdgeIndex = bri.GetMatchingEdgeLocation(dir);
            if (MatchingEdgeIndex == -1)
            {
                // This can only happen if direction passed in is 8 sided rose (2 and above)
                // and selected room has no door on the facing edge!
                return null;
            }
            LocValue topLeftLocation = bri.GetNWCornerIfRoomConnectorIsTouchingLocation(MatchingEdgeIndex, doorLocation, dir);
            return TryToBuildBakedRoomAtLocation(topLeftLocation, doorLocation, seedRoom, bri, bDontAddSeeds);
        }

        /// <summary>
        /// Works in three passes over the layout in row-major order, with idx matching areaData's
        /// index: check the fit, stamp the tiles, then add seeds. Tiles that the layout says to
        /// ignore for spacing are skipped by the check and the stamp but still go into tilesInRoom.
        /// </summary>
        protected virtual dmDungeonRoom TryToBuildBakedRoomAtLocation(LocValue nwCorner, LocValue doorLocation, dmDungeonRoom seedRoom, dmBakedRoomInfo bri, bool bDontAddSeeds)
        {
            int idx = -1;
            for (int j = nwCorner.Y; j < nwCorner.Y + bri.iRoomTall; j++)
            {
                for (int i = nwCorner.X; i < nwCorner.X + bri.iRoomWide; i++)
                {
                    ++idx;
                    if (bri.DontWorryAboutTileForRoomSpacing(idx)) continue;
                    WorldTile w = GetTile(i, j);
                    // Any counted tile that is off the map, already used or protected by
                    // bPreventDungeonExpansion rejects the whole placement before anything is
                    // changed.
                    if (w == null || w.iTerrain != TerrainType.TT_DUNGEON_BASE || w.bPreventDungeonExpansion) return null;
                }
            }

            dmDungeonRoom room = new dmDungeonRoom();
            room.iRoomID = iRoomCount;
            // bForbidStairs makes the trap-portal searches skip this room.
            room.bForbidStairs = true;
            ListOfRooms.Add(room);
            iRoomCount++;
            // A connected room turns the seed into its door and records the link; an unconnected
            // one, as used for special rooms, is marked bHasPurpose instead.
            if (!bDontAddSeeds)
            {
                SeedTiles.Remove(GetTile(doorLocation));
                CreateDoorAtLocation(GetTile(doorLocation), theGame);
                room.doorsInRoom.Add(GetTile(doorLocation).iTileID);
                RecordConnectionBetweenRooms(room.iRoomID, seedRoom.iRoomID);
            }
            else
            {
                room.bHasPurpose = true;
            }

            idx = -1;
            for (int j = nwCorner.Y; j < nwCorner.Y + bri.iRoomTall; j++)
            {
                for (int i = nwCorner.X; i < nwCorner.X + bri.iRoomWide; i++)
                {
                    // This is the flat index i + j * iWorldSizeX that the special-room builders
                    // later pass to GetTile(int) when flagging room tiles.
                    room.tilesInRoom.Add(i + (j * iWorldSizeX));
                    ++idx;

                    if (bri.DontWorryAboutTileForRoomSpacing(idx)) continue;

                    WorldTile w = GetTile(i,j);
                    // '.' becomes floor, 'd' floor with a door actor, 't' floor recorded in
                    // TreasureTiles and 'w' wall. Any other mark, such as 's', 'z', 'a' or the
                    // digits the special-room builders read, becomes plain floor.
                    switch(bri.areaData[idx])
                    {
                        case '.':
                            ChangeTileToArchetype(ref w, TerrainType.TT_FLOOR, false);
                            break;
                        case 'd':
                            ChangeTileToArchetype(ref w, TerrainType.TT_FLOOR, false);
                            dmActor d = theGame.SpawnActorFromArchetype(dunData.doorType);
                            AddObjectToTile(d, w);
                            break;
                        case 't':
                            ChangeTileToArchetype(ref w, TerrainType.TT_FLOOR, false);
                            TreasureTiles.Add(w);
                            break;
                        case 'w':
                            ChangeTileToArchetype(ref w, TerrainType.TT_WALL, false);
                            break;
                        default:
                            ChangeTileToArchetype(ref w, TerrainType.TT_FLOOR, false);
                            break; 
                    }                    
                    w.iOwningRoom = room.iRoomID;
                }
            }

            // Purpose rooms stop here without seeds, so nothing grows from them.
            if (bDontAddSeeds)
            {
                return room;
            }

            idx = -1;
            for (int j = nwCorner.Y; j < nwCorner.Y + bri.iRoomTall; j++)
            {
                for (int i = nwCorner.X; i < nwCorner.X + bri.iRoomWide; i++)
                {
                    ++idx;
                    if (bri.DontWorryAboutTileForRoomSpacing(idx)) continue;
                    WorldTile w = GetTile(i, j);

                    // Base tiles touching a counted floor tile in any of the eight directions
                    // become seeds for this room, so growth starts where floor reaches the
                    // footprint's edge.
                    if (w.iTerrain == TerrainType.TT_FLOOR)
                    {
                        for (CompassDirection cd = CompassDirection.CD_N; (int)cd < 8; cd += 1)
                        {
                            WorldTile wt = GetTileNeighbor(w, cd);
                            if (wt != null)
                            {
                                if (wt.iTerrain == TerrainType.TT_DUNGEON_BASE)
                                {
                                    wt.iTerrain = TerrainType.TT_DUNGEON_EXPANSION_SEED;
                                    wt.iOwningRoom = room.iRoomID;
                                    if (!SeedTiles.Contains(wt))
                                    {
                                        SeedTiles.Add(wt);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return room;
        }

        /// <summary>
        /// Cuts a hidden entrance and carves a small sealed room. The seed tile becomes wall with a
        /// detectable secret door, and two more secret doors, linked to it as parentDoor, go on the
        /// next two tiles along dir. The footprint is flagged against expansion and free-space use,
        /// and floor is laid inset by two tiles; the band between stays TT_DUNGEON_BASE until
        /// GenerateWorld turns it into wall. No ListOfRooms entry is created, and true is returned
        /// whichever content is chosen.
        /// </summary>
        protected virtual bool TryToBuildSecretRoom(CompassDirection dir, LocValue doorLocation, LocValue topLeftLocation, int iWidth, int iHeight, ref dmDungeonRoom seedRoom)
        {
            WorldTile w = GetTile(doorLocation);
            ChangeTileToArchetype(ref w, TerrainType.TT_WALL, false);
            dmSecretDoor s = (dmSecretDoor)theGame.SpawnActorFromArchetype("default_secret_door");
            s.Location = doorLocation;
            s.bCanBeDetected = true;
            AddObjectToTile(s, w);

            for (int idx = 0; idx < 2; idx++)
            {
                w = GetTileNeighbor(w, dir);
                ChangeTileToArchetype(ref w, TerrainType.TT_WALL, false);
                dmSecretDoor s2 = (dmSecretDoor)theGame.SpawnActorFromArchetype("default_secret_door");
                s2.Location = w.Location;
                AddObjectToTile(s2, w);
                s2.parentDoor = s;
                s2.bAttachedToParentDoor = true;
            }

            for (int i = topLeftLocation.X; i < topLeftLocation.X + iWidth; i++)
            {
                for (int j = topLeftLocation.Y; j < topLeftLocation.Y + iHeight; j++)
                {
                    GetTile(i,j).bNotFreeSpaceOrStairs = true;
                    GetTile(i, j).bPreventDungeonExpansion = true;
                }
            }
            for (int i = topLeftLocation.X+2; i < topLeftLocation.X + (iWidth-2); i++)
            {
                for (int j = topLeftLocation.Y+2; j < topLeftLocation.Y + (iHeight-2); j++)
                {
                    ChangeTileToArchetype(i, j, TerrainType.TT_FLOOR, false);
                    GetTile(i, j).bNotFreeSpaceOrStairs = true;
                }
            }

            LocValue center = new LocValue(topLeftLocation.X + iWidth / 2, topLeftLocation.Y + iHeight / 2);
            
            // Threat at the centre picks the table. Below 5, 1d10 gives: 1-2 treasure with
            // portals, 3-4 compys, 5-6 pools, 7-8 bookshop, 9-10 out-of-depth champion. Otherwise
            // 1d20 gives: 1-2 slot-machine vault, 3-4 king champion, 5-6 pools, 7-8 bookshop, 9-12
            // hall of champions, 13-17 bee market, 18-20 monster arena.
            int threatHere = DetermineThreatFromLocation(center);
            
            if (threatHere < 5)
            {
                int randomGoodRoom = dmUtilities.RollDice("1d10");
                if (randomGoodRoom <= 2)
                {
                    BuildTreasureRoomWithPortals(center);
                }
                else if (randomGoodRoom <= 4)
                {
                    BuildCompyStompRoom(center);
                }
                else if (randomGoodRoom <= 6)
                {
                    BuildPoolRoom(center);
                }
                else if (randomGoodRoom <= 8)
                {
                    BuildDungeonBookshopMerchant(center, s);
                }
                else
                {
                    BuildOutOfDepthChampRoom(center, s);
                }
            }
            else
            {
                int randomGoodRoom = dmUtilities.RollDice("1d20");
                if (randomGoodRoom <= 2)
                {
                    // The vault, hall, market and arena builders stamp a separate room elsewhere;
                    // if that fails they return false and this secret room gets no content.
                    BuildBlingReaperRoom(center);
                }
                else if (randomGoodRoom <= 4)
                {
                    BuildKingChampRoom(center, s);
                }
                else if (randomGoodRoom <= 6)
                {
                    BuildPoolRoom(center);
                }
                else if (randomGoodRoom <= 8)
                {
                    BuildDungeonBookshopMerchant(center, s);
                }
                else if (randomGoodRoom <= 12)
                {
                    BuildHallOfChampions(center);
                }
                else if (randomGoodRoom <= 17)
                {
                    BuildBeeMarketplace(center);
                }
                else if (randomGoodRoom <= 20)
                {
                    BuildPrebakedMonsterParty(center);
                }
            }

            return true;
        }

        /// <summary>
        /// Positions a plain room so its door tile sits on one edge away from the corners, then
        /// builds it if the interior is clear. For CD_E with height 8 the Y offset is -(RandomInt()
        /// % 6 + 1), so the door lands on the smallest-X edge 1 to 6 rows past the corner. CD_W
        /// puts the door on the largest-X edge, CD_N on the largest-Y edge and CD_S on the
        /// smallest-Y edge.
        /// </summary>
        protected virtual bool TryToBuildRoom(CompassDirection dir, LocValue doorLocation, int iWidth, int iHeight, ref dmDungeonRoom seedRoom, bool bIsSecretRoom)
        {            
            Vector2 offset = new Vector2();
            if (dir == CompassDirection.CD_N)
            {
                offset.X = -1 * (dmUtilities.RandomInt() % (iWidth - 2) + 1);
                offset.Y = (iHeight - 1) * -1;
            }
            if (dir == CompassDirection.CD_S)
            {
                offset.X = -1 * (dmUtilities.RandomInt() % (iWidth - 2) + 1);
                offset.Y = 0;
            }
            if (dir == CompassDirection.CD_E)
            {
                offset.X = 0;
                offset.Y = -1 * (dmUtilities.RandomInt() % (iHeight - 2) + 1);
            }
            if (dir == CompassDirection.CD_W)
            {
                offset.X = (iWidth - 1) * -1;
                offset.Y = -1 * (dmUtilities.RandomInt() % (iHeight - 2) + 1);
            }

            LocValue topLeftCorner = doorLocation + offset;

            WorldTile w = null;

            // Clear check
            for (int i = topLeftCorner.X + 1; i < topLeftCorner.X + iWidth - 1; i++)
            {
                // Only the interior is checked, so the new room's ring may overlap existing seeds
                // or walls. Any interior tile that is off the map, clipped, already used or
                // protected fails the attempt before anything changes.
                for (int j = topLeftCorner.Y + 1; j < topLeftCorner.Y + iHeight - 1; j++)
                {
                    w = GetTile(i, j);
                    if (w == null || w.bClipped || w.iTerrain != TerrainType.TT_DUNGEON_BASE || w.bPreventDungeonExpansion)
                    {
                        return false;
                    }
                }
            }


            // Secret rooms reuse this placement and fit check, then take a separate path.
            if (bIsSecretRoom)
            {
                return TryToBuildSecretRoom(dir, doorLocation, topLeftCorner, iWidth, iHeight, ref seedRoom);
            }

            dmDungeonRoom room = new dmDungeonRoom();
            room.iRoomID = iRoomCount;
            // BuildRoom runs before the room is appended; iRoomCount is both its id and the list
            // index it is about to take.
            BuildRoom(topLeftCorner.X, topLeftCorner.Y, iWidth, iHeight, theGame, TerrainType.TT_FLOOR, ref room);

            ListOfRooms.Add(room);
            iRoomCount++;

            // Add door
            SeedTiles.Remove(GetTile(doorLocation));
            // The seed becomes the door between the new room and the seed's room.
            CreateDoorAtLocation(GetTile(doorLocation), theGame);
            room.doorsInRoom.Add(GetTile(doorLocation).iTileID);
            RecordConnectionBetweenRooms(room.iRoomID, seedRoom.iRoomID);
            return true;
        }

        /// <summary>
        /// Checks whether a hallway can run from the seed along dir. Each step's tile and both side
        /// tiles must be TT_DUNGEON_BASE, which leaves room for the side seeds. otherAxis swaps
        /// dir's vector components and takes absolute values, so east (1,0) gives (0,1).
        /// </summary>
        protected bool IsClearSpaceForHallway(CompassDirection dir, LocValue startLocation, ref int iDesiredLength)
        {
            // Locate portions of the stem that will be interesting
            Vector2 otherAxis;
            otherAxis = new Vector2();
            otherAxis.X = Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).Y);
            otherAxis.Y = Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).X);

            LocValue loc = startLocation;
            bool bProbationaryPeriod = false;

            WorldTile pt = GetTile(loc);
            // A seed on protected ground cannot start a hallway.
            if (pt.bPreventDungeonExpansion) return false;

            // Meeting a wall or seed at step 2 or later starts a probation step. With a desired
            // length of 10 and a wall at i = 3, four tiles out, the tile beyond it at i = 4 and
            // its two sides must all be unprotected wall or seed; iDesiredLength then becomes 3,
            // so the hallway stops just before the wall. Anything else in the way, or any block at
            // steps 0 and 1, fails.
            for (int i = 0; i < iDesiredLength; i++)
            {
                loc += dmUtilities.GetVectorFromCompassDirection(dir);
                WorldTile wt = GetTile(loc);
                if (wt == null || wt.bPreventDungeonExpansion) return false;

                // Handle the tiny case where we just need to stick a room seed or wall next to a door
                if (bProbationaryPeriod)
                {
                    wt = GetTile(loc);
                    if (wt.bPreventDungeonExpansion || (!wt.IsWall() && wt.iTerrain != TerrainType.TT_DUNGEON_EXPANSION_SEED)) return false;

                    wt = GetTile(loc + otherAxis);
                    if (wt.bPreventDungeonExpansion || (!wt.IsWall() && wt.iTerrain != TerrainType.TT_DUNGEON_EXPANSION_SEED)) return false;

                    wt = GetTile(loc - otherAxis);
                    if (wt.bPreventDungeonExpansion || (!wt.IsWall() && wt.iTerrain != TerrainType.TT_DUNGEON_EXPANSION_SEED)) return false;

                    iDesiredLength = i - 1;
                    return true;
                }

                if (!IsTileOfType(loc, TerrainType.TT_DUNGEON_BASE))
                {
                    if (i < 2)
                    {
                        // Hallways that run into a wall before they start are invalid
                        return false;
                    }

                    if (IsTileOfType(loc, TerrainType.TT_WALL) || IsTileOfType(loc, TerrainType.TT_DUNGEON_EXPANSION_SEED))
                    {
                        bProbationaryPeriod = true;
                        // Hallways that run into the end of another hallway, or a wall are acceptable
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (!IsTileOfType(loc + otherAxis, TerrainType.TT_DUNGEON_BASE))
                    {
                        // We can skip checking that second tile is viable
                        return false;
                    }
                    if (!IsTileOfType(loc - otherAxis, TerrainType.TT_DUNGEON_BASE))
                    {
                        // We can skip checking that second tile is viable
                        return false;
                    }
                }
            }
            // Reaching the full length with clear space keeps the requested length.
            return true;
        }


        /// <summary>
        /// Carves the hallway that IsClearSpaceForHallway approved. The seed becomes a door, and
        /// each step tile becomes TT_HALLWAY owned by iRoomID, the seed's room, so halls get no
        /// ListOfRooms entry and their connections count as that room's. The two side tiles become
        /// seeds, and a dmDungeonHall records the bounding box from the door tile to the last tile.
        /// </summary>
        protected virtual bool GenerateHallway(CompassDirection dir, LocValue startLocation, int iDesiredLength, int iRoomID)
        {
            // Locate portions of the stem that will be interesting
            Vector2 otherAxis;
            otherAxis = new Vector2();
            otherAxis.X = Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).Y);
            otherAxis.Y = Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).X);

            LocValue loc = startLocation;

            // Consume the seed tile space
            SeedTiles.Remove(GetTile(startLocation));
            CreateDoorAtLocation(GetTile(startLocation), theGame);

            for (int i = 0; i < iDesiredLength; i++)
            {
                loc += dmUtilities.GetVectorFromCompassDirection(dir);                

                WorldTile w = GetTile(loc);

                WorldTile w2 = GetTile(loc + otherAxis);
                WorldTile w3 = GetTile(loc - otherAxis);

                w.iOwningRoom = iRoomID;
                ChangeTileToArchetype(ref w, TerrainType.TT_HALLWAY, true);
                // The ref overload has no terrain check; IsClearSpaceForHallway confirmed these
                // side tiles as TT_DUNGEON_BASE.
                MarkAsExpansionSeed(ref w2, iRoomID);
                MarkAsExpansionSeed(ref w3, iRoomID);
            }

            dmDungeonHall thisHall = new dmDungeonHall();

            // Orders the corners so NWCorner holds the smaller coordinate on each axis whichever
            // way the hall ran, since ClearHallway loops from NWCorner to SECorner.
            if (loc.X > startLocation.X)
            {
                thisHall.NWCorner.X = startLocation.X;
                thisHall.SECorner.X = loc.X;
            }
            else
            {
                thisHall.NWCorner.X = loc.X;
                thisHall.SECorner.X = startLocation.X;
            }
            if (loc.Y > startLocation.Y)
            {
                thisHall.NWCorner.Y = startLocation.Y;
                thisHall.SECorner.Y = loc.Y;
            }
            else
            {
                thisHall.NWCorner.Y = loc.Y;
                thisHall.SECorner.Y = startLocation.Y;
            }
            
            ListOfHalls.Add(thisHall);


            // Catch the odd-ball where we are advancing into a freshly made mini-room that isn't really necessary            
            loc += dmUtilities.GetVectorFromCompassDirection(dir);            
            // The tile one step past the end decides the finish. If it belongs to a room with an
            // id above 0, the rooms are linked and the last hallway tile gets a door. Otherwise
            // that tile and its two sides become seeds wherever they are still base, so growth can
            // continue from the hall's end.
            if (GetTile(loc).iOwningRoom > 0)
            {
                RecordConnectionBetweenRooms(iRoomID, GetTile(loc).iOwningRoom);               
                CreateDoorAtLocation(GetTile(loc - dmUtilities.GetVectorFromCompassDirection(dir)), theGame);
            }
            else
            {
                // Finish up!
                // If we did not combine rooms, tiles are seeds!
                MarkAsExpansionSeed(loc, iRoomID);
                MarkAsExpansionSeed(loc + otherAxis, iRoomID);
                MarkAsExpansionSeed(loc - otherAxis, iRoomID);
            }

            return true;
        }


        /// <summary>
        /// Sets iOwningRoom to -1 over the hall's inclusive bounding box, door tile included; tiles
        /// outside the map are skipped.
        /// </summary>
        protected void ClearHallway(dmDungeonHall hall)
        {
            for (int i = hall.NWCorner.X; i <= hall.SECorner.X; i++)
            {
                for (int j = hall.NWCorner.Y; j <= hall.SECorner.Y; j++)
                {
                    WorldTile w = GetTile(i, j);
                    if (w != null)
                    {
                        w.iOwningRoom = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every unclipped wall tile whose neighbours include two different rooms, passing
        /// true so that walls next to a door are rejected.
        /// </summary>
        protected List<WorldTile> FindWallTilesThatCouldConnectTwoRooms(bool bNoDiagonals)
        {
            List<WorldTile> vlp = new List<WorldTile>();
            int firstRoom;
            int secondRoom;
            foreach (WorldTile wt in worldTileData)
            {
                if (wt.IsWall() && !wt.bClipped && IsTileNeighboredByMoreThanOneRoom(wt, true, bNoDiagonals, out firstRoom, out secondRoom))
                {
                    vlp.Add(wt);
                }
            }
            return vlp;
        }

        /// <summary>
        /// Scans neighbours from CD_N, taking every direction value, or every second one when
        /// bNoDiagonals is set. Returns true once a second distinct room id above 0 appears:
        /// neighbours owned by 3, 3 and 5 give iFirstRoom 3 and iSecondRoom 5. Room 0 and unowned
        /// tiles are ignored.
        /// </summary>
        protected bool IsTileNeighboredByMoreThanOneRoom(WorldTile wt, bool bRejectTilesAdjacentToDoors, bool bNoDiagonals, out int iFirstRoom, out int iSecondRoom)
        {
            iFirstRoom = -1;
            iSecondRoom = -1;
            int iIterator = bNoDiagonals ? 2 : 1;
            bool bEligible = false;
            for (CompassDirection cd = CompassDirection.CD_N; (int)cd <= 8; cd = cd + iIterator)
            {
                WorldTile wt2 = GetTileNeighbor(wt, cd);
                if (wt2 != null)
                {
                    if (bRejectTilesAdjacentToDoors)
                    {
                        // bAdjacentsToDoor is cleared when this neighbour holds any dmDoor, and
                        // that rejects the whole tile at once.
                        bool bAdjacentsToDoor = true;
                        foreach (dmActor da in wt2.ContainedObjects())
                        {
                            if (da is dmDoor)
                            {
                                bAdjacentsToDoor = false;
                            }
                        }
                        if (bRejectTilesAdjacentToDoors && !bAdjacentsToDoor)
                        {
                            return false;
                        }
                    }
                    // Only non-wall, unclipped, non-base neighbours count toward rooms.
                    if (!wt2.IsWall() && !wt2.bClipped && wt2.iTerrain != TerrainType.TT_DUNGEON_BASE)
                    {
                        // We've hit an interesting bit, let's see if this is a room we haven't seen yet.
                        if (wt2.iOwningRoom > 0 && wt2.iOwningRoom != iFirstRoom)
                        {
                            // iFirstRoom starts at -1, so a value above 0 means a first room has
                            // already been seen.
                            if (iFirstRoom > 0)
                            {
                                iSecondRoom = wt2.iOwningRoom;
                                bEligible = true;
                            }
                            else
                            {
                                iFirstRoom = wt2.iOwningRoom;
                            }
                        }
                    }
                }
            }
            return bEligible;
        }
    }
}
