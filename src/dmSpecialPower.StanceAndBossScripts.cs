using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Windows.Forms;

namespace DungeonMans
{
    /// <summary>
    /// A class describing a special power trigger and its additional objects.
    /// </summary>
    public partial class dmSpecialPower : dmGeneratorData
    {
        /// <summary>
        /// Proc for the incinerator stance. A hit with a unique melee item spawns fire under the defender and spends a deadpulse; otherwise, or when deadpulses run out, the stance ends.
        /// </summary>
        /// <param name="attacker"></param>
        /// <param name="defender"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool dmproc_death_incinerator(dmCreature attacker, dmCreature defender, dmItem item)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;
            bool summonfire = true;
            bool removestance = false;

            if (item == null) { return false; }

            if (item is dmRangedWeapon || item is dmWizardStaff)
            {
                summonfire = false;
            }

            if ((item.itemInfoFlags & 64UL) == 0)
            {
                summonfire = false;
            }

            if (summonfire)
            {
                WorldTile target = level.GetTile(defender.Location);
                dmHazard fire =(dmHazard)game.SpawnActorFromArchetype("haz_grimdark_fire");
                game.theCurrentLevel.AddObjectToTile(fire, target);
                fire.strPowerWhenWithin = "sp_death_incinerator_dot";
                fire.iLifeTime = 3;
                fire.spawningCreature = attacker;
                fire.bFirstUpdateComplete = true;
            }
            else
            {
                removestance = true;
            }

            // Spend a deadpulse; when none remain, end the stance.
            if (!removestance && (attacker.ChangeDeadpulses(-1) <= 0))
            {
                removestance = true;
            }

            if (removestance)
            {
                foreach (dmStatusEffect effect in attacker.statusEffects)
                {
                    if (effect.ArchetypeName == "death_incinerator_status")
                    {
                        effect.iDurationRemaining = 0;
                        return false;
                    }
                }
            }
            return true;
        }

