/*
 * Configures a fire particle effect by filling the inherited settings with a hot-fire texture,
 * velocity and scatter ranges, sizes, colour, emission rate and blend mode, then calls the base
 * initializer last, after every setting is assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    class vps_burning_tile : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // GENERAL
            settings.TextureName = "textures/vfx_hotfire";
            settings.MaxParticles = 300;
            // At 15 particles per second and lifetimes near 0.75 s, about 11 are alive at once,
            // far under the 300 cap.
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 0.1f;
            // VELOCITY
            settings.MinHorizontalVelocity = -12.0f;
            settings.MaxHorizontalVelocity = 12.0f;
            settings.MinVerticalVelocity = 5.0f;
            settings.MaxVerticalVelocity = 120.0f;
            // PHYSICAL
            settings.XOriginScatter = new Vector2(-24, 24);
            settings.YOriginScatter = new Vector2(-12, 12);
            settings.Gravity = new Vector3(0, 40, 0);
            // COLORS
            settings.MinColor = new Color(255, 255, 255, 192);
            settings.MaxColor = new Color(255, 255, 255, 192);
            settings.MinStartSize = 12.0f;
            settings.MaxStartSize = 16.0f;
            settings.MinEndSize = 36.0f;
            settings.MaxEndSize = 32.0f;


            settings.ParticlesPerSecond = 15;
            settings.BlendState = BlendState.Additive;
            // DONE!
            base.Initialize(_theGame, _theRenderer);
        }
    }
}
