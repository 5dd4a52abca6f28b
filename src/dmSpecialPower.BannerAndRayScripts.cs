/*
 * Script and proc handlers for special powers: projectile deflection, curse eating, a return
 * teleport, empowering nearby enemies, battle banners, fire and foom area attacks, a heat ray, and
 * weapon on-hit procs. Script handlers that take an invoker with start and end locations report
 * their outcome through the shared bScriptSucceeded field and return null or a bool. Proc handlers
 * take an attacker, a defender and an item or record, and return a bool. Several handlers chain
 * into other powers by looking up an archetype with GetGenerationDataArchetype, then either
 * executing it directly or scheduling fresh copies through PrepareDelayedSpecialPower. Feedback
 * comes from emitters spawned by archetype name and from log strings with caret colour codes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;



namespace DungeonMans
{
	public partial class dmSpecialPower : dmGeneratorData
	{
		/// <summary>
		/// Only the first ranged entry in AllDamages decides the result. It returns true (blocked)
		/// when the attacker's level is strictly higher than the defender's, and false otherwise,
		/// logging a line either way. For example, attacker level 5 against defender level 3 gives
		/// true, while equal levels give false. A list with no ranged damage falls through to true.
		/// </summary>
		public object dmscript_deflect_laughable_projectiles(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
		{
			dmGame theGame = dmUtilities.theGame;
			foreach (DamageData damage in AllDamages)
			{
				if ((damage.typeOfDamage & DamageTypes.DMG_RANGED) != 0)
				{
					if (attacker.iLevel > defender.iLevel)
					{
						theGame.AddStringToLog("^5" + defender.Name + "^7brings his shield up to block a ^5projectile^7that wouldn't even make ^2" + attacker.Name + "^7shake his head.");
						return true;
					}
					else
					{
						theGame.AddStringToLog("^5" + defender.Name + "^7 ˬ ݯ ^3" + attacker.Name + "^7.");
						return false;
					}
				}
			}
			return true;

		}


		public object dmscript_eat_curse(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame theGame = dmUtilities.theGame;
			// A non-creature invoker returns without touching bScriptSucceeded.
			if (!(invoker is dmCreature))
			{
				return null;
			}
			dmCreature creature = (dmCreature)invoker;

			int iDamage = 0;
			int iCursedItems = 0;
			foreach (dmItem item in creature.GetInventoryList())
			{
				if (item.IsCursed())
				{
					item.RemoveAllCurses();

					// Once no magic modifiers remain, the item is reverted to a plain,
					// non-legendary item with a white draw colour.
					if (item.magicModifiers.Count == 0)
					{
						item.bIsMagic = false;
						item.bLegendary = false;
						item.sprite.magicEffectDrawColor = Color.White;
					}

					// The first two cursed items each cost 1d4 and every further one costs a flat
					// 1. For example, three cursed items rolling 3 and 2 total 3 + 2 + 1 = 6.
					if (iCursedItems < 2)
					{
						iDamage += dmUtilities.RollDice("1d4");
					}
					else
					{
						iDamage += 1;
					}
					iCursedItems += 1;
				}
			}

			// Having nothing to uncurse still counts as a successful use.
			if (iCursedItems == 0)
			{
				theGame.AddStringToLog("Nothing happens to " + creature.Name + ".", creature);
				bScriptSucceeded = true;
				return null;
			}

			string strExt = "!";
			theGame.camShakeTime += 500.0;

			// The damage is capped at one below current health, and the log line ends in "."
			// instead of "!" to mark the capped case.
			if (iDamage >= creature.health)
			{
				iDamage = creature.health - 1;
				strExt = ".";
			}

			theGame.AddStringToLog(creature.Name + " suffers " + iDamage + " damage" + strExt, creature);
			creature.TakeDamage(iDamage, creature);

			// The chance of the +5 base health boost is the cursed item count in ten. Three items
			// succeed on rolls 1 to 3, which is 30%, and ten or more always succeed.
			if ((dmUtilities.RollDice("1d10") <= iCursedItems))
			{
				theGame.AddStringToLog(creature.Name + " gets a temporary boost to health.");
				creature.baseHealth = creature.baseHealth + 5;
			}

			dmAudio.PlayFX("monster_attack_bite");
			// The cache is marked dirty before the recalculation request, so the new base health
			// and the removed curses are picked up.
			creature.DirtyBattleCache();
			creature.RequestBattleCacheRecalcIfNecessary();
			bScriptSucceeded = true;
			return null;
		}
		
		
		/// <summary>
		/// The invoker is cast straight to dmHero, so this is only meant for the hero. Outside the
		/// overworld it logs and fails; otherwise it teleports the hero to the fixed tile (10, 11).
		/// </summary>
		public object dmscript_return_to_academy(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame theGame = dmUtilities.theGame;
			dmHero hero = (dmHero)invoker;

			wgWorldData wg = theGame.theCurrentLevel;
			if (!(hero.bIsInOverworld == true))
			{
				theGame.AddStringToLog(	"This device only works in the overworld");
				bScriptSucceeded = false;
				return null;
			}

			theGame.TeleportHeroToLocation(new LocValue(10, 11));

			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Promotes enemies to champion at their current level. Candidates are creatures in line of
		/// sight within range 7 of startLoc, other than the invoker, that are not friends of the
		/// dungeonmans allegiance. damageCount counts the promotions and only selects the log
		/// message.
		/// </summary>
		public object dmscript_xesperas_challenge(dmActor invoker, LocValue startLoc, LocValue endLoc)
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData wg = theGame.theCurrentLevel;
			wg.DetermineThreatFromLocation(0, 0);
			List<dmCreature> listAllActorsOnScreen = dmUtilities.GetAllCreaturesInLOSAndRange(startLoc, 7);
			int damageCount = 0;

			foreach (dmCreature creature in listAllActorsOnScreen)
			{
				if ((creature != invoker) && !creature.IsFriendOf("allegiance_dungeonmans"))
				{
					if (creature is dmMonster)
					{
						dmMonster monster = (dmMonster)creature;
						// Eligible monsters give drops and XP, are not bosses, and are not already
						// champions (tier 0 or below). Each promoted monster gets a red power-up
						// emitter and a buff sound.
						if (!monster.bNoDropNoXP && !monster.bIsBossMonster && monster.iChampionTier <= 0)
						{
							creature.PromoteToChampion(theGame, true, creature.iLevel);
							damageCount += 1;
							string strParticleArch = "power_up_emitter";
							string strFXForBuff = "buff_weapon";
							dmEmitter emitter = theGame.SpawnEmitterFromArchetype(strParticleArch);
							emitter.Location = creature.Location;
							emitter.ModifyVFXColors(Color.Red, Color.Red);

							dmAudio.PlayFX(strFXForBuff);
						}
					}
				}
			}


			// More than one promotion logs the count, exactly one logs the singular line, and zero
			// logs the generic plural line.
			if (damageCount > 1)
			{
				theGame.AddStringToLog("All allies embolden " + damageCount + " ࡌ ৴ ũ ީ ީ ˻ ϰ ੯ ^7");
			}
			else if (damageCount == 1)
			{
				theGame.AddStringToLog("All allies embolden a nearby enemy.");
			}
			else
			{
				theGame.AddStringToLog("All allies embolden nearby enemies.");
			}
			dmUtilities.PlayShoutEffect(invoker.Location);
			dmAudio.PlayFX("female_yolo");
			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Expects target to be a dmBattleBanner and invoker to be a dmCreature. The owner is
		/// assigned before ActivateBanner runs, so activation happens with the owner set.
		/// </summary>
		public object dmscript_summon_banner(dmActor invoker, dmActor target, dmParticleEffect effect)
		{
			dmGame theGame = dmUtilities.theGame;
			theGame.AddStringToLog("The banner drops to the ground!");
			theGame.camShakeTime += 250.0;
			dmEmitter eff = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
			Vector2 newLoc = (Vector2)target.Location;
			eff.SetExactLocation(newLoc);
			dmBattleBanner banner = (dmBattleBanner)target;
			banner.bannerOwner = (dmCreature)invoker;
			banner.ActivateBanner();
			return true;
		}

		/// <summary>
		/// Restores the same fraction of max stamina, mana and health: 5% plus 1% per point of
		/// science effect increase, truncated by the int casts. For example, a science increase of
		/// 10 gives 0.15, so 200 max health yields 30.
		/// </summary>
		public object dmproc_banner_on_hit_restore_small(dmCreature attacker, dmCreature defender, dmItem item)
		{
			dmGame theGame = dmUtilities.theGame;
			dmCreature creature = (dmCreature)attacker;
			float healthFraction = 0.05f;
			healthFraction += attacker.GetScienceEffectIncrease() * 0.01f;

			creature.GiveStamina((int)(healthFraction * creature.maxStamina));
			creature.GiveMana((int)(healthFraction * creature.maxMana));
			creature.GiveHealth((int)(healthFraction * creature.maxHealth));

			dmEmitter eff = theGame.SpawnEmitterFromArchetype("heal_burst_emitter");
			eff.Location = attacker.Location;
			return true;
		}

		/// <summary>
		/// Applies the starburn_banner status to the defender, with the attacker recorded as its
		/// source.
		/// </summary>
		public object dmscript_southern_cross_burn(dmCreature attacker, dmCreature defender, dmAttackRecord attackRecord)
		{
			dmGame theGame = dmUtilities.theGame;
			defender.AddNewStatusEffect("starburn_banner", attacker);
			return true;

		}


		/// <summary>
		/// Picks a banner tile in the 5x5 square around bannerTargetLoc. The tile must not be
		/// clipped, a wall, the target tile or the attacker's tile. It needs line of sight to both
		/// the target and the attacker, and must not already be covered by a spawn-preventing
		/// banner. The nearest such tile wins. banner stays null and the method returns null when
		/// no tile qualifies.
		/// </summary>
		private dmParticleEffect AI_ThrowBanner(dmCreature attacker, LocValue bannerTargetLoc, string strBannerArch, out dmBattleBanner banner)
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData wg = theGame.theCurrentLevel;
			banner = null;

			// tiles already covered by other spawn-preventing banners
			List<WorldTile> listTilesAffectedByBanners = new List<WorldTile>();
			foreach (dmActor gameActor in theGame.allActors)
			{
				if (gameActor is dmBattleBanner)
				{
					dmBattleBanner otherBanner = (dmBattleBanner)gameActor;
					if (otherBanner.bPreventSpawning)
					{
						dmUtilities.AddAllItemsFrom<WorldTile>(listTilesAffectedByBanners, otherBanner.affectedTiles);
					}
				}
			}

			LocValue targetLoc = bannerTargetLoc;
			LocValue newBannerLoc = default(LocValue);
			// Starting at 10 means the first qualifying tile found sets the best distance.
			int iBestDist = 10;
			for (int i = -2; i <= 2; i++)
			{
				for (int j = -2; j <= 2; j++)
				{
					WorldTile temp = wg.GetTile(new LocValue(targetLoc, i, j));
					if ((temp != null) && !temp.bClipped && !temp.IsWall() && (temp.Location != targetLoc) && (temp.Location != attacker.Location) && wg.LineOfSightBetween(temp.Location, targetLoc) && wg.LineOfSightBetween(temp.Location, attacker.Location) && !listTilesAffectedByBanners.Contains(temp))
					{
						int dist = temp.Location.FlatTileDistanceFrom(targetLoc);
						if (dist < iBestDist)
						{
							iBestDist = dist;
							newBannerLoc = temp.Location;
						}
						else if ((dist == iBestDist) && (dmUtilities.RandomDouble() < 0.3))
						{
							newBannerLoc = temp.Location;
						}
					}
				}
			}

			dmParticleEffect pEffect = null;
			if (newBannerLoc.IsValid())
			{
				pEffect = dmUtilities.SpawnBannermansBanner(strBannerArch, newBannerLoc, wg, attacker, out banner);
			}
			return pEffect;
		}


		/// <summary>
		/// Covers the 7x7 square centred on the invoker. Only tiles that are not walls and that the
		/// hero can currently see are used.
		/// </summary>
		public object dmscript_demolition_cascade(dmActor invoker, LocValue startLoc, LocValue endLoc)
			{
			// plants a foompop seed on every visible open tile around the invoker, delayed by its distance
			dmGame theGame = dmUtilities.theGame;
			wgWorldData wg = theGame.theCurrentLevel;

			for( int i = (invoker.Location.X - 3); i <= (invoker.Location.X + 3); i++)
				{
				for( int j = (invoker.Location.Y - 3); j <= (invoker.Location.Y + 3); j++)
					{
					WorldTile tile = wg.GetTile(i,j);
					if((tile != null) && !(tile.IsWall()) && tile.bHasHeroLOS)
						{
						int iDistX = System.Math.Abs(invoker.Location.X - i);
						int iDistY = System.Math.Abs(invoker.Location.Y - j);
						// This is false only when both distances are zero, so the invoker's own
						// tile is the one tile skipped.
						if((iDistX != iDistY) || ((iDistY != 0)))
							{
							int iStart = System.Math.Max(iDistX, iDistY);
							// The seed delay is the ring index minus one. Adjacent tiles get 0 and
							// the outermost ring at distance 3 gets 2, so the blasts spread
							// outward.
							invoker.PlantPowerSeed("sp_foompop", new LocValue(i,j), System.Math.Max(iDistX, iDistY) -1);
							}
						}
					}
				}
			bScriptSucceeded = true;
			return null;
			}

		/// <summary>
		/// Works only from the targeting icon's current ray and fails if there is none. Tiles are
		/// processed in ray order, each 0.1 later than the one before, so the fourth tile uses 0.3.
		/// The power is applied to every creature in the ray except the invoker, carried by an
		/// on-fire particle that shares its tile's delay. Actor shake grows with the delay.
		/// </summary>
		public object dmscript_heat_ray(dmActor invoker, LocValue startLoc, LocValue endLoc)
			{
			// Alright, we need the targeting ray
			// Then we need to damage each tile, and show an fx on them

			dmGame theGame = dmUtilities.theGame;
			wgWorldData wg = theGame.theCurrentLevel;
			dmRay heatRay = theGame.targetingIcon.targetingRay;
			float fDelay = 0;
			// make sure the heat ray is not null:
			if(heatRay == null)
				{
				bScriptSucceeded = false;
				return null;
				}

// This loop propagates emitters and effects into the ray particle tiles
dmCreature creato = invoker as dmCreature;
			
	
	foreach(int tileNum in heatRay.tilesInRay)
			{
			WorldTile checkTile = wg.GetTile(tileNum);
			dmEmitter emitter = theGame.SpawnEmitterFromArchetype("emitter_fire_burst");
			emitter.Location = checkTile.Location;
			emitter.SetStartDelay(fDelay);
			// Every burst emitter suspends the game while it exists, so the turn does not continue
			// until the cascade has played out.
			emitter.bSuspendGameWhileExists = true;
			
			foreach(dmActor actor in checkTile.ContainedObjects())
				{
				if( (actor != invoker) && (actor is dmCreature))
					{
						dmParticleEffect fire = (dmParticleEffect) theGame.SpawnParticleEffectFromArchetype("particle_on_fire");
						
						this.UsePowerOnTarget(creato, actor as dmCreature, (dmParticleEffect)fire);
						
						fire.Location = emitter.Location;
						fire.SetStartDelay(fDelay, false);
						fire.strFxOnLaunch = "explosion_02";
						actor.fActorShake += 0.5f + fDelay;
					}
				}
			fDelay += 0.1f;
			}

		TurnRayIntoHeatRay((dmRay) heatRay); // flash the tiles in the ray with explosions
		bScriptSucceeded = true;
		return null;
		}


		/// <summary>
		/// Lays a shrinking orange-red quad beam along the ray and decorates the quad start points
		/// it returns. The first point gets two charge emitters instead of explosions. Every other
		/// point gets six silent explosions at the offset (-0.5, -1), each jittered by up to 0.25
		/// on both axes.
		/// </summary>
		private void TurnRayIntoHeatRay(dmRay heatRay)
			{
			// take the ray and turn it into a streak of fire along the path
			dmGame theGame = dmUtilities.theGame;
			List<Vector2> quadStarts = heatRay.CreateQuadsAlongRay(6, 64, 1.25f, 0.75f, QuadBeamUpdateType.shrink_during_fade, 0f, Color.OrangeRed, new Vector2(0f, -0.5f), false, true);
			foreach(Vector2 point in quadStarts)
				{
				// The comparison is by value, so any later point equal to the first is also
				// skipped.
				if( point == quadStarts[0]) continue;
				for(int i = 0; i < 6; i++)
					{
					
					dmEmitter emitter = theGame.SpawnEmitterFromArchetype("explosion_emitter_silent");
					Vector2 offset = new Vector2(-0.5f, -1f);;
					offset.X += (-0.25f + ((float)dmUtilities.RandomDouble() * 0.5f));
					offset.Y += (-0.25f + ((float)dmUtilities.RandomDouble() * 0.5f));
					emitter.SetExactLocation(point + offset);
					// The first explosion at each point fires at once, and the other five start
					// after a random delay of up to 0.75.
					if(i != 0)
						emitter.SetStartDelay((float)dmUtilities.RandomDouble() * 0.75f);
					
					}
					
					
				}
			dmEmitter emitter1 = theGame.SpawnEmitterFromArchetype("emitter_charge_foom");
			emitter1.SetExactLocation(quadStarts[0] + new Vector2(-0.5f, -1f));
			dmEmitter emitter2 = theGame.SpawnEmitterFromArchetype("emitter_charge_foom");
			emitter2.SetExactLocation(quadStarts[0] + new Vector2(-0.5f, -1f));
			dmAudio.PlayFX("energy_beam");
			dmAudio.PlayFX("magic_fire_charge");
			}


		/// <summary>
		/// Targets the 3x3 block around endLoc and launches a delayed foomsplosion missile at each
		/// qualifying tile. A tile qualifies if it is not clipped, a wall or a fence, is not the
		/// caster's tile, and has line of sight from startLoc.
		/// </summary>
		public object dmscript_launch_foomsplosion(dmActor invoker, LocValue startLoc, LocValue endLoc)
			{
			// launches a delayed foomsplosion missile at each open tile around the target
			dmGame theGame = dmUtilities.theGame;
			wgWorldData wg = theGame.theCurrentLevel;
			dmCreature creato = invoker as dmCreature;
			bScriptSucceeded = false;
			if(invoker == null || wg == null)
				{
				// bScriptSucceeded was already cleared above, so this early exit reports failure.
				return false;
				}
			
			List<WorldTile> targetTiles = new List<WorldTile>();
			for ( int i = -1; i <= 1 ; i++)
				{
				for ( int j = -1; j <= 1; j++)
					{
					WorldTile temp = wg.GetTile(new LocValue(endLoc.X + i, endLoc.Y + j));
					if ((temp != null) && !temp.bClipped && !temp.IsWall() && !temp.IsFence() && (wg.LineOfSightBetween(startLoc, temp.Location) == true) && (temp.Location != creato.Location))
						{
						targetTiles.Add(temp);
						}
					}
				}
				// got the tiles to target
				// get the power archetype
			List<WorldTile> usedTiles = new List<WorldTile>();
			dmSpecialPower power = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_foomsplosion_missile");
			float explodeTime = 0.1f;
			// Tiles are drawn at random, and draws already used are rejected until every target
			// has one missile. The missiles therefore come in random order. An empty target list
			// skips the loop entirely, so the modulo never sees zero.
			while (usedTiles.Count < targetTiles.Count)
				{
				WorldTile target = targetTiles[dmUtilities.RandomInt() % targetTiles.Count];
				if (!usedTiles.Contains(target))
					{
					usedTiles.Add(target);
					// Each missile is a fresh copy of the archetype, with its launch effect flag
					// reset so the copy starts with it unplayed.
					dmSpecialPower launchedMissile = new dmSpecialPower();
					launchedMissile.InitFromArchetype(power);
					launchedMissile.bLaunchEffectHasBeenPlayed = false;
					theGame.PrepareDelayedSpecialPower(launchedMissile, creato,  startLoc, target.Location, explodeTime);
					// The first missile fires at 0.1, and each next one 0.10 to 0.15 later. Three
					// missiles could land at roughly 0.1, 0.22 and 0.35.
					explodeTime += 0.1f + ((float) (dmUtilities.RandomDouble() * 0.05f));
					}
				}
			bScriptSucceeded = true;
			return true;
		}

/// <summary>
/// Executes the sp_bolt_of_foom archetype object itself, not a copy, from the attacker's tile to
/// the defender's.
/// </summary>
public bool dmproc_bolt_of_foom( dmCreature attacker, dmCreature defender, dmItem item )
{
	dmGame theGame = dmUtilities.theGame;
	dmSpecialPower newPower = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_bolt_of_foom");
	theGame.AddStringToLog("^3" + attacker.Name + "'s  " + item.GetName() + "^7 marks the target^7!");
				newPower.ExecuteSpecialPower(attacker, attacker.Location , defender.Location, theGame);
	return true;
}

// double slash
public bool dmproc_double_slash( dmCreature attacker, dmCreature defender, dmItem item )
{
	dmGame theGame = dmUtilities.theGame;
	dmSpecialPower newPower = (dmSpecialPower)theGame.GetGenerationDataArchetype("sp_one_extra_attack");
	theGame.AddStringToLog("^3" + attacker.Name + "'s  " + item.GetName() + "^7 ֲ Ғ ȹ ǚ ੯ ^7");
				newPower.ExecuteSpecialPower(attacker, attacker.Location , defender.Location, theGame);
	return true;
}

/// <summary>
/// Traces the named ray from attacker to defender, using the arguments 20 and 2, and draws a cyan
/// beam along it. It then makes a ranged attack, using the weapon in equipment slot 9, against each
/// creature collected from the ray tiles.
/// </summary>
public bool dmproc_sola_flare_rail_gun( dmCreature attacker, dmCreature defender, dmItem item )
{
	dmGame theGame = dmUtilities.theGame;
	wgWorldData wg = theGame.theCurrentLevel;
	dmRay Solaray = (dmRay)theGame.GetRay("sola_flare_rail_gun");

	List<int> tilesInRay = Solaray.CalculateTilesInRay(attacker.Location, defender.Location, 20, 2, true, false);

	Solaray.CreateQuadsAlongRay(2, 24, 4f, 1f, QuadBeamUpdateType.shrink_during_fade, 0f, EvlatroColor.Cyan, new Vector2(0f, -0.5f), false, true);
	List<dmCreature> wlistEnemiesInRange = new List<dmCreature>();
	List<dmActor> wlistObstaclesInRange = new List<dmActor>();
	bool nextMissesWithEmpoweredAttack = true;
	foreach (int i in tilesInRay)
		{
		WorldTile wt = wg.GetTile(i);
		if (wt != null)
			{
			foreach (dmActor mv1 in wt.ContainedObjects())
				{
				// Only the first hero met along the ray is left out. Any later hero falls through
				// to the creature branch and is attacked.
				if ((mv1 is dmHero) && nextMissesWithEmpoweredAttack)
					{
					nextMissesWithEmpoweredAttack = false;
					}
				else if (mv1 is dmCreature)
					{
					dmCreature wc = (dmCreature)mv1;
					wlistEnemiesInRange.Add(wc);
					}
				else if (mv1.CanBeTargetedAndDamagedByHero() && !(wlistObstaclesInRange.Contains(mv1)))
					{
					wlistObstaclesInRange.Add(mv1);
					}//no repeats for adding obstacles
				}
				}
				}
				dmAttackRecord attackRecord;
				foreach (dmCreature creato in wlistEnemiesInRange)
					{
					attackRecord = new dmAttackRecord();
					attackRecord.attackerActor = attacker;
					attackRecord.defenderActor = creato;
					dmUtilities.CreatureVsCreatureAttack(attacker, creato, attackRecord, false, (dmWeapon)attacker.equippedItems[9], this, DamageTypes.DMG_RANGED, null);
					}
					        return true;
				           }

/// <summary>
/// Works only on dungeon levels and requires a weapon in equipment slot 9. Either failure returns
/// false before anything happens.
/// </summary>
public bool dmproc_hate_of_oceans( dmCreature attacker, dmCreature defender, dmItem item )
{
	
dmGame theGame = dmUtilities.theGame;
dmDungeonLevel wg = theGame.theCurrentLevel as dmDungeonLevel;
if(wg == null)
	{
	return false;
	}

	// first do the additional on hit attack
	dmAttackRecord attackRecord = new dmAttackRecord();
	attackRecord.attackerActor = attacker;
	attackRecord.defenderActor = defender;
	dmWeapon attackWeapon = attacker.equippedItems[9] as dmWeapon;
	if(attackWeapon == null)
		{
		return false;
		}
		// singular attack

	dmUtilities.AttackFunction(1, attacker, defender, theGame, this, attackWeapon, new Vector2(0,0));

	// summon the mans, but first make sure there is only one
	foreach(dmUpdateActor actor in theGame.allUpdateActors)
		{
		if(actor.ArchetypeName == "summoned_mansatee")
			{
			return true;
		    	}
		}
	// The new mansatee spawns on a clear tile next to the attacker and is anchored to the attacker
	// with the value 4.
	LocValue open = wg.FindClearSpaceAdjacentTo(attacker.Location, false, true);
	dmAudio.PlayFX("necro_bell");
	dmMonster mansatee = wg.SpawnCreature(open, "summoned_mansatee", -1) as dmMonster;
	mansatee.SetAnchorActor(attacker, 4);
	dmEmitter puff = theGame.SpawnEmitterFromArchetype("necro_poof_emitter");
	puff.Location = mansatee.Location;
	return true;
}

	}


}
