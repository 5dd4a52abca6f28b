/*
 * Drives non-hostile town NPCs. On each world tick, a townsperson that hasn't taken its ambient
 * turn counts down to its next move, then picks a goal or step by wanderMode: a waypoint loop, a
 * random step inside its room, or staying near an anchor. A quest marker particle above it follows
 * the state of its assigned quest. Pathing blocks walls, clipped tiles and most blocking objects
 * but allows the goal object and monsters, and lets it pass other townsfolk at extra cost. When
 * the hero moves into it, it opens quest accept or turn-in dialogs or swaps places; wander mode,
 * quest and waypoints are saved and read back in a fixed order.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;


namespace DungeonMans
{
    public class dmTownsmans : dmCreature
    {
        /// <summary>
        /// Fixed capacity of 255 slots, all invalidated in the constructor; only the first
        /// numWaypoints are used, saved and loaded.
        /// </summary>
        public LocValue[] waypointList;                 // A bunch of pointless (ha ha) points (sorry)
        /// <summary>
        /// After an update this usually points one past the current goal, and it wraps to 0 once it
        /// reaches numWaypoints.
        /// </summary>
        public int activeWaypointIdx;                   // Where are we?
        public int numWaypoints;                        // how many points to find out
        /// <summary>
        /// Consecutive updates with bCantFindPath set; more than 5 makes the NPC give up on its
        /// current waypoint.
        /// </summary>
        public int iFramesWithBlockedPath;              // Count for how many frames we've been "stuck"
        public NPCWanderMode wanderMode;                // How to wander?
        public int iTicksToMove;                        // Move every so many ticks

        /// <summary>
        /// Movement happens when this reaches 0, and it is then reloaded from iTicksToMove.
        /// </summary>
        protected int iMoveTickCountdown;               // When to move

        public bool bCanGiveQuest;                      // Is it a quest giver?
        /// <summary>
        /// Stops a second marker from being spawned; set on spawn and cleared by
        /// ClearQuestGiverParticle.
        /// </summary>
        public bool bQuestParticleActive;               // Have we spawned a particle picture?
        public string questToGive;                      // What quest do we give? (string because quest doesn't exist at design time)
        /// <summary>
        /// Copied from the quest's giverState on every update while questToGive is set.
        /// </summary>
        public QuestGiverState questGiverStatus;        // What's our status?
        public dmParticleEffect questParticle;          // What's the exclamation point doing?

        public dmTownsmans()
        {
            waypointList = new LocValue[255];
            for (int i = 0; i < 255; i++)
            {
                waypointList[i].Invalidate();
            }
            numWaypoints = 0;
            goalLocation.Invalidate();
            questToGive = null;
            bCanGiveQuest = true;
            bQuestParticleActive = false;
            bCanTakeDamage = false;     // Townspeople can't be attacked.
            iTicksToMove = 1;
            iMoveTickCountdown = 0;
        }

        /// <summary>
        /// Only chooses goalLocation from the waypoint list; the NPC's actual move happens
        /// elsewhere.
        /// </summary>
        public void UpdateWaypointMovement(dmGame theGame)
        {
            // Did we have an issue last turn?

            if (!bCantFindPath)
            {
                iFramesWithBlockedPath = 0;
            }
            else
            {
                iFramesWithBlockedPath++;
                // On the 6th blocked update in a row it moves on to the following waypoint and
                // resets the count.
                if (iFramesWithBlockedPath > 5)
                {
                    // To the next waypoint we go!
                    activeWaypointIdx++;
                    if (activeWaypointIdx > numWaypoints)
                    {
                        activeWaypointIdx = 0;
                    }
                    goalLocation = waypointList[activeWaypointIdx];
                    iFramesWithBlockedPath = 0;
                }
            }

            // Skips invalid goals by assigning first and then advancing, so the index ends one
            // past the chosen waypoint.
            while ((goalLocation.IsValid() == false) && (activeWaypointIdx < numWaypoints))
            {
                goalLocation = waypointList[activeWaypointIdx];
                activeWaypointIdx++;
            }
            // If the NPC already stands on its goal, it advances again; this repeats while several
            // waypoints share its tile.
            while (Location == goalLocation && activeWaypointIdx < numWaypoints)
            {
                activeWaypointIdx++;
                goalLocation = waypointList[activeWaypointIdx];
            }
            // If we've hit the last waypoint, start over.
            if (activeWaypointIdx >= numWaypoints)
            {
                activeWaypointIdx = 0;
            }
        }

        public void UpdateRandomMovement(dmGame theGame)
        {
            // Steps one tile in a random one of 8 compass directions; if the NPC has an assigned
            // room (not -1) and that tile belongs to another room, it stays where it is.
            LocValue moveNDir = (LocValue)dmUtilities.GetVectorFromCompassDirection((CompassDirection)(dmUtilities.RandomInt() % 8));
            moveNDir = moveNDir + this.Location;
            // If the room we're going to is a different room, go back.
            if (assignedRoom != -1 && theGame.theCurrentLevel.GetTile(moveNDir).iOwningRoom != assignedRoom)
            {
                moveNDir = this.Location;
            }
            // Clearing goalLocation and goalObject leaves desiredLocation as the only target for
            // this move.
            desiredLocation = moveNDir;
            goalLocation.Invalidate();
            goalObject = null;
        }
        public override void  SetAnchorLocation(LocValue newAnchor, int  iLeash)
        {
            base.SetAnchorLocation(newAnchor, iLeash);
            // Setting an anchor also switches wanderMode, so whichever overload was called last
            // decides how the NPC wanders.
            wanderMode = NPCWanderMode.NWM_STAY_NEAR_ANCHOR;
        }
        public override void  SetAnchorLocation(dmActor newAnchor, int  iLeash)
        {
            base.SetAnchorLocation(newAnchor, iLeash);
            wanderMode = NPCWanderMode.NWM_STAY_NEAR_ANCHOR;
        }
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped)
            {
                return false;
            }
            if (tile.IsWall())
            {
                return false;
            }
            foreach (dmObject testObj in tile.ContainedObjects())
            {
                if (testObj.bBlockTileEntry)
                {
                    if (testObj is dmTownsmans)
                    {
                        // Another townsperson doesn't block the tile; the cost is set (not added)
                        // to 10, so paths bend around crowds and several townsfolk on one tile
                        // still cost 10.
                        fExtraCost = 10.0f;
                    }
                    else if (testObj != goalObject)
                    {
                        if (!(testObj is dmMonster))
                        {
                            // Goal objects are an exception.  If we're trying to shove
                            // something out of the way, that's OK.  Also, we'll allow
                            // monsters to move around.
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        public override void Update(dmGame theGame)
        {
            // Nothing happens on ticks when the world isn't updated, not even quest marker upkeep.
            if (!theGame.bUpdateWorldThisTick)
            {
                return;
            }
            if (!bProcessedAmbientUpdateThisGameRound)
            {
                // Move around, look for trouble, don't make eye contact
                if (iMoveTickCountdown <= 0)
                {
                    // With iTicksToMove 2: an update at 0 moves and reloads 2, the next two
                    // updates count down to 0, and the fourth moves again, so the NPC moves once
                    // every iTicksToMove + 1 ambient updates. NWM_HOLD_STILL has no case and never
                    // moves here.
                    iMoveTickCountdown = iTicksToMove;
                    switch(wanderMode)
                    {
                        case NPCWanderMode.NWM_WAYPOINTS:
                            UpdateWaypointMovement(theGame);
                            break;
                        case NPCWanderMode.NWM_RANDOM:
                            UpdateRandomMovement(theGame);
                            break;
                        case NPCWanderMode.NWM_STAY_NEAR_ANCHOR:
                            UpdateStayNearAnchor(theGame);
                            break;
                    }
                }
                else
                {
                    iMoveTickCountdown--;
                }
            }
            // Runs on every world tick, even when the ambient movement turn was already taken.
            UpdateQuestGiverStatus(theGame);

            base.Update(theGame);
        }

        public void SpawnQuestGiverParticle(dmGame theGame)
        {
            // Make the proper particle for our state:
            if (bQuestParticleActive)
            {
                return;
            }
            bQuestParticleActive = true;
            string spriteNameToUse = null;
            // The sprite depends on questGiverStatus, so that must be set first; any state other
            // than these three throws.
            switch(questGiverStatus)
            {
                case QuestGiverState.QGS_ReadyToGiveQuest:
                    spriteNameToUse = "quest_available";
                    break;
                case QuestGiverState.QGS_WantToAcceptTurnInButNotComplete:
                    spriteNameToUse = "quest_notready";
                    break;
                case QuestGiverState.QGS_QuestComplete:
                    spriteNameToUse = "quest_ready";
                    break;
                default:
                    throw new System.SystemException("Unknown QuestGiver state");
            }

            // The particle has no end condition and bobs around an anchor point at offset (0.5,
            // -0.5) from this NPC; only ClearQuestGiverParticle removes it.
            questParticle = theGame.SpawnParticle(theGame.theRenderer.GetSpriteByName(spriteNameToUse), (Vector2)this.Location, 0.0f, -1, false,
                0.0f, ParticleEndCondition.PEC_NoEnd);
            questParticle.SetMoveStyle(ParticleMoveStyle.PMS_BobAroundPoint);
            questParticle.SetAnchorActor(this, new Vector2(0.5f, -0.5f));
            questParticle.SetSineInformation(4, 0.25f);
        }

        public void ClearQuestGiverParticle(dmGame theGame)
        {
            if (!bQuestParticleActive)
            {
                return;
            }

            dmParticleEffect matchedParticle = null;
            // Only the particle equal to questParticle is removed, from the game and then from
            // anchoredEffects; if none matches, only the flag is cleared.
            foreach (dmParticleEffect effectIter in this.anchoredEffects)
            {
                if (effectIter == questParticle)
                {
                    // Remove it from the game
                    effectIter.RemoveMeFromGame(theGame);
                    matchedParticle = effectIter;
                    break;
                }
            }

            if (matchedParticle != null)
            {
                // Remove it from our list of anchored effects
                anchoredEffects.Remove(matchedParticle);
            }
            bQuestParticleActive = false;
        }
        /// <summary>
        /// A change of state removes the old marker so the spawn below can pick the sprite for the
        /// new state; with no quest, the marker is cleared.
        /// </summary>
        public virtual void UpdateQuestGiverStatus(dmGame theGame)
        {
            // Are we valid?
            if (questToGive != null)
            {
                // Get the actual quest and check:
                dmQuest quest = dmGazetteer.GetQuest(questToGive);
                QuestGiverState oldState = this.questGiverStatus;
                this.questGiverStatus = quest.giverState;

                // Local cross-check in case of error:
                if (oldState != questGiverStatus)
                {
                    // At this point, we should change particles.  FOR NOTE: Ideally, we would
                    // compare to prior values to determine if we need new base-level
                    // particles.
                    ClearQuestGiverParticle(theGame);
                }
                if (!bQuestParticleActive)
                {
                    SpawnQuestGiverParticle(theGame);
                }
            }
            else
            {
                ClearQuestGiverParticle(theGame);
            }
        }
        /// <summary>
        /// Only wander mode, the quest-giver flag and the tick interval come from the archetype;
        /// waypoints and the quest are set for each instance.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmTownsmans arc = (dmTownsmans)_arc;

            wanderMode = arc.wanderMode;
            bCanGiveQuest = arc.bCanGiveQuest;
            iTicksToMove = arc.iTicksToMove;
            base.InitFromArchetype(_arc);
        }
        public override void WriteToSaveGame(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("dmTownsmans");
            // A null questToGive is written as an empty element, and ReadFromSaveGame turns the
            // empty string back into null.
            writer.WriteElementString("questToGive", questToGive);
            writer.WriteElementString("wanderMode", ((int)wanderMode).ToString());
            writer.WriteElementString("numWaypoints", numWaypoints.ToString());
            // Only the used waypoints are written, each under its own indexed element name.
            for (int idx = 0; idx < numWaypoints; idx++)
            {
                waypointList[idx].WriteToXMLFile(ref writer, "waypoint_" + idx.ToString());
            }
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element &&
                     reader.Name == "dmTownsmans")
            {
                // Fields are read by position, so this order must match WriteToSaveGame exactly.
                reader.Read();
                questToGive = reader.ReadElementContentAsString();
                if (questToGive == "")
                {
                    questToGive = null;
                }
                wanderMode = (NPCWanderMode)reader.ReadElementContentAsInt();
                numWaypoints = reader.ReadElementContentAsInt();
                for (int idx = 0; idx < numWaypoints; idx++)
                {
                    waypointList[idx].ReadFromXMLFile(reader);
                }
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // What is it?  If it's the hero, and we're a quest giver, what quest do we give?
            if (encroacher.GetType() == typeof(dmHero) && questToGive != null)
            {
                // The exact type check means a subclass of dmHero triggers none of this. A quest
                // giver whose quest is neither ready nor complete opens no dialog and does not
                // swap.
                if (questGiverStatus == QuestGiverState.QGS_ReadyToGiveQuest)
                {
                    theGame.EnableQuestAcceptDialog(this, questToGive);
                }
                else if (questGiverStatus == QuestGiverState.QGS_QuestComplete)
                {
                    theGame.EnableQuestTurninDialog(this, questToGive);
               }
            }
            else if (encroacher.GetType() == typeof(dmHero) && !bDontSwapWithHero)
            {
                // With no quest, the hero and the NPC trade places unless bDontSwapWithHero is
                // set.
                theGame.ForceSwapActors(encroacher, this);
            }

            return base.EncroachedBy(encroacher, theGame);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "wandertype":
                        // Compared case-sensitively because val isn't lowercased; unknown values
                        // leave wanderMode unchanged.
                        switch (val)
                        {
                            case "random":
                                wanderMode = NPCWanderMode.NWM_RANDOM;
                                break;
                            case "holdstill":
                            case "still":
                                wanderMode = NPCWanderMode.NWM_HOLD_STILL;
                                break;

                        }
                        break;
                    case "bcangivequest":
                        bCanGiveQuest = dmUtilities.ParseBoolean(val.ToLowerInvariant());
                        break;
                    case "tickstomove":
                        // Int32.Parse throws FormatException on non-numeric text.
                        iTicksToMove = Int32.Parse(val);
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
        public void AddWaypoint(LocValue newPoint)
        {
            // There is no bounds check, so a 256th call writes past the 255-slot array and throws
            // IndexOutOfRangeException.
            this.waypointList[this.numWaypoints] = newPoint;
            this.numWaypoints++;
        }
        public override bool CanOpenDoor(dmDoor door)
        {
            // Townsfolk may open any door.
            return true;
        }
        public override void OpenDoor(dmDoor door, dmGame theGame)
        {
            theGame.AddStringToLog(this.Name + "");
        }

    }
}
