using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	// DUNGEON MANS
	class vps_startrail : dmVertexParticleSystem
	{
		public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
		{
			settings.TextureName = "textures/vfx_star";
			settings.MaxParticles = 240;
			settings.MaxLifetime = 0.75f;			// particle lifetime
			settings.DurationRandomness = 1;				// Lets a fraction of the emitters die off before other fraction (only applies to emitter itself)
			settings.MinHorizontalVelocity = -100;	   // minimum x velocity
			settings.MaxHorizontalVelocity = 100;	   // maximum x velocity
			settings.MinVerticalVelocity = -100;	   // minimum y velocity
			settings.MaxVerticalVelocity = 100;	  // maximum y velocity
			settings.XOriginScatter = new Vector2(-4f, 4f);
			settings.YOriginScatter = new Vector2(-4f, 4f);
			settings.Gravity = new Vector3(0, 0, 0);					  // overall gravity
			settings.MinColor = new Color(220, 220, 255, 140);	 // color
			settings.MaxColor = new Color(220, 220, 255, 220);	 // color
			settings.MinStartSize = 5;			   // size in pixels
			settings.MaxStartSize = 8;			  // size in pixels
			settings.MinRotateSpeed = -360;				 // degrees / second
			settings.MaxRotateSpeed = 360;				// degrees / second
			settings.MinEndSize = 10;				 // size in pixels
			settings.MaxEndSize = 15;				// size in pixels
			settings.ParticlesPerSecond = 120;			// particle emission rate
			settings.BlendState = BlendState.Additive;
			base.Initialize(_theGame, _theRenderer);
		}
	}
}
