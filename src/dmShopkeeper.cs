/*
 * Runs a town merchant that is configured from archetypes or entity definitions and greets
 * visitors in the log when they open its door. On contact or use it shows a shop menu whose
 * answers open the buy view, the sell view, or a bulk sale of the hero's items. Stock is generated
 * lazily: CalculateShopRank sets prestige and base rank from the town's gazetteer entry, or from
 * the level threat outside towns. PrepareShopInventory then rolls a per-shop item table and fills
 * the inventory from it, adding stock as prestige rises. Prices in banter and bulk sales scale
 * with prestige, and answers are routed by bInRentBedDialog and strConversation, which are set
 * when each dialog is spawned.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class dmShopkeeper : dmTownsmans
    {
        public string strWelcomeFormula;
        public string strSnarkyWelcomeFormula;
        
        public bool bWelcomedHero;
        public bool bHeroCanUseMyStuff;
        public bool bInRentBedDialog;

        /// <summary>
        /// Total offered for the pending bulk sale; PrepareBuyPlayerTrash computes it, and
        /// BuyPlayerTrash pays it out and zeroes it.
        /// </summary>
        private int iCoinValueOfTrashItems;
        public ShopType shopType;
        /// <summary>
        /// Once true, OpenShop stops restocking an empty shop on its own; PostShopDialog's restock
        /// check does not look at this flag.
        /// </summary>
        private bool bHasFilledWithShopInventory;

        /// <summary>
        /// "sell_trash" sends the next answer to the bulk-sale confirmation; any other value sends
        /// it to the main menu.
        /// </summary>
        private string strConversation;
        public string strMasterShopTable;
        
        /// <summary>
        /// Item the cached banter lines were rolled for; the lines are re-rolled only when the
        /// selected item changes, and sale and purchase banter share this cache.
        /// </summary>
        private dmItem currentBanterItem;

        private string strBanterStart;
        private string strBanterEnd;
        /// <summary>
        /// Shop level from the town's gazetteer entry, or 0 outside towns; it raises item level,
        /// enchantment bonus and stock count, and shifts both buy and sell prices.
        /// </summary>
        private int iShopPrestige;
        private int iBaseShopRank;
        private GazetteerTownEntry myGTE;
        /// <summary>
        /// Signed change in prestige since the last calculation; each rank adds three items to the
        /// next restock, after which PrepareShopInventory resets it to 0.
        /// </summary>
        private int iNewProsperityRanksForInventory;
        /// <summary>
        /// Rolled once per shop and saved, so every later restock draws from the same table.
        /// </summary>
        private string strMyShopItemTable;
        public dmShopkeeper()
        {
            strSnarkyWelcomeFormula = null;
            strWelcomeFormula = null;
            bWelcomedHero = false;
            bHeroCanUseMyStuff = false;
            bInRentBedDialog = false;
            bDontSwapWithHero = true;
        }
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmShopkeeper");
            writer.WriteElementString("bWelcomedHero", bWelcomedHero.ToString());
            writer.WriteElementString("bHeroCanUseMyStuff", bHeroCanUseMyStuff.ToString());
            writer.WriteElementString("shopType", ((int)shopType).ToString());
            writer.WriteElementString("filledshop", bHasFilledWithShopInventory.ToString());
            // A missing table is saved as empty text; PrepareShopInventory treats empty like null
            // and rolls a new table.
            writer.WriteElementString("strMyShopItemTable", strMyShopItemTable != null ? strMyShopItemTable : "");
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmShopkeeper")
            {
                reader.Read();

                // The booleans were written with bool.ToString, so they are parsed with
                // dmUtilities.ParseBoolean in the same order they were written.
                bWelcomedHero = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bHeroCanUseMyStuff = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                // shopType was saved as its integer value, so the cast restores it directly.
                shopType = (ShopType)reader.ReadElementContentAsInt();
                bHasFilledWithShopInventory = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                strMyShopItemTable = reader.ReadElementContentAsString();

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }
        public override void InitFromArchetype(dmObject _arc)
        {
            // Only configuration is copied; runtime state such as the welcome flags and the rolled
            // item table starts fresh.
            dmShopkeeper arc = (dmShopkeeper)_arc;
            this.strWelcomeFormula = arc.strWelcomeFormula;
            this.strSnarkyWelcomeFormula = arc.strSnarkyWelcomeFormula;
            this.strMasterShopTable = arc.strMasterShopTable;
            this.shopType = arc.shopType;
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            // Starts from the first pair regardless of any earlier reads of the definition.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                // Keys are matched case-insensitively and the string values are stored lowercased;
                // unknown keys and unknown shop types leave the fields unchanged.
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "strwelcomeformula":
                        this.strWelcomeFormula = value.ToLowerInvariant();
                        break;
                    case "strsnarkywelcomeformula":
                        this.strSnarkyWelcomeFormula = value.ToLowerInvariant();
                        break;
                    case "strmastershoptable":
                        this.strMasterShopTable = value.ToLowerInvariant();
                        break;

                    case "shoptype":
                    {
                        switch (value.ToLowerInvariant())
                        {
                            case "inn":
                                this.shopType = ShopType.ST_Inn;
                                break;
                            case "weapons":
                                this.shopType = ShopType.ST_Weapons;
                                break;
                            case "armor":
                                this.shopType = ShopType.ST_Armor;
                                break;
                            case "tavern":
                                this.shopType = ShopType.ST_Tavern;
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void AlertDoorOpen(dmDoor dmDoor, dmActor pOpener)
        {
            if (pOpener == null)
            {
                return;
            }
            // Uses an exact type match, so only an actual dmHero counts as an already-welcomed
            // hero here.
            if (this.bWelcomedHero && pOpener.GetType() == typeof(dmHero))
            {
                base.AlertDoorOpen(dmDoor, pOpener);
                return;
            }
            if (pOpener == this)
            {
                base.AlertDoorOpen(dmDoor, pOpener);
                return;
            }
            // The opener's name becomes token 0 for the welcome formula roll; a fixed fallback is
            // used when the opener has no name.
            string[] tokens = new string[10];
            tokens[0] = pOpener.Name;
            if (tokens[0] == null)
            {
                tokens[0] = "ɼ ͡ Ē Ÿ \u07BA ŕ ɢ ɿ ͮ ć";
            }
            dmUtilities.AddStringToLog(Name + "ࣜ ੳ ^3" + dmUtilities.RollOnTable(strWelcomeFormula, 0, tokens));
            // Only the hero sets the welcome flag, so other creatures are greeted every time they
            // open the door.
            if (!this.bWelcomedHero && pOpener.GetType() == typeof(dmHero))
            {
                this.bWelcomedHero = true;
            }
            base.AlertDoorOpen(dmDoor, pOpener);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Unlike AlertDoorOpen, this type test also accepts subclasses of dmHero; the menu is
            // posted and the base behavior still runs.
            if (encroacher is dmHero)
            {
                PostShopDialog((dmHero)encroacher);
            }

            return base.EncroachedBy(encroacher, theGame);
        }
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            // The rent-bed answer is checked first and its flag is cleared immediately, so the
            // next answer falls through to the shop branches.
            if (this.bInRentBedDialog)
            {
                this.bInRentBedDialog = false;
                switch (iResponseNum)
                {
                    case 0:
                        // Charges 100 coins; whether the transaction succeeded decides if the hero
                        // may use the shop's stuff.
                        this.bHeroCanUseMyStuff = theGame.TransactionBetween(theGame.dungeonMans, this, 100, "");
                        if (this.bHeroCanUseMyStuff)
                        {
                            theGame.AddStringToLog("");
                        }
                        else
                        {
                            theGame.AddStringToLog("");
                        }
                        break;

                    case 1:
                        theGame.AddStringToLog("");
                        break;
                }
                base.ProcessDialogResponse(iResponseNum, theGame);
                return;
            }

            // The tag is cleared before selling, so only answer 0 completes the sale; the display
            // list is cleared whether or not the sale happens.
            if (strConversation == "sell_trash")
            {
                strConversation = null;
                if (iResponseNum == 0)
                {
                    BuyPlayerTrash(theGame);
                }
                theGame.displayInventoryList.Clear();
            }
            else
            {
                // These indices match the order of PostShopDialog's responses: 0 opens the shop, 1
                // sells single items, 2 bulk-sells vendor trash, and 3 bulk-sells everything but
                // equipped and locked items.
                switch (iResponseNum)
                {
                    case 0:
                        this.OpenShop(theGame, theGame.dungeonMans);
                        break;
                    case 1:
                        this.BuyFromPlayer(theGame);
                        break;
                    case 2:
                        this.PrepareBuyPlayerTrash(theGame, false);
                        break;
                    case 3:
                        this.PrepareBuyPlayerTrash(theGame, true);
                        break;
                }
            }
            base.ProcessDialogResponse(iResponseNum, theGame);
        }

        public void RentBedToHero(dmGame theGame)
        {
            string[] resp = new string[2];
            resp[0] = "";
            resp[1] = "Ҳ \u07BB ć";
            dmDialogBox rentDialog = new dmDialogBox(this, "", resp);
            theGame.SpawnDialog(rentDialog);
            // Set after spawning, so the hero's answer is handled by the rent branch of
            // ProcessDialogResponse.
            bInRentBedDialog = true;
        }

        public virtual void GetBanterForSale(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = strBanterStart;
            strEnd = strBanterEnd;

            // With the same item selected as last time, the cached lines are returned without
            // re-rolling.
            if (itemSelected == currentBanterItem)
            {
                return;
            }
            currentBanterItem = itemSelected;
            // Selecting null clears the cached item but keeps the previous lines.
            if (currentBanterItem != null)
            {
                int iPrice = currentBanterItem.GetBuyFromVendorPrice();
                // Shown price is the vendor price after the prestige discount, e.g. 1000 at
                // prestige 5 becomes 900.
                iPrice = ModifyItemSellToPlayerPrice(iPrice);

                strBanterStart = dmUtilities.RollOnTable("shopkeeper_sale_banter_start", 0);
                string[] token = new string[1] { dmUtilities.ConvertIntToCoinString(iPrice) };
                strBanterEnd = dmUtilities.RollOnTable("shopkeeper_sale_banter_end", 0, token);
            }

            strFirst = strBanterStart;
            strEnd = strBanterEnd;
        }

        public virtual void GetBanterForPurchase(dmItem itemSelected, ref string strFirst, ref string strEnd)
        {
            strFirst = strBanterStart;
            strEnd = strBanterEnd;
            if (itemSelected == currentBanterItem)
            {
                return;
            }
            currentBanterItem = itemSelected;
            if (currentBanterItem != null)
            {
                int iPrice = currentBanterItem.GetSellToVendorPrice();
                // Shown price is the sell price after the prestige markup, e.g. 1000 at prestige 5
                // becomes 1150.
                iPrice = ModifyItemBuyFromPlayerPrice(iPrice);

                strBanterStart = dmUtilities.RollOnTable("shopkeeper_purchase_banter_start", 0);
                string[] token = new string[1] { dmUtilities.ConvertIntToCoinString(iPrice) };
                strBanterEnd = dmUtilities.RollOnTable("shopkeeper_purchase_banter_end", 0, token);
            }

            strFirst = strBanterStart;
            strEnd = strBanterEnd;
        }

        public void CalculateShopRank()
        {
            int iOldShopRank = this.iShopPrestige;

            dmGame game = dmUtilities.theGame;
            dmDungeonLevel currentLevel = (dmDungeonLevel)game.theCurrentLevel;
            if (currentLevel is dmTown)
            {
                {
                    int whocares = 0;
                    // The town entry is found by the level's name; the value returned through the
                    // ref argument is not used.
                    this.myGTE = dmGazetteer.GetGTEForTown(game.theCurrentLevel.levelName, ref whocares);
                    this.iShopPrestige = this.myGTE.iShopLevel;
                    this.iBaseShopRank = this.myGTE.iThreatLevel;
                }
            }
            else
            {
                this.iShopPrestige = 0;
                this.iBaseShopRank = currentLevel.iActualThreat;
            }

            // Only a change updates the stored difference, so calling this twice in a row (as
            // PostShopDialog followed by PrepareShopInventory does) keeps the first call's result;
            // for example, prestige going from 2 to 5 stores 3.
            if (iOldShopRank != this.iShopPrestige)
            {
                this.iNewProsperityRanksForInventory = this.iShopPrestige - iOldShopRank;
                // we don' want to just delete our old inventory, because people will cheese it on purpose.
            }
        }

        public virtual void PrepareShopInventory(dmGame theGame)
        {
            if (this.inventoryList == null)
            {
                this.inventoryList = new List<dmItem>();
            }

            CalculateShopRank();

            // For example, threat 4 and prestige 2 give item level 6, which is used for the table
            // roll and for generated items.
            int iItemLevel = this.iBaseShopRank + this.iShopPrestige;

            // Create a item table for me if I don't have one. :D
            if (this.strMyShopItemTable == null || this.strMyShopItemTable == "")
            {
                string strDefaultItemTable = null;
                if (this.strMasterShopTable != null && this.strMasterShopTable != "")
                {
                    // Two-stage roll: the master table yields a table name, which is then rolled
                    // at the item level to pick this shop's own item table.
                    strDefaultItemTable = dmUtilities.RollOnTable(this.strMasterShopTable, 0);
                }
                else
                {
                    strDefaultItemTable = dmUtilities.RollOnTable("master_shop_type_table", 0);
                }
                this.strMyShopItemTable = dmUtilities.RollOnTable(strDefaultItemTable, iItemLevel);

            }
            // Figure out how many things to put the store.

            int iNumItems = (this.iNewProsperityRanksForInventory * 3);
            // New ranks give three items each; when there are none, or the shop is empty, a dice
            // roll whose expression embeds the prestige is added, e.g. "2x3+4d4+3" at prestige 2.
            if (iNumItems == 0 || this.inventoryList.Count == 0)
            {
                iNumItems += dmUtilities.RollDice(String.Format("{0}x3+4d4+3", this.iShopPrestige));
            }
            // Applies a global 8% per prestige rank (24% at prestige 3) while spawning, and must
            // go back to 0 afterward because every other item generation shares it.
            dmUtilities.iGlobalEnchantmentBonusPercent = this.iShopPrestige * 8;
            for (int i1 = 0; i1 < iNumItems; i1++)
            {
                string strItemOfThisShitLevel = dmUtilities.RollOnTable(this.strMyShopItemTable, 0);

                dmItem item = null;
                // Entries starting with "tt" skip archetype spawning; they, along with failed or
                // null spawns, are generated from the rolled entry at the item level instead.
                if (!strItemOfThisShitLevel.StartsWith("tt"))
                {
                    try
                    {
                        item = theGame.SpawnItemFromArchetype(strItemOfThisShitLevel);
                    }
                    catch
                    {
                    }
                }
                if (item == null)
                {
                    item = dmUtilities.GenerateItemFromSpecificTable(strItemOfThisShitLevel, iItemLevel);
                }

                // Items that still fail are skipped, so the shop may receive fewer than iNumItems.
                if (item != null)
                {
                    item.bStorebought = true;
                    AddItemToInventoryList(item);
                }
            }
            dmUtilities.iGlobalEnchantmentBonusPercent = 0;
            this.iNewProsperityRanksForInventory = 0;
            this.bHasFilledWithShopInventory = true;
        }

        public virtual void OpenShop(dmGame theGame, dmCreature customer)
        {

            // && binds tighter than ||, so the shop restocks when there are new ranks, or when it
            // has never been filled and has no stock.
            if (this.iNewProsperityRanksForInventory > 0 || !this.bHasFilledWithShopInventory && (this.inventoryList == null || this.inventoryList.Count <= 0))
            {
                this.PrepareShopInventory(theGame);
            }
            // Afterwards the game is put into buy mode with this shopkeeper, the left side of the
            // shop window active, and the first item selected.
            theGame.FillInventoryListWithShopkeeperInventory(this);

            theGame.bShopMode = true;
            theGame.currentTransactionType = TransactionType.TRANSTYPE_PlayerBuyFromMerchant;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;
            theGame.iSelectedInventoryItemIndex = 0;
        }

        public virtual void BuyFromPlayer(dmGame theGame)
        {
            // Lists the hero's items for sale and sorts them before switching the game to sell
            // mode.
            theGame.FillInventoryListWithItems(typeof(dmItem), true);
            theGame.displayInventoryList.Sort(new Comparison<dmInventoryListItemHolder>(dmUtilities.SortInventoryItems));
            theGame.bShopMode = true;
            theGame.currentTransactionType = TransactionType.TRANSTYPE_PlayerSellToMerchant;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;
            theGame.iSelectedInventoryItemIndex = 0;
        }

        public int ModifyItemSellToPlayerPrice(int iBasePrice)
        {
            // Discount is 2% per prestige rank, and the cast truncates it; for example, base 99 at
            // prestige 1 gives 99 - 1 = 98.
            return iBasePrice - (int)(iBasePrice * (this.iShopPrestige * 0.02f));
        }

        public int ModifyItemBuyFromPlayerPrice(int iBasePrice)
        {
            // Markup is 3% per prestige rank, also truncated; for example, 1000 at prestige 5
            // gives 1000 + 150 = 1150.
            return iBasePrice + (int)(iBasePrice * (this.iShopPrestige * 0.03f));
        }

        public virtual void PrepareBuyPlayerTrash(dmGame theGame, bool bEverythingButEquippedAndLocked)
        {
            if (bEverythingButEquippedAndLocked)
            {
                theGame.FillPlayerSaleListWithEverythingButEquippedAndLocked();
            }
            else
            {
                theGame.FillPlayerSaleListWithVendorTrashArmsAndArmor();
            }

            this.iCoinValueOfTrashItems = 0;
            // Item IDs are resolved through the hero's inventory, and their sell prices are
            // summed.
            foreach (int item in theGame.playerBulkSaleList)
            {
                dmItem selectedItem = theGame.dungeonMans.GetItemByID(item);
                this.iCoinValueOfTrashItems += selectedItem.GetSellToVendorPrice();
            }
            // The markup is applied once to the total, which can differ from marking up each item
            // by the truncated amounts.
            this.iCoinValueOfTrashItems = ModifyItemBuyFromPlayerPrice(this.iCoinValueOfTrashItems);

            dmDialogBox dlg = new dmDialogBox();
            dlg.dialogInstigator = this;
            if (bEverythingButEquippedAndLocked)
            {
                dlg.strDialogText = "" + dmUtilities.ConvertIntToCoinString(this.iCoinValueOfTrashItems) + "! \n \nѷ ō ੴ ";
            }
            else
            {
                dlg.strDialogText = "" + dmUtilities.ConvertIntToCoinString(this.iCoinValueOfTrashItems) + "! \n \nѷ ō ੴ ";
            }
            dlg.iNumResponses = 2;
            dlg.dialogResponses[0] = "ѷ ō ੯ ";
            dlg.dialogResponses[1] = "";

            // Tags the conversation so ProcessDialogResponse completes the sale on answer 0 and
            // cancels otherwise.
            strConversation = "sell_trash";
            theGame.SpawnDialog(dlg);
        }

        public virtual void BuyPlayerTrash(dmGame theGame)
        {
            dmHero hero = theGame.dungeonMans;
            List<dmItem> itemList = new List<dmItem>();
            foreach (int item in theGame.playerBulkSaleList)
            {
                // Items are removed from the hero first and stocked afterwards; the payment is the
                // total computed in PrepareBuyPlayerTrash, not recomputed here.
                dmItem theItem = hero.RemoveItemByID(item, false);
                itemList.Add(theItem);
            }
            foreach (dmItem ware in itemList)
            {
                this.AddItemToInventoryList(ware);
            }
            hero.iMoney += this.iCoinValueOfTrashItems;

            theGame.AddStringToLog(hero.Name + "" + dmUtilities.ConvertIntToCoinString(this.iCoinValueOfTrashItems) + "ƌ ħ ˻ ҩ ੯ ", hero);
            dmAudio.PlayFX("pickup_coin");
            this.iCoinValueOfTrashItems = 0;
            // Resetting the value and the list keeps a later sale from paying out or removing
            // these items again.
            theGame.playerBulkSaleList.Clear();
        }

        public override bool AllowObjectToBeUsed(dmUsableActor usableActor, dmActor user, dmGame theGame)
        {
            // Only the hero gets the menu, and use is always allowed.
            if (user == theGame.dungeonMans)
            {
                PostShopDialog((dmHero)user);
            }
            return true;
        }

        void PostShopDialog(dmHero hero)
        {
            strConversation = "";
            dmGame game = dmUtilities.theGame;

            this.CalculateShopRank();

            // Unlike OpenShop, this restocks whenever the shop is empty, even if it was filled
            // before.
            if (this.inventoryList == null || this.inventoryList.Count <= 0 || this.iNewProsperityRanksForInventory > 0)
            {
                this.PrepareShopInventory(game);
            }

            // The position of each response is the index ProcessDialogResponse receives; the fifth
            // response, index 4, matches no case there.
            string[] resp = { "", 
                                "Ѹ ѣ ɂ Ċ Ŋ ਤ ̽ ۲ ѻ Ȃ ʮ ć", 
                                "",
                                "",
                                 ""
                            };
            string intro = "";
            // Heroes with the snarky class feature get a different intro line.
            if ((hero.enabledClassFeatures & (uint)ClassFeatures.CF_Snarky) != 0)
            {
                intro = "";
            }

            dmDialogBox shoppingMenu = new dmDialogBox(this, intro, resp);
            game.SpawnDialog(shoppingMenu);
        }


    }
}
