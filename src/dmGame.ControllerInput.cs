/*
 * Each Update, this routes the hero's input from theInput (ExecutedActions, KeyPressedList and
 * MovementQueue) to whichever mode currently owns it. Checks run in a fixed priority order: the
 * feedback form, then the kill screen, then the layered Close button, then modal dialogs, the
 * console, options and the map, then dialog boxes and shops. Most branches return early, so one
 * press is acted on by only one layer. Hotkeys, menu toggles, targeting and movement run only
 * while gamePhase waits for the hero and the hero is not sliding between tiles. Actions that spend
 * the hero's turn set bUpdateWorldThisTick, and at most one step is taken per call.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public partial class dmGame : Microsoft.Xna.Framework.Game
    {
		/// <summary>
		/// The order of the blocks below is the priority of the modes: every return ends input
		/// handling for this frame, so a mode checked earlier hides all input from the ones after
		/// it.
		/// </summary>
		private void CheckControllerInputForGame(PlayerIndex _playerIndex, GameTime gameTime)
		{
			UpdateMouseIconState();
			UpdateGamepadIconState();

			// This runs before any mode can return, so any executed action (even one aimed at a
			// menu) stops resting and restamps lastInputReceivedTime.
			if (theInput.ExecutedActions.Count > 0)
			{
				dungeonMans.bResting = false;
				lastInputReceivedTime = gameTime.TotalGameTime;
			}

			// While the feedback form is open it receives all input and nothing below runs this
			// frame.
			if (bSendFeedbackMode)
			{
				HandleFeedbackInput();
				// the victory dialog's feedback form is done: the hero retires into the ending
				if (bGameWon && !bSendFeedbackMode && !theRenderer.ui_bEndGameFeedback)
					HandleRetiredHero();
				return;
			}

			// bDeathScreenShown is set only after SongAndDance_PlayerDied has drawn the kill
			// screen once. Presses made during the falling-body animation are therefore never
			// taken as the kill screen's choice.
			if (bPlayerDeadSongAndDanceStarted && bDeathScreenShown)
			{
				HandleDeathScreenInput();
				return;
			}

			// Close works as a layered back button. It first cancels targeting, then closes the
			// console, then options, then one open dialog or panel. Only when nothing is open does
			// it open options.
			if (theInput.ExecutedActions.Contains(ActionButton.Close))
			{
				if (targetingIcon != null)
				{
					RemoveTargetingIcon();
					dungeonMans.chamberedSpecialPower = null;
					// A cancelled consumable is spent if it was just identified or its
					// iPowerListIndex is above 1, and is logged as gone. Otherwise its index
					// returns to 0 so the item can be used again. FizzleChamberedItemPower applies
					// the same rule.
					if (dungeonMans.chamberedConsumable != null)
					{
						dmConsumable c = dungeonMans.chamberedConsumable;

						if (c.bDestroyMeIfUsedOrCanceledBecauseIWasJustIdentified)
						{
							dungeonMans.RemoveItemFromInventory(c, true);
							AddStringToLog("^3" + c.Name + "");
						}
						else if (c.iPowerListIndex > 1)
						{
							dungeonMans.RemoveItemFromInventory(c, true);
							AddStringToLog("^3" + c.Name + "");
						}
						else
						{
							c.iPowerListIndex = 0;
						}
					}

					dungeonMans.chamberedConsumable = null;
					bTargetingMode = false;
					// Directions pressed while aiming are dropped here, so they do not walk the
					// hero once targeting ends.
					theInput.ClearQueuedMovement();
					dungeonMans.targetReason = TargetingReason.TR_None;

					strTargetingReason = "";

					return;
				}

				if (bConsoleMode)
				{
					bConsoleMode = false;
				}
				else if (bOptionsMode)
				{
					bOptionsMode = false;
					// Leaving options with Close writes the settings to disk.
					WriteSettingsToDisk();
					dmAudio.PlayUIFX("ui_back_02");
				}
				else
				{
					// The how-many, crafting and armory dialogs get Close through their own
					// handlers, which decide what closing means for them.
					if (bGenericHowManyMode && genericHowManyDialog != null)
					{
						genericHowManyDialog.CancelItemExchange();
						return;
					}

					if (bCraftItemMode)
					{
						dmArmory.HandleCraftItemInput();
						return;
					}

					if (bArmoryMode)
					{
						dmArmory.HandleArmoryInput();
						return;
					}

					if ((bHelpMode || bDialogBoxMode || bInventoryMode || bDrinkablesMode || bAreaMapMode || bShopMode || bShowMasteriesMode || bSelectPowerMode || bShouldShowEquippedItemsInInventoryList || bSendFeedbackMode || bQuestLogMode))
					{
						// The ambush reason is read before the modes are turned off. As a result,
						// closing an outdoor-ambush dialog with Close still starts its encounter.
						bool bRememberToTriggerDialogOnClose = false;
						if (bDialogBoxMode && dungeonMans != null && dungeonMans.dialogReason == HeroDialogReason.HERODR_OutdoorAmbush)
						{
							bRememberToTriggerDialogOnClose = true;
						}

						TurnOffAllDialogModes();
						dungeonMans.ClearNewStatusFromInventoryItems();

						if (bRememberToTriggerDialogOnClose)
						{
							SpawnOutdoorEncounter(dungeonMans.Location, dungeonMans.strOverworldEncounterArc, dungeonMans.overworldEncounterStartCondition);
						}
					}
					else
					{
						// Proofs, shard and museum dialogs are not closed here; Close is passed
						// into their HandleInput like any other press.
						if (bSpendProofsMode)
						{
							if (spendProofsDialog != null)
							{
								spendProofsDialog.HandleInput();
							}
							return;
						}

						if (bMoveShardsMode)
						{
							if (moveShardDialog != null)
							{
								moveShardDialog.HandleInput();
							}
							return;
						}

						if (bMuseumItemMode)
						{
							if (museumIdentifyItemsDialog != null)
							{
								museumIdentifyItemsDialog.HandleInput();
							}
							return;
						}

						// The Close press is removed so that HandleOptionsInput, reached further
						// down in this same call, does not read it and close options again at
						// once.
						bOptionsMode = true;
						theInput.ExecutedActions.Remove(ActionButton.Close);
					}
				}
			}

			// These modal dialogs are checked again for frames without Close. Each one that is
			// open takes all input for the frame.
			if (bSpendProofsMode)
			{
				if (spendProofsDialog != null)
				{
					spendProofsDialog.HandleInput();
				}
				return;
			}

			if (bMuseumItemMode)
			{
				if (museumIdentifyItemsDialog != null)
				{
					museumIdentifyItemsDialog.HandleInput();
				}
				return;
			}

			if (bGenericHowManyMode)
			{
				if (genericHowManyDialog != null)
				{
					genericHowManyDialog.HandleInput();
					// The how-many dialog can open the console, whose input is then handled in the
					// same frame.
					if (bConsoleMode)
					{
						HandleConsoleInput();
					}
				}
				return;
			}

			if (bMoveShardsMode)
			{
				if (moveShardDialog != null)
				{
					moveShardDialog.HandleInput();
				}
				return;
			}

			if (bConsoleMode)
			{
				HandleConsoleInput();
				return;
			}

			if (bOptionsMode)
			{
				HandleOptionsInput();
				return;
			}

			if (bAreaMapMode)
			{
				HandleMapInput();
				return;
			}

			// With the mouse shown, the item under the pointer is identified. With it hidden, the
			// highlighted inventory row is used, but only when iOokInvItemIdx is inside
			// displayInventoryList.
			if (theInput.ExecutedActions.Contains(ActionButton.IdentifySelectedItem))
			{
				dmItem iiItem = null;
				if (theInput.bHideMouse == false)
				{
					iiItem = theInput.GetItemInActiveFrame();
				}
				else if (bInventoryMode && displayInventoryList != null && iOokInvItemIdx < displayInventoryList.Count)
				{
					iiItem = displayInventoryList[iOokInvItemIdx].myItem;
				}

				if (iiItem != null)
				{
					IdentifyItemFromUIViaShortcut(iiItem);
					return;
				}
			}

			if (theInput.ExecutedActions.Contains(ActionButton.Debug))
			{
				dungeonMans.bDebugMode = !dungeonMans.bDebugMode;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.Console))
			{
				mainMenu.bInputBoxActive = true;
				mainMenu.bInputBoxReadyForCollection = false;
				mainMenu.strCurrentInputText = "";
				bConsoleMode = true;
			}

			// Dialog boxes drawn with the inventory/equipment layout are not handled here; they
			// fall through to the inventory handling further down.
			if (bDialogBoxMode && currentDialogBox.bUseInventoryEquipmentDialogBox == false)
			{
				HandleDialogBoxInput();
				return;
			}

			if (bShopMode)
			{
				HandleShopInput(gameTime);
				return;
			}

			if (bQuestAcceptDialogMode || bQuestTurnInDialogMode)
			{
				HandleQuestDialogInput();
				return;
			}

			// Select only clears the log's waiting messages here; it stays in ExecutedActions, so
			// later blocks still see it.
			if (bWaitingForPlayerToPressEnterOrSpace && theInput.ExecutedActions.Contains(ActionButton.Select))
			{
				bWaitingForPlayerToPressEnterOrSpace = false;

				ClearEnterMessagesFromLog();
			}


			if (theInput.KeyPressedList.Contains(Keys.Home))
			{
				dmAudio.ChangeMusicVolume(kMaxInventoryTabs);
			}
			else if (theInput.KeyPressedList.Contains(Keys.End))
			{
				dmAudio.ChangeMusicVolume(-10);
			}

			if (theInput.KeyPressedList.Contains(Keys.Insert))
			{
				dmAudio.ChangeSFXVolume(kMaxInventoryTabs);
			}
			else if (theInput.KeyPressedList.Contains(Keys.Delete))
			{
				dmAudio.ChangeSFXVolume(-10);
			}

			// O always shakes the hero, but refills stamina, mana and ire only when bUndying is
			// set.
			if (theInput.KeyPressedList.Contains(Keys.O))
			{
				if (dungeonMans.bUndying)
				{
					dungeonMans.stamina = dungeonMans.maxStamina;
					dungeonMans.mana = dungeonMans.maxMana;
					dungeonMans.ireValue = dungeonMans.maxIre;
				}

				dungeonMans.fActorShake = 1.0f;
			}

			// Plays the reveal_item song and dance and generates a blueprint item for the hero's
			// level.
			if (theInput.ExecutedActions.Contains(ActionButton.DebugExtra1))
			{
				sad_ri_DisplayString = "۟ ڞ ۲ ܠ ݗ ੯ ";
				StartSongAndDance(SongAndDanceType.reveal_item);

				dmUtilities.Debug_GenerateBlueprintItem(dungeonMans.iLevel);
			}

			// Each Up or Down press scrolls the help text by three lines.
			if (bHelpMode)
			{
				if (theInput.ExecutedActions.Contains(ActionButton.Up))
				{
					iReadMeLine -= 3;
				}

				if (theInput.ExecutedActions.Contains(ActionButton.Down))
				{
					iReadMeLine += 3;
				}
			}

			if (bArmoryMode)
			{
				dmArmory.HandleArmoryInput();
			}

			// While any panel is open, queued steps are discarded so that directions pressed in
			// the panel do not walk the hero behind it.
			if ((bHelpMode || bMuseumItemMode || bArmoryMode || bDialogBoxMode || bInventoryMode || bDrinkablesMode || bAreaMapMode || bShopMode || bShowMasteriesMode || bSelectPowerMode || bSelectInventoryItemForEffectMode))
			{
				theInput.ClearQueuedMovement();
			}
			else
			{
				// ActionButton values 0 to 7 are taken as movement here. A direction already in
				// the queue is skipped. Otherwise, a newly pressed direction replaces the whole
				// queue while it holds at most three entries. Example: the queue is [Up] and Left
				// is pressed; the queue becomes [Left], so only the latest step waits.
				for (int i = 0; i <= 7; i++)
				{
					if (theInput.MovementQueue.Count > 0 && theInput.MovementQueue.Contains((ActionButton)i) == true)
					{
						continue;
					}

					if (theInput.MovementQueue.Count <= 3 && theInput.ExecutedActions.Contains((ActionButton)i) == true)
					{
						theInput.MovementQueue.Clear();
						theInput.MovementQueue.Enqueue((ActionButton)i);
					}
				}
			}

			// Everything below acts in the world. It waits for the hero's turn and for the smooth
			// move between tiles to finish; queued movement survives the wait.
			if (gamePhase != GameTurnPhase.WaitForHeroAction || !dungeonMans.DoneSmoothMoving())
				return;


			// The gamepad target buttons pick the next target in the matching compass direction.
			if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetLeft))
			{
				SelectNextTargetFromDirection(CompassDirection.CD_W);
			}

			if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetRight))
			{
				SelectNextTargetFromDirection(CompassDirection.CD_E);
			}

			if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetUp))
			{
				SelectNextTargetFromDirection(CompassDirection.CD_N);
			}

			if (theInput.ExecutedActions.Contains(ActionButton.GamepadTargetDown))
			{
				SelectNextTargetFromDirection(CompassDirection.CD_S);
			}


			// Slot i listens to UsePower1 + i. Pressing the slot of the power already chambered
			// adds Select, so the targeting Select block below fires it. Otherwise the slot's
			// stored name is used, or the hotbar's held archetype when the name is empty.
			for (int i = 0; i < kMaxInventoryTabs; i++)
			{
				if (theInput.ExecutedActions.Contains((ActionButton)((int)ActionButton.UsePower1 + i)))
				{
					if (dungeonMans.chamberedSpecialPower != null && dungeonMans.chamberedSpecialPower.ArchetypeName == dmGazetteer.PowerHotkeys[i])
					{
						theInput.ExecutedActions.Add(ActionButton.Select);
					}
					else
					{
						string strArchetypeName = dmGazetteer.PowerHotkeys[i];

						if (strArchetypeName == null || strArchetypeName == "")
						{
							strArchetypeName = theUIFrames.GetHeldArchetypeFromHotbar(i);
						}

						bool bSucceeded = TryUsingHeroPower(strArchetypeName);

						// If no hero power of that name could be used, the name is tried as an
						// inventory item, and a consumable is used directly.
						if (!bSucceeded)
						{
							dmItem itItem = dungeonMans.RemoveItemFromInventory(strArchetypeName, false);
							if (itItem != null && itItem is dmConsumable)
							{
								dungeonMans.UseConsumable(itItem as dmConsumable, this);
							}
						}
						else
						{
							// The working name is stored back into the slot. Panels close, but an
							// open dialog box is kept.
							dmGazetteer.PowerHotkeys[i] = strArchetypeName;
							bool bKeepDialog = bDialogBoxMode;
							TurnOffAllDialogModes();
							bDialogBoxMode = bKeepDialog;
						}
					}
				}
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowMap))
			{
				if (bAreaMapMode)
				{
					TurnOffAllDialogModes();
					return;
				}

				// The map cannot open while an inventory item is being chosen for an effect; it
				// opens centred on the hero.
				if (!bSelectInventoryItemForEffectMode)
				{
					TurnOffAllDialogModes();
					dungeonMans.drawAreaMapAnchor = dungeonMans.Location;
					bAreaMapMode = true;
					bGameMenuIsOpen = true;
				}
				return;
			}

			// No return here: a menu opened now is handled by HandleMainGameMenuInput further down
			// in this same call.
			if (theInput.ExecutedActions.Contains(ActionButton.OpenGameMenu))
			{
				if (bGameMenuIsOpen)
				{
					TurnOffAllDialogModes();
				}
				else
				{
					TurnOffAllDialogModes();
					bDrawMainInGameMenu = true;
					bGameMenuIsOpen = true;
				}
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowCharacterStatus))
			{
				if (bDrawMainInGameMenu)
				{
					TurnOffAllDialogModes();
					return;
				}

				TurnOffAllDialogModes();

				// The battle cache is dirtied and stats are recalculated so the status screen
				// shows current values.
				dungeonMans.DirtyBattleCache();
				dungeonMans.RecalculateStats();
				bDrawMainInGameMenu = true;
				bGameMenuIsOpen = true;
				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowMasteries))
			{
				// The panel's slide and bShowMasteriesMode are toggled together to stay in step;
				// opening masteries hides the inventory.
				theUIFrames.skillsAndMasteriesPanel.ToggleSlideState();

				bShowMasteriesMode = !bShowMasteriesMode;

				if (bShowMasteriesMode)
				{
					bInventoryMode = false;
				}

				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowUsablePowers))
			{
				bDrawMainInGameMenu = false;
				bSelectPowerMode = !bSelectPowerMode;
				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowCharacterStatus))
			{
				if (bDrawMainInGameMenu)
				{
					TurnOffAllDialogModes();
					return;
				}

				TurnOffAllDialogModes();
				bDrawMainInGameMenu = true;
				bGameMenuIsOpen = true;
				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowHelp))
			{
				if (bHelpMode == true)
				{
					TurnOffAllDialogModes();
					return;
				}

				TurnOffAllDialogModes();
				bHelpMode = true;
				bGameMenuIsOpen = true;
				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowQuests))
			{
				if (bQuestLogMode == true)
				{
					TurnOffAllDialogModes();
					return;
				}

				TurnOffAllDialogModes();
				bQuestLogMode = true;
				bGameMenuIsOpen = true;
				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowInventory))
			{
				if (bInventoryMode == true)
				{
					TurnOffAllDialogModes();
					return;
				}

				TurnOffAllDialogModes();
				bInventoryMode = true;
				// Inventory opens on consumables. ShowEquipment opens the full panel instead, and
				// either key closes an open inventory.
				FillInventoryListWithItems(typeof(dmConsumable), false);
				bGameMenuIsOpen = true;
				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowEquipment))
			{
				if (bInventoryMode == true)
				{
					TurnOffAllDialogModes();
					return;
				}

				OpenInventoryPanel();
				return;
			}

			if (bDrawMainInGameMenu)
			{
				HandleMainGameMenuInput();
				return;
			}

			if (bDrinkablesMode)
			{
				HandleDrinkablesInput(gameTime);
				return;
			}

			if (bInventoryMode || bSelectInventoryItemForEffectMode)
			{
				HandleOokInventoryInput(gameTime);
				return;
			}

			if (bQuestLogMode)
			{
				HandleQuestLogInput();
				return;
			}

			if (bShowMasteriesMode)
			{
				// Several Updates can run before one Draw: a press waits for the Draw that uses it.
				theRenderer.bPerkSelectButtonPressed |= GetMasteriesMenuInput();
				return;
			}

			if (bSelectPowerMode)
			{
				bool bPause = GetPowerSelectBoxInput();

				// Usable powers come first, and every other known power is appended after them
				// without duplicates. Unusable powers therefore sit at the end of the list.
				List<dmSpecialPower> powerList = dungeonMans.GetUsablePowers();
				foreach(dmSpecialPower sp in dungeonMans.specialPowers)
				{
					if (!powerList.Contains(sp))
					{
						powerList.Add(sp);
					}
				}

				int iCount = powerList.Count;

				if (iCount == 0)
				{
					return;
				}

				// The cursor wraps around: with 5 powers, an index of -1 becomes 4 and an index of
				// 5 becomes 0.
				if (iListBoxIndex < 0)
				{
					iListBoxIndex = iCount - 1;
				}
				if (iListBoxIndex >= iCount)
				{
					iListBoxIndex = 0;
				}

				dmSpecialPower selectedPower = powerList[iListBoxIndex];

				if (bPause)
				{
					// Confirming uses the highlighted power; the box stays open only when the use
					// fails.
					bSelectPowerMode = !TryUsingHeroPower(selectedPower);
				}

				// RecordSlot1 to RecordSlot9 bind hotkeys 1 to 9, and RecordSlot0 binds hotkey
				// kMaxInventoryTabs.
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot1))
				{
					dmGazetteer.SetPowerHotkey(1, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot2))
				{
					dmGazetteer.SetPowerHotkey(2, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot3))
				{
					dmGazetteer.SetPowerHotkey(3, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot4))
				{
					dmGazetteer.SetPowerHotkey(4, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot5))
				{
					dmGazetteer.SetPowerHotkey(5, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot6))
				{
					dmGazetteer.SetPowerHotkey(6, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot7))
				{
					dmGazetteer.SetPowerHotkey(7, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot8))
				{
					dmGazetteer.SetPowerHotkey(8, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot9))
				{
					dmGazetteer.SetPowerHotkey(9, selectedPower);
				}
				if (theInput.ExecutedActions.Contains(ActionButton.RecordSlot0))
				{
					dmGazetteer.SetPowerHotkey(kMaxInventoryTabs, selectedPower);
				}
				
				return;
			}


			if (theInput.ExecutedActions.Contains(ActionButton.RestUntilHealed))
			{
				// Resting first asks with a small two-answer box. HERODR_AskForRest tells the
				// dialog's response handling what the answer is for.
				string[] strResponses = { "Ծ ć", "Ē ć" };
				dmDialogBox db = new dmDialogBox(dungeonMans, "", strResponses);
				db.bUseSmallBox = true;
				dungeonMans.dialogReason = HeroDialogReason.HERODR_AskForRest;

				SpawnDialog(db);				
				return;
			}

			// Waiting is refused, with a failure sound, while aiming or while a power or
			// consumable is chambered. Otherwise it spends 100 AP.
			if (theInput.ExecutedActions.Contains(ActionButton.Wait))
			{
				if (bTargetingMode)
				{
					AddStringToLog("");
					dmAudio.PlayUIFX("ui_failure");
				}
				else if (dungeonMans != null && dungeonMans.chamberedSpecialPower != null || dungeonMans.chamberedConsumable != null)
				{
					AddStringToLog("");
					dmAudio.PlayUIFX("ui_failure");
				}
				else
				{
					dungeonMans.iCurrentAP -= 100;
				}
			}

			int dx = 0;
			int dy = 0;

			if (theInput.ExecutedActions.Contains(ActionButton.SaveGame))
			{
				SaveAllGameData();
			}

			// Target toggles the look cursor. Only with the mouse hidden is the reason set to
			// TR_Look; otherwise the existing reason is kept.
			if (theInput.ExecutedActions.Contains(ActionButton.Target))
			{
				if (bTargetingMode)
				{
					bTargetingMode = false;
					RemoveTargetingIcon();
				}
				else
				{
					bTargetingMode = true;
					CreateTargetingIcon();

					if (theInput.bHideMouse == true)
					{
						dungeonMans.targetReason = TargetingReason.TR_Look;
					}
				}
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowFakeShop))
			{
				bShopMode = !bShopMode;
				FillInventoryListWithItems(typeof(dmItem), false);
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowDrinkables))
			{
				bDrinkablesMode = !bDrinkablesMode;
				FillInventoryListWithItems(typeof(dmConsumable), true);
			}

			// In help or a delayed update, nothing below runs. From here on, bUpdateWorldThisTick
			// is set only by actions that take the hero's turn.
			if (bDelayingUpdate || bHelpMode)
				return;

			bUpdateWorldThisTick = false;

			if (bTargetingMode == false)
			{
				if (theInput.ExecutedActions.Contains(ActionButton.EnterArea) || theInput.ExecutedActions.Contains(ActionButton.Enter))
				{
					if (currentActivatedGateway != null)
					{
						bNextAreaOnlyHasOneFloor = false;
						if (dungeonMans.bIsInOverworld) // on the overworld
						{
							int iLocDataID = currentActivatedGateway.locationDataID;
							GazetteerLocationEntry gle = dmGazetteer.GetLocationEntry(iLocDataID);
							GazetteerDungeonEntry gde = gle as GazetteerDungeonEntry;
							// For a standard dungeon on the overworld, iDifference is threat minus
							// hero level. Example: at level 10, threat 7 gives -3, so the game
							// asks first; threat 8 gives -2, so the hero enters directly. A
							// visited dungeon never asks, and a cleared one gets a single-answer
							// refusal.
							if (gde != null && gde.dungeonArchetype.Contains("standard"))
							{
								int iLocThreat = theWorld.DetermineThreatFromLocation(dungeonMans.Location);
								int iDifference = iLocThreat - dungeonMans.iLevel;
								if (iDifference < -2 && gde.status != LocationStatus.visited)
								{
									dmDialogBox db = new dmDialogBox();
									db.dialogInstigator = dungeonMans;
									if (gde.status == LocationStatus.cleared)
									{
										db.iNumResponses = 1;
										db.dialogResponses[0] = "";
										db.strDialogText = "";
										db.strDialogText += "";
										dungeonMans.dialogReason = HeroDialogReason.HERODR_CannotEnterClearedTrivialArea;
										bNextAreaOnlyHasOneFloor = true;
									}
									else
									{
										db.iNumResponses = 2;
										db.dialogResponses[0] = "";
										db.dialogResponses[1] = "";
										db.strDialogText = "";
										dungeonMans.dialogReason = HeroDialogReason.HERODR_EnterTrivialArea;
										bNextAreaOnlyHasOneFloor = true;
									}
									SpawnDialog(db);
								}
								else
								{
									bChangeMapThisFrame = true;
									bUpdateWorldThisTick = true;
								}
							}
							else
							{
								bChangeMapThisFrame = true;
								bUpdateWorldThisTick = true;
							}
						}
						else // in a dungeon or a cave.
						{
							// Leaving a dungeon level fully heals every activated hostile monster
							// the hero can see, with a heal burst at each one.
							bChangeMapThisFrame = true;
							bUpdateWorldThisTick = true;

							// heal hostiles
							if (theCurrentLevel is dmDungeonLevel)
							{
								List<dmMonster> healedEnemies = new List<dmMonster>();
								foreach(dmActor a in allActors)
								{
									if (a is dmMonster)
									{
										dmMonster m = (dmMonster)a;
										if (m.bActivated && m.IsEnemyOf(dungeonMans.strMyAllegiance))
										{
											WorldTile t = theCurrentLevel.GetTile(m.Location);
											if (t.bHasHeroLOS) { healedEnemies.Add(m); }
										}
									}
								}
								foreach(dmMonster m in healedEnemies)
								{
									AddStringToLog(m.Name + "܇ ȅ Ċ ġ ८ ʣ ۲ ̉ ڔ ŕ ʀ Ȧ מ ́ ̱ ੯ ");
									m.health = m.maxHealth;
									dmEmitter em = SpawnEmitterFromArchetype("heal_burst_emitter");
									em.Location = m.Location;
								}
							}
						}
					}
				}
			}

			// Use triggers every object on the hero's tile whose exact type is dmUsableActor
			// (subclasses are not matched). The return means no step is taken this frame.
			if (theInput.ExecutedActions.Contains(ActionButton.Use))
			{
				foreach (dmObject o in theCurrentLevel.GetTile(dungeonMans.Location).ContainedObjects())
				{
					if (o.GetType() == typeof(dmUsableActor))
					{
						dmUsableActor useThing = (dmUsableActor)o;
						useThing.UsedByActor(dungeonMans, this);
						bUpdateWorldThisTick = true;
					}
				}
				return;
			}

			// The first press collects the non-friendly creatures in line of sight and attack
			// range, then prepares the shot. A press while aiming fires at the selection and ends
			// the turn.
			if (theInput.ExecutedActions.Contains(ActionButton.RangedTarget))
			{
				if (bTargetingMode == false)
				{
					if (dungeonMans != null && dungeonMans.CanRangedAttack())
					{
						creaturesDungeonmansCanTarget = dmUtilities.GetAllCreaturesInLOSAndRange(dungeonMans.Location, dungeonMans.GetRangedAttackRange());
						creaturesDungeonmansCanTarget.RemoveAll(m => m.IsFriendOf(dungeonMans.strMyAllegiance));
						dungeonMans.targetReason = TargetingReason.TR_RangedAttack;
						dungeonMans.PrepareRangedAttack(this);
					}
				}
				else
				{
					ProcessTargetSelection();
					RemoveTargetingIcon();
					bTargetingMode = false;
					bUpdateWorldThisTick = true;
				}

			}

			// While the mouse is hidden, the remembered mouse targeting location is invalidated
			// every frame.
			if (theInput.bHideMouse)
			{
				lastFrameMouseLocForTargeting.Invalidate();
			}

			// A Select that fails to pick a valid tile leaves targeting open.
			if (bTargetingMode && theInput.ExecutedActions.Contains(ActionButton.Select))
			{
				bool bWasSelectionSuccessful = HandleTileSelection();
				if (bWasSelectionSuccessful)
				{
					bUpdateWorldThisTick = true;
					bTargetingMode = false;
					RemoveTargetingIcon();
				}
			}

			// Only one move is taken per call. Queued movement comes first; otherwise a mouse step
			// or melee click picks the direction toward the pointer. Mouse ranged and skill clicks
			// act on the target without moving.
			ActionButton abMove = ActionButton.NoAction;
			if (theInput.MovementQueue.Count > 0)
			{
				abMove = theInput.MovementQueue.Dequeue();
			}
			else if (theInput.ExecutedActions.Contains(ActionButton.MouseTakeStep))
			{
				abMove = theInput.GetBestMoveActionFromMouse();
			}
			else if (theInput.ExecutedActions.Contains(ActionButton.MouseAttackMelee))
			{
				abMove = theInput.GetBestMoveActionFromMouse();
			}
			else if (theInput.ExecutedActions.Contains(ActionButton.MouseAttackRanged))
			{
				dungeonMans.targetReason = TargetingReason.TR_RangedAttack;
				ProcessTargetSelection();
				RemoveTargetingIcon();
				bTargetingMode = false;
				bUpdateWorldThisTick = true;
				dungeonMans.targetReason = TargetingReason.TR_MouseLook;
			}
			else if (theInput.ExecutedActions.Contains(ActionButton.MouseExecuteSkill))
			{
				dungeonMans.targetReason = TargetingReason.TR_SpecialAttack;
				bool bWasSelectionSuccessful = HandleTileSelection();
				if (bWasSelectionSuccessful)
				{
					dungeonMans.targetReason = TargetingReason.TR_None;
					strTargetingReason = "";
					bUpdateWorldThisTick = true;
					bTargetingMode = false;
					RemoveTargetingIcon();
				}
			}

			if (abMove != ActionButton.NoAction)
			{
				if (abMove == ActionButton.Left)
				{
					dx -= 1;
				}

				if (abMove == ActionButton.Right)
				{
					dx += 1;
				}

				if (abMove == ActionButton.Up)
				{
					dy -= 1;
				}

				if (abMove == ActionButton.Down)
				{
					dy += 1;
				}

				if (abMove == ActionButton.DownLeft)
				{
					dx -= 1;
					dy += 1;
				}

				if (abMove == ActionButton.UpLeft)
				{
					dx -= 1;
					dy -= 1;
				}

				if (abMove == ActionButton.UpRight)
				{
					dx += 1;
					dy -= 1;
				}

				if (abMove == ActionButton.DownRight)
				{
					dx += 1;
					dy += 1;
				}


				// Only one direction can match, so dx and dy are already in -1..1; the clamps keep
				// that range should more cases add up.
				dx = Math.Min(1, dx);
				dx = Math.Max(-1, dx);
				dy = Math.Min(1, dy);
				dy = Math.Max(-1, dy);



				// Arrows move the cursor instead of the hero. When a diagonal would leave the
				// selection range, the cursor slides vertically, or else horizontally. Example: at
				// (5,5), moving (+1,+1) to an out-of-range (6,6) still reaches (5,6) if that tile
				// is in range.
				if (bTargetingMode)
				{
					LocValue locOriginalTargetingIconLoc = targetingIcon.Location;

					if (targetingIcon.IsInSelectionRange(locOriginalTargetingIconLoc.X + dx, locOriginalTargetingIconLoc.Y + dy) == true)
					{
						targetingIcon.Location.X += dx;
						targetingIcon.Location.Y += dy;
					}
					else
					{
						if (dx != 0 && dy != 0)
						{
							if (targetingIcon.IsInSelectionRange(locOriginalTargetingIconLoc.X, locOriginalTargetingIconLoc.Y + dy) == true)
							{
								targetingIcon.Location.Y += dy;
							}
							else if (targetingIcon.IsInSelectionRange(locOriginalTargetingIconLoc.X + dx, locOriginalTargetingIconLoc.Y) == true)
							{
								targetingIcon.Location.X += dx;
							}
						}
					}

					// A cursor that could not move flashes its error for 0.25 seconds.
					if (targetingIcon.Location == locOriginalTargetingIconLoc)
					{
						targetingIcon.fErrorTime = 0.25f;
					}
					else
					{
						targetingIcon.fErrorTime = 0.0f;
					}

					CheckTargetingTileValidty();

					return;
				}

				LocValue locOld = dungeonMans.Location;

				// The last argument is true when the hero cannot move, and is passed on to
				// UpdatePositionBasedOnPlayerInput.
				dungeonMans.UpdatePositionBasedOnPlayerInput(dx, dy, this, (dungeonMans.CanMove() == false));

				// A step is recorded only if the hero's location actually changed. Line of sight
				// is then recomputed with radius 20, unless the level is always visible.
				if (locOld != dungeonMans.Location)
				{
					dmRecordBook.TakeStep();
				}

				if (!theCurrentLevel.bAlwaysVisible)
				{
					theCurrentLevel.DoLineOfSightCalcuationForActor(dungeonMans, LOSCalculationType.LOSCalc_HeroLOS, 20, this);
				}

				bUpdateWorldThisTick = true;
			}
		}
    }
}
