/*
 * Draws the character-creation and world-setup screens of the main menu, plus the confirmation
 * dialogs and the world-generation progress screen, one call per frame. Each screen reads and
 * writes the shared dmMainMenuInterface state, chiefly iMainMenuSelect, which both keyboard
 * handling in the callbacks and mouse hover here can change. The screens register click frames
 * with theUIFrames on every draw, and where the input reports a frame as active they move the
 * selection to it. The selected row gets a sword sprite that oscillates horizontally from the game
 * clock. Boxes are built from 32-pixel UI tiles by DrawPreparedUIRectangle at the end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        public void DrawMainMenu_ChooseStats()
        {
            // bUI_DrawShadow is the flag DrawPreparedUIRectangle checks before drawing tile drop
            // shadows; nothing here resets it, so it stays set after this method returns.
            bUI_DrawShadow = true;
            bForceDropShadows = true;

            // Box size is given in 32-pixel tiles, so a 1280×800 window gives a 40×25 parchment
            // box covering the whole screen.
            DrawParchmentBox(0, 0, (int)(fWindowXSize / 32.0f), (int)(fWindowYSize / 32.0f));

            dmMainMenuInterface menu = theGame.mainMenu;
            dmUIMouseFrameManager ui = theGame.theUIFrames;


            Vector2 pos;
            ui_mouseFrame frame;

            SetActiveFont(fontNyala30);
            DrawString("^2Character: ^5" + theGame.strPlayerName + "^7", new Vector2(16.0f, 16.0f), Color.White);

            pos = new Vector2(100, 100);
            DrawString("^2Stats:", pos, Color.White);
            // Stat names sit at y 180; the click frames below start 60 pixels lower, at y 240.
            pos.Y += 80;
            pos.X = 96;
            SetActiveFont(fontNyala24);

            DrawLineOfStatNames(pos);


            Vector2 vec = pos;
            vec.Y += 60;

            // Six frames, 40 pixels apart, at y 240, 280 … 440: frames 0 to 4 line up with the
            // five roll rows drawn below, and frame 5 lines up with the line drawn after them.
            for (int i = 0; i < 6; i++)
            {
                // need mouse frame to check for mouse input
                frame = ui.AddClickFrame((int)vec.X, (int)vec.Y, 800, 30, 2, "rollstats_" + i.ToString(), dmUICallbacks.MainMenu_RollStats);
                // Hovering a row moves the selection, so mouse and keyboard share iMainMenuSelect.
                if (theGame.theInput.IsActiveFrame(frame))
                {
                    menu.iMainMenuSelect = i;
                }
                vec.Y += 40;
            }

            int j = 0;
            char q = 'a';
            // Sine of seconds times 6.28 completes about one cycle per second; times 8 below it
            // sways the sword up to 8 pixels either way.
            float theWiggle = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);

            int selectedIndex = menu.iMainMenuSelect;

            // While the reject dialog is pending, -1 matches no row, so no sword is drawn behind
            // the dialog.
            if (menu.bAboutToRejectCandidate)
            {
                selectedIndex = -1;
            }
            

            // Rows start at y 240, the same height as the first click frame.
            pos.Y += 60;
            pos.X = 96;
            for (int i = 0; i < 5; i++)
            {
                // The selected row is drawn in the larger font and gets the sword 80 pixels to the
                // left of its first value.
                if (i == selectedIndex)
                {
                    SetActiveFont(fontNyala30);
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                        (int)pos.X - 80 + (int)(8.0f * theWiggle),
                        (int)(pos.Y),
                        64, 20, false);
                }
                else
                {
                    SetActiveFont(fontNyala24);
                }
                // Four values per row over five rows reads statRolls[0] through statRolls[19], so
                // statRolls must hold at least 20 entries.
                for (int k = 0; k < 4; k++)
                {
                    // The caret code prefix is the row number plus one, so each row gets a
                    // different code.
                    theGame.theRenderer.DrawString("^" + (i+1).ToString() + "" + menu.statRolls[j].ToString(), pos, Color.White);
                    pos.X += 64;
                    j++;
                }

                q++;
                pos.Y += 40;
                pos.X = 96;
            }

            SetActiveFont(fontNyala24);

            // After five rows pos.Y is 440, matching click frame 5, which selects this last line.
            if (selectedIndex == 5)
            {
                SetActiveFont(fontNyala30);
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                    (int)pos.X - 80 + (int)(8.0f * theWiggle),
                    (int)(pos.Y),
                    64, 20, false);
            }
            DrawWordWrappedString("" + theGame.strPlayerName + "", pos, 600);

            SetActiveFont(fontNyala24);

        }





        /// <summary>
        /// Draws the naming screen: the text typed so far with a blinking cursor, and an error line
        /// while the text fails the menu's validity check.
        /// </summary>
        public void DrawMainMenu_CreateWorld()
        {
            dmMainMenuInterface menu = theGame.mainMenu;


            
            bUI_DrawShadow = true;
            bForceDropShadows = true;
            DrawDarkBox(320, 50, 20, 20);


            SetActiveFont(fontNyala30);

            Vector2 pos = new Vector2(100, 200);
            string str7 = "";
            string str8 = "";
            string str9 = "";
            currentLineDrawColor = Color.White;
            
            DrawWordWrappedString(str7, new Vector2(340, 70), 950);
            DrawWordWrappedString(str8, new Vector2(340, 230), 950);
            DrawWordWrappedString(str9, new Vector2(340, 300), 950);
            

            pos.Y += 40;

            String str = menu.strCurrentInputText;

            // The timer wraps back by one second, and the cursor shows in the second half of each
            // second; at 0.7 it shows, and at 1.2 it wraps to 0.2 and hides.
            fCursorBlinkTime += (float)theGame.frameDeltaTime;
            if (fCursorBlinkTime > 1.0f)
            {
                fCursorBlinkTime -= 1.0f;
            }
            if (fCursorBlinkTime > 0.5f)
            {
                // The cursor is appended only to the local copy, so strCurrentInputText itself
                // never contains it.
                str += "|";
            }


            // Underline at y 450 sits just below the 48-point text drawn from y 410.
            DrawLine(400, 450, 880, 450, 2, Color.White);
            SetActiveFont(fontNyala48);
            theGame.theRenderer.DrawString(str, new Vector2(400, 410), EvlatroColor.Cyan);

            SetActiveFont(fontNyala24);

            String err = "";
            // The check runs on the raw input without the cursor, and the error line is drawn
            // empty when the text passes.
            if (!menu.CheckStringForValidity(menu.strCurrentInputText))
            {
                err = "^1Enter an academy name made up of upper and lowercase letters, no spaces.^7";
            }
            DrawWordWrappedString(err, new Vector2(340, 620), 950);
        }

        /// <summary>
        /// Draws a two-choice dialog over the current screen; hovering either choice sets
        /// iMainMenuSelect to 0 or 1, and the sword marks the current one.
        /// </summary>
        public void DrawMainMenu_DialogRejectCandidate()
        {
            dmMainMenuInterface menu = theGame.mainMenu;
            dmUIMouseFrameManager ui = theGame.theUIFrames;
            float theWiggle = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);
            // The whole window is covered with m_DebugTexture tinted black at alpha 128 of 255,
            // dimming the screen behind the dialog.
            this.spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
            DrawParchmentBox(320, 64, 20, 4);


            DrawWordWrappedString("" + theGame.strPlayerName + "", new Vector2(340, 80), 960);

            SetActiveFont(fontNyala30);

            DrawString("Yes", new Vector2(420, 140), Color.White);
            // Each frame is 400 pixels wide starting at its label, so a click anywhere across that
            // span counts for the label.
            ui_mouseFrame frame = ui.AddClickFrame(420, 140, 400, 30, 2, "rejectcandidate_no", dmUICallbacks.MainMenu_RejectCandidateDialog);
            if (theGame.theInput.IsActiveFrame(frame))
            {
                menu.iMainMenuSelect = 0;
            }

            DrawString("^1No^7", new Vector2(720, 140), Color.White);
            frame = ui.AddClickFrame(720, 140, 400, 30, 2, "rejectcandidate_yes", dmUICallbacks.MainMenu_RejectCandidateDialog);
            if (theGame.theInput.IsActiveFrame(frame))
            {
                menu.iMainMenuSelect = 1;
            }


            // Left choice gets the sword at x 340, left of its label at 420; the right choice gets
            // it at 840, right of its label at 720, with a different last argument.
            if (menu.iMainMenuSelect == 0)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                    340 + (int)(8.0f * theWiggle),
                    140,
                    64, 20, false);
            }
            else if (menu.iMainMenuSelect == 1)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                    840 + (int)(8.0f * theWiggle),
                    140,
                    64, 20, true);
            }


        }


        /// <summary>
        /// Draws a confirmation dialog for removing the named academy, sizing a centered parchment
        /// box to the question's width.
        /// </summary>
        public void DrawMainMenu_DialogEraseAcademy(String strAcademyName)
        {
            dmMainMenuInterface menu = theGame.mainMenu;
            dmUIMouseFrameManager ui = theGame.theUIFrames;
            float theWiggle = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);
            this.spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));


            String str = "^5Remove academy: ^2" + strAcademyName + "?^7";
            Vector2 vec;
            Int32 boxXSize;
            // The width is measured before the font switch below, so it uses whichever font was
            // active on entry.
            vec = MeasureString(str);
            // Width in 32-pixel tiles plus two tiles of margin; a 300-pixel string gives
            // floor(9.375) = 9, plus 2 = 11.
            boxXSize = (int)(Math.Floor(vec.X / 32.0f)+2);
            // An even tile count lets the box split into two equal halves around x 640; the 11
            // above becomes 12, so the box spans 448 to 832.
            if (boxXSize % 2 != 0)
            {
                boxXSize++; // the increased size will make a parchment box have an even width
            }
            SetActiveFont(fontNyala30);
            DrawParchmentBox((640 - ((boxXSize / 2) * 32)), 128, boxXSize, 6);


            DrawStringCentered(str, new Vector2(640, 150), Color.White, -1);

            // Right edge of the box; with 12 tiles this is 640 + 6 × 32 = 832.
            int textXPos = 640 + ((boxXSize / 2) * 32);


            // Left choice starts 16 pixels inside the box's left edge.
            DrawString("No", new Vector2((640 - ((boxXSize/2) * 32)) + 16, 240), Color.White);
            ui_mouseFrame frame = ui.AddClickFrame(640 - ((boxXSize / 2) * 32), 240, 400, 30, 2, "removeacademy_no", dmUICallbacks.MainMenu_RemoveAcademyDialog);
            if (theGame.theInput.IsActiveFrame(frame))
            {
                menu.iMainMenuSelect = 0;
            }

            String ruh = "^1Kill it";
            Vector2 measure;
            measure = MeasureString(ruh);
            // Right-aligned: the text ends 16 pixels inside the box's right edge.
            DrawString(ruh, new Vector2(textXPos - 16 - measure.X, 240), Color.White);
            // The frame starts at the text's measured width back from the right edge and runs 400
            // pixels to the right, past the box edge.
            frame = ui.AddClickFrame((int)(textXPos - measure.X), 240, 400, 30, 2, "removeacademy_yes", dmUICallbacks.MainMenu_RemoveAcademyDialog);
            if (theGame.theInput.IsActiveFrame(frame))
            {
                menu.iMainMenuSelect = 1;
            }


            if (menu.iMainMenuSelect == 0)
            {
                // Sword sits 80 pixels left of the box for the left choice, and 8 pixels right of
                // the box edge for the right choice.
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                    (640 - ((boxXSize / 2) * 32)) - 80 + (int)(8.0f * theWiggle),
                    250,
                    64, 20, false);
            }
            else if (menu.iMainMenuSelect == 1)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                    textXPos + 8 + (int)(8.0f * theWiggle),
                    250,
                    64, 20, true);
            }

        }



        /// <summary>
        /// Draws the launch dialog for the hero chosen to load: its sprite, current adventure text,
        /// two choices marked by the sword, and a fade once loading has finished.
        /// </summary>
        public void DrawMainMenu_DialogLaunchSavedGame()
        {
            dmMainMenuInterface menu = theGame.mainMenu;
            // selectedHeroToLoad and its activeHero must be set before this screen is drawn, as
            // both are read without a check.
            dmHero theHero = theGame.selectedHeroToLoad.activeHero;

            float theWiggle = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);
            this.spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
            bUI_DrawShadow = true;
            bForceDropShadows = true;
            DrawParchmentBox(320, 64, 20, 10);

            SetActiveFont(fontNyala30);
            DrawWordWrappedString("", new Vector2(510, 80), 960);
            theGame.theRenderer.DrawSpriteToScreenCoordinates(theHero.sprite, 340, 140, 64, 64, true, Color.White);
            theGame.theRenderer.DrawWordWrappedString(theHero.currentAdventureString, new Vector2(420, 140), 900);


            SetActiveFont(fontNyala30);

            // Unlike the other dialogs, no click frames are added here, so only iMainMenuSelect
            // set elsewhere moves the sword.
            if (menu.iMainMenuSelect == 0)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                    340 + (int)(8.0f * theWiggle),
                    290,
                    64, 20, false);
            }

            DrawString("Launch", new Vector2(420, 290), Color.White);

            if (menu.iMainMenuSelect == 1)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                    840 + (int)(8.0f * theWiggle),
                    290,
                    64, 20, true);
            }

            DrawString("^1Back^7", new Vector2(720, 290), Color.White);

            // The fade is drawn last so it covers everything else in the dialog; the maximum time
            // passed is 3 seconds.
            if (theGame.mainMenu.bGameLoadedReadyToGo)
            {
                DrawMainMenu_FadedScreen(theGame.mainMenu.fReadyToGoTimer, 3.0f);
            }

        }

        /// <summary>
        /// Covers the window in black whose alpha falls linearly as fTime rises toward fMaxTime.
        /// </summary>
        public void DrawMainMenu_FadedScreen(float fTime, float fMaxTime)
        {
            float fPercent;
            // With fMaxTime 3: fTime 0 gives alpha 1 (fully black), 1.5 gives 0.5, and 3 gives 0
            // (fully clear).
            fPercent = 1.0f - (fTime/fMaxTime);

            this.spriteBatch.Draw(m_DebugTexture.Texture,
                new Rectangle(0, 0,
                    (int)fWindowXSize,
                    (int)fWindowYSize),
                    new Color(0.0f, 0.0f, 0.0f, fPercent));

        }

        /// <summary>
        /// Draws the notice shown after rejecting the stats, with one frame over the screen so a
        /// click anywhere confirms it.
        /// </summary>
        public void DrawMainMenu_CharacterRejected()
        {
            DrawParchmentBox(320, 64, 20, 12);


            String str7 = ""
                + theGame.strPlayerName;

            str7 += " It's ok, you can change your character stats. ^5 " + theGame.strPlayerName + "";

            str7 += "";
            DrawWordWrappedString(str7, new Vector2(340, 80), 960);

            // The frame covers 1280×800 from the origin, which is the full screen only for a
            // window of that size.
            theGame.theUIFrames.AddClickFrame(0, 0, 1280, 800, 2, "rejectcandidate_accept", dmUICallbacks.MainMenu_RejectCandidateConfirm);
        }



        /// <summary>
        /// Draws the class list with the rolled stats on top and a description panel on the right
        /// for the selected class, storing that class in menu.selectedClass.
        /// </summary>
        public void DrawMainMenu_ChooseClass()
        {
            dmUIMouseFrameManager ui = theGame.theUIFrames;
            
            bUI_DrawShadow = true;
            bForceDropShadows = true;
            // The light box at the window width minus 670 is the panel that the descriptions below
            // fill, starting 20 pixels further right.
            DrawParchmentBox(0, 0, (int)(fWindowXSize / 32.0f), (int)(fWindowYSize / 32.0f));
            DrawLightBox((int)(fWindowXSize - 670), 36, 20, 16 + 7);

            dmMainMenuInterface menu = theGame.mainMenu;

            double wiggleSin = Math.Sin(theGame.dTotalGameSeconds * 6.28);

            Vector2 pos;
            ui_mouseFrame frame;

            SetActiveFont(fontNyala30);
            DrawString("^2Character: ^5" + theGame.strPlayerName + "^7", new Vector2(16.0f, 16.0f), Color.White);

            SetActiveFont(fontNyala24);
            pos = new Vector2(16, 48);
            DrawLineOfStatNames(pos);

            // The first four chosen stats go in 64-pixel columns on the row under the stat names
            // drawn at y 48.
            pos.X = 16;
            pos.Y = 72;
            for (int i = 0; i < 4; i++)
            {
                DrawString(theGame.selectedStatsFromMenu[i].ToString(), pos, Color.White);
                pos.X += 64;
            }


            SetActiveFont(fontNyala30);
            pos = new Vector2(100, 100);
            theGame.theRenderer.DrawString("Choose a ^5"+theGame.strPlayerName+"s^7 class. ", pos, Color.White);
            pos.Y += 18;

            // listBoxList is refilled on every draw, and the loop below casts each entry to
            // dmCharacterClass.
            theGame.FillListBoxWith(typeof(dmCharacterClass));
            pos.Y += 100;

            int iter = 0;
            bool bDone = false;


            foreach(dmCharacterClass otherClass in theGame.listBoxList)
            {
                // Frames start 64 pixels left of the name so the sword area also counts as part of
                // the row.
                frame = ui.AddFrame((int)(pos.X - 64), (int)(pos.Y), 600, 30, 2, "perk_" + otherClass.strClassName);
                frame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
                frame.RemoveIfFalse =dmUICallbacks.MainMenu_ChooseClass;        // this causes the UI to always be reloaded

                if (theGame.theInput.IsActiveFrame(frame))
                {
                    menu.iMainMenuSelect = iter;
                }

                // The class is chosen only by drawing its selected row, so selectedClass follows
                // iMainMenuSelect one frame at a time.
                if (menu.iMainMenuSelect == iter && !bDone)
                {
                    bDone = true;

                    menu.selectedClass = otherClass;



                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                        (int)(pos.X - 80 + (int)(10.0f * wiggleSin)),
                        (int)(pos.Y),
                        64, 20, false);
                    // Not-implemented classes show only their description, in dark grey; locked
                    // classes add a header line above it; other classes show the description plus
                    // protips when present.
                    if (otherClass.bDisplayOnlyClassNotImplemented)
                    {
                        currentLineDrawColor = Color.DarkGray;
                        DrawWordWrappedString(otherClass.strClassDescription, new Vector2((int)fWindowXSize - 650, 54), 1240);
                        DrawString("", new Vector2(636, 316), EvlatroColor.Cyan);
                    }
                    else if (otherClass.bClassLocked)
                    {
                        currentLineDrawColor = Color.White;
                        DrawWordWrappedString("^1Class Locked^7", new Vector2((int)fWindowXSize - 650, 54), (int)fWindowXSize - 40);
                        DrawWordWrappedString(otherClass.strClassDescription, new Vector2((int)fWindowXSize - 650, 54 + 30), (int)fWindowXSize - 40);
                        DrawWordWrappedString("", new Vector2(636, 350), 1240);
                    }
                    else
                    {
                        currentLineDrawColor = Color.White;
                        DrawWordWrappedString(otherClass.strClassDescription, new Vector2((int)fWindowXSize - 650, 54), (int)fWindowXSize - 40);

                        if (otherClass.strProtips != null)
                        {
                            DrawString("", new Vector2((int)fWindowXSize - 650, 316), EvlatroColor.Yellow);
                            DrawWordWrappedString(otherClass.strProtips, new Vector2((int)fWindowXSize - 650, 350), (int)fWindowXSize - 40);
                        }

                    }

                }


                // Row color mirrors the panel: dark grey for not-implemented or locked classes,
                // white otherwise.
                if (otherClass.bDisplayOnlyClassNotImplemented)
                {
                    DrawString(otherClass.strClassName, pos, Color.DarkGray);
                }
                else if (otherClass.bClassLocked)
                {
                    DrawString(otherClass.strClassName, pos, Color.DarkGray);
                }
                else
                {
                    DrawString(otherClass.strClassName, pos, Color.White);
                }
                pos.Y += 46;
                iter++;



                
            }
            


            // Clamping runs after drawing, so an out-of-range value shows no sword for one frame;
            // with 7 classes a selection of 9 becomes 6, and a negative one becomes 0.
            if (menu.iMainMenuSelect >= (iter))
            {
                menu.iMainMenuSelect = (iter) - 1;
            }
            else if (menu.iMainMenuSelect < 0)
            {
                menu.iMainMenuSelect = 0;
            }


        }

        /// <summary>
        /// Draws the perk list with the character summary and remaining academy points, storing the
        /// selected perk in menu.selectedPerk.
        /// </summary>
        public void DrawMainMenu_ChoosePerks()
        {
            dmUIMouseFrameManager ui = theGame.theUIFrames;

            bUI_DrawShadow = true;
            bForceDropShadows = true;
            DrawParchmentBox(0, 0, (int)(fWindowXSize / 32.0f), (int)(fWindowYSize / 32.0f));
            DrawLightBox((int)(fWindowXSize - 670), 36, 20, 16 + 7);

            dmMainMenuInterface menu = theGame.mainMenu;

            double wiggleSin = Math.Sin(theGame.dTotalGameSeconds * 6.28);

            Vector2 pos;
            ui_mouseFrame frame;



            SetActiveFont(fontNyala30);
            // The header adds the chosen class name to the character name.
            DrawString("^2Character: ^5" + theGame.strPlayerName + "^7" + ", " + theGame.chosenClassName, new Vector2(16.0f, 16.0f), Color.White);

            SetActiveFont(fontNyala24);
            pos = new Vector2(16, 48);
            DrawLineOfStatNames(pos);

            pos.X = 16;
            pos.Y = 72;
            for (int i = 0; i < 4; i++)
            {
                DrawString(theGame.selectedStatsFromMenu[i].ToString(), pos, Color.White);
                pos.X += 64;
            }

            SetActiveFont(fontNyala30);


            pos = new Vector2(100, 100);
            String str = "";
            str = "" + theGame.strPlayerName + "^7. ";
            // Both branches print the same count and differ only in the caret code after the
            // number.
            if (menu.iPerksLeft > 1)
            {
                str += "\n ^2You have ^3" + menu.iPerksLeft + "^7 academy points to spend.";
            }
            else
            {
                str += "\n ^2You have ^3" + menu.iPerksLeft + "^2 academy points to spend.";
            }
            
            theGame.theRenderer.DrawWordWrappedString(str, pos, 630);

            int iter = 0;
            pos.Y = 200;
            bool bDone = false;
            // Unlike the class screen, the list is not filled here, so listBoxList must already
            // hold dmPerk entries or the cast fails.
            foreach (dmPerk otherPerk in theGame.listBoxList)
            {
                String perkName = "";
                String perkDescription = "";
                // Name and description come back by ref, starting from empty strings each pass.
                otherPerk.GetNameAndDescription(ref perkName, ref perkDescription);



                frame = ui.AddFrame((int)(pos.X-64), (int)(pos.Y), 600, 30, 2, "perk_" + perkName);
                frame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
                frame.RemoveIfFalse = dmUICallbacks.MainMenu_ChoosePerks;        // this causes the UI to always be reloaded

                if (theGame.theInput.IsActiveFrame(frame))
                {
                    menu.iMainMenuSelect = iter;
                }
                // The selected perk's description fills the right-hand panel, the same spot the
                // class screen uses.
                if (menu.iMainMenuSelect == iter && !bDone)
                {
                    bDone = true;
                    menu.selectedPerk = otherPerk;

                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"),
                        (int)(pos.X-80) + (int)(10.0f * wiggleSin),
                        (int)(pos.Y),
                        64, 20, false);
                    DrawWordWrappedString(perkDescription, new Vector2((int)fWindowXSize - 650, 54), (int)fWindowXSize - 50);
                }

                DrawString(perkName, pos, Color.White);
                // Rows are 38 pixels apart here, against 46 on the class screen, so perk frames
                // and rows stay in step at that spacing.
                pos.Y += 38;
                iter++;
            }
            

            
            // Same clamp as the class screen: the selection is kept within 0 to the perk count
            // minus one.
            if (menu.iMainMenuSelect >= (iter))
            {
                menu.iMainMenuSelect = (iter) - 1;
            }
            else if (menu.iMainMenuSelect < 0)
            {
                menu.iMainMenuSelect = 0;
            }


        }

        /// <summary>
        /// Draws the world-generation wait screen: the active world name, a progress bar driven by
        /// iThreadCompleteNumber, and an Enter prompt at completion.
        /// </summary>
        public void DrawMainMenu_WaitForWorld()
        {


            bUI_DrawShadow = true;
            bForceDropShadows = true;

            // draw the background box
            DrawDarkBox(192, 50, 28, (18 - 2));


            SetActiveFont(fontNyala30);

            String str = "";

            str += "" + theGame.strActiveWorldName+"";

            str += "";
            str += "";
            String str2 = "";

            str2 += "";
            str2 += "";
            String str3 = "";


            // The text box origin is the dark box corner plus a 26, 20 margin.
            DrawWordWrappedString(str, new Vector2(192 + 26, 50 + 20), 1078);


            
            {

                DrawWordWrappedString(str2, new Vector2(192 + 26, 50 + 205), 1078);
                DrawWordWrappedString(str3, new Vector2(192 + 26, 475), 1078);

                Vector2 pos = new Vector2(320, 600);

                // A 20×3 tile box at 32 pixels per tile is 640×96; the bar below is inset 16
                // pixels, leaving 608 pixels of track.
                DrawDarkBox((int)pos.X, (int)pos.Y, 20, 3);

                // iThreadCompleteNumber is read as a percentage; 45 gives 0.45 and a bar 608 ×
                // 0.45 = 273.6, truncated to 273 pixels.
                float percentComplete = (float)((float)theGame.iThreadCompleteNumber / 100.0f);

                spriteBatch.Draw(this.m_DebugTexture.Texture, new Rectangle((int)(pos.X+16), (int)(pos.Y+16),
                    (int)(608 * percentComplete), 64), new Color(0, 0, 128, 128));
                SetActiveFont(fontNyala48);
                this.DrawString(theGame.iThreadCompleteNumber.ToString() + "%", new Vector2(pos.X + 300, pos.Y+30), Color.White);

                // The prompt appears only at exactly 100, not for any value past it.
                if (theGame.iThreadCompleteNumber == 100)
                {
                    SetActiveFont(fontNyala24);
                    DrawString("[^3" + "Enter" + "^7" + "]", new Vector2(pos.X + 220, pos.Y + 100), Color.White);
                }

            }
        }





        /// <summary>
        /// Uses the default 32×32 pixel tile size.
        /// </summary>
        public void DrawPreparedUIRectangle(int screenXLoc, int screenYLoc, int width, int height)
        {
            DrawPreparedUIRectangle(screenXLoc, screenYLoc, width, height, 32, 32);
        }


        // render some tiles
        public void DrawPreparedUIRectangle(int screenXLoc, int screenYLoc, int width, int height, int uiTileWidth, int uiTileHeight)
        {
            // ui_renderblocks is read in row-major order and must hold at least width × height
            // entries.
            int totalBlocks = width * height;
            for (int i = 0; i < totalBlocks; i++)
            {
                textureRect = GetOokDialogTileTextureSource((OokNewDialogBlock)(ui_renderblocks[i]));

                // Get the target screen pos
                screenPosRect.X = screenXLoc + (i % width * uiTileWidth);
                // Integer division and modulo turn the index into a column and row; with width 20,
                // index 45 is column 5, row 2, drawn at 160, 64 with 32-pixel tiles.
                screenPosRect.Y = screenYLoc + (i / width * uiTileHeight);
                screenPosRect.Width = uiTileWidth;
                screenPosRect.Height = uiTileHeight;

                // draw the drop shadow
                if (bUI_DrawShadow)
                {
                    Rectangle shadowTextureRect;
                    Rectangle shadowScreenPosRect;


                    shadowTextureRect = textureRect;
                    // The shadow uses the same tile taken 8 × 33 = 264 pixels further right in the
                    // sheet, and it is drawn 8 pixels down and right before the tile so the tile
                    // covers its top-left part.
                    shadowTextureRect.X += (8 * 33);
                    shadowScreenPosRect = screenPosRect;
                    shadowScreenPosRect.X += 8;
                    shadowScreenPosRect.Y += 8;
                    spriteBatch.Draw(this.ui_spritesheet.Texture, shadowScreenPosRect,
                        shadowTextureRect, Color.White);

                }

                Int32 columnToUse = ui_dialog_textureSourceColumn;
                // Each tile adds 0 or 1 to the base column, picking between two source variants 66
                // pixels apart from the static random sequence; the shadow above is taken from the
                // rectangle before this shift.
                columnToUse += (int)(dmUtilities.GetNextStaticRandom() % 2);
                textureRect.X += (66 * columnToUse);
                spriteBatch.Draw(this.ui_spritesheet.Texture, screenPosRect,
                    textureRect, Color.White);

            }
        }




    }
}
