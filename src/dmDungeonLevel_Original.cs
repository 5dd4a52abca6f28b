/*
 * Generates a rooms-and-hallways dungeon on a square map whose side is eight tiles per planned
 * room. Rooms are dropped at random free spots, and each room gets one to four doors cut into wall
 * tiles. Each unused door is then pathed by hallway to the nearest room that is not yet linked and
 * has few connections. Hallways are walled in, stairs placed, and every room except the up-stair
 * room is stocked with monsters and chests. The deepest floor gets no down stair and a quest chest
 * instead. Room IDs equal their list index, which the hallway pass relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    public class dmDungeonLevel_Original : dmDungeonLevel
    {
        /// <summary>
        /// Rolls 6 to 17 planned rooms for a non-negative RandomInt and sizes the world as a
        /// square; 10 rooms gives 80 by 80. The base initialisation runs afterwards.
        /// </summary>
        public override void InitializeFromData(dmGame theGame)
        {
            iRoomCount = 6 + (dmUtilities.RandomInt() % 12);
            iWorldSizeX = iRoomCount * 8;
            iWorldSizeY = iRoomCount * 8;
            InitializeWorld(iWorldSizeX, iWorldSizeY, "dungeon", theGame);

            ListOfRooms = new List<dmDungeonRoom>();

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, String strAreaName, int _floorNum, String strGenData, int iBaseThreat)
        {                       
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            genData = (dmAreaData)theGame.GetGenerationDataArchetype(strGenData);
            dunData = genData as dmDungeonData;

            floorNum = _floorNum;

            SetThreatLevel(iBaseThreat);

            // This must precede the tile fill, since it is what sizes the world.
            InitializeFromData(theGame);

            levelName = strAreaName;
            saveName = levelName.Replace(' ', '_');
            saveName = saveName + "_F_" + floorNum.ToString();

            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype("dungeon_base");
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
            }

            int iCurrentRoomNum = 0;
            int iWatchdog = 0;

            // The watchdog counts consecutive failed placements and resets on success; after 1000
            // misses in a row, the level keeps however many rooms it has.
            while (iCurrentRoomNum < iRoomCount && iWatchdog < 1000)
            {
                int iXLimit = iWorldSizeX - 8;
                int iYLimit = iWorldSizeY - 8;

                // The size range shrinks as rooms are placed: room 0 rolls 5 to 16, room 6 rolls 5
                // to 10, and from room 11 on the divisor is 1, so each side is 5.
                int iWidth = 5 + (dmUtilities.RandomInt() % Math.Max(12 - iCurrentRoomNum, 1));
                int iHeight = 5 + (dmUtilities.RandomInt() % Math.Max(12 - iCurrentRoomNum, 1));

                // The origin starts at 4 and keeps x + width at most size - 6; for example, a
                // 48-wide map with width 16 gives x in 4..26.
                int iXPos = 4 + (dmUtilities.RandomInt() %( iXLimit - iWidth - 1));
                int iYPos = 4 + (dmUtilities.RandomInt() % (iYLimit - iHeight - 1));
                
                iWatchdog++;

                // Tests the room plus a one-tile margin on every side.
                if (CheckForFreeArea(iXPos - 1, iYPos - 1, iWidth + 2, iHeight + 2, false))
                {
                    dmDungeonRoom newRoom = new dmDungeonRoom();

                    newRoom.roomCenter.X = iXPos + (iWidth / 2);
                    newRoom.roomCenter.Y = iYPos + (iHeight / 2);

                    newRoom.NWCorner.X = iXPos;
                    newRoom.NWCorner.Y = iYPos;
                    newRoom.SECorner.X = iXPos + iWidth;
                    newRoom.SECorner.Y = iYPos + iHeight;

                    newRoom.roomWidth = iWidth;
                    newRoom.roomHeight = iHeight;

                    BuildRoom(iXPos, iYPos, iWidth, iHeight, theGame, TerrainType.TT_FLOOR, ref newRoom);
                    // This is overwritten for each room placed, so the start ends one tile in from
                    // the origin corner of the last room.
                    startLocation.X = iXPos + 1;
                    startLocation.Y = iYPos + 1;

                    ListOfRooms.Add(newRoom);
                    // IDs match list positions, which the ListOfRooms[iTargetRoom] lookup below
                    // depends on.
                    newRoom.iRoomID = iCurrentRoomNum;
                    iCurrentRoomNum++;

                    iWatchdog = 0;
                }
            }

            foreach (dmDungeonRoom d in ListOfRooms)
            {
                int iExtraRoomsToDeclare = 0;
                // Rolls 0 to 19: below 5 gives 1 door, 5 to 14 gives 2, 15 to 18 gives 3, and 19
                // gives 4.
                int iDoorExtractionChance = dmUtilities.RandomInt() % 20;

                if (iDoorExtractionChance < 5)
                    iExtraRoomsToDeclare = 1;
                else if (iDoorExtractionChance < 15)
                    iExtraRoomsToDeclare = 2;
                else if (iDoorExtractionChance < 19)
                    iExtraRoomsToDeclare = 3;
                else
                {
                    iExtraRoomsToDeclare = 4;
                }

                int iDoorsBuilt = 0;

                // The do-while gives every room at least one door, which later ensures a closest
                // door is found in any target room.
                do
                {
                    int iRandomTile = dmUtilities.RandomInt() % d.tilesInRoom.Count;
                    WorldTile t1 = GetTile(d.tilesInRoom[iRandomTile]);

                    if (t1 != null && t1.iTerrain == TerrainType.TT_WALL)
                    {
                        int iWallRebuildMask = 0;

                        // Checks the four even compass directions and adds 2 to the power a for
                        // each wall neighbour, so the values are 1, 4, 16 and 64.
                        for (int a = 0; a < 8; a += 2)
                        {
                            Microsoft.Xna.Framework.Vector2 v = dmUtilities.GetVectorFromCompassDirection((CompassDirection)a);
                            WorldTile checkTile = GetTile(t1.Location.X + (int)v.X, t1.Location.Y + (int)v.Y);

                            if(checkTile != null && checkTile.iTerrain == TerrainType.TT_WALL)
                            {
                                iWallRebuildMask += (int)Math.Pow(2.0f, a);
                            }
                        }

                        // A wall becomes a door only when its wall neighbours are exactly
                        // directions 0 and 4 (1 + 16 = 17) or exactly 2 and 6 (4 + 64 = 68), with
                        // non-wall tiles on the other two sides.
                        if(iWallRebuildMask == 17 || iWallRebuildMask == 68)
                        {
                            // The tile is replaced by a door tile, so it is no longer a wall if
                            // picked again.
                            AddDoorToRoom(t1, d, theGame);
                            iDoorsBuilt++;
                        }
                    }

                } while (iDoorsBuilt < iExtraRoomsToDeclare);
            }

            foreach (dmDungeonRoom d in ListOfRooms)
            {
                foreach (int iNum in d.tilesInRoom)
                    worldTileData[iNum].bExplored = false;
            }

            foreach (dmDungeonRoom d in ListOfRooms)
            {
                foreach (int iDoor in d.doorsInRoom)
                {
                    // See if we used this door for anything
                    if (GetTile(iDoor).iTimesUsedAsDungeonDoorway == 0)
                    {
                        int iTargetRoom = -1;
                        double fSmallestDistance = double.MaxValue;

                        // Finds the smallest cap k such that some room has fewer than k
                        // connections; counts {1, 1, 2} give k = 2. k is taken over all rooms,
                        // including this one and those already linked to it, so the search below
                        // can still find nothing.
                        int iMaxAllowedConnectedRooms = 0;
                        bool bFoundOne = false;
                        while (!bFoundOne)
                        {
                            iMaxAllowedConnectedRooms++;

                            foreach (dmDungeonRoom potentialTarget in ListOfRooms)
                            {
                                if (potentialTarget.connectedRooms.Count < iMaxAllowedConnectedRooms)
                                    bFoundOne = true;
                            }
                        }

                        foreach (dmDungeonRoom potentialTarget in ListOfRooms)
                        {
                            // Picks the nearest other room by squared centre distance that is not
                            // yet linked to this one and is under the cap.
                            if (potentialTarget.iRoomID != d.iRoomID && !d.connectedRooms.Contains(potentialTarget.iRoomID) && potentialTarget.connectedRooms.Count < iMaxAllowedConnectedRooms)
                            {
                                double fDistance = d.roomCenter.SquareDistanceFrom(potentialTarget.roomCenter);
                                if (fDistance < fSmallestDistance)
                                {
                                    iTargetRoom = potentialTarget.iRoomID;
                                    fSmallestDistance = fDistance;
                                }
                            }
                        }

                        // Now I have the 'best' match - try to generate a path to it
                        if (iTargetRoom != -1)
                        {
                            dmDungeonRoom target = ListOfRooms[iTargetRoom];

                            int iEndDoor = 0;
                            int iShortestDistance = int.MaxValue;
                            int closestDoor = -1;

                            // Chooses the target's door nearest this door by squared distance;
                            // only that door is consumed, so the target's other doors can still
                            // start their own hallways.
                            foreach (int it in target.doorsInRoom)
                            {
                                if (GetTile(iDoor).Location.SquareDistanceFrom(GetTile(it).Location) < iShortestDistance)
                                {
                                    closestDoor = it;
                                    iShortestDistance = GetTile(iDoor).Location.SquareDistanceFrom(GetTile(it).Location);
                                }                            
                            }

                            iEndDoor = closestDoor;

                            // Only a found path records the link both ways and marks both doors
                            // used, so the later pass over the target's door skips it. A failed
                            // path leaves this door unused.
                            if (GenerateHallwayFromRoomToRoom(d, target, theGame, iDoor, iEndDoor))
                            {
                                d.connectedRooms.Add(target.iRoomID);
                                target.connectedRooms.Add(d.iRoomID);
                                worldTileData[iEndDoor].iTimesUsedAsDungeonDoorway++;
                                worldTileData[iDoor].iTimesUsedAsDungeonDoorway++;
                            }
                        }

                    }
                }
            }
            

            // Once all hallways exist, any base tile among the eight neighbours of a hallway tile
            // becomes wall, lining every hallway.
            for (int i = 0; i < iMaxTiles; i++)
            {
                if (worldTileData[i].iTerrain == TerrainType.TT_HALLWAY)
                {
                    LocValue l = worldTileData[i].Location;

                    for (int x = -1; x < 2; x++)
                        for (int y = -1; y < 2; y++)
                        {
                            WorldTile t = GetTile(l.X + x, l.Y + y);

                            if (t != null && t.iTerrain == TerrainType.TT_DUNGEON_BASE)
                                ChangeTileToArchetype(l.X + x, l.Y + y, TerrainType.TT_WALL, true);
                        }
                }
            }

            // This room gets the up stairway and is skipped when monsters and chests are stocked.
            dmDungeonRoom hasChestRoom = ListOfRooms[dmUtilities.RandomInt() % ListOfRooms.Count];                                    

            LocValue foundSpot = hasChestRoom.GetFreeSpaceInRoom(this);
            BuildUpStairway(foundSpot);

            dmDungeonRoom downStairRoom;
            LocValue downStairLocation;
            //Remove down stairway if this is the deepest level
            if (floorNum != myGDE.numFloors)
            {
                downStairRoom = ListOfRooms[dmUtilities.RandomInt() % ListOfRooms.Count];
                downStairLocation = downStairRoom.GetFreeSpaceInRoom(this);

                BuildDownStairway(downStairLocation);
            }
            else
            {
                stairsDown = null;
            }

            foreach (dmDungeonRoom d in ListOfRooms)
            {
                if (d != hasChestRoom)
                {
                    // Each room gets 1 to 4 monsters; the loop stops early once the room reports
                    // no free space.
                    int iMonstersToGenerate = 1 + (dmUtilities.RandomInt() % 4);

                    LocValue roomCenter = d.GetFreeSpaceInRoom(this);

                    while (roomCenter.IsValid() && iMonstersToGenerate > 0)
                    {
                        dmMonster newMonster;
                        // A roll of 0 to 3 spawns scrobold (4 in 12), 4 to 6 spawns giant_bee (3
                        // in 12), and 7 to 11 spawns green_slime (5 in 12).
                        int iMonsterToGenerate = dmUtilities.RandomInt() % 12;

                        if (iMonsterToGenerate < 4)
                        {
                            newMonster = theGame.SpawnActorFromArchetype("scrobold") as dmMonster;
                        }
                        else if (iMonsterToGenerate < 7)
                        {
                            newMonster = theGame.SpawnActorFromArchetype("giant_bee") as dmMonster;
                        }
                        else if (iMonsterToGenerate < 10)
                        {
                            newMonster = theGame.SpawnActorFromArchetype("green_slime") as dmMonster;
                        }
                        else
                        {
                            newMonster = theGame.SpawnActorFromArchetype("green_slime") as dmMonster;
                        }

                        // A failed spawn does not use up a slot, but a fresh free spot is still
                        // fetched for the next try.
                        if (newMonster != null)
                        {
                            AddObjectToTile(newMonster, GetTile(roomCenter));
                            iMonstersToGenerate--;
                        }

                        roomCenter = d.GetFreeSpaceInRoom(this);
                    }

                    // Each room gets 1 to 3 chests, each on a newly fetched free spot, stopping
                    // the first time none is left.
                    int iChestToGenerate = 1 + (dmUtilities.RandomInt() % 3);

                    for (; iChestToGenerate > 0; iChestToGenerate--)
                    {
                        roomCenter = d.GetFreeSpaceInRoom(this);
                        if (!roomCenter.IsValid())
                            break;

                        dmTreasure newChest = theGame.SpawnActorFromArchetype("standard_treasure") as dmTreasure;

                        // Each chest holds one item drawn evenly from all item archetypes.
                        int iItemToGenerate = dmUtilities.RandomInt() % theGame.itemArchetypes.Count;
                        dmItem it = theGame.SpawnItemFromArchetype(theGame.itemArchetypes[iItemToGenerate].ArchetypeName);
                        // The item and the chest share the same newly fetched free spot.
                        newChest.AssignItem(it, roomCenter);

                        AddObjectToTile(newChest, GetTile(roomCenter));
                        // Chests are added to the game's actor and object lists as well as to
                        // their tile.
                        theGame.allActors.Add(newChest);
                        theGame.allObjects.Add(newChest);
                    }
                }
            }

            if (floorNum == myGDE.numFloors)
            {
                // The quest room is chosen from all rooms, the up-stair room included, and no
                // chest is placed if no free spot is found.
                dmDungeonRoom questRoom = ListOfRooms[dmUtilities.RandomInt() % ListOfRooms.Count];

                LocValue questChestLocation = questRoom.GetFreeSpaceInRoom(this);

                if (questChestLocation.IsValid())
                {
                    dmTreasure newChest = theGame.SpawnActorFromArchetype("standard_treasure") as dmTreasure;

                    dmItem it = theGame.SpawnItemFromArchetype("quest_chest");
                    newChest.AssignItem(it, questChestLocation);
                    AddObjectToTile(newChest, GetTile(questChestLocation));
                    theGame.allActors.Add(newChest);
                    theGame.allObjects.Add(newChest);
                }
            }

            // Clears exploration on every tile after generation, so the level starts unexplored.
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bExplored = false;
            }
        }

        /// <summary>
        /// Overload that paths between the two room centres instead of doors.
        /// </summary>
        public bool GenerateHallwayFromRoomToRoom(dmDungeonRoom startRoom, dmDungeonRoom endRoom, dmGame theGame)
        {
            return GenerateHallwayFromRoomToRoom(startRoom, endRoom, theGame, -1, -1);
        }

        /// <summary>
        /// Paths between the given door tiles, or the room centres when an index is negative, using
        /// a dmHallwayCrawler. Only base tiles on the found path become hallway, so doors and room
        /// floor are left as they are. Returns whether a path was found.
        /// </summary>
        public bool GenerateHallwayFromRoomToRoom(dmDungeonRoom startRoom, dmDungeonRoom endRoom, dmGame theGame, int iBaseRoomDoorToUse, int iEndRoomDoorToUse)
        {
            dmCreature hallwayFinder = new dmHallwayCrawler();

            WorldTile empireStateBuilding = iBaseRoomDoorToUse > -1 ? GetTile(iBaseRoomDoorToUse) : GetTile(startRoom.roomCenter);
            WorldTile hockeyArena = iEndRoomDoorToUse > -1 ? GetTile(iEndRoomDoorToUse) : GetTile(endRoom.roomCenter);

            if (FindBestPath(empireStateBuilding, hockeyArena, ref hallwayFinder, true))
            {
                while (hallwayFinder.currentPath.Count > 0)
                {
                    LocValue nextHallwayTile = hallwayFinder.currentPath.Pop();

                    WorldTile t = GetTile(nextHallwayTile);

                    if (t.iTerrain == TerrainType.TT_DUNGEON_BASE)
                    {
                        ChangeTileToArchetype(ref t, TerrainType.TT_HALLWAY, true);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the tile with a new door tile from index 5 of the dungeon's terrain list,
        /// keeping its ID and location. It removes actors of the index 27 archetype from the old
        /// tile and puts a dunData.doorType actor on the new one. It returns that actor as a
        /// dmDoor, or null if it is not one.
        /// </summary>
        public override dmDoor AddDoorToRoom(WorldTile checkTile, dmDungeonRoom room, dmGame theGame)
        {
            WorldTile newDoor = theGame.CreateTileFromArchetype(dunData.terrainTileTypes[5]);
            newDoor.iTerrain = TerrainType.TT_DOOR;
            newDoor.iTileID = checkTile.iTileID;
            newDoor.Location = checkTile.Location;
            
            foreach (dmActor a in checkTile.ContainedObjects())
            {
                if (a.ArchetypeName == dunData.terrainTileTypes[27])
                {
                    a.RemoveMeFromGame(theGame);
                }
            }

            dmActor newActor = theGame.SpawnActorFromArchetype(dunData.doorType);
            AddObjectToTile(newActor, newDoor);
            // Storing the door tile in worldTileData puts it in the map in place of the old tile;
            // the room, when given, records its index.
            worldTileData[newDoor.iTileID] = newDoor;
            if (room != null)
                room.doorsInRoom.Add(newDoor.iTileID);

            return newActor as dmDoor;
        }
    }
}
