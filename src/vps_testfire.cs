using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// Additive fire effect: up to 2400 particles, emitted at 220 per second, each living up to 2
    /// seconds.
    /// </summary>
    internal class vps_testfire : dmVertexParticleSystem
    {

        override public void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {  
            //              RENDERING
            settings.TextureName = "textures/vfx_hotfire"; // Must be in Content/textures folder, as .png
            // 220 per second over a 2-second life means about 440 live particles at once, well
            // under the 2400 cap.
            settings.MaxParticles = 2400;

            // Particle lifespan
            settings.MaxLifetime = 2f;
            settings.DurationRandomness = 1f;

            // Horizontal Velocity Range
            settings.MinHorizontalVelocity = -10;          // Negative to the Right, Positive to the Left
            settings.MaxHorizontalVelocity = 10;

            // Vertical Velocity Range
            settings.MinVerticalVelocity = -10;           // Positive is Up, Negative is Down
            settings.MaxVerticalVelocity = 10;

            // Particle Start Position Relative to Particle System's World Position (Source) //
            // Scatter is a random value between the ranges
            settings.XOriginScatter = new Vector2(-4, 4); // Positive is Right, Negative is Left
            settings.YOriginScatter = new Vector2(-4, 4); // Positive is Down, Negative is Up

            // How strongly gravity pulls on the Z-axis
            settings.Gravity = new Vector3(0, 0, 0f);     // Positive Z Value Is Up

            // Particle's Original Color Range
            settings.MinColor = new Color(255, 255, 255, 170);
            settings.MaxColor = new Color(255, 255, 255, 220);

            // Particle's Original Size Range   //
            settings.MinStartSize = 5;                    // Small Value x Small Texture (128px) = 4096
            settings.MaxStartSize = 8;

            settings.MinEndSize = 10;                       // Delta in size during lifetime is Start x End.
            settings.MaxEndSize = 15;                      // Large Value x Large Texture (1024px) = 1,048,576

            settings.ParticlesPerSecond = 220;

            // Additive blending brightens whatever is behind the particles, so overlapping
            // particles glow.
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }
}
