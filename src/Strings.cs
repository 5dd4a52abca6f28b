using System;
using System.Collections.Generic;
using System.IO;

namespace DungeonMans
{
    /// <summary>
    /// Text look-up by key from Content/Strings/strings.txt ("key=text" lines, read on first use).
    /// A key missing from the table comes back as itself.
    /// </summary>
    public static class Strings
    {
        const string kStringsFile = "Content/Strings/strings.txt";
        static Dictionary<string, string> table;

        public static string Get(string strKey)
        {
            if (table == null)
            {
                table = new Dictionary<string, string>();
                foreach (string strLine in File.ReadAllLines(kStringsFile))
                {
                    int iSplit = strLine.IndexOf('=');
                    if (iSplit > 0 && !strLine.StartsWith("#"))
                    {
                        table[strLine.Substring(0, iSplit)] = strLine.Substring(iSplit + 1);
                    }
                }
            }

            string strText;
            return table.TryGetValue(strKey, out strText) ? strText : strKey;
        }
    }
}
