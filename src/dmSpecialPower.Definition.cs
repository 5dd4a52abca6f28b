/*
 * Fills a special power from its definition text, copies a defined power onto a fresh instance,
 * works out and charges its casting costs, and maps the tiles its area shapes cover.
 * BuildFromEntityDef reads key/value pairs into fields, and InitFromArchetype copies those fields
 * onto a new instance, rolling its starting stamina cost and setting its cooldown to zero.
 * CanPayCastingCost checks the costs and PayForPower charges them; PayForPower also sets the
 * cooldown and skips the charge when the one-cast no-charge flag is set. MarkTargetedArea merges
 * the ray, burst, cross, cone, blast, line and sweep shapes into one list of tile IDs, using
 * GetTargetsInCross and GetTargetsInCone for two of them. OnPowerTargetKilled relaunches a copy
 * with one fewer repeat.
 */
using System.Collections.Generic;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData
    {
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // GetKeyAndValue fills these two on each pass. The kind is lowercased, so every key
            // match below ignores case, while a value keeps its case unless its branch lowercases
            // it.
            string theKind = null;
            string theValue = null;

            // Reading starts from the first pair of the definition.
            def.ResetCounter();
            // Every path through the loop body calls def.Advance exactly once: in the equipped,
            // dealdamage or targettile branch, or after the switch. The two status effect checks
            // below never advance, so their keys also reach the switch, match no case there and
            // are stepped past by the Advance after it; an extra Advance in those checks would
            // skip the next pair.
            while (def.GetKeyAndValue(ref theKind, ref theValue))
            {
                theKind = theKind.ToLowerInvariant();

                // The length guard keeps Substring from throwing on shorter keys. This is a prefix
                // match, so any key that begins with statuseffect counts, and several can appear
                // with different endings, such as statuseffect1 and statuseffect2.
                if (theKind.Length >= 12)
                {
                    if (theKind.Substring(0, 12) == "statuseffect")
                    {
                        // The value is an effect name, optionally followed by a number after a
                        // space or comma. For example, "burn" stores burn with 100 and "burn 40"
                        // stores burn with 40. The name is stored with its case as given.
                        var seArray = theValue.Split(new char[] { ' ', ',' });
                        if (seArray.Length == 1)
                        {
                            statusEffectsApplied.Add(seArray[0], 100);
                        }
                        else
                        {
                            statusEffectsApplied.Add(seArray[0], dmUtilities.GetIntValue(seArray[1]));
                        }
                    }
                }

                if (theKind.Length >= 16)
                {
                    // A selfstatuseffect key doesn't begin with statuseffect, so these values go
                    // only to the caster list, lowercased and without a number.
                    if (theKind.Substring(0, 16) == "selfstatuseffect")
                    {
                        statusEffectsOnCaster.Add(theValue.ToLowerInvariant());
                    }
                }

                // Each equipped line ORs one more item flag into requiredWeapon, so several lines
                // widen the set of allowed items rather than replace it.
                if (theKind.Length >= 8 && theKind.Substring(0, 8) == "equipped")
                {
                    ulong item = (ulong)dmUtilities.GetItemInfoFromString(theValue);
                    requiredWeapon |= item; // eg equipped weapon = sword, equipped weapon = dagger
                    def.Advance();
                }
				else if(theKind.Length >= 10 && theKind.Substring(0, 10) == "dealdamage")
				{
                    // Each dealdamage line appends one more modifier built from the lowercased
                    // value, so a power can deal several damage parts.
                    magicDamageToDeal.Add(new dmDamageModifier(theValue.ToLowerInvariant()));
	                def.Advance();
				}
				else if(theKind.Length >= 10 && theKind.Substring(0, 10) == "targettile")
				{
	                // Enum.Parse is case-sensitive here because this value isn't lowercased, and
	                // it throws on a name that PowerTargetingRequirements doesn't define. Several
	                // targettile lines OR their flags together.
	                tileTargetFlags |= (int)System.Enum.Parse(typeof(PowerTargetingRequirements), theValue);
	                def.Advance();
				}
				else
                {
                    // A key that matches no case changes nothing. Where two keys set one field,
                    // such as stamcost and staminacost, description and menudescription, or cone
                    // and conelength, the later line in the definition wins.
                    switch(theKind)
                    {
                        case "powername":					strPowerName = theValue; break;
                        case "stamcost":					strBaseStamCost = theValue.ToLowerInvariant(); break;
                        case "staminacost":					strBaseStamCost = theValue.ToLowerInvariant(); break;
                        case "manacost":
                            strBaseManaCost = theValue.ToLowerInvariant();
                            break;
                        case "irecost":						strIreCost = theValue.ToLowerInvariant(); break;
                        case "consumepulses":
                            strDeadpulsesCost = theValue.ToLowerInvariant();
                            break; // eg deadpulses = all
                        case "description":					strMenuDescription = theValue; break;
                        case "menudescription":				strMenuDescription = theValue; break;
                        case "var1":						tooltipVar1 = theValue; break;
                        case "var2":						tooltipVar2 = theValue; break;
                        case "var3":						tooltipVar3 = theValue; break;
                        case "flavor":						strFlavorText = theValue; break;
                        case "channelstring":				strChannelingString = theValue; break;
                        // The dmscript_ prefix is added here with the value's case kept, while the
                        // script key below lowercases its value before adding the same prefix.
                        case "channelscript":				strScriptOnBeginChanneling = "dmscript_" + theValue; break;
                        case "casttime":					iCastingTime = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "autoranged_count":			iAutoRangedAttacks = dmUtilities.GetIntValue(theValue); break;
                        
                        case "dash":
                            {
                                // Any dash value sets the Dash move type. Only "unstoppable",
                                // compared without regard to case, also sets bDashThroughAnything.
                                if (theValue.ToLower() == "unstoppable")
                                { 
                                    bDashThroughAnything = true; 
                                }
                                powerMoveType = SpecialMovementType.Dash;
                            }
                            break;

                        // Teleport, jump and knockback_self ignore their value, since the move
                        // type comes from the key alone. Whichever of these keys or dash comes
                        // last decides powerMoveType.
                        case "teleport":					powerMoveType = SpecialMovementType.Teleport; break;
                        case "jump":						powerMoveType = SpecialMovementType.Jump; break;
                        case "knockback_self":				powerMoveType = SpecialMovementType.Knockback; break;
                        case "swap":						bSwapAttack = dmUtilities.ParseBoolean(theValue); break; // swaps caster & target position

                        case "rage":						bCauseRage = dmUtilities.ParseBoolean(theValue); break;		// claws
                        case "effectinfo":					strActiveEffectInfo = theValue; break;						// bargain, ten lights of lamech
                        case "movespeed_self":				fMoveSpeed = dmUtilities.GetFloatValue(theValue); break; 

                        case "attackowntile":				bAttackOwnTile = dmUtilities.ParseBoolean(theValue); break;

                        // targeting
                        case "burstradius":					iBurstRadius = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "cone":						iConeLength = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "conelength":					iConeLength = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "sweep":						iSweepRange = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "line":						iLineDistance = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "blastradius":					iBlastRadius = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "chain":						iChainAttackCount = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "chainrange":					iChainAttackReach = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "targethopping":				bUseTargetHopping = dmUtilities.ParseBoolean(theValue); break;
                        case "cross":						iCrossSize = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "raylength":					iRayLength = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "raybounces":					iRayBounces = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "icon":
                            {
                                // The value is "column,row" as two integers. A value with no comma
                                // leaves a single token, and tokens[1] then throws
                                // IndexOutOfRangeException.
                                string[] tokens = theValue.Split(new char[] { ',' });
                                vPowerIconIndex = new Microsoft.Xna.Framework.Vector2(dmUtilities.GetIntValue(tokens[0]), dmUtilities.GetIntValue(tokens[1]));
                            }
                            break;

                        case "powershouldtarget":
                            {
                                var theText = theValue.ToLowerInvariant();
                                // The break inside this block leaves the switch just like the one
                                // after the block, so Advance still runs. Without this key
                                // friendlyFireType keeps whatever it already held; any text other
                                // than friendly, anyone or everyone stops loading with an
                                // exception.
                                if (theText == "friendly")
                                {
                                    friendlyFireType = PowerFriendlyFireType.only_target_friendlies;
                                    break;
                                }
                                if (theText != "anyone" && theText != "everyone") throw new System.Exception("PowerFriendlyFireType needs to be unset, 'friendly', or 'anyone'");
                                friendlyFireType = PowerFriendlyFireType.target_anyone;
                            }
                            break;


                        // As with equipped, each requiresarmor line ORs its item flag into
                        // requiredArmor.
                        case "requiresarmor":				requiredArmor |= (ulong)dmUtilities.GetItemInfoFromString(theValue); break; // eg equipped weapon = sword, equipped weapon = dagger

                        case "chainparticle":
                            strChainParticleArc = theValue.ToLowerInvariant();
                            break; // tells what kind of arcforall particles to hook up, eg "ac_shock"

                        // notargets and unidonly act on the key alone, so any value, even "false",
                        // sets their flag. blindfire is inverted: blindfire = true makes
                        // bRequiresLOS false.
                        case "notargets":					bNeedsTargets = false; break;
                        case "blindfire":					bRequiresLOS = !dmUtilities.ParseBoolean(theValue); break;
                        case "nummeleeattacks":				iNumMeleeAttacks = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "numrangedattacks":			iNumRangedAttacks = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "nummagicattacks":				iNumMagicAttacks = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        // This key sets the same ranged attack count as numrangedattacks and also
                        // marks those attacks silent; whichever of the two keys comes last sets
                        // the count.
                        case "silentrangedattacks":			iNumRangedAttacks = dmUtilities.GetIntValue(theValue.ToLowerInvariant());
                                                            bSilentRangedAttacks = true;
                                                            break;
                        
                        // This one key both turns on launching smaller powers and names the
                        // emitter they use.
                        case "usesmalleremitter":			bPowerLaunchesSmallerPowers = true;
                                                            strSmallerPowerEmitter = theValue.ToLowerInvariant(); break;
                        case "smalleremittershots":			iSmallerEmitterShots = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "smallerpower":				strSmallerPowerToCast = theValue.ToLowerInvariant(); break;

                        case "selectrange":					iSelectRange = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "repeatonkill":				iRepeatOnKill = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "healing":						strHealing = theValue.ToLowerInvariant(); break;
                        case "callbanner":					strBannerToCall = theValue.ToLowerInvariant(); break;
                        case "knockback":					iKnockBackDistance = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "bullrush":					iBullRushDistance = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;
                        case "charge":						bChargeAttack = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "cooldown":					strCooldownRounds = theValue.ToLowerInvariant(); break;
                        case "hitmod":						fHitMod = dmUtilities.GetFloatValue(theValue.ToLowerInvariant()); break;
                        case "damagemod":					fDamageMod = dmUtilities.GetFloatValue(theValue.ToLowerInvariant()); break;
                        case "cantmiss":					bCantMiss = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "magicscore":					fPercentOfMagicScoreToUse = dmUtilities.GetFloatValue(theValue.ToLowerInvariant()); break;
                        // Each pair of spellings in these three groups writes the same field.
                        case "impactburst":
                        case "impact_burst":				impact_burst = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;

                        case "impactblast":
                        case "impact_blast":				impact_blast = dmUtilities.GetIntValue(theValue.ToLowerInvariant()); break;

                        case "impactdamage":
                        case "impact_damage":				impact_damage = theValue.ToLowerInvariant(); break;

                        case "originemitter":				strOriginEmitter = theValue.ToLowerInvariant(); break;
                        case "destemitter":					strDestinationEmitter = theValue.ToLowerInvariant(); break;
                        case "hittargetemitter":			strHitTargetEmitter = theValue.ToLowerInvariant(); break;
                        case "plantemitter":				strEmitterWhilePlanted = theValue.ToLowerInvariant(); break;
                        case "revealstairs":				bRevealStairs = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "revealloots":					bRevealLoots = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "revealmonsters":				bRevealMonsters = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "targetingreason":				strTargetingReason = theValue; break;
                        case "castingstring":				strCastingString = theValue; break;		// multiple strings separated by actual "\n" chars
                        case "silent":						bExecuteSilently = dmUtilities.ParseBoolean(theValue); break;		// true for most spells, false for combat maneuvers
                        case "conjure":						strConjureActor = theValue.ToLowerInvariant(); break;			// spell produces a temporary dmActor
                        case "conjurecount":				strNumConjurations = theValue.ToLowerInvariant(); break;		// will the spell conjure more than 1 actor?
						case "hazard":
						case "throwhazard":					strHazard = theValue.ToLowerInvariant(); break;		// createhazard(launcher, "element", fromTile, toTile) - eg "fog"

                        case "castonce":					bCastOnce = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "fireonimpact":				bPowerHasParticlePayload = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "usedonitem":
                        case "useonitem":					bPowerIsUsedOnItem = dmUtilities.ParseBoolean(theValue.ToLowerInvariant()); break;
                        case "targetitemtype":				strTypeOfItemToTarget = theValue; break;			// eg Amulet, Sword, Helm, Gloves, Boots, Torso, Ring, AxeQueen (weapon)
                        case "unidonly":					bOnlyTargetMagicUnid = true; break;

                        case "script":						strScriptFunctionName = "dmscript_" + theValue.ToLowerInvariant(); break;
                    }

                    def.Advance();
                }
            }

            // The base class reads the definition only after this loop has walked all of its
            // pairs.
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            // The cast throws InvalidCastException if the data passed in is of another generator
            // type.
            dmSpecialPower arc = (dmSpecialPower)_arc;

            strPowerName = arc.strPowerName;
            strBaseStamCost = arc.strBaseStamCost;
            strBaseManaCost = arc.strBaseManaCost;
            strIreCost = arc.strIreCost;
            strMenuDescription = arc.strMenuDescription;
            tooltipVar1 = arc.tooltipVar1;
            tooltipVar2 = arc.tooltipVar2;
            tooltipVar3 = arc.tooltipVar3;
            strFlavorText = arc.strFlavorText;
            iCastingTime = arc.iCastingTime;
            strChannelingString = arc.strChannelingString;
            strScriptOnBeginChanneling = arc.strScriptOnBeginChanneling;

            bDashThroughAnything = arc.bDashThroughAnything;
            powerMoveType = arc.powerMoveType;
            bSwapAttack = arc.bSwapAttack;

            bAttackOwnTile = arc.bAttackOwnTile;

            // targeting
            iBurstRadius = arc.iBurstRadius;
            iConeLength = arc.iConeLength;
            iLineDistance = arc.iLineDistance;
            iSelectRange = arc.iSelectRange;
            iSweepRange = arc.iSweepRange;
            iBlastRadius = arc.iBlastRadius;
            iRayBounces = arc.iRayBounces;
            iRayLength = arc.iRayLength;
            iAutoRangedAttacks = arc.iAutoRangedAttacks;
            bUseTargetHopping = arc.bUseTargetHopping;
            bChargeAttack = arc.bChargeAttack;

            bCauseRage = arc.bCauseRage;
            strActiveEffectInfo = arc.strActiveEffectInfo;
            
            fHitMod = arc.fHitMod;
            fDamageMod = arc.fDamageMod;
            bCantMiss = arc.bCantMiss;

            vPowerIconIndex = arc.vPowerIconIndex;

            bRevealMonsters = arc.bRevealMonsters;
            bRevealLoots = arc.bRevealLoots;
            bRevealStairs = arc.bRevealStairs;

            bOnlyTargetMagicUnid = arc.bOnlyTargetMagicUnid;
            bPowerIsUsedOnItem = arc.bPowerIsUsedOnItem;
            strTypeOfItemToTarget = arc.strTypeOfItemToTarget;

            bRequiresLOS = arc.bRequiresLOS;
            bNeedsTargets = arc.bNeedsTargets;

            iKnockBackDistance = arc.iKnockBackDistance;
            iBullRushDistance = arc.iBullRushDistance;
            iNumMeleeAttacks = arc.iNumMeleeAttacks;
            iNumRangedAttacks = arc.iNumRangedAttacks;
            bSilentRangedAttacks = arc.bSilentRangedAttacks;
            iNumMagicAttacks = arc.iNumMagicAttacks;
            strBannerToCall = arc.strBannerToCall;
            strHealing = arc.strHealing;

            requiredWeapon = arc.requiredWeapon;
            requiredArmor = arc.requiredArmor;

            strOriginEmitter = arc.strOriginEmitter;
            strDestinationEmitter = arc.strDestinationEmitter;
            strHitTargetEmitter = arc.strHitTargetEmitter;
            strEmitterWhilePlanted = arc.strEmitterWhilePlanted;

            impact_burst = arc.impact_burst;
            impact_blast = arc.impact_blast;
            impact_damage = arc.impact_damage;

            strTargetingReason = arc.strTargetingReason;
            strCastingString = arc.strCastingString;

            bExecuteSilently = arc.bExecuteSilently;

            strConjureActor = arc.strConjureActor;
            strNumConjurations = arc.strNumConjurations;
			strHazard = arc.strHazard;

            iChainAttackCount = arc.iChainAttackCount;
            iChainAttackReach = arc.iChainAttackReach;
            iCrossSize = arc.iCrossSize;
            strChainParticleArc = arc.strChainParticleArc;

            fPercentOfMagicScoreToUse = arc.fPercentOfMagicScoreToUse;

            bCastOnce = arc.bCastOnce;
            bPowerHasParticlePayload = arc.bPowerHasParticlePayload;

            strScriptFunctionName = arc.strScriptFunctionName;

            bPowerLaunchesSmallerPowers = arc.bPowerLaunchesSmallerPowers;
            iSmallerEmitterShots = arc.iSmallerEmitterShots;
            strSmallerPowerEmitter = arc.strSmallerPowerEmitter;
            strSmallerPowerToCast = arc.strSmallerPowerToCast;

            iRepeatOnKill = arc.iRepeatOnKill;

            tileTargetFlags = arc.tileTargetFlags;

            strDeadpulsesCost = arc.strDeadpulsesCost;

            // These two collections are added to rather than replaced, so anything this instance
            // already held in them stays alongside the archetype's entries.
            foreach (KeyValuePair<string, int> kvp in arc.statusEffectsApplied)
            {
                statusEffectsApplied.Add(kvp.Key, kvp.Value);
            }

            foreach(var s in arc.statusEffectsOnCaster)
            {
                statusEffectsOnCaster.Add(s);
            }

            // A new list is made, so damage modifiers added to this power later leave the
            // archetype's list unchanged.
            magicDamageToDeal = new System.Collections.Generic.List<dmDamageModifier>();
            foreach(var x in arc.magicDamageToDeal)
            {
                magicDamageToDeal.Add(x);
            }

            // The starting stamina cost is one roll of the base dice string. PayForPower adds a
            // fresh roll after each charged cast, so this instance's cost climbs with use while
            // the base string stays the same.
            iCurrentStamCost = dmUtilities.RollDice(strBaseStamCost);
            strCooldownRounds = arc.strCooldownRounds;
            // Every new instance starts with a cooldown of zero rounds.
            iCooldownRounds = 0;

            friendlyFireType = arc.friendlyFireType;

            // Each instance gets its own ten-slot array, so values one instance stores are never
            // seen by another.
            iStoredValues = new int[10];

            // The base class copies its own data last.
            base.InitFromArchetype(_arc);
        }

        //--------------------------------
        //
        // Gets the targeting size/range of the power modified by a player creature's various abilities and class features
        //
        //--------------------------------
        public int GetSelectRange(dmCreature caster)
        {
            // Starts from the defined select range and adds iRangeModifier from each of the
            // caster's power modifiers whose list names this power's ArchetypeName. For example,
            // range 5 with modifiers of +2 and -1 that both name it gives 6. Modifiers without a
            // list are skipped.
            int iRange = iSelectRange;

            CachedBattleData battleData = caster.GetBattleData();

            // Check caster's power modifiers, eg. Bowman Accuracy
            foreach (dmPowerModifier powerModifier in battleData.powerModifiers)
            {
                if (powerModifier.powersIModify != null && powerModifier.powersIModify.Contains(ArchetypeName))
                {
                    iRange += powerModifier.iRangeModifier;
                }
            }

            return iRange;
        }

        //--------------------------------
        //
        // This method simply builds a string out of the powers equipement requirements if needed
        //
        //--------------------------------
        public string GetGearRequirementsString()
        {
            // Returns an empty string when neither requirement is set. With both set it reads the
            // fixed prefix, the weapon text, " and ", then the armor text; with only armor set,
            // the prefix goes before the armor text.
            string requirementsList = "";
            if (requiredWeapon != 0)
            {
                requirementsList = "৽ ࢫ " + dmUtilities.GetItemInfoStringFromEnum(requiredWeapon);

            }
            if (requiredArmor != 0)
            {
                if (requirementsList != "")
                {
                    requirementsList += " and " + dmUtilities.GetItemInfoStringFromEnum(requiredArmor);
                }
                else
                {
                    requirementsList = "৽ ࢫ " + dmUtilities.GetItemInfoStringFromEnum(requiredArmor);
                }
            }

            return requirementsList;
        }

        //--------------------------------
        //
        // Do we have enough stamina, mana, etc to activate the power?
        //
        //--------------------------------
        public bool CanPayCastingCost(dmCreature caster)
        {
            // A free next cast skips every check below.
            if (bNextCastIsFree) return true;

            // Mana requirement
            int mCost = dmUtilities.RollDice(strBaseManaCost);
            if (caster.mana < mCost)
            {
                return false;
            }

            // Stamina requirement
            if (caster.stamina < iCurrentStamCost)
            {
                return false;
            }

            // IRE requirement
            if (bCauseRage && caster.ireValue < 1.0f)
            {
                return false;
            }
            // IRE how much?
            if (strIreCost != null && strIreCost != "")
            {
                // The ire cost is parsed as a float and only compared here; PayForPower takes no
                // ire.
                if (caster.ireValue < dmUtilities.GetFloatValue(strIreCost))
                {
                    return false;
                }
            }

            // Deadpulses requirement
            int numDeadpulses = caster.GetDeadpulses();
            // Any deadpulses cost, including "all", needs at least one deadpulse, and "all" then
            // passes without counting. A numeric string needs that many: a cost of 3 with 2
            // deadpulses fails.
            if (strDeadpulsesCost != null && numDeadpulses <= 0)
            {
                return false;
            }
            if (strDeadpulsesCost == "all") return true;

            int cost = dmUtilities.GetIntValue(strDeadpulsesCost);
            if (numDeadpulses < cost)
            {
                return false;
            }

            return true;
        }

        // How much stamina would this cost?
        public int GetBaseStaminaCost(dmCreature caster)
        {
            // Unlike GetStaminaCost, this parses the base string as a single integer instead of
            // using the rolled, use-grown current cost.
            int baseCost = dmUtilities.GetIntValue(strBaseStamCost);

            CachedBattleData battleData = caster.GetBattleData();
            return GetNewCostBasedOnValue(battleData.fStamCostReduction, baseCost);
        }

        /// <summary>
        /// Subtracts fAdjustment, taken as a fraction of iValue and truncated toward zero, with at
        /// least one point either way once the fraction isn't zero. For example, 0.25 on 10 gives
        /// 10 - 2 = 8. Then 0.05 on 10 truncates to 0, is raised to 1, and gives 9, while -0.05 on
        /// 10 becomes -1 and gives 11. A zero fraction returns iValue unchanged.
        /// </summary>
        int GetNewCostBasedOnValue(float fAdjustment, int iValue)
        {
            int iAdjustment = 0;
            if (fAdjustment != 0)
            {
                iAdjustment = (int)(fAdjustment * iValue);
                if (fAdjustment > 0)
                {
                    iAdjustment = System.Math.Max(iAdjustment, 1);
                }
                else
                    if (fAdjustment < 0)
                    {
                        iAdjustment = System.Math.Min(iAdjustment, -1);
                    }
            }
            return iValue - (iAdjustment);

        }

        // How much stamina would this cost?
        public int GetStaminaCost(dmCreature caster)
        {
            CachedBattleData battleData = caster.GetBattleData();
            // The reduction applies to the current, use-grown cost, and this is the amount
            // PayForPower takes.
            return GetNewCostBasedOnValue(battleData.fStamCostReduction, iCurrentStamCost);
        }

        public int GetManaCost(dmCreature caster)
        {
            CachedBattleData battleData = caster.GetBattleData();
            // Mana here parses the string as one integer, while CanPayCastingCost and PayForPower
            // roll it as dice.
            return GetNewCostBasedOnValue(battleData.fManaCostReduction, dmUtilities.GetIntValue(strBaseManaCost));
        }

        //--------------------------------
        //
        // Reduce stamina, etc. needed to power this attack by whatever's needed
        //
        //--------------------------------
        public void PayForPower(dmCreature caster)
        {
            // Reset regeration rate if power cost us anything!
            if (iCurrentStamCost > 0)
            {
                // The caster's stamina regeneration restarts only when the current stamina cost is
                // above zero.
                caster.ResetStaminaRegen();
            }

            // The cooldown is set whether or not resources are charged. With no cooldown string it
            // is six rounds.
            if (strCooldownRounds != null && strCooldownRounds != "")
            {
                iCooldownRounds = dmUtilities.GetIntValue(strCooldownRounds);
            }
            else
            {
                iCooldownRounds = 6;
            }

            // When the bit tested here is set in the caster's enabled class features, any cooldown
            // above two rounds drops to two.
            if ((caster.enabledClassFeatures & 33554432) != 0)
            {
                if (iCooldownRounds > 2) iCooldownRounds = 2;
            }

            // A cast with bDontChargeResourcesThisCast set pays nothing but still gets its
            // cooldown. The flag is cleared at the end, so the next cast pays again.
            if (!bDontChargeResourcesThisCast)
            {
                caster.mana -= dmUtilities.RollDice(strBaseManaCost);
                // Stamina is taken at the reduced cost first, and only then does the stored cost
                // grow by a fresh roll. For example, a current cost of 4 with no reduction takes
                // 4, and a roll of 3 then makes the next cost 7.
                caster.stamina -= GetStaminaCost(caster);
                iCurrentStamCost += dmUtilities.RollDice(strBaseStamCost);

                // Deplete deadpulses if needed.  "all" consumes every one - really only for special cases
                if (strDeadpulsesCost == "all")
                {
                    caster.ConsumeAllDeadpulses();
                }
                else
                {
                    // A numeric string is negated and passed as a change, so "2" takes away two
                    // deadpulses.
                    caster.ChangeDeadpulses(dmUtilities.GetIntValue(strDeadpulsesCost) * -1);
                }
            }

            // This is set on every payment, charged or not.
            bHasBeenCastOnce = true;
            bDontChargeResourcesThisCast = false;
        }

        public List<WorldTile> GetTargetsInCross(WorldTile crossCenter, int iCrossSize)
        {
            var tilesInPower = new List<WorldTile>();
            // The center is always included, so a cross size of zero yields just that one tile.
            tilesInPower.Add(crossCenter);

            if (iCrossSize > 0)
            {
                // Steps through every second direction value from CD_N up to CD_MAX, walking one
                // arm for each.
                for (CompassDirection cd = CompassDirection.CD_N; cd < CompassDirection.CD_MAX; cd += 2)
                {
                    WorldTile checkTile = crossCenter;

                    // Each arm walks outward up to iCrossSize tiles, and setting ray to iCrossSize
                    // ends the arm early. A wall or a tile that blocks line of sight ends it
                    // without being added, and so does leaving the map or reaching a clipped tile.
                    // On open floor, size 2 adds two tiles per arm besides the center.
                    for (int ray = 0; ray < iCrossSize; ray++)
                    {
                        checkTile = dmUtilities.theGame.theCurrentLevel.GetTileNeighbor(checkTile, cd);
                        if (checkTile != null && !checkTile.bClipped)
                        {
                            // If we hit a wall then stop this iCrossSize loop but continue on to the next compassdirection
                            if (checkTile.IsWall() || checkTile.BlocksLOS()) ray = iCrossSize;
                            else tilesInPower.Add(checkTile);
                        }
                        else
                        {
                            ray = iCrossSize;
                        }
                    }
                }
            }

            return tilesInPower;
        }

        public List<WorldTile> GetTargetsInCone(WorldTile coneOrigin, CompassDirection coneDirection, int iLength)
        {
            // These are the two sideways directions the cone widens in. They stay CD_MAX for any
            // direction outside the eight listed below.
            CompassDirection leftOfConeDir = CompassDirection.CD_MAX;
            CompassDirection rightOfConeDir = CompassDirection.CD_MAX;

            var tilesInPower = new List<WorldTile>();

            // Each of the eight directions picks its two sideways directions from this table; for
            // N, E, S and W they are the two perpendicular directions.
            switch (coneDirection)
            {
                case CompassDirection.CD_N:
                    leftOfConeDir = CompassDirection.CD_E;
                    rightOfConeDir = CompassDirection.CD_W;
                    break;
                case CompassDirection.CD_NE:
                    leftOfConeDir = CompassDirection.CD_S;
                    rightOfConeDir = CompassDirection.CD_W;
                    break;
                case CompassDirection.CD_E:
                    leftOfConeDir = CompassDirection.CD_N;
                    rightOfConeDir = CompassDirection.CD_S;
                    break;
                case CompassDirection.CD_SE:
                    leftOfConeDir = CompassDirection.CD_N;
                    rightOfConeDir = CompassDirection.CD_W;
                    break;
                case CompassDirection.CD_S:
                    leftOfConeDir = CompassDirection.CD_E;
                    rightOfConeDir = CompassDirection.CD_W;
                    break;
                case CompassDirection.CD_SW:
                    leftOfConeDir = CompassDirection.CD_E;
                    rightOfConeDir = CompassDirection.CD_N;
                    break;
                case CompassDirection.CD_W:
                    leftOfConeDir = CompassDirection.CD_N;
                    rightOfConeDir = CompassDirection.CD_S;
                    break;
                case CompassDirection.CD_NW:
                    leftOfConeDir = CompassDirection.CD_E;
                    rightOfConeDir = CompassDirection.CD_S;
                    break;
            };

            wgWorldData theLevel = dmUtilities.theGame.theCurrentLevel;

            // Step i moves the spine one tile further in coneDirection and adds up to i tiles on
            // each side of it. On open ground, length 3 therefore gives 1 + 3 + 5 = 9 tiles before
            // filtering. A missing or clipped spine tile ends the cone by setting i to iLength.
            for (int i = 0; i < iLength; i++)
            {
                // coneOrigin is reused as the moving spine tile, so the caster's own tile is never
                // added.
                coneOrigin = theLevel.GetTileNeighbor(coneOrigin, coneDirection);
                if (coneOrigin != null && !coneOrigin.bClipped)
                {
                    tilesInPower.Add(coneOrigin);

                    WorldTile leftSideCheck = coneOrigin;
                    WorldTile rightSideCheck = coneOrigin;
                    bool bCheckLeft = true;
                    bool bCheckRight = true;
                    // Each side is walked outward from the spine tile and stops for good at its
                    // first missing or clipped tile, so one side can be cut short while the other
                    // keeps going.
                    for (int distOut = 0; distOut < i; distOut++)
                    {
                        if (bCheckLeft)
                        {
                            leftSideCheck = theLevel.GetTileNeighbor(leftSideCheck, leftOfConeDir);
                            if (leftSideCheck == null || leftSideCheck.bClipped)
                            {
                                bCheckLeft = false;
                            }
                        }
                        if (bCheckRight)
                        {
                            rightSideCheck = theLevel.GetTileNeighbor(rightSideCheck, rightOfConeDir);
                            if (rightSideCheck == null || rightSideCheck.bClipped)
                            {
                                bCheckRight = false;
                            }
                        }
                        if (bCheckLeft)
                        {
                            tilesInPower.Add(leftSideCheck);
                        }
                        if (bCheckRight)
                        {
                            tilesInPower.Add(rightSideCheck);
                        }
                    }
                }
                else
                {
                    i = iLength;
                }
            }

            // Walls don't stop the walk above, so the cone can spread past them; here only tiles
            // the hero currently sees and that aren't walls are kept.
            tilesInPower.RemoveAll(tile => !tile.bHasHeroLOS);
            tilesInPower.RemoveAll(tile => tile.IsWall());

            return tilesInPower;
        }


        public virtual List<int> MarkTargetedArea(dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame)
        {
            // The list can hold the same tile ID more than once. Only ray tiles are checked
            // against it, and every later shape adds whatever it finds.
            var tilesMarked = new List<int>();

            var direction = dmUtilities.GetDirectionFrom(startLocation, endLocation);
            // When start and end are the same tile there is no heading, so east is used for the
            // cone, blast, line and sweep shapes below.
            if (startLocation == endLocation)
            {
                direction = CompassDirection.CD_E;
            }

            var tileAtEnd = theGame.theCurrentLevel.GetTile(endLocation);
            var tileAtStart = theGame.theCurrentLevel.GetTile(startLocation);

            if (tileAtEnd != null)
            {
                tilesMarked.Add(tileAtEnd.iTileID);
            }

            // Ray tiles come from the targeting icon's current ray, not from the start and end
            // passed in.
            if (iRayLength > 0 && theGame.targetingIcon.targetingRay != null)
            {
                var ray = theGame.targetingIcon.targetingRay.tilesInRay;
                if (ray != null)
                {
                    foreach (var tile in ray)
                    {
                        if (!tilesMarked.Contains(tile))
                        {
                            tilesMarked.Add(tile);
                        }
                    }
                }
            }

            // Burst marks the full square of side 2 * radius + 1 centered on the end tile, walls
            // included, so radius 1 marks up to 9 tiles. Spots off the map are skipped.
            if (iBurstRadius > 0)
            {
                int x = endLocation.X;
                int y = endLocation.Y;
                for (int dx = (x - iBurstRadius); dx <= (x + iBurstRadius); dx++)
                {
                    for (int dy = (y - iBurstRadius); dy <= (y + iBurstRadius); dy++)
                    {
                        if (theGame.theCurrentLevel.GetTile(dx, dy) != null)
                        {
                            tilesMarked.Add(theGame.theCurrentLevel.GetTile(dx, dy).iTileID);
                        }
                    }
                }
            }

            if (iCrossSize > 0)
            {
                // The cross is centered on the end tile, so its center is marked again even though
                // it was added above.
                var tilesInCross = GetTargetsInCross(tileAtEnd, iCrossSize);
                foreach (var t in tilesInCross)
                {
                    tilesMarked.Add(t.iTileID);
                }
            }

            if (iConeLength > 0)
            {
                // The cone grows from the start tile toward the aim, not from the end tile.
                var tilesInCone = GetTargetsInCone(tileAtStart, direction, iConeLength);
                foreach (var t in tilesInCone)
                {
                    tilesMarked.Add(t.iTileID);
                }
            }

            if (iBlastRadius > 0)
            {
                // Blast is a square like burst, but centered one step past the end tile along the
                // aim direction's vector.
                int x = endLocation.X + (int)dmUtilities.GetVectorFromCompassDirection(direction).X;
                int y = endLocation.Y + (int)dmUtilities.GetVectorFromCompassDirection(direction).Y;

                for (int dx = (x - iBlastRadius); dx <= (x + iBlastRadius); dx++)
                {
                    for (int dy = (y - iBlastRadius); dy <= (y + iBlastRadius); dy++)
                    {
                        if (theGame.theCurrentLevel.GetTile(dx, dy) != null)
                        {
                            tilesMarked.Add(theGame.theCurrentLevel.GetTile(dx, dy).iTileID);
                        }
                    }
                }
            }

            if (iLineDistance > 0)
            {
                var demarcation = startLocation;
                // The line begins at the end tile itself, at dist 0, and runs iLineDistance tiles
                // along the aim. It stops before the first missing or wall tile, and the starting
                // value of demarcation is always replaced on the first pass.
                for (int dist = 0; dist < iLineDistance; dist++)
                {
                    demarcation = endLocation + (dmUtilities.GetVectorFromCompassDirection(direction) * dist);
                    if (theGame.theCurrentLevel.GetTile(demarcation) == null
                        || theGame.theCurrentLevel.GetTile(demarcation).IsWall())
                    {
                        break;
                    }
                    tilesMarked.Add(theGame.theCurrentLevel.GetTile(demarcation).iTileID);
                }
            }

            if (iSweepRange > 0)
            {
                var demarcation = startLocation;

                // Sweep marks tiles out from the start tile along the two directions next to the
                // aim, one on each side, out to half the sweep range rounded down. For example,
                // sweep 5 reaches 2 tiles on each side, up to 4 tiles in all, and sweep 1 marks
                // none. The aim direction itself gets no tiles from this shape.
                var swingRadius = iSweepRange / 2;

                // Adding 1 or 7 modulo 8 steps one direction value either way round the eight.
                var rightOfTarget = (CompassDirection)(((int)direction + 1) % 8);
                var leftOfTarget = (CompassDirection)(((int)direction + 7) % 8);
                for (int dist = 1; dist <= swingRadius; dist++)
                {
                    demarcation = startLocation + (dmUtilities.GetVectorFromCompassDirection(rightOfTarget) * dist);
                    if (theGame.theCurrentLevel.GetTile(demarcation) != null)
                    {
                        tilesMarked.Add(theGame.theCurrentLevel.GetTile(demarcation).iTileID);
                    }

                    demarcation = startLocation + (dmUtilities.GetVectorFromCompassDirection(leftOfTarget) * dist);
                    if (theGame.theCurrentLevel.GetTile(demarcation) != null)
                    {
                        tilesMarked.Add(theGame.theCurrentLevel.GetTile(demarcation).iTileID);
                    }
                }
            }

            return tilesMarked;
        }

        public virtual void OnPowerTargetKilled(dmCreature killer, dmCreature victim)
        {
            // Each call with repeats left launches a copy carrying one fewer repeat, so a chain
            // started from a count of 2 launches at most two copies and stops once a copy's count
            // reaches zero.
            if (iRepeatOnKill > 0)
            {
                var power = new dmSpecialPower();
                // The copy takes every field that InitFromArchetype copies, including
                // iRepeatOnKill, and gets a fresh stamina roll and zero cooldown. ArchetypeName is
                // set afterward so that matches by name, as in GetSelectRange, still find this
                // power.
                power.InitFromArchetype(this);
                power.ArchetypeName = ArchetypeName;
                power.iRepeatOnKill--;

                dmUtilities.theGame.AddStringToLog("^1" + killer.Name + "");
                // The copy is cast by the killer at the start and end locations stored on this
                // power.
                power.LaunchSpecialPower(killer, storedStartLocation, storedEndLocation, dmUtilities.theGame);
            }
        }
    }
}
