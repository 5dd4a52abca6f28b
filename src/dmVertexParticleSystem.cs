using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    /// <summary>
    /// Emitter whose particles live in a ring buffer split by four indices, in the order retired,
    /// active, new, free. AddParticle writes new particles, the next Draw uploads them, they are
    /// drawn while active, and retired slots wait three Draw calls before AddParticle may reuse
    /// them. One slot always stays empty so that a full ring can be told apart from an empty one.
    /// </summary>
    public class dmVertexParticleSystem
    {
        ParticleVertex[] particleVerts;

        protected dmVertexParticleSettings settings = new dmVertexParticleSettings();

        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        dmGame theGame;
        wg2DRenderer theRenderer;
        GraphicsDevice gDevice;

        Texture2D dstTexture;

        Effect vertexParticleFX;

        float currentTime;

        int drawCounter;

        public int particlesPerSecond;

        /// <summary>
        /// SetVFXParameters overwrites this with settings.MaxParticles before the buffers are
        /// sized, so this default never sizes them.
        /// </summary>
        int maxParticles = 512;

        int firstActiveParticle;
        int firstNewParticle;
        int firstFreeParticle;
        int firstRetiredParticle;

        public float defaultLifespan;
        protected bool ignoreEmitterVelocity = false;

        public bool bUsePositionLerp;

        public virtual void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            theGame = _theGame;
            theRenderer = _theRenderer;
            gDevice = theGame.GraphicsDevice;

            firstNewParticle = 0;

            // This must run before the arrays below are sized. It copies settings.MaxParticles
            // into maxParticles, which keeps the buffers the same length as the wrap checks that
            // use settings.MaxParticles.
            LoadParticleEffect();

            particleVerts = new ParticleVertex[maxParticles * 4];

            // Each particle is a quad of four vertices sharing one position. Corner is the only
            // per-vertex difference and marks which corner of the quad each vertex is.
            for (int i = 0; i < maxParticles; i++)
            {
                particleVerts[i * 4 + 0].Corner = new Short2(-1, -1);
                particleVerts[i * 4 + 1].Corner = new Short2(1, -1);
                particleVerts[i * 4 + 2].Corner = new Short2(1, 1);
                particleVerts[i * 4 + 3].Corner = new Short2(-1, 1);
            }

            vertexBuffer = new DynamicVertexBuffer(gDevice, ParticleVertex.VertexDeclaration, 
                                                   maxParticles * 4, BufferUsage.WriteOnly);

            // Indices are 16-bit, so maxParticles * 4 must not exceed 65536, which allows at most
            // 16384 particles.
            ushort[] indices = new ushort[maxParticles * 6];

            for (int i = 0; i < maxParticles; i++)
            {
                // Each quad is two triangles, (0,1,2) and (0,2,3). Particle 3 uses vertices 12-15
                // and indices 18-23.
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);

                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(gDevice, typeof(ushort), indices.Length, BufferUsage.WriteOnly);

            indexBuffer.SetData(indices);
        }

        public void RemoveMeFromGame(dmGame theGame)
        {
            particleVerts = null;
            settings = null;
            indexBuffer = null;
            vertexBuffer.Dispose();
            vertexBuffer = null;
            vertexParticleFX = null;
            dstTexture = null;
        }

        void LoadParticleEffect()
        {
            theGame.Content.Load<Effect>("FX\\vertexparticle");

            // This is the renderer's shared effect instance, not one owned by this emitter.
            vertexParticleFX = dmUtilities.theGame.theRenderer.VPS_Effect;

            SetVFXParameters();
        }

        /// <summary>
        /// Helper for updating effect parameters from the current settings.
        /// </summary>
        public void SetVFXParameters()
        {
            EffectParameterCollection parameters = vertexParticleFX.Parameters;

            parameters["Duration"].SetValue((float)settings.MaxLifetime);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());

            parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed,
                                                           settings.MaxRotateSpeed));

            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize,
                                                         settings.MaxStartSize));

            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize,
                                                       settings.MaxEndSize));

            // A sprite texture from AssignSprite wins over TextureName. With neither set, the
            // Texture parameter keeps whatever was last set on the shared effect.
            if (dstTexture != null)
                parameters["Texture"].SetValue(dstTexture);
            else if (settings.TextureName != null)
                parameters["Texture"].SetValue(theRenderer.GetTextureByName(settings.TextureName).Texture);

            parameters["StartRotation"].SetValue(settings.startRotation);


            particlesPerSecond = settings.ParticlesPerSecond;
            maxParticles = settings.MaxParticles;
        }

        public void SetColorRange(Color minColor, Color maxColor)
        {
            settings.MinColor = minColor;
            settings.MaxColor = maxColor;
        }

        public void AssignSprite(dmSprite _sprite, bool bMirrored)
        {
            int maxDimension = Math.Max(_sprite.Width, _sprite.Height); //Since our image will likely not be square, 
                                                                        //I'll be using the larger side to make a square image

            Color[] vpsColorArray = new Color[maxDimension * maxDimension]; //Our color array for this image; we pre-fill it with blank color (transparent).
            for (int i = 0; i < maxDimension*maxDimension; i++)
            {
                vpsColorArray[i] = new Color(0, 0, 0, 0);
            }

            //Now fill in the center of our array with our sprite image Color[] using the sprite's xLoc & yLoc offsets
            int vpsCenter = maxDimension / 2 - _sprite.Width / 2;
            // vpsCenter is the canvas index of the sprite's top-left pixel. A 24x16 sprite gives
            // maxDimension 24 and vpsCenter 0 + 24 * (12 - 8) = 96, which is row 4, column 0.
            vpsCenter += maxDimension * (maxDimension / 2 - _sprite.Height / 2);

            Texture2D theTexture = theRenderer.GetTextureByName(_sprite.TextureName).Texture;
            Color[] cpArray = new Color[theTexture.Width * theTexture.Height];
            theTexture.GetData(cpArray);

            int xLoc = _sprite.xLoc;
            int yLoc = _sprite.yLoc;

            int counter = 0;
            for (int i = 0; i < _sprite.Width * _sprite.Height; i++)
            {
                // xLoc and yLoc are the sprite's top-left in the sheet. Pixel i sits at column i %
                // Width and row i / Width of the sprite, so the whole rectangle must lie inside
                // the texture.
                Color scratchColor = cpArray[xLoc + (yLoc * theTexture.Width) + (i % _sprite.Width) + ((i / _sprite.Width) * theTexture.Width)];
                if (!bMirrored)
                {
                    counter = vpsCenter + (i % _sprite.Width) + (maxDimension * (i / _sprite.Width));
                }
                else
                {
                    // The mirrored copy writes each row right to left, so column 0 lands at Width
                    // - 1.
                    counter = vpsCenter + (_sprite.Width - 1) - (i % _sprite.Width) + (maxDimension * (i / _sprite.Width));
                }

                    vpsColorArray[counter] = scratchColor;
            }

            // From here on dstTexture outranks TextureName in SetVFXParameters.
            dstTexture = new Texture2D(gDevice, maxDimension, maxDimension);

            dstTexture.SetData(vpsColorArray);

            // assign that texture to the VFX

            settings.MaxStartSize = maxDimension / 2;
            settings.MinStartSize = maxDimension / 2;

            // These sizes, half the canvas side, reach the effect only when SetVFXParameters next
            // runs, which every Draw does.
            settings.MaxEndSize = maxDimension / 2;
            settings.MinEndSize = maxDimension / 2;

            EffectParameterCollection parameters = vertexParticleFX.Parameters;
            parameters["Texture"].SetValue(dstTexture);
        }

        /// <summary>
        /// Uploads the new range from firstNewParticle up to firstFreeParticle. Buffer offsets are
        /// in bytes and array offsets in vertices, four per particle. NoOverwrite relies on these
        /// slots lying outside the ranges still being drawn, because retired slots are reused only
        /// after three Draw calls.
        /// </summary>
        void AddNewParticlesToVertexBuffer()
        {
            int stride = ParticleVertex.vertexStride;

            // If the new particles all fit between firstNewParticle and the end
            // of the vertex buffer, we can update them all in a single call.
            if (firstNewParticle < firstFreeParticle)
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particleVerts,
                                     firstNewParticle * 4,
                                     (firstFreeParticle - firstNewParticle) * 4,
                                     stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                // In the wrapped case, upload from firstNewParticle to the end, then from slot 0
                // up to firstFreeParticle. This is only reached when the two differ, since Draw
                // checks first.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particleVerts,
                                     firstNewParticle * 4,
                                     (settings.MaxParticles - firstNewParticle) * 4,
                                     stride, SetDataOptions.NoOverwrite);

                // If the buffer overflowed, upload the part that wrapped around
                // to the start of the vertex buffer.

                if (firstFreeParticle > 0)
                {
                    vertexBuffer.SetData(0, particleVerts,
                                         0, firstFreeParticle * 4,
                                         stride, SetDataOptions.NoOverwrite);
                }
            }
            // Move the particles we just uploaded from the new list to the active list.
            firstNewParticle = firstFreeParticle;
        }

        /// <summary>
        /// Call once per rendered frame. It uploads pending particles and advances drawCounter, and
        /// without that, retired slots are never freed.
        /// </summary>
        public void Draw(double deltaTime)
        {
            // Restore the vertex buffer if the device lost its contents.
            if (vertexBuffer.IsContentLost)
                vertexBuffer.SetData(particleVerts);

            // If there are any particles waiting in the newly added queue, copy them to the vertex buffer and move them into the active queue.
            if (firstNewParticle != firstFreeParticle)
                AddNewParticlesToVertexBuffer();

            // Reapplied on every Draw because the effect is shared, so another emitter may have
            // changed its parameters.
            SetVFXParameters();
     
            // Set an effect parameter describing the current time. All the vertex
            // shader particle animation is keyed off this value.
            vertexParticleFX.Parameters["CurrentTime"].SetValue(currentTime);

            vertexParticleFX.Parameters["CamPosition"].SetValue(theRenderer.GetCameraPositionPixels());
            vertexParticleFX.Parameters["WindowWide"].SetValue(theRenderer.fWindowXSize);
            vertexParticleFX.Parameters["WindowTall"].SetValue(theRenderer.fWindowYSize);

            // Set the particle vertex buffer and vertex declaration.
            gDevice.BlendState = settings.BlendState;
            // Particles are depth-tested but do not write depth.
            gDevice.DepthStencilState = DepthStencilState.DepthRead;

            gDevice.SetVertexBuffer(vertexBuffer);
            gDevice.Indices = indexBuffer;

            foreach (EffectPass pass in vertexParticleFX.CurrentTechnique.Passes)
            {
                pass.Apply();

                // If the active particle range wraps past the end of the queue back to the start, we must split them over two draw calls.
                if (firstActiveParticle < firstFreeParticle)
                {
                    // The arguments are base vertex, first vertex, vertex count, first index and
                    // triangle count. With active 10 and free 14, this draws vertices 40-55 from
                    // index 60 as 8 triangles. When the two indices are equal, nothing is drawn.
                    gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                        0, firstActiveParticle * 4, 
                                                        (firstFreeParticle - firstActiveParticle) * 4,
                                                        firstActiveParticle * 6,
                                                        (firstFreeParticle - firstActiveParticle) * 2);
                }
                else if (firstActiveParticle > firstFreeParticle)
                {
                    gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 
                                                        firstActiveParticle * 4,
                                                        (settings.MaxParticles - firstActiveParticle) * 4,
                                                        firstActiveParticle * 6,
                                                        (settings.MaxParticles - firstActiveParticle) * 2);

                    if (firstFreeParticle > 0)
                    {
                        gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                                            firstFreeParticle * 4, 0,
                                                            firstFreeParticle * 2);
                    }
                }
            }

            // Put back the Default depth state and AlphaBlend, which later drawing is left with.
            gDevice.DepthStencilState = DepthStencilState.Default;
            gDevice.BlendState = BlendState.AlphaBlend;

            // Counts Draw calls. Retired particles are aged in these units, not in seconds.
            drawCounter++;
        }

        /// <summary>
        /// Particles leave the active range in creation order, so the loop stops at the first one
        /// still alive. It stops at firstNewParticle, so particles not yet uploaded are never
        /// retired.
        /// </summary>
        void RetireActiveParticles()
        {
            // RemoveMeFromGame sets settings to null.
            if (settings == null)
                return;

            float particleDuration = settings.MaxLifetime;

            while (firstActiveParticle != firstNewParticle)
            {
                float particleAge = currentTime - particleVerts[firstActiveParticle * 4].creationTime;

                if (particleAge < particleDuration)
                    break;

                // The first vertex's creationTime is reused to hold the Draw count at retirement.
                // FreeRetiredParticles reads it back, and AddParticle overwrites it when the slot
                // is reused.
                particleVerts[firstActiveParticle * 4].creationTime = drawCounter;

                firstActiveParticle++;

                if (firstActiveParticle >= settings.MaxParticles)
                    firstActiveParticle = 0;
            }
        }

        /// <summary>
        /// Returns retired slots to the free range only after three Draw calls, so NoOverwrite
        /// uploads do not touch vertices that earlier draws may still be reading.
        /// </summary>
        void FreeRetiredParticles()
        {
            // RemoveMeFromGame sets settings and particleVerts to null.
            if (settings == null || particleVerts == null)
                return;

            while (firstRetiredParticle != firstActiveParticle)
            {
                int age = drawCounter - (int)particleVerts[firstRetiredParticle * 4].creationTime;

                // Retired particles are only freed once they have been out of use for 3 Draw() calls.
                if (age < 3)
                    break;

                firstRetiredParticle++;

                if (firstRetiredParticle >= settings.MaxParticles)
                    firstRetiredParticle = 0;
            }
        }

        #region Particle initial randomization
        /// <summary>
        /// Per-particle random values, shared by a quad's four vertices. Random.Next(255) yields
        /// 0-254, so no channel reaches 255. Subclasses can override this to shape the values.
        /// </summary>
        public virtual Color GenerateParticleRandomValues(Random random)
        {
            return new Color ((byte)random.Next(255),
                              (byte)random.Next(255),
                              (byte)random.Next(255),
                              (byte)random.Next(255));
        }

        /// <summary>
        /// Separate code path for creating particles. Adds a new particle to the vertices queue
        /// </summary>
        public void AddParticle(Vector2 position, Vector2 velocity)
        {
            Random random = theGame.rand;

            // are we disabling velocity ourselves and using it for a position?
            if (ignoreEmitterVelocity)
                velocity = Vector2.Zero;

            // Position arrives in tiles, while the scatter below is in pixels.
            position *= dmUtilities.PIXELSPERTILE;

            float originScatterRange = settings.XOriginScatter.Y - settings.XOriginScatter.X;
            // The offset is uniform in [XOriginScatter.X, XOriginScatter.Y), with X as the low end
            // and Y as the high end.
            position.X += settings.XOriginScatter.X + (float)random.NextDouble() * originScatterRange;

            originScatterRange = settings.YOriginScatter.Y - settings.YOriginScatter.X;
            position.Y += settings.YOriginScatter.X + (float)random.NextDouble() * originScatterRange;

            // Figure out where in the circular queue to allocate the new particle.
            int nextFreeParticle = firstFreeParticle + 1;

            if (nextFreeParticle >= settings.MaxParticles)
                nextFreeParticle = 0;

            // If there are no free particles, we just have to give up.
            if (nextFreeParticle == firstRetiredParticle)
                return;

            // Adjust the input velocity based on how much
            // this particle system wants to be affected by it.
            velocity *= settings.EmitterVelocitySensitivity;

            // Add in some random amount of horizontal velocity.
            velocity.X += MathHelper.Lerp(settings.MinHorizontalVelocity,
                                          settings.MaxHorizontalVelocity,
                                          (float)random.NextDouble());

            // Add in some random amount of vertical velocity.
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity,
                                          settings.MaxVerticalVelocity,
                                          (float)random.NextDouble());

            Color customColor = GenerateParticleRandomValues(random);

            for (int i = 0; i < 4; i++)
            {
                // All four vertices get identical data, and only Corner, set in Initialize, tells
                // them apart.
                particleVerts[firstFreeParticle * 4 + i].pos = new Vector3(position, 0);
                particleVerts[firstFreeParticle * 4 + i].velocity = new Vector3(velocity, 0);

                particleVerts[firstFreeParticle * 4 + i].randomValues = customColor;

                particleVerts[firstFreeParticle * 4 + i].creationTime = currentTime;
            }

            // The slot joins the new range here, and the next Draw uploads it.
            firstFreeParticle = nextFreeParticle;
        }
        #endregion

        #region Public functions

        public void Update(float frameTime)
        {
            currentTime += frameTime;

            // Retiring runs before freeing. Slots retired now are stamped with the current draw
            // count and still wait three Draw calls.
            RetireActiveParticles();
            FreeRetiredParticles();

            // If we let our timer go on increasing for ever, it would eventually
            // run out of floating point precision, at which point the particles
            // would render incorrectly. An easy way to prevent this is to notice
            // that the time value doesn't matter when no particles are being drawn.
            if (firstActiveParticle == firstFreeParticle)
                currentTime = 0;

            // No retirement stamps are pending, so restarting the draw count cannot make any age
            // wrong.
            if (firstRetiredParticle == firstActiveParticle)
                drawCounter = 0;
        }
        #endregion
    }
}
