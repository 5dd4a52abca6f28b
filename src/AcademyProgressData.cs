using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics.Contracts;

namespace DungeonMans
{
    public class AcademyProgressData
    {
        public enum AcademyUnlocksEnum
        {
            UPGRADES,   // do not reorder, needs to match GDE_UpgradeTable
            ALCHEMIST,  // do not reorder, needs to match GDE_AcademyInfoShopTable indices
            NECROMANSY,
            LIBRARY,
            ARMORY,
            MERCHANT,
            BRAVIAN,
            SALAMENS,   // end do not reorder
            PROOF_OF_STREMF,
            STAR_SHARD,
            MONSTERKNOWLEDGE,
            BANNERMANS,
            SOUTHERNGENTLEMANS,
            MYSTERIOUS_ITEM_01,
            MYSTERIOUS_ITEM_02,
            MYSTERIOUS_ITEM_03,
            MYSTERIOUS_ITEM_04,
            MYSTERIOUS_ITEM_05,
            MAX_UNLOCKS,     // must be last
            TROLL_MEMORY_PALACE = MYSTERIOUS_ITEM_01, NATURALIST_MUSEUM = MYSTERIOUS_ITEM_05,
            AUE_IDENTITEM_HP = MYSTERIOUS_ITEM_01, AUE_IDENTITEM_LOOKSURL = MYSTERIOUS_ITEM_05
        }


        private int[] unlockProgression;


        public dmTable[] uniqueAcademyTreasuresList;


        // NOTE: Every time we get a Proof of Stremf, we add two unspent points.
        public int iUnspentProofsOfStremf;




        public AcademyProgressData()
        {
            unlockProgression = new int[(int)AcademyUnlocksEnum.MAX_UNLOCKS];
        }


        #region UTIL FUNCTIONS

        private void FillUniqueAcademyTreasuresLists(dmGame theGame)
        {
            // one for each rank
            uniqueAcademyTreasuresList = new dmTable[8];

            // blank list to start
            for (int i = 0; i < 8; ++i)
            {
                uniqueAcademyTreasuresList[i] = new dmTable();
            }

            // rank 1
            for (int i = 0; i < 1; ++i)
            {
                dmTable tempTable = dmUtilities.GetTableIfExists("unique_academy_treasure_table_0" + (i + 1).ToString());
                uniqueAcademyTreasuresList[i] = tempTable.GetCopy();
            }

            uniqueAcademyTreasuresList[4] = dmUtilities.GetTableIfExists("unique_academy_treasure_crypt").GetCopy();

            uniqueAcademyTreasuresList[5] = dmUtilities.GetTableIfExists("unique_academy_treasure_warren").GetCopy();
        }

        #endregion

        #region PUBLIC FUNCTIONS


        /// <summary>
        /// Reinitializes the unlock progression table.
        /// </summary>
        public void ResetUnlocks()
        {
            unlockProgression = new int[(int)AcademyUnlocksEnum.MAX_UNLOCKS];
        }

        /// <summary>
        /// Resets the list of unique academy treasures the player has not yet gotten.
        /// </summary>
        public void ResetUniqueAcademyTreasureList()
        {
            FillUniqueAcademyTreasuresLists(dmUtilities.theGame);
        }


        /// <summary>
        /// This fetches an unearned unique, assuming one exists, and also prevents us from getting duplicates by removing
        /// the unique from the tables copy
        /// </summary>
        /// <param name="iRank"></param>
        /// <returns></returns>
        public string GetAndRemoveUniqueTreasureFromRank(int iRank)
        {
            // iRank is -1 because table numbers are off-1
            int tableNumber = iRank - 1;
            if (uniqueAcademyTreasuresList[tableNumber].IsEmpty())
            {
                return null;
            }

            string retString = uniqueAcademyTreasuresList[tableNumber].RollOnTable(0);
            uniqueAcademyTreasuresList[tableNumber].RemoveEntry(retString);
            
            return retString;
        }


