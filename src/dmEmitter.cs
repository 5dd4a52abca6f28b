/*
 * Timed effect spawner. An emitter is built from a definition or copied from an archetype, then
 * ticked by Update. Update advances a millisecond clock and fires each EmitterEvent once its time
 * passes, spawning either a nested emitter or a particle effect at the spawn center. Repeating
 * rearms the events through PrepareEmitter; when the run time ends, RemoveMeFromGame spawns any
 * end emitters at EndLocation and can remove the particles it spawned. Target-list emitters skip
 * the clock and instead launch copies of a special power at randomly picked live targets at a
 * fixed interval. Anchoring moves the emitter, and optionally its particles, with another actor
 * every frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace DungeonMans
{
	/// <summary>
	/// One scheduled effect: the archetype name to spawn, its fire time in milliseconds from
	/// emitter start, and whether it has fired in the current cycle.
	/// </summary>
	public class EmitterEvent
	{
		public string effect;
		public int iTimeToPlay;
		public bool bFired;
		/// <summary>
		/// Only its length is used when firing; the direction comes from emitterRotation.
		/// </summary>
		public Vector2 offsetFromEmitter = new Vector2();
	}
	public class dmEmitter : dmUpdateActor
    {
        public List<EmitterEvent> emitterEvents;
        /// <summary>
        /// Milliseconds since start; it can be negative after SetStartDelay, which holds back
        /// events and the launch sound until the clock reaches zero.
        /// </summary>
        public int iRunningTime;
        /// <summary>
        /// Milliseconds; a value of 0 or less means Update never removes a non-repeating emitter by
        /// itself.
        /// </summary>
        public int iMaxRunTime;
        public List<dmParticleEffect> myParticles;
        public bool bCleanOnEnd;    // when we stop the emitter, remove all emitted particles
        public bool bRepeat;        // should we repeat?
        /// <summary>
        /// 0 means repeat without end; otherwise iNumRepeats counts down from this value.
        /// </summary>
        public int iMaxRepeats;     // how many times to repeat?
        int iNumRepeats;
        /// <summary>
        /// Milliseconds; InitFromArchetype falls back to iMaxRunTime when this is 0 and repeat is
        /// on.
        /// </summary>
        public int iRepeatTime;    // how long to wait before repeating
        /// <summary>
        /// Destination given to spawned particles, and the position where end emitters appear.
        /// </summary>
        public Vector2 EndLocation;
        public bool bShouldAnchorEffects;
        bool bPassSpriteToVertexEmitter;
        dmSprite spriteForVFX;

        bool bPassColorsToVertexEmitter;
        Color vfxMinColor;
        Color vfxMaxColor;

        public bool bShouldAnchorToConsumedActor;
        public dmActor anchorActor;
        public Vector2 vAnchorOffset;

        public bool bDirectional;
        public double emitterRotation;
        dmAttackRecord particlePayload;
        public List<string> endEmitters;
        /// <summary>
        /// Point where events spawn; set by SetExactLocation, or taken from Location when it is
        /// still zero at fire time.
        /// </summary>
        public Vector2 emitterSpawnCenter;
        public dmActor emitterLauncher;
        public string sfx_launch;
        bool bPlayedLaunchSFX;

        public bool bIsTargetListEmitter;
        public List<dmActor> targetList;
        public List<dmActor> alreadyTargeted;                   // only used if the list emitter has a maximum number of shots to fire
        public float fTimeBetweenTargetShots;
        /// <summary>
        /// Counts down in seconds; because it starts at 0, the first shot fires on the first
        /// update.
        /// </summary>
        float m_fRemainingTimeBetweenTargetShots;
        /// <summary>
        /// A negative value means no limit, in which case each target is removed from targetList
        /// after it is shot.
        /// </summary>
        public int iMaxShotsToFire;
        int m_iTargetShotsFired;
        public dmSpecialPower powerToFire;

        public dmEmitter()
        {
            emitterEvents = new List<EmitterEvent>();
            endEmitters = new List<string>();
            bDontDrawMe = true;
            bDontSave = true;
            myParticles = new List<dmParticleEffect>();
        }

        /// <summary>
        /// Same setup as the default constructor plus an end location; emitters are neither drawn
        /// nor saved.
        /// </summary>
        public dmEmitter(LocValue endLoc)
        {
            EndLocation = endLoc;
            emitterEvents = new List<EmitterEvent>();
            bDontDrawMe = true;
            bDontSave = true;
            endEmitters = new List<string>();
            myParticles = new List<dmParticleEffect>();
        }

        // Initialize a static instance of this actor based on the provided entity definition
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            char[] delim = { ',' };
            string strEntityKey = null;
            string strEntityValue = null;
            def.ResetCounter();

            while (def.GetKeyAndValue(ref strEntityKey, ref strEntityValue))
            {
                strEntityKey = strEntityKey.ToLowerInvariant();

                // Keys that begin with "event" may repeat (event1, event2). The value is "effect
                // [seconds [x,y]]", so "spark 0.5 1,0" plays spark at 500 ms with a one-unit
                // offset.
                if (strEntityKey.Length >= 5 && strEntityKey.Substring(0, 5) == "event")
                {
                    EmitterEvent data = new EmitterEvent();
                    string[] status = strEntityValue.Split(' ');

                    data.effect = status[0];
                    if (status.Length > 1)
                    {
                        // Seconds are converted to whole milliseconds by truncation, so 0.0015 s
                        // becomes 1 ms.
                        data.iTimeToPlay = (int)(1000.0f * dmUtilities.GetFloatValue(status[1]));
                        if (status.Length > 2)
                        {
                            string[] offset = status[2].Split(',');
                            data.offsetFromEmitter = new Vector2(dmUtilities.GetFloatValue(offset[0]), dmUtilities.GetFloatValue(offset[1]));
                        }
                    }
                    else
                    {
                        data.iTimeToPlay = 0;
                    }
                    emitterEvents.Add(data);
                }
                // Any number of end emitters can be listed; all of them are spawned when this
                // emitter is removed.
                if (strEntityKey.Length >= 10 && strEntityKey.Substring(0, 10) == "endemitter")
                {
                    endEmitters.Add(strEntityValue.ToLowerInvariant());
                }

                // generic stuff
                switch (strEntityKey)
                {
                    // Each key is also checked against these exact names, after the prefix tests
                    // above.
                    case "target_istargetemitter":
                        bIsTargetListEmitter = true;
                        break;

                    case "target_timebetweenshots":
                        fTimeBetweenTargetShots = dmUtilities.GetFloatValue(strEntityValue.ToLowerInvariant());
                        break;

                    case "sfx_launch":
                        sfx_launch = strEntityValue.ToLowerInvariant();
                        break;

                    case "runtime":
                        iMaxRunTime = (int)(1000.0f * dmUtilities.GetFloatValue(strEntityValue.ToLowerInvariant()));
                        break;

                    case "repeat":
                        bRepeat = dmUtilities.ParseBoolean(strEntityValue);
                        break;

                    case "repeattime":
                        iRepeatTime = (int)(1000.0f * dmUtilities.GetFloatValue(strEntityValue.ToLowerInvariant()));
                        break;

                    case "anchor":
                        bShouldAnchorEffects = dmUtilities.ParseBoolean(strEntityValue);
                        break;

                    // Sets both anchoring flags to the same parsed value.
                    case "anchortoeffect":
                        bShouldAnchorToConsumedActor = dmUtilities.ParseBoolean(strEntityValue);
                        bShouldAnchorEffects = dmUtilities.ParseBoolean(strEntityValue);
                        break;

                    case "suspendgame":
                        bSuspendGameWhileExists = dmUtilities.ParseBoolean(strEntityValue);
                        break;

                    case "directional":
                        bDirectional = dmUtilities.ParseBoolean(strEntityValue);
                        break;

                    case "anchoroffset":
                        // Expects "x,y"; empty pieces are dropped, so "1,,2" still gives X=1 and
                        // Y=2.
                        string[] offset = strEntityValue.ToLowerInvariant().Split(delim, System.StringSplitOptions.RemoveEmptyEntries);
                        vAnchorOffset.X = dmUtilities.GetFloatValue(offset[0]);
                        vAnchorOffset.Y = dmUtilities.GetFloatValue(offset[1]);
                        break;

                    case "cleanonend":
                        bCleanOnEnd = dmUtilities.ParseBoolean(strEntityValue);
                        break;

                    case "repeatcount":
                        iMaxRepeats = dmUtilities.GetIntValue(strEntityValue); // don't need to lower case since it is a number
                        break;
                }
				def.Advance();
			} // end while
			base.BuildFromEntityDef(def);
		}

        /// <summary>
        /// Copies timing, anchoring and repeat settings, and appends fresh copies of each event
        /// with bFired cleared, so instances do not share event state with the archetype.
        /// Target-list timing is copied, but iMaxShotsToFire, targetList and powerToFire are not,
        /// so they have to be assigned on the instance before a target-list emitter updates.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmEmitter arc = (dmEmitter)_arc;

            iMaxRunTime = arc.iMaxRunTime;
            bRepeat = arc.bRepeat;
            iRepeatTime = arc.iRepeatTime;

            bDirectional = arc.bDirectional;
            bShouldAnchorEffects = arc.bShouldAnchorEffects;
            bShouldAnchorToConsumedActor = arc.bShouldAnchorToConsumedActor;
            vAnchorOffset = arc.vAnchorOffset;

            bCleanOnEnd = arc.bCleanOnEnd;

            sfx_launch = arc.sfx_launch;

            iMaxRepeats = arc.iMaxRepeats;
            // The repeat countdown is filled here, so repeat counts only take effect on archetype
            // copies.
            iNumRepeats = iMaxRepeats;

            foreach (EmitterEvent arcdata in arc.emitterEvents)
            {
                EmitterEvent data = new EmitterEvent();
                data.bFired = false;
                data.effect = arcdata.effect;
                data.iTimeToPlay = arcdata.iTimeToPlay;
                data.offsetFromEmitter = arcdata.offsetFromEmitter;
                emitterEvents.Add(data);
            }

            foreach (string strEndEmitter in arc.endEmitters)
            {
                endEmitters.Add(strEndEmitter);
            }

            bIsTargetListEmitter = arc.bIsTargetListEmitter;
            fTimeBetweenTargetShots = arc.fTimeBetweenTargetShots;

            // With repeat on and no repeat time, one cycle lasts the full run time: a runtime of 2
            // s gives a 2000 ms repeat.
            if (iRepeatTime == 0 && bRepeat) iRepeatTime = iMaxRunTime;
            base.InitFromArchetype(_arc);	// call parent
        }

        /// <summary>
        /// Rearms every event and restarts the clock at 0, which also discards any start delay.
        /// </summary>
        public void PrepareEmitter()
        {
            for (int iEvent = 0; iEvent < emitterEvents.Count; iEvent++)
            {
                EmitterEvent e = emitterEvents[iEvent];
                e.bFired = false;
            }
            iRunningTime = 0;
        }

        public virtual void ModifyVFXColors(Color minColor, Color maxColor)
        {
            bPassColorsToVertexEmitter = true;
            vfxMinColor = minColor;
            vfxMaxColor = maxColor;
        }

        public virtual void SetExactLocation(Vector2 exactLocation)
        {
            Location = exactLocation;
            emitterSpawnCenter = exactLocation;
        }

        public void SetParticlePayload(dmAttackRecord payload)
        {
            particlePayload = payload;
        }

        public void AssignSpriteForVFX(dmSprite _sprite)
        {
            spriteForVFX = _sprite;
            bPassSpriteToVertexEmitter = true;
        }

        /// <summary>
        /// Pixel offsets are divided by 64 to get tile units, so a 32-pixel offset moves half a
        /// tile. The start goes through SetExactLocation so the spawn center moves with it.
        /// </summary>
        public void AdjustStartAndEndLocationsByPixels(Vector2 vStartOffset, Vector2 vEndOffset)
        {
            Vector2 vOffset = vStartOffset / 64.0f;
            Vector2 vEndOff = vEndOffset / 64.0f;

            SetExactLocation(Location + vOffset);
            EndLocation += vEndOff;
        }

        // start the emitter later by subtracting seconds from the start time
        public void SetStartDelay(float fSeconds)
        {
            // Subtracts from the current clock, so delays add up: two calls of 0.5 s leave the
            // clock at -1000 ms.
            int iNewStartTime = iRunningTime - (int)(fSeconds * 1000.0f);
            iRunningTime = iNewStartTime;
        }

        public override void Update(dmGame theGame)
        {
            // The launch sound plays once per cycle, on the first update where the clock is not
            // negative; a repeat clears the flag so it plays again.
            if (iRunningTime >= 0 && !bPlayedLaunchSFX)
            {
                if (sfx_launch != null)
                {
                    dmAudio.PlayFX(sfx_launch);
                }
                bPlayedLaunchSFX = true;
            }

            // list emitters do their own thing
            if (bIsTargetListEmitter)
            {
                UpdateTargetListStyleEmitter(theGame);
                return;
            }

			// frameDeltaTime is in seconds; it is converted to milliseconds and truncated.
			iRunningTime += (int)(theGame.frameDeltaTime * 1000.0);

			// Follows the anchor every frame: the exact location becomes the anchor's world
			// position plus vAnchorOffset.
			if (anchorActor != null)
			{
				Location = anchorActor.Location;

                SetExactLocation(anchorActor.GetWorldPosition() + vAnchorOffset);
                anchorActor.DoneSmoothMoving();
			}

			// When the clock passes the repeat time, the events rearm. With repeatcount 2 the
			// counter goes to 1 and then 0, so the emitter runs its first cycle plus two repeats
			// before repeat turns off.
			if (bRepeat && iRunningTime > iRepeatTime)
			{
				PrepareEmitter();
				if (iMaxRepeats != 0)
				{
					iNumRepeats--;
					if (iNumRepeats <= 0) bRepeat = false;
				}
				bPlayedLaunchSFX = false;
			}

			// The event loop below still runs in this frame after this removal call.
			if (!bRepeat && iRunningTime > iMaxRunTime && iMaxRunTime > 0)
			{
				RemoveMeFromGame(theGame);
			}

			for (int iEvent = 0; iEvent < emitterEvents.Count; iEvent++)
			{
				EmitterEvent e = emitterEvents[iEvent];
				// The test is strictly less than, so an event at 0 ms fires on the first update
				// that moves the clock above 0.
				if (!e.bFired && e.iTimeToPlay < iRunningTime)
				{
					FireEmitterEvent(e, theGame);
					e.bFired = true;
				}
			}

			base.Update(theGame);
		}

        // we need to find an actor that is valid as a target from the list. If none valid, remove self
        void UpdateTargetListStyleEmitter(dmGame theGame)
        {
            // Time here is counted in seconds, unlike the millisecond clock, and the event list is
            // not used on this path.
            double fElapsedTime = theGame.frameDeltaTime;
            m_fRemainingTimeBetweenTargetShots -= (float)fElapsedTime;
            if (m_fRemainingTimeBetweenTargetShots <= 0)
            {
                // Adding the interval instead of resetting keeps any overshoot, so the average
                // spacing between shots stays steady.
                m_fRemainingTimeBetweenTargetShots += fTimeBetweenTargetShots;

                // remove targets that are no longer valid
                targetList.RemoveAll(a => a.health <= 0);

                if (alreadyTargeted == null) { alreadyTargeted = new List<dmActor>(); }
                // Once every remaining target has been shot, the record is cleared so targets can
                // be picked again.
                if (alreadyTargeted.Count >= targetList.Count)
                {
                    alreadyTargeted.Clear();
                }

                if (targetList.Count == 0)
                {
                    // With no targets left, the shot count is set to the limit, and the removal
                    // check below then ends the emitter.
                    m_iTargetShotsFired = iMaxShotsToFire;
                }
                else
                {
                    // Up to ten rerolls try to avoid targets already shot; after that a repeat
                    // target is accepted.
                    int iTries = 0;
                    // Picks an index with RandomInt modulo the count, so 5 targets give an index
                    // from 0 to 4.
                    dmActor npc = targetList[dmUtilities.RandomInt() % targetList.Count];
                    while (iTries < 10 && alreadyTargeted.Contains(npc))
                    {
                        npc = targetList[dmUtilities.RandomInt() % targetList.Count];
                        iTries++;
                    }

                    if (npc != null)
                    {
                        // if we have a fire limit, put the the one we just fired (if it isn't already there)
                        // into the already targeted list. Otherwise, remove from list to increase variety
                        if (iMaxShotsToFire < 0)
                        {
                            targetList.Remove(npc);
                        }
                        else
                        {
                            alreadyTargeted.Add(npc);
                        }


                        // Each shot uses a fresh copy of powerToFire, launched from this emitter's
                        // location toward the chosen target.
                        dmSpecialPower newPower = new dmSpecialPower();
                        newPower.InitFromArchetype(powerToFire);
                        newPower.bLaunchEffectHasBeenPlayed = false;
                        newPower.LaunchSpecialPower(emitterLauncher, Location, npc.Location, theGame);
                    }
                }

                // increment fire count
                m_iTargetShotsFired++;

                // Ends once a non-negative limit is reached, or when the list is empty; with no
                // limit, the list empties after every target has been removed.
                if ((iMaxShotsToFire >= 0 && m_iTargetShotsFired >= iMaxShotsToFire) || targetList.Count == 0)
                {
                    RemoveMeFromGame(theGame);
                }
            }
        }

        /// <summary>
        /// Works out the spawn point first, then tries the effect name as an emitter archetype and
        /// uses it as a particle effect only if no emitter was spawned.
        /// </summary>
        public void FireEmitterEvent(EmitterEvent e, dmGame theGame)
        {
            // A zero spawn center counts as unset and is taken from Location.
            if (emitterSpawnCenter == Vector2.Zero)
            {
                emitterSpawnCenter = Location;
            }

            // A particle anchor replaces the center with its drawn position.
            if (anchorActor != null && anchorActor is dmParticleEffect)
            {
                emitterSpawnCenter = (anchorActor as dmParticleEffect).drawLoc;
            }

            // Offset events are pushed along emitterRotation: the angle is turned a quarter turn,
            // X uses sin and Y the negated cos, and the result is scaled by the offset's length.
            // The shift is stored in emitterSpawnCenter, so later events start from the moved
            // point.
            if (e.offsetFromEmitter != Vector2.Zero)
            {
                Vector2 vChecked = emitterSpawnCenter;
                Vector2 vOffset = Vector2.Zero;
                float fRotation = (float)emitterRotation + (float)MathX.PI_OVER_2;
                vOffset.X = (float)System.Math.Sin(fRotation);
                vOffset.Y = (float)System.Math.Cos(fRotation) * -1;  // flip the y vector, because RADIANS
                emitterSpawnCenter += dmUtilities.ConvertVectorToTileMovementVector(vOffset * e.offsetFromEmitter.Length());

                // don't spawn into walls though, so check for valid spots
                if (theGame.theCurrentLevel != null)
                {
                    // Y is nudged by 0.126 before truncation, so a point within that distance of
                    // the next row tests that row; a missing tile or a wall restores the unshifted
                    // center.
                    WorldTile checkTile = theGame.theCurrentLevel.GetTile((int)emitterSpawnCenter.X, (int)(emitterSpawnCenter.Y + 0.126f));
                    if (checkTile == null || checkTile.IsWall())
                    {
                        emitterSpawnCenter = vChecked;
                    }
                    else
                    {
                        // look for an object on that tile that is solid
                        foreach (dmActor actor in checkTile.ContainedObjects())
                        {
                            // Any line-of-sight-blocking object on the tile that is not a creature
                            // also restores the unshifted center.
                            if (actor.bBlockLOS && actor is dmCreature == false)
                            {
                                emitterSpawnCenter = vChecked;
                            }
                        }
                    }
                }
            }

            // spawn the event
            // is emitter?
            dmEmitter em = theGame.SpawnEmitterFromArchetype(e.effect);
            if (em != null)
            {
                // Nested emitters start and end at the spawn center and are not added to
                // myParticles, so cleanonend does not remove them.
                em.SetExactLocation(emitterSpawnCenter);
                em.EndLocation = emitterSpawnCenter;
                return;
            }

            dmParticleEffect pe = theGame.SpawnParticleEffectFromArchetype(e.effect);
            if (pe != null)
            {
                if (!pe.bUseVfxOnly && pe.strSpriteName == null || pe.strSpriteName == "")
                {
                    if (anchorActor != null && anchorActor != null)
                    {
                        pe.AssignSprite(anchorActor.sprite);
                    }
                }
                pe.sprite.drawSort = 0;

                if (bPassSpriteToVertexEmitter)
                {
                    pe.vfxSprite = spriteForVFX;
                }

                if (bPassColorsToVertexEmitter)
                {
                    pe.bPassColorsToVertexEmitter = true;
                    pe.vfxMinColor = vfxMinColor;
                    pe.vfxMaxColor = vfxMaxColor;
                }

                // Particles travel toward EndLocation and carry the attack payload, if one was set
                // through SetParticlePayload.
                pe.destination = EndLocation;
                pe.SetExactLocation(emitterSpawnCenter);

                if (particlePayload != null)
                {
                    pe.AddPayloadToDeliver(particlePayload);
                }

                if (bDirectional)
                {
                    // Directional emitters add their own rotation to the particle's sprite
                    // rotation.
                    pe.spriteRotation += emitterRotation;
                }

                if (bShouldAnchorEffects && anchorActor != null)
                {
                    // Anchored particles sit at (0.5, 0.5) plus vAnchorOffset relative to the
                    // anchor.
                    pe.SetAnchorActor(anchorActor, new Vector2(0.5f, 0.5f) + vAnchorOffset);
                }

                // Recorded so that RemoveMeFromGame can remove them when bCleanOnEnd is set.
                myParticles.Add(pe);
            }
        }

        /// <summary>
        /// Spawns each end emitter at EndLocation before the optional cleanup; a particle's bound
        /// vertex emitter is shut down before the particle itself is removed.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {
            foreach (string end in endEmitters)
            {
                dmEmitter em = theGame.SpawnEmitterFromArchetype(end);
                em.Location = EndLocation;
                em.EndLocation = EndLocation;
            }

            if (bCleanOnEnd)
            {
                foreach (dmParticleEffect particle in myParticles)
                {
                    if (particle.boundVertexEmitter != null)
                    {
                        particle.boundVertexEmitter.Shutdown();
                    }
                    particle.RemoveMeFromGame(theGame);
                }
            }
            base.RemoveMeFromGame(theGame);
        }

        /// <summary>
        /// The cast to dmActor throws for an object that is not an actor; null passes through and
        /// leaves the current anchor unchanged.
        /// </summary>
        public void SetAnchorActor(dmObject anchor)
        {
            SetAnchorActor((dmActor)anchor, false);
            
        }
        /// <summary>
        /// Adds this emitter to the anchor's anchoredEmitter list, creating the list on first use;
        /// a null anchor keeps the current one. Passing false never clears bShouldAnchorEffects.
        /// </summary>
        public void SetAnchorActor(dmActor anchor, bool bAnchorParticlesToo)
        {
            if (anchor != null)
            {
                anchorActor = anchor;
                dmActor _anchor = (dmActor)anchor;
                if (_anchor.anchoredEmitter == null) _anchor.anchoredEmitter = new List<dmEmitter>();
                _anchor.anchoredEmitter.Add(this);
            }

            if (bAnchorParticlesToo)
            {
                bShouldAnchorEffects = bAnchorParticlesToo;
            }
        }
	}
}
