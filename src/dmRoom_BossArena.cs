/*
 * Builds and runs a fixed-layout boss arena: a walled 25-by-11 room with three door seed tiles on
 * its west wall, pillars, a champion boss near the middle and four added encounters. Each hero
 * position check starts the fight once the hero enters the trigger rectangle. Starting the fight
 * locks the doors, plays danger music and opens a boss banter dialog. While the doors are locked,
 * the check waits for the boss to die or vanish, then calls BossDefeated, which reopens the doors
 * and places a portal to the overworld. Fight state and locations are kept in binary saves, and
 * the boss is relinked by ID after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    #region dmRoom_BossArena
    // in effect a group of stuff:
    // a player-activated trigger for the boss level
    // a locked door
    // the boss
    public class dmRoom_BossArena : dmDungeonRoom
    {
        /// <summary>
        /// Set when the fight starts and never cleared in this class, so the trigger rectangle
        /// fires only once.
        /// </summary>
        public bool bBossAnnouncementMade;
        /// <summary>
        /// True from fight start until BossDefeated. While it is true, each hero position check
        /// tests whether the boss is gone.
        /// </summary>
        public bool bArenaDoorsLocked;
        /// <summary>
        /// Guards StartBossBattle against running twice.
        /// </summary>
        public bool bFightIsOn;
        /// <summary>
        /// In tile coordinates; built in CreateSpecialRoomType and restored from saves.
        /// </summary>
        public Rectangle rectBossAnnounceTrigger;
        public dmMonster bossCreature;
        /// <summary>
        /// Saved in place of the reference; 0 means no boss.
        /// </summary>
        public int bossID; //post-load, used for re-linkage
        /// <summary>
        /// Middle tile of the three west-wall seeds. Doors are looked up on this tile to lock and
        /// unlock them.
        /// </summary>
        public LocValue doorLocation;
        /// <summary>
        /// Used both to respawn a missing boss and as the preferred spot for the exit portal.
        /// </summary>
        public LocValue bossSpawnLocation;
        public bool bArenaNeedsToLockDoors; // defaulted to true - if a subclass overrides this, StartBossBattle won't close the door
        public string defaultBossArchetype; // only used if there isn't a bossCreature

        #region initial creation
        protected override void init()
        {
            base.init();
            bRoomHasAmbientLight = true;
            bHasPurpose = true;
            bForbidStairs = true;
            strClassNameForSaving = "dmRoom_BossArena";
            // A subclass can turn this off after base.init() so that StartBossBattle and
            // BossDefeated leave the doors alone.
            bArenaNeedsToLockDoors = true;
            defaultBossArchetype = "scrobold_berserker";
        }

        public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
        {
            // this room, mercifully, is pre-made
            int iLeftEdge = 10 + (dmUtilities.RandomInt() % (iWorldSizeX - 35));
            // With a non-negative random value, the left edge falls from 10 to iWorldSizeX-26 and
            // the top from 5 to iWorldSizeY-26. The modulus needs a width above 35 and a height
            // above 30. For example, with iWorldSizeX 100 the left edge is 10 to 74, so the right
            // edge is at most 98.
            int iTopEdge = 5 + (dmUtilities.RandomInt() % (iWorldSizeY - 30));
            // The edges are inclusive, so the room spans 25 columns and 11 rows, walls included.
            int iRightEdge = iLeftEdge + 24;
            int iBottomEdge = iTopEdge + 10;

            // we start by placing the walls
            WorldTile tile;
            string floorTile = owningLevel.dunData.terrainTileTypes[(int)TerrainType.TT_DUNGEON_BASE];
            // we're doing a special huge room egress
            for (int xxx = iLeftEdge; xxx <= iRightEdge; ++xxx)
            {
                for (int yyy = iTopEdge; yyy <= iBottomEdge; ++yyy)
                {
                    // Every tile in the rectangle first becomes floor owned by this room, and the
                    // perimeter tiles are then turned to wall.
                    tile = owningLevel.GetTile(xxx, yyy);
                    owningLevel.ChangeTileToArchetype(ref tile, TerrainType.TT_FLOOR, true);
                    tilesInRoom.Add(tile.iTileID);
                    tile.iOwningRoom = iRoomID;
                    if ((xxx == iLeftEdge) || (xxx == iRightEdge) ||
                        (yyy == iTopEdge) || (yyy == iBottomEdge))
                    {
                        owningLevel.ChangeTileToArchetype(ref tile, TerrainType.TT_WALL, true);
                    }

                    // get the door seeds and remove those tiles, clearing out the threat
                    if (((yyy >= iTopEdge + 4) && (yyy <= iTopEdge + 6)) && (xxx == iLeftEdge))
                    {
                        // The three west-wall tiles on rows top+4 to top+6 go back to base terrain
                        // and become expansion seeds for the doors.
                        tile.iTerrain = TerrainType.TT_DUNGEON_BASE;
                        owningLevel.MarkAsExpansionSeed(xxx, yyy, iRoomID);
                        if (yyy == iTopEdge + 5)
                        {
                            // the seed between the two doors
                            doorLocation = new LocValue(xxx, yyy);
                        }
                    }
                    // Every arena tile, walls and seeds included, is marked so it is not chosen as
                    // free space or for stairs.
                    tile.bNotFreeSpaceOrStairs = true;                
                }
            }
            // now the pillars
            owningLevel.ChangeTileToArchetype(iLeftEdge + 20 + (iTopEdge + 4)*owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // Tiles are addressed by the flat index x + y * WorldSizeX. Together with its
            // neighbours, this call makes a three-tile wall column at left+20 on rows top+4 to
            // top+6, facing the west entrance. The pairs that follow sit at columns +4, +8, +12
            // and +16, on rows top+2 and top+7.
            owningLevel.ChangeTileToArchetype(iLeftEdge + 20 + (iTopEdge + 5)*owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            owningLevel.ChangeTileToArchetype(iLeftEdge + 20 + (iTopEdge + 6)*owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // the upper left
            owningLevel.ChangeTileToArchetype(iLeftEdge + 4 + (iTopEdge + 2) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // the lower left
            owningLevel.ChangeTileToArchetype(iLeftEdge + 4 + (iTopEdge + 7) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // upper 2nd
            owningLevel.ChangeTileToArchetype(iLeftEdge + 8 + (iTopEdge + 2) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // lower 2nd
            owningLevel.ChangeTileToArchetype(iLeftEdge + 8 + (iTopEdge + 7) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // upper 3rd
            owningLevel.ChangeTileToArchetype(iLeftEdge + 12 + (iTopEdge + 2) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // lower 3rd
            owningLevel.ChangeTileToArchetype(iLeftEdge + 12 + (iTopEdge + 7) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // upper 4th
            owningLevel.ChangeTileToArchetype(iLeftEdge + 16 + (iTopEdge + 2) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);
            // lower 4th
            owningLevel.ChangeTileToArchetype(iLeftEdge + 16 + (iTopEdge + 7) * owningLevel.WorldSizeX, TerrainType.TT_WALL, true);


            // Rectangle.Contains leaves out the right and bottom edges, so this covers x from
            // left+2 to left+24 and y from top+1 to top+9. A hero standing on column left+1, just
            // inside the entrance, does not yet start the fight.
            rectBossAnnounceTrigger = new Rectangle(iLeftEdge + 2, iTopEdge+1, 24 - 1, 10 - 1);
            NWCorner = new LocValue(iLeftEdge, iTopEdge);

            // The boss spawns at (left+11, top+5), on the entrance row about midway across.
            GenerateBoss(owningLevel, new LocValue(NWCorner.X + 11, NWCorner.Y + 5));

            // allow for entourage
            GenerateBossPosse(owningLevel);
        }

        void GenerateBossPosse(dmDungeonLevel owningLevel)
        {
            // Four separate encounter placements fill the room with the boss's entourage.
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel);
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel);
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel);
            dmUtilities.PlaceEncounterInThisRoom(this, owningLevel);
        }

        // creates the boss creature, promotes it to champion and places it in the level
        protected virtual void GenerateBoss(dmDungeonLevel owningLevel, LocValue bossloc)
        {

            string strBossName = owningLevel.myGDE.strNameOfDungeonBoss; // if "" then the champion promotion assigns a name
            string strBossArchetype = owningLevel.myGDE.strArchetypeOfDungeonBoss; // if "" then should pull randomly
            if ((strBossArchetype == null) || (strBossArchetype == ""))
            {
                // With no stored archetype, one is drawn from the generic boss table at the
                // level's threat.
                strBossArchetype = dmUtilities.GetTableEntry("generic_humanoid_boss", owningLevel.DetermineThreatFromLocation());
            }

            bossSpawnLocation = bossloc;

            bossCreature = (dmMonster)dmUtilities.theGame.SpawnActorFromArchetype(strBossArchetype);
            bossCreature.Location = bossloc;
            bool bAssignName = (strBossName == "") || (strBossName == null);
            const int bossLevelPlus=1;
            // New threat system - a boss is a level up, at least level 3
            int desiredLevel = Math.Max(bossCreature.iLevel + bossLevelPlus, 3);
            bossCreature.PromoteToChampion(dmUtilities.theGame, bAssignName, desiredLevel);
            // A stored name overrides whatever name the promotion gave.
            if (!bAssignName)
            {
                bossCreature.Name = strBossName;
            }
            // The name and archetype are written back to the level data so a later call reuses
            // them; the name stays empty if the promotion did the naming.
            owningLevel.myGDE.strNameOfDungeonBoss = strBossName;
            owningLevel.myGDE.strArchetypeOfDungeonBoss = strBossArchetype;
            bossCreature.bIsBossMonster = true;
            bossCreature.iBossTreasureRank = 1;
            owningLevel.AddObjectToTile(bossCreature, bossCreature.Location.X, bossCreature.Location.Y);

            // Kept for saving so PostLoadCleanup can relink the boss.
            bossID = bossCreature.m_id;

        }
        #endregion initial creation


        #region saving and loading
        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            // The field order here must match ReadFromBinaryFile exactly, with the base room data
            // after it.
            w.Write(bBossAnnouncementMade);
            w.Write(bArenaDoorsLocked);
            w.Write(bFightIsOn);
            if (bossCreature != null)
            {
                w.Write(bossCreature.m_id);
            }
            else
            {
                // 0 stands for no boss and makes PostLoadCleanup skip relinking.
                w.Write(0);
            }
            w.Write(rectBossAnnounceTrigger.X);
            w.Write(rectBossAnnounceTrigger.Y);
            w.Write(rectBossAnnounceTrigger.Width);
            w.Write(rectBossAnnounceTrigger.Height);
            w.Write(doorLocation.X);
            w.Write(doorLocation.Y);
            w.Write(bossSpawnLocation.X);
            w.Write(bossSpawnLocation.Y);

            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
        {
            bBossAnnouncementMade = r.ReadBoolean();
            bArenaDoorsLocked = r.ReadBoolean();
            bFightIsOn = r.ReadBoolean();
            bossID = r.ReadInt32();
            rectBossAnnounceTrigger = new Rectangle();
            rectBossAnnounceTrigger.X = r.ReadInt32();
            rectBossAnnounceTrigger.Y = r.ReadInt32();
            rectBossAnnounceTrigger.Width = r.ReadInt32();
            rectBossAnnounceTrigger.Height = r.ReadInt32();
            doorLocation = new LocValue(r.ReadInt32(), r.ReadInt32());
            bossSpawnLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

            base.ReadFromBinaryFile(ref r, theGame, owningLevel, roomID);
        }

        public override void PostLoadCleanup(dmDungeonLevel owningLevel)
        {
            base.PostLoadCleanup(owningLevel);

            // A boss ID of 0 leaves bossCreature null, and StartBossBattle then spawns a fresh
            // boss of defaultBossArchetype.
            if (bossID != 0)
            {
                bossCreature = (dmMonster)dmUtilities.GetGameActorByID(bossID);
            }
        }

        #endregion saving and loading

        #region fight
        public virtual void StartBossBattle(dmDungeonLevel owningLevel)
        {
            if (bFightIsOn)
            {
                return;
            }
            // A missing boss is rebuilt from defaultBossArchetype at the saved spawn spot, which
            // also overwrites the level's stored archetype.
            if (bossCreature == null) // for loaded levels
            {
                owningLevel.myGDE.strArchetypeOfDungeonBoss = defaultBossArchetype;
                GenerateBoss(owningLevel, bossSpawnLocation);
            }

            // Raised once per fight, since the bFightIsOn guard stops any second call.
            owningLevel.theGame.dungeonMans.engagedWithBosses++;
            bBossAnnouncementMade = true;
            bArenaDoorsLocked = true;
            bFightIsOn = true;
            if (bArenaNeedsToLockDoors == true)
            {
                WorldTile tile = owningLevel.GetTile(doorLocation);
                foreach (dmObject obj in tile.ContainedObjects())
                {
                    // This is an exact type match, so objects of any class derived from dmDoor are
                    // not closed. The boss is passed in as the one closing the door.
                    if (obj.GetType() == typeof(dmDoor))
                    {
                        dmDoor door = (dmDoor)obj;
                        door.TryCloseDoor(bossCreature);
                    }
                }
            }
            dmAudio.StopEverything();
            dmAudio.PlayTrack(TrackListing.DUNGEON_DANGER);

            // Bosses can use specific banters - it is the AI tag with _boss_banter_table appended
            int iNumBanterResponses = dmUtilities.GetNumberOfTableEntries(bossCreature.strBanterTag + "_boss_banter_table");
            string strBanter = "";
            string strResponse = "";
            if (iNumBanterResponses > 0)
            {
                // One roll picks the same row from both tables, keeping each banter line paired
                // with its response. For example, with 4 entries a roll of 3 reads row 3 of each.
                int rollResult = dmUtilities.RollDice("1d" + iNumBanterResponses);
                strBanter = dmUtilities.GetTableEntry(bossCreature.strBanterTag + "_boss_banter_table", rollResult);
                strResponse = dmUtilities.GetTableEntry(bossCreature.strBanterTag + "_boss_response_table", rollResult);
            }
            
            // The dialog still opens when the boss has no banter entries, with empty text and an
            // empty response.
            dmDialogBox diaBox = new dmDialogBox();
            diaBox.strDialogText = strBanter;
            diaBox.dialogInstigator = bossCreature;
            diaBox.iNumResponses = 1;
            diaBox.dialogResponses[0] = strResponse;
            dmUtilities.theGame.SpawnDialog(diaBox);

        }

        public virtual void BossDefeated(dmDungeonLevel owningLevel, dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;

            // Clearing this flag means the hero position check calls BossDefeated only once per
            // fight.
            bArenaDoorsLocked = false;
            if (bArenaNeedsToLockDoors == true)
            {
                // open the doors
                WorldTile tile = owningLevel.GetTile(doorLocation);
                foreach (dmObject obj in tile.ContainedObjects())
                {
                    // Same exact-type match as StartBossBattle; matching doors are unlocked and
                    // opened.
                    if (obj.GetType() == typeof(dmDoor))
                    {
                        dmDoor door = (dmDoor)obj;
                        door.bLocked = false;
                        door.SetOpenDoor();
                    }
                }
            }

            // now the stairs
            dmGateway stairsDown = (dmGateway)theGame.SpawnActorFromArchetype("post_boss_portal");
            stairsDown.bSendToOverworld = true;
            // put it at the boss' old spot (or nearby, just in case)
            if ((bossSpawnLocation.IsValid() == false) || (bossSpawnLocation.FlatTileDistanceFrom(hero.Location) > 10))
            {
                stairsDown.Location = owningLevel.FindClearSpaceAdjacentTo(hero.Location, false, true);
            }
            else
            {
                stairsDown.Location = bossSpawnLocation;
            }

            // get rid of non-creature actors in the way
            List<dmActor> removeThese = new List<dmActor>();
            WorldTile spaceToClear = owningLevel.GetTile(stairsDown.Location);
            // Only non-creature actors that block entry are collected, and they are removed in a
            // separate loop afterwards.
            foreach (dmActor actor in spaceToClear.ContainedObjects())
            {
                if ((actor != null) && !(actor is dmCreature) && (actor.bBlockTileEntry == true))
                {
                    removeThese.Add(actor);
                }
            }

            foreach (dmActor removeThis in removeThese)
            {
                removeThis.RemoveMeFromGame(theGame);
            }
            // Creatures on the chosen tile are left there, and the portal is added alongside them.
            owningLevel.AddObjectToTile(stairsDown, stairsDown.Location.X, stairsDown.Location.Y);
        }

        public override void CheckSpecialConditionsBasedOnHeroPosition(dmDungeonLevel owningLevel, dmHero hero)
        {
            dmGame theGame = dmUtilities.theGame;
            // StartBossBattle sets the announcement flag, so this test passes only until the fight
            // has begun.
            if ((bBossAnnouncementMade == false) && (rectBossAnnounceTrigger.Contains(new Point(hero.Location.X, hero.Location.Y))))
            {
                StartBossBattle(owningLevel);
            }

            if (bArenaDoorsLocked == true)
            {
                // A missing or dead boss ends the fight; because BossDefeated clears
                // bArenaDoorsLocked, this runs only once.
                if ((bossCreature == null) ||
                    (bossCreature.health <= 0))
                {
                    BossDefeated(owningLevel, hero);
                }
            }
        }

        #endregion fight stuff

    }
    #endregion dmRoom_BossArena
}
