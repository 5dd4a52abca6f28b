/*
 * Defines a player character class from a text definition and copies it into new instances.
 * BuildFromEntityDef walks the definition's key/value pairs and fills the name, description,
 * sprite, starting gear slots, perks, masteries and extra inventory. InitFromArchetype then copies
 * those fields from a built archetype into a new object before the base copy runs. Class ID
 * strings become CharacterClassID values through a lookup table that InitClassIDArray fills and
 * GetIDFromClassString scans, so the table must be filled before any classid key is parsed.
 */
namespace DungeonMans
{
    using System;
    using System.Collections.Generic;

    public class dmCharacterClass : dmObject
    {
        public CharacterClassID characterClass;
        /// <summary>
        /// Lookup table indexed by the integer value of CharacterClassID and filled by
        /// InitClassIDArray.
        /// </summary>
        public string[] strClassIDs;

        public List<string> classPerks;
        /// <summary>
        /// Each entry pairs a mastery name with a rank count parsed from a mastery key.
        /// </summary>
        public List<ClassStartingMastery> startingMasteries;

        public string strClassName;
        public string strClassDescription;

        public string strSprite;
        public string strProtips;

        /// <summary>
        /// Starting equipment archetype names, one per slot, lowercased when parsed; a slot whose
        /// key is absent stays null.
        /// </summary>
        public string strHelmStart;
        public string strChestStart;
        public string strShouldersStart;
        public string strRHStart;
        public string strLHStart;
        public string strRangedStart;
        public string strCloakStart;
        public string strPantsStart;
        /// <summary>
        /// Extra starting items. The list stays null until at least one inventory key is parsed, so
        /// readers must allow for null.
        /// </summary>
        public List<string> startingInventoryGear;

        public bool bDisplayOnlyClassNotImplemented;

        public bool bClassLocked;

