/*
 * Configures a burst of fire from the vfx_hotfire texture. Particles scatter up to 12 from the
 * origin, drift at up to 12 on each axis with no gravity, and grow from size 12–16 to 24–30.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    class vps_gout_of_flame : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_hotfire";

            settings.MaxParticles = 200;
            settings.MaxLifetime = .75f;

            settings.DurationRandomness = 0.75f;

            settings.MinHorizontalVelocity = -12;
            settings.MaxHorizontalVelocity = 12;

            settings.MinVerticalVelocity = -12;
            settings.MaxVerticalVelocity = 12;

            // A wide ±12 origin scatter spreads the flames over an area rather than a single
            // point.
            settings.XOriginScatter = new Vector2(-12, 12);
            settings.YOriginScatter = new Vector2(-12, 12);

            settings.Gravity = new Vector3(0, 0, 0);

            // Alpha ranges from 210 to 255, so some particles are slightly see-through.
            settings.MinColor = new Color(210, 210, 210, 210);
            settings.MaxColor = new Color(255, 255, 255, 255);

            settings.MinStartSize = 12;
            settings.MaxStartSize = 16;

            // End sizes are roughly double the start sizes, so the flames swell as they fade.
            settings.MinEndSize = 24;
            settings.MaxEndSize = 30;

            settings.ParticlesPerSecond = 110;

            settings.BlendState = BlendState.NonPremultiplied;

            defaultLifespan = 0.5f;

            // Called after every setting is assigned, so anything the base does with settings sees
            // these values.
            base.Initialize(_theGame, _theRenderer);
        }
    }
}
