/*
 * Defines five vertex particle effects: slide dust, jumping dust, fire sparks, a stamina burst and
 * a random-coloured impact. Each one overrides Initialize to fill the shared settings (texture,
 * particle cap, lifetime, velocity ranges, origin scatter, gravity, colour and size ranges,
 * emission rate and blend state) and then calls the base Initialize. The base class consumes those
 * settings.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    class vps_slidedust : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_necropoof";
            settings.MaxParticles = 8;

            // Lifetimes are written as milliseconds over 1000. Here 1000/1000 gives 1.0, with
            // 400/1000 = 0.4 of randomness.
            settings.MaxLifetime = 1000.0f / 1000.0f;
            settings.DurationRandomness = 400.0f / 1000.0f;

            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;

            settings.MinVerticalVelocity = 200;
            settings.MaxVerticalVelocity = 10;

            settings.XOriginScatter = new Vector2(-4, 4);
            settings.YOriginScatter = new Vector2(30, 32);

            settings.Gravity = new Vector3(0, 20, 0);

            settings.MinColor = new Color(255, 255, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);

            settings.MinStartSize = 8.0f;
            settings.MaxStartSize = 16.0f;

            settings.MinEndSize = 32.0f;
            settings.MaxEndSize = 38.0f;

            settings.ParticlesPerSecond = 100;

            settings.BlendState = BlendState.NonPremultiplied;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    class vps_jumpingdust : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_necropoof";
            // Only 8 particles are allowed, even at 220 per second.
            settings.MaxParticles = 8;

            settings.MaxLifetime = 400.0f / 1000.0f;
            // With zero randomness, every particle gets the same 0.4 lifetime.
            settings.DurationRandomness = 0.0f;

            settings.MinHorizontalVelocity = -30;
            settings.MaxHorizontalVelocity = 30;

            settings.MinVerticalVelocity = 20;
            settings.MaxVerticalVelocity = 60;

            settings.XOriginScatter = new Vector2(-32, 32);
            settings.YOriginScatter = new Vector2(16, 32);

            settings.Gravity = new Vector3(0, 20, 0);

            settings.MinColor = new Color(255, 255, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);

            settings.MinRotateSpeed = -3.14f;
            settings.MaxRotateSpeed = 3.14f;

            settings.MinStartSize = 8.0f;
            settings.MaxStartSize = 16.0f;

            settings.MinEndSize = 18.0f;
            settings.MaxEndSize = 22.0f;

            settings.ParticlesPerSecond = 220;

            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    class vps_fire_sparks : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_hotfire";
            // A large cap of 640 against 32 per second. The sparks spread up to 300 in any
            // direction without gravity and shrink from 6–8 to 2–4.
            settings.MaxParticles = 640;

            settings.MaxLifetime = 500.0f / 1000.0f;
            settings.DurationRandomness = 100.0f / 1000.0f;

            settings.MinHorizontalVelocity = -300;
            settings.MaxHorizontalVelocity = 300;

            settings.MinVerticalVelocity = -300;
            settings.MaxVerticalVelocity = 300;

            settings.XOriginScatter = new Vector2(-2, 2);
            settings.YOriginScatter = new Vector2(-2, 2);

            settings.Gravity = new Vector3(0, 0, 0);

            settings.MinColor = new Color(255, 255, 255, 192);
            settings.MaxColor = new Color(255, 255, 255, 192);

            settings.MinStartSize = 6.0f;
            settings.MaxStartSize = 8.0f;

            settings.MinEndSize = 2.0f;
            settings.MaxEndSize = 4.0f;

            settings.ParticlesPerSecond = 32;

            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    class vps_staminaburn : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_necropoof";
            settings.MaxParticles = 16;

            settings.MaxLifetime = 400.0f / 1000.0f;
            settings.DurationRandomness = 0.0f;

            settings.MinHorizontalVelocity = -400;
            settings.MaxHorizontalVelocity = 400;

            // Both vertical limits are 0, so particles spread only sideways. The vertical scatter
            // of -32 to 32 stretches them into a vertical band.
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;

            settings.XOriginScatter = new Vector2(-2, 2);
            settings.YOriginScatter = new Vector2(-32, 32);

            settings.Gravity = new Vector3(0, 0, 0);

            // Min and max colours match, so every particle gets the same fixed colour.
            settings.MinColor = new Color(239, 197, 27, 255);
            settings.MaxColor = new Color(239, 197, 27, 255);

            settings.MinRotateSpeed = -3.14f;
            settings.MaxRotateSpeed = 3.14f;

            settings.MinStartSize = 8.0f;
            settings.MaxStartSize = 16.0f;

            settings.MinEndSize = 18.0f;
            settings.MaxEndSize = 22.0f;

            settings.ParticlesPerSecond = 220;

            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }

    class vps_random_element_impact : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 300;

            settings.MaxLifetime = 750.0f / 1000.0f;
            // A randomness of 1.0 is the full 750/1000 lifetime.
            settings.DurationRandomness = 1.0f;

            settings.MinHorizontalVelocity = -50;
            settings.MaxHorizontalVelocity = 50;

            settings.MinVerticalVelocity = -50;
            settings.MaxVerticalVelocity = 50;

            settings.XOriginScatter = new Vector2(-8, 8);
            settings.YOriginScatter = new Vector2(-8, 8);

            settings.Gravity = new Vector3(0, 60, 0);

            settings.MinColor = new Color(0, 0, 0, 220);
            // The upper colour is drawn once per Initialize call. Each channel is a remainder
            // modulo 255, so every instance gets its own colour range from black up to that random
            // colour, with alpha fixed at 220.
            settings.MaxColor = new Color(dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, dmUtilities.RandomInt() % 255, 220);

            settings.MinStartSize = 5.0f;
            settings.MaxStartSize = 8.0f;

            settings.MinRotateSpeed = -360;
            settings.MaxRotateSpeed = 360;

            settings.MinEndSize = 8.0f;
            settings.MaxEndSize = 10.0f;

            settings.ParticlesPerSecond = 300;

            settings.BlendState = BlendState.Additive;
            base.Initialize(_theGame, _theRenderer);
        }
    }
}
