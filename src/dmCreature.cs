#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml;
using System.Reflection;
#endregion

namespace DungeonMans
{
    /// <summary>
    /// Many members are virtual with a neutral default: no door opening, no natural attacks, zero
    /// base block, armor and crit, and AddPointToMastery returning false. A plain dmCreature relies
    /// on derived classes for those behaviors.
    /// </summary>
    public class dmCreature : dmUpdateActor
    {
        /// <summary>
        /// Sound cue names. strAttackSfx is what GetDefaultAttackSound returns, and both are
        /// lower-cased when read from an entity definition.
        /// </summary>
        public string strAttackSfx = "";
        public string strDieSfx = "";

        /// <summary>
        /// Table name handed to dmUtilities.RollOnTable by GenerateAndAssignName. When it is null
        /// or empty, PromoteToChampion builds the name from the archetype name instead of rolling.
        /// </summary>
        public string strNameGeneration;

        public string rangedAttackSpriteName = "";

        public string rangedAttackParticleName = "";

        public string strBasicAttackParticle = "";

        /// <summary>
        /// Remaining path steps with the next step on top. The plot methods pop one entry at a time
        /// into desiredLocation, and ClearPathingInformation and YourPathIsBad empty it.
        /// </summary>
        public Stack<LocValue> currentPath;

        /// <summary>
        /// When non-empty, CanPathThroughTile refuses any tile whose terrain is not listed, and
        /// MaxPathfindingTries drops to 255. Entries come from "onlymove" definition keys and from
        /// the archetype.
        /// </summary>
        public List<TerrainType> exclusiveTerrain;

        /// <summary>
        /// TakeAction plots toward goalLocation when it is valid and only falls back to goalObject
        /// otherwise, so a valid goalLocation wins over a set goalObject.
        /// </summary>
        public LocValue goalLocation;
        public dmObject goalObject;
        /// <summary>
        /// Set by CanPathThroughTile when a tile holds an enemy obstacle creature. It keeps the
        /// last such obstacle seen and is not cleared here.
        /// </summary>
        public dmObstacleCreature obstacleBlockingMyPath;
        /// <summary>
        /// True after a plot call in which both the local and the full path search failed. Each
        /// plot call resets it to false first.
        /// </summary>
        public bool bCantFindPath;
        /// <summary>
        /// Flat tile distance to the hero, refreshed by Update. It is int.MaxValue for the hero
        /// itself and whenever this creature's tile is missing, unlit or outside the hero's line of
        /// sight.
        /// </summary>
        public int iFlatDistanceFromHero;

        /// <summary>
        /// The single adjacent tile StepTowardDesiredLocation tries to enter next; an invalid value
        /// means no step is queued.
        /// </summary>
        public LocValue desiredLocation;

        public int iRoomNum;

        // effective level for roll bonuses, damage bonuses etc.. also governs max health
        public int iLevel;

        /// <summary>
        /// Owned item list. Outside code gets a read-only view through GetInventoryList, and
        /// AddItemToInventoryList refuses a second item with the same m_id.
        /// </summary>
        protected List<dmItem> inventoryList;
        public List<int> inventoryIDList;

        #region dmUpdateData
        /// <summary>
        /// Resolved from strMyAllegiance by SetNewAllegiance or PostCreateCleanup. While it is
        /// null, IsFriendOf and IsNeutralTowards answer false and IsEnemyOf answers true for every
        /// allegiance.
        /// </summary>
        public dmAllegiance myAllegiance;
        public string strMyAllegiance;

        public bool bHaveFiredActivationBark;

        public bool bResting;

        public dmCreature lastCreatureToTargetMe;

        public bool bShouldInterruptRest;

        public bool bGameWonIfKilled;

        public bool bPowersLoaded;

        public string strBanterTag;

        /// <summary>
        /// Counted down by frame time in Update. PlayFootstep plays strFootstepCue only once this
        /// reaches zero or when forced, and nothing here sets it back up.
        /// </summary>
        public float fFootstepDelay;
        public string strFootstepCue;

        /// <summary>
        /// The value MAX is treated as unset and replaced by scrobolds in InitFromArchetype.
        /// </summary>
        public MonsterKnowledgeEnum monsterKnowledgeType;

        /// <summary>
        /// Permanent stat values indexed by CharacterStat. GetBaseStat adds perk modifiers on top,
        /// and RecalculateStats rebuilds currentStats from them.
        /// </summary>
        protected int[] baseStats = new int[(int)CharacterStat.MAX];
        public int[] currentStats = new int[(int)CharacterStat.MAX];  // gets recalculated every turn. 
        //used to handle temporary stat changes like spells and starvation effects

        public List<dmPerk> perks;

        /// <summary>
        /// Owned masteries. Save data stores them by archetype name and restores iMasteryLevel from
        /// points spent.
        /// </summary>
        public List<dmMastery> masteries;

        /// <summary>
        /// Class archetype name. SetBasePerksFromCharacterClass treats null or "class_dungeonmans"
        /// as the default class and then casts this creature to dmHero.
        /// </summary>
        public string strCharacterClassArch;
        public string strFriendlyClassName;

        /// <summary>
        /// BASE STATS FOR DEFEATING DRX
        /// </summary>
        public int baseDefeatArmor;
        /// <summary>
        /// Starting values for the defeat scores that RecalculateAndCacheCombatStats builds on with
        /// glove bonuses and modifier attack-roll changes.
        /// </summary>
        public int baseDefeatParry;
        public int baseDefeatBlock;

        /// <summary>
        /// GiveStamina and GiveMana clamp these between zero and the matching maximum; StealStamina
        /// and StealMana clamp only at zero.
        /// </summary>
        public int stamina;
        public int maxStamina;

        public int mana;
        public int maxMana;

        /// <summary>
        /// GiveIre clamps ire between zero and maxIre. maxIre is 100 only with PERK_HEAR_MY_IRE and
        /// 0 otherwise, so without that perk every gain is clamped away.
        /// </summary>
        public float ireValue;
        public float maxIre;
        public float fRageDecayPerSecondWhileBurning;
        /// <summary>
        /// Ire lost per second of frame time once fTimerTillOOC has run out; Update applies it.
        /// </summary>
        public float fRageDecayPerSecondOOC;
        /// <summary>
        /// Seconds left before the creature counts as out of combat. TakeDamage and
        /// ApplyOnHitEffects set it to 10, and Update counts it down and starts ire decay at zero.
        /// </summary>
        public float fTimerTillOOC;
        /// <summary>
        /// Created once by BeginRage and released by EndRage.
        /// </summary>
        public dmEmitter ireEmitter;

        public bool bIsRaging;

        /// <summary>
        /// One-turn bonus. EndOfTurnRecovery clears the flag at the first turn end after it was set
        /// and clears the bonus at the next, so a bonus added with the flag set survives exactly
        /// one turn end.
        /// </summary>
        public int iBonusDamageToNextAttack;
        public bool bBonusDamageAddedThisRound;

        /// <summary>
        /// Current deadpulse count, kept between zero and iMaxDeadpulses by the setters.
        /// RecalculateStats sets iMaxDeadpulses back to 5 each time it runs.
        /// </summary>
        int iDeadpulses = 0;
        int iMaxDeadpulses;

        /// <summary>
        /// Written by DrawActor each frame from its swamp check.
        /// </summary>
        public bool bIsMired = false;

        public int iGeneratedThreat;

        public CreatureGender gender;

        // The possessive pronoun for the creature's gender, as in "for his guests".
        public string himHerString
        {
            // Male gives "his", female "her", creature "its", and any other value "their".
            get { return gender == CreatureGender.male ? "his" : gender == CreatureGender.female ? "her" : gender == CreatureGender.creature ? "its" : "their"; }
        }

        /// <summary>
        /// Combat totals derived from gear, perks and status effects. Getters recompute it when
        /// bCacheIsDirty is set; GetBattleData hands out a copy, while GetProcsOnTakeDamage hands
        /// out the live list.
        /// </summary>
        protected CachedBattleData battleDataCache;

        /// <summary>
        /// gets filled in by character class when the game is made
        /// </summary>
        public dmEquippable[] equippedItems = new dmEquippable[(int)ESlot.NUM_ESLOTS];

        /// <summary>
        /// Bitwise OR of the itemInfoFlags of every equipped inventory item, plus
        /// PERK_REQUIRED_DUAL_WIELD when both hand slots hold weapons.
        /// RecalculateCurrentEquippedFlag rebuilds it and GetUsablePowers tests it.
        /// </summary>
        public ulong currentEquipped;   // type of item currently equipped, used in proficiency checks

        /// <summary>
        /// Per-slot inventory IDs read from a save, -1 for an empty slot; PostLoadCleanup turns
        /// them back into equipped items.
        /// </summary>
        public int[] idEquippedItems = new int[(int)ESlot.NUM_ESLOTS];

        #region Combat stuffs

        // stores bonus NumDie and bonus Die for weapon damage etc..
        // creatures like giants might do a bit more damage than an orc with a sword because they're bigger

        // current action points within battle.... 100 per turn is the baseline
        public int iCurrentAP;
        /// <summary>
        /// Default 100. EndOfTurnRecovery grants this plus the cached AP bonus, then adds the
        /// cached fraction of that sum. With 100, a bonus of 10 and a modifier of 0.2, a turn
        /// grants 110 + 22 = 132.
        /// </summary>
        public int baseAPGainPerTurn;

        // action points gained this turn
        public int iAPGainThisTurn;

        public dmSprite rangedAttackSprite;

        /// <summary>
        /// Bitmask of equippable types, rebuilt as the OR of every modifier's proficienciesGranted
        /// during the cache rebuild. CanEquipItem needs every flag of an item to be in it.
        /// </summary>
        public ulong proficientEquippableTypes = 0;

        /// <summary>
        /// Bitmask of ClassFeatures rebuilt from every perk, gear modifier and status effect during
        /// the cache rebuild. Many methods here test single bits of it, so it is only current after
        /// the cache has been recomputed.
        /// </summary>
        public int enabledClassFeatures = 0;

        /// <summary>
        /// Round counters for timed class features. Taking damage sets Bend Like A Reed (and, in
        /// the DamageData overload, Reactive Linens) to 2, and EndOfTurnRecovery counts them down.
        /// While a counter is above zero the cache adds dodge, plus armor for Reactive Linens.
        /// </summary>
        public int iBendLikeAReedRounds;
        public int iRangerFocusRounds;
        /// <summary>
        /// Reset to 1 at every end of turn.
        /// </summary>
        public int iPolearmReachAttacks;
        public int iReactiveLinensRounds;
        public int iTakeThemWithYouRounds;
        /// <summary>
        /// Set to 1 by damage when the Mad Thirsty perk is on. UseConsumable spends one to drink a
        /// potion without paying 100 action points.
        /// </summary>
        public int iMadThirstyCharges;
        /// <summary>
        /// When set, the next EndOfTurnRecovery removes every "gentlemans_refreshments_are_served"
        /// effect, zeroes ire and clears the flag.
        /// </summary>
        public bool bServingRefreshments;
        public bool bLastAttackMissed;

        public bool bCanRangedAttack;
        public bool bWasCriticallyHitThisRound;

        /// <summary>
        /// Copied from the cache at each end of turn.
        /// </summary>
        public int iSecondaryRangedAttacks;
        public int iSecondaryMeleeAttacks;

        /// <summary>
        /// Archetype of the debris Died spawns; an empty value is replaced by "bouncy_gibs" at
        /// death.
        /// </summary>
        public string strGibType;

        // for archery
        public float fTooCloseDistance;
        #endregion

        /// <summary>
        /// When set, UpdateStayNearAnchor copies this actor's current Location into anchorLocation
        /// on each call, so the anchor follows the actor.
        /// </summary>
        public dmActor anchorActor;

        /// <summary>
        /// An invalid location means no anchor. SetAnchorActor stores (-1,-1) here until the next
        /// UpdateStayNearAnchor replaces it with the actor's position.
        /// </summary>
        public LocValue anchorLocation;
        public bool bNeverMoveUnlessToldToBySomeoneElse;
        /// <summary>
        /// Anchor reference read from a save: -1 stands for the hero, 0 for none and anything else
        /// for an actor ID. PostLoadCleanup resolves it.
        /// </summary>
        int iAnchorActorLoadID;
        /// <summary>
        /// Maximum flat tile distance from the anchor that UpdateStayNearAnchor tolerates before
        /// pulling the creature back.
        /// </summary>
        public int iAnchorLeashRange;
        public bool bOnlyAggroInAnchorRange;

        #region Battle: Champion Stuff

        /// <summary>
        /// Shown once in a dialog box for champions, by AlertDoorOpen or OnSeeHero, then set to
        /// null so it does not repeat.
        /// </summary>
        public string strWelcomeText = null;
        /// <summary>
        /// 0 for an ordinary creature, 1 after PromoteToChampion and 2 after
        /// PromoteToUltraChampion. Any non-zero tier enables champion-only powers and adds five
        /// debris pieces per tier at death.
        /// </summary>
        public int iChampionTier = 0;

        /// <summary>
        /// Turn countdowns for natural regeneration. EndOfTurnRecovery decrements each one and
        /// calls the matching tick once it reaches zero, and the tick methods set the next delay.
        /// </summary>
        public int iTurnsUntilNaturalHPRegen;
        int iTurnsUntilNaturalStamRegen;
        public int iTurnsUntilNaturalManaRegen;

        /// <summary>
        /// Rebuilt by LoadUpSpecialPowers from strPowersToLoad, the cache's granted powers and, for
        /// champions, strChampionOnlyPowers.
        /// </summary>
        public List<dmSpecialPower> specialPowers;
        public List<string> strPowersToLoad;
        public List<string> strChampionOnlyPowers;

        /// <summary>
        /// A power queued for use together with its target. TryUseChamberedSpecialPower consumes it
        /// and clears it after a launch attempt or a broken target.
        /// </summary>
        public dmSpecialPower chamberedSpecialPower;
        public LocValue chamberedStartLoc;
        public LocValue chamberedEndLoc;
        public dmActor chamberedTargetActor;
        /// <summary>
        /// Consumable whose listed powers UpdateChamberedConsumable runs one per call.
        /// UseConsumable sets it when the item carries powers.
        /// </summary>
        public dmConsumable chamberedConsumable;

        /// <summary>
        /// Non-null while a power with casting time is being channeled; TakeAction advances it each
        /// action until the casting time is reached.
        /// </summary>
        public dmSpecialPower powerImCasting;

        /// <summary>
        /// Created by the first AddActiveBanner call.
        /// </summary>
        public List<dmBattleBanner> activeBanners;

        /// <summary>
        /// Kept sorted by myStatusEffectSorter after adds and removals, so loops over it see that
        /// order.
        /// </summary>
        public List<dmStatusEffect> statusEffects = new List<dmStatusEffect>();

        public int iBlindnessCounter = 0;

        public EquippedSetBonus[] setBonuses = null;
        #endregion

        #region Status Tracking: Flee
        /// <summary>
        /// Percentage of max health; CheckMorale applies fleeing once health drops below it.
        /// </summary>
        public int iFleeValue;
        /// <summary>
        /// Decremented once per TakeAction while fleeing; at zero or below the flee condition ends.
        /// </summary>
        public int iTicksToRemainFleeing = 0;
        public bool bIsFleeing = false;
        public dmActor actorFearFocus = null;

        #endregion

        #region Status Tracking: Rage
        /// <summary>
        /// Percentage of max health below which CheckMorale starts rage.
        /// </summary>
        public int iRageValue = 0;
        public int iTicksToRemainRaging = 0;

        #endregion

        #region Status Tracking: Paralysis
        /// <summary>
        /// Set from "1d6" when paralysis starts and zeroed when it ends.
        /// </summary>
        public int iTicksToRemainParalyzed = 0;
        public bool bIsPinned = false;
        #endregion

        #region Status Tracking: Daze
        /// <summary>
        /// While bIsDazed is set, TakeAction zeroes the action points and counts this down.
        /// </summary>
        public int iTicksToRemainDazed = 0;
        public bool bIsDazed = false;
        #endregion
        #endregion

        /// <summary>
        /// Names of anchored particles. The remove methods search anchoredEffects for the first
        /// particle with the matching name.
        /// </summary>
        public string strFearParticle = "";
        public string strRageParticle = "";
        public string strParalyzeParticle = "";
        public string strDazeParticle = "";

        public string strEditorDataString = "";

        /// <summary>
        /// Lower-cased from "tag" definition keys. InitFromArchetype assigns the archetype's own
        /// list, so instances share it.
        /// </summary>
        public List<string> tags = new List<string>();

        /// <summary>
        /// Cleared at the start of each TickDownStatusEffects and refilled from effects and class
        /// features during the turn.
        /// </summary>
        public List<dmConditionText> listConditionText;

        // set during character creation
        public float fEditorHealthMod;
        public float fEditorHitMod;
        public float fEditorArmorMod;
        public float fEditorBlockMod;
        public float fEditorDodgeMod;
        public float fEditorParryMod;
        public float fEditorDefeatArmorMod;
        public float fEditorDefeatBlockMod;
        public float fEditorDefeatDodgeMod;
        public float fEditorDefeatParryMod;

        private StatusEffectSorter myStatusEffectSorter = new StatusEffectSorter();

        /// <summary>
        /// Permanent value of a stat: the base plus every perk's modifier, without status effects
        /// or gear. With STREN 12 and one perk giving +2 it returns 14.
        /// </summary>
        public virtual int GetBaseStat(CharacterStat cstat)
        {
            //statModifiers
            int iVal = baseStats[(int)cstat];
            foreach (dmPerk p in perks)
            {
                iVal += p.statModifiers[(int)cstat];
            }
            return iVal;
        }

        /// <summary>
        /// Changes only the stored base; currentStats and the cache stay stale until
        /// RecalculateStats runs. Returns the new perk-inclusive base.
        /// </summary>
        public virtual int PermanentlyAdjustBaseStat(CharacterStat cstat, int iDelta)
        {
            baseStats[(int)cstat] += iDelta;
            return GetBaseStat(cstat);
        }

        #region Battle: Set Stuffs
        /// <summary>
        /// Counts distinct equipped items per item set and switches set-bonus status effects when a
        /// count changes. The table is built lazily with one entry per eItemSet; the none entry
        /// gets no bonus data. Counts are stashed and zeroed before recounting, so only sets whose
        /// count moved are reapplied.
        /// </summary>
        public void CalculateSetBonuses()
        {
            dmGame game = dmUtilities.theGame;
            if (setBonuses == null)
            {
                setBonuses = new EquippedSetBonus[(int)eItemSet.MAXSETS];
                for (eItemSet iSet = eItemSet.none; iSet < eItemSet.MAXSETS; iSet++)
                {
                    EquippedSetBonus esb = new EquippedSetBonus();
                    setBonuses[(int)iSet] = esb;
                    esb.setId = iSet;
                    esb.itemCount = 0;
                    if (iSet != eItemSet.none)
                    {
                        esb.bonus = game.GetSetBonusFromEnum(iSet);
                    }
                }
            }

            // The old counts are needed after the recount to tell which sets changed.
            int[] iStashedBonusCounts = new int[(int)eItemSet.MAXSETS];
            for (int i = 0; i < setBonuses.Length; i++)
            {
                iStashedBonusCounts[i] = setBonuses[i].itemCount;
                setBonuses[i].itemCount = 0;
            }

            List<dmItem> equippedItemList = new List<dmItem>();
            // A two-handed weapon sits in two slots as the same object; the equippedItemList check
            // keeps it from counting twice.
            foreach (dmEquippable item in equippedItems)
            {
                if (item != null && item.itemSet != eItemSet.none && !equippedItemList.Contains((dmItem)item))
                {
                    setBonuses[(int)item.itemSet].itemCount++;
                    equippedItemList.Add(item);
                }
            }
            equippedItemList.Clear();

            for (int i = 0; i < setBonuses.Length; i++)
            {
                // Each changed set swaps its effects and then refreshes powers, hotkeys and the
                // dirty flag through RecalculateBecauseOfPerkChange.
                if (iStashedBonusCounts[i] != setBonuses[i].itemCount)
                {
                    //adjust set bonuses!
                    AdjustSetBonuses(setBonuses[i]);
                    RecalculateBecauseOfPerkChange();
                }
            }
        }

        /// <summary>
        /// Exactly four pieces keep only the four-piece effect, any other count of two or more
        /// keeps only the two-piece effect, and fewer remove both. The cache is then marked dirty
        /// and recomputed.
        /// </summary>
        private void AdjustSetBonuses(EquippedSetBonus sb)
        {
            string strLower = sb.bonus.twoPcEffect;
            string strHigher = sb.bonus.fourPcEffect;
            if (sb.itemCount == 4)
            {
                RemoveSetBonusStatusEffect(strLower);
                AddSetBonusStatusEffect(strHigher);
            }
            else if (sb.itemCount >= 2) //make sure we have lower status on
            {
                RemoveSetBonusStatusEffect(strHigher);
                AddSetBonusStatusEffect(strLower);
            }
            else
            {
                RemoveSetBonusStatusEffect(strLower);
                RemoveSetBonusStatusEffect(strHigher);
            }

            DirtyBattleCache();
            RecalculateAndCacheCombatStats();
        }

        /// <summary>
        /// removes a setbonus status effect
        /// </summary>
        /// <param name="sBonusName"></param>
        private void RemoveSetBonusStatusEffect(string sBonusName)
        {
            // Removes only the last effect whose archetype name matches, notifying it with true.
            dmStatusEffect foundEffect = null;
            foreach (dmStatusEffect se in statusEffects)
            {
                if (se.ArchetypeName == sBonusName)
                {
                    foundEffect = se;
                }
            }
            if (foundEffect != null)
            {
                statusEffects.Remove(foundEffect);
                foundEffect.NotifyRemoved(true);
            }
        }

        /// <summary>
        /// Adds a status effect for the given set bonus
        /// </summary>
        /// <param name="sBonusName"></param>
        private void AddSetBonusStatusEffect(string sBonusName)
        {
            // Creates nothing when an effect of that archetype is already present. Otherwise a new
            // one is spawned, appended and told it was added.
            foreach (dmStatusEffect se in statusEffects)
            {
                if (se.ArchetypeName == sBonusName)
                {
                    return;
                }
            }
            dmStatusEffect newEffect = dmUtilities.theGame.SpawnStatusEffectFromArchetype(sBonusName);
            statusEffects.Add(newEffect);
            newEffect.NotifyAdded(this);
        }


        /// <summary>
        /// Null until CalculateSetBonuses has run at least once.
        /// </summary>
        public EquippedSetBonus GetSetBonusInfo(eItemSet setEnum)
        {
            if (setBonuses == null)
            {
                return null;
            }
            return setBonuses[(int)setEnum];
        }
        #endregion

        // for derived classes to determine 
        public override bool CanBeTargetedAndDamagedByHero()
        {
            return true;
        }

        /// <summary>
        /// Invalid goal, desired and anchor locations mean "no target". The cache starts dirty so
        /// the first getter recomputes it.
        /// </summary>
        public dmCreature()
        {
            currentPath = new Stack<LocValue>();
            goalLocation.Invalidate();
            desiredLocation.Invalidate();
            baseAPGainPerTurn = 100;
            iCurrentAP = 0;
            bIsFleeing = false;
            iTicksToRemainFleeing = 0;
            iBlindnessCounter = 0;
            bCanTakeDamage = true;
            inventoryList = new List<dmItem>();
            strWelcomeText = null;
            strNameGeneration = null;
            tags = new List<string>();
            strPowersToLoad = new List<string>();
            specialPowers = new List<dmSpecialPower>();
            strChampionOnlyPowers = new List<string>();
            exclusiveTerrain = new List<TerrainType>();

            // Fresh arrays replace the field initializers, sized by CharacterStat.MAX.
            baseStats = new int[(int)CharacterStat.MAX];
            currentStats = new int[(int)CharacterStat.MAX];

            // gets recalculated every turn. used to handle temporary stat changes like spells and starvation effects

            perks = new List<dmPerk>();
            masteries = new List<dmMastery>();
            equippedItems = new dmEquippable[(int)ESlot.NUM_ESLOTS];
            idEquippedItems = new int[(int)ESlot.NUM_ESLOTS];   
            iVerticalOffsetFromBottomOfSprite = -16;
            statusEffects = new List<dmStatusEffect>();
            battleDataCache = new CachedBattleData();
            battleDataCache.bCacheIsDirty = true;
            listConditionText = new List<dmConditionText>();
            anchorLocation.Invalidate();
        }

        #region Status Effects

        /// <summary>
        /// Sets the raging flag and spawns the burning-ire emitter anchored to this creature, but
        /// only when none exists yet.
        /// </summary>
        public virtual void BeginRage()
        {
            dmGame game = dmUtilities.theGame;

            bIsRaging = true;
            if (ireEmitter == null)
            {
                ireEmitter = game.SpawnEmitterFromArchetype("emitter_burning_ire");
                ireEmitter.anchorActor = this;
            }
        }

        /// <summary>
        /// Expects ireEmitter to have been created by BeginRage, since it is removed from the game
        /// without a check.
        /// </summary>
        public virtual void EndRage()
        {
            bIsRaging = false;
            ireEmitter.RemoveMeFromGame(dmUtilities.theGame);
            ireEmitter = null;
        }

