/*
 * Sets up the window, graphics device and renderer, and keeps the back buffer, fullscreen state
 * and renderer sizes in step when the window changes. It also drives the level editor's mouse and
 * keyboard brushes and its binary level save and load, the quest accept and turn-in dialogs, the
 * item-reveal overlay, the 255-entry message log and console, tooltips, danger tiles and floating
 * text. Floating text goes to a deferred list while bDuringUpdate is set, so the actor lists are
 * not changed in the middle of an update. Most content loaders share entityDefs: the parser fills
 * it from a folder's files, a Build method turns the definitions into archetypes, and then it is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.IO;


namespace DungeonMans
{
    public partial class dmGame : Game
    {
        /// <summary>
        /// Seconds the reveal overlay's fill bar takes to reach full; a timer of 0.5 gives 0.5 /
        /// 1.25 = 0.4 of the bar.
        /// </summary>
        private float sad_ri_BarFillTime = 1.25f;
        public bool bOokMode = true;
        public bool bAllowPhoneHome = true;
        /// <summary>
        /// Last windowed size, saved before switching to fullscreen and restored when fullscreen is
        /// turned off again.
        /// </summary>
        public int iOldScreenWidth = 1280;
        public int iOldScreenHeight = 800;
        public string strPlayerName = "dungeonmans";

        #region Setup
        /// <summary>
        /// Creates the graphics manager, input, log buffers and renderer in order. The version
        /// enums are set first and the static helpers get this instance through AssignGame before
        /// anything else runs.
        /// </summary>
        public dmGame()
        {
            GameVersion = DungeonmansGameVersions.GameVersion_Steam01;
            ActorVersion = DungeonmansActorVersions.ActorVersion_SteamEarlyAccess_1_2;
            WorldVersion = DungeonmansWorldVersions.WorldVersion_SteamEarlyAccess_1_3;
            GazetteerVersion = DungeonmansGazetteerVersions.V_12_QUESTS;
            ArmoryVersion = DungeonmansArmoryVersions.ArmoryVersion_Blueprints;
            MasterBuildVersion = DungeonmansMasterBuildVersion.SteamEarlyAccess1_2_2;
            ItemVersion = DungeonmansItemVersions.ItemVersion_1_2_Hotfix;


            graphics = new GraphicsDeviceManager(this);
            theInput = new dmInput(this);
            Content.RootDirectory = "Content";
            overworldRoadTileList = new List<int>();

            // Init new members
            logMessages = new logMessageInfo[255];
            // Console messages and console commands use the same 255 slots as the log;
            // AddStringToConsole shifts entries down from index 254, so the arrays must keep this
            // length.
            consoleMessages = new logMessageInfo[255];
            consoleCommands = new string[255];
            dmUtilities.AssignGame(this);
            dmRecordBook.AssignGame(this);
            dmArmory.AssignGame(this);

            bWaitingForPlayerToPressEnterOrSpace = false;
            iDebugWorldCount = 0;


            Window.Title = "DungeonmansEarlyAccess 1.4.1";
            Window.AllowUserResizing = true;

            listBoxList = new List<dmObject>();
            debugRenderTimer = new Stopwatch();
            debugUpdateWorldTimer = new Stopwatch();
            debugUpdateActorsTimer = new Stopwatch();
            debugUpdateUIAndInputTimer = new Stopwatch();

            // Get the parent Form:
            IntPtr hWnd = Window.Handle;
            // Finds the Windows Forms control behind the game window's handle and casts it to a
            // Form so the host window can be resized directly.
            var ctrl = System.Windows.Forms.Control.FromHandle(hWnd);
            var form = (System.Windows.Forms.Form)ctrl;

            // The form is shrunk to 2x2 before the preferred 1280x800 back buffer is applied just
            // below.
            form.Size = new System.Drawing.Size(2, 2);
            
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 800;
            // The preferred sizes take effect only when ApplyChanges is called.
            graphics.ApplyChanges();

            // The renderer is built after the first ApplyChanges and gets the same graphics
            // manager.
            theRenderer = new wg2DRenderer(this, graphics);
            theUIFrames = new dmUIMouseFrameManager();


            // Subscribed only after theRenderer exists, because the handler writes renderer sizes
            // and rebuilds its render targets.
            Window.ClientSizeChanged += this.Window_ClientSizeChanged;
            // Vsync starts off for windowed play; Window_ClientSizeChanged turns it on when
            // entering fullscreen and off again when leaving.
            graphics.SynchronizeWithVerticalRetrace = false;
            this.IsFixedTimeStep = true;
            // A 16 ms fixed step gives 62.5 updates a second, just above a 60 fps target.
            this.TargetElapsedTime = TimeSpan.FromMilliseconds(16); //1 ms headroom below 60 fps target
            graphics.ApplyChanges();

            spendProofsDialog = new ui_spendProofsOfStremfDialog();
            moveShardDialog = new ui_moveStarShardDialog();
            museumIdentifyItemsDialog = new ui_identifyMysteriousItemsDialog();

            dangerTiles = new List<DangerTile>();
            delayedGameEvents = new List<DelayedGameEvent>();


        }

        private void SetProcessorCoreMode()
        {
        }

        /// <summary>
        /// Handles three cases. With fullscreen requested but not active, it saves the windowed
        /// size and switches to the display mode's size. With fullscreen not requested, it returns
        /// to windowed mode, restoring the saved size if it was fullscreen. With fullscreen
        /// requested and already active, neither branch runs and the viewport size is used as it
        /// is. The renderer is then resized and its render targets are rebuilt.
        /// </summary>
        public void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            int width, height;
            width = this.graphics.GraphicsDevice.Viewport.Width;
            height = this.graphics.GraphicsDevice.Viewport.Height;

            if (option_fullScreen && !this.graphics.IsFullScreen)
            {

                // Saves the current windowed viewport, e.g. 1600x900, so turning fullscreen off
                // later can bring it back.
                iOldScreenHeight = height;
                iOldScreenWidth = width;
                width = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                height = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                this.graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                this.graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                this.graphics.IsFullScreen = true;
                this.graphics.SynchronizeWithVerticalRetrace = true;
            }
            else if (!option_fullScreen)
            {
                // When leaving fullscreen, the saved windowed size replaces the fullscreen
                // viewport size; e.g. 1920x1080 becomes 1600x900 again.
                if (this.graphics.IsFullScreen)
                {
                    width = iOldScreenWidth;
                    height = iOldScreenHeight;
                }

                // The size kept here becomes the restore size for the next trip to fullscreen.
                iOldScreenWidth = width;
                iOldScreenHeight = height;
                this.graphics.PreferredBackBufferWidth = width;
                this.graphics.PreferredBackBufferHeight = height;
                this.graphics.IsFullScreen = false;
                this.graphics.SynchronizeWithVerticalRetrace = false;
            }
            // The clamp affects only the values handed to the renderer below; the preferred back
            // buffer sizes above were already set from the unclamped width and height.
            width = (int)MathHelper.Clamp(width, 0, 2048);
            height = (int)MathHelper.Clamp(height, 0, 2048);
            graphics.ApplyChanges();
            // The renderer's logical size never drops below 1280x800. A 1024x600 window still
            // reports 1280x800, and editor mouse scaling relies on this ratio.
            theRenderer.fWindowXSize = Math.Max(width, 1280);
            theRenderer.fWindowYSize = Math.Max(height, 800);
            // Holds one entry per 32-pixel block. At 1280x800 this is (1281 / 32) * (801 / 32) =
            // 40.03 * 25.03 = 1002.03, which truncates to 1002 entries.
            theRenderer.ui_renderblocks = new int[(int)((1 + width) / 32.0f * ((1+height) / 32.0f))];
            // Render targets depend on the window size, so they are recreated after every size
            // change.
            theRenderer.CreateRenderTargets();
            theRenderer.CreateQuadBeamParameters();;
        }
        #endregion

        #region NewWorldSpecs

        public void HideUI(bool bHideme)
        {
            bHideGameUI = bHideme;
        }
        #endregion

        #region MainUpdateAndRenderLoop
        public double frameDeltaTime
        {
            // The value is stored elsewhere in the class; this property only exposes it read-only.
            get { return m_dFrameTime; }
        }

        #endregion

        #region Input

        /// <summary>
        /// The mouse states are passed by ref so the caller's previous and current states roll
        /// forward on each call. The pointer is converted from window pixels into the renderer's
        /// logical space and then into a world tile. While a button is held, its action repeats on
        /// every call.
        /// </summary>
        public void EditMode_HandleMouseInput(ref MouseState currentMouseState, ref MouseState previousMouseState)
        {
            theInput.bHideMouse = false;
            previousMouseState = currentMouseState;
            currentMouseState = Mouse.GetState(); 
            // Converts window pixels to logical pixels. A renderer width of 1280 over a 1024-pixel
            // viewport gives 1.25, so mouse x 512 maps to 640.
            float scaleX = theRenderer.fWindowXSize / GraphicsDevice.Viewport.Width;
            float scaleY = theRenderer.fWindowYSize / GraphicsDevice.Viewport.Height;

            Vector2 scaledMouse = new Vector2(currentMouseState.X, currentMouseState.Y);
            scaledMouse.X *= scaleX;
            scaledMouse.Y *= scaleY;
            theInput.vMousePosition = scaledMouse;
            LocValue mouseLocInWorld = theRenderer.GetLocValueFromScreenCoordinates(theInput.vMousePosition);
            bool lmb = currentMouseState.LeftButton == ButtonState.Pressed;
            bool rmb = currentMouseState.RightButton == ButtonState.Pressed;
            // In tile mode the left button paints the primary terrain and the right button paints
            // the secondary. Holding shift instead copies that terrain from the clicked tile.
            if(editmode_brushMode == LevelEditBrushType.tiles)
            {
                if(lmb)
                {
                    if(theInput.bShiftIsDown)
                    {
                        EditMode_ClonePrimaryTerrainFrom(mouseLocInWorld);
                    }
                    else
                    {
                        EditMode_ChangeTileToPrimaryTerrain(mouseLocInWorld);
                    }

                }
                
                if(rmb)
                {
                    if (theInput.bShiftIsDown)
                    {
                        EditMode_CloneSecondaryTerrainFrom(mouseLocInWorld);
                    }
                    else
                    {
                        EditMode_ChangeTileToSecondaryTerrain(mouseLocInWorld);
                    }
                }
            }
            else
            {
                // In object mode the left button places the current brush actor and the right
                // button removes editor actors. Both can happen in the same call if both buttons
                // are down.
                if (lmb)
                {
                    EditMode_AddBrushObjectToTileAt(mouseLocInWorld);
                }
                if (rmb)
                {
                    EditMode_RemoveEditorObjectsFromTileAt(mouseLocInWorld);
                }
            }
            // Clears queued movement so clicks made while editing are not acted on as hero moves.
            theInput.ClearQueuedMovement();
        }

        /// <summary>
        /// Editor_1 is tested before Editor_2, so if both fire in one call, tile mode wins. Each
        /// direction action moves the hero one tile. Two directions together are applied as two
        /// separate one-tile moves.
        /// </summary>
        public void EditMode_HandleKeyboardInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.Editor_1))
            {
                this.editmode_brushMode = LevelEditBrushType.tiles;
                dmAudio.PlayUIFX("ui_decrease_02");
            }
            else if(theInput.ExecutedActions.Contains(ActionButton.Editor_2))
            {
                this.editmode_brushMode = LevelEditBrushType.objects;
                dmAudio.PlayUIFX("ui_increase_02");
            }

            if (this.editmode_brushMode == LevelEditBrushType.tiles)
            {
                int next = this.editmode_primaryTerrain;
                if(theInput.ExecutedActions.Contains(ActionButton.Editor_A))
                {
                    next--;
                    dmAudio.PlayUIFX("ui_decrease_01");
                }
                else if(theInput.ExecutedActions.Contains(ActionButton.Editor_D))
                {
                    next++;                    
                    dmAudio.PlayUIFX("ui_increase_01");
                }
                // Wraps the terrain index. With 10 terrains, 9 + 1 gives 10 % 10 = 0. Going 0 - 1
                // gives -1, and C# % keeps the sign, so -1 % 10 is -1; the check below turns that
                // into 9.
                next = next % this.editmode_iMaxTerrains;
                if (next < 0)
                {
                    next = this.editmode_iMaxTerrains -1;
                }

                this.editmode_primaryTerrain = next;
            }

            if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                this.MoveActorToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y - 1, false);
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                this.MoveActorToTile(dungeonMans, dungeonMans.Location.X, dungeonMans.Location.Y + 1, false);
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Right))
            {
                this.MoveActorToTile(dungeonMans, dungeonMans.Location.X + 1, dungeonMans.Location.Y, false);
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Left))
            {
                this.MoveActorToTile(dungeonMans, dungeonMans.Location.X - 1, dungeonMans.Location.Y, false);
            }

        }

        /// <summary>
        /// Places a new actor of the brush's archetype on the tile, but only if the tile does not
        /// already hold an object with that archetype name, so repeated clicks or held buttons do
        /// not stack copies. Off-map locations give a null tile and are ignored.
        /// </summary>
        private void EditMode_AddBrushObjectToTileAt(LocValue location)
        {
            WorldTile tile = this.theCurrentLevel.GetTile(location);
            if(tile != null)
            {
                bool bAllowSpace = true;
                
                foreach(dmActor actor in tile.ContainedObjects())
                {
                    if(actor.ArchetypeName == this.editmode_currentLevelEditorActor.ArchetypeName)
                    {
                        bAllowSpace = false;
                    }
                }


                if (bAllowSpace)
                {
                    // The new actor is spawned by archetype name, so it is a separate instance
                    // from the brush actor.
                    dmLevelEditorActor newActor = SpawnActorFromArchetype(this.editmode_currentLevelEditorActor.ArchetypeName) as dmLevelEditorActor;
                    this.theCurrentLevel.AddObjectToTile(newActor, tile);
                    dmAudio.PlayUIFX("ui_increase_03");
                }
            }
        }

        /// <summary>
        /// Removes only dmLevelEditorActor objects from the tile and leaves other contents in
        /// place. Each removed actor is flagged bRemove and taken out of allActors.
        /// </summary>
        private void EditMode_RemoveEditorObjectsFromTileAt(LocValue mouseLocInWorld)
        {
            WorldTile tile = this.theCurrentLevel.GetTile(mouseLocInWorld);
            if (tile != null)
            {
                List<dmActor> toRemove = new List<dmActor>();
                foreach (dmActor actor in tile.ContainedObjects())
                {
                    if(actor is dmLevelEditorActor)
                    {
                        actor.bRemove = true;
                        this.allActors.Remove(actor);
                        toRemove.Add(actor);
                    }
                }
                // Removal from the tile happens in a second loop so the tile's contents do not
                // change while ContainedObjects is being enumerated above. The sound plays once
                // for each removed actor.
                foreach(dmActor actor in toRemove)
                {
                    tile.RemoveObjectFromContainedList(actor);
                    dmAudio.PlayUIFX("ui_decrease_03");
                }
            }
        }
        /// <summary>
        /// Writes the current level in binary. The file holds an int32 width and an int32 height,
        /// then for each tile in index order an int32 terrain, an int32 count, and that many
        /// length-prefixed archetype strings. Only dmLevelEditorActor objects are saved.
        /// FileMode.Create overwrites any earlier file with the same name, and a timestamped copy
        /// is then made next to it.
        /// </summary>
        public void EditMode_SaveLevel(string strSaveName)
        {
            string saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\DungeonmansLevelEdit";
            if (!System.IO.Directory.Exists(saveDir))
            {
                System.IO.Directory.CreateDirectory(saveDir);
            }

            // The name is lowercased, and the loader lowercases the same way, so names match
            // regardless of case; the folder keeps its case for case-sensitive file systems.
            string saveAs = saveDir + @"\" + strSaveName.ToLowerInvariant() + ".dmans";
            FileStream stream = new FileStream(saveAs, FileMode.Create);
            BinaryWriter br = new BinaryWriter(stream);

            br.Write(theCurrentLevel.WorldSizeX);
            br.Write(theCurrentLevel.WorldSizeY);

            for(int i=0; i < theCurrentLevel.worldTileData.Length; i++)
            {
                WorldTile tile = theCurrentLevel.GetTile(i);
                br.Write((int)tile.iTerrain);
                // Editor actors are gathered first so the count can be written before their names;
                // EditMode_LoadLevel reads the count and then exactly that many strings.
                List<string> written = new List<string>();
                foreach(dmActor actor in tile.ContainedObjects())
                {
                    if (actor is dmLevelEditorActor)
                    {
                        written.Add(actor.ArchetypeName);
                    }
                }
                br.Write(written.Count<string>());
                if (written.Count<string>() > 0)
                {
                    foreach (string loc in written)
                    {
                        br.Write(loc);
                    }
                }
            }

            br.Close();
            stream.Close();

            // The copy's suffix is the number of whole seconds between a fixed reference moment
            // and the local time now, with the fraction truncated by the int cast. Saves made at
            // least a second apart get distinct backups, e.g. crypt.dmans plus
            // crypt_12345678.dmans.
            DateTime default1970start = new DateTime(2014,7,31);
            long beginEpoch = default1970start.Ticks;

            DateTime dtnow = DateTime.Now;
            long endEpoch = dtnow.Ticks;

            long currMilli = endEpoch - beginEpoch;
            TimeSpan timer = new TimeSpan(currMilli);

            int secondsAsUnique = (int)timer.TotalSeconds;
            string differentiatingString = secondsAsUnique.ToString();

            string saveAsDefaulted = saveDir + @"\" + strSaveName.ToLowerInvariant() + "_" + differentiatingString + ".dmans";


            // Passing true lets the copy overwrite a backup that has the same second-count name.
            System.IO.File.Copy(saveAs, saveAsDefaulted, true);
        }

        /// <summary>
        /// Reads the format written by EditMode_SaveLevel in the same order. A missing file logs a
        /// console line and returns, leaving the level untouched.
        /// </summary>
        public void EditMode_LoadLevel(string strLoadName)
        {
            string saveDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\DungeonmansLevelEdit";
            string loadName = saveDir + @"\" + strLoadName.ToLowerInvariant() + ".dmans";
            if(!System.IO.File.Exists(loadName))
            {
                this.AddStringToConsole("Noooooope");
                return;
            }
            FileStream stream = new FileStream(loadName, FileMode.Open);
            BinaryReader r = new BinaryReader(stream);

            int sizeX = r.ReadInt32();
            int sizeY = r.ReadInt32();
            // The level is rebuilt at the saved size before tiles are read, so tile index i here
            // matches the index the save wrote.
            theCurrentLevel.CreateNewFromLevelEditor(sizeX, sizeY);

            for(int i=0; i < (sizeX * sizeY); i++)
            {
                WorldTile tile = theCurrentLevel.GetTile(i);
                tile.iTerrain = (TerrainType)r.ReadInt32();
                int readMe = r.ReadInt32();
                if (readMe > 0)
                {
                    for (int containedIndex = 0; containedIndex < readMe; containedIndex++)
                    {
                        string arch = r.ReadString();
                        dmLevelEditorActor getable = SpawnActorFromArchetype(arch) as dmLevelEditorActor;
                        theCurrentLevel.AddObjectToTile(getable, tile);
                    }
                }
            }



            r.Close();
            stream.Close();

            // Render tiles are regenerated only after every tile's terrain and objects are in
            // place. The hero is then placed at tile (3, 3).
            theCurrentLevel.GenerateRenderTiles();
            this.MoveActorToTile(dungeonMans, 3, 3, false);
        }

        public dmSprite EditMode_GetBrushObjectSprite()
        {
            // The preview sprite is looked up by the current brush actor's sprite name.
            return this.theRenderer.GetSpriteByName(this.editmode_currentLevelEditorActor.spriteName);
        }

        /// <summary>
        /// Spawns the monster archetype named by each editor actor onto that actor's own tile.
        /// Actors whose strMonsterToSpawnArc is null are skipped.
        /// </summary>
        public void EditMode_PulseAllEditorActors()
        {
            // Editor actors are copied into a separate list first, so the spawning loop does not
            // enumerate allActors.
            List<dmLevelEditorActor> toBeOperated = new List<dmLevelEditorActor>();
            foreach(dmActor actor in allActors)
            {
                dmLevelEditorActor cast = actor as dmLevelEditorActor;
                if(cast != null)
                {
                    toBeOperated.Add(cast);
                }
            }
            foreach(dmLevelEditorActor actor in toBeOperated)
            {
                if(actor.strMonsterToSpawnArc != null)
                {
                    dmActor spawned = SpawnActorFromArchetype(actor.strMonsterToSpawnArc);
                    this.theCurrentLevel.AddObjectToTile(spawned, actor.Location.X, actor.Location.Y);
                }
            }
        }

        /// <summary>
        /// Records the giver and looks up the quest by name for the dialog. It also sets
        /// bUpdateWorldThisTick to false for the current tick.
        /// </summary>
        public void EnableQuestAcceptDialog(dmActor questGiver, string strQuestName)
        {
            currentQuestInteractionActor = questGiver;

            questInDialog = dmGazetteer.GetQuest(strQuestName);
            bQuestAcceptDialogMode = true;
            this.bUpdateWorldThisTick = false;
        }
        /// <summary>
        /// Same setup as the accept dialog, but turns on turn-in mode instead; AcceptCurrentQuest
        /// tells the two apart by the quest's giverState.
        /// </summary>
        public void EnableQuestTurninDialog(dmActor questGiver, string strQuestName)
        {
            currentQuestInteractionActor = questGiver;

            questInDialog = dmGazetteer.GetQuest(strQuestName);
            bQuestTurnInDialogMode = true;
            this.bUpdateWorldThisTick = false;
        }
        /// <summary>
        /// Accept is tested first, so if a yes and a no action arrive together, the quest is
        /// accepted. With neither, the dialog stays open.
        /// </summary>
        private void HandleQuestDialogInput()
        {
            bool accept = false;
            bool decline = false;
            if (theInput.ExecutedActions.Contains(ActionButton.DialogYes) || theInput.ExecutedActions.Contains(ActionButton.DialogA))
            {
                accept = true;

            }
            else if (theInput.ExecutedActions.Contains(ActionButton.DialogNo) || theInput.ExecutedActions.Contains(ActionButton.DialogB) || theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                decline = true;
            }
            if (accept)
            {
                AcceptCurrentQuest();
            }
            else if (decline)
            {
                DeclineCurrentQuest();
            }
        }

        /// <summary>
        /// Serves both the accept and the turn-in dialog. Both dialog flags are cleared first. A
        /// quest whose giverState is complete pays out coins and XP, clears the townsperson's
        /// quest, and leaves the hero's list. Otherwise the quest is handed to the hero and marked
        /// as taken but not complete.
        /// </summary>
        public void AcceptCurrentQuest()
        {

            bQuestAcceptDialogMode = false;
            bQuestTurnInDialogMode = false;

            if (this.questInDialog.giverState == QuestGiverState.QGS_QuestComplete)
            {
                this.dungeonMans.iMoney += questInDialog.iCoinAward;
                this.dungeonMans.AwardXP(questInDialog.iXPAward, true);
                this.questInDialog.bQuestCompleted = true;


                // The quest actor is cast to dmTownsmans with as, so both branches rely on the
                // giver having been a townsperson.
                dmTownsmans toClear = currentQuestInteractionActor as dmTownsmans;
                toClear.questToGive = null;
                toClear.UpdateQuestGiverStatus(this);
                dmGazetteer.heroCurrentQuestList.Remove(questInDialog);

                // questInDialog is cleared only on turn-in; after an accept it still points at the
                // quest.
                questInDialog = null;
                return;
            }
            dmGazetteer.HeroAcceptQuest(questInDialog);
            dmTownsmans townsperson = currentQuestInteractionActor as dmTownsmans;
            this.questInDialog.giverState = QuestGiverState.QGS_WantToAcceptTurnInButNotComplete;

            // Stores the giver's sprite on the quest, then refreshes the giver's quest-status
            // display.
            this.questInDialog.questGiverSprite = townsperson.sprite;
            townsperson.UpdateQuestGiverStatus(this);

        }

        /// <summary>
        /// Only closes the dialogs; currentQuestInteractionActor and questInDialog keep their
        /// values.
        /// </summary>
        public void DeclineCurrentQuest()
        {

            bQuestAcceptDialogMode = false;
            bQuestTurnInDialogMode = false;
        }

        /// <summary>
        /// ShowQuests or Close turns the quest log off. Up and Down move the selection by one each,
        /// and pressing both in one call cancels out. No range is applied to the index in this
        /// method.
        /// </summary>
        private void HandleQuestLogInput()
        {
            if (theInput.ExecutedActions.Contains(ActionButton.ShowQuests) || theInput.ExecutedActions.Contains(ActionButton.Close))
            {
                bQuestLogMode = false;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Up))
            {
                iSelectedQuestInQuestLog--;
            }
            if (theInput.ExecutedActions.Contains(ActionButton.Down))
            {
                iSelectedQuestInQuestLog++;
            }
        }
        #endregion

        #region GameSystems

        /// <summary>
        /// Draws the item-reveal overlay from fSongAndDanceTimer. The hammer sound plays once while
        /// the timer is at or below 0.1 and is re-armed once the timer passes 0.1. After 2 seconds
        /// the overlay ends, and a paused turn resumes at RecoverAP.
        /// </summary>
        private void SongAndDance_RevealItem()
        {
            if (fSongAndDanceTimer <= 0.1f && !sad_ri_PlayedSound)
            {
                dmAudio.PlayUIFX("blacksmith_hammer");
                sad_ri_PlayedSound = true;
            }
            else if(fSongAndDanceTimer > 0.1f)
            {
                sad_ri_PlayedSound = false;
            }
            // The bar is full from 1.25 seconds onward; before that it fills in proportion, e.g.
            // 0.625 / 1.25 = 0.5.
            float percentGenerated = 1.0f;
            if (fSongAndDanceTimer < sad_ri_BarFillTime)
            {
                percentGenerated = fSongAndDanceTimer / sad_ri_BarFillTime;
            }
            theRenderer.BeginSpriteBatch();
            // Positions are centred on the logical window. At 1280x800 the box starts at (320,
            // 304) and the bar below is 512x64 at (384, 368).
            theRenderer.DrawLightBox((int)theRenderer.fWindowXSize / 2 - 320, (int)theRenderer.fWindowYSize / 2 - 96, 20, 6);
            theRenderer.SetActiveFont(theRenderer.fontNyala30);
            if (sad_ri_DisplayString != null)
            {
                theRenderer.DrawStringCentered(sad_ri_DisplayString, new Vector2((int)theRenderer.fWindowXSize / 2, (int)theRenderer.fWindowYSize / 2 - 64), Color.White, -1);
            }
            theRenderer.SetActiveFont(theRenderer.fontNyala18);
            // The sprite batch ends before the fill bar is drawn; DrawBigFillBar is called outside
            // it.
            theRenderer.EndSpriteBatch();

            Rectangle fillBarDims = new Rectangle((int)theRenderer.fWindowXSize / 2 - 256, (int)theRenderer.fWindowYSize / 2 - 32, 512, 64);
            theRenderer.DrawBigFillBar(fillBarDims, percentGenerated);
            if (fSongAndDanceTimer > 2.0f)
            {
                if (gamePhase == GameTurnPhase.PauseGamePhase) 
                {
                    gamePhase = GameTurnPhase.RecoverAP;
                    // Queued movement is cleared on resume so keys pressed during the overlay are
                    // not replayed as moves.
                    theInput.ClearQueuedMovement();
                }
                bSongAndDanceMode = false;
            }
        }

        #endregion

        #region UIStuff
        public void AddTileIDToRoadList(int iNewTile)
        {
            overworldRoadTileList.Add(iNewTile);
        }
        /// <summary>
        /// Adds text to the newest log line with a space in between, instead of starting a new
        /// entry. If the log is empty, it falls back to a normal new entry. The line's time and the
        /// round start time are both refreshed.
        /// </summary>
        public void AppendStringToLog(string addMe)
        {
            if(logMessages[0] == null)
            {
                AddStringToLog(addMe);
                return;
            }
            logMessages[0].strMessage += " " +addMe;
            logMessages[0].msgTime = currentGameTime.TotalGameTime;
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;
        }

        public void AddStringToLog(string addMe)
        {
            AddStringToLog(addMe, null);
        }

        /// <summary>
        /// When a subject is given, its markup is turned into words before the line is stored. The
        /// newest entry goes in slot 0 and the oldest, slot 254, is dropped.
        /// </summary>
        public void AddStringToLog(string addMe, dmCreature subject)
        {

            if(subject != null)
            {
                addMe = dmUtilities.ConvertStringMarkupToWords(addMe, subject);
            }
            // The exact enter-prompt string is not added again when it is already the newest line,
            // so back-to-back prompts do not pile up.
            if (addMe == "^9[Enter]" && logMessages[0] != null && addMe == logMessages[0].strMessage)
            { 
                return;
            }
            // Shifts from the top down so each slot is copied before it is overwritten; going
            // upward would copy slot 0 into every slot.
            for (int i = 254; i > 0; i--)
            {
                logMessages[i] = logMessages[i - 1];
            }
            logMessages[0] = new logMessageInfo();
            logMessages[0].strMessage = addMe;
            logMessages[0].msgTime = currentGameTime.TotalGameTime;
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;
        }

        /// <summary>
        /// After clearing, the next AppendStringToLog finds slot 0 empty and starts a new entry.
        /// </summary>
        public void ClearLog()
        {
            for (int i = 0; i < logMessages.Length; i++)
            {
                logMessages[i] = null;
                
            }
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;
        }
        /// <summary>
        /// Uses the same 255-slot shift as the log but does no markup conversion. It also refreshes
        /// the shared gameLogCurrentRoundStartTime.
        /// </summary>
        public void AddStringToConsole(string addMe)
        {
            for (int i = 254; i > 0; i--)
            {
                consoleMessages[i] = consoleMessages[i - 1];
            }
            consoleMessages[0] = new logMessageInfo();
            consoleMessages[0].strMessage = addMe;
            consoleMessages[0].msgTime = currentGameTime.TotalGameTime;
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;
        }

        public void UpdateLogRoundTimestamp()
        {
            gameLogCurrentRoundStartTime = currentGameTime.TotalGameTime;
        }
        #endregion

        #region Console
        public void ConsoleWarning(string warnMe)
        {
        }


        #endregion

        #region Tooltips
        /// <summary>
        /// Creates the tooltip on first use. A drag-and-drop frame holding an item shows that item
        /// and returns early, leaving the text fields as they were. Any other frame drops the
        /// cached item and takes its title, message and flavor text from the frame.
        /// </summary>
        public void SetTooltip(ui_mouseFrame frame)
        {
            if (mainTooltip == null)
            {
                mainTooltip = new ui_tooltip();
            }



            mainTooltip.bActive = true;
            if (frame is ui_mouseFrame_DragAndDrop)
            {
                ui_mouseFrame_DragAndDrop check = frame as ui_mouseFrame_DragAndDrop;
                if (check.bHotbarButtonContainsItem)
                {
                    mainTooltip.strTooltipItem = check.strHeldArchetypeOrID;
                    // The item archetype is fetched again only when the held archetype name
                    // differs from the cached item's, so hovering over the same item reuses it.
                    if (mainTooltip.tooltipCachedItem == null || mainTooltip.tooltipCachedItem.ArchetypeName != mainTooltip.strTooltipItem)
                    {
                        mainTooltip.tooltipCachedItem = GetItemArchetype(mainTooltip.strTooltipItem);
                    }
                    return;
                }
            }
            mainTooltip.strTooltipItem = "";
            if (mainTooltip.tooltipCachedItem != null)
            {
                // The cached item is removed from the game before the reference is dropped.
                mainTooltip.tooltipCachedItem.RemoveMeFromGame(this);
                mainTooltip.tooltipCachedItem = null;
            }
            mainTooltip.strTitleText = frame.strTooltipTitle;
            mainTooltip.strMainTooltipText = frame.strTooltipMessage;
            mainTooltip.strFlavorTooltipText = frame.strTooltipFlavor;

            // Null and empty power names are both skipped. A name that resolves to a
            // dmSpecialPower is replaced by the hero's own version, or the default, and any perk
            // tooltip is cleared.
            if (frame.specialPowerToMakeIntoTooltip != null)
            {
                if (frame.specialPowerToMakeIntoTooltip != "")
                {
                    dmGame game = dmUtilities.theGame;
                    dmSpecialPower toShow = game.GetGenerationDataArchetype(frame.specialPowerToMakeIntoTooltip) as dmSpecialPower;
                    if (toShow != null)
                    {
                        toShow = game.dungeonMans.GetSpecialPowerOrUseDefault(toShow);

                        mainTooltip.tooltipPerk = null;
                        mainTooltip.tooltipPower = toShow;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the tooltip if needed so callers can clear it before it has ever been set.
        /// </summary>
        public void ClearTooltip()
        {
            if (mainTooltip == null)
            {
                mainTooltip = new ui_tooltip();
            }
            mainTooltip.bActive = false;
            mainTooltip.strTooltipItem = "";
        }
        #endregion

        #region Danger
        /// <summary>
        /// Keeps at most one DangerTile per WorldTile, matched by reference. Setting an already
        /// listed tile overwrites its duration and inducer instead of adding another entry. Either
        /// way, the entry in the list is returned.
        /// </summary>
        public DangerTile SetDangerTile(WorldTile t, int duration, dmActor inducer)
        {
            foreach (DangerTile tile in this.dangerTiles)
            {
                if (tile.tile == t)
                {
                    tile.iDuration = duration;
                    tile.dangerInducer = inducer;
                    return tile;
                }
            }
            DangerTile danger = new DangerTile();
            danger.tile = t;
            danger.iDuration = duration;
            danger.dangerInducer = inducer;

            this.dangerTiles.Add(danger);
            return (danger);
        }
        #endregion

        #region Floating
        public dmFloatingText CreateFloatingText(string message, bool bUseCritSplash, Color color, LocValue location, double lifeTime, int floatAwaySpeed)
        {
            // World-space overload; passes false for screen space.
            return CreateFloatingText(message, bUseCritSplash, color, location, lifeTime, floatAwaySpeed, false);
        }
        /// <summary>
        /// Builds a floating text actor that lives for lifeTime and drifts upward at
        /// floatAwaySpeed. It is registered in allActors and allUpdateActors, or deferred to
        /// actorsToAddAfterUpdate while bDuringUpdate is set, so those lists are not changed while
        /// being updated.
        /// </summary>
        public dmFloatingText CreateFloatingText(string message, bool bUseCritSplash, Color color, LocValue location, double lifeTime, int floatAwaySpeed, bool bUseScreenSpace)
        {


            dmFloatingText toPush = new dmFloatingText();

            toPush.maxLifespan = lifeTime;
            toPush.lifespan = lifeTime;
            toPush.strMessage = message;
            toPush.AssignColor(color);
            toPush.bDrawInScreenSpace = bUseScreenSpace;
            toPush.drawFont = theRenderer.fontDamage;
            toPush.bDisplayCritSplash = bUseCritSplash;
            int iMaybeParse;
            // In hex mode, whole-number messages are shown in hexadecimal, so "255" displays as
            // "FF"; other text is unchanged.
            if(int.TryParse(message, out iMaybeParse))
            {
                if(this.bHexMode)
                {
                    toPush.strMessage = iMaybeParse.ToString("X");
                }
            }

            if (!bUseScreenSpace)
            {
                // World positions are tile coordinates times 64 pixels, with a random offset. For
                // tile (3, 2), x is 192 plus -31 to 64 (from -32 + 1d96) and y is 128 minus 7 to
                // 22 (from 1d16 + 6).
                toPush.drawLoc.X = location.X * 64;
                toPush.drawLoc.Y = location.Y * 64;
                toPush.drawLoc.X += (-32 + dmUtilities.RollDice("1d96"));
                toPush.drawLoc.Y -= dmUtilities.RollDice("1d16 + 6");
            }
            else
            {
                // Screen-space text uses the given location as pixel coordinates, with no tile
                // scaling and no random offset.
                toPush.drawLoc = location;
            }
            toPush.moveDir.X = 0;
            toPush.moveDir.Y = -floatAwaySpeed;
            if (this.bDuringUpdate)
            {
                this.actorsToAddAfterUpdate.Add(toPush);
            }
            else
            {
                this.allActors.Add(toPush);
                this.allUpdateActors.Add(toPush);
            }


            return toPush;
        }
        #endregion 



        #region Content
        /// <summary>
        /// Reads every file in the top level of the tile data folder into entityDefs, builds tile
        /// archetypes from them, then clears entityDefs so the next loader starts empty.
        /// Directory.GetFiles does not recurse and does not guarantee any file order.
        /// </summary>
        private void LoadTileArchetypes()
        {
            tileArchetypes = new List<WorldTile>();
            string[] tileArchDirectory = System.IO.Directory.GetFiles("Content/TileData/");

            string[] filesToLoad = tileArchDirectory;

            foreach (string fileToLoad in filesToLoad)
            {
                parser.ReadAFile(fileToLoad, ref entityDefs);
            }
            BuildWorldTileFromLoadedEntityDefs();
            entityDefs.Clear();

        }

        /// <summary>
        /// Reads the actor folder's own files plus the files one subfolder deep; deeper folders are
        /// not scanned. Everything is built as actors in a single pass.
        /// </summary>
        private void LoadActorArchetypes()
        {
            actorArchetypes = new List<dmActor>();


            string[] actorArchDirectory = System.IO.Directory.GetFiles("Content/ActorData/");
            string[] filesToLoad = actorArchDirectory;
            foreach (string fileToLoad in filesToLoad)
            {
                parser.ReadAFile(fileToLoad, ref entityDefs);
            }

            string[] subDir = System.IO.Directory.GetDirectories("Content/ActorData/");
            foreach(string dirName in subDir)
            {
                filesToLoad = System.IO.Directory.GetFiles(dirName);
                foreach(string fileToLoad in filesToLoad)
                {
                    parser.ReadAFile(fileToLoad, ref entityDefs);
                }
            }

            BuildActorFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// Generator files and encounter files go into the same entityDefs and are built together
        /// by one call.
        /// </summary>
        private void LoadGenerationArchetypes()
        {
            generationArchetypes = new List<dmGeneratorData>();
            string[] actorArchDirectory = System.IO.Directory.GetFiles("Content/GeneratorData/");
            string[] filesToLoad = actorArchDirectory;
            foreach (string fileToLoad in filesToLoad)
            {
                parser.ReadAFile(fileToLoad, ref entityDefs);
            }


            actorArchDirectory = System.IO.Directory.GetFiles("Content/Encounters/");
            filesToLoad = actorArchDirectory;
            foreach (string fileToLoad in filesToLoad)
            {
                parser.ReadAFile(fileToLoad, ref entityDefs);
            }


            BuildGeneratorDataFromLoadedEntityDefs();
            entityDefs.Clear();
        }


        /// <summary>
        /// Reads the item folder and its Sets subfolder, then builds all items in one pass.
        /// </summary>
        private void LoadItemArchetypes()
        {
            itemArchetypes = new List<dmItem>();


            string[] actorArchDirectory = System.IO.Directory.GetFiles("Content/ItemData/");
            string[] filesToLoad = actorArchDirectory;
            foreach (string fileToLoad in filesToLoad)
            {
                parser.ReadAFile(fileToLoad, ref entityDefs);
            }

            actorArchDirectory = System.IO.Directory.GetFiles("Content/ItemData/Sets");
            filesToLoad = actorArchDirectory;
            foreach (string fileToLoad in filesToLoad)
            {
                parser.ReadAFile(fileToLoad, ref entityDefs);
            }


            BuildItemsFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// Reads the top-level game system files, builds their archetypes, then clears entityDefs.
        /// </summary>
        private void LoadGameSystemArchetypes()
        {
            this.gameSystemArchetypes = new List<dmObject>();

            string[] fileToLoad = System.IO.Directory.GetFiles("Content/GameSystemData/");

            foreach(string file in fileToLoad)
            {
                parser.ReadAFile(file, ref this.entityDefs);
            }

            this.BuildGameSystemArchetypesFromLoadedEntityDefs();
            this.entityDefs.Clear();

        }

        /// <summary>
        /// Reads the tables folder and one level of subfolders. Unlike the other loaders, it
        /// creates no archetype list here before building.
        /// </summary>
        private void LoadTableAndChartArchetypes()
        {
            string[] actorArchDirectory = System.IO.Directory.GetFiles("Content/Tables/");

            string[] filesToLoad = actorArchDirectory;
            foreach (string fileToLoad in filesToLoad)
            {
                parser.ReadAFile(fileToLoad, ref entityDefs);
            }
            string[] subDir = System.IO.Directory.GetDirectories("Content/Tables/");
            foreach (string dirName in subDir)
            {
                filesToLoad = System.IO.Directory.GetFiles(dirName);
                foreach (string fileToLoad in filesToLoad)
                {
                    parser.ReadAFile(fileToLoad, ref entityDefs);
                }
            }
            BuildTablesFromLoadedEntityDefs();
            entityDefs.Clear();
        }

        /// <summary>
        /// Reads the top-level particle effect files, builds them, then clears entityDefs.
        /// </summary>
        private void LoadParticleEffectArchetypes()
        {
            this.particleEffectArchetypes = new List<dmObject>();

            string[] fileToLoad = System.IO.Directory.GetFiles("Content/ParticleEffectData/");

            foreach (string file in fileToLoad)
            {
                parser.ReadAFile(file, ref this.entityDefs);
            }

            this.BuildParticleEffectsFromLoadedEntityDefs();
            this.entityDefs.Clear();

        }

        /// <summary>
        /// Reads the top-level set bonus files, builds them, then clears entityDefs.
        /// </summary>
        private void LoadSetBonusArchetypes()
        {
            this.setBonusArchetypes = new List<dmSetBonus>();

            string[] fileToLoad = System.IO.Directory.GetFiles("Content/SetBonuses/");

            foreach (string file in fileToLoad)
            {
                parser.ReadAFile(file, ref this.entityDefs);
            }

            this.BuildSetBonusesFromLoadedEntityDefs();
            this.entityDefs.Clear();

        }

        /// <summary>
        /// Reads the top-level status effect files, builds them, then clears entityDefs.
        /// </summary>
        private void LoadStatusEffectArchetypes()
        {
            this.statusEffectArchetypes = new List<dmStatusEffect>();

            string[] fileToLoad = System.IO.Directory.GetFiles("Content/StatusEffectData/");

            foreach (string file in fileToLoad)
            {
                parser.ReadAFile(file, ref this.entityDefs);
            }

            this.BuildStatusEffectsFromLoadedEntityDefs();
            this.entityDefs.Clear();

        }

        /// <summary>
        /// Makes two passes over the same file list. Files with .anim anywhere in their path are
        /// built into renderer animations and cleared from entityDefs, then files with .hero are
        /// read and built as hero data. The clear between passes keeps the animation definitions
        /// out of the hero build.
        /// </summary>
        private void LoadHeroSpriteData()
        {
            string[] fileToLoad = System.IO.Directory.GetFiles("Content/HeroData/");

            foreach (string file in fileToLoad)
            {
                if (file.Contains(".anim"))
                {
                    parser.ReadAFile(file, ref this.entityDefs);
                }
            }

            this.theRenderer.BuildAnimsFromLoadedEntityDefs();
            this.entityDefs.Clear();

            foreach (string file in fileToLoad)
            {
                if (file.Contains(".hero"))
                {
                    parser.ReadAFile(file, ref this.entityDefs);
                }
            }

            this.BuildHeroDataFromLoadedEntityDefs();

        }

        /// <summary>
        /// Each crypt area file is handed to the parser's own crypt parser, not read into
        /// entityDefs. The list is only created empty in this method.
        /// </summary>
        private void LoadCryptCreationBlocks()
        {
            this.cryptAreaBlocks = new List<dmCryptAreaInfo>();

            string[] actorArchDirectory = System.IO.Directory.GetFiles("Content/CryptAreaData/");
            string[] filesToLoad = actorArchDirectory;

            foreach (string file in filesToLoad)
            {
                this.parser.ParseCryptInfoFile(file);
            }


        }

        /// <summary>
        /// Town building files also go through a dedicated parser call, not entityDefs. The list is
        /// created empty here.
        /// </summary>
        private void LoadBuildingLayouts()
        {
            this.buildingLayouts = new List<dmTownBuildingInfo>();

            string[] actorArchDirectory = System.IO.Directory.GetFiles("Content/TownBuildingData/");
            string[] filesToLoad = actorArchDirectory;

            foreach (string file in filesToLoad)
            {
                this.parser.ParseTownBuildingInfoFile(file);
            }
        }

        /// <summary>
        /// Each town layout file is parsed into one layout object, which is appended in the order
        /// Directory.GetFiles returns the files.
        /// </summary>
        private void LoadTownLayouts()
        {
            this.townLayouts = new List<dmTownLayoutInfo>();

            string[] actorArchDirectory = System.IO.Directory.GetFiles("Content/TownLayoutData/");
            string[] filesToLoad = actorArchDirectory;

            foreach (string file in filesToLoad)
            {
                this.townLayouts.Add(this.parser.ParseTownLayoutInfoFile(file));
            }
        }
        #endregion
    }
}
