using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	// DUNGEON MANS
	class vps_small_burn : dmVertexParticleSystem
	{
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			settings.TextureName = "textures/vfx_hotfire";
			settings.MaxParticles = 256;
			settings.MaxLifetime = 1.5f;			// particle lifetime
			settings.DurationRandomness = 0.75f;				// Lets a fraction of the emitters die off before other fraction (only applies to emitter itself)
			settings.MinHorizontalVelocity = -12;	   // minimum x velocity
			settings.MaxHorizontalVelocity = 12;	   // maximum x velocity
			settings.MinVerticalVelocity = 10;	   // minimum y velocity
			settings.MaxVerticalVelocity = 60;	  // maximum y velocity
			settings.XOriginScatter = new Vector2(-12, 12);
			settings.YOriginScatter = new Vector2(-12, 12);
			settings.Gravity = new Vector3(0, 20, 0);					  // overall gravity
			settings.MinColor = new Color(255, 255, 255, 255);	 // color
			settings.MaxColor = new Color(255, 255, 255, 255);	 // color
			settings.MinStartSize = 2;			   // size in pixels
			settings.MaxStartSize = 4;			  // size in pixels
			settings.MinEndSize = 4;				 // size in pixels
			settings.MaxEndSize = 8;				// size in pixels
			settings.ParticlesPerSecond = 32;			// particle emission rate
			settings.BlendState = BlendState.Additive;
			defaultLifespan = 3.0f;
			base.Initialize(_theGame, _theRenderer);
		}
	}
}
