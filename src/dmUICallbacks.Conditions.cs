/*
 * Callbacks for UI mouse frames, all reading or changing the single game reached through
 * dmUtilities.theGame. Methods that take only a frame and return bool report whether a mode flag,
 * a main-menu state or a dialog flag is active. Methods that also take a button index perform an
 * action and return an object, mostly null. Several actions don't act directly: they queue an
 * ActionButton on theInput.ExecutedActions. The feedback pair swap text through the shared
 * strCurrentInputText buffer.
 */
namespace DungeonMans
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public static partial class dmUICallbacks
    {
        /// <summary>
        /// These single-flag predicates each return one boolean field of the game and ignore the
        /// frame argument.
        /// </summary>
        public static bool GameInDialogMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bDialogBoxMode;
        }

        public static bool GameInSelectPowerMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bSelectPowerMode;
        }

        public static bool GameInProofDialogMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bSpendProofsMode;
        }

        public static bool GameInMasteriesMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bShowMasteriesMode;
        }

        public static bool GameInInventoryMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bInventoryMode;
        }

        public static bool GameInUseItemOnInventoryMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bSelectInventoryItemForEffectMode;
        }

        /// <summary>
        /// Combines GameInInventoryMode and GameInUseItemOnInventoryMode: true if either flag is
        /// set.
        /// </summary>
        public static bool GameInInventoryOrUseItemOnItemMode(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bInventoryMode || dmUtilities.theGame.bSelectInventoryItemForEffectMode);
        }

        public static bool GameInShopMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bShopMode;
        }

        /// <summary>
        /// The give UI is tied to the bGenericHowManyMode flag.
        /// </summary>
        public static bool GameInGiveUIMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bGenericHowManyMode;
        }

        public static bool GameInArmoryMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bArmoryMode;
        }

        public static bool GameInMuseumItemMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bMuseumItemMode;
        }
        public static bool GameInSongAndDance(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bSongAndDanceMode;
        }
        /// <summary>
        /// The two feedback predicates also check the renderer's page index. While feedback mode is
        /// on, only the frame for the current page, 0 or 1, matches.
        /// </summary>
        public static bool GameInFeedback0(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bSendFeedbackMode && (dmUtilities.theGame.theRenderer.ui_iFeedbackWindowPage == 0));
        }
        public static bool GameInFeedback1(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.bSendFeedbackMode && (dmUtilities.theGame.theRenderer.ui_iFeedbackWindowPage == 1));
        }
        public static bool GameInMainGameMenu(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bDrawMainInGameMenu;
        }
        public static bool GameInOptionsMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bOptionsMode;
        }
        public static bool GameInTargetingMode(ui_mouseFrame frame)
        {
            return dmUtilities.theGame.bTargetingMode;
        }

        /// <summary>
        /// Inverse of GameInSongAndDance.
        /// </summary>
        public static bool GameNotInSongAndDance(ui_mouseFrame frame)
        {
            return (!dmUtilities.theGame.bSongAndDanceMode);
        }

        /// <summary>
        /// Checks for a targeting icon object rather than the bTargetingMode flag.
        /// </summary>
        public static bool TargetingIconVisible(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.targetingIcon != null);
        }

        /// <summary>
        /// Only sets the renderer's fade flag; nothing in this method clears it.
        /// </summary>
        public static object DarkenTextWindow(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theRenderer.bFadeTextWindow = true;
            return null;
        }

        /// <summary>
        /// Each MainMenu_ predicate compares the menu's current state with one MainMenuState value.
        /// </summary>
        public static bool MainMenu_InTitleScreen(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_MainTitle);
        }

        public static bool MainMenu_LoadGame(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectGameToLoad);
        }

        public static bool MainMenu_SelectNewAcademySlot(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectNewAcademySlot);
        }

        public static bool MainMenu_InPreview(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_PreviewAlert);
        }

        public static bool MainMenu_Credits(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_Credits);
        }

        public static bool MainMenu_EnterName(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_EnterName);
        }

        public static bool MainMenu_ChoosePerks(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_ChoosePerks);
        }
        public static bool MainMenu_ChooseClass(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_ChooseClass);
        }
        public static bool MainMenu_RollStats(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_RollStats);
        }
        /// <summary>
        /// Finalize matches the MMS_ChooseSprite state.
        /// </summary>
        public static bool MainMenu_Finalize(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_ChooseSprite);
        }

        public static bool MainMenu_RejectCandidateConfirm(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_CharacterRejected);
        }
        /// <summary>
        /// True in both the load-game state and the new-academy-slot state, so one frame condition
        /// covers both screens.
        /// </summary>
        public static bool MainMenu_DrawSaveSlot(ui_mouseFrame frame)
        {
            dmGame theGame = dmUtilities.theGame;
            return ((theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectGameToLoad) ||
                (theGame.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_SelectNewAcademySlot));
        }

        /// <summary>
        /// These two read menu flags instead of eMainMenuState, so the erase and reject conditions
        /// can be true alongside any menu state.
        /// </summary>
        public static bool MainMenu_RemoveAcademyDialog(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.bAboutToEraseAcademy);
        }

        public static bool MainMenu_RejectCandidateDialog(ui_mouseFrame frame)
        {
            return (dmUtilities.theGame.mainMenu.bAboutToRejectCandidate);
        }

        /// <summary>
        /// The four how-many callbacks forward the click to genericHowManyDialog and ignore the
        /// button index.
        /// </summary>
        public static object GenericHowManyUI_Subtract(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.genericHowManyDialog.DecreaseGiveCount();
            return null;
        }

        public static object GenericHowManyUI_Add(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.genericHowManyDialog.IncreaseGiveCount();
            return null;
        }

        public static object GenericHowManyUI_Cancel(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.genericHowManyDialog.CancelItemExchange();
            return null;
        }

        public static object GenericHowManyUI_Confirm(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.genericHowManyDialog.CommitItemExchange();
            return null;
        }
        /// <summary>
        /// The feedback page has one shared input buffer, strCurrentInputText, and
        /// ui_iSecondFeedbackPageWindowIndex says which field it holds: 0 for the message, 1 for
        /// the email. Switching here from index 1 stores the buffer as the email and loads the
        /// saved message. Clicking the window that is already active only reasserts the index.
        /// </summary>
        public static object Feedback_MessageWindow(ui_mouseFrame frame, int iButton)
        {
            wg2DRenderer theRenderer = dmUtilities.theGame.theRenderer;
            dmMainMenuInterface mainMenu = dmUtilities.theGame.mainMenu;
            if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 1)
            {
                mainMenu.strFeedbackEmail = mainMenu.strCurrentInputText;
                mainMenu.strCurrentInputText = mainMenu.strFeedbackMessage;
            }
            theRenderer.ui_iSecondFeedbackPageWindowIndex = 0;
            return null;
        }
        /// <summary>
        /// Mirror of Feedback_MessageWindow: from index 0 the typed text is saved as the message
        /// and the stored email is loaded, then the index becomes 1.
        /// </summary>
        public static object Feedback_EmailWindow(ui_mouseFrame frame, int iButton)
        {
            wg2DRenderer theRenderer = dmUtilities.theGame.theRenderer;
            dmMainMenuInterface mainMenu = dmUtilities.theGame.mainMenu;
            if (theRenderer.ui_iSecondFeedbackPageWindowIndex == 0)
            {
                mainMenu.strFeedbackMessage = mainMenu.strCurrentInputText;
                mainMenu.strCurrentInputText = mainMenu.strFeedbackEmail;
            }
            theRenderer.ui_iSecondFeedbackPageWindowIndex = 1;
            return null;
        }
        /// <summary>
        /// var1 holds the stat index. The result of TryIncrease picks the increase sound or the
        /// back sound, and whatever PlayUIFX returns is returned.
        /// </summary>
        public static object IncreaseStatViaProofOfStremf(ui_mouseFrame frame, int iButton)
        {
            int iWhichStat = dmUtilities.GetIntValue(frame.var1);
            ui_spendProofsOfStremfDialog theSpendProofsDialog = dmUtilities.theGame.spendProofsDialog;
            return dmAudio.PlayUIFX(theSpendProofsDialog.TryIncrease(iWhichStat) ? "ui_increase_02" : "ui_back_02");
        }
        /// <summary>
        /// Same as the increase callback, using TryDecrease and the decrease sound.
        /// </summary>
        public static object DecreaseStatViaProofOfStremf(ui_mouseFrame frame, int iButton)
        {
            int iWhichStat = dmUtilities.GetIntValue(frame.var1);
            ui_spendProofsOfStremfDialog theSpendProofsDialog = dmUtilities.theGame.spendProofsDialog;
            return dmAudio.PlayUIFX(theSpendProofsDialog.TryDecrease(iWhichStat) ? "ui_decrease_02" : "ui_back_02");
        }
        /// <summary>
        /// Save and reject both return true after calling into the spend-proofs dialog.
        /// </summary>
        public static object ProofDialog_SaveChanges(ui_mouseFrame frame, int iButton)
        {
            ui_spendProofsOfStremfDialog theSpendProofsDialog = dmUtilities.theGame.spendProofsDialog;
            theSpendProofsDialog.ConfirmProofOfStremfSpending();
            return true;
        }
        public static object ProofDialog_RejectChanges(ui_mouseFrame frame, int iButton)
        {
            ui_spendProofsOfStremfDialog theSpendProofsDialog = dmUtilities.theGame.spendProofsDialog;
            theSpendProofsDialog.GoBackToSpendingPoints();
            return true;
        }
        /// <summary>
        /// Unlike the mode flags, confirm mode is asked of the spend-proofs dialog itself.
        /// </summary>
        public static bool ProofDialogInConfirmMode(ui_mouseFrame mouseFrame)
        {
            ui_spendProofsOfStremfDialog theSpendProofsDialog = dmUtilities.theGame.spendProofsDialog;
            return theSpendProofsDialog.InConfirmMode();
        }

        /// <summary>
        /// Toggles the panel's slide state and the masteries flag together, so the flag matches the
        /// panel only if the two start in step.
        /// </summary>
        public static object ChangeSkillsSlideState(ui_mouseFrame frame, int iButton)
        {
            dmUIMouseFrameManager theUIFrames = dmUtilities.theGame.theUIFrames;
            theUIFrames.skillsAndMasteriesPanel.ToggleSlideState();
            dmUtilities.theGame.bShowMasteriesMode = !dmUtilities.theGame.bShowMasteriesMode;
            return null;
        }
        /// <summary>
        /// Queues OpenGameMenu on the input's executed actions instead of opening the menu
        /// directly.
        /// </summary>
        public static object OpenMainGameMenu(ui_mouseFrame frame, int iButton)
        {
            dmUtilities.theGame.theInput.ExecutedActions.Add(ActionButton.OpenGameMenu);
            return null;
        }
    }
}
