/*
 * Handles the hero's targeting cursor, actor movement between tiles, and the inventory and sale
 * lists that the menus display. Creating the targeting icon picks a start tile, and
 * CheckTargetingTileValidty then marks that tile valid or invalid. HandleTileSelection reads that
 * stored validity and passes the chosen tile and its actors to the hero. Movement goes through
 * MoveActorToTile, which asks every object on the destination before updating tile contents and
 * starting a smooth slide. The list builders clear and refill the shared displayInventoryList or
 * playerBulkSaleList, so their results replace whatever an earlier call left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DungeonMans
{
    public partial class dmGame : Game
    {
        /// <summary>
        /// Fires the "helpstuck" console command when the hero stands on a clipped or wall tile and
        /// every existing neighbour is also a wall; it does nothing in debug or edit mode.
        /// </summary>
        public void DungeonmansIsStuckCheck()
        {
            if (dungeonMans.bDebugMode || InEditMode())
            {
                return;
            }

            // The tile's own state is checked first, so a hero on an ordinary floor tile never
            // triggers the neighbour scan.
            WorldTile t = theCurrentLevel.GetTile(dungeonMans.Location);

            // check for stuck codes
            if (t.bClipped || t.IsWall())
            {
                // The flag starts true and is cleared by the first neighbour that is not a wall.
                // For example, a hero inside a wall with one open tile to the east is not treated
                // as stuck, because that exit exists.
                bool bFoundFreedom = true;

                for (CompassDirection it = CompassDirection.CD_N;
                     it < CompassDirection.kMaxDirection; ++it)
                {
                    // A neighbour can be null, for example at the map edge. Null neighbours
                    // neither clear nor set the flag, so a tile with no existing neighbours counts
                    // as stuck.
                    WorldTile n = theCurrentLevel.GetTileNeighbor(t, it);
                    if (n != null)
                    {
                        if (!n.IsWall())
                        {
                            bFoundFreedom = false;
                        }
                    }
                }

                if (bFoundFreedom)
                {
                    ParseConsoleCommand("helpstuck");

                    // Moves an active cursor along with the hero so that it does not stay at the
                    // old position.
                    if (targetingIcon != null)
                    {
                        targetingIcon.Location = dungeonMans.Location;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes whether the cursor's tile can be chosen, stores the answer on the icon and
        /// returns it. The first check sets a base value, and every later check can only switch it
        /// to invalid, never back to valid.
        /// </summary>
        public bool CheckTargetingTileValidty()
        {
            // The stuck check runs first because it can relocate the hero, and every distance and
            // line test below is measured from the hero's location.
            DungeonmansIsStuckCheck();

            if (targetingIcon == null)
            {
                return false;
            }

            WorldTile currentTargetingTile = theCurrentLevel.GetTile(targetingIcon.Location);

            // A cursor that has moved off the map is pulled back onto the hero's tile before
            // anything else is tested.
            if (currentTargetingTile == null)
            {
                targetingIcon.Location = dungeonMans.Location;
                currentTargetingTile = theCurrentLevel.GetTile(targetingIcon.Location);

                // If the hero's own tile is also missing, the hero is off the map, so the method
                // runs the stuck command and reports the tile as invalid.
                if (currentTargetingTile == null)
                {
                    // should never, but hey if we end up here then we did and apparently the hero is offmap, so reset and call this stuck
                    ParseConsoleCommand("helpstuck");
                    targetingIcon.Location = dungeonMans.Location;
                    return false;
                }
            }

            // Flat tile distance from hero to cursor, used below against the power's select range.
            int distance = targetingIcon.Location.FlatTileDistanceFrom(dungeonMans.Location);

            // Only a plain look-around target with no reason requires the hero to see the tile.
            // Every other targeting reason starts out valid and relies on the power checks that
            // follow.
            if (dungeonMans.targetReason == TargetingReason.TR_NoReason &&
                currentTargetingTile.bHasHeroLOS == false)
            {
                targetingIcon.SetTileValidity(false);
            }
            else
            {
                targetingIcon.SetTileValidity(true);
            }

            dmSpecialPower power = dungeonMans.chamberedSpecialPower;

            if (power != null)
            {
                // On dungeon levels the power needs current line of sight. On other levels the
                // tile only has to have been explored.
                if ((power.tileTargetFlags & (int)TargetingFlags.TF_RequireLOS) != 0)
                {
                    if (theCurrentLevel is dmDungeonLevel && currentTargetingTile.bHasHeroLOS == false)
                    {
                        targetingIcon.SetTileValidity(false);
                    }
                    else if (!currentTargetingTile.bExplored)
                    {
                        targetingIcon.SetTileValidity(false);
                    }
                }

                // An empty-tile power rejects walls and any tile holding an object that blocks
                // entry. Objects that don't block entry are allowed to stay.
                if ((power.tileTargetFlags & (int)TargetingFlags.TF_Empty) != 0)
                {
                    if (currentTargetingTile.IsWall())
                    {
                        targetingIcon.SetTileValidity(false);
                    }
                    else if (!currentTargetingTile.IsEmpty())
                    {
                        foreach (dmActor a in currentTargetingTile.ContainedObjects())
                        {
                            if (a.bBlockTileEntry)
                            {
                                targetingIcon.SetTileValidity(false);
                                break;
                            }
                        }
                    }
                }

                // The cursor must be within the power's select range. For example, a range of 5
                // with the cursor 6 tiles away fails, while 5 tiles away passes.
                if (power.GetSelectRange(dungeonMans) < distance)
                {
                    targetingIcon.SetTileValidity(false);
                }

                // Movement powers other than normal steps and teleports trace a straight path from
                // the hero. The tile is valid only if that path ends exactly on the cursor, so a
                // blocked path that stops short invalidates it.
                if (power.powerMoveType != SpecialMovementType.Normal && 
                    power.powerMoveType != SpecialMovementType.Teleport)
                {
                    LocValue Location;

                    // Jumps and dash-through powers ask the line trace to pass over things that
                    // would otherwise stop it.
                    bool bMoveThruThingsMode = power.powerMoveType == SpecialMovementType.Jump || power.bDashThroughAnything;

                    LocValue result;
                    result = theCurrentLevel.GetLineMovementBetween(dungeonMans.Location, currentTargetingTile.Location, out Location, bMoveThruThingsMode);
                    if (result != currentTargetingTile.Location)
                    {
                        targetingIcon.SetTileValidity(false);
                    }
                }
            }   // end if power != null

            return targetingIcon.GetTileValidity();
        }

        /// <summary>
        /// Blanks every "^9[Enter]" prompt line in the log. The scan stops at the first null slot,
        /// so entries after a gap are left untouched.
        /// </summary>
        private void ClearEnterMessagesFromLog()
        {
            for (int i = 0; i < logMessages.Length; ++i)
            {
                if (logMessages[i] == null) break;
                else
                {
                    if( logMessages[i].strMessage == "^9[Enter]" )
                    {
                        logMessages[i].strMessage = "";
                    }
                }
            }
        }

        public void SortListBoxForMasteries()
        {
            // Reorders the shared list box using the mastery progression comparer.
            listBoxList.Sort(dmUtilities.SortMasteriesByProgression);
        }

        /** switches actor positions. */
        public void ForceSwapActors(dmActor a1, dmActor a2)
        {
            // Both locations are copied before anything moves, because each move overwrites an
            // actor's location.
            LocValue l1 = a1.Location;
            LocValue l2 = a2.Location;

            // Both actors are taken off their tiles first. Otherwise each one would still occupy
            // the tile the other is moving into and could block the move.
            theCurrentLevel.GetTile(a1.Location).RemoveObjectFromContainedList(a1);
            theCurrentLevel.GetTile(a2.Location).RemoveObjectFromContainedList(a2);

            MoveActorToTile(a2, l1.X, l1.Y);
            MoveActorToTile(a1, l2.X, l2.Y);
        }

        /// <summary>
        /// Convenience overload that always animates the move.
        /// </summary>
        public bool MoveActorToTile(dmActor actor, int iTileX, int iTileY)
        {
            return MoveActorToTile(actor, iTileX, iTileY, true);
        }

        /// <summary>
        /// Moves an actor onto a tile if the tile exists, isn't clipped, can be passed through, and
        /// every object on it agrees. It returns false at the first refusal and true once the actor
        /// has been placed. Debug or edit mode skips the clip, path and blocking checks, but
        /// objects are still touched and encroached.
        /// </summary>
        public bool MoveActorToTile(dmActor actor, int iTileX, int iTileY, bool bUseSmoothMove)
        {
            WorldTile targetTile = theCurrentLevel.GetTile(iTileX, iTileY);
            WorldTile sourceTile = theCurrentLevel.GetTile(actor.Location.X, actor.Location.Y);
            bool bDebugModeIsOn = (actor.bDebugMode || InEditMode());

            // just verify we're not trying to move to the spot we're already in
            if (targetTile == sourceTile)
            {
                return true;
            }

            // if there is no target tile, we can't go there
            if (targetTile == null)
            {
                return false;
            }

            // is the target tile clipped?
            if (!bDebugModeIsOn && targetTile.bClipped)
            {
                return false;
            }

            // can I get thru there?
            float fTimeToAddDueToDiagonalMove = 0.0f;
            // CanPathThroughTile may report extra time for a diagonal step through the ref value;
            // this method doesn't use that value after the check.
            if (!bDebugModeIsOn && !actor.CanPathThroughTile(targetTile, ref fTimeToAddDueToDiagonalMove))
            {
                return false;
            }

            // ask everything on the target tile whether we may enter
            bool bLetMeThroughDammit = true;
            if (!targetTile.IsEmpty())
            {
                foreach (dmObject o in targetTile.ContainedObjects())
                {
                    // Only an actor whose exact type is dmHero triggers OnTouchHero, and a false
                    // answer ends the move at once, before any later objects are encroached.
                    if (actor.GetType() == typeof(dmHero) && o.OnTouchHero(ref actor, this) == false)
                    {
                        return false;
                    }

                    // Encroach is called on every contained object, whether or not it blocks
                    // entry.
                    actor.Encroach(o, this);

                    if (!bDebugModeIsOn && o.bBlockTileEntry && !o.bRemove)
                    {
                        // After the first blocker refuses, the remaining blockers still get
                        // EncroachedBy, so each one reacts to the contact, but the refusal can't
                        // be reversed.
                        if (bLetMeThroughDammit == true)
                        {
                            bLetMeThroughDammit = o.EncroachedBy(actor, this);
                        }
                        else
                        {
                            // keep calling all for sanity's sake
                            o.EncroachedBy(actor, this);
                        }
                    }
                }
            }

            if (bLetMeThroughDammit == false)
            {
                // contact with objects told us we can't enter here
                return false;
            }

            //---------------------------------------------------------
            // okay, everyone is OK with my entry. Let's make it so!
            //---------------------------------------------------------

            // remove me from the previous tile's movable contents list
            sourceTile.RemoveObjectFromContainedList(actor);

            // move to the new tile
            theCurrentLevel.AddObjectToTile(actor, targetTile);
            

            if (bUseSmoothMove)
            {
                // Slide duration is 0.10 × 180 = 18 for most actors and 0.05 × 180 = 9 for the
                // hero, so the hero's slide takes half as long.
                float fTimeForSmoothMove = 0.10f * 180f;
                if (actor == dungeonMans)
                {
                    fTimeForSmoothMove = 0.05f * 180f;
                }

                // handicap the mire effect
                if (actor is dmCreature && (actor as dmCreature).bIsMired)
                {
                    // A mired creature's slide time is halved, so a non-hero mired creature moves
                    // over 18 × 0.5 = 9.
                    fTimeForSmoothMove = fTimeForSmoothMove * 0.5f;
                }

                actor.BeginSmoothMove(sourceTile.Location, targetTile.Location, fTimeForSmoothMove);

                // LOS gradient if this is the player
                if (actor == dungeonMans && theCurrentLevel is dmDungeonLevel)
                {
                    dmDungeonLevel dungeonLevel = theCurrentLevel as dmDungeonLevel;

                    // The LOS gradient from the old tile to the new one is built only for the hero
                    // on a dungeon level that enforces line of sight.
                    if (dungeonLevel.enforceLOS())
                    {
                        dungeonLevel.CreateLOSGradientFromOriginToDest(sourceTile.Location, targetTile.Location);
                    }
                }

                // The actor is registered with the smooth-movement list only when it is animating.
                allSmoothMovingActors.Add(actor);
            }
            else
            {
                // Without animation, both the current and destination positions snap to the new
                // tile so no slide is left pending.
                actor.smoothMovement.vCurrentPosition = targetTile.Location;
                actor.smoothMovement.vDestinationPosition = actor.smoothMovement.vCurrentPosition;
            }

            if (!targetTile.IsEmpty())
            {
                // The loop walks a copy because StandingOn handlers can change the tile's contents
                // while it runs.
                List<dmObject> listCopyOfContained = targetTile.CopyContainedObjects();

                foreach (dmActor a in listCopyOfContained)
                {
                    if (a != actor)
                    {
                        // Every other occupant is told about the arrival and gets the step
                        // direction, the target minus the source location. For example, moving
                        // from (3,4) to (4,4) passes (1,0).
                        a.StandingOn(actor, this, targetTile.Location - sourceTile.Location);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Key-repeat helper for menu input. It returns true when the value should change this
        /// frame, using the int as a repeat timer.
        /// </summary>
        private bool AdjustMenuValuesBasedOnDirection(ButtonState currentButtonState, ButtonState previousButtonState, ref int iValueToAdjust)
        {
            // A fresh press fires at once and sets a 250 delay before the first repeat.
            if (currentButtonState == ButtonState.Pressed && previousButtonState == ButtonState.Released)
            {
                iValueToAdjust = 250;
                return true;
            }
            else if (currentButtonState == ButtonState.Pressed && iValueToAdjust <= 0)
            {
                iValueToAdjust = 100;
                return true;
            }
            else if (currentButtonState == ButtonState.Released)
            {
                // Releasing sets the timer to -1 and doesn't fire.
                iValueToAdjust = -1;
            }
            return false;
        }

        //------------------------------------------------------------------------------- 

        public dmCreature GetNearestCreatureForDungeonmansToTarget(int iTargetRange, bool bEnemyOnly)
        {
            // Depends on creaturesThatWeCareAboutFromLastTurn being filled each turn. An empty or
            // null list returns no target.
            if (creaturesThatWeCareAboutFromLastTurn == null || creaturesThatWeCareAboutFromLastTurn.Count == 0)
            {
                // did you make sure to set these creatures to targetable state each turn?
                return null;
            }

            int iCreature = 0;
            // Returns the first creature in list order that passes every test, so "nearest"
            // depends on the order of that list.
            for( iCreature = 0; iCreature < creaturesThatWeCareAboutFromLastTurn.Count; ++iCreature )
            {
                dmCreature c = creaturesThatWeCareAboutFromLastTurn[iCreature];

                if (c.iFlatDistanceFromHero <= iTargetRange)
                {
                    // A cached distance below 1 is treated as stale and recomputed from the live
                    // locations. A creature that really shares the hero's tile is then skipped.
                    if (c.iFlatDistanceFromHero < 1)
                    {
                        c.iFlatDistanceFromHero = c.Location.FlatTileDistanceFrom(dungeonMans.Location);

                        if (c.iFlatDistanceFromHero < 1)
                        {
                            continue;
                        }
                    }

                    // With bEnemyOnly set, only enemies of the dungeonmans allegiance count.
                    // Otherwise any creature in range can be returned.
                    if (!bEnemyOnly || c.IsEnemyOf("allegiance_dungeonmans"))
                    {
                        WorldTile currentTargetingTile = theCurrentLevel.GetTile(c.Location);

                        // The creature's tile must be explored, in hero line of sight and lit all
                        // at once. A creature visible only in darkness is skipped.
                        if (currentTargetingTile != null && currentTargetingTile.bExplored && currentTargetingTile.bHasHeroLOS && currentTargetingTile.bIsLit)
                        {
                            return c;
                        }
                    }
                }
            }

            return null;
        }

        //------------------------------------------------------------------------------- 

        public void CreateTargetingIcon()
        {
            // The stuck check may move the hero, and every starting position chosen below is based
            // on the hero.
            DungeonmansIsStuckCheck();

            int iRayLength = 0;
            int iRayBounces = 0;

            // Special attacks and plain look-around try to start on the closest enemy. Other
            // targeting reasons start on the mouse or on the hero.
            if (dungeonMans.targetReason == TargetingReason.TR_SpecialAttack || dungeonMans.targetReason == TargetingReason.TR_NoReason)
            {
                // Fallback range used when neither a chambered special attack nor a right-hand
                // item supplies one.
                int iRange = dmGame.kMaxInventoryTabs;
                // A chambered power sets the range only for a special attack. In look-around mode
                // the right-hand weapon's range is used instead, even if a power is chambered.
                if (dungeonMans.chamberedSpecialPower != null && dungeonMans.targetReason == TargetingReason.TR_SpecialAttack)
                {
                    iRange = dungeonMans.chamberedSpecialPower.GetSelectRange(dungeonMans);

                    if (dungeonMans.chamberedSpecialPower.iRayLength > 0)
                    {
                        iRayLength = dungeonMans.chamberedSpecialPower.iRayLength;
                        iRayBounces = dungeonMans.chamberedSpecialPower.iRayBounces;
                    }
                }
                else if (dungeonMans.equippedItems[(int)BodySlot.BS_RightHand] != null)
                {
                    // Whatever sits in the right-hand slot is cast to dmWeapon to read its range.
                    iRange = ((dmWeapon)dungeonMans.equippedItems[(int)BodySlot.BS_RightHand]).iRange;
                }

                dmCreature c = dmUtilities.GetClosestEnemyInLOSAndRange(dungeonMans, iRange, true);

                if (c != null)
                {
                    CreateTargetingIcon(c.Location);
                }
                else
                {
                    // With a visible mouse the cursor starts under the pointer; otherwise it
                    // starts beside the hero.
                    if (!theInput.bHideMouse)
                    {
                        CreateTargetingIcon(mouseLocInWorld);
                    }
                    else
                    {
                        LocValue init = dungeonMans.Location;
                        if (dungeonMans.bFacingRight)
                        {
                            // Starts one tile to the side the hero is facing, so the cursor
                            // appears next to the hero rather than on top of them.
                            ++init.X; // setting targeting to familiar position just off heros shoulder
                        }
                        else
                        {
                            --init.X;
                        }

                        CreateTargetingIcon(init);
                    }
                }
            }
            else
            {
                if (!theInput.bHideMouse)
                {
                    CreateTargetingIcon(mouseLocInWorld);
                }
                else
                {
                    CreateTargetingIcon(dungeonMans.Location);
                }
            }

            // Ray settings are copied last because the overload below creates a new icon with rays
            // turned off.
            if (targetingIcon != null && iRayLength > 0)
            {
                targetingIcon.bUseRayTarget = true;
                targetingIcon.iRayLength = iRayLength;
                targetingIcon.iRayBounces = iRayBounces;
            }
        }

        //------------------------------------------------------------------------------- 

        public void CreateTargetingIcon(LocValue startHere)
        {
            // Replaces any existing icon and resets the cone area, then runs validation so the new
            // icon's validity is set before any selection reads it.
            targetingIcon = new dmTargetingIcon();
            targetingIcon.AssignSprite(theRenderer.GetSpriteByName("targeting_icon"));
            coneTargetArea = new List<WorldTile>();
            targetingIcon.Location = startHere;
            targetingIcon.bUseRayTarget = false;

            CheckTargetingTileValidty();
        }

        //-------------------------------------------------------------------------------   

        public void RemoveTargetingIcon()
        {
            // Clears the icon, then drops the reference and leaves targeting mode. It is harmless
            // to call with no icon.
            if (targetingIcon != null)
            {
                targetingIcon.Clear();
            }
            targetingIcon = null;
            bTargetingMode = false;
        }

        //-------------------------------------------------------------------------------   

        public bool HandleTileSelection()
        {
            if (targetingIcon == null)
            {
                // An empty log line is written before the failure sound.
                AddStringToLog("");    // clear log so we can display error message
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            WorldTile currentTargetingTile = theCurrentLevel.GetTile(targetingIcon.Location);

            if (currentTargetingTile == null)
            {
                AddStringToLog("");    // clear log so we can display error message
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            // Reads the validity stored by the last CheckTargetingTileValidty call and doesn't
            // re-evaluate it, so the result is only as current as that call.
            if (targetingIcon.GetTileValidity() == false)
            {
                string strTheSpell = "";

                if (dungeonMans.chamberedSpecialPower != null)
                {
                    // With a chambered power the log names it, with the ^3 prefix; without one a
                    // fixed string is used.
                    strTheSpell = "^3" + dungeonMans.chamberedSpecialPower.strPowerName;
                }
                else
                {
                    strTheSpell = @"ং ġ Ԃ ƌ ć";
                }

                string strHeroName = dungeonMans.Name.ToLowerInvariant();
                // When the hero's lowercased name matches one of three listed names, a different
                // fixed log line is written instead of the spell text.
                if (strHeroName == "oneletter" || strHeroName == "j" || strHeroName == "one_letter")
                {
                    AddStringToLog(@"^1Ƭ ҇ ʊ ć^7");
                }
                else
                {
                    AddStringToLog(strTheSpell + @"^7");
                }

                dmAudio.PlayUIFX("ui_failure");
                // Sets a 0.25 error time on the icon after a refused selection.
                targetingIcon.fErrorTime = 0.25f;

                return false;
            } // end if not valid targeting tile

            //--------------------------------------------------------------------

            if (currentTargetingTile.IsEmpty())
            {
                // no actor here?
                // okay, let's tell targeting icon we have selected a valid tile
                dungeonMans.ProcessSelectedActor(null, currentTargetingTile.Location, this);
            }
            else
            {
                // Iterates a copy so ProcessSelectedActor can change the tile's contents safely
                // during the loop.
                List<dmObject> v = currentTargetingTile.CopyContainedObjects();
                foreach (dmObject o in v)
                {
                    if (o == null)
                    {
                        // A null entry only writes an empty log line, so the selection still
                        // succeeds.
                        AddStringToLog(""); // may in fact be empty, but we don't want to return false
                    }
                    else if (o is dmActor)
                    {
                        // Only actors are passed on; other contained objects are ignored.
                        dungeonMans.ProcessSelectedActor((dmActor)o, currentTargetingTile.Location, this);
                    }
                } // end foreach

                // process itself with null parameter!
                dungeonMans.ProcessSelectedActor(null, currentTargetingTile.Location, this);
            }

            return true;
        } // end HandleTileSelection

        //------------------------------------------------------------------------------- 

        private void AddToDisplayList(dmItem checkItem, bool bRejectEquipped)
        {
            bool bAddIt = true;
            if (checkItem.bEquipped)
            {
                if (bRejectEquipped)
                {
                    return;
                }
            }

            dmGame theGame = dmUtilities.theGame;

            if (checkItem == theGame.theInput.mouseHeldItem)
            {
                return;
            }

            // Equippables may stack only while unequipped. The flag is rewritten on each call, so
            // equipping an item stops it stacking the next time the list is built.
            if (checkItem is dmEquippable)
            {
                if (checkItem.bEquipped != true)
                {
                    checkItem.bCanBeStacked = true;
                }
                else
                {
                    checkItem.bCanBeStacked = false;
                }
            }

            foreach (dmInventoryListItemHolder holder in displayInventoryList)
            {
                if (holder.myItem == checkItem)
                {
                    // the Item is already in the displayinventorylist.
                    // Don't add it again
                    return;
                }
                else if (checkItem is dmUpgradeHammer)
                {
                    // Hammers stack only with hammers that have the same magic plus and modifier
                    // arc. A mismatch moves on to the next row without the generic stack test.
                    dmUpgradeHammer hammError = checkItem as dmUpgradeHammer;
                    dmUpgradeHammer hammWhole = holder.myItem as dmUpgradeHammer;

                    if (hammWhole != null)
                    {
                        // they both are hammers
                        // only stack the hammers if they are of the same type
                        if (hammError.iMagicPlusToItem != hammWhole.iMagicPlusToItem || hammError.strMagicModifierArcToApply != hammWhole.strMagicModifierArcToApply)
                        {
                            bAddIt = true;
                            continue;
                        }
                        else
                        {
                            holder.iQuantity++;
                            bAddIt = false;
                            break;
                        }
                    }
                }

                // An item that can't stack, or is equipped, stops the search at the first row that
                // isn't itself and gets its own row.
                if ((!(checkItem is dmConsumable) && !(checkItem.bCanBeStacked)) || checkItem.bEquipped)
                {
                    break;
                }
                else if (holder.myItem.CanStackWith(checkItem))
                {
                    holder.iQuantity++;
                    bAddIt = false;
                    break;
                }
            }

            if (bAddIt)
            {
                dmInventoryListItemHolder holding = new dmInventoryListItemHolder();
                holding.myItem = checkItem;
                displayInventoryList.Add(holding);
                holding.iQuantity = 1;
            }
        }


        //-------------------------------------------------------------------------------   

        public void ClearInventoryNewItemState()
        {
            // Delegates to the hero to clear the new-item flags on the hero's inventory items.
            dungeonMans.ClearNewStatusFromInventoryItems();
        }

        //------------------------------------------------------------------------------- 

        // this is when the user clicks on an item and we can't use the button panel
        public void IdentifyItemFromUIViaShortcut(dmItem targetItem)
        {
            // Identifies an item directly when it is clicked, using an identify scroll from the
            // inventory. Nothing is consumed if the item can't be identified this way.
            if (!targetItem.CanBeIdentifiedViaClick())
            {
                dmAudio.PlayUIFX("ui_failure");
                return;
            }

            // remove the scroll ourselves
            dmItem itemFromInventory = dungeonMans.RemoveItemFromInventory("scroll_identify", true);
            if (itemFromInventory == null)
            {
                dmAudio.PlayUIFX("ui_failure");
                return;
            }

            // The unidentified name is read before identification so the log line can show the
            // before and after names.
            string strItemName = targetItem.unidName;
            // Marks the item's name as identified in the gazetteer as well as on this item.
            dmGazetteer.IdentifyMe(targetItem.Name);
            targetItem.bIsIdentified = true;

            // Falls back to the item's Name when there is no unidentified name.
            if (strItemName != null && strItemName != "")
            {
                AddStringToLog(@"^5" + strItemName + @"ҝ " + targetItem.GetName() + @"^7!");
            }
            else
            {
                AddStringToLog(@"^5" + targetItem.Name + @"ҝ " + targetItem.GetName() + @"^7!");
            }
            dmAudio.PlayFX("ui_reveal");
        }

        /// <summary>
        /// The four sale-list builders all replace playerBulkSaleList with item ids, and all skip
        /// consumables and turn-ins. Each later variant also skips more: equipped items, then
        /// locked items, then magic items.
        /// </summary>
        public void FillPlayerSaleListWithAllGearEvenEquippedOrLocked()
        {
            playerBulkSaleList = new List<int>();

            foreach (dmItem item in dungeonMans.GetInventoryList())
            {
                if (item is dmConsumable || item is dmTurnIn)
                {
                    continue;
                }

                playerBulkSaleList.Add(item.m_id);
            }
        }

        public void FillPlayerSaleListWithEverythingButEquipped()
        {
            playerBulkSaleList = new List<int>();

            foreach (dmItem item in dungeonMans.GetInventoryList())
            {
                if (item is dmConsumable || item is dmTurnIn || item.bEquipped)
                {
                    continue;
                }

                playerBulkSaleList.Add(item.m_id);
            }
        }

        public void FillPlayerSaleListWithEverythingButEquippedAndLocked()
        {
            playerBulkSaleList = new List<int>();

            foreach (dmItem item in dungeonMans.GetInventoryList())
            {
                if (item is dmConsumable || item is dmTurnIn || item.bInventoryLocked ||
                    item.bEquipped)
                {
                    continue;
                }

                playerBulkSaleList.Add(item.m_id);
            }
        }

        public void FillPlayerSaleListWithVendorTrashArmsAndArmor()
        {
            playerBulkSaleList = new List<int>();

            foreach (dmItem item in dungeonMans.GetInventoryList())
            {
                if (item is dmConsumable || item is dmTurnIn || item.bInventoryLocked ||
                    item.bIsMagic || item.bEquipped)
                {
                    continue;
                }

                playerBulkSaleList.Add(item.m_id);
            }
        }

        /// <summary>
        /// The single-type overloads wrap the type in a list and forward to the main builder, with
        /// no disallowed types and the given identification filters.
        /// </summary>
        public void FillInventoryListWithItems(Type itemType, bool bDontShowEquipped)
        {
            List<Type> listOfTypes = new List<Type>();
            listOfTypes.Add(itemType);

            FillInventoryListWithItems(listOfTypes, null, bDontShowEquipped, false, false);
        }

        public void FillInventoryListWithItems(Type itemType, bool bDontShowEquipped, bool bIdentifiedOnly, bool bUnidentifiedOnly)
        {
            List<Type> listOfTypes = new List<Type>();
            listOfTypes.Add(itemType);

            FillInventoryListWithItems(listOfTypes, null, bDontShowEquipped, bIdentifiedOnly, bUnidentifiedOnly);
        }

        public void FillInventoryListWithItems(List<Type> itamType)
        {
            // This overload hides equipped items by default.
            FillInventoryListWithItems(itamType, null, true, false, false);
        }

        public void FillInventoryListWithItems(List<Type> itamType, bool bDontShowEquipped)
        {
            FillInventoryListWithItems(itamType, null, bDontShowEquipped, false, false);
        }

        /// <summary>
        /// Rebuilds displayInventoryList from the hero's inventory, keeping items of any listed
        /// type or a subclass of one, then clamps the selected index.
        /// </summary>
        public void FillInventoryListWithItems(List<Type> itamType, List<Type> disallowedItemTypes, bool bDontShowEquipped, bool bIdentifiedOnly,
            bool bUnidentifiedOnly)
        {
            displayInventoryList.Clear();

            foreach (dmItem item in dungeonMans.GetInventoryList())
            {
                foreach (Type t in itamType)
                {
                    if (item.GetType() == t || item.GetType().IsSubclassOf(t))
                    {
                        // The two identification flags combine. With bUnidentifiedOnly set only
                        // unknown items pass, with bIdentifiedOnly set only known ones pass, and
                        // with both set nothing passes.
                        if (bUnidentifiedOnly == false || item.bIsIdentified == false)
                        {
                            if (bIdentifiedOnly == false || item.bIsIdentified == true)
                            {
                                if (disallowedItemTypes == null)
                                {
                                    // An item matching several listed types reaches
                                    // AddToDisplayList more than once, and that method's duplicate
                                    // check keeps it in a single row.
                                    AddToDisplayList(item, bDontShowEquipped);
                                }
                                else
                                {
                                    bool bDisallowed = true;
                                    foreach (Type t1 in disallowedItemTypes)
                                    {
                                        if (item.GetType() == t1 || item.GetType().IsSubclassOf(t1))
                                        {
                                            bDisallowed = false;
                                        }
                                    }

                                    if (bDisallowed)
                                    {
                                        AddToDisplayList(item, bDontShowEquipped);
                                    }
                                }
                            } // end if identified only
                        } // end if unidentified only
                    } // end if item is of good type
                } // loop to go thru input type list
            } // loop to get inventory items

            // Clamps the selection into range. For example, an index of 7 with 3 rows becomes 2,
            // and an empty list gives -1, which the next check raises to 0.
            if (iSelectedInventoryItemIndex >= displayInventoryList.Count())
            {
                iSelectedInventoryItemIndex = displayInventoryList.Count() - 1;
            }
            if (iSelectedInventoryItemIndex < 0)
            {
                iSelectedInventoryItemIndex = 0;
            }
        }

        /// <summary>
        /// Keeps items whose info flags share any bit with allowedItemFlags, or every item when
        /// bEverythingEvar is set. This variant doesn't adjust the selected index.
        /// </summary>
        public void FillInventoryListWithItems(int allowedItemFlags, bool bDontShowEquipped, bool bEverythingEvar)
        {
            displayInventoryList.Clear();

            foreach (dmItem item in dungeonMans.GetInventoryList())
            {
                if (((int)item.itemInfoFlags & allowedItemFlags) != 0 || bEverythingEvar)
                {
                    AddToDisplayList(item, bDontShowEquipped);
                }
            } // end for loop to go thru entire player inventory
        }

        /// <summary>
        /// Rebuilds the list with consumables only, including equipped ones, and resets the
        /// selection to the top.
        /// </summary>
        private void FillInventoryListWithPotions()
        {
            displayInventoryList.Clear();
            iSelectedInventoryItemIndex = 0;
            foreach (dmItem item in dungeonMans.GetInventoryList())
            {
                if (item is dmConsumable)
                {
                    AddToDisplayList(item, false);
                }
            }
        }

        /// <summary>
        /// Shows a shopkeeper's stock, equipped or not, then sorts it with the inventory comparer,
        /// so rows follow that order and not the order they were stored in.
        /// </summary>
        public void FillInventoryListWithShopkeeperInventory(dmShopkeeper shopMans)
        {
            displayInventoryList.Clear();          
            iSelectedInventoryItemIndex = 0;
            foreach (dmItem item in shopMans.GetInventoryList())
            {
                AddToDisplayList(item, false);
            }

            displayInventoryList.Sort(dmUtilities.SortInventoryItems);
        }

        // gets the player's current XP percentage towards next level
        public float GetPercentXPTowardNextLevel(out int iCurrent, out int iRequired)
        {
            iCurrent = dungeonMans.iCurrentXP;
            // The table is indexed by the current level, so the table must have an entry for that
            // level.
            iRequired = dmGazetteer.RequiredExperienceToLevel[dungeonMans.iLevel];

            int iRangeStart = 0;
            // Level 0 measures from zero XP; higher levels measure from the previous level's
            // threshold.
            if (dungeonMans.iLevel >= 1)
            {
                iRangeStart = dmGazetteer.RequiredExperienceToLevel[dungeonMans.iLevel - 1];
            }

            // Example: previous threshold 100, next 300, current 200, giving (200 - 100) / (300 -
            // 100) = 0.5.
            float fPercent = (float)(iCurrent - iRangeStart) / (float)(iRequired - iRangeStart);

            return fPercent;
        }
    }
}
