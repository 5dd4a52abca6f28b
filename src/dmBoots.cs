/*
 * Boots are an armor subtype with no behavior beyond dmArmor.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmBoots : dmArmor
    {
        public dmBoots()
            : base()
        {
        }

    }
}
