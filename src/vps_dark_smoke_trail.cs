/*
 * Configures a slow dark smoke trail from the vfx_smoke texture. Particles drift at up to 10 on
 * each axis from a 4-tile scatter with no gravity, and grow from size 12 to 20 under alpha
 * blending.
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
    class vps_dark_smoke_trail : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";

            // Evaluates to 1600 particles.
            settings.MaxParticles = (int)(100.0f * 16.0f);
            // Evaluates to 2.5.
            settings.MaxLifetime = (1.5f + 1.0f);

            settings.DurationRandomness = 1.0f;

            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;

            settings.XOriginScatter = new Vector2(-4, 4);
            settings.YOriginScatter = new Vector2(-4, 4);

            settings.Gravity = new Vector3(0, 0, 0);

            // Each colour channel ranges from 16 to 48 at full alpha, from near black to dark
            // grey.
            settings.MinColor = new Color(16, 16, 16, 255);
            settings.MaxColor = new Color(48, 48, 48, 255);

            settings.MinStartSize = 12;
            settings.MaxStartSize = 12;

            // End size exceeds start size, so each puff swells as it ages.
            settings.MinEndSize = 20;
            settings.MaxEndSize = 20;

            settings.ParticlesPerSecond = 200;

            settings.BlendState = BlendState.AlphaBlend;

            defaultLifespan = 4.0f;

            // Called after every setting is assigned, so anything the base does with settings sees
            // these values.
            base.Initialize(_theGame, _theRenderer);
        }
    }
}
