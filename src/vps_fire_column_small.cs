/*
 * Sets up a small column-of-fire particle effect. It fills the inherited particle settings with
 * texture, lifetime, velocity, scatter, gravity, colour, size, emission rate and blend mode, then
 * passes to the base initializer.
 */
using En = Microsoft.Xna.Framework;
using GP = Microsoft.Xna.Framework.GamerServices;
using GF = Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
  class vps_fire_column_small : dmVertexParticleSystem
  {
    public override void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
    {
      settings.TextureName = "textures/vfx_hotfire";

      // At 110 particles per second and lifetimes up to 1.5 seconds, one emitter has about 165
      // particles alive at once, far below this cap.
      settings.MaxParticles = 2400;
      
      settings.MaxLifetime = 1.5f;
      settings.DurationRandomness = 0.75f;

      settings.MinHorizontalVelocity = -12;
      settings.MaxHorizontalVelocity = 12;

      settings.MinVerticalVelocity = 20;
      settings.MaxVerticalVelocity = 200;

      settings.XOriginScatter = new En.Vector2(-12,12);
      settings.YOriginScatter = new En.Vector2(-12,12);

      
      settings.Gravity = new En.Vector3(0, 40, 0);

      settings.MinColor = new En.Color(255, 255, 255, 255);
      settings.MaxColor = new En.Color(255, 255, 255, 255);

      settings.MinStartSize = 16;
      settings.MaxStartSize = 24;

      // End sizes are larger than start sizes, so particles grow over their lifetime.
      settings.MinEndSize = 30;
      settings.MaxEndSize = 40;

      settings.ParticlesPerSecond = 110;

      settings.BlendState = GF.BlendState.NonPremultiplied;

      defaultLifespan = 1.0f;

      // Called last, so the base initializer sees every setting assigned above.
      base.Initialize(_theGame, _theRenderer);
    }
  }
}
