/*
 * Records statistics for the game in progress into one static record: steps, money, kills and
 * every attack between hero and monsters, each broken down by the hero's current level. At the end
 * of a game the record becomes comma-separated report text, which is written to a file in the
 * working directory and uploaded. The same class can also read report files back into separate
 * records, which pile up in a list kept for the whole session. CrunchData then merges all loaded
 * records into per-level figures, counts of perks, masteries and classes, a ranking of the
 * monsters that ended games, and a ranking of the games themselves. AssignGame must run before any
 * live recording method, and at least one file must be read before CrunchData.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace DungeonMans
{
    /*
     
    dungeon mans

    reporting collects

    bad function names

    start by collecting all info under a level -
    and add all records that are going to exist
    across an entire experience
     
     */

    public static class dmRecordBook
    {
        /// <summary>
        /// Set by AssignGame; its hero's current level indexes every per-level array touched by the
        /// live recording methods.
        /// </summary>
        static dmGame m_game;
        /// <summary>
        /// Filled by GenerateMessageInfo; PhoneHome writes whatever text it holds at the time, so
        /// the two must run in that order.
        /// </summary>
        public static string strReportString;
        /// <summary>
        /// Built from the player name and the local date and time when the report text is
        /// generated.
        /// </summary>
        public static string strReportSubject;
        
        /// <summary>
        /// Record of the current game; the live overloads write here, while ReadDRBFile builds a
        /// fresh record per file.
        /// </summary>
        public static dmStoredRecord theBook;

        // ONE read-in .drb for "The Score List"
        //
        // ALL analysis or game state info that needs to exist
        // in this session for > ANY state in the game - put it here
        //
        public static List<dmStoredRecord> bookCollection;

        /// <summary>
        /// Filled by CrunchData with 30 slots; only slots 0 to 19 get combat, money and percentage
        /// figures, while death counts are indexed by each game's final level.
        /// </summary>
        public static LevelAdventureRecord[] levelRecs;

        /// <summary>
        /// Perk name mapped to the number of loaded games that chose it, rebuilt on every
        /// CrunchData call.
        /// </summary>
        public static Dictionary<string, int> perksChosen;
        /// <summary>
        /// Mastery name mapped to the sum of its levels across loaded games, not to a count of
        /// games.
        /// </summary>
        public static Dictionary<string, int> masteriesChosen;
        /// <summary>
        /// Class name mapped to the number of loaded games played with it.
        /// </summary>
        public static Dictionary<string, int> classesChosen;


        /// <summary>
        /// Text of whatever ended each lost game, mapped to how many loaded games it ended; it is
        /// never cleared, so it grows with every file read.
        /// </summary>
        public static Dictionary<string, int> deadliestMonstersDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Rebuilt from deadliestMonstersDictionary by CrunchData and sorted most kills first.
        /// </summary>
        public static List<DeadliestMonstersStruct> deadliestMonsters;

        /// <summary>
        /// Creates the live record up front so recording can start as soon as a game is assigned.
        /// </summary>
        static dmRecordBook()
        {
            theBook = new dmStoredRecord();
        }

        public static void AssignGame(dmGame theGame)
        {
            m_game = theGame;
        }

        /// <summary>
        /// The hero's level must be a valid index into stepsTakenPerLevel, otherwise the array
        /// access throws.
        /// </summary>
        public static void TakeStep()
        {
            theBook.stepsTaken++;
            theBook.stepsTakenPerLevel[m_game.dungeonMans.iLevel]++;
        }
        /// <summary>
        /// A first kill adds the name with a count of 1; later kills read the count, add one and
        /// store it again, so a third kill turns 2 into 3.
        /// </summary>
        public static void RecordMonsterKill(string monsterArchetype)
        {
            int theLevel = m_game.dungeonMans.iLevel;
            int currentCount = 0;

            if (!theBook.monsterKills[theLevel].ContainsKey(monsterArchetype))
            {
                theBook.monsterKills[theLevel].Add(monsterArchetype, 1);
                return;
            }

            theBook.monsterKills[theLevel].TryGetValue(monsterArchetype, out currentCount);
            currentCount++;
            // Remove followed by Add replaces the value under the same key, because Dictionary.Add
            // throws if the key is still present.
            theBook.monsterKills[theLevel].Remove(monsterArchetype);
            theBook.monsterKills[theLevel].Add(monsterArchetype, currentCount);
        }

        /// <summary>
        /// Unlike the live overload, this sets the count to iKills instead of adding to it, so a
        /// second line for the same monster on the same level replaces the first.
        /// </summary>
        public static void RecordMonsterKill(string monsterArchetype, int iKills, int iLevel, ref dmStoredRecord rBook) // for file input
        {
            if (!rBook.monsterKills[iLevel].ContainsKey(monsterArchetype))
            {
                rBook.monsterKills[iLevel].Add(monsterArchetype, iKills);
                return;
            }

            rBook.monsterKills[iLevel].Remove(monsterArchetype);
            rBook.monsterKills[iLevel].Add(monsterArchetype, iKills);
        }

        /// <summary>
        /// idx is the level slot being filled while reading a file; the record itself is stored,
        /// not a copy of its fields.
        /// </summary>
        public static void RecordHeroAttackMonster(AttackRecord ar, int idx, ref dmStoredRecord rBook)
        {
            if (!rBook.heroAttackMonsterCollection[idx].ContainsKey(ar.monsterName))
            {
                List<AttackRecord> newRecords = new List<AttackRecord>();
                rBook.heroAttackMonsterCollection[idx].Add(ar.monsterName, newRecords);
            }
            List<AttackRecord> currentCollection;
            // TryGetValue hands back the list object held in the dictionary, so adding to it
            // changes the stored collection.
            rBook.heroAttackMonsterCollection[idx].TryGetValue(ar.monsterName, out currentCollection);
            currentCollection.Add(ar);
        }

        /// <summary>
        /// Called during play; the hero's current level picks the per-level dictionary, and a new
        /// list is created the first time a monster name is seen there.
        /// </summary>
        public static void RecordHeroAttackMonster(string monsterArchetype, 
            int iFinalAttackRoll, int iDamageRoll, int iDamageDealt, 
            bool bHit, bool bMiss, bool bBlock, bool bDodge, bool bParry, bool bCrit,
            dmSpecialPower strPower)
        {
            int theLevel = m_game.dungeonMans.iLevel;
            if (!theBook.heroAttackMonsterCollection[theLevel].ContainsKey(monsterArchetype))
            {
                List<AttackRecord> newRecords = new List<AttackRecord>();
                theBook.heroAttackMonsterCollection[theLevel].Add(monsterArchetype, newRecords);
            }
           
            AttackRecord newRecord = new AttackRecord();
            newRecord.bBlock = bBlock;
            newRecord.bDodge = bDodge;
            newRecord.bHit = bHit;
            newRecord.bMiss = bMiss;
            newRecord.bParry = bParry;
            newRecord.bCrit = bCrit;
            newRecord.iDamageDealt = iDamageDealt;
            newRecord.iDamageRoll = iDamageRoll;
            newRecord.iFinalAttackRoll = iFinalAttackRoll;
            newRecord.monsterName = monsterArchetype;
            // With no special power the field becomes empty, which leaves the last comma-separated
            // field of the report line blank.
            if (strPower != null)
                newRecord.strPowerUsed = strPower.ArchetypeName;
            else newRecord.strPowerUsed = "";
            
            List<AttackRecord> currentCollection;

            theBook.heroAttackMonsterCollection[theLevel].TryGetValue(monsterArchetype, out currentCollection);
            currentCollection.Add(newRecord);
        }

        /// <summary>
        /// Mirror of the hero-attack file overload, filling the monster-to-hero dictionaries.
        /// </summary>
        public static void RecordMonsterAttackHero(AttackRecord ar, int idx, ref dmStoredRecord rBook)
        {
            if (!rBook.monsterAttackHeroCollection[idx].ContainsKey(ar.monsterName))
            {
                List<AttackRecord> newRecords = new List<AttackRecord>();
                rBook.monsterAttackHeroCollection[idx].Add(ar.monsterName, newRecords);
            }
            List<AttackRecord> currentCollection;
            rBook.monsterAttackHeroCollection[idx].TryGetValue(ar.monsterName, out currentCollection);
            currentCollection.Add(ar);
        }


        public static void RecordMonsterAttackHero(string monsterArchetype,
            int iFinalAttackRoll, int iDamageRoll, int iDamageDealt,
            bool bHit, bool bMiss, bool bBlock, bool bDodge, bool bParry, bool bCrit,
            dmSpecialPower strPower)
        {
            // Dictionary keys cannot be null, so a nameless attacker is filed under a fixed
            // placeholder name instead.
            if (monsterArchetype == null) { monsterArchetype = "UNNAMED_MONSTAR";  }
            int theLevel = m_game.dungeonMans.iLevel;
            if (!theBook.monsterAttackHeroCollection[theLevel].ContainsKey(monsterArchetype))
            {
                List<AttackRecord> newRecords =  
                new List<AttackRecord>();
                theBook.monsterAttackHeroCollection[theLevel].Add(monsterArchetype, newRecords);
            }

            AttackRecord newRecord = new AttackRecord();
            newRecord.bBlock = bBlock;
            newRecord.bDodge = bDodge;
            newRecord.bHit = bHit;
            newRecord.bMiss = bMiss;
            newRecord.bParry = bParry;
            newRecord.bCrit = bCrit;
            newRecord.iDamageDealt = iDamageDealt;
            newRecord.iDamageRoll = iDamageRoll;
            newRecord.iFinalAttackRoll = iFinalAttackRoll;
            newRecord.monsterName = monsterArchetype;
            if (strPower != null)
                newRecord.strPowerUsed = strPower.ArchetypeName;
            else newRecord.strPowerUsed =  "";

            List<AttackRecord> currentCollection;

            theBook.monsterAttackHeroCollection[theLevel].TryGetValue(monsterArchetype, out currentCollection);
            currentCollection.Add(newRecord);
        }

        /// <summary>
        /// Adds to the game total and the current level's total; a negative amount lowers both.
        /// </summary>
        public static void AddMoney(int iMoney)
        {
            theBook.iTotalMoneyEarned += iMoney;
            theBook.iMoneyPerLevel[m_game.dungeonMans.iLevel] += iMoney;
        }

        /// <summary>
        /// Builds the report text first, because PhoneHome only writes what is already in
        /// strReportString.
        /// </summary>
        public static void ExecutePhoneHome()
        {
            GenerateMessageInfo();
            // Any exception from writing the file or uploading it is swallowed, so the caller
            // carries on whatever happens.
            try
            {
                PhoneHome();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the report body, which ReadDRBFile parses field by field in the same order, so
        /// any change here must be mirrored there.
        /// </summary>
        static void GenerateMessageInfo()
        {
            strReportSubject = "DUNGEONMANS POST GAME," + m_game.strPlayerName + "," 
                + System.DateTime.Now.ToShortDateString() + " " 
                + System.DateTime.Now.ToShortTimeString();
            strReportString = "ׂ ੇ ੲ " + theBook.stepsTaken.ToString() + ",";
            for (int i=0; i<20; i++)
                strReportString += theBook.stepsTakenPerLevel[i].ToString() + ",";
            strReportString += "\n";
            
            // The report text begins with this money line: label, total, then the 20 per-level
            // amounts, each ending in a comma; for a total of 30 earned as 10 and 20 on the first
            // two levels it reads "money, 30,10,20,0,...,0," and a newline.
            strReportString = "money, " + theBook.iTotalMoneyEarned.ToString() + ",";
            for (int i = 0; i < 20; i++)
                strReportString += theBook.iMoneyPerLevel[i].ToString() + ",";
            strReportString += "\n";


            // For each of the 20 levels, writes a header with the level index and one line per
            // attack, then the same for monster attacks, then a line per monster of the form
            // "name, count".
            for (int i=0; i<20; i++)
            {
                strReportString += "hero_attack_monster, " + (i).ToString() + "\n";
                foreach (KeyValuePair<string, List<AttackRecord>> kvp in theBook.heroAttackMonsterCollection[i])
                {
                    for (int j = 0; j < kvp.Value.Count; j++)
                    {
                        // Eleven fields in a fixed order: name, attack roll, damage roll, damage
                        // dealt, then block, crit, dodge, hit, miss and parry written as True or
                        // False, then the power name.
                        strReportString += kvp.Value[j].monsterName + ",";
                        strReportString += kvp.Value[j].iFinalAttackRoll.ToString() + ",";
                        strReportString += kvp.Value[j].iDamageRoll.ToString() + ",";
                        strReportString += kvp.Value[j].iDamageDealt.ToString() + ",";
                        strReportString += kvp.Value[j].bBlock + ",";
                        strReportString += kvp.Value[j].bCrit + ",";
                        strReportString += kvp.Value[j].bDodge + ",";
                        strReportString += kvp.Value[j].bHit + ",";
                        strReportString += kvp.Value[j].bMiss + ",";
                        strReportString += kvp.Value[j].bParry + ",";
                        strReportString += kvp.Value[j].strPowerUsed + "\n";
                    }
                }

                strReportString += "monster_attack_hero, " + (i).ToString() + "\n";
                foreach (KeyValuePair<string, List<AttackRecord>> kvp in theBook.monsterAttackHeroCollection[i])
                {
                    for (int j = 0; j < kvp.Value.Count; j++)
                    {
                        strReportString += kvp.Value[j].monsterName + ",";
                        strReportString += kvp.Value[j].iFinalAttackRoll.ToString() + ",";
                        strReportString += kvp.Value[j].iDamageRoll.ToString() + ",";
                        strReportString += kvp.Value[j].iDamageDealt.ToString() + ",";
                        strReportString += kvp.Value[j].bBlock + ",";
                        strReportString += kvp.Value[j].bCrit + ",";
                        strReportString += kvp.Value[j].bDodge + ",";
                        strReportString += kvp.Value[j].bHit + ",";
                        strReportString += kvp.Value[j].bMiss + ",";
                        strReportString += kvp.Value[j].bParry + ",";
                        strReportString += kvp.Value[j].strPowerUsed + "\n";
                    }
                }

                strReportString += "Ǵ զ ੲ \n";
                foreach (KeyValuePair<string, int> kvp in theBook.monsterKills[i])
                    strReportString += kvp.Key + ", " + kvp.Value.ToString() + "\n";

            }
            // The hero summary follows the 20 level blocks; on reading, the "Gamedata" token that
            // opens it ends the level loop.
            strReportString += GetGamedataFromHero(m_game.dungeonMans);
          }
        
        /// <summary>
        /// Produces the summary section: money, then "level N,xp M,class", the masteries as "name,
        /// level" lines, perk names, one line per filled equipment slot, the ending, then the
        /// message log.
        /// </summary>
        public static string GetGamedataFromHero(dmHero dman)
        {
            string theString = "Gamedata\n";
            theString += "money, " + theBook.iTotalMoneyEarned.ToString() + ",";
            theString += "\n\n";

            // The cast assumes the archetype stored for the hero's class is a dmCharacterClass;
            // any other type throws InvalidCastException.
            dmCharacterClass charClass = (dmCharacterClass)(m_game.GetGameSystemDataArchetype(dman.strCharacterClassArch));
            theString += "level " + dman.iLevel.ToString() + ",xp " + dman.iCurrentXP.ToString() + "," + charClass.strClassName + "\n";
            // Each header begins with a newline, leaving a blank line after the previous list, and
            // the reader uses the empty token from that blank line to stop reading the list.
            theString += "\nĕ ޕ \n";
            foreach (dmMastery mm in dman.masteries)
                theString += mm.strMasteryName + ", " + mm.iMasteryLevel.ToString() + "\n";
            theString += "\nژ қ \n";
            foreach (dmPerk p in dman.perks)
                theString += p.Name + "\n";
            theString += "\nࢥ ̻ \n";
            // Slot numbers 0 to 12 are turned into ESlot names so each line is labelled by slot.
            for (int i = 0; i < 13; i++)
                if (dman.equippedItems[i] != null)
                {
                    theString += ((ESlot)i).ToString() + ": " + dman.equippedItems[i].GetName() + " \n";
                }
            theString += "\nEnding\n";
            // A won game writes a fixed word in place of the killer information.
            if (m_game.bGameWon)
                theString += "victory";
            else
               theString += m_game.strKillerInfo;
            theString += "\nǴ զ ۖ \u0A0B \n";

            // The log is copied in order and stops at the first null entry or at the end of the
            // array, whichever comes first.
            for (int i = 0; i < m_game.logMessages.Length && m_game.logMessages[i] != null; i++)
                theString += m_game.logMessages[i].strMessage + "\n";

            return theString;
        }

        /// <summary>
        /// The file name is built from the player name and the current date and time, and it lands
        /// in the working directory.
        /// </summary>
        public static void PhoneHome()
        {
            string strFileName = "dungeonmans_report_" + m_game.strPlayerName + "_" + DateTime.Now.ToString() + ".drb";
            // Slashes, backslashes, spaces and colons become underscores so the date, time and
            // name can't form a path or a drive prefix; a player named "Sir Bob" becomes the piece
            // "sir_bob" after lowercasing.
            strFileName = strFileName.Replace('\\', '_');
            strFileName = strFileName.Replace(' ', '_');
            strFileName = strFileName.Replace('/', '_');
            strFileName = strFileName.Replace(':', '_');
            strFileName = strFileName.ToLowerInvariant();

            // FileMode.Create overwrites any file that already has this name.
            FileStream logFileStream 
                = new FileStream(strFileName, FileMode.Create);
            StreamWriter sw = new StreamWriter(logFileStream);
            // The writer is closed before the upload so all buffered text is on disk when the file
            // is sent.
            sw.Write(strReportString);
            sw.Close();
            logFileStream.Close();
            WebClient wc = new WebClient();
            // The file is sent as the body of a POST request with a binary content type.
            wc.Headers.Add("Content-Type", "binary/octet-stream");
            wc.UploadFile("http://www.feedback.example/upload_feedback.php", "POST", strFileName);

        }

        /// <summary>
        /// Collects characters until a comma or '\n', consumes that delimiter and returns the text
        /// without it; for "ab,\n" it returns "ab" and then "".
        /// </summary>
        public static string ReadTillCommaOrNewLine(StreamReader r)
        {
            char currentChar;
            string theString = "";
            // At end of stream it returns what it has, which is "" on every later call, and '\r'
            // is kept as an ordinary character.
            while (!r.EndOfStream)
            {
                int iPeek = r.Peek();
                if (iPeek == (int)',' || iPeek == (int)'\n')
                {
                    r.Read();
                    return theString;
                }
                currentChar = (char)r.Read();
                theString += currentChar;
            }
            return theString;
        }

        //
        // Read a .drb file
        // store all data
        //
        static public void ReadDRBFile(string fileName)
        {
            
            // Parse a .drb
            dmStoredRecord currentRecord = new dmStoredRecord();
            // The stream stays open until the last lines of the method, so an exception while
            // parsing leaves it open.
            FileStream logFileStream
                = new FileStream(fileName, FileMode.Open);
            StreamReader sr = new StreamReader(logFileStream);

            // money
            string nextString = ReadTillCommaOrNewLine(sr);
            // The first token is the "money" label; this one is the total, whose leading space
            // int.Parse accepts.
            nextString = ReadTillCommaOrNewLine(sr);
            currentRecord.iTotalMoneyEarned = int.Parse(nextString);
            // Exactly 20 per-level amounts follow, matching the writer's loop.
            for (int i=0; i <20; i++)
            {
                nextString = ReadTillCommaOrNewLine(sr);
                currentRecord.iMoneyPerLevel[i] = int.Parse(nextString);
            }

            // Uses up the empty token between the last comma and the newline.
            nextString = ReadTillCommaOrNewLine(sr);

            // HERO & MONSTER ATTACKS
            // for recording what happened in combats on each level
            //
            for (int i = 0; i < 20; )
            {

                // nextString carries one token of lookahead between passes; each attack row starts
                // with the monster name already read into it.
                bool bFoundNextLevel = false;
                bool bHeroAttacking = true;
                while (!bFoundNextLevel)
                {
                    if (nextString != "hero_attack_monster")
                        nextString = ReadTillCommaOrNewLine(sr);
                    // After a section header the level index is skipped and the next token becomes
                    // the first row's name.
                    if (nextString == "hero_attack_monster")
                    {
                        nextString = ReadTillCommaOrNewLine(sr);
                        bHeroAttacking = true;
                        nextString = ReadTillCommaOrNewLine(sr);
                    }
                    if (bHeroAttacking)
                    {
                        if (nextString == "monster_attack_hero")
                        {
                            nextString = ReadTillCommaOrNewLine(sr);
                            bHeroAttacking = false;
                            nextString = ReadTillCommaOrNewLine(sr);
                        }

                    }
                    // The attack loop ends only when "kills" turns up after the switch to monster
                    // rows; while reading hero rows, "kills" would be read as a monster name.
                    if (!bHeroAttacking && nextString == "kills")
                    {
                        bFoundNextLevel = true;
                    }
                    else
                    {
                        // Reads the ten fields that follow the name in the writer's order; the
                        // power name ends at the newline.
                        AttackRecord currentRecord2 = new AttackRecord();
                        currentRecord2.monsterName = nextString;
                        currentRecord2.iFinalAttackRoll = int.Parse(ReadTillCommaOrNewLine(sr));
                        currentRecord2.iDamageRoll = int.Parse(ReadTillCommaOrNewLine(sr));
                        currentRecord2.iDamageDealt = int.Parse(ReadTillCommaOrNewLine(sr));
                        currentRecord2.bBlock = dmUtilities.ParseBoolean(ReadTillCommaOrNewLine(sr));
                        currentRecord2.bCrit = dmUtilities.ParseBoolean(ReadTillCommaOrNewLine(sr));
                        currentRecord2.bDodge = dmUtilities.ParseBoolean(ReadTillCommaOrNewLine(sr));
                        currentRecord2.bHit = dmUtilities.ParseBoolean(ReadTillCommaOrNewLine(sr));
                        currentRecord2.bMiss = dmUtilities.ParseBoolean(ReadTillCommaOrNewLine(sr));
                        currentRecord2.bParry = dmUtilities.ParseBoolean(ReadTillCommaOrNewLine(sr));
                        currentRecord2.strPowerUsed = ReadTillCommaOrNewLine(sr);

                        if (bHeroAttacking == true)
                        {
                            RecordHeroAttackMonster(currentRecord2, i, ref currentRecord);
                        }
                        else
                        {
                            RecordMonsterAttackHero(currentRecord2, i, ref currentRecord);
                        }
                    }
                }
                // get ready for the next level
                while (nextString != "hero_attack_monster")
                {
                    nextString = ReadTillCommaOrNewLine(sr);
                    if (nextString == "hero_attack_monster")
                    {
                        i++;
                    }
                    else
                    {
                        if (nextString == "Gamedata")
                        {
                            i = 20;
                            break;
                        }


                        string monsterName = nextString;
                        int iKills = int.Parse(ReadTillCommaOrNewLine(sr));

                        RecordMonsterKill(monsterName, iKills, i, ref currentRecord);
                    }
                }



            }

            // Ending

            nextString = ReadTillCommaOrNewLine(sr);
            // Strips the label so "level 7" parses as 7; the XP token gets the same treatment, so
            // "xp 1500" gives 1500.
            nextString = nextString.Replace("level ", "");

            currentRecord.iFinalLevel = int.Parse(nextString);
            nextString = ReadTillCommaOrNewLine(sr);
            nextString = nextString.Replace("xp ", "");

            currentRecord.iFinalXPTotal = int.Parse(nextString);
            // The class name runs to the end of the line.
            currentRecord.strClass = ReadTillCommaOrNewLine(sr);

            // Skips tokens until the mastery header text is matched exactly.
            do
            {
                string s = ReadTillCommaOrNewLine(sr);
                if (s == "ĕ ޕ ")
                    break;
            } while (true);
            nextString = ReadTillCommaOrNewLine(sr);

            // Mastery name and level pairs, stopped by the empty token from the blank line; a
            // repeated name makes Dictionary.Add throw.
            while (nextString != "")
            {
                int a = int.Parse(ReadTillCommaOrNewLine(sr));
                currentRecord.masteryPoints.Add(nextString, a);
                nextString = ReadTillCommaOrNewLine(sr);
            }
            // Skips ahead to the perk header, then reads one perk name per line until a blank
            // line.
            do
            {
                string s = ReadTillCommaOrNewLine(sr);
                if (s == "ژ қ ")
                    break;
            } while (true);

            nextString = ReadTillCommaOrNewLine(sr);

            while (nextString != "")
            {
                currentRecord.perksSelected.Add(nextString);
                nextString = ReadTillCommaOrNewLine(sr);
            }

            // get ending
            bool bEOF = false;
            // Scans for "Ending"; if the stream runs out first, the record keeps no ending, no
            // victory and no killer.
            while ((nextString = ReadTillCommaOrNewLine(sr)) != "Ending")
            {
                if (sr.EndOfStream)
                {
                    bEOF = true;
                    break;
                }
            }

            if (!bEOF)
            {
                currentRecord.strMonsterThatKilledYou = ReadTillCommaOrNewLine(sr);
                // The token is compared with a fixed marker; a match marks the game as won, and
                // anything else is counted as what ended it.
                if (currentRecord.strMonsterThatKilledYou == "ࠏ Ȃ ")
                {
                    currentRecord.bVictory = true;
                }
                else
                {
                    int iKills = 0;
                    // The deadliest-monster tally is shared across every file read in the session.
                    // A file whose game was won adds nothing to it.
                    if (deadliestMonstersDictionary == null)
                    {
                        deadliestMonstersDictionary = new Dictionary<string, int>();
                    }
                    if ( deadliestMonstersDictionary.ContainsKey(currentRecord.strMonsterThatKilledYou))
                    {
                        deadliestMonstersDictionary.TryGetValue(currentRecord.strMonsterThatKilledYou, out iKills);
                        deadliestMonstersDictionary.Remove(currentRecord.strMonsterThatKilledYou);
                    }  
                    // Increments by one the count of games this killer ended; the first time a
                    // killer is seen, it is stored with a count of 1.
                    deadliestMonstersDictionary.Add(currentRecord.strMonsterThatKilledYou, ++iKills);
                }
            }

            // The player name is rebuilt from the file name by splitting on underscores and
            // hyphens.
            char[] parseChars = { '_', '-' };
            string[] words = fileName.Split(parseChars);
            // The last seven pieces are left out; for a name of twelve pieces, pieces 3 and 4 are
            // joined with spaces.
            int last = words.Length - 7;
            currentRecord.strPlayerName = null;
            for (int i = 3; i < last; i++)
            {
                currentRecord.strPlayerName += words[i] + " ";
            }
            // If that range was empty, the loop tries again with the upper bound included, and as
            // a last resort uses piece 2 alone.
            if (currentRecord.strPlayerName == null)
            {
                for (int i = 3; i <= last; i++)
                {
                    currentRecord.strPlayerName += words[i] + " ";
                }
                if (currentRecord.strPlayerName == null)
                {
                    currentRecord.strPlayerName = words[2];
                }
            }
            currentRecord.strPlayerName = currentRecord.strPlayerName.Trim();
            if (bookCollection == null)
            {
                bookCollection = new List<dmStoredRecord>();
            }
            // Every file read adds a record, so reading the same file twice counts that game
            // twice.
            bookCollection.Add(currentRecord);

            // Close Streams
            sr.Close();
            logFileStream.Close();
        }

        /// <summary>
        /// crunchdata
        /// </summary>
        public static void CrunchData()
        {
            // Each call replaces the per-level records and the three choice counts, so results
            // reflect only the games loaded so far.
            levelRecs = new LevelAdventureRecord[30];
            perksChosen = new Dictionary<string, int>();
            masteriesChosen = new Dictionary<string, int>();
            classesChosen = new Dictionary<string, int>();
            // Counts, per level, the games that earned any money there, so the money figure is an
            // average over those games only.
            int[] divisor = new int[20];
            // gathers all info from every game into 20 records
            // for per level analysis
            foreach (dmStoredRecord dmr in bookCollection)
            {
                for (int i = 0; i < 20; i++)
                {
                    foreach (KeyValuePair<string, List<AttackRecord>> kvp in dmr.heroAttackMonsterCollection[i])
                    {
                        for (int j = 0; j < kvp.Value.Count; j++)
                        {
                            levelRecs[i].iOutgoingAttacks++;
                            levelRecs[i].iOutgoingHit += (kvp.Value[j].bHit ? 1 : 0);
                            levelRecs[i].iTotalOutgoingDamage += kvp.Value[j].iDamageDealt;
                        }
                    }

                foreach (KeyValuePair<string, List<AttackRecord>> kvp in dmr.monsterAttackHeroCollection[i])
                    {
                        for (int j = 0; j < kvp.Value.Count; j++)
                        {
                            levelRecs[i].iIncomingAttacks++;
                            levelRecs[i].iIncomingHits += (kvp.Value[j].bHit ? 1 : 0);
                            levelRecs[i].iTotalIncomingDamage += kvp.Value[j].iDamageDealt;
                        }
                    }

                    levelRecs[i].iMoneyGainedThisLevel += dmr.iMoneyPerLevel[i];
                    if (dmr.iMoneyPerLevel[i] > 0)
                        divisor[i]++;

                }
                // Every game, won or lost, adds a death at its final level, which must be below
                // 30.
                levelRecs[dmr.iFinalLevel].iNumDeathsThisLevel++;


                foreach (string s in dmr.perksSelected)
                {
                    int theValue = 0;
                    if (perksChosen.ContainsKey(s))
                    {
                        perksChosen.TryGetValue(s, out theValue);
                        perksChosen.Remove(s);
                    }
                    theValue++;
                    perksChosen.Add(s, theValue);
                }
                // Sums mastery levels, so two games holding the same mastery at 3 and 2 give 5.
                foreach (KeyValuePair<string, int> kvp in dmr.masteryPoints)
                {
                    int theValue = 0;
                    if (masteriesChosen.ContainsKey(kvp.Key))
                    {
                        masteriesChosen.TryGetValue(kvp.Key, out theValue);
                        masteriesChosen.Remove(kvp.Key);
                    }
                    theValue += kvp.Value;
                    masteriesChosen.Add(kvp.Key, theValue);
                }

                    int iValue = 0;
                if (classesChosen.ContainsKey(dmr.strClass))
                {
                    classesChosen.TryGetValue(dmr.strClass, out iValue);
                    classesChosen.Remove(dmr.strClass);
                }
                iValue++;
                classesChosen.Add(dmr.strClass, iValue);

            }
            // This reads deadliestMonstersDictionary, which stays empty when every loaded game was
            // won.
            deadliestMonsters = new List<DeadliestMonstersStruct>();
            foreach (KeyValuePair<string, int> kvp in deadliestMonstersDictionary)
            {
                DeadliestMonstersStruct s = new DeadliestMonstersStruct();
                s.strMonsterName = kvp.Key;
                s.iNumKills = kvp.Value;
                deadliestMonsters.Add(s);
            }

            // Most kills first; ties keep no particular order, because List.Sort is not stable.
            deadliestMonsters.Sort(SortDeadliestMonsters);

            // Ranks the session's games by SortGamesByScore, best first.
            bookCollection.Sort(SortGamesByScore);

            for (int i = 0; i < 20; i++)
            {
                // Float division, so a level with no attacks gets NaN instead of throwing; 15 hits
                // from 20 attacks gives 75 after scaling.
                levelRecs[i].fOutgoingPercentHit = ((float)levelRecs[i].iOutgoingHit)
                    / ((float)(levelRecs[i].iOutgoingAttacks));
                levelRecs[i].fIncomingPercentHit = ((float)levelRecs[i].iIncomingHits)
                    / ((float)(levelRecs[i].iIncomingAttacks));

                levelRecs[i].fOutgoingPercentHit *= 100.0f;
                levelRecs[i].fIncomingPercentHit *= 100.0f;

                // Damage is averaged over hits, not attacks: 60 damage over 15 hits gives 4.
                levelRecs[i].fDamagePerOutgoingHit = ((float)levelRecs[i].iTotalOutgoingDamage)
                    / ((float)levelRecs[i].iOutgoingHit);
                levelRecs[i].fDamagePerIncomingHit = ((float)levelRecs[i].iTotalIncomingDamage)
                    / ((float)levelRecs[i].iIncomingHits);

                // Share of all loaded games that ended on this level: 2 out of 8 gives 25.
                levelRecs[i].fPercentWhoDieHere = (float)levelRecs[i].iNumDeathsThisLevel
                    / (float)bookCollection.Count;


                levelRecs[i].fPercentWhoDieHere *= 100.0f;

                // Money becomes an integer average over earning games: 100, 0 and 50 on one level
                // give 150 / 2 = 75.
                if (divisor[i] > 0)
                {
                    levelRecs[i].iMoneyGainedThisLevel /= (divisor[i]);
                }
            }
        }

        //  For sorting deadliest monsters
        public static int SortDeadliestMonsters(DeadliestMonstersStruct x, DeadliestMonstersStruct y)
        {
            // Orders by kill count, descending, for List.Sort.
            if (x.iNumKills > y.iNumKills)
            {
                return -1;
            }
            if (y.iNumKills > x.iNumKills)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Wins come first, then higher final XP, then more money; games equal on all three compare
        /// as 0.
        /// </summary>
        public static int SortGamesByScore(dmStoredRecord x, dmStoredRecord y)
        {
            if (x.bVictory && !y.bVictory)
            {
                return -1;
            }
            if (y.bVictory && !x.bVictory)
            {
                return 1;
            }
            if (x.iFinalXPTotal > y.iFinalXPTotal)
            {
                return -1;
            }
            if (y.iFinalXPTotal > x.iFinalXPTotal)
            {
                return 1;
            }
            if (x.iTotalMoneyEarned > y.iTotalMoneyEarned)
            {
                return -1;
            }
            if (y.iTotalMoneyEarned > x.iTotalMoneyEarned)
            {
                return 1;
            }
            return 0;
        }
    }
}
