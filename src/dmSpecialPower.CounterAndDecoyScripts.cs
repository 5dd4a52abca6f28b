/*
 * Script handlers for special powers. They run either on activation, with an invoker and start and
 * end locations, or as reactions to a hit, with attacker, defender and damage data. Every handler
 * reaches the game through dmUtilities.theGame and its current level, spawns emitters by archetype
 * name and adds, drains or ends status effects. Success is reported through the inherited
 * bScriptSucceeded flag, separately from the returned object, which is a bool for some handlers
 * and null for others. Several reactions use a status effect's iSpecialVar1 as a charge counter:
 * each handled hit takes one charge, and the effect is ended by zeroing iDurationRemaining after
 * the loop over statusEffects. BlinkAwayFromHero is the shared teleport helper that
 * blink_or_shield calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	// Special Powers are dmGeneratorData objects with a few additional properties - 
	//	you position and face a caster, and find a target LocValue within range of the caster,
	//	and SpecialPowers create one or more Emitters at the target location when activated.
	//

	public partial class dmSpecialPower : dmGeneratorData
	{
		/// <summary>
		/// Gets game, level, caster and target through GetGameLevelCasterAndTarget and requires a
		/// creature at endLoc. It then makes up to 100 random tries for a non-wall, empty tile near
		/// the invoker and puts an "obstacle_barricade" prop there, with a poof at the prop and
		/// dust at the invoker.
		/// </summary>
		public object dmscript_carpenter_bee_build( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			// Cleared first so that each early return reports failure; only the final path sets it
			// true.
			bScriptSucceeded = false;
			dmGame theGame = null;
			dmDungeonLevel theLevel = null;
			WorldTile endTile = null;
			dmCreature casterCreature = null;
			dmCreature targetCreature = null;
			bool result = GetGameLevelCasterAndTarget( ref theGame, ref theLevel, ref endTile, ref casterCreature, ref targetCreature, invoker, endLoc );

			if ( !result )
			{
				return false;
			}

			if ( targetCreature == null )
			{
				return false;
			}

			// In standard dice notation "1d5-3" gives -2 to +2, so candidates fall in the 5x5
			// square centred on the invoker, its own tile included. A try on a null, wall or
			// occupied tile is still spent.
			int iTries = 100;
			// Starts at (-1,-1), which the loop treats as not found through IsValid, so the loop
			// runs until a tile is accepted or the tries run out.
			LocValue spawnLoc = new LocValue( -1, -1 );
			while ( iTries > 0 && !spawnLoc.IsValid() )
			{
				iTries--;

				int iOffsetX = dmUtilities.RollDice( "1d5-3" );
				int iOffsetY = dmUtilities.RollDice( "1d5-3" );
				LocValue testLoc = new LocValue( iOffsetX + invoker.Location.X, iOffsetY + invoker.Location.Y );

				WorldTile testTile = theLevel.GetTile( testLoc );
				if ( testTile == null )
				{
					continue;
				}

				if ( testTile.IsWall() || !testTile.IsEmpty() )
				{
					continue;
				}

				spawnLoc = testLoc;
			}

			// Reached only after all 100 tries failed. bScriptSucceeded stays false.
			if ( !spawnLoc.IsValid() )
			{
				// Couldn't find a free tile to place a plank.
				return false;
			}

			dmEmitter particleEmitter;

			particleEmitter = theGame.SpawnEmitterFromArchetype( "summoning_poof" );
			particleEmitter.Location = spawnLoc;

			particleEmitter = theGame.SpawnEmitterFromArchetype( "jumping_dust_emitter" );
			particleEmitter.Location = invoker.Location;

			// Shake is added to any shake already pending, not set.
			invoker.fActorShake += 0.5f;
			
			theLevel.SpawnActorProp( spawnLoc.X, spawnLoc.Y, "obstacle_barricade" );
			
			bScriptSucceeded = true;
			return true;

		}

		/// <summary>
		/// Looks for an enemy of the caster among creatures in line of sight within 1 tile. If one
		/// is found, the caster turns horizontally toward it and gains "bandit_parry_stance". A
		/// non-creature invoker or no enemy returns false and leaves bScriptSucceeded untouched.
		/// </summary>
		public object dmscript_should_enter_counter_stance( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData theLevel = theGame.theCurrentLevel;

			if ( invoker is dmCreature == false )
			{
				return false;
			}

			dmCreature casterCreature = ( dmCreature )invoker;
			
			List<dmCreature> creaturesInLOS; 
			creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( invoker.Location, 1 );

			dmCreature target = null;
			// Each enemy found overwrites target, so the last enemy in the list order is the one
			// faced.
			foreach ( dmCreature check in creaturesInLOS )
			{
				if ( check.IsEnemyOf( casterCreature.strMyAllegiance ) )
				{
					target = check;
				}
			}

			if ( target == null )
			{
				return false;
			}

			// When target and caster share a column, neither branch runs and the facing stays as
			// it was.
			if ( target.Location.X > casterCreature.Location.X )
			{
				casterCreature.bFacingRight = true;
			}
			else if ( target.Location.X < casterCreature.Location.X )
			{
				casterCreature.bFacingRight = false;
			}

			bScriptSucceeded = true;
			casterCreature.AddNewStatusEffect( "bandit_parry_stance", casterCreature );
			
			return true;
		}

		/// <summary>
		/// Adapter for reactions that receive a whole attack record: it passes on only the damage
		/// list dealt to the defender.
		/// </summary>
		public object dmscript_bandit_counter_react_bdp( dmCreature attacker, dmCreature defender, dmAttackRecord record  )
		{
			return dmscript_bandit_counter( attacker, defender, record.damageToDefender );
		}

		/// <summary>
		/// Damage that has no melee flag only writes a console line and returns true. For melee
		/// damage, each "bandit_parry_stance" on the defender that still has charges spends one and
		/// puts a "bandit_counter_bleed" on the attacker. The result is false when such a stance
		/// was found and true otherwise.
		/// </summary>
		public object dmscript_bandit_counter( dmCreature attacker, dmCreature defender, List<DamageData> allDamages )
		{
			dmGame theGame = dmUtilities.theGame;

			bool bWasMelee = false;
			// One entry with the DMG_MELEE bit anywhere in its flags is enough to treat the whole
			// hit as melee.
			foreach ( DamageData dd in allDamages )
			{
				if ( ( dd.typeOfDamage & DamageTypes.DMG_MELEE ) != 0 )
				{
					bWasMelee = true;
				}
			}

			if ( !bWasMelee )
			{
				theGame.AddStringToConsole( "ৈ ȏ ɠ Ǵ ɫ ࠔ ɠ Ǵ ड़ ѻ ԉ Ǵ ć" );
				bScriptSucceeded = true;
				return true;
			}
			
			bool bFoundParry = false;
			dmStatusEffect parry = null;
			bool bRemoveStance = false;
			// A stance with zero charges is skipped, so a spent stance that has not yet expired no
			// longer counters. parry holds the last matched stance, and that is the one whose
			// duration is zeroed.
			foreach ( dmStatusEffect effect in defender.statusEffects )
			{
				if ( effect.ArchetypeName == "bandit_parry_stance" && effect.iSpecialVar1 > 0 )
				{
					parry = effect;
					bFoundParry = true;
					parry.iSpecialVar1--;
					
					if ( parry.iSpecialVar1 <= 0 )
					{
						bRemoveStance = true;
					}

					// The defender is passed as the source of the bleed laid on the attacker.
					dmStatusEffect newBleed = attacker.AddNewStatusEffect( "bandit_counter_bleed", defender );
					theGame.AddStringToLog( "^3" + defender.Name + "" );

					// The archetype's recurring damage is cleared and replaced, so the bleed
					// scales with the defender's level. For example, level 3 gives "3d4+3", or 6
					// to 15 per tick.
					newBleed.RecurringDamage.Clear();
					newBleed.RecurringDamage.Add( new dmDamageModifier( "bleed," + defender.iLevel + "d4+" + defender.iLevel + ",0.0", DamageTypes.DMG_BLEED ) );
				}
			}

			if ( bRemoveStance )
			{
				// Ending is done after the loop by zeroing the remaining duration rather than by
				// removing the effect while statusEffects is being enumerated.
				parry.iDurationRemaining = 0;
			}

			bScriptSucceeded = true;
			return !bFoundParry;
		}

		/// <summary>
		/// Every enemy of the caster in line of sight within 1 tile takes a separate spell-typed
		/// attack carrying two damages, levelxd4 bleed and levelxd4 fire. At level 4, for example,
		/// each roll is 4d4, or 4 to 16. The attack is resolved through CreatureVsCreatureAttack
		/// with this power passed in.
		/// </summary>
		public object dmscript_blood_rager_area_attack( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData theLevel = theGame.theCurrentLevel;

			if ( invoker is dmCreature == false )
			{
				return false;
			}

			dmCreature casterCreature = ( dmCreature )invoker;

			List<dmCreature> creaturesInLOS;
			creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( invoker.Location, 1 );

			bool bFound = false;
			foreach ( dmCreature creature in creaturesInLOS )
			{
				if ( creature.IsEnemyOf( casterCreature.strMyAllegiance ) )
				{
					bFound = true;
					dmAttackRecord attackRec = new dmAttackRecord();
					attackRec.attackerActor = casterCreature;
					attackRec.defenderActor = creature;
					// Each damage entry is rolled on its own, for each enemy, so two adjacent
					// enemies get independent rolls.
					attackRec.damageToDefender.Add( new DamageData( dmUtilities.RollDice( casterCreature.iLevel + "d4" ), DamageTypes.DMG_BLEED ) );
					attackRec.damageToDefender.Add( new DamageData( dmUtilities.RollDice( casterCreature.iLevel + "d4" ), DamageTypes.DMG_FIRE ) );
					dmUtilities.CreatureVsCreatureAttack( casterCreature, creature, attackRec, false, null, this, DamageTypes.DMG_SPELL );
				}
			}

			// With no enemies nothing is attacked and no emitter appears. bScriptSucceeded is left
			// as it was.
			if ( !bFound )
			{
				return false;
			}

			dmEmitter emitter = theGame.SpawnEmitterFromArchetype( "whirling_blood_axe_emitter" );
			emitter.Location = casterCreature.Location;
			// Anchoring the emitter to the caster lets the whirl follow the caster rather than
			// stay on the starting tile.
			emitter.SetAnchorActor( casterCreature );
			
			bScriptSucceeded = true;
			return true;
		}

		/// <summary>
		/// bInterceptAttack starts true and turns false once any status effect whose archetype name
		/// contains "mirror_image" still has charges. Each such effect rolls 1d100 to pick one of
		/// three log lines and then loses one charge whatever the roll, so the roll changes only
		/// the message.
		/// </summary>
		public object dmscript_mirror_image_evaluate_take_hit( dmCreature attacker, dmCreature defender, List<DamageData> AllDamages )
		{
			dmGame theGame = dmUtilities.theGame;
			dmStatusEffect oneToRemove = null;
			bool bRemoveStatusEffect = false;

			bool bInterceptAttack = true;

			foreach ( dmStatusEffect effect in defender.statusEffects )
			{
				// A substring match, so any archetype whose name includes "mirror_image" takes
				// part.
				if ( effect.ArchetypeName.Contains( "mirror_image" ) && effect.iSpecialVar1 > 0 )
				{
					bInterceptAttack = false;
					// Intercept the attack!

					int iChance = dmUtilities.RollDice( "1d100" );
					// For example, a roll of 45 fails this test and passes the next (<= 60),
					// taking the middle branch. 61 to 100 takes the last.
					if ( iChance <= 30 )
					{
						// 30% to miss
						theGame.AddStringToLog( "^3" + attacker.Name + "" );
					}
					else if ( iChance <= 60 )
					{
						// 30% to hit image
						theGame.AddStringToLog( "^3" + attacker.Name + "" + defender.Name + "^7Ē Ծ ੯ " );
					}
					else
					{
						// 40% for image to disappear
						theGame.AddStringToLog( "^3" + attacker.Name + "s^7۲ ԉ Ǵ Ǵ Ģ ľ Ċ ġ Ϩ Ƶ ੯ " );
					}

					effect.iSpecialVar1--;

					if ( effect.iSpecialVar1 <= 0 )
					{
						// Remove me!
						oneToRemove = effect;
						bRemoveStatusEffect = true;
						theGame.AddStringToLog( "^3" + defender.Name + "" );
					}
					else
					{
						theGame.AddStringToLog( "^3" + defender.Name + "" );
					}
				}
			}

			// If several images reach zero on the same hit, only the last one stored in
			// oneToRemove is ended here.
			if ( bRemoveStatusEffect )
			{
				oneToRemove.iDurationRemaining = 0;
			}

			return bInterceptAttack;
		}

		/// <summary>
		/// Gathers the tiles covered by battle banners into a spawn-ban list and a teleport-ban
		/// list. If the caster's own tile is not teleport-banned, it asks
		/// GetTilesForEscapingFromTarget for a tile within iMaximumDistance, passing the
		/// teleport-banned tiles and the hero as the target. It then moves the caster there with a
		/// "bamf_emitter" at both ends.
		/// </summary>
		bool BlinkAwayFromHero( dmCreature caster, int iMinimumDistance, int iMaximumDistance, bool bDestMustBeOutOfLOS )
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData theLevel = theGame.theCurrentLevel;
			dmHero theHero = theGame.dungeonMans;

			List<WorldTile> allBannedSpawnTiles = new List<WorldTile>();
			List<WorldTile> allBannedTileEnterTiles = new List<WorldTile>();
			// Every actor in the game is scanned, not only nearby ones, so a banner anywhere
			// contributes its affectedTiles.
			foreach ( dmActor actor in theGame.allActors )
			{
				if ( actor is dmBattleBanner )
				{
					dmBattleBanner banner = ( dmBattleBanner )actor;
					if ( banner.bPreventSpawning )
					{
						dmUtilities.AddAllItemsFrom<WorldTile>( allBannedSpawnTiles, banner.affectedTiles );
					}

					if ( banner.bPreventTeleporting )
					{
						dmUtilities.AddAllItemsFrom<WorldTile>( allBannedTileEnterTiles, banner.affectedTiles );
					}
				}
			}


			// A caster standing on a teleport-banned tile cannot blink. It falls through to the
			// log line and returns false.
			if ( !allBannedTileEnterTiles.Contains( theLevel.GetTile( caster.Location ) ) )
			{
				WorldTile chosenTile = null;

				// Only the chosenTile ref output is used; the returned list is ignored here.
				GetTilesForEscapingFromTarget( caster, iMaximumDistance, theHero, ref chosenTile, allBannedTileEnterTiles, false );
				if ( chosenTile == null )
				{
					return false;
				}

				dmEmitter emitter;

				// spawn emitter effects on start tile, and end tile
				emitter = theGame.SpawnEmitterFromArchetype( "bamf_emitter" );
				emitter.Location = caster.Location;

				// The first emitter is placed before the move, so it stays on the origin tile.
				theGame.MoveActorToTile( caster, chosenTile.Location.X, chosenTile.Location.Y, false );

				emitter = theGame.SpawnEmitterFromArchetype( "bamf_emitter" );
				emitter.Location = chosenTile.Location;

				return true;
			}
			theGame.AddStringToLog( "^3" + caster.Name + "" );
			return false;
		}

		/// <summary>
		/// Teleports the caster to endLoc unless "bamf_unstable_effect" is active or the
		/// destination is null, clipped or a wall. On success it adds the unstable effect, pins
		/// enemies within 2 tiles of startLoc and pushes their cooldowns back 2. Each failure sets
		/// bScriptSucceeded false.
		/// </summary>
		public object dmscript_big_bamf( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData theLevel = theGame.theCurrentLevel;

			if ( theLevel == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			// A direct cast throws for an invoker that is not a creature, so this null check only
			// covers a null invoker.
			dmCreature casterCreature = ( dmCreature )invoker;
			if ( casterCreature == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			foreach ( dmStatusEffect effect in casterCreature.statusEffects )
			{
				if ( effect.ArchetypeName == "bamf_unstable_effect" )
				{
					dmDialogBox errorDB = new dmDialogBox();
					errorDB.bUseSmallBox = true;
					errorDB.dialogInstigator = casterCreature;
					// Remaining duration is counted in hundredths of a round, as in
					// one_stood_against_many. Integer division truncates, so 250 shows as 2 rounds
					// and 99 as 0.
					int iTurnsToGo = effect.iDurationRemaining / 100;
					errorDB.strDialogText = "" + iTurnsToGo + " more " + dmUtilities.Pluralize( "round", iTurnsToGo ) + "";
					errorDB.dialogResponses = new string[1];
					errorDB.dialogResponses[0] = "ʷ ੯ ͘ Ĩ ѧ ć";
					errorDB.iNumResponses = 1;
					// Queued movement is discarded before the dialog is spawned, and the hero's
					// dialog reason is set to a plain dialog.
					theGame.theInput.MovementQueue.Clear();
					theGame.SpawnDialog( errorDB );
					theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
					bScriptSucceeded = false;
					return false;
				}
			}

			WorldTile toTile = theLevel.GetTile( endLoc );
			
			if ( toTile == null ||
				 toTile.bClipped ||
				 toTile.IsWall() )
			{
				theGame.AddStringToLog( "^7Something^! is blocking that location." );
				dmAudio.PlayUIFX( "ui_failure" );
				bScriptSucceeded = false;
				return false;
			}

			casterCreature.AddNewStatusEffect( "bamf_unstable_effect", casterCreature );

			List<dmCreature> creaturesInLOS;
			// Enemies are gathered around startLoc, the position before the move, so the pin
			// affects those left behind.
			creaturesInLOS = dmUtilities.GetAllCreaturesInLOSAndRange( startLoc, 2 );
			
			foreach ( dmCreature creature in creaturesInLOS )
			{
				if ( creature.IsEnemyOf( casterCreature.strMyAllegiance ) )
				{
					creature.AddNewStatusEffect( "pinned_by_hero", casterCreature );
					// Pinned enemies also have their power cooldowns pushed back by 2.
					creature.PushbackCooldowns( 2 );
				}
			}

			dmEmitter particleEmitter;

			// spawn emitter on start tile
			particleEmitter = theGame.SpawnEmitterFromArchetype( "bamf_emitter" );
			particleEmitter.Location = casterCreature.Location;

			theGame.MoveActorToTile( casterCreature, endLoc.X, endLoc.Y, false );

			// spawn emitter on end location
			particleEmitter = theGame.SpawnEmitterFromArchetype( "bamf_emitter" );
			particleEmitter.Location = endLoc;

			bScriptSucceeded = true;
			return true;

		}

		/// <summary>
		/// A caster that the hero can see within a health-based distance blinks away; otherwise it
		/// tries a shield. The threshold is 4 tiles, or 6 below half health. For example, at 40%
		/// health with the hero 5 tiles away, 5 &lt;= 6 and it blinks. At 60% health, 5 &gt; 4 and
		/// it shields.
		/// </summary>
		public object dmscript_blink_or_shield_01( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			dmDungeonLevel theLevel = ( dmDungeonLevel )theGame.theCurrentLevel;

			if ( theLevel == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmCreature casterCreature = ( dmCreature )invoker;
			if ( casterCreature == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmHero theHero = theGame.dungeonMans;
			int iDist = theHero.Location.FlatTileDistanceFrom( casterCreature.Location );
			
			int iDistanceContributedByHealth = 4;
			if ( casterCreature.GetHealthRatio() < 0.5 )
			{
				iDistanceContributedByHealth = 6;
			}

			// Both conditions are needed: a nearby hero who has no line of sight to the caster's
			// tile does not trigger a blink.
			if ( iDist <= iDistanceContributedByHealth &&
				 theLevel.GetTile( casterCreature.Location ).bHasHeroLOS )
			{
				// Blinks 2 to 7 tiles, and the helper's result becomes both the flag and the
				// return value.
				bScriptSucceeded = BlinkAwayFromHero( casterCreature, 2, 7, false );
				return bScriptSucceeded;
			}

			bool bUsedShortRange = false;
			bool bUsedLongRange = false;
			// CastShieldPower reports through two ref flags whether its short-range or long-range
			// shield was used.
			CastShieldPower( casterCreature, "light_armor_flux_shield_enemy_self", ref bUsedShortRange, ref bUsedLongRange );
			// If a shield was cast, this handler reports failure (false) in both flag and return.
			// If neither was cast, it reports success.
			if ( bUsedShortRange || bUsedLongRange )
			{
				// We used a shield!
				bScriptSucceeded = false;
				return false;
			}

			bScriptSucceeded = true;
			return true;
		}

		/// <summary>
		/// Swaps buffs and debuffs between the caster and the creature standing on endLoc, then
		/// sends two emitters along opposite paths, red from the caster and blue from the target.
		/// </summary>
		public object dmscript_player_buff_swap( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			dmDungeonLevel theLevel = ( dmDungeonLevel )theGame.theCurrentLevel;

			if ( theLevel == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmCreature casterCreature = ( dmCreature )invoker;
			if ( casterCreature == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmCreature targetCreature = null;
			WorldTile toTile = theLevel.GetTile( endLoc );

			if ( toTile == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			// If several creatures share the tile, the last one in ContainedObjects wins.
			foreach ( dmActor actor in toTile.ContainedObjects() )
			{
				if ( actor is dmCreature )
				{
					targetCreature = actor as dmCreature;
				}
			}

			if ( targetCreature == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmUtilities.SwapBuffsAndDebuffs( casterCreature, targetCreature );

			dmEmitter emitter;
			emitter = theGame.SpawnEmitterFromArchetype( "emitter_buff_swap" );
			emitter.Location = casterCreature.Location;
			emitter.EndLocation = targetCreature.Location;
			emitter.ModifyVFXColors( Color.DarkRed, Color.Crimson );

			emitter = theGame.SpawnEmitterFromArchetype( "emitter_buff_swap" );
			emitter.Location = targetCreature.Location;
			emitter.EndLocation = casterCreature.Location;
			emitter.ModifyVFXColors( Color.Blue, Color.Cyan );

			bScriptSucceeded = true;
			return true;
		}

		/// <summary>
		/// From creatures in line of sight within 6 tiles, it picks as donor the enemy with the
		/// most beneficial effects and as receiver the non-enemy with the most detrimental effects,
		/// then swaps their buffs and debuffs.
		/// </summary>
		public object dmscript_enemy_buff_swap( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			dmDungeonLevel theLevel = ( dmDungeonLevel )theGame.theCurrentLevel;

			if ( theLevel == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmCreature casterCreature = ( dmCreature )invoker;
			if ( casterCreature == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			List<dmCreature> creaturesInRange = new List<dmCreature>();
			List<dmCreature> friendliesInRange = new List<dmCreature>();

			List<dmCreature> allCreaturesNearMe = dmUtilities.GetAllCreaturesInLOSAndRange( casterCreature.Location, 6 );
			foreach ( dmCreature creature in allCreaturesNearMe )
			{
				// The test runs from the caster's side (caster.IsEnemyOf), and anything that is
				// not an enemy counts as friendly.
				if ( casterCreature.IsEnemyOf( creature.strMyAllegiance ) )
				{
					creaturesInRange.Add( creature );
				}
				else
				{
					friendliesInRange.Add( creature );
				}
			}

			dmCreature donator = null;
			// The receiver defaults to the caster when no friendly has a debuff.
			dmCreature receiver = casterCreature;
			if ( creaturesInRange.Count == 0 )
			{
				bScriptSucceeded = false;
				return false;
			}

			int iMostBuffs = 0;
			// Ties keep the earlier creature, because a replacement needs a strictly larger count.
			// With enemies A(1), B(3), C(3), B is chosen. If no enemy has buffs, the first enemy
			// stays the donor.
			foreach ( dmCreature creature in creaturesInRange )
			{
				if ( donator == null )
				{
					donator = creature;
				}

				int iNumBuffs = 0;
				foreach ( dmStatusEffect effect in creature.statusEffects )
				{
					if ( effect.IsBeneficial() )
					{
						iNumBuffs++;
					}
				}

				if ( iNumBuffs > iMostBuffs )
				{
					donator = creature;
					iMostBuffs = iNumBuffs;
				}
			}

			int iMostDebuffs = 0;
			foreach ( dmCreature creature in friendliesInRange )
			{
				int iNumDebuffs = 0;
				foreach ( dmStatusEffect effect in creature.statusEffects )
				{
					if ( effect.IsDetrimental() )
					{
						iNumDebuffs++;
					}
				}

				if ( iNumDebuffs > iMostDebuffs )
				{
					receiver = creature;
					iMostDebuffs = iNumDebuffs;
				}
			}

			// The swap is skipped only when the best donor has no buffs and the best receiver has
			// no debuffs. If either side has something, it proceeds.
			if ( donator == null || ( iMostBuffs == 0 && iMostDebuffs == 0 ) )
			{
				bScriptSucceeded = false;
				return false;
			}

			// The receiver goes first and the donor second, the same order player_buff_swap uses
			// for caster and target.
			dmUtilities.SwapBuffsAndDebuffs( receiver, donator );
			
			dmEmitter emitter;
			emitter = theGame.SpawnEmitterFromArchetype( "emitter_buff_swap" );
			emitter.Location = receiver.Location;
			emitter.EndLocation = donator.Location;
			emitter.ModifyVFXColors( Color.DarkRed, Color.Crimson );

			emitter = theGame.SpawnEmitterFromArchetype( "emitter_buff_swap" );
			emitter.Location = donator.Location;
			emitter.EndLocation = receiver.Location;
			emitter.ModifyVFXColors( Color.Blue, Color.Cyan );

			bScriptSucceeded = true;
			return true;
		}

		/// <summary>
		/// Spawns a disguised decoy on a tile out of the hero's sight. It does this only while the
		/// caster's own tile is unseen by the hero and fewer than 2 decoys are within 6 tiles. The
		/// decoy copies the sprite, max health and name of this floor's random-encounter creature
		/// when one exists.
		/// </summary>
		public object dmscript_try_spawn_enemy_decoy( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			dmDungeonLevel theLevel = ( dmDungeonLevel )theGame.theCurrentLevel;

			if ( theLevel == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmCreature casterCreature = ( dmCreature )invoker;
			if ( casterCreature == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			WorldTile tileAtCasterLocation = theLevel.GetTile( casterCreature.Location );
			// A null caster tile also fails here, before any counting.
			if ( tileAtCasterLocation == null || tileAtCasterLocation.bHasHeroLOS )
			{
				bScriptSucceeded = false;
				return false;
			}

			// Check if there already 2 or more decoys left; if not, we can add some.
			List<dmCreature> allCreatures = dmUtilities.GetAllCreaturesInRange( casterCreature.Location, 6 );
			int iNumDecoys = 0;
			foreach ( dmCreature creature in allCreatures )
			{
				if ( creature.ArchetypeName == "enemy_decoymans" )
				{
					iNumDecoys += 1;
				}
			}

			if ( iNumDecoys >= 2 )
			{
				// Already some decoys around!
				bScriptSucceeded = false;
				return false;
			}

			// Collect tiles around the caster within a certain range, determine if any are good.
			WorldTile tileChosen = null;
			// Unlike the blink, no banned-tile list is passed here, and the last argument is true
			// rather than false.
			List<WorldTile> goodEscapeTiles = GetTilesForEscapingFromTarget( casterCreature, 6, theGame.dungeonMans, ref tileChosen , null, true );
			if ( goodEscapeTiles.Count == 0 )
			{
				// No good tiles!
				bScriptSucceeded = false;
				return false;
			}

			// Some details:
			//  - We must choose a tile out of sight, and at any distance from 0 to 5.
			//  - We then must spawn a dummy, and give it an effect that will burst it.

			WorldTile decoyTile = goodEscapeTiles[dmUtilities.RandomInt() % goodEscapeTiles.Count];
			if ( decoyTile == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmCreature decoy = theLevel.SpawnCreature( decoyTile.Location, "enemy_decoymans", 0 );
			decoy.AddNewStatusEffect( "enemy_decoy_effect", decoy );

			dmCreature specificCreature = theLevel.GetSpecificCreatureArchetypeFromRandomEncounterForThisFloor();

			if ( specificCreature == null )
			{
				// Fallback sprite when the floor yields no encounter archetype. Health and name
				// then stay as the decoy archetype set them.
				decoy.AssignSprite( theGame.theRenderer.GetSpriteByName( "triger_sprite" ) );
			}
			else
			{
				decoy.AssignSprite( theGame.theRenderer.GetSpriteByName( specificCreature.spriteName ) );
				decoy.maxHealth = dmUtilities.GetIntValue( specificCreature.strMaxHealth );
				// Health is refilled to the copied maximum so the decoy appears unhurt.
				decoy.health = decoy.maxHealth;
				decoy.Name = specificCreature.Name;

				int iDungeonSenseScore = theGame.dungeonMans.GetDungeonSenseScore();
				iDungeonSenseScore /= 3;
				// The prefix chance in percent is the hero's dungeon sense score divided by 3. A
				// score of 45 gives 15, so rolls 0 to 14 of RandomInt() % 100 add the prefix.
				if ( ( dmUtilities.RandomInt() % 100 ) < iDungeonSenseScore )
				{
					decoy.Name = "Ŧ ŕ ƞ \u0557 " + decoy.Name;
				}
			}

			// Success is carried by bScriptSucceeded while the returned value is false.
			bScriptSucceeded = true;
			return false;
		}

		/// <summary>
		/// Hit reaction for a decoy. If "enemy_decoy_effect" is gone, the decoy vanishes in a poof
		/// and is removed, returning true. While the effect has charges, each hit shows a poof,
		/// swaps in the "enemy_decoymans" sprite and spends a charge, returning false. With zero
		/// charges it returns true.
		/// </summary>
		public object dmscript_enemy_decoy_evaluate_take_hit( dmCreature attacker, dmCreature defender, List<DamageData> AllDamages )
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData theLevel = theGame.theCurrentLevel;

			if ( theLevel == null )
			{
				bScriptSucceeded = false;
				return false;
			}

			dmStatusEffect decoyEffect = null;
			// If more than one effect matches, the last one is used.
			foreach ( dmStatusEffect effect in defender.statusEffects )
			{
				if ( effect.ArchetypeName == "enemy_decoy_effect" )
				{
					decoyEffect = effect;
				}
			}

			if ( decoyEffect == null )
			{
				// Oh no, it's gone. Bail.
				dmEmitter emitter;
				emitter = theGame.SpawnEmitterFromArchetype( "bamf_emitter" );
				emitter.Location = defender.Location;
				// The emitter is placed before removal, while defender.Location is still that of
				// the removed actor.
				defender.RemoveMeFromGame( theGame );
				return true;
			}

			if ( decoyEffect.iSpecialVar1 > 0 )
			{
				dmEmitter emitter;
				emitter = theGame.SpawnEmitterFromArchetype( "bamf_emitter" );
				emitter.Location = defender.Location;
				defender.AssignSprite( theGame.theRenderer.GetSpriteByName( "enemy_decoymans" ) );

				decoyEffect.iSpecialVar1--;

				return false;
			}

			return true;
		}

		/// <summary>
		/// Dashes the invoker from startLoc toward a damageable actor on endLoc and makes a melee
		/// attack on a creature at the point of impact. A hero caster also sets the target's AP to
		/// -100 and pushes back the cooldowns of enemies next to the impact point. A "paingolin"
		/// gains 100 AP and has its "sp_ragdoll_toss" cooldown reset. Every path returns null.
		/// </summary>
		public object dmscript_shieldrush( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData theLevel = theGame.theCurrentLevel;
			// A missing level or invoker is reported as success, so these cases count as a used
			// power with no effect.
			if ( theLevel == null )
			{
				bScriptSucceeded = true;
				return null;
			}

			if ( invoker == null )
			{
				bScriptSucceeded = true;
				return null;
			}

			WorldTile tile = dmUtilities.theGame.theCurrentLevel.GetTile( endLoc );
			// Fails before any movement when nothing damageable stands on the target tile.
			if ( tile == null || tile.GetActorThatCanBeDamagedFromContainsObjects() == null )
			{
				bScriptSucceeded = false;
				return null;
			}

			LocValue hitLoc;
			// The returned location is where the line movement collides, and hitLoc receives the
			// tile that was hit.
			LocValue collisionLoc = theLevel.GetLineMovementBetween( startLoc, endLoc, out hitLoc, false );
			tile = dmUtilities.theGame.theCurrentLevel.GetTile( collisionLoc ); // now use the previous tile of the collision tile to emit the shield bash effect
			// The dash is launched here, before the check below, so it happens even when no attack
			// follows.
			dmParticleEffect PSrush = dmUtilities.CreatureSpecialMovement( invoker, tile, 16.0f, dmUtilities.theGame, SpecialMovementType.Dash, true, false );
			// A non-creature invoker gives a null attacker, which skips all the attack logic
			// below.
			dmCreature attacker = invoker is dmCreature ? (dmCreature)invoker : null;

			// For example, if the dash stops 3 tiles short of endLoc, the distance of 3 is more
			// than 1. The handler then only logs a warning and still reports success.
			if ( !hitLoc.IsValid() || collisionLoc.FlatTileDistanceFrom( endLoc ) > 1 )
			{
				theGame.ConsoleWarning( "dmscript_shieldrush didn't hit any targets" );
				bScriptSucceeded = true;
				return null;
			}

			if ( invoker.Location.X < hitLoc.X ) invoker.bFacingRight = true;
			else if ( invoker.Location.X > hitLoc.X ) invoker.bFacingRight = false;
			WorldTile hitTile = dmUtilities.theGame.theCurrentLevel.GetTile( hitLoc );
			if ( !hitTile.IsWall() )
			{
				dmActor blockingActor = null;
				dmCreature theOldTarget = null;
				foreach ( dmActor actor in hitTile.ContainedObjects() )
				{
					// Only the first entry-blocking actor is recorded.
					if ( blockingActor == null && actor.bBlockTileEntry ) blockingActor = actor;

					// The first creature becomes the target, and a later creature takes its place
					// only while the current target is an enemy of the attacker.
					if ( actor is dmCreature && attacker != null )
					{
						dmCreature rCreature = (dmCreature)actor;
						if ( theOldTarget == null )
						{
							theOldTarget = rCreature;
						}
						else if ( theOldTarget.IsEnemyOf( attacker.strMyAllegiance ) )
						{
							// Shieldrush takes priority on creatures!
							theOldTarget = rCreature;
						}
					}
				}

				if ( attacker != null )
				{
					dmAttackRecord theRE_Record = new dmAttackRecord();
					theRE_Record.attackerActor = attacker;
					theRE_Record.defenderActor = theOldTarget;

					dmWeapon theWeapon = null;

					// The attacker's left-hand item serves as the weapon for the attack below.
					if ( attacker.equippedItems[(int)EquippedItemSlots.EIS_LeftHand] != null )
					{
						theWeapon = (dmWeapon)attacker.equippedItems[(int)EquippedItemSlots.EIS_LeftHand];
					}
					if ( theOldTarget != null )
					{
						bool bDidHit = false;

						// With a dash effect, the attack record and the hit emitter are attached
						// to it as payload, and bDidHit = true is passed to the attack call.
						// Without one, the hit emitter is spawned straight on the target, anchored
						// to the target, or to whatever is consuming it, when the emitter asks for
						// anchoring.
						if ( PSrush != null )
						{
							PSrush.AddPayloadToDeliver( theRE_Record );
							PSrush.AddEmitterOnEnd( strHitTargetEmitter, theOldTarget );
							bDidHit = true;
						}
						else if ( strHitTargetEmitter != null )
						{
							dmEmitter theEmit;
							theEmit = theGame.SpawnEmitterFromArchetype( strHitTargetEmitter );
							theEmit.Location = theOldTarget.Location;
							theEmit.EndLocation = theOldTarget.Location;
							if ( theEmit.bShouldAnchorToConsumedActor )
								theEmit.SetAnchorActor( theOldTarget.objectConsumingMe );
							else if ( theEmit.bShouldAnchorEffects )
								theEmit.SetAnchorActor( theOldTarget );
						}

						dmUtilities.CreatureVsCreatureAttack( attacker, theOldTarget, theRE_Record, bDidHit, theWeapon, null, DamageTypes.DMG_MELEE );
						if ( attacker is dmHero)
						{
							// AP is set to -100, not reduced by 100, whatever the target had
							// before.
							theOldTarget.iCurrentAP = -100;
							theGame.AddStringToLog("^3" + theOldTarget.Name + "^7܋ Ղ 1˻ ɻ ੯ ");
						}
					}

					if ( attacker is dmHero)
					{
						// The pushback area is centred on hitLoc rather than on the attacker's
						// final tile.
						List<dmCreature> theTargets = dmUtilities.GetAllCreaturesInLOSAndRange( hitLoc, 1 );
						if ( theTargets != null )
						{
							foreach ( dmCreature theEnemy in theTargets )
							{
								if ( attacker.IsEnemyOf( theEnemy.strMyAllegiance ) )
								{
									theEnemy.PushbackCooldowns( 2 );
								}
							}
						}
					}
					else if ( attacker.ArchetypeName == "paingolin" )
					{
						attacker.iCurrentAP += 100;
						foreach ( dmSpecialPower theSP in attacker.specialPowers )
						{
							if ( theSP.ArchetypeName == "sp_ragdoll_toss" )
							{
								// Zeroing the cooldown makes the ragdoll toss power ready again
								// right after the rush.
								theSP.iCooldownRounds = 0;
							}
						}
					}
				}
			}			
			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Reaction to an attack: only melee attacks trigger a counter. The defender logs a line
		/// and makes a melee attack back on the attacker, using its left-hand item only when that
		/// item is a dmWeapon.
		/// </summary>
		public object dmscript_counterattack( dmCreature attacker, dmCreature defender, dmAttackRecord attackRecord )
		{
			dmGame theGame = dmUtilities.theGame;

			// An attack type without the DMG_MELEE bit counts as handled (success) but does
			// nothing.
			if ( !( (attackRecord.attackType & DamageTypes.DMG_MELEE) != 0 ) )
			{
				bScriptSucceeded = true;
				return null;
			}

			theGame.AddStringToLog( "^5ɠ Ǵ ੯ " + defender.Name + " looks to lay punishment on " + attacker.Name + "^7!" );

			if ( defender.equippedItems[(int)EquippedItemSlots.EIS_LeftHand] != null &&
				 defender.equippedItems[(int)EquippedItemSlots.EIS_LeftHand] is dmWeapon )
			{
				dmUtilities.MeleeAttack( defender, attacker, theGame, null, (dmWeapon)defender.equippedItems[(int)EquippedItemSlots.EIS_LeftHand] );
			}
			else
			{
				dmUtilities.MeleeAttack( defender, attacker, theGame );
			}
			bScriptSucceeded = true;
			return null;
		}

		/// <summary>
		/// Reaction to a ranged attack: the attacker's shot is redirected from the defender's world
		/// position at a random enemy of the defender within 10 tiles in line of sight. If there is
		/// none, it returns to the original attacker. Non-ranged attacks only write a console line.
		/// </summary>
		public object dmscript_deflectrangedattack( dmCreature attacker, dmCreature defender, dmAttackRecord attackRecord )
		{
			dmGame theGame = dmUtilities.theGame;

			if ( !( ( attackRecord.attackType & DamageTypes.DMG_RANGED ) != 0 ) )
			{
				theGame.AddStringToConsole( "ନ ॰ ɲ Ͱ É Ͱ ľ ԉ Ǵ ć  Ր word!" );
				bScriptSucceeded = true;
				return null;
			}

			theGame.AddStringToLog( "ৈ ԉ Ǵ ſ Ǹ ఐ Ծ หั เ า Ĕ Ͻ Ǵ Ğ Į ğ 氀 ɠ Ǵ ¸ Ľ Ľ Ս ´ Ͻ Ğ ˇ Ģ ੯ " );

			// trying to find target to direct the deflect at
			List<dmCreature> creaturesNearby = dmUtilities.GetAllCreaturesInLOSAndRange( defender.Location, 10 );
			dmCreature deflectTarget = attacker;
			if ( creaturesNearby != null )
			{
				// Keeps only creatures hostile to the defender, so the original attacker can be
				// drawn again.
				creaturesNearby.RemoveAll( delegate( dmCreature tar )
				{
					return !tar.IsEnemyOf( defender.strMyAllegiance );
				}
				);

				if ( creaturesNearby != null && creaturesNearby.Count > 0 )
				{
					deflectTarget = creaturesNearby[dmUtilities.RandomInt() % creaturesNearby.Count];
				}
			}


			// The attacker stays the attacking side and keeps its own weapon, and only the origin
			// and the target change.
			dmUtilities.AttackFunction( 1, attacker, deflectTarget, theGame, null, attackRecord.attackerWeapon, defender.GetWorldPosition() );
			
			bScriptSucceeded = true;
			return null;
		}


		/// <summary>
		/// Enemies in line of sight within 3 tiles lose every BUFF_DEFENSE and BUFF_OFFENSE effect
		/// and are shaken. With OverwhelmingRage, each also takes a spell attack carrying a bleed
		/// modifier. The caster then gains "one_against_many_buff", which lasts 2 rounds per enemy
		/// affected, and shouts.
		/// </summary>
		public object dmscript_one_stood_against_many( dmActor invoker, LocValue startLoc, LocValue endLoc )
		{
			dmGame theGame = dmUtilities.theGame;
			wgWorldData theLevel = theGame.theCurrentLevel;
			if ( theLevel == null )
			{
				bScriptSucceeded = true;
				return null;
			}

			if ( invoker == null )
			{
				bScriptSucceeded = true;
				return null;
			}			

			// A direct cast, so this expects the invoker to be a creature.
			dmCreature attacker = (dmCreature)invoker;

			// Strip buffs from enemies nearby.
			List<dmCreature> theTargets = dmUtilities.GetAllCreaturesInLOSAndRange( attacker.Location, 3 );
			if ( theTargets != null )
			{
				theTargets.RemoveAll( delegate( dmCreature tar )
				{
					return !tar.IsEnemyOf( attacker.strMyAllegiance );
				} );
			}

			// With no enemies in range, only a log line is written and failure is reported.
			if ( theTargets == null || theTargets.Count == 0 )
			{
				theGame.AddStringToLog( "^3" + attacker.Name + "s^7bellow echoes through the empty dungeon halls.", attacker );
				bScriptSucceeded = false;
				return false;
			}

			foreach ( dmCreature theCreature in theTargets )
			{
				// Buffs are first collected and then removed in a second loop, so statusEffects is
				// not changed while it is being enumerated.
				List<dmStatusEffect> theseStatusEffectsMarkedForDesetruction = new List<dmStatusEffect>();
				foreach ( dmStatusEffect theSE in theCreature.statusEffects )
				{
					if ( theSE.effectType == StatusEffectType.BUFF_DEFENSE || theSE.effectType == StatusEffectType.BUFF_OFFENSE )
					{
						theseStatusEffectsMarkedForDesetruction.Add( theSE );
					}
				}

				foreach ( dmStatusEffect deadSE in theseStatusEffectsMarkedForDesetruction )
				{
					theCreature.RemoveStatusEffect( deadSE );
				}

				// The red power-down emitter appears only on creatures that actually lost a buff.
				if ( theseStatusEffectsMarkedForDesetruction.Count > 0 )
				{
					dmEmitter effect = theGame.SpawnEmitterFromArchetype( "power_down_emitter" );
					effect.Location = theCreature.Location;
					effect.ModifyVFXColors( Color.Red, Color.Red );
				}

				if ( ( attacker.enabledClassFeatures & (uint)ClassFeatures.CF_OverwhelmingRage ) != 0 )
				{
					dmDamageModifier dmDamageMod = new dmDamageModifier( DamageTypes.DMG_BLEED );
					// Added damage is the attacker's level plus the stat bonus as a dice string.
					// Level 5 with a bonus of 2, for example, gives "5+2".
					dmDamageMod.strAddedDamage = attacker.iLevel.ToString();
					if ( attacker != null )
					{
						dmDamageMod.strAddedDamage += "+" + attacker.GetBonusStatusEffectDamageFromStats();
					}
					dmAttackRecord attackRecord = new dmAttackRecord();
					attackRecord.attackerActor = attacker;
					attackRecord.defenderActor = theCreature;

					dmUtilities.CreatureVsCreatureAttack( attacker, theCreature, attackRecord, false, null, null, DamageTypes.DMG_SPELL, dmDamageMod );
				}

				theCreature.fActorShake += 0.5f;
			}
			
			dmStatusEffect buff = attacker.AddNewStatusEffect( "one_against_many_buff", attacker );
			// The duration scales with the enemies affected. With 3 enemies, iDuration is 6 rounds
			// and iDurationRemaining is 600, at 100 per round.
			buff.iDuration = theTargets.Count * 2;
			buff.iDurationRemaining = theTargets.Count * 200;
			dmUtilities.PlayShoutEffect( attacker.Location );
			attacker.MakeBattleCry();
			
			if ((attacker.enabledClassFeatures & (uint)ClassFeatures.CF_OverwhelmingRage) != 0)
			{
				theGame.AddStringToLog( attacker.Name + "'s^7ȼ Ǵ ˏ Ͽ Ļ Ľ ู ๘ ͦ ̵ ƚ !", attacker );
			}

			bScriptSucceeded = true;
			return null;
		}
	}
}
