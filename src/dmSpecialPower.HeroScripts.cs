/*
 * Hero power scripts for dmSpecialPower, each reading the game through dmUtilities.theGame,
 * recording its outcome in bScriptSucceeded and returning an object. Hammer and anvil is two-phase
 * and keyed on a status effect on the caster: the first call strikes an adjacent enemy, adds the
 * effect and dashes with a particle whose end script leads to the end-dash method, which finds the
 * caster's power and re-runs the main script by reflection for a second strike. Blazing
 * vituperation is chained: the main script launches a toss power twice, the plant script spawns a
 * bomb carrying a status effect, and the dot script burns neighbours. The rapier, smile and
 * refreshments methods take an attacker, a defender and their damages instead of locations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        bool bNeedsTargets = true;

        /// <summary>
        /// Runs when the hammer and anvil dash ends. The loop has no break, so if several powers
        /// share the archetype name, the last one found is invoked. Passing the caster's current
        /// location as both start and end makes the end-tile check use the tile the caster landed
        /// on. The attacker effect added before the dash is still present, so the re-entered script
        /// takes its second-strike branch. Always returns null.
        /// </summary>
        public object dmscript_hammer_and_anvil_end_dash(dmActor invoker, dmActor target, dmParticleEffect particle)
        {
            dmCreature attacker = (dmCreature) invoker;

            dmSpecialPower power = null;
            foreach (dmSpecialPower sp in attacker.specialPowers)
            {
                if (sp.ArchetypeName == "sp_hammer_and_anvil")
                {
                    power = sp;
                }
            }

            if(power == null)
                return null;

            object[] args = new object[3];
            args[0] = attacker;
            args[1] = attacker.Location;
            args[2] = attacker.Location;

            Type itemType = power.GetType();
            MethodInfo method2Run = itemType.GetMethod("dmscript_hammer_and_anvil");
            method2Run.Invoke(power, args);

            return null;

        }

        /// <summary>
        /// The attacker status effect decides the phase: absent means first strike and dash,
        /// present means follow-up strike. The cast to dmCreature throws for a non-creature
        /// invoker; the null check only catches a null invoker.
        /// </summary>
        public object dmscript_hammer_and_anvil(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile endTile = level.GetTile(endLoc);
            if (endTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature caster = (dmCreature)invoker;
            if (caster == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            dmCreature creatureHit = null;

            bool isAttacking = false;
            dmStatusEffect attackerEffect = null;
            // Finding the effect both selects the follow-up phase and consumes it. Its duration is
            // zeroed and it is removed, so the next use of the power starts again at the first
            // phase.
            foreach (dmStatusEffect se in caster.statusEffects)
            {
                if (se.ArchetypeName == "hammer_and_anvil_attacker_effect")
                {
                    isAttacking = true;
                    se.iDurationRemaining = 0;
                    attackerEffect = se;
                    break;
                }
            }

            if(attackerEffect != null)
            {
                caster.RemoveStatusEffect(attackerEffect);
            }

            dmWeapon hand = (dmWeapon)caster.GetItemForSlot(ESlot.ES_RightHand);

            if (!isAttacking)
            {

                WorldTile casterTile = level.GetTile(caster.Location);

                List<dmCreature> all = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, 1);
                // Only enemies of the caster's allegiance stay as candidates; range 1 means the
                // adjacent ring.
                all.RemoveAll(p => p.IsEnemyOf( caster.strMyAllegiance) == false);
                if (all.Count > 0)
                {
                    // Random pick by modulo: with 3 candidates and a RandomInt of 7, 7 % 3 = 1
                    // selects the second one.
                    creatureHit = all[dmUtilities.RandomInt() % all.Count];
                }

                // Added before the dash so the end-dash re-entry finds it and strikes instead of
                // dashing again. If no enemy is adjacent, the effect stays on the caster and the
                // next use skips straight to the strike branch.
                caster.AddNewStatusEffect("hammer_and_anvil_attacker_effect", caster);

                if (creatureHit != null)
                {
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = caster;
                    record.defenderActor = creatureHit;
                    // The first melee strike happens before the dash starts. The final false means
                    // the record is not attached to a particle, unlike the tearin around script.
                    dmUtilities.CreatureVsCreatureAttack(caster, creatureHit, record, false, hand, this, DamageTypes.DMG_MELEE);

                    // pass the end loc
                    dmParticleEffect particle = dmUtilities.CreatureSpecialMovement(caster, level.GetTile(endLoc), 8.0f, theGame, SpecialMovementType.Dash, true, true);
                    // When the dash cannot be placed, the script fails, but the strike, the
                    // attacker effect and nothing else have already been applied.
                    if (particle == null)
                    {
                        theGame.AddStringToLog("There's no room where " + caster.Name + " is trying to end up!");
                        bScriptSucceeded = false;
                        return false;
                    }
                    // Wiring the end script with the caster as both invoker and target makes the
                    // end-dash method receive the caster as its creature.
                    particle.script_runOnEnd = "hammer_and_anvil_end_dash";
                    particle.script_actorInvoker = caster;
                    particle.script_actorTarget = caster;

                    creatureHit.AddNewStatusEffect("hammer_and_anvil_victim_effect", caster);
                }
                else
                {
                    // With no adjacent enemy, the dash gets no end script, so no follow-up strike
                    // happens on landing.
                    dmUtilities.CreatureSpecialMovement(caster, level.GetTile(endLoc), 8.0f, theGame, SpecialMovementType.Dash, true, true);
                }


            }
            else
            {  

                // first, are they adajcent?
                List<dmCreature> all = dmUtilities.GetAllCreaturesInLOSAndRange(caster.Location, 1);
                // The follow-up picks its target randomly again, so it can hit a different
                // adjacent enemy than the first strike did.
                all.RemoveAll(p => p.IsEnemyOf( caster.strMyAllegiance ) == false);
                if (all.Count > 0)
                {
                    creatureHit = all[dmUtilities.RandomInt() % all.Count];
                }

                if (creatureHit != null)
                {
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = caster;
                    record.defenderActor = creatureHit;
                    dmUtilities.CreatureVsCreatureAttack(caster, creatureHit, record, false, hand, this, DamageTypes.DMG_MELEE);
                }

            }

            bScriptSucceeded = true;

            return true;
        }

        /// <summary>
        /// bScriptSucceeded is set first, so a missing level or invoker still returns as a success.
        /// The shout effect and emitter are cosmetic; ExecuteSpecialPower applies the power itself
        /// from startLoc to endLoc.
        /// </summary>
        public object dmscript_wield_anavrin(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            bScriptSucceeded = true;

            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                return null;
            }

            if (invoker == null)
            {
                return null;
            }

            dmUtilities.PlayShoutEffect(invoker.Location);

            dmEmitter emitter = theGame.SpawnEmitterFromArchetype("emitter_wield_anavrin");
            emitter.Location = startLoc;

            ExecuteSpecialPower( invoker, startLoc,endLoc,theGame);
            
            bScriptSucceeded = true;
            return null;
        }   

        /// <summary>
        /// Dashes the invoker toward a random enemy within 6 tiles and strikes whatever creature
        /// the movement line reaches. A missing level or invoker returns early but counts as
        /// success.
        /// </summary>
        public object dmscript_tearin_around(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = true;
                return null;
            }

            if (invoker == null)
            {
                bScriptSucceeded = true;
                return null;
            }

            dmCreature creatureHit = null;
            List<dmCreature> all = dmUtilities.GetAllCreaturesInLOSAndRange(invoker.Location, 6);
            // Heroes are excluded, and allegiance is judged against theGame.dungeonMans rather
            // than the invoker.
            all.RemoveAll(d => { return d is dmHero || d.IsEnemyOf(theGame.dungeonMans.strMyAllegiance) == false; });
            if (all == null || all.Count == 0)
            {
                theGame.AddStringToLog("But there are no valid targets in range!");
                bScriptSucceeded = false;
                return null;
            }

            creatureHit = all[dmUtilities.RandomInt() % all.Count];
            // The requested endLoc is replaced by the chosen target's location, so the power
            // always aims at a creature.
            endLoc = creatureHit.Location;

            LocValue tileLoc;
            // The return value is the tile the movement ends on; tileLoc, set through the out
            // parameter, is the tile that was struck. An invalid tileLoc means nothing was
            // reached.
            LocValue tileHit  = theGame.theCurrentLevel.GetLineMovementBetween(startLoc, endLoc, out tileLoc, false);

            WorldTile destTile = dmUtilities.theGame.theCurrentLevel.GetTile(tileHit);

            // The dash is launched before the hit check, so the invoker still moves when nothing
            // is struck.
            dmParticleEffect particle = dmUtilities.CreatureSpecialMovement(invoker, destTile,
              16.0f, dmUtilities.theGame, SpecialMovementType.Dash, true, false);

            dmCreature creatureCaster = invoker is dmCreature ? (dmCreature)invoker : null;

            if (tileLoc.IsValid() == false)
            {
                theGame.ConsoleWarning("dmscript_shieldrush didn't hit any targets");
                bScriptSucceeded = true;
                return null;
            }

            // Facing changes only when the X coordinates differ; a purely vertical dash keeps the
            // previous facing.
            if (invoker.Location.X < tileLoc.X)
            {
                invoker.bFacingRight = true;
            }
            else if (invoker.Location.X > tileLoc.X)
            {
                invoker.bFacingRight = false;
            }


            WorldTile destination = dmUtilities.theGame.theCurrentLevel.GetTile(tileLoc);
            // No strike is attempted against a wall tile.
            if (destination.IsWall() == false)
            {
                dmActor blocker = null;
                dmCreature hitCreature = null;

                List<dmActor> containedActors = destination.ContainedObjects();
                foreach (dmActor actor in containedActors)
                {
                    if (blocker == null && actor.bBlockTileEntry)
                    {
                        blocker = actor;
                    }

                    // The first creature found is taken; a later creature replaces it only while
                    // the current pick is an enemy of the caster.
                    if (actor is dmCreature && creatureCaster != null)
                    {
                        dmCreature creature = (dmCreature)actor;
                        if (hitCreature == null)
                        {
                            hitCreature = creature;
                        }
                        else if (hitCreature.IsEnemyOf(creatureCaster.strMyAllegiance))
                            hitCreature = creature;
                    }
                }

                if (creatureCaster != null)
                {
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = creatureCaster;
                    record.defenderActor = hitCreature;

                    dmWeapon weapon = null;
                    // weapon stays null when the right hand is empty, and the attack then runs
                    // without one.
                    if (creatureCaster.equippedItems[(int)ESlot.ES_RightHand] != null)
                    {
                        weapon = (dmWeapon)creatureCaster.equippedItems[(int)ESlot.ES_RightHand];
                    }

                    if (hitCreature != null)
                    {
                        bool hitHit = false;
                        // With a dash particle, the record becomes a payload on the particle and
                        // the hit emitter is queued for its end. hitHit is true only in this case
                        // and is passed as the attack's deferred-delivery flag.
                        if (particle != null)
                        {
                            particle.AddPayloadToDeliver(record);
                            particle.AddEmitterOnEnd(strHitTargetEmitter, hitCreature, 0);
                            hitHit = true;
                        }
                        else if (strHitTargetEmitter != null)
                        {
                            dmEmitter emitter = theGame.SpawnEmitterFromArchetype(strHitTargetEmitter);
                            emitter.Location = hitCreature.Location;
                            emitter.EndLocation = (Vector2)hitCreature.Location;

                            if (emitter.bShouldAnchorToConsumedActor)
                            {
                                emitter.SetAnchorActor(hitCreature.objectConsumingMe);

                            }
                            else if (emitter.bShouldAnchorEffects)
                            {
                                emitter.SetAnchorActor(hitCreature);
                            }

                        }

                        dmUtilities.CreatureVsCreatureAttack(creatureCaster, hitCreature, record, hitHit, weapon, null, DamageTypes.DMG_MELEE);
                        theGame.AddStringToLog("^3" + dmUtilities.RollOnTable("gentlemans_yelling_table", 0) + "^7");
                    }
                }
            }

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Throws an adjacent random enemy one tile away and may cost it turn points. A missing
        /// level or invoker returns early but counts as success.
        /// </summary>
        public object dmscript_gentlemans_toss(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData level = theGame.theCurrentLevel;
            if (level == null)
            {
                bScriptSucceeded = true;
                return null;
            }

            if (invoker == null)
            {
                bScriptSucceeded = true;
                return null;
            }

            dmCreature creature = (dmCreature)invoker;
            dmCreature creatureHit = null;
            List<dmCreature> all = dmUtilities.GetAllCreaturesInLOSAndRange(invoker.Location, 1);
            all.RemoveAll(d => { return d is dmHero || d.IsEnemyOf(theGame.dungeonMans.strMyAllegiance) == false;  });
            if (all == null || all.Count == 0)
            {
                theGame.AddStringToLog("But there are no valid targets in range!");
                bScriptSucceeded = false;
                return null;
            }

            creatureHit = all[dmUtilities.RandomInt() % all.Count];

            // The landing tile is searched around the victim's own tile with a distance of 1.
            WorldTile destTile = dmUtilities.FindJumpOrTossDestination(level, level.GetTile(creatureHit.Location), creatureHit.Location, 1);

            dmEmitter emitter = theGame.SpawnEmitterFromArchetype("blunt_impact_emitter");
            emitter.Location = creatureHit.Location;

            dmUtilities.CreatureSpecialMovement(creatureHit, destTile, 7.5f, theGame, SpecialMovementType.Jump, true);

            theGame.AddStringToLog("^3" + dmUtilities.RollOnTable("gentlemans_yelling_table", 0) + "^7");

            // Success is recorded before the turn-point roll, so a failed roll still counts as a
            // successful toss.
            bScriptSucceeded = true;

            // Only victims at or below the caster's level and with no champion tier can lose turn
            // points. The chance is 40 plus 8 per point of science effect increase: with an
            // increase of 2 the threshold is 56, so a 1d100 roll of 1 to 55 takes 100 AP from the
            // victim.
            if (creatureHit.iLevel <= creature.iLevel && creatureHit.iChampionTier <= 0)
            {
                if (dmUtilities.RollDice("1d100") < 40f + creature.GetScienceEffectIncrease() * 8f)
                {
                    creatureHit.iCurrentAP -= 100;
                }
            }

            return null;
        }

        /// <summary>
        /// Adapts a reaction that receives a whole attack record by passing only the defender's
        /// damage list to the counter.
        /// </summary>
        public object dmscript_rapier_counter_react_bdp(dmCreature attacker, dmCreature defender, dmAttackRecord record)
        {
            return dmscript_rapier_counter(attacker, defender, record.damageToDefender);
        }

        /// <summary>
        /// Counters melee attacks while the defender has rapier wit charges. A non-melee attack
        /// gets only a console line and returns true.
        /// </summary>
        public object dmscript_rapier_counter(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame theGame = dmUtilities.theGame;

            bool hasMelee = false;
            foreach (DamageData ddata in allDamages)
            {
                // A damage entry counts as melee when its flags include the melee bit, even if
                // other type bits are also set.
                if ((ddata.typeOfDamage & DamageTypes.DMG_MELEE) != 0)
                {
                    hasMelee = true;
                }
            }

            if (hasMelee == false)
            {
                theGame.AddStringToConsole("You're a gentleman, " + defender.Name +
                " so you decline the chance to attack in the face of a non-melee attack");
                bScriptSucceeded = true;
                return true;
            }

            dmStatusEffect refreshments = null;
            bool bError = false;
            bool bFound = false;
            // There is no break, so every rapier wit effect with a charge left spends one charge,
            // applies a bleed to the attacker and writes a log line.
            foreach (dmStatusEffect se in defender.statusEffects)
            {
                if (se.ArchetypeName == "gentlemans_rapier_wit" && se.iSpecialVar1 > 0)
                {
                    refreshments = se;
                    bFound = true;
                    refreshments.iSpecialVar1 -= 1;
                    if (refreshments.iSpecialVar1 <= 0)
                    {
                        bError = true;
                    }
                    attacker.AddNewStatusEffect("rapier_wit_bleed", defender);
                    theGame.AddStringToLog("^3" + defender.Name + " parries " + attacker.Name + "'s attack with their gentlemanly prowess and nips them!");
                }
            }

            // A charge count reaching zero ends the effect by zeroing its duration; only the last
            // matching effect found is held in refreshments.
            if (bError)
            {
                refreshments.iDurationRemaining = 0;
            }

            bScriptSucceeded = true;
            // Returns false when at least one counter fired and true when none did.
            return !bFound;
        }

        /// <summary>
        /// Always applies the debuff to the attacker with the defender as its source, logs the line
        /// and returns true.
        /// </summary>
        public object dmscript_disarming_smile(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame theGame = dmUtilities.theGame;

            attacker.AddNewStatusEffect("disarming_smile_debuff", defender);

            theGame.AddStringToLog("^3" + attacker.Name + "^7 disarms " + defender.Name + " with a brilliantly charming smile!");

            bScriptSucceeded = true;
            return true;
        }


        /// <summary>
        /// Both sides recover when the defender serves refreshments. A present attacker regains a
        /// flat 20% of its maximum health; a null attacker only produces a different log line.
        /// </summary>
        public object dmscript_refreshments_are_served(dmCreature attacker, dmCreature defender, List<DamageData> allDamages)
        {
            dmGame theGame = dmUtilities.theGame;
            if (attacker != null)
            {
                attacker.GiveHealth((int)(attacker.maxHealth * 0.2f));
                theGame.AddStringToLog("^3" + defender.Name + "^7 won't be eating alone, so ^3" + attacker.Name + "^7 joins him for a refreshing meal!");
            }
            else
            {
                theGame.AddStringToLog("^3" + defender.Name + " won't be eating alone! So he offers to share a meal with his *quote unquote* friends.", defender);
            }

            // The defender's share scales with ireValue as a percentage: with maxHealth 200 and
            // ireValue 50, 200 × 0.2 × 0.5 gives 20 health. The int casts truncate, so small
            // maxima can round down to 0. Mana and stamina follow the same formula.
            defender.GiveHealth((int)(defender.maxHealth * 0.2f * (defender.ireValue / 100.0f)));
            defender.GiveMana((int)(defender.maxMana * 0.2f * (defender.ireValue / 100.0f)));
            defender.GiveStamina((int)(defender.maxStamina * 0.2f * (defender.ireValue / 100.0f)));

            dmEmitter emitter = theGame.SpawnEmitterFromArchetype("heal_burst_emitter");
            if (attacker != null)
            {
                emitter.Location = attacker.Location;
            }

            // A second burst is always placed on the defender.
            emitter = theGame.SpawnEmitterFromArchetype("heal_burst_emitter");
            emitter.Location = defender.Location;

            bScriptSucceeded = true;
            return false;
        }

        /// <summary>
        /// Launches the toss power twice from startLoc. The first landing tile is found with a
        /// distance of 3 and a roll of 1d10-5; the second uses 0 and 1d6-3.
        /// </summary>
        public dmObject dmscript_blazing_vituperation(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmCreature creature = (dmCreature)invoker;

            wgWorldData level = theGame.theCurrentLevel;
            int yellSoundDistance = 3;
            string roll = "1d10-5";
            for (int i = 0; i < 2; ++i)
            {
                WorldTile destTile = dmUtilities.FindJumpOrTossDestination(level, level.GetTile(startLoc), startLoc, yellSoundDistance, roll);

                // The toss archetype is fetched anew on each pass and launched from the caster to
                // the tile found for that pass.
                dmSpecialPower bvToss = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_blazing_vituperation_toss");
                bvToss.LaunchSpecialPower(creature, startLoc, destTile.Location, theGame);

                yellSoundDistance = 0;
                roll = "1d6-3";
            }

            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Fails when the current level is not a dmDungeonLevel, because spawning a creature needs
        /// the dungeon level type.
        /// </summary>
        public dmObject dmscript_blazing_vituperation_plant(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;

            if ((theGame.theCurrentLevel is dmDungeonLevel) == false)
            {
                theGame.AddStringToLog("But they're not in a dungeon anymore!");
                bScriptSucceeded = false;
                return null;
            }

            dmDungeonLevel level = (dmDungeonLevel)theGame.theCurrentLevel;

            // The bomb is spawned at endLoc and given the vituperation status effect with the
            // caster as its source.
            dmCreature bomb = level.SpawnCreature(endLoc, "burning_f_bomb", 0);
            bomb.AddNewStatusEffect("status_effect_blazing_vituperation", caster);

            bScriptSucceeded = true;

            return null;
        }

        /// <summary>
        /// Burns every creature within one tile of startLoc except the invoker and friends of the
        /// hero's allegiance.
        /// </summary>
        public dmObject dmscript_blazing_vituperation_dot(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;

            dmCreature caster = (dmCreature)invoker;
            List<dmCreature> all = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 1);
            foreach (dmCreature creature in all)
            {
                if (creature == invoker || creature.IsFriendOf(theGame.dungeonMans.strMyAllegiance))
                    continue;

                dmDamageModifier modifier = new dmDamageModifier(DamageTypes.DMG_FIRE);
                // The added fire damage is a formula string built from the science effect increase
                // and the hero level.
                modifier.strAddedDamage = "10x[scienceeffectincrease]+[herolevel]d6";

                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = caster;
                record.defenderActor = creature;

                dmEmitter emitter = theGame.SpawnEmitterFromArchetype("tiny_burn_emitter");
                emitter.Location = creature.Location;
                emitter.EndLocation = (Vector2)caster.Location;

                // true defers delivery of the record, which is why the payload is delivered
                // explicitly right after the attack.
                dmUtilities.CreatureVsCreatureAttack(caster, creature, record, true, null, this, DamageTypes.DMG_FIRE, modifier);

                record.DeliverPayload(theGame);


            }


            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Picks a random neighbouring tile that is not a wall as the aim point, then launches the
        /// blast archetype from startLoc toward it.
        /// </summary>
        public dmObject dmscript_icy_vitriol(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;

            wgWorldData level = theGame.theCurrentLevel;

            WorldTile startTile = level.GetTile(startLoc);

            // 1d8-1 yields 0 to 7, cast to CompassDirection as the first direction tried.
            int offsetIndex = dmUtilities.RollDice("1d8-1");
            CompassDirection dir = (CompassDirection)offsetIndex;

            LocValue newStartLoc = startLoc;

            // Tries up to 8 directions, stepping the index and wrapping modulo 8: a roll of 6
            // tries 6, 7, 0, 1 and so on. If every neighbour is a wall or missing, newStartLoc
            // stays equal to startLoc.
            for (int i = 0; i < 8; ++i)
            {
                WorldTile tile = level.GetTileNeighbor(startTile, dir);
                if (tile != null && tile.IsWall() == false)
                {
                    newStartLoc = tile.Location;
                    break;
                }

                offsetIndex++;
                offsetIndex %= 8;
                dir = (CompassDirection)offsetIndex;
            }

            dmSpecialPower fireball = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_icy_vitriol_blast");
            fireball.LaunchSpecialPower(invoker, startLoc, newStartLoc, theGame);

            bScriptSucceeded = true;



            return null;
        }

        /// <summary>
        /// Puts the refreshments effect on the invoker with itself as the source and sets
        /// bServingRefreshments. The cast throws for a non-creature invoker, and the null check
        /// covers only a null invoker.
        /// </summary>
        public dmObject dmscript_apply_refreshments_are_served(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;

            dmCreature self = (dmCreature)invoker;
            if (self == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            self.AddNewStatusEffect("gentlemans_refreshments_are_served", self);
            self.bServingRefreshments = true;

            theGame.AddStringToLog("^3" + self.Name + " lays out a high quality spread for " + self.himHerString + " guests...^7");

            bScriptSucceeded = true;


            return null;
        }
    }
}
