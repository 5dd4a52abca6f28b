/*
 * An academy item that carries optional blueprint data, which is created by CreateBlueprintData or
 * restored from a save. Its secondary info line shows the blueprint's name. Its save element holds
 * a true/false flag, followed by the blueprint element only when the flag is true, and comes ahead
 * of the base item data.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace DungeonMans
{
    public class dmBlueprintItem : dmAcademyItem
    {
        /// <summary>
        /// Null until CreateBlueprintData runs or a save containing a blueprint is loaded.
        /// </summary>
        private dmBlueprintData myBlueprint;

        public dmBlueprintData GetBlueprintData()
        {
            return myBlueprint;
        }

        public void CreateBlueprintData(Int32 iThreatLevel)
        {
            myBlueprint = new dmBlueprintData();
            myBlueprint.GenerateBrandNewBlueprintData(iThreatLevel);
        }

        /// <summary>
        /// Blanks the type and data strings and returns 0. The big-number string is left untouched.
        /// </summary>
        protected override Int32 GetItemDataPrimaryStrings( ref String strType, ref String strBigNumber, ref String strData, dmItem comparisonItem )
        {
            strType = "";
            strData = "";

            return 0;
        }

        /// <summary>
        /// Fills one slot at idx and returns idx+1 so the caller continues from there. Passing 3,
        /// for example, fills slot 3 and returns 4.
        /// </summary>
        public override Int32 GetItemDataSecondaryStrings(ref String[] infoStrings, Int32 idx)
        {
            if (myBlueprint == null)
            {
                infoStrings[idx] = "";
                return idx + 1;
            }
            
            infoStrings[idx] = "" + myBlueprint.GetItemName();
            return idx + 1;
        }

        public override void WriteItemToSaveGame(XmlWriter writer)
        {
            // The flag comes first so that the reader knows whether a blueprint element follows.
            writer.WriteStartElement("dmBlueprintItem");
            if (myBlueprint == null)
            {
                writer.WriteElementString("blueprint", "false");
            }
            else
            {
                writer.WriteElementString("blueprint", "true");
                myBlueprint.WriteToSaveGame(writer);
            }
            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmBlueprintItem")
            {
                // Read moves from the wrapper onto the flag element. The blueprint is parsed only
                // when the flag is true, and then ReadEndElement closes the wrapper.
                reader.Read();
                if ( reader.ReadElementContentAsBoolean() == true )
                {
                    myBlueprint = new dmBlueprintData();
                    myBlueprint.ReadFromSaveGame(reader);
                }
                reader.ReadEndElement();
            }

            base.ReadItemFromSaveGame(reader, theGame);
        }
    }
}
