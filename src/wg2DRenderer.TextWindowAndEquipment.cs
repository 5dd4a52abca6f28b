/*
 * Draws the screen-space interface with XNA's SpriteBatch: the location title strip, the scrolling
 * message log, the console, the equipment and inventory screens, the quest log and quest dialogs,
 * and simple line and box primitives. Screen-level methods such as DrawLocationStrip,
 * DrawTextWindow, DrawQuestLog and DrawConsole open and close their own spriteBatch.Begin/End
 * pair. Helpers such as DrawLine, DrawBorderedBox, DrawStat, DrawCharacterInfoBlock and
 * DrawPaperDoll draw into whatever batch the caller already has open. DrawLine and DrawBorderedBox
 * both write the shared textureRect field and then draw m_DebugTexture, so every box edge and line
 * is a tinted, stretched region of that one texture. Text state kept on the renderer
 * (currentLineDrawColor, bLockStringColor, bForceDropShadows) is set here before the
 * string-drawing calls and reset afterward.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Builds the title text from the area name plus an optional threat label, then sizes a
        /// parchment box in 32-pixel tiles around it and records that box as the clickable top map
        /// button.
        /// </summary>
        public void DrawLocationStrip()
        {
            spriteBatch.Begin();

            // The area string is read from theCurrentLevel before the null test below; only the
            // threat label is guarded by that test.
            string strLocString = theGame.theCurrentLevel.GetAreaStringForTitleBar();
            wgWorldData theLevel = theGame.theCurrentLevel;
            string strMonsterThreat = "";

            // If we're dealing with a level, set the area name to the level name, and also, append a new string
            // containing the threat level at the current point:
            if (theLevel != null && (theLevel is dmTown) == false && (theLevel is dmAcademy) == false)
            {
                int iThreatLevel;
                int iRelativeThreatLevel;

                // Threat is relative to the hero's level, so the label describes danger for this
                // hero and not the raw depth of the area.
                iThreatLevel = theLevel.DetermineThreatFromLocation(theGame.dungeonMans.Location);
                iRelativeThreatLevel = iThreatLevel - theGame.dungeonMans.iLevel;

                // Bands by relative threat r = area threat minus hero level: r <= -3 Trivial, r =
                // -2 Mundane, r = -1 or 0 Adventurous, r = 1 or 2 Dangerous, r = 3 Heroic, r >= 4
                // Legendary. Example: area threat 3 with a level 5 hero gives r = -2, which fails
                // "< -2", passes "< -1", and is Mundane.
                if (iRelativeThreatLevel < -2)
                {
                    // The caret-digit markers around each label are kept in the text passed to the
                    // draw call; Adventurous is the only label that has none.
                    strMonsterThreat = "^8Trivial^7";
                }
                else if (iRelativeThreatLevel < -1)
                {
                    strMonsterThreat = "^2Mundane^7";
                }
                else if (iRelativeThreatLevel < 1)
                {
                    strMonsterThreat = "Adventurous";
                }
                else if (iRelativeThreatLevel < 3)
                {
                    strMonsterThreat = "^3Dangerous^7";
                }
                else if (iRelativeThreatLevel == 3)
                {
                    strMonsterThreat = "^1Heroic^7";
                }
                else
                {
                    strMonsterThreat = "^9Legendary^7";
                }

                // The separator is added only when a label was chosen, so towns, the academy and a
                // null level show the bare area name.
                strMonsterThreat = " | " + strMonsterThreat;
            }

            // And accommodate the fact that this is called "overworld", and we don't want to display that.
            if (strLocString == "overworld")
            {
                strLocString = theGame.strActiveWorldName;
            }

            strLocString += strMonsterThreat;

            float fXLengthPixels = fontCourier.MeasureString(strLocString).X;

            int iCenterOfscreen = (int) fWindowXSize / 2;
            
            Vector2 vDrawPos = new Vector2(iCenterOfscreen - fXLengthPixels * 0.5f, 4);
            // Whole tiles covered by the text; truncation drops any partial tile, and the padding
            // added below absorbs it.
            int iNumberOfHorizontalTiles = (int)(fXLengthPixels / 32);
            
            // Rounding up to an even count keeps iNumberOfHorizontalTiles / 2 exact, so the box
            // sits symmetrically about the screen center. Example: 230 px of text gives 7 tiles,
            // rounded to 8, plus 4 padding gives 12; the box then starts 192 px left of center and
            // is 384 px wide.
            if (iNumberOfHorizontalTiles % 2 == 1)
            {
                iNumberOfHorizontalTiles++;
            }

            iNumberOfHorizontalTiles += 4; //Buffer around the text

            // The box starts at y = -40, so part of it is above the screen edge and only its lower
            // part shows behind the text drawn at y = -4.
            DrawParchmentBox(iCenterOfscreen - (32 * (iNumberOfHorizontalTiles / 2)), -40, iNumberOfHorizontalTiles, 2);

            DrawStringCentered(strLocString, new Vector2(iCenterOfscreen, -4), Color.White);

            // The hit rectangle repeats the box's left edge and tile count, and uses a height of
            // 64 for its two 32-pixel rows, so clicks line up with what is drawn.
            theGame.theUIFrames.topMapButtonRect = new Microsoft.Xna.Framework.Rectangle(iCenterOfscreen - (32 * (iNumberOfHorizontalTiles / 2)), -40, iNumberOfHorizontalTiles * 32, 64);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the newest messages bottom-up from index 0, wraps each to 75% of the window width,
        /// dims messages older than both the current round and the last input, and then draws the
        /// hero's vitals in the same batch.
        /// </summary>
        public void DrawTextWindow(GameTime gameTime, logMessageInfo[] arrayOfMessages)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            Vector2 vDrawLocation = new Vector2();
            vDrawLocation.X = 64;

            // At most 10 messages are counted when placing the first line, but the loop below
            // stops on a null entry or on the height limit instead of this count.
            int iNumberOfMessageLimit = arrayOfMessages.Length;

            if (iNumberOfMessageLimit > 10)
            {
                iNumberOfMessageLimit = 10;
            }

            // The start sits lower for longer logs, then is clamped to 48 px above the bottom.
            // Example: a 720 px window with 10 messages gives 684 + 160 = 844, clamped to 672.
            vDrawLocation.Y = (int)(fWindowYSize * 0.95f) + (iNumberOfMessageLimit * 16);

            if (vDrawLocation.Y > (int)(fWindowYSize - 48))
            {
                vDrawLocation.Y = (int)(fWindowYSize - 48);
            }


            bool bOldMessageToCheckFor;
            //reset colors
            this.bForceDropShadows = false;
            this.bLockStringColor = false;
            currentLineDrawColor = Color.White;

            // Sets the brightness multiplier for old messages. It begins at 1.0 normally and at
            // 0.4 when a fade is requested, and drops 0.07 for each old line drawn.
            float fOldMessageColorDegrader = bFadeTextWindow ? 0.4f : 1.0f;
            // Lines move upward, and drawing stops once the next line would be at or above 69% of
            // the window height. That is roughly the band from 496 to 672 px in a 720 px window.
            for (int i = 0; arrayOfMessages[i] != null && vDrawLocation.Y > (int)(fWindowYSize * 0.69f); i++)
            {
                //Has the user supplied input since this message was written?
                #region CheckForOldMessage
                bOldMessageToCheckFor = ((arrayOfMessages[i].msgTime < theGame.gameLogCurrentRoundStartTime) && (arrayOfMessages[i].msgTime < theGame.lastInputReceivedTime));
                if (bOldMessageToCheckFor)
                {
                    bLockStringColor = true;    //All color modifications inside this call will stay set until the setting is flipped down at the end of this call.
                    // The degrader still equals its starting value only before the first old line,
                    // so only that line is set to plain SlateGray here. Later old lines keep the
                    // dimmed color left by the previous pass.
                    if ((fOldMessageColorDegrader == 1.0f) || (this.bFadeTextWindow && (fOldMessageColorDegrader == 0.4f)))
                    {
                        currentLineDrawColor = Color.SlateGray;
                    }
                }
                #endregion

                //Line wrapping time.
                #region LineWrapping
                //am using draw wrapping to also get us the string and see if we need line breaks, but drawing to nowhere.
                int iNumberOfLinesNecessary = DrawWordWrappedString(">" + arrayOfMessages[i].strMessage,
                    vDrawLocation, (int)(fWindowXSize * 0.75), true);
                // The first call only measures. A multi-line message is shifted up by 16 px per
                // reported line before the real draw, so its last line stays directly above the
                // previously drawn message.
                if (iNumberOfLinesNecessary == 0)
                {
                    DrawWordWrappedString(">" + arrayOfMessages[i].strMessage, vDrawLocation, (int)(fWindowXSize * 0.75));
                }
                else
                {
                    vDrawLocation.Y -= iNumberOfLinesNecessary * 16;

                    DrawWordWrappedString(">" + arrayOfMessages[i].strMessage, vDrawLocation, (int)(fWindowXSize * 0.75));
                }

                #endregion

                // The extra 16 px step leaves room for the line itself. Example: a message
                // reported as 2 lines moves up 32 px before drawing and 16 px after, so the next
                // older message starts 48 px higher.
                vDrawLocation.Y -= 16;

                // If the color is White after an old line, it is reset to SlateGray without
                // dimming. Otherwise the next old line gets SlateGray scaled by a smaller
                // multiplier.
                if (currentLineDrawColor == Color.White && bOldMessageToCheckFor != false)
                {
                    currentLineDrawColor = Color.SlateGray;
                }
                else if (bOldMessageToCheckFor)
                {
                    currentLineDrawColor = Color.SlateGray;

                    // Without fading: 1.0, then 0.93, 0.86, and so on. Each channel is scaled,
                    // alpha included, so older lines get darker and more transparent, with the
                    // floor of 0.02 stopping them at near-invisible rather than zero.
                    fOldMessageColorDegrader -= 0.07f;
                    if (fOldMessageColorDegrader < 0.02f)
                    {
                        fOldMessageColorDegrader = 0.02f;
                    }
                    //Have to cast that last operand to byte because the numeric types aren't cast implicitly.
                    currentLineDrawColor.R = (byte)(currentLineDrawColor.R * fOldMessageColorDegrader);
                    currentLineDrawColor.G = (byte)(currentLineDrawColor.G * fOldMessageColorDegrader);
                    currentLineDrawColor.B = (byte)(currentLineDrawColor.B * fOldMessageColorDegrader);
                    currentLineDrawColor.A = (byte)(currentLineDrawColor.A * fOldMessageColorDegrader);
                }
            }

            //reset colors
            this.bLockStringColor = false;
            // Resetting the color to White and unlocking it here keeps the dimming from leaking
            // into the vitals and other text drawn later in the frame.
            currentLineDrawColor = Color.White;


            // The vitals are placed 264 px in from the right edge at the bottom of the window,
            // inside this same batch.
            DrawCreatureVitals(theGame.dungeonMans, (int)fWindowXSize - 264, (int)fWindowYSize);
            // The fade request lasts one frame; a caller must set bFadeTextWindow again each frame
            // for the dimmed start to persist.
            this.bFadeTextWindow = false;
            spriteBatch.End();
        }

        /// <summary>
        /// Draws a fixed bordered panel near the bottom of the screen and up to six log lines,
        /// newest at the bottom, moving up 18 px per line.
        /// </summary>
        public void DrawOldTextWindow(GameTime gameTime, logMessageInfo[] arrayOfMessages)
        {
            spriteBatch.Begin();

            DrawBorderedBox((int)(fWindowXSize * 0.04f), (int)(fWindowYSize * 0.79f), 0.92f, 0.19f);
            int xLoc = (int)(fWindowXSize * 0.05f);
            int yLoc = (int)(fWindowYSize * 0.8f);

            Vector2 drawLoc = new Vector2();
            drawLoc.X = xLoc + 8;
            drawLoc.Y = yLoc + 94;

            for (int i = 0; i < 6 && (arrayOfMessages[i] != null); i++)
            {
                Color drawColor;
                //am coloring all old round string outputs Gray here.
                drawColor = arrayOfMessages[i].msgTime >= theGame.gameLogCurrentRoundStartTime ? Color.White : Color.Gray;

                DrawString(arrayOfMessages[i].strMessage, drawLoc, drawColor);
                
                drawLoc.Y -= 18f;
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws a 2 px white rule from GAME_MENU_LEFT to 25 px past the horizontal center. It
        /// needs an open batch.
        /// </summary>
        private void DrawInventoryBoxHorizontalSeparatorLine(int yLoc)
        {
            DrawLine(GAME_MENU_LEFT, yLoc,
                (int)(25 + (fWindowXSize * 0.5f)), yLoc, 2, Color.White);
        }

        /// <summary>
        /// Wraps ui_DrawConsumablesInventory in its own batch. It always returns (0, 0) whatever
        /// the arguments are.
        /// </summary>
        private Vector2 DrawBasicInventoryInterface(dmGame theGame, string strCaption)
        {
            spriteBatch.Begin();

            ui_DrawConsumablesInventory();

            spriteBatch.End();

            return new Vector2(0, 0);
        }

        /// <summary>
        /// Labels are drawn at x = 45 with a colon appended, and item names in a second column at x
        /// = 192, so rows line up regardless of label length.
        /// </summary>
        private void DrawEquipmentManagerLine(string strPosition, string strItem, float yLoc, Color drawColor)
        {
            Vector2 drawVector = new Vector2();
            drawVector.X = 45;
            drawVector.Y = yLoc;

            DrawString(strPosition + ":", drawVector, drawColor);
            drawVector.X = 45 + 147;
            DrawString(strItem, drawVector, drawColor);
        }

        /// <summary>
        /// Shows a stat's current value next to its name: red when below the base value, cyan when
        /// above, white when equal. The value is drawn iSpace px to the right of the label, and an
        /// open batch is needed.
        /// </summary>
        public void DrawStat(int xLoc, int yLoc, int iSpace, CharacterStat cstat)
        {
            string strStatName = dmUtilities.GetStatName(cstat) + ":";
            int iStatValue = theGame.dungeonMans.currentStats[(int)cstat];
            int iBaseStatValue = theGame.dungeonMans.GetBaseStat(cstat);

            Color statColor = Color.White;

            if (iStatValue < iBaseStatValue)
            {
                statColor = Color.Red;
            }
            else if (iStatValue > iBaseStatValue)
            {
                statColor = EvlatroColor.Cyan;
            }

            Vector2 vDrawPos;
            vDrawPos = new Vector2(xLoc, yLoc);
            DrawString(strStatName, vDrawPos, Color.White);
            vDrawPos.X += iSpace;
            DrawString(iStatValue.ToString(), vDrawPos, statColor);
        }

        public void DrawEquipmentManager()
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // The inventory panel is anchored 766 px left of the right edge and 32 px from the
            // top.
            ook_ui_DrawInventory((int)fWindowXSize - 766, 32);
            spriteBatch.End();
        }

        /// <summary>
        /// Ends the caller's batch and starts a BackToFront batch before drawing the ripple, offset
        /// 0.6 world units on Y from the actor. The new batch is left open, so the caller must end
        /// it.
        /// </summary>
        public void DrawActorSubmerged(dmActor actor, Color color, Vector2 vPosition)
        {
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            DrawSpriteToGameCoordinates(sprite_swampRipple, actor.GetWorldPosition().X,
                actor.GetWorldPosition().Y + 0.6f, 64, 32, false, Color.White);
        }

        /// <summary>
        /// Ends the open batch, draws a 256x34 bar through vitalsShader with its color and fill
        /// fraction, then opens a default batch for the label. That batch and the bForceDropShadows
        /// flag are both left set for the caller.
        /// </summary>
        private void DrawVitalsCrayon(Vector2 pixelLoc, Vector3 drawColor, float percent, string strText)
        {
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, vitalsShader);
            //SHADER STUFF
            vitalsShader.Parameters["barColor"].SetValue(new Vector4(drawColor, 1.0f));
            vitalsShader.Parameters["percentRemaining"].SetValue(percent);
            // The first pass is applied explicitly before the Draw so the shader parameters set
            // just above are in effect for the bar.
            vitalsShader.CurrentTechnique.Passes[0].Apply();
            Rectangle vitalsRect = new Rectangle((int)pixelLoc.X, (int)pixelLoc.Y, 256, 34);
            spriteBatch.Draw(gameUI_vitals.Texture, vitalsRect, Color.White);
            spriteBatch.End();

            spriteBatch.Begin();

            this.bForceDropShadows = true;
            // The label is inset 9 px right and 13 px down from the bar's corner.
            pixelLoc.X += 9f;
            pixelLoc.Y += 13f;
            DrawString(strText, pixelLoc, Color.White);
        }

        public void DrawCreatureVitals(dmCreature target, int xCorner, int yCorner)
        {
            ook_ui_DrawCreatureVitals(target, new Vector2(xCorner, yCorner));
        }

        /// <summary>
        /// Draws the hero's 64x64 sprite with three text lines to its right, stepped 18 px apart.
        /// An open batch is needed.
        /// </summary>
        public void DrawCharacterInfoBlock(int xCorner, int yCorner)
        {
            DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, xCorner, yCorner, 64, 64, true);
            Vector2 vStringLocation = new Vector2();

            vStringLocation.X = xCorner + 70;
            vStringLocation.Y = yCorner + 10;
            DrawString(theGame.strPlayerName, vStringLocation, Color.White);
            vStringLocation.Y += 18;
            DrawString("ݶ ޣ " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName, vStringLocation, Color.White);
            vStringLocation.Y += 18;
            DrawString("ۍ ʣ Ƨ " + theGame.dungeonMans.health + " / " + theGame.dungeonMans.maxHealth, vStringLocation, Color.White);
        }

        /// <summary>
        /// Draws in three layers in order, so later layers sit on top: the equipment grid
        /// background, each equipped item's sprite, then the targeting marker on the selected slot.
        /// </summary>
        public void DrawPaperDoll(int xCorner, int yCorner)
        {
            //first stage - draw the background.
            dmSprite dollEquiptBackground = GetSpriteByName("equipment_grid");
            DrawSpriteToScreenCoordinates(dollEquiptBackground, xCorner, yCorner,
                dollEquiptBackground.Width, dollEquiptBackground.Height, false, Color.White);

            //second stage - draw the gear on the body.
            for (int i = 0; i < 13; i++)
            {
                // Slot i's sprite is placed at dollPositions[i], so the equipped-item array and
                // dollPositions must use the same slot order for the first 13 entries.
                if (theGame.dungeonMans.equippedItems[i] != null)
                {
                    DrawSpriteToScreenCoordinates(theGame.dungeonMans.equippedItems[i].sprite, xCorner + (int)dollPositions[i].vOffset.X, yCorner + (int)dollPositions[i].vOffset.Y, 64, 64, false);
                }
            }

            //Third stage - highlight the current position (if any)
            if (currentDollPosition != null)
            {
                DrawTargetingSpriteAtScreenLoc((int)currentDollPosition.vOffset.X + xCorner, (int)currentDollPosition.vOffset.Y + yCorner);
            }

        }

        /// <summary>
        /// Draws the full-screen equipment list: a header with the hero's sprite, name, level line
        /// and health, then four equipment rows, then unequipped inventory items in a right-hand
        /// column.
        /// </summary>
        public void DrawOldEquipmentManager(dmGame theGame)
        {
            spriteBatch.Begin();

            int yTop = (int)(fWindowYSize * 0.1f);
            DrawBorderedBox(30, yTop, 0.96f, 0.85f);
            DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, yTop + 5, 40, 64, 64, true);

            Vector2 currentDrawPos = new Vector2();
            currentDrawPos.X = 110;
            currentDrawPos.Y = yTop + 10;

            DrawString(theGame.strPlayerName, currentDrawPos, Color.White);
            currentDrawPos.Y += 18;
            DrawString("ݶ ޣ " + theGame.dungeonMans.iLevel.ToString() + " " + theGame.dungeonMans.strFriendlyClassName, currentDrawPos, Color.White);
            currentDrawPos.Y += 18;
            DrawString("ۍ ʣ Ƨ " + theGame.dungeonMans.health + " / " + theGame.dungeonMans.maxHealth, currentDrawPos, Color.White);

            DrawLine(34, (int)currentDrawPos.Y + 30,
                (int)(25 + (fWindowXSize * 0.96f)), (int)currentDrawPos.Y + 30, 2, Color.White);

            currentDrawPos.Y += 34;
            currentDrawPos.X = 45;

            DrawString("ࢥ ̻ ށ ۀ ߫ ", currentDrawPos, Color.White);
            DrawLine(34, (int)currentDrawPos.Y + 20,
                (int)(25 + (fWindowXSize * 0.96f)), (int)currentDrawPos.Y + 20, 2, Color.White);
            currentDrawPos.Y += 24;

            string strEquippedItem;
            dmHero dmHeroReference = theGame.dungeonMans;
            Color drawColor = Color.White;
            #region EquippedItems

            // Rows show equipment slots in the order 7, 8, 0, 3. iColumnIndex[0] values 0 to 3
            // pick which row is bracketed and drawn White, while the others are Gray.
            if (dmHeroReference.equippedItems[7] != null)
            {
                strEquippedItem = dmHeroReference.equippedItems[7].Name;
            }
            else
            {
                strEquippedItem = "";
            }

            if (theGame.iColumnIndex[0] == 0)
            {
                drawColor = Color.White;
                strEquippedItem = "[" + strEquippedItem + "]";
            }
            else
            {
                drawColor = Color.Gray;
            }

            DrawEquipmentManagerLine("ɳ ҇ ", strEquippedItem, currentDrawPos.Y, drawColor);
            currentDrawPos.Y += 18;

            // When slot 8 is empty but slot 7 holds a weapon needing more than one hand, slot 8
            // repeats that weapon's name, so a two-handed weapon fills both rows.
            if (dmHeroReference.equippedItems[8] != null)
            {
                strEquippedItem = dmHeroReference.equippedItems[8].Name;
            }
            else if ((dmHeroReference.equippedItems[7] != null) &&
                (dmHeroReference.equippedItems[7] is dmWeapon) &&
                (((dmWeapon)dmHeroReference.equippedItems[7]).requiredEquipHands > 1))
            {
                strEquippedItem = dmHeroReference.equippedItems[7].Name;
            }
            else
            {
                strEquippedItem = "";
            }

            if (theGame.iColumnIndex[0] == 1)
            {
                drawColor = Color.White;
                strEquippedItem = "[" + strEquippedItem + "]";
            }
            else
            {
                drawColor = Color.Gray;
            }

            DrawEquipmentManagerLine("ψ ҇ ", strEquippedItem, currentDrawPos.Y, drawColor);
            currentDrawPos.Y += 18;

            if (dmHeroReference.equippedItems[0] != null)
            {
                strEquippedItem = dmHeroReference.equippedItems[0].Name;
            }
            else
            {
                strEquippedItem = "";
            }

            if (theGame.iColumnIndex[0] == 2)
            {
                drawColor = Color.White;
                strEquippedItem = "[" + strEquippedItem + "]";
            }
            else
            {
                drawColor = Color.Gray;
            }

            DrawEquipmentManagerLine("͆ ۻ ", strEquippedItem, currentDrawPos.Y, drawColor);
            currentDrawPos.Y += 18;

            if (dmHeroReference.equippedItems[3] != null)
            {
                strEquippedItem = dmHeroReference.equippedItems[3].Name;
            }
            else
            {
                strEquippedItem = "";
            }

            if (theGame.iColumnIndex[0] == 3)
            {
                drawColor = Color.White;
                strEquippedItem = "[" + strEquippedItem + "]";
            }
            else
            {
                drawColor = Color.Gray;
            }

            DrawEquipmentManagerLine("ࠓ ۑ ", strEquippedItem, currentDrawPos.Y, drawColor);
            currentDrawPos.Y += 18;

            #endregion

            // The inventory column starts at the horizontal center, y = 134, with 18 px per drawn
            // item.
            currentDrawPos.X = (int)(fWindowXSize / 2);
            currentDrawPos.Y = 134;

            for (int i = 0; i < theGame.displayInventoryList.Count; i++)
            {
                if (theGame.displayInventoryList[i].myItem.bEquipped == true)
                {
                    continue;
                }

                Color itemColor = Color.Gray;
                string strItemName = theGame.displayInventoryList[i].myItem.GetName();

                // The highlight compares iColumnIndex[1] with the raw list index i, which counts
                // skipped equipped items too. It shows only while column 1 is the active column.
                if (theGame.iColumnIndex[1] == i && theGame.iCurrentEquipmentMenuColumn == 1)
                {
                    itemColor = Color.White;
                    strItemName = "[" + strItemName + "]";
                }

                DrawString(strItemName, currentDrawPos, itemColor);
                currentDrawPos.Y += 18;
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the quest list on the left and the selected quest's details on the right, keeping
        /// the selection index in range by wrapping it.
        /// </summary>
        public void DrawQuestLog()
        {
            spriteBatch.Begin();
            selectedTab = GameMenuTabInfo.GMTI_Quests;
            DrawGameMenuTopBar();

            Microsoft.Xna.Framework.Rectangle questListRect, questInfoRect;

            questListRect.X = (int)(fWindowXSize * 0.05f);
            questListRect.Y = (int)(fWindowYSize * 0.1f);
            questListRect.Width = (int)(fWindowXSize * 0.50f);
            questListRect.Height = (int)(fWindowYSize * 0.65f); 

            questInfoRect.X = (int)(fWindowXSize * 0.55f);
            questInfoRect.Y = (int)(fWindowYSize * 0.1f);
            questInfoRect.Width = (int)(fWindowXSize * 0.40f);
            questInfoRect.Height = (int)(fWindowYSize * 0.65f);

            DrawBorderedBox(questInfoRect.X, questInfoRect.Y, 0.40f, 0.65f);
            DrawBorderedBox(questListRect.X, questListRect.Y, 0.50f, 0.65f);

            // Wraps the selection: with 3 quests, index 3 becomes 0 and index -1 becomes 2. The
            // upper check runs first, so index 5 also becomes 0.
            if (theGame.iSelectedQuestInQuestLog >= dmGazetteer.heroCurrentQuestList.Count)
            {
                theGame.iSelectedQuestInQuestLog = 0;
            }
            if (theGame.iSelectedQuestInQuestLog < 0)
            {
                theGame.iSelectedQuestInQuestLog = dmGazetteer.heroCurrentQuestList.Count - 1;
            }

            Vector2 drawLine = new Vector2(questListRect.X + 64, questListRect.Y + 32);
            foreach (dmQuest singleQuest in dmGazetteer.heroCurrentQuestList)
            {
                // The selected row is found by reference equality with the entry at the selected
                // index, then drawn bracketed with a caret-digit prefix.
                if (dmGazetteer.heroCurrentQuestList[theGame.iSelectedQuestInQuestLog] == singleQuest)
                {
                    DrawString("^5[" + singleQuest.questName + "]", drawLine, Color.White);
                }
                else
                {
                    DrawString(singleQuest.questName, drawLine, Color.White);
                }

                if (singleQuest.bReadyToTurnIn)
                {
                    // Quests ready to hand in get a 32x32 marker drawn 48 px left of the name.
                    DrawSpriteToScreenCoordinates(GetSpriteByName("quest_ready"), (int)drawLine.X - 48, (int)drawLine.Y,
                        32, 32, false);
                }
                drawLine.Y += 22;
            }

            // This guard matters because with an empty list the index can be left at -1, which
            // would fail as an index.
            if (dmGazetteer.heroCurrentQuestList.Count > 0)
            {
                dmQuest selectedQuest = dmGazetteer.heroCurrentQuestList[theGame.iSelectedQuestInQuestLog];
                Vector2 drawLoc = DrawQuestDialogBox(selectedQuest);

                currentLineDrawColor = Color.White;
                // The petition text starts below the quest header at the point DrawQuestDialogBox
                // returns.
                DrawWordWrappedString(selectedQuest.questPetition, drawLoc, (int)(drawLoc.X + (fWindowXSize * 0.37f)));

                // Progress is drawn at 65% of the window height in yellow. The item-quest branch
                // below also reads its count from iKillsMade.
                if ((int)selectedQuest.qtType == (int)QuestType.QT_KILL_MONSTER)
                {
                    string strTmp = "";

                    if (selectedQuest.bReadyToTurnIn)
                    {
                        strTmp = " \u0379 ѷ ੯ ";
                    }

                    drawLoc.Y = fWindowYSize * 0.65f;
                    DrawString(selectedQuest.targetMonster + " slain: "
                        + selectedQuest.iKillsMade + "/" + selectedQuest.iGoalQuantity + strTmp, drawLoc, EvlatroColor.Yellow);
                }
                else if (selectedQuest.qtType == QuestType.QT_ITEM)
                {
                    string strTmp = "";

                    if (selectedQuest.bReadyToTurnIn)
                    {
                        strTmp = " \u0379 ѷ ੯ ";
                    }

                    drawLoc.Y = fWindowYSize * 0.65f;
                    DrawString(selectedQuest.targetItem + " gathered: "
                        + selectedQuest.iKillsMade + "/" + selectedQuest.iGoalQuantity + strTmp, drawLoc, EvlatroColor.Yellow);
                }
                else if (selectedQuest.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER)
                {
                    string strTmp;

                    drawLoc.Y = fWindowYSize * 0.65f;
                    // Named-monster quests list one status line per target, 18 px apart, switching
                    // to a second status string once bCrushed is set.
                    foreach (QuestNamedMonsterTarget target in selectedQuest.namedMonstersToCrush)
                    {
                        strTmp = " ՞ Ǵ ܣ ć";
                        if (target.bCrushed)
                        {
                            strTmp = " ^1Ǵ ܣ ੯ ";
                        }

                        DrawString(target.monsterName + " status:" + strTmp, drawLoc, EvlatroColor.Yellow);
                        drawLoc.Y += 18;
                    }
                }
            } 
            
            spriteBatch.End();
        }

        /// <summary>
        /// Shows the quest header box and petition for theGame.questInDialog, followed by two
        /// lettered choice lines at 65% of the window height.
        /// </summary>
        public void DrawQuestAcceptDialog(dmGame theGame)
        {
            spriteBatch.Begin();
            Vector2 drawLoc = DrawQuestDialogBox(theGame.questInDialog);

            currentLineDrawColor = Color.White;
            DrawWordWrappedString(theGame.questInDialog.questPetition, drawLoc, (int)(drawLoc.X + (fWindowXSize * 0.37f)));
            drawLoc.Y = fWindowYSize * 0.65f;
            DrawString("a) ӧ ɣ ŭ Ȝ ć", drawLoc, Color.White);
            drawLoc.Y += 18;
            DrawString("b) ͩ Ҳ ŭ Ȝ ć", drawLoc, Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Same layout as the accept dialog but with the completion text, and two empty lines where
        /// the choices would be.
        /// </summary>
        public void DrawQuestTurninDialog(dmGame theGame)
        {
            spriteBatch.Begin();
            Vector2 drawLoc = DrawQuestDialogBox(theGame.questInDialog);

            currentLineDrawColor = Color.White;
            DrawWordWrappedString(theGame.questInDialog.questCompletion, drawLoc, (int)(drawLoc.X + (fWindowXSize * 0.37f)));
            drawLoc.Y = fWindowYSize * 0.65f;
            DrawString("", drawLoc, Color.White);
            drawLoc.Y += 18;
            DrawString("", drawLoc, Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the right-hand quest panel in the same rectangle DrawQuestLog uses, with the giver
        /// sprite, the reward line and the wrapped quest name. It returns the point where callers
        /// should start body text.
        /// </summary>
        public Vector2 DrawQuestDialogBox(dmQuest questToDraw)
        {
            Microsoft.Xna.Framework.Rectangle questInfoRect;
            questInfoRect.X = (int)(fWindowXSize * 0.55f);
            questInfoRect.Y = (int)(fWindowYSize * 0.1f);
            questInfoRect.Width = (int)(fWindowXSize * 0.40f);
            questInfoRect.Height = (int)(fWindowYSize * 0.65f);

            DrawBorderedBox(questInfoRect.X, questInfoRect.Y, 0.40f, 0.65f);

            DrawSpriteToScreenCoordinates(questToDraw.questGiverSprite, questInfoRect.X + 32, questInfoRect.Y + 32, 64, 64, true);
            // The reward line is pinned at 60% of the window height, independent of the box's top.
            Vector2 questPetitionDrawLoc = new Vector2(questInfoRect.X + 32, (float)(fWindowYSize * 0.6f));
            string strRewardString = "জ ন ੳ " + dmUtilities.ConvertIntToCoinString(questToDraw.iCoinAward) 
                + "" + questToDraw.iXPAward.ToString();
            DrawString(strRewardString, questPetitionDrawLoc, Color.White);

            // The quest name starts 112 px in, to the right of the 64 px giver sprite placed 32 px
            // in.
            questPetitionDrawLoc = new Vector2((int)questInfoRect.X + 112, (int)questInfoRect.Y + 32);

            currentLineDrawColor = Color.White;
            DrawWordWrappedString(questToDraw.questName, questPetitionDrawLoc, (int)(questPetitionDrawLoc.X + (fWindowXSize * 0.29f)));
            // The returned point is 96 px below the name's first line and back at the sprite's
            // left edge. That leaves room for the name to wrap beside the sprite.
            questPetitionDrawLoc.Y += 96;
            questPetitionDrawLoc.X = questInfoRect.X + 32;

            return questPetitionDrawLoc;
        }

        public void DrawDrinkableInventory(dmGame theGame)
        {
            DrawBasicInventoryInterface(theGame, "˚ ʹ Ċ ۈ ੴ ");
        }

        /// <summary>
        /// Draws nothing unless inventory mode is on.
        /// </summary>
        public void DrawHeroInventory(dmGame theGame)
        {
            if (theGame.bInventoryMode == false)
            {
                return;
            }

            DrawBasicInventoryInterface(theGame, "");
        }

        /// <summary>
        /// Fills the box black, then draws a 2 px white border inset 5 px on every side. Example: a
        /// 100x50 box at (10,10) is filled over 10..110 by 10..60, with border lines from x 15 to
        /// 105 and y 15 to 55.
        /// </summary>
        public void DrawBorderedBox(int xLoc, int yLoc, int iBoxXSize, int iBoxYSize)
        {
            textureRect.X = xLoc;
            textureRect.Y = yLoc;
            textureRect.Width = iBoxXSize;
            textureRect.Height = iBoxYSize;

            int xOffset, yOffset, xSize, ySize;
            xOffset = xLoc + 5;
            yOffset = yLoc + 5;
            xSize = textureRect.Width - 10;
            ySize = textureRect.Height - 10;

            // The fill must be drawn before the border calls, because DrawLine overwrites the
            // shared textureRect.
            spriteBatch.Draw(m_DebugTexture.Texture, textureRect, Color.Black);

            DrawLine(xOffset, yOffset, xOffset + xSize, yOffset,
                2, Color.White);
            DrawLine(xOffset, yOffset + ySize, xOffset + xSize, yOffset + ySize,
                2, Color.White);
            DrawLine(xOffset, yOffset, xOffset, yOffset + ySize,
                2, Color.White);
            DrawLine(xOffset + xSize, yOffset, xOffset + xSize, yOffset + ySize,
                2, Color.White);
        }

        /// <summary>
        /// Sizes are fractions of the window. Example: 0.92 of a 1280 px wide window gives a 1177
        /// px box.
        /// </summary>
        public void DrawBorderedBox(int xLoc, int yLoc, float fBoxXSize, float fBoxYSize)
        {
            DrawBorderedBox(xLoc, yLoc, (int)(fWindowXSize * fBoxXSize), (int)(fWindowYSize * fBoxYSize));
        }

        /// <summary>
        /// Draws the four edges from the top-left corner; the fill is left untouched.
        /// </summary>
        public void DrawRectangle(Rectangle rect, Color drawColor, int iLineWidth)
        {
            DrawLine(rect.X, rect.Y, rect.X + rect.Width, rect.Y, iLineWidth, drawColor);
            DrawLine(rect.X, rect.Y, rect.X, rect.Y + rect.Height, iLineWidth, drawColor);
            DrawLine(rect.X, rect.Y + rect.Height, rect.X + rect.Width, rect.Y + rect.Height, iLineWidth, drawColor);
            DrawLine(rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height, iLineWidth, drawColor);
        }

        /// <summary>
        /// Converts both world points to screen space and passes the one with the smaller screen X
        /// first, so DrawLine always receives a left-to-right segment.
        /// </summary>
        public void DrawDebugLine(Vector2 vStart, Vector2 vEnd, int iWidth, Color lineColor)
        {
            Vector2 vStartScreen, vEndScreen;
            //wrap input into draw calc.
            vStartScreen = GetScreenSpaceFromWorldLocation(vStart);
            vEndScreen = GetScreenSpaceFromWorldLocation(vEnd);

            if (vStartScreen.X < vEndScreen.X)
            {
                DrawLine((int)vStartScreen.X, (int)vStartScreen.Y, (int)vEndScreen.X, (int)vEndScreen.Y, iWidth, lineColor);
            }
            else
            {
                DrawLine((int)vEndScreen.X, (int)vEndScreen.Y, (int)vStartScreen.X, (int)vStartScreen.Y, iWidth, lineColor);
            }
        }

        /// <summary>
        /// Draws a line as a region of m_DebugTexture that is as long as the segment and iWidth
        /// tall, rotated about its top-left corner at the start point.
        /// </summary>
        public void DrawLine(int xStartPos, int yStartPos, int xEndPos, int yEndPos, int iWidth, Color lineColor)
        {
            double fDistance, fIntendedRadience;

            //gotta find the size of the hypotenuse, then solve it.
            fDistance = (xEndPos - xStartPos) * (xEndPos - xStartPos) + 
                (yEndPos - yStartPos) * (yEndPos - yStartPos);
            fDistance = System.Math.Sqrt(fDistance);

            // The angle comes from asin(dy / length). Example: (0,0) to (30,40) gives length 50
            // and asin(0.8) ≈ 0.927 rad, drawn as a 50 px strip. For a zero-length segment the
            // width is 0.
            fIntendedRadience = System.Math.Asin((yEndPos - yStartPos) / fDistance);

            if (xEndPos < xStartPos)
            {
                fIntendedRadience *= -1;
            }

            // textureRect is used as the source rectangle of the Draw call below and is shared
            // with DrawBorderedBox.
            textureRect.X = xStartPos;
            textureRect.Y = yStartPos;
            textureRect.Width = (int)fDistance;
            textureRect.Height = iWidth;

            Vector2 drawLocation = new Vector2(xStartPos, yStartPos);
            spriteBatch.Draw(m_DebugTexture.Texture, drawLocation, textureRect,
                lineColor, (float)fIntendedRadience, Vector2.Zero, 1f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws the drop-down console over the top 30% of the screen: the input line with a
        /// blinking cursor, and up to 10 earlier messages above it, 18 px apart, in gray.
        /// </summary>
        public void DrawConsole(dmGame theGame, logMessageInfo[] arrayOfMessages)
        {
            spriteBatch.Begin();

            #region DrawBox
            DrawBorderedBox(0, 0, 1f, 0.3f);

            // The blink timer accumulates frame time and wraps every 0.5 s. The underscore cursor
            // shows during the first 0.25 s of each cycle.
            fCursorBlinkTime += (float)theGame.frameDeltaTime;
            if (fCursorBlinkTime > 0.5f)
            {
                fCursorBlinkTime -= 0.5f;
            }

            #endregion

            Vector2 drawVector = new Vector2();
            drawVector.X = 8;
            drawVector.Y = (int)(fWindowYSize * 0.26f);
            if (fCursorBlinkTime < 0.25f)
            {
                DrawString(">" + theGame.mainMenu.strCurrentInputText + "_", drawVector, 
                    Color.White);
            }
            else
            {
                
                DrawString(">" + theGame.mainMenu.strCurrentInputText, drawVector, 
                    Color.White);
            }

            drawVector.Y -= 18;
            for (int i = 0; i < 10 && (arrayOfMessages[i] != null); i++)
            {
                DrawString(arrayOfMessages[i].strMessage, drawVector, Color.Gray);
                drawVector.Y -= 18;
            }

            spriteBatch.End();
        }

    }
}
