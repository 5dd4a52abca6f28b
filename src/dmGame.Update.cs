/*
 * Runs the per-frame game loop. Update first clears the splash screen and advances timing, audio
 * and fades. It then polls the background world-generation thread and updates the UI and input.
 * After that it drives the turn state machine, which moves from WaitForHeroAction to MonsterAction
 * to TrapAction to RecoverAP and back. Next it updates the hero, then every update actor, flushes
 * the queued additions and removals, and moves the camera. A map change is requested by setting
 * bChangeMapThisFrame along with currentActivatedGateway; Update then starts a fade tagged with
 * the change_map event. ChangeMap saves, empties the actor lists, loads or generates the
 * destination, places and re-adds the hero, saves again and fades back up. The file ends with
 * camera helpers and inventory and equipment selection input.
 */
namespace DungeonMans
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Linq;
    using System.Resources;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework.Audio;

    public partial class dmGame : Game
    {
        #region SetUpAndUpdate

        // This method handles the updating, stuff
        protected override void Update(GameTime gameTime)
        {
            // If we just started, get rid of the splash screen!
            if (Program.splash != null)
            {
                // Hides the splash and repaints it once so the hide shows before the reference is
                // dropped. Nulling Program.splash means this block only runs on the first Update.
                Program.splash.Hide();
                Program.splash.Update();
                Program.splash = null;

                // The XNA window is a WinForms Form underneath. Recovering it from its handle lets
                // it be activated, so it takes focus once the splash is gone.
                IntPtr hwnd = base.Window.Handle;
                Form window = (Form)Control.FromHandle(hwnd);

                window.Activate();
            }

            // Runs before the main-menu and loading early returns, so the texture check happens on
            // every frame in every state.
            theRenderer.CheckDisposedTextures();

            // Stop, Reset, Start restarts this stopwatch from zero on every frame.
            debugUpdateWorldTimer.Stop();
            debugUpdateWorldTimer.Reset();
            debugUpdateWorldTimer.Start();

            // The accumulated seconds are captured before this frame's elapsed time is added, so
            // m_dFrameTime below comes out as exactly this frame's step. For example, 10.000 plus
            // 0.016 elapsed gives m_dFrameTime = 0.016.
            double startUpDateTime = dTotalGameSeconds;
            currentGameTime = gameTime;

            // First, reset any random number seeds so that different OSs
            // 'stay the same' with the random numbers they rolled.
            dmUtilities.SetStaticRandomInt(0);

            dTotalGameSeconds += gameTime.ElapsedGameTime.TotalSeconds;
            m_dFrameTime = dTotalGameSeconds - startUpDateTime;

            double oldTime = startUpDateTime;
            double endTime = this.dTotalGameSeconds;

            // fpsCounterTime is the number of milliseconds since the previous Update. It is
            // computed from the stored total before that total is overwritten; for example, a
            // tracker of 1000.0 and a new total of 1016.7 give 16.7.
            fpsCounterTime = gameTime.TotalGameTime.TotalMilliseconds - fpsTotalTimeTracker;
            fpsTotalTimeTracker = gameTime.TotalGameTime.TotalMilliseconds;

            // This stopwatch is only stopped and read at the very end of the method. The main-menu
            // and loading early returns therefore leave lastDebugUpdateActorsMS unchanged for that
            // frame.
            debugUpdateActorsTimer.Reset();
            debugUpdateActorsTimer.Start();

            // Tick up the audio state
            dmAudio.Update((float)m_dFrameTime);
            // The fade advances every frame, before any early return, so fades started by map
            // changes keep progressing even while the menu or loading blocks return early.
            this.UpdateFade();

            // if there is a ThreadGen, we are doing something.
            if (this.WorldGenThread != null && this.WorldGenThread.ThreadState == System.Threading.ThreadState.Running)
            {
                // While the generation thread is running, any string it left for the console is
                // discarded each frame.
                if (strConsoleStringFromThread != null)
                    strConsoleStringFromThread = null;
            }
            else
            {
                // Process thread state if relevent
                if (this.bBuildingNewOverworldInGame)
                {
                    // Thread has ended...
                    if ((this.WorldGenThread == null) || (this.WorldGenThread.ThreadState == System.Threading.ThreadState.Stopped) )
                    {
                        // The in-game overworld build has finished, or there was no thread.
                        // theCurrentLevel is briefly pointed at theWorld so the saves below write
                        // the new world, and it is restored at the end of this block.
                        // bGameNotLoadedYet is cleared here, so the academy gateway and
                        // bChangeMapThisFrame set below are handled further down in this same
                        // Update.
                        wgWorldData oldWorld = this.theCurrentLevel;
                        this.theCurrentLevel = this.theWorld;
                        this.bBuildingNewOverworldInGame = false;
                        this.bGameNotLoadedYet = false;

                        // Clears bRemove on every actor before the new world's data is saved.
                        foreach (dmActor anActor in allActors)
                            anActor.bRemove = false; 

                        SaveCurrentMap();
                        SaveGazetteerData();
                        SaveCurrentActors();
                        AddStringToLog("");
                        // ChangeMap reads worldArchetypeToLoad, areaGenerationData and saveName
                        // from this gateway. The freshly built world therefore begins with a trip
                        // to the academy.
                        currentActivatedGateway = (dmGateway)SpawnActorFromArchetype("default_gateway");
                        currentActivatedGateway.worldArchetypeToLoad = "dmAcademy";
                        currentActivatedGateway.areaGenerationData = "academy_data";
                        currentActivatedGateway.saveName = "dungeonmans_academy";
                        bChangeMapThisFrame = true;
                        this.theCurrentLevel = oldWorld;
                    }
                    else
                    {
                        // Still waiting...
                        if (iOldThreadCompleteNumber != iThreadCompleteNumber)
                        {
                            AddStringToLog("" + iThreadCompleteNumber + "%...");
                            iOldThreadCompleteNumber = iThreadCompleteNumber;
                        }
                    }

                }
            }

            debugUpdateUIAndInputTimer.Reset();
            debugUpdateUIAndInputTimer.Start();

            // The UI and input update before the menu and loading checks, so the main menu always
            // sees this frame's input.
            theUIFrames.Update((float)m_dFrameTime);
            this.theInput.Update(gameTime);

            debugUpdateUIAndInputTimer.Stop();
            lastDebugUpdateUIInputMS = (int)debugUpdateUIAndInputTimer.ElapsedMilliseconds;

            // While the main menu is up, the phase is pinned to WaitForHeroAction and the method
            // returns before any world, actor or camera logic runs.
            if (bShowMainMenu)
            {
                // Only works in update, not render
                if (bDialogBoxMode)
                    this.HandleDialogBoxInput();

                this.gamePhase = GameTurnPhase.WaitForHeroAction;
                this.mainMenu.UpdateMainMenu(gameTime, this);
                base.Update(gameTime);
                return;
            }

            // Still loading, don't process anything!
            if (bGameNotLoadedYet)
            {
                // Everything below is skipped while loading, including map-change handling. This
                // is why the overworld-build block clears bGameNotLoadedYet before it requests the
                // academy map change.
                base.Update(gameTime);
                return;
            }

            // camShakeTime counts down in milliseconds and can dip below zero for one frame before
            // the else branch resets it. For example, 5 ms left with a 16 ms frame gives -11,
            // which becomes 0.0 on the next frame.
            if (camShakeTime > 0.0)
            {
                camShakeTime -= gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            else
                camShakeTime = 0.0;

            CheckControllerInputForGame(PlayerIndex.One, gameTime);

            // Save and load requests are checked before the map-change block, so a load that sets
            // bChangeMapThisFrame is handled in the same frame.
            CheckForSaveGame(gameTime);
            CheckForLoadWorldFile();

            // Use this to switch maps
            if (bChangeMapThisFrame)
            {
                // The flag is cleared at once so the fade starts only once. The map swap itself is
                // tied to eventOnFade rather than being done here.
                bChangeMapThisFrame = false;

                eventOnFade = FadeEvents.change_map;
                this.StartFadeToBlack(1.0f);

                // Leaving the overworld uses the overworld audio transition. Any other change
                // fades the music out unless the destination keeps the same track.
                if (dungeonMans.bIsInOverworld)
                {
                    dmAudio.TransitionOutOfOverworld(1.0f);
                }
                else
                {
                    // Only do this if there's an actual transition to make or 
                    // it would jam up some boss music stuff.
                    bool bIsRealTransition = true;
                    // Only a gateway into a named area can be compared by track. Overworld-bound
                    // gateways, a null gateway, or empty generation data all count as real
                    // transitions and fade the music.
                    if ((currentActivatedGateway != null) &&
                        (!currentActivatedGateway.bSendToOverworld) &&
                        (currentActivatedGateway.areaGenerationData != null) &&
                        (currentActivatedGateway.areaGenerationData != ""))
                    {
                        dmAreaData newArea = (dmAreaData)GetGenerationDataArchetype(currentActivatedGateway.areaGenerationData);
                        if (newArea.trackBGM == dmAudio.GetCurrentTrackName())
                            bIsRealTransition = false;
                    }
                    if (bIsRealTransition)
                        dmAudio.FadeOut(1.0f);
                }
                dmAudio.PlayFX("area_transition");
                // The phase becomes PauseGamePhase, so none of the phase blocks below run while
                // the screen fades.
                eventOnFade = FadeEvents.change_map;
                this.gamePhase = GameTurnPhase.PauseGamePhase;
            }

            // Check delayed for dialog boxes
            if (bWaitingForPlayerToPressEnterOrSpace)
                bDelayingUpdate = true;
            else {
                // We're not waiting for a player...
                // So we should update the delayUpdate status to all actors!
                bDelayingUpdate = false;

                // Walks allActors until it finds the first actor with bSuspendGameWhileExists set.
                // Current reads null past the end of the list, so the loop also stops there, or at
                // an earlier null entry. A suspending actor both delays the update and stops the
                // world update for this tick.
                List<dmActor>.Enumerator anActor = allActors.GetEnumerator();
                anActor.MoveNext();

                while ((anActor.Current != null) && (bDelayingUpdate == false))
                {
                    if (anActor.Current.bSuspendGameWhileExists == true)
                    {
                        bDelayingUpdate = true;
                        bUpdateWorldThisTick = false;
                    }
                    anActor.MoveNext();
                }
            }
            if (dungeonMans != null && dungeonMans.chamberedSpecialPower != null && this.targetingIcon != null)
            {
                // The targeted area is recomputed every frame from the hero's tile to the
                // targeting icon while a power is chambered. It is null otherwise.
                this.selectedPowerArea = dungeonMans.chamberedSpecialPower.MarkTargetedArea(dungeonMans, dungeonMans.Location, targetingIcon.Location, this);
            }
            else
            {
                this.selectedPowerArea = null;
            }

            // also check for smooth moving
            if (!dungeonMans.HalfDoneSmoothMoving())
            {
                // Until the hero is at least halfway through a smooth move, the update is delayed
                // and the world does not tick.
                bDelayingUpdate = true;
                bUpdateWorldThisTick = false;
            }

            // If we're waiting for AP to recover, LET IT RECOVER
            if (this.gamePhase == GameTurnPhase.RecoverAP)
            {
                // AP recovery waits until the hero's smooth move has fully finished. It then
                // refills AP, opens the hero's turn and ages every danger tile by one round. For
                // example, a tile with iDuration 1 drops to 0 and is removed by the RemoveAll that
                // follows.
                if (dungeonMans.DoneSmoothMoving())
                {
                    RecoverAllGameActorsAP();
                    this.gamePhase = GameTurnPhase.WaitForHeroAction;
                    this.theInput.BeginHeroTurn();

                    foreach (DangerTile aTile in dangerTiles)
                    {
                        aTile.iDuration--;
                    }
                    dangerTiles.RemoveAll((d) => { return (d.iDuration <= 0); });
                }
                else
                    bUpdateWorldThisTick = false;
            }

            // Stall the world update if anything needs it stalled.
            if (this.gamePhase == GameTurnPhase.WaitForHeroAction)
            {
                // If creatures had to be moved off the player's tile, the next phase change is
                // held back by half a second.
                bool stackOnPlayer = dmUtilities.CleanCreatureStackingOnPlayer(dungeonMans.Location, theCurrentLevel);
                if (stackOnPlayer == true)
                    DelayNextPhaseForSeconds(0.5f);

                iDebugFramesInPhase++;
                // A return of 0 from TickDelayedGameEvents is taken to mean no delay is still
                // pending. Only then may the phase advance.
                bool bWaitingDelayBeforeChangingPhases = this.TickDelayedGameEvents() == 0 ? true : false;

                // The hero's turn is over once his AP falls below 100. Banners tick, the level
                // runs its end-of-hero-turn work, and the creature list is emptied before the
                // monsters act.
                if ((dungeonMans != null) && (dungeonMans.iCurrentAP < 100)) {
                    if (bWaitingDelayBeforeChangingPhases == true)
                    {
                        this.dungeonMans.TickBanners();
                        this.theCurrentLevel.EndOfHeroTurnUpdate();
                        iDebugFramesInPhase = 0;
                        this.gamePhase = GameTurnPhase.MonsterAction;
                        creaturesThatWeCareAboutFromLastTurn.Clear();
                    }
                }
            }

            // MonsterAction holds the world update on every frame and stays in this phase while
            // any creature still has a full 100 AP to spend.
            if (this.gamePhase == GameTurnPhase.MonsterAction)
            {
                iDebugFramesInPhase++;

                // Monsters can move, so force and update
                bUpdateWorldThisTick = true;

                // Stay here until all monsters have full AP left!
                bool stillWaitingForMonsters = true;
                dmMonster foundMonster = null;

                bool bWaitingDelayBeforeChangingPhases = this.TickDelayedGameEvents() == 0 ? true : false;

                // stillWaitingForMonsters becomes false if any activated, living monster, or any
                // other non-hero creature, still holds 100 AP or more. For example, one active
                // monster at 120 AP keeps the game in this phase. Heroes never count, so idle pets
                // of that type do not stall the round.
                foreach (dmActor anActor in allActors)
                {
                    if (anActor is dmCreature)
                    {
                        if (anActor is dmMonster)
                        {
                            foundMonster = (dmMonster)anActor;
                            if (foundMonster.bActivated == true && foundMonster.health > 0 && foundMonster.iCurrentAP >= 100)
                            {
                                stillWaitingForMonsters = false;
                            }
                        }
                        // Don't wait for idle dmans pets
                        else if (anActor is dmHero)
                        {
                            // no op
                        }
                        else // anActor is a creature that is not a monster?
                        {
                            dmCreature aCreature = (dmCreature)anActor;
                            if (aCreature.iCurrentAP >= 100)
                                stillWaitingForMonsters = false;
                        }
                    }
                }

                // The game moves on to traps once no creature is still ready and no delay is
                // pending. The game moves on right away if the hero has died.
                if ((stillWaitingForMonsters && bWaitingDelayBeforeChangingPhases) || dungeonMans.health <= 0)
                {
                    iDebugFramesInPhase = 0;
                    this.gamePhase = GameTurnPhase.TrapAction;
                }
            }

            // TrapAction waits until every trap and hazard reports UpdateComplete and no delay is
            // pending. It then moves to RecoverAP, which closes the round.
            if (this.gamePhase == GameTurnPhase.TrapAction)
            {
                // Monsters can move, so force and update
                bUpdateWorldThisTick = true;

                // Stay here until all monsters have full AP left!
                bool stillWaitingForTraps = true;

                bool bWaitingDelayBeforeChangingPhases = this.TickDelayedGameEvents() == 0 ? true : false;

                foreach (dmActor anActor in allActors)
                {
                    if (anActor is dmTrap || anActor is dmHazard)
                    {
                        dmUpdateActor trapActor = anActor as dmUpdateActor;
                        if (!trapActor.UpdateComplete())
                            stillWaitingForTraps = false;
                    }
                }

                if ( ( stillWaitingForTraps == true ) && ( bWaitingDelayBeforeChangingPhases == true ) )
                {
                        this.gamePhase = GameTurnPhase.RecoverAP;
                }  
            }

            // When all actors have acted AND all delays are elapsed, Update the world.
            if (!bDelayingUpdate)
            {
                // Instantly guarantee that we update the world on player death
                // so that we make sure everything is primed to teleport
                if (dungeonMans.health <= 0)
                    bUpdateWorldThisTick = false;

                // A resting hero forces a world tick on every frame. Because death only needs
                // health <= 0 but resting needs health >= 0, a resting hero at exactly 0 health
                // ends up with bUpdateWorldThisTick true.
                if ((dungeonMans.bResting) && (dungeonMans.health >= 0))
                    bUpdateWorldThisTick = true;
            }

            // We need to update dmans and then update everything else.
            dungeonMans.Update(this);

            // All other actors are updated here
            List<dmUpdateActor>.Enumerator dmCurrentActor = allUpdateActors.GetEnumerator();
            // bDuringUpdate stays true from here through the removals below. Anything spawned
            // during actor updates goes into actorsToAddAfterUpdate, because adding to
            // allUpdateActors while this enumerator is live would make the next MoveNext throw.
            dmCurrentActor.MoveNext();
            bDuringUpdate = true;
            while (dmCurrentActor.Current != null)
            {
                dmCurrentActor.Current.Update(this);
                dmCurrentActor.MoveNext();
            }
            // Each moving actor steps its smooth movement. Actors that have arrived are dropped
            // afterwards with RemoveAll, because removing them inside the foreach would throw.
            foreach (dmActor smoothMovingActor in allSmoothMovingActors)
            {
                smoothMovingActor.UpdateSmoothMovement(frameDeltaTime);
            }
            allSmoothMovingActors.RemoveAll((dmActor d) => { return d.DoneSmoothMoving(); });

            // After all actors have updated, remove all expired actors from the game
            RemoveAllExpiredActorsFromGame();

            // Creatures that have expired are pruned from the turn-tracking list as well.
            creaturesThatWeCareAboutFromLastTurn.RemoveAll(dmUtilities.RemoveExpiredCreatures);

            // After updates, manually remove all objects that requested removal
            foreach (dmObject anObject in objectsToRemove)
            {
                // Each queued object is taken off the tile at its current location. Locations with
                // no tile are skipped, and the queue is always emptied afterwards.
                WorldTile aTile = theCurrentLevel.GetTile(anObject.Location.X, anObject.Location.Y);
                if (aTile != null)
                    aTile.RemoveObjectFromContainedList(anObject);
            }
            objectsToRemove.Clear();

            this.dungeonMans.PurgeAllRemovedItemsFromInventory();

            bDuringUpdate = false;

            // Now center the camera on dmans. Or the target of his focus fire
            this.UpdateCameraBasedOnActor(dungeonMans);

            // Save game if flagged from clicking [S] or hitting [ESC]
            if (bSaveGameDataAfterUpdate)
            {
                // The flag is cleared before saving, so each request produces exactly one save.
                bSaveGameDataAfterUpdate = false;
                SaveAllGameData();
            }

            // Handle list of objects to add to the game
            foreach (dmObject anObj in objectsToAddAfterUpdate)
                allObjects.Add(anObj);

            // Handle list of objects to add to the game
            foreach (dmActor anActor in actorsToAddAfterUpdate)
            {
                // Note that I don't have priority added here anymore, because it is originally added
                // by using SpawnActorFromArchetype, which does the job of adding actors automatically.
                allActors.Add(anActor);
                // Queued actors join allActors and are then sorted into the creature list and the
                // update list by type. They are not added to allObjects here.
                if (anActor is dmCreature)
                    creaturesThatWeCareAboutFromLastTurn.Add((dmCreature)anActor);
                if (anActor is dmUpdateActor)
                    allUpdateActors.Add((dmUpdateActor)anActor);
            }

            // Both queues are cleared after the flush, so each queued item is added exactly once.
            objectsToAddAfterUpdate.Clear();
            actorsToAddAfterUpdate.Clear();

            // The list is sorted by flat distance from the player after the new creatures are
            // appended, so consumers see the nearest creatures first.
            this.creaturesThatWeCareAboutFromLastTurn.Sort(dmUtilities.SortByFlatDistanceFromPlayer);

            // Always update the target icon so that it can be drawn even when off-screen
            if (targetingIcon != null)
            {
                // The icon updates even while the game is delayed, so it can be drawn when it is
                // off-screen.
                targetingIcon.Update(this);
            }

            // The level updates after all actors, so it sees this frame's positions and additions.
            theCurrentLevel.Update(gameTime, this);

            // Add prompt here
            if (bWaitingForPlayerToPressEnterOrSpace)
            {
                // The prompt is sent to the log on every Update for as long as the game waits for
                // Enter or Space.
                AddStringToLog("^9[Enter]");
            }

            // Keeps the camera height at a minimum of 2.
            if (fCameraHeight < 2)
                fCameraHeight = 2;

            // Exceptions thrown by base.Update are discarded, so the actor timer below is always
            // stopped and read.
            try
            {
                base.Update(gameTime);
            }
            catch
            {
                // ignore
            }

            debugUpdateActorsTimer.Stop();
            lastDebugUpdateActorsMS = (int)debugUpdateActorsTimer.ElapsedMilliseconds;
        }

        /// <summary>
        /// Each of the three lists is filtered with its own expiry predicate. An actor held in
        /// several lists is removed from each of them.
        /// </summary>
        public void RemoveAllExpiredActorsFromGame()
        {
            allActors.RemoveAll(dmUtilities.RemoveExpiredActors);
            allObjects.RemoveAll(dmUtilities.RemoveExpiredObjects);
            allUpdateActors.RemoveAll(dmUtilities.RemoveExpiredUpdateActors);
        }

        /// <summary>
        /// Rolls once on the town name table with 0 as the second argument.
        /// </summary>
        public string GenerateTownName()
        {
            return dmUtilities.RollOnTable("town_name_chart", 0);
        }

        /// <summary>
        /// Rolls once on the dungeon name table with 0 as the second argument.
        /// </summary>
        public string GenerateDungeonName(dmDungeonData dgData, string nearbyTown)
        {
            return dmUtilities.RollOnTable("dungeon_name_chart", 0);
        }

        
        /// <summary>
        /// Swaps the level, either to the overworld or to the area behind currentActivatedGateway.
        /// It relies on bTeleportingToOverworldWithNoGateway, oe_LaunchNonUniqueOutdoorEncounter
        /// and the gateway being set beforehand. Every actor except the hero is dropped from the
        /// lists, then the hero is re-added, the new level is saved, and a fade up is started with
        /// eventOnFade set to resume_game.
        /// </summary>
        private void ChangeMap()
        {
            // Cancel song and dance mode effect
            bSongAndDanceMode = false;

            // Clear the log of anything we were repeatedly printing
            this.ClearLog();

            // Status effects that show banners are stripped before the move.
            if (dungeonMans != null)
                dungeonMans.statusEffects.RemoveAll((dmStatusEffect s) => s.bNeedsBanner);

            // New, handle the addition of dmans back into the array after
            // the save process has culled all actors from the game.
            List<dmActor> dmansList = new List<dmActor>();
            // The hero is kept in a separate list because the three actor lists are emptied after
            // the save. He is put back into allActors and allObjects near the end of this method.
            dmansList.Add(dungeonMans);

            this.SaveAllGameData();

            allActors.Clear();
            allObjects.Clear();
            allUpdateActors.Clear();
            bool bWorthyAreaTransition = false;

            // When travelling through a real gateway, a destination that was rumored, seen or
            // unknown in the gazetteer is promoted to visited.
            if (!bTeleportingToOverworldWithNoGateway && !oe_LaunchNonUniqueOutdoorEncounter)
            {
                // Update gateway to be visited
                GazetteerLocationEntry location = dmGazetteer.GetLocationEntry(currentActivatedGateway.locationDataID);
                if (location != null)
                {
                    if (location.status == LocationStatus.rumored || location.status == LocationStatus.unvisited_but_seen || location.status == LocationStatus.unknown)
                        location.status = LocationStatus.visited;
                }
            }

            // The overworld branch is taken for a gatewayless teleport, or for a gateway flagged
            // bSendToOverworld when no non-unique outdoor encounter is being launched.
            if (bTeleportingToOverworldWithNoGateway || (!oe_LaunchNonUniqueOutdoorEncounter && currentActivatedGateway.bSendToOverworld == true))
            {
                // The overworld must already exist on disk. If it fails to load, an exception is
                // thrown with both expected save paths appended to its message.
                bool bLoaded = LoadMapAndActors("overworld");
                if (!bLoaded)
                {
                    string expectedFilepath = dmUtilities.GetSaveDirectory(iSaveSlot) + "worlds\\" + strActiveWorldName + "\\overworld.map OR worlds\\" + strActiveWorldName + "\\" + strPlayerName + "\\overworld.map";
                    throw new Exception("࣑ ̃ ॅ                                        ǃ        \n        Ĩ         ė       \n    ۖ       ͅ            \n      ࣺ        ć" + expectedFilepath);
                }

                // The hero returns to the position he held when he last left the overworld.
                theCurrentLevel = theWorld;
                dungeonMans.Location = lastOverworldPosition;
                dungeonMans.bIsInOverworld = true;
                dungeonMans.iCurrentFloor = 0; //overworld is always floor 0
                // Sets the countdown to an encounter roll: 30 ticks on the overworld, or 50 when
                // the overworld is the academy.
                dungeonMans.iTicksTillEncounterChance = 30;
                if (theCurrentLevel is dmAcademy)
                    dungeonMans.iTicksTillEncounterChance = 50; // keep Academy as safer
                dmGazetteer.UpdateGatewayStatusOnOverworldLoad((dmVoronoiOverworld)this.theWorld);

                dmAudio.TransitionToOverworld();
            }
            else
            {
                // Loading is tried with saveName first, then with saveName + "_f_1" when arriving
                // from the overworld. For example, a saveName of X falls back to X_f_1. Non-unique
                // outdoor encounters skip both attempts and always generate.
                wgWorldData newMap = null;
                bool bLoadedAreaMap = false;
                // Dont load saved areas if were launching a new encounter
                if (!oe_LaunchNonUniqueOutdoorEncounter)
                {
                    // Try to load the map first. Start with straight up map name
                    bLoadedAreaMap = LoadAreaMap(currentActivatedGateway.saveName);
                }

                // Try secondary dungeon name load
                if (!oe_LaunchNonUniqueOutdoorEncounter && !bLoadedAreaMap && dungeonMans.bIsInOverworld)
                {
                    bLoadedAreaMap = LoadAreaMap(currentActivatedGateway.saveName + "_f_1");
                }

                // Leaving the overworld records the return position. It also marks the move as a
                // worthy transition, which drives the music change and the fade speed below.
                if (dungeonMans.bIsInOverworld)
                {
                    this.lastOverworldPosition = dungeonMans.Location;
                    dungeonMans.bIsInOverworld = false;
                    bWorthyAreaTransition = true;
                }
                // A saved map also restores its actors by map name and runs post-load cleanup. The
                // music only changes on a worthy transition to a different track.
                if (bLoadedAreaMap)
                {
                    // Successfully load level, nothing else needed
                    LoadActorsByMapName(theCurrentLevel.saveName);
                    theCurrentLevel.PostLoadMapCleanup(this);

                    if (bWorthyAreaTransition && theCurrentLevel.genData.trackBGM != dmAudio.GetCurrentTrackName())
                        dmAudio.EnterArea(this.theCurrentLevel.genData.trackBGM, "", 6.75f);
                }
                else // else generate a new level
                {
                    int myAreaThreat = this.currentActivatedGateway.nextAreaThreat;

                    //This block replaces the below hardcoding for several level types
                    switch (currentActivatedGateway.worldArchetypeToLoad.ToLowerInvariant())
                    {

                        case "dmoutdoorencounter":
                            theCurrentLevel = newMap;
                            break;

                        case "dmhermithouse":
                            newMap = new dmHermitHouse();
                            newMap.GenerateWorld(rand.Next(), this, currentActivatedGateway.levelName, currentActivatedGateway.iDestinationFloor, currentActivatedGateway.areaGenerationData, myAreaThreat); // create a new level of the given level
                            theCurrentLevel = newMap;

                            break;

                        // The academy is always generated as floor 0, and its music starts at once
                        // regardless of bWorthyAreaTransition.
                        case "dmacademy":
                            newMap = new dmAcademy();
                            newMap.GenerateWorld(rand.Next(), this, currentActivatedGateway.levelName, 0, currentActivatedGateway.areaGenerationData, myAreaThreat); // create a new level of the given level
                            this.theCurrentLevel = newMap;
                            dmAudio.EnterArea(TrackListing.ACADEMY, 0.0f);


                            break;

                        case "dmbraviantown":
                            newMap = new dmBravianTown();
                            newMap.GenerateWorld(rand.Next(), this, currentActivatedGateway.levelName, 0, currentActivatedGateway.areaGenerationData, myAreaThreat); // create a new level of the given level
                            theCurrentLevel = newMap;

                            break;

                        default:
                            string worldArchetype = currentActivatedGateway.worldArchetypeToLoad;
                            // Any other archetype is created by type name "DungeonMans." +
                            // archetype. A null assembly name in Activator.CreateInstance means
                            // the executing assembly, and Unwrap returns the created instance.
                            newMap = (wgWorldData)(Activator.CreateInstance(null, "DungeonMans." + worldArchetype)).Unwrap();
                            newMap.GenerateWorld(rand.Next(),
                                                   this,
                                                   currentActivatedGateway.levelName,
                                                   currentActivatedGateway.iDestinationFloor,
                                                   currentActivatedGateway.areaGenerationData,
                                                   myAreaThreat); // create a new level of the given level
                            theCurrentLevel = newMap;

                            // the named monsters of the quests sent to this floor wait on it from its making
                            foreach (QuestNamedMonsterTarget target in dmGazetteer.questList.SelectMany(q => q.namedMonstersToCrush))
                            {
                                if (!target.bCrushed && target.strDungeonToSpawnIn == newMap.levelName && target.iFloorToSpawnIn == currentActivatedGateway.iDestinationFloor)
                                {
                                    dmDungeonLevel floor = (dmDungeonLevel)newMap;
                                    // The first choice is any free space in the level. If none is
                                    // valid, the monster spawns beside the entry point used by
                                    // this gateway.
                                    LocValue spot = floor.GetFreeSpaceInLevel();
                                    if (!spot.IsValid())
                                    {
                                        // some floors (a boss arena's) have no free space of that kind: beside the way in, then
                                        spot = floor.FindClearSpaceAdjacentTo(floor.GetStartLocation(currentActivatedGateway), false, false);
                                    }
                                    floor.SpawnCreature(spot, target.monsterArc).Name = target.monsterName;
                                }
                            }

                            if (bWorthyAreaTransition && newMap.genData.trackBGM != dmAudio.GetCurrentTrackName())
                                dmAudio.EnterArea(newMap.genData.trackBGM, newMap.genData.trackEntryStinger, 6.75f);
                            break;
                    }
                }
                // For both loaded and generated areas, the hero is placed at the level's start
                // location for this gateway, and his floor is taken from the gateway.
                dungeonMans.Location = theCurrentLevel.GetStartLocation(currentActivatedGateway);
                theCurrentLevel.AddObjectToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y);
                dungeonMans.iCurrentFloor = currentActivatedGateway.iDestinationFloor;
            }

            // The encounter flag only applies to a single change, so it is reset whatever branch
            // ran.
            oe_LaunchNonUniqueOutdoorEncounter = false;

            //If we've never seen the newly loaded dungeon level, experience it for the first time and start a song and dance!
            if (bTeleportingToOverworldWithNoGateway || !dungeonMans.visitedLocationIDs.Contains(currentActivatedGateway.locationDataID))
            {
                if (!bTeleportingToOverworldWithNoGateway)
                {
                    dungeonMans.visitedLocationIDs.Add(currentActivatedGateway.locationDataID);
                    if (this.theCurrentLevel is dmDungeonLevel && !(this.theCurrentLevel is dmTown))
                        this.StartSongAndDance(SongAndDanceType.new_dungeon);
                }
            }

            // The camera jumps straight to the hero rather than gliding across the new map.
            this.TelebamfCameraToPoint(dungeonMans.Location);

            // The teleport flag, the gateway and the change flag are cleared here, so the next
            // change needs fresh values.
            bTeleportingToOverworldWithNoGateway = false;
            currentActivatedGateway = null;
            bChangeMapThisFrame = false;

            foreach (dmActor anActor in dmansList)
            {
                allActors.Add(anActor);
                allObjects.Add(anActor);
            }

            // Fog of war is processed before the hero's line of sight is calculated.
            theCurrentLevel.ProcessFogOfWar(this);

            //Ensure dims lights are correctly lit at start or restoration of dungeon map
            if (!theCurrentLevel.bAlwaysVisible)
            {
                // On levels that are not always visible, the hero's line of sight is calculated
                // with a range of 20, so the area around him is lit on arrival.
                theCurrentLevel.DoLineOfSightCalcuationForActor(dungeonMans, LOSCalculationType.LOSCalc_HeroLOS,
                    20, this);
            }

            // The new map, its actors, the game data and the gazetteer are all saved once the hero
            // is placed in the new level.
            this.SaveCurrentMap();
            this.SaveCurrentActors();

            this.SaveGameData();
            this.SaveGazetteerData();

            // The renderer takes its unlit and background colors from the new level.
            theRenderer.unlitColor = theCurrentLevel.unlitColor;
            theRenderer.dungeonBGColor = theCurrentLevel.dungeonBGColor;

            // The fade up defaults to speed 1.0. A worthy transition into anything other than an
            // outdoor encounter, town or academy uses 4.0.
            float fadeSpeed = 1.0f;
            if (bWorthyAreaTransition)
            {
                if (theCurrentLevel is dmOutdoorEncounter)
                fadeSpeed = 1.0f;

                else if (
                    !(theCurrentLevel is dmTown) &&
                    !(theCurrentLevel is dmAcademy)
                )
                    fadeSpeed = 4.0f;
            }

            // The camera anchor and the smooth-movement position are snapped to the hero's tile,
            // so he does not glide in from his old coordinates.
            WorldTile newTile = theCurrentLevel.GetTile(dungeonMans.Location);
            newTile.AddObjectToContainedList(dungeonMans);
            vCameraAnchor = dungeonMans.Location;
            dungeonMans.smoothMovement.vCurrentPosition = dungeonMans.Location;

            // Clears the last-attacker reference, which belonged to the old map.
            dungeonMans.lastCreatureToTargetMe = null;

            dungeonMans.RestoreEffectEmitters();

            this.StartFadeUpFromBlack(fadeSpeed, false);
            eventOnFade = FadeEvents.resume_game;
        }

        /// <summary>
        /// Sets the center tile indices and the anchor to the point. The renderer is then told to
        /// jump there instead of chasing.
        /// </summary>
        private void TelebamfCameraToPoint(LocValue moveHere)
        {
            // Get the index of dmans position on the screen
            iXCenterScreenTile = moveHere.X;
            iYCenterScreenTile = moveHere.Y;
            vCameraAnchor = moveHere;

            // Set a quick flag to teleport instead of gliding
            theRenderer.TelebamfCameraToPoint(moveHere);
        }

        /// <summary>
        /// Returns without any change if either the hero's current tile or the destination tile is
        /// missing.
        /// </summary>
        public void TeleportHeroToLocation(LocValue teleportDestination)
        {
            // Remove Dman first
            WorldTile oldTile = theCurrentLevel.GetTile(dungeonMans.Location);
            WorldTile newTile = theCurrentLevel.GetTile(teleportDestination);

            if (oldTile == null)
                return;
            if (newTile == null)
                return;

            // The hero is taken off the old tile before being added to the new one, so he is never
            // contained in both.
            oldTile.RemoveObjectFromContainedList(dungeonMans);
            theCurrentLevel.AddObjectToTile(dungeonMans, newTile);

            // Instantly move him to make sure he's right
            dungeonMans.smoothMovement.vCurrentPosition = teleportDestination;
            dungeonMans.smoothMovement.vDestinationPosition = dungeonMans.smoothMovement.vCurrentPosition;

            // Get the index of dmans position on the screen
            theRenderer.TelebamfCameraToPoint(teleportDestination);
            vCameraAnchor = dungeonMans.smoothMovement.vCurrentPosition;
            theRenderer.bCameraInChaseMode = true;

            // Spawn a poof effect
            dmEmitter anEmitter = SpawnEmitterFromArchetype("summoning_poof");
            anEmitter.Location = dungeonMans.Location;

            // After teleport, end his turn to 0 AP
            dungeonMans.iCurrentAP = 0;
        }

        /// <summary>
        /// With the camera locked, the anchor follows the hero's tile when he is still, and his
        /// interpolated position while he moves or is forced. Unlocked, the anchor only shifts by
        /// the dead-zone offset computed below.
        /// </summary>
        private void UpdateCameraBasedOnActor(dmActor focus)
        {
            if (option_lockCameraToDmans)
            {
                if (focus.DoneSmoothMoving() && focus.bInForcedMovement == false)
                {
                    vCameraAnchor = focus.Location;
                }
                else
                {
                    vCameraAnchor = focus.smoothMovement.vCurrentPosition;
                }
                theRenderer.bCameraInChaseMode = true; // try to chase them
            }
            else
            {
                Vector2 deltaVector = focus.smoothMovement.vCurrentPosition - vCameraAnchor;
                // Over-ride deltaVector to recenter focus and prevent view outside of range

                bool bWillMove = true;
                vCameraAnchor += GetNewCamAnchorPositionBasedOnDelta(deltaVector, ref bWillMove);
                theRenderer.bCameraInChaseMode = true; // try to chase them
            }
        }

        /// <summary>
        /// Unlocked, the delta has a dead zone of ±3 tiles on X and ±1 on Y. For example, X = 5
        /// gives 2, X = -4 gives -1 and Y = 0.5 gives 0. Locked, the full delta is used.
        /// </summary>
        public Vector2 GetNewCamAnchorPositionBasedOnDelta(Vector2 vDelta, ref bool bCameraWillMove)
        {
            Vector2 effectiveDelta = Vector2.Zero;
            if (option_lockCameraToDmans)
            {
                effectiveDelta = vDelta;
            }
            else
            {
                if (vDelta.X > 3)
                    effectiveDelta.X += vDelta.X - 3;
                else if (vDelta.X < -3)
                    effectiveDelta.X += vDelta.X + 3;

                if (vDelta.Y > 1)
                    effectiveDelta.Y += vDelta.Y - 1;
                else if (vDelta.Y < -1)
                    effectiveDelta.Y += vDelta.Y + 1;
            }
            // Now check to see if the anchor + delta position would force the camera to wander into the void
            int iXTiles = (int)theRenderer.fWindowXSize / 128;
            int iYTiles = (int)theRenderer.fWindowYSize / 128;
            Vector2 cameraTarget = vCameraAnchor + effectiveDelta - new Vector2(iXTiles, iYTiles);

            // Always prevent the camera from wandering into the void, it's stupid

            float camX = cameraTarget.X;
            float camY = cameraTarget.Y;
            // The target is clamped to the range 0 to WorldSize minus the tile count on each axis.
            // bCameraWillMove reports whether that clamped position differs from the renderer's
            // current camera position.
            camX = Math.Max(camX, 0);
            camY = Math.Max(camY, 0);
            camX = Math.Min(camX, theCurrentLevel.WorldSizeX - iXTiles);
            camY = Math.Min(camY, theCurrentLevel.WorldSizeY - iYTiles);
            bCameraWillMove = (camX != theRenderer.fCameraXPosition || camY != theRenderer.fCameraYPosition);

            // Locked mode returns the offset from the renderer's camera to the clamped target.
            // Unlocked mode returns the dead-zone delta unclamped, so there the clamp only affects
            // the flag.
            if (option_lockCameraToDmans == true)
            {
                return new Vector2(camX - theRenderer.fCameraXPosition, camY - theRenderer.fCameraYPosition);
            }
            else
                return effectiveDelta;
        }

        /// <summary>
        /// Measures the focus actor's distance from the stored center tile. Once it is more than 3
        /// tiles away on X or 1 on Y, that axis recenters on dungeonMans and the renderer is set to
        /// chase.
        /// </summary>
        private void OldUpdateCameraBasedOnActor(dmActor focus)
        {
            // Get the index of dmans position on the screen
            int xDistFromCenter = focus.Location.X - iXCenterScreenTile;
            int yDistFromCenter = focus.Location.Y - iYCenterScreenTile;

            if (xDistFromCenter < -3 || xDistFromCenter > 3)
            {
                iXCenterScreenTile = dungeonMans.Location.X;
                theRenderer.bCameraInChaseMode = true; // try to chase them
            }

            if (yDistFromCenter < -1 || yDistFromCenter > 1)
            {
                iYCenterScreenTile = dungeonMans.Location.Y; ;
                theRenderer.bCameraInChaseMode = true; // try to chase them
            }
        }
        #endregion

        #region InventoryUI and Equipment

        public bool GetEquipmentManagerKeyPresses(ref bool bSelectPressed)
        {
            // Equipment-manager navigation uses the same grid and keys as the inventory.
            return GetInventoryKeyPresses(ref bSelectPressed);   
        }

        /// <summary>
        /// The inventory is a grid 7 items wide, so up and down move by 7 and diagonals combine ±1
        /// with ±7. For example, index 10 with UpLeft becomes 10 - 1 - 7 = 2. Returns false only on
        /// Close; Select or Enter set bSelectPressed.
        /// </summary>
        private bool GetInventoryKeyPresses(ref bool bSelectPressed)
        {
            int numColumns = 7;
            int selectionDelta = 0;

            // Always on the left side in Xna MO11 - avoids shops being inaccessable.
            bOnLeftSideOfShopWindow = true;

            // Adjust selection
            if (bOnLeftSideOfShopWindow)
            {
                if (theInput.ExecutedActions.Contains(ActionButton.UpLeft))
                {
                    selectionDelta--;
                    selectionDelta -= numColumns;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.UpRight))
                {
                    selectionDelta++;
                    selectionDelta -= numColumns;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.DownLeft))
                {
                    selectionDelta--;
                    selectionDelta += numColumns;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.DownRight))
                {
                    selectionDelta++;
                    selectionDelta += numColumns;
                }

                else if (theInput.ExecutedActions.Contains(ActionButton.Right))
                {
                    if ((bShopMode == true) && (bOnLeftSideOfShopWindow == false))
                        return true; // Act like we clicked something

                    selectionDelta++;
                    // Moving right from the last column, or from the last item, flips
                    // bOnLeftSideOfShopWindow to false and plays a click.
                    if (iSelectedInventoryItemIndex % numColumns == numColumns - 1
                        || iSelectedInventoryItemIndex + 1 >= displayInventoryList.Count)
                    {
                        bOnLeftSideOfShopWindow = false;
                        dmAudio.PlayUIFX("ui_click_02");
                    }
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Left))
                {
                    if (bOnLeftSideOfShopWindow == false)
                    {
                        // Returning left only resets to the left side from doll positions 7, 11 or
                        // 9. It then selects index numColumns - 1, the last column of the first
                        // row.
                        if (theRenderer.currentDollPosition == theRenderer.dollPositions[7] ||
                            theRenderer.currentDollPosition == theRenderer.dollPositions[11] ||
                            theRenderer.currentDollPosition == theRenderer.dollPositions[9])
                        {
                            bOnLeftSideOfShopWindow = true;
                            iSelectedInventoryItemIndex = numColumns - 1;
                        }
                    }
                    if ((bShopMode == true) && (bOnLeftSideOfShopWindow == false))
                        return true; // Act like we clicked something

                    selectionDelta--;
                }
                else if (theInput.ExecutedActions.Contains(ActionButton.Up))
                    selectionDelta -= numColumns;
                else if (theInput.ExecutedActions.Contains(ActionButton.Down))
                    selectionDelta += numColumns;
            }
            // The new index is clamped into the list. For example, index 3 moving Up gives -4,
            // which clamps to 0.
            iSelectedInventoryItemIndex = (int)MathHelper.Clamp((float)(iSelectedInventoryItemIndex + selectionDelta), (float)0, (float)(displayInventoryList.Count - 1));

            // Usage
            if (theInput.ExecutedActions.Contains(ActionButton.Select) || theInput.ExecutedActions.Contains(ActionButton.Enter))
            {
                bSelectPressed = true;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                return false; // Signal to finish processing with inventory menu
            }
            return true;
        }


        public bool EquipHeroItemBasedOnSelectionInEquipmentManager(bool bAltSlot = false)
        {
            // An out-of-range selection resets iOokInvItemIdx to 0 and equips nothing. Items that
            // are not equippable are also refused.
            if (this.iOokInvItemIdx < 0 || iOokInvItemIdx >= this.displayInventoryList.Count)
            {
                this.iOokInvItemIdx = 0;
                return false;
            }
            dmItem selectedItem = this.displayInventoryList[this.iOokInvItemIdx].myItem;
            if (!(selectedItem is dmEquippable))
            {
                return false;
            }

            // Rings do not equip here. A two-choice dialog opens instead, with the hero's dialog
            // reason and item stored, and the method returns false.
            if (selectedItem is dmRing)
            {
                dmDialogBox newDialog = new dmDialogBox();
                newDialog.instigatorSprites.Add(selectedItem.sprite);
                newDialog.iNumResponses = 2;

                newDialog.strDialogText = "松 ̻ " + selectedItem.GetName() + "̈ ʹ    ɫ 訣 Coۍ rആrL3east 薈h絒sence   4铙 l怮g fingu扽ǲ#o;mǒtin0 ʢ1 iy钑 ";
                string toPrintInEmptyTab = "";
                string toPrintInFullTab = "";
                // Response 0 describes the left ring slot and response 1 the right ring slot,
                // showing "empty" or naming the ring to be replaced.
                if (this.dungeonMans.equippedItems[(int)EquipIndices.LeftRing] == null)
                {
                    toPrintInEmptyTab = "empty";
                }
                else
                {
                    toPrintInEmptyTab = "Replace with " + this.dungeonMans.equippedItems[(int)EquipIndices.LeftRing].GetName();
                }
                newDialog.dialogResponses[0] = toPrintInEmptyTab;
                if (this.dungeonMans.equippedItems[(int)EquipIndices.RightRing] == null)
                {
                    toPrintInFullTab = "empty";
                }
                else
                {
                    toPrintInFullTab = "Replace with " + this.dungeonMans.equippedItems[(int)EquipIndices.RightRing].GetName();
                }
                newDialog.dialogResponses[1] = toPrintInFullTab;
                newDialog.bUseInventoryEquipmentDialogBox = true;
                this.dungeonMans.dialogReason = HeroDialogReason.HERODR_EquipRing;
                this.dungeonMans.itemInDialogBox = selectedItem;
                this.SpawnDialog(newDialog);
                return false;
            }
            if (selectedItem is dmWeapon)
            {
                dmWeapon selectedWeapon = (dmWeapon)selectedItem;
                // The bitmask test opens the weapon-or-off-hand dialog only for a versatile weapon
                // that is not ranged, when the hero is proficient with one-handed equipment.
                if ((selectedWeapon.itemInfoFlags & (ulong)(dmItemInfoFlags.kweap_Versatile)) != 0 && !(selectedWeapon is dmRangedWeapon) && (this.dungeonMans.proficientEquippableTypes & (ulong)Equippable_Types.EQUIP1H) != 0)
                {
                    dmDialogBox newDialog = new dmDialogBox();
                    newDialog.instigatorSprites.Add(selectedItem.sprite);
                    newDialog.iNumResponses = 2;

                    newDialog.strDialogText = "松 ̻ " + selectedItem.GetName() + "̈ ʹ    ɫ 訣 Coۍ rആrL5east 薈h絒sence   4铙 l怮g fingu扽ǲ#o;mǒtin0 ʢ1 iy钑 ";
                    string toPrintInWeaponTab = "";
                    string toPrintInOffHandTab = "";
                    if (this.dungeonMans.equippedItems[(int)EquipIndices.Weapon] == null)
                    {
                        toPrintInWeaponTab = "nothing";
                    }
                    else
                    {
                        toPrintInWeaponTab = "Replace with " + this.dungeonMans.equippedItems[(int)EquipIndices.Weapon].GetName();
                    }
                    // Response 0 describes the main weapon slot and response 1 the off-hand slot,
                    // showing "nothing" or naming the item to be replaced.
                    newDialog.dialogResponses[0] = toPrintInWeaponTab;
                    if (this.dungeonMans.equippedItems[(int)EquipIndices.OffHand] == null)
                    {
                        toPrintInOffHandTab = "nothing";
                    }
                    else
                    {
                        toPrintInOffHandTab = "Replace with " + this.dungeonMans.equippedItems[(int)EquipIndices.OffHand].GetName();
                    }
                    newDialog.dialogResponses[1] = toPrintInOffHandTab;
                    newDialog.bUseInventoryEquipmentDialogBox = true;
                    this.dungeonMans.dialogReason = HeroDialogReason.HERODR_Equip1HWeaponInHands;
                    this.dungeonMans.itemInDialogBox = selectedItem;
                    this.SpawnDialog(newDialog);
                    return false;
                }
            }
            dmItem swappedItem = null;
            // All other equippables go straight to Equip with bAltSlot. A failure plays the back
            // sound, and the inventory tab is refilled and re-sorted either way.
            bool bEquipWorkedRight = dungeonMans.Equip((dmEquippable)displayInventoryList[iOokInvItemIdx].myItem, bAltSlot, ref swappedItem);
            if (bEquipWorkedRight == false)
                dmAudio.PlayUIFX("ui_back_01");
            this.FillAndSortCurrentInventoryTab();

            return bEquipWorkedRight;
        }

        #endregion
    }
}
