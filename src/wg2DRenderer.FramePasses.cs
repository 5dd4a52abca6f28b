/*
 * Renders the per-frame passes of the 2D renderer: overworld ground and its parchment cutout,
 * dungeon terrain, the fog-of-war overlay with smooth-move blending, the rage and low-health
 * screen tints, and the mouse or gamepad cursor. Nearly every method ends the shared spriteBatch,
 * switches render target, and begins it again with new sort, blend or shader settings, so callers
 * must track whether a batch is open. Overworld passes draw into overworldGroundRT and
 * unexploredOverworldRT, and Draw puts the fog overlay into jankStretchTestRT, which
 * FinishDrawRenderToWindow stretches onto the back buffer. Fog brightness moves from level tiles
 * into color arrays through AdjustFOWColorArray and is uploaded to fowSmallTexture in Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// Builds unexploredOverworldRT in three passes: tile parchment into fowCutoutRT, copy it
        /// opaquely, then redraw a 64-pixel square at each carve vector through fowScribbleShader.
        /// It expects an open batch on entry and leaves one open on jankStretchTestRT with
        /// BackToFront alpha blending, which the caller draws into next.
        /// </summary>
        void DrawOverworldUnexploredAreaRT(wgWorldData theWorld, List<Vector3> carveVectors)
        {
            // carved over indicates a WorldTile has carved space
            // carveVectors map that list of WorldTiles to screenspace
            // the screenspace value will indicate which carving sprite to use

            //carver 1.0 -- use the PARCHMENT sprite
            spriteBatch.End();
            graphics.GraphicsDevice.SetRenderTarget( fowCutoutRT );
            spriteBatch.Begin( SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null );

            dmSprite dSprite = GetSpriteByName("map_parchment");
            // The camera position, scaled by 64, wraps by the sprite size so the parchment scrolls
            // seamlessly; for example camera X 3.5 with a 256-wide sprite gives 224, so the first
            // column starts at x = -224.
            int iStartX = (int)(fCameraXPosition * 64) % dSprite.Width;
            int iStartY = (int)(fCameraYPosition * 64) % dSprite.Height;

            dSprite.drawSort = 1f;

            // Starting at the negative offset covers the left and top edges; columns and rows
            // repeat until they pass the window size.
            for (int iX = -iStartX; iX < fWindowXSize; iX += dSprite.Width)
            {
                for (int iY = -iStartY; iY < fWindowYSize; iY += dSprite.Height)
                {
                    DrawSpriteToScreenCoordinates(dSprite, (int)iX, (int)iY, dSprite.Width, dSprite.Height);
                }
            }
            //parchment is drawn. Carve it up
            spriteBatch.End();
            // Copying the plain parchment first means any area no carve draws over keeps its
            // parchment look.
            graphics.GraphicsDevice.SetRenderTarget(unexploredOverworldRT);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null );
            spriteBatch.Draw(fowCutoutRT, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), fowCutoutRT.Bounds, Color.White);
            spriteBatch.End();
            // Immediate sort mode is needed here because each Draw call must use the shader
            // parameters set just before it; a deferred batch would render them all with the last
            // values.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, fowScribbleShader );

            fowScribbleShader.Parameters["fowScreenTexture"].SetValue(fowCutoutRT);
            foreach ( Vector3 vec in carveVectors ) // iterate over the list of spriteBatch.Draw() calls
            {
                // The shader gets the mark's position as a fraction of the window; a vector at
                // (640, 360) in a 1280x720 window gives (0.5, 0.5).
                fowScribbleShader.Parameters["sourcePixelLoc"].SetValue( new Vector2( vec.X / fWindowXSize, vec.Y / fWindowYSize ) );
                // Parameters are applied and sampler 0 is forced back to LinearClamp before each
                // draw, so the shader pass settings are in place for this square.
                fowScribbleShader.CurrentTechnique.Passes[0].Apply();
                graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp; //FORGIVE ME
                graphics.ApplyChanges();
                // Z of zero is reserved for unexplored tiles, which use alphaCarvingTexture
                // instead of a scribble frame.
                if ( vec.Z == 0 ) //unexplored mark
                {
                    spriteBatch.Draw(alphaCarvingTexture, new Rectangle((int)vec.X, (int)vec.Y, 64, 64), Color.White);
                }
                else // explored mark
                {
                    int markOption = (int)vec.Z - 1; //the value is set to 1+ so we can use zero effectively as a null
                    Rectangle sourceArea = new Rectangle(markOption * 64, 0, 64, 64);
                    // Z = 3 gives markOption 2, a source rectangle at x 128 in the scribble sheet,
                    // and carveUVRange 2/16 = 0.125, so the shader treats the sheet as 16 frames
                    // wide.
                    fowScribbleShader.Parameters["carveUVRange"].SetValue(new Vector2((float)markOption / (float)16, 0f));
                    fowScribbleShader.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp; //FORGIVE ME
                    graphics.ApplyChanges();
                    // The scribble frame is drawn from the texture that the map_scribble sprite
                    // refers to through its iTextureID in m_ListOfTextures.
                    spriteBatch.Draw(m_ListOfTextures[GetSpriteByName("map_scribble").iTextureID].Texture, new Rectangle((int)vec.X, (int)vec.Y, 64, 64), sourceArea, Color.White);
                }
            }
            spriteBatch.End();
            // Leaving the batch open on jankStretchTestRT is what lets DrawOverworldGrassBase draw
            // its ground target straight after this call returns.
            graphics.GraphicsDevice.SetRenderTarget( jankStretchTestRT );
            spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend );
        }
        
        /// <summary>
        /// Draws the visible overworld tiles into overworldGroundRT, collects a carve vector for
        /// each tile whose draw returns a non-negative value, builds the unexplored layer from
        /// them, and then draws the ground target into the batch that layer left open. Needs an
        /// open batch on entry.
        /// </summary>
        public void DrawOverworldGrassBase( wgWorldData theWorld )
        {
            spriteBatch.End();

            graphics.GraphicsDevice.SetRenderTarget(overworldGroundRT);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null);

            WorldTile a_tile = theGame.GetTileArchetype("grass_tile");
            // visibleTile is a scratch tile reused for every cell, so the texture overrides below
            // are made on the copy and not on the world's tiles.
            WorldTile visibleTile = new WorldTile();

            a_tile.bIsLit = true;
            a_tile.bExplored = true;
            a_tile.bHasHeroLOS = true;
            
            // The whole part of the screen position picks the first tile and the fraction shifts
            // it left in pixels; position 10.25 with 32-pixel tiles gives xStart 10 and a start of
            // -8.
            int xStart = (int)fXScreenPosThisFrame;
            int yStart = (int)fYScreenPosThisFrame;
            
            // The +1 and the inclusive loop bounds below cover tiles cut off at both window edges.
            int iWidth = (int)(fWindowXSize / fTileSizeThisFrame) + 1;
            int iHeight = (int)(fWindowYSize / fTileSizeThisFrame) + 1;

            float m_xPixelPos = 0 - fTileSizeThisFrame * ( fXScreenPosThisFrame - xStart );
            float m_yPixelPos = 0 - fTileSizeThisFrame * ( fYScreenPosThisFrame - yStart);

            float resetPY = m_yPixelPos;

            // Every tile drawn in this loop uses the forced sort value 0.99 until the flag is
            // cleared after the loop.
            bUseForcedDrawSortValue = true;
            fForcedDrawSortValue = 0.99f;

            List<Vector3> carveVectors = new List<Vector3>();

            for (int x = xStart; x <= xStart + iWidth; x++)
            {
                // Negative columns are skipped but still advance the pixel position, so the later
                // columns land in their proper screen place.
                if (x < 0)
                {
                    m_xPixelPos += fTileSizeThisFrame;
                    continue;
                }
                for (int y = yStart; y <= yStart + iHeight; y++)
                {
                    WorldTile worldTile = theWorld.GetTile(x, y);
                    if (worldTile != null)
                    {
                        visibleTile.CopyTile(worldTile);
                        visibleTile.bIsInOverworld = true;

                        // Seeding Random with the squared tile id gives each tile the same variant
                        // every frame; Next() % 8 picks one of eight 64-pixel columns on the
                        // sheet's second row.
                        if (x > 80 && y > 80)
                        {
                            visibleTile.iTextureID = a_tile.iTextureID; //2.0 work around for the pyramids
                            System.Random randomizer = new System.Random(visibleTile.iTileID * visibleTile.iTileID);
                            int randOption = (int)(randomizer.Next() % 8) * 64;
                            visibleTile.texCoords.X = randOption;
                            visibleTile.texCoords.Y = 1 * 64;
                        }
                        else if ((int)visibleTile.iTerrain != 0)
                        {
                            visibleTile.iTextureID = a_tile.iTextureID;
                            // The column cycles with x, so x = 7 picks 64 * 3 = 192.
                            visibleTile.texCoords.X = 64 * (x % 4); //grass row has 4 tiles side by side
                            visibleTile.texCoords.Y = 0;
                        }

                        // A non-negative result becomes the vector's Z, which
                        // DrawOverworldUnexploredAreaRT reads as zero for an unexplored mark or as
                        // the scribble frame plus one.
                        int screenSpaceCarve = DrawTerrainTileToLocation(visibleTile, (int)m_xPixelPos, (int)m_yPixelPos, (int)fTileSizeThisFrame, false);
                        //this returned value is the index in the array of textures that the map_scribble sprite is located at
                        if (screenSpaceCarve >= 0) // the tile is explored and we track where to carve
                        {
                            carveVectors.Add(new Vector3(m_xPixelPos, m_yPixelPos, screenSpaceCarve));
                        }
                    }
                    m_yPixelPos += fTileSizeThisFrame;
                }
                m_xPixelPos += fTileSizeThisFrame;
                // Each new column restarts at the top offset computed before the loop.
                m_yPixelPos = resetPY;
            }
            // Clearing the flag keeps the forced 0.99 value from leaking into later sprite draws.
            bUseForcedDrawSortValue = false;

            // After this call the batch targets jankStretchTestRT with BackToFront sorting, so the
            // ground drawn at layer depth 1 sits behind everything else in that batch.
            DrawOverworldUnexploredAreaRT(theWorld, carveVectors);
            Rectangle r = new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize);
            spriteBatch.Draw(overworldGroundRT, r, overworldGroundRT.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);

        }

        /// <summary>
        /// Draws the parchment cutout layer at layer depth 0, which a BackToFront batch places in
        /// front of the ground drawn at depth 1. Needs an open batch.
        /// </summary>
        public void DrawOverworldCutoutLayer()
        {
            Rectangle r = new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize);
            spriteBatch.Draw(unexploredOverworldRT, r, unexploredOverworldRT.Bounds, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Unbinds every render target, clears the back buffer to black and stretches
        /// jankStretchTestRT over the preferred back buffer size. Below 1280 pixels wide it uses
        /// anisotropic filtering, otherwise point sampling keeps pixels sharp. It opens and closes
        /// its own batch.
        /// </summary>
        public void FinishDrawRenderToWindow()
        {
            graphics.GraphicsDevice.SetRenderTarget(null);
            graphics.GraphicsDevice.Clear(Color.Black);
            if (graphics.PreferredBackBufferWidth < 1280)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
            }
            Rectangle r = new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            spriteBatch.Draw(jankStretchTestRT, r, jankStretchTestRT.Bounds, Color.White);
            spriteBatch.End();
        }

        public void DrawTilesToScreen(wgWorldData theWorld)
        {
            // TT_MAX acts as the "no filter" value, so every terrain type is drawn.
            DrawTilesToScreen(theWorld, TerrainType.TT_MAX);
        }

        /// <summary>
        /// Draws the visible level tiles into whatever batch is open, with an optional parallax
        /// backdrop first. When a terrain type is given, only tiles of that type are drawn and the
        /// filter flag is passed on to DrawTerrainTileToLocation.
        /// </summary>
        public void DrawTilesToScreen(wgWorldData theWorld, TerrainType ttOnlyDrawThis)
        {
            if (theGame.theCurrentLevel != null && theGame.theCurrentLevel.ShouldDrawBackdrop())
            {
                TextureInfo backdrop = GetTextureByName("textures/tower_backdrop");
                Rectangle sourceRect = new Rectangle(0, 0, backdrop.Texture.Width, backdrop.Texture.Height);
                // The backdrop shifts left and up by at most 100 pixels in proportion to the
                // hero's place in the level; hero X 50 in a level 100 wide gives -50. The
                // destination is 64 pixels larger than the window so the shifted image still
                // covers it.
                int iBackdropX = -(int)((float)theGame.dungeonMans.Location.X / (float)theGame.theCurrentLevel.WorldSizeX * 100f);
                int iBackdropY = -(int)((float)theGame.dungeonMans.Location.Y / (float)theGame.theCurrentLevel.WorldSizeY * 100f);
                Rectangle destRect = new Rectangle(iBackdropX, iBackdropY, (int)fWindowXSize + 64, (int)fWindowYSize + 64);
                spriteBatch.Draw(backdrop.Texture, destRect, sourceRect, Color.White);
            }

            int xStart = (int)fXScreenPosThisFrame;
            int yStart = (int)fYScreenPosThisFrame;

            int iWidth = (int)(fWindowXSize / fTileSizeThisFrame) + 1;
            int iHeight = (int)(fWindowYSize / fTileSizeThisFrame) + 1;

            // These write the renderer's fields, unlike the locals in DrawOverworldGrassBase;
            // AdjustFOWColorArray places fowSmallRect from whatever values this call last wrote.
            m_xPixelPos = 0 - fTileSizeThisFrame * (fXScreenPosThisFrame - xStart);
            m_yPixelPos = 0 - fTileSizeThisFrame * (fYScreenPosThisFrame - yStart);

            float xPixel = m_xPixelPos;
            float yPixel = m_yPixelPos;
            float resetPY = m_yPixelPos;

            bool bOnlyOneTerrain = ttOnlyDrawThis != TerrainType.TT_MAX;

            // groundTile stays null without generation data, and it is only read below when
            // genData is present.
            WorldTile groundTile = null;
            if (theWorld != null && theWorld.genData != null)
            {
                groundTile = theWorld.genData.groundTile;
            }

            for (int x = xStart; x <= xStart + iWidth; x++)
            {
                if (x < 0)
                {
                    xPixel += fTileSizeThisFrame;
                    continue;
                }
                for (int y = yStart; y <= yStart + iHeight; y++)
                {
                    WorldTile worldTile = theWorld.GetTile(x, y);
                    bool bDrawTile = true;
                    if (worldTile == null)
                    {
                        bDrawTile = false;
                    }
                    else if (ttOnlyDrawThis != TerrainType.TT_MAX && worldTile.iTerrain != ttOnlyDrawThis)
                    {
                        bDrawTile = false;
                    }

                    if (bDrawTile)
                    {
                        // Non-floor tiles in generated worlds other than the Voronoi overworld are
                        // retextured with the ground tile; this writes to the world tile itself,
                        // so the change stays on the level.
                        if (theWorld.genData != null && !(theWorld is dmVoronoiOverworld) && !worldTile.IsFloor())
                        {
                            worldTile.iTextureID = groundTile.iTextureID;
                            worldTile.texCoords = groundTile.texCoords;
                            if (theWorld is dmAcademy)
                            {
                                int iTileID = worldTile.iTileID;
                                // dmAcademy gets a pattern from the tile id: with both sizes 100,
                                // id 205 gives 205 % 100 % 2 = 1 plus 205 / 100 % 2 = 0, so X is
                                // 64; the sum can reach 2, giving column 128.
                                worldTile.texCoords.X = (iTileID % theWorld.WorldSizeX % 2 + iTileID / theWorld.WorldSizeY % 2) * 64;
                            }
                            else
                            {
                                // Other worlds shift the ground texture by iXVariance columns of
                                // 64 pixels.
                                worldTile.texCoords.X += 64 * worldTile.iXVariance;
                            }
                        }
                        DrawTerrainTileToLocation(worldTile, (int)xPixel, (int)yPixel, (int)fTileSizeThisFrame, bOnlyOneTerrain);
                    }
                    yPixel += fTileSizeThisFrame;
                }
                xPixel += fTileSizeThisFrame;
                yPixel = resetPY;
            }
        }

        /// <summary>
        /// Optionally ends the open batch before beginning a new one, for callers that are
        /// mid-batch.
        /// </summary>
        public void EnableSpriteAlpha(bool bEnabled, bool bEndFirst)
        {
            if (bEndFirst)
            {
                spriteBatch.End();
            }
            EnableSpriteAlpha(bEnabled);
        }

        /// <summary>
        /// Begins a BackToFront batch with alpha blending when enabled, or opaque blending
        /// otherwise; it does not end a batch, so none may be open.
        /// </summary>
        public void EnableSpriteAlpha(bool bEnabled)
        {
            if (bEnabled)
            {
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null);
                return;
            }
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Opaque);
        }

        /// <summary>
        /// Switches the open batch to deferred order, where sprites render in call order, with
        /// blending for straight, non-premultiplied alpha.
        /// </summary>
        public void EnableNonPremultipliedDeferred()
        {
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        }

        /// <summary>
        /// Fills one or more of the three fog arrays from tile brightness, each cell Color.Black
        /// scaled by (1 - brightness). Cells are stored column by column from the start tile, using
        /// fowSmallTexture.Width as row stride, so the sampled area must fit inside that texture.
        /// </summary>
        public void AdjustFOWColorArray(dmDungeonLevel level, bool bFillStillArray, bool bFillOriginArray, bool bFillDestArray)
        {
            int xStart = (int)fXScreenPosThisFrame;
            int yStart = (int)fYScreenPosThisFrame;

            // For the smooth-move origin or destination arrays, the start tile moves back one on
            // each axis where the camera anchor computed from the hero's destination is negative,
            // so the sampled area matches where the camera will be.
            if ( bFillDestArray || bFillOriginArray)
            {
                dmHero dude = theGame.dungeonMans;
                Vector2 theNewPixelDestination = dude.smoothMovement.vDestinationPosition;

                Vector2 dest_CamAnchor_Delta = theNewPixelDestination - theGame.vCameraAnchor;

                bool tempBool = true;
                Vector2 newCamAnchor = theGame.GetNewCamAnchorPositionBasedOnDelta(dest_CamAnchor_Delta, ref tempBool);
                if (tempBool)
                {
                    if (newCamAnchor.X < 0.0f)
                    {
                        xStart--;
                    }
                    if (newCamAnchor.Y < 0.0f)
                    {
                        yStart--;
                    }
                }
            }
            // The +4 margin samples more tiles than are drawn, so the overlay still covers the
            // screen while the camera shifts.
            int iWidth = (int)( fWindowXSize / fTileSizeThisFrame) + 4;
            int iHeight = (int)( fWindowYSize / fTileSizeThisFrame) + 4;

            // The overlay rectangle takes the sub-tile pixel offset last stored by
            // DrawTilesToScreen.
            fowSmallRect.X = (int)m_xPixelPos;
            fowSmallRect.Y = (int)m_yPixelPos;

            int modArrayX = 0;
            int modArrayY = 0;
            for (int x = xStart; x <= xStart+iWidth; x ++)
            {
                for(int y = yStart; y <= yStart+iHeight; y ++)
                {
                    WorldTile theWorldTile = level.GetTile(x, y);
                    float fMod = 0.0f;
                    if (theWorldTile != null)
                    {
                        fMod = theWorldTile.fBrightness; //will be zero for non visible tiles and 1.0 for visible tiles.
                        if (theWorldTile.iTerrain == TerrainType.TT_NODRAW) //wont ever be drawn for whatever reason. Just make it visible.
                        {
                            fMod = 1.0f;
                        }
                    }
                    
                    if (bFillStillArray)
                    {
                        // Brightness 0.25 gives Color.Black * 0.75, which scales every channel
                        // including alpha, so alpha becomes 191 and the tile is mostly darkened.
                        fowColorArray[modArrayX + modArrayY* fowSmallTexture.Width] = Color.Black * (1 - fMod);
                    }
                    if (bFillOriginArray)
                    {
                        fowSmoothOriginColorArray[modArrayX + modArrayY * fowSmallTexture.Width] = Color.Black * (1 - fMod);
                    }
                    if (bFillDestArray)
                    {
                        fowSmoothDestColorArray[modArrayX + modArrayY * fowSmallTexture.Width] = Color.Black * (1 - fMod);
                    }
                    modArrayY++;
                }
                // One column is done; the array moves to the next column and restarts at its first
                // row.
                modArrayX++;
                modArrayY = 0;
            }

        }

    	/// <summary>
    	/// Runs the end-of-frame overlays: ticks the XP award timer, draws a fade quad if fading,
    	/// draws the fog overlay into jankStretchTestRT, blending old and new fog during a smooth
    	/// move, then the rage or low-health tint. It expects an open batch on entry and leaves
    	/// none open.
    	/// </summary>
    	public void Draw( GameTime gameTime )
        {
            vecXPLoc = GetScreenSpaceFromWorldLocation(theGame.dungeonMans);
            // The XP award location is 32 pixels below the hero's screen position.
            vecXPLoc.Y += 32;

            //the XP Award counter stuff
            if ( fXPAwardFloatTimer > 0f )
            {
                // When the timer runs out, the award counter resets so the next award starts a
                // fresh count.
                fXPAwardFloatTimer -= (float)theGame.frameDeltaTime;
                if ( fXPAwardFloatTimer <= 0f )
                {
                    iXPAwardCounters = 0;
                }
            }

            if ( bFadeMode )
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
                // The fade is a full-window quad of the debug texture tinted by fadeColor, drawn
                // into the current target before the target switch below.
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), fadeColor);
            }

            spriteBatch.End();

            graphics.GraphicsDevice.SetRenderTarget(jankStretchTestRT);
            spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend );

            // The still fog array is uploaded every frame; during a smooth move it is replaced
            // below by the blended array.
            fowSmallTexture.SetData<Color>(fowColorArray);

            dmHero dude = theGame.dungeonMans;

            if (!dude.bDebugMode) //don't draw the FOW if you are in debug/level edit mode.
            {
                if (!theGame.InEditMode())
                {
                    if (!dude.DoneSmoothMoving()) //we need to blend between the color map of the destination and the color map of our position
                    {
                        //this only applies to DungeonLevels and not Overworlds
                        if (theGame.theCurrentLevel is dmDungeonLevel && (theGame.theCurrentLevel as dmDungeonLevel).enforceLOS())
                        {
                            // Origin is weighted by the percent from
                            // PercentRemainingInCurrentTileDuringSmoothMove and destination by the
                            // rest, so at 1 the mix equals the origin map and at 0 the destination
                            // map; at 0.25, origin alpha 200 and destination alpha 0 mix to 50.
                            AdjustFOWColorArray((dmDungeonLevel)theGame.theCurrentLevel, true, false, false);
                            float fPercentTraveled = dude.PercentRemainingInCurrentTileDuringSmoothMove();

                            Vector2 vDelta = (dude.smoothMovement.vDestinationPosition - dude.GetWorldPosition()); //this is in PIXELS

                            int destYMod = 0;
                            // Moving up or left shifts the checked index by -1 on that axis; cells
                            // whose shifted index falls off the texture, such as column 0 when
                            // moving left, take the destination color directly.
                            if( vDelta.Y < 0) //we are going up
                                destYMod--;

                            int destXMod = 0;
                            if (vDelta.X < 0) //we are going left
                                destXMod--;

                            for (int i = 0; i < fowSmallTexture.Width; i++)
                            {
                                for (int j = 0; j < fowSmallTexture.Height; j++)
                                {
                                    int modInI = i + destXMod;
                                    int modInJ = j + destYMod;

                                    int thisArrayIndex = i + j * fowSmallTexture.Width;

                                    if (modInI < fowSmallTexture.Width && modInJ < fowSmallTexture.Height && modInJ >= 0&&modInI>=0)
                                    {
                                        Color originColor = fowSmoothOriginColorArray[thisArrayIndex] * fPercentTraveled;
                                        Color destColor = fowSmoothDestColorArray[thisArrayIndex] * (1.0f - fPercentTraveled);


                                        // Each channel is the sum of two parts weighted by p and 1
                                        // - p, so it stays within a byte.
                                        fowMix[thisArrayIndex].R = (byte)(destColor.R + originColor.R);
                                        fowMix[thisArrayIndex].G = (byte)(destColor.G + originColor.G);
                                        fowMix[thisArrayIndex].B = (byte)(destColor.B + originColor.B);
                                        fowMix[thisArrayIndex].A = (byte)(destColor.A + originColor.A);
                                    }
                                    else
                                    {
                                        fowMix[thisArrayIndex] = fowSmoothDestColorArray[thisArrayIndex];
                                    }
                                }
                            }
                            // Texture slot 0 is cleared so fowSmallTexture is not bound to the
                            // device while its data is replaced.
                            graphics.GraphicsDevice.Textures[0] = null;
                            fowSmallTexture.SetData<Color>(fowMix);
                        }
                    }
                    else
                    {
                        bDebugBlendFOWHasBeenSet = false;
                    }

                    if (!dude.bIsInOverworld)
                    {
                        // The fog texture is drawn only outside the overworld, which uses the
                        // parchment layers instead.
                        spriteBatch.Draw(fowSmallTexture, fowSmallRect, Color.White);
                    }
                }
            }
            
            spriteBatch.End(); //end FOW overlay drawing
            int iRandOffset = 0;
            if ( theGame.dungeonMans != null )
            {
                // Screen size counted in 32-pixel cells marks which rows of the tint grid count as
                // the border.
                int iScreenSmallX = (int)( fWindowYSize / 32 );
                int iScreenSmallY = (int)(fWindowXSize / 32);
                // Rage tints the border rows red: the outer rows fully, the next rows pulsing with
                // a per-cell speed from randTable1, and all others cleared. Only the red channel
                // of border cells changes; their other channels keep the fog values already there.
                if ( theGame.dungeonMans.bIsRaging )
                {
                    for ( int i = 0; i < 64; i++ )
                    {
                        for ( int j = 0; j < 64; j++ )
                        {
                            int iIndex = i + j * 64;
                            if ( j == 0 || j == iScreenSmallX)
                            {
                                fowColorArray[iIndex].R = 255;
                            }
                            else if ( j == 1 || j == iScreenSmallX - 1 )
                            {
                                float fXOffsetA = dmUtilities.randTable1[iRandOffset].X;    
                                // 92 plus a sine scaled by 64 keeps red between 28 and 156.
                                fowColorArray[iIndex].R = (byte)( 92 + ( Math.Sin( theGame.dTotalGameSeconds * 6.28 * fXOffsetA * 3  ) * 64 ));
                                iRandOffset++;
                            }
                            else
                            {
                                fowColorArray[iIndex] = new Color(0, 0, 0, 0);
                            }
                        }
                    }
                    spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend );
                    graphics.GraphicsDevice.Textures[0] = null;
                    fowSmallTexture.SetData<Color>(fowColorArray);
                    // The 64x64 grid is stretched over a fixed 2048-pixel square from the origin;
                    // the default LinearClamp sampler blurs the cells into a soft edge.
                    spriteBatch.Draw( fowSmallTexture, new Rectangle( 0, 0, 2048, 2048 ), Color.White);
                    spriteBatch.End();
                }
                else if ( theGame.dungeonMans.health <= theGame.dungeonMans.maxHealth * 0.4f )
                {
                    // Health at or below 40% of max sets the strength; max 100 and health 20 gives
                    // 1 - 20/40 = 0.5, while health 38 gives 0.05, raised to the 0.2 floor.
                    float fPercent = 1f - ( theGame.dungeonMans.health / ( theGame.dungeonMans.maxHealth * 0.4f ));
                    fPercent = Math.Max(0.2f, fPercent );
                    for ( int i = 0; i < 64; i++ )
                    {
                        for ( int j = 0; j < 64; j++ )
                        {
                            int iIndex = i + j * 64;
                            if ( j == 0 || j >= iScreenSmallX - 1|| i == 0 ||i >= iScreenSmallY - 1 )
                            {
                                // Border cells pulse faster and brighter as fPercent rises, and
                                // their alpha is 255 * fPercent, so lower health gives a stronger
                                // red frame.
                                fowColorArray[iIndex].R = (byte)(92 + (Math.Sin(theGame.dTotalGameSeconds * 6.28 * 2 * fPercent) * 64*fPercent));
                                fowColorArray[iIndex].A = (byte)(255 * fPercent);
                            }
                            else
                            {
                                fowColorArray[iIndex] = new Color(0, 0, 0, 0);
                            }
                        }
                    }
                    spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend );
                    graphics.GraphicsDevice.Textures[0] = null;
                    fowSmallTexture.SetData<Color>(fowColorArray);
                    spriteBatch.Draw( fowSmallTexture, new Rectangle( 0, 0, 2048, 2048 ), Color.White );
                    spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Draws the cursor in its own point-sampled batch: a held special power as a 48-pixel icon
        /// centred on the mouse, a 32x32 cursor normally, or the sprite at full size in drag mode.
        /// A held power whose id has no generation data, or is null, clears the holding flag.
        /// </summary>
        public void DrawMouse()
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

            if (!theGame.theInput.bHideMouse)
            {
                dmInput activeInput = theGame.theInput;

                if (theGame.bDebugUIFrames)
                {
                    theGame.theUIFrames.DrawDebug();
                }

                int mouseX = (int)activeInput.vMousePosition.X;
                int mouseY = (int)activeInput.vMousePosition.Y;
                dmSprite sprite = activeInput.mouseSprite;
                if ( !theGame.CheckExistsGenerationData( activeInput.mouseHeldArchetypeOrID ))
                {
                    activeInput.bMouseHoldingSpecialPower = false;
                }
                if ( activeInput.bMouseHoldingSpecialPower )
                {
                    if ( activeInput.mouseHeldArchetypeOrID == null )
                    {
                        activeInput.bMouseHoldingSpecialPower = false;
                    }
                    else //draws the sprite as the power sprite icon.
                    {
                        // The archetype is cast to dmSpecialPower, so an id for any other
                        // archetype type throws InvalidCastException here.
                        dmSpecialPower specialPowerHeld = (dmSpecialPower)theGame.GetGenerationDataArchetype( activeInput.mouseHeldArchetypeOrID );
                        Rectangle r = new Rectangle( mouseX - 24, mouseY - 24, 48, 48 );
                        DrawPowerIconToScreen( r, specialPowerHeld, true, false );
                    }
                }
                else if ( !activeInput.InDragItemMode() )
                {
                    DrawSpriteToScreenCoordinates(sprite, mouseX, mouseY, 32, 32);
                }
                else
                {
                    //yes this is literally backwards
                    if ( activeInput.mouseHeldItem != null || activeInput.bMouseHoldingGhostHotbarItem )
                    {
                        // With a held item or a ghost hotbar item, the sprite is shifted up and
                        // left by 32 pixels.
                        DrawSpriteToScreenCoordinates(sprite, mouseX - 32, mouseY - 32, sprite.Width, sprite.Height);
                    }
                    else
                    {
                        DrawSpriteToScreenCoordinates(sprite, mouseX, mouseY, sprite.Width, sprite.Height);
                    }
                }

                if (theGame.bDebugUIFrames)
                {
                    // Drop shadows are turned off before the debug string is drawn under the
                    // cursor.
                    bForceDropShadows = false;
                    DrawString(theGame.theInput.GetMouseDebugString(), new Vector2(mouseX, mouseY + 32), Color.White);
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the cursor sprite at the gamepad move location in game coordinates, at 32x32
        /// normally or at full sprite size in drag mode. Unlike DrawMouse it draws no held-power
        /// icon. It opens and closes its own batch.
        /// </summary>
        public void DrawGamepadIcon()
        {
            //copied from draw mouse function, but with minor tweaks.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

            if (!theGame.theInput.bHideGamepadIcon)
            {
                dmInput activeInput = theGame.theInput;

                float dX = activeInput.vGamepadMoveLoc.X;
                float dY = activeInput.vGamepadMoveLoc.Y;
                dmSprite sprite = activeInput.mouseSprite;
                if (!activeInput.InDragItemMode())
                {
                    DrawSpriteToGameCoordinates(sprite, dX, dY, 32, 32, false, Color.White, 16, 16);
                }
                else
                {
                    DrawSpriteToGameCoordinates(sprite, dX, dY, sprite.Width, sprite.Height, false, Color.White, 16, 16);
                }

                if (theGame.bDebugUIFrames)
                {
                    bForceDropShadows = false;
                    DrawString(theGame.theInput.GetMouseDebugString(), new Vector2(dX, dY + 32), Color.White);
                }
            }

            spriteBatch.End();
        }

        public void BeginSpriteBatch()
        {
            // The parameterless Begin uses deferred order with alpha blending.
            spriteBatch.Begin();
        }

        public void BeginSpriteBatchAdditive() //for weather effects
        {
            // Additive blending brightens whatever is beneath, and BackToFront sorts sprites by
            // layer depth.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);
        }

        public void EndSpriteBatch()
        {
            spriteBatch.End();
        }

        public void BeginSpriteBatchEdge()
        {
            // Sprites in this batch go through edgeShader, sorted back to front with alpha
            // blending.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, edgeShader);
        }

        /// <summary>
        /// Copies cropRect of a texture into a new render target of the crop's size by drawing it
        /// at the target's origin. It sets the render target back to the back buffer afterwards, so
        /// any target bound earlier is not restored, and the caller owns the returned target.
        /// </summary>
        public Texture2D CropTexture( Texture2D originalTexture, Rectangle cropRect )
        {
            Rectangle offsetRect = new Rectangle(0, 0, cropRect.Width, cropRect.Height);
            GraphicsDevice gD = originalTexture.GraphicsDevice;
            RenderTarget2D croppedTarget = new RenderTarget2D(originalTexture.GraphicsDevice, cropRect.Width, cropRect.Height);
            SpriteBatch croppingSpriteBatch = new SpriteBatch(originalTexture.GraphicsDevice);
            gD.SetRenderTarget(croppedTarget);
            // The target is cleared to transparent so pixels outside the drawn area start with
            // zero alpha, not whatever the target held before.
            gD.Clear(new Color(0, 0, 0, 0)); //YO THIS FIXED THE WEIRD DIAMOND THING
            croppingSpriteBatch.Begin();
            croppingSpriteBatch.Draw(originalTexture, offsetRect, cropRect, Color.White);
            croppingSpriteBatch.End();
            gD.SetRenderTarget( null );
            return croppedTarget;
        }
    }
}
