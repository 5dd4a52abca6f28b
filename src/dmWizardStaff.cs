/*
 * A weapon subtype that also carries spell power. Spell power is copied from an archetype or read
 * from a "spellpower" definition key.
 */
namespace DungeonMans
{
    public class dmWizardStaff : dmWeapon
    {
        public int iSpellPower;

        /// <summary>
        /// Runs after the base constructor's one-hand default. An archetype or a "hands" key read
        /// by the base class can still override it.
        /// </summary>
        public dmWizardStaff()
        {
            // Staves take both hands and the ranged slot (see dmCreature.EquipItemInSlot).
            requiredEquipHands = 2;
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            iSpellPower = ((dmWizardStaff)_arc).iSpellPower;
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                if (key.ToLowerInvariant() == "spellpower")
                {
                    iSpellPower = dmUtilities.GetIntValue(val.ToLowerInvariant());
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
    }
}
