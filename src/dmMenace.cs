/*
 * Holds one menace definition for level generation: its name, difficulty, dungeon type, chart
 * names for item drops, encounters, traps and names, plus lists of tags and tough monsters.
 * BuildFromEntityDef fills these from a definition's key/value pairs, then passes the same
 * definition to the base class.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
    public class dmMenace : dmGeneratorData
    {
        public string strMenaceName;
        public string strItemDropQuestChart;
        public string strEncounterChartBase;
        public string strTrapChartBase;
        public List<string> strToughMonsters;
        public string strNameChart;
        public int iDifficulty;
        public string strDungeonType;

        public List<string> strTags;

        /// <summary>
        /// Both lists are created up front so BuildFromEntityDef can append without null checks; a
        /// menace with no tag or toughmonster keys keeps empty lists.
        /// </summary>
        public dmMenace()
        {
            strTags = new List<string>();
            strToughMonsters = new List<string>();
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null, value = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref strKey, ref value) == true)
            {
                strKey = strKey.ToLowerInvariant();
                // Prefix match, tested before the exact keys: any key starting with "tag", such as
                // "tag1" or "tag2", adds its lowercased value, so one definition can list many
                // tags, duplicates included.
                if (strKey.Length >= 3 && strKey.Substring(0, 3) == "tag")
                {
                    string strNewTag = value.ToLowerInvariant();
                    strTags.Add(strNewTag);
                    def.Advance();
                }
                else if (strKey.Length >= 12 && strKey.Substring(0, 12) == "toughmonster")
                {
                    // Likewise, each key starting with "toughmonster" appends one lowercased
                    // monster name.
                    string strNewMonster = value.ToLowerInvariant();
                    strToughMonsters.Add(strNewMonster);
                    def.Advance();
                }
                else
                {
                    // The remaining keys must match exactly, and unknown ones are skipped; only
                    // dungeontype is lowercased, while chart and name values keep their case.
                    switch (strKey)
                    {
                        case "difficulty":
                            iDifficulty = dmUtilities.GetIntValue(value);
                            break;
                        case "itemdropquestchart":
                            strItemDropQuestChart = value;
                            break;
                        case "encounterchartbase":
                            strEncounterChartBase = value;
                            break;
                        case "trapchartbase":
                            strTrapChartBase = value;
                            break;
                        case "menacename":
                            strMenaceName = value;
                            break;
                        case "namechart":
                            strNameChart = value;
                            break;

                        case "dungeontype":
                            strDungeonType = value.ToLowerInvariant();
                            break;
                    }
                    // Every branch advances the counter itself, so each key, matched or not, moves
                    // the loop on.
                    def.Advance();
                }
            }

            base.BuildFromEntityDef(def);
        }
    }
}
