/*
 * Runs a vertex particle system as a game actor. Each frame it emits particles at a fixed rate
 * along the line from the previous frame's position to the current one, either following a parent
 * actor at an offset or standing on its own. Initialize has to run before Update, because it sets
 * the system and the emission interval. Running past the lifespan, or calling Shutdown, stops new
 * particles and decrements the global VFX count once. About three seconds later the emitter
 * removes itself along with its system. Emitters are never saved.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// A Particle Emitter created for use as a quick method of particle effects.  
    /// </summary>
    public class dmVertexParticleEmitter : dmUpdateActor
    {
        #region DATA

        #region PRIVATE
        private dmVertexParticleSystem particleSystem;
        /// <summary>
        /// Seconds between particles: 200 particles per second gives 0.005. A rate of zero makes
        /// the float division infinite, so nothing is emitted.
        /// </summary>
        private float timeBetweenParticles;
        private float maxLifespan;
        private float lifespan;
        private bool bInShutdownMode;
        private float fShutdownTimer;

        private Vector2 previousPosition;
        private Vector2 currentPosition;
        /// <summary>
        /// Emission time carried over from the last frame, so the rate holds whatever the frame
        /// length.
        /// </summary>
        private float timeLeftOver;
        #endregion

        #region PUBLIC
        public Vector2 anchorOffset;
        public dmActor parentActor;

        #endregion
        #endregion

#region CTOR-FUNCS

        public dmVertexParticleEmitter()
        {
            bDontSave = true;
        }

        /// <summary>
        /// A maximum lifespan of zero or less falls back to the particle system's default lifespan.
        /// </summary>
        public void Initialize(dmVertexParticleSystem _particleSystem, float _maxLifespan, dmGame theGame)
        {
            dmUtilities.iVFXSystemCount++;
            particleSystem = _particleSystem;
            maxLifespan = _maxLifespan;

            lifespan = 0;

            particleSystem.Initialize(theGame, theGame.theRenderer);
            timeBetweenParticles = 1.0f / particleSystem.particlesPerSecond;

            if (_maxLifespan <= 0.0f)
            {
              maxLifespan = particleSystem.defaultLifespan;
            }
        }

        // Parent for this emitter.  Position and Sprite is dependent on this link
        // Position is relative.
        // IE (3,4) is the UpperLeft of Parent - this is particle 0 origin
        public void SetParent(dmActor parent,Vector2 _anchorOffset)
        {
            parentActor = parent;

            // previousPosition is seeded from the parent plus the offset, so the first frame's
            // emission line starts at the anchor.
            Location = (LocValue)parentActor.GetWorldPosition();
            anchorOffset = _anchorOffset;

            previousPosition = (Vector2)(Location + anchorOffset);
        }

        /// <summary>
        /// The anchor offset is added to the position passed in, so call this after SetParent when
        /// an offset is used.
        /// </summary>
        public void SetFrameZeroPosition(Vector2 vPos)
        {
            previousPosition = vPos + anchorOffset;
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
         {
            particleSystem.Draw(theGame.frameDeltaTime);
        }

        public void AssignSprite(dmSprite _sprite, bool bMirrored)
        {           
            // Sprites without a texture name are ignored and the current sprite is kept.
            if (_sprite.TextureName == null)
            {
                return;
            }

            particleSystem.AssignSprite(_sprite, bMirrored);
        }

        public void MirrorSprite()
        {
        }

        /// <summary>
        /// Enters a forced death sequence for VPS
        /// </summary>
        public Vector2 Shutdown()
        {
            // The flag makes repeat calls harmless: the VFX count drops only once and the
            // three-second timer is not reset.
            if (!bInShutdownMode)
            {
                dmUtilities.iVFXSystemCount--;
                bInShutdownMode = true;
                fShutdownTimer = 3;
            }

            return currentPosition;
        }
        #endregion
        #region FUNCTIONS
        
        public override void Update(dmGame theGame)
        {
            float dt = (float)(theGame.frameDeltaTime);

            // During shutdown the timer counts down and the emitter removes itself once it reaches
            // zero, with no further lifespan checks.
            if (bInShutdownMode)
            {
                if (fShutdownTimer <= 0)
                {
                    RemoveMeFromGame(theGame);
                    return;
                }

                fShutdownTimer -= dt;

            }
            else
            {
                lifespan += dt;

                if (lifespan > maxLifespan)
                {
                    Shutdown();                
                }
            }

            // When the parent is removed, the emitter detaches and keeps its last anchored spot as
            // its own location.
            if (parentActor != null && parentActor.bRemove == true)
            {
                parentActor = null;

                Location = (LocValue)(currentPosition - anchorOffset);
            }

            if (parentActor != null)
            {
                currentPosition = parentActor.GetWorldPosition();

                Location = (LocValue)parentActor.GetWorldPosition();

                currentPosition += anchorOffset;

                smoothMovement.vCurrentPosition = currentPosition;

                Location = (LocValue)currentPosition;
            }
            else
            {
                currentPosition = GetWorldPosition();

                currentPosition += anchorOffset;

            }

            // A zero previous position is treated as unset, so the first frame emits at one point
            // rather than streaking from the origin.
            if (previousPosition == Vector2.Zero)
            {
                previousPosition = currentPosition;
            }

            // velocity calc using delta and differential
            if (dt > 0 && !bInShutdownMode)
            {                
                Vector2 velocity = (currentPosition - previousPosition) / dt;

                float timeToSpend = timeLeftOver + dt;                
                float currentTime = -timeLeftOver;

                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;


                    float mu = currentTime / dt;

                    Vector2 pos = Vector2.Lerp(previousPosition, currentPosition, mu);

                    if (particleSystem.bUsePositionLerp == true)
                    {
                        particleSystem.AddParticle(pos, velocity);
                    }
                    else
                    {
                        particleSystem.AddParticle(currentPosition, velocity);
                    }
                }

                timeLeftOver = timeToSpend;
            }

            // The previous position is updated every frame, shutdown included, so emission never
            // spans a stale gap.
            previousPosition = currentPosition;
            
            particleSystem.Update(dt);
            

        }

        public void SetColorRange(Microsoft.Xna.Framework.Color minColor, Microsoft.Xna.Framework.Color maxColor)
        {
            particleSystem.SetColorRange(minColor, maxColor);
        }

        #region INHERITED

        public override void RemoveMeFromGame(dmGame theGame)
        {
            // The particle system is removed first, then the actor itself.
            particleSystem.RemoveMeFromGame(theGame);
            particleSystem = null;

            base.RemoveMeFromGame(theGame);
        }

        #endregion

        #endregion
    }
}
