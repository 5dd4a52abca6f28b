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
        MAX_STATS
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
        CD_MAX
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
        MAX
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
        max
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
        Center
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
        PEC_AnimOver
    }

    public enum PowerFriendlyFireType
    {
        only_target_foes, // when it's a spell, like Tremor, you can't target a friendly NPC, when it's an attack, like fighting a foe adjacent to your ally, you can still do a Great Rift attack on your target foe, but the damage to your ally is avoided
        only_target_friendlies, // when it's a buff, like heal, you'll never need to worry about hitting a foe instead
        target_anyone // it can target anyone, like area of effect spells, melee splash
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
        max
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
        QT_KILL_SPECIFIC_MONSTER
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
        sliding_out
    }

    public enum SpecialMovementType
    {
        None,
        Jump,
        Dash,
        Knockback,
        Teleport,
        MAX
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
        TR_None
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

}
