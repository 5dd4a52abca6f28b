/*
 * Runs the title and character-creation menus as a per-frame state machine. UpdateMainMenu is
 * called once a frame: it loads the save-slot summaries on first use, then dispatches on
 * eMainMenuState to one Screen_ method, which both draws and reads that frame's input. Screens
 * move on by assigning eMainMenuState. A new hero passes through name entry, stat rolling, class,
 * perks and sprite before gameplay starts. Most screens share one cursor (iMainMenuSelect), the
 * input-box flags and a three-second ready countdown. InitMainMenu must run before gameplay begins
 * so that the next visit restarts at the preview screen and reads the save slots again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;



namespace DungeonMans
{
    /// <summary>
    /// One instance serves every menu screen. Each field keeps its value between frames, so a
    /// screen resumes where it left off until some method resets it.
    /// </summary>
    public class dmMainMenuInterface
    {
        /// <summary>
        /// Highest hero sprite number used by OLD_Screen_ChooseSprite. Sprites are numbered from 1
        /// to this value, and the last one stays hidden until the alchemist unlock count reaches 3.
        /// </summary>
        public const int MAX_HERO_SPRITES = 14;


        /// <summary>
        /// Every value except MMS_WorldSelection and MMS_Done has a case in UpdateMainMenu. A frame
        /// in either of those two states only begins and ends menu drawing.
        /// </summary>
        public enum MainMenuState
        {
            MMS_MainTitle,
            MMS_EnterName,
            MMS_Credits,
            MMS_RollStats,
            MMS_ChooseClass,
            MMS_ChoosePerks,
            MMS_ChooseSprite,
            MMS_DataCruncherMain,
            MMS_DataCruncherEconomy,
            MMS_DataCruncherMonsters,
            MMS_DataCruncherCharacter,
            MMS_DataCruncherHallOfFame,
            /// <summary>
            /// UpdateMainMenu dispatches this state to Screen_GenerateNewWorld, where the player
            /// types a world name.
            /// </summary>
            MMS_WorldGeneration,
            MMS_WaitForWorld,
            MMS_WorldSelection,
            MMS_SelectGameToLoad,
            MMS_SelectNewAcademySlot,
            MMS_CharacterRejected,
            MMS_HowToPlay,
            /// <summary>
            /// Starting state set by InitMainMenu, so each freshly reset menu opens on the preview
            /// screen.
            /// </summary>
            MMS_PreviewAlert,
            MMS_Options,
            MMS_Done
        };

        public Keys[] keymap;
        /// <summary>
        /// Text typed so far into the shared input box. UpdateInputBox edits it, and the name and
        /// world screens take it and clear it.
        /// </summary>
        public string strCurrentInputText = "";
        public string strFeedbackMessage;
        public string strFeedbackEmail;
        /// <summary>
        /// Message explaining a rejected name. Screen_EnterName sets it; Close, empty input and the
        /// rejected-character screen clear it.
        /// </summary>
        public string strErrorText = "";

        /// <summary>
        /// Perks still to pick during creation. Screen_ChoosePerks moves on to sprite choice when
        /// this reaches zero, so the value InitMainMenu sets is the number of perks each new hero
        /// receives.
        /// </summary>
        public int iPerksLeft = 2;

        /// <summary>
        /// One-based sprite number for OLD_Screen_ChooseSprite. It wraps between 1 and
        /// MAX_HERO_SPRITES.
        /// </summary>
        public int iSpriteSelection = 1;

        /// <summary>
        /// Handshake with UpdateInputBox. A screen sets bInputBoxActive each frame. Select clears
        /// it and sets bInputBoxReadyForCollection, and the screen clears that flag once it has
        /// taken the text.
        /// </summary>
        public bool bInputBoxActive;
        public bool bInputBoxReadyForCollection;
        /// <summary>
        /// Set when the player is sent to name entry for a world that has no hero yet.
        /// </summary>
        public bool bNewGame;
        /// <summary>
        /// False until ReadInSaveData has filled loadableHeroes. UpdateMainMenu reads the slots
        /// once while it is false, and InitMainMenu clears it to force a fresh read on the next
        /// visit.
        /// </summary>
        public bool bStartDataHasBeenLoaded;

        /// <summary>
        /// Shared by the launch dialog, the slot screen and both sprite screens. Once set,
        /// fReadyToGoTimer counts down from 3 seconds by frame time, confirm input is ignored, and
        /// gameplay starts when the timer runs out.
        /// </summary>
        public bool bGameLoadedReadyToGo;
        public float fReadyToGoTimer;

        public Vector2 vInputBoxLocation;

        /// <summary>
        /// Save summaries. ReadInSaveData fills exactly three entries indexed by slot, with null
        /// for a slot that has no world. ReadInAllSaveNames replaces the array with one entry per
        /// world that has a hero.
        /// </summary>
        public loadableWorldData[] loadableHeroes;
        /// <summary>
        /// Set by ReadInSaveData when any slot holds data. It gates the load option on the title
        /// and decides the title's starting selection.
        /// </summary>
        public bool bCanLoadGame = false;

        // This is where I get to put things that I want to classes to have during character gen.
        public dmCharacterClass selectedClass;
        /// <summary>
        /// Perk chosen in the list box. Screen_ChoosePerks removes it from the list and assigns it
        /// on confirm, then sets this back to null.
        /// </summary>
        public dmPerk selectedPerk;
        /// <summary>
        /// Twenty rolled values, four per selectable row on the stats screen. Null means a fresh
        /// set is rolled on the next visit to that screen.
        /// </summary>
        public int[] statRolls;
        /// <summary>
        /// Creation-time perks not yet taken. Null means Screen_ChoosePerks rebuilds the list from
        /// the game's archetypes.
        /// </summary>
        public List<dmObject> unchosenPerkList;

        /// <summary>
        /// Cursor shared by all screens, each applying its own range: 0 to 2 for save slots, 0 to 5
        /// for stats, 0 or 1 in yes/no dialogs, and an index into heroSpriteData on the sprite
        /// screen. A screen entered with a leftover value starts from that value.
        /// </summary>
        public int iMainMenuSelect;
        /// <summary>
        /// Row on the final creation screen: 0 chooses the sprite, 1 chooses the gender.
        /// </summary>
        public int iFinalizeCharacterSelectRow;

        /// <summary>
        /// Each flag puts a yes/no dialog over the current screen. While one is set, that dialog
        /// takes the frame's input instead of the screen.
        /// </summary>
        public bool bAboutToRejectCandidate;
        public bool bAboutToLaunchSavedGame;
        public bool bAboutToEraseAcademy;

        /// <summary>
        /// Stops the title track from restarting every frame. InitMainMenu clears it so the track
        /// plays again on the next menu visit.
        /// </summary>
        public bool bMainMusicStarted;
        /// <summary>
        /// Seconds spent on the preview screen; the prompt to continue appears after 5.
        /// </summary>
        public float fPreviewTimer;

        public MainMenuState eMainMenuState;

        /// <summary>
        /// Starts from the same state InitMainMenu sets, so a new menu opens on the preview screen.
        /// </summary>
        public dmMainMenuInterface()
        {
            InitMainMenu();
        }

        /// <summary>
        /// Resets creation progress and dialogs and returns to the preview screen. Clearing
        /// bStartDataHasBeenLoaded makes the next UpdateMainMenu read the save slots again.
        /// Clearing statRolls and unchosenPerkList makes the next hero roll new stats and rebuild
        /// its perk list.
        /// </summary>
        public void InitMainMenu()
        {
            statRolls = null;
            iPerksLeft = 2;
            unchosenPerkList = null;
            iSpriteSelection = 1;
            iMainMenuSelect = 0;
            bInputBoxActive = false;
            bGameLoadedReadyToGo = false;
            bAboutToLaunchSavedGame = false;
            bAboutToRejectCandidate = false;

            eMainMenuState = MainMenuState.MMS_PreviewAlert;

            loadableHeroes = null;
            bStartDataHasBeenLoaded = false;
            bMainMusicStarted = false;
        }

        /// <summary>
        /// Returns false if the text contains any character Windows forbids in file names, or a
        /// period or comma. For example "My World" passes and "a.b" fails. An empty string passes,
        /// and Screen_GenerateNewWorld then replaces it with a rolled name.
        /// </summary>
        public bool CheckStringForValidity(string strCheck)
        {
            char[] illegalChars = new char[] 
            { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '.', '*', ',' };
            foreach (char chCheck in illegalChars)
            {
                if (strCheck.Contains<char>(chCheck))
                {
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Moves the shared cursor by one per Up or Down action and wraps it within 0 to iMaxValue;
        /// pressing both in one frame cancels out. With iMaxValue 2, Down from 2 gives 3, which
        /// wraps to 0, and Up from 0 wraps to 2. The click sound plays only when the value actually
        /// changed.
        /// </summary>
        private void UpdateMenuSelectIndex(int iMaxValue)
        {
            int iWasMainMenuSelect = iMainMenuSelect;
            if (dmUtilities.theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iMainMenuSelect--;
            }

            if (dmUtilities.theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iMainMenuSelect++;
            }

            if (iMainMenuSelect > iMaxValue)
            {
                iMainMenuSelect = 0;
            }

            if (iMainMenuSelect < 0)
            {
                iMainMenuSelect = iMaxValue;
            }

            if (iWasMainMenuSelect != iMainMenuSelect)
            {
                dmAudio.PlayUIFX("ui_click_01");

            }
        }

        /// <summary>
        /// Draws the launch-saved-game dialog and handles its input. Left picks 0 and Right picks
        /// 1. Enter or Select on 0 stops audio and starts the three-second countdown; on 1 it
        /// closes the dialog. Once the countdown is running the dialog ignores input, and
        /// Screen_NewGameLoadGame decrements the timer.
        /// </summary>
        private void Dialog_LaunchSavedGame()
        {
            dmGame game = dmUtilities.theGame;


            game.theRenderer.DrawMainMenu_DialogLaunchSavedGame();

            if (bGameLoadedReadyToGo)
            {
                return;
            }

            if (game.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                iMainMenuSelect = 0;
                return;
            }

            if (game.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                iMainMenuSelect = 1;
                return;
            }
            if (game.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bAboutToRejectCandidate = false;
                return;
            }
            if ((game.theInput.ExecutedActions.Contains(ActionButton.Enter))
            || (game.theInput.ExecutedActions.Contains(ActionButton.Select)))
            {
                if (iMainMenuSelect == 0)
                {
                    dmAudio.StopEverything();
                    dmAudio.PlayUIFX("ui_confirm_big");
                    bGameLoadedReadyToGo = true;
                    fReadyToGoTimer = 3.0f;
                    return;
                }
                else
                {
                    bAboutToLaunchSavedGame = false;
                }
            }
        }

        /// <summary>
        /// Draws the title screen and moves through its five options with Up and Down. Enter acts
        /// on the option the renderer holds as selected. While the launch dialog is open it takes
        /// all input. When its countdown expires, the menu is reset and gameplay begins from a
        /// saved game.
        /// </summary>
        private void Screen_NewGameLoadGame(dmGame theGame)
        {
            theGame.HideUI(false);

            theGame.theRenderer.DrawMainMenu_TitleScreen(true, bCanLoadGame);

            // The flag makes the title track start on the first title frame only, not every frame.
            if (!bMainMusicStarted)
            {
                bMainMusicStarted = true;
                dmAudio.PlayTrack(TrackListing.TITLE);
            }
            // The timer is decremented here, not in the dialog, so the countdown runs only while
            // the title is the active state.
            if (bAboutToLaunchSavedGame)
            {
                Dialog_LaunchSavedGame();
                if (bGameLoadedReadyToGo)
                {
                    fReadyToGoTimer -= (float)theGame.frameDeltaTime;
                    if (fReadyToGoTimer < 0)
                    {
                        // InitMainMenu runs before BeginGameplay so the menu is reset for its next
                        // visit, including the ready flag, so the countdown cannot fire twice.
                        // bShowMainMenu is cleared last to hand control to gameplay.
                        bGameLoadedReadyToGo = false;
                        InitMainMenu();
                        theGame.theRenderer.SetActiveFont(theGame.theRenderer.fontNyala18);

                        theGame.BeginGameplay(false);
                        theGame.bShowMainMenu = false;
                    }
                }
                return;
            }

            // While options mode is on, the title draws but ignores menu input.
            if (!theGame.bOptionsMode)
            {
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
                {
                    theGame.theRenderer.ui_SelectedStartMenuOption--;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
                {
                    theGame.theRenderer.ui_SelectedStartMenuOption++;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                {
                    // Cleared on every Enter, so whichever text screen follows starts with an
                    // empty box.
                    strCurrentInputText = "";
                    switch (theGame.theRenderer.ui_SelectedStartMenuOption)
                    {
                        case (int)MainMenuOption.new_academy:
                            eMainMenuState = MainMenuState.MMS_SelectNewAcademySlot;
                            break;

                        case (int)MainMenuOption.load_game:
                            // Without a loadable save, choosing load only plays a failure sound
                            // and stays on the title.
                            if (bCanLoadGame)
                            {
                                eMainMenuState = MainMenuState.MMS_SelectGameToLoad;
                            }
                            else
                            {
                                dmAudio.PlayUIFX("ui_failure");
                            }
                            break;

                        case (int)MainMenuOption.options:

                            eMainMenuState = MainMenuState.MMS_Options;
                            break;

                        case (int)MainMenuOption.credits:

                            eMainMenuState = MainMenuState.MMS_Credits;
                            break;

                        case (int)MainMenuOption.quit:
                            theGame.Exit();
                            break;

                        default:
                            break;
                    }
                }

                // Clamps the selection to 0 through 4 instead of wrapping, so Up at the top and
                // Down at the bottom leave it where it is.
                if (theGame.theRenderer.ui_SelectedStartMenuOption >= 5)
                {
                    theGame.theRenderer.ui_SelectedStartMenuOption = 4;
                }
                else
                    if (theGame.theRenderer.ui_SelectedStartMenuOption < 0)
                    {
                        theGame.theRenderer.ui_SelectedStartMenuOption = 0;
                    }

                // Index 0 cannot stay selected while nothing can be loaded; it is pushed to 1. As
                // a result, Up from 1 lands back on 1.
                if ((theGame.theRenderer.ui_SelectedStartMenuOption == 0) && (!bCanLoadGame))
                {
                    theGame.theRenderer.ui_SelectedStartMenuOption = 1;
                }

            }

        }

        /// <summary>
        /// Draws the title behind the options dialog and passes input to the game's options
        /// handler. It returns to the title state once that handler has cleared bOptionsMode.
        /// Setting bOptionsMode every frame keeps options mode on until the handler clears it, and
        /// also makes the title screen ignore its own menu input meanwhile.
        /// </summary>
        private void Screen_Options()
        {
            dmGame theGame = dmUtilities.theGame;

            dmUtilities.theGame.bOptionsMode = true;

            theGame.theRenderer.DrawMainMenu_TitleScreen(false, false); // No load game in options mode.

            // The menu sprite batch is closed around the options dialog and its input handling,
            // then reopened afterwards.
            theGame.theRenderer.EndSpriteBatch();

            theGame.theRenderer.Dialog_Options();

            dmUtilities.theGame.HandleOptionsInput();

            if (!dmUtilities.theGame.bOptionsMode)
            {
                eMainMenuState = dmMainMenuInterface.MainMenuState.MMS_MainTitle;
            }

            theGame.theRenderer.BeginSpriteBatch();

        }

        /// <summary>
        /// Shared by the load-game and new-academy states; the state decides the title, how slots
        /// are drawn and what selecting does. It draws a centred title box, then either the erase
        /// confirmation or the three slots with a back button. An empty slot leads to world
        /// creation in both modes, and an occupied slot in new-academy mode asks to erase it. In
        /// load mode, a world without a hero goes to name entry, and one with a hero starts the
        /// fade to gameplay.
        /// </summary>
        private void Screen_ShowLoadableHeroes(GameTime gameTime, dmGame theGame)
        {
            theGame.theRenderer.DrawMainMenu_TitleScreen(false, bCanLoadGame);

            wg2DRenderer r = theGame.theRenderer;
            Vector2 vSize = Vector2.Zero;

            string strTitle = "";

            r.SetActiveFont(r.fontXarNormal30);

            if (this.eMainMenuState == MainMenuState.MMS_SelectGameToLoad)
            {
                strTitle = "\u07BD \u07BF ǘ ২ ";
            }
            else
            {
                strTitle = "ۡ Պ ԙ ĸ İ ݶ Þ ա Ǌ ɘ ۩ ߴ ";
            }

            vSize = r.MeasureString(strTitle);

            // Box width in 32-pixel tiles: one more than the whole tiles the title covers, rounded
            // up to an even count so half the box sits exactly on each side of x 640. A 200-pixel
            // title gives 6 + 1 = 7 tiles, rounded up to 8, so the box starts at 640 - 4 * 32 =
            // 512.
            int iWindWidth = ((int)System.Math.Floor(((double)vSize.X / 32.0)) + 1);

            if ((iWindWidth % 2) != 0)
            {
                iWindWidth++;
            }

            r.DrawLightBox(640 - ((iWindWidth / 2) * 32), 16, iWindWidth, 2);

            r.DrawStringCentered(strTitle, new Vector2(640, 24), Color.White);

            if (bAboutToEraseAcademy)
            {
                // Ask player if they're sure. Put up a stern warning that nothing and nobody
                // will help them if the academy they work for is destroyed (because 
                // this is a single-session game.)


                theGame.theRenderer.DrawMainMenu_DialogEraseAcademy(theGame.strActiveWorldName);

                // Left and Right choose 0 or 1, and Close dismisses the dialog. Either confirm
                // closes it, but only confirming on 1 erases. After erasing, the slots are read
                // again so the emptied slot shows as empty.
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                {
                    iMainMenuSelect = 0;
                    return;
                }

                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                {
                    iMainMenuSelect = 1;
                    return;
                }
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                {
                    bAboutToEraseAcademy = false;
                    return;
                }
                if ((theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                || (theGame.theInput.ExecutedActions.Contains(ActionButton.Select)))
                {
                    bAboutToEraseAcademy = false;
                    if (iMainMenuSelect == 1)
                    {
                        // strActiveWorldName and iSaveSlot were set when this slot was picked,
                        // just before the dialog opened.
                        theGame.DeleteCurrentAcademy();
                        ReadInSaveData();                        
                        return;
                    }
                }
            }
            else
            {

                // Slots are stacked 200 pixels apart starting at y 150. The selection is passed by
                // ref so slot drawing can change it. loadableHeroes must hold three entries here,
                // as ReadInSaveData leaves it.
                Vector2 vCurLoc = new Vector2(150, 150);

                // Iterate through loadable heroes
                for (int i = 0; i < 3; i++)
                {
                    r.DrawSaveSlot(vCurLoc, loadableHeroes[i], i, ref iMainMenuSelect, (this.eMainMenuState == MainMenuState.MMS_SelectNewAcademySlot));
                    vCurLoc.Y += 200;
                }

                theGame.theRenderer.DrawBackButton(32, 702, 2, dmUICallbacks.MainMenu_DrawSaveSlot);

                // During the countdown the screen fades and input is ignored. The hero is looked
                // up by theGame.iSaveSlot, which the confirm step set from the cursor.
                if (bGameLoadedReadyToGo)
                {
                    loadableWorldData selectedLWD = loadableHeroes[theGame.iSaveSlot];

                    fReadyToGoTimer -= (float)theGame.frameDeltaTime;
                    theGame.theRenderer.DrawMainMenu_FadedScreen(fReadyToGoTimer, 3.0f);
                    if (fReadyToGoTimer <= 0.0f)
                    {
                        // A world without a hero leads to creating one. The gazetteer is loaded
                        // before name entry, since that screen adds a record to it and saves it.
                        if (selectedLWD.activeHero == null)
                        {
                            bNewGame = true;
                            eMainMenuState = MainMenuState.MMS_EnterName;
                            theGame.bBuildDebugWorld = false;
                            theGame.LoadGazetteerData();
                            theGame.strActiveWorldName = selectedLWD.strWorldName;
                        }
                        else
                        {
                            // Loading an existing hero: the summary is handed to the game, and the
                            // player and world names are copied. The menu is then reset before
                            // BeginGameplay(false) starts the saved game.
                            theGame.selectedHeroToLoad = selectedLWD;

                            theGame.strPlayerName = selectedLWD.activeHero.Name;

                            theGame.strActiveWorldName = selectedLWD.strWorldName;
                            InitMainMenu();

                            theGame.BeginGameplay(false);
                            theGame.bShowMainMenu = false;
                        }
                    }
                }
                else
                {
                    // Normal input: the cursor wraps over the three slots, and Close clears any
                    // error and returns to the title.
                    UpdateMenuSelectIndex(2);
                    if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                    {
                        strErrorText = "";
                        theGame.mainMenu.eMainMenuState = MainMenuState.MMS_MainTitle;
                        return;
                    }
                    if ((theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
                        || (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter)))
                    {
                        loadableWorldData lwd = loadableHeroes[iMainMenuSelect];

                        // The slot number is stored before any branch, so world creation, erasing
                        // and loading all act on the chosen slot.
                        theGame.iSaveSlot = iMainMenuSelect;

                        // A null entry means LoadSaveFromSlot found no worlds folder, or no world
                        // inside it, for this slot.
                        if (lwd == null)
                        {
                            // Could not load a saved game from that save slot.
                            eMainMenuState = MainMenuState.MMS_WorldGeneration;
                            return;
                        }

                        if (this.eMainMenuState == MainMenuState.MMS_SelectNewAcademySlot)
                        {
                            theGame.strActiveWorldName = lwd.strWorldName;
                            bAboutToEraseAcademy = true;
                            theGame.iSaveSlot = iMainMenuSelect;
                            return;
                        }

                        // The slot has a world but no hero file, so creation starts directly at
                        // name entry without the fade.
                        if (lwd.activeHero == null)
                        {
                            bNewGame = true;
                            eMainMenuState = MainMenuState.MMS_EnterName;
                            theGame.bBuildDebugWorld = false;
                            theGame.strActiveWorldName = lwd.strWorldName;
                            theGame.LoadGazetteerData();
                        }
                        else
                        {
                            // Stops all audio and starts the three-second fade; the countdown
                            // branch above finishes the load.
                            bGameLoadedReadyToGo = true;
                            theGame.strActiveWorldName = lwd.strWorldName;
                            fReadyToGoTimer = 3.0f;

                            dmAudio.StopEverything();
                            dmAudio.PlayUIFX("ui_confirm_big");
                            bGameLoadedReadyToGo = true;
                            fReadyToGoTimer = 3.0f;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a table of per-level combat records for levels 1 to 19, one column per level, 60
        /// pixels apart from x 200. Columns alternate between white and dark grey. Rows show
        /// outgoing attacks, hits, hit percentage and damage per hit, then the same four for
        /// incoming attacks, then the death-percentage value. The {0:00.##} format pads to two
        /// integer digits and keeps at most two decimals, so 5.5 shows as 05.5 and 12.345 as 12.35.
        /// Right goes to the economy screen and Left to the character screen.
        /// </summary>
        private void Screen_DataCruncherMain(GameTime gameTime, dmGame theGame)
        {
            Vector2 vCurPos = new Vector2(32.0f, 32.0f);

            theGame.theRenderer.DrawString("ҝ ū İ ګ ѻ е ׀ ą Ԉ ", vCurPos, Color.White);
            vCurPos.Y += 22.0f;
            // Number of records in dmRecordBook.bookCollection, shown as the count of academy
            // attempts.
            int numAcademyAttempts = dmRecordBook.bookCollection.Count;

            string strCount = numAcademyAttempts.ToString() + " ۩ д Ԏ Ԉ ";

            theGame.theRenderer.DrawString(strCount, vCurPos, Color.White);

            vCurPos.X = 32.0f;
            vCurPos.Y = 140.0f;


            theGame.theRenderer.DrawString("Ť ͢ ٔ ڒ : Լ ͢ ٔ ڒ ", vCurPos, Color.White);
            vCurPos.Y += 24.0f;
            theGame.theRenderer.DrawString(" ǻ : ȅ ", vCurPos, Color.White);
            vCurPos.Y += 24.0f;
            theGame.theRenderer.DrawString("ҧ ͷ ȅ : Я ̦ \u0381 ", vCurPos, Color.White);
            vCurPos.Y += 24.0f;
            theGame.theRenderer.DrawString("ॹ ѷ Ż ΅ ", vCurPos, Color.White);
            vCurPos.Y += 48.0f;
            theGame.theRenderer.DrawString("# ɣ ȅ ԉ Ǵ ", vCurPos, Color.White);
            vCurPos.Y += 24.0f;
            theGame.theRenderer.DrawString("# ɣ ȅ Ҍ Ǵ ", vCurPos, Color.White);
            vCurPos.Y += 24.0f;
            theGame.theRenderer.DrawString("% Hits In", vCurPos, Color.White);
            vCurPos.Y += 24.0f;
            theGame.theRenderer.DrawString("ɣ ȅ Ż ΅ ", vCurPos, Color.White);
            vCurPos.Y += 48.0f;
            theGame.theRenderer.DrawString("", vCurPos, Color.White);
            vCurPos.X = 200;
            Color selectColor = Color.White;
            // The loop reads levels 1 to 19, skipping index 0, so levelRecs needs at least 20
            // entries.
            for (int i = 1; i < 20; i++)
            {
                vCurPos.Y = 100.0f;
                theGame.theRenderer.DrawString(i.ToString(), vCurPos, selectColor);
                vCurPos.Y = 140.0f;

                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iOutgoingAttacks.ToString(), vCurPos, selectColor);
                vCurPos.Y += 24.0f;
                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iOutgoingHit.ToString(), vCurPos, selectColor);
                vCurPos.Y += 24.0f;
                theGame.theRenderer.DrawString(String.Format("{0:00.##}", dmRecordBook.levelRecs[i].fOutgoingPercentHit), vCurPos, selectColor);
                vCurPos.Y += 24.0f;
                theGame.theRenderer.DrawString(String.Format("{0:00.##}", dmRecordBook.levelRecs[i].fDamagePerOutgoingHit), vCurPos, selectColor);
                vCurPos.Y += 48.0f;

                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iIncomingAttacks.ToString(), vCurPos, selectColor);
                vCurPos.Y += 24.0f;
                theGame.theRenderer.DrawString(dmRecordBook.levelRecs[i].iIncomingHits.ToString(), vCurPos, selectColor);
                vCurPos.Y += 24.0f;
                theGame.theRenderer.DrawString(String.Format("{0:00.##}", dmRecordBook.levelRecs[i].fIncomingPercentHit), vCurPos, selectColor);
                vCurPos.Y += 24.0f;
                theGame.theRenderer.DrawString(String.Format("{0:00.##}", dmRecordBook.levelRecs[i].fDamagePerIncomingHit), vCurPos, selectColor);
                vCurPos.Y += 48.0f;
                theGame.theRenderer.DrawString(String.Format("{0:00.##}", dmRecordBook.levelRecs[i].fPercentWhoDieHere), vCurPos, selectColor);

                vCurPos.Y += 48.0f;

                vCurPos.X += 60;
                vCurPos.Y = 140.0f;
                if (selectColor == Color.White)
                {
                    selectColor = Color.DarkGray;
                }
                else
                {
                    selectColor = Color.White;
                }
            }

            vCurPos.X = 32.0f;
            vCurPos.Y = 680.0f;
            theGame.theRenderer.DrawString(" <- Character Data, Economy Data ->", vCurPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherEconomy;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherCharacter;
            }
        }

        /// <summary>
        /// Lists at most the first 20 records of dmRecordBook.bookCollection in stored order. Each
        /// row shows the name, the class with final level, the XP, the money earned as a coin
        /// string, and either a victory label or the monster that killed the hero. The column
        /// offsets 400, 200, 75 and 200 add up to 875, so subtracting 900 - 25 returns X to 32 for
        /// the next row. Right goes to the combat screen and Left to the monsters screen.
        /// </summary>
        private void Screen_DataCruncherHallOfFame(GameTime gameTime, dmGame theGame)
        {
            Vector2 vCurPos = new Vector2(32.0f, 32.0f);
            theGame.theRenderer.DrawString("ғ Top 20 Hall-of-Fame Entries: 23,350 Point Threshold ", vCurPos, Color.White);
            vCurPos.Y += 44.0f;
            theGame.theRenderer.DrawString("Name", vCurPos, Color.Red);
            vCurPos.X += 400;
            theGame.theRenderer.DrawString("Class", vCurPos, Color.Red);
            vCurPos.X += 200;
            theGame.theRenderer.DrawString("XP", vCurPos, Color.Red);
            vCurPos.X += 75;
            theGame.theRenderer.DrawString("জ ন ", vCurPos, Color.Red);
            vCurPos.X += 200 ;
            theGame.theRenderer.DrawString("Ending", vCurPos, Color.Red);
            vCurPos.X -= (900 - 25);
            vCurPos.Y += 44.0f;
            Color clScore = new Color(255, 255, 255, 255);
            for (int i = 0; i < 20 && i < dmRecordBook.bookCollection.Count; i++)
            {
                theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].strPlayerName, vCurPos, clScore);
                vCurPos.X += 400;
                theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].strClass + " " +
                    dmRecordBook.bookCollection[i].iFinalLevel.ToString(), vCurPos, clScore);
                vCurPos.X += 200;
                theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].iFinalXPTotal.ToString(), vCurPos, clScore);
                vCurPos.X += 75;
                theGame.theRenderer.DrawString(dmUtilities.ConvertIntToCoinString(dmRecordBook.bookCollection[i].iTotalMoneyEarned), vCurPos, clScore);
                vCurPos.X += 200;
                if (dmRecordBook.bookCollection[i].bVictory)
                {
                    theGame.theRenderer.DrawString("ࠏ Ȃ ੯ ", vCurPos, clScore);
                }
                else
                {
                    theGame.theRenderer.DrawString(dmRecordBook.bookCollection[i].strMonsterThatKilledYou, vCurPos, clScore);
                }
                vCurPos.X -= (900 - 25);
                vCurPos.Y += 22.0f;
                // Each row is 8 darker in every channel. With at most 20 rows the last is drawn at
                // 255 - 19 * 8 = 103, so the byte channels never wrap below zero.
                clScore.R -= 8;
                clScore.G -= 8;
                clScore.B -= 8;
            }
            theGame.theRenderer.DrawString(" <- Monster Data, Player Data ->", vCurPos, Color.Wheat);

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherMain;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherMonsters;
            }
        }

        /// <summary>
        /// Lists the money gained at each level from 1 to 19, with the running total up to that
        /// level at x 600. The total is recomputed for each row by summing from level 1. If levels
        /// 1 and 2 gained 100 and 250, row 2 shows 250 and a total of 350. Right goes to the
        /// monsters screen and Left to the combat screen.
        /// </summary>
        private void Screen_DataCruncherEconomy(GameTime gameTime, dmGame theGame)
        {
            Vector2 vCurPos = new Vector2(32.0f, 32.0f);
            theGame.theRenderer.DrawString("", vCurPos, Color.White);
            vCurPos.Y += 22.0f;

            vCurPos.Y += 42.0f;
            vCurPos.X += 96;
            theGame.theRenderer.DrawString(" ܃ - Ͻ \u070D ڍ ȅ ", vCurPos, Color.White);
            vCurPos.X = 600.0f;
            theGame.theRenderer.DrawString(" ܃ - Đ  Į ۸ ", vCurPos, Color.White);
            vCurPos.X = 32.0f;
            vCurPos.Y += 42.0f;
            for (int i = 1; i < 20; i++)
            {
                theGame.theRenderer.DrawString("ݶ ޣ " + i.ToString() + ": " + dmUtilities.ConvertIntToCoinString((int)dmRecordBook.levelRecs[i].iMoneyGainedThisLevel), vCurPos, Color.White);
                vCurPos.X = 600.0f;
                int iCurAdd = 0 ;
                for (int j = 1; j <= i; j++)
                {
                    iCurAdd += (int)dmRecordBook.levelRecs[j].iMoneyGainedThisLevel;
                }

                theGame.theRenderer.DrawString(dmUtilities.ConvertIntToCoinString(iCurAdd), vCurPos, Color.White);
                vCurPos.Y += 22.0f;
                vCurPos.X = 32;
            }

            vCurPos.X = 32.0f;
            vCurPos.Y = 680.0f;
            theGame.theRenderer.DrawString(" <- Combat Data, Monster Data ->", vCurPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherMonsters;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherMain;
            }

        }

        /// <summary>
        /// Draws three bar charts of how often each perk, mastery and class was chosen. Each bar is
        /// 300 pixels times the count divided by the number of recorded academies. The bar colour
        /// runs from red at ratio 0 to green at ratio 1, so a ratio of 0.25 gives a 75-pixel bar
        /// coloured (0.75, 0.25, 0). Perks and classes show raw counts as text, while masteries
        /// show the ratio to two decimals. Right goes to the combat screen and Left to the economy
        /// screen.
        /// </summary>
        private void Screen_DataCruncherCharacterData(GameTime gameTime, dmGame theGame)
        {
            Vector2 vCurPos = new Vector2(32.0f, 32.0f);
            theGame.theRenderer.DrawString("                    <- ƫ / -                     ", vCurPos, Color.White);
            vCurPos.Y += 22.0f;
            theGame.theRenderer.DrawString("Ŀ ī                                     ", vCurPos, Color.White);

            const int PERK_HISTO_X = 220;

            vCurPos.Y += 40.0f;
            int iTotalAcademies = dmRecordBook.bookCollection.Count;

            foreach(KeyValuePair<string,int> kv in dmRecordBook.perksChosen)
            {
             
                float ratio = (float)(kv.Value) / (float)iTotalAcademies;

                theGame.theRenderer.DrawString("" + kv.Key + 
                    ": " + kv.Value, vCurPos, Color.White);

                theGame.theRenderer.DrawLine(PERK_HISTO_X, (int)(vCurPos.Y),
                    PERK_HISTO_X + (int)(300 * ratio), 
                    ((int)(vCurPos.Y)), 16, new Color(1.0f - ratio, ratio, 0, 1.0f));

                vCurPos.Y += 36.0f;
            }


            vCurPos.X = 500;
            vCurPos.Y = 94;
            // Masteries are drawn in a second column from x 500, with their bars starting at x 920
            // so they stay clear of the text.
            foreach (KeyValuePair<string, int> kv in dmRecordBook.masteriesChosen)
            {
             
                float ratio = (float)(kv.Value) / (float)iTotalAcademies;
                string strStat = String.Format("{0:0.##}", ratio);

                theGame.theRenderer.DrawString(kv.Key + ": " + strStat, vCurPos, Color.White);
                theGame.theRenderer.DrawLine(920, (int)(vCurPos.Y),
                    920 + (int)(300 * ratio), ((int)(vCurPos.Y)), 16, new Color(1.0f - ratio, ratio, 0, 1.0f));

                vCurPos.Y += 36.0f;
            }

            vCurPos.X = 32;
            vCurPos.Y = 450.0f;
            foreach (KeyValuePair<string, int> kv in dmRecordBook.classesChosen)
            {
                float ratio = (float)(kv.Value) / (float)iTotalAcademies;
                theGame.theRenderer.DrawString(kv.Key + ": " + kv.Value, vCurPos, Color.White);
                theGame.theRenderer.DrawLine(220, (int)(vCurPos.Y),
                    220 + (int)(300 * ratio), 
                    ((int)(vCurPos.Y)), 16, new Color(1.0f - ratio, ratio, 0, 1.0f));

                vCurPos.Y += 36.0f;
            }

            vCurPos.X = 32.0f;
            vCurPos.Y = 730.0f;
            theGame.theRenderer.DrawString(" <- Economy Data, Combat Data ->", vCurPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherMain;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherEconomy;
            }
        }

        /// <summary>
        /// Lists up to 20 entries of dmRecordBook.deadliestMonsters in stored order, with the name
        /// at x 32 and the kill count 400 pixels to its right. Each row is 8 darker, as on the hall
        /// of fame. Right goes to the hall of fame and Left to the economy screen.
        /// </summary>
        private void Screen_DataCruncherMonsters(GameTime gameTime, dmGame theGame)
        {
            Vector2 vCurPos = new Vector2(32.0f, 32.0f);

            theGame.theRenderer.DrawString(" <- ѻ ɾ ȅ ϻ ԁ Ξү Ϳ Ȅ - ˜ Ι ˲ έ ą μ ɾ ȅ ", vCurPos, Color.White);
            vCurPos.Y += 22.0f;
            theGame.theRenderer.DrawString("Ϳ Ȅ ۬  Kills                                     ", vCurPos, Color.Red);
            vCurPos.Y += 44.0f;
            theGame.theRenderer.DrawString("Name", vCurPos, Color.Red);
            vCurPos.X += 400.0f;
            theGame.theRenderer.DrawString("զ ׅ ", vCurPos, Color.Red);
            vCurPos.X -= 400.0f;
            vCurPos.Y += 44.0f;
            Color clMon = new Color(255, 255, 255, 255);
            for (int i = 0; i < 20 && i < dmRecordBook.deadliestMonsters.Count; i++)
            {
                theGame.theRenderer.DrawString(dmRecordBook.deadliestMonsters[i].strMonsterName, vCurPos, clMon);
                vCurPos.X += 400.0f;
                theGame.theRenderer.DrawString(dmRecordBook.deadliestMonsters[i].iNumKills.ToString(), vCurPos, clMon);
                vCurPos.X -= 400.0f;              
                clMon.R -= 8;
                clMon.G -= 8;
                clMon.B -= 8;

                vCurPos.Y += 22.0f;
            }
            vCurPos.X = 32.0f;
            vCurPos.Y = 680.0f;
            theGame.theRenderer.DrawString(" <- Economy Data, Hall Of Fame ->", vCurPos, Color.Wheat);
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherHallOfFame;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                eMainMenuState = MainMenuState.MMS_DataCruncherEconomy;
            }
        }

        /// <summary>
        /// Reads a world name through the input box each frame. When the text is collected, a valid
        /// name is passed to GenerateOverworld, with a name rolled from table_world_name if the box
        /// was empty, and the state moves to waiting for the world. Close returns to the title
        /// before any input is read.
        /// </summary>
        private void Screen_GenerateNewWorld(GameTime gameTime, dmGame theGame)
        {
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                strErrorText = "";
                theGame.mainMenu.eMainMenuState = MainMenuState.MMS_MainTitle;
                return;
            }

            theGame.theRenderer.DrawMainMenu_CreateWorld();

            Vector2 vTextPos = new Vector2(100, 100);
            bInputBoxActive = true;
            UpdateInputBox(theGame);

            // An invalid name leaves bInputBoxReadyForCollection set. Because the box is
            // reactivated every frame, editing continues, and the name is submitted on the first
            // later frame where it passes the check, without another Select.
            bool bStringIsValid = CheckStringForValidity(strCurrentInputText);

            if (bInputBoxReadyForCollection)
            {
                if (bStringIsValid)
                {

                    bInputBoxReadyForCollection = false;
                    if (strCurrentInputText == "")
                    {
                        strCurrentInputText = dmUtilities.RollOnTable("table_world_name", 0);
                    }
                    theGame.GenerateOverworld(strCurrentInputText);
                    eMainMenuState = MainMenuState.MMS_WaitForWorld;
                }
            }
        }

        /// <summary>
        /// Shows world-generation progress. Only when iThreadCompleteNumber equals 100 does Enter
        /// or Select save all game data and go on to name entry with a cleared input box; until
        /// then confirm input is ignored.
        /// </summary>
        private void Screen_WaitForWorld()
        {
            dmGame theGame = dmUtilities.theGame;

            theGame.theRenderer.DrawMainMenu_WaitForWorld();

            if (theGame.iThreadCompleteNumber == 100)
            {
                if ((theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                    || (theGame.theInput.ExecutedActions.Contains(ActionButton.Select)))
                {
                    theGame.SaveAllGameData();
                    strCurrentInputText = "";
                    eMainMenuState = MainMenuState.MMS_EnterName;
                }
            }
        }
        /// <summary>
        /// Collects a hero name and checks it against existing records. It then creates the
        /// gazetteer record that the later creation screens update.
        /// </summary>
        private void Screen_EnterName(GameTime gameTime, dmGame theGame)
        {
            wg2DRenderer r = theGame.theRenderer;


            r.DrawMainMenu_EnterName();


            theGame.theRenderer.DrawBackButton(32, 702, 2, dmUICallbacks.MainMenu_EnterName);

            Vector2 vTextPos = new Vector2(100, 100);
            // Set every frame because UpdateInputBox clears it on Select, which lets typing resume
            // after an empty or rejected name.
            bInputBoxActive = true;

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                strErrorText = "";
                theGame.mainMenu.eMainMenuState = MainMenuState.MMS_MainTitle;
                return;
            }

            UpdateInputBox(theGame);

            if (bInputBoxReadyForCollection)
            {
                bInputBoxReadyForCollection = false;

                // Empty input is ignored, and the box reopens on the next frame.
                if (strCurrentInputText.Length == 0)
                {
                    strErrorText = "";
                    return;
                }

                // A returned record means the name is taken. The error text differs for a living
                // hero, a dead hero and a name used by something other than a hero, and the player
                // stays on this screen to try again.
                RecordOfPlayerCharacter alreadyExists = theGame.ValidateNewName(strCurrentInputText);
                if (alreadyExists != null)
                {
                    if (alreadyExists.bIsHero)
                    {
                        if (alreadyExists.bIsAlive)
                        {
                            strErrorText = strCurrentInputText + "Ծ ܁ Ȏ ׀ ̈ ǘ ২ ۲ Ċ ġ ̉ ڔ Ȧ ̵ ۲ ɿ ͮ ć";
                        }
                        else
                        {
                            strErrorText = "ʲ ʔ ੲ " + strCurrentInputText + "";
                        }
                    }
                    else
                    {
                        strErrorText = "^5" + strCurrentInputText + "" + strCurrentInputText + "";
                    }
                    return;
                }

                // The record is added and the gazetteer saved before moving on, because
                // Screen_ChooseClass and the sprite screen later look this record up by
                // strPlayerName.
                alreadyExists = new RecordOfPlayerCharacter();
                alreadyExists.strName = strCurrentInputText;
                alreadyExists.bIsAlive = true;
                dmGazetteer.AddRecordOfPlayerCharacter(alreadyExists);
                theGame.SaveGazetteerData();

                theGame.strPlayerName = strCurrentInputText;
                strCurrentInputText = "";
                eMainMenuState = MainMenuState.MMS_RollStats;
            }
        }

        /// <summary>
        /// Final creation screen with two rows. Row 0 cycles through theGame.heroSpriteData with
        /// Left and Right, wrapping at both ends and updating the preview sprite and gender; Down
        /// moves to row 1. On row 1, Left and Right step the gender and Up returns to row 0. Enter
        /// or Select stores the sprite and hero data, copies the sprite name into the gazetteer
        /// record and saves it, then starts the three-second fade, after which a new game begins.
        /// </summary>
        private void Screen_ChooseSprite(GameTime gameTime, dmGame theGame)
        {
            if (this.iFinalizeCharacterSelectRow == 0)
            {
                int iLastHeroSelect = iMainMenuSelect;

                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                {
                    iMainMenuSelect++;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                {
                    iMainMenuSelect--;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
                {
                    this.iFinalizeCharacterSelectRow = 1;
                }

                // With 6 entries, Right from 5 gives 6, which wraps to 0, and Left from 0 wraps to
                // 5. The click and preview update run only when the index changed.
                if (iMainMenuSelect >= theGame.heroSpriteData.Count())
                {
                    iMainMenuSelect = 0;
                }
                else if (iMainMenuSelect < 0)
                {
                    iMainMenuSelect = theGame.heroSpriteData.Count() - 1;
                }

                if (iMainMenuSelect != iLastHeroSelect)
                {
                    dmAudio.PlayUIFX("ui_click_01");
                    theGame.dungeonMans.sprite = theGame.theRenderer.GetSpriteByName(theGame.heroSpriteData[iMainMenuSelect].strSpriteName);

                    theGame.dungeonMans.gender = theGame.heroSpriteData[iMainMenuSelect].gender;
                }
            }
            else if (this.iFinalizeCharacterSelectRow == 1)
            {
                // Gender is stepped as its integer value and clamped to 0 through 3, not wrapped,
                // so Right at 3 stays at 3.
                int iGenPlus1 = (int)theGame.dungeonMans.gender;


                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                {
                    iGenPlus1++;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                {
                    iGenPlus1--;
                }
                else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
                {
                    this.iFinalizeCharacterSelectRow = 0;
                }

                if (iGenPlus1 >= 4)
                {
                    iGenPlus1 = 3;
                }
                else if (iGenPlus1 < 0)
                {
                    iGenPlus1 = 0;
                }

                if (iGenPlus1 != (int)theGame.dungeonMans.gender)
                {
                    dmAudio.PlayUIFX("ui_click_01");

                    theGame.dungeonMans.gender = (CreatureGender)iGenPlus1;
                }
            }

            theGame.theRenderer.DrawFinalizeCharacterScreen();

            if (!bGameLoadedReadyToGo)
            {
                if ((theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
                    || (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter)))
                {
                    theGame.dungeonMans.AssignSprite(theGame.theRenderer.GetSpriteByName(theGame.heroSpriteData[iMainMenuSelect].strSpriteName));
                    theGame.dungeonMans.heroData = theGame.heroSpriteData[iMainMenuSelect];

                    RecordOfPlayerCharacter rpcAdd = dmGazetteer.GetRecordOfPlayerCharacter(theGame.strPlayerName);
                    rpcAdd.strHeroSprite = theGame.dungeonMans.strHeroSprite;

                    dmAudio.StopEverything();
                    dmAudio.PlayUIFX("ui_confirm_big");
                    bGameLoadedReadyToGo = true;
                    fReadyToGoTimer = 3.0f;

                    theGame.SaveGazetteerData();
                }
            }

            if (bGameLoadedReadyToGo)
            {
                fReadyToGoTimer -= (float)theGame.frameDeltaTime;
                theGame.theRenderer.DrawMainMenu_FadedScreen(fReadyToGoTimer, 3.0f);
                // InitMainMenu resets the menu before BeginGameplay(true). The creation paths pass
                // true, while the loading paths pass false.
                if (fReadyToGoTimer <= 0.0f)
                {
                    InitMainMenu();

                    theGame.BeginGameplay(true);
                    theGame.bShowMainMenu = false;
                    bGameLoadedReadyToGo = false;
                }
            }
        }

        /// <summary>
        /// Older sprite picker. It draws numbered hero sprites five to a row inside a dark box,
        /// marks the one at iSpriteSelection with the targeting icon and stores that sprite's name
        /// in strHeroSprite. It shows a label for the selection centred near the bottom, and on
        /// Select finishes creation with the same record update, fade and start as
        /// Screen_ChooseSprite.
        /// </summary>
        private void OLD_Screen_ChooseSprite(GameTime gameTime, dmGame theGame)
        {
            Vector2 vCurPos = new Vector2(50, 100);
            Vector2 vTextLoc = new Vector2(350, 100);

            theGame.theRenderer.DrawString(theGame.strPlayerName + "s^7Ͳ ۍ IDć", vTextLoc, Color.White);
            vTextLoc.Y += 32; vTextLoc.X = 170;
            theGame.theRenderer.DrawString("", vTextLoc, Color.White);

            vCurPos.Y = 250.0f;
            vCurPos.X = 415.0f;

            // Sprite MAX_HERO_SPRITES is skipped in drawing and in Left/Right stepping unless the
            // alchemist unlock count is at least 3.
            bool alchemistRank = (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST) >= 3);
            bool libraryRank = (dmGazetteer.academyProgress.GetLibraryRank() >= 4);

            theGame.theRenderer.DrawDarkBox(364, (int)vCurPos.Y - 30, 18, 10);


            int numLoaded = 0;
            for (int i = 1; i <= MAX_HERO_SPRITES; i++)
            {
                // Check for unlock 
                if ((i == MAX_HERO_SPRITES) && !alchemistRank)
                {
                    continue;
                }
                if ((i == 15) && !libraryRank)
                {
                    continue;
                }

                // Names are zero-padded to two digits: 7 gives hero_sprite_07 and 12 gives
                // hero_sprite_12.
                string strHero = (i < 10) ? "hero_sprite_0" + i.ToString() : "hero_sprite_" + i.ToString();
                theGame.theRenderer.DrawSpriteToScreenCoordinates(theGame.theRenderer.GetSpriteByName(strHero), (int)vCurPos.X, (int)vCurPos.Y, 64, 64, false);

                if (i == iSpriteSelection)
                {
                    theGame.theRenderer.DrawSpriteToScreenCoordinates(theGame.theRenderer.GetSpriteByName("targeting_icon"), (int)vCurPos.X, (int)vCurPos.Y, 64, 64, false);
                    theGame.dungeonMans.strHeroSprite = strHero;
                }

                numLoaded++;
                // After five sprites the position moves back 400 pixels and down 96. Four steps of
                // 100 were added within the row, so each row starts at the same x of 415.
                if (numLoaded == 5)
                {
                    vCurPos.X -= 400.0f;
                    vCurPos.Y += 96.0f;
                    numLoaded = 0;
                }
                else
                {
                    vCurPos.X += 100.0f;
                }
            }

            if (!bGameLoadedReadyToGo)
            {
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Left))
                {
                    iSpriteSelection--;
                    if ((iSpriteSelection == 15) && !libraryRank)
                    {
                        iSpriteSelection--;
                    }
                    if ((iSpriteSelection == MAX_HERO_SPRITES) && !alchemistRank)
                    {
                        iSpriteSelection--;
                    }
                }

                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Right))
                {
                    iSpriteSelection++;
                    if ((iSpriteSelection == MAX_HERO_SPRITES) && !alchemistRank)
                    {
                        iSpriteSelection++;
                    }
                    if ((iSpriteSelection == 15) && !libraryRank)
                    {
                        iSpriteSelection++;
                    }
                }
            }

            // Selection wraps: above MAX_HERO_SPRITES it goes to 1, and below 1 it goes to
            // MAX_HERO_SPRITES, stepping down once more if that sprite is locked.
            if (iSpriteSelection > MAX_HERO_SPRITES)
            {
                iSpriteSelection = 1;
            }
            if (iSpriteSelection < 1)
            {
                iSpriteSelection = MAX_HERO_SPRITES;
                if ((iSpriteSelection == 15) && !libraryRank)
                {
                    iSpriteSelection--;
                }
                if ((iSpriteSelection == MAX_HERO_SPRITES) && !alchemistRank)
                {
                    iSpriteSelection--;
                }
            }

            string strType = "";

            // The label is picked by zero-based index, so sprite 1 uses case 0.
            switch (iSpriteSelection - 1)
            {
                case 0:
                    strType = "̉ ڔ Ͳ \u09E5 ";
                    break;

                case 1:
                    strType = "ع ƕ ";
                    break;

                case 2:
                    strType = "߂ ੫ Λ ";
                    break;

                case 3:
                    strType = "ׅ ٢ \u0600 ϔ ";
                    break;

                case 4:
                    strType = "Ü ኘ";
                    break;

                case 5:
                    strType = "ٗ נ ڕ ϔ ";
                    break;

                case 6:
                    strType = "Ž ԙ ǔ ̪ ";
                    break;

                case 7:
                    strType = "ٕ ع ߫ ";
                    break;

                case 8:
                    strType = "ৼ ǧ ় ";
                    break;

                case 9:
                    strType = "Ȼ ̿ ع ƕ ";
                    break;

                case 10:
                    strType = "\u086D ߟ ŕ ";
                    break;

                case 11:
                    strType = "Ğ ơ \u0A5F ۴ ";
                    break;

                case 12:
                    strType = "Thefatwizard";
                    break;

                case 13:
                    strType = "́ ͓ ࡖ ȋ ϔ ";
                    break;

                case 14:
                    strType = "ٿ ۩ ϻ Ս ٺ ԣ ";
                    break;
            }

            float fTextWidth = theGame.theRenderer.fontCourier.MeasureString(strType).X;
            // Centres the label on the window: half the window width minus half its measured
            // Courier width. A 200-pixel label in a 1280-pixel window starts at x 540.
            vTextLoc.X = theGame.theRenderer.fWindowXSize * 0.5f;

            vTextLoc.X -= (fTextWidth * 0.5f);
            vTextLoc.Y = 600.0f;

            theGame.theRenderer.DrawString(strType, vTextLoc, Color.White);

            if (!bGameLoadedReadyToGo)
            {
                if (theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
                {
                    theGame.dungeonMans.AssignSprite(theGame.theRenderer.GetSpriteByName(theGame.dungeonMans.strHeroSprite));

                    RecordOfPlayerCharacter rpcAdd = dmGazetteer.GetRecordOfPlayerCharacter(theGame.strPlayerName);
                    rpcAdd.strHeroSprite = theGame.dungeonMans.strHeroSprite;

                    dmAudio.StopEverything();
                    dmAudio.PlayUIFX("ui_confirm_big");
                    bGameLoadedReadyToGo = true;
                    fReadyToGoTimer = 3.0f;

                    theGame.SaveGazetteerData();
                }

            }
            if (bGameLoadedReadyToGo)
            {
                fReadyToGoTimer -= (float)theGame.frameDeltaTime;
                theGame.theRenderer.DrawMainMenu_FadedScreen(fReadyToGoTimer, 3.0f);
                if (fReadyToGoTimer <= 0.0f)
                {
                    InitMainMenu();

                    theGame.BeginGameplay(true);
                    theGame.bShowMainMenu = false;
                    bGameLoadedReadyToGo = false;
                }
            }
        }

        /// <summary>
        /// Fills statRolls with 20 values. Each value is the sum of four six-sided dice without the
        /// lowest, and the whole set of four is rerolled while the sum is below 7, so every value
        /// lies between 7 and 18.
        /// </summary>
        private void GenerateStatRolls()
        {
            const int NUM_ROLLS = 20;
            statRolls = new int[NUM_ROLLS];
            for (int j = 0; j < NUM_ROLLS; j++)
            {
                int iCumulativeRoll = 0;

                while (iCumulativeRoll < 7)
                {
                    int iLowestRoll = 0;
                    iCumulativeRoll = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        int iRoll = dmUtilities.RollDice("1d6");

                        // iLowestRoll holds the smallest die so far and is left out of the sum;
                        // when a smaller die arrives, the old lowest is added back in. Zero marks
                        // that no die has been seen yet. Rolls 3, 5, 2, 6 add 0, then 5, then 3 as
                        // 2 becomes the lowest, then 6, giving 14 = 3 + 5 + 6. A die equal to the
                        // lowest is simply added.
                        if ((iRoll < iLowestRoll) || (iLowestRoll == 0))
                        {
                            iCumulativeRoll += iLowestRoll;
                            iLowestRoll = iRoll;
                        }
                        else
                        {
                            iCumulativeRoll += iRoll;
                        }
                    }
                }
                statRolls[j] = iCumulativeRoll;
            }
        }

        /// <summary>
        /// Input-only form of the erase confirmation, which draws nothing itself. Left and Right
        /// choose 0 or 1, and Close or confirming on 0 closes it. Confirming on 1 erases the
        /// current academy and reads the save slots again.
        /// </summary>
        private void Dialog_EraseAndReplaceAcademy()
        {
            dmGame game = dmUtilities.theGame;


            if (game.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                iMainMenuSelect = 0;
                return;
            }

            if (game.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                iMainMenuSelect = 1;
                return;
            }
            if (game.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bAboutToEraseAcademy = false;
                return;
            }
            if ((game.theInput.ExecutedActions.Contains(ActionButton.Enter)) ||
                (game.theInput.ExecutedActions.Contains(ActionButton.Select)))
            {
                if (iMainMenuSelect == 0)
                {
                    bAboutToEraseAcademy = false;
                    return;
                }
                else
                {
                    bAboutToEraseAcademy = false;
                    game.DeleteCurrentAcademy();
                    ReadInSaveData();

                }
            }
        }

        /// <summary>
        /// Draws the reject-candidate dialog over the stats screen. Confirming on 1 moves to the
        /// rejected-character screen, while Close or confirming on 0 returns to picking stats.
        /// </summary>
        private void Dialog_RejectCandidate()
        {
            dmGame game = dmUtilities.theGame;


            game.theRenderer.DrawMainMenu_DialogRejectCandidate();

            if (game.theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                iMainMenuSelect = 0;
                return;
            }

            if (game.theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                iMainMenuSelect = 1;
                return;
            }
            if (game.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bAboutToRejectCandidate = false;
                return;
            }
            if ((game.theInput.ExecutedActions.Contains(ActionButton.Enter))
            || (game.theInput.ExecutedActions.Contains(ActionButton.Select)))
            {
                if (iMainMenuSelect == 0)
                {
                    bAboutToRejectCandidate = false;
                    return;
                }
                else
                {
                    bAboutToRejectCandidate = false;
                    eMainMenuState = MainMenuState.MMS_CharacterRejected;
                }
            }
        }

        /// <summary>
        /// Shown after a rejection. Close goes back to the title. Enter or Select restarts creation
        /// at name entry with the name, input and rolls cleared, so Screen_RollStats rolls a new
        /// set.
        /// </summary>
        private void Screen_CharacterRejected()
        {
            dmGame game = dmUtilities.theGame;


            game.theRenderer.DrawMainMenu_CharacterRejected();
            strErrorText = "";
            if (game.theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bAboutToRejectCandidate = false;
                strCurrentInputText = "";
                eMainMenuState = MainMenuState.MMS_MainTitle;

                return;
            }
            if ((game.theInput.ExecutedActions.Contains(ActionButton.Enter))
            || (game.theInput.ExecutedActions.Contains(ActionButton.Select)))
            {
                bAboutToRejectCandidate = false;
                game.strPlayerName = "";
                statRolls = null;
                strCurrentInputText = "";
                eMainMenuState = MainMenuState.MMS_EnterName;
            }
        }

        /// <summary>
        /// Shows five sets of rolled stats plus a reject option, and turns the chosen set into the
        /// new hero. Rolls are made once and kept in statRolls, so returning to this screen shows
        /// the same numbers until a rejection clears them.
        /// </summary>
        private void Screen_RollStats(GameTime gameTime, dmGame theGame)
        {
            if (statRolls == null)
            {
                GenerateStatRolls();
            }


            theGame.theRenderer.DrawMainMenu_ChooseStats();

            wg2DRenderer r = theGame.theRenderer;

            theGame.theRenderer.DrawLightBox(((int)r.fWindowXSize - 670), 36, 20, 23);

            Vector2 vPos = new Vector2(100, 20);
            vPos.X = r.fWindowXSize - 634;
            vPos.Y = 58;

            theGame.theRenderer.currentLineDrawColor = Color.White;
            string strRollName = "ӻ Ȍ į Ǵ ";

            strRollName += "";
            theGame.theRenderer.DrawWordWrappedString(strRollName, vPos, (int)r.fWindowXSize - 80);
            vPos.Y += 152;

            strRollName = "Ђ ˅ Ť ׀ ĉ ׀ Ν Ȍ į Ǵ ";
            theGame.theRenderer.DrawWordWrappedString(strRollName, vPos, (int)r.fWindowXSize - 80);
            vPos.Y += 134;

            strRollName = "ϳ \u070F ڐ Ϥ ԉ ں ࠏ ̊ ς ۸ த Υ        ࠑ";
            theGame.theRenderer.DrawWordWrappedString(strRollName, vPos, (int)r.fWindowXSize - 80);
            vPos.Y += 140;

            strRollName = "ۮ Ɍ Ӕ ؔ Ύ Δ Ŏ ̦ ࠏ \u0AF6 \u094B          ̎ .॥¢";
            theGame.theRenderer.DrawWordWrappedString(strRollName, vPos, (int)r.fWindowXSize - 80);

            // While the reject dialog is open it takes the frame's input, and the cursor logic
            // below is skipped.
            if (bAboutToRejectCandidate)
            {
                Dialog_RejectCandidate();
                return;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iMainMenuSelect--;
            }
            else if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iMainMenuSelect++;
            }
            else if ((theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
            || (theGame.theInput.ExecutedActions.Contains(ActionButton.Select)))
            {
                // Row 5 is the reject option and opens the dialog with its cursor on 0. Rows 0 to
                // 4 each take four consecutive rolls, so row 2 copies statRolls[8] through
                // statRolls[11], and row 4 the last four of the twenty.
                if (iMainMenuSelect == 5)
                {
                    bAboutToRejectCandidate = true;
                    iMainMenuSelect = 0;
                }
                else
                {
                    theGame.selectedStatsFromMenu = new int[5];
                    for (int i = 0; i < 4; i++)
                    {
                        theGame.selectedStatsFromMenu[i] = statRolls[iMainMenuSelect * 4 + i];
                    }
                    // Stats are stored in selectedStatsFromMenu before SpawnDungeonmans runs. The
                    // class, perk and sprite screens then write onto this hero.
                    theGame.dungeonMans = theGame.SpawnDungeonmans();
                    eMainMenuState = MainMenuState.MMS_ChooseClass;
                }
            }

            // Clamped to 0 through 5 rather than wrapped.
            if (iMainMenuSelect < 0)
            {
                iMainMenuSelect = 0;
                return;
            }
            if (iMainMenuSelect > 5)
            {
                iMainMenuSelect = 5;
            }
        }

        /// <summary>
        /// Up and Down move the cursor and end the frame, so a confirm in the same frame is
        /// ignored. The class being confirmed comes through selectedClass, which nothing in this
        /// method sets; confirm does nothing while it is null. On success the class names go onto
        /// the hero and into the gazetteer record, and perk choice follows.
        /// </summary>
        private void Screen_ChooseClass(GameTime gameTime, dmGame theGame)
        {
            wg2DRenderer r = theGame.theRenderer;


            r.DrawMainMenu_ChooseClass();

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iMainMenuSelect--;
                return;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iMainMenuSelect++;
                return;
            }
            if ((selectedClass != null) && ((theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
            || (theGame.theInput.ExecutedActions.Contains(ActionButton.Select))))
            {
                // A class flagged as locked or display-only cannot be taken: a refusal sound plays
                // and the player stays on this screen.
                if ((selectedClass.bDisplayOnlyClassNotImplemented) || (selectedClass.bClassLocked))
                {
                    dmAudio.PlayUIFX("ui_back_02");
                    return;
                }
                theGame.chosenClassName = selectedClass.strClassName;
                theGame.dungeonMans.strCharacterClassArch = selectedClass.ArchetypeName;
                theGame.dungeonMans.strFriendlyClassName = selectedClass.strClassName;


                eMainMenuState = MainMenuState.MMS_ChoosePerks;
                // The record created at name entry is marked as a living hero not yet used in a
                // world, given the class name, and saved.
                RecordOfPlayerCharacter rpcAdd = dmGazetteer.GetRecordOfPlayerCharacter(theGame.strPlayerName);
                rpcAdd.bIsAlive = true;
                rpcAdd.bIsHero = true;
                rpcAdd.bIsUsedInWorld = false;

                rpcAdd.strClassName = selectedClass.strClassName;

                theGame.SaveGazetteerData();
            }
        }

        /// <summary>
        /// Builds the list of perks pickable at creation on the first frame and shows it in the
        /// list box every frame. On confirm, selectedPerk goes to the hero and is removed from the
        /// list so it cannot be picked twice. After iPerksLeft picks, the first entry of
        /// heroSpriteData becomes the preview sprite and sprite choice follows. The cursor resets
        /// to 0 after every pick.
        /// </summary>
        private void Screen_ChoosePerks(GameTime gameTime, dmGame theGame)
        {
            // Built only once per creation. InitMainMenu sets the list to null, which makes the
            // next hero rebuild it with all perks.
            if (unchosenPerkList == null)
            {
                unchosenPerkList = new List<dmObject>();

                // Assemble list of perks that can be chosen, first time through.
                foreach (dmObject checkObj in theGame.gameSystemArchetypes)
                {
                    if (checkObj is dmPerk)
                    {
                        dmPerk checkPerk = (dmPerk)checkObj;
                        if (checkPerk.bPickableAtCreation)
                        {
                            unchosenPerkList.Add(checkObj);
                        }
                    }
                }
            }
            theGame.FillListBoxWith(unchosenPerkList);

            theGame.theRenderer.DrawMainMenu_ChoosePerks();

            Vector2 vCurPos = new Vector2(100, 300);

            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iMainMenuSelect--;
                return;
            }
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iMainMenuSelect++;
                return;
            }

            if ((selectedClass != null) && ((theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
            || (theGame.theInput.ExecutedActions.Contains(ActionButton.Select))))
            {
               unchosenPerkList.Remove(selectedPerk);

                theGame.dungeonMans.AssignPerk(selectedPerk);
                // The list box is refilled straight away so the removed perk disappears in the
                // same frame.
                theGame.FillListBoxWith(unchosenPerkList);
                iPerksLeft--;
                if (iPerksLeft == 0)
                {
                    theGame.dungeonMans.sprite = theGame.theRenderer.GetSpriteByName(theGame.heroSpriteData[0].strSpriteName);

                    eMainMenuState = MainMenuState.MMS_ChooseSprite;
                }
                selectedPerk = null;
                iMainMenuSelect = 0;
            }
        }

        /// <summary>
        /// First screen after InitMainMenu. It stops all audio every frame and draws the logo, a
        /// version line and text. After 5 seconds on screen it adds a prompt with a bobbing sword.
        /// From then on, DialogA, Close, Enter or Wait moves to the title, as can a click on the
        /// full-window frame it adds, whose click callback is GenericClickAction_Enter.
        /// </summary>
        private void Screen_PreviewAlert(GameTime gameTime, dmGame theGame)
        {
            dmAudio.StopEverything();
            wg2DRenderer r = theGame.theRenderer;
            r.SetActiveFont(r.fontNyala30);
            dmSprite sprDown = r.GetSpriteByName("scorpion_compy_sprite");

            Vector2 vCurPos = new Vector2(560, 10);

            r.DrawString("ָ ग़ հ ȅ ", vCurPos, Color.White);

            r.DrawSpriteToScreenCoordinates(r.GetSpriteByName("dungeonmans_logo"), 340, 32, 640, 141, false);
            vCurPos.Y += 128;
            vCurPos.X -= 98;
            r.SetActiveFont(r.fontNyala48);
            r.DrawString("࣑ ڷ ڐ 1.4.1", vCurPos, Color.White);
            vCurPos.Y += 128;
            vCurPos.X = 200;

            r.SetActiveFont(r.fontNyala24);
            r.currentLineDrawColor = Color.White;
            r.DrawWordWrappedString(" ԉ dz͏ǧ◚ॣⒽ╁㺐䧾❍܀䏘䳛䄝䲏垷㸯乷䢣挙᭕叠৑橍橣హ汇咝ಉ㆞ƭͅ", vCurPos, 1150);
            vCurPos.Y += 64;
            r.DrawWordWrappedString("Ƿŷ浟ة咝䵻䈛⚏氽䜴欻⍘⩺ᘙ᠅͙΀䝏ϩ䕀憁啑㞲⮾㟗䆞桎ᒜۻ➠䰈Ф搀䍀㋇叠৑橍橣హ君㒱㏋≝ݡᾖঅΤݷ①ᐶڋ≣⸞盻⎴奴宍ऱƁ⚶樉⴪Ͻ", vCurPos, 1150);
            vCurPos.Y += 64;
            r.DrawWordWrappedString("ᘎգ", vCurPos, 1150);
            vCurPos.Y += 64;
            r.DrawWordWrappedString("캝溋ٗჶ梔悥䉳㫂❁෍咎ՙ䋳✅ᳵළ̯ưᏱޥ摞䏾ল࣬ᓝϝࠞ۳୦Ý卜惡ᰐ洪࠱摃઼؃⮿৙ᆒ㏉ᩞేણ⩋禍曠⽘䶷⇖㖮Ԑϓᘚ䡿湋⦃ჿᐠ⯡㳛⢶ԩ㤐⋙␂㯴᳛ὑ⺤堢兢Я⯱δճ", vCurPos, 1150);
            vCurPos.Y += 64;
            r.DrawWordWrappedString("ெ䰲ޠɏ㩀#孜᠏ձ儺噃潠灯᳼৑橍橣కॠ㴎䬱煇Գϓ㛎栘Ћ᭡⹕Ȱ䇼ڶ㳻嗘Ⱐ慀ԗ㳿࿻⿿晥∸ӃᔲԊػ㉛ѭˋԢ౬ޠոˌ栮峉㠅㋘Ӡײ⎟家᝘ᘀ♨⢼婷榳Ԅ罿㩭", vCurPos, 1150);
            vCurPos.Y += 64;
            r.DrawWordWrappedString(" ⍦䚷䴂嫜ߖ⍷寺ݢ⸵⸏ʨᨏᗆ䨇Ď䙜呙΅大繃旙ᢒпլ⛳◲ů  觯ࠏɕũॵ栨좪ԉ½Ͼ㤡倱௱㆜ݿᔳﭤḭᐫǗ̜ٗ⽨ۍâᨤᏆ儧ֆ秿⪟┯㫲౨㐐̨凾氿఺夯᏷伟䋾㞉昣ಱൿܿᐫбℍ┄塼ⅆᬰ洄乒━朕৑橍橣ܿᐫڗΏ嫘塳㻳ṓ┿ഊ⡫㩠┯㫲৑橍橣ᜯᆗ⾎⪗㰷ҨػসՏͮ剪⮩♿å涿貏⋏½⒫㱉π䉉ᤨޏ๏ڮ卟啞᯾", vCurPos, 1150);

            // Nothing in this class resets fPreviewTimer, so once the first 5 seconds have passed
            // the prompt shows immediately on later visits.
            fPreviewTimer += (float)theGame.frameDeltaTime;
            if (fPreviewTimer > 5)
            {
                r.SetActiveFont(r.fontNyala48);
                vCurPos.Y += 64;
                vCurPos.X = 450;
                r.DrawString("Ǩ ׇ Ǿ ( ࠑ", vCurPos, Color.White);

                // The sine of total seconds times 6.28 completes about one cycle per second. It
                // moves the sword up to 8 pixels either side of a point 80 pixels left of the
                // prompt.
                float fSineMod = (float)System.Math.Sin(theGame.dTotalGameSeconds * 6.28f);
                r.DrawSpriteToScreenCoordinates(r.GetSpriteByName("ui_sword"), (int)(vCurPos.X - 80 + (int)(8 * fSineMod)), (int)vCurPos.Y + 12, 64, 20, false);

                ui_mouseFrame foolFrame;
                foolFrame = theGame.theUIFrames.AddFrame(0, 0, 1280, 900, 1, "preview");
                foolFrame.RemoveIfFalse = dmUICallbacks.MainMenu_InPreview;
                foolFrame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;

                if ((theGame.theInput.ExecutedActions.Contains(ActionButton.DialogA))
                        || (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                        || (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                        || (theGame.theInput.ExecutedActions.Contains(ActionButton.Wait)))
                {
                    eMainMenuState = MainMenuState.MMS_MainTitle;
                }
            }
        }

        /// <summary>
        /// Draws the logo and a list of hints 48 pixels apart. Each hint is bulleted with a sprite
        /// 80 pixels to its left, and some lines are continued 24 pixels below without a bullet.
        /// Any of DialogA, Close, Enter or Wait returns to the title.
        /// </summary>
        private void Screen_HowToPlay(GameTime gameTime, dmGame theGame)
        {
            wg2DRenderer r = theGame.theRenderer;
            r.SetActiveFont(r.fontNyala48);
            dmSprite sprDown = r.GetSpriteByName("scorpion_compy_sprite");

            Vector2 vCurPos = new Vector2(560, 10);

            r.DrawString("͙ Ɖ ع Ѷ ", vCurPos, Color.White);

            r.DrawSpriteToScreenCoordinates(r.GetSpriteByName("dungeonmans_logo"), 340, 32, 640, 141, false);
            vCurPos.X = 100;
            vCurPos.Y = 220;


            r.SetActiveFont(r.fontNyala24);
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString("+ ࠑ Ⱬ ׁ ʀ Ⴍ ц  ɮ , Ъ ѐ ]ⷐ㜟ఴ畴䲶ونĔԺЌɼښ暢䴪ݦ澫؎ण৑橍橣禯Ѳけ喔ڳࡪ摏᦮ࠏĢ晚ਭ࿰⡚剄嬱㈏爎Ӣ\"", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" Ő  Ϳ Ē ྮ ķ ꤱ\"", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" ̏ Ə Ӕ ɓ Ւ ؓ Ѿ Qঈ\"", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" Ӓ ݫ ؔ ࠑ ɏ ͵ Λ൞\"", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" ͳ Ǻ Ó ʶ ਸ ܐ ధ\"", vCurPos, Color.White);
            vCurPos.Y += 24;
            r.DrawString(" ѫ ͙ Ʊ ӛ ނ ڐ ⱻ \"", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" ޅ ӔŎӔإ ࡽ<Ǽŝ ˥", vCurPos, Color.White);
            vCurPos.Y += 24;
            r.DrawString("ঙ ԣ Ӧ ޜ ̉ ڔ ੲ Ϧ ħ ƍ Ƣ đ ۲ ɾ ſ ̼ Ś ੯ ", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" Ɲੌ Ƿ Ă Ȅ Ե ̨ Ӭ \u0A42 ҡ", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" Կ ੯ <Ҵ̎ ڐ ⸐ ", vCurPos, Color.White);
            vCurPos.Y += 48;
            r.DrawSpriteToScreenCoordinates(sprDown, (int)vCurPos.X - 80, (int)vCurPos.Y - 32, 64, 64, true);
            r.DrawString(" ਛ ˨ Ӷ ـ ޖ ྆ ̲ \u0591 \u0591 <", vCurPos, Color.White);
            vCurPos.Y += 48;


            if ((theGame.theInput.ExecutedActions.Contains(ActionButton.DialogA))
                    || (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                    || (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                    || (theGame.theInput.ExecutedActions.Contains(ActionButton.Wait)))
            {
                eMainMenuState = MainMenuState.MMS_MainTitle;
            }
        }

        /// <summary>
        /// Draws the logo at the top left, the credits text and a back button, and returns to the
        /// title on DialogA, Close, Enter or Wait.
        /// </summary>
        private void Screen_Credits(GameTime gameTime, dmGame theGame)
        {
            wg2DRenderer r = theGame.theRenderer;
            Vector2 vCurPos = new Vector2(132, 100);


            r.SetActiveFont(r.fontNyala24);
            r.DrawSpriteToScreenCoordinates(r.GetSpriteByName("dungeonmans_logo"), 0, 0, 640, 141, false);
            theGame.theRenderer.DrawString("ଋ⋖滔毆᫅ଠ࠹ӧ崥抗Ꮝ౜◨̸թᜂ䒈̔⮰ḻ愄౥ᵥ㪔氒᪗緦♡骈৑橍橣ܿᐫỐ蔈ྏſ᭼行⍐⚿缯ࡲ巜婟つ➟哀ឈ͔■", vCurPos, Color.White);

            r.DrawBackButton(32, 192, 2, dmUICallbacks.MainMenu_Credits);
            if ((theGame.theInput.ExecutedActions.Contains(ActionButton.DialogA))
                || (theGame.theInput.ExecutedActions.Contains(ActionButton.Close))
                || (theGame.theInput.ExecutedActions.Contains(ActionButton.Enter))
                || (theGame.theInput.ExecutedActions.Contains(ActionButton.Wait)))
            {
                eMainMenuState = MainMenuState.MMS_MainTitle;
            }
        }

        private void Screen_WorldSelection(GameTime gameTime, dmGame theGame)
        {
        }

        private void Screen_WorldGeneration(GameTime gameTime, dmGame theGame)
        {
            theGame.strActiveWorldName = "jibbatest_world_01";
        }

        /// <summary>
        /// Reads a summary of each of the three save slots into loadableHeroes, indexed by slot,
        /// and marks the start data as loaded. It is called on the first menu frame after a reset
        /// and again after an academy is erased. The return value is bCanLoadGame, which this
        /// method sets to true when any slot has data and never sets to false.
        /// </summary>
        private bool ReadInSaveData()
        {
            dmGame theGame = dmUtilities.theGame;

            loadableHeroes = new loadableWorldData[3];
            for (int i = 0; i < 3; i++)
            {
                loadableHeroes[i] = LoadSaveFromSlot(i);
                if (loadableHeroes[i] != null)
                {
                    bCanLoadGame = true;
                }
            }
            bStartDataHasBeenLoaded = true;
            return bCanLoadGame;
        }

        /// <summary>
        /// Entry point called each frame while the menu is shown. It opens menu drawing, reads the
        /// save slots on the first frame after InitMainMenu, runs the screen for the current state,
        /// then closes menu drawing. When nothing can be loaded, the cursor and the title selection
        /// both start at 1, so index 0, which the title skips in that case, is not selected.
        /// </summary>
        public void UpdateMainMenu(GameTime gameTime, dmGame theGame)
        {
            theGame.theRenderer.BeginDrawMainMenu();

            if (!bStartDataHasBeenLoaded)
            {
                ReadInSaveData();
                if (!bCanLoadGame)
                {
                    iMainMenuSelect = 1;
                    theGame.theRenderer.ui_SelectedStartMenuOption = 1;
                }
            }

            // Each frame runs exactly one screen, so a state change made by a screen takes effect
            // on the next frame.
            switch (eMainMenuState)
            {
                case MainMenuState.MMS_PreviewAlert:
                    Screen_PreviewAlert(gameTime, theGame);
                    break;

                case MainMenuState.MMS_MainTitle:
                    Screen_NewGameLoadGame(theGame);
                    break;

                case MainMenuState.MMS_EnterName:
                    Screen_EnterName(gameTime, theGame);
                    break;

                case MainMenuState.MMS_HowToPlay:
                    Screen_HowToPlay(gameTime, theGame);
                    break;

                case MainMenuState.MMS_Credits:
                    Screen_Credits(gameTime, theGame);
                    break;

                case MainMenuState.MMS_RollStats:
                    Screen_RollStats(gameTime, theGame);
                    break;

                case MainMenuState.MMS_ChooseClass:
                    Screen_ChooseClass(gameTime, theGame);
                    break;

                case MainMenuState.MMS_ChoosePerks:
                    Screen_ChoosePerks(gameTime, theGame);
                    break;

                case MainMenuState.MMS_ChooseSprite:
                    Screen_ChooseSprite(gameTime, theGame);
                    break;

                case MainMenuState.MMS_CharacterRejected:
                    Screen_CharacterRejected();
                    break;

                case MainMenuState.MMS_Options:
                    Screen_Options();
                    break;

                case MainMenuState.MMS_WorldGeneration:
                    Screen_GenerateNewWorld(gameTime, theGame);
                    break;

                case MainMenuState.MMS_WaitForWorld:
                    Screen_WaitForWorld();
                    break;

                case MainMenuState.MMS_DataCruncherMain:
                    Screen_DataCruncherMain(gameTime, theGame);
                    break;

                case MainMenuState.MMS_DataCruncherMonsters:
                    Screen_DataCruncherMonsters(gameTime, theGame);
                    break;

                case MainMenuState.MMS_DataCruncherEconomy:
                    Screen_DataCruncherEconomy(gameTime, theGame);
                    break;

                case MainMenuState.MMS_DataCruncherCharacter:
                    Screen_DataCruncherCharacterData(gameTime, theGame);
                    break;

                case MainMenuState.MMS_DataCruncherHallOfFame:
                    Screen_DataCruncherHallOfFame(gameTime, theGame);
                    break;

                case MainMenuState.MMS_SelectNewAcademySlot:
                    Screen_ShowLoadableHeroes(gameTime, theGame);
                    break;

                case MainMenuState.MMS_SelectGameToLoad:
                    Screen_ShowLoadableHeroes(gameTime, theGame);
                    break;
            }
            theGame.theRenderer.EndDrawMainMenu();
        }

        /// <summary>
        /// Collects characters until Enter pressed.
        /// </summary>
        public void UpdateInputBox(dmGame theGame)
        {
            // Does nothing unless a screen has activated the box; Select deactivates it, and the
            // screen must set the flag again to keep typing.
            if (!bInputBoxActive)
            {
                return;
            }

            if (strCurrentInputText == null)
            {
                strCurrentInputText = "";
            }

            // Backspace removes one character per action and does nothing on empty text.
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Backspace))
            {
                if (strCurrentInputText.Length > 0)
                    strCurrentInputText = strCurrentInputText.Substring(0, strCurrentInputText.Length - 1);
            }
            // Select finishes input. In feedback mode it finishes only on feedback page 2, and on
            // other pages it adds a newline and a space instead.
            if (theGame.theInput.ExecutedActions.Contains(ActionButton.Select))
            {
                if (theGame.bSendFeedbackMode)
                {
                    if (theGame.theRenderer.ui_iSecondFeedbackPageWindowIndex == 2)
                    {
                        bInputBoxActive = false;
                        bInputBoxReadyForCollection = true;
                    }
                    else
                    {
                        strCurrentInputText += "\n ";
                    }
                }
                else
                {
                    bInputBoxActive = false;
                    bInputBoxReadyForCollection = true;
                }
            }

            // At most one typed character is added per call, and none once the text reaches 3000
            // characters; a zero character means nothing was typed. This runs after the Select
            // check, so a character typed in the same frame as Select is still appended to the
            // collected text.
            if (strCurrentInputText.Length < 3000)
            {
                char chInput = theGame.theInput.GetSingleCharacter();

                if (chInput != 0)
                {
                    strCurrentInputText += chInput;
                }
            }

            // Characters the 18-point Nyala font lacks are replaced with its defaults on every
            // call, including text that was already stored.
            strCurrentInputText = theGame.theRenderer.fontNyala18.ReplaceMissingCharsWithDefaults(strCurrentInputText);
        }

        /// <summary>
        /// Builds a summary for one save slot. It looks in that slot's worlds folder, takes the
        /// first world directory, and searches each subdirectory of that world for a file ending in
        /// _hero.xml to load as the active hero. It returns null when the worlds folder is missing
        /// or has no world, and a summary with a null hero when no hero file exists.
        /// </summary>
        private loadableWorldData LoadSaveFromSlot(int iSlotNum)
        {
            dmGame theGame = dmUtilities.theGame;
            // theGame.iSaveSlot points at this slot while loading so that LoadDungeonmansActor
            // reads from it. It is restored before the final return.
            int iOldSaveSlot = theGame.iSaveSlot;
            theGame.iSaveSlot = iSlotNum;

            string dirPath = dmUtilities.GetSaveDirectory(iSlotNum) + "worlds\\";
            DirectoryInfo di = new DirectoryInfo(dirPath);
            if (!di.Exists)
            {
                // No directory for this world.
                return (null);
            }

            // GetDirectories runs again at each use, so every access reads the folder afresh.
            if (di.GetDirectories() != null)
            {
                if (di.GetDirectories().Count() == 0)
                {
                    // No worlds.
                    return (null);
                }
            }
            // Only the first world directory in the slot is used; its name becomes the world name
            // in the summary.
            string s = di.GetDirectories()[0].Name;

            DirectoryInfo worldDir = new DirectoryInfo(dirPath + "\\" + s);
            if (worldDir == null)
            {
                return (null);
            }

            int iNumChildDir = worldDir.GetDirectories().Count<DirectoryInfo>();

            loadableWorldData lwd = new loadableWorldData();
            lwd.strWorldName = s;

            for (int j = 0; j < iNumChildDir; j++)
            {
                DirectoryInfo curDir = worldDir.GetDirectories()[j];

                foreach (FileInfo fi in curDir.EnumerateFiles("*_hero.xml"))
                {
                    string strHero = fi.Name;
                    // Drops the 9 characters of _hero.xml, so bob_hero.xml gives bob.
                    strHero = strHero.Substring(0, strHero.Length - 9);

                    dmHero actorToLoad = theGame.LoadDungeonmansActor(strHero, s, true);
                    actorToLoad.AssignSprite(theGame.theRenderer.GetSpriteByName(actorToLoad.strHeroSprite));
                    lwd.activeHero = actorToLoad;
                    // Only the first hero file in each directory is taken, but the outer loop
                    // continues, so a hero found in a later directory replaces an earlier one.
                    break;
                }
            }

            theGame.iSaveSlot = iOldSaveSlot;
            return (lwd);
        }

        /*
         * Read through the file system and look for world data.
         * Then read in as much as is needed for title screen.
         */
        public void ReadInAllSaveNames(dmGame theGame)
        {
            // Looks in a worlds folder directly under the base directory, not in a numbered save
            // slot as LoadSaveFromSlot does.
            string dirPath = dmUtilities.GetBaseDirectory() + "worlds";
            DirectoryInfo di = new DirectoryInfo(dirPath);
            if (!di.Exists)
            {
                return;
            }
            // Each child directory is treated as one world, and the hero search inside it matches
            // LoadSaveFromSlot.
            int iNumChildDir = di.GetDirectories().Count();

            List<loadableWorldData> heroWorlds = new List<loadableWorldData>();
            int iFilled = 0;

            for (int i = 0; i < iNumChildDir; i++)
            {
                string s = di.GetDirectories()[i].ToString();
                DirectoryInfo worldDir = new DirectoryInfo(dirPath + "\\" + s);

                int iNumChildDir2 = worldDir.GetDirectories().Count<DirectoryInfo>();

                loadableWorldData lwd = new loadableWorldData();
                lwd.strWorldName = s;

                for (int j = 0; j < iNumChildDir2; j++)
                {
                    DirectoryInfo curDir = worldDir.GetDirectories()[j];

                    foreach (FileInfo fi in curDir.EnumerateFiles("*_hero.xml"))
                    {
                        string strHero = fi.Name;
                        strHero = strHero.Substring(0, strHero.Length - 9);

                        dmHero actorToLoad = theGame.LoadDungeonmansActor(strHero, s, true);
                        actorToLoad.AssignSprite(theGame.theRenderer.GetSpriteByName(actorToLoad.strHeroSprite));
                        lwd.activeHero = actorToLoad;
                        break;
                    }
                }
                // Worlds without a hero file are left out, so the resulting array holds only
                // loadable heroes, packed with no gaps.
                if (lwd.activeHero != null)
                {
                    heroWorlds.Add(lwd);
                    iFilled++;
                }
            }

            // When no hero is found, loadableHeroes keeps its previous contents and
            // strLastPlayedHero is cleared.
            if (iFilled == 0)
            {
                theGame.strLastPlayedHero = null;
                return;
            }

            // The array is sized to the heroes found and filled in directory order, replacing the
            // three-slot layout ReadInSaveData builds.
            loadableHeroes = new loadableWorldData[iFilled];
            for (int i = 0; i < iFilled; i++)
            {
                loadableHeroes[i] = heroWorlds[i];
            }
        }
    }
}
