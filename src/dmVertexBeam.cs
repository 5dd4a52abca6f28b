/*
 * Draws a textured, additively blended beam as one screen-space quad between two world points, or
 * as a turning cone when expanding mode is on. Each Update advances the lifespan, picks a width
 * with the pulse or shrink rule, rebuilds the four corners in pixels, uploads them to a dynamic
 * buffer and fades vertex colors after fadeAfter. DrawActor then renders the buffer as a
 * two-triangle strip. Initialize must run first, since it creates the vertex array, buffer and
 * device references the rest uses. Once lifespan passes maxLifespan the beam removes itself, and
 * later updates do nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    /// <summary>
    /// Vertex layout whose declaration offsets follow the field order: position fills bytes 0 to
    /// 11, the texture coordinate starts at 12 after three floats, and the color starts at 20 after
    /// two more, for 24 bytes per vertex.
    /// </summary>
    public struct dmVertexPosText
    {
        // this is how we add tex coords and color data
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
         new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
         new VertexElement( 12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
         new VertexElement( 20, VertexElementFormat.Color, VertexElementUsage.Color, 0 )
         );

        /// <summary>
        /// Field order must stay pos, tex, color to match offsets 0, 12 and 20 in the declaration.
        /// </summary>
        public Vector3 pos;
        public Vector2 tex;
        public Color color;

        public dmVertexPosText( Vector3 p, Vector2 tx, Color c )
        {
            pos = p;
            tex = tx;
            color = c;
        }
    }

    public class dmVertex_QuadBeam : dmUpdateActor
    {
        /// <summary>
        /// Only one quad is kept, so the vertex array holds maxParticles * 4 = 4 corners.
        /// </summary>
        private int maxParticles = 1;
        private dmVertexPosText[] particleVerts;
        private DynamicVertexBuffer vertexBuffer;
        private short[] indices;
        private dmGame theGame;
        private wg2DRenderer theRenderer;
        private GraphicsDevice gDevice;

        /// <summary>
        /// Corner texture coordinates; ConvertScreenVectorsToIndices assigns them so U runs across
        /// the beam and V runs from origin (0) to destination (1).
        /// </summary>
        private Vector2 textureUpperLeft = new Vector2( 0f, 0f );
        private Vector2 textureUpperRight = new Vector2( 1f, 0f );
        private Vector2 textureLowerLeft = new Vector2( 0f, 1f );
        private Vector2 textureLowerRight = new Vector2( 1f, 1f );

        /// <summary>
        /// Lifespan grows by theGame.frameDeltaTime each Update and the beam is removed once it
        /// passes maxLifespan; fadeAfter marks when color fading and the shrink_during_fade shrink
        /// begin, and a fadeAfter of 0 turns color fading off.
        /// </summary>
        public float maxLifespan = 0f;
        public float lifespan = 0f;
        public float fadeAfter = 0f;

        protected bool ignoreEmitterVelocity;

        /// <summary>
        /// World positions, converted to screen pixels on each update; worldDestination is read
        /// only when expanding mode is off.
        /// </summary>
        public Vector2 worldOrigin = Vector2.Zero;
        public Vector2 worldDestination = Vector2.Zero;

        /// <summary>
        /// Beam widths in pixels; the pulse and shrink rules overwrite both, and expanding mode
        /// sets iWidthAtDestination and builds both ends from it.
        /// </summary>
        public int iWidthAtOrigin;
        public int iWidthAtDestination;

        /// <summary>
        /// In normal mode this is recomputed from origin to destination each update; in expanding
        /// mode it is turned from its previous value, so it must start as a nonzero vector.
        /// </summary>
        public Vector2 vRayDirection = Vector2.Zero;
        public float fRayDistance = 0f;
        public float fRayWidthInDegrees = 0f;

        public bool bUseExpandingTurningRayValues = false;

        /// <summary>
        /// Each expanding-mode update turns vRayDirection by frameDeltaTime times this value.
        /// </summary>
        public float fRotRadsPerSecond = 0f;

        public Texture2D texture = null;
        public Color beamColor;

        public bool bSuspendWhileNotFading = false;

        // pulse update data
        private float fPulseTimer = 0f;
        private int iMinSizeVar = 0;
        private int iMaxSizeVar = 0;
        /// <summary>
        /// Max minus min, set by SetSpecialUpdateType; for example min 4 and max 12 give 8.
        /// </summary>
        private int iSizeVarDelta = 0; // calc

        private QuadBeamUpdateType updateType = QuadBeamUpdateType.pulse;

        /////////////// Public Methods ///////////////
        virtual public void Initialize()
        {
            // These cached references are needed by Update and DrawActor, so Initialize must be
            // called before either.
            this.theGame = dmUtilities.theGame;
            this.theRenderer = theGame.theRenderer;
            this.gDevice = theGame.GraphicsDevice;

            this.particleVerts = new dmVertexPosText[maxParticles * 4];
            // Placeholder unit-square corners in white; the first Update replaces positions and
            // texture coordinates.
            this.particleVerts[0] = new dmVertexPosText( new Vector3( -1, 1, 0 ), textureLowerLeft, Color.White );
            this.particleVerts[1] = new dmVertexPosText( new Vector3( 1, 1, 0 ), textureLowerRight, Color.White );
            this.particleVerts[2] = new dmVertexPosText( new Vector3( -1, -1, 0 ), textureUpperLeft, Color.White );
            this.particleVerts[3] = new dmVertexPosText( new Vector3( 1, -1, 0 ), textureUpperRight, Color.White );

            // Write-only dynamic buffer sized for exactly four vertices and refilled by
            // ConvertScreenVectorsToIndices on each update.
            this.vertexBuffer = new DynamicVertexBuffer( gDevice, dmVertexPosText.VertexDeclaration, 4, BufferUsage.WriteOnly );
            vertexBuffer.SetData( particleVerts );

            this.indices = new short[4];
            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            indices[3] = 3;

            this.bDontSave = true;
        }

        /// <summary>
        /// fPulseTime is read only by the pulse rule, while the width range feeds both UpdatePulse
        /// and UpdateFade.
        /// </summary>
        public void SetSpecialUpdateType( int minPx, int maxPx, QuadBeamUpdateType _type, float fPulseTime )
        {
            iMaxSizeVar = maxPx;
            iMinSizeVar = minPx;
            this.fPulseTimer = fPulseTime;
            iSizeVarDelta = this.iMaxSizeVar - this.iMinSizeVar;
            updateType = _type;
        }

        /////////////// Overrides ///////////////
        public override void RemoveMeFromGame( dmGame theGame )
        {
            base.RemoveMeFromGame( theGame );
            // With bRemove set, later Update calls return at once, so UpdateVertexPositions never
            // writes into the vertex array nulled on the next line.
            bRemove = true;
            particleVerts = null;

        }


        public override void DrawActor( dmGame theGame, wg2DRenderer theRenderer )
        {
            // draw 
            theRenderer.quadLaserEffect.Texture = this.texture;
            // Under additive blending, darker vertex colors add less light, so fading the colors
            // toward black fades the beam out; depth is read but not written.
            gDevice.BlendState = BlendState.Additive;
            gDevice.DepthStencilState = DepthStencilState.DepthRead;

            foreach ( EffectPass pass in theRenderer.quadLaserEffect.CurrentTechnique.Passes )
            {
                pass.Apply();

                gDevice.SetVertexBuffer( vertexBuffer );
                // Four vertices as a triangle strip make two triangles, corners 0,1,2 and 1,2,3.
                gDevice.DrawPrimitives( PrimitiveType.TriangleStrip, 0, 2 );
            }

            gDevice.DepthStencilState = DepthStencilState.Default;
            gDevice.BlendState = BlendState.AlphaBlend;
        }

        /////////////// Protected Methods ///////////////

        // use this to influence a particle
        virtual public Color GenerateParticleRandomValues( Random random )
        {
            // Each channel, alpha included, gets its own value from random.Next(255), which ranges
            // from 0 to 254.
            Color c = new Color( (byte)random.Next( 255 ), (byte)random.Next( 255 ), (byte)random.Next( 255 ), (byte)random.Next( 255 ) );
            return c;
        }

        /////////////// Update Methods ///////////////
        public override void Update( dmGame theGame )
        {
            // if flagged for death don't do anything
            if ( bRemove )
            {
                return;
            }

            // increment particle lifespan
            lifespan += (float)theGame.frameDeltaTime;

            // The width is chosen before the corners are built because UpdateVertexPositions reads
            // iWidthAtOrigin and iWidthAtDestination.
            if ( updateType == QuadBeamUpdateType.pulse )
            {
                UpdatePulse();
            }
            else if ( updateType == QuadBeamUpdateType.shrink_linear || updateType == QuadBeamUpdateType.shrink_during_fade )
            {
                UpdateFade();
            }

            UpdateVertexPositions();
            UpdateVertexColors();

            // suspend game if fading
            if ( bSuspendWhileNotFading && lifespan < fadeAfter )
            {
                // Recomputed on every update, so the flag drops back to false once lifespan
                // reaches fadeAfter.
                bSuspendGameWhileExists = true;
            }
            else
            {
                bSuspendGameWhileExists = false;
            }

            // destroy if beyond lifetime
            if ( lifespan > maxLifespan )
            {
                RemoveMeFromGame( theGame );
            }
        }

        /// <summary>
        /// Width goes from max down to min: shrink_linear over the whole lifespan,
        /// shrink_during_fade held at full size until fadeAfter and then linear to min at
        /// maxLifespan. For example, shrink_linear with maxLifespan 2 and lifespan 0.5 gives 0.75;
        /// with min 4 and delta 8 the width is 4 + 6 = 10.
        /// </summary>
        private void UpdateFade()
        {
            float fProportionBeforeDeletion = 1f;
            if ( updateType == QuadBeamUpdateType.shrink_during_fade )
            {
                if ( lifespan > fadeAfter )
                {
                    fProportionBeforeDeletion = 1 - ( ( lifespan - fadeAfter ) / ( maxLifespan - fadeAfter ) );
                }
            }
            else
            {
                fProportionBeforeDeletion = 1 - ( lifespan / maxLifespan );
            }

            int iActualSizeDifference = this.iMinSizeVar + ( (int)( fProportionBeforeDeletion * iSizeVarDelta ) );



            this.iWidthAtDestination = iActualSizeDifference;
            this.iWidthAtOrigin = iActualSizeDifference;
        }

        /// <summary>
        /// Width follows a sine with a period of fPulseTimer seconds of total game time, 6.28 being
        /// about one full turn in radians; for the roughly two thirds of each cycle where the sine
        /// is below 0.5, the width rests at the minimum.
        /// </summary>
        private void UpdatePulse()
        {
            // get time of pulse
            float fPulseProportion = (float)Math.Sin( ( theGame.dTotalGameSeconds / fPulseTimer ) * 6.28 );

            if ( fPulseProportion < 0.5f )
            {
                this.iWidthAtDestination = this.iMinSizeVar;
                this.iWidthAtOrigin = this.iMinSizeVar;
            }
            else
            {
                // Maps a sine of 0.5 to 1 onto 0 to 1; a sine of 0.75 gives 0.5, so min 4 and
                // delta 8 give width 8, and the peak gives 12.
                float fActualPulse = ( fPulseProportion - 0.5f ) * 2f;
                int iActualSizeDifference = this.iMinSizeVar + ( (int)( fActualPulse * iSizeVarDelta ) );

                this.iWidthAtDestination = iActualSizeDifference;
                this.iWidthAtOrigin = iActualSizeDifference;
            }
        }



        private void UpdateVertexColors()
        {
            // Colors are touched here only when fadeAfter is nonzero; otherwise they stay as
            // SetColor or Initialize left them.
            if ( fadeAfter != 0 )
            {
                // Fraction of the fade window passed, clamped to 0 to 1. For example, fadeAfter 1,
                // maxLifespan 2 and lifespan 1.5 give 0.5, halving every channel of beamColor;
                // before fadeAfter it clamps to 0 and the full color is used.
                float fPercentageToBlack = ( lifespan - fadeAfter ) / ( maxLifespan - fadeAfter );

                if ( fPercentageToBlack > 1f )
                {
                    fPercentageToBlack = 1f;
                }

                if ( fPercentageToBlack < 0f )
                {
                    fPercentageToBlack = 0f;
                }

                float fMixColor = 1f - fPercentageToBlack;

                for ( int i = 0; i < 4; i++ )
                {
                    Color c;
                    c = new Color();

                    c.R = (byte)( beamColor.R * fMixColor );
                    c.G = (byte)( beamColor.G * fMixColor );
                    c.B = (byte)( beamColor.B * fMixColor );
                    c.A = (byte)( beamColor.A * fMixColor );

                    particleVerts[i].color = c;
                }
            }
        }

        private void UpdateVertexPositions()
        {
            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer theRenderer = theGame.theRenderer;

            // All corner math is done in screen pixels, so the origin is converted first.
            Vector2 vPX_Origin = theRenderer.GetScreenSpaceFromWorldLocation( this.worldOrigin );

            // get the other vertices
            Vector2 vPX_Destination = Vector2.Zero;

            Vector2 vPX_TopRay = Vector2.Zero;
            Vector2 vPX_BottomRay = Vector2.Zero;

            Vector2 vTopOrigin = Vector2.Zero;
            Vector2 vBottomOrigin = Vector2.Zero;


            Vector2 vTopDestination = Vector2.Zero;
            Vector2 vBottomDestination = Vector2.Zero;

            if ( !bUseExpandingTurningRayValues )
            {
                vPX_Destination = theRenderer.GetScreenSpaceFromWorldLocation( this.worldDestination );

                this.vRayDirection = vPX_Destination - vPX_Origin;
                this.vRayDirection.Normalize();


                // Perpendiculars on each side of the ray; 10.990001 minus 6.28 is 4.71, the same
                // three-quarter turn the other branch uses.
                vPX_TopRay = dmUtilities.RotateVector( this.vRayDirection, 1.57f ); // 90 degrees
                vPX_BottomRay = dmUtilities.RotateVector( this.vRayDirection, 10.990001f ); // -90 degrees


                // generate vertices based on rays
                vTopOrigin = vPX_Origin + ( vPX_TopRay * (float)( this.iWidthAtOrigin / 2 ) );
                vBottomOrigin = vPX_Origin + ( vPX_BottomRay * (float)( this.iWidthAtOrigin / 2 ) );

                // iWidth / 2 is integer division, so a width of 5 puts each edge 2 pixels from the
                // center line.
                vTopDestination = vPX_Destination + ( vPX_TopRay * (float)( this.iWidthAtDestination / 2 ) );
                vBottomDestination = vPX_Destination + ( vPX_BottomRay * (float)( this.iWidthAtDestination / 2 ) );
            }
            else // expand and turn version
            {
                // Turns the previous direction by rate times frame time, so the cone sweeps around
                // the origin; normalizing keeps its length at 1.
                this.vRayDirection = dmUtilities.RotateVector( vRayDirection, (float)theGame.frameDeltaTime * fRotRadsPerSecond );
                this.vRayDirection.Normalize();

                vPX_TopRay = dmUtilities.RotateVector( this.vRayDirection, 1.57f ); // 90 degrees
                vPX_BottomRay = dmUtilities.RotateVector( this.vRayDirection, 4.71f ); // -90 degrees

                // generate vertices based on rays
                vTopOrigin = vPX_Origin + ( vPX_TopRay * (float)( this.iWidthAtOrigin / 2 ) );
                vBottomOrigin = vPX_Origin + ( vPX_BottomRay * (float)( this.iWidthAtOrigin / 2 ) );

                // Degrees to radians with 6.28 per turn, so 90 gives 1.57; each far corner then
                // lies fRayDistance * 64 pixels from an origin corner, along the ray turned by
                // half that angle.
                float fActualRayWidth = ( ( ( this.fRayWidthInDegrees ) / 360f ) * 6.28f );

                // calculate width needed to hit target rect with beam
                vBottomDestination = vTopOrigin + dmUtilities.RotateVector( vRayDirection, fActualRayWidth * -0.5f ) * ( this.fRayDistance * 64 );
                vTopDestination = vBottomOrigin + dmUtilities.RotateVector( vRayDirection, fActualRayWidth * 0.5f ) * ( this.fRayDistance * 64 );

                // The far-end width is the distance between the two far corners, so a wider angle
                // or longer ray widens the beam.
                this.iWidthAtDestination = (int)(vTopDestination - vBottomDestination).Length();

                // The origin corners are rebuilt with the far-end width, so in this mode both ends
                // share that width.
                vTopOrigin = vPX_Origin + ( vPX_TopRay * (float)( this.iWidthAtDestination / 2 ) );
                vBottomOrigin = vPX_Origin + ( vPX_BottomRay * (float)( this.iWidthAtDestination / 2 ) );
            }

            // The order top-origin, bottom-origin, top-destination, bottom-destination is what the
            // triangle strip needs to form one quad.
            ConvertScreenVectorsToIndices( vTopOrigin, vBottomOrigin, vTopDestination, vBottomDestination );

            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            indices[3] = 3;
        }

        /// <summary>
        /// Changes only the in-memory vertices, which reach the buffer at the next upload; when
        /// fadeAfter is nonzero, UpdateVertexColors overwrites these colors on each update.
        /// </summary>
        public void SetColor( Color c )
        {
            for ( int i = 0; i < 4; i++ )
            {
                particleVerts[i].color = c;
            }
        }

        /// <summary>
        /// Writes the four corners, resets their texture coordinates and uploads the whole array to
        /// the dynamic buffer.
        /// </summary>
        public void ConvertScreenVectorsToIndices( Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3 )
        {
            this.particleVerts[0].pos = ConvertScreenSpacePXToScreenSpaceVertexPos( v0 );
            this.particleVerts[0].tex = textureUpperLeft;
            this.particleVerts[1].pos = ConvertScreenSpacePXToScreenSpaceVertexPos( v1 );
            this.particleVerts[1].tex = textureUpperRight;
            this.particleVerts[2].pos = ConvertScreenSpacePXToScreenSpaceVertexPos( v2 );
            this.particleVerts[2].tex = textureLowerLeft;
            this.particleVerts[3].pos = ConvertScreenSpacePXToScreenSpaceVertexPos( v3 );
            this.particleVerts[3].tex = textureLowerRight;

            vertexBuffer.SetData( particleVerts );
        }

        /// <summary>
        /// Keeps pixel x and y as they are and sets z to 0; no projection happens here.
        /// </summary>
        private Vector3 ConvertScreenSpacePXToScreenSpaceVertexPos( Vector2 ssVec )
        {
            return new Vector3( ssVec, 0 );
        }
    }
}
