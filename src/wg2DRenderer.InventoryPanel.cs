/*
 * Draws the inventory screen for the partial renderer class: a tiled panel with border pieces, a
 * row of category tabs, a scrolling window of twenty item rows, a selection highlight, scroll
 * buttons, a bookmark marker and a detail panel for the selected item. As it draws, it also
 * registers mouse frames with the game's frame manager, so the click, drag and tab-switch regions
 * match what was just drawn. The scroll start, selected index, current tab and display list live
 * on the game object, are read and clamped during each draw, and so are shared with input
 * handling.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Renders the whole inventory page with its top-left corner at the given screen position,
        /// and changes the game's scroll and selection state as it goes.
        /// </summary>
        public void ook_ui_DrawInventory(int xScreenPos, int yScreenPos)
        {
            // While an item is being chosen for an effect, the whole window is first dimmed with
            // half-transparent black, and the tab row further down is skipped.
            if (theGame.bSelectInventoryItemForEffectMode)
            {
                DrawDebugTexture(new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));
            }

            // The layout object holding every source rectangle is created on first use, since
            // every size and offset below is read from it.
            if (ookInventoryPage == null)
            {
                ookInventoryPage = new inventoryPage();
            }

            // The tab data must exist before the tab loop reads a title from inventoryTabs.
            if (theGame.inventoryTabs == null)
            {
                theGame.CreateInventoryTabs();
            }

            dmSprite lockSprite = GetSpriteByName("ui_lock");
            dmSprite newSignSprite = GetSpriteByName("ui_new_sign");

            Texture2D backgroundTex = GetTextureByName("textures/ook_ui_inventory").Texture;
            Texture2D cornerTex = GetTextureByName("textures/ook_ui_inventory_corners").Texture;


            Rectangle drawingPos = new Rectangle(xScreenPos, yScreenPos, ookInventoryPage.topLeftCorner.Width, ookInventoryPage.topLeftCorner.Height);
            
            int topWallWidth = ookInventoryPage.topWall.Width;
            // Panel width is the top wall plus both top corners; for example, corners 32 wide and
            // a wall 400 wide give 464.
            int panelWidth = topWallWidth + ookInventoryPage.topLeftCorner.Width + ookInventoryPage.topRightCorner.Width;

            int leftWallHeight = ookInventoryPage.leftWall.Height;
            int panelHeight = leftWallHeight + ookInventoryPage.topLeftCorner.Height + ookInventoryPage.bottomLeftCorner.Height;
            
            //draw the middle background
            TileTextureOverArea(backgroundTex, ookInventoryPage.centerBlock, new Rectangle(xScreenPos+16, yScreenPos+16, panelWidth - 32, panelHeight-34));

            #region Border Drawing
            //top left corner
            spriteBatch.Draw(cornerTex, drawingPos, ookInventoryPage.topLeftCorner, Color.White);
            //top wall
            drawingPos.X += ookInventoryPage.topLeftCorner.Width;
            // Walls come from the background texture and corners from the corner texture, so each
            // piece is drawn from the texture its source rectangle refers to.
            drawingPos.Width = ookInventoryPage.topWall.Width;
            drawingPos.Height = ookInventoryPage.topWall.Height;
            spriteBatch.Draw(backgroundTex, drawingPos, ookInventoryPage.topWall, Color.White);
            //top right corner
            drawingPos.X += ookInventoryPage.topWall.Width;
            drawingPos.Width = ookInventoryPage.topRightCorner.Width;
            drawingPos.Height = ookInventoryPage.topRightCorner.Height;
            spriteBatch.Draw(cornerTex, drawingPos, ookInventoryPage.topRightCorner, Color.White);

            // The left and right walls start just below the top-left corner and reuse the left
            // wall's width and height.
            drawingPos.X = xScreenPos;
            int leftwallpadding = 10;
            drawingPos.Y = yScreenPos + ookInventoryPage.topLeftCorner.Height;
            drawingPos.Width = ookInventoryPage.leftWall.Width;
            drawingPos.Height = ookInventoryPage.leftWall.Height;

            //left wall
            drawingPos.X += leftwallpadding;
            spriteBatch.Draw(backgroundTex, drawingPos, ookInventoryPage.leftWall, Color.White);
            //right wall
            int rightwallpadding = 8;
            // The right wall sits past the top-left corner and the top wall, shifted right by its
            // own padding.
            drawingPos.X = xScreenPos + ookInventoryPage.topLeftCorner.Width + topWallWidth + rightwallpadding;
            spriteBatch.Draw(backgroundTex, drawingPos, ookInventoryPage.rightWall, Color.White);
            //bottom left corner
            drawingPos.X = xScreenPos;
            // The bottom corners start below the top corner plus the full left wall height.
            drawingPos.Y = yScreenPos + ookInventoryPage.topLeftCorner.Height + leftWallHeight;
            drawingPos.Width = ookInventoryPage.bottomLeftCorner.Width;
            drawingPos.Height = ookInventoryPage.bottomLeftCorner.Height;
            spriteBatch.Draw(cornerTex, drawingPos, ookInventoryPage.bottomLeftCorner, Color.White);
            //bottom wall
            drawingPos.X += ookInventoryPage.bottomLeftCorner.Width;
            drawingPos.Width = topWallWidth;
            drawingPos.Height = ookInventoryPage.bottomWall.Height;
            // The bottom wall is moved down 79 pixels for its own draw, and the next step moves it
            // back so the bottom-right corner lines up with the bottom-left one.
            drawingPos.Y += 79;
            spriteBatch.Draw(backgroundTex, drawingPos, ookInventoryPage.bottomWall, Color.White);
            //bottom right corner
            drawingPos.Y -= 79;
            drawingPos.X += topWallWidth;
            drawingPos.Width = ookInventoryPage.bottomRightCorner.Width;
            drawingPos.Height = ookInventoryPage.bottomRightCorner.Height;
            spriteBatch.Draw(cornerTex, drawingPos, ookInventoryPage.bottomRightCorner, Color.White);
            #endregion

            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;
            // This full-screen frame is registered at stack level 0, lower than the tab and row
            // frames (2) and the scroll buttons (3), and both its mouse-up and click handlers drop
            // the held item.
            ui_mouseFrame bgFrame = theUIFrames.AddFrame(0, 0, 2000, 2000, 0, "inventory_backgroundframe");
            bgFrame.RemoveIfFalse = dmUICallbacks.GameInInventoryOrUseItemOnItemMode;
            bgFrame.funcOnMouseUp = dmUICallbacks.DropHeldInventoryItem;
            bgFrame.funcOnClick = dmUICallbacks.DropHeldInventoryItem;

            #region Draw Tabs
            int tabXpos = xScreenPos + 32;
            
            if (!theGame.bSelectInventoryItemForEffectMode)
            {
                // Exactly ten tabs are laid out left to right, and each tab advances tabXpos by
                // its own drawn width.
                for (int i = 0; i < 10; i++)
                {
                    if (theGame.iOokInvCurrentTab == i)
                    {
                        // The current tab is drawn 120 wide from a left cap, a tiled middle and a
                        // right cap, so with 16-pixel caps the middle is 88.
                        int tabWidth = 120;
                        int tabMiddleWidth = tabWidth - ookInventoryPage.bigTabLeft.Width - ookInventoryPage.bigTabRight.Width;
                        drawingPos.X = tabXpos;
                        // The current tab sits 7 pixels above the panel top and the others only 3,
                        // which makes the current one stand out.
                        drawingPos.Y = yScreenPos - 7;
                        drawingPos.Width = ookInventoryPage.bigTabLeft.Width;
                        drawingPos.Height = ookInventoryPage.bigTabLeft.Height;
                        spriteBatch.Draw(backgroundTex, drawingPos, ookInventoryPage.bigTabLeft, Color.White);
                        drawingPos.X += ookInventoryPage.bigTabLeft.Width;
                        drawingPos.Width = tabMiddleWidth;
                        TileTextureOverArea(backgroundTex, ookInventoryPage.bigTabMiddle, drawingPos);
                        drawingPos.X += tabMiddleWidth;
                        drawingPos.Width = ookInventoryPage.bigTabRight.Width;
                        drawingPos.Height = ookInventoryPage.bigTabRight.Height;
                        spriteBatch.Draw(backgroundTex, drawingPos, ookInventoryPage.bigTabRight, Color.White);

                        if (theGame.inventoryTabs[i].strTabTitle != null)
                        {
                            // The title is centred on the tiled middle section, not on the full
                            // 120-pixel tab.
                            DrawStringCentered(theGame.inventoryTabs[i].strTabTitle, new Vector2(tabXpos + ookInventoryPage.bigTabLeft.Width + tabMiddleWidth/2, yScreenPos + 8), Color.White, -1);
                        }

                        // The hit frame spans the full tab width, and var1 carries the tab index
                        // as text for the switch callback.
                        ui_mouseFrame closeBtnFrame= theUIFrames.AddFrame(tabXpos, drawingPos.Y, tabWidth, drawingPos.Height, 2, "tabframe_" + i.ToString());
                        closeBtnFrame.var1 = "" + i.ToString();
                        closeBtnFrame.RemoveIfFalse = dmUICallbacks.GameInInventoryMode;
                        closeBtnFrame.funcOnClick = dmUICallbacks.SwitchToInventoryTab;

                        tabXpos += tabWidth;
                    }
                    else
                    {
                        drawingPos.X = tabXpos;
                        drawingPos.Y = yScreenPos - 3;
                        drawingPos.Width = ookInventoryPage.smallTab.Width;
                        drawingPos.Height = ookInventoryPage.smallTab.Height;
                        // Each small tab picks its slice of a horizontal strip by index, so with a
                        // 40-wide tab, tab 3 reads from X 120.
                        Rectangle smallTabRect = ookInventoryPage.smallTab; smallTabRect.X = smallTabRect.Width * i;
                        spriteBatch.Draw(backgroundTex, drawingPos, smallTabRect, Color.White);

                        ui_mouseFrame closeBtnFrame = theUIFrames.AddFrame(drawingPos.X, drawingPos.Y, drawingPos.Width, drawingPos.Height, 2, "tabframe_" + i.ToString());
                        closeBtnFrame.var1 = "" + i.ToString();
                        closeBtnFrame.RemoveIfFalse = dmUICallbacks.GameInInventoryMode;
                        closeBtnFrame.funcOnClick = dmUICallbacks.SwitchToInventoryTab;

                        tabXpos += drawingPos.Width;
                    }
                }
            }
            #endregion

            // Item rows begin 40 pixels below the panel top and step 26 pixels each.
            int inventoryStartLine = yScreenPos + 40;

            bForceDropShadows = true;
            // The caller's font is saved here and restored at the end, because row drawing
            // switches fonts freely.
            EvlatroSpriteFont oldFgContext = activeFont;
            SetActiveFont(fontNyala24);
            int y = inventoryStartLine;

            #region move scrollbar to follow keyboard
            // In keyboard mode the list scrolls one row per draw whenever the selection is within
            // 5 rows of the top or 16 or more rows down; start 10 with selection 14 gives offset
            // 4, so start becomes 9.
            if (theGame.theInput.bHideMouse)
            {
                int invListKeyboardIdx = theGame.iOokInvItemIdx - theGame.iOokInvDisplayItemStart;
                if(invListKeyboardIdx <= 5)
                {
                    --theGame.iOokInvDisplayItemStart;
                }
                else if (invListKeyboardIdx >= 16)
                {
                    ++theGame.iOokInvDisplayItemStart;
                }
            }
            #endregion

            #region Safety checks for "Inventory Scroll Position", and "Current Selected Item index"
            // The scroll start is clamped into 0 to Count minus one; an empty list leaves it at
            // -1, which the Math.Max below turns back into 0.
            if (theGame.iOokInvDisplayItemStart < 0)
            {
                theGame.iOokInvDisplayItemStart = 0;
            }
            if (theGame.iOokInvDisplayItemStart >= theGame.displayInventoryList.Count)
            {
                theGame.iOokInvDisplayItemStart = theGame.displayInventoryList.Count - 1;
            }
            // The selection is kept at or below the scroll start's row and at most Count, so it
            // may rest one past the last item.
            if (theGame.iOokInvItemIdx < theGame.iOokInvDisplayItemStart)
            {
                theGame.iOokInvItemIdx = theGame.iOokInvDisplayItemStart;
            }
            if (theGame.iOokInvItemIdx > theGame.displayInventoryList.Count)
            {
                theGame.iOokInvItemIdx = theGame.displayInventoryList.Count;
            }
            #endregion

            int idx = Math.Max(theGame.iOokInvDisplayItemStart, 0);
            int debug_idx = 0;
            int selectHighlightHeight = 0;
            dmItem activeItem = null;
            Vector2 activeItemPos = Vector2.Zero;

            // All twenty rows register a drag-and-drop frame, even those past the list end; those
            // keep an empty var1 and a null item.
            for (int i = idx; i < idx + 20; i++)
            {
                ui_mouseFrame_DragAndDrop dragBarFrame = (ui_mouseFrame_DragAndDrop)theUIFrames.AddFrame(
                    xScreenPos + 34, y - 4, panelWidth - 94, 24, 2, "inventory_item_bar_" + debug_idx, true);
                dragBarFrame.RemoveIfFalse = dmUICallbacks.GameInInventoryOrUseItemOnItemMode;
                dragBarFrame.var1 = "";
                dragBarFrame.bInventoryButton = true;
                dragBarFrame.containedItem = null;

                if (i < theGame.displayInventoryList.Count)
                {
                    dmItem inventoryItem = theGame.displayInventoryList[i].myItem;

                    int quantityVal = theGame.displayInventoryList[i].iQuantity;
                    // A quantity prefix such as "3x " appears only for stacks larger than one.
                    if (quantityVal > 1)
                    {
                        DrawString(quantityVal + "x ", new Vector2(xScreenPos + 40, y), Color.White);
                    }
                    DrawSpriteToScreenCoordinates(inventoryItem.sprite, xScreenPos + 68, y, 24, 24, false);
                    string name = inventoryItem.GetName();
                    // Names longer than 40 characters use the smaller font, which then stays
                    // active for later rows until another row resets it.
                    if (name.Length > 40)
                    {
                        SetActiveFont(fontNyala18);
                    }
                    else
                    {
                        SetActiveFont(fontNyala24);
                    }

                    DrawString(inventoryItem.GetName(), new Vector2(xScreenPos + 90, y), Color.White);

                    // The item id goes into var1 and the item itself into containedItem, so drag
                    // and drop can tell which item the row holds.
                    dragBarFrame.var1 = "" + inventoryItem.m_id;
                    dragBarFrame.containedItem = inventoryItem;

                    // With the mouse visible, hovering a row makes it the selection, and the check
                    // below then marks it as the active item in the same pass.
                    if (!theGame.theInput.bHideMouse && theGame.theInput.IsActiveFrame(dragBarFrame))
                    {
                        theGame.iOokInvItemIdx = i;
                    }
                    if (theGame.iOokInvItemIdx == i)
                    {
                        activeItem = inventoryItem;
                        activeItemPos = new Vector2(xScreenPos + 90, y);
                    }

                    // Only one status marker is drawn per row, chosen in order: lock, then
                    // equipped, then new.
                    if (inventoryItem.bInventoryLocked)    // locked
                    {
                        DrawSpriteToScreenCoordinates(lockSprite, xScreenPos + 12, y, 20, 20, false);
                    }
                    else if (inventoryItem.bEquipped)    // equipped
                    {
                        // The larger font for the "E" is swapped in and out, so the row's name
                        // font is left unchanged.
                        EvlatroSpriteFont oldFG = activeFont;
                        SetActiveFont(fontNyala30);
                        DrawString("E", new Vector2(xScreenPos + 12, y - 2), Color.White);
                        SetActiveFont(oldFG);
                    }
                    else if (inventoryItem.bNewItem)
                    {
                        DrawSpriteToScreenCoordinates(newSignSprite, xScreenPos + 12, y, 32, 16, false);
                    }
                }
                // The highlight height is taken even for empty rows; if the selection is outside
                // the twenty visible rows, it stays 0.
                if (theGame.iOokInvItemIdx == i)
                {
                    selectHighlightHeight = y;
                }
                y += 26;
                debug_idx++;
            }

            // The sword cursor is drawn 50 pixels left of the panel, at the selected row's height.
            DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), xScreenPos - 50, selectHighlightHeight, 64, 20, false);

            #region Inventory Selection Highlighting
            if (activeItem != null)
            {
                // The highlight band starts 48 pixels left of the name, spans 416 by 28, and uses
                // yellow scaled to 0.2, which lowers every channel including alpha.
                Rectangle highlightPos = new Rectangle((int)(activeItemPos.X)-48, (int)(activeItemPos.Y), 416, 28);
                Color effectColor = Color.Yellow;

                effectColor *= 0.2f;

                string name = activeItem.GetName();

                if (name.Length > 40)
                {
                    SetActiveFont(fontNyala18);
                }
                else
                {
                    SetActiveFont(fontNyala24);
                }

                // The name is drawn again after the tint, in the font picked for its length.
                spriteBatch.Draw(m_DebugTexture.Texture, highlightPos, null, effectColor, 0f, Vector2.Zero,
                    SpriteEffects.None, 1f);

                DrawString(name, activeItemPos, Color.White);
            }
            #endregion

            DrawInventoryScrollbars(theUIFrames);

            #region Bookmark
            {
                drawingPos.X = (int)fWindowXSize - 318;
                // The bookmark's height follows the scroll fraction over 500 pixels, so start 25
                // of 100 items puts it at 86 plus 125, which is 211.
                drawingPos.Y = 86 + (int)(theGame.iOokInvDisplayItemStart / (float)(theGame.displayInventoryList.Count) * 500);
                drawingPos.Width = ookInventoryPage.bookmarkRect.Width;
                drawingPos.Height = ookInventoryPage.bookmarkRect.Height;
                spriteBatch.Draw(backgroundTex, drawingPos, ookInventoryPage.bookmarkRect, Color.White);
            }
            #endregion

            dmItem itemBeingComparedAgainst = null;
            //Try and draw the item comparison
            if (activeItem is dmEquippable)
            {
                itemBeingComparedAgainst = theGame.dungeonMans.GetComparisonVsItem((dmEquippable)activeItem);
            }
            // The detail panel shows only while the inventory panel has focus, and its returned
            // height stacks the compared item right below it, with the two items' roles swapped.
            if (activeItem != null && theGame.DoesInventoryPanelHaveFocus())
            {
                int newYPos = ook_ui_DrawItemWithInfo(70, 100, activeItem, true, itemBeingComparedAgainst);
                if (itemBeingComparedAgainst != null)
                {
                    DrawItemWithInfo(70, newYPos, itemBeingComparedAgainst, true, activeItem);
                }
            }

            // In effect-selection mode, a parchment box above the list shows the active effect's
            // text.
            if (theGame.bSelectInventoryItemForEffectMode)
            {
                DrawParchmentBox(70, 30, 13, 2);
                SetActiveFont(fontNyala24);
                DrawStringCentered(theGame.strActiveEffectInfo, new Vector2(278, 46), Color.White, -1);
            }

            SetActiveFont(oldFgContext);
        }

        /// <summary>
        /// Positions both scroll buttons near the right edge of the window and draws them; the
        /// texture is loaded into both buttons the first time the down button has none.
        /// </summary>
        public void DrawInventoryScrollbars(dmUIMouseFrameManager theUIFrames)
        {
            ui_scrollButton down = theUIFrames.inventoryButtonDown;
            ui_scrollButton up = theUIFrames.inventoryButtonUp;

            if (down.drawTex == null)
            {
                down.drawTex = up.drawTex = GetTextureByName("textures/ook_ui_inventory").Texture;
            }

            DrawScrollbutton(down, ((int)fWindowXSize) - 325 + 16, 611);
            DrawScrollbutton(up, ((int)fWindowXSize) - 325 + 16, 70);
        }

        /// <summary>
        /// Draws a button at the given point using its own source rectangle as the size, so it is
        /// never scaled; an all-zero rectangle skips it, otherwise the drawn rectangle and stack
        /// level 3 are stored back so hit testing matches the drawing.
        /// </summary>
        public void DrawScrollbutton(ui_scrollButton btn, int x, int y)
        {
            Rectangle r = btn.GetDrawingRect();
            if (r.Width == 0 && r.Height == 0)
            {
                return;
            }
            Rectangle drawingPos = r;
            drawingPos.X = x;
            drawingPos.Y = y;
            btn.rect = drawingPos;
            btn.stacklevel = 3;

            spriteBatch.Draw(btn.drawTex, drawingPos, r, Color.White);
        }

        /// <summary>
        /// Convenience overload that draws the item details at the fixed position 70, 100, the same
        /// place the inventory page uses.
        /// </summary>
        public int ook_ui_DrawItemWithInfo(dmItem currentItem, bool bDrawForVendor, dmItem compareAgainstItem)
        {
            return ook_ui_DrawItemWithInfo(70, 100, currentItem, bDrawForVendor, compareAgainstItem);
        }
    }
}
