/*
 * A floating pickup that only the hero can collect, by stepping onto it. OnCreate attaches an
 * emitter that follows it, and Update bobs it up and down on a four-second cycle. StandingOn
 * allows one gather attempt per turn, and EndOfTurnRecovery resets that attempt. Removing the
 * pickup also removes its emitter.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmDeadpulse : dmUpdateActor
    {
        dmEmitter myEmitter;
        Boolean bGatherAttempted;
        public Boolean bMarkedForExplosion;

        /// <summary>
        /// Location is copied when this is called, so it must already be set. The emitter is
        /// anchored to this actor with a half-tile offset.
        /// </summary>
        public void OnCreate()
        {
            myEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_gather_dead");
            myEmitter.Location = this.Location;
            myEmitter.anchorActor = this;
            myEmitter.vAnchorOffset = new Vector2(-0.5f, -0.5f);
        }

        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            // Any further steps this turn do nothing but still report true.
            if (bGatherAttempted == true)
                return true;

            bGatherAttempted = true;

            if (stander != null)
            {
                // Any stander other than the hero uses up this turn's attempt without gathering.
                if (stander == theGame.dungeonMans)
                {
                    // The hero's GatherDeadpulse decides whether it is taken. On false, the full
                    // sound plays and the pickup stays in place.
                    Boolean bWeGatheredIt = (stander as dmHero).GatherDeadpulse(this);
                    if (bWeGatheredIt)
                    {
                        dmAudio.PlayFX("pickup_deadpulse");
                        RemoveMeFromGame(theGame);
                    }
                    else
                        dmAudio.PlayFX("pickup_deadpulse_full");
                }
            }

            return true;
        }

        public override void Update(dmGame theGame)
        {
            // The sine of t·2π·0.25 has a 4 s period, so the offset swings between -28 and -16
            // around -22.
            iVerticalOffsetFromBottomOfSprite = -22 + (int)(6 * Math.Sin(theGame.dTotalGameSeconds * 6.28f * 0.25f));

            base.Update(theGame);
        }

        public override void EndOfTurnRecovery()
        {
            base.EndOfTurnRecovery();

            // Lets the hero try again next turn after a failed gather.
            bGatherAttempted = false;
        }

        public override void RemoveMeFromGame(dmGame theGame)
        {
            // The emitter would otherwise stay behind, because it is a separate actor anchored to
            // this one.
            if (myEmitter != null)
                myEmitter.RemoveMeFromGame(theGame);

            base.RemoveMeFromGame(theGame);
        }

    }
}
