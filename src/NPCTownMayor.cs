/*
 * The town mayor NPC opens a greeting dialog when the hero bumps into it. Its menus let the player
 * see the town's prosperity or hand over "item_purloined_inventory" items, and each item given
 * raises the town's shop level by one, up to its maximum. Before each dialog spawns, the code sets
 * strCurrentConversation so that ProcessDialogResponse can tell which menu a response index came
 * from. myTown is looked up in the gazetteer by strTownName. Only the name is saved, and
 * PostLoadCleanup restores myTown after loading.
 */
using System;
using System.Xml;

namespace DungeonMans
{
    public class NPCTownMayor : dmTownsmans
    {
        /// <summary>
        /// Holds "greet", "prosperity" or "explain" to route the next dialog response. It is not
        /// written to the save.
        /// </summary>
        private string strCurrentConversation;
        /// <summary>
        /// The gazetteer entry whose iShopLevel, iMaxShopLevel and heroWhoBroughtMaximumProsperity
        /// this mayor reads and changes.
        /// </summary>
        public GazetteerTownEntry myTown;
        /// <summary>
        /// The lookup key for myTown and the only value this class writes to the save.
        /// </summary>
        public string strTownName;

        public NPCTownMayor()
            : base()
        {
            this.bDontSwapWithHero = true;
        }

        /// <summary>
        /// Only the hero triggers the welcome dialog, and the method then returns false instead of
        /// the base result. Any other actor gets the base behaviour.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher != theGame.dungeonMans)
                return base.EncroachedBy(encroacher, theGame);

            WelcomeDialog();
            return false;
        }

        private void WelcomeDialog()
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero theHero = theGame.dungeonMans;

            // The hero's count of this item decides whether the donate option is offered.
            int iPerquisites = theHero.GetItemQuantity("item_purloined_inventory");

            String strMessage = "ƍ ͘ " + theHero.Name + "";

            dmDialogBox theDialog = new dmDialogBox();
            theDialog.dialogInstigator = this;
            theDialog.strDialogText = strMessage;
            // With at least one item there are three responses, so index 2 (donate) can be picked.
            // Without items only indices 0 and 1 exist. In the greet case, index 1 opens the
            // status screen and index 0 is not handled, so the menu simply closes.
            if ( iPerquisites > 0 )
            {
                theDialog.iNumResponses = 3;

                theDialog.dialogResponses[0] = "";
                theDialog.dialogResponses[1] = "";
                theDialog.dialogResponses[2] = "";
            }
            else
            {
                theDialog.iNumResponses = 2;

                theDialog.dialogResponses[0] = "";
                theDialog.dialogResponses[1] = "";
            }

