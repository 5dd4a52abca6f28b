/*
 * Carries out one use of a special power. It gathers the creatures the power hits and the tiles of
 * its area, then spawns the effects, conjurations, banners, hazards, reveals and caster movement
 * that the power's settings ask for, and finally hands off the hit. Creatures collect in the
 * shared targets field, where a Contains check before each Add keeps every creature in once. Tile
 * IDs collect in the local AOETiles list, which the conjuration or destination-emitter step uses
 * later. Each shape block (burst, cross, ray, cone, blast, line, sweep) adds to both lists on its
 * own, so one power can combine several shapes. Blocks that can work without a target clear
 * bNeedsTargets; if it is still set and nothing was found, the call logs a message and returns
 * false before the origin emitter, the casting message, movement and payload release.
 */
using System.Collections.Generic;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData 
    {
        /// <summary>
        /// Returns true when the power has a particle payload, or when ReleasePayloadOnTargets
        /// reports success. Returns false when the power needed targets and found none. endLocation
        /// can be moved by the line block, so every step after that block works from where the line
        /// stopped, not from the original destination.
        /// </summary>
        public bool ExecuteSpecialPower( dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame ) 
        {
            // targets is a field that gets a new list on each call, so creatures from an earlier
            // cast never carry over; targetedCreatures receives a copy of it near the end.
            targets = new List<dmCreature>();
            // attackDirection is stored on the power and drives the cone, blast, line and sweep
            // shapes as well as the facing of a spawned hazard.
            attackDirection = dmUtilities.GetDirectionFrom( startLocation, endLocation );

            // initialize area of effect
            List<int> AOETiles = new List<int>();
            // Scratch variable reused by most blocks below; each block assigns it before reading
            // it.
            WorldTile tile = null;

            // add targets on the origin and destination tiles
            foreach ( dmObject obj in theGame.theCurrentLevel.GetTile( startLocation ).ContainedObjects() ) 
            {
                dmCreature creature = obj as dmCreature;
                // A creature on the origin tile counts only when its smooth-movement destination
                // is startLocation itself. A creature whose movement is headed to another tile is
                // left out even though it is still listed on this tile.
                if ( creature != null && !targets.Contains( creature ) && PowerCanTargetThisObject( attacker, creature ) && (LocValue)creature.smoothMovement.vDestinationPosition == startLocation )
                {
                    targets.Add( (dmCreature) obj );
                }
            }
            foreach ( dmObject obj in theGame.theCurrentLevel.GetTile( endLocation ).ContainedObjects() ) 
            {
                // Creatures on the destination tile pass through the usual
                // PowerCanTargetThisObject filter.
                if ( obj is dmCreature && !targets.Contains( (dmCreature) obj ) && PowerCanTargetThisObject( attacker, obj ) )
                {
                    targets.Add( (dmCreature) obj );
                }
                // hack for healing
                if ( strHealing != "" && strHealing != null && obj is dmCreature && !targets.Contains( (dmCreature) obj ) )
                {
                    targets.Add( (dmCreature) obj );
                }
            }
   
            // chain attacks
            Queue<dmActor> chainQueue = null;
            // Chain attacks draw from creaturesThatWeCareAboutFromLastTurn in list order, taking
            // at most iChainAttackCount entries. For example, with a count of 3 and only two
            // creatures listed, i = 2 fails the Count > i test and is skipped.
            if ( iChainAttackCount > 0 && theGame.creaturesThatWeCareAboutFromLastTurn.Count > 0 ) 
            {
                chainQueue = new Queue<dmActor>();
                for ( int i = 0; i < iChainAttackCount; i++ ) 
                {
                    // A chained creature must lie within iChainAttackReach flat tiles of the
                    // attacker, and its tile must be explored.
                    if ( theGame.creaturesThatWeCareAboutFromLastTurn.Count > i && theGame.creaturesThatWeCareAboutFromLastTurn[i].Location.FlatTileDistanceFrom( attacker.Location ) <= iChainAttackReach ) 
                    {
                        tile = theGame.theCurrentLevel.GetTile( theGame.creaturesThatWeCareAboutFromLastTurn[i].Location );
                        
                        if ( tile != null && tile.bExplored && !targets.Contains( theGame.creaturesThatWeCareAboutFromLastTurn[i] ) && PowerCanTargetThisObject( attacker, theGame.creaturesThatWeCareAboutFromLastTurn[i] ) ) 
                        {
                            targets.Add( theGame.creaturesThatWeCareAboutFromLastTurn[i] );
                            // Each chained creature becomes a target and also joins the hop queue,
                            // in the same order it was checked.
                            chainQueue.Enqueue( (dmActor) theGame.creaturesThatWeCareAboutFromLastTurn[i] );
                        }
                    }
                }

                // The first queued creature becomes the destination of the first particle hop from
                // the attacker. The rest of the queue goes to the effect through SetChainQueue, so
                // the effect gets only the remaining hops.
                if ( chainQueue.Count > 0 ) 
                {
                    dmActor capturedTarget = chainQueue.Dequeue();
                    dmParticleEffect effect = theGame.SpawnParticleEffectFromArchetype( strChainParticleArc );
                    effect.Location = attacker.Location;
                    effect.destination = capturedTarget.Location;
                    effect.SetChainQueue( chainQueue );
                }
            }

            // compare for special cases
            if ( iNumMagicAttacks == 0 && iNumMeleeAttacks == 0 && iNumRangedAttacks == 0 ) 
            {
                // A power with no magic, melee or ranged attacks can go ahead without any creature
                // to hit.
                bNeedsTargets = false;
            }

            // Any movement power can go ahead with an empty target list.
            if ( powerMoveType != SpecialMovementType.None ) 
            {
                bNeedsTargets = false;
            }

            if ( iAutoRangedAttacks > 0 ) // autofire
            {
                bNeedsTargets = false;
                // Autofire picks one nearby creature through the game's own targeting helper. If
                // none is found, the cast still goes ahead because bNeedsTargets was cleared just
                // above.
                dmCreature target = theGame.GetNearestCreatureForDungeonmansToTarget( 8, true );
                if ( target != null ) 
                {
                    targets.Add( target );
                }
            }

            // add creature targets in blast radius
            if ( iBurstRadius > 0 || bAttackOwnTile ) 
            {
                // The burst is a square of side 2r+1 centred on the destination; radius 2 scans
                // 5x5 = 25 tiles. bAttackOwnTile with radius 0 scans only the centre tile.
                int centerX = endLocation.X;
                int centerY = endLocation.Y;

                bNeedsTargets = false;
                for ( int i = centerX - iBurstRadius; i <= centerX + iBurstRadius; i++ ) 
                {
                    for ( int j = centerY - iBurstRadius; j <= centerY + iBurstRadius; j++ ) 
                    {
                        tile = theGame.theCurrentLevel.GetTile( i, j );
                        // A burst tile enters the area only when LineOfSightBetween holds from it
                        // to the centre. Off-map coordinates give a null tile and are skipped.
                        if ( tile != null && theGame.theCurrentLevel.LineOfSightBetween( tile.Location, new LocValue( centerX, centerY ) ) ) 
                        {
                            // Shapes can overlap, so each tile ID is added only once; the
                            // conjuration step draws random picks from this list.
                            if ( !AOETiles.Contains( tile.iTileID ) )
                            {
                                AOETiles.Add( tile.iTileID );
                            }

                            foreach ( dmObject obj in tile.ContainedObjects() ) 
                            {
                                if ( obj is dmCreature && !targets.Contains( (dmCreature) obj ) && PowerCanTargetThisObject( attacker, obj ) ) 
                                {
                                    targets.Add( (dmCreature) obj );
                                }
                            }
                        }
                    }
                }
            }

            if ( iCrossSize > 0 ) 
            {
                // The cross is centred on the destination tile. GetTargetsInCross can return null
                // entries, which are skipped below.
                tile = theGame.theCurrentLevel.GetTile( endLocation.X, endLocation.Y );
                List<WorldTile> crossTargets = GetTargetsInCross( tile, iCrossSize );
                foreach ( WorldTile target in crossTargets ) 
                {
                    if ( target != null ) 
                    {
                        if ( !AOETiles.Contains( target.iTileID ) )
                        {
                            AOETiles.Add( target.iTileID );
                        }

                        foreach ( dmObject obj in target.ContainedObjects() ) 
                        {
                            if ( obj is dmCreature && !targets.Contains( (dmCreature) obj ) && PowerCanTargetThisObject( attacker, obj ) ) 
                            {
                                targets.Add( (dmCreature) obj );
                            }
                        }
                    }
                }
            }

            // add creature targets along ray
            if ( iRayLength > 0 ) 
            {
                // The ray does not work out its own path. It reads the tile indices already held
                // by the targeting icon's ray, so it depends on that ray having been built for
                // this cast. A null list adds nothing.
                List<int> tilesInRay = theGame.targetingIcon.targetingRay.tilesInRay;
                if ( tilesInRay != null ) 
                {
                    foreach ( int tile_index in tilesInRay ) 
                    {
                        if ( !AOETiles.Contains( tile_index ) )
                        {
                            AOETiles.Add( tile_index );
                        }

                        // Ray entries are tile indices, so the tile is looked up by index rather
                        // than by coordinates.
                        WorldTile rayTile = theGame.theCurrentLevel.GetTile( tile_index );
                        if ( rayTile != null ) 
                        {
                            foreach ( dmObject obj in rayTile.ContainedObjects() ) 
                            {
                                if ( obj is dmCreature 
                                    && !targets.Contains( (dmCreature) obj ) 
                                    && PowerCanTargetThisObject( attacker, obj ) ) 
                                {
                                    targets.Add( (dmCreature) obj );
                                }
                            }
                        }
                    }
                }
            }
            
            // add targets in cone
            if ( iConeLength > 0 ) 
            {
                // The cone starts from the origin tile, not the destination, and opens along
                // attackDirection for iConeLength.
                List<WorldTile> coneTargets = GetTargetsInCone( theGame.theCurrentLevel.GetTile( startLocation ), attackDirection, iConeLength );

                foreach ( WorldTile target in coneTargets ) 
                {
                    if ( target != null ) 
                    {
                        if ( !AOETiles.Contains( target.iTileID ) )
                        {
                            AOETiles.Add( target.iTileID );
                        }

                        foreach ( dmObject obj in target.ContainedObjects() ) 
                        {
                            if ( obj is dmCreature 
                                && !targets.Contains( (dmCreature) obj ) && PowerCanTargetThisObject( attacker, obj ) ) 
                            {
                                targets.Add( (dmCreature) obj );
                            }
                        }
                    }
                }
            }

            // blast 
            if ( iBlastRadius > 0 ) 
            {
                bNeedsTargets = false;

                // The blast centre sits one step past the destination along the attack direction.
                // For example, destination (10,5) facing a (1,0) vector gives centre (11,5), and
                // radius 1 then covers x 10..12 and y 4..6. Unlike the burst, there is no
                // line-of-sight test here.
                int centerX = endLocation.X + (int) dmUtilities.GetVectorFromCompassDirection( attackDirection ).X;
                int centerY = endLocation.Y + (int) dmUtilities.GetVectorFromCompassDirection( attackDirection ).Y; ;

                for ( int i = centerX - iBlastRadius; i <= centerX + iBlastRadius; i++ ) 
                {
                    for ( int j = centerY - iBlastRadius; j <= centerY + iBlastRadius; j++ ) 
                    {
                        tile = theGame.theCurrentLevel.GetTile( i, j );
                        if ( tile != null ) 
                        {
                            if ( !AOETiles.Contains( tile.iTileID ) )
                            {
                                AOETiles.Add( tile.iTileID );
                            }

                            foreach ( dmObject obj in tile.ContainedObjects() ) 
                            {
                                if ( obj is dmCreature 
                                    && !targets.Contains( (dmCreature) obj ) 
                                    && PowerCanTargetThisObject( attacker, obj ) ) 
                                {
                                    targets.Add( (dmCreature) obj );
                                }
                            }
                        }
                    }
                }
            }

            // line: runs from the destination until a wall or a blocking actor
            if ( iLineDistance > 0 ) 
            {
                bNeedsTargets = false;

                LocValue ray_end = startLocation;
                // ray_orig keeps the last clear tile and starts at endLocation. After the loop,
                // endLocation is set to it; if the very first tile is blocked, endLocation stays
                // where it was.
                LocValue ray_orig = endLocation;

                // cycle through the tiles in the ray
                for ( int i = 0; i < iLineDistance; i++ ) 
                {
                    // i starts at 0, so the first tile examined is the destination itself. With
                    // iLineDistance 3 from (4,4) facing east, the tiles are (4,4), (5,4) and
                    // (6,4).
                    ray_end = endLocation + ( dmUtilities.GetVectorFromCompassDirection( attackDirection ) * i );
                    tile = theGame.theCurrentLevel.GetTile( ray_end );

                    // if we run into a wall stop
                    if ( tile == null || tile.IsWall() )
                    {
                        // Leaving the map or reaching a wall ends the line at once.
                        break;
                    }

                    // if we run into a blocking actor stop
                    bool blocked = false;
                    // Any object on the tile with bBlockLOS stops the line before that tile, so
                    // creatures on the blocking tile are not targeted.
                    foreach (dmActor obj in tile.ContainedObjects()) 
                    {
                        if ( obj.bBlockLOS ) 
                        {
                            blocked = true;
                        }
                    }
                    if ( blocked )
                    {
                        break;
                    }

                    // if the way is clear, save our place
                    ray_orig = ray_end;
                    // Only tiles passed before the stop join the area.
                    AOETiles.Add( tile.iTileID );

                    // if the target is in range then add them as a target
                    foreach ( dmObject obj in tile.ContainedObjects() ) 
                    {
                        if ( obj is dmCreature 
                            && !targets.Contains( (dmCreature) obj ) 
                            && PowerCanTargetThisObject( attacker, obj ) ) 
                        {
                            targets.Add( (dmCreature) obj );
                        }
                    }
                }

                // move our destination to where the ray ended
                endLocation = ray_orig;
            }

            // sweep
            if ( iSweepRange > 0 ) {
                bNeedsTargets = false;

                LocValue sweep_end = startLocation;
                // The sweep range is split between the two sides by integer division. A range of 5
                // gives 2 tiles on each side, and a range of 1 gives none.
                int sweepRange = iSweepRange / 2;

                // The two sides are the neighbouring compass values of attackDirection, found with
                // +1 and +7 modulo 8, which wraps: direction 0 gives 1 and 7, and direction 7
                // gives 0 and 6.
                CompassDirection checkRight = (CompassDirection) ( ( (int) attackDirection + 1 ) % 8 );
                CompassDirection checkLeft = (CompassDirection) ( ( (int) attackDirection + 7 ) % 8 );

                // cycle through the tiles in the ray
                for ( int i = 1; i <= sweepRange; i++ ) {
                    // Sweep tiles are measured from startLocation, stepping i tiles along each
                    // side direction, not along the attack direction.
                    sweep_end = startLocation + ( dmUtilities.GetVectorFromCompassDirection( checkRight ) * i );
                    tile = theGame.theCurrentLevel.GetTile( sweep_end );
                    if ( tile != null ) {
                        if ( !AOETiles.Contains( tile.iTileID ) ) {
                            AOETiles.Add( tile.iTileID );
                        }

                        foreach ( dmObject obj in tile.ContainedObjects() ) {
                            if ( obj is dmCreature && !targets.Contains( (dmCreature) obj ) && PowerCanTargetThisObject( attacker, obj ) ) {
                                targets.Add( (dmCreature) obj );
                            }
                        }

                        sweep_end = startLocation + ( dmUtilities.GetVectorFromCompassDirection( checkLeft ) * i );
                        tile = theGame.theCurrentLevel.GetTile( sweep_end );
                        if ( tile != null ) {
                            if ( !AOETiles.Contains( tile.iTileID ) ) {
                                AOETiles.Add( tile.iTileID );
                            }

                            foreach ( dmObject obj in tile.ContainedObjects() ) {
                                if ( obj is dmCreature && !targets.Contains( (dmCreature) obj ) && PowerCanTargetThisObject( attacker, obj ) ) {
                                    targets.Add( (dmCreature) obj );
                                }
                            }
                        }
                    }
                }
            }

            //spawn emitters for the smaller powers and divide AOE between the targets
            if ( bPowerLaunchesSmallerPowers == true ) 
            {
                // One emitter runs from the attacker to the (possibly moved) destination and fires
                // the smaller power. It gets up to iSmallerEmitterShots shots and the targets
                // gathered so far.
                dmEmitter effect = theGame.SpawnEmitterFromArchetype( strSmallerPowerEmitter );
                effect.Location = attacker.Location;
                effect.EndLocation = endLocation;
                if ( effect.bShouldAnchorEffects == true ) 
                {
                    effect.SetAnchorActor( attacker );
                }
                Microsoft.Xna.Framework.Vector2 difference = effect.EndLocation - (Microsoft.Xna.Framework.Vector2) effect.Location;
                // Atan2(y, x) turns the start-to-end vector into a rotation in radians; for
                // example, a difference of (0, 1) gives π/2.
                effect.emitterRotation = System.Math.Atan2( difference.Y, difference.X );
                effect.emitterLauncher = attacker;
                effect.targetList = new List<dmActor>();
                // The emitter gets its own list, so the next cast's new targets list does not
                // change what it fires at.
                foreach (dmActor actor in targets) 
                {
                    effect.targetList.Add( (dmActor) actor );
                }
                effect.iMaxShotsToFire = iSmallerEmitterShots;
                // The cast requires the archetype named by strSmallerPowerToCast to be a
                // dmSpecialPower; anything else throws InvalidCastException.
                dmSpecialPower payload = (dmSpecialPower) theGame.GetGenerationDataArchetype( strSmallerPowerToCast );
                effect.powerToFire = payload;
                // Setting this flag stops the origin emitter further down from also playing for
                // this cast.
                bLaunchEffectHasBeenPlayed = true;
            }
            // Battle banners are collected again on every cast. The tiles of banners with
            // bPreventSpawning block banner calls and conjurations, and the tiles of banners with
            // bPreventTeleporting block teleport movement.
            List<WorldTile> affectedSightTiles = new List<WorldTile>();
            List<WorldTile> teleportRestrictedTiles = new List<WorldTile>();
            foreach ( dmActor act in theGame.allActors ) 
            {
                if ( act is dmBattleBanner ) 
                {
                    dmBattleBanner thisBanner = (dmBattleBanner) act;
                    if ( thisBanner.bPreventSpawning == true ) 
                    {
                        dmUtilities.AddAllItemsFrom<WorldTile>( affectedSightTiles, thisBanner.affectedTiles );

                    }
                    if ( thisBanner.bPreventTeleporting == true ) 
                    {
                        dmUtilities.AddAllItemsFrom<WorldTile>( teleportRestrictedTiles, thisBanner.affectedTiles );

                    }
                }
            }
            // call a banner
            if ( strBannerToCall != null && strBannerToCall != "" ) 
            {
                tile = theGame.theCurrentLevel.GetTile( endLocation );
                // A banner called onto a tile covered by a spawn-preventing banner only logs a
                // failure; otherwise a new banner is spawned at the destination.
                if ( tile != null && affectedSightTiles.Contains( tile ) ) 
                {
                    theGame.AddStringToLog( "^3" + attacker.Name + "^4 feels like " + strPowerName + " failed." );
                }
                else 
                {
                    dmBattleBanner banner;
                    dmUtilities.SpawnBannermansBanner( strBannerToCall, endLocation, theGame.theCurrentLevel, attacker, out banner );
                }
            }


            // conjuration
            if ( strConjureActor != null && strConjureActor != "" ) 
            {
                // The destination tile joins the area, so a power with no shape of its own still
                // has one tile to conjure onto.
                tile = theGame.theCurrentLevel.GetTile( endLocation );
                if ( tile != null && !AOETiles.Contains( tile.iTileID ) ) {
                    AOETiles.Add( tile.iTileID );
                }

                // The conjuration count comes from GetIntValue, and anything below 1 is raised to
                // 1.
                int numConjurationsToSpawn = dmUtilities.GetIntValue( strNumConjurations );
                if ( numConjurationsToSpawn < 1 )
                    numConjurationsToSpawn = 1;

                // Every attempt uses up one tile whether or not something spawns there, so fewer
                // conjurations than requested can appear.
                int numAreaOfEffectTilesLeft = AOETiles.Count;
                
                bNeedsTargets = false;
                bool spawnEffectInhibited = false;
                int numConjurationsSuccessful = 0;

                // Tiles are drawn at random without replacement. With 3 conjurations asked for and
                // 2 area tiles, at most 2 attempts are made.
                for ( int i = 0; i < numConjurationsToSpawn && AOETiles.Count > 0 && numAreaOfEffectTilesLeft > 0; i++ ) 
                {                   
                    // pull a random tile number off the list
                    int tileKey = AOETiles[dmUtilities.RandomInt() % AOETiles.Count]; 
                    // make sure we don't visit this tile again
                    AOETiles.Remove( tileKey );
                    // abort if there are no free tiles
                    numAreaOfEffectTilesLeft--; 

                    // spawn the conjuration
                    tile = theGame.theCurrentLevel.GetTile( tileKey );               
                    // Clipped and wall tiles are skipped without spawning.
                    if ( tile != null && !tile.bClipped && !tile.IsWall() ) 
                    {
                        bool encounteredRestrictionObject = false;
                        // A tile covered by a spawn-preventing banner is refused, and
                        // spawnEffectInhibited remembers that so the failure message below can be
                        // shown.
                        if ( affectedSightTiles.Contains( tile ) ) 
                        {
                            encounteredRestrictionObject = true;
                            spawnEffectInhibited = true;
                        }
                        foreach ( dmObject obj in tile.ContainedObjects() ) 
                        {
                            // A tile holding any creature, or an object that blocks entry, is
                            // refused.
                            if ( obj.bBlockTileEntry || obj is dmCreature ) 
                            {
                                encounteredRestrictionObject = true;
                                break;
                            }
                        }
                        if ( !encounteredRestrictionObject ) 
                        {
                            dmActor actor = theGame.SpawnActorFromArchetype( strConjureActor );
                            actor.Location = tile.Location;
                            // The new actor is added to the tile's contents as well as given its
                            // Location.
                            tile.AddObjectToContainedList( actor );
                            if ( actor is dmCreature ) 
                            {
                                dmCreature creature = (dmCreature) actor;
                                // Conjured pets are anchored to theGame.dungeonMans rather than to
                                // whoever cast the power.
                                if ( creature.strMyAllegiance == "allegiance_dmans_pet" ) 
                                {
                                    creature.SetAnchorLocation( theGame.dungeonMans, 2 );
                                }
                            }

                            // also use destination emitters for conjurations
                            if ( strDestinationEmitter != null ) 
                            {
                                // For each conjured actor, the emitter runs from its tile back to
                                // the attacker.
                                dmEmitter dest_emitter = theGame.SpawnEmitterFromArchetype( strDestinationEmitter );
                                dest_emitter.Location = tile.Location;
                                dest_emitter.EndLocation = attacker.Location;
                                if ( dest_emitter.bShouldAnchorEffects == true ) 
                                {
                                    dest_emitter.SetAnchorActor( attacker );
                                }
                            }
                            numConjurationsSuccessful++;
                        }
                    }
                }

                // if nothing was conjured and a restricted tile was hit, report the failure
                if ( numConjurationsSuccessful == 0 && spawnEffectInhibited )
                {
			    	// Failure is reported only when nothing spawned and at least one attempt hit a
			    	// banner-protected tile; other unsuccessful attempts stay silent.
			    	theGame.AddStringToLog( "^3" + attacker.Name + "^4 feels like " + strPowerName + " failed." );
                }
            }

            // if this power has a destination emitter, but it isn't a conjuration
            // then add a destination emitter to every tile in the area of effect
            else if ( strDestinationEmitter != null ) 
            {
                // Without a conjuration, every area tile gets its own destination emitter, in the
                // order AOETiles holds them.
                bool aPayloadHasBeenUsed = false;

                // n is read once, so the loop covers exactly the tiles gathered above.
                for ( int i = 0, n = AOETiles.Count; i < n; i++ )
                {
                    WorldTile targetedTile = theGame.theCurrentLevel.GetTile( AOETiles[i] );
                    if ( targetedTile != null)
                    {
                        dmEmitter dest_emitter = theGame.SpawnEmitterFromArchetype( strDestinationEmitter );
                        dest_emitter.Location = targetedTile.Location;
                        dest_emitter.EndLocation = targetedTile.Location;
                    
                        // Only the first emitter created carries the payload, and only when there
                        // is no origin emitter; otherwise the origin emitter carries it further
                        // down.
                        if ( bPowerHasParticlePayload && !aPayloadHasBeenUsed ) 
                        {
                            // just put a payload on the first destination emitter
                            if ( strOriginEmitter == null || strOriginEmitter == "" ) 
                            {
                                aPayloadHasBeenUsed = true;
                                dmAttackRecord payload = new dmAttackRecord();
                                payload.SetImpactPowerToUseOnTargets( this, attacker );
                                dest_emitter.SetParticlePayload( payload );
                            }
                        }
                    }
                }
            }

            // hazards
            if ( strHazard != null && strHazard != "" ) 
            {
                // The cast requires the strHazard archetype to be a dmHazard. The hazard is placed
                // at the final destination and faces the attack direction.
                dmHazard hazard = (dmHazard) theGame.SpawnActorFromArchetype( strHazard );
                hazard.Location = endLocation;
                theGame.theCurrentLevel.AddObjectToTile( hazard, endLocation.X, endLocation.Y );
                hazard.cDir = attackDirection;
                bNeedsTargets = false;
            }

            // reveal stairs, doors and teleportals
            if ( bRevealStairs ) 
            {
                // Gateways, doors, secret doors and teleportals are all revealed together under
                // the one bRevealStairs flag.
                theGame.RevealAll( typeof( dmGateway ) );
                theGame.RevealAll( typeof( dmDoor ) );
                theGame.RevealAll( typeof( dmSecretDoor ) );
                theGame.RevealAll( typeof( dmTeleportal ) );
                bNeedsTargets = false;
            }

            // reveal loot
            if ( bRevealLoots ) 
            {
                theGame.RevealAll( typeof( dmTreasure ) );
                bNeedsTargets = false;
            }

            // reveal monsters
            if ( bRevealMonsters ) {
                theGame.RevealAll( typeof( dmMonster ) );
                bNeedsTargets = false;
            }

            if ( targets.Count == 0 && bNeedsTargets == true ) 
            {
                // A power that needed targets and found none resets iRoundsSpentCasting and
                // returns false. Anything already spawned earlier in this call stays in play.
                theGame.AddStringToLog( "^3" + attacker.Name + "^7Ɛ ێ ^3" + strPowerName + "^7܁ Ȏ ^1ԫ ܁ ։ ^7." );
                iRoundsSpentCasting = 0;
                return false;
            }

            // play the launch effect from the origin emitter, carrying the payload
            if ( !bLaunchEffectHasBeenPlayed && strOriginEmitter != null ) 
            {
                // The origin emitter plays only when the attacker's tile or the destination tile
                // is explored. The flag below is set either way, so the effect is not tried again.
                wgWorldData worldData = theGame.theCurrentLevel;
                WorldTile startTile = worldData.GetTile( attacker.Location );
                WorldTile endTile = worldData.GetTile( endLocation );

                if ( startTile.bExplored || endTile.bExplored ) 
                {
                    dmEmitter effect = theGame.SpawnEmitterFromArchetype( strOriginEmitter );
                    effect.Location = attacker.Location;
                    effect.EndLocation = endLocation;
                    if ( effect.bShouldAnchorEffects == true ) 
                    {
                        effect.SetAnchorActor( attacker );
                    }
                    // Both ends are raised by the attacker's sprite offset in pixels. The rotation
                    // is then taken from emitterSpawnCenter, so the angle matches the adjusted
                    // start point.
                    effect.AdjustStartAndEndLocationsByPixels( new Microsoft.Xna.Framework.Vector2( 0, attacker.iVerticalOffsetFromBottomOfSprite ), new Microsoft.Xna.Framework.Vector2( 0, attacker.iVerticalOffsetFromBottomOfSprite ) );
                    Microsoft.Xna.Framework.Vector2 difference = effect.EndLocation - effect.emitterSpawnCenter;
                    effect.emitterRotation = System.Math.Atan2( difference.Y, difference.X );
                    if ( bPowerHasParticlePayload ) 
                    {
                        dmAttackRecord attack = new dmAttackRecord();
                        attack.SetImpactPowerToUseOnTargets( this, attacker );
                        if ( targets != null && targets.Count > 0 ) 
                        {
                            // Only the first target is recorded as the defender on this payload.
                            attack.defenderActor = targets[0];
                        }
                        effect.SetParticlePayload( attack );
                    }
                }
                bLaunchEffectHasBeenPlayed = true;
            }

            if ( bExecuteSilently == false ) 
            {
                if ( strCastingString == null || strCastingString == "" )
                {
                    // With no casting string, a fixed message is built from the attacker and power
                    // names.
                    theGame.AddStringToLog( "^3" + attacker.Name + "^7Ɛ ێ ^3" + strPowerName + "^7!" );
                }
                else 
                {
                    string message = strCastingString;
                    // The casting string works as a template: [attacker], [power] and [victim] are
                    // replaced by names wrapped in the same ^3/^7 markers that other log lines
                    // use. When there is no target, [victim] stays in the text as written.
                    message = message.Replace( "[attacker]", "^3" + attacker.Name + "^7" );
                    message = message.Replace( "[power]", "^3" + strPowerName + "^7" );
                    if ( targets.Count > 0 && targets[0] != null ) 
                    {
                        message = message.Replace( "[victim]", "^3" + targets[0].Name + "^7" );
                    }
                    theGame.AddStringToLog( message );
                }
            }

            // remember the targeted creatures
            targetedCreatures = new dmCreature[targets.Count];
            // targetedCreatures keeps an array copy of this cast's targets; the targets list is
            // replaced on the next call.
            targets.CopyTo( targetedCreatures );
            
            // move the attacker
            if ( powerMoveType == SpecialMovementType.Teleport ) 
            {
                // Teleporting is refused when the final destination lies in a teleport-restricting
                // banner's area. Heroes go through TeleportHeroToLocation, and other actors are
                // moved with MoveActorToTile.
                tile = theGame.theCurrentLevel.GetTile( endLocation );
                if ( !teleportRestrictedTiles.Contains( tile ) ) 
                {
                    if ( attacker is dmHero ) 
                    {
                        theGame.TeleportHeroToLocation( endLocation );
                    }
                    else {
                        theGame.MoveActorToTile( attacker, endLocation.X, endLocation.Y, false );
                    }
                }
                else {
                    theGame.AddStringToLog( "^3" + attacker.Name + "^4 feels like " + strPowerName + " failed." );
                }
            }
            else if ( powerMoveType != SpecialMovementType.None ) 
            {
                // Every other movement type is handed to CreatureSpecialMovement along with the
                // destination tile.
                dmUtilities.CreatureSpecialMovement( attacker, theGame.theCurrentLevel.GetTile( endLocation ), 8, theGame, powerMoveType, false );
            }

            // attach status effects to the caster
            foreach ( string statusEffect in statusEffectsOnCaster ) 
            {
                // Caster status effects apply only when the attacker is a dmCreature, and that
                // creature is also passed as the source of the effect.
                if ( attacker is dmCreature ) 
                {
                    dmCreature creature = (dmCreature) attacker;
                    creature.AddNewStatusEffect( statusEffect, creature );
                }
            }
                
            // The || short-circuits: when the power has a particle payload,
            // ReleasePayloadOnTargets is not called here at all.
            if ( this.bPowerHasParticlePayload == true || ReleasePayloadOnTargets( attacker, endLocation ) == true ) 
            {
                return true;
            }
            else 
            {
                return false;
            }
        }
    } // end dmSpecialPower
} // end namespace DungeonMans
