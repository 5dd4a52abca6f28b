/*
 * Sets up a smoke-textured effect by filling the inherited settings, including lifetimes, velocity
 * and origin-scatter ranges, upward-numbered gravity, pale blue colors at alpha 128, growing sizes
 * and a slow emission rate, and then calls the base Initialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    class vps_grimdark_fire : dmVertexParticleSystem
    {

        public override void Initialize( dmGame _theGame, wg2DRenderer _theRenderer )
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 300;

            // Each particle lives about 1.75 seconds, varied by a randomness factor of 0.1.
            settings.MaxLifetime = 1.75f;
            settings.DurationRandomness = 0.1f;

            settings.MinHorizontalVelocity = -24f;
            settings.MaxHorizontalVelocity = 24;
            settings.MinVerticalVelocity = 5f;
            settings.MaxVerticalVelocity = 30;

            settings.XOriginScatter = new Vector2( -24f, 24f );
            settings.YOriginScatter = new Vector2( -12f, 12f );

            settings.Gravity = new Vector3( 0f, 20f, 0f );

            settings.MinColor = new Color( 160, 200, 250, 128 );
            settings.MaxColor = new Color( 169, 212, 254, 128 );

            settings.MinStartSize = 12;
            settings.MaxStartSize = 16;

            settings.MinEndSize = 36;
            settings.MaxEndSize = 32;

            // If every particle lived the full 1.75 seconds, eight per second would keep about 14
            // alive, far below MaxParticles of 300.
            settings.ParticlesPerSecond = 8;

            settings.BlendState = BlendState.AlphaBlend;


            base.Initialize( _theGame, _theRenderer );

        }
        
    }
}
