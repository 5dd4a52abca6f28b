using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmBouncyDebris : dmUpdateActor
    {
        public Vector3 vWorldBounceLocation;
        public Vector3 vBounceDirection;
        public float fBounceImpetus;
        public bool bActive;
        public float fFadeoutTimer;
        public bool bInFadeMode;
        public int iNumBounces;

        public void SetWorldLocAndImpetus( Vector3 vWorldLoc, float fSpeed, Vector3 vDir )
        {
            bActive = true;
            vWorldBounceLocation = vWorldLoc;
            vBounceDirection = vDir;
            fBounceImpetus = fSpeed;
            Location = new LocValue( (int)vWorldLoc.X, (int)vWorldLoc.Y );

            // Visual randomization:
            sprite.xLoc += (int)((dmUtilities.RollDice("1d4")-1)*16);
        }

        public override void Update( dmGame theGame )
        {
            base.Update( theGame );

            if ( bActive == false )
            {
                return;
            }

            if ( bInFadeMode )
            {
                fFadeoutTimer += (float)theGame.frameDeltaTime;

                if ( fFadeoutTimer > 3.0f )
                {
                    RemoveMeFromGame( theGame );
                }

                return;
            }

            vWorldBounceLocation += (vBounceDirection * fBounceImpetus) * (float)theGame.frameDeltaTime;
            float elasticityFactor = .5f;

            if ( fBounceImpetus <= .1f )
            {
                bInFadeMode = true;
                return;
            }

            // Check for the floor.
            if ( vWorldBounceLocation.Z <= 0 )
            {
                vWorldBounceLocation.Z = 0;

                // Reverse Z velocity, lose huge elasticity for floor hit.
                vBounceDirection.Z *= -1;

                fBounceImpetus *= elasticityFactor;
            }

            // X and Y make up a world-based wall collision detection
            LocValue oldLoc = Location;
            LocValue potentialMove = new LocValue( (int)vWorldBounceLocation.X, (int)vWorldBounceLocation.Y );

            if ( potentialMove != oldLoc )
            {
                // Hit a tile boundary

                wgWorldData wd = theGame.theCurrentLevel;
                WorldTile potentialTile = wd.GetTile( potentialMove );

                // Kill ourselves if we hit a clipping tile.
                if ( potentialTile == null || potentialTile.bClipped )
                {
                    RemoveMeFromGame( theGame );
                    return;
                }

                // Don't move into wall tiles.
                if ( potentialTile.IsWall() )
                {
                    if ( potentialMove.X != oldLoc.X )
                    {
                        // flip xvelocity
                        vBounceDirection.X *= -1;
                    }

                    if ( potentialMove.Y != oldLoc.Y )
                    {
                        // flip yvelocity
                        vBounceDirection.Y *= -1;
                    }

                    potentialMove = Location;

                    // Lose a bunch of elasticity on wall hit (but maybe not as much as floor?)
                    fBounceImpetus *= elasticityFactor;

                    ++iNumBounces;
                    if ( iNumBounces >= 5 )
                    {
                        bInFadeMode = true;
                        return;
                    }
                }
                else
                {
                    // Move me back onto whatever tile I'm in.
                    WorldTile put_me_on_this_tile = wd.GetTile( oldLoc );
                    put_me_on_this_tile.RemoveObjectFromContainedList( this );

                    potentialTile.AddObjectToContainedList( this );
                }
            }

            Location = potentialMove;

            vBounceDirection.Z -= (4.5f * (float)theGame.frameDeltaTime);
        }

        public override void DrawActor( dmGame theGame, wg2DRenderer theRenderer )
        {
            // Dim the color as your getting closer to fade out
            Color thisColor = Color.White;
            thisColor *= ( ( 3.0f - fFadeoutTimer ) / 3.0f );

            // Copy since I don't want to modify manager's version.
            dmSprite mySprite = sprite;

            // Draw a shadow first
            mySprite.yLoc += 16;
            theRenderer.DrawSpriteToGameCoordinates( mySprite, vWorldBounceLocation.X, vWorldBounceLocation.Y, 16, 16, false, thisColor);

            // Then draw the thing itself.
            mySprite.yLoc -= 16;
            theRenderer.DrawSpriteToGameCoordinates( mySprite, vWorldBounceLocation.X, vWorldBounceLocation.Y - vWorldBounceLocation.Z * .5f, 16, 16, false, thisColor);
        }

        public override void RemoveMeFromGame( dmGame theGame )
        {
            if ( theGame.theCurrentLevel != null )
            {
                WorldTile wt = theGame.theCurrentLevel.GetTile( this.Location );
                if ( wt != null )
                {
                    // Just don't process updates on mystawergables.
                    wt.RemoveObjectFromContainedList( this );
                }
            }

            bActive = false;

            base.RemoveMeFromGame( theGame );
        }

    }
}
