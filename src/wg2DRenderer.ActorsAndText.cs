using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;






namespace DungeonMans
{
    public partial class wg2DRenderer    //note-this is 2d render system, specialized a bit for the isometric map engine
    {
        public Vector2 UpdateAnimatedSprite(double frameDeltaTime, dmUpdateActor actor, out bool bAnimOver)
        {
            // With no animation, the last stored position is returned and bAnimOver is set on
            // every call.
            if(actor.sprite.currentAnim == null)
            {
                //
                //This actor didn't have any animation loaded anyway.
                //
                bAnimOver = true;
                return new Vector2((float)actor.sprite.xAnimLoc, (float)actor.sprite.yAnimLoc);
            }

            // Frame selection moves forward by at most one frame per update, so a long frame delta
            // can leave the frame index behind the animation time until later updates catch up.
            actor.sprite.fAnimTime += (float)frameDeltaTime;

            //figure out which frame we are on
            if(actor.sprite.currentAnim.frameList != null && actor.sprite.currentAnim.frameList.Count > actor.sprite.iAnimFrame+1)
            {
                if(actor.sprite.fAnimTime > actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame+1].fTimeToPlay)
                {
                    //animTime is ahead of this frame, update frame
                    actor.sprite.iAnimFrame++;
                }
                
                
            }
            // A looping animation carries its overshoot into the next loop, for example time 1.1
            // with fEndTime 1.0 becomes 0.1, and restarts at frame 0.
            if(actor.sprite.fAnimTime > actor.sprite.currentAnim.fEndTime)
            {
                //reset o loop
                if(actor.sprite.currentAnim.bLoop)
                {
                    //where do we tell script action to move on?
                    actor.sprite.fAnimTime -= actor.sprite.currentAnim.fEndTime;
                    actor.sprite.iAnimFrame = 0;
                }
                else
                {
                    //not looping, we're done
                    //set the anim info back to the value of the frame this ended on
                    actor.sprite.xAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].xLoc;
                    actor.sprite.yAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].yLoc;
                    // When a one-shot animation ends, its last frame position is kept in xAnimLoc
                    // and yAnimLoc and currentAnim is cleared, so later calls take the early
                    // return above.
                    actor.sprite.currentAnim = null;

