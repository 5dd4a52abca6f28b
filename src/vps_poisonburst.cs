/*
 * Sets up a green poison cloud with the same smoke texture, wide velocity ranges on both axes,
 * stronger gravity, alpha from 128 to 255, additive blending and a high emission rate, and then
 * calls the base Initialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    class vps_poisonburst : dmVertexParticleSystem
    {

        public override void Initialize( dmGame _theGame, wg2DRenderer _theRenderer )
        {
            settings.TextureName = "textures/vfx_smoke";
            settings.MaxParticles = 240;

            settings.MaxLifetime = 3f;
            settings.DurationRandomness = 1f;

            settings.MinHorizontalVelocity = -64f;
            settings.MaxHorizontalVelocity = 64;
            settings.MinVerticalVelocity = -64f;
            settings.MaxVerticalVelocity = 64;

            settings.XOriginScatter = new Vector2( -24f, 24f );
            settings.YOriginScatter = new Vector2( -16f, 16f );

            settings.Gravity = new Vector3( 0f, 60f, 0f );

            settings.MinColor = new Color( 45, 223, 15, 128 );
            settings.MaxColor = new Color( 57, 234, 21, 255 );

            settings.MinStartSize = 5;
            settings.MaxStartSize = 14;

            settings.MinEndSize = 10;
            settings.MaxEndSize = 20;

            // At 600 per second, lifetimes of up to 3 seconds would call for up to 1800 particles,
            // far more than MaxParticles of 240.
            settings.ParticlesPerSecond = 600;

            // Additive blending makes overlapping puffs brighter.
            settings.BlendState = BlendState.Additive;


            base.Initialize( _theGame, _theRenderer );

        }

    }
}
