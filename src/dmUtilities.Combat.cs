/*
 * Resolves attacks between actors and handles the world actions around them: forced movement, area
 * queries, and placing encounters and traps. MeleeAttack, RangedAttack and AttackFunction all go
 * through ResolveAttack. ResolveAttack sets facing, sound and visuals, then either runs
 * CreatureVsCreatureAttack or puts rolled damage straight onto a non-creature target.
 * CreatureVsCreatureAttack rolls hit and defences and fills a dmAttackRecord through
 * RollAttackDamage. It runs the dmscript_ and dmproc_ reaction methods found by reflection on
 * dmSpecialPower, and delivers the record at once or leaves it to the projectile particle. Every
 * helper works on the shared theGame and its current level, and attack helpers use up counters on
 * the attacker such as iSecondaryMeleeAttacks and iBonusDamageToNextAttack.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public static partial class dmUtilities
    {
        #region Combat

        /// <summary>
        /// Melee swing of attacker at defender. Creatures go through the full attack roll; anything
        /// else that can be hit (doors, barrels) just takes the rolled damage. True when it hit.
        /// </summary>
        public static bool MeleeAttack(dmActor attacker, dmActor defender, dmGame game, dmSpecialPower power = null, dmWeapon weapon = null)
        {
            // The first swing always starts at the attacker's own tile. Its result seeds bHit, so
            // MeleeAttack returns true if any swing in the chain connected.
            bool bHit = ResolveAttack(DamageTypes.DMG_MELEE, attacker, defender, game, power, weapon, attacker.Location);
            dmCreature c = attacker as dmCreature;
            // Perk-granted secondary attacks follow the first swing, once per round.
            while (c != null && c.iSecondaryMeleeAttacks > 0 && !defender.bRemove && !defender.bKilledAndNeedToHandleDeadEvent)
            {
                // The counter is decremented before each extra swing, so every extra swing spends
                // one charge even if it misses. The loop ends early once the defender is removed
                // or marked killed, so no swing lands on a corpse.
                c.iSecondaryMeleeAttacks--;
                // The OR keeps a single hit from any swing enough to make the whole call report
                // true.
                bHit |= ResolveAttack(DamageTypes.DMG_MELEE, attacker, defender, game, power, weapon, attacker.Location);
            }
            return bHit;
        }

        /// <summary>
        /// This is the ranged twin of MeleeAttack. Each extra shot goes back through ResolveAttack,
        /// so it launches its own projectile, and a hit's record rides on that projectile.
        /// </summary>
        public static bool RangedAttack(dmActor attacker, dmActor defender, dmGame game, dmSpecialPower power = null, dmWeapon weapon = null)
        {
            bool bHit = ResolveAttack(DamageTypes.DMG_RANGED, attacker, defender, game, power, weapon, attacker.Location);
            dmCreature c = attacker as dmCreature;
            while (c != null && c.iSecondaryRangedAttacks > 0 && !defender.bRemove && !defender.bKilledAndNeedToHandleDeadEvent)
            {
                // Extra shots spend iSecondaryRangedAttacks, a counter separate from the melee
                // one. Using one kind of attack never drains the other.
                c.iSecondaryRangedAttacks--;
                bHit |= ResolveAttack(DamageTypes.DMG_RANGED, attacker, defender, game, power, weapon, attacker.Location);
            }
            return bHit;
        }

        /// <summary>
        /// Attack of a kind (0 melee, 1 ranged, other spell) launched from vOrigin, e.g. a
        /// projectile deflected off a shield.
        /// </summary>
        public static void AttackFunction(int iKind, dmCreature attacker, dmActor defender, dmGame game, dmSpecialPower power, dmItem weapon, Vector2 vOrigin)
        {
            // Any kind other than 0 or 1 counts as a spell, so 2, 7 and -1 all resolve as
            // DMG_SPELL.
            DamageTypes type = iKind == 0 ? DamageTypes.DMG_MELEE : iKind == 1 ? DamageTypes.DMG_RANGED : DamageTypes.DMG_SPELL;
            // The `as` cast turns a non-weapon item into null, and the attack then falls back to
            // natural attacks. vOrigin is where a ranged projectile starts, not the attacker's
            // tile. The hit result is discarded.
            ResolveAttack(type, attacker, defender, game, power, weapon as dmWeapon, vOrigin);
        }

        private static bool ResolveAttack(DamageTypes type, dmActor attacker, dmActor defender, dmGame game, dmSpecialPower power, dmWeapon weapon, Vector2 vOrigin)
        {
            // Either side missing means no attack, no sound and no visuals.
            if (attacker == null || defender == null) return false;
            // Facing changes only when the two are in different columns. A strictly vertical
            // attack leaves the attacker facing as before.
            if (defender.Location.X != attacker.Location.X)
            {
                attacker.bFacingRight = defender.Location.X > attacker.Location.X;
            }
            dmCreature cAttacker = attacker as dmCreature;
            // A power with silent ranged attacks mutes the attack sound here and later keeps the
            // log and floating text quiet as well.
            bool bSilentShot = power != null && power.bSilentRangedAttacks;
            if (cAttacker != null && !bSilentShot)
            {
                string sfx = cAttacker.GetDefaultAttackSound();
                if (!string.IsNullOrEmpty(sfx)) dmAudio.PlayFX(sfx);
            }

            dmParticleEffect projectile = null;
            if (type == DamageTypes.DMG_RANGED)
            {
                // The projectile flies from vOrigin to the defender. It is kept so a creature hit
                // can hand its record to it instead of dealing damage on the spot.
                projectile = LaunchRangedVisual(attacker, (LocValue)vOrigin, defender.Location);
            }
            else if (type == DamageTypes.DMG_MELEE && cAttacker != null && !string.IsNullOrEmpty(cAttacker.strBasicAttackParticle))
            {
                // The melee swipe is only decoration. It never carries the record, so melee damage
                // is always delivered inside CreatureVsCreatureAttack.
                SpawnMeleeSwipe(game, cAttacker.strBasicAttackParticle, attacker.Location, defender.Location);
            }

            if (cAttacker != null && defender is dmCreature)
            {
                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = attacker;
                record.defenderActor = (dmCreature)defender;
                // A shot lands when its projectile arrives.
                bool bHit = CreatureVsCreatureAttack(cAttacker, (dmCreature)defender, record, projectile != null, weapon, power, type, null);
                // A hit with a projectile was rolled with bDeliverLater set, so the record holds
                // undelivered damage until the particle arrives. A miss never attaches anything.
                if (bHit && projectile != null) projectile.AddPayloadToDeliver(record);
                return bHit;
            }

            // Objects have no defences: the swing lands with its plain damage.
            List<DamageData> damages = RollAttackDamage(cAttacker, weapon, type, null, false);
            foreach (DamageData dd in damages)
            {
                // Damage on an object is applied at once, even for a ranged attack whose
                // projectile is still in flight.
                defender.TakeDamage(dd, attacker);
            }
            return damages.Count > 0;
        }

        /// <summary>
        /// The attack roll of one creature against another. The roll may miss, be dodged, blocked
        /// or parried (the defender's react scripts run then); a hit fills record.damageToDefender
        /// with the rolled damages (crits roll max), and the record is delivered now unless
        /// bDeliverLater (a particle carries it). True when the attack hit.
        /// </summary>
        public static bool CreatureVsCreatureAttack(dmCreature attacker, dmCreature defender, dmAttackRecord record, bool bDeliverLater,
            dmWeapon weapon = null, dmSpecialPower power = null, DamageTypes attackType = DamageTypes.DMG_MELEE, dmDamageModifier damageMod = null)
        {
            // The game comes from the shared theGame, because this public entry point takes no
            // game parameter.
            dmGame game = theGame;
            record.attackerActor = attacker;
            record.defenderActor = defender;
            record.attackType = attackType;
            record.attackerWeapon = weapon;
            // Callers may pass a record with no list, so a fresh list is made before anything
            // reads Count.
            if (record.damageToDefender == null) record.damageToDefender = new List<DamageData>();
            // Damage the caller put in the record beforehand is the attack's damage.
            bool bPresetDamage = record.damageToDefender.Count > 0 && damageMod == null;

            int iHit = 0, iDefeatBlock = 0, iDefeatParry = 0, iDefeatArmor = 0;
            // The creature fills hit and its defeat-block, defeat-parry and defeat-armor values
            // through the refs, all starting at zero.
            attacker.GetAttackRollModifiers(weapon, attackType, ref iHit, ref iDefeatBlock, ref iDefeatParry, ref iDefeatArmor);
            // The attack counts as a spell when DMG_SPELL is flagged. It also counts as one when a
            // damage modifier comes with no weapon and neither melee nor ranged is flagged.
            bool bSpell = (attackType & DamageTypes.DMG_SPELL) != 0 || (damageMod != null && weapon == null && (attackType & DamageTypes.DMG_MELEE) == 0 && (attackType & DamageTypes.DMG_RANGED) == 0);
            if (bSpell)
            {
                // A spell's hit is replaced by the spell hit from battle data, not added to the
                // weapon modifiers.
                iHit = attacker.GetBattleData().iSpellHit;
            }
            else if ((attackType & DamageTypes.DMG_RANGED) != 0)
            {
                // Ranged hit takes the larger of the roll modifier and the ranged bonus, then adds
                // the ranged weapon's own bonus. Worked numbers: modifier 10, ranged bonus 14,
                // weapon bonus 3 give max(10,14)+3 = 17.
                iHit = Math.Max(iHit, attacker.GetRangedHitBonus(weapon));
                if (weapon is dmRangedWeapon) iHit += ((dmRangedWeapon)weapon).rangedHitBonus;
            }

            int iBlock = 0, iParry = 0, iDodge = 0;
            // The defender fills its block, parry and dodge values through the refs, each starting
            // at zero.
            defender.GetBlockParryDodgeValues(ref iBlock, ref iParry, ref iDodge);

            // d100 + hit against the defence: 1-5 always fails, a total under 50 misses outright,
            // then the defender may dodge (d100 + half dodge), block (shield) or parry (melee only).
            int iNatural = RollDice("1d100");
            int iFinalAttackRoll = iNatural + iHit;
            // Natural 30 with hit 15 totals 45, under 50, so it misses. Natural 4 with hit 80 also
            // misses, because 1–5 always fail. Natural 40 with hit 15 totals 55 and moves on to
            // the defender's rolls.
            bool bMiss = iNatural <= 5 || iFinalAttackRoll < 50;
            bool bDodge = false, bBlock = false, bParry = false;
            if (!bMiss)
            {
                // Spells face only a quarter of dodge, other attacks half. With dodge 40, a melee
                // attack meets d100+20 and a spell meets d100+10.
                int iDodgeRoll = RollDice("1d100") + (bSpell ? iDodge / 4 : iDodge / 2);
                // A natural 96–100 cannot be dodged. Otherwise a dodge roll equal to or above the
                // attack total wins, and the block and parry checks are skipped.
                if (iNatural < 96 && iFinalAttackRoll <= iDodgeRoll) bDodge = true;
                else if (!bSpell && defender.CanBlock() && RollDice("1d100") <= Math.Max(0, iBlock - iDefeatBlock)) bBlock = true;
                else if (!bSpell && (attackType & DamageTypes.DMG_MELEE) != 0 && defender.CanParry() && RollDice("1d100") <= Math.Max(0, iParry - iDefeatParry)) bParry = true;
            }
            // Any one of the four outcomes stops the hit. Crit is rolled only when the attack got
            // through, as a d100 at or under the attacker's crit value.
            bool bHit = !(bMiss || bDodge || bBlock || bParry);
            bool bCrit = bHit && RollDice("1d100") <= attacker.GetCritValue();

            // The defender's cached battle data supplies every reaction script list used below.
            CachedBattleData defenderData = defender.GetBattleData();
            if (bHit && !bPresetDamage)
            {
                // A crit passes bCrit down, and RollAttackDamage then takes maximum rolls.
                record.damageToDefender.AddRange(RollAttackDamage(attacker, weapon, attackType, damageMod, bCrit));
            }
            // The defender's evaluate-hit scripts (mirror images, counters) may still stop it.
            if (bHit && !RunReactScripts(defenderData.strEvaluateHitScripts, attacker, defender, record, attackType))
            {
                // A cancelled hit also loses its crit, so no crit scripts fire and the attack
                // falls to the miss branch.
                bHit = false;
                bCrit = false;
            }

            bool bQuiet = record.bSilent || (power != null && power.bSilentRangedAttacks);
            // iDamageRoll is the sum of whatever the list holds after the evaluate-hit scripts
            // ran, since those scripts may receive the list itself and change it.
            int iDamageRoll = 0;
            if (bHit)
            {
                foreach (DamageData dd in record.damageToDefender)
                {
                    iDamageRoll += dd.iAmountOfDamage;
                }
                if (bCrit)
                {
                    defender.bWasCriticallyHitThisRound = true;
                    if (!bQuiet) game.AddStringToLog("^3" + attacker.Name + "^7 lands a ^1critical^7 hit on ^3" + defender.Name + "^7!");
                    // Both the attacker's deal-crit scripts and the defender's take-crit scripts
                    // run, and their return values are ignored. Only the evaluate-hit scripts can
                    // stop a hit.
                    RunReactScripts(attacker.GetBattleData().strOnDealCritScripts, attacker, defender, record, attackType);
                    RunReactScripts(defenderData.strOnTakeCritScripts, attacker, defender, record, attackType);
                }
                RunReactScripts(defenderData.strOnTakeHitScripts, attacker, defender, record, attackType);
                attacker.bLastAttackMissed = false;
            }
            else
            {
                // A failed attack clears the list, so a record that is later read or delivered
                // carries no damage.
                record.damageToDefender.Clear();
                attacker.bLastAttackMissed = true;
                // The log text picks block first, then parry, then dodge. A hit cancelled by
                // evaluate-hit scripts has none of these and bMiss unset, so it writes no log line
                // but still shows "miss" as floating text.
                string how = bBlock ? "blocks" : bParry ? "parries" : bDodge ? "dodges" : null;
                if (!bQuiet)
                {
                    if (how != null) game.AddStringToLog("^3" + defender.Name + "^7 " + how + " " + attacker.Name + "'s attack.");
                    else if (bMiss) game.AddStringToLog("^3" + attacker.Name + "^7 misses " + defender.Name + ".");
                    game.CreateFloatingText(bBlock ? "block" : bParry ? "parry" : bDodge ? "dodge" : "miss", false, Color.LightGray, defender.Location, 1.0, 48);
                }
                // Only the script list for the defence that actually happened runs, since at most
                // one of the three flags is set.
                if (bBlock) RunReactScripts(defenderData.strOnBlockScripts, attacker, defender, record, attackType);
                if (bParry) RunReactScripts(defenderData.strOnParryScripts, attacker, defender, record, attackType);
                if (bDodge) RunReactScripts(defenderData.strOnDodgeScripts, attacker, defender, record, attackType);
            }

            // Only hero-against-monster and monster-against-hero attacks are recorded. Fights
            // between monsters, or with other creature types, are not.
            if (attacker is dmHero && defender is dmMonster)
            {
                dmRecordBook.RecordHeroAttackMonster(defender.ArchetypeName, iFinalAttackRoll, iDamageRoll, iDamageRoll, bHit, bMiss, bBlock, bDodge, bParry, bCrit, power);
            }
            else if (attacker is dmMonster && defender is dmHero)
            {
                dmRecordBook.RecordMonsterAttackHero(attacker.ArchetypeName, iFinalAttackRoll, iDamageRoll, iDamageRoll, bHit, bMiss, bBlock, bDodge, bParry, bCrit, power);
            }

            // The defender remembers its attacker even when the attack failed.
            defender.lastCreatureToTargetMe = attacker;
            if (!bHit) return false;

            int iDealt = iDamageRoll;
            // Immediate delivery reads the final HP loss from the record, so procs and on-hit
            // effects see the real loss. Delayed delivery passes the rolled total instead, because
            // the particle has not applied it yet.
            if (!bDeliverLater)
            {
                record.DeliverPayload(game);
                iDealt = record.iFinalHPLossToDefender;
                // A delivered hit that removed no health counts as soaked, and the defender's soak
                // scripts run.
                if (iDealt == 0) RunReactScripts(defenderData.strOnSoakScripts, attacker, defender, record, attackType);
            }
            // A spell with no weapon skips the attacker's hit procs and on-hit effects. Any weapon
            // attack or non-spell attack gets them.
            if (weapon != null || !bSpell)
            {
                // Each proc rolls on its own. A proc with chance 0.3 fires when RandomDouble comes
                // under 0.3.
                foreach (dmObject.Proc proc in attacker.GetProcsOnSuccessfulHit(weapon))
                {
                    if (RandomDouble() < proc.fChanceToProc) FireProc(proc, attacker, defender, weapon);
                }
                attacker.ApplyOnHitEffects(defender, weapon, iDealt);
            }
            foreach (dmObject.Proc proc in defender.GetProcsOnTakeDamage())
            {
                // The defender's take-damage procs run with the roles swapped: the defender wields
                // and the attacker is the target. They have no weapon, and they fire even while
                // the damage is still in flight.
                if (RandomDouble() < proc.fChanceToProc) FireProc(proc, defender, attacker, null);
            }
            return true;
        }

        /// <summary>
        /// The damages of one attack: a power's damage modifier, else the weapon, else the
        /// creature's natural attacks (fists for the unarmed), plus gear and status bonuses.
        /// </summary>
        private static List<DamageData> RollAttackDamage(dmCreature attacker, dmWeapon weapon, DamageTypes attackType, dmDamageModifier damageMod, bool bCrit)
        {
            List<DamageData> damages = new List<DamageData>();
            if (damageMod != null)
            {
                // The placeholders are rewritten in the modifier's own string before rolling.
                // [herolevel] falls back to the attacker's level when there is no hero.
                if (attacker != null && damageMod.strAddedDamage != null)
                {
                    damageMod.strAddedDamage = damageMod.strAddedDamage.Replace("[level]", attacker.iLevel.ToString())
                        .Replace("[herolevel]", (theGame.dungeonMans != null ? theGame.dungeonMans.iLevel : attacker.iLevel).ToString())
                        .Replace("[scienceeffectincrease]", ((int)attacker.GetScienceEffectIncrease()).ToString());
                }
                // A crit takes the modifier's maximum damage instead of a roll.
                DamageData dd = bCrit ? damageMod.GetMaxDamage(0) : damageMod.GetModifiedDamage(0);
                DamageTypes t = dd.typeOfDamage;
                // A random-element flag is swapped for a single element picked by RandomElement.
                if ((t & DamageTypes.DMG_RANDOMELEMENT) != 0) t = (t & ~DamageTypes.DMG_RANDOMELEMENT) | RandomElement();
                // Negative rolls are clamped to zero. The attack type is ORed in so later checks
                // see melee, ranged or spell on the damage itself.
                damages.Add(new DamageData(Math.Max(dd.iAmountOfDamage, 0), t | attackType));
                // A modifier attack returns right away, so it gets no gear or status bonuses and
                // does not use up iBonusDamageToNextAttack.
                return damages;
            }
            // With no creature and no modifier there is nothing to roll, and the empty list tells
            // ResolveAttack that nothing landed.
            if (attacker == null) return damages;

            if (weapon != null)
            {
                damages = weapon.GetDamage(bCrit, false, attacker);
            }
            else
            {
                // Unarmed attacks use the natural ranged or natural melee list, chosen by the
                // attack type.
                damages = (attackType & DamageTypes.DMG_RANGED) != 0 ? attacker.GetNaturalRangedAttacks(bCrit) : attacker.GetNaturalMeleeAttacks(bCrit);
            }
            if (damages == null || damages.Count == 0)
            {
                damages = new List<DamageData>();
                // When nothing else is available the attack deals 1d3 plus half the level, rounded
                // down. At level 7 that is 4–6, and a crit deals exactly 3+3 = 6.
                damages.Add(new DamageData(RollDice(bCrit ? "3" : "1d3") + attacker.iLevel / 2, attackType));
            }
            foreach (DamageData dd in damages)
            {
                // Every damage entry is tagged with the attack type, the same as in the modifier
                // path.
                dd.typeOfDamage |= attackType;
            }
            // Gear and status bonuses are added to the list. A crit asks for maximum rolls on them
            // too.
            attacker.GetDamagesFromStatusEffectsAndGear(weapon, ref damages, bCrit ? WeightDamageRoll.max_roll : WeightDamageRoll.none);
            // The weapon roll already holds the pending bonus; the attack uses it up.
            if (weapon == null) damages[0].iAmountOfDamage += attacker.iBonusDamageToNextAttack;
            // The bonus is reset whether or not it was added, so it lasts for exactly one rolled
            // attack.
            attacker.iBonusDamageToNextAttack = 0;
            return damages;
        }

        /// <summary>
        /// Runs dmscript_ reaction scripts (attacker, defender, record or its damage list). False
        /// when one of them answered false, i.e. stopped the hit.
        /// </summary>
        private static bool RunReactScripts(List<string> scripts, dmCreature attacker, dmCreature defender, dmAttackRecord record, DamageTypes attackType)
        {
            // A null list counts as no objection, so the hit goes through.
            bool bLetThrough = true;
            if (scripts == null) return true;
            foreach (string script in scripts)
            {
                // Script names may be given with or without the dmscript_ prefix, and both resolve
                // to the same method.
                string name = script.StartsWith("dmscript_") ? script : "dmscript_" + script;
                // The lookup by name alone finds only public methods of dmSpecialPower.
                MethodInfo mi = typeof(dmSpecialPower).GetMethod(name);
                if (mi == null)
                {
                    // An unknown script is reported to the console and skipped, and the rest still
                    // run.
                    theGame.AddStringToConsole("^1No script " + name + "^7");
                    continue;
                }
                ParameterInfo[] pars = mi.GetParameters();
                // Scripts whose third parameter is a damage list get record.damageToDefender
                // itself, so changes they make go into the hit. All others get the whole record.
                object third = (pars.Length > 2 && pars[2].ParameterType == typeof(List<DamageData>)) ? (object)record.damageToDefender : record;
                // Each call uses a fresh dmSpecialPower, so no instance state carries over between
                // scripts.
                object result = mi.Invoke(new dmSpecialPower(), new object[] { attacker, defender, third });
                // One false is enough to stop the hit, but the loop keeps going so every script
                // still runs. A non-bool return counts as letting the hit through.
                if (result is bool && !(bool)result) bLetThrough = false;
            }
            return bLetThrough;
        }

        /// <summary>
        /// Runs a proc's dmproc_ script for the wielder against the target; true when it fired.
        /// </summary>
        public static bool FireProc(dmObject.Proc proc, dmCreature wielder, dmCreature target, dmWeapon weapon)
        {
            if (string.IsNullOrEmpty(proc.strScriptToRun)) return false;
            // A bare name gets dmproc_. A name that already starts with dmproc_ or dmscript_ is
            // used as it is.
            string name = proc.strScriptToRun.StartsWith("dmproc_") || proc.strScriptToRun.StartsWith("dmscript_") ? proc.strScriptToRun : "dmproc_" + proc.strScriptToRun;
            MethodInfo mi = typeof(dmSpecialPower).GetMethod(name);
            if (mi == null)
            {
                theGame.AddStringToConsole("^1No proc script " + name + "^7");
                return false;
            }
            // The proc method gets wielder, target and weapon. The weapon is null for the
            // defender's take-damage procs.
            object result = mi.Invoke(new dmSpecialPower(), new object[] { wielder, target, weapon });
            // Only an explicit false means the proc did not fire. A void or non-bool return counts
            // as fired.
            return !(result is bool) || (bool)result;
        }

        /// <summary>
        /// One of a power's magic attacks: the power's magic damage (scaled by the attacker's
        /// magic score) against the victim, carried by the attack particle when there is one.
        /// </summary>
        public static bool MagicAttack(dmActor attacker, dmCreature victim, dmSpecialPower power, dmGame game, dmParticleEffect particle, dmEmitter emitter)
        {
            dmCreature caster = attacker as dmCreature;
            // An attacker that is not a creature, such as a trap, fights through a new overseer
            // monster named after it. The overseer's level is the threat at the attacker's
            // location.
            if (caster == null) caster = GetOverseerMonster(attacker.Name, game.theCurrentLevel.DetermineThreatFromLocation(attacker.Location));
            dmDamageModifier mod = new dmDamageModifier(DamageTypes.DMG_SPELL);
            // Magic damage is the whole-number part of the power's fraction times the magic score.
            // A fraction of 0.5 and a score of 37 give (int)18.5 = 18.
            mod.strAddedDamage = ((int)(power.fPercentOfMagicScoreToUse * attacker.DetermineMagicScore())).ToString();
            dmAttackRecord record = new dmAttackRecord();
            record.attackerActor = attacker;
            record.defenderActor = victim;
            // With a particle or an emitter the hit is not dealt now. The record is handed to
            // whichever one carries it.
            bool bCarried = particle != null || emitter != null;
            bool bHit = CreatureVsCreatureAttack(caster, victim, record, bCarried, null, power, DamageTypes.DMG_SPELL, mod);
            // CreatureVsCreatureAttack wrote the caster, possibly the overseer, into the record.
            // Putting the real attacker back makes the delivered damage name it.
            record.attackerActor = attacker;
            if (bHit && particle != null) particle.AddPayloadToDeliver(record);
            else if (bHit && emitter != null) emitter.SetParticlePayload(record);
            return bHit;
        }

        /// <summary>
        /// Armor thorns: the meter fill is dealt back to every adjacent enemy of the defender.
        /// </summary>
        public static void FireArmorThornsAttack(dmCreature defender, int iMeterFill)
        {
            // A zero or negative fill deals nothing.
            if (iMeterFill <= 0) return;
            // Range 1 covers the defender's tile and its eight neighbours. The defender and anyone
            // not an enemy of its allegiance are skipped.
            foreach (dmCreature c in GetAllCreaturesInRange(defender.Location, 1))
            {
                if (c == defender || !c.IsEnemyOf(defender.strMyAllegiance)) continue;
                // The thorns are plain melee damage. The floating text and log show what
                // TakeDamage reports as dealt, not the meter fill.
                int dealt = c.TakeDamage(new DamageData(iMeterFill, DamageTypes.DMG_MELEE), defender);
                theGame.CreateFloatingText(dealt.ToString(), false, Color.Orange, c.Location, 1.2, 64);
                theGame.AddStringToLog("^3" + c.Name + "^7 is pricked by " + defender.Name + "'s armor for " + dealt + " damage.");
            }
        }

        public static void HealCreature(dmCreature target, int iAmount, dmCreature healer, bool bQuiet = false)
        {
            int healed = target.GiveHealth(iAmount);
            // Nothing is shown when no health was actually restored, for example at full health.
            if (healed <= 0) return;
            // The floating number appears even when bQuiet is set; bQuiet only silences the log
            // line.
            theGame.CreateFloatingText(healed.ToString(), false, Color.LightGreen, target.Location, 1.2, 64);
            if (!bQuiet)
            {
                // Self-heals and heals without a healer leave out the "by" clause.
                string by = (healer != null && healer != target) ? " by " + healer.Name : "";
                theGame.AddStringToLog("^3" + target.Name + "^7 is healed" + by + " for ^2" + healed + "^7.");
            }
        }

        // iAmount may come in negative (a per-turn health change): its size is the harm.
        public static void HarmCreature(dmCreature target, int iAmount, dmCreature source)
        {
            // A per-turn change of -7 and a plain 7 both deal 7. Zero does nothing.
            int dmg = Math.Abs(iAmount);
            if (dmg == 0) return;
            target.TakeDamage(dmg, source);
            theGame.CreateFloatingText(dmg.ToString(), false, Color.Red, target.Location, 1.2, 64);
        }

        /// <summary>
        /// Hero damage reduction (percent) from armor, against an attacker's level: diminishing,
        /// capped at 80.
        /// </summary>
        public static int CalculateHeroDamageReductionBasedOnArmor(int iArmor, int iAttackerLevel)
        {
            // Zero or negative armor gives no reduction.
            if (iArmor <= 0) return 0;
            // Reduction falls off as armor grows and as the attacker's level rises, with level
            // counted as at least 1. Armor 50 against level 3 gives 100·50/(50+15+30) = 52.
            int pct = (int)(100f * iArmor / (iArmor + 15f + 10f * Math.Max(iAttackerLevel, 1)));
            // The cap matters only for very high armor. Armor 1000 against level 1 computes 97,
            // which is returned as 80.
            return Math.Min(pct, 80);
        }

        /// <summary>
        /// The receiver's debuffs move onto the donator and the donator's buffs onto the receiver.
        /// </summary>
        public static void SwapBuffsAndDebuffs(dmCreature receiver, dmCreature donator)
        {
            // Both lists are gathered before anything moves, so effects handed over in this call
            // are never handed back.
            List<dmStatusEffect> debuffs = receiver.statusEffects.FindAll(se => se.IsDetrimental());
            List<dmStatusEffect> buffs = donator.statusEffects.FindAll(se => se.IsBeneficial());
            // Effects leave their old owner before joining the new one, so the same effect is
            // never held by both at once.
            foreach (dmStatusEffect se in debuffs) receiver.RemoveStatusEffect(se);
            foreach (dmStatusEffect se in buffs) donator.RemoveStatusEffect(se);
            foreach (dmStatusEffect se in debuffs) donator.AddNewStatusEffect(se, receiver);
            foreach (dmStatusEffect se in buffs) receiver.AddNewStatusEffect(se, donator);
        }

        #endregion

        #region Projectiles and effects

        /// <summary>
        /// An archetype particle named on the creature wins. If it is missing or fails to spawn, a
        /// sprite projectile is used.
        /// </summary>
        private static dmParticleEffect LaunchRangedVisual(dmActor attacker, LocValue start, LocValue end)
        {
            dmCreature c = attacker as dmCreature;
            if (c != null && !string.IsNullOrEmpty(c.rangedAttackParticleName))
            {
                dmParticleEffect p = theGame.SpawnParticleEffectFromArchetype(c.rangedAttackParticleName);
                if (p != null)
                {
                    p.Location = start;
                    p.destination = end;
                    return p;
                }
            }
            // Creatures without a ranged sprite, and non-creature attackers, fire the default
            // arrow sprite.
            string sprite = (c != null && !string.IsNullOrEmpty(c.rangedAttackSpriteName)) ? c.rangedAttackSpriteName : "ra_sprite_arrow";
            return LaunchRangedAttackProjectile(start, end, sprite, false);
        }

        private static void SpawnMeleeSwipe(dmGame game, string particleName, LocValue start, LocValue end)
        {
            dmParticleEffect particle = game.SpawnParticleEffectFromArchetype(particleName);
            // An archetype that fails to spawn silently skips the swipe.
            if (particle == null) return;
            // When attacker and defender share a tile the direction stays zero. Atan2 of zero
            // gives 0, so the swipe still gets a defined rotation.
            Vector2 dir = (Vector2)end - (Vector2)start;
            if (dir != Vector2.Zero) dir.Normalize();
            // Rotation is measured from the (0,-1) direction. A target along (0,-1) gives 0, and a
            // target along +X gives π/2.
            float rot = (float)(Math.Atan2(dir.Y, dir.X) - Math.Atan2(-1, 0));
            // The swipe is anchored at the centre of the attacker's tile, half a tile in on each
            // axis, and offset by the tile distance to the target.
            Vector2 origin = (Vector2)start + new Vector2(0.5f, 0.5f);
            particle.SetParticleOffsetAndRotationFromLocationWithRadians(origin, start.FlatTileDistanceFrom(end), rot);
            particle.Location = end;
        }

        /// <summary>
        /// A projectile sprite flying from start to end (lobbed in an arc when bLob), rotated along
        /// its flight; the game waits for it.
        /// </summary>
        public static dmParticleEffect LaunchRangedAttackProjectile(LocValue start, LocValue end, string spriteName, bool bLob)
        {
            dmSprite sprite = theGame.theRenderer.GetSpriteByName(spriteName);
            Vector2 dir = (Vector2)end - (Vector2)start;
            // A zero-length shot is treated as half a tile, so its lifetime can't drop below the
            // one-second pad.
            float dist = Math.Max(dir.Length(), 0.5f);
            const float kTilesPerSecond = 16f;
            // Lifetime is flight time at 16 tiles per second plus one second. An 8-tile shot lives
            // 8/16+1 = 1.5 s.
            dmParticleEffect p = theGame.SpawnParticle(sprite, (Vector2)start, dist / kTilesPerSecond + 1f, dist / kTilesPerSecond + 1f, true, sprite.drawSort,
                bLob ? ParticleEndCondition.PEC_Lifespan : ParticleEndCondition.PEC_ReachDestination);
            p.Location = start;
            p.destination = end;
            if (bLob)
            {
                // A lobbed shot ends on its lifespan, not on arrival, and travels in a toss arc.
                // It gets no facing rotation.
                p.fTossTilesPerSecond = 1f / kTilesPerSecond;
                p.SetMoveStyle(ParticleMoveStyle.PMS_Toss);
            }
            else
            {
                if (dir != Vector2.Zero) dir.Normalize();
                p.SetMoveStyle(ParticleMoveStyle.PMS_TowardsDest);
                p.SetMoveVelocity(dir, kTilesPerSecond);
                // A straight shot counts as arrived within 0.3 tiles of the target. Its sprite is
                // turned to face along the flight.
                p.fDestinationTolerance = 0.3f;
                p.spriteRotation = Math.Atan2(dir.Y, dir.X);
            }
            return p;
        }

        public static void PlayShoutEffect(LocValue loc)
        {
            dmEmitter em = theGame.SpawnEmitterFromArchetype("shout_emitter");
            if (em != null)
            {
                em.Location = loc;
                // The emitter starts and ends on the same tile, so it stays in place.
                em.EndLocation = loc;
            }
            // Shake time is added, not set, so shouts close together make a longer shake.
            theGame.camShakeTime += 250.0;
        }

        /// <summary>
        /// Spawns the banner (hidden) on the target tile and throws it there; when the throw lands
        /// the banner drop script activates it for its owner.
        /// </summary>
        public static dmParticleEffect SpawnBannermansBanner(string bannerArch, Vector2 loc, wgWorldData level, dmActor owner, out dmBattleBanner banner)
        {
            // The cast throws when the archetype is not a dmBattleBanner.
            banner = (dmBattleBanner)theGame.SpawnActorFromArchetype(bannerArch);
            LocValue target = (LocValue)loc;
            banner.bannerOwner = owner as dmCreature;
            // The banner is already on its tile but hidden. It shows only once the toss finishes
            // and its drop script runs.
            banner.bDontDrawMe = true;
            level.AddObjectToTile(banner, target.X, target.Y);
            // The thrown copy is only the banner's sprite on a one-second particle that starts on
            // the owner.
            dmParticleEffect p = theGame.SpawnParticle(banner.sprite, (Vector2)owner.Location, 1f, 1f, true, banner.sprite.drawSort, ParticleEndCondition.PEC_Lifespan);
            p.Location = owner.Location;
            p.destination = target;
            p.fTossTilesPerSecond = 0.08f;
            p.vTossTimeMinMax = new Vector2(0.3f, 0.7f);
            p.SetMoveStyle(ParticleMoveStyle.PMS_Toss);
            // The particle keeps the script name, the owner and the banner, so the "summon_banner"
            // script gets both when the toss ends.
            p.script_bannerDrop = "summon_banner";
            p.script_actorInvoker = owner;
            p.script_actorTarget = banner;
            return p;
        }

        /// <summary>
        /// A ray from the attacker that is aimed to pass through the target, running on
        /// iPenetration tiles behind it; its tiles go to tilesHit. Null when no ray reaches it.
        /// </summary>
        public static dmRay GetRayThatHitsSpecificTarget(dmCreature attacker, dmCreature target, int iMaxRange, int iPenetration, bool bOnlyStopForWalls, ref List<int> tilesHit)
        {
            dmRay ray = new dmRay();
            wgWorldData level = theGame.theCurrentLevel;
            // The ray is cast over range plus penetration, so the tiles behind the target can be
            // part of it.
            List<int> tiles = ray.CalculateTilesInRay(attacker.Location, target.Location, iMaxRange + iPenetration, 0, bOnlyStopForWalls, false);
            int targetTile = level.GetTile(target.Location).iTileID;
            int idx = tiles.IndexOf(targetTile);
            // When the target's tile is not on the ray the call returns null and tilesHit keeps
            // its old contents.
            if (idx < 0) return null;
            // Tiles are kept up to the target plus iPenetration. For A t1 t2 T t4 t5 t6 with
            // penetration 2, T sits at index 3 and the last kept index is 5.
            int last = Math.Min(tiles.Count - 1, idx + iPenetration);
            tilesHit.Clear();
            for (int i = 0; i <= last; i++)
            {
                // The attacker's own tile is left out. In that example tilesHit becomes t1 t2 T t4
                // t5.
                if (tiles[i] != level.GetTile(attacker.Location).iTileID) tilesHit.Add(tiles[i]);
            }
            // The ray gets its own copy, so later changes to the caller's tilesHit don't change
            // it.
            ray.tilesInRay = new List<int>(tilesHit);
            return ray;
        }

        #endregion

        #region Special movement

        /// <summary>
        /// Moves an actor to dest by a carrying particle (jump arc, dash or knockback trail) at
        /// fSpeed tiles per second; teleports are instant. With bCheckPath the move stops before
        /// walls and blockers (jumping over jumpable tiles for jumps or when bAllowJumpable).
        /// </summary>
        public static dmParticleEffect CreatureSpecialMovement(dmActor mover, WorldTile dest, float fSpeed, dmGame game, SpecialMovementType type, bool bCheckPath, bool bAllowJumpable = false)
        {
            if (mover == null || dest == null || mover.bRemove) return null;
            wgWorldData level = game.theCurrentLevel;
            // Creatures that can never be tossed ignore knockback but can still jump, dash and
            // teleport.
            if (type == SpecialMovementType.Knockback && mover.bCanNeverBeTossed) return null;
            if (bCheckPath)
            {
                LocValue blocker;
                // A checked path turns dest into the furthest reachable tile. Jumps always pass
                // over jumpable tiles, and other moves do so only when bAllowJumpable is set.
                LocValue reach = level.GetLineMovementBetween(mover.Location, dest.Location, out blocker, bAllowJumpable || type == SpecialMovementType.Jump);
                dest = level.GetTile(reach);
                if (dest == null) return null;
            }
            // A move that would end where it starts does nothing. This also keeps the direction
            // below from being zero before it is normalized.
            if (dest.Location == mover.Location) return null;
            // A knocked-back creature keeps its facing. Other moves turn the mover toward the
            // destination's column.
            if (dest.Location.X != mover.Location.X && type != SpecialMovementType.Knockback)
            {
                mover.bFacingRight = dest.Location.X > mover.Location.X;
            }
            if (type == SpecialMovementType.Teleport)
            {
                // A teleport moves the actor at once and has no carrying particle.
                game.MoveActorToTile(mover, dest.Location.X, dest.Location.Y, false);
                return null;
            }
            mover.PrepareForSpecialMovement(dest.Location);

            float dist = ((Vector2)dest.Location - (Vector2)mover.Location).Length();
            // Travel time is distance over speed, with speed at least 0.5 and time at least 0.2 s.
            // Six tiles at speed 12 take 0.5 s.
            float fSeconds = Math.Max(dist / Math.Max(fSpeed, 0.5f), 0.2f);
            bool bJump = type == SpecialMovementType.Jump;
            // A jump lives exactly its travel time. A dash or knockback gets a one-second pad and
            // ends on reaching the destination, so the earlier example lives 0.5 s as a jump and
            // 1.5 s otherwise.
            dmParticleEffect p = game.SpawnParticle(mover.sprite, (Vector2)mover.Location, bJump ? fSeconds : fSeconds + 1f, fSeconds + 1f, true,
                mover.sprite.drawSort, bJump ? ParticleEndCondition.PEC_Lifespan : ParticleEndCondition.PEC_ReachDestination);
            p.Location = mover.Location;
            p.destination = dest.Location;
            // The particle takes hold of the mover and sets it down at the destination. The
            // forced-movement flag marks the mover as in flight meanwhile.
            p.ConsumeActor(mover, dest.Location, game);
            mover.bInForcedMovement = true;
            if (bJump)
            {
                p.PrepareJumpingParticle(fSeconds);
                return p;
            }
            Vector2 dir = (Vector2)dest.Location - (Vector2)mover.Location;
            dir.Normalize();
            p.SetMoveStyle(ParticleMoveStyle.PMS_TowardsDest);
            p.SetMoveVelocity(dir, fSpeed);
            // Arrival tolerance grows with speed, with a floor of 0.15 tiles. Speed 12 accepts
            // 0.384 tiles.
            p.fDestinationTolerance = Math.Max(fSpeed * 0.032f, 0.15f);
            if (type == SpecialMovementType.Knockback) p.PrepareKnockbackParticle();
            else p.PrepareDashingParticle();
            return p;
        }

        /// <summary>
        /// Pushes the victim up to iDistance tiles straight away from the attacker; returns the
        /// tile it ends on. Creatures that resist forced movement may shrug it off.
        /// </summary>
        public static WorldTile CreatureKnockback(dmActor attacker, dmCreature victim, int iDistance, int iSpeed)
        {
            // When both share a tile there is no direction away, so one of the eight compass
            // directions is picked at random.
            CompassDirection dir = attacker.Location == victim.Location
                ? (CompassDirection)(RandomInt() % 8) : GetDirectionFrom(attacker.Location, victim.Location);
            return KnockbackInDirection(victim, dir, iDistance, iSpeed);
        }

        public static void RandomCreatureKnockback(dmActor attacker, ref dmCreature victim, int iDistance, int iSpeed)
        {
            // The direction is random whatever the attacker's position, and the landing tile is
            // discarded.
            KnockbackInDirection(victim, (CompassDirection)(RandomInt() % 8), iDistance, iSpeed);
        }

        private static WorldTile KnockbackInDirection(dmCreature victim, CompassDirection dir, int iDistance, int iSpeed)
        {
            wgWorldData level = theGame.theCurrentLevel;
            WorldTile start = level.GetTile(victim.Location);
            if (victim.bCanNeverBeTossed) return start;
            // fPreventForcedMove is a chance. At 0.25 a quarter of knockbacks leave the victim on
            // its tile with a "stands firm" log line.
            float fResist = victim.GetBattleData().fPreventForcedMove;
            if (fResist > 0f && RandomDouble() < fResist)
            {
                theGame.AddStringToLog("^3" + victim.Name + "^7 stands firm.");
                return start;
            }
            LocValue reach, blocked;
            // The push aim is kept inside the map, and it stops at the first tile that can't be
            // passed without jumping.
            CalculateLineMovement(victim, GetVectorFromCompassDirection(dir), iDistance, out reach, out blocked, false, true);
            WorldTile end = level.GetTile(reach);
            if (end == null || reach == victim.Location) return start;
            // The path was already worked out above, so the move is started without checking it
            // again. The landing tile is returned at once while the particle is still moving.
            CreatureSpecialMovement(victim, end, iSpeed, theGame, SpecialMovementType.Knockback, false);
            return end;
        }

        /// <summary>
        /// How far the creature gets moving iDistance tiles along vDir: maxReached is the last
        /// clear tile, blockedLoc the obstacle (invalid when none). With bClampToWorld the aim
        /// point is kept inside the map.
        /// </summary>
        public static void CalculateLineMovement(dmCreature c, Vector2 vDir, int iDistance, out LocValue maxReached, out LocValue blockedLoc, bool bAllowJumpable, bool bClampToWorld)
        {
            wgWorldData level = theGame.theCurrentLevel;
            // The aim point is the direction times the distance, rounded per axis. (0.707, 0.707)
            // over 3 tiles rounds 2.12 to 2 on each axis, giving (+2, +2).
            LocValue target = new LocValue(c.Location.X + (int)Math.Round(vDir.X * iDistance), c.Location.Y + (int)Math.Round(vDir.Y * iDistance));
            if (bClampToWorld)
            {
                // Clamping keeps the aim between 0 and size-1 on each axis, so a long push toward
                // an edge stops at the border.
                target.X = Math.Max(0, Math.Min(target.X, level.WorldSizeX - 1));
                target.Y = Math.Max(0, Math.Min(target.Y, level.WorldSizeY - 1));
            }
            maxReached = level.GetLineMovementBetween(c.Location, target, out blockedLoc, bAllowJumpable);
        }

        /// <summary>
        /// A free floor tile within iRange of center (center moved by the offset roll first: one
        /// roll for both axes, or "XrollxYroll"), seen from center; startTile when none is found.
        /// </summary>
        public static WorldTile FindJumpOrTossDestination(wgWorldData world, WorldTile startTile, LocValue center, int iRange, string strOffsetRoll = null)
        {
            LocValue aim = center;
            if (!string.IsNullOrEmpty(strOffsetRoll))
            {
                // The split is the first 'x' after the first 'd'. "1d3x1d2" splits into "1d3" and
                // "1d2". "2d4" has no split, and each axis rolls "2d4" separately.
                int split = strOffsetRoll.IndexOf('x', strOffsetRoll.IndexOf('d') + 1);
                string xRoll = split > 0 ? strOffsetRoll.Substring(0, split) : strOffsetRoll;
                string yRoll = split > 0 ? strOffsetRoll.Substring(split + 1) : strOffsetRoll;
                aim = new LocValue(center.X + RollDice(xRoll), center.Y + RollDice(yRoll));
            }
            // The search tries up to five squares, starting at iRange and growing by one each
            // time. A negative iRange starts at 0.
            for (int r = Math.Max(iRange, 0); r <= iRange + 4; r++)
            {
                List<WorldTile> options = new List<WorldTile>();
                for (int x = -r; x <= r; x++)
                {
                    for (int y = -r; y <= r; y++)
                    {
                        WorldTile t = world.GetTile(aim.X + x, aim.Y + y);
                        // Candidates must be on the map, not the start tile, open and empty, and
                        // visible from center. Visibility is checked from center, not from the
                        // rolled aim point.
                        if (t != null && t != startTile && IsOpen(t) && t.IsEmpty() && world.LineOfSightBetween(center, t.Location))
                        {
                            options.Add(t);
                        }
                    }
                }
                // The first square that has any candidate gives a random pick among them, so
                // closer squares are preferred.
                if (options.Count > 0) return options[RandomInt() % options.Count];
            }
            // When no square has a candidate the mover stays on the start tile.
            return startTile;
        }

        /// <summary>
        /// Creatures left standing on the hero's tile are moved to a free neighbour; true when one
        /// had to move.
        /// </summary>
        public static bool CleanCreatureStackingOnPlayer(LocValue heroLoc, wgWorldData world)
        {
            WorldTile tile = world.GetTile(heroLoc);
            if (tile == null) return false;
            bool bMoved = false;
            // The loop runs over a copy because moving a creature changes the tile's contents.
            foreach (dmObject o in tile.CopyContainedObjects())
            {
                dmCreature c = o as dmCreature;
                // The hero, removed creatures, creatures carried by a particle and creatures that
                // don't block the tile are left alone.
                if (c == null || c is dmHero || c.bRemove || c.objectConsumingMe != null || !c.bBlockTileEntry) continue;
                LocValue free = world.FindClearSpaceAdjacentTo(heroLoc, false, false);
                // When no clear neighbour is found the space search gives back the hero's own
                // tile, and that creature stays put.
                if (free == heroLoc) continue;
                theGame.MoveActorToTile(c, free.X, free.Y, true);
                bMoved = true;
            }
            return bMoved;
        }

        #endregion

        #region Area queries

        public static dmActor GetGameActorByID(int id)
        {
            // This is a linear scan over every actor, and it returns null when no actor has the
            // id.
            foreach (dmActor a in theGame.allActors)
            {
                if (a.m_id == id) return a;
            }
            return null;
        }

        public static List<dmCreature> GetAllCreaturesInRange(LocValue center, int iRange)
        {
            return GetCreaturesAround(center, iRange, false);
        }

        public static List<dmCreature> GetAllCreaturesInLOSAndRange(LocValue center, int iRange)
        {
            return GetCreaturesAround(center, iRange, true);
        }

        private static List<dmCreature> GetCreaturesAround(LocValue center, int iRange, bool bNeedLOS)
        {
            List<dmCreature> found = new List<dmCreature>();
            wgWorldData level = theGame.theCurrentLevel;
            // The area is a square of side 2·range+1 around center. Range 2 scans 25 tiles.
            for (int x = center.X - iRange; x <= center.X + iRange; x++)
            {
                for (int y = center.Y - iRange; y <= center.Y + iRange; y++)
                {
                    WorldTile t = level.GetTile(x, y);
                    if (t == null || t.IsEmpty()) continue;
                    // Line of sight runs from center to each tile, not from any creature.
                    if (bNeedLOS && !level.LineOfSightBetween(center, t.Location)) continue;
                    foreach (dmObject o in t.ContainedObjects())
                    {
                        dmCreature c = o as dmCreature;
                        // Dead and removed creatures are left out, and a creature is never listed
                        // twice.
                        if (c != null && !c.bRemove && !c.bDead && !found.Contains(c)) found.Add(c);
                    }
                }
            }
            return found;
        }

        public static List<dmActor> GetAllActorsOfTypeInAndRange(LocValue center, int iRange, Type type, bool bNeedLOS, wgWorldData level)
        {
            List<dmActor> found = new List<dmActor>();
            for (int x = center.X - iRange; x <= center.X + iRange; x++)
            {
                for (int y = center.Y - iRange; y <= center.Y + iRange; y++)
                {
                    WorldTile t = level.GetTile(x, y);
                    // Unlike the creature queries, this one uses the level it is given, keeps dead
                    // actors and does not skip duplicates. IsInstanceOfType also accepts
                    // subclasses of type.
                    if (t == null || (bNeedLOS && !level.LineOfSightBetween(center, t.Location))) continue;
                    foreach (dmObject o in t.ContainedObjects())
                    {
                        if (o is dmActor && type.IsInstanceOfType(o) && !o.bRemove) found.Add((dmActor)o);
                    }
                }
            }
            return found;
        }

        public static dmCreature GetClosestEnemyInLOSAndRange(dmCreature seeker, int iRange, bool bSkipInvisible)
        {
            dmCreature best = null;
            int bestDist = int.MaxValue;
            foreach (dmCreature c in GetAllCreaturesInLOSAndRange(seeker.Location, iRange))
            {
                // The seeker, non-enemies and, when asked, invisible creatures are skipped.
                if (c == seeker || !c.IsEnemyOf(seeker.strMyAllegiance) || (bSkipInvisible && c.bInvisible)) continue;
                int d = c.Location.FlatTileDistanceFrom(seeker.Location);
                // Strict less-than means that on a tie the creature found first in the scan wins.
                if (d < bestDist)
                {
                    best = c;
                    bestDist = d;
                }
            }
            return best;
        }

        // "Needs healing" means under three quarters of its health.
        public static dmCreature FindNearestAllyWhoNeedsHealing(dmMonster healer, int iRange)
        {
            dmCreature best = null;
            int bestDist = int.MaxValue;
            foreach (dmCreature c in GetAllCreaturesInLOSAndRange(healer.Location, iRange))
            {
                // The healer always counts as a candidate itself. The threshold uses whole
                // numbers: maxHealth 30 gives 30·3/4 = 22, so health 21 qualifies and 22 does not.
                if ((c != healer && !c.IsFriendOf(healer.strMyAllegiance)) || c.health >= c.maxHealth * 3 / 4) continue;
                int d = c.Location.FlatTileDistanceFrom(healer.Location);
                if (d < bestDist)
                {
                    best = c;
                    bestDist = d;
                }
            }
            return best;
        }

        public static void RemoveAllMonstersOfThisAllegiance(string allegiance)
        {
            // The loop runs over a snapshot of allActors, so changes made while killing don't
            // break the enumeration.
            foreach (dmActor a in new List<dmActor>(theGame.allActors))
            {
                dmMonster m = a as dmMonster;
                if (m == null || m.bRemove || m.bDead || m.bKilledAndNeedToHandleDeadEvent || m.strMyAllegiance != allegiance) continue;
                // Damage of health plus max health exceeds current health before any reduction.
                // The kill goes through the normal damage path with no source.
                m.TakeDamage(m.health + m.maxHealth, null);
            }
        }

        #endregion

        #region Monsters and encounters

        private const string kOverseerArchetype = "overseer_monster";

        /// <summary>
        /// Traps and hazards have no creature behind them; an unseen monster of the area's level,
        /// named after the hazard, stands in as the attacker.
        /// </summary>
        public static dmMonster GetOverseerMonster(string name, int iLevel)
        {
            // A fresh overseer is built on every call and is never placed on the map.
            dmMonster overseer = new dmMonster();
            overseer.Name = name;
            overseer.ArchetypeName = kOverseerArchetype;
            overseer.bInvisible = true;
            overseer.strMyAllegiance = "allegiance_monster";
            overseer.meleeAttacks.Add(new dmDamageModifier("melee,1d4,0"));
            // Level is at least 1, so a threat of 0 still gives a level-1 overseer.
            AdjustMonsterStatsForLevel(overseer, Math.Max(iLevel, 1));
            return overseer;
        }

        public static bool IsOverseerMonster(dmActor actor)
        {
            // Overseers are recognised only by the archetype name set above.
            return actor is dmMonster && actor.ArchetypeName == kOverseerArchetype;
        }

        public static void AdjustMonsterStatsForLevel(dmMonster monster, int iLevel)
        {
            monster.iLevel = iLevel;
            dmDefaultMonsterStats.GetStatsForMonsterLevel(iLevel, ref monster.maxHealth, ref monster.iHitBonus, ref monster.iArmorValue, ref monster.iBlockValue,
                ref monster.iDodgeValue, ref monster.iParryValue, ref monster.baseDefeatArmor, ref monster.baseDefeatBlock, ref monster.baseDefeatParry);
            // Health is reset to the new maximum, so re-levelling a monster also fully heals it.
            monster.health = monster.maxHealth;
            dmDefaultMonsterStats.SetMonsterAttacksByLevel(monster, iLevel);
            // The battle cache is marked dirty last, after all stats and attacks are in place.
            monster.DirtyBattleCache();
        }

        /// <summary>
        /// The area's encounter table is keyed by threat; its entry names the table (or the
        /// encounter) to roll for this floor.
        /// </summary>
        public static string GetEncounterForThisFloor(dmDungeonLevel level, int iBoost)
        {
            // The floor's threat is always read at location (0,0).
            return RollEncounterName(level.dunData.strEncounterTable, level.DetermineThreatFromLocation(0, 0), iBoost);
        }

        private static string RollEncounterName(string masterTable, int iThreat, int iBoost)
        {
            // The first roll is keyed by threat. Each later roll is keyed by iBoost.
            string name = RollOnTable(masterTable, iThreat);
            // A result that names another table is rolled on again, at most four times. After that
            // the last name is returned even if it is still a table.
            for (int depth = 0; depth < 4 && GetTableIfExists(name) != null; depth++)
            {
                name = RollOnTable(name, iBoost);
            }
            return name;
        }

        public static List<dmCreature> PlaceEncounterInArea(string encounterTable, WorldTile center, int iWidth, int iHeight, wgWorldData level)
        {
            // Passing (-1,-1) and -1 means the spawned creatures get no anchor unless that
            // location counts as valid.
            return PlaceEncounterInArea(encounterTable, center, iWidth, iHeight, level, new LocValue(-1, -1), -1);
        }

        /// <summary>
        /// Rolls an encounter on the table for the threat at center and spawns it on free tiles
        /// within iWidth/iHeight of center, anchored to anchorLoc when that is valid.
        /// </summary>
        public static List<dmCreature> PlaceEncounterInArea(string encounterTable, WorldTile center, int iWidth, int iHeight, wgWorldData level, LocValue anchorLoc, int iLeash)
        {
            if (center == null) return new List<dmCreature>();
            string encounter = RollEncounterName(encounterTable, level.DetermineThreatFromLocation(center.Location), 0);
            return SpawnEncounter(encounter, center, iWidth, iHeight, level, anchorLoc, iLeash);
        }

        public static void PlaceSpecifcEncounterInArea(string encounter, WorldTile center, int iWidth, int iHeight, wgWorldData level, LocValue anchorLoc)
        {
            // This skips the table roll and spawns the named encounter. The leash is the larger of
            // the two half-extents.
            SpawnEncounter(encounter, center, iWidth, iHeight, level, anchorLoc, Math.Max(iWidth, iHeight));
        }

        private static List<dmCreature> SpawnEncounter(string encounter, WorldTile center, int iWidth, int iHeight, wgWorldData level, LocValue anchorLoc, int iLeash)
        {
            List<dmCreature> spawned = new List<dmCreature>();
            dmEncounterData data = theGame.GetGenerationDataArchetype(encounter) as dmEncounterData;
            if (data == null || center == null)
            {
                theGame.AddStringToConsole("^1Missing encounter " + encounter + "^7");
                return spawned;
            }
            foreach (dmEncounterElement element in data.encounterElements)
            {
                // An element without a quantity spawns one creature.
                int iCount = string.IsNullOrEmpty(element.quantity) ? 1 : GetIntValue(element.quantity);
                for (int i = 0; i < iCount; i++)
                {
                    WorldTile tile = FindFreeTileNear(level, center, iWidth, iHeight);
                    // Running out of free tiles ends the whole spawn and returns what was placed
                    // so far.
                    if (tile == null) return spawned;
                    dmCreature c = theGame.SpawnActorFromArchetype(element.monster) as dmCreature;
                    if (c == null)
                    {
                        theGame.AddStringToConsole("^1Missing monster " + element.monster + " in " + encounter + "^7");
                        // A missing monster archetype is reported and only that element's loop
                        // stops. Later elements still spawn.
                        break;
                    }
                    level.AddObjectToTile(c, tile);
                    if (anchorLoc.IsValid()) c.SetAnchorLocation(anchorLoc, iLeash);
                    spawned.Add(c);
                }
            }
            return spawned;
        }

        private static WorldTile FindFreeTileNear(wgWorldData level, WorldTile center, int iWidth, int iHeight)
        {
            for (int tries = 0; tries < 60; tries++)
            {
                // Offsets are uniform over ±iWidth. Width 3 gives RandomInt()%7-3, from -3 to 3. A
                // zero extent keeps that axis on center.
                int x = center.Location.X + (iWidth > 0 ? RandomInt() % (iWidth * 2 + 1) - iWidth : 0);
                int y = center.Location.Y + (iHeight > 0 ? RandomInt() % (iHeight * 2 + 1) - iHeight : 0);
                WorldTile t = level.GetTile(x, y);
                if (t != null && IsOpen(t) && t.IsEmpty()) return t;
            }
            // After 60 failed random picks a clear neighbour of center is used. It is returned
            // only if open, otherwise null.
            LocValue near = level.FindClearSpaceAdjacentTo(center.Location, false, false);
            WorldTile n = level.GetTile(near);
            return (n != null && IsOpen(n)) ? n : null;
        }

        /// <summary>
        /// Fills a room with an encounter from the level's table, spread over the whole room.
        /// </summary>
        public static void PlaceEncounterInThisRoom(dmDungeonRoom room, dmDungeonLevel level)
        {
            WorldTile center = level.GetTile(room.roomCenter);
            // The half-extents are half the room size minus one, never below zero. A 10-wide room
            // spreads creatures up to 4 tiles either side of centre.
            List<dmCreature> placed = PlaceEncounterInArea(level.dunData.strEncounterTable, center, Math.Max(room.roomWidth / 2 - 1, 0), Math.Max(room.roomHeight / 2 - 1, 0), level);
            foreach (dmCreature c in placed)
            {
                // Each placed creature is tied to this room through both room fields.
                c.iRoomNum = room.iRoomID;
                c.assignedRoom = room.iRoomID;
            }
        }

        public static void PlaceTrapsInThisRoom(string trapTable, ref dmDungeonRoom room, dmGame game, ref dmDungeonLevel level)
        {
            // A room gets 0, 1 or 2 traps. The Count check also prevents a modulo by zero for a
            // room with no tiles.
            int iTraps = RandomInt() % 3;
            for (int i = 0; i < iTraps && room.tilesInRoom.Count > 0; i++)
            {
                PlaceTrapOnTile(trapTable, level.GetTile(room.tilesInRoom[RandomInt() % room.tilesInRoom.Count]), game, level);
            }
        }

        public static void PlaceTrapsInThisHall(string trapTable, dmDungeonHall hall, dmGame game, ref dmDungeonLevel level)
        {
            // Corners are inclusive. NW (4,10) and SE (6,10) give a 3-by-1 hall, and a zero or
            // negative size places nothing.
            int w = hall.SECorner.X - hall.NWCorner.X + 1, h = hall.SECorner.Y - hall.NWCorner.Y + 1;
            if (w <= 0 || h <= 0) return;
            // A hall gets one or two traps at random tiles inside its rectangle.
            int iTraps = 1 + RandomInt() % 2;
            for (int i = 0; i < iTraps; i++)
            {
                PlaceTrapOnTile(trapTable, level.GetTile(hall.NWCorner.X + RandomInt() % w, hall.NWCorner.Y + RandomInt() % h), game, level);
            }
        }

        private static void PlaceTrapOnTile(string trapTable, WorldTile tile, dmGame game, dmDungeonLevel level)
        {
            // Traps go only on open, empty tiles not flagged as non-free space or stairs. A tile
            // rejected here costs that trap its placement.
            if (tile == null || !IsOpen(tile) || !tile.IsEmpty() || tile.bNotFreeSpaceOrStairs) return;
            string trapArch = RollOnTable(trapTable, level.DetermineThreatFromLocation(tile.Location));
            // An empty roll or "none" means this tile gets no trap.
            if (string.IsNullOrEmpty(trapArch) || trapArch == "none") return;
            dmActor trap = game.SpawnActorFromArchetype(trapArch);
            if (trap != null) level.AddObjectToTile(trap, tile);
        }

        #endregion
    }
}
