/*
 * Handles player input for the game's modal screens and for the pointer and targeting state. Each
 * Handle method reads this frame's theInput.ExecutedActions (the console also reads PressedKeys)
 * and changes selection indices kept on theRenderer and mode flags kept on dmGame; most of them
 * return as soon as they act, so later checks are skipped for that frame. The mode flags are
 * shared state: TurnOffAllDialogModes clears them, and the handlers and menu choices set single
 * flags back on. Text entry for the feedback form and the console goes through one shared buffer
 * on mainMenu: UpdateInputBox fills strCurrentInputText and can raise bInputBoxReadyForCollection,
 * which the handler consumes and resets. The pointer updates find the world tile under the mouse
 * or gamepad cursor, pick a MouseActionState for it and move the targeting icon. Power use checks
 * ownership, cost and movement before calling PrepareSpecialAttack.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Runs the two-page feedback dialog. Page 0 picks one of six feedback types with Up and
        /// Down, and the choice wraps around. Page 1 is a three-row form: row 0 edits the message,
        /// row 1 edits the email, and row 2 sends. The page and row indices live on theRenderer, so
        /// the drawing code reads the same values this handler writes.
        /// </summary>
        private void HandleFeedbackInput()
        {
            // In end-of-game feedback, Close sends at once and returns to the main menu. Otherwise
            // Close steps the page back, and reaching page 0 closes the dialog.
            if (theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                if (theRenderer.ui_bEndGameFeedback)
                {
                    SendFeedbackMessage(true);
                    TurnOffAllDialogModes();
                    bShowMainMenu = true;
                    return;
                }
                else
                {
                    // For the pages set in this method (0 and 1), Close always leaves feedback
                    // mode. Page 1 drops to 0, and page 0 drops to -1, which the check clamps back
                    // to 0, so page 0 is left ready for the next time the dialog opens.
                    theRenderer.ui_iFeedbackWindowPage--;
                    if (theRenderer.ui_iFeedbackWindowPage <= 0)
                    {
                        theRenderer.ui_iFeedbackWindowPage = 0;
                        this.bSendFeedbackMode = false;
                        dmAudio.PlayUIFX("ui_back_01");
                        return;
                    }
                }
            }

            if (theRenderer.ui_iFeedbackWindowPage == 0)
            {
                if (theInput.ExecutedActions.Contains(ActionButton.Enter) ||
                    theInput.ExecutedActions.Contains(ActionButton.Select))
                {
                    // Entering the form selects the message row and empties the shared input
                    // buffer. That buffer is also used by the console, so without this the form
                    // could open showing text typed somewhere else.
                    theRenderer.ui_iFeedbackWindowPage = 1;
                    theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;
                    this.mainMenu.strCurrentInputText = "";
                    dmAudio.PlayUIFX("ui_click_02");
                    return;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Up))
                {
                    // Up and Down only change the index here; the wrap below keeps it in range.
                    theRenderer.ui_iSelectedFeedbackType--;
                    dmAudio.PlayUIFX("ui_click_01");
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Down))
                {
                    theRenderer.ui_iSelectedFeedbackType++;
                    dmAudio.PlayUIFX("ui_click_01");
                }

                // The index wraps rather than clamps. Up from 0 gives -1, which becomes 5; Down
                // from 5 gives 6, which becomes 0. The valid types are therefore 0 to 5.
                if (theRenderer.ui_iSelectedFeedbackType < 0)
                {
                    theRenderer.ui_iSelectedFeedbackType = 5;
                }
                else if (theRenderer.ui_iSelectedFeedbackType >= 6)
                {
                    theRenderer.ui_iSelectedFeedbackType = 0;
                }
            }
            else
            {
                // The clamp further down keeps the row index in 0 to 2, so on page 1 the input box
                // is kept active and updated every frame, even on the send row.
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex < 3)
                {
                    this.mainMenu.bInputBoxActive = true;
                    this.mainMenu.UpdateInputBox(this);
                }

                // Each frame the live buffer is copied back into the field under the cursor, so
                // the stored field always matches what was typed. This copy runs before the row
                // can change, so the old row's text is saved before the buffer is swapped below.
                // Row 2 copies nothing.
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 0)
                {
                    this.mainMenu.strFeedbackMessage = this.mainMenu.strCurrentInputText;
                }
                else if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 1)
                {
                    this.mainMenu.strFeedbackEmail = this.mainMenu.strCurrentInputText;
                }
                

                // The row index before movement is kept so that a change of row can be detected
                // after clamping. Only arrow-key and numpad actions move between rows here.
                int iPreviousFeedbackIndex = theRenderer.ui_iSecondFeedbackPageWindowIndex;
                if (theInput.ExecutedActions.Contains(ActionButton.ArrowKey_Up) ||
                    theInput.ExecutedActions.Contains(ActionButton.Numpad_Up))
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex--;
                    dmAudio.PlayUIFX("ui_click_01");
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.ArrowKey_Down) ||
                    theInput.ExecutedActions.Contains(ActionButton.Numpad_Down))
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex++;
                    dmAudio.PlayUIFX("ui_click_01");
                }

                // Rows are clamped, not wrapped. Up on row 0 and Down on row 2 leave the index
                // where it was, so the change check below does nothing.
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex < 0)
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;
                }
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex > 2)
                {
                    theRenderer.ui_iSecondFeedbackPageWindowIndex = 2;
                }

                // When the row changes, the stored text of the new row is loaded into the shared
                // buffer, so typing continues that field instead of the previous row's text.
                // Moving onto row 2 leaves the buffer as it was.
                if (iPreviousFeedbackIndex != theRenderer.ui_iSecondFeedbackPageWindowIndex)
                {
                    if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 0)
                    {
                        this.mainMenu.strCurrentInputText = this.mainMenu.strFeedbackMessage;
                    }
                    if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 1)
                    {
                        this.mainMenu.strCurrentInputText = this.mainMenu.strFeedbackEmail;
                    }
                }

                // On the send row, sending is triggered either by Enter or Select or by a ready
                // flag that UpdateInputBox already raised this frame.
                if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 2)
                {
                    if (theInput.ExecutedActions.Contains(ActionButton.Enter) ||
                        theInput.ExecutedActions.Contains(ActionButton.Select))
                    {
                        this.mainMenu.bInputBoxReadyForCollection = true;
                    }

                    if (this.mainMenu.bInputBoxReadyForCollection)
                    {
                        // The flag is cleared before anything else so the message is not sent
                        // again on the next frame. Both indices are reset so that reopening the
                        // dialog starts on page 0, row 0.
                        this.mainMenu.bInputBoxReadyForCollection = false;
                        dmAudio.PlayUIFX("ui_back_01");
                        SendFeedbackMessage(false);
                        this.bSendFeedbackMode = false;
                        theRenderer.ui_iFeedbackWindowPage = 0;
                        theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;

                        // End-of-game feedback goes to the main menu after sending; otherwise only
                        // the feedback dialog closes.
                        if (theRenderer.ui_bEndGameFeedback)
                        {
                            TurnOffAllDialogModes();
                            bShowMainMenu = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Scrolls the area map by moving its anchor. Close, ShowMap and OpenGameMenu all exit the
        /// map. The direction actions add unit steps into d, and several can apply in one frame: Up
        /// together with UpLeft moves Y by -2. Each axis is then clamped on its own.
        /// </summary>
        private void HandleMapInput()
        {
            LocValue d = new LocValue(0, 0);
            if (theInput.ExecutedActions.Contains(ActionButton.Close) ||
                theInput.ExecutedActions.Contains(ActionButton.ShowMap) ||
                theInput.ExecutedActions.Contains(ActionButton.OpenGameMenu))
            {
                this.TurnOffAllDialogModes();
                return;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                d.Y--;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                d.Y++;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                d.X--;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                d.X++;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.UpLeft))
            {
                d.Y--;
                d.X--;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.UpRight))
            {
                d.Y--;
                d.X++;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.DownLeft))
            {
                d.Y++;
                d.X--;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.DownRight))
            {
                d.Y++;
                d.X++;
            }
            
            // The clamp works like this: with WorldSizeX at 200, an anchor X of 10 becomes 28, and
            // any X above 200 minus kMaxInventoryTabs is pulled down to that value. The Y axis
            // works the same way with a floor of 20.
            dungeonMans.drawAreaMapAnchor += d;
            if (dungeonMans.drawAreaMapAnchor.X < 28)
            {
                dungeonMans.drawAreaMapAnchor.X = 28;
            }
            else if (dungeonMans.drawAreaMapAnchor.X > (theCurrentLevel.WorldSizeX - kMaxInventoryTabs))
            {
                dungeonMans.drawAreaMapAnchor.X = (theCurrentLevel.WorldSizeX - kMaxInventoryTabs);
            }

            if (dungeonMans.drawAreaMapAnchor.Y < 20)
            {
                dungeonMans.drawAreaMapAnchor.Y = 20;
            }
            else if (dungeonMans.drawAreaMapAnchor.Y > (theCurrentLevel.WorldSizeY - kMaxInventoryTabs))
            {
                dungeonMans.drawAreaMapAnchor.Y = (theCurrentLevel.WorldSizeY - kMaxInventoryTabs);
            }
        }

        /** 
         * Options mode operates kind of differently to other modes - because while we're in options mode
         * for instance, we'd like the game to continue to go, so that the user can gauge changes they make
         * by looking at the battlefield go by.
         * But because of that... the code has to be structured differently.
         **/
        public void HandleOptionsInput()
        {


            // Close leaves options and writes the settings to disk straight away, so changes
            // persist even though the game keeps running underneath.
            if (theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                this.bOptionsMode = false;
                WriteSettingsToDisk();
                dmAudio.PlayUIFX("ui_back_02");
                return;
            }

            // The rows are laid out as follows: 0 is music volume, 1 is SFX volume, 2 up to
            // iLastOption minus 1 are entries of theRenderer.optionsList, iLastOption opens help,
            // iLastOption plus 1 only closes options, and iLastOption plus 2 quits. With four list
            // entries, iLastOption is 6: toggles sit on rows 2 to 5, help on 6, close on 7 and
            // quit on 8.
            int iLastOption = 2 + theRenderer.optionsList.Count;


            // Left and Right differ only in the direction of a volume change. On toggle rows both
            // call the same ToggleValue, and on the three action rows either arrow acts like
            // Enter.
            if (theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                if(theRenderer.ui_Options_SelectedOption == 0)
                {
                    // Music volume moves in steps of 10 per press; any limit on the result is up
                    // to dmAudio.
                    dmAudio.ChangeMusicVolume(-10);
                    dmAudio.PlayUIFX("ui_click_02");
                    return;
                }
                else if(theRenderer.ui_Options_SelectedOption == 1)
                {
                    dmAudio.ChangeSFXVolume(-10);
                    // After an SFX volume change, one of four game sounds is played so the new
                    // level can be heard. "1d4" is standard dice notation for a value from 1 to 4,
                    // and the default case plays nothing for any other result.
                    int result = dmUtilities.RollDice("1d4");
                    switch (result)
                    {
                        default:
                            break;

                        case 1:
                            dmAudio.PlayUIFX("weapon_1h_sword_hit");
                            break;

                        case 2:
                            dmAudio.PlayUIFX("monster_attack_bite");
                            break;

                        case 3:
                            dmAudio.PlayUIFX("pickup_armor");
                            break;

                        case 4:
                            dmAudio.PlayUIFX("weapon_bow_fire");
                            break;
                    }
                    return;
                }
                else if(theRenderer.ui_Options_SelectedOption > 1 &&
                    theRenderer.ui_Options_SelectedOption < iLastOption)
                {
                    // Option rows are shifted down by 2 to index optionsList. For example, row 3
                    // maps to entry 1.
                    int iOptionIndex = theRenderer.ui_Options_SelectedOption - 2;
                    theRenderer.optionsList[iOptionIndex].ToggleValue();
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == iLastOption)
                {
                    // Opens help and leaves options with the settings saved.
                    // Window_ClientSizeChanged is called directly with no sender or args, so
                    // whatever it derives from the window and settings is rebuilt after the write.
                    this.bHelpMode = true;
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    Window_ClientSizeChanged(null, null);
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == (iLastOption+1))
                {
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    Window_ClientSizeChanged(null, null);
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == (iLastOption+2))
                {
                    // From the main menu the quit row only closes options. In-game it opens a quit
                    // dialog. The hero's dialogReason is set to HERODR_QuitGame before the dialog
                    // is built, so the dialog's outcome can be tied to quitting.
                    if (this.bShowMainMenu)
                    {
                        this.bOptionsMode = false;
                        WriteSettingsToDisk();
                        Window_ClientSizeChanged(null, null);
                        return;
                    }

                    string[] dialogText = { "", "" };
                    this.dungeonMans.dialogReason = HeroDialogReason.HERODR_QuitGame;
                    dmDialogBox quitGameDialog = new dmDialogBox(this.dungeonMans, "", dialogText);
                    SpawnDialog(quitGameDialog);
                    // This path saves the settings but does not call Window_ClientSizeChanged,
                    // unlike the other ways out of options.
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    return;
                }
            }
            //right on the home row for WASD, too.
            else if (theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                if (theRenderer.ui_Options_SelectedOption == 0)
                {
                    dmAudio.ChangeMusicVolume(10);
                    dmAudio.PlayUIFX("ui_click_02");
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == 1)
                {
                    dmAudio.ChangeSFXVolume(10);

                    int result = dmUtilities.RollDice("1d4");
                    switch (result)
                    {
                        default:
                            break;

                        case 1:
                            dmAudio.PlayUIFX("weapon_1h_sword_hit");
                            break;

                        case 2:
                            dmAudio.PlayUIFX("monster_attack_bite");
                            break;

                        case 3:
                            dmAudio.PlayUIFX("pickup_armor");
                            break;

                        case 4:
                            dmAudio.PlayUIFX("weapon_bow_fire");
                            break;
                    }

                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption > 1 &&
                    theRenderer.ui_Options_SelectedOption < iLastOption)
                {
                    int iOptionIndex = theRenderer.ui_Options_SelectedOption - 2;
                    theRenderer.optionsList[iOptionIndex].ToggleValue();
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == iLastOption)
                {
                    this.bHelpMode = true;
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    Window_ClientSizeChanged(null, null);
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == (iLastOption + 1))
                {
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    Window_ClientSizeChanged(null, null);
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == (iLastOption + 2))
                {
                    if (this.bShowMainMenu)
                    {
                        this.bOptionsMode = false;
                        WriteSettingsToDisk();
                        Window_ClientSizeChanged(null, null);
                        return;
                    }

                    string[] dialogText = { "", "" };
                    this.dungeonMans.dialogReason = HeroDialogReason.HERODR_QuitGame;
                    dmDialogBox quitGameDialog = new dmDialogBox(this.dungeonMans, "", dialogText);
                    SpawnDialog(quitGameDialog);
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    return;
                }
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                // Up and Down move the cursor and return at once, so a Select pressed in the same
                // frame is ignored.
                theRenderer.ui_Options_SelectedOption--;
                dmAudio.PlayUIFX("ui_click_01");
                return;
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                theRenderer.ui_Options_SelectedOption++;
                dmAudio.PlayUIFX("ui_click_01");
                return;
            }

            // Enter and Select act only on the three action rows. On the volume and toggle rows
            // they do nothing, because those rows respond only to Left and Right.
            if (theInput.ExecutedActions.Contains(ActionButton.Select) ||
                theInput.ExecutedActions.Contains(ActionButton.Enter))
            {
                if (theRenderer.ui_Options_SelectedOption == iLastOption)
                {
                    this.bHelpMode = true;
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    Window_ClientSizeChanged(null, null);
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == (iLastOption + 1))
                {
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    Window_ClientSizeChanged(null, null);
                    return;
                }
                else if (theRenderer.ui_Options_SelectedOption == (iLastOption + 2))
                {
                    if (this.bShowMainMenu)
                    {
                        this.bOptionsMode = false;
                        WriteSettingsToDisk();
                        Window_ClientSizeChanged(null, null);
                        return;
                    }
                    string[] dialogText = { "", "" };
                    this.dungeonMans.dialogReason = HeroDialogReason.HERODR_QuitGame;
                    dmDialogBox quitGameDialog = new dmDialogBox(this.dungeonMans, "", dialogText);
                    SpawnDialog(quitGameDialog);
                    this.bOptionsMode = false;
                    WriteSettingsToDisk();
                    return;
                }
            }
        }

        /// <summary>
        /// Plays ui_confirm when the random integer is an exact multiple of 50 (zero and negative
        /// multiples included) and ui_click_02 otherwise. For evenly spread values that is about
        /// one press in fifty.
        /// </summary>
        public void SillyUslessOption()
        {
            int result = dmUtilities.RandomInt();
            if (result%50 == 0)
            {
                dmAudio.PlayUIFX("ui_confirm");
                return;
            }
            else
            {
                dmAudio.PlayUIFX("ui_click_02");
                return;
            }
        }

        public void OptionScreenShakeTest()
        {
            // Each call adds 200 to the remaining shake time, so calls stack: two quick calls give
            // 400 in the same units as camShakeTime.
            this.camShakeTime += 200;
        }

        /// <summary>
        /// Runs the console. Console or Close exits it. Down and Up walk the consoleCommands
        /// history into the shared input buffer. After that the input box updates, the console is
        /// drawn, and a committed line is echoed, parsed and cleared.
        /// </summary>
        private void HandleConsoleInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.Console) ||
                theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                this.bConsoleMode = false;
                return;
            }

            if (theInput.PressedKeys.Contains(Keys.Down))
            {
                iLastConsoleCommandCounter++;
                // Down wraps to entry 0 when it passes the end of the array or reaches the first
                // empty slot. For example, with ten slots and commands in 0 to 2, the counter
                // moves from 2 to 3, finds slot 3 empty and becomes 0. The length test comes first
                // so the null test never reads past the array.
                if (iLastConsoleCommandCounter >= consoleCommands.Length || consoleCommands[iLastConsoleCommandCounter] == null)
                {
                    iLastConsoleCommandCounter = 0;
                }
                if (consoleCommands[iLastConsoleCommandCounter] != null)
                {
                    this.mainMenu.strCurrentInputText = consoleCommands[iLastConsoleCommandCounter];
                }
                    
            }
            else if (theInput.PressedKeys.Contains(Keys.Up))
            {
                // Up does not wrap: at 0 it stays at 0 and shows the first stored command again.
                if (iLastConsoleCommandCounter > 0)
                {
                    iLastConsoleCommandCounter--;
                }
                if (consoleCommands[iLastConsoleCommandCounter] != null)
                {
                    this.mainMenu.strCurrentInputText = consoleCommands[iLastConsoleCommandCounter];
                }
            }

            // The buffer is updated after history recall, so a recalled command can be edited or
            // committed in the same frame.
            this.mainMenu.UpdateInputBox(this);
            // Console drawing is called from here, after this frame's input changes, so the screen
            // shows the current buffer.
            theRenderer.DrawConsole(this, this.consoleMessages);
            if (this.mainMenu.bInputBoxReadyForCollection)
            {
                // The line is echoed before it is parsed, so it appears in the console ahead of
                // anything the parse adds.
                this.AddStringToConsole(this.mainMenu.strCurrentInputText);
                this.ParseConsoleCommand(this.mainMenu.strCurrentInputText);
                this.mainMenu.bInputBoxReadyForCollection = false;
                // The box stays active and empty, ready for the next command, without reopening
                // the console.
                this.mainMenu.bInputBoxActive = true;
                this.mainMenu.strCurrentInputText = "";
            }
        }

        /// <summary>
        /// Handles the in-game menu, laid out as a grid three boxes wide: Up and Down move by 3,
        /// Left and Right by 1. Valid boxes are 0 to 7, except 6. Select or Enter closes the other
        /// modes and opens the screen for the chosen box.
        /// </summary>
        private void HandleMainGameMenuInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.Select) ||
                theInput.ExecutedActions.Contains(ActionButton.Enter))
            {
                TurnOffAllDialogModes();
                // TurnOffAllDialogModes clears bGameMenuIsOpen, so the flag is set again
                // afterwards. Boxes with no case here, such as 4, close the other modes and keep
                // only this flag.
                bGameMenuIsOpen = true;
                switch (theRenderer.ui_iMainGameMenuSelectedBox)
                {
                    case 0:
                        //feedback
                        bSendFeedbackMode = true;
                        break;

                    case 1:
                        TurnOffAllDialogModes();
                        this.bShowMasteriesMode = true;   
                        theUIFrames.skillsAndMasteriesPanel.OpenAndSlideOut();
                        break;

                    case 2:
                        this.bAreaMapMode = true;
                        // The area map starts anchored on the hero. HandleMapInput clamps the
                        // anchor on the first scroll.
                        this.dungeonMans.drawAreaMapAnchor = dungeonMans.Location;
                        break;

                    case 3:
                        //Inventory boss mode
                        this.OpenInventoryPanel();                       
                        break;

                    case 5:
                        this.bInventoryMode = true;
                        break;

                    case 7:
                        this.bSelectPowerMode = true;
                        break;
                }
                dmAudio.PlayUIFX("ui_back_02");
                return;
            }
            else if (theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                TurnOffAllDialogModes();
                dmAudio.PlayUIFX("ui_back_02");
                return;
            }

            int prevSelected = theRenderer.ui_iMainGameMenuSelectedBox;
            if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                theRenderer.ui_iMainGameMenuSelectedBox -= 3;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                theRenderer.ui_iMainGameMenuSelectedBox += 3;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                theRenderer.ui_iMainGameMenuSelectedBox -= 1;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                theRenderer.ui_iMainGameMenuSelectedBox += 1;
            }

            int currSelected = theRenderer.ui_iMainGameMenuSelectedBox;
            // Moves that leave the grid or land on box 6 are undone and play ui_click_02. For
            // example, Down from 5 gives 8, which is reverted to 5; Down from 3 gives 6, which is
            // reverted to 3. Right from 2 reaches 3, because the boxes are numbered row by row.
            if (currSelected>7 || currSelected<0 ||
                currSelected == 6)
            {
                theRenderer.ui_iMainGameMenuSelectedBox = prevSelected;
                dmAudio.PlayUIFX("ui_click_02");
            }
            else
            {
                // A move plays a click only when it changes the box, so a frame with no movement
                // stays silent.
                if(prevSelected != currSelected)
                    dmAudio.PlayUIFX("ui_click_01");
            }
            
        }

        /// <summary>
        /// Runs the drinkables list. A false return from GetInventoryKeyPresses closes the mode,
        /// and ShowDrinkables closes it like a toggle. A selection uses the chosen consumable and
        /// closes the mode even when the index was past the end of the list.
        /// </summary>
        private void HandleDrinkablesInput(GameTime gameTime)
        {
            bool bMadeSelection = false;

            if (!this.GetInventoryKeyPresses(ref bMadeSelection))
            {
                this.bDrinkablesMode = false;
                return;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.ShowDrinkables))
            {
                this.bDrinkablesMode = false;
                return;
            }

            else if (bMadeSelection)
            {
                // The index is checked against the displayed list before the holder is read; null
                // holders and null items are skipped.
                if (iSelectedInventoryItemIndex < displayInventoryList.Count)
                {
                    dmInventoryListItemHolder holder = displayInventoryList[iSelectedInventoryItemIndex];
                    if (holder != null)
                    {
                        dmConsumable selectedConsumable = (dmConsumable)holder.myItem;
                        if (selectedConsumable != null)
                        {
                            dungeonMans.UseConsumable(selectedConsumable, this);
                        }
                    }
                }
                this.bDrinkablesMode = false;
                return;
            }
        }
        /// <summary>
        /// Handles the shop list. A selection is stored in itemInCurrentTransaction before a dialog
        /// spawns, and currentTransactionType decides whether that is the buy, sell, store-wargear
        /// or take-wargear dialog. For any other transaction type nothing spawns and shop mode
        /// stays open.
        /// </summary>
        private void HandleShopInput(GameTime gameTime)
        {
            bool bMadeSelection = false;


            if (!this.GetInventoryKeyPresses(ref bMadeSelection))
            {
                this.bShopMode = false;
                return;
            }


            if (bMadeSelection)
            {
                this.itemInCurrentTransaction = displayInventoryList[iSelectedInventoryItemIndex].myItem;
                if (this.currentTransactionType == TransactionType.TRANSTYPE_PlayerBuyFromMerchant)
                {
                    SpawnBuyFromMerchantDialog();
                    return;
                }
                else if (this.currentTransactionType == TransactionType.TRANSTYPE_PlayerSellToMerchant)
                {
                    SpawnSellToMerchantDialog();
                    return;
                }
                else if (this.currentTransactionType == TransactionType.TRANSTYPE_StoreWargear)
                {
                    SpawnStoreWargearDialog();
                    return;
                }
                else if (this.currentTransactionType == TransactionType.TRANSTYPE_TakeWargear)
                {
                    SpawnTakeWargearDialog();
                    return;
                }
            }
        }


        /// <summary>
        /// Finishes an effect that was waiting for an item to be picked. The pick mode is turned
        /// off first, then powerToUseOnSelectedItem runs on the item. The source passed is
        /// itemBeingUsedInActiveEffect when it is set, otherwise actorBeingUsedInActiveEffect. A
        /// null item means the pick was cancelled, and the power is still run with that null. The
        /// power and the source item are cleared afterwards so a later pick cannot reuse them.
        /// </summary>
        public void ExecuteEffectOnThisItem(dmItem thisItem)
        {
            this.bSelectInventoryItemForEffectMode = false;

            if (itemBeingUsedInActiveEffect != null)
            {
                this.powerToUseOnSelectedItem.ExecuteSpecialPowerOnItem(thisItem, this.dungeonMans, itemBeingUsedInActiveEffect);
            }
            else
            {
                this.powerToUseOnSelectedItem.ExecuteSpecialPowerOnItem(thisItem, this.dungeonMans, this.actorBeingUsedInActiveEffect);
            }
            

            this.powerToUseOnSelectedItem = null;
            itemBeingUsedInActiveEffect = null;
        }

        private void HandlePickAnItemFromInventoryToApplyEffectTo()
        {
            bool bMadeSelection = false;

            if (!this.GetInventoryKeyPresses(ref bMadeSelection))
            {
                // Cancelling does not just close the list: it routes a null item through the power
                // so the effect can handle the cancel itself.
                ExecuteEffectOnThisItem(null);
                return;
            }


            if (bMadeSelection)
            {
                // A selection outside the list is ignored and the pick mode stays open.
                if (iSelectedInventoryItemIndex >= this.displayInventoryList.Count() ||
                    iSelectedInventoryItemIndex < 0)
                    return;
                dmItem thisItem = this.displayInventoryList[iSelectedInventoryItemIndex].myItem;
                ExecuteEffectOnThisItem(thisItem);
            }
        }

        /// <summary>
        /// Resolves what the targeting icon points at. If the icon is off the level (GetTile
        /// returns null), it snaps back to the hero and nothing is chosen. Otherwise the first
        /// creature among the tile's contents wins, and objects that are not creatures are skipped.
        /// With no creature, a null actor and the tile location are still passed, so the hero can
        /// act on an empty spot.
        /// </summary>
        private void ProcessTargetSelection()
        {
            dmCreature targetedActor = null;

            if (targetingIcon == null)
                return;

            WorldTile tile = theCurrentLevel.GetTile(targetingIcon.Location);

            if (tile == null)
            {
                this.targetingIcon.Location = dungeonMans.Location;
                return;
            }


            foreach (dmActor actor in tile.ContainedObjects())
            {
                if (actor != null && actor is dmCreature)
                {
                    targetedActor = (dmCreature)actor;
                    break;
                }
            }

            dungeonMans.ProcessSelectedActor(targetedActor, tile.Location, this);
        }

        /// <summary>
        /// Clears every modal flag so that exactly no dialog is open. The new-item markers are
        /// cleared only if the inventory was open, and that check must run before bInventoryMode is
        /// reset. The skills panel is also slid shut, and any queued movement input is dropped.
        /// </summary>
        public void TurnOffAllDialogModes()
        {
            this.bOptionsMode = false;
            this.bHelpMode = false;
            this.bQuestLogMode = false;
            this.bDialogBoxMode = false;
            if(bInventoryMode && this.dungeonMans!=null)
                this.dungeonMans.ClearNewStatusFromInventoryItems();
            this.bInventoryMode = false;
            this.bDrinkablesMode = false;
            this.bShouldShowEquippedItemsInInventoryList = false;
            this.bAreaMapMode = false;
            this.bShopMode = false;
            this.bMuseumItemMode = false;
            this.bArmoryMode = false;
            this.bCraftItemMode = false;
            this.bShowMasteriesMode = false;
            this.bSelectPowerMode = false;
            this.bDrawMainInGameMenu = false;
            this.bSendFeedbackMode = false;
            this.bDrawMainInGameMenu = false;
            this.bSpendProofsMode = false;
            this.bGenericHowManyMode = false;
            this.bMoveShardsMode = false;
            bGameMenuIsOpen = false;
            this.theUIFrames.skillsAndMasteriesPanel.CloseAndSlideIn();
            theInput.ClearQueuedMovement();
        }

        public Microsoft.Xna.Framework.Color GetSelectedTileColor()
        {
            if (targetingIcon != null)
                return targetingIcon.GetSelectedTileColor();

            // With no targeting icon, the selected-tile tint falls back to plain white.
            return Color.White;
        }

        public void EnterSpendProofsMode()
        {
            this.bSpendProofsMode = true;
            // The dialog is filled from the hero's stats when the mode is entered, so it shows the
            // values as they are at that moment.
            this.spendProofsDialog.FillWithHeroStats(this.dungeonMans);
        }

        public void EnterMoveShardsMode(dmActor shardOrb)
        {
            this.bMoveShardsMode = true;
            this.moveShardDialog.AssignOrb(shardOrb);
        }
        
        /// <summary>
        /// Picks the cursor icon for the gamepad's move target, unless the gamepad icon is hidden.
        /// An empty tile shows the onestep icon, or the move icon in run mode. Any other tile gets
        /// the best icon for its contents, with false as the second argument, while the mouse path
        /// passes true.
        /// </summary>
        private void UpdateGamepadIconState()
        {
            if (theInput.bHideGamepadIcon)
                return;

            WorldTile theGamepadMoveTile = theCurrentLevel.GetTile((LocValue)theInput.vGamepadMoveLoc);
            if (theGamepadMoveTile.IsEmpty())
            {
                if (theInput.bGamepadRunMode == false)
                {
                    theInput.SetMouseIconState(MouseActionState.onestep);
                }
                else
                {
                    theInput.SetMouseIconState(MouseActionState.move);
                }
                return;
            }
            theInput.SetMouseIconState(theInput.ReturnBestIconForTileContents(theGamepadMoveTile, false));            
        }

        /// <summary>
        /// Picks the mouse cursor icon and keeps the targeting icon under the mouse. A UI frame
        /// under the mouse decides the icon first; with no level, or a tile off the level, the
        /// melee icon is used. Otherwise a chambered power, a ranged attack, an empty tile (one
        /// step or a longer move, by adjacency) or the tile's contents decide the icon.
        /// </summary>
        private void UpdateMouseIconState()
        {
            if (theInput.bHideMouse)
            {
                // When the mouse is hidden, the icon is removed only for mouse-look targeting, so
                // keyboard-driven targeting survives.
                if (this.dungeonMans.targetReason == TargetingReason.TR_MouseLook)
                {
                    RemoveTargetingIcon();
                }
                return;
            }

            //the actor's default targeting mode should be 'mouselook'
            if (dungeonMans.targetReason == TargetingReason.TR_Look)
            {
                // Plain look is turned into mouse look, so the final check in this method keeps it
                // as mouse look.
                dungeonMans.targetReason = TargetingReason.TR_MouseLook;
            }

            bool bIsTargetingRangedAttack
                = dungeonMans.targetReason == TargetingReason.TR_RangedAttack;

            //Is there a UI MouseFrame covering the screen right now?
            if (theInput.activeMouseFrame != null)
            {
                theInput.SetMouseIconState(theInput.activeMouseFrame.GetDesiredMouseState());
            }
            else if(theCurrentLevel == null)
            {
                theInput.SetMouseIconState(MouseActionState.melee);
            }
            else
            {
                this.mouseLocInWorld = theRenderer.GetLocValueFromScreenCoordinates(theInput.vMousePosition);
                
                //cache the location of our targeting for frame transitions to use.
                this.lastFrameMouseLocForTargeting = this.mouseLocInWorld;

                WorldTile prevMouseTile = this.mouseTile;

                this.mouseTile = theCurrentLevel.GetTile(mouseLocInWorld);

                // The hover timer restarts when the tile under the mouse changes and builds up
                // while it stays put. For example, three frames on one tile with a frameDeltaTime
                // of 0.016 give 0.048.
                if(prevMouseTile != this.mouseTile)
                {
                    this.fTileMouseoverTimer = 0;
                }
                else
                {
                    this.fTileMouseoverTimer += (float)this.frameDeltaTime;
                }


                if (mouseTile == null)
                {
                    theInput.SetMouseIconState(MouseActionState.melee);
                }
                else
                {

                    // A chambered power takes priority: it shows the useskill icon, moves or
                    // creates the icon, and checks the tile's validity. It then returns before the
                    // targetReason update below.
                    if (this.dungeonMans.chamberedSpecialPower != null)
                    {
                        theInput.SetMouseIconState(MouseActionState.useskill);
                        if (targetingIcon == null)
                        {
                            CreateTargetingIcon(mouseLocInWorld);
                        }
                        else
                        {
                            targetingIcon.Location = mouseLocInWorld;
                        }
                        CheckTargetingTileValidty();
                        return;
                    }
                    else if(bIsTargetingRangedAttack)
                    {
                        // Ranged targeting only changes the cursor icon; the targeting icon is
                        // still created or moved below.
                        theInput.SetMouseIconState(MouseActionState.ranged);
                    }
                    else if(mouseTile.IsEmpty())
                    {
                        //definately not targeting an interactable item in their line loss.
                        if (this.dungeonMans.Location.IsAdjacentTo(mouseTile.Location, true))
                        {
                            theInput.SetMouseIconState(MouseActionState.onestep);
                        }
                        else
                        {
                            theInput.SetMouseIconState(MouseActionState.move);
                        }
                    }
                    else
                    {
                        theInput.SetMouseIconState(theInput.ReturnBestIconForTileContents(mouseTile, true));                        
                    }

                    //also, create a targeting icon, if there isn't one yet.
                    if (this.targetingIcon == null)
                    {
                        CreateTargetingIcon(mouseLocInWorld);
                    }
                    else
                    {
                        //update it's position.
                        this.targetingIcon.Location = mouseLocInWorld;
                    }

                    //but also, if we WERE showing lookinfo, and turned ShowTargeting off
                    //...we can turn it back on now.
                    if (this.dungeonMans.targetReason == TargetingReason.TR_None
                        || this.dungeonMans.targetReason == TargetingReason.TR_MouseLook)
                    {
                        this.dungeonMans.targetReason = TargetingReason.TR_MouseLook;
                    }

                }
            }
        }

        /// <summary>
        /// Hops the targeting icon to the nearest targetable creature in the given direction. The
        /// search starts from the icon, or from the hero if there is no icon. A creature counts
        /// only if it lies strictly on the chosen side on one axis; for CD_E from (5,5), a creature
        /// at (3,5) is skipped. The smallest FlatTileDistanceFrom wins, and on a tie the first
        /// found is kept. Only the four cardinal directions match. When nothing matches, newLoc
        /// stays at the start, so the icon does not move, and without an icon nothing moves at all.
        /// </summary>
        private void SelectNextTargetFromDirection(CompassDirection dir)
        {
            if (this.creaturesDungeonmansCanTarget == null)
            {
                return;
            }

            LocValue currentLoc = this.dungeonMans.Location;
            if (targetingIcon != null)
            {
                currentLoc = targetingIcon.Location;
            }

            LocValue newLoc = currentLoc;

            int winningDist = int.MaxValue;
            bool satisfiedDir = false;
            foreach (dmCreature c in this.creaturesDungeonmansCanTarget)
            {
                satisfiedDir = false;
                // 1. Is the creature in the right direction?
                if (dir == CompassDirection.CD_E
                    && c.Location.X > currentLoc.X)
                {
                    satisfiedDir = true;
                }
                else if (dir == CompassDirection.CD_N
                    && c.Location.Y < currentLoc.Y)
                {
                    satisfiedDir = true;
                }
                else if (dir == CompassDirection.CD_W
                    && c.Location.X < currentLoc.X)
                {
                    satisfiedDir = true;
                }
                else if (dir == CompassDirection.CD_S
                    && c.Location.Y > currentLoc.Y)
                {
                    satisfiedDir = true;
                }

                if (satisfiedDir && (c.Location.FlatTileDistanceFrom(currentLoc) < winningDist))
                {
                    winningDist = c.Location.FlatTileDistanceFrom(currentLoc);
                    newLoc = c.Location;
                }
            }

            if (targetingIcon != null)
            {
                //if we found a new loc... move the targeting icon.
                targetingIcon.Location = newLoc;
            }
        }

        /// <summary>
        /// Target hopping applies only in targeting mode. It is always on for ranged attacks, and
        /// for a chambered power it follows that power's bUseTargetHopping; in every other case it
        /// is off.
        /// </summary>
        public bool ShouldDoTargetHopping()
        {
            if (this.bTargetingMode == false)
                return false;

            if (this.dungeonMans.targetReason == TargetingReason.TR_RangedAttack)
            {
                return true;
            }

            if(this.dungeonMans.chamberedSpecialPower != null)
            {
                return this.dungeonMans.chamberedSpecialPower.bUseTargetHopping;
            }

            return false;
        }

        /// <summary>
        /// Returns false when the archetype name has no generation data. Otherwise it looks up the
        /// archetype, lets the hero swap in its own version or a default, and passes the result to
        /// the overload below.
        /// </summary>
        public bool TryUsingHeroPower(string strPowerArc)
        {
            if (!CheckExistsGenerationData(strPowerArc))
                return false;

            dmSpecialPower p = (dmSpecialPower)GetGenerationDataArchetype(strPowerArc);
            p = this.dungeonMans.GetSpecialPowerOrUseDefault(p);
            return TryUsingHeroPower(p);
        }

        /// <summary>
        /// Checks a power in this order: the hero must have it among its usable powers (matched by
        /// ArchetypeName), must be able to pay its casting cost, and for Dash or Jump must be able
        /// to move. Each failure plays ui_failure and returns false. True only means
        /// PrepareSpecialAttack was called; whatever targeting or resolution follows is handled
        /// there.
        /// </summary>
        public bool TryUsingHeroPower(dmSpecialPower p)
        {
            

            bool bSuccess = false;


            //make sure the actor has it in their powers list, at all!
            List<dmSpecialPower> usablePowers = this.dungeonMans.GetUsablePowers();
            bool bContainsPower = false;
            foreach (dmSpecialPower check in usablePowers)
            {
                if (check.ArchetypeName == p.ArchetypeName)
                {
                    bContainsPower = true;
                }
            }

            if (!bContainsPower)
            {
                this.AddStringToLog("");
                dmAudio.PlayUIFX("ui_failure"); 
                return false;
            }

            //check to see if hero can afford to use the power
            if (!p.CanPayCastingCost(this.dungeonMans))
            {
                this.dungeonMans.PrintCantAffordCastMessages(p);
                dmAudio.PlayUIFX("ui_failure"); 
                return false;
            }

            //check to see if the hero can safely use a movement power
            if (p.powerMoveType == SpecialMovementType.Dash ||
                p.powerMoveType == SpecialMovementType.Jump)
            {
                if (!this.dungeonMans.CanMove())
                {
                    this.AddStringToLog("^1" + p.strPowerName + "");
                    dmAudio.PlayUIFX("ui_failure"); 
                    return false;
                }
            }

            // Only the archetype name is passed, with null as the last argument, so the hero
            // prepares the attack from its own copy of the power.
            this.dungeonMans.PrepareSpecialAttack(this, p.ArchetypeName, null);
            bSuccess = true;
            return bSuccess;
        }
    }
}
