/*
 * Declares an equippable type that adds no members of its own to dmEquippable.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class dmTrinket : dmEquippable
    {
    }
}
