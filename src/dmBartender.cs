/*
 * Runs a bartender's conversation as a small state machine. When the hero uses or walks into the
 * bartender, the main dialog opens, and every dialog spawned here sets iBartenderDialogState so
 * ProcessDialogResponse knows which menu the chosen response belongs to. From the main menu the
 * hero can buy a rumor that names a dungeon and its direction, priced from the threat at the last
 * overworld position, or rent a room, priced from the current level's threat. Each bartender's
 * rumor cap is rolled from a dice string when it is built from its archetype, and only the cap and
 * the spent count go into save games.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace DungeonMans
{
    public class dmBartender : dmTownsmans
    {
        /// <summary>
        /// Set the first time the main dialog opens; from then on the greeting starts with a line
        /// that includes the hero's name, so the very first visit has no such line.
        /// </summary>
        public bool bHasBeenVisited;
        /// <summary>
        /// Counts rumors actually paid for; only a successful purchase in CreateAndDispenseRumor
        /// raises it, and it also picks the wording of the first main-menu response.
        /// </summary>
        public int rumorsDispensed;
        /// <summary>
        /// This default of 1 is replaced in InitFromArchetype by a dice roll clamped to at least 1.
        /// </summary>
        public int maxRumors = 1;
        /// <summary>
        /// Dice expression taken as raw text from the definition's maxrumors key, so each instance
        /// rolls its own cap.
        /// </summary>
        public string rumorString;
        /// <summary>
        /// Which menu is showing: 0 main, 11 rumors used up, 12 rumor price offer, 13 rumor result,
        /// 31 room price offer; ProcessDialogResponse switches on it.
        /// </summary>
        public int iBartenderDialogState;
        /// <summary>
        /// Only the hero triggers the dialog, and the method always returns false.
        /// </summary>
        public override bool AllowObjectToBeUsed(dmUsableActor usableActor, dmActor user, dmGame theGame)
        {
            if (user == theGame.dungeonMans)
            {
                StartBartenderDialog();
            }
            return false;
        }
        public void StartBartenderDialog()
        {
            iBartenderDialogState = 0;
            string strGreeting = "";
            dmGame theGame = dmUtilities.theGame;
            dmHero theHero = theGame.dungeonMans;

            if (bHasBeenVisited)
            {
                strGreeting = "ָ ग़ ˻ հ ੲ " + theHero.Name + "! \n ";
            }
            else
            {
                strGreeting = "";
            }


            strGreeting += "Ѹ ࠔ ħ ƍ ƫ ٬ ŗ ĭ ੴ ";

            dmDialogBox theBox = new dmDialogBox();
            theBox.strDialogText = strGreeting;
            theBox.dialogInstigator = this;
            // The four responses map, in this order, to cases 0 to 3 of state 0 in
            // ProcessDialogResponse; the last one just closes the dialog.
            theBox.iNumResponses = 4;
            // The first response's wording depends on whether any rumor has been bought yet.
            if (this.rumorsDispensed == 0)
            {
                theBox.dialogResponses[0] = "\x1262\x12c7";
            }
            else
            {
                theBox.dialogResponses[0] = "\x622\x12c7";
            }
            theBox.dialogResponses[1] = "\x1264\x125f\x2e0";
            theBox.dialogResponses[2] = "\x120b\x11d2\x2e9 \x11bb\x134b";
            theBox.dialogResponses[3] = "Go away!";

            // Marked only after the greeting is built, so the name line appears from the second
            // opening on.
            bHasBeenVisited = true;
            theGame.SpawnDialog(theBox);
        }
        private void HandleGiveRumors()
        {
            iBartenderDialogState = 1;
            dmDialogBox theDialog = new dmDialogBox();
            theDialog.dialogInstigator = this;
            dmGame theGame = dmUtilities.theGame;
            dmHero theHero = theGame.dungeonMans;

            // Rumors used up: a single acknowledgment, which state 11 sends back to the main menu.
            if (rumorsDispensed >= maxRumors)
            {
                theDialog.strDialogText = "\x622\x12c7\x211 \x765 \x1265\x1270\x2e2 \x12a5 \x1230\x120c\x120d\x12d8 ' \x1362 ";
                theDialog.iNumResponses = 1;
                theDialog.dialogResponses[0] = "\x1278\x325";
                this.iBartenderDialogState = 11;
            }
            else
            {
                // Threat comes from the last overworld position, not the current level, and is
                // clamped to at least 1 so the price never drops to 0; price is threat squared
                // times 750, so threat 3 costs 6750.
                int vectorCheck = theGame.theWorld.DetermineThreatFromLocation(theGame.lastOverworldPosition);

                if (vectorCheck < 1)
                {
                    vectorCheck = 1;
                }
                int iCost = vectorCheck * vectorCheck * 750;

                theDialog.strDialogText = "\x622\x12c7 \x12f0\x12d8\x134c! \x760\x637 \x125b\x121b\x120d \x134d \x12a5\x1294 \x2a9 \x1260\x12a8\x120b \x2a9 \x1308\x12f0\x120e ";
                theDialog.dialogResponses[0] = "\x1274\x1245 " + dmUtilities.ConvertIntToCoinString(iCost) + "";
                theDialog.dialogResponses[1] = "\x12a0\x12ed \x1273\x1218\x1235\x129d !";
                // Response 0 accepts and 1 declines; state 12 sends them to CreateAndDispenseRumor
                // or back to the main menu.
                theDialog.iNumResponses = 2;
                this.iBartenderDialogState = 12;
            }
            theGame.SpawnDialog(theDialog);
        }
        private void HandleBuyFood()
        {
        }
        private void HandleRentRoom()
        {
            this.iBartenderDialogState = 3;
            dmDialogBox theDialog = new dmDialogBox();
            theDialog.dialogInstigator = this;
            dmGame theGame = dmUtilities.theGame;
            dmHero theHero = theGame.dungeonMans;

            int vectorCheck = theGame.theCurrentLevel.baseThreat;

            // Room price is (threat times 10) squared plus 1500 with the current level's
            // baseThreat, so threat 2 costs 400 + 1500 = 1900 and threat 0 costs 1500.
            // ProcessDialogResponse recomputes this same formula on acceptance, so both places
            // must change together.
            int iRoomCost = vectorCheck * 10 * (vectorCheck * 10) + 1500;
            // What would I charge them for the night here?
            string costString = dmUtilities.ConvertIntToCoinString(iRoomCost);

            theDialog.strDialogText = "\x12a0\x12d3\x134c " + costString + "";
            theDialog.dialogResponses[0] = "Р ͘ ć " + costString + " հ ľ ੯ ";
            theDialog.dialogResponses[1] = "\x12a0\x12ed \x12a0\x1218\x1235\x129d!";
            theDialog.iNumResponses = 2;
            this.iBartenderDialogState = 31;
            theGame.SpawnDialog(theDialog);
        }
        private void CreateAndDispenseRumor()
        {
            dmDialogBox theDialog = new dmDialogBox();
            theDialog.dialogInstigator = this;
            dmGame theGame = dmUtilities.theGame;
            dmHero theHero = theGame.dungeonMans;

            // State 13 sends any response back to the main menu, whatever happens below.
            iBartenderDialogState = 13;
            // The price is recomputed here with the same formula as HandleGiveRumors instead of
            // being carried over from the offer.
            int vectorCheck = theGame.theWorld.DetermineThreatFromLocation(theGame.lastOverworldPosition);

            if (vectorCheck < 1)
            {
                vectorCheck = 1;
            }
            int iCost = vectorCheck * vectorCheck * 750;
            string costString = dmUtilities.ConvertIntToCoinString(iCost);
            // Too little money: nothing is charged and the rumor count stays the same.
            if (theHero.iMoney < iCost)
            {
                theDialog.strDialogText = "\x1270\x2e2 \x120d\x120b\x2dd \x120d\x12F0\x1203 \x121b\x120d \x134d \x126a \x1218\x1361\x1228\x2dd \x2402\x12f8 \x369 " + costString + " :/" + " ";
                theDialog.dialogResponses[0] = "\x1278\x325";
            }
            else
            {
                GazetteerLocationEntry rumoredLocation = dmGazetteer.GenerateRumoredDungeonBasedOnLocation(theGame.lastOverworldPosition, null);
                // Money is taken and the count raised only when a location is actually produced; a
                // null result charges nothing.
                if (rumoredLocation != null)
                {
                    // The text shows the location's name plus a direction phrase from the last
                    // overworld position to that location.
                    string directionString = dmUtilities.GetConversationalDirectionString(theGame.lastOverworldPosition, rumoredLocation.location);

                    theDialog.strDialogText = "'" + rumoredLocation.strLocationName + ", " + directionString + "'";
                    theDialog.dialogResponses[0] = "\x123a\x1308\x12eb\x120d \x12cd\x120b\x12A0\x125d";
                    theHero.iMoney -= iCost;
                    rumorsDispensed++;
                }
                else
                {
                    theDialog.strDialogText = "\x120d\x1263\x120b\x12ab\x12d5 \x120d\x121d\x1288\x121f !";
                    theDialog.dialogResponses[0] = "\x12A0\x122A\x120b \x120d\x1263\x120b\x12ab\x12d5 \x120d\x12A0\x1208\x1368 ";
                }
            }
            theDialog.iNumResponses = 1;
            theGame.SpawnDialog(theDialog);
        }
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            // Used only by the room case, so the price is checked against the current level's
            // threat at the moment of acceptance.
            int vectorCheck = theGame.theCurrentLevel.baseThreat;
            switch (this.iBartenderDialogState)
            {
                case 0:
                    // Main Dialog
                    switch (iResponseNum)
                    {
                        case 0: // Room Rumors
                            HandleGiveRumors();
                            break;
                        case 1: // Food Buy
                            HandleBuyFood();
                            break;
                        case 2: // Rent Room
                            HandleRentRoom();
                            break;
                        case 3: // Go Away
                        default:
                            break;
                    }
                    break;
                case 11: // No more rumors
                    this.StartBartenderDialog();
                    break;

                case 12: // DoYouMeanIt?
                    switch (iResponseNum)
                    {
                        case 0:
                            CreateAndDispenseRumor();
                            break;
                        case 1:
                            StartBartenderDialog();
                            break;
                    }
                    break;
                case 13:
                    StartBartenderDialog();
                    break;
                case 31:
                    switch (iResponseNum)
                    {
                        case 0:
                            // Same price as HandleRentRoom; a hero who can't pay is sent back to
                            // the main menu without charge, otherwise the money is taken and the
                            // inn rest starts.
                            int iRoomCost = vectorCheck * 10 * (vectorCheck * 10) + 1500;
                            if (theGame.dungeonMans.iMoney < iRoomCost)
                            {
                                this.StartBartenderDialog();
                                break;
                            }
                            theGame.dungeonMans.iMoney -= iRoomCost;
                            theGame.StartHeroRestAtInn();
                            break;
                        case 1:
                            this.StartBartenderDialog();
                            break;
                    }
                    break;

            }


        }
        /// <summary>
        /// Opens the dialog instead of calling the base method, so the dmTownsmans quest and swap
        /// handling never runs for a bartender.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher == theGame.dungeonMans)
            {
                StartBartenderDialog();
            }
            return false; //We never actually swap with the hero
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
                    case "maxrumors":
                        // The value is kept as a dice string, not parsed; InitFromArchetype rolls
                        // it.
                        this.rumorString = val;
                        break;
                }
                def.Advance();
            }
            // The base method calls ResetCounter itself and walks the whole definition again for
            // its own keys.
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmBartender arc = (dmBartender)_arc;

            this.rumorString = arc.rumorString;
            // Each instance rolls separately, so two bartenders from one archetype can have
            // different caps; a roll below 1 becomes 1.
            this.maxRumors = dmUtilities.RollDice(rumorString);
            if (this.maxRumors < 1)
            {
                this.maxRumors = 1;
            }
            base.InitFromArchetype(_arc);
        }
        public override void WriteToSaveGame(System.Xml.XmlWriter writer)
        {
            // Saves the rolled cap rather than rumorString, so a loaded bartender keeps the same
            // cap; this element comes before the base class's own element.
            writer.WriteStartElement("dmBartender");
            writer.WriteElementString("maxrumors", maxRumors.ToString());
            writer.WriteElementString("spentrumors", rumorsDispensed.ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element &&
                     reader.Name == "dmBartender")
            {
                // Read steps past the start tag, and the two ints are read by position, so their
                // order must match WriteToSaveGame. If the reader isn't on a dmBartender element,
                // the fields keep their defaults and only the base reads.
                reader.Read();
                maxRumors = reader.ReadElementContentAsInt();
                rumorsDispensed = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
