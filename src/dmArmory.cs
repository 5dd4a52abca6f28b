/*
 * Runs the academy armory as a static menu state machine over shared static state: metal stock per
 * tier, starting-gear upgrade levels, the hammer list, learned blueprints and the wargear vault.
 * Each frame HandleArmoryInput reads the executed actions, moves the selection and hands a
 * confirmed row to Choose, which buys, melts, crafts or switches screens through SetState.
 * DrawArmoryMenu then draws either a renderer screen or the generic list built by GetMenuLines,
 * whose row order is the order Choose indexes into. Spending always goes through Pay, so a failed
 * purchase takes no metal. AssignGame must run first, since nearly every path reads theGame, and
 * SaveArmory and LoadArmory handle the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// The academy armory: melts gear into metal, upgrades starting gear, forges learned upgrade hammers,
    /// crafts blueprints and keeps the wargear vault. Saved with the gazetteer.
    /// </summary>
    public static class dmArmory
    {
        /// <summary>
        /// The screen the armory is on; within this class SetState is its only writer, and each
        /// change resets selection, scroll and fail shake.
        /// </summary>
        public enum ArmoryMenuState
        {
            main,
            choose_melt,
            confirm_melt,
            post_melt,
            upgrade_gear_main_menu,
            purchase_hammer_menu,
            storage_main_menu,
            storage_upgrade_storage,
            craft_item_mode,
            select_blueprint
        }

        /// <summary>
        /// Starting-gear categories, in the order the upgrade menu lists them; MAX sizes
        /// upgradeValues and marks an item with no category.
        /// </summary>
        public enum ArmoryUpgradeItems
        {
            weapon,
            ranged,
            shield,
            helm,
            armor,
            MAX
        }

        /// <summary>
        /// Metal tiers run 1 to 5 in the tier-based methods and 0 to 4 as indexes into metalStock
        /// and strElementNames.
        /// </summary>
        private const int kNumTiers = 5;
        /// <summary>
        /// The vault starts with 10 slots, and each bought expansion adds 5.
        /// </summary>
        private const int kBaseStorageSlots = 10;
        private const int kStorageSlotsPerUpgrade = 5;
        /// <summary>
        /// Highest level any starting-gear category can be bought up to.
        /// </summary>
        private const int kMaxGearUpgrade = 5;
        /// <summary>
        /// Rows a list menu shows at once; longer lists scroll.
        /// </summary>
        private const int kVisibleRows = 11;
        private static readonly string[] strElementNames = { "Tin", "Iron", "Steel", "Mithril", "Starmetal" };
        private static readonly string[] strUpgradeNames = { "Weapons", "Ranged Weapons", "Shields", "Helms", "Armor" };

        private static dmGame theGame;
        public static ArmoryMenuState menuState;
        public static int iSelectedIdx;
        public static int iMenuChoicesCount;
        public static int iDrawBlueprintListFirstItem;
        public static float fFailShake;
        public static int iNumArmoryStorageSlots = kBaseStorageSlots;
        /// <summary>
        /// Items held in the wargear vault; saved as each archetype name followed by that item's
        /// own data.
        /// </summary>
        public static List<dmItem> wargearStorage = new List<dmItem>();
        public static List<dmBlueprintData> learnedBlueprints = new List<dmBlueprintData>();
        public static dmBlueprintData selectedBlueprint;

        /// <summary>
        /// Bought level per ArmoryUpgradeItems category, 0 to kMaxGearUpgrade; each level adds one
        /// magic plus to new gear of that category.
        /// </summary>
        private static int[] upgradeValues = new int[(int)ArmoryUpgradeItems.MAX];
        /// <summary>
        /// Metal held per tier, indexed by tier minus one.
        /// </summary>
        private static int[] metalStock = new int[kNumTiers];
        /// <summary>
        /// Hammer entries keyed by archetype and hammer type; locked entries are listed in the
        /// forge menu but cannot be bought.
        /// </summary>
        private static List<HammerUnlockData> hammerList = new List<HammerUnlockData>();
        /// <summary>
        /// Lazily rebuilt list of meltable hero items; the dirty flag forces a rebuild on the next
        /// read.
        /// </summary>
        private static List<dmItem> heroVaultCache = new List<dmItem>();
        private static bool bHeroVaultCacheDirty = true;
        /// <summary>
        /// Item picked on the melt list and awaiting confirmation; the confirm_melt screen reads
        /// its name, so it must be set before that state is entered.
        /// </summary>
        private static dmItem meltTarget;
        /// <summary>
        /// Text for the post-melt screen, written by MeltItem.
        /// </summary>
        private static string strResultMessage = "";
        /// <summary>
        /// Created on the first vault visit and reused afterwards.
        /// </summary>
        private static dmWargearShopkeeper vaultKeeper;

        /// <summary>
        /// Must be called before any other armory method; it also wipes all armory state through
        /// ClearArmory.
        /// </summary>
        public static void AssignGame(dmGame game)
        {
            theGame = game;
            ClearArmory();
        }

        /// <summary>
        /// Resets everything to a fresh armory; LoadArmory calls it first, so a load never merges
        /// with earlier state.
        /// </summary>
        public static void ClearArmory()
        {
            Array.Clear(upgradeValues, 0, upgradeValues.Length);
            Array.Clear(metalStock, 0, metalStock.Length);
            hammerList.Clear();
            wargearStorage.Clear(); // the same list stays shared with the vault keeper
            learnedBlueprints.Clear();
            iNumArmoryStorageSlots = kBaseStorageSlots;
            selectedBlueprint = null;
            meltTarget = null;
            // SetState also switches the game out of craft-item mode when a game is assigned.
            SetState(ArmoryMenuState.main);
        }

        #region metal and costs
        public static string GetElementNameForTier(int iTier)
        {
            // Out-of-range tiers are clamped to 1..5 first, so tier 0 reads as Tin and tier 9 as
            // Starmetal.
            return strElementNames[Math.Max(1, Math.Min(kNumTiers, iTier)) - 1];
        }

        public static bool CanAffordUpgrade(int iCost, int iTier)
        {
            // A tier outside 1..5 returns false before metalStock is indexed, so a bad tier fails
            // instead of throwing.
            return iTier >= 1 && iTier <= kNumTiers && metalStock[iTier - 1] >= iCost;
        }

        /// <summary>
        /// Metal is deducted only after the affordability check passes; false means nothing
        /// changed.
        /// </summary>
        private static bool Pay(int iCost, int iTier)
        {
            if (!CanAffordUpgrade(iCost, iTier))
            {
                return false;
            }
            metalStock[iTier - 1] -= iCost;
            return true;
        }

        private static string GetMetalStockString()
        {
            string str = "";
            for (int i = 0; i < kNumTiers; i++)
            {
                if (metalStock[i] > 0)
                {
                    // Only tiers holding metal are listed, joined by a comma and two spaces: 120
                    // Iron and 40 Mithril give "Metal: 120 Iron,  40 Mithril".
                    str += (str == "" ? "" : ",  ") + metalStock[i] + " " + strElementNames[i];
                }
            }
            return "Metal: " + (str == "" ? "none" : str);
        }

        /// <summary>
        /// Derives the next expansion price from the slots already bought. iIdxTier is a 0-based
        /// index, so callers pass iIdxTier + 1 to tier-based methods. Example: 25 slots give step
        /// 3, Mithril, cost 250; 35 slots give step 5, capped to index 4 (Starmetal), cost 350.
        /// </summary>
        public static void GetCostToUpgradeVaultStorage(ref int iCost, ref int iIdxTier)
        {
            int iStep = Math.Max(0, (iNumArmoryStorageSlots - kBaseStorageSlots) / kStorageSlotsPerUpgrade);
            iIdxTier = Math.Min(kNumTiers - 1, iStep);
            iCost = 100 + 50 * iStep;
        }

        public static bool CanUpgradeVaultStorage()
        {
            int iCost = 0;
            int iIdxTier = 0;
            GetCostToUpgradeVaultStorage(ref iCost, ref iIdxTier);
            return CanAffordUpgrade(iCost, iIdxTier + 1);
        }

        public static bool IsWargearStorageFull()
        {
            return wargearStorage.Count >= iNumArmoryStorageSlots;
        }

        /// <summary>
        /// Level n costs 100 + 50n metal of tier n + 1, capped at 5: level 0 costs 100 Tin, level 2
        /// costs 200 Steel, level 4 costs 300 Starmetal.
        /// </summary>
        private static void GetGearUpgradeCost(int iLevel, out int iCost, out int iTier)
        {
            iTier = Math.Min(kNumTiers, iLevel + 1);
            iCost = 100 + 50 * iLevel;
        }

        private static int GetHammerCost(HammerUnlockData hud)
        {
            // Price grows with the hammer's tier: a tier 3 hammer costs 125 tier 3 metal.
            return 50 + 25 * hud.iTier;
        }
        #endregion

        #region starting gear upgrades
        /// <summary>
        /// Categories outside the enum range are ignored; the value itself is stored unclamped.
        /// </summary>
        public static void SetUpgradeValue(ArmoryUpgradeItems item, int iValue)
        {
            if (item >= 0 && item < ArmoryUpgradeItems.MAX)
            {
                upgradeValues[(int)item] = iValue;
            }
        }

        /// <summary>
        /// Ranged weapons and staves are tested before dmWeapon, so any of them that is also a
        /// weapon lands in the ranged category; MAX means the armory does not upgrade this kind of
        /// item.
        /// </summary>
        private static ArmoryUpgradeItems GetUpgradeCategory(dmItem item)
        {
            if (item is dmRangedWeapon || item is dmWizardStaff) return ArmoryUpgradeItems.ranged;
            if (item is dmWeapon) return ArmoryUpgradeItems.weapon;
            if (item is dmShield) return ArmoryUpgradeItems.shield;
            if (item is dmHelm) return ArmoryUpgradeItems.helm;
            if (item is dmArmor) return ArmoryUpgradeItems.armor;
            return ArmoryUpgradeItems.MAX;
        }

        /// <summary>
        /// Adds the bought level for the item's category to its magic bonus, on top of any bonus it
        /// already has, and marks it identified. The same instance is changed and returned; items
        /// with no category or a zero level pass through unchanged.
        /// </summary>
        public static dmItem UpgradeItemBasedOnArmoryUpgradeValues(dmItem item)
        {
            ArmoryUpgradeItems category = GetUpgradeCategory(item);
            if (category != ArmoryUpgradeItems.MAX && upgradeValues[(int)category] > 0)
            {
                item.iMagicPlusToItem += upgradeValues[(int)category];
                item.bIsIdentified = true;
            }
            return item;
        }

        /// <summary>
        /// i is an ArmoryUpgradeItems index, matching the row of the upgrade menu.
        /// </summary>
        private static bool BuyGearUpgrade(int i)
        {
            int iCost, iTier;
            GetGearUpgradeCost(upgradeValues[i], out iCost, out iTier);
            // The max-level test comes first, so at level 5 Pay is never reached and no metal is
            // taken.
            if (upgradeValues[i] >= kMaxGearUpgrade || !Pay(iCost, iTier))
            {
                return false;
            }
            upgradeValues[i]++;
            return true;
        }

        /// <summary>
        /// Reads the price for the current slot count, pays in that price's tier, then adds one
        /// expansion worth of slots.
        /// </summary>
        private static bool BuyStorageUpgrade()
        {
            int iCost = 0;
            int iIdxTier = 0;
            GetCostToUpgradeVaultStorage(ref iCost, ref iIdxTier);
            if (!Pay(iCost, iIdxTier + 1))
            {
                return false;
            }
            iNumArmoryStorageSlots += kStorageSlotsPerUpgrade;
            return true;
        }
        #endregion

        #region hammers and blueprints
        /// <summary>
        /// Entries are unique per archetype and hammer type. iTier is used only when a new entry is
        /// created, so an existing entry keeps its tier. The friendly name stays the archetype name
        /// when no magic modifier info exists for it, and a new entry is not unlocked here.
        /// </summary>
        private static HammerUnlockData FindOrAddHammer(string strArc, UpgradeHammerType type, int iTier)
        {
            HammerUnlockData hud = hammerList.Find(h => h.strArchetype == strArc && h.hammerType == type);
            if (hud == null)
            {
                hud = new HammerUnlockData { strArchetype = strArc, hammerType = type, iTier = iTier, strFriendlyName = strArc, strDescription = "" };
                dmMagicModifier mm = theGame.GetMagicModifierInfo(strArc);
                if (mm != null)
                {
                    mm.GetNameAndDescription(ref hud.strFriendlyName, ref hud.strDescription);
                }
                hammerList.Add(hud);
            }
            return hud;
        }

        public static void DebugNukeHammerUpgradeList()
        {
            hammerList.Clear();
        }

        public static void DebugUnlockAllArmoryHammer()
        {
            foreach (HammerUnlockData hud in hammerList)
            {
                hud.bUnlocked = true;
            }
        }

        /// <summary>
        /// The condition short-circuits, so a locked entry or a missing hammer archetype fails
        /// before any metal is taken. The hammer comes from the first dmUpgradeHammer archetype
        /// found, enchanted with the entry's type and modifier.
        /// </summary>
        private static bool BuyHammer(HammerUnlockData hud)
        {
            dmItem hammerArc = theGame.itemArchetypes.Find(a => a is dmUpgradeHammer);
            if (!hud.bUnlocked || hammerArc == null || !Pay(GetHammerCost(hud), hud.iTier))
            {
                return false;
            }
            dmUpgradeHammer hammer = (dmUpgradeHammer)theGame.SpawnItemFromArchetype(hammerArc.ArchetypeName);
            hammer.GenerateEnchant(hud.hammerType, hud.strArchetype, 0);
            theGame.dungeonMans.GiveItemToCharacter(hammer);
            return true;
        }

        // A blueprint also lists the hammers it needs, locked until one of them is melted here.
        public static void AddBlueprintData(dmBlueprintData bpd)
        {
            learnedBlueprints.Add(bpd);
            // A base gear name containing "armor" (matched case-sensitively) asks for armor
            // hammers; any other name, or none, asks for weapon hammers.
            UpgradeHammerType type = (bpd.strBaseGearRequired != null && bpd.strBaseGearRequired.Contains("armor")) ? UpgradeHammerType.armor : UpgradeHammerType.weapon;
            foreach (string strArc in bpd.hammerUpgradesRequired)
            {
                // Hammer tier is the blueprint's base bonus minus 2, clamped to 1..5: a +6
                // blueprint needs tier 4 hammers, a +2 one tier 1.
                FindOrAddHammer(strArc, type, Math.Max(1, Math.Min(kNumTiers, bpd.iBaseItemBonus - 2)));
            }
        }

        private static void LearnBlueprintsFromHero()
        {
            dmHero hero = theGame.dungeonMans;
            // Walks a copy of the inventory because learned blueprint items are removed from the
            // real list during the loop.
            foreach (dmItem item in new List<dmItem>(hero.GetInventoryList()))
            {
                dmBlueprintItem bpi = item as dmBlueprintItem;
                if (bpi != null && bpi.GetBlueprintData() != null)
                {
                    AddBlueprintData(bpi.GetBlueprintData());
                    hero.RemoveItemFromInventory(bpi, true);
                    theGame.AddStringToLog("The armorer studies the blueprint for " + bpi.GetBlueprintData().GetItemName() + ".");
                }
            }
        }

        /// <summary>
        /// Crafting needs the base item in the inventory, every listed hammer, and enough metal at
        /// each tier; metalRequired uses the same 0-based tier index as metalStock.
        /// </summary>
        private static bool CanCraft(dmBlueprintData blue, dmHero hero)
        {
            dmItem baseArc = blue.GetBaseItemArchetype();
            if (baseArc == null || hero.GetItemInInventoryOfThisArchetype(baseArc.ArchetypeName) == null)
            {
                return false;
            }
            foreach (string strHammer in blue.hammerUpgradesRequired)
            {
                if (!hero.HasHammerOfType(strHammer)) return false;
            }
            for (int i = 0; i < kNumTiers; i++)
            {
                if (blue.metalRequired[i] > metalStock[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Spends what CanCraft checked: the base item, one hammer per listed entry and the metal.
        /// It then spawns a fresh item of the base archetype instead of changing the consumed one.
        /// Its bonus is set to the blueprint's value, not added, and the blueprint is removed, so
        /// each one crafts once.
        /// </summary>
        private static bool CraftSelectedBlueprint()
        {
            dmBlueprintData blue = selectedBlueprint;
            dmHero hero = theGame.dungeonMans;
            if (blue == null || !CanCraft(blue, hero))
            {
                return false;
            }

            hero.RemoveItemFromInventory(hero.GetItemInInventoryOfThisArchetype(blue.strBaseGearRequired), true);
            foreach (string strHammer in blue.hammerUpgradesRequired)
            {
                hero.RemoveHammerFromInventory(strHammer, true);
            }
            for (int i = 0; i < kNumTiers; i++)
            {
                metalStock[i] -= blue.metalRequired[i];
            }

            dmItem crafted = theGame.SpawnItemFromArchetype(blue.strBaseGearRequired);
            foreach (string strEnchant in blue.enchantmentsToPlaceOnCraftedItem)
            {
                crafted.AddEnchantment(strEnchant);
            }
            crafted.iMagicPlusToItem = blue.iBaseItemBonus;
            crafted.MakeLegendary(blue.GetItemNameNoGlowing());
            crafted.bIsIdentified = true;
            hero.GiveItemToCharacter(crafted);
            learnedBlueprints.Remove(blue);
            selectedBlueprint = null;
            theGame.AddStringToLog(hero.Name + " forges " + crafted.GetName() + "!");
            return true;
        }
        #endregion

        #region melting
        /// <summary>
        /// Call whenever the hero's inventory or equipped state may have changed; SetState also
        /// calls it on entering choose_melt.
        /// </summary>
        public static void DirtyHeroVaultCache()
        {
            bHeroVaultCacheDirty = true;
        }

        // What the hero carries that the armory can melt.
        private static List<dmItem> GetHeroVaultCache()
        {
            // Rebuilds only when dirty and a hero exists; otherwise the previous list is returned
            // as it was, possibly empty.
            if (bHeroVaultCacheDirty && theGame != null && theGame.dungeonMans != null)
            {
                heroVaultCache.Clear();
                foreach (dmItem item in theGame.dungeonMans.GetInventoryList())
                {
                    // Equipped or inventory-locked items are never offered; apart from
                    // equippables, only upgrade hammers qualify.
                    if (!item.bEquipped && !item.bInventoryLocked && (item is dmEquippable || item is dmUpgradeHammer))
                    {
                        heroVaultCache.Add(item);
                    }
                }
                bHeroVaultCacheDirty = false;
            }
            return heroVaultCache;
        }

        /// <summary>
        /// Hammers melt into no metal and unlock a forge entry instead. Other items give 10, plus
        /// 10 per point of magic bonus either way, plus 20 per magic modifier, doubled for uniques.
        /// Example: a +2 item with one modifier gives 50, or 100 if unique; a -3 item with none
        /// gives 40.
        /// </summary>
        private static int GetMeltValue(dmItem item, out int iTier)
        {
            // The item's tier is clamped to 1..5, so metal always lands in a valid stock slot.
            iTier = Math.Max(1, Math.Min(kNumTiers, item.itemTier));
            if (item is dmUpgradeHammer)
            {
                return 0;
            }
            int iAmount = 10 + 10 * Math.Abs(item.iMagicPlusToItem) + 20 * item.magicModifiers.Count;
            return item.IsUniqueItem() ? iAmount * 2 : iAmount;
        }

        /// <summary>
        /// A hammer unlocks its entry, which is created with the hammer's tier if not yet listed;
        /// any other item adds its melt value to that tier's stock. Either way the item leaves the
        /// inventory, and strResultMessage records the outcome for the post_melt screen.
        /// </summary>
        private static void MeltItem(dmItem item)
        {
            int iTier;
            int iAmount = GetMeltValue(item, out iTier);
            dmUpgradeHammer hammer = item as dmUpgradeHammer;
            if (hammer != null)
            {
                HammerUnlockData hud = FindOrAddHammer(hammer.strMagicModifierArcToApply, hammer.upgradeType, iTier);
                hud.bUnlocked = true;
                strResultMessage = "The armorer can now forge " + hud.hammerType + " hammers: " + hud.strFriendlyName;
            }
            else
            {
                metalStock[iTier - 1] += iAmount;
                strResultMessage = item.GetName() + " melts into " + iAmount + " " + GetElementNameForTier(iTier) + ".";
            }
            theGame.dungeonMans.RemoveItemFromInventory(item, true);
            dmAudio.PlayUIFX("ui_confirm");
        }
        #endregion

        #region menus
        /// <summary>
        /// Every screen change resets selection, scroll and fail shake. bCraftItemMode mirrors
        /// whether the craft screen is active, and entering choose_melt marks the hero cache dirty
        /// so the list reflects the current inventory.
        /// </summary>
        private static void SetState(ArmoryMenuState state)
        {
            menuState = state;
            iSelectedIdx = 0;
            iDrawBlueprintListFirstItem = 0;
            fFailShake = 0f;
            if (theGame != null)
            {
                theGame.bCraftItemMode = (state == ArmoryMenuState.craft_item_mode);
            }
            if (state == ArmoryMenuState.choose_melt)
            {
                DirtyHeroVaultCache();
            }
        }

        // Lines of the list menus; the last one is always Back.
        private static List<string> GetMenuLines(ref string strTitle, ref string strInfo)
        {
            // Row i of each list matches index i in the hero cache, upgradeValues, hammerList or
            // learnedBlueprints, which is how Choose maps a row back to its object. Screens the
            // renderer draws itself fall through the switch with only Back.
            List<string> lines = new List<string>();
            int iCost, iTier;
            switch (menuState)
            {
                case ArmoryMenuState.choose_melt:
                    strTitle = "Melt Gear";
                    foreach (dmItem item in GetHeroVaultCache())
                    {
                        int iAmount = GetMeltValue(item, out iTier);
                        lines.Add(item.GetName() + (item is dmUpgradeHammer ? "  (learn hammer)" : "  (" + iAmount + " " + GetElementNameForTier(iTier) + ")"));
                    }
                    break;
                case ArmoryMenuState.confirm_melt:
                    strTitle = "Melt Gear";
                    // Reads meltTarget's name, relying on Choose having set it before entering
                    // this state.
                    strInfo = "Melt " + meltTarget.GetName() + "?";
                    lines.Add("Melt it");
                    lines.Add("Keep it");
                    // confirm_melt and post_melt return before Back is appended, so their rows are
                    // exactly these.
                    return lines;
                case ArmoryMenuState.post_melt:
                    strTitle = "Melt Gear";
                    strInfo = strResultMessage;
                    lines.Add("Continue");
                    return lines;
                case ArmoryMenuState.upgrade_gear_main_menu:
                    strTitle = "Upgrade Starting Gear";
                    for (int i = 0; i < (int)ArmoryUpgradeItems.MAX; i++)
                    {
                        GetGearUpgradeCost(upgradeValues[i], out iCost, out iTier);
                        lines.Add(strUpgradeNames[i] + " +" + upgradeValues[i] + (upgradeValues[i] >= kMaxGearUpgrade ? "  (max)" : "  (" + iCost + " " + GetElementNameForTier(iTier) + ")"));
                    }
                    break;
                case ArmoryMenuState.purchase_hammer_menu:
                    strTitle = "Forge Upgrade Hammer";
                    foreach (HammerUnlockData hud in hammerList)
                    {
                        // Locked entries are still listed, showing the player what melting a
                        // hammer would teach.
                        lines.Add(hud.bUnlocked ? hud.hammerType + " hammer: " + hud.strFriendlyName + "  (" + GetHammerCost(hud) + " " + GetElementNameForTier(hud.iTier) + ")"
                                                : "^8" + hud.hammerType + " hammer: " + hud.strFriendlyName + "  (melt one to learn)^7");
                    }
                    break;
                case ArmoryMenuState.storage_main_menu:
                    strTitle = "Wargear Vault";
                    strInfo = "Stored: " + wargearStorage.Count + "/" + iNumArmoryStorageSlots;
                    lines.Add("Store wargear");
                    lines.Add("Take wargear");
                    lines.Add("Expand the vault");
                    break;
                case ArmoryMenuState.select_blueprint:
                    strTitle = "Craft From Blueprint";
                    foreach (dmBlueprintData blue in learnedBlueprints)
                    {
                        lines.Add(blue.GetItemName());
                    }
                    break;
            }
            lines.Add("Back");
            return lines;
        }

        /// <summary>
        /// Screens the renderer draws have fixed counts: main has five sub-menus plus Back, and the
        /// storage expansion and craft screens have a confirm row and a back row. Every other
        /// screen counts the lines GetMenuLines builds.
        /// </summary>
        private static int GetChoiceCount()
        {
            switch (menuState)
            {
                case ArmoryMenuState.main: return 6;
                case ArmoryMenuState.storage_upgrade_storage: return 2;
                case ArmoryMenuState.craft_item_mode: return 2;
            }
            string strTitle = "";
            string strInfo = "";
            return GetMenuLines(ref strTitle, ref strInfo).Count;
        }

        /// <summary>
        /// Success plays the confirm sound; failure starts the shake that DrawListMenu counts down
        /// from 0.5 by frame time, and plays the failure sound.
        /// </summary>
        private static void Result(bool bSucceeded)
        {
            if (bSucceeded)
            {
                dmAudio.PlayUIFX("ui_confirm");
                return;
            }
            fFailShake = 0.5f;
            dmAudio.PlayUIFX("ui_failure");
        }

        /// <summary>
        /// The keeper is made once, and its inventory is prepared on every visit; storing runs the
        /// sell-to-shop flow, taking opens the shop itself.
        /// </summary>
        private static void OpenVault(bool bStore)
        {
            if (vaultKeeper == null)
            {
                vaultKeeper = new dmWargearShopkeeper();
                vaultKeeper.sprite = theGame.theRenderer.sprite_armorer;
            }
            vaultKeeper.PrepareShopInventory(theGame);
            if (bStore)
            {
                vaultKeeper.BuyFromPlayer(theGame);
            }
            else
            {
                vaultKeeper.OpenShop(theGame, theGame.dungeonMans);
            }
        }

        /// <summary>
        /// Backs out one level: nested screens return to their parent, other sub-menus return to
        /// main, and Back on main leaves the armory and craft mode altogether.
        /// </summary>
        private static void Back()
        {
            dmAudio.PlayUIFX("ui_back_02");
            switch (menuState)
            {
                case ArmoryMenuState.main:
                    theGame.bArmoryMode = false;
                    theGame.bCraftItemMode = false;
                    return;
                case ArmoryMenuState.storage_upgrade_storage: SetState(ArmoryMenuState.storage_main_menu); return;
                case ArmoryMenuState.confirm_melt:
                case ArmoryMenuState.post_melt: SetState(ArmoryMenuState.choose_melt); return;
                case ArmoryMenuState.craft_item_mode: SetState(ArmoryMenuState.select_blueprint); return;
                default: SetState(ArmoryMenuState.main); return;
            }
        }

        /// <summary>
        /// idx is the selected row and iCount the row count, so on list screens the last row is
        /// Back. Every case that breaks out of the switch ends in Back(): row 5 on main, "Keep it"
        /// on confirm_melt, any choice on post_melt, and the back rows.
        /// </summary>
        private static void Choose(int idx, int iCount)
        {
            bool bBack = (idx == iCount - 1);
            switch (menuState)
            {
                case ArmoryMenuState.main:
                    // These five entries are rows 0 to 4; row 5 lies past the array and breaks to
                    // Back.
                    ArmoryMenuState[] mainChoices = { ArmoryMenuState.upgrade_gear_main_menu, ArmoryMenuState.purchase_hammer_menu, ArmoryMenuState.select_blueprint, ArmoryMenuState.storage_main_menu, ArmoryMenuState.choose_melt };
                    if (idx >= mainChoices.Length) break;
                    // Blueprints the hero carries are learned as the player enters the blueprint
                    // list, so they appear in it at once.
                    if (mainChoices[idx] == ArmoryMenuState.select_blueprint) LearnBlueprintsFromHero();
                    SetState(mainChoices[idx]);
                    dmAudio.PlayUIFX("ui_click_01");
                    return;
                case ArmoryMenuState.choose_melt:
                    if (bBack) break;
                    // Relies on the cache still holding the list the rows were drawn from.
                    meltTarget = GetHeroVaultCache()[idx];
                    SetState(ArmoryMenuState.confirm_melt);
                    return;
                case ArmoryMenuState.confirm_melt:
                    if (idx != 0) break;
                    MeltItem(meltTarget);
                    SetState(ArmoryMenuState.post_melt);
                    return;
                case ArmoryMenuState.upgrade_gear_main_menu:
                    if (bBack) break;
                    Result(BuyGearUpgrade(idx));
                    return;
                case ArmoryMenuState.purchase_hammer_menu:
                    if (bBack) break;
                    Result(BuyHammer(hammerList[idx]));
                    return;
                case ArmoryMenuState.storage_main_menu:
                    if (bBack) break;
                    // Row 0 stores into the vault, row 1 takes from it, row 2 opens the expansion
                    // screen.
                    if (idx == 2) SetState(ArmoryMenuState.storage_upgrade_storage);
                    else OpenVault(idx == 0);
                    return;
                case ArmoryMenuState.storage_upgrade_storage:
                    // Row 0 buys the expansion; row 1 falls through to Back.
                    if (idx != 0) break;
                    Result(BuyStorageUpgrade());
                    return;
                case ArmoryMenuState.select_blueprint:
                    if (bBack) break;
                    selectedBlueprint = learnedBlueprints[idx];
                    SetState(ArmoryMenuState.craft_item_mode);
                    return;
            }
            Back();
        }

        /// <summary>
        /// Up wins over Down when both arrive in one frame. The index is clamped into 0..iCount-1,
        /// and an empty count still clamps to 0. Returns whether Enter or Select was pressed, and
        /// updates iMenuChoicesCount as a side effect.
        /// </summary>
        private static bool ReadMenuMove(List<ActionButton> actions, int iCount)
        {
            if (actions.Contains(ActionButton.Up)) iSelectedIdx--;
            else if (actions.Contains(ActionButton.Down)) iSelectedIdx++;
            iMenuChoicesCount = iCount;
            iSelectedIdx = Math.Max(0, Math.Min(iCount - 1, iSelectedIdx));
            return actions.Contains(ActionButton.Enter) || actions.Contains(ActionButton.Select);
        }

        public static void HandleArmoryInput()
        {
            List<ActionButton> actions = theGame.theInput.ExecutedActions;
            bool bClose = actions.Contains(ActionButton.Close);

            // The vault opens the shop screen (and its dialogs) on top of the armory; Close backs out of them.
            if (theGame.bDialogBoxMode || theGame.bShopMode)
            {
                // While the vault's shop or a dialog is open, all other input is swallowed; Close
                // shuts the dialog first and the shop only on a later press.
                if (bClose && theGame.bDialogBoxMode)
                {
                    theGame.bDialogBoxMode = false;
                }
                else if (bClose)
                {
                    theGame.bShopMode = false;
                    theGame.currentShopkeeper = null;
                }
                return;
            }

            // The craft screen has its own two-row input and skips the generic list handling.
            if (menuState == ArmoryMenuState.craft_item_mode)
            {
                HandleCraftItemInput();
                return;
            }

            bool bChoose = ReadMenuMove(actions, GetChoiceCount());
            // Close is tested before a choice, so pressing both in one frame backs out.
            if (bClose)
            {
                Back();
            }
            else if (bChoose)
            {
                Choose(iSelectedIdx, iMenuChoicesCount);
            }
        }

        /// <summary>
        /// Row 0 crafts the selected blueprint; row 1 or Close returns to the blueprint list. After
        /// a craft the player goes back to the list while blueprints remain, or to main once the
        /// last one is used.
        /// </summary>
        public static void HandleCraftItemInput()
        {
            List<ActionButton> actions = theGame.theInput.ExecutedActions;
            bool bChoose = ReadMenuMove(actions, 2);
            if (actions.Contains(ActionButton.Close) || (bChoose && iSelectedIdx == 1))
            {
                Back();
            }
            else if (bChoose)
            {
                if (CraftSelectedBlueprint())
                {
                    dmAudio.PlayUIFX("ui_confirm");
                    SetState(learnedBlueprints.Count > 0 ? ArmoryMenuState.select_blueprint : ArmoryMenuState.main);
                }
                else
                {
                    Result(false);
                }
            }
        }

        /// <summary>
        /// Picks the dmUICallbacks check matching the current list screen for the backdrop and row
        /// frames; select_blueprint and any state not listed get the blueprint check.
        /// </summary>
        private static ui_mouseFrame.UiFrameRemoveCheck GetFrameCheck()
        {
            switch (menuState)
            {
                case ArmoryMenuState.choose_melt: return dmUICallbacks.Armory_InChooseMelt;
                case ArmoryMenuState.confirm_melt: return dmUICallbacks.Armory_InConfirmMelt;
                case ArmoryMenuState.post_melt: return dmUICallbacks.Armory_InPostMelt;
                case ArmoryMenuState.upgrade_gear_main_menu: return dmUICallbacks.Armory_InUpgradeStartingGear;
                case ArmoryMenuState.purchase_hammer_menu: return dmUICallbacks.Armory_InPurchaseHammer;
                case ArmoryMenuState.storage_main_menu: return dmUICallbacks.Armory_InWargearVaultMainMenu;
                default: return dmUICallbacks.Armory_InChooseBlueprint;
            }
        }

        /// <summary>
        /// Wraps all drawing in one sprite batch; main, storage expansion and craft have their own
        /// renderer methods, and every other screen uses the generic list.
        /// </summary>
        public static void DrawArmoryMenu()
        {
            wg2DRenderer r = theGame.theRenderer;
            r.BeginSpriteBatch();
            switch (menuState)
            {
                case ArmoryMenuState.main: r.Armory_DrawMainMenu(); break;
                case ArmoryMenuState.storage_upgrade_storage: r.Armory_DrawStorageUpgradeMenu(); break;
                case ArmoryMenuState.craft_item_mode: r.Armory_DrawCraftSpecificItemMenu(); break;
                default: DrawListMenu(r); break;
            }
            r.EndSpriteBatch();
        }

        /// <summary>
        /// Rebuilds the rows every frame, so iMenuChoicesCount and the scroll window follow live
        /// data. The 640 by 512 panel is centered: a 1280 by 720 window puts its corner at 320,
        /// 104.
        /// </summary>
        private static void DrawListMenu(wg2DRenderer r)
        {
            string strTitle = "";
            string strInfo = "";
            List<string> lines = GetMenuLines(ref strTitle, ref strInfo);
            iMenuChoicesCount = lines.Count;
            // Counts the fail shake down by frame time; while it is positive the selected row
            // jitters.
            if (fFailShake > 0)
            {
                fFailShake -= (float)theGame.frameDeltaTime;
            }

            const int width = 640;
            const int height = 512;
            int x = (int)(r.fWindowXSize * 0.5f) - width / 2;
            int y = (int)(r.fWindowYSize * 0.5f) - height / 2;
            ui_mouseFrame backdrop = theGame.theUIFrames.AddFrame(0, 0, (int)r.fWindowXSize, (int)r.fWindowYSize, 0, "armory_list_backdrop");
            backdrop.RemoveIfFalse = GetFrameCheck();
            backdrop.funcWhileMousedOver = dmUICallbacks.Armory_Mousewheel_Up_Or_Down;
            r.DrawParchmentBox(x, y, 20, 16);
            r.DrawSpriteToScreenCoordinates(r.sprite_armorer, x, y, r.sprite_armorer.Width, r.sprite_armorer.Height, true);
            r.SetActiveFont(r.fontNyala48);
            r.DrawStringCentered(strTitle, new Vector2(x + width / 2, y + 24), Color.White, -1);
            r.SetActiveFont(r.fontNyala24);
            r.DrawString(strInfo, new Vector2(x + 64, y + 84), Color.White);
            r.DrawString(GetMetalStockString(), new Vector2(x + 64, y + height - 56), Color.White);

            // keep the selection inside the visible rows
            iDrawBlueprintListFirstItem = Math.Min(iDrawBlueprintListFirstItem, iSelectedIdx);
            // Scrolls so the selection becomes the last visible row once it moves below the
            // window, then clamps so the window never starts past the end. Example: 20 rows,
            // selection 15, first 0 becomes 5, showing rows 5 to 15.
            iDrawBlueprintListFirstItem = Math.Max(iDrawBlueprintListFirstItem, iSelectedIdx - kVisibleRows + 1);
            iDrawBlueprintListFirstItem = Math.Max(0, Math.Min(iDrawBlueprintListFirstItem, lines.Count - kVisibleRows));
            ui_mouseFrame.UiFrameRemoveCheck check = GetFrameCheck();
            for (int row = 0; row < kVisibleRows; row++)
            {
                int i = iDrawBlueprintListFirstItem + row;
                if (i >= lines.Count)
                {
                    // Frames are named by visible row, not list index, so rows past the end of the
                    // list are disabled.
                    theGame.theUIFrames.DisableFrame("armory_list_" + row);
                    continue;
                }
                Vector2 rowLoc = new Vector2(x + 64, y + 118 + 26 * row);
                ui_mouseFrame frame = theGame.theUIFrames.AddClickFrame((int)rowLoc.X - 32, (int)rowLoc.Y, width - 64, 26, 2, "armory_list_" + row, check);
                // When the input reports this row's frame as active, the selection jumps to that
                // row, keeping mouse and keys in step.
                if (theGame.theInput.IsActiveFrame(frame))
                {
                    iSelectedIdx = i;
                }
                if (i == iSelectedIdx)
                {
                    if (fFailShake > 0)
                    {
                        // Moves the selected row sideways by a small random offset each frame.
                        rowLoc.X += -3 + dmUtilities.RandomInt() % 7;
                    }
                    r.DrawString(lines[i], rowLoc, EvlatroColor.Yellow);
                    r.DrawSelectSword(rowLoc, true);
                }
                else
                {
                    r.DrawString(lines[i], rowLoc, Color.White);
                }
            }
        }
        #endregion

        #region save and load
        /// <summary>
        /// Element order is the file format: LoadArmory reads these elements by position without
        /// checking their names. Any change here must be mirrored there and gated by the armory
        /// version.
        /// </summary>
        public static void SaveArmory(XmlWriter w)
        {
            w.WriteStartElement("armory");
            w.WriteElementString("version", ((int)theGame.ArmoryVersion).ToString());
            w.WriteElementString("numupgrades", upgradeValues.Length.ToString());
            foreach (int iValue in upgradeValues)
            {
                w.WriteElementString("upgrade", iValue.ToString());
            }
            // Metal has no count element; the loader always reads exactly kNumTiers values.
            foreach (int iMetal in metalStock)
            {
                w.WriteElementString("metal", iMetal.ToString());
            }

            w.WriteElementString("numhammers", hammerList.Count.ToString());
            foreach (HammerUnlockData hud in hammerList)
            {
                w.WriteStartElement("hammer");
                w.WriteElementString("arc", hud.strArchetype);
                w.WriteElementString("name", hud.strFriendlyName);
                w.WriteElementString("desc", hud.strDescription);
                w.WriteElementString("type", ((int)hud.hammerType).ToString());
                // Lowercased because XML boolean parsing accepts true and false but not the True
                // and False that bool.ToString produces.
                w.WriteElementString("unlocked", hud.bUnlocked.ToString().ToLowerInvariant());
                w.WriteElementString("tier", hud.iTier.ToString());
                w.WriteEndElement();
            }

            // The archetype name goes first so the load can spawn the item before it reads its own data.
            w.WriteElementString("storageslots", iNumArmoryStorageSlots.ToString());
            w.WriteElementString("numwargear", wargearStorage.Count.ToString());
            for (int i = 0; i < wargearStorage.Count; i++)
            {
                w.WriteElementString("name_" + i, wargearStorage[i].ArchetypeName);
                wargearStorage[i].WriteToSaveGame(w);
            }

            w.WriteElementString("numblueprints", learnedBlueprints.Count.ToString());
            foreach (dmBlueprintData blue in learnedBlueprints)
            {
                blue.WriteToSaveGame(w);
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// Reads in the order SaveArmory writes. Sections newer than the file's version are
        /// skipped, leaving the defaults ClearArmory set, such as 10 vault slots, no hammers and an
        /// empty vault.
        /// </summary>
        public static void LoadArmory(XmlReader r)
        {
            ClearArmory();
            r.ReadStartElement("armory");
            int iVersion = r.ReadElementContentAsInt();
            theGame.Global_ArmoryVersionInSaveFile = (DungeonmansArmoryVersions)iVersion;

            int iNumUpgrades = r.ReadElementContentAsInt();
            for (int i = 0; i < iNumUpgrades; i++)
            {
                int iValue = r.ReadElementContentAsInt();
                // Saved upgrade values beyond the current category count are still read, then
                // discarded, so the reader stays in step with the file.
                if (i < upgradeValues.Length) upgradeValues[i] = iValue;
            }
            for (int i = 0; i < kNumTiers; i++)
            {
                metalStock[i] = r.ReadElementContentAsInt();
            }

            if (iVersion >= (int)DungeonmansArmoryVersions.ArmoryVersion_HammerList)
            {
                int iNumHammers = r.ReadElementContentAsInt();
                for (int i = 0; i < iNumHammers; i++)
                {
                    r.ReadStartElement("hammer");
                    HammerUnlockData hud = new HammerUnlockData();
                    hud.strArchetype = r.ReadElementContentAsString();
                    hud.strFriendlyName = r.ReadElementContentAsString();
                    hud.strDescription = r.ReadElementContentAsString();
                    hud.hammerType = (UpgradeHammerType)r.ReadElementContentAsInt();
                    hud.bUnlocked = r.ReadElementContentAsBoolean();
                    hud.iTier = r.ReadElementContentAsInt();
                    r.ReadEndElement();
                    hammerList.Add(hud);
                }
            }

            if (iVersion >= (int)DungeonmansArmoryVersions.ArmoryVersion_WargearStorage)
            {
                iNumArmoryStorageSlots = r.ReadElementContentAsInt();
                int iNumWargear = r.ReadElementContentAsInt();
                for (int i = 0; i < iNumWargear; i++)
                {
                    dmItem item = theGame.SpawnItemFromArchetype(r.ReadElementContentAsString());
                    item.ReadFromSaveGame(r, theGame);
                    wargearStorage.Add(item);
                }
            }

            if (iVersion >= (int)DungeonmansArmoryVersions.ArmoryVersion_Blueprints)
            {
                int iNumBlueprints = r.ReadElementContentAsInt();
                for (int i = 0; i < iNumBlueprints; i++)
                {
                    dmBlueprintData blue = new dmBlueprintData();
                    blue.ReadFromSaveGame(r);
                    learnedBlueprints.Add(blue);
                }
            }
            r.ReadEndElement();
        }
        #endregion
    }
}
