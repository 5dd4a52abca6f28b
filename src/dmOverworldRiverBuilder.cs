/*
 * Gives a creature terrain-based pathing costs for crossing world tiles: clipped tiles are
 * refused, and each listed terrain type adds a randomized extra cost, with water fixed at 1, the
 * lowest value any listed terrain can get.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class dmOverworldRiverBuilder : dmCreature
    {
        /// <summary>
        /// The multiplier used on pathfinding cost when moving through a tile that already has a river.
        /// </summary>
        public float fCostMultiplierForExistingRiver;

        public dmOverworldRiverBuilder()
        {
            fCostMultiplierForExistingRiver = 0.1f;
        }

        /// <summary>
        /// Only clipped tiles return false; terrains not listed leave fExtraCost as the caller
        /// passed it. If RandomDouble returns values in [0, 1), plains cost 1 to 2, forest 1 to 3,
        /// mountain 2 to 5, swamp 1 to 9, and desert and corrupt plains 3 to 13.
        /// </summary>
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped) return false;
            if (tile.iTerrain == TerrainType.TT_CORRUPT_PLAINS) fExtraCost = 3 + 10 * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_PLAINS) fExtraCost = 1 + (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_WATER) fExtraCost = 1;
            if (tile.iTerrain == TerrainType.TT_FOREST) fExtraCost = 1 + 2 * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_MOUNTAIN) fExtraCost = 2 + 3 * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_DESERT) fExtraCost = 3 + 10 * (float)dmUtilities.RandomDouble();
            if (tile.iTerrain == TerrainType.TT_SWAMP) fExtraCost = 1 + 8 * (float)dmUtilities.RandomDouble();
            return true;
        }
    }
}
