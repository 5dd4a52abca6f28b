/*
 * Holds the data of a special power and a set of scripted power behaviours for enemy casters. The
 * scripts cover warlord, herald, AI shield, roar and smokestalker powers. Most scripts take an
 * invoker plus start and end locations. They read the current level and hero from
 * dmUtilities.theGame, record their outcome in the shared bScriptSucceeded field, and return a
 * boolean as an Object. Escape scripts share one tile-scanning helper that looks for reachable
 * tiles far from the hero. The shield path checks for an existing shield or a blowout debuff, then
 * either applies a new shield or spends a weakened one on a knockback blowout. Herald banner
 * scripts attach follow-up scripts to the thrown banner's particle effect.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        public String strPowerName;

        int iCurrentStamCost;
        public Boolean bNextCastIsFree;
        public Boolean bDontChargeResourcesThisCast;

        public String strBaseStamCost;
        public String strBaseManaCost;
        public String strDeadpulsesCost;
        public String strIreCost;
        public String strCooldownRounds;
        public int iCooldownRounds;

        public String strMenuDescription;

        protected String tooltipVar1;
        protected String tooltipVar2;
        protected String tooltipVar3;

        public String strBannerToCall;
        public PowerFriendlyFireType friendlyFireType;
        public Vector2 vPowerIconIndex;

        public int iCastingTime;
        public int iRoundsSpentCasting;
        public int iAutoRangedAttacks;

        public String strFlavorText;
        public String strActiveEffectInfo;

        public SpecialMovementType powerMoveType;
        public bool bDashThroughAnything;
        public int tileTargetFlags;
        public bool bSwapAttack;
        public float fMoveSpeed;
        public bool bAttackOwnTile;
        public bool bPowerHasParticlePayload;

        // TARGETING

        public int iBurstRadius;
        public int iConeLength;
        public int iLineDistance;
        private int iSelectRange;
        public int iSweepRange;
        public int iBlastRadius;
        public int iRayLength;
        public int iRayBounces;

        private dmCreature[] targetedCreatures;
        public int iKnockBackDistance;
        public int iNumMeleeAttacks;
        public int iNumRangedAttacks;
        public int iNumMagicAttacks;
        public int iBullRushDistance;
        public bool bSilentRangedAttacks;
        public bool bRevealStairs;
        public bool bRevealMonsters;
        public bool bRevealLoots;
        public bool bPowerIsUsedOnItem;
        public String strTypeOfItemToTarget;
        public bool bOnlyTargetMagicUnid;
        public int iChainAttackCount;

        public String strChainParticleArc;
        public int iChainAttackReach;
        public int iRepeatOnKill;
        public int iCrossSize;
        public bool bChargeAttack;
        public bool bRequiresLOS;

        List<dmCreature> targets;

        CompassDirection attackDirection;
        LocValue storedStartLocation;
        LocValue storedEndLocation;

        // DAMAGE
        public List<dmDamageModifier> magicDamageToDeal = new List<dmDamageModifier>();

        // HEALING
        public String strHealing;

        public int impact_burst;
        public int impact_blast;
        public String impact_damage;

        public String strTargetingReason;

        public String strCastingString;
        public bool bExecuteSilently;
        public String strChannelingString;
        public String strScriptOnBeginChanneling;

        // CONDITIONS OF APPLICATION

        public Dictionary<String, int> statusEffectsApplied = new Dictionary<String, int>();
        public List<String> statusEffectsOnCaster = new List<String>();

        public bool bCauseParalyze;
        public bool bCauseDaze;
        public bool bCauseRage;
        public bool bCauseFear;

        public int iKeyBind;

        public ulong requiredWeapon;
        public ulong requiredArmor;

        // PROJECTILE

        public String strOriginEmitter;
        public String strDestinationEmitter;
        public String strHitTargetEmitter;
        public String strEmitterWhilePlanted;


        public Boolean bCantMiss;
        public float fHitMod;
        public float fDamageMod;
        public float fPercentOfMagicScoreToUse;

        public String strConjureActor;
        public String strNumConjurations;

        public Boolean bUseTargetHopping;
        public String strHazard;

        public Boolean bCastOnce;
        public Boolean bHasBeenCastOnce;

        public Boolean bLaunchEffectHasBeenPlayed;
        public bool bPowerLaunchesSmallerPowers;
        String strSmallerPowerEmitter;
        String strSmallerPowerToCast;
        int iSmallerEmitterShots;

        // SCRIPTED

        public String strScriptFunctionName;
        /// <summary>
        /// Each script taking a start and end location writes its outcome here on every return
        /// path, separately from its return value; some paths record true but return false
        /// (conqueror recovery, harrier knockback), so callers must read the right one.
        /// </summary>
        bool bScriptSucceeded;
        public int[] iStoredValues;

        #region Warlord Scripts

        /// <summary>
        /// Emergency rally that works only at or below 30% health: it adds a heal-over-time and an
        /// attack bonus, heals a flat 30% of max health at once, and knocks back every other
        /// creature in the 3x3 square around the invoker, allies included.
        /// </summary>
        public Object dmscript_warlord_conqueror_recovery(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature inv = invoker as dmCreature;

            // The status, heal and knockback calls all need a creature, so any other actor fails
            // at once.
            if (inv == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // Strictly greater fails, so a ratio of exactly 0.30 still fires; at 45 of 100 health
            // (0.45) the script fails and does nothing.
            if (inv.GetHealthRatio() > 0.30f)
            {
                bScriptSucceeded = false;
                return false;
            }

            inv.AddNewStatusEffect("large_heal_over_time", inv);
            inv.AddNewStatusEffect("enemy_attack_bonus_minor", inv);

            dmUtilities.PlayShoutEffect(inv.Location);

            // The product is truncated by the int cast: a max health of 55 gives 16.5, so 16 is
            // healed.
            dmUtilities.HealCreature(inv,(int)(inv.maxHealth * 0.3f), inv);
            dmAudio.PlayFX("male_battle_cry");

            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            // Targets are gathered before any knockback, so a creature pushed onto a square tile
            // that is still to be scanned is not hit twice.
            List<dmCreature> affectedCreatures = new List<dmCreature>();
            // X-1 through X+1 on both axes covers the invoker's own tile too; only the invoker
            // itself is excluded below, so others sharing that tile are included.
            for (int x = (int)(inv.Location.X) - 1; x <= (int)(inv.Location.X) + 1; x++)
            {
                for (int y = (int)(inv.Location.Y) - 1; y <= (int)(inv.Location.Y) + 1; y++)
                {
                    WorldTile wt = world.GetTile(x, y);
                    if (wt != null)
                    {
                        foreach (dmActor act in wt.ContainedObjects())
                        {
                            // There is no allegiance test here, so friends in the square are
                            // pushed as well as enemies.
                            if ((act is dmCreature) && (act != inv))
                                affectedCreatures.Add(act as dmCreature);
                        }
                    }
                }
            }

            foreach (dmCreature c in affectedCreatures)
            {
                dmUtilities.CreatureKnockback(inv, c, 4, 8);
            }

            bScriptSucceeded = true;
            // Returns false even though the rally succeeded; the success is reported through
            // bScriptSucceeded instead.
            return false;

        }

        /// <summary>
        /// Shoots one knockback arrow at an enemy standing on the end tile. The attack is resolved
        /// at once into a record, which travels as the payload of the arrow projectile along with
        /// the sp_arrow_knockback_3 impact power.
        /// </summary>
        public Object dmscript_warlord_harrier_knockback(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile wt = world.GetTile(endLoc);

            if (wt == null)
            {
                bScriptSucceeded = false;
                return false;
            }


            dmCreature inv = invoker as dmCreature;

            if (inv == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature target = null;

            // There is no break, so when several enemies share the tile the last one in
            // ContainedObjects becomes the target.
            foreach (dmActor act in wt.ContainedObjects())
            {
                if (act is dmCreature)
                {
                    dmCreature c = act as dmCreature;
                    if (inv.IsEnemyOf(c.strMyAllegiance))
                    {
                        target = c;
                    }
                }
            }

            if (target == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmAttackRecord attackRecord = new dmAttackRecord();
            attackRecord.attackerActor = inv;
            attackRecord.defenderActor = target;
            // The record carries the knockback power, launched from the invoker's tile to the
            // target's tile, for whatever delivers the payload.
            attackRecord.SetImpactPowerToLaunch(theGame.GetGenerationDataArchetype("sp_arrow_knockback_3") as dmSpecialPower, inv, inv.Location, target.Location, true);
            dmUtilities.CreatureVsCreatureAttack(inv, target, attackRecord, true, null, this, DamageTypes.DMG_RANGED);

            dmParticleEffect effect = dmUtilities.LaunchRangedAttackProjectile(inv.Location, target.Location, "ra_sprite_arrow", false);
            // The record, already filled by the attack call above, rides the projectile so its
            // effects are delivered when the arrow lands.
            effect.AddPayloadToDeliver(attackRecord);

            bScriptSucceeded = true;
            return false;
        }

        /// <summary>
        /// Hit-and-run behaviour. If the invoker is unseen by the hero and at least 5 tiles away,
        /// it turns invisible. Otherwise it picks an escape tile within 3 tiles. When seen, it
        /// attacks the hero and jumps to that tile; when unseen, it relocates there instantly. Both
        /// successful paths return true.
        /// </summary>
        public Object dmscript_warlord_harrier_stick_n_move(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature inv = invoker as dmCreature;

            if (inv == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmHero hero = theGame.dungeonMans;

            int distToHero = hero.Location.FlatTileDistanceFrom(inv.Location);
            // Visibility is read from the hero-LOS flag on the invoker's own tile, not computed
            // between the two actors.
            bool bInLOSOfHero = world.GetTile(inv.Location).bHasHeroLOS;

            // Both conditions must hold: an unseen invoker 4 tiles away, or a seen one 10 tiles
            // away, skips invisibility and repositions instead.
            if (!bInLOSOfHero && distToHero >= 5)
            {
                inv.AddNewStatusEffect("warlord_harrier_invisibility", inv);
                bScriptSucceeded = true;
                return true;
            }

            WorldTile farthestTile = null;

            List<WorldTile> potentialDestinations = GetTilesForEscapingFromTarget(inv, 3, hero, ref farthestTile, null, true);
            // The helper's farthest tile is the fallback; it ignores the out-of-LOS rule, so when
            // no hidden tile qualifies the invoker may still move to a visible one.
            WorldTile escapeTile = farthestTile;


            if (potentialDestinations.Count > 0)
            {
                // Starting at 0 lets any tile at distance 1 or more win, and strict greater-than
                // keeps the first tile found on ties. With hidden tiles at distances 4, 6 and 6,
                // the first 6 is chosen.
                int bestScore = 0;

                foreach (WorldTile wt in potentialDestinations)
                {
                    int dist = wt.Location.FlatTileDistanceFrom(hero.Location);
                    if (dist > bestScore)
                    {
                        escapeTile = wt;
                        bestScore = dist;
                    }
                }
            }
            
            // Null only when no hidden tile was found and no tile in range was at least as far
            // from the hero as the invoker already is.
            if (escapeTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // When seen, the invoker strikes the hero once before jumping away at speed 8.
            if (bInLOSOfHero)
            {
                dmUtilities.AttackFunction(1, inv, hero, theGame, this, null, inv.Location);
                dmUtilities.CreatureSpecialMovement(inv, escapeTile, 8, theGame, SpecialMovementType.Jump, true);
            }
            else
            {
                // When unseen, the move is an instant relocation with no movement effect, and the
                // pathing data is cleared afterwards.
                theGame.MoveActorToTile(inv, escapeTile.Location.X, escapeTile.Location.Y);
                inv.ClearPathingInformation();
            }

            bScriptSucceeded = true;
            return true; //stop standard execution
        }

        /// <summary>
        /// Desperation move that works only at or below 30% health. It spawns up to five decoy
        /// sorcerors around the invoker, each with the invoker's glow colour and the same fraction
        /// of its own max health. It then teleports the invoker to a hidden tile up to 5 tiles
        /// away, unless a banner blocks teleporting on its current tile. Finally it turns the
        /// invoker invisible.
        /// </summary>
        public Object dmscript_warlord_sorceror_contingency(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            dmCreature inv = invoker as dmCreature;

            if (inv == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            float ourPercentOfHealthRemaining = inv.GetHealthRatio();
            if (ourPercentOfHealthRemaining > 0.30f)
            {
                bScriptSucceeded = false;
                return false;
            }

            List<WorldTile> blockedSpawns = new List<WorldTile>();
            List<WorldTile> blockedTeleports = new List<WorldTile>();

            // Banners that forbid spawning or teleporting contribute their affected tiles to two
            // block lists, which are used for the decoy spawns and for the escape search.
            foreach (dmActor act in theGame.allActors)
            {
                if (act is dmBattleBanner)
                {
                    dmBattleBanner banner = (dmBattleBanner)act;
                    if (banner.bPreventSpawning)
                        dmUtilities.AddAllItemsFrom(blockedSpawns, banner.affectedTiles);
                    if (banner.bPreventTeleporting)
                        dmUtilities.AddAllItemsFrom(blockedTeleports, banner.affectedTiles);
                }
            }

            int attempts = 0;
            int successes = 0;
            // At most 100 random tries and at most 5 decoys; failed tries still use up an attempt,
            // so fewer than 5 decoys can appear.
            while (attempts < 100 && successes < 5)
            {
                attempts++;
                // A non-negative roll gives 1 to 5 on each axis before the sign flip, so a decoy
                // never lands in the invoker's own row or column. Offsets (3, -2) place it three
                // tiles east in X and two back in Y.
                int randX = dmUtilities.RandomInt() % 5 + 1;
                int randY = dmUtilities.RandomInt() % 5 + 1;
                randX *= (dmUtilities.RandomInt() % 2 == 0 ? -1 : 1);
                randY *= (dmUtilities.RandomInt() % 2 == 0 ? -1 : 1);

                WorldTile wt = world.GetTile(inv.Location.X + randX, inv.Location.Y + randY);
                // A decoy tile must exist, be unclipped, not be a wall, be empty, lie outside
                // spawn-blocking banners, and be in the invoker's line of sight.
                if (wt != null && !wt.bClipped && !wt.IsWall() && wt.IsEmpty() && !blockedSpawns.Contains(wt) && world.LineOfSightBetween(inv.Location, wt.Location))
                {
                    successes++;
                    dmActor summon = theGame.SpawnActorFromArchetype("fake_warlord_sorceror");
                    world.AddObjectToTile(summon, wt);

                    summon.Name = dmUtilities.RollOnTable("fake_warlord_sorceror", 0);
                    summon.bChampionGlowEffect = true;
                    summon.glowEffectColor = inv.glowEffectColor;
                    // Decoys copy the caster's health fraction; at ratio 0.2, a decoy with 80 max
                    // health gets 16.
                    summon.health = (int)(summon.maxHealth * ourPercentOfHealthRemaining);
                    dmEmitter emitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
                    emitter.Location = summon.Location;
                }
            }

            dmHero hero = theGame.dungeonMans;


            // The teleport block is checked on the invoker's current tile only; a blocked caster
            // stays put and logs a message, but still gains invisibility below.
            if (!blockedTeleports.Contains(world.GetTile(inv.Location)))
            {
                WorldTile farthestTile = null;
                // The search radius is 5 and teleport-blocked tiles are passed as forbidden
                // destinations.
                List<WorldTile> potentialDestinations = GetTilesForEscapingFromTarget(inv, 5, hero, ref farthestTile, blockedTeleports, true);

                WorldTile escapeTile = farthestTile;

                if (potentialDestinations.Count > 0)
                {
                    int bestScore = 0;

                    foreach (WorldTile wt in potentialDestinations)
                    {
                        int dist = wt.Location.FlatTileDistanceFrom(hero.Location);
                        if (dist > bestScore)
                        {
                            escapeTile = wt;
                            bestScore = dist;
                        }
                    }
                }

                // Failure here leaves the decoys already spawned in place, but skips the
                // invisibility.
                if (escapeTile == null)
                {
                    bScriptSucceeded = false;
                    return false;
                }

                theGame.MoveActorToTile(inv, escapeTile.Location.X, escapeTile.Location.Y);           
            } 
            else
            {
                theGame.AddStringToLog("^3" + inv.Name + "^6 resists teleportation!");
            }

            inv.AddNewStatusEffect("warlord_harrier_invisibility", inv);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Scans the square of side 2*radius+1 around the caster; radius 3 checks 49 tiles. A tile
        /// counts as reachable if it exists, is unclipped, is not a wall, holds no blocking actor,
        /// is in the caster's line of sight, and is not in the blocked list. Tiles the hero can see
        /// are left out of the returned list when required. Separately, farthestTile reports the
        /// qualifying tile farthest from hideFromMe, whether or not it is hidden.
        /// </summary>
        private List<WorldTile> GetTilesForEscapingFromTarget(dmCreature caster, int iSearchRadius, dmCreature hideFromMe, ref WorldTile farthestTile, List<WorldTile> blockedDestinations, bool bDestMustBeOutOfLOS)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            farthestTile = null;
            // The running best starts at the caster's current distance, so farthestTile is only
            // set for a tile at least as far away as the caster already is, and it stays null
            // otherwise.
            int bestScore = hideFromMe.Location.FlatTileDistanceFrom(caster.Location);

            List<WorldTile> allReachableTiles = new List<WorldTile>();


            for (int x = (int)(caster.Location.X) - iSearchRadius; x <= (int)(caster.Location.X) + iSearchRadius; x++)
            {
                for (int y = (int)(caster.Location.Y) - iSearchRadius; y <= (int)(caster.Location.Y) + iSearchRadius; y++)
                {
                    WorldTile wt = world.GetTile(x, y);
                    if (wt != null && !wt.bClipped && !wt.IsWall() && wt.GetBlockingActorFromContainedObjects() == null && world.LineOfSightBetween(caster.Location, wt.Location))
                    {
                        if (blockedDestinations == null || !blockedDestinations.Contains(wt))
                        {
                            int dist = hideFromMe.Location.FlatTileDistanceFrom(wt.Location);

                            // The hidden test reads the tile's hero-LOS flag, whoever hideFromMe
                            // is.
                            if (!bDestMustBeOutOfLOS || !wt.bHasHeroLOS)
                                allReachableTiles.Add(wt);

                            // Greater-or-equal means later tiles win ties; with x in the outer
                            // loop and y in the inner one, the last equally distant tile in scan
                            // order is kept.
                            if (dist >= bestScore)
                            {
                                farthestTile = wt;
                                bestScore = dist;
                            }
                        }
                    }
                }
            }

            return allReachableTiles;
        }

        #endregion Warlord Scripts

        #region AI Scripts

        /// <summary>
        /// Applies or spends the enemy_physical_shield_1 shield; the boolean result is both stored
        /// and returned.
        /// </summary>
        public Object dmscript_ai_light_shield_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = HandleLightShieldLogic(invoker as dmCreature, "enemy_physical_shield_1");
            return bScriptSucceeded;
        }

        #endregion


        /// <summary>
        /// Decides one shield turn. A pending blowout debuff blocks all action. An existing shield
        /// below half strength is spent on a blowout that pushes nearby enemies back, empties the
        /// shield and applies the debuff. A missing shield is applied. Returns true only when
        /// something was cast.
        /// </summary>
        private bool HandleLightShieldLogic(dmCreature caster, String strLightShieldArc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            bool bBlowoutBlocked = false;
            // The display flag is false, so an AI caster never opens the blowout dialog.
            dmStatusEffect powerOrNull = CheckShieldCastable(caster, strLightShieldArc, ref bBlowoutBlocked, false);

            if (bBlowoutBlocked)
            {
                return false;
            }

            if (powerOrNull != null)
            {
                // The shield's maximum absorb comes from its strAbsorbShield text.
                int iMaxBlockValue = dmUtilities.GetIntValue(powerOrNull.strAbsorbShield);

                // Float division: with a maximum of 40, 15 remaining gives 0.375 and triggers the
                // blowout, while 20 remaining gives exactly 0.5 and does not.
                if (((float)powerOrNull.iAbsorbShieldRemaining / (float)iMaxBlockValue) < 0.50f)
                {
                    // The count checks the unfiltered list; CastPhysicalBlowout skips the caster
                    // and its friends itself.
                    List<dmCreature> affected = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, 3);
                    if (affected != null && affected.Count > 0)
                    {
                        CastPhysicalBlowout(caster, affected);

                        // Emptying the shield and adding the debuff make the blowout one-off until
                        // the debuff is gone, because CheckShieldCastable reports it as blocking.
                        powerOrNull.iAbsorbShieldRemaining = 0;
                        caster.AddNewStatusEffect("shield_blowout_debuff", caster);


                        return true;
                    }
                }
            }
            else
            {
                caster.AddNewStatusEffect(strLightShieldArc, caster);
                return true;
            }


            // Reached when the shield is at half strength or more, or when no creature is in range
            // for a blowout.
            return false;
        }

        #region Warlord Scripts

        /// <summary>
        /// Wind-up for the hundred blows attack. It marks the walkable neighbour tiles of the
        /// invoker as danger tiles owned by the invoker, plays a sound, shakes the actor, and sets
        /// its draw scale to 1.0. The follow-up script shrinks the draw scale back to 0.25.
        /// </summary>
        public Object dmscript_warlord_conqueror_prep_100_blows(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile wt = world.GetTile(invoker.Location);

            dmCreature inv = invoker as dmCreature;

            // Walks every direction from CD_N up to CD_MAX, skipping missing, wall and clipped
            // neighbours.
            for (CompassDirection c = CompassDirection.CD_N; c < CompassDirection.CD_MAX; c++)
            {
                WorldTile otherTile = world.GetTileNeighbor(wt, c);
                if (otherTile != null && !otherTile.IsWall() && !otherTile.bClipped)
                {
                    theGame.SetDangerTile(otherTile, 2, inv);
                }
            }

            dmAudio.PlayFX("male_toss");
            inv.fActorShake = 0.5f;
            inv.fActorDrawScale = 1.0f;

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// One strike of a multi-hit dash attack. The warlord_rage_of_steel_effect status counts
        /// the remaining strikes in iSpecialVar1. With no rage effect, the script starts it if an
        /// enemy is adjacent, or just dashes to the end tile if none is. With the effect, it
        /// strikes an enemy on the end tile and spends one count; at zero it ends the effect. Each
        /// strike resolves a melee attack and dashes the invoker to a free tile beside the target,
        /// carrying the attack record.
        /// </summary>
        public Object dmscript_warlord_conqueror_100_blows(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile hitTile = world.GetTile(endLoc);

            if (hitTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature inv = invoker as dmCreature;

            if (inv == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature target = null;

            // Marks whether the rage effect is active, not whether a roll happened.
            bool bFoundRoll = false;

            foreach (dmStatusEffect stat in inv.statusEffects)
            {
                if (stat.ArchetypeName == "warlord_rage_of_steel_effect")
                {
                    bFoundRoll = true;
                    // Counting down: a counter of 3 gives three strikes (3 to 2, 2 to 1, 1 to 0),
                    // and the next call ends the effect instead of striking.
                    if (stat.iSpecialVar1 <= 0)
                    {
                        // Zeroing the duration ends the effect, and the draw scale returns to the
                        // shrunken 0.25.
                        stat.iDurationRemaining = 0;
                        bScriptSucceeded = true;
                        inv.fActorDrawScale = 0.25f;
                        return true;
                    }
                    else
                    {
                        stat.iSpecialVar1--;
                        break;
                    }
                }
            }



            if (!bFoundRoll)
            {

                WorldTile tile = world.GetTile(inv.Location);
                for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; dir++)
                {
                    WorldTile neighbor = world.GetTileNeighbor(tile, dir);
                    if (neighbor == null) continue;

                    foreach (dmActor act in neighbor.ContainedObjects())
                    {
                        if (act is dmCreature)
                        {
                            dmCreature c = act as dmCreature;
                            if (inv.IsEnemyOf(c.strMyAllegiance))
                            {
                                // No break here either: the last enemy found around the invoker,
                                // in direction order, is struck first.
                                target = c;
                            }
                        }
                    }
                }

                if (target != null)
                {
                    // The rage effect is added and the first strike lands in the same call; the
                    // counter's starting value comes from the status archetype.
                    inv.AddNewStatusEffect("warlord_rage_of_steel_effect", inv);
                }
                else
                {

                    // With no adjacent enemy, the invoker closes distance to the end tile with a
                    // dash, and no attack is made.
                    dmUtilities.CreatureSpecialMovement(inv, world.GetTile(endLoc), 8, theGame, SpecialMovementType.Dash, true, true);
                    bScriptSucceeded = true;

                    inv.fActorDrawScale = 0.25f;

                    dmAudio.PlayFX("big_woosh");

                    dmEmitter impactDust = theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                    impactDust.Location = endLoc;

                    return true;
                }
            }
            else
            {
                foreach (dmActor act in hitTile.ContainedObjects())
                {
                    if (act is dmCreature)
                    {
                        dmCreature c = act as dmCreature;
                        if (inv.IsEnemyOf(c.strMyAllegiance))
                        {
                            target = c;
                        }
                    }
                }
            }

            // Reached when the effect is active but no enemy stands on the end tile; the strike
            // count was already spent above.
            if (target == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile targetTile = world.GetTile(target.Location.X, target.Location.Y);

            // Defaults to the invoker's own tile, so if every neighbour of the target is blocked
            // the dash goes nowhere but the attack still lands.
            LocValue bestDestination = inv.Location;

            LocValue lvDest = inv.Location;

            CompassDirection compDir = (CompassDirection)(dmUtilities.RandomInt() % 8);

            for (int i = 0; i < 8; i++)
            {
                // The increment comes before the lookup, so the rolled direction itself is tried
                // last instead of first.
                compDir++;
                if (compDir >= CompassDirection.CD_MAX)
                    compDir = CompassDirection.CD_N;

                WorldTile wt = world.GetTileNeighbor(targetTile, compDir);

                // Skips missing, wall and occupied tiles and the invoker's own position; clipped
                // tiles are not excluded.
                if (wt == null || wt.IsWall() || !wt.IsEmpty() || wt.Location == lvDest)
                    continue;

                bestDestination = wt.Location;
                break;
            }

            dmAttackRecord attackRecord = new dmAttackRecord();
            attackRecord.attackerActor = inv;
            attackRecord.defenderActor = target;
            // The impact power is this power's own archetype, fetched fresh from the generation
            // data rather than this instance.
            attackRecord.SetImpactPowerToLaunch(theGame.GetGenerationDataArchetype(ArchetypeName) as dmSpecialPower, inv, inv.Location, target.Location, true);
            dmUtilities.CreatureVsCreatureAttack(inv, target, attackRecord, true, null, this, DamageTypes.DMG_MELEE);

            dmParticleEffect effect = dmUtilities.CreatureSpecialMovement(inv, world.GetTile(bestDestination), 8, theGame, SpecialMovementType.Dash, true, true);
            // The resolved attack record rides the dash effect, so its payload is delivered when
            // the dash completes.
            effect.AddPayloadToDeliver(attackRecord);

            lvDest = inv.Location;
            dmAudio.PlayFX("random_melee_weapon");
            dmAudio.PlayFX("big_woosh");

            bScriptSucceeded = true;
            return true;
        }

        #endregion Warlord Scripts

        #region Herald Scripts

        /// <summary>
        /// Throws the war-unending banner at the end location through AI_ThrowBanner; success
        /// depends only on whether a banner was produced.
        /// </summary>
        public Object dmscript_herald_banner_war_unending(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            dmBattleBanner banner;
            AI_ThrowBanner(invoker as dmCreature, endLoc, "battlebanner_evil_war_unending", out banner);
            if (banner == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Throws a banner whose particle effect runs a summon script when it ends. An invoker of
        /// level 11 or lower gets the _01 summons and a higher level gets _02. A taunt rolled from
        /// a table is written to the log.
        /// </summary>
        public Object dmscript_herald_banner_loyalty_and_steel(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;


            dmCreature inv = invoker as dmCreature;
            dmBattleBanner banner;
            dmParticleEffect pe = AI_ThrowBanner(inv, endLoc, "battlebanner_evil_war_unending", out banner);
            if (banner == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // The level split decides which summon power runs at the end of the banner's flight:
            // level 11 uses _01, level 12 uses _02.
            if (inv.iLevel <= 11)
                pe.script_runOnEnd = "warlord_summon_allies_01";
            else
                pe.script_runOnEnd = "warlord_summon_allies_02";

            String strTaunt = dmUtilities.RollOnTable("warlord_herald_taunt", 0);
            theGame.AddStringToLog("^3" + inv.Name + "^6˖ ॽ ੳ " + strTaunt);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// End-of-effect script: launches the sp_warlord_summon_allies_01 power with the invoker's
        /// location as both start and end. The target and effect arguments are ignored, and it
        /// returns null.
        /// </summary>
        public Object dmscript_warlord_summon_allies_01(dmActor invoker, dmActor target, dmParticleEffect p)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            dmSpecialPower pow = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_warlord_summon_allies_01");
            pow.LaunchSpecialPower(invoker, invoker.Location, invoker.Location, theGame);

            return null;
        }

        /// <summary>
        /// Same as the _01 script, but launches sp_warlord_summon_allies_02.
        /// </summary>
        public Object dmscript_warlord_summon_allies_02(dmActor invoker, dmActor target, dmParticleEffect p)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            dmSpecialPower pow = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_warlord_summon_allies_02");
            pow.LaunchSpecialPower(invoker, invoker.Location, invoker.Location, theGame);

            return null;
        }

        /// <summary>
        /// Starts a shockwave toward an enemy on the end tile. It plants a tile power seed on every
        /// tile of a length-5 cone aimed from the invoker in that direction, applies a casting
        /// status, and takes 100 AP from the invoker. The damage itself comes later from the seeded
        /// tile script.
        /// </summary>
        public Object dmscript_herald_shockwave(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            WorldTile wt = world.GetTile(endLoc);

            if (wt == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature inv = invoker as dmCreature;

            dmCreature target = null;

            // Unlike the warlord scripts, this loop breaks, so the first enemy in the tile's
            // contents is chosen.
            foreach (dmActor act in wt.ContainedObjects())
            {
                if (act is dmCreature)
                {
                    dmCreature c = (dmCreature)act;
                    if (c.IsEnemyOf(inv.strMyAllegiance))
                    {
                        target = c;
                        break;
                    }
                }
            }

            if (target == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // The cone's direction comes from the invoker to the end tile, so the target only sets
            // the aim; it is not hit directly here.
            CompassDirection dir = dmUtilities.GetDirectionFrom(inv.Location, wt.Location);

            List<WorldTile> targetedTiles = GetTargetsInCone(world.GetTile(inv.Location), dir, 5);

            foreach (WorldTile tile in targetedTiles)
            {
                inv.PlantPowerSeed("sp_warlord_herald_shockwave_tile", tile.Location, 1);
            }

            inv.AddNewStatusEffect("warlord_herald_casting_shockwave", inv);

            bScriptSucceeded = true;
            inv.iCurrentAP -= 100;
            return true;
        }

        /// <summary>
        /// Runs for one seeded tile. It always spawns an earth eruption there, and strikes the
        /// first enemy on the tile with a spell attack carrying a flat 50+4d6 bonus. The eruption's
        /// start is delayed in proportion to the tile's distance from the invoker, so the cone
        /// erupts outward.
        /// </summary>
        public Object dmscript_herald_shockwave_tile(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;

            WorldTile wt = world.GetTile(endLoc);

            if (wt == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature inv = invoker as dmCreature;

            dmCreature target = null;

            foreach (dmActor act in wt.ContainedObjects())
            {
                if (act is dmCreature)
                {
                    dmCreature c = (dmCreature)act;
                    if (c.IsEnemyOf(inv.strMyAllegiance))
                    {
                        target = c;
                        break;
                    }
                }
            }

            int dist = inv.Location.FlatTileDistanceFrom(endLoc);

            dmAttackRecord rec = null;

            dmDamageModifier flatDamageBonus = new dmDamageModifier(DamageTypes.DMG_SPELL);
            String strFlatDamage = "50+4d6";
            // The bonus is appended with a leading '+' to whatever the new modifier's
            // strAddedDamage already holds.
            flatDamageBonus.strAddedDamage += "+" + strFlatDamage;

            dmEmitter eruption = theGame.SpawnEmitterFromArchetype("emitter_earth_explosion");
            eruption.Location = wt.Location;

            if (target != null)
            {
                rec = new dmAttackRecord();
                rec.attackerActor = inv;
                rec.defenderActor = target;

                dmUtilities.CreatureVsCreatureAttack(inv, target, rec, false, null, this, DamageTypes.DMG_SPELL, flatDamageBonus);

                target.fActorShake = 0.25f;
            }

            // Delay grows 0.1 per tile: a tile 4 tiles from the invoker starts at 0.4, and an
            // adjacent one at 0.1.
            eruption.SetStartDelay(dist * 0.1f);

            bScriptSucceeded = true;
            return true;
        }

        #endregion Herald Scripts

        /// <summary>
        /// Roar buff: a small heal-over-time and a minor attack bonus on the invoker, plus fear on
        /// every enemy of the invoker within range 8 and line of sight of the start location.
        /// </summary>
        public Object dmscript_triger_roar(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature inv = invoker as dmCreature;

            if (inv == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            inv.AddNewStatusEffect("small_heal_over_time", inv);
            inv.AddNewStatusEffect("enemy_attack_bonus_minor", inv);

            dmUtilities.PlayShoutEffect(inv.Location);
            dmAudio.PlayFX("lion_roar");
            dmDungeonLevel caveLevel = (dmDungeonLevel)dmUtilities.theGame.theCurrentLevel;
            WorldTile wt = caveLevel.GetTile(endLoc);

            // The range is measured from startLoc, not from the invoker's current tile.
            List<dmCreature> affectedCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 8);
            foreach (dmCreature c in affectedCreatures)
            {
                if (c.IsEnemyOf(inv.strMyAllegiance))
                {
                    c.AddNewStatusEffect("triger_fear", inv);
                }
            }


            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// On-hit check for the defender. Hits with no melee or ranged damage type are let through,
        /// and otherwise a 1d100 roll of 10 or less makes the defender vanish in smoke. It then
        /// dashes to a random free adjacent tile. Returns false only after such an evasion and true
        /// on every path where nothing happens; an empty damage list counts as magic-only.
        /// </summary>
        public Object dmscript_smokestalker_4p_evaluate_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame theGame = dmUtilities.theGame;
            bool bOnlyVsMag = true;
            foreach (DamageData dd in AllDamages)
            {
                // Any melee or ranged bit in any entry disables the magic-only pass-through, even
                // if other entries are spells.
                if ((dd.typeOfDamage & DamageTypes.DMG_MELEE) != 0 || (dd.typeOfDamage & DamageTypes.DMG_RANGED) != 0)
                    bOnlyVsMag = false;
            }


            if (bOnlyVsMag)
            {
                return true;
            }

            // A roll of 11 lets the hit stand and a roll of 7 triggers the evasion; with a uniform
            // 1d100 that is a 10% chance.
            if (dmUtilities.RollDice("1d100") > 10)
            {
                return true;
            }

            //pwnd, teleport

            wgWorldData world = theGame.theCurrentLevel;
            WorldTile wt = world.GetTile(defender.Location);

            bool bDestinationFound = false;
            

            LocValue lvDest = wt.Location;

            // 1d8-1 gives a starting direction of 0 to 7; here the lookup happens before the
            // increment, so the rolled direction is tried first.
            CompassDirection compDir = (CompassDirection)dmUtilities.RollDice("1d8-1");
            for (int i = 0; i < 8 && !bDestinationFound; i++)
            {
                WorldTile potential = world.GetTileNeighbor(wt, compDir);

                compDir++;
                if (compDir == CompassDirection.CD_MAX)
                    compDir = CompassDirection.CD_N;


                // Clipped, wall and occupied neighbours are all rejected; if none of the eight is
                // free, the hit simply stands.
                if (potential == null || potential.bClipped || potential.IsWall() || !potential.IsEmpty())
                    continue;

                bDestinationFound = true;
                lvDest = potential.Location;
            }

            if (!bDestinationFound)
            {
                return true;
            }


            // The smoke is placed at the defender's old position before the dash moves it.
            dmEmitter emitter = theGame.SpawnEmitterFromArchetype("emitter_dark_smoke_impact");
            emitter.Location = defender.Location;


            dmUtilities.CreatureSpecialMovement(defender, world.GetTile(lvDest), 8, theGame, SpecialMovementType.Dash, true);


            return false;
        }

        /// <summary>
        /// Scans the target's status effects in list order and stops at the first one that is
        /// either the requested shield or the blowout debuff. The shield returns itself. The debuff
        /// sets the blocking flag, can open a small dialog showing the rounds left, and returns
        /// null. Null with the flag false means neither was found.
        /// </summary>
        public dmStatusEffect CheckShieldCastable(dmCreature target, String strShieldBuffArchetype, ref bool bCannotCastDueToBlowout, bool bShowDialogOnFail)
        {
            dmGame theGame = dmUtilities.theGame;
            bCannotCastDueToBlowout = false;
            foreach (dmStatusEffect stat in target.statusEffects)
            {
                // Order matters: if the shield appears in the list before the debuff, the shield
                // is returned and the block flag stays false.
                if (stat.ArchetypeName == strShieldBuffArchetype)
                {
                    return stat;
                }
                else if (stat.ArchetypeName == "shield_blowout_debuff")
                {
                    bCannotCastDueToBlowout = true;
                    if (bShowDialogOnFail)
                    {
                        dmDialogBox db = new dmDialogBox();
                        db.bUseSmallBox = true;
                        db.dialogInstigator = target;
                        // Integer division turns duration into whole rounds: 250 remaining shows 2
                        // rounds and 99 shows 0.
                        int rounds = stat.iDurationRemaining / 100;
                        db.strDialogText = rounds + " " + dmUtilities.Pluralize("round", rounds) + "";
                        db.dialogResponses = new String[1];
                        db.dialogResponses[0] = "ਊ ć";
                        db.iNumResponses = 1;

                        // Any queued movement input is cleared before the dialog is shown.
                        theGame.theInput.MovementQueue.Clear();
                        theGame.SpawnDialog(db);
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Player-facing shield cast, with dialog on block. It returns the existing shield (setting
        /// the exists flag), a newly added shield, or null when a blowout blocks casting.
        /// </summary>
        public dmStatusEffect CastShieldPower(dmCreature caster, String strDesiredShieldEffect, ref bool bCannotCastDueToBlowout, ref bool bCannotCastBecauseShieldAlreadyExists)
        {
            dmStatusEffect theShield = CheckShieldCastable(caster, strDesiredShieldEffect, ref bCannotCastDueToBlowout, true);

            if (theShield != null)
            {
                // This flag is only ever set to true here; on the other paths it keeps the value
                // the caller passed in.
                bCannotCastBecauseShieldAlreadyExists = true;
                return theShield;
            }
            else if (theShield == null && !bCannotCastDueToBlowout)
            {
                return caster.AddNewStatusEffect(strDesiredShieldEffect, caster);
            }

            // Reached only when the blowout blocks casting, so this returns null.
            return theShield;
        }

        /// <summary>
        /// Pushes each non-friendly creature in the list directly away from the caster along the
        /// compass direction between them. The push lands up to 3 tiles as worked out by
        /// CalculateLineMovement and is shown as a speed 16 knockback. A creature whose knockback
        /// effect was created is pinned by a script when it lands; otherwise it gets a short pinned
        /// status at once.
        /// </summary>
        public void CastPhysicalBlowout(dmCreature caster, List<dmCreature> targets)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData world = theGame.theCurrentLevel;
            foreach (dmCreature c in targets)
            {
                // The caster may appear in its own range list, so it is skipped explicitly, as are
                // its friends.
                if (c == caster)
                    continue;

                if (c.IsFriendOf(caster.strMyAllegiance))
                    continue;


                CompassDirection dir = dmUtilities.GetDirectionFrom(caster.Location, c.Location);
                LocValue destination;
                LocValue hitDist;
                // The push vector is snapped to one of the compass directions, so a creature at an
                // off-angle is pushed along the nearest one.
                dmUtilities.CalculateLineMovement(c, dmUtilities.GetVectorFromCompassDirection(dir), 3, out destination, out hitDist, true, true);

                WorldTile destTile = world.GetTile(destination);
                dmParticleEffect effect = dmUtilities.CreatureSpecialMovement(c, destTile, 16, theGame, SpecialMovementType.Knockback, true, true);

                if (effect != null)
                {
                    // The pin is deferred to the end of the knockback, with the caster and the
                    // pushed creature set as the script's invoker and target.
                    effect.script_runOnEnd = "physical_blowout_pinned";
                    effect.script_actorInvoker = caster;
                    effect.script_actorTarget = c;
                }
                else
                {
                    // Without a movement effect, the pin is applied at once from the caster
                    // instead.
                    c.AddNewStatusEffect("ranged_enemy_pinned_short", caster);
                }


            }

        }
    }
}
