/*
 * Draws dialog boxes, save slots, the game-over, options and title menus, name entry, and the
 * compact nine-slot paper doll. Most methods register ui_mouseFrame hit areas while they draw and
 * tie each one to a RemoveIfFalse check for the current game mode. Hovering a frame
 * (IsActiveFrame) updates a selection field such as ui_iSelectedDialogResponseIndex or
 * ui_Options_SelectedOption. That field decides where the wiggling sword cursor and the highlight
 * colour appear. Some methods call spriteBatch.Begin and End themselves. The title screen instead
 * ends the caller's batch and opens a new one for the caller to close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;


namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Draws one slot of the compact paper doll. When the cursor is on the right side of the
        /// shop and rests on this slot, the slot is tinted cyan, its dollPositions entry becomes
        /// currentDollPosition, and the targeting sprite is drawn over it.
        /// </summary>
        void ui_DrawSkinnyItemSlot(int iSlotIdx, ESlot slot, Texture2D tex, Rectangle destRect, Rectangle spriteRect)
        {
            dmEquippable[] equippedItems = theGame.dungeonMans.equippedItems;

            Color colorToUse = Color.White;
            if (theGame.bOnLeftSideOfShopWindow == false)
            {
                if (ui_iSkinnyPaperDollSlotNum == iSlotIdx)
                {
                    currentDollPosition = dollPositions[(int)slot];
                    colorToUse = EvlatroColor.Cyan;
                }
            }

            if (equippedItems[(int)slot] == null)
            {
                
                spriteBatch.Draw(tex, destRect, spriteRect, colorToUse);
            }
            else
            {
                // Don't draw the slot image if there's an item. This is because some item images are partially transparent.
                spriteRect.X = 0;
                spriteBatch.Draw(tex, destRect, spriteRect, colorToUse);
                DrawSpriteToScreenCoordinates(equippedItems[(int)slot].sprite, destRect.X, destRect.Y, 48, 48);
            }
            if (theGame.bOnLeftSideOfShopWindow == false)
            {
                if (ui_iSkinnyPaperDollSlotNum == iSlotIdx)
                {
                    DrawTargetingSpriteAtScreenLoc(destRect);
                }
            }
        }

        /// <summary>
        /// Clamps the slot cursor to 0–8 and then lays out nine 48 px slots in two columns 64 px
        /// apart. Each slot uses the next 48 px column of the equipment_grid sprite, from X 48 up
        /// to 432.
        /// </summary>
        void ui_DrawSkinnyPaperDoll(int xLoc, int yLoc)
        {
            DrawDarkBox(xLoc, yLoc, 6, 14);
            DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, xLoc + 64, yLoc + 20, 64, 64);
            // Now draw the item slots.
           
            if (ui_iSkinnyPaperDollSlotNum < 0)
            {
                ui_iSkinnyPaperDollSlotNum = 0;
            }
            if (ui_iSkinnyPaperDollSlotNum > 8)
            {
                ui_iSkinnyPaperDollSlotNum = 8;
            }

            
            dmSprite equipmentGridSprite = GetSpriteByName("equipment_grid");
            Texture2D tex = m_ListOfTextures[equipmentGridSprite.iTextureID].Texture;
            Rectangle spriteRect;
            spriteRect.X = 48;
            spriteRect.Y = 383;
            spriteRect.Width = 48;
            spriteRect.Height = 48;
            Rectangle destRect;
            destRect.X = xLoc + 40;
            destRect.Y = yLoc + 96;
            destRect.Height = 48;
            destRect.Width = 48;

            // Slot 0
            ui_DrawSkinnyItemSlot(0, ESlot.ES_RightHand, tex, destRect, spriteRect);

            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X + 64;
            // Slot 1
            ui_DrawSkinnyItemSlot(1, ESlot.ES_LeftHand, tex, destRect, spriteRect);

            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X - 64;
            destRect.X = destRect.X + 32;
            destRect.Y = destRect.Y + 64;
            // Slot 2
            ui_DrawSkinnyItemSlot(2, ESlot.ES_Ranged, tex, destRect, spriteRect);

            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X - 32;
            destRect.Y = destRect.Y + 64;
            // Slot 3
            ui_DrawSkinnyItemSlot(3, ESlot.ES_Shoulders, tex, destRect, spriteRect);

            // Slot 4
            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X + 64;
            ui_DrawSkinnyItemSlot(4, ESlot.ES_Chest, tex, destRect, spriteRect);

            // Slot 5
            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X - 64;
            destRect.Y = destRect.Y + 64;
            ui_DrawSkinnyItemSlot(5, ESlot.ES_Pants, tex, destRect, spriteRect);

            // Slot 6
            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X + 64;
            ui_DrawSkinnyItemSlot(6, ESlot.ES_Boots, tex, destRect, spriteRect);

            // Slot 7
            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X - 64;
            destRect.Y = destRect.Y + 64;
            ui_DrawSkinnyItemSlot(7, ESlot.ES_RingRight, tex, destRect, spriteRect);

            // Slot 8
            spriteRect.X = spriteRect.X + 48;
            destRect.X = destRect.X + 64;
            ui_DrawSkinnyItemSlot(8, ESlot.ES_RingLeft, tex, destRect, spriteRect);
        }

        /// <summary>
        /// Opens and closes its own sprite batch, so it must not be called while another Begin is
        /// active. A negative _xLoc or _yLoc asks for automatic placement.
        /// </summary>
        public void DrawSmallDialogBox(int _xLoc, int _yLoc, int iBonusWidth, int iBonusHeight)
        {
            spriteBatch.Begin();
            dmDialogBox db = theGame.currentDialogBox;
            int xLoc = _xLoc >= 0 ? _xLoc : 0;
            // The default Y is 40% of the window height. An X of zero, whether defaulted or passed
            // in, is then replaced by a side chosen from the hero's screen position.
            int yLoc = _yLoc >= 0 ? _yLoc : (int)((float)fWindowYSize * .4f);

            if (xLoc == 0)
            {
                // If the screen position minus the hero's X is at least -10, the box goes at 60%
                // of the width. Otherwise it goes at 10%.
                if (fXScreenPosThisFrame - theGame.dungeonMans.Location.X >= -10f)
                {
                    xLoc = (int)((float)fWindowXSize * .6f);
                }
                else
                {
                    xLoc = (int)((float)fWindowXSize * .1f);
                }
            }
            else
            {
                // Have a see-through box covering the whole map when talking to this guy.
                Rectangle rect = new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize);
                // Only explicitly placed boxes dim the whole window, using 50% black.
                spriteBatch.Draw(m_DebugTexture.Texture, rect, textureRect, new Color(0, 0, 0, 128));
            }

            bUI_DrawShadow = true; 
            DrawParchmentBox(xLoc, yLoc, 9 + iBonusWidth, 6 + iBonusHeight);


            // When the instigator is set and the stored sprite list is not requested, the
            // instigator's own sprites are centred in a 64 px cell and bottom-aligned 80 px below
            // the top. Otherwise db.instigatorSprites are used. In both cases sprites are mirrored
            // unless bDontReverseSprite is set.
            if(db.dialogInstigator != null && db.bUseInstigatorSpriteList == false)
            {
                WorldTile theTile = theGame.theCurrentLevel.GetTile(db.dialogInstigator.Location);
                if(db.dialogInstigator != null)
                {
                    List<dmSprite> spritesToDraw = db.dialogInstigator.SpritesToDrawInDialogBox();
                    foreach (dmSprite sp in spritesToDraw)
                    {
                        DrawSpriteToScreenCoordinates(sp, xLoc + 16 + (32 - sp.Width/2), yLoc + 16 + 64 - sp.Height, sp.Width, sp.Height, !db.bDontReverseSprite);
                    }
                }
            }
            else
            {
                foreach (dmSprite sp in db.instigatorSprites)
                {
                    DrawSpriteToScreenCoordinates(sp, xLoc + 16, yLoc + 16 + 64 - sp.Height, sp.Width, sp.Height, !db.bDontReverseSprite);
                }
            }

            Vector2 vStrLoc;
            vStrLoc.X = xLoc + 96;
            vStrLoc.Y = yLoc + 16;

            currentLineDrawColor = Color.White;
            bForceDropShadows = true;
            DrawWordWrappedString(db.strDialogText, vStrLoc, xLoc + 280);

            vStrLoc.X = xLoc + 80;
            // The responses are packed above a fixed bottom line at 200 px minus 32. For example,
            // three responses start at yLoc+114.
            vStrLoc.Y = yLoc + 200 - db.iNumResponses*18 - 32;

            dmUIMouseFrameManager uiManager = theGame.theUIFrames;

            // The keyboard selection wraps around: past the end returns to 0, and below 0 jumps to
            // the last response.
            if (ui_iSelectedDialogResponseIndex >= db.iNumResponses)
            {
                ui_iSelectedDialogResponseIndex = 0;
            }
            else if (ui_iSelectedDialogResponseIndex < 0)
            {
                ui_iSelectedDialogResponseIndex = db.iNumResponses - 1;
            }

            float fWiggle = theGame.dungeonMans.glowEffectTimer;
            dmInput theInput = theGame.theInput;

            for (int i = 0; i < db.iNumResponses; i++)
            {
                bool bIsMousedOver = false;
                // With the mouse hidden, the keyboard index decides the hover. Otherwise the hover
                // goes to whichever dialog frame the input has marked as active.
                if (theInput.bHideMouse && ui_iSelectedDialogResponseIndex == i)
                {
                    bIsMousedOver = true;
                }
                else if (theInput.bHideMouse == false && theInput.activeMouseFrame != null && theInput.activeMouseFrame == uiManager.dialogFrames[i])
                {
                    bIsMousedOver = true;
                }

                // Responses are labelled a), b), c) and so on by adding the index to 'a'.
                char c = (char)((ushort)i + (ushort)'a');
                string str = c + ") " + db.dialogResponses[i];
                if (bIsMousedOver == true)
                {
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vStrLoc.X - 64 - (int)(System.Math.Sin(fWiggle * 3.14) * 8d), (int)vStrLoc.Y, 64, 20);
                    str = "^3" + str + "^7";
                }
                int iExtraLines = DrawWordWrappedString(str, vStrLoc, xLoc + 400);

                // The frame height is 18 px per wrapped line. The response's frame is resized to
                // match what was just drawn.
                uiManager.dialogFrames[i].rect = new Rectangle((int)vStrLoc.X, (int)vStrLoc.Y, xLoc + 400, (iExtraLines + 1) * 18);                

                uiManager.dialogFrames[i].bActive = true;
                uiManager.dialogFrames[i].RemoveIfFalse = dmUICallbacks.GameInDialogMode;

                if (bIsMousedOver == true)
                {
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), xLoc + 16 - (int)(System.Math.Sin(fWiggle * 3.14) * 8d), (int)vStrLoc.Y, 64, 20);
                }
                vStrLoc.Y += 18 + iExtraLines * 18;

            }
            spriteBatch.End();
        }

        /// <summary>
        /// The fixed, non-negative position means this box always dims the map behind it.
        /// </summary>
        public void DrawTransactionDialogBox()
        {
            DrawSmallDialogBox(400, 200, 0, 0);
        }
        
        /// <summary>
        /// Draws one save slot and its 1024×160 hit frame. Hovering the frame writes id into
        /// iCurrentSelected, and the selected slot is drawn as a slightly larger light box. A null
        /// lwd shows only a message.
        /// </summary>
        public void DrawSaveSlot(Vector2 vCorner, loadableWorldData lwd, int id, ref int iCurrentSelected, bool bFoundNewAcademyMode)
        {
            dmUIMouseFrameManager uiManager = theGame.theUIFrames;

            ui_mouseFrame uiFrame;
            SetActiveFont(fontNyala30);
            bForceDropShadows = true;
            uiFrame = uiManager.AddFrame((int)vCorner.X, (int)vCorner.Y, 1024, 160, 2, "saveslot_" + id);
            uiFrame.RemoveIfFalse = dmUICallbacks.MainMenu_DrawSaveSlot;
            uiFrame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
            if (theGame.theInput.IsActiveFrame(uiFrame))
            {
                iCurrentSelected = id;
            }

            if (id == iCurrentSelected)
            {
                DrawLightBox((int)vCorner.X - 16, (int)vCorner.Y - 16, 33, 6);
            }
            else
            {
                DrawParchmentBox((int)vCorner.X, (int)vCorner.Y, 32, 5);
            }

            if (lwd == null)
            {
                SetActiveFont(fontNyala30);
                DrawString("^1No saved game information found.", new Vector2(vCorner.X + 128, vCorner.Y + 32), Color.White);
                return;
            }

            // Draw Hero Sprite
            if (bFoundNewAcademyMode == true && lwd != null)
            {
                if (lwd.activeHero == null)
                {
                    SetActiveFont(fontNyala30);
                    DrawString("" + lwd.strWorldName + "!", new Vector2(vCorner.X + 128, vCorner.Y + 32), Color.White);
                }
                else
                {
                    DrawSpriteToScreenCoordinates(lwd.activeHero.sprite, (int)vCorner.X, (int)vCorner.Y + 160 - lwd.activeHero.sprite.Height * 2, lwd.activeHero.sprite.Width * 2, lwd.activeHero.sprite.Height * 2, true);
                    // currentAdventureString must contain at least two lines. The first line is
                    // drawn large, and the second is drawn smaller with its first character
                    // removed.
                    string strRaw = lwd.activeHero.currentAdventureString;
                    string[] strSplit = strRaw.Split('\n');
                    SetActiveFont(fontNyala30);
                    DrawString("^1Prepare for adventure!\n^3" + strSplit[0], new Vector2(vCorner.X + 128, vCorner.Y + 24), Color.White);
                    SetActiveFont(fontNyala24);
                    strSplit[1] = strSplit[1].Substring(1); // HACK HACK HACK
                    DrawString("^3" + strSplit[1], new Vector2(vCorner.X + 128, vCorner.Y + 60), Color.White);
                }
                return;
            }

            if (lwd != null)
            {
                if (lwd.activeHero == null)
                {
                    SetActiveFont(fontNyala30);
                    DrawString("" + lwd.strWorldName + "!", new Vector2(vCorner.X + 128, vCorner.Y + 32), Color.White);
                }
                else
                {
                    DrawSpriteToScreenCoordinates(lwd.activeHero.sprite, (int)vCorner.X, (int)vCorner.Y + 160 - lwd.activeHero.sprite.Height * 2, lwd.activeHero.sprite.Width * 2, lwd.activeHero.sprite.Height * 2, true);
                    string strRaw = lwd.activeHero.currentAdventureString;
                    string[] strSplit = strRaw.Split('\n');
                    SetActiveFont(fontNyala30);
                    DrawString("^3" + strSplit[0], new Vector2(vCorner.X + 128, vCorner.Y + 24), Color.White);
                    SetActiveFont(fontNyala24);
                    strSplit[1] = strSplit[1].Substring(1); // HACK HACK HACK
                    DrawString("^3" + strSplit[1], new Vector2(vCorner.X + 128, vCorner.Y + 60), Color.White);
                }
            }
        }

        /// <summary>
        /// Draws two choices at fixed screen coordinates, 32 px apart. Hovering either choice sets
        /// ui_iMainGameMenuSelectedBox. Any value other than 0 puts the sword on the second choice.
        /// </summary>
        public void Dialog_GameOver()
        {
            bForceDropShadows = true;
            bUI_DrawShadow = true;
            Vector2 vCorner = new Vector2(480, 620);
            // The sword wiggle completes one sine cycle per unit of dTotalGameSeconds, with an
            // amplitude of 8 px.
            float fWiggle = (float)System.Math.Sin(theGame.dTotalGameSeconds * 6.28);

            DrawParchmentBox((int)vCorner.X, (int)vCorner.Y, 12, 3);
            dmUIMouseFrameManager uiManager = theGame.theUIFrames;

            ui_mouseFrame uiFrame = uiManager.AddClickFrame((int)vCorner.X, (int)vCorner.Y + 16, 384, 30, 2, "dead_send_feedback", dmUICallbacks.GameInSongAndDance );

            DrawString("ɡ ६ ɠ ਵ ੯ ", new Vector2(vCorner.X + 100, vCorner.Y + 16), Color.White);
            if (theGame.theInput.IsActiveFrame(uiFrame))
            {
                ui_iMainGameMenuSelectedBox = 0;
            }

            uiFrame = uiManager.AddClickFrame((int)vCorner.X, (int)vCorner.Y + 48, 384, 30, 2, "dead_just_die", dmUICallbacks.GameInSongAndDance);
            DrawString("˻ ȅ Ĩ ࡞ Ɂ ", new Vector2(vCorner.X + 100, vCorner.Y + 48), Color.White);
            if (theGame.theInput.IsActiveFrame(uiFrame))
            {
                ui_iMainGameMenuSelectedBox = 1;
            }

            if (ui_iMainGameMenuSelectedBox == 0)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vCorner.X + 16 + (int)(fWiggle * 8f), (int)vCorner.Y + 16, 64, 20);
            }
            else
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vCorner.X + 16 + (int)(fWiggle * 8f), (int)vCorner.Y + 48, 64, 20);
            }
        }

        /// <summary>
        /// Rebuilds displayInventoryList with only consumables and academy items and marks the left
        /// side of the shop window as active. It then draws the grid and the selected item's
        /// details, but only for an index inside that list.
        /// </summary>
        void ui_DrawConsumablesInventory()
        {
            List<Type> typesToDrawList = new List<Type>();
            typesToDrawList.Add(typeof(dmConsumable));
            typesToDrawList.Add(typeof(dmAcademyItem));
            theGame.FillInventoryListWithItems(typesToDrawList);
            theGame.bOnLeftSideOfShopWindow = true;
            DrawItemGridInterface(false, 16, 40);
            int iSlotNum = theGame.iSelectedInventoryItemIndex;
            if (iSlotNum >= 0 && iSlotNum < theGame.displayInventoryList.Count)
            {
                DrawItemWithInfo(580, 40, theGame.displayInventoryList[iSlotNum].myItem);
            }
        }

        public void DrawDebugTexture(Rectangle drawRect, Color color)
        {
            spriteBatch.Draw(m_DebugTexture.Texture, drawRect, color);
        }

        /// <summary>
        /// Registers a 400×30 frame named after the option. Clicking the frame triggers the generic
        /// right action. The on or off text is drawn 320 px to the right of the label.
        /// </summary>
        public void DrawOption_Bool(string strOption, string strOn, string strOff, bool bValue, Vector2 vStringLoc, out bool bIsMousedOver)
        {
            bIsMousedOver = false;

            dmUIMouseFrameManager uiManager = theGame.theUIFrames;

            ui_mouseFrame uiFrame = uiManager.AddFrame((int)vStringLoc.X, (int)vStringLoc.Y, 400, 30, 2, "drawoption_" + strOption);
            uiFrame.RemoveIfFalse = dmUICallbacks.GameInOptionsMode;
            uiFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
            if(theGame.theInput.IsActiveFrame(uiFrame) )
            {
                bIsMousedOver = true;
            }
            
            DrawString(strOption, vStringLoc, Color.White);
            vStringLoc.X += 320;

            if (bValue == true)
            {
                DrawString(strOn, vStringLoc, Color.White);
            }
            else
            {
                DrawString(strOff, vStringLoc, Color.White);
            } 
        }

        /// <summary>
        /// Adds two 48 px hit frames over the value, one for the left arrow and one for the right.
        /// The hovered arrow is shown in colour ^3. If both frames report active, the right arrow
        /// is the one highlighted.
        /// </summary>
        public void DrawOption_Value(string strOption, string strValue, Vector2 vStringLoc, out bool bIsMousedOver)
        {
            bIsMousedOver = false;
            dmUIMouseFrameManager uiManager = theGame.theUIFrames;
            ui_mouseFrame uiFrame = null;
            int iMousedOverFrame = 0;

            DrawString(strOption, vStringLoc, Color.White);
            vStringLoc.X += 320;

            Color stringColor = Color.White;

            uiFrame = uiManager.AddFrame((int)vStringLoc.X, (int)vStringLoc.Y, 48, 30, 2, "drawoption_" + strOption + "_less");
            uiFrame.RemoveIfFalse = dmUICallbacks.GameInOptionsMode;
            uiFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
            if (theGame.theInput.IsActiveFrame(uiFrame))
            {
                iMousedOverFrame = 1;
                bIsMousedOver = true;
            }

            uiFrame = uiManager.AddFrame((int)vStringLoc.X + 48, (int)vStringLoc.Y, 48, 30, 2, "drawoption_" + strOption + "_moar");
            uiFrame.RemoveIfFalse = dmUICallbacks.GameInOptionsMode;
            uiFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
            if (theGame.theInput.IsActiveFrame(uiFrame))
            {
                iMousedOverFrame = 2;
                bIsMousedOver = true;
            }

            switch (iMousedOverFrame)
            {
            default:
                DrawString(" < " + strValue + " > ", vStringLoc, stringColor);
                break;
            case 1:
                DrawString(" ^3<^7 " + strValue + " > ", vStringLoc, stringColor);
                break;
            case 2:
                DrawString(" < " + strValue + " ^3>^7 ", vStringLoc, stringColor);
                break;
            }
        }

        public void Dialog_Options()
        {
            float fWiggle = (float)System.Math.Sin(theGame.dTotalGameSeconds * 6.28f);
            // The entry count is: two audio rows, the listed options, Flicker lights and
            // Torchlight, plus Full screen when opened from inside a game. For example, three
            // options during play give 8 entries.
            int iMenOptionsSize = 4 + optionsList.Count;
            if (theGame.bShowMainMenu == false)
            {
                iMenOptionsSize++;
            }
            if (ui_Options_SelectedOption > iMenOptionsSize - 1)
            {
                ui_Options_SelectedOption = iMenOptionsSize - 1;
            }
            else if (ui_Options_SelectedOption < 0)
            {
                ui_Options_SelectedOption = 0;
            }

            dmSprite sword = GetSpriteByName("ui_sword");
            dmUIMouseFrameManager uiManager = theGame.theUIFrames;
            
            spriteBatch.Begin();
            spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

            // The box height grows by 2 per entry beyond three. With 8 entries the box is 10 units
            // high.
            int yOffset = (iMenOptionsSize - 3) * 2;

            DrawParchmentBox(320, 64, 20, yOffset);
            SetActiveFont(fontNyala30);
            bForceDropShadows = true;

            // Entries map to indices as follows: 0 and 1 are audio, then each option at i+2, then
            // the fixed rows. When audio isn't initialised, entries 0 and 1 stay false, so they
            // can't be selected by hover.
            bool[] bMousedOverString = new bool[iMenOptionsSize];

            Vector2 vStartLoc = new Vector2(420, 80);
            if (dmAudio.bInitialized == true)
            {
                DrawOption_Value("Music", dmAudio.musicVolume.ToString(), vStartLoc, out bMousedOverString[0]);
                vStartLoc.Y += 40;
                DrawOption_Value("Sound", dmAudio.sfxVolume.ToString(), vStartLoc, out bMousedOverString[1]);
                vStartLoc.Y += 40;
            }
            else
            {
                DrawString("Music", vStartLoc, Color.SlateGray);
                vStartLoc.Y += 40;
                DrawString("Sound", vStartLoc, Color.SlateGray);
                vStartLoc.Y += 40;
            }
            for (int i = 0; i < optionsList.Count; i++)
            {
                DrawOption_Bool(optionsList[i].strOptionText, optionsList[i].strTrue, optionsList[i].strFalse, optionsList[i].GetValue(), vStartLoc, out bMousedOverString[i + 2]);
                vStartLoc.Y += 40;
            }
            
            int iFrameNum = 2 + optionsList.Count;
            DrawOption_Bool("Flicker lights", "ON", "OFF", true, vStartLoc, out bMousedOverString[iFrameNum]);
            vStartLoc.Y += 40;
            iFrameNum++;

            DrawOption_Bool("Torchlight", "ON", "OFF", true, vStartLoc, out bMousedOverString[iFrameNum]);
            vStartLoc.Y += 40;
            iFrameNum++;


            if (theGame.bShowMainMenu == false)
            {
                DrawOption_Bool("Full screen", "ON", "OFF", true, vStartLoc, out bMousedOverString[iFrameNum]);
            }
            vStartLoc.Y += 60;

            for (int i = 0; i < iMenOptionsSize; i++)
            {
                if (bMousedOverString[i] == true)
                {
                    ui_Options_SelectedOption = i;
                }
            }
            // Rows start at Y 80 and are spaced 40 px apart, so the sword's Y comes straight from
            // the selected index.
            DrawSpriteToScreenCoordinates(sword, (int)(vStartLoc.X - 80 + (8 * fWiggle)), 80 + 40 * ui_Options_SelectedOption, 64, 20);
            spriteBatch.End();
            SetActiveFont(fontNyala18);
        }

        /// <summary>
        /// Expects the caller to have already begun the sprite batch. On the full path it ends that
        /// batch and begins a new one that stays open for the caller to close. When
        /// bAlsoDrawMenuOptions is false, it returns with the caller's batch still open.
        /// </summary>
        public void DrawMainMenu_TitleScreen(bool bAlsoDrawMenuOptions, bool bCanLoadGame)
        {
            dmMainMenuInterface menu = theGame.mainMenu;
            dmUIMouseFrameManager uiManager = theGame.theUIFrames;

            int iWindowAdjustment = 0;
            
            Viewport vp = graphics.GraphicsDevice.Viewport;
            // Backgrounds are sized from the viewport, capped at 2048 px in each direction.
            int iWide = Math.Min(vp.Width, 2048);
            int iHigh = Math.Min(graphics.GraphicsDevice.Viewport.Height, 2048);

            Rectangle srcRect = new Rectangle(0, 0, 1344, 400);
            Rectangle destRect = new Rectangle((int)(-32) + iWindowAdjustment, 0, iWide + 64, iHigh/2);
            spriteBatch.Draw(GetTextureByName(@"textures/mm_top").Texture, destRect, srcRect, Color.White); 
            destRect.X = iWindowAdjustment * -1;
            destRect.Y = iHigh/2;
            spriteBatch.Draw(GetTextureByName(@"textures/mm_bottom").Texture, destRect, srcRect, Color.White);

            destRect.X = 58;
            // The logo's height is 0.33125 of the capped height, centred vertically. For example,
            // a height of 1080 gives 357 px at Y 362.
            destRect.Height = (int)(0.33125f * iHigh);
            destRect.Y = iHigh/2 - destRect.Height/2;
            srcRect.Width = 1222;
            srcRect.Height = 265;
            destRect.Width = iWide - 116;
            destRect.Height = (int)(0.33125f * iHigh);
            spriteBatch.Draw(GetTextureByName(@"textures/mm_logo").Texture, destRect, srcRect, Color.White);

            if (bAlsoDrawMenuOptions == false)
            {
                return;
            }

            Vector2 vStartLoc = new Vector2(240, 200);
            SetActiveFont(fontNyala18);
            vStartLoc.Y += 80;
            vStartLoc.X = 450;

            bUI_DrawShadow = true;
            string[] menuOptions = new string[]
            {
                "Continue",
                "New game",
                "Tutorial",
                "3DMansions",
                "Quit"
            };

            // Menu rows start at 63% of the height, 30 px apart. Each label is right-aligned 68 px
            // from the right edge, so the X computed here is replaced inside the loop.
            vStartLoc = new Vector2((float)(iWide) - 0.15625f, (float)(iHigh) - 0.37f * iHigh);
            SetActiveFont(fontXarNormal30);
            string strWorldName = theGame.strActiveWorldName;

            double wWug = System.Math.Sin(theGame.dTotalGameSeconds * 6.28);
            Vector2 vOptionLoc = Vector2.Zero;
            for (int i = 0; i < 5; i++)
            {
                Vector2 vStringSize = fontXarNormal30.MeasureString(menuOptions[i]);
                // When there is no save to load, Continue is drawn in the grey font, and hovering
                // it cannot select it.
                if (i == 0 && bCanLoadGame == false)
                {
                    SetActiveFont(fontXarGray30);
                    vStringSize = fontXarGray30.MeasureString(menuOptions[i]);
                    vStartLoc.X = (float)(iWide) - 68 - vStringSize.X;
                    DrawString(menuOptions[i], vStartLoc, Color.White);
                    SetActiveFont(fontXarNormal30);
                }
                else
                {
                    vStartLoc.X = (float)(iWide) - 68 - vStringSize.X;
                    DrawString(menuOptions[i], vStartLoc, Color.White);
                }

                ui_mouseFrame uiFrame = uiManager.AddFrame(0, (int)vStartLoc.Y, (int)iWide, (int)vStringSize.Y, 2, "mainmenu_" + menuOptions[i]);
                uiFrame.RemoveIfFalse = dmUICallbacks.MainMenu_InTitleScreen;
                uiFrame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
                if (theGame.theInput.IsActiveFrame(uiFrame))
                {
                    if (bCanLoadGame == true || i != 0)
                    {
                        ui_SelectedStartMenuOption = i;
                    }
                }

                if (ui_SelectedStartMenuOption == i)
                {
                    vOptionLoc = vStartLoc;
                }
                vStartLoc.Y += 30;
            }
            
            DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vOptionLoc.X - 76 + (int)(4d * wWug), (int)(vOptionLoc.Y) + 8, 64, 20);
            spriteBatch.End();


            spriteBatch.Begin();
            // The selected row's Y is rescaled from the capped viewport height to window space
            // before the highlight quad is placed. The quad runs from 100 px left of the label to
            // 80 px short of the window edge, and from 4 px above the row to 40 px below it.
            int newY = (int)(vOptionLoc.Y * (fWindowYSize / (float)iHigh));

            uiQuad.ConvertScreenVectorsToIndices(new Vector2(vOptionLoc.X - 100, newY + 40),
                                                    new Vector2(vOptionLoc.X - 100, newY - 4),
                                                    new Vector2(fWindowXSize - 80, newY + 40),
                                                    new Vector2(fWindowXSize - 80, newY - 4));

            SetActiveFont(fontXarHighlight30);
            DrawString(menuOptions[ui_SelectedStartMenuOption], vOptionLoc, Color.White);
            Color ColorOfHighlightBox = Color.White;

            uiQuad.SetColor(ColorOfHighlightBox);

            uiQuad.texture = texQuadExplosionRay;
            uiQuad.DrawActor(theGame, this);
            spriteFont_SpacingAdjustment = 0f;
            SetActiveFont(fontNyala18);
        }

        /// <summary>
        /// Covers the window with a parchment box sized in units of 32 px. It then draws the
        /// prompt, an underline, the text typed so far in cyan, and any error text wrapped below.
        /// </summary>
        public void DrawMainMenu_EnterName()
        {
            dmMainMenuInterface menu = theGame.mainMenu;


            bUI_DrawShadow = true;
            bForceDropShadows = true;
            DrawParchmentBox(0, 0, (int)fWindowXSize / 32, (int)fWindowYSize / 32);


            SetActiveFont(fontNyala30);
            Vector2 vInstructionLoc = new Vector2(64, 64);


            DrawString("Enter your name:", vInstructionLoc, Color.White);
            DrawLine(64, 128, 640, 128, 2, Color.White);
            
            string strWithCursor = menu.strCurrentInputText;


            // The blink timer wraps every 0.5 s, and the cursor bar shows during the second half.
            // At 0.3 s it is visible, and at 0.6 s the timer wraps to 0.1 s and the cursor is
            // hidden.
            fCursorBlinkTime += (float)theGame.frameDeltaTime;
            if (fCursorBlinkTime > .5f)
            {
                fCursorBlinkTime -= .5f;
            }
            if (fCursorBlinkTime > .25f)
            {
                strWithCursor = strWithCursor + "|";
            }


            DrawString(strWithCursor, new Vector2(64, 102), EvlatroColor.Cyan);


            if (menu.strErrorText.Length > 0)
            {
                theGame.theRenderer.DrawWordWrappedString(menu.strErrorText, new Vector2(64, 32 * 5), 1200);
            }


        }


        /// <summary>
        /// Registers a 64×64 frame whose click closes the current view. The caller supplies the
        /// stack level and the removal check. The frame is returned so the caller can change it
        /// further.
        /// </summary>
        public ui_mouseFrame DrawBackButton(int xCorner, int yCorner, int iStackLevel, ui_mouseFrame.UiFrameRemoveCheck removeIfFalse)
        {
            dmUIMouseFrameManager uiManager = theGame.theUIFrames;
            ui_mouseFrame uiFrame = uiManager.AddFrame(xCorner, yCorner, 64, 64, iStackLevel, "back_button");
            uiFrame.funcOnClick = dmUICallbacks.GenericClickAction_Close;
            uiFrame.RemoveIfFalse = removeIfFalse;
            DrawSpriteToScreenCoordinates(sprite_backButton, xCorner, yCorner, 64, 64);
            return uiFrame;
        }

        /// <summary>
        /// Draws four labels in one row, 64 px apart, starting at vStrLoc.
        /// </summary>
        public void DrawLineOfStatNames(Vector2 vStrLoc)
        {
            DrawString("Ș ছ ", vStrLoc, Color.White);
            vStrLoc.X += 64;
            DrawString("қ ࠔ ", vStrLoc, Color.White);
            vStrLoc.X += 64;
            DrawString("݆ Ͳ ", vStrLoc, Color.White);
            vStrLoc.X += 64;
            DrawString("\u0A4E ࠔ ", vStrLoc, Color.White);
            vStrLoc.X += 64;
        }
    } // class wg2DRenderer
} // Namespace DungeonMans
