/*
 * Gives the hero at most one item per rack. BuildFromEntityDef and InitFromArchetype fill in the
 * treasure table. UsedByActor rolls once, hands out the item and marks the rack looted. The save
 * pair keeps the looted flag plus the chance and threat values. The looted state also moves the
 * sprite frame, both when looting and when a looted rack is loaded, so the two places must stay in
 * step.
 */
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// An armory weapon/armor rack: the first time the hero uses it, it holds an item from its
    /// "treasuretable" with iChanceOfItem percent, rolled at the local threat plus iThreatModifier.
    /// The emptied frame sits 64 px right of the full one.
    /// </summary>
    public class dmGearRack : dmUsableActor
    {
        /// <summary>
        /// Percent chance checked against a 1d100 roll: 30 means rolls 1 to 30 give an item, 0
        /// never gives one, and 100 or more always does.
        /// </summary>
        public int iChanceOfItem;
        public int iThreatModifier;
        public string treasureTable;
        bool bLooted;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                // Only the treasure table key is read here; both the key test and the value are
                // lowercased, so the stored table name is always lower case.
                if (key.ToLowerInvariant() == "treasuretable")
                    treasureTable = value.ToLowerInvariant();
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            treasureTable = ((dmGearRack)_arc).treasureTable;
            base.InitFromArchetype(_arc);
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            // A user that is not the hero gets false, and the rack stays full.
            if (!base.UsedByActor(user, theGame) || !(user is dmHero))
                return false;
            if (bLooted)
            {
                theGame.AddStringToLog(Name + " is empty.");
                return true;
            }
            // The rack counts as looted before the roll, so a failed roll, a missing table or a
            // failed pickup still empties it.
            bLooted = true;
            sprite.xLoc += 64;
            dmItem item = null;
            if (treasureTable != null && dmUtilities.RollDice("1d100") <= iChanceOfItem)
                item = dmUtilities.GenerateItemFromMasterTable(treasureTable, theGame.theCurrentLevel.DetermineThreatFromLocation(Location) + iThreatModifier);
            if (item != null && user.TryPickupItem(item))
                theGame.AddStringToLog(user.Name + " finds ^3" + item.GetName() + "^7 on " + Name);
            else
                theGame.AddStringToLog(user.Name + " finds nothing of use on " + Name);
            return true;
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmGearRack");
            writer.WriteElementString("looted", bLooted.ToString().ToLowerInvariant());
            writer.WriteElementString("chance", iChanceOfItem.ToString());
            writer.WriteElementString("threat", iThreatModifier.ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmGearRack")
            {
                reader.Read();
                // Reads must follow the write order above: looted, then chance, then threat.
                bLooted = reader.ReadElementContentAsBoolean();
                iChanceOfItem = reader.ReadElementContentAsInt();
                iThreatModifier = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
                // Reapplies the 64 px frame shift that UsedByActor made, so a loaded looted rack
                // shows as empty.
                if (bLooted)
                    sprite.xLoc += 64;
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
