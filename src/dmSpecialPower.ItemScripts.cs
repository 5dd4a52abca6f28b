/*
 * Runs item-targeted and potion-style special powers as scripts picked by name.
 * ExecuteSpecialPowerOnItem resolves strScriptFunctionName by reflection and passes three values
 * to the matching dmscript_ method: the target item, the invoker, and the invoking item or actor.
 * Those methods enchant, identify, purify, curse or destroy gear, clear damage-over-time statuses,
 * trade boots, return the hero to the surface, or place fire hazards. Many of them report their
 * outcome through the shared bScriptSucceeded field, because the dispatcher discards the return
 * value. The two bolster scripts share UseBolsterOnWeaponOrArmor, which rolls enchantments from
 * rank-suffixed treasure tables and then refreshes the hero's battle cache.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        /// <summary>
        /// Passes the defender's location and 1 to AttackAreaWithNecropoisons, then plays a poison
        /// ring burst there. Location and EndLocation are both set to the defender's tile, so the
        /// emitter starts and ends on the same spot. Always returns true.
        /// </summary>
        public object dmscript_scorpomanser_poison_explode(dmCreature attacker, dmCreature defender)
        {
            AttackAreaWithNecropoisons(attacker, defender.Location, 1);

            dmEmitter theEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_poison_ring_burst");
            theEmitter.Location = defender.Location;
            theEmitter.EndLocation = defender.Location;
            return true;
        }

        /// <summary>
        /// Dispatcher for scripts whose third argument is an item, such as a scroll or hammer being
        /// used. An unidentified invoking item is identified first, both in the gazetteer by name
        /// and on the item itself. Because this runs before the script, the player learns what the
        /// item was even when the script then fizzles.
        /// </summary>
        public void ExecuteSpecialPowerOnItem(dmItem thisItem, dmActor invoker, dmItem invokingItem)
        {
            if (invokingItem != null && invokingItem.bIsIdentified == false)
            {
                dmGazetteer.IdentifyMe(invokingItem.Name);
                invokingItem.bIsIdentified = true;
            }

            if (strScriptFunctionName != null)
            {
                object[] objectArray = new object[3];
                objectArray[0] = thisItem;
                objectArray[1] = invoker;
                objectArray[2] = invokingItem;

                // GetMethod(string) finds only public methods, and the name must be unique among
                // them. The method's parameters must accept (dmItem, dmActor, dmItem) in that
                // order. Whatever Invoke returns is ignored.
                MethodInfo methodInfo = this.GetType().GetMethod(strScriptFunctionName);
                methodInfo.Invoke(this, objectArray);
            }

            // After the script runs, the normal inventory listing is restored and the creature's
            // chambered power is cleared. This stops the power from staying chambered for a later
            // action.
            dmUtilities.theGame.bOnlyShowUnidItemsInInventoryList = false;
            if (invoker is dmCreature)
            {
                (invoker as dmCreature).chamberedSpecialPower = null;
            }
        }

        /// <summary>
        /// Overload for scripts driven by an actor rather than an item, such as
        /// dmscript_stellaranvil, whose third parameter is the invoking actor. Unlike the item
        /// overload it has no identification step; otherwise the flow is the same.
        /// </summary>
        public void ExecuteSpecialPowerOnItem(dmItem thisItem, dmActor invoker, dmActor invokingActor)
        {
            if (strScriptFunctionName != null)
            {
                object[] objectArray = new object[3];
                objectArray[0] = thisItem;
                objectArray[1] = invoker;
                objectArray[2] = invokingActor;

                MethodInfo methodInfo = this.GetType().GetMethod(strScriptFunctionName);
                methodInfo.Invoke(this, objectArray);
            }

            dmUtilities.theGame.bOnlyShowUnidItemsInInventoryList = false;

            if (invoker is dmCreature)
            {
                (invoker as dmCreature).chamberedSpecialPower = null;
            }
        }

        /// <summary>
        /// Adds rolled enchantments to targetItem from the treasure table named strTable. The last
        /// character of strTable is expected to be the rank digit. The resulting rank also sets a
        /// floor on the item's magic plus.
        /// </summary>
        private void UseBolsterOnWeaponOrArmor(string strTable, dmHero hero, dmItem targetItem, int iRank)
        {
            dmTreasureTable table = dmUtilities.GetTableIfExists(strTable) as dmTreasureTable;

            //fallback behaviour
            while (table == null && iRank > 0)
            {
                // Fallback when the table is missing. Each pass lowers the rank by one and swaps
                // the final character for the new rank. For example, a missing
                // "tt_generic_good_prefixes_armor_03" becomes "..._armor_02" at rank 2, then
                // "..._armor_01". The loop stops at rank 0. Only one character is replaced, so
                // this naming only lines up for single-digit ranks.
                iRank--;

                int iLen = strTable.Length;
                strTable = strTable.Substring(0, iLen - 1);
                strTable += iRank.ToString();

                table = dmUtilities.GetTableIfExists(strTable) as dmTreasureTable;
            }

            dmGame theGame = dmUtilities.theGame;
            string strOrigName = targetItem.GetName();

            // Picks the number of enchantments from one random roll. Without feature bit 512:
            // below 0.01 gives 3, below 0.1 gives 2, otherwise 1. With the bit these thresholds
            // double to 0.02 and 0.2. For example, a roll of 0.015 gives 2 without the bit and 3
            // with it, and 0.15 gives 1 without it and 2 with it.
            int numBenefits = 1;
            double rngBenefitCookie = dmUtilities.RandomDouble();
            if (rngBenefitCookie < 0.01 || ((hero.enabledClassFeatures & 512) != 0 && rngBenefitCookie < 0.02))
            {
                numBenefits = 3;
            }
            else if (rngBenefitCookie < 0.1 || ((hero.enabledClassFeatures & 512) != 0 && rngBenefitCookie < 0.2))
            {
                numBenefits = 2;
            }

            for (int i = 0; i < numBenefits; i++)
            {
                // Each pass rolls the table on its own, so the same modifier archetype can be
                // chosen more than once.
                string strUpgradeToolName = table.RollOnTable(0);

                // create a magic upgrade script on the target item
                dmMagicModifier itemMagicMod = (dmUtilities.theGame.GetGameSystemDataArchetype(strUpgradeToolName) as dmMagicModifier);
                targetItem.AddEnchantment(itemMagicMod);
                targetItem.bIsIdentified = true;
            }

            // Raises the item's plus to the rank used, never lowers it. A +3 item bolstered at
            // rank 1 stays +3.
            targetItem.iMagicPlusToItem = iRank > targetItem.iMagicPlusToItem ? iRank : targetItem.iMagicPlusToItem;
            // strOrigName was read before any enchantment was added, so the log shows the old name
            // and then the new one.
            theGame.AddStringToLog("^3" + strOrigName + " -> the " + targetItem.GetName() + "^7!");
            dmAudio.PlayFX(@"buff_weapon");
            // Marks the hero's battle cache dirty and asks for a recalculation, so stats derived
            // from the changed item are refreshed.
            hero.DirtyBattleCache();
            hero.RequestBattleCacheRecalcIfNecessary();
        }

        /// <summary>
        /// Applies an upgrade hammer to targetItem. A missing target still counts as success. An
        /// item hammered before may shatter. Otherwise the item takes the hammer's plus and its
        /// modifier.
        /// </summary>
        public object dmscript_use_upgrade_hammer_on_item(dmItem targetItem, dmActor invoker, dmItem invokingItem)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;

            if (targetItem == null)
            {
                theGame.AddStringToLog("The hammer fails to find a suitable target!");
                bScriptSucceeded = true;
                return null;
            }

            //check for the random chance to shatter / destory the target item:
            if (targetItem.iHammerCount > 0 && dmUtilities.RollDice("1d10") > 3)
            {
                theGame.AddStringToLog("The hammer rebounds in a tremendous shower of dungeon-made sparks, shattering " + hero.Name + "'s " + targetItem.GetName() + "!");

                //show a visual:
                dmEmitter ddEmitter = theGame.SpawnEmitterFromArchetype("powerdrive_impact_emitter");
                ddEmitter.Location = hero.Location;

                hero.RemoveItemFromInventory(targetItem, true);
                return null;
            }

            // invokingItem must be a dmUpgradeHammer. Its iMagicPlusToItem and
            // strMagicModifierArcToApply define the upgrade. The target's plus rises to the
            // hammer's only when the hammer's is higher.
            dmUpgradeHammer itemInvu = invokingItem as dmUpgradeHammer;
            string strOrigName = targetItem.GetName();

            //apply the magic plus:
            targetItem.iMagicPlusToItem = itemInvu.iMagicPlusToItem > targetItem.iMagicPlusToItem ? itemInvu.iMagicPlusToItem : targetItem.iMagicPlusToItem;

            string strUpgradeToolName = itemInvu.strMagicModifierArcToApply;

            // create a magic upgrade script on the target item
            dmMagicModifier itemMagicMod = (dmUtilities.theGame.GetGameSystemDataArchetype(strUpgradeToolName) as dmMagicModifier);
            targetItem.AddEnchantment(itemMagicMod);
            targetItem.bIsIdentified = true;
            // Raising the count makes every later hammering face the shatter check above.
            // dmscript_purify_gear sets the count back to zero.
            targetItem.iHammerCount++;
            theGame.AddStringToLog("^3" + strOrigName + " -> the " + targetItem.GetName() + "^7!");
            dmAudio.PlayFX(@"buff_weapon");
            hero.DirtyBattleCache();
            hero.RequestBattleCacheRecalcIfNecessary();

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Identifies targetItem. A missing target and an item that is already identified both
        /// count as success, each with its own log line.
        /// </summary>
        public object dmscript_identifyitem(dmItem targetItem, dmActor invoker, dmItem invokingItem)
        {
            dmGame theGame = dmUtilities.theGame;
            if (targetItem == null)
            {
                theGame.AddStringToLog("The unidentified scroll fizzles with magical energy!");
                bScriptSucceeded = true;
                return null;
            }

            if (targetItem.bIsIdentified == true)
            {
                theGame.AddStringToLog(targetItem.Name + " is already identified!");
                bScriptSucceeded = true;
                return null;
            }

            // unidName is read before the identified flag is set, so the log can show the
            // unidentified name next to the revealed one. When unidName is null or empty, the log
            // uses Name instead.
            string strOrigName = targetItem.unidName;

            dmGazetteer.IdentifyMe(targetItem.Name);
            targetItem.bIsIdentified = true;

            if (strOrigName != null && strOrigName != "")
            {
                theGame.AddStringToLog("^5" + strOrigName + " -> the " + targetItem.GetName() + "^7!");
            }
            else
                theGame.AddStringToLog("^5" + targetItem.Name + " -> " + targetItem.GetName() + "^7!");

            dmAudio.PlayFX(@"ui_reveal");
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Strips every magic modifier and the hammer count from targetItem and identifies it. Its
        /// magic plus is kept.
        /// </summary>
        public object dmscript_purify_gear(dmItem targetItem, dmActor invoker, dmItem invokingItem)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;

            if (targetItem == null)
            {
                theGame.AddStringToLog("The purifier fizzles!...er. It's a purifier. It purifes nothing. Just forget about it.");
                bScriptSucceeded = true;
                return null;
            }

            // The plus is saved here and written back after the purge, so a +5 item stays +5 with
            // no enchantments.
            int iOldMagicPlusToItem = targetItem.iMagicPlusToItem;

            //remove ALL enchantments recLocally added to the targetItem,
            targetItem.bIsIdentified = true;
            targetItem.magicModifiers.Clear();
            // Resetting the hammer count means the next hammering of this item skips the shatter
            // check.
            targetItem.iHammerCount = 0;
            targetItem.iMagicPlusToItem = iOldMagicPlusToItem;

            theGame.AddStringToLog("All the hard work of the dungeon's enchanting apparatus is undone as ^3" + targetItem.GetName() + "^7 has been reverted to a simple, mundane item!");

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Bolsters a weapon. Three things can happen: the item is full, the item resists, or
        /// enchantments are rolled from a weapon prefix table.
        /// </summary>
        public object dmscript_bolsterweapon(dmItem targetItem, dmActor invoker, dmItem invokingItem)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;

            if (targetItem == null)
            {
                theGame.AddStringToLog("The item in the player's primary hand fizzles!");
                bScriptSucceeded = true;
                return true;
            }

            // An item holds at most 2 + itemTier modifiers. For example, a tier-1 item with 3
            // modifiers is full and the script fizzles without changing it.
            int vulnerabilityToWeak = targetItem.magicModifiers.Count;
            if (vulnerabilityToWeak >= 2 + targetItem.itemTier)
            {
                theGame.PlayFizzleFX(hero.Location);
                // A full item with an invoking item logs the power-drive message. If the hero
                // invoked it, the hero gets a fresh copy of that item's archetype, which refunds
                // the consumable. With no invoking item, only the capacity message is logged. Both
                // cases return false.
                if (invokingItem != null)
                {
                    theGame.AddStringToLog("The power drive fizzles!");

                    if (invoker == hero)
                    {
                        dmItem refund = theGame.SpawnItemFromArchetype(invokingItem.ArchetypeName);
                        if (refund != null)
                            hero.AddItemToInventoryList(refund);
                    }
                }
                else
                {
                    theGame.AddStringToLog("The item cannot accept any more dungeontation!");
                }

                return false;
            }
            else
            {
                // Resistance grows by 15 points per existing modifier and is checked against
                // 1d100. With 2 modifiers it is 30, so rolls 1 to 30 resist, a 30% chance. An item
                // with no modifiers never resists. On this path the script still reports success.
                int iFibreResistance = vulnerabilityToWeak * 15;

                int iRollForDungeonation = dmUtilities.RollDice("1d100");
                if (iRollForDungeonation <= iFibreResistance)
                {
                    theGame.AddStringToLog("The spectral intelligence resident to the " + targetItem.GetName() + " resists the dungeonation altogether!");
                    theGame.PlayFizzleFX(hero.Location);
                    bScriptSucceeded = true;
                    return true;
                }

                // Without a consumable, rank 1 and table "_01" are used. A consumable's itemRank
                // picks both the rank and the table suffix, so a rank-3 consumable targets
                // "tt_generic_good_prefixes_weapons_03".
                int rank = 1;
                string tableName = "tt_generic_good_prefixes_weapons_01";
                if (invokingItem is dmConsumable)
                {
                    dmConsumable myConsumable = invokingItem as dmConsumable;
                    rank = myConsumable.itemRank;
                    tableName = "tt_generic_good_prefixes_weapons_0" + myConsumable.itemRank;
                }

                UseBolsterOnWeaponOrArmor(tableName, hero, targetItem, rank);
                return true;
            }
        }

        /// <summary>
        /// Armor counterpart of dmscript_bolsterweapon, with the same capacity, refund and
        /// resistance rules but the armor prefix tables. When the item resists, this version
        /// returns false without setting bScriptSucceeded. It sets the flag only after a successful
        /// bolster.
        /// </summary>
        public object dmscript_bolsterarmor(dmItem targetItem, dmActor invoker, dmItem invokingItem)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;

            if (targetItem == null)
            {
                theGame.AddStringToLog("The item fizzles!");
                bScriptSucceeded = true;
                return true;
            }

            int vulnerabilityToWeak = targetItem.magicModifiers.Count;
            if (vulnerabilityToWeak >= 2 + targetItem.itemTier)
            {
                theGame.PlayFizzleFX(hero.Location);
                if (invokingItem != null)
                {
                    theGame.AddStringToLog("The power drive fizzles!");
                    if (invoker == hero)
                    {
                        dmItem refund = theGame.SpawnItemFromArchetype(invokingItem.ArchetypeName);
                        if (refund != null)
                            hero.AddItemToInventoryList(refund);
                    }
                }
                else
                {
                    theGame.AddStringToLog("The item cannot accept any more dungeontation!");
                }

                return false;
            }
            else
            {
                int iFibreResistance = vulnerabilityToWeak * 15;

                int iRollForDungeonation = dmUtilities.RollDice("1d100");
                if (iRollForDungeonation <= iFibreResistance)
                {
                    theGame.AddStringToLog("The spectral intelligence resident to the " + targetItem.GetName() + " resists the dungeonation altogether!");
                    theGame.PlayFizzleFX(hero.Location);
                    return false;
                }

                int rank = 1;
                string tableName = "tt_generic_good_prefixes_armor_01";
                if (invokingItem is dmConsumable)
                {
                    dmConsumable myConsumable = invokingItem as dmConsumable;
                    rank = myConsumable.itemRank;
                    tableName = "tt_generic_good_prefixes_armor_0" + myConsumable.itemRank;
                }

                UseBolsterOnWeaponOrArmor(tableName, hero, targetItem, rank);

                bScriptSucceeded = true;
                return true;
            }
        }

        /// <summary>
        /// Forges with the stellar anvil. There are three outcomes: no target, the special starter
        /// sword, or a cosmic enchantment chosen by item type.
        /// </summary>
        public object dmscript_stellaranvil(dmItem targetItem, dmActor invoker, dmActor invokingActor)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;
            // invokingActor is used as a dmStellarAnvil without a null check, so this script
            // expects to be invoked by one.
            dmStellarAnvil anvil = invokingActor as dmStellarAnvil;

            if (targetItem == null)
            {
                dmDialogBox theDialog = new dmDialogBox();
                theDialog.dialogInstigator = invokingActor;
                theDialog.strDialogText = "This area isn't suitable for forging!";
                theDialog.iNumResponses = 1;
                theDialog.dialogResponses[0] = "(Exit)";
                theGame.SpawnDialog(theDialog);
                anvil.CancelUse();
                bScriptSucceeded = true;
                return null;
            }
            else if (targetItem.ArchetypeName == "weapon_1h_sword_t0")
            {
                dmDialogBox theDialog = new dmDialogBox();
                theDialog.dialogInstigator = invokingActor;

                // The trade needs at least 2 shards in the anvil's orb, but this path consumes
                // none. The sword is destroyed, a four-choice dialog is shown, and the anvil is
                // prepared to bestow the weapon. Without the shards, the anvil cancels its use
                // after a one-response dialog.
                if (anvil.myOrb.GetContainedShards() >= 2)
                {
                    // The sword is unequipped from whichever hand holds it before it is removed
                    // from inventory, so no slot is left pointing at a deleted item.
                    if (targetItem.bEquipped && hero.GetItemForSlot(ESlot.ES_RightHand) == targetItem)
                    {
                        hero.RemoveItemFromSlot(ESlot.ES_RightHand, theGame, true, false);
                    }
                    else if (targetItem.bEquipped && hero.GetItemForSlot(ESlot.ES_LeftHand) == targetItem)
                    {
                        hero.RemoveItemFromSlot(ESlot.ES_LeftHand, theGame, true, false);
                    }
                    hero.RemoveItemFromInventory(targetItem, true);

                    theDialog.strDialogText = "The anvil resumes its ghostly moan of appraisal!\n\n";
                    theDialog.strDialogText += "'A Soul Blade has been brought forth, the enchanted edge of a legendary legionnaire who is now destined for further fame...'\n\n";
                    theDialog.strDialogText += "'This cannot be treated as an ordinary sword, for when a mortal must yield to the earthly arts, the anvil produces this against its better judgement...'\n\n";
                    theDialog.strDialogText += "Choose the presence with which you wish to bless your hero.'";

                    theDialog.iNumResponses = 4;
                    theDialog.dialogResponses[0] = "Justice";
                    theDialog.dialogResponses[1] = "Magnificence";
                    theDialog.dialogResponses[2] = "Mystery";
                    theDialog.dialogResponses[3] = "Efficiency";

                    theGame.SpawnDialog(theDialog);

                    anvil.PrepareToBestowLegendaryWeapon();
                    bScriptSucceeded = true;
                    return null;
                }
                else
                {
                    theDialog.strDialogText = "Understandably, the anvil refuses.";
                    theDialog.strDialogText += "'The anvil is limited to the function of shaping items only, never conjuring them...'\n\n";
                    theDialog.iNumResponses = 1;
                    theDialog.dialogResponses[0] = "(Exit)";
                    theGame.SpawnDialog(theDialog);
                    anvil.CancelUse();
                    bScriptSucceeded = true;
                    return null;
                }
            }

            // The checks run in order and the first match wins. Rings, armor, wizard staves and
            // ranged weapons get their own cosmic modifier, and anything else gets the generic
            // weapon one.
            string strEnchantmentToApply = null;
            if (targetItem is dmRing)
            {
                strEnchantmentToApply = "mm_cosmic_ring";
            }
            else if (targetItem is dmArmor)
            {
                strEnchantmentToApply = "mm_cosmic_armor";
            }
            else if (targetItem is dmWizardStaff)
            {
                strEnchantmentToApply = "mm_cosmic_staff";
            }
            else if (targetItem is dmRangedWeapon)
            {
                strEnchantmentToApply = "mm_cosmic_bow";
            }
            else
            {
                strEnchantmentToApply = "mm_cosmic_weapon";
            }

            // Each ordinary forging consumes one shard from the anvil's orb.
            anvil.myOrb.ConsumeShards(1);

            // create a magic upgrade script on the target item
            dmMagicModifier itemMagicMod = (dmUtilities.theGame.GetGameSystemDataArchetype(strEnchantmentToApply) as dmMagicModifier);
            targetItem.AddEnchantment(itemMagicMod);
            targetItem.bIsIdentified = true;
            // Raises the item's plus to at least 7. Items already above 7 keep their higher value.
            targetItem.iMagicPlusToItem = 7 > targetItem.iMagicPlusToItem ? 7 : targetItem.iMagicPlusToItem;
            theGame.AddStringToLog("The anvil's apparatus has assigned a destiny to Hero's " + targetItem.GetName() + "^7!");
            theGame.AddStringToLog("The stellar shatters to starfall, and returns to the cold reaches of space...");
            dmAudio.PlayFX(@"buff_weapon");
            hero.DirtyBattleCache();
            hero.RequestBattleCacheRecalcIfNecessary();

            return null;
        }

        /// <summary>
        /// Curses a random equippable item in the game's inventory display list with a bad prefix
        /// rolled from a treasure table. An empty list fails the script.
        /// </summary>
        public object dmscript_curse_gear(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;

            theGame.FillInventoryListWithItems(typeof(dmEquippable), false);
            if (theGame.displayInventoryList.Count == 0)
            {
                bScriptSucceeded = false;
                return null;
            }
            int i = 0;
            // Picks a random entry, then re-rolls up to 100 times while the picked item is
            // unequipped. If no equipped item turns up, the last pick is cursed even though it is
            // not equipped.
            int idx = dmUtilities.RandomInt() % theGame.displayInventoryList.Count;
            dmItem myItem = theGame.displayInventoryList[idx].myItem;
            while (i < 100 && !myItem.bEquipped)
            {
                ++i;

                idx = dmUtilities.RandomInt() % theGame.displayInventoryList.Count;
                myItem = theGame.displayInventoryList[idx].myItem;
            }

            theGame.AddStringToLog(invoker.Name + "'s " + myItem.Name + " is cursed!!");

            // Armor rolls on the armor bad-prefix table. Every other equippable uses the weapon
            // table.
            string strTableName = "tt_generic_bad_prefixes_weapons_01";
            if (myItem is dmArmor)
                strTableName = "tt_generic_bad_prefixes_armor_01";

            dmTreasureTable smithyTable = dmUtilities.GetTableIfExists(strTableName) as dmTreasureTable;
            string strUpgradeToolName = smithyTable.RollOnTable(0);

            // create a magic upgrade script on the target item
            dmMagicModifier itemMagicMod = (dmUtilities.theGame.GetGameSystemDataArchetype(strUpgradeToolName) as dmMagicModifier);
            myItem.AddEnchantment(itemMagicMod);
            myItem.bIsIdentified = true;

            // The red power-down effect is placed on the hero's location, whoever the invoker is.
            dmEmitter ddEmitter = theGame.SpawnEmitterFromArchetype("power_down_emitter");
            ddEmitter.Location = theGame.dungeonMans.Location;
            ddEmitter.ModifyVFXColors(Color.Red, Color.Red);
            dmAudio.PlayFX("debuff_generic");

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Removes every status effect on target that deals recurring damage of any type in flag.
        /// </summary>
        public void RemoveRecurringDamageStatusEffectsBasedOnFlag(dmCreature target, DamageTypes flag)
        {
            List<dmStatusEffect> removalIndicees = new List<dmStatusEffect>();

            foreach (dmStatusEffect victimStatus in target.statusEffects)
            {
                if (victimStatus.RecurringDamage != null && victimStatus.RecurringDamage.Count > 0)
                {
                    foreach (dmDamageModifier recurringDamage in victimStatus.RecurringDamage)
                    {
                        // A match means the damage type bits overlap flag. A status with two
                        // matching modifiers is added to the list twice.
                        if ((recurringDamage.damageTypeFlag & flag) > 0)
                            removalIndicees.Add(victimStatus);
                    }
                }
            }

            // Removal happens in a second pass so that target.statusEffects is not changed while
            // it is being enumerated. Each status has its remaining duration set to zero before
            // RemoveStatusEffect is called.
            foreach (dmStatusEffect statusForRemoval in removalIndicees)
            {
                statusForRemoval.iDurationRemaining = 0;
                target.RemoveStatusEffect(statusForRemoval);
            }
        }

        /// <summary>
        /// Only creatures can use this; anything else returns false and leaves the failure flag
        /// set. Existing bleeding is cleared before the bleed-prevention status is added, and the
        /// poison version below follows the same pattern.
        /// </summary>
        public object dmscript_potion_prevent_bleeding(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            if (!(invoker as dmCreature != null))
                return false;

            dmCreature target = invoker as dmCreature;
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_BLEED);
            target.AddNewStatusEffect("potion_prevent_bleed", target);
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_potion_prevent_poison(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            if (!(invoker as dmCreature != null))
                return false;

            dmCreature target = invoker as dmCreature;
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_POISON);
            target.AddNewStatusEffect("potion_prevent_poison", target);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Clears bleeding and then heals four times the creature's science effect increase,
        /// truncated to an int. For example, an increase of 1.6 heals 6.
        /// dmscript_potion_stop_poison does the same for poison.
        /// </summary>
        public object dmscript_potion_stop_bleeding(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            if (!(invoker as dmCreature != null))
                return false;

            dmCreature target = invoker as dmCreature;
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_BLEED);

            target.GiveHealth((int)(target.GetScienceEffectIncrease() * 4.0f));

            dmUtilities.theGame.AddStringToLog("^3" + target.Name + " has caught a breath! ", target);
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_potion_stop_poison(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            if (!(invoker as dmCreature != null))
                return false;

            dmCreature target = invoker as dmCreature;
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_POISON);

            target.GiveHealth((int)(target.GetScienceEffectIncrease() * 4.0f));
            dmUtilities.theGame.AddStringToLog("^3" + target.Name + " spits out the last mouthful and catches a breath! ", target);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Trades the invoker's equipped boots for a new pair from "tt_barter_boots_01", dropped on
        /// a random nearby open tile. Non-creatures get no effect.
        /// </summary>
        public object dmscript_barterboots(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            if (!(invoker is dmCreature))
                return null;

            dmGame theGame = dmUtilities.theGame;
            dmCreature cInvoker = invoker as dmCreature;

            //ward against creatures who didn't have boots equipped to begin with
            if (cInvoker.equippedItems[6] == null)
            {
                theGame.AddStringToLog("Couldn't bring anything about, were there even any boots to start with?");

                dmAudio.PlayFX("ui_reveal");
                dmEmitter tEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                Vector2 eLocV2 = cInvoker.Location;
                tEmitter.SetExactLocation(eLocV2);

                bScriptSucceeded = false;
                return null;
            }

            // The old boots are unequipped and removed from inventory before any tile is searched,
            // so they are gone even if no replacement is placed.
            dmBoots initialBoots = cInvoker.equippedItems[6] as dmBoots;
            cInvoker.RemoveItemFromSlot(ESlot.ES_Boots, theGame, true, false);
            cInvoker.RemoveItemFromInventory(initialBoots, true);

            wgWorldData theLevel = theGame.theCurrentLevel;
            // Tries up to 200 random tiles and stops at the first that exists, is not a wall and
            // is empty.
            for (int i = 0; i < 200; ++i)
            {
                // Each axis gets 1d9 minus 4, an offset from -3 to +5 around the invoker. For
                // example, an invoker at (10,10) can receive boots anywhere from (7,7) to (15,15).
                int xRoll = dmUtilities.RollDice("1d9 - 4");
                int yRoll = dmUtilities.RollDice("1d9 - 4");

                int xPos = xRoll + cInvoker.Location.X;
                int yPos = yRoll + cInvoker.Location.Y;

                WorldTile potLocTile = theLevel.GetTile(xPos, yPos);
                if (potLocTile == null)
                    continue;

                if (potLocTile.IsWall() == true || potLocTile.IsEmpty() == false)
                    continue;

                LocValue fformLoc = new LocValue(xPos, yPos);

                // The replacement is generated only once a valid tile is found. If the table
                // yields nothing, the script still ends here and logs that nothing came about.
                dmItem replacementBoots = dmUtilities.GenerateItemFromSpecificTable("tt_barter_boots_01", 1);
                if (replacementBoots != null)
                    theGame.DropItemAtLocation(replacementBoots, fformLoc);

                dmAudio.PlayFX("ui_reveal");
                dmEmitter tEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                Vector2 eLocV2 = cInvoker.Location;
                tEmitter.SetExactLocation(eLocV2);

                if (replacementBoots != null)
                {
                    tEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype("summoning_poof");
                    eLocV2 = fformLoc;
                    tEmitter.SetExactLocation(eLocV2);
                    tEmitter.EndLocation = eLocV2;
                }


                if (replacementBoots == null)
                    theGame.AddStringToLog("Couldn't bring anything about, were there even any boots to start with?");
                else
                    theGame.AddStringToLog("The old boots were just traded for a brand new pair!");

                bScriptSucceeded = true;
                return null;
            }

            // Reached only when all 200 tries hit missing, wall or occupied tiles. The old boots
            // have already been removed, and the script still reports success.
            theGame.AddStringToLog("The boot trader was distracted by a shiny new pair of boots, and decided to forego his business deal on your pair...");
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Sends the hero to the overworld. Victims that are not heroes are ignored, and a hero
        /// already on the surface gets a fizzle message.
        /// </summary>
        public object dmscript_return_to_surface(dmActor victim, dmActor invoker)
        {
            if (!(victim is dmHero))
                return null;

            dmGame theGame = dmUtilities.theGame;
            dmHero targetHero = victim as dmHero;

            if (targetHero.bIsInOverworld == true)
            {
                theGame.AddStringToLog("Already on the surface! Scroll of Return fizzles!");
                bScriptSucceeded = true;
                return null;
            }

            dmEmitter ddEmitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
            ddEmitter.Location = targetHero.Location;

            theGame.AddStringToLog("The way to the surface has been made!");

            // The hero is not moved here. The script only sets the game's map-change and
            // no-gateway overworld flags.
            theGame.bChangeMapThisFrame = true;
            theGame.bTeleportingToOverworldWithNoGateway = true;

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Starts the punk molotov: plants the "sp_punk_molotov_explosion" power seed at endLoc
        /// with a value of 2. invoker must be a dmCreature.
        /// </summary>
        public dmObject dmscript_plant_punk_molotov(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.AddStringToLog(invoker.Name + " begins packing a lit molotov with god knows what...");
            dmCreature myCreature = invoker as dmCreature;

            myCreature.PlantPowerSeed("sp_punk_molotov_explosion", endLoc, 2);

            bScriptSucceeded = true;
            return null;
        }

        // molos explode 1 turn after placement, to the delight of bicycle punks
        public dmObject dmscript_explode_punk_molotov(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmCreature myCreature = invoker as dmCreature;

            dmEmitter blowup = theGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
            blowup.Location = endLoc;

            // Covers the 3×3 square centred on endLoc. For example, endLoc (10,5) spans x 9 to 11
            // and y 4 to 6, up to nine fire tiles.
            for (int myX = -1; myX < 2; ++myX)
            {
                for (int myY = -1; myY < 2; ++myY)
                {
                    LocValue fformLoc = new LocValue(endLoc.X + myX, endLoc.Y + myY);
                    WorldTile fformTile = theGame.theCurrentLevel.GetTile(fformLoc);
                    // Off-map and wall tiles get no fire. Open tiles get fire whether or not they
                    // already hold something.
                    if (fformTile == null || fformTile.IsWall())
                        continue;

                    else
                    {
                        // Each fire hazard lasts 6 and applies "sp_punk_molotov_tile_dot" to
                        // whatever is inside it. It records the invoking creature as its spawner.
                        dmHazard myFire = theGame.SpawnActorFromArchetype("haz_fire") as dmHazard;
                        theGame.theCurrentLevel.AddObjectToTile(myFire, fformTile);
                        myFire.strPowerWhenWithin = "sp_punk_molotov_tile_dot";
                        myFire.iLifeTime = 6;
                        myFire.spawningCreature = myCreature;
                    }
                }
            }
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Heals the ally with the lowest health ratio among creatures in line of sight within
        /// iSelectRange of startLoc, by the amount parsed from strHealing. Allegiance is judged by
        /// the invoker's strMyAllegiance.
        /// </summary>
        public dmObject dmscript_heal_most_hurt_ally(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmCreature myCreature = invoker as dmCreature;

            List<dmCreature> theCreatures = new List<dmCreature>();
            theCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, iSelectRange);
            // The search starts at a ratio of 1.0 and only strictly lower ratios replace the best.
            // Allies at full health are never chosen, and on a tie the first creature found wins.
            // With no wounded ally, the script reports failure.
            float iLowestHealth = 1.0f;
            dmCreature benefactorTarget = null;
            foreach (dmCreature candidate in theCreatures)
            {
                if (candidate.IsFriendOf(myCreature.strMyAllegiance) == true)
                {
                    float iHealthRatio = candidate.health / candidate.maxHealth;
                    if (iHealthRatio < iLowestHealth)
                    {
                        iLowestHealth = iHealthRatio;
                        benefactorTarget = candidate;
                    }
                }
            }

            if (benefactorTarget != null)
            {
                dmUtilities.HealCreature(benefactorTarget, dmUtilities.GetIntValue(strHealing), myCreature, false);
                bScriptSucceeded = true;
            }
            else
            {
                bScriptSucceeded = false;
            }

            return null;
        }
    }
}
