/*
 * Defines two red skull-texture particle effects, a steady one and a launch variant. Both use
 * NonPremultiplied blending, zero horizontal velocity, zero gravity and a narrow vertical start
 * band. Each fills the inherited settings and calls the base initializer last, after every setting
 * is assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    class vps_deadpulse_powerup : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // GENERAL
            settings.TextureName = "textures/vfx_skull";
            settings.MaxParticles = 16;
            // 16 per second with lifetimes around 1 s gives about 16 alive, the same as the
            // MaxParticles cap.
            settings.MaxLifetime = 1.0f;
            settings.DurationRandomness = 0.2f;
            // VELOCITY
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 200.0f;
            settings.MaxVerticalVelocity = 10.0f;
            // PHYSICAL
            settings.XOriginScatter = new Vector2(-32, 32);
            settings.YOriginScatter = new Vector2(30,32);
            settings.Gravity = new Vector3(0, 0, 0);
            // COLORS
            settings.MinColor = new Color(128, 32, 32, 128);
            settings.MaxColor = new Color(192, 32, 32, 192); 
            settings.MinStartSize = 8.0f;
            settings.MaxStartSize = 24.0f;
            settings.MinEndSize = 8.0f;
            settings.MaxEndSize = 24.0f;


            settings.ParticlesPerSecond = 16;
            settings.BlendState = BlendState.NonPremultiplied;
            // DONE!
            base.Initialize(_theGame, _theRenderer);
        }
    }

    /// <summary>
    /// The launch variant keeps the texture and blend but doubles MaxParticles to 32 and emits 160
    /// per second. Its particles start at a fixed size of 18 and use pure red with alpha 220–255.
    /// </summary>
    class vps_deadpulse_powerup_launch : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // GENERAL
            settings.TextureName = "textures/vfx_skull";
            settings.MaxParticles = 32;
            settings.MaxLifetime = 1.0f;
            settings.DurationRandomness = 0.2f;
            // VELOCITY
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = 100.0f;
            settings.MaxVerticalVelocity = 80.0f;
            // PHYSICAL
            settings.XOriginScatter = new Vector2(-32, 32);
            // Its start band of 28–34 is wider than the steady effect's 30–32.
            settings.YOriginScatter = new Vector2(28, 34);
            settings.Gravity = new Vector3(0, 0, 0);
            // COLORS
            settings.MinColor = new Color(255, 0, 0, 220);
            settings.MaxColor = new Color(255, 0, 0, 255);
            settings.MinStartSize = 18.0f;
            settings.MaxStartSize = 18.0f;
            settings.MinEndSize = 30.0f;
            settings.MaxEndSize = 32.0f;


            settings.ParticlesPerSecond = 160;
            settings.BlendState = BlendState.NonPremultiplied;
            // DONE!
            base.Initialize(_theGame, _theRenderer);
        }

    }
}
