/*
 * A glove armour item with three optional stats: added spellpower, defeat armor and defeat
 * block-and-parry. BuildFromEntityDef or InitFromArchetype fills in the raw text values.
 * PostCreateCleanup then turns each non-empty one into an integer varied at random by up to about
 * 30 percent. Only the integers are saved and loaded, and they also decide the item's display and
 * whether two gloves stack.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace DungeonMans
{
    public class dmGlove : dmArmor
    {
        private string strAddedSpellpower = null;
        private string strDefeatBP = null;
        private string strDefeatArmor = null;
        public int iAddedSpellpower = 0;
        public int iDefeatBlockAndParry = 0;
        public int iDefeatArmor = 0;

        public dmGlove()
        {
                
                
        }
        
        public override void InitFromArchetype(dmObject _arc)
        {
            // The cast throws InvalidCastException if the archetype is not a dmGlove; only the
            // text values are copied, so the integers are set later in PostCreateCleanup.
            dmGlove arc = (dmGlove)_arc;
            this.strAddedSpellpower = arc.strAddedSpellpower;
            this.strDefeatArmor = arc.strDefeatArmor;
            this.strDefeatBP = arc.strDefeatBP;

            base.InitFromArchetype(_arc);
        }
        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();
            if (!(String.IsNullOrEmpty(this.strAddedSpellpower)))
            {
                iAddedSpellpower = dmUtilities.GetIntValue(this.strAddedSpellpower);
                // The multiplier is -0.3 plus 0.6 times the random draw, and the product is
                // truncated toward zero: for a value of 10, a draw of 0 gives 7, 0.5 gives 10 and
                // 0.99 gives 12.
                iAddedSpellpower += (int)((-0.3 + dmUtilities.RandomDouble() * 0.6) * iAddedSpellpower);               
            }


            // An empty or missing text leaves the stat at its current value, which is zero for a
            // new glove.
            if (!(String.IsNullOrEmpty(this.strDefeatArmor))) 
            {
                iDefeatArmor = dmUtilities.GetIntValue(this.strDefeatArmor);
                iDefeatArmor += (int)((-0.3 + dmUtilities.RandomDouble() * 0.6) * iDefeatArmor); 
            }

            if(!(String.IsNullOrEmpty(this.strDefeatBP)))
            {
                iDefeatBlockAndParry = dmUtilities.GetIntValue(this.strDefeatBP);
                iDefeatBlockAndParry += (int)((-0.3 + dmUtilities.RandomDouble() * 0.6) * iDefeatBlockAndParry);                 
            }

        }

        public override void WriteItemToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmGlove");
            // The element order must match the read order in ReadItemFromSaveGame, because values
            // are read by position, not by name.
            writer.WriteElementString("sp", iAddedSpellpower.ToString());
            writer.WriteElementString("da", iDefeatArmor.ToString());
            writer.WriteElementString("dbp", iDefeatBlockAndParry.ToString());
            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmGlove")
            {
                // Steps into the first child; each ReadElementContentAsInt consumes one element,
                // and ReadEndElement closes the wrapper before the base reads its own data.
                reader.Read();
                iAddedSpellpower = reader.ReadElementContentAsInt();
                iDefeatArmor = reader.ReadElementContentAsInt();
                iDefeatBlockAndParry = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }

            base.ReadItemFromSaveGame(reader, theGame);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;

            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                // Keys are lowercased so matching ignores case, and values are lowercased before
                // storage too.
                key = key.ToLowerInvariant();

                switch (key)
                {
                    case "defeatbp":
                        strDefeatBP = val.ToLowerInvariant();
                        break;
                    
                    case "\u0600 ա ͦ Ș ":
                        strAddedSpellpower = val.ToLowerInvariant();
                        break;
                        
                    case "defeatarmor":
                        strDefeatArmor = val.ToLowerInvariant();
                        break;
                        
                 }
                // Advance runs for every key, matched or not, so unrecognised keys are simply
                // skipped here.
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override string GetItemDataString()
        {
            return "҇ ͐ ";
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "҇ ͐ ";
            // Only the first nonzero stat is shown, checked in the order spellpower, defeat armor,
            // defeat block-and-parry; if all are zero, the big number and data strings stay
            // unchanged.
            if (this.iAddedSpellpower != 0)
            {
                strBigNumber = this.iAddedSpellpower.ToString();
                strData = "\u0600 ա ͦ Ș ";
            }
            else if (this.iDefeatArmor != 0)
            {
                strBigNumber = this.iDefeatArmor.ToString();
                strData = "defeatarm";
            }
            else if (this.iDefeatBlockAndParry != 0)
            {
                strBigNumber = this.iDefeatBlockAndParry.ToString();
                strData = "defeatbp";
            }
            return 0;
        }
        public override bool CanStackWith(dmItem otherItem)
        {
            if (base.CanStackWith(otherItem))
            {
                dmGlove My = otherItem as dmGlove;
                // When the base allows stacking and the other item is not a glove, they stack; two
                // gloves stack only when all three stats are equal.
                if (My == null) return true;

                if (My.iDefeatArmor == this.iDefeatArmor &&
                    My.iDefeatBlockAndParry == this.iDefeatBlockAndParry &&
                    My.iAddedSpellpower == this.iAddedSpellpower)
                    return true;
            }
            return false;
        }
    }
}
