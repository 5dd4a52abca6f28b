namespace DungeonMans
{
    /// <summary>
    /// Render data for the 2x2 block of tiles whose top-left tile is iTopLeftTile: for each terrain
    /// layer, the corner bits (1 top-left, 2 top-right, 4 bottom-right, 8 bottom-left) of the tiles
    /// that carry it; the renderer draws frame (score - 1) of that layer.
    /// </summary>
    public class worldRenderTile
    {
        public char[] terrainScores;
        public int iTopLeftTile;

        public void ApplyScoresForTile(WorldTile tile, char cornerBit)
        {
            if (tile == null)
                return;
            terrainScores[(int)tile.iTerrain] |= cornerBit;
            if (tile.pathTerrain != TavernScenery.PathTerrainType.Nothing)
                terrainScores[(int)tile.pathTerrain] |= cornerBit;
        }
    }
}
