/*
 * Carries out a special power once it lands. ReleasePayloadOnTargets runs UsePowerOnTarget on
 * every targeted creature, damages creatures caught in the impact burst and blast squares, and
 * then starts the cooldown that TickCooldown counts down. UsePowerOnTarget is the shared core:
 * melee, ranged and magic attacks, typed extra damage, charge, bull rush, knockback, healing,
 * status effects, emitters and position swaps all go through it. The script methods spawn homing
 * particles or emitters, pass them to UsePowerOnTarget, and set follow-up script names on those
 * particles so that another script runs when the particle ends. The swamp boss scripts keep their
 * phase, hidden flag and countdown in the special variables of one status effect that stays on the
 * monster.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        /// <summary>
        /// Applies the power to each entry of targetedCreatures, then handles the area damage
        /// around endLocation, then resets casting and cooldown state. Every path reaches the final
        /// return, so callers always get true.
        /// </summary>
        public bool ReleasePayloadOnTargets(dmActor attacker, LocValue endLocation)
        {
            dmGame theGame = dmUtilities.theGame;

            //Apply the actual power effects
            for (int i = 0; i < targetedCreatures.Length; i++)
            {
                // Passes a null particle, so the magic damage records built inside
                // UsePowerOnTarget are not queued on any effect for later delivery.
                UsePowerOnTarget(attacker, targetedCreatures[i], endLocation, null);
            }

            //Handle impact burst/blast
            if (impact_blast > 0 || impact_burst > 0)
            {
                // Collects burst and blast victims in one list, so a creature covered by both
                // squares is damaged only once.
                List<dmCreature> impactHit = new List<dmCreature>();

                //The 'impact burst' does damage to all neighbors of the target member
                if (impact_burst > 0)
                {
                    // The burst covers a square centred on endLocation with impact_burst tiles on
                    // each side. For example, burst 1 at (10,10) scans x and y from 9 to 11, which
                    // is nine tiles including the centre.
                    int x = endLocation.X;
                    int y = endLocation.Y;
                    for (int i = x - impact_burst; i <= x + impact_burst; i++)
                    {
                        for (int j = y - impact_burst; j <= y + impact_burst; j++)
                        {
                            // Coordinates past the map edge give a null tile and are skipped
                            // rather than scanned.
                            if (theGame.theCurrentLevel.GetTile(i, j) == null)
                                continue;
                            foreach (dmObject obj in theGame.theCurrentLevel.GetTile(i, j).ContainedObjects())
                            {
                                // Only the attacker is excluded. Creatures already hit through
                                // targetedCreatures can still take impact damage here.
                                if (obj is dmCreature && !impactHit.Contains((dmCreature)obj) &&
                                    obj != attacker)
                                {
                                        impactHit.Add((dmCreature)obj);
                                }
                            }
                        }
                    }
                }

                //the 'impact blast' extends the targets forward in the direction attacked
                if (impact_blast > 0)
                {
                    // The blast square is centred one step beyond endLocation along
                    // attackDirection. With blast 1, a step of (+1,0) from (10,10) moves the
                    // centre to (11,10) and scans x from 10 to 12 and y from 9 to 11.
                    int x = endLocation.X + (int)dmUtilities.GetVectorFromCompassDirection(attackDirection).X;
                    int y = endLocation.Y + (int)dmUtilities.GetVectorFromCompassDirection(attackDirection).Y;
                    for (int i = x - impact_blast; i <= x + impact_blast; i++)
                    {
                        for (int j = y - impact_blast; j <= y + impact_blast; j++)
                        {
                            if (theGame.theCurrentLevel.GetTile(i, j) == null)
                                continue;
                            foreach (dmObject obj in theGame.theCurrentLevel.GetTile(i, j).ContainedObjects())
                            {
                                if (obj is dmCreature && !impactHit.Contains((dmCreature)obj) &&
                                    obj != attacker)
                                {
                                    impactHit.Add((dmCreature)obj);
                                }
                            }
                        }
                    }
                }

                if (impactHit.Count > 0)
                {
                    foreach (dmCreature cr in impactHit)
                    {
                        // The dice are rolled separately for each creature, so creatures hit by
                        // the same impact can take different amounts.
                        cr.TakeDamage(dmUtilities.RollDice(impact_damage), attacker);
                    }
                }
            }

            //Power has been cast, put it on cooldown
            iRoundsSpentCasting = 0;
            // A null or empty cooldown string falls back to 6 rounds. Any other value is parsed by
            // GetIntValue.
            if ( strCooldownRounds != null && strCooldownRounds != "")
            {
                iCooldownRounds = dmUtilities.GetIntValue(strCooldownRounds);
            }

            else
            {
                iCooldownRounds = 6;
            }

            // Clears the flag so the origin emitter can play again on the next launch.
            bLaunchEffectHasBeenPlayed = false;
            return true;
        }

        /// <summary>
        /// Uses the victim's current tile as the end location, which makes the charge and bull rush
        /// location checks in the main overload pass as long as the victim has not moved.
        /// </summary>
        public void UsePowerOnTarget(dmActor attacker, dmCreature victim, dmParticleEffect attackParticle)
        {
            UsePowerOnTarget(attacker, victim, victim.Location, attackParticle);
        }

        /// <summary>
        /// Core of every power use. Attack results are folded into bResult, which decides whether
        /// the magic damage loop keeps going and whether charge, bull rush or knockback movement
        /// happens. Status effects, fear, daze, paralysis and the hit emitter are applied whether
        /// or not the attacks succeeded.
        /// </summary>
        public void UsePowerOnTarget(dmActor attacker, dmCreature victim, LocValue endLocation, dmParticleEffect attackParticle)
        {
            dmGame theGame = dmUtilities.theGame;

            bool bResult = true;

            //perform melee attack
            if (attacker is dmCreature)
            {
                dmCreature creature = (dmCreature)attacker;
                creature.fTimerTillOOC = 10.0f;
                if (iNumMeleeAttacks > 0)
                {
                    //If moving/knocking yourself into the target, only one attack
                    if (creature != victim || powerMoveType == SpecialMovementType.Knockback)
                    {
                        // bReturn is set by the first attack and replaced only while it is false,
                        // so it ends true if any of the iNumMeleeAttacks calls returned true.
                        // Later calls still run but cannot clear it.
                        bool bReturn = false;
                        for (int i = 0; i < iNumMeleeAttacks; i++)
                        {
                            if (!bReturn)
                            {
                                bReturn = dmUtilities.MeleeAttack(creature, (dmActor)victim, theGame, this, (dmWeapon)creature.equippedItems[(int)ESlot.ES_Limbs]);
                            }
                            else
                            {
                                dmUtilities.MeleeAttack(creature, (dmActor)victim, theGame, this, (dmWeapon)creature.equippedItems[(int)ESlot.ES_Limbs]);
                            }
                        }
                        bResult = bReturn;
                        // The kill handler runs only after all melee swings, and only if the
                        // victim is flagged as killed.
                        if (victim.bKilledAndNeedToHandleDeadEvent)
                            OnPowerTargetKilled(creature, victim);
                    }
                }

                //perform ranged attack
                if (iNumRangedAttacks > 0 || iAutoRangedAttacks > 0)
                {
                    // A power aimed at its own user makes no ranged attack unless its move type is
                    // Knockback. This matches the melee guard.
                    if (attacker != victim || powerMoveType == SpecialMovementType.Knockback)
                    {
                        dmWeapon weapon = null;
                        if (creature.equippedItems[(int)ESlot.ES_MissileWeapon] != null)
                            weapon = (dmWeapon)creature.equippedItems[(int)ESlot.ES_MissileWeapon];
                        // The ranged loop starts from the melee result. If melee already returned
                        // true, the ranged results are not recorded, but every shot is still
                        // fired.
                        bool bReturn = bResult;
                        // The number of shots is the larger of the two counts. For example, 1
                        // manual and 3 automatic ranged attacks give 3 shots, not 4.
                        for (int i = 0; i < Math.Max(iNumRangedAttacks, iAutoRangedAttacks); i++)
                        {
                            if (!bReturn)
                            {
                                bReturn = dmUtilities.RangedAttack(creature, victim, theGame, this, weapon);
                            }
                            else
                            {
                                dmUtilities.RangedAttack(creature, victim, theGame, this, weapon);
                            }
                        }
                        bResult = bReturn;
                    }
                }
            }

            dmEmitter theEmitter = null;
            // Scripts set bLaunchEffectHasBeenPlayed before calling in here, which suppresses this
            // origin emitter when they spawn their own particles. Powers that need no targets
            // never play it here.
            if (strOriginEmitter != null && bNeedsTargets && !bLaunchEffectHasBeenPlayed)
            {
                //launch the 'origin emitter' effect on the victim before doing the damage
                wgWorldData theLevel = theGame.theCurrentLevel;
                WorldTile originTile = theLevel.GetTile(attacker.Location);
                WorldTile endTile = theLevel.GetTile(victim.Location);
                // The emitter is spawned only if the origin tile or the victim's tile is explored.
                // The played flag is still set below, so an unseen launch is not replayed for this
                // call.
                if (originTile.bExplored || endTile.bExplored) //only play if area is visible
                {
                    theEmitter = theGame.SpawnEmitterFromArchetype(strOriginEmitter);
                    theEmitter.Location = attacker.Location;
                    theEmitter.EndLocation = victim.Location;
                    // An emitter that should anchor to the consumed actor attaches to the actor
                    // that is consuming the attacker. Otherwise it attaches to the attacker itself
                    // when anchoring is enabled.
                    if (theEmitter.bShouldAnchorToConsumedActor)
                        theEmitter.SetAnchorActor((dmActor)attacker.objectConsumingMe);
                    else if (theEmitter.bShouldAnchorEffects)
                        theEmitter.SetAnchorActor(attacker);
                }
                bLaunchEffectHasBeenPlayed = true;
            }

            //perform magic attack
            if (iNumMagicAttacks > 0)
            {
                // Same accumulation rule as the ranged loop. The magic calls also receive the
                // origin emitter, which stays null when none was spawned.
                bool bReturn = bResult;
                for (int i = 0; i < iNumMagicAttacks; i++)
                {
                    if (!bReturn)
                    {
                        bReturn = dmUtilities.MagicAttack(attacker, victim, this, theGame, attackParticle, theEmitter);
                    }
                    else
                    {
                        dmUtilities.MagicAttack(attacker, victim, this, theGame, attackParticle, theEmitter);
                    }
                }
                bResult = bReturn;
            }

            //extra magical damage
            if (attacker is dmHazard || attacker is dmTrap)
                attacker = dmUtilities.GetOverseerMonster(attacker.Name, theGame.theCurrentLevel.DetermineThreatFromLocation(attacker.Location));
            // For a hazard or trap attacker, the attacker variable has just been replaced by an
            // overseer monster chosen by name and by the threat level at its location. That
            // monster is used for the extra damage and for every later step, and the later casts
            // treat it as a creature.
            dmAttackRecord attackRec = new dmAttackRecord();
            attackRec.attackerActor = attacker;
            attackRec.defenderActor = victim;
            // This aliases the power's own list rather than copying it, so the sort below reorders
            // magicDamageToDeal in place.
            List<dmDamageModifier> magicDamages = magicDamageToDeal;
            if (magicDamages != null)
            {
                magicDamages.Sort(dmUtilities.SortDamagesPhysicalFirst);
                foreach (dmDamageModifier modifier in magicDamages)
                {
                    // Each modifier is cloned so that adding the magic score and the level does
                    // not change the stored modifier between uses.
                    dmDamageModifier cloneModifier = new dmDamageModifier( modifier );
                    //handle spell damage add to attacker's magic score
                    if ((modifier.damageTypeFlag & ( DamageTypes.DMG_SPELL |
                                                     DamageTypes.DMG_FIRE |
                                                     DamageTypes.DMG_ICE |
                                                     DamageTypes.DMG_STARLIGHT |
                                                     DamageTypes.DMG_POISON |
                                                     DamageTypes.DMG_PURPLE
                                                    )) != 0)
                    {
                        // Elemental and spell damage scales with the attacker's magic score and is
                        // truncated to an int. For example, a 0.5 fraction with a score of 15
                        // gives 7, so an added damage of "1d6" becomes "1d6+7". A null string
                        // becomes "+7", because C# treats null as empty when concatenating.
                        int iAdd = (int)((float)fPercentOfMagicScoreToUse 
                            * (float)attacker.DetermineMagicScore());
                        cloneModifier.strAddedDamage = cloneModifier.strAddedDamage + "+" + iAdd.ToString();
                    }
                    // The [level] token is replaced only for creature attackers. Other attackers
                    // keep the literal token in the string.
                    if (cloneModifier.strAddedDamage != null && attacker is dmCreature)
                        cloneModifier.strAddedDamage =
                            cloneModifier.strAddedDamage.Replace("[level]", ((dmCreature)attacker).iLevel.ToString());
                    // The first modifier that fails ends the loop and sets bResult to false. The
                    // remaining modifiers are skipped, and the charge, bull rush and knockback
                    // steps below are suppressed.
                    if (!dmUtilities.CreatureVsCreatureAttack((dmCreature)attacker, victim,
                        attackRec, attackParticle != null, null, this, DamageTypes.DMG_SPELL, cloneModifier))
                    {
                        bResult = false;
                        break;
                    }
                    // With a particle, each record is queued on it to be delivered later rather
                    // than being dropped.
                    if (attackParticle != null)
                        attackParticle.AddPayloadToDeliver(attackRec);
                    // A fresh record is created for each modifier, so the record already handed to
                    // the particle is not overwritten.
                    attackRec = new dmAttackRecord();
                    attackRec.attackerActor = attacker;
                    attackRec.defenderActor = victim;
                }
            }

            //special movement actor
            if (bResult == true && bChargeAttack && victim.Location == endLocation && attacker is dmCreature)
            {
                dmActor actor = (dmActor)attacker;
                // The charge dashes the attacker to the tile one step past the victim's tile,
                // along the direction computed between the two positions. The dash is skipped if
                // that tile is missing or is the attacker's own tile.
                LocValue goalLoc = victim.Location;
                CompassDirection dir = dmUtilities.GetDirectionFrom(goalLoc, actor.Location);
                Vector2 vec = dmUtilities.GetVectorFromCompassDirection(dir);
                goalLoc += vec;
                WorldTile goalTile = theGame.theCurrentLevel.GetTile(goalLoc );
                if( goalTile != null && goalTile.Location != attacker.Location)
                   dmUtilities.CreatureSpecialMovement(actor, goalTile, 8.0f, theGame,
                    SpecialMovementType.Dash, true);
            }
            // Bull rush requires success and a victim still on the end location. It knocks the
            // victim away, then dashes the attacker to the tile next to where the victim landed,
            // at speed 12.
            if (bResult == true && iBullRushDistance > 0 && victim.Location == endLocation && attacker is dmCreature)
            {
                dmActor actor = (dmActor)attacker;
                // The knockback returns the tile the victim ended on, and the follow-up dash is
                // aimed relative to that tile.
                WorldTile victimEnd = dmUtilities.CreatureKnockback((dmCreature)attacker, victim, iBullRushDistance, 12);

                CompassDirection dir = dmUtilities.GetDirectionFrom(victimEnd.Location, actor.Location);
                LocValue goalLoc = victimEnd.Location;
                Vector2 vec = dmUtilities.GetVectorFromCompassDirection(dir);
                goalLoc += vec;
                WorldTile goalTile = theGame.theCurrentLevel.GetTile(goalLoc);
                if (goalTile != null && goalTile.Location != attacker.Location)
                    dmUtilities.CreatureSpecialMovement(actor, goalTile, 12.0f, theGame,
                        SpecialMovementType.Dash, true, true);
            }

            //knockback actor
            else
                if (bResult == true && iKnockBackDistance > 0)
                {
                    // The else binds to the bull rush test, so plain knockback happens only when
                    // the bull rush branch did not run. When attacker and victim share a tile
                    // there is no direction, so a random knockback is used, and it may replace
                    // victim through ref.
                    if (attacker.Location == victim.Location)
                        dmUtilities.RandomCreatureKnockback(attacker, ref victim, iKnockBackDistance, 16);
                    else
                        dmUtilities.CreatureKnockback(attacker, victim, iKnockBackDistance, 16);
                }

            //heal and stuff for player
            if (attacker is dmCreature)
            {
                // Healing goes to the victim, with the amount parsed from strHealing. It runs for
                // creature attackers regardless of whether the attacks hit.
                if (strHealing != "" && strHealing != null)
                    dmUtilities.HealCreature(victim, dmUtilities.GetIntValue(strHealing), (dmCreature)attacker, false);

                //friendly fire type stuff
                if (friendlyFireType == PowerFriendlyFireType.only_target_friendlies)
                {
                    // For powers that only target friendlies, a friendly victim forces the result
                    // to true.
                    if (victim.IsFriendOf(((dmCreature)attacker).strMyAllegiance)) // yes, friendly fire. lol
                    {
                        bResult = true; // this means 'do not dodge -or- miss this power'
                    }
                }
            }

            //status effects
            foreach (KeyValuePair<string, int> pair in statusEffectsApplied)
            {
                int iAttempt = 0;
                // A friendly target of a friendlies-only power gets an attempt of 200, which
                // always clears the threshold of 100. This line casts attacker to dmCreature
                // whenever that friendly fire type is set.
                if (friendlyFireType == PowerFriendlyFireType.only_target_friendlies && victim.IsFriendOf(((dmCreature)attacker).strMyAllegiance))// yes, friendly fire. lol
                    iAttempt = 200; // Boost to overcome modifier
                else
                {
                    iAttempt += pair.Value;
                    // Otherwise the chance adds a roll from RandomInt() % 100. With a chance value
                    // of 30, the effect lands only when that roll is 70 or more.
                    iAttempt += dmUtilities.RandomInt() % 100;
                }
                if (iAttempt >= 100)
                {
                    victim.AddNewStatusEffect(pair.Key, attacker);
                }
            }

            // Fear, daze and paralysis are unconditional flags. They ignore bResult and any roll.
            if (bCauseFear)
                victim.ApplyFleeCondition(attacker);

            if (bCauseDaze)
                victim.ApplyDazedCondition();

            if (bCauseParalyze)
                victim.ApplyParalyzedCondition();

            // Unlike the origin emitter, this emitter is spawned without any visibility check. It
            // reuses theEmitter, and the earlier value is no longer needed.
            if (strHitTargetEmitter != null)
            {
                //launch the 'hit target emitter' effect on the victim
                theEmitter = theGame.SpawnEmitterFromArchetype(strHitTargetEmitter);
                theEmitter.Location = victim.Location;
                theEmitter.EndLocation = victim.Location;
                if (theEmitter.bShouldAnchorToConsumedActor)
                    theEmitter.SetAnchorActor((dmActor)victim.objectConsumingMe);
                else if (theEmitter.bShouldAnchorEffects)
                    theEmitter.SetAnchorActor(victim);
            }

            if(bSwapAttack && attacker is dmCreature)
            {
                // We've already damaged the target, and the message has been logged - blindly swap positions and
                // hope for the best.
                WorldTile attackerTile = theGame.theCurrentLevel.GetTile(attacker.Location);
                // Both tiles are captured before either move, so the attacker dashes into the
                // victim's old tile and the victim is knocked into the attacker's old tile.
                WorldTile victimTile = theGame.theCurrentLevel.GetTile(victim.Location);
                dmActor victimActor = victim;
                dmUtilities.CreatureSpecialMovement(attacker, victimTile, 4.0f, theGame, SpecialMovementType.Dash, true, true);
                dmUtilities.CreatureSpecialMovement(victimActor, attackerTile, 4.0f, theGame, SpecialMovementType.Knockback, true, true);
                dmUtilities.bVerboseDebug1 = true;
            }

            // Resetting the flag after each target lets a later call play the origin emitter
            // again, unless a script sets the flag first.
            bLaunchEffectHasBeenPlayed = false;
        }

        /// <summary>
        /// Counts the cooldown down by one per call and stops at zero. While it stays at zero, each
        /// call rerolls the current stamina cost from strBaseStamCost.
        /// </summary>
        public void TickCooldown()
        {
            if (iCooldownRounds > 0)
                iCooldownRounds--;

            if (iCooldownRounds == 0)
            {
                iCurrentStamCost = dmUtilities.RollDice(strBaseStamCost);
            }
        }

        /// <summary>
        /// Each of the three tooltip variables is parsed into an int and substituted into
        /// strMenuDescription by ReplaceVariablesInStringNumber.
        /// </summary>
        public string GetPowerTooltip()
        {
            int iTargetPatternallDescriptionVariable1 = dmUtilities.GetIntValue(tooltipVar1);
            int iTargetPatternallDescriptionVariable2 = dmUtilities.GetIntValue(tooltipVar2);
            int iTargetPatternallDescriptionVariable3 = dmUtilities.GetIntValue(tooltipVar3);

            string str =  dmUtilities.ReplaceVariablesInStringNumber(strMenuDescription,
                iTargetPatternallDescriptionVariable1,
                iTargetPatternallDescriptionVariable2,
                iTargetPatternallDescriptionVariable3);

            return str;
        }

        /////SCRIPTS
        #region Scripts

        public object modifypower_bolt_of_foom_bounce(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Fires a homing firebolt from the invoker at the damageable actor on endLoc and
            // applies the power through it. It then names bolt_of_foom_bounce as the script to run
            // when the bolt ends. It returns false and leaves bScriptSucceeded false in every
            // case.
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            bScriptSucceeded = false;

            WorldTile theCurrentTargetTile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (theCurrentTargetTile == null) return bScriptSucceeded;
            dmActor creature = theCurrentTargetTile.GetActorThatCanBeDamagedFromContainsObjects();
            if (creature == null) return bScriptSucceeded;

            dmParticleEffect newFireBolt = theGame.SpawnParticleEffectFromArchetype("particle_homing_firebolt");
            newFireBolt.Location = invoker.Location;
            newFireBolt.destination = creature.Location;
            newFireBolt.bSuspendGameWhileExists = true;
            // Setting this flag first stops UsePowerOnTarget from also spawning the origin emitter
            // on top of the homing bolt.
            bLaunchEffectHasBeenPlayed = true;

            if (creature is dmCreature)
            {
                // The power is applied with the bolt as its particle, so the magic damage records
                // are queued on the bolt. The script fields are set afterwards on the same object.
                this.UsePowerOnTarget(invoker, (dmCreature)creature, newFireBolt);
                newFireBolt.script_actorInvoker = invoker;
                newFireBolt.script_actorTarget = creature;
                newFireBolt.script_archetypeOfPower = "sp_bolt_of_foom";
                newFireBolt.script_runOnEnd = "bolt_of_foom_bounce";
            }

            bScriptSucceeded = false;
            return false;
        }

        public object dmscript_bolt_of_foom_bounce(dmActor invoker, dmActor targetActor, dmParticleEffect p)
        {
            // Runs when the first bolt ends. It picks a random non-friendly creature within range
            // 6 and line of sight of the struck actor and fires a second bolt from there.
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            bScriptSucceeded = false;

            dmCreature caster = invoker as dmCreature;
            if (caster == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // A null or empty result from the range query ends the script as a failure.
            List<dmCreature> creaturesInRange = dmUtilities.GetAllCreaturesInLOSAndRange(targetActor.Location, 6);

            if (creaturesInRange == null || creaturesInRange.Count == 0)
            {
                bScriptSucceeded = false;
                return false;
            }

            // Friends of the caster and the actor just struck are removed, so the bounce never
            // returns to the same target.
            creaturesInRange.RemoveAll(c => c.IsFriendOf(caster.strMyAllegiance));
            creaturesInRange.RemoveAll(c => c == targetActor);

            if (creaturesInRange.Count == 0)
            {
                bScriptSucceeded = false;
                return false;
            }

            // For example, with three candidates the remainder of RandomInt() by 3 selects index
            // 0, 1 or 2.
            dmCreature nextTarget = creaturesInRange[dmUtilities.RandomInt() % creaturesInRange.Count];

            dmParticleEffect newFireBolt = theGame.SpawnParticleEffectFromArchetype("particle_homing_firebolt");
            newFireBolt.Location = targetActor.Location;
            newFireBolt.destination = nextTarget.Location;
            newFireBolt.bSuspendGameWhileExists = true;
            bLaunchEffectHasBeenPlayed = true;

            // This second bolt sets no end script here, so the chain stops after one bounce.
            this.UsePowerOnTarget(invoker, nextTarget, newFireBolt);

            bScriptSucceeded = true;
            return true;
        }

        public object modifypower_bolt_of_foom_frost(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Works like the firebolt launch, but with an ice bolt and ice damage. It returns
            // false with the flag false.
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            bScriptSucceeded = false;

            WorldTile theCurrentTargetTile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (theCurrentTargetTile == null) return bScriptSucceeded;
            dmActor creature = theCurrentTargetTile.GetActorThatCanBeDamagedFromContainsObjects();
            if (creature == null) return bScriptSucceeded;

            dmParticleEffect newFrostBolt = theGame.SpawnParticleEffectFromArchetype("particle_homing_icebolt");
            newFrostBolt.Location = invoker.Location;
            newFrostBolt.destination = creature.Location;
            newFrostBolt.bSuspendGameWhileExists = true;
            // The first magic damage modifier is replaced with an ice modifier built from its
            // added damage and multiplier. The list must be non-empty, and the replacement stays
            // in this instance's list for later uses.
            dmDamageModifier mod1 = this.magicDamageToDeal[0];
            dmDamageModifier mod2 = new dmDamageModifier("ice," + mod1.strAddedDamage + "," + mod1.fDamageMultiplier);
            this.magicDamageToDeal[0] = mod2;
            // Suppresses the origin emitter because the ice bolt supplies its own visual.
            bLaunchEffectHasBeenPlayed = true;

            if (creature is dmCreature)
            {
                this.UsePowerOnTarget(invoker, (dmCreature)creature, newFrostBolt);
            }

            bScriptSucceeded = false;
            return false;
        }

        public object modifypower_stick_and_move_add_mfss(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Puts the caster into multishot_stance and gives it one more secondary ranged attack.
            dmGame theGame = dmUtilities.theGame;

            // A non-creature invoker gets a false flag but a true return value.
            if (!(invoker is dmCreature))
            {
                bScriptSucceeded = false;
                return true;
            }

            dmCreature caster = invoker as dmCreature;

            caster.AddNewStatusEffect("multishot_stance", caster);
            // Each run adds one more attack. Nothing here takes it away.
            ++caster.iSecondaryRangedAttacks;

            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_hero_power_drive(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Fires a power drive at the damageable actor on endLoc. It returns the arrow particle
            // so a caller can attach an end script, or null when the level is not a dungeon level
            // or there is no tile or target.
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            bScriptSucceeded = false;

            if (!(theLevel is dmDungeonLevel))
                return null;

            WorldTile theCurrentTargetTile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (theCurrentTargetTile == null) return null;
            dmActor creature = theCurrentTargetTile.GetActorThatCanBeDamagedFromContainsObjects();
            if (creature == null) return null;

            dmEmitter newEmitter = theGame.SpawnEmitterFromArchetype("emitter_charge_power_drive");
            // The emitter, the arrow and its subtrail all start half a tile above the invoker. The
            // arrow and subtrail also aim half a tile above the target.
            newEmitter.SetExactLocation(
                new Vector2( (float)invoker.Location.X, invoker.Location.Y - 0.5f ));
                newEmitter.EndLocation = creature.Location;
                newEmitter.bSuspendGameWhileExists = true;

                dmParticleEffect newParticle = theGame.SpawnParticleEffectFromArchetype("particle_powerdrive_arrow");
                newParticle.bLaunchDrawlocOverridden = true;
                newParticle.drawLoc = new Vector2((float)invoker.Location.X, invoker.Location.Y - 0.5f);
                newParticle.Location = invoker.Location;
                newParticle.destination = new Vector2(creature.Location.X, creature.Location.Y - 0.5f);
                // Both particles wait 0.8 before moving, so they launch after the charge emitter
                // has begun.
                newParticle.SetStartDelay(0.8f, false);
                newParticle.bSuspendGameWhileExists = true;

                dmParticleEffect newSubTrail = theGame.SpawnParticleEffectFromArchetype("particle_powerdrive_arrow_subtrail");
                newSubTrail.bLaunchDrawlocOverridden = true;
                newSubTrail.drawLoc = new Vector2((float)invoker.Location.X, invoker.Location.Y - 0.5f);
                newSubTrail.Location = invoker.Location;
                newSubTrail.destination = new Vector2(creature.Location.X, creature.Location.Y - 0.5f);
                newSubTrail.SetStartDelay(0.8f, false);
                newSubTrail.bSuspendGameWhileExists = true;

                if (creature is dmCreature)
                {
                    // The invoker is cast to dmCreature without a check, so this branch requires a
                    // creature invoker.
                    dmCreature c1 = (dmCreature)invoker;
                    dmCreature c2 = (dmCreature)creature;

                    this.UsePowerOnTarget(c1, c2, newParticle);
                }

                bScriptSucceeded = true;
                // Returns the particle as an object, and the burning variant casts it back.
                return newParticle;
        }

        public object modifypower_hero_burning_power_drive(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Runs the plain power drive, and on success makes the arrow trigger
            // powerdrive_burning_explosion when it ends.
            dmParticleEffect newParticle = (dmParticleEffect)this.dmscript_hero_power_drive(invoker, startLoc, endLoc);

            if (newParticle != null && bScriptSucceeded)
            {
                newParticle.script_runOnEnd = "powerdrive_burning_explosion";
                newParticle.script_actorInvoker = invoker;
                WorldTile theCurrentTargetTile = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
                // Only the first object on the target tile becomes the script target. Each
                // contained object is cast to dmActor by the foreach.
                foreach (dmActor act in theCurrentTargetTile.ContainedObjects())
                {
                    newParticle.script_actorTarget = act;
                    break;
                }
            }

            // Always returns null, even though the power drive itself returned a particle.
            return null;
        }

        public object dmscript_powerdrive_burning_explosion(dmActor invoker, dmActor targetActor, dmParticleEffect p)
        {
            // Sets every monster other than the invoker on the tiles neighbouring the blast centre
            // on fire.
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theDLevel = theGame.theCurrentLevel as dmDungeonLevel;

            // The centre is the particle's tile, or the target actor's tile when one was recorded.
            WorldTile centerTile = theDLevel.GetTile(p.Location);
            if (targetActor != null)
            {
                centerTile = theDLevel.GetTile(targetActor.Location);
            }

            // Steps through every compass value from CD_N up to CD_MAX and asks for each
            // neighbour. The centre tile itself is not visited.
            for (CompassDirection dir = CompassDirection.CD_N; dir != CompassDirection.CD_MAX; ++dir)
            {
                WorldTile returnedTile = theDLevel.GetTileNeighbor(centerTile, dir);

                // Missing, clipped and wall neighbours are skipped.
                if (returnedTile != null && !returnedTile.bClipped && !returnedTile.IsWall())
                {
                    foreach (dmActor actor in returnedTile.ContainedObjects())
                    {
                        dmMonster monster = actor as dmMonster;
                        if (monster != null && monster != invoker)
                        {
                            monster.AddNewStatusEffect("on_fire_enemy_02", invoker);
                        }
                    }
                }
            }

            bScriptSucceeded = true;
            return null;
        }

        public object dmscript_break_the_line(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Sweeps a cone from startLoc toward endLoc, of length iConeLength, with the
            // right-hand polearm. Enemies in the cone are attacked, then pinned or knocked back,
            // and crushable doors are crushed.
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theWorld = theGame.theCurrentLevel;

            // A missing level or invoker ends the script early but still reports success.
            if (theWorld == null)
            {
                this.bScriptSucceeded = true;
                return null;
            }

            if (invoker == null)
            {
                this.bScriptSucceeded = true;
                return null;
            }

            // The cone's direction comes from the two endpoints, and its origin is the tile at
            // startLoc.
            CompassDirection launchedDirection = dmUtilities.GetDirectionFrom(startLoc, endLoc);

            List<WorldTile> targetArea = GetTargetsInCone(theWorld.GetTile(startLoc), launchedDirection, this.iConeLength);
            List<dmActor> actorsInTargetArea = new List<dmActor>();

            dmCreature invokerCreature = (dmCreature)invoker;
            // The invoker is cast to dmCreature and its right-hand item to dmPolearm without
            // checks.
            dmPolearm invokerPolearm = ((dmPolearm)invokerCreature.GetItemForSlot(ESlot.ES_RightHand));

            foreach (WorldTile tile in targetArea)
            {
                if (tile != null)
                {
                    foreach (dmObject target in tile.ContainedObjects())
                    {
                        // Creatures are kept only if they are not friends of the invoker's
                        // allegiance. Other actors are kept only if the hero can target and damage
                        // them.
                        if (target != invoker)
                        {
                            if (target is dmCreature && invoker is dmCreature)
                            {
                                dmCreature creature = (dmCreature)target;

                                if (!creature.IsFriendOf(((dmCreature)invoker).strMyAllegiance))
                                {
                                    actorsInTargetArea.Add(creature);
                                }
                            }
                            else if (target is dmActor)
                            {
                                dmActor actor = (dmActor)target;
                                if (actor.CanBeTargetedAndDamagedByHero())
                                {
                                    actorsInTargetArea.Add(actor);
                                }
                            }
                        }
                    }
                }
            }

            // A creature lying in several cone tiles would be listed once per tile and struck that
            // many times.
            foreach (dmActor target in actorsInTargetArea)
            {
                //Apply the same damages as our normal polearm sweep attack.
                if (target is dmDoor)
                {
                    dmDoor targetDoor = (dmDoor)target;

                    // Doors take no attack. A door is crushed unless bCantBeCrushed is set.
                    if (!targetDoor.bCantBeCrushed)
                        targetDoor.CrushDoor();
                }
                else
                {
                    // Every non-door target is attacked as a creature.
                    dmUtilities.AttackFunction(0, (dmCreature)invoker, target, dmUtilities.theGame, this, invokerPolearm, invoker.Location);

                    //Pin ranged enemies, knock back the rest.
                    if (target is dmCreature)
                    {
                        dmCreature creature = (dmCreature)target;

                        // Creatures that can make ranged attacks are pinned in place. All other
                        // creatures are knocked back 3 tiles.
                        if (creature.bCanRangedAttack)
                        {
                            creature.AddNewStatusEffect("ranged_enemy_pinned_short", invokerCreature);
                        }
                        else
                        {
                            dmUtilities.CreatureKnockback(invokerCreature, creature, 3, 12);
                        }
                    }
                }
            }

            this.bScriptSucceeded = true;
            return true;
        }

        public object dmscript_lightspear_kill(dmCreature victim, dmCreature inflictor)
        {
            // Refunds Spirit Lance mana when the killer is on the victim's tile or adjacent to it.
            dmGame theGame = dmUtilities.theGame;

            // A null inflictor is replaced by the actor the game stores in its dungeonMans field.
            if (inflictor == null)
                inflictor = theGame.dungeonMans;

            // A kill from the same tile also counts, not only a kill from an adjacent tile.
            if (inflictor.Location == victim.Location || victim.Location.IsAdjacentTo(inflictor.Location, true))
            {
                dmSpecialPower power = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_lightspear");
                int amount = dmUtilities.GetIntValue(power.strBaseManaCost);

                // The refund equals the lightspear archetype's base mana cost. GiveMana returns
                // the amount actually given, and nothing is logged when that amount is 0.
                amount = inflictor.GiveMana(amount);

                if (amount != 0)
                {
                    theGame.AddStringToLog(inflictor.Name + " gained Spirit Lance mana: ^5" + amount.ToString() + "");
                }
            }

            this.bScriptSucceeded = true;
            return true;
        }

        public object dmscript_start_jump_into_swamp(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Runs the swamp boss cycle on each call. While hidden it counts down and may spawn
            // lizardmen. Otherwise it checks health thresholds, and when one is crossed it strips
            // other effects and jumps into a swamp tile.
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theWorld = theGame.theCurrentLevel;
            dmStatusEffect effect = null;
            dmMonster monster = (dmMonster)invoker;

            // If several effects match, the last one listed is used. If none matches, a new one is
            // added.
            foreach(dmStatusEffect eff in monster.statusEffects)
            {
                if( eff.ArchetypeName == "swamp_boss_battle_effect")
                {
                    effect = eff;
                }
            }

            if( effect == null ) 
                effect = monster.AddNewStatusEffect("swamp_boss_battle_effect", monster);

            // Extends the effect by 1000 while its remaining duration is below 10000.
            if (effect.iDurationRemaining < 10000)
                effect.iDurationRemaining += 1000;

            // iSpecialVar2 equal to 1 marks the boss as hidden, and iSpecialVar3 holds the rounds
            // left before it returns.
            if (effect.iSpecialVar2 == 1)
                {
                    --effect.iSpecialVar3;

                    if (effect.iSpecialVar3 <= 0)
                    {
                        // Resurfacing advances the phase in iSpecialVar1 and clears the hidden
                        // flag and countdown.
                        ReturnLizardPopeToBattle(monster);
                        ++effect.iSpecialVar1;

                        effect.iSpecialVar2 = 0;
                        effect.iSpecialVar3 = 0;
                        this.bScriptSucceeded = true;
                        return true;
                    }
                    else
                    {
                        // Lizardmen spawn when the remainder is below 6, which is six of the ten
                        // remainders for non-negative rolls.
                        if (dmUtilities.RandomInt() % 10 < 6)
                        {
                            SpawnLizardmensWhileBossIsHidden();
                        }
                        this.bScriptSucceeded = false;
                        return false;
                    }
                }

                // Phase 0 jumps below 66% health, and phase 1 jumps below 33%. From phase 2 on,
                // the boss never jumps again.
                float resultRatio = monster.GetHealthRatio();
                bool jump = false;
                if (effect.iSpecialVar1 == 0 && resultRatio < 0.66f)
                {
                        jump = true;
                }
                else if (effect.iSpecialVar1 == 1 && resultRatio < 0.33f)
                {
                        jump = true;
                }

                if (!jump)
                {
                    this.bScriptSucceeded = false;
                    return false;
                }

                int countdown = 0;
                WorldTile swampTile = null;

                // Tries random offsets around the monster, up to 500 times, until one lands on a
                // swamp tile. If none does, the call fails without changing anything.
                while (countdown < 500 && swampTile == null)
                {
                    ++countdown;
                    int xOff = dmUtilities.RollDice("1d11-6");
                    int yOff = dmUtilities.RollDice("1d11-6");
                    swampTile = theWorld.GetTile(monster.Location.X + xOff, monster.Location.Y + yOff);

                    if (swampTile == null || swampTile.iTerrain != TerrainType.TT_SWAMP)
                    {
                        swampTile = null;
                    }
                }

                if (swampTile == null)
                {
                    this.bScriptSucceeded = false;
                    return false;
                }

                // Effects are collected first and removed afterwards, so the statusEffects list is
                // not modified while it is being enumerated.
                List<dmStatusEffect> removalList = new List<dmStatusEffect>();
                foreach (dmStatusEffect myeffect in monster.statusEffects)
                {
                    if (myeffect.ArchetypeName != "swamp_boss_battle_effect")
                    {
                        removalList.Add(myeffect);
                    }
                }

                foreach (dmStatusEffect myeffect in removalList)
                {
                    monster.RemoveStatusEffect(myeffect);
                }

                // The jump particle runs end_jump_into_swamp when it ends, and that script hides
                // the monster.
                dmParticleEffect jumpEffect = dmUtilities.CreatureSpecialMovement((dmActor)monster, swampTile, 4.0f, theGame,
                    SpecialMovementType.Jump, true, false);
                jumpEffect.script_actorInvoker = monster;
                jumpEffect.script_runOnEnd = "end_jump_into_swamp";

                theGame.AddStringToLog("^3" + monster.Name + "");

                this.bScriptSucceeded = true;
                return null;
        }

        private void SpawnLizardmensWhileBossIsHidden()
        {
            // Spawns lizardmen at a swamp bubble, then has them jump to a nearby non-wall tile.
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theDLevel = (dmDungeonLevel)theGame.theCurrentLevel;

            // A swamp bubble actor must exist, because its location is used right away.
            dmActor swampBubble = FindSwampBubble();
            //create lizardmen
            dmCreature lizardman = theDLevel.SpawnCreature(swampBubble.Location, "creature_spawn_cave_lizardmen", -1);

                int countdown = 0;
                WorldTile finalTile = null;

                // Tries up to 500 random offsets from the spawn tile, rejecting missing tiles and
                // walls.
                while (countdown < 500 && finalTile == null)
                {
                    ++countdown;
                    int xOff = dmUtilities.RollDice("1d3-1");
                    int yOff = dmUtilities.RollDice("1d3-1");
                    finalTile = theDLevel.GetTile(lizardman.Location.X + xOff, lizardman.Location.Y + yOff);

                    if (finalTile == null || finalTile.IsWall())
                    {
                        finalTile = null;
                    }
                }

                // If no tile is found, the lizardmen jump in place on the bubble's tile.
                if (finalTile == null)
                {
                    finalTile = theDLevel.GetTile(swampBubble.Location);
                }

                dmUtilities.CreatureSpecialMovement(lizardman, finalTile, 4.0f, theGame,
                    SpecialMovementType.Jump, true, false);

            theGame.AddStringToLog("The Lizardmen Pope is keeping up ...");
        }

        private void ReturnLizardPopeToBattle(dmMonster lizardPope)
        {
            // Brings the hidden boss back by moving it onto a bubble's tile, then jumping it to a
            // nearby open tile.
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theDLevel = (dmDungeonLevel)theGame.theCurrentLevel;

            dmActor swampBubble = FindSwampBubble();

                // The boss is taken out of its current tile's contents and put into the bubble
                // tile's contents, and its Location is kept in step, so tile lookups and Location
                // agree.
                WorldTile popeTile = theDLevel.GetTile(lizardPope.Location);
                popeTile.RemoveObjectFromContainedList(lizardPope);
                popeTile = theDLevel.GetTile(swampBubble.Location);
                popeTile.AddObjectToContainedList(lizardPope);
                lizardPope.Location = popeTile.Location;

                int countdown = 0;
                WorldTile finalTile = null;

                // Uses the same search as the lizardmen but with a wider dice range of offsets.
                while (countdown < 500 && finalTile == null)
                {
                    ++countdown;
                    int xOff = dmUtilities.RollDice("1d6-3");
                    int yOff = dmUtilities.RollDice("1d6-3");
                    finalTile = theDLevel.GetTile(lizardPope.Location.X + xOff, lizardPope.Location.Y + yOff);

                    if (finalTile == null || finalTile.IsWall())
                    {
                        finalTile = null;
                    }
                }

                if (finalTile == null)
                {
                    finalTile = theDLevel.GetTile(swampBubble.Location);
                }

                dmUtilities.CreatureSpecialMovement(lizardPope, finalTile, 4.0f, theGame,
                    SpecialMovementType.Jump, true, false);

            theGame.AddStringToLog("^o" + lizardPope.Name + " rises up out of the swamp for battle! ^7");
        }

        private dmActor FindSwampBubble()
        {
            // Picks a swamp bubble at random from those within flat distance 9 of the dungeonMans
            // actor.
            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel theDLevel = (dmDungeonLevel)theGame.theCurrentLevel;

            List<dmActor> possibleBubbles = new List<dmActor>();
            dmActor swampBubble = null;

            foreach (dmActor act in theGame.allActors)
            {
                if (act.ArchetypeName == "swamp_boss_bubble")
                {
                    // For example, a bubble 8 tiles away is a candidate, and one 9 tiles away is
                    // not.
                    if (act.Location.FlatTileDistanceFrom(theGame.dungeonMans.Location) < 9)
                    {
                        possibleBubbles.Add(act);
                    }

                    // Every bubble overwrites this field, so it ends as the last bubble in
                    // allActors. It is null if there are none.
                    swampBubble = act;
                }
            }

                dmActor theBubble = null;

                // If no bubble is near, the last bubble found is used. This may be null.
                if (possibleBubbles.Count == 0)
                    theBubble = swampBubble;
                else
                    theBubble = possibleBubbles[dmUtilities.RandomInt() % possibleBubbles.Count];

                return theBubble;
        }

        public object dmscript_end_jump_into_swamp(dmActor invoker, dmActor target, dmParticleEffect p)
        {
            // Runs when the jump ends. It marks the boss as hidden, rolls its countdown, and parks
            // it on tile (1,1).
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theWorld = theGame.theCurrentLevel;
            dmStatusEffect effect = null;
            dmMonster monster = (dmMonster)invoker;

            foreach (dmStatusEffect eff in monster.statusEffects)
            {
                if (eff.ArchetypeName == "swamp_boss_battle_effect")
                {
                    effect = eff;
                }
            }

            // Requires the battle effect added by the start script. The countdown is rolled from
            // 2d6+13.
            effect.iSpecialVar2 = 1;
            effect.iSpecialVar3 = dmUtilities.RollDice("2d6+13");

            WorldTile theTile = theWorld.GetTile(monster.Location);
            theTile.RemoveObjectFromContainedList(monster);
            // The monster moves between the tiles' contained lists, and Location is updated to
            // match.
            theTile = theWorld.GetTile(1, 1);
            theTile.AddObjectToContainedList(monster);
            monster.Location = new LocValue(1, 1);

            return null;
        }

        #endregion //Scripts

    }
}
