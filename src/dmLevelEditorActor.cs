/*
 * Editor-only actor that reads a monster archetype name from its entity definition, copies that
 * name when instantiated from an archetype, and draws only while the game is in edit mode.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmLevelEditorActor : dmActor
    {
        public string strMonsterToSpawnArc;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, val = null;
            def.ResetCounter();
            // Walks every key/value pair after ResetCounter. Only "monstertospawn" is kept, with
            // its value lowercased; other keys are skipped before Advance moves on.
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();

                switch (key.ToLowerInvariant())
                {
                    case "monstertospawn":
                        strMonsterToSpawnArc = val.ToLowerInvariant();
                        break;
                    default:
                        break;
                }

                def.Advance();
            }

 	        base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must itself be a dmLevelEditorActor, or the cast throws.
            dmLevelEditorActor arc = (dmLevelEditorActor)_arc;

            strMonsterToSpawnArc = arc.strMonsterToSpawnArc;

            base.InitFromArchetype(_arc);
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            if (theGame.InEditMode())
            {
                // Editor actors only draw if you're in the level editor
                // and only when you aren't actively playing.
                base.DrawActor(theGame, theRenderer);
            }
        }

    }
}
