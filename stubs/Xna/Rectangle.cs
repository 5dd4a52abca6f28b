// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Point/Rectangle), written from the game's callers.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Point : IEquatable<Point>
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
        public static Point Zero { get { return new Point(); } }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public bool Equals(Point o) { return this == o; }
        public override bool Equals(object o) { return o is Point && this == (Point)o; }
        /// <summary>
        /// XNA's Point adds the hash codes of X and Y. This one XORs X with Y shifted left 16 bits,
        /// so its hash values differ from XNA's, though equal points still hash alike.
        /// </summary>
        public override int GetHashCode() { return X ^ (Y << 16); }
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1}}}", X, Y); }
    }

    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public static Rectangle Empty { get { return new Rectangle(); } }
        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public Point Location { get { return new Point(X, Y); } set { X = value.X; Y = value.Y; } }
        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }
        public bool IsEmpty { get { return X == 0 && Y == 0 && Width == 0 && Height == 0; } }
        public bool Contains(int x, int y) { return X <= x && x < X + Width && Y <= y && y < Y + Height; }
        public bool Contains(Point p) { return Contains(p.X, p.Y); }
        public bool Contains(Rectangle r) { return X <= r.X && r.X + r.Width <= X + Width && Y <= r.Y && r.Y + r.Height <= Y + Height; }
        public bool Intersects(Rectangle r) { return r.X < X + Width && X < r.X + r.Width && r.Y < Y + Height && Y < r.Y + r.Height; }
        public void Offset(int dx, int dy) { X += dx; Y += dy; }
        public void Offset(Point p) { X += p.X; Y += p.Y; }
        public void Inflate(int h, int v) { X -= h; Y -= v; Width += h * 2; Height += v * 2; }
        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            int l = Math.Max(a.X, b.X), t = Math.Max(a.Y, b.Y), r = Math.Min(a.Right, b.Right), bo = Math.Min(a.Bottom, b.Bottom);
            return (r > l && bo > t) ? new Rectangle(l, t, r - l, bo - t) : Empty;
        }
        public static Rectangle Union(Rectangle a, Rectangle b)
        {
            int l = Math.Min(a.X, b.X), t = Math.Min(a.Y, b.Y);
            return new Rectangle(l, t, Math.Max(a.Right, b.Right) - l, Math.Max(a.Bottom, b.Bottom) - t);
        }
        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public bool Equals(Rectangle o) { return this == o; }
        public override bool Equals(object o) { return o is Rectangle && this == (Rectangle)o; }
        /// <summary>
        /// XNA's Rectangle sums the hash codes of its four fields. This one XORs them, so its hash
        /// values differ from XNA's, though equal rectangles still hash alike.
        /// </summary>
        public override int GetHashCode() { return X ^ Y ^ Width ^ Height; }
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height);
        }
    }
}
