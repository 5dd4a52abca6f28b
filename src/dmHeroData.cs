/*
 * Generator data for a hero type. BuildFromEntityDef parses definition keys into a sprite name, a
 * gender, idle and flinch animation names and a selection name. InitFromArchetype copies those
 * fields from an archetype. The two animations are looked up by name from the renderer on first
 * request and cached in private fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class dmHeroData : dmGeneratorData
    {
        public String strSpriteName;
        public CreatureGender gender;

        /// <summary>
        /// Caches filled by GetIdleAnim and GetFlinchAnim. They are not copied by
        /// InitFromArchetype.
        /// </summary>
        private dmAnimation idleAnim;
        private dmAnimation flinchAnim;

        public String strIdleAnimName;
        public String strFlinchAnimName;

        public String strHeroSelectName;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String strKey = null;
            String strVal = null;

            def.ResetCounter();

            // The sprite defaults to the entity name until a "sprite" key overrides it.
            strSpriteName = def.entityName;
            while (def.GetKeyAndValue(ref strKey, ref strVal))
            {
                // Keys are matched case-insensitively. Every value except "name" is lowercased, so
                // the selection name keeps its case. Unknown keys are skipped.
                strKey = strKey.ToLowerInvariant();
                switch (strKey)
                {
                    case "sprite":
                        strSpriteName = strVal.ToLowerInvariant();
                        break;
                    case "gender":
                        // A gender value that is not listed leaves the current gender unchanged.
                        switch (strVal.ToLowerInvariant())
                        {
                            case "male":
                            case "mans":
                                gender = CreatureGender.male;
                                break;
                            case "female":
                            case "ladymans":
                            case "lady":
                                gender = CreatureGender.female;
                                break;
                            case "creature":
                            case "monster":
                                gender = CreatureGender.creature;
                                break;
                            case "none":
                                gender = CreatureGender.other;
                                break;
                        }
                        break;
                    case "idle":
                        strIdleAnimName = strVal.ToLowerInvariant();
                        break;
                    case "flinch":
                        strFlinchAnimName = strVal.ToLowerInvariant();
                        break;
                    case "name":
                        strHeroSelectName = strVal;
                        break;
                }

                // Advancing on every entry, known or not, is what lets GetKeyAndValue reach the
                // end and stop the loop.
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// The archetype must actually be a dmHeroData, or the cast throws. Only the name fields
        /// are copied, so each copy resolves its own animations when they are first requested.
        /// </summary>
        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            dmHeroData arc = (dmHeroData)_arc;

            strSpriteName = arc.strSpriteName;
            gender = arc.gender;

            strIdleAnimName = arc.strIdleAnimName;
            strFlinchAnimName = arc.strFlinchAnimName;

            strHeroSelectName = arc.strHeroSelectName;
        }

        /// <summary>
        /// Returns the cached animation if there is one. With no name it returns null without a
        /// lookup. A null lookup result is not cached, so the next call tries again.
        /// </summary>
        public dmAnimation GetIdleAnim()
        {
            if (idleAnim != null)
                return idleAnim;

            if (strIdleAnimName == null || strIdleAnimName == "")
                return null;

            idleAnim = dmUtilities.theGame.theRenderer.GetAnimByName(strIdleAnimName);
            return idleAnim;
        }
        public dmAnimation GetFlinchAnim()
        {
            if (flinchAnim != null)
                return flinchAnim;

            if (strFlinchAnimName == null || strFlinchAnimName == "")
                return null;

            flinchAnim = dmUtilities.theGame.theRenderer.GetAnimByName(strFlinchAnimName);
            return flinchAnim;
        }
    }
}
