/*
 * Pants are an armor subtype with no behavior beyond dmArmor.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmPants : dmArmor
    {
        public dmPants()
            : base()
        {
        }
    }
}
