/*
 * Simulates and draws one world-space effect that moves by a chosen style, may carry an actor
 * along with it, and sets off follow-up work when it ends. Settings come from definition keys read
 * by BuildFromEntityDef and copied into each instance by InitFromArchetype; callers then adjust
 * the instance through Create, the Prepare methods and the Set methods. Update calls
 * LaunchParticle once, on the first frame that lifespan is non-negative, or at once when the
 * effect is drawn during its start delay. After that, each frame moves drawLoc and tests the end
 * condition. OnParticleEnd hands back any consumed actor, spawns end emitters, chains, payloads
 * and scripts, then removes the effect. Times are kept in milliseconds, and sprite pixel sizes
 * become world units by dividing by 64.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// An update actor whose world position is the fractional drawLoc rather than its tile
    /// Location. Location is only copied from drawLoc at the end of each Update, so logic that
    /// reads Location sees last frame's position until then.
    /// </summary>
    public class dmParticleEffect : dmUpdateActor
    {
        /// <summary>
        /// Time limit in milliseconds. Update ends the effect by time only when this is above zero
        /// and the end condition is PEC_Lifespan or PEC_ReachDestination.
        /// </summary>
        public double maxLifespan;
        /// <summary>
        /// Milliseconds elapsed, counted up in whole milliseconds each frame. SetStartDelay makes
        /// it negative, and the effect launches when it climbs back to zero.
        /// </summary>
        public double lifespan;
        /// <summary>
        /// Millisecond mark after which the colour fades linearly to zero at maxLifespan. Any value
        /// of -1 or below disables fading.
        /// </summary>
        public double fadeAfterThisTime;
        public ParticleEndCondition endCond;
        public ParticleMoveStyle moveStyle;
        /// <summary>
        /// Set as a direction, but LaunchParticle normalizes it and multiplies it by speed, so
        /// after launch it holds a velocity in world units per second.
        /// </summary>
        public Vector2 moveDir;
        public float speed;
        public Vector2 destination;
        /// <summary>
        /// Speed of the extra pull towards destination, used by the gravity and gather styles.
        /// pullAccel raises it every frame.
        /// </summary>
        public float pullSpeed;
        public float pullAccel;
        /// <summary>
        /// A negative value is a sentinel. LaunchParticle then replaces it with speed * 0.032.
        /// </summary>
        public float fDestinationTolerance;
        /// <summary>
        /// Half-width of the random spread applied to each axis of destination at launch; 0.5 moves
        /// the target by up to ±0.5 on both X and Y.
        /// </summary>
        public float fDestDrift;
        /// <summary>
        /// Half-width of the random start offset. Meteors use it on X only; other styles add it to
        /// vAnchorOffset and drawLoc on both axes.
        /// </summary>
        public float fOriginDrift;
        /// <summary>
        /// Half-width of a random shift of destination along a compass direction two steps round
        /// from the direction of travel.
        /// </summary>
        public float fConeValue;
        /// <summary>
        /// Raw sineperiod text. LaunchParticle turns it into sinePeriod, so the definition can hold
        /// either a float or an integer form.
        /// </summary>
        public string strSinePeriod;
        public float sinePeriod;
        public float amplitude;
        public dmActor anchorActor;
        /// <summary>
        /// Phase in the range 0..1, shared by the bob and rotate styles. A full cycle from 0 back
        /// to 0 takes sinePeriod seconds.
        /// </summary>
        public float fCurrentBobValue;
        public Vector2 vAnchorOffset;
        /// <summary>
        /// Raw rotatedistance text. It is either one number or a min/max range that LaunchParticle
        /// resolves to a random fRotateDistance.
        /// </summary>
        public string strRotateDistance;
        public float fRotateDistance;
        public float fGatherRadius;
        /// <summary>
        /// Guards LaunchParticle so Update runs it only once.
        /// </summary>
        bool bLaunched;
        /// <summary>
        /// Random spawn jitter in pixels on each axis. At launch it becomes ±spawnRange / 64 world
        /// units.
        /// </summary>
        public Vector2 spawnRange;
        public float shakeValue;
        public float screenShakeValue;
        public bool bOriginateFromEdge;
        public string animOnStart;
        /// <summary>
        /// Keeps DrawActor silent until LaunchParticle has placed the effect and sized
        /// spriteRenderRect.
        /// </summary>
        public bool bNotReadyToDraw;
        /// <summary>
        /// Actor hidden and carried by this effect. Update moves it with drawLoc, and OnParticleEnd
        /// places it at consumedActorDest.
        /// </summary>
        public dmActor consumedActor;
        public LocValue consumedActorDest;
        public double spriteRotation;
        public Vector2 drawLoc; // World coordinates which can have an exact fractional value
        public Color drawColor;
        public Color originalDrawColor;
        public bool bLockRotation;
        public bool bDrawMirrored;
        public double rotateSpeed;
        public string strInitialRotation;
        public float fSizeVariance;
        public float fSizeScale;
        /// <summary>
        /// Size of the sprite to draw, in pixels. It is set at launch from size variance or size
        /// scale, and the gather style rewrites it every frame.
        /// </summary>
        public Rectangle spriteRenderRect;
        public float fChangeSize;
        /// <summary>
        /// Random sprite variant index, picked in Create and AssignSprite and passed to the
        /// renderer when drawing.
        /// </summary>
        public int iSpriteXVariance;
        public string strSpriteName;
        public Vector2 spriteOffset;
        public bool bDrawInExploredAreaOnly;
        /// <summary>
        /// Remaining chain targets. OnParticleEnd hands this same queue object to the next effect
        /// in the chain, so each hop removes one target.
        /// </summary>
        public Queue<dmActor> chainTargetQueue;
        public bool bIsDangerTargetIcon;
        /// <summary>
        /// When set, the effect launches and is drawn right away, while its lifespan is still
        /// counting up through a negative start delay.
        /// </summary>
        public bool bDrawDuringDelay;
        /// <summary>
        /// Attack records delivered when the effect ends. The list is created on the first
        /// AddPayloadToDeliver call.
        /// </summary>
        List<dmAttackRecord> payloadList;

        /// <summary>
        /// Eight fixed slots of emitter archetype names to spawn at the end. Empty or null entries
        /// are skipped.
        /// </summary>
        protected string[] emittersOnEnd;
        /// <summary>
        /// Optional actor per slot. When it is set, the emitter spawns at that actor instead of at
        /// drawLoc.
        /// </summary>
        protected dmActor[] actorTargetsForEmittersOnEnd;
        /// <summary>
        /// Next free slot for emitters added without an explicit slot number.
        /// </summary>
        int iNumEmittersOnEnd;

        public string vfxEmitterArch;
        /// <summary>
        /// Trail emitter created at launch when vfxEmitterArch is set. It is parented to this
        /// effect and shut down when the effect ends.
        /// </summary>
        public dmVertexParticleEmitter boundVertexEmitter;
        public dmSprite vfxSprite;
        public bool bAssignSpriteToVertexEmitter;
        public bool bPassColorsToVertexEmitter;
        public Color vfxMinColor;
        public Color vfxMaxColor;
        public bool bUseVfxOnly;
        /// <summary>
        /// Set by SetExactLocation so that LaunchParticle keeps the given drawLoc instead of taking
        /// it from the anchor or from Location.
        /// </summary>
        public bool bLaunchDrawlocOverridden;

        public string strFxOnLaunch;
        public string strFxOnHitTarget;
        public string strFxOnLifeExpire;
        public string strFxLoop;

        /// <summary>
        /// Y bound used in Update's pull test: a PMS_Fall effect is pulled only while drawLoc.Y is
        /// below it.
        /// </summary>
        public float fFallLimit;

        // To support PMS_CurvedJump
        private float fMaximumJumpTime;
        /// <summary>
        /// Pivot of the curved jump arc. The two lerp vectors below point from it to the start and
        /// end points; the toss style reuses those two as plain start and end positions.
        /// </summary>
        private Vector2 vJumpLerpOrigin;
        private Vector2 vJumpLerp00;
        private Vector2 vJumpLerp01;
        private float fJumpMagnitude;

        /// <summary>
        /// Actors passed, with this effect, as the three arguments to the end scripts. They are
        /// cleared once the effect ends.
        /// </summary>
        public dmActor script_actorInvoker;
        public dmActor script_actorTarget;
        public string script_runOnEnd;
        public string script_bannerDrop;
        public string script_archetypeOfPower;

        public float fTossTilesPerSecond;
        /// <summary>
        /// Toss duration limits in seconds (X minimum, Y maximum). A zero Y means the duration is
        /// not clamped.
        /// </summary>
        public Vector2 vTossTimeMinMax;
        public float fTossHeight;

        public dmItem spawnItemOnEnd;
        /// <summary>
        /// Tile where spawnItemOnEnd is placed or picked up, and where a dust emitter appears when
        /// the effect ends.
        /// </summary>
        public LocValue itemSpawnDestination;

        public dmSprite shadowSprite;
        public string strShadowSprite;
        public Color shadowColor;

        /// <summary>
        /// Sets defaults before any archetype or definition data is applied. fDestinationTolerance
        /// -0.1 is the sentinel that launch replaces with a speed-based value; bDontSave keeps the
        /// effect out of saves.
        /// </summary>
        public dmParticleEffect()
        {
            spriteOffset.X = 0.0f;
            spriteOffset.Y = 0.0f;
            drawColor = new Color(255, 255, 255, 255);
            moveStyle = ParticleMoveStyle.PMS_Direct;
            sinePeriod = 1.0f;
            amplitude = 0.0f;
            fadeAfterThisTime = -1.0f;
            bOriginateFromEdge = false;
            fDestinationTolerance = -0.1f;
            spawnRange = new Vector2();
            bDontSave = true;

            emittersOnEnd = new string[8];
            actorTargetsForEmittersOnEnd = new dmActor[8];

            bNotReadyToDraw = true;    // Don't show until we init
        }

        /// <summary>
        /// Sets up a one-off effect from code. maxLife and fadeAfter are given in seconds and
        /// stored in milliseconds, so 1.5 becomes 1500 ms. This also overwrites sinePeriod and
        /// amplitude with 2.0 and 0.5.
        /// </summary>
        public void Create(dmSprite spriteArch, Vector2 worldLocation, float maxLife, float fadeAfter, bool bSuspendGame, ParticleEndCondition endCondition)
        {
            sprite = spriteArch;
            drawLoc = worldLocation;
            maxLifespan = maxLife * 1000.0f;        // Spec in seconds
            lifespan = 0.0d;
            fadeAfterThisTime = fadeAfter * 1000.0d;
            endCond = endCondition;
            bSuspendGameWhileExists = bSuspendGame;
            drawColor = new Color(255, 255, 255, 255);
            sinePeriod = 2.0f;
            amplitude = 0.5f;
            // Picks a variant in 0..iXVariance-1; for example, 4 variants give an index from 0 to
            // 3.
            if (sprite.iXVariance > 0)
            {
                iSpriteXVariance = dmUtilities.RandomInt() % sprite.iXVariance;
            }
            else
            {
                iSpriteXVariance = 0;
            }
            bOriginateFromEdge = false;
            bDontSave = true;
        }

        /// <summary>
        /// Requires consumedActor to be set first, through ConsumeActor, since its sprite feeds the
        /// trail. The game is suspended while the effect exists, and logic updating stops for the
        /// rest of this tick.
        /// </summary>
        public void PrepareDashingParticle()
        {
            vfxEmitterArch = "vps_dashingtrail";
            vfxSprite = consumedActor.sprite;
            bAssignSpriteToVertexEmitter = true;
            bSuspendGameWhileExists = true;
            dmUtilities.theGame.StopGameLogicUpdatingThisTick();
        }

        /// <summary>
        /// Same as the dashing setup but with the knockback trail, and the actor sprite is not
        /// handed to the vertex emitter.
        /// </summary>
        public void PrepareKnockbackParticle()
        {
            vfxEmitterArch = "vps_knockbacktrail";
            vfxSprite = consumedActor.sprite;
            bSuspendGameWhileExists = true;
            dmUtilities.theGame.StopGameLogicUpdatingThisTick();
        }
        /// <summary>
        /// Builds a quarter-circle arc from drawLoc to destination, so both must be set before this
        /// call. The jump lasts jumpTime seconds, which becomes maxLifespan in milliseconds.
        /// </summary>
        public void PrepareJumpingParticle(float jumpTime)
        {
            moveStyle = ParticleMoveStyle.PMS_CurvedJump;
            fMaximumJumpTime = jumpTime;
            maxLifespan = jumpTime * 1000.0f;

            Vector2 vOrigin = drawLoc;
            Vector2 vDest = destination - vOrigin;
            fJumpMagnitude = vDest.Length();

            Vector2 vNormal = Vector2.Normalize(vDest);
            // The rotation sign flips with the horizontal direction, so leftward and rightward
            // jumps are mirror images of each other.
            float roffset = (vDest.X > 0.0f) ? 45.0f : -45.0f;
            vNormal = dmUtilities.RotateVector(vNormal, dmUtilities.Deg2Rad(roffset));

            // sqrt(L² / 2) = L / √2 is the leg of a right isosceles triangle whose hypotenuse is
            // the jump. For L = 4 the pivot lies about 2.83 away at 45°, so start and end are the
            // same distance from it and 90° apart.
            float dabsquared = fJumpMagnitude * fJumpMagnitude * 0.5f;
            dabsquared = (float)Math.Sqrt(dabsquared);
            vJumpLerpOrigin = vOrigin + vNormal * dabsquared;

            vJumpLerp00 = vOrigin - vJumpLerpOrigin;
            vJumpLerp01 = destination - vJumpLerpOrigin;

            if (consumedActor != null)
            {
                // The consumed actor's vertical sprite offset is in pixels, so dividing by 64
                // turns it into world units before dust spawns under its feet.
                drawLoc.Y += consumedActor.iVerticalOffsetFromBottomOfSprite / 64.0f;

                dmEmitter em = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                Vector2 emLocation = drawLoc;
                emLocation.Y += 0.25f;
                em.SetExactLocation(emLocation);
                em.EndLocation = emLocation;
            }

            bSuspendGameWhileExists = true;
            dmUtilities.theGame.StopGameLogicUpdatingThisTick();
        }
        /// <summary>
        /// A slot of zero or less takes the next automatic slot and advances the counter; an
        /// explicit slot does not advance it. For example, two calls without a slot fill slots 0
        /// and 1. Slots of 8 or more are ignored.
        /// </summary>
        public void AddEmitterOnEnd(string strEmitterName, dmActor optionalActorTarget, int iOptionalSlotNumber = 0)
        {
            if (iOptionalSlotNumber <= 0)
            {
                iOptionalSlotNumber = iNumEmittersOnEnd++;
            }
            if (iOptionalSlotNumber >= emittersOnEnd.Length)
                return;
            emittersOnEnd[iOptionalSlotNumber] = strEmitterName;
            actorTargetsForEmittersOnEnd[iOptionalSlotNumber] = optionalActorTarget;
        }
        /// <summary>
        /// Blanks only the names. OnParticleEnd skips empty names, so no emitter spawns from these
        /// slots afterwards.
        /// </summary>
        public void ClearEmittersOnEnd()
        {
            for (int i = 0; i < emittersOnEnd.Length; i++)
            {
                emittersOnEnd[i] = "";
            }
        }
        /// <summary>
        /// The list is created on first use, and records are delivered in the order they were
        /// added.
        /// </summary>
        public void AddPayloadToDeliver(dmAttackRecord record)
        {
            if (payloadList == null)
            {
                payloadList = new List<dmAttackRecord>();
            }
            payloadList.Add(record);
        }
        public void SetMoveStyle(ParticleMoveStyle pms)
        {
            moveStyle = pms;
        }
        /// <summary>
        /// LaunchParticle normalizes this again and multiplies by speed, so the launched velocity
        /// is the direction times tilesPerSecond either way.
        /// </summary>
        public void SetMoveVelocity(Vector2 moveDirNormalized, float tilesPerSecond)
        {
            moveDir = moveDirNormalized * (float)tilesPerSecond;
            speed = tilesPerSecond;
        }
        /// <summary>
        /// Registers this effect in the anchor's anchoredEffects list, creating the list if needed,
        /// so the anchor can find the effect. anchor must not be null.
        /// </summary>
        public void SetAnchorActor(dmActor anchor, Vector2 vOffset)
        {
            anchorActor = anchor;
            vAnchorOffset = vOffset;

            if (anchor.anchoredEffects == null)
            {
                anchor.anchoredEffects = new List<dmParticleEffect>();
            }
            anchor.anchoredEffects.Add(this);
        }
        public void SetSineInformation(float fSinePeriod, float fAmplitude)
        {
            sinePeriod = fSinePeriod;
            amplitude = fAmplitude;
        }
        /// <summary>
        /// Uses a default arrival tolerance of 0.75 world units.
        /// </summary>
        public void SetDestination(Vector2 vDest, float pullTowardsDestTilesPerSecond, float accelTowardsDestTilesPerSecond)
        {
            SetDestination(vDest, pullTowardsDestTilesPerSecond, accelTowardsDestTilesPerSecond, 0.75f);
        }
        public void SetDestination(Vector2 vDest, float pullTowardsDestTilesPerSecond, float accelTowardsDestTilesPerSecond,
            float destinationTolerance)
        {
            destination = vDest;
            pullSpeed = pullTowardsDestTilesPerSecond;
            pullAccel = accelTowardsDestTilesPerSecond;
            fDestinationTolerance = destinationTolerance;
        }
        public void SetLockRotation(bool bDoLockRotation, double rotToLockTo, bool bMirrored)
        {
            bLockRotation = bDoLockRotation;
            spriteRotation = rotToLockTo;
            bDrawMirrored = bMirrored;
        }
        public void SetChainQueue(Queue<dmActor> targetingQueue)
        {
            chainTargetQueue = targetingQueue;
        }
        /// <summary>
        /// Measures from the tile's corner or, when bUseCenterOfTile is set, from its centre, 0.5
        /// further along each axis.
        /// </summary>
        public void SetParticleOffsetAndRotationFromTile(WorldTile originTile, float fDistance, float fRotateDegrees, bool bUseCenterOfTile)
        {
            Vector2 lookDir = originTile.Location;
            if (bUseCenterOfTile)
            {
                lookDir += new Vector2(0.5f, 0.5f);
            }
            SetParticleOffsetAndRotationFromTile(lookDir, fDistance, fRotateDegrees);
        }
        public void SetParticleOffsetAndRotationFromTile(Vector2 vOrigin, float fDistance, float fRotateDegrees)
        {
            float rotaterandians = dmUtilities.Deg2Rad(fRotateDegrees);

            SetParticleOffsetAndRotationFromLocationWithRadians(vOrigin, fDistance, rotaterandians);
        }
        /// <summary>
        /// Places the sprite rotateDistance from vOrigin, at an angle measured clockwise from
        /// straight up. The offset is (sin r, -cos r), so r = 0 points to negative Y and r = 90° to
        /// +X. A sprite must already be assigned.
        /// </summary>
        public void SetParticleOffsetAndRotationFromLocationWithRadians(Vector2 vOrigin, float rotateDistance, float rotateRadians)
        {
            Vector2 effectOffset = Vector2.Zero;
            effectOffset.X = (float)Math.Sin(rotateRadians);
            effectOffset.Y = (float)Math.Cos(rotateRadians) * -1.0f;            
            effectOffset *= rotateDistance;

            // Make particle face away from shooter
            this.spriteRotation = rotateRadians + dmUtilities.Deg2Rad(-90.0f);    // Clock-wise degrees
            
            // Centres the sprite on the offset point by subtracting half its size in world units.
            // For example, origin (3,3), distance 1, 90° and a 64×64 sprite give (4,3) - (0.5,0.5)
            // = (3.5,2.5).
            this.drawLoc = vOrigin + effectOffset;
            this.drawLoc.X -= (float)((sprite.Width / 64.0f) * 0.5f);
            this.drawLoc.Y -= (float)((sprite.Height / 64.0f) * 0.5f);

            // Locks rotation so Update does not re-aim the sprite along its path.
            this.bLockRotation = true;
        }
        /// <summary>
        /// Picks a random variant only when there are at least two, and resolves the shadow sprite
        /// by name if one was configured.
        /// </summary>
        public override void AssignSprite(dmSprite _sprite)
        {
            this.sprite = _sprite;
            if (_sprite.iXVariance > 1)
            {
                iSpriteXVariance = dmUtilities.RandomInt() % sprite.iXVariance;
            }

            if (this.strShadowSprite != null)
            {
                this.shadowSprite = dmUtilities.theGame.theRenderer.GetSpriteByName(this.strShadowSprite);
            }
        }
        public override Vector2 GetWorldPosition()
        {
            return this.drawLoc;
        }
        /// <summary>
        /// Reads definition key/value pairs. Keys are matched in lower case, and most values are
        /// lowercased too. Unknown keys, and unknown values for style and endcondition, leave the
        /// existing setting unchanged.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            char[] parenSplitter = new char[] { ',' };
            string keyOut = null, valOut = null;

            def.ResetCounter();
            while (def.GetKeyAndValue(ref keyOut, ref valOut))
            {
                keyOut = keyOut.ToLowerInvariant();

                // Any key containing "emitteronend" fills the next end-emitter slot in reading
                // order, separately from the switch below.
                if (keyOut.Contains("emitteronend"))
                {
                    emittersOnEnd[iNumEmittersOnEnd] = valOut.ToLowerInvariant();
                    ++iNumEmittersOnEnd;
                }

                switch (keyOut)
                {
                    case "sprite":
                        strSpriteName = valOut.ToLowerInvariant();
                        break;
                    case "drawoffset":
                        // Expects comma-separated X,Y world offsets; empty pieces are dropped.
                        string[] offsetVals = valOut.ToLowerInvariant().Split(parenSplitter, StringSplitOptions.RemoveEmptyEntries);
                        spriteOffset.X = dmUtilities.GetFloatValue(offsetVals[0]);
                        spriteOffset.Y = dmUtilities.GetFloatValue(offsetVals[1]);
                        break;
                    case "drawcolor":
                        // Expects R,G,B with an optional A, each a byte from 0 to 255; without an
                        // A the colour is opaque.
                        string[] valChunks = valOut.ToLowerInvariant().Split(parenSplitter, StringSplitOptions.RemoveEmptyEntries);
                        drawColor = new Color();
                        drawColor.R = byte.Parse(valChunks[0]);
                        drawColor.G = byte.Parse(valChunks[1]);
                        drawColor.B = byte.Parse(valChunks[2]);
                        if (valChunks.Length > 3)
                        {
                            drawColor.A = byte.Parse(valChunks[3]);
                        }
                        else
                        {
                            drawColor.A = 255;
                        }
                        break;
                    case "startanim":
                        animOnStart = valOut.ToLowerInvariant();
                        break;
                    case "style":
                        switch (valOut.ToLowerInvariant())
                        {
                            case "direct":
                                moveStyle = ParticleMoveStyle.PMS_Direct;
                                break;
                            case "gravity":
                                moveStyle = ParticleMoveStyle.PMS_Gravity;
                                break;
                            case "sinebob":
                                moveStyle = ParticleMoveStyle.PMS_BobAroundPoint;
                                break;
                            case "static":
                                moveStyle = ParticleMoveStyle.PMS_Static;
                                break;
                            case "dest":
                                moveStyle = ParticleMoveStyle.PMS_TowardsDest;
                                break;
                            case "destination":
                                moveStyle = ParticleMoveStyle.PMS_TowardsDest;
                                break;
                            case "random":
                                moveStyle = ParticleMoveStyle.PMS_Random;
                                break;
                            case "fall":
                                moveStyle = ParticleMoveStyle.PMS_Fall;
                                break;
                            case "rise":
                                moveStyle = ParticleMoveStyle.PMS_Rise;
                                break;
                            case "rotate":
                                moveStyle = ParticleMoveStyle.PMS_RotateAroundPoint;
                                break;
                            case "fountain":
                                moveStyle = ParticleMoveStyle.PMS_Fountain;
                                break;
                            case "meteor":
                                moveStyle = ParticleMoveStyle.PMS_Meteor;
                                break;
                            case "toss":
                                moveStyle = ParticleMoveStyle.PMS_Toss;
                                break;
                            case "gather":
                                moveStyle = ParticleMoveStyle.PMS_Gather;
                                break;
                        }
                        break;
                    case "lifespan":
                        // Given in seconds and stored in milliseconds.
                        maxLifespan = (double)dmUtilities.GetFloatValue(valOut.ToLowerInvariant()) * 1000.0d;
                        break;
                    case "suspendgame":
                        bSuspendGameWhileExists = dmUtilities.ParseBoolean(valOut.ToLowerInvariant());
                        break;
                    case "fadeafter":
                        fadeAfterThisTime = (double)dmUtilities.GetFloatValue(valOut.ToLowerInvariant()) * 1000.0d;
                        break;
                    case "endcondition":
                        switch (valOut.ToLowerInvariant())
                        {
                            case "lifespan":
                                endCond = ParticleEndCondition.PEC_Lifespan;
                                break;
                            case "destination":
                                endCond = ParticleEndCondition.PEC_ReachDestination;
                                break;
                            case "dest":
                                endCond = ParticleEndCondition.PEC_ReachDestination;
                                break;
                            case "none":
                                endCond = ParticleEndCondition.PEC_NoEnd;
                                break;
                            case "animover":
                                endCond = ParticleEndCondition.PEC_AnimOver;
                                break;
                        }
                        break;
                    case "movespeed":
                        speed = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "pullspeed":
                        pullAccel = dmUtilities.GetFloatValue(valOut);
                        break;
                    case "rotatespeed":
                        rotateSpeed = dmUtilities.GetIntValue(valOut);
                        break;
                    case "sizevariance":
                        fSizeVariance = dmUtilities.GetFloatValue(valOut);
                        break;
                    case "sizescale":
                        fSizeScale = dmUtilities.GetFloatValue(valOut);
                        break;
                    case "changesize":
                        fChangeSize = dmUtilities.GetFloatValue(valOut);
                        break;
                    case "spawnrange_px_x":
                        // Given in pixels; LaunchParticle divides by 64.
                        spawnRange.X = dmUtilities.GetIntValue(valOut);
                        break;
                    case "spawnrange_px_y":
                        spawnRange.Y = dmUtilities.GetIntValue(valOut);
                        break;
                    case "dangertarget":
                        bIsDangerTargetIcon = true;
                        break;
                    case "destdrift":
                        fDestDrift = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "origindrift":
                        fOriginDrift = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "tossspeed":
                        fTossTilesPerSecond = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "tossminmax":
                        // Expects min,max toss durations in seconds.
                        string[] tossTimes = valOut.Split(',');
                        vTossTimeMinMax = new Vector2(dmUtilities.GetFloatValue(tossTimes[0].ToLowerInvariant()),
                                                      dmUtilities.GetFloatValue(tossTimes[1].ToLowerInvariant()));
                        break;
                    case "tossheight":
                        fTossHeight = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "conevalue":
                        fConeValue = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "sineperiod":
                        // Stored as text and resolved at launch; rotatedistance below may also be
                        // a range.
                        strSinePeriod = valOut.ToLowerInvariant();
                        break;
                    case "amplitude":
                        amplitude = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "rotatedistance":
                        strRotateDistance = valOut.ToLowerInvariant();
                        break;
                    case "shake":
                        shakeValue = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "screenshake":
                        screenShakeValue = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "radius":
                        fGatherRadius = dmUtilities.GetFloatValue(valOut.ToLowerInvariant());
                        break;
                    case "lockrotation":
                        bLockRotation = dmUtilities.ParseBoolean(valOut.ToLowerInvariant());
                        break;
                    case "initialrotation":
                        strInitialRotation = valOut.ToLowerInvariant();
                        break;
                    case "originfromedge":
                        bOriginateFromEdge = dmUtilities.ParseBoolean(valOut.ToLowerInvariant());
                        break;

                    // Vertex-based particle system stuff
                    case "vfx_bindemitter":
                        vfxEmitterArch = valOut.ToLowerInvariant();
                        break;
                    case "vfx_assignsprite":
                        bAssignSpriteToVertexEmitter = dmUtilities.ParseBoolean(valOut.ToLowerInvariant());
                        break;
                    case "vfx_only":
                        bUseVfxOnly = dmUtilities.ParseBoolean(valOut);
                        break;

                    case "launch_sfx":
                        this.strFxOnLaunch = valOut.ToLowerInvariant();
                        break;
                    case "hit_sfx":
                        strFxOnHitTarget = valOut.ToLowerInvariant();
                        break;
                    case "end_sfx":
                        strFxOnLifeExpire = valOut.ToLowerInvariant();
                        break;
                    case "loop_sfx":
                        strFxLoop = valOut.ToLowerInvariant();
                        break;

                    case "script_end":
                        script_runOnEnd = valOut.ToLowerInvariant();
                        break;
                    case "script_bannerdrop":
                        script_bannerDrop = valOut.ToLowerInvariant();
                        break;
                    case "shadowcolor":
                        this.shadowColor = dmUtilities.ParseColor(valOut.ToLowerInvariant());
                        break;
                    case "shadowsprite":
                        this.strShadowSprite = valOut.ToLowerInvariant();
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
        /// <summary>
        /// Copies the archetype's configured fields into this instance. emittersOnEnd is cloned so
        /// later AddEmitterOnEnd calls change only this instance. Per-slot target actors are not
        /// copied, so they start empty.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
            dmParticleEffect p = (dmParticleEffect)(_arc);
            this.spriteOffset = p.spriteOffset;
            this.fDestDrift = p.fDestDrift;
            this.fOriginDrift = p.fOriginDrift;
            this.strSinePeriod = p.strSinePeriod;
            this.amplitude = p.amplitude;
            this.strSpriteName = p.strSpriteName;
            this.drawColor = p.drawColor;
            this.moveStyle = p.moveStyle;
            this.maxLifespan = p.maxLifespan;
            this.sprite = p.sprite;
            this.strShadowSprite = p.strShadowSprite;
            this.shadowColor = p.shadowColor;

            this.moveStyle = p.moveStyle;
            this.endCond = p.endCond;
            this.speed = p.speed;
            this.fRotateDistance = p.fRotateDistance;
            this.strRotateDistance = p.strRotateDistance;
            this.fSizeVariance = p.fSizeVariance;
            this.fSizeScale = p.fSizeScale;
            this.fTossTilesPerSecond = p.fTossTilesPerSecond;
            this.vTossTimeMinMax = p.vTossTimeMinMax;
            this.bSuspendGameWhileExists = p.bSuspendGameWhileExists;
            this.pullAccel = p.pullAccel;
            this.rotateSpeed = p.rotateSpeed;
            this.fConeValue = p.fConeValue;
            this.fadeAfterThisTime = p.fadeAfterThisTime;
            this.bOriginateFromEdge = p.bOriginateFromEdge;
            this.shakeValue = p.shakeValue;
            this.screenShakeValue = p.screenShakeValue;
            this.bLockRotation = p.bLockRotation;
            this.strInitialRotation = p.strInitialRotation;
            this.bDrawInExploredAreaOnly = p.bDrawInExploredAreaOnly;
            this.animOnStart = p.animOnStart;

            this.emittersOnEnd = (string[])p.emittersOnEnd.Clone();
            this.iNumEmittersOnEnd = p.iNumEmittersOnEnd;

            this.vfxEmitterArch = p.vfxEmitterArch;
            this.bUseVfxOnly = p.bUseVfxOnly;
            this.bAssignSpriteToVertexEmitter = p.bAssignSpriteToVertexEmitter;

            this.spawnRange = p.spawnRange;

            this.strFxOnLaunch = p.strFxOnLaunch;
            this.strFxLoop = p.strFxLoop;
            this.strFxOnHitTarget = p.strFxOnHitTarget;
            this.strFxOnLifeExpire = p.strFxOnLifeExpire;

            this.bIsDangerTargetIcon = p.bIsDangerTargetIcon;
            this.fTossHeight = p.fTossHeight;
            this.fGatherRadius = p.fGatherRadius;

            this.fChangeSize = p.fChangeSize;

            // A zero toss height defaults to 3.0.
            if (fTossHeight == 0.0f)
            {
                fTossHeight = 3.0f;
            }

            script_runOnEnd = p.script_runOnEnd;
            script_bannerDrop = p.script_bannerDrop;
        }
        /// <summary>
        /// Turns the configured state into the starting position, velocity, size and rotation.
        /// Update calls it once, after all Set and Prepare calls, and the order of the steps
        /// matters: drawLoc is settled before drift and direction use it, and moveDir is scaled by
        /// speed only after its direction is chosen.
        /// </summary>
        public void LaunchParticle(dmGame theGame)
        {
            // For a toss, the flight time is fTossTilesPerSecond multiplied by distance, then
            // clamped and turned into milliseconds. For example, 0.1 × 5 world units gives 0.5 s,
            // which with limits (0.3, 1.0) stays 0.5 and becomes 500 ms. The start is Location,
            // not drawLoc.
            if (moveStyle == ParticleMoveStyle.PMS_Toss)
            {
                // So we can calc it below
                this.vJumpLerp00 = this.Location;
                this.vJumpLerp01 = this.destination;

                this.maxLifespan = this.fTossTilesPerSecond * ((this.vJumpLerp01 - this.vJumpLerp00).Length());
                if (this.vTossTimeMinMax.Y != 0.0f)
                {
                    this.maxLifespan = MathHelper.Clamp((float)this.maxLifespan, this.vTossTimeMinMax.X, this.vTossTimeMinMax.Y);
                }
                
                this.maxLifespan *= 1000.0f;
            }

            originalDrawColor = drawColor;

            Vector2 spriteAnchor = new Vector2(0.5f, 0.5f);
            
            if (vfxEmitterArch != null && vfxEmitterArch != "")
            {
                boundVertexEmitter = new dmVertexParticleEmitter();

                // Creates the trail system by reflection from the type name "DungeonMans." plus
                // the archetype string, so the string must match a type name in that namespace.
                // The lifetime is passed in seconds.
                dmVertexParticleSystem vps = (dmVertexParticleSystem)
                    Activator.CreateInstance((string)null, "DungeonMans." + vfxEmitterArch).Unwrap();

                boundVertexEmitter.Initialize(vps, (float)this.maxLifespan / 1000.0f, dmUtilities.theGame);
                if (anchorActor == null)
                {
                    // An unanchored trail attaches 32 px in from the corner. With a consumed
                    // actor, Y becomes half of (longest side - height) of this effect's sprite:
                    // 64×128 gives (0.5, 0), and 128×64 gives (0.5, 0.5) after dividing by 64.
                    spriteAnchor = new Vector2(32.0f, 32.0f);

                    if (consumedActor != null)
                    {
                        int longestSpriteDimension = Math.Max(sprite.Width, sprite.Height);
                        spriteAnchor.Y = (longestSpriteDimension / 2) - (sprite.Height / 2);
                    }

                    spriteAnchor /= 64.0f;

                    boundVertexEmitter.SetParent(this, spriteAnchor);
                }
                else
                {
                    // Anywhere needs the spriteAnchor so we can shift it.
                    boundVertexEmitter.SetParent(this, spriteAnchor);
                }
                
                // Prefers vfxSprite when it has a texture. Otherwise it uses this effect's sprite,
                // or the consumed actor's sprite when an actor is carried, mirrored to match that
                // actor's facing. vfxSprite must be non-null here.
                if (bAssignSpriteToVertexEmitter)
                {
                    if (vfxSprite.TextureName != null)
                    {
                        if (consumedActor != null)
                        {
                            boundVertexEmitter.AssignSprite(vfxSprite, consumedActor.bFacingRight);
                        }
                        else
                        {
                            boundVertexEmitter.AssignSprite(vfxSprite, false);
                        }
                    }
                    else if (consumedActor == null)
                    {
                        boundVertexEmitter.AssignSprite(this.sprite, false);
                    }
                    else
                    {
                        boundVertexEmitter.AssignSprite(consumedActor.sprite, consumedActor.bFacingRight);
                    }
                }
                if (bPassColorsToVertexEmitter)
                {
                    boundVertexEmitter.SetColorRange(vfxMinColor, vfxMaxColor);
                }
                dmUtilities.theGame.AddActorToGameLists(boundVertexEmitter);
            }

            // Launch sound effect
            if (this.strFxOnLaunch != null)
            {
                dmAudio.PlayFX(this.strFxOnLaunch);
            }
                        
            if (screenShakeValue > 0.0d)
            {
                // Adds to the camera's running shake time, so several effects launched together
                // build up the shake.
                theGame.camShakeTime += screenShakeValue;
            }

            // Calculate certain things
            if (strSinePeriod != null && strSinePeriod != "")
            {
                // Tries the float parse first and falls back to the integer parse if it throws.
                try
                {
                    sinePeriod = dmUtilities.GetFloatValue(strSinePeriod);
                }
                catch
                {
                    sinePeriod = dmUtilities.GetIntValue(strSinePeriod);
                }
            }
            if (strRotateDistance != null && strRotateDistance != "")
            {
                try
                {
                    fRotateDistance = dmUtilities.GetFloatValue(strRotateDistance);
                }
                catch
                {
                    // We have to support random selection of rotate distance
                    int mindist = 0;
                    int maxdist = 0;
                    // Resolves a min/max text to a random distance with two decimals. For min 2
                    // and max 4, it works on 200..400 and takes rand % 200 + 200, which gives 2.00
                    // to 3.99. Equal bounds give exactly min.
                    dmUtilities.GetMinMaxFor(strRotateDistance, out mindist, out maxdist);
                    if (mindist != maxdist)
                    {
                        // Get float value now
                        mindist *= 100;
                        maxdist *= 100;
                        int rand = dmUtilities.RandomInt() % (maxdist - mindist);
                        rand += mindist;
                        fRotateDistance = ((float)rand) / 100.0f;
                    }
                    else
                    {
                        fRotateDistance = mindist;
                    }
                }
            }
            else
            {
                fRotateDistance = 0.0f;
            }

            bool bLaunchOffsetOverride = false;
            // An anchored effect starts at anchor position plus vAnchorOffset and skips
            // spriteOffset. Otherwise a drawLoc still at (0,0) is treated as unset and replaced by
            // the tile Location.
            if (!bLaunchDrawlocOverridden)
            {
                if (anchorActor != null)
                {
                    this.drawLoc.X = anchorActor.Location.X + vAnchorOffset.X;
                    this.drawLoc.Y = anchorActor.Location.Y + vAnchorOffset.Y;
                    bLaunchOffsetOverride = true;
                }
                else if (this.drawLoc.X == 0.0f && this.drawLoc.Y == 0.0f)
                {
                    this.drawLoc = this.Location;
                }
            }
            if (!bLaunchOffsetOverride)
            {
                this.drawLoc += spriteOffset;
            }
            
            // Gather starts on a random point of a circle of radius fGatherRadius around the spawn
            // point, then moves inwards and ends within 0.15 of the centre. A radius of 2 starts
            // the effect 2 world units out.
            if (this.moveStyle == ParticleMoveStyle.PMS_Gather)
            {
                this.destination = this.drawLoc;
                Vector2 orgvec = new Vector2(this.fGatherRadius, 0.0f);
                orgvec = dmUtilities.RotateVector(orgvec, (float)dmUtilities.RandomDouble() * 6.28f);
                this.drawLoc += orgvec;
                this.endCond = ParticleEndCondition.PEC_ReachDestination;
                this.fDestinationTolerance = 0.15f;

                this.moveDir = orgvec * -1.0f;
            }

            // A meteor starts 24 units up, adjusted by a dice roll and drifted by ±fOriginDrift on
            // X, and falls to half a unit below its Location. Taller sprites aim higher: a 128 px
            // sprite subtracts 1 from the target Y.
            if (moveStyle == ParticleMoveStyle.PMS_Meteor)
            {
                this.drawLoc.Y -= (24 + dmUtilities.RollDice("1d12-6"));
                this.drawLoc.X += (((float)dmUtilities.RandomDouble() * (fOriginDrift * 2.0f)) - fOriginDrift);
                this.destination = this.Location;
                this.destination.Y += 0.5f;
                if (sprite.Height > 64)
                {
                    this.destination.Y -= ((sprite.Height - 64) / 64.0f);
                }
            }
            else if (fOriginDrift != 0.0f)
            {
                this.vAnchorOffset.X += (((float)dmUtilities.RandomDouble() * (fOriginDrift * 2.0f)) - fOriginDrift);
                this.vAnchorOffset.Y += (((float)dmUtilities.RandomDouble() * (fOriginDrift * 2.0f)) - fOriginDrift);
                this.drawLoc += this.vAnchorOffset;
            }
            
            // Fall, fountain and rise become gravity with a target 20 units below or above the
            // start. Fountain also gets a mostly upward random direction with at most ±0.05 of
            // horizontal spread before normalizing.
            if (this.moveStyle == ParticleMoveStyle.PMS_Fall)
            {
                this.moveStyle = ParticleMoveStyle.PMS_Gravity;
                this.destination.X = this.drawLoc.X;
                this.destination.Y = this.drawLoc.Y + 20.0f;
            }
            else if (this.moveStyle == ParticleMoveStyle.PMS_Fountain)
            {
                this.moveStyle = ParticleMoveStyle.PMS_Gravity;
                this.destination.X = this.drawLoc.X;
                this.destination.Y = this.drawLoc.Y + 20.0f;

                moveDir.X = ((float)dmUtilities.RandomDouble() - 0.5f) * 0.1f;
                moveDir.Y = ((float)dmUtilities.RandomDouble()) * -1.0f;
                moveDir.Normalize();
            }
            else if (this.moveStyle == ParticleMoveStyle.PMS_Rise)
            {
                this.moveStyle = ParticleMoveStyle.PMS_Gravity;
                this.destination.X = this.drawLoc.X;
                this.destination.Y = this.drawLoc.Y - 20.0f;
            }

            if (this.moveStyle == ParticleMoveStyle.PMS_BobAroundPoint)
            {
                this.bLockRotation = true;
            }

            // A sprite with zero size takes its draw size from the shadow sprite, which must then
            // be assigned.
            this.spriteRenderRect = new Rectangle(0, 0, sprite.Width, sprite.Height);
            if (sprite.Width == 0 || sprite.Height == 0)
            {
                this.spriteRenderRect = new Rectangle(0, 0, shadowSprite.Width, shadowSprite.Height);
            }

            if (fSizeVariance != 0.0f)
            {
                float randdist = (float)dmUtilities.RandomDouble();
                // One random value scales both axes, which keeps the aspect ratio; the size runs
                // from w(1+v) down to w(1-v). For example, 64 px with v = 0.25 gives 80 at rand 0,
                // 64 at 0.5, and 48 at 1.
                this.spriteRenderRect.Width = sprite.Width + (int)((sprite.Width * fSizeVariance) - ((sprite.Width) * (fSizeVariance * 2.0f * randdist)));
                this.spriteRenderRect.Height = sprite.Height + (int)((sprite.Height * fSizeVariance) - ((sprite.Height) * (fSizeVariance * 2.0f * randdist)));
            }

            // Precalculate it.
            if (fSizeScale != 0.0f)
            {
                this.spriteRenderRect.Width = (int)(sprite.Width * this.fSizeScale);
                this.spriteRenderRect.Height = (int)(sprite.Height * this.fSizeScale);
            }

            if (fDestDrift != 0.0f)
            {
                destination.X += (((float)dmUtilities.RandomDouble() * (fDestDrift * 2.0f)) - fDestDrift);
                destination.Y += (((float)dmUtilities.RandomDouble() * (fDestDrift * 2.0f)) - fDestDrift);               
            }

            if (this.fConeValue != 0.0f)
            {
                // Moves the destination by one random amount in ±fConeValue, along the compass
                // vector two steps past the direction of travel, wrapping past CD_MAX, so a group
                // of such effects spreads out.
                CompassDirection dirTowardsDest = dmUtilities.GetDirectionFrom(this.drawLoc, this.destination);

                dirTowardsDest = (CompassDirection)(dirTowardsDest + 2);
                if (dirTowardsDest >= CompassDirection.CD_MAX)
                {
                    dirTowardsDest -= (int)CompassDirection.CD_MAX;
                }

                double randdist = dmUtilities.RandomDouble();
                destination.X += (((float)randdist * (fConeValue * 2.0f)) - fConeValue) * dmUtilities.GetVectorFromCompassDirection(dirTowardsDest).X;
                destination.Y += (((float)randdist * (fConeValue * 2.0f)) - fConeValue) * dmUtilities.GetVectorFromCompassDirection(dirTowardsDest).Y;
            }

            if (string.IsNullOrEmpty(strInitialRotation) == false)
            {
                // The initial rotation is read as whole degrees and turned into radians.
                spriteRotation = ((double)dmUtilities.GetIntValue(strInitialRotation)) * dmUtilities.PI_180;
            }
            else if (bDrawDuringDelay && lifespan < 0.0d)
            {
                // An effect drawn during its delay would not move yet, so it is aimed at its
                // destination now. Atan covers only half the circle, so π is added for leftward
                // vectors: (-1,0) gives atan(-0) + π = π. A zero vector normalizes to NaN and is
                // skipped.
                Vector2 dirVec = destination - drawLoc;
                dirVec.Normalize();
                if (float.IsNaN(dirVec.X) == false)
                {
                    spriteRotation = Math.Atan(dirVec.Y / dirVec.X);
                    if (dirVec.X < 0.0f)
                    {
                        spriteRotation += ((double)Math.PI);
                    }
                }
            }
            if (this.rotateSpeed != 0.0d && bLockRotation == false)
            {
                // Adds a random starting spin of up to rotateSpeed degrees.
                spriteRotation += (this.rotateSpeed * dmUtilities.PI_180) * dmUtilities.RandomDouble();
            }

            if (bOriginateFromEdge)
            {
                // Moves the start one compass vector towards the destination.
                CompassDirection cd = dmUtilities.GetDirectionFrom(drawLoc, this.destination);
                drawLoc.X += dmUtilities.GetVectorFromCompassDirection(cd).X;
                drawLoc.Y += dmUtilities.GetVectorFromCompassDirection(cd).Y;
            }

            // A caller-set direction is only normalized. Without one, seeking styles aim at the
            // destination, random and gravity styles pick a random heading, and direct follows
            // spriteRotation. Other styles keep a zero direction.
            if (moveDir.X == 0.0f && moveDir.Y == 0.0f)
            {
                if (moveStyle == ParticleMoveStyle.PMS_TowardsDest ||
                    moveStyle == ParticleMoveStyle.PMS_Rise ||
                    moveStyle == ParticleMoveStyle.PMS_Meteor)
                {
                    moveDir = destination - drawLoc;
                    moveDir.Normalize();
                }
                else if (moveStyle == ParticleMoveStyle.PMS_Random ||
                    moveStyle == ParticleMoveStyle.PMS_Gravity||
                    moveStyle == ParticleMoveStyle.PMS_Fall)
                {
                    moveDir.X = (float)dmUtilities.RandomDouble() - 0.5f;
                    moveDir.Y = (float)dmUtilities.RandomDouble() - 0.5f;
                    moveDir.Normalize();
                }
                else if (moveStyle == ParticleMoveStyle.PMS_Direct)
                {
                    moveDir.X = (float)Math.Cos(spriteRotation);
                    moveDir.Y = (float)Math.Sin(spriteRotation);
                }
            }
            else
            {
                moveDir.Normalize();
            }

            // For example, speed 10 gives a tolerance of 0.32, the distance covered in 32 ms, so a
            // fast effect cannot skip past its target between frames.
            if (fDestinationTolerance < 0.0f)
            {
                // Default tiled-based impact check
                this.fDestinationTolerance = this.speed * 0.032f;
            }

            if (animOnStart != null && animOnStart != "")
            {
                sprite.PlayAnim(animOnStart, dmUtilities.theGame.theRenderer);
            }

            // Always do this after gravity dir calc.
            moveDir *= speed;

            // Spawn jitter is applied after the direction is chosen, so it shifts the start
            // without re-aiming. A spawnRange.X of 32 px gives ±0.5 units.
            float overX = (float)((dmUtilities.RandomDouble() * 2.0d - 1.0d) * spawnRange.X) / 64.0f;
            float overY = (float)((dmUtilities.RandomDouble() * 2.0d - 1.0d) * spawnRange.Y) / 64.0f;
            drawLoc.X += overX;
            drawLoc.Y += overY;

            if (boundVertexEmitter != null)
            {
                // Tells the trail its first position only after drawLoc is final, so the trail
                // starts at the real spawn point.
                boundVertexEmitter.SetFrameZeroPosition(drawLoc);
            }

            this.bNotReadyToDraw = false;
        }
        /// <summary>
        /// Pushes lifespan below zero; for example, 0.5 s gives -500 ms. Update waits until
        /// lifespan reaches zero before launching, unless bDrawEvenWhenDelayed is set. The lifespan
        /// limit is then measured from the end of the delay.
        /// </summary>
        public void SetStartDelay(float fSeconds, bool bDrawEvenWhenDelayed)
        {
            lifespan -= (int)(fSeconds * 1000.0f);
            bDrawDuringDelay = bDrawEvenWhenDelayed;
        }
        public override void Update(dmGame theGame)
        {
            // While delayed but visible, the effect launches at once, then only counts time
            // without moving or ending until the delay has run out.
            if (bDrawDuringDelay && lifespan < 0.0d)
            {
                if (bLaunched == false)
                {
                    LaunchParticle(theGame);
                    bLaunched = true;
                }
                // Frame time is truncated to whole milliseconds; for example, 0.0166 s adds 16.
                lifespan += (int)(theGame.frameDeltaTime * 1000.0d);
                return;
            }

            if (lifespan >= 0.0d && bLaunched == false)
            {
                LaunchParticle(theGame);       // Must be after all effects have been applied (in prior method)
                bLaunched = true;
            }

            double passedTime = theGame.frameDeltaTime;
            lifespan += (int)(passedTime * 1000.0d);

            if (bLaunched == false)
            {
                return;
            }

            // Start of frame position, used later to point the sprite along the distance actually
            // travelled this frame.
            Vector2 origDrawLoc = drawLoc;

            if (maxLifespan > 0)
            {
                if (lifespan >= maxLifespan)
                {
                    // Only the lifespan and reach-destination conditions end on time. PEC_NoEnd
                    // and PEC_AnimOver run past maxLifespan.
                    if (endCond == ParticleEndCondition.PEC_Lifespan ||
                        endCond == ParticleEndCondition.PEC_ReachDestination)
                    {
                        if (strFxOnLifeExpire != null)
                        {
                            dmAudio.PlayFX(strFxOnLifeExpire);
                        }
                        this.OnParticleEnd(theGame);
                        return;
                    }
                }
            }
            if (endCond == ParticleEndCondition.PEC_AnimOver)
            {
                // Ends as soon as the sprite has no current animation.
                if (sprite.currentAnim == null)
                {
                    OnParticleEnd(theGame);
                    return;
                }
            }

            // Dimming
            if (fadeAfterThisTime > -1.0d && lifespan > fadeAfterThisTime)
            {
                // The ratio falls from 1 at the fade start to 0 at maxLifespan. For max 1000, fade
                // 600 and lifespan 800, it is 200/400 = 0.5, so all four channels, alpha included,
                // drop to half of the launch colour.
                double ratio = ((double)maxLifespan - (double)lifespan) / ((double)maxLifespan - (double)fadeAfterThisTime);
                drawColor.R = (byte)((double)originalDrawColor.R * ratio);
                drawColor.G = (byte)((double)originalDrawColor.G * ratio);
                drawColor.B = (byte)((double)originalDrawColor.B * ratio);
                drawColor.A = (byte)((double)originalDrawColor.A * ratio);
            }
            // Moves by velocity times frame seconds. The rotate, curved jump and toss styles below
            // overwrite drawLoc, so this step has no lasting effect for them.
            this.drawLoc.X += (float)(moveDir.X * passedTime);
            this.drawLoc.Y += (float)(moveDir.Y * passedTime);

            // && binds tighter than ||, so gravity and gather are always pulled, while PMS_Fall is
            // pulled only while drawLoc.Y < fFallLimit.
            if (moveStyle == ParticleMoveStyle.PMS_Gravity ||
                moveStyle == ParticleMoveStyle.PMS_Gather ||
                moveStyle == ParticleMoveStyle.PMS_Fall && drawLoc.Y < fFallLimit)
            {
                // The pull speeds up over time; for example, pullAccel 4 from 0 reaches a pull
                // speed of 2 after 0.5 s.
                if (pullAccel != 0.0f)
                {
                    this.pullSpeed += (float)(this.pullAccel * passedTime);
                }
                Vector2 vGravityDir = destination - this.drawLoc;
                vGravityDir.Normalize();
                vGravityDir *= (float)(pullSpeed * passedTime);
                drawLoc.X += vGravityDir.X;
                drawLoc.Y += vGravityDir.Y;
            }

            if (moveStyle == ParticleMoveStyle.PMS_Gather)
            {
                Vector2 diff = drawLoc - this.destination;
                // Scale is the squared distance ratio to the start radius, with a floor of 0.5. It
                // is 1 at the rim, and at half the radius 0.25 is raised to 0.5, so the sprite
                // shrinks as it closes in.
                float r = ((diff.LengthSquared()) / (fGatherRadius * fGatherRadius));
                if (r < 0.5f)
                {
                    r = 0.5f;
                }
                spriteRenderRect.Width = (int)(sprite.Width * r);
                spriteRenderRect.Height = (int)(sprite.Height * r);
            }
            if (moveStyle == ParticleMoveStyle.PMS_BobAroundPoint)
            {
                // For example, sinePeriod 2 at 60 fps adds 1/120 per frame, so one full bob takes
                // 2 s.
                this.fCurrentBobValue += (float)(passedTime / sinePeriod);     // 1.0f should be very close to the old sine period.
                if (fCurrentBobValue > 1.0f)
                {
                    fCurrentBobValue -= 1.0f;
                }
                if (anchorActor != null)
                {
                    // Follows the anchor every frame before adding the bob, so the effect moves
                    // with it.
                    this.drawLoc = anchorActor.GetWorldPosition() + vAnchorOffset;
                }
                drawLoc.Y += ((float)Math.Sin(fCurrentBobValue * (Math.PI * 2)) * this.amplitude);
            }
            if (moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint)
            {
                // The centre is rebuilt each frame from Location, or from the anchor, plus
                // spriteOffset; the orbit does not build on last frame's position.
                drawLoc = Location;
                if (anchorActor != null)
                {
                    this.drawLoc = anchorActor.GetWorldPosition() ;
                }
                drawLoc += spriteOffset;


                // The phase counts down, so a positive period orbits one way and a negative one
                // the other. Both wrap checks are needed because a negative period makes the phase
                // rise.
                fCurrentBobValue -= (float)(passedTime / sinePeriod);     // Rotate in a circle once per sinePeriod (unless sinePeriod is negative)
                if (fCurrentBobValue > 1.0f)
                {
                    fCurrentBobValue -= 1.0f;
                }
                if (fCurrentBobValue < 0.0f)
                {
                    fCurrentBobValue += 1.0f;
                }
                double rads = fCurrentBobValue * 360.0f * dmUtilities.PI_180;
                Vector2 circleOffset = new Vector2();
                // The offset is (sin, cos) × distance, so phase 0 sits fRotateDistance below the
                // centre.
                circleOffset.X = (float)(fRotateDistance * Math.Sin(rads));
                circleOffset.Y = (float)(fRotateDistance * Math.Cos(rads));

                if (anchorActor != null)
                {
                    dmActor target = (dmActor)anchorActor;
                    // Lifts the orbit to match the anchor's sprite: a 128 px tall sprite raises it
                    // by 1 unit, plus its vertical offset converted from pixels.
                    circleOffset.Y += target.iVerticalOffsetFromBottomOfSprite / 64.0f;
                    circleOffset.Y -= (target.sprite.Height - 64) / 64.0f;
                }
                drawLoc += circleOffset;
            }
            if (this.moveStyle == ParticleMoveStyle.PMS_CurvedJump)
            {
                // We use a lerp, from pointA to pointB, using the elapsed jump time as the Lerp position.
                // The direction and vector of pointA (in relation to the origin) and pointB
                // are evaluated on launch.

                Vector2 newLerp = dmUtilities.NLerp(vJumpLerp00, vJumpLerp01, ((float)lifespan / 1000.0f) / this.fMaximumJumpTime);
                newLerp *= vJumpLerp00.Length();
                drawLoc = newLerp + vJumpLerpOrigin;
            }

            if (moveStyle == ParticleMoveStyle.PMS_Toss)
            {
                CompassDirection outDirVertMotion;
                // Recomputes the whole toss position from start, end, elapsed and total
                // milliseconds, and toss height.
                drawLoc = dmUtilities.GetWorldDrawLocForTossedObject(vJumpLerp00, vJumpLerp01,
                    (float)lifespan, (float)maxLifespan, fTossHeight, out outDirVertMotion);
            }

            // Test or see if we've reached our destination
            if (endCond == ParticleEndCondition.PEC_ReachDestination)
            {
                // On arrival the effect stops, plays its hit sound and ends. It returns before
                // base.Update and before Location is copied, because OnParticleEnd has already
                // removed it and placed any consumed actor.
                Vector2 diff = drawLoc - destination;
                if (diff.Length() < fDestinationTolerance)
                {
                    moveDir = new Vector2(0.0f, 0.0f);
                    speed = 0.0f;

                    switch (endCond)
                    {
                        case ParticleEndCondition.PEC_ReachDestination:

                            if (strFxOnHitTarget != null)
                            {
                                dmAudio.PlayFX(strFxOnHitTarget);
                            }
                            this.OnParticleEnd(theGame);
                            break;
                    }
                    return;
                }
            }

            if (bLockRotation == false)
            {
                // With no spin, the sprite faces this frame's actual displacement, pull and bob
                // included. When it did not move, the NaN check keeps the previous angle.
                if (rotateSpeed == 0.0d)
                {
                    // Orient it to the trajectory.
                    Vector2 dirVec = drawLoc - origDrawLoc;
                    dirVec.Normalize();
                    if (float.IsNaN(dirVec.X) == false)
                    {
                        spriteRotation = Math.Atan(dirVec.Y / dirVec.X);
                        if (dirVec.X < 0.0f)
                        {
                            spriteRotation += Math.PI;
                        }
                    }
                }
                else
                {
                    // Spin speed is in degrees per second; for example, 180 at 1/60 s adds π/60
                    // radians.
                    double rot = rotateSpeed * dmUtilities.PI_180;
                    rot *= passedTime;
                    spriteRotation += rot;
                }

                if (double.IsNaN(spriteRotation))
                {
                    spriteRotation = 0.0d;
                }
            }

            // Grows the draw scale per second. DrawActor draws at rect × (1 + scale), so 0.5 per
            // second doubles the size after 2 s, and negative values shrink it.
            if (fChangeSize != 0.0f)
            {
                fActorDrawScale += this.fChangeSize * (float)theGame.frameDeltaTime;
            }

            base.Update(theGame);

            // Syncs the tile Location so game logic sees where the effect now is.
            this.Location = drawLoc;

            if (consumedActor != null)
            {
                // Moves the carried actor and its smoothing position together, then moves the
                // emitters taken from it in ConsumeActor.
                consumedActor.Location = drawLoc;
                consumedActor.smoothMovement.vCurrentPosition = drawLoc;
                if (this.anchoredEmitter != null)
                {
                    foreach (dmEmitter e in anchoredEmitter)
                    {
                        e.Location = drawLoc;
                    }
                }
            }

            return;
        }
        /// <summary>
        /// Box test: the effect is in range unless either axis is more than iRange from the camera
        /// position.
        /// </summary>
        public override bool InDrawRange(int iXCameraPos, int iYCameraPos, int iRange)
        {
            if (Math.Abs(iXCameraPos - drawLoc.X) > iRange)
            {
                return false;
            }
            if (Math.Abs(iYCameraPos - drawLoc.Y) > iRange)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            if (bDontDrawMe || bNotReadyToDraw)
            {
                return;
            }

            // Hides the effect over walls, tiles not yet explored, or tiles missing from the
            // level.
            if (bDrawInExploredAreaOnly)
            {
                // Only draw if tile is explored.
                WorldTile t = theGame.theCurrentLevel.GetTile(drawLoc);
                if (t == null || t.IsWall() || t.bExplored == false)
                {
                    return;
                }
            }

            if (this.anchorActor != null)
            {
                // Effects anchored to a creature stay hidden while the creature's tile is outside
                // the hero's line of sight.
                if ((object)anchorActor is dmCreature)
                {
                    wgWorldData l = theGame.theCurrentLevel;
                    if (l != null)
                    {
                        WorldTile wt = l.GetTile(anchorActor.Location);
                        if (wt != null)
                        {
                            if (wt.bHasHeroLOS == false)
                            {
                                return;
                            }
                        }
                    }
                }
            }

            Vector2 drawWorldCoords = drawLoc;
            // Jitter is applied to the draw position only, so shaking never changes drawLoc or
            // movement.
            if (shakeValue != 0.0f)
            {
                drawWorldCoords.X += (float)(dmUtilities.RandomDouble() * (shakeValue * 2.0f) - shakeValue);
                drawWorldCoords.Y += (float)(dmUtilities.RandomDouble() * (shakeValue * 2.0f) - shakeValue);
            }

            bool mirror = false;

            if (consumedActor != null)
            {
                // Aligns a carried actor's sprite as the actor would be drawn. A 128 px wide
                // sprite moves (64-32)/64 = 0.5 left, and a 128 px tall one moves 1 up, plus its
                // vertical offset converted from pixels.
                drawWorldCoords.Y += consumedActor.iVerticalOffsetFromBottomOfSprite / 64.0f;
                drawWorldCoords.Y -= (consumedActor.sprite.Height - 64.0f) / 64.0f;
                drawWorldCoords.X -= (consumedActor.sprite.Width / 2 - 32.0f) / 64.0f;
                mirror = consumedActor.bFacingRight;
            }


            if (this.moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint)
            {
                // A negative period orbits the other way, so the sprite is mirrored to match.
                if (this.sinePeriod < 0.0f)
                {
                    mirror = true;
                }
            }

            Rectangle r = this.spriteRenderRect;
            r.Width = (int)(this.spriteRenderRect.Width + this.spriteRenderRect.Width * this.fActorDrawScale);
            r.Height = (int)(this.spriteRenderRect.Height + this.spriteRenderRect.Height * this.fActorDrawScale);

            // A shrinking scale below -1 would give a negative size, so it is clamped to 0.
            r.Width = Math.Max(r.Width, 0);
            r.Height = Math.Max(r.Height, 0);

            if (strShadowSprite != null)
            {
                // The shadow needs its own additive batch at forced sort 0.9; the normal batch
                // then restarts for the sprite. The sort value is bumped afterwards so the next
                // shadow sorts after this one.
                theRenderer.EndSpriteBatch();
                theRenderer.BeginSpriteBatchAdditive();
                theRenderer.bUseForcedDrawSortValue = true;
                theRenderer.fForcedDrawSortValue = 0.9f;
                theRenderer.DrawSpriteToGameCoordinates(shadowSprite, drawWorldCoords.X, drawWorldCoords.Y,
                    r.Width, r.Height, false, this.shadowColor, 0, 0);
                theRenderer.EndSpriteBatch();
                theRenderer.BeginSpriteBatch();

                theRenderer.DrawEffectInWorld(sprite, drawWorldCoords.X, drawWorldCoords.Y,
                    r.Width, r.Height, spriteRotation, drawColor, iSpriteXVariance, mirror,
                    (this.moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint));

                theRenderer.fForcedDrawSortValue += 0.001f;
            }
            else
            {
                theRenderer.DrawEffectInWorld(sprite, drawWorldCoords.X, drawWorldCoords.Y,
                    r.Width, r.Height, spriteRotation, drawColor, iSpriteXVariance, mirror,
                    (this.moveStyle == ParticleMoveStyle.PMS_RotateAroundPoint));
            }

            // Debug mode marks effects that own a trail with a pink cross at drawLoc.
            if (theGame.dungeonMans.bDebugMode)
            {
                if (boundVertexEmitter != null)
                {
                    theGame.theRenderer.DrawDebugLine(
                        new Vector2(drawLoc.X - 0.1f, drawLoc.Y - 0.1f), new Vector2(drawLoc.X + 0.1f, drawLoc.Y + 0.1f), 2, Color.HotPink);
                    theGame.theRenderer.DrawDebugLine(
                        new Vector2(drawLoc.X - 0.1f, drawLoc.Y + 0.1f), new Vector2(drawLoc.X + 0.1f, drawLoc.Y - 0.1f), 2, Color.HotPink);
                }
            }
        }
        /// <summary>
        /// Fixes the position so launch keeps it instead of taking it from the anchor or from
        /// Location; spriteOffset is still added at launch.
        /// </summary>
        public virtual void SetExactLocation(Vector2 exactLocation)
        {
            this.Location = exactLocation;
            this.drawLoc = exactLocation;
            this.bLaunchDrawlocOverridden = true;
        }
        /// <summary>
        /// Runs the end sequence once. The bRemove check makes a second call a no-op, which
        /// ConsumeActor depends on when it cuts another effect short.
        /// </summary>
        public virtual void OnParticleEnd(dmGame theGame)
        {
            if (this.bRemove == true)
            {
                return;
            }

            if (boundVertexEmitter != null)
            {
                // Shutdown lets the trail fade out rather than vanish.
                boundVertexEmitter.Shutdown();          // Will die out over time
            }

            for (int i = 0; i < 8; i++)
            {
                if (string.IsNullOrEmpty(emittersOnEnd[i]) == false)
                {
                    dmEmitter em = theGame.SpawnEmitterFromArchetype(emittersOnEnd[i]);
                    // Emitters with a target spawn at that actor and attach to it when the emitter
                    // archetype asks for anchoring; the rest spawn where this effect ended.
                    if (actorTargetsForEmittersOnEnd[i] != null)
                    {
                        em.SetExactLocation(actorTargetsForEmittersOnEnd[i].Location);
                        em.EndLocation = actorTargetsForEmittersOnEnd[i].Location;
                        if (em.bShouldAnchorEffects)
                        {
                            em.SetAnchorActor(actorTargetsForEmittersOnEnd[i]);
                        }
                    }
                    else
                    {
                        em.SetExactLocation(drawLoc);
                        em.EndLocation = drawLoc;
                    }
                }
            }

            if (spawnItemOnEnd != null)
            {
                bool bShouldSpawnTreasure = true;
                // An item landing on the hero's tile is offered to the hero first, and a treasure
                // drop appears only if the pickup fails.
                if (theGame.dungeonMans != null && this.itemSpawnDestination == theGame.dungeonMans.Location)
                {
                    bShouldSpawnTreasure = !theGame.dungeonMans.TryPickupItem(spawnItemOnEnd);
                }

                if (bShouldSpawnTreasure)
                {
                    dmTreasure newDrop = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
                    newDrop.Location = this.itemSpawnDestination;
                    newDrop.AssignItem(spawnItemOnEnd, newDrop.Location);
                    theGame.theCurrentLevel.AddObjectToTile(newDrop, newDrop.Location.X, newDrop.Location.Y);
                }

                dmEmitter em = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                Vector2 emLocation = this.itemSpawnDestination;
                emLocation.Y -= 0.15f;
                em.SetExactLocation(emLocation);
                em.EndLocation = emLocation;
            }

            if (consumedActor != null)
            {
                // The hero's queued movement is cleared so input given during the carry does not
                // run after landing.
                if ((object)consumedActor is dmHero)
                {
                    theGame.theInput.ClearQueuedMovement();
                }

                consumedActor.bDontDrawMe = false;

                // Places the actor at its target tile and hands back its anchored effects and
                // emitters. It goes onto that tile, or is removed from the game if it was flagged
                // during the carry.
                consumedActor.Location = consumedActorDest;
                consumedActor.smoothMovement.vCurrentPosition = consumedActorDest;
                consumedActor.objectConsumingMe = null;
                consumedActor.bInForcedMovement = false;
                if (consumedActor.Location != consumedActorDest)
                {
                    theGame.AddStringToLog("^1^2ERROR^1 ^ 1~{" + consumedActor.Name + "} " +
                        consumedActorDest.ToString() + " ^2ERROR!^1 You've been sent back to [his] spawn point, " +
                        consumedActor.Location.ToString() + ".");
                }
                if (consumedActor.bRemove == false)
                {
                    consumedActor.anchoredEffects = this.anchoredEffects;
                    consumedActor.anchoredEmitter = this.anchoredEmitter;
                    theGame.theCurrentLevel.AddObjectToTile(consumedActor,
                        theGame.theCurrentLevel.GetTile(consumedActorDest));
                }
                else
                {
                    consumedActor.RemoveMeFromGame(theGame);
                }
                // Releases this effect's hold on the lists now owned by the actor again.
                anchoredEffects = null;
                anchoredEmitter = null;

                if (moveStyle == ParticleMoveStyle.PMS_CurvedJump)
                {
                    // Play landing anim.. dust cloud?
                    dmEmitter em = dmUtilities.theGame.SpawnEmitterFromArchetype("jumping_dust_emitter");
                    em.AssignSpriteForVFX(consumedActor.sprite);
                    Vector2 emLocation = consumedActorDest;
                    emLocation.Y += 0.25f;
                    em.SetExactLocation(emLocation);
                    em.EndLocation = emLocation;
                }
            }
            if (chainTargetQueue != null)
            {
                // Each hop spawns a copy of this archetype that starts where this one ended and
                // aims at the next queued actor, sharing the queue; three queued actors give three
                // more hops.
                if (chainTargetQueue.Count > 0)
                {
                    dmParticleEffect chainEffect = theGame.SpawnParticleEffectFromArchetype(ArchetypeName);
                    if (chainEffect != null)
                    {
                        dmActor target = chainTargetQueue.Dequeue();

                        chainEffect.sprite.drawSort = 0.0f;        // Draw on top
                        chainEffect.destination = target.Location;
                        chainEffect.Location = this.drawLoc;
                        chainEffect.SetChainQueue(chainTargetQueue);

                        // New effects made during an update go to the deferred lists so the lists
                        // being iterated are not changed mid-loop.
                        if (theGame.bDuringUpdate)
                        {
                            theGame.objectsToAddAfterUpdate.Add(chainEffect);
                            theGame.actorsToAddAfterUpdate.Add(chainEffect);
                        }
                        else
                        {
                            theGame.allObjects.Add(chainEffect);
                            theGame.allActors.Add(chainEffect);
                            theGame.allUpdateActors.Add(chainEffect);
                        }
                    }
                }
            }

            if (payloadList != null)
            {
                foreach (dmAttackRecord record in payloadList)
                {
                    record.DeliverPayload(theGame);
                }
            }

            // Runs a public dmSpecialPower method found by name, adding the "dmscript_" prefix
            // when missing. It is called on the named power archetype if one is set, otherwise on
            // a fresh instance, with invoker, target and this effect as arguments.
            if (script_runOnEnd != null && script_runOnEnd != "")
            {
                string actualMethod = script_runOnEnd;
                if (actualMethod.StartsWith("dmscript_") == false)
                {
                    actualMethod = "dmscript_" + actualMethod;
                }

                object[] prms = new object[3] { script_actorInvoker, script_actorTarget, this };

                dmSpecialPower spower = null;
                if (string.IsNullOrEmpty(this.script_archetypeOfPower) == false)
                {
                    spower = (dmSpecialPower)theGame.GetGenerationDataArchetype(this.script_archetypeOfPower);
                }
                else
                {
                    spower = new dmSpecialPower();
                }
                System.Reflection.MethodInfo method = typeof(dmSpecialPower).GetMethod(actualMethod); // script_runOnEnd
                method.Invoke(spower, prms);
            }
            
            // The banner script follows the same naming rule but is always invoked on a fresh
            // dmSpecialPower.
            if (this.script_bannerDrop != null && this.script_bannerDrop != "")
            {
                string actualMethod = this.script_bannerDrop;
                if (actualMethod.StartsWith("dmscript_") == false)
                {
                    actualMethod = "dmscript_" + actualMethod;
                }
                object[] prms = new object[3] { this.script_actorInvoker, this.script_actorTarget, this };
                System.Reflection.MethodInfo method = (typeof(dmSpecialPower)).GetMethod(actualMethod);    // script_bannerDrop
                dmSpecialPower local = new dmSpecialPower();
                method.Invoke(local, prms);
            }

            // Drops actor references and the game suspension before removal, so a finished effect
            // no longer pauses play.
            this.script_actorInvoker = null;
            this.script_actorTarget = null;
            this.bSuspendGameWhileExists = false;
            RemoveMeFromGame(theGame);
        }
        /// <summary>
        /// Takes an actor off its tile, hides it and carries it until the end, when it lands on
        /// destinationTile. If another particle already holds the actor, that one is ended first,
        /// which places the actor on that effect's target tile before it is taken from there.
        /// </summary>
        public virtual void ConsumeActor(dmActor consumeMe, LocValue destinationTile, dmGame theGame)
        {
            if (consumeMe.objectConsumingMe != null &&
                (object)(consumeMe.objectConsumingMe) is dmParticleEffect)
            {
                dmParticleEffect pfx = (dmParticleEffect)(consumeMe.objectConsumingMe);
                pfx.OnParticleEnd(theGame);     // Must shortcut the other effect
            }
            this.consumedActor = consumeMe;
            this.consumedActorDest = destinationTile;
            this.consumedActor.bDontDrawMe = true;
            WorldTile wt = theGame.theCurrentLevel.GetTile(this.consumedActor.Location);
            wt.RemoveObjectFromContainedList(this.consumedActor);
            // The game stays suspended while the actor is carried.
            this.bSuspendGameWhileExists = true;
            this.consumedActor.objectConsumingMe = this;
            // Takes over the actor's anchored effects and emitters, so Update moves them with the
            // effect and OnParticleEnd can hand them back.
            this.anchoredEffects = this.consumedActor.anchoredEffects;
            this.consumedActor.anchoredEffects = null;
            this.anchoredEmitter = this.consumedActor.anchoredEmitter;
            this.consumedActor.anchoredEmitter = null;
        }
    }
}
