/*
 * Defines a trinket whose item data string is always empty.
 */
namespace DungeonMans
{
    public class dmRing : dmTrinket
    {
        public override string GetItemDataString()
        {
            return "";
        }
    }
}
