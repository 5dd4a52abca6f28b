/*
 * Builds a crypt dungeon floor as a 7 by 7 grid of blocks, each 7 by 7 tiles, growing outward from
 * block 21 by picking templates from theGame.cryptAreaBlocks whose exits agree with already built
 * neighbours. Building a block fixes its exit masks and queues each unclaimed neighbour it opens
 * toward on activatedEdgeBlocks, and the build loop drains that list. The whole layout is retried
 * until at least 20 blocks are built, and props from a failed attempt are removed first.
 * Afterwards it scatters encounters, picks a block for the boss arena or the down stairs, and
 * places the up stairway.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;

namespace DungeonMans
{
    public class dmDungeonLevel_Crypt : dmDungeonLevel
    {
        #region crypt data members
        private const int maxrows = 7;
        private const int maxcols = 7;
        private const int blocksize = 7;

        /// <summary>
        /// The grid is row-major, with index = row * maxcols + col, so block 21 is row 3, column 0.
        /// </summary>
        private dmCryptBlock[] areaBlocks;

        /// <summary>
        /// Work list of blocks that have an opened entrance from a built neighbour and are still
        /// waiting to be built. GenerateWorld loops until it is empty.
        /// </summary>
        private List<int> activatedEdgeBlocks;

        /// <summary>
        /// BuildCryptBlock increments this, and GenerateWorld retries the whole layout while it is
        /// below 20.
        /// </summary>
        private int iNumberOfBuiltAreas;

        public LocValue bossArenaNWCorner;

        /// <summary>
        /// Props spawned while stamping templates. They are kept so a rejected layout attempt can
        /// remove them before the next try.
        /// </summary>
        private List<dmActor> actorsBuiltDuringBlockLayout;

        /// <summary>
        /// GDE id of the outdoor graveyard this crypt descends from. It is the first field in the
        /// save stream.
        /// </summary>
        public int gdeIDOfParentGraveyard;
        #endregion


        #region save / load interface
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            // The id is written before the base data and read back in the same order. Changing
            // only one side would shift every later field.
            w.Write(gdeIDOfParentGraveyard);
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            gdeIDOfParentGraveyard = r.ReadInt32();
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
        }
        #endregion


        #region initialization and worldgen
        public override void InitializeFromData(dmGame theGame)
        {
            // Seven blocks of 7 tiles plus a 2-tile margin on each side gives 7*7 + 4 = 53 tiles
            // per axis.
            iWorldSizeX = ((maxcols * 7) + 4);
            iWorldSizeY = ((maxrows * 7) + 4);
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            areaBlocks = new dmCryptBlock[(maxrows * maxcols)];

            int temp = 0;
            // Corners start at 2 and step by 7, so block k sits at (2 + 7*(k%7), 2 + 7*(k/7)).
            // Block 21 gets corner (2, 23).
            for(int r = 2; r < (maxrows * 7) + 2; r += 7)
            {
                for(int c = 2; c < (maxcols * 7) + 2; c += 7)
                {
                    areaBlocks[temp] = new dmCryptBlock(temp,new LocValue(c,r));
                    ++temp;
                }
            }

            activatedEdgeBlocks = new List<int>();

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            iNumberOfBuiltAreas = 0;
            actorsBuiltDuringBlockLayout = new List<dmActor>();

            theGame = _theGame;

            if( (theGame.theCurrentLevel != null) &&
                (theGame.theCurrentLevel is dmDungeonLevel))
            {
                // A crypt entered from a graveyard records that graveyard's id. One entered from
                // another crypt floor inherits the same id, so every floor points back to the
                // first graveyard.
                if(theGame.theCurrentLevel is dmOutdoorGraveyard)
                {
                    dmOutdoorGraveyard dog = (dmOutdoorGraveyard)theGame.theCurrentLevel;
                    this.gdeIDOfParentGraveyard = dog.myGDE.id;
                }
                else if (theGame.theCurrentLevel is dmDungeonLevel_Crypt)
                {
                    dmDungeonLevel_Crypt cry = (dmDungeonLevel_Crypt)theGame.theCurrentLevel;
                    this.gdeIDOfParentGraveyard = cry.gdeIDOfParentGraveyard;
                }
            }

            // Each pass removes the previous attempt's props, draws a fresh seed from the game RNG
            // in place of the passed-in one, resets the map, and regrows the grid from block 21.
            do
            {
                foreach (dmActor a in this.actorsBuiltDuringBlockLayout)
                    if (a != null)
                        a.RemoveMeFromGame(theGame);

                actorsBuiltDuringBlockLayout = new List<dmActor>();
                iNumberOfBuiltAreas = 0;
                WorldGenSeed = _theGame.rand.Next();
                DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
                GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]);

                // Block 21 lies on the west edge. Its corner (2,23) puts the up stairway built
                // later at (4,25) inside it.
                int startBlockID = 21;
                this.ActivateBlock(startBlockID);
                dmCryptBlock startBlock = areaBlocks[startBlockID];

                activatedEdgeBlocks.Add(startBlockID);
                // BuildCryptBlock removes its block from the list and queues only unclaimed
                // neighbours. The loop therefore ends once no opened entrance leads to an unbuilt
                // block.
                while (activatedEdgeBlocks.Count > 0)
                    this.BuildCryptBlock(activatedEdgeBlocks[0]);

            } while (iNumberOfBuiltAreas < 20);

            WorldTile encounterTile = null;



            foreach (dmCryptBlock cb in areaBlocks)
            {
                // Each built block gets an encounter centred at corner + 3, the middle of its 7x7
                // area, when the 1d100 roll is below 70.
                if (cb.bClaimedAndUnchangeable &&
                    dmUtilities.RollDice("1d100") < 70)
                {
                    encounterTile = GetTile(cb.nwCorner.X + 3, cb.nwCorner.Y + 3);
                    if (encounterTile != null)
                        dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, encounterTile, 3, 3, this);
                }
            }

            //Figure out where the most dangerous crypt is and make that the boss arena
            dmCryptBlock mostdangerous = null;
            // maxY holds the largest corner X accepted so far. Because the test uses >=, a later
            // block with equal X replaces an earlier one.
            int maxY = 0;
            foreach (dmCryptBlock cb in areaBlocks)
            {
                // If WorldSizeX and WorldSizeY equal the 53 set in InitializeFromData, these
                // bounds admit corners with X up to 36 and Y from 16 to 36. That means columns 0
                // to 4 and rows 2 to 4, and the scan keeps the eastmost built block among them.
                if (cb.bClaimedAndUnchangeable &&
                    cb.nwCorner.X <= (WorldSizeX - 17) &&
                    cb.nwCorner.Y >= 16 &&
                    cb.nwCorner.Y <= (WorldSizeY - 17) &&
                    cb.nwCorner.X >= maxY)
                {
                    mostdangerous = cb;
                    maxY = cb.nwCorner.X;
                }
            }
            bossArenaNWCorner = mostdangerous.nwCorner;

            // The last floor gets the boss room. Earlier floors get a down stairway placed inside
            // the chosen block.
            if (floorNum == myGDE.numFloors)
            {
                dmRoom_CryptBossArena rcba = new dmRoom_CryptBossArena();
                CreateBossArea();
            }
            else
            {
                CreateStairsDownRoom();
            }

            // Carves floor at (4,25) and (5,25) inside start block 21 before placing the gateway.
            BuildUpStairway(new LocValue(4, 25));

            BuildPyresForEachFallenDungeonmans();
            FinalizeDownStairwellCount();
            CreateOokRenderDataForTiles();

            GenerateRenderTiles();
        }

        /// <summary>
        /// Overrides the base with an empty body, so crypt floors get no wall or floor variants.
        /// </summary>
        public override void ApplyWallAndFloorVariants()
        {
        }

        private void CreateStairsDownRoom()
        {
            // Tries up to 1000 offsets from RandomInt() % 7 inside the chosen block and places
            // stairs on the first empty non-wall tile. If every try fails, no down stairway is
            // built.
            for (int tries = 0; tries < 1000; ++tries)
            {
                int offsetX = (dmUtilities.RandomInt() % 7);
                int offsetY = (dmUtilities.RandomInt() % 7);

                LocValue loc = new LocValue(bossArenaNWCorner.X + offsetX, bossArenaNWCorner.Y + offsetY);
                WorldTile t = GetTile(loc);

                if (t != null && !t.IsWall() && t.IsEmpty())
                {
                    BuildDownStairway(loc);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the room list with a single CryptBossArena room sized to the whole world and
        /// sets the room count to 1.
        /// </summary>
        private void CreateBossArea()
        {
            strSpecialRoomClass = "dmRoom_CryptBossArena";

            dmRoom_CryptBossArena spawn = new dmRoom_CryptBossArena();
            spawn.iRoomDepthFromEntrance = 0;
            spawn.iRoomID = 0;
            spawn.strClassNameForSaving = strSpecialRoomClass;
            spawn.CreateSpecialRoomType(iWorldSizeX, iWorldSizeY, this);

            ListOfRooms = new List<dmDungeonRoom>();
            ListOfRooms.Add(spawn);
            iRoomCount = 1;
        }
        #endregion


        #region area code
        /// <summary>
        /// Collects the index of every template whose flags include all of mustHaveExits and none
        /// of cannotHaveExits, then picks one at random. If nothing matches, the modulo by a zero
        /// count throws.
        /// </summary>
        private dmCryptAreaInfo GetRandomAreaInfoThatMeetsTheseRequirements(int mustHaveExits, int cannotHaveExits)
        {
            List<int> possibleIndexes = new List<int>();

            for(int i = 0; i < theGame.cryptAreaBlocks.Count; ++i)
            {
                if (theGame.cryptAreaBlocks[i].MatchesConditions(mustHaveExits,cannotHaveExits))
                    possibleIndexes.Add(i);
            }

            return theGame.cryptAreaBlocks[possibleIndexes[dmUtilities.RandomInt() % possibleIndexes.Count]];
            
        }

        private void BuildCryptBlock(int iCryptBlockID)
        {
            dmCryptBlock theBlock = areaBlocks[iCryptBlockID];

            // Neighbours' choices become constraints: exits they opened must be present, and exits
            // they blocked must be absent. Off-grid sides are also blocked, by ActivateBlock.
            // Unused sides are left free.
            dmCryptAreaInfo areaInfo = GetRandomAreaInfoThatMeetsTheseRequirements(theBlock.openedExits,theBlock.blockedExits);
            theBlock.areaInfo = areaInfo;
            this.TurnAreaInfoIntoGameTiles(areaInfo, theBlock.nwCorner);

            // After stamping, the template's own flags become the block's final state.
            // blockedExits takes the full complement, so every unset bit counts as blocked.
            int exits = areaInfo.GetAreaLinkFlags();
            theBlock.openedExits = exits;
            theBlock.blockedExits = ~exits;
            theBlock.unusedExits = 0;

            // Each i from 0 to 3 is passed as direction value i*2 and tested against bit 2^i,
            // which is the same value-to-bit rule SetEntranceOpenOrBlocked uses.
            for (int i = 0; i < 4; ++i)
            {
                int neighID = GetNeighborBlockID(iCryptBlockID, (CompassDirection)(i * 2));
                if(neighID != -1)
                {
                    bool bBlocked = (theBlock.openedExits & (int)Math.Pow(2, (double)i)) == 0;

                    // if the block is opened so will be the neighbor
                    this.AlertBlockToNeighboringEntrance(neighID, (CompassDirection)(i * 2), bBlocked);
                }
            }

            // Removing the block from the list and marking it claimed stop any later neighbour
            // from altering or re-queuing it.
            if (this.activatedEdgeBlocks.Contains(iCryptBlockID))
                this.activatedEdgeBlocks.Remove(iCryptBlockID);
            theBlock.bClaimedAndUnchangeable = true;
            ++iNumberOfBuiltAreas;
        }

        /// <summary>
        /// ourID is the neighbour, and connectDir points from the built block toward it, so the
        /// neighbour's opposite side is the one set.
        /// </summary>
        private void AlertBlockToNeighboringEntrance(int ourID, CompassDirection connectDir, bool bBlocked)
        {
            dmCryptBlock theBlock = areaBlocks[ourID];
            
            // A sleeping block is first given its grid-edge constraints. An awake block that is
            // already claimed is left untouched.
            if(theBlock.bAwake == false)
                this.ActivateBlock(ourID);
            else if (theBlock.bClaimedAndUnchangeable)
                return; //Don't mess with claimed blocks

            switch(connectDir)
            {
                case CompassDirection.CD_N: theBlock.SetEntranceOpenOrBlocked(CompassDirection.CD_S, bBlocked); break;
                case CompassDirection.CD_S: theBlock.SetEntranceOpenOrBlocked(CompassDirection.CD_N, bBlocked); break;
                case CompassDirection.CD_E: theBlock.SetEntranceOpenOrBlocked(CompassDirection.CD_W, bBlocked); break;
                case CompassDirection.CD_W: theBlock.SetEntranceOpenOrBlocked(CompassDirection.CD_E, bBlocked); break;
            }

            
            // Only an opened entrance queues the neighbour for building. A blocked one just
            // records the constraint.
            if (!bBlocked)
                if (activatedEdgeBlocks.Contains(ourID) == false)
                    this.activatedEdgeBlocks.Add(ourID);
        }

        /// <summary>
        /// Returns -1 off the grid. For example, block 21 has N 14, S 28, E 22 and W -1.
        /// </summary>
        private int GetNeighborBlockID(int baseBlockID, CompassDirection dir)
        {
            switch(dir)
            {
                case CompassDirection.CD_N: return (baseBlockID < maxcols) ? (-1) : (baseBlockID - maxcols);
                case CompassDirection.CD_S: return (baseBlockID + maxcols >= (maxrows*maxcols)) ? (-1) : (baseBlockID + maxcols);
                case CompassDirection.CD_E: return (baseBlockID % maxcols == (maxcols - 1)) ? (-1) : (baseBlockID+1);
                case CompassDirection.CD_W: return (baseBlockID % maxcols == 0) ? (-1) : (baseBlockID-1);
                default: throw new Exception("Can't pass a direction into GetNeighborBlock that isn't N,E,S or W.");
            }
        }

        private void ActivateBlock(int blockID)
        {
            dmCryptBlock theBlock = areaBlocks[blockID];

            // Sides facing off the grid become blocked and the rest unused. For block 0 this gives
            // blocked 0x09 (N and W) and unused 0x06 (E and S).
            theBlock.unusedExits = 0;
            if(GetNeighborBlockID(blockID,CompassDirection.CD_N) == -1)
                theBlock.blockedExits |= 0x01;
            else
                theBlock.unusedExits |= 0x01;

            if (GetNeighborBlockID(blockID, CompassDirection.CD_E) == -1)
                theBlock.blockedExits |= 0x02;
            else
                theBlock.unusedExits |= 0x02;

            if (GetNeighborBlockID(blockID, CompassDirection.CD_S) == -1)
                theBlock.blockedExits |= 0x04;
            else
                theBlock.unusedExits |= 0x04;

            if (GetNeighborBlockID(blockID, CompassDirection.CD_W) == -1)
                theBlock.blockedExits |= 0x08;
            else
                theBlock.unusedExits |= 0x08;

            theBlock.bAwake = true;
        }

        protected override int BuildUpStairway(LocValue location)
        {
            // Both tiles are forced to floor on every floor. Only floor 1 uses a custom gateway,
            // and deeper floors use the base stairway.
            this.ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR, false);
            ChangeTileToArchetype(location.X+1, location.Y, TerrainType.TT_FLOOR, false);
            if (floorNum != 1)
                return base.BuildUpStairway(location);

            // On floor 1 the gateway leads back to the level that is current during generation,
            // which is the same level GenerateWorld reads the parent graveyard id from.
            dmGateway upStairway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");
            if (dunData.stairsUpSprite != null && dunData.stairsUpSprite != "none")
                upStairway.AssignSprite(dunData.stairsUpSprite);

            upStairway.bSendToOverworld = false;
            upStairway.levelName = theGame.theCurrentLevel.levelName;
            upStairway.saveName = theGame.theCurrentLevel.saveName;
            upStairway.Location = location;
            upStairway.iDestinationFloor = 1;
            upStairway.direction = GatewayDirection.up;

            AddObjectToTile(upStairway, this.GetTile(upStairway.Location));

            if (stairsUp == null)
            {
                stairsUp = new List<dmGateway>();
            }

            // The id is the gateway's index in stairsUp, assigned before the gateway is appended.
            upStairway.gatewayIdForLevel = stairsUp.Count;

            // An entrance from the world map sends the player to the overworld. Otherwise the
            // gateway stores the current level's generation data and world archetype.
            if (theGame.theCurrentLevel == theGame.theWorld)
            {
                upStairway.bSendToOverworld = true;
            }
            else
            {
                upStairway.areaGenerationData = theGame.theCurrentLevel.genData.ArchetypeName;
                upStairway.worldArchetypeToLoad = theGame.theCurrentLevel.genData.worldArchetype;
            }

            stairsUp.Add(upStairway);

            return upStairway.gatewayIdForLevel;
        }
        #endregion


        #region render code

        /// <summary>
        /// areaData[0] holds the exit flags, so tile characters start at index 1 and are read 49 in
        /// a row. xy is the row (Y offset) and yx the column (X offset).
        /// </summary>
        private void TurnAreaInfoIntoGameTiles(dmCryptAreaInfo cai, LocValue nwcorner)
        {
            int areaCharIndex = 1;
            // ttype is not reset per tile, so a character missing from the switch reuses the
            // previous tile's terrain, or TT_DUNGEON_BASE on the first tile.
            TerrainType ttype = TerrainType.TT_DUNGEON_BASE;
            LocValue loc = new LocValue(0, 0);
            string actorArchetype = "";
            bool randomize = false;

            for (int xy = 0; xy < 7; ++xy)
            {
                for (int yx = 0; yx < 7; ++yx)
                {
                    loc.X = nwcorner.X + yx;
                    loc.Y = nwcorner.Y + xy;

                    char c = cai.areaData[areaCharIndex];

                    switch (c)
                    {
                        case '#': ttype = TerrainType.TT_WALL; break;
                        case '?':
                            ttype = TerrainType.TT_FLOOR;
                            randomize = true;
                            break;
                        case '.':
                            ttype = TerrainType.TT_FLOOR;
                            break;

                        case 'D':
                            ttype = TerrainType.TT_FLOOR;
                            actorArchetype = dunData.doorType;
                            break;
                        case 'S':
                            ttype = TerrainType.TT_FLOOR;
                            actorArchetype = "graveyard_statue";
                            break;
                        case 'P':
                            ttype = TerrainType.TT_FLOOR;
                            actorArchetype = "mysterious_pool";
                            break;
                        case 'C':
                            ttype = TerrainType.TT_FLOOR;
                            actorArchetype = "stone_coffin";
                            break;
                    }

                    ChangeTileToArchetype(loc.X, loc.Y, ttype, false);

                    // A '?' tile rolls on crypt_random_object_table. A result of treasure drops an
                    // item on the tile, and any other result is spawned as a prop archetype.
                    if (randomize)
                    {
                        string xyzzy = dmUtilities.RollOnTable("crypt_random_object_table");
                        if (xyzzy == "treasure")
                        {
                            dmUtilities.GenerateItemFromMasterTable(dunData.masterAreaTreasureTable, DetermineThreatFromLocation(loc), this.GetTile(loc), null, this.GetTile(loc));
                        }
                        else
                            actorArchetype = xyzzy;
                        randomize = false;
                    }

                    // Spawned props are recorded so a retried layout can remove them. Containers
                    // get one item, ranked by the threat at their location.
                    if (actorArchetype != "")
                    {
                        dmActor temp = this.SpawnActorProp(loc, actorArchetype);
                        actorsBuiltDuringBlockLayout.Add(temp);
                        if (temp is dmContainer)
                        {
                            dmContainer tc = (dmContainer)temp;
                            tc.iTreasureRank = this.DetermineThreatFromLocation(tc.Location);
                            tc.numItems = 1;
                            tc.treasureTable = this.dunData.masterAreaTreasureTable;
                        }
                    }

                    // Cleared after each tile so a prop appears only where its own character is.
                    actorArchetype = "";

                    ++areaCharIndex;
                }

            }
        }
        #endregion
        public override string GetNameOfPreviousFloor()
        {
            // Floor 1 returns the name stored on its first up gateway. Deeper floors return
            // levelName + " B" + (floor - 1) + "F", so floor 3 gives levelName followed by " B2F".
            if (floorNum == 1)
                return stairsUp[0].levelName;

            return this.levelName + " B" + (floorNum - 1) + "F";
        }
    }
}
