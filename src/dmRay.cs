/*
 * Traces a bouncing ray across the current level's tiles for aiming and drawing.
 * CalculateTilesInRay walks straight segments with GetTilesInRay, reflecting the direction at
 * walls up to a bounce limit while spending a shared tile budget. It records each segment's end
 * point in targetingDrawPoints and caches the result by origin and destination. The guide drawing
 * and CreateQuadsAlongRay turn those points into beams. quadTargetingBeams tracks the beams so
 * that the next calculation or ClearTargetingQuads can remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmRay : dmObject
    {
        /// <summary>
        /// Tile ids from the last calculation. They are returned unchanged while the origin and
        /// destination stay the same.
        /// </summary>
        public List<int> tilesInRay;
        public int iMaxBounces;
        public string strRayHandle;
        LocValue rayOrigin;
        LocValue rayDest;
        /// <summary>
        /// Segment end points in tile space, offset by 0.5 to sit at tile centres. Slot 0 is the
        /// origin, and an unfilled slot stays Vector2.Zero, which ends the drawing loops.
        /// </summary>
        Vector2[] targetingDrawPoints;
        /// <summary>
        /// Next free slot in targetingDrawPoints; targetingDrawMax is the array's length.
        /// </summary>
        int targetingDrawIndex;
        int targetingDrawMax;
        public List<dmVertex_QuadBeam> quadTargetingBeams;

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            //call the root class
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(System.Xml.XmlWriter writer)
        {
            // Only an empty element is written; none of the ray's computed state is saved.
            writer.WriteStartElement("dmRay"); // open entity

            writer.WriteEndElement(); //close dmRay

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmRay")
            {
                // In here, we're already inside the dmRay tag. Read the whole thing.
                reader.Read();

                reader.ReadEndElement(); //read end of dmRay
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Builds a new list and a new array, so this ray shares neither with other. The beams and
        /// strRayHandle are not copied. other must already have draw points.
        /// </summary>
        public void CopyFrom(dmRay other)
        {
            tilesInRay = new List<int>();
            tilesInRay.AddAllItemsFrom(other.tilesInRay);
            iMaxBounces = other.iMaxBounces;
            rayOrigin = other.rayOrigin;
            rayDest = other.rayDest;
            targetingDrawIndex = other.targetingDrawIndex;
            targetingDrawMax = other.targetingDrawMax;
            targetingDrawPoints = new Vector2[targetingDrawMax];
            for (int i = 0; i < other.targetingDrawMax; i++) //copy in all points, even empty ones
            {
                targetingDrawPoints[i] = other.targetingDrawPoints[i];
            }
        }

        public List<int> CalculateTilesInRay(LocValue origin, LocValue dest, int maxDistance, int _iMaxBounces, bool bOnlyStopForWalls, bool drawGuideTarget)
        {
            // This check runs before the old beams are cleared. Repeating the same endpoints
            // therefore keeps the existing beams, and drawGuideTarget is ignored.
            if (rayOrigin == origin && rayDest == dest) //early bail out - don't re-calculate if we're just drawing
            {
                return this.tilesInRay;
            }

            rayOrigin = origin;
            rayDest = dest;

            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            List<int> tilesInRay = new List<int>();

            // Old beams are forced to the end of their life and removed before any new ones are
            // made.
            if (quadTargetingBeams != null)
            {
                foreach(dmVertex_QuadBeam beam in quadTargetingBeams)
                {
                    beam.lifespan = beam.maxLifespan;
                    beam.RemoveMeFromGame(theGame);
                }
            }
            quadTargetingBeams = new List<dmVertex_QuadBeam>();

            // A target at the caster's feet gives a single tile. The method returns before the
            // draw points are rebuilt.
            if (origin == dest) //ie throwing it at my feet
            {
                tilesInRay.Add(theLevel.GetTile(origin).iTileID); //just use the origin tile (which equals the dest tile)
                this.tilesInRay = new List<int>();
                this.tilesInRay.AddAllItemsFrom(tilesInRay);
                return tilesInRay;
            }

            // One slot for the origin plus one per segment. With 2 bounces there are up to 3
            // segments, so 4 slots.
            targetingDrawMax = _iMaxBounces + 2;
            targetingDrawPoints = new Vector2[targetingDrawMax];
            targetingDrawIndex = 1; //we start with an empty origin as we don't know it yet

            Vector2 fDirectionFloat = (Vector2)(dest - origin);
            // origin differs from dest here, so the vector has a length to normalize.
            fDirectionFloat.Normalize();
            Vector2 blockedLoc = new Vector2();
            Vector2 lastGoodLoc = new Vector2();

            Vector2 fNextOriginFloat = (Vector2)origin;
            // Starts at the tile centre: tile (4,7) becomes (4.5,7.5).
            fNextOriginFloat.X += 0.5f;
            fNextOriginFloat.Y += 0.5f;
            targetingDrawPoints[0] = fNextOriginFloat; // origin;

            // Stops after _iMaxBounces+1 segments or when the budget runs out. A range of 10 whose
            // first segment covers 6 tiles leaves 4 for the next.
            for (int iNumBounces = 0; iNumBounces <= _iMaxBounces && maxDistance > 0; iNumBounces++)
            {
                List<int> tilesInSubPiece = GetTilesInRay(fNextOriginFloat, fDirectionFloat, maxDistance, ref blockedLoc, ref lastGoodLoc);
                maxDistance -= tilesInSubPiece.Count;
                targetingDrawPoints[targetingDrawIndex] = lastGoodLoc;
                targetingDrawIndex++;
                // A segment that ended at an obstacle leaves blockedLoc non-zero. The next segment
                // then starts from lastGoodLoc, the last point before the obstacle.
                if (blockedLoc != Vector2.Zero)
                {
                    fNextOriginFloat = lastGoodLoc;

                    WorldTile blockedTile = theLevel.GetTile((LocValue)lastGoodLoc);
                    if (blockedTile != null)
                    {
                        // Probes 0.2 beyond the last good point along x only, and again along y
                        // only, to find which axis hit the obstacle. A blocked x probe flips X and
                        // a blocked y probe flips Y.
                        WorldTile forward = theLevel.GetTile((int)(lastGoodLoc.X+(fDirectionFloat.X > 0 ? 0.2f : -0.2f)), (int)lastGoodLoc.Y);
                        WorldTile backward = theLevel.GetTile((int)lastGoodLoc.X, (int)(lastGoodLoc.Y+(fDirectionFloat.Y > 0 ? 0.2f : -0.2f)));

                        Boolean fBlocked = IsBlocked(forward, bOnlyStopForWalls);
                        Boolean bBlocked = IsBlocked(backward, bOnlyStopForWalls);

                        if (bBlocked == fBlocked)
                        {
                            //edge case (corner hit): just continue along forward vector
                            fDirectionFloat *= 1.0f;
                        }
                        else if (fBlocked)
                        {
                            //forward from target is blocked, but backward isn't: reflect on x
                            fDirectionFloat.X = fDirectionFloat.X * -1;
                        }
                        else
                        {
                            //backward is blocked, but forward isn't: reflect on y
                            fDirectionFloat.Y = fDirectionFloat.Y * -1;
                        }
                    }
                }
                // Tiles are de-duplicated only within a segment, so a tile crossed by two segments
                // appears twice.
                tilesInRay.AddAllItemsFrom(tilesInSubPiece);
            }

            if (drawGuideTarget)
            {
                // Draws one pulsing red beam between each pair of consecutive points, stopping at
                // the first unfilled slot.
                for (int i = 0; i < targetingDrawMax - 1; i++)
                {
                    if (targetingDrawPoints[i + 1] == Vector2.Zero)
                        break;

                    dmVertex_QuadBeam hurr = theGame.theRenderer.CreateVFXBeam(targetingDrawPoints[i], targetingDrawPoints[i + 1], 500, 4, Color.Red, false);
                    hurr.SetSpecialUpdateType(8,20, QuadBeamUpdateType.pulse, 0.75f);
                    quadTargetingBeams.Add(hurr);
                }

            }

            this.tilesInRay = tilesInRay;
            return tilesInRay;
        }

        // create all the quads along a ray instead of just one
        // if a special type is given, we turn the quads to saw tooths or pulses
        public List<Vector2> CreateQuadsAlongRay(int iMinWidthPX, int iMaxWidthPX, float fLifetime, float fFadeAfter, QuadBeamUpdateType _type, float fPulseTime, Color color, Vector2 vWorldSpaceOffset, Boolean bBindToThisRay, Boolean bSuspendGame)
        {
            List<Vector2> returnlist = new List<Vector2>();
            dmGame theGame = dmUtilities.theGame;
            // A prior CalculateTilesInRay with origin ≠ dest must have filled targetingDrawPoints.
            // The returned list holds the same points without the offset.
            returnlist.Add(targetingDrawPoints[0]);
            for (int i = 0; i < targetingDrawMax - 1; i++)
            {
                if (targetingDrawPoints[i + 1] == Vector2.Zero)
                    break;

                returnlist.Add(targetingDrawPoints[i + 1]);
                dmVertex_QuadBeam hmm = theGame.theRenderer.CreateVFXBeam(targetingDrawPoints[i] + vWorldSpaceOffset, targetingDrawPoints[i + 1] + vWorldSpaceOffset, fLifetime, iMinWidthPX, color, bSuspendGame);
                hmm.fadeAfter = fFadeAfter;
                // With noner the beams keep the plain CreateVFXBeam setup; any other type makes
                // them pulse or sawtooth between the two widths.
                if(_type != QuadBeamUpdateType.noner)
                    hmm.SetSpecialUpdateType(iMinWidthPX, iMaxWidthPX, _type, fPulseTime);

                // Bound beams are removed by the next calculation or by ClearTargetingQuads.
                // Unbound beams last for fLifetime.
                if (bBindToThisRay)
                    quadTargetingBeams.Add(hmm);
            }

            return returnlist;
        }

        private Boolean IsBlocked(WorldTile checkTile, Boolean bOnlyStopForWalls)
        {
            // A missing tile, as at the map edge, counts as blocked.
            if (checkTile == null)
                return true;

            if (checkTile.IsWall())
                return true;

            // When only walls stop the ray, occupants are never checked.
            if (bOnlyStopForWalls)
                return false;

            // Any occupant that blocks line of sight or tile entry blocks the tile.
            foreach (dmActor occupant in checkTile.ContainedObjects())
            {
                if (occupant.bBlockLOS || occupant.bBlockTileEntry)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Steps along rayDir in 0.2 increments and records each tile once. It stops at a missing,
        /// clipped or wall tile, or once maxDistance tiles are collected.
        /// </summary>
        private List<int> GetTilesInRay(Vector2 fOriginFloat, Vector2 rayDir, int maxDistance, ref Vector2 blockedLoc, ref Vector2 lastGoodLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            List<int> tilesInRay = new List<int>();

            LocValue currentTile = (LocValue)fOriginFloat;
            Vector2 currentLocF = fOriginFloat;

            Boolean bBlocked = false;
            while (bBlocked == false && tilesInRay.Count < maxDistance)
            {
                WorldTile checkTile = theLevel.GetTile(currentTile);

                if (checkTile == null || checkTile.bClipped || checkTile.IsWall())
                {
                    bBlocked = true;
                    blockedLoc = currentLocF;
                    // Re-tests the loop condition, which is now false. blockedLoc is the first
                    // point found inside the blocking tile.
                    continue;
                }

                lastGoodLoc = currentLocF;

                if (tilesInRay.Contains(checkTile.iTileID) == false)
                {
                    tilesInRay.Add(checkTile.iTileID);
                }

                currentLocF += rayDir * 0.2f;
                // Keeps stepping until the point leaves the current tile, so lastGoodLoc stays
                // inside the last open tile. From x 4.5 heading +x, lastGoodLoc ends at 4.9 and
                // the point moves on to 5.1, which is tile 5.
                while (currentTile.X == (int)currentLocF.X && currentTile.Y == (int)currentLocF.Y)
                {
                    lastGoodLoc = currentLocF; //this way we don't go into the wall by mistake.
                    currentLocF += rayDir * 0.2f;
                }

                currentTile = (LocValue)(currentLocF);
            }

            return tilesInRay;
        }

        /// <summary>
        /// Removes the beams but keeps the cached tiles and endpoints, so a repeated calculation
        /// with the same endpoints draws nothing new.
        /// </summary>
        public void ClearTargetingQuads()
        {
            if (quadTargetingBeams != null)
            {
                foreach (dmVertex_QuadBeam beam in quadTargetingBeams)
                {
                    beam.lifespan = beam.maxLifespan;
                    beam.RemoveMeFromGame(dmUtilities.theGame);
                }
            }
        }


    }
}
