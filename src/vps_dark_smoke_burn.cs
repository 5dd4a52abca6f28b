/*
 * Configures a dark smoke particle effect by filling the inherited settings with a smoke texture,
 * symmetric motion ranges, grey colours and a low emission rate, then calls the base initializer
 * last, after every setting is assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    class vps_dark_smoke_burn : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // GENERAL
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 16;
            settings.MaxLifetime = 2.5f;
            settings.DurationRandomness = 1.0f;
            // VELOCITY
            settings.MinHorizontalVelocity = -10.0f;
            settings.MaxHorizontalVelocity = 10.0f;
            // Both velocity axes share the range -10 to 10 and the origin scatter is square at
            // ±16, so the start spread is the same on both axes before gravity.
            settings.MinVerticalVelocity = -10.0f;
            settings.MaxVerticalVelocity = 10.0f;
            // PHYSICAL
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-16, 16);
            settings.Gravity = new Vector3(0, 40, 0);
            // COLORS
            settings.MinColor = new Color(16, 16, 16, 255);
            settings.MaxColor = new Color(48, 48, 48, 255);
            settings.MinStartSize = 4.0f;
            settings.MaxStartSize = 8.0f;
            settings.MinEndSize = 16.0f;
            settings.MaxEndSize = 16.0f;


            settings.ParticlesPerSecond = 8;
            settings.BlendState = BlendState.AlphaBlend;
            // DONE!
            base.Initialize(_theGame, _theRenderer);
        }

    }
}
