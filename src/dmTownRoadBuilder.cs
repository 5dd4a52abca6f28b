/*
 * Path rules for laying town roads: clipped tiles and walls block, existing road is reused at a
 * cost of 0.1 set in the constructor, and water adds 50.
 */
namespace DungeonMans
{
    public class dmTownRoadBuilder : dmRoadBuilder
    {
        public dmTownRoadBuilder()
        {
            bTurnWallsIntoDoors = false;

            fCostMultiplierForExistingRoad = 0.1f;
        }

        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped)
                return false;

            // Water must still pass the wall test below before it is accepted at this cost.
            if (tile.iTerrain == TerrainType.TT_WATER)
                fExtraCost = 50.0f;

            if (tile.iTerrain == TerrainType.TT_ROAD)
            {
                fExtraCost = fCostMultiplierForExistingRoad;
                return true;
            }

            if (tile.IsWall())
                return false;

            // Other open tiles return true without touching fExtraCost, leaving the caller's value
            // in place.
            return true;
        }
    }
}
