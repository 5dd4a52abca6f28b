/*
 * Adds three tuning values to armor for helms. BuildFromEntityDef reads them from the def's
 * healthincrease, stamcostreduction and manacostreduction keys, and InitFromArchetype copies them
 * to each instance before the armor base does its own part.
 */
namespace DungeonMans
{
    public class dmHelm : dmArmor
    {
        public float fBaseHealthIncrease;
        public float fStamCostReduction;
        public float fManaCostReduction;

        public override void InitFromArchetype(dmObject _arc)
        {
            dmHelm arc = (dmHelm)_arc;
            fBaseHealthIncrease = arc.fBaseHealthIncrease;
            fStamCostReduction = arc.fStamCostReduction;
            fManaCostReduction = arc.fManaCostReduction;
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                // Keys are matched in lower case; any other key is ignored here, and
                // base.BuildFromEntityDef gets the same def afterwards.
                switch (key.ToLowerInvariant())
                {
                    case "healthincrease": fBaseHealthIncrease = dmUtilities.GetFloatValue(val.ToLowerInvariant()); break;
                    case "stamcostreduction": fStamCostReduction = dmUtilities.GetFloatValue(val.ToLowerInvariant()); break;
                    case "manacostreduction": fManaCostReduction = dmUtilities.GetFloatValue(val.ToLowerInvariant()); break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
    }
}
