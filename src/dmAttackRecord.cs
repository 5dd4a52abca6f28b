/*
 * Holds one prepared attack until it lands and then applies it exactly once. Three setters record
 * the possible payloads: a power to launch from a creature between two locations, a power to
 * release on targets, or a script to run by itself. DeliverPayload is guarded by bDelivered. A
 * script payload replaces everything else, including damage. Otherwise the stored damage goes
 * through the defender's CalculateCombatDamage and TakeDamage and is logged unless silent, and
 * then both impact powers fire in that order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// One resolved attack waiting to land: the damage already worked out for the defender, plus
    /// the powers or script to set off on impact. Particles and emitters carry it until they hit.
    /// </summary>
    public class dmAttackRecord
    {
        public dmActor attackerActor;
        public dmCreature defenderActor;
        public dmItem attackerWeapon;
        public DamageTypes attackType;
        public List<DamageData> damageToDefender = new List<DamageData>();
        /// <summary>
        /// Set only by DeliverPayload as the health actually lost, so overkill is not counted:
        /// health 5 ending at -3 gives 5 - max(-3, 0) = 5.
        /// </summary>
        public int iFinalHPLossToDefender;
        public bool bSilent;

        /// <summary>
        /// Written together by SetImpactPowerToLaunch; the launch happens only when both the power
        /// and the launcher are non-null.
        /// </summary>
        dmSpecialPower impactPowerToLaunch;
        dmCreature impactPowerLauncher;
        bool bImpactPowerIsFree;
        dmSpecialPower impactPowerForTargets;
        dmActor impactPowerUser;
        string strScriptToLaunch;
        dmActor scriptLauncher;
        /// <summary>
        /// Shared by the launch power and the script payload, so whichever setter runs last decides
        /// the locations.
        /// </summary>
        LocValue startLocation;
        LocValue endLocation;
        /// <summary>
        /// Set before any effect runs, so a second call during or after delivery returns at once.
        /// </summary>
        bool bDelivered;

        public void SetImpactPowerToLaunch(dmSpecialPower power, dmCreature launcher, LocValue start, LocValue end, bool bFree)
        {
            impactPowerToLaunch = power;
            impactPowerLauncher = launcher;
            startLocation = start;
            endLocation = end;
            bImpactPowerIsFree = bFree;
        }

        public void SetImpactPowerToUseOnTargets(dmSpecialPower power, dmActor user)
        {
            impactPowerForTargets = power;
            impactPowerUser = user;
        }

        /// <summary>
        /// With a script set, DeliverPayload runs only the script and skips damage and both impact
        /// powers, whatever else has been set.
        /// </summary>
        public void SetPayloadToLaunchScriptAndNothingElse(dmActor launcher, LocValue start, LocValue end, string strScript)
        {
            scriptLauncher = launcher;
            startLocation = start;
            endLocation = end;
            strScriptToLaunch = strScript;
        }

        /// <summary>
        /// Lands the attack once: deals the stored damage, then sets off the impact power(s).
        /// </summary>
        public void DeliverPayload(dmGame theGame)
        {
            if (bDelivered)
                return;
            bDelivered = true;

            if (strScriptToLaunch != null)
            {
                GetPowerRunningScript().RunPowerLaunchScript(strScriptToLaunch, scriptLauncher, startLocation, endLocation, theGame);
                return;
            }

            // Only a living defender with queued damage is hurt; an absent or dead defender still
            // gets the impact powers below.
            if (defenderActor != null && !defenderActor.bDead && damageToDefender.Count > 0)
            {
                // the damages are as rolled: the defender's armor, resists and shields apply here
                dmCreature attacker = attackerActor as dmCreature;
                // Only creature attackers supply an armor-defeat value; any other attacker passes
                // 0.
                int iDefeatArmor = attacker != null ? attacker.GetBattleData().iDefeatArmor : 0;
                int iHealthBefore = defenderActor.health;
                // iAbsorbed and iReduced accumulate across every damage entry through the ref
                // parameters.
                int iTotal = 0, iAbsorbed = 0, iReduced = 0;
                List<string> dealt = new List<string>();
                foreach (DamageData dd in damageToDefender)
                {
                    // Overwrites each entry's amount in place with its mitigated value, floored at
                    // 0, so afterwards damageToDefender holds the final figures.
                    dd.iAmountOfDamage = Math.Max(0, defenderActor.CalculateCombatDamage(dd, attackerActor, iDefeatArmor, ref iAbsorbed, ref iReduced));
                    if (dd.iAmountOfDamage <= 0)
                        continue;
                    // iTotal is the sum of what TakeDamage reports and drives the floating number,
                    // while iFinalHPLossToDefender comes from the change in health.
                    iTotal += defenderActor.TakeDamage(dd, attackerActor);
                    dealt.Add(dmUtilities.CreateDamageString(dd));
                }
                iFinalHPLossToDefender = Math.Max(0, iHealthBefore - Math.Max(defenderActor.health, 0));

                if (!bSilent)
                {
                    // Two surviving entries are joined as "A + B"; if mitigation removed them all,
                    // the line reads "takes no damage".
                    theGame.AddStringToLog("^3" + defenderActor.Name + "^7 takes " + (dealt.Count > 0 ? string.Join(" + ", dealt.ToArray()) : "no") + "^7 damage"
                        + (attackerActor != null ? " from " + attackerActor.Name : "") + (iAbsorbed > 0 ? " (" + iAbsorbed + " absorbed)" : "") + ".", defenderActor);
                    if (iTotal > 0)
                        theGame.CreateFloatingText(iTotal.ToString(), false, Color.Red, defenderActor.Location, 1.2, 64);
                }
            }

            if (impactPowerToLaunch != null && impactPowerLauncher != null)
            {
                // The cost is charged only when the launch reports success and the power was not
                // marked free.
                if (impactPowerToLaunch.LaunchSpecialPower(impactPowerLauncher, startLocation, endLocation, theGame) && !bImpactPowerIsFree)
                    impactPowerToLaunch.PayForPower(impactPowerLauncher);
            }

            // Targets are centred on the defender's location, or on the user's own location when
            // there is no defender.
            if (impactPowerForTargets != null)
                impactPowerForTargets.ReleasePayloadOnTargets(impactPowerUser, defenderActor != null ? defenderActor.Location : impactPowerUser.Location);
        }

        // the launcher's own copy of the power whose script this is, else a plain power
        dmSpecialPower GetPowerRunningScript()
        {
            dmCreature creature = scriptLauncher as dmCreature;
            if (creature != null && creature.specialPowers != null)
            {
                // Matches the power whose strScriptFunctionName equals the script name; otherwise
                // a fresh dmSpecialPower is returned, so the caller always has an instance.
                dmSpecialPower power = creature.specialPowers.Find(p => p.strScriptFunctionName == strScriptToLaunch);
                if (power != null)
                    return power;
            }
            return new dmSpecialPower();
        }
    }
}