        /// <summary>
        /// derived classes will implement their unique details (bonus stam on hit, mana on hit etc)
        /// </summary>
        /// <param name="usingThisWeapon"></param>
        /// <returns></returns>
        public virtual List<Proc> GetProcsOnSuccessfulHit(dmWeapon usingThisWeapon)
        {
            // Builds a new list on each call. It takes procs from the attacking weapon's magic
            // modifiers, then the weapon's own procs, then the cached procs from non-weapon gear,
            // perks and status effects. The cache leaves weapon modifier procs out, so the weapon
            // in use contributes them only here.
            List<Proc> allProcs = new List<Proc>();
            if (usingThisWeapon != null)
            {
                foreach (dmMagicModifier mm in usingThisWeapon.magicModifiers)
                {
                    dmUtilities.AddAllItemsFrom<Proc>(allProcs, mm.procsOnSuccessfulHit);
                }
                dmUtilities.AddAllItemsFrom<Proc>(allProcs, usingThisWeapon.procsOnSuccessfulHit);
            }
            dmUtilities.AddAllItemsFrom<Proc>(allProcs, battleDataCache.procsOnSuccessfulHit);
            return allProcs;
        }
        public virtual List<Proc> GetProcsOnTakeDamage()
        {
            // Returns the cache's live list, creating an empty one if it is missing. Changes a
            // caller makes to it last until the next cache rebuild replaces it.
            if (battleDataCache.procsOnTakeDamage == null)
            {
                battleDataCache.procsOnTakeDamage = new List<Proc>();
            }
            return battleDataCache.procsOnTakeDamage;
        }
        #endregion

        public IList<dmItem> GetInventoryList()
        {
            // A null list yields the shared empty list. Otherwise the result is a read-only
            // wrapper over the live list, so later adds show through it.
            if (inventoryList == null)
            {
                return dmUtilities.emptyInventoryList;
            }
            return inventoryList.AsReadOnly();
        }

        public bool AddItemToInventoryList(dmItem newItem)
        {
            // The hero's vault cache is dirtied before the duplicate check, so even a rejected add
            // dirties it.
            if (this is dmHero)
            {
                dmArmory.DirtyHeroVaultCache();
            }
            // Duplicates are judged by m_id, not by reference. A duplicate returns false and the
            // inventory tab is not refreshed.
            foreach (dmItem item in inventoryList)
            {
                if (item.m_id == newItem.m_id)
                {
                    return false;
                }
            }
            inventoryList.Add(newItem);
            dmUtilities.theGame.FillAndSortCurrentInventoryTab();
            return true;
        }

        /// <summary>
        /// Matches by m_id.
        /// </summary>
        public bool IsItemInInventory(dmItem checkItem)
        {
            foreach (dmItem i in inventoryList)
            {
                if (i.m_id == checkItem.m_id)
                {
                    return true;
                }
            }
            return false;
        }

        public int PurgeAllRemovedItemsFromInventory()
        {
            // Drops every item flagged bRemove and returns how many were removed.
            return inventoryList.RemoveAll(i => i.bRemove);
        }

        public void ClearNewStatusFromInventoryItems()
        {
            foreach (dmItem i in inventoryList)
            {
                i.bNewItem = false;
            }
        }

        public void Debug_PurgeInventory()
        {
            // Flags each item for removal before clearing the list; equipped slots are left as
            // they were.
            foreach (dmItem i in inventoryList)
            {
                i.bRemove = true;
            }
            inventoryList.Clear();
        }

        /// <summary>
        /// Adjusts raw damage figure based on armor, status effect and item DamageReduction values, etc
        /// </summary>
        /// <param name="iDamageBeforeCalc"></param>
        /// <returns>Total Adjusted Damage</returns>
        public virtual int CalculateCombatDamage(DamageData dd,
            dmActor attacker,
            int iAttackerDefeatArmor,
            ref int absorbedDamage,
            ref int reducedDamage)
        {
            // Runs raw damage through four stages. Each status effect may rewrite the amount and
            // report absorbed and reduced parts; armor applies unless the damage penetrates it;
            // gear modifiers add dice and multipliers; and the hero alone gets the elemental
            // resist curve. The status effect stage changes the DamageData passed in, and
            // absorbedDamage and reducedDamage are added to, so callers start them at zero.
            int iDamageBeforeCalc = dd.iAmountOfDamage;

            // Effects run in sorted list order, each seeing the amount left by the one before.
            foreach (dmStatusEffect se in statusEffects)
            {
                int iAbsorbed = 0;
                int iReduced = 0;
                dd.iAmountOfDamage = se.AffectDamageTaken(dd, ref iAbsorbed, ref iReduced);
                absorbedDamage += iAbsorbed;
                reducedDamage += iReduced;
            }

            // The armor stage starts from what the status effects left.
            iDamageBeforeCalc = dd.iAmountOfDamage;
            if (!dd.PenetratesArmor())
            {
                if (this is dmHero)
                {
                    // The hero's armor works as a percentage: armor 25 turns 40 damage into 40 -
                    // 10 = 30, and armor of 100 or more leaves 0.
                    int armorValue = GetArmorValue(attacker as dmCreature, false);
                    float iArmorReduced = iDamageBeforeCalc;
                    iArmorReduced -= (iDamageBeforeCalc * (armorValue * 0.01f));

                    iDamageBeforeCalc = (int)Math.Max(iArmorReduced, 0f);
                }
                else
                {

                    // Other creatures subtract armor as a flat amount after the attacker's defeat
                    // armor has been taken off it. Armor 8, defeat armor 3 and 40 damage give 35;
                    // defeat armor never pushes armor below zero.
                    int eeArmor = GetArmorValue(attacker as dmCreature);

                    eeArmor = Math.Max(eeArmor - iAttackerDefeatArmor, 0);

                    iDamageBeforeCalc = Math.Max(iDamageBeforeCalc - eeArmor, 0);
                }
            }

            //magic on gear adjustment
            float fDamageResistance = 0f;
            // A damage-taken or resist entry on an equipped item's modifiers applies when its flag
            // is DMG_NONE or shares a bit with the damage type.
            foreach (dmEquippable item in equippedItems)
            {
                if (item != null)
                {
                    foreach (dmMagicModifier mm in item.magicModifiers)
                    {
                        foreach (dmDamageModifier m in mm.DamageTakenModifiers)
                        {
                            if (m.damageTypeFlag == DamageTypes.DMG_NONE || (m.damageTypeFlag & dd.typeOfDamage) != 0)
                            {
                                iDamageBeforeCalc += dmUtilities.RollDice(m.strAddedDamage);
                                // The multiplier applies to the running total including the dice
                                // just added. 20 damage, a 1d4 rolling 3 and a 0.1 multiplier give
                                // 23 + 2 = 25.
                                iDamageBeforeCalc += (int)(iDamageBeforeCalc * m.fDamageMultiplier);
                            }
                        }
                        foreach (dmDamageModifier m in mm.ElementalResists)
                        {
                            if (m.damageTypeFlag == DamageTypes.DMG_NONE || (m.damageTypeFlag & dd.typeOfDamage) != 0)
                            {
                                iDamageBeforeCalc += dmUtilities.RollDice(m.strAddedDamage);
                                // Resist dice still add to damage here. Resist multipliers are
                                // only summed, and the hero's curve turns them into a reduction
                                // below.
                                fDamageResistance += m.fDamageMultiplier;
                            }
                        }
                    }
                }

            }

            // GetModifiedElementalResist returns a negative fraction, so adding damage times it
            // lowers the damage. A summed resist of 0.2 with no science term gives -0.2 and turns
            // 50 damage into 40. The second argument is dd.PenetratesArmor(), so only penetrating
            // damage brings science into it.
            if (this is dmHero)
            {
                // only the hero applies the elemental resist curve
                iDamageBeforeCalc += (int)(iDamageBeforeCalc * GetModifiedElementalResist(fDamageResistance, dd.PenetratesArmor()));
            }

            return iDamageBeforeCalc;
        }

        /// <summary>
        /// Maps a summed resist fraction onto a diminishing curve and returns it negated. The first
        /// 0.30 counts in full, the next 0.20 at two thirds (at most 0.132), and anything beyond
        /// adds log2(rest*100) * 0.025 + 0.01. For 0.6 this gives 0.30 + 0.132 + about 0.093, so it
        /// returns about -0.525. When the flag is true, 0.08 per point of GetScienceEffectDecrease
        /// is added first, and that can be negative for SCI under 10.
        /// </summary>
        public virtual float GetModifiedElementalResist(float fBaseAmount, bool bUseScienceScoreToResistElements)
        {
            float fResultPercentage = 0f;
            float modPerc = fBaseAmount;

            if (bUseScienceScoreToResistElements)
            {
                //for each point over you go, you get a 8% more resistance
                float iScienceDelta = GetScienceEffectDecrease();
                modPerc += iScienceDelta * 0.08f;
            }

            if (modPerc > 0.30f)
            {
                fResultPercentage = 0.3f;
            }
            else
            {
                fResultPercentage = modPerc;
            }
            // MathHelper.Clamp caps at the maximum before raising to the minimum. For inputs of
            // 0.30 or less the bound is negative, the remainder becomes 0 and the later bands add
            // nothing.
            modPerc = MathHelper.Clamp(modPerc, 0f, modPerc - 0.30f);

            if (modPerc > 0.20f)
            {
                fResultPercentage += 0.132f;
            }
            else
            {
                fResultPercentage += (modPerc * .66f);
            }
            modPerc = MathHelper.Clamp(modPerc, 0f, modPerc - 0.20f);

            if (modPerc > 0f)
            {
                double doubPerc = modPerc * 100f;

                // Math.Log with base 2. Remainders under 0.01 make the argument below 1 and the
                // log negative: 0.005 gives log2(0.5) = -1, so -0.025 + 0.01 = -0.015.
                float fLogValue = (float)Math.Log(doubPerc, 2d);

                fLogValue *= .01f;

                fLogValue *= 2.5f;

                fResultPercentage += (fLogValue + 0.01f);
            }

            return fResultPercentage * -1f;
        }

        /// <summary>
        /// Records the killer and marks the death as pending; Died runs later from Update or
        /// EndOfTurnRecovery. A status effect with bPreventDeath puts the creature into the
        /// suspended death state, which makes Died return without acting, and starts a delayed
        /// death event with that effect's timer.
        /// </summary>
        public virtual void SetKilledFlag(dmActor killer)
        {
            myKiller = killer;
            bKilledAndNeedToHandleDeadEvent = true;

            foreach (dmStatusEffect se in statusEffects)
            {
                if (se.bPreventDeath)
                {
                    dmUtilities.theGame.PrepareDelayedDeathEventFlag(se.fPreventDeathDelayTimer);
                    bInSuspendedDeathCinemaState = true;
                    fActorShake = se.fPreventDeathDelayTimer;
                }
            }
        }

        public override int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            // The int overload does the work. Afterwards Reactive Linens starts a two-round window
            // when the perk is on, the reported damage is positive and the damage is elemental.
            int x = TakeDamage(incomingDamage.iAmountOfDamage, theAttacker);
            if ((enabledClassFeatures & (int)ClassFeatures.PERK_REACTIVE_LINENS) != 0 && x > 0 && !incomingDamage.nonElemental)
            {
                iReactiveLinensRounds = 2;
            }
            return x;
        }

        public override int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            // The health before the hit is kept for the Take Them With You threshold test.
            // bDebugMode leaves health untouched, but every later step still runs.
            int iHealthBefore = health;
            if (!bDebugMode)
            {
                health -= incomingDamage;
            }

            fTimerTillOOC = 10f;

            // DamagedBy runs morale checks against a creature source before the death test, so
            // flee or rage can start on the same hit.
            if (damageSource != null)
            {
                DamagedBy(damageSource);
            }

            // reset regen timer
            if (incomingDamage > 0)
            {
                // Only positive damage restarts the regen timers. In combat the mana timer goes to
                // 30 turns unless focus mastery is present.
                ResetStaminaRegen();
                ResetManaRegen(true);
            }


            // is our health done, and dmUtilities.needsDeath hasn't been handled yet?  handle it
            if (health <= 0 && bKilledAndNeedToHandleDeadEvent == false)
            {
                // The killer is recorded only the first time health falls to zero; later hits
                // while the death is pending do not change it.
                SetKilledFlag(damageSource);
            }

            if(health <= 0)
            {
                foreach(dmStatusEffect se in statusEffects)
                {
                    if (se.bPreventDeath)
                    {
                        dmUtilities.theGame.PrepareDelayedDeathEventFlag(se.fPreventDeathDelayTimer);
                        bInSuspendedDeathCinemaState = true;
                        fActorShake = se.fPreventDeathDelayTimer;
                    }
                }
            }

            // Bend Like A Reed and Mad Thirsty refresh on every call, including zero damage.
            if ((enabledClassFeatures & (int)ClassFeatures.PERK_BEND_LIKE_A_REED) != 0)
            {
                iBendLikeAReedRounds = 2;
            }

            
            if ((enabledClassFeatures & (int)ClassFeatures.PERK_MAD_THIRSTY) != 0)
            {
                iMadThirstyCharges = 1;
            }

            // Ire gained scales with the share of max health the hit took: up to 25% gives 5, up
            // to 50% gives 10, more gives 30. The gain doubles when remaining health is below 20%
            // of max. With max health 80, a 24-point hit (30%) gives 10, and if health is then 12
            // (below 16) it becomes 20.
            if (maxIre > 0 && incomingDamage > 0)
            {
                //how much of our health did it take away?
                float fPerc = (float)incomingDamage / (float)maxHealth;

                float iIreAccumulation = 0;
                if (fPerc <= .25f)
                {
                    iIreAccumulation = 5;
                }
                else if (fPerc <= .50f)
                {
                    iIreAccumulation = 10;
                }
                else
                {
                    iIreAccumulation = 30;
                }
                if (health < (int)(maxHealth * .20f))
                {
                    iIreAccumulation *= 2f;
                }
                GiveIre(iIreAccumulation);
            }

            //TAKE THEM WITH YOU???
            if (health < iHealthBefore && // were hit
                iHealthBefore >= (int)(maxHealth * .20f) && // were not down to 20% hp before
                health < (int)(maxHealth * .20f) && // were hit down below 20%
                (enabledClassFeatures & (int)ClassFeatures.PERK_TAKE_THEM_WITH_YOU) != 0              && // have the ability
                iTakeThemWithYouRounds <= 0   // and its not currently happening

                )
            {
                // Triggers only on the hit that takes health from at or above 20% of max to below
                // it, with the perk on and no window running. It grants 100 AP and a window of 20
                // rounds minus the science defense duration, at least 10. With max health 100,
                // going from 25 to 15 triggers it, and SCI 16 gives 20 - 1 = 19 rounds.
                iCurrentAP += 100;
                iTakeThemWithYouRounds = 20 - (int)GetScienceDefenseDuration();
                iTakeThemWithYouRounds = Math.Max(iTakeThemWithYouRounds, 10);
            }

