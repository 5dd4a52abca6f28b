/*
 * Script handlers for special powers: armor shield casts and their blowouts, reactions that run
 * when an armored creature is hit, a cleansing stance, and necromantic powers built on deadpulses
 * and summoned allies. Each dmscript_ method returns a boxed bool and records its outcome in the
 * shared bScriptSucceeded field. The shield casts also set bNextCastIsFree and
 * bDontChargeResourcesThisCast to tell the caller how to charge the cast. Area powers collect
 * targets through GatherTargetListInBurst. Deadpulse explosions spread by scheduling delayed
 * chain-detonate powers on neighbouring tiles, and each pulse is flagged as it goes off so its
 * neighbours can skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        /// <summary>
        /// Light shield cast and blowout. CastShieldPower reports the shield's state through two
        /// flags. When the missing flag stays false, the cast succeeds at once and makes the next
        /// cast free. When it is set, the shield effect is detonated: nearby creatures get the
        /// physical blowout, the effect is removed and a debuff is applied.
        /// </summary>
        public Object dmscript_cast_light_shield_blowout(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            
            // Non-creature invokers fail without touching bScriptSucceeded.
            if (!(invoker is dmCreature))
            {
                return false;
            }
            else
            {
                dmCreature invokerC = (dmCreature)invoker;
                bool bFlagInvalid = false;
                bool bFlagMissing = false;

                // Both flags start false and are only changed by CastShieldPower. The returned
                // effect is used only on the blowout path below.
                dmStatusEffect Effect = CastShieldPower(invokerC, "light_armor_physical_shield", ref bFlagInvalid, ref bFlagMissing);

                // An invalid cast fails outright and charges nothing extra.
                if (bFlagInvalid == true)
                {
                    bScriptSucceeded = false;
                    return false;
                }

                // When the missing flag is not set, the power ends here with no blowout. The next
                // cast is marked free so a follow-up can use it.
                if (bFlagMissing == false)
                {
                    bNextCastIsFree = true;
                    bScriptSucceeded = true;
                    return true;
                }
                
                wgWorldData map = game.theCurrentLevel;

                // Creatures within 3 tiles of startLoc that are in line of sight are handed to
                // CastPhysicalBlowout. The invoker is not filtered out here.
                List<dmCreature> creaturesGot = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 3);

                CastPhysicalBlowout(invokerC, creaturesGot);

                dmEmitter boom = game.SpawnEmitterFromArchetype("emitter_light_shield_blowout");
                boom.Location = invokerC.Location;

                game.AddStringToLog("^3" + invokerC.Name + " ҍ ǳ ľ [his]ॄ ܅ ੯ ^7",invokerC);
                
                // The absorb pool is emptied before the effect is removed, and the
                // shield_blowout_debuff is then added to the invoker.
                Effect.iAbsorbShieldRemaining = 0;
                invokerC.RemoveStatusEffect(Effect);
                invokerC.AddNewStatusEffect("shield_blowout_debuff", invokerC);
                // The blowout itself costs no resources, and it clears the free-cast flag that the
                // other path sets.
                bDontChargeResourcesThisCast = true;
                bNextCastIsFree = false;
                bScriptSucceeded = true;
                return true;

            }

        }
        /// <summary>
        /// Flux shield blowout. It uses the same flag protocol as the light shield. On the blowout
        /// path it hits every non-friendly creature within 3 tiles of startLoc with random-element
        /// spell damage and pushes back their cooldowns. It then refunds 100 AP to the invoker and
        /// applies the blowout debuff.
        /// </summary>
        public Object dmscript_cast_flux_shield_blowout(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;

            if (!(invoker is dmCreature))
            {
                return false;
            }
            else
            {
                dmCreature invokerC = (dmCreature)invoker;
                bool bFlagInvalid = false;
                bool bFlagMissing = false;

                dmStatusEffect Effect = CastShieldPower(invokerC, "light_armor_flux_shield", ref bFlagInvalid, ref bFlagMissing);

                if (bFlagInvalid == true)
                {
                    bScriptSucceeded = false;
                    return false;
                }

                if (bFlagMissing == false)
                {
                    bNextCastIsFree = true;
                    bScriptSucceeded = true;
                    return true;
                }

                wgWorldData map = game.theCurrentLevel;

                // Unlike the light blowout, the shield is stripped before any damage is dealt.
                Effect.iAbsorbShieldRemaining = 0;
                invokerC.RemoveStatusEffect(Effect);

                List<dmCreature> creaturesGot = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 3);

                dmDamageModifier dmg = new dmDamageModifier(DamageTypes.DMG_RANDOMELEMENT);
                // The bonus is 15% of the magic score, truncated. For example, a magic score of 47
                // gives 7.05, which becomes 7 and produces the dice string "1d8+7".
                int roll = (int)(0.15 * invokerC.DetermineMagicScore());
                dmg.strAddedDamage = "1d8+" + (roll).ToString();
                
                dmEmitter boom = game.SpawnEmitterFromArchetype("emitter_flux_shield_blowout");
                boom.Location = invokerC.Location;
                boom = game.SpawnEmitterFromArchetype("random_element_blast_emitter");
                boom.Location = invokerC.Location;

                foreach (dmCreature aCreature in creaturesGot)
                {
                    // The caster is never hit by its own blowout.
                    if (aCreature == invokerC)
                        continue;

                    // Allied creatures are skipped. Only creatures that are not friends of the
                    // invoker's allegiance are attacked.
                    if (!aCreature.IsFriendOf(invokerC.strMyAllegiance))
                    {
                        dmAttackRecord atk = new dmAttackRecord();
                        atk.attackerActor = invokerC;
                        atk.defenderActor = aCreature;

                        dmUtilities.CreatureVsCreatureAttack(invokerC, aCreature, atk, false, null, this, DamageTypes.DMG_SPELL, dmg);
                        // Each hit enemy has its cooldowns pushed back by 3.
                        aCreature.PushbackCooldowns(3);

                        dmEmitter impact = game.SpawnEmitterFromArchetype("random_element_impact_emitter");
                        impact.Location = aCreature.Location;
                    }
                }
                game.AddStringToLog("^3" + invokerC.Name + "",invokerC);

                Effect.iAbsorbShieldRemaining = 0;

                // Adds 100 action points to the invoker as part of the blowout.
                invokerC.iCurrentAP += 100;
                invokerC.AddNewStatusEffect("shield_blowout_debuff", invokerC);
                
                // As with the light blowout, the blowout is uncharged and the free-cast flag is
                // cleared.
                bDontChargeResourcesThisCast = true;
                bNextCastIsFree = false;
                bScriptSucceeded = true;
                return true;

            }

        }
        /// <summary>
        /// Hit reaction for the flux shield. Every damage entry feeds the thorns meter. Entries
        /// whose nonElemental flag is false are halved in place, and the defender gets a fifth of
        /// their original amount back as both mana and stamina.
        /// </summary>
        public Object dmscript_flux_shield_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame game = dmUtilities.theGame;

            int manaToReturn = 0;
            int meterFill = 0;
            foreach (DamageData aD in AllDamages)
            {
                // The amount is captured before halving, so the meter and the refund both use the
                // unreduced damage.
                int totalD = aD.iAmountOfDamage;

                // Integer division plus one. For example, 25 damage adds 3 and 0 damage still adds
                // 1, so every entry counts toward the meter.
                meterFill += (totalD / 10) + 1;

                if (aD.nonElemental == false)
                {
                    // Halving the entry in the list changes the damage the defender actually
                    // takes. For example, 25 elemental damage becomes 12 and refunds 5.
                    aD.iAmountOfDamage = aD.iAmountOfDamage / 2;
                    manaToReturn += (totalD / 5);
                }
            }

            if (manaToReturn > 0)
            {
                game.AddStringToLog("^3" + defender.Name + "s^7ɤ Ȯ į ܅ Η Ċ Ŋ Ż ΅ ि ɤ ѷ ľ " + manaToReturn + " ऊ ف ੯ ");
                // The same amount is given as both mana and stamina.
                defender.GiveMana(manaToReturn);
                defender.GiveStamina(manaToReturn);
            }

            // Armor thorns fire only when the defender has the FEAT_ARMOR_THORNS bit set in
            // enabledClassFeatures, and they receive the accumulated meter value.
            if ((defender.enabledClassFeatures & (int)ClassFeatures.FEAT_ARMOR_THORNS) != 0)
            {
                dmUtilities.FireArmorThornsAttack(defender, meterFill);
            }

            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Hit reaction for the light shield. It fills the thorns meter like the flux version but
        /// leaves every damage entry unchanged.
        /// </summary>
        public Object dmscript_light_shield_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame game = dmUtilities.theGame;

            int meterFill = 0;
            foreach (DamageData aD in AllDamages)
            {
                int totalD = aD.iAmountOfDamage;

                meterFill += (totalD / 10) + 1;
                
            }

            if ((defender.enabledClassFeatures & (int)ClassFeatures.FEAT_ARMOR_THORNS) != 0)
            {
                dmUtilities.FireArmorThornsAttack(defender, meterFill);
            }

            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Applies a short pin to b, with a recorded as the source creature. The particle argument
        /// is not used.
        /// </summary>
        public Object dmscript_physical_blowout_pinned(dmActor a, dmActor b, dmParticleEffect p)
        {
            (b as dmCreature).AddNewStatusEffect("ranged_enemy_pinned_short", a as dmCreature);
            return true;
        }
        /// <summary>
        /// Hit reaction for heavy armor that restores stamina. Only entries flagged nonElemental
        /// count. The restored amount scales with the share of maximum health those entries
        /// represent, plus a science-based term and a flat 1. For example, with maxHealth 100,
        /// maxStamina 50, 20 such damage and a science increase of 1.0: 50 * 0.2 * 0.3 = 3, plus 50
        /// * 0.02 * 1 = 1, plus 1, gives 5.
        /// </summary>
        public Object dmscript_heavy_armor_stamina_restore(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame game = dmUtilities.theGame;

            int totalStamina = 0;
            int max = defender.maxStamina;
            int meterFill = 0;

            foreach (DamageData aD in AllDamages)
            {
                if (aD.nonElemental == true)
                {
                    meterFill += aD.iAmountOfDamage;
                }

            }


            float percentOfHealth = (float)meterFill / defender.maxHealth;
            // Scales the health fraction to 30% before it is applied to maximum stamina.
            percentOfHealth *= 0.3f;
            totalStamina = (int)(max * percentOfHealth);
            totalStamina += (int)(max * 0.02f * defender.GetScienceEffectIncrease());
            // The flat +1 means a hit with no qualifying damage and no science bonus still
            // restores 1 stamina and passes the check below.
            totalStamina += 1;
            if (totalStamina > 0)
            {
                game.AddStringToLog("^3" + defender.Name + "" + totalStamina + " ߭ Ș ੯ ");
                defender.GiveStamina(totalStamina);
            }

            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Cleansing stance. It removes every status effect that deals recurring bleed or poison
        /// damage, then applies the stamina-restore stance. bScriptSucceeded is reset to false
        /// first, so a non-creature invoker leaves it false.
        /// </summary>
        public Object dmscript_cast_battle_fervor (dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmCreature cre = invoker as dmCreature;
            if (cre == null)
                return false;

            // Matching effects are collected first and removed in a separate loop, so
            // cre.statusEffects is never modified while it is being enumerated.
            List<dmStatusEffect> removeEffects = new List<dmStatusEffect>();
            foreach (dmStatusEffect aStatus in cre.statusEffects)
            {
                if (aStatus.RecurringDamage != null && aStatus.RecurringDamage.Count > 0)
                {
                    foreach (dmDamageModifier aD in aStatus.RecurringDamage)
                    {
                        // Checks the bleed and poison bits of the modifier's flag. A single
                        // matching modifier is enough to select the whole effect.
                        if (((int)aD.damageTypeFlag & (int)DamageTypes.DMG_BLEED) > 0 || ((int)aD.damageTypeFlag & (int)DamageTypes.DMG_POISON) > 0)
                        {
                            removeEffects.Add(aStatus);
                        }
                    }

                }

            }

            foreach (dmStatusEffect aS in removeEffects)
            {
                // The remaining duration is zeroed before the effect is removed.
                aS.iDurationRemaining = 0;
                cre.RemoveStatusEffect(aS);
            }

            cre.AddNewStatusEffect("heavy_armor_stamina_restore_stance", cre);
            bScriptSucceeded = true;

            return true;
        }

        /// <summary>
        /// Hit reaction for heavy armor that stores bonus damage for the defender's next attack.
        /// Any non-empty damage list adds the truncated science increase, plus 3, plus half the
        /// defender's level. For example, level 7 with a science increase of 2.4 adds 2 + 3 + 3 =
        /// 8.
        /// </summary>
        public Object dmscript_heavy_armor_build_attack_power(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            dmGame game = dmUtilities.theGame;
            bScriptSucceeded = true;
            // An empty or null damage list still counts as success but adds no bonus.
            if (AllDamages == null || AllDamages.Count == 0)
                return true;

            defender.iBonusDamageToNextAttack += (int)defender.GetScienceEffectIncrease() + 3 + defender.iLevel / 2;
            // bBonusDamageAddedThisRound is set on every qualifying hit.
            defender.bBonusDamageAddedThisRound = true;
            game.AddStringToLog("^3" + defender.Name + "", defender);
            return true;
        }

        /// <summary>
        /// Enemy version of the flux shield. It applies the enemy shield through CastShieldPower
        /// and treats either flag being set as failure. It never performs a blowout.
        /// </summary>
        public Object dmscript_enemy_cast_flux_shield(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;

            if (!(invoker is dmCreature))
            {
                return false;
            }
            dmCreature invokerC = (dmCreature)invoker;
            bool bFlagInvalid = false;
            bool bFlagMissing = false;

            dmStatusEffect Effect = CastShieldPower(invokerC, "light_armor_flux_shield_enemy_self", ref bFlagInvalid, ref bFlagMissing);

            if (bFlagInvalid == true || bFlagMissing == true)
            {
                bScriptSucceeded = false;
                return false;
            }
                
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Burst centred on the burster's own location.
        /// </summary>
        public List<dmActor> GatherTargetListInBurst(dmCreature burster, int iBurstRadius, bool bTargetFriendlies, bool bTargetSelf)
        {
            return GatherTargetListInBurst(burster, burster.Location, iBurstRadius, bTargetFriendlies, bTargetSelf);
        }

        /// <summary>
        /// Scans the square of tiles within iBurstRadius of burstLocation in both axes, so a radius
        /// of 1 covers 3x3 tiles and a radius of 3 covers 7x7. Null tiles are skipped. Creatures
        /// are filtered by allegiance unless bTargetFriendlies is true. Other actors are included
        /// only if CanBeTargetedAndDamagedByHero allows it, whatever the friendliness flag says.
        /// Objects that are not actors are ignored.
        /// </summary>
        public List<dmActor> GatherTargetListInBurst(dmCreature burster, LocValue burstLocation, int iBurstRadius, bool bTargetFriendlies, bool bTargetSelf)
        {
            dmGame game =dmUtilities.theGame;
            int x = burstLocation.X;
            int y = burstLocation.Y;
            WorldTile tile = null;
            wgWorldData map = game.theCurrentLevel;
            List<dmActor> targetList = new List<dmActor>();
            for (int i = x - iBurstRadius; i <= x + iBurstRadius; ++i)
            {
                for (int j = y - iBurstRadius; j <= y + iBurstRadius; ++j)
                {
                    tile = map.GetTile(i, j);
                    if (tile != null)
                    {
                        foreach (dmObject anObj in tile.ContainedObjects())
                        {
                            // The burster is dropped before any type check, unless bTargetSelf
                            // allows it.
                            if (!bTargetSelf && anObj == burster)
                            {
                                continue;
                            }

                            if (anObj is dmCreature)
                            {
                                dmCreature targetCreature = (dmCreature)anObj;
                                if (bTargetFriendlies == false && targetCreature.IsFriendOf(burster.strMyAllegiance))
                                {
                                    continue;
                                }
                                targetList.Add(targetCreature);
                                // The continue keeps a creature from also being tested by the
                                // dmActor branch below.
                                continue;
                            }
                            
                            if (anObj is dmActor)
                            {
                                dmActor targetActor = (dmActor)anObj;
                                if (!targetActor.CanBeTargetedAndDamagedByHero())
                                {
                                    continue;
                                }
                                targetList.Add(targetActor);
                                continue;
                                
                            }
                                    
                        }
                    }
                }
            }
            return targetList;
        }

        /// <summary>
        /// Health drain across a radius-3 burst that includes friendlies and excludes the user. The
        /// number of targets is capped by the user's deadpulse count. Targets are taken from the
        /// start of the order set by SortByFlatDistanceFromPlayer. Each hit heals the aggressor by
        /// the HP the defender actually lost. All deadpulses are consumed afterwards.
        /// </summary>
        public Object dmscript_redistribution_of_health(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature user = (dmCreature)invoker;

            int iBurstRadius = 3; // dictates who the effect applies to

            List<dmActor> targetList = GatherTargetListInBurst(user, iBurstRadius, true, false);

            // With no targets the power fails and no deadpulses are spent.
            if (targetList.Count == 0)
                return false;

            dmDamageModifier dmg = new dmDamageModifier(DamageTypes.DMG_SPELL);
            // The bonus is fPercentOfMagicScoreToUse times the magic score, truncated, and it is
            // appended to the modifier's existing dice string.
            int roll = (int)(fPercentOfMagicScoreToUse * user.DetermineMagicScore());
            dmg.strAddedDamage = dmg.strAddedDamage += "+" + roll.ToString();
            targetList.Sort(dmUtilities.SortByFlatDistanceFromPlayer);
           
            // The cap is min(deadpulses, targets). With 0 deadpulses nothing is hit, but the
            // method still returns true. Non-creature actors in the list use up a slot without
            // being attacked.
            for (int i = 0, MaxTargetsWeCanTag = Math.Min(user.GetDeadpulses(), targetList.Count); i<MaxTargetsWeCanTag; ++i)
            {
                if (targetList[i] is dmCreature)
                {
                    dmCreature victim = (dmCreature)targetList[i];
                    dmCreature aggressor = user;
                    bool bForSoulRestore = false;
                    // For undead targets the roles are swapped. The undead creature attacks the
                    // user and is healed by what the user loses, and the attack record is
                    // silenced.
                    if (victim.tags.Contains("undead"))
                    {
                        dmCreature temp = victim;
                        victim = aggressor;
                        aggressor = temp;
                        bForSoulRestore = true;

                    }
                    dmAttackRecord atk = new dmAttackRecord();
                    atk.attackerActor = aggressor;
                    atk.defenderActor = victim;
                    atk.bSilent = bForSoulRestore; // if it's undead don't say anything about
                                                   //the heal portion of the attack
                    dmEmitter life = game.SpawnEmitterFromArchetype("blood_drain_emitter");
                    life.Location = victim.Location;
                    life.EndLocation = aggressor.Location;
                    
                    dmUtilities.CreatureVsCreatureAttack(aggressor, victim, atk, true, null, this, DamageTypes.DMG_SPELL, dmg);
                    // The payload is delivered before iFinalHPLossToDefender is read, so the heal
                    // matches the damage that was applied.
                    atk.DeliverPayload(game);
                    int flow = atk.iFinalHPLossToDefender;
                    aggressor.GiveHealth(flow);

                    if (bForSoulRestore)
                    {
                        game.AddStringToLog("^3" + victim.Name + "" + flow + "^7Ō ٢ ۲ ۍ ʣ ^3" + aggressor.Name + "^7.");
                    }
                }
                
            }
            // Every deadpulse is spent, however many targets were actually hit.
            user.ConsumeAllDeadpulses();
            return true;
        }

        /// <summary>
        /// Costs the user 30% of maximum health, truncated (for example, 87 max health costs 26).
        /// It then applies a regeneration effect, unless the self-damage killed the user.
        /// </summary>
        public Object dmscript_blood_futures(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature user = (dmCreature)invoker;
            dmGame game = dmUtilities.theGame;
            int y = (int)(user.maxHealth * 0.3f);
            user.TakeDamage(y, user);
            game.AddStringToLog("^7" + user.Name + " invests " + y + "");
            // The user died from the payment, so the death is logged and the regeneration effect
            // is not applied.
            if (user.bKilledAndNeedToHandleDeadEvent)
            {
                game.AppendStringToLog("");
                game.AddStringToLog("^1" + user.Name + "");
                return true;
            }
            user.AddNewStatusEffect("status_effect_blood_futures_regen", user);
            return true;
        }
        /// <summary>
        /// One payout of the blood futures effect. If the user has a deadpulse, one is spent and
        /// the user heals 10% of maximum health, truncated (87 gives 8). Otherwise only a log line
        /// is written.
        /// </summary>
        public Object dmscript_blood_futures_returns(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature user = (dmCreature)invoker;
            dmGame game = dmUtilities.theGame;
            if (user.GetDeadpulses() > 0)
            {
                user.ChangeDeadpulses(-1);
                int healToApply = (int)(user.maxHealth * 0.1f);
                game.AddStringToLog("^7" + user.Name + " ࡛ Ф ^2" + healToApply + "");
                user.GiveHealth(healToApply);
            }
            else
            {
                game.AddStringToLog("^7" + user.Name + "");
            }
            return true;
        }
        /// <summary>
        /// Applies the volatile liquidity status to a creature on the endLoc tile. Its duration is
        /// 2 plus the user's current deadpulse count, and the deadpulses are not consumed. For
        /// example, 3 deadpulses give a duration of 5.
        /// </summary>
        public Object dmscript_volatile_liquidity(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature user = (dmCreature)invoker;
            dmCreature target = null;
            WorldTile tile = null;
            wgWorldData map = game.theCurrentLevel;
            tile = map.GetTile(endLoc.X, endLoc.Y);

            if (tile == null)
                return false;

            // If several creatures share the tile, the last one enumerated becomes the target.
            foreach (dmObject anObj in tile.ContainedObjects())
            {
                if (anObj is dmCreature)
                {
                    target = (dmCreature)anObj;
                }
            }

            if (target == null)
                return false;

            // The effect is spawned as its own instance so its duration can be set for this cast
            // before it is applied.
            dmStatusEffect poison = game.SpawnStatusEffectFromArchetype("status_volatile_liquidity");

            poison.iDuration = 2 + user.GetDeadpulses();

            target.AddNewStatusEffect(poison, user);

            dmEmitter trick = game.SpawnEmitterFromArchetype("emitter_poison_splat");
            trick.Location = target.Location;
            trick.EndLocation = target.Location;
            return true;
        }
        /// <summary>
        /// Poison burst around center that skips friendlies and the attacker. The damage string is
        /// twice the attacker's level plus the bonus from stats; level 6 with a bonus of 4 gives
        /// "12+4". Creatures take a full spell attack. Other actors take that string rolled
        /// directly through TakeDamage.
        /// </summary>
        public void AttackAreaWithNecropoisons(dmCreature attacker, LocValue center, int iRadius)
        {
            List<dmActor> targets = GatherTargetListInBurst(attacker, center, iRadius, false, false);

            dmDamageModifier dmod = new dmDamageModifier(DamageTypes.DMG_POISON);
            dmod.strAddedDamage = ((attacker.iLevel * 2)).ToString();
            if (attacker != null)
            {
                dmod.strAddedDamage = dmod.strAddedDamage + "+" + attacker.GetBonusStatusEffectDamageFromStats();
            }

            for(int i = 0; i < targets.Count; ++i)
            {
                if (targets[i] is dmCreature)
                {
                    dmCreature aCrea = (targets[i] as dmCreature);
                    // Creatures already dead or flagged for removal are skipped, so chained kills
                    // in one burst are not attacked again.
                    if (aCrea.bRemove || aCrea.bDead)
                        continue;
                    
                     
                    dmAttackRecord atk = new dmAttackRecord();
                    atk.attackerActor = attacker;
                    atk.defenderActor = aCrea;
                    dmUtilities.CreatureVsCreatureAttack(attacker, aCrea, atk, false, null, null, DamageTypes.DMG_SPELL, dmod);
                }
                else
                {
                    int iDamage = dmUtilities.RollDice(dmod.strAddedDamage);
                    targets[i].TakeDamage(iDamage, attacker);
                }
            }
        }
        /// <summary>
        /// Ice burst with the same shape as the poison burst. The base damage is the attacker's
        /// level, not double it. There is no skip for dead or removed creatures.
        /// </summary>
        public void AttackAreaWithColdDeadFoom(dmCreature attacker, LocValue center, int iRadius)
        {
            List<dmActor> targets = GatherTargetListInBurst(attacker, center, iRadius, false, false);

            dmDamageModifier dmod = new dmDamageModifier(DamageTypes.DMG_ICE);
            dmod.strAddedDamage = (attacker.iLevel ).ToString();
            if (attacker != null)
            {
                dmod.strAddedDamage = dmod.strAddedDamage + "+" + attacker.GetBonusStatusEffectDamageFromStats();
            }

            for (int i = 0; i < targets.Count; ++i)
            {
                if (targets[i] is dmCreature)
                {
                    dmCreature aCrea = (targets[i] as dmCreature);
                    dmAttackRecord atk = new dmAttackRecord();
                    atk.attackerActor = attacker;
                    atk.defenderActor = aCrea;
                    dmUtilities.CreatureVsCreatureAttack(attacker, aCrea, atk, false, null, null, DamageTypes.DMG_SPELL, dmod);
                }
                else
                {
                    int iDamage = dmUtilities.RollDice(dmod.strAddedDamage);
                    targets[i].TakeDamage(iDamage, attacker);
                }
            }
        }

        /// <summary>
        /// Runs when a creature affected by volatile liquidity dies. It poisons the 3x3 area around
        /// the corpse on the inflictor's behalf, then raises an undead_mostly at the same spot,
        /// anchored to the inflictor with a value of 2.
        /// </summary>
        public Object dmscript_volatile_liquidity_kill(dmCreature victim, dmCreature inflictor)
        {
            dmGame game = dmUtilities.theGame;

            AttackAreaWithNecropoisons(inflictor, victim.Location, 1);


            dmActor newGuy = game.SpawnActorFromArchetype("undead_mostly");
            newGuy.Location = victim.Location;
            WorldTile theTile = game.theCurrentLevel.GetTile(victim.Location);
            // The new actor is added to the tile's contained list as well as being given its
            // location.
            game.theCurrentLevel.GetTile(victim.Location).AddObjectToContainedList(newGuy);
            if (newGuy is dmCreature)
            {
                ((dmCreature)newGuy).SetAnchorLocation(inflictor, 2);
            }
            dmEmitter pound = game.SpawnEmitterFromArchetype("emitter_volatile_liquidity_kill");
            pound.Location = victim.Location;
            pound.EndLocation = victim.Location;

            return true;
        }

        /// <summary>
        /// Death explosion of the mostly undead. Health set to -500 marks an explosion that has
        /// already happened, and the early return stops a second explosion when the death is
        /// handled again. The poison burst is credited to the hero, not to the inflictor.
        /// </summary>
        public Object dmscript_mostly_death_explosion(dmCreature victim, dmCreature inflictor)
        {
            if (victim.health == -500)
                return true;

            dmGame game = dmUtilities.theGame;

            dmHero hero = game.dungeonMans;

            AttackAreaWithNecropoisons(hero, victim.Location, 1);
            dmEmitter pound = game.SpawnEmitterFromArchetype("emitter_poison_ring_burst");
            dmAudio.PlayFX("magic_poison_impact");
            pound.Location = victim.Location;
            pound.EndLocation = victim.Location;
            // The marker is set after the burst, and the creature is then flagged for death
            // handling.
            victim.health = -500;
            victim.bKilledAndNeedToHandleDeadEvent = true;

            return true;
        }

        /// <summary>
        /// Summons an undead_mostly at endLoc, and only on a dmDungeonLevel. Every existing
        /// undead_mostly first takes twice its maximum health as self-inflicted damage. The new one
        /// is anchored to the invoker and given its battle effect.
        /// </summary>
        public Object dmscript_conjure_mostly(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;

            if (!(game.theCurrentLevel is dmDungeonLevel))
            {
                game.AddStringToLog("");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            foreach (dmActor aGuy in game.allActors)
            {
                if (aGuy.ArchetypeName == "undead_mostly")
                {
                    aGuy.TakeDamage(aGuy.maxHealth * 2, aGuy);
                }
            }

            dmDungeonLevel level = (dmDungeonLevel)game.theCurrentLevel;

             
            dmMonster newGuy = (dmMonster)level.SpawnCreature(endLoc, "undead_mostly", 2);

            newGuy.SetAnchorLocation(invoker, 2);

            newGuy.AddNewStatusEffect("mostly_battle_effect", newGuy);
            dmEmitter pound = game.SpawnEmitterFromArchetype("necro_poof_emitter");
            pound.Location = newGuy.Location;
            
            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Targets a deadpulse on the endLoc tile and launches a small bolt from the user's tile
        /// centre to the pulse's tile centre. The bolt's end script, explode_deadpulse_execute,
        /// performs the detonation with the user and the pulse as its actors. Success is reported
        /// once the bolt is launched.
        /// </summary>
        public Object dmscript_explode_deadpulse(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature user = (dmCreature)invoker;

            wgWorldData map = game.theCurrentLevel;
            WorldTile toTile = null;
            dmParticleEffect mover = null;
            toTile = map.GetTile(endLoc.X, endLoc.Y);

            bScriptSucceeded = false;

            if (toTile == null)
                return false;
            
            dmDeadpulse deadPulse = null;

            foreach (dmActor anObj in toTile.ContainedObjects())
            {
                if (anObj is dmDeadpulse)
                {
                    deadPulse = (dmDeadpulse)anObj;
                }
            }
            
            if (deadPulse == null)
            {
                game.AddStringToLog("");
                dmAudio.PlayUIFX("ui_failure");
                return false;

            }

            
            mover = game.SpawnParticleEffectFromArchetype("particle_tiny_frost_bolt");
            // Adding 0.5 to each coordinate moves the particle from a tile corner to the tile
            // centre.
            mover.SetExactLocation(new Vector2(user.Location.X + 0.5f, user.Location.Y + 0.5f));
            mover.destination = new Vector2(deadPulse.Location.X + 0.5f, deadPulse.Location.Y + 0.5f);
            mover.script_runOnEnd = "explode_deadpulse_execute";
            mover.script_actorInvoker = user;
            mover.script_actorTarget = deadPulse;
            bScriptSucceeded = true;
            return true;

        }
        /// <summary>
        /// Detonates at once every deadpulse on the startLoc tile, without the travel bolt.
        /// Clipped, wall and empty tiles fail.
        /// </summary>
        public Object dmscript_chain_explode_deadpulse(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature user = (dmCreature)invoker;

            wgWorldData map = game.theCurrentLevel;

            if (user == null)
                return false;
           
            WorldTile atTile = map.GetTile(startLoc);

            if (atTile == null || atTile.bClipped || atTile.IsWall() || atTile.IsEmpty())
                return false;
            
            dmDeadpulse deadPulse = null;

            foreach (dmActor anObj in atTile.ContainedObjects())
            {
                deadPulse = anObj as dmDeadpulse;
                if (deadPulse != null)
                {
                    dmscript_explode_deadpulse_execute(user, deadPulse, null);
                }
            }
            return true;

            

        }
        /// <summary>
        /// Detonation of one deadpulse. It marks the pulse, deals a radius-1 ice burst, and
        /// schedules sp_chain_detonate_deadpulse with a short random delay on each neighbouring
        /// tile that holds an unmarked pulse. It then plays effects, removes the pulse from the
        /// game and adds camera shake.
        /// </summary>
        public Object dmscript_explode_deadpulse_execute(dmActor invoker,dmActor pulseActor, dmParticleEffect p)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature user = (dmCreature)invoker;

            wgWorldData map = game.theCurrentLevel;
            dmDeadpulse deadPulse = (dmDeadpulse)pulseActor;

            bScriptSucceeded = false;
            
            if (deadPulse == null)
            {
                game.AddStringToLog("");
                dmAudio.PlayUIFX("ui_failure");
                return false;

            }

            // Marking the pulse first lets other detonations see that this pulse is already going
            // off and skip it.
            deadPulse.bMarkedForExplosion = true;
            AttackAreaWithColdDeadFoom(user, deadPulse.Location, 1);

            WorldTile toTile = map.GetTile(deadPulse.Location);
            WorldTile nextTile = null;

            // Walks every CompassDirection value from CD_N up to, but not including, CD_MAX.
            for(CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; ++dir)
            {
                nextTile = map.GetTileNeighbor(toTile, dir);
                if (nextTile == null || nextTile.bClipped || nextTile.IsWall() || nextTile.IsEmpty())
                    continue;
                foreach (dmActor anActor in nextTile.ContainedObjects())
                {
                    if ((anActor as dmDeadpulse) != null && ((anActor as dmDeadpulse).bMarkedForExplosion) == false)
                    {
                        dmSpecialPower sp = (dmSpecialPower)game.GetGenerationDataArchetype("sp_chain_detonate_deadpulse");

                        // The delay is between 0.1 and 0.2, so neighbouring pulses go off in a
                        // staggered ripple rather than all at once.
                        game.PrepareDelayedSpecialPower(sp, user, nextTile.Location, nextTile.Location, .1f + (float)dmUtilities.RandomDouble() * .1f);
                    }
                }
            }


            dmEmitter boom = game.SpawnEmitterFromArchetype("emitter_frost_shatter");
            dmAudio.PlayFX("magic_ice_impact");
            boom.Location = deadPulse.Location;
            boom.EndLocation = deadPulse.Location;

            // The emitter takes its location from the pulse before the pulse is removed.
            deadPulse.RemoveMeFromGame(game);

            // The first explosion starts the shake at 100. Explosions during an active shake
            // extend it by only 10 each.
            if (game.camShakeTime == 0)
            {
                game.camShakeTime += 100;
            }
            else
            {
                game.camShakeTime += 10;
            }

            bScriptSucceeded = true;
            return true;

        }
        /// <summary>
        /// Summons a raging_hateglacier at endLoc, on dungeon levels only, after damaging every
        /// existing one for twice its maximum health. A hero invoker picks the battle effect by
        /// level: below 5, 5 to 9, or 10 and up. Other invokers get no battle effect.
        /// </summary>
        public Object dmscript_conjure_hateglacier(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;


            if (!(game.theCurrentLevel is dmDungeonLevel))
            {
                game.AddStringToLog("");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            foreach (dmActor aGuy in game.allActors)
            {
                if (aGuy.ArchetypeName == "raging_hateglacier")
                {
                    aGuy.TakeDamage(aGuy.maxHealth * 2, aGuy);
                }
            }

            dmDungeonLevel level = (dmDungeonLevel)game.theCurrentLevel;


            dmMonster newGuy = (dmMonster)level.SpawnCreature(endLoc, "raging_hateglacier", 5);

            newGuy.SetAnchorLocation(invoker, 5);
            if (invoker is dmHero)
            {
                dmHero hero = invoker as dmHero;

                if (hero.iLevel < 5)
                {
                    newGuy.AddNewStatusEffect("glacier_battle_effect_01", newGuy);
                }
                else if (hero.iLevel < 10)
                {
                    newGuy.AddNewStatusEffect("glacier_battle_effect_02", newGuy);
                }
                else
                {
                    newGuy.AddNewStatusEffect("glacier_battle_effect_03", newGuy);
                }
            }
            // Stats are recalculated after the battle effect is added so the effect is reflected
            // in them.
            newGuy.RecalculateBecauseOfPerkChange();

            dmEmitter pound = game.SpawnEmitterFromArchetype("necro_poof_emitter");
            pound.Location = newGuy.Location;

            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Summons a searing_bloodrager at endLoc, on dungeon levels only, after damaging any
        /// existing one for twice its maximum health. The user pays 30% of maximum health, or 20%
        /// if they hold any deadpulses. Each deadpulse then lets the bloodrager bleed one enemy
        /// within 5 tiles of endLoc, and each hit spends that pulse and grows the summon's maximum
        /// health.
        /// </summary>
        public Object dmscript_conjure_bloodrager(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;

            if (!(game.theCurrentLevel is dmDungeonLevel))
            {
                game.AddStringToLog("");
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }
            
            foreach (dmActor aGuy in game.allActors)
            {
                if (aGuy.ArchetypeName == "searing_bloodrager")
                {
                    aGuy.TakeDamage(aGuy.maxHealth * 2, aGuy);
                }
            }

            dmCreature user = invoker as dmCreature;

            if (user == null)
                return false;

            dmHero hero = invoker as dmHero;

            // The count is read before the self-damage and spawn, and it sets both the health cost
            // and the maximum number of bleed targets.
            int iPulses = user.GetDeadpulses();
            if (iPulses == 0)
            {
                user.TakeDamage((int)(user.maxHealth * 0.3f), user);
            }
            else
            {
                user.TakeDamage((int)(user.maxHealth * 0.2f), user);
            }
            

            dmDungeonLevel level = (dmDungeonLevel)game.theCurrentLevel;


            dmMonster newGuy = (dmMonster)level.SpawnCreature(endLoc, "searing_bloodrager", 5);

            newGuy.SetAnchorLocation(invoker, 5);

            dmEmitter draining = game.SpawnEmitterFromArchetype("blood_drain_emitter");
            draining.Location = user.Location;
            draining.EndLocation = endLoc;
            int iCounter = 0;
            if (iPulses > 0)
            {
                List<dmCreature> targets = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 5);
                foreach (dmCreature aTarget in targets)
                {
                    // The user, undead creatures and non-enemies are never drained.
                    if (aTarget != user && !aTarget.tags.Contains("undead") && aTarget.IsEnemyOf(user.strMyAllegiance))
                    {
                        dmAttackRecord atk = new dmAttackRecord();
                        atk.attackerActor = user;
                        atk.defenderActor = aTarget;
                        // The bleed is pre-loaded into the attack record as the bloodrager's level
                        // in d4s (level 5 rolls "5d4"). The attack is credited to the bloodrager,
                        // not the user.
                        atk.damageToDefender.Add(new DamageData(dmUtilities.RollDice(newGuy.iLevel + "d4"), DamageTypes.DMG_BLEED));
                        dmUtilities.CreatureVsCreatureAttack(newGuy, aTarget, atk, false, null, this, DamageTypes.DMG_SPELL, null);


                    draining = game.SpawnEmitterFromArchetype("blood_drain_emitter");
                    draining.Location = aTarget.Location;
                    draining.EndLocation = endLoc;

                    ++iCounter;
                        // Stops after iPulses hits, so one deadpulse is spent per drained enemy.
                        if (iCounter >= iPulses)
                            break;
                    }
                }
            }

            user.ChangeDeadpulses(iCounter * -1);
            // Adds 20% of the base maximum health per hit, truncated. For example, 50 maximum
            // health with 3 hits gives 50 + 30 = 80, and health is then filled to the new maximum.
            newGuy.maxHealth += (int)(newGuy.maxHealth * 0.2f * iCounter);
            newGuy.health = newGuy.maxHealth;

            if (hero != null)
            {
                if (hero.iLevel < 5)
                {
                    newGuy.AddNewStatusEffect("bloodrager_battle_effect_01", newGuy);
                }
                else if (hero.iLevel < 10)
                {
                    newGuy.AddNewStatusEffect("bloodrager_battle_effect_02", newGuy);
                }
                else
                {
                    newGuy.AddNewStatusEffect("bloodrager_battle_effect_03", newGuy);
                }
            }
            newGuy.RecalculateBecauseOfPerkChange();
            // The bloodrager's action points are set to 200 as it enters play.
            newGuy.iCurrentAP = 200;

            dmEmitter pound = game.SpawnEmitterFromArchetype("necro_poof_emitter");
            pound.Location = newGuy.Location;

            bScriptSucceeded = true;
            return true;
        }
    }
}
