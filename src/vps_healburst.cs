/*
 * Sets up a heal-burst particle effect by filling in the inherited settings and then running the
 * base initialization, which copies them into the shader and sizes the particle buffers from them.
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
    class vps_healburst : dmVertexParticleSystem
    {
        public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            settings.TextureName = "textures/vfx_heal";
            // Base Initialize sizes its arrays from this, giving 128 vertices and 192 indices;
            // AddParticle keeps one slot empty, so at most 31 particles are allocated at once.
            settings.MaxParticles = 32;
            settings.MaxLifetime = 0.5f;
            settings.DurationRandomness = 0.1f;
            settings.MinHorizontalVelocity = 0.0f;
            settings.MaxHorizontalVelocity = 0.0f;
            settings.MinVerticalVelocity = 200;
            settings.MaxVerticalVelocity = 10;
            // AddParticle offsets the tile-scaled position by X plus a random fraction of (Y minus
            // X), so spawns land within half a tile of it.
            settings.XOriginScatter = new Vector2(-1 * (dmUtilities.PIXELSPERTILE / 2), dmUtilities.PIXELSPERTILE / 2);
            settings.YOriginScatter = new Vector2(-1 * (dmUtilities.PIXELSPERTILE / 2), dmUtilities.PIXELSPERTILE / 2);
            settings.Gravity = new Vector3(0, 0, 0);
            settings.MinColor = new Color(255, 255, 255, 220);
            settings.MaxColor = new Color(255, 255, 255, 255);
            settings.MinStartSize = dmUtilities.PIXELSPERTILE / 8;
            settings.MaxStartSize = dmUtilities.PIXELSPERTILE / 4;
            settings.MinEndSize = dmUtilities.PIXELSPERTILE / 8;
            settings.MaxEndSize = dmUtilities.PIXELSPERTILE / 4;

            settings.ParticlesPerSecond = 64;

            settings.BlendState = BlendState.NonPremultiplied;

            // This call must come last, because it reads these settings.
            base.Initialize(_theGame, _theRenderer);
        }
    }
}
