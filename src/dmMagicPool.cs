/*
 * Drinkable pool whose effect is rolled the first time anything steps into it. When a random
 * double is at most 0.45, the effect name comes from the bad table; otherwise it comes from the
 * good one. When the player steps in, a two-choice dialog offers a drink. Choosing response 0
 * applies the rolled effect to the player, marks the pool empty and shifts its sprite to the empty
 * frame. Only the bad and empty flags are saved, and PostLoadCleanup reapplies the sprite shift
 * for empty pools.
 */
using System;
using System.Linq;
using System.Xml;

namespace DungeonMans
{
    public class dmMagicPool : dmUsableActor
    {
        public bool bPoolIsBad;
        public bool bPoolInitialized;
        public bool bEmpty;                 // If this has been used up

        public string strPoolResultArchetype;

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, val = null;
            def.ResetCounter();
            // Consumes the definition's pairs without recognizing any key, then lets the base
            // class build from the same definition.
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();

                // Don't currently have any additional properties.

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmMagicPool");
            // Booleans are written in lowercase ("true"/"false"), the form
            // ReadElementContentAsBoolean accepts on load. The pool element is written before the
            // base class data, matching the read order.
            writer.WriteElementString("bad", this.bPoolIsBad.ToString().ToLowerInvariant());
            writer.WriteElementString("empty", this.bEmpty.ToString().ToLowerInvariant());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // <dmObject>
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmMagicPool")
            {
                // Steps into the first child. The two reads must follow the write order, bad then
                // empty, and ReadEndElement consumes the closing tag before the base reads its own
                // data.
                reader.Read();
                bPoolIsBad = reader.ReadElementContentAsBoolean();
                bEmpty = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            if (bEmpty)
            {
                this.sprite.xLoc += 64; // The 'empty pool' is the same as the full pool sprite with a hardcoded 64px offset
            }
            base.PostLoadCleanup(theGame);
        }

        void InitializePool()
        {
            // 44.99999 recipie for success
            if (dmUtilities.RandomDouble() <= 0.45f)
            {
                strPoolResultArchetype = dmUtilities.RollOnTable("pool_effects_bad");
                bPoolIsBad = true;
            }
            else
            {
                strPoolResultArchetype = dmUtilities.RollOnTable("pool_effects_good");
            }

            bPoolInitialized = true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (!bPoolInitialized)
            {
                // The pool is rolled lazily, on the first encroachment by any actor, not only the
                // player.
                InitializePool();
            }

            if (encroacher == theGame.dungeonMans)
            {
                if (this.bEmpty)
                {
                    // I'm debating whether or not this should be here.
                    theGame.AddStringToLog("It's empty");
                }
                else
                {
                    dmDialogBox newDialog = new dmDialogBox();

                    // Give the instigator, so it gets set
                    newDialog.dialogInstigator = this;

                    // It would be cool to have this based on intelligence, or maybe dungeon sense?
                    newDialog.strDialogText = "Drink from the shiny pool?  ";

                    // A hint appears only when dungeon sense plus 1d100 exceeds 95. For example, a
                    // sense of 10 needs a roll of 86 or more (10 + 86 = 96).
                    int totalRoll = (theGame.dungeonMans.GetDungeonSenseScore() + dmUtilities.RollDice("1d100"));
                    if(totalRoll > 95 && !bPoolIsBad)
                    {
                        newDialog.strDialogText += "The water looks safe.";
                    }
                    else if (totalRoll > 95 && bPoolIsBad)
                    {
                        newDialog.strDialogText += "The water looks... interesting.";
                    }

                    newDialog.dialogResponses[0] = "Drink (safety unknown)";
                    newDialog.dialogResponses[1] = "Don't drink (safe)";

                    // Only two responses
                    newDialog.iNumResponses = 2;

                    // Now ask the dungeonMans to spawn it.
                    theGame.SpawnDialog(newDialog);
                }
            }

            // Generally return false not to return false until we've done something with it.
            return false;
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            dmCreature targetCreature = (dmCreature)user;
            // The user must be a dmCreature, or the cast throws. The effect applied is the
            // archetype rolled in InitializePool.
            targetCreature.AddNewStatusEffect(this.strPoolResultArchetype, user);
            bEmpty = true;
            this.sprite.xLoc += 64;

            return base.UsedByActor(user, theGame);
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            // Response 0 is "Drink"; response 1 does nothing.
            if (iResponseNum == 0)
            {
                UsedByActor(theGame.dungeonMans, theGame);
            }
        }
    }
}