        public object dmscript_death_incinerator_stance(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;

            dmHero h = invoker as dmHero;
            if (h == null) { return false; }

            // Add the incinerator stance effect to the hero
            h.AddNewStatusEffect("death_incinerator_status", h);

            // Automatically incur a deadpulse for activating this.
            h.SetDeadpulses(h.GetDeadpulses() + 1);

            h.iCurrentAP += 100;

            // Sound.
            dmAudio.PlayFX("necro_spooky");

            // Particle effect.
            dmEmitter emit = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_grimdark_fire_column_with_explosion");
            emit.Location = invoker.Location;

            // Add shake to make the effect more dramatic
            invoker.fActorShake += 0.5f;

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Fire on a tile: allies standing in it get the fire effect, enemies take fire damage.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_grimdark_fire(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = null;
            dmDungeonLevel level = null;
            dmCreature caster = null;

            if (!GetGameLevelAndCaster(ref game, ref level, ref caster, invoker))
            {
                bScriptSucceeded = false;
                return false;
            }

            WorldTile target_tile = level.GetTile(startLoc);
            if (target_tile == null || target_tile.bClipped || target_tile.IsWall())
            {
                return false;
            }

            foreach(dmActor actor in target_tile.ContainedObjects())
            {
                if (actor is dmCreature)
                {
                    dmCreature creature = (actor as dmCreature);
                    if (creature.IsFriendOf(caster.strMyAllegiance))
                    {
                        creature.AddNewStatusEffect("grimdark_hero_fire_effect", creature);
                    }
                    else
                    {
                        // Fire damage on enemies.
                        dmDamageModifier mod = new dmDamageModifier(DamageTypes.DMG_FIRE);
                        mod.strAddedDamage = caster.iLevel.ToString(); // User level
                        mod.strAddedDamage += "+" + caster.GetBonusStatusEffectDamageFromStats();

                        dmAttackRecord record = new dmAttackRecord();
                        record.attackerActor = caster;
                        record.defenderActor = creature;
                        dmUtilities.CreatureVsCreatureAttack(caster, creature, record, false, null, null, DamageTypes.DMG_SPELL, mod);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Launches a stream of ice shards at the targeted enemy, two per deadpulse, spending deadpulses as it goes.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_launch_icespike_stream(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = null;
            dmDungeonLevel level = null;
            dmCreature caster = null;
            WorldTile ep_target_tile = null;
            dmCreature ep_target_creature = null;

            if (!GetGameLevelCasterAndTarget(ref game, ref level, ref ep_target_tile, ref caster,  ref ep_target_creature,  invoker, endLoc))
            {
                bScriptSucceeded = false;
                return false;
            }

            if (ep_target_creature == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            // Spawn a bunch of particles and attack the facing creature
            float delay = 0.5f;

            // Spare no expenses; throw multiple shards of ice at my enemies.
            int iShards = caster.GetDeadpulses() * 2;

            // Apply the spike effect to the target, remembering the shard count.
            dmStatusEffect stun = ep_target_creature.AddNewStatusEffect("grimdark_spike_prevent_death", caster);
            stun.iSpecialVar1 = iShards;

            for (int i=0; i<iShards; i++)
            {
                dmDamageModifier mod = new dmDamageModifier(DamageTypes.DMG_ICE | DamageTypes.DMG_BLEED);
                mod.strAddedDamage = (caster.iLevel / 2).ToString();
                mod.strAddedDamage += "d2";

                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = caster;
                record.defenderActor = ep_target_creature;

                dmParticleEffect ep = game.SpawnParticleEffectFromArchetype("particle_ice_shard");
                ep.speed *= 2;

                Vector2 dest_mod = new Vector2((float)(dmUtilities.RandomDouble() * 2.0 - 1.0), (float)(dmUtilities.RandomDouble() * 2.0 - 1.0));
                dest_mod.Normalize();

                ep.Location = ep_target_creature.Location + 6.0f * dest_mod;
                ep.destination = ep_target_creature.Location;
                ep.destination.Y -= 0.5f;
                ep.AddEmitterOnEnd("emitter_snowflake", ep_target_creature, -1);

                dmUtilities.CreatureVsCreatureAttack(caster, ep_target_creature, record, true, null, null, DamageTypes.DMG_SPELL, mod);
                ep.AddPayloadToDeliver(record);

                ep.SetStartDelay(delay, true);
                delay += 0.1f + (float)(dmUtilities.RandomDouble() * 0.15);

                dmEmitter em = game.SpawnEmitterFromArchetype("summoning_poof");
                em.Location = ep.Location;

                // Spend a deadpulse for every two shards.
                if (i % 2 == 1)
                {
                    caster.ChangeDeadpulses(-1);
                }
            }

            game.DelayNextPhaseForSeconds(delay);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Killing a target will cause it to explode into multiple damage to nearby enemies.
        /// </summary>
        /// <param name="victim"></param>
        /// <param name="inflictor"></param>
        /// <returns></returns>
        public object dmscript_grimdark_spear_kill(dmCreature victim, dmCreature inflictor)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            List<dmCreature> targets = dmUtilities.GetAllCreaturesInLOSAndRange(victim.Location, 6);

            foreach (dmCreature target in targets)
            {
                if (target.IsEnemyOf(inflictor.strMyAllegiance) && target != victim)
                {
                    dmDamageModifier melee_mod = new dmDamageModifier(DamageTypes.DMG_ICE | DamageTypes.DMG_BLEED);
                    melee_mod.strAddedDamage = (inflictor.iLevel / 2).ToString();
                    melee_mod.strAddedDamage += "d6";

                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = inflictor;
                    record.defenderActor = target;

                    dmParticleEffect ep = game.SpawnParticleEffectFromArchetype("particle_ice_shard");
                    ep.speed *= 2;
                    ep.Location = victim.Location;
                    ep.destination = target.Location;
                    ep.destination.Y -= 0.5f;
                    ep.AddEmitterOnEnd("emitter_snowflake", victim, -1);

                    dmUtilities.CreatureVsCreatureAttack(inflictor, target, record, true, null, null,
                        DamageTypes.DMG_SPELL, melee_mod);
                    ep.AddPayloadToDeliver(record);
                }
            }

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Makes quick work of other enemies.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_press_the_attack(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            if (!(invoker is dmCreature))
            {
                bScriptSucceeded = false;
                return null;
            }

            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;
            dmCreature creature = (dmCreature)invoker;

            // Move onto endLoc if nothing blocks it, then attack from wherever I end up.
            WorldTile theTileIWantToBeOn = level.GetTile(endLoc);
            bool bMoveMe = true;
            LocValue newLocToAttackFrom = startLoc;

            if (theTileIWantToBeOn == null || theTileIWantToBeOn.IsWall())
            {
                bMoveMe = false;
            }
            else
            {
                foreach (dmActor actIE in theTileIWantToBeOn.ContainedObjects())
                {
                    if (actIE.bBlockTileEntry)
                    {
                        bMoveMe = false;
                    }
                }
            }

            if (bMoveMe)
            {
                game.MoveActorToTile(invoker, theTileIWantToBeOn.Location.X, theTileIWantToBeOn.Location.Y, true);
                newLocToAttackFrom = endLoc;
            }

            // Find a direction on which to attack with my forward stab.
            attackDirection = dmUtilities.GetDirectionFrom(startLoc, endLoc);
            

            // New position should be attacked with a forward stab.
            LocValue stabEndLoc = newLocToAttackFrom + dmUtilities.GetVectorFromCompassDirection(attackDirection);


            List<dmCreature> targets = new List<dmCreature>();

            // Do 3 attacks around in front.
            for (int x = stabEndLoc.X - 1; x <= stabEndLoc.X + 1; x++)
            {
                for (int y = stabEndLoc.Y - 1; y <= stabEndLoc.Y + 1; y++)
                {
                    LocValue stabAttackLoc = new LocValue(x, y);
                    if (stabAttackLoc == stabEndLoc || (stabAttackLoc.IsAdjacentTo(stabEndLoc, false) && stabAttackLoc.IsAdjacentTo(newLocToAttackFrom, true)))
                    {
                        // Get Tile at this point
                        WorldTile t = level.GetTile(stabAttackLoc);
                        if (t != null)
                        {
                            // Spawn a doodad; admire my technique!
                            dmParticleEffect ep = game.SpawnParticleEffectFromArchetype("particle_attack_weapon_slash");
                            ep.Location = t.Location;


                            // Then check to see if we have any creatures represented there.
                            foreach (dmActor act in t.ContainedObjects())
                            {
                                if (act is dmCreature)
                                {
                                    dmCreature c = (dmCreature)act;
                                    if (c.IsEnemyOf(creature.strMyAllegiance))
                                    {
                                        targets.Add(c);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            game.AddStringToLog(creature.Name + " ӈ đ ԉ Ǵ া ੯ ");

            foreach (dmCreature victim in targets)
            {
                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = creature;
                record.defenderActor = victim;

                // Use what they have equipped as melee weapon for the damage.
                dmItem weploc = creature.GetItemForSlot(ESlot.ES_RightHand);
                dmWeapon wp = null;
                if (weploc != null && weploc is dmWeapon)
                {
                    wp = (dmWeapon)weploc;
                }

                if (dmUtilities.CreatureVsCreatureAttack(creature, victim, record, false, wp, this, DamageTypes.DMG_MELEE))
                {
                    victim.AddNewStatusEffect("press_the_attack_bleed", creature);
                    dmEmitter em = game.SpawnEmitterFromArchetype("blood_impact_single_emitter");
                    em.Location = victim.Location;
                }
            }

            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Leaps to the target location and attacks every creature within 1 tile of it.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_storm_driver(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            if ((level == null) || (invoker == null))
            {
                bScriptSucceeded = false;
                return null;
            }

            WorldTile t1 = level.GetTile(endLoc);
            WorldTile t2 = level.GetTile(invoker.Location);

            if (t1 == null || t1.bClipped)
            {
                game.AddStringToLog("");
                bScriptSucceeded = false;
                return null;
            }

            if (t2 == null || t2.bClipped)
            {
                game.AddStringToLog("");
                bScriptSucceeded = false;
                return null;
            }

            if (!level.LineOfSightBetween(t2.Location, endLoc))
            {
                game.AddStringToLog("");
                bScriptSucceeded = false;
                return null;
            }

            // This emitter will swirl around the invoker  
            dmEmitter em = game.SpawnEmitterFromArchetype("whirling_sword_emitter_storm_driver");
            em.SetAnchorActor(invoker);


            // Jump to the target tile.
            dmParticleEffect ep = dmUtilities.CreatureSpecialMovement(invoker, t1, 128.0f, game, SpecialMovementType.Jump, true);

            dmCreature cr = invoker is dmCreature ? (dmCreature)invoker : null;

            // Face toward the target.
            if (invoker.Location.X < endLoc.X)
            {
                invoker.bFacingRight = true;
            }
            else if (invoker.Location.X > endLoc.X)
            {
                invoker.bFacingRight = false;
            }

            // Get all creatures in a 1x1 box around the end loc.
            if (cr != null)
            {
                // Attack weapon
                dmWeapon wp = null;
                if (cr.equippedItems[(int)ESlot.ES_RightHand] != null)
                {
                    wp = (dmWeapon)cr.equippedItems[(int)ESlot.ES_RightHand];
                }

                List<dmCreature> cList = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 1);
                if (cList != null)
                {
                    foreach (dmCreature c in cList)
                    {
                        if (c != invoker && c != null)
                        {
                            dmAttackRecord r = new dmAttackRecord();
                            r.attackerActor = cr;
                            r.defenderActor = c;

                            dmUtilities.CreatureVsCreatureAttack(cr, c, r, true, wp, null, DamageTypes.DMG_MELEE);

                            if (ep != null)
                            {
                                ep.AddPayloadToDeliver(r);
                                ep.AddEmitterOnEnd("blade_slash_emitter", c, 0);
                            }
                            else
                            {
                                dmEmitter me = game.SpawnEmitterFromArchetype("blade_slash_emitter");
                                me.EndLocation = c.Location;
                                me.Location = cr.Location;
                                r.DeliverPayload(game);
                            }
                        }
                    }
                }
            }

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Performs standard invoker, level, game precondition gets. Will early-return false, with bScriptSucceeded = false when the preconditions are not met.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="level"></param>
        /// <param name="caster"></param>
        /// <param name="invoker"></param>
        /// <returns>True if all pre-inits were successful, false otherwise.</returns>
        private bool GetGameLevelAndCaster(ref dmGame game, ref dmDungeonLevel level, ref dmCreature caster, dmActor invoker)
        {
            game = dmUtilities.theGame;
            level = (dmDungeonLevel)game.theCurrentLevel;

            if (level == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            caster = (dmCreature)invoker;
            if (caster == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Performs standard invoker, level, game precondition gets, as well as sets the target creature to the extant target.
        /// </summary>
        /// <param name="game">Parameter dmGame to populate.</param>
        /// <param name="level">Parameter dmDungeonLevel to populate.</param>
        /// <param name="targetTile">Parameter Targeted World Tile to populate.</param>
        /// <param name="caster">Parameter dmCreature caster to populate.</param>
        /// <param name="victim">Parameter dmCreature victim to populate.</param>
        /// <param name="invoker">Parameter dmActor that is performing the power.</param>
        /// <param name="endLoc">Parameter for the targeted location.</param>
        /// <returns></returns>

        private bool GetGameLevelCasterAndTarget(ref dmGame game, ref dmDungeonLevel level, ref WorldTile targetTile, ref dmCreature caster, ref dmCreature victim, dmActor invoker, LocValue endLoc)
        {
            game = dmUtilities.theGame;
            level = (dmDungeonLevel)game.theCurrentLevel;

            if (level == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            targetTile = level.GetTile(endLoc);
            if (targetTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            caster = (dmCreature)invoker;
            if (caster == null)
            {
                bScriptSucceeded = false;
                return false;
            }

            foreach (dmActor act in targetTile.ContainedObjects())
            {
                dmCreature attack = act as dmCreature;
                if (attack != null && !attack.IsFriendOf(caster.strMyAllegiance))
                {
                    victim = attack;
                    break;
                }
            }

            return true;
        }


        /// <summary>
        /// Temple boss behavior: while in its battle effect it teleports around the arena and throws sawblade walls at the hero.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_temple_boss_behavior(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmMonster boss = (dmMonster)invoker;
            dmDungeonLevel_Temple level = (dmDungeonLevel_Temple)game.theCurrentLevel;
            dmDungeonRoom boss_room = level.GetBossRoom();

            bool bImmune = false;
            foreach (dmStatusEffect eff in boss.statusEffects)
            {
                if (eff.ArchetypeName == "temple_boss_battle_effect")
                {
                    bImmune = true;
                }
            }

            if (!bImmune)
            {
                return BossBehaviorWhileNotImmune(boss, level);
            }

            ++iStoredValues[0];  //  Teleport Ticks

            // Teleport away.  After a few turns, chances go UP for boss teleporting in.
            if (iStoredValues[0] > 4 && dmUtilities.RollDice("1d20") < iStoredValues[0])
            {
                iStoredValues[0] = 0;
                
                bScriptSucceeded = TeleportToDifferentTempleBossLocation(boss, level);
                return true;
            }

            // Sometimes throw a wall of sawblades toward the hero.
            if (dmUtilities.RollDice("1d100") < 30)
            {
                this.dmscript_throw_sawblade_wall(boss, startLoc, game.dungeonMans.Location);
            }

            return true;
        }


        private bool BossBehaviorWhileNotImmune(dmMonster boss, dmDungeonLevel_Temple level)
        {
            dmGame game = dmUtilities.theGame;
            dmHero hero = game.dungeonMans;

            ++iStoredValues[0];  //  Teleport Ticks
            ++iStoredValues[1];  //  Doomblades Ticks
            ++iStoredValues[4];  //  Buff physical ticks

            // Periodically grant a physical shield.
            if (iStoredValues[4] >= 10)
            {
                bool hasPhysBuff = true;
                foreach(dmStatusEffect eff in boss.statusEffects)
                {
                    if (eff.ArchetypeName == "enemy_physical_shield_2")
                    {
                        hasPhysBuff = false;
                    }
                }
                if (hasPhysBuff)
                {
                    boss.AddNewStatusEffect("enemy_physical_shield_2", boss);
                    iStoredValues[4] = 0;
                    return true;
                }
            }

            // Surround the hero with sawblades
            if (iStoredValues[1] > 8)
            {
                int rolldiceValue = dmUtilities.RollDice("1d100");

                if (rolldiceValue < 40 + ((iStoredValues[1] - 8) * 10))
                {
                    iStoredValues[1] = 0;

                    dmscript_create_impending_doomblades(boss, boss.Location, hero.Location);
                    return bScriptSucceeded;
                }
            }


            // Teleport when too close to the hero.
            if (hero.Location.FlatTileDistanceFrom(boss.Location) <= 2 && iStoredValues[0] > 8)
            {
                iStoredValues[0] = 0;
                return TeleportToDifferentTempleBossLocation(boss, level);
            }

            
            // Do nothing this round.
            bScriptSucceeded = false;
            return false;
        }

        private bool TeleportToDifferentTempleBossLocation(dmMonster boss, dmDungeonLevel_Temple level)
        {
            dmGame game = dmUtilities.theGame;

            // Do not want to teleport onto banner tiles
            List<WorldTile> aIllegalTeleportTiles = new List<WorldTile>();
            foreach (dmActor act in game.allActors)
            {
                if (act is dmBattleBanner)
                {
                    dmBattleBanner bat = (dmBattleBanner)act;
                    if (bat.bPreventTeleporting)
                    {
                        dmUtilities.AddAllItemsFrom<WorldTile>(aIllegalTeleportTiles, bat.affectedTiles);
                    }
                }
            }
            
            // Make sure we aren't standing on a blocked tile
            foreach (WorldTile wTile in aIllegalTeleportTiles)
            {
                if (wTile.Location == boss.Location)
                {
                    game.AddStringToLog(boss.Name + " ");
                    return false;
                }
            }
            

            // Get a new valid tile on the floor to appear on.
            int tries = 100;
            LocValue target_teleport = new LocValue(-1, -1);
            while (tries > 0)
            {
                --tries;
                int x = 0;
                int y = 0;
                if (dmUtilities.RollDice("1d100") < 50)
                {
                    x = dmUtilities.RollDice("1d100") < 50 ? -6 : 6;
                }
                else
                {
                    y = dmUtilities.RollDice("1d100") < 50 ? -6 : 6;
                }

                LocValue candidate = new LocValue(50 + x, 50 + y);
                if (candidate != boss.Location)
                {
                    WorldTile candidateTile = level.GetTile(candidate);
                    if (candidateTile != null && !candidateTile.IsWall() && candidateTile.IsEmpty())
                    {
                        target_teleport = candidate;
                    }
                }
            }

            if (!target_teleport.IsValid())
            {
                return false;
            }

            dmEmitter poof = game.SpawnEmitterFromArchetype("bamf_emitter");
            poof.Location = boss.Location;
            game.MoveActorToTile(boss, target_teleport.X, target_teleport.Y, false);
            poof = game.SpawnEmitterFromArchetype("bamf_emitter");
            poof.Location = target_teleport;

            return true;
        }
            
        


        /// <summary>
        /// Throws a wall of blades in a line and to the sides of it.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_throw_sawblade_wall(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            // Determine direction to move along
            Vector2 dir = (Vector2)(endLoc - startLoc);
            dir.Normalize();

            CompassDirection walldir = dmUtilities.GetDirectionFromNormalizedVector(dir);

            // Walk toward my target by 1 tile
            WorldTile wBasis = level.GetTileNeighbor(level.GetTile(startLoc), walldir);
            
            // Get adjacent tiles for the wall
            CompassDirection cDirPlus2 = (CompassDirection)(((int)walldir + 6) % 8);
            CompassDirection cDirMinus2 = (CompassDirection)(((int)walldir + 2) % 8);
            WorldTile wlallat1 = level.GetTileNeighbor(wBasis, cDirPlus2);
            WorldTile wrallat1 = level.GetTileNeighbor(wBasis, cDirMinus2);

            dmHazard sb = null;
            

            // On every other activation, move the side blades one tile further out.
            if (iStoredValues[3] == 1)
            {
                wlallat1 = level.GetTileNeighbor(wlallat1, cDirPlus2);
                wrallat1 = level.GetTileNeighbor(wrallat1, cDirMinus2);
            }
            else
            {
                // Spawn in between the hero and the boss, to provide warning.
                sb = (dmHazard)game.SpawnActorFromArchetype("haz_sawblades");
                sb.cDir = walldir;
                level.AddObjectToTile(sb, wBasis);
            }

            sb = (dmHazard)game.SpawnActorFromArchetype("haz_sawblades");
            sb.cDir = walldir;
            level.AddObjectToTile(sb, wlallat1);
            
            sb = (dmHazard)game.SpawnActorFromArchetype("haz_sawblades");
            sb.cDir = walldir;
            level.AddObjectToTile(sb, wrallat1);

            
            iStoredValues[3] = (iStoredValues[3] + 1) % 2;

            bScriptSucceeded = true;
            return true;
        }


        /// <summary>
        /// Ring of sawblades should appear in unused tiles around the target, then despawn a few turns later to give the player an opportunity to see the pattern.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_create_impending_doomblades(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            WorldTile aroundTarget = level.GetTile(endLoc);

            if (aroundTarget == null || aroundTarget.bClipped)
            {
                return false;
            }

            for (CompassDirection cd = CompassDirection.CD_N; (int)cd < 8; ++cd)
            {
                WorldTile newBlade = level.GetTileNeighbor(aroundTarget, cd);
                
                // Check for NULL or wall
                if (newBlade == null || newBlade.bClipped || newBlade.IsWall())
                {
                    continue;
                }
                newBlade = level.GetTileNeighbor(newBlade, cd);

                if (newBlade == null || newBlade.bClipped || newBlade.IsWall())
                {
                    continue;
                }

                dmHazard blades = (dmHazard)game.SpawnActorFromArchetype("haz_sawblades");
                blades.cDir = (CompassDirection)(((int)cd + 4) % 8);
                blades.iLifeTime = 4;
                level.AddObjectToTile(blades, newBlade);

                dmEmitter em = game.SpawnEmitterFromArchetype("summoning_poof");
                em.Location = blades.Location;
            }

            game.theInput.ClearQueuedMovement();
            bScriptSucceeded = true;
            return true;
        }
        
        
        /// <summary>
        /// Pull a target from distance to adjacent to the summoner.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_beckon_foe(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            WorldTile wt = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (wt == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmActor victim = wt.GetActorThatCanBeDamagedFromContainsObjects();
            if (victim == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            CompassDirection dir = dmUtilities.GetDirectionFrom(startLoc, endLoc);

            // Get tile that has space to move the creature adjacent to the invoker.
            LocValue moveLoc = level.FindClearSpaceAdjacentTo(startLoc, false, true);
            if (moveLoc == startLoc)
            {
                bScriptSucceeded = false;
                return null;
            }

            WorldTile target = level.GetTile(moveLoc);
            LocValue blockedLoc;
            LocValue maxReached = game.theCurrentLevel.GetLineMovementBetween(endLoc, target.Location, out blockedLoc, true);

            wt = dmUtilities.theGame.theCurrentLevel.GetTile(maxReached);
            dmUtilities.CreatureSpecialMovement(victim, wt, 12.0f, dmUtilities.theGame, SpecialMovementType.Jump, true, false);

            game.AddStringToLog(invoker.Name + " pulls " + victim.Name + " Ұ ǃ ѻ ԛ ੯ ");

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Knocks back every creature in sight within range of the caster, in the direction of the target.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_tides_of_battle(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            WorldTile wt = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (wt == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Not allowed in rooms that have a purpose
            if (level is dmDungeonLevel)
            {
                dmDungeonLevel l = (dmDungeonLevel)level;
                int ID = wt.iOwningRoom;
                dmDungeonRoom TeddyRoom = l.GetRoomFromID(ID);
                if (TeddyRoom != null && TeddyRoom.bHasPurpose)
                {
                    bScriptSucceeded = false;
                    return null;
                }
            }


            CompassDirection dir = dmUtilities.GetDirectionFrom(startLoc, endLoc);

            List<dmCreature> victims = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 7);

            // Knock back each creature in the list.
            foreach (dmCreature c in victims)
            {
                if (c == invoker || c.strMyAllegiance == "allegiance_obstacle")
                {
                    continue;
                }

                LocValue blockedLoc;
                LocValue maxReached;
                dmUtilities.CalculateLineMovement(c, dmUtilities.GetVectorFromCompassDirection(dir), 4, out maxReached, out blockedLoc, true, true);

                wt = dmUtilities.theGame.theCurrentLevel.GetTile(maxReached);
                dmUtilities.CreatureSpecialMovement(c, wt, 8.0f, dmUtilities.theGame, SpecialMovementType.Knockback, true, true);
            }

            game.AddStringToLog("^3" + invoker.Name + "^7Ԉ ɤ ѻ ԛ и ȥ ੯ ");

            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Spawns a poison gas hazard at the target location, owned by the caster.
        /// </summary>
        /// <param name="invoker"></param>
        /// <param name="startLoc"></param>
        /// <param name="endLoc"></param>
        /// <returns></returns>
        public object dmscript_necromanser_gas(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            WorldTile wt = dmUtilities.theGame.theCurrentLevel.GetTile(endLoc);
            if (wt == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            dmEmitter em = game.SpawnEmitterFromArchetype("emitter_poison_splat");
            em.Location = endLoc;


            dmHazard ha = (dmHazard)game.SpawnActorFromArchetype("haz_gas_bandit_necromanser");
            ha.Location = endLoc;
            ha.spawningCreature = (dmCreature)invoker;

            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Conjures actors on the free tiles around both the caster and the target, when the hero stands on one of them.
        /// </summary>
        /// <param name="invoker">Actor that was carrying out the power script.</param>
        /// <param name="startLoc">Invoker's origin location.</param>
        /// <param name="endLoc">Targeted location.</param>
        /// <returns>Always null; bScriptSucceeded tells whether the script executed successfully.</returns>
        public object dmscript_icy_prison(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            WorldTile wtCaster = level.GetTile(startLoc);
            bool bCasterOnTrap = false;


            if (wtCaster == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            WorldTile wtTarget = level.GetTile(endLoc);
            if (wtTarget == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            if (wtTarget.ContainedObjects().Contains(game.dungeonMans))
            {
                bCasterOnTrap = true;
            }
            else if (wtCaster.ContainedObjects().Contains(game.dungeonMans))
            {
                bCasterOnTrap = true;
            }

            if (!bCasterOnTrap)
            {
                bScriptSucceeded = false;
                return null;
            }





            WorldTile tempCreationTile = null;

            // Get all the tiles of banners that prevent spawning
            List<WorldTile> aBlockedTiles = new List<WorldTile>();
            foreach (dmActor act in game.allActors)
            {
                if (act is dmBattleBanner)
                {
                    dmBattleBanner bat = (dmBattleBanner)act;
                    if (bat.bPreventSpawning)
                    {
                        dmUtilities.AddAllItemsFrom<WorldTile>(aBlockedTiles, bat.affectedTiles);
                    }
                }
            }


            // Conjure on every free neighbouring tile of the caster and the target.
            for (int i = 0; i < 8; ++i)
            {
                tempCreationTile = level.GetTileNeighbor(wtCaster, i);
                if (tempCreationTile.IsEmpty() && !tempCreationTile.IsWall() && !aBlockedTiles.Contains(tempCreationTile))
                {
                    dmActor a = game.SpawnActorFromArchetype(strConjureActor);
                    a.Location = tempCreationTile.Location;
                    tempCreationTile.AddObjectToContainedList(a);

                    dmEmitter em = game.SpawnEmitterFromArchetype("summoning_poof");
                    em.Location = a.Location;
                }

                tempCreationTile = level.GetTileNeighbor(wtTarget, i);
                if (tempCreationTile.IsEmpty() && !tempCreationTile.IsWall() && !aBlockedTiles.Contains(tempCreationTile))
                {
                    dmActor a = game.SpawnActorFromArchetype(strConjureActor);
                    a.Location = tempCreationTile.Location;
                    tempCreationTile.AddObjectToContainedList(a);

                    dmEmitter em = game.SpawnEmitterFromArchetype("summoning_poof");
                    em.Location = a.Location;
                }
            }

            // Apply the caster's status effects at the end.
            if (invoker is dmCreature)
            {
                foreach (string s in statusEffectsOnCaster)
                {
                    dmCreature cr = (dmCreature)invoker;
                    cr.AddNewStatusEffect(s, cr);
                }
            }

            bScriptSucceeded = true;
            return null;
        }


        /// <summary>
        /// Determines whether the tile is covered by a banner that prevents teleporting, and therefore should not have anything moved to it.
        /// </summary>
        /// <param name="wt"></param>
        /// <returns></returns>
        public bool IsTileBlockedForSpecialMovement(WorldTile wt)
        {
            List<WorldTile> aIllegalTeleportTiles = new List<WorldTile>();
            foreach (dmActor act in dmUtilities.theGame.allActors)
            {
                if (act is dmBattleBanner)
                {
                    dmBattleBanner bat = (dmBattleBanner)act;
                    if (bat.bPreventTeleporting)
                    {
                        dmUtilities.AddAllItemsFrom<WorldTile>(aIllegalTeleportTiles, bat.affectedTiles);
                    }
                }
            }

            if (aIllegalTeleportTiles.Contains(wt))
            {
                return true;
            }

            return false;
        }

        // Throws the creature standing on endLoc over the caster.
        // It lands up to 5 tiles behind the caster's tile, stopping at clipped or unjumpable tiles.
        public object dmscript_toss_behind(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData level = game.theCurrentLevel;

            WorldTile casterStart = level.GetTile(startLoc);
            WorldTile moveEnd = level.GetTile(endLoc);

            if (moveEnd == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            // Make sure the target tile is not in a no-teleport zone.
            if (IsTileBlockedForSpecialMovement(moveEnd))
            {
                game.AddStringToLog("^3" + invoker.Name + "");
                bScriptSucceeded = false;
                return null;
            }



            // Find the target on the square, which will be the victim 
            dmCreature victim = null;
            foreach (dmObject obj in moveEnd.ContainedObjects())
            {
                if (obj is dmCreature && obj != invoker)
                {
                    victim = (dmCreature)obj;
                }
            }

            // No creature to toss.
            if (victim == null)
            {
                bScriptSucceeded = false;
                return null;
            }

            CompassDirection backMovementDirection = dmUtilities.GetDirectionFrom(victim.Location, invoker.Location);
            int maxMove = 5;
            WorldTile furthestReachableTile = casterStart;
            for (int attempt = 0; attempt < maxMove; attempt++)
            {
                WorldTile nextTile = level.GetTileNeighbor(furthestReachableTile, backMovementDirection);
                if (nextTile == null)
                {   
                    break;
                }
                else if (nextTile.bClipped)
                {
                    break;
                }
                else if (!nextTile.CanBeJumped())
                {
                    break;
                }

                bool bBlocked = false;
                foreach (dmActor act in nextTile.ContainedObjects())
                {
                    if (act.bBlockLOS && act.bBlockTileEntry)
                    {
                        bBlocked = true;
                        break;
                    } 
                    else if (act is dmDoor)
                    {
                        dmDoor door = (dmDoor)act;
                        door.MarkForCrushing(victim);
                    }
                }
                if (bBlocked)
                {
                    break;
                }

                furthestReachableTile = nextTile;
            }

            dmEmitter em = game.SpawnEmitterFromArchetype("blunt_impact_emitter");
            em.Location = victim.Location;
            dmUtilities.CreatureSpecialMovement(victim, furthestReachableTile, 7.5f, game, SpecialMovementType.Jump, true);
            
            game.AddStringToLog("^3"+ invoker.Name + "^7ҡ ӫ ^3" + victim.Name + "^7̈ Ţ ʀ \u0A0B ੯ ");

            bScriptSucceeded = true;
            return null;
        }
    }
}
