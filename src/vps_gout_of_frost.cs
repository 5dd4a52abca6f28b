using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// Frost burst: snowflakes scatter up to 12 pixels from the source and drift at up to 12 in any
    /// direction.
    /// </summary>
    internal class vps_gout_of_frost : dmVertexParticleSystem
    {
#region CTOR-FUNCS
        override public void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            //              RENDERING
            settings.TextureName = "textures/vfx_snowflake";        // Must be in Content/textures folder, as .png
            // 200 per second over lifetimes of up to 1.25 seconds means about 250 live particles
            // at most, within the 400 cap.
            settings.MaxParticles = 400;                            // 100 is well-frames, 200 is high-framerate

            // Particle lifespan
            settings.MaxLifetime = 1.25f;
            settings.DurationRandomness = 0.75f;

            // Horizontal Velocity Range
            settings.MinHorizontalVelocity = -12;                   // Negative to the Right, Positive to the Left
            settings.MaxHorizontalVelocity = 12;

            // Vertical Velocity Range
            settings.MinVerticalVelocity = -12;                     // Positive is Up, Negative is Down
            settings.MaxVerticalVelocity = 12;

            // Particle Start Position Relative to Particle System's World Position (Source)
            settings.XOriginScatter = new Vector2(-12, 12);         // Scatter is a random value between the ranges
            settings.YOriginScatter = new Vector2(-12, 12);

            // How strongly gravity pulls on the Z-axis
            settings.Gravity = new Vector3(0, 0, 0f);              // Positive Z Value Is Up

            // Particle's Original Color Range
            settings.MinColor = new Color(230, 230, 230, 230);
            settings.MaxColor = new Color(255, 255, 255, 255);

            // Particle's Original Size Range
            settings.MinStartSize = 4;                              // Small Texture (128px) x Small Width (4) = 512 Average                               
            settings.MaxStartSize = 16;

            settings.MinEndSize = 16;                               // Final is Start x End.
            settings.MaxEndSize = 30;                               // Large Texture (1024px) x Large Width (16) = 16,384 Average

            settings.ParticlesPerSecond = 200;

            // Non-premultiplied blending keeps the flakes' texture alpha, so they read as white,
            // not glowing.
            settings.BlendState = BlendState.NonPremultiplied;

            // Emitters initialized with a max lifespan of 0 or less use this 0.75 seconds.
            defaultLifespan = 0.75f;

            base.Initialize(_theGame, _theRenderer);
        }
#endregion
    }
}