            // Returns the amount passed in, not the health actually lost.
            return incomingDamage;
        }

        /// <summary>
        /// Called from dmGame when the iAPGainThisTurn has been hit
        /// </summary>
        public override void EndOfTurnRecovery()
        {
            // A pending death is resolved first, and the rest of the recovery is skipped for that
            // turn.
            if (bKilledAndNeedToHandleDeadEvent)
            {
                Died(myKiller);
                return;
            }

            // The gain is computed here but added to iCurrentAP only at the end, after effects and
            // regeneration have run.
            iAPGainThisTurn = baseAPGainPerTurn + battleDataCache.iAPBonus;
            iAPGainThisTurn += (int)(iAPGainThisTurn * battleDataCache.fAPModifier);

            // Status effects tick before regeneration. This also clears listConditionText, which
            // the class-feature section below appends to.
            TickDownStatusEffects();

            // Each timer counts down by one per turn and its tick method resets it, so a timer at
            // 0, as after InitFromArchetype, fires on the first turn.
            iTurnsUntilNaturalHPRegen--;
            if (iTurnsUntilNaturalHPRegen <= 0)
            {
                TickNaturalHPRegen();
            }
            iTurnsUntilNaturalStamRegen--;
            if (iTurnsUntilNaturalStamRegen <= 0)
            {
                TickNaturalStaminaRegen();
            }
            iTurnsUntilNaturalManaRegen--;
            if (iTurnsUntilNaturalManaRegen <= 0)
            {
                TickNaturalManaRegen();
            }


            if (bServingRefreshments)
            {
                List<dmStatusEffect> doomed = new List<dmStatusEffect>();
                foreach (dmStatusEffect stat in statusEffects)
                {
                    //Refreshments get revoked when status ends
                    if (stat.ArchetypeName == "gentlemans_refreshments_are_served")
                    {
                        doomed.Add(stat);
                    }
                }
                foreach (dmStatusEffect kilL in doomed)
                {
                    RemoveStatusEffect(kilL);
                }
                ireValue = 0;
                bServingRefreshments = false;
            }

            #region Update Class Features
            // bDirty records a feature counter change that affects dodge or armor in the cache.
            bool bDirty = false;
            if (iBendLikeAReedRounds > 0)
            {
                iBendLikeAReedRounds--;
                bDirty = true;
            }
            if (iReactiveLinensRounds > 0)
            {
                iReactiveLinensRounds--;
                bDirty = true;
            }


            if (iTakeThemWithYouRounds > 0)
            {
                iTakeThemWithYouRounds--;
            }

            if (iBonusDamageToNextAttack > 0)
            {
                if (!bBonusDamageAddedThisRound)
                {
                    iBonusDamageToNextAttack = 0;
                    bDirty = true;
                }
                else
                {
                    bBonusDamageAddedThisRound = false;
                }
            }

            if (bDirty)
            {
                RecalculateAndCacheCombatStats();
            }
            #endregion
            #region Update Ongoing Effects

            // Per-turn stamina and mana changes from the cache go through the clamping Give
            // methods. Health per turn counts perks and gear but not status effects; it heals only
            // while below max and harms through HarmCreature when negative.
            GiveStamina((int)(battleDataCache.iStaminaChangePerTurn));
            GiveMana((int)(battleDataCache.iManaChangePerTurn));


            if (battleDataCache.iHealthChangePerTurn > 0 &&  health < maxHealth)
            {
                dmUtilities.HealCreature(this, (int)(battleDataCache.iHealthChangePerTurn), this, true);
            }
            else if (battleDataCache.iHealthChangePerTurn < 0)
            {
                dmUtilities.HarmCreature(this, (int)(battleDataCache.iHealthChangePerTurn), this);
            }

            iSecondaryMeleeAttacks = battleDataCache.iSecondaryMeleeAttacks;
            iSecondaryRangedAttacks = battleDataCache.iSecondaryRangedAttacks;

            // Every special power's cooldown advances one round per turn.
            foreach (dmSpecialPower sp in specialPowers)
            {
                sp.TickCooldown();
            }

            // The turn's action points arrive last, after all other recovery.
            iCurrentAP += iAPGainThisTurn;
            iPolearmReachAttacks = 1;
            bWasCriticallyHitThisRound = false;
            #endregion

            #region Display condition text

            // Condition texts for the timed features show their remaining rounds; Take Them With
            // You always shows 1.
            if (iTakeThemWithYouRounds > 0)
            {
                dmConditionText dct = new dmConditionText();
                dct.SetConditionText("TTWY!", 1, EvlatroColor.Orange);
                listConditionText.Add(dct);
            }

            if (iReactiveLinensRounds > 0)
            {
                dmConditionText dct = new dmConditionText();
                dct.SetConditionText("Linens", iReactiveLinensRounds, EvlatroColor.Orange);
                listConditionText.Add(dct);
            }
            if (iBendLikeAReedRounds > 0)
            {
                dmConditionText dct = new dmConditionText();
                dct.SetConditionText("Bending", iBendLikeAReedRounds, EvlatroColor.Orange);
                listConditionText.Add(dct);
            }

            //hack for rangers, display that our melee bonus is loaded
            if ((enabledClassFeatures & (int)ClassFeatures.PERK_RANGER_FOCUS) != 0 && iRangerFocusRounds == 0)
            {
                // Rangers see "Focus" when the perk is on, no focus rounds are running and the
                // ranged slot holds a ranged weapon.
                dmEquippable itemInMainHand = GetItemForSlot(ESlot.ES_Ranged) as dmEquippable;
                if (itemInMainHand != null && itemInMainHand is dmRangedWeapon)
                {
                    dmConditionText dct = new dmConditionText();
                    dct.SetConditionText("Focus", EvlatroColor.Orange);
                    listConditionText.Add(dct);
                }
            }

            #endregion
            base.EndOfTurnRecovery();
        }

        #region Stat Regen Tick
        /// <summary>
        /// Restarts the stamina countdown at 20 minus 20% of FOOM minus 40% of STREN, at least 5,
        /// then 2 fewer with the Hardy perk. FOOM 10 and STREN 15 give 20 - 2 - 6 = 12 turns, or 10
        /// with Hardy. The Hardy cut comes after the floor, so the countdown can reach 3.
        /// </summary>
        public virtual void ResetStaminaRegen()
        {
            //reset
            int foom = (int)(currentStats[(int)CharacterStat.FOOM] * 0.2f);
            int stren = (int)(currentStats[(int)CharacterStat.STREN] * 0.4f);
            int modifier = stren + foom;

            // regen time measured in rounds
            iTurnsUntilNaturalStamRegen = 20 - modifier;

            //enforce a minimum time
            if (iTurnsUntilNaturalStamRegen < 5)
            {
                iTurnsUntilNaturalStamRegen = 5;
            }

            if ((enabledClassFeatures & (int)ClassFeatures.PERK_HARDY) > 0)
            {
                iTurnsUntilNaturalStamRegen -= 2;
            }
        }

        /// <summary>
        /// Resets the natural mana regen timer
        /// </summary>
        public virtual void ResetManaRegen(bool bCreatureInCombat)
        {
            // In combat without focus mastery, the timer is parked at 30 turns.
            if (bCreatureInCombat && (enabledClassFeatures & (int)ClassFeatures.PERK_FOCUS_MASTERY) == 0)
            {
                iTurnsUntilNaturalManaRegen = 30;
                return;
            }
            //dedicated to the arcane, can regen in combat
            else if (bCreatureInCombat && (enabledClassFeatures & (int)ClassFeatures.PERK_FOCUS_MASTERY) != 0)
            {
                // With focus mastery, combat leaves the running timer alone so regeneration keeps
                // going.
                return;
            }

            //out of combat mana regen
            int foom = currentStats[(int)CharacterStat.FOOM] - 10;
            // Out of combat the delay is 20 minus (FOOM - 10) / 2 minus (SCI - 14) / 2, with the
            // SCI term never below 0. The result is at least 5, then 2 fewer with Hardy. FOOM 16
            // and SCI 18 give 20 - 3 - 2 = 15; FOOM 6 makes the FOOM term -2, so the delay grows
            // to 22.
            foom /= 2;

            int sci = currentStats[(int)CharacterStat.SCI] - 14;
            sci /= 2;
            if (sci < 0)
            {
                sci = 0;
            }

            iTurnsUntilNaturalManaRegen = 20 - foom - sci;
            if (iTurnsUntilNaturalManaRegen < 5)
            {
                iTurnsUntilNaturalManaRegen = 5;
            }

            if ((enabledClassFeatures & (int)ClassFeatures.PERK_HARDY) > 0)
            {
                iTurnsUntilNaturalManaRegen -= 2;
            }
        }

        /// <summary>
        /// Finds an owned mastery with that archetype name (the last one if there are several),
        /// else fetches the archetype from game data. It then hands it to the overload, which in
        /// this class does nothing and returns false.
        /// </summary>
        public virtual bool AddPointToMastery(string strMastery, bool bPointProvidedByEffect = false)
        {
            dmMastery curArch = null;
            foreach (dmMastery mast in masteries)
            {
                if (mast.ArchetypeName == strMastery)
                {
                    curArch = mast;
                }
            }
            if (curArch == null)
            {
                curArch = (dmMastery)dmUtilities.theGame.GetGameSystemDataArchetype(strMastery);
            }

            return AddPointToMastery(curArch, bPointProvidedByEffect);
        }

        public virtual bool AddPointToMastery(dmMastery mastery, bool bPointProvidedByEffect)
        {
            return false;
        }
        #endregion

        #region Battle: Chambered Stuff, Special Power Use

        /// <summary>
        /// invokes the chambered power for the creature for execution during update actions
        /// </summary>
        public virtual void UpdateChamberedConsumable(dmGame theGame)
        {
            // Does nothing while the game is targeting, waiting for confirmation or delaying
            // updates.
            if (theGame.bTargetingMode || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate)
            {
                return;
            }

            if (chamberedConsumable == null) { return; }

            bool bWentOrRemovedPower = false;
            string curPower = "";
            // Each call takes the next power name while the index is below 5 and the list is
            // non-empty, and sends it to PrepareSpecialAttack. Once the index reaches 5 the item
            // is spent: 100 AP are paid, a use is taken, the item is removed at zero uses and the
            // slot is cleared.
            if (chamberedConsumable.strPowersToUse.Length > 0 && chamberedConsumable.iPowerListIndex < 5)
            {
                // We've fulfilled the requirements of the next power in the list, go to the next power
                curPower = chamberedConsumable.strPowersToUse[chamberedConsumable.iPowerListIndex];
                ++chamberedConsumable.iPowerListIndex;
                bWentOrRemovedPower = true;
            }

            if (!bWentOrRemovedPower)
            {
                iCurrentAP -= 100;

                chamberedConsumable.iUsesRemaining--;
                if (chamberedConsumable.iUsesRemaining <= 0)
                {
                    chamberedConsumable.RemoveMeFromGame(theGame);
                }
                chamberedConsumable = null;
                return;
            }

            PrepareSpecialAttack(theGame, curPower, chamberedConsumable);
        }


        // intended to be implemented by children, but defaulted to nothing (can't monkeyscript)
        public virtual void PrepareSpecialAttack(dmGame theGame, string specialAttackArc, dmItem fromThisItem) { }

        #endregion

        #region Update/Ability/AI Driving Methods

        /// <summary>
        /// Runs every frame. Ire decay, death handling and the footstep timer always run; the rest
        /// runs only when the world advances this tick and the creature is alive.
        /// </summary>
        public override void Update(dmGame theGame)
        {
            fTimerTillOOC -= (float)theGame.frameDeltaTime;
            if (fTimerTillOOC <= 0)
            {
                if (ireValue > 0)
                {
                    GiveIre(fRageDecayPerSecondOOC * (float)theGame.frameDeltaTime * -1);
                }
            }

            // do our death staff
            if (bKilledAndNeedToHandleDeadEvent || this.health <= 0)
            {
                // Dying is checked every frame, so a pending death resolves even while the world
                // is paused; Died's own guards stop it from repeating.
                this.Died((dmActor)myKiller);
            }

            if (fFootstepDelay > 0f)
            {
                fFootstepDelay -= (float)theGame.frameDeltaTime;
            }

            // base.Update is still called on the early exits.
            if (!theGame.bUpdateWorldThisTick || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate)
            {
                base.Update(theGame);
                return;
            }

            // monsters don't update when dead.
            if (this.health <= 0)
            {
                base.Update(theGame);
                return;
            }


            // take action if it's monsters time
            if (iCurrentAP >= 100 && theGame.gamePhase == GameTurnPhase.MonsterAction)
            {
                // At most one action per frame, and only with 100 or more AP in the monster action
                // phase. A false result from TakeAction costs nothing. Banners tick when the spend
                // leaves AP at zero or below.
                if (TakeAction(theGame))
                {
                    iCurrentAP -= 100;

                    // dieing statuses.. like acid
                    if (iCurrentAP <= 0)
                    {
                        TickBanners();
                    }
                }
            }

            if (this != theGame.dungeonMans)
            {
                iFlatDistanceFromHero = Location.FlatTileDistanceFrom(theGame.dungeonMans.Location);
            }
            else
            {
                //hack
                iFlatDistanceFromHero = int.MaxValue;
            }

            // int.MaxValue marks creatures on missing, unlit or unseen tiles as out of the hero's
            // view.
            WorldTile myTile = theGame.theCurrentLevel.GetTile(Location);
            if (myTile == null || myTile.bHasHeroLOS == false || myTile.bIsLit == false)
            {
                iFlatDistanceFromHero = int.MaxValue;
            }

            base.Update(theGame);
        }

        /// <summary>
        /// Creatures are not drawn from memory when out of line of sight.
        /// </summary>
        public override bool CanDrawInOutOfLOSAsMemory()
        {
            return false;
        }

        /// <summary>
        /// Fixed-point anchor: sets only the location and leash and leaves any anchor actor in
        /// place.
        /// </summary>
        public virtual void SetAnchorLocation(LocValue newAnchor, int iLeash)
        {
            iAnchorLeashRange = iLeash;
            anchorLocation = newAnchor;
        }

        /// <summary>
        /// Anchors to an actor and copies its current position.
        /// </summary>
        public virtual void SetAnchorLocation(dmActor newAnchor, int iLeash)
        {
            iAnchorLeashRange = iLeash;
            anchorLocation = newAnchor.Location;
            anchorActor = newAnchor;
        }

        /// <summary>
        /// Sets the actor and leash; UpdateStayNearAnchor later fills the location in from the
        /// actor.
        /// </summary>
        public virtual void SetAnchorActor(dmActor newAnchor, int iLeash)
        {
            iAnchorLeashRange = iLeash;
            anchorLocation = new LocValue(-1,-1);
            anchorActor = newAnchor;
        }

        /// <summary>
        /// With an invalid location and no actor, the creature is unanchored.
        /// </summary>
        public virtual void BreakAnchor()
        {
            anchorLocation.Invalidate();
            anchorActor = null;
        }

        /// <summary>
        /// Decides this action's movement for an anchored creature. A holding creature does not
        /// move; one out of leash range or out of sight of the anchor gets a return goal; otherwise
        /// it wanders one tile at random within the leash. Results go to goalLocation or
        /// desiredLocation for TakeAction to use.
        /// </summary>
        public void UpdateStayNearAnchor(dmGame theGame)
        {

            // Holding creatures target their own tile so nothing moves them.
            if (bNeverMoveUnlessToldToBySomeoneElse)
            {
                goalLocation = Location;
                goalObject = null;
                desiredLocation = Location;
                return;
            }

            if (anchorActor != null)
            {
                anchorLocation = anchorActor.Location;
            }

            // At the anchor there is nothing to return to, so control falls through to wandering.
            if (Location == anchorLocation)
            {
                goalLocation.Invalidate();
            }
            else
            {
                wgWorldData level = theGame.theCurrentLevel;
                bool lineOfSight = level.LineOfSightBetween(Location, anchorLocation);

                // Out of sight of the anchor, the creature paths straight to it. In sight but too
                // far, it aims at the point on the leash radius on its own side of the anchor: a
                // creature at (10,0) with the anchor at (0,0) and leash 3 aims at (3,0). Returning
                // here skips wandering.
                if ((Location.FlatTileDistanceFrom(anchorLocation) > iAnchorLeashRange) || (lineOfSight == false))
                {
                    if (!lineOfSight)
                    {
                        goalLocation = anchorLocation;
                    }
                    else
                    {

                        Vector2 moveTowardsAnchor = (Vector2)(Location - anchorLocation);
                        moveTowardsAnchor.Normalize();
                        // push them toward the anchor by using the leash as a vector measurement from their position
                        goalLocation = anchorLocation + (moveTowardsAnchor * (float)iAnchorLeashRange);
                    }
                    return;

                }
            }

            // Within the leash and in sight, goals are dropped and the creature wanders.
            goalLocation.Invalidate();
            goalObject = null;

            // pick a random neighbouring tile to wander to
            LocValue mv = (LocValue)dmUtilities.GetVectorFromCompassDirection((CompassDirection)(dmUtilities.RandomInt() % (int)CompassDirection.MAX));

            // A random compass direction, taken as RandomInt modulo the direction count, becomes a
            // one-tile offset from the current tile.
            mv += Location;

            WorldTile proposedTile = theGame.theCurrentLevel.GetTile(mv);
            // An off-map proposal is dropped and the previous desiredLocation stays.
            if (proposedTile == null)
            {
                return;
            }
            // Door tiles are never chosen for a wander step.
            foreach (dmActor act in proposedTile.ContainedObjects())
            {
                if (act is dmDoor)
                {
                    // I dont want to try to walk on doors.. creates a jittery look when you're chasing the hero and moving in and out
                    // of doorways
                    return;
                }
            }

            // if he's not trying to walk away from where we're supposed to stay.. let him
            if (mv.FlatTileDistanceFrom(anchorLocation) <= iAnchorLeashRange)
            {
                // A step that would leave the leash is ignored rather than clamped.
                desiredLocation = mv;
            }
        }

        /// <summary>
        /// Drops every goal and queued step so the next action starts fresh.
        /// </summary>
        public void ClearPathingInformation()
        {
            goalLocation.Invalidate();
            goalObject = null;
            currentPath.Clear();
            desiredLocation.Invalidate();
        }

        /// <summary>
        /// Runs once per turn. For each status effect it applies recurring damage, healing, mana
        /// and stamina drain, continuing text and per-round power, recomputes invisibility and
        /// spends 100 AP of the effect's duration. It then removes expired effects and launches
        /// queued powers. The loop runs over a copy because damage, healing and removal can change
        /// statusEffects while it runs.
        /// </summary>
        public virtual void TickDownStatusEffects()
        {
            dmGame game = dmUtilities.theGame;
            List<dmStatusEffect> doomed = new List<dmStatusEffect>();

            // Invisibility is cleared here and set again only if a remaining effect grants it.
            bInvisible = false;

            listConditionText.Clear();

            List<string> queueSpecialPowers = new List<string>();

            List<dmStatusEffect> copyForStatusLoop = new List<dmStatusEffect>();
            dmUtilities.AddAllItemsFrom<dmStatusEffect>(copyForStatusLoop, statusEffects);

            foreach (dmStatusEffect se in copyForStatusLoop)
            {
                // An effect tied to a banner ends when the banner is gone, flagged for removal or
                // out of range.
                if (se.bNeedsBanner)
                {
                    if (se.myBanner == null || se.myBanner.bRemove)
                    {
                        se.myBanner= null;
                        doomed.Add(se);
                        continue;
                    }
                    else
                    {
                        if (!se.myBanner.CreatureInRange(this))
                        {
                            se.myBanner = null;
                            doomed.Add(se);
                            continue;
                        }
                    }
                }
                dmActor inflictor = se.inflictor;

                // recurring pain.  poison, bleed, acid .. 
                foreach (dmDamageModifier dmg in se.RecurringDamage)
                {
                    // Each recurring-damage clause goes through CalculateCombatDamage with no
                    // defeat armor, then loses 10% per point of GetScienceEffectDecrease. SCI 14
                    // gives 1 point, so 20 damage becomes 18; SCI below 10 makes the decrease
                    // negative and raises the damage.
                    int iAbsorb = 0;
                    int iReduce = 0;
                    DamageData dmcopy = dmg.GetModifiedDamage(0);
                    // Clauses whose base roll is zero or less are skipped entirely, without a log
                    // line.
                    if (dmcopy.iAmountOfDamage <= 0)
                    {
                        continue;
                    }

                    int iPoisonDmg = CalculateCombatDamage(dmcopy, inflictor, 0, ref iAbsorb, ref iReduce);

                    // term damage is decreased by % science bonus
                    float fScienceDecrease = 0.1f * GetScienceEffectDecrease();
                    iPoisonDmg -= (int)(iPoisonDmg * fScienceDecrease);
                    dmcopy.iAmountOfDamage = iPoisonDmg;
                    string strBeg = "";
                    if (dmcopy.iAmountOfDamage <= 0)
                    {
                        strBeg = "^3" + this.Name + "" + se.Name;
                    }
                    else
                    {
                        if (dmcopy.nonElemental)
                        {
                            strBeg = "^3" + this.Name + "^7ɣ ȅ Ż ΅ " + iPoisonDmg + "" + se.Name;
                        }
                        else
                        {
                            strBeg = "^3" + this.Name + "^7ɣ ȅ Ż ΅ " + dmUtilities.CreateDamageString(dmcopy) + "" + se.Name;

                        }
                    }
                    if (iAbsorb > 0)
                    {
                        strBeg += "" + iAbsorb + ")^7";
                    }
                    strBeg += ".";

                    game.AddStringToLog(strBeg, this);

                    // Damage lands only while no death is pending, and a death caused here is
                    // credited to the effect's inflictor.
                    if (!bKilledAndNeedToHandleDeadEvent && !bDead)
                    {
                        this.TakeDamage(dmcopy, inflictor);
                        if (bKilledAndNeedToHandleDeadEvent)
                        {
                            myKiller = inflictor;
                        }
                    }
                    game.CreateFloatingText(iPoisonDmg.ToString(), false, EvlatroColor.Yellow, Location, 1.2f, 64);
                }
                // Non-monsters scale healing by half of GetScienceEffectIncrease. SCI 18 gives 2.0
                // * 0.5 = 1, so 4 healing becomes 8.
                int iHealing = se.GetHealingPerTurn();
                // not appropriate for monsters
                if (!(this is dmMonster))
                {
                    iHealing += (int)(GetScienceEffectIncrease() * 0.5f * iHealing);
                }
                if (iHealing > 0)
                {
                    dmUtilities.HealCreature(this, iHealing, this, false);
                }
                
                // A drain value containing a "." is a fraction of maxMana; anything else is a flat
                // amount. "0.1" with maxMana 50 drains 5, and "3" drains 3.
                if (se.strManaDrainPerTurn != null && se.strManaDrainPerTurn != "")
                {
                    // lose nomral amt
                    int iMDrain = 0;
                    if (se.strManaDrainPerTurn.Contains("."))
                    {
                        float fPercDrain = dmUtilities.GetFloatValue(se.strManaDrainPerTurn);
                        iMDrain = (int)(maxMana * fPercDrain);
                    }
                    else
                    {
                        iMDrain = dmUtilities.GetIntValue(se.strManaDrainPerTurn);
                    }
                    
                    if (iMDrain > 0)
                    {
                        GiveMana(iMDrain * -1);
                        game.AddStringToLog("^3" + Name + "^7چ ٵ ľ " + iMDrain + " mana!");
                        dmEmitter burnningLove = game.SpawnEmitterFromArchetype("burn_mana_emitter");
                        burnningLove.Location = this.Location;
                    }
                }

                // Stamina drain follows the same fraction-or-flat rule against maxStamina.
                if (se.strStaminaDrainPerTurn != null && se.strStaminaDrainPerTurn != "")
                {
                    // lose nomral amt
                    int iSDrain = 0;
                    if (se.strStaminaDrainPerTurn.Contains("."))
                    {
                        float fPercDrain = dmUtilities.GetFloatValue(se.strStaminaDrainPerTurn);
                        iSDrain = (int)(maxStamina * fPercDrain);
                    }
                    else
                    {
                        iSDrain = dmUtilities.GetIntValue(se.strStaminaDrainPerTurn);
                    }

                    
                    if (iSDrain > 0)
                    {
                        GiveStamina(iSDrain * -1);
                        game.AddStringToLog("^3" + Name + "^7ͅ ə ľ " + iSDrain + " ߭ Ș ੯ ");
                        dmEmitter burnningLove = game.SpawnEmitterFromArchetype("burn_stamina_emitter");
                        burnningLove.Location = this.Location;
                    }
                }

                if (se.strEffectContinuingText.Length > 0)
                {
                    game.AddStringToLog("^3" + Name + se.strEffectContinuingText);
                }

                // Per-round powers are only queued here; they launch after the loop, once expired
                // effects have been removed.
                if (se.strSpecialPowerPerRound != null)
                {
                    queueSpecialPowers.Add(se.strSpecialPowerPerRound);
                }

                if (se.bInvisible == true)
                {
                    bInvisible = true;
                }

                // A shield effect with no absorb left is removed even if its duration remains.
                if (se.bIsShieldEffect == true && se.iAbsorbShieldRemaining <= 0)
                {
                    doomed.Add(se);
                }

                // Each pass spends 100 AP of duration; a false result means the effect has run
                // out.
                bool bSpent = se.ActionPointsSpent(100, this);
                if (bSpent == false)
                {
                    doomed.Add(se);
                }
                else
                {
                    se.CheckForAppliedEmitter();
                    ApplyConditionTextForEffectRightNow(se);
                }
            }

            foreach (dmStatusEffect kilL in doomed)
            {
                RemoveStatusEffect(kilL);
            }

            // Queued powers launch with this creature's own tile as both start and end, and are
            // paid for only when the launch succeeds.
            foreach (string colKell in queueSpecialPowers)
            {
                dmSpecialPower powa = (dmSpecialPower)game.GetGenerationDataArchetype(colKell);
                if (powa != null)
                {
                    bool bSuccessful = powa.LaunchSpecialPower(this, Location, Location, game);
                    if (bSuccessful)
                    {
                        powa.PayForPower(this);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one condition label for an effect. The label is red when the effect type ranks
        /// after CanBuff or the effect deals recurring damage, and cyan otherwise. Its text is the
        /// status code when set, else the archetype name. Timed effects show remaining rounds as
        /// iDurationRemaining / 100, so 250 shows 2.
        /// </summary>
        public void ApplyConditionTextForEffectRightNow(dmStatusEffect effect)
        {
            dmConditionText dct = new dmConditionText();
            Color condTextColor = EvlatroColor.Cyan;
            if (effect.effectType > dmStatusEffect.WhatTypeOfEffect.CanBuff || effect.RecurringDamage.Count > 0)
            {
                condTextColor = Color.Red;
            }

            // status code takes precedence over the archetype name
            string strConditionText = effect.strStatusCode;
            if (strConditionText == null || strConditionText == "")
            {
                strConditionText = effect.ArchetypeName;
            }

            if (effect.bEndlessDuration)
            {
                dct.SetConditionText(strConditionText, condTextColor);
            }
            else
            {
                dct.SetConditionText(strConditionText, effect.iDurationRemaining / 100, condTextColor);
            }
            listConditionText.Add(dct);
        }

        /// <summary>
        /// called after loading a save
        /// </summary>
        public void RestoreEffectEmitters()
        {
            // Each restored effect re-attaches its emitter through CheckForAppliedEmitter.
            foreach (dmStatusEffect effect in statusEffects)
            {
                effect.CheckForAppliedEmitter();
            }
        }
        #endregion

        #region AI Stuff

        /// <summary>
        /// Creature makes whatever attack/decision they want to decide upon.
        /// </summary>
        /// <param name="theGame"></param>
        /// <returns>true if the creature took action and should be given his AP back</returns>
        public virtual bool TakeAction(dmGame theGame)
        {
            // Fleeing clears the object goal and spends one flee tick per action; at zero or below
            // the condition ends.
            if (bIsFleeing)
            {
                goalObject = null;
                iTicksToRemainFleeing--;
                if (iTicksToRemainFleeing <= 0)
                {
                    RemoveFleeCondition();
                }
            }

            // Dazed creatures lose all AP, so the zero check below returns false and Update
            // charges nothing more.
            if (bIsDazed)
            {
                iCurrentAP = 0;
                iTicksToRemainDazed--;
                if (iTicksToRemainDazed <= 0)
                {
                    RemoveDazeCondition();
                }
            }

            // Only exactly zero AP stops here; Update already requires 100 or more before calling.
            if (iCurrentAP == 0)
            {
                return false;
            }

            // While channeling, the chambered power fires once enough rounds are spent. A false
            // result still ends the action when powerImCasting is still set. When
            // TryUseChamberedSpecialPower has cleared it (target lost or launch failed), the
            // creature goes on to move this action. Before the casting time is reached, the action
            // is spent logging the channel and adding a round.
            if (powerImCasting != null)
            {
                bool bFinishedCasting = true;
                if (powerImCasting.iRoundsSpentCasting >= powerImCasting.iCastingTime)
                {
                    int iApCost = 0;
                    bFinishedCasting = this.TryUseChamberedSpecialPower(theGame, chamberedEndLoc, chamberedTargetActor, out iApCost);
                    if (bFinishedCasting == false)
                    {
                        //it broke chaneling
                        if (powerImCasting != null)
                        {
                            bFinishedCasting = true;
                        }
                    }
                }
                else
                {
                    if (powerImCasting.strChannelingString != null && powerImCasting.strChannelingString != "")
                    {
                        string strLogWork = powerImCasting.strChannelingString;
                        strLogWork = strLogWork.Replace("[attacker]", "^3" + Name + "^7");
                        strLogWork = strLogWork.Replace("[power]", "^3" + powerImCasting.strPowerName + "^7");
                        theGame.AddStringToLog(strLogWork, this);
                    }
                    else
                    {
                        theGame.AddStringToLog("^3" + Name + "^7׀ ̈ ԥ γ ^3" + powerImCasting.strPowerName + "^7.");
                    }
                    powerImCasting.iRoundsSpentCasting++;
                }
                if (bFinishedCasting == true)
                {
                    return true;
                }
            }

            // We need to move somewhere
            // See if our needed tile changes .. if so, reset path
            if (goalLocation.IsValid())
            {
                // A valid goal location is plotted first; an object goal is used only without one.
                PlotPathTowardGoalLocation(theGame);
            }
            else if (goalObject != null)
            {
                PlotPathTowardGoalObject(theGame);
            }

            // The step is attempted even when no plot ran this action, using whatever
            // desiredLocation holds.
            StepTowardDesiredLocation(theGame);
           
            return true;
        }

        /// <summary>
        /// Returns the last item with that inventory ID, or null. More than one match breaks into
        /// an attached debugger. WriteToSaveGame renumbers inventory IDs as list positions, which
        /// is what saved slot references point to.
        /// </summary>
        public dmItem FindItemByInventoryID(int inventoryID)
        {
            int iHits = 0;
            dmItem focus = null;
            foreach (dmItem itm in inventoryList)
            {
                if (itm.iInventoryID == inventoryID)
                {
                    iHits += 1;
                    focus = itm;
                }
            }
            if (iHits > 1)
            {
                System.Diagnostics.Debugger.Break();
            }

            return focus ;
        }


        public virtual bool CanBlock()
        {
            return true;
        }

        public virtual bool CanParry()
        {
            return true;
        }

        /// <summary>
        /// Copies template values from an archetype creature. The tags and both power-name lists
        /// are assigned by reference, so the instance shares them with its archetype, while
        /// exclusiveTerrain is appended item by item. Regen timers start at 0, so the first end of
        /// turn regenerates at once.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmCreature temp = (dmCreature)_arc;
            iLevel = temp.iLevel;
            baseAPGainPerTurn = temp.baseAPGainPerTurn;
            rangedAttackSpriteName = temp.rangedAttackSpriteName;
            rangedAttackParticleName = temp.rangedAttackParticleName;
            fTooCloseDistance = temp.fTooCloseDistance;
            iFleeValue = temp.iFleeValue;
            iRageValue = temp.iRageValue;
            strNameGeneration = temp.strNameGeneration;
            strBanterTag = temp.strBanterTag;
            strWelcomeText = temp.strWelcomeText;
            gender = temp.gender;
            strMyAllegiance = temp.strMyAllegiance;
            iGeneratedThreat = temp.iGeneratedThreat;
            strBasicAttackParticle = temp.strBasicAttackParticle;
            strAttackSfx = temp.strAttackSfx;
            strDieSfx = temp.strDieSfx;
            baseDefeatArmor = temp.baseDefeatArmor;
            baseDefeatParry = temp.baseDefeatParry;
            baseDefeatBlock = temp.baseDefeatBlock;
            strGibType = temp.strGibType;

            tags = temp.tags;

            strPowersToLoad = temp.strPowersToLoad;
            strChampionOnlyPowers = temp.strChampionOnlyPowers;
            base.InitFromArchetype(_arc);

            iTurnsUntilNaturalHPRegen = 0;
            iTurnsUntilNaturalStamRegen = 0;
            iTurnsUntilNaturalManaRegen = 0;


            // A non-empty allegiance name is resolved here.
            if (strMyAllegiance != null && strMyAllegiance != "")
            {
                SetNewAllegiance(strMyAllegiance);
            }

            // Killing a creature of archetype "boss_wizard" sets the game-won flag in Died.
            if (ArchetypeName == "boss_wizard")
            {
                bGameWonIfKilled = true;
            }

            monsterKnowledgeType = temp.monsterKnowledgeType;
            dmUtilities.AddAllItemsFrom<TerrainType>(exclusiveTerrain, temp.exclusiveTerrain);

            //uninitialized knowledge type defaults to scrobolds
            if (monsterKnowledgeType == MonsterKnowledgeEnum.MAX)
            {
                monsterKnowledgeType = MonsterKnowledgeEnum.scrobolds;
            }
        }

        /// <summary>
        /// Writes this class's state as a flat run of elements that ReadFromSaveGame reads back by
        /// position, not by name. Any element added, removed or reordered here must change there in
        /// the same place. The base class writes after this element closes, matching the read
        /// order.
        /// </summary>
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmCreature");

            
            goalLocation.WriteToXMLFile(ref writer, "goalLocation");
            writer.WriteElementString("level", iLevel.ToString());
            writer.WriteElementString("health", health.ToString());
            writer.WriteElementString("stamina", stamina.ToString());
            writer.WriteElementString("mana", mana.ToString());
            // Stored through GetDeadpulses and restored with SetDeadpulses, which clamps to the
            // maximum in force at load time.
            writer.WriteElementString("deadpulses", GetDeadpulses().ToString());

            writer.WriteElementString("currentap", iCurrentAP.ToString());

            writer.WriteElementString("ticksfleeing", iTicksToRemainFleeing.ToString());
            writer.WriteElementString("ticksraging", iTicksToRemainRaging.ToString());

            writer.WriteElementString("bChampion", iChampionTier.ToString());
            writer.WriteElementString("turnsToHealthRegen", iTurnsUntilNaturalHPRegen.ToString());
            writer.WriteElementString("turnsToStamRegen", iTurnsUntilNaturalStamRegen.ToString());
            writer.WriteElementString("turnsToManaRegen", iTurnsUntilNaturalManaRegen.ToString());

            writer.WriteElementString("bonustonextattack", iBonusDamageToNextAttack.ToString());

            // The hero is stored as a flag rather than by ID. On load the flag replaces the ID
            // with -1, which PostLoadCleanup maps back to the hero.
            writer.WriteElementString("anchoredtohero", anchorActor is dmHero ? "true" : "false");
            writer.WriteElementString("anchorID", anchorActor == null ? "0" : anchorActor.m_id.ToString());
            writer.WriteElementString("anchorLeash", iAnchorLeashRange.ToString());
            writer.WriteElementString("anchorAggro", this.bOnlyAggroInAnchorRange ? "1 " : "0" );
            anchorLocation.WriteToXMLFile(ref writer);

            writer.WriteElementString("characterClass.archname", strCharacterClassArch);
            writer.WriteElementString("characterClass.friendlyname", strFriendlyClassName);
            writer.WriteElementString("strMyAllegiance", strMyAllegiance);

            // Lists are written count first so the reader knows how many entries follow.
            writer.WriteElementString("numBaseStats", baseStats.Length.ToString());
            foreach (int i in baseStats)
            {
                writer.WriteElementString("baseStat", i.ToString());
            }

            writer.WriteElementString("numMasteries", masteries.Count.ToString());
            foreach (dmMastery m in masteries)
            {
                writer.WriteElementString("MasteryArchName", m.ArchetypeName);
                m.WriteToSaveGame(writer);
            }
            
            writer.WriteElementString("numPerks", perks.Count.ToString());
            foreach (dmPerk p in perks)
            {
                writer.WriteElementString("PerkArchName", p.ArchetypeName) ;
                p.WriteToSaveGame(writer);
            }
            
            // Inventory IDs are renumbered as list positions before writing, so the equipped-slot
            // entries below can point to items by position.
            int currentIndex = 0;
            foreach (dmItem item in inventoryList)
            {
                item.iInventoryID = currentIndex;
                ++currentIndex;
            }
            if (inventoryList == null)
            {
                writer.WriteElementString("numItems", "0");
            }
            else
            {
                writer.WriteElementString("numItems", inventoryList.Count.ToString());
                foreach (dmItem item in inventoryList)
                {
                    writer.WriteElementString("itemArchetype", item.ArchetypeName);
                    item.WriteToSaveGame(writer);
                }
            }

            
            // equipped slots
            for (ESlot x = 0; x < ESlot.NUM_ESLOTS; ++x)
            {
                // Each slot is written under its enum name, holding the item's inventory ID or -1.
                // A two-slot item appears in each slot it fills with the same ID.
                if (equippedItems[(int)x] != null)
                {
                    dmItem item = equippedItems[(int)x];
                    if (!inventoryList.Contains(item))
                    {
                        item.iInventoryID = currentIndex;
                    }
                }
                writer.WriteElementString(x.ToString(), equippedItems[(int)x] == null ? "-1" : equippedItems[(int)x].iInventoryID.ToString());
            }

            // Each effect is written as its archetype name followed by its own data.
            writer.WriteElementString("numStatusEffects", statusEffects.Count.ToString());
            foreach (dmStatusEffect se in statusEffects)
            {
                writer.WriteElementString("statuseffect", se.ArchetypeName);
                se.WriteToSaveGame(writer);
            }

            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }


        /// <summary>
        /// Reads only when positioned on the dmCreature element, consuming its children in the
        /// exact order WriteToSaveGame wrote them. The base class reads afterwards in either case.
        /// </summary>
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmCreature")
            {
                // read the next element   
                reader.Read();

                goalLocation.ReadFromXMLFile(reader);
                this.iLevel = reader.ReadElementContentAsInt();
                this.health = reader.ReadElementContentAsInt();
                this.stamina = reader.ReadElementContentAsInt();
                this.mana = reader.ReadElementContentAsInt();

                SetDeadpulses(reader.ReadElementContentAsInt());

                this.iCurrentAP = reader.ReadElementContentAsInt();
                this.iTicksToRemainFleeing = reader.ReadElementContentAsInt();
                this.iTicksToRemainRaging = reader.ReadElementContentAsInt();
                this.iChampionTier = reader.ReadElementContentAsInt();
                this.iTurnsUntilNaturalHPRegen = reader.ReadElementContentAsInt();
                this.iTurnsUntilNaturalStamRegen = reader.ReadElementContentAsInt();
                this.iTurnsUntilNaturalManaRegen = reader.ReadElementContentAsInt();
                this.iBonusDamageToNextAttack = reader.ReadElementContentAsInt();

                // The hero flag overrides the stored ID with -1.
                bool anchorBool = dmUtilities.ParseBoolean(reader.ReadElementContentAsString().ToLowerInvariant());
                iAnchorActorLoadID = reader.ReadElementContentAsInt();
                if (anchorBool)
                {
                    iAnchorActorLoadID = -1;
                }
                iAnchorLeashRange = reader.ReadElementContentAsInt();
                bOnlyAggroInAnchorRange = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                anchorLocation.ReadFromXMLFile(reader);
                

                strCharacterClassArch = reader.ReadElementContentAsString();
                strFriendlyClassName = reader.ReadElementContentAsString();
                strMyAllegiance = reader.ReadElementContentAsString();

                // The stored count is used as given and written into the fixed-size array, so it
                // must not exceed CharacterStat.MAX.
                int numBaseStats = reader.ReadElementContentAsInt();
                for (int i = 0; i < numBaseStats; ++i)
                {
                    baseStats[i] = reader.ReadElementContentAsInt();
                }
                

                // Masteries come from game data archetypes and take their level from the points
                // the player spent.
                int numMasteries = reader.ReadElementContentAsInt();
                for (int i = 0; i < numMasteries; ++i)
                {
                    string masteryArchName = reader.ReadElementContentAsString();
                    dmMastery m = (dmMastery) theGame.GetGameSystemDataArchetype(masteryArchName);
                    if (m != null)
                    {
                        m.ReadFromSaveGame(reader, theGame);
                        m.iMasteryLevel = m.iPointsSpentByPlayer;
                        m.SetMasteryInfo(theGame);
                        masteries.Add(m);
                    }
                }

                // Perks go through AssignPerk. Stats are recalculated after perks and before items
                // so perk bonuses are in place.
                int numPerks = reader.ReadElementContentAsInt();
                for (int i = 0; i < numPerks; ++i)
                {
                    string perkArchName = reader.ReadElementContentAsString();
                    dmPerk p = (dmPerk)theGame.GetGameSystemDataArchetype(perkArchName);
                    if (p != null)
                    {
                        p.ReadFromSaveGame(reader, theGame);
                        AssignPerk(p);
                    }
                }
                RecalculateBecauseOfPerkChange();
                RecalculateStats();

                int numItems = reader.ReadElementContentAsInt();
                if (inventoryList == null)
                {
                    inventoryList = new List<dmItem>();
                }
                for (int i = 0; i < numItems; ++i)
                {

                    // The name "scroll_bolster_weapon" is mapped to "scroll_bolster_weapon_01"
                    // before spawning.
                    string strArch = reader.ReadElementContentAsString();
                    if (strArch == "scroll_bolster_weapon") {
                        strArch = "scroll_bolster_weapon_01";
                    }
                    dmItem item = theGame.SpawnItemFromArchetype(strArch);
                    item.ReadFromSaveGame(reader, theGame);
                    // An item whose m_id is already in the inventory is not added twice.
                    AddItemToInventoryList(item);
                }

                

                // Slot references are kept as IDs; PostLoadCleanup equips the items once
                // everything is loaded.
                for (ESlot x = 0; x < ESlot.NUM_ESLOTS; ++x)
                {
                    idEquippedItems[(int)x] = reader.ReadElementContentAsInt();
                }
                

                int numStatEffects = reader.ReadElementContentAsInt();
                for (int i = 0; i < numStatEffects; ++i)
                {
                    string strStatusEffectArch = reader.ReadElementString();
                    dmStatusEffect dse = theGame.SpawnStatusEffectFromArchetype(strStatusEffectArch);
                    dse.ReadFromSaveGame(reader, theGame);
                    statusEffects.Add(dse);
                    // Sorting after every add keeps the list in sorter order. Effects are not
                    // notified here; PostLoadCleanup calls NotifyAdded on each.
                    statusEffects.Sort(myStatusEffectSorter);
                }
                
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Adds the given rounds to every special power's cooldown; zero or negative values do
        /// nothing.
        /// </summary>
        public virtual void PushbackCooldowns(int iPushbackRound)
        {
            if (iPushbackRound <= 0)
            {
                return;
            }
            foreach (dmSpecialPower sp in specialPowers)
            {
                sp.iCooldownRounds += iPushbackRound;
            }
            dmUtilities.theGame.AddStringToLog("^3"+Name+"" + iPushbackRound + " ͭ Б ੯ ^7");
        }

        /// <summary>
        /// A creature with no allegiance gets "allegiance_dungeonmans", resolved straight from game
        /// data, and its special powers are then built.
        /// </summary>
        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();
            dmGame game = dmUtilities.theGame;

            if (strMyAllegiance == null || strMyAllegiance == "")
            {
                strMyAllegiance = "allegiance_dungeonmans";
            }
            myAllegiance = (dmAllegiance)game.GetGameSystemDataArchetype(strMyAllegiance);

            //special power bullshit
            LoadUpSpecialPowers(game);
        }

        /// <summary>
        /// Completes a load. It equips items from the saved slot IDs, notifies each restored effect
        /// and rebuilds its emitter, rebuilds the power list, resolves the anchor, cleans up items
        /// and recomputes equipped flags. It must run after ReadFromSaveGame and after other actors
        /// exist, since the anchor may be looked up by ID.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            for (ESlot x = 0; x < ESlot.NUM_ESLOTS; ++x)
            {
                // A saved ID that names a non-equippable item is logged and left unequipped.
                dmItem equippedItem = FindItemByInventoryID(idEquippedItems[(int)x]);
                if (equippedItem is dmEquippable)
                {
                    EquipItemInSlot((dmItem)((dmEquippable)equippedItem), x);
                }
                else if(equippedItem != null)
                {
                    theGame.AddStringToLog("^1" + equippedItem.Name + "" + x + ", whoops.");
                }
            }

            foreach (dmStatusEffect se in statusEffects)
            {
                se.NotifyAdded(this);
                se.CheckForAppliedEmitter();
            }

            specialPowers.Clear();

            LoadUpSpecialPowers(theGame);

            //load up anchor
            if (iAnchorActorLoadID == -1)
            {
                // -1 means the hero, any other non-zero value an actor ID, and 0 leaves no anchor
                // actor.
                anchorActor = theGame.dungeonMans;
            }
            else if(iAnchorActorLoadID != 0)
            {
                anchorActor = dmUtilities.GetGameActorByID(iAnchorActorLoadID);
            }

            #region Item PostLoad

            foreach (dmItem item in inventoryList)
            {
                item.PostLoadCleanup(theGame);
            }
            #endregion
	        
            base.PostLoadCleanup(theGame);
            RecalculateCurrentEquippedFlag();
            bNeedPostLoadCleanup = false;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            return base.EncroachedBy(encroacher, theGame);
        }

        public override void SeenBy(dmCreature viewer, dmGame theGame)
        {

            base.SeenBy(viewer, theGame);
        }

        /// <summary>
        /// Reads definition key/value pairs with keys lower-cased. List keys are matched by prefix
        /// (tag, power, championpower, onlymove), so keys such as "tag1" and "tag2" both add
        /// entries. Every other key is matched exactly in the switch. Unknown keys are ignored
        /// here, and the base class reads the definition afterwards.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();

                // prefix checks for list keys
                if (key.Length >= 3 && (key.Substring(0, 3) == "tag"))
                {
                    string tagString = val.ToLowerInvariant();
                    tags.Add(tagString);

                    def.Advance();
                    continue;
                }
                else if (key.Length >= 5 && (key.Substring(0, 5) == "power"))
                {
                    string power = val.ToLowerInvariant();
                    strPowersToLoad.Add(power);

                    def.Advance();
                    continue;
                }
                else if (key.Length >= 13 && (key.Substring(0, 13) == "championpower"))
                {
                    string power = val.ToLowerInvariant();
                    strChampionOnlyPowers.Add(power);

                    def.Advance();
                    continue;
                }
                else if (key.Length >= 8 && (key.Substring(0, 8) == "onlymove"))
                {
                    string power = val.ToUpperInvariant();
                    // Values are upper-cased and parsed as TerrainType names; Enum.Parse throws on
                    // an unknown name.
                    exclusiveTerrain.Add((TerrainType)Enum.Parse(typeof(TerrainType), power));

                    def.Advance();
                    continue;
                }

                switch (key)
                {

                    case "attack_sfx":
                        strAttackSfx = val.ToLowerInvariant();
                        break;
                    case "die_sfx":
                        strDieSfx = val.ToLowerInvariant();
                        break;
                    case "gibtype":
                        strGibType = val.ToLowerInvariant();
                        break;

                    case "base_defeatarmor":
                        baseDefeatArmor = dmUtilities.GetIntValue(val);
                        break;
                    case "base_defeatparry":
                        baseDefeatParry = dmUtilities.GetIntValue(val);
                        break;
                    case "base_defeatblock":
                        baseDefeatBlock = dmUtilities.GetIntValue(val);
                        break;

                    case "level":
                        iLevel = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;

                    case "baseapgain":
                        baseAPGainPerTurn = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;

                    case "rangedattacksprite":
                        rangedAttackSpriteName = val;
                        break;
                    case "rangedattackparticle":
                        rangedAttackParticleName = val;
                        break;

                    case "tooclosedistance":
                        // The distance is read as a whole number.
                        fTooCloseDistance = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;

                    case "fleevalue":
                        iFleeValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;

                    case "ragevalue":
                        iRageValue = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;

                    case "allegiance":
                        strMyAllegiance = val.ToLowerInvariant();
                        break;

                    case "threat":
                        iGeneratedThreat = dmUtilities.GetIntValue(val.ToLowerInvariant());
                        break;

                    case "nametable":
                        strNameGeneration = val.ToLowerInvariant();
                        break;

                    case "banter":
                        strBanterTag = val.ToLowerInvariant();
                        break;

                    case "basicattackparticle":
                        strBasicAttackParticle = val.ToLowerInvariant();
                        break;

                    case "editor":
                        strEditorDataString = val.ToLowerInvariant();
                        break;

                    case "knowledge":
                        // The value is lower-cased before a case-sensitive Enum.Parse, so only
                        // lower-case member names can parse.
                        monsterKnowledgeType = (MonsterKnowledgeEnum)Enum.Parse(typeof(MonsterKnowledgeEnum), val.ToLowerInvariant());
                        break;

                    case "gender":
                        string x = val.ToLowerInvariant();
                        // Unrecognized values leave gender unchanged.
                        if (x == "male" || x == "mans")
                        {
                            gender = CreatureGender.male;
                        }
                        else if (x == "female" || x == "ladymans" || x == "lady")
                        {
                            gender = CreatureGender.female;
                        }
                        else if (x == "creature" || x == "monster")
                        {
                            gender = CreatureGender.creature;
                        }
                        else if (x == "none")
                        {
                            gender = CreatureGender.other;
                        }
                        break;

                    default:
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// Picks the passable neighbor farthest from the threat by squared distance. Only a
        /// strictly farther tile replaces the current pick, so ties keep the earlier direction.
        /// With no passable neighbor the current location comes back.
        /// </summary>
        public virtual LocValue BestNextEscapeStep(LocValue locToHideFrom, dmGame theGame)
        {
            LocValue result = new LocValue();
            result = Location;

            float farthestFrom = 0f;

            for (int i = 0; i < (int)CompassDirection.MAX; ++i)
            {
                Microsoft.Xna.Framework.Vector2 opt = (Microsoft.Xna.Framework.Vector2)Location;
                Microsoft.Xna.Framework.Vector2 dir = dmUtilities.GetVectorFromCompassDirection((CompassDirection)i);
                opt += dir;

                float distFromScaryPlace = ((Microsoft.Xna.Framework.Vector2)locToHideFrom - opt).LengthSquared();

                float fExtraCost = 0f;
                if (CanPathThroughTile(theGame.theCurrentLevel.GetTile((LocValue)opt), ref fExtraCost))
                {
                    if (distFromScaryPlace > farthestFrom)
                    {
                        result = (LocValue)opt;
                        farthestFrom = distFromScaryPlace;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called when a move fails. It drops the path and the queued step but keeps the goal, so
        /// the next action replans.
        /// </summary>
        public virtual void YourPathIsBad()
        {
            currentPath.Clear();
            desiredLocation.Invalidate();
        }

        /// <summary>
        /// Advances along the current path or replans toward goalLocation. An off-map goal falls
        /// back to the last desired tile, or to the current tile when that is also off-map. A
        /// queued path is abandoned and replanned locally when the last desired tile is missing or
        /// impassable or the next step is not adjacent. With no path left and the goal not reached,
        /// a local search runs first and the full-map search only if it fails.
        /// </summary>
        public virtual void PlotPathTowardGoalLocation(dmGame theGame)
        {
            bCantFindPath = false;
            wgWorldData level = theGame.theCurrentLevel;
            dmCreature proxy = this; 

            WorldTile lastStep = level.GetTile(Location);
            WorldTile goalTile = level.GetTile(goalLocation);
            WorldTile lastDesired = level.GetTile(desiredLocation);
            if (goalTile == null)
            {
                if (lastDesired == null)
                {
                    goalTile = lastStep;
                }
                else
                {
                    goalTile = lastDesired;
                }
            }
            #region if we're on a path, see if we should move on to the next step
            if (currentPath.Count > 0)
            {
                LocValue inQ = currentPath.Pop();
                desiredLocation = inQ;

                float fExtraCost = 0f;
                // A FlatTileDistanceFrom above 1 means the popped step is not a neighbor, so the
                // path no longer starts here.
                if (lastDesired == null || !CanPathThroughTile(lastDesired, ref fExtraCost) || desiredLocation.FlatTileDistanceFrom(Location) > 1)
                {
                    //Q'ing up a new target, make sure we're still not invalid
                    currentPath.Clear();
                    desiredLocation.Invalidate();

                    bCantFindPath = !level.FindBestPath_Local(lastStep, goalTile, ref proxy, false, proxy.Location);
                }
            }

            #endregion

            #region If the normal spot is impassable, find a new target path
            if (currentPath.Count == 0)
            {
                if (Location != goalLocation)
                {
                    /// attempt one is a local search.. they should find a path that is within maxSearchLength distance (should be about 100)
                    bCantFindPath = !level.FindBestPath_Local(lastStep, goalTile, ref proxy, false, proxy.Location);

                    if (bCantFindPath)
                    {
                        // this is the full distance path generation
                        bCantFindPath = !level.FindBestPath(lastStep, goalTile, ref proxy);
                    }
                }
            }
            #endregion

            // Skips invalid entries and entries equal to the current tile, so the step target is a
            // real move when the path allows one.
            while (!desiredLocation.IsValid() && currentPath.Count > 0)
            {
                desiredLocation = currentPath.Pop();
            }

            while (desiredLocation == Location && currentPath.Count > 0)
            {
                desiredLocation = currentPath.Pop();
            }
        }

        /// <summary>
        /// Replans toward goalObject when there is no path and goalLocation is not reached, or when
        /// the object is no longer at goalLocation. It expects goalObject to be non-null, as
        /// TakeAction checks. At the goal or on the object's tile the creature holds position.
        /// </summary>
        public virtual void PlotPathTowardGoalObject(dmGame theGame)
        {
            bCantFindPath = false;
            wgWorldData level = theGame.theCurrentLevel;
            dmCreature proxy = this;

            if (Location == goalLocation || Location == goalObject.Location)
            {
                desiredLocation = Location;
                return;
            }

            if ((currentPath.Count == 0 && Location != goalLocation) || goalObject.Location != goalLocation)
            {
                bCantFindPath = !level.FindBestPath_Local(level.GetTile(Location), level.GetTile(goalObject.Location), ref proxy, false, proxy.Location);

                if (bCantFindPath)
                {
                    bCantFindPath = !level.FindBestPath(level.GetTile(Location), level.GetTile(goalObject.Location), ref proxy);
                }
            }

            // One step is taken from the path per call.
            if (currentPath.Count > 0)
            {
                LocValue inQ = currentPath.Pop();
                desiredLocation = inQ;
            }
        }

        /// <summary>
        /// Assumes that whomever called this has checked for encroachment.
        /// </summary>
        /// <param name="theGame"></param>
        public virtual void StepTowardDesiredLocation(dmGame theGame)
        {
            // Facing follows horizontal movement only; equal X keeps the current facing.
            if (desiredLocation.X > Location.X)
            {
                bFacingRight = true;
            }
            else if (desiredLocation.X < Location.X)
            {
                bFacingRight = false;
            }

            dmActor proxy = this;
            // A refused move clears the path so the next action replans.
            if (!theGame.MoveActorToTile(proxy, desiredLocation.X, desiredLocation.Y))
            {
                YourPathIsBad();
            }
        }

        /// <summary>
        /// Base creatures cannot unlock or open doors, so CanPathThroughTile treats every door tile
        /// as blocked for them.
        /// </summary>
        public virtual bool CanUnlockDoor(dmDoor door, dmGame theGame)
        {
            return false;
        }

        public virtual bool CanOpenDoor(dmDoor door)
        {
            return false;
        }

        public virtual void OpenDoor(dmDoor door, dmGame theGame)
        {
        }

        /// <summary>
        /// Asks the creature if the thing to the given terrain/tile is valid to move upon.
        /// </summary>
        /// <param name="tile"></param>
        /// <returns></returns>
        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            // Clipped tiles and walls always block.
            if (tile.bClipped)
            {
                return false;
            }

            if (tile.IsWall())
            {
                return false;
            }

            if (exclusiveTerrain != null && exclusiveTerrain.Count > 0)
            {
                if (!exclusiveTerrain.Contains(tile.iTerrain))
                {
                    return false;
                }
            }
            #region Door Check
            // Every object on the tile is checked. Doors pass only if CanOpenDoor allows. Enemy
            // obstacle creatures that block entry pass at an extra cost of 10 and are recorded.
            // Other blocking obstacle creatures and any other blocking object refuse the tile.
            foreach (dmObject obj in tile.ContainedObjects())
            {
                if (obj is dmDoor)
                {
                    dmDoor door = (dmDoor)obj;
                    if (CanOpenDoor(door))
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (obj is dmObstacleCreature && obj.bBlockTileEntry)
                {
                    dmObstacleCreature oCreat = (dmObstacleCreature)obj;
                    // The obstacle is asked whether it is an enemy of this creature's allegiance;
                    // under this class's IsEnemyOf, an obstacle with no allegiance counts as an
                    // enemy.
                    if (oCreat.IsEnemyOf(strMyAllegiance))
                    {
                        obstacleBlockingMyPath = oCreat;
                        fExtraCost += 10;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (obj.bBlockTileEntry)
                {
                    return false;
                }
            }
            #endregion
            return true;
        }
        #endregion

        #region Item Interaction
        /// <summary>
        /// Adds or removes mana, clamps it between zero and maxMana and returns the actual change.
        /// Mana 8 of 10 plus 5 gives 10 and returns 2; minus 20 gives 0 and returns -8.
        /// </summary>
        public virtual int GiveMana(int givenMana)
        {
            int giving = mana;
            mana += givenMana;
            if (mana > maxMana)
            {
                mana = maxMana;
            }
            if (mana < 0)
            {
                mana = 0;
            }
            int diff = (mana - giving);
            return diff;
        }

        /// <summary>
        /// Same clamping and return rule as GiveMana, for stamina.
        /// </summary>
        public virtual int GiveStamina(int givenStam)
        {
            int giving = stamina;
            stamina += givenStam;
            if (stamina > maxStamina)
            {
                stamina = maxStamina;
            }
            if (stamina < 0)
            {
                stamina = 0;
            }
            return stamina - giving;
        }

        /// <summary>
        /// Same rule for ire; with maxIre 0 every gain returns 0.
        /// </summary>
        public virtual float GiveIre(float givenIre)
        {
            float gvng = ireValue;
            ireValue += givenIre;
            if (ireValue > maxIre)
            {
                ireValue = maxIre;
            }
            else if (ireValue < 0)
            {
                ireValue = 0;
            }
            return ireValue-gvng;
        }

        /// <summary>
        /// Ignores zero and negative amounts, caps at maxHealth and returns the health actually
        /// gained: 45 of 50 plus 10 returns 5.
        /// </summary>
        public virtual int GiveHealth(int givenHealth)
        {
            int giving = health;
            if (givenHealth > 0)
            {
                health += givenHealth;
                if (health > maxHealth)
                {
                    health = maxHealth;
                }
            }
            int diff = (health - giving);
            return diff;
        }

        /// <summary>
        /// Subtracts only positive amounts, with no death check, and returns the argument
        /// unchanged.
        /// </summary>
        public virtual int GiveDamage(int givenDamage)
        {
            if (givenDamage > 0)
            {
                health -= givenDamage;
            }
            return (givenDamage);
        }

        /// <summary>
        /// Spell power comes from the cache, which is recomputed first if stale.
        /// </summary>
        public override float DetermineMagicScore()
        {
            if (battleDataCache == null || battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }
            return battleDataCache.iSpellPower;
        }

        /// <summary>
        /// Causes the creature to target with an item.  updates creature inventory afterward
        /// </summary>
        /// <param name="useMe"></param>
        /// <param name="theGame"></param>
        public virtual void UseConsumable(dmConsumable useMe, dmGame theGame)
        {
            // A null item is ignored entirely.
            if (useMe != null)
            {
                // Using an item takes 100 or more AP. With less, only a refusal is logged, though
                // stats are still recalculated.
                if (iCurrentAP >= 100)
                {
                    useMe.BeginUseThisItem();

                    theGame.AddStringToLog(Name + " uses a " + useMe.GetName());

                    if (useMe.itemType == "potion")
                    {
                        dmAudio.PlayFX(useMe.GetPickupSFX());
                    }

                    // GiveHealth reports what was actually healed: 0 means full health, less than
                    // the item's amount means a partial heal, and otherwise the full amount was
                    // restored.
                    if (useMe.iHealthToRestore > 0)
                    {
                        int checkValue = GiveHealth(useMe.iHealthToRestore);
                        if (checkValue < useMe.iHealthToRestore)
                        {
                            if (checkValue == 0)
                            {
                                if (useMe.bIsIdentified)
                                {
                                    theGame.AddStringToLog(Name + " dumps the " + useMe.GetName() + "");
                                }
                                else
                                {
                                    theGame.AddStringToLog(Name + "");
                                }
                            }
                            else
                            {
                                theGame.AddStringToLog(Name + " uses a " + useMe.GetName() + " Ƃ ɫ ࠔ ˻ ̼ ^2" + (checkValue) + "^2۲ ^7" + useMe.iHealthToRestore + "");
                            }
                        }
                        else
                        {
                            theGame.AddStringToLog(Name + " ˻ ̼ ^2" + checkValue + "^7ۍ ʣ ć");
                        }

                    }
                    // Effects from the item are self-inflicted, so AddNewStatusEffect applies no
                    // science scaling to them.
                    foreach (string strStat in useMe.statusEffectsApplied)
                    {
                        AddNewStatusEffect(strStat, this);
                    }

                    bool bPowerOnItem = false;
                    // Any non-empty entry among the five power slots means the item runs as powers
                    // through chamberedConsumable instead of being consumed here.
                    for (int i = 0; i < 5 && !bPowerOnItem; i++)
                    {
                        if (useMe.strPowersToUse[i] != null && useMe.strPowersToUse[i] != "")
                        {
                            bPowerOnItem = true;
                        }
                    }

                    if (!bPowerOnItem)
                    {
                        dmGazetteer.IdentifyMe(useMe.Name);

                        // A book teaching a mastery is eaten for a full health, mana and stamina
                        // refill under Bibliophile; otherwise it grants a mastery point and is
                        // removed.
                        if (useMe.strMasteryToImprove != null && iCurrentAP >= 100)
                        {
                            if (useMe.itemType == "book" && ((this.enabledClassFeatures & (int)ClassFeatures.PERK_BIBLIOPHILE) != 0))
                            {
                                dmAudio.PlayFX("monster_attack_bite");
                                useMe.RemoveMeFromGame(theGame);
                                GiveHealth(maxHealth);
                                GiveMana(maxMana);
                                GiveStamina(maxStamina);
                                theGame.AddStringToLog(Name + " ʆ ˴ Ċ Ů ^3" + useMe.Name + "^7੯ ܈ ͘ ɹ ੯ ");
                            }
                            else
                            {
                                AddPointToMastery(useMe.strMasteryToImprove, true);
                                useMe.strMasteryToImprove = null;
                                useMe.RemoveMeFromGame(theGame);
                                dmAudio.PlayUIFX("ui_confirm");
                            }
                        }

                        useMe.iUsesRemaining--;
                        // With Mad Thirsty and a charge left, a potion costs no AP and uses up the
                        // charge; any other use costs 100.
                        if ((this.enabledClassFeatures & (int)ClassFeatures.PERK_MAD_THIRSTY) != 0 && useMe.itemType == "potion" && iMadThirstyCharges > 0)
                        {
                            string thirstyText = "^5" + Name + "^7ɰ ŧ Ǘ ˚ Ċ ġ ć";
                            iMadThirstyCharges--;
                            theGame.AddStringToLog(thirstyText);
                        }
                        else
                        {
                            iCurrentAP -= 100;
                        }
                        if (useMe.iUsesRemaining <= 0)
                        {
                            useMe.RemoveMeFromGame(theGame);
                        }
                    }
                    else
                    {
                        chamberedConsumable = useMe;
                    }
                }
                else
                {
                    theGame.AddStringToLog(Name + " can't use the " + useMe.GetName() + "");
                }
                // Recalculates after every attempt on a non-null item, successful or not.
                RecalculateStats();
            }
        }


        // inventory may have SPECIFIC code for specific limitations or logic dependent upon type .. husks can only use staves of horror, etc
        public virtual bool Equip(dmEquippable equipMe, bool bAltSlot, ref dmItem swapItem)
        {
            // The base version accepts everything and does nothing; derived classes add type
            // limits.
            return true;
        }

        public virtual RemoveItemResult CanRemoveItemFromSlot(ESlot slotID)
        {
            // A cursed item in the slot blocks removal; an empty slot can always be cleared.
            if (equippedItems[(int)slotID] != null && equippedItems[(int)slotID].IsCursed())
            {
                return RemoveItemResult.Cursed;
            }
            return RemoveItemResult.CanRemove;
        }

        /// <summary>
        /// Guts
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool CanEquipItem(dmItem e)
        {
            if (e == null)
            {
                return false;
            }

            if (!(e is dmEquippable))
            {
                return false;
            }

            //natural weapon, can always equip
            if ((e.itemInfoFlags & (ulong)ItemInformation.FORBIDDEN_NONE) != 0 || (e.itemInfoFlags & (ulong)ItemInformation.GEAR_WEAPON_NONE) != 0)
            {
                // Items flagged FORBIDDEN_NONE or GEAR_WEAPON_NONE skip the proficiency test.
                return true;
            }

            // Every flag bit of the item must be in proficientEquippableTypes: proficiency 0b0111
            // allows flags 0b0110 but not 0b1010.
            return (proficientEquippableTypes & e.itemInfoFlags) == e.itemInfoFlags;
        }

        /// <summary>
        /// Slot rules come from the renderer's paper-doll positions, matched against the item's
        /// exact runtime type. A disallowed type is refused first. The left hand takes non-shields
        /// only with the FORBIDDEN_SHIELD proficiency. Otherwise the type must be listed as
        /// allowed.
        /// </summary>
        public bool IsSlotValidForItem(dmItem e, ESlot slot)
        {
            PaperDollPosition pdp = dmUtilities.theGame.theRenderer.dollPositions[(int)slot];

            if (pdp.disallowedItemType.Contains(e.GetType()))
            {
                return false;
            }

            //only shields can go in off hand as a forbidden
            if (!(e is dmShield) && slot == ESlot.ES_LeftHand && (proficientEquippableTypes & (ulong)ItemInformation.FORBIDDEN_SHIELD) == 0)
            {
                return false;
            }

            if (pdp.itemType.Contains(e.GetType()))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Guts
        /// </summary>
        /// <param name="equipMe"></param>
        /// <param name="slotID"></param>
        /// <returns></returns>
        public bool EquipItemInSlot(dmItem equipMe, ESlot slotID)
        {
            // Convenience overload that discards the swapped-out item.
            dmItem swappedOutItem = null;
            return EquipItemInSlot(equipMe, slotID, ref swappedOutItem);
        }


        /// <summary>
        /// Places an item in a slot and returns false only for a null item, missing proficiency or
        /// a cursed occupant. The item is cast to dmEquippable, so callers must pass one.
        /// Two-handed items fill both hand slots, and staves and polearms also fill the ranged slot
        /// (or, placed there, both hands). Items pushed out of extra slots go back to inventory,
        /// while the one from the target slot comes back through swappedOutItem. Afterwards the
        /// item is kept in inventory and equipped flags and stats are recomputed.
        /// </summary>
        public bool EquipItemInSlot(dmItem equipMe, ESlot slotID, ref dmItem swappedOutItem)
        {
            dmGame game = dmUtilities.theGame;
            dmItem removedItem = null;
            swappedOutItem = null;

            if (equipMe == null)
            {
                return false;
            }

            // Equipping clears the item's new-item marker.
            equipMe.bNewItem = false;

            dmEquippable asEquip = (dmEquippable)equipMe;
            if (!CanEquipItem(asEquip))
            {
                game.AddStringToLog("" + asEquip.GetName() + "^1.^7");
                return false;
            }

            // Only a cursed occupant of the target slot is checked here.
            RemoveItemResult canRemoveResult = CanRemoveItemFromSlot(slotID);
            switch (canRemoveResult)
            {
                case RemoveItemResult.Cursed:
                    dmAudio.PlayUIFX("ui_failure");
                    game.AddStringToLog("" + equippedItems[(int)slotID].GetName() + "^1.^7");
                    return false;
            }

            switch (slotID)
            {
                case ESlot.ES_RightHand:
                    if (equippedItems[(int)ESlot.ES_RightHand] != null)
                    {
                        // The displaced right-hand item becomes the swap result.
                        swappedOutItem = RemoveItemFromSlot(ESlot.ES_RightHand, game);
                    }

                    // A two-handed item also evicts the left hand. The evicted item goes to
                    // inventory unless it is the swapped item or already there.
                    if (asEquip.requiredEquipHands > 1)
                    {
                        if (equippedItems[(int)ESlot.ES_LeftHand] != null)
                        {
                            removedItem = RemoveItemFromSlot(ESlot.ES_LeftHand, game);
                            if (removedItem != null && removedItem != swappedOutItem && !inventoryList.Contains(removedItem))
                            {
                                AddItemToInventoryList(removedItem);
                            }
                        }
                    }
                    
                    equippedItems[(int)ESlot.ES_RightHand] = asEquip;
                    if (asEquip.requiredEquipHands > 1)
                    {
                        equippedItems[(int)ESlot.ES_LeftHand] = asEquip;
                    }
                    
                    //staff hackery
                    if (equipMe is dmWizardStaff || equipMe is dmPolearm)
                    {
                        // Staves and polearms also take over the ranged slot.
                        removedItem = RemoveItemFromSlot(ESlot.ES_Ranged, game);
                        equippedItems[(int)ESlot.ES_Ranged] = (dmEquippable)equipMe;

                        if (removedItem != null && removedItem != swappedOutItem && !inventoryList.Contains(removedItem))
                        {
                            AddItemToInventoryList(removedItem);
                        }
                    }

                    asEquip.bEquipped = true;
                break;

                case ESlot.ES_LeftHand:

                    // Mirror of the right-hand case with the hands exchanged.
                    if (equippedItems[(int)ESlot.ES_LeftHand] != null)
                    {
                        swappedOutItem = RemoveItemFromSlot(ESlot.ES_LeftHand, game);
                    }

                    if (asEquip.requiredEquipHands > 1)
                    {
                        if (equippedItems[(int)ESlot.ES_RightHand] != null)
                        {
                            removedItem = RemoveItemFromSlot(ESlot.ES_RightHand, game);
                            if (removedItem != null && removedItem != swappedOutItem && !inventoryList.Contains(removedItem))
                            {
                                AddItemToInventoryList(removedItem);
                            }
                        }
                    }


                    equippedItems[(int)ESlot.ES_LeftHand] = asEquip;
                    if (asEquip.requiredEquipHands > 1)
                    {
                        equippedItems[(int)ESlot.ES_RightHand] = asEquip;
                    }
                    
                    //unique staff code
                    if (equipMe is dmWizardStaff || equipMe is dmPolearm)
                    {
                        removedItem = RemoveItemFromSlot(ESlot.ES_Ranged, game);
                        equippedItems[(int)ESlot.ES_Ranged] = asEquip;

                        if (removedItem != null && removedItem != swappedOutItem && !inventoryList.Contains(removedItem))
                        {
                            AddItemToInventoryList(removedItem);
                        }
                    }

                    asEquip.bEquipped = true;
                break;

                case ESlot.ES_Ranged:
                    if (equippedItems[(int)ESlot.ES_Ranged] != null)
                    {
                        // The displaced ranged item becomes the swap result.
                        swappedOutItem = RemoveItemFromSlot(ESlot.ES_Ranged, game);
                    }

                    equippedItems[(int)ESlot.ES_Ranged] = asEquip;
                    equippedItems[(int)ESlot.ES_Ranged].bEquipped = true;

                    //unique staff code
                    if (equipMe is dmWizardStaff || equipMe is dmPolearm)
                    {
                        // Staves and polearms placed in the ranged slot also occupy both hands,
                        // evicting the hand items to inventory.
                        if (equippedItems[(int)ESlot.ES_LeftHand] != null)
                        {
                            removedItem = RemoveItemFromSlot(ESlot.ES_LeftHand, game);
                            if (removedItem != null && !inventoryList.Contains(removedItem))
                            {
                                AddItemToInventoryList(removedItem);
                            }
                        }

                        if (equippedItems[(int)ESlot.ES_RightHand] != null)
                        {
                            removedItem = RemoveItemFromSlot(ESlot.ES_RightHand, game);
                            if (removedItem != null && !inventoryList.Contains(removedItem))
                            {
                                AddItemToInventoryList(removedItem);
                            }
                        }

                        equippedItems[(int)ESlot.ES_LeftHand] = asEquip;
                        equippedItems[(int)ESlot.ES_RightHand] = asEquip;
                    }
                    
                break;

                default:
                    // Other slots are a plain swap.
                    if (equippedItems[(int)slotID] != null)
                    {
                        swappedOutItem = RemoveItemFromSlot(slotID, game);
                    }
                    equippedItems[(int)slotID] = (dmEquippable)equipMe;
                    equippedItems[(int)slotID].bEquipped = true;
                    break;
            }

            // Log lines name the hero and are written only once the game is loaded.
            if (!game.bGameNotLoadedYet && game.dungeonMans != null)
            {
                if (swappedOutItem != null)
                {
                    game.AddStringToLog(game.dungeonMans.Name + " swapped out [his] " + swappedOutItem.GetName() + " for a " + equipMe.GetName() + ".", (dmCreature)game.dungeonMans);
                }
                else
                {
                    game.AddStringToLog(game.dungeonMans.Name + " ࢥ ̻ " + equipMe.GetName() + ".");
                }
            }

            // An equipped item is always kept in inventory, since save data and RecalculateStats
            // find equipped items through it.
            if (equipMe != null && !inventoryList.Contains(equipMe))
            {
                AddItemToInventoryList(equipMe);
            }

            if (!game.bGameNotLoadedYet)
            {
                game.FillAndSortCurrentInventoryTab();
            }

            // Equipped flags are recomputed first, because set bonuses and the dual-wield flag
            // feed the stats recalculated next.
            RecalculateCurrentEquippedFlag();
            RecalculateStats();

            return true;
        }

        public dmItem RemoveItemFromSlot(ESlot slotID, dmGame theGame)
        {
            return RemoveItemFromSlot(slotID, theGame, false, false);
        }

        /// <summary>
        /// Clears the slot and every other slot holding the same object, so two-slot items come off
        /// whole, then recomputes equipped flags and stats. A cursed item stays and null is
        /// returned unless bOverrideCurses is set. The removed item is returned to the caller and
        /// is not added to inventory here.
        /// </summary>
        public dmItem RemoveItemFromSlot(ESlot slotID, dmGame theGame, bool bOverrideCurses, bool bDoNotPlaceInInventory)
        {
            RemoveItemResult canRemoveResult = CanRemoveItemFromSlot(slotID);
            switch (canRemoveResult)
            {
                case RemoveItemResult.Cursed:
                    if (!bOverrideCurses)
                    {
                        theGame.AddStringToLog("" + equippedItems[(int)slotID].GetName() + ".");
                        return null;
                    }
                    break;
            }


            dmItem removedItem = null;
            if (equippedItems[(int)slotID] != null)
            {
                removedItem = equippedItems[(int)slotID];
                removedItem.bEquipped = false;
                equippedItems[(int)slotID] = null;
            }

            for (int i = 0; i < (int)ESlot.NUM_ESLOTS; ++i)
            {
                if (equippedItems[i] == removedItem)
                {
                    equippedItems[i] = null;
                }
            }

            RecalculateCurrentEquippedFlag();
            RecalculateStats();

            return removedItem;
        }

        /// <summary>
        /// Clears the cached battle performance and triggers a recalc next frame.
        /// </summary>
        public virtual void DirtyBattleCache()
        {
            // A missing cache is created. Marking it dirty makes the next getter or recalculation
            // rebuild it.
            if (battleDataCache == null)
            {
                battleDataCache = new CachedBattleData();
            }

            battleDataCache.bCacheIsDirty = true;
        }

        public virtual void RequestBattleCacheRecalcIfNecessary()
        {
            // Stats first, then the cache. RecalculateStats already rebuilds the cache, so the
            // second call finds it clean.
            if (battleDataCache.bCacheIsDirty)
            {
                RecalculateStats();
                RecalculateAndCacheCombatStats();
            }
        }

        /// <summary>
        /// HACK
        /// </summary>
        /// <returns></returns>
        public CachedBattleData GetBattleData() 
        {
            // Returns a copy, so callers cannot change the cache through it.
            if (battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }
            return new CachedBattleData(battleDataCache);
        }

        /// <summary>
        /// Calculates cached values and chaches in battleDataCache.
        /// </summary>
        /// <returns></returns>
        protected virtual void RecalculateAndCacheCombatStats()
        {
            // A clean cache is kept; otherwise everything is rebuilt from scratch. The method
            // expects the cache object to exist.
            if (battleDataCache != null)
            {
                if (!battleDataCache.bCacheIsDirty)
                {
                    return;
                }
            }

            // Totals start from the base values and are built up in a fixed order: base scores,
            // weapon damage, gear stats, then every modifier.
            int mainHandAverageDamage = 0;
            int offHandAverageDamage = 0;
            int rangedAverageDamage = 0;

            int defeatArmor = baseDefeatArmor;
            int defeatBlock = baseDefeatBlock;
            int defeatParry = baseDefeatParry;

            int iMeleeHit = 0;
            int iOffhandMeleeHit = 0;
            int iRangedHit = 0;
            int iSpellHit = 0;

            int dodge = GetBaseDodgeValue();
            int parry = GetBaseParryValue();
            int block = GetBaseBlockValue();
            int armor = GetBaseArmorValue();
            int critChance = GetBaseCritChance();
            int spellPower = 0;
            float fAdjustCoins = 0f;
            float fPreventForcedMove = 0f;
            int iAPBonusFromClass = 0;
            float fAPModFromClass = 0f;
            int iStaminaChangePerTurn = 0;
            int iHealthChangePerTurn = 0;
            int iManaChangePerTurn = 0;
            int iBaseHealthBonus = 0;

            float fStaminaCostReduction = 0f;
            float fManaCostReduction = 0f;
            float fBaseHealthIncrease = 0f;

            // The bitmasks and all list fields are reset so nothing from an earlier build
            // survives. The lists are new objects, so references callers kept to the old ones stop
            // updating.
            proficientEquippableTypes = 0;
            enabledClassFeatures = 0;

            battleDataCache.on_hit_vamp_health = 0;
            battleDataCache.on_hit_vamp_stam = 0;
            battleDataCache.on_hit_vamp_mana = 0;
            battleDataCache.on_hit_gain_ire = 0;
            battleDataCache.on_kill_restore_health = 0f;
            battleDataCache.on_kill_restore_stam = 0f;
            battleDataCache.on_kill_restore_mana = 0f;

            battleDataCache.fManaCostReduction = 0f;
            battleDataCache.fStamCostReduction = 0f;

            battleDataCache.fBaseHealthIncrease = 0f;

            battleDataCache.strOnBlockScripts = new List<string>();
            battleDataCache.strOnDodgeScripts = new List<string>();
            battleDataCache.strOnParryScripts = new List<string>();
            battleDataCache.strOnSoakScripts = new List<string>();
            battleDataCache.strOnTakeHitScripts = new List<string>();
            battleDataCache.strEvaluateHitScripts = new List<string>();
            battleDataCache.strOnKillTargetScripts = new List<string>();
            battleDataCache.strGrantedPowers = new List<string>();

            battleDataCache.procsOnSuccessfulHit = new List<Proc>();
            battleDataCache.procsOnTakeDamage = new List<Proc>();
            battleDataCache.powerModifiers = new List<dmPowerModifier>();

            battleDataCache.iSecondaryMeleeAttacks = 0;
            battleDataCache.iSecondaryRangedAttacks = 0;

            int iOffsetHitFromOffhand = 0;

            #region Get High Level player values

            // Derived classes fill in the basic hit scores; this class leaves them at 0.
            GetBasicHitScore(ref iMeleeHit, ref iRangedHit, ref iSpellHit);

            // Spell power starts at FOOM plus FOOM times the truncated value of 0.75 * level. FOOM
            // 12 at level 4 gives 12 + 12*3 = 48; at level 3 it gives 12 + 12*2 = 36.
            spellPower = currentStats[(int)CharacterStat.FOOM];
            spellPower += (currentStats[(int)CharacterStat.FOOM] * (int)(iLevel * 0.75f));
            #region Staff Handling
            //Staff Handling
            if (equippedItems[(int)ESlot.ES_RightHand] is dmWizardStaff)
            {
                // A staff in the right-hand slot adds 10 per magic plus and its own spell power.
                spellPower += ((dmWizardStaff)equippedItems[(int)ESlot.ES_RightHand]).iMagicPlusToItem * 10;
                spellPower += ((dmWizardStaff)equippedItems[(int)ESlot.ES_RightHand]).iSpellPower;
            }
            #endregion

            #region Equip Damage Calc
            // ~~~~~~~~~~~~~~~~~~
                        // figure out damage
            // ~~~~~~~~~~~~~~~~~~
            if (equippedItems != null)
            {
                // Main-hand damage comes from the ES_RightHand slot, off-hand from ES_LeftHand and
                // ranged from ES_Ranged. Both weapon slots are cast to dmWeapon, so only weapons
                // may sit there.
                dmWeapon leftHand = (dmWeapon)equippedItems[(int)ESlot.ES_RightHand];
                dmWeapon rangedHand = (dmWeapon)equippedItems[(int)ESlot.ES_Ranged];
                dmEquippable rightHand = equippedItems[(int)ESlot.ES_LeftHand];
                List<DamageData> allDamages = new List<DamageData>();

                if (leftHand != null)
                {
                    // Damage is weighted with avg_roll, so the cached figures are averages rather
                    // than random rolls.
                    allDamages = leftHand.GetDamage(false, true, this);
                    GetDamagesFromStatusEffectsAndGear(leftHand, ref allDamages, WeightDamageRoll.avg_roll);
                    foreach (DamageData dd in allDamages)
                    {
                        mainHandAverageDamage += dd.iAmountOfDamage;
                    }

                    // A two-handed weapon is the same object in both hands, so the off-hand is
                    // counted only for a distinct weapon.
                    if (leftHand != rightHand && rightHand is dmWeapon)
                    {
                        allDamages.Clear();
                        allDamages = ((dmWeapon)rightHand).GetDamage(false, true, this);
                        GetDamagesFromStatusEffectsAndGear((dmWeapon)rightHand, ref allDamages, WeightDamageRoll.avg_roll);
                        foreach (DamageData dd in allDamages)
                        {
                            offHandAverageDamage += dd.iAmountOfDamage;
                        }
                        iOffsetHitFromOffhand = iOffhandMeleeHit - iMeleeHit;
                    }
                }

                // Staves and polearms also sit in the ranged slot; skipping the same object keeps
                // them from counting as a separate ranged weapon.
                if (rangedHand != null && rangedHand != leftHand)
                {
                    allDamages.Clear();
                    allDamages = rangedHand.GetDamage(false, true, this);
                    GetDamagesFromStatusEffectsAndGear(rangedHand, ref allDamages, WeightDamageRoll.avg_roll);
                    foreach (DamageData dd in allDamages)
                    {
                        rangedAverageDamage += dd.iAmountOfDamage;
                    }
                }
            }
            #endregion

            
            #endregion

            //gets effects that need the player..
            #region From Perks, Biography, Status Effects - Need Perks/Bio of hero
            List<dmPerk> allModifiers = new List<dmPerk>();
            // alreadyAdded keeps two-slot items from adding their stats twice.
            List<dmEquippable> alreadyAdded = new List<dmEquippable>();
            for (ESlot slot = ESlot.ES_Head; slot < ESlot.NUM_ESLOTS; ++slot)
            {
                dmEquippable thisItem = equippedItems[(int)slot];
                if (thisItem != null)
                {
                    if (!alreadyAdded.Contains(thisItem))
                    {
                        alreadyAdded.Add(thisItem);
                        armor += thisItem.iArmorValue;
                        // Magic plus goes where the item type fits: armor adds it to armor (when
                        // the item has any) and to dodge, melee weapons to parry, and shields to
                        // block.
                        if (thisItem is dmArmor && thisItem.iArmorValue > 0)
                        {
                            armor += thisItem.iMagicPlusToItem;
                        }
                        dodge += thisItem.iDodgeValue;
                        if (thisItem is dmArmor)
                        {
                            dodge += thisItem.iMagicPlusToItem;
                        }
                        parry += thisItem.iParryValue;
                        if (thisItem is dmWeapon && !(thisItem is dmRangedWeapon))
                        {
                            parry += thisItem.iMagicPlusToItem;
                        }
                        block += thisItem.iBlockValue;
                        if (thisItem is dmShield)
                        {
                            block += thisItem.iMagicPlusToItem;
                        }
                        if (thisItem is dmHelm)
                        {
                            dmHelm myHelm = thisItem as dmHelm;
                            fBaseHealthIncrease += myHelm.fBaseHealthIncrease;
                            fStaminaCostReduction += myHelm.fStamCostReduction;
                            fManaCostReduction += myHelm.fManaCostReduction;
                        }
                        if (thisItem is dmGlove)
                        {
                            dmGlove myGlove = thisItem as dmGlove;
                            defeatArmor += myGlove.iDefeatArmor;
                            defeatBlock += myGlove.iDefeatBlockAndParry;
                            defeatParry += myGlove.iDefeatBlockAndParry;
                            spellPower += myGlove.iAddedSpellpower;
                        }
                        foreach (dmMagicModifier mm in thisItem.magicModifiers)
                        {
                            allModifiers.Add(mm);
                            dmUtilities.AddAllUniqueItemsFrom<string>(battleDataCache.strGrantedPowers, mm.strGrantedPowers);
                            dmUtilities.AddAllUniqueItemsFrom<Proc>(battleDataCache.procsOnTakeDamage, mm.procsOnTakeDamage);
                            if (!(thisItem is dmWeapon))
                            {
                                dmUtilities.AddAllItemsFrom<Proc>(battleDataCache.procsOnSuccessfulHit, mm.procsOnSuccessfulHit);
                            }
                        }
                    }
                }
            }

            foreach (dmPerk perk in perks)
            {
                allModifiers.Add(perk);
                dmUtilities.AddAllItemsFrom<Proc>(battleDataCache.procsOnTakeDamage, perk.procsOnTakeDamage);
                dmUtilities.AddAllItemsFrom<Proc>(battleDataCache.procsOnSuccessfulHit, perk.procsOnSuccessfulHit);
            }

            foreach (dmStatusEffect se in statusEffects)
            {
                allModifiers.Add(se);
                dmUtilities.AddAllUniqueItemsFrom<string>(battleDataCache.strGrantedPowers, se.strGrantedPowers);
                dmUtilities.AddAllUniqueItemsFrom<Proc>(battleDataCache.procsOnTakeDamage, se.procsOnTakeDamage);
                dmUtilities.AddAllItemsFrom<Proc>(battleDataCache.procsOnSuccessfulHit, se.procsOnSuccessfulHit);
            }

            // mods
            foreach (dmPerk p in allModifiers)
            {
                p.GetAttackRollModifiers(ref iMeleeHit, ref iRangedHit, ref iSpellHit, ref defeatBlock, ref defeatParry, ref defeatArmor, ref critChance);
                armor += p.iAddBaseArmor;

                armor += (int)(p.fChangeArmor * armor);
                dodge += (int)(p.fChangeDodge * dodge);
                block += (int)(p.fChangeBlock * block);
                parry += (int)(p.fChangeParry * parry);

                spellPower += p.iAddBaseSpellpower;

                critChance += p.iAddBaseCrit;
                critChance += (int)(p.fChangeCrit * critChance);

                iBaseHealthBonus += p.iAddBaseHealth;
                fAdjustCoins += p.fMoneyDropModifier;
                fPreventForcedMove += p.fPreventForcedMovePercent;

                iStaminaChangePerTurn += dmUtilities.GetIntValue(p.strStaminaPerTurn);
                iManaChangePerTurn += dmUtilities.GetIntValue(p.strManaPerTurn);
                //if it's a perk, increase healing, otherwise don't..
                if (!(p is dmStatusEffect)) 
                {
                    iHealthChangePerTurn += dmUtilities.GetIntValue(p.strHealingPerTurn);
                }

                iAPBonusFromClass += dmUtilities.GetIntValue(p.strAPPerTurnModifier);
                fAPModFromClass += p.fAPPerTurnMultiplier;

                if (p.strNumSecondaryMeleeAttacks != null && p.strNumSecondaryMeleeAttacks != "")
                {
                    battleDataCache.iSecondaryMeleeAttacks += dmUtilities.GetIntValue(p.strNumSecondaryMeleeAttacks);
                }
                if (p.strNumSecondaryRangedAttacks != null && p.strNumSecondaryRangedAttacks != "")
                {
                    battleDataCache.iSecondaryRangedAttacks += dmUtilities.GetIntValue(p.strNumSecondaryRangedAttacks);
                }

                dmUtilities.AddIfNotNull<string>(battleDataCache.strOnBlockScripts, p.script_reactToBlockAttack);
                dmUtilities.AddIfNotNull<string>(battleDataCache.strOnDodgeScripts, p.script_reactToDodgeAttack);
                dmUtilities.AddIfNotNull<string>(battleDataCache.strOnParryScripts, p.script_reactToParryAttack);
                dmUtilities.AddIfNotNull<string>(battleDataCache.strOnSoakScripts, p.script_reactToSoakAttack);
                dmUtilities.AddIfNotNull<string>(battleDataCache.strOnTakeHitScripts, p.script_reactToTakeHit);
                dmUtilities.AddIfNotNull<string>(battleDataCache.strOnKillTargetScripts, p.script_killTarget);
                dmUtilities.AddIfNotNull<string>(battleDataCache.strEvaluateHitScripts, p.script_evaluateTakeHit);
                

                proficientEquippableTypes |= p.proficienciesGranted;
                enabledClassFeatures |= p.classFeaturesGranted;
                battleDataCache.on_hit_vamp_health += p.onhit_vamp_health;
                battleDataCache.on_hit_vamp_stam += p.onhit_vamp_stam;
                battleDataCache.on_hit_vamp_mana += p.onhit_vamp_mana;
                battleDataCache.on_hit_gain_ire += p.onhit_gain_ire;

                battleDataCache.on_kill_restore_health += p.onkill_restore_health;
                battleDataCache.on_kill_restore_stam += p.onkill_restore_stam;
                battleDataCache.on_kill_restore_mana += p.onkill_restore_mana;

                foreach (string str in p.strPowerModfiers)
                {
                    battleDataCache.powerModifiers.Add((dmPowerModifier)dmUtilities.theGame.GetGameSystemDataArchetype(str));
                }
            }

            if (iBendLikeAReedRounds > 0)
            {
                float maxDodgeAdd = 0.3f; // light armor % dodge add
                dodge += (int)(dodge * maxDodgeAdd);
            }

            if (iReactiveLinensRounds > 0)
            {
                int maxDodgeAdd = System.Math.Min(10 + (int)(GetScienceEffectIncrease() * (iLevel / 2)), 30); // light armor % dodge add
                int maxArmorAdd = System.Math.Min((int)(GetScienceEffectIncrease() * (iLevel / 2)), 15);
                dodge += maxDodgeAdd;
                armor += maxArmorAdd;
            }
            #endregion

            battleDataCache.iDefeatArmor = defeatArmor;
            battleDataCache.iDefeatBlock = defeatBlock;
            battleDataCache.iDefeatParry = defeatParry;
            battleDataCache.iMeleeHit = iMeleeHit;
            battleDataCache.iOffhandMeleeHit = iMeleeHit + iOffsetHitFromOffhand;
            battleDataCache.iRangedHit = iRangedHit;
            battleDataCache.iSpellHit = iSpellHit;
            battleDataCache.iBlock = block;
            battleDataCache.iParry = parry;
            battleDataCache.iDodge = dodge;
            battleDataCache.iArmor = armor;
            battleDataCache.iCritChance = critChance;
            battleDataCache.iMainHandAverageDamage = mainHandAverageDamage;
            battleDataCache.iOffHandAverageDamage = offHandAverageDamage;
            battleDataCache.iRangedAverageDamage = rangedAverageDamage;
            battleDataCache.iSpellPower = spellPower;
            battleDataCache.fAdjustCoinMod = fAdjustCoins;
            battleDataCache.iAPBonus = iAPBonusFromClass;
            battleDataCache.fAPModifier = fAPModFromClass;
            battleDataCache.iHealthChangePerTurn = iHealthChangePerTurn;
            battleDataCache.iStaminaChangePerTurn = iStaminaChangePerTurn;
            battleDataCache.iManaChangePerTurn = iManaChangePerTurn;
            battleDataCache.iBaseHealthBonus = iBaseHealthBonus;
            battleDataCache.fPreventForcedMove = fPreventForcedMove;

            battleDataCache.fStamCostReduction = fStaminaCostReduction;
            battleDataCache.fBaseHealthIncrease = fBaseHealthIncrease;
            battleDataCache.fManaCostReduction = fManaCostReduction;

            battleDataCache.bCacheIsDirty = false;
            dmUtilities.theGame.bHexMode = this is dmHero && (enabledClassFeatures & (int)ClassFeatures.PERK_SQUARESENSES_IN) != 0;
        }

        public virtual void GetBasicHitScore(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit)
        {
        }

        public virtual int GetRangedHitBonus(dmWeapon weapon)
        {
            return 0;
        }

        /// <summary>
        /// Returns Dodge, block and parry values, does not alter parameters
        /// </summary>
        /// <param name="iBlock"></param>
        /// <param name="iParry"></param>
        /// <param name="iDodge"></param>
        public virtual void GetBlockParryDodgeValues(ref int iBlock, ref int iParry, ref int iDodge)
        {
            if (battleDataCache == null)
            {
                battleDataCache = new CachedBattleData();
                battleDataCache.bCacheIsDirty = true;
            }
            if (battleDataCache.bCacheIsDirty == true)
            {
                RecalculateStats();
            }

            iBlock = battleDataCache.iBlock;
            iDodge = battleDataCache.iDodge;
            iParry = battleDataCache.iParry;
        }

        /// <summary>
        /// Returns base dodge value.
        /// </summary>
        /// <returns></returns>
        public virtual int GetBaseDodgeValue()
        {
            int baseMonsterDodge = 40;
            baseMonsterDodge += currentStats[(int)CharacterStat.FBRT];
            return baseMonsterDodge;
        }

        /// <summary>
        /// Returns the base src block value, any modifications must be calculcated external to
        /// dmCreature.  dmCreature is generic and cannot know the nature of itemCreature
        /// </summary>
        /// <returns></returns>
        public virtual int GetBaseBlockValue()
        {
            return 0;
        }

        /// <summary>
        /// Returns the base parry value, any modifications must be calculcated external to
        /// dmCreature.  dmCreature is generic and cannot know the nature of itemCreature
        /// </summary>
        /// <returns></returns>
        public virtual int GetBaseParryValue()
        {
            int baseCreatureParry = 0;

            baseCreatureParry += currentStats[(int)CharacterStat.FBRT] / 4;

            return baseCreatureParry;
        }

        /// <summary>
        /// Sets parameters to modify attack roll score.
        /// </summary>
        /// <param name="attacked">The defender.</param>
        /// <param name="hand">The Hand used to attack.</param>
        /// <param name="iHitBonus">To-hit delta.</param>
        public virtual void GetAttackRollModifiers(dmWeapon attackWeapon, DamageTypes MeleeRangedOrSpell, ref int iHitBonus,
            ref int iDefeatBlock, ref int iDefeatParry, ref int iDefeatArmor)
        {
            if (battleDataCache == null)
            {
                battleDataCache = new CachedBattleData();
                battleDataCache.bCacheIsDirty = true;
            }

            if (battleDataCache.bCacheIsDirty == true)
            {
                RecalculateStats();
            }
            iHitBonus = battleDataCache.iMeleeHit;

            if (attackWeapon != null)
            {
                if ((MeleeRangedOrSpell & DamageTypes.DMG_MELEE) != 0)
                {
                    if (equippedItems[(int)ESlot.ES_RightHand] != attackWeapon && equippedItems[(int)ESlot.ES_LeftHand] == attackWeapon)
                    {
                        iHitBonus = battleDataCache.iOffhandMeleeHit;
                    }
                }
                else if ((MeleeRangedOrSpell & DamageTypes.DMG_RANGED) != 0)
                {
                    iHitBonus = battleDataCache.iRangedHit;
                }
                else
                {
                    iHitBonus = battleDataCache.iSpellHit;
                }
            }
            iDefeatArmor = battleDataCache.iDefeatArmor;
            iDefeatBlock = battleDataCache.iDefeatBlock;
            iDefeatParry = battleDataCache.iDefeatParry;
        }

        protected virtual int GetBaseCritChance()
        {
            return 0;
        }

        /// <summary>
        /// Returns the base armor score. Does not include Armor-type gear.
        /// Descendants must modify as needed to include armor.
        /// </summary>
        /// <returns></returns>
        protected virtual int GetBaseArmorValue()
        {
            return 0;
        }

        public virtual int GetArmorValue(dmCreature attacker)
        {
            if (battleDataCache == null || battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }
            return battleDataCache.iArmor;
        }

        public virtual int GetArmorValue(dmCreature attacker, bool bWasCrit)
        {
            return GetArmorValue(attacker);
        }

        public virtual int GetCritValue()
        {
            if (battleDataCache == null || battleDataCache.bCacheIsDirty)
            {
                RecalculateAndCacheCombatStats();
            }
            return battleDataCache.iCritChance;
        }

        /// <summary>
        /// The attack the creature makes if he has no weapons.  Think like natural attacks like giant punch, orc bite, etc..
        /// </summary>
        public virtual List<DamageData> GetNaturalMeleeAttacks(bool bCriticalHit)
        {
            return null;
        }

        public virtual List<DamageData> GetNaturalRangedAttacks(bool bCriticalHit)
        {
            return null;
        }

        /// <summary>
        /// Used by itemCreature to indicate he's using a ranged weapon.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsThisWeaponRanged(dmWeapon attackWeapon, List<DamageData> allDamages)
        {
            if (attackWeapon != null)
            {
                if (attackWeapon is dmRangedWeapon || attackWeapon is dmWizardStaff)
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void GetDamagesFromStatusEffectsAndGear(dmWeapon attackWeapon, ref List<DamageData> allDamages, WeightDamageRoll rollWeight)
        {
            List<dmDamageModifier> additiveModifiers = new List<dmDamageModifier>();
            List<dmDamageModifier> percModifiers = new List<dmDamageModifier>();
            DamageData mainDamage = allDamages[0];

            bool bIsNaturalCreateAttack = (attackWeapon == null);
            bool bIsRanged = IsThisWeaponRanged(attackWeapon, allDamages);

            //gather them all up
            foreach (dmStatusEffect se in statusEffects)
            {
                foreach (dmDamageModifier dm in se.DamageDealtModifiers)
                {
                    #region does it apply to this weapon/naturalattack/melee
                    if ((dm.damageTypeFlag & DamageTypes.DMG_RANGED) > 0 && (bIsRanged == false || bIsNaturalCreateAttack))
                    {
                        continue;
                    }
                    else if ((dm.damageTypeFlag & DamageTypes.DMG_MELEE) > 0 && (bIsRanged || bIsNaturalCreateAttack))
                    {
                        continue;
                    }
                    #endregion

                    if (dm.fDamageMultiplier != 0f)
                    {
                        percModifiers.Add(dm);
                    }

                    if (dm.strAddedDamage != null && dm.strAddedDamage != "")
                    {
                        additiveModifiers.Add(dm);
                    }
                }
            }

            foreach (dmEquippable item in equippedItems)
            {
                if (item is dmWeapon == false && item != null)
                {
                    foreach (dmMagicModifier mm in item.magicModifiers)
                    {
                        foreach (dmDamageModifier dm in mm.DamageDealtModifiers)
                        {
                            #region does it apply to this weapon/naturalattack/melee
                            if ((dm.damageTypeFlag & DamageTypes.DMG_RANGED) > 0 && (bIsRanged == false || bIsNaturalCreateAttack))
                            {
                                continue;
                            }
                            else if ((dm.damageTypeFlag & DamageTypes.DMG_MELEE) > 0 && (bIsRanged || bIsNaturalCreateAttack))
                            {
                                continue;
                            }
                            #endregion

                            if (dm.fDamageMultiplier != 0f)
                            {
                                percModifiers.Add(dm);
                            }

                            if (dm.strAddedDamage != null && dm.strAddedDamage != "")
                            {
                                additiveModifiers.Add(dm);
                            }
                        }
                    }
                }
            }

            foreach (dmDamageModifier dm in additiveModifiers)
            {
                if (dm.damageTypeFlag == DamageTypes.DMG_NONE)
                {
                    mainDamage.iAmountOfDamage += dmUtilities.RollDice(dm.strAddedDamage, rollWeight);
                    continue;
                }

                DamageTypes dmElements = dm.damageTypeFlag;
                if ((dmElements & DamageTypes.DMG_RANDOMELEMENT) != 0)
                {
                    dmElements = dmUtilities.RandomElement();
                }

                bool bAtLeastOneAdded = false;
                foreach (DamageData dd in allDamages)
                {
                    if ((dd.typeOfDamage & dmElements) != 0)
                    {
                        dd.iAmountOfDamage += dmUtilities.RollDice(dm.strAddedDamage, rollWeight);
                        bAtLeastOneAdded = true;
                    }
                }

                if (!bAtLeastOneAdded)
                {
                    allDamages.Add(new DamageData(dmUtilities.RollDice(dm.strAddedDamage, rollWeight), dm.damageTypeFlag));
                }
            }

            if (bIsRaging)
            {
                // add 20%
                mainDamage.iAmountOfDamage += mainDamage.iAmountOfDamage / 5;
            }

            foreach (dmDamageModifier dm in percModifiers)
            {
                if (dm.damageTypeFlag == DamageTypes.DMG_NONE)
                {
                    mainDamage.iAmountOfDamage += (int)(mainDamage.iAmountOfDamage * dm.fDamageMultiplier);
                    continue;
                }

                DamageTypes dmElements = dm.damageTypeFlag;
                if ((dmElements & DamageTypes.DMG_RANDOMELEMENT) != 0)
                {
                    dmElements = dmUtilities.RandomElement();
                }
                foreach (DamageData dd in allDamages)
                {
                    if ((dd.typeOfDamage & dmElements) != 0)
                    {
                        dd.iAmountOfDamage += (int)(dd.iAmountOfDamage * dm.fDamageMultiplier);
                    }
                }
            }

            //perked classes (divine knights with lay on hands etc)
            foreach (dmPerk p in perks)
            {
                if (p.proficienciesGranted == 0 || (attackWeapon != null && (p.proficienciesGranted & attackWeapon.itemInfoFlags) == p.proficienciesGranted))
                {
                    mainDamage.iAmountOfDamage += (int)(mainDamage.iAmountOfDamage * p.fUniversalDamageModifier);
                }
            }
        }

        /// <summary>
        /// Returns the base ranged attack range
        /// </summary>
        /// <returns></returns>
        public virtual int GetRangedAttackRange()
        {
            dmWeapon weap = (dmWeapon)equippedItems[(int)ESlot.ES_Ranged];
            if (weap != null)
            {
                return weap.iRange;
            }
            return 0;
        }
        public virtual string GetRangedAttackEffect()
        {
            return "";
        }

        public virtual void TickNaturalHPRegen()
        {
            int iAmount = 1; // 1hp/turn + 2% of max health for sturdier creatures
            if (maxHealth >= 50)
            {
                iAmount += (int)(maxHealth * 0.02f);
            }
            GiveHealth(iAmount);

            iTurnsUntilNaturalHPRegen = 22 - currentStats[(int)CharacterStat.STREN];
            if (iTurnsUntilNaturalHPRegen < 4)
            {
                iTurnsUntilNaturalHPRegen = 4;
            }
        }

        public virtual void TickNaturalStaminaRegen()
        {
            int extra = 1;
            if (maxStamina >= 20)
            {
                extra += (int)(maxStamina * 0.05f);
            }
            

            if ((enabledClassFeatures & (int)ClassFeatures.PERK_DEADPULSE_BEING) != 0)
            {
                extra += (int)((float)((float)extra * 0.1f * ((float)GetDeadpulses())));
            }

            if ((enabledClassFeatures & (int)ClassFeatures.PERK_HARDY) > 0)
            {
                extra *= 2;
            }

            GiveStamina(extra);
            ResetStaminaRegen();
        }

        public virtual void TickNaturalManaRegen()
        {
            float percentile  = 0.04f;
            int iRegen = (int)(maxMana * percentile);

            if ((enabledClassFeatures & (int)ClassFeatures.PERK_HARDY) > 0)
            {
                iRegen += (int)(iRegen * 0.75f);
            }
            GiveMana(1 + iRegen);
            ResetManaRegen(false);
        }

        public string PlayDeathAudio()
        {
            string choose = "death_" + strBanterTag;
            switch (strBanterTag)
            {
                case "bandit":
                case "punk":
                    choose = choose + "_" + gender.ToString();
                    break;
            }

            dmAudio.PlayFX(choose);
            return choose;
        }
        /// <summary>
        /// Called when a creature dies.. respsonsible for actions that last between creatures' deaths
        /// </summary>
        public virtual void Died(dmActor killer)
        {
            dmGame game = dmUtilities.theGame;

            if (bInSuspendedDeathCinemaState)
            {
                return;
            }

            if (bDead)
            {
                return;
            }

            if (this.objectConsumingMe != null)
            {
                //cannot die until gulped
                return;
            }

            bKilledAndNeedToHandleDeadEvent = false;
            bDead = true;
            if (bGameWonIfKilled)
                game.bGameWon = true;

            foreach (dmStatusEffect effect in statusEffects)
            {
                effect.OnKillVictim(this);
            }

            int xpValue = 0;

            if (killer is dmCreature)
            {
                if (killer == game.dungeonMans || (killer as dmCreature).IsFriendOf(game.dungeonMans.strMyAllegiance))
                {
                    xpValue = dmGazetteer.GetXPValueForMonsterWhenKilledByKiller(this, killer);
                }
            }

            string logString = "";
            if (dmUtilities.RollDice("1d20") == 20 || this.bWasCriticallyHitThisRound)
            {
                logString = "^1The " + Name + " ^3critically ^1dies!^7";
            }
            else
            {
                logString = "^1The " + Name + " dies!^7";
            }

            int iGibs = dmUtilities.RollDice("1d6+3");
            iGibs += (int)(4 * (iLevel / 5));
            iGibs += 5 * iChampionTier;

                Vector2 deathKnockback = new Vector2(0f,0f);
                if (killer != null)
                {
                    deathKnockback = (Vector2)(Location - killer.Location);
                }

                LocValue center = Location;

                
                for (int i = 0; i < iGibs; ++i)
                {
                    Vector3 dir = new Vector3(deathKnockback, 0f);
                    dir.X += (((float)dmUtilities.RandomDouble() * .7f) - .35f);
                    dir.Y += (((float)dmUtilities.RandomDouble() * .7f) - .35f);
                    dir.Normalize();

                    dir.Z = (float)dmUtilities.RandomDouble() * 1.5f - 0.4f;
                    dir.Z = dir.Z * 3;

                    if (string.IsNullOrEmpty(strGibType))
                    {
                        strGibType = "bouncy_gibs";
                    }

                    dmBouncyDebris gib = (dmBouncyDebris)game.SpawnActorFromArchetype(strGibType);
                    gib.SetWorldLocAndImpetus(
                        new Vector3(Location.X + 0.5f, Location.Y + 0.5f, (float)dmUtilities.RandomDouble() * 1.25f +0.5f),
                        (float)dmUtilities.RandomDouble() * 7f + 4f,
                        dir
                    );
                }

                PlayDeathAudio();
                if (xpValue > 0)
                {
                    logString += " ^o+" + xpValue + "xp^7";
                }
                game.AddStringToLog(logString);
                dmRecordBook.RecordMonsterKill(ArchetypeName);

                if (killer is dmCreature)
                {
                    dmCreature asCreature = (dmCreature)killer;
                    asCreature.OnKillCreature(this);
                }

                DropTreasureAndAwardXP(killer);

                RemoveMeFromGame((dmGame)game);
        }

        public virtual void OnKillCreature(dmCreature victim)
        {
            dmGame game = dmUtilities.theGame;
            
            if (maxIre > 0)
            {
                GiveIre(2f);
            }

            if (battleDataCache.on_kill_restore_health != 0f)
            {
                int iHealthRestore = (int)(battleDataCache.on_kill_restore_health * maxHealth);
                if (iHealthRestore > 0)
                {
                    int iHealthHealed = GiveHealth(iHealthRestore);
                    dmEmitter heal = game.SpawnEmitterFromArchetype("heal_burst_emitter");
                    heal.Location = this.Location;
                    game.AddStringToLog("^3" + Name + "^7ш ̼ ľ " + iHealthHealed + "");
                }
                else
                {
                    TakeDamage(-iHealthRestore, this);
                    game.AddStringToLog("^3" + Name + "^7ɣ ȅ Ż ΅ " + (-iHealthRestore) + "");
                }
            }
            if (battleDataCache.on_kill_restore_mana != 0f)
            {
                int iManaRestore = (int)(battleDataCache.on_kill_restore_mana * maxMana);
                if (iManaRestore > 0)
                {
                    GiveMana(iManaRestore);
                    game.AddStringToLog("^3" + Name + "^7ш ̼ ľ " + iManaRestore + "");
                }
                else if (iManaRestore < 0)
                {
                    GiveMana(iManaRestore);
                    game.AddStringToLog("^3" + Name + "^7˼ Ǵ զ ࢡ "+iManaRestore * -1+"");
                }
            }
            if (battleDataCache.on_kill_restore_stam != 0f)
            {
                int iStamRestore = (int)(battleDataCache.on_kill_restore_stam * maxStamina);
                if (iStamRestore > 0)
                {
                    GiveStamina(iStamRestore);
                    game.AddStringToLog("^3" + Name + "^7ш ̼ ľ " + iStamRestore + " چ ٵ ľ \u0600 Ș ੯ ");
                }
                else if (iStamRestore < 0)
                {
                    GiveStamina(iStamRestore);
                    game.AddStringToLog("^3" + Name + "^7˼ Ǵ զ ࢡ " + iStamRestore * -1 + " چ ٵ ľ \u0600 Ș ੯ ");
                }
            }



            foreach (string strScript in battleDataCache.strOnKillTargetScripts)
            {
                string strWork = strScript;
                if (!strWork.StartsWith("dmscript_"))
                {
                    strWork = "dmscript_" + strWork;
                }

                object[] arrParams = new object[2];
                arrParams[0] = this;
                arrParams[1] = victim;

                MethodInfo mi = (typeof(dmSpecialPower)).GetMethod(strWork);
                dmSpecialPower SP = new dmSpecialPower();
                mi.Invoke(SP, arrParams);
            }
        }

        /// <summary>
        /// Virtual but should be overriden to enable item drops and xp for player.
        /// </summary>
        /// <param name="killer"></param>
        public virtual void DropTreasureAndAwardXP(dmActor killer)
        {
        }

        public virtual void ApplyFleeCondition(dmActor fearMe)
        {
            if (bIsFleeing == true)
            {
                return;
            }

            bIsFleeing = true;
            //remember who we're afraid of

            this.AddNewStatusEffect("fear", fearMe);
            actorFearFocus = fearMe;

            //don't want our guy to just stand around.. not badass fleeing if you just catch them...
            // they're going to want to run around some
            fTooCloseDistance = 10f;

            dmUtilities.theGame.AddStringToLog("^6" + Name + "");
        }

        public virtual void RemoveFleeCondition()
        {
            dmGame game = dmUtilities.theGame;

            bIsFleeing = false;
            iTicksToRemainFleeing = 0;
            actorFearFocus = null;
            dmParticleEffect killStupidFearCircle = null;
            foreach (dmParticleEffect pFear in this.anchoredEffects)
            {
                if (pFear.Name == strFearParticle)
                {
                    pFear.RemoveMeFromGame(game);
                    killStupidFearCircle = pFear;
                    break;
                }
            }
            if (killStupidFearCircle != null)
            {
                anchoredEffects.Remove(killStupidFearCircle);
            }


            game.AddStringToLog("^6" + Name + "");
        }

        public void CheckMorale(dmCreature attacker)
        {
            if (this.health <= 0) { return; }

            // for health dep.. only flee, rage if below values
            // otherwise, will ping pong between states as armor damage is taken, health is restored
            if (!bIsFleeing)
            {
                if (this.health < this.maxHealth * ((float)iFleeValue / 100f))
                {
                    ApplyFleeCondition(attacker);
                }
            }
            if (!bIsRaging)
            {
                if (this.health < this.maxHealth * ((float)iRageValue / 100f))
                {
                    ApplyRageCondition();
                }
            }
        }

        public virtual bool CanMove()
        {
            foreach (dmStatusEffect se in statusEffects)
            {
                if (!se.AllowMovement())
                {
                    return false;
                }
            }
            return true;
        }

        public bool CanAttack()
        {
            foreach (dmStatusEffect se in statusEffects)
            {
                if (!se.AllowAttack())
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// How many tries before a path determination gives up and is deemed impossible.
        /// Defaults to big and harmless except when fal are trying to move into the hero's dungeon
        /// </summary>
        /// <returns></returns>
        public virtual int MaxPathfindingTries()
        {
            //for those confined..
            if (exclusiveTerrain != null && exclusiveTerrain.Count > 0)
            {
                return 255;
            }

            //blow up for fortresses for preplanned monster behavior, were ok here..
            if (dmUtilities.theGame.theCurrentLevel is dmEnemyFortress)
            {
                return 32768;
            }

            // little higher than original setting to see if we can fix mysterious problems
            return 1024;
        }
        #endregion

        #region Raging Stats
        public virtual void ApplyRageCondition()
        {
            dmGame theGame = dmUtilities.theGame;

            if (bIsRaging == true)
            {
                return;
            }

            bIsRaging = true;

            AddNewStatusEffect("rage", this);

            theGame.AddStringToLog("^1" + Name + "");
        }

        public virtual void RemoveRageCondition()
        {
            bIsRaging = false;
            iTicksToRemainRaging = 0;
            dmParticleEffect killStupidFearCircle = null;
            foreach (dmParticleEffect pFear in this.anchoredEffects)
            {
                if (pFear.Name == strFearParticle)
                {
                    pFear.RemoveMeFromGame(dmUtilities.theGame);
                    killStupidFearCircle = pFear;
                    break;
                }
            }
            if (killStupidFearCircle != null)
            {
                anchoredEffects.Remove(killStupidFearCircle);
            }
            dmUtilities.theGame.AddStringToLog("^1" + Name + "");
        }
        #endregion

        #region Dazed Stats
        public virtual void ApplyDazedCondition()
        {
            if (this.bIsDazed == true)
            {
                return;
            }

            bIsDazed = true;
            this.AddNewStatusEffect("daze", this);

            dmUtilities.theGame.AddStringToLog("^3" + Name + "");
        }

        public virtual void RemoveDazeCondition()
        {
            bIsDazed = false;
            iTicksToRemainDazed = 0;
            dmParticleEffect killStupidFearCircle = null;
            foreach (dmParticleEffect pFear in this.anchoredEffects)
            {
                if (pFear.Name == strDazeParticle)
                {
                    pFear.RemoveMeFromGame(dmUtilities.theGame);
                    killStupidFearCircle = pFear;
                    break;
                }
            }
            if (killStupidFearCircle != null)
            {
                anchoredEffects.Remove(killStupidFearCircle);
            }
            dmUtilities.theGame.AddStringToLog("^3" + Name + "");
        }
        #endregion

        #region Pinned Stats
        public virtual void ApplyParalyzedCondition()
        {
            dmGame game = dmUtilities.theGame;

            if (this.bIsPinned == true)
            {
                return;
            }

            bIsPinned = true;
            iTicksToRemainParalyzed = dmUtilities.GetIntValue("1d6");

            dmParticleEffect newStun = game.SpawnParticle(
                game.theRenderer.GetSpriteByName("condition_paralysis"),
                (Vector2)Location,
                0f,
                -1f, // infinite duration, untill our status is over
                false,
                0f,
                ParticleEndCondition.PEC_NoEnd
            );
            newStun.Name = "paralyze_particle";
            strDazeParticle = newStun.Name;
            newStun.SetMoveStyle(ParticleMoveStyle.PMS_BobAroundPoint);
            newStun.SetAnchorActor(this, new Vector2(0.5f, -0.5f));
            newStun.SetSineInformation(0.5f, 0.1f);

            game.AddStringToLog("^3" + Name + "");
        }

        public virtual void RemoveParalyzedCondition()
        {
            bIsPinned = false;
            iTicksToRemainParalyzed = 0;
            dmGame game = dmUtilities.theGame;
            dmParticleEffect killStupidFearCircle = null;
            foreach (dmParticleEffect pFear in this.anchoredEffects)
            {
                if (pFear.Name == strDazeParticle)
                {
                    pFear.RemoveMeFromGame(game);
                    killStupidFearCircle = pFear;
                    break;
                }
            }
            if (killStupidFearCircle != null)
            {
                anchoredEffects.Remove(killStupidFearCircle);
            }
            game.AddStringToLog("^3" + Name + "");
        }

        #endregion
        #region Dungeon Wardens: Level Functions

        public virtual void PromoteToChampion(dmGame theGame, bool bGenerateName)
        {
            PromoteToChampion(theGame, bGenerateName, 0);
        }
        public virtual void PromoteToChampion(dmGame theGame, bool bGenerateName, int iSetChampLevel)
        {
            //glow emitter will recognize this and turn on glow.. otherwise this flag wont be set (or drawn) until they get revealed.  i like where its at for now tho.
            iChampionTier = 1;
            bChampionGlowEffect = true;
            glowEffectColor = new Color(255,0,0,64);
            if (bGenerateName)
            {
                if (strNameGeneration == "" || strNameGeneration == null)
                {
                    Name = "ǜ ǚ " + ArchetypeName;
                }
                else
                {
                    GenerateAndAssignName();
                }
            }
            LoadUpSpecialPowers(theGame);
        }

        public virtual void PromoteToUltraChampion(dmGame theGame, bool bGenerateName, int iSetChampLevel)
        {
            PromoteToChampion(theGame, bGenerateName, iSetChampLevel);
            glowEffectColor = new Color(96, 0, 128, 192);
            fActorDrawScale = 0.25f;
            iChampionTier = 2;

            foreach (dmPerk p in perks)
            {
                // never give someone a second ultra champion perk (for example for dragons that are zeroth-level?)
                if (p.ArchetypeName == "perk_ultra_champion")
                {
                    return;
                }
            }
            if (!Name.Contains("ɧ ť ̂ ڵ "))
            {
                Name = "^lɧ ť ̂ ڵ ^3" + Name;
            }
            AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype("perk_ultra_champion"));
        }

        public virtual string GenerateAndAssignName()
        {
            //take archetype name.. go thru the strings and capitalize the spaces.. this won't be a problem in the carry file since we have notation on the tokens but whatever..
            Name = dmUtilities.RollOnTable(strNameGeneration, 0);
            if (strNameGeneration == null || Name == null)
            {
                Name = dmUtilities.RollOnTable("critter_name_chart", 0);
            }
            char[] str = Name.ToCharArray();
            for (int i = 0; i < str.Length - 1; ++i)
            {
                if (str[i] == ' ' || str[i] == '-')
                {
                    str[i + 1] = char.ToUpperInvariant(str[i + 1]);
                }
            }

            str[0] = char.ToUpperInvariant(str[0]);
            Name = new string(str);
            return Name;
        }


        public override void AlertDoorOpen(dmDoor dmDoor, dmActor pOpener)
        {
            if (strWelcomeText != "" && strWelcomeText != null && this.iChampionTier > 0)
            {
                if (pOpener is dmHero)
                {
                    dmUtilities.AddStringToLog("ƍ ॻ ȅ ľ ^3" + this.Name + "");
                    dmDialogBox newBox = new dmDialogBox(this, strWelcomeText);
                    dmUtilities.SpawnDialogBox(newBox);
                    strWelcomeText = null;
                }
            }

            base.AlertDoorOpen(dmDoor, pOpener);
        }

        public virtual void AssignToDoors(List<dmDoor> doors, string strText)
        {
            for (int i = 0; i < doors.Count; ++i)
            {
                doors[i].actorsToAlertWhenIAmOpened.Add(this);
            }
            strWelcomeText = strText;
        }

        public virtual void OnSeeHero(dmGame theGame)
        {
            if (iChampionTier > 0)
            {
                dmUtilities.AddStringToLog("ƍ ॻ ȅ ľ ^3" + this.Name + "");

                if (strWelcomeText != "" && strWelcomeText != null)
                {
                    dmDialogBox newBox = new dmDialogBox(this, strWelcomeText);
                    dmUtilities.SpawnDialogBox(newBox);
                    strWelcomeText = null;
                }
            }
        }

        public virtual void AttackInBurst(int iBurstRadius, dmGame theGame)
        {
            int myX = Location.X;
            int myY = Location.Y;

            List<dmCreature> knockbackList = new List<dmCreature>();

            for (int i = (myX - iBurstRadius); i <= (myX + iBurstRadius); ++i)
            {
                for (int j = (myY - iBurstRadius); j <= (myY + iBurstRadius); ++j)
                {
                    if (theGame.theCurrentLevel.GetTile(i, j) == null)
                        continue;
                    foreach (dmObject obj in theGame.theCurrentLevel.GetTile(i, j).ContainedObjects())
                    {
                        if (obj is dmCreature && obj != this)
                        {
                            knockbackList.Add((dmCreature)obj);
                        }
                    }
                }
            }

            dmCreature[] knockbackCopy = new dmCreature[knockbackList.Count];
            knockbackList.CopyTo(knockbackCopy);

            foreach (dmCreature me in knockbackCopy)
            {
                dmCreature knockMe = me;
                dmUtilities.CreatureKnockback(this, knockMe, 4, 4);
            }
        }

        /// <summary>
        /// Load up all special powers..
        /// </summary>
        public virtual void LoadUpSpecialPowers(dmGame theGame)
        {
            specialPowers.Clear();

            foreach (string strArc in strPowersToLoad)
            {
                dmSpecialPower newSpQ = (dmSpecialPower)theGame.GetGenerationDataArchetype(strArc);
                if (!specialPowers.Contains(newSpQ))
                {
                    specialPowers.Add(newSpQ);
                }
            }
            
            if (this.battleDataCache != null)
            {
                foreach (string strArc in battleDataCache.strGrantedPowers)
                {
                    dmSpecialPower newSpQ = (dmSpecialPower)theGame.GetGenerationDataArchetype(strArc);
                    if (!specialPowers.Contains(newSpQ))
                    {
                        specialPowers.Add(newSpQ);
                    }
                }
            }
            
            if (iChampionTier > 0)
            {
                foreach (string strArc in strChampionOnlyPowers)
                {
                    dmSpecialPower newSpQ = (dmSpecialPower)theGame.GetGenerationDataArchetype(strArc);
                    if (!specialPowers.Contains(newSpQ))
                    {
                        specialPowers.Add(newSpQ);
                    }
                }
            }
        }

        public virtual bool TryUseChamberedSpecialPower(dmGame theGame, LocValue endLocation, dmActor targetActor, out int iAPCost)
        {
            iAPCost = 0;
            if (chamberedSpecialPower == null)
            {
                return false;
            }

            if ( ((chamberedSpecialPower.tileTargetFlags & (int)EPowerTileTargetFlags.PTT_NON_EMPTY_TILE) != 0 &&
                targetActor == null) )
            {
                bool bBreakQ = false;
                if (theGame.theCurrentLevel == null)
                {
                    bBreakQ = true;
                }

                // break targeting flags
                WorldTile theTile = theGame.theCurrentLevel.GetTile(endLocation);
                if (theTile == null || theTile.IsEmpty())
                {
                    bBreakQ = true;
                }
                if (bBreakQ)
                {
                    theGame.AddStringToLog("^1" + chamberedSpecialPower.strPowerName + "");
                    chamberedSpecialPower = null;
                    powerImCasting = null;
                    return false;
                }
            }

            if (chamberedSpecialPower.iCastingTime > 0 &&
                chamberedSpecialPower.iRoundsSpentCasting < chamberedSpecialPower.iCastingTime)
            {
                chamberedStartLoc = Location;
                chamberedEndLoc = targetActor == null ? endLocation : targetActor.Location;
                chamberedTargetActor = targetActor;
                powerImCasting = chamberedSpecialPower;

                iAPCost = 100;
                if (chamberedSpecialPower.strScriptOnBeginChanneling != null && chamberedSpecialPower.strScriptOnBeginChanneling != "")
                {
                    object[] arr = new object[3];
                    arr[0] = this;
                    arr[1] = Location;
                    arr[2] = endLocation;
                    MethodInfo mi = (typeof(dmSpecialPower)).GetMethod(chamberedSpecialPower.strScriptOnBeginChanneling);
                    mi.Invoke(chamberedSpecialPower, arr);
                }
                return false;
            }
            else
            {
                //close circuit, can cast multple times a round (multi claw comes to mind)
                chamberedSpecialPower.iRoundsSpentCasting = 0;
                LocValue endLoc = targetActor == null ? endLocation : targetActor.Location;

                bool bSuccessful = chamberedSpecialPower.LaunchSpecialPower(this, Location, endLoc, theGame);
                if (bSuccessful)
                {
                    iAPCost = 100;
                }
                powerImCasting = null;
                chamberedTargetActor = null;

                if (chamberedConsumable != null)
                {
                    if ((enabledClassFeatures & (int)ClassFeatures.PERK_MAD_THIRSTY) != 0 && chamberedConsumable.itemType == "potion")
                    {
                        if (bSuccessful)
                        {
                            iAPCost = 0;
                            string thirstyText = "^5" + Name + "";
                            if (dmUtilities.RandomInt() % 10 < 1)
                            {
                                thirstyText += "ćĊ Ԙ ͂ ੯ ";
                            }
                            else
                            {
                                thirstyText += "!";
                            }
                        }
                    }
                    chamberedConsumable.iUsesRemaining--;
                    dmGazetteer.IdentifyMe(chamberedConsumable.Name);
                    if (chamberedConsumable.iUsesRemaining <= 0)
                    {
                        chamberedConsumable.RemoveMeFromGame(theGame);
                    }
                }
                else
                {
                    if (bSuccessful)
                    {
                        chamberedSpecialPower.PayForPower(this);
                    }
                       
                }
                chamberedSpecialPower = null;
                return bSuccessful;
            }
        }

        /// <summary>
        /// Damage Handling
        /// </summary>
        /// <param name="attacker"></param>
        public virtual void DamagedBy(dmActor attacker)
        {
            if (attacker is dmCreature)
            {
                CheckMorale((dmCreature)attacker);
            }
        }

        public string GetBonusStatusEffectDamageFromStats()
        {
            int iBonusDie = (iLevel / 2)+1;
            return iBonusDie.ToString() +"d"+ (currentStats[(int)CharacterStat.SCI]/4).ToString();
        }

        public virtual bool HasStatusEffect(string strEffect)
        {
            foreach (dmStatusEffect se in statusEffects)
            {
                if (se.ArchetypeName == strEffect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds an already spawned status effect with the given inflictor
        /// </summary>
        /// <param name="effect"></param>
        /// <param name="inflictor"></param>
        public virtual dmStatusEffect AddNewStatusEffect(dmStatusEffect effect, dmCreature inflictor)
        {
            effect.iInflictorId = inflictor.m_id;
            effect.inflictor = inflictor; // hackery remove this
            return AddStatusEffect(effect);
        }

        /// <summary>
        /// Probably the only good way to add a status effect
        /// </summary>
        /// <param name="strStatusEffectName"></param>
        /// <param name="inflictor"></param>
        public virtual dmStatusEffect AddNewStatusEffect(string strStatusEffectName, dmCreature inflictor)
        {
            dmGame game = dmUtilities.theGame;
            dmStatusEffect newStatusEffect = game.SpawnStatusEffectFromArchetype(strStatusEffectName);
            if (newStatusEffect != null)
            {
                newStatusEffect.iInflictorId = inflictor.m_id;
                newStatusEffect.inflictor = inflictor;

                if (newStatusEffect.iDuration != 0 && inflictor != this)
                {
                    newStatusEffect.iDuration += (int)inflictor.GetScienceEffectIncrease();
                    if (newStatusEffect.iDuration < 1)
                    {
                        newStatusEffect.iDuration = 1;
                    }
                }

                if (newStatusEffect.strDamagePerTurn != "" && newStatusEffect.strDamagePerTurn != null && inflictor != this)
                {
                    newStatusEffect.strDamagePerTurn = newStatusEffect.strDamagePerTurn + "+" + ((int)(inflictor.GetScienceEffectIncrease() * 1)) + "d3";
                }
            }
            
            if (newStatusEffect != null)
            {
                AddStatusEffect(newStatusEffect);
            }
            else
            {
                game.AddStringToConsole(""+strStatusEffectName);
            }
            return newStatusEffect;
        }

        public virtual dmStatusEffect AddNewStatusEffect(string strStatusEffectName, dmActor inflictor)
        {
            if (inflictor is dmCreature)
            {
                return AddNewStatusEffect(strStatusEffectName, (dmCreature)inflictor);
            }
            else
            {
                dmGame game = dmUtilities.theGame;
                dmStatusEffect newStatusEffect = game.SpawnStatusEffectFromArchetype(strStatusEffectName);
                if (newStatusEffect == null)
                {
                    game.AddStringToConsole("" + strStatusEffectName);
                }
                else
                {
                    AddStatusEffect(newStatusEffect);
                }
                return newStatusEffect;
            }
        }
 
        /// <summary>
        /// Checks for stackable effects and preforms the necessary actions to accomodate the current status effect
        /// </summary>
        /// <param name="newStatusEffect"></param>
        private dmStatusEffect AddStatusEffect(dmStatusEffect newStatusEffect)
        {
            int iNumberOfDamageClauses = 0;

            if (newStatusEffect.RecurringDamage != null)
            {
                List<dmDamageModifier> pSE = newStatusEffect.RecurringDamage;
                iNumberOfDamageClauses = pSE.Count;
                if (iNumberOfDamageClauses > 0)
                {
                    foreach (dmDamageModifier dmg in pSE)
                    {
                        int iAbsorb = 0;
                        int iReduce = 0;

                        DamageData dmpCopy = dmg.GetModifiedDamage(0);
                        int dmpTotal = CalculateCombatDamage(dmpCopy, newStatusEffect.inflictor, 0, ref iAbsorb, ref iReduce);
                        if (dmpTotal <= 0)
                        {
                            --iNumberOfDamageClauses;
                        }
                    }

                    if (iNumberOfDamageClauses == 0)
                    {
                        dmUtilities.theGame.AddStringToLog("^3" + Name + "^7Ҭ ң ^5" + newStatusEffect.inflictor.Name + "");
                        newStatusEffect.bRemove = true;
                        newStatusEffect.iDurationRemaining = 0;
                        return null;
                    }
                }
            }
                dmStatusEffect matchingStatusEffect = statusEffects.Find(s => s.ArchetypeName == newStatusEffect.ArchetypeName);
                if (matchingStatusEffect != null)
                {
                    // its already on the dude, but maybe the new status effect stacks
                    if (matchingStatusEffect.bStackable)
                    {
                        matchingStatusEffect.NotifyStacked(newStatusEffect);
                    }
                    else // doesnt stack, replace
                    {
                        //cancel old status effect, because we don't stack..
                        statusEffects.Remove(matchingStatusEffect);
                        matchingStatusEffect.NotifyRemoved(true);

                        statusEffects.Add(newStatusEffect);
                        newStatusEffect.NotifyAdded(this);
                    }
                }
                else // doesnt have the status effect already
                {
                    statusEffects.Add(newStatusEffect);
                    newStatusEffect.NotifyAdded(this);
                }
                statusEffects.Sort(myStatusEffectSorter);
                ApplyConditionTextForEffectRightNow(newStatusEffect);
                DirtyBattleCache();

                return newStatusEffect;
        }

        public void RemoveStatusEffect(dmStatusEffect killStatusEffect)
        {
            statusEffects.Remove(killStatusEffect);
            killStatusEffect.NotifyRemoved(false);
            
            //if we dont do this, weird results where we target with DefeatParry and keep DefeatParry stat
            DirtyBattleCache();
            
            RecalculateStats();
            statusEffects.Sort(myStatusEffectSorter);
        }


        public string GetBestMastery()
        {
            string mastKey = null;
            int priorScore = 0;

            foreach (dmMastery dm in masteries)
            {
                if (dm.ArchetypeName == "mastery_armor" ||
                    dm.ArchetypeName == "mastery_shieldcraft" ||
                    dm.ArchetypeName == "mastery_weapons" ||
                    dm.ArchetypeName == "mastery_bows")
                {
                    continue;
                }
                if (dm.iPointsSpentByPlayer > priorScore)
                {
                    mastKey = dm.ArchetypeName;
                    priorScore = dm.iPointsSpentByPlayer;
                }
                else if (dm.iPointsSpentByPlayer == priorScore)
                {
                    // existing school wins unless random (chance to be rolled is 1 in 2)
                    if (dmUtilities.RollDice("1d6") > 3)
                    {
                        mastKey = dm.ArchetypeName;
                        priorScore = dm.iPointsSpentByPlayer;
                    }
                }
            }

            return mastKey;
        }


        public dmItem GetItemForSlot(ESlot slotID)
        {
            dmItem item = equippedItems[(int)slotID];
            return item;
        }

        /// <summary>
        /// Recalculates the current stat snapshot and the battleDataCache values
        /// </summary>
        public override void RecalculateStats()
        {
            for (int iStat = 0; iStat < (int)CharacterStat.MAX; ++iStat)
            {
                currentStats[iStat] = baseStats[iStat];

                foreach (dmPerk p in perks)
                {
                    currentStats[iStat] += p.statModifiers[iStat];
                }

                foreach (dmStatusEffect se in statusEffects)
                {
                    if (this is dmHero)
                    {
                        currentStats[iStat] += se.statModifiers[iStat] + (int)(se.statModifiers[iStat] * GetScienceEffectIncrease());
                    }
                    else
                    {
                        currentStats[iStat] += se.statModifiers[iStat];
                    }
                }

                foreach (dmItem item in inventoryList)
                {
                    if (item.bEquipped == false)
                    {
                        continue;
                    }

                    foreach (dmMagicModifier mm in item.magicModifiers)
                    {
                        currentStats[iStat] += mm.statModifiers[iStat];
                    }
                }
            }

            RecalculateAndCacheCombatStats();
            //call regardless in case there are any conditions that let us peek at spell power and use stats (magic mastery/staff of horror)

            #region Health and Magic
            int iMaxHealth = 0;

            int iHDM = currentStats[(int)CharacterStat.STREN];
            if (iHDM > 8)
            {
                iMaxHealth = 16;
                iHDM -= 8;
            }
            else
            {
                iMaxHealth = iHDM * 2;
                iMaxHealth -= iHDM;
            }

            if (iHDM > 12)
            {
                iMaxHealth += 16;
                iHDM -= 12;
            }
            else if (iHDM > 0)
            {
                iMaxHealth += iHDM / 2;
            }

            if (iHDM != 0)
            {
                iMaxHealth += iHDM / 3;
            }

            maxHealth = iMaxHealth;
            maxHealth += baseHealth;
            maxHealth += battleDataCache.iBaseHealthBonus;

            float fLevelHealthScalar = 1.1f;
            if (iLevel > 1)
            {
                for (int i = 1; i <= iLevel; ++i)
                {
                    maxHealth += (int)((currentStats[(int)CharacterStat.STREN] * 0.4f) * fLevelHealthScalar);

                    fLevelHealthScalar += 0.2f;
                }
            }


            if (battleDataCache.fBaseHealthIncrease != 0)
            {
                int healthFlatten = (int)(battleDataCache.fBaseHealthIncrease * maxHealth);
                if (battleDataCache.fBaseHealthIncrease > 0)
                {
                    healthFlatten = Math.Max(healthFlatten, 1);
                }
                else if (battleDataCache.fBaseHealthIncrease < 0)
                {
                    healthFlatten = Math.Min(healthFlatten, -1);
                }
                maxHealth += healthFlatten;
            }
            if (health > maxHealth)
            {
                health = maxHealth;
            }


            maxStamina = (int)GetStaminaValueForLevelAndStats(
                currentStats[(int)CharacterStat.FOOM],
                currentStats[(int)CharacterStat.STREN],
                iLevel);


            if (stamina > maxStamina)
            {
                stamina = maxStamina;
            }

            int iManaLevel = 0;

            // pure caster formula
            iManaLevel += (enabledClassFeatures & (int)ClassFeatures.PERK_MAGECRAFT_AND_MANY_FORMS) > 0 ? 1 : 0;
            
            iManaLevel += (enabledClassFeatures & (int)ClassFeatures.PERK_DUALCASTER_BUT_I_SEE_DEAD_PEOPLE) > 0 ? 1 : 0;

            if (iManaLevel > 0)
            {
                if (iManaLevel == 1)
                {
                    maxMana = (int)GetManaValueForLevelAndFoom(currentStats[(int)CharacterStat.FOOM], iLevel);

                    if (maxMana < 5)
                    {
                        maxMana = 5;
                    }
                }
                else if(iManaLevel == 2)
                {
                    int iBase = (int)GetManaValueForLevelAndFoom(currentStats[(int)CharacterStat.FOOM], iLevel);
                    maxMana = iBase + (iBase / 5); // 20% more than the singles

                    if (maxMana < 8)
                    {
                        maxMana = 8;
                    }
                }
                if (mana > maxMana)
                {
                    mana = maxMana;
                }
            }
            else
            {
                maxMana = 0;
            }
            #endregion

            #region Ire
            if ((enabledClassFeatures & (int)ClassFeatures.PERK_HEAR_MY_IRE) > 0)
            {
                maxIre = 100;
            }
            else
            {
                maxIre = 0;
            }
            #endregion
            iMaxDeadpulses = 5;
        }

        public float GetManaValueForLevelAndFoom(int foomVal, int iLevel)
        {
            if (iLevel == 1)
            {
                return 5;
            }
            float foomcalc = 0f;

            float foomStart = (float)(foomVal * 0.25f);
            foomcalc = foomStart;
            if (iLevel > 1)
            {
                float fLevelScalar = 1.1f;

                for (int i = 1; i <= iLevel; ++i)
                {
                    foomcalc += foomStart  * fLevelScalar;

                    fLevelScalar += 0.2f;
                }
            }
            return foomcalc;
        }

        public float GetStaminaValueForLevelAndStats(int foomVal, int stremfVal, int iLevel)
        {
            float strfcalc = 0f;

            float strfStart = (float)((stremfVal * 0.5f) + foomVal);
            strfcalc = strfStart;
            if (iLevel > 1)
            {
                strfcalc += strfStart * 0.3f * (iLevel * 1.2f);
            }
            return strfcalc;
        }

        public virtual float GetScienceDefenseDuration()
        {
            float sciBelow10 = ((float)currentStats[(int)CharacterStat.SCI] - 10f);
            float flatDig = sciBelow10 * .333f;
            return flatDig;
        }

        public virtual float GetScienceOffenseDuration()
        {
            float sciBelow10 = ((float)currentStats[(int)CharacterStat.SCI] - 10f);
            float flatDig = sciBelow10 * .25f;
            return flatDig;
        }

        public virtual float GetScienceEffectIncrease()
        {
            float sciBelow10 = ((float)currentStats[(int)CharacterStat.SCI] - 10f);
            float perc = sciBelow10 * 0.25f;
            return perc;
        }

        public virtual float GetScienceEffectDecrease()
        {
            float sciBelow10 = ((float)currentStats[(int)CharacterStat.SCI] - 10f);
            float perc = sciBelow10 * 0.25f;
            return perc;
        }

        /// <summary>
        /// Used mostly by focus and coat bonuses
        /// </summary>
        /// <returns></returns>
        public int GetScienceDeltaFromBaseline()
        {
            return currentStats[(int)CharacterStat.SCI] - 12;
        }

        #region Perk: Master of Armor

        public bool IsWearingSetOfThisArmorType(ItemInformation armorType, ref bool bCanUseArmorPowersOfThisType, out int iNumberEquipped)
        {
            iNumberEquipped = 0;
            ulong[] armorItems = new ulong[4];
            armorItems[0] = GetItemInfoForEquippedItem(ESlot.ES_Shoulders);
            armorItems[1] = GetItemInfoForEquippedItem(ESlot.ES_Chest);
            armorItems[2] = GetItemInfoForEquippedItem(ESlot.ES_Pants);
            armorItems[3] = GetItemInfoForEquippedItem(ESlot.ES_Boots);
            bCanUseArmorPowersOfThisType = (armorItems[1] & (ulong)armorType) != 0;
            for (int i = 0; i < 4; ++i)
            {
                if ((armorItems[i] & (ulong)armorType) != 0)
                {
                    iNumberEquipped += 1;
                }
                else if (armorItems[i] != 0)
                {
                    bCanUseArmorPowersOfThisType = false;
                }
            }

            return iNumberEquipped == 4;
        }
        private ulong GetItemInfoForEquippedItem(ESlot slot)
        {
            if (equippedItems[(int)slot] == null)
            {
                return 0;
            }
            return equippedItems[(int)slot].itemInfoFlags;
        }
        #endregion


        /// <summary>
        /// Used to establish the base stats of a characters creature.
        /// Also sets the base maxhealth, maxstamina, and maxmana)
        /// Should be calld after members are set. (Default or those loaded by save file)
        /// </summary>
        /// <param name="selectedStatsFromMenu"></param>
        public void AssignBaseStats(int[] selectedStatsFromMenu)
        {
            for (int i = 0; i < (int)CharacterStat.MAX; ++i)
            {
                baseStats[i] = selectedStatsFromMenu[i];
            }
            RecalculateStats();
        }

        public void AssignBaseStat(CharacterStat stat, int value)
        {
            baseStats[(int)stat] = value;
            RecalculateStats();
        }

        public void AssignPerk(dmPerk newPerk)
        {
            dmPerk oldPerk = null;
            foreach (dmPerk p in perks)
            {
                if (p.Name == newPerk.Name)
                {
                    oldPerk = p;
                }
            }
            perks.Remove(oldPerk);
            dmPerk activePerk = dmGazetteer.GetPerk(newPerk);

            perks.Add(activePerk);
            RecalculateBecauseOfPerkChange();
            DirtyBattleCache();
        }

        public void RecalculateBecauseOfPerkChange()
        {
            dmGame game = dmUtilities.theGame;

            proficientEquippableTypes = 0;
            LoadUpSpecialPowers(game);
            #region Format Hotkeys for next frame
            for (int i = 0; i < 10; ++i)
            {
                dmSpecialPower sp = null;
                foreach (dmSpecialPower wer in specialPowers)
                {
                    if (wer.ArchetypeName == dmGazetteer.PowerHotkeys[i])
                    {
                        sp = wer;
                        break;
                    }
                }
                if (sp != null)
                {
                    sp.iKeyBind = i + 1;
                }
            }
            #endregion
            DirtyBattleCache();
        }

        /// <summary>
        /// Sets character starting perks based upon the Game.CharacterClasses list
        /// </summary>
        public virtual void SetBasePerksFromCharacterClass(dmGame theGame)
        {
            if (strCharacterClassArch == null || strCharacterClassArch == "class_dungeonmans")
            {
                dmHero hero = (dmHero)this;
                hero.iUnspentMasteryPoints = 5;
                this.strCharacterClassArch = "class_dungeonmans";
                return;
            }

            dmCharacterClass thisClass = (dmCharacterClass)theGame.GetGameSystemDataArchetype(strCharacterClassArch);
            foreach (ClassStartingMastery sm in thisClass.startingMasteries)
            {
                dmMastery m = (dmMastery)theGame.GetGameSystemDataArchetype(sm.strClass);
                if (!masteries.Contains(m))
                {
                    m.iPointsSpentByPlayer = sm.iRanks;
                    masteries.Add(m);
                }
            }

            foreach (dmMastery m in masteries)
            {
                m.iMasteryLevel = m.iPointsSpentByPlayer;
                m.SetMasteryInfo(theGame);
                if (m.iMasteryLevel > 0)
                {
                    AssignPerk((dmPerk)theGame.GetGameSystemDataArchetype(m.perkList[m.iMasteryLevel - 1]));
                }
            }
            RecalculateBecauseOfPerkChange();
            RecalculateStats();
        }

        /// <summary>
        /// Displays what powers are useable
        /// </summary>
        /// <returns></returns>
        public virtual List<dmSpecialPower> GetUsablePowers()
        {
            dmGame game = dmUtilities.theGame;
            List<dmSpecialPower> powers = new List<dmSpecialPower>();
            foreach (dmSpecialPower sp in specialPowers)
            {
                if ((sp.requiredWeapon & this.currentEquipped) != sp.requiredWeapon)
                {
                    continue;
                }
                if (sp.requiredArmor != 0)
                {
                    int iJunk;
                    bool bUsingArmorOfSameType = false;
                    IsWearingSetOfThisArmorType((ItemInformation)sp.requiredArmor, ref bUsingArmorOfSameType, out iJunk);
                    if (!bUsingArmorOfSameType)
                    {
                        continue;
                    }
                }
                powers.Add(sp);
            }
            foreach (string strPower in battleDataCache.strGrantedPowers)
            {
                dmSpecialPower special = (dmSpecialPower)game.GetGenerationDataArchetype(strPower);
                powers.Add(special);
            }
            return powers;
        }

        /// <summary>
        /// Changes future interface renders
        /// </summary>
        public virtual void RecalculateCurrentEquippedFlag()
        {
            currentEquipped = 0;

            foreach (dmItem item in inventoryList)
            {
                if (item is dmEquippable)
                {
                    dmEquippable equipped = (dmEquippable)item;
                    if (equipped.bEquipped)
                    {
                        currentEquipped |= equipped.itemInfoFlags;
                    }
                }
            }

            if (equippedItems[(int)ESlot.ES_RightHand] != null && equippedItems[(int)ESlot.ES_RightHand] is dmWeapon &&
                equippedItems[(int)ESlot.ES_LeftHand] != null && equippedItems[(int)ESlot.ES_LeftHand] is dmWeapon)
            {
                currentEquipped |= (ulong)ItemInformation.PERK_REQUIRED_DUAL_WIELD;
            }

            CalculateSetBonuses();

            DirtyBattleCache();
        }

        public virtual string GetDefaultAttackSound()
        {
            return strAttackSfx;
        }

        public override int GetStatusEffectBonus()
        {
            int sci = currentStats[(int)CharacterStat.SCI];
            sci -= 10;
            return (int)(sci * 1.25f);
        }

        public void IdentifyEntireInventory()
        {
            dmGame game = dmUtilities.theGame;
            foreach (dmItem it in inventoryList)
            {
		string un = it.unidName;
                if (it is dmConsumable)
                {
                    dmGazetteer.IdentifyMe(it.Name);
                }
                else
                if (!it.bIsIdentified)
                {
                    it.bIsIdentified = true;

                    if (un != null && un != "")
                    {
                        game.AddStringToLog("^5" + un + "" + it.GetName() + "^7!");
                    }
                    else
                    {
                        game.AddStringToLog("^5" + it.Name + "" + it.GetName() + "^7!");
                    }
                }
            }
        }

        public void AddItemToInventoryViaUI(dmItem item)
        {
            AddItemToInventoryList(item);
        }

        /// <summary>
        /// Used in initial character inventory setup.
        /// </summary>
        /// <param name="item"></param>
        public void GiveItemToCharacter(dmItem item)
        {
            bool bGazetteered = false;
            bool bGaveSpideySense = false;

            if (item == null)
            {
                return;
            }

            // give spidey sense randomly based upon score in academy.. poor improve can be 1-5%.. 100% spideymode can be 30-40%?
            // also, if you have advanced library, you automatically spidey sense takes off when you pick up un-identified things

            if (!item.bIsIdentified && (enabledClassFeatures & (int)ClassFeatures.PERK_SPIDEY_SENSE) != 0)
            {
                dmGazetteer.IdentifyMe(item.Name);
                item.bIsIdentified = true;
                bGazetteered = true;

            }

            //give spidey sense if you've got one dangerous item
            if (!item.bIsIdentified && !dmGazetteer.AmISpideySensedYet(item.Name))
            {
                if (!item.bIsIdentified && item.bDangerousItem)
                {
                    float fResult = dmGazetteer.GetSpideySenseBasedOnAcademyLibrary();
                    if (dmUtilities.RandomDouble() <= fResult)
                    {
                        dmGazetteer.SpideySenseMe(item.Name);
                        bGaveSpideySense = true;
                    }
                }
            }

            if (item.OnPickedUp(this))
            {
                item.bNewItem = true;
                AddItemToInventoryList(item);
                if (bGazetteered)
                {
                    dmUtilities.theGame.AddStringToLog(this.Name + "" + item.GetName());
                }
                else if (bGaveSpideySense)
                {
                    dmUtilities.theGame.AddStringToLog(this.Name + " Ӄ छ " + item.GetName() + "");
                }
                else
                {
                    dmUtilities.theGame.AddStringToLog(this.Name + " Ӄ छ " + item.GetName());
                }
            }
        }

        /// <summary>
        /// Used by dungeon man, to detect hidden traps, doors, statues.. KNOW HOW UNLOCKED AND GAZETTEERED  a monster is, by know his traps.. or really his doors
        /// If they're gazetteered, We can always just processing his exclusive terrain on the square against  
        /// </summary>
        /// <returns></returns>
        public int GetDungeonSenseScore()
        {
            int iResult = 0;
            iResult += this.currentStats[(int)CharacterStat.SCI];
            if ((enabledClassFeatures & (int)ClassFeatures.PERK_KNOW_THY_DUNGEON) != 0)
            {
                iResult += 30;
            }

            //minimum 3 points per level
            int iAddFromAcademy = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY) * 3;
            if (iAddFromAcademy > 30)
            {
                iAddFromAcademy = 30;
            }
            iResult += iAddFromAcademy;
            return iResult;
        }

        public bool HasHammerOfType(string strRequiredMM)
        {
            foreach (dmItem item in inventoryList)
            {
                if (item is dmUpgradeHammer)
                {
                    dmUpgradeHammer pHammer = item as dmUpgradeHammer;
                    if (pHammer.strMagicModifierArcToApply == strRequiredMM)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool RemoveHammerFromInventory(string strRequiredMM, bool bAndDestroy)
        {
            dmUpgradeHammer newHam = null;
            foreach (dmItem item in inventoryList)
            {
                if (item is dmUpgradeHammer)
                {
                    dmUpgradeHammer pHammer = item as dmUpgradeHammer;
                    if (pHammer.strMagicModifierArcToApply == strRequiredMM)
                    {
                        newHam = pHammer;
                        break;
                    }
                }
            }

            if (newHam != null)
            {
                RemoveItemFromInventory(newHam, bAndDestroy);
                return true;
            }

            return false;
        }

        public int GetItemQuantity(string strArchName)
        {
            int count = 0;
            foreach (dmItem item in inventoryList)
            {
                if (item.ArchetypeName == strArchName)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Gives or removes an item of strArchName type until the goal amount is reached
        /// </summary>
        /// <param name="strArchName"></param>
        /// <param name="iGoalAmount"></param>
        /// <returns>Number of items gained or lost</returns>
        public int SetItemQuantity(string strArchName, int iGoalAmount)
        {
            int iCurrent = GetItemQuantity(strArchName);
            dmGame game = dmUtilities.theGame;
            
            string sWhat = "";
            if (iCurrent == iGoalAmount)
            {
                return 0;
            }
            else if (iCurrent < iGoalAmount)
            {
                int iDelta = iGoalAmount - iCurrent;

                for (int i = 0 ; i < iDelta; ++i)
                {
                    dmItem itmNew = game.SpawnItemFromArchetype(strArchName);
                    if (itmNew.OnPickedUp(this))
                    {
                        AddItemToInventoryList(itmNew);
                        sWhat = itmNew.GetName();
                    }
                }
                game.AddStringToLog(Name + " got " + iDelta + " " + dmUtilities.Pluralize(sWhat, iDelta));
                return iDelta;
            }
            else
            {
                int iDelta = iCurrent - iGoalAmount;
                for (int i = 0; i < iDelta; ++i)
                {
                    dmItem itmRemove = RemoveItemFromInventory(strArchName, true);
                    sWhat = itmRemove.GetName();
                }
                game.AddStringToLog(Name + " lost " + iDelta + " " + dmUtilities.Pluralize(sWhat, iDelta));
                return iDelta;
            }
        }

        public dmItem RemoveItemFromInventory(string strArchetypeName, bool bAndDestroy)
        {
            dmItem removeMe = null;
            foreach (dmItem item in inventoryList)
            {
                if (item.ArchetypeName == strArchetypeName)
                {
                    removeMe = item;
                    break;
                }
            }

            return RemoveItemFromInventory(removeMe, bAndDestroy);
        }

        /// <summary>
        /// Generally used by inventory UI.  Removes Item from inventory and all creature references to it. vaporizes it upon request from UI.
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="bAndDestroy"></param>
        /// <returns></returns>
        public dmItem RemoveItemFromInventory(dmItem targetItem, bool bAndDestroy = false)
        {
            if (this is dmHero) { dmArmory.DirtyHeroVaultCache(); }
            // and the inventory 
            if (targetItem != null)
            {
                inventoryList.Remove(targetItem);
            }

            // remove from slots
            for (int i = 0; i < (int)ESlot.NUM_ESLOTS; ++i)
            {
                if (equippedItems[i] == targetItem)
                {
                    RemoveItemFromSlot((ESlot)i, dmUtilities.theGame, true, true);
                }
            }

            if (bAndDestroy && targetItem != null)
            {
                targetItem.RemoveMeFromGame(dmUtilities.theGame);
            }

            return targetItem;
        }

        /// <summary>
        /// Generally used by inventory UI.  Removes Item from inventory and all creature references to it. vaporizes it upon request from UI.
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="bAndDestroy"></param>
        /// <returns></returns>
        public dmItem RemoveItemByID(int itemID, bool bAndDestroy)
        {
            dmItem removeMe = null;
            foreach (dmItem item in inventoryList)
            {
                if (item.m_id == itemID)
                {
                    removeMe = item;
                    break;
                }
            }

            if (removeMe != null)
            {
                RemoveItemFromInventory(removeMe, bAndDestroy);
            }
            return removeMe;
        }

        public dmItem GetItemByID(int itemID)
        {
            foreach (dmItem item in inventoryList)
            {
                if (item.m_id == itemID)
                {
                    return item;
                }
            }

            return null;
        }

        public dmItem GetItemInInventoryOfThisArchetype(string strArchetype)
        {
            foreach (dmItem item in inventoryList)
            {
                if (item.ArchetypeName == strArchetype)
                {
                    return item;
                }
            }
            return null;
        }

        public virtual void SetNewAllegiance(string newAllegiance)
        {
            strMyAllegiance = newAllegiance;
            myAllegiance = dmGazetteer.GetAlleigance(strMyAllegiance);
        }

        public virtual bool IsFriendOf(string _allegiance)
        {
            if (myAllegiance == null)
            {
                return false;
            }

            if (myAllegiance.ArchetypeName == _allegiance)
            {
                return true;
            }

            if (myAllegiance.friendlies.Contains(_allegiance))
            {
                return true;
            }
            return false;
        }

        public virtual bool IsNeutralTowards(string _allegiance)
        {
            if (myAllegiance == null)
            {
                return false;
            }
            return myAllegiance.neutral.Contains(_allegiance);
        }

        public virtual bool IsEnemyOf(string _allegiance)
        {
            if (myAllegiance == null)
            {
                return true;
            }
            return myAllegiance.enemies.Contains(_allegiance);
        }

        public void ApplyOnHitEffects(dmCreature defender, dmWeapon usedWeapon, int iDamageDealtToDefender)
        {
            // handle on hit things like vorpal, status effects, flaming
            int iEeVampHealth = 0;
            int iEeVampMana = 0;
            int iEeVampStam = 0;

            foreach (dmPerk p in perks)
            {
                if (p.statusEffectsAppliedOnCreaturesWeHit != null)
                {
                    foreach (KeyValuePair<string, int> kvp in p.statusEffectsAppliedOnCreaturesWeHit)
                    {
                        if (dmUtilities.RollDice("1d100") < kvp.Value)
                        {
                            defender.AddNewStatusEffect(kvp.Key, this);
                        }
                    }
                }
            }
            #region equipment

            List<dmMagicModifier> alreadyAdd = new List<dmMagicModifier>();
            foreach (dmEquippable item in equippedItems)
            {
                if (item != null)
                {
                    if (item is dmWeapon == false || item == usedWeapon)
                    {
                        foreach (dmMagicModifier mm in item.magicModifiers)
                        {
                            if (!alreadyAdd.Contains(mm))
                            {
                                alreadyAdd.Add(mm);
                            }
                        }
                    }
                }
            }
            foreach (dmMagicModifier mm in alreadyAdd)
            {
                foreach (KeyValuePair<string, int> kvp in mm.statusEffectsAppliedOnCreaturesWeHit)
                {
                    if (dmUtilities.RollDice("1d100") < kvp.Value)
                    {
                        defender.AddNewStatusEffect(kvp.Key, this);
                    }
                }
            }
            #endregion
            dmGame game = dmUtilities.theGame;



            if (battleDataCache.on_hit_vamp_health > 0)
            {
                iEeVampHealth = (int)System.Math.Max((battleDataCache.on_hit_vamp_health * iDamageDealtToDefender), 1);
            }

            if (battleDataCache.on_hit_gain_ire > 0)
            {
                GiveIre(battleDataCache.on_hit_gain_ire);
            }

            int iEeStamDrain = 0;
            if (battleDataCache.on_hit_vamp_stam > 0)
            {
                iEeStamDrain = (int)System.Math.Max((battleDataCache.on_hit_vamp_stam * iDamageDealtToDefender), 1);
            }
            int iStamStolen = defender.StealStamina(iEeStamDrain);

            int iEeManaDrain = 0;
            if (battleDataCache.on_hit_vamp_mana > 0)
            {
                iEeManaDrain = (int)System.Math.Max((battleDataCache.on_hit_vamp_mana * iDamageDealtToDefender), 1);
            }
            int iManaStolen = defender.StealMana(iEeManaDrain);
            //hookup to the game
            if (iEeVampHealth > 0)
            {
                GiveHealth(iEeVampHealth);
                game.AddStringToLog(Name + " Ư ɢ ^2" + iEeVampHealth + " ۍ ʣ ć^7");
            }
            else if(iEeVampHealth < 0)
            {
                TakeDamage(iEeVampHealth, defender);
                if (this is dmHero)
                {
                    game.AddStringToConsole(Name + " ɣ ȅ ^1Ż ΅ " + iEeVampHealth + "");
                }
                else
                {
                    game.AddStringToConsole(Name + " ɣ ȅ ^1Ż ΅ " + iEeVampHealth + "");
                }
            }
            iManaStolen = GiveMana(iManaStolen);
            if (iManaStolen != 0)
            {
                game.AddStringToLog(Name + " Ư ɢ ^2" + iManaStolen + " \u0600 Ș ć^7");
            }

            iStamStolen = GiveStamina(iStamStolen);
            if (iStamStolen != 0)
            {
                game.AddStringToLog(Name + " Ư ɢ ^2" + iStamStolen + " ߭ Ș ć^7");
            }

            fTimerTillOOC = 10f;
        }

        public virtual int StealStamina(int iStealAmount)
        {
            stamina -= iStealAmount;
            if (stamina < 0)
            {
                stamina = 0;
            }
            return iStealAmount;
        }

        public virtual int StealMana(int iStealAmount)
        {
            mana -= iStealAmount;
            if (mana < 0) 
            {
                mana = 0;
            }
            return iStealAmount;
        }


        public bool HasDeadpulses()
        {
            return (enabledClassFeatures & (int)ClassFeatures.PERK_GATHER_DEADPULSE) != 0 ? true : false;
        }

        public int GetDeadpulses()
        {
            return iDeadpulses;
        }

        public int GetMaxDeadpulses()
        {
            return iMaxDeadpulses;
        }

        public int SetDeadpulses(int iNewValue)
        {
            iDeadpulses = Math.Max(0,Math.Min(iMaxDeadpulses, iNewValue));
            return iDeadpulses;
        }

        public int ChangeDeadpulses(int iDelta)
        {
            int iNewCt = iDeadpulses;
            iDeadpulses += iDelta;
            if (iDeadpulses > iMaxDeadpulses)
            {
                iDeadpulses = iMaxDeadpulses;
            }
            else if (iDeadpulses < 0)
            {
                iDeadpulses = 0;
            }

            if (iDeadpulses < iNewCt)
            {
                if ((enabledClassFeatures & (int)ClassFeatures.PERK_DEADPULSE_BEING) != 0)
                {
                    dmEmitter dpe = dmUtilities.theGame.SpawnEmitterFromArchetype("deadpulse_power_up_emitter_launch");
                    dpe.Location = this.Location;
                    AddNewStatusEffect("deadpulse_offense_effect", this);
                }
            }

            return iDeadpulses;
        }

        public int ChangeMaxDeadpulses(int iDelta)
        {
            iMaxDeadpulses += iDelta;
            if (iDeadpulses > iMaxDeadpulses)
            {
                iDeadpulses = iMaxDeadpulses;
            }
            return iMaxDeadpulses;
        }

        public int ConsumeAllDeadpulses()
        {
            int iResult = iDeadpulses;
            iDeadpulses = 0; 
            if (iResult > 0 && (enabledClassFeatures & (int)ClassFeatures.PERK_DEADPULSE_BEING) != 0)
            {
                dmEmitter dpe = dmUtilities.theGame.SpawnEmitterFromArchetype("deadpulse_power_up_emitter_launch");
                dpe.Location = this.Location;
                AddNewStatusEffect("deadpulse_offense_effect", this);
            }
            return iResult; 
        }

        public virtual bool GatherDeadpulse(dmDeadpulse thisDeadpulse)
        {
            if (iDeadpulses >= iMaxDeadpulses)
            {
                return false;
            }

            if ((enabledClassFeatures & (int)ClassFeatures.PERK_DEADPULSE_TOO_DODGY) != 0)
            {
                AddNewStatusEffect("deadpulse_defense_effect", this);
            }

            ChangeDeadpulses(1);

            return true;
        }

        public virtual void AddActiveBanner(dmBattleBanner banner)
        {
            if (activeBanners == null)
            {
                activeBanners = new List<dmBattleBanner>();
            }
            if (!activeBanners.Contains(banner))
            {
                activeBanners.Add(banner);
            }
        }

        public virtual void RemoveActiveBanner(dmBattleBanner banner)
        {
            if (activeBanners == null) { return; }

            if (activeBanners.Contains(banner))
            {
                activeBanners.Remove(banner);
            }
        }

        public virtual void TickBanners()
        {
            if (activeBanners == null)
            {
                return;
            }
            foreach (dmBattleBanner banner in activeBanners)
            {
                banner.CollectAndEngageTargets();
            }
        }

        public virtual void PlayFootstep(bool bForce)
        {
            if (bForce || fFootstepDelay <= 0f)
            {
                dmAudio.PlayFX(strFootstepCue);
            }
        }

        public virtual void DebugMadstremf()
        {
            baseStats[(int)CharacterStat.STREN] = 100;
            baseStats[(int)CharacterStat.FBRT] = 100;
            baseStats[(int)CharacterStat.SCI] = 100;
            baseStats[(int)CharacterStat.FOOM] = 100;
            RecalculateAndCacheCombatStats();
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            int iVertOffsetSaved = iVerticalOffsetFromBottomOfSprite;
            bool bShouldDrawMired = false;
            if (theGame.theCurrentLevel != null)
            {
                WorldTile iAmInHere = theGame.theCurrentLevel.GetTile(Location);
                if (iAmInHere != null)
                {
                    if (iAmInHere.bHasHeroLOS && iAmInHere.iTerrain == TerrainType.TT_SWAMP)
                    {
                        if (DoneSmoothMoving() == false)
                        {
                            WorldTile inHereSoon = theGame.theCurrentLevel.GetTile((LocValue)smoothMovement.vDestinationPosition);
                            if (inHereSoon != null)
                            {
                                if (inHereSoon.iTerrain == TerrainType.TT_SWAMP)
                                {
                                    bShouldDrawMired = true;
                                }
                            }
                        }
                        else
                        {
                            bShouldDrawMired = true;
                        }
                    }
                }
        	}

            if (bShouldDrawMired)
            {
                iVerticalOffsetFromBottomOfSprite = 4;
                bIsMired = true;
            }
            else
            {
                bIsMired = false;
            }

            if (bShouldDrawMired)
            {
                theRenderer.bDrawWithSubmergeGradient = true;
                base.DrawActor(theGame, theRenderer);
                theRenderer.bDrawWithSubmergeGradient = false;
            }
            else
            {
                base.DrawActor(theGame, theRenderer);
            }

            iVerticalOffsetFromBottomOfSprite = iVertOffsetSaved;
        }

        public void MakeBattleCry()
        {
            if ((enabledClassFeatures & (int)ClassFeatures.PERK_ROAR_LIONNEL_OF_DARYL) != 0)
            {
                dmAudio.PlayFX("lion_roar");
            }
            else if (gender == CreatureGender.female)
            {
                dmAudio.PlayFX("female_battle_cry");
            }
            else
            {
                dmAudio.PlayFX("male_battle_cry");
            }
        }
        #endregion
    }
}
