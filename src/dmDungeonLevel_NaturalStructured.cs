using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmDungeonLevel_NaturalStructured: dmDungeonLevel_Structured
	{
        public List<int> hallwayTiles;

        public override void InitializeFromData(dmGame theGame)
        {
            base.InitializeFromData(theGame);
            // Section cap grows with depth: on floor 0 it is 12 + 1d2 (13 or 14); on floor 3 it is
            // 12 + 7d2, so 19 to 26.
            MAX_FLOOR_SECTIONS = 12 + dmUtilities.RollDice((1 +(floorNum * 2)).ToString() +  "d2");
            // Generation stops at the section cap or after this many failed expansions, whichever
            // comes first, so a crowded map cannot loop forever.
            MAX_FAILED_EXPANSIONS = 10000;
            hallwayTiles = new List<int>();
        }

        /// <summary>
        /// Order matters: seeding must come before any random call so the same seed rebuilds the
        /// same level, and InitializeFromData must run after floorNum is set because the section
        /// cap reads it.
        /// </summary>
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            //seed our world generator. We should only do this once - the first time we generate a world. 
            //We can store this seed on our wgWorldData and regenerate it later to lazy-recreate the level instead of storing it in memory or disk.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            theGame = dmUtilities.theGame;
            
            //get the area data from wherever we need it
			genData = (dmAreaData)theGame.GetGenerationDataArchetype(strGenData);
            dunData = (dmDungeonData)genData;

            // The passed game replaces the one read from dmUtilities; only the lookup of
            // generation data above uses the earlier value.
            theGame = _theGame;
            floorNum = _floorNum;
            SetThreatLevel(iBaseThreat);

            levelName = strAreaName;
            InitializeFromData(theGame);

            // Spaces become underscores and the floor number is appended, so "Old Crypt" on floor
            // 3 gives "Old_Crypt_F_3".
            saveName = levelName.Replace(' ', '_');
            saveName = saveName + "_F_" + floorNum.ToString();

            //generate a blank world
            //initialize each tile
            for (int i = 0; i < iMaxTiles; i++)
            {
                // Every tile starts as floor; the border test below then walls off the outer two
                // tiles on each side.
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[(int)TerrainType.TT_FLOOR]);
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = (i % iWorldSizeX);
                worldTileData[i].Location.Y = (int)(i / iWorldSizeX);


               //Build a wall all the way around worldspace to constrain things to the envelope of the world
                if (i % iWorldSizeX < 2 ||
                    i / iWorldSizeY < 2 ||
                    i % iWorldSizeX > (iWorldSizeX - 3) ||
                    i / iWorldSizeY > (iWorldSizeY - 3)
                    )
                {
                    // The border test divides by iWorldSizeY for rows, which only matches the row
                    // index when the world is square.
                    ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
                }
            }//!for Max Tiles

            //get a new room
            int roomWidth = 10;
            int roomHeight = 10;

            int endWidthRange = (iWorldSizeX - roomWidth);
            int endHeightRange = (iWorldSizeY - roomHeight);

            // The modulo keeps the 10x10 first room's corner at least one room width from the
            // right and bottom edges.
            int seedX = dmUtilities.RandomInt() % endWidthRange;
            int seedY = dmUtilities.RandomInt() % endHeightRange;

            dmDungeonRoom firstRoom = new dmDungeonRoom();
            firstRoom.iRoomDepthFromEntrance = 0;
            firstRoom.iRoomID = 0;

            //build the first room
            BuildRoom(seedX, seedY, roomWidth, roomHeight, theGame, TerrainType.TT_FLOOR, ref firstRoom);

            //log the room
            ListOfRooms.Add(firstRoom);
            iRoomCount = 1;

            int iSectionsSectionsCreated = 0; 
            int iFailedExpansions = 0;

            // A success counts as one section whether it made a room or a hallway, so the number
            // of rooms varies.
            while (iSectionsSectionsCreated < MAX_FLOOR_SECTIONS && iFailedExpansions < MAX_FAILED_EXPANSIONS)
            {
               Boolean bExpandedCorrectly = TryExpanding(false);

               if (bExpandedCorrectly)
               {
                    iSectionsSectionsCreated++;
               }
               else
               {
                   iFailedExpansions++;
               }
            }//! end while loop

            //clear the exploration status off all room tiles
            foreach (dmDungeonRoom room in ListOfRooms)
            {
                foreach (int iRoomTileID in room.tilesInRoom)
                {
                    worldTileData[iRoomTileID].bExplored = false;
                }
            }


            //remove formatives
            for (int i = 0; i < iMaxTiles; i++)
            {
                TerrainType t = worldTileData[i].iTerrain;
                // Expansion seeds left unused, plain walls and base tiles all become final walls,
                // so no working terrain type is left in the map.
                if (t == TerrainType.TT_DUNGEON_EXPANSION_SEED ||
                    t == TerrainType.TT_WALL ||
                    t == TerrainType.TT_DUNGEON_BASE)
                {
                    ChangeTileToArchetype(i, TerrainType.TT_WALL, true);
                }
            }//end remove formatives

            // Stairs go in the first room that allows them; if none allows them, the loop falls
            // back to room 0 instead of running past the list.
            dmDungeonRoom stairwayRoom = ListOfRooms[0];
            int iRoomPlacementIterations = 0;
            while (stairwayRoom.bForbidStairs)
            {
                iRoomPlacementIterations++;
                if (iRoomPlacementIterations >= ListOfRooms.Count)
                {
                    stairwayRoom = ListOfRooms[0];
                    break;
                }
                stairwayRoom = ListOfRooms[iRoomPlacementIterations];
            }//end while( stairwayRoom.bForbidStairs)

            LocValue stairLocationUp = stairwayRoom.GetFreeSpaceInRoom(this);
  
            BuildUpStairway(stairLocationUp);
            //Create a starting point for the level
            DetermineRoomDepth(ref stairwayRoom);
            // Only the last floor of the dungeon skips the down stairs.
            if (floorNum != myGDE.numFloors)
            {
                //find a room at the 'end' of the level
                int iMaxDepth = -1;
                dmDungeonRoom iRoomAtDepth = null;
                for (int i = 0; i < ListOfRooms.Count; i++)
                {
                    // Strict greater-than keeps the first room found at the deepest level, so the
                    // down stairs use the lowest-index deepest room.
                    if (ListOfRooms[i].iRoomDepthFromEntrance > iMaxDepth)
                    {
                        iMaxDepth = ListOfRooms[i].iRoomDepthFromEntrance;
                        iRoomAtDepth = ListOfRooms[i];
                    }
                }

                LocValue stairLocationDown = iRoomAtDepth.GetFreeSpaceInRoom(this);

                //Create a stairway to the downstairs
                BuildDownStairway(stairLocationDown);
            }
            else
            {
                stairsDown = null;
            }
            //Now create something more interesting: put some shit in the level if we can
            int iMaxRoomDepthFound = -1;
            for (int i= 0; i< ListOfRooms.Count; i++)
            {
                if ( ListOfRooms[i].iRoomDepthFromEntrance > iMaxRoomDepthFound)
                {
                    iMaxRoomDepthFound = ListOfRooms[i].iRoomDepthFromEntrance;
                }
            }
            //get all maxroomdepths
            List<dmDungeonRoom> listOfIntendedRooms = new List<dmDungeonRoom>();
            foreach (dmDungeonRoom room in ListOfRooms)
            {
                if (room.iRoomDepthFromEntrance == iMaxRoomDepthFound)
                {
                    listOfIntendedRooms.Add(room);
                }
            }
            //choose a roomdepth
            dmDungeonRoom chosenDepth;
            // The chest goes in a random room among those tied for the greatest depth; this can be
            // the same room as the down stairs.
            if (listOfIntendedRooms.Count > 0)
            {
                chosenDepth = listOfIntendedRooms[dmUtilities.RandomInt() % listOfIntendedRooms.Count];
                //create goal content at that spot
                if (chosenDepth != null)
                {
                    CreateTreasureChestInRoom(chosenDepth, null, null);
                }
            }

            //clear the exploration status off all tiles
            for (int i = 0; i < iMaxTiles; i++)
            {
                // Exploration is cleared a second time across all tiles, since stair and chest
                // placement ran after the first clear.
                worldTileData[i].bExplored = false;
            }
            ListAllRoomConnections();
            listOfCreaturesDuringSpawning = new List<dmCreature>();

            //now design all the rest of the levels

            for (int i= 0; i< ListOfRooms.Count; i++)
            {
                dmDungeonRoom roomToProcess = ListOfRooms[i];
                // Depth 0 is the stair room and rooms with a purpose already hold stairs or the
                // chest, so neither gets extra contents.
                if (roomToProcess.bHasPurpose == false && roomToProcess.iRoomDepthFromEntrance != 0)
                {
                    PopulateRoom(ref roomToProcess, theGame);
                }
            }

            //Add a bit of spawn in the hallways
            for (int i= 0; i < hallwayTiles.Count; i++)
            {
                int hallwayTileID = hallwayTiles[i];
                WorldTile hallTile = GetTile(hallwayTileID);
                //this will prevent spawns from hapeening too close to the point of entry
                if (hallTile.Location.FlatTileDistanceFrom(this.stairsUp[0].Location) >= 20)
                {
                    int iChance = dmUtilities.RollDice("1d30");
                    // Each hallway tile far enough away has a 1 in 30 chance, so a level with 300
                    // such tiles averages about 10 wanderers.
                    if (iChance <= 1)
                    {
                        if (hallTile != null)
                        {
                            SpawnWanderingMonsterAtLocation(hallTile.Location,theGame);
                        }
                    }
                }
            } //end for( hallwayTiles)

            //put a chance for a portal to occur in a shop! maybe
            if (theGame.dungeonMans.iLevel > 1)
            {
                // Chance grows with player level and floor: level 3 on floor 2 gives 20 + 2*5 =
                // 30, and the <= test passes 31 of 100 rolls.
                int iSpawnChancePercentage = 20 + (2 * (theGame.dungeonMans.iLevel + floorNum));
                if (dmUtilities.RandomInt() % 100 <= iSpawnChancePercentage)
                {
                    CreateRandomShopInDungeon(theGame);
                }
            }//!ShopPortal

            ApplyWallAndFloorVariants();
        }//! GenerateWorld()


        protected override void BuildRoom(int iXCorner, int iYCorner, int iWidth, int iHeight, dmGame theGame, TerrainType floorType, ref dmDungeonRoom room)
        {
            // endX and endY are the last column and row of the room's box; the loops stop one
            // short so the edge stays free for the seed ring.
            int endX = iXCorner + iWidth - 1;//- 1 because we expect a wall around the 'end'
            int endY = iYCorner + iHeight - 1; //-1 because we expect a wall around the 'end'

            for (int iX = iXCorner+1; iX < endX; iX++)
            {
                //X cutoffs for this X value
                int startX = (iX - (dmUtilities.RandomInt() % 4) + 2);
                int currentEndX = endX - (dmUtilities.RandomInt() % 4) + 2;
                // Overlapping random spans stamp floor over a blob near the box, giving the cave
                // shape; one tile can be added to tilesInRoom more than once.
                for (int jXPos = startX; jXPos < currentEndX; jXPos++)
                {
                    for (int iY = iYCorner + 1; iY < endY; iY++)
                    {
                        //Y cutoffs for this Y value
                        int startY = (iY - (dmUtilities.RandomInt() % 4 )+2);
                        int currentEndY = endY - (dmUtilities.RandomInt() % 4 )+2;

                        for (int kYPos = startY; kYPos < currentEndY; kYPos++)
                        {
                            //create a floor by this tile
                            WorldTile thisTile = GetTile(jXPos, kYPos);
                            if (thisTile != null)
                            {
                                ChangeTileToArchetype(ref thisTile, floorType, true);
                                if (room != null)
                                {
                                    thisTile.iOwningRoom = room.iRoomID;
                                    room.tilesInRoom.Add(thisTile.iTileID);
                                }
                            }//!if this tile isn't null in JKorner iteration
                        }//!For iYPos (KYPos)
                    }//end for iHeight
                }//end for iWidth (Jxpos)
            }//end for X Value of whole room

            room.roomHeight = iHeight;
            room.roomWidth = iWidth;
            room.NWCorner.X = iXCorner;
            room.NWCorner.Y = iYCorner;
            room.SECorner.X = iXCorner + iWidth - 1;
            room.SECorner.Y = iYCorner + iHeight - 1;

            // Integer halving puts the center of a 10-wide room at corner + 5.
            room.roomCenter.X = (int)(iXCorner + iWidth / 2);
            room.roomCenter.Y = (int)(iYCorner + iHeight / 2);

            int endCX = iXCorner + iWidth - 1;
            int endCY = iYCorner + iHeight - 1;
            // The whole outer ring of the box becomes expansion seeds owned by this room, so
            // growth can branch from any side.
            for (int i = iXCorner; i <= endCX; i++ )
            {
                //Seed all the columns
                MarkAsExpansionSeed(i, iYCorner, room.iRoomID);
                MarkAsExpansionSeed(i, endCY, room.iRoomID);
            }

            for (int i= iYCorner; i <= endCY; i++)
            {
                //Seed all the Rows
                MarkAsExpansionSeed(iXCorner, i, room.iRoomID);
                MarkAsExpansionSeed(endCX, i, room.iRoomID);
            }
            room.bRoomHasAmbientLight = false;
        }//!BuildRoom()

        protected override Boolean TryExpanding(Boolean b)
        {
            //selects a tile somewhere in our seedtiles 
            WorldTile seedTile = SeedTiles[dmUtilities.RandomInt() % SeedTiles.Count];
            WorldTile curTile = GetTile(seedTile.Location);
            // The room is looked up by iOwningRoom as a list index, which relies on room IDs
            // matching their positions in ListOfRooms.
            dmDungeonRoom roomAssignedToTile = ListOfRooms[curTile.iOwningRoom];

            //Create a hallway
            CompassDirection expansionDir =
                (CompassDirection)((dmUtilities.RandomInt() % 4) * 2);
            LocValue fTileLoc = curTile.Location;

            // Hallway length is 15 to 104 tiles.
            int roomDepth = 15 + dmUtilities.RandomInt() % 90;

            // About 2 in 10 tries attempt a room of 4d6 by 4d6 (4 to 24 per side); the rest dig a
            // hallway.
            if (dmUtilities.RandomInt() % 10 < 2)
            {
                int iRoomWidth= dmUtilities.RollDice("4d6");
                int iRoomHeight = dmUtilities.RollDice("4d6");
                 return TryToBuildRoom(expansionDir, fTileLoc, iRoomWidth, iRoomHeight, ref roomAssignedToTile, false);
            }

            //return sucess or failure
            return GenerateHallway(expansionDir, fTileLoc, roomDepth, roomAssignedToTile.iRoomID);        
        }//!TryExpanding()

         protected override Boolean TryToBuildRoom(CompassDirection dir, LocValue doorLocation, int iWidth, int iHeight, ref dmDungeonRoom seedRoom, Boolean bDebug)
        {
            //Determine how to get the NorthWest corner of a room from the doorLocation
            Vector2 vCorner = new Vector2(0,0);
            //Start our room from the door location
            if (dir == CompassDirection.CD_N)
            {
                //Now confine it between the dMin and dMax ranges
                //ex : 1-roomwidth = 1-7
                //door is at D4
                //we can range between 1 and 7 for an entrance point
                 
                vCorner.X = ( -1 * ((dmUtilities.RandomInt() % (iWidth - 2)) +1 ));

                // For north the room sits wholly above the door, so the door is on its bottom row.
                vCorner.Y = (iHeight-1) * -1 ;
            }

            
            if (dir == CompassDirection.CD_S)
            {
                vCorner.X = ( -1 * ((dmUtilities.RandomInt() % (iWidth - 2)) +1 ));
                vCorner.Y = 0;
            }


            if (dir == CompassDirection.CD_E)
            {
                vCorner.X = 0;
                vCorner.Y = ( -1 * ((dmUtilities.RandomInt() % (iHeight - 2)) +1 ));
            }


            if (dir == CompassDirection.CD_W)
            {
                vCorner.X = ((iWidth-1) * -1);
                vCorner.Y= ( -1 * ((dmUtilities.RandomInt() % (iHeight - 2)) +1 ));
            }

            LocValue newLocation = doorLocation + vCorner;
            // Only the interior must lie inside the world; overlap with existing floor is allowed,
            // and a room that would leave the world fails without changes.
            for(int i = newLocation.X+1; i < newLocation.X+iWidth-1; i++)
            {
                for(int j = newLocation.Y+1; j < newLocation.Y+iHeight-1; j++)
                {
                    if (this.GetTile(i, j) == null)
                    {
                        return false;
                    }
                }
            }
            //! we're all good because we passed the tile check

            dmDungeonRoom newRoom = new dmDungeonRoom();
            // The new ID equals the room count before adding, which keeps IDs equal to list
            // indexes.
            newRoom.iRoomID = iRoomCount;
            BuildRoom(newLocation.X, newLocation.Y, iWidth, iHeight, this.theGame, TerrainType.TT_FLOOR, ref newRoom);
            
            ListOfRooms.Add(newRoom);
            iRoomCount++;

            RecordConnectionBetweenRooms(newRoom.iRoomID, seedRoom.iRoomID);
            return true;
        }//!TryToBuildRoom()

        protected override Boolean GenerateHallway(CompassDirection dir, LocValue startLocation, int iDesiredLength, int iRoomID)
        {
            //t is used to compute east and west widening amounts
            Vector2 t; 
             //|x| = y, |y| = x

            t.X = Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).Y);
            t.Y = Math.Abs(dmUtilities.GetVectorFromCompassDirection(dir).X);

            //Keeps track of our updated location
            LocValue currentLocation = startLocation;


             int iSucessfullyBuiltLength = 0;
             for (int i = 0; i < iDesiredLength; i++)
             {
                 //Update our location marker
                  currentLocation = currentLocation + dmUtilities.GetVectorFromCompassDirection(dir);

                 //Get the tile at the location
                 WorldTile workingTile = this.GetTile(currentLocation);

                 if (workingTile != null)
                 {
                     //Mark the most relevant room we're next to 
                     //Does this directly bypass the walls?
                     if (workingTile.iOwningRoom > 0)
                     {
                         RecordConnectionBetweenRooms(iRoomID, GetTile(currentLocation).iOwningRoom);

                     }//!end if TileOwningRoom > 0

                     ChangeTileToArchetype(ref workingTile, TerrainType.TT_HALLWAY, true);
                     // Every centre tile becomes a seed so later expansions can branch from the
                     // hallway; widening tiles do not.
                     MarkAsExpansionSeed(ref workingTile, iRoomID);
                     workingTile.iOwningRoom = iRoomID;
                     // The Contains check avoids duplicates where hallways cross, at the cost of a
                     // linear scan each time.
                     if (!hallwayTiles.Contains(workingTile.iTileID))
                     {
                         hallwayTiles.Add(workingTile.iTileID);
                     }
                     

                     //make sure there's more stuff to the left
                     int r = 1 + dmUtilities.RandomInt() % 3;

                     for (; r > 0; r--)
                     {
                         //widen it to the left
                         LocValue widenLocation = currentLocation + (t * r);

                         WorldTile wideTile = GetTile(widenLocation);

                         if (wideTile != null)
                         {
                             ChangeTileToArchetype(ref wideTile, TerrainType.TT_HALLWAY, true);
                             wideTile.iOwningRoom = iRoomID;
                             if (!hallwayTiles.Contains(wideTile.iTileID))
                             {
                                 hallwayTiles.Add(wideTile.iTileID);
                             }
                             
                         }//!wideTile != null
                     }//!left wide check loop

                     //widen it to the right by some r value
                     r = 1 + dmUtilities.RandomInt() % 3;

                     for (; r > 0; r--)
                     {
                         //widen it to the right
                         LocValue widenLocation = currentLocation - (t * r);

                         WorldTile wideTile = GetTile(widenLocation);

                         if (wideTile != null)
                         {
                             ChangeTileToArchetype(ref wideTile, TerrainType.TT_HALLWAY, true);
                             wideTile.iOwningRoom = iRoomID;
                             if (!hallwayTiles.Contains(wideTile.iTileID))
                             {
                                 hallwayTiles.Add(wideTile.iTileID);
                             }
                         }//!wideTile != null
                     }//!right wide check loop
                 }//! if workingTile != null

                 // Length counts steps even off the map, so a hallway finished to its length
                 // succeeds even if parts went nowhere.
                 iSucessfullyBuiltLength++;

                 // Each step has a 1 in 10 chance to turn right and 1 in 10 to turn left; adding
                 // or subtracting 2 moves one main direction.
                 int iTurn = dmUtilities.RandomInt() % 10;
                 if (iTurn == 0)
                 {
                     dir = (CompassDirection)(dir + 2);
                 }//if turn right

                 if (iTurn == 1)
                 {
                     dir= (CompassDirection)(dir - 2);
                 }//if turn left

                 // Stepping below N wraps to W and past W wraps to N, keeping the direction in the
                 // four main values.
                 if ((int)dir < 0)
                 {
                     dir = CompassDirection.CD_W;
                 }//!we loop back to north -> west

                 if ((int)dir > (int)CompassDirection.CD_W)
                 {
                     dir = CompassDirection.CD_N;
                 }//!we loop back to west -> north

            
             }//end generateHallway loop within iDesiredLength

             if (iSucessfullyBuiltLength >= iDesiredLength)
             {
                 return true;
             }

                return false;
        }//!GenerateHallway()

         public override void MarkAsExpansionSeed(int x, int y, int iRoomNum)
         {
             WorldTile thisTile = GetTile(x, y);
             if (thisTile == null)
             {
                 return;
             }
             MarkAsExpansionSeed(ref thisTile, iRoomNum);
         }//!MarkAsExpansionSeed()

         public override void MarkAsExpansionSeed(ref WorldTile thisTile, int iRoomNum)
         {
             // A tile is seeded only once; a tile already seeded keeps its first owning room.
             if (SeedTiles.Contains(thisTile))
             {
                 return;
             }  
             //We should mark each tile as a possible branch point
             //tiles can own rooms if they are of TT_WALL type
            thisTile.iOwningRoom = iRoomNum;
            SeedTiles.Add(thisTile);
         }//!MarkAsexpansionSeed()

         public override void MarkAsExpansionSeed(LocValue vHere, int iRoomNum)
         {
             WorldTile thisTile = GetTile(vHere);

             if (thisTile == null)
             {
                 return;
             }

             MarkAsExpansionSeed(ref thisTile, iRoomNum);
         }//!MarkAsExpansionSeed()
    }//!class dmDungeonLevel_NaturalStructured()
}//!namespace dungeonmans
