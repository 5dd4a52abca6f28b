using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace DungeonMans
{
    // Default stats for MAX LEVEL creatures (wvery far in the game) - scale these based on "creature level"
    public static class dmDefaultMonsterStats
    {
        #region Properties

        private static int[] iMaxHealth;
        private static int[] iHit;
        private static int[] iArmor;
        private static int[] iBlock;
        private static int[] iDodge;
        private static int[] iParry;

        private static int[] iDefeatArmor;
        private static int[] iDefeatBlock;
        private static int[] iDefeatParry;

        private static string[] baseMelee;
        private static string[] baseRanged;
           
        // Scale factors for levels beyond the max level
        private static float healthScaleHighLevel;
        private static float hitScaleHighLevel;
        private static float armorScaleHighLevel;
        private static float blockScaleHighLevel;
        private static float dodgeScaleHighLevel;
        private static float parryScaleHighLevel;
        private static float defeatArmorScaleHighLevel;
        private static float defeatBlockScaleHighLevel;
        private static float defeatParryScaleHighLevel;

        private static int iMaxLevel;

        #endregion

        // Static Initializer
        static dmDefaultMonsterStats()
        {
            iMaxLevel = 20;
            iMaxHealth = new int[iMaxLevel];
            iHit = new int[iMaxLevel];
            iArmor = new int[iMaxLevel];
            iBlock = new int[iMaxLevel];
            iDodge = new int[iMaxLevel];
            iParry = new int[iMaxLevel];

            iDefeatArmor = new int[iMaxLevel];
            iDefeatBlock = new int[iMaxLevel];
            iDefeatParry = new int[iMaxLevel];

            baseMelee = new string[iMaxLevel];
            baseRanged = new string[iMaxLevel];

            for (int loop = 0; loop < iMaxLevel; loop++)
            {
                iMaxHealth[loop] = (int)(10+1.2f*loop);
                iHit[loop] = 50 + 5 * loop;
                iArmor[loop] = loop / 4;
                iBlock[loop] = 1;
                iDodge[loop] = 30 + 12 * loop;
                iParry[loop] = 1;

                iDefeatArmor[loop] = 1;
                iDefeatBlock[loop] = 1;
                iDefeatParry[loop] = 1;
            }
            LoadDefaultMonsterStats();
        }

        // Laod default monster stats from a resource file (Levels 1-20 only) .. the level arrays are increased w/ special code in the function below
        public static void LoadDefaultMonsterStats()
        {
            // Load default stats from file            
            StreamReader sr = new StreamReader("Content/DefaultMonsterStats/defaultstats.txt");
            string textData = sr.ReadToEnd();
            sr.Close();
            string[] tokens = textData.Split(new char[] { ',', '\n' });

            int index = 0;
            for (; tokens[index].ToLowerInvariant() != "health"; index++) ;  // find the first occurrence of "health"
            index += 2;  // and skip a spot so we are eyeballing the start of this data stream

            int loop, tokenLoop;

            // Get the level 1-20 default stats
            for (loop = 0; loop < iMaxLevel; loop++)
            {
                tokenLoop = index;
                iMaxHealth[loop] = dmUtilities.GetIntValue(tokens[tokenLoop]);
                iHit[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                iArmor[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                iBlock[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                iDodge[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                iParry[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                iDefeatArmor[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                iDefeatBlock[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                iDefeatParry[loop] = dmUtilities.GetIntValue(tokens[tokenLoop += 22]);
                index++;
            }

            // General scale up values for stats at "high levels" (beyond those that were read from file #1)
            healthScaleHighLevel = 0.2f;
            hitScaleHighLevel = 0.1f;
            armorScaleHighLevel = 0.4f;
            blockScaleHighLevel = 0.1f;
            dodgeScaleHighLevel = 0.1f;
            parryScaleHighLevel = 0.1f;
            defeatArmorScaleHighLevel = 0.2f;
            defeatBlockScaleHighLevel = 0.1f;
            defeatParryScaleHighLevel = 0.1f;

            // Generate pseudo-fibonacci sequence to store creature experience values
            int[] gameExperience = new int[iMaxLevel];
            gameExperience[0] = 21;
            gameExperience[1] = 34;
            gameExperience[2] = 43;
            gameExperience[3] = 59;
            gameExperience[4] = 74;
            gameExperience[5] = 92;
            gameExperience[6] = 133;
            gameExperience[7] = 162;
            gameExperience[8] = 196;
            gameExperience[9] = 264;
            gameExperience[10] = 313;
            gameExperience[11] = 437;
            gameExperience[12] = 511;
            gameExperience[13] = 593;
            gameExperience[14] = 684;
            for (int expLoop = 0; expLoop < iMaxLevel - 15; expLoop++)
                gameExperience[15 + expLoop] = gameExperience[14] + 100 + 120 * expLoop;

            // Build the base melee and ranged attacks for each level
            for (int levelLoop = 0; levelLoop < iMaxLevel; levelLoop++)
            {
                int base_value = gameExperience[levelLoop];
                base_value = (int)(base_value * 0.3f); // this represents the maximum EXP that a player might have at the given level... then use that to generate the basic damage per hit from the base attacks.

                int minDamage = (int)(base_value * 0.1f) + 1;
                int maxDamage = (int)(base_value * 0.9f);

                int meleeDieType = Math.Max(minDamage, 2);
                int rangedDieType = Math.Max(minDamage / 2, 2);

                baseMelee[levelLoop] = "melee,1d" + meleeDieType + "+" + maxDamage + ",0";
                baseRanged[levelLoop] = "ranged,1d" + rangedDieType + "+" + maxDamage/2 + ",0";
            }
        }

        // Set a monster to a given level's appropriate health and stats
        public static void GetStatsForMonsterLevel(int iMonsterLevel, ref int maxHealth, ref int hit, ref int armor, ref int block, ref int dodge, ref int parry, ref int defeatArmor, ref int defeatBlock, ref int defeatParry)
        {
            int AddedLevels = iMonsterLevel - iMaxLevel;
            if (AddedLevels < 0)
                AddedLevels = 0;
            else
                iMonsterLevel = iMaxLevel;

            int index = (iMonsterLevel>0) ? iMonsterLevel-1 : 0;

            maxHealth = iMaxHealth[index] + (int)(1.0f * (float)iMaxHealth[index] * healthScaleHighLevel * AddedLevels);
            hit = iHit[index] + (int)(1.0f * (float)iHit[index] * hitScaleHighLevel * AddedLevels);
            armor = iArmor[index] + (int)(1.0f * (float)iArmor[index] * armorScaleHighLevel * AddedLevels);
            block = iBlock[index] + (int)(1.0f * (float)iBlock[index] * blockScaleHighLevel * AddedLevels);
            dodge = iDodge[index] + (int)(1.0f * (float)iDodge[index] * dodgeScaleHighLevel * AddedLevels);
            parry = iParry[index] + (int)(1.0f * (float)iParry[index] * parryScaleHighLevel * AddedLevels);
            defeatArmor = iDefeatArmor[index] + (int)(1.0f * (float)iDefeatArmor[index] * defeatArmorScaleHighLevel * AddedLevels);
            defeatBlock = iDefeatBlock[index] + (int)(1.0f * (float)iDefeatBlock[index] * defeatBlockScaleHighLevel * AddedLevels);
            defeatParry = iDefeatParry[index] + (int)(1.0f * (float)iDefeatParry[index] * defeatParryScaleHighLevel * AddedLevels);
        }

        // Set the default melee and ranged attack parameters for a monster
        public static void SetMonsterAttacksByLevel(dmMonster monster, int iLevel)
        {
            iLevel -= 1;
            if (iLevel > (iMaxLevel - 1))
                iLevel = (iMaxLevel - 1);
            if (iLevel < 0)
                iLevel = 0;
            if (monster.meleeAttacks.Count > 0)
            {
                monster.meleeAttacks[0] = new dmDamageModifier(baseMelee[iLevel]);
            }
            if (monster.rangedAttacks.Count > 0)
            {
                monster.rangedAttacks[0] = new dmDamageModifier(baseRanged[iLevel]);
            }
        }
    }
}
