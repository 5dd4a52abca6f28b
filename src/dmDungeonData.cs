using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;


namespace DungeonMans
{
    // Dungeon data extends area data with required elements of a
    // dungeon.  It informs the generator which terrain types, monsters, 
    // entry text, associated quests, etc. structures to apply to a level.
    // Safe zones are only on the overworld.
    public class dmDungeonData : dmAreaData
    {
        public List<string> clutterType; // Generates objects on level load with a stock info
        public string roadType;              // objects that generate roads.  Can only be on Overworld, generated like clutter, but generates Road Generators instead of objects.  stock object.
        public string numFloors;         // how tall are we - map vertically?  - for world, defaults to "1"
        public string overworldGatewayArchetype; // What overworld gateway do we spit out of?  Defaults to null.
        public string stairsUpSprite;         // Sprites.  Default to dungeon set.
        public string stairsDownSprite;         // Sprites.  Default to dungeon set.
        public int iFloorVariant;           // What floor variant is our lowest index, or 0 for non use.
        public int iWallVariant;
        public int iFloorVariantChance;
        public string dungeonMenace; // What is the general flavor of the dungeon?  Animate, desert, usually necro, undead, etc.  Name tables map off of this.

        // Text for boss-area-entrance-dialog:
        public string strEntryFlavorTextTable;
       
        public string strEncounterTable;

        // The boss of the area, maybe guardian?
        public string bossArchetype;
        public bool bAllowBossClaiming = true;

        public dmDungeonData()
        {
            Init();
        }

        public override void Init()
        {
            base.Init();
            clutterType = new List<string>();
            numFloors = "1";
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // Load key-values from the definition
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "chesttype":
                        chestType = val.ToLowerInvariant();
                        break;
                    case "numfloors":
                        numFloors = val.ToLowerInvariant();
                        break;
                    case "overworldgatewayarchetype":
                        overworldGatewayArchetype = val.ToLowerInvariant();
                        break;
                    case "stairsdowntype":
                        stairsDownSprite = val.ToLowerInvariant();
                        break;
                    case "stairsuptype":
                        stairsUpSprite = val.ToLowerInvariant();
                        break;
                    case "floorvariant":
                        iFloorVariant = dmUtilities.GetIntValue(val);
                        break;
                    case "floorvariantchance":
                        iFloorVariantChance = dmUtilities.GetIntValue(val);
                        break;
                    case "wallvariant":
                        iWallVariant = dmUtilities.GetIntValue(val);
                        break;
                    case "entrystringtable":
                        strEntryFlavorTextTable = val.ToLowerInvariant();
                        break;
                    case "encountertable":
                        strEncounterTable = val.ToLowerInvariant();
                        break;
                    case "bossarchetype":
                        bossArchetype = val.ToLowerInvariant();
                        break;
                    case "worldarchetype":
                        worldArchetype = val; // Do not lowercase!
                        break;
                    case "allowclaiming":
                        bAllowBossClaiming = dmUtilities.ParseBoolean(val);
                        break;
                }
                def.Advance();
            }
            // Anything else, let generic generator handle.
            base.BuildFromEntityDef(def);
        }
        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            dmDungeonData arc = (dmDungeonData)_arc;

            // Data-type specific:
            doorType = arc.doorType;
            numFloors = arc.numFloors;
            chestType = arc.chestType;
            roadType = arc.roadType; // Right now I can't imagine a combinatorial scenario where this is necessary.
            stairsUpSprite = arc.stairsUpSprite;
            stairsDownSprite = arc.stairsDownSprite;
            strEncounterTable = arc.strEncounterTable;
            strEntryFlavorTextTable = arc.strEntryFlavorTextTable;
            iFloorVariant = arc.iFloorVariant;
            iFloorVariantChance = arc.iFloorVariantChance;
            iWallVariant = arc.iWallVariant;
            bossArchetype = arc.bossArchetype;
            worldArchetype = arc.worldArchetype;
            this.bAllowBossClaiming = arc.bAllowBossClaiming;
            overworldGatewayArchetype = arc.overworldGatewayArchetype;
            // Copy clutter descriptions
            foreach (string entry in arc.clutterType)
            {
                this.clutterType.Add(entry);
            }


            // Superclass:
            base.InitFromArchetype(_arc);
        }
    }
}
