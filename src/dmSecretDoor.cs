/*
 * Models a hidden wall that the hero can sense over time and that turns into floor when revealed.
 * Update runs a detection contest at most once per game round while the hero is within 5 tiles.
 * Enough successes flag the door as sensed, and it is then drawn as an orange "?". Reveal,
 * triggered by the hero walking into the door or by its attached parent door being removed,
 * changes the tile to floor, refreshes the surrounding render tiles and removes the actor. The
 * parent link is saved as an ID and turned back into a reference in PostLoadCleanup.
 */
using System.Diagnostics.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// Secret doors are walls that can be detected by the hero.
    /// If they are 'attached' to a parent door, then they will become revealed and delete themselves if 
    /// that parent door is removed. This lets us swap out a door for a secret door and then reveal it and
    /// allow the player to open it from both sides.
    /// </summary>
    public class dmSecretDoor : dmUsableActor
    {
        public bool             bCanBeDetected;
        public bool             bRevealed;
        /// <summary>
        /// Rounds left before the next detection roll; it counts down only while the hero is in
        /// range. While it is 0, the first in-range round drops it below zero and triggers a roll.
        /// </summary>
        public int              iRoundsUntilNextDetectionAttempt;
        /// <summary>
        /// Detection successes so far: 1 and 2 only trigger a message, 3 or more mark the door as
        /// sensed.
        /// </summary>
        private int             iNumberOfTimesDetected;
        public bool             bAttachedToParentDoor;
        public dmSecretDoor     parentDoor;
        /// <summary>
        /// The parent door's ID as read from a save, kept until PostLoadCleanup can look up the
        /// actual actor.
        /// </summary>
        private int             iParentDoorID;
        public string           strOnOpening;

        public dmSecretDoor()
        {
            // Hidden by default; DrawActor clears this once the door has been sensed.
            bDontDrawMe = true;

        }



        #region STANDARD FUNCTIONS



        public override void  InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmSecretDoor");

            // These booleans keep bool.ToString casing and are read back through
            // dmUtilities.ParseBoolean; the detection counters are not part of this element.
            writer.WriteElementString("bcanbedetected", bCanBeDetected.ToString());
            writer.WriteElementString("revealed", bRevealed.ToString());
            writer.WriteElementString("battached", bAttachedToParentDoor.ToString());
            if (this.parentDoor != null)
            {
                // The parent is stored by ID because an object reference cannot go into XML, and
                // "0" stands for no parent.
                writer.WriteElementString("pdoorid", parentDoor.m_id.ToString());
            }
            else
            {
                writer.WriteElementString("pdoorid", "0");
            }
            writer.WriteElementString("openstring", strOnOpening);
             

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmSecretDoor")
            {
                // Read() steps past the start tag so the following positional reads start at the
                // first child element.
                reader.Read();
                bCanBeDetected = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bRevealed = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                bAttachedToParentDoor = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                iParentDoorID = reader.ReadElementContentAsInt();
                this.strOnOpening = reader.ReadElementContentAsString();

                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
        public override void  PostLoadCleanup(dmGame theGame)
        {
            if (bAttachedToParentDoor)
            {
                // Looks up the saved ID as a game actor and casts it to dmSecretDoor.
                parentDoor = (dmSecretDoor)dmUtilities.GetGameActorByID(iParentDoorID);

            }

 	        base.PostLoadCleanup(theGame);
        }


        #endregion // STANDARD FUNCTIONS


        #region COLLISION FUNCTIONS


        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                // Stepping into the door reveals it at once, whatever the detection progress.
                Reveal((dmHero)encroacher);
            }
                      
            return base.EncroachedBy(encroacher, theGame);
        }
        public void Reveal(dmCreature revealer)
        {
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel level = (dmDungeonLevel)theGame.theCurrentLevel;

            if (revealer != null)
            {
                // Log lines are written only when a revealer is given; a reveal caused by the
                // parent door passes null and stays silent.
                theGame.AddStringToLog(Utilities.CORANGE_COLORCODE + revealer.Name + Utilities.CWHITE_COLORCODE);

                if (this.strOnOpening != null && this.strOnOpening != "")
                {
                    theGame.AddStringToLog(Utilities.CORANGE_COLORCODE + this.strOnOpening + Utilities.CDEFAULT_COLORCODE);
                }

            }

            dmEmitter emeft = theGame.SpawnEmitterFromArchetype("summoning_poof");
            emeft.Location = Location;

            // reveal me!

            WorldTile pTile = level.GetTile(Location);

            // Turns the door's tile into plain floor, which is what makes the passage usable.
            level.ChangeTileToArchetype(ref pTile, TerrainType.TT_FLOOR, false);

            // time to refresh the tile renders for this and surrounding tiles...
            for (int i = pTile.iTileID - 1; i <= pTile.iTileID + 1; i++)
            {
                // Rebuilds a 3x3 block of render tiles around the door, using a row offset of
                // WorldSizeX. With a width of 100 and tile 505, that refreshes 404–406, 504–506
                // and 604–606.
                level.CreateSingleRenderTile(i - level.WorldSizeX);
                level.CreateSingleRenderTile(i);
                level.CreateSingleRenderTile(i + level.WorldSizeX);
            }
            
            level.CreateOokRenderDataForTiles();
            level.GenerateRenderTiles();

            // The actor is removed once the tile is floor, and the parent link is dropped so
            // nothing holds the removed door.
            RemoveMeFromGame(theGame);

            this.parentDoor = null;
            
        }


        #endregion //COLLISION FUNCTIONS

        #region UPDATE
        public override void Update(dmGame theGame)
        {
            base.Update(theGame);
            // When the attached parent is flagged for removal, this door detaches first so the
            // check cannot repeat, then reveals itself with no log message.
            if (bAttachedToParentDoor && parentDoor != null)
            {
                if (parentDoor.bRemove)
                {
                    bAttachedToParentDoor = false;
                    Reveal(null);
                }
                    
                
            }
            // The flag limits detection to once per game round and is set before the early returns
            // below, so a round with no hero or no dungeon still uses up this door's check.
            if (!bProcessedAmbientUpdateThisGameRound && bCanBeDetected && !bRevealed)
            {
                bProcessedAmbientUpdateThisGameRound = true;

                // Check for detection.
                dmHero hero = theGame.dungeonMans;
                if (hero == null) return;
                dmDungeonLevel dungeon = theGame.theCurrentLevel as dmDungeonLevel;
                if (dungeon == null) return;

                // Must be within detection range before the door bothers trying to beat the detection skill.
                if (hero.Location.FlatTileDistanceFrom(Location) >= 5) return;

                iRoundsUntilNextDetectionAttempt--;

                // A roll adds 1d12+20 rounds, from 21 to 32, to the timer, so attempts are spaced
                // out while the hero stays near.
                if (iRoundsUntilNextDetectionAttempt < 0)
                {
                    // Reset the timer.
                    iRoundsUntilNextDetectionAttempt += dmUtilities.RollDice("1d12+20");

                    // Kept so a message is shown only when this roll changed the count.
                    int previousNumberOfDetections = iNumberOfTimesDetected;

                    // Make a detection contest!
                    int dungeonSenseRoll = hero.GetDungeonSenseScore() + dmUtilities.RollDice("1d100");

                    // If we beat the contest, increment number of detections
                    if (dungeonSenseRoll >= 100)
                    {
                        // A total of 100 or more counts as three successes. For example, score 30
                        // plus a roll of 75 gives 105 and goes straight from 0 to 3, skipping the
                        // first two messages. A total of 60 to 99 adds one success, and anything
                        // lower adds none.
                        iNumberOfTimesDetected += 3;
                    }
                    else if (dungeonSenseRoll >= 60)
                    {
                        iNumberOfTimesDetected++;
                    }

                    if (previousNumberOfDetections != iNumberOfTimesDetected)
                    {
                        if (iNumberOfTimesDetected == 1)
                        {
                            dungeon.AddDungeonSenseMessage(hero.Name + ": " + Utilities.CORANGE_COLORCODE + "I can feel a breeze..." + Utilities.CDEFAULT_COLORCODE, 1);
                        }
                        else if (iNumberOfTimesDetected == 2)
                        {
                            dungeon.AddDungeonSenseMessage(hero.Name + ": " + Utilities.CORANGE_COLORCODE + "I can hear a faint sound..." + Utilities.CDEFAULT_COLORCODE, 1);
                        }
                        else if (iNumberOfTimesDetected >= 3)
                        {
                            dungeon.AddDungeonSenseMessage(hero.Name + ": " + Utilities.CORANGE_COLORCODE + "Something is hiding here!" + Utilities.CDEFAULT_COLORCODE, 1);
                            theGame.CreateFloatingText("!!", false, EvlatroColor.Orange, Location, 12.0, 64);

                            // This only flags the door as sensed so it is drawn; the wall stays
                            // until Reveal runs.
                            bRevealed = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region RENDERING FUNCTIONS
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            if (bRevealed)
            {
                // Once sensed, the door switches itself to character drawing as an orange "?" and
                // stays that way; unsensed doors use the base drawing.
                bDontDrawMe = false;
                drawChar = "?";
                bDrawAsCharacter = true;
                characterColor = EvlatroColor.Orange;

                theRenderer.DrawActor(this, characterColor);
            }
            else
            {

                base.DrawActor(theGame, theRenderer);
            }
        }
        #endregion

    }
}
