/*
 * A turn-in item that carries two extra strings, a reward text and a flavor line, and shows the
 * flavor line as its item data. The strings are filled either from entity definition keys or by
 * copying them from an archetype before the base copy runs.
 */
namespace DungeonMans
{
    using System;

    public class dmNonAcademyTurnIn : dmTurnIn
    {
        public string strTurnInText;
        public string strFlavorTurnIn;

        public override string GetFlavorText()
        {
            return (flavorText);
        }

        public override string GetName()
        {
            return ("^3" + Name + "^7");
        }

        /// <summary>
        /// Clears the type string and sets the data to the flavor line. strBigNumber is left
        /// untouched, and 0 is returned.
        /// </summary>
        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "";
            strData = strFlavorTurnIn;

            return 0;
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmNonAcademyTurnIn nat = (dmNonAcademyTurnIn)_arc;
            strTurnInText = nat.strTurnInText;
            strFlavorTurnIn = nat.strFlavorTurnIn;
            base.InitFromArchetype(_arc);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            // Keys are lower-cased before matching, so TurnInFlavor and turninflavor both set
            // strFlavorTurnIn. Unrecognised keys are skipped, and the base parser then receives
            // the same def.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "turninflavor":
                        strFlavorTurnIn = value;
                        break;
                    case "rewardtext":
                        strTurnInText = value;
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
    }
}
