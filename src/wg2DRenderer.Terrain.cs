/*
 * Converts between map tile coordinates and screen pixels using the per-frame camera fields
 * fXScreenPosThisFrame, fYScreenPosThisFrame and fTileSizeThisFrame, and issues SpriteBatch draws
 * for sprites, effects, fill bars, terrain and debug overlays. Most drawing methods overwrite the
 * shared screenPosRect and textureRect fields on each call and draw without calling Begin, so XNA
 * requires them to run inside an active SpriteBatch Begin/End pair. DrawBigFillBar and
 * DebugDrawRoomIDsToScreen open and close their own batch instead. Terrain is drawn one row at a
 * time: DrawWorldTerrainPass walks the visible columns of a row and calls
 * DrawIndividualTerrainTile (or the Ook hanging-edge drawer) for each cell, then overlays any
 * danger tiles. DrawIndividualTerrainTile combines a tile with its right, lower-right and lower
 * neighbours into visibility and exploration masks and draws each terrain layer as four 32-pixel
 * quadrants.
 */
using System;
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
        /// <summary>
        /// Draws a sprite at a map location, offset by the current camera position
        /// xLocation and yLocation are the map or world values (i.e. tile)
        /// xPixelOffset and yPixelOffset are used to handle across-the-boundary rendering
        /// iXVariance is which of several horizontally adjacent frames we should draw
        /// bReversed makes the sprite get drawn backwards
        /// </summary>
        private void DrawTile(int iTexture, dmSprite sprite, int xLocation, int yLocation, int xPixelOffset, int yPixelOffset, int iXVariance, bool bReversed, Color tintColor, float depthLayer, bool bUseEdgeShader, float rotationRads)
        {
            //convert the xLocation and yLocation (i.e. map/world values) into screen coordinates
            int xScreenPos = (int)((xLocation - this.fXScreenPosThisFrame) * this.fTileSizeThisFrame) + xPixelOffset;
            // Map to screen conversion: subtract the camera's tile position, scale by the tile
            // size, truncate, then add the pixel offset; e.g. with camera x 7.5 and tile size 64,
            // tile 10 lands at (10 - 7.5) * 64 = 160 pixels plus xPixelOffset.
            int yScreenPos = (int)((yLocation - this.fYScreenPosThisFrame) * this.fTileSizeThisFrame) + yPixelOffset;

            //the texture rect we want to draw is centered on its yScreenPos, but we want the sprite itself to
            //rest on the yScreenPos line -- provide a modifier so the texture's base is always on the yScreenPos line

            screenPosRect.X = xScreenPos + 32 - sprite.ScreenWidth / 2;
            // The sprite is centred horizontally in a 64-pixel cell and its bottom edge is placed
            // on the cell's bottom; e.g. a 48x96 sprite at cell (160, 320) gets X = 160 + 32 - 24
            // = 168 and Y = 320 + 64 - 96 = 288, so tall sprites extend upward into the cell
            // above.
            screenPosRect.Y = yScreenPos + 64 - sprite.ScreenHeight;
            screenPosRect.Width = sprite.ScreenWidth;
            screenPosRect.Height = sprite.ScreenHeight;

            // The source rectangle starts at the sprite's atlas position and is then shifted by
            // the variance frame and animation offsets.
            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;

            // Each variance step moves one full sprite width to the right in the atlas; e.g. Width
            // 32 and iXVariance 2 shift the source X by 64.
            textureRect.X += iXVariance * sprite.Width;
            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            // Animation offsets are added after the variance shift, so both apply together.
            textureRect.X += sprite.xAnimLoc;
            textureRect.Y += sprite.yAnimLoc;

            // Mirroring is done by sampling the source right to left instead of using
            // SpriteEffects; e.g. X 100 with width 32 becomes X 132 with width -32.
            if (bReversed)
            {
                textureRect.X += textureRect.Width;
                textureRect.Width *= -1;
            }

            // A non-negative texture ID stored on the sprite takes priority over the iTexture
            // argument.
            int iTextureToUse = sprite.iTextureID > -1 ? sprite.iTextureID : iTexture;

            Color drawColor;

            // While a menu is active every tile is drawn with one fixed warm tint, and tintColor
            // is ignored.
            if ( bMenuActive )
                drawColor = new Color(224,168,148,255);
            else
                drawColor = tintColor;

            // SpriteBatch rotates around the origin and places that origin at the destination
            // position, so when rotating the origin moves to the middle and the rectangle is
            // shifted by half its size to keep the sprite where it was. With zero rotation the
            // origin stays at the top-left corner and nothing shifts.
            Vector2 rotCenter = Vector2.Zero;
            if (rotationRads != 0)
            {
                rotCenter = new Vector2(screenPosRect.Width / 2, screenPosRect.Height / 2);
                // Negated to match the negative source width used for mirroring.
                if (bReversed)
                    rotCenter.X *= -1;
                screenPosRect.X += screenPosRect.Width / 2;
                screenPosRect.Y += screenPosRect.Height / 2;
            }

            // Submerged sprites lose their bottom 32 rows, and the rows just above that cut are
            // drawn as a fade: e.g. a 96-pixel sprite draws its top 64 rows normally, then 8
            // single-pixel rows with shrinking colour.
            if (bDrawWithSubmergeGradient)
            {
                // Half of this value, 32 pixels, is cut from both the destination and the source
                // height.
                int height = 64;
                screenPosRect.Height -= height / 2;
                textureRect.Height -= height/2;
                spriteBatch.Draw(this.m_ListOfTextures[iTextureToUse].Texture, screenPosRect, textureRect, drawColor,
                rotationRads, rotCenter, SpriteEffects.None, depthLayer); 
                // Both rectangles move to the first row below the part already drawn, and each
                // becomes one pixel tall for the fade rows.
                textureRect.Y += textureRect.Height;
                screenPosRect.Y += screenPosRect.Height;
                textureRect.Height = 1;
                screenPosRect.Height = 1;
                Color baseColor = drawColor;
                // Runs eight times with f = 0.875, 0.75, ... 0.125, 0, so the last fade row is
                // drawn with all channels at zero.
                for (float f = 0.875f; f >= 0; f -= 0.125f)
                {
                    // Restarting from the unscaled colour each pass keeps the factors from
                    // compounding; row three uses exactly 0.625 of the base colour.
                    drawColor = baseColor;
                    // All four channels including alpha are scaled by f, so each row is both
                    // darker and more transparent than the one above.
                    drawColor.R = (byte)((float)drawColor.R * f);
                    drawColor.G = (byte)((float)drawColor.G * f);
                    drawColor.B = (byte)((float)drawColor.B * f);
                    drawColor.A = (byte)((float)drawColor.A * f);
                    spriteBatch.Draw(this.m_ListOfTextures[iTextureToUse].Texture, screenPosRect, textureRect, drawColor,rotationRads, rotCenter, SpriteEffects.None, depthLayer);
                    // Source and destination step down one row together so each fade row samples
                    // the matching texture row.
                    textureRect.Y += 1;
                    screenPosRect.Y += 1;
                }
            }
            else if (bUseEdgeShader)
            {
                // The edge shader parameters are set on every call: a solid red edge colour and
                // the window size, then pass 0 is applied before the draw.
                edgeShader.Parameters["edgeColor"].SetValue(new Vector4(1f, 0, 0f, 1f));
                edgeShader.Parameters["width"].SetValue(fWindowXSize);
                edgeShader.Parameters["height"].SetValue(fWindowYSize);
                edgeShader.CurrentTechnique.Passes[0].Apply();
                spriteBatch.Draw(this.m_ListOfTextures[iTextureToUse].Texture, screenPosRect, textureRect, drawColor,
                rotationRads, rotCenter, SpriteEffects.None, depthLayer);
            }
            else 
                spriteBatch.Draw(this.m_ListOfTextures[iTextureToUse].Texture, screenPosRect, textureRect, drawColor,
                    rotationRads, rotCenter, SpriteEffects.None, depthLayer);

            // The debug border uses the 64x64 blue box texture and reuses screenPosRect as it
            // stands after the branches above, so it follows the rotation shift and any submerge
            // changes.
            if (bShowDebugSpriteBorder)
            {
                textureRect = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                spriteBatch.Draw(this.m_blueDebugBox.Texture, screenPosRect, textureRect, drawColor,
                    rotationRads, rotCenter, SpriteEffects.None, depthLayer);
            }
        }

        /// <summary>
        /// Truncates the float coordinates and uses the integer overload.
        /// </summary>
        public LocValue GetLocValueFromScreenCoordinates(Vector2 vScreenCoordinates)
        {
            return GetLocValueFromScreenCoordinates((int)vScreenCoordinates.X, (int)vScreenCoordinates.Y);
        }

        public LocValue GetLocValueFromScreenCoordinates(int xPixel, int yPixel)
        {
            // Inverse of the DrawTile conversion: pixels divided by tile size, plus the camera's
            // tile position, truncated toward zero; e.g. camera 7.5, tile size 64 and pixel 160
            // give 7.5 + 2.5 = tile 10.
            LocValue toReturn = new LocValue(
                (int)(this.fXScreenPosThisFrame + xPixel / this.fTileSizeThisFrame),
                (int)(this.fYScreenPosThisFrame + yPixel / this.fTileSizeThisFrame));
            return toReturn;
        }

        public void DrawSpriteToGameCoordinates(dmSprite sprite, int xLocation, int yLocation, int width, int height, bool bReversed, Color drawColor, int xOffset, int yOffset)
        {
            // Same map to screen conversion as DrawTile, but the result is used as the sprite's
            // top-left corner with no cell-bottom alignment.
            int xScreenPos = (int)((xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame) + xOffset;
            int yScreenPos = (int)((yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame) + yOffset;

            // now make your call to the screen coordinate drawing function

            DrawSpriteToScreenCoordinates(sprite, xScreenPos, yScreenPos, width, height, bReversed, drawColor);
        }

        /// <summary>
        /// Float overload for positions between tiles; e.g. xLocation 10.25 with camera 10 and tile
        /// size 64 gives 16 pixels. Calls with integer locations resolve to the int overload above.
        /// </summary>
        public void DrawSpriteToGameCoordinates(dmSprite sprite, float xLocation, float yLocation, int width, int height, bool bReversed, Color drawColor, int xOffset = 0, int yOffset = 0)
        {
            int xScreenPos = (int)((xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame) + xOffset;
            int yScreenPos = (int)((yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame) + yOffset;

            // now make your call to the screen coordinate drawing function

            DrawSpriteToScreenCoordinates(sprite, xScreenPos, yScreenPos, width, height, bReversed, drawColor);
        }

        /// <summary>
        /// Convenience overload that draws with a white tint.
        /// </summary>
        public void DrawSpriteToScreenCoordinates(dmSprite sprite, int iNewStartX, int iNewStartY, int iScaleWidth, int iScaleHeight, bool DoMirror = false)
        {
            DrawSpriteToScreenCoordinates(sprite, iNewStartX, iNewStartY, iScaleWidth, iScaleHeight, DoMirror, Color.White);
        }

        public void DrawSpriteToScreenCoordinates(dmSprite sprite, int xLoc, int yLoc, int width, int height, bool bReversed, Color drawColor)
        {
            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;
            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            textureRect.X += sprite.xAnimLoc;
            textureRect.Y += sprite.yAnimLoc;

            if (bReversed)
            {
                textureRect.X +=  sprite.Width; //if you're going to mirror, then offset to the other edge of the sprite
                textureRect.Width *= -1;        //and invert the width so it copies backwards
            }

            Vector2 origin = new Vector2(0,0);

            // When bUseForcedDrawSortValue is set, the forced value replaces the sprite's own
            // drawSort for both the overlay and the main draw; DrawWorldTerrainPass raises
            // fForcedDrawSortValue temporarily for danger tiles.
            float spriteDrawSort = (bUseForcedDrawSortValue) ?  (fForcedDrawSortValue) : (sprite.drawSort);

            // Any magic colour other than white or black adds a pulsing overlay plus a column
            // shimmer effect, drawn at drawSort + 0.1 so they sort separately from the main
            // sprite.
            if (sprite.magicEffectDrawColor != Color.White && sprite.magicEffectDrawColor != Color.Black)
            {
                float later = theGame.iEnvironmentTicks;
                // colorMod follows sin(ticks * 0.25 * 2π), which repeats every four environment
                // ticks; it drives the overlay alpha around a base of 128.
                float colorMod = (float)Math.Sin((later * .25f) * Math.PI * 2);
                screenPosRect.X = xLoc;
                screenPosRect.Y = yLoc;
                screenPosRect.Width = width;
                screenPosRect.Height = height;
                Color magicColorMod = sprite.magicEffectDrawColor;
                magicColorMod.A = (byte)(128 + (byte)((float)64 * colorMod));
                // First a whole-sprite overlay in the magic colour at the computed alpha.
                this.spriteBatch.Draw(this.m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, textureRect, magicColorMod, 0, origin, SpriteEffects.None, spriteDrawSort + .1f);
                int x = textureRect.X;
                Microsoft.Xna.Framework.Rectangle rect2 = textureRect;

                // The sprite is then split into 2-pixel-wide vertical strips, each drawn twice at
                // different upward offsets.
                int skyWidth = 2;
                for (int i = 0; i < width; i += skyWidth)
                {
                    // drawPhase = 4i², so the log term grows with the strip index; e.g. i = 5
                    // gives drawPhase 100, log10 = 2, subtract 200, and drawY = |seconds * 24 -
                    // 200|.
                    int drawPhase = i * i * 4;
                    int drawY = (int)(theGame.dTotalGameSeconds * 24) - (int)(Math.Log10((double)drawPhase) * 100.00);
                    drawY = Math.Abs(drawY);
                    // drawY % 16 lifts this copy of the strip 1 to 16 pixels above yLoc; the time
                    // term makes the offset move as seconds pass.
                    screenPosRect.Y = yLoc - 1 - (drawY % 0x10);
                    screenPosRect.Width = skyWidth;
                    // magicColorMod.A / 0xff is integer division, so this adds 1 only when alpha
                    // is exactly 255 and 0 otherwise.
                    screenPosRect.Height = height + (int)(magicColorMod.A / 0xff);
                    rect2.Width = skyWidth;
                    // The source column is proportional to the strip's position across the screen
                    // width; e.g. width 64 with a 32-pixel source puts strip i = 10 at source x +
                    // 5.
                    rect2.X = x + (int)(((float)i / (float)width) * textureRect.Width);
                    // X advances before the draw, so the first strip lands 2 pixels right of xLoc.
                    screenPosRect.X += skyWidth;
                    this.spriteBatch.Draw(m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, rect2, magicColorMod, 0, origin, SpriteEffects.None, spriteDrawSort + .1f);
                    // The second copy uses an 8-step phase shift and double the range, rising up
                    // to 31 pixels above yLoc.
                    screenPosRect.Y = yLoc - 1 - (2 * ((drawY + 8) % 0x10));
                    this.spriteBatch.Draw(this.m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, rect2, magicColorMod, 0, origin, SpriteEffects.None, spriteDrawSort + .1f);
                }
            }

            // The strip loop changed screenPosRect, so it is reset to the full destination before
            // the main draw.
            screenPosRect.X = xLoc;
            screenPosRect.Y = yLoc;
            screenPosRect.Width = width;
            screenPosRect.Height = height;

            // Here the submerged form only cuts 32 rows from the bottom; unlike DrawTile there are
            // no fade rows.
            if (bDrawWithSubmergeGradient)
            {
                int height2 = 32;
                screenPosRect.Height -= height2;
                textureRect.Height -= height2;
                this.spriteBatch.Draw(this.m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0, origin, SpriteEffects.None, spriteDrawSort);
            }
            else
                this.spriteBatch.Draw(this.m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0, origin, SpriteEffects.None, spriteDrawSort);

            // The debug box is drawn over the final destination with the same sort value as the
            // sprite.
            if (bShowDebugSpriteBorder)
            {
                textureRect = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                this.spriteBatch.Draw(this.m_blueDebugBox.Texture, screenPosRect, textureRect, drawColor, 0, origin, SpriteEffects.None, spriteDrawSort);
            }
        }

        /// <summary>
        /// Begins and ends its own batch, so it must be called while no other SpriteBatch Begin is
        /// active, because XNA rejects a nested Begin.
        /// </summary>
        public void DrawBigFillBar(Microsoft.Xna.Framework.Rectangle screenPositionRect, float fPercentFull)
        {
            spriteBatch.Begin();
             //make the grey box first - the source image is 512x64, and it gets stretched to the destination rectangle
            Texture2D textureToDrawFrom = GetTextureByName("textures/fillbar_gray").Texture;
            Microsoft.Xna.Framework.Rectangle textureRect = new Rectangle(0, 0, 512, 64);
            spriteBatch.Draw(textureToDrawFrom, screenPositionRect, textureRect, Color.White);

            //now figure out the colorful part
            int textureXsize = (int)(512f * fPercentFull);
            int screenXsize = (int)(screenPositionRect.Width * fPercentFull);
            Microsoft.Xna.Framework.Rectangle screenPos = new Rectangle(screenPositionRect.X, screenPositionRect.Y,  screenXsize, screenPositionRect.Height);
            textureRect = new Rectangle(0,  64, textureXsize, 64);
            spriteBatch.Draw(textureToDrawFrom, screenPos, textureRect, Color.White);
            spriteBatch.End();


        }

        /// <summary>
        /// Uses a fixed 64 pixels per tile rather than fTileSizeThisFrame, and the world location
        /// gives the top-left corner before the centring shift below.
        /// </summary>
        public void DrawEffectInWorld(dmSprite sprite, float xWorldLoc, float yWorldLoc, int width, int height, double rotation, Color drawColor, int iSpriteXVariance = 0, bool bReversed = false, bool bAllowDrawingInAnyDirection = false)
        {
            //convert the xLocation and yLocation (i.e. map/world values) into screen coordinates
            screenPosRect.X = (int)((xWorldLoc - this.fXScreenPosThisFrame) * 64);
            screenPosRect.Y = (int)((yWorldLoc - this.fYScreenPosThisFrame) * 64);
            screenPosRect.Width = width;
            screenPosRect.Height = height;

            // Rotation is about the middle of the destination size; the rectangle is shifted by
            // the same half size so the unrotated sprite keeps its top-left at the world position.
            Vector2 rotCenter = new Vector2(width / 2, height / 2);

            screenPosRect.X += (int)rotCenter.X;
            screenPosRect.Y += (int)rotCenter.Y;

            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;

            // Variance and animation offsets select the frame just as in DrawTile.
            textureRect.X += iSpriteXVariance * sprite.Width;
            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            textureRect.X += sprite.xAnimLoc;
            textureRect.Y += sprite.yAnimLoc;

            SpriteEffects spriteFlip = SpriteEffects.None;
            // A reversed sprite flips horizontally. Otherwise, unless any direction is allowed, a
            // rotation of 89 degrees or more either way flips vertically; e.g. a rotation of π
            // points left and the vertical flip keeps the sprite from appearing upside down.
            if (bReversed)
            {
                spriteFlip = SpriteEffects.FlipHorizontally;
            }
            else if (bAllowDrawingInAnyDirection == false && Math.Abs( rotation ) >= dmUtilities.Deg2Rad( 89 ))
            {
                spriteFlip = SpriteEffects.FlipVertically;
            }
            // Always sorts by the sprite's own drawSort and ignores the forced sort value.
            this.spriteBatch.Draw(this.m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, textureRect, drawColor, (float) rotation, rotCenter, spriteFlip, sprite.drawSort);

            if (bShowDebugSpriteBorder)
            {
                textureRect = new Microsoft.Xna.Framework.Rectangle(0, 0, 64, 64);
                this.spriteBatch.Draw(this.m_blueDebugBox.Texture, screenPosRect, textureRect, drawColor, (float)rotation, rotCenter, SpriteEffects.None, sprite.drawSort);
            }
        }

        /// <summary>
        /// Draws debug text per visible tile inside its own Begin/End pair, so it must not be
        /// called inside another batch.
        /// </summary>
        public void DebugDrawRoomIDsToScreen(wgWorldData theWorld, dmGame theGame)
        {
            spriteBatch.Begin();

            // determine what the actual pixel bounds are as they pertain to the display

            int xMin, yMin;
            int xMax, yMax;

            xMin = (int) fXScreenPosThisFrame;
            yMin = (int) fYScreenPosThisFrame;

            // Number of columns and rows that fit in the window plus one; e.g. a 1280-pixel window
            // with 64-pixel tiles gives 21, and the loops below cover xMin to xMin + 21 inclusive,
            // 22 columns.
            xMax = (int) ((float)fWindowXSize / fTileSizeThisFrame) + 1;
            yMax = (int) ((float)fWindowYSize / fTileSizeThisFrame) + 1;

            // The start pixel is the negative fraction of a tile the camera has scrolled past;
            // e.g. camera x 7.25 gives xMin 7 and a start of -16 pixels.
            float xScreenPos = 0 - fTileSizeThisFrame * (float)( fXScreenPosThisFrame - xMin );
            float yScreenPos = 0 - fTileSizeThisFrame * ( fYScreenPosThisFrame - yMin);

            float yBeforeStep = yScreenPos;

            for (int currX = xMin; currX <= xMin + xMax; currX++)
            {
                // Negative columns draw nothing but still advance the pixel position so later
                // columns stay aligned.
                if (currX < 0)
                    xScreenPos += fTileSizeThisFrame;
                else
                {
                    for (int currY = yMin; currY <= yMin + yMax; currY++)
                    {
                        // Only explored, non-border tiles get text; missing tiles are skipped but
                        // still take up a row step.
                        WorldTile current = theWorld.GetTile(currX, currY);
                        if (current != null && current.bExplored && !current.bBorderTile)
                        {
                            screenPosRect.X = (int)xScreenPos;
                            screenPosRect.Y = (int)yScreenPos;
                            screenPosRect.Width = screenPosRect.Height = (int)this.fTileSizeThisFrame;

                            Vector2 debugAscensionStringPos = new Vector2(screenPosRect.Left, screenPosRect.Top);
                            if (theGame.bDebugShowTileRoomID)
                                DrawString( current.iOwningRoom.ToString(),debugAscensionStringPos,Color.White);
                            if (theGame.bDebugShowTileRoomDepth)
                            {
                                // Depth text goes 16 pixels below the room ID; the wilderness text
                                // uses this same position when depth is shown, otherwise the room
                                // ID's position.
                                debugAscensionStringPos.Y += 16;
                                DrawString(current.iDepthFromCenter.ToString(), debugAscensionStringPos, Color.HotPink);
                            }
                            if (theGame.bDebugShowTileWilderness)
                            {
                                string debugString = current.iWildernessRank.ToString() + "^o(" + theWorld.DetermineThreatFromLocation(current.Location).ToString() + ")^7";
                                DrawString(debugString, debugAscensionStringPos, Color.White);
                            }
                        }
                        yScreenPos += fTileSizeThisFrame;
                    }
                    
                    // Each column restarts at the first row's pixel position.
                    yScreenPos = yBeforeStep;
                    xScreenPos += fTileSizeThisFrame;
                }
            }
           
            spriteBatch.End();
        }

        public int DrawTerrainTileToLocation(WorldTile currentTile, int xPixelPos, int yPixelPos, int size)
        {
            // Draws at the default back sort of 0.9 unless a forced sort value is active.
            return DrawTerrainTileToLocation(currentTile, xPixelPos, yPixelPos, size, false);
        }
        public int DrawTerrainTileToLocation(WorldTile currentTile, int xPixelPos, int yPixelPos, int size, bool bForceToFront)
        {
            // Returns -1 when the tile is not visible; otherwise a mask of explored neighbours,
            // which is non-zero only for an unexplored overworld tile shown as a shadow.
            int retVal = 0;
            if (currentTile == null) throw (new Exception("Null tile passed into DrawTerrain"));

            bool bVisible = (currentTile.bExplored || currentTile.bHasHeroLOS || currentTile.bIsLit);

            bool bDrawAsShadow = false;
            // Checks neighbour directions 0, 2, 4 and 6 and sets bits 1, 2, 4 and 8 in that order;
            // e.g. explored neighbours at 0 and 4 give 0b0101 = 5. One explored neighbour makes
            // the tile visible as a shadow.
            if (!bVisible && currentTile.bIsInOverworld)
            {
                int bitMask = 0x01;
                for (int i = 0; i < 7; i += 2)
                {
                    WorldTile current = theGame.theCurrentLevel.GetTileNeighbor(currentTile, i);
                    if (current != null)
                    {
                        if (current.bExplored)
                        {
                            bVisible = true;
                            bDrawAsShadow = true;
                            retVal |= bitMask;
                        }
                    }
                    bitMask <<= 1;
                }
            }

            if (bVisible)
            {
                // Overworld tiles are always drawn white, even when shown as shadows.
                if (currentTile.bIsInOverworld)
                    currentTile.tintColor = Color.White;
                else if (currentTile.tintColor != Color.Pink || currentTile.tintColor != Color.Blue)
                {
                    // Shadowed tiles are dark gray and visible but unexplored tiles are black;
                    // every other case is white.
                    if (bDrawAsShadow)
                        currentTile.tintColor = Color.DarkGray;
                    else if (!currentTile.bExplored)
                        currentTile.tintColor = Color.Black;
                    else if (currentTile.bIsLit && currentTile.bHasHeroLOS)
                        currentTile.tintColor = Color.White;
                    else
                        currentTile.tintColor = Color.White;
                }
                // Border tiles draw nothing but still return the mask.
                if (!currentTile.bBorderTile)
                {
                    screenPosRect.X = xPixelPos;
                    screenPosRect.Y = yPixelPos;
                    screenPosRect.Width = screenPosRect.Height = size;

                    // The source is always a 64x64 cell at the tile's texCoords, scaled to size.
                    textureRect.X = currentTile.texCoords.X;
                    textureRect.Y = currentTile.texCoords.Y;
                    textureRect.Width = textureRect.Height = 64;

                    Color drawColor = currentTile.tintColor;
                    // Any banner count overrides the lighting tint with the banner colour.
                    if(currentTile.iBannerCount != 0)
                        drawColor = currentTile.bannerTintColor;

                    Vector2 Origin = new Vector2(0, 0);
                    // A forced sort value wins; otherwise bForceToFront picks 0 (front) over 0.9.
                    float drawSort = (bUseForcedDrawSortValue) ? fForcedDrawSortValue : (bForceToFront ? 0.0f : 0.9f);

                    // Sets all 16 sampler slots to LinearClamp, ignoring slots that throw, then
                    // applies the change; this happens for every tile drawn.
                    for (int wrapper = 0; wrapper < 0x10; wrapper++)
                    {
                        try
                        {graphics.GraphicsDevice.SamplerStates[wrapper] = SamplerState.LinearClamp;}
                        catch{}
                    }
                    this.graphics.ApplyChanges();
                    // A negative texture ID skips the terrain draw, but the debug overlay below
                    // can still appear.
                    if(currentTile.iTextureID >= 0)
                        this.spriteBatch.Draw(this.m_ListOfTextures[currentTile.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0, Origin, SpriteEffects.None, drawSort);
                    // draw solid color for open (or closed but still in list, i.e. being examined) and closed, but not backtracked or part of path yet
                    if (currentTile.bInOpenList && currentTile.bClosed )
                        this.spriteBatch.Draw(this.m_DebugTexture.Texture, screenPosRect, textureRect, new Color(64, 64, 255, 128),
                            0, Origin, SpriteEffects.None, drawSort);
                }

                return retVal;
            }
            else
                return -1;
        }

        /// <summary>
        /// Returns the camera position fields; the drawing code here uses fXScreenPosThisFrame and
        /// fYScreenPosThisFrame instead.
        /// </summary>
        public Vector2 GetCameraPosition()
        {
            return new Vector2(fCameraXPosition, fCameraYPosition);
        }

        public void DrawIndividualTerrainTile(int iTileNum, wgWorldData theWorld, int xPixelPos, int yPixelPos)
        {
            // Tiles are indexed in row-major order, x + y * WorldSizeX, the same form
            // DrawWorldTerrainPass computes.
            worldRenderTile renderData = theWorld.renderTileData[iTileNum];
            WorldTile currentTile = theWorld.GetTile(iTileNum);
            bool bLightCutoff = theGame.dungeonMans.bIsInOverworld;
            if (currentTile == null)
                return;
            else if(theGame.bOokMode)
            {
                // In Ook mode a floor tile is tried first and the wall tile is drawn only if that
                // returns false; the layered terrain below still follows.
                if(currentTile.iTerrain != TerrainType.TT_NODRAW)
                {
                    bool bWallFloorTilePassed = this.DrawOokFloorTile(iTileNum, xPixelPos, yPixelPos);
                    if(!bWallFloorTilePassed)
                        this.DrawOokWallTile(iTileNum, xPixelPos, yPixelPos);
                }
            }
            if (renderData == null)
                return;
            float terrainBrightness = 0;
            int numTilesContributingToLighting = 0;
            // The four tiles are this one, the one to its right, the lower-right one and the one
            // below; each gives bit 0 to 3 of the masks and feeds one drawn quadrant.
            WorldTile cTile1 = theWorld.GetTile(iTileNum);
            WorldTile cTile2 = theWorld.GetTile(iTileNum + 1);
            WorldTile cTile3 = theWorld.GetTile((iTileNum + 1) + theWorld.WorldSizeX);
            WorldTile cTile4 = theWorld.GetTile((iTileNum + 0) + theWorld.WorldSizeX);

            bool bTileHasSidesFacingPlayer = false;

            int bitMaskForVisibility = 0;
            int bitMaskForExploration = 0;
            // Each non-null tile overwrites this, so it ends up holding the last present tile's
            // iSpecialSnowflakeTexture, cTile4's when it exists.
            int nonBlackDataExists = 0;
            if (cTile1 != null)
            {
                bitMaskForVisibility |= (cTile1.bHasHeroLOS) ? 1 << 0 : 0;
                bitMaskForExploration |= (cTile1.bExplored) ? 1 << 0 : 0;

                numTilesContributingToLighting++;
                terrainBrightness += cTile1.fBrightness;
                // Path terrain on any of the four tiles marks the cell as drawable outside the
                // overworld.
                if (cTile1.pathTerrain != TavernScenery.PathTerrainType.Nothing)
                    bTileHasSidesFacingPlayer = true;
                nonBlackDataExists = cTile1.iSpecialSnowflakeTexture;
            }
            if (cTile2 != null)
            {
                bitMaskForVisibility |= (cTile2.bHasHeroLOS) ? 1 << 1 : 0;
                bitMaskForExploration |= (cTile2.bExplored) ? 1 << 1 : 0;
                numTilesContributingToLighting++;
                terrainBrightness += cTile2.fBrightness;
                if (cTile2.pathTerrain != TavernScenery.PathTerrainType.Nothing)
                    bTileHasSidesFacingPlayer = true;
                nonBlackDataExists = cTile2.iSpecialSnowflakeTexture;
            }
            if (cTile3 != null)
            {
                bitMaskForVisibility |= (cTile3.bHasHeroLOS) ? 1 << 2 : 0;
                bitMaskForExploration |= (cTile3.bExplored) ? 1 << 2 : 0;
                numTilesContributingToLighting++;
                terrainBrightness += cTile3.fBrightness;
                if (cTile3.pathTerrain != TavernScenery.PathTerrainType.Nothing)
                    bTileHasSidesFacingPlayer = true;
                nonBlackDataExists = cTile3.iSpecialSnowflakeTexture;
            }
            if (cTile4 != null)
            {
                bitMaskForVisibility |= (cTile4.bHasHeroLOS) ? 1 << 3 : 0;
                bitMaskForExploration |= (cTile4.bExplored) ? 1 << 3 : 0;
                numTilesContributingToLighting++;
                terrainBrightness += cTile4.fBrightness;
                if (cTile4.pathTerrain != TavernScenery.PathTerrainType.Nothing)
                    bTileHasSidesFacingPlayer = true;
                nonBlackDataExists = cTile4.iSpecialSnowflakeTexture;
            }
            // Outside the overworld a cell is drawn only when one of its four tiles has path
            // terrain.
            if (!bLightCutoff && !bTileHasSidesFacingPlayer)
                return;
            if (numTilesContributingToLighting != 0)
            {
                terrainBrightness /= numTilesContributingToLighting;
            }
            terrainBrightness = 1;
            Color drawColor = Color.White;
            if(currentTile.iBannerCount > 0)
                drawColor = currentTile.bannerTintColor;
            // The overworld texture ID table is used unless the area has dungeon data, whose table
            // replaces it; layer i reads entry i.
            int[] texScoresToUse = overworldTerrainTextureIDs;
            dmDungeonData theDungeonData = theWorld.GetAreaDungeonData();
            if (theDungeonData != null)
                texScoresToUse = theDungeonData.terrainTextureIDs;
            // Checks up to 39 layers; outside the overworld only layers 11 and 12 are considered.
            for (int i = 0; i < 39; i++)
            {
                if(theGame.dungeonMans.bIsInOverworld)
                {
                    // In the last column or last row of the overworld, layer 1 is forced to score
                    // 15; the value is written into renderData and stays there. E.g. with
                    // WorldSizeX 100, tile 199 has 199 % 100 = 99, which is the last column.
                    if(iTileNum % theGame.theCurrentLevel.WorldSizeX ==theGame.theCurrentLevel.WorldSizeX - 1 ||iTileNum / theGame.theCurrentLevel.WorldSizeX ==theGame.theCurrentLevel.WorldSizeY - 1)
                    {
                        renderData.terrainScores[1] = (char)15;//overrides to just using the wall graphic at the bottom
                    }
                }
                else
                {
                    if(i != 11 && i != 12)
                        continue;
                }
                // A zero score means the layer is absent. A score s picks texture column (s - 1) *
                // 64, so score 15 starts at X 896.
                if (renderData.terrainScores[i] != 0)
                {
                    // Layers 0, 2, 5, 13 and 18 are never drawn by this method.
                    if (i != 5 &&
                        i != 0 &&
                        i != 18 &&
                        i != 13 &&
                        i != 2)
                    {
                        // Layers sort at 0.999 (back) by default; 27 and 3 use the forced value,
                        // 24 uses 0.989, 1 uses 0.979, and 25 is moved to 0, the front.
                        float drawSortVal = .999f;
                        if (i == 27 ||
                            i == 3)
                            drawSortVal = fForcedDrawSortValue;
                        else if (i == 24)
                            drawSortVal -= .01f;
                        else if (i == 1)
                            drawSortVal -= .02f;
                        if (i == 25)
                            drawSortVal = 0f;

                        // Quadrants start at the cell's centre, so the 64-pixel block covers the
                        // lower-right half of this cell and reaches into the cells to the right
                        // and below, matching the four tiles sampled above.
                        Rectangle screenPosRect = new Rectangle(xPixelPos + 32, yPixelPos + 32, 32, 32);
                        Rectangle texRect = new Rectangle((renderData.terrainScores[i] - 1) * 64, 0, 32, 32);
                        if(bLightCutoff)
                        {
                            if(i == 1 || i == 21)
                            {
                                // In the overworld, layers 1 and 21 pick a texture row from
                                // iSpecialSnowflakeTexture modulo 4; e.g. 6 selects row 2, Y 128.
                                texRect.Y = (nonBlackDataExists % 4) * 64;
                            }
                        }
                        // windingNumber takes 1, 2, 4 and 8, the same bits as the masks, so each
                        // quadrant is lit by its own tile.
                        for (int windingNumber = 1; windingNumber < 0x10; windingNumber *= 2)
                        {
                            bool bDrawBlackMask = false;
                            {
                                // A quadrant in line of sight, or explored but out of sight, is
                                // tinted by brightness (white in the overworld when only
                                // explored); an unexplored one is flagged for the black mask.
                                if ((bitMaskForVisibility & windingNumber) == 0)
                                {
                                    if ((bitMaskForExploration & windingNumber) != 0)
                                    {
                                        if(bLightCutoff)
                                            drawColor = Color.White;
                                        else
                                        {
                                            drawColor = drawColor * terrainBrightness;
                                        }
                                    }
                                    else
                                    {
                                        bDrawBlackMask = true;
                                    }
                                }
                                else
                                    drawColor = drawColor * terrainBrightness;
                            }
                            if (!bLightCutoff) // outside the overworld there are no masks
                                bDrawBlackMask = false;
                            if (!bDrawBlackMask || bLightCutoff)
                                DrawTerrainTextureToScrenCoordinates(texScoresToUse[i], screenPosRect, texRect, drawSortVal, drawColor);
                            // Quadrant order is top-left, top-right, bottom-right, bottom-left;
                            // source and destination move together so each quadrant samples the
                            // matching 32x32 corner of the texture cell.
                            if(windingNumber == 1)
                            {
                                screenPosRect.X += 32;
                                texRect.X += 32;
                            }
                            else if(windingNumber == 2)
                            {
                                screenPosRect.Y += 32;
                                texRect.Y += 32;
                            }
                            else if(windingNumber == 4)
                            {
                                screenPosRect.X -= 32;
                                texRect.X -= 32;
                            }
                        }
                    }
                }
            }
        }

        public void DrawWorldTerrainPass(wgWorldData theWorld, int iRowNumber, bool bDrawHangingWallEdges)
        {
            // Covers three columns left of the camera and the window width plus five; e.g. camera
            // 7.25, tile 64, 1280-pixel window gives columns 4 to 29 starting at -208 pixels.
            int xMin =  (int)fXScreenPosThisFrame - 3;
            int xMax = (int)((float)fWindowXSize / fTileSizeThisFrame) + 5;

            float xScreenPos = 0 - fTileSizeThisFrame * (float)( fXScreenPosThisFrame - xMin );
            // The row's pixel Y keeps the requested row number even when it is negative.
            float yScreenPos = 0 - fTileSizeThisFrame * (float)( fYScreenPosThisFrame - iRowNumber);

            // The tile index uses a row no lower than 0, so a negative iRowNumber reads row 0
            // tiles and draws them at the negative row's screen position.
            int currY = Math.Max(iRowNumber, 0);
            for (int currX = xMin; currX <= xMin + xMax; currX++)
            {
                int index = currX + (currY * theWorld.WorldSizeX);
                // Columns left of -1 only advance the pixel position.
                if (currX < -1)
                    xScreenPos += fTileSizeThisFrame;
                else
                {
                    // Column -1 reads index + 1, which is column 0 of the same row, so that tile
                    // is also drawn one cell to the left of the map edge.
                    if (currX == -1)
                        index++;

                    if (index >= 0 && index < theWorld.WorldSizeX * theWorld.WorldSizeY)
                    {
                        // The hanging-edge pass draws only in Ook mode; in every other case a
                        // normal terrain tile is drawn.
                        if (bDrawHangingWallEdges && theGame.bOokMode)
                            DrawOokHangingEdgeTile(index, (int)xScreenPos, (int)yScreenPos);
                        else
                            DrawIndividualTerrainTile(index, theWorld, (int)xScreenPos, (int)yScreenPos);
                        // Every danger tile is checked for each cell. A match is drawn at the
                        // forced sort value plus 0.1, capped at 1, and the old value is restored
                        // afterwards; the raised value takes effect only while
                        // bUseForcedDrawSortValue is set.
                        foreach(DangerTile tile in theGame.dangerTiles)
                        {
                            if(tile.tile.iTileID == index)
                            {
                                float drawSortVal = fForcedDrawSortValue;
                                fForcedDrawSortValue += .1f;
                                if(fForcedDrawSortValue > 1)
                                    fForcedDrawSortValue = 1;
                                DrawSpriteToScreenCoordinates(sprite_dangerTile, (int)xScreenPos, (int)yScreenPos, 64, 64, false);
                                fForcedDrawSortValue = drawSortVal;
                            }
                        }
                        // The pixel position advances only for indices inside the world array.
                        xScreenPos += fTileSizeThisFrame;
                    }
                }
            }
        }

        public void DrawNiceLightingForLos(wgWorldData theWorld)
        {
        }
    }
}
