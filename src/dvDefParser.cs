/*
 * Reads text data files into game data. Definition files become a dictionary of dvDefInfo entries,
 * and fixed-width character grids become room, roadblock, town, tower, building and crypt layout
 * objects. Definition text is either read directly or, for .dmf files, first decoded by the game's
 * defCompiler. GetNextToken splits it into whitespace-separated or quoted tokens, and ReadEntity
 * turns each entitydef block into key/value pairs and nested entities. The grid readers drop
 * carriage returns and line feeds and copy the remaining characters into a buffer that the layout
 * type's ParseAreaData interprets. Several of them add their results straight to lists on
 * dmUtilities.theGame instead of returning them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// To parse the DefParserTest file, I want to use the very easy XML file reader.
    /// Unfortunately, File class requires the file to be in a different location, which it won't be
    /// due to me using Content.Load. so I'll have to do some home made file reading.
    /// </summary>

    public class dvDefParser
    {
        const char QUOTE_MARK = '\"';
        const char CARRIAGE_RETURN = '\r';
        const char TAB = '\t';
        const char NEW_LINE = '\n';

        /// <summary>
        /// Written only by CheckTokenForComments; it keeps whatever state the last call left it in.
        /// </summary>
        ENUM_COMMENT_FLAG commentState;

        enum ENUM_PARSER_STATES
        {
            STATE_NULL = 0,
            STATE_ENTITY = 1,
            STATE_DATA = 2,
        };
        enum ENUM_COMMENT_FLAG
        {
            FLAG_NO_COMMENT = 0,
            FLAG_BEGIN_LINECOMMENT = 1,
            FLAG_END_LINECOMMENT = 2,
            FLAG_BEGIN_BLOCKCOMMENT = 3,
            FLAG_END_BLOCKCOMMENT = 4,
        };

        public void WriteAFile(string strFilename, ref Dictionary<string, dvDefInfo> entityDefs)
        {
            using (StreamWriter file = File.CreateText(strFilename))
            {
            }
            
        }
        public void ReadAFile(string strFilename, ref Dictionary<string, dvDefInfo> entityDefs)
        {
            string defstring;
            // Both branches end in ParseDefString; only the way the text is obtained differs.
            if (strFilename.EndsWith(".dmf"))
            {
                //if it's a .dmf file skip ahead here
                defstring = dmUtilities.theGame.defCompiler.GetDecodedStringFromFile(strFilename);

                ParseDefString(defstring, ref entityDefs);
                return;
            }
            StreamReader fileRead = new StreamReader(strFilename);
            defstring = fileRead.ReadToEnd();
            fileRead.Close();

            ParseDefString(defstring, ref entityDefs);
        }

        /// <summary>
        /// Expects comma-separated text: width, then height, then the grid characters. For width 3
        /// and height 2, the grid must supply 6 characters, not counting line breaks.
        /// </summary>
        public void ParseBakedRoomFile(string strFileName, bool bIsSpecialRoom)
        {
            StreamReader fileRead = new StreamReader(strFileName);
            string defstring = fileRead.ReadToEnd();
            fileRead.Close();

            int x = 0;
            char[] singleLineToken = {','};

            //parse the string line by line
            string[] sLines = defstring.Split(singleLineToken);

            dmBakedRoomInfo bakedRoom = new dmBakedRoomInfo();
            bakedRoom.iRoomWide = dmUtilities.GetIntValue(sLines[0]);
            bakedRoom.iRoomTall = dmUtilities.GetIntValue(sLines[1]);

            int iTotalSpace = bakedRoom.iRoomWide * bakedRoom.iRoomTall;
            bakedRoom.areaData = new char[iTotalSpace];

            int j = 0;
            while(j < iTotalSpace)
            {
                // Line breaks inside the grid are skipped, so the room can be written one row per
                // line in the file.
                while (x < sLines[2].Length && (sLines[2][x] == CARRIAGE_RETURN || sLines[2][x] == NEW_LINE))
                    x++;
                bakedRoom.areaData[j] = sLines[2][x];

                j++;
                x++;
            }
            if (j != iTotalSpace)
                throw new Exception("loaded " + strFileName + ", read " + j + " tiles but there should be " + iTotalSpace);

            bakedRoom.BuildBorderLocations();
            if (bIsSpecialRoom)
            {
                // The room name is the third slash-separated path segment without its last four
                // characters; rooms/special/vault.txt gives vault.
                string[] sPath = strFileName.Split('/');
                string roomName = sPath[2];
                roomName = roomName.Substring(0, roomName.Length - 4);
                bakedRoom.strRoomName = roomName;
            }
            
            // Special rooms and ordinary rooms go to separate lists on the game.
            if (bIsSpecialRoom)
                dmUtilities.theGame.specialPreBakedRooms.Add(bakedRoom);
            else
                dmUtilities.theGame.preBakedRooms.Add(bakedRoom);
        }

        /// <summary>
        /// Copies every non-newline character of the file, in order, into a 280-slot buffer; slots
        /// past the end of the content stay as the null character.
        /// </summary>
        public dmRoadblockLayoutInfo ParseRoadblockLayoutInfoFile(string strFileName)
        {
            StreamReader fileRead = new StreamReader(strFileName);
            string strFile = fileRead.ReadToEnd();

            int x = 0;
            bool flag_doneParsing = false;

            dmRoadblockLayoutInfo roadblock = new dmRoadblockLayoutInfo();

            int i = 0;
            char[] areaData = new char[280];

            while (!flag_doneParsing)
            {
                //skip carriage returns
                while (x < strFile.Length && (strFile[x] == CARRIAGE_RETURN || strFile[x] == NEW_LINE))
                    x++;

                // Reaching the end of the text is the only way out of the loop.
                if (x >= strFile.Length)
                {
                    flag_doneParsing = true;
                    break;
                }

                areaData[i] = strFile[x];
                x++;
                i++;
            }

            fileRead.Close();

            roadblock.ParseAreaData(areaData);
            return roadblock;
        }

        /// <summary>
        /// Reads like the roadblock file but into a 1600-slot buffer.
        /// </summary>
        public dmTownLayoutInfo ParseTownLayoutInfoFile(string strFileName)
        {
            StreamReader fileRead = new StreamReader(strFileName);
            string strFile = fileRead.ReadToEnd();

            int x = 0;
            bool flag_doneParsing = false;

            dmTownLayoutInfo roadblock = new dmTownLayoutInfo();

            int i = 0;
            char[] areaData = new char[1600];

            while (!flag_doneParsing)
            {
                //skip carriage returns
                while (x < strFile.Length && (strFile[x] == CARRIAGE_RETURN || strFile[x] == NEW_LINE))
                    x++;

                if (x >= strFile.Length)
                {
                    flag_doneParsing = true;
                    break;
                }

                areaData[i] = strFile[x];
                x++;
                i++;
            }

            fileRead.Close();

            roadblock.ParseAreaData(areaData);
            return roadblock;
        }

        /// <summary>
        /// Reads like the town layout file but hands the buffer to dmTowerLayoutInfo.
        /// </summary>
        public dmTowerLayoutInfo ParseTowerLayoutInfoFile(string strFileName)
        {
            StreamReader fileRead = new StreamReader(strFileName);
            string strFile = fileRead.ReadToEnd();

            int x = 0;
            bool flag_doneParsing = false;

            dmTowerLayoutInfo towerLayoutInfo = new dmTowerLayoutInfo();

            int i = 0;
            char[] areaData = new char[1600];

            while (!flag_doneParsing)
            {
                //skip carriage returns
                while (x < strFile.Length && (strFile[x] == CARRIAGE_RETURN || strFile[x] == NEW_LINE))
                    x++;

                if (x >= strFile.Length)
                {
                    flag_doneParsing = true;
                    break;
                }

                areaData[i] = strFile[x];
                x++;
                i++;
            }
            fileRead.Close();

            towerLayoutInfo.ParseAreaData(areaData);
            return towerLayoutInfo;
        }

        /// <summary>
        /// The file holds building records back to back. Each pass parses one record starting at x
        /// and then steps x forward a fixed 177 characters, so every record must span exactly 177
        /// characters including its line breaks.
        /// </summary>
        public void ParseTownBuildingInfoFile(string strFileName)
        {
            StreamReader fileRead = new StreamReader(strFileName);
            string strFile = fileRead.ReadToEnd();

            int x = 0;
            bool flag_doneParsing = false;

            while (!flag_doneParsing)
            {
                //skip carriage returns
                while (x < strFile.Length && (strFile[x] == CARRIAGE_RETURN || strFile[x] == NEW_LINE))
                    x++;

                if (x >= strFile.Length)
                {
                    flag_doneParsing = true;
                    break;
                }

                dmTownBuildingInfo buildingLayout = ParseTownBuildingInfo(strFile, x);
                dmUtilities.theGame.buildingLayouts.Add(buildingLayout);

                x += 177;
            }

            fileRead.Close();
        }
        
        /// <summary>
        /// Crypt records are handled like building records, but each spans 69 characters.
        /// </summary>
        public void ParseCryptInfoFile(string strFileName)
        {
            StreamReader fileRead = new StreamReader(strFileName);
            string strFile = fileRead.ReadToEnd();
            int x = 0;
            bool flag_doneParsing = false;

            while (!flag_doneParsing)
            {
                //skip carriage returns
                while (x < strFile.Length && (strFile[x] == CARRIAGE_RETURN || strFile[x] == NEW_LINE))
                    x++;

                if (x >= strFile.Length)
                {
                    flag_doneParsing = true;
                    break;
                }

                dmUtilities.theGame.cryptAreaBlocks.Add(ParseCryptInfo(strFile, x));
                x += 69;
            }

            fileRead.Close();
        }

        /// <summary>
        /// The first four characters are binary digits, least significant first, packed into one
        /// value in areaData[0]; the grid characters fill the slots after it.
        /// </summary>
        public dmCryptAreaInfo ParseCryptInfo(string strFile, int iStartIndex)
        {
            dmCryptAreaInfo cryptInfo = new dmCryptAreaInfo();
            char[] areaData = new char[50];

            // Subtracting 48 turns the digit characters '0' and '1' into 0 and 1. Example: "1011"
            // gives 1 | 0*2 | 1*4 | 1*8 = 13.
            int i = (int)strFile[iStartIndex] - 48;
            i |= (int)((ushort)(strFile[1 + iStartIndex] - 48) * 2);
            i |= (int)((ushort)(strFile[2 + iStartIndex] - 48) * 4);
            i |= (int)((ushort)(strFile[3 + iStartIndex] - 48) * 8);
            areaData[0] = (char)i;

            // Copying starts at offset 4, right after the digits, and stops at offset 69 or at the
            // end of the text, skipping line breaks.
            int iDst = 1;
            int iStopIndex = iStartIndex + 69; //parsed strings are 69 entries long
            for (int x = iStartIndex + 4; x < iStopIndex && x < strFile.Length; x++)
            {
                if (strFile[x] != NEW_LINE && strFile[x] != CARRIAGE_RETURN)
                {
                    areaData[iDst] = strFile[x];
                    iDst++;
                }
            }

            cryptInfo.ParseAreaData(areaData);
            return cryptInfo;
        }

        /// <summary>
        /// Works like ParseCryptInfo: four least-significant-first digits are packed into
        /// areaData[0], then the grid characters from offset 4 up to offset 177, minus line breaks,
        /// fill a 146-slot buffer.
        /// </summary>
        public dmTownBuildingInfo ParseTownBuildingInfo(string strFile, int iStartIndex)
        {
            dmTownBuildingInfo townInfo = new dmTownBuildingInfo();

            int i = (int)strFile[iStartIndex] - 48;
            i |= (int)((ushort)(strFile[1 + iStartIndex] - 48) * 2);
            i |= (int)((ushort)(strFile[2 + iStartIndex] - 48) * 4);
            i |= (int)((ushort)(strFile[3 + iStartIndex] - 48) * 8);
            char chBuildingType = strFile[(6 + iStartIndex)];

            int iStopIndex = iStartIndex + 177; //parsed strings are 177 entries long
            int iLength = 146;
            char[] areaData = new char[iLength];

            areaData[0] = (char)i;
            int iDst = 1;
            for (int x = iStartIndex + 4; x < iStopIndex && x < strFile.Length; x++)
            {
                if (strFile[x] != NEW_LINE && strFile[x] != CARRIAGE_RETURN)
                {
                    areaData[iDst] = strFile[x];
                    iDst++;
                }
            }

            townInfo.ParseAreaData(areaData);
            return townInfo;
        }

        /// <summary>
        /// Walks the text token by token. Only an entitydef token, compared case-insensitively,
        /// starts an entity; any other top-level token is passed over.
        /// </summary>
        public void ParseDefString(string defstring, ref Dictionary<string, dvDefInfo> entityDefs)
        {
            int strSize = defstring.Length;

            string sToken = "";
            char tokenBorderChar = ' ';
            StringReader sr = new StringReader(defstring);

            tokenBorderChar = ' ';
            while (GetNextToken(sr, tokenBorderChar, out sToken))
            {
                sToken = sToken.ToLowerInvariant();
                switch (sToken)
                {
                    case "entitydef":
                        dvDefInfo def = ReadEntity(sr);
                        try
                        {
                            // Dictionary.Add throws on a duplicate name, so the catch replaces the
                            // earlier entry and the last definition with a given name wins. When
                            // def is null, the exception from reading its name is also caught, and
                            // nothing is added.
                            entityDefs.Add(def.entityName, def);
                        }
                        catch
                        {
                            //item already in the list, just keep overwriting it
                            if (def != null)
                            {
                                entityDefs.Remove(def.entityName);
                                entityDefs.Add(def.entityName, def);
                                def.WriteToConsole();
                            }
                        }
                        break;
                }
            }

        }
        
        /// <summary>
        /// Top-level form: the entity's name is read from the text.
        /// </summary>
        dvDefInfo ReadEntity(StringReader sRead)
        {
            return ReadEntity(sRead, null);
        }

        /// <summary>
        /// Reads key/value pairs until a closing brace. Example: entitydef sword { damage 5 } gives
        /// the name sword, discards the opening brace, stores damage = 5 and returns at }. A key
        /// followed by { is read recursively as a sub entity named after that key.
        /// </summary>
        dvDefInfo ReadEntity(StringReader sRead, string entityName)
        {
            string sToken = "";
            string sKey = "";
            string sValue = "";
            char tokenBorderChar = ' ';
            dvDefInfo newInfo = new dvDefInfo();

            tokenBorderChar = ' ';

            // For a sub entity, the caller has already read the name and the opening brace.
            if (entityName != null)
                newInfo.entityName = entityName;
            else
            {
                if (GetNextToken(sRead, tokenBorderChar, out sToken))
                {
                    bool bOpenBracket = sToken == "(";
                    //Entity must be followed by a bracket
                    newInfo.entityName = sToken;
                }
                else
                    return null;

                // if it's the end of the file, exit out of the goto loop
                if (!GetNextToken(sRead, tokenBorderChar, out sToken))
                    return newInfo;
            }

            // By here the opening brace has been consumed, either by the discard above or by the
            // caller. Braces need whitespace around them, since sword{ comes back as one token.
            while (true)
            {
                if (GetNextToken(sRead, tokenBorderChar, out sToken))
                {
                    if (sToken == "}")
                        return newInfo;
                    StoreToken(ref sKey, sToken);
                }
                else
                {
                    // At the end of the input, the partial token left by GetNextToken becomes the
                    // key, but no value is stored for it.
                    StoreToken(ref sKey, sToken);
                    
                    //if we just fail to find the next token
                    return newInfo;
                }
                
                if (!GetNextToken(sRead, tokenBorderChar, out sToken))
                    break;

                // A } in value position is dropped along with the pending key. Reading goes on
                // with the next key rather than ending the entity.
                if (sToken == "}")
                    continue;
                if (sToken == "{")
                {
                    //assume it's a sub entity
                    //we pass the string we already read in
                    newInfo.SetEntity(ReadEntity(sRead, sKey));
                }
                else
                {
                    sValue = sToken;
                    newInfo.SetKey(sKey, sValue);
                }
            }

            //must be an error of some sorts - didn't find a curly bracket right odd
            if (StoreToken(ref sValue, sToken))
                newInfo.SetKey(sKey, sValue);

            return newInfo;
        }

        /// <summary>
        /// Stores only non-empty tokens and reports whether it did.
        /// </summary>
        bool StoreToken(ref string strValue, string strToken)
        {
            if (strToken.Length > 0)
            {
                strValue = strToken;
                return true;
            }
            return false;
        }

        void ShowToken(string strToken)
        {
            int iLength = strToken.Length;
        }

        /// <summary>
        /// Returns the next token ended by chGoalChar, counting carriage returns, tabs and line
        /// feeds as spaces and skipping leading spaces. A quote switches this call into quote mode,
        /// where whitespace is kept and the next quote ends the token. So "two words" comes back as
        /// one token, and "" as an empty one that still returns true. Returns false at the end of
        /// the text, leaving any partial token in strToken.
        /// </summary>
        bool GetNextToken(StringReader sRead, char chGoalChar, out string strToken)
        {
            int readA = 0;
            strToken = "";

            while (true)
            {
                readA = sRead.Read();
                char currentChar;
                //-1 is null, return false to signify the file is done;
                if (readA == -1)
                    return false;
                currentChar = (char)readA;

                //handle newlines
                if (currentChar == CARRIAGE_RETURN || currentChar == TAB || currentChar == NEW_LINE)
                {
                    //if the end char ain't a space, don't treat a newline as a space
                    //necessary for strings
                    if (chGoalChar != QUOTE_MARK)
                        currentChar = ' ';
                }

                if (currentChar == chGoalChar)
                {
                    //if we've hit the goal char, return IF we've stored something
                    if (strToken.Length > 0)
                        return true;

                    //if we're looking for a string
                    if (chGoalChar == QUOTE_MARK)
                        return true;

                    //if we're looking for a space, and our token is empty, keep looking
                    continue;
                }

                if (currentChar == QUOTE_MARK)
                {
                    //we trip the startchar, so keep looking, but change the rules for ending
                    if (chGoalChar == QUOTE_MARK)
                        return true;
                    else
                        chGoalChar = QUOTE_MARK;
                    continue;
                }
                
                //store each read character
                strToken += currentChar;
            }
        }

        bool CheckTokenForComments(ref string sToken)
        {
            //we're not in comment mode at the moment
            //we could be checking for a comment now
            if (commentState == ENUM_COMMENT_FLAG.FLAG_NO_COMMENT)
            {
                if (sToken.StartsWith("//"))
                {
                    commentState = ENUM_COMMENT_FLAG.FLAG_BEGIN_LINECOMMENT;
                    return true;
                }
                if (sToken.StartsWith("/*"))
                {
                    commentState = ENUM_COMMENT_FLAG.FLAG_BEGIN_BLOCKCOMMENT;
                    return true;
                }
            }
            if (commentState == ENUM_COMMENT_FLAG.FLAG_BEGIN_BLOCKCOMMENT)
            {
                if (sToken.Contains("*/"))
                {
                    string[] sSplit = { "/*" };
                }
            }
            return false;
        }
    }
}
