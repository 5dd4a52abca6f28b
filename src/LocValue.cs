/*
 * Integer grid coordinate with distance measures, adjacency tests, arithmetic, conversion to and
 * from XNA Vector2, and XML saving and loading. Invalidate sets both coordinates to -1, and
 * IsValid treats any negative coordinate as invalid. Every conversion from a Vector2 component
 * casts to int, which truncates toward zero. ReadFromXMLFile reads back the two elements that
 * WriteToXMLFile writes, in the same x-then-y order.
 */
using System;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public struct LocValue
    {
        public LocValue(int x, int y) { X = x; Y = y; }
        /// <summary>
        /// Offsets an existing location, so copyFrom (3,4) with x=1, y=-1 gives (4,3).
        /// </summary>
        public LocValue(LocValue copyFrom, int x, int y) { X = copyFrom.X + x; Y = copyFrom.Y + y; }

        public int DistanceFrom(LocValue other)
        {
            // Euclidean distance truncated to int, so (0,0) to (3,4) gives 5 but (0,0) to (1,1)
            // gives 1.
            return (int)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        }
        /// <summary>
        /// Skips the square root, so distances can be compared without truncation.
        /// </summary>
        public int SquareDistanceFrom(LocValue other) { return ((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y)); }

        public int FlatTileDistanceFrom(LocValue other)
        {
            int difX = Math.Abs(X - other.X);
            int difY = Math.Abs(Y - other.Y);

            // Chebyshev distance, where a diagonal step counts as one tile, so (0,0) to (3,1)
            // gives 3.
            return Math.Max(difX, difY);
        }

        public bool IsAdjacentTo(LocValue otherLoc, bool bAllowDiagonals)
        {
            // A tile is never adjacent to itself.
            if (otherLoc.X == X && otherLoc.Y == Y)   // No distance
            {
                return false;
            }

            int xDif = Math.Abs(otherLoc.X - X);
            int yDif = Math.Abs(otherLoc.Y - Y);

            if (xDif > 1 || yDif > 1)                  // Too much distance
            {
                return false;
            }

            if (bAllowDiagonals)
            {
                return true;
            }

            // Without diagonals, exactly one axis may differ by one, so (2,2) and (3,3) are not
            // adjacent.
            if (xDif == 0 && yDif == 1)
            {
                return true;
            }
            if (yDif == 0 && xDif == 1)
            {
                return true;
            }

            return false;
        }

        public void Invalidate() { X = Y = -1; }
        public bool IsValid()
        {
            // Both coordinates must be non-negative, so (0,-1) is invalid.
            if (X >= 0 && Y >= 0) { return true; }
            return false;
        }

        public void SetVal(int x, int y)
        { X = x; Y = y; }

        // Overrides
        public static bool operator ==(LocValue self, LocValue other)
        {
            if (other.X == self.X && other.Y == self.Y)
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator !=(LocValue self, LocValue other)
        {
            if (other.X == self.X && other.Y == self.Y)
            {
                return false;
            }
            return true;
        }

        public static LocValue operator +(LocValue self, LocValue other)
        {
            LocValue newLoc;
            newLoc.X = self.X + other.X;
            newLoc.Y = self.Y + other.Y;
            return newLoc;
        }
        public static LocValue operator +(LocValue self, Vector2 other)
        {
            LocValue newLoc;
            // The casts truncate toward zero, so adding (1.9,-0.5) moves by (1,0).
            newLoc.X = self.X + (int)other.X;
            newLoc.Y = self.Y + (int)other.Y;
            return newLoc;
        }

        public static LocValue operator -(LocValue self, LocValue other)
        {
            LocValue newLoc;
            newLoc.X = self.X - other.X;
            newLoc.Y = self.Y - other.Y;
            return newLoc;
        }
        public static LocValue operator -(LocValue self, Vector2 other)
        {
            LocValue newLoc;
            newLoc.X = self.X - (int)other.X;
            newLoc.Y = self.Y - (int)other.Y;
            return newLoc;
        }

        // Cast to Vector2
        public static implicit operator Vector2(LocValue lv)
        {
            return new Vector2(lv.X, lv.Y);
        }

        public static implicit operator LocValue(Vector2 v)
        {
            LocValue lv;
            lv.X = (int)v.X;
            lv.Y = (int)v.Y;
            return lv;
        }

        public int X;
        public int Y;

        /// <summary>
        /// With the empty prefix the elements are named "_x" and "_y".
        /// </summary>
        public void WriteToXMLFile(ref XmlWriter writer) { WriteToXMLFile(ref writer, ""); }
        public void WriteToXMLFile(ref XmlWriter writer, string elementName)
        {
            writer.WriteElementString(elementName + "_x", X.ToString());
            writer.WriteElementString(elementName + "_y", Y.ToString());
        }
        public void ReadFromXMLFile(XmlReader reader)
        {
            // Each call consumes one element and advances the reader, so x must be read before y;
            // element names are not checked.
            X = reader.ReadElementContentAsInt();
            Y = reader.ReadElementContentAsInt();
        }

        public override string ToString()
        {
            // Formats as "(3,4)" with no spaces.
            return "(" + X + "," + Y + ")";
        }
    }
}