            // The state must be set before spawning so that the answer is routed to the "greet"
            // case.
            strCurrentConversation = "greet";
            theGame.SpawnDialog(theDialog);
        }

        /// <summary>
        /// Dispatches first on conversation state, then on response index. Any index not listed
        /// does nothing, which leaves the conversation closed.
        /// </summary>
        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            int iConceivableMaximumShopLevel;

            switch (strCurrentConversation)
            {
                case "greet":
                    switch ( iResponseNum )
                    {
                        case 1:
                            TownProsperityStatus();
                            break;

                        case 2:
                            // This case reads myTown, so it must already be set, by
                            // PostLoadCleanup, TownProsperityStatus or from outside. The headroom
                            // left before the cap: max 10 with current 7 gives 3.
                            iConceivableMaximumShopLevel = myTown.iMaxShopLevel - myTown.iShopLevel;

                            // Well, gosh. They're already at max.
                            if (iConceivableMaximumShopLevel <= 0)
                            {
                                dmDialogBox theDialog = new dmDialogBox();
                                String strMessage = "";
                                theDialog.dialogInstigator = this;
                                theDialog.strDialogText = strMessage;
                                theDialog.iNumResponses = 1;
                                theDialog.dialogResponses[0] = "";

                                // Setting "explain" makes the single acknowledgement lead back to
                                // the welcome dialog.
                                strCurrentConversation = "explain";
                                theGame.SpawnDialog(theDialog);
                                break;
                            }

                            ui_genericHowMany theHowMany = new ui_genericHowMany();
                            // Capping iMaximumGiveable at the headroom keeps the hero from
                            // offering more items than the levels that remain. UI_ReceiveItemsFrom
                            // is this class's override for receiving a giver's items.
                            theHowMany.InitDialog(theGame.dungeonMans, this, "item_purloined_inventory");
                            theHowMany.iMaximumGiveable = iConceivableMaximumShopLevel;
                            theGame.SpawnDialog(theHowMany);
                            break;
                    }
                    break;

                // In the status screen, response 0 returns to the welcome dialog and response 1
                // shows the explanation.
                case "prosperity":
                    switch (iResponseNum)
                    {
                        case 0:
                            WelcomeDialog();
                            break;

                        case 1:
                            ExplainProsperityToPlayer();
                            break;
                    }
                    break;

                case "explain":
                    WelcomeDialog();
                    break;
            }
        }

        /// <summary>
        /// Raises the shop level one-for-one with the quantity, so level 7 plus 3 crates gives 10.
        /// The cap comes only from the iMaximumGiveable set before the how-many dialog.
        /// </summary>
        public override void UI_ReceiveItemsFrom(dmActor giver, String strArchetype, Int32 iQuantity)
        {
            dmGame theGame = dmUtilities.theGame;
            String strHumanResponse = null;

            dmDialogBox theDialog = new dmDialogBox();
            theDialog.dialogInstigator = this;

            if (iQuantity > 0)
            {
                myTown.iShopLevel += iQuantity;
                strHumanResponse = "" + iQuantity + " " + dmUtilities.Pluralize("crate", iQuantity) + "" + myTown.iShopLevel.ToString();

                // We are building a shrine to this guy.
                if (myTown.iShopLevel == myTown.iMaxShopLevel)
                {
                    // This only fires when the level lands exactly on the maximum. The first hero
                    // to do so has their name recorded and the sound played. If a name is already
                    // stored, it is kept.
                    if (myTown.heroWhoBroughtMaximumProsperity == null || myTown.heroWhoBroughtMaximumProsperity == "")
                    {
                        strHumanResponse += "" + theGame.dungeonMans.Name + "";
                        myTown.heroWhoBroughtMaximumProsperity = theGame.dungeonMans.Name;

                        dmAudio.PlayUIFX("prosperity_max");
                    }
                    else
                    {
                        strHumanResponse += "";
                    }
                }
                else strHumanResponse += ".";

                theDialog.iNumResponses = 1;
                theDialog.dialogResponses[0] = "";

                // Saving right after a successful donation keeps the new shop level and the
                // recorded hero.
                theGame.SaveAllGameData();
            }
            else
            {
                // A quantity of zero or less leaves the level unchanged and skips the save.
                strHumanResponse = "";

                theDialog.iNumResponses = 1;
                theDialog.dialogResponses[0] = "";
            }

            theDialog.strDialogText = strHumanResponse;
            theGame.SpawnDialog(theDialog);
        }
        
        /// <summary>
        /// Uses the "explain" state, so acknowledging returns to the welcome dialog.
        /// </summary>
        private void ExplainProsperityToPlayer()
        {
            dmGame theGame = dmUtilities.theGame;

            dmDialogBox theDialog = new dmDialogBox();
            String strMessage = "";

            strMessage = strMessage + "";
            strMessage = strMessage + "";

            theDialog.dialogInstigator = this;
            theDialog.strDialogText = strMessage;
            theDialog.iNumResponses = 1;
            theDialog.dialogResponses[0] = "";

            strCurrentConversation = "explain";
            theGame.SpawnDialog(theDialog);
        }

        private void TownProsperityStatus()
        {
            dmGame theGame = dmUtilities.theGame;

            Int32 iTownIndex = 0;
            // The entry is fetched again from the gazetteer on each status request, which also
            // sets myTown for later donations. The index out-value is not used.
            myTown = dmGazetteer.GetGTEForTown(strTownName, ref iTownIndex);

            Int32 iConceivableMaximumShopLevel = myTown.iMaxShopLevel;
            Int32 iCurrentabsoluteShopLevel = myTown.iShopLevel;

            String strMessage = "" + iCurrentabsoluteShopLevel + "" + iConceivableMaximumShopLevel + "^7. ";

            // A maximum of 6 or less selects one text variant, and anything higher selects the
            // other.
            if (iConceivableMaximumShopLevel <= 6)
                strMessage += "";
            else
                strMessage += "";

            // One variant is chosen when the town is already at its maximum, the other while
            // headroom remains.
            if (iCurrentabsoluteShopLevel == iConceivableMaximumShopLevel)
                strMessage += "";
            else
                strMessage += "";

            strMessage += "";

            dmDialogBox theDialog = new dmDialogBox();
            theDialog.dialogInstigator = this;
            theDialog.strDialogText = strMessage;

            theDialog.iNumResponses = 2;

            theDialog.dialogResponses[0] = "";
            theDialog.dialogResponses[1] = "";

            strCurrentConversation = "prosperity";
            theGame.SpawnDialog(theDialog);
        }

        /// <summary>
        /// This element is written before the base data, and ReadFromSaveGame consumes them in that
        /// same order.
        /// </summary>
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("NPCTownMayor");
            writer.WriteElementString("townid", strTownName);
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // The element is consumed only if the reader is on it. Read steps into "townid",
            // ReadElementContentAsString takes the name and moves past it, and ReadEndElement
            // closes the wrapper before the base reads its own part.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "NPCTownMayor")
            {
                reader.Read();

                strTownName = reader.ReadElementContentAsString();

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// myTown itself is not saved, so after loading it is resolved from the restored town name.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            Int32 iTownIndex = 0;
            myTown = dmGazetteer.GetGTEForTown(strTownName, ref iTownIndex);
            base.PostLoadCleanup(theGame);
        }
    }
}
