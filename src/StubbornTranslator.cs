namespace DungeonMans
{
    /// <summary>
    /// Glyph code pairs of the combat snapshot's hit and defeat labels, drawn with the game font like the labels beside them.
    /// </summary>
    public static class StubbornTranslator
    {
        public struct GlyphPair
        {
            public int x, y;
            public GlyphPair(char first, char second) { x = first; y = second; }
        }

        public static GlyphPair vMeleeHit = new GlyphPair('\u0A95', '\u0B2A');
        public static GlyphPair vMeleeOffhandHit = new GlyphPair('\u0A97', '\u0B2A');
        public static GlyphPair vRangedHit = new GlyphPair('\u0A99', '\u0B2A');
        public static GlyphPair vDefenseArmor = new GlyphPair('\u0A9B', '\u0B2C');
        public static GlyphPair vDefenseBlock = new GlyphPair('\u0A9B', '\u0B2E');
        public static GlyphPair vDefenseParry = new GlyphPair('\u0A9B', '\u0B30');
    }
}
