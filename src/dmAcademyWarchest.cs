/*
 * Gives the hero every item waiting in the gazetteer's award chest, empties that list, and then
 * shows a dialog with one response. It overrides the container's use without calling the base
 * version, so the container's range check, treasure rolling and exhaustion never run for this
 * chest.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmAcademyWarchest : dmContainer
    {

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            // Only a hero can receive the award items. Any other actor gets false and no dialog is
            // shown.
            if ((user is dmHero) == false)
                return false;

            dmHero hero = user as dmHero;

            //make our d-box:
            dmDialogBox newDialog = new dmDialogBox();
            newDialog.dialogInstigator = this;

            // A null list and an empty list both take this branch, so the loop below never runs on
            // null.
            if (dmGazetteer.itemsInAwardChest == null || dmGazetteer.itemsInAwardChest.Count == 0)
            {
                newDialog.strDialogText = "";
                newDialog.iNumResponses = 1;
                newDialog.dialogResponses[0] = "";
            }

            else
            {
                newDialog.strDialogText = "";
                newDialog.iNumResponses = 1;
                newDialog.dialogResponses[0] = "";

                foreach (dmItem item in dmGazetteer.itemsInAwardChest)
                {
                    hero.GiveItemToCharacter(item);
                }
                // The list is cleared after the loop, not during it, so it is never changed while
                // being enumerated. Later uses then take the empty branch above.
                dmGazetteer.itemsInAwardChest.Clear();
            }

            

            //bring it up
            theGame.SpawnDialog(newDialog);
            
            return true;
        }


    }
}
