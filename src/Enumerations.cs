using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public struct ActorSmoothMovement
    {
        public Vector2 vCurrentPosition;
        public Vector2 vDestinationPosition;
        public float fTilesPerSecond;
        public int iMoveTicks;
    }

    public struct AttackRecord
    {
        public string monsterName; // name of the monster
        public int iFinalAttackRoll; // modifiers + d20
        public int iDamageRoll; // d6 + modifiers
        /// <summary>
        /// Can be less than iDamageRoll when the monster had fewer hit points left.
        /// </summary>
        public int iDamageDealt; // if hit, exactly how much damage did it actually deal to the monsters hp
        public bool bHit; // attack hits normal AC
        public bool bMiss; // attack fails normal AC
        /// <summary>
        /// Block, dodge and parry each mean the roll beat both AC checks and was still stopped, so
        /// no damage lands.
        /// </summary>
        public bool bBlock; // attack hits normal AC and monster AC, but is blocked
        public bool bDodge; // attack hits normal AC and monster AC, but is dodged
        public bool bParry; // attack hits normal AC and monster AC, but is parried
        public bool bCrit; // critical hit
        public string strPowerUsed; // special power used, such as power attack

    }

    public struct BonusTreasureRolls
    {
        public string strTable;
        /// <summary>
        /// Chance of rolling on the named table as well as the regular treasure.
        /// </summary>
        public int chanceToRoll;
    }

    public enum CharacterStat
    {
        STAT_Stremf,
        STAT_Skills,
        STAT_Science,
        STAT_Foom,
        /// <summary>
        /// Sentinel for the number of stats; keep it last so stat arrays sized by it still cover
        /// every entry.
        /// </summary>
        MAX_STATS,
        STREN = STAT_Stremf, STRENGTH = STAT_Stremf, FBRT = STAT_Skills, SKILL = STAT_Skills,
        SCI = STAT_Science, SCIENCE = STAT_Science, FOOM = STAT_Foom,
        MAX = MAX_STATS, NUM_STATS = MAX_STATS, NUM_CHARACTERSTATS = MAX_STATS, CS_MAX = MAX_STATS
    }

    public struct ClassStartingMastery
    {
        public string strClass;
        public int iRanks;
    }

    // this really works well as an enum I think, it's a list of constant values that needs to be accessed as indexes
    public enum CoinType
    {
        CT_COPPER,
        CT_SILVER,
        CT_GOLD,
        CT_PLATINUM,
        /// <summary>
        /// Sentinel for the count of coin types; arrays indexed by CoinType need CT_MAX slots, and
        /// it must stay last.
        /// </summary>
        CT_MAX
    }

    //////////////////////////////
    // Direction enums           
    public enum CompassDirection
    {
        CD_N,
        CD_NE,
        CD_E,
        CD_SE,
        CD_S,
        CD_SW,
        CD_W,
        CD_NW,
        /// <summary>
        /// Eight directions clockwise from north, so adding 4 modulo CD_MAX gives the opposite,
        /// e.g. CD_NE (1) to CD_SW (5).
        /// </summary>
        CD_MAX,
        CD_C = CD_MAX, MAX = CD_MAX, kMaxDirection = CD_MAX
    }

    public struct DeadliestMonstersStruct
    {
        public string strMonsterName;
        public int iNumKills;
    }

    public enum DiceCommands
    {
        DC_NOCOMMAND,
        DC_D,
        DC_ADD,
        DC_SUBTRACT,
        DC_MULTIPLY,
        DC_DIVIDE
    }

    // Doors have some orientation issues
    public enum DoorOrientation
    {
        /// <summary>
        /// Default used when the door's orientation hasn't been worked out.
        /// </summary>
        we_just_dont_know,
        e_w,
        n_s
    }

    public enum DungeonmansArmoryVersions
    {
		/// <summary>
		/// Values count up from zero in order of addition, so new versions go just before MAX and
		/// existing ones keep their numbers.
		/// </summary>
		ArmoryVersion_FirstPost = 0,
		ArmoryVersion_NewUpgrades,
		ArmoryVersion_HammerList,
		ArmoryVersion_WargearStorage,
		ArmoryVersion_Blueprints,
        MAX
    }

    public struct GameMenuTab
    {
        public GameMenuTabInfo gmt;
        public string strDisplayText;
    }
    
    public enum GameMenuTabInfo
    {
        GMTI_Character,
        GMTI_Equipment,
        GMTI_mAsteries,
        GMTI_UseItem,
        GMTI_Quests,
        GMTI_Help,
        GMTI_MAX
    }

    public enum GatewayDirection
    {
        unknown,
        up,
        down,
        portal,
        MAX,
        GD_UP = up
    }

    public enum LOSCalculationType
    {
        LOSCalc_HeroLOS,
        LOSCalc_IsLit,
        LOSCalc_MAX
    }

    public struct LevelAdventureRecord
    {
        // Traveling outward
        public int iOutgoingAttacks; // each attack, even if it misses
        public int iOutgoingHit; // # of hits
        /// <summary>
        /// Hits over attacks, e.g. 6 hits in 10 attacks gives 0.6 or 60.
        /// </summary>
        public float fOutgoingPercentHit; // % to hit
        public int iTotalOutgoingDamage; // sum of all damage dealt
        /// <summary>
        /// Total damage over hits, e.g. 30 damage across 6 hits gives 5.0; with zero hits there is
        /// no meaningful average.
        /// </summary>
        public float fDamagePerOutgoingHit; // avg damage per attack that hits

        // Traveling inwards
        public int iIncomingAttacks; // each attack, even if it misses
        public int iIncomingHits; // # of hits
        public float fIncomingPercentHit; // % to hit
        public int iTotalIncomingDamage; // sum of all damage dealt
        /// <summary>
        /// Same rule as the outgoing average: total incoming damage divided by incoming hits.
        /// </summary>
        public float fDamagePerIncomingHit; // avg damage per attack that hits

        // Died at this level
        public int iNumDeathsThisLevel; // # of deaths that occurred on this exact level
        /// <summary>
        /// A proportion of all deaths, not of visits to this level.
        /// </summary>
        public float fPercentWhoDieHere; // (proportion of all deaths) 1 - 19 OR soul shard dungeon
        public long iMoneyGainedThisLevel; // copper per level
        public long iAverageMoneyGainedThisLevel; // copper per level
    }

    public enum LevelEditMode
    {
        none,
        mountain,
        MAX
    }

    public enum LocationStatus
    {
        /// <summary>
        /// Listed in order of progress, from undiscovered through cleared; max stays last as the
        /// count.
        /// </summary>
        undiscovered = 0,
        rumored,
        unvisited_but_seen,
        unavenged,
        visited,
        cleared,
        max,
        unknown = undiscovered, unseen = undiscovered
    }

    public enum MonsterStatType
    {
        regular = 0,
        ranged,
        bruiser,
        striker,
        max
    }

    public enum NPCWanderMode
    {
        NWM_RANDOM = 0,
        NWM_WAYPOINTS,
        NWM_FOLLOWTARGET,
        NWM_HOLD_STILL,
        NWM_STAY_NEAR_ANCHOR
    }

    public enum OokNewDialogBlock
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        TopSide,
        RightSide,
        LeftSide,
        Bottom,
        Center,
        // The box styles share these nine shapes; the texture column picks the style.
        BoxlightTopLeft = TopLeft, BoxlightTopRight = TopRight, BoxlightBottomLeft = BottomLeft, BoxlightBottomRight = BottomRight,
        BoxlightTopSide = TopSide, BoxlightRightSide = RightSide, BoxlightLeftSide = LeftSide, BoxlightBottom = Bottom, BoxlightCenter = Center,
        BoxdarkTopLeft = TopLeft, BoxdarkTopRight = TopRight, BoxdarkBottomLeft = BottomLeft, BoxdarkBottomRight = BottomRight,
        BoxdarkTopSide = TopSide, BoxdarkRightSide = RightSide, BoxdarkLeftSide = LeftSide, BoxdarkBottom = Bottom, BoxdarkCenter = Center,
        ParchTopLeft = TopLeft, ParchTopRight = TopRight, ParchBottomLeft = BottomLeft, ParchBottomRight = BottomRight,
        ParchTopSide = TopSide, ParchRightSide = RightSide, ParchLeftSide = LeftSide, ParchBottom = Bottom, ParchCenter = Center,
        BanCenterTopL = TopLeft, BanCenterTop = TopSide, BanCenterTopR = TopRight
    }

    public enum OverworldEncounterStartCondition
    {
        normal,
        player_ambushed,
        player_charges_in,
        player_starts_afar,
        player_starts_sneaky
    }

    public enum ParticleEndCondition
    {
        PEC_Lifespan,
        PEC_ReachDestination,
        PEC_NoEnd,
        PEC_AnimOver,
        PEC_None = PEC_NoEnd
    }

    public enum PowerFriendlyFireType
    {
        only_target_foes, // when it's a spell, like Tremor, you can't target a friendly NPC, when it's an attack, like fighting a foe adjacent to your ally, you can still do a Great Rift attack on your target foe, but the damage to your ally is avoided
        only_target_friendlies, // when it's a buff, like heal, you'll never need to worry about hitting a foe instead
        target_anyone, // it can target anyone, like area of effect spells, melee splash
        target_enemies = only_target_foes
    }

    // information about a purchase
    // while this is kind of specific, it's pretty useful for Ook New Dialog shops
    public struct PurchaseRecord
    {
        public string purchaseDescription;
        public int iCost;
    }

    public enum QuadBeamUpdateType
    {
        normal,
        pulse,
        shrink_linear,
        shrink_during_fade,
        max,
        noner = normal
    }

    public enum QuestGiverState
    {
        QGS_ReadyToGiveQuest,
        QGS_WantToAcceptTurnInButNotComplete,
        QGS_QuestComplete
    }

    public enum QuestType
    {
        QT_KILL_MONSTERS,
        QT_ITEM,
        QT_TALK_TO_NPC,
        QT_GO_TO_LOCATION,
        QT_KILL_SPECIFIC_MONSTER,
        QT_KILL_MONSTER = QT_KILL_MONSTERS, QT_KILL_A_NUMBER_OF_MONSTERS = QT_KILL_MONSTERS
    }

    public enum ShopType
    {
        ST_Inn,
        ST_Weapons,
        ST_Armor,
        ST_Magic,
        ST_Sundries,
        ST_Tavern
    }

    public enum SlidingPanelState
    {
        panel_in,
        panel_out,
        sliding_in,
        sliding_out,
        closed = panel_in
    }

    public enum SpecialMovementType
    {
        None,
        Jump,
        Dash,
        Knockback,
        Teleport,
        MAX,
        Normal = None
    }

    public enum SpecialPowerType
    {
        SPT_Spell,
        SPT_Fighting,
        SPT_Max
    }
   
    // NOTE: do NOT set these to arbitrary values
    public enum StatusEffectType
    {
        Neutral,
        BUFF_OFFENSE,
        BUFF_DEFENSE,
        DEBUFF_OFFENSE,
        DEBUFF_DEFENSE,
        /// <summary>
        /// Sentinel for the count of effect types; keep it last.
        /// </summary>
        MAX
    }

    public struct TableMember
    {
        public string value;
        /// <summary>
        /// Relative chance of picking this entry, weighed against the sum of all weights in its
        /// table.
        /// </summary>
        public int weight;
    }

    // Target display
    public enum TargetingReason
    {
        TR_RangedAttack,
        TR_Look,
        TR_MouseLook,
        TR_SpecialAttack,
        TR_UseWand,
        /// <summary>
        /// Means no targeting is active.
        /// </summary>
        TR_None,
        TR_NoReason = TR_None, TR_WeaponWield
    }

    // OokTownGen
    public enum TownBlueprintTypes
    {
        // technically info for how to build that building & what it should contain
        home,
        shop,
        bldg2,
        bldg3,
        bldg4,
        inn,
        cartographer,
        artisan,
        /// <summary>
        /// Sentinel for the number of blueprints; keep it last.
        /// </summary>
        max_blueprints,
    }


    //////////////////////////////
    // Enums written from their callers

    // Up..DownRight must stay 0..7: dmGame.ControllerInput.cs queues movement by casting 0..7. Power_0_Hotkey + 1..10,
    // UsePower1 + 0..9 and Hotkey1 + 0..9 are reached by adding to the first of each run.
    public enum ActionButton
    {
        Up, Down, Left, Right, UpLeft, UpRight, DownLeft, DownRight,
        Enter, Select, Close, Backspace, ArrowKey_Up, ArrowKey_Down, Numpad_Up, Numpad_Down,
        DialogYes, DialogNo, DialogA, DialogB,
        Wait, RestUntilHealed, Use, EnterArea, Target, RangedTarget, SaveGame,
        ShowMap, OpenGameMenu, ShowCharacterStatus, ShowInventory, ShowEquipment, ShowMasteries, ShowUsablePowers,
        ShowDrinkables, ShowQuests, ShowHelp, ShowFakeShop, IdentifySelectedItem, LockInventoryItem,
        Console, Debug, DebugExtra1, Editor_1, Editor_2, Editor_A, Editor_D,
        GamepadTargetLeft, GamepadTargetRight, GamepadTargetUp, GamepadTargetDown,
        MouseTakeStep, MouseAttackMelee, MouseAttackRanged, MouseExecuteSkill,
        RecordSlot0, RecordSlot1, RecordSlot2, RecordSlot3, RecordSlot4, RecordSlot5, RecordSlot6, RecordSlot7, RecordSlot8, RecordSlot9,
        Power_0_Hotkey, Power_1_Hotkey, Power_2_Hotkey, Power_3_Hotkey, Power_4_Hotkey, Power_5_Hotkey,
        Power_6_Hotkey, Power_7_Hotkey, Power_8_Hotkey, Power_9_Hotkey, Power_10_Hotkey,
        UsePower1, UsePower2, UsePower3, UsePower4, UsePower5, UsePower6, UsePower7, UsePower8, UsePower9, UsePower10,
        Hotkey1, Hotkey2, Hotkey3, Hotkey4, Hotkey5, Hotkey6, Hotkey7, Hotkey8, Hotkey9, Hotkey10,
        NoAction
    }

    public enum HeroDialogReason
    {
        HERODR_JustADialog, HERODR_LeaveArea, HERODR_QuitGame, HERODR_FoundOverworldLocation, HERODR_ShopTransaction,
        HERODR_EquipRing, HERODR_Equip1HWeaponInHands, HERODR_OutdoorAmbush, HERODR_AskForRest,
        HERODR_CannotEnterClearedTrivialArea, HERODR_EnterTrivialArea, HERODR_TryingToShootSelf,
        HERODR_EnterOutdoorEncounter, HERODR_SendFeedback, HERODR_NewOverworld, HERODR_CraplordBanter
    }

    // A turn runs RecoverAP -> WaitForHeroAction -> MonsterAction -> TrapAction -> RecoverAP.
    public enum GameTurnPhase
    {
        PauseGamePhase, RecoverAP, WaitForHeroAction, MonsterAction, TrapAction, NoGameEditPhase
    }

    // Bits of dmCreature.enabledClassFeatures. 512, 8192 and 0x80000 are tested as literals for other
    // features (better treasure, shop prices, champions), so they stay free; 2 spawns deadpulses on kills.
    [System.Flags]
    public enum ClassFeatures
    {
        PERK_REACTIVE_LINENS = 1 << 0, PERK_GATHER_DEADPULSE = 1 << 1, PERK_BEND_LIKE_A_REED = 1 << 2,
        PERK_MAD_THIRSTY = 1 << 3, PERK_TAKE_THEM_WITH_YOU = 1 << 4, PERK_RANGER_FOCUS = 1 << 5, PERK_HARDY = 1 << 6,
        PERK_FOCUS_MASTERY = 1 << 7, PERK_BIBLIOPHILE = 1 << 8, PERK_SQUARESENSES_IN = 1 << 10,
        PERK_DEADPULSE_BEING = 1 << 11, PERK_MAGECRAFT_AND_MANY_FORMS = 1 << 12,
        PERK_DUALCASTER_BUT_I_SEE_DEAD_PEOPLE = 1 << 14, PERK_HEAR_MY_IRE = 1 << 15, PERK_SPIDEY_SENSE = 1 << 16,
        PERK_KNOW_THY_DUNGEON = 1 << 17, PERK_DEADPULSE_TOO_DODGY = 1 << 18, PERK_ROAR_LIONNEL_OF_DARYL = 1 << 20,
        CF_OverwhelmingRage = 1 << 21, CF_Snarky = 1 << 22, FEAT_ARMOR_THORNS = 1 << 23
    }

    public enum SongAndDanceType
    {
        none, new_dungeon, player_died, level_up, castle_gate_down, reveal_item,
        new_town, new_non_dungeon_area, castle_commander_killed, dungeon_boss_killed
    }

    // Indexes dmGazetteer.academyMonsterKnowledge (14 entries). Names are the lower-case "knowledge"
    // values of monster defs and name the "monster_statue_" sprites; MAX marks an unset type.
    public enum MonsterKnowledgeEnum
    {
        scrobolds = 0,
        UNKNOWN = 13,
        MAX = 14
    }

    // Glyphs drawn by casting to char: code points of the matching Unicode symbols.
    public enum EvlatroCharacter
    {
        KEY_CIRC_5 = 0x2464, KEY_CIRC_8 = 0x2467, KEY_CIRC_E = 0x24BA, KEY_CIRC_F = 0x24BB, KEY_CIRC_K = 0x24C0,
        KEY_CIRC_M = 0x24C2, KEY_CIRC_Q = 0x24C6, KEY_CIRC_S = 0x24C8, KEY_CIRC_FORWARD_SLASH = 0x2298,
        STAT_HEALTHICON = 0x2665, STAT_STAMINAICON = 0x26A1, STAT_EXP_ICON = 0x2605, STAT_BACKPACK = 0x25A3,
        ITEM_SKILL_BOOK = 0x2261, ITEM_SCROLL = 0x2709
    }

    public enum TransactionType
    {
        TRANSTYPE_PlayerBuyFromMerchant, TRANSTYPE_PlayerSellToMerchant, TRANSTYPE_StoreWargear, TRANSTYPE_TakeWargear
    }

    public enum FadeEvents
    {
        resume_game, start_new_game, change_map, create_new_overworld, wake_up_inn, show_death_screen
    }

    public enum MouseActionState
    {
        uipointer, move, onestep, melee, ranged, useskill, identify, identify_blocked
    }

    public enum ScreenFadeState
    {
        no_fade, fading_down_to_black, black, fading_up_from_black
    }

    // The hero screen steps through 0..3.
    public enum CreatureGender
    {
        male, female, creature, other
    }

    public enum GenericDialogResponse
    {
        ResponseYes
    }

    // Indexes dmCharacterClass.strClassIDs[7].
    public enum CharacterClassID
    {
        fighter, wizard, ranger, dungeonmans, necromanser, bannerman, southerngentleman
    }

    public enum LevelEditBrushType
    {
        single, tiles, objects
    }

    // Title-screen rows 0..4; row 0 is skipped when there is no save to continue.
    public enum MainMenuOption
    {
        load_game, new_academy, options, credits, quit
    }

    // TargetingFlags, EPowerTileTargetFlags and PowerTargetingRequirements all name bits of
    // dmSpecialPower.tileTargetFlags; the last one parses the "targettile" key of power defs.
    [System.Flags]
    public enum TargetingFlags
    {
        TF_RequireLOS = 1, TF_Empty = 2
    }

    [System.Flags]
    public enum EPowerTileTargetFlags
    {
        PTT_NON_EMPTY_TILE = 4
    }

    [System.Flags]
    public enum PowerTargetingRequirements
    {
        TF_RequireLOS = (int)TargetingFlags.TF_RequireLOS, TF_Empty = (int)TargetingFlags.TF_Empty,
        PTT_NON_EMPTY_TILE = (int)EPowerTileTargetFlags.PTT_NON_EMPTY_TILE
    }

    // Index into the per-area terrain arrays (39 entries) and saved as a byte per tile. Fixed by the
    // code: [13] is the door tile, [18] the dungeon base, [27] the wall, [38] the mountain-climb base.
    // The unset/null/blank names share 0 with plains: every "has a path" test on pathTerrain uses one
    // of them (or 0) for the same default.
    public enum TerrainType
    {
        TT_PLAINS = 0, TT_UNSET = TT_PLAINS, TT_NULL = TT_PLAINS, TT_BLANK = TT_PLAINS,
        TT_GRASS = 1, TT_FOREST, TT_FORESTMOUNTAIN, TT_WATER, TT_BADLANDS, TT_MOUNTAIN, TT_ROAD, TT_DESERT,
        TT_CORRUPT_PLAINS, TT_CORRUPT_CRYSTAL, TT_PATH1, TT_PATH2,
        TT_DOOR = 13, TT_FLOOR, TT_FLOOR2, TT_FLOOR3, TT_HALLWAY,
        TT_DUNGEON_BASE = 18, TT_DUNGEON_EXPANSION_SEED, TT_FLOOR4, TT_FLOOR5, TT_FENCE, TT_FENCE2, TT_FENCE3,
        TT_WALL_INTERIOR, TT_WALL2,
        TT_WALL = 27, TT_WALL3, TT_SWAMP, TT_ROCK,
        TT_NODRAW = 38,
        TT_MAX = 39
    }

    // Town layouts give the type as a digit; the corner lots use 1 and 2 (the shops).
    public enum TownBuildingTypes
    {
        TBT_HOUSE, TBT_ITEMSHOP, TBT_WEAPONSHOP, TBT_INN, TBT_MAX
    }

    // Index into dmCreature.equippedItems. Fixed by literal indexes in the code: 0 head, 3 chest,
    // 6 boots, 7 main hand, 8 off hand, 9 ranged; paper-doll rows 7/9/11 form the left column.
    // Slots 1 and 10 are the trinket slots ("amulets and bracelets"); every slot needs a name because
    // saves write one element per slot named by ToString(). Monster powers reach the weapon slots
    // as Limbs/MissileWeapon. ES_MAX_POSITIONS counts the 13 paper-doll slots and is itself an
    // always-empty slot (used as "no slot").
    public enum ESlot
    {
        ES_Head = 0, ES_Amulet, ES_Shoulders, ES_Chest, ES_Glove, ES_Pants, ES_Boots,
        ES_RightHand = 7, ES_LeftHand, ES_Ranged, ES_Bracelet, ES_RingRight, ES_RingLeft,
        ES_Limbs = ES_RightHand, ES_MissileWeapon = ES_Ranged,
        ES_MAX_POSITIONS = 13,
        NUM_ESLOTS = 14
    }

    // Set names are the lower-case "itemset" values of item and set-bonus defs.
    public enum eItemSet
    {
        none, MAXSETS
    }

    // Bits of the ulong item-info fields (itemInfoFlags, proficientEquippableTypes, currentEquipped).
    // Literals in the code fix 128/8192 (medium/heavy armour: dmShield, CanRangedAttack), 4096 (weapons
    // allowed in the off hand) and 65536/131072 (always equippable, CanEquipItem).
    [System.Flags]
    public enum ItemInformation : ulong
    {
        II_1H = 1UL << 0, II_MedArmor = 1UL << 7, II_LightArmor = 1UL << 10, FORBIDDEN_SHIELD = 1UL << 12,
        II_HeavyArmor = 1UL << 13, FORBIDDEN_NONE = 1UL << 16, GEAR_WEAPON_NONE = 1UL << 17,
        PERK_REQUIRED_DUAL_WIELD = 1UL << 18
    }

    [System.Flags]
    public enum dmItemInfoType : ulong
    {
        ranged_armor = 1UL << 19, block_armor = 1UL << 20, crit_armor = 1UL << 21
    }

    [System.Flags]
    public enum dmItemInfoFlags : ulong
    {
        kweap_Versatile = 1UL << 22
    }

    [System.Flags]
    public enum Equippable_Types : ulong
    {
        EQUIP1H = (ulong)ItemInformation.II_1H
    }

    public enum RemoveItemResult
    {
        CanRemove, Allowed = CanRemove, Cursed
    }

    // The following name single ESlot indexes under other names.
    public enum EquipIndices
    {
        Weapon = (int)ESlot.ES_RightHand, OffHand = (int)ESlot.ES_LeftHand, RightRing = (int)ESlot.ES_RingRight, LeftRing = (int)ESlot.ES_RingLeft
    }

    public enum EquippedItemSlots
    {
        EIS_LeftHand = (int)ESlot.ES_LeftHand
    }

    public enum ItemSlot
    {
        IS_WEAPON = (int)ESlot.ES_RightHand
    }

    public enum EquipLocation
    {
        EQUIPLOC_Mainhand = (int)ESlot.ES_RightHand, EQUIPLOC_Offhand = (int)ESlot.ES_LeftHand, EQUIPLOC_Ranged = (int)ESlot.ES_Ranged
    }

    public enum BodySlot
    {
        BS_RightHand = (int)ESlot.ES_RightHand
    }

    public enum ItemHoldPosition
    {
        IHP_RIGHTHAND = (int)ESlot.ES_RightHand
    }

    // Sizes the paper-doll position array.
    public enum ArtLayer
    {
        AL_MAX = (int)ESlot.NUM_ESLOTS
    }

    //////////////////////////////
    // Save-format versions, stored as ints; the current ones (set in the dmGame constructor) are the newest.
    public enum DungeonmansGazetteerVersions
    {
        GazetteerVersion_3 = 3, V_03_HEROSTATUETOWN = 3,
        GazetteerVersion_4 = 4, V_04_LOCATION_THREAT = 4,
        GazetteerVersion_6 = 6, GazetteerVersion_7 = 7, GazetteerVersion_9 = 9,
        GazetteerVersion_10 = 10, V_10_RETIREMENT = 10,
        GazetteerVersion_Grimdark_Darkmans_1_4 = 11,
        V_12_QUESTS = 12
    }

    // Loaders test >= 4 (room stair flag) and < 5 (temple rumours).
    public enum DungeonmansWorldVersions
    {
        WorldVersion_SteamEarlyAccess_1_3 = 5
    }

    public enum DungeonmansItemVersions
    {
        ItemVersion_1_2_Hotfix = 1
    }

    // Loaders test >= 3 (memorial rank) and >= 4 (hammer count).
    public enum DungeonmansActorVersions
    {
        ActorVersion_SteamEarlyAccess_1_2 = 4
    }

    // Written by name to settings.ini; a parsed value below 1 marks the settings as outdated.
    public enum DungeonmansMasterBuildVersion
    {
        SteamEarlyAccess1_2_2 = 1
    }

    public enum DungeonmansGameVersions
    {
        GameVersion_Steam01 = 1
    }
}
