/*
 * Floating text actor that counts down two timers each frame. Lifespan decides when the actor is
 * flagged for removal. FadeClock fades its colour to transparent black over its last 0.2 seconds.
 * Drawing is handed to the renderer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	public class dmFloatingText : dmUpdateActor
	{
		public double fadeClock = 1.2;
		public double maxLifespan;
		public double lifespan;

		public Vector2 drawLoc;
		public Color drawColor;

		public bool bIsSymbol;

		public string strMessage;
		public Vector2 moveDir;

        public EvlatroSpriteFont drawFont;
        public dmSprite critSprite;
		public bool bDrawInScreenSpace;
		public bool bUseDropShadow;
        public bool bDisplayCritSplash;

		private Color ogDrawColor;

		public dmFloatingText()
			:base()
		{
			bDontSave = true;

            critSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("crit_splash");
		}

		public override void Update(dmGame theGame)
		{
			lifespan -= theGame.frameDeltaTime;
			fadeClock -= theGame.frameDeltaTime;

			if (lifespan <= 0)
				bRemove = true;

			// Once fadeClock passes zero the colour stays fully transparent, even while lifespan
			// keeps the actor alive.
			if (fadeClock < 0)
			{
				drawColor = Color.Black;
				drawColor.A = 0;
				return;
			}

			if (fadeClock <= 0.2f)
			{
				// The scale is 5 × fadeClock, applied to alpha and to each original channel; at
				// fadeClock 0.1 alpha becomes 127 and channels halve.
				drawColor.A = (byte)((1.0f / 0.2f * fadeClock) * 255);
				drawColor.R = (byte)((1.0f / 0.2f * fadeClock) * ogDrawColor.R);
				drawColor.G = (byte)((1.0f / 0.2f * fadeClock) * ogDrawColor.G);
				drawColor.B = (byte)((1.0f / 0.2f * fadeClock) * ogDrawColor.B);
			}
		}

		/// <summary>
		/// The fade reads ogDrawColor, so a colour set without this method fades from transparent
		/// black.
		/// </summary>
		public void AssignColor(Color _color)
		{
			drawColor = _color;
			ogDrawColor = _color;
		}

		// Floating text is never culled.
		public override bool InDrawRange(int iXCameraPos, int iYCameraPos, int iRange)
		{
			return true;
		}

		public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
		{
			theRenderer.DrawFloatingText(this);
			return;
		}
	}
}
