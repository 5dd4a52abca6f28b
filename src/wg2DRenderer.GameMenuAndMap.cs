/*
 * Draws the game menu screens, the level editor overlay, the path overlay tiles and the area map,
 * sets up the menu tabs and the paper doll slot grid, and spawns beam effects. The screen methods
 * read and write shared state on theGame, such as listBoxList, iListBoxIndex and dungeonMans, and
 * on this renderer, such as selectedTab and currentLineDrawColor. Every method that changes
 * activeFont puts the previous font back before it returns. DrawLevelEditorInfo, DrawHelpDialog
 * and DrawAreaMap open and close their own sprite batch, while the others draw into a batch the
 * caller has already begun. SetupGameMenuTabs and SetupPaperDoll must run before the tabs or doll
 * slots are used.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        // Key names of the keyboard bindings for accept (Enter) and cancel (Escape), added to prompts.
        public string ButtonPromptAccept = "(Enter)", ButtonPromptCancel = "(Esc)";

        /// <summary>
        /// Spawns the "quad_beam" archetype and casts it, so that archetype must produce a
        /// dmVertex_QuadBeam or the cast throws. The beam is returned so the caller can change its
        /// update type afterwards.
        /// </summary>
        public dmVertex_QuadBeam CreateVFXBeam(Vector2 vWorldOrigin, Vector2 vWorldDestination, float fLifetime, int iWidthPX, Color color, bool bSuspendGame)
        {
            // Initialize runs before any field is set, so the values assigned below are not
            // overwritten by it.
            dmVertex_QuadBeam beam = (dmVertex_QuadBeam)theGame.SpawnActorFromArchetype("quad_beam");
            beam.Initialize();
            beam.worldOrigin = vWorldOrigin;
            beam.worldDestination = vWorldDestination;
            beam.iWidthAtOrigin = iWidthPX;
            beam.iWidthAtDestination = iWidthPX;
            beam.maxLifespan = fLifetime;
            beam.texture = texQuadBeam;
            beam.beamColor = color;
            beam.SetColor(color);
            // bSuspendGame is passed straight through as the beam's bSuspendWhileNotFading flag.
            beam.bSuspendWhileNotFading = bSuspendGame;
            // A steady beam of the given width until the caller asks for pulsing or shrinking.
            beam.SetSpecialUpdateType(iWidthPX, iWidthPX, QuadBeamUpdateType.noner, 1f);
            return beam;
        }

        /// <summary>
        /// Names are taken by enum position, so the order of strTabNames must follow
        /// GameMenuTabInfo, and there must be at least GMTI_MAX names or the loop indexes past the
        /// end.
        /// </summary>
        public void SetupGameMenuTabs()
        {
            string[] strTabNames = { "Character", "Equipment", "Masteries", "Use Item", "Quests", "Help" };
            gmtArray = new GameMenuTab[(int)GameMenuTabInfo.GMTI_MAX];
            for (int i = 0; i < gmtArray.Length; i++)
            {
                // Fields are written directly on the array elements, which already exist once the
                // array is created.
                gmtArray[i].gmt = (GameMenuTabInfo)i;
                gmtArray[i].strDisplayText = strTabNames[i];
            }
        }

        // One tab per game menu page in a row just above the menu panel; the selected one is lit.
        public void DrawGameMenuTopBar()
        {
            // Integer division spreads the menu width evenly over the tabs, so a 900 px menu with
            // 6 tabs gives 150 px per tab. Any remainder is left as a gap on the right.
            int iTabWidth = (GAME_MENU_RIGHT - GAME_MENU_LEFT) / gmtArray.Length;
            EvlatroSpriteFont oldFont = activeFont;
            SetActiveFont(fontNyala24);
            for (int i = 0; i < gmtArray.Length; i++)
            {
                int xTab = GAME_MENU_LEFT + i * iTabWidth;
                // Each tab box is 44 px tall and ends exactly at GAME_MENU_TOP, and its label sits
                // 8 px below the box's top edge.
                DrawBorderedBox(xTab, GAME_MENU_TOP - 44, iTabWidth, 44);
                DrawStringCentered(gmtArray[i].strDisplayText, new Vector2(xTab + iTabWidth / 2, GAME_MENU_TOP - 36),
                    gmtArray[i].gmt == selectedTab ? EvlatroColor.Yellow : Color.Gray);
            }
            SetActiveFont(oldFont);
        }

        // Lays the 13 equipment slots around the paper doll figure (232x347): the figure's right side
        // (main hand, ranged, right ring) is the left column, from which moving left gives focus to
        // the inventory. The extra NUM_ESLOTS entry is the "no slot" value and takes nothing.
        public void SetupPaperDoll()
        {
            // Each pair is a {column, row} cell for the ESlot of the same index. The cells are all
            // different, which the neighbour search below relies on.
            int[,] slotCells = { { 1, 0 }, { 2, 0 }, { 1, 1 }, { 1, 2 }, { 2, 1 }, { 1, 4 }, { 1, 5 }, { 0, 2 }, { 2, 2 }, { 0, 1 }, { 2, 3 }, { 0, 3 }, { 2, 4 } };
            Type[][] slotTypes = {
                new Type[] { typeof(dmHelm) }, new Type[] { typeof(dmTrinket) }, new Type[] { typeof(dmShoulders) }, new Type[] { typeof(dmArmor) },
                new Type[] { typeof(dmGlove) }, new Type[] { typeof(dmPants) }, new Type[] { typeof(dmBoots) },
                new Type[] { typeof(dmWeapon), typeof(dmPolearm) }, new Type[] { typeof(dmWeapon), typeof(dmShield) },
                new Type[] { typeof(dmRangedWeapon), typeof(dmWizardStaff) }, new Type[] { typeof(dmTrinket) },
                new Type[] { typeof(dmRing) }, new Type[] { typeof(dmRing) } };
            // Entries from ES_MAX_POSITIONS up to the end of dollPositions get only their name and
            // no cell or item types.
            int iSlots = (int)ESlot.ES_MAX_POSITIONS;
            for (int i = 0; i < dollPositions.Length; i++)
            {
                dollPositions[i] = new PaperDollPosition();
                dollPositions[i].positionName = (ESlot)i;
                if (i >= iSlots)
                    continue;
                // Cells are 88 px wide and 58 px tall, so cell {2, 3} lands at offset (176, 174).
                dollPositions[i].vOffset = new Vector2(slotCells[i, 0] * 88, slotCells[i, 1] * 58);
                dollPositions[i].vDrawSize = new Vector2(56, 56);
                dollPositions[i].itemType.AddRange(slotTypes[i]);
                // Only slots in column 0 pass focus to the inventory when the player moves left.
                dollPositions[i].bOnLeftGiveFocusToInventory = slotCells[i, 0] == 0;
            }

            // Each direction moves to the nearest slot within about 40 degrees of it.
            Vector2[] dirs = { new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(-1, 1), new Vector2(-1, 0) };
            for (int i = 0; i < iSlots; i++)
            {
                // One result per direction, in the same order as dirs. A direction with no slot in
                // its cone stays null, so moving that way has no target.
                PaperDollPosition[] found = new PaperDollPosition[dirs.Length];
                for (int k = 0; k < dirs.Length; k++)
                {
                    float fBest = float.MaxValue;
                    for (int j = 0; j < iSlots; j++)
                    {
                        Vector2 vDelta = dollPositions[j].vOffset - dollPositions[i].vOffset;
                        float fLength = vDelta.Length();
                        // j != i is tested first, so the zero-length vector from a slot to itself
                        // is never divided. The 0.75 cosine limit excludes pure diagonals: from
                        // (88,0), the slot at (176,0) scores 1.0 for right but only 0.707 for
                        // up-right. On equal distances the strict < keeps the lower slot index.
                        if (j != i && fLength < fBest && Vector2.Dot(vDelta / fLength, Vector2.Normalize(dirs[k])) > 0.75f)
                        {
                            fBest = fLength;
                            found[k] = dollPositions[j];
                        }
                    }
                }
                // PaperDollPosition holds fields of its own type, so it is a reference type and p
                // writes into the shared array entry.
                PaperDollPosition p = dollPositions[i];
                p.moveUpLeft = found[0]; p.moveUp = found[1]; p.moveUpRight = found[2]; p.moveRight = found[3];
                p.moveDownRight = found[4]; p.moveDown = found[5]; p.moveDownLeft = found[6]; p.moveLeft = found[7];
            }
        }

        public void SetDollPosition(int iSlot)
        {
            // No bounds check is done, so iSlot must be a valid index into the array filled by
            // SetupPaperDoll.
            currentDollPosition = dollPositions[iSlot];
        }

        // Lists theGame.listBoxList by name (scrolled to keep the selection in the menu panel) and
        // word-wraps the selected object's description at the info location.
        public void DrawObjectListBox(int xLoc, int yLoc, int iLineHeight, int xInfoLoc, int yInfoLoc, int xWrapPoint)
        {
            List<dmObject> list = theGame.listBoxList;
            if (list.Count == 0)
                return;
            // An out-of-range selection is reset to the first item and written back to theGame, so
            // the caller's index is changed too.
            if (theGame.iListBoxIndex < 0 || theGame.iListBoxIndex >= list.Count)
                theGame.iListBoxIndex = 0;

            // The number of rows that fit between yLoc and the menu bottom, never less than one.
            int iMaxLines = Math.Max(1, (GAME_MENU_BOTTOM - yLoc) / iLineHeight);
            // The list scrolls only once the selection passes the last visible row, and then keeps
            // the selection on that row. With 10 rows and index 14, rows 5 to 14 are drawn; with
            // index 3, rows 0 to 9.
            int iFirst = Math.Max(0, theGame.iListBoxIndex - iMaxLines + 1);
            string strName = "", strDescription = "";
            for (int i = iFirst; i < list.Count && i < iFirst + iMaxLines; i++)
            {
                // strName and strDescription are reused across rows, and each call fills them for
                // the current object.
                list[i].GetNameAndDescription(ref strName, ref strDescription);
                dmMastery mastery = list[i] as dmMastery;
                if (mastery != null)
                    strName += " (" + mastery.iPointsSpentByPlayer + "/" + mastery.iMaxPerks + ")";
                Vector2 vLine = new Vector2(xLoc, yLoc + (i - iFirst) * iLineHeight);
                if (i != theGame.iListBoxIndex)
                {
                    DrawString(strName, vLine, Color.White);
                    continue;
                }
                DrawSelectSword(vLine);
                DrawString(strName, vLine, EvlatroColor.Yellow);
                currentLineDrawColor = Color.White;
                // Only the selected row reaches this line, so exactly one description is drawn per
                // call.
                DrawWordWrappedString(strDescription, new Vector2(xInfoLoc, yInfoLoc), xWrapPoint);
            }
        }

        // The hero's four stats in one line, framed by the stat frills, across the backpack bar.
        void ook_ui_DrawCoreStatsOnBackpackBar(Vector2 vBarStart)
        {
            dmHero hero = theGame.dungeonMans;
            string strStats = "";
            for (int i = 0; i < (int)CharacterStat.MAX_STATS; i++)
            {
                CharacterStat cstat = (CharacterStat)i;
                int iValue = hero.currentStats[i];
                int iBase = hero.GetBaseStat(cstat);
                // Same colours as DrawStat: red below the base value, cyan above it.
                string strColor = iValue < iBase ? "^1" : (iValue > iBase ? "^5" : "^7");
                // Stat names are cut to their first three letters, so every stat name must have at
                // least three characters. A stat above its base might read "Str ^512^7".
                strStats += (i > 0 ? "  " : "") + dmUtilities.GetStatName(cstat).Substring(0, 3) + " " + strColor + iValue + "^7";
            }
            // The text is centred horizontally on the backpack sprite and placed at the bar's
            // height.
            Vector2 vCenter = new Vector2(vitalsBackpack.topLeft.X + vitalsBackpack.spriteBagBack.Width / 2, vBarStart.Y);
            ook_ui_DrawFancyBarAroundString(vBarStart, vCenter, strStats, Color.White, -1);
        }

        // Draws the alpha-blended part of the visible tiles into the open BackToFront batch: the path
        // overlays (TT_PATH1/2 kept in pathTerrain), which sort just over the floors drawn later.
        public void DrawTileAlphaInformationToScreen(wgWorldData theWorld)
        {
            // Only Ook mode has path overlays, so nothing is drawn in any other mode.
            if (!theGame.bOokMode)
                return;
            int xStart = (int)fXScreenPosThisFrame;
            int yStart = (int)fYScreenPosThisFrame;
            int iWidth = (int)(fWindowXSize / fTileSizeThisFrame) + 1;
            int iHeight = (int)(fWindowYSize / fTileSizeThisFrame) + 1;
            // The negative pixel offset of the partly scrolled first column. With a screen
            // position of 10.25 and 32 px tiles, xStart is 10 and the first column starts at -8.
            float xPixel = 0 - fTileSizeThisFrame * (fXScreenPosThisFrame - xStart);
            float yTopPixel = 0 - fTileSizeThisFrame * (fYScreenPosThisFrame - yStart);
            // The +1 in iWidth and the <= bound together add columns past the window edge, so
            // partly visible tiles at both sides are covered.
            for (int x = xStart; x <= xStart + iWidth; x++, xPixel += fTileSizeThisFrame)
            {
                for (int y = yStart; y <= yStart + iHeight; y++)
                {
                    WorldTile tile = theWorld.GetTile(x, y);
                    // TT_PLAINS in pathTerrain means the tile has no path. The tile is passed on
                    // as a flat index, x plus y times the world width.
                    if (tile != null && tile.pathTerrain != TerrainType.TT_PLAINS)
                        DrawOokPathTileOverFloor(x + y * theWorld.WorldSizeX, (int)xPixel, (int)(yTopPixel + (y - yStart) * fTileSizeThisFrame));
                }
            }
        }

        public void DrawLevelEditorInfo()
        {
            // Opens and closes its own batch, so it must not be called while another Begin is
            // active.
            spriteBatch.Begin();
            EvlatroSpriteFont oldFont = activeFont;
            SetActiveFont(fontNyala18);
            bool bTiles = theGame.editmode_brushMode == LevelEditBrushType.tiles;
            Vector2 vLine = new Vector2(16, fWindowYSize - 96);
            // ^3 tints the active brush name and ^7 switches back.
            DrawString("Level editor: " + (bTiles ? "^3tiles^7" : "^3objects^7") + "   1: tiles  2: objects", vLine, Color.White);
            vLine.Y += 20;
            if (bTiles)
            {
                string strPrimary = "", strSecondary = "";
                theGame.EditMode_GetTerrainStrings(ref strPrimary, ref strSecondary);
                DrawString(strPrimary + "   " + strSecondary + "   A/D: change L   Shift+click: pick up terrain", vLine, Color.White);
            }
            else
            {
                DrawString("Left click: place object   Right click: remove editor objects", vLine, Color.White);
            }

            // The tile under the mouse, and in objects mode the object a click would place there.
            LocValue mouseTile = GetLocValueFromScreenCoordinates(theGame.theInput.vMousePosition);
            // Converts the tile under the mouse back to screen pixels with this frame's scroll and
            // tile size, the same mapping the world drawing uses.
            Rectangle tileRect = new Rectangle((int)((mouseTile.X - fXScreenPosThisFrame) * fTileSizeThisFrame),
                (int)((mouseTile.Y - fYScreenPosThisFrame) * fTileSizeThisFrame), (int)fTileSizeThisFrame, (int)fTileSizeThisFrame);
            // The brush preview is drawn at alpha 160 only in objects mode with an actor chosen.
            // Tiles mode gets only the yellow outline.
            if (!bTiles && theGame.editmode_currentLevelEditorActor != null)
                DrawSpriteToScreenCoordinates(theGame.EditMode_GetBrushObjectSprite(), tileRect.X, tileRect.Y, tileRect.Width, tileRect.Height, false, new Color(255, 255, 255, 160));
            DrawRectangle(tileRect, EvlatroColor.Yellow, 2);
            SetActiveFont(oldFont);
            spriteBatch.End();
        }

        // The README text (Content/README.txt), one page of it from theGame.iReadMeLine, in the game menu.
        public void DrawHelpDialog()
        {
            spriteBatch.Begin();
            // Also sets selectedTab, so the top bar lights Help, and the selection stays on Help
            // after the call returns.
            selectedTab = GameMenuTabInfo.GMTI_Help;
            DrawGameMenuTopBar();
            DrawBorderedBox(GAME_MENU_LEFT, GAME_MENU_TOP, GAME_MENU_RIGHT - GAME_MENU_LEFT, GAME_MENU_BOTTOM - GAME_MENU_TOP);
            EvlatroSpriteFont oldFont = activeFont;
            SetActiveFont(fontNyala18);
            currentLineDrawColor = Color.White;
            if (!string.IsNullOrEmpty(theGame.readMeFile))
            {
                // The flag is set on every call and is not cleared here.
                bUseSectionOfWordWrappedString = true;
                DrawWordWrappedString(theGame.readMeFile, new Vector2(GAME_MENU_LEFT + 32, GAME_MENU_TOP + 24), GAME_MENU_RIGHT - 32);
            }
            SetActiveFont(oldFont);
            spriteBatch.End();
        }

        // The explored tiles around the map anchor, one small icon per tile; HandleMapInput keeps the
        // anchor 28 columns and 20 rows from the level's top-left, the half-size of this view.
        public void DrawAreaMap(wgWorldData area, bool bOverworld)
        {
            // The view is 57 by 41 cells of 16 px, the anchor tile plus 28 columns and 20 rows on
            // each side.
            const int iCell = 16, iHalfX = 28, iHalfY = 20;
            spriteBatch.Begin();
            // Dims the whole screen with the debug texture at alpha 192 before drawing the map.
            spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 192));
            dmSprite mapIcons = GetSpriteByName(bOverworld ? "map_overworld_icons" : "map_dungeon_icons");
            LocValue anchor = theGame.dungeonMans.drawAreaMapAnchor;
            int xLeft = (int)fWindowXSize / 2 - iHalfX * iCell;
            // Centres the grid vertically with 40 px kept for the title. For a 720 px window this
            // gives (720 - 656 + 40) / 2 = 52, so the title at yTop - 44 lands at y = 8.
            int yTop = ((int)fWindowYSize - (2 * iHalfY + 1) * iCell + 40) / 2;
            for (int x = -iHalfX; x <= iHalfX; x++)
            {
                for (int y = -iHalfY; y <= iHalfY; y++)
                {
                    WorldTile tile = area.GetTile(anchor.X + x, anchor.Y + y);
                    // Tiles outside the level or not yet explored are left blank.
                    if (tile == null || !tile.bExplored)
                        continue;
                    dmSprite icon = mapIcons;
                    // The tile's offset, times the icon width, selects one icon from the
                    // horizontal strip of map icons.
                    icon.xLoc += icon.Width * (bOverworld ? GetSpriteOffsetForOverworldMapTile(tile) : GetSpriteOffsetForNonOverworldMapTile(tile, area));
                    DrawSpriteToScreenCoordinates(icon, xLeft + (x + iHalfX) * iCell, yTop + (y + iHalfY) * iCell, iCell, iCell);
                }
            }

            LocValue heroLoc = theGame.dungeonMans.Location;
            // The hero is drawn only when inside the view.
            if (Math.Abs(heroLoc.X - anchor.X) <= iHalfX && Math.Abs(heroLoc.Y - anchor.Y) <= iHalfY)
            {
                // Drawn at twice cell size, centred on the tile horizontally and with its bottom
                // on the tile's bottom edge.
                DrawSpriteToScreenCoordinates(theGame.dungeonMans.sprite, xLeft + (heroLoc.X - anchor.X + iHalfX) * iCell - iCell / 2,
                    yTop + (heroLoc.Y - anchor.Y + iHalfY) * iCell - iCell, iCell * 2, iCell * 2);
            }
            EvlatroSpriteFont oldFont = activeFont;
            if (bOverworld)
            {
                // Known and rumoured places in view are named where they lie, the nearest last so it stays on top.
                SetActiveFont(fontNyala18);
                List<GazetteerLocationEntry> known = dmGazetteer.GetKnownLocationsOnOverworldMap(anchor.X - iHalfX, anchor.Y - iHalfY, 2 * iHalfX + 1, 2 * iHalfY + 1, heroLoc);
                for (int i = known.Count - 1; i >= 0; i--)
                {
                    // Each name is centred over its tile, 18 px above the tile's top edge.
                    // Rumoured places are drawn in grey.
                    Vector2 vAt = new Vector2(xLeft + (known[i].location.X - anchor.X + iHalfX) * iCell + iCell / 2, yTop + (known[i].location.Y - anchor.Y + iHalfY) * iCell - 18);
                    DrawStringCentered(known[i].strLocationName, vAt, known[i].status == LocationStatus.rumored ? Color.Gray : Color.White);
                }
            }
            SetActiveFont(fontNyala30);
            // The level name is drawn at 30 pt above the grid.
            DrawStringCentered(area.levelName, new Vector2(fWindowXSize / 2, yTop - 44), Color.White);
            SetActiveFont(oldFont);
            spriteBatch.End();
        }
    }
}
