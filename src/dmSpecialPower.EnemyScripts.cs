/*
 * Holds the scripted special powers that enemies use, plus a death script and a few shared
 * helpers, all on the partial dmSpecialPower class. Most dmscript_ methods take the invoking actor
 * with a start and end location. They read the current level from dmUtilities.theGame, reject
 * missing pieces early, and report the outcome both through the shared bScriptSucceeded field and
 * through a null or boxed-bool return value. Damage is resolved into a dmAttackRecord by
 * dmUtilities.CreatureVsCreatureAttack. The record is then either attached as a payload to a
 * particle effect or emitter, so it lands when the visual finishes, or delivered at once.
 * CreateMeteorAttack, EnemyDashingCharge, GravityCrush and AddStatusEffectIfNotExists are shared
 * by the thin dmscript_ wrappers further down.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Drawing;

namespace DungeonMans
{
    /// <summary>
    /// dmSpecialPower defines functions for spells, and special conditions, that are not associated with the players
    /// class or skills. It also contains functions that are associated with generating items and enemies, and handling
    /// the death of entities.
    /// </summary>
    public partial class dmSpecialPower : dmGeneratorData
    {
        /// <summary>
        /// Pounce in one of two modes, chosen by distance to the hero. When the hero is far, the
        /// pouncer jumps to a free tile beside the hero and bites. When the hero is near, it only
        /// jumps to a nearby landing tile and does not attack, and an explosive_pouncebiter sets
        /// its neighbours alight as it takes off. The method always returns null, and the outcome
        /// is carried by bScriptSucceeded.
        /// </summary>
        public object dmscript_pounce_and_bite(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            if (invoker == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            // CanMove gates the whole script, so a rooted or otherwise immobile creature fails
            // here before any target search.
            dmCreature caster = invoker as dmCreature;
            if (caster == null || caster.CanMove() == false)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmCreature hero = game.dungeonMans;
            if (hero == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            // Only this one archetype leaves fire behind on a close-range hop.
            bool bIgnited = (invoker.ArchetypeName == "explosive_pouncebiter");
            WorldTile heroTile = world.GetTile(hero.Location);
            WorldTile casterTile = world.GetTile(invoker.Location);
            // Strictly greater than two: a hero three flat tiles away gives a distant pounce,
            // while a hero two tiles away gives the short hop.
            bool bDistantPounce = (hero.Location.FlatTileDistanceFrom(invoker.Location) > 2);
            // This archetype only ever uses the distant pounce, so for it a short hop counts as
            // failure.
            if (invoker.ArchetypeName == "triger_duke")
            {
                if (bDistantPounce == false)
                {
                    bScriptSucceeded = false;
                    return null;
                }
            }
            WorldTile targetTile = null;
            if (bDistantPounce)
            {
                // A distant pounce needs a clear line to the hero before any landing tile is
                // considered.
                if (world.LineOfSightBetween(casterTile.Location, heroTile.Location) == false)
                {
                    bScriptSucceeded = false;
                    return null;
                }
                // The search starts from a random direction so repeated pounces don't always land
                // on the same side. The direction is advanced before the first test, and stepping
                // past the last direction wraps back to CD_N.
                CompassDirection cd = (CompassDirection)(dmUtilities.RandomInt() % 8);
                for (int i = 0; i < 8; i++)
                {
                    cd = cd + 1;
                    if (cd >= CompassDirection.CD_MAX)
                    {
                        cd = CompassDirection.CD_N;
                    }
                    WorldTile testTile = world.GetTileNeighbor(heroTile, cd);
                    // A landing tile must exist, must not be a wall, must hold nothing, and must
                    // be visible from the pouncer. The first neighbour that passes is taken.
                    if (testTile != null && testTile.IsWall() == false && testTile.IsEmpty() == true && world.LineOfSightBetween(casterTile.Location, testTile.Location) == true)
                    {
                        targetTile = testTile;
                        break;
                    }
                }
            } 
            else
            {
                // In the near case the landing spot comes from the generic jump/toss search aimed
                // at the hero's location.
                targetTile = dmUtilities.FindJumpOrTossDestination(world, casterTile, hero.Location, 1);
            }
            if (targetTile == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            // Read before the jump call, so the fire burst below is centred on the take-off tile.
            LocValue explosionLoc = invoker.Location;

            if (bIgnited == true)
            {
                dmEmitter preemit = game.SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
                preemit.Location = explosionLoc;
            }
            // The returned effect may be null. When it isn't, it carries the bite payload to the
            // landing moment.
            dmParticleEffect effect = dmUtilities.CreatureSpecialMovement(invoker, targetTile, 16.0f, game, SpecialMovementType.Jump, true);
            // A short hop ends here with success and no attack on the hero.
            if (bDistantPounce == false)
            {
                if (bIgnited == true)
                {
                    // Every creature in line of sight within one tile of the take-off point
                    // catches fire, except the pouncer itself.
                    List<dmCreature> blastRadius = dmUtilities.GetAllCreaturesInLOSAndRange(explosionLoc, 1);
                    if (blastRadius != null)
                    {
                        foreach (dmCreature blastedFellow in blastRadius)
                        {
                            if (blastedFellow != invoker)
                            {
                                blastedFellow.AddNewStatusEffect("on_fire_enemy_02", invoker);
                            }
                        }
                    }
                }
                bScriptSucceeded = true;
                return null;
            }
            // Facing is only updated when the X coordinates differ; on equal X the previous facing
            // is kept.
            if (invoker.Location.X < hero.Location.X)
            {
                invoker.bFacingRight = true;
            } 
            else if (invoker.Location.X > hero.Location.X)
            {
                invoker.bFacingRight = false;
            }
            if (caster != null)
            {
                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = caster;
                record.defenderActor = hero;
                dmWeapon casterWeapon = null;
                // The equipped weapon, if any, is passed into the attack so weapon-based damage
                // applies to the bite.
                if (caster.equippedItems[(int)ItemSlot.IS_WEAPON] != null)
                {
                    casterWeapon = (dmWeapon)caster.equippedItems[(int)ItemSlot.IS_WEAPON];
                }
                if (hero != null)
                {
                    bool heroContainedInEffect = false;
                    // With a movement effect, the record and the hit emitter are queued to fire
                    // when the jump ends, and the flag tells the attack call that the effect owns
                    // delivery. Without an effect, the power's strHitTargetEmitter is spawned on
                    // the hero straight away, provided it is set.
                    if (effect != null)
                    {
                        effect.AddPayloadToDeliver(record);
                        effect.AddEmitterOnEnd(strHitTargetEmitter, hero, 0);
                        heroContainedInEffect = true;
                    }
                    else if (strHitTargetEmitter != null)
                    {
                        dmEmitter hitEmitter = game.SpawnEmitterFromArchetype(strHitTargetEmitter);
                        hitEmitter.Location = hero.Location;
                        hitEmitter.EndLocation = hero.Location;
                        // The emitter is anchored to whatever is consuming the hero when its
                        // archetype asks for that; otherwise it is anchored to the hero when
                        // bShouldAnchorEffects is set.
                        if (hitEmitter.bShouldAnchorToConsumedActor == true)
                        {
                            hitEmitter.SetAnchorActor(hero.objectConsumingMe);
                        }
                        else if (hitEmitter.bShouldAnchorEffects == true)
                        {
                            hitEmitter.SetAnchorActor(hero);
                        }
                    }
                    // The attack is rolled now, whether or not a movement effect will deliver it
                    // later.
                    dmUtilities.CreatureVsCreatureAttack(caster, hero, record, heroContainedInEffect, casterWeapon);
                }
            }
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Map theft. The thief needs a tile the hero can see and must be within three flat tiles
        /// of the hero. It keeps a cartographage_effect status whose iSpecialVar1 records whether
        /// the map has already been taken. The first success logs the theft, sends a map particle
        /// from the hero to the thief, and lets the world perform the steal. Later attempts only
        /// extend the status and then fail.
        /// </summary>
        public object dmscript_try_to_steal_map(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmMonster caster = (dmMonster)invoker;
            WorldTile casterTile = world.GetTile(caster.Location);
            if (casterTile == null || casterTile.bHasHeroLOS == false)
            {
                bScriptSucceeded = false;
                return null;
            }
            if (caster.iFlatDistanceFromHero > 3)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmStatusEffect mapStatus = null;
            // No break, so if several matching statuses exist the last one in the list is used.
            foreach (dmStatusEffect se in caster.statusEffects)
            {
                if (se.ArchetypeName == "cartographage_effect")
                {
                    mapStatus = se;
                }
            }
            if (mapStatus == null)
            {
                mapStatus = caster.AddNewStatusEffect("cartographage_effect", caster);
            }
            // The timer grows by 1000 per attempt only while it is under 10000. For example, 9500
            // becomes 10500 and then stops growing, while 10000 is left as it is.
            if (mapStatus.iDurationRemaining < 10000)
            {
                mapStatus.iDurationRemaining += 1000;
            }
            // The map is already held, so there is nothing more to steal. The keep-away distance
            // is still refreshed.
            if (mapStatus.iSpecialVar1 == 1)
            {
                caster.fTooCloseDistance = 10.0f;
                bScriptSucceeded = false;
                return null;
            }
            mapStatus.iSpecialVar1 = 1;
            // fTooCloseDistance is set to the same value on both the repeat path and the
            // first-theft path.
            caster.fTooCloseDistance = 10.0f;
            game.AddStringToLog("^1" + caster.Name + " steals your map! Slay it to retrieve it!");
            // Effect
            LocValue hero = game.dungeonMans.Location;
            // The particle starts at the hero and is aimed at the thief, showing the map being
            // carried off.
            dmParticleEffect particle = game.SpawnParticleEffectFromArchetype("particle_stolen_map");
            particle.Location = hero;
            particle.destination = caster.Location;
            particle.rotateSpeed = 180.0f;
            // The actual map removal is done by the world; this script only triggers it and shows
            // the effects.
            world.ExecuteMapSteal();
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Death script for the map thief. If the dying creature carries the cartographage_effect
        /// status, a stolen_map_item is spawned and tossed to a nearby tile. The log message only
        /// appears when the hero can see the thief's tile. iSpecialVar1 is not consulted, so the
        /// status alone is enough to drop the item.
        /// </summary>
        public object dmscript_cartographage_death_script(dmCreature victim, dmCreature inflictor)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmMonster caster = (dmMonster)victim;
            WorldTile casterTile = world.GetTile(caster.Location);
            if (casterTile == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmStatusEffect mapStatus = null;
            foreach (dmStatusEffect se in caster.statusEffects)
            {
                if (se.ArchetypeName == "cartographage_effect")
                {
                    mapStatus = se;
                }
            }
            // A thief that never gained the status drops nothing and reports failure.
            if (mapStatus == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmItem map = game.SpawnItemFromArchetype("stolen_map_item");
            WorldTile dropTile = dmUtilities.GetSuitableNearbyTileForLootToss(caster.Location);
            // The item is thrown from the corpse's tile to the chosen drop tile.
            dmUtilities.TossLoot(caster.Location, dropTile.Location, map);
            if (casterTile.bHasHeroLOS)
                game.AddStringToLog("You found the map cartographer's stolen loot!");
            bScriptSucceeded = true; // a bit misleading, but let the world know we did something.
            return true;
        }

        /// <summary>
        /// Curses one piece of the hero's equipment. The hero must be standing on the target tile.
        /// The script picks random equipment slots until it finds an item that is neither cursed
        /// nor legendary, strips that item's good enchantments, adds one of two curse enchantments,
        /// and marks the item identified.
        /// </summary>
        public object dmscript_apply_nurphebite(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmHero target = null;
            WorldTile tile = world.GetTile(endLoc);
            if (tile == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            // Only the first hero found on the tile is used; any other actors there are ignored.
            foreach (dmActor actor in tile.ContainedObjects())
            {
                if (actor is dmHero)
                {

                    target = (dmHero)actor;
                    break;
                }
            }
            if (target == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmItem item = null;
            int attempts = 0;
            // At most 100 random picks. A hero whose slots are all empty, cursed or legendary
            // makes the loop run out with item still null, and the script fails without changing
            // anything.
            while (attempts < 100 && item == null)
            {
                attempts++;
                // The remainder selects one of 13 equipment slot indexes. Empty slots simply come
                // back null and another pick follows.
                int rand = dmUtilities.RandomInt() % 13;
                item = target.equippedItems[rand];
                if (item != null && (item.IsCursed() == true || item.bLegendary == true))
                {
                    item = null;
                }
            }

            if (item == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            // The name is read before the enchantments change, so the log shows the item as it
            // was.
            string name = item.GetName();
            item.StripGoodEnchantments();
            // Rolls of 1 to 3 give the first curse enchantment and rolls of 4 to 6 give the
            // second, an even split.
            if (dmUtilities.RollDice("1d6") <= 3)
            {
                item.AddEnchantment("mm_curse_nurfed_01");
            }
            else
            {
                item.AddEnchantment("mm_curse_nurfed_02");
            }
            // The item is marked identified so the new curse is visible.
            item.bIsIdentified = true;
            game.AddStringToLog("" + name + " \u06BA \u0308 \u07B2 Ń ɰ ŧ ׀ ϟ χ ƌ ľ ć");
            dmEmitter fury = game.SpawnEmitterFromArchetype("power_down_emitter");
            fury.Location = target.Location;
            // Both colour arguments are red, tinting the whole power-down burst.
            fury.ModifyVFXColors(Microsoft.Xna.Framework.Color.Red, Microsoft.Xna.Framework.Color.Red);
            dmAudio.PlayFX("debuff_generic");
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Gated only on the hero standing on the target tile. Once that holds, the potion-flavor
        /// scramble runs through dmGazetteer, which acts on the game's potion identities rather
        /// than on the hero. The method returns null even on success.
        /// </summary>
        public object dmscript_apply_flavor_flay(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmHero target = null;
            WorldTile tile = world.GetTile(endLoc);
            if (tile == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            foreach (dmActor actor in tile.ContainedObjects())
            {
                if (actor is dmHero)
                {

                    target = (dmHero)actor;
                    break;
                }
            }
            if (target == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            game.AddStringToLog("^3" + invoker.Name + " flays the identities of potions!");
            dmGazetteer.FlayPotionFlavor();
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Scatters copies of the enemy meteor-call power around the hero's current location, with
        /// the invoker recorded as their owner. The numeric and dice arguments are passed unchanged
        /// to the level's planting routine.
        /// </summary>
        public object dmscript_plant_meteors_enemy_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmHero hero = game.dungeonMans;
            world.PlantPowersAtRandomAroundLocation("sp_call_meteor_enemy_rank_1", 6, hero.Location, 4, 4, TerrainType.TT_MAX, "1d2+1", (dmCreature)invoker);
            bScriptSucceeded = true;
            return true;
        }
        /// <summary>
        /// Drops one meteor on the end location, with a flat bonus equal to a quarter of the
        /// invoker's magic score.
        /// </summary>
        public object dmscript_call_meteors_enemy_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            CreateMeteorAttack((dmCreature)invoker, endLoc, 0.25f);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Spawns the meteor emitter at the impact tile and attacks each creature found there, at
        /// range zero, with spell damage. The emitter delivers the hits. The method returns false
        /// only when there is no current level.
        /// </summary>
        private bool CreateMeteorAttack(dmCreature attacker, LocValue endLoc, float fMagicScorePercent)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                return false;
            }
            dmEmitter meteorEmitter = game.SpawnEmitterFromArchetype("emitter_meteor");
            meteorEmitter.Location = endLoc;
            List<dmCreature> meteorTargets = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 0);
            dmDamageModifier modifier = new dmDamageModifier(DamageTypes.DMG_SPELL);
            // The bonus is truncated to an int: a magic score of 90 at 0.25 gives 22.5, which
            // becomes 22.
            int flatDamage = (int)(fMagicScorePercent * attacker.DetermineMagicScore());
            // The bonus is appended as "+22"-style text to whatever dice string the modifier
            // already holds.
            modifier.strAddedDamage += "+" + flatDamage;
            foreach (dmCreature victim in meteorTargets)
            {
                dmAttackRecord meteorAttack = new dmAttackRecord();
                meteorAttack.attackerActor = attacker;
                meteorAttack.defenderActor = victim;
                // The true flag marks the payload as carried by a visual, and the next line hands
                // the record to the meteor emitter.
                dmUtilities.CreatureVsCreatureAttack(attacker, victim, meteorAttack, true, null, this, DamageTypes.DMG_SPELL, modifier);
                meteorEmitter.SetParticlePayload(meteorAttack);
            }
            return true;
        }

        /// <summary>
        /// Fires a long ray at an enemy standing on the target tile and burns every creature along
        /// its path except the caster. The ray has a penetration of two. Creatures hit along the
        /// path are not filtered by allegiance, so the caster's allies can be burned as well. The
        /// ray visual is converted into the heat-ray look after all hits are resolved.
        /// </summary>
        public object dmscript_enemy_heat_ray_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            WorldTile tile = world.GetTile(endLoc);
            if (tile == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmCreature caster = (dmCreature)invoker;
            dmCreature target = null;
            foreach (dmActor actor in tile.ContainedObjects())
            {
                if (actor is dmCreature)
                {
                    dmCreature creature = (dmCreature)actor;
                    // Enemy status is tested from the creature's side against the caster's
                    // allegiance. With no break, the last qualifying creature on the tile becomes
                    // the target.
                    if (creature.IsEnemyOf(caster.strMyAllegiance))
                    {
                        target = creature;
                    }
                }
            }
            if (target == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            List<int> heatRayTiles = new List<int>();
            int penetrationRange = 2;
            // The ray is built so that it reaches this specific target. heatRayTiles comes back
            // filled with the index of each tile the ray covers, and those tiles are walked below.
            dmRay heatRay = dmUtilities.GetRayThatHitsSpecificTarget(caster, target, 12, penetrationRange, true, ref heatRayTiles);
            if (heatRay == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            foreach (int index in heatRayTiles)
            {
                WorldTile rayTile = world.GetTile(index);
                foreach (dmActor actor in rayTile.ContainedObjects())
                {
                    if (actor != caster && actor is dmCreature)
                    {
                        dmCreature creature = (dmCreature)actor;
                        dmAttackRecord record = new dmAttackRecord();
                        record.attackerActor = caster;
                        record.defenderActor = creature;
                        dmDamageModifier modifier = new dmDamageModifier(DamageTypes.DMG_FIRE);
                        // The added damage string rolls 10d6+120, which comes to between 130 and
                        // 180 before the attack's own processing.
                        modifier.strAddedDamage = "10d6+120";
                        // The false flag means no effect carries the payload; the attack is
                        // handled directly by the call.
                        dmUtilities.CreatureVsCreatureAttack(caster, creature, record, false, null, this, DamageTypes.DMG_SPELL, modifier);
                    }
                }
            }
            // The ray is restyled only after every hit on it has been resolved.
            TurnRayIntoHeatRay(heatRay);
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Leaps with a whirling blade onto a free tile next to a distant target location, then
        /// strikes every creature within one tile of that location. Each strike is delivered on
        /// landing when a movement effect exists, or immediately otherwise.
        /// </summary>
        public object dmscript_storm_driver_enemy(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null || invoker == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            // The target must be at least four flat tiles away: a distance of 3 fails and 4
            // proceeds.
            if (invoker.Location.FlatTileDistanceFrom(endLoc) <= 3)
            {
                bScriptSucceeded = false;
                return null;
            }
            WorldTile casterTile = world.GetTile(invoker.Location);
            WorldTile endTile = world.GetTile(endLoc);
            WorldTile targetTile = null;

            // The landing search matches the one in the pounce script: it starts at a random
            // direction, wraps to CD_N, and takes the first empty, non-wall neighbour of the
            // target tile that the invoker can see.
            CompassDirection cd = (CompassDirection)(dmUtilities.RandomInt() % 8);
            for (int i = 0; i < 8; i++)
            {
                cd = cd + 1;
                if (cd >= CompassDirection.CD_MAX)
                {
                    cd = CompassDirection.CD_N;
                }
                WorldTile testTile = world.GetTileNeighbor(endTile, cd);
                if (testTile != null && testTile.IsWall() == false && testTile.IsEmpty() == true && world.LineOfSightBetween(casterTile.Location, testTile.Location) == true)
                {
                    targetTile = testTile;
                    break;
                }
            }

            if (targetTile == null)
            {
                bScriptSucceeded = false;
                return null;
            }
            dmEmitter preemit = game.SpawnEmitterFromArchetype("whirling_sword_emitter_storm_driver");
            // The blade emitter is anchored to the invoker, so it travels with the leap.
            preemit.SetAnchorActor(invoker);

            // A much faster jump than the pounce, 128 against 16.
            dmParticleEffect effect = dmUtilities.CreatureSpecialMovement(invoker, targetTile, 128.0f, game, SpecialMovementType.Jump, true);
            dmCreature caster = (invoker is dmCreature) ? (dmCreature)invoker : null;
            if (invoker.Location.X < endLoc.X)
            {
                invoker.bFacingRight = true;
            }
            else if (invoker.Location.X > endLoc.X)
            {
                invoker.bFacingRight = false;
            }
            if (caster != null)
            {
                dmWeapon casterWeapon = null;
                if (caster.equippedItems[(int)ItemSlot.IS_WEAPON] != null)
                {
                    casterWeapon = (dmWeapon)caster.equippedItems[(int)ItemSlot.IS_WEAPON];
                }
                // Victims are gathered around the target location, not around the landing tile.
                List<dmCreature> stormList = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 1);
                if (stormList != null)
                {
                    foreach (dmCreature fellow in stormList)
                    {
                        if (fellow != invoker && fellow != null)
                        {
                            dmAttackRecord record = new dmAttackRecord();
                            record.attackerActor = caster;
                            record.defenderActor = fellow;
                            // Every creature in range other than the invoker is attacked with the
                            // equipped weapon, and the true flag hands delivery to the code below.
                            dmUtilities.CreatureVsCreatureAttack(caster, fellow, record, true, casterWeapon);
                            if (effect != null)
                            {
                                effect.AddPayloadToDeliver(record);
                                effect.AddEmitterOnEnd("blade_slash_emitter", fellow, 0);
                            }
                            else
                            {
                                // With no movement effect, a slash emitter runs from the caster to
                                // the victim and the record is delivered right away.
                                dmEmitter hitEmitter = game.SpawnEmitterFromArchetype("blade_slash_emitter");
                                hitEmitter.EndLocation = fellow.Location;
                                hitEmitter.Location = caster.Location;
                                record.DeliverPayload(game);
                            }
                        }
                    }
                }
            }
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Looks for a deadpulse within two tiles in both directions of the target, a 5x5 square,
        /// and hands the explosion to dmscript_explode_deadpulse at the deadpulse's own location.
        /// The return value of that call is passed straight back to the caller.
        /// </summary>
        public object dmscript_bogart_deadpulse(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // Set to false up front so every early return already reports failure.
            bScriptSucceeded = false;
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null || invoker == null)
            {
                return null;
            }
            dmDeadpulse deadpulse = null;
            for (int i = -2; i <= 2; i++)
            {
                for (int j = -2; j <= 2; j++)
                {
                    WorldTile tile = world.GetTile(endLoc.X + i, endLoc.Y + j);
                    if (tile != null)
                    {
                        foreach (dmActor actor in tile.ContainedObjects())
                        {
                            if (actor is dmDeadpulse)
                            {
                                deadpulse = (dmDeadpulse)actor;
                                // This break only leaves the scan of the current tile, so the
                                // outer loops keep going and the last deadpulse in scan order is
                                // the one used.
                                break;
                            }
                        }
                    }
                }
            }
            if (deadpulse == null)
            {
                // Returns false, not null, when no deadpulse is nearby; bScriptSucceeded is
                // already false.
                return false;
            }
            game.AddStringToLog("^5" + invoker.Name + " stomps hard on a deadpulse!");
            // The invoker's start location is passed through unchanged, while the end location is
            // replaced by the deadpulse's position.
            return dmscript_explode_deadpulse(invoker, startLoc, deadpulse.Location);
        }

        /// <summary>
        /// Adds the named status to the caster, with the caster as its source, unless a status of
        /// that archetype is already present. Returns true only when a new status was added, and
        /// leaves bScriptSucceeded alone.
        /// </summary>
        public bool AddStatusEffectIfNotExists(dmCreature caster, string strStatusEffect)
        {
            bool shieldFound = false;
            foreach (dmStatusEffect effect in caster.statusEffects)
            {
                if (effect.ArchetypeName == strStatusEffect)
                {
                    shieldFound = true;
                }
            }
            if (shieldFound)
            {
                return false;
            }
            caster.AddNewStatusEffect(strStatusEffect, caster);
            return true;
        }

        /// <summary>
        /// Succeeds only when the first-tier physical shield was newly applied, so re-casting while
        /// shielded fails.
        /// </summary>
        public object dmscript_crypt_boss_shields_1(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;
            if (AddStatusEffectIfNotExists(caster, "enemy_physical_shield_1"))
            {
                bScriptSucceeded = true;
            }
            return bScriptSucceeded;
        }

        /// <summary>
        /// Same as the first-tier shield, but using the second-tier shield status.
        /// </summary>
        public object dmscript_crypt_boss_shields_2(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;
            if (AddStatusEffectIfNotExists(caster, "enemy_physical_shield_2"))
            {
                bScriptSucceeded = true;
            }
            return bScriptSucceeded;
        }

        /// <summary>
        /// Claw fury for an enemy with an adjacent foe. The first use adds a fury status and
        /// attacks with claws. Each later use counts down the status's iSpecialVar1, switching to
        /// bite visuals near the end. When the counter has run out, the status is removed and the
        /// call returns without attacking. Every attack carries this power as its impact power and
        /// is delivered by the claw or bite particle.
        /// </summary>
        public object dmscript_triger_fury(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            
            WorldTile endTile = world.GetTile(endLoc);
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
            dmCreature target = null;
            WorldTile casterTile = world.GetTile(caster.Location);
            // All compass neighbours are scanned. Clipped tiles are skipped, and the last enemy
            // found becomes the target.
            for (CompassDirection cd = CompassDirection.CD_N; cd < CompassDirection.CD_MAX; cd++)
            {
                WorldTile near = world.GetTileNeighbor(casterTile, cd);
                if (near != null && near.bClipped == false)
                {
                    foreach (dmActor actor in near.ContainedObjects())
                    {
                        if (actor is dmCreature)
                        {
                            dmCreature creature = (dmCreature)actor;
                            if (caster.IsEnemyOf(creature.strMyAllegiance))
                            {
                                target = creature;
                            }
                        }
                    }
                }
            }
            if (target == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            // A counter of 4 gives this sequence: claw at 3, bite at 2, bite at 1, bite at 0, and
            // on the next call the fury ends.
            bool bFuryFound = false;
            // see if we're in fury mode. if so, deduct from cooldown
            dmStatusEffect expiringStatus = null;
            foreach (dmStatusEffect status in caster.statusEffects)
            {
                if (status.ArchetypeName == "triger_fury_effect")
                {
                    bFuryFound = true;
                    if (status.iSpecialVar1 <= 0)
                    {
                        status.iDurationRemaining = 0; // force status to expire 
                        expiringStatus = status; // exit from foreach loop
                        bScriptSucceeded = true;
                        break;
                    }
                    status.iSpecialVar1--;
                    if (status.iSpecialVar1 <= 2) // in the last two turns of fury mode, use bite particles again
                    {
                        caster.strBasicAttackParticle = "particle_attack_weapon_bite";
                        caster.strAttackSfx = "monster_attack_bite";
                    }
                    else
                    {
                        caster.strBasicAttackParticle = "particle_attack_weapon_claw";
                        caster.strAttackSfx = "monster_attack_claw";
                    }
                    break; // if we found a fury status then skip killing it, we still want to attack
                }
            }
            // The status is removed only after the loop has exited, not while statusEffects is
            // being enumerated. Ending the fury counts as success even though no attack is made.
            if (expiringStatus != null)
            {
                caster.RemoveStatusEffect(expiringStatus);
                bScriptSucceeded = true;
                return true;
            }
            // Entering fury sets the claw visuals and sound, shakes the target, and logs the
            // trigger.
            if (bFuryFound == false && target != null)
            {
                // let's enter fury!
                caster.AddNewStatusEffect("triger_fury_effect", caster);
                caster.strBasicAttackParticle = "particle_attack_weapon_claw";
                caster.strAttackSfx = "monster_attack_claw";
                target.fActorShake = 1.5f;
                game.AddStringToLog("^5" + caster.Name + " triggers a fury of claws!");
                dmAudio.PlayFX("triger_claw_bite");
            }
            dmAttackRecord record = new dmAttackRecord();
            record.attackerActor = caster;
            record.defenderActor = target;
            // The record carries this same power's archetype, looked up by ArchetypeName, as the
            // power to launch on impact.
            record.SetImpactPowerToLaunch((dmSpecialPower)game.GetGenerationDataArchetype(ArchetypeName), caster, caster.Location, target.Location, true);
            dmUtilities.CreatureVsCreatureAttack(caster, target, record, true, null, this, DamageTypes.DMG_MELEE, null);

            string particleName = caster.strBasicAttackParticle;
            dmParticleEffect particle = game.SpawnParticleEffectFromArchetype(particleName);
            LocValue end = target.Location;
            LocValue start = caster.Location;
            // The particle is aimed from the caster toward the target. Subtracting atan2(-1, 0),
            // which is minus a quarter turn, adds a quarter turn, so a target due right (direction
            // 1, 0) gives a rotation of π/2.
            Vector2 particleVector = end - start;
            particleVector.Normalize();
            float particleRotation = Convert.ToSingle(Math.Atan2(particleVector.Y, particleVector.X) - Math.Atan2(-1, 0));
            Vector2 particleOffset = start;
            // Half a tile is added on each axis so the offset starts from the centre of the
            // caster's tile.
            particleOffset.X += 0.5f;
            particleOffset.Y += 0.5f;
            particle.SetParticleOffsetAndRotationFromLocationWithRadians(particleOffset, start.FlatTileDistanceFrom(end), particleRotation);
            particle.Location = end; // assume a bit of wild randomness on target
            // A random whole-degree spin from 1d360 is added on top of the aimed rotation.
            particle.spriteRotation += dmUtilities.Deg2Rad(dmUtilities.RollDice("1d360"));

            // The particle, not this method, delivers the damage.
            particle.AddPayloadToDeliver(record);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Takes the attack-record form of script and re-enters the fury with the defender's
        /// location as the end location.
        /// </summary>
        public object dmscript_triger_fury_continue(dmActor invoker, dmActor defender, dmAttackRecord payload)
        {
            return dmscript_triger_fury(invoker, invoker.Location, defender.Location);
        }

        /// <summary>
        /// This variant differs from the _02 variant only in the bLeaveSmoke argument passed to the
        /// shared dash.
        /// </summary>
        public object dmscript_dashing_charge_enemy_01(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature dasher = (dmCreature)invoker;
            if (dasher == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            bScriptSucceeded = EnemyDashingCharge(dasher, endLoc, false);
            return bScriptSucceeded;
        }
        public object dmscript_dashing_charge_enemy_02(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature dasher = (dmCreature)invoker;
            if (dasher == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            bScriptSucceeded = EnemyDashingCharge(dasher, endLoc, true);
            return bScriptSucceeded;
        }

        /// <summary>
        /// Dashes up to five tiles past or through hostile creatures, slashing each one on the way.
        /// Up to three headings are tried: straight at the target, then one compass step clockwise,
        /// then one step counter-clockwise. If no creature that is not a friend lies on the path,
        /// the dash is cancelled and the method returns false.
        /// </summary>
        public bool EnemyDashingCharge(dmCreature dasher, LocValue targetDashLoc, bool bLeaveSmoke)
        {
            dmGame game = dmUtilities.theGame;
            wgWorldData world = game.theCurrentLevel;
            if (world == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            WorldTile targetTile = world.GetTile(targetDashLoc);
            if (targetTile == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            CompassDirection dashDirection = dmUtilities.GetDirectionFrom(dasher.Location, targetDashLoc);
            LocValue endingLocation = new LocValue(0, 0);
            LocValue endingLocation1;
            LocValue endingLocation2;
            Vector2 movement;

            int searchRightFirstLeftSecond = 0;
            CompassDirection newDashDirection = dashDirection;
            bool bDashPathClear = false;
            // For a dash direction of 7, the right turn is (7+1)%8 = 0 and the left turn is
            // (7+7)%8 = 6.
            while (searchRightFirstLeftSecond < 3 && bDashPathClear == false)
            {
                // find destination 
                movement = dmUtilities.GetVectorFromCompassDirection(newDashDirection);
                dmUtilities.CalculateLineMovement(dasher, movement, 5, out endingLocation1, out endingLocation2, true, true);
                endingLocation = endingLocation1;
                // A heading is rejected when the line movement leaves the dasher where it stands,
                // or when it stops exactly on the target location.
                if (endingLocation != dasher.Location && endingLocation != targetDashLoc)
                {
                    bDashPathClear = true;
                    break;
                }
                else
                {
                    searchRightFirstLeftSecond++;
                    if (searchRightFirstLeftSecond == 1) // in our next pass look to the right 
                    {
                        newDashDirection = (CompassDirection)(((int)dashDirection + 1) % 8);
                    }
                    else if (searchRightFirstLeftSecond == 2) // in our final pass look to the left 
                    {
                        newDashDirection = (CompassDirection)(((int)dashDirection + 7) % 8);
                    }
                }
            }
            if (bDashPathClear == false)
            {
                return false;
            }

            // now check targets in ray
            List<int> tileIndex = new List<int>();
            // The tiles hit are recomputed with the shared targeting ray, from the dasher to the
            // chosen end point.
            tileIndex = game.GetRay("targeting_ray").CalculateTilesInRay(dasher.Location, endingLocation, 5, 0, true, false);
            List<dmAttackRecord> slashes = new List<dmAttackRecord>();
            foreach (int index in tileIndex)
            {
                WorldTile rayTile = world.GetTile(index);
                foreach (dmActor actor in rayTile.ContainedObjects())
                {
                    if (actor != dasher && actor is dmCreature)
                    {
                        dmCreature target = (dmCreature)actor;
                        // Anything that is not a friend is slashed, so neutrals are hit as well as
                        // enemies.
                        if (target.IsFriendOf(dasher.strMyAllegiance) == false)
                        {
                            dmAttackRecord record = new dmAttackRecord();
                            record.attackerActor = dasher;
                            record.defenderActor = target;
                            dmUtilities.CreatureVsCreatureAttack(dasher, target, record, true, null, this, DamageTypes.DMG_MELEE, null);
                            slashes.Add(record);
                        }
                    }
                }
            }
            // The dash only happens when at least one creature was in its path.
            if (slashes.Count == 0)
            {
                return false;
            }
            // Each slash is queued on the dash effect so it lands during the movement. Without an
            // effect, every slash is delivered at once.
            dmParticleEffect effect = dmUtilities.CreatureSpecialMovement(dasher, world.GetTile(endingLocation), 12.0f, game, SpecialMovementType.Dash, true, true);
            foreach (dmAttackRecord record in slashes)
            {
                if (effect != null)
                {
                    effect.AddPayloadToDeliver(record);
                }
                else
                {
                    record.DeliverPayload(game);
                }
            }
            return true;
        }

        /// <summary>
        /// Splits off a copy of the caster onto a clear adjacent tile. The copy has half the caster
        /// archetype's max health, full current health, and a prefixed name, and drops no loot and
        /// gives no experience.
        /// </summary>
        public object dmscript_spawn_clones(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = null;
            dmDungeonLevel level = null;
            dmCreature caster = null;
            bool bResult = GetGameLevelAndCaster(ref game, ref level, ref caster, invoker);
            if (bResult == false)
            {
                return false;
            }
            LocValue cloneLoc = level.FindClearSpaceAdjacentTo(caster.Location, false, true);
            // A search that returns an invalid location, or the caster's own tile, means there is
            // no room for a clone.
            if (cloneLoc.IsValid() == false || cloneLoc == caster.Location)
            {
                return false;
            }
            WorldTile cloneTile = level.GetTile(cloneLoc);
            // The clone is a fresh spawn of the caster's archetype, so it starts from archetype
            // stats, not the caster's current state.
            dmMonster clone = game.SpawnActorFromArchetype(caster.ArchetypeName) as dmMonster;
            if (clone == null)
            {
                return false;
            }
            // Integer division rounds down: a max health of 45 becomes 22, and health is then
            // filled to that value.
            clone.maxHealth = clone.maxHealth / 2;
            clone.health = clone.maxHealth;
            clone.Name = "ȇ ԣ " + caster.Name;
            // The clone begins on the caster's tile and jumps out to its own tile.
            clone.Location = caster.Location;
            clone.bNoDropNoXP = true;
            dmUtilities.CreatureSpecialMovement(clone, cloneTile, 36.0f, game, SpecialMovementType.Jump, true);
            dmAudio.PlayFX("monster_attack_slime");
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Deals typeless damage equal to a fraction of the victim's current health, not its max
        /// health, and truncates the result. For example, 37 health at 0.25 gives 9.25, which
        /// becomes 9. The damage is attached to a gravity-crush emitter on the victim and is
        /// applied when the emitter delivers it. A log line attributed to the victim reports the
        /// number.
        /// </summary>
        private void GravityCrush(dmCreature invoker, dmCreature victim, float fPercent)
        {
            int damage = (int)(victim.health * (fPercent));
            dmAudio.PlayFX("magic_purple_charge");
            dmEmitter gravCrush = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_gravity_crush");
            gravCrush.Location = victim.Location;
            dmAttackRecord record = new dmAttackRecord();
            record.attackerActor = invoker;
            record.defenderActor = victim;
            // The damage is written straight into the record rather than rolled through
            // CreatureVsCreatureAttack.
            record.damageToDefender.Add(new DamageData(damage, DamageTypes.DMG_TYPELESS));
            gravCrush.SetParticlePayload(record);
            dmUtilities.theGame.AddStringToLog("" + damage + " ۍ ʣ ੯ ^7", victim);
        }

        /// <summary>
        /// The helper fills in game, level, target tile, caster and target from the invoker and end
        /// location. The crush proceeds only when that helper succeeds and a target was found, and
        /// then takes a quarter of the target's current health.
        /// </summary>
        public object dmscript_gravity_crush_25(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = null;
            dmDungeonLevel level = null;
            WorldTile targetTile = null;
            dmCreature caster = null;
            dmCreature target = null;
            bool bFullRecord = GetGameLevelCasterAndTarget(ref game, ref level, ref targetTile, ref caster, ref target, invoker, endLoc);
            if (bFullRecord == false)
            {
                return false;
            }
            if (target == null)
            {
                return false;
            }
            GravityCrush(caster, target, 0.25f);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Same as the quarter variant, but takes half of the target's current health.
        /// </summary>
        public object dmscript_gravity_crush_50(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = null;
            dmDungeonLevel level = null;
            WorldTile targetTile = null;
            dmCreature caster = null;
            dmCreature target = null;
            bool bFullRecord = GetGameLevelCasterAndTarget(ref game, ref level, ref targetTile, ref caster, ref target, invoker, endLoc);
            if (bFullRecord == false)
            {
                return false;
            }
            if (target == null)
            {
                return false;
            }
            GravityCrush(caster, target, 0.50f);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Same as the quarter variant, but takes three quarters of the target's current health.
        /// </summary>
        public object dmscript_gravity_crush_75(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame game = null;
            dmDungeonLevel level = null;
            WorldTile targetTile = null;
            dmCreature caster = null;
            dmCreature target = null;
            bool bFullRecord = GetGameLevelCasterAndTarget(ref game, ref level, ref targetTile, ref caster, ref target, invoker, endLoc);
            if (bFullRecord == false)
            {
                return false;
            }
            if (target == null)
            {
                return false;
            }
            GravityCrush(caster, target, 0.75f);
            bScriptSucceeded = true;
            return true;
        }

    }
}
