/*
 * Holds the data for a used-up item. Definition keys fill the type, rank, uses, heal amount and
 * mastery, up to five power names and any number of status effects. The archetype copy clones the
 * array and list so instances never share them. Identification is asked of the gazetteer again on
 * creation, on load and every time the name or flavor text is requested, so a kind identified
 * elsewhere shows at once on every copy. Only the remaining uses are written to the save game, and
 * stacking needs equal uses.
 */
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Potions, scrolls, books, food and other used-up items. Using one heals, applies status effects,
    /// raises a mastery or chambers up to five powers in turn (see dmCreature.UseConsumable). Whether a
    /// kind is identified is kept by the gazetteer's unidentified-item descriptors.
    /// </summary>
    public class dmConsumable : dmItem
    {
        public string itemType;
        public int itemRank;
        public int iUsesRemaining = 1;
        public int iHealthToRestore;
        public string strMasteryToImprove;
        /// <summary>
        /// Five fixed slots filled in definition order; unused slots stay null, and power keys past
        /// the fifth are ignored.
        /// </summary>
        public string[] strPowersToUse = new string[5];
        /// <summary>
        /// Cursor into strPowersToUse, reset to 0 by BeginUseThisItem.
        /// </summary>
        public int iPowerListIndex;
        public List<string> statusEffectsApplied = new List<string>();
        public bool bDestroyMeIfUsedOrCanceledBecauseIWasJustIdentified;

        public override void InitFromArchetype(dmObject _arc)
        {
            dmConsumable arc = (dmConsumable)_arc;
            itemType = arc.itemType;
            itemRank = arc.itemRank;
            iUsesRemaining = arc.iUsesRemaining;
            iHealthToRestore = arc.iHealthToRestore;
            strMasteryToImprove = arc.strMasteryToImprove;
            // Cloned so filling or changing an instance's array never writes back into the
            // archetype's.
            strPowersToUse = (string[])arc.strPowersToUse.Clone();
            statusEffectsApplied = new List<string>(arc.statusEffectsApplied);
            bIsIdentified = arc.bIsIdentified;
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            int iNumPowers = 0;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                // Prefix matches, so keys such as statuseffect1 and statuseffect2 all add to the
                // list; this check runs before the "power" prefix check.
                if (key.Length >= 12 && key.Substring(0, 12) == "statuseffect")
                {
                    statusEffectsApplied.Add(val.ToLowerInvariant());
                }
                else if (key.Length >= 5 && key.Substring(0, 5) == "power")
                {
                    // Six power keys fill slots 0 to 4, and the sixth is dropped.
                    if (iNumPowers < strPowersToUse.Length)
                    {
                        strPowersToUse[iNumPowers++] = val.ToLowerInvariant();
                    }
                }
                else
                {
                    switch (key)
                    {
                        case "itemtype": itemType = val.ToLowerInvariant(); break;
                        case "rank": itemRank = dmUtilities.GetIntValue(val.ToLowerInvariant()); break;
                        case "uses": iUsesRemaining = dmUtilities.GetIntValue(val.ToLowerInvariant()); break;
                        case "heal": iHealthToRestore = dmUtilities.GetIntValue(val.ToLowerInvariant()); break;
                        case "mastery": strMasteryToImprove = val.ToLowerInvariant(); break;
                    }
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void WriteItemToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmConsumable");
            writer.WriteElementString("uses", iUsesRemaining.ToString());
            writer.WriteEndElement();
            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmConsumable")
            {
                reader.Read();
                iUsesRemaining = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadItemFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Starts the item's power list from its first power.
        /// </summary>
        public void BeginUseThisItem()
        {
            iPowerListIndex = 0;
        }

        // Kinds listed in the gazetteer's descriptors are known once identified there; other kinds always are.
        private void RefreshIdentified()
        {
            // bIsIdentified is passed by ref so the gazetteer can update it in place.
            dmGazetteer.CheckExistsInUIDescriptorTableAndIdentified(Name, ref bIsIdentified);
        }

        public override void PostCreateCleanup()
        {
            RefreshIdentified();
            base.PostCreateCleanup();
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            RefreshIdentified();
            base.PostLoadCleanup(theGame);
        }

        public override string GetName()
        {
            RefreshIdentified();
            if (!bIsIdentified && !string.IsNullOrEmpty(unidName))
            {
                return unidName;
            }
            // Name "Potion" with 3 uses reads "Potion (3)", and with 1 use reads "Potion".
            return (iUsesRemaining > 1) ? Name + " (" + iUsesRemaining + ")" : Name;
        }

        public override string GetFlavorText()
        {
            RefreshIdentified();
            return (!bIsIdentified && unidFlavorText != null) ? unidFlavorText : flavorText;
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = itemType ?? "";
            // The heal amount appears as a big number only once identified and positive, such as
            // "+20".
            strBigNumber = (bIsIdentified && iHealthToRestore > 0) ? "+" + iHealthToRestore : "";
            strData = bIsIdentified ? (strDescription ?? "") : "";
            // Measures the description wrapped at width 160; 5 lines return 2, and 3 or fewer
            // return 0.
            int iNumOfLinesNeeded = dmUtilities.theGame.theRenderer.DrawWordWrappedString(strData, new Vector2(0f, 0f), 160, true, 0);
            return (iNumOfLinesNeeded > 3) ? iNumOfLinesNeeded - 3 : 0;
        }

        public override bool CanStackWith(dmItem otherItem)
        {
            dmConsumable other = otherItem as dmConsumable;
            // Uses must match, so a stack of 3 and a single item do not merge.
            return other != null && other.iUsesRemaining == iUsesRemaining && base.CanStackWith(otherItem);
        }
    }
}
