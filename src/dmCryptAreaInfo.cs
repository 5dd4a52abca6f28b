/*
 * Holds one crypt area template as a char array. The code of its first character is a four-bit
 * exit mask (N=1, E=2, S=4, W=8), and the remaining characters are tiles. The crypt level picks
 * templates through MatchesConditions.
 */
using System;

namespace DungeonMans
{
    public class dmCryptAreaInfo
    {
        protected int zoneAreaLink; //NESW ordering of possible links. 1 means connect, 0 means no connect
        public char[] areaData;

        public int GetAreaLinkFlags()
        {
            return zoneAreaLink;
        }

        /// <summary>
        /// True when every bit of mustHave is set and no bit of cantHave is. For example, flags 0x5
        /// with mustHave 0x1 and cantHave 0x2 pass, but cantHave 0x4 fails.
        /// </summary>
        public bool MatchesConditions(int mustHave, int cantHave)
        {
            if ((zoneAreaLink & mustHave) != mustHave)
                return false;

            if ((zoneAreaLink & cantHave) != 0)
                return false;

            return true;
        }

        public virtual void ParseAreaData(char[] data)
        {
            areaData = data;
            zoneAreaLink = (int)areaData[0];
        }

        /// <summary>
        /// Returns the masked bit rather than 0 or 1, so an open east side yields 2.
        /// </summary>
        public int GetAreaLinkStatus(CompassDirection cd)
        {
            switch (cd)
            {
                case CompassDirection.CD_N: return (zoneAreaLink & 0x01);
                case CompassDirection.CD_E: return (zoneAreaLink & 0x02);
                case CompassDirection.CD_S: return (zoneAreaLink & 0x04);
                case CompassDirection.CD_W: return (zoneAreaLink & 0x08);
                default: throw new Exception("Can't pass a direction into AreaLinkStatus that isn't N,E,S or W.");
            }
        }

        public char[] GetTileData()
        {
            return areaData;
        }
    }
}
