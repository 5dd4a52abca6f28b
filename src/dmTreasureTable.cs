/*
 * Treasure table built on dmTable that turns a roll into an item and can enchant it.
 * Non-enchantment tables are used through GenerateItem, which rolls, spawns the named item
 * archetype and passes it to the prefix table and then the suffix table. Those tables must be
 * enchantment tables, used through EnchantItem, which sets the item's magic plus and adds
 * modifiers rolled from another table. Each method throws when it is called on the wrong kind of
 * table.
 */
using System;

namespace DungeonMans
{
	// DUNGEON MANS
	public class dmTreasureTable : dmTable
	{
		private string strPrefixTable;
		private string strSuffixTable;

		public bool bIsEnchantmentTable;

		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null;
			string val = null;

			def.ResetCounter();

			while (def.GetKeyAndValue(ref key, ref val))
			{
				// Handles table_N slots the same way dmTable does; other keys are settings or, by
				// default, weighted members.
				if (key.ToLowerInvariant().Contains("table_") && key.Length <= 9)
				{
					string t = key.ToLowerInvariant().Substring(6);
					ListOfTables[Int32.Parse(t) - 1] = val.ToLowerInvariant();
				}
				else
				{
					switch (key.ToLowerInvariant())
					{
						case "prefixtable":
							strPrefixTable = val.ToLowerInvariant();
							break;

						case "suffixtable":
							strSuffixTable = val.ToLowerInvariant();
							break;

						case "not_random":
							bNotRandom = true;
							break;
						case "notrandom":
							bNotRandom = true;
							break;

						case "isenchantment":
							bIsEnchantmentTable = dmUtilities.ParseBoolean(val);
							break;

						default:
							TableMember member = new TableMember();
							member.value = key;
							member.weight = dmUtilities.GetIntValue(val);
							members.Add(member);
							break;
					}
				}
				def.Advance();
			}

		}

		public dmItem GenerateItem(int iAreaThreat)
		{
			dmGame theGame = dmUtilities.theGame;

			dmItem item = null;
			if (bIsEnchantmentTable)
			{
				throw new Exception("Ο ࣑ Ȃ ێ " + Name +
						"");
			}

			// RollOnTable already dives into 'table' values unless table diving is off or the
			// value is separated by a tab; in those cases the raw value comes back and is handled
			// below.
			string strItem = RollOnTable(0);
			if (strItem == null || strItem == "")
			{
				throw new Exception("dmTreasureTable " + Name + " returns null.");
			}

			strItem = strItem.Replace('\t', ' ');
			string[] split = strItem.Split(' ');
			if (split[0] == "table")
			{
				// Recursing through GenerateItem lets the nested table apply its own prefix and
				// suffix tables.
				dmTreasureTable newTable = (dmTreasureTable)dmUtilities.GetTableIfExists(split[1]);
				item = newTable.GenerateItem(iAreaThreat);
			}
			else
			{
				string itemName = "";
				// A single word is taken as the item name, and 'item name' gives the second word;
				// any other multi-word value leaves the name empty.
				if (split.Length == 1)
				{
					itemName = split[0];
				}
				else if (split[0] == "item")
				{
					itemName = split[1];
				}
				item = theGame.SpawnItemFromArchetype(itemName);
			}

			// Items that cannot be enchanted skip both the prefix and the suffix.
			if (!item.CanBeEnchanted())
			{
				return item;
			}

			if (strPrefixTable != null)
			{

				dmTreasureTable newNestedTable = (dmTreasureTable)dmUtilities.GetTableIfExists(strPrefixTable);
				item = newNestedTable.EnchantItem(item, iAreaThreat);
			}
			if (strSuffixTable != null)
			{
				dmTreasureTable newNestedTable = (dmTreasureTable)dmUtilities.GetTableIfExists(strSuffixTable);
				item = newNestedTable.EnchantItem(item, iAreaThreat);

			}
			return item;
		}

		public dmItem EnchantItem(dmItem enchantMe, int iAreaThreat)
		{
			if (!bIsEnchantmentTable)
			{
				throw new Exception("Ο ࣑ Ҟ " + Name + "");
			}
			// The global enchantment bonus raises the roll in the same way as dmTable's boost.
			string strTodo = RollOnTable(dmUtilities.iGlobalEnchantmentBonusPercent);
			if (strTodo == "none")
			{
				return enchantMe;
			}
			// Uses integer division, so an area threat of 12 gives +3 and threats 0 to 4 give +1.
			// The prefix and suffix tables each set this value, so the second does not add to the
			// first.
			enchantMe.iMagicPlusToItem = (iAreaThreat / 5) + 1;
			if (strTodo == "bonusonly")
			{
				return enchantMe;
			}

			// Any other result is read as 'tablename,count', and count modifiers are rolled from
			// that table, each naming a dmMagicModifier archetype.
			string[] split = strTodo.Split(',');
			string strFindWhat1 = split[0];
			dmTreasureTable currTable = (dmTreasureTable)dmUtilities.GetTableIfExists(strFindWhat1);

			for (int i = dmUtilities.GetIntValue(split[1]); i > 0; --i)
			{
				string modifier = currTable.RollOnTable(0);
				dmMagicModifier mm = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(modifier);
				if (mm == null)
				{
					// An unknown modifier name falls back to the mm_developer archetype.
					mm = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype("mm_developer");
				}
				enchantMe.AddEnchantment(mm);
			}

			return enchantMe;
		}

	}
}
