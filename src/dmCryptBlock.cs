/*
 * Tracks one cell of the crypt grid: its chosen template, its corner position, and three exit
 * masks. Each side's bit moves from unused to opened or blocked as neighbours are built.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmCryptBlock
    {
        public dmCryptAreaInfo areaInfo;

        public int unusedExits;
        public int blockedExits;
        public int openedExits;

        public LocValue nwCorner;

        public int iBlockID;
        public bool bAwake;
        public bool bClaimedAndUnchangeable;

        public dmCryptBlock(int id, LocValue corner)
        {
            areaInfo = null;

            unusedExits = 0xF;
            blockedExits = 0;
            openedExits = 0;

            nwCorner = corner;
            iBlockID = id;
            bAwake = false;

            bClaimedAndUnchangeable = false;
        }

        public void SetEntranceOpenOrBlocked(CompassDirection cd, bool bBlocked)
        {
            // The direction value divided by two is the bit index, so direction value 4 gives mask
            // 4. The bit is set in one mask, cleared in the other, and always cleared from unused.
            int mask = (int)Math.Pow(2, (double)((int)cd / 2));
            if(bBlocked)
            {
                blockedExits |= mask;
                openedExits &= (~mask);
            }
            else
            {
                openedExits |= mask;
                blockedExits &= (~mask);
            }

            unusedExits &= (~mask);
        }

        
    }
}
