/*
 * Drives the target cursor. Each Update advances a half-second pulse that sets the alpha of the
 * selected-tile colour, counts down the error timer and, when ray targeting is on, recomputes the
 * targeting ray from the hero to the icon. SetTileValidity picks the base colour,
 * IsInSelectionRange checks a tile against the range for the current targeting reason, and the
 * icon draws nothing itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
	public class dmTargetingIcon : dmUpdateActor
    {
        public float fWavePeriod;
        public float fErrorTime;
        public dmRay targetingRay;
        public bool bUseRayTarget;
        public int iRayBounces;
        public int iRayLength;        
        public bool bInLookMode;

        bool bOverValidTile;
        Color selectedTileColor;

        public dmTargetingIcon()
            : base()
        {
            fWavePeriod = 0f;
        }

        public void Clear()
        {
            if (targetingRay != null)
            {
                targetingRay.ClearTargetingQuads();
            }
        }

        public override void Update(dmGame theGame)
        {
            // Adding 2 per second and wrapping at 1 gives one full sine cycle every half second.
            fWavePeriod += (float)theGame.frameDeltaTime * 2;
            if (fWavePeriod > 1f)
                fWavePeriod -= 1f;

            if (fErrorTime > 0f)
            {
                fErrorTime -= (float)theGame.frameDeltaTime;
            }

            //Sanity check:
            if (theGame.dungeonMans != null)
            {
                if (theGame.dungeonMans.targetReason == TargetingReason.TR_Look ||
                    theGame.dungeonMans.targetReason == TargetingReason.TR_MouseLook)
                {
                    // Look modes use fully transparent white, replacing whatever colour
                    // SetTileValidity chose.
                    selectedTileColor = new Color(1f, 1f, 1f, 0f);
                }
                else
                {
                    // Alpha swings from 32 to 64 around 48; only A changes, so the blue or yellow
                    // from SetTileValidity is kept.
                    selectedTileColor.A = (byte)(48 + Math.Sin(fWavePeriod * Math.PI * 2) * 16);
                }
            }
            else
            {
                selectedTileColor.A = (byte)(48 + Math.Sin(fWavePeriod * Math.PI * 2) * 16);
            }

			if (bUseRayTarget)
			{
				targetingRay = theGame.GetRay("targeting_ray");
				// Recomputed every frame from the hero's location to the icon's, using iRayLength
				// and iRayBounces.
				targetingRay.CalculateTilesInRay(theGame.dungeonMans.Location, Location, iRayLength, iRayBounces, true, true);
			}
			
			base.Update(theGame);
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
        }

        public Color GetSelectedTileColor()
        {
            return selectedTileColor;
        }

        public void SetTileValidity(bool bIsValid)
        {
            if (bIsValid)
            {
                selectedTileColor = Color.Blue;
            }
            else
            {
                selectedTileColor = EvlatroColor.Yellow;
            }

            bOverValidTile = bIsValid;
        }

        public bool GetTileValidity()
        {
            return bOverValidTile;
        }

        public bool IsInSelectionRange(int xLoc, int yLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero theHero = theGame.dungeonMans;
            LocValue clickedLoc = new LocValue(xLoc, yLoc);
            WorldTile clickedTile = theGame.theCurrentLevel.GetTile(clickedLoc);
            if (clickedTile == null || clickedTile.bClipped)
            {
                return false;
            }

            int range = Int32.MaxValue;

            // A special attack with no chambered power falls through to the generic range of 10.
            if (theHero.targetReason == TargetingReason.TR_SpecialAttack && theHero.chamberedSpecialPower != null)
            {
                range = theHero.chamberedSpecialPower.GetSelectRange(theHero);
            }
            else if (theHero.targetReason == TargetingReason.TR_WeaponWield)
            {
                // With no right-hand weapon the range stays Int32.MaxValue, so any unclipped tile
                // counts.
                dmWeapon theWeapon = (dmWeapon)theHero.equippedItems[(int)ItemHoldPosition.IHP_RIGHTHAND];
                if (theWeapon != null)
                {
                    range = theWeapon.iRange;
                }
            }
            else
            {
                //make up a generic range
                range = 10;
            }

            // A range of 0 rejects every tile; otherwise the limit is inclusive.
            if (range != 0 && (clickedLoc.FlatTileDistanceFrom(theHero.Location) <= range))
            {
                return true;
            }

            return false;
        }
    }
}
