/*
 * A searchable bookshelf that gives at most one item over its lifetime. The definition and the
 * archetype copy set the treasure table and the percent chance. UsedByActor acts only for heroes,
 * and only after the base use check passes. On the first search it rolls 1d100 against the chance
 * and generates an item from the table at the threat of the shelf's location. It marks the shelf
 * searched whether or not anything was found. The searched flag is saved in a dmBookshelf element
 * written before the base data and read back in the same order.
 */
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// A bookshelf the hero can search once: with "chance" percent (def, default 100) it yields an
    /// item from its "treasuretable" at the local threat.
    /// </summary>
    public class dmBookshelf : dmUsableActor
    {
        public string treasureTable;
        public int iChanceOfItem = 100;
        bool bSearched;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                switch (key.ToLowerInvariant())
                {
                    case "treasuretable":
                        // Lowercased so the table name does not depend on the case used in the
                        // definition.
                        treasureTable = value.ToLowerInvariant();
                        break;
                    case "chance":
                        iChanceOfItem = dmUtilities.GetIntValue(value);
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmBookshelf arc = (dmBookshelf)_arc;
            treasureTable = arc.treasureTable;
            iChanceOfItem = arc.iChanceOfItem;
            base.InitFromArchetype(_arc);
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            if (!base.UsedByActor(user, theGame) || !(user is dmHero))
                return false;
            dmItem item = null;
            // With chance 30, a roll of 1 to 30 yields an item; chance 100 always yields one, and
            // 0 never does.
            if (!bSearched && treasureTable != null && dmUtilities.RollDice("1d100") <= iChanceOfItem)
                item = dmUtilities.GenerateItemFromMasterTable(treasureTable, theGame.theCurrentLevel.DetermineThreatFromLocation(Location));
            // Set even when nothing was generated, so every later search finds nothing.
            bSearched = true;
            // An item that TryPickupItem refuses falls through to the "nothing of interest"
            // message.
            if (item != null && user.TryPickupItem(item))
                theGame.AddStringToLog(user.Name + " finds ^3" + item.GetName() + "^7 in " + Name);
            else
                theGame.AddStringToLog(user.Name + " finds nothing of interest in " + Name);
            return true;
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmBookshelf");
            writer.WriteElementString("searched", bSearched.ToString().ToLowerInvariant());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmBookshelf")
            {
                reader.Read();
                // Read steps past the start tag; the single child is then read in the order it was
                // written.
                bSearched = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