        public override void InitFromArchetype(dmObject _arc)
        {
            // The cast throws InvalidCastException if the archetype is not a dmCharacterClass.
            dmCharacterClass ac = (dmCharacterClass)_arc;

            this.strClassDescription = ac.strClassDescription;
            this.strClassName = ac.strClassName;

            // Perks and masteries go into fresh lists, so adding to this instance's lists leaves
            // the archetype's lists alone. The archetype's lists must be non-null, which
            // BuildFromEntityDef always ensures.
            this.classPerks = new List<string>();
            foreach (string s in ac.classPerks)
            {
                this.classPerks.Add(s);
            }

            this.startingMasteries = new List<ClassStartingMastery>();
            foreach (ClassStartingMastery m in ac.startingMasteries)
            {
                this.startingMasteries.Add(m);
            }
            
            // Unlike the other lists, the archetype's inventory list may be null, because
            // BuildFromEntityDef creates it only on the first inventory key. This instance always
            // gets a list, which is empty in that case.
            this.startingInventoryGear = new List<string>();
            if (ac.startingInventoryGear != null)
            {
                foreach (string s in ac.startingInventoryGear)
                {
                    this.startingInventoryGear.Add(s);
                }
            }

            this.strSprite = ac.strSprite;
            this.strChestStart = ac.strChestStart;
            this.strHelmStart = ac.strHelmStart;
            this.strLHStart = ac.strLHStart;
            this.strRHStart = ac.strRHStart;
            this.strRangedStart = ac.strRangedStart;
            this.strCloakStart = ac.strCloakStart;
            this.strPantsStart = ac.strPantsStart;
            this.strShouldersStart = ac.strShouldersStart;

            this.strProtips = ac.strProtips;

            this.bDisplayOnlyClassNotImplemented = ac.bDisplayOnlyClassNotImplemented;

            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strVal = null;

            def.ResetCounter();
            this.classPerks = new List<string>();
            this.startingMasteries = new List<ClassStartingMastery>();
            // The ID table has to exist before the loop, because a classid key looks its value up
            // in it.
            this.InitClassIDArray();

            while (def.GetKeyAndValue(ref strKey, ref strVal) == true)
            {
                // Keys are matched without regard to case by lowercasing them. Values keep their
                // case except where a branch lowercases them.
                strKey = strKey.ToLowerInvariant();

                // Any key starting with mastery, such as mastery1, holds a name and a rank
                // separated by a space: "Fighter 2" becomes strClass "fighter" and iRanks from
                // "2". The value needs at least two space-separated parts, or aries[1] throws.
                if (strKey.Length >= 7 && strKey.Substring(0, 7) == "mastery")
                {
                    string strVal2 = strVal.ToLowerInvariant();
                    string[] aries = strVal2.Split(' ');

                    ClassStartingMastery csm = new ClassStartingMastery();
                    csm.strClass = aries[0];
                    csm.iRanks = dmUtilities.GetIntValue(aries[1]);

                    this.startingMasteries.Add(csm);

                    // Each prefix branch advances and continues on its own, skipping the Advance
                    // at the loop's end, so every pair is stepped past exactly once.
                    def.Advance();
                    continue;
                }

                // Needs at least one character after perk, so perk1 matches. A bare perk key falls
                // through to the switch, where no case matches it.
                if (strKey.Length >= 5 && strKey.Substring(0, 4) == "perk")
                {
                    string strVal2 = strVal.ToLowerInvariant();
                    this.classPerks.Add(strVal2);

                    def.Advance();
                    continue;
                }

                // Likewise needs a character after inventory, as in inventory1; the list is
                // created on first use.
                if (strKey.Length >= 10 && strKey.Substring(0, 9) == "inventory")
                {
                    if (this.startingInventoryGear == null)
                    {
                        this.startingInventoryGear = new List<string>();
                    }

                    this.startingInventoryGear.Add(strVal.ToLowerInvariant());
                    def.Advance();
                    continue;
                }

                // The remaining keys must match exactly. Both classname and name set the name, and
                // both description and classdescription set the description, so whichever comes
                // later in the definition wins. Keys with no case are skipped.
                switch (strKey)
                {
                    case "classname": this.strClassName = strVal; break;
                    case "name": this.strClassName = strVal; break;

                    case "classdescription": this.strClassDescription = strVal; break;
                    case "description": this.strClassDescription = strVal; break;

                    case "classid":
                        // Throws if the lowercased value is not one of the strings in strClassIDs.
                        this.characterClass = this.GetIDFromClassString(strVal.ToLowerInvariant());
                        break;

                    case "sprite": this.strSprite = strVal.ToLowerInvariant(); break;

                    case "start_helm": this.strHelmStart = strVal.ToLowerInvariant(); break;
                    case "start_rh": this.strRHStart = strVal.ToLowerInvariant(); break;
                    case "start_lh": this.strLHStart = strVal.ToLowerInvariant(); break;
                    case "start_pants": this.strPantsStart = strVal.ToLowerInvariant(); break;
                    case "start_chest": this.strChestStart = strVal.ToLowerInvariant(); break;
                    case "start_shoulders": this.strShouldersStart = strVal.ToLowerInvariant(); break;
                    case "start_cloak": this.strCloakStart = strVal.ToLowerInvariant(); break;
                    case "start_ranged": this.strRangedStart = strVal.ToLowerInvariant(); break;

                    case "protips":
                        this.strProtips = strVal;
                        // Turns each backslash followed by n into a real line break, so a one-line
                        // definition value can hold several lines.
                        this.strProtips = this.strProtips.Replace("\\n", "\n");
                        break;


                    // ParseBoolean receives the lowercased value.
                    case "displayonly": this.bDisplayOnlyClassNotImplemented = dmUtilities.ParseBoolean(strVal.ToLowerInvariant()); break;
                }
                def.Advance();
            }
        }

        public void InitClassIDArray()
        {
            // Seven slots, one for each CharacterClassID value set below; each of those values
            // cast to int must be below 7.
            this.strClassIDs = new string[7];

            this.strClassIDs[(int)CharacterClassID.fighter] = "class_fighter";
            this.strClassIDs[(int)CharacterClassID.wizard] = "class_wizard";
            this.strClassIDs[(int)CharacterClassID.ranger] = "class_ranger";
            this.strClassIDs[(int)CharacterClassID.dungeonmans] = "class_dungeonmans";

            this.strClassIDs[(int)CharacterClassID.necromanser] = "class_necromanser";
            // The bannerman and southerngentleman strings end in s, so a classid value must use
            // that exact spelling to match.
            this.strClassIDs[(int)CharacterClassID.bannerman] = "class_bannermans";
            this.strClassIDs[(int)CharacterClassID.southerngentleman] = "class_southerngentlemans";
        }

        public CharacterClassID GetIDFromClassString(string strClass)
        {
            // A linear scan against the lowercased input: "CLASS_Wizard" matches class_wizard, and
            // its index is cast back to return CharacterClassID.wizard.
            for (int i = 0; i < 7; i++)
            {
                if (this.strClassIDs[i] == strClass.ToLowerInvariant())
                {
                    return ((CharacterClassID)i);
                }
            }

            // An unmatched string raises an exception instead of falling back to any class.
            throw (new System.SystemException("String '" + strClass + " doesn't match any class IDs"));
        }

        public override void GetNameAndDescription(ref string strName, ref string strDescription)
        {
            strName = this.strClassName;
            strDescription = this.strClassDescription;
        }
    }
}
