/*
 * Implements a castle gate as a stationary monster built from several door pieces that share one
 * health value. TakeDamage copies this piece's health into every door in its list. When health
 * reaches zero, GateDestroyed tells the current level, which it casts to dmEnemyFortress, that the
 * gate fell, then removes every piece and clears the lists. BeRammed sends battering-ram damage
 * through TakeDamage, shakes every door and shows the damage as red floating text.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class dmCastleDoor : dmMonster
    {
        /// <summary>
        /// Starts empty and is set to null once the gate is destroyed; TakeDamage, GateDestroyed
        /// and BeRammed each check for null before using it.
        /// </summary>
        public List<dmCastleDoor> allDoors;

        public dmCastleDoor()
        {
            bDontSwapWithHero = true;
            bNeverMoveUnlessToldToBySomeoneElse = true;
            
            bCanNeverBeTossed = true;
            allDoors = new List<dmCastleDoor>();
        }

        public override void Update(dmGame theGame)
        {
            bActivated = true;
            iCurrentAP = 0;             // never get an update unless told to
            if (!theGame.bUpdateWorldThisTick || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate || iCurrentAP == 0)
            {           // we'll have the update message waiting next time if we're having to wait for input before continuing
                UpdateActorUpdate(theGame);
            }       
        }

        public override int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            int ret=  base.TakeDamage(incomingDamage, damageSource);

            if (allDoors == null)
                return ret;

            // Copying the health into each piece keeps them in step, so a hit on any one piece
            // counts against the whole gate.
            foreach (dmCastleDoor door in allDoors)
            {
                door.health = this.health;
            }

            if (health <= 0)
                GateDestroyed();

            return ret;

        }

        private void GateDestroyed()
        {
            // Skips the teardown when this door is already marked for removal.
            if (bRemove == true)
                return;

            dmGame theGame = dmUtilities.theGame;

            dmEnemyFortress fortress = (dmEnemyFortress)theGame.theCurrentLevel;
            fortress.CastleGateDestroyed();

            if (allDoors != null)
            {
                foreach (dmCastleDoor door in allDoors)
                {
                    
                    door.RemoveMeFromGame(theGame);
                    // A sibling whose list is null stops at the null check in TakeDamage, so later
                    // hits on it no longer spread.
                    if(door != this)
                        door.allDoors = null;
                }
                
                allDoors = null;
            }

            RemoveMeFromGame(theGame);
        }


        public void BeRammed(int iRammingDamage, dmBatteringRamController ram)
        {
            int damage = TakeDamage(iRammingDamage, ram);

            dmGame theGame = dmUtilities.theGame;

            // update other doors
            if (allDoors != null)
            {
                foreach (dmCastleDoor door in allDoors)
                {
                    door.fActorShake = 0.5f;
                }
                // Shows the value TakeDamage returned, at this door's Location, once per ram hit
                // rather than once per door.
                theGame.CreateFloatingText(damage.ToString(), false, new Color(255, 0, 0, 255), Location, 3.0f, 64);
            }
        }
    
    }
}
