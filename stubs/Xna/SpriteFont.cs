// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics.SpriteFont): a System.Drawing font read from a .spritefont description.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class SpriteFont
    {
        internal readonly Font Font;
        private static readonly System.Drawing.Graphics measurer = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));
        internal static readonly StringFormat Format = CreateFormat();
        // GDI+ on Windows pads every measure by a sixth of an em; libgdiplus does not, so there the pad is added here.
        private static readonly bool measurePadded = measurer.MeasureString("o", SystemFonts.DefaultFont, PointF.Empty, Format).Width
            > measurer.MeasureString("o", SystemFonts.DefaultFont, PointF.Empty, StringFormat.GenericTypographic).Width;

        // Room each glyph's cell carries beyond the glyph, across and down (pixels): the placeholder description's GlyphPadding,
        // which leaves the game's spacing adjustment (taken off twice for each character it draws and line it wraps) a gap.
        private readonly float glyphPadding;
        // Each glyph's cell, measured once: the game measures every character it draws, each frame.
        private readonly Dictionary<char, float> cellWidths = new Dictionary<char, float>();

        public int LineSpacing { get; set; }
        public float Spacing { get; set; }
        public ReadOnlyCollection<char> Characters { get; private set; }

        private static StringFormat CreateFormat()
        {
            StringFormat f = (StringFormat)StringFormat.GenericDefault.Clone(); // GDI+ pads each glyph, as the game's spacing adjustment expects
            f.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            return f;
        }

        // Reads the XNA font description XML: FontName, Size (points), Spacing, Style, CharacterRegions.
        internal SpriteFont(string descriptionFile)
        {
            XElement asset = XDocument.Load(descriptionFile, LoadOptions.PreserveWhitespace).Descendants("Asset").First();
            Func<string, string> get = n => asset.Element(n) == null ? null : asset.Element(n).Value.Trim();
            float size = float.Parse(get("Size") ?? "12", CultureInfo.InvariantCulture);
            Spacing = float.Parse(get("Spacing") ?? "0", CultureInfo.InvariantCulture);
            FontStyle style = FontStyle.Regular;
            foreach (string s in (get("Style") ?? "Regular").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                style |= (FontStyle)Enum.Parse(typeof(FontStyle), s, true);
            float pixels = size * 96f / 72f;
            try { Font = new Font(get("FontName") ?? "Sans", pixels, style, GraphicsUnit.Pixel); }
            catch (ArgumentException) { Font = new Font(FontFamily.GenericSansSerif, pixels, style, GraphicsUnit.Pixel); }
            string padding = get("GlyphPadding");
            glyphPadding = padding == null ? (measurePadded ? 0f : Font.Size / 6f) : float.Parse(padding, CultureInfo.InvariantCulture);
            LineSpacing = (int)Math.Ceiling(Font.GetHeight(96f) + glyphPadding);
            List<char> chars = new List<char>();
            foreach (XElement region in asset.Descendants("CharacterRegion"))
                for (int c = ((string)region.Element("Start"))[0]; c <= ((string)region.Element("End"))[0]; c++) chars.Add((char)c);
            if (chars.Count == 0) for (int c = 32; c <= 126; c++) chars.Add((char)c);
            Characters = new ReadOnlyCollection<char>(chars);
        }

        public Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.Zero;
            string[] lines = text.Replace("\r", "").Split('\n');
            float width = 0f;
            foreach (string line in lines) width = Math.Max(width, LineWidth(line));
            return new Vector2(width, lines.Length * LineSpacing);
        }

        public Vector2 MeasureString(System.Text.StringBuilder text) { return MeasureString(text.ToString()); }

        // As XNA's: the sum of the glyphs' cells, with Spacing between them.
        internal float LineWidth(string line)
        {
            if (line.Length == 0) return 0f;
            return line.Sum(c => CharWidth(c)) + Spacing * (line.Length - 1);
        }

        internal float CharWidth(char c)
        {
            lock (measurer)
            {
                float width;
                if (!cellWidths.TryGetValue(c, out width))
                    cellWidths[c] = width = measurer.MeasureString(c.ToString(), Font, PointF.Empty, Format).Width + glyphPadding;
                return width;
            }
        }
    }
}
