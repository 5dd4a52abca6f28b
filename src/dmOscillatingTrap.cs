/*
 * Spikes flip between up and down every iRoundsPerState trap turns, counting down in Update only
 * on rounds when TakeTrapTurn returns true. On rising, they strike each living creature on the
 * tile, and Spring passes through only while up. ApplySprite keeps the sprite's 64 px offset in
 * step with bSpikesUp. Save and load handle this class's element before the base data.
 */
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// Spikes that rise and sink every few rounds. While up they strike whoever enters; when they
    /// rise they strike whoever stands on them. The "up" frame sits 64 px right of the "down" one.
    /// </summary>
    public class dmOscillatingTrap : dmTrap
    {
        bool bSpikesUp;
        int iRoundsPerState = 1;
        int iRoundsLeftInState = 1;
        /// <summary>
        /// Records which frame the sprite shows, so ApplySprite shifts only on a change and never
        /// twice for one state.
        /// </summary>
        bool bSpriteShowsUp;

        public void ForceTrapState(bool bUp, int iRoundsInEachState)
        {
            bSpikesUp = bUp;
            // A count of zero or less becomes 1, so the spikes then flip on every trap turn.
            iRoundsPerState = iRoundsLeftInState = (iRoundsInEachState > 0) ? iRoundsInEachState : 1;
            ApplySprite();
        }

        /// <summary>True if a creature entering now gets struck this round: the spikes are up, or
        /// rise in this round's trap phase.</summary>
        public bool WillDamageIfEnterdThisTurn()
        {
            // At 1 or less, the next counted turn in Update reaches zero and flips the state, and
            // from down that flip is up.
            return bSpikesUp || iRoundsLeftInState <= 1;
        }

        void ApplySprite()
        {
            if (bSpriteShowsUp != bSpikesUp)
            {
                sprite.xLoc += bSpikesUp ? 64 : -64;
                bSpriteShowsUp = bSpikesUp;
            }
        }

        public override void Spring(dmActor victim, dmGame theGame)
        {
            if (bSpikesUp)
                base.Spring(victim, theGame);
        }

        public override void Update(dmGame theGame)
        {
            // The && means rounds without a trap turn leave the count alone; with 3 rounds per
            // state, the flip comes on the third trap turn.
            if (TakeTrapTurn(theGame) && --iRoundsLeftInState <= 0)
            {
                bSpikesUp = !bSpikesUp;
                iRoundsLeftInState = iRoundsPerState;
                ApplySprite();
                WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);
                if (bSpikesUp && myTile != null)
                {
                    foreach (dmObject obj in myTile.CopyContainedObjects())
                    {
                        if (obj is dmCreature && !((dmCreature)obj).bDead)
                            base.Spring((dmActor)obj, theGame);
                    }
                }
            }
            base.Update(theGame);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmOscillatingTrap");
            writer.WriteElementString("up", bSpikesUp.ToString().ToLowerInvariant());
            writer.WriteElementString("rounds", iRoundsPerState.ToString());
            writer.WriteElementString("left", iRoundsLeftInState.ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmOscillatingTrap")
            {
                reader.Read();
                // Reads the up, rounds and left elements in the order WriteToSaveGame wrote them.
                bSpikesUp = reader.ReadElementContentAsBoolean();
                iRoundsPerState = reader.ReadElementContentAsInt();
                iRoundsLeftInState = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
                // Brings the sprite in line with the loaded state.
                ApplySprite();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
