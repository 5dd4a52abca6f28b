/*
 * Defines a base world object, a drawable actor built from archetypes, an actor that updates every
 * frame, and a gateway that leads to other levels. An archetype is filled from key/value entity
 * definitions by BuildFromEntityDef. Each spawned instance copies the archetype through
 * InitFromArchetype, with each override copying its own fields before calling base, and
 * PostCreateCleanup then finishes setup. Saving writes the subclass element first and then calls
 * base, so a gateway emits dmGateway, dmActor and dmObject elements in that order. Loading reads
 * them positionally in the same order, and objects flagged with bNeedPostLoadCleanup finish in
 * PostLoadCleanup. RemoveMeFromGame only flags the object and queues it on the game's removal
 * list.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    public partial class dmObject
    {
        public int m_id;

        public string ArchetypeName;

        /// <summary>
        /// Tile coordinates; smooth movement writes it only when the actor arrives, so during a
        /// move it still holds the previous tile.
        /// </summary>
        public LocValue Location;
        public int iTexture;
        public bool bDrawAsCharacter;
        public string drawChar;
        public Color characterColor;
        public bool bFacingRight;

        public bool bBlockTileEntry;
        public bool bBlockSameArchetype;
        public string Name;

        /// <summary>
        /// Set by RemoveMeFromGame; it marks the object for deferred removal rather than removing
        /// it immediately.
        /// </summary>
        public bool bRemove = false;
        /// <summary>
        /// Copied from the archetype in InitFromArchetype; nothing in this class reads it.
        /// </summary>
        public bool bSuspendGameWhileExists;
        /// <summary>
        /// Set by dmGateway.ReadFromSaveGame so that its sprite lookup and emitter setup can run in
        /// PostLoadCleanup once the world has loaded.
        /// </summary>
        public bool bNeedPostLoadCleanup = false;

        public dmObject() {
            bRemove = false;
            bSuspendGameWhileExists = false;
            bNeedPostLoadCleanup = false;
        }

        /// <summary>
        /// Base version stores nothing; dmActor overrides it to keep the sprite, so plain objects
        /// ignore sprite assignment.
        /// </summary>
        public virtual void AssignSprite(dmSprite _sprite)
        {
            
        }

        /// <summary>
        /// Resolves the name through the game's renderer and then dispatches to the virtual
        /// dmSprite overload, so a subclass's storage and post-processing (random X variance,
        /// gateway draw sort) also apply to sprites assigned by name.
        /// </summary>
        public virtual void AssignSprite(String strSprite)
        {
            dmSprite sprite = dmUtilities.theGame.theRenderer.GetSpriteByName(strSprite);
            AssignSprite(sprite);

        }

        /// <summary>
        /// Writes location and name as child elements; ReadFromSaveGame reads them back by
        /// position, so the child order here must not change.
        /// </summary>
        public virtual void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmObject");
            {
                writer.WriteElementString("locationX", Location.X.ToString());
                writer.WriteElementString("locationY", Location.Y.ToString());
                writer.WriteElementString("name", Name);
            }
            writer.WriteEndElement();   //dmObject
        }

        /// <summary>
        /// Does nothing unless the reader sits on a dmObject start element; the children are then
        /// consumed strictly in write order, X, Y and name, and the closing tag is read last so the
        /// reader ends just past this object.
        /// </summary>
        public virtual void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmObject")
            {
                // Steps past the start tag so the next read lands on the first child element.
                reader.Read();      //read the open elementstring
                {
                    // Each ReadElementContentAsInt call consumes one whole element and advances,
                    // which is why the names of the children are never checked.
                    int x = reader.ReadElementContentAsInt();
                    int y = reader.ReadElementContentAsInt();
                    Location.X = x;
                    Location.Y = y;
                    Name = reader.ReadElementContentAsString();
                }
                reader.ReadEndElement();    //dmObject
            }
        }
        public virtual void PostCreateCleanup()
        {
             
        }

        public virtual void PostLoadCleanup(dmGame theGame)
        {

        }

        /// <summary>
        /// Copies the identity fields shared by every object type. Subclass overrides call this
        /// last, after their own fields are copied.
        /// </summary>
        public virtual void InitFromArchetype(dmObject _arc)
        {
            Name = _arc.Name;
            ArchetypeName = _arc.ArchetypeName;
            bSuspendGameWhileExists = _arc.bSuspendGameWhileExists;
        }

        /// <summary>
        /// The default reports true and has no side effects; dmGateway overrides it to record
        /// itself on the hero and log its destination.
        /// </summary>
        public virtual bool OnTouchHero(ref dmActor hero, dmGame theGame)
        {
           return true; 
        }

        public virtual void BuildFromEntityDef(dvDefInfo def)
        {
            // Uses the definition's "name" only when no name is set yet, so a name assigned
            // earlier wins.
            Name = Name == null ? def.GetKey("name") : Name;
        }

        /// <summary>
        /// Decides whether the encroacher may share this object's tile. The first rule lets
        /// same-archetype actors overlap only when neither one blocks its own archetype. Because
        /// the dmActor constructor sets bBlockSameArchetype to true, that rule applies only when
        /// both definitions clear it. A creature never blocks an encroacher that moves through
        /// creatures. Otherwise entry is allowed exactly when this object does not block tile
        /// entry.
        /// </summary>
        public virtual bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (!encroacher.bBlockSameArchetype && !this.bBlockSameArchetype)
            {
                if (encroacher.ArchetypeName == ArchetypeName)
                    return true;
            }
            if (encroacher.bMoveThruCreatures && this is dmCreature)
                return true;

            return !bBlockTileEntry;
        }

        /// <summary>
        /// The default reports false; overrides react to an actor stepping onto them in the given
        /// direction.
        /// </summary>
        public virtual bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            return false;
        }

        public virtual void RemoveMeFromGame(dmGame theGame)
        {
            // The flag is set even when the game has no removal list, so the object is still
            // marked as removed.
            bRemove = true;
            if (theGame.objectsToRemove != null)
            {
                theGame.objectsToRemove.Add(this);
            }
        }

        public virtual void GetNameAndDescription(ref string strName, ref String strDescription)
        {

        }
    }

    /// <summary>
    /// An object with a sprite, health, lighting, drawing state and tile-to-tile smooth movement.
    /// It is configured from entity-definition keys and copied from archetypes.
    /// </summary>
    public class dmActor : dmObject
    {
       public String spriteName;
       public dmSprite sprite;
       /// <summary>
       /// Random horizontal sprite offset chosen in AssignSprite when the sprite allows variation;
       /// instances copied from an archetype inherit the archetype's roll.
       /// </summary>
       public int spriteXVariance;

       /// <summary>
       /// Set by dmGateway.OnTouchHero when the hero touches a gateway.
       /// </summary>
       public dmGateway standingOnGateway;

       public bool bDebugMode;

       /// <summary>
       /// Health as written in the definition; InitFromArchetype resolves it through GetIntValue
       /// into maxHealth for each new instance.
       /// </summary>
       public string strMaxHealth;
       public int health;
       public int maxHealth;
       public int baseHealth;
       public bool bCanTakeDamage;
       public bool bKilledAndNeedToHandleDeadEvent;
       public bool bDead;
       public bool bInSuspendedDeathCinemaState;
       public dmActor myKiller;
       public bool bMoveThruCreatures;
       public bool bDontDrawMe;
       public bool bSkipDrawingThisUpdate;

       public int iMoney;
       public bool bDontSave;
       public int iLightRadius;
       public bool bBlockLOS;
       /// <summary>
       /// Effects and emitters tied to this actor; RemoveMeFromGame removes each one along with the
       /// actor.
       /// </summary>
       public List<dmParticleEffect> anchoredEffects;
       public List<dmEmitter> anchoredEmitter;
       public dmObject objectConsumingMe;

       /// <summary>
       /// Advanced by frame time in UpdateActorUpdate and wrapped so that it stays within one
       /// second.
       /// </summary>
       public float glowEffectTimer;
       public Color glowEffectColor;
       public bool bChampionGlowEffect;
       
       public bool bInvisible;
       /// <summary>
       /// Overwritten with Location at the start of every frame update, so it holds the position
       /// from before this tick's movement.
       /// </summary>
       public LocValue preSpecialMovementLocation;
       /// <summary>
       /// -1 means no room has been assigned.
       /// </summary>
       public int assignedRoom;
       /// <summary>
       /// Vertical draw offset; smooth movement switches it between -18 while in transit and -16 at
       /// rest.
       /// </summary>
       public int iVerticalOffsetFromBottomOfSprite;
       public int iHorizontalOffsetFromLeftOfTile;

       public ActorSmoothMovement smoothMovement;
       /// <summary>
       /// True between BeginSmoothMove and arrival; drawing and GetWorldPosition use the
       /// interpolated position while it is set.
       /// </summary>
       private bool bIsMovingSmoothly;
       public bool bInForcedMovement; 

       public string strIdleAnimation = "";
       public string strChatterTable = "";
       public int iRoundsTillChatter; 

       public string strSelfDecay = "";
       /// <summary>
       /// Guards the once-per-round decay and chatter countdowns. It is set in UpdateActorUpdate
       /// and cleared by EndOfTurnRecovery.
       /// </summary>
       protected bool bProcessedAmbientUpdateThisGameRound;
       /// <summary>
       /// Rounds left before self-removal, loaded from strSelfDecay in PostCreateCleanup and saved
       /// with the actor.
       /// </summary>
       public int iSelfDecayTimer;

       public bool bDontSwapWithHero;

       public bool bCanNeverBeTossed;

       public bool bDrawUnderFogOfWar;

       public bool bDrawOnlyBorder;

       public bool bSpriteShouldRotate;
       public float spriteRotateSpeed;
       public float spriteRotationRads;

       /// <summary>
       /// Remaining shake time in seconds; while positive, drawing jitters the offsets and counts
       /// it down by frame time.
       /// </summary>
       public float fActorShake;

       /// <summary>
       /// Extra scale on top of the sprite's natural size: 0 draws at 1x and 0.5 draws at 1.5x.
       /// </summary>
       public float fActorDrawScale;

       public int polymorhpicSprite_randomNumber;
       public bool polymorphicSprite_cantBeMatched;
       public bool polymorphicSprite_bIsPolymorphic;
       
        public dmActor()
        {
            bDebugMode = false;
            iLightRadius = 0;
            // Actors block their own archetype by default, which switches off the first rule of
            // EncroachedBy.
            bBlockSameArchetype = true;
            anchoredEffects = new List<dmParticleEffect>();
            anchoredEmitter = new List<dmEmitter>();
            assignedRoom = -1;
            bBlockLOS = false;
            glowEffectTimer = 0;
            bDontDrawMe = false;
            // Staggers the first chatter; with a non-negative RandomInt this gives 10 to 49
            // rounds.
            iRoundsTillChatter = 10+(dmUtilities.RandomInt()%40);
        }
        
        /// <summary>
        /// Positions are in tiles, matching fTilesPerSecond. Location is left unchanged here and is
        /// only set on arrival by UpdateSmoothMovement. The tick counter restarts for
        /// HalfDoneSmoothMoving.
        /// </summary>
        public void BeginSmoothMove(Vector2 vStartPosition, Vector2 newDestination, float fTilesPerSecond)
        {
            smoothMovement.vDestinationPosition = newDestination;
            smoothMovement.fTilesPerSecond = fTilesPerSecond;
            smoothMovement.vCurrentPosition = vStartPosition;
            smoothMovement.iMoveTicks = 0;
            bIsMovingSmoothly = true;
        }

        /// <summary>
        /// Moves the interpolated position toward the destination by speed times delta time and
        /// snaps to it on arrival or overshoot. Example: from (0,0) to (1,0) at 4 tiles per second
        /// with a delta of 0.5, the step of 2 lands at (2,0). The remaining vector (-1,0) has a dot
        /// product of -1 with the direction (1,0), so the actor snaps to (1,0) and stops.
        /// </summary>
        public void UpdateSmoothMovement(double fDeltaTime)
        {
            // Undrawn actors do not advance, so their move neither progresses nor completes while
            // hidden.
            if (bDontDrawMe)
                return;

            Vector2 vToDestination = (smoothMovement.vDestinationPosition - smoothMovement.vCurrentPosition);
            smoothMovement.iMoveTicks++;
            double distFromDirection = smoothMovement.fTilesPerSecond * fDeltaTime;

            vToDestination.Normalize();
            // Normalizing a zero vector yields NaN, which means the actor already stands on the
            // destination, so the move ends immediately.
            if (float.IsNaN(vToDestination.X))
            {
                bIsMovingSmoothly = false;
                Location = (LocValue)smoothMovement.vDestinationPosition;
                smoothMovement.vCurrentPosition = smoothMovement.vDestinationPosition;
                iVerticalOffsetFromBottomOfSprite = -16;
                return;
            }
            smoothMovement.vCurrentPosition.X += (float)(vToDestination.X * distFromDirection);
            smoothMovement.vCurrentPosition.Y += (float)(vToDestination.Y * distFromDirection);

            Vector2 vNewToDestination = (smoothMovement.vDestinationPosition - smoothMovement.vCurrentPosition);
            // A dot product of zero or less means the step reached or passed the destination, so
            // the remaining vector no longer points forward.
            float currentDot = Vector2.Dot(vToDestination, vNewToDestination);
            if (currentDot <= 0.0f)
            {
                bIsMovingSmoothly = false;
                Location = (LocValue)smoothMovement.vDestinationPosition;
                smoothMovement.vCurrentPosition = smoothMovement.vDestinationPosition;
                iVerticalOffsetFromBottomOfSprite = -16;
            }
            else
            {
                iVerticalOffsetFromBottomOfSprite = -18;
            }
        }

        /// <summary>
        /// True once no smooth move is in progress, including before any move has started.
        /// </summary>
        public bool DoneSmoothMoving()
        {
            return !bIsMovingSmoothly;
        }

        /// <summary>
        /// False only during ticks 1 to 4 of an active move. A move that has not ticked yet, or
        /// that has run more than 4 ticks, counts as half done.
        /// </summary>
        public bool HalfDoneSmoothMoving()
        {
            if (smoothMovement.iMoveTicks == 0)
                return true;
            if (smoothMovement.iMoveTicks > 4)
                return true;
            return !bIsMovingSmoothly;
        }

        /// <summary>
        /// Measures how much of the current tile remains along the direction of travel. On each
        /// axis it takes the fractional position, flipped to 1 minus the fraction when moving in
        /// the positive direction, and weights it by that axis's share of the direction. Example:
        /// at (2.25, 5.0) heading to (3, 5), x becomes 0.75 with weight 1 and y has weight 0, so
        /// the result is 0.75.
        /// </summary>
        public float PercentRemainingInCurrentTileDuringSmoothMove()
        {
            Vector2 vTravelDir = (smoothMovement.vDestinationPosition - smoothMovement.vCurrentPosition);
            vTravelDir.Normalize();
            float x = smoothMovement.vCurrentPosition.X - (float)Math.Floor(smoothMovement.vCurrentPosition.X);
            float y = smoothMovement.vCurrentPosition.Y -  (float)Math.Floor(smoothMovement.vCurrentPosition.Y);

            if (vTravelDir.X > 0)
                x = 1.0f - x;
            if (vTravelDir.Y > 0)
                y = 1.0f - y;
            

            vTravelDir.X = Math.Abs(vTravelDir.X);
            vTravelDir.Y = Math.Abs(vTravelDir.Y);
            x = x * (vTravelDir.X / (vTravelDir.X + vTravelDir.Y));
            y = y * (vTravelDir.Y / (vTravelDir.X + vTravelDir.Y));

            float p = x + y;
            MathHelper.Clamp(p, 0.0f, 1.0f);
            return p;
        }

        public virtual void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {

        }

        public virtual void UI_ReceiveItemsFrom(dmActor giver, string strArchetype, int iQuantity)
        {

        }

        public virtual void UI_FinishGivingItemsTo(dmActor taker, string strArchetype, int iQuantity)
        {

        }

        /// <summary>
        /// Picks a random X variance only when the sprite allows more than one position; the result
        /// is RandomInt modulo the variance.
        /// </summary>
        public override void AssignSprite(dmSprite _sprite)
        {
            sprite = _sprite;
            if (_sprite.iXVariance > 1)
            {
                spriteXVariance = dmUtilities.RandomInt() % sprite.iXVariance;
            }
        }

        /// <summary>
        /// The archetype must be a dmActor, or the cast throws. Health starts full at the resolved
        /// maximum. Base is called last so that the shared name and identity fields are also
        /// copied.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmActor arc = (dmActor)_arc;
            
            spriteName = arc.spriteName;
            sprite = arc.sprite;
            spriteXVariance = arc.spriteXVariance;

            bBlockTileEntry = arc.bBlockTileEntry;
            bBlockSameArchetype = arc.bBlockSameArchetype;

            strMaxHealth = arc.strMaxHealth;
            maxHealth = dmUtilities.GetIntValue(strMaxHealth);
            health = maxHealth;
            bCanTakeDamage = arc.bCanTakeDamage;

            bMoveThruCreatures = arc.bMoveThruCreatures;

            bDontSave = arc.bDontSave;
            iLightRadius = arc.iLightRadius;
            iMoney = arc.iMoney;
            bBlockLOS = arc.bBlockLOS;

            bDontDrawMe = arc.bDontDrawMe;
            bInvisible = arc.bInvisible;

            strIdleAnimation = arc.strIdleAnimation;
            strChatterTable = arc.strChatterTable;

            iVerticalOffsetFromBottomOfSprite = arc.iVerticalOffsetFromBottomOfSprite;
            iHorizontalOffsetFromLeftOfTile = arc.iHorizontalOffsetFromLeftOfTile;

            strSelfDecay = arc.strSelfDecay;
            bCanNeverBeTossed = arc.bCanNeverBeTossed;

            polymorphicSprite_bIsPolymorphic = arc.polymorphicSprite_bIsPolymorphic;
            bDrawUnderFogOfWar = arc.bDrawUnderFogOfWar;

            bSpriteShouldRotate = arc.bSpriteShouldRotate;
            spriteRotateSpeed = arc.spriteRotateSpeed;

            base.InitFromArchetype(_arc);
        }

        /// <summary>
        /// Writes the actor's element and then the base object's element, giving dmActor followed
        /// by dmObject; the read below depends on that sequence.
        /// </summary>
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmActor");
            {
                writer.WriteElementString("health", health.ToString());
                writer.WriteElementString("maxHealth", maxHealth.ToString());
                writer.WriteElementString("baseHealth", baseHealth.ToString());
                writer.WriteElementString("assignedroom", assignedRoom.ToString());
                writer.WriteElementString("money", iMoney.ToString());
                writer.WriteElementString("decay", iSelfDecayTimer.ToString());
            }
            writer.WriteEndElement();   //dmActor
            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Reads the six integers in exactly the written order, then lets base consume the dmObject
        /// element that follows. When the reader is not on a dmActor element, only base runs.
        /// </summary>
        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmActor")
            {
                reader.ReadStartElement();      //read the open elementstring 
                {
                    health = reader.ReadElementContentAsInt();
                    maxHealth = reader.ReadElementContentAsInt();
                    baseHealth = reader.ReadElementContentAsInt();
                    assignedRoom = reader.ReadElementContentAsInt();
                    iMoney = reader.ReadElementContentAsInt();
                    iSelfDecayTimer = reader.ReadElementContentAsInt();
                }
                reader.ReadEndElement();    //dmActor
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            return base.EncroachedBy(encroacher, theGame);
        }

        public virtual void Encroach(dmObject target, dmGame theGame)
        {

        }

        /// <summary>
        /// The base version only raises the forced-movement flag; overrides may use the end
        /// location.
        /// </summary>
        public virtual void PrepareForSpecialMovement(LocValue rushEndLoc)
        {
            bInForcedMovement = true;
        }

        /// <summary>
        /// Example: health 15 of 20 gives 0.75. A maxHealth of zero makes the float division
        /// produce infinity or NaN rather than throw.
        /// </summary>
        public virtual float GetHealthRatio()
        {
            return ((float)health/(float)maxHealth);
        }

        public virtual void SeenBy(dmCreature viewer, dmGame theGame)
        {

        }

        public virtual bool CanBeTargetedAndDamagedByHero()
        {
            return false;
        }

        /// <summary>
        /// A tile is rejected when it is clipped, is a wall, or holds any object that blocks tile
        /// entry; this base version leaves fExtraCost unchanged.
        /// </summary>
        public virtual bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped)
                return false;

            if (tile.IsWall())
                return false;

            foreach (dmObject obj in tile.ContainedObjects())
            {
                if (obj.bBlockTileEntry)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the definition's key/value pairs with its internal cursor. ResetCounter makes the
        /// walk start at the first pair, and Advance moves to the next one each pass. Keys are
        /// lower-cased, so matching ignores case; unknown keys are skipped, and a repeated key
        /// keeps its last value. Base is not called, so the name fallback in dmObject does not run
        /// for actors.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null;
            String value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "sprite":
                        value = value.ToLowerInvariant();
                        spriteName = value;
                        break;
                    case "bblocktileentry":
                         bBlockTileEntry = dmUtilities.ParseBoolean(value);
                        break;
                    case "bblocksamearchetype":
                        bBlockSameArchetype = dmUtilities.ParseBoolean(value);
                        break;
                    case "name":
                        Name = value;
                        break;
                    // Kept as text so that each instance resolves its own maximum in
                    // InitFromArchetype.
                    case "health":
                        strMaxHealth = value;
                        break;
                    case "cantakedamage":
                        bCanTakeDamage = dmUtilities.ParseBoolean(value);
                        break;
                    case "bdontsave":
                        bDontSave = dmUtilities.ParseBoolean(value);
                        break;
                    case "lightradius":
                        iLightRadius = dmUtilities.GetIntValue(value);
                        break;
                    case "money":
                        iMoney = dmUtilities.GetIntValue(value);
                        break;
                    case "blocklos":
                        bBlockLOS = dmUtilities.ParseBoolean(value);
                        break;
                    case "dontdraw":
                        bDontDrawMe = dmUtilities.ParseBoolean(value);
                        break;
                    case "invisible":
                        bInvisible = dmUtilities.ParseBoolean(value);
                        break;
                    case "notoss":
                        bCanNeverBeTossed = dmUtilities.ParseBoolean(value);
                        break;
                    case "idle":
                        strIdleAnimation = value.ToLowerInvariant();
                        break;
                    case "chattertable":
                        strChatterTable = value.ToLowerInvariant();
                        break;
                    case "selfdecay":
                        strSelfDecay = value.ToLowerInvariant();
                        break;
                    case "yoffsetfrombottom":
                        iVerticalOffsetFromBottomOfSprite = dmUtilities.GetIntValue(value);
                        break;
                    case "xoffsetfromleft":
                        iHorizontalOffsetFromLeftOfTile = dmUtilities.GetIntValue(value);
                        break;
                    case "polymorphicsprite":
                        polymorphicSprite_bIsPolymorphic = dmUtilities.ParseBoolean(value);
                        break;
                    case "drawinfow":
                        bDrawUnderFogOfWar = dmUtilities.ParseBoolean(value);
                        break;
                    // Any rotate speed also switches rotation on.
                    case "spriterotatespeed":
                        spriteRotateSpeed = dmUtilities.GetFloatValue(value);
                        bSpriteShouldRotate = true;
                        break;
                }
                def.Advance();
            }
        }

        public virtual bool PickupCoins(dmCoins coinGet)
        {
            return false;
        }

        public virtual bool TryPickupItem(dmItem itam)
        {
            return false;
        }

        /// <summary>
        /// Removes every anchored effect and emitter before flagging the actor itself; the lists
        /// keep their entries. Polymorphic actors also report their archetype to the current level,
        /// when one exists.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {
            if (anchoredEffects != null)
            {
                foreach (dmParticleEffect effect in anchoredEffects)
                {
                    if (effect != null)
                        effect.RemoveMeFromGame(theGame);
                }
            }

            if (anchoredEmitter != null)
            {

                foreach (dmEmitter emitter in anchoredEmitter)
                {
                    if (emitter != null)
                        emitter.RemoveMeFromGame(theGame);
                }
            }

            if (polymorphicSprite_bIsPolymorphic && theGame.theCurrentLevel != null)
            {
                theGame.theCurrentLevel.AddPolymorphicActorArcToUpdate(ArchetypeName);
            }

            base.RemoveMeFromGame(theGame);
           
        }

        public virtual void AlertDoorOpen(dmDoor dmDoor, dmActor pOpener)
        {
            
        }

        public virtual float DetermineMagicScore()
        {
            return 1.0f;
        }

        public virtual int GetStatusEffectBonus()
        {
            return 0;
        }

        public virtual void RecalculateStats()
        {
            
        }

        public virtual void TriggeredBy(dmActor trigger)
        {

        }

        public virtual bool AllowObjectToBeUsed(dmUsableActor dmUsableActor, dmActor user, dmGame theGame)
        {
            return true;
        }

        public virtual int TakeDamage(int incomingDamage, dmActor theAttacker)
        {
            return 0;
        }

        public virtual int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            return 0;
        }

        /// <summary>
        /// Clearing the flag lets the next round's decay and chatter countdowns run once more.
        /// </summary>
        public virtual void EndOfTurnRecovery()
        {
            bProcessedAmbientUpdateThisGameRound = false;
        }

        public virtual void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            DrawActor(theGame, theRenderer, false);
        }

        /// <summary>
        /// Draws the actor only when its tile passes visibility. Debug mode or bDrawUnderFogOfWar
        /// skips the checks. Otherwise unexplored or unlit tiles hide the actor, and lit non-wall
        /// tiles outside the hero's line of sight draw it only when CanDrawInOutOfLOSAsMemory
        /// allows. An actor whose Location has no tile is never drawn.
        /// </summary>
        public virtual void DrawActor(dmGame theGame, wg2DRenderer theRenderer, bool bSeeThroughStyle)
        {
            if (fActorShake > 0.0f)
            {
                fActorShake -= (float)theGame.frameDeltaTime;
            }

            WorldTile  tileForActor = theGame.theCurrentLevel.GetTile(Location);
            if (tileForActor == null)
                return;
            if (!theGame.dungeonMans.bDebugMode && !bDrawUnderFogOfWar)
            {
                if (tileForActor.bExplored == false)
                    return;
                if (tileForActor.bIsLit == false)
                    return;
                if (tileForActor.bHasHeroLOS == false && tileForActor.IsWall() == false )
                {
                    if (!tileForActor.bIsLit || !CanDrawInOutOfLOSAsMemory())
                        return;
                }
            }

            // Uses the tile's tint by default. Invisible actors are drawn faint, with the hero
            // fainter-grey at half alpha so the player can still see it, and see-through style
            // uses a half-transparent grey.
            Color drawColor = tileForActor.tintColor;
            if (bInvisible)
            {
                if (this is dmHero)
                    drawColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                else
                    drawColor = new Color(0.1f, 0.1f, 0.1f, 0.1f);
            }
            else if (bSeeThroughStyle)
            {
                drawColor = new Color(128, 128, 128, 128);
            }

            // Shake jitter is applied by changing the offset fields themselves, so the originals
            // are saved here and restored after drawing; without that the jitter would pile up
            // frame after frame.
            int saveHorizontalOffset = iHorizontalOffsetFromLeftOfTile;
            int saveVerticalOffset = iVerticalOffsetFromBottomOfSprite;
            if (fActorShake>0.0f)
            {
                iHorizontalOffsetFromLeftOfTile += dmUtilities.RollDice("1d5-3");
                iVerticalOffsetFromBottomOfSprite += dmUtilities.RollDice("1d5-3");

            }

            // Example: a 32-pixel sprite with a draw scale of 0.5 draws 48 pixels wide.
            sprite.ScreenWidth = (int)(sprite.Width + (sprite.Width * fActorDrawScale));
            sprite.ScreenHeight = (int)(sprite.Height + (sprite.Height * fActorDrawScale));

            if (bSpriteShouldRotate)
            {
                // The speed is in turns per second (6.28 radians per turn), and the direction
                // flips with facing.
                spriteRotationRads += (float)theGame.frameDeltaTime * spriteRotateSpeed * 6.28f * (bFacingRight?1:-1);
            }

            if (bIsMovingSmoothly)
            {
                theRenderer.DrawActor(this, drawColor, smoothMovement.vCurrentPosition);
                
            }
            else
            {
                theRenderer.DrawActor(this, drawColor);
                
            }

            iHorizontalOffsetFromLeftOfTile = saveHorizontalOffset;
            iVerticalOffsetFromBottomOfSprite = saveVerticalOffset;
        }

        public virtual bool CanDrawInOutOfLOSAsMemory()
        {
            return true;
        }

        /// <summary>
        /// Returns the interpolated position during a smooth move and the tile location otherwise,
        /// so callers follow the sprite rather than the logical tile.
        /// </summary>
        public virtual Vector2 GetWorldPosition()
        {
            if (bIsMovingSmoothly)
                return smoothMovement.vCurrentPosition;

            return (Vector2)Location;
        }

        /// <summary>
        /// Square range test on each axis. Example: with the camera at (10,10) and a range of 5, an
        /// actor at (15,4) passes on X with a distance of 5 but fails on Y with 6.
        /// </summary>
        public virtual bool InDrawRange(int iXCameraPos, int iYCameraPos, int iRange)
        {
            if (Math.Abs(iXCameraPos - Location.X) > iRange)
                return false;
            if (Math.Abs(iYCameraPos - Location.Y) > iRange)
                return false;

            return true;
        }

        public virtual bool ShouldReactToKillingHero(dmHero victim)
        {
            return false;
        }

        public virtual List<dmSprite> SpritesToDrawInDialogBox()
        {
            List<dmSprite> mySprites = new List<dmSprite>();
            mySprites.Add(sprite);
            return mySprites;
        }

        /// <summary>
        /// Looks up the power archetype and spawns a default power seed at the given location with
        /// this actor as owner. The cast throws if the archetype is not a dmSpecialPower.
        /// </summary>
        public virtual dmPowerSeed PlantPowerSeed( string powerArc, LocValue plantLocation, int plantDuration )
        {
            dmGame theGame = dmUtilities.theGame;
            dmSpecialPower powerArchetype = (dmSpecialPower)theGame.GetGenerationDataArchetype(powerArc);
            dmPowerSeed seed = (dmPowerSeed)theGame.SpawnActorFromArchetype("default_powerseed");
            seed.PlantSeed(theGame, plantLocation, plantLocation, plantDuration, false, false, powerArchetype, this);

            return seed;
        }
        
    }

    /// <summary>
    /// Adds per-frame updating: animation and glow every frame, and self-decay and chatter once per
    /// game round.
    /// </summary>
    public class dmUpdateActor : dmActor
    {
        public dmUpdateActor()
        {
           
        }
        /// <summary>
        /// Overrides add their own per-frame work and then call this to run the shared update.
        /// </summary>
        public virtual void Update(dmGame theGame)
        {
            UpdateActorUpdate(theGame);
        }

        protected void UpdateActorUpdate(dmGame theGame)
        {
            bool bAnimationEnded;
            // When the animation has finished, currentAnim is cleared, and the returned frame is
            // written to the sprite's animation coordinates.
            Vector2 animCurrentFrame = theGame.theRenderer.UpdateAnimatedSprite(theGame.frameDeltaTime, this, out bAnimationEnded);
            if (bAnimationEnded)
            {
                sprite.currentAnim = null;
            }

            sprite.xAnimLoc = (int)animCurrentFrame.X;
            sprite.yAnimLoc = (int)animCurrentFrame.Y;

            preSpecialMovementLocation = Location;

            glowEffectTimer += (float)(theGame.frameDeltaTime);
            if (glowEffectTimer > 1.0f)
                glowEffectTimer -= 1.0f;

            // Everything after this point runs only on ticks that advance the world, not on every
            // rendered frame.
            if (!theGame.bUpdateWorldThisTick)
                return;

            
            // The flag stops a second update in the same round from counting down twice;
            // EndOfTurnRecovery resets it.
            if (!bProcessedAmbientUpdateThisGameRound)
            {
                if (strSelfDecay != null && strSelfDecay != "" )
                {
                    iSelfDecayTimer--;
                    // Example: a selfdecay of "3" sets the timer to 3 in PostCreateCleanup, and
                    // the actor is removed in the third round.
                    if (iSelfDecayTimer <= 0)
                    {
                        RemoveMeFromGame(theGame);
                    }
                }

                if (strChatterTable != null && strChatterTable != "")
                {
                    iRoundsTillChatter--;
                    // Chatter fires when the countdown drops below zero; DoChatter then pushes it
                    // back up.
                    if (iRoundsTillChatter < 0)
                    {
                        DoChatter();
                    }
                }
                bProcessedAmbientUpdateThisGameRound = true;
            }
           
        }

        /// <summary>
        /// Speaks only when the hero is within 10 tiles. In that case a line rolled from the
        /// chatter table is logged with the hero's name in slot 0, and the next chatter comes 20
        /// plus 1d30 rounds later. With no hero nearby it retries after 12 rounds.
        /// </summary>
        public virtual void DoChatter()
        {
            dmHero pHero = dmUtilities.theGame.dungeonMans;
            if (pHero != null)
            {
                if ( Location.FlatTileDistanceFrom(pHero.Location) <= 10 )
                {
                    String[] userStrings = new String[10];

                    userStrings[0] = pHero.Name;
                    if (userStrings[0] == null)
                        userStrings[0] = "Hero";
                    dmUtilities.AddStringToLog("^6" + Name + "^7: " + dmUtilities.RollOnTable(strChatterTable, 0, userStrings) + "^D ");

                    iRoundsTillChatter += 20 + dmUtilities.RollDice("1d30");
                    return;
                }
            }
            iRoundsTillChatter += 12;
        }

        /// <summary>
        /// Runs after creation: it starts the idle animation when one is named and loads the decay
        /// countdown from its definition string.
        /// </summary>
        public override void PostCreateCleanup()
        {

            if (strIdleAnimation != null && strIdleAnimation != "")
            {
                sprite.PlayAnim(strIdleAnimation, dmUtilities.theGame.theRenderer);
            }
            if (strSelfDecay != null)
            {
                iSelfDecayTimer = dmUtilities.GetIntValue(strSelfDecay);
            }
            
        }

        /// <summary>
        /// True once this round's ambient decay and chatter step has run.
        /// </summary>
        public virtual bool UpdateComplete()
        {
            return this.bProcessedAmbientUpdateThisGameRound;
        }
    }

    /// <summary>
    /// A portal or stair that leads to another level. It saves its destination data and shows an
    /// overworld particle effect that follows the dungeon's gazetteer status.
    /// </summary>
    public class dmGateway : dmUpdateActor
    {
        public String worldArchetypeToLoad;
        public int iWorldSeed;
        public Boolean bSendToOverworld;
        public int iDestinationFloor;

        public String areaGenerationData;

        public int locationDataID; 
        public String saveName;
        public String levelName;

        /// <summary>
        /// Sized for 8 tiles here; nothing in this class fills it.
        /// </summary>
        public WorldTile[] adjacentTiles;

        public int nextAreaThreat;

        public int gatewayIdForLevel;

        public GatewayDirection direction;
        /// <summary>
        /// Filled only when loading a save and applied in PostLoadCleanup; "none" means no sprite.
        /// </summary>
        private String gatewaySpriteName;
        public bool bIsPortal;

        public string strOverworldGatewayEffect;
        /// <summary>
        /// The last status applied, so emitter effects are rebuilt only when the gazetteer entry
        /// changes.
        /// </summary>
        public LocationStatus dungeonClearedStatus;
        public dmGateway()
        {

            bSendToOverworld = false;
            adjacentTiles = new WorldTile[8];
        }

        /// <summary>
        /// Stores the sprite through base and then fixes its draw sort, whether it was assigned by
        /// sprite or by name.
        /// </summary>
        public override void AssignSprite(dmSprite _sprite)
        {
            base.AssignSprite(_sprite);
            sprite.drawSort = 0.9f;
        }

        /// <summary>
        /// Writes the gateway element first and then the base chain, dmActor and then dmObject. The
        /// direction is stored as its integer value and the sprite by name.
        /// </summary>
        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmGateway");
            {
                writer.WriteElementString("worldArchetype", worldArchetypeToLoad);
                writer.WriteElementString("iWorldSeed", iWorldSeed.ToString());
                writer.WriteElementString("bSendToOverworld", bSendToOverworld.ToString());
                writer.WriteElementString("levelname", levelName);
                writer.WriteElementString("savename", saveName);
                writer.WriteElementString("destinationFloor", iDestinationFloor.ToString());
                writer.WriteElementString("generationDataArchetype", areaGenerationData);
                writer.WriteElementString("threat", nextAreaThreat.ToString());
                writer.WriteElementString("gatewayID", gatewayIdForLevel.ToString());
                writer.WriteElementString("gatewaydir", ((int)direction).ToString());
                writer.WriteElementString("sprite", sprite.Name);
                writer.WriteElementString("locationDataID", locationDataID.ToString());
            }
            writer.WriteEndElement();   //dmGateway
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmGateway")
            {
                reader.Read();      //read the open elementstring 
                {
                    worldArchetypeToLoad = reader.ReadElementContentAsString();
                    iWorldSeed = reader.ReadElementContentAsInt();
                    // A boolean written with ToString is read back through ParseBoolean.
                    bSendToOverworld = dmUtilities.ParseBoolean(reader.ReadElementContentAsString());
                    levelName = reader.ReadElementContentAsString();
                    saveName = reader.ReadElementContentAsString();
                    iDestinationFloor = reader.ReadElementContentAsInt();
                    areaGenerationData = reader.ReadElementContentAsString();
                    nextAreaThreat = reader.ReadElementContentAsInt();
                    gatewayIdForLevel = reader.ReadElementContentAsInt();
                    direction = (GatewayDirection)reader.ReadElementContentAsInt();
                    gatewaySpriteName = reader.ReadElementContentAsString();
                    locationDataID = reader.ReadElementContentAsInt();
                }
                reader.ReadEndElement();    //dmGateway
            }
            // Set even when no dmGateway element was matched, so post-load cleanup always runs for
            // a loaded gateway.
            bNeedPostLoadCleanup = true;
            base.ReadFromSaveGame(reader, theGame);
        }

        /// <summary>
        /// Assigns the saved sprite by name once loading has finished, then syncs the overworld
        /// emitter with the dungeon's current status.
        /// </summary>
        public override void PostLoadCleanup(dmGame theGame)
        {
            if (gatewaySpriteName != null && gatewaySpriteName != "none")
                this.AssignSprite(gatewaySpriteName);

            AdjustOverworldEmitterForDungeonStatus();
            
            base.PostLoadCleanup(theGame);
        }

        public override void PostCreateCleanup()
        {
            AdjustOverworldEmitterForDungeonStatus();
            base.PostCreateCleanup();
        }

        /// <summary>
        /// Checks the emitter every frame; the work is only done when the gazetteer status has
        /// changed.
        /// </summary>
        public override void Update(dmGame theGame)
        {
            AdjustOverworldEmitterForDungeonStatus();
            base.Update(theGame);
        }

        /// <summary>
        /// Returns early for a locationDataID of zero or less, or when the entry is not a dungeon
        /// entry. On a status change it removes the existing anchored effects and picks an effect
        /// for cleared, unavenged or visited. That effect is spawned and anchored half a tile above
        /// the gateway. Any other status leaves the gateway with no effect.
        /// </summary>
        public void AdjustOverworldEmitterForDungeonStatus()
        {
            dmGame theGame = dmUtilities.theGame;

            if (locationDataID <= 0)
                return;
            GazetteerDungeonEntry entry = dmGazetteer.GetLocationEntry(locationDataID) as GazetteerDungeonEntry;
            if (entry == null)
                return;

            if (entry.status != dungeonClearedStatus)
            {
                dungeonClearedStatus = entry.status;
                if (anchoredEffects == null)
                    anchoredEffects = new List<dmParticleEffect>();
                else
                {
                    foreach (dmParticleEffect toRemove in anchoredEffects)
                    {
                        toRemove.RemoveMeFromGame(theGame);
                    }
                    anchoredEffects.Clear();
                }
                strOverworldGatewayEffect = "";

                switch (dungeonClearedStatus)
                {
                    case LocationStatus.cleared:
                        strOverworldGatewayEffect = "particle_overworld_dungeon_cleared";
                        break;
                    case LocationStatus.unavenged:
                        strOverworldGatewayEffect = "particle_overworld_dungeon_unavenged";
                        break;
                    case LocationStatus.visited:
                        strOverworldGatewayEffect = "particle_overworld_dungeon_visited";
                        break;

                }

                if (strOverworldGatewayEffect != "")
                {
                    dmParticleEffect newEmitter = theGame.SpawnParticleEffectFromArchetype(strOverworldGatewayEffect);
                    newEmitter.SetAnchorActor(this, new Vector2(0.0f, -0.5f));
                }
            }
        }

        /// <summary>
        /// The archetype must be a dmGateway, or the cast throws; base then copies the actor and
        /// object fields.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmGateway arc = (dmGateway)_arc;
            bSendToOverworld = arc.bSendToOverworld;
            worldArchetypeToLoad = arc.worldArchetypeToLoad;
            bIsPortal = arc.bIsPortal;

            base.InitFromArchetype(_arc);

        }

        /// <summary>
        /// Marks this gateway on the hero and the game, then resolves the destination name and logs
        /// it. Down and up ask the current level for the next or previous floor, and a null answer
        /// falls back to levelName. An overworld-bound portal always reads "Overworld". It always
        /// returns true.
        /// </summary>
        public override bool OnTouchHero(ref dmActor hero, dmGame theGame)
        {
            hero.standingOnGateway = this;
            theGame.currentActivatedGateway = this;
            String newLevel = "";
            if (direction == GatewayDirection.down)
            {
                newLevel = theGame.theCurrentLevel.GetNameOfNextFloor();
            }
            else if (direction == GatewayDirection.up)
            {
                newLevel = theGame.theCurrentLevel.GetNameOfPreviousFloor();

            }
            if (newLevel == null)
                newLevel = levelName;
            if (bSendToOverworld && bIsPortal)
                newLevel = "Overworld";

            if (bIsPortal)
            {
                theGame.AddStringToLog(newLevel + "^D.");
            }
            else
            {
                theGame.AddStringToLog(newLevel + "^D.");
            }
            return true;
        }
        /// <summary>
        /// In the overworld the name is levelName. Otherwise it is resolved the same way as in
        /// OnTouchHero. It is then coloured by the threat gap; for example, a threat of 7 against
        /// hero level 5 passes 2.
        /// </summary>
        public override void GetNameAndDescription(ref string strName, ref String strDescription)
        {
            dmGame theGame = dmUtilities.theGame;

            if (theGame.dungeonMans != null && theGame.dungeonMans.bIsInOverworld)
            {
                strName = levelName;
            }
            else
            {
                if (direction == GatewayDirection.down)
                {
                    strName = theGame.theCurrentLevel.GetNameOfNextFloor();
                }
                else if (direction == GatewayDirection.up)
                {
                    strName = theGame.theCurrentLevel.GetNameOfPreviousFloor();

                }
                if (strName == null)
                    strName = levelName;
                if (bSendToOverworld && bIsPortal)
                    strName = "Overworld";
            }
            if (theGame.dungeonMans != null)
            {
                strName = dmUtilities.ConvertStringToColoredThreatString(strName, nextAreaThreat - theGame.dungeonMans.iLevel);
            }
        }

        /// <summary>
        /// Reads the gateway keys first and then calls base. The dmActor version resets the cursor
        /// and walks the same definition again for its own keys.
        /// </summary>
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            String key = null;
            String value = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "gatewayclass":
                        worldArchetypeToLoad = value;
                        break;
                    case "bsendtooverworld":
                        bSendToOverworld = (dmUtilities.ParseBoolean(value));
                        break;
                    case "isportal":
                        bIsPortal = (dmUtilities.ParseBoolean(value));
                        break;
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
        
    }

    
}
