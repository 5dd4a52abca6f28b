/*
 * Adds outdoor settings to dungeon data: an ambush chance, whether the gateway stays on the map,
 * and dialog texts plus a dialog sprite. They are read from definitions and copied from
 * archetypes, and each method then passes the rest on to dmDungeonData.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    // Extends Generator Data
    public class dmOutdoorAreaData : dmDungeonData
    {
        public int iAmbushChance;
        public bool bLeaveGatewayOnMap;
        public string strDialogNormal;
        public string strDialogAmbush;
        public string strSpriteForDialog;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // Load key-values from the definition
            string key = null;
            string val = null;
            def.ResetCounter();
            // Every class in the chain resets the counter and walks the whole definition, so this
            // loop picks out only its own keys and ignores the rest.
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "ambushchance":
                        iAmbushChance = dmUtilities.GetIntValue(val);
                        break;
                    case "leavegateway":
                        bLeaveGatewayOnMap = dmUtilities.ParseBoolean(val);
                        break;
                    // The dialog texts keep their case because they aren't lowercased, unlike the
                    // sprite name.
                    case "dialog_normal":
                        strDialogNormal = val;
                        break;
                    case "dialog_ambush":
                        strDialogAmbush = val;
                        break;
                    case "dialog_sprite":
                        strSpriteForDialog = val.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }
            // Anything else, let generic generator handle.
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            // Throws InvalidCastException if the archetype isn't a dmOutdoorAreaData; these fields
            // are copied first, then the base copies the rest.
            dmOutdoorAreaData arc = (dmOutdoorAreaData)_arc;

            this.iAmbushChance = arc.iAmbushChance;
            this.bLeaveGatewayOnMap = arc.bLeaveGatewayOnMap;
            this.strSpriteForDialog = arc.strSpriteForDialog;
            this.strDialogAmbush = arc.strDialogAmbush;
            this.strDialogNormal = arc.strDialogNormal;
            // Superclass:
            base.InitFromArchetype(_arc);
        }
    }
}
