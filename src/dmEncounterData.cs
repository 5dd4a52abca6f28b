using System;
using System.Collections.Generic;

namespace DungeonMans
{
    // An encounter definition from Content/Encounters: a difficulty and a list of monsters, one
    // "archetype quantity" line each (the quantity is kept as written, e.g. "2" or "1d3").
    public class dmEncounterData : dmDungeonData
    {
        public List<dmEncounterElement> encounterElements;
        public int iDifficulty;

        public dmEncounterData()
        {
            encounterElements = new List<dmEncounterElement>();
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                switch (key.ToLowerInvariant())
                {
                    case "class":
                        break;
                    case "name":
                        strName = val.ToLowerInvariant();
                        break;
                    case "difficulty":
                        iDifficulty = dmUtilities.GetIntValue(val);
                        break;
                    default:
                        dmEncounterElement element = new dmEncounterElement();
                        element.monster = key.ToLowerInvariant();
                        element.quantity = val;
                        encounterElements.Add(element);
                        break;
                }
                def.Advance();
            }
        }

        // Encounters carry no area data (no ground tile), so the area copy of the base is skipped.
        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            dmEncounterData arc = (dmEncounterData)_arc;
            strName = arc.strName;
            iDifficulty = arc.iDifficulty;
            encounterElements = new List<dmEncounterElement>(arc.encounterElements);
        }
    }
}
