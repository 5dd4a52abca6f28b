/*
 * Holds the game's shared record in static fields: overworld locations keyed by integer ID,
 * quests, menaces, player-character records, academy progress, monster knowledge, hotkeys and the
 * table that ties each consumable to a disguised descriptor. ClearGazetteer must run first,
 * because it stores the dmGame that most other methods reach through, and it rebuilds the
 * collections. PrepareGazetteerForNewHero then rebuilds the consumable descriptors and copies
 * academy knowledge into the hero's working values. During play, kill, collection and
 * identification events update the same lists. Save and load go through the treasure-list reader
 * and writer, followed by PostLoadCleanup, while UpdateGatewayStatusOnOverworldLoad applies
 * deferred dungeon additions and removals to the map.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Xml;
using System.Collections.Generic;

namespace DungeonMans
{
    /// <summary>
    /// Every member is static, so there is a single gazetteer per process and every caller shares
    /// and mutates the same collections.
    /// </summary>
    public static class dmGazetteer
    {
        /// <summary>
        /// Ten hotbar slots holding a power or item archetype name. The public setters take a
        /// 1-based slot and write index slot-1, while ClearAllHotkeys walks indices 0 to 9
        /// directly.
        /// </summary>
        public static string[] PowerHotkeys = new string[10] ;

        /// <summary>
        /// Every overworld location, town or dungeon, keyed by its ID. An entry's own id field is
        /// set to the key it was added under, and the ID lookups rely on that match.
        /// </summary>
        public static Dictionary<int, GazetteerLocationEntry> locationDictionary = new Dictionary<int, GazetteerLocationEntry>();
        /// <summary>
        /// The next ID to hand out. AddTownInfo and GenerateDungeonEntryForLocation take the
        /// current value and then increment it, so IDs count up from 0 after each reset.
        /// </summary>
        public static int iLocationIDIndex;
        public static List<RecordOfPlayerCharacter> pcList = new List<RecordOfPlayerCharacter>();
        public static List<dmQuest> questList = new List<dmQuest>();
        public static List<dmQuest> heroCurrentQuestList = new List<dmQuest>();
        /// <summary>
        /// Menace pool filled from the generation archetypes. It stays null until
        /// GenerateFreshUnusedMenacesList runs, and the menace generators call that on demand.
        /// </summary>
        public static List<dmMenace> unusedMenaces;
        public static List<dmMenace> usedMenaces;  
        /// <summary>
        /// Disguise descriptors for consumables. Each one links an archetype name (assignedArc) to
        /// an unidentified name, a sprite and flags for identified and spidey-sensed.
        /// </summary>
        public static List<dmUnidentifiedItemDescriptor> allRandomItemIDs = new List<dmUnidentifiedItemDescriptor>();

        /// <summary>
        /// Holds 30 slots. The lists inside are not created here, so each slot is null until
        /// something assigns it.
        /// </summary>
        public static List<string>[] encounterListByDifficulty = new List<string>[30];

        /// <summary>
        /// Set only by ClearGazetteer. Any method that touches theGame before that first call would
        /// dereference null.
        /// </summary>
        static dmGame theGame;

        public static int iGlobalNextActorID;
        public static int iGlobalNextItemID;
        
        public static int numberOfHeroDeaths = 0;

        /// <summary>
        /// Filled in the static constructor. Both tables have 16 entries, indexed by level 0 to 15.
        /// </summary>
        public static int[] RequiredExperienceToLevel;
        public static int[] BaseXPRewardForMonsterLevel;

        public static AcademyProgressData academyProgress = new AcademyProgressData();

        public static Queue<string> academyRewardsInfo = new Queue<string>();
        /// <summary>
        /// The academy award chest contents. This class never creates the list, so it must be
        /// assigned before AddItemToAcademyAwardChest runs.
        /// </summary>
        public static List<dmItem> itemsInAwardChest;

        public static bool bNecromansyUnlocked = false;
        public static bool bBannermansUnlocked = false;
        public static bool bSouthernGentlemansUnlocked = false;
        public static bool bStellarAnvilRevealed = false;
        public static bool bStarshardDiscovered = false;
        public static bool bGrimdarkDarkmansUnlocked = false;

        public static LocValue stellarAnvilLocation = new LocValue();

        public static dmMonsterKnowledge[]  academyMonsterKnowledge;

        public static bool bPricelessArtifactDroppedButNotTurnedIn = false;

        /// <summary>
        /// Five counters, one per academy unlock from TROLL_MEMORY_PALACE upward. Element 0
        /// corresponds to TROLL_MEMORY_PALACE itself.
        /// </summary>
        public static int[] museumIdentifiedItemsCount;

        /// <summary>
        /// Runs once, before the first use of the class. It fills the fixed XP tables and starts
        /// the anvil location out invalid.
        /// </summary>
        static dmGazetteer()
        {
            
            // Index n is the experience figure for level n. The final 99999999 entry sits far
            // above the others and acts as a practical ceiling at the top level.
            RequiredExperienceToLevel = new int[16];
            RequiredExperienceToLevel[0] = 0;
            RequiredExperienceToLevel[1] = 120;
            RequiredExperienceToLevel[2] = 425;
            RequiredExperienceToLevel[3] = 1260;
            RequiredExperienceToLevel[4] = 3360;
            RequiredExperienceToLevel[5] = 7660;
            RequiredExperienceToLevel[6] = 14460;
            RequiredExperienceToLevel[7] = 25460;
            RequiredExperienceToLevel[8] = 48260;
            RequiredExperienceToLevel[9] = 88260;
            RequiredExperienceToLevel[10] = 155760;
            RequiredExperienceToLevel[11] = 275760;
            RequiredExperienceToLevel[12] = 475760;
            RequiredExperienceToLevel[13] = 805760;
            RequiredExperienceToLevel[14] = 1445760;
            RequiredExperienceToLevel[15] = 99999999;

            // Base kill reward by monster level. GetXPValueForMonsterWhenKilledByKiller clamps
            // levels so that they index into this array.
            BaseXPRewardForMonsterLevel = new int[16];
            BaseXPRewardForMonsterLevel[0] = 0;
            BaseXPRewardForMonsterLevel[1] = 8;
            BaseXPRewardForMonsterLevel[2] = 17;
            BaseXPRewardForMonsterLevel[3] = 24;
            BaseXPRewardForMonsterLevel[4] = 36;
            BaseXPRewardForMonsterLevel[5] = 50;
            BaseXPRewardForMonsterLevel[6] = 68;
            BaseXPRewardForMonsterLevel[7] = 88;
            BaseXPRewardForMonsterLevel[8] = 114;
            BaseXPRewardForMonsterLevel[9] = 160;
            BaseXPRewardForMonsterLevel[10] = 225;
            BaseXPRewardForMonsterLevel[11] = 300;
            BaseXPRewardForMonsterLevel[12] = 400;
            BaseXPRewardForMonsterLevel[13] = 550;
            BaseXPRewardForMonsterLevel[14] = 800;
            BaseXPRewardForMonsterLevel[15] = 1600;

            museumIdentifiedItemsCount = new int[5] ;

            stellarAnvilLocation.Invalidate();
        }

        /// <summary>
        /// Resets the gazetteer for a fresh game. theGame is assigned first because
        /// GenerateFreshUnusedMenacesList, a few lines down, reads theGame.generationArchetypes.
        /// The order matters on the very first call, when the field is still null.
        /// </summary>
        public static void ClearGazetteer(dmGame _theGame)
        {
            theGame = _theGame;
            locationDictionary = new Dictionary<int, GazetteerLocationEntry>();
            iLocationIDIndex = 0;
            questList = new List<dmQuest>();
            heroCurrentQuestList = new List<dmQuest>();
            // Creates unusedMenaces from the archetypes, while usedMenaces is simply emptied. The
            // menace generators append to usedMenaces, so it must be non-null before they run.
            GenerateFreshUnusedMenacesList();
            usedMenaces = new List<dmMenace>();
            allRandomItemIDs = new List<dmUnidentifiedItemDescriptor>();
            pcList = new List<RecordOfPlayerCharacter>();

            numberOfHeroDeaths = 0;

            academyProgress.ResetUnlocks();
            academyProgress.ResetUniqueAcademyTreasureList();
            academyProgress.iUnspentProofsOfStremf = 0;

            bNecromansyUnlocked = false;
            bBannermansUnlocked = false;
            bSouthernGentlemansUnlocked = false;
            bStellarAnvilRevealed = false;
            bStarshardDiscovered = false;

            academyRewardsInfo = new Queue<string>();

            stellarAnvilLocation.Invalidate();

            // Replaces every academy monster-knowledge entry with rank 0 and zero points. Both the
            // academy values and the hero's values are zeroed.
            BuildCleanMonsterKnowledgeRecord();

            museumIdentifiedItemsCount = new int[5];
            dmArmory.ClearArmory();
            
        }

        /// <summary>
        /// Builds 14 knowledge entries with index i cast to MonsterKnowledgeEnum. The rank
        /// thresholds are 10, 150 and 300. The int.MaxValue entry at index 3 cannot be exceeded,
        /// but AwardKnowledgeForKilledMonster already stops checking once the rank passes 2.
        /// </summary>
        private static void BuildCleanMonsterKnowledgeRecord()
        {
            academyMonsterKnowledge = new dmMonsterKnowledge[14];

            for (int i = 0; i < 14; i++)
            {
                dmMonsterKnowledge k = new dmMonsterKnowledge();
                k.iCurrentKnowledgeRank = 0;
                k.iKnowledgePoints = 0;
                k.iHero_KnowledgePoints = 0;
                k.iHero_KnowledgeRank = 0;

                k.iRequiredKnowledgeForRank = new int[4];
                k.iRequiredKnowledgeForRank[0] = 10;
                k.iRequiredKnowledgeForRank[1] = 150;
                k.iRequiredKnowledgeForRank[2] = 300;
                k.iRequiredKnowledgeForRank[3] = int.MaxValue;

                k.myEnum = (MonsterKnowledgeEnum)i;

                academyMonsterKnowledge[i] = k;
            }

        }

        /// <summary>
        /// Starts a new overworld while keeping academy state. Locations are discarded and the ID
        /// counter restarts at 0, so new dungeons reuse old IDs. Marking every character record as
        /// collected stops GetUncollectedDungeonmansWhoDiedHere from matching an old death ID
        /// against a new dungeon.
        /// </summary>
        public static void TransferGazetteerToNewOverworldButKeepAcademy()
        {
            locationDictionary = new Dictionary<int, GazetteerLocationEntry>();
            iLocationIDIndex = 0;
           
            bStellarAnvilRevealed = false;
            bStarshardDiscovered = false;

            stellarAnvilLocation.Invalidate();

            foreach (RecordOfPlayerCharacter r in pcList)
            {
                r.bHasBeenCollectedByFutureGraduate = true;
            }

        }

        /// <summary>
        /// Empties all ten name slots and asks the UI to clear its hotbars. This needs theGame and
        /// its UI frames to exist already.
        /// </summary>
        public static void ClearAllHotkeys()
        {
            for (int i = 0; i < 10; i++)
            {
                PowerHotkeys[i] = "";  
            }
            theGame.theUIFrames.ClearHotbars();
        }
        
        /// <summary>
        /// Lowers the shop level of every town by one, stopping at 0. For example, levels 2, 0 and
        /// 1 become 1, 0 and 0. Dungeon entries are skipped.
        /// </summary>
        public static void ReduceProsperityForDeadHero()
        {
            GazetteerTownEntry gte = null;
            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                if (kvp.Value is GazetteerTownEntry)
                {
                    gte = (GazetteerTownEntry)kvp.Value;

                    if (gte.iShopLevel > 0)
                    {
                        gte.iShopLevel--;
                    }
                }
            }
        }

        /// <summary>
        /// For each unlock from TROLL_MEMORY_PALACE to NATURALIST_MUSEUM, adds the current unlock
        /// count into museumIdentifiedItemsCount and then zeroes that count. The offset a minus
        /// TROLL_MEMORY_PALACE must stay below 5, the array length, so this enum span may cover at
        /// most five values.
        /// </summary>
        public static void ConvertMuseumResearchToItems()
        {
            for (int a = (int)AcademyProgressData.AcademyUnlocksEnum.TROLL_MEMORY_PALACE; a <= (int)AcademyProgressData.AcademyUnlocksEnum.NATURALIST_MUSEUM; ++a)
            {
                museumIdentifiedItemsCount[a - (int)AcademyProgressData.AcademyUnlocksEnum.TROLL_MEMORY_PALACE] += academyProgress.GetUnlockCount((AcademyProgressData.AcademyUnlocksEnum)a);
                academyProgress.SetUnlockCountDuringGazetteerLoad((AcademyProgressData.AcademyUnlocksEnum)a, 0);
            }
        }

        /// <summary>
        /// Writes every unique-treasure table in array order. LoadUniqueAcademyTreasuresList reads
        /// them back in the same order, so the array length has to be equal at save time and at
        /// load time.
        /// </summary>
        public static void WriteUniqueAcademyTreasureLists(XmlWriter writer)
        {
            for(int i = 0; i < academyProgress.uniqueAcademyTreasuresList.Length; i++)
            {
                academyProgress.uniqueAcademyTreasuresList[i].WriteToSaveGame(writer);
            }
        }

        /// <summary>
        /// Replaces each slot with a fresh dmTable that reads its data from the reader. Each table
        /// consumes its part of the stream in turn.
        /// </summary>
        public static void LoadUniqueAcademyTreasuresList(XmlReader r)
        {
            for( int i  = 0; i < academyProgress.uniqueAcademyTreasuresList.Length; i++)
            {
                academyProgress.uniqueAcademyTreasuresList[i] = new dmTable();
                academyProgress.uniqueAcademyTreasuresList[i].ReadFromSaveGame(r, theGame);
            }
        }

        // This function returns either the next unique academy award needed, or NULL if all unique awards have been granted.  
        // Ranks are checked from the lowest upwards, up to the given rank.
        public static string GetUniqueAcademyTreasureUpToRank(int iRank)
        {
            // Ranks are asked for as 1 through iRank, stopping at the first one that yields a
            // name. With iRank 3, where rank 1 is used up and rank 2 still has an entry, rank 2's
            // entry is removed and returned. An iRank of 0 or less never enters the loop and
            // returns null.
            string strArchetype = null;
           
            int iRankIndex = 0;
            while ((strArchetype == null) && (iRankIndex < (iRank)))
            {
                strArchetype = academyProgress.GetAndRemoveUniqueTreasureFromRank(iRankIndex + 1);
                if (strArchetype == null)
                {
                    iRankIndex++;
                }
            }

            return strArchetype;
        }

        /// <summary>
        /// Grants the rewards for every level from iStartingValue up to, but not including, the
        /// current level. For ALCHEMIST with a start of 1 and an unlock count of 3, that is 5
        /// regular and then 5 large rejuv potions. Levels of 3 and above step forward without
        /// adding items. A start at or above the end value grants nothing.
        /// </summary>
        public static void GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum unlockType, int iStartingValue)
        {
            if (unlockType == AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST)
            {
                int iEndValue = academyProgress.GetUnlockCount(unlockType);

                while (iStartingValue < iEndValue)
                {
                    switch (iStartingValue)
                    {
                        case 0:
                            AddItemToAcademyAwardChest("small_rejuv_potion_academy",5);
                            iStartingValue++;
                            break;
                        case 1:
                            AddItemToAcademyAwardChest("rejuv_potion_academy", 5);
                            iStartingValue++;
                            break;
                        case 2:
                            AddItemToAcademyAwardChest("large_rejuv_potion_academy", 5);
                            iStartingValue++;
                            break;
                        default:
                            iStartingValue++;
                            break;
                    }
                }
            }

            if ((unlockType == AcademyProgressData.AcademyUnlocksEnum.LIBRARY))
            {
                // The library end point comes from GetLibraryRank rather than from the raw LIBRARY
                // unlock count. Levels 0 to 3 each add scrolls, identify scrolls in every tier,
                // and higher levels add nothing.
                int iEndValue = academyProgress.GetLibraryRank();

                while (iStartingValue < iEndValue)
                {
                    switch (iStartingValue)
                    {
                        case 0:
                            AddItemToAcademyAwardChest("scroll_identify",5);
                            AddItemToAcademyAwardChest("scroll_eat_curse",2);
                            iStartingValue++;
                            break;
                        case 1:
                            AddItemToAcademyAwardChest("scroll_identify",5);
                            AddItemToAcademyAwardChest("scroll_reflect_arrows",3);
                            AddItemToAcademyAwardChest("scroll_bolster_armor_01",1);
                            iStartingValue++;
                            break;
                        case 2:
                            AddItemToAcademyAwardChest("scroll_identify",5);
                            AddItemToAcademyAwardChest("scroll_resist_fire",3);
                            AddItemToAcademyAwardChest("scroll_resist_ice",3); 
                            AddItemToAcademyAwardChest("scroll_resist_poison",3);
                            iStartingValue++;
                            break;
                        case 3:
                            AddItemToAcademyAwardChest("scroll_identify",5);
                            AddItemToAcademyAwardChest("scroll_resist_dark",3);
                            AddItemToAcademyAwardChest("scroll_resist_all",3);
                            AddItemToAcademyAwardChest("scroll_hop_scorch",3);
                            AddItemToAcademyAwardChest("scroll_bolster_armor_03",1);

                            iStartingValue++;
                            break;
                        default:
                            iStartingValue++;
                            break;
                    }
                }


            }




        }

        /// <summary>
        /// Spawns iCount separate instances of the archetype and appends each to the award chest. A
        /// count of 0 or less adds nothing.
        /// </summary>
        public static void AddItemToAcademyAwardChest(string strItemName, int iCount)
        {
            for (int i = 0; i < iCount; ++i)
            {
                dmItem newItem = theGame.SpawnItemFromArchetype(strItemName);
                itemsInAwardChest.Add(newItem);
            }
        }

        /// <summary>
        /// iSlot is 1-based. Any hero power bound to that slot gets iKeyBind -1, and if several
        /// match, the last one found is the one unbound. The name slot at iSlot-1 is blanked even
        /// when there is no hero.
        /// </summary>
        public static void ClearHotkey(int iSlot)
        {
            if (theGame.dungeonMans != null)
            {
                dmSpecialPower oldPowerBinding = null;
                foreach (dmSpecialPower dsp in theGame.dungeonMans.specialPowers)
                {
                    if (dsp.iKeyBind == iSlot)
                    {
                        oldPowerBinding = dsp;
                    }
                }
                if (oldPowerBinding != null)
                {
                    oldPowerBinding.iKeyBind = -1;
                }    
            }
            
  
            PowerHotkeys[iSlot-1] = "";
        }

        public static void SetPowerHotkey(int iSlot, dmSpecialPower power)
        {
            // Clearing first unbinds whatever power held this slot before. The new power then
            // claims it, so only one power at a time reports this iKeyBind from the slot's own
            // setter.
            ClearHotkey(iSlot);
            PowerHotkeys[iSlot-1] = power.ArchetypeName;
            power.iKeyBind = iSlot;

            theGame.theUIFrames.skillsAndMasteriesPanel.AddSkillToSlotViaHotkeyPress(iSlot, power);
            dmAudio.PlayUIFX("ui_decrease_02");
        }

        /// <summary>
        /// Binds an item archetype to the slot. Unlike the power overload, no object receives an
        /// iKeyBind, so only the name slot and the UI panel record the item.
        /// </summary>
        public static void SetPowerHotkey(int iSlot, string itemArchetype)
        {
            ClearHotkey(iSlot);
            PowerHotkeys[iSlot-1] = itemArchetype;
            theGame.theUIFrames.skillsAndMasteriesPanel.AddItemToSlotViaHotkeyPress(iSlot, itemArchetype);
            dmAudio.PlayUIFX("ui_decrease_02");
        }

        /// <summary>
        /// Only creatures earn XP. The monster level is clamped to 15 at most, and a negative level
        /// becomes 1. Champion tier 1 multiplies the reward by 2.5 and tier 2 by 5. Each level the
        /// killer is above the monster multiplies it by 0.6, and each level below by 1.2,
        /// truncating at every step.
        /// </summary>
        public static int GetXPValueForMonsterWhenKilledByKiller(dmCreature monster, dmActor akiller)
        {
            if (!(akiller is dmCreature))
            {
                return 0;
            }
            dmCreature killer = (dmCreature)akiller;
            int iMonsterLevel = monster.iLevel;
            if (iMonsterLevel >= BaseXPRewardForMonsterLevel.Length)
            {
                iMonsterLevel = BaseXPRewardForMonsterLevel.Length - 1;
            }
            if (iMonsterLevel < 0)
            {
                iMonsterLevel = 1;
            }
            int iBaseXPValue = BaseXPRewardForMonsterLevel[ iMonsterLevel];
            if (monster.iChampionTier == 1)
            {
                iBaseXPValue = (int)((float)iBaseXPValue * 2.5f);
            }
            else if (monster.iChampionTier == 2)
            {
                iBaseXPValue = (int)((float)iBaseXPValue * 5);
            }
            // Worked example: a level 5 tier-1 champion starts at 50 and becomes 125. A level 7
            // killer is 2 levels above, so 125 becomes 75 and then 45. A level 3 killer facing a
            // plain level 5 monster instead gets 50, then 60, then 72.
            if (killer.iLevel > monster.iLevel)
            {
                for (int a = 0; a + iMonsterLevel < killer.iLevel; a++)
                {
                    iBaseXPValue = (int)(iBaseXPValue * 0.6f);
                }
            }
            else
            {
                for (int a = 0; a + killer.iLevel < monster.iLevel; a++)
                {
                    iBaseXPValue = (int)(iBaseXPValue * 1.2f);
                }
            }

            if (monster is dmMonster)
            {
                dmMonster realMonster = (dmMonster)monster;
                // A multiplier of 0 is treated as unset and leaves the value alone. Any other
                // value scales the result, and the product is truncated to int.
                if (realMonster.fXPMultiplier != 0)
                {
                    iBaseXPValue = (int)(iBaseXPValue * realMonster.fXPMultiplier);
                }
            }

            return iBaseXPValue;
        }
        
        /// <summary>
        /// Adds knowledge only when the monster's kind is known and the museum is unlocked.
        /// Otherwise it returns 0. A normal kill adds 1 point, a tier-1 champion adds 5, and higher
        /// tiers add 15.
        /// </summary>
        public static int AwardKnowledgeForKilledMonster(dmCreature victim)
        {
            int iIndex = (int)(victim.monsterKnowledgeType);
            
            if (iIndex == (int)MonsterKnowledgeEnum.UNKNOWN)
            {
                return 0;
            }

            if (!IsMuseumUnlocked())
            {
                return 0;
            }

            dmMonsterKnowledge k = academyMonsterKnowledge[((int)(victim.monsterKnowledgeType))];
            k.iHero_KnowledgePoints++;

            if (victim.iChampionTier ==1)
            {
                k.iHero_KnowledgePoints += 4;
            }
            else if (victim.iChampionTier > 1)
            {
                k.iHero_KnowledgePoints += 14;
            }


            // Rank can rise by at most one per kill, and only while it is 2 or less. Points must
            // strictly exceed the threshold. For example, at rank 0 with 10 points, one more kill
            // makes 11, which beats 10, so the rank becomes 1 and an "academyitem_mk_<kind>_1"
            // book is given to the hero.
            if (k.iHero_KnowledgeRank <= 2)
            {
                if (k.iHero_KnowledgePoints > k.iRequiredKnowledgeForRank[k.iHero_KnowledgeRank])
                {
                    k.iHero_KnowledgeRank++;

                    String monsterKindString = victim.monsterKnowledgeType.ToString();
                    String strKnowledgeArc = "academyitem_mk_" + monsterKindString + "_" + k.iHero_KnowledgeRank;
                    dmItem newBook = theGame.SpawnItemFromArchetype(strKnowledgeArc);
                    theGame.dungeonMans.GiveItemToCharacter(newBook);
                }
            }

            return (k.iHero_KnowledgePoints);
            
        }

        public static bool ReturnTrue()
        {
            return true;
        }

        public static bool IsNecromansyUnlocked()
        {
            return true;
        }

        public static bool IsBannermansUnlocked()
        {
            return true;
        }
        public static bool IsSouthernGentlemansUnlocked()
        {
            return true;
        }

        /// <summary>
        /// Once the flag is set, this returns true at once. CheckUnlockForGrimdarkDarkmans sets the
        /// flag on success, so the mastery point and the victory music run only on the first
        /// successful check. While the game is unloaded or there is no hero, the result is false.
        /// </summary>
        public static bool IsGrimdarkDarkmansUnlocked()
        {
            if (bGrimdarkDarkmansUnlocked)
            {
                return true;
            }

            if ((theGame.bGameNotLoadedYet == true) || (theGame.dungeonMans == null))
            {
                return false;
            }

            if (CheckUnlockForGrimdarkDarkmans())
            {
                dmDialogBox playBox = new dmDialogBox();
                playBox.iNumResponses = 1;
                playBox.strName = "";
                playBox.strDialogText = "";
                playBox.strDialogText += "";
                playBox.strDialogText += "";
                playBox.strDialogText += "";
                playBox.dialogResponses[0] = "";

                theGame.dungeonMans.AddPointToMastery("mastery_grimdark_darkmans", true);

                dmAudio.StopMusic();
                dmAudio.PlayTrack(TrackListing.DUNGEON_VICTORY);
                // The victory track plays first and the current level's background music is queued
                // behind it.
                dmAudio.QueueTrack(theGame.theCurrentLevel.genData.trackBGM);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds up the player-spent points in the three listed masteries. A total of at least 9,
        /// such as 4, 3 and 2, sets the unlock flag permanently for the session. The return value
        /// is the flag, so a flag set earlier also yields true.
        /// </summary>
        private static bool CheckUnlockForGrimdarkDarkmans()
        {
            if (theGame.dungeonMans == null)
            {
                return false;
            }

            dmHero hero = theGame.dungeonMans;
            int iMasteriesRequired = 0;

            foreach (dmMastery m in hero.masteries)
            {
                if ((m.ArchetypeName == "mastery_deadcrafting") ||
                    (m.ArchetypeName == "mastery_necronomics") ||
                    (m.ArchetypeName == "mastery_legendary_armsman"))
                {
                    iMasteriesRequired += m.iPointsSpentByPlayer;
                }
            }

            if (iMasteriesRequired >= 9)
            {
                bGrimdarkDarkmansUnlocked = true;
            }

            return bGrimdarkDarkmansUnlocked;

        }

        /// <summary>
        /// Rebuilds the descriptor list from every dmUnidentifiedItemDescriptor among the
        /// game-system archetypes. AddConsumableIDType marks each one unidentified as it is added.
        /// </summary>
        public static void GenerateRandomInfoForNewGame()
        {
            allRandomItemIDs = new List<dmUnidentifiedItemDescriptor>();

            foreach (dmObject it in theGame.gameSystemArchetypes)
            {
                if (it is dmUnidentifiedItemDescriptor)
                {
                    dmUnidentifiedItemDescriptor ui = (dmUnidentifiedItemDescriptor)it;
                    AddConsumableIDType(ui);
                }
            }

        }

        /// <summary>
        /// Adds a town under the next ID and returns that ID. The maximum shop level is threat + 1,
        /// so a threat of 2 allows shop levels up to 3. The shop level itself starts at 0.
        /// </summary>
        public static int AddTownInfo(String townName, String townArc, LocValue location, int iTownThreat)
        {
            GazetteerTownEntry gte = new GazetteerTownEntry();
            gte.strMonsterMenace = "undefined";
            gte.strLocationName = townName;
            gte.townArchetype = townArc;
            gte.location = location;
            gte.bVisitedByHero = false;
            gte.iShopLevel = 0;
            gte.iMaxShopLevel = iTownThreat + 1;
            gte.iThreatLevel = iTownThreat;
            locationDictionary.Add(iLocationIDIndex, (GazetteerLocationEntry)gte);
            gte.id = iLocationIDIndex;
            iLocationIDIndex++;
            return iLocationIDIndex - 1;
        }

        /// <summary>
        /// Order matters here. The descriptor list is rebuilt first, so that every consumable
        /// archetype can then be given a freshly rolled disguise. Dungeons the previous hero
        /// cleared or visited go back to seen but unvisited, with the boss and area flags reset.
        /// </summary>
        public static void PrepareGazetteerForNewHero(dmHero hero)
        {
            GenerateRandomInfoForNewGame();
            
            foreach (dmObject o in theGame.itemArchetypes)
            {
                if (o is dmConsumable)
                {
                    dmConsumable b = (dmConsumable)o;
                    AssignConsumableToUnidentifiedItemDescriptor(b, b.itemType);
                }
            }

            GazetteerDungeonEntry gde;
            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                if (kvp.Value is GazetteerDungeonEntry)
                {
                    gde = kvp.Value as GazetteerDungeonEntry;
                    gde.bBossDefeated = false;
                    gde.bAreaCleared = false;

                    if ((gde.status == LocationStatus.cleared) || (gde.status == LocationStatus.visited))
                    {
                        gde.status = LocationStatus.unvisited_but_seen;
                    }
                }
            }

            // The hero's spendable proofs are reset to the academy's total unlock count, so
            // earlier spending does not carry over.
            academyProgress.iUnspentProofsOfStremf = academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF);

            //brew monster knowledge for Hero Starting Values
            {
                // The hero starts from the academy's saved knowledge points and rank.
                // AwardKnowledgeForKilledMonster then changes only the hero's values during play.
                for (int i = 0; i < 14; i++)
                {
                    dmMonsterKnowledge k = academyMonsterKnowledge[i];
                    k.iHero_KnowledgePoints = k.iKnowledgePoints;
                    k.iHero_KnowledgeRank = k.iCurrentKnowledgeRank;
                    k.myEnum = (MonsterKnowledgeEnum)i;
                }

                ClearAllHotkeys();
            }
        }

        /// <summary>
        /// Reads the five unlock counts from TROLL_MEMORY_PALACE to TROLL_MEMORY_PALACE + 4, in
        /// order, into a 5-element array.
        /// </summary>
        private static int[] GetArrayOfIdentifiableItemsToUnwrap()
        {
            int[] iUnwrapLevelArray = new int[5]; //an array for all library levels
            for (int a = (int)AcademyProgressData.AcademyUnlocksEnum.TROLL_MEMORY_PALACE; a <= (int)AcademyProgressData.AcademyUnlocksEnum.TROLL_MEMORY_PALACE + 4; ++a)
            {
                iUnwrapLevelArray[a - (int)AcademyProgressData.AcademyUnlocksEnum.TROLL_MEMORY_PALACE] = academyProgress.GetUnlockCount((AcademyProgressData.AcademyUnlocksEnum)a);
            }

            return iUnwrapLevelArray;
        }

        /// <summary>
        /// Returns the flag of the first descriptor assigned to this archetype. An archetype with
        /// no descriptor counts as not sensed.
        /// </summary>
        public static bool AmISpideySensedYet(string strName)
        {
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.assignedArc == strName)
                {
                    return desc.bHasBeenSpideySensed;
                }
            }


            return false;
        }

        /// <summary>
        /// An archetype with no descriptor reports false here.
        /// CheckExistsInUIDescriptorTableAndIdentified treats the same case as identified.
        /// </summary>
        public static bool AmIIdentifiedYet(string strName)
        {
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.assignedArc == strName)
                {
                    return desc.bIdentified;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether a descriptor exists for the archetype and reports its identified state
        /// through the ref argument. When no descriptor matches, the item is reported as identified
        /// and the method returns false.
        /// </summary>
        public static bool CheckExistsInUIDescriptorTableAndIdentified(string strName, ref bool bItemIsIdentified)
        {
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.assignedArc == strName)
                {
                    bItemIsIdentified = desc.bIdentified;
                    return true;
                }
            }
            // It's not in the descriptor table
            bItemIsIdentified = true;
            return false;
        }

        /// <summary>
        /// Only the first matching descriptor is updated. The identify message is sent only when
        /// the state changes from unidentified to identified, so repeating the call on an item
        /// already identified stays silent.
        /// </summary>
        public static void IdentifyMe(string strName)
        {
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.assignedArc == strName)
                {
                    if (!desc.bIdentified)
                    {
                        theGame.SendIdentifyMessage(desc);
                    }
                    desc.bIdentified = true;
                    return;
                }
            }
        }

        public static void UnidentifyMe(string strName)
        {
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.assignedArc == strName)
                {
                    desc.bIdentified = false;
                    return;
                }
            }
        }


        /// <summary>
        /// Makes up to 1000 random draws from the whole descriptor list, looking for a potion that
        /// is already identified. The one found is made unidentified again and logged, and its
        /// archetype name is returned. If nothing qualifies within 1000 draws, the result is null.
        /// </summary>
        public static string FlayPotionFlavor()
        {
            int i = 0;
            dmUnidentifiedItemDescriptor uid = null;
            while ((i < 1000) && (uid == null))
            {
                i++;
                int index = dmUtilities.RandomInt() % allRandomItemIDs.Count;
                dmUnidentifiedItemDescriptor cIndex = allRandomItemIDs[index];
                if ((cIndex.itemType == "potion") && (cIndex.bIdentified == true))
                {
                    uid = cIndex;
                }
            }

            if (uid == null)
            {
                return null;
            }

            String strArchetypeName = uid.assignedArc;
            uid.bIdentified = false;
            theGame.AddStringToLog("^5" + theGame.dungeonMans.Name + "" + strArchetypeName + "");
            return strArchetypeName;
        }

        public static void SpideySenseMe(string strName)
        {
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.assignedArc == strName)
                {
                    desc.bHasBeenSpideySensed = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Identifies every descriptor of this type whose rank is at or below iRank and that has an
        /// archetype assigned. The message is sent for each match, including ones already
        /// identified.
        /// </summary>
        public static void IdentifyRankOfConsumable(string consumableType, int iRank)
        {
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if ((desc.itemType == consumableType) && (desc.itemRank <= iRank) && (desc.assignedArc != null))
                {
                    theGame.SendIdentifyMessage(desc);
                    desc.bIdentified = true;
                }
            }
        }

        /// <summary>
        /// Each new entry starts unidentified, whatever its earlier state was.
        /// </summary>
        public static void AddConsumableIDType(dmUnidentifiedItemDescriptor newConsumableType)
        {
            newConsumableType.bIdentified = false;
            allRandomItemIDs.Add(newConsumableType);
            
        }

        /// <summary>
        /// Candidates are descriptors of the same item type that are either unassigned or marked
        /// notUnique. With no candidate the consumable keeps its current disguise. A notUnique pick
        /// is copied and the copy is appended, so the original stays available for later
        /// consumables.
        /// </summary>
        public static void AssignConsumableToUnidentifiedItemDescriptor(dmConsumable consumableArc, string consumableType)
        {
            List<dmUnidentifiedItemDescriptor> possibleDescriptors = new List<dmUnidentifiedItemDescriptor>();

            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.itemType == consumableType)
                {
                    if ((desc.assignedArc == null) || (desc.assignedArc == "") || (desc.notUnique) )
                    {
                        possibleDescriptors.Add(desc);
                    }
                }
            }

            if (possibleDescriptors.Count == 0)
            {
                return;
            }
            else 
            {
                int iRandom = dmUtilities.RandomInt() % possibleDescriptors.Count;
                dmUnidentifiedItemDescriptor preDesc = possibleDescriptors[iRandom];

                // If it's not unique - then instantiate a new instance of it 
                if (preDesc.notUnique == true)
                {
                    preDesc = new dmUnidentifiedItemDescriptor(preDesc);
                    allRandomItemIDs.Add(preDesc);
                }

                // When a name table is set, the rolled name is stored on both the consumable and
                // the descriptor so they match. Otherwise the descriptor's fixed name is used. The
                // sprite follows the same rule below.
                if (preDesc.strUnidentifiedItemNameTable != null && preDesc.strUnidentifiedItemNameTable != "")
                {
                    string strUnidName = dmUtilities.RollOnTable(preDesc.strUnidentifiedItemNameTable);
                    consumableArc.unidName = strUnidName;
                    preDesc.strUnidName = strUnidName;
                }
                else
                {
                    consumableArc.unidName = preDesc.strUnidName;

                }
                
                if (preDesc.strSpriteTable != null && preDesc.strSpriteTable != "")
                {
                    consumableArc.spriteName = dmUtilities.RollOnTable(preDesc.strSpriteTable);
                    preDesc.strSprite = consumableArc.spriteName;
                }
                else
                {
                    consumableArc.spriteName = preDesc.strSprite;
                }

                consumableArc.AssignSprite(theGame.theRenderer.GetSpriteByName(consumableArc.spriteName));
                consumableArc.bHasBeenSpiderSensed = false;
                preDesc.assignedArc = consumableArc.Name;
                preDesc.itemRank = consumableArc.itemRank;
                // Items flagged to always be identified start identified. All others start hidden
                // until IdentifyMe or IdentifyRankOfConsumable runs.
                preDesc.bIdentified = consumableArc.bShouldAlwaysBeIdentified; // set initial ID state to the consumable state

            }
        }


       
        /// <summary>
        /// Chooses at random among menaces of difficulty 1 or lower and writes the choice's dungeon
        /// type and menace name into the dungeon entry. The choice is appended to usedMenaces while
        /// unusedMenaces is left unchanged. gte is not read.
        /// </summary>
        public static void GenerateMenaceForTown(GazetteerTownEntry gte, GazetteerDungeonEntry gde)
        {
            if (unusedMenaces == null)
            {
                GenerateFreshUnusedMenacesList();
            }

            List<dmMenace> validMenaces = new List<dmMenace>();
            foreach (dmMenace m in unusedMenaces)
            {
                if (m.iDifficulty <= 1)
                {
                    validMenaces.Add(m);
                }
            }

            int index = dmUtilities.RandomInt() % validMenaces.Count;
            dmMenace choice = validMenaces[index];
            usedMenaces.Add(choice);
            gde.dungeonArchetype = choice.strDungeonType;
            gde.strMonsterMenace = choice.strMenaceName;
            dmGame.strConsoleStringFromThread  =("Dungeon " + gde.strLocationName + " houses menace " + gde.strMonsterMenace);

        }

        /// <summary>
        /// Matches names case-insensitively with ToLowerInvariant, so "Oakton" and "OAKTON" both
        /// match. The id argument is written only on a match and keeps the caller's value
        /// otherwise.
        /// </summary>
        public static GazetteerTownEntry GetGTEForTown(String townName, ref int id)
        {
            GazetteerTownEntry gte = null;
            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                if (kvp.Value is GazetteerTownEntry)
                {
                    gte = (GazetteerTownEntry)kvp.Value;

                    if (gte.strLocationName.ToLowerInvariant() == townName.ToLowerInvariant())
                    {
                        id = gte.id;
                        return gte;
                    }
                }
            }
            return null; // Not found

        }

        /// <summary>
        /// Scans the town entries and compares each entry's id field, not the dictionary key.
        /// Dungeons with that ID are skipped and null is returned.
        /// </summary>
        public static GazetteerTownEntry GetGTEForTown(int id)
        {
            GazetteerTownEntry gte = null;
            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                if (kvp.Value is GazetteerTownEntry)
                {
                    gte = (GazetteerTownEntry)kvp.Value;

                    if (gte.id == id)
                    {
                        return gte;
                    }
                }
            }
            return null; // Not found

        }

        public static GazetteerDungeonEntry GetGDEForDungeon(String dungeonName, ref int id)
        {
            GazetteerDungeonEntry gde = null;
            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                if (kvp.Value is GazetteerDungeonEntry)
                {
                    gde = (GazetteerDungeonEntry)kvp.Value;

                    if (gde.strLocationName.ToLowerInvariant() == dungeonName.ToLowerInvariant())
                    {
                        id = gde.id;
                        return gde;
                    }
                }
            }
            return null; // Not found
        }

        /// <summary>
        /// Returns null for a negative ID or an empty dictionary. Any other ID is used as a
        /// dictionary key directly, and an absent key makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static GazetteerDungeonEntry GetGDEForDungeon(int id)
        {
            if (id < 0 || locationDictionary == null || locationDictionary.Count == 0 )
            {
                return null;
            }
            return (GazetteerDungeonEntry)locationDictionary[id];
        }

        public static GazetteerLocationEntry GetLocationEntry(int id)
        {
            if (id < 0 || locationDictionary == null || locationDictionary.Count == 0)
            {
                return null;
            }
            return locationDictionary[id];
        }


        /// <summary>
        /// Only flags roadblock dungeons. The entries and their gateways are actually removed by
        /// UpdateGatewayStatusOnOverworldLoad.
        /// </summary>
        public static void PurgeAllRoadblocks()
        {
            foreach (KeyValuePair<int,GazetteerLocationEntry> kvp in locationDictionary)
            {
                if (kvp.Value is GazetteerDungeonEntry)
                {
                    GazetteerDungeonEntry gde = (GazetteerDungeonEntry)kvp.Value;
                    if (gde.dungeonArchetype.Contains("roadblock"))
                    {
                        gde.bNeedsToBeRemovedFromGame = true;
                    }
                }
            }
        }

        /// <summary>
        /// Applies pending changes to the map. Flagged dungeons get a gateway, and a forest tile is
        /// turned into plains. Entries marked for removal lose their gateway. Keys are collected
        /// first and removed after the loop, because removing from a Dictionary while enumerating
        /// it throws InvalidOperationException.
        /// </summary>
        public static void UpdateGatewayStatusOnOverworldLoad(dmVoronoiOverworld overworld)
        {
            List<int> removeList = new List<int>();
            foreach (KeyValuePair<int, GazetteerLocationEntry> ent in locationDictionary)
            {
                if (ent.Value is GazetteerDungeonEntry)
                {
                    GazetteerDungeonEntry gde = (GazetteerDungeonEntry)ent.Value;
                    if (gde.bNeedsToBeAddedToOverworld == true)
                    {
                        WorldTile mt = overworld.GetTile(gde.location);
                        overworld.GenerateDungeon(theGame, mt, gde);
                        gde.bNeedsToBeAddedToOverworld = false;

                        if (mt.iTerrain == TerrainType.TT_FOREST)
                        {
                            overworld.ChangeTileToArchetype(mt.iTileID, TerrainType.TT_PLAINS, true);
                        }
                    }
                    else if (gde.bNeedsToBeRemovedFromGame == true)
                    {
                        removeList.Add(ent.Key);
                        WorldTile mt = overworld.GetTile(gde.location);
                        dmGateway foundGateway = null;
                        // Only the gateway whose locationDataID equals this entry's ID is removed,
                        // so other objects on the same tile remain.
                        foreach (dmActor o in mt.ContainedObjects())
                        {
                            if (o is dmGateway)
                            {
                                dmGateway gateway = (dmGateway)o;
                                if (gateway.locationDataID == gde.id)
                                {
                                    foundGateway = gateway;
                                    break;
                                }
                            }
                        }
                        if (foundGateway != null)
                        {
                            mt.RemoveObjectFromContainedList(foundGateway);
                            foundGateway.RemoveMeFromGame(theGame);
                        }
                    }
                }
            }

            foreach (int removeThis in removeList)
            {
                locationDictionary.Remove(removeThis);
            }

            return;

        }

        /// <summary>
        /// The overloads funnel into the five-argument version. A null archetype is resolved from
        /// the tile and threat, a null name is rolled from the dungeon's naming table, and -1 means
        /// use the next automatic ID.
        /// </summary>
        public static int GenerateDungeonEntryForLocation(WorldTile dungeonTile, int iAdjustedThreat)
        {
            String strArchetype = theGame.GetDungeonTypeForLocation(dungeonTile, iAdjustedThreat);
            return GenerateDungeonEntryForLocation(dungeonTile, iAdjustedThreat, strArchetype, null);
        }

        public static int GenerateDungeonEntryForLocation(WorldTile dungeonTile, int iAdjustedThreat, string strArchetype)
        {
            if (strArchetype == null)
                strArchetype = theGame.GetDungeonTypeForLocation(dungeonTile, iAdjustedThreat);

            return GenerateDungeonEntryForLocation(dungeonTile, iAdjustedThreat, strArchetype, null, -1);
        }

        public static int GenerateDungeonEntryForLocation(WorldTile dungeonTile, int iAdjustedThreat, string strArchetype, String strName)
        {
            if (strArchetype == null)
                strArchetype = theGame.GetDungeonTypeForLocation(dungeonTile, iAdjustedThreat);

            return GenerateDungeonEntryForLocation(dungeonTile, iAdjustedThreat, strArchetype, strName, -1);
        }

        /// <summary>
        /// Builds an undiscovered dungeon entry. numFloors comes from GetIntValue on the
        /// archetype's value, and downStairwaysOnFloor gets one slot per floor.
        /// </summary>
        public static int GenerateDungeonEntryForLocation(WorldTile dungeonTile, int iAdjustedThreat, string strArchetype, String strName, int iForcedDungeonID)
        {
            GazetteerDungeonEntry gde = new GazetteerDungeonEntry();
            dmDungeonData gData = (dmDungeonData)dmUtilities.theGame.GetGenerationDataArchetype(strArchetype);
            if (strName == null)
            {
                gde.strLocationName = dmUtilities.RollOnTable(gData.strNamingTable);
            }
            else 
            {
                gde.strLocationName = strName;
            }

            gde.dungeonArchetype = strArchetype;
            gde.bAreaCleared = false;
            gde.bBossDefeated = false;
            gde.bVisitedByHero = false;
            gde.bCanBeClaimedByDmansKiller = true;
            //True indicates the player can claim and use the loot from characters who died here
            gde.numFloors = dmUtilities.GetIntValue(gData.numFloors);
            gde.downStairwaysOnFloor = new int[gde.numFloors];
            gde.strMonsterMenace = gData.dungeonMenace;
            gde.location = dungeonTile.Location;
            gde.status = LocationStatus.undiscovered;
            gde.baseThreat = iAdjustedThreat;

            // A non-negative forced ID is used as the key without advancing iLocationIDIndex.
            // Dictionary.Add throws ArgumentException on a key already present, so the forced ID
            // must not collide with an existing entry.
            if (iForcedDungeonID < 0)
            {
                locationDictionary.Add(iLocationIDIndex, (GazetteerLocationEntry)gde);
                gde.id = iLocationIDIndex;
                iLocationIDIndex++;
                return iLocationIDIndex - 1;
            }
            else
            {
                locationDictionary.Add(iForcedDungeonID, (GazetteerLocationEntry)gde);
                gde.id = iForcedDungeonID;
                return iForcedDungeonID;
            }

        }

        /// <summary>
        /// Makes up to 10000 random probes around the center. Each axis moves by (RandomInt() % 30)
        /// + 10, which is 10 to 39 when RandomInt is non-negative, with a random sign, so the probe
        /// lands in a ring and never within 10 tiles on both axes. Tiles that fail a check are
        /// skipped, and running out of tries returns null.
        /// </summary>
        public static GazetteerDungeonEntry GenerateRumoredDungeonBasedOnLocation(LocValue centralLocation, string strForcedDungeonArc = null)
        {
            int iTries = 0;
            int iMinRange = 10;
            int iMaxRange = 40;
            LocValue checkLoc;
            WorldTile mt = null;
            dmVoronoiOverworld overworld = (dmVoronoiOverworld)theGame.theWorld;
            int iLocThreat = overworld.DetermineThreatFromLocation( centralLocation);

            bool bMaybeFound = false;
            while ((iTries < 10000) && (!bMaybeFound))
            {

                iTries++;
                checkLoc = centralLocation;
                checkLoc.X += (int)(((dmUtilities.RandomInt() % (iMaxRange - iMinRange)) + iMinRange) * (dmUtilities.RandomDouble() <= 0.5 ? 1 : -1));
                checkLoc.Y += (int)(((dmUtilities.RandomInt() % (iMaxRange - iMinRange)) + iMinRange) * (dmUtilities.RandomDouble() <= 0.5 ? 1 : -1));
                mt = overworld.GetTile(checkLoc);

                if ((mt == null) || (mt.bExplored == true) || (mt.bClipped == true))
                {
                    continue; // Someone walked here, or there is no world here, or it's forbidden
                }
						
                if ((mt.iTerrain != TerrainType.TT_MOUNTAIN) && (mt.iTerrain != TerrainType.TT_BADLANDS) &&
                    (mt.iTerrain != TerrainType.TT_FOREST) && (mt.iTerrain != TerrainType.TT_DESERT))
                {
                    continue; // Not appropriate terrain
                }

                // The target must be at least as threatening as the center. For example, with a
                // center threat of 3, a tile of threat 2 is rejected and one of threat 3 or 4 is
                // accepted.
                if (overworld.DetermineThreatFromLocation(checkLoc) < iLocThreat)
                {
                    continue; // This location is too easy
                    
                }
                bMaybeFound = true;
            }

            if (!bMaybeFound)
            {
                return null;
            }

            // GenerateDungeon returns a gateway whose locationDataID is the new entry's key. That
            // entry is then marked rumored and flagged so that the next overworld load places it
            // on the map.
            dmGateway gateway = overworld.GenerateDungeon(theGame, mt, strForcedDungeonArc);
            GazetteerDungeonEntry gde = GetGDEForDungeon(gateway.locationDataID);
            gde.status = LocationStatus.rumored;
            gde.bNeedsToBeAddedToOverworld = true;
            
            return gde;
        }

        public static GazetteerDungeonEntry GetClosestDungeonToTown(String townName)
        {
            int id = 0;
            GazetteerTownEntry gte = GetGTEForTown(townName, ref id);
            return GetClosestDungeonToTown(gte);
        }

        /// <summary>
        /// Compares squared distances, which gives the same order as true distance without a square
        /// root. Ties keep the first entry found. With no dungeon, or with an invalid location, the
        /// result is null; iClosestDistance is Int32.MaxValue whenever no dungeon was found.
        /// </summary>
        public static GazetteerDungeonEntry GetClosestDungeonToLocation(LocValue testLoc, ref int iClosestDistance)
        {
            iClosestDistance = Int32.MaxValue;

            if (locationDictionary.Count == 0)
            {
                return null;
            }
            GazetteerDungeonEntry closestDungeon = null;

            if (!testLoc.IsValid())
            {
                return null;
            }

            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                if (kvp.Value is GazetteerDungeonEntry)
                {
                    int testDistance = testLoc.SquareDistanceFrom(kvp.Value.location);
                    if (testDistance < iClosestDistance)
                    {
                        closestDungeon = (GazetteerDungeonEntry)kvp.Value;
                        iClosestDistance = testDistance;
                    }
                }
            }

            return closestDungeon;

        }

        public static GazetteerDungeonEntry GetClosestDungeonToTown(GazetteerTownEntry gte)
        {
            int iClosestDistance = 0;

            return GetClosestDungeonToLocation(gte.location, ref iClosestDistance);
            
        }

        
        /// <summary>
        /// Sorts ascending by the distance values that GetKnownLocationsOnOverworldMap stores just
        /// before sorting.
        /// </summary>
        private static int SortGLE(GazetteerLocationEntry x, GazetteerLocationEntry y)
        {
            if (x.iTempSortingValue < y.iTempSortingValue)
                return -1;

            else if (x.iTempSortingValue > y.iTempSortingValue)
                return 1;

            else
                return 0;
        }

        /// <summary>
        /// Keeps locations inside the query rectangle, where XNA's Contains includes the left and
        /// top edges but excludes the right and bottom, provided their tile is explored or they are
        /// rumored. The truncated distance from centerLoc is written onto each shared entry and
        /// used to sort nearest first. List.Sort is not stable, so entries at equal distance may
        /// come back in any order.
        /// </summary>
        public static List<GazetteerLocationEntry> GetKnownLocationsOnOverworldMap(int x, int y, int xSize, int ySize, LocValue centerLoc)
        {
            Rectangle mapQueryRect = new Rectangle(x, y, xSize, ySize);

            List<GazetteerLocationEntry> returnList = new List<GazetteerLocationEntry>();
            wgWorldData overworld = theGame.theCurrentLevel;
            

            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                GazetteerLocationEntry loc = kvp.Value;
                if (mapQueryRect.Contains(loc.location.X, loc.location.Y))
                {
                    WorldTile theTile = overworld.GetTile(loc.location.X, loc.location.Y);
                    if ( (theTile.bExplored == true) || (loc.status == LocationStatus.rumored) )
                    {
                        Vector2 result = (Vector2)(loc.location - centerLoc);
                        loc.iTempSortingValue = (int)(result.Length() );
                        returnList.Add(loc);
                    }
                }
            }

            returnList.Sort(SortGLE);

            return returnList;
            
        }

        /// <summary>
        /// Needs a hero present. It adds a polearm mastery point and hands over a starting polearm,
        /// and calling it again grants both again.
        /// </summary>
        public static void UnlockBannermans()
        {
            bBannermansUnlocked = true;

            theGame.dungeonMans.AddPointToMastery("mastery_polearms", true);
            dmItem poleArm = theGame.SpawnItemFromArchetype("weapon_polearm_t0");
            theGame.dungeonMans.GiveItemToCharacter(poleArm);

        }

        /// <summary>
        /// Returns the first quest for this area that has no quest giver yet, or null if none.
        /// </summary>
        public static dmQuest GetUnassignedQuestForTown(string levelName)
        {
            dmQuest q = null;
            for (int i = 0; i < questList.Count; i++)
            {
                if (questList[i].questGiverAreaName == levelName && questList[i].questGiver == null)
                {
                    q = questList[i];
                    return q;
                }
            }
            return q;
        }

        public static dmQuest GetQuest(string strQuestName)
        {
            dmQuest q = null;
            for (int i = 0; i < questList.Count; i++)
            {
                if (questList[i].questName == strQuestName )
                {
                    q = questList[i];
                    return q;
                }
            }
            return q;
        }

        public static void HeroAcceptQuest(dmQuest acceptedQuest)
        {
            heroCurrentQuestList.Add(acceptedQuest);

        }

        /// <summary>
        /// Walks the hero's active quests. Kill-count quests whose target tag the creature carries
        /// gain one kill, capped at the goal. For item quests a treasure holding the item is made,
        /// and if several match, the treasure from the last one is returned. A named-monster quest
        /// marks the named target as crushed.
        /// </summary>
        public static dmTreasure UpdateQuestsBasedOnDeathOf(dmCreature dmCreature)
        {
            dmTreasure returnC = null;
            foreach (dmQuest q in heroCurrentQuestList)
            {
                if (q.qtType == QuestType.QT_KILL_A_NUMBER_OF_MONSTERS)
                {
                    for (int i = 0; i < dmCreature.tags.Count; i++)
                    {
                        if (dmCreature.tags[i] == q.targetMonster)
                        {
                            q.iKillsMade++;

                            if (q.iKillsMade > q.iGoalQuantity)
                            {
                                q.iKillsMade = q.iGoalQuantity; // We shouldn't go over if the player pursues multiple kill quests
                            }

                            q.DetermineQuestCompletion();
                            break; // break the kill match loop.  There*should* only be one match.
                        }
                    }
                }

                if (q.qtType == QuestType.QT_ITEM)
                {
                    for (int i = 0; i < dmCreature.tags.Count; i++)
                    {
                        if (dmCreature.tags[i] == q.targetMonster)
                        {
                            dmTreasure tr = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
                            dmItem it = theGame.SpawnItemFromArchetype(q.targetItemArc);
                            tr.AssignItem(it, new LocValue(-1, -1));
                            returnC = tr;
                            break;
                        }
                    }
                }

                if (q.qtType == QuestType.QT_KILL_SPECIFIC_MONSTER)
                {
                    for (int j = 0; j < q.namedMonstersToCrush.Count; j++)
                    {
                        if (q.namedMonstersToCrush[j].monsterName == dmCreature.Name)
                        {
                            // The matched target is removed, flagged and appended again, so it
                            // moves to the end of the list. The break that follows stops the index
                            // loop from running over the list it just changed.
                            QuestNamedMonsterTarget qnmt = q.namedMonstersToCrush[j];
                            q.namedMonstersToCrush.Remove(qnmt);
                            qnmt.bCrushed = true;
                            q.namedMonstersToCrush.Add(qnmt);
                            q.DetermineQuestCompletion();
                            break;
                        }
                    }
                }
            }

            return returnC;
        }

        /// <summary>
        /// Only the first not-yet-ready item quest for this archetype advances; iKillsMade serves
        /// as its collection counter. Other quests for the same item are left alone.
        /// </summary>
        public static void UpdateQuestsBasedOnCollectionOf(dmItem item)
        {
            foreach (dmQuest q in heroCurrentQuestList)
            {
                if (q.bReadyToTurnIn == false)
                {
                    if (q.qtType == QuestType.QT_ITEM)
                    {
                        if (q.targetItemArc == item.ArchetypeName)
                        {
                            q.iKillsMade++;
                            q.DetermineQuestCompletion();
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Uses an exact type comparison, so generation archetypes of a type derived from dmMenace
        /// are left out, which the is operator would have let in.
        /// </summary>
        public static void GenerateFreshUnusedMenacesList()
        {
            unusedMenaces = new List<dmMenace>();
            foreach (dmGeneratorData gd in theGame.generationArchetypes)
            {
                if (gd.GetType() == typeof(dmMenace))
                {
                    dmMenace m = (dmMenace)gd;
                    unusedMenaces.Add(m);
                }
            }

        }

        /// <summary>
        /// The theGame parameter hides the static field inside this method, but the helpers it
        /// calls still use the static field. The dungeon is looked up by name, and a menace of
        /// difficulty 1 or lower is chosen at random and stamped onto that entry.
        /// </summary>
        public static dmMenace GenerateMenaceForDungeon(String dungeonName, LocValue location, dmGame theGame)
        {
            if (unusedMenaces == null)
            {
                GenerateFreshUnusedMenacesList();
            }


            List<dmMenace> validMenaces = new List<dmMenace>();
            int id = 0;
            GazetteerDungeonEntry gde = GetGDEForDungeon(dungeonName, ref id);
            foreach (dmMenace m in unusedMenaces)
            {
                if (m.iDifficulty <= 1)
                {
                    validMenaces.Add(m);
                }
            }
            int index = dmUtilities.RandomInt() % validMenaces.Count;
            dmMenace choice = validMenaces[index];
            usedMenaces.Add(choice);
            gde.dungeonArchetype = choice.strDungeonType;
            gde.strMonsterMenace = choice.strMenaceName;
            if (choice == null)
            {
                throw new Exception("wtf null meance");
            }
            return choice;
        }

        public static dmMenace GetMenaceForTown(String townName)
        {
            int id = 0;
            GazetteerTownEntry gde = GetGTEForTown(townName, ref id);
            return gde.menace;
        }

        // returns a ref to a menace - or null.
        internal static dmMenace GetMenace(string p)
        {
            if (p == "none")
            {
                return null;
            }

            foreach (dmMenace m in usedMenaces)
            {
                if (p == m.strMenaceName)
                {
                    return m;
                }
            }

            foreach (dmMenace m in unusedMenaces)
            {
                if (p == m.strMenaceName)
                {
                    return m;
                }
            }

            return null;
        }

        /// <summary>
        /// Makes a new dmPerk initialised from the given archetype, so every call returns a
        /// separate instance.
        /// </summary>
        public static dmPerk GetPerk(dmPerk newPerk)
        {
            dmPerk perk = (dmPerk)Activator.CreateInstance(typeof(dmPerk));

            perk.InitFromArchetype(newPerk);

            return perk;
        }

        /// <summary>
        /// Returns the archetype object from the game-system data itself. Changes made to it affect
        /// every user of that archetype.
        /// </summary>
        public static dmPerk GetPerkReference(string _perkName)
        {
            
            dmPerk perkRefexence = (dmPerk)theGame.GetGameSystemDataArchetype(_perkName);

            return ( perkRefexence);
        }


        /// <summary>
        /// Passes the post-load fixups to each location entry in dictionary order.
        /// </summary>
        public static void PostLoadCleanup(dmGame theGame)
        {
            foreach (KeyValuePair<int, GazetteerLocationEntry> kvp in locationDictionary)
            {
                kvp.Value.PostLoadCleanup(theGame);
            }
        }

        

        public static dmAllegiance GetAlleigance( string strMyAllegiance)
        {
            return (dmAllegiance)theGame.GetGameSystemDataArchetype(strMyAllegiance);
        }

        /// <summary>
        /// Reapplies the stored disguise to a consumable archetype. Unlike
        /// AssignConsumableToUnidentifiedItemDescriptor it rolls nothing, and it copies the name,
        /// sprite, identified and sensed flags from the descriptor. With several descriptors for
        /// the name, the last one found is used. With none, the consumable is left unchanged.
        /// </summary>
        public static void AssignConsumableToItemDescriptor(dmConsumable consumableArc)
        {
            dmUnidentifiedItemDescriptor preDesc = null;
            foreach (dmUnidentifiedItemDescriptor desc in allRandomItemIDs)
            {
                if (desc.assignedArc == consumableArc.Name)
                {
                    preDesc = desc;
                }
            }
            if (preDesc == null)
            {
                return;
            }

            consumableArc.unidName = preDesc.strUnidName;
            consumableArc.spriteName = preDesc.strSprite;
            consumableArc.AssignSprite(theGame.theRenderer.GetSpriteByName(consumableArc.spriteName));
            consumableArc.bIsIdentified = preDesc.bIdentified;
            consumableArc.bHasBeenSpiderSensed = preDesc.bHasBeenSpideySensed;

            preDesc.assignedArc = consumableArc.Name;
        }

        /// <summary>
        /// Each library unlock adds 0.1, so library level 3 gives about 0.3.
        /// </summary>
        public static float GetSpideySenseBasedOnAcademyLibrary()
        {
            int iLibraryLevel = academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY);
            return( (float)iLibraryLevel * 0.1f);

        }

        /// <summary>
        /// The museum counts as open once the MONSTERKNOWLEDGE unlock count is above 0.
        /// AwardKnowledgeForKilledMonster awards nothing until then.
        /// </summary>
        public static bool IsMuseumUnlocked()
        {
            int iUnlock = academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.MONSTERKNOWLEDGE);
            return (iUnlock > 0);
        }

        /// <summary>
        /// Creates the list when it is null. A record that List.Contains already finds is not added
        /// a second time.
        /// </summary>
        public static void AddRecordOfPlayerCharacter(RecordOfPlayerCharacter rec)
        {
            if (pcList == null)
            {
                pcList = new List<RecordOfPlayerCharacter>();
            }

            if (!pcList.Contains((RecordOfPlayerCharacter)rec))
            {
                pcList.Add(rec);
            }
        }

        public static RecordOfPlayerCharacter GetRecordOfPlayerCharacter(string rec)
        {
            
            if (pcList == null )
            {
                return null;
            }
            
            foreach ( RecordOfPlayerCharacter r in pcList)
            {
                if (r.strName == rec )
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns living non-hero records that are not yet placed in the world.
        /// </summary>
        public static List<RecordOfPlayerCharacter> GetUnusedNonHeroCharacters()
        {
            List<RecordOfPlayerCharacter> returnList = new List<RecordOfPlayerCharacter>();
            foreach (RecordOfPlayerCharacter r in pcList)
            {
                if (r.bIsAlive == true)
                {
                    if (r.bIsHero == false)
                    {
                        if (r.bIsUsedInWorld == false)
                        {
                            returnList.Add(r);
                        }
                    }
                }
            }
            return returnList;

        }

        /// <summary>
        /// Returns dead hero records. GetUncollectedDungeonmansWhoDiedHere filters this list
        /// further.
        /// </summary>
        public static List<RecordOfPlayerCharacter> GetDeadHeroCharacters()
        {
            List<RecordOfPlayerCharacter> returnList = new List<RecordOfPlayerCharacter>();
            foreach (RecordOfPlayerCharacter r in pcList)
            {
                if (r.bIsAlive == false)
                {
                    if (r.bIsHero == true)
                    {
                            returnList.Add(r);
                    }

                }
            }

            return returnList;
        }

        /// <summary>
        /// Chooses at random among records that are not heroes, not in use in the world and not
        /// teachers. Being alive is not checked. Returns null when the list is empty or nothing
        /// qualifies.
        /// </summary>
        public static RecordOfPlayerCharacter GetRandomUnusedRejectedApplicant()
        {
            if (pcList == null || pcList.Count == 0)
            {
                return null;
            }

            List<RecordOfPlayerCharacter> listRRC = new List<RecordOfPlayerCharacter>();

            foreach (RecordOfPlayerCharacter rrc in pcList)
            {
                if ((rrc.bIsHero == false) && (rrc.bIsUsedInWorld == false) && (rrc.bIsTeacher == false))
                {
                    listRRC.Add(rrc);
                }
            }

            if (listRRC.Count == 0)
            {
                return null;
            }

            int index = dmUtilities.RandomInt() % listRRC.Count;
            return(listRRC[index]);
        }

        /// <summary>
        /// Returns dead heroes not yet collected who died in this dungeon. A negative floor number
        /// matches deaths on any floor, and 0 or more must equal the recorded floor exactly, so
        /// floor 2 matches only deaths on floor 2.
        /// </summary>
        public static List<RecordOfPlayerCharacter> GetUncollectedDungeonmansWhoDiedHere(GazetteerDungeonEntry gde, int iFloorNum)
        {
            int iGDEID = gde.id;
            List<RecordOfPlayerCharacter> returnList = new List<RecordOfPlayerCharacter>();

            List<RecordOfPlayerCharacter> deadRPClist = GetDeadHeroCharacters();

            if (deadRPClist.Count == 0)
            {
                return returnList;
            }

            foreach (RecordOfPlayerCharacter rrc in deadRPClist)
            {
                if (rrc.bHasBeenCollectedByFutureGraduate == false)
                {
                    if (rrc.iDeathLocation_GDE_ID == iGDEID)
                    {
                        if ((iFloorNum < 0) || ((iFloorNum >= 0) && (rrc.iDeathLocation_Floor == iFloorNum)))
                        {
                            returnList.Add(rrc);
                        }
                        
                    }
                }
            }

            return returnList;
            
        }
        
    }
}
