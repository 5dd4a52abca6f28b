/*
 * Runs the academy curator's conversation. When the player steps into the curator, a four-choice
 * main menu opens. Later answers come back through ProcessDialogResponse, which routes them by the
 * name of the last menu shown. Each Show method spawns its dialog and then records that name in
 * strCurrentConversation, so the stored name and the visible dialog stay paired. Actors other than
 * the player get the base encroachment handling.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class NPCAcademyCurator : dmTownsmans
    {
        /// <summary>
        /// Names the menu whose answers are pending, either "mainmenu" or "monsterknowledge", and
        /// is set only by the Show methods; it is null until the first menu opens, and no case
        /// matches null.
        /// </summary>
        public string strCurrentConversation;

        public override bool EncroachedBy( dmActor encroacher, dmGame theGame )
        {
            // Ignore encroachment by anyone except the player instance.
            if ( encroacher != theGame.dungeonMans )
            {
                return base.EncroachedBy( encroacher, theGame );
            }

            dmHero hero = (dmHero)encroacher;
            ShowDefaultMuseumDialog();

            return false;
        }

        public override void ProcessDialogResponse( int iResponseNum, dmGame theGame )
        {
            // Main-menu response 3 (goodbye) and any conversation name without a case fall through
            // with no action.
            switch ( strCurrentConversation )
            {
                case "mainmenu":

                    if (iResponseNum == 0)
                    {
                        ShowMonsterKnowledgeDialog();
                    }
                    else if( iResponseNum == 1)
                    {
                        ShowCurrentResearchItemsDialog();
                    }
                    else if(iResponseNum == 2)
                    {
                        // Hands off to the separate identify-items dialog; strCurrentConversation
                        // stays "mainmenu".
                        ShowIdentifiableItemsDialog();
                    }

                    break;

                case "monsterknowledge":
                    // The knowledge screen offers a single back response, so any answer returns to
                    // the main menu.
                    ShowDefaultMuseumDialog();
                    break;

            }
        }

        private void ShowDefaultMuseumDialog()
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;
            string strDialog = "";
            strDialog += dmUtilities.GetText("academycurator_welcome_0") + " ";
            // The greeting reads as the localized welcome text, a space, the hero's name and a
            // period.
            strDialog += "" + hero.Name + ". ";

            dmDialogBox myDiag = new dmDialogBox();
            myDiag.iNumResponses = 4;
            myDiag.dialogResponses[0] = dmUtilities.GetText("academycurator_knowledge");
            myDiag.dialogResponses[1] = dmUtilities.GetText("academycurator_ongoing");
            myDiag.dialogResponses[2] = dmUtilities.GetText("academycurator_identifiable");
            myDiag.dialogResponses[3] = dmUtilities.GetText("academycurator_goodbye");
            myDiag.dialogInstigator = this;
            myDiag.strDialogText = strDialog;
            theGame.SpawnDialog(myDiag);

            strCurrentConversation = "mainmenu";
        }

        private void ShowCurrentResearchItemsDialog()
        {
        }

        private void ShowIdentifiableItemsDialog()
        {
            dmUtilities.theGame.museumIdentifyItemsDialog.OpenDialog();
        }

        private void ShowMonsterKnowledgeDialog()
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero hero = theGame.dungeonMans;
            string strDialog = "";
            strDialog += dmUtilities.GetText( "academycurator_university" );

            dmDialogBox myDiag = new dmDialogBox();
            myDiag.iNumResponses = 1;
            myDiag.dialogResponses[0] = dmUtilities.GetText( "academycurator_knowledge_back" );
            myDiag.dialogInstigator = this;
            myDiag.strDialogText = strDialog;
            theGame.SpawnDialog(myDiag);

            strCurrentConversation = "monsterknowledge";
        }

        private bool AreThereAnyIdentifiableItemsToUnwrap()
        {
            // Walks the unlock enum by integer value from AUE_IDENTITEM_HP through
            // AUE_IDENTITEM_LOOKSURL inclusive, casting each value back and checking it. The first
            // one with a nonzero unlock count returns true; otherwise the method returns false.
            for(int index = (int)AcademyProgressData.AcademyUnlocksEnum.AUE_IDENTITEM_HP; index <=(int)AcademyProgressData.AcademyUnlocksEnum.AUE_IDENTITEM_LOOKSURL; index++)
            {
                if(dmGazetteer.academyProgress.GetUnlockCount((AcademyProgressData.AcademyUnlocksEnum)index) > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
