/*
 * Builds a status effect from its def or copies it from an archetype, then runs its life on one
 * creature. NotifyAdded binds it to its owner and starts the action-point clock and shield pool,
 * ActionPointsSpent runs the clock down, NotifyStacked folds a duplicate into it, and
 * NotifyRemoved tears down its emitter and owner invisibility before taking it out of the game.
 * AffectDamageTaken lets a shield pool soak damage after the inherited modifiers. Only the runtime
 * counters, the inflictor id and the banner flag are written to the save.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// A timed buff, debuff or damage-over-time on a creature, built from Content/StatusEffectData.
    /// Durations are kept in action points: 100 a turn.
    /// </summary>
    public class dmStatusEffect : dmPerk
    {
        // Holds the cut-off between the buff and debuff kinds of StatusEffectType, so effectType compares with it.
        public static class WhatTypeOfEffect
        {
            /// <summary>
            /// IsBeneficial and IsDetrimental compare by enum order, so reordering StatusEffectType
            /// moves effects across this line.
            /// </summary>
            public const StatusEffectType CanBuff = StatusEffectType.BUFF_DEFENSE;
        }

        public StatusEffectType effectType = StatusEffectType.Neutral;
        /// <summary>
        /// Length in turns from the def; NotifyAdded multiplies it by 100 to get action points.
        /// </summary>
        public int iDuration = 0;
        /// <summary>
        /// Action points left; zero or below tells NotifyAdded the effect is fresh and its clock
        /// must start.
        /// </summary>
        public int iDurationRemaining = 0;
        public bool bEndlessDuration = false;
        public bool bStackable = false;
        public int iPriority = 0;

        public string strStatusCode = "";
        public string strEffectContinuingText = "";
        public string strSpecialPowerPerRound = null;
        public string strManaDrainPerTurn = "";
        public string strStaminaDrainPerTurn = "";

        public bool bIsShieldEffect = false;
        /// <summary>
        /// Kept as text and parsed with GetIntValue each time a pool is filled, in NotifyAdded and
        /// NotifyStacked.
        /// </summary>
        public string strAbsorbShield = "";
        /// <summary>
        /// The shield pool left; AffectDamageTaken drains it.
        /// </summary>
        public int iAbsorbShieldRemaining = 0;

        public bool bPreventDeath = false;
        public float fPreventDeathDelayTimer = 0f;

        public int iSpecialVar1 = 0;
        public int iSpecialVar2 = 0;
        public int iSpecialVar3 = 0;

        /// <summary>
        /// Saved with the effect, while myBanner itself is not.
        /// </summary>
        public bool bNeedsBanner = false;
        public dmBattleBanner myBanner = null;

        public dmActor inflictor = null;
        /// <summary>
        /// The inflictor survives a save only as this id; NotifyAdded turns it back into inflictor
        /// while that is still null.
        /// </summary>
        public int iInflictorId = -1;

        string strAppliedEmitter = null;
        dmEmitter appliedEmitter = null;
        /// <summary>
        /// Set by NotifyAdded; CheckForAppliedEmitter and the invisibility recount in NotifyRemoved
        /// do nothing without it.
        /// </summary>
        dmCreature myOwner = null;

        /// <summary>
        /// Copies the def-built settings only; the runtime counters, owner, inflictor and emitter
        /// stay at their defaults, so a new instance has iDurationRemaining 0 and NotifyAdded
        /// treats it as fresh.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmStatusEffect se = (dmStatusEffect)_arc;

            effectType = se.effectType;
            iDuration = se.iDuration;
            bEndlessDuration = se.bEndlessDuration;
            bStackable = se.bStackable;
            iPriority = se.iPriority;
            strStatusCode = se.strStatusCode;
            strEffectContinuingText = se.strEffectContinuingText;
            strSpecialPowerPerRound = se.strSpecialPowerPerRound;
            strManaDrainPerTurn = se.strManaDrainPerTurn;
            strStaminaDrainPerTurn = se.strStaminaDrainPerTurn;
            bIsShieldEffect = se.bIsShieldEffect;
            strAbsorbShield = se.strAbsorbShield;
            bPreventDeath = se.bPreventDeath;
            fPreventDeathDelayTimer = se.fPreventDeathDelayTimer;
            iSpecialVar1 = se.iSpecialVar1;
            iSpecialVar2 = se.iSpecialVar2;
            iSpecialVar3 = se.iSpecialVar3;
            bNeedsBanner = se.bNeedsBanner;
            strAppliedEmitter = se.strAppliedEmitter;

            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;

            // Keys are matched in lower case and unknown keys are skipped; Advance runs for every
            // key, matched or not.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                switch (key.ToLowerInvariant())
                {
                    case "duration": iDuration = dmUtilities.GetIntValue(val); break;
                    case "endless": bEndlessDuration = dmUtilities.ParseBoolean(val.ToLowerInvariant()); break;
                    case "stackable": bStackable = dmUtilities.ParseBoolean(val.ToLowerInvariant()); break;
                    case "priority": iPriority = dmUtilities.GetIntValue(val); break;
                    // Parsed ignoring case; a name that is not a StatusEffectType makes Enum.Parse
                    // throw.
                    case "effecttype": effectType = (StatusEffectType)Enum.Parse(typeof(StatusEffectType), val, true); break;
                    case "statuscode": strStatusCode = val; break;
                    case "continuingtext": strEffectContinuingText = val; break;
                    case "specialpowerperround": strSpecialPowerPerRound = val.ToLowerInvariant(); break;
                    case "manadrainperturn": strManaDrainPerTurn = val.ToLowerInvariant(); break;
                    case "staminadrainperturn": strStaminaDrainPerTurn = val.ToLowerInvariant(); break;
                    // Any absorbshield key makes this a shield; the amount stays text until a pool
                    // is filled.
                    case "absorbshield":
                        strAbsorbShield = val.ToLowerInvariant();
                        bIsShieldEffect = true;
                        break;
                    case "preventdeath": bPreventDeath = dmUtilities.ParseBoolean(val.ToLowerInvariant()); break;
                    case "preventdeathdelay": fPreventDeathDelayTimer = dmUtilities.GetFloatValue(val); break;
                    case "specialvar1": iSpecialVar1 = dmUtilities.GetIntValue(val); break;
                    case "specialvar2": iSpecialVar2 = dmUtilities.GetIntValue(val); break;
                    case "specialvar3": iSpecialVar3 = dmUtilities.GetIntValue(val); break;
                    case "invisible": bInvisible = dmUtilities.ParseBoolean(val.ToLowerInvariant()); break;
                    case "emitter": strAppliedEmitter = val.ToLowerInvariant(); break;
                }
                def.Advance();
            }

            // an effect without a duration lasts until something removes it
            if (iDuration <= 0)
                bEndlessDuration = true;

            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            // Writes the runtime state as one element ahead of the base data; ReadFromSaveGame
            // reads these children by position, so their order here and there must match.
            writer.WriteStartElement("dmStatusEffect");
            writer.WriteElementString("duration", iDuration.ToString());
            writer.WriteElementString("durationRemaining", iDurationRemaining.ToString());
            writer.WriteElementString("absorbRemaining", iAbsorbShieldRemaining.ToString());
            writer.WriteElementString("specialVar1", iSpecialVar1.ToString());
            writer.WriteElementString("specialVar2", iSpecialVar2.ToString());
            writer.WriteElementString("specialVar3", iSpecialVar3.ToString());
            writer.WriteElementString("inflictorId", iInflictorId.ToString());
            writer.WriteElementString("needsBanner", bNeedsBanner ? "true" : "false");
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Reads only when the reader sits on this element; otherwise the base data is read
            // straight away and the counters keep their defaults.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmStatusEffect")
            {
                // Steps into the first child; each ReadElementContentAs call then consumes one
                // child and moves on to the next.
                reader.Read();
                iDuration = reader.ReadElementContentAsInt();
                iDurationRemaining = reader.ReadElementContentAsInt();
                iAbsorbShieldRemaining = reader.ReadElementContentAsInt();
                iSpecialVar1 = reader.ReadElementContentAsInt();
                iSpecialVar2 = reader.ReadElementContentAsInt();
                iSpecialVar3 = reader.ReadElementContentAsInt();
                iInflictorId = reader.ReadElementContentAsInt();
                bNeedsBanner = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// The effect now sits on owner (fresh, or again after a load): a fresh one starts its clock and shield.
        /// </summary>
        public void NotifyAdded(dmCreature owner)
        {
            myOwner = owner;
            // Restores the inflictor from the saved id; an id below zero means none was recorded.
            if (inflictor == null && iInflictorId >= 0)
                inflictor = dmUtilities.GetGameActorByID(iInflictorId);

            // A loaded effect arrives with time left and keeps both its clock and its shield pool.
            if (iDurationRemaining <= 0)
            {
                // A duration of 3 gives 300 action points, three turns; an endless effect gets 100
                // only so that ActionPointsSpent, which never lowers it, reports it as still
                // running.
                iDurationRemaining = bEndlessDuration ? 100 : iDuration * 100;
                if (bIsShieldEffect)
                    iAbsorbShieldRemaining = dmUtilities.GetIntValue(strAbsorbShield);
            }
        }

        /// <summary>
        /// The same effect landed again on a creature that has this stackable one: fold it in.
        /// </summary>
        public void NotifyStacked(dmStatusEffect other)
        {
            // Refreshes rather than adds time: with 150 points left and a stacked duration of 3
            // the clock becomes 300, while 450 left would stay 450.
            if (!bEndlessDuration)
                iDurationRemaining = Math.Max(iDurationRemaining, other.iDuration * 100);
            // Damage-over-time entries and stat modifiers add up, so each stack strengthens the
            // effect; the modifier arrays are walked by this effect's length.
            RecurringDamage.AddRange(other.RecurringDamage);
            for (int i = 0; i < statModifiers.Length; i++)
                statModifiers[i] += other.statModifiers[i];
            // The stacked copy's full shield amount tops up the pool.
            if (bIsShieldEffect)
                iAbsorbShieldRemaining += dmUtilities.GetIntValue(other.strAbsorbShield);
            // The folded-in copy is taken out of the game, so callers must not keep using it.
            other.RemoveMeFromGame(dmUtilities.theGame);
        }

        /// <summary>
        /// The effect has left its creature; bReplaced is set when a fresh copy or a gear change takes its place.
        /// </summary>
        public void NotifyRemoved(bool bReplaced)
        {
            dmGame game = dmUtilities.theGame;
            // The emitter is removed here only if nothing has flagged it for removal yet.
            if (appliedEmitter != null && !appliedEmitter.bRemove)
                appliedEmitter.RemoveMeFromGame(game);
            appliedEmitter = null;
            myBanner = null;

            // Another invisible effect on the owner keeps it invisible; the predicate skips this
            // effect, which may still be in statusEffects. A replacement leaves the owner's flag
            // as it is.
            if (!bReplaced && bInvisible && myOwner != null)
                myOwner.bInvisible = myOwner.statusEffects.Exists(s => s != this && s.bInvisible);

            RemoveMeFromGame(game);
        }

        public void AssignBanner(dmBattleBanner banner)
        {
            // The banner object is not saved but bNeedsBanner is, so the need survives a load.
            myBanner = banner;
            bNeedsBanner = true;
        }

        /// <summary>
        /// Runs the clock down by iAP action points; false once the effect has run out.
        /// </summary>
        public bool ActionPointsSpent(int iAP, dmCreature spender)
        {
            // Example: 300 points and a 100-point turn leave 200 and true; the third turn leaves 0
            // and false. Endless effects are never lowered and run while their count stays above
            // zero.
            if (!bEndlessDuration)
                iDurationRemaining -= iAP;
            return iDurationRemaining > 0;
        }

        /// <summary>
        /// Keeps the effect's emitter running on its creature, spawning it again once it has ended.
        /// </summary>
        public void CheckForAppliedEmitter()
        {
            // Nothing to show without an emitter name or before NotifyAdded has set the owner.
            if (string.IsNullOrEmpty(strAppliedEmitter) || myOwner == null)
                return;
            // A live emitter is kept; one flagged for removal is replaced below.
            if (appliedEmitter != null && !appliedEmitter.bRemove)
                return;

            // If the spawn fails the field stays null and the next call tries again.
            appliedEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype(strAppliedEmitter);
            if (appliedEmitter != null)
            {
                appliedEmitter.Location = myOwner.Location;
                appliedEmitter.EndLocation = myOwner.Location;
                // Both ends start on the owner before the emitter is anchored to it.
                appliedEmitter.SetAnchorActor(myOwner);
            }
        }

        /// <summary>
        /// Its creature has died: the effect ends with it.
        /// </summary>
        public void OnKillVictim(dmCreature victim)
        {
            // Zeroing the clock makes the next ActionPointsSpent return false even for an endless
            // effect, since that path only checks the count.
            iDurationRemaining = 0;
            if (appliedEmitter != null && !appliedEmitter.bRemove)
                appliedEmitter.RemoveMeFromGame(dmUtilities.theGame);
            appliedEmitter = null;
        }

        // A shield soaks what gets past the effect's damage modifiers until its pool is spent.
        public override int AffectDamageTaken(DamageData dd, ref int iAbsorbed, ref int iReduced)
        {
            // The inherited modifiers run first and the shield only sees what they let through.
            // Example: 30 left after them against a 20-point pool absorbs 20, empties the pool and
            // returns 10.
            int iDamage = base.AffectDamageTaken(dd, ref iAbsorbed, ref iReduced);
            if (bIsShieldEffect && iAbsorbShieldRemaining > 0 && iDamage > 0)
            {
                iAbsorbed = Math.Min(iDamage, iAbsorbShieldRemaining);
                iAbsorbShieldRemaining -= iAbsorbed;
                iDamage -= iAbsorbed;
            }
            return iDamage;
        }

        public bool IsBeneficial()
        {
            // Neutral is never beneficial, whatever its place in the enum.
            return effectType != StatusEffectType.Neutral && effectType <= WhatTypeOfEffect.CanBuff;
        }

        public bool IsDetrimental()
        {
            // Any recurring damage marks an effect detrimental, so a buff that also deals damage
            // over time answers true to both tests.
            return effectType > WhatTypeOfEffect.CanBuff || RecurringDamage.Count > 0;
        }
    }
}
