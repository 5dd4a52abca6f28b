/*
 * Draws the hero's vitals panel, the equipment paper doll shown in inventory mode, and the armory
 * menus. ook_ui_DrawCreatureVitals creates the cached vitalsBackpack statsbag and sets its layout
 * point and flags. It then calls the top banner, bar and paper doll helpers, and those helpers
 * read the same statsbag without a null check, so the vitals panel must be drawn before any of
 * them. Layout runs in two passes: topLeft is first raised once for each optional bar, then the
 * bars are drawn downward from it. The returned point anchors the core stats. The paper doll and
 * armory menus register mouse frames again on every draw and turn the hovered frame into the
 * selection index.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    public partial class wg2DRenderer{

        /// <summary>
        /// Draws the side panel for target. Some parts read theGame.dungeonMans directly instead:
        /// the banner, the bars, the paper doll and the coin thresholds.
        /// </summary>
        void ook_ui_DrawCreatureVitals(dmCreature target, Vector2 bottomLeft)
        {
            // The statsbag is built once and kept between frames. Its sprite fields and the flags
            // set below hold state for the helper methods.
            if (vitalsBackpack == null)
            {
                vitalsBackpack = new statsbag();
            }

            // Both inventory mode and select-item-for-effect mode switch to the tall layout, which
            // pins the panel to the top of the screen and makes room for the paper doll.
            bool bInInventory = false;
            if (theGame.bInventoryMode || theGame.bSelectInventoryItemForEffectMode)
            {
                bInInventory = true;
            }

            statsbag vb = vitalsBackpack;
            vb.bottomLeft = bottomLeft;
            vb.topLeft = bottomLeft;

            EvlatroSpriteFont oldFont = activeFont;
            SetActiveFont(fontVerdana18);

            // The default panel top is 200 pixels above bottomLeft. Each optional bar below raises
            // it further by that bar's sprite height, so a creature with mana and ire grows the
            // panel by both heights.
            vb.topLeft.Y -= 200;
            if (bInInventory)
            {
                vb.topLeft.Y = -2;
            }
            
            int iNumSlotsAdded = 2;
            if (target.maxMana != 0)
            {
                vb.bHasMana = true;
                vb.topLeft.Y -= vb.spriteMana.Height;
                iNumSlotsAdded++;
            }
            else
            {
                vb.bHasMana = false;
            }

            if (target.maxIre != 0)
            {
                vb.bHasIre = true;
                vb.topLeft.Y -= vb.spriteIre.Height;
                iNumSlotsAdded++;
            }
            else
            {
                vb.bHasIre = false;
            }
            
            if (target.HasDeadpulses())
            {
                vb.bHasDeadpulses = true;
                vb.topLeft.Y -= vb.spriteDeadpulses.Height;
                iNumSlotsAdded++;
            }
            else
            {
                vb.bHasDeadpulses = false;
            }
            
            //Draw.
            //Backdrop and border
            Rectangle bagFillRect = new Rectangle((int)vb.topLeft.X, (int)vb.topLeft.Y + 40, vb.spriteBagBack.Width, (int)fWindowYSize - 70 - (int)vb.topLeft.Y);
            // The backdrop sprite is repeated over a strip that starts 40 pixels below topLeft and
            // ends 70 pixels above the bottom of the window, so its height follows the panel top.
            Rectangle source = vb.spriteBagBack.toRectangle();
            Texture2D backDrop = m_ListOfTextures[vb.spriteBagBack.iTextureID].Texture;
            TileTextureOverArea( backDrop, source, bagFillRect );

            //conditions
            Vector2 palm = vb.topLeft;
            Vector2 condPos = palm;
            // This value becomes the vertical offset of the first bar below topLeft. It is 92 in
            // normal play and 468 in inventory mode, which leaves the paper doll drawn at palm +
            // (18, 96) above the bars.
            int paperDollWidth = 92;
            if (bInInventory)
            {
                palm.Y = -2;
                // In inventory mode the condition text goes near the bottom of the window and is
                // bounded at 12 pixels left of the panel. Otherwise it sits 18 pixels above the
                // panel and may run to 12 pixels short of the window's right edge.
                condPos.Y = (int)fWindowYSize - 12;
                paperDollWidth = 468;
                ook_ui_DrawConditionText(condPos, (int)palm.X - 12);
            }
            else
            {
                condPos.Y -= 18;
                ook_ui_DrawConditionText(condPos, (int)fWindowXSize - 12);
            }
            ook_ui_DrawStatsBagTop(palm, theGame.dungeonMans, 300, vb);
            if (bInInventory)
            {
                ook_ui_DrawPaperDoll(new Vector2(palm.X + 18, palm.Y + 96), theGame.dungeonMans);
                
            }           
            
            // The bar values use the numbers font. The caller's font was saved in oldFont and is
            // restored at the end.
            SetActiveFont(fontStatsNumbers);
            // The returned point is the left edge just below the last bar row. It is moved 16
            // pixels right to place the core stats.
            Vector2 backPackHuh = ook_ui_DrawVitalBars(theGame.dungeonMans, vb, paperDollWidth);
            backPackHuh.X += 16;
            ook_ui_DrawCoreStatsOnBackpackBar(backPackHuh);

            //bottom cap
            DrawSpriteToScreenCoordinates(vb.spriteBagBottom, (int)vb.bottomLeft.X, (int)vb.bottomLeft.Y - vb.spriteBagBottom.Height, vb.spriteBagBottom.Width, vb.spriteBagBottom.Height, false);

            //gold
            string strAppend = dmUtilities.theGame.bHexMode ? "X" : "";
            // Money is split into three base-100 parts, lowest first: 123456 gives s1 = 56, s2 =
            // 34, s3 = 12. In hex mode the "X" format prints each part in hexadecimal, so 56 shows
            // as 38.
            string s1 = (target.iMoney % 100).ToString(strAppend);
            string s2 = ((target.iMoney / 100) % 100).ToString(strAppend);
            string s3 = ((target.iMoney / (100 * 100))).ToString(strAppend);


            // The lowest part is drawn at a fixed point. Each higher part that applies is laid out
            // further to the left.
            Vector2 moneyDrawLoc = new Vector2(vb.bottomLeft.X + 206, vb.bottomLeft.Y - 32);
            DrawString(s1, moneyDrawLoc, Color.White);
            if (theGame.dungeonMans.iMoney >= 100)
            {
                // The silver coin goes 84 pixels left of the lowest part, and the middle part is
                // drawn 26 pixels to the right of the coin.
                moneyDrawLoc.X -= 84;
                DrawSpriteToScreenCoordinates(vb.spriteSilverCoin, (int)moneyDrawLoc.X, (int)moneyDrawLoc.Y + 3, vb.spriteSilverCoin.Width, vb.spriteSilverCoin.Height, false);
                moneyDrawLoc.X += 26;
                DrawString(s2, moneyDrawLoc, Color.White);
            }
            if (theGame.dungeonMans.iMoney >= 100 * 100)
            {
                string ss = (target.iMoney / (100 * 100)).ToString();
                // The decimal text of the high part is measured to decide how far left to move,
                // plus 32 pixels. The gold coin is then drawn 25 pixels left of that text.
                Vector2 size = activeFont.MeasureString(ss);
                moneyDrawLoc.X -= (size.X + 32);
                DrawString(s3, moneyDrawLoc, Color.White);
                DrawSpriteToScreenCoordinates(vb.spriteGoldCoin, (int)moneyDrawLoc.X-25, (int)moneyDrawLoc.Y + 3, vb.spriteGoldCoin.Width, vb.spriteGoldCoin.Height, false);
            }

            SetActiveFont(oldFont);
        }

        void ook_ui_DrawConditionText(Vector2 vStartPos, int iXBoundary)
        {
            DrawConditionText(theGame.dungeonMans, vStartPos, iXBoundary);
        }

        /// <summary>
        /// Draws the banner sprite, the centered name, the level and the XP ribbon with its text.
        /// The width parameter is not read.
        /// </summary>
        void ook_ui_DrawStatsBagTop(Vector2 vTopLeft, dmCreature target, int width, statsbag vb)
        {
            bool isHex = dmUtilities.theGame.bHexMode;

            string hexAppend = isHex ? "X" : "";

            DrawSpriteToScreenCoordinates( vb.spriteBagTop, (int)vTopLeft.X, (int)vTopLeft.Y, vb.spriteBagTop.Width, vb.spriteBagTop.Height, false);
            Vector2 msrNmae = activeFont.MeasureString(target.Name);
            int iCenterX = (int)msrNmae.X / 2;
            DrawString(target.Name, new Vector2(vTopLeft.X + (vb.spriteBagBack.Width / 2) - iCenterX,vTopLeft.Y + 24), Color.Black);
            // A one-digit level starts at 219 and longer levels at 216, which shifts wider numbers
            // slightly left.
            int iOffsetX = target.iLevel < 10 ? 219 : 216;

            DrawString( target.iLevel.ToString(hexAppend), vTopLeft + new Vector2(iOffsetX ,61), Color.Black);

            int iLevel, iXPTowardNextLevel;
            float percent = theGame.GetPercentXPTowardNextLevel(out iLevel, out iXPTowardNextLevel);

            Rectangle source = vb.spriteXPRibbon.toRectangle();
            int wRib = vb.spriteXPRibbon.Width;
            // The source keeps only the rightmost part of the ribbon. With a 200-pixel ribbon and
            // percent 0.25, source.X moves by 150 and the width becomes 50. dest gets the same
            // width, so the slice is drawn unscaled from the left end.
            source.X += (int)(((float)1.0f-percent) *(float)wRib );
            source.Width = (int)(((float)percent) * (float)wRib);
            
            Rectangle dest = new Rectangle((int)vTopLeft.X+22, (int)vTopLeft.Y + 40, vb.spriteXPRibbon.Width, vb.spriteXPRibbon.Height);
            dest.Width = source.Width;
            spriteBatch.Draw(m_ListOfTextures[vb.spriteXPRibbon.iTextureID].Texture, dest, source ,Color.White);
            // Shows the two out values from GetPercentXPTowardNextLevel, separated by a slash and
            // centered on the backdrop width.
            string sXP = iLevel.ToString(hexAppend) + "/" + iXPTowardNextLevel.ToString(hexAppend);
            iCenterX = (int)activeFont.MeasureString(sXP).X / 2;
            DrawString(sXP, new Vector2(vTopLeft.X + (vb.spriteBagBack.Width / 2) - iCenterX, vTopLeft.Y + 40), Color.White);
        }

        /// <summary>
        /// Draws one row each for health and stamina, and a row for mana, ire and deadpulses when
        /// the statsbag flags are set. Every row advances by spriteHealth.Height, so all rows are
        /// laid out as if they share that height.
        /// </summary>
        Vector2 ook_ui_DrawVitalBars(dmCreature target, statsbag vb, int iStartingYOffsetFromTop)
        {
            int iYOffs = iStartingYOffsetFromTop;
            float f = 1.0f;
            f = (float)target.health/(float)target.maxHealth;
            ook_ui_DrawSingleVitalsBar(vb.spriteHealth, vb.topLeft + new Vector2(6.0f,iYOffs), f, target.health, target.maxHealth );
            iYOffs += vb.spriteHealth.Height;

            f = (float)target.stamina / (float)target.maxStamina;
            ook_ui_DrawSingleVitalsBar(vb.spriteStamina, vb.topLeft + new Vector2(6.0f, iYOffs), f, target.stamina, target.maxStamina );
            iYOffs += vb.spriteHealth.Height;
            
            if (vb.bHasMana)
            {
                f = (float)target.mana / (float)target.maxMana;
                ook_ui_DrawSingleVitalsBar(vb.spriteMana, vb.topLeft + new Vector2(6.0f, iYOffs), f, target.mana, target.maxMana);
                iYOffs += vb.spriteHealth.Height;
            }

            if (vb.bHasIre)
            {
                f = (float)target.ireValue / (float)target.maxIre;

                // While raging, a translucent copy of the ire bar is drawn behind the real bar,
                // with a random size each frame. Its width grows by 2*iValX around the same
                // center. Its top rises by iValY while its height grows by iValY, so its bottom
                // edge stays level with the bar.
                if (target.bIsRaging)
                {
                    dmSprite spr_toUse = vb.spriteIre;
                    Rectangle rc = spr_toUse.toRectangle();
                    Rectangle wiggle = rc;
                    wiggle.X = (int)(vb.topLeft.X + 6.0f);
                    wiggle.Y = (int)(vb.topLeft.Y + iYOffs);
                    int iValX = dmUtilities.RollDice("1d4+4");
                    int iValY = dmUtilities.RollDice("1d8+4");
                    wiggle.X -= iValX; wiggle.Y -= iValY;
                    wiggle.Width = rc.Width + iValX * 2; wiggle.Height = rc.Height + iValY;
                    spriteBatch.Draw(m_ListOfTextures[vb.spriteIre.iTextureID].Texture, wiggle, rc, new Color(192, 128, 128, 64));
                }

                ook_ui_DrawSingleVitalsBar(vb.spriteIre, vb.topLeft + new Vector2(6.0f, iYOffs), f, (int)target.ireValue, (int)target.maxIre);
                iYOffs += vb.spriteHealth.Height;
            }

            if (vb.bHasDeadpulses)
            {
                DrawSpriteToScreenCoordinates(vb.spriteDeadpulses, (int)vb.topLeft.X + 6, (int)vb.topLeft.Y + iYOffs, vb.spriteDeadpulses.Width, vb.spriteDeadpulses.Height, false);

                // With a maximum below 6, a cover sprite is drawn over the slot at x + 196 that
                // would hold the last skull.
                if (target.GetMaxDeadpulses() < 6)
                {
                    //draw a black box over the last skull
                    DrawSpriteToScreenCoordinates(vb.spriteHideLastDeadpulse,
                        (int)vb.topLeft.X + 196, 
                        (int)vb.topLeft.Y + iYOffs + 3, 
                        vb.spriteHideLastDeadpulse.Width, 
                        vb.spriteHideLastDeadpulse.Height, false);
                }

                // Skulls are 30 pixels apart starting at x + 46, so the third skull (i = 2) lands
                // at x + 106.
                for (int i = 0; i < target.GetDeadpulses(); i++)
                {
                    DrawSpriteToScreenCoordinates(vb.spriteSkull, 
                        (int)vb.topLeft.X + 46 + (30 * i), 
                        (int)vb.topLeft.Y + iYOffs + 3, vb.spriteSkull.Width, vb.spriteSkull.Height, false);
                }
                // Every drawn row advances iYOffs, so the point returned below is the left edge
                // under the last row.
                iYOffs += vb.spriteHealth.Height;
            }
            //bottom left just to build it bottom-up
            return new Vector2(vb.topLeft.X + 6, vb.topLeft.Y + iYOffs );
        }

        /// <summary>
        /// Stretches the empty bar over drawRect and draws the fill over the leftmost fraction of
        /// both the source and the destination. The count is centered in the rect. It draws no
        /// frame, ignores hex mode, and reads vitalsBackpack, so the panel must already exist.
        /// </summary>
        public void ook_ui_DrawColoredVitalBarAnywhere(dmSprite vitalSprite, Rectangle drawRect, float fPercentage, int iCurrent, int iMax)
        {
            statsbag vb = vitalsBackpack;

            Rectangle statBarSrc = vb.spriteStatbarEmpty.toRectangle();

            spriteBatch.Draw(m_ListOfTextures[vb.spriteStatbarEmpty.iTextureID].Texture, drawRect, statBarSrc, Color.White);
            statBarSrc.X = vitalSprite.xLoc;
            statBarSrc.Y = vitalSprite.yLoc;
            statBarSrc.Width = (int)(vitalSprite.Width * fPercentage);
            spriteBatch.Draw(m_ListOfTextures[vitalSprite.iTextureID].Texture, new Rectangle(drawRect.X, drawRect.Y, (int)(drawRect.Width * fPercentage), drawRect.Height), statBarSrc, Color.White);
            string s = iCurrent.ToString() + "/" + iMax.ToString();
            DrawStringCentered(s, new Vector2(drawRect.X + drawRect.Width / 2, drawRect.Y + drawRect.Height / 2), Color.White);
        }

        /// <summary>
        /// Draws three layers in order, empty bar, then fill, then frame, so the frame stays on
        /// top. The count text is drawn last.
        /// </summary>
        void ook_ui_DrawSingleVitalsBar(dmSprite vitalSprite, Vector2 vTopLeft, float fPercentage, int iCurrent, int iMax)
        {
            statsbag vb = vitalsBackpack;

            //~empty
            Rectangle statBarSrc = vb.spriteStatbarEmpty.toRectangle();
            
            // The fill reuses this destination, including the empty bar's height, and only narrows
            // its width.
            Rectangle dest = statBarSrc;
            dest.X = (int)vTopLeft.X;
            dest.Y = (int)vTopLeft.Y;

            spriteBatch.Draw(m_ListOfTextures[vb.spriteStatbarEmpty.iTextureID].Texture, dest, statBarSrc, Color.White);
            //~stats
            statBarSrc.X = vitalSprite.xLoc;
            statBarSrc.Y = vitalSprite.yLoc;
            // For a sprite 180 pixels wide at fPercentage 0.5, the source and destination widths
            // both become 90, so the fill is cropped rather than squeezed.
            statBarSrc.Width = (int)(vitalSprite.Width * fPercentage);
            dest.Width = statBarSrc.Width;
            spriteBatch.Draw(m_ListOfTextures[vitalSprite.iTextureID].Texture, dest , statBarSrc, Color.White);
            //~frame
            statBarSrc = vb.spriteStatbarFrame.toRectangle();

            dest = statBarSrc;
            dest.X = (int)vTopLeft.X;
            dest.Y = (int)vTopLeft.Y;

            spriteBatch.Draw(m_ListOfTextures[vb.spriteStatbarFrame.iTextureID].Texture, dest, statBarSrc, Color.White);
            
            //text
            string strAppend = dmUtilities.theGame.bHexMode ? "X" : "";
            string s = iCurrent.ToString(strAppend) + "/" + iMax.ToString(strAppend);

            Vector2 msr = activeFont.MeasureString(s);
            int iCenterX = (int)msr.X / 2;
            // The text is centered on the vital sprite's width and top-aligned with the bar.
            DrawString(s, new Vector2(vTopLeft.X + (vitalSprite.Width / 2) - iCenterX, vTopLeft.Y ), Color.White);
        }
        /// <summary>
        /// Draws strMsg centered at vDesiredBarCenter, with a decorative strip on each side. Both
        /// strips come from one 90x12 region of the paper doll texture, which is loaded the first
        /// time it is needed.
        /// </summary>
        void ook_ui_DrawFancyBarAroundString(Vector2 vBarStart, Vector2 vDesiredBarCenter, string strMsg, Color drawColor, int iForcedAlpha)
        {
            statsbag vb = vitalsBackpack;
            if (vb.paperDollTex == null)
                vb.paperDollTex = GetTextureByName("textures/ook_paper_doll").Texture;

            // The bar is symmetric around the center, so its full width is twice the distance from
            // the start point to the center.
            float fDesiredBarWidth = (vDesiredBarCenter.X - vBarStart.X) * 2;

            Vector2 endpt = DrawStringCentered(strMsg, vDesiredBarCenter, drawColor, iForcedAlpha);

            float fDiff = endpt.X - vBarStart.X;
                
            //draw left
            Rectangle dest = new Rectangle((int)vBarStart.X, (int)vBarStart.Y + 6, (int)fDiff, 12);
            Rectangle src = new Rectangle(3, 926, 90, 12);
            spriteBatch.Draw(vb.paperDollTex, dest, src, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.0f);
            //draw right
            dest.X = (int)(vBarStart.X + fDesiredBarWidth - fDiff);
            spriteBatch.Draw(vb.paperDollTex, dest, src, Color.White, 0.0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.0f);
        }
        /// <summary>
        /// Draws the figure and 13 equipment slots. Slot i is used as the index into both
        /// dollPositions and equippedItems, and also as an ESlot value.
        /// </summary>
        void ook_ui_DrawPaperDoll(Vector2 vDollStart, dmCreature target)
        {
            dmUIMouseFrameManager theFrames = theGame.theUIFrames;
            statsbag vb = vitalsBackpack;
            if (vb.paperDollTex == null)
                vb.paperDollTex = GetTextureByName("textures/ook_paper_doll").Texture;

            
            Rectangle dest = new Rectangle((int)vDollStart.X, (int)vDollStart.Y, vb.manRect.Width, vb.manRect.Height);
            spriteBatch.Draw(vb.paperDollTex, dest, vb.manRect, Color.White);
            for (int i = 0; i < 13; i++)
            {
                Vector2 slotOffs = dollPositions[i].vOffset + vDollStart;
                Vector2 slotDim = dollPositions[i].vDrawSize;
                dest = new Rectangle((int)slotOffs.X, (int)slotOffs.Y, (int)slotDim.X, (int)slotDim.Y);
                spriteBatch.Draw(vb.paperDollTex, dest, vb.dollSlotRect, Color.White);

                // A drag-and-drop frame is registered for each slot on every draw. var4 carries
                // the slot index as text, and the frame removes itself once the game leaves
                // inventory and use-item-on-item modes.
                ui_mouseFrame_DragAndDrop added = (ui_mouseFrame_DragAndDrop)theFrames.AddFrame((int)slotOffs.X, (int)slotOffs.Y, (int)slotDim.X, (int)slotDim.Y, 3, "paperdoll_" + ((ESlot)i).ToString(), true);
                dmItem item = theGame.dungeonMans.equippedItems[i];
                added.bShouldDraw = false;

                added.var4 = i.ToString();

                added.RemoveIfFalse = dmUICallbacks.GameInInventoryOrUseItemOnItemMode;
                added.bIsPaperDollFrame = true;

                // Empty slots keep a frame but set bShouldDraw false, so there is still a drop
                // target with no icon.
                if (item != null)
                {
                    added.containedItem = item;
                    added.icon = item.sprite;

                    added.bShouldDraw = true;
                }

                // The focused slot gets a highlight square. If the slot is filled, its item info
                // panel is drawn too.
                if (currentDollPosition == dollPositions[i] && theGame.DoesPaperDollHaveFocus())
                {

                    Color highLight = new Color(255, 255, 255, 255);
                    //highlight square
                    spriteBatch.Draw(vb.paperDollTex, dest, new Rectangle(64, 940, 64, 64), highLight);

                    if (item != null)
                    {
                        ook_ui_DrawItemWithInfo(item, true, null);
                    }
                    
                }

            }
        }

        /// <summary>
        /// Draws a 64x20 sword pointing at tip. Its horizontal position swings by up to 8 pixels
        /// each way, following a sine of the glow timer. With the hilt on the left the sprite ends
        /// 8 pixels before tip; otherwise it starts 8 pixels after tip.
        /// </summary>
        public void DrawSelectSword(Vector2 tip, bool bHiltToTheLeft = true)
        {
            float fTimer = theGame.dungeonMans.glowEffectTimer;
            if (bHiltToTheLeft)
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)tip.X - 8 - 64 + (int)(Math.Sin(fTimer * 3.14) * 8), (int)tip.Y, 64, 20, false);
            }
            else
            {
                DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)tip.X + 8 + (int)(Math.Sin(fTimer * 3.14) * 8), (int)tip.Y, 64, 20, false);
            }

        }
        #region armory
        /// <summary>
        /// Registers a full-window frame on layer 0 that removes itself outside armory mode. Then
        /// draws a centered 640x512 parchment panel of 20x16 tiles with the armorer sprite, and
        /// returns that panel's rectangle for the menu layout.
        /// </summary>
        Rectangle Armory_DrawBackdrop()
        {
            dmUIMouseFrameManager theFrames = theGame.theUIFrames;
            ui_mouseFrame added = theFrames.AddFrame(0, 0, (int)fWindowXSize, (int)fWindowYSize, 0, "armory_backdrop");
            added.RemoveIfFalse = dmUICallbacks.GameInArmoryMode;

            int width = 640;
            int height = 512;
            int startX = (int)(fWindowXSize * 0.5f) - width / 2;
            int startY = (int)(fWindowYSize * 0.5f) - height / 2;
            Rectangle fillRect = new Rectangle(startX, startY, width, height);
            DrawParchmentBox(startX, startY, 20, 16);
            DrawSpriteToScreenCoordinates(sprite_armorer, startX, startY, sprite_armorer.Width, sprite_armorer.Height, true);
            return fillRect;
        }
        /// <summary>
        /// Stores the option count on dmArmory so the selection index can be checked against the
        /// menu currently shown.
        /// </summary>
        public void Armory_DrawMainMenu()
        {
            const int MENU_OPTIONS = 6;
            dmArmory.iMenuChoicesCount = MENU_OPTIONS;
            dmUIMouseFrameManager theFrames = theGame.theUIFrames;
            Rectangle fillRect = Armory_DrawBackdrop();

            SetActiveFont(fontNyala48);
            const string txt_ARMORY_TITLE = "١ ˼ ʡ ";
            Vector2 msr = DrawStringCentered(txt_ARMORY_TITLE, new Vector2((int)(fillRect.X + fillRect.Width / 2), (int)(fillRect.Y + 24)), Color.White);

            SetActiveFont(fontNyala24);
            const string txt_NEW_SET      = "۳ ˿ ʼ ";
            const string txt_LOCK_SET     = "ׯ ";
            const string txt_UNLOCK_SET   = "հ ";
            const string txt_STORAGE_VAULT = "ǚ ̻ ϯ ";
            const string txt_DISMANTLE = "͛ ϟ ա Т";
            const string txt_CANCEL       = "ր ˬ ɨ";

            Vector2 msgLoc = new Vector2(fillRect.X + 32, fillRect.Y + 84);
            Color cMenuNormal = Color.White;
            Vector2 msrMain = DrawString("١ ͬ Ƥ ˶", new Vector2(msr.X + 4, msgLoc.Y), Color.White);
            msgLoc.Y += 58;

            string[] arrArmoryMenuStrings = new string[MENU_OPTIONS];
            arrArmoryMenuStrings[0] = txt_NEW_SET;
            arrArmoryMenuStrings[1] = txt_LOCK_SET;
            arrArmoryMenuStrings[2] = txt_UNLOCK_SET;
            arrArmoryMenuStrings[3] = txt_STORAGE_VAULT;
            arrArmoryMenuStrings[4] = txt_DISMANTLE;
            arrArmoryMenuStrings[5] = txt_CANCEL;
            // Rows are 26 pixels apart. Each click frame starts 32 pixels left of the text, is 600
            // wide, and hovering it selects that row.
            for (int i = 0; i < MENU_OPTIONS; i++)
            {
                Vector2 msgLoc2 = msgLoc;
                msgLoc2.Y += 26 * i;
                ui_mouseFrame added = theFrames.AddClickFrame((int)msgLoc.X-32, (int)msgLoc2.Y, 600, 26, 2, "armory_main_select_" + i, dmUICallbacks.Armory_InMainMenu);

                if (theGame.theInput.IsActiveFrame(added))
                {
                    dmArmory.iSelectedIdx = i;
                }

                DrawString(arrArmoryMenuStrings[i], msgLoc2, cMenuNormal);
            }
            // The range check skips an index left over from a menu with more options. The selected
            // row is drawn a second time in yellow, with the sword.
            if(dmArmory.iSelectedIdx >= 0 && dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount)
            {
                Vector2 msgLoc3 = msgLoc;
                msgLoc3.Y += 26 * dmArmory.iSelectedIdx;
                DrawString(arrArmoryMenuStrings[dmArmory.iSelectedIdx], msgLoc3, EvlatroColor.Yellow);
                DrawSelectSword(msgLoc3, true);
            }

        }
        public void Armory_DrawStorageUpgradeMenu()
        {
            const int MENU_OPTIONS = 2;
            dmArmory.iMenuChoicesCount = MENU_OPTIONS;
            dmUIMouseFrameManager theFrames = theGame.theUIFrames;
            Rectangle fillRect = Armory_DrawBackdrop();

            // fFailShake counts down by frame time. While it is positive the cost text shakes.
            if (dmArmory.fFailShake > 0)
            {
                dmArmory.fFailShake -= (float)theGame.frameDeltaTime;
            }

            SetActiveFont(fontNyala48);
            const string txt_STORAGE_UPGRADE_TITLE = "ǚ ̻ ϯ ";
            Vector2 msr = DrawStringCentered(txt_STORAGE_UPGRADE_TITLE, new Vector2((int)(fillRect.X + fillRect.Width / 2), (int)(fillRect.Y + 24)), Color.White);

            SetActiveFont(fontNyala24);
            Vector2 msgLoc = new Vector2(fillRect.X + 32, fillRect.Y + 84);

            Rectangle storageBarLoc = new Rectangle(fillRect.X + 100, fillRect.Y + 60, fillRect.Width - 200, 48);
            Armory_DrawStorageBar(storageBarLoc);
            msgLoc.Y += 58;

            DrawStringCentered("ǚ ̻ ϯ ", new Vector2((int)(fillRect.X + fillRect.Width / 2), msgLoc.Y), Color.White);
            msgLoc.Y += 34;
            
            int iCost = 0;
            int iIdxTier = 0;
            // Both values are filled through ref. The name shown is for the element at tier
            // iIdxTier + 1.
            dmArmory.GetCostToUpgradeVaultStorage(ref iCost, ref iIdxTier);
            string strCurCost = iCost + " " + dmArmory.GetElementNameForTier(iIdxTier + 1);

            
            SetActiveFont(fontNyala30);
            Vector2 vCenter = new Vector2((int)(fillRect.X + fillRect.Width / 2), msgLoc.Y);
            if (dmArmory.fFailShake > 0)
            {
                // For a nonnegative RandomInt, % 11 gives 0 to 10, so each axis moves between -5
                // and +5 pixels.
                vCenter.X += -5 + ((Int32)dmUtilities.RandomInt() % 11);
                vCenter.Y += -5 + ((Int32)dmUtilities.RandomInt() % 11);
            }
            DrawStringCentered(strCurCost, vCenter, Color.White);
            SetActiveFont(fontNyala24);

            msgLoc.Y += 58;

            string[] arrArmoryMenuStrings = new string[MENU_OPTIONS];
            // The first option's text depends on whether the upgrade is currently possible. The
            // selection logic below is the same as in the main menu.
            if (dmArmory.CanUpgradeVaultStorage())
            {
                arrArmoryMenuStrings[0] = "۱۰اÄÆ ٭ ɳ";
            }
            else
            {
                arrArmoryMenuStrings[0] = "۰۳۶ۇÏ ٹ ö";
            }
            arrArmoryMenuStrings[1] = "ढ़ ˻ ć";
            for (int i = 0; i < MENU_OPTIONS; i++)
            {
                Vector2 msgLoc2 = msgLoc;
                msgLoc2.Y += 26 * i;
                ui_mouseFrame added = theFrames.AddClickFrame((int)msgLoc.X - 32, (int)msgLoc2.Y, 600, 26, 2, "armory_wargear_upgrade_" + i, dmUICallbacks.Armory_InWargearVaultUpgradeMenu);

                if (theGame.theInput.IsActiveFrame(added))
                {
                    dmArmory.iSelectedIdx = i;
                }

                DrawString(arrArmoryMenuStrings[i], msgLoc2, Color.White);
            }
            if (dmArmory.iSelectedIdx >= 0 && dmArmory.iSelectedIdx < dmArmory.iMenuChoicesCount)
            {
                Vector2 msgLoc3 = msgLoc;
                msgLoc3.Y += 26 * dmArmory.iSelectedIdx;
                DrawString(arrArmoryMenuStrings[dmArmory.iSelectedIdx], msgLoc3, EvlatroColor.Yellow);
                DrawSelectSword(msgLoc3, true);
            }
        }
        void Armory_DrawStorageBar(Rectangle rect)
        {
            Color cInvalid = Color.White;
            string strCapacity = "憂" + dmArmory.wargearStorage.Count + "/" + dmArmory.iNumArmoryStorageSlots;
            // When storage is full or over capacity, the text is wrapped in ^1 and ^7 markup
            // codes. cInvalid is white either way.
            if (dmArmory.wargearStorage.Count >= dmArmory.iNumArmoryStorageSlots)
            {
                strCapacity = "^1" + strCapacity + "^7";
            }
            DrawStringCentered(strCapacity, new Vector2(rect.Center.X, rect.Center.Y), cInvalid);

        }
        #endregion
    }
}
