/*
 * Holds configuration values for a vertex particle effect as public fields, each with a default,
 * so a caller can create one and override only the fields it needs.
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
    public class dmVertexParticleSettings
    {                               
        public string TextureName;

        public int MaxParticles = 100;

        public float MaxLifetime = 5.0f;        
        public float DurationRandomness = 0.0f;
        public float EmitterVelocitySensitivity = 1.0f;
        public Vector3 Gravity = Vector3.Zero;
        public float MinHorizontalVelocity = 0.0f;
        public float MaxHorizontalVelocity = 0.0f;
        public float MinVerticalVelocity = 0.0f;
        public float MaxVerticalVelocity = 0.0f;        
        public float EndVelocity = 1.0f;

        public float MinRotateSpeed = 0.0f;
        public float MaxRotateSpeed = 0.0f;
        public float startRotation = 0.0f;        
        
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        
        /// <summary>
        /// All four size defaults are 100, so minimum and maximum start and end sizes stay equal
        /// until a caller changes one of them.
        /// </summary>
        public float MinStartSize = 100;
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        public Vector2 XOriginScatter = new Vector2(0,0);
        public Vector2 YOriginScatter = new Vector2(0,0);

        public int ParticlesPerSecond = 20;

        /// <summary>
        /// XNA's NonPremultiplied state blends by source alpha, treating texture colors as not
        /// premultiplied by alpha.
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}
