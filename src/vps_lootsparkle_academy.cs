/*
 * Defines two gold-orange star sparkles for loot, each setting its values before the base
 * Initialize receives them: a fast 180-per-second stream with no gravity, and a slower,
 * longer-lived 16-per-second scatter with gravity and a wider origin spread.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    class vps_lootsparkle_academy : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 240;
            // A 0.75 second lifetime at 180 per second keeps roughly 135 particles alive, within
            // the 240 cap.
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 1f;
            settings.MinHorizontalVelocity = -10f;
            // The horizontal range of -10 to 120 is lopsided, so particles drift mostly toward
            // positive X.
            settings.MaxHorizontalVelocity = 120.0f;
            settings.MinVerticalVelocity = 200.0f;
            settings.MaxVerticalVelocity = 100.0f;
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-2, 2);
            settings.Gravity = new Vector3(0.0f, 0.0f, 0.0f);
            settings.MinColor = new Color(220, 140, 0, 64);
            settings.MaxColor = new Color(255, 165, 0, 128);
            settings.MinStartSize = 4f;
            settings.MaxStartSize = 6f;
            // Each particle spins at up to 360 in either direction.
            settings.MinRotateSpeed = -360f;
            settings.MaxRotateSpeed = 360f;
            settings.MinEndSize = 1f;
            settings.MaxEndSize = 2f;
            settings.ParticlesPerSecond = 180;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }    

    class vps_lootsparkle_academy_static : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 240;
            // A 2.5 second lifetime at 16 per second keeps about 40 particles alive.
            settings.MaxLifetime = 2.5f;
            settings.DurationRandomness = 1f;
            settings.MinHorizontalVelocity = -10f;
            settings.MaxHorizontalVelocity = 10.0f;
            settings.MinVerticalVelocity = 10f;
            settings.MaxVerticalVelocity = 40.0f;
            settings.XOriginScatter = new Vector2(-24, 24);
            settings.YOriginScatter = new Vector2(-24, 24);
            settings.Gravity = new Vector3(0.0f, 100.0f, 0.0f);
            settings.MinColor = new Color(220, 140, 0, 128);
            settings.MaxColor = new Color(255, 165, 0, 220);
            settings.MinStartSize = 8f;
            settings.MaxStartSize = 12f;
            settings.MinRotateSpeed = -360f;
            settings.MaxRotateSpeed = 360f;
            settings.MinEndSize = 1f;
            settings.MaxEndSize = 2f;
            settings.ParticlesPerSecond = 16;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }
}
