/*
 * Defines a perk: a bundle of stat, combat, resource and display modifiers read from a key/value
 * definition and applied while a creature plays. BuildFromEntityDef turns definition entries into
 * fields, and InitFromArchetype copies an existing perk's values into a new instance, appending to
 * the new instance's empty collections. Combat code then asks the perk for hit and defeat
 * adjustments, adjusted damage dealt and taken, extra weapon damage entries, movement and attack
 * permission, and per-turn resource amounts. GetModifierStrings writes one display line per
 * non-zero effect into a caller's array, advancing a shared index. Both setup methods call the
 * base implementation after their own work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// A perk is an object whose fields are filled once from a definition or an archetype and then
	/// read by the combat, turn and menu code through the methods below.
	/// </summary>
	public class dmPerk : dmObject
	{
		public string strDescription = "";

		// modifier to the base stats - note, these can be negative!
		public int[] statModifiers  = new int[(int)CharacterStat.NUM_STATS];

		/// <summary>
		/// Set by the damagemod key; damagetakenmod sets the value below it.
		/// </summary>
		public float fUniversalDamageModifier = 0.00f;
		public float fUniversalDamageTakenModifier = 0.00f;
		public float fSightModifier = 0.00f;
		public float fGadgetModifier = 0.00f;
		public float fMoneyDropModifier = 0.00f;

		public BonusTreasureRolls extraTreasureTable;
		public int iMagicFind = 0;

		// can you choose this perk for a new game?
		public bool bPickableAtCreation = false;
		// can you choose this perk during a level up?
		public bool bPickableDuringLevelUp = false;

		// proficiencies in these item attributes
		public ulong proficienciesGranted = 0;
		// class abilities (wielder does not need class level to access these)
		public int classFeaturesGranted = 0;

		// the powers issued to the player by this perk, regardless of level
		public List<string> strGrantedPowers = new List<string>();
		/// <summary>
		/// Maps a status effect name to the integer given after it in a statuseffect entry, or to
		/// 100 when the entry names only the effect.
		/// </summary>
		public Dictionary<string, int> statusEffectsAppliedOnCreaturesWeHit = new Dictionary<string, int>();

		public string strSpecialEffectDescription = "";

		public float fXPBonus = 0.0f;

		/// <summary>
		/// Kept as the raw text of the secondary_ranged and secondary_melee keys; nothing here
		/// parses them.
		/// </summary>
		public string strNumSecondaryRangedAttacks = "";
		public string strNumSecondaryMeleeAttacks = "";

		// Perk descriptions - for various menus etc.
		public string strPerkBenefits = "";
		public string strPerkDrawbacks = "";
		public string strPerkFlavor = "";

		// Prevent forced movement (knockback, push, pull)
		public float fPreventForcedMovePercent = 0.0f;

		/// <summary>
		/// Script names read from the react_* and evaluate_takehit keys, always stored lowercased.
		/// </summary>
		public string script_reactToMeleeDamage = "";
		public string script_reactToBlockAttack = "";
		public string script_reactToParryAttack = "";
		public string script_reactToDodgeAttack = "";
		public string script_reactToSoakAttack = "";
		public string script_reactToTakeHit = "";
		public string script_killTarget = "";
		public string script_evaluateTakeHit = "";

		/// <summary>
		/// Only shown as text by GetModifierStrings here; the AP modifier string is parsed as an
		/// integer when displayed.
		/// </summary>
		public float fAPPerTurnMultiplier = 0.0f;
		public string strAPPerTurnModifier = "";

		public bool bPreventMovement = false;
		public bool bPreventAction = false;

		// does this render us blind
		public bool bCausesBlindness = false;
		// does this render us invisible?
		public bool bInvisible = false;

		public int iAddBaseArmor = 0;
		public int iAddBaseSpellpower = 0;
		public int iAddBaseHealth = 0;
		public int iAddBaseCrit = 0;

		/// <summary>
		/// Fractions of the base value: GetStringForModStat shows 0.25 as +25%.
		/// </summary>
		public float fChangeArmor = 0f;
		public float fChangeParry = 0f;
		public float fChangeBlock = 0f;
		public float fChangeDodge = 0f;
		public float fChangeCrit = 0f;

		/// <summary>
		/// Flat amounts that GetAttackRollModifiers adds before the percentage changes below are
		/// applied.
		/// </summary>
		public int iAddBase_DefeatArmor = 0;
		public int iAddBase_DefeatBlock = 0;
		public int iAddBase_DefeatParry = 0;

		public float fChangeDefeatArmor = 0f;
		public float fChangeDefeatBlock = 0f;
		public float fChangeDefeatParry = 0f;

		/// <summary>
		/// Filled by the meleehitmod, rangedhitmod and spellhitmod keys and also by hitmod, which
		/// adds to all three; these keys accumulate rather than overwrite.
		/// </summary>
		public float fChangeMeleeHit = 0f;
		public float fChangeRangedHit = 0f;
		public float fChangeSpellHit = 0f;

		// used to affect dmg taken by us
		public List<dmDamageModifier> DamageTakenModifiers = new List<dmDamageModifier>();
		// used to affect dmg dealt by us
		public List<dmDamageModifier> DamageDealtModifiers = new List<dmDamageModifier>();
		/// <summary>
		/// Filled by keys starting with recurringdamage; like ElementalResists it is copied entry
		/// by entry from an archetype.
		/// </summary>
		public List<dmDamageModifier> RecurringDamage = new List<dmDamageModifier>();
		public List<dmDamageModifier> ElementalResists = new List<dmDamageModifier>();

		/// <summary>
		/// Stored as text and parsed with GetIntValue on every Get…PerTurn call.
		/// </summary>
		public string strHealingPerTurn = "";
		public string strDamagePerTurn = "";
		public string strStaminaPerTurn = "";
		public string strManaPerTurn = "";

		/// <summary>
		/// Fractions shown as percentages: 0.5 is displayed as 50.
		/// </summary>
		public float onkill_restore_health = 0.0f;
		public float onkill_restore_stam = 0.0f;
		public float onkill_restore_mana = 0.0f;

		public float onhit_vamp_health = 0.0f;
		public float onhit_vamp_mana = 0.0f;
		public float onhit_vamp_stam = 0.0f;
		public int onhit_gain_ire = 0;

		/// <summary>
		/// Each Proc holds a lowercased script name, a chance and a description, parsed from
		/// proc_on_hit and proc_on_take_damage entries.
		/// </summary>
		public List<Proc> procsOnSuccessfulHit = new List<Proc>();
		public List<Proc> procsOnTakeDamage = new List<Proc>();

		// what is the icon index for this perk
		public Vector2 vPowerIconIndex = new Vector2();

		/// <summary>
		/// Set by the grantedpower key, which is separate from strGrantedPowers: that list is
		/// filled by keys starting with power.
		/// </summary>
		public string strPowerOnIconDrag = "";

		// passive or triggered?
		public bool bPassive = false;

		public bool bMakeChampionGlow = false;

		// these grant special immunities
		public bool bSpecialBleedImmunity = false;
		public bool bSpecialPoisonImmunity = false;

		/// <summary>
		/// Filled by any key containing modifypower; that test runs before the other prefix tests.
		/// </summary>
		public List<string> strPowerModfiers =new List<string>();

		/// <summary>
		/// PrerequisitesMet compares this against the creature's level; 0 lets every level through.
		/// </summary>
		public int iRequiredLevel = 0;

		/// <summary>
		/// Allocates fresh collections so each perk owns its own lists and dictionary;
		/// InitFromArchetype relies on them being empty, because it appends to them and the
		/// dictionary's Add throws on a key already present.
		/// </summary>
		public dmPerk()
			: base()
		{
			statModifiers = new int[(int)CharacterStat.NUM_STATS];
			strGrantedPowers = new List<string>();
			statusEffectsAppliedOnCreaturesWeHit = new Dictionary<string, int>();
			DamageTakenModifiers = new List<dmDamageModifier>();
			DamageDealtModifiers = new List<dmDamageModifier>();
			this.RecurringDamage = new List<dmDamageModifier>();
			ElementalResists = new List<dmDamageModifier>();

			strPowerModfiers = new List<string>();

			statModifiers = new int[(int)CharacterStat.NUM_STATS];

			strHealingPerTurn = "";

			procsOnSuccessfulHit = new List<Proc>();
			procsOnTakeDamage = new List<Proc>();
		}

		/// <summary>
		/// Requires _arc to be a dmPerk; the cast throws InvalidCastException otherwise. Scalars
		/// are assigned, while collections are appended to, so calling this twice on one instance
		/// would duplicate list entries and throw on the first status effect copied a second time.
		/// </summary>
		public override void InitFromArchetype(dmObject _arc)
		{
			dmPerk perk = (dmPerk)_arc;

			this.strDescription = perk.strDescription;

			// Relies on both arrays having NUM_STATS entries, which the constructor ensures for
			// every dmPerk.
			for (int i = 0; i < (int)CharacterStat.NUM_STATS; i++)
				this.statModifiers[i] = perk.statModifiers[i];

			this.fSightModifier = perk.fSightModifier;
			this.fGadgetModifier = perk.fGadgetModifier;
			this.fMoneyDropModifier = perk.fMoneyDropModifier;
			this.fUniversalDamageModifier = perk.fUniversalDamageModifier;
			this.fUniversalDamageTakenModifier = perk.fUniversalDamageTakenModifier;
			this.fXPBonus = perk.fXPBonus;
			this.extraTreasureTable = perk.extraTreasureTable;
			this.iMagicFind = perk.iMagicFind;

			this.bPickableAtCreation = perk.bPickableAtCreation;
			this.bPickableDuringLevelUp = perk.bPickableDuringLevelUp;

			this.strNumSecondaryMeleeAttacks = perk.strNumSecondaryMeleeAttacks;
			this.strNumSecondaryRangedAttacks = perk.strNumSecondaryRangedAttacks;

			this.proficienciesGranted = perk.proficienciesGranted;
			this.classFeaturesGranted = perk.classFeaturesGranted;
			// Assigns the archetype's list object itself, so this perk and the archetype share one
			// list of granted powers.
			this.strGrantedPowers = perk.strGrantedPowers;

			this.fPreventForcedMovePercent = perk.fPreventForcedMovePercent;

			// Dictionary.Add throws ArgumentException on a repeated key, so this only works on a
			// dictionary that starts empty.
			foreach (KeyValuePair<string, int> pair in perk.statusEffectsAppliedOnCreaturesWeHit)
			{
				this.statusEffectsAppliedOnCreaturesWeHit.Add(pair.Key, pair.Value);
			}

			this.strPerkBenefits = perk.strPerkBenefits;
			this.strPerkDrawbacks = perk.strPerkDrawbacks;
			this.strPerkFlavor = perk.strPerkFlavor;

			this.strSpecialEffectDescription = perk.strSpecialEffectDescription;

			this.fAPPerTurnMultiplier = perk.fAPPerTurnMultiplier;
			this.strAPPerTurnModifier = perk.strAPPerTurnModifier;

			this.bPreventAction = perk.bPreventAction;
			this.bPreventMovement = perk.bPreventMovement;

			this.bCausesBlindness = perk.bCausesBlindness;
			this.bInvisible = perk.bInvisible;

			this.script_reactToMeleeDamage = perk.script_reactToMeleeDamage;
			this.script_reactToBlockAttack = perk.script_reactToBlockAttack;
			this.script_reactToDodgeAttack = perk.script_reactToDodgeAttack;
			this.script_reactToParryAttack = perk.script_reactToParryAttack;
			this.script_reactToSoakAttack = perk.script_reactToSoakAttack;
			this.script_reactToTakeHit = perk.script_reactToTakeHit;
			this.script_evaluateTakeHit = perk.script_evaluateTakeHit;
			this.script_killTarget = perk.script_killTarget;

			this.iAddBaseArmor = perk.iAddBaseArmor;
			this.iAddBaseHealth = perk.iAddBaseHealth;
			this.iAddBaseSpellpower = perk.iAddBaseSpellpower;
			this.iAddBaseCrit = perk.iAddBaseCrit;

			this.fChangeArmor = perk.fChangeArmor;
			this.fChangeBlock = perk.fChangeBlock;
			this.fChangeDodge = perk.fChangeDodge;
			this.fChangeParry = perk.fChangeParry;
			this.fChangeMeleeHit = perk.fChangeMeleeHit;
			this.fChangeRangedHit = perk.fChangeRangedHit;
			this.fChangeSpellHit = perk.fChangeSpellHit;
			this.fChangeCrit = perk.fChangeCrit;

			this.iAddBase_DefeatArmor = perk.iAddBase_DefeatArmor;
			this.iAddBase_DefeatBlock = perk.iAddBase_DefeatBlock;
			this.iAddBase_DefeatParry = perk.iAddBase_DefeatParry;

			this.fChangeDefeatArmor = perk.fChangeDefeatArmor;
			this.fChangeDefeatBlock = perk.fChangeDefeatBlock;
			this.fChangeDefeatParry = perk.fChangeDefeatParry;

			// damage
			foreach (dmDamageModifier ddm in perk.DamageDealtModifiers)
			{
				// Each modifier is rebuilt with dmDamageModifier's copy constructor, so each perk
				// holds its own dealt and taken modifier objects.
				DamageDealtModifiers.Add(new dmDamageModifier(ddm));
			}
			foreach (dmDamageModifier ddm in perk.DamageTakenModifiers)
			{
				DamageTakenModifiers.Add(new dmDamageModifier(ddm));
			}


			// Resists, recurring damage and procs are appended with AddAllItemsFrom rather than
			// the copy constructor used above.
			dmUtilities.AddAllItemsFrom(ElementalResists, perk.ElementalResists);
			dmUtilities.AddAllItemsFrom(this.RecurringDamage, perk.RecurringDamage);

			this.strDamagePerTurn = perk.strDamagePerTurn;
			this.strHealingPerTurn = perk.strHealingPerTurn;

			this.strStaminaPerTurn = perk.strStaminaPerTurn;
			this.strManaPerTurn = perk.strManaPerTurn;

			this.onkill_restore_health = perk.onkill_restore_health;
			this.onkill_restore_stam = perk.onkill_restore_stam;
			this.onkill_restore_mana = perk.onkill_restore_mana;

			this.onhit_vamp_health = perk.onhit_vamp_health;
			this.onhit_vamp_mana = perk.onhit_vamp_mana;
			this.onhit_vamp_stam = perk.onhit_vamp_stam;
			this.onhit_gain_ire = perk.onhit_gain_ire;

			dmUtilities.AddAllItemsFrom(procsOnTakeDamage, perk.procsOnTakeDamage);
			dmUtilities.AddAllItemsFrom(procsOnSuccessfulHit, perk.procsOnSuccessfulHit);

			this.vPowerIconIndex = perk.vPowerIconIndex;
			this.strPowerOnIconDrag = perk.strPowerOnIconDrag;
			this.bPassive = perk.bPassive;

			this.bMakeChampionGlow = perk.bMakeChampionGlow;

			// make deep copies
			this.strPowerModfiers = new List<string>();
			dmUtilities.AddAllItemsFrom(strPowerModfiers, perk.strPowerModfiers);

			this.iRequiredLevel = perk.iRequiredLevel;

			// The base copy runs last, after every perk field is set.
			base.InitFromArchetype(_arc);
		}

		/// <summary>
		/// Walks every entry of the definition, lowercasing each key. Prefix and substring tests
		/// run first, so keys such as proficiency1 or power2 can repeat and each adds to a
		/// collection; only keys matching none of them reach the exact-name switch. Every branch
		/// ends with def.Advance(), and a new branch must do the same.
		/// </summary>
		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null;
			string val = null;

			def.ResetCounter();

			while (def.GetKeyAndValue(ref key, ref val))
			{
				// Lowercasing makes every key test case-insensitive; values are lowercased only
				// where a branch does so explicitly.
				key = key.ToLowerInvariant();
				// Contains rather than a prefix, so any key holding modifypower anywhere is caught
				// here before the power prefix test below.
				if (key.Contains("modifypower"))
				{
					if (this.strPowerModfiers == null)
						this.strPowerModfiers = new List<string>();

					this.strPowerModfiers.Add(val);
					def.Advance();
				}
				else if (key.Length >= 11 && key.Substring(0, 11) == "proficiency")
				{
					// The item info value is cast to int and then to ulong and OR'd in, so several
					// proficiency entries accumulate bits instead of replacing each other.
					ulong profGained = (ulong)(int)dmUtilities.GetItemInfoFromString(val.ToLowerInvariant());
					this.proficienciesGranted |= profGained;

					def.Advance();
				}
				else if (key.Length >= 12 && key.Substring(0, 12) == "classfeature")
				{
					// OR'd like proficiencies, so repeated classfeature entries combine.
					this.classFeaturesGranted |= (int)dmUtilities.GetClassAbilityFromString(val);

					def.Advance();
				}
				else if (key.Length >= 5 && key.Substring(0, 5) == "power")
				{
					this.strGrantedPowers.Add(val);

					def.Advance();
				}
				else if (key.Length >= 12 && key.Substring(0, 12) == "statuseffect")
				{
					// Splits on spaces and commas: "poison 50" stores poison with 50, while a lone
					// "poison" stores 100. A second entry for the same effect name throws from
					// Dictionary.Add.
					char[] seperators = { ' ', ',' };
					string[] statusEffectValues = val.Split(seperators);
					if (statusEffectValues.Length == 1)
						statusEffectsAppliedOnCreaturesWeHit.Add(statusEffectValues[0], 100);
					else
						statusEffectsAppliedOnCreaturesWeHit.Add(statusEffectValues[0], dmUtilities.GetIntValue(statusEffectValues[1]));

					def.Advance();
				}
				else if (key.Length >= 12 && key.Substring(0, 11) == "damagedealt")
				{
					this.DamageDealtModifiers.Add(new dmDamageModifier(val.ToLowerInvariant()));
					def.Advance();
				}
				else if (key.Length >= 12 && key.Substring(0, 11) == "damagetaken" && key != "damagetakenmod")
				{
					this.DamageTakenModifiers.Add(new dmDamageModifier(val.ToLowerInvariant()));
					def.Advance();
				}
				else if (key.Length >= 6 && key.Substring(0, 6) == "resist")
				{
					this.ElementalResists.Add(new dmDamageModifier(val.ToLowerInvariant()));
					def.Advance();
				}
				else if (key.Length >= 15 && key.Substring(0, 15) == "recurringdamage")
				{
					this.RecurringDamage.Add(new dmDamageModifier(val.ToLowerInvariant()));
					def.Advance();
				}
				else

				if (key.Length >= 11 && key.Substring(0, 11) == "proc_on_hit")
				{
					// Expects "script,chance,description"; fewer than three parts throws
					// IndexOutOfRangeException, and a description containing a comma is cut at
					// that comma.
					string[] ary = val.Split(',');

					Proc proc = default(Proc);
					proc.strScriptToRun = ary[0].ToLowerInvariant();
					proc.fChanceToProc = dmUtilities.GetFloatValue(ary[1]);
					proc.strProcDescription = ary[2];

					procsOnSuccessfulHit.Add(proc);
					def.Advance();
				}
				else if (key.Length >= 19 && key.Substring(0, 19) == "proc_on_take_damage")
				{
					string[] ary = val.Split(',');

					Proc proc = default(Proc);
					proc.strScriptToRun = ary[0].ToLowerInvariant();
					proc.fChanceToProc = dmUtilities.GetFloatValue(ary[1]);
					proc.strProcDescription = ary[2];

					procsOnTakeDamage.Add(proc);
					def.Advance();
				}
				else
				{
					// Exact keys; unknown keys fall through silently and are skipped by the
					// Advance below. Most cases overwrite, so the last entry wins, but hitmod,
					// critmod and the per-type hit keys add up: hitmod 0.1 and meleehitmod 0.05
					// give fChangeMeleeHit 0.15.
					switch (key)
					{
						// perkname and name are aliases, as are description and perkdescription,
						// stamperturn and staminaperturn, and onhit_vamp_stam and
						// onhit_vamp_stamina.
						case "perkname":
							this.Name = val;
							break;
						case "name":
							this.Name = val;
							break;

						case "description":
							this.strDescription = val;
							break;

						case "perkdescription":
							this.strDescription = val;
							break;

						case "specialeffectdescription":
							this.strSpecialEffectDescription = val;
							break;

						case "secondary_ranged":
							this.strNumSecondaryRangedAttacks = val;
							break;
						case "secondary_melee":
							this.strNumSecondaryMeleeAttacks = val;
							break;

						case "react_takedamagemelee":
							this.script_reactToMeleeDamage = val.ToLowerInvariant();
							break;
						case "react_blockattack":
							this.script_reactToBlockAttack = val.ToLowerInvariant();
							break;
						case "react_dodgeattack":
							this.script_reactToDodgeAttack = val.ToLowerInvariant();
							break;
						case "react_parryattack":
							this.script_reactToParryAttack = val.ToLowerInvariant();
							break;
						case "react_soakattack":
							this.script_reactToSoakAttack = val.ToLowerInvariant();
							break;
						case "react_takehit":
							this.script_reactToTakeHit = val.ToLowerInvariant();
							break;
						case "react_killtarget":
							this.script_killTarget = val.ToLowerInvariant();
							break;
						case "evaluate_takehit":
							this.script_evaluateTakeHit = val.ToLowerInvariant();
							break;

						case "preventforcedmove":
							fPreventForcedMovePercent = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onkill_restore_health":
							this.onkill_restore_health = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onkill_restore_stam":
							this.onkill_restore_stam = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onkill_restore_mana":
							this.onkill_restore_mana = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onhit_vamp_health":
							this.onhit_vamp_health = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onhit_vamp_mana":
							this.onhit_vamp_mana = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onhit_vamp_stam":
							this.onhit_vamp_stam = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onhit_vamp_stamina":
							this.onhit_vamp_stam = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "onhit_gain_ire":
							this.onhit_gain_ire = dmUtilities.GetIntValue(val.ToLowerInvariant());
							break;

						case "str":
							this.statModifiers[(int)CharacterStat.STRENGTH] = dmUtilities.GetIntValue(val.ToLowerInvariant());
							break;
						case "sci":
							this.statModifiers[(int)CharacterStat.SCIENCE] = dmUtilities.GetIntValue(val.ToLowerInvariant());
							break;
						case "skl":
							this.statModifiers[(int)CharacterStat.SKILL] = dmUtilities.GetIntValue(val.ToLowerInvariant());
							break;
						case "foom":
							this.statModifiers[(int)CharacterStat.FOOM] = dmUtilities.GetIntValue(val.ToLowerInvariant());
							break;

						case "base_armor":
							this.iAddBaseArmor = dmUtilities.GetIntValue(val);
							break;
						case "base_spellpower":
							this.iAddBaseSpellpower = dmUtilities.GetIntValue(val);
							break;
						case "base_health":
							this.iAddBaseHealth = dmUtilities.GetIntValue(val);
							break;
						case "base_crit":
							this.iAddBaseCrit = dmUtilities.GetIntValue(val);
							break;

						case "base_defeatarmor":
							this.iAddBase_DefeatArmor = dmUtilities.GetIntValue(val);
							break;
						case "base_defeatblock":
							this.iAddBase_DefeatBlock = dmUtilities.GetIntValue(val);
							break;
						case "base_defeatparry":
							this.iAddBase_DefeatParry = dmUtilities.GetIntValue(val);
							break;

						case "blockmod":
							this.fChangeBlock = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "parrymod":
							this.fChangeParry = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "dodgemod":
							this.fChangeDodge = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "armormod":
							this.fChangeArmor = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "hitmod":
							this.fChangeMeleeHit += dmUtilities.GetFloatValue(val.ToLowerInvariant());
							this.fChangeRangedHit += dmUtilities.GetFloatValue(val.ToLowerInvariant());
							this.fChangeSpellHit += dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "critmod":
							this.fChangeCrit += dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "defeatarmor":
							this.fChangeDefeatArmor = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "defeatblock":
							this.fChangeDefeatBlock = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "defeatparry":
							this.fChangeDefeatParry = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "meleehitmod":
							this.fChangeMeleeHit += dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;
						case "rangedhitmod":
							this.fChangeRangedHit += dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;
						case "spellhitmod":
							this.fChangeSpellHit += dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "damagemod":
							this.fUniversalDamageModifier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "damagetakenmod":
							this.fUniversalDamageTakenModifier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "moneymod":
							this.fMoneyDropModifier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "sightmod":
							this.fSightModifier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "gadgetmod":
							this.fGadgetModifier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "pickableatcreation":
							this.bPickableAtCreation = dmUtilities.ParseBoolean(val.ToLowerInvariant());
							break;

						case "pickableatlevelup":
							this.bPickableDuringLevelUp = dmUtilities.ParseBoolean(val.ToLowerInvariant());
							break;

						case "apmodifier":
							this.strAPPerTurnModifier = val.ToLowerInvariant();
							break;
						case "apmultiplier":
							this.fAPPerTurnMultiplier = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;

						case "preventmove":
							this.bPreventMovement = dmUtilities.ParseBoolean(val.ToLowerInvariant());
							break;

						case "preventaction":
							this.bPreventAction = dmUtilities.ParseBoolean(val.ToLowerInvariant());
							break;

						case "blindness":
							this.bCausesBlindness = dmUtilities.ParseBoolean(val.ToLowerInvariant());
							break;

						case "xpbonus":
							this.fXPBonus = dmUtilities.GetFloatValue(val.ToLowerInvariant());
							break;
						case "benefits":
							this.strPerkBenefits = val;
							break;
						case "drawbacks":
							this.strPerkDrawbacks = val;
							break;
						case "flavor":
							this.strPerkFlavor = val;
							break;

						case "damageperturn":
							// Throwing here aborts the whole build of this perk, so any definition
							// still using the key fails to load.
							throw new Exception("DamagePerTurn is obsolete, use per-attribute DamagePerTurn entries instead'" + val.ToLowerInvariant() + "'");
						case "stamperturn":
							this.strStaminaPerTurn = val.ToLowerInvariant();
							break;
						case "staminaperturn":
							this.strStaminaPerTurn = val.ToLowerInvariant();
							break;
						case "manaperturn":
							this.strManaPerTurn = val.ToLowerInvariant();
							break;
						case "healperturn":
							this.strHealingPerTurn = val.ToLowerInvariant();
							break;

						case "icon":
							{
								string[] ary = val.Split(',');

								// Both parts are required; an icon value without a comma throws
								// IndexOutOfRangeException.
								vPowerIconIndex = new Vector2(dmUtilities.GetIntValue(ary[0]), dmUtilities.GetIntValue(ary[1]));

								break;
							}
						case "passive":
							bPassive = dmUtilities.ParseBoolean(val);
							break;

						case "grantedpower":
							strPowerOnIconDrag = val.ToLowerInvariant();
							break;

						case "championglow":
							bMakeChampionGlow = dmUtilities.ParseBoolean(val);
							break;

						case "requiredlevel":
							iRequiredLevel = dmUtilities.GetIntValue(val);
							break;
					}
					def.Advance();
				}
			}

			// The base builder runs only after the perk's own pass over the entries has finished.
			base.BuildFromEntityDef(def);
		}

		/// <summary>
		/// Hit values scale by their fraction, truncated toward zero: melee hit 7 with 0.1 gives 7
		/// + (int)0.7 = 7. Defeat values get the flat bonus first, and the percentage then applies
		/// to that sum: defeat block 10, flat 5, change 0.2 gives 15 + 3 = 18. iCritRange is passed
		/// through unchanged.
		/// </summary>
		public virtual void GetAttackRollModifiers(ref int iMeleeHit, ref int iRangedHit, ref int iSpellHit, ref int iDefeatBlock, ref int iDefeatParry, ref int iDefeatArmor, ref int iCritRange)
		{
			iMeleeHit = iMeleeHit + (int)(iMeleeHit * this.fChangeMeleeHit);
			iRangedHit = iRangedHit + (int)(iRangedHit * this.fChangeRangedHit);
			iSpellHit = iSpellHit + (int)(iSpellHit * this.fChangeSpellHit);

			iDefeatBlock = iDefeatBlock + iAddBase_DefeatBlock;
			iDefeatArmor = iDefeatArmor + iAddBase_DefeatArmor;
			iDefeatParry = iDefeatParry + iAddBase_DefeatParry;

			iDefeatBlock = iDefeatBlock + (int)(iDefeatBlock * this.fChangeDefeatBlock);
			iDefeatParry = iDefeatParry + (int)(iDefeatParry * this.fChangeDefeatParry);
			iDefeatArmor = iDefeatArmor + (int)(iDefeatArmor * this.fChangeDefeatArmor);
		}

		/// <summary>
		/// Applies every dealt modifier whose damage type flag shares a bit with damageType, in
		/// list order. Each multiplier scales the running total, so order matters: 10 damage with
		/// ×0.5 plus "2" gives 17, and a second ×0.5 then gives 25.
		/// </summary>
		public void AffectDamageDealt(ref int originalDamage, DamageTypes damageType)
		{
			foreach (dmDamageModifier ddm in this.DamageDealtModifiers)
			{
				if ((ddm.damageTypeFlag & damageType) != 0)
				{
					this.ApplyDamageModifier(ref originalDamage, ddm);
				}
			}
		}

		/// <summary>
		/// Runs the matching taken modifiers in list order and reports the difference: 20 damage
		/// with a multiplier of -0.25 returns 15 and sets iReduced to 5. If modifiers raise the
		/// damage, iReduced goes negative. iAbsorbed is left untouched.
		/// </summary>
		public virtual int AffectDamageTaken(DamageData dd, ref int iAbsorbed, ref int iReduced)
		{
			int newDamage = dd.iAmountOfDamage;

			foreach (dmDamageModifier ddm in this.DamageTakenModifiers)
			{
				if ((ddm.damageTypeFlag & dd.typeOfDamage) != 0)
				{
					this.ApplyDamageModifier(ref newDamage, ddm);
				}
			}

			iReduced = dd.iAmountOfDamage - newDamage;
			return newDamage;
		}

		/// <summary>
		/// A multiplier within 0.0001 of zero is ignored. The added amount is always parsed with
		/// GetIntValue, unlike AddDamageDataToWeaponAttack, which rolls it. The multiplier uses the
		/// incoming value, so 10 with 0.5 and "3" becomes 10 + 5 + 3 = 18.
		/// </summary>
		public void ApplyDamageModifier(ref int originalDamage, dmDamageModifier modifier)
		{
			int newDamage = originalDamage;

			if (Math.Abs(modifier.fDamageMultiplier) > 0.0001f)
			{
				newDamage += (int)(originalDamage * modifier.fDamageMultiplier);
			}

			newDamage += dmUtilities.GetIntValue(modifier.strAddedDamage);

			originalDamage = newDamage;
		}

		/// <summary>
		/// Adds one extra DamageData per dealt modifier that has an added-damage string, each
		/// rolled with RollDice and then scaled by the modifier's multiplier: a roll of 6 with 0.5
		/// adds an entry of 9. Modifiers with only a multiplier add nothing here; AffectDamageDealt
		/// handles them.
		/// </summary>
		public void AddDamageDataToWeaponAttack(dmWeapon weapon, ref List<DamageData> ddata)
		{
			foreach (dmDamageModifier ddm in this.DamageDealtModifiers)
			{
				if (ddm.strAddedDamage != null && ddm.strAddedDamage != "")
				{
					int newDamage = dmUtilities.RollDice(ddm.strAddedDamage);
					newDamage += (int)(newDamage * ddm.fDamageMultiplier);

					DamageData add = new DamageData(newDamage, ddm.damageTypeFlag);
					ddata.Add(add);
				}
			}
		}

		/// <summary>
		/// bPreventAction blocks both movement and attacks, while bPreventMovement blocks only
		/// movement.
		/// </summary>
		public bool AllowMovement()
		{
			if (this.bPreventAction || this.bPreventMovement)
				return false;
			else
				return true;
		}

		public bool AllowAttack()
		{
			if (bPreventAction)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Each call parses the stored string again, so changing the string takes effect on the
		/// next call.
		/// </summary>
		public int GetStaminaPerTurn()
		{
			return dmUtilities.GetIntValue(strStaminaPerTurn);
		}
		public int GetManaPerTurn()
		{
			return dmUtilities.GetIntValue(strManaPerTurn);
		}

		public int GetHealingPerTurn()
		{
			return dmUtilities.GetIntValue(strHealingPerTurn);
		}

		public int GetDamagePerTurn()
		{
			return dmUtilities.GetIntValue(strDamagePerTurn);
		}

		/// <summary>
		/// The name replaces strName, but the description is appended to whatever the caller passed
		/// in. The null checks skip only null, so a benefits or drawbacks string left empty still
		/// adds its ^ code and blank lines.
		/// </summary>
		public override void GetNameAndDescription(ref string strName, ref string _strDescription)
		{
			// name first
			strName = this.Name;

			if (this.strPerkBenefits != null)
				_strDescription += "^5" + strPerkBenefits + "\n \n ";

			if (this.strPerkDrawbacks != null)
				_strDescription += "^1" + strPerkDrawbacks + "\n \n ";

			_strDescription += "^7" + strDescription;
		}

		/// <summary>
		/// Writes lines at strDataStrings[idx] and advances idx, so the caller can keep filling the
		/// same array afterwards. Nothing checks the array length, so the caller must leave room
		/// for every line, or IndexOutOfRangeException is thrown. Lines appear in a fixed order:
		/// damage dealt, damage taken, resists, description, stats, then the remaining effects.
		/// </summary>
		public virtual void GetModifierStrings(ref string[] strDataStrings, ref int idx)
		{
			for (int i = 0; i < this.DamageDealtModifiers.Count; i++)
			{
				dmDamageModifier ddm = this.DamageDealtModifiers[i];
				// The returned text carries an [s1] placeholder that the lines below replace with
				// the amount or the percentage.
				string damageTypeString = dmUtilities.GetDamageColorString(ddm.damageTypeFlag, true);
				damageTypeString += " damage";
				string str = ddm.strAddedDamage;
				// An added-damage string of "0" is skipped, as are null and empty strings.
				if (str != null && str != "" && str != "0")
					strDataStrings[idx++] = "Add " + damageTypeString.Replace("[s1]", str) + "^7";

				string multiplierString = "";
				if (ddm.fDamageMultiplier != 0f)
				{
					// Percentages are truncated: a multiplier of 0.5 shows as +50%, and a negative
					// one keeps its minus sign from the integer itself.
					int mult = (int)(ddm.fDamageMultiplier * 100f);
					if (mult > 0)
					{
						multiplierString = "+" + mult + "%";

					}
					else
					{
						multiplierString = mult + "%";
					}

					strDataStrings[idx] = "Ż ΅ " + damageTypeString.Replace("[s1]", multiplierString) + "^7";
					idx++;
				}
			}


			for (int i = 0; i < this.DamageTakenModifiers.Count; i++)
			{
				dmDamageModifier ddm = this.DamageTakenModifiers[i];
				string damageTypeString = dmUtilities.GetDamageColorString(ddm.damageTypeFlag, true);

				damageTypeString += " Ż ΅ ^7";

				string str = ddm.strAddedDamage;
				if (str != null && str != "" && str != "0")
					strDataStrings[idx++] = damageTypeString.Replace("[s1]", str) + "^7";

				if (ddm.fDamageMultiplier != 0f)
				{
					int mult = (int)(ddm.fDamageMultiplier * 100f);
					// Positive and negative multipliers get different wording; the negative case
					// shows the absolute percentage.
					if (mult > 0)
						strDataStrings[idx] = "Ş Š ϯ Ģ ɢ ǳ " + damageTypeString.Replace("[s1]", mult.ToString() + "% Տ ̾ ");
					else
						strDataStrings[idx] = "Ignore " + damageTypeString.Replace("[s1]", Math.Abs(mult).ToString() + "% ${char9}");
					idx++;
				}
			}
			for (int i = 0; i < this.ElementalResists.Count; i++)
			{
				dmDamageModifier ddm = this.ElementalResists[i];
				string damageTypeString = dmUtilities.GetDamageColorString(ddm.damageTypeFlag, true);
				string str = ddm.strAddedDamage;
				if (str != null && str != "" && str != "0")
					strDataStrings[idx++] = damageTypeString.Replace("[s1]", str) + "^7";

				if (ddm.fDamageMultiplier != 0f)
				{
					int mult = (int)(ddm.fDamageMultiplier * 100f);
					strDataStrings[idx] = damageTypeString.Replace("[s1]", mult.ToString()) + " Ҭ ң ^7";

					idx++;
				}
			}

			if (this.strDescription != null && this.strDescription != "")
				strDataStrings[idx++] = this.strDescription;

			// Positive stats get a ^5 prefix and a plus sign, negative ones ^1 and a minus sign
			// with the absolute value, matching the codes GetNameAndDescription uses for benefits
			// and drawbacks.
			for (int i = 0; i < (int)CharacterStat.NUM_STATS; i++)
			{
				if (this.statModifiers[i] != 0)
				{
					if (statModifiers[i] > 0)
						strDataStrings[idx++] = "^5+" + statModifiers[i] + " " + dmUtilities.GetStatName((CharacterStat)i) + "^7";
					else
						strDataStrings[idx++] = "^1-" + Math.Abs(statModifiers[i]) + " " + dmUtilities.GetStatName((CharacterStat)i) + "^7";
				}
			}

			if (this.strAPPerTurnModifier != null && this.strAPPerTurnModifier != "")
			{
				// A positive modifier shows the stored string as written, and a negative one shows
				// the parsed value with its sign removed.
				int apMod = dmUtilities.GetIntValue(strAPPerTurnModifier);
				if (apMod > 0)
					strDataStrings[idx++] = "Ф ȅ ^5" + strAPPerTurnModifier + "";
				else
					strDataStrings[idx++] = "Ф ȅ ^3" + (apMod * -1) + "";
			}
			if (this.fAPPerTurnMultiplier != 0.0f)
				strDataStrings[idx++] = this.fAPPerTurnMultiplier.ToString() + "";

			// Read through the virtual getters, so a subclass that overrides them changes what is
			// displayed here as well.
			int baseArmoritem = this.GetAdditionalBaseArmor();
			if (baseArmoritem != 0)
			{
				if (baseArmoritem > 0)
					strDataStrings[idx++] = baseArmoritem + "";
				else
					strDataStrings[idx++] = baseArmoritem + "";

			}

			int baseHealthitem = this.GetAdditionalBaseHealth();
			if (baseHealthitem != 0)
			{
				strDataStrings[idx++] = baseHealthitem + " health";
			}

			int baseSpellpoweritem = this.GetAdditionalBaseSpellpower();
			if (baseSpellpoweritem != 0)
			{
				if (baseSpellpoweritem > 0)
					strDataStrings[idx++] = baseSpellpoweritem + " \u0600 ա ț ѷ ";
				else
					strDataStrings[idx++] = baseSpellpoweritem + " \u0600 ա ǫ Ƅ ";
			}

			if (iAddBase_DefeatArmor != 0)
				strDataStrings[idx++] = iAddBase_DefeatArmor + "";

			if (iAddBase_DefeatBlock != 0)
				strDataStrings[idx++] = iAddBase_DefeatBlock + " Ҍ ܣ ֕ ӌ ";

			if (iAddBase_DefeatParry != 0)
				strDataStrings[idx++] = iAddBase_DefeatParry + "";

			if (iAddBaseCrit != 0)
				strDataStrings[idx++] = iAddBaseCrit + "% Ս Ǵ ";

			if (fChangeDefeatArmor != 0)
				strDataStrings[idx++] = GetStringForModStat(fChangeDefeatArmor, "");

			if (fChangeDefeatBlock != 0)
				strDataStrings[idx++] = GetStringForModStat(fChangeDefeatBlock, " Ҍ ܣ ֕ ӌ ");

			if (fChangeDefeatParry != 0)
				strDataStrings[idx++] = GetStringForModStat(fChangeDefeatParry, "");

			if (fChangeDodge != 0)
				strDataStrings[idx++] = GetStringForModStat(fChangeDodge, " ф \u09CA ঁ ");

			if (fChangeBlock != 0)
				strDataStrings[idx++] = GetStringForModStat(fChangeBlock, " ф ֕ ӌ ");

			if (fChangeParry != 0)
				strDataStrings[idx++] = GetStringForModStat(fChangeParry, " ф ҷ ս ");

			if (fChangeCrit != 0)
				strDataStrings[idx++] = GetStringForModStat(fChangeCrit, "");

			if (this.onhit_gain_ire != 0)
			{
				if (this.onhit_gain_ire > 0)
					strDataStrings[idx++] = "Ф ȅ " + onhit_gain_ire + "";
				else
					strDataStrings[idx++] = "ͅ ə " + Math.Abs(onhit_gain_ire) + "";
			}

			if (this.onhit_vamp_health != 0)
			{
				if (this.onhit_vamp_health > 0)
					strDataStrings[idx++] = "ि Ӝ " + (int)(this.onhit_vamp_health * 100f) + "";
				else
					strDataStrings[idx++] = "" + (int)(this.onhit_vamp_health * -100f) + "";
			}

			if (this.onhit_vamp_mana != 0)
			{
				if (this.onhit_vamp_mana > 0)
					strDataStrings[idx++] = "ि Ӝ " + (int)(this.onhit_vamp_mana * 100f) + "% Β \u0600 Ș ۲ Ż ΅ ";
				else
					strDataStrings[idx++] = "ͅ ə \u0600 Ș ݶ Ń " + (int)(this.onhit_vamp_mana * -100f) + "% ॹ ѷ ۲ Ż ΅ ";
			}

			if (this.onhit_vamp_stam != 0)
			{
				if (this.onhit_vamp_stam > 0)
					strDataStrings[idx++] = "ि Ӝ " + (int)(this.onhit_vamp_stam * 100f) + "% Β ߭ Ș ۲ Ż ΅ ";
				else
					strDataStrings[idx++] = "ͅ ə ۲ ߭ Ș ݶ Ń " + (int)(this.onhit_vamp_stam * -100f) + "% ॹ ѷ ۲ Ż ΅ ";
			}

			if (this.onkill_restore_health != 0.0f)
			{
				float displayHealth = this.onkill_restore_health * 100f;

				if (this.onkill_restore_health > 0f)
					strDataStrings[idx++] = "\u05F9 \u06DD " + (int)displayHealth + "";
				else
					strDataStrings[idx++] = "" + (int)(displayHealth * -1.0f) + "";
			}
			if (this.onkill_restore_stam != 0.0f)
			{
				float displayStam = this.onkill_restore_stam * 100f;

				if (this.onkill_restore_stam > 0f)
					strDataStrings[idx++] = "ш ̼ " + (int)displayStam + "% Փ ́ ߭ Ș ੰ Ǵ զ Ա ੱ ";
				else
					strDataStrings[idx++] = "ͅ ə ۲ ߭ Ș ݶ Ń " + (int)(displayStam * -1.0f) + "% Փ ́ ߭ Ș ੰ Ǵ զ Ա ੱ ";

			}
			if (this.onkill_restore_mana != 0.0f)
			{
				float displayMana = this.onkill_restore_mana * 100f;

				if (this.onkill_restore_mana > 0f)
					strDataStrings[idx++] = "ш ̼ " + (int)displayMana + "% Փ ́ \u0600 Ș ੰ Ǵ զ Ա ੱ ";
				else
					strDataStrings[idx++] = "ͅ ə \u0600 Ș ݶ Ń " + (int)(displayMana * -1.0f) + "% Փ ́ \u0600 Ș ੰ Ǵ զ Ա ੱ ";
			}

			if (this.strHealingPerTurn != null && this.strHealingPerTurn != "")
			{
				int healMod = dmUtilities.GetIntValue(strHealingPerTurn);
				if (healMod > 0)
					strDataStrings[idx++] = "ш ̼ " + healMod + "";
				else if (healMod < 0)
					strDataStrings[idx++] = "ͅ ə " + (healMod * -1) + "";
			}

			if (this.strStaminaPerTurn != null && this.strStaminaPerTurn != "")
			{
				int staminaMod = dmUtilities.GetIntValue(strStaminaPerTurn);
				if (staminaMod > 0)
					strDataStrings[idx++] = "ш ̼ " + staminaMod + " ב ˻ ɻ ߭ Ș ";
				else if (staminaMod < 0)
					strDataStrings[idx++] = "ͅ ə " + (staminaMod * -1) + " ב ˻ ɻ ߭ Ș ";
			}

			if (this.strManaPerTurn != null && this.strManaPerTurn != "")
			{
				int manaMod = dmUtilities.GetIntValue(strManaPerTurn);
				if (manaMod > 0)
					strDataStrings[idx++] = "ш ̼ " + manaMod + " ב ˻ ɻ \u0600 Ș ";
				else if (manaMod < 0)
					strDataStrings[idx++] = "ͅ ə " + (manaMod * -1) + " ב ˻ ɻ \u0600 Ș ";
			}

			if (strSpecialEffectDescription != null && strSpecialEffectDescription != "")
				strDataStrings[idx++] = "^7" + strSpecialEffectDescription + "^7";

			foreach (string str in this.strGrantedPowers)
			{
				// Each granted power name is looked up as a game archetype and cast to
				// dmSpecialPower; a name that doesn't resolve to one throws here.
				dmSpecialPower dmPower = (dmSpecialPower)dmUtilities.theGame.GetGenerationDataArchetype(str);
				strDataStrings[idx++] = "Â® " + dmPower.strPowerName + "^7";
			}

			// Take-damage procs are listed before on-hit procs, one line per proc showing its
			// description.
			foreach (dmObject.Proc proc in this.procsOnTakeDamage)
			{
				strDataStrings[idx++] = proc.strProcDescription;
			}

			foreach (dmObject.Proc proc in this.procsOnSuccessfulHit)
			{
				strDataStrings[idx++] = proc.strProcDescription;
			}

		}

		/// <summary>
		/// Truncates fValue × 100 toward zero and prefixes a plus sign only above zero: 0.25 gives
		/// "+25% " followed by strType, -0.5 gives "-50%", and 0.004 gives "0%".
		/// </summary>
		private string GetStringForModStat(float fValue, string strType)
		{
			string strBlock = null;
			int iPercent = (int)(fValue * 100f);
			if (iPercent > 0)
				strBlock = "+" + iPercent + "%";
			else
				strBlock = iPercent + "%";
			strBlock += " " + strType;
			return strBlock;
		}

		/// <summary>
		/// Virtual so a subclass can compute the value; GetModifierStrings reads armor, spellpower
		/// and health through these getters rather than the fields.
		/// </summary>
		public virtual int GetAdditionalBaseArmor()
		{
			return this.iAddBaseArmor;
		}

		public virtual int GetAdditionalBaseSpellpower()
		{
			return this.iAddBaseSpellpower;
		}

		public virtual int GetAdditionalBaseHealth()
		{
			return this.iAddBaseHealth;
		}

		/// <summary>
		/// Only the required level is checked. The reason string is reset to empty on every call
		/// and is set only when the check fails; with iRequiredLevel 5, a level 4 creature fails
		/// and a level 5 creature passes.
		/// </summary>
		public bool PrerequisitesMet(dmCreature challenger, ref string strNotAvailableReason)
		{
			strNotAvailableReason = "";
			bool retVal = true;

			// do this first
			if (challenger.iLevel < this.iRequiredLevel)
			{
				strNotAvailableReason = "^1৽ ࢫ ݶ ޣ " + this.iRequiredLevel;
				retVal = false;
			}

			return retVal;
		}

	}
}
