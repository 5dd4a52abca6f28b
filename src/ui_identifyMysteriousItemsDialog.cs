using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// The museum curator's dialog: the mysterious items turned in at the academy, one slot per
    /// rank 1-5, and identifying one of them, which hands the hero the item it turns out to be.
    /// </summary>
    public class ui_identifyMysteriousItemsDialog
    {
        const int kNumRanks = 5;

        dmGame theGame;

        public dmSprite[] itemIcons = new dmSprite[kNumRanks];
        // Index of the selected slot, 0-4; the rank is one more.
        public int iSelectedItemRank;

        public ui_identifyMysteriousItemsDialog()
        {
            theGame = dmUtilities.theGame;
        }

        public void OpenDialog()
        {
            wg2DRenderer r = theGame.theRenderer;
            for (int i = 0; i < kNumRanks; i++)
            {
                dmItem arc = theGame.GetItemArchetype("academyitem_mysterious_item_0" + (i + 1));
                itemIcons[i] = r.GetSpriteByName(arc != null ? arc.spriteName : "no_sprite");
            }

            iSelectedItemRank = 0;
            for (int i = kNumRanks - 1; i >= 0; i--)
            {
                if (HasItemsOfRank(i + 1)) iSelectedItemRank = i;
            }

            theGame.bMuseumItemMode = true;
        }

        public int GetMuseumItemCount(int iRank)
        {
            return dmGazetteer.museumIdentifiedItemsCount[iRank - 1];
        }

        public bool HasItemsOfRank(int iRank)
        {
            return GetMuseumItemCount(iRank) > 0;
        }

        public void Draw()
        {
            theGame.theRenderer.Museum_DrawRevealItemsMenu(this);
        }

        public void HandleInput()
        {
            List<ActionButton> actions = theGame.theInput.ExecutedActions;

            if (actions.Contains(ActionButton.Close))
            {
                theGame.bMuseumItemMode = false;
                dmAudio.PlayUIFX("ui_back_02");
            }
            else if (actions.Contains(ActionButton.Left))
            {
                iSelectedItemRank = (iSelectedItemRank + kNumRanks - 1) % kNumRanks;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if (actions.Contains(ActionButton.Right))
            {
                iSelectedItemRank = (iSelectedItemRank + 1) % kNumRanks;
                dmAudio.PlayUIFX("ui_click_01");
            }
            else if (actions.Contains(ActionButton.Enter) || actions.Contains(ActionButton.Select))
            {
                IdentifyItemOfRank(iSelectedItemRank + 1);
            }
        }

        /// <summary>
        /// The item is a unique academy treasure of this rank or below while any is left unfound,
        /// else a piece of epic loot at the hero's level.
        /// </summary>
        void IdentifyItemOfRank(int iRank)
        {
            dmHero hero = theGame.dungeonMans;
            if (!HasItemsOfRank(iRank))
            {
                dmAudio.PlayUIFX("ui_failure");
                return;
            }

            string strUnique = dmGazetteer.GetUniqueAcademyTreasureUpToRank(iRank);
            dmItem item = (strUnique != null) ? theGame.SpawnItemFromArchetype(strUnique)
                                              : dmUtilities.GenerateItemFromMasterTable("epic_loot_master_treasure_table", hero.iLevel);
            if (item == null)
            {
                dmAudio.PlayUIFX("ui_failure");
                return;
            }

            dmGazetteer.museumIdentifiedItemsCount[iRank - 1]--;
            hero.GiveItemToCharacter(item);
            theGame.AddStringToLog("The curator identifies the mysterious item: " + item.GetName());
            dmAudio.PlayUIFX("ui_confirm");
        }
    }
}
