namespace DungeonMans
{
    /// <summary>Names for tile path terrain used by the renderer.</summary>
    public class TavernScenery
    {
        // Compared with WorldTile.pathTerrain (a TerrainType), so its values are TerrainType constants.
        public static class PathTerrainType
        {
            public const TerrainType Nothing = TerrainType.TT_PLAINS;
        }
    }
}
