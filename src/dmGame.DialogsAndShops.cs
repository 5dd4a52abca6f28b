/*
 * Helpers the game class uses for dialogs, shops, overworld encounters, turns, reports and
 * song-and-dance scenes. SpawnDialog installs a box that HandleDialogBoxInput answers through
 * ProcessDialogResponse. The shop flow shares itemInCurrentTransaction: a Spawn*Dialog asks about
 * it, then one Player* method moves it, clears it and refreshes the list. Song-and-dance routines
 * draw a frame each call, driven by fSongAndDanceTimer, and chain through nextQueuedSongAndDance.
 * The death scene sets bDeathScreenShown so that the input code hands the choice to
 * HandleDeathScreenInput. Uploads run on background threads and drop their failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        // The kill screen has been drawn: from then on Update takes its choice.
        private bool bDeathScreenShown;

        #region Dialogs

        /// <summary>
        /// Any open box is replaced. The cursor starts on the first answer, and queued steps are
        /// cleared so they do not act once the box closes.
        /// </summary>
        public void SpawnDialog(dmDialogBox newDialog)
        {
            currentDialogBox = newDialog;
            bDialogBoxMode = true;
            theRenderer.ui_iSelectedDialogResponseIndex = 0;
            theInput.ClearQueuedMovement();
        }

        public void SpawnDialog(ui_genericHowMany howManyDialog)
        {
            // Unlike the dialog-box overload, this first closes every other mode.
            TurnOffAllDialogModes();
            genericHowManyDialog = howManyDialog;
            bGenericHowManyMode = true;
        }

        /// <summary>
        /// Up/Down move the cursor, Enter answers the highlighted response, Y/N answer the first two
        /// and the letter keys answer the response labelled with them.
        /// </summary>
        public void HandleDialogBoxInput()
        {
            dmDialogBox box = currentDialogBox;
            if (box == null)
            {
                bDialogBoxMode = false;
                return;
            }

            List<ActionButton> actions = theInput.ExecutedActions;
            if (actions.Contains(ActionButton.Up))
            {
                theRenderer.ui_iSelectedDialogResponseIndex--;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if (actions.Contains(ActionButton.Down))
            {
                theRenderer.ui_iSelectedDialogResponseIndex++;
                dmAudio.PlayUIFX("ui_click_01");
            }
            // The cursor wraps around: with 3 responses, -1 becomes 2 and 3 becomes 0.
            if (theRenderer.ui_iSelectedDialogResponseIndex < 0)
            {
                theRenderer.ui_iSelectedDialogResponseIndex = box.iNumResponses - 1;
            }
            else if (theRenderer.ui_iSelectedDialogResponseIndex >= box.iNumResponses)
            {
                theRenderer.ui_iSelectedDialogResponseIndex = 0;
            }

            int iResponse = -1;
            if (actions.Contains(ActionButton.Select) || actions.Contains(ActionButton.Enter))
            {
                iResponse = theRenderer.ui_iSelectedDialogResponseIndex;
            }
            else if (actions.Contains(ActionButton.DialogYes))
            {
                // DialogYes answers the ResponseYes value, and DialogNo answers 1 only when a
                // second response exists.
                iResponse = (int)GenericDialogResponse.ResponseYes;
            }
            else if (actions.Contains(ActionButton.DialogNo) && box.iNumResponses > 1)
            {
                iResponse = 1;
            }
            else
            {
                // A answers 0, B answers 1, and so on. If several letters are down, the last one
                // in the loop wins.
                for (int i = 0; i < box.iNumResponses; i++)
                {
                    if (theInput.KeyPressedList.Contains((Keys)((int)Keys.A + i)))
                    {
                        iResponse = i;
                    }
                }
            }

            // No valid answer this frame leaves the box open and untouched.
            if (iResponse < 0 || iResponse >= box.iNumResponses)
            {
                return;
            }
            // The answering key must not also act on whatever the dialog hands control back to.
            actions.Remove(ActionButton.Select);
            actions.Remove(ActionButton.Enter);
            dmAudio.PlayUIFX("ui_back_02");
            box.ProcessDialogResponse(iResponse, this);
        }

        #endregion

        #region Shops and the wargear vault

        private void SpawnBuyFromMerchantDialog()
        {
            // This is the same formula PlayerBuyFromMerchant charges, so the price shown is the
            // price paid. A hero who is short of money only gets an informational box.
            int iPrice = currentShopkeeper.ModifyItemSellToPlayerPrice(itemInCurrentTransaction.GetBuyFromVendorPrice());
            string strPrice = dmUtilities.ConvertIntToCoinString(iPrice);
            if (dungeonMans.iMoney < iPrice)
            {
                dmAudio.PlayUIFX("ui_failure");
                SpawnTransactionDialog(HeroDialogReason.HERODR_JustADialog, "You cannot afford " + itemInCurrentTransaction.GetName() + " for " + strPrice + ".", "Oh well.");
                return;
            }
            SpawnTransactionDialog(HeroDialogReason.HERODR_ShopTransaction, "Buy " + itemInCurrentTransaction.GetName() + " for " + strPrice + "?", Strings.Get("short_string_yes"), Strings.Get("short_string_no"));
        }

        private void SpawnSellToMerchantDialog()
        {
            // The keeper's buy-from-player modifier adjusts the item's sell price, the same
            // formula PlayerSellToMerchant pays.
            int iPrice = currentShopkeeper.ModifyItemBuyFromPlayerPrice(itemInCurrentTransaction.GetSellToVendorPrice());
            SpawnTransactionDialog(HeroDialogReason.HERODR_ShopTransaction, "Sell " + itemInCurrentTransaction.GetName() + " for " + dmUtilities.ConvertIntToCoinString(iPrice) + "?", Strings.Get("short_string_yes"), Strings.Get("short_string_no"));
        }

        private void SpawnTransactionDialog(HeroDialogReason reason, string strText, params string[] responses)
        {
            // The box has no instigator; it shows the item's sprite and is flagged as a shop
            // transaction box.
            dmDialogBox box = new dmDialogBox(null, strText, responses);
            box.instigatorSprites.Add(itemInCurrentTransaction.sprite);
            box.bItemShopTransactionDialogBox = true;
            dungeonMans.dialogReason = reason;
            SpawnDialog(box);
        }

        public void PlayerBuyFromMerchant()
        {
            dmItem item = itemInCurrentTransaction;
            // The price is recomputed at purchase time. If TransactionBetween refuses, the item
            // stays with the keeper and nothing changes.
            int iPrice = currentShopkeeper.ModifyItemSellToPlayerPrice(item.GetBuyFromVendorPrice());
            if (!TransactionBetween(dungeonMans, currentShopkeeper, iPrice, item.GetName()))
            {
                return;
            }
            currentShopkeeper.RemoveItemFromInventory(item, false);
            item.bNewItem = true;
            dungeonMans.AddItemToInventoryList(item);
            itemInCurrentTransaction = null;
            RefreshShopDisplayList(false);
        }

        /// <summary>
        /// The hero is credited, and the list is refilled from the hero's side since the hero sold
        /// from it.
        /// </summary>
        public void PlayerSellToMerchant()
        {
            dmItem item = itemInCurrentTransaction;
            int iPrice = currentShopkeeper.ModifyItemBuyFromPlayerPrice(item.GetSellToVendorPrice());
            dungeonMans.RemoveItemFromInventory(item, false);
            currentShopkeeper.AddItemToInventoryList(item);
            dungeonMans.iMoney += iPrice;
            AddStringToLog(dungeonMans.Name + " sells " + item.GetName() + " for " + dmUtilities.ConvertIntToCoinString(iPrice) + ".");
            dmAudio.PlayFX("pickup_coin");
            itemInCurrentTransaction = null;
            RefreshShopDisplayList(true);
        }

        public void PlayerStoreWargear()
        {
            // When the vault is full, a failure sound plays and the item stays with the hero.
            if (dmArmory.IsWargearStorageFull())
            {
                dmAudio.PlayUIFX("ui_failure");
                return;
            }
            dmItem item = itemInCurrentTransaction;
            dungeonMans.RemoveItemFromInventory(item, false);
            dmArmory.wargearStorage.Add(item);
            AddStringToLog(item.GetName() + " is stored in the wargear vault.");
            dmAudio.PlayUIFX("ui_confirm");
            itemInCurrentTransaction = null;
            RefreshShopDisplayList(true);
        }

        public void PlayerTakeWargear()
        {
            dmItem item = itemInCurrentTransaction;
            dmArmory.wargearStorage.Remove(item);
            item.bNewItem = true;
            dungeonMans.AddItemToInventoryList(item);
            AddStringToLog(dungeonMans.Name + " takes " + item.GetName() + " from the wargear vault.");
            dmAudio.PlayUIFX("ui_confirm");
            itemInCurrentTransaction = null;
            RefreshShopDisplayList(false);
        }

        // Refills the shop list from the hero's side (selling, storing) or the keeper's side
        // (buying, taking), keeping the cursor where it was.
        private void RefreshShopDisplayList(bool bHeroSide)
        {
            int iWasSelected = iSelectedInventoryItemIndex;
            if (bHeroSide)
            {
                currentShopkeeper.BuyFromPlayer(this);
            }
            else
            {
                FillInventoryListWithShopkeeperInventory(currentShopkeeper);
            }
            // The old cursor is clamped to the new list. Example: the cursor was 7 and 5 items
            // remain, so it becomes 4. An empty list gives Max(0, -1) = 0.
            iSelectedInventoryItemIndex = Math.Max(0, Math.Min(iWasSelected, displayInventoryList.Count - 1));
        }

        /// <summary>
        /// The hero pays iCost to the shopkeeper; false (and nothing paid) when the hero cannot
        /// afford it. strFor names what is paid for in the log.
        /// </summary>
        public bool TransactionBetween(dmHero hero, dmShopkeeper shopkeeper, int iCost, string strFor)
        {
            // Equal money is enough: 50 coins against a cost of 50 succeeds and leaves the hero
            // with 0.
            if (hero.iMoney < iCost)
            {
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }
            hero.iMoney -= iCost;
            shopkeeper.iMoney += iCost;
            dmAudio.PlayFX("pickup_coin");
            if (!string.IsNullOrEmpty(strFor))
            {
                AddStringToLog(hero.Name + " pays " + dmUtilities.ConvertIntToCoinString(iCost) + " for " + strFor + ".");
            }
            return true;
        }

        #endregion

        #region Overworld

        /// <summary>
        /// Builds a one-off gateway for the encounter data at loc and changes map through it, as the
        /// console's "soe" does.
        /// </summary>
        public void SpawnOutdoorEncounter(LocValue loc, string strEncounterData, OverworldEncounterStartCondition startCondition)
        {
            dmOutdoorAreaData generationData = (dmOutdoorAreaData)GetGenerationDataArchetype(strEncounterData);
            dmGateway gateway = (dmGateway)SpawnActorFromArchetype("default_gateway");
            gateway.levelName = dmUtilities.RollOnTable(generationData.strNamingTable);

            // When the encounter leaves a gateway on the map, the temporary gateway is replaced by
            // a placed entrance with a gazetteer entry. Its save name is the location name with
            // spaces turned into underscores, plus "_f_1".
            if (generationData.bLeaveGatewayOnMap)
            {
                gateway = theCurrentLevel.PlaceAreaEntranceForDataType(loc, strEncounterData);
                int iEntry = dmGazetteer.GenerateDungeonEntryForLocation(theCurrentLevel.GetTile(loc), theCurrentLevel.DetermineThreatFromLocation(loc), strEncounterData);
                GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(iEntry);
                gde.bNeedsToBeAddedToOverworld = true;
                gateway.levelName = gde.strLocationName;
                gateway.saveName = gateway.levelName.Replace(' ', '_') + "_f_1";
                gateway.sprite = theRenderer.GetSpriteByName(generationData.strOverworldGatewaySprite);
            }
            // Set when no gateway is left on the map.
            oe_LaunchNonUniqueOutdoorEncounter = !generationData.bLeaveGatewayOnMap;
            oe_startCondition = startCondition;

            // The gateway is neither saved nor drawn, and leads down to floor 1 at the threat of
            // loc. Making it the activated gateway with bChangeMapThisFrame sends the map change
            // through it.
            gateway.Location = loc;
            gateway.bDontSave = true;
            gateway.bDontDrawMe = true;
            gateway.areaGenerationData = strEncounterData;
            gateway.iDestinationFloor = 1;
            gateway.nextAreaThreat = theCurrentLevel.DetermineThreatFromLocation(loc);
            gateway.worldArchetypeToLoad = generationData.worldArchetype;
            gateway.direction = GatewayDirection.down;

            currentActivatedGateway = gateway;
            bChangeMapThisFrame = true;
        }

        // The "found a location" dialog was answered yes: go through the gateway it is about.
        public void EnterDiscoveredOverworldLocation()
        {
            // Without an activated gateway the yes does nothing.
            if (currentActivatedGateway == null)
            {
                return;
            }
            bNextAreaOnlyHasOneFloor = false;
            bChangeMapThisFrame = true;
            bUpdateWorldThisTick = true;
        }

        #endregion

        #region Turns, powers and items

        // Start of a round: every actor recovers (AP, regen, status ticks); each class decides
        // itself whether it takes part (idle monsters do not).
        public void RecoverAllGameActorsAP()
        {
            // The loop walks a copy, so EndOfTurnRecovery may add or remove actors without
            // breaking the iteration; actors marked for removal are skipped.
            foreach (dmActor actor in allActors.ToList())
            {
                if (!actor.bRemove)
                {
                    actor.EndOfTurnRecovery();
                }
            }
        }

        /// <summary>
        /// Drops a power that waits for an inventory item to work on. Its consumable is handled as
        /// when targeting is cancelled: spent if it was already under way, otherwise kept.
        /// </summary>
        public void FizzleChamberedItemPower()
        {
            // All item-effect selection state is cleared before the chambered consumable is dealt
            // with.
            bSelectInventoryItemForEffectMode = false;
            bShouldShowEquippedItemsInInventoryList = false;
            bOnlyShowUnidItemsInInventoryList = false;
            powerToUseOnSelectedItem = null;
            itemBeingUsedInActiveEffect = null;
            actorBeingUsedInActiveEffect = null;
            dungeonMans.chamberedSpecialPower = null;

            dmConsumable c = dungeonMans.chamberedConsumable;
            if (c != null)
            {
                if (c.bDestroyMeIfUsedOrCanceledBecauseIWasJustIdentified || c.iPowerListIndex > 1)
                {
                    dungeonMans.RemoveItemFromInventory(c, true);
                    AddStringToLog("^3" + c.GetName() + "^7 fizzles away.");
                }
                else
                {
                    c.iPowerListIndex = 0;
                }
                dungeonMans.chamberedConsumable = null;
            }
            PlayFizzleFX(dungeonMans.Location);
        }

        public void PlayFizzleFX(LocValue loc)
        {
            // The emitter may be null, in which case only the sound plays.
            dmEmitter emitter = SpawnEmitterFromArchetype("power_down_emitter");
            if (emitter != null)
            {
                emitter.Location = loc;
            }
            dmAudio.PlayFX("debuff_generic");
        }

        public void DropItemAtLocation(string strItemArchetype, LocValue loc)
        {
            // An archetype that spawns no item drops nothing.
            DropItemAtLocation(SpawnItemFromArchetype(strItemArchetype), loc);
        }

        public void DropItemAtLocation(dmItem item, LocValue loc)
        {
            if (item == null)
            {
                return;
            }
            // The item is wrapped in a standard_treasure actor and added to the tile.
            dmTreasure drop = (dmTreasure)SpawnActorFromArchetype("standard_treasure");
            drop.Location = loc;
            drop.AssignItem(item, loc);
            theCurrentLevel.AddObjectToTile(drop, loc.X, loc.Y);
        }

        #endregion

        #region Reports

        private const string kUploadURL = "http://www.feedback.example/upload_feedback.php";

        // Uploads the record book once per death or retirement, only with consent (phr.dmf); it
        // runs on a background thread and a failed upload ends there.
        public void GoPhoneHome()
        {
            if (!bAllowPhoneHome || bPhoneHomeSent)
            {
                return;
            }
            // The flag is set before the thread starts, so later calls in the same run send
            // nothing even if this upload fails. A background thread does not keep the process
            // alive at exit.
            bPhoneHomeSent = true;
            PhoneHomeThread = new Thread(() =>
            {
                try
                {
                    dmRecordBook.ExecutePhoneHome();
                }
                catch
                {
                }
            });
            PhoneHomeThread.IsBackground = true;
            PhoneHomeThread.Start();
        }

        /// <summary>
        /// Sends what the feedback form gathered (category, message, contact) to the same address
        /// and in the same way as the record book. An empty message sends nothing.
        /// </summary>
        public void SendFeedbackMessage(bool bEndGame)
        {
            string strMessage = mainMenu.strFeedbackMessage;
            if (string.IsNullOrEmpty(strMessage))
            {
                return;
            }
            // The category is "Game over" for end-of-game feedback, otherwise the selected
            // category. The report is one comma-separated header line followed by the message.
            string strCategory = (bEndGame || theRenderer.ui_bEndGameFeedback) ? "Game over" : theRenderer.ui_strFeedbackCategories[theRenderer.ui_iSelectedFeedbackType];
            string strReport = "DUNGEONMANS FEEDBACK," + strCategory + "," + strPlayerName + "," + mainMenu.strFeedbackEmail + ","
                + strVersionNumber + "," + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "\n" + strMessage + "\n";
            // The message is cleared before sending, so a repeated call sends nothing until new
            // text is typed.
            mainMenu.strFeedbackMessage = "";

            Thread feedbackThread = new Thread(() =>
            {
                // The report is written to a temp file with a tick-stamped name, posted as a file
                // upload, then deleted.
                string strFileName = Path.Combine(Path.GetTempPath(), "dungeonmans_feedback_" + DateTime.Now.Ticks + ".txt");
                try
                {
                    File.WriteAllText(strFileName, strReport);
                    WebClient wc = new WebClient();
                    wc.Headers.Add("Content-Type", "binary/octet-stream");
                    wc.UploadFile(kUploadURL, "POST", strFileName);
                    File.Delete(strFileName);
                }
                catch
                {
                }
            });
            feedbackThread.IsBackground = true;
            feedbackThread.Start();
        }

        #endregion

        #region Song and dance

        // Ends the running song and dance and starts the one queued behind it, if any.
        private void FinishSongAndDance()
        {
            // The mode is cleared before the queued scene starts, so that scene can set it again.
            bSongAndDanceMode = false;
            if (nextQueuedSongAndDance != SongAndDanceType.none)
            {
                SongAndDanceType next = nextQueuedSongAndDance;
                nextQueuedSongAndDance = SongAndDanceType.none;
                StartSongAndDance(next);
            }
        }

        private void DrawSongAndDanceBanner(string strText, float fAlpha, float fYPercent)
        {
            // Alpha is clamped to 0..1 and scaled to 0..255 in all four colour channels. The font
            // returns to the 18-point font afterwards.
            int iAlpha = (int)(255f * MathHelper.Clamp(fAlpha, 0f, 1f));
            theRenderer.BeginSpriteBatch();
            theRenderer.SetActiveFont(theRenderer.fontNyala48);
            theRenderer.DrawStringCentered(strText, new Vector2(theRenderer.fWindowXSize * 0.5f, theRenderer.fWindowYSize * fYPercent), new Color(iAlpha, iAlpha, iAlpha, iAlpha), -1);
            theRenderer.SetActiveFont(theRenderer.fontNyala18);
            theRenderer.EndSpriteBatch();
        }

        // First visit to a dungeon: its name fades in and out over four seconds.
        private void SongAndDance_NewDungeon()
        {
            if (fSongAndDanceTimer > 4.0f || theCurrentLevel == null)
            {
                FinishSongAndDance();
                return;
            }
            // Alpha is min(t, 4 - t), clamped to 1. Example: t = 0.5 gives 0.5, t = 2 gives full,
            // t = 3.5 gives 0.5.
            DrawSongAndDanceBanner(theCurrentLevel.GetAreaStringForTitleBar(), Math.Min(fSongAndDanceTimer, 4.0f - fSongAndDanceTimer), 0.25f);
        }

        // The fortress gate breaks: the screen shakes and turns pause for three seconds.
        private void SongAndDance_CastleGateDown()
        {
            // The shake, ducked music, sound and pause are started once, on the first frame of the
            // scene.
            if (!bCastleGateDownSongAndDanceStarted)
            {
                bCastleGateDownSongAndDanceStarted = true;
                camShakeTime += 1500.0;
                dmAudio.DuckMusic(0.5f);
                dmAudio.PlayFX("statue_break");
                gamePhase = GameTurnPhase.PauseGamePhase;
            }
            if (fSongAndDanceTimer > 3.0f)
            {
                bCastleGateDownSongAndDanceStarted = false;
                dmAudio.UnDuckMusic(2.0f);
                // Play resumes at RecoverAP only if nothing else changed the phase during the
                // pause.
                if (gamePhase == GameTurnPhase.PauseGamePhase)
                {
                    gamePhase = GameTurnPhase.RecoverAP;
                    theInput.ClearQueuedMovement();
                }
                FinishSongAndDance();
                return;
            }
            // The text fades in over the first half second (t * 2) and out over the last second (3
            // - t).
            DrawSongAndDanceBanner("The castle gate is down!", Math.Min(fSongAndDanceTimer * 2.0f, 3.0f - fSongAndDanceTimer), 0.3f);
        }

        /// <summary>
        /// The hero's body is thrown off while the screen goes dark; then the kill screen and the
        /// game-over choice: send feedback (end-of-game form) or go back to the main menu.
        /// </summary>
        private void SongAndDance_PlayerDied()
        {
            float fDelta = (float)frameDeltaTime;
            if (!bPlayerDeadSongAndDanceStarted)
            {
                // The first frame fades the music, drops any queued scene so nothing follows
                // death, and flings the body. The body gets a random sideways speed in -150..150
                // and an upward speed of 450 pixels per second.
                bPlayerDeadSongAndDanceStarted = true;
                bDeathScreenShown = false;
                nextQueuedSongAndDance = SongAndDanceType.none;
                dmAudio.FadeOut(2.0f);
                dmAudio.PlayFX("big_woosh");
                playerSpriteInPixelSpace = theRenderer.GetScreenSpaceFromWorldLocation(dungeonMans);
                vDeadCharacterMoveDirection = new Vector2((float)(dmUtilities.RandomDouble() * 300.0 - 150.0), -450f);
                dungeonMans.bDontDrawMe = true;
                theRenderer.ui_iMainGameMenuSelectedBox = 0;
                gamePhase = GameTurnPhase.PauseGamePhase;
            }

            if (fSongAndDanceTimer < 3.0f || bWaitingForPlayerToPressEnterOrSpace)
            {
                // Velocity moves the body each frame, with gravity adding 900 pixels per second
                // per second. The screen darkens to opaque over three seconds; for example, t =
                // 1.5 gives iDark 127.
                playerSpriteInPixelSpace += vDeadCharacterMoveDirection * fDelta;
                vDeadCharacterMoveDirection.Y += 900f * fDelta;
                int iDark = (int)(255f * Math.Min(1f, fSongAndDanceTimer / 3.0f));
                dmSprite body = dungeonMans.sprite;
                theRenderer.BeginSpriteBatch();
                theRenderer.DrawDebugTexture(new Rectangle(0, 0, (int)theRenderer.fWindowXSize, (int)theRenderer.fWindowYSize), new Color(0, 0, 0, iDark));
                // The body is drawn at double size, and the last argument alternates every sixth
                // of a second.
                theRenderer.DrawSpriteToScreenCoordinates(body, (int)playerSpriteInPixelSpace.X, (int)playerSpriteInPixelSpace.Y + 64 - body.Height * 2, body.Width * 2, body.Height * 2, ((int)(fSongAndDanceTimer * 6f) % 2) == 0);
                theRenderer.EndSpriteBatch();
                return;
            }

            // After the fall, the game UI is hidden and the kill screen with the game-over box is
            // drawn each frame. bDeathScreenShown then lets the input code read the choice.
            bHideGameUI = true;
            theRenderer.DrawKillScreen();
            theRenderer.BeginSpriteBatch();
            theRenderer.SetActiveFont(theRenderer.fontNyala24);
            theRenderer.Dialog_GameOver();
            theRenderer.SetActiveFont(theRenderer.fontNyala18);
            theRenderer.EndSpriteBatch();

            bDeathScreenShown = true;
        }

        // The kill screen's choice, read in Update (CheckControllerInputForGame) as a drawn frame can follow
        // several updates: send feedback (end-of-game form) or go back to the main menu.
        private void HandleDeathScreenInput()
        {
            List<ActionButton> actions = theInput.ExecutedActions;
            if (actions.Contains(ActionButton.Up) || actions.Contains(ActionButton.Down))
            {
                // There are only two choices, so Up or Down toggles between 0 and 1.
                theRenderer.ui_iMainGameMenuSelectedBox = 1 - theRenderer.ui_iMainGameMenuSelectedBox;
                dmAudio.PlayUIFX("ui_click_01");
            }
            if (!actions.Contains(ActionButton.Enter) && !actions.Contains(ActionButton.Select))
            {
                return;
            }

            dmAudio.PlayUIFX("ui_back_02");
            // All death state is cleared before branching, so the scene stops drawing.
            bPlayerDeadSongAndDanceStarted = false;
            bDeathScreenShown = false;
            bHideGameUI = false;
            bSongAndDanceMode = false;
            TurnOffAllDialogModes();
            mainMenu.InitMainMenu();
            // Choice 0 opens the end-of-game feedback form on its first page; choice 1 returns to
            // the main menu.
            if (theRenderer.ui_iMainGameMenuSelectedBox == 0)
            {
                theRenderer.ui_bEndGameFeedback = true;
                theRenderer.ui_iFeedbackWindowPage = 1;
                theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;
                mainMenu.strCurrentInputText = "";
                bSendFeedbackMode = true;
            }
            else
            {
                bShowMainMenu = true;
            }
        }

        #endregion
    }
}
