using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    // Generator data is a collection of data used to build a LocationEntry.
    // This gets used by the gazetteer and the games and aggregated to make
    // decisions about how to generate Gazetteer location entries.
    public class dmGeneratorData
    {
        public string strName;
        public string ArchetypeName;


        public virtual void BuildFromEntityDef(dvDefInfo def)
        {
            // Load key-values from the definition
            string key = null;
            string val = null;
            def.ResetCounter();
            while(def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "name":
                        this.strName = val.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }
        }
        public virtual void InitFromArchetype(dmGeneratorData _arc)
        {
            strName = _arc.strName;
        }
    }
}
