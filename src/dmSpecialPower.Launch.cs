/*
 * Launches a special power for an actor and decides which objects it may hit. LaunchSpecialPower
 * first stores the start and end locations and may start a hero's rage. For a creature, it then
 * lets the creature's power modifiers run replacement scripts. After that it does one of three
 * things: hands the power's script to an origin emitter as a particle payload, runs the script at
 * once by reflection through RunPowerLaunchScript, or falls back to ExecuteSpecialPower.
 * PowerCanTargetThisObject filters targets by the power's friendly-fire type.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Reflection;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        public virtual bool LaunchSpecialPower(dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame)
        {
            // The locations are stored on the instance first, so they are already set when any
            // script below runs.
            storedStartLocation = startLocation;
            storedEndLocation = endLocation;
            if (bCauseRage && attacker is dmHero)
            {
                ((dmHero)attacker).BeginRage();
            }

            if (attacker is dmCreature)
            {
                //run power modifying scripts, if any
                bool bKeepRunningMainPowerScript = true;
                dmCreature attackingCreature = (dmCreature)attacker;
                CachedBattleData attackingCreatureData = attackingCreature.GetBattleData();
                // Every matching modifier runs its replacement script, but only the last result is
                // kept. For example, if the first returns false and the second true, the main
                // script still runs.
                foreach (dmPowerModifier thisPowerModifier in attackingCreatureData.powerModifiers)
                {
                    if ((thisPowerModifier.powersIModify != null) && (thisPowerModifier.powersIModify.Contains(ArchetypeName)) &&
                        (!String.IsNullOrEmpty(thisPowerModifier.strReplacementScript)))
                    {
                        bKeepRunningMainPowerScript = RunPowerLaunchScript(thisPowerModifier.strReplacementScript, attacker, startLocation, endLocation, theGame);
                    }
                }

                // Returning true here counts the power as launched without running the main script
                // or ExecuteSpecialPower.
                if (!bKeepRunningMainPowerScript) //some power modifier script replaced the main script, so we can bail out here
                    return true;
            }
            
            if (strScriptFunctionName != null)
            {
                // With an origin emitter, the script is not run now but carried as the particle
                // payload, and the launch reports true whatever the script later does.
                if (strOriginEmitter != null)
                {
                    dmEmitter powerEmitter = theGame.SpawnEmitterFromArchetype(strOriginEmitter);
                    powerEmitter.Location = attacker.Location;
                    powerEmitter.EndLocation = (Vector2)endLocation;
                    if (powerEmitter.bShouldAnchorToConsumedActor)
                    {
                        // Anchoring to the consuming actor takes precedence over
                        // bShouldAnchorEffects.
                        powerEmitter.SetAnchorActor((dmActor)attacker.objectConsumingMe);
                    }
                    else if (powerEmitter.bShouldAnchorEffects)
                    {
                        powerEmitter.SetAnchorActor(attacker);
                    }

                    dmAttackRecord particlePayload = new dmAttackRecord();
                    particlePayload.SetPayloadToLaunchScriptAndNothingElse(attacker, startLocation, endLocation, strScriptFunctionName);
                    powerEmitter.SetParticlePayload(particlePayload);
                    return true;
                }
                else
                {
                    return RunPowerLaunchScript(strScriptFunctionName, attacker, startLocation, endLocation, theGame);
                }
            }
            else
            {
                return ExecuteSpecialPower(attacker, startLocation, endLocation, theGame);
            }
        }

        public bool RunPowerLaunchScript(String scriptToRun, dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame)
        {
            object[] parameters = new object[] { attacker, startLocation, endLocation };
            // GetMethod finds a public method by name on the runtime type. The script receives
            // only the attacker and the two locations, not theGame.
            System.Reflection.MethodInfo method = this.GetType().GetMethod(scriptToRun);
            method.Invoke(this, parameters);

            // The result is whatever bScriptSucceeded holds once the invoked script returns.
            return bScriptSucceeded;
        }      
        
        public bool PowerCanTargetThisObject(dmActor powerInvoker, dmObject target)
        {
            if (powerInvoker is dmCreature)
            {
                dmCreature creaturePowerInvoker = (dmCreature)powerInvoker;
                if (target is dmCreature)
                {
                    dmCreature targetVictim = (dmCreature)target;
                    // Friendship is judged against the invoker's allegiance string. Any other
                    // friendly-fire type allows every creature.
                    switch (friendlyFireType)
                    {
                        case PowerFriendlyFireType.only_target_friendlies:
                            return targetVictim.IsFriendOf(creaturePowerInvoker.strMyAllegiance);
                        case PowerFriendlyFireType.only_target_foes:
                            return(!targetVictim.IsFriendOf(creaturePowerInvoker.strMyAllegiance));
                        default:
                            return true;
                    }
                }
            }
            else if ((powerInvoker is dmTrap) && (target is dmCreature))
            {
                dmCreature targetVictim = (dmCreature)target;
                switch (friendlyFireType)
                {
                    case PowerFriendlyFireType.only_target_friendlies:
                        return targetVictim is dmMonster;
                    case PowerFriendlyFireType.only_target_foes:
                        return targetVictim is dmHero;
                    default:
                        return true;
                }
            }

            // Non-creature targets, and invokers that are neither creatures nor traps, are never
            // valid.
            return false;
        }
    }
}
