/*
 * Holds one mastery track for the hero. BuildFromEntityDef turns the def into a rank-ordered perk
 * list and a prerequisite list, and InitFromArchetype copies both into each hero instance.
 * SetMasteryInfo then picks the current perk from iMasteryLevel. PrerequisitesMet checks the
 * hero's spent points in other masteries and builds the reason text for any that fall short. Only
 * iPointsSpentByPlayer is written to the save.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// A mastery: a row of perks bought in order with mastery points. Def keys: name, description,
    /// perk1..perkN (in rank order), prereq_* ("mastery_x 3": that many points in mastery_x), unlockcheck.
    /// </summary>
    public class dmMastery : dmObject
    {
        public string strMasteryName = "";
        public string strMasteryDescription = "";
        public string strMasteryUnlockCheckFunction = null;
        public string[] perkList = new string[0];
        public int iMaxPerks = 0;

        public int iPointsSpentByPlayer = 0;
        public int iMasteryLevel = 0;
        public dmPerk currentPerk = null;

        /// <summary>
        /// Pairs of a mastery archetype name and the points needed in it; the count defaults to 1.
        /// </summary>
        List<KeyValuePair<string, int>> prerequisites = new List<KeyValuePair<string, int>>();

        public override void InitFromArchetype(dmObject _arc)
        {
            dmMastery m = (dmMastery)_arc;

            strMasteryName = m.strMasteryName;
            strMasteryDescription = m.strMasteryDescription;
            strMasteryUnlockCheckFunction = m.strMasteryUnlockCheckFunction;
            // Fresh copies, so changes on one instance reach neither the archetype nor other
            // instances.
            perkList = (string[])m.perkList.Clone();
            iMaxPerks = m.iMaxPerks;
            prerequisites = new List<KeyValuePair<string, int>>(m.prerequisites);

            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            // Keyed by rank, so perk3 lands after perk2 whatever order the def lists them in; two
            // keys with the same rank number make Add throw.
            SortedList<int, string> perks = new SortedList<int, string>();

            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val))
            {
                key = key.ToLowerInvariant();
                if (key.StartsWith("perk"))
                {
                    // Both perk3 and perk_3 give rank 3; the perk value is lowercased as an
                    // archetype name.
                    perks.Add(dmUtilities.GetIntValue(key.Substring(4).TrimStart('_')), val.ToLowerInvariant());
                }
                else if (key.StartsWith("prereq"))
                {
                    // A space or comma separates the name and count, so 'mastery_x 3' and
                    // 'mastery_x,3' both need 3 points. An empty value leaves ary empty, and
                    // ary[0] throws.
                    string[] ary = val.ToLowerInvariant().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    prerequisites.Add(new KeyValuePair<string, int>(ary[0], ary.Length > 1 ? dmUtilities.GetIntValue(ary[1]) : 1));
                }
                else
                {
                    switch (key)
                    {
                        case "name":
                        case "masteryname": strMasteryName = val; break;
                        case "description":
                        // Turns the two-character sequence backslash-n from the def into real line
                        // breaks.
                        case "masterydescription": strMasteryDescription = val.Replace("\\n", "\n"); break;
                        case "unlockcheck": strMasteryUnlockCheckFunction = val; break;
                    }
                }
                def.Advance();
            }

            perkList = new string[perks.Count];
            perks.Values.CopyTo(perkList, 0);
            // iMaxPerks always equals the number of perk keys read.
            iMaxPerks = perkList.Length;

            base.BuildFromEntityDef(def);
        }

        /// <summary>
        /// Points in hand: iMasteryLevel perks owned, the last of them is the current one.
        /// </summary>
        public void SetMasteryInfo(dmGame theGame)
        {
            iMaxPerks = perkList.Length;
            // Clamps so perkList[iMasteryLevel - 1] stays in range. For example, level 2 of 4
            // selects perkList[1], and level 0 leaves no current perk.
            iMasteryLevel = Math.Min(iMasteryLevel, iMaxPerks);
            currentPerk = iMasteryLevel > 0 ? (dmPerk)theGame.GetGameSystemDataArchetype(perkList[iMasteryLevel - 1]) : null;
        }

        public bool PrerequisitesMet(dmHero hero)
        {
            string strReason = "";
            return PrerequisitesMet(hero, ref strReason);
        }

        public bool PrerequisitesMet(dmHero hero, ref string strNotAvailableReason)
        {
            strNotAvailableReason = "";
            bool bMet = true;
            foreach (KeyValuePair<string, int> prereq in prerequisites)
            {
                // A prerequisite counts as met only when the hero owns that mastery and has spent
                // at least the needed points in it; needing 3 with 2 spent fails.
                dmMastery has = hero.masteries.Find(m => m.ArchetypeName == prereq.Key);
                if (has != null && has.iPointsSpentByPlayer >= prereq.Value)
                    continue;

                dmMastery arc = dmUtilities.theGame.gameSystemArchetypes.Find(o => o.ArchetypeName == prereq.Key) as dmMastery;
                string strName = arc != null ? arc.strMasteryName : prereq.Key;
                // Each unmet prerequisite adds one line, and lines after the first start with a
                // newline and a space. The display name falls back to the raw key when no
                // archetype matches.
                strNotAvailableReason += (bMet ? "" : "\n ") + "^1Requires " + prereq.Value + " " + dmUtilities.Pluralize("point", prereq.Value) + " in " + strName;
                bMet = false;
            }
            return bMet;
        }

        public override void GetNameAndDescription(ref string strName, ref string strDescription)
        {
            strName = strMasteryName;
            strDescription = strMasteryDescription;
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmMastery");
            writer.WriteElementString("pointsSpent", iPointsSpentByPlayer.ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmMastery")
            {
                // Steps past the start tag, so the read must match the single pointsSpent element
                // written above; any other node name goes straight to the base.
                reader.Read();
                iPointsSpentByPlayer = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }
    }
}
