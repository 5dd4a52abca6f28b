/*
 * Defines monster behaviour from setup to death. A monster is built either from definition
 * key/value pairs (BuildFromEntityDef) or by copying an archetype (InitFromArchetype), and does
 * nothing until Update activates it when the hero comes near. During the monster-action phase,
 * Update and SearchForTarget set goalObject, goalLocation, rangedAttackTarget and bWantToFire, and
 * TakeAction reads them to pick healing, a spell, a ranged shot or a step and melee swing. On
 * death, SetKilledFlag, EndOfTurnRecovery and Died hand off to treasure, XP and boss clean-up,
 * with bosses held in a suspended state until their death sequence plays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace DungeonMans
{
	public class dmMonster : dmCreature
	{
		/// <summary>
		/// Tile radius used three ways: as half the side of the square SearchForTarget scans, as
		/// the square DamagedBy scans for allies, and as the distance within which Update can
		/// activate the monster by line of sight.
		/// </summary>
		public int iSenseRange = 10;

		/// <summary>
		/// Spell budget for TakeAction. Powers are only considered while it is above zero, and it
		/// drops by one each time a multi-turn cast is announced, so the default of 3 allows three
		/// such announcements.
		/// </summary>
		public int iTempMana = 3;

		public int rangedAttackRange;

		public dmCreature rangedAttackTarget;

		/// <summary>
		/// Set and cleared by Update in the monster-action phase. TakeAction only tries a ranged
		/// shot, or a path toward goalLocation, while it is true and a visible ranged target
		/// exists.
		/// </summary>
		public bool bWantToFire = false;

		/// <summary>
		/// Kept as text and parsed with dmUtilities.GetIntValue each time the recharge counter is
		/// reset, both on first activation and after each shot.
		/// </summary>
		public string rangedAttackRechargeString;

		/// <summary>
		/// Counts down by one per TakeAction, and a shot is only allowed at zero or below.
		/// PushbackCooldowns adds to it.
		/// </summary>
		public int roundsUntilNextRangedAttack;

		public string rangedAttackKnockback;

		/// <summary>
		/// False until Update sees the hero close enough. While false, TakeAction returns at once
		/// and EndOfTurnRecovery skips the base recovery.
		/// </summary>
		public bool bActivated = false;

		public int iParryValue;

		public int iDodgeValue;

		public int iBlockValue;

		public int iArmorValue;

		public int iHitBonus;

		public string strDamageRoll = "1d8";

		public bool bIsBossMonster;

		public int iBossTreasureRank;

		/// <summary>
		/// Dice string rolled once per death to get the number of treasure attempts. A result of 0
		/// also suppresses the champion and boss bonus attempts and the coin drop.
		/// </summary>
		public string strTreasureDropRolls = "1";

		public string strMonsterTreasureTable = "";

		/// <summary>
		/// When non-zero, it replaces the base 40 percent chance per treasure attempt. The
		/// level-difference adjustment is still added afterward.
		/// </summary>
		public int iForcedTreasureChance = 0;

		public float fXPMultiplier;

		/// <summary>
		/// When set, DropTreasureAndAwardXP stops right after the knowledge and quest updates, so
		/// no loot, coins, XP or deadpulse are produced.
		/// </summary>
		public bool bNoDropNoXP;

		/// <summary>
		/// Probability from 0 to 1, compared against dmUtilities.RandomDouble, that a treasure
		/// attempt uses strMonsterTreasureTable instead of the area table. A value of 0.25 gives
		/// roughly one attempt in four.
		/// </summary>
		public float fMonsterTreasureTablePercent = 0;

		/// <summary>
		/// When set, Died removes every monster that shares this monster's allegiance.
		/// </summary>
		public bool bClearAllMonstersWhenIDie;

		// The XML schema allows us to specify per-monster damage adjustments for each of the
		// damage type flags. Default is 0 damage adjustment.
		public List<dmDamageModifier> weaknessesAndResists;

		/// <summary>
		/// Filled from "meleedamage…" keys and returned by GetNaturalMeleeAttacks. rangedAttacks
		/// works the same way with "rangeddamage…" keys.
		/// </summary>
		public List<dmDamageModifier> meleeAttacks;

		public List<dmDamageModifier> rangedAttacks;

		/// <summary>
		/// Name of a public dmMonster method that TakeAction calls by reflection. The "aiscript_"
		/// prefix is added if the name lacks it.
		/// </summary>
		public string strFunctionAiMove;
		
		/// <summary>
		/// Set to true by either "scale_min" or "scale_max" in the definition. PostCreateCleanup
		/// then rescales stats toward the hero's level, clamped between the two bounds.
		/// </summary>
		public bool bShouldScale = false;
		public int iLevelScaleMin = 0;
		public int iLevelScaleMax = 0;
		public dmMonster()
		{
			iSenseRange = 10;
			bWantToFire = false;
			bActivated = false;

			weaknessesAndResists = new List<dmDamageModifier>();
			meleeAttacks = new List<dmDamageModifier>();
			rangedAttacks = new List<dmDamageModifier>();
		}

		/// <summary>
		/// Chooses a reward by the current level's runtime type. Warren levels drop a fixed alchemy
		/// item, crypt and tower levels drop nothing, and any other level drops a unique rank-1
		/// academy item when the gazetteer returns one. Died only calls it when iBossTreasureRank
		/// is above zero.
		/// </summary>
		public void DropSpecialTreasure()
		{
			if( dmUtilities.theGame.theCurrentLevel is dmDungeonLevel_Warren )
			{
				dmUtilities.theGame.DropItemAtLocation( "academyitem_alchemy_01", this.Location );
			}
			else if ( dmUtilities.theGame.theCurrentLevel is dmDungeonLevel_Crypt )
			{
				return;
			}
			else if ( dmUtilities.theGame.theCurrentLevel is dmDungeonLevel_Tower )
			{
				return;
			}
			else
			{
				string strAcademyItemName = dmGazetteer.GetUniqueAcademyTreasureUpToRank(1);
				if( strAcademyItemName != null )
				{
					dmUtilities.theGame.DropItemAtLocation( strAcademyItemName, this.Location );
				}
			}
		}

		/// <summary>
		/// Copies tuning fields and duplicates each damage-modifier list from the archetype, so
		/// later changes such as champion damage bonuses do not alter the shared archetype. It then
		/// runs the base copy and settles allegiance and threat. The cast throws if _arc is not a
		/// dmMonster.
		/// </summary>
		public override void InitFromArchetype(dmObject _arc)
		{
			// Carry over basic properties.
			dmMonster _archMosta = (dmMonster)_arc;

			this.health = _archMosta.health;

			this.bCanRangedAttack = _archMosta.bCanRangedAttack;
			this.rangedAttackRange = _archMosta.rangedAttackRange;
			this.rangedAttackRechargeString = _archMosta.rangedAttackRechargeString;

			this.rangedAttackKnockback = _archMosta.rangedAttackKnockback;

			this.iParryValue = _archMosta.iParryValue;

			// Dodge comes from the per-level table, not from the archetype's own dodge. The index
			// is level minus one, clamped to the table: level 0 reads entry 0, and a level beyond
			// the table reads the last entry.
			int levelIndex = _archMosta.iLevel - 1;
			if( levelIndex < 0 )
			{
				levelIndex = 0;
			}
			if( levelIndex >= dmUtilities.monster_dodgeAtLevel.Length )
			{
				levelIndex = dmUtilities.monster_dodgeAtLevel.Length - 1;
			}
			this.iDodgeValue = dmUtilities.monster_dodgeAtLevel[levelIndex];
			this.iBlockValue = _archMosta.iBlockValue;
			this.iArmorValue = _archMosta.iArmorValue;
			this.iHitBonus = _archMosta.iHitBonus;

			this.strDamageRoll = _archMosta.strDamageRoll;
			this.fXPMultiplier = _archMosta.fXPMultiplier;

			this.strTreasureDropRolls = _archMosta.strTreasureDropRolls;
			this.strMonsterTreasureTable = _archMosta.strMonsterTreasureTable;
			this.fMonsterTreasureTablePercent = _archMosta.fMonsterTreasureTablePercent;

			this.bNoDropNoXP = _archMosta.bNoDropNoXP;
			this.iForcedTreasureChance = _archMosta.iForcedTreasureChance;
			this.bShouldScale = _archMosta.bShouldScale;
			this.iLevelScaleMax = _archMosta.iLevelScaleMax;
			this.iLevelScaleMin = _archMosta.iLevelScaleMin;
			this.strFunctionAiMove = _archMosta.strFunctionAiMove;

			// Make distinct copies.
			this.weaknessesAndResists = new List<dmDamageModifier>();
			this.meleeAttacks = new List<dmDamageModifier>();
			this.rangedAttacks = new List<dmDamageModifier>();

			foreach(dmDamageModifier dmodd in _archMosta.weaknessesAndResists)
			{
				this.weaknessesAndResists.Add( new dmDamageModifier(dmodd) );
			}
			foreach(dmDamageModifier dmodd in _archMosta.meleeAttacks)
			{
				this.meleeAttacks.Add( new dmDamageModifier(dmodd) );
			}
			foreach(dmDamageModifier dmodd in _archMosta.rangedAttacks)
			{
				this.rangedAttacks.Add( new dmDamageModifier(dmodd) );
			}

			// Runs after the field copies and before the allegiance check, so that check sees
			// whatever strMyAllegiance holds once the base copy is done.
			base.InitFromArchetype(_arc);

			// An empty or null allegiance defaults to "allegiance_monster". Otherwise the existing
			// name is applied again through SetNewAllegiance.
			if(this.strMyAllegiance == null || this.strMyAllegiance == "")
			{ this.SetNewAllegiance("allegiance_monster"); }
			else { this.SetNewAllegiance( this.strMyAllegiance ); }

			// A threat of 0 becomes 1. SearchForTarget only picks candidates whose threat beats
			// the previous best, which starts at -1.
			if(this.iGeneratedThreat == 0)
			{ this.iGeneratedThreat = 1; }
		}
		public override void AssignSprite(dmSprite _sprite)
		{
			base.AssignSprite (_sprite);

			// Fixed draw-sort value given to every monster sprite after the base assignment, which
			// would otherwise keep whatever the base sets.
			this.sprite.drawSort = .6f;
		}

		/// <summary>
		/// Walks the definition's key/value pairs once, lower-casing each key. Prefix keys add
		/// damage modifiers, and exact keys set fields. Every path calls def.Advance before the
		/// next read, and the base builder runs last on the same def.
		/// </summary>
		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null, val = null;

			// Rewinds the definition's cursor so that this loop sees every pair from the start.
			def.ResetCounter();
			while(def.GetKeyAndValue(ref key, ref val))
			{
				key = key.ToLowerInvariant();
				// Matches keys that begin with "damagetaken" and have at least one more character.
				// Several such keys, for example with numeric suffixes, each add a separate
				// modifier.
				if(key.Length >= 12 && key.Substring(0,11) == "damagetaken")
				{
					// Downcase it for parsing.
					this.weaknessesAndResists.Add( new dmDamageModifier( val.ToLowerInvariant() ) );

					// The prefix branches advance themselves and skip the switch. The shared
					// Advance at the loop's end therefore runs once per pair either way.
					def.Advance();
					continue;
				}

				if(key.Length >= 11 && key.Substring(0,11) == "meleedamage")
				{
					// Downcase it for parsing.
					this.meleeAttacks.Add( new dmDamageModifier(val.ToLowerInvariant(), DamageTypes.DMG_MELEE) );

					def.Advance();
					continue;
				}

				if(key.Length >= 12 && key.Substring(0,12) == "rangeddamage")
				{
					// Downcase it for parsing.
					this.rangedAttacks.Add( new dmDamageModifier(val.ToLowerInvariant(), DamageTypes.DMG_RANGED) );
					def.Advance();
					continue;
				}
				// Keys that match no case are ignored here and left to base.BuildFromEntityDef.
				switch(key)
				{
				case "hasranged":
					this.bCanRangedAttack = dmUtilities.ParseBoolean( val.ToLowerInvariant() );
					break;

				case "rangedattackrange":
					this.rangedAttackRange = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					break;

				case "rangedattackrecharge":
					this.rangedAttackRechargeString = val.ToLowerInvariant();
					break;

				case "rangedknockback":
					this.rangedAttackKnockback = val.ToLowerInvariant();
					break;

				case "parry":
					this.iParryValue = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					break;

				case "block":
					this.iBlockValue = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					break;

				case "dodge":
					this.iDodgeValue = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					break;

				case "armor":
					this.iArmorValue = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					break;

				case "hitbonus":
					this.iHitBonus = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					break;

				case "damage":
					this.strDamageRoll = val.ToLowerInvariant();
					break;
				case "nodrop":
					this.bNoDropNoXP = dmUtilities.ParseBoolean(val);
					break;
				// Either bound turns scaling on. The bound that is not given keeps its default of
				// 0.
				case "scale_min":
					this.iLevelScaleMin = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					this.bShouldScale = true;
					break;
				case "scale_max":
					this.iLevelScaleMax = dmUtilities.GetIntValue( val.ToLowerInvariant() );
					this.bShouldScale = true;
					break;
				case "xpmultiplier":
					this.fXPMultiplier = dmUtilities.GetFloatValue( val.ToLowerInvariant() );
					break;
				case "treasurerolls":
					this.strTreasureDropRolls = val.ToLowerInvariant();
					break;
				// Value format is "table,percent". The table name is lower-cased, and the part
				// after the first comma becomes fMonsterTreasureTablePercent.
				case "treasuretable":
					string[] splitData = val.Split(',');
					this.strMonsterTreasureTable = splitData[0].ToLowerInvariant();
					this.fMonsterTreasureTablePercent = dmUtilities.GetFloatValue( splitData[1] );
					break;

				case "forceddropchance":
					this.iForcedTreasureChance = dmUtilities.GetIntValue( val );
					break;
				case "ai_move":
					this.strFunctionAiMove = val.ToLowerInvariant();
					break;
				}

				// Advances past the pair handled by the switch, or past a key that no case
				// matched.
				def.Advance();
			}
			base.BuildFromEntityDef(def);
		}

		#region aiscript methods
		/// <summary>
		/// Fortress-only movement script, reached through strFunctionAiMove. West of X 45 the
		/// monster heads for the ram destination. Farther east it follows the hero or its preferred
		/// target when more than 4 tiles from the hero, and it widens its enemy search from 3 to 6.
		/// It returns true when it chose a target or has castle aggro, which makes TakeAction skip
		/// SearchForTarget and the anchor logic.
		/// </summary>
		public bool aiscript_friendly_melee_castle_targeting()
		{
			const int SEARCH_RADIUS = 3;
			const int RA_SEARCH_RADIUS = 6;
			const int CLOSGE_FOLLOW_RADIUS = 4;
			dmGame theGame = dmUtilities.theGame;
			wgWorldData curLevel = theGame.theCurrentLevel;
			dmObject dmPreferredTarget = this.goalObject;

			// On any level that is not a dmEnemyFortress, it returns false, so TakeAction falls
			// back to normal targeting.
			if(!(curLevel is dmEnemyFortress))
			{
				return false;
			}
			
			dmEnemyFortress curLevelMosta = (dmEnemyFortress)curLevel;

			// Go for the gate.
			bool bHaveCastleAggro = false;
			int esr = SEARCH_RADIUS;
			// The goal object is cleared so that the gate location, rather than a creature, drives
			// pathing.
			if(this.Location.X < 45)
			{
				bHaveCastleAggro = true;
				this.goalObject = null;
				this.goalLocation = curLevelMosta.ramDestinationLocation;
			}
			else 
			{
				esr = RA_SEARCH_RADIUS;
				// A follow target is only set once the hero is more than 4 tiles away. Closer than
				// that, the current goal is kept.
				if(this.Location.FlatTileDistanceFrom( theGame.dungeonMans.Location ) > CLOSGE_FOLLOW_RADIUS)
				{
					if(dmPreferredTarget != null)
					{ this.goalObject = dmPreferredTarget; }
					else { this.goalObject = theGame.dungeonMans; }
				}
			}

			// Otherwise, fall back on old smart-aggro
			List<dmCreature> theSearch = dmUtilities.GetAllCreaturesInLOSAndRange( this.Location, esr );
			dmCreature searchTarget = null;
			int closestTarget = int.MaxValue;
			float lowestHealthRatio = 1; // Health percent in range [0,1].
			// Starts far to the east with X 200, so the first enemy at X 200 or less passes the
			// westward filter.
			LocValue closestLocation = new LocValue(200,0);
			foreach(dmCreature creat in theSearch)
			{
				if(creat == null || creat == this || !this.IsEnemyOf(creat.strMyAllegiance)) { continue; }

				int dist = creat.Location.DistanceFrom( this.Location );
				// A candidate replaces the pick only if it is no farther, no healthier and no
				// farther east than the current best. With a best at distance 3 and health 0.5, an
				// enemy at distance 2 and health 0.7 is rejected because of its health.
				if(dist > closestTarget) { continue; }

				float healthRatio = creat.GetHealthRatio();
				if(healthRatio > lowestHealthRatio) { continue; }

				if(creat.Location.X > closestLocation.X) { continue; }

				// Only update if we're better than the last guy found.
				searchTarget = creat;
				closestLocation = creat.Location;
				closestTarget = dist;
				lowestHealthRatio = healthRatio;
			}
			
			// Did we find someone else to whack-a-mole?
			if(searchTarget != null)
			{
				this.goalObject = searchTarget;
				this.goalLocation = this.goalObject.Location;
				PlotPathTowardGoalObject( theGame );
				return true;
			}

			// With no enemy in range, castle aggro still counts as handled, so the gate goal set
			// above is kept.
			if(bHaveCastleAggro) { return true; }

			// Default return path when neither an enemy was found nor castle aggro was set.
			this.goalObject = theGame.dungeonMans; // Backup strat in case something goes terribly wrong.
			return false;
		}
		#endregion

		/// <summary>
		/// Knowledge and quest updates, and any quest item, happen before the bNoDropNoXP check, so
		/// they apply even to no-drop monsters. After that, it handles keys, champion and boss
		/// extras, rolled treasure, potions, coins, XP, and a deadpulse spawn when the killer or an
		/// ally of the hero has class-feature bit 2.
		/// </summary>
		public override void DropTreasureAndAwardXP(dmActor killer)
		{
			dmGazetteer.AwardKnowledgeForKilledMonster( this );
			dmTreasure questDrop = dmGazetteer.UpdateQuestsBasedOnDeathOf( this );
			if(questDrop != null)
			{
				questDrop.Location = this.Location;
				dmUtilities.theGame.theCurrentLevel.AddObjectToTile(questDrop, questDrop.Location.X, questDrop.Location.Y );
			}
			if(this.bNoDropNoXP == true) { return; }

			dmGame theGame = dmUtilities.theGame;
			int dmansLevel = theGame.dungeonMans.iLevel;
			dmDungeonLevel curLevel = theGame.theCurrentLevel as dmDungeonLevel;

			// Assumes the current level is a dmDungeonLevel. A trivial room cancels the champion
			// and boss proof drops below.
			bool bWorkingATrivialCombatRoom = curLevel.IsTrivial( theGame.dungeonMans );

			if(this.perks.FindAll( (p) => { return p.ArchetypeName == "perk_treasury_key_holder";}).Count > 0)
			{
				// Treasury keyholder always drops its key.
				dmItem spawnedKey = theGame.SpawnItemFromArchetype( "item_treasury_key" );
				if(spawnedKey != null)
				{
					WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( this.Location );
					dmUtilities.TossLoot(this.Location,
					                     tile.Location,
					                     spawnedKey);
				}
			}

			// Champions and bosses drop one proof item. The level compared is the larger of the
			// monster level and the level threat at (0,0). If that is more than one below the
			// hero's level, or the room is trivial, nothing drops: a hero at level 8 gets nothing
			// from a level-6 champion.
			if(this.iChampionTier > 0 || bIsBossMonster)
			{
				int numDrops = 1;
				int itsLevel = System.Math.Max( this.iLevel, curLevel.DetermineThreatFromLocation(0,0) );
				if(itsLevel < dmansLevel - 1 || bWorkingATrivialCombatRoom) { numDrops = 0; }
				for(int i = 0; i < numDrops; i++)
				{
					dmItem spawnedProof = theGame.SpawnItemFromArchetype( "academyitem_proof_of_stremf" );
					if(spawnedProof != null)
					{
						WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( this.Location );
						dmUtilities.TossLoot(this.Location,
						                     tile.Location,
						                     spawnedProof);
					}

					// 15% chance, toss out a little treat.
					if(dmUtilities.RollDice("1d100") <= 15)
					{
						dmItem spawnedTreat = theGame.SpawnItemFromArchetype( "item_purloined_inventory" );
						if(spawnedTreat != null)
						{
							WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( this.Location );
							dmUtilities.TossLoot(this.Location,
							                     tile.Location,
							                     spawnedTreat);
						}
					}
				}
			}

			if (this.iChampionTier > 1)
			{
				dmItem spawnedItem = theGame.SpawnItemFromArchetype("academyitem_star_shard");
				if (spawnedItem != null)
				{
					WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
					dmUtilities.TossLoot(this.Location,
										 tile.Location,
										 spawnedItem);
				}

				spawnedItem = dmUtilities.GenerateItemFromMasterTable("epic_loot_master_treasure_table", this.iLevel);
				if (spawnedItem != null)
				{
					WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
					dmUtilities.TossLoot(this.Location,
										 tile.Location,
										 spawnedItem);
				}

			}
			// Number of treasure attempts. A roll of 2 on a champion boss gives 2 + 3 + 3 = 8
			// attempts, and a roll of 0 stays at 0.
			int num10Drops = dmUtilities.RollDice(this.strTreasureDropRolls);
			if(num10Drops != 0 && this.iChampionTier > 0){ num10Drops += 3; }
			if(num10Drops != 0 && this.bIsBossMonster){ num10Drops += 3; }

			// Very slight chance for the priceless artifact, only one may be out at a time.
			if(dmGazetteer.bPricelessArtifactDroppedButNotTurnedIn == false && 
			   ! dmGazetteer.IsMuseumUnlocked() && 
			   dmUtilities.RollDice("1d100") <= 1)
			{
				dmItem priceless = theGame.SpawnItemFromArchetype( "academyitem_priceless_artifact" );
				if(priceless != null)
				{
					WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( this.Location );
					dmUtilities.TossLoot(this.Location,
					                     tile.Location,
					                     priceless);
				}
				dmGazetteer.bPricelessArtifactDroppedButNotTurnedIn = true;
			}

			// Class-feature bit 512 adds 10 to every treasure drop percent and raises the
			// champion-tier-1 potion chance from 0.18 to 0.23.
			bool bMuchBetterSplendings = (theGame.dungeonMans.enabledClassFeatures & 512) != 0;

			for(int i = 0; i < num10Drops; i++)
			{
				// Chance per attempt. Bosses and a champion's first attempt are set to 100.
				// Otherwise the chance gains 10 per level the monster is above the hero: base 40
				// with monster level 5 and hero level 3 gives 60. A negative difference lowers it
				// the same way.
				int dropPercent = 40;
				if(this.iForcedTreasureChance != 0)
				{
					dropPercent = this.iForcedTreasureChance;
				}
				if(this.bIsBossMonster || (i == 0 && this.iChampionTier > 0))
				{
					dropPercent = 100;
				}
				else 
				{
					int diff = this.iLevel - dmansLevel ;
					dropPercent += 10 * diff;
				}

				if(bMuchBetterSplendings) { dropPercent += 10; }
				int roll = dmUtilities.RollDice("1d100");
				// The check is strictly less than, so with a 1-to-100 roll a chance of 60 succeeds
				// on rolls 1 through 59 and a chance of 100 on 1 through 99.
				if(roll < dropPercent)
				{
					int itemLevel = (this.iLevel / 2);
					if( itemLevel < 1 ) { itemLevel = 1; }

					// The monster's own table wins when the random draw is below
					// fMonsterTreasureTablePercent. Otherwise the current level's area table is
					// used, and this fixed name only remains when there is no current level.
					string theTreasureTable = "scrobold_warren_master_treasure_table"; // Safe fallback value.
					if(dmUtilities.RandomDouble() < fMonsterTreasureTablePercent) 
					{ theTreasureTable = this.strMonsterTreasureTable; }
					else if(theGame.theCurrentLevel != null) { theTreasureTable = theGame.theCurrentLevel.genData.masterAreaTreasureTable; }
					
					if(theGame.theCurrentLevel != null && theGame.theCurrentLevel.GetTile(this.Location) != null)
					{
						dmItem generatedLoot = dmUtilities.GenerateItemFromMasterTable( theTreasureTable, this.iLevel );
						if(generatedLoot != null)
						{
							WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( this.Location );
							dmUtilities.TossLoot(this.Location,
							                     tile.Location,
							                     generatedLoot);
						}
					}
				}
			}

			// Bosses and tier-2 or higher champions always roll the boss loot table. Tier-1
			// champions get it by coin flip at the platinum chance.
			bool bDropPotion = bIsBossMonster || this.iChampionTier > 1;
			double dPlatinumDragonPercentChance = 0.18;
			if( bMuchBetterSplendings ) { dPlatinumDragonPercentChance = 0.23; }
			if(this.iChampionTier == 1)
			{
				// need a coin flip.
				if( dmUtilities.RandomDouble() <= dPlatinumDragonPercentChance )
				{ bDropPotion = true; }
			}
			if( bDropPotion )
			{
				dmUtilities.GetTableIfExists( "boss_awesome_loot_master_table" );
				dmItem there = dmUtilities.GenerateItemFromMasterTable("boss_awesome_loot_master_table", this.iLevel);
				if(there != null)
				{
					WorldTile tile = dmUtilities.GetSuitableNearbyTileForLootToss( this.Location );
					dmUtilities.TossLoot(this.Location,
					                     tile.Location,
					                     there);
				}
			}

			if(num10Drops > 0)
			{
				// Coin total is iLevel dice of (iLevel × 50) sides, multiplied by iLevel and then
				// by 5 for champions. At level 3 a roll of 200 from 3d150 becomes 600, or 3000 for
				// a champion, before the hero's bonus percent is added.
				int iCoinsToAward = dmUtilities.RollDice( this.iLevel.ToString() + "d" + (this.iLevel * 50).ToString() );
				iCoinsToAward *= this.iLevel;
				if(this.iChampionTier > 0) { iCoinsToAward *= 5; }
				
				if(theGame.dungeonMans != null)
				{
					iCoinsToAward += (int)(iCoinsToAward * theGame.dungeonMans.GetBonusCoinDropPercent());
				}
				
				dmCoins money = dmUtilities.CreateCoinActorForMoney( iCoinsToAward );
				// The quantity is forced to the computed total after creating the coin actor.
				money.iQuantity = iCoinsToAward; // Override it based on what was given.
				money.Location = this.Location;
				theGame.theCurrentLevel.AddObjectToTile(money, money.Location.X, money.Location.Y );
			}
			// XP is only computed when the killer is a creature and not a friend of this monster,
			// and it is only awarded when the killer is the hero or friendly to the hero.
			if(killer is dmCreature)
			{
				dmCreature killerMosta = (dmCreature)killer;
				if(this.IsFriendOf( killerMosta.strMyAllegiance ) == false)
				{
					int iExperienceAwarded = dmGazetteer.GetXPValueForMonsterWhenKilledByKiller(this, killer);
					if(killerMosta == theGame.dungeonMans || killerMosta.IsFriendOf( theGame.dungeonMans.strMyAllegiance))
					{ theGame.dungeonMans.AwardXP( iExperienceAwarded, false); }

					// Deadpulse
					dmHero hHero = theGame.dungeonMans;

					// Bit 2 is checked on the hero. This applies when the hero is the killer, or
					// when a friend of the hero is the killer and the hero has the bit.
					bool bHasBile = killerMosta == theGame.dungeonMans && (killerMosta.enabledClassFeatures & 2) != 0;
					if(!bHasBile && hHero != null && killerMosta.IsFriendOf( theGame.dungeonMans.strMyAllegiance) && (hHero.enabledClassFeatures & 2) != 0)
					{ bHasBile = true; }

					if(bHasBile)
					{
						dmDeadpulse deadpulse = (dmDeadpulse)theGame.SpawnActorFromArchetype("deadpulse");
						deadpulse.iVerticalOffsetFromBottomOfSprite -= 16;
						theGame.theCurrentLevel.AddObjectToTile( deadpulse, this.Location.X, this.Location.Y );
						deadpulse.OnCreate();
					}
				}
			}
		}

		/// <summary>
		/// Pathing filter. Null, clipped and wall tiles are refused, as are tiles outside a
		/// non-empty exclusive-terrain list, closed doors, and spike traps that will hit this turn
		/// unless the monster already stands there. Other blocking monsters cost 10 extra instead
		/// of blocking, and the goal object never blocks.
		/// </summary>
		public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
		{
			if(tile == null) { return false; }
			
			if(tile.bClipped) { return false; }
			
			if(tile.IsWall()) { return false; }
			
			// If the actor is exclusive about terrain, make sure the tile is included before returning true.
			if(this.exclusiveTerrain != null && this.exclusiveTerrain.Count > 0 && !this.exclusiveTerrain.Contains(tile.iTerrain)) { return false; }
			
			foreach (dmObject o in tile.ContainedObjects())
			{
				if(o is dmDoor && ((dmDoor)o).bOpen == false) { return false; } // No monsters go through closed doors.
				
				// Monster is always allowed in a tile where a spike trap is not triggering.
				if((o is dmOscillatingTrap) && tile.Location != this.Location)
				{
					dmOscillatingTrap spikeTrap = o as dmOscillatingTrap;
					if(spikeTrap.WillDamageIfEnterdThisTurn()) 
					{ return false; } // Wait it out outside the tile!
				}
				
				// Among blocking objects, only non-monsters other than the goal refuse the tile.
				if(o.bBlockTileEntry) // If it's open but isn't a door, then there's some other fixture
				{ 
					if(o is dmMonster && o != this.goalObject)
					{
						fExtraCost = 10; // Seriously penalize our hypothetical path robot.
					}
					else if(o != this.goalObject && !(o is dmMonster))
					{  return false; }  // Monsters allow path calculators to have other monsters in the tile.
				}
			}
			
			return true;
		}
		/// <summary>
		/// Bosses are not flagged for the normal dead event. They enter the suspended death state
		/// and start the boss-killed sequence, which keeps the game's reference to this monster.
		/// Every other monster is flagged so that EndOfTurnRecovery or the polymorphic branch of
		/// Update calls Died.
		/// </summary>
		public override void SetKilledFlag(dmActor killer)
		{
			dmGame theGame = dmUtilities.theGame;
			if(killer != null)
			{ this.myKiller = killer; }

			if(this.bIsBossMonster)
			{
				this.bInSuspendedDeathCinemaState = true;
				theGame.StartSongAndDance( SongAndDanceType.dungeon_boss_killed );
				theGame.songAndDance_dyingBoss = this;
			}
			else
			{ this.bKilledAndNeedToHandleDeadEvent = true; }
		}
		
		/// <summary>
		/// Writes a "dmMonster" element with three children ahead of the base data.
		/// ReadFromSaveGame reads them by position, so the order isboss, specialtreasurerank,
		/// killallondeath must match on both sides.
		/// </summary>
		public override void WriteToSaveGame(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("dmMonster");
				writer.WriteElementString("isboss", this.bIsBossMonster.ToString().ToLowerInvariant() );
				writer.WriteElementString("specialtreasurerank", this.iBossTreasureRank.ToString() );
				writer.WriteElementString("killallondeath", this.bClearAllMonstersWhenIDie.ToString().ToLowerInvariant() );
			writer.WriteEndElement();
			base.WriteToSaveGame(writer);
		}
		
		/// <summary>
		/// Reads the three values only when positioned on a "dmMonster" element. If that element is
		/// absent, they keep their current values and only the base data is read.
		/// </summary>
		public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
		{
			// Elements of base will be handled there.
			if(reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmMonster")
			{
				reader.Read ();
				
				// Each ReadElementContentAs call consumes one child element and moves on, which is
				// why the values are read in the written order.
				this.bIsBossMonster = reader.ReadElementContentAsBoolean();
				this.iBossTreasureRank = reader.ReadElementContentAsInt();
				this.bClearAllMonstersWhenIDie = reader.ReadElementContentAsBoolean();
				
				reader.ReadEndElement ();
			}
			
			base.ReadFromSaveGame(reader, theGame);
		}
		
		/// <summary>
		/// Draws a red shimmer while the hero rages, then the base actor and debug goal lines. A
		/// health bar follows only if it is enabled, the monster is visible and not border-only, it
		/// stands on a tile, it is not an undamaged obstacle, and, outside debug mode, the tile is
		/// explored and lit.
		/// </summary>
		public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
		{
			if(theGame.dungeonMans != null && theGame.dungeonMans.bIsRaging == true)
			{
				Vector2 vWorld = this.GetWorldPosition();
				theGame.theRenderer.DrawShimmeringBorderAroundActor( this, vWorld.X, vWorld.Y, 0, 4, this.bFacingRight, Color.DarkRed );
			} // Create a red border around me while the hero is raging.
			
			base.DrawActor(theGame, theRenderer);
			
			// Tile lookup comes before the debug lines. A null tile is only checked later, at the
			// health-bar stage.
			WorldTile curTile = theGame.theCurrentLevel.GetTile( this.Location );

			// Draw lines to goals.
			if(theGame.dungeonMans.bDebugMode)
			{
				Vector2 myPos = (Vector2)this.Location;
				myPos.X += 0.5f;
				myPos.Y += 0.5f;
				if(this.goalObject != null) 
				{ theRenderer.DrawDebugLine( myPos, new Vector2( this.goalObject.Location.X + 0.5f, this.goalObject.Location.Y + 0.5f ), 2, Color.Red); }
				if(this.goalLocation.IsValid()) { theRenderer.DrawDebugLine(myPos, (Vector2)goalLocation, 2, EvlatroColor.Yellow ); }
				if(this.rangedAttackTarget != null) 
				{ theRenderer.DrawDebugLine( myPos, (Vector2)rangedAttackTarget.Location, 2, Color.HotPink); }
			}
			
			// Each check below returns early, so the health bar is the last thing drawn and is
			// skipped as soon as one condition fails.
			if(!theGame.option_showEnemyHealthBars) { return; } // Do not draw health bar if options are set not to.
			
			if(this.bInvisible) { return; }
			
			if(this.bDrawOnlyBorder) { return; } // People are doing special sprite things, so no healthbar for them.
			
			if(curTile == null) { return; } // Doesn't belong to a level, no data to use to draw.
			
			if(this.strMyAllegiance == "allegiance_obstacle" || this.strMyAllegiance == "allegiance_monster_obstacle")
			{ if(this.health >= this.maxHealth) { return; } } // Obstacles that are undamaged have no healthbar.
			
			// Only draw stuff in the light or that we have seen before.
			if(!theGame.dungeonMans.bDebugMode)
			{
				if(! curTile.bExplored) { return; }
				if(! curTile.bIsLit) { return; }
				if(!curTile.bHasHeroLOS && (! curTile.IsWall() ) ) { if(!curTile.bIsLit || ! this.CanDrawInOutOfLOSAsMemory() ) { return; } }
			}

			theRenderer.DrawMonsterHealthBarOnField( this );
		}

		/// <summary>
		/// Every tick, it runs activation checks and tracking. In a world-updating monster-action
		/// phase that is not waiting for input or delayed, it also drops a removed or dead ranged
		/// target and decides fleeing, firing, holding or approaching before the base update.
		/// Outside that phase only the base update runs.
		/// </summary>
		public override void Update(dmGame theGame)
		{
			// A polymorphic monster skips its own AI and the base update, and only calls Died once
			// it is flagged or out of health.
			if(this.polymorphicSprite_bIsPolymorphic) 
			{ 
				if(this.bKilledAndNeedToHandleDeadEvent || this.health <= 0) 
				{
					this.Died(this.myKiller);
				}
				return; 
			}

			// Activation needs a tile on the current level. A non-boss in the hero's room
			// activates, as does any monster on an explored tile within 5 tiles of the hero, or
			// one within iSenseRange with line of sight. Bosses only take the last two routes.
			if(this.bActivated == false && theGame.theCurrentLevel != null && theGame.theCurrentLevel.GetTile(Location) != null)
			{
				this.iRoomNum = theGame.theCurrentLevel.GetTile( this.Location ).iOwningRoom;

				// Activated if we've seen the player already....
				if( !this.bIsBossMonster && this.iRoomNum != -1 && theGame.dungeonMans != null && theGame.dungeonMans.iRoomNum == this.iRoomNum )
				{ this.bActivated = true; }
				else if( theGame.theCurrentLevel.GetTile(Location).bExplored == true && this.Location.FlatTileDistanceFrom( theGame.dungeonMans.Location ) < 5 )
				{ this.bActivated = true; }
				else if( this.Location.FlatTileDistanceFrom( theGame.dungeonMans.Location ) < this.iSenseRange 
					&& theGame.theCurrentLevel.LineOfSightBetween( this.Location, theGame.dungeonMans.Location )
				)
				{ this.bActivated = true; }

				if(this.bActivated)
				{
					this.OnFirstActivation(theGame);
				}
			}
			// Active monsters are added once to the game's tracked list, with a contains check
			// first to avoid duplicates.
			if(this.bActivated && !theGame.creaturesThatWeCareAboutFromLastTurn.Contains(this) )
			{ theGame.creaturesThatWeCareAboutFromLastTurn.Add(this); }

			if(theGame.bUpdateWorldThisTick && this.bActivated == true && 
			   theGame.bWaitingForPlayerToPressEnterOrSpace == false && 
			   theGame.bDelayingUpdate == false &&
			   theGame.gamePhase == GameTurnPhase.MonsterAction)
			{
				if(this.bRemove == true) { return; }

				if(this.rangedAttackTarget != null)
				{ if(this.rangedAttackTarget.bRemove || this.rangedAttackTarget.bDead)
					{ this.rangedAttackTarget = null; } }

				// A fleeing monster only moves away when its fear focus is within
				// fTooCloseDistance, comparing squared distances. Otherwise its goals are left as
				// they are.
				if(this.bIsFleeing)
				{
					if ( this.actorFearFocus.Location.SquareDistanceFrom( this.Location ) <= this.fTooCloseDistance * this.fTooCloseDistance )
					{
						this.goalLocation = BestNextEscapeStep( this.actorFearFocus.Location, theGame ); // Work away from it.
						this.bWantToFire = false;
					}
				}
				// If we're closer than the close distance, step away and stop firing.
				else if(this.bCanRangedAttack || this.fTooCloseDistance > 0)
				{
					// Picks one stance against the ranged target in priority order. Inside the
					// too-close distance it retreats and holds fire. Within rangedAttackRange it
					// holds position. An anchored monster returns to the anchor. A ranged attacker
					// approaches.
					if(this.rangedAttackTarget != null)
					{
						this.bWantToFire = true;
						this.goalObject = null;
						if ( this.rangedAttackTarget.Location.SquareDistanceFrom( this.Location ) <= this.fTooCloseDistance * this.fTooCloseDistance )
						{
							this.goalLocation = BestNextEscapeStep( this.rangedAttackTarget.Location, theGame ); // Work away from it.
							this.currentPath.Clear(); // The path we had is now invalid, don't follow it into the elf.
							this.bWantToFire = false; // We flee when in our too_close_distance.
						}
						// If we can hit him from this position, don't move.
						else if( this.rangedAttackTarget.Location.FlatTileDistanceFrom( this.Location ) <= this.rangedAttackRange ) 
						{ this.goalLocation = this.Location;
							this.currentPath.Clear(); // Don't want a path if we're staying here.
						}
						// Otherwise if we're near our anchor location, stay there.
						else if( this.anchorActor != null )
						{ 
							this.bWantToFire = false;
							this.goalLocation = this.anchorActor.Location; // target
							this.currentPath.Clear(); // Don't want a path if we decide to just stay put and wait for incoming.
						}
						// If I cannot fire, then I'm going to go for it.
						else if( this.bCanRangedAttack )
						{
							this.bWantToFire = false;
							this.goalLocation = this.rangedAttackTarget.Location; // Approach.
							this.currentPath.Clear();
						}

						// Monsters that only have fTooCloseDistance still keep their distance, but
						// never fire.
						if(!this.bCanRangedAttack) { this.bWantToFire = false; }
					}
				}

				base.Update(theGame);
			}
			else { base.Update(theGame); }
		}

		/// <summary>
		/// The hero swaps places with a non-enemy monster that is not an obstacle and does not
		/// refuse swapping. The base encroach handling runs in every case.
		/// </summary>
		public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
		{
			if(encroacher.GetType() == typeof( dmHero )
			   && !this.IsEnemyOf( theGame.dungeonMans.strMyAllegiance ) 
			   && this.strMyAllegiance != "allegiance_obstacle" 
			   && !this.bDontSwapWithHero )
			{
				theGame.ForceSwapActors(encroacher, this );
			}
			return base.EncroachedBy(encroacher, theGame);
		}

		/// <summary>
		/// Fires at most once per monster, only when the hero is within 8 tiles. Bosses notify the
		/// level, and other monsters post a banter line.
		/// </summary>
		public override void OnSeeHero(dmGame theGame)
		{
			if(! this.bHaveFiredActivationBark)
			{
				if(this.Location.FlatTileDistanceFrom( theGame.dungeonMans.Location ) <= 8)
				{
					this.bHaveFiredActivationBark = true;
					if(this.bIsBossMonster)
					{
						theGame.theCurrentLevel.BossHasSightedPlayer(this);
					}
					else
					{
						// A roll of 5 or less on 1d10 gives a 50 percent chance, and only when a
						// banter tag is set.
						if(dmUtilities.RollDice("1d10") <= 5 && this.strBanterTag != null)
						{
							theGame.AddStringToLog( "^3" + this.Name + "^7 " +  dmUtilities.RollOnTable(this.strBanterTag + "_see_hero_bark_table", 0) );
						}
					}
				}
			}
		}

		public override int GiveMana(int m)
		{ // Monsters do not use mana.
			return 0;
		}

		public override int GiveStamina(int s)
		{ // Monsters do not use stamina.
			return 0;
		}

		/// <summary>
		/// Pushback delays the next ranged shot as well as the base power cooldowns.
		/// </summary>
		public override void PushbackCooldowns(int iPushbackRound)
		{
			// Now add the penalty to our powers.
			base.PushbackCooldowns(iPushbackRound);
			this.roundsUntilNextRangedAttack += iPushbackRound;
		}

		/// <summary>
		/// Runs once, on the tick that sets bActivated. It loads the ranged recharge, gives each
		/// non-negative power cooldown a random 1 to 4 rounds, clamps negative ones to 0, and lets
		/// a boss notify the level.
		/// </summary>
		public virtual void OnFirstActivation(dmGame theGame)
		{
			if(this.rangedAttackRechargeString != null)
			{
				this.roundsUntilNextRangedAttack = dmUtilities.GetIntValue( this.rangedAttackRechargeString );
			}
			foreach(dmSpecialPower power in this.specialPowers)
			{
				if(power.iCooldownRounds < 0) 
				{ power.iCooldownRounds = 0; }
				else {
					power.iCooldownRounds = dmUtilities.RollDice("1d4");
				} // Delay first use of powers by a few rounds.
			}

			if(this.bIsBossMonster)
			{
				theGame.theCurrentLevel.BossHasSightedPlayer(this);
			}
		}


		/// <summary>
		/// Died is called here for flagged monsters, ahead of the activation check, so inactive
		/// monsters still die. Inactive monsters skip the base recovery.
		/// </summary>
		public override void EndOfTurnRecovery()
		{
			if(this.bKilledAndNeedToHandleDeadEvent)
			{ this.Died(this.myKiller); return; }

			if(this.bActivated == false) { return; }

			base.EndOfTurnRecovery();
		}

		/// <summary>
		/// Clears pathing and snaps both the smooth-movement current and destination to the rush
		/// end, so no leftover interpolation moves the sprite afterward.
		/// </summary>
		public override void PrepareForSpecialMovement(LocValue rushEndLoc)
		{
			this.ClearPathingInformation();
			this.smoothMovement.vCurrentPosition = (Vector2)rushEndLoc;
			this.smoothMovement.vDestinationPosition = this.smoothMovement.vCurrentPosition;
		}

		/// <summary>
		/// Turn order for an active monster: tick down the ranged recharge, then, while spell
		/// budget remains, try a heal, then other spells. A cast in progress goes to the base
		/// action. Otherwise it runs the move script or target search and anchoring, then fires or
		/// paths toward the ranged target, or falls back to the base action.
		/// </summary>
		public override bool TakeAction(dmGame theGame)
		{
			if(this.bActivated == false) { return true; }

			// Do ranged attack recharge.
			if(this.roundsUntilNextRangedAttack > 0) { this.roundsUntilNextRangedAttack --; }

			if(this.powerImCasting == null && this.iTempMana > 0)
			{ 
				// Check and see if we have healing.
				dmSpecialPower healingPower = null;
				// The first power with its cooldown done, a non-empty healing value and a nearby
				// ally who needs healing is chosen. Only that one is tried.
				foreach( dmSpecialPower sp in this.specialPowers )
				{
					if(sp.iCooldownRounds <= 0 && sp.strHealing != null && sp.strHealing != "")
					{
						dmCreature latest = dmUtilities.FindNearestAllyWhoNeedsHealing(this, sp.GetSelectRange( this ) );
						if(latest != null)
						{
							healingPower = sp;
							break;
						}
					} 
				}
				if(healingPower != null)
				{
					// A cooldown below zero passes the search above but is not used here, since
					// this requires exactly zero.
					if( healingPower.iCooldownRounds == 0)
					{
						// Alright, let's heal someone.
						this.chamberedSpecialPower = healingPower;
						bool bUsedPowerHealing = this.TryUseChamberedSpecialPower( theGame, this.Location, this, out int iTurnsItWillTake );
						if( bUsedPowerHealing ) { return true; } // Only return if we actually used it.
					}
				}
				
				// Look for spells to cast.
				foreach( dmSpecialPower sp in this.specialPowers )
				{
					if(sp.iCooldownRounds > 0) { continue; }
					if(sp.bCastOnce)
					{
						if(sp.bHasBeenCastOnce) { continue; }
					}
					// Do not cast healing powers here.
					if(sp.strHealing != null && sp.strHealing != "") { continue; }

					// Do not cast it if it's charge and we've moved.
					if(sp.bChargeAttack && !this.CanMove()) { continue; }

					// Conjure powers without a script are aimed at the tile to the west, or the
					// tile to the east when the west tile is missing or a wall. If the power fails
					// without starting a cast, its cooldown becomes 1 and the method returns
					// false.
					if( sp.strConjureActor != null && sp.strConjureActor != "" && sp.strScriptFunctionName == null)
					{
						// We can cast this, spawn the actor right here!
						WorldTile testTile = theGame.theCurrentLevel.GetTile( Location.X - 1, Location.Y );
						if(testTile == null || testTile.IsWall())
						{ testTile = theGame.theCurrentLevel.GetTile( Location.X + 1, Location.Y ); }
						if(testTile != null)
						{
							this.chamberedSpecialPower = sp;
							bool bUsedPower = this.TryUseChamberedSpecialPower( theGame, testTile.Location, null, out int iTurnsItWillTake );
							if(!bUsedPower && this.powerImCasting != null) 
							{ 
								theGame.AddStringToLog("^3" + this.Name + "^7׀ ̈ ԥ γ ^3" + this.powerImCasting.strPowerName + "^7." );
								this.iTempMana --;
							}
							else if(! bUsedPower)
							{
								// We tried and failed, don't make us try next frame.
								sp.iCooldownRounds = 1;
								return false;
							}
							return true;
						}
					}

					// Area, line and sweep powers consider every creature in line of sight and
					// range. Single-target powers use all creatures in range, or the closest enemy
					// in line of sight when LOS is required. Friendly-only powers use line of
					// sight and range.
					List<dmCreature> validCreatures = new List<dmCreature>();
					int iUseRange = sp.GetSelectRange( this );
					if(sp.iBurstRadius > 0 || sp.iBlastRadius > 0 || sp.iLineDistance > 0 || sp.iSweepRange > 0)
					{
						validCreatures = dmUtilities.GetAllCreaturesInLOSAndRange( this.Location, iUseRange );
					}
					else
					{
						if(sp.friendlyFireType != PowerFriendlyFireType.only_target_friendlies)
						{
							if(!sp.bRequiresLOS)
							{
								validCreatures = dmUtilities.GetAllCreaturesInRange(this.Location, iUseRange );
							}
							else
							{
								dmCreature enemyTarget = dmUtilities.GetClosestEnemyInLOSAndRange(this, iUseRange, true);
								if(enemyTarget != null) 
								{ validCreatures.Add( enemyTarget ); }
							}
						}
						else { validCreatures = dmUtilities.GetAllCreaturesInLOSAndRange(this.Location, iUseRange ); }
					}
					
					// Candidates are filtered by friendly-fire type, and the power is tried on
					// each survivor until one use succeeds. Friendly buffs skip allies that
					// already have any of the power's status effects.
					bool bFromList = false;
					foreach(dmCreature chosenCreat in validCreatures)
					{
						// Filter them... again.
						switch(sp.friendlyFireType)
						{
							case PowerFriendlyFireType.only_target_foes:
							{
								if(!chosenCreat.IsEnemyOf(this.strMyAllegiance)) { continue; } // Don't waste me on allies!
								if(chosenCreat.bInvisible) { continue; } // Has been hidden from real world.
								if(chosenCreat.iGeneratedThreat < 0) { continue; } // Has no aggro.
								break;
							}
							
							case PowerFriendlyFireType.target_anyone:
							{
								if(chosenCreat.iGeneratedThreat < 0) { continue; }
								break;
							}
								
							case PowerFriendlyFireType.only_target_friendlies:
							{
								if(chosenCreat.IsEnemyOf(this.strMyAllegiance)) { continue; }
								
								// Make sure we don't constant-buff them.
								bool bHasStatus = false;
								foreach(KeyValuePair<string,int> kvp in sp.statusEffectsApplied)
								{
									if(chosenCreat.HasStatusEffect( kvp.Key )) { bHasStatus = true; }
								}
								if(bHasStatus == true) { continue; }
								break;
							}
						}
						
						this.chamberedSpecialPower = sp;

						int iTurnsItWillTake = 0;
						bFromList = this.TryUseChamberedSpecialPower( theGame, chosenCreat.Location, chosenCreat, out iTurnsItWillTake );
						if(bFromList) { break; }
					}
					// A multi-turn cast is announced and costs one spell budget point whether or
					// not it came from this power's targets.
					if(this.powerImCasting != null) 
					{ if(this.powerImCasting.iCastingTime > 1) 
						{ theGame.AddStringToLog("^3" + this.Name + "^7׀ ̈ ԥ γ ^3" + this.powerImCasting.strPowerName + "^7." );
							this.iTempMana --;
						} }
					
					if(bFromList)
					{ return true; }

				}
			}
			
			if(this.powerImCasting != null)
			{ return base.TakeAction(theGame); }

			// Holds the move script's return value. True skips target search and anchoring for
			// this turn.
			bool bNotAdjacentToISeeCharacterToRun = false;
			if(this.strFunctionAiMove != null)
			{
				string scriptCallName = this.strFunctionAiMove;
				// GetMethod with only a name finds public methods, so the script must be public on
				// dmMonster. For example, "friendly_melee_castle_targeting" resolves to
				// aiscript_friendly_melee_castle_targeting.
				if(!scriptCallName.StartsWith("aiscript_")) { scriptCallName = "aiscript_" + scriptCallName; }
				System.Reflection.MethodInfo info = typeof(dmMonster).GetMethod(scriptCallName);

				bNotAdjacentToISeeCharacterToRun = (bool)info.Invoke(this, null);
			}

			if(bNotAdjacentToISeeCharacterToRun == false)
			{
				this.SearchForTarget(theGame);

				if(this.strMyAllegiance == "allegiance_dungeonmans" || this.strMyAllegiance == "allegiance_dmans_pet")
				{
					if(this.strMyAllegiance == "allegiance_dmans_pet")
					{ this.anchorActor = theGame.dungeonMans; }
					
					if(this.goalObject == null && (this.anchorActor != null || this.anchorLocation.IsValid()))
					{ this.UpdateStayNearAnchor(theGame); }
				}
				else // Normal monsters.
				{
					if(this.anchorActor != null || this.anchorLocation.IsValid())
					{ this.UpdateStayNearAnchor(theGame); }
				}

				// An anchored monster standing on its goal location with a goal object retargets
				// to that object's location.
				if(this.anchorActor != null && this.Location == this.goalLocation && this.goalObject != null) { this.goalLocation = this.goalObject.Location; }
			}

			// A visible ranged target with bWantToFire set either gets a shot, if the recharge is
			// done and line of sight holds, or the monster paths one step toward goalLocation.
			// Either way the method returns true without the base action.
			if(this.bWantToFire && this.rangedAttackTarget != null && this.rangedAttackTarget.bInvisible == false)
			{
				if(this.bWantToFire && this.roundsUntilNextRangedAttack <= 0
				   && theGame.theCurrentLevel.LineOfSightBetween( theGame.theCurrentLevel.GetTile( this.Location ), theGame.theCurrentLevel.GetTile( this.rangedAttackTarget.Location ) )
				){ 
					dmUtilities.RangedAttack(this, this.rangedAttackTarget, theGame, null, null);
					// The recharge restarts from the parsed string after each shot.
					this.roundsUntilNextRangedAttack = dmUtilities.GetIntValue( this.rangedAttackRechargeString );
				}
				else
				{
					if(this.goalLocation.IsValid())
					{
						this.PlotPathTowardGoalLocation(theGame);
						this.StepTowardDesiredLocation(theGame);
					}
				}
			}
			else
			{
				return base.TakeAction(theGame);
			}
			return true;
		}

		/// <summary>
		/// Before moving, a monster that can attack hits the first non-friendly creature on its
		/// next tile and ends the step there. It only moves when nothing was attacked and it can
		/// move.
		/// </summary>
		public override void StepTowardDesiredLocation(dmGame theGame)
		{
			WorldTile next = theGame.theCurrentLevel.GetTile( this.desiredLocation );
			if(next == null) { return; }
			
			if(this.CanAttack())
			{
				// Can I attack it?
				foreach(dmActor there in next.CopyContainedObjects())
				{
					if(there is dmCreature)
					{
						dmCreature theri = (dmCreature)there;
						dmMonster miniMosta = this;
						if(miniMosta.IsFriendOf( theri.strMyAllegiance ) == false)
						{
							dmUtilities.MeleeAttack(miniMosta, theri, theGame);
							if(theri.health <= 0){ this.goalObject = null; } // Target nullification happens here to make the turn go faster.
							return;
						}
					}
				}
			}
			if(!this.CanMove()) { return; }
			
			base.StepTowardDesiredLocation(theGame);
		}

		/// <summary>
		/// Drops dead, invisible or out-of-leash goals, then scans the square of side
		/// 2×iSenseRange+1 around the monster for enemies in line of sight. The pick becomes both
		/// goalObject and rangedAttackTarget. A pick within 8 tiles and in sight is marked as
		/// targeted by this monster.
		/// </summary>
		private void SearchForTarget(dmGame theGame)
		{
			if(this.bNeverMoveUnlessToldToBySomeoneElse) { this.goalObject = null; return; }
			if(this.goalObject is dmCreature)
			{
				dmCreature mosta = (dmCreature)this.goalObject;
				if(mosta.health <= 0 || mosta.bInvisible == true) { this.goalObject = null; }
			}
			if( this.goalObject != null && this.bOnlyAggroInAnchorRange && this.goalObject.Location.FlatTileDistanceFrom( this.anchorLocation ) > this.iAnchorLeashRange)
			{ this.goalObject = null; }

			// With the default iSenseRange of 10, the scan covers tiles from X−10 to X+10 and Y−10
			// to Y+10, which is 441 tiles.
			int searchRange = this.iSenseRange;
			
			int baseX = this.Location.X - searchRange;
			int baseY = this.Location.Y - searchRange;
			int actorDistanceOfClosest = int.MaxValue; // Not found.
			int iSearchThreat = -1; // Not found.
			
			for(int i = baseX; i <= this.Location.X + searchRange; i++)
			{
				for(int j = baseY; j <= this.Location.Y + searchRange; j++)
				{
					WorldTile checkTile = theGame.theCurrentLevel.GetTile(i, j);
					if(checkTile == null) { continue; }
					if(this.bOnlyAggroInAnchorRange && checkTile.Location.FlatTileDistanceFrom( this.anchorLocation ) > this.iAnchorLeashRange){ continue; }

					List<dmActor> contained = checkTile.ContainedObjects();
					
					// It's in sensing range, now we check line of sight.
					if(theGame.theCurrentLevel.LineOfSightBetween( theGame.theCurrentLevel.GetTile( this.Location ), 
					                                                   theGame.theCurrentLevel.GetTile( i, j ) ))
					{
						foreach(dmActor actor in contained)
						{
							if(actor == this || !(actor is dmCreature))
							{ continue; }
							
							// Make sure it's also an enemy before trying to attack it.
							dmCreature potentialTarget = (dmCreature)actor;
							
							if(potentialTarget.bInvisible) 
							{ // Can we see the invisible?
								if(potentialTarget == this.goalObject) { this.goalObject = null; } // Can't target you if can't see you.
								if(potentialTarget == this.rangedAttackTarget) 
								{ this.rangedAttackTarget = null; this.goalLocation.Invalidate(); } // Also can't fire upon you.

								// An invisible creature is only noticed when the random value mod
								// 100 is 30 minus currentStats[1] or lower. With currentStats[1]
								// at 10, values 0 through 20 notice it.
								if(dmUtilities.RandomInt() % 100 > 30 - potentialTarget.currentStats[1])
								{ continue; }

								if(potentialTarget is dmHero)
								{
									theGame.AddStringToLog(this.Name + " ѣ [he] ʍ ȅ ľ ŗ ĭ ...", this);
								}
							} // Invisible can be seen... by some.

							// Creatures without an allegiance object are logged and skipped.
							if(potentialTarget.myAllegiance == null) 
							{ theGame.AddStringToLog("^1ࢺ ʘ ੳ " + potentialTarget.Name + ""); 
								continue; }

							if(this.IsEnemyOf(potentialTarget.myAllegiance.ArchetypeName))
							{
								int distBetween = this.Location.FlatTileDistanceFrom( potentialTarget.Location );
								int threat = potentialTarget.iGeneratedThreat;
								
								// A candidate replaces the pick only when both its threat is
								// higher and it is nearer. A threat-3 creature at 4 tiles replaces
								// a threat-1 creature at 6 tiles, but not one at 3 tiles.
								if(threat > iSearchThreat && distBetween < actorDistanceOfClosest)
								{
									this.goalObject = actor;
									this.rangedAttackTarget = (dmCreature)actor;
									actorDistanceOfClosest = distBetween;
									iSearchThreat = threat;
								}

								if(potentialTarget is dmHero) { this.OnSeeHero( theGame ); }
							}
						}
					}
				}
			}

			// The targeted mark is skipped while this monster is invisible, and the 8-tile limit
			// applies even though the scan reaches iSenseRange.
			if(this.goalObject != null && this.goalObject is dmCreature && this.Location.FlatTileDistanceFrom( this.goalObject.Location ) <= 8 && !this.bInvisible)
			{
				// Am I also within line of sight?
				wgWorldData curLevel = theGame.theCurrentLevel;
				if(curLevel.LineOfSightBetween( this.Location, this.goalObject.Location ))
				{
					((dmCreature)this.goalObject).lastCreatureToTargetMe = this;
				}
			}
		}
		
		/// <summary>
		/// Ignores repeat calls and monsters being consumed by another object. After the base
		/// death, a boss still in its death sequence stops there. Otherwise it drops rank treasure,
		/// marks a boss's location cleared and spawns ghost teachers for matching records, and can
		/// clear its whole allegiance.
		/// </summary>
		public override void Died(dmActor killer)
		{
			if(this.bDead == true) { return; }

			if(this.objectConsumingMe != null)
			{
				// Did not die yet, it's not your turn. Quit bugging me!
				return;
			}
			base.Died(killer);
			// The later steps only run once the suspended death state has been cleared.
			if(this.bInSuspendedDeathCinemaState) { return; } // post-death things waiting for boss animation before doing anything.
			
			if(this.iBossTreasureRank > 0)
			{
				this.DropSpecialTreasure();
			}
			
			if(bIsBossMonster)
			{
				dmGame theGame= dmUtilities.theGame;
				// Clearing the boss's location entry assumes the current level is a
				// dmDungeonLevel, and it requests a save after the update.
				theGame.dungeonMans.engagedWithBosses--;
				dmDungeonLevel curLev = (dmDungeonLevel)theGame.theCurrentLevel;
				curLev.myGDE.status = LocationStatus.cleared;
				curLev.myGDE.bBossDefeated = true;
				curLev.myGDE.bAreaCleared = true;
				curLev.myGDE.strDefeatedDungeonmens = null;
				curLev.myGDE.strArchetypeOfDungeonBoss = "";
				curLev.myGDE.strNameOfDungeonBoss = "";
				theGame.bSaveGameDataAfterUpdate = true;
				
				List<RecordOfPlayerCharacter> deadHeroes = dmGazetteer.GetDeadHeroCharacters();

				foreach(RecordOfPlayerCharacter record in deadHeroes)
				{
					// Only records that are not yet teachers, not yet collected, avenged by the
					// current hero's name and rivalled with this boss's name spawn a ghost, each
					// on a clear tile next to the boss.
					if( !record.bIsTeacher && 
					   !record.bHasBeenCollectedByFutureGraduate && 
					   ( record.strDungeonmansWhoIsTryingToAvengeMe == theGame.dungeonMans.Name) &&
					   ( record.strEnemyRival == this.Name) )
					{
						LocValue nearbyTile = curLev.FindClearSpaceAdjacentTo( this.Location, false, false );
						NPCAcademyGhostTeacher teacherGhost = (NPCAcademyGhostTeacher)theGame.SpawnActorFromArchetype("npc_academy_ghost_teacher");
						teacherGhost.BuildFromPlayerCharacterRecord(record);
						teacherGhost.bInDungeonAfterBossVictory = true;
						record.bHasBeenCollectedByFutureGraduate = true;
						record.bIsTeacher = true;
						curLev.AddObjectToTile(teacherGhost, nearbyTile.X, nearbyTile.Y );
						dmEmitter emitter = theGame.SpawnEmitterFromArchetype("summoning_poof");
						emitter.Location = nearbyTile;
					}
				} // Spawn a ghost teacher for each avenged dead hero whose rival this boss was.
			}
			
			if(bClearAllMonstersWhenIDie == true)
			{
				dmUtilities.RemoveAllMonstersOfThisAllegiance( this.strMyAllegiance );
			}
		}

		#region Overrides of hooks for combat, ai and monster-specific stuff.
		// If they're not listed, the stuff they return is a monster's base stats and defense values.

		public override void RecalculateStats()
		{
			this.baseStats[0] = 0; // No attributes for monsters.
			this.baseStats[1] = 0;
			this.baseStats[2] = 12;
			this.baseStats[3] = 16;
			// Caches combat stats from these fixed base values, together with the overrides below
			// for hit, defences and crit.
			RecalculateAndCacheCombatStats();
		}
		
		public override float DetermineMagicScore()
		{
			// Grows by 5 per level from 60: a level-4 monster scores 80.
			float fMagicScore = 60.0f + (5.0f * this.iLevel);
			return fMagicScore;
		}
		
		public override int CalculateCombatDamage(DamageData dd, dmActor attacker, int iAttackerDefeatArmor, ref int iAbsorbedDamage, ref int iReducedDamage)
		{
			// Each matching weakness or resist adds its multiplier times the running damage, so
			// modifiers compound in list order. Base 10 with +0.5 then −0.5 gives 15, then 15 +
			// (int)(−7.5) = 8.
			int iFinalDamage = base.CalculateCombatDamage(dd, attacker, iAttackerDefeatArmor, ref iAbsorbedDamage, ref iReducedDamage);
		
			// Now account for damage adjusts.
			foreach(dmDamageModifier dmod in this.weaknessesAndResists)
			{
				// Check to see that the damage type is a match.
				if( (dmod.damageTypeFlag & dd.typeOfDamage) == 0) { continue; }
				
				// Multiply the total final damage by the modifier by adding it (can be negative)
				iFinalDamage += ( (int)(dmod.fDamageMultiplier * (float)( iFinalDamage )));
			}
			
			return iFinalDamage;
		}
		
		/// <summary>
		/// Takes the attacker as its goal if it has none, then gives the same goal to every
		/// goal-less friendly creature in the square from iSenseRange below its X and Y up to just
		/// under iSenseRange above them.
		/// </summary>
		public override void DamagedBy( dmActor attacker )
		{
			// Go after the attacker if we have no goal yet.
			if(this.goalObject == null) { this.goalObject = attacker; }
			
			// Then look nearby for monsters that are allied with us to go after their enemies.
			int i = this.Location.X - this.iSenseRange;
			int j = this.Location.Y - this.iSenseRange;
			
			for(int k = i; k < i + (this.iSenseRange * 2); k++)
			{
				for(int l = j; l < j + (this.iSenseRange * 2); l++)
				{
					// Look on this tile and see if there is a creature of our allegiance that doesn't have a goal.
					WorldTile wt = dmUtilities.theGame.theCurrentLevel.GetTile(k, l);
					if(wt != null)
					{
						foreach(dmActor dmac in wt.ContainedObjects())
						{
							if (dmac != this && dmac is dmCreature )
							{
								dmCreature mBuddy = (dmCreature)dmac;
								if( this.IsFriendOf( mBuddy.strMyAllegiance ) && mBuddy.goalObject == null)
								{
									// And they don't have a goal? Tell them to come after our attacker.
									mBuddy.goalObject = attacker;
								}
							}
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Monsters use one flat hit bonus for melee, ranged and spells alike.
		/// </summary>
		public override void GetBasicHitScore(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit)
		{
			iMeleeHit = this.iHitBonus;
			iRangedHit = this.iHitBonus;
			iSpellHit = this.iHitBonus;
		}
		
		public override int GetRangedAttackRange() 
		{ return this.rangedAttackRange; }
		
		/// <summary>
		/// 80 plus 5 per level, whatever weapon is passed: a level-6 monster gets 110.
		/// </summary>
		public override int GetRangedHitBonus(dmWeapon weapon)
		{ return 80 + (5 * this.iLevel); }
		
		public override int GetBaseParryValue()
		{ return this.iParryValue; }
		
		public override int GetBaseBlockValue()
		{ return this.iBlockValue; }
		
		public override int GetBaseDodgeValue()
		{ return this.iDodgeValue; }
		
		protected override int GetBaseArmorValue()
		{ return this.iArmorValue; }
		
		/// <summary>
		/// Integer division, so crit chance rises by 1 every three levels: level 7 gives 7/3 + 2 =
		/// 4.
		/// </summary>
		protected override int GetBaseCritChance()
		{ return (this.iLevel / 3) + 2; }
		
		/// <summary>
		/// Turns each melee modifier into damage data, using maximum damage on a critical hit and
		/// normal modified damage otherwise.
		/// </summary>
		public override List<DamageData> GetNaturalMeleeAttacks(bool bCriticalHit)
		{
			List<DamageData> dds = new List<DamageData>();
			
			if(bCriticalHit)
			{
				foreach(dmDamageModifier dmod in this.meleeAttacks)
				{
					// The replacement is written back into the modifier, so after the first call
					// the string holds the level number that applied at that time.
					if(dmod.strAddedDamage != null)
					{dmod.strAddedDamage = dmod.strAddedDamage.Replace("[level]", this.iLevel.ToString());}
					dds.Add( dmod.GetMaxDamage(0) );
				}
			}
			else
			{
				foreach(dmDamageModifier dmod in this.meleeAttacks)
				{
					if(dmod.strAddedDamage != null)
					{dmod.strAddedDamage = dmod.strAddedDamage.Replace("[level]", this.iLevel.ToString());}
					dds.Add( dmod.GetModifiedDamage(0) );
				}
			}
			
			return dds;
		}
		
		/// <summary>
		/// With no weapon, the attack counts as ranged if any damage entry carries the ranged
		/// damage flag. Weapon attacks use the base rule.
		/// </summary>
		public override bool IsThisWeaponRanged(dmWeapon attackWeapon, List<DamageData> allDamages)
		{
			if(attackWeapon == null) 
			{ 
				foreach(DamageData dd in allDamages)
				{
					if( (dd.typeOfDamage & DamageTypes.DMG_RANGED) != 0)
					{ return true; }
				}
				return false;
			}
			return base.IsThisWeaponRanged(attackWeapon, allDamages);
		}
		
		/// <summary>
		/// Same as the melee version, built from rangedAttacks, including the in-place "[level]"
		/// replacement.
		/// </summary>
		public override List<DamageData> GetNaturalRangedAttacks(bool bCriticalHit)
		{
			List<DamageData> dds = new List<DamageData>();
			
			if(bCriticalHit)
			{
				foreach(dmDamageModifier dmod in this.rangedAttacks)
				{
					if(dmod.strAddedDamage != null)
					{dmod.strAddedDamage = dmod.strAddedDamage.Replace("[level]", this.iLevel.ToString());}
					dds.Add( dmod.GetMaxDamage(0) );
				}
			}
			else
			{
				foreach(dmDamageModifier dmod in this.rangedAttacks)
				{
					if(dmod.strAddedDamage != null)
					{dmod.strAddedDamage = dmod.strAddedDamage.Replace("[level]", this.iLevel.ToString());}
					dds.Add( dmod.GetModifiedDamage(0) );
				}
			}
			
			return dds;
		
		}
		
		/// <summary>
		/// Sets the level, raises armor, hit, max health and dodge to at least the champion table
		/// values, adds the max-health gain to current health, and adds a level-tiered multiplier
		/// to every attack modifier before the base promotion.
		/// </summary>
		public override void PromoteToChampion(dmGame theGame = null, bool bGenerateName = true, int iChampLevel = -1)
		{
			if(iChampLevel <= 0) // <= because no override.
			{ iChampLevel = this.iLevel; }

			this.iLevel = iChampLevel;

			// Table index is level minus one, clamped to 0 through 12: level 1 reads entry 0, and
			// level 20 reads entry 12.
			int armorFloor = iChampLevel - 1;
			armorFloor = System.Math.Min(armorFloor, 12);
			if(armorFloor < 0) { armorFloor = 0; }

			int prevMaxHealth = this.maxHealth;
			iArmorValue = System.Math.Max( iArmorValue, dmUtilities.champion_armorAtLevel[armorFloor] );
			iHitBonus = System.Math.Max( iHitBonus, dmUtilities.champion_hitAtLevel[armorFloor] );
			maxHealth = System.Math.Max( maxHealth, dmUtilities.champion_maxHealthAtLevel[armorFloor] );
			iDodgeValue = System.Math.Max( iDodgeValue, dmUtilities.champion_dodgeAtLevel[armorFloor] );
			// Current health rises by exactly the max-health increase, so the damage already taken
			// is kept.
			health += (maxHealth - prevMaxHealth);

			float fBonusDamageMultiMelee = 0.1f;

			// Bonus multiplier by level: 0.35 below 4, 0.5 below 7, 1.1 below 10, and 1.4 from 10
			// up. It is added to the existing multiplier, so each promotion call adds it again.
			if(this.iLevel < 4) { fBonusDamageMultiMelee = 0.35f; }
			else if(this.iLevel < 7){ fBonusDamageMultiMelee = 0.5f; }
			else if(this.iLevel < 10){ fBonusDamageMultiMelee = 1.1f; }
			else{ fBonusDamageMultiMelee = 1.4f; }

			foreach(dmDamageModifier dmod in this.meleeAttacks)
			{
				dmod.fDamageMultiplier += fBonusDamageMultiMelee;
			}

			foreach(dmDamageModifier dmod in this.rangedAttacks)
			{
				dmod.fDamageMultiplier += fBonusDamageMultiMelee;
			}
			
			base.PromoteToChampion(theGame, bGenerateName, iChampLevel);
		}
		
		/// <summary>
		/// After the base powers load, each perk's granted power names are looked up as generation
		/// archetypes and added to the power list.
		/// </summary>
		public override void LoadUpSpecialPowers( dmGame theGame)
		{
			base.LoadUpSpecialPowers(theGame);
			// Look through traits, see which ones grant powers.
			foreach(dmPerk perk in this.perks)
			{
				// Gets any stock-standard granted powers.
				foreach(string grp in perk.strGrantedPowers)
				{
					this.specialPowers.Add( (dmSpecialPower)theGame.GetGenerationDataArchetype( grp ) );
				}
			}
		}

		/// <summary>
		/// Runs after the base clean-up and only for scaling monsters while a hero exists. The
		/// hero's level is clamped to the scale bounds and passed on: with bounds 3 and 8, a
		/// level-10 hero gives 8 and a level-1 hero gives 3.
		/// </summary>
		public override void PostCreateCleanup()
		{
			base.PostCreateCleanup();
			if(this.bShouldScale == false) { return; }

			dmGame theGame = dmUtilities.theGame;
			if(theGame.dungeonMans == null) { return; }

			int iHeroLevel = theGame.dungeonMans.iLevel;

			if(iHeroLevel < this.iLevelScaleMin) { iHeroLevel = this.iLevelScaleMin; }
			else if (iHeroLevel > this.iLevelScaleMax) { iHeroLevel = this.iLevelScaleMax; }

			dmUtilities.AdjustMonsterStatsForLevel(this, iHeroLevel);
		}

		/// <summary>
		/// Champion tier 1 is promoted again at the larger of its level and the level's threat at
		/// (0,0). Tier 2 is promoted to ultra champion at one above that larger value. Both skip
		/// name generation, and the base load clean-up runs last.
		/// </summary>
		public override void PostLoadCleanup(dmGame theGame)
		{
			// Recreate champion stats.
			if(this.iChampionTier == 1)
			{
				wgWorldData curLev = theGame.theCurrentLevel;
				int iNewEffectiveLevel = this.iLevel;
				if(curLev != null)
				{ iNewEffectiveLevel = System.Math.Max(this.iLevel, curLev.DetermineThreatFromLocation(0,0) ); }
				PromoteToChampion(theGame, false, iNewEffectiveLevel);
			}
			else if(this.iChampionTier == 2)
			{
				wgWorldData curLev = theGame.theCurrentLevel;
				int iNewEffectiveLevel = this.iLevel;
				if(curLev != null)
				{ iNewEffectiveLevel = System.Math.Max( this.iLevel, curLev.DetermineThreatFromLocation(0,0) ) + 1; }
				PromoteToUltraChampion(theGame, false, iNewEffectiveLevel);
			}
			
			base.PostLoadCleanup (theGame);
		}
		
		/// <summary>
		/// Every monster reacts to killing the hero except those dmUtilities identifies as overseer
		/// monsters.
		/// </summary>
		public override bool ShouldReactToKillingHero(dmHero victim)
		{
			if(dmUtilities.IsOverseerMonster( this )) { return false; }
			return true;
		}
	
		/// <summary>
		/// Monsters get zero from all four science duration and effect hooks.
		/// </summary>
		public override float GetScienceDefenseDuration()
		{ return 0; }
		public override float GetScienceOffenseDuration()
		{ return 0; }
		public override float GetScienceEffectIncrease()
		{ return 0; }
		public override float GetScienceEffectDecrease()
		{ return 0; }
		#endregion
	}
}
