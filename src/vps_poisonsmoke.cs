/*
 * Configures a green poison smoke particle effect by filling the inherited settings with a smoke
 * texture, slow drifting velocities, growing sizes and green colours, then calls the base
 * initializer last, after every setting is assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;



namespace DungeonMans
{
    class vps_poisonsmoke : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            // GENERAL
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 60;
            settings.MaxLifetime = 3.0f;
            settings.DurationRandomness = 1.0f;
            // VELOCITY
            settings.MinHorizontalVelocity = -5.0f;
            settings.MaxHorizontalVelocity = 5.0f;
            settings.MinVerticalVelocity = -10.0f;
            settings.MaxVerticalVelocity = 30.0f;
            // PHYSICAL
            settings.XOriginScatter = new Vector2(-24, 24);
            settings.YOriginScatter = new Vector2(-16, 16);
            settings.Gravity = new Vector3(0,60, 0);
            // COLORS
            settings.MinColor = new Color(45, 223, 15, 128);
            settings.MaxColor = new Color(57, 234, 21, 255);
            settings.MinStartSize = 5.0f;
            settings.MaxStartSize = 14.0f;
            settings.MinEndSize = 10.0f;
            settings.MaxEndSize = 20.0f;


            // 15 per second with lifetimes up to 3 s gives at most about 45 alive, under the 60
            // cap.
            settings.ParticlesPerSecond = 15;
            settings.BlendState = BlendState.Additive;
            // DONE!
            base.Initialize(_theGame, _theRenderer);
        }

    }
}
