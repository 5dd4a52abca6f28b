/*
 * Moves a UI panel horizontally between an in position and an out position at a fixed speed. The
 * toggle, open and close calls set a direction and a sliding state. Each Update then steps the
 * location until it reaches the target X, snaps to the target and settles. Draw is empty here, for
 * subclasses to fill.
 */
namespace DungeonMans
{
    using Microsoft.Xna.Framework;

    public class dmUISlidingPanel
    {
        public Vector2 vPanelIn;
        public Vector2 vPanelOut;
        public Vector2 vPanelLocation;
        /// <summary>
        /// Zero until one of the slide calls sets it. +X slides out and -X slides in, so
        /// vPanelOut.X must be greater than vPanelIn.X.
        /// </summary>
        private Vector2 vSlideDirection;
        public int iSlidePXPerSecond;

        public ui_mouseFrame slideButton;

        public SlidingPanelState slideState;
        public int iPanelWide;
        public int iPanelTall;

        public dmUISlidingPanel()
        {
            this.slideState = SlidingPanelState.panel_in;
            // At 1600 pixels per second, a 1/60-second frame moves the panel about 26.7 pixels.
            this.iSlidePXPerSecond = 1600;
        }


        public virtual void Update(float fFrameTime)
        {
            if (this.slideState == SlidingPanelState.sliding_in || this.slideState == SlidingPanelState.sliding_out)
            {
                this.vPanelLocation = this.vPanelLocation + fFrameTime * iSlidePXPerSecond * this.vSlideDirection;
                if (this.slideState == SlidingPanelState.sliding_in)
                {
                    // Arrival is judged on X only. On reaching or passing the target, the whole
                    // location snaps to it, Y included, so any overshoot is never drawn.
                    if (this.vPanelLocation.X <= this.vPanelIn.X)
                    {
                        this.vPanelLocation = this.vPanelIn;
                        this.slideState = SlidingPanelState.panel_in;
                    }
                }
                else if (this.vPanelLocation.X >= this.vPanelOut.X)
                {
                    this.vPanelLocation = this.vPanelOut;
                    this.slideState = SlidingPanelState.panel_out;
                }
            }
        }

        public virtual void Draw(float fFrameTime)
        {
        }

        public void ToggleSlideState()
        {
            // A panel that is sliding in reverses mid-way, starting from its current location.
            if (this.slideState == SlidingPanelState.panel_in || this.slideState == SlidingPanelState.sliding_in)
            {
                this.vSlideDirection = new Vector2(1, 0);
                this.slideState = SlidingPanelState.sliding_out;
                return;
            }

            if (this.slideState == SlidingPanelState.panel_out || this.slideState == SlidingPanelState.sliding_out)
            {
                this.vSlideDirection = new Vector2(-1, 0);
                this.slideState = SlidingPanelState.sliding_in;
                return;
            }
        }

        public void OpenAndSlideOut()
        {
            this.vSlideDirection = new Vector2(1, 0);
            this.slideState = SlidingPanelState.sliding_out;
        }

        public void CloseAndSlideIn()
        {
            this.vSlideDirection = new Vector2(-1, 0);
            this.slideState = SlidingPanelState.sliding_in;
        }
    }
}
