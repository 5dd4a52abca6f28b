/*
 * Defines two smoke effects on dmVertexParticleSystem, each filling its settings in Initialize
 * before the base class receives them: a slow, long-lived cloud of translucent green gas and a
 * short, dense burst of dark smoke.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace DungeonMans
{    
    class vps_hazard_gas : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            // At 8 per second with about a 3 second lifetime, only around 24 particles are alive
            // at once, well under the 240 cap.
            settings.MaxParticles = 240;
            settings.MaxLifetime = 3f;
            settings.DurationRandomness = 2f;
            settings.MinHorizontalVelocity = -12f;
            settings.MaxHorizontalVelocity = 12.0f;
            settings.MinVerticalVelocity = -12.0f;
            settings.MaxVerticalVelocity = 12.0f;
            settings.XOriginScatter = new Vector2(-4f, 4f);
            settings.YOriginScatter = new Vector2(-4f, 4f);
            settings.Gravity = new Vector3(0.0f, 12f, 0.0f);
            settings.MinColor = new Color(32, 110, 40, 128);
            settings.MaxColor = new Color(16, 64, 20, 190);
            settings.MinStartSize = 48f;
            settings.MaxStartSize = 54f;
            settings.MinEndSize = 64f;
            settings.MaxEndSize = 70f;
            settings.ParticlesPerSecond = 8;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }        

    class vps_dark_smoke_impact : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 200;
            settings.MaxLifetime = 2.5f;
            settings.DurationRandomness = 1f;
            settings.MinHorizontalVelocity = -10f;
            settings.MaxHorizontalVelocity = 10.0f;
            settings.MinVerticalVelocity = -10f;
            settings.MaxVerticalVelocity = 10.0f;
            settings.XOriginScatter = new Vector2(-16f, 16f);
            settings.YOriginScatter = new Vector2(-16f, 16f);
            settings.Gravity = new Vector3(0.0f, 20f, 0.0f);
            settings.MinColor = new Color(16,16,16,255);
            settings.MaxColor = new Color(48,48,48,255);
            settings.MinStartSize = 12f;
            settings.MaxStartSize = 12f;
            settings.MinEndSize = 20f;
            settings.MaxEndSize = 20f;
            // 1600 per second against a cap of 200 means the cap, not the rate, limits the burst.
            settings.ParticlesPerSecond = 1600;
            // Alpha blending lets the near-black colours darken what lies behind; additive
            // blending would add almost nothing with colours this dark.
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }    

}
