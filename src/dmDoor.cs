/*
 * A door actor whose open flag drives tile blocking, line-of-sight blocking and the sprite frame
 * through ApplyDoorState. ApplyDoorState runs after every change, including archetype init and
 * post-load. Opening goes through TryOpenDoor, reached by bumping or using the door. TryOpenDoor
 * checks the lock and permission, clears the lock and alerts the linked actors; a linked door that
 * is alerted opens and passes the alert on. Closing is refused while another creature stands in
 * the doorway. A door marked for crushing checks each update for the particle carrying the crusher
 * and breaks when that particle reaches it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// A door: blocks movement and line of sight while closed; a creature that may open doors opens
    /// it by bumping into it. Locked doors need CanUnlockDoor. Opening alerts the listed actors
    /// (linked doors open along). The open frame sits 64 px right of the closed one on the sheet.
    /// </summary>
    public class dmDoor : dmUsableActor
    {
        public bool bOpen;
        public bool bLocked;
        public bool bCantBeCrushed;
        /// <summary>
        /// Saved as actor ids and turned back into references in PostLoadCleanup.
        /// </summary>
        public List<dmActor> actorsToAlertWhenIAmOpened;

        /// <summary>
        /// Records which frame the sprite shows, so the 64 px shift is applied once per state
        /// change rather than on every call.
        /// </summary>
        bool bSpriteShowsOpen;
        /// <summary>
        /// bSawCrusherFlight records that the crusher's particle has been seen, so the mark can
        /// lapse once that particle is gone.
        /// </summary>
        bool bMarkedForCrushing, bSawCrusherFlight;
        dmCreature crushingCreature;
        /// <summary>
        /// Filled by ReadFromSaveGame and cleared in PostLoadCleanup after the ids are resolved.
        /// </summary>
        List<int> iAlertActorIDs;

        public dmDoor()
        {
            actorsToAlertWhenIAmOpened = new List<dmActor>();
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            bLocked = ((dmDoor)_arc).bLocked;
            bCantBeCrushed = ((dmDoor)_arc).bCantBeCrushed;
            base.InitFromArchetype(_arc);
            // Brings the blocking flags in line with bOpen straight after the copy.
            ApplyDoorState();
        }

        // Def keys: "locked" (sealed until something unlocks it) and "cantbecrushed".
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                if (key.ToLowerInvariant() == "locked") bLocked = dmUtilities.ParseBoolean(val);
                if (key.ToLowerInvariant() == "cantbecrushed") bCantBeCrushed = dmUtilities.ParseBoolean(val);
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmDoor");
            writer.WriteElementString("open", bOpen.ToString().ToLowerInvariant());
            writer.WriteElementString("locked", bLocked.ToString().ToLowerInvariant());
            writer.WriteElementString("cantbecrushed", bCantBeCrushed.ToString().ToLowerInvariant());
            // The count is written first so the reader knows how many alert elements follow.
            writer.WriteElementString("numalert", actorsToAlertWhenIAmOpened.Count.ToString());
            foreach (dmActor actor in actorsToAlertWhenIAmOpened)
            {
                writer.WriteElementString("alert", actor.m_id.ToString());
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmDoor")
            {
                reader.Read();
                // Must read in exactly the order WriteToSaveGame writes: open, locked,
                // cantbecrushed, the count, then each alert id.
                bOpen = reader.ReadElementContentAsBoolean();
                bLocked = reader.ReadElementContentAsBoolean();
                bCantBeCrushed = reader.ReadElementContentAsBoolean();
                iAlertActorIDs = new List<int>();
                int iNumAlert = reader.ReadElementContentAsInt();
                for (int i = 0; i < iNumAlert; i++)
                {
                    iAlertActorIDs.Add(reader.ReadElementContentAsInt());
                }
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
            // Requests PostLoadCleanup so the stored ids can be turned back into actors.
            bNeedPostLoadCleanup = true;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            if (iAlertActorIDs != null)
            {
                foreach (int id in iAlertActorIDs)
                {
                    // Ids with no matching actor are skipped.
                    dmActor found = dmUtilities.GetGameActorByID(id);
                    if (found != null)
                        actorsToAlertWhenIAmOpened.Add(found);
                }
                iAlertActorIDs = null;
            }
            // Syncs blocking and the sprite frame with the loaded bOpen.
            ApplyDoorState();
        }

        // Blocking flags and sprite frame follow bOpen.
        void ApplyDoorState()
        {
            bBlockTileEntry = !bOpen;
            bBlockLOS = !bOpen;
            if (bSpriteShowsOpen != bOpen)
            {
                // Opening from the closed frame adds 64 to xLoc, and closing subtracts it again.
                sprite.xLoc += bOpen ? 64 : -64;
                bSpriteShowsOpen = bOpen;
            }
        }

        public void SetOpenDoor()
        {
            bOpen = true;
            ApplyDoorState();
        }

        public virtual bool TryOpenDoor(dmCreature opener)
        {
            dmGame theGame = dmUtilities.theGame;
            // An already open door counts as success, so a bumping creature simply walks through.
            if (bOpen)
                return true;
            // A locked door can never be opened with no opener, because only an opener can pass
            // CanUnlockDoor.
            if (bLocked && (opener == null || !opener.CanUnlockDoor(this, theGame)))
                return false;
            if (opener != null && !opener.CanOpenDoor(this))
                return false;

            // Any successful open clears the lock for good, until a creature closes the door
            // again.
            bLocked = false;
            SetOpenDoor();
            if (opener != null)
                opener.OpenDoor(this, theGame);
            AlertActors(opener);
            return true;
        }

        void AlertActors(dmActor opener)
        {
            // Iterates a copy so the alert list can change while actors are being notified.
            foreach (dmActor actor in new List<dmActor>(actorsToAlertWhenIAmOpened))
            {
                if (!actor.bRemove)
                    actor.AlertDoorOpen(this, opener);
            }
        }

        // Linked doors open together.
        public override void AlertDoorOpen(dmDoor door, dmActor pOpener)
        {
            // Each door opens itself before alerting onward, so a cycle of linked doors stops at a
            // door that is already open; locked linked doors stay shut.
            if (!bOpen && !bLocked)
            {
                SetOpenDoor();
                AlertActors(pOpener);
            }
            base.AlertDoorOpen(door, pOpener);
        }

        /// <summary>Shuts the door unless something stands in the doorway. A creature that shuts it
        /// bars it behind itself (locked until someone unlocks it).</summary>
        public virtual void TryCloseDoor(dmCreature closer)
        {
            wgWorldData level = dmUtilities.theGame.theCurrentLevel;
            WorldTile myTile = (level != null) ? level.GetTile(Location) : null;
            if (myTile != null)
            {
                foreach (dmObject obj in myTile.ContainedObjects())
                {
                    // Any other live creature on the tile keeps the door open; objects that are
                    // not creatures do not.
                    if (obj != this && !obj.bRemove && obj is dmCreature)
                        return;
                }
            }
            bOpen = false;
            ApplyDoorState();
            // Closing with no closer leaves the lock unchanged.
            if (closer != null)
                bLocked = true;
        }

        // Bumping a closed door opens it (if the creature may) and lets the creature step in.
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (bOpen)
                return true;
            // Non-creatures are always stopped by a closed door.
            return (encroacher is dmCreature) && TryOpenDoor((dmCreature)encroacher);
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            if (!base.UsedByActor(user, theGame))
                return false;
            return (user is dmCreature) && TryOpenDoor((dmCreature)user);
        }

        /// <summary>The door breaks when the thrown creature's flight reaches its tile.</summary>
        public void MarkForCrushing(dmCreature crusher)
        {
            if (bCantBeCrushed)
                return;
            bMarkedForCrushing = true;
            crushingCreature = crusher;
        }

        public void CrushDoor()
        {
            // Returns if the door is already removed, so a second crush does nothing.
            if (bRemove)
                return;
            dmGame theGame = dmUtilities.theGame;
            theGame.AddStringToLog(Name + " is smashed to splinters!");
            dmAudio.PlayFX("generic_break");
            bOpen = true;
            ApplyDoorState();
            AlertActors(null);
            RemoveMeFromGame(theGame);
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);
            if (!bMarkedForCrushing)
                return;
            bool bInFlight = false;
            foreach (dmActor actor in theGame.allActors)
            {
                dmParticleEffect flight = actor as dmParticleEffect;
                if (flight == null || flight.bRemove || flight.consumedActor != crushingCreature)
                    continue;
                bInFlight = bSawCrusherFlight = true;
                // Crushes once the carrying particle's draw position is under 1 unit from the
                // door's location.
                if ((flight.drawLoc - (Vector2)Location).LengthSquared() < 1.0f)
                {
                    CrushDoor();
                    bInFlight = false;
                    break;
                }
            }
            // the mark lapses once the flight that carried the crusher is over
            if (!bInFlight && (bSawCrusherFlight || crushingCreature == null || crushingCreature.bRemove))
                bMarkedForCrushing = bSawCrusherFlight = false;
        }

        /// <summary>n_s: the door sits in a wall running north-south; e_w: in one running east-west.</summary>
        public DoorOrientation GetDoorOrientation(wgWorldData area)
        {
            WorldTile myTile = area.GetTile(Location);
            if (myTile == null)
                return DoorOrientation.we_just_dont_know;
            WorldTile n = area.GetTileNeighbor(myTile, CompassDirection.CD_N), s = area.GetTileNeighbor(myTile, CompassDirection.CD_S);
            WorldTile e = area.GetTileNeighbor(myTile, CompassDirection.CD_E), w = area.GetTileNeighbor(myTile, CompassDirection.CD_W);
            // North-south is tested first, so a door with walls on all four sides reports n_s.
            if (n != null && s != null && n.IsWall() && s.IsWall())
                return DoorOrientation.n_s;
            if (e != null && w != null && e.IsWall() && w.IsWall())
                return DoorOrientation.e_w;
            return DoorOrientation.we_just_dont_know;
        }
    }
}
