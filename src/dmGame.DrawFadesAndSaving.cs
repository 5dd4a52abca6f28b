/*
 * Renders each frame in a fixed order: world terrain and actors row by row, then effects, the
 * targeting highlight, mode panels, HUD text, UI frames and the mouse. It also drives the screen
 * fade, the scripted sequences and the writing of save files. Fades work as a small state machine:
 * StartFadeToBlack or StartFadeUpFromBlack set fadeState and the two timers, UpdateFade advances
 * them by frameDeltaTime and sets the renderer's fade color, and OnFadeFinished acts on
 * eventOnFade when a fade lands. Saves are XML under the slot's save directory, and actor and hero
 * files are first written as .tempsave and then moved over the .xml by TryToCopyAndSave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Returns early for menus and world generation. Otherwise it draws the world in the batch
        /// begun by BeginDrawFrame and ends that batch before the UI. It then opens short batches
        /// of its own for HUD text, UI frames and monster borders. base.Draw is called on every
        /// path.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // The reading covers the time since the previous Reset/Start. When the previous Draw
            // reached its Stop at the end, that is just its drawing time. The early returns leave
            // the timer running, so the next reading also includes the gap between frames.
            lastDebugRenderMS = (int)debugRenderTimer.ElapsedMilliseconds;
            debugRenderTimer.Reset(); debugRenderTimer.Start();

            //start by asuming we want no forced sort-value even when we draw actors.
            theRenderer.bUseForcedDrawSortValue = false;

            // Menus and the data cruncher draw only an optional dialog box here, and the world and
            // HUD are skipped entirely.
            if (bShowMainMenu || bShowDataCruncher)
            {
                if (bDialogBoxMode) theRenderer.DrawDialogBox(this);
                base.Draw(gameTime);
                return;
            }

            if (bGameNotLoadedYet)
            {
                // Counts down in milliseconds, so a 0.016 s frame removes 16 ms.
                iJokeMessageTimeRemaining -= (int)(frameDeltaTime * 1000.0f);
                if (iJokeMessageTimeRemaining < 0)
                {
                    // Adds rather than sets, so any overshoot below zero is carried into the next
                    // interval of 3000 plus RandomInt() % 6000 ms. Only the first line of the
                    // generation messages is replaced.
                    iJokeMessageTimeRemaining += 3000 + (dmUtilities.RandomInt() % 6000);
                    if (strWorldGenMessages != null)
                    {
                        strWorldGenMessages[0] = dmUtilities.RollOnTable("comedy_loading_message");
                    }
                }

                // The message array is passed on unchanged every frame, even when it is null and
                // no joke line was set.
                theRenderer.UpdateScreenDuringFrameChokingGeneration(strWorldGenMessages);
                base.Draw(gameTime);
                return;
            }

            //find where the upper left corner tile of the screen is.
            int iLeftTile = iXCenterScreenTile - ((int)theRenderer.fWindowXSize / 128);
            int iTopTile = iYCenterScreenTile - ((int)theRenderer.fWindowYSize / 128);

            // Shake is skipped entirely when the option is off, even while camShakeTime is
            // positive. Each random offset lies between -0.5 and 0.5.
            if (camShakeTime > 0.0 && option_screenShake)
            {
                double fXDelta = -0.5 + rand.NextDouble();
                double fYDelta = -0.5 + rand.NextDouble();
                theRenderer.BeginDrawFrame(iXCenterScreenTile - kMaxInventoryTabs, iYCenterScreenTile - 5, 64.0f, fXDelta, fYDelta,
                    dungeonMans.iCurrentFloor - 1);
            }
            else
            {
                theRenderer.BeginDrawFrame(iLeftTile, iTopTile, 64.0f, 0.0, 0.0, (dungeonMans.iCurrentFloor - 1));
            }

            // Filled during the row loop and drawn last, in an edge-only batch after all the UI,
            // so those monsters' borders show above the interface.
            List<dmMonster> MonstersToDrawOnTopOfborder = new List<dmMonster>();

            // Any nonzero blindness count skips the whole world pass, and only the renderer's
            // vertex effects are drawn, in the else branch.
            if (dungeonMans.iBlindnessCounter == 0)
            {
                if (dungeonMans.bIsInOverworld)
                {
                    //Render the probably huge field of grass underneath everything, so that each individual tile only needs to ever draw
                    //the edge transitions between grass and other shit and doesnt waste time with grass tile along with every other tile
                    theRenderer.DrawOverworldGrassBase(theCurrentLevel);
                }
                else
                {
                    //this may draw actors too?.
                    theRenderer.DrawTilesToScreen(theCurrentLevel);
                }

                //enable alpha now after drawing non-alpha terrain under overworld and dungeon terrain
                theRenderer.EnableSpriteAlpha(true, true);

                theRenderer.DrawTileAlphaInformationToScreen(theCurrentLevel);
                Vector2 vCameraPosition = theRenderer.GetCameraPosition();

                // The loop starts two tiles before the camera and runs the visible count plus 4 in
                // each direction. This leaves a two-tile margin on every side, so sprites
                // overlapping the screen edges are still drawn.
                int iCamX = (int)vCameraPosition.X - 2;
                int iCamY = (int)vCameraPosition.Y - 2;

                int iCurrentEntityIndex = 0;
                for (iCurrentEntityIndex = 0; iCurrentEntityIndex < allActors.Count; ++iCurrentEntityIndex)
                {
                    if (allActors[iCurrentEntityIndex].Location.Y >= iCamY) break;
                }

                // Every terrain pass and actor in the row loop gets a forced sort value. It steps
                // down 0.03 after a row's first terrain pass and 0.01 after its second, 0.04 per
                // row in all. With 11 visible rows the loop covers 15 rows and ends at 0.98 - 0.60
                // = 0.38.
                theRenderer.bUseForcedDrawSortValue = true;
                theRenderer.fForcedDrawSortValue = 0.98f;

                // x and y count the tiles right of and the rows below the camera position, and
                // only the monster border selection reads them.
                int x = 0; int y = 0;
                int iVisibleTilesX = (int)(theRenderer.fWindowXSize / 64.0);
                int iVisibleTilesY = (int)(theRenderer.fWindowYSize / 64.0);
                for (int cam_y = iCamY; cam_y < iCamY + iVisibleTilesY + 4; ++cam_y)
                {
                    // Each row is split in three: the first terrain pass for row cam_y, then the
                    // actors standing on row cam_y + 1, then the second pass for row cam_y. Those
                    // actors therefore sit between the two layers of the row above them.
                    theRenderer.DrawWorldTerrainPass(theCurrentLevel,cam_y, false);
                    theRenderer.fForcedDrawSortValue -= 0.03f;

                    for (int cam_x = iCamX; cam_x < iCamX + iVisibleTilesX + 4; ++cam_x)
                    {
                        // A null tile is skipped entirely, and x does not advance for it.
                        WorldTile pTile = theCurrentLevel.GetTile(cam_x, cam_y + 1);
                        if (pTile != null)
                        {
                            foreach (dmActor Actor in pTile.ContainedObjects())
                            {
                                Actor.DrawActor(this,theRenderer);
                                if (Actor is dmMonster)
                                {
                                    //ok, draw some fake borders around monsters that are high-threat!
                                    if(iVisibleTilesY - y < 4 && iVisibleTilesX - x < 5)
                                    {
                                        MonstersToDrawOnTopOfborder.Add(Actor as dmMonster);
                                    }
                                }
                            }

                            // Only non-null tiles at or right of the camera column are counted,
                            // and x resets at the end of each row.
                            if (cam_x >= vCameraPosition.X)
                            {
                                x++;
                            }
                        }
                    }

                    x = 0;
                    // y advances once per row at or below the camera row, whether or not that row
                    // had tiles.
                    if (cam_y >= vCameraPosition.Y)
                    {
                        y++;
                    }

                    theRenderer.DrawWorldTerrainPass(theCurrentLevel,cam_y, true);
                    theRenderer.fForcedDrawSortValue -= 0.01f;

                }

                theRenderer.bUseForcedDrawSortValue = false;

                //if we are in overworld, draw some actors while these two "layers" are both drawn so that player can be seen behind mountain edges
                //NOTE: dunno if that is needed actually?!
                if (dungeonMans.bIsInOverworld)
                {
                    // Only heroes and gateways, subclasses included, are drawn in this pass, each
                    // with a forced sort value of 0.0, before the mountain tiles are drawn. The
                    // sort flags are set on every iteration, even for actors that are not drawn.
                    foreach (dmActor Actor in allActors)
                    {
                        theRenderer.bUseForcedDrawSortValue = true;
                        theRenderer.fForcedDrawSortValue = 0.0f;
                        //make sure bDontSortInCheapActorSpot is set to FALSE for ANY OBJECT THAT NEEDS TO BE SORTED IN
                        //THIS SPECIAL FAKE PASS before the mountains are drawn
                        if (Actor is dmHero || Actor is dmGateway)
                        {
                            Actor.DrawActor(this,theRenderer);
                        }
                    }

                    theRenderer.bUseForcedDrawSortValue = false;
                    // Mountain and forest-mountain tiles are drawn after the hero and gateways so
                    // their edges can cover them. Alpha is then re-enabled for the cutout layer.
                    theRenderer.DrawTilesToScreen(theCurrentLevel,TerrainType.TT_MOUNTAIN);
                    theRenderer.DrawTilesToScreen(theCurrentLevel,TerrainType.TT_FORESTMOUNTAIN);
                    theRenderer.EnableSpriteAlpha(true, true);

                    //Draw the overworld cutout layer.
                    //NOTE: this really has to be drawn after grass, and cannot be in the "alpha" call overhead.
                    theRenderer.DrawOverworldCutoutLayer();

                }
                else //do nice lighting for dungeon
                {
                    theRenderer.DrawNiceLightingForLos(theCurrentLevel);
                }

                // Shift arrows appear only while Shift is held and the mouse cursor is hidden.
                if(theInput.bShiftIsDown && theInput.bHideMouse)
                {
                    theRenderer.DrawShiftArrows();
                }

                //draw some vert effect stuffs.
                theRenderer.Draw(gameTime);

                theRenderer.bUseForcedDrawSortValue = false;

                theRenderer.EnableSpriteAlpha(true);
                // Only actors whose exact type is dmVertexParticleEmitter are drawn here, because
                // subclasses fail the GetType comparison. bSkipDrawingThisUpdate is cleared for
                // every actor each frame, so a skip set elsewhere lasts one frame.
                foreach (dmActor Actor in allActors)
                {
                    if (Actor.GetType() == typeof(dmVertexParticleEmitter) )
                    {
                        if (!Actor.bSkipDrawingThisUpdate) Actor.DrawActor(this, theRenderer);
                    }
                    Actor.bSkipDrawingThisUpdate = false;
                }

                // Exact type matches again, so particle effects, floating text and quad beams are
                // drawn after the emitters and not their subclasses.
                foreach (dmActor Actor in allActors)
                {
                    if (Actor.GetType() == typeof(dmParticleEffect) || Actor.GetType() == typeof(dmFloatingText) || Actor.GetType() == typeof(dmVertex_QuadBeam))
                    {
                        Actor.DrawActor(this, theRenderer);
                    }
                }

                // A raging hero gets an orange shimmering border at its world position, drawn
                // after all other world effects.
                if (dungeonMans.bIsRaging)
                {
                    theRenderer.DrawShimmeringBorderAroundActor(dungeonMans, dungeonMans.GetWorldPosition().X, dungeonMans.GetWorldPosition().Y,
                        0, 2, dungeonMans.bFacingRight, EvlatroColor.Orange);
                    theRenderer.bUseForcedDrawSortValue = false;
                }
            }
            else
            {
                //draw some vert effect stuffs when blind.
                theRenderer.Draw(gameTime);
            }

            

            // The highlight alpha is 127 + 127·sin(fWavePeriod·π), which ranges from 0 to 254. At
            // fWavePeriod 0.5 it is 254, and at 1.5 it is 0.
            if (targetingIcon != null)
            {
                float fXPos = targetingIcon.Location.X;
                float fYPos = targetingIcon.Location.Y;

                Color TileHighlight = new Color(255, 255, 255, 255);
                TileHighlight.A = (byte)(127.0f + (127.0f * Math.Sin(targetingIcon.fWavePeriod * Math.PI)));

                // While fErrorTime is positive, the highlight turns dark red (128, 0, 0) and
                // jitters by up to 0.05 in each direction every frame. Its alpha still follows the
                // wave.
                if (targetingIcon.fErrorTime > 0.0f)
                {
                    TileHighlight.G = 0;
                    TileHighlight.B = 0;
                    TileHighlight.R = 128;

                    fXPos += (float)(0.05 - (rand.NextDouble() * 0.1));
                    fYPos += (float)(0.05 - (rand.NextDouble() * 0.1));
                }

                theRenderer.DrawEffectInWorld(targetingIcon.sprite, fXPos, fYPos, 64,64, 0.0, TileHighlight);
            }

            // Closes the world batch opened by BeginDrawFrame, and everything below draws as UI.
            theRenderer.EndSpriteBatch();

            // Sequences advance here once per drawn game frame. Their timer does not run while
            // Draw returns early for menus or world generation.
            UpdateSongAndDance();

            if (InEditMode())
            {
                theRenderer.DrawLevelEditorInfo();
                if (bConsoleMode) theRenderer.DrawConsole(this,consoleMessages);
            }

            // bHideGameUI hides the mode panels, the location strip, the log and the quest
            // dialogs. It does not hide the feedback window, debug data, HUD labels, UI frames or
            // the mouse.
            if (bHideGameUI == false)
            {
                if (bAreaMapMode == false && bSelectPowerMode == false)
                {
                    // The message log is hidden whenever a targeting mode other than mouse look is
                    // active.
                    if (targetingIcon == null || dungeonMans.targetReason == TargetingReason.TR_MouseLook)
                    {
                        theRenderer.DrawTextWindow(gameTime, logMessages);
                    }
                }

                // Modes are checked in priority order, and only the first one set draws its panel.
                // Area map, power select and the in-game menu need every earlier mode off and
                // masteries not shown.
                if (bInventoryMode || bSelectInventoryItemForEffectMode)
                {
                    theRenderer.DrawEquipmentManager();
                    if (this.bDialogBoxMode)
                    {
                        theRenderer.DrawDialogBox(this);
                    }
                }
                else if (bShopMode)
                {
                    theRenderer.DrawShopInterface();
                }
                else if (bDrinkablesMode)
                {
                    theRenderer.DrawDrinkableInventory(this);
                }
                else if (bArmoryMode)
                {
                    dmArmory.DrawArmoryMenu();
                }
                else if (bMuseumItemMode)
                {
                    museumIdentifyItemsDialog.Draw();
                }
                else if (bMoveShardsMode)
                {
                    moveShardDialog.Draw();
                }
                else if (bSpendProofsMode)
                {
                    spendProofsDialog.Draw();
                }
                else if (bHelpMode)
                {
                    theRenderer.DrawHelpDialog();
                }
                else if (bQuestLogMode)
                {
                    theRenderer.DrawQuestLog(); // J opens the log (HandleQuestLogInput); nothing else draws it
                }
                else if(bOptionsMode)
                {
                    theRenderer.Dialog_Options();
                }
                else if (bShowMasteriesMode == false)
                {
                    if (bAreaMapMode)
                    {
                        theRenderer.DrawAreaMap(theCurrentLevel, dungeonMans.bIsInOverworld);
                    }
                    else if (bSelectPowerMode)
                    {
                        theRenderer.DrawPowerSelectMenu();
                    }
                    else if (bDrawMainInGameMenu)
                    {
                        theRenderer.DrawMainInGameMenu();
                    }
                }

                theRenderer.DrawLocationStrip();

                // Drawn after the mode panel and the location strip.
                if (this.bDialogBoxMode)
                {
                    theRenderer.DrawDialogBox(this);
                }

                // A quest giver's offer and turn-in (HandleQuestDialogInput answers them)
                if (bQuestAcceptDialogMode)
                {
                    theRenderer.DrawQuestAcceptDialog(this);
                }
                else if (bQuestTurnInDialogMode)
                {
                    theRenderer.DrawQuestTurninDialog(this);
                }

                // The how-many dialog is drawn whenever its mode is set, on top of whatever panel
                // is open.
                if(bGenericHowManyMode)
                {
                    genericHowManyDialog.Draw();
                }
            }

            if (this.bSendFeedbackMode)
            {
                theRenderer.DrawFeedbackWindow();
            }
            if (dungeonMans.bDebugMode)
            {
                DrawDebugGameData();
            }

            // Everything in this block is skipped in edit mode: version and FPS labels, targeting
            // window, UI frames, tooltip and monster borders. The mouse and gamepad icon below are
            // not skipped.
            if (InEditMode() == false)
            {
                theRenderer.BeginSpriteBatch();
                theRenderer.SetActiveFont(theRenderer.fontNyala18);
                wg2DRenderer theRef = theRenderer;
                // The labels sit 200 pixels in from the right edge of the window.
                float fXPos = (int)theRef.fWindowXSize - 200;
                string verstr = "DungeonmansEarlyAccess 1.4.1";
                theRef = theRenderer;
                theRef.DrawString(verstr, new Vector2(fXPos, 8.0f), Color.White);

                // FPS comes from the previous frame's render time rather than wall-clock frame
                // time, and is capped at 60. A 0 ms reading gives float infinity, which the cap
                // turns into 60. For example, 25 ms gives 40.
                float fFPS = 1000.0f / this.lastDebugRenderMS;
                if (fFPS > 60.0f)
                {
                    fFPS = 60.0f;
                }

                Color fpsColor = Color.White;
                // The thresholds get stricter in turn, so the last match wins: 40 is light yellow,
                // 20 yellow and 10 red.
                if (fFPS < 50.0f) fpsColor = Color.LightYellow;
                if (fFPS < 30.0f) fpsColor = Color.Yellow;
                if (fFPS < 15.0f) fpsColor = Color.Red;
                theRef = theRenderer;
                String FPSString = "FPSੳ " + fFPS.ToString("0.00");
                theRef.DrawString(FPSString, new Vector2(fXPos, 30.0f), fpsColor);

                theRenderer.EndSpriteBatch();

                if (bDebugShowTileRoomID || bDebugShowTileRoomDepth || bDebugShowTileWilderness)
                {
                    theRenderer.DebugDrawRoomIDsToScreen(theCurrentLevel,this);
                }

                if (targetingIcon != null)
                {
                    // For mouse look, the window appears only after the tile has been hovered over
                    // for more than half a second with no dialog box open. Other targeting reasons
                    // show it at once.
                    if (dungeonMans.targetReason == TargetingReason.TR_MouseLook &&!bDialogBoxMode && fTileMouseoverTimer > 0.5f)
                    {
                        theRenderer.DrawTargetingWindow();
                    }
                    else if (dungeonMans.targetReason != TargetingReason.TR_MouseLook)
                    {
                        theRenderer.DrawTargetingWindow();
                    }
                }

                theRenderer.BeginSpriteBatch();

                theUIFrames.Draw((float)m_dFrameTime);
                theUIFrames.DrawSlidingPanels((float)m_dFrameTime);

                theUIFrames.DrawBackpackUIButtons();
                theUIFrames.DrawTextWindowUIButtons();
                theUIFrames.DrawMapUIButton();

                theRenderer.EndSpriteBatch();

                if (bConsoleMode) theRenderer.DrawConsole(this,consoleMessages);

                if (mainTooltip != null && mainTooltip.bActive)
                {
                    mainTooltip.Draw((float)m_dFrameTime);
                }

                // The border pass is skipped while large overlays or the death sequence are up.
                // bDrawOnlyBorder is set just for this draw and cleared right after, so the next
                // frame's world pass draws the full sprite.
                if (bAreaMapMode == false && bInventoryMode == false && bHelpMode == false && bSelectInventoryItemForEffectMode == false && bPlayerDeadSongAndDanceStarted == false)
                {
                    theRenderer.BeginSpriteBatchEdge(); theRef = theRenderer;
                    foreach (dmMonster pMonster in MonstersToDrawOnTopOfborder)
                    {
                        pMonster.bDrawOnlyBorder = true;
                        pMonster.DrawActor(this, theRef);
                        pMonster.bDrawOnlyBorder = false;
                    }

                    theRenderer.EndSpriteBatch();
                }
            }

            // The mouse and gamepad icons are drawn last in every frame that gets this far, edit
            // mode included.
            theRenderer.DrawMouse();
            theRenderer.DrawGamepadIcon();


            theRenderer.FinishDrawRenderToWindow();

            base.Draw(gameTime);
            // Stopping here means the reading at the next Draw measures only this frame's drawing.
            debugRenderTimer.Stop();
        }

        /// <summary>
        /// A fade down starts its timer at the full duration and counts to zero, so the alpha 1 -
        /// timer/max goes from 0 to 1. If a fade down is already running or the screen is black, it
        /// restarts at timer 0.01 with a max of 10, which is alpha 0.999. That timer reaches zero
        /// after 0.01 s of frame time and fires OnFadeFinished again with the current eventOnFade.
        /// </summary>
        public void StartFadeToBlack(float fFadeTime)
        {
            if(fadeState == ScreenFadeState.fading_down_to_black || fadeState == ScreenFadeState.black)
            {
                Console.WriteLine("");
                fadeState = ScreenFadeState.fading_down_to_black;
                m_fMaxFadeTime = 10f;
                m_fFadeTimer = 0.01f;
                return;
            }

			fadeState = ScreenFadeState.fading_down_to_black;
			m_fMaxFadeTime = fFadeTime;
			m_fFadeTimer = fFadeTime;
		}

		/// <summary>
		/// Unless bForceStartAtBlack is set, a request made while already fading up or unfaded is
		/// ignored. Otherwise the timer starts at 0, which is alpha 1, and counts up to
		/// fFadeUpTime. With 2.0 s, the alpha is 0.75 after 0.5 s.
		/// </summary>
		public void StartFadeUpFromBlack(float fFadeUpTime, bool bForceStartAtBlack)
        {
            if(bForceStartAtBlack == false)
            {
                if (fadeState == ScreenFadeState.fading_up_from_black || fadeState == ScreenFadeState.no_fade)
                {
                    Console.WriteLine("");
                    return;
                }
            }

			fadeState = ScreenFadeState.fading_up_from_black;
			m_fMaxFadeTime = fFadeUpTime;
			m_fFadeTimer = 0;
		}

        public void UpdateFade()
        {
            switch(fadeState)
            {
                case ScreenFadeState.fading_up_from_black:

                    theRenderer.bFadeMode = true;
                    m_fFadeTimer += (float)frameDeltaTime;

                    if(m_fFadeTimer >= m_fMaxFadeTime)
                    {
                        theRenderer.bFadeMode = false;
                        fadeState = ScreenFadeState.no_fade;
                        // OnFadeFinished runs once per fade, on the frame the state changes. The
                        // black and no_fade cases never call it.
                        OnFadeFinished();
                    }

				break;

                case ScreenFadeState.fading_down_to_black:
					theRenderer.bFadeMode = true;
					m_fFadeTimer -= (float)frameDeltaTime;

					if (m_fFadeTimer <= 0.0f)
					{
						fadeState = ScreenFadeState.black;
						OnFadeFinished();
					}
				break;

                case ScreenFadeState.black:
					theRenderer.bFadeMode = true;
					// Black pins the alpha at 1 - 0/1 = 1 every frame until a fade up is started.
					m_fFadeTimer = 0.0f;
                    m_fMaxFadeTime = 1.0f;//fade time of 0 causes infinite loop. Just do 1.
				break;
                case ScreenFadeState.no_fade:
                    theRenderer.bFadeMode = false;
                break;
            }

			// Runs for every state. In no_fade the timer has reached or passed max, so the alpha
			// is zero or below while fade mode is off.
			theRenderer.fadeColor = new Color(0.0f, 0.0f, 0.0f, 1.0f - (m_fFadeTimer / m_fMaxFadeTime));
		}

        /// <summary>
        /// Acts on eventOnFade without clearing it, so the same event fires again on the next
        /// finished fade unless something changes it. wake_up_inn does this by switching it to
        /// resume_game.
        /// </summary>
        private void OnFadeFinished()
        {
            switch(this.eventOnFade)
            {
                case FadeEvents.resume_game:
                {
					this.gamePhase = GameTurnPhase.WaitForHeroAction;

				}
                break;

                case FadeEvents.start_new_game:
                {
                    this.gamePhase = GameTurnPhase.WaitForHeroAction;

					// EncroachedBy is called with the hero on every actor whose archetype is
					// npc_academy_headmaster, not just the first.
					foreach (dmActor actor in allActors)
					{
						if (actor.ArchetypeName == "npc_academy_headmaster")
						{
							actor.EncroachedBy(dungeonMans, this);
						}
					}
                }
                break;

                case FadeEvents.change_map:
                {
                    // The game is paused before ChangeMap runs.
                    this.gamePhase = GameTurnPhase.PauseGamePhase;
					ChangeMap();
				}
                break;

                case FadeEvents.create_new_overworld:
                {
                    // gamePhase is left as it was.
                    CreateNewOverworldButKeepAcademy();
                }
                break;

                case FadeEvents.wake_up_inn:
                {
					this.gamePhase = GameTurnPhase.PauseGamePhase;
                    // Chains a 2 s fade up whose end resumes the game, because eventOnFade becomes
                    // resume_game. The well-rested buff is added at once, while the screen is
                    // still black.
                    StartFadeUpFromBlack(2.0f, false);
                    this.eventOnFade = FadeEvents.resume_game;
					dungeonMans.AddNewStatusEffect("buff_well_rested", dungeonMans);
                }
                break;

                // Nothing happens here, so the screen stays black with no further event.
                case FadeEvents.show_death_screen:
                    break;
            }
        }

        /// <summary>
        /// Each call adds frameDeltaTime to the timer and calls the method for the current type
        /// every frame while the mode is on. new_town, new_non_dungeon_area and
        /// castle_commander_killed do nothing here, though the timer still advances.
        /// </summary>
        private void UpdateSongAndDance()
        {
            if(!bSongAndDanceMode)
                return;

            fSongAndDanceTimer += (float)frameDeltaTime;

            switch (currentSongAndDance)
            {
                case SongAndDanceType.new_dungeon:
                    {
                        SongAndDance_NewDungeon();
                    }
                    break;

                case SongAndDanceType.player_died:
                    {
                        SongAndDance_PlayerDied();
                    }
                    break;

                case SongAndDanceType.level_up:
                    {
                        SongAndDance_LevelUp();
                    }
                    break;

                case SongAndDanceType.castle_gate_down:
                    {
                        SongAndDance_CastleGateDown();
                    }
                    break;

                case SongAndDanceType.reveal_item:
                    {
                        SongAndDance_RevealItem();
                    }
                    break;

                case SongAndDanceType.new_town:
                case SongAndDanceType.new_non_dungeon_area:
                case SongAndDanceType.castle_commander_killed:
                    break;

                case SongAndDanceType.dungeon_boss_killed:
                    {
                        SongAndDance_DeadBoss();
                    }
                    break;

            }
        }

        /// <summary>
        /// Only one sequence runs at a time. While one is active, level_up and player_died go into
        /// the single nextQueuedSongAndDance slot, replacing anything already queued. Every other
        /// type is dropped.
        /// </summary>
        public void StartSongAndDance(SongAndDanceType sad)
        {
            if( bSongAndDanceMode)
            {
                if(sad == SongAndDanceType.level_up || sad == SongAndDanceType.player_died)
                {
                    nextQueuedSongAndDance = sad;
                }
                return;
            }

            bSongAndDanceMode = true;
            currentSongAndDance = sad;
            fSongAndDanceTimer = 0.0f;
        }

        /// <summary>
        /// Fades to black over 4 s with the game paused. On landing, wake_up_inn fades back up and
        /// then resumes the game.
        /// </summary>
        public void StartHeroRestAtInn()
        {
            StartFadeToBlack(4.0f);
            this.gamePhase = GameTurnPhase.PauseGamePhase;
			eventOnFade = FadeEvents.wake_up_inn;

		}

        /// <summary>
        /// Reports the tile under the mouse when the cursor is visible and over a tile, otherwise
        /// the hero's tile. The lines below it show the chambered power, the update actor count,
        /// timings and the camera, 22 pixels apart starting at (32, 32).
        /// </summary>
        public void DrawDebugGameData()
        {
            theRenderer.BeginSpriteBatch();
            WorldTile HeroTile = theCurrentLevel.GetTile(dungeonMans.Location);
            if (theInput.bHideMouse == false)
            {
                WorldTile MouseTile = theCurrentLevel.GetTile(theRenderer.GetLocValueFromScreenCoordinates(theInput.vMousePosition));
                if (MouseTile != null) HeroTile = MouseTile;
            }

            string blocksLOS = " ";
            if (HeroTile.BlocksLOS())
            {
                blocksLOS = "^1BlockLOS^7 ";
            }

            string tc = "| TexCoords: " + HeroTile.texCoords + " ";
            string str = "" + HeroTile.Location.X + ", " + HeroTile.Location.Y + " | " + HeroTile.iTerrain + " " + blocksLOS + tc + "Mouse: " + theInput.vMousePosition.X + ", " + theInput.vMousePosition.Y + " | TR " + dungeonMans.targetReason;

            wg2DRenderer theRef = theRenderer;
            Vector2 vPosition;
            vPosition.X = 32.0f; vPosition.Y = 32.0f;
            theRef.DrawString(str, vPosition, Color.White);
            vPosition.Y += 22.0f;
            theRef = theRenderer;
            if (dungeonMans.chamberedSpecialPower != null) 
            {
                str = "^3" + dungeonMans.chamberedSpecialPower.ArchetypeName + "^7";
            }
            else
            {
                str = "none";
            }
            theRef.DrawString(str, vPosition, Color.White);
            vPosition.Y += 22.0f;
            theRef = theRenderer;
            str = "" + allUpdateActors.Count;
            theRef.DrawString(str, vPosition, Color.White);


            vPosition.Y += 22.0f;
            theRef = theRenderer;
            str = "Render MS " + lastDebugRenderMS + "  | UpdateInput MS " + lastDebugUpdateUIInputMS + " | UpdateActor MS " + lastDebugUpdateActorsMS;
            theRef.DrawString(str, vPosition, Color.White);

            vPosition.Y += 22.0f;
            theRef = theRenderer;
            str = "" + theRenderer.GetCameraPosition() + " ࢱ ࢴ ॸ ϶ " + theRenderer.fCameraCurrentSpeed;
            theRef.DrawString(str, vPosition, Color.White);
            theRenderer.EndSpriteBatch();
        }

        protected void CheckForSaveGame(GameTime gameTime)
        {

        }

        protected void CheckForLoadWorldFile()
        {

        }

        /// <summary>
        /// Ends the asynchronous message box whose result is passed in, and reads no choice from
        /// it.
        /// </summary>
        void NoChoiceMsgBoxCallback(IAsyncResult result)
        {
            Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
        }

        /// <summary>
        /// Order: the game data file, then the actors (which also writes the hero file), then the
        /// current map, the gazetteer data and the settings.
        /// </summary>
        public void SaveAllGameData()
        {
            SaveGameData();
            SaveCurrentActors();
            SaveCurrentMap();
            SaveGazetteerData();

            WriteSettingsToDisk();
        }

        // NOTE: extremely similar to the xbox project version of this, except this one doesn't need to handle signin,
        //       since the only way to get here is already with a signed in user
        public RecordOfPlayerCharacter ValidateNewName(string NewName)
        {
            RecordOfPlayerCharacter curFile = dmGazetteer.GetRecordOfPlayerCharacter(NewName);
            return curFile;
        }

        // NOTE: as above, but dosen't need to hande deleted files like console has to.
        public bool ValidateLoadName(string LoadName)
        {
            // Treats the name as a directory path and returns true only when that directory
            // exists.
            if (!Directory.Exists(LoadName))
            {
                return false;
            }
            return true;
        }

        // NOTE: xbox version deletes hero data that is just chosen as the currently saved one so that it can be overwritten by the new character.
        //       This version, by contrast, deletes the *old hero* but that has to be DIFFERENT from the one just saved under the new name.
        private void DeleteHeroData()
        {
            // Recursively removes the current player's folder in the active world. That is the
            // same lowercased path that SaveGameData and SaveDungeonmansActor write into.
            string strSaveDir = dmUtilities.GetSaveDirectory(iSaveSlot);
            string levelDirectory = (strSaveDir + "worlds\\" + strActiveWorldName + "\\" + strPlayerName).ToLowerInvariant();

            if (Directory.Exists(levelDirectory))
            {
                Directory.Delete(levelDirectory, true);
            }
        }

        public void DeleteCurrentAcademy()
        {
            //delete the "Academy" folder in the save dir, where all the game data is saved
            string strSaveDir = dmUtilities.GetSaveDirectory(iSaveSlot);

            // Top-level files are deleted first, then the folder recursively. The folder is
            // recreated afterwards whether or not it existed.
            if(Directory.Exists(strSaveDir))
            {
                string[] files = Directory.GetFiles(strSaveDir);

                foreach(string file in files)
                {
                    File.Delete(file);
                }

                Directory.Delete(strSaveDir, true);
            }

            Directory.CreateDirectory(strSaveDir);      // recreate the directory, so we can write files to it later
            dmAudio.PlayUIFX("magic_purple_impact");
        }

        /// <summary>
        /// Clears slots 0 through 2 the same way, then deletes texmap.dat in the base directory.
        /// </summary>
        public void DeleteAllAcademies()
        {
            // go through saveslots
            for (int i = 0; i < 3; i++)
            {
                // delete the academy directory in each
                string strSaveDir = dmUtilities.GetSaveDirectory(i);

                if (Directory.Exists(strSaveDir))
                {
                    string[] files = Directory.GetFiles(strSaveDir);

                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(strSaveDir, true);
                }

                Directory.CreateDirectory(strSaveDir);
            }

            //extra: kill texmap.dat too so you can forget which tiles you explored. rip.
            File.Delete(dmUtilities.GetBaseDirectory() + "texmap.dat");
        }

        /// <summary>
        /// Opens with FileMode.Create, so an existing file is truncated. It makes up to 10 attempts
        /// 100 ms apart, and the 10th failure rethrows the last exception. The caller owns the
        /// stream and must close it.
        /// </summary>
        private System.IO.FileStream TryOpenFileForSave(string fileName)
        {
			System.IO.FileStream theStream = null;
			bool done = false;
			int iTries = 0;
			while (!done)
			{
				try
				{
					theStream = new
					System.IO.FileStream(fileName,
					System.IO.FileMode.Create);

					done = true;
				} //try
				catch
				{
					if (++iTries >= 10)
						throw;
					Thread.Sleep(100);
				}//catch
			} //while

            return theStream;
        }

        /// <summary>
        /// Writes four elements in a fixed order. LoadGameData reads them back by position rather
        /// than by name, so the order here and there must match.
        /// </summary>
        private void SaveGameData()
        {
            string strSaveDir = dmUtilities.GetSaveDirectory(iSaveSlot);

            string currentLevelDir = (strSaveDir + "worlds\\" + strActiveWorldName + "\\" + strPlayerName).ToLowerInvariant();
            string deletingDirectoryName = currentLevelDir + "\\" + strPlayerName + "_save.xml";

            if (!Directory.Exists(currentLevelDir))
            {
                Directory.CreateDirectory(currentLevelDir);		// Create new directory if necessary
            }



            AddStringToConsole("" + deletingDirectoryName);
            

            // Writes straight to the final file, with no temporary file, unlike the actor and hero
            // saves.
            System.IO.FileStream SaveFile = TryOpenFileForSave(deletingDirectoryName);
            XmlWriter theWriter = XmlWriter.Create(SaveFile);

            theWriter.WriteStartElement("gamedata");

            theWriter.WriteElementString("GameVersion",((int)(GameVersion)).ToString());
            theWriter.WriteElementString("levelSaveName", theCurrentLevel.saveName);

            theWriter.WriteElementString("lastoverworld_locationX", lastOverworldPosition.X.ToString());
            theWriter.WriteElementString("lastoverworld_locationY", lastOverworldPosition.Y.ToString());

            theWriter.WriteEndElement();
            theWriter.Close();

            SaveFile.Close();
        }

        /// <summary>
        /// Reads the file SaveGameData writes for the same slot, world and player. When that file
        /// is absent it returns false and leaves outLevelName and lastOverworldPosition unchanged.
        /// </summary>
        private bool LoadGameData(string strGameToLoad, ref string outLevelName)
        {
            string sSaveDir = dmUtilities.GetSaveDirectory(iSaveSlot);

            string currentLevelDir = (sSaveDir + "worlds\\" + strActiveWorldName + "\\" + strPlayerName).ToLowerInvariant();
            string deletingDirectoryName = currentLevelDir + "\\" + strPlayerName + "_save.xml";

            if (File.Exists(deletingDirectoryName))
            {

                FileStream LoadFile = new FileStream(deletingDirectoryName, FileMode.Open);
                XmlReader theReader = XmlReader.Create(LoadFile);

                theReader.ReadStartElement();

                int iDungeonmansVersion = theReader.ReadElementContentAsInt();

                outLevelName = theReader.ReadElementContentAsString();

                lastOverworldPosition.X = theReader.ReadElementContentAsInt();
                lastOverworldPosition.Y = theReader.ReadElementContentAsInt();

                theReader.ReadEndElement();
                theReader.Close();

                LoadFile.Close();
            }
            else
            {
                return false;	// Or else we'll just find our own random level anyhow...doh!
            }
            return true;
        }

        /// <summary>
        /// realsavename is the final file and fileName the temporary one: it deletes the final
        /// file, copies the temporary one over it, then deletes the temporary one. Each step gets
        /// up to 10 attempts a second apart and rethrows on the 10th failure, leaving earlier steps
        /// done. File.Delete does not throw for a missing file, so a first save goes through.
        /// </summary>
        private void TryToCopyAndSave(string realsavename, string fileName)
        {
			bool done = false;
			int iTries = 0;

			while (!done)
			{
				try
				{
						File.Delete(realsavename);
					done = true;
				} //try
				catch
				{
					if (++iTries >= 10)
						throw;
					Thread.Sleep(1000);
				}//catch
			} //while

			done = false;
			iTries = 0;
			while (!done)
			{
				try
				{
					File.Copy(fileName, realsavename);
					done = true;
				} //try
				catch
				{
					if (++iTries >= 10)
						throw;
					Thread.Sleep(1000);
				}//catch
			} //while

			done = false;
			iTries = 0;

			while (!done)
			{
				try
				{
					File.Delete(fileName);
					done = true;
				} //try
				catch
				{
					if (++iTries >= 10)
						throw;
					Thread.Sleep(1000);
				}//catch
			} //while
		}
        /// <summary>
        /// Writes every actor in allActors without bDontSave into one file per level. The file is
        /// named from the level's saveName in the world folder, not the player folder. The hero is
        /// sent to its own file through SaveDungeonmansActor while this writer stays open.
        /// </summary>
        private void SaveCurrentActors()
        {
            //save any actor that's in the active list, in order to add it to our save folder in the actors subfolder
            string sSaveDir = dmUtilities.GetSaveDirectory(iSaveSlot);

            string currentLevelDir = sSaveDir + "worlds\\" + strActiveWorldName + "\\" + theCurrentLevel.saveName;
            string strSaveFile = currentLevelDir + "_actors.tempsave";
            strSaveFile = strSaveFile.ToLowerInvariant();
            string strFinalSaveFile = strSaveFile.Replace(".tempsave", ".xml");

            AddStringToConsole("Ɲ ͯ ࢴ ࠹ Ģ " + strSaveFile);

            System.IO.FileStream SaveFile = new System.IO.FileStream(strSaveFile, System.IO.FileMode.Create);
            XmlWriter theWriter = XmlWriter.Create(SaveFile);

            theWriter.WriteStartElement("dungeonmans_save");

            theWriter.WriteElementString("ActorVersion", ((int)(ActorVersion)).ToString());

            foreach (dmActor Entity in allActors)
            {
                if (!Entity.bDontSave)
                {
                    if (Entity == dungeonMans)
                    {
                        SaveDungeonmansActor();
                    }
                    else
                    {
                        // Each entry's element name joins the archetype and the id, and both are
                        // repeated as child elements before the actor's own data.
                        theWriter.WriteStartElement("Object" + Entity.ArchetypeName + "_" + Entity.m_id);
                        theWriter.WriteElementString("m_id", Entity.m_id.ToString());
                        theWriter.WriteElementString("archetype", Entity.ArchetypeName);
                        Entity.WriteToSaveGame(theWriter);
                        theWriter.WriteEndElement();
                    }
                }
            }

            theWriter.WriteEndElement();
            theWriter.Close();

            SaveFile.Close();

            // The temporary file only replaces the .xml after the writer and stream are closed.
            TryToCopyAndSave(strFinalSaveFile, strSaveFile);
        }

        /// <summary>
        /// The hero goes into the player folder as the player's _hero file. If the temporary file
        /// exists, it waits while that file is locked, up to 100 checks 10 ms apart (about 1 s),
        /// then opens it anyway.
        /// </summary>
        private void SaveDungeonmansActor()
        {
            string sSaveDir = dmUtilities.GetSaveDirectory(iSaveSlot);

            string strSaveFile = (sSaveDir + "worlds\\" + strActiveWorldName + "\\" + strPlayerName + "\\" + strPlayerName + "_hero.tempsave").ToLowerInvariant();

            if (dungeonMans.bDebugMode)
            {
                AddStringToConsole("Saving dungeonmans to " + strSaveFile);
            }

            string strFinalSaveFile = strSaveFile.Replace(".tempsave", ".xml");

            if (File.Exists(strSaveFile))
            {
                System.IO.FileInfo theFileInfo = new System.IO.FileInfo(strSaveFile);

                for (int i = 0; dmUtilities.IsFileLocked(theFileInfo) && i < 100; ++i)
                {
                    Thread.Sleep(10);
                }
            }

            System.IO.FileStream SaveFile = new System.IO.FileStream(strSaveFile, System.IO.FileMode.Create);
            XmlWriter theWriter = XmlWriter.Create(SaveFile);

            theWriter.WriteStartElement("dungeonmans_player_save");
            theWriter.WriteElementString("ActorVersion", ((int)(ActorVersion)).ToString());
            dungeonMans.WriteToSaveGame(theWriter);

            theWriter.WriteEndElement();
            theWriter.Close();

            SaveFile.Close();

            // Same temporary-then-final move as the actor file.
            TryToCopyAndSave(strFinalSaveFile, strSaveFile);
        }

    }//class dungeonMnsGame
}
