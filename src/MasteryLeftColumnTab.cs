using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// One category tab in the left column of the masteries screen: its label and banner sprites,
    /// title, category frame ID and the masteries listed under it.
    /// </summary>
    public class MasteryLeftColumnTab
    {
        public delegate bool ShouldDisplayDelegate();

        public ShouldDisplayDelegate ShouldDisplay;
        public dmSprite sprite;
        public dmSprite backgroundBannerSprite;
        public string strTitle;
        public string strMasteryCategory;
        public List<dmMastery> containedMasteries;
        public Vector2 vLoc;

        /// <summary>
        /// Adds a copy of the mastery archetype; an unknown name adds nothing.
        /// </summary>
        public void AddMastery(string strMasteryArc)
        {
            if (containedMasteries == null)
            {
                containedMasteries = new List<dmMastery>();
            }

            dmMastery mastery = dmUtilities.theGame.GetGameSystemDataArchetype(strMasteryArc) as dmMastery;
            if (mastery != null)
            {
                containedMasteries.Add(mastery);
            }
        }
    }
}
