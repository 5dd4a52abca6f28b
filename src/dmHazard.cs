using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml;

namespace DungeonMans
{
    // @def dmHazard : dmUpdateActor - traps, cloud
    public class dmHazard : dmUpdateActor
    {
        //def member cDir : CompassDirection = CD_MAX - Direction the trap is heading
        public CompassDirection cDir;

        //def member fVelocity : float = 0.0f - Traps Velocity
        public float fVelocity;

        public float fMoveAccumulator;

        //def string strPowerWhenCollide: power to use when it collides with a character
        public string strPowerWhenCollide;

        //def string strPowerWhenWithin: power to use when it is in a tile with a character at the end of the tick
        public string strPowerWhenWithin;

        //def string strDeathEmitter: The emitter to spawn when you die
        public string strDeathEmitter;

        //def string strMoveEmitter: emitter that you anchor to the trap when you spawn it and it moves with it
        public string strMoveEmitter;

        //def string strMoveSpawn: trap to spawn when I move into a new tile
        public string strMoveSpawn;

        //def string strBoundEmitter: an emitter thats bound to this actors location
        public string strBindonSpawnEmitter;
        private bool bBoundEmitterSpawned;

        //def bool bUseLifeTime: Use Lifetime code
        public bool bUseLifeTime;

        //def int iLifeTime: lifetime in number of ticks
        public int iLifeTime;

        // def bool bBounce:If you hit a wall do you bounce to a valid direction
        public bool bBounce;

        //def int iExpand: number of times we expand
        public int iExpand;

        //def float fExpandRate: rate at which we expand
        public float fExpandRate;
        private int iExpandCount;
        private float fExpandAccumulator;

        public bool bFirstUpdateComplete;
        private bool bRefreshEmitterOnMove;

        private bool bStopOnCollisionWithOthersOfType;

        //Before you can start moving,  you should be told which direction you should be heading.

        //If its set to bounce it will reverse directions if a wall gets in the way.

        protected bool bHaveTakenTrapAction;

        public dmCreature spawningCreature;

        public dmHazard()
        {
            cDir = CompassDirection.CD_MAX;
            bUseLifeTime = false;
            iLifeTime = 0;
        }

