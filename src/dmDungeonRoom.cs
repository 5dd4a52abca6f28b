/*
 * Represents one room of a dungeon level: its tile IDs, corner bounds, doors, connections and
 * flags, plus helpers that choose random tiles in it. WriteToBinaryFile and ReadFromBinaryFile
 * must stay in the same field order, and reading also stamps the owning room and depth onto each
 * listed tile of the level. The door helpers pick a random point on the side of the room that
 * faces a given position. The free-space finders sample random entries of tilesInRoom, up to 10000
 * tries, and return an invalidated LocValue when nothing passes. Virtual hooks let derived room
 * types add setup, post-load and per-hero-position behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DungeonMans
{
    public class dmDungeonRoom : dmObject
    {
        /// <summary>
        /// Stays -1 from init until set; ReadFromBinaryFile takes it from its roomID argument, not
        /// from the stream, so it is never written to the save.
        /// </summary>
        public int iRoomID;//Our own, not plandepth
        /// <summary>
        /// Saved and loaded, and on load copied into iDepthFromCenter of every tile in the room.
        /// </summary>
        public int iRoomDepthFromEntrance;
        /// <summary>
        /// Tile IDs that index the level's tile data. Only GetFreeSpaceInRoom checks for an empty
        /// list; the other two finders use % tilesInRoom.Count, so they need at least one entry.
        /// </summary>
        public List<int> tilesInRoom;
        /// <summary>
        /// Not written by WriteToBinaryFile, and ReadFromBinaryFile does not fill it.
        /// </summary>
        public List<int> doorsInRoom;
        /// <summary>
        /// Also left out of the save data.
        /// </summary>
        public List<int> connectedRooms;
        /// <summary>
        /// Read by ReturnDoorLocBasedOnPositionRelativeTo; not saved.
        /// </summary>
        public LocValue roomCenter;
        /// <summary>
        /// Corners lie on the room's edge rows and columns, since north and west doors take their Y
        /// or X straight from NWCorner.
        /// </summary>
        public LocValue NWCorner;
        public LocValue SECorner;
        /// <summary>
        /// The door helpers take a modulo by roomWidth - 1 or roomHeight - 1, so both sizes must be
        /// greater than 1. Neither is saved.
        /// </summary>
        public int roomWidth;
        public int roomHeight;

        public bool bRoomHasBeenLit;
        public bool bRoomHasAmbientLight;

        public List<dmActor> assignedActors;

        public bool bHasPurpose;          //can't have a purpose before the room is built
        public string strClassNameForSaving; //Allows special rooms to be initialized

        /// <summary>
        /// Saved last, and read back only from saves whose world version is 4 or more.
        /// </summary>
        public bool bForbidStairs;

        public dmDungeonRoom()
        {
            init();
        }

        /// <summary>
        /// Runs from the base constructor, so an override runs before the derived constructor body.
        /// An override should call this one to get the lists allocated.
        /// </summary>
        protected virtual void init()
        {
            tilesInRoom = new List<int>();
            doorsInRoom = new List<int>();
            connectedRooms = new List<int>();
            assignedActors = new List<dmActor>();
            bRoomHasBeenLit = false;
            bRoomHasAmbientLight = false;
            // -1 marks "not yet assigned" for both depth and ID.
            iRoomDepthFromEntrance = -1;
            iRoomID = -1;
            bHasPurpose = false;
            strClassNameForSaving = "";
        }

        public virtual void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {

        }
        public virtual void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
        }

        public virtual void CheckSpecialConditionsBasedOnHeroPosition(dmDungeonLevel owningLevel, dmHero hero)
        {

        }

        /// <summary>
        /// ReadFromBinaryFile reads these values in exactly this order, so any change here must be
        /// mirrored there.
        /// </summary>
        public virtual void WriteToBinaryFile(ref BinaryWriter w)
        {
            w.Write(iRoomDepthFromEntrance);
            w.Write(bRoomHasAmbientLight);

            w.Write(NWCorner.X);
            w.Write(NWCorner.Y);
            w.Write(SECorner.X);
            w.Write(SECorner.Y);

            // The count comes first so the reader knows how many IDs follow.
            w.Write(tilesInRoom.Count);
            for (int i = 0; i < tilesInRoom.Count; i++)
                w.Write(tilesInRoom[i]);

            w.Write(bForbidStairs);
        }

        public virtual void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            iRoomID = roomID;

            iRoomDepthFromEntrance = r.ReadInt32();
            bRoomHasAmbientLight = r.ReadBoolean();

            NWCorner.X = r.ReadInt32();
            NWCorner.Y = r.ReadInt32();
            SECorner.X = r.ReadInt32();
            SECorner.Y = r.ReadInt32();

            // The level's worldTileData must already be loaded, because each ID is used to index
            // it.
            int numTiles = r.ReadInt32();
            for (int i = 0; i < numTiles; i++)
            {
                int tileID = r.ReadInt32();
                tilesInRoom.Add(tileID);
                owningLevel.worldTileData[tileID].iDepthFromCenter = iRoomDepthFromEntrance;
                owningLevel.worldTileData[tileID].iOwningRoom = iRoomID;
            }

            // Older saves lack this flag, so bForbidStairs keeps its default of false. The version
            // is read from dmUtilities.theGame, not from the theGame parameter.
            if ((int)dmUtilities.theGame.Global_WorldVersionInSaveFile >= 4)
                bForbidStairs = r.ReadBoolean();
        }

        /// <summary>
        /// Picks the wall facing relativePos by the larger axis offset. Example: center (10,10) and
        /// relativePos (2,8) give offsets 8 and 2, so X is major, and the positive offset gives the
        /// west side.
        /// </summary>
        public LocValue ReturnDoorLocBasedOnPositionRelativeTo(LocValue relativePos)
        {
            float offsetX = roomCenter.X - relativePos.X;
            float offsetY = roomCenter.Y - relativePos.Y;

            // On a tie, for example offsets 3 and -3, the X axis wins.
            if (Math.Abs(offsetX) >= Math.Abs(offsetY))//X is major
            {
                if (offsetX > 0)
                    return GetValidDoorLocationWest();
                else
                    return GetValidDoorLocationEast();
            }
            else
            {
                if (offsetY > 0)
                    return GetValidDoorLocationNorth();
                else
                    return GetValidDoorLocationSouth();
            }
        }

        public LocValue GetValidDoorLocationNorth()
        {
            LocValue ret = new LocValue();

            ret.Y = NWCorner.Y;
            // With a non-negative RandomInt, X falls in NWCorner.X+1 through
            // NWCorner.X+roomWidth-1. For NWCorner.X=5 and roomWidth=6 that is 6 to 10, so the NW
            // corner column is skipped.
            ret.X = NWCorner.X + 1 + dmUtilities.RandomInt() % (roomWidth - 1);

            return ret;
        }

        public LocValue GetValidDoorLocationSouth()
        {
            LocValue ret = new LocValue();

            ret.Y = SECorner.Y;
            ret.X = NWCorner.X + 1 + dmUtilities.RandomInt() % (roomWidth - 1);

            return ret;
        }

        public LocValue GetValidDoorLocationEast()
        {
            LocValue ret = new LocValue();

            ret.X = SECorner.X;
            ret.Y = NWCorner.Y + 1 + dmUtilities.RandomInt() % (roomHeight - 1);

            return ret;
        }

        public LocValue GetValidDoorLocationWest()
        {
            LocValue ret = new LocValue();

            ret.X = NWCorner.X;
            ret.Y = NWCorner.Y + 1 + dmUtilities.RandomInt() % (roomHeight - 1);

            return ret;
        }

        /// <summary>
        /// Accepts a tile that is not a wall, holds no live blocking actor or door, and whose
        /// neighbors at even CompassDirection values 0, 2, 4 and 6 have no live door and no wall
        /// terrain.
        /// </summary>
        public LocValue GetFreeSpaceThatDoesntTouchWallsOrBlockExit(wgWorldData currentMap, bool bTotallyUnoccupied)
        {
            //We do this to make rooms look better and easier for pathfinding
            bool bFoundFree = false;
            LocValue retLoc = new LocValue();
            retLoc.Invalidate();

            int cutoff = 0;

            // After 10000 failed samples, the loop ends and the invalidated retLoc is returned, so
            // callers must check it.
            while (!bFoundFree && cutoff < 10000)
            {
                cutoff++;
                bool bBlocked = false;
                int locToTry = tilesInRoom[dmUtilities.RandomInt() % tilesInRoom.Count];
                WorldTile checkedTile = currentMap.GetTile(locToTry);

                if (checkedTile.iTerrain != TerrainType.TT_WALL)
                {
                    // Actors flagged bRemove are ignored, as if already gone.
                    foreach (dmActor actorInTile in checkedTile.ContainedObjects())
                        if (actorInTile.bRemove == false)
                        {
                            //If the tile has something in it,,
                            if (bTotallyUnoccupied)
                                bBlocked = true;

                            //Maybe block door tiles so we don't accidently block nearby doors?
                            if (actorInTile.bBlockTileEntry)
                                bBlocked = true;
                            if (actorInTile is dmDoor)
                                bBlocked = true;
                        }

                    if (!bBlocked)
                    {
                        // Only even direction values are checked, giving four of the eight
                        // neighbors.
                        for (int i = 0; i < 8; i += 2)
                        {
                            //Blocks us from trapping doors.
                            foreach (dmActor actorInTile in currentMap.GetTileNeighbor(checkedTile, (CompassDirection)i).ContainedObjects())
                                if (actorInTile.bRemove == false)
                                    if (actorInTile is dmDoor)
                                        bBlocked = true;

                            //Or filling in walls.
                            if (currentMap.GetTileNeighbor(checkedTile, (CompassDirection)i).iTerrain == TerrainType.TT_WALL)
                                bBlocked = true;

                            // One blocked neighbor is enough, so the rest are skipped.
                            if (bBlocked)
                                break;
                        }
                        if (!bBlocked)
                        {
                            retLoc = checkedTile.Location;
                            bFoundFree = true;
                        }
                    }
                }
            }
            return retLoc;
        }

        /// <summary>
        /// Same sampling and occupancy rules as GetFreeSpaceThatDoesntTouchWallsOrBlockExit, but
        /// the tile must have one or two wall neighbors among directions 0, 2, 4 and 6.
        /// </summary>
        public LocValue GetFreeSpaceNextToWallInRoom(wgWorldData currentMap, bool bTotallyUnoccupied)
        {
            //We do this to make rooms look better
            bool bFoundFree = false;
            LocValue retLoc = new LocValue();
            retLoc.Invalidate();

            int cutoff = 0;

            while (!bFoundFree && cutoff < 10000)
            {
                cutoff++;
                bool bBlocked = false;
                int locToTry = tilesInRoom[dmUtilities.RandomInt() % tilesInRoom.Count];
                WorldTile checkedTile = currentMap.GetTile(locToTry);

                if (checkedTile.iTerrain != TerrainType.TT_WALL)
                {
                    foreach (dmActor actorInTile in checkedTile.ContainedObjects())
                        if (actorInTile.bRemove == false)
                        {
                            //If the tile has something in it,,
                            if (bTotallyUnoccupied)
                                bBlocked = true;

                            //Maybe block door tiles so we don't accidently block nearby doors?
                            if (actorInTile.bBlockTileEntry)
                                bBlocked = true;
                            if (actorInTile is dmDoor)
                                bBlocked = true;
                        }

                    if (!bBlocked)
                    {
                        int iWallsTouched = 0;

                        //Check open neighbor tiles
                        for (int i = 0; i < 8; i += 2)
                        {
                            //Blocks us from trapping doors.
                            foreach (dmActor actorInTile in currentMap.GetTileNeighbor(checkedTile, (CompassDirection)i).ContainedObjects())
                                if (actorInTile.bRemove == false)
                                    if (actorInTile is dmDoor)
                                        bBlocked = true;

                            //Blocks us from trapping ourselves, as well.
                            if (bBlocked)
                                break;

                            // Example: walls at two checked neighbors give 2, and the tile is
                            // accepted. Three walls, as at the end of a corridor, are rejected,
                            // and so are zero walls.
                            if (currentMap.GetTileNeighbor(checkedTile, (CompassDirection)i).iTerrain == TerrainType.TT_WALL)
                                iWallsTouched++;
                        }
                        //So long as we only touch one or two walls, we're closer to an alcove
                        if (!bBlocked && iWallsTouched != 0 && iWallsTouched <= 2) //even if we're totally surrounded we might be hiding behind an actor.
                        {
                            retLoc = checkedTile.Location;
                            bFoundFree = true;
                        }
                    }
                }
            }
            return retLoc;
        }

        /// <summary>
        /// Uses the looser check, which rejects only blocking actors, gateways and doors.
        /// </summary>
        public LocValue GetFreeSpaceInRoom(wgWorldData currentMap)
        {
            return GetFreeSpaceInRoom(currentMap, false);
        }

        /// <summary>
        /// Besides the actor checks, this always rejects walls, TT_DUNGEON_BASE terrain and tiles
        /// flagged bNotFreeSpaceOrStairs. Unlike the other finders, it does not skip actors marked
        /// bRemove.
        /// </summary>
        public LocValue GetFreeSpaceInRoom(wgWorldData currentMap, bool bEmptySpace)
        {
            bool bFoundFree = false;    
            LocValue retLoc = new LocValue();
            retLoc.Invalidate();

            // An empty room returns the invalidated location at once instead of spinning through
            // the retry loop.
            if (tilesInRoom.Count == 0)
                return retLoc; //No free spaces, that is as we expected.

            int cutoff = 0;

            while (!bFoundFree && cutoff < 10000)
            {
                cutoff++;
                int locToTry = tilesInRoom[dmUtilities.RandomInt() % tilesInRoom.Count];
                WorldTile checkedTile = currentMap.GetTile(locToTry);

                if (!checkedTile.IsWall()
                    && checkedTile.iTerrain != TerrainType.TT_DUNGEON_BASE
                    && checkedTile.bNotFreeSpaceOrStairs == false)
                {
                    bool bBlocked = false;
                    // With bEmptySpace set, any content in the tile blocks it, as judged by
                    // IsEmpty.
                    if (bEmptySpace)
                        bBlocked = (checkedTile.IsEmpty() == false);
                    else
                    {
                        //Check blocking and actor types we don't want to build near.
                        foreach (dmActor actor in checkedTile.ContainedObjects())
                        {
                            if (actor.bBlockTileEntry)
                                bBlocked = true;
                            if (actor is dmGateway)
                                bBlocked = true;
                            if (actor is dmDoor)
                                bBlocked = true;
                        }
                    }
                    if (!bBlocked)
                    {
                        retLoc = checkedTile.Location;
                        bFoundFree = true;
                    }
                }
            }
            return retLoc;
        }

        /// <summary>
        /// Flags all eight neighbors of every room tile, which covers the interior tiles themselves
        /// and the ring just outside the room.
        /// </summary>
        public void PreventDungeonExpansionAtBorders(dmDungeonLevel currentLevel)
        {
            foreach (int tileID in tilesInRoom)
            {
                WorldTile setTile = currentLevel.GetTile(tileID);
                // Steps the enum from CD_N by adding 1 until its value reaches 8.
                for (CompassDirection cd = CompassDirection.CD_N; (int)cd < 8; cd = cd + 1)
                {
                    WorldTile neighbor = currentLevel.GetTileNeighbor(setTile, cd);
                    neighbor.bPreventDungeonExpansion = true;
                }
            }
        }

    }

}
