/*
 * Holds the text, response choices and sprites for one dialog and routes the chosen response back
 * to whoever opened it. The three constructors set up the response array in different ways.
 * ProcessDialogResponse then clears the dialog from the game state and forwards the choice to the
 * instigator, or to the hero when there is no instigator.
 */
namespace DungeonMans
{
    using System.Collections.Generic;

    public class dmDialogBox : dmObject
    {
        public dmActor dialogInstigator;
        public string strDialogText;
        public string strName;

        public string[] dialogResponses;
        public int iNumResponses;
        public bool bUseSmallBox;
        public bool bUseInventoryEquipmentDialogBox;
        public bool bItemShopTransactionDialogBox;

        public List<dmSprite> instigatorSprites;
        public List<dmSprite> responderSprites;
        public bool bUseInstigatorSpriteList;
        public bool bDontReverseSprite;

        public dmDialogBox()
        {
            this.dialogInstigator = null;
            this.strDialogText = null;

            // Five slots with none in use; callers fill the entries and set iNumResponses
            // themselves.
            this.dialogResponses = new string[5];
            this.iNumResponses = 0;

            this.instigatorSprites = new List<dmSprite>();
            this.responderSprites = new List<dmSprite>();
        }

        public dmDialogBox(dmActor instigator, string strMessage)
        {
            this.dialogInstigator = instigator;
            this.strDialogText = strMessage;

            // Default OK Message
            this.dialogResponses = new string[1];
            this.dialogResponses[0] = "OK";
            this.iNumResponses = 1;

            this.instigatorSprites = new List<dmSprite>();
            this.responderSprites = new List<dmSprite>();
        }

        public dmDialogBox(dmActor instigator, string strMessage, string[] strResponses)
        {
            this.dialogInstigator = instigator;
            this.strDialogText = strMessage;
            // Keeps the caller's array itself, not a copy, and offers every entry in it as a
            // response.
            this.dialogResponses = strResponses;
            this.iNumResponses = this.dialogResponses.Length;
            this.instigatorSprites = new List<dmSprite>();
            this.responderSprites = new List<dmSprite>();
        }

        public void ProcessDialogResponse(int iResponseNum, dmGame theGame)
        {
            // A response number past the used responses is ignored, and the dialog stays open.
            if (iResponseNum >= this.iNumResponses)
            {
                return;
            }

            // The dialog state is cleared before forwarding, so a handler that opens another
            // dialog is not undone afterward.
            theGame.currentDialogBox = null;
            theGame.bDialogBoxMode = false;

            // Only one receiver gets the response: the instigator if set, otherwise the hero if
            // present.
            if (this.dialogInstigator != null)
            {
                this.dialogInstigator.ProcessDialogResponse(iResponseNum, theGame);
                return;
            }
            else if (theGame.dungeonMans != null)
            {
                theGame.dungeonMans.ProcessDialogResponse(iResponseNum, theGame);
            }
        }
    }
}
