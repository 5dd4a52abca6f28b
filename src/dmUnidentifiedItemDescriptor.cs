/*
 * Describes how an item appears before it is identified: its shown name, flavour text, sprite and
 * the tables those are picked from. Descriptors are built from definition key/value pairs, and new
 * instances copy an existing one through InitFromArchetype.
 */
using System;
using System.Diagnostics.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class dmUnidentifiedItemDescriptor : dmObject
    {
        public string strUnidFlavor;
        public string strUnidName;
        public bool bIdentified;
        public bool bHasBeenSpideySensed;
        public string strSprite;

        public string itemType;         //ex. book, gem, wand
        /// <summary>
        /// No key in BuildFromEntityDef and no copy in InitFromArchetype sets this field.
        /// </summary>
        public string assignedArc;      // either 'type' or identify by a specific archetype
        public string strSpriteTable;   // name of sprite table 'unidentified_book'
        public string strUnidentifiedItemNameTable; // name of unid name table "unidentfied_book_name"
        public bool notUnique;
        public int itemRank;   //weighting of this unidentified object, for relative rarity of identified items


        public dmUnidentifiedItemDescriptor()
        { }

        /// <summary>
        /// Copies the names first, then the descriptive fields through InitFromArchetype.
        /// bIdentified, bHasBeenSpideySensed and assignedArc are not copied, so the clone starts
        /// with their defaults.
        /// </summary>
        public dmUnidentifiedItemDescriptor(dmUnidentifiedItemDescriptor cloneMe)
        {
            Name = cloneMe.Name;
            ArchetypeName = cloneMe.ArchetypeName;
            InitFromArchetype(cloneMe);
        }

        #region OVERRIDES

        public override void InitFromArchetype(dmObject _arc)
        {
            // The cast throws if the archetype passed in is not a dmUnidentifiedItemDescriptor.
            dmUnidentifiedItemDescriptor arc = (dmUnidentifiedItemDescriptor)_arc;

            strUnidFlavor = arc.strUnidFlavor;
            strUnidName = arc.strUnidName;
            strSprite = arc.strSprite;
            itemType = arc.itemType;
            itemRank = arc.itemRank;
            notUnique = arc.notUnique;


            strUnidentifiedItemNameTable = arc.strUnidentifiedItemNameTable;
            strSpriteTable = arc.strSpriteTable;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                // Keys are matched without regard to case, and keys with no matching case are
                // skipped.
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "name":
                        strUnidName = value;
                        break;
                    case "sprite":
                        // Sprite, item type and table names are lowercased so lookups do not
                        // depend on case. Name and flavour keep their original text for display.
                        strSprite = value.ToLowerInvariant();
                        break;
                    case "itemtype":
                        itemType = value.ToLowerInvariant();
                        break;
                    // "item" is a second spelling of "itemtype"; if both appear, the later one
                    // wins.
                    case "item":
                        itemType = value.ToLowerInvariant();
                        break;
                    case "flavor":
                        strUnidFlavor = value;
                        break;
                    case "spritetable":
                        strSpriteTable = value.ToLowerInvariant();
                        break;
                    case "unidnametable":
                        strUnidentifiedItemNameTable = value.ToLowerInvariant();
                        break;
                    case "notunique":
                        notUnique = dmUtilities.ParseBoolean(value);
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }
    
    #endregion // END OVERRIDES

    }

}
