/*
 * Pairs an item with a selection flag and a quantity for one inventory list entry.
 */
namespace DungeonMans
{
    public class dmInventoryListItemHolder
    {
        public dmItem myItem;
        public bool bSelected;
        public int iQuantity;
    }
}
