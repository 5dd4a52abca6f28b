/*
 * Configures a downward-arrow particle effect by filling the inherited settings with a down
 * texture, purely vertical motion, white colours and a fixed size range, then calls the base
 * initializer last, after every setting is assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    class vps_powerdown : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // GENERAL
            settings.TextureName = "textures/vfx_down";
            settings.MaxParticles = 64;
            settings.MaxLifetime = 1.5f;
            settings.DurationRandomness = 0.2f;
            // VELOCITY
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = -50.0f;
            settings.MaxVerticalVelocity = -10.0f;
            // PHYSICAL
            settings.XOriginScatter = new Vector2(-32, 32);
            // Start y is held to a narrow band from -64 to -58. With horizontal velocity and
            // gravity both zero, the ±32 x scatter is the only sideways spread, and vertical speed
            // stays negative, from -50 to -10.
            settings.YOriginScatter = new Vector2(-64, -58);
            settings.Gravity = new Vector3(0, 0, 0);
            // COLORS
            settings.MinColor = new Color(255, 255, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = 8.0f;
            settings.MaxStartSize = 16.0f;
            settings.MinEndSize = 8.0f;
            settings.MaxEndSize = 16.0f;


            settings.ParticlesPerSecond = 64;
            settings.BlendState = BlendState.NonPremultiplied;
            // DONE!
            base.Initialize(_theGame, _theRenderer);
        }
    }
}
