/*
 * Defines eight particle effects, each a subclass of dmVertexParticleSystem with an empty
 * constructor and an Initialize override. Each override writes fixed values into the inherited
 * settings object and then calls base.Initialize with the same game and renderer, so every value
 * is in place before the base runs. Apart from settings, vps_dashingtrail sets
 * ignoreEmitterVelocity and overrides GenerateParticleRandomValues, and vps_grimdark_explosion
 * sets defaultLifespan. The classes keep no state of their own and do not refer to each other.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    #region Particle Systems

    #region Power Up (item picked up)

    // Power up 'clock ticks'
    internal class vps_powerup : dmVertexParticleSystem
    {
        // Constructor
        public vps_powerup()
        {
        }

        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_up";
            settings.MaxParticles = 64;
            // At 64 particles per second and a MaxLifetime of 1 second, 64 × 1 = 64, which matches
            // MaxParticles exactly.
            settings.MaxLifetime = 1f;
            settings.DurationRandomness = 0.2f;
            // Both horizontal velocity bounds are 0, so these settings give the particles no
            // sideways speed.
            settings.MinHorizontalVelocity = 0f;
            settings.MaxHorizontalVelocity = 0f;
            settings.MinVerticalVelocity = 200f;
            settings.MaxVerticalVelocity = 10f;
            settings.XOriginScatter = new Vector2(-32, 32);
            settings.YOriginScatter = new Vector2(30, 32);
            settings.Gravity = new Vector3(0f, 0f, 0f);
            // Color takes red, green, blue and alpha bytes; both bounds are pure white and differ
            // only in alpha, 220 against 255, so only opacity can differ between them.
            settings.MinColor = new Color(255, 255, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = 8f;
            settings.MaxStartSize = 16f;
            settings.MinEndSize = 8f;
            settings.MaxEndSize = 16f;
            settings.ParticlesPerSecond = 64;
            // NonPremultiplied blends with straight alpha, which suits colors written as plain RGB
            // plus a separate alpha like the ones above.
            settings.BlendState = BlendState.NonPremultiplied;

            base.Initialize(_theGame, _theRenderer);
        }
    }
    #endregion
    #region Dashing Jump Trail

    // Trail while jump dashing
    internal class vps_dashingtrail : dmVertexParticleSystem
    {
        // Constructor
        public vps_dashingtrail()
        {
        }

        // Go transparent immediately
        public override Color GenerateParticleRandomValues(Random random)
        {
            // The random source is never consulted: every call returns the same color with all
            // four components at 0, alpha included.
            return new Color(0, 0, 0, 0);
        }


        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // 60 particles per second times a 0.5 second MaxLifetime gives 60 × 0.5 = 30, far
            // under the cap of 640.
            settings.MaxParticles = 640;
            settings.MaxLifetime = 0.5f;
            settings.DurationRandomness = 0f;
            settings.MinHorizontalVelocity = 0f;
            settings.MaxHorizontalVelocity = 0f;
            settings.MinVerticalVelocity = 0f;
            settings.MaxVerticalVelocity = 0f;
            // Both X values are 0 and both Y values are -16, so the origin offset is a fixed (0,
            // -16) rather than a spread.
            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(-16, -16);
            settings.Gravity = new Vector3(0f, 0f, 0f);
            // Min and max color are identical, a light blue at alpha 128, and every size bound is
            // 32, so none of these values vary.
            settings.MinColor = new Color(160, 160, 255, 128);
            settings.MaxColor = new Color(160, 160, 255, 128);
            settings.MinStartSize = 32f;
            settings.MaxStartSize = 32f;
            settings.MinEndSize = 32f;
            settings.MaxEndSize = 32f;
            settings.ParticlesPerSecond = 60;
            // AlphaBlend is XNA's premultiplied-alpha state, unlike the NonPremultiplied state set
            // in vps_powerup.
            settings.BlendState = BlendState.AlphaBlend; 

            // Dashing should cause trail to follow, not just be attached to actor, given hero's horizontal max speed only
            this.ignoreEmitterVelocity = true;


            base.Initialize(_theGame, _theRenderer);
        }
    }
    #endregion

    #region Loot Sparkles

    // Ambient tiny particles with pretty colors, coming from magic gold chests
    internal class vps_lootsparkle_magic : dmVertexParticleSystem
    {
        // Constructor
        public vps_lootsparkle_magic()
        {
        }

        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 240;  // hard limit on # of particles
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 1f; // Totally random in this range
            // Horizontal velocity runs from -10 to 10, symmetric about zero, so sideways drift has
            // no bias to either side.
            settings.MinHorizontalVelocity = -10f;
            settings.MaxHorizontalVelocity = 10f;
            settings.MinVerticalVelocity = 200f;
            settings.MaxVerticalVelocity = 100f;
            // X scatter of (-16, 16) is eight times wider than the (-2, 2) Y scatter, so origins
            // spread far wider than tall.
            settings.XOriginScatter = new Vector2(-16, 16);
            settings.YOriginScatter = new Vector2(-2, 2);
            settings.Gravity = new Vector3(0f, 0f, 0f);
            // Red is 0 on both bounds while green and blue sit at 220 to 255, a cyan hue, with
            // alpha only 64 to 128.
            settings.MinColor = new Color(0, 220, 220, 64);
            settings.MaxColor = new Color(0, 255, 255, 128);
            settings.MinStartSize = 4f;
            settings.MaxStartSize = 6f;
            // Rotate speed spans -360 to 360, symmetric, so spin direction has no bias.
            settings.MinRotateSpeed = -360f;
            settings.MaxRotateSpeed = 360f;
            settings.MinEndSize = 1f;
            settings.MaxEndSize = 2f;
            // 180 per second × 0.75 s MaxLifetime = 135, under the 240 cap.
            settings.ParticlesPerSecond = 180;
            // Additive adds the source color, scaled by its alpha, onto what is already drawn, so
            // overlapping sparkles brighten instead of covering each other.
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    }
    #endregion
    #region Loot Sparkles - Static Source Version

    // Ambient tiny particles with pretty colors 
    // This is for a precise, unmoving source (initial burst at loot item creation)
    internal class vps_lootsparkle_magic_static : dmVertexParticleSystem
    {
        // Constructor
        public vps_lootsparkle_magic_static()
        {
        }

        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_star";
            settings.MaxParticles = 240;  // hard limit on # of particles
            settings.MaxLifetime = 2.5f;  // maximum possible # of seconds for any given particle
            settings.DurationRandomness = 1f; // Totally random in this range  // along w/ 'Max Lifetime' controls the actual rate a particle is born per second and # alive at any given moment. 
                                             // When a particle is born its lifetime is set to MaxLifetime - RND(DurationRandomness) * MaxLifetime
                                             // From Microsoft's v. 1.1.2 particle system sample code.... so the average lifetime at any given moment is ... MaxLifetime*(1-Randomness/2).

            settings.MinHorizontalVelocity = -10f; // Good
            settings.MaxHorizontalVelocity = 10f; // Good
            settings.MinVerticalVelocity = 10f;  // Drifting up a little bit..
            settings.MaxVerticalVelocity = 120f; // But thrust up can be moderately powerful
            settings.XOriginScatter = new Vector2(-24, 24);  // offset from emitter
            // With X also at (-24, 24), the scatter is a square centered on the emitter, wider
            // than the moving version's flat band.
            settings.YOriginScatter = new Vector2(-24, 24);

            // Gravity
            settings.Gravity = new Vector3(0f, 100f, 0f);  // fall down
            // Same cyan hue as vps_lootsparkle_magic, but alpha here runs 128 to 220 instead of 64
            // to 128.
            settings.MinColor = new Color(0, 220, 220, 128);
            settings.MaxColor = new Color(0, 255, 255, 220);
            // Sizes start at 10 to 12 and end at 4 to 6, about double the 4–6 and 1–2 of the
            // moving version.
            settings.MinStartSize = 10f;
            settings.MaxStartSize = 12f;
            settings.MinRotateSpeed = -360f;
            settings.MaxRotateSpeed = 360f;
            settings.MinEndSize = 4f;
            settings.MaxEndSize = 6f;
            // 16 per second × 2.5 s MaxLifetime = 40, far under the 240 cap.
            settings.ParticlesPerSecond = 16;  // starting lifetime dependent, affects # alive concurrently along w/ MaxLifetime and DurationRandomness
            settings.BlendState = BlendState.Additive;

            base.Initialize(_theGame, _theRenderer);
        }
    #endregion
    }
    #region Drippy Poison

    // Drippy poison particles
    internal class vps_poison_drip_small : dmVertexParticleSystem
    {
        // Constructor
        public vps_poison_drip_small()
        {
        }

        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_poison_drip";
            settings.MaxParticles = 128;
            settings.MaxLifetime = 0.5f;
            settings.DurationRandomness = 1f;
            settings.MinHorizontalVelocity = 0f;
            settings.MaxHorizontalVelocity = 0f;
            // Both vertical bounds are negative (-40 and -100) and Y gravity is -100, so starting
            // velocity and gravity share the same sign on Y.
            settings.MinVerticalVelocity = -40f;
            settings.MaxVerticalVelocity = -100f;
            // Scatter of ±4 on both axes keeps origins inside an 8 by 8 square about the emitter.
            settings.XOriginScatter = new Vector2(-4, 4);
            settings.YOriginScatter = new Vector2(-4, 4);
            settings.Gravity = new Vector3(0f, -100f, 0f);
            settings.MinColor = new Color(220, 255, 220, 170);
            settings.MaxColor = new Color(220, 255, 220, 220);
            // Start and end sizes are all 6, so drips neither grow nor shrink.
            settings.MinStartSize = 6f;
            settings.MaxStartSize = 6f;
            settings.MinEndSize = 6f;
            settings.MaxEndSize = 6f;
            // 128 per second × 0.5 s MaxLifetime = 64, half the 128 cap.
            settings.ParticlesPerSecond = 128;
            settings.BlendState = BlendState.Additive; 

            base.Initialize(_theGame, _theRenderer);
        }
    #endregion
    }
    #region Shout

    // Big glowy exclamation, bringing up UI, etc.
    internal class vps_shout_left : dmVertexParticleSystem
    {
        // Constructor
        public vps_shout_left()
        {
        }

        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_shout";
            settings.MaxParticles = 4;
            settings.MaxLifetime = 0.5f;
            settings.DurationRandomness = 0f;
            // Horizontal velocity is fixed at +40 while X gravity is -200; if both are per-second
            // rates, sideways motion reverses after 40 / 200 = 0.2 s, before the 0.5 s lifetime
            // ends.
            settings.MinHorizontalVelocity = 40f;
            settings.MaxHorizontalVelocity = 40f;
            settings.MinVerticalVelocity = 0f;
            settings.MaxVerticalVelocity = 0f;
            settings.XOriginScatter = new Vector2(0, 0);
            settings.YOriginScatter = new Vector2(0, 0);
            settings.Gravity = new Vector3(-200f, 0f, 0f);
            settings.MinColor = new Color(255, 255, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);
            // Size grows from 14 to 204, about 14.6 times, with no randomness since each min
            // equals its max.
            settings.MinStartSize = 14f;
            settings.MaxStartSize = 14f;
            settings.MinEndSize = 204f;
            settings.MaxEndSize = 204f;
            settings.ParticlesPerSecond = 16;
            // Math.PI is half a turn when read as radians, turning the texture upside down; no
            // rotate-speed bounds are set, so this is the only rotation given.
            settings.startRotation = (float)Math.PI;
            settings.BlendState = BlendState.AlphaBlend;

            base.Initialize(_theGame, _theRenderer);
        }
    }
    #endregion

    #region Grimdark Explosion

    // Explosion fiery stuff..
    internal class vps_grimdark_explosion : dmVertexParticleSystem
    {
        // Constructor
        public vps_grimdark_explosion()
        {
        }

        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_grimdark_fire";
            // 1000 per second equals the 1000 cap, and 1000 × 0.75 s MaxLifetime = 750 stays under
            // it.
            settings.MaxParticles = 1000;
            settings.MaxLifetime = 0.75f;
            settings.DurationRandomness = 0.15f;
            // Horizontal velocity spans ±250, much wider than the -80 to 160 vertical range, so
            // the spread is mostly sideways.
            settings.MinHorizontalVelocity = -250f;
            settings.MaxHorizontalVelocity = 250f;
            settings.MinVerticalVelocity = -80f;
            settings.MaxVerticalVelocity = 160f;
            settings.XOriginScatter = new Vector2(-8, 8);
            // Y scatter of (-24, -16) is wholly negative, an offset to one side of the emitter
            // rather than around it.
            settings.YOriginScatter = new Vector2(-24, -16);
            settings.Gravity = new Vector3(0f, 80f, 0f);
            // Grey tints of 192 to 220 at alpha 255, so the color bounds add no transparency.
            settings.MinColor = new Color(192, 192, 192, 255);
            settings.MaxColor = new Color(220, 220, 220, 255);
            settings.MinStartSize = 2f;
            settings.MaxStartSize = 4f;
            settings.MinEndSize = 4f;
            settings.MaxEndSize = 8f;
            settings.ParticlesPerSecond = 1000;
            settings.BlendState = BlendState.AlphaBlend;
            // defaultLifespan is a field outside settings, assigned before base.Initialize like
            // the values above.
            defaultLifespan = 0.1f;

            base.Initialize(_theGame, _theRenderer);
        }
    }
    #endregion

    #region Magically Charmed

    // Generates floating hearts around a charmed character
    internal class vps_charmed : dmVertexParticleSystem
    {
        // Constructor
        public vps_charmed()
        {
        }

        // Randomize particle values
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_heart";
            // 6 per second × 1 s MaxLifetime = 6, half the cap of 12.
            settings.MaxParticles = 12;
            settings.MaxLifetime = 1f;
            settings.DurationRandomness = 0.1f;
            // All velocity bounds and the gravity are 0, so none of these settings move the
            // hearts.
            settings.MinHorizontalVelocity = 0f;
            settings.MaxHorizontalVelocity = 0f;
            settings.MinVerticalVelocity = 0f;
            settings.MaxVerticalVelocity = 0f;
            settings.XOriginScatter = new Vector2(-32, 32);
            // Y scatter of (-32, -64) is wholly negative, so origins lie only on the negative-Y
            // side of the emitter.
            settings.YOriginScatter = new Vector2(-32, -64);
            settings.Gravity = new Vector3(0f, 0f, 0f);
            // Red stays at 255, green and blue at 0 to 32, and alpha at 255: a saturated, opaque
            // red.
            settings.MinColor = new Color(255, 0, 0, 255);
            settings.MaxColor = new Color(255, 32, 32, 255);
            settings.MinStartSize = 6f;
            settings.MaxStartSize = 8f;
            // Sizes grow from 6–8 to 16–18, roughly double or more.
            settings.MinEndSize = 16f;
            settings.MaxEndSize = 18f;
            settings.ParticlesPerSecond = 6;
            settings.BlendState = BlendState.Additive; 

            base.Initialize(_theGame, _theRenderer);
        }
    }
    #endregion
    #endregion
}
