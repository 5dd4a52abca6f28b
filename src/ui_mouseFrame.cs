/*
 * Implements a clickable screen rectangle whose behaviour is attached from outside by assigning
 * delegates, which the input system triggers through the mouse-event methods (down, up, click,
 * hover start and end, scroll). Update takes a frame time and does three things: it polls the
 * removal predicates, accumulates hover time, and asks the game for a tooltip once the pointer has
 * rested long enough. The constructor captures the game, renderer and input from
 * dmUtilities.theGame, so that object must exist before any frame is built. Deactivate and Clear
 * wipe callbacks and tooltip text so a frame can be reused.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class ui_mouseFrame
    {
        //actions
        public enum MAction
        {
            no_action,
            /// <summary>
            /// OnClick turns dialog_A through dialog_E into dialog response indices 0 to 4, but
            /// only when no click delegate is set.
            /// </summary>
            dialog_A,
            dialog_B,
            dialog_C,
            dialog_D,
            dialog_E,
            specialpower,
            max
        };

        //Delegates
        public delegate bool UiFrameRemoveCheck(ui_mouseFrame frame);
        /// <summary>
        /// The second argument is the mouse button; hover-start, hover-end and while-hovered calls
        /// always pass 0. No caller in this class uses the return value.
        /// </summary>
        public delegate Object UIActionFunction(ui_mouseFrame frame, int iButton);

        //data
        public Rectangle rect;
        /// <summary>
        /// Only DrawDebug reads this value here.
        /// </summary>
        public int stacklevel;
        public MAction action_mouseOver, action_mouseDown, action_mouseUp, action_mouseClick;
        /// <summary>
        /// Set to true to swallow exactly one following OnMouseUp, which clears the flag again.
        /// </summary>
        protected bool bIgnoreNextMouseUp = false;
        public dmActor anchorActor;
        /// <summary>
        /// Update polls both predicates. A true result from RemoveIfTrue, or a false result from
        /// RemoveIfFalse, deactivates the frame.
        /// </summary>
        public UiFrameRemoveCheck RemoveIfTrue;
        public UiFrameRemoveCheck RemoveIfFalse;

        public UIActionFunction funcOnClick, funcOnMouseDown, funcOnMouseUp, funcOnMouseOverStart, funcOnMouseOverEnd, funcWhileMousedOver;
        /// <summary>
        /// These are free string slots. The drag-and-drop subclass parses var4 as an equipment slot
        /// number.
        /// </summary>
        public string var1, var2, var3, var4;
        public bool bActive;
        public string strFrameID;
        public bool bDrawPowerIcon;
        public bool bDrawPerkIcon;
        /// <summary>
        /// Seconds the pointer has rested on the frame; it is reset to 0 when the pointer leaves.
        /// </summary>
        protected float fMouseoverTime;
        protected bool bIsMousedOver;
        
        protected dmGame theGame;
        protected wg2DRenderer theRenderer;
        protected dmInput theInput;

        public bool bSpecialUseOnly;


        public bool bDisplayTooltip;
        public string strTooltipTitle;
        public string strTooltipMessage;
        public string specialPowerToMakeIntoTooltip;
        public string strTooltipFlavor;
        public bool bInventoryButton;

        /// <summary>
        //constructors
        /// </summary>
        public ui_mouseFrame()
        {
            // theGame is dereferenced at once, so building a frame before dmUtilities.theGame is
            // set throws a NullReferenceException.
            theGame = dmUtilities.theGame;
            theRenderer = theGame.theRenderer;
            theInput = theGame.theInput;
            strFrameID = "";
        }

        /// <summary>
        //methods
        /// </summary>
        public virtual void Update(float fFrameTime)
        {
            // The predicates can only turn bActive off; nothing in Update turns it back on.
            if (RemoveIfFalse != null && RemoveIfFalse(this) == false) { bActive = false; }
            if (RemoveIfTrue != null && RemoveIfTrue(this) == true) { bActive = false; }
            
            // While inactive, Deactivate runs on every Update. Unlike Clear, it keeps
            // funcWhileMousedOver, the removal predicates and the var slots.
            if (bActive == false){ Deactivate(); }
            
            //Go
            if (this.bIsMousedOver == true)
            {
                // At 60 frames per second (about 0.0167 s per frame), the 0.5 s tooltip threshold
                // below is passed after about 30 hovered frames.
                fMouseoverTime += fFrameTime;
                if (this.funcWhileMousedOver != null)
                    funcWhileMousedOver(this, 0);
            }
            else
            {
                fMouseoverTime = 0f;
            }

            // Once past the threshold, SetTooltip is called again on every frame while hovering
            // continues.
            if (bDisplayTooltip && fMouseoverTime > 0.5f)
                theGame.SetTooltip(this);
        }

        public void Deactivate()
        {
            bActive = false;
            funcOnClick = null;
            funcOnMouseDown = null;
            funcOnMouseOverEnd = null;
            funcOnMouseOverStart = null;
            funcOnMouseUp = null;
            strTooltipMessage = "";
            strTooltipTitle = "";
            strTooltipFlavor = "";
            bDisplayTooltip = false;
            specialPowerToMakeIntoTooltip = "";
        }

        public void DrawDebug()
        {
            Color debugColor = Color.White;
            // The frame the input system currently treats as active is outlined in cyan instead of
            // white.
            if (this == theGame.theInput.activeMouseFrame)
                debugColor = EvlatroColor.Cyan;
            theRenderer.DrawRectangle(this.rect, debugColor, 2);
            theRenderer.DrawString(strFrameID.ToString(), new Vector2((float)(this.rect.X + 4), (float)(this.rect.Y + 4)), debugColor);
            theRenderer.DrawString("stack " + stacklevel.ToString(), new Vector2((float)(this.rect.X + 4), (float)(this.rect.Y +  24)), debugColor);

        }

        //inputs
        public virtual MouseActionState GetDesiredMouseState()
        {
            return MouseActionState.uipointer;
        }

        public virtual void OnScrollWheel(int iDelta)
        {
            // A positive delta (wheel up) moves the inventory start index back by 3, and any other
            // delta moves it forward by 3. No clamping is done here.
            if (bInventoryButton)
            {
                //Scroll the inventory contents position if you're moving the scroll wheel on the inventory list
                theGame.iOokInvDisplayItemStart += (iDelta > 0 ? -3 : 3);
            }
        }

        public virtual void OnMouseDown(int iButton)
        {
            if(theGame.bDebugUIFrames)
                theGame.AddStringToLog("^3MDown: " + strFrameID);
            // The ID is recorded before the delegate runs. The drag-and-drop subclass compares it
            // in OnMouseOverEnd to tell whether the pointer left the frame it was pressed on.
            theInput.mouseDownFrameID = this.strFrameID;
            if (funcOnMouseDown != null)
                funcOnMouseDown(this, iButton);
        }

        public virtual void OnMouseUp(int iButton)
        {
            // A swallowed release skips everything, including the debug log and the delegate.
            if (bIgnoreNextMouseUp)
            {
                bIgnoreNextMouseUp = false;
                return;
            }

            if(theGame.bDebugUIFrames)
                theGame.AddStringToLog("^3MUp: "+strFrameID);
            if (funcOnMouseUp != null)
                funcOnMouseUp(this, iButton);
        }

        public virtual void OnMouseOverStart()
        {
            bIsMousedOver = true;
            // Adding one frame delta makes the hover time non-zero from the first hovered frame.
            fMouseoverTime += (float)theGame.frameDeltaTime;
            if (funcOnMouseOverStart != null)
                funcOnMouseOverStart(this, 0);
        }

        public virtual void OnMouseOverEnd()
        {
            bIsMousedOver = false;
            fMouseoverTime = 0f;
            if (funcOnMouseOverEnd != null)
                funcOnMouseOverEnd(this, 0);
            // The tooltip is cleared only if this frame shows tooltips, so another frame's tooltip
            // is left alone.
            if (bDisplayTooltip)
            {
                theGame.ClearTooltip();
            }
        }

        public virtual void OnClick(int iButton)
        {
            if(theGame.bDebugUIFrames)
                theGame.AddStringToLog("^3Click!: " + strFrameID);
            // An assigned click delegate replaces action_mouseClick entirely.
            if (funcOnClick != null)
                funcOnClick(this, iButton);
            else switch (action_mouseClick)
                {
                    // currentDialogBox is dereferenced without a check.
                    case ui_mouseFrame.MAction.dialog_A: theGame.currentDialogBox.ProcessDialogResponse(0, theGame); break;
                    case ui_mouseFrame.MAction.dialog_B: theGame.currentDialogBox.ProcessDialogResponse(1, theGame); break;
                    case ui_mouseFrame.MAction.dialog_C: theGame.currentDialogBox.ProcessDialogResponse(2, theGame); break;
                    case ui_mouseFrame.MAction.dialog_D: theGame.currentDialogBox.ProcessDialogResponse(3, theGame); break;
                    case ui_mouseFrame.MAction.dialog_E: theGame.currentDialogBox.ProcessDialogResponse(4, theGame); break;
                    default: break;
                }
        }

        /// <summary>
        /// Clear resets more than Deactivate: it also drops the while-hovered callback, the removal
        /// predicates, the var slots and the icon flags. It leaves bActive, rect and the action
        /// fields unchanged.
        /// </summary>
        public virtual void Clear()
        {
            funcOnClick = null;
            funcOnMouseDown = null;
            funcOnMouseOverEnd = null;
            funcOnMouseOverStart = null;
            funcOnMouseUp = null;
            funcWhileMousedOver = null;
            RemoveIfFalse = null;
            RemoveIfTrue = null;
            var1 = "";
            var2 = "";
            var3 = "";
            var4 = "";
            strTooltipMessage = "";
            strTooltipTitle = "";
            strTooltipFlavor = "";
            specialPowerToMakeIntoTooltip = "";
            bDrawPerkIcon = false;
            bDrawPowerIcon = false;
            bDisplayTooltip = false;
        }
    }
}
