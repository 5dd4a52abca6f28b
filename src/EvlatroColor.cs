/*
 * Holds three fixed, fully opaque colors as shared static values that any part of the game can
 * reuse.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public static class EvlatroColor
    {
        public static Color Cyan = new Color(29, 221, 247, 255);
        public static Color Yellow = new Color(239, 197, 27, 255);
        public static Color Orange = new Color(245, 125, 31, 255);
    }
}
