/*
 * Moves creatures to a stored tile, either at once or after the hero agrees in a two-answer
 * dialog. StandingOn and UsedByActor choose between Teleport and AskHero, and
 * ProcessDialogResponse completes the dialog path. Teleport reveals a hidden portal, hands the
 * hero to the game's own hero teleport and moves anyone else between tile lists itself. Update
 * keeps a hidden portal undrawn, and the save writes every setting in the order ReadFromSaveGame
 * expects.
 */
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Moves who uses it to teleportLocation. An auto portal takes any creature that steps on it at
    /// once (a hidden one shows itself then); another asks the hero first with
    /// strEntryDialogText, where strResponse1 goes and strResponse2 stays.
    /// </summary>
    public class dmTeleportal : dmUsableActor
    {
        public LocValue teleportLocation;
        public string strEntryDialogText;
        public string strResponse1;
        public string strResponse2;
        /// <summary>
        /// While true, Update keeps the portal undrawn; the first Teleport clears it.
        /// </summary>
        public bool bHiddenUntilUsed;
        public bool bAutoPortal;

        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            // Only creatures other than the portal itself trigger it; a non-auto portal ignores
            // every creature but the hero.
            if (stander is dmCreature && stander != this)
            {
                if (bAutoPortal)
                    Teleport(stander, theGame);
                else if (stander == theGame.dungeonMans)
                    AskHero(theGame);
            }
            // The base handling runs whether or not a teleport happened.
            return base.StandingOn(stander, theGame, vMoveDirection);
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            if (!base.UsedByActor(user, theGame))
                return false;
            // Only the hero is asked; any other user of a non-auto portal goes straight through.
            if (bAutoPortal || user != theGame.dungeonMans)
                Teleport(user, theGame);
            else
                AskHero(theGame);
            return true;
        }

        void AskHero(dmGame theGame)
        {
            dmDialogBox box = new dmDialogBox();
            box.dialogInstigator = this;
            box.strDialogText = strEntryDialogText;
            // Response 0 is the one ProcessDialogResponse acts on.
            box.iNumResponses = 2;
            box.dialogResponses[0] = strResponse1;
            box.dialogResponses[1] = strResponse2;
            theGame.SpawnDialog(box);
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            // Any other response, the second one included, leaves the hero where it is.
            if (iResponseNum == 0 && theGame.dungeonMans != null)
                Teleport(theGame.dungeonMans, theGame);
        }

        public void Teleport(dmActor who, dmGame theGame)
        {
            wgWorldData level = theGame.theCurrentLevel;
            WorldTile from = level.GetTile(who.Location), to = level.GetTile(teleportLocation);
            // An invalid destination or one off the level stops before anything changes, the
            // hidden flag included.
            if (to == null || !teleportLocation.IsValid())
                return;
            if (bHiddenUntilUsed)
            {
                bHiddenUntilUsed = false;
                bDontDrawMe = false;
                theGame.AddStringToLog(who.Name + " is caught by " + Name + "!");
            }
            // The hero goes through the game's own teleport instead of the tile moves below.
            if (who == theGame.dungeonMans)
            {
                theGame.TeleportHeroToLocation(teleportLocation);
                return;
            }
            if (from != null)
                from.RemoveObjectFromContainedList(who);
            level.AddObjectToTile(who, to);
            // Both positions are set so the creature appears at the destination instead of sliding
            // there.
            who.smoothMovement.vCurrentPosition = teleportLocation;
            who.smoothMovement.vDestinationPosition = teleportLocation;
            dmEmitter poof = theGame.SpawnEmitterFromArchetype("summoning_poof");
            poof.Location = teleportLocation;
        }

        public override void Update(dmGame theGame)
        {
            // Reapplied every update while hidden, so the portal stays undrawn until the first
            // teleport.
            if (bHiddenUntilUsed)
                bDontDrawMe = true;
            base.Update(theGame);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmTeleportal");
            teleportLocation.WriteToXMLFile(ref writer);
            // Null texts are written as empty, so they come back as empty strings rather than
            // null.
            writer.WriteElementString("entrytext", strEntryDialogText ?? "");
            writer.WriteElementString("response1", strResponse1 ?? "");
            writer.WriteElementString("response2", strResponse2 ?? "");
            // Lower-cased so ReadElementContentAsBoolean accepts them; the read takes these
            // children in this same order.
            writer.WriteElementString("hidden", bHiddenUntilUsed.ToString().ToLowerInvariant());
            writer.WriteElementString("auto", bAutoPortal.ToString().ToLowerInvariant());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmTeleportal")
            {
                reader.Read();
                teleportLocation.ReadFromXMLFile(reader);
                strEntryDialogText = reader.ReadElementContentAsString();
                strResponse1 = reader.ReadElementContentAsString();
                strResponse2 = reader.ReadElementContentAsString();
                bHiddenUntilUsed = reader.ReadElementContentAsBoolean();
                bAutoPortal = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
