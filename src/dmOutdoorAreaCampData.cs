/*
 * Adds a banner type and a ranged creature archetype to outdoor area generation data. Both are
 * read from an entity definition, with keys and values lower-cased, or copied from an archetype
 * before the base class handles the rest.
 */
using System;

namespace DungeonMans
{
    public class dmOutdoorAreaCampData : dmOutdoorAreaData
    {
        public string strBannerType;
        public string strRangedGuy;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "banner":
                        {
                            // The value is lower-cased too, so later archetype lookups get
                            // lower-case names.
                            strBannerType = value.ToLowerInvariant();
                            break;
                        }
                    case "ranged_guy":
                        {
                            strRangedGuy = value.ToLowerInvariant();
                            break;
                        }
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            // The cast requires the archetype to be camp data itself.
            dmOutdoorAreaCampData arc = (dmOutdoorAreaCampData)_arc;
            strBannerType = arc.strBannerType;
            strRangedGuy = arc.strRangedGuy;

            base.InitFromArchetype(_arc);
        }
    }
}