                    bAnimOver = true;
                    return new Vector2((float)actor.sprite.xAnimLoc, (float)actor.sprite.yAnimLoc);
                }
            }

            //update the AnimLocValues that will get used
            if(actor.sprite.currentAnim != null)
            {
                actor.sprite.xAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].xLoc;
                actor.sprite.yAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].yLoc;
            }
            bAnimOver = false;
            return new Vector2((float)actor.sprite.xAnimLoc, (float)actor.sprite.yAnimLoc);
        }

        //The BeginDrawFrame() call also sets up the various other game systems in tront of the renderer, so we can't really use it during choked loading
        public void UpdateScreenDuringFrameChokingGeneration(string [] messages)
        {
            if(messages == null)
                return; 

            graphics.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();

            Vector2 vDrawStrSpot = new Vector2(20.0f, 20.0f);


            foreach(string msg in messages)
            {
                DrawString(msg, vDrawStrSpot, Color.White);
                vDrawStrSpot.Y += 18.0f;
            }

            spriteBatch.End();
        }

        //The hack of BeginDrawFrame() having extra versions is getting out of hand
        public void BeginDrawFrame(int iFirstXTile, int iFirstYTile, float fSize, double fShakeX, double fShakeY)
        {
            BeginDrawFrame(iFirstXTile, iFirstYTile, fSize, fShakeX, fShakeY, 0);
        }

        public void TelebamfCameraToPoint( LocValue moveHere)
        {
            //Immediately moves the camera so the logical position does not match the smooth position for at least a few frames
            fCameraXPosition = moveHere.X;
            fCameraYPosition = moveHere.Y;
        }
        public Vector2 GetCameraPositionPixels()
        {
            //Get current camera position
            return new Vector2(fCameraXPosition*64, fCameraYPosition*64);
        }

        public void BeginDrawFrame(int iFirstXTile, int iFirstYTile, float fSize, double fShakeX, double fShakeY, int iBackgroundColorModifier)
        {
            //
            //This is the main entry point for a game frame render. Call before all draw commands. This function will clear the window in preparation of the frame.
            //You must supply it with the proper arguments to maintain the camera (whether to chase-track dungeonMans or not)
            //Then after all draw commands have ben issued call wg2Renderer->EndFrame() to make the frame appear
            //
            fTileSizeThisFrame = fSize;


            //Declare the camera position - it's the upper-left hand corner of the screen
            Vector2 screenTileCentered;
            int tilesAcrossToo, tilesDownToo;

            // Half the screen in 64-pixel tiles: a 1280-pixel-wide window gives 10, so the anchor
            // ends up in the centre of the screen.
            tilesAcrossToo = (int)fWindowXSize / 128;
            tilesDownToo = (int)fWindowYSize / 128;

            if(bCameraInChaseMode)
            {
                //set the smoothed camera position to chase the player
                screenTileCentered = theGame.vCameraAnchor - new Vector2(tilesAcrossToo, tilesDownToo);
                fCameraXPosition = screenTileCentered.X;
                fCameraYPosition = screenTileCentered.Y;
            }


            // The back buffer is cleared first, and then drawing switches to the jankStretchTestRT
            // target, which receives all later draws for this frame.
            graphics.GraphicsDevice.SetRenderTarget(null);
            graphics.GraphicsDevice.Clear(Color.Black);

            graphics.GraphicsDevice.SetRenderTarget(jankStretchTestRT);
            graphics.GraphicsDevice.Clear(Color.Black);

            //Make darn sure we haven't gone off the map here
            fCameraXPosition = Math.Max(fCameraXPosition, 0);
            fCameraYPosition = Math.Max(fCameraYPosition, 0);


            fCameraXPosition = Math.Min(fCameraXPosition, theGame.theCurrentLevel.WorldSizeX-(int)(fWindowXSize/64));
            fCameraYPosition = Math.Min(fCameraYPosition, theGame.theCurrentLevel.WorldSizeY-(int)(fWindowYSize/64)-1);
            

            // Shake is added only to the per-frame screen position, so it never builds up in the
            // stored camera position.
            fXScreenPosThisFrame = fCameraXPosition + (float)fShakeX;   //hah!
            fYScreenPosThisFrame = fCameraYPosition + (float)fShakeY;   //equal to the top-left screen tile

            // BackToFront sorting lets the layer values set by the draw calls below order
            // everything in the frame, whatever order they are issued in.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
        }

        public void BeginDrawMainMenu()
        {
            //This is actually a bit silly, but we call this when we enter the initial main menu, where we have a logo and links and not much else
            graphics.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearClamp, null, null);
        }

        public void EndDrawMainMenu()
        {
            //draw a replacement cursor due to windows being trash and do not have two different gfx for cursor states
            spriteBatch.End();
            DrawMouse();
        }
        public Vector2 GetScreenSpaceXPAwardPosition()
        {
            //generate a position for some floating text around the center of the screen for XP award gains
            Vector2 vRet = vecXPLoc;
            // Each award taken in the same burst sits 18 pixels above the previous one. The float
            // timer starts only with the first award in a burst, and the counter is reset
            // elsewhere.
            vRet.Y-=(18 * iXPAwardCounters);

            if(iXPAwardCounters == 0)
                fXPAwardFloatTimer = 3.0f;

            iXPAwardCounters++;

            return vRet;
        }

        public void DrawActor(dmActor pActor, Color tintColor)
        {
            DrawActor(pActor, tintColor, (Vector2)pActor.Location);
        }
        public void DrawActor(dmActor pActor, Color tintColor, Vector2 vWorldPosition)
        {
            if(pActor.bDontDrawMe == true)
                return;

            if(!pActor.bDrawAsCharacter)
            {
                //Height correction
                int yLocToUse = (int)vWorldPosition.Y;
                // The fractional part of the world position becomes a pixel offset inside the
                // tile: Y = 3.25 gives 16 pixels.
                int yAdjust = (int)((vWorldPosition.Y - yLocToUse)*64);
                int xAdjust = (int)((vWorldPosition.X - (int)vWorldPosition.X)*64);

                //I think this is needed for items that are grounded in space
                yAdjust += pActor.iVerticalOffsetFromBottomOfSprite;
                xAdjust += pActor.iHorizontalOffsetFromLeftOfTile;

                float drawLayer = 1.0f;
                if(bUseForcedDrawSortValue)
                {
                    // A forced base layer plus 0.01 for each drawSort step keeps the actors in a
                    // forced band in a fixed order among themselves.
                    drawLayer = fForcedDrawSortValue + (pActor.sprite.drawSort * 0.01f);
                }

                if(pActor.bChampionGlowEffect && !pActor.bInvisible )
                {
                    //fine, just give it this fSinTime!
                    DrawGlowyTileEffect(pActor, pActor.GetWorldPosition().X, pActor.GetWorldPosition().Y, pActor.spriteXVariance, pActor.bFacingRight, pActor.glowEffectTimer, pActor.glowEffectColor,  false, drawLayer);

                }

                DrawTile(pActor.iTexture, pActor.sprite, (int)(vWorldPosition.X), (int)(vWorldPosition.Y), xAdjust, yAdjust, pActor.spriteXVariance, pActor.bFacingRight, tintColor, drawLayer, pActor.bDrawOnlyBorder, pActor.spriteRotationRads);

                if(theGame.bDebugDrawCreatureAP && pActor is dmCreature)
                {
                    //uh.
                    Vector2 drawingHereAsIfItMattered;
                    drawingHereAsIfItMattered.X = (int)( (pActor.Location.X - fXScreenPosThisFrame)*fTileSizeThisFrame);
                    drawingHereAsIfItMattered.Y = (int)( (pActor.Location.Y - fYScreenPosThisFrame)*fTileSizeThisFrame);

                    DrawString(((dmCreature)pActor).iCurrentAP.ToString(), drawingHereAsIfItMattered, Color.Tomato);

                }
            }
            else
            {
                Vector2 drawingHereAsIfItMattered;
                drawingHereAsIfItMattered.X = (int)( (pActor.Location.X - fXScreenPosThisFrame)*fTileSizeThisFrame);
                drawingHereAsIfItMattered.Y = (int)( (pActor.Location.Y - fYScreenPosThisFrame)*fTileSizeThisFrame);

                //this is a character, so just drawn as a character
                spriteBatch.DrawString(fontDamage.font, pActor.drawChar, drawingHereAsIfItMattered, pActor.characterColor);
            }
        }

        public void DrawDropShadow(EvlatroSpriteFont font, string msg, Vector2 strLoc, byte alpha)
        {
            //some text effects run largely independent of the frame bougaloo, and as such, unless we are careful, we find that 
            //text drawn in FIFO order can drop shadows clipping into other things
            Color sColor = Color.Black;
            sColor.A = alpha;

            // The shadow sits at a fixed layer (0.10, or the forced value + 0.05) instead of
            // following drawing order, and is offset 2 pixels down and right.
            float drawLayer = bUseForcedDrawSortValue ? fForcedDrawSortValue + 0.05f : 0.10f;

            spriteBatch.DrawString(font.font, msg, new Vector2(strLoc.X+2, strLoc.Y+2), sColor, 0f, new Vector2(0,0), 1.0f, SpriteEffects.None, drawLayer);
            
        }
        public void DrawFloatingText(dmFloatingText fText)
        {
            Vector2 drawingHereAsIfItMattered;
            if(fText.bDrawInScreenSpace)
                drawingHereAsIfItMattered = fText.drawLoc;
            else
            {
                drawingHereAsIfItMattered.X = (int)( (fText.drawLoc.X - fXScreenPosThisFrame*fTileSizeThisFrame));
                drawingHereAsIfItMattered.Y = (int)( (fText.drawLoc.Y - fYScreenPosThisFrame*fTileSizeThisFrame) );
            }

            // Floating text forces its own layers: splash at 0.01, shadow at 0.02, text at 0.10.
            // The earlier value is put back afterwards, but the forced flag is always turned off,
            // even if it was on before.
            float tempStoreOFZL = fForcedDrawSortValue;
            fForcedDrawSortValue = 0.01f;
            bUseForcedDrawSortValue = true;

            if(fText.bDisplayCritSplash)
            {
                //We want to slam a firework explosion thing at the location, that passes the text by a bit. Text would be centered on the location.

                Rectangle drawMySplash = new Rectangle( (int)drawingHereAsIfItMattered.X - 32, (int)drawingHereAsIfItMattered.Y- 16, 64, 64);

                Vector2 strMeasure = fText.drawFont.MeasureString(fText.strMessage);
                float halfOfSome = strMeasure.X / 2.0f;

                // The splash is 64 pixels wide and shifted 32 to the left, then moved right by
                // half the text width, which centres it on the middle of the text.
                drawMySplash.X += (int)halfOfSome;

                DrawSpriteToScreenCoordinates(fText.critSprite, drawMySplash.X, drawMySplash.Y, drawMySplash.Width, drawMySplash.Height, false, fText.drawColor);
            }

            fForcedDrawSortValue = 0.02f;
            if(fText.bUseDropShadow)
            {
                this.DrawDropShadow(fText.drawFont, fText.strMessage, drawingHereAsIfItMattered, fText.drawColor.A);
            }
            //now come and draw the actual string itself, ooo.
            fForcedDrawSortValue = 0.10f;

            EvlatroSpriteFont storeFont = GetActiveFont();
            // The active font is swapped so DrawString measures with the text's own font and its
            // spacing adjustment, then the previous font is restored.
            SetActiveFont(fText.drawFont);
            DrawString(fText.strMessage, drawingHereAsIfItMattered, fText.drawColor);
            SetActiveFont(storeFont);

            fForcedDrawSortValue = tempStoreOFZL;
            bUseForcedDrawSortValue = false;
        }

        public Vector2 DrawStringCentered(string str, Vector2 vCenter, Color drawColor, int forcedAlpha = -1)
        {
            //find the length of the string
            StringBuilder sbStripCodes = new StringBuilder();
            int len = CopyStringToChoppedStringArray(str);
            char ch;

            //measure the string to see how far over it has got to go
            for(int i=0; i< len; i++)
            {
                ch = choppedString[i];
                switch(ch)
                {
                    case '^': //code to toggle color
                        // Colour codes are two characters long and are skipped so the width used
                        // for centring includes only visible text.
                        i++;
                        break;
                    default:
                        sbStripCodes.Append(ch);
                        break;
                }
            }

            Vector2 strLen;
            strLen = activeFont.MeasureString(sbStripCodes.ToString());

            vCenter.X -= (strLen.X / 2);

            DrawString(str, vCenter, drawColor);

            return vCenter;
        } 

        //draw a turbo-long string that wraps around a certain length
        public int DrawWordWrappedString(string str, Vector2 startLoc, int xWrapPoint)
        {
            return DrawWordWrappedString(str, startLoc, xWrapPoint, false, -1);
        }
        public int DrawWordWrappedString(string str, Vector2 startLoc, int xWrapPoint, bool bPredictOnly, int forcedAlpha = -1)
        {
            // Null or empty text draws nothing and reports zero lines.
            if(str == null || str == "")
                return 0;

            Vector2 tHere = startLoc; //uh,
            int lineCount = 0;
            // The icon width accumulator is shared with DrawString, so it is cleared before the
            // first word is measured.
            iXModToStringFromCoinSprite = 0;
            int pageEnd = theGame.iReadMeLine + 24;

            string repTab = "     ";
            int iConfirmNewLine = 0;

            
            // Carriage returns and the "^n" code both become a newline followed by a space, so
            // Split(' ') leaves the newline at the end of its own word and the following text
            // starts a fresh word.
            str = str.Replace("\r", "\n ");
            str = str.Replace("^n", "\n ");

            string[] allWords = str.Split(' ');



            foreach(string s in allWords)
            {
                // Every word gets its trailing space back, which is measured and drawn with it, so
                // words stay apart after wrapping.
                string word = s + ' ';
                StringBuilder sbStripCodes = new StringBuilder();

                bool bForceNewLine = false;

                int len = CopyStringToChoppedStringArray(word);
                char ch;

                //find the length of the string, stripping the color codes
                for(int i=0; i< len; i++)
                {
                    ch = choppedString[i];
                    switch(ch)
                    {
                        default:
                            sbStripCodes.Append(ch);
                            break;
                        case '^':   //code to toggle color
                            i++;
                            break;
                        case '\n':
                            bForceNewLine = true;
                            // The newline is cut out of the word so it is neither measured nor
                            // drawn; the forced line break is applied only after the word has been
                            // placed.
                            word = word.Remove(i, 1);
                            len = CopyStringToChoppedStringArray(word);
                            // After the removal, word[i] is the character that followed the
                            // newline; the trailing space added to every word keeps that index in
                            // range, and i-- makes the loop examine it next.
                            ch = word[i];
                            i--;
                            // Two newline characters, counted across words, add one extra line to
                            // the count, so a blank line between paragraphs still advances
                            // lineCount for paging.
                            iConfirmNewLine++; //try to avoid fumbling over \n\n, for less clutter
                            if(iConfirmNewLine == 2)
                            {
                                iConfirmNewLine = 0;
                                lineCount++;
                            }
                            break;
                        case '\r':
                            bForceNewLine = true;
                            word = word.Remove(i, 1);
                            len = CopyStringToChoppedStringArray(word);
                            ch = word[i];
                            i--;
                            iConfirmNewLine++; //try to avoid fumbling over \n\n for less clutter
                            if(iConfirmNewLine == 2)
                            {
                                iConfirmNewLine = 0;
                                lineCount++;
                            }
                            break;
                        case '\t':
                            word = word.Remove(i, 1);
                            word = word.Insert(i, repTab);
                            len = CopyStringToChoppedStringArray(word);
                            ch = word[i];
                            i--;
                            break;
                    }
                }

                // Markup is expanded into words before measuring, which is what DrawString also
                // does before drawing, so the measured width matches the drawn width.
                string strTweak = dmUtilities.ConvertStringMarkupToWords(sbStripCodes.ToString());
                Vector2 strLen;
                strLen = activeFont.MeasureString(strTweak);
                // Icon widths recorded by the previous DrawString call are added here, then
                // cleared so they are not counted twice.
                strLen.X += iXModToStringFromCoinSprite;
                iXModToStringFromCoinSprite = 0;

                // A word that would pass xWrapPoint moves to a new line first; a single word wider
                // than the whole line is still drawn there and spills past it.
                if(tHere.X+strLen.X > xWrapPoint)
                {
                    tHere.X = startLoc.X;
                    tHere.Y += strLen.Y;
                    lineCount++;
                }

                //now draw it there, just as if we were using thet DRAWCHAR called from DrawString
                if(bUseSectionOfWordWrappedString)
                {
                    // In paged mode only lines from iReadMeLine through iReadMeLine + 24 are
                    // drawn, and Y is rebuilt from the line index so the visible page always
                    // starts at startLoc.Y.
                    if(lineCount >= theGame.iReadMeLine && lineCount <= pageEnd)
                    {
                        tHere.Y = startLoc.Y;
                        tHere.Y += (lineCount - theGame.iReadMeLine) * strLen.Y;
                        DrawString(word, tHere, currentLineDrawColor, false, forcedAlpha);
                    }
                }
                else
                {
                    if(!bPredictOnly)
                        DrawString(word, tHere, currentLineDrawColor, false, forcedAlpha);
                }

                // The DrawString call just made may have drawn coin or key icons; their width is
                // added now so the next word starts after them.
                strLen.X += iXModToStringFromCoinSprite;
                iXModToStringFromCoinSprite = 0;
                // Fonts with a spacing adjustment draw glyphs closer together than MeasureString
                // reports, so the advance is reduced to match.
                tHere.X += strLen.X - spriteFont_SpacingAdjustment;

                //calculate and move over by string length, also wrap
                if(bForceNewLine)
                {
                    tHere.X = startLoc.X;
                    tHere.Y += strLen.Y;
                    lineCount++;
                }
            }

            if(bUseSectionOfWordWrappedString)
            {
                // The paging flag lasts for a single call; callers must set it again before every
                // paged draw.
                bUseSectionOfWordWrappedString = false;

                // The scroll position is clamped to the text just measured: past the end it moves
                // to the last line, and it never goes below zero.
                if(theGame.iReadMeLine > lineCount)
                    theGame.iReadMeLine = lineCount - 1;

                if(theGame.iReadMeLine < 0)
                    theGame.iReadMeLine = 0;
            }


            // Returns the number of line breaks, forced or wrapped; with bPredictOnly set this
            // measures the text without drawing it.
            return lineCount;
        }

        /// <summary>
        /// Copies the string into the shared choppedString buffer and adds a '\0' after it, so the
        /// buffer must hold at least Length + 1 characters. Every call overwrites the previous
        /// contents, which is why callers copy again after editing their string.
        /// </summary>
        public int CopyStringToChoppedStringArray(string str)
        {
            int len = str.Length;
            for(int i=0; i< len; i++)
            {
                choppedString[i] = str[i];
            }

            choppedString[len] = '\0';
            return len;
        }


        public Vector2 MeasureStringWithJive(string str, SpriteFont font, float fJiveSpacing)
        {
            Vector2 vReturnVector;
            vReturnVector = font.MeasureString(str);
            // Each character is drawn fJiveSpacing pixels closer together, so the total width
            // shrinks by fJiveSpacing × Length.
            vReturnVector.X -= fJiveSpacing * str.Length;

            return vReturnVector;
        }
        public Vector2 DrawString(string str, Vector2 loc, Color drawColor)
        {
            //this version of drawstring is for drawing to the main dungeon window
            return DrawString(str, loc, drawColor, false, -1);
        }
        //draws a string to the view window with the color markup and everything,
        //does not wrap long string, it just leaves this to the 
        // Returns the size drawn: the pen's advance (icons included) by the font's height.
        public Vector2 DrawString(string str, Vector2 loc, Color drawColor, bool bRightJustified, int forcedAlphaValue)
        {
            //draw the string left to right, with in-place strings to change it so that it will display flavorful colors and symbols
            //the flavor will show up for a few words, and then the color and sprite will update to say:
            //this ^ttext^ has ^2colory^ colors in it

            if(str == null)
                return Vector2.Zero;

            //replace symbolomitter characters, if they are in the string. Whee
            str = dmUtilities.ConvertStringMarkupToWords(str);

            int codeCounter;
            if(bRightJustified)
            {
                //spacing - loop here to measure the length of the string.
                //BUT now, measure the string without the special character codes effecting it
                codeCounter = 0;
                for(int i=0; i< str.Length; i++)
                {
                    if(str[i] == '^')
                        i++;
                    else
                    {
                        codeCounter += (int)activeFont.MeasureString(str[i].ToString()).X;
                        codeCounter -= (int)spriteFont_SpacingAdjustment;
                    }
                }

                // The string is moved left by its width without the codes, so loc becomes the
                // right edge of the text; icon widths are not included in this width.
                loc.X -= codeCounter;
            }

            float fStartX = loc.X;
            //might force the alpha value down?
            if(forcedAlphaValue > 0)
            {
                // The colour is premultiplied: with a forced alpha of 128, RGB is scaled by about
                // 0.5 and A is set to 128, which keeps alpha blending consistent.
                drawColor.A = (byte)forcedAlphaValue;

                float b = forcedAlphaValue / 255.0f;
                drawColor.R = (byte)(drawColor.R * b);
                drawColor.G = (byte)(drawColor.G * b);
                drawColor.B = (byte)(drawColor.B * b);
            }

            int len = CopyStringToChoppedStringArray(str);
            char ch;
            for(int i=0; i< len; i++)
            {
                ch = choppedString[i];
                switch(ch)
                {
                    // A tab becomes five spaces. The buffer is copied again and i-- looks at the
                    // same position again, which now holds a space.
                    case '\t': //time to change our tab from a character into a character string
                        str = str.Remove(i, 1);
                        str = str.Insert(i, "     ");
                        i--;

                        len = CopyStringToChoppedStringArray(str);
                        continue;

                        
                    // "^x" is a two-character code. Colour letters change drawColor; "^K" draws a
                    // key cap with the following character on it; "^A1" to "^A6" draw attack
                    // icons; "^c", "^s" and "^g" draw coin icons. Codes that are not recognised
                    // fall through, and the code letter itself is drawn as text.
                    case '^': //code to toggle color, advance by two and change the color while ignoring the code
                        i++;
                        if(i < len)
                        {
                            bool bCheckResult = ChangeStringDrawColor(choppedString[i], ref drawColor);
                            if(bCheckResult)
                                continue;
                            else
                            {
                                //here is 2019 where we realized C# left us at a massive disadvantage by not letting us do the same drawing code we wanted without
                                //setting a cascade of special cases that only worked in this function which we wanted special handling now
                                string spriteName = null;
                                int spritePushBy = 10;
                                int spriteUseSize = 64;

                                //hack
                                if(choppedString[i] == 'K')
                                {
                                     spriteName = "ui_keyboard_key";

                                    this.DrawSpriteToScreenCoordinates(GetSpriteByName(spriteName), (int)(loc.X), (int)(loc.Y) - 6, 48, 48, false);
                                    
                                    i++;
                                    // The key label is drawn with a recursive call, which uses
                                    // White and takes none of the current line colour.
                                    DrawString(choppedString[i].ToString(), new Vector2((int)loc.X + 14, loc.Y), Color.White);
                                    loc.X += 50;
                                    // Icon advances are added to iXModToStringFromCoinSprite
                                    // because MeasureString on the text without codes cannot see
                                    // them; word wrapping reads and clears this value.
                                    iXModToStringFromCoinSprite += 50;
                                    continue;
                                }
                                else if(choppedString[i] == 'A') //un-hack. cool push/replace
                                {
                                    i++;

                                    //we can throw square hooks into a round hole now
                                    switch(choppedString[i])
                                    {
                                        case'1':
                                            spriteName = "ui_attack_dodge";
                                            break;
                                        case'2':
                                            spriteName = "ui_attack_parry";
                                            break;
                                        case'3':
                                            spriteName = "ui_attack_block";
                                            break;
                                        case'4':
                                            spriteName = "ui_attack_armor_01";
                                            break;
                                        case'5':
                                            spriteName = "ui_attack_armor_02";
                                            break;
                                        case'6':
                                            spriteName = "ui_attack_armor_03";
                                            break;
                                    }

                                    //backwards compat
                                    spriteUseSize = 32;
                                    spritePushBy = 64;
                                }

                                
                                if(choppedString[i] == 'c') //now a shifty icon works like other icon values
                                {
                                    // Nyala18 uses the small coin sprite and a 14-pixel advance;
                                    // every other font uses the large sprite and a 22-pixel
                                    // advance.
                                    if(this.activeFont != this.fontNyala18)
                                    {
                                        spriteName = "single_copper_font_large";
                                        spritePushBy = 22;
                                    }
                                    else
                                    {
                                        spriteName = "single_copper_font";
                                        spritePushBy = 14;
                                    }
                                    
                                }
                                else if(choppedString[i] == 's')
                                {
                                    if(this.activeFont != this.fontNyala18)
                                    {
                                        spriteName = "single_silver_font_large";
                                        spritePushBy = 22;
                                    }
                                    else
                                    {
                                        spriteName = "single_silver_font";
                                        spritePushBy = 14;
                                    }
                                    
                                }
                                else if(choppedString[i] == 'g')
                                {
                                    if(this.activeFont != this.fontNyala18)
                                    {
                                        spriteName = "single_gold_font_large";
                                        spritePushBy = 22;
                                    }
                                    else
                                    {
                                        spriteName = "single_gold_font";
                                        spritePushBy = 14;
                                    }
                                    
                                }


                                if(spriteName != null)
                                {
                                    //eh
                                    DrawSpriteToScreenCoordinates(GetSpriteByName(spriteName), (int)(loc.X), (int)(loc.Y), 64, spriteUseSize, false);
                                    loc.X += spritePushBy;
                                    iXModToStringFromCoinSprite += spritePushBy;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            //oops?
                            i--;
                        }
                        break;
                }

                m_drawStringChar = ch.ToString();
                Vector2 charLen;
                charLen = activeFont.MeasureString(m_drawStringChar);

                if(bForceDropShadows)
                    if(spriteFont_SpacingAdjustment == 0)       //text that smooshes will clip shadows and look dumb. filter out the shadows then.
                        DrawDropShadow(activeFont, m_drawStringChar, loc, drawColor.A);

                spriteBatch.DrawString(activeFont.font, m_drawStringChar, loc, drawColor);
                loc.X += charLen.X - spriteFont_SpacingAdjustment;
            }
            return new Vector2(loc.X - fStartX, activeFont.font.LineSpacing);
        }//draw a string

        public bool ChangeStringDrawColor(char chSelect, ref Color drawColor)
        {
            //handy for ^* stuff in strings, it will change the color we're using judging by this letter

            Color storeColor = drawColor;
            float f = (float)drawColor.A / 255.0f;
            
            switch(chSelect)
            {
                case '0':
                    drawColor = Color.Black;
                    break;
                case '1':
                    drawColor = Color.Red;
                    break;
                case '2':
                    drawColor = Color.LightGreen;
                    break;
                case '3':
                    drawColor = EvlatroColor.Yellow;
                    break;
                case '4':
                    drawColor = Color.Blue;
                    break;
                case '5':
                    drawColor = EvlatroColor.Cyan;
                    break;
                case '6':
                    drawColor = Color.Pink;
                    break;
                case '7':
                    drawColor = Color.White; //was MintCream
                    break;
                case '8':
                    drawColor = Color.Gray;
                    break;
                case '9':
                    drawColor = Color.MediumPurple;
                    break;
                case 'p':
                    drawColor = Color.GreenYellow;
                    break;
                case 'l':
                    //Realtime seconds breh
                    float temp = (float)Math.Sin( (theGame.dTotalGameSeconds ) * 6.28f);
                    // The sine runs at one cycle per game second, moving red and green between -32
                    // and +32 around 223 and 184. Math.Min caps the top at 255, but the result is
                    // cast to byte, so nothing stops a value from wrapping.
                    drawColor.R = (byte)Math.Min(223+(int)(32.0f*temp), 255);
                    drawColor.G = (byte)Math.Min(184+(int)(32.0f*temp), 255);
                    drawColor.B = (byte)Math.Min(0+(int)(00.0f*temp), 255);
                    break;
                case 'o':
                    drawColor = EvlatroColor.Orange;
                    break;
                case '+':
                    drawColor.R = (byte)Math.Min(drawColor.R + 0x10, 255);
                    drawColor.G = (byte)Math.Min(drawColor.G + 0x10, 255);
                    drawColor.B = (byte)Math.Min(drawColor.B + 0x10, 255);
                    break;
                case '-':
                    drawColor.R = (byte)Math.Max(drawColor.R - 0x10, 0);
                    drawColor.G = (byte)Math.Max(drawColor.G - 0x10, 0);
                    drawColor.B = (byte)Math.Max(drawColor.B - 0x10, 0);
                    break;
                case 'S':
                    drawColor.R = 195;
                    drawColor.G = 179;
                    drawColor.B = 205;
                    break;
                case 'D':
                    // 'D' returns to the colour stored by the last successful colour code, so a
                    // colour can carry from one line of text to the next.
                    drawColor = this.currentLineDrawColor;
                    break;

                default:
                    // Returning false tells DrawString that this letter is not a colour and may be
                    // an icon code.
                    return false;
            }

            //force the alpha back down if that was requested
            if(bLockStringColor)
            {
                // While bLockStringColor is set, every colour code except orange is still consumed
                // but leaves the colour unchanged.
                if(chSelect != 'o')     //let orange through as bleed alpha, mostly debug purposes - hey, orange is full value.. hmm?
                {
                    drawColor = storeColor;
                    return true;
                }
            }
            
            // The new colour is scaled by the alpha of the colour it replaces, so faded text stays
            // faded after a colour code; at alpha 128, Red comes out at about half strength.
            drawColor *= f  ;

            //store the most recent draw color to allow persistence of color values through lines of text together
            currentLineDrawColor = drawColor;

            return true;//idk what this returns what
        }

        public void SetActiveFont(EvlatroSpriteFont f)
        {
            activeFont = f;
            // The spacing adjustment must follow the active font, since both measuring and drawing
            // subtract it for every glyph.
            spriteFont_SpacingAdjustment = GetFontSpacingAdjustment(activeFont);
        }

        public int GetFontSpacingAdjustment(EvlatroSpriteFont ssf)
        {
            if(ssf == fontNyala18)
                return 4;
            else if(ssf == fontNyala24)
                return 4;
            else if(ssf == fontNyala30)
                return 5;
            else if(ssf == fontNyala48)
                return 5;
            else if(ssf == fontXarHighlight30)
                return 4;
            else if(ssf == fontXarNormal30)
                return 4;
            else if(ssf == fontStatsNumbers)
                return 4;
            else if(ssf == fontStatsTextOutline)
                return 4;
            else if(ssf == fontStatsText)
                return 4;
            return 0;
        }

        public void DrawShiftArrows()
        {
            //draw the 4-direction indicator sprite over dungeonMans and make him stand out

            dmHero heroThis = theGame.dungeonMans;


            int drawHereAsThoughItMattered_X = (int)((heroThis.smoothMovement.vCurrentPosition.X - (fXScreenPosThisFrame)) * fTileSizeThisFrame);
            int drawHereAsThoughItMattered_Y = (int)((heroThis.smoothMovement.vCurrentPosition.Y - (fYScreenPosThisFrame)) * fTileSizeThisFrame);

            this.DrawSpriteToScreenCoordinates(GetSpriteByName("ui_shift_move"), drawHereAsThoughItMattered_X-16, drawHereAsThoughItMattered_Y-16, 96, 96, false);
                
        }



        //all of these use a slightly altered version of DrawTile() for effects such as the drop shadow and shimmering
        //border, and whatnot
        public void DrawShimmeringBorderAroundActor(dmActor a, float xLocation, float yLocation, int iXVariance, int iPulseBonus, bool bReversed, Color drawColor)
        {
            dmSprite sprite = a.sprite;


            // The border grows by a random 5 to 7 pixels plus iPulseBonus on each side, chosen
            // again every frame, which makes it shimmer.
            int totalX = dmUtilities.RollDice("1d3+4") + iPulseBonus;
            int totalY = dmUtilities.RollDice("1d3+4") + iPulseBonus;

            int drawHereAsThoughItMattered_X = (int)( (xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame);
            int drawHereAsThoughItMattered_Y = (int) ( (yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame);


            //Height correction
            //I think this is needed for items that are grounded in space
            drawHereAsThoughItMattered_Y += (a.iVerticalOffsetFromBottomOfSprite);

            screenPosRect.X = drawHereAsThoughItMattered_X - totalX;
            // Sprites are aligned to the bottom of the 64-pixel tile: taller sprites extend upward
            // from it.
            screenPosRect.Y = drawHereAsThoughItMattered_Y + 64 - sprite.Height - totalY;
            screenPosRect.Width = sprite.Width;
            screenPosRect.Height = sprite.Height;
            screenPosRect.Width += totalX * 2;
            screenPosRect.Height += totalY * 2;

            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;
            textureRect.X += sprite.Width * iXVariance;  //x-variance
            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            drawColor *= (float)(dmUtilities.RandomDouble() * 0.2) + 0.8f;

            if(bReversed)
            {
                // A flip is done by moving the source rectangle's X by 64 and making its width
                // negative, which assumes a 64-pixel-wide sprite.
                textureRect.X += 64;
                textureRect.Width *= -1;
            }

            float drawLayer = 1.0f;
            if(bUseForcedDrawSortValue)
            {   
                drawLayer = 0.99f;
            }

            //Define a color mask and draw that particular rect will - it needs to use the shader that is in use when sprite batch was called in begins
            

            Vector2 vecEffectDir = new Vector2(0f, 0f);

            spriteBatch.Draw(m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0f, vecEffectDir, SpriteEffects.None, drawLayer);
        }

        public void DrawGlowyTileEffect(dmActor a , float xLocation, float yLocation, int iXVariance, bool bReversed, float fSinVal, Color drawColor, bool bMagic, float depthLayer)
        {
            dmSprite sprite = a.sprite;

            depthLayer += 0.002f;
            float iPulseWidth = bMagic ? 8 : sprite.ScreenWidth * 0.2f;
            float iPulseHeight = bMagic ? 8 : sprite.ScreenHeight * 0.2f;

            int drawHereAsThoughItMattered_X = (int)( (xLocation - fXScreenPosThisFrame) * fTileSizeThisFrame);
            int drawHereAsThoughItMattered_Y = (int) ( (yLocation - fYScreenPosThisFrame) * fTileSizeThisFrame);

            // Sine of fSinVal × 2π: a phase of 0.25 gives full expansion, 0.75 gives full shrink.
            // The width change is centred by moving left by half of extendWidth.
            float multiply = (float)Math.Sin(fSinVal * Math.PI * 2);
            int extendWidth = (int)(multiply * iPulseWidth);

            //slide over half to keep this from sliding about
            drawHereAsThoughItMattered_X += 32 - (int)(sprite.ScreenWidth * 0.5f) - (int)(extendWidth * 0.5f);
            // Height grows by between 0 and 2 × iPulseHeight, and Y moves up by the same amount,
            // so the bottom edge stays fixed.
            drawHereAsThoughItMattered_Y -= (int)(iPulseHeight + multiply * iPulseHeight);


            //Height correction
            //I think this is needed for items that are grounded in space
            drawHereAsThoughItMattered_Y += (a.iVerticalOffsetFromBottomOfSprite);
            drawHereAsThoughItMattered_Y += 64 - sprite.ScreenHeight;

            screenPosRect.X = drawHereAsThoughItMattered_X;
            screenPosRect.Y = drawHereAsThoughItMattered_Y;
            screenPosRect.Width = sprite.ScreenWidth;
            screenPosRect.Width += extendWidth;
            screenPosRect.Height = sprite.ScreenHeight;
            screenPosRect.Height += (int)(iPulseHeight + multiply * iPulseHeight);

            textureRect.X = sprite.xLoc;
            textureRect.Y = sprite.yLoc;
            textureRect.X += sprite.Width * iXVariance;  //x-variance
            textureRect.Width = sprite.Width;
            textureRect.Height = sprite.Height;

            if(bReversed)
            {
                textureRect.X += sprite.Width;
                textureRect.Width *= -1;
            }

            //Define a color mask and draw that particular rect will - it needs to use the shader that is in use when sprite batch was called in begins
            Vector2 vecEffectDir = new Vector2(0f, 0f);
            spriteBatch.Draw(m_ListOfTextures[sprite.iTextureID].Texture, screenPosRect, textureRect, drawColor, 0f, vecEffectDir, SpriteEffects.None, depthLayer);
        }
        
        /***************************
         * Terrain tile drawing external to the view window - in the console or any window or whatnot. calls are forced to the lowest draw layer
         * this should be the map draw for the console we're drawing in 
         */
        public void DrawTerrainTextureToScrenCoordinates(int iTexture, Rectangle screenPosRect, Rectangle textureRect, float drawSortValue, Color _drawColor)
        {

            Color drawColor = _drawColor;
            // While a menu is open, terrain is drawn in one fixed tint and the given colour is
            // ignored.
            if(bMenuActive)
                drawColor = new Color(224, 168, 148);

            Vector2 effectsDirection = new Vector2(0f, 0f);

            spriteBatch.Draw(m_ListOfTextures[iTexture].Texture, screenPosRect, textureRect, drawColor, 0f, effectsDirection, SpriteEffects.None, drawSortValue);
        }
    }
}
