/*
 * Adds a town dimensions setting to dungeon data. It can be read from a definition's key/value
 * pairs or copied from an archetype, and the base class handles its own data after this class.
 */
using System;

namespace DungeonMans
{
    public class dmTownData : dmDungeonData
    {
        public string townDimensions;


        public dmTownData()
        {
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null;
            String value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                // Lowercasing the key makes the match case-insensitive, so "TownDimensions" also
                // matches.
                key = key.ToLowerInvariant();
                switch (key)
                {
            	    case "towndimensions":
					    // The value is also lowercased, so later comparisons see one case only.
					    townDimensions = value.ToLowerInvariant();
				    break;
                }
                // Advance runs for every pair, matched or not, so the loop steps past unknown
                // keys.
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmGeneratorData _arc)
        {
	        // The cast throws if the archetype is not a dmTownData.
	        dmTownData arc = (dmTownData)_arc;
	        townDimensions = arc.townDimensions;
	        base.InitFromArchetype(_arc);
        }
    }
}
