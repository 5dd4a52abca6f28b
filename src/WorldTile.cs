/*
 * Holds the state of one map cell and answers the common questions asked of it: whether it is
 * wall, fence or floor, whether it blocks sight, and which standing actor blocks entry or can be
 * hit. Actors register through the add and remove methods, and every query scans that list in
 * insertion order, skipping actors flagged for removal. CopyTile duplicates a whole tile, while
 * CopyActiveInformation carries only position, exploration, lighting, room and generation state.
 * That lets a tile take a new archetype yet keep its place on the map. Line of sight can be pinned
 * with ForceSetBlocksLOS, which then overrides terrain and actors.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// One map cell: terrain, the objects standing on it, exploration/LOS/lighting state, pathing
    /// scratch data and the ook wall/floor render rectangles. Saved by the level's binary writer.
    /// </summary>
    public class WorldTile
    {
        /// <summary>
        /// Each enum picks one ook rendering variant, and none is value 0, so a fresh tile starts
        /// with every style at none.
        /// </summary>
        public enum ookBottomWallStyle { none, wall_narrow, wall_left, wall_right, wall_middle_01, wall_middle_02, wall_middle_03, wall_middle_04, wall_middle_05, wall_middle_06, wall_middle_07 }
        public enum ookTopWallStyle { none, edge_narrow, edge_left, edge_right, edge_middle_01, edge_middle_02 }
        public enum ookTileShadow { none, bottom_left, bottom_middle_01, bottom_middle_02, bottom_right, right_top, right_middle_1, right_middle_2, kitty_corner, inner_corner, academy_exception_corner }
        public enum ookSolidWallHalf { none, edge, corner_north, corner_south }

        // archetype / terrain
        public string Archetype;
        public TerrainType iTerrain, pathTerrain, leftWallTerrain, rightWallTerrain;
        public int iTextureID;
        public LocValue texCoords;
        public int iXVariance;
        public int iSpecialSnowflakeTexture;

        // identity and state
        public int iTileID;
        public LocValue Location;
        /// <summary>
        /// Set to -1 by the default constructor when the tile belongs to no room.
        /// </summary>
        public int iOwningRoom;
        public bool bExplored, bHasHeroLOS, bIsLit, bClipped, bBorderTile, bIsInOverworld;
        public float fBrightness;
        public Color tintColor, bannerTintColor;
        public int iBannerCount;
        public TimeSpan LastTimeLOSChecked;
        public int iWildernessRank;

        // generation data
        public bool bPreventDungeonExpansion, bNotFreeSpaceOrStairs;
        public float iAdditionalData;
        public int iDepthFromCenter, iTimesUsedAsDungeonDoorway;

        // pathing scratch data
        public double dPathingCost;
        public float fExtraFlavorCost;
        public bool bInOpenList, bClosed;
        public WorldTile pathPrev;

        // ook rendering
        public Rectangle rectOokWall, rectOokFloor, rectOokLeftWallHalf, rectOokRightWallHalf, rectOokHangingWall;
        public ookBottomWallStyle bottomWallStyle;
        public ookTopWallStyle hangingWallEdgeStyle;
        public ookTileShadow floorShadowStyle;
        public ookSolidWallHalf leftWallHalf, rightWallHalf;
        public bool bMirrorFloorTile;
        public int basicFloorStyle, iFancyFloorSealIDX, ookAcademyLawnValue;

        /// <summary>
        /// Actors standing on the tile, in insertion order; every query below scans it front to
        /// back, and CopyTile makes two tiles share one list.
        /// </summary>
        List<dmActor> containedObjects;
        /// <summary>
        /// While bLOSForced is set, BlocksLOS returns bForcedLOSValue and ignores terrain and
        /// actors.
        /// </summary>
        bool bLOSForced, bForcedLOSValue;

        /// <summary>
        /// A new tile belongs to no room, paths as plains and has white tints; every other field
        /// keeps its default.
        /// </summary>
        public WorldTile()
        {
            containedObjects = new List<dmActor>();
            iOwningRoom = -1;
            pathTerrain = TerrainType.TT_PLAINS;
            tintColor = Color.White;
            bannerTintColor = Color.White;
        }

        /// <summary>
        /// Copies the archetype, then replaces the shared contained list with an empty one so the
        /// new tile does not see the archetype's actors.
        /// </summary>
        public WorldTile(WorldTile archetype)
        {
            CopyTile(archetype);
            containedObjects = new List<dmActor>();
        }

        /// <summary>Copies every field of the other tile; the contained list is shared, not cloned.</summary>
        public void CopyTile(WorldTile o)
        {
            Archetype = o.Archetype; iTerrain = o.iTerrain; pathTerrain = o.pathTerrain;
            leftWallTerrain = o.leftWallTerrain; rightWallTerrain = o.rightWallTerrain;
            iTextureID = o.iTextureID; texCoords = o.texCoords; iXVariance = o.iXVariance; iSpecialSnowflakeTexture = o.iSpecialSnowflakeTexture;
            rectOokWall = o.rectOokWall; rectOokFloor = o.rectOokFloor; rectOokLeftWallHalf = o.rectOokLeftWallHalf;
            rectOokRightWallHalf = o.rectOokRightWallHalf; rectOokHangingWall = o.rectOokHangingWall;
            bottomWallStyle = o.bottomWallStyle; hangingWallEdgeStyle = o.hangingWallEdgeStyle; floorShadowStyle = o.floorShadowStyle;
            leftWallHalf = o.leftWallHalf; rightWallHalf = o.rightWallHalf; bMirrorFloorTile = o.bMirrorFloorTile;
            basicFloorStyle = o.basicFloorStyle; iFancyFloorSealIDX = o.iFancyFloorSealIDX; ookAcademyLawnValue = o.ookAcademyLawnValue;
            dPathingCost = o.dPathingCost; fExtraFlavorCost = o.fExtraFlavorCost; bInOpenList = o.bInOpenList; bClosed = o.bClosed; pathPrev = o.pathPrev;
            LastTimeLOSChecked = o.LastTimeLOSChecked; bLOSForced = o.bLOSForced; bForcedLOSValue = o.bForcedLOSValue;
            containedObjects = o.containedObjects;
            // Finishes the copy with position, exploration, lighting, room and generation state.
            CopyActiveInformation(o);
        }

        /// <summary>Carries the per-map state (position, exploration, light, room and generation flags)
        /// over to a tile that replaces this one; terrain and render data stay those of the new archetype.</summary>
        public void CopyActiveInformation(WorldTile o)
        {
            // Leaves the contained objects and the line-of-sight override untouched.
            iTileID = o.iTileID; Location = o.Location; iOwningRoom = o.iOwningRoom;
            bExplored = o.bExplored; bHasHeroLOS = o.bHasHeroLOS; bIsLit = o.bIsLit; fBrightness = o.fBrightness;
            bClipped = o.bClipped; bBorderTile = o.bBorderTile; bIsInOverworld = o.bIsInOverworld;
            tintColor = o.tintColor; bannerTintColor = o.bannerTintColor; iBannerCount = o.iBannerCount;
            iWildernessRank = o.iWildernessRank; bPreventDungeonExpansion = o.bPreventDungeonExpansion;
            bNotFreeSpaceOrStairs = o.bNotFreeSpaceOrStairs; iAdditionalData = o.iAdditionalData;
            iDepthFromCenter = o.iDepthFromCenter; iTimesUsedAsDungeonDoorway = o.iTimesUsedAsDungeonDoorway;
        }

        /// <summary>
        /// Returns the live list, so changes the caller makes change the tile.
        /// </summary>
        public List<dmActor> ContainedObjects()
        {
            return containedObjects;
        }

        /// <summary>
        /// Returns a snapshot, so callers may add or remove actors on the tile while iterating it.
        /// </summary>
        public List<dmObject> CopyContainedObjects()
        {
            return new List<dmObject>(containedObjects);
        }

        /// <summary>
        /// Duplicates are ignored; obj must be a dmActor, since the cast throws otherwise.
        /// </summary>
        public void AddObjectToContainedList(dmObject obj)
        {
            if (!containedObjects.Contains(obj as dmActor))
                containedObjects.Add((dmActor)obj);
        }

        public void RemoveObjectFromContainedList(dmObject obj)
        {
            containedObjects.Remove(obj as dmActor);
        }

        public void ClearContainedObjectsList()
        {
            containedObjects.Clear();
        }

        public bool ContainsObject(dmObject obj)
        {
            return containedObjects.Contains(obj as dmActor);
        }

        public bool IsEmpty()
        {
            return containedObjects.Count == 0;
        }

        public bool IsFence()
        {
            return iTerrain == TerrainType.TT_FENCE || iTerrain == TerrainType.TT_FENCE2 || iTerrain == TerrainType.TT_FENCE3;
        }

        /// <summary>
        /// Fences count as walls here, so anything that treats walls as impassable treats fences
        /// the same way.
        /// </summary>
        public bool IsWall()
        {
            return iTerrain == TerrainType.TT_WALL || iTerrain == TerrainType.TT_WALL2 || iTerrain == TerrainType.TT_WALL3
                || iTerrain == TerrainType.TT_WALL_INTERIOR || IsFence();
        }

        /// <summary>
        /// Hallways and doors count as floor; terrain that is neither wall nor floor, such as
        /// plains, makes both tests false.
        /// </summary>
        public bool IsFloor()
        {
            return iTerrain == TerrainType.TT_FLOOR || iTerrain == TerrainType.TT_FLOOR2 || iTerrain == TerrainType.TT_FLOOR3
                || iTerrain == TerrainType.TT_FLOOR4 || iTerrain == TerrainType.TT_FLOOR5 || iTerrain == TerrainType.TT_HALLWAY
                || iTerrain == TerrainType.TT_DOOR;
        }

        // A jump may pass over anything standing on a tile, but not over walls or fences.
        public bool CanBeJumped()
        {
            return !IsWall();
        }

        /// <summary>
        /// Checks in priority order: a forced value wins, then solid non-fence wall terrain, then
        /// any contained actor flagged to block sight that is not marked for removal.
        /// </summary>
        public bool BlocksLOS()
        {
            if (bLOSForced)
                return bForcedLOSValue;
            if (IsWall() && !IsFence())     // fences are low: seen over
                return true;
            foreach (dmObject obj in containedObjects)
            {
                dmActor actor = obj as dmActor;
                if (actor != null && actor.bBlockLOS && !actor.bRemove)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Overrides all later BlocksLOS results; the flag also travels to other tiles through
        /// CopyTile.
        /// </summary>
        public void ForceSetBlocksLOS(bool bBlocks)
        {
            bLOSForced = true;
            bForcedLOSValue = bBlocks;
        }

        /// <summary>
        /// Sets only the lit flag; fBrightness and the tints are left as they are.
        /// </summary>
        public void ChangeTileLighting(bool bLit)
        {
            bIsLit = bLit;
        }

        /// <summary>
        /// Returns the first entry-blocking actor in insertion order that is not marked for
        /// removal, or null when there is none.
        /// </summary>
        public dmActor GetBlockingActorFromContainedObjects()
        {
            foreach (dmObject obj in containedObjects)
            {
                if (obj is dmActor && obj.bBlockTileEntry && !obj.bRemove)
                    return (dmActor)obj;
            }
            return null;
        }

        /// <summary>
        /// Returns the first living, not-removed actor the hero may target and damage, or null.
        /// </summary>
        public dmActor GetActorThatCanBeDamagedFromContainsObjects()
        {
            foreach (dmObject obj in containedObjects)
            {
                dmActor actor = obj as dmActor;
                if (actor != null && !actor.bRemove && !actor.bDead && actor.CanBeTargetedAndDamagedByHero())
                    return actor;
            }
            return null;
        }
    }
}
