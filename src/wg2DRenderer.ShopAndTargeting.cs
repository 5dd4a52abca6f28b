/*
 * Draws the shop window, the inventory grid, the on-field creature health bars, the targeting info
 * box, dialog boxes, power icons, the kill screen, and picks map sprite offsets for tiles. The
 * shop and item-use screens share DrawInventoryGrid, which changes the selected inventory index
 * through a ref when a cell is hovered; the item info panel returns the height it used, so a
 * comparison panel can be stacked under it. World-to-screen placement everywhere subtracts the
 * camera position for this frame and scales by the tile size. DrawDialogBox dispatches on flags of
 * the current dialog box to one of several drawers, the largest of which sizes its layout from the
 * wrapped line counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        public void DrawShopInterface()
        {
            // With nothing left to show, armory mode queues a Close action and runs the armory
            // input handler at once, while a normal shop just leaves shop mode; neither path draws
            // anything.
            if (theGame.displayInventoryList == null || theGame.displayInventoryList.Count == 0)
            {
                if (theGame.bArmoryMode)
                {
                    theGame.theInput.ExecutedActions.Add(ActionButton.Close);
                    dmArmory.HandleArmoryInput();
                    return;

                }
                theGame.AddStringToLog("");
                theGame.bShopMode = false;

                return;
            }

            spriteBatch.Begin();
            theGame.bOnLeftSideOfShopWindow = true;
            int yInitial = (int)(fWindowYSize * 0.05f);
            DrawDebugTexture(new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

            int xInitial = 100;
            // The grid is drawn before the selection is clamped, so a hover inside the grid can
            // change the selection that the clamp and info panel then use.
            DrawItemGridInterface(true, xInitial, yInitial);
            // Clamps to the last item rather than wrapping, so selling the final entry leaves the
            // cursor on the new last entry.
            if (theGame.iSelectedInventoryItemIndex >= theGame.displayInventoryList.Count)
            {
                theGame.iSelectedInventoryItemIndex = theGame.displayInventoryList.Count - 1;
            }
            dmItem currentItem = theGame.displayInventoryList[theGame.iSelectedInventoryItemIndex].myItem;
            dmEquippable compareItem = null;
            if (currentItem is dmEquippable)
            {
                compareItem = theGame.dungeonMans.GetComparisonVsItem((dmEquippable)currentItem);
            }

            // The value is false only when the player is selling to the merchant, and it is passed
            // through as DrawItemWithInfo's bDrawForVendor argument.
            bool bPlayerHasItem = true;
            if (theGame.currentTransactionType == TransactionType.TRANSTYPE_PlayerSellToMerchant)
            {
                bPlayerHasItem = false;
            }
            // The returned height is the Y at which the comparison panel starts, so the two panels
            // stack with no overlap.
            int iUsedHeight = DrawItemWithInfo(xInitial + 564, yInitial, currentItem, bPlayerHasItem, compareItem);
            if (compareItem != null)
            {
                DrawItemWithInfo(xInitial + 564, iUsedHeight, compareItem, true, currentItem);
            }

            if (theGame.currentShopkeeper != null)
            {
                dmSprite shopSprite = theGame.currentShopkeeper.sprite;

                // The shopkeeper sprite is centered at x 64 within the window and its bottom edge
                // sits at 120 pixels below the top.
                DrawSpriteToScreenCoordinates(shopSprite, xInitial + 64 - shopSprite.Width / 2, yInitial + 120 - shopSprite.Height, shopSprite.Width, shopSprite.Height, true);

                string banterLeft = "";
                string banterRight = "";
                // When the player sells, the shopkeeper's purchase banter is used; for every other
                // transaction type the sale banter is used.
                if (theGame.currentTransactionType == TransactionType.TRANSTYPE_PlayerSellToMerchant)
                {
                    theGame.currentShopkeeper.GetBanterForPurchase(currentItem, ref banterLeft, ref banterRight);
                }
                else
                {
                    theGame.currentShopkeeper.GetBanterForSale(currentItem, ref banterLeft, ref banterRight);
                }

                SetActiveFont(fontNyala24);

                string strName = currentItem.GetName();
                // A name starting with a two-character ^ code keeps that code before the bracket
                // and is assumed to end with one: "^3Sword^7" becomes "^3[Sword]^7", while a plain
                // "Sword" becomes "[Sword]"; both then get "^7" appended.
                if (strName[0] == '^')
                {
                    strName = strName.Insert(2, "[");
                    strName = strName.Insert(strName.Length - 2, "]");

                }
                else
                {
                    strName = "[" + strName + "]";
                }
                strName += "^7";

                DrawString(banterLeft, new Vector2(xInitial + 92, yInitial + 32), Color.White);
                DrawString(strName, new Vector2(xInitial + 92, yInitial + 60), Color.White);
                DrawString(banterRight, new Vector2(xInitial + 92, yInitial + 88), Color.White);
            }

            SetActiveFont(fontNyala18);
            spriteBatch.End();
        }

        private int DrawConsumableInfo(Vector2 vTextLoc, dmItem item, int iInfoLineCount, bool bDrawForVendor, int iWidth)
        {

            //Draw custom strings
            this.bForceDropShadows = true;
            SetActiveFont(fontNyala24);
            DrawString(ui_itemInfoString[0], vTextLoc, Color.White);
            SetActiveFont(fontNyala18);
            vTextLoc.Y += 30;
            // The wrap limit is an absolute right edge, placed 32 pixels inside the given width
            // from the text's start.
            DrawWordWrappedString(ui_itemInfoString[2], vTextLoc, (int)vTextLoc.X + iWidth - 32);

            return 0;
        }

        /// <summary>
        /// The returned height is what DrawShopInterface uses as the top of its comparison panel.
        /// </summary>
        public int DrawItemWithInfo(int xScreenPos, int yScreenPos, dmItem currentItem, bool bDrawForVendor = false, dmItem compareAgainstItem = null)
        {
            return ook_ui_DrawItemWithInfo(xScreenPos, yScreenPos, currentItem, bDrawForVendor, compareAgainstItem);
        }

        public void DrawInventoryGrid(int xLoc, int yLoc, int width, int height, ref int iSelectedIdx, bool bDrawPrices)
        {
            // Reads the game through dmUtilities, which shadows the class's own theGame inside
            // this method.
            dmGame theGame = dmUtilities.theGame;
            dmUIMouseFrameManager mouseManager = theGame.theUIFrames;
            

            // A full-screen frame at layer 1 closes the window when clicked, while the item cells
            // are added at layer 2 on top.
            ui_mouseFrame backdropFrame = mouseManager.AddFrame(0, 0, 1280, 800, 1, "shop_backdrop");
            backdropFrame.RemoveIfFalse = dmUICallbacks.GameInShopMode;
            backdropFrame.funcOnClick = dmUICallbacks.GenericClickAction_Close;

            int xSize = 68;
            int ySize = 68;

            // Scrolling works in steps of 7 items: the start is the selected row's first item
            // minus 6 rows, so selection 60 starts at item 14 and puts the selected row seventh,
            // while selection 30 gives a negative start that is clamped to 0.
            int firstDrawIndex = iSelectedIdx - (iSelectedIdx % 7) - 42;
            if (firstDrawIndex < 0)
            {
                firstDrawIndex = 0;
            }

            int clickIndex = 0;
            dmSprite lockSprite = GetSpriteByName("ui_lock");

            // Both loops also stop when items run out, so a short list leaves the rest of the grid
            // empty.
            for (int y = 0; y < height && firstDrawIndex < theGame.displayInventoryList.Count; y++)
            {
                for (int x = 0; x < width && firstDrawIndex < theGame.displayInventoryList.Count; x++)
                {
                    // At most 56 cells get drawn and framed, and the frames are named shop_frame_1
                    // to shop_frame_56.
                    if (clickIndex < 56)
                    {
                        clickIndex++;

                        Color thisColor = Color.White;
                        if (bDrawPrices && !theGame.bOnLeftSideOfShopWindow)
                        {
                            thisColor = new Color(64, 64, 64, 255);
                        }

                        dmItem currentItem = theGame.displayInventoryList[firstDrawIndex].myItem;
                        // The red tint for items that cannot be equipped replaces the grey
                        // price-mode tint.
                        if (currentItem.ShouldBeDrawnDarkBecauseCantEquip() )
                        {
                            thisColor = new Color(128, 32, 32, 128);
                        }

                        int iDrawX =  xLoc + x * xSize;
                        int iDrawY = yLoc + y * ySize;
                        DrawSpriteToScreenCoordinates(currentItem.sprite, iDrawX, iDrawY, 64, 64, false, thisColor);

                        ui_mouseFrame currentGridFrame = mouseManager.AddClickFrame(iDrawX, iDrawY, 64, 64, 2, "shop_frame_" + clickIndex, dmUICallbacks.GameInShopMode);
                        if (theGame.theInput.IsActiveFrame(currentGridFrame))
                        {
                            // iSelectedIdx is a ref, so a hover writes straight into the caller's
                            // selection, usually theGame.iSelectedInventoryItemIndex.
                            iSelectedIdx = firstDrawIndex;
                        }

                        int iQuantity = theGame.displayInventoryList[firstDrawIndex].iQuantity;
                        bForceDropShadows = true;
                        // A stack count takes the corner badge before the equipped marker, so an
                        // equipped stack shows its count.
                        if (iQuantity > 1)
                        {
                            DrawString("x" + iQuantity, new Vector2(xLoc + 48 + x * xSize, yLoc + 48 + y * ySize), Color.White);

                        }
                        else if (currentItem.bEquipped)
                        {
                            DrawString("E", new Vector2(xLoc + 48 + x * xSize, yLoc + 48 + y * ySize), Color.White);
                        }
                        bForceDropShadows = false;

                        if (currentItem.bInventoryLocked)
                        {
                            DrawSpriteToScreenCoordinates(lockSprite, xLoc + 22 + x * xSize, yLoc + 48 + y * ySize, 20, 20, false);
                        }

                        // The targeting cursor only marks the selection while the left side of the
                        // shop window is active.
                        if (iSelectedIdx == firstDrawIndex && theGame.bOnLeftSideOfShopWindow == true)
                        {
                            DrawTargetingSpriteAtScreenLoc(xLoc + x * xSize, yLoc + y * ySize);
                        }

                        firstDrawIndex++;
                    }
                }
            }

        }

        public void DrawMonsterHealthBarOnField(dmCreature c)
        {
            float iCurPercentage = (float)c.health / (float)c.maxHealth;

            Vector2 creatureWorldPos = c.GetWorldPosition();
            // The world position minus the camera, times the tile size, gives pixels; the extra
            // row on Y moves the anchor from the tile's top to its bottom before the creature's
            // own offsets are added.
            int xLoc = (int)((creatureWorldPos.X - fXScreenPosThisFrame) * fTileSizeThisFrame) + c.iHorizontalOffsetFromLeftOfTile;
            int yLoc = (int)((creatureWorldPos.Y - fYScreenPosThisFrame + 1 ) * fTileSizeThisFrame) + c.iVerticalOffsetFromBottomOfSprite;


            Rectangle screenRect = new Rectangle(xLoc, yLoc, 64, 16);
            Rectangle sourceRect = new Rectangle(192, 976, 64, 16);

            spriteBatch.Draw(miniHealthBarTexture, screenRect, sourceRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, this.fForcedDrawSortValue);

            // The filled bar comes from the 16-pixel row above the empty one, and its width is
            // health scaled to 59 pixels plus a fixed 3; half health gives 32 pixels and zero
            // health gives 3.
            sourceRect.Y -= 16;
            int iWidth = (int)(iCurPercentage * 59) + 3;
            sourceRect.Width = iWidth;
            screenRect.Width = iWidth;
            // The fill uses a layer depth 0.001 below the background bar's depth.
            spriteBatch.Draw(miniHealthBarTexture, screenRect, sourceRect, Color.White, 0, Vector2.Zero, SpriteEffects.None, this.fForcedDrawSortValue - 0.001f);

        }

        public void DrawTargetingWindow()
        {
            if (theGame.targetingIcon == null)
            {
                return;
            }
            if (theGame.theCurrentLevel == null)
            {
                return;
            }
            WorldTile hoverTile = theGame.theCurrentLevel.GetTile(theGame.targetingIcon.Location);
            if (hoverTile == null)
            {
                return;
            }


            spriteBatch.Begin();
            theGame.targetingIcon.DrawActor(theGame, this);

            // Empty tiles in look modes show only the icon; targeting for other reasons goes on to
            // the checks below.
            if (hoverTile.IsEmpty())
            {
                if (theGame.dungeonMans.targetReason == TargetingReason.TR_Look || theGame.dungeonMans.targetReason == TargetingReason.TR_MouseLook || theGame.dungeonMans.targetReason == TargetingReason.TR_None)
                {
                    spriteBatch.End();
                    return;

                }
            }

            if (hoverTile == null)
            {
                theGame.targetingIcon.Location = theGame.dungeonMans.Location;
                hoverTile = theGame.theCurrentLevel.GetTile(theGame.targetingIcon.Location);
                
            }

            // Tiles that are unexplored, or out of the hero's line of sight while not in the
            // overworld, show no info box.
            if (hoverTile == null || hoverTile.bExplored == false || ((theGame.dungeonMans.bIsInOverworld == false) && hoverTile.bHasHeroLOS == false))
            {
                spriteBatch.End();
                return;
            }

            dmActor renderActor = null;
           
            if (hoverTile != null && !hoverTile.IsEmpty())
            {
                // The first object on the tile is the fallback, but any creature replaces it, so
                // the last creature listed wins.
                foreach (dmActor actor in hoverTile.ContainedObjects())
                {
                    if (renderActor == null)
                    {
                        renderActor = actor;
                    }
                    else if (actor is dmCreature)
                    {
                        renderActor = actor;
                    }
                }
            }

            float xPos = 0;
            float yPos = 0;

            yPos = fWindowYSize * 0.05f;

            // When the icon is no more than 10 tiles right of the camera's left edge, the box goes
            // on the right at 60 percent of the width; otherwise it goes on the left at 10
            // percent, away from the target.
            if (fXScreenPosThisFrame - theGame.targetingIcon.Location.X >= -10 )
            {
                xPos = fWindowXSize * 0.6f;
            }
            else
            {
                xPos = fWindowXSize * 0.1f;
            }
            DrawParchmentBox((int)xPos, (int)yPos, 10, 6);

            Vector2 textPos = new Vector2(xPos + 16, yPos + 16);
            this.bForceDropShadows = true;

            if (!string.IsNullOrEmpty(theGame.strTargetingReason))
            {
                DrawString(theGame.strTargetingReason, textPos, Color.White);
            }

            int texID = hoverTile.iTextureID;
            textPos = new Vector2(xPos + 100, yPos + 36);

            if (renderActor is dmCreature)
            {
                int iWidth = renderActor.sprite.Width;
                int iHeight = renderActor.sprite.Height;
                // Sprites are aligned so that their bottoms sit 160 pixels below the box top.
                int iVertOffset = 160 - iHeight;

                dmCreature rendCreature = (dmCreature)renderActor;
                // Invisible creatures are drawn almost fully transparent and labeled Invisible,
                // and the method returns before their name or health is shown.
                if (rendCreature.bInvisible)
                {
                    DrawSpriteToScreenCoordinates(rendCreature.sprite, (int)xPos + 22, (int)yPos + iVertOffset, iWidth, iHeight, true, new Color(0.1f, 0.1f, 0.1f, 0.1f));
                    DrawString("Invisible", textPos, Color.White);
                    spriteBatch.End();
                    return;
                }
            }

            if (renderActor != null)
            {
                int iWidth = renderActor.sprite.Width;
                int iHeight = renderActor.sprite.Height;
                int iVertOffset = 160 - iHeight;
                DrawSpriteToScreenCoordinates(renderActor.sprite, (int)xPos + 16, (int)yPos + iVertOffset, iWidth, iHeight, false);


                string strWhatIsIt = "";
                string strDescription = "";
                renderActor.GetNameAndDescription(ref strWhatIsIt, ref strDescription);

                if (renderActor is dmGateway)
                {
                    textPos.X -= 80;
                }

                                

                if (renderActor is dmCreature)
                {
                    dmCreature creature = renderActor as dmCreature;
                    // Name color comes from the creature's level minus the hero's level, and
                    // health is shown below it as current over max.
                    int iDiff = creature.iLevel - theGame.dungeonMans.iLevel;
                    strWhatIsIt = dmUtilities.ConvertStringToColoredThreatString(renderActor.Name, iDiff);

                    DrawString(strWhatIsIt, textPos, Color.White);
                    textPos.Y += 22;
                    DrawString("" + creature.health + "/" + creature.maxHealth, textPos, EvlatroColor.Yellow);
                }
                else if (strWhatIsIt != null)
                {
                    DrawString(strWhatIsIt, textPos, Color.White);
                }
                else
                {
                    DrawString("^1This is a bug: Report to Dev Team.^7", textPos, Color.White);
                }
            }


            textPos.Y += 22;

            spriteBatch.End();


        }

        public void DrawMasteryInfo_Old(dmGame theGame, string strCaption)
        {
            spriteBatch.Begin();
            this.selectedTab = GameMenuTabInfo.GMTI_mAsteries;

            this.DrawGameMenuTopBar();

            DrawBorderedBox(GAME_MENU_LEFT, GAME_MENU_TOP, GAME_MENU_RIGHT - GAME_MENU_LEFT, GAME_MENU_BOTTOM - GAME_MENU_TOP);

            // The masteries list replaces the list box contents and is sorted before drawing each
            // frame.
            List<dmObject> resultsList = theGame.dungeonMans.FillMasteriesList(theGame);
            theGame.FillListBoxWith(resultsList);
            theGame.SortListBoxForMasteries();

            DrawObjectListBox(GAME_MENU_LEFT + 32, GAME_MENU_TOP + 80, 20, (int)(this.fWindowXSize * 0.5f), GAME_MENU_TOP + 80, 1200);
            
            Vector2 headerPos = new Vector2(GAME_MENU_LEFT + 32, GAME_MENU_TOP + 32);

            string strPointString = "";

            this.currentLineDrawColor = Color.White;
            if (theGame.dungeonMans.iUnspentMasteryPoints > 0)
            {
                // Chooses singular or plural wording from the unspent point count.
                string strPointsPlural = theGame.dungeonMans.iUnspentMasteryPoints > 1 ? "points!" : "point!";

                {
                    strPointString = "You have ^3" + theGame.dungeonMans.iUnspentMasteryPoints.ToString() + "^7 unspent " + strPointsPlural + "";
                    strPointString += " return to the Geist to learn new abilitys.";
                }
            }
            else
            {
                strPointString = "Return to the Geist to learn new abilitys.";
            }

            DrawWordWrappedString(strPointString, headerPos, GAME_MENU_RIGHT - 12);
            

            spriteBatch.End();
        }

        public Vector2 GetScreenSpaceFromWorldLocation(Vector2 worldPosition)
        {
            // The fractional camera offset is scaled and truncated to whole pixels: with 64-pixel
            // tiles, world X 12.5 and camera X 10 give 160.
            int iXLoc = (int)((worldPosition.X - fXScreenPosThisFrame) * fTileSizeThisFrame);
            int iYLoc = (int)((worldPosition.Y - fYScreenPosThisFrame) * fTileSizeThisFrame);
            return new Vector2(iXLoc, iYLoc);
        }
        public Vector2 GetScreenSpaceFromWorldLocation(dmActor actor)
        {
            Vector2 worldPosition = actor.GetWorldPosition();
            int iXLoc = (int)((worldPosition.X - fXScreenPosThisFrame) * fTileSizeThisFrame);
            int iYLoc = (int)((worldPosition.Y - fYScreenPosThisFrame) * fTileSizeThisFrame);
            return new Vector2(iXLoc, iYLoc);
        }

        public void DrawPaperDollTargetAtScreenLoc(Rectangle r)
        {
            Color col = new Color(255, 255, 255, 255);
            // Alpha swings from 0 to 254 over 2 units of glowEffectTimer, which makes the icon
            // pulse.
            col.A = (byte)( 127 + 127 * Math.Sin(theGame.dungeonMans.glowEffectTimer * Math.PI));
            DrawSpriteToScreenCoordinates(GetSpriteByName("targeting_icon"), r.X, r.Y, r.Width, r.Height, false, col);
        }

        public void DrawTargetingSpriteAtScreenLoc(int xLoc, int yLoc)
        {
            Color col = new Color(255, 255, 255, 255);
            col.A = (byte)(127 + 127 * Math.Sin(theGame.dungeonMans.glowEffectTimer * Math.PI));
            DrawSpriteToScreenCoordinates(GetSpriteByName("targeting_icon"), xLoc, yLoc,64,64,false, col);
        }

        public void DrawTargetingSpriteAtScreenLoc(Rectangle r)
        {
            Color col = new Color(255, 255, 255, 255);
            col.A = (byte)(127 + 127 * Math.Sin(theGame.dungeonMans.glowEffectTimer * Math.PI));
            DrawSpriteToScreenCoordinates(GetSpriteByName("targeting_icon"), r.X, r.Y, r.Width, r.Height, false, col);
        }

        
        private void DrawDialogBox2012()
        {
            dmDialogBox currentBox = theGame.currentDialogBox;
            int iBoxLeft = 250; 

            int iMaxDialogResponseChars = 675;

            // The right edge is 1093, which leaves 653 pixels for the response text between x 440
            // and the edge.
            int iBoxRight = iBoxLeft + 168 + 675;

            //Calculate box size
            EvlatroSpriteFont savedFont = this.activeFont;
            this.SetActiveFont(this.fontNyala24);

            int iDialogLinesUsed;
            // Called before the batch begins, only to get the number of lines the dialog text
            // wraps to.
            iDialogLinesUsed = DrawWordWrappedString(currentBox.strDialogText, new Vector2(0, 0), iMaxDialogResponseChars, true, -1);
            // Each part is at least 96 pixels tall and grows by 32 per line; 3 text lines and 2
            // responses give 128 plus 96 plus 128, which is 352 in total.
            int iTopHeight = (int)Math.Max(96 , (iDialogLinesUsed + 1) * 32);

            int iBottomHeight = (int)Math.Max(96, (currentBox.iNumResponses + 1) * 32);

            int iBoxHeight = iTopHeight + iBottomHeight + 128;
            int iHalfBoxHeight = iBoxHeight / 2;
            // The box is centered at 40 percent of the window height, but its top never rises
            // above 15 percent: at 720 high, 288 minus 176 is 112, which stays above the floor of
            // 108.
            int iBoxTop = (int)(this.fWindowYSize*0.4f) - iHalfBoxHeight;
            if (iBoxTop < this.fWindowYSize * 0.15f)
            {
                iBoxTop = (int)(this.fWindowYSize * 0.15f);
            }
            
            Rectangle rIconRect = new Rectangle();
            rIconRect.X = (int)(fWindowXSize * 0.5f) - 400;
            rIconRect.Y = iBoxTop;

            this.bUI_DrawShadow = true;
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);
            // The box height is converted to 32-pixel units over the top half of the layout, plus
            // 2 for the border.
            DrawParchmentBox(iBoxLeft, iBoxTop, 28, iBoxHeight / 2 / 32 + 2);

            int responseBoxTop = iBoxTop + iBoxHeight / 2 + 16;
            int iDialogResponseLinesUsed = 2;
            for (int i = 0; i < currentBox.iNumResponses; i++)
            {
                Vector2 vFontSize = this.activeFont.MeasureString(currentBox.dialogResponses[i]);
                // Each response adds one line plus one more per full 653 pixels of measured width,
                // starting from 2 for padding.
                iDialogResponseLinesUsed += 1 + (int)vFontSize.X / (iBoxRight - (iBoxLeft + 190));
            }
            DrawLightBox(iBoxLeft + 90, responseBoxTop, 24, iDialogResponseLinesUsed);

            //Draw instigator if there is one
            this.bForceDropShadows = true;
            int iInstigatorSpriteY = iBoxTop + 176;
            // Sprites come from the instigator unless the box is set to use its own sprite list;
            // they are doubled in size, their bottoms sit 176 pixels below the box top, and they
            // are mirrored unless bDontReverseSprite is set.
            if(currentBox.dialogInstigator != null && !currentBox.bUseInstigatorSpriteList)
            {
                foreach (dmSprite s in currentBox.dialogInstigator.SpritesToDrawInDialogBox())
                {
                    DrawSpriteToScreenCoordinates(s, iBoxLeft + 96 - s.Width, iInstigatorSpriteY - s.Height * 2, s.Width * 2, s.Height * 2, !currentBox.bDontReverseSprite);
                }
            }
            else
            {
                foreach (dmSprite s in currentBox.instigatorSprites)
                {
                    DrawSpriteToScreenCoordinates(s, iBoxLeft + 96 - s.Width, iInstigatorSpriteY - s.Height * 2, s.Width * 2, s.Height * 2, !currentBox.bDontReverseSprite);
                }
            }

            string nameTag = currentBox.strName;
            if (currentBox.dialogInstigator != null)
            {
                // An explicit name is kept; only an empty name falls back to the instigator's
                // name.
                if (string.IsNullOrEmpty(nameTag))
                {
                    nameTag = currentBox.dialogInstigator.Name;
                }
            }
            if (!string.IsNullOrEmpty(nameTag))
            {
                Vector2 vNameDest = new Vector2(iBoxLeft + 448, iBoxTop - 24);
                DrawStringCentered(nameTag, vNameDest, Color.White);

                Vector2 nameSize = activeFont.MeasureString(nameTag);
                // The name box width is rounded down to whole 32-pixel units plus 64 for margins,
                // and the name is drawn again afterwards so that it sits on top of the box.
                int iNameBoxWidth = ((int)nameSize.X / 32) * 32 + 64;
                DrawLightBox((int)vNameDest.X - iNameBoxWidth / 2, (int)vNameDest.Y - 16, iNameBoxWidth / 32, 2);
                DrawStringCentered(nameTag, vNameDest, Color.White);

            }

            Vector2 vDialogTextLoc = new Vector2(iBoxLeft + 190, iBoxTop + 32);
            this.currentLineDrawColor = Color.White;
            DrawWordWrappedString(currentBox.strDialogText, vDialogTextLoc, iBoxRight);

            Vector2 vResponseTextLoc = new Vector2(iBoxLeft + 168, responseBoxTop + 32);

            float fBobAngle = this.theGame.dungeonMans.glowEffectTimer;

            // Wraps the keyboard selection so that going past either end lands on the other.
            if (ui_iSelectedDialogResponseIndex >= currentBox.iNumResponses)
            {
                ui_iSelectedDialogResponseIndex = 0;
            }
            else if (ui_iSelectedDialogResponseIndex < 0)
            {
                ui_iSelectedDialogResponseIndex = currentBox.iNumResponses - 1;
            }

            dmUIMouseFrameManager frameManager = theGame.theUIFrames;
            dmInput input = theGame.theInput;

            for (int i = 0; i < currentBox.iNumResponses; i++)
            {
                Vector2 vFontSize = this.activeFont.MeasureString(currentBox.dialogResponses[i]);

                // Adding 97 turns the response index into a lowercase letter, so response 0 is
                // labeled a) and response 1 is labeled b).
                char letter = (char)((ushort)i + (ushort)97);

                string strCurrent = letter + ") " +  currentBox.dialogResponses[i];
                bool bDrawArrow = false;
                if (input.bHideMouse && i == ui_iSelectedDialogResponseIndex)
                {
                    bDrawArrow = true;

                }
                else if (!input.bHideMouse && input.activeMouseFrame != null && input.activeMouseFrame == frameManager.dialogFrames[i])
                {
                    bDrawArrow = true;
                    

                }

                if (bDrawArrow)
                {

                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), (int)vResponseTextLoc.X- 64 - (int)(Math.Sin(fBobAngle * 3.14) * 8), (int)vResponseTextLoc.Y, 64, 20, false);
                    // The highlighted response swaps every ^7 reset for ^5, so the whole line,
                    // even after inline color codes, stays in the highlight color.
                    strCurrent = strCurrent.Replace("^7", "^5");
                    strCurrent = "^5" + strCurrent + "^7";
                    

                }

                int iLinesAdvanced = DrawWordWrappedString(strCurrent, vResponseTextLoc, iBoxRight);
                // The frame for each response covers its wrapped height, (line height plus 2)
                // times (lines plus 1), and the same step moves the next response down, so the
                // click areas do not overlap.
                frameManager.dialogFrames[i].rect = new Rectangle((int)vResponseTextLoc.X, (int)vResponseTextLoc.Y, (int)(iBoxRight - vResponseTextLoc.X), (int)(vFontSize.Y + 2) * (iLinesAdvanced + 1));
                frameManager.dialogFrames[i].bActive = true;
                frameManager.dialogFrames[i].RemoveIfFalse = dmUICallbacks.GameInDialogMode;
                vResponseTextLoc.Y += (vFontSize.Y + 2) * (iLinesAdvanced + 1);
            }

            // Restores the font that was active before the method began.
            SetActiveFont(savedFont);
            

            spriteBatch.End();
        }

         

        public void DrawDialogBox(dmGame dmGame)
        {
            dmDialogBox currentBox = theGame.currentDialogBox;
            // The flags are checked in order: small box, then equipment, then shop transaction,
            // and the first one set wins; the full dialog box is used only when none is set.
            if (currentBox.bUseSmallBox)
            {
                this.DrawSmallDialogBox(-1, -1, 0, 0);
                return;
            }
            if (currentBox.bUseInventoryEquipmentDialogBox)
            {
                this.DrawInventoryEquipmentDialogBox();
                return;
            }
            if (currentBox.bItemShopTransactionDialogBox)
            {
                this.DrawTransactionDialogBox();
                return;
            }
            
            DrawDialogBox2012();
            return;
        }

        public void DrawPowerIconToScreen(Rectangle destRect, dmSpecialPower power, bool bDrawActive, bool bDrawPurchaseable)
        {
            // Each icon cell holds three 50-pixel variants: 0 is active, 1 is purchasable and 2 is
            // neither, and the active flag wins when both are set.
            int iOffset = 2;
            if (bDrawActive)
            {
                iOffset = 0;
            }
            else if (bDrawPurchaseable)
            {
                iOffset = 1;
            }

            DrawPowerIconToScreen(destRect, (int)power.vPowerIconIndex.X, (int)power.vPowerIconIndex.Y, iOffset);
        }

        public void DrawPowerIconToScreen(Rectangle destRect, dmPerk perk, bool bDrawActive, bool bDrawPurchaseable)
        {
            int iOffset = 2;
            if (bDrawActive)
            {
                iOffset = 0;
            }
            else if (bDrawPurchaseable)
            {
                iOffset = 1;
            }

            DrawPowerIconToScreen(destRect, (int)perk.vPowerIconIndex.X, (int)perk.vPowerIconIndex.Y, iOffset);
        }

        private void DrawPowerIconToScreen(Rectangle destRect, int iX, int iY, int iOffset)
        {
            // Cells are 150 by 50 pixels with a 1-pixel inset; icon (2,1) with variant 1 reads a
            // 48-pixel square at x 351 and y 51.
            Rectangle sourceRect = new Rectangle(1 + iX * 150, 1 + iY * 50, 48, 48);
            sourceRect.X += iOffset * 50;
            spriteBatch.Draw(iconTexture, destRect, sourceRect, Color.White);
        }

        internal void DrawKillScreen()
        {
            graphics.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            Vector2 vLogLoc = new Vector2(32, 32);
            // A won game shows a summary with level, location and score; otherwise the epitaph is
            // wrapped and the log moves down 18 pixels per line plus 18.
            if (theGame.bGameWon)
            {
                DrawString("^3" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " + theGame.dungeonMans.strFriendlyClassName + " is Victorious!", vLogLoc, Color.White);
                vLogLoc.Y += 16;
                DrawString("They stand in the " + theGame.theCurrentLevel.levelName, vLogLoc, Color.White);

                string strMoney = dmUtilities.ConvertIntToCoinString(theGame.dungeonMans.iMoney);
                vLogLoc.Y += 16;
                DrawString("Score: " + theGame.dungeonMans.iCurrentXP + " XP " + strMoney + "!", vLogLoc, Color.White);
                vLogLoc.Y += 32;
                DrawString("^3[THE END]", vLogLoc, Color.White);
            }
            else
            {
                vLogLoc.Y += 18 + 18 * DrawWordWrappedString(theGame.strEpitaph, vLogLoc, 1200);
            }
            if (theGame.bAllowPhoneHome)
            {
                DrawString("^1Phone Home To Evlatro For Another Chance...^7", vLogLoc, Color.White);
            }
            vLogLoc.Y += 16;
            // Lists up to 40 log messages and stops at the first null entry.
            for (int i = 0; (i < 40) && (theGame.logMessages[i] != null); i++)
            {
                DrawString(theGame.logMessages[i].strMessage, vLogLoc, Color.White);
                vLogLoc.Y += 16;
            }
            spriteBatch.End();
            return;
        }

        private int GetSpriteOffsetForOverworldMapTile(WorldTile checkTile)
        {
            // The two corrupted terrains share one offset, and any terrain not listed falls back
            // to the plains offset 0.
            switch (checkTile.iTerrain)
            {
                case TerrainType.TT_PLAINS: return 0;
                case TerrainType.TT_FOREST: return 1;
                case TerrainType.TT_FORESTMOUNTAIN: return 2;
                case TerrainType.TT_WATER: return 3;
                case TerrainType.TT_BADLANDS: return 4;
                case TerrainType.TT_MOUNTAIN: return 5;
                case TerrainType.TT_ROAD: return 6;
                case TerrainType.TT_DESERT: return 7;
                case TerrainType.TT_CORRUPT_CRYSTAL: return 9;
                case TerrainType.TT_CORRUPT_PLAINS: return 9;
                default: return (0);
            }
        }

        private int GetSpriteOffsetForNonOverworldMapTile(WorldTile checkTile, wgWorldData area)
        {

            if (checkTile.IsWall() == true)
            {

                // Walls get a variant from 0 to 3 from their tile ID; ID 27 gives 27 times 2,
                // which is 54, and 54 mod 4 is 2.
                return checkTile.iTileID *( checkTile.iTileID / 13)  % 4;
            }
            int iMapSpriteOffset = 4;

           
            // Doors, gateways and monsters return as soon as they are found, so the first such
            // object in the list decides; treasure and blocking objects only set a value, which a
            // later match can replace.
            foreach (dmActor a in checkTile.ContainedObjects())
            {
                if (a is dmDoor)
                {
                    dmDoor door = (dmDoor)a;

                    if (door.GetDoorOrientation(area) == DoorOrientation.n_s)
                    {
                        return 7;
                    }
                    else
                    {
                        return 6;
                    }
                }
                else if (a is dmGateway)
                {
                    dmGateway gate = (dmGateway)a;

                    if (gate.direction == GatewayDirection.down)
                    {
                        return 9;
                    }
                    else
                    {
                        return 8;
                    }
                }
                else if (a is dmTreasure)
                {
                    iMapSpriteOffset = 10;
                    
                }
                else if (a is dmMonster)
                {
                    return 11;
                }
                else if (a is dmCreature || a.bBlockTileEntry == false)
                {
                }
                else
                {
                    iMapSpriteOffset = 5;
                }
            }
            return iMapSpriteOffset;
        }

    }
     
}
