/*
 * Runs a shop that moves wargear between the player and the armory. Opening the shop sets a
 * take-wargear transaction. Buying from the player shows only items that can be stored as wargear
 * and switches to a store-wargear transaction. Both banter texts end with the armory's used/total
 * slot count.
 */
using System;

namespace DungeonMans
{
    public class dmWargearShopkeeper : dmShopkeeper
    {
                public override void OpenShop(dmGame theGame, dmCreature customer)
        {
            base.OpenShop(theGame, customer);
            // Set after the base call, so this transaction type is the one in effect once the shop
            // is open.
            theGame.currentTransactionType = TransactionType.TRANSTYPE_TakeWargear;
        }

        public override void PrepareShopInventory(dmGame theGame)
        {
            // The shop's stock is the armory's wargear storage rather than generated items.
            inventoryList = dmArmory.wargearStorage;
        }

        public override void BuyFromPlayer(dmGame theGame)
        {
            // The list is filled with all items first and filtered below.
            theGame.FillInventoryListWithItems(typeof(dmItem), false);

            // only want to trade wargear items
            theGame.displayInventoryList.RemoveAll(delegate(dmInventoryListItemHolder d) { return (!d.myItem.CanBeStoredAsWargear()); });

            theGame.displayInventoryList.Sort(dmUtilities.SortInventoryItems);
            theGame.bShopMode = true;
            theGame.currentTransactionType = TransactionType.TRANSTYPE_StoreWargear;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;
            // Selection starts at the first entry of the filtered, sorted list.
            theGame.iSelectedInventoryItemIndex = 0;
        }

        public override void GetBanterForPurchase(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = "";
            // The count ends the text, e.g. 7 stored of 10 slots gives "7/10".
            strEnd = "ͯ" + " " + "Ʊ" + " " + "֕" + " " + "ੳ" + " " + dmArmory.wargearStorage.Count + "/" + dmArmory.iNumArmoryStorageSlots;
            // Only an exact match of count and slot total wraps the text in the ^1 and ^7 markers.
            if (dmArmory.wargearStorage.Count == dmArmory.iNumArmoryStorageSlots)
            {
                strEnd = "^1" + strEnd + "^7";
            }
        }

        public override void GetBanterForSale(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = "";
            // Builds the same text as the purchase banter, so both directions show the same slot
            // readout.
            strEnd = "ͯ" + " " + "Ʊ" + " " + "֕" + " " + "ੳ" + " " + dmArmory.wargearStorage.Count + "/" + dmArmory.iNumArmoryStorageSlots;
            if (dmArmory.wargearStorage.Count == dmArmory.iNumArmoryStorageSlots)
            {
                strEnd = "^1" + strEnd + "^7";
            }
        }
    }
}
