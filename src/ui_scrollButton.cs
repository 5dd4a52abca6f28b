/*
 * A button that repeats its action while held. Pressing fires onPulse at once. After 0.5 of held
 * time, Update fires it again and switches to pulse mode, which fires every 0.08 from then on.
 * Releasing the button or moving the pointer off it stops the repetition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class ui_scrollButton : ui_mouseFrame
    {
        public delegate bool UiFrameScrollButtonDown(ui_mouseFrame frame);
        public ui_scrollButton.UiFrameScrollButtonDown onPulse;

        public Rectangle mouseoverRect = new Rectangle();
        public Rectangle mousedownRect = new Rectangle();

        public double dStartHeldDownTimer;
        public double dPulseHeldDownTimer;

        /// <summary>
        /// Starts true, so the hover rectangle is drawn before any mouse-over event has arrived.
        /// </summary>
        bool bMousedOver = true;
        bool bHeldDown = false;
        bool bInPulseMode = false;

        public Texture2D drawTex = null;

        public override void Update(float fFrameTime)
        {
            base.Update(fFrameTime);

            if (bInPulseMode)
            {
                dPulseHeldDownTimer -= (double)fFrameTime;

                if (dPulseHeldDownTimer <= 0.0f)
                {
                    onPulse(this);
                    // The timer is reset rather than reduced by the overshoot, so at most one
                    // pulse fires per Update, even on a long frame.
                    dPulseHeldDownTimer = 0.08;
                }
            }
            else if (bHeldDown)
            {
                dStartHeldDownTimer -= (double)fFrameTime;
                if (dStartHeldDownTimer <= 0.0f)
                {
                    onPulse(this);
                    dPulseHeldDownTimer = 0.08;
                    bInPulseMode = true;
                }
            }
        }
        public Rectangle GetDrawingRect()
        {
            if (bHeldDown)
                return mousedownRect;
            else if (bMousedOver)
                return mouseoverRect;
            // A button that is neither pressed nor hovered gives an empty rectangle.
            return new Rectangle(0,0,0,0);
        }
        public override void OnMouseOverStart()
        {
            base.OnMouseOverStart();
            this.bMousedOver = true;
        }
        public override void OnMouseOverEnd()
        {
            base.OnMouseOverEnd();
            this.bMousedOver = false;
            this.bInPulseMode = false;
            this.bHeldDown = false;
        }
        public override void OnMouseDown(int iButton)
        {
            base.OnMouseDown(iButton);
            bHeldDown = true;
            
            this.dStartHeldDownTimer = 0.5f;
            this.dPulseHeldDownTimer = 0.08f;
        
            // onPulse must be assigned before the first press, because invoking a null delegate
            // throws NullReferenceException.
            onPulse(this);
        }
        public override void OnMouseUp(int iButton)
        {
            base.OnMouseUp(iButton);
            bHeldDown = false;
            bInPulseMode = false;
        }
    }
}
