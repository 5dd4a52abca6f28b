using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
	public partial class dmGame : Game
	{
		private void SpawnStoreWargearDialog()
		{
			dmDialogBox newConfirmationBox = new dmDialogBox();
			string strQueryBoxText = "";

			newConfirmationBox.instigatorSprites.Add(itemInCurrentTransaction.sprite);
			newConfirmationBox.bItemShopTransactionDialogBox = true;

			if (dmArmory.IsWargearStorageFull())
			{
				// can't buy - maybe sell?
				dmAudio.PlayUIFX("ui_failure");
                strQueryBoxText = Strings.Get("long_string_buy_fails");

                dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                newConfirmationBox.iNumResponses = 1;
                newConfirmationBox.dialogResponses[0] = Strings.Get("long_string_buy_fails_response");
			}
			else
			{
                // build purchase string
                strQueryBoxText = Strings.Get("long_string_do_you_buy") + " " + itemInCurrentTransaction.GetName() + "?";

                newConfirmationBox.iNumResponses = 2;
                newConfirmationBox.dialogResponses[0] = Strings.Get("short_string_yes");
                newConfirmationBox.dialogResponses[1] = Strings.Get("short_string_no");

                dungeonMans.dialogReason = HeroDialogReason.HERODR_ShopTransaction;
            }

			newConfirmationBox.strDialogText = strQueryBoxText;
			SpawnDialog(newConfirmationBox);
		}

		private void SpawnTakeWargearDialog()
		{
			dmDialogBox newConfirmationBox = new dmDialogBox();
			string strQueryBoxText = "";

			newConfirmationBox.instigatorSprites.Add(itemInCurrentTransaction.sprite);
			newConfirmationBox.bItemShopTransactionDialogBox = true;

            // build purchase string
            strQueryBoxText = Strings.Get("short_string_do_not_like_thing") + " " + Strings.Get("short_string_but_i_will") + " " + itemInCurrentTransaction.GetName() + "?";

            newConfirmationBox.iNumResponses = 2;
            newConfirmationBox.dialogResponses[0] = Strings.Get("short_string_yes");
            newConfirmationBox.dialogResponses[1] = Strings.Get("short_string_no");

            dungeonMans.dialogReason = HeroDialogReason.HERODR_ShopTransaction;

			newConfirmationBox.strDialogText = strQueryBoxText;
			SpawnDialog(newConfirmationBox);
		}

        // FillListBoxWith
        // Purpose: Fill the list box with a specific class type, clearing whatever was there before
        public void FillListBoxWith(System.Type thisType)
        {
            listBoxList.Clear();

            foreach (dmObject o in gameSystemArchetypes)
            {
                if (o.GetType() == thisType)
                    listBoxList.Add(o);
            }

            // Fail safe: make sure our iListBoxIndex is set no higher than count.
            if (iListBoxIndex > listBoxList.Count) iListBoxIndex = 0;
        }
        
        public void FillListBoxWith(List<dmObject> listo)
        {
            listBoxList.Clear();
            foreach (dmObject o in listo) listBoxList.Add(o);
            
			// Fail safe: make sure our iListBoxIndex is set no higher than count.
            if (iListBoxIndex > listBoxList.Count) iListBoxIndex = 0;
        }

		// GetListBoxInput
		// Purpose: Called from UpdateGame, lets us know if the player has pressed Enter on a List Box item
		public bool GetListBoxInput()
		{
			if (theInput.ExecutedActions.Contains(ActionButton.Up)) iListBoxIndex--;
			if (theInput.ExecutedActions.Contains(ActionButton.Down)) iListBoxIndex++;

			if(iListBoxIndex < 0) iListBoxIndex = listBoxList.Count - 1;
			if (iListBoxIndex >= listBoxList.Count) iListBoxIndex = 0;

			if (theInput.ExecutedActions.Contains(ActionButton.Enter)) return true;

			return false;
		}

		// GetMasteriesMenuInput
		// Purpose: Called from UpdateGame, lets us know if the player has selected one of the past teachers/friends to ask a question of
		public bool GetMasteriesMenuInput()
		{
			bool bPressedEnter = false;

			// We are processing the input while looking at the left column, hover highlight teachers...
			if (theRenderer.bMasteryMenu_InMasteryColumn)
			{
				if (theInput.ExecutedActions.Contains(ActionButton.Right) || theInput.ExecutedActions.Contains(ActionButton.Select) || theInput.ExecutedActions.Contains(ActionButton.Enter))
				{
					MasteryLeftColumnTab leftColumnTabToExplore = theRenderer.masteryColumnTabs[theRenderer.iMasteryColumnIndex];
					bool bCanExploreLeftColumnTab = true;

					// Check to see if this tab can be selected...
					foreach (dmMastery thisMastery in leftColumnTabToExplore.containedMasteries)
                    {
                        if (!string.IsNullOrEmpty(thisMastery.strMasteryUnlockCheckFunction))
                        {
                            // the masteries that have a stipulation for unlocking are in there because another mastery was unlocked, so each mastery that has the unlock check
                            // should end up with the same result... but if they don't, we return false because it isn't unlocked
                            bCanExploreLeftColumnTab = (bool)typeof(dmGazetteer).GetMethod(thisMastery.strMasteryUnlockCheckFunction).Invoke(null, null);

                            if (bCanExploreLeftColumnTab)
                                break;
                        }
                    }

                    // this happens when there is another mastery in this tab with an unlock condition and it wasn't unlocked yet
                    if (!bCanExploreLeftColumnTab)
                    {
                        dmAudio.PlayUIFX("ui_failure");
                    }
                    else
                    {
                        theRenderer.bMasteryMenu_InMasteryColumn = false;
                        theRenderer.vSelectedMasteryPosition = Vector2.Zero;

                        dmAudio.PlayUIFX("ui_back_02");
                    }

				}
				else
				{
					int iTeacherTabTotal = theRenderer.masteryColumnTabs.Count() - 1; // Because this is an index and it's zero based

                    int iFirstRiddleTeacherIdx = theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx;

					if (theInput.ExecutedActions.Contains(ActionButton.Up))
					{
						theRenderer.iMasteryColumnIndex--;
                        dmAudio.PlayUIFX("ui_click_01");

						if (theRenderer.iMasteryColumnIndex < 0)
							theRenderer.iMasteryColumnIndex = 0; 

						if(!theRenderer.masteryColumnTabs[theRenderer.iMasteryColumnIndex].ShouldDisplay())
							theRenderer.iMasteryColumnIndex--;

						if (theRenderer.iMasteryColumnIndex < (iFirstRiddleTeacherIdx + 3) && iFirstRiddleTeacherIdx > 0)
							theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx--;
					}

					if (theInput.ExecutedActions.Contains(ActionButton.Down))
					{
						theRenderer.iMasteryColumnIndex++;
                        dmAudio.PlayUIFX("ui_click_01");

						if (theRenderer.iMasteryColumnIndex > iTeacherTabTotal)
							theRenderer.iMasteryColumnIndex = iTeacherTabTotal;

						if (!theRenderer.masteryColumnTabs[theRenderer.iMasteryColumnIndex].ShouldDisplay())
							theRenderer.iMasteryColumnIndex++;

						if (theRenderer.iMasteryColumnIndex > (iFirstRiddleTeacherIdx + 5) && iFirstRiddleTeacherIdx <= iTeacherTabTotal)
							theUIFrames.skillsAndMasteriesPanel.iFirstMasteryIdx++;
					}

					// Recheck...
					if (theRenderer.iMasteryColumnIndex > iTeacherTabTotal) theRenderer.iMasteryColumnIndex = iTeacherTabTotal;
					if (theRenderer.iMasteryColumnIndex < 0) theRenderer.iMasteryColumnIndex = 0;
				}
			}
			else // We are editing the left column while hovering over masteries...
			{
				if (theInput.ExecutedActions.Contains(ActionButton.Left))
				{
					theRenderer.vSelectedMasteryPosition.X--;

					if (theRenderer.vSelectedMasteryPosition.X < 0)
					{
						theRenderer.vSelectedMasteryPosition.X = 0;
						theRenderer.bMasteryMenu_InMasteryColumn = true;
                        dmAudio.PlayUIFX("ui_back_02");
					}
                    else
                        dmAudio.PlayUIFX("ui_click_01");
				}
				else
				{
					if (theInput.ExecutedActions.Contains(ActionButton.Enter) || theInput.ExecutedActions.Contains(ActionButton.Select))
						bPressedEnter = true;

					if (theInput.ExecutedActions.Contains(ActionButton.Up))
					{
						theRenderer.vSelectedMasteryPosition.Y--;

						if (theRenderer.vSelectedMasteryPosition.Y < 0)
							theRenderer.vSelectedMasteryPosition.Y = 0; 

						dmAudio.PlayUIFX("ui_click_01");
					}

					if (theInput.ExecutedActions.Contains(ActionButton.Down))
					{
						theRenderer.vSelectedMasteryPosition.Y++;
                        dmAudio.PlayUIFX("ui_click_01");
					}

					if (theInput.ExecutedActions.Contains(ActionButton.Left))
					{
						theRenderer.vSelectedMasteryPosition.X--;

						if (theRenderer.vSelectedMasteryPosition.X < 0)
							theRenderer.vSelectedMasteryPosition.X = 0; 

                        dmAudio.PlayUIFX("ui_click_01");
					}

					if (theInput.ExecutedActions.Contains(ActionButton.Right))
					{
						theRenderer.vSelectedMasteryPosition.X++;
                        dmAudio.PlayUIFX("ui_click_01");
					}
				}
			}

			for (int i = 0; i < kMaxInventoryTabs; i++)
			{
				if (theInput.ExecutedActions.Contains((ActionButton)((int)ActionButton.Power_0_Hotkey + (i + 1))))
				{
					bool bSuccess = false;
					SlidingPanel_Skills thisPanel = theUIFrames.skillsAndMasteriesPanel;
					
					if (thisPanel.selectedPerk != null)
					{
					// Grab the power
					if (!thisPanel.selectedPerk.bPassive)
						if (thisPanel.selectedPerk.strPowerOnIconDrag != "" && thisPanel.selectedPerk.strPowerOnIconDrag != null)
						{
							foreach (dmSpecialPower tempPower in dungeonMans.specialPowers)
							{
								if (tempPower.ArchetypeName == thisPanel.selectedPerk.strPowerOnIconDrag)
								{
									// Set its hotkey!
									dmGazetteer.SetPowerHotkey(i + 1, tempPower);
									bSuccess = true;
								}
							}
						}
					}

					// This function got so complicated that we need to start using our doggone global class, dmAudio. UIFX here...
					dmAudio.PlayUIFX((bSuccess ? "ui_increase_02" : "ui_failure"));
				}
			}

			return bPressedEnter;
		}
		
		// GetPowerSelectBoxInput
		// Purpose: Called from UpdateGame, lets us know if the player has pressed Enter on a Power Select Box item, assumes dmPowerIcon has assigned a power
		public bool GetPowerSelectBoxInput()
		{
			if (theInput.ExecutedActions.Contains(ActionButton.Up)) iListBoxIndex--;
			if (theInput.ExecutedActions.Contains(ActionButton.Down)) iListBoxIndex++;

			if (theInput.ExecutedActions.Contains(ActionButton.Enter)) return true;

			return false;
		}

		// GetLoadGameBoxInput
		// Purpose: Called from UpdateGame, lets us know if the player has pressed Enter on a Load Game item
		public bool GetLoadGameBoxInput()
		{
			if (theInput.ExecutedActions.Contains(ActionButton.Up)) iListBoxIndex--;
			if (theInput.ExecutedActions.Contains(ActionButton.Down)) iListBoxIndex++;

			if (theInput.ExecutedActions.Contains(ActionButton.Enter)) return true;

			return false;
		}

		// SongAndDance
		// Purpose: We've killed a boss, let's gaze in adoration!
		private void SongAndDance_DeadBoss()
		{
			// This cast must be explicit
			dmDungeonLevel thisLevel = (dmDungeonLevel)theCurrentLevel;
            
			// Clear all user input
			theInput.ClearQueuedMovement();

			// All done: back to the music and tell the hero about it
			if (fSongAndDanceTimer > 7.0f)
			{
				dmAudio.StopMusic();
				dmAudio.PlayTrack(TrackListing.DUNGEON_VICTORY);
				dmAudio.QueueTrack(thisLevel.dunData.trackBGM);

				bSongAndDanceMode = false;
				bDeadBossSongAndDanceStarted = false;
				songAndDance_dyingBoss = null;

				dmDialogBox victoryBox = new dmDialogBox();
				victoryBox.strDialogText = "";
				victoryBox.dialogInstigator = dungeonMans;
				victoryBox.iNumResponses = 1;
				victoryBox.dialogResponses[0] = "߱ ੯ ";
				dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
				SpawnDialog(victoryBox);

				if (nextQueuedSongAndDance != SongAndDanceType.none)
				{
					StartSongAndDance(nextQueuedSongAndDance);
					nextQueuedSongAndDance = SongAndDanceType.none;
					return;
				}

				gamePhase = GameTurnPhase.WaitForHeroAction;
				return;
			}

			if (!bDeadBossSongAndDanceStarted)
			{
				deathBeams = new List<dmVertex_QuadBeam>();
				explosionCores = new List<dmVertex_QuadBeam>();
				songAndDance_flipTimer = (float)dmUtilities.RandomDouble() * 0.4f;

				// Queue the routine to fade out...
				dmAudio.FadeOut(2.0f);
				bDeadBossSongAndDanceStarted = true;
				gamePhase = GameTurnPhase.PauseGamePhase;
			}

			if (fSongAndDanceTimer > 4.8f)
			{
				// Boss is gone, let the dead event fire
				if (!songAndDance_dyingBoss.bDontDrawMe)
				{
					songAndDance_dyingBoss.bDontDrawMe = true;
					songAndDance_dyingBoss.bKilledAndNeedToHandleDeadEvent = true;
					songAndDance_dyingBoss.bInSuspendedDeathCinemaState = false;
				}
			}
			else
			{
				// Lift, shake and shrink the boss
				songAndDance_dyingBoss.iVerticalOffsetFromBottomOfSprite = -(int)(16.0f + 8.0f * fSongAndDanceTimer);
				songAndDance_dyingBoss.fActorShake = 0.1f;
				songAndDance_dyingBoss.fActorDrawScale = fSongAndDanceTimer * 0.2f;
			}

			float fBossVerticalOffset = songAndDance_dyingBoss.iVerticalOffsetFromBottomOfSprite / 64.0f * songAndDance_dyingBoss.fActorDrawScale;

			if (fSongAndDanceTimer > songAndDance_flipTimer && fSongAndDanceTimer < 5.0f)
			{
				songAndDance_dyingBoss.bFacingRight = !songAndDance_dyingBoss.bFacingRight;

				float fNextFlipDelay = (5.0f - fSongAndDanceTimer) * (float)dmUtilities.RandomDouble() * 0.15f;
				if (fNextFlipDelay < 0.15f)
					fNextFlipDelay = 0.15f;
				songAndDance_flipTimer = fSongAndDanceTimer + fNextFlipDelay;

				dmEmitter explosionEmitter = SpawnEmitterFromArchetype("explosion_emitter");
				explosionEmitter.Location = songAndDance_dyingBoss.Location;
				explosionEmitter.SetExactLocation(new Vector2(explosionEmitter.Location.X + (float)(-0.2 + dmUtilities.RandomDouble() * 1.2), explosionEmitter.Location.Y + (float)(-0.5 + dmUtilities.RandomDouble() * 0.8) + fBossVerticalOffset));
				explosionEmitter.bCleanOnEnd = true;

				Vector2 vBeamOrigin = new Vector2(songAndDance_dyingBoss.Location.X + 0.5f, (float)songAndDance_dyingBoss.Location.Y);
				dmVertex_QuadBeam newDeathBeam = GenerateRandomBossDeathBeam(vBeamOrigin);
				newDeathBeam.fRotRadsPerSecond = 0.02f;
				newDeathBeam.fRotRadsPerSecond *= dmUtilities.RandomDouble() > 0.5 ? 1.0f : -1.0f;
				newDeathBeam.fRayWidthInDegrees = dmUtilities.RollDice("2d4");
				deathBeams.Add(newDeathBeam);

				if (explosionCores.Count == 0)
				{
					for (int i = 0; i < 2; i++)
					{
						dmVertex_QuadBeam newCore = (dmVertex_QuadBeam)SpawnActorFromArchetype("quad_beam");
						float fCoreSize = (fSongAndDanceTimer - 1.0f) * 64.0f;
						newCore.Initialize();
						newCore.iWidthAtOrigin = 128 + (int)(fCoreSize * 0.5f);
						newCore.iWidthAtDestination = 128 + (int)(fCoreSize * 0.5f);
						newCore.worldOrigin = vBeamOrigin;
						newCore.worldDestination = vBeamOrigin;
						newCore.worldDestination.X += 1.0f + fCoreSize * 0.5f / 64.0f;
						newCore.worldOrigin.X -= 1.0f + fCoreSize * 0.5f / 64.0f;
						newCore.texture = theRenderer.texExplosionCore;
						newCore.fadeAfter = 10.0f;
						explosionCores.Add(newCore);
					}
				}
			}

			if (deathBeams != null && fSongAndDanceTimer <= 5.0f)
			{
				// Keep the beams attached to the boss and fade them out at the end
				foreach (dmVertex_QuadBeam thisBeam in deathBeams)
				{
					thisBeam.worldOrigin = new Vector2(songAndDance_dyingBoss.Location.X + 0.5f, songAndDance_dyingBoss.Location.Y + fBossVerticalOffset);
					if (fSongAndDanceTimer > 4.8f)
					{
						thisBeam.lifespan = fSongAndDanceTimer;
						thisBeam.fadeAfter = 4.8f;
						thisBeam.maxLifespan = 5.0f;
					}
				}

				if (explosionCores.Count != 0)
				{
					float fCoreSize = 0.0f;
					if (fSongAndDanceTimer < 4.8f)
						fCoreSize = fSongAndDanceTimer * 0.75f * 128.0f;
					else
						fCoreSize = (fSongAndDanceTimer * 0.75f + (fSongAndDanceTimer - 4.8f) * 18.0f) * 128.0f;

					Vector2 vCoreDirection = dmUtilities.RotateVector(new Vector2(1.0f, 0.0f), fSongAndDanceTimer * 0.55f);
					for (int i = 0; i < 2; i++)
					{
						explosionCores[i].worldOrigin = deathBeams[0].worldOrigin;
						explosionCores[i].worldDestination = deathBeams[0].worldOrigin;
						explosionCores[i].worldDestination += vCoreDirection * (fCoreSize * 0.5f / 64.0f);
						explosionCores[i].worldOrigin -= vCoreDirection * (fCoreSize * 0.5f / 64.0f);
						explosionCores[i].iWidthAtOrigin = (int)fCoreSize;
						explosionCores[i].iWidthAtDestination = (int)fCoreSize;
						explosionCores[i].lifespan = fSongAndDanceTimer;
						explosionCores[i].fadeAfter = 4.8f;
						explosionCores[i].maxLifespan = 5.2f;
						explosionCores[i].beamColor = Color.White;
						vCoreDirection = dmUtilities.RotateVector(new Vector2(1.0f, 0.0f), fSongAndDanceTimer * -0.15f);
					}
				}
			}
		}

		// GenerateRandomBossDeathBeam
		// Purpose: Spawns a turning, expanding ray of light starting at the given world location
		private dmVertex_QuadBeam GenerateRandomBossDeathBeam(Vector2 originWorldLoc)
		{
			dmVertex_QuadBeam newBeam = (dmVertex_QuadBeam)SpawnActorFromArchetype("quad_beam");
			newBeam.bUseExpandingTurningRayValues = true;
			newBeam.Initialize();
			newBeam.iWidthAtOrigin = 4;
			newBeam.worldOrigin = originWorldLoc;
			newBeam.fRayDistance = 8.0f;
			newBeam.fRayWidthInDegrees = 2.0f + (float)dmUtilities.RandomDouble() * 14.0f;
			newBeam.vRayDirection = new Vector2(-1.0f + (float)dmUtilities.RandomDouble() * 2.0f, -1.0f + (float)dmUtilities.RandomDouble() * 2.0f);
			newBeam.texture = theRenderer.texQuadExplosionRay;
			newBeam.maxLifespan = 1.8f + (float)dmUtilities.RandomDouble() * 1.0f;
			newBeam.fadeAfter = newBeam.maxLifespan - 1.0f;
			newBeam.beamColor = Color.White;
			return newBeam;
		}

		public struct ookInventoryTab
		{
			public Rectangle spriteRect;

			public string strTabTitle;
			public int itemFlags;

			public bool bIDConsumablesTab;
			public bool bMysteryConsumablesTab;
			public bool bAcademyItemsTab;
			public bool bTrinketsTab;
		}

		public struct MenuData
		{
			public int iDownTimer; // Multiplies downtime by some factor
			public int iUpTimer; // Multiplies uptime by some factor
		}
	}
}
