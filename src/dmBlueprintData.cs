/*
 * Describes one crafting blueprint: the base gear archetype, metal amounts in five slots, the
 * hammer upgrades and enchantments required, the crafted item's name, a base bonus and the item
 * info flags. GenerateBrandNewBlueprintData fills it by rolling on tables scaled by threat level.
 * WriteToSaveGame and ReadFromSaveGame round-trip it as XML, in a fixed element order with
 * count-prefixed lists. CanEquipItemInBlueprint tests the flags against the hero's proficiencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace DungeonMans
{
    public class dmBlueprintData
    {
        public String strBaseGearRequired;
        /// <summary>
        /// Always five slots, as both save methods assume. Generation fills only indices 2 to 4, so
        /// 0 and 1 stay zero.
        /// </summary>
        public Int32[] metalRequired;
        /// <summary>
        /// This list is not index-aligned with the enchantments, because an entry is added only
        /// when a rolled table value has a second part.
        /// </summary>
        public List<String> hammerUpgradesRequired;
        public List<String> enchantmentsToPlaceOnCraftedItem;
        public String strNameOfCraftedItem;
        public Int32 iBaseItemBonus;
        /// <summary>
        /// A bitmask copied from the base archetype and compared against the hero's proficiencies.
        /// </summary>
        public UInt64 itemInfoFlags;

        /// <summary>
        /// Lists are written as a count followed by numbered items. Two hammers, for example, give
        /// "hammers"=2, then "hammer_0" and "hammer_1".
        /// </summary>
        public void WriteToSaveGame(XmlWriter w)
        {
            w.WriteStartElement("blueprint");
            w.WriteElementString("basegear", strBaseGearRequired);
            w.WriteElementString("name", strNameOfCraftedItem);
            w.WriteElementString("bonus", iBaseItemBonus.ToString());
            w.WriteElementString("infoflags", itemInfoFlags.ToString());

            for (Int32 i = 0; i < 5; i++)
            {
                w.WriteElementString("metal_" + i, metalRequired[i].ToString());
            }

            w.WriteElementString("hammers", hammerUpgradesRequired.Count.ToString());
            Int32 j;
            for (j = 0; j < hammerUpgradesRequired.Count; j++)
            {
                w.WriteElementString("hammer_" + j, hammerUpgradesRequired[j]);
            }

            w.WriteElementString("chants", enchantmentsToPlaceOnCraftedItem.Count.ToString());
            for (j = 0; j < enchantmentsToPlaceOnCraftedItem.Count; j++)
            {
                w.WriteElementString("chant_" + j, enchantmentsToPlaceOnCraftedItem[j]);
            }

            w.WriteEndElement();
        }

        /// <summary>
        /// Reads by position and ignores element names, so this order must match WriteToSaveGame
        /// exactly. The flags are parsed as text because they were written with UInt64.ToString.
        /// </summary>
        public void ReadFromSaveGame(XmlReader r)
        {
            r.ReadStartElement();
            strBaseGearRequired = r.ReadElementContentAsString();
            strNameOfCraftedItem = r.ReadElementContentAsString();
            iBaseItemBonus = r.ReadElementContentAsInt();
            itemInfoFlags = UInt64.Parse(r.ReadElementContentAsString());

            metalRequired = new Int32[5];
            for ( Int32 i = 0; i < 5; i++)
                metalRequired[i] = r.ReadElementContentAsInt();

            Int32 iNumHammersRequired = r.ReadElementContentAsInt();
            hammerUpgradesRequired = new List<String>();
            for( Int32 h = 0; h < iNumHammersRequired; h++ )
                hammerUpgradesRequired.Add(r.ReadElementContentAsString());

            Int32 iNumChants = r.ReadElementContentAsInt();
            enchantmentsToPlaceOnCraftedItem = new List<string>();
            for (Int32 h = 0; h < iNumChants; h++)
                enchantmentsToPlaceOnCraftedItem.Add(r.ReadElementContentAsString());

            r.ReadEndElement();
        }

        public void GenerateBrandNewBlueprintData(Int32 iThreatLevel)
        {
            // Table diving is forced off for these rolls, and the previous setting is restored at
            // the end.
            Boolean bOldBNTD = dmUtilities.bNoTableDiving;
            dmUtilities.bNoTableDiving = false;

            String strDesiredTable = dmUtilities.GetTableEntry("generic_master_blueprint_table", iThreatLevel, null);

            strBaseGearRequired = dmUtilities.RollOnTable(strDesiredTable, 0);

            dmItem theArc = dmUtilities.theGame.GetItemArchetype(strBaseGearRequired);
            itemInfoFlags = theArc.itemInfoFlags;

            metalRequired = new int[5];
            // Slot 2 always gets 2d100+150 (152 to 350). Threat above 8 adds slot 3 at 77 to 275
            // with bonus 5, and threat above 11 adds slot 4 at 32 to 50 with bonus 6. Threat 12
            // therefore fills all three slots with bonus 6.
            metalRequired[2] = dmUtilities.RollDice("2d100+150");
            iBaseItemBonus = 4;

            if (iThreatLevel > 8)
            {
                metalRequired[3] = dmUtilities.RollDice("2d100+75");
                iBaseItemBonus = 5;
            }

            if (iThreatLevel > 11)
            {
                metalRequired[4] = dmUtilities.RollDice("2d10+30");
                iBaseItemBonus = 6;
            }

            List<String> strEnchantmentTables = new List<string>();
            String strItemNameTable = "blueprint_item_name_weapon";

            // The check is a case-sensitive substring test on the archetype name. Armor rolls one
            // enchantment table, and everything else rolls two weapon tables and uses the weapon
            // name table.
            if (strBaseGearRequired.Contains("armor"))
            {
                strEnchantmentTables.Add("blueprint_enchantment_table_armor_01");
                strItemNameTable = "blueprint_item_name_armor";
            }
            else
            {
                strEnchantmentTables.Add("blueprint_enchantment_table_weapon_damage_01");
                strEnchantmentTables.Add("blueprint_enchantment_table_weapon_stats_01");
            }

            enchantmentsToPlaceOnCraftedItem = new List<string>();
            hammerUpgradesRequired = new List<String>();
            foreach(String table in strEnchantmentTables)
            {
                String strValue = dmUtilities.RollOnTable(table, 0);
                // Table values have the form "enchantment,hammer" where the hammer part is
                // optional. So there is one enchantment per table and at most that many hammers.
                String[] pair = strValue.Split(',');
                enchantmentsToPlaceOnCraftedItem.Add(pair[0]);
                if (pair.Length > 1 && !String.IsNullOrEmpty(pair[1]))
                    hammerUpgradesRequired.Add(pair[1]);
            }

            dmGame theGame = dmUtilities.theGame;
            strNameOfCraftedItem = dmUtilities.RollOnTable(strItemNameTable, 0);

            dmUtilities.bNoTableDiving = bOldBNTD;
        }

        /// <summary>
        /// Every bit in itemInfoFlags must also be set in the hero's mask. Flags 0110 against a
        /// mask of 1110 pass, while 0011 fails. With no hero the result is false.
        /// </summary>
        public Boolean CanEquipItemInBlueprint()
        {
            if (dmUtilities.theGame.dungeonMans == null) return false;
            return ((dmUtilities.theGame.dungeonMans.proficientEquippableTypes & itemInfoFlags) == itemInfoFlags);
        }

        public String GetItemName()
        {
            // A missing name is replaced and stored, so both name getters return the same stored
            // text.
            if (String.IsNullOrEmpty(strNameOfCraftedItem))
                strNameOfCraftedItem = "";

            return  "^l" + strNameOfCraftedItem + "^7";
        }

        public String GetItemNameNoGlowing()
        {
            if (String.IsNullOrEmpty(strNameOfCraftedItem))
                strNameOfCraftedItem = "";

            return strNameOfCraftedItem;
        }

        /// <summary>
        /// Returns null when no base gear is named.
        /// </summary>
        public dmItem GetBaseItemArchetype()
        {
            dmGame theGame = dmUtilities.theGame;
            dmItem theArc = null;

            if (!String.IsNullOrEmpty(strBaseGearRequired))
                theArc = theGame.GetItemArchetype(strBaseGearRequired);

            return theArc;
        }
    }
}
