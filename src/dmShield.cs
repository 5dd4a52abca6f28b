/*
 * Shield armor item that adds ranged block, ranged damage reduction and shield-bash damage to
 * dmArmor, filled from an archetype or from definition keys. It also builds the block value shown
 * in the item info, with a signed difference against another shield. Bash damage is stored as
 * lowercase text and turned into an int only when GetShieldBashDamage is called.
 */
namespace DungeonMans
{
	// DUNGEON MANS

	public class dmShield : dmArmor
	{
		public int iRangedAttackDamageReduction;
		public int iRangedAttackBlockValue;
		public string shieldBashDamage;

		public dmShield()
		{

		}

		public override void InitFromArchetype(dmObject _arc)
		{
			dmShield a = (dmShield)_arc;
			// The inherited iBlockValue is copied here along with the shield-only fields, before
			// the base copy runs.
			iBlockValue = a.iBlockValue;
			iRangedAttackBlockValue = a.iRangedAttackBlockValue;
			iRangedAttackDamageReduction = a.iRangedAttackDamageReduction;
			shieldBashDamage = a.shieldBashDamage;
			base.InitFromArchetype(_arc);
		}

		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null;
			string val = null;
			def.ResetCounter();

			while (def.GetKeyAndValue(ref key, ref val))
			{
				key = key.ToLowerInvariant();
				switch (key)
				{
					case "rangedblockvalue":
						iRangedAttackBlockValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
						break;
					case "rangeddamagereduction":
						iRangedAttackDamageReduction = dmUtilities.GetIntValue(val.ToLowerInvariant());
						break;
					case "shieldbashdamage":
						shieldBashDamage = val.ToLowerInvariant();
						break;
					default:
						break;
				}
				def.Advance();
			}
			base.BuildFromEntityDef(def);
		}

		public int GetShieldBashDamage()
		{
			return dmUtilities.GetIntValue(shieldBashDamage);
		}
		protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
		{
			strType = GetItemDataString();
			// The shown block value includes the magic plus, so block 3 with +1 shows 4.
			strBigNumber = (iBlockValue + iMagicPlusToItem).ToString();
			strData = "֕ ӌ ";

			// Only a comparison with another shield adds a difference: a shown 4 against a shield
			// totalling 2 appends +2 inside the positive colour codes, -2 would use the negative
			// ones, and equal values append nothing.
			if (comparisonItem != null && comparisonItem is dmShield)
			{
				int iComparisonItemBlockValue = ((dmShield)comparisonItem).iBlockValue + comparisonItem.iMagicPlusToItem;
				int blockValueComparison = iBlockValue + iMagicPlusToItem - iComparisonItemBlockValue;
				if (blockValueComparison > 0)
				{
					strBigNumber += " ^5(+" + blockValueComparison + ")^7";
				}
				else if (blockValueComparison < 0)
				{
					strBigNumber += " ^1(" + blockValueComparison + ")^7";
				}
			}
			// The return value is always 0 here.
			return 0;
		}

		public override string GetItemDataString()
		{
			string strArmorType = "";
			// Flag 8192 is tested before 128, so when both bits are set only the first prefix is
			// used; with neither set the prefix stays empty.
			if ((itemInfoFlags & 8192ul) != 0)
			{
				strArmorType += "́ ܅ \n ";
			}
			else if ((itemInfoFlags & 128ul) != 0)
			{
				strArmorType += "܅ ڑ \n ";
			}

			return GetCanEquipString(strArmorType);
		}
	}
}
