/*
 * Configures a small, fast burst of white snowflakes. All particles leave a single point, spread
 * much wider horizontally (±400) than vertically (±150), spin at up to 2 either way, and keep a
 * size between 6 and 10.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    class vps_frost_burst_small : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_snowflake";

            // At 800 particles per second, 80 particles is a tenth of a second of emission.
            settings.MaxParticles = 80;
            settings.MaxLifetime = 0.45f;

            settings.DurationRandomness = 0.45f;

            settings.MinHorizontalVelocity = -400;
            settings.MaxHorizontalVelocity = 400;

            settings.MinVerticalVelocity = -150;
            settings.MaxVerticalVelocity = 150;

            // Zero scatter makes every particle start at the emitter point.
            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(0, 0);

            // Minimum and maximum colours match, so every flake is opaque white.
            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 255);

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 6;
            settings.MaxStartSize = 10;

            // End sizes equal start sizes, so flakes do not grow or shrink.
            settings.MinEndSize = 6;
            settings.MaxEndSize = 10;

            settings.ParticlesPerSecond = 800;

            settings.BlendState = BlendState.NonPremultiplied;

            defaultLifespan = 0.3f;

            // Called after every setting is assigned, so anything the base does with settings sees
            // these values.
            base.Initialize(_theGame, _theRenderer);
        }
    }
}
