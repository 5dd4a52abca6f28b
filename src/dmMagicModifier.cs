/*
 * Defines an equipment modifier perk that supplies an item's name prefix and postfix, cost
 * multiplier, defeat values for armor, block and parry, curse, salty and wargear flags, and extra
 * item text. Its fields are filled either by copying an archetype or by parsing key/value pairs
 * from a definition; the base perk then does its own setup. At use time it builds the item name,
 * adds its item text after the base modifier strings, and applies its damage-dealt modifiers to a
 * list of outgoing damage entries.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
  public class dmMagicModifier : dmPerk
  {
    public string strPrefix;
    public string strPostfix;

    public float fCostMultiplier;
    public int defeatArmor;
    public int defeatBlock;
    public int defeatParry;

    public bool bThisIsACurse;
    
    public string strSpecialItemText;
    public int iForceSetNumberModifier;

    public bool bSalty;
    public bool bWargear;
          

    public dmMagicModifier() : base() { }

    public override void InitFromArchetype(dmObject _arc)
    {
      // The cast throws if the archetype is not a dmMagicModifier.
      dmMagicModifier arc = (dmMagicModifier)_arc;

      strPrefix       = arc.strPrefix;
      strPostfix      = arc.strPostfix;
      fCostMultiplier = arc.fCostMultiplier;
      defeatArmor     = arc.defeatArmor;
      defeatParry     = arc.defeatParry;
      defeatBlock     = arc.defeatBlock;

      strSpecialItemText = arc.strSpecialItemText;

      bSalty = arc.bSalty;
      bWargear = arc.bWargear;
      bThisIsACurse = arc.bThisIsACurse;
      iForceSetNumberModifier = arc.iForceSetNumberModifier;

      base.InitFromArchetype(_arc);
    }

    public override void BuildFromEntityDef(dvDefInfo def)
    {      
      string key = null, val = null;
      def.ResetCounter();

      while (def.GetKeyAndValue(ref key, ref val))
      {
        // Keys are matched case-insensitively; any key not listed below is skipped without error.
        key = key.ToLowerInvariant();

        switch (key)
        {
          
          case "prefix":
            strPrefix = val;

            // A single space in the definition stands for an empty prefix.
            if (strPrefix == " ")
              strPrefix = "";
            
            break;

          case "postfix":
            strPostfix = val;
            break;

          // DEPRECATED: Use postfix
          case "suffix":
            // Writes the same field as "postfix", so if both keys appear, the later one wins.
            strPostfix = val;
            break;

          case "costmultiplier":
            fCostMultiplier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
            break;

          case "wargear":
            bWargear = dmUtilities.ParseBoolean(val);
            break;

          case "salty":
            bSalty = dmUtilities.ParseBoolean(val);
            break;

          case "additemtext":
            strSpecialItemText = val;
            break;

          case "defeat_armor":
            defeatArmor = dmUtilities.GetIntValue(val);
            break;

          case "defeat_block":
            defeatBlock = dmUtilities.GetIntValue(val);
            break;

          case "defeat_parry":
            defeatParry = dmUtilities.GetIntValue(val);
            break;

          case "iscurse":
            bThisIsACurse = dmUtilities.ParseBoolean(val);
            break;

          case "forcemodifier":
            iForceSetNumberModifier = dmUtilities.GetIntValue(val);
            break;
        }

        def.Advance();

      }

      base.BuildFromEntityDef(def);
    }

    public override void GetNameAndDescription(ref string strName, ref string _strDescription)
    {
      // The name is the two parts joined with nothing between, e.g. prefix "Sharp " and postfix ""
      // give "Sharp ".
      strName = strPrefix + strPostfix;
      _strDescription = this.strDescription;
    }

    public override void GetModifierStrings(ref string[] strDataStrings, ref int idx)
    {
      base.GetModifierStrings(ref strDataStrings, ref idx);

      // The text goes into the slot after the base entries, so the caller's array needs room for
      // it; idx is left on the next free slot.
      if (strSpecialItemText != null && strSpecialItemText != "")
      {
        strDataStrings[idx] = strSpecialItemText;
        ++idx;
      }
    }

    public bool IsWargear()
    {
      return bWargear;
    }

    public virtual void ApplyModifiersToOutgoingDamage(ref List<DamageData> ddata, bool bGetAverage)
    {
      foreach (dmDamageModifier ddm in DamageDealtModifiers)
      {
        // A modifier whose flag shares a bit with the first entry's type, or has no flag at all,
        // replaces that first entry with a value computed from its amount. This requires ddata to
        // hold at least one entry.
        if ((ddm.damageTypeFlag & ddata[0].typeOfDamage) != DamageTypes.NONE || ddm.damageTypeFlag == DamageTypes.NONE)
        {
          ddata[0] = ddm.GetModifiedDamage(ddata[0].iAmountOfDamage);
        }
        else if ((ddm.damageTypeFlag & (DamageTypes.DMG_MELEE | DamageTypes.DMG_RANGED | DamageTypes.DMG_SPELL)) == DamageTypes.NONE)
        {
          ddata.Add(ddm.GetModifiedDamage(0));
        }
      }
    }
  }

  
}
