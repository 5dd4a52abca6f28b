/*
 * Runs three parts of the game's main class: the timed level-up banner sequence, the tabbed
 * inventory panel beside the paper doll, and a terrain edit mode for the current level. The
 * level-up sequence pauses the turn loop through gamePhase, hands control back partway through,
 * and restores everything when its timer passes its end. The inventory panel keeps its state in
 * the current tab index, the selected row and displayInventoryList. Opening the panel builds the
 * tabs and fills the list, and the input handler refills it whenever the tab changes. The
 * edit-mode helpers index the terrain palette, so ToggleMountainEditMode must run before any of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.IO.Compression;
using System.Security;

namespace DungeonMans
{
	public partial class dmGame : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// Length of inventoryTabs. The input handler also uses it to clamp the tab index and as
		/// the number of number-key hotkeys it checks.
		/// </summary>
		public const int kMaxInventoryTabs = 10;
		public const string strVersionNumber = "Early Access 1.4.1";

		/// <summary>
		/// Set on the first call of the level-up sequence and cleared when it ends or aborts, so
		/// the sound, particle emitter and game pause are started only once per level-up.
		/// </summary>
		private bool bLevelUpSongAndDanceStarted;
		/// <summary>
		/// Index into inventoryTabs, clamped by the input handler to 0..kMaxInventoryTabs-1. Any
		/// change of value there triggers FillAndSortCurrentInventoryTab.
		/// </summary>
		public int iOokInvCurrentTab;
		/// <summary>
		/// Selected row in displayInventoryList. It is clamped only to 0..512, so every read checks
		/// it against the list's Count first.
		/// </summary>
		public int iOokInvItemIdx;
		public int iOokInvDisplayItemStart;
		/// <summary>
		/// Null until CreateInventoryTabs runs. FillAndSortCurrentInventoryTab returns early while
		/// it is null.
		/// </summary>
		public ookInventoryTab[] inventoryTabs;
		public bool bInventoryIsSorted = false; // If we are showing an Inventory and already did sorting ourselves, don't do it again.

		#region EditMode
		/// <summary>
		/// LevelEditMode.none means normal play. InEditMode tests only against that value.
		/// </summary>
		LevelEditMode currentEditMode = LevelEditMode.none;
		/// <summary>
		/// Index into editmode_ListOfTerrains for the "L:" terrain. It stays -1 until
		/// ToggleMountainEditMode sets it, so it cannot be used to index the palette before then.
		/// </summary>
		public int editmode_primaryTerrain = -1;
		/// <summary>
		/// Index into editmode_ListOfTerrains for the "R:" terrain. Like the primary index, it is
		/// -1 until the mountain edit mode sets it.
		/// </summary>
		public int editmode_secondaryTerrain = -1;
		public LevelEditBrushType editmode_brushMode = LevelEditBrushType.single;
		public dmLevelEditorActor editmode_currentLevelEditorActor = null;

		/// <summary>
		/// The terrain palette that the primary and secondary indices point into. It is rebuilt
		/// each time mountain edit mode is switched on.
		/// </summary>
		TerrainType[] editmode_ListOfTerrains;
		int editmode_iMaxTerrains = 0;

		/// <summary>
		/// Archetype names of placeable editor objects. Only the first entry is looked up to set
		/// editmode_currentLevelEditorActor.
		/// </summary>
		public string[] editmode_ListOfEditorObjects;
		int editmode_iMaxEditorObjects = 0;
		
		#endregion

		bool sad_ri_PlayedSound;
		dmItem sad_ri_DisplayedItem;
		string sad_ri_DisplayString;

		public wgWorldData theWorld;
		/// <summary>
		/// The level the game is currently running. The level-up sequence aborts when it is null,
		/// and every edit-mode tile operation reads and rebuilds tiles here.
		/// </summary>
		public wgWorldData theCurrentLevel;

		public wg2DRenderer theRenderer;
		GraphicsDeviceManager graphics;

		// What selection of tiles of the world map do we want on the screen?
		int iXCenterScreenTile;
		int iYCenterScreenTile;

		#region Camera

		public double camShakeTime;
		private float fCameraHeight;

		public Vector2 vCameraAnchor = Vector2.Zero;
		#endregion

		// Fades
		private ScreenFadeState fadeState;
		private float m_fMaxFadeTime;
		private float m_fFadeTimer;
		private FadeEvents eventOnFade;

		// Gets the correct input for the game and fires events based on if it's
		// menu mode or normal game play.
		public dmInput theInput;

		// We don't save the world for these map types.
		public bool bBuildDebugWorld;
		public bool bNoOverworldsExist;

		// For displaying an ingame ReadMe.
		public string readMeFile;
		public int iReadMeLine;

		public dmHero dungeonMans;

		// One item of each type is in memory - when we make a new instance of an object, we cast the
		// Archetype and copy all of its values into a new object.  This way we can use the
		// Archetype as a DEFAULT VALUE list, or all of the possible items we can have in the
		// whole game.
		public List<dmActor> actorArchetypes;
		List<WorldTile> tileArchetypes;
		public List<dmItem> itemArchetypes;
		public List<dmGeneratorData> generationArchetypes;
		public List<dmStatusEffect> statusEffectArchetypes;
		public List<dmSetBonus> setBonusArchetypes;
		public List<dmObject> particleEffectArchetypes;
		public List<dmObject> gameSystemArchetypes;
		public List<dmCryptAreaInfo> cryptAreaBlocks;
		public List<dmTownBuildingInfo> buildingLayouts;
		public List<dmTownLayoutInfo> townLayouts;
		public List<dmRoadblockLayoutInfo> roadblockLayouts;
		public List<dmTowerLayoutInfo> towerLayouts;
		public List<dmBakedRoomInfo> preBakedRooms;
		public List<dmBakedRoomInfo> specialPreBakedRooms;
		public List<dmHeroData> heroSpriteData;

		// The master lists of everything in the game, arranged by function.
		public List<dmObject> allObjects;
		public List<dmActor> allActors;
		public List<dmUpdateActor> allUpdateActors;
		public List<dmActor> allSmoothMovingActors;

		public List<dmRay> allRays;

		// This is necessary for objects that remove themselves while we are updating
		// through a giant loop of the lists of actors.
		public List<dmObject> objectsToRemove;
		public Thread WorldGenThread;
		public Thread PhoneHomeThread;

		public string[] strWorldGenMessages;

		// Just drawn on the world gen screen.
		public int iJokeMessageTimeRemaining;
		public string strJokeLoadingMessage;

		public string[] strSaveGameNames;

		// Used when the game is calculating monster AI.
		public List<dmCreature> creaturesThatWeCareAboutFromLastTurn;
		public List<dmCreature> creaturesDungeonmansCanTarget;

		// For removing or adding objects and actors to be removed after the Update loop.
		public List<dmObject> objectsToAddAfterUpdate;
		public List<dmActor> actorsToAddAfterUpdate;
		public bool bDuringUpdate = false;
		public bool bDelayingUpdate = false;

		// Lists of unequipped gear for Dmans to choose from from the inventory menu.
		public List<dmInventoryListItemHolder> displayInventoryList;
		public List<int> playerBulkSaleList; // For bulk selling to the shopkeeper.
		public int iSelectedInventoryItemIndex;
		public int iStartDrawingInventoryFromHere;
		/// <summary>
		/// In item-for-effect mode, this is the only type passed to FillInventoryListWithItems.
		/// </summary>
		public Type typeOfItemToDrawInInventoryList = null;
		/// <summary>
		/// Passed negated to FillInventoryListWithItems when filling the list for item-for-effect
		/// mode.
		/// </summary>
		public bool bShouldShowEquippedItemsInInventoryList;
		/// <summary>
		/// When true in item-for-effect mode, the list keeps only unidentified consumables and
		/// unidentified magic or set items.
		/// </summary>
		public bool bOnlyShowUnidItemsInInventoryList;
		public dmSpecialPower powerToUseOnSelectedItem = null;
		public dmSprite spriteOfPowerToUseOnSelectedItem;
		public string strNameOfItemToUseOnSelectedItem;

		// Which column on the paper doll is the cursor on?
		public int[] iColumnIndex;
		public int iCurrentEquipmentMenuColumn;

		// Don't refresh the overworld just because we come back from somewhere.
		public LocValue lastOverworldPosition;
		public int iLastOverworldRandSeed;

		public Random rand;

		// For loading our XML.
		public dvDefParser parser;
		public Dictionary<string, dvDefInfo> entityDefs;
		public dvDefCompiler defCompiler;

		/// <summary>
		/// External Console Functions & General Console stuff
		/// </summary>
		public dmExternalConsoleForm theExternalConsole;//External Console
		public static string strConsoleStringFromThread;//Collecting Console Commands from Multiple threads
		public int iThreadCompleteNumber;//Alternates when a thread finishes its assigned task.
		public int iOldThreadCompleteNumber;//Reads when threads are finished
		public DungeonmansGameVersions GameVersion;
		public DungeonmansActorVersions ActorVersion;
		public DungeonmansWorldVersions WorldVersion;
		public DungeonmansGazetteerVersions GazetteerVersion;
		public DungeonmansArmoryVersions ArmoryVersion;
		public DungeonmansMasterBuildVersion MasterBuildVersion;
		public DungeonmansItemVersions ItemVersion;
		public DungeonmansActorVersions Global_ActorVersionInSaveFile;
		public DungeonmansGameVersions Global_GameVersionInSaveFile;
		public DungeonmansWorldVersions Global_WorldVersionInSaveFile;
		public DungeonmansGazetteerVersions Global_GazetteerVersionInSaveFile;
		public DungeonmansArmoryVersions Global_ArmoryVersionInSaveFile;
		public DungeonmansItemVersions Global_ItemVersionInSaveFile;
		public bool bOverworldRoadsHaveBeenGenerated;
		public List<int> overworldRoadTileList;
		public bool bUpdateWorldThisTick;

		public int iSaveSlot;
		public string strActiveWorldName;
		public string strLastPlayedHero;
		// This is for loading games from the main menu - it's set if we select one from the load game list, then loaded when we go into DM Mode.
		public loadableWorldData selectedHeroToLoad;

		// In game log - this record is saved along with game files.
		public logMessageInfo[] logMessages;
		public logMessageInfo[] consoleMessages; // New logging system  
		public string[] consoleCommands;
		public int iLastConsoleCommandCounter;
		public TimeSpan gameLogCurrentRoundStartTime;
		public TimeSpan lastInputReceivedTime;
		GameTime currentGameTime;

		/// <summary>
		/// The level-up sequence switches this to PauseGamePhase and back to RecoverAP. Mountain
		/// edit mode switches it between NoGameEditPhase and WaitForHeroAction.
		/// </summary>
		public GameTurnPhase gamePhase;
		public bool bSongAndDanceMode;
		private SongAndDanceType currentSongAndDance;
		private SongAndDanceType nextQueuedSongAndDance;
		/// <summary>
		/// Compared against thresholds in seconds. In the level-up sequence, 0.25 ends the
		/// slide-in, 2.8 returns control to the turn loop and 5.5 ends the sequence.
		/// </summary>
		private float fSongAndDanceTimer;

		#region UI Windows and mouse input

		public ui_spendProofsOfStremfDialog spendProofsDialog;
		public ui_moveStarShardDialog moveShardDialog;
		public ui_genericHowMany genericHowManyDialog;
		public ui_identifyMysteriousItemsDialog museumIdentifyItemsDialog;

		public dmUIMouseFrameManager theUIFrames;
		public ui_tooltip mainTooltip = new ui_tooltip();

		public WorldTile mouseTile;
		public float fTileMouseoverTimer;
		public dmTargetingIcon targetingIcon;
		public string strTargetingReason;
		public List<int> selectedPowerArea;
		public LocValue mouseLocInWorld;
		public LocValue lastFrameMouseLocForTargeting;
		public List<WorldTile> coneTargetArea;
		public int iConeSize;
		public CompassDirection cdConeDir;

		#endregion

		// Some events are delayed for a few ticks to create a nicely timed animation.
		public List<DelayedGameEvent> delayedGameEvents;

		public bool bBuildingNewOverworldInGame;

		public bool bGameNotLoadedYet;
		public bool bWorldGenThreadDone;
		public int iDebugWorldCount; // Debug.
		private double m_dFrameTime;
		private double fpsCounterTime;
		private double fpsTotalTimeTracker;

		// Used for debug rendering performance reporting.
		public Stopwatch debugRenderTimer;
		public Stopwatch debugUpdateWorldTimer;
		public Stopwatch debugUpdateActorsTimer;
		public Stopwatch debugUpdateUIAndInputTimer;
		public int lastDebugRenderMS;
		public double dTotalGameSeconds;
		public int iEnvironmentTicks;
		public int lastDebugUpdateActorsMS;
		public int lastDebugUpdateUIInputMS;
		public string strKillerInfo;
		public dmItem itemBeingUsedInActiveEffect;
		public dmActor actorBeingUsedInActiveEffect;
		public string strActiveEffectInfo;
		public bool bSaveGameDataAfterUpdate;

		// If we want to suddenly hide the game UI.
		public bool bHideGameUI = false;

		public bool bHexMode;

		public dmDialogBox currentDialogBox = null;
		public List<dmObject> listBoxList;
		public int iListBoxIndex;

		// For shop menus.
		public dmShopkeeper currentShopkeeper;
		public TransactionType currentTransactionType;
		public dmItem itemInCurrentTransaction;
		/// <summary>
		/// Cleared when moving right past the last inventory tab.
		/// </summary>
		public bool bOnLeftSideOfShopWindow;
		/// <summary>
		/// Which side of the equipment screen receives directional input. The ShowEquipment action
		/// clears both this flag and the paper-doll flag.
		/// </summary>
		bool bInventoryPanelHasFocus = false;
		bool bPaperDollHasFocus = false;
		public int iShopTransactionQuantity = 1;

		#region Quests

		public dmActor currentQuestInteractionActor;
		public dmQuest questInDialog;
		public int iSelectedQuestInQuestLog;

		#endregion

		#region Lens of Truth

		public editMainForm monsterForgeForm = null;

		public int iDebugFramesInPhase;

		#endregion

		// Markers.
		public List<DangerTile> dangerTiles;

		// Our main menu structure tracker.
		MenuData m_MenuStruct;
		public bool bShowMainMenu = true;
		public bool bShowDataCruncher = false;
		public dmMainMenuInterface mainMenu;

		public int[] selectedStatsFromMenu; // 0 is STR, 1 is WIS, 2 is CON, 3 is CHR, 4 is A (25-(sum of the four stats)).
		public string chosenClassName;
		public List<dmPerk> selectedPerks;
		public bool bWaitingForPlayerToPressEnterOrSpace = false;

		// Determines what buttons are clickable and otherwise indicates if we are waiting for
		// the user to do something in a menu or not - put your main game ui rendering and updates
		// inside only if false.
		public bool bGameMenuIsOpen = false;

		public bool bInventoryMode = false;
		public bool bShopMode = false;
		public bool bArmoryMode = false;
		public bool bCraftItemMode = false;
		public bool bMuseumItemMode = false;
		public bool bDrinkablesMode = false;
		/// <summary>
		/// Changes the whole inventory flow. The list is filled for a single item type, left and
		/// right cannot change tabs, activating a row calls ExecuteEffectOnThisItem, and closing
		/// the panel calls FizzleChamberedItemPower.
		/// </summary>
		public bool bSelectInventoryItemForEffectMode = false;
		public bool bTargetingMode = false;
		public bool bConsoleMode = false;
		public bool bQuestAcceptDialogMode = false;
		public bool bQuestTurnInDialogMode = false;
		public bool bQuestLogMode = false;
		public bool bDialogBoxMode = false;
		public bool bGameWon;
		public bool bHelpMode = false;
		public bool bAreaMapMode = false;
		public bool bShowMasteriesMode = false;
		public bool bSelectPowerMode = false;
		public bool bDrawMainInGameMenu = false;
		public bool bSendFeedbackMode = false;
		public bool bOptionsMode = false;
		public bool bSpendProofsMode = false;
		public bool bMoveShardsMode = false;
		public bool bGenericHowManyMode = false;
		public bool bPhoneHomeSent = false;


		// Debug floor display stuff
		public bool bDebugShowTileRoomID = false;
		public bool bDebugShowTileRoomDepth = false;
		public bool bDebugDrawCreatureAP = false;
		public bool bDebugShowCreatureTabTargetNumber = false;
		public bool bDebugShowTileWilderness = false;
		public bool bDebugUIFrames = false;
		public bool bDebugHeroDrawPosition = false;


		// Between map transitions, we use this to figure out where to go or build.
		public dmGateway currentActivatedGateway;
		public bool bChangeMapThisFrame;

		// If we are done navigating the menu, copy all the option_ variables over to the main setting.
		public bool option_lockCameraToDmans = true;
		public bool option_showEnemyHealthBars = true;
		public bool option_singleCoreMode = false;
		public bool option_disableMouse = false;
		public bool option_fullScreen = false;
		public bool option_screenShake = true;

		public bool oe_LaunchNonUniqueOutdoorEncounter; // Only pick one of the premade spawner lists, chosen randomly.
		public OverworldEncounterStartCondition oe_startCondition; // How far away from dmans do we start?
		public bool bTeleportingToOverworldWithNoGateway;
		public bool bNextAreaOnlyHasOneFloor;

		// Fun extras.
		public string strEpitaph;

		#region Extra Gimmicks - Song and Dance mode stuff

		bool bCastleGateDownSongAndDanceStarted;
		bool bPlayerDeadSongAndDanceStarted;
		Vector2 playerSpriteInPixelSpace;
		Vector2 vDeadCharacterMoveDirection;
		bool bDeadBossSongAndDanceStarted;
		public dmMonster songAndDance_dyingBoss;
		float songAndDance_flipTimer;
		List<dmVertex_QuadBeam> deathBeams;
		List<dmVertex_QuadBeam> explosionCores;

		#endregion

		/// <summary>
		/// Draws one frame of the level-up banner and advances the sequence by fSongAndDanceTimer.
		/// The checks run in order: end, handover, missing level, first-call setup, then drawing.
		/// Because the end check comes first, a timer already past 5.5s un-ducks the music and
		/// leaves song-and-dance mode without drawing.
		/// </summary>
		private void SongAndDance_LevelUp()
		{
			if (fSongAndDanceTimer > 5.5f)
			{
				bSongAndDanceMode = false;
				dmAudio.UnDuckMusic(2.5f);
				bLevelUpSongAndDanceStarted = false;
				return;
			}
			// On the frame whose time step crosses 2.8s, however long, control is handed back to
			// the turn loop once, while the banner keeps drawing until 5.5s.
			if (fSongAndDanceTimer > 2.8f && fSongAndDanceTimer - (float)frameDeltaTime <= 2.8f)
			{
				// The phase is changed only if it is still paused, so a phase set elsewhere in the
				// meantime is left alone. Clearing queued movement stops buffered input from
				// moving the hero the moment control returns.
				if (gamePhase == GameTurnPhase.PauseGamePhase)
				{
					gamePhase = GameTurnPhase.RecoverAP;
					theInput.ClearQueuedMovement();
				}
			}
			// Without a level there is nothing to draw, so the sequence is dropped and the turn
			// loop resumes immediately. The music is not un-ducked on this path.
			if (theCurrentLevel == null)
			{
				bSongAndDanceMode = false;
				bLevelUpSongAndDanceStarted = false;
				theInput.ClearQueuedMovement();
				gamePhase = GameTurnPhase.RecoverAP;
				return;
			}
			if (!bLevelUpSongAndDanceStarted)
			{
				bLevelUpSongAndDanceStarted = true;
				dmAudio.DuckMusic(0.5f);
				dmAudio.PlayFX("level_up");
				dmEmitter emitter = dmUtilities.theGame.SpawnEmitterFromArchetype("levelup_emitter");
				emitter.SetExactLocation((Vector2)dungeonMans.Location);
				// Pausing the turn loop here is what the handover at 2.8s later undoes.
				gamePhase = GameTurnPhase.PauseGamePhase;
			}
			theRenderer.BeginSpriteBatch();
			theCurrentLevel.GetAreaDungeonData();
			dmSprite myLevelupSprite = theRenderer.GetSpriteByName("ui_levelup");
			// The slide-in moves the banner up from y=1000 to y=200 over the first 0.25s. For
			// example, at t=0.125 the fraction is 0.5, so y = 200 + (800 - 400) = 600.
			if (fSongAndDanceTimer < 0.25f)
			{
				float fSlideInPerc = fSongAndDanceTimer / 0.25f;
				int iSlideInY = 200 + (800 - (int)(800f * fSlideInPerc));
				theRenderer.DrawSpriteToScreenCoordinates(myLevelupSprite, (int)(theRenderer.fWindowXSize * 0.5f) - myLevelupSprite.Width / 2, iSlideInY, myLevelupSprite.Width, myLevelupSprite.Height, false);
			}
			else
			{
				// After the slide-in, the banner drifts upward from y=200. At t=2.25 the fraction
				// is 2.0/4.0 = 0.5, so y = 200 - 20 = 180. At t=5.5 the fraction is 1.3125, so y =
				// 200 - 52 = 148. The x position centres the sprite by subtracting half its width
				// from half the window width.
				float fDriftPerc = (fSongAndDanceTimer - 0.25f) / (5.5f - 1.5f);
				int iDriftY = 200 - (int)(40f * fDriftPerc);
				theRenderer.DrawSpriteToScreenCoordinates(myLevelupSprite, (int)(theRenderer.fWindowXSize * 0.5f) - myLevelupSprite.Width / 2, iDriftY, myLevelupSprite.Width, myLevelupSprite.Height, false);
			}
			theRenderer.SetActiveFont(theRenderer.fontNyala18);
			theRenderer.EndSpriteBatch();
		}

		/// <summary>
		/// Opens the inventory on tab 0 with the inventory list focused, after closing every other
		/// dialog mode. The tabs and the renderer's inventory page are each created only if they
		/// are missing. The page's button rectangles are then copied into the shared scroll-button
		/// frames, so those frames must exist before this is called.
		/// </summary>
		public void OpenInventoryPanel()
		{
			if (inventoryTabs == null)
			{
				CreateInventoryTabs();
			}
			TurnOffAllDialogModes();
			bInventoryMode = true;
			theRenderer.currentDollPosition = theRenderer.dollPositions[7];
			SetFocusToInventoryPanel();
			bGameMenuIsOpen = true;

			if (theRenderer.ookInventoryPage == null)
			{
				theRenderer.ookInventoryPage = new inventoryPage();
			}
			inventoryPage page = theRenderer.ookInventoryPage;
			theUIFrames.inventoryButtonDown.mousedownRect = page.downButtonMousedown;
			theUIFrames.inventoryButtonDown.mouseoverRect = page.downButtonMouseover;
			theUIFrames.inventoryButtonUp.mousedownRect = page.upButtonMousedown;
			theUIFrames.inventoryButtonUp.mouseoverRect = page.upButtonMouseover;
			theUIFrames.inventoryButtonDown.onPulse = dmUICallbacks.MoveInventoryScrollbarDown;
			theUIFrames.inventoryButtonUp.onPulse = dmUICallbacks.MoveInventoryScrollbarUp;

			// The tab is reset to 0 on every open, but the selected row is kept. The list is
			// refilled for tab 0.
			iOokInvCurrentTab = 0;
			FillAndSortCurrentInventoryTab();
		}

		/// <summary>
		/// Rebuilds displayInventoryList for the current tab or for item-for-effect mode, then
		/// always sorts it and marks it sorted. When effect mode is on, it takes priority over the
		/// tab.
		/// </summary>
		public void FillAndSortCurrentInventoryTab()
		{
			if (inventoryTabs == null)
			{
				return;
			}
			dmGame game = dmUtilities.theGame;
			if (game.bSelectInventoryItemForEffectMode)
			{
				List<Type> typesToShow = new List<Type>();
				typesToShow.Add(game.typeOfItemToDrawInInventoryList);
				game.FillInventoryListWithItems(typesToShow, null, !game.bShouldShowEquippedItemsInInventoryList, false, false);
				if (game.bOnlyShowUnidItemsInInventoryList)
				{
					// The three filters run in this order on purpose. Holders without an item go
					// first so the next two lambdas can safely read myItem. Then identified items
					// are removed, and finally anything that is not a consumable, not magic and
					// not part of an item set.
					game.displayInventoryList.RemoveAll(holder => holder.myItem == null);
					game.displayInventoryList.RemoveAll(holder => holder.myItem.bIsIdentified);
					game.displayInventoryList.RemoveAll(holder => !(holder.myItem is dmConsumable) && !holder.myItem.bIsMagic && holder.myItem.itemSet == eItemSet.none);
				}
				// Filtering can shrink the list below the old selection. For example, with 3 rows
				// left and index 5, the selection resets to 0.
				if (game.iSelectedInventoryItemIndex >= game.displayInventoryList.Count)
				{
					game.iSelectedInventoryItemIndex = 0;
				}
			}
			else if (inventoryTabs[iOokInvCurrentTab].bIDConsumablesTab)
			{
				FillInventoryListWithItems(typeof(dmConsumable), true, true, false);
			}
			else if (inventoryTabs[iOokInvCurrentTab].bMysteryConsumablesTab)
			{
				FillInventoryListWithItems(typeof(dmConsumable), true, false, true);
			}
			else if (inventoryTabs[iOokInvCurrentTab].bAcademyItemsTab)
			{
				FillInventoryListWithItems(typeof(dmAcademyItem), true);
			}
			else if (inventoryTabs[iOokInvCurrentTab].bTrinketsTab)
			{
				FillInventoryListWithItems(typeof(dmTrinket), true);
			}
			else
			{
				int iItemFlags = inventoryTabs[iOokInvCurrentTab].itemFlags;
				// Only the tab whose flags are int.MaxValue, which has every bit except the sign
				// set, passes true as the third argument.
				if (iItemFlags == int.MaxValue)
				{
					FillInventoryListWithItems(iItemFlags, true, true);
				}
				else
				{
					FillInventoryListWithItems(iItemFlags, true, false);
				}
			}
			displayInventoryList.Sort(dmUtilities.SortInventoryItems);
			bInventoryIsSorted = true;
		}

		/// <summary>
		/// Replaces any existing tabs with kMaxInventoryTabs default tabs, then configures them.
		/// Tabs 0 to 4 filter by itemFlags bitmasks, and tabs 5 to 8 use one boolean tab kind each.
		/// </summary>
		public void CreateInventoryTabs()
		{
			inventoryTabs = new ookInventoryTab[kMaxInventoryTabs];
			for (int i = 0; i < kMaxInventoryTabs; i++)
			{
				inventoryTabs[i] = new ookInventoryTab();
			}

			inventoryTabs[0].strTabTitle = "҃ Օ ";
			inventoryTabs[0].itemFlags = int.MaxValue;

			inventoryTabs[1].strTabTitle = "Ɂ ҇ ׃ ˱ ";
			inventoryTabs[1].itemFlags = 32;

			inventoryTabs[2].strTabTitle = "ɟ ҇ ׃ ˱ ";
			inventoryTabs[2].itemFlags = 2112;

			inventoryTabs[3].strTabTitle = "ॡ ݏ ";
			inventoryTabs[3].itemFlags = 16400;

			inventoryTabs[4].strTabTitle = "Ҩ ۑ ";
			inventoryTabs[4].itemFlags = 198528;

			inventoryTabs[5].strTabTitle = "ਯ ʮ ";
			inventoryTabs[5].bTrinketsTab = true;

			inventoryTabs[6].strTabTitle = "ID'd Consumables";
			inventoryTabs[6].bIDConsumablesTab = true;

			inventoryTabs[7].strTabTitle = "??? Consumables";
			inventoryTabs[7].bMysteryConsumablesTab = true;

			inventoryTabs[8].strTabTitle = "Ͳ \u09E5 ";
			inventoryTabs[8].bAcademyItemsTab = true;
		}

		/// <summary>
		/// Handles one frame of inventory input, in this order. A dialog box that uses the
		/// inventory view takes all input. Then focus-specific navigation runs, then the close and
		/// equipment keys, then lock toggling, and finally activation. Each early return skips
		/// every later step for that frame.
		/// </summary>
		private void HandleOokInventoryInput(GameTime gameTime)
		{
			if (bDialogBoxMode && currentDialogBox != null && currentDialogBox.bUseInventoryEquipmentDialogBox)
			{
				HandleDialogBoxInput();
				return;
			}

			// The previous tab is remembered so the list is refilled only when the clamped tab
			// actually differs.
			int iPreviousTab = iOokInvCurrentTab;
			if (DoesInventoryPanelHaveFocus())
			{
				if (theInput.ExecutedActions.Contains(ActionButton.Up))
				{
					iOokInvItemIdx--;
				}
				if (theInput.ExecutedActions.Contains(ActionButton.Down))
				{
					iOokInvItemIdx++;
				}
				// In item-for-effect mode the tab is locked, because the list is built for one
				// item type rather than for a tab.
				if (!bSelectInventoryItemForEffectMode)
				{
					if (theInput.ExecutedActions.Contains(ActionButton.Left))
					{
						iOokInvCurrentTab--;
						bInventoryIsSorted = false;
					}
					if (theInput.ExecutedActions.Contains(ActionButton.Right))
					{
						iOokInvCurrentTab++;
						if (iOokInvCurrentTab >= kMaxInventoryTabs)
						{
							// Moving right past the last tab hands focus to the paper doll. The
							// clamp below then puts the index back on the last tab. For example,
							// with ten tabs, pressing Right on tab 9 makes it 10, focus moves to
							// the doll, the index becomes 9 again and no refill happens.
							SetFocusToPaperDoll();
						}
						bInventoryIsSorted = false;
					}
				}

				iOokInvItemIdx = (int)MathHelper.Clamp(iOokInvItemIdx, 0f, 512f);
				if (iOokInvCurrentTab < 0)
				{
					iOokInvCurrentTab = 0;
				}
				if (iOokInvCurrentTab >= kMaxInventoryTabs)
				{
					bOnLeftSideOfShopWindow = false;
					iOokInvCurrentTab = kMaxInventoryTabs - 1;
				}
				if (iPreviousTab != iOokInvCurrentTab)
				{
					FillAndSortCurrentInventoryTab();
				}

				// Number keys assign the selected consumable to a power hotkey.
				for (int iHotkey = 0; iHotkey < kMaxInventoryTabs; iHotkey++)
				{
					if (!bShowMasteriesMode && theInput.ExecutedActions.Contains((ActionButton)((int)ActionButton.Hotkey1 + iHotkey)) && displayInventoryList != null && iOokInvItemIdx < displayInventoryList.Count)
					{
						dmItem hotkeyItem = displayInventoryList[iOokInvItemIdx].myItem;
						if (hotkeyItem is dmConsumable)
						{
							dmGazetteer.SetPowerHotkey(iHotkey + 1, hotkeyItem.ArchetypeName);
						}
					}
				}
			}
			else if (DoesPaperDollHaveFocus())
			{
				List<ActionButton> actions = theInput.ExecutedActions;
				PaperDollPosition startPosition = theRenderer.currentDollPosition;
				if (startPosition == null)
				{
					// With no current slot, the cursor starts at dollPositions[3].
					theRenderer.currentDollPosition = theRenderer.dollPositions[3];
					startPosition = theRenderer.currentDollPosition;
				}

				// Only the first matching direction in this order is applied per frame. Each move
				// follows the slot's neighbour link for that direction.
				bool bMovedLeft = false;
				if (actions.Contains(ActionButton.UpLeft))
				{
					theRenderer.currentDollPosition = startPosition.moveUpLeft;
				}
				else if (actions.Contains(ActionButton.Up))
				{
					theRenderer.currentDollPosition = startPosition.moveUp;
				}
				else if (actions.Contains(ActionButton.UpRight))
				{
					theRenderer.currentDollPosition = startPosition.moveUpRight;
				}
				else if (actions.Contains(ActionButton.Right))
				{
					theRenderer.currentDollPosition = startPosition.moveRight;
				}
				else if (actions.Contains(ActionButton.DownRight))
				{
					theRenderer.currentDollPosition = startPosition.moveDownRight;
				}
				else if (actions.Contains(ActionButton.Down))
				{
					theRenderer.currentDollPosition = startPosition.moveDown;
				}
				else if (actions.Contains(ActionButton.DownLeft))
				{
					theRenderer.currentDollPosition = startPosition.moveDownLeft;
				}
				else if (actions.Contains(ActionButton.Left))
				{
					theRenderer.currentDollPosition = startPosition.moveLeft;
					bMovedLeft = true;
				}

				// A null neighbour means there is no slot that way, so the cursor stays put.
				// Moving left off a slot flagged bOnLeftGiveFocusToInventory returns focus to the
				// inventory list instead of playing the failure sound.
				if (theRenderer.currentDollPosition == null)
				{
					theRenderer.currentDollPosition = startPosition;
					if (bMovedLeft && theRenderer.currentDollPosition.bOnLeftGiveFocusToInventory)
					{
						SetFocusToInventoryPanel();
					}
					else
					{
						dmAudio.PlayUIFX("ui_failure");
					}
				}
			}

			bool bActivatePressed = false;
			// The call reports activation through the ref flag. A false result closes the
			// inventory, and in item-for-effect mode the chambered power is fizzled so the effect
			// is not left pending.
			if (!GetEquipmentManagerKeyPresses(ref bActivatePressed))
			{
				bInventoryMode = false;
				ClearInventoryNewItemState();
				if (bSelectInventoryItemForEffectMode)
				{
					FizzleChamberedItemPower();
				}
				return;
			}

			if (theInput.ExecutedActions.Contains(ActionButton.ShowEquipment))
			{
				bInventoryMode = false;
				bPaperDollHasFocus = false;
				bInventoryPanelHasFocus = false;
				ClearInventoryNewItemState();
				return;
			}

			// Lock toggling works only with the inventory list focused and a row that exists. An
			// empty holder plays the failure sound.
			if (theInput.ExecutedActions.Contains(ActionButton.LockInventoryItem) && DoesInventoryPanelHaveFocus() && iOokInvItemIdx < displayInventoryList.Count)
			{
				dmInventoryListItemHolder holder = displayInventoryList[iOokInvItemIdx];
				if (holder != null && holder.myItem != null)
				{
					holder.myItem.bInventoryLocked = !holder.myItem.bInventoryLocked;
					dmAudio.PlayUIFX("ui_back_01");
				}
				else
				{
					dmAudio.PlayUIFX("ui_failure");
				}
			}

			if (bActivatePressed)
			{
				// Activation is resolved in this priority: the pending item effect, then equipping
				// with Alt passed through, then using a consumable, which also closes the
				// inventory. Rows of other item types do nothing.
				if (DoesInventoryPanelHaveFocus())
				{
					if (iOokInvItemIdx < displayInventoryList.Count)
					{
						dmItem selectedItem = displayInventoryList[iOokInvItemIdx].myItem;
						if (bSelectInventoryItemForEffectMode)
						{
							ExecuteEffectOnThisItem(selectedItem);
							return;
						}
						if (selectedItem is dmEquippable)
						{
							EquipHeroItemBasedOnSelectionInEquipmentManager(theInput.bAltIsDown);
							return;
						}
						if (selectedItem is dmConsumable)
						{
							dungeonMans.UseConsumable((dmConsumable)selectedItem, this);
							bInventoryMode = false;
							return;
						}
					}
				}
				else if (theRenderer.currentDollPosition != null)
				{
					dungeonMans.RemoveItemFromSlot(theRenderer.currentDollPosition.positionName, this);
				}
			}
		}

		public bool InEditMode()
		{
			return currentEditMode != LevelEditMode.none;
		}

		/// <summary>
		/// Toggles mountain edit mode. Calling it while the mode is active restores normal play and
		/// the game UI. Entering the mode sets a four-terrain palette with Floor on the primary
		/// side and Fence on the secondary side, and hides the UI.
		/// </summary>
		public void ToggleMountainEditMode()
		{
			if (currentEditMode == LevelEditMode.mountain)
			{
				currentEditMode = LevelEditMode.none;
				gamePhase = GameTurnPhase.WaitForHeroAction;
				bHideGameUI = false;
				return;
			}

			currentEditMode = LevelEditMode.mountain;
			gamePhase = GameTurnPhase.NoGameEditPhase;
			editmode_primaryTerrain = 0;
			editmode_secondaryTerrain = 1;

			editmode_iMaxTerrains = 4;
			editmode_ListOfTerrains = new TerrainType[editmode_iMaxTerrains];
			editmode_ListOfTerrains[0] = TerrainType.TT_FLOOR;
			editmode_ListOfTerrains[1] = TerrainType.TT_FENCE;
			editmode_ListOfTerrains[2] = TerrainType.TT_HALLWAY;
			editmode_ListOfTerrains[3] = TerrainType.TT_NODRAW;

			editmode_iMaxEditorObjects = 1;
			editmode_ListOfEditorObjects = new string[editmode_iMaxEditorObjects];
			editmode_ListOfEditorObjects[0] = "edit_spawner_scrobold";
			// The editor actor is taken from the archetype whose name matches the first editor
			// object, and the last match wins. The cast throws InvalidCastException if that
			// archetype is not a dmLevelEditorActor. With no match, the field keeps its previous
			// value.
			foreach (dmActor actor in actorArchetypes)
			{
				if (actor.ArchetypeName == editmode_ListOfEditorObjects[0])
				{
					editmode_currentLevelEditorActor = (dmLevelEditorActor)actor;
				}
			}

			bHideGameUI = true;
			option_lockCameraToDmans = true;
		}

		/// <summary>
		/// Builds the "L:" and "R:" labels from the two palette indices. It needs
		/// ToggleMountainEditMode to have filled the palette and indices first.
		/// </summary>
		public void EditMode_GetTerrainStrings(ref string primary, ref string secondary)
		{
			primary = "L: " + EditMode_GetStringFromTerrainType(editmode_ListOfTerrains[editmode_primaryTerrain]);
			secondary = "R: " + EditMode_GetStringFromTerrainType(editmode_ListOfTerrains[editmode_secondaryTerrain]);
		}

		/// <summary>
		/// TT_FENCE is labelled "Wall". TT_NODRAW and any terrain not listed here fall through to
		/// "Empty".
		/// </summary>
		private string EditMode_GetStringFromTerrainType(TerrainType tt)
		{
			switch (tt)
			{
				case TerrainType.TT_FLOOR:
					return "Floor";
				case TerrainType.TT_FENCE:
					return "Wall";
				case TerrainType.TT_HALLWAY:
					return "֟ ͭ ";
				default:
					return "Empty";
			}
		}

		public void EditMode_ChangeTileToPrimaryTerrain(LocValue location)
		{
			EditMode_ChangeTileTo(location, editmode_ListOfTerrains[editmode_primaryTerrain]);
		}

		public void EditMode_ChangeTileToSecondaryTerrain(LocValue location)
		{
			EditMode_ChangeTileTo(location, editmode_ListOfTerrains[editmode_secondaryTerrain]);
		}

		/// <summary>
		/// Makes the clicked tile's terrain the primary choice. A null tile, or a terrain missing
		/// from the palette, leaves the index unchanged. The loop keeps the last matching palette
		/// slot.
		/// </summary>
		public void EditMode_ClonePrimaryTerrainFrom(LocValue location)
		{
			WorldTile tile = theCurrentLevel.GetTile(location);
			if (tile != null)
			{
				for (int i = 0; i < editmode_ListOfTerrains.Length; i++)
				{
					if (tile.iTerrain == editmode_ListOfTerrains[i])
					{
						editmode_primaryTerrain = i;
					}
				}
			}
		}

		/// <summary>
		/// Does the same as EditMode_ClonePrimaryTerrainFrom, but sets the secondary index.
		/// </summary>
		public void EditMode_CloneSecondaryTerrainFrom(LocValue location)
		{
			WorldTile tile = theCurrentLevel.GetTile(location);
			if (tile != null)
			{
				for (int i = 0; i < editmode_ListOfTerrains.Length; i++)
				{
					if (tile.iTerrain == editmode_ListOfTerrains[i])
					{
						editmode_secondaryTerrain = i;
					}
				}
			}
		}

		/// <summary>
		/// Changes one tile's terrain and rebuilds the render data around it. A tile that already
		/// has the terrain is skipped, so no rebuild happens for a no-op click.
		/// </summary>
		private void EditMode_ChangeTileTo(LocValue location, TerrainType iTerrain)
		{
			WorldTile tile = theCurrentLevel.GetTile(location);
			if (tile != null && tile.iTerrain != iTerrain)
			{
				theCurrentLevel.ChangeTileToArchetype(ref tile, iTerrain, true);

				// Rebuild the render tiles of the changed tile and its neighbours.
				for (int iRowTile = tile.iTileID - theCurrentLevel.WorldSizeX; iRowTile <= tile.iTileID + theCurrentLevel.WorldSizeX; iRowTile += theCurrentLevel.WorldSizeX)
				{
					theCurrentLevel.CreateSingleRenderTile(iRowTile - 1);
					theCurrentLevel.CreateSingleRenderTile(iRowTile);
					theCurrentLevel.CreateSingleRenderTile(iRowTile + 1);
				}
				// Runs once after all nine single render tiles are rebuilt.
				theCurrentLevel.CreateOokRenderDataForTiles();
			}
		}
	}
}