        //@mdef dmHazard.fVelocity[float] movement speed for the trap, faster or slower than speed of us
        //@mdef dmHazard.strCollidePower[POWER] power to use if it encroaches something
        //@mdef dmHazard.strWithinPower[POWER] power to use if something is standing in same space when its updated
        //@mdef dmHazard.strDeathEmitter[EMITTER] Emitter to spawn when we are removed from game or hit a wall
        //@mdef dmHazard.strMoveEmitter[EMITTER] emitter that you anchor to the trap when you spawn it and it moves with it, instant grafitti trap
        //@mdef dmHazard.strMoveSpawn[TRAP/CLOUD/ETC] trap to spawn when I move into a new tile, pool of acid uses this to generate more acid
        //@mdef dmHazard.bMoveThruCreatures[bool] if we should move thru creatures or not, false = we stop in their tile
        //@mdef dmHazard.bUseLifeTime[bool] if we are to use lifetime at all
        //@mdef dmHazard.iLifeTime[int] if lifetime above, how long do we live
        //@mdef dmHazard.bBounce[bool] if you encounter a wall you change directions
        //@mdef dmHazard.iExpand[int] number of times to expand
        //@mdef dmHazard.fExpandRate[float] rate at which you expand, if < 1 you dont expand every turn
        //@mdef dmHazard.bRefreshEmitterOnMove[bool] replacement for .cloud override removing emitter on move
        //@mdef dmHazard.bStopOnCollisionWithOthersOfType[bool] Stop moving if collide with traps/hazards of same archetype type
        
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null, value = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref strKey, ref value) == true)
            {
                strKey = strKey.ToLowerInvariant();
                switch (strKey)
                {
                    case "collidepower":
                        strPowerWhenCollide = value.ToLowerInvariant();
                        break;
                    case "withinpower":
                        strPowerWhenWithin = value.ToLowerInvariant();
                        break;
                    case "deathemitter":
                        strDeathEmitter = value.ToLowerInvariant();
                        break;
                    case "moveemitter":
                        strMoveEmitter = value.ToLowerInvariant();
                        break;
                    case "movespawn":
                        strMoveSpawn = value.ToLowerInvariant();
                        break;
                    case "spawnemitter":
                        strBindonSpawnEmitter = value.ToLowerInvariant();
                        break;
                    case "velocity":
                        fVelocity = dmUtilities.GetFloatValue(value.ToLowerInvariant());
                        break;
                    case "movethrucreatures":
                        bMoveThruCreatures = dmUtilities.ParseBoolean(value);
                        break;
                    case "lifetime":
                        iLifeTime = int.Parse(value.ToLowerInvariant());
                        bUseLifeTime = true;
                        break;
                    case "expand":
                        iExpand = int.Parse(value.ToLowerInvariant());
                        break;
                    case "expandrate":
                        fExpandRate = dmUtilities.GetFloatValue(value.ToLowerInvariant());
                        break;
                    case "bounce":
                        bBounce = dmUtilities.ParseBoolean(value);
                        break;
                    case "refreshemitteronmove":
                        bRefreshEmitterOnMove = true;
                        break;
                    case "stoponcollisionwithothersoftype":
                        bStopOnCollisionWithOthersOfType = dmUtilities.ParseBoolean(value);
                        break;
                    case "movenext":
                        if (dmUtilities.ParseBoolean(value.ToLowerInvariant()))
                        {
                            if (fVelocity < 1.0f)
                            {
                                fMoveAccumulator = 1.0f - (fVelocity * .999f);
                            }
                        }
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmHazard ah = (dmHazard)_arc;

            cDir = ah.cDir;
            fVelocity = ah.fVelocity;
            strPowerWhenCollide = ah.strPowerWhenCollide;
            strPowerWhenWithin = ah.strPowerWhenWithin;
            strDeathEmitter = ah.strDeathEmitter;
            strMoveEmitter = ah.strMoveEmitter;
            strMoveSpawn = ah.strMoveSpawn;
            strBindonSpawnEmitter = ah.strBindonSpawnEmitter;
            bUseLifeTime = ah.bUseLifeTime;
            bBounce = ah.bBounce;
            iLifeTime = ah.iLifeTime;
            iExpand = ah.iExpand;
            fExpandRate = ah.fExpandRate;
            bRefreshEmitterOnMove = ah.bRefreshEmitterOnMove;
            iExpandCount = iExpand;
            bStopOnCollisionWithOthersOfType = ah.bStopOnCollisionWithOthersOfType;

            base.InitFromArchetype(_arc);
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmHazard");
            writer.WriteElementString("cDir", ((int)cDir).ToString());
            writer.WriteElementString("velocity", XmlConvert.ToString(fVelocity));
            writer.WriteElementString("accumulator", XmlConvert.ToString(fMoveAccumulator));
            writer.WriteElementString("lifetime", iLifeTime.ToString());
            writer.WriteElementString("expandcount", iExpandCount.ToString());

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmHazard")
            {
                reader.Read();
                cDir = (CompassDirection)reader.ReadElementContentAsInt();
                fVelocity = reader.ReadElementContentAsFloat();
                fMoveAccumulator = reader.ReadElementContentAsFloat();
                iLifeTime = reader.ReadElementContentAsInt();
                iExpandCount = reader.ReadElementContentAsInt();

                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            CreateBoundEmitter();
        }

        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();
            CreateBoundEmitter();
        }

        private void CreateBoundEmitter()
        {
            if (bBoundEmitterSpawned == true)
                return;
            bBoundEmitterSpawned = true;

            if (strBindonSpawnEmitter == null || strBindonSpawnEmitter == "")
                return;

            // Our Library is for Trap/Cloud emitters, Ex:Fire
            dmEmitter spawnedEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype(strBindonSpawnEmitter);

            // Bind the Emitter to the Actor
            spawnedEmitter.SetAnchorActor(this);
        }

        private void MoveSpawn(string strArch, dmGame theGame)
        {
            dmActor spawned = theGame.SpawnActorFromArchetype(strArch);
            spawned.Location = this.Location;

            if (strArch == ArchetypeName)
            {
                ((dmHazard)spawned).spawningCreature = this.spawningCreature;
            }

            theGame.theCurrentLevel.AddObjectToTile(spawned, this.Location.X, this.Location.Y);
        }

        private void ExpandCloud(dmGame theGame)
        {
            CompassDirection dir = (CompassDirection)((dmUtilities.RandomInt() % 4)*2);
            int numDir = 4;
            LocValue newSpot;
            bool goNoGo = false;

            fExpandAccumulator += fExpandRate;

            while (fExpandAccumulator >= 1.0f && iExpandCount > 0)
            {
                fExpandAccumulator--;
                numDir = 4;

                do
                {
                    dir = (CompassDirection)(((int)dir + 2) % 8);
                    newSpot = Location + dmUtilities.GetVectorFromCompassDirection(dir);
                    goNoGo = false;
                    WorldTile tile = theGame.theCurrentLevel.GetTile(newSpot);

                    if (tile.IsWall() == false)
                    {
                        foreach (dmActor clouded in tile.ContainedObjects())
                        {
                            // kind of a kludge-y thing, but adding this so we don't double-stack clouds.
                            if (clouded.bBlockTileEntry == true && (clouded is dmCreature) == false)
                            {
                                goNoGo = true;
                            }
                            else if ((clouded is dmDoor) == true && ((dmDoor)clouded).bOpen == false)
                            {
                                goNoGo = true;
                            }
                            else if (clouded is dmHazard || clouded is dmGateway)
                            {
                                goNoGo = true;
                            }
                        }

                        if (goNoGo == false)
                        {
                            // Spawn a new one.
                            dmHazard newOne = (dmHazard)theGame.SpawnActorFromArchetype(ArchetypeName);
                            newOne.Location = newSpot;
                            newOne.spawningCreature = spawningCreature;

                            // Now determine how many more are allowed to expand.
                            iExpandCount--;
                            if (iExpandCount > 0)
                            {
                                newOne.iExpandCount = iExpandCount / 2;
                                if (newOne.iExpandCount <= 0)
                                {
                                    newOne.iExpandCount = 1;
                                }
                                iExpandCount -= newOne.iExpandCount;
                            }
                            else
                            {
                                newOne.iExpandCount = 0;
                            }
                            theGame.theCurrentLevel.AddObjectToTile(newOne, (int)newSpot.X, (int)newSpot.Y);
                            break;
                        }
                    }
                } while (--numDir > 0);

                if (goNoGo == true)
                {
                    iExpandCount = 0;
                    fExpandAccumulator = 0.0f;
                }
            }


        }

        public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
        {
            // A hazard doesn't interact with itself
            if (this == stander)
            {
                return false;
            }

            if (stander is dmHero && cDir != CompassDirection.CD_MAX && fVelocity != 0.0f)
            {
                //checking for last direction moved (hero only)

                Vector2 vDirection = dmUtilities.GetVectorFromCompassDirection(cDir);
                if (Vector2.Dot(vDirection, vMoveDirection) >= 0)
                    return base.StandingOn(stander, theGame, vMoveDirection);
            }

            if (stander.bCanTakeDamage && strPowerWhenWithin != null)
                DoSpecialAttack(stander, strPowerWhenWithin, theGame);

            return base.StandingOn(stander, theGame, vMoveDirection);
        }

        public override void EndOfTurnRecovery()
        {
            bHaveTakenTrapAction = false;
            base.EndOfTurnRecovery();
        }

        public override bool UpdateComplete()
        {
            return bHaveTakenTrapAction;
        }

        public override void Update(dmGame theGame)
        {
            if (bFirstUpdateComplete == false)
            {
                FirstUpdate(theGame);
                // If we spawn and are supposed to move, spawn other traps once so we keep going.

                if (strMoveSpawn != null)
                    MoveSpawn(strMoveSpawn, theGame);
            }

            if (theGame.bUpdateWorldThisTick == false || bHaveTakenTrapAction == true || theGame.gamePhase != GameTurnPhase.TrapAction)
            {
                base.Update(theGame);
                return;
            }

            //You only get to try this trap once.
            bHaveTakenTrapAction = true;

            if (iExpandCount > 0)
                ExpandCloud(theGame);

            // Handle end of life.
            if (bUseLifeTime == true)
            {
                iLifeTime--;
                if (iLifeTime <= 0)
                {
                    RemoveMeFromGame(theGame);
                    return;
                }
            }

            // moving
            if (fVelocity > 0)
            {
                fMoveAccumulator += fVelocity;
                bool bb = false;
                bool bMoved = false;
                while (fMoveAccumulator > 1.0f)
                {
                    bMoved = true;
                    fMoveAccumulator -= 1.0f;
                    Vector2 dir = dmUtilities.GetVectorFromCompassDirection(cDir);
                    dmActor me = this;
                    if (theGame.MoveActorToTile(me, (int)Location.X + (int)dir.X, (int)Location.Y + (int)dir.Y) == false)
                    {
                        if (bBounce == true)
                        {
                            cDir = dmUtilities.GetBounceBasedOnCompassDirections(cDir, theGame.theCurrentLevel, theGame.theCurrentLevel.GetTile(Location));
                            bb = true;
                            if (anchoredEmitter != null)
                            {
                                foreach (dmEmitter fff in anchoredEmitter)
                                {
                                    fff.RemoveMeFromGame(theGame);
                                }
                            }
                            anchoredEmitter.Clear();
                            SpawnMoveEmitter();
                        }
                        else
                        {
                            RemoveMeFromGame(theGame);
                            if (strDeathEmitter != null)
                            {
                                dmEmitter spawnedEmitter = theGame.SpawnEmitterFromArchetype(strDeathEmitter);
                                spawnedEmitter.Location = Location;
                                spawnedEmitter.EndLocation = (Vector2)Location;
                            }
                        }
                    }
                    else
                    {
                        foreach (dmActor stander in theGame.theCurrentLevel.GetTile(Location.X, Location.Y).CopyContainedObjects())
                        {
                            if (stander != this && stander.bCanTakeDamage == true && strPowerWhenWithin != null)
                            {
                                DoSpecialAttack(stander, strPowerWhenWithin, theGame);
                            }
                        }

                        if (strMoveSpawn != null)
                            MoveSpawn(strMoveSpawn, theGame);
                    }
                }

                if (bMoved == true && bRefreshEmitterOnMove == true && bRemove == false)
                {
                    if (anchoredEmitter != null)
                    {
                        foreach (dmEmitter a in anchoredEmitter)
                        {
                            a.RemoveMeFromGame(theGame);
                        }
                    }
                    anchoredEmitter.Clear();
                    bBoundEmitterSpawned = false;   // just as though we spawned in place
                    CreateBoundEmitter();
                }
            }
            else
            {
                foreach (dmActor stander in theGame.theCurrentLevel.GetTile(Location.X, Location.Y).CopyContainedObjects())
                {
                    if (stander == this)
                        continue;

                    stander.StandingOn(this, theGame, new Vector2(0, 0));

                    if (stander.bCanTakeDamage == true && strPowerWhenWithin != null)
                    {
                        DoSpecialAttack(stander, strPowerWhenWithin, theGame);
                    }
                }
            }


            if ((int)cDir >= 5 && (int)cDir <= 7)
            {
                bFacingRight = false;
            }
            else
            {
                bFacingRight = true;
            }
            base.Update(theGame);

        }

        private void SpawnMoveEmitter()
        {
            // If we have a moving emitter, spawn it for the purposes of making us look like we're moving
            if (strMoveEmitter != null && fVelocity > 0f && cDir != CompassDirection.CD_MAX)
            {
                dmEmitter spawnedEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype(strMoveEmitter);
                spawnedEmitter.Location = this.Location + dmUtilities.GetVectorFromCompassDirection(cDir);
                spawnedEmitter.emitterRotation = dmUtilities.GetAngleFromCompassDirection(cDir);
                spawnedEmitter.SetAnchorActor(this);
                anchoredEmitter.Add(spawnedEmitter);
            }
        }

        public virtual void FirstUpdate(dmGame theGame)
        {
            SpawnMoveEmitter();

            if (theGame.theCurrentLevel != null)
            {
                WorldTile tile = theGame.theCurrentLevel.GetTile(Location);
                if (tile != null)
                {
                    foreach (dmActor actor in tile.ContainedObjects())
                    {
                        StandingOn(actor, theGame, Vector2.Zero);
                    }
                }
            }

            bFirstUpdateComplete = true;
        }

        public override void Encroach(dmObject encroached, dmGame theGame)
        {
            if (encroached is dmActor && ((dmActor)encroached).bCanTakeDamage == true && strPowerWhenCollide != null)
            {
                DoSpecialAttack((dmActor)encroached, strPowerWhenCollide, theGame);
            }
        }

        public void DoSpecialAttack(dmActor victim, string specialAttackArc, dmGame theGame)
        {
            dmSpecialPower sPower = (dmSpecialPower)theGame.GetGenerationDataArchetype(specialAttackArc);
            if (sPower == null)
            {
                theGame.AddStringToLog("SpecialPower spec'ed for trap not found: " + specialAttackArc);
                return;
            }

            if (victim is dmCreature)
            {
                if (this.spawningCreature == null)
                {
                    dmMonster spawningMonster = dmUtilities.GetOverseerMonster(this.Name, theGame.theCurrentLevel.DetermineThreatFromLocation(this.Location));
                    sPower.LaunchSpecialPower(spawningMonster, this.Location, this.Location, dmUtilities.theGame);
                }
                else
                {
                    sPower.LaunchSpecialPower(this.spawningCreature, this.Location, this.Location, dmUtilities.theGame);
                }
            }
        }

        public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            if (tile.bClipped == true)
                return false;

            if (tile.IsWall())
                return false;

            foreach (dmObject obj in tile.ContainedObjects())
            {
                if (obj.bBlockTileEntry == true)
                {
                    if (obj.ArchetypeName == this.ArchetypeName && this.bStopOnCollisionWithOthersOfType == true)
                    {
                        return false;
                    }
                    if (obj is dmCreature && this.bMoveThruCreatures == false)
                    {
                        return false;
                    }
                    if ((obj is dmCreature) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
