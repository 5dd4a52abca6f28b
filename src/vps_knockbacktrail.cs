/*
 * Configures a particle system for knockback trails: white puffs with no horizontal motion and Y
 * velocity of 20 to 80, growing from size 8–12 to 16–24 over a fixed 1.25 second life, all set
 * before base.Initialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	class vps_knockbacktrail:dmVertexParticleSystem
	{

		public override void Initialize (dmGame _theGame, wg2DRenderer _theRenderer)
		{
			settings.TextureName = "textures/vfx_necropoof";
			// At 60 per second with a 1.25 second life, one steady emitter keeps about 75 alive,
			// well under 320.
			settings.MaxParticles = 320;

			settings.MaxLifetime = 1.25f;

			settings.DurationRandomness = 0f;

			settings.MinHorizontalVelocity = 0f;
			settings.MaxHorizontalVelocity = 0f;

			settings.MinVerticalVelocity = 20f;
			settings.MaxVerticalVelocity = 80f;

			settings.XOriginScatter = new Vector2 (0f, 0f);
			settings.YOriginScatter = new Vector2 (8f, 16f);

			settings.Gravity = new Vector3 ((0f), (20f), (0f));

			settings.MinColor = new Color (255, 255, 255, 255);
			settings.MaxColor = new Color (255, 255, 255, 255);

			settings.MinStartSize = 8f;
			settings.MaxStartSize = 12f;

			settings.MinEndSize = 16f;
			settings.MaxEndSize = 24f;

			settings.ParticlesPerSecond = 60;

			settings.BlendState = BlendState.NonPremultiplied;

			this.ignoreEmitterVelocity = true;

			base.Initialize (_theGame, _theRenderer);
		}

	}
}
