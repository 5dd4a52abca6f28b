/*
 * Two particle effects, each a subclass that fills the inherited settings inside Initialize and
 * only then calls base.Initialize, so every value is set before the base runs. They differ only in
 * the numbers assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	// vps_bamf: white smoke particle effect for bamf instant location change spell
	class vps_bamf : dmVertexParticleSystem
	{
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			settings.TextureName = "textures/vfx_necropoof";
			settings.MaxParticles = 400;
			settings.MaxLifetime = 0.5f;
			settings.DurationRandomness = 0.4f;
			settings.MinHorizontalVelocity = -100.0f;
			settings.MaxHorizontalVelocity = 100.0f;
			settings.MinVerticalVelocity = -50.0f;
			settings.MaxVerticalVelocity = 50.0f;
			// Zero scatter on both axes starts every particle at the emitter point; spread comes
			// from the ±100 horizontal and ±50 vertical velocities.
			settings.XOriginScatter = new Vector2(0.0f, 0.0f);
			settings.YOriginScatter = new Vector2(0.0f, 0.0f);
			settings.Gravity = new Vector3(0.0f, 300.0f, 0.0f);
			settings.MinColor = new Color(255, 255, 255, 220);
			settings.MaxColor = new Color(255, 255, 255, 255);
			// Particles shrink from 24–32 to 4–8 while staying white, with only alpha varying from
			// 220 to 255.
			settings.MinStartSize = 24.0f;
			settings.MaxStartSize = 32.0f;
			settings.MinEndSize = 4.0f;
			settings.MaxEndSize = 8.0f;
			settings.ParticlesPerSecond = 220;
			settings.BlendState = BlendState.Additive;
			base.Initialize(_theGame, _theRenderer);
		}
	}

	// vps_burningire: red fire effect
	class vps_burningire : dmVertexParticleSystem
	{
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			// Uses the snowflake texture, tinted by the red colour range below.
			settings.TextureName = "textures/vfx_snowflake";
			settings.MaxParticles = 2400;
			settings.MaxLifetime = 0.75f;
			settings.DurationRandomness = 1.0f;
			settings.MinHorizontalVelocity = -8.0f;
			settings.MaxHorizontalVelocity = 8.0f;
			settings.MinVerticalVelocity = -50.0f;
			settings.MaxVerticalVelocity = 50.0f;
			// Offsets span 8 units in X but 64 in Y, from -48 to 16, a tall narrow column.
			settings.XOriginScatter = new Vector2(-4.0f, 4.0f);
			settings.YOriginScatter = new Vector2(-48.0f, 16.0f);
			settings.Gravity = new Vector3(0.0f, 225.0f, 0.0f);
			settings.MinColor = new Color(192, 12, 0, 170);
			settings.MaxColor = new Color(255, 38, 12, 220);
			settings.MinStartSize = 12.0f;
			settings.MaxStartSize = 16.0f;
			settings.MinEndSize = 32.0f;
			settings.MaxEndSize = 48.0f;
			settings.ParticlesPerSecond = 1200;
			settings.BlendState = BlendState.Additive;
			base.Initialize(_theGame, _theRenderer);
		}
	}
}
