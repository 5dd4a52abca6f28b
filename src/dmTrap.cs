using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// A trap fires its power ("trappower" in the def) at a creature that enters its tile. It takes
    /// part in the TrapAction phase once per round, like dmHazard.
    /// </summary>
    public class dmTrap : dmUpdateActor
    {
        public string strTrapPower;
        protected bool bHaveTakenTrapAction;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null, value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                if (key.ToLowerInvariant() == "trappower")
                    strTrapPower = value.ToLowerInvariant();
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            strTrapPower = ((dmTrap)_arc).strTrapPower;
            base.InitFromArchetype(_arc);
        }

        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            if (stander != this && stander is dmCreature && !stander.bDead)
                Spring(stander, theGame);
            return base.StandingOn(stander, theGame, vMoveDirection);
        }

        /// <summary>Fires the trap power on the given victim's tile.</summary>
        public virtual void Spring(dmActor victim, dmGame theGame)
        {
            FirePower(victim.Location, theGame);
        }

        protected void FirePower(LocValue target, dmGame theGame)
        {
            dmSpecialPower power = (strTrapPower == null) ? null : theGame.GetGenerationDataArchetype(strTrapPower) as dmSpecialPower;
            if (power == null)
            {
                theGame.AddStringToLog("SpecialPower spec'ed for trap not found: " + strTrapPower);
                return;
            }
            power.LaunchSpecialPower(this, Location, target, theGame);
        }

        /// <summary>True once per round, during the TrapAction phase; marks this round's action taken.</summary>
        protected bool TakeTrapTurn(dmGame theGame)
        {
            if (!theGame.bUpdateWorldThisTick || bHaveTakenTrapAction || theGame.gamePhase != GameTurnPhase.TrapAction)
                return false;
            bHaveTakenTrapAction = true;
            return true;
        }

        public override void Update(dmGame theGame)
        {
            TakeTrapTurn(theGame);
            base.Update(theGame);
        }

        public override void EndOfTurnRecovery()
        {
            bHaveTakenTrapAction = false;
            base.EndOfTurnRecovery();
        }

        public override bool UpdateComplete()
        {
            return bHaveTakenTrapAction;
        }
    }
}
