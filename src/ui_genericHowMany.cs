using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class ui_genericHowMany
    {
        private dmGame theGame;  // shortcut variable
        private wg2DRenderer theRenderer;  // for drawing
        private dmUIMouseFrameManager theUIFrames;  // for UI frame management
        private dmHero giver; // The Hero that is giving the item(s)
        private dmActor taker; // the Actor to which the item(s) are being given to
        private dmSprite tradeItemSprite;  // the sprite of the item being given away
        private dmSprite swordSprite;  // the sprite of the swordicon
        private int iLeftBounce;  // The bounce of the arrow when drawing
        private int iRightBounce; // The bounce of the arrow on the right when drawing
        private int iStartingItemInHeroInventory;   // quantity in Hero inventory at the start
        private int iCurrentItemInHeroInventory;    // quantity remaining in Hero inventory while dialog is open
        private int iGiveAmount;	     // Amount of Item we're trading
        private dmItem arcItem;  // The actual item we're giving away              
        public int iMaximumGiveable = 0;

        // Constructor
        public ui_genericHowMany()
	    {
            theGame = dmUtilities.theGame;
        }

        // Startup from DisplayHowManyGivingUI or DisplayHowManyTradingUI
        public void InitDialog(dmHero _giver, dmActor _taker, string strItemArchetype)
        {
            // Initialize everything, including the Hero and the Taker of the items
            theGame = dmUtilities.theGame;
            theRenderer = theGame.theRenderer;
            theUIFrames = theGame.theUIFrames;
            giver = _giver;
            taker = _taker;
            swordSprite = theGame.theRenderer.GetSpriteByName("ui_sword");

            arcItem = giver.GetItemInInventoryOfThisArchetype(strItemArchetype);      
            tradeItemSprite = arcItem.sprite;

            // Starting number of items in inventory
            iStartingItemInHeroInventory = giver.GetItemQuantity(strItemArchetype);
            // Current number of items in inventory (to adjust as we trade)
            iCurrentItemInHeroInventory = iStartingItemInHeroInventory;           
            iGiveAmount = 0;
        }

        // Increment Give Count
        public bool IncreaseGiveCount()
        {
            // Must have some items remaining to give
            if (iCurrentItemInHeroInventory == 0)
                return false;
            // Can't give more than the values of the item we're going to give
            if ((iGiveAmount == iMaximumGiveable) && (iMaximumGiveable>0))
                return false;
            // Visually adjust give count quantity
            iCurrentItemInHeroInventory--;
            // Increment amount going to be given
            iGiveAmount++;

            return true;
        }

        // Decrement Give Count
        public bool DecreaseGiveCount()
        {
            // Must give at least 1
            if (iGiveAmount == 0)
                return false;
            // Visually adjust give count quantity
            iCurrentItemInHeroInventory++;
            // Decrement amount going to be given
            iGiveAmount--;

            return true;
        }

        // Draw the dialog
        public void Draw()
        {
            float fTextPulse = 0.5f * (float)(1.0 + Math.Sin(theGame.dTotalGameSeconds * 2.0 * Math.PI)); // 0.0 to 1.0
          
            // Draw parchment background
            theRenderer.BeginSpriteBatch();
            theRenderer.bForceDropShadows = true;
            theRenderer.DrawParchmentBox(440, 164, 16, 7);

            theRenderer.SetActiveFont(theRenderer.fontNyala24);
            // Draw item being traded
            theRenderer.DrawSpriteToScreenCoordinates(tradeItemSprite, 440+16, 164+8, 64, 64, true);
            // Draw face of person buying it
            theRenderer.DrawSpriteToScreenCoordinates(taker.sprite, 856, 164 + 8, taker.sprite.Width, taker.sprite.Height, true);
           
            // Draw the label
            theRenderer.DrawStringCentered("" + taker.Name + "?", new Vector2(700, 164 + 45), Color.White, -1);
            theRenderer.DrawStringCentered(arcItem.GetName(), new Vector2(700, 164 + 5), Color.White, -1);

            theRenderer.SetActiveFont(theRenderer.fontNyala48);
            Vector2 pos = new Vector2(440 + 100, 108 + 164);
            Color tempColor = Color.White;
            //  Draw a horiz. line between buy and sell
            theRenderer.DrawLine(440, 164+91, 440+510, 164+91, 2, Color.White); // Top Line
         
            // Draw quantity in hero inventory
            theRenderer.DrawString(iCurrentItemInHeroInventory.ToString(), new Vector2(476, 164 + 126), Color.White);

            // Draw left arrow. Bounces when clicked
            theRenderer.DrawString("<-", new Vector2(576, 164 + 126 + (float)iLeftBounce), Color.White);
            // Put a mouseframe on the button
            ui_mouseFrame newFrame = theUIFrames.AddFrame(576, 164 + 116, 64, 64, 2, "giveui_subtract");
            newFrame.RemoveIfFalse = new ui_mouseFrame.UiFrameRemoveCheck(dmUICallbacks.GameInGiveUIMode);
            newFrame.funcOnClick = new ui_mouseFrame.UIActionFunction(dmUICallbacks.GenericHowManyUI_Subtract);

            // Draw right arrow
            theRenderer.DrawString("->", new Vector2(776, 164 + 126 + (float)iRightBounce), Color.White);
            newFrame = theUIFrames.AddFrame(776, 164 + 116, 64, 64, 2, "giveui_add");
            newFrame.RemoveIfFalse = new ui_mouseFrame.UiFrameRemoveCheck(dmUICallbacks.GameInGiveUIMode);
            newFrame.funcOnClick = new ui_mouseFrame.UIActionFunction(dmUICallbacks.GenericHowManyUI_Add);

            // Animate bobbing
            if (iLeftBounce > 0) iLeftBounce--;
            if (iRightBounce > 0) iRightBounce--;

            // Draw quantity given
            theRenderer.DrawString(iGiveAmount.ToString(), new Vector2(876, 164 + 126), Color.White);

            // Draw X
            theRenderer.SetActiveFont(theRenderer.fontNyala18);
            theRenderer.DrawString("X", new Vector2(920, 164 + 4), Color.White);
            newFrame = theUIFrames.AddFrame(920, 164+4, 32, 32, 2, "giveui_cancel");
            newFrame.RemoveIfFalse = new ui_mouseFrame.UiFrameRemoveCheck(dmUICallbacks.GameInGiveUIMode);
            newFrame.funcOnClick = new ui_mouseFrame.UIActionFunction(dmUICallbacks.GenericHowManyUI_Cancel);

            // GIVE! button
            theRenderer.DrawStringCentered("GIVE!", new Vector2(690, 350), Color.White, -1);
            newFrame = theUIFrames.AddFrame(690 - 10, 350, 24, 20, 2, "giveui_confirm");
            newFrame.RemoveIfFalse = new ui_mouseFrame.UiFrameRemoveCheck(dmUICallbacks.GameInGiveUIMode);
            newFrame.funcOnClick = new ui_mouseFrame.UIActionFunction(dmUICallbacks.GenericHowManyUI_Confirm);

            // Dismiss sprite batch
            theRenderer.EndSpriteBatch();
        }

        // Hero actually gives the items here
        public void CommitItemExchange()
        {
            // We have to set the hero's actual inventory item quantity
            theGame.dungeonMans.SetItemQuantity(arcItem.ArchetypeName, iCurrentItemInHeroInventory);
            theGame.TurnOffAllDialogModes();
            dmAudio.PlayFX("ui_confirm");

            giver.UI_FinishGivingItemsTo(taker, arcItem.ArchetypeName, iGiveAmount);
            taker.UI_ReceiveItemsFrom(giver, arcItem.ArchetypeName, iGiveAmount);
            arcItem = null;
        }

        // Cancel item trade/give without doing anything
        public void CancelItemExchange()
        {
            arcItem = null;
            theGame.TurnOffAllDialogModes();
        }

        // Keyboard button handling
        public void HandleInput()
        {
            // Key Input back from game
            List<ActionButton> actionsExecuted = theGame.theInput.ExecutedActions;

            if (actionsExecuted.Contains(ActionButton.Right))
            {
                if (IncreaseGiveCount())
                {
                    dmAudio.PlayUIFX("ui_increase_02");
                    this.iRightBounce = 16;
                }
                else
                    dmAudio.PlayUIFX("ui_back_02");
                return;
            }

            if (actionsExecuted.Contains(ActionButton.Left))
            {
                if (DecreaseGiveCount())
                {
                    dmAudio.PlayUIFX("ui_decrease_02");
                    this.iLeftBounce = 16;
                }
                else
                    dmAudio.PlayUIFX("ui_back_02");
                return;
            }

            if (actionsExecuted.Contains(ActionButton.Enter))
            {               
                CommitItemExchange();
                return;
            }

            if (actionsExecuted.Contains(ActionButton.Close))
            {
                CancelItemExchange();
            }
        }
    }
}
