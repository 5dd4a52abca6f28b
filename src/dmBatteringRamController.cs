/*
 * Runs a battering ram as a monster that advances east on its own action points. It carries up to
 * four crew creatures at its diagonal corners, and once it reaches ramDestination it strikes a
 * castle door again and again. AssignRamsmens binds the crew to this controller. Update then drops
 * dead crew and spends AP as a countdown. When the countdown runs out, it either rams the door or
 * steps one tile east after ClearFrontOfRam tosses bystanders aside. The live crew count sets both
 * the walking pace and the ram force. Crew and door are saved by actor ID and relinked in
 * PostLoadCleanup.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace DungeonMans
{
    #region battering ram controller
    // this is the enemy on the other end of the ram. It uses the actor auto-attack
    // system to move it. Similar to if you were swinging a club at an enemy, except
    // there isn't an enemy, so it doesn't need to make an attack roll. It just moves
    // forward.
    public class dmBatteringRamController : dmMonster
    {
        /// <summary>
        /// Countdown in rounds until the next strike or step. Each 100 AP spent in Update takes one
        /// round off it. It is reset to 2 after a strike, or to 7 minus the live crew count after a
        /// step.
        /// </summary>
        int iRoundsUntilNextMove;

        /// <summary>
        /// The slot index decides where Update places each crew member after a step, relative to
        /// the controller: 0 at (+1,-1), 1 at (+1,+1), 2 at (-1,+1) and 3 at (-1,-1).
        /// </summary>
        dmCreature[] ramsmens; // NE SE SW NW
        /// <summary>
        /// Filled only by ReadFromSaveGame, with -1 for an empty slot, and used by PostLoadCleanup
        /// to rebuild ramsmens.
        /// </summary>
        int[] iRamsmensIDs; // for loading and saving

        /// <summary>
        /// Recounted by AssignRamsmens and at the start of every Update. Both ramming and stepping
        /// need it above zero, so with no live crew the ram stands still.
        /// </summary>
        int iMensAlive;


        public LocValue ramDestination; // set by the ram itself when created, or loaded
        public dmCastleDoor mainDoorTarget;
        /// <summary>
        /// Door ID read from a save; 0 means no door was targeted.
        /// </summary>
        int iMainDoorTargetID;


        public dmBatteringRamController()
            : base()
        {
            // The ram is moved only by its own Update, so it must not trade places with the hero
            // or be thrown by toss effects.
            bDontSwapWithHero = true;
            bCanNeverBeTossed = true;
        }

        /// <summary>
        /// Each non-null argument fills its slot and is counted, and the array is created only on
        /// the first call. Every occupied slot is then anchored to this controller and barred from
        /// moving on its own, being tossed or swapping with the hero. That is what lets Update
        /// carry the crew in formation and lets ClearFrontOfRam skip them.
        /// </summary>
        public void AssignRamsmens(dmCreature NE, dmCreature SE, dmCreature SW, dmCreature NW)
        {
            iMensAlive = 0;
            if (ramsmens == null)
            {
                ramsmens = new dmCreature[4];
            }
            if (NE != null)
            {
                ramsmens[0] = NE;
                iMensAlive++;
            }
            if (SE != null)
            {
                ramsmens[1] = SE;
                iMensAlive++;
            }
            if (SW != null)
            {
                ramsmens[2] = SW;
                iMensAlive++;
            }
            if (NW != null)
            {
                ramsmens[3] = NW;
                iMensAlive++;
            }

            for (int i = 0; i < 4; i++)
            {
                if (ramsmens[i] != null)
                {
                    ramsmens[i].anchorActor = this;
                    ramsmens[i].bNeverMoveUnlessToldToBySomeoneElse = true;
                    ramsmens[i].bCanNeverBeTossed = true;
                    ramsmens[i].bDontSwapWithHero = true;
                    // i'll keep them in their positions to the SE, SW, and NW of this ram object
                }
            }
        }

        public override void Update(dmGame theGame)
        {
            // if no ramsmens are set, we leave
            if (ramsmens == null)
            {
                // With no crew array the ram is inactive and skips its turn entirely.
                bActivated = false;
                return;
            }

            bActivated = true;

            // clear out any of the operators which have died or have been removed
            iMensAlive = 0;
            // Dead or removed crew are dropped so they are neither moved nor counted toward ram
            // force or pace.
            for (int i = 0; i < 4; i++)
            {
                if (ramsmens[i] != null)
                {
                    if ((ramsmens[i].bRemove == true) || (ramsmens[i].bDead == true))
                    {
                        ramsmens[i] = null;
                    }
                    else
                    {
                        iMensAlive++;
                    }
                }
            }

            // A removed door is cleared so the ramming branch below can never strike it.
            if ((mainDoorTarget == null) || (mainDoorTarget.bRemove == true))
            {
                mainDoorTarget = null;
            }

            // When the world is paused, waiting, delayed or the controller has no AP, it falls
            // back to the normal actor update and does nothing ram-specific this tick.
            if ((theGame.bUpdateWorldThisTick == false) ||
                (theGame.bWaitingForPlayerToPressEnterOrSpace == true) ||
                (theGame.bDelayingUpdate == true) ||
                (iCurrentAP == 0))
            {
                UpdateActorUpdate(theGame);
                return;
            }
            else
            {
                int iMovementEastward = 0;
                // Each pass spends 100 AP for one round of the countdown. For example, 150 AP runs
                // twice, leaving -50 AP and the countdown two lower.
                while (iCurrentAP > 0)
                {
                    iRoundsUntilNextMove = iRoundsUntilNextMove - 1;
                    iCurrentAP = iCurrentAP - 100;
                }

                if (iRoundsUntilNextMove <= 0)
                {
                    // Ramming needs the ram on its destination tile, a door still present and at
                    // least one crew member; otherwise it tries to step.
                    if ((Location == ramDestination) &&
                        (mainDoorTarget != null) &&(iMensAlive > 0))
                    {
                        // time to start a-ramming
                        mainDoorTarget.BeRammed(iMensAlive * 10, this);
                        // The strike force above is live crew times ten, so three men strike for
                        // 30. The shake is visual, and the next strike comes two rounds later.
                        fActorShake = .5f;
                        iRoundsUntilNextMove = 2;
                    }
                    else if (iMensAlive > 0)
                    {
                        // Only one tile per step. The area cleared is centred two tiles east of
                        // the controller, which includes the tile it is about to enter.
                        iMovementEastward = iMovementEastward + 1;
                        // check for actors in the way
                        ClearFrontOfRam(new LocValue(Location.X + iMovementEastward + 1, Location.Y));
                        // Fewer crew means a slower advance: four men wait 3 rounds per tile,
                        // while one man waits 6.
                        iRoundsUntilNextMove = 7-iMensAlive;
                    }
                    // The wait is charged as negative AP, so 3 rounds become -300, and iCurrentAP
                    // must climb back above zero before the countdown loop runs again.
                    iCurrentAP = iRoundsUntilNextMove * -100;
                }

                // don't update actor as we're doing that ourselves
                if (iMovementEastward != 0)
                {
                    // The controller moves first. The crew positions below are computed from
                    // Location read after that move, keeping the four diagonal slots around the
                    // new tile.
                    theGame.MoveActorToTile(this, (Location.X + iMovementEastward), Location.Y);
                    if (ramsmens != null)
                    {
                        if (ramsmens[0] != null)
                        {
                            theGame.MoveActorToTile(ramsmens[0], Location.X + 1, Location.Y - 1);
                        }
                        if (ramsmens[1] != null)
                        {
                            theGame.MoveActorToTile(ramsmens[1], Location.X + 1, Location.Y + 1);
                        }
                        if (ramsmens[2] != null)
                        {
                            theGame.MoveActorToTile(ramsmens[2], Location.X - 1, Location.Y + 1);
                        }
                        if (ramsmens[3] != null)
                        {
                            theGame.MoveActorToTile(ramsmens[3], Location.X - 1, Location.Y - 1);
                        }
                    }
                }
            }
        }

        public void ClearFrontOfRam(LocValue frontOfRam)
        {
            dmGame theGame = dmUtilities.theGame;

            dmDungeonLevel theDungeon = (dmDungeonLevel)theGame.theCurrentLevel;
            List<dmActor> actorsFlung = new List<dmActor>();
            // Offsets -3 to 1 around frontOfRam, which Update places two tiles east, run from one
            // column behind the controller to three columns ahead, three rows tall. That span
            // covers the crew's tiles and the path ahead.
            for (int x = -3; x <= 1; ++x)
            {
                for (int y = -1; y <= 1; ++y)
                {
                    LocValue trueLoc = frontOfRam;
                    trueLoc.X += x;
                    trueLoc.Y += y;
                    WorldTile theTile = theDungeon.GetTile(trueLoc);
                    // Walls and missing tiles are skipped. Of the actors found, this controller's
                    // own anchored crew, the controller itself and castle doors are left in place.
                    if ((theTile != null) && (theTile.IsWall() == false))
                    {
                        foreach (dmActor actor in theTile.ContainedObjects())
                        {
                            if ((actor is dmCreature) && (((dmCreature)actor).anchorActor == this)) continue;
                            if ((actor != this) && (!(actor is dmCastleDoor)))
                            {
                                // Actors are gathered from the whole area before any of them is
                                // tossed.
                                actorsFlung.Add(actor);
                            }
                        }
                    }
                }
            }

            foreach (dmActor fling in actorsFlung)
            {
                // hit back with 3d4+5 damage
                WorldTile tileToBeThrownTo = dmUtilities.FindJumpOrTossDestination(theDungeon, theDungeon.GetTile(fling.Location),Location, 3, "1d3-2x3d4+5");
                dmEmitter impactFX = null;
                // Only the hero gets the shaking impact effect; every other actor gets the variant
                // named for no shake.
                if (fling is dmHero)
                {
                    impactFX = theGame.SpawnEmitterFromArchetype("blunt_impact_emitter");
                }
                else
                {
                    impactFX = theGame.SpawnEmitterFromArchetype("blunt_impact_emitter_noshake");
                }
                impactFX.Location = fling.Location;

                dmUtilities.CreatureSpecialMovement(fling, tileToBeThrownTo, 7.5f, theGame, SpecialMovementType.Jump, true);

                // Each tossed actor adds its own log line with a random crew remark.
                string bark = dmUtilities.RollOnTable("ramsmans_move_actor_bark");
                theGame.AddStringToLog("ǟ Ԁ ߫ к ʓ ^3'" + bark + "'^7");
            }
        }

        #region saving and loading
        public override void WriteToSaveGame(XmlWriter writer)
        {
            // The order of what is written here (mdt, then r0 to r3, then the destination) must
            // match the order ReadFromSaveGame reads it back.
            writer.WriteStartElement("dmBatteringRamController");

            if (mainDoorTarget != null)
            {
                writer.WriteElementString("mdt", mainDoorTarget.m_id.ToString());
            }
            else
            {
                // 0 marks no door, and PostLoadCleanup skips relinking on 0.
                writer.WriteElementString("mdt", "0");
            }

            for (int i = 0; i < 4; i++)
            {
                // Empty crew slots, or a missing array, are written as -1.
                string strRamsman = ramsmens != null && ramsmens[i] != null ? ramsmens[i].m_id.ToString() : "-1";
                writer.WriteElementString("r" + i, strRamsman);
            }

            ramDestination.WriteToXMLFile(ref writer);

            writer.WriteEndElement();
            // Base class data is written after this element closes, and ReadFromSaveGame reads it
            // back in that same position.
            base.WriteToSaveGame(writer);
        }

        public override void  ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
 	        // The controller's own element is read only if the reader is sitting on it; the first
 	        // Read steps into its children.
 	        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "dmBatteringRamController"))
             {
                 reader.Read();
                 iMainDoorTargetID = reader.ReadElementContentAsInt();
                 iRamsmensIDs = new[] {-1, -1, -1, -1};
                 // read the ramsmens IDs
                 for (int i = 0; i < 4; i++)
                 {
                     iRamsmensIDs[i] = reader.ReadElementContentAsInt();
                 }

                 ramDestination.ReadFromXMLFile(reader);

                 reader.ReadEndElement();
             }

            base.ReadFromSaveGame(reader, theGame);
        }
        #endregion saving and loading stuff

        public override void PostLoadCleanup(dmGame theGame)
        {
            if (iRamsmensIDs != null)
            {
                // Saved IDs are resolved back to actors and passed through AssignRamsmens, which
                // re-anchors them and recounts the crew.
                AssignRamsmens((dmCreature)dmUtilities.GetGameActorByID(iRamsmensIDs[0]), (dmCreature)dmUtilities.GetGameActorByID(iRamsmensIDs[1]), (dmCreature)dmUtilities.GetGameActorByID(iRamsmensIDs[2]), (dmCreature)dmUtilities.GetGameActorByID(iRamsmensIDs[3]));
                base.PostLoadCleanup(theGame);
            }

            // A stored ID of 0 leaves mainDoorTarget null, so the ram can advance but never
            // strike.
            if (iMainDoorTargetID != 0)
            {
                mainDoorTarget = (dmCastleDoor)dmUtilities.GetGameActorByID(iMainDoorTargetID);
            }
        }
    }
    #endregion dmBatteringRamController
}
