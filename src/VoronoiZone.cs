/*
 * Groups a list of tile IDs under one anchor location and terrain.
 */
using System.Collections.Generic;

namespace DungeonMans {
    public struct VoronoiZone {

        public LocValue anchorTile;
        public List<int> containedTileIDs;
        public TerrainType myTerrainType;
    }

}
