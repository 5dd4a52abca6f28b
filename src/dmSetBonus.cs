/*
 * Holds the data for an item-set bonus: the set it belongs to, its piece count, and the effect
 * names and descriptions for its two-piece and four-piece tiers. The data is filled from a
 * key/value entity definition and then copied onto instances from an archetype. EquippedSetBonus
 * pairs such an archetype with a set id and the number of that set's items currently equipped.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class EquippedSetBonus
    {
        public dmSetBonus   bonus;      // the archetype for bonus effects and strings
        public eItemSet     setId;      // the id of the set in question
        public int          itemCount;  // the number of items equipped in this set
    }

    public class dmSetBonus : dmObject
    {
        public eItemSet     mySet;
        public string       twoPcEffect;
        public string       fourPcEffect;
        public string       str2PieceDesc;
        public string       str4PieceDesc;
        public int          iMaxPieces;
        public string       strSetName;


        /// <summary>
        /// Reads every key/value pair from the start of the definition, matching keys in lowercase
        /// so their case in the data does not matter. Unrecognised keys are skipped, and Advance
        /// runs after each pair so the loop cannot stall on one entry. The base class reads the
        /// same definition after this loop.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                switch (strKey)
                {
                    case "setname":
                        this.strSetName = strValue;
                        break;
                    case "desc_2":
                        this.str2PieceDesc = strValue;
                        break;
                    case "desc_4":
                        this.str4PieceDesc = strValue;
                        break;
                    case "pieces":
                        // The text is turned into a number by dmUtilities.GetIntValue rather than
                        // int.Parse.
                        this.iMaxPieces = dmUtilities.GetIntValue(strValue);
                        break;
                    case "effect_2":
                        this.twoPcEffect = strValue;
                        break;
                    case "effect_4":
                        this.fourPcEffect = strValue;
                        break;
                    case "set":
                        // The value is lowercased before parsing, so it only matches eItemSet
                        // members whose names are all lowercase; Enum.Parse throws
                        // ArgumentException when no member matches.
                        this.mySet = (eItemSet)Enum.Parse(typeof(eItemSet), strValue.ToLowerInvariant() );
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
            // The cast throws InvalidCastException if the archetype is not a dmSetBonus.
            dmSetBonus arc = (dmSetBonus)_arc;

            this.mySet = arc.mySet;
            this.strSetName = arc.strSetName;
            this.iMaxPieces = arc.iMaxPieces;
            this.twoPcEffect = arc.twoPcEffect;
            this.fourPcEffect = arc.fourPcEffect;
            this.str2PieceDesc = arc.str2PieceDesc;
            this.str4PieceDesc = arc.str4PieceDesc;

            base.InitFromArchetype(_arc);
        }

       
    }    
}
