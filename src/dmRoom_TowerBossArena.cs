/*
 * A boss arena variant that has ambient light and does not lock its doors. It puts the boss at a
 * fixed tile (49,47) with a 100 by 100 announce trigger at the origin. GenerateBoss reuses the
 * boss name and archetype stored in the level's dungeon entry, or else rolls one of four warlord
 * archetypes. It promotes the boss to champion above the hero's level, then writes the name and
 * archetype back so later generations match.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class dmRoom_TowerBossArena : dmRoom_BossArena
    {
        protected override void init()
        {
            base.init();

            bRoomHasAmbientLight = true;

            // The class name is recorded so that a save can recreate this subclass.
            strClassNameForSaving = "dmRoom_TowerBossArena";
            bArenaNeedsToLockDoors = false;

            defaultBossArchetype = "warlord_conqueror";
        }

        public override void CreateSpecialRoomType(Int32 iWorldSizeX, Int32 iWorldSizeY, dmDungeonLevel owningLevel)
        {
            // The world size arguments are ignored, and the placement uses fixed coordinates.
            rectBossAnnounceTrigger = new Rectangle(0, 0, 100, 100);
            GenerateBoss(owningLevel, new LocValue(49, 47));
        }

        protected override void GenerateBoss(dmDungeonLevel owningLevel, LocValue bossloc)
        {
            dmGame theGame = dmUtilities.theGame;
           
            String strBossName = owningLevel.myGDE.strNameOfDungeonBoss;
            String strBossArchetype = owningLevel.myGDE.strArchetypeOfDungeonBoss;

            if ( String.IsNullOrEmpty(strBossArchetype) )
            {
                // A 1d4 roll picks the archetype, so a roll of 3 gives "warlord_herald".
                Int32 iRoll = dmUtilities.RollDice("1d4");
                switch (iRoll)
                {
                    case 1: strBossArchetype = "warlord_conqueror"; break;
                    case 2: strBossArchetype = "warlord_sorceror"; break;
                    case 3: strBossArchetype = "warlord_herald"; break;
                    case 4: strBossArchetype = "warlord_harrier"; break;
                }
            }

            bossCreature = (dmMonster)dmUtilities.theGame.SpawnActorFromArchetype(strBossArchetype);
            bossCreature.Location = bossloc;
            // The boss is promoted two levels above the hero, so a level 5 hero faces 7.
            Int32 iNumLevels = theGame.dungeonMans.iLevel + 2;
            bossCreature.PromoteToChampion(theGame, true, iNumLevels);

            // On first generation the spawned creature's name is stored in the entry. Later
            // generations rename the boss to that stored name.
            if (String.IsNullOrEmpty(strBossName))
            {
                owningLevel.myGDE.strNameOfDungeonBoss = bossCreature.Name;
            }
            else
            {
                bossCreature.Name = strBossName;
            }

            owningLevel.myGDE.strArchetypeOfDungeonBoss = strBossArchetype;
            bossCreature.bIsBossMonster = true;
            bossCreature.iBossTreasureRank = 1;
            
            // add monster to level
            owningLevel.AddObjectToTile(bossCreature, bossCreature.Location.X, bossCreature.Location.Y);
            // The boss's id is kept in bossID for the arena to refer to later.
            bossID = bossCreature.m_id;
        }
    }
}
