/*
 * Defines four particle effects, each a dmVertexParticleSystem subclass whose Initialize override
 * fills the inherited settings object and then passes the game and renderer to base.Initialize.
 * Every setting is assigned before that base call runs. The effects differ only in their numbers:
 * texture, particle cap, lifetime, velocity and origin ranges, gravity, color and size ranges,
 * emission rate and blend state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    // vps_levelup
    class vps_levelup_fullscreen : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = @"textures/vfx_up";
            settings.MaxParticles = 1200;
            settings.MaxLifetime = 2.5f;
            settings.DurationRandomness = 0.75f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;
            settings.MinVerticalVelocity = -300;
            settings.MaxVerticalVelocity = 1600;
            // An origin scatter of -1000 to 1000 on X and -400 to 800 on Y spreads spawn points
            // over a 2000 by 1200 area.
            settings.XOriginScatter = new Vector2(-1000, 1000);
            settings.YOriginScatter = new Vector2(-400, 800);
            settings.Gravity = new Vector3(0, 1600, 0);
            // Only red and green differ between MinColor and MaxColor (128 to 255), blue stays 255
            // and alpha runs 220 to 255, so tints fall between light blue and white.
            settings.MinColor = new Color(128, 128, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;
            settings.MinStartSize = 18;
            settings.MaxStartSize = 32;
            settings.MinEndSize = 48;
            settings.MaxEndSize = 64;
            settings.ParticlesPerSecond = 600;
            settings.BlendState = BlendState.NonPremultiplied;

            // Of the classes here, only this one sets defaultLifespan, giving it 4, which is
            // longer than the 2.5 MaxLifetime of a single particle.
            defaultLifespan = 4f;
            base.Initialize(_theGame, _theRenderer);
        }
    }

    // vps_shout
    class vps_shout_right : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = @"textures/vfx_shout";
            settings.MaxParticles = 4;
            settings.MaxLifetime = 0.5f;
            // With no duration randomness, zero scatter, and equal min and max velocities and
            // sizes, every particle behaves the same and only its alpha varies, from 220 to 255.
            settings.DurationRandomness = 0;
            settings.MinHorizontalVelocity = 40;
            settings.MaxHorizontalVelocity = 40;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;
            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(0, 0);
            // Gravity pulls along positive X, the same direction as the fixed horizontal velocity
            // of 40, so particles speed up along that axis while growing from 14 to 204.
            settings.Gravity = new Vector3(200, 0, 0);
            settings.MinColor = new Color(255, 255, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = 14;
            settings.MaxStartSize = 14;
            settings.MinEndSize = 204;
            settings.MaxEndSize = 204;
            settings.ParticlesPerSecond = 16;
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    // vps_hazard_smoke
    class vps_hazard_smoke : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = @"textures/vfx_smoke";
            settings.MaxParticles = 240;
            settings.MaxLifetime = 3;
            settings.DurationRandomness = 2;
            // Velocities of -12 to 12 on both axes, a ±4 origin scatter and a Y gravity of only 12
            // keep this smoke drifting near its source.
            settings.MinHorizontalVelocity = -12;
            settings.MaxHorizontalVelocity = 12;
            settings.MinVerticalVelocity = -12;
            settings.MaxVerticalVelocity = 12;
            settings.XOriginScatter = new Vector2(-4, 4);
            settings.YOriginScatter = new Vector2(-4, 4);
            settings.Gravity = new Vector3(0, 12, 0);
            // RGB stays fixed at 96 gray and only alpha varies, from 200 to 255; under Additive
            // blending the smoke brightens whatever lies beneath it.
            settings.MinColor = new Color(96, 96, 96, 200);
            settings.MaxColor = new Color(96, 96, 96, 255);
            settings.MinStartSize = 48;
            settings.MaxStartSize = 54;
            settings.MinEndSize = 64;
            settings.MaxEndSize = 70;
            settings.ParticlesPerSecond = 8;
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    // vps_dark_smoke_quick
    class vps_dark_smoke_quick : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = @"textures/vfx_smoke";
            settings.MaxParticles = 16;
            settings.MaxLifetime = 0.5f;
            settings.DurationRandomness = 1;
            settings.MinHorizontalVelocity = -40;
            settings.MaxHorizontalVelocity = 40;
            settings.MinVerticalVelocity = -40;
            settings.MaxVerticalVelocity = 40;
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-16, 16);
            settings.Gravity = new Vector3(0, 80, 0);
            // Dark grays from 16 to 48 at full alpha, drawn with AlphaBlend, make these particles
            // darken what they cover.
            settings.MinColor = new Color(16, 16, 16, 255);
            settings.MaxColor = new Color(48, 48, 48, 255);
            settings.MinStartSize = 12;
            settings.MaxStartSize = 12;
            settings.MinEndSize = 20;
            settings.MaxEndSize = 20;
            settings.ParticlesPerSecond = 1600;
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }
}
