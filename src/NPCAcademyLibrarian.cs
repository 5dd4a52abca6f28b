/*
 * Drives a town librarian's dialogue when the hero bumps into it. EncroachedBy picks one of three
 * conversations from three things: whether the hero has left the academy, the library unlock
 * count, and whether this librarian has already trained the hero. Each conversation records its
 * name in strCurrentConversation before it spawns a dialog box. ProcessDialogResponse later reads
 * that name to decide what the player's answer means. Only an accepted training offer has an
 * effect: it identifies consumables for the current library rank and marks the hero as trained,
 * which turns later bumps into the send-to-adventure branch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Windows.Forms;

namespace DungeonMans
{
    public class NPCAcademyLibrarian : dmTownsmans
    {
        /// <summary>
        /// Set only after the hero accepts training and never cleared here, so from then on every
        /// bump from a hero still in the academy goes to SendHeroToAdventure instead of another
        /// offer.
        /// </summary>
        private bool bAlreadyTrainedHero;
        /// <summary>
        /// Name of the dialog currently shown; ProcessDialogResponse acts only on "offer training"
        /// and treats any other value, including null before the first bump, as nothing to handle.
        /// </summary>
        private string strCurrentConversation;

        public NPCAcademyLibrarian()
        {
            bDontSwapWithHero = true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only the hero (theGame.dungeonMans) gets a conversation; any other actor gets the
            // base townsman handling and its result.
            if (encroacher != theGame.dungeonMans)
                return base.EncroachedBy(encroacher, theGame);

            dmHero encroachingHero = (dmHero)encroacher;

            // The training offer needs both bNeverLeftAcademy and at least one library unlock; a
            // hero that has left, or an academy without the unlock, gets only the library small
            // talk.
            if (encroachingHero.bNeverLeftAcademy == true)
            {
                if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY) > 0)
                {
                    if (bAlreadyTrainedHero)
                    {
                        SendHeroToAdventure(theGame);
                    }
                    else
                    {
                        OfferHeroTraining(theGame);
                    }
                }
                else
                {
                    TalkAboutLibrary(theGame);
                }
            }
            else
            {
                TalkAboutLibrary(theGame);
            }
            //don't allow the hero to swap with the librarian
            return false;
        }

        private void SendHeroToAdventure(dmGame theGame)
        {
            // Records the conversation name but spawns no dialog box, so an already trained hero's
            // bump shows nothing.
            strCurrentConversation = "send to adventure";
        }

        private void OfferHeroTraining(dmGame theGame)
        {
            strCurrentConversation = "offer training";
            string specialTraining = "";
            int iLibRank = dmGazetteer.academyProgress.GetLibraryRank();

            // Ranks 1 to 4 each name one lesson; any other rank leaves specialTraining empty, so
            // the text ends after the two newline markers.
            switch (iLibRank)
            {
                case 1:
                    specialTraining = "Rings";
                    break;
                case 2:
                    specialTraining = "Potions";
                    break;
                case 3:
                    specialTraining = "Wands";
                    break;
                case 4:
                    specialTraining = "Gemstones";
                    break;
            }

            string strText = "Regarding your training: " + 
                "You'll likely be given a special lesson regarding jewelry, potions, wands or gemstones.  " +
                "So far, I can offer only this instruction." + dmUtilities.strNewLineChar + dmUtilities.strNewLineChar + specialTraining;
            string strAgree = "Great!";
            string strDisagree = "I'll pass on it.";
            dmDialogBox toSpawn = new dmDialogBox();
            toSpawn.dialogInstigator = this;
            toSpawn.strDialogText = strText;
            toSpawn.iNumResponses = 2;
            // Order matters: ProcessDialogResponse treats index 0 as acceptance, while index 1 has
            // no effect and leaves the conversation at "offer training".
            toSpawn.dialogResponses[0] = strAgree;
            toSpawn.dialogResponses[1] = strDisagree;
            theGame.SpawnDialog(toSpawn);
        }

        private void TalkAboutLibrary(dmGame theGame)
        {
            // ProcessDialogResponse has no case for "describe lab", so answering this dialog
            // changes nothing.
            strCurrentConversation = "describe lab";

            string textToSpawn = "Oh. " + theGame.strPlayerName + "? Here again to study up?";
            textToSpawn += " \n \n ";
            string strAccept = "Yes, please.";
            // The library rank chooses the text and the single button label; a rank outside 0 to 4
            // keeps the greeting alone with the "Yes, please." label set above.
            switch (dmGazetteer.academyProgress.GetLibraryRank())
            {
                case 0:
                    textToSpawn +=
                        "Yes, running a safe adventure can be quite an undertaking!  Come back and see me if you think you'd like to study up on something.";
                    strAccept = "Goodbye.";
                    break;
                case 1:
                    textToSpawn = textToSpawn + "Yes, running a safe adventure can be quite an undertaking!  But have you heard, " +
                        theGame.strPlayerName + ", you can find rings in any Mercer Adventure Supply Shop?";
                    strAccept = "Goodbye.";
                    break;
                case 2:
                    textToSpawn += "Yes, running a safe adventure can be quite an undertaking!  And, I am always happy to " +
                        "share ancient knowledge. I have a special training for you today, but I warn you I'll travel first into " +
                        "a small library.";
                    strAccept = "Let's go!";
                    break;
                case 3:
                    textToSpawn = textToSpawn + "Yes, running a safe adventure can be quite an undertaking!  And, " + theGame.strPlayerName +
                        ", I've been instructed to teach you your standard curriculum, but I don't think you've had enough practice to learn it yet.";
                    strAccept = "Goodbye.";
                    break;
                case 4:
                    textToSpawn = "Yes, running a safe adventure can be quite an undertaking!  And, I've been instructed to" +
                        " teach you your standard curriculum, but I think you've had enough practice to learn it now!";
                    strAccept = "Lead on!";
                    break;
            }
            dmDialogBox theToSpawn = new dmDialogBox(this, textToSpawn);
            theToSpawn.iNumResponses = 1;
            theToSpawn.dialogResponses[0] = strAccept;
            theGame.SpawnDialog(theToSpawn);
           
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            string textToSpawn;
            string textAgree;
            dmDialogBox theToSpawn;
            switch (strCurrentConversation)
            {
                default:
                    break;
                case "offer training":
                    if (iResponseNum == 0)
                    {
                        // Applies the training by identifying "scroll" consumables at the current
                        // library rank, the same lookup that chose the lesson text in
                        // OfferHeroTraining.
                        dmGazetteer.IdentifyRankOfConsumable("scroll", dmGazetteer.academyProgress.GetLibraryRank());
                        textToSpawn = "I've skimmed it with you! If you use the item identificatin scroll enough times this training will get you more!";
                        textAgree = "Goodbye!";
                        theToSpawn = new dmDialogBox(this, textToSpawn);
                        theToSpawn.iNumResponses = 1;
                        theToSpawn.dialogResponses[0] = textAgree;
                        theGame.SpawnDialog(theToSpawn);
                        // These are set after the reply dialog is spawned, and clearing the
                        // conversation sends that reply's own response to the default case; the
                        // next bump then sends the hero to adventure instead of offering training
                        // again.
                        bAlreadyTrainedHero = true;
                        strCurrentConversation = "";
                    }
                    break;
            }
        }
    }
}
