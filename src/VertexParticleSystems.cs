/*
 * Defines three particle effects, each an Initialize override that fills the inherited settings
 * with fixed values (texture, particle cap, lifetime, velocity ranges, origin scatter, gravity,
 * colour and size ranges, emission rate, blend mode) and then calls base.Initialize. The classes
 * share no state and differ only in these numbers, and every setting is assigned before the base
 * call.
 */
using Microsoft.Xna.Framework;


namespace DungeonMans
{
	class vps_coldtrail : dmVertexParticleSystem
	{
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			settings.TextureName = "textures/vfx_snowflake";
			settings.MaxParticles = 240;
			settings.MaxLifetime = 0.75f;
			settings.DurationRandomness = 1.0f;
			// Horizontal velocity and gravity are all zero, so the only nonzero velocity setting
			// is the vertical range of 40 to 100.
			settings.MinHorizontalVelocity = 0.0f;
			settings.MaxHorizontalVelocity = 0.0f;
			settings.MinVerticalVelocity = 40.0f;
			settings.MaxVerticalVelocity = 100.0f;
			settings.XOriginScatter = new Vector2(-4.0f, 4.0f);
			settings.YOriginScatter = new Vector2(-4.0f, 4.00f);
			settings.Gravity = new Vector3(0.0f, 0.0f, 0.0f);
			// RGB stays at (220,220,255) for both bounds, so only alpha varies, from 170 to 220.
			settings.MinColor = new Color(220, 220, 255, 170);
			settings.MaxColor = new Color(220, 220, 255, 220);
			settings.MinStartSize = 5f;
			settings.MaxStartSize = 8f;
			settings.MinEndSize = 10f;
			settings.MaxEndSize = 15f;
			// At 40 per second, the cap of 240 holds 240 / 40 = 6 seconds of emission.
			settings.ParticlesPerSecond = 40;
			settings.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Additive;

			base.Initialize(_theGame, _theRenderer);
		}
	}

	class vps_starsmoke : dmVertexParticleSystem
	{
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			settings.TextureName = "textures/vfx_smoke";
			// A cap of 60 at 15 per second holds 4 seconds of emission, against a 3.0 max
			// lifetime.
			settings.MaxParticles = 60;
			settings.MaxLifetime = 3.0f;
			settings.DurationRandomness = 1.0f;
			settings.MinHorizontalVelocity = -5.0f;
			settings.MaxHorizontalVelocity = 5.0f;
			settings.MinVerticalVelocity = -10.0f;
			settings.MaxVerticalVelocity = 30.0f;
			settings.XOriginScatter = new Vector2(-24.0f, 24.0f);
			settings.YOriginScatter = new Vector2(-16.0f, 16.0f);
			// Unlike the cold trail, this effect applies a constant 60 in Y as gravity.
			settings.Gravity = new Vector3(0.0f, 60.0f, 0.0f);
			settings.MinColor = new Color(0, 220, 220, 128);
			settings.MaxColor = new Color(128, 255, 255, 255);
			settings.MinStartSize = 5f;
			settings.MaxStartSize = 14f;
			settings.MinEndSize = 10f;
			settings.MaxEndSize = 20f;
			settings.ParticlesPerSecond = 15;
			settings.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Additive;

			base.Initialize(_theGame, _theRenderer);
		}
	}

	class vps_grimdark_fire_column : dmVertexParticleSystem
	{
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			settings.TextureName = "textures/vfx_smoke";
			settings.MaxParticles = 200;
			settings.MaxLifetime = 1.5f;
			settings.DurationRandomness = 0.75f;
			settings.MinHorizontalVelocity = -12.0f;
			settings.MaxHorizontalVelocity = 12.0f;
			settings.MinVerticalVelocity = 20.0f;
			settings.MaxVerticalVelocity = 200.0f;
			settings.XOriginScatter = new Vector2(-12.0f, 12.0f);
			settings.YOriginScatter = new Vector2(-12.0f, 12.0f);
			settings.Gravity = new Vector3(0f, 300f, 0f);
			// Min and max colour are equal, so every particle gets (80,100,125) at alpha 128. It
			// is drawn with AlphaBlend rather than Additive.
			settings.MinColor = new Color(80, 100, 125, 128);
			settings.MaxColor = new Color(80, 100, 125, 128);
			settings.MinStartSize = 16f;
			settings.MaxStartSize = 24f;
			settings.MinEndSize = 30f;
			settings.MaxEndSize = 40f;
			settings.ParticlesPerSecond = 32;
			settings.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend;

			// defaultLifespan is set only for this effect, and it is set before base.Initialize.
			defaultLifespan = 1.0f;

			base.Initialize(_theGame, _theRenderer);
		}


	}
	
}
