/*
 * Owns the game's clickable UI regions: fixed pools of plain and drag-and-drop frames that callers
 * claim by ID when they lay out a screen, the ten-slot main hotbar, a pool of skill-sheet buttons,
 * three gamepad trigger hotbars, the scroll buttons and the sliding skills panel. AddFrame and
 * AddSkillSheetButton hand out pooled frames, reusing the one that already carries the requested
 * ID so repeated calls don't drain the pool, and throw once no slot is free. Update ticks every
 * frame and turns the inventory and mastery scroll buttons on or off from the game's mode flags.
 * GetFrameForPosition hit-tests the active regions and returns the one under the mouse with the
 * highest stack level. The constructor reads the game, renderer and input from
 * dmUtilities.theGame, so that must be set up first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Windows.Forms;

namespace DungeonMans
{
    public class dmUIMouseFrameManager
    {
        /// <summary>
        /// Size of each pool: mouseFrames, dndFrames and skillsSheetBar each hold exactly this many
        /// preallocated frames, and the loops in Update, Draw, DrawDebug and the lookup methods run
        /// up to it.
        /// </summary>
        const int m_iMaxFrames = 100;
        int maxFrames
        {
            get { return m_iMaxFrames; }
        }

        /// <summary>
        /// Plain frames handed out by AddFrame; slots 0 to 4 are taken by the dialog frames in the
        /// constructor and marked special-use, so the free-slot search skips them.
        /// </summary>
        ui_mouseFrame[] mouseFrames;
        /// <summary>
        /// Drag-and-drop pool used when AddFrame is asked for one; Draw renders only the paper-doll
        /// frames from this pool.
        /// </summary>
        ui_mouseFrame_DragAndDrop[] dndFrames;

        dmGame theGame;
        wg2DRenderer theRenderer;
        dmInput theInput;

        ui_mouseFrame frame_dialogA; // these guys are reserved for the top 5 buttons
        ui_mouseFrame frame_dialogB;
        ui_mouseFrame frame_dialogC;
        ui_mouseFrame frame_dialogD;
        ui_mouseFrame frame_dialogE;

        /// <summary>
        /// The same five frame objects as frame_dialogA to frame_dialogE, exposed as an array for
        /// indexed access; changing an entry's fields changes the pooled frame itself.
        /// </summary>
        public ui_mouseFrame[] dialogFrames;

        public ui_mouseFrame_DragAndDrop[] hotbar1;
        public ui_mouseFrame_DragAndDrop[] skillsSheetBar;

        public ui_GamepadTriggerHotbar leftTriggerHotbar;
        public ui_GamepadTriggerHotbar rightTriggerHotbar;
        public ui_GamepadTriggerHotbar bothTriggerHotbar;

        public ui_scrollButton inventoryButtonUp;
        public ui_scrollButton inventoryButtonDown;
        public ui_scrollButton masteryButtonUp;
        public ui_scrollButton masteryButtonDown;
        public List<ui_scrollButton> scrollButtonCollection;

        public SlidingPanel_Skills skillsAndMasteriesPanel;

        /// <summary>
        /// Stays an empty rectangle until something assigns it; DrawMapUIButton registers a frame
        /// of exactly this size, and an empty rectangle contains no point, so the map button can't
        /// be hit before then.
        /// </summary>
        public Rectangle topMapButtonRect;

        public dmUIMouseFrameManager()
        {
            // Every slot is filled up front so later code can index any slot without null checks;
            // the plain frames are explicitly marked inactive and become live only through
            // AddFrame.
            mouseFrames = new ui_mouseFrame[maxFrames];
            dndFrames = new ui_mouseFrame_DragAndDrop[maxFrames];

            for (int i = 0; i < maxFrames; i++)
            {
                var newFrame = new ui_mouseFrame();
                newFrame.bActive = false;

                mouseFrames[i] = newFrame;

                var newdndFrame = new ui_mouseFrame_DragAndDrop();
                dndFrames[i] = newdndFrame;
            }

            // dialog frames!!
            frame_dialogA = mouseFrames[0];
            frame_dialogA.action_mouseClick = ui_mouseFrame.MAction.dialog_A;
            // bSpecialUseOnly keeps AddFrame from handing these slots out as free frames; a
            // request with a matching frame ID would still return one, since the ID check ignores
            // this flag.
            frame_dialogA.bSpecialUseOnly = true;

            frame_dialogB = mouseFrames[1];
            frame_dialogB.action_mouseClick = ui_mouseFrame.MAction.dialog_B;
            frame_dialogB.bSpecialUseOnly = true;

            frame_dialogC = mouseFrames[2];
            frame_dialogC.action_mouseClick = ui_mouseFrame.MAction.dialog_C;
            frame_dialogC.bSpecialUseOnly = true;

            frame_dialogD = mouseFrames[3];
            frame_dialogD.action_mouseClick = ui_mouseFrame.MAction.dialog_D;
            frame_dialogD.bSpecialUseOnly = true;

            frame_dialogE = mouseFrames[4];
            frame_dialogE.action_mouseClick = ui_mouseFrame.MAction.dialog_E;
            frame_dialogE.bSpecialUseOnly = true;

            dialogFrames = new ui_mouseFrame[5];
            dialogFrames[0] = frame_dialogA;
            dialogFrames[1] = frame_dialogB;
            dialogFrames[2] = frame_dialogC;
            dialogFrames[3] = frame_dialogD;
            dialogFrames[4] = frame_dialogE;

            for (int i = 0; i < 5; i++)
            {
                // Stack level 3 lets the dialog buttons win the hit test in GetFrameForPosition
                // over overlapping frames with a lower level.
                dialogFrames[i].stacklevel = 3;
            }

            // Inventory Scroll Buttons
            inventoryButtonDown = new ui_scrollButton();
            inventoryButtonUp = new ui_scrollButton();

            masteryButtonDown = new ui_scrollButton();
            masteryButtonUp = new ui_scrollButton();
            // The mastery buttons get separate rectangles for their mouseover and mousedown
            // states; the inventory buttons get none here.
            masteryButtonUp.mouseoverRect = new Rectangle(0, 749, 64, 64);
            masteryButtonUp.mousedownRect = new Rectangle(64, 749, 64, 64);

            masteryButtonDown.mouseoverRect = new Rectangle(0, 813, 64, 64);
            masteryButtonDown.mousedownRect = new Rectangle(64, 813, 64, 64);

            // GetFrameForPosition walks this list, so all four scroll buttons take part in hit
            // testing whenever they are active.
            scrollButtonCollection = new List<ui_scrollButton>();
            scrollButtonCollection.Add(inventoryButtonDown);
            scrollButtonCollection.Add(inventoryButtonUp);
            scrollButtonCollection.Add(masteryButtonDown);
            scrollButtonCollection.Add(masteryButtonUp);

            // The game must already be reachable through dmUtilities.theGame; if it is null,
            // reading theRenderer on the next line throws.
            theGame = dmUtilities.theGame;
            theRenderer = theGame.theRenderer;
            theInput = theGame.theInput;

            // for skills sheet - bool setting...
            skillsSheetBar = new ui_mouseFrame_DragAndDrop[maxFrames];
            for (int i = 0; i < maxFrames; i++)
            {
                skillsSheetBar[i] = new ui_mouseFrame_DragAndDrop();
                // AddSkillSheetButton sets this flag again on each reuse, so it holds for every
                // slot in this pool.
                skillsSheetBar[i].bSpawnButtonsWhenDragged = true;
            }

            skillsAndMasteriesPanel = new SlidingPanel_Skills();

            // The panel starts at its in position, x = -463, with vPanelIn and vPanelOut as its
            // two end positions; the slide button's click callback changes the slide state.
            skillsAndMasteriesPanel.vPanelLocation = new Vector2(-463, 0);
            skillsAndMasteriesPanel.vPanelIn = new Vector2(-463, 0);
            skillsAndMasteriesPanel.vPanelOut = new Vector2(0, 0);

            skillsAndMasteriesPanel.slideButton = new ui_mouseFrame();
            skillsAndMasteriesPanel.slideButton.funcOnClick = dmUICallbacks.ChangeSkillsSlideState;

            // The panel's ten side buttons and hotbar1 point at the same ten frame objects, so
            // changes made through either are seen by the other.
            skillsAndMasteriesPanel.sideButtons = new SlidingPanel_Skills.SidePanelHotbarData[10];
            hotbar1 = new ui_mouseFrame_DragAndDrop[10];
            // Buttons run left to right from x = 600 at y = 600: slot 0 covers 600 to 663 and slot
            // 9 covers 1176 to 1239.
            int xloc = 600;
            for (int i = 0; i < 10; i++)
            {
                hotbar1[i] = new ui_mouseFrame_DragAndDrop();

                hotbar1[i].bSpecialUseOnly = true;

                hotbar1[i].bShouldDraw = true;
                hotbar1[i].bActive = true;
                hotbar1[i].rect = new Rectangle(xloc, 600, 64, 64);
                hotbar1[i].strDefaultIcon = "hotbar_empty";
                // IDs run from hotbar_01_0 to hotbar_01_9.
                hotbar1[i].strFrameID = "hotbar_01_" + i;
                skillsAndMasteriesPanel.sideButtons[i].myButton = hotbar1[i];
                xloc += 64; // each button is 64px away from the last
            }

            leftTriggerHotbar = new ui_GamepadTriggerHotbar("leftTriggerHotbar");
            rightTriggerHotbar = new ui_GamepadTriggerHotbar("rightTriggerHotbar");
            bothTriggerHotbar = new ui_GamepadTriggerHotbar("bothTriggerHotbar");
        }

        /// <summary>
        /// Rebuilds the icon of each main-hotbar slot that holds an item by looking up the item
        /// archetype from the held ID; a slot whose ID no longer resolves keeps whatever icon it
        /// had. The trigger hotbars then run their own PostLoadCleanup.
        /// </summary>
        public void PostLoadCleanupHotbars()
        {
            for (int i = 0; i < 10; i++)
            {
                if (hotbar1[i] != null)
                {
                    if (hotbar1[i].bHotbarButtonContainsItem)
                    {
                        dmItem myItem = theGame.GetItemArchetype(hotbar1[i].strHeldArchetypeOrID);
                        if (myItem != null)
                        {
                            hotbar1[i].icon = myItem.sprite;
                        }
                    }
                }

                if (leftTriggerHotbar != null)
                {
                    leftTriggerHotbar.PostLoadCleanup();
                }

                if (rightTriggerHotbar != null)
                {
                    rightTriggerHotbar.PostLoadCleanup();
                }

                if (bothTriggerHotbar != null)
                {
                    bothTriggerHotbar.PostLoadCleanup();
                }
            }
        }

        /// <summary>
        /// Clears the ten main hotbar slots and all three trigger hotbars; the skill-sheet pool and
        /// the dialog frames are left as they are.
        /// </summary>
        public void ClearHotbars()
        {
            for (int i = 0; i < 10; i++)
            {
                if (hotbar1[i] != null)
                {
                    hotbar1[i].Clear();
                }
            }

            if (leftTriggerHotbar != null)
            {
                leftTriggerHotbar.Clear();
            }

            if (rightTriggerHotbar != null)
            {
                rightTriggerHotbar.Clear();
            }

            if (bothTriggerHotbar != null)
            {
                bothTriggerHotbar.Clear();
            }
        }

        /// <summary>
        /// Ticks every pooled frame, whether active or not, then the hotbars, the sliding panel and
        /// the trigger hotbars.
        /// </summary>
        public void Update(float fFrameTime)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                mouseFrames[i].Update(fFrameTime);
                dndFrames[i].Update(fFrameTime);
            }

            for (int i = 0; i < 10; i++)
            {
                hotbar1[i].Update(fFrameTime);
            }

            for (int i = 0; i < maxFrames; i++)
            {
                skillsSheetBar[i].Update(fFrameTime);
            }

            skillsAndMasteriesPanel.Update(fFrameTime);

            leftTriggerHotbar.Update( fFrameTime );
            rightTriggerHotbar.Update( fFrameTime );
            bothTriggerHotbar.Update( fFrameTime );

            // The inventory scroll buttons are active and updated only while the inventory is
            // shown; switching them off also removes them from hit testing, since
            // CompareMousePositionAndFrame ignores inactive frames.
            if (theGame.bInventoryMode == true)
            {
                inventoryButtonDown.bActive = true;
                inventoryButtonDown.Update( fFrameTime );
                inventoryButtonUp.bActive = true;
                inventoryButtonUp.Update( fFrameTime );
            }
            else
            {
                inventoryButtonDown.bActive = false;
                inventoryButtonUp.bActive = false;
            }

            // The mastery scroll buttons follow the same rule, keyed to the masteries view.
            if (theGame.bShowMasteriesMode == true)
            {
                masteryButtonDown.bActive = true;
                masteryButtonDown.Update( fFrameTime );
                masteryButtonUp.bActive = true;
                masteryButtonUp.Update( fFrameTime );
            }
            else
            {
                masteryButtonDown.bActive = false;
                masteryButtonUp.bActive = false;
            }
        }

        /// <summary>
        /// Draws the left and right trigger hotbars when they are flagged for drawing, both centred
        /// on (300, 300), then the active, drawable paper-doll frames from the drag-and-drop pool;
        /// bothTriggerHotbar is not drawn here.
        /// </summary>
        public void Draw(float fFrameTime)
        {
            // special processing for the gamepad trigger hotbars
            if ( leftTriggerHotbar.bShouldDraw == true )
            {
                leftTriggerHotbar.Draw(fFrameTime, new Vector2(300, 300));
            }

            if (rightTriggerHotbar.bShouldDraw == true )
            {
                rightTriggerHotbar.Draw(fFrameTime, new Vector2(300, 300));
            }

            for (int j = 0; j < maxFrames; j++)
            {
                if (dndFrames[j].bActive == true && dndFrames[j].bShouldDraw == true)
                {
                    // A paper-doll frame shows a power icon, a perk icon or its plain sprite,
                    // checked in that order; the held ID must resolve to the matching archetype
                    // type or null, since the explicit cast throws on any other type.
                    if (dndFrames[j].bIsPaperDollFrame == true)
                    {
                        ui_mouseFrame_DragAndDrop myframe = dndFrames[j];
                        if (myframe.bDrawPowerIcon == true)
                        {
                            theRenderer.DrawPowerIconToScreen(myframe.rect, (dmSpecialPower)theGame.GetGenerationDataArchetype(myframe.strHeldArchetypeOrID), true ,false);
                        }
                        else if (myframe.bDrawPerkIcon == true)
                        {
                            theRenderer.DrawPowerIconToScreen(myframe.rect, (dmPerk)theGame.GetGameSystemDataArchetype(myframe.strHeldArchetypeOrID), true, false);
                        }
                        else
                        {
                            theRenderer.DrawSpriteToScreenCoordinates(myframe.icon, myframe.rect.X, myframe.rect.Y, myframe.rect.Width, myframe.rect.Height, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Claims the lower-right 250 by 220 region of the window as the backpack toggle; because
        /// AddFrame reuses the slot whose ID matches, calling this again just refreshes the same
        /// frame.
        /// </summary>
        public void DrawBackpackUIButtons()
        {
            dmGame theGame = dmUtilities.theGame;

            ui_mouseFrame frame = AddFrame((int)theRenderer.fWindowXSize - 250, (int)theRenderer.fWindowYSize - 220, 250, 220, 1, "ui_openclose_backpack_frame");
            frame.funcOnClick = dmUICallbacks.ToggleInventoryBag;
            frame.RemoveIfTrue = dmUICallbacks.GameInTargetingMode;
            frame.RemoveIfFalse = dmUICallbacks.GameNotInSongAndDance;

        }

        public void DrawTextWindowUIButtons()
        {
        }

        /// <summary>
        /// Registers the map toggle over topMapButtonRect under a fixed ID, so repeated calls reuse
        /// one pooled frame.
        /// </summary>
        public void DrawMapUIButton()
        {
            dmGame theGame = dmUtilities.theGame;

            ui_mouseFrame frame = AddFrame(topMapButtonRect.X, topMapButtonRect.Y, topMapButtonRect.Width, topMapButtonRect.Height, 1, "ui_map_frame");
            frame.funcOnClick = dmUICallbacks.ToggleMap;
            frame.RemoveIfTrue = dmUICallbacks.GameInTargetingMode;
            frame.RemoveIfFalse = dmUICallbacks.GameNotInSongAndDance;
        }

        public void DrawSlidingPanels(float fFrameTime)
        {
            dmGame theGame = dmUtilities.theGame;

            // The skills panel is not drawn while the area map is shown.
            if (!theGame.bAreaMapMode)
            {
                skillsAndMasteriesPanel.Draw( fFrameTime );
            }

        }

        /// <summary>
        /// Switches to fontNyala18 for the debug overlay and restores the previous font afterwards;
        /// only active frames are drawn, and the trigger hotbars and mastery buttons are left out.
        /// </summary>
        public void DrawDebug( )
        {
            var oldfont = theRenderer.GetActiveFont();
            theRenderer.SetActiveFont(theRenderer.fontNyala18);

            for (int i = 0; i < maxFrames; i++)
            {
                if (mouseFrames[i].bActive == true)
                {
                    mouseFrames[i].DrawDebug();
                }

                if (dndFrames[i].bActive == true)
                {
                    dndFrames[i].DrawDebug();
                }
            }

            for (int i = 0; i < 10; i++)
            {
                if (hotbar1[i].bActive == true)
                {
                    hotbar1[i].DrawDebug();
                }
            }

            for (int i = 0; i < maxFrames; i++)
            {
                if (skillsSheetBar[i].bActive == true)
                {
                    skillsSheetBar[i].DrawDebug();
                }
            }

            if (inventoryButtonDown.bActive == true)
            {
                inventoryButtonDown.DrawDebug();
            }

            if (inventoryButtonUp.bActive == true)
            {
                inventoryButtonUp.DrawDebug();
            }

            theRenderer.SetActiveFont(oldfont);
        }

        /// <summary>
        /// Claims a skill-sheet button for the given skill archetype: a slot already holding that
        /// archetype is reused, otherwise the first inactive slot is taken, and an exception is
        /// thrown when none is left. Unlike AddFrame, the slot is not cleared first and special-use
        /// flags are not checked. For example, with slots 0 to 2 active holding "a", "b" and "c"
        /// and slot 3 free, asking for "c" returns slot 2, while asking for "d" returns slot 3.
        /// </summary>
        public ui_mouseFrame_DragAndDrop AddSkillSheetButton(int xloc, int yloc, int width, int height, int iStackLevel, string strSkillArc)
        {
            ui_mouseFrame_DragAndDrop newFrame = null;
            ui_mouseFrame_DragAndDrop tempFrame = null;

            // find a frame that's available.
            for (int i = 0; i < maxFrames; i++)
            {
                ui_mouseFrame_DragAndDrop checkFrame = skillsSheetBar[i];

                if ((tempFrame == null) && (checkFrame.bActive == false))
                {
                    tempFrame = checkFrame;
                }

                // The match check runs after the free-slot check in the same pass and breaks out,
                // so an existing slot for the skill always wins over a free one, even one found
                // earlier.
                if (skillsSheetBar[i].strHeldArchetypeOrID == strSkillArc)
                {
                    newFrame = skillsSheetBar[i];
                    break;
                }
            }

            if (newFrame == null)
            {
                newFrame = tempFrame;
            }

            if (newFrame == null)
            {
                throw new System.Exception("Trying to create too many new UIFrames.");
            }


            // set up the frame.
            newFrame.rect = new Rectangle(xloc, yloc, width, height);
            newFrame.strFrameID = strSkillArc;
            newFrame.bActive = true;
            newFrame.stacklevel = iStackLevel;

            newFrame.strHeldArchetypeOrID = strSkillArc;

            newFrame.bSpawnButtonsWhenDragged = true;

            // The archetype must be null or a dmSpecialPower, since the explicit cast throws on
            // any other type; a missing archetype just leaves the power icon off.
            dmSpecialPower power = (dmSpecialPower)theGame.GetGenerationDataArchetype(strSkillArc);

            newFrame.bDrawPowerIcon = (power == null) ? false : true; 

            return newFrame;
        }

        /// <summary>
        /// idx must be 0 to 9, the size of hotbar1; the result is whatever ID the slot last held.
        /// </summary>
        public string GetHeldArchetypeFromHotbar(int idx)
        {
            return hotbar1[idx].strHeldArchetypeOrID;
        }

        /// <summary>
        /// Claims a plain frame that runs the generic enter action when clicked and stores the
        /// passed check as the frame's RemoveIfFalse test.
        /// </summary>
        public ui_mouseFrame AddClickFrame(int xloc, int yloc, int width, int height, int iStackLevel, string strFrameID, ui_mouseFrame.UiFrameRemoveCheck removeIfFalse)
        {
            ui_mouseFrame newFrame = AddFrame(xloc, yloc, width, height, iStackLevel, strFrameID);
            newFrame.funcOnClick = dmUICallbacks.GenericClickAction_Enter;
            newFrame.RemoveIfFalse = removeIfFalse;

            return newFrame;
        }

        public ui_mouseFrame AddFrame(int xloc, int yloc, int width, int height, int iStackLevel, string strFrameID)
        {
            return AddFrame(xloc, yloc, width, height, iStackLevel, strFrameID, false);
        }

        /// <summary>
        /// Looks through the plain pool, or the drag-and-drop pool when bActuallyGetMeADNDFrame is
        /// set, for a frame already carrying strFrameID and reuses it; failing that, it takes the
        /// first inactive frame not marked special-use. The chosen frame is cleared before the new
        /// rectangle, ID and stack level are applied, and with no match and no free slot the method
        /// throws.
        /// </summary>
        public ui_mouseFrame AddFrame(int xloc, int yloc, int width, int height, int iStackLevel, string strFrameID, bool bActuallyGetMeADNDFrame)
        {
            ui_mouseFrame newFrame = null;
            ui_mouseFrame tempFrame = null;

            // find a frame that's available.
            for (int i = 0; i < maxFrames; i++)
            {
                ui_mouseFrame checkFrame = mouseFrames[i];
                if (bActuallyGetMeADNDFrame )
                {
                    checkFrame = dndFrames[i];
                }


                if ((tempFrame == null) && (!checkFrame.bSpecialUseOnly) && (checkFrame.bActive==false))
                {
                    tempFrame = checkFrame;
                }


                // The ID match ignores both bActive and bSpecialUseOnly, so an inactive frame that
                // used this ID before is taken back, and a special-use frame can be returned by
                // its ID.
                if (checkFrame.strFrameID == strFrameID)
                {
                    newFrame = checkFrame;
                    break;
                }
            }

            if (newFrame == null)
            {
                newFrame = tempFrame;
            }

            if (newFrame == null)
            {
                throw new System.Exception("Trying to create too many new UIFrames.");
            }

            // this frame may have been previously used
            newFrame.Clear();

            // set up the frame.
            newFrame.rect = new Rectangle(xloc, yloc, width, height);
            newFrame.strFrameID = strFrameID;
            newFrame.bActive = true;
            newFrame.bInventoryButton = false;
            newFrame.stacklevel = iStackLevel;

            // The cast holds because in this case the frame came from dndFrames; drag-and-drop
            // frames handed out here are not paper-doll frames until a caller sets the flag.
            if (bActuallyGetMeADNDFrame)
            {
                (newFrame as ui_mouseFrame_DragAndDrop).bIsPaperDollFrame = false;
            }

            return newFrame;
        }

        /// <summary>
        /// Deactivates the first plain frame with this ID; the drag-and-drop pool is not searched,
        /// and an unknown ID does nothing.
        /// </summary>
        public void DisableFrame(string strFrameName)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                ui_mouseFrame checkFrame = mouseFrames[i];
                if (checkFrame.strFrameID == strFrameName)
                {
                    checkFrame.Deactivate();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the frame under the mouse with the highest stack level, or null when no active
        /// frame is there. Because CompareMousePositionAndFrame accepts levels equal to the current
        /// best, ties go to the frame checked later: mouseFrames[i] and dndFrames[i] interleaved by
        /// index, then hotbar1, the skill sheet and the scroll buttons. For example, two level-3
        /// plain frames in slots 0 and 10 both under the mouse resolve to slot 10.
        /// </summary>
        public ui_mouseFrame GetFrameForPosition(Vector2 vMousePosition)
        {
            ui_mouseFrame returnValue = null;
            int iHighestStackLevel = -1;
            for (int i = 0; i < maxFrames; i++)
            {
                // NOTE STACKLEVELS: The highest Stack Level we cointain the mouse Pointer will get
                // returned as the "clicked" frame
                ui_mouseFrame checkFrame = mouseFrames[i];
                bool bmouseOver = CompareMousePositionAndFrame(checkFrame, vMousePosition, iHighestStackLevel);
                if (bmouseOver == true)
                {
                    // use this one
                    returnValue = mouseFrames[i];
                    // NOTE: Only can use a frame with a HIGHER stack level than this.
                    iHighestStackLevel = checkFrame.stacklevel;
                }


                checkFrame = dndFrames[i];
                bmouseOver = CompareMousePositionAndFrame(checkFrame, vMousePosition, iHighestStackLevel);
                if (bmouseOver == true)
                {
                    // use this one
                    returnValue = dndFrames[i];
                    // NOTE: Only can use a frame with a HIGHER stack level than this.
                    iHighestStackLevel = checkFrame.stacklevel;
                }
            }

            // check hotbar
            for (int i = 0; i < 10; i++)
            {
                ui_mouseFrame checkFrame = hotbar1[i];
                bool bmouseOver = CompareMousePositionAndFrame(checkFrame, vMousePosition, iHighestStackLevel);
                if (bmouseOver == true)
                {
                    // use this one
                    returnValue = hotbar1[i];
                    // NOTE: Only can use a frame with a HIGHER stack level than this.
                    iHighestStackLevel = checkFrame.stacklevel;
                }
            }

            // check the skills sheet bar
            for (int i = 0; i < maxFrames; i++)
            {
                ui_mouseFrame checkFrame = skillsSheetBar[i];
                bool bmouseOver = CompareMousePositionAndFrame(checkFrame, vMousePosition, iHighestStackLevel);
                if (bmouseOver == true)
                {
                    // use this one
                    returnValue = skillsSheetBar[i];
                    // NOTE: Only can use a frame with a HIGHER stack level than this.
                    iHighestStackLevel = checkFrame.stacklevel;
                }
            }

            // check inventory buttons
            foreach (ui_scrollButton temp in scrollButtonCollection)
            {
                ui_mouseFrame checkFrame = temp;
                bool bmouseOver = CompareMousePositionAndFrame(checkFrame, vMousePosition, iHighestStackLevel);
                if (bmouseOver == true)
                {
                    // use this one
                    returnValue = temp;
                    // NOTE: Only can use a frame with a HIGHER stack level than this.
                    iHighestStackLevel = checkFrame.stacklevel;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// True when the frame is active, its stack level is at least the current best, and the
        /// point lies inside its rectangle. The mouse position is truncated to whole pixels, and
        /// Rectangle.Contains includes the left and top edges but not the right and bottom, so a 64
        /// px button at x = 600 accepts x from 600 to 663.
        /// </summary>
        bool CompareMousePositionAndFrame(ui_mouseFrame frame, Vector2 vMousePos, int iHighestStackLevel)
        {
            bool bMouseOverFrame = false;

            if (frame.bActive == true)
            {
                if (frame.stacklevel >= iHighestStackLevel)
                {
                    bool bTempCheck = frame.rect.Contains((int)vMousePos.X, (int)vMousePos.Y);
                    if (bTempCheck == true)
                    {
                        bMouseOverFrame = true;
                    }
                }
            }

            return bMouseOverFrame;
        }

    }
}