        /// <summary>
        /// Fetches and removes an unearned unique from the table with the given name.
        /// </summary>
        /// <param name="strUniqueTableName"></param>
        /// <returns></returns>
        public string GetAndRemoveUniqueTreasureFromTable(string strUniqueTableName)
        {
            dmTable relevantTable = null;
            foreach (dmTable table in uniqueAcademyTreasuresList)
            {
                if (table.Name == strUniqueTableName)
                {
                    relevantTable = table;
                    break;
                }
            }

            if (relevantTable == null)
            {
                return null;
            }
            if (relevantTable.IsEmpty())
            {
                return null;
            }

            string retString = relevantTable.RollOnTable(0);
            relevantTable.RemoveEntry(retString);

            return retString;
        }

        /// <summary>
        /// Adds one unlock of the specified type.  The item parameter is only used for the Monster Knowledge unlock,
        /// because that item increases the player's monster knowledge for a specific subject.
        /// </summary>
        /// <param name="e">Type of unlock.</param>
        /// <returns>Total for this unlock.</returns>
        public int AddUnlock(AcademyUnlocksEnum e, dmAcademyItem item)
        {
            int iUnlockNumber = (int)e;

            // NOTE: PROOF_OF_STREMF also banks two unspent points.
            unlockProgression[iUnlockNumber]++;
            unlockProgression[0]++;

            if (e == AcademyUnlocksEnum.PROOF_OF_STREMF)
            {
                iUnspentProofsOfStremf += 2;
            }
            else if (e == AcademyUnlocksEnum.MONSTERKNOWLEDGE)
            {
                if (item.knowledgeType != MonsterKnowledgeEnum.MAX)
                {
                    // Raise the academy knowledge to the points required for the item's rank.
                    dmMonsterKnowledge knowledge = dmGazetteer.academyMonsterKnowledge[(int)item.knowledgeType];
                    knowledge.iCurrentKnowledgeRank = knowledge.iHero_KnowledgeRank;
                    knowledge.iKnowledgePoints = knowledge.iRequiredKnowledgeForRank[item.iItemRank - 1];
                }
            }

            // Return just the unlock for this type.
            return unlockProgression[iUnlockNumber];
        }

        public int RemoveUnlock(AcademyUnlocksEnum e)
        {
            int iUnlockNumber = (int)e;
            unlockProgression[iUnlockNumber]--;
            if (unlockProgression[iUnlockNumber] < 0)
            {
                unlockProgression[iUnlockNumber] = 0;
            }

            unlockProgression[0]--;
            if (unlockProgression[0] < 0)
            {
                unlockProgression[0] = 0;
            }

            // Return just the unlock for this type.
            return unlockProgression[iUnlockNumber];
        }

        public int GetUnlockCount(AcademyUnlocksEnum e)
        {
            return unlockProgression[(int)e];
        }

        /// <summary>
        /// Used when the game is loaded.
        /// </summary>
        /// <param name="e">Type of unlock.</param>
        /// <param name="count">The new unlock count from the file.</param>        
        public void SetUnlockCountDuringGazetteerLoad(AcademyUnlocksEnum e, int count)
        {
            int iUnlockNumber = (int)e;
            unlockProgression[iUnlockNumber] = count;
        }

        /// <summary>
        /// Helper function to return what level of the library you should have, based on the hero's
        /// unlock count for the library.
        /// </summary>
        /// <returns>0 to 4, where 0 equals no library.</returns>
        public int GetLibraryRank()
        {
            int iLibraryUnlockCount = GetUnlockCount(AcademyUnlocksEnum.LIBRARY);
            if (iLibraryUnlockCount == 0)
            {
                return 0;
            }

            if (iLibraryUnlockCount < 4)
            {
                return 1;
            }
            if (iLibraryUnlockCount < 7)
            {
                return 2;
            }
            if (iLibraryUnlockCount < 10)
            {
                return 3;
            }
            return 4;
        }



        #endregion


    }
}
