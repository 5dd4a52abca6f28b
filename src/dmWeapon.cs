/*
 * Weapon item data is filled in from an archetype object or from a definition's key/value pairs,
 * and is then used for per-hit damage rolls and item card text. Each override sets its own fields
 * before calling the base class, so the base class works on an item whose weapon fields are
 * already set. GetDamage rolls the dice text from GetDamageString, which already includes the
 * magic bonus. It weights that roll by crit or average and then lets each magic modifier append
 * further entries. The card compares average rolls against another weapon.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmWeapon : dmEquippable
    {
        public string damageString;
        public int iRange;
        public bool bProcIfAvailableInsteadOfAttack;

        public dmWeapon()
        {
            // These defaults (one hand, range 1) hold only until an archetype or a definition's
            // "hands" or "range" key overwrites them.
            requiredEquipHands = 1;
            iRange = 1;
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmWeapon, or this cast throws.
            dmWeapon arc = (dmWeapon)_arc;
            damageString = arc.damageString;
            iRange = arc.iRange;
            requiredEquipHands = arc.requiredEquipHands;
            bProcIfAvailableInsteadOfAttack = arc.bProcIfAvailableInsteadOfAttack;
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            // Rewinds the definition so the loop reads from the first pair. Keys are matched
            // without regard to case, and unknown keys are ignored here.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                switch (key.ToLowerInvariant())
                {
                    // Dice text is stored lowercased, so "1D8" becomes "1d8".
                    case "damage": damageString = val.ToLowerInvariant(); break;
                    case "range": iRange = dmUtilities.GetIntValue(val.ToLowerInvariant()); break;
                    case "hands": requiredEquipHands = dmUtilities.GetIntValue(val.ToLowerInvariant()); break;
                    case "procinsteadofattack": bProcIfAvailableInsteadOfAttack = dmUtilities.ParseBoolean(val.ToLowerInvariant()); break;
                }
                // Advance runs for every pair, matched or not.
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// Dice of one hit, with the weapon's magic bonus added on (e.g. "1d8+2").
        /// </summary>
        public virtual string GetDamageString()
        {
            // A zero bonus leaves the dice text unchanged.
            if (iMagicPlusToItem == 0)
            {
                return damageString;
            }
            // Only positive bonuses get an explicit "+", because a negative number prints its own
            // minus sign: "1d8" with +2 gives "1d8+2", and with -1 gives "1d8-1".
            return damageString + (iMagicPlusToItem > 0 ? "+" : "") + iMagicPlusToItem;
        }

        /// <summary>
        /// Plain weapons always report melee damage; subclasses may override this.
        /// </summary>
        protected virtual DamageTypes GetDamageType()
        {
            return DamageTypes.DMG_MELEE;
        }

        /// <summary>
        /// The damages of one hit: the weapon's own roll (max on a crit, average for display), then what
        /// the weapon's enchantments add. The wielder's gear and status bonuses are added by the caller
        /// (dmCreature.GetDamagesFromStatusEffectsAndGear).
        /// </summary>
        public List<DamageData> GetDamage(bool bCriticalHit, bool bAverageRoll, dmCreature wielder)
        {
            // A critical hit takes priority, so when both flags are true the maximum roll is used.
            WeightDamageRoll weight = bCriticalHit ? WeightDamageRoll.max_roll : (bAverageRoll ? WeightDamageRoll.avg_roll : WeightDamageRoll.none);
            List<DamageData> damages = new List<DamageData>();
            // The roll is clamped at zero: "1d4-3" rolling 1 gives -2, which is stored as 0.
            damages.Add(new DamageData(Math.Max(0, dmUtilities.RollDice(GetDamageString(), weight)), GetDamageType()));
            foreach (dmMagicModifier mm in magicModifiers)
            {
                // Each modifier gets the list by ref and may append its own damage entries.
                mm.AddDamageDataToWeaponAttack(this, ref damages);
            }
            return damages;
        }

        public override string GetItemDataString()
        {
            // Any weapon needing more than one hand is labelled two-handed.
            return GetCanEquipString(requiredEquipHands > 1 ? "Two-Handed Weapon" : "Weapon");
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = GetItemDataString();
            strBigNumber = GetDamageString();
            strData = "damage";
            dmWeapon other = comparisonItem as dmWeapon;
            if (other != null && other != this)
            {
                // Both weapons are compared by average roll. A positive or negative difference is
                // appended in different ^ codes, and an equal result appends nothing.
                int iDiff = dmUtilities.RollDice(GetDamageString(), WeightDamageRoll.avg_roll) - dmUtilities.RollDice(other.GetDamageString(), WeightDamageRoll.avg_roll);
                if (iDiff > 0)
                    strBigNumber += " ^5(+" + iDiff + ")^7";
                else if (iDiff < 0)
                    strBigNumber += " ^1(" + iDiff + ")^7";
            }
            return 0;
        }
    }
}
