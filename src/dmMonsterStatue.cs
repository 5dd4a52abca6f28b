/*
 * Shows one monster type as a statue on a memorial stone. SetKnowledge picks the sprites from the
 * knowledge entry's enum name and builds a display name, and EncroachedBy puts that name in a
 * small dialog when the hero walks in. SetKnowledge has to run first, since both the sprites and
 * the dialog text come from it.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmMonsterStatue : dmMemorialStone
    {
        dmMonsterKnowledge knowledge;

        string strMonsterFriendlyName;

        public void SetKnowledge(dmMonsterKnowledge _knowledge)
        {
            knowledge = _knowledge;

            string strMonsterName = knowledge.myEnum.ToString();
            heroSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("monster_statue_" + strMonsterName);
            plaqueSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("memorial_plaque_sprite");

            // Ranks 1 and 2 shift the statue sprite right by 160 and by 80. Any other rank leaves
            // it where the sprite lookup placed it.
            switch (knowledge.iCurrentKnowledgeRank)
            {
                case 1:
                    heroSprite.xLoc += 160;
                    break;
                case 2:
                    heroSprite.xLoc += 80;
                    break;
            }

            // The enum name is split on underscores, each part gets an upper-case first letter,
            // and the parts are joined with single spaces, so a_b_c becomes A B C.
            string[] strMonsterNameParts = strMonsterName.Split('_');
            for (int i = 0; i < strMonsterNameParts.Length; ++i)
            {
                strMonsterNameParts[i] = ((Char)char.ToUpperInvariant(strMonsterNameParts[i][0]) + strMonsterNameParts[i].Substring(1));
                strMonsterFriendlyName += strMonsterNameParts[i];
                if (i != strMonsterNameParts.Length - 1)
                    strMonsterFriendlyName += " ";
            }
        }

        /// <summary>
        /// Always returns false, whatever the encroacher; the dialog appears only for a hero and
        /// only while bBlockTileEntry is set.
        /// </summary>
        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if ((encroacher is dmHero) && bBlockTileEntry)
            {
                dmDialogBox statueDialog = new dmDialogBox();
                statueDialog.strDialogText = "" + strMonsterFriendlyName;
                statueDialog.iNumResponses = 1;
                statueDialog.dialogResponses[0] = "...";
                statueDialog.bUseSmallBox = true;
                statueDialog.dialogInstigator = this;

                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                theGame.SpawnDialog(statueDialog);
            }
            return false;
        }
    }
}
