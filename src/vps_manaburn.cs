using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    class vps_manaburn : dmVertexParticleSystem
    {
		public override void Initialize( dmGame _theGame, wg2DRenderer _theRenderer )
		{
            settings.TextureName = "textures/vfx_necropoof";

            settings.MaxParticles = 16;
            settings.MaxLifetime = 0.4f;
            settings.DurationRandomness = 0;

            settings.MinHorizontalVelocity = -30;
            settings.MaxHorizontalVelocity = 30;

            settings.MinVerticalVelocity = 300;
            settings.MaxVerticalVelocity = 320;

            // Set up some random initial values.
            settings.XOriginScatter = new Vector2( -32, 32);
            settings.YOriginScatter = new Vector2( 16, 32);
            settings.Gravity = new Vector3( 0, 20, 0 );
            settings.MinColor = new Color(29, 221, 247);
            settings.MaxColor = new Color(29, 221, 247);
            settings.MinRotateSpeed = -3.14f;
            settings.MaxRotateSpeed = 3.14f;
            
            settings.MinStartSize = 8;
            settings.MaxStartSize = 16;
            settings.MinEndSize = 18;
            settings.MaxEndSize = 22;

            // Use alpha blending so that the fade-out and fade-off-to-the-edge
            // of the particle texture both work correctly. The SpriteBlendMode
            // enum provides two different blend modes: additive blending, which
            // brightens up the scene, is a good choice for fire and energy effects
            // like lasers, while alpha blending provides more regular colors.
            settings.ParticlesPerSecond = 220;
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
		}
    }
}
