using System;
using System.Collections.Generic;
using System.Globalization;

namespace DungeonMans
{
    /// <summary>
    /// A damage bonus, attack or resistance of some damage types. Def form: "types,dice,multiplier",
    /// e.g. "fire,1d6+2,0.5"; several types are joined with '|' ("ice|bleed").
    /// </summary>
    public class dmDamageModifier
    {
        public DamageTypes damageTypeFlag = DamageTypes.NONE;
        public string strAddedDamage = "";
        public float fDamageMultiplier = 0f;

        public dmDamageModifier(DamageTypes damageType)
        {
            damageTypeFlag = damageType;
        }

        public dmDamageModifier(string strDefinition)
        {
            string[] parts = strDefinition.Split(',');
            foreach (string strType in parts[0].Split('|'))
            {
                string strName = strType.Trim().ToUpperInvariant();
                if (strName == "")
                    continue;
                if (strName != "NONE" && strName != "HAS_BEEN_ARMOR_PENETRATED" && !strName.StartsWith("DMG_"))
                    strName = "DMG_" + strName;
                damageTypeFlag |= (DamageTypes)Enum.Parse(typeof(DamageTypes), strName);
            }
            if (parts.Length > 1)
                strAddedDamage = parts[1].Trim();
            if (parts.Length > 2)
                fDamageMultiplier = dmUtilities.GetFloatValue(parts[2].Trim());
        }

        public dmDamageModifier(string strDefinition, DamageTypes addedType)
            : this(strDefinition)
        {
            damageTypeFlag |= addedType;
        }

        public dmDamageModifier(dmDamageModifier copy)
        {
            damageTypeFlag = copy.damageTypeFlag;
            strAddedDamage = copy.strAddedDamage;
            fDamageMultiplier = copy.fDamageMultiplier;
        }

        /// <summary>
        /// The base amount plus a roll of the added dice, scaled by the multiplier.
        /// </summary>
        public DamageData GetModifiedDamage(int iBaseDamage)
        {
            int iDamage = iBaseDamage + (string.IsNullOrEmpty(strAddedDamage) ? 0 : dmUtilities.RollDice(strAddedDamage));
            iDamage += (int)(iDamage * fDamageMultiplier);
            return new DamageData(iDamage, damageTypeFlag);
        }

        public DamageData GetMaxDamage(int iBaseDamage)
        {
            int iDamage = iBaseDamage + (string.IsNullOrEmpty(strAddedDamage) ? 0 : dmUtilities.RollDice(strAddedDamage, WeightDamageRoll.max_roll));
            iDamage += (int)(iDamage * fDamageMultiplier);
            return new DamageData(iDamage, damageTypeFlag);
        }

        /// <summary>
        /// Writes the def form that the string constructor reads back (names by GetName: Mono's ToString of a flag adds the zero names).
        /// </summary>
        public string WriteAsDataString()
        {
            List<string> names = new List<string>();
            foreach (DamageTypes t in Enum.GetValues(typeof(DamageTypes)))
            {
                if (t != DamageTypes.NONE && (damageTypeFlag & t) == t)
                    names.Add(Enum.GetName(typeof(DamageTypes), t).Replace("DMG_", "").ToLowerInvariant());
            }
            string strTypes = names.Count > 0 ? string.Join("|", names.ToArray()) : "none";
            return strTypes + "," + strAddedDamage + "," + fDamageMultiplier.ToString(CultureInfo.InvariantCulture);
        }
    }
}
