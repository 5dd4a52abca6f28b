/*
 * Acts as a pathfinding creature whose tile costs steer generated roads: existing road is cheap,
 * harsh terrain is expensive or randomly expensive, and only clipped tiles are refused. The public
 * fields change how terrain, walls and blocking objects are priced.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
namespace DungeonMans
{
    //keeps track of road building data
    public class dmRoadBuilder : dmCreature
    {
        public bool bTurnWallsIntoDoors;
        public List<TerrainType> terrainWeCanCrush;
        public float fBlockedTileCost;
        public bool bUseOverworldAdditionalDataForPathing;
        public float fCostMultiplierForExistingRoad;

        public dmRoadBuilder()
        {
            this.bTurnWallsIntoDoors = false;
            this.fCostMultiplierForExistingRoad = 0.1f;
            this.terrainWeCanCrush = new List<TerrainType>();
            this.fBlockedTileCost = 5.0f;
        }


        /// <summary>
        /// Returns 65536 (0x10000) as this walker's pathfinding-tries value.
        /// </summary>
        public override int MaxPathfindingTries()
        {
            return 0x10000;
        }

        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped)
                return false;

            // Existing road returns at once with its low cost, skipping the terrain, crush, wall
            // and object checks below.
            if (tile.iTerrain == TerrainType.TT_ROAD)
            {
                fExtraCost = this.fCostMultiplierForExistingRoad;
                return true;
            }

            // With overworld data on, cost is a tenth of the tile's extra data, e.g. 30 gives 3.0.
            // Otherwise terrain sets it, with swamp (3 to 13) and mountain or badlands (3 to 503)
            // re-rolled on every call, and unlisted terrain keeping the caller's value.
            if (this.bUseOverworldAdditionalDataForPathing)
            {
                fExtraCost = tile.iAdditionalData * 0.1f;
            }
            else
            {
                if (tile.iTerrain == TerrainType.TT_CORRUPT_PLAINS ||
                    tile.iTerrain == TerrainType.TT_DESERT)
                    fExtraCost = 99999.0f;
                else if (tile.iTerrain == TerrainType.TT_SWAMP)
                    fExtraCost = 3.0f + (float)dmUtilities.RandomDouble() * 10.0f;
                else if (tile.iTerrain == TerrainType.TT_WATER)
                    fExtraCost = 50.0f;
                else if (tile.iTerrain == TerrainType.TT_MOUNTAIN ||
                         tile.iTerrain == TerrainType.TT_BADLANDS)
                    fExtraCost = 3.0f + (float)dmUtilities.RandomDouble() * 500.0f;
                else if (tile.iTerrain == TerrainType.TT_FOREST)
                    fExtraCost = 1.5f;
            }

            // Crushable terrain accepts with the terrain cost, skipping the wall and object
            // overrides.
            foreach(TerrainType tType in this.terrainWeCanCrush)
            {
                if(tile.iTerrain == tType)
                    return true;
            }

            // These costs replace the terrain cost rather than add to it. A wall with door-making
            // off is still accepted and falls through to the object check.
            if (tile.IsWall() && this.bTurnWallsIntoDoors)
            {
                fExtraCost = 10.0f;
            }else
            {
            
                foreach (dmObject ob in tile.ContainedObjects())
                {
                    if (ob.bBlockTileEntry)
                        fExtraCost = this.fBlockedTileCost;
                }
            }
            
            return true;
        }
    }
}
