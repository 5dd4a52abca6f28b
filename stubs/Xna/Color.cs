// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Color), written from the game's callers.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint packed; // XNA layout: R in the low byte, then G, B, A

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { packed = Pack(r, g, b, a); }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { packed = Pack(ToByte(r), ToByte(g), ToByte(b), ToByte(a)); }
        public Color(Vector3 v) : this(v.X, v.Y, v.Z, 1f) { }
        public Color(Vector4 v) : this(v.X, v.Y, v.Z, v.W) { }

        private static int ToByte(float f) { return float.IsNaN(f) ? 0 : (int)Math.Round(MathHelper.Clamp(f, 0f, 1f) * 255f); }
        private static uint Clamp(int v) { return (uint)(v < 0 ? 0 : (v > 255 ? 255 : v)); }
        private static uint Pack(int r, int g, int b, int a) { return Clamp(r) | (Clamp(g) << 8) | (Clamp(b) << 16) | (Clamp(a) << 24); }

        public uint PackedValue { get { return packed; } set { packed = value; } }
        public byte R { get { return (byte)packed; } set { packed = (packed & 0xFFFFFF00u) | value; } }
        public byte G { get { return (byte)(packed >> 8); } set { packed = (packed & 0xFFFF00FFu) | ((uint)value << 8); } }
        public byte B { get { return (byte)(packed >> 16); } set { packed = (packed & 0xFF00FFFFu) | ((uint)value << 16); } }
        public byte A { get { return (byte)(packed >> 24); } set { packed = (packed & 0x00FFFFFFu) | ((uint)value << 24); } }

        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        public static Color FromNonPremultiplied(int r, int g, int b, int a) { return new Color(r * a / 255, g * a / 255, b * a / 255, a); }

        public static Color Lerp(Color a, Color b, float amount)
        {
            int t = (int)Math.Round(MathHelper.Clamp(amount, 0f, 1f) * 65536f);
            return new Color(a.R + (((b.R - a.R) * t) >> 16), a.G + (((b.G - a.G) * t) >> 16),
                a.B + (((b.B - a.B) * t) >> 16), a.A + (((b.A - a.A) * t) >> 16));
        }

        public static Color Multiply(Color c, float scale)
        {
            long s = scale <= 0f ? 0 : (scale >= 255f ? 255L << 16 : (long)(scale * 65536f));
            return new Color((int)Math.Min(255, (c.R * s) >> 16), (int)Math.Min(255, (c.G * s) >> 16),
                (int)Math.Min(255, (c.B * s) >> 16), (int)Math.Min(255, (c.A * s) >> 16));
        }
        public static Color operator *(Color c, float scale) { return Multiply(c, scale); }
        public static Color operator *(float scale, Color c) { return Multiply(c, scale); }
        public static bool operator ==(Color a, Color b) { return a.packed == b.packed; }
        public static bool operator !=(Color a, Color b) { return a.packed != b.packed; }
        public bool Equals(Color o) { return packed == o.packed; }
        public override bool Equals(object o) { return o is Color && ((Color)o).packed == packed; }
        public override int GetHashCode() { return packed.GetHashCode(); }
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }

        private static Color Named(uint argb) { Color c = new Color(); c.packed = (argb & 0xFF00FF00u) | ((argb >> 16) & 0xFF) | ((argb & 0xFF) << 16); return c; }
        /// <summary>
        /// Only these named colours exist here, while XNA defines the full set of web colour names.
        /// </summary>
        public static Color Transparent { get { return Named(0x00000000); } }
        public static Color White { get { return Named(0xFFFFFFFF); } }
        public static Color Black { get { return Named(0xFF000000); } }
        public static Color Red { get { return Named(0xFFFF0000); } }
        public static Color Green { get { return Named(0xFF008000); } }
        public static Color Blue { get { return Named(0xFF0000FF); } }
        public static Color Gray { get { return Named(0xFF808080); } }
        public static Color LightGray { get { return Named(0xFFD3D3D3); } }
        public static Color DarkGray { get { return Named(0xFFA9A9A9); } }
        public static Color SlateGray { get { return Named(0xFF708090); } }
        public static Color Wheat { get { return Named(0xFFF5DEB3); } }
        public static Color LightGreen { get { return Named(0xFF90EE90); } }
        public static Color GreenYellow { get { return Named(0xFFADFF2F); } }
        public static Color Yellow { get { return Named(0xFFFFFF00); } }
        public static Color LightYellow { get { return Named(0xFFFFFFE0); } }
        public static Color Gold { get { return Named(0xFFFFD700); } }
        public static Color Goldenrod { get { return Named(0xFFDAA520); } }
        public static Color DarkGoldenrod { get { return Named(0xFFB8860B); } }
        public static Color Orange { get { return Named(0xFFFFA500); } }
        public static Color OrangeRed { get { return Named(0xFFFF4500); } }
        public static Color Tomato { get { return Named(0xFFFF6347); } }
        public static Color Crimson { get { return Named(0xFFDC143C); } }
        public static Color DarkRed { get { return Named(0xFF8B0000); } }
        public static Color Pink { get { return Named(0xFFFFC0CB); } }
        public static Color HotPink { get { return Named(0xFFFF69B4); } }
        public static Color Purple { get { return Named(0xFF800080); } }
        public static Color MediumPurple { get { return Named(0xFF9370DB); } }
        public static Color Cyan { get { return Named(0xFF00FFFF); } }
        public static Color Aqua { get { return Named(0xFF00FFFF); } }
    }
}
