/*
 * A pale white-blue star sparkle for loot, matching the academy burst in lifetime, size and spin
 * but with a narrow -10 to 10 horizontal spread and half the emission rate, 90 per second.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    class vps_lootsparkle_white : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 240;
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 1f;
            settings.MinHorizontalVelocity = -10f;
            settings.MaxHorizontalVelocity = 10.0f;
            settings.MinVerticalVelocity = 200.0f;
            settings.MaxVerticalVelocity = 100.0f;
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-2, 2);
            settings.Gravity = new Vector3(0.0f, 0.0f, 0.0f);
            // The minimum and maximum colours share the same RGB, so only the alpha varies, from
            // 64 to 128.
            settings.MinColor = new Color(220, 220, 255, 64);
            settings.MaxColor = new Color(220, 220, 255, 128);
            settings.MinStartSize = 4f;
            settings.MaxStartSize = 6f;
            settings.MinRotateSpeed = -360f;
            settings.MaxRotateSpeed = 360f;
            settings.MinEndSize = 1f;
            settings.MaxEndSize = 2f;
            settings.ParticlesPerSecond = 90;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }    
}
