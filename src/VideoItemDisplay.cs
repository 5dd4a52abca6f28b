/*
 * Shuffles a list of items into a new random order and keeps index, timer and pixel values that
 * nothing shown here reads yet. PrepareItemList must run before madCrazyItemList is used, and
 * Update does nothing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
    public class VideoItemDisplay
    {
        public dmGame theGame;

        public List<dmItem> madCrazyItemList; // randomized list of items in the pack.

        private int      iDialogFrameItem;

        private float    fDialogCounter;
        private float    fItemDialogDisplayTime = 0.4f;

        public bool bItemsPrepared = false;
        public bool bHidingUI = false;

        private float itemBannerLeftmostPixel = 1280.0f;
        private float barSpeed = 400.0f;
        private float barSize = 128.0f;


        /// <summary>
        /// Moves every item out of itemList into madCrazyItemList in random order, so the caller's
        /// list is empty afterwards. An empty input gives an empty shuffled list.
        /// </summary>
        public void PrepareItemList(List<dmItem> itemList)
        {
            madCrazyItemList = new List<dmItem>();

            int iMax = itemList.Count;
            for (int i = 0; i < iMax; i++)
            {
                // Count drops by one each pass, so the modulo picks only from the items still
                // left. For example, with 3 left and a random value of 7, it picks index 1.
                dmItem nextItem = itemList[dmUtilities.RandomInt() % itemList.Count];
                itemList.Remove(nextItem);

                madCrazyItemList.Add(nextItem);
            }

            // Restarts the index at the first shuffled item.
            iDialogFrameItem = 0;
            bItemsPrepared = true;
        }

        public void Update(float _fFrameDelta)
        {


        }

    }
}
