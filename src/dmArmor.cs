/*
 * Armor item that adds a ranged-attack armor value and a critical-hit reduction to the equippable
 * base. Both values are copied from an archetype or parsed from a definition's key/value pairs
 * before the base class runs. The tooltip strings show armor/dodge, plus signed differences
 * against a compared piece of armor.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmArmor : dmEquippable
    {
        /// <summary>
        /// Read from the "rangedarmorvalue" definition key; the field below comes from
        /// "critreduction".
        /// </summary>
        public int iRangedAttackArmorValue;
        public int iReduceCriticalHitChance;

        public dmArmor()
            : base()
        {
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmArmor. Any other type makes the cast null, and the field
            // reads below then fail.
            dmArmor armArc = _arc as dmArmor;

            iRangedAttackArmorValue = armArc.iRangedAttackArmorValue;
            iReduceCriticalHitChance = armArc.iReduceCriticalHitChance;

            // The base initialisation runs only after the armor-specific fields are copied.
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            // Rewinds the cursor so the scan starts at the first pair. Keys this class does not
            // handle fall to default and are left for the base class call below.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value)) //get the next key AND value. If false, we're done.
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "rangedarmorvalue":
                        // The value is lowercased before parsing, the same as the key.
                        iRangedAttackArmorValue = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    case "critreduction":
                        iReduceCriticalHitChance = dmUtilities.GetIntValue(value.ToLowerInvariant());
                        break;
                    default:
                        break;
                }

                def.Advance(); //and move on...
            }

            //call the root class
            base.BuildFromEntityDef(def);
        }

        public override string GetPickupSFX()
        {
            return "pickup_armor";
        }

        public override string GetItemDataString()
        {
            // The ^D marker leads the text. Each flag set in itemInfoFlags then appends its own
            // tag for ranged, block or crit armor.
            string mybasedata = "^D"; // dark odd yellow

            //armor (ranged, block, crit)
            if ((itemInfoFlags & (ulong)dmItemInfoType.ranged_armor) != 0)
                mybasedata += "" + " ";
            if ((itemInfoFlags & (ulong)dmItemInfoType.block_armor) != 0)
                mybasedata += "" + " ";
            if ((itemInfoFlags & (ulong)dmItemInfoType.crit_armor) != 0)
                mybasedata += "" + " ";

            return GetCanEquipString(mybasedata);
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            // Despite its name, this is only the effective dodge: the base dodge plus the item's
            // magic bonus, which matches how the compared item's dodge is totalled below.
            int mininumDamageToUseRollofPositive = iDodgeValue + iMagicPlusToItem;
            // In hex mode the numbers use the "X" format, so an armor value of 12 shows as C.
            string sHexMarker = dmUtilities.theGame.bHexMode ? "X" : "";
            strType = GetItemDataString();
            // Shows armor/dodge, for example 5/2. The dodge shown here leaves out the magic bonus,
            // but the dodge difference below includes it.
            strBigNumber = iArmorValue.ToString(sHexMarker) + "/" + iDodgeValue.ToString(sHexMarker);
            strData = "" + "/" + "";
            if (comparisonItem != null && comparisonItem is dmArmor)
            {
                dmArmor dmWeapComp = comparisonItem as dmArmor;
                int iPrevNum = dmWeapComp.iArmorValue;
                // Example: this armor 7 against compared 4 appends (+3) with the ^5 marker, 3
                // against 4 appends (-1) with ^1, and equal values append nothing. ^7 ends each
                // marked span.
                int iDiff = iArmorValue - iPrevNum;
                if (iDiff > 0)
                    strBigNumber += " ^5(+" + iDiff + ")^7";
                else if (iDiff < 0)
                    strBigNumber += " ^1(" + iDiff + ")^7";

                int iPrevNumDodge = dmWeapComp.iDodgeValue + dmWeapComp.iMagicPlusToItem;
                // Example: dodge 2 with +1 magic against a compared dodge of 2 with +0 gives 3 - 2
                // = +1.
                int iDiffDodge = mininumDamageToUseRollofPositive - iPrevNumDodge;
                if (iDiffDodge > 0)
                    strBigNumber += " ^5(+" + iDiffDodge + ")^7";
                else if (iDiffDodge < 0)
                    strBigNumber += " ^1(" + iDiffDodge + ")^7";
            }

            // The results go back through the ref strings; this override always returns 0.
            return 0;
        }

    }
}
