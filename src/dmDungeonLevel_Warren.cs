/*
 * Builds a warren floor as a tree of round burrows. An entry burrow holding the up stairs is dug
 * first. Each later burrow is dug at a random clear spot and tunneled to the nearest burrow
 * already in ListOfRooms, so every burrow can be reached from the entry. On a boss floor, burrows
 * are kept away from the corner saved for dmRoom_WarrenBossArena, and the arena is joined to its
 * nearest burrow. Room depths from the entry then choose where the down stairs go and which rooms
 * get populated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonMans
{
    /// <summary>
    /// A scrobold warren: round burrows dug out of solid rock, each joined to its nearest older
    /// burrow by a two-wide tunnel. The last floor holds the dmRoom_WarrenBossArena dugout in the
    /// corner away from the up stairs.
    /// </summary>
    public class dmDungeonLevel_Warren : dmDungeonLevel_Structured
    {
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            // The base setup must run first; it supplies floorNum, myGDE, theGame and the world
            // size used below.
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
            // Fills the whole map with terrain type 27, so every burrow and tunnel below is carved
            // out of that one tile type.
            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]);

            // A floor counts as the boss floor when it is the area's last floor, or when the next
            // area has only one floor.
            bool bBossFloor = floorNum == myGDE.numFloors || theGame.bNextAreaOnlyHasOneFloor;

            // Each centre coordinate is drawn from 6 to size - 7, which leaves a radius-3 burrow
            // at least 3 tiles from every edge. For example, with iWorldSizeX = 60 the X value
            // falls between 6 and 53.
            dmDungeonRoom entryBurrow = DigBurrow(new LocValue(6 + dmUtilities.RandomInt() % (iWorldSizeX - 12), 6 + dmUtilities.RandomInt() % (iWorldSizeY - 12)), 3);
            // Depth 0 marks this burrow as the root that DetermineRoomDepth measures from.
            entryBurrow.iRoomDepthFromEntrance = 0;
            BuildUpStairway(entryBurrow.roomCenter);

            // Same corner rule as dmRoom_WarrenBossArena, so no burrow is dug where the dugout goes.
            LocValue dugout = new LocValue(entryBurrow.roomCenter.X > iWorldSizeX / 2 ? 12 : iWorldSizeX - 12,
                                           entryBurrow.roomCenter.Y > iWorldSizeY / 2 ? 12 : iWorldSizeY - 12);

            // ListOfRooms already holds the entry burrow, so it counts toward this target; floor 3
            // aims for 12 burrows. The fuse stops after 1000 tries, so a crowded map can end up
            // with fewer.
            int iBurrows = 6 + 2 * floorNum;
            for (int fuse = 0; ListOfRooms.Count < iBurrows && fuse < 1000; fuse++)
            {
                // The radius is 2, 3 or 4.
                int r = 2 + dmUtilities.RandomInt() % 3;
                // The centre keeps the whole burrow at least 3 tiles inside the map. For r = 4 and
                // width 60, X runs from 7 to 52, so the burrow's right edge reaches at most 56.
                LocValue c = new LocValue(3 + r + dmUtilities.RandomInt() % (iWorldSizeX - 6 - 2 * r), 3 + r + dmUtilities.RandomInt() % (iWorldSizeY - 6 - 2 * r));
                // Keeps burrows at least 10 + r from the reserved dugout corner, so the arena has
                // room to be placed later.
                if (bBossFloor && c.FlatTileDistanceFrom(dugout) < 10 + r)
                {
                    continue;
                }
                // Rejects a spot unless there is at least one tile of rock between the new
                // burrow's radius and each existing burrow's half-width (roomWidth / 2 equals that
                // burrow's radius).
                if (ListOfRooms.Any(b => b.roomCenter.FlatTileDistanceFrom(c) <= r + b.roomWidth / 2 + 1))
                {
                    continue;
                }

                // The nearest burrow is found before digging; after DigBurrow adds the new burrow
                // to the list, the new burrow would be found at distance 0.
                dmDungeonRoom nearest = NearestBurrow(c);
                dmDungeonRoom burrow = DigBurrow(c, r);
                DigTunnel(c, nearest.roomCenter);
                RecordConnectionBetweenRooms(burrow.iRoomID, nearest.iRoomID);
            }

            if (bBossFloor)
            {
                strSpecialRoomClass = "dmRoom_WarrenBossArena";
                dmRoom_WarrenBossArena arena = new dmRoom_WarrenBossArena();
                // The ID is taken before the Add below, so it matches the arena's index in
                // ListOfRooms, just as DigBurrow does.
                arena.iRoomID = ListOfRooms.Count;
                arena.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);
                // The nearest burrow is looked up before the arena joins the list, so the arena
                // never picks itself. The link below is a single-width line, not a DigTunnel.
                dmDungeonRoom nearest = NearestBurrow(arena.entranceLoc);
                ListOfRooms.Add(arena);
                ConvertLineToTerrain(arena.entranceLoc, nearest.roomCenter, TerrainType.TT_FLOOR);
            }

            // Walks the recorded connections outward from the entry burrow to fill in
            // iRoomDepthFromEntrance for every room.
            DetermineRoomDepth(ref entryBurrow);

            if (!bBossFloor)
            {
                // The down stairs go in the room farthest from the entrance. OrderByDescending is
                // stable, so on a tie the room added earliest wins.
                dmDungeonRoom deepest = ListOfRooms.OrderByDescending(b => b.iRoomDepthFromEntrance).First();
                BuildDownStairway(deepest.GetFreeSpaceInRoom(this));
            }
            else
            {
                // A boss floor has no way further down.
                stairsDown = null;
            }

            BuildPyresForEachFallenDungeonmans();

            listOfCreaturesDuringSpawning = new List<dmCreature>();
            for (int i = 0; i < ListOfRooms.Count; i++)
            {
                // The room is copied into a local because PopulateRoom takes it by ref, and a list
                // element can't be passed that way. Rooms with a purpose, such as the arena, are
                // skipped.
                dmDungeonRoom room = ListOfRooms[i];
                if (!room.bHasPurpose)
                {
                    PopulateRoom(ref room, theGame);
                }
            }

            FinalizeDownStairwellCount();
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();
        }

        /// <summary>
        /// Digs a round burrow of radius r, tags each floor tile with the burrow's room ID, and
        /// appends the burrow to ListOfRooms. The ID equals the burrow's index. The bounding box is
        /// the full (2r+1)-square, even though the corners stay rock.
        /// </summary>
        private dmDungeonRoom DigBurrow(LocValue center, int r)
        {
            dmDungeonRoom burrow = new dmDungeonRoom();
            burrow.iRoomID = ListOfRooms.Count;
            burrow.roomCenter = center;
            burrow.NWCorner = new LocValue(center.X - r, center.Y - r);
            burrow.SECorner = new LocValue(center.X + r, center.Y + r);
            burrow.roomWidth = burrow.roomHeight = 2 * r + 1;

            for (int x = -r; x <= r; x++)
            {
                for (int y = -r; y <= r; y++)
                {
                    // The extra +1 rounds the circle out. With r = 2, offset (2,1) gives 5 ≤ 5 and
                    // is dug, while (2,2) gives 8 and stays solid, so the result is a 5×5 square
                    // with its corners cut off.
                    if (x * x + y * y <= r * r + 1)
                    {
                        WorldTile t = ChangeTileToArchetype(center.X + x, center.Y + y, TerrainType.TT_FLOOR, true);
                        t.iOwningRoom = burrow.iRoomID;
                        burrow.tilesInRoom.Add(t.iTileID);
                    }
                }
            }

            ListOfRooms.Add(burrow);
            return burrow;
        }

        private void DigTunnel(LocValue from, LocValue to)
        {
            ConvertLineToTerrain(from, to, TerrainType.TT_FLOOR);
            // Draws a second floor line between both endpoints moved by (1, 0), which makes the
            // tunnel two tiles wide.
            ConvertLineToTerrain(new LocValue(from, 1, 0), new LocValue(to, 1, 0), TerrainType.TT_FLOOR);
        }

        private dmDungeonRoom NearestBurrow(LocValue loc)
        {
            // Compares squared distances, so no square root is needed. First() would throw on an
            // empty list; the entry burrow is always in the list before this is called.
            return ListOfRooms.OrderBy(b => b.roomCenter.SquareDistanceFrom(loc)).First();
        }
    }
}
