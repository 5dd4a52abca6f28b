/*
 * A usable world object that rolls loot from a treasure table and hands it out when it is opened
 * or broken. Both a successful use and lethal damage run GenerateContents and then OpenMe. OpenMe
 * gives items to the opener or tosses them onto nearby tiles, and then calls Exhaust to mark the
 * container spent, change its sprite and set tile blocking. Crushing happens in two steps: a flag
 * is set first, and Update later looks for a particle effect at this location. Saves keep the
 * table, the exhausted state and the bookstand id, and PostLoadCleanup restores the look from
 * them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmContainer : dmUsableActor
    {
        //InitProperties
        public bool bExhausted;
        public string treasureTable;
        /// <summary>
        /// Passed to the master-table generator. None of the methods shown assign it.
        /// </summary>
        public int iTreasureRank;
        /// <summary>
        /// Items rolled by GenerateContents and waiting to be handed out. OpenMe removes the
        /// picked-up items and Exhaust clears whatever remains.
        /// </summary>
        List<dmItem> Contents;
        /// <summary>
        /// Number of rolls per GenerateContents. A roll that returns null adds nothing, so Contents
        /// can hold fewer items than this.
        /// </summary>
        public int numItems = 1;
        public Boolean bBlockWhenOpen;
        public string strEmitterOnOpen;
        public string strExhaustAnim;
        public string strSfxBreak;
        /// <summary>
        /// One-based index into the hero's academyBookstandsLooted; 0 means the container is not a
        /// bookstand.
        /// </summary>
        public int iBookstandID;
        public Boolean bSpawnContentsOnLocation;
        /// <summary>
        /// Set by MarkForMovementBasedCrushing and cleared by Update once a particle effect is
        /// found at this location.
        /// </summary>
        public Boolean bMarkedForCrushing;


        public dmContainer()
            : base()
        {
            Contents = new List<dmItem>();
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // The base copies first. numItems, iTreasureRank and iBookstandID are not taken from
            // the archetype.
            base.InitFromArchetype(_arc);

            dmContainer container = _arc as dmContainer;

            bExhausted = container.bExhausted;
            treasureTable = container.treasureTable;
            bBlockWhenOpen = container.bBlockWhenOpen;
            strEmitterOnOpen = container.strEmitterOnOpen;
            strExhaustAnim = container.strExhaustAnim;
            bSpawnContentsOnLocation = container.bSpawnContentsOnLocation;
            strSfxBreak = container.strSfxBreak;
            // A missing break sound falls back to generic_break, so TakeDamage has a sound name to
            // play.
            if (strSfxBreak == null || strSfxBreak == "")
                strSfxBreak = "generic_break";
        }

        public override void WriteToSaveGame(System.Xml.XmlWriter writer)
        {
            // ReadFromSaveGame reads these three children in exactly this order, so both methods
            // must keep the same order. The container element is written before the base data.
            writer.WriteStartElement("dmContainer"); // open entity
            writer.WriteElementString("treasuretable", treasureTable);
            // Lowercased because XML boolean parsing on load accepts true and false but not True.
            writer.WriteElementString("open", bExhausted.ToString().ToLowerInvariant());
            writer.WriteElementString("bookstandid", iBookstandID.ToString());
            writer.WriteEndElement(); //close dmContainer

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // The element is only consumed when the reader is positioned on it; otherwise control
            // goes straight to the base reader.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmContainer")
            {
                // In here, we're already inside the dmContainer tag. Read the whole thing.
                reader.Read();
                treasureTable = reader.ReadElementContentAsString();
                bExhausted = reader.ReadElementContentAsBoolean();
                iBookstandID = reader.ReadElementContentAsInt();
                reader.ReadEndElement(); //read end of dmContainer
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            if (base.UsedByActor(user, theGame) == false)
                return false; //out of range etc.

            // An exhausted container still returns true, so the use counts as handled but does
            // nothing.
            if (bExhausted == false)
            {
                GenerateContents();
                OpenMe(user, theGame);

                dmAudio.PlayFX("open_chest");
            }

            return true;
        }

        public virtual void MarkForMovementBasedCrushing(dmActor crusher)
        {
            // An opened container cannot be marked for crushing.
            if (bExhausted)
                return;

            bMarkedForCrushing = true;
        }

        void GenerateContents()
        {
            // With no table nothing is rolled, but callers still go on to OpenMe, which exhausts
            // the container.
            if (treasureTable == null || treasureTable == "")
                return;

            dmGame theGame = dmUtilities.theGame;
            wgWorldData CurrentLevel = theGame.theCurrentLevel;
            WorldTile myTile = null;
            // The tile is passed to the generator when a level exists; otherwise the generator
            // gets null.
            if (CurrentLevel != null)
                myTile = CurrentLevel.GetTile(Location);

            // Each roll appends to Contents rather than replacing it.
            for (int i = 0; i < numItems; i++)
            {
                dmItem item = dmUtilities.GenerateItemFromMasterTable(treasureTable, iTreasureRank, null, null, myTile);
                if (null != item)
                    Contents.Add(item);
            }
        }

        public virtual void OpenMe(dmActor user, dmGame theGame)
        {
            if (Contents != null)
            {
                float fTime = 0.0f;
                for (int i = (Contents.Count - 1); i >= 0; i--) //must be negative to go backwards through InventoryList AND IN CASE WE'RE FULL AND RISK LOSING AN ITEM.
                {
                    //a character opening it grabs everything; what nobody picks up is tossed out
                    if (bSpawnContentsOnLocation == true || user == null || user.TryPickupItem(Contents[i]) == false)
                    {
                        // Reached when loot must spawn on the ground, when there is no user, or
                        // when the user's pickup fails. Each tossed item starts 0.1 s after the
                        // one before, so three items land at 0, 0.1 and 0.2 s.
                        WorldTile tileForLoot = dmUtilities.GetSuitableNearbyTileForLootToss(Location);

                        // A tossed item stays in Contents here; the Exhaust call below clears the
                        // list afterwards.
                        theGame.PrepareDelayedTreasureEvent(Contents[i], Location, tileForLoot.Location, fTime);
                        fTime += 0.1f;
                    }
                    else
                    {
                        theGame.AddStringToLog(user.Name + " finds ^3" + Contents[i].GetName() + "^7 in " + Name);
                        // Removing by index is safe during this backward loop because the entries
                        // not yet visited sit at lower indices.
                        Contents.RemoveAt(i);
                    }
                }
            }

            // Runs after all items are handed out or queued, so clearing Contents only drops items
            // already dealt with.
            Exhaust(user, theGame);

            if (strEmitterOnOpen != null)
            {
                // The emitter is placed on the container's own location.
                dmEmitter someFlame = theGame.SpawnEmitterFromArchetype(strEmitterOnOpen);
                someFlame.Location = this.Location;
            }

            //did we leave any books in a bookstand?
            if (iBookstandID != 0)
            {
                // The id is one-based, so bookstand 1 sets index 0 in the hero's array.
                theGame.dungeonMans.academyBookstandsLooted[iBookstandID - 1] = true;
            }
        }

        public virtual void Exhaust(dmActor user, dmGame theGame)
        {
            bExhausted = true;
            Contents.Clear(); //just in case
            if (strExhaustAnim != null)
                sprite.PlayAnim(strExhaustAnim, theGame.theRenderer);
            else
                sprite.xLoc += 64;

            // An opened container blocks or frees its tile according to block_when_open.
            bBlockTileEntry = bBlockWhenOpen;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string value = null;

            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value)) //get the next key AND value. If false, we're done.
            {
                // Values are lowercased as well, so table, animation, emitter and sound names are
                // stored in lowercase.
                key = key.ToLowerInvariant();
                
                switch (key)
                {
                    case "bexhausted":
                        bExhausted = dmUtilities.ParseBoolean(value.ToLowerInvariant());
                        break;
                    case "block_when_open":
                        bBlockWhenOpen = dmUtilities.ParseBoolean(value.ToLowerInvariant());
                        break;
                    case "open_emitter":
                        strEmitterOnOpen = value.ToLowerInvariant();
                        break;
                    case "open_anim":
                        strExhaustAnim = value.ToLowerInvariant();
                        break;
                    case "treasuretable":
                        treasureTable = value.ToLowerInvariant();
                        break;
                    case "spawnlootonlocation":
                        bSpawnContentsOnLocation = dmUtilities.ParseBoolean(value.ToLowerInvariant());
                        break;
                    case "sfx_break":
                        strSfxBreak = value.ToLowerInvariant();
                        break;
                    default:
                        break;
                }

                def.Advance(); //and move on...
            }

            //call the root class
            base.BuildFromEntityDef(def);
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);

            // Second step of crushing: the flag waits until a particle effect appears on this
            // spot.
            if (bMarkedForCrushing)
            {
                foreach (dmActor actor in theGame.allActors)
                {
                    if (actor is dmParticleEffect)
                    {
                        dmParticleEffect explode = actor as dmParticleEffect;
                        // A squared distance below 1 means the effect is within one unit. For
                        // example, an effect at (3.5,2) and a container at (3,2) give 0.25.
                        float dLengthSqrd = (explode.drawLoc - (Vector2)this.Location).LengthSquared();

                        if (dLengthSqrd < 1.0f)
                        {
                            bMarkedForCrushing = false;

                            //take the health of myself plus 3d6.
                            TakeDamage(health + dmUtilities.RollDice("3d6"), explode.consumedActor);
                            // The flag is already cleared, so one matching effect is enough.
                            break;
                        }
                    }
                }
            }
        }

        public override int TakeDamage(int incomingDamage, dmActor theAttacker)
        {
            // The full amount is subtracted with no reduction, and the full amount is also
            // returned.
            health -= incomingDamage;
            if (health <= 0)
            {
                // Breaking rolls and distributes the contents the same way opening does, with the
                // attacker as the picker. A null attacker makes every item get tossed.
                GenerateContents();
                OpenMe(theAttacker, dmUtilities.theGame);
                dmAudio.PlayFX(strSfxBreak);
                // A broken container stops being a target for player powers.
                bCanBeTargetedByPlayerPowers = false;
            }

            return incomingDamage;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);

            // Only the flag is saved, so the opened sprite and tile blocking are applied again
            // here.
            if (bExhausted == true)
            {
                if (strExhaustAnim != null && strExhaustAnim != "")
                    sprite.PlayAnim(strExhaustAnim, theGame.theRenderer);
                else
                    sprite.xLoc += 64;

                bBlockTileEntry = bBlockWhenOpen;
            }
            else
            {
                //return us to our original, non-exhausted, animation (eg blue flickering ball instead of GRR i'm out image)
                if (strIdleAnimation != null && strIdleAnimation != "")
                    sprite.PlayAnim(strIdleAnimation, theGame.theRenderer);
            }
        }
    }
}
