/*
 * Defines a pillar trap that turns a quarter turn on a timer and fires its trap power at a point a
 * fixed distance ahead of its new facing. The throw range comes from the entity definition and is
 * copied from the archetype. The spin direction, the period and the starting facing are set
 * afterwards through SetTrapStartingRotation. The rotation settings, the countdown and the facing
 * all round-trip through the save game.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// A pillar that turns a quarter turn every few rounds and throws its trap power along the
    /// direction it faces, "throwrange" tiles far (def key, default 3).
    /// </summary>
    public class dmRotatingThrowTrap : dmTrap
    {
        /// <summary>
        /// Distance in tiles from the trap to the point where the power lands.
        /// </summary>
        public int iThrowRange = 3;
        bool bClockwise;
        int iRoundsPerStep = 1;
        int iRoundsLeft = 1;
        CompassDirection facing = CompassDirection.CD_N;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                // The key match ignores case; the base class receives the same definition
                // afterwards for its own keys.
                if (key.ToLowerInvariant() == "throwrange")
                    iThrowRange = dmUtilities.GetIntValue(value);
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            iThrowRange = ((dmRotatingThrowTrap)_arc).iThrowRange;
            base.InitFromArchetype(_arc);
        }

        public void SetTrapStartingRotation(bool _bClockwise, int iRoundsBetweenTurns, CompassDirection startFacing)
        {
            bClockwise = _bClockwise;
            // Clamped to at least 1, so a 0 or negative period still turns the trap on every round
            // it acts.
            iRoundsPerStep = iRoundsLeft = Math.Max(1, iRoundsBetweenTurns);
            facing = startFacing;
            // bFacingRight is false only when facing west, so north, east and south all keep the
            // unflipped sprite.
            bFacingRight = (facing != CompassDirection.CD_W);
        }

        public override void Update(dmGame theGame)
        {
            // The countdown drops only on rounds where TakeTrapTurn returns true; short-circuiting
            // leaves it untouched on other rounds.
            if (TakeTrapTurn(theGame) && --iRoundsLeft <= 0)
            {
                iRoundsLeft = iRoundsPerStep;
                // The facing moves through eight compass values, so +2 turns it one way and +6
                // (the same as -2 mod 8) the other; for example, value 6 turned clockwise becomes
                // (6+2)%8 = 0.
                facing = (CompassDirection)(((int)facing + (bClockwise ? 2 : 6)) % 8);
                bFacingRight = (facing != CompassDirection.CD_W);
                Vector2 vDir = dmUtilities.GetVectorFromCompassDirection(facing);
                // The trap turns first and then fires, so the power lands iThrowRange tiles along
                // the new facing, 3 tiles by default.
                FirePower(Location + vDir * iThrowRange, theGame);
            }
            base.Update(theGame);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmRotatingThrowTrap");
            writer.WriteElementString("clockwise", bClockwise.ToString().ToLowerInvariant());
            writer.WriteElementString("rounds", iRoundsPerStep.ToString());
            writer.WriteElementString("left", iRoundsLeft.ToString());
            writer.WriteElementString("facing", ((int)facing).ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmRotatingThrowTrap")
            {
                reader.Read();
                bClockwise = reader.ReadElementContentAsBoolean();
                iRoundsPerStep = reader.ReadElementContentAsInt();
                iRoundsLeft = reader.ReadElementContentAsInt();
                // Facing is stored as its integer value and cast back on load.
                facing = (CompassDirection)reader.ReadElementContentAsInt();
                bFacingRight = (facing != CompassDirection.CD_W);
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
