/*
 * Draws the in-game menu screens: the power list, the main menu hub, the item-pick grid for using
 * one item on another, and the two-page feedback form. Each method opens and closes its own sprite
 * batch, except the grid helper, which runs inside its caller's batch. Each frame these methods
 * re-register mouse frames with the game's UI frame manager and read back which frame is active,
 * so hover and selection feed straight into fields such as theGame.iListBoxIndex or
 * ui_iMainGameMenuSelectedBox. The fonts used inside each method are changed freely, and
 * fontNyala18 is set again before returning.
 */
#define DEBUG

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



using System.Collections.Generic;
using System.Runtime.InteropServices;




namespace DungeonMans
{
    public partial class wg2DRenderer
    {

        public void DrawPowerSelectMenu()
        {
            dmHero theHero = theGame.dungeonMans;

            // Powers are appended after the usable ones, so list positions below iUsablePowerCount
            // are usable and any position at or above it is a power the hero has but cannot use
            // now.
            List<dmSpecialPower> usablePowers = theHero.GetUsablePowers();

            int iUsablePowerCount = usablePowers.Count;

            foreach (dmSpecialPower iSpecialPower in theHero.specialPowers)
            {
                // Null slots in specialPowers are skipped, and the Contains check keeps a power
                // that is already usable from being listed twice.
                if (iSpecialPower != null)
                {
                    if (!usablePowers.Contains(iSpecialPower))
                    {
                        usablePowers.Add(iSpecialPower);
                    }
                }
            }


            spriteBatch.Begin();

            bForceDropShadows = true;
            bUI_DrawShadow = true;
            // The three parchment boxes are the title band, the armor and gear panel, and the
            // power list; each size unit is 32 pixels, so a box of height 2 at y 100 ends where
            // the next box starts at y 164.
            DrawParchmentBox(60, 100, 16, 2);
            DrawParchmentBox(60, 164, 16, 6);
            DrawParchmentBox(60, 356, 16, 12);


            int iHeavyArmor;

            bool bLightOn = false;
            bool bMedOn = false;
            bool bHeavyOn = false;
            // Only the ref flags are read afterwards; the shared out value iHeavyArmor is
            // overwritten by each call and discarded.
            theHero.IsWearingSetOfThisArmorType(ItemInformation.II_LightArmor, ref bLightOn, out iHeavyArmor);
            theHero.IsWearingSetOfThisArmorType(ItemInformation.II_MedArmor, ref bMedOn, out iHeavyArmor);
            theHero.IsWearingSetOfThisArmorType(ItemInformation.II_HeavyArmor, ref bHeavyOn, out iHeavyArmor);

            // Each flag tests bits of currentEquipped; the first needs both bit 32 and bit 128
            // set, while the others need a single bit.
            bool bDoubleWeapon = (theHero.currentEquipped & 32ul) != 0 && (theHero.currentEquipped & 128ul) != 0;
            bool bShield = (theHero.currentEquipped & 64ul) != 0;

            bool bBackpack = (theHero.currentEquipped & 2048ul) != 0;
            bool bRing = (theHero.currentEquipped & 4096ul) != 0;

            bool bSigil = (theHero.currentEquipped & 16ul) != 0;

            Vector2 vCurrentDrawLocation = new Vector2(76, 116);
            SetActiveFont(fontNyala30);
            this.DrawStringCentered("Skills To Use", new Vector2(360 - 44, 116 - 8), Color.White, -1);
            SetActiveFont(fontNyala18);
            this.DrawStringCentered("Choose a skill", new Vector2(360 - 44, 116 + 24), EvlatroColor.Cyan, -1);




            vCurrentDrawLocation.Y = 356 + 28;

            // Column headers sit at x 330, 390, 450 and 500, the same x values the loop uses for
            // each power's ire, pulses, mana and stamina figures.
            DrawString(((char)EvlatroCharacter.KEY_CIRC_FORWARD_SLASH).ToString() + ((char)EvlatroCharacter.KEY_CIRC_5).ToString() + " " + ((char)EvlatroCharacter.KEY_CIRC_F).ToString(), new Vector2(316 + 134, 356 + 4), EvlatroColor.Cyan);
            DrawString(((char)EvlatroCharacter.STAT_STAMINAICON).ToString() + " " + ((char)EvlatroCharacter.KEY_CIRC_S).ToString(), new Vector2(316 + 184, 356 + 4), EvlatroColor.Yellow);
            if ((theHero.enabledClassFeatures & 2) != 0) DrawString("Pulses", new Vector2(316 + 74, 356 + 4), Color.LightGreen);
            if (theHero.maxIre > 0) DrawString(((char)EvlatroCharacter.STAT_HEALTHICON).ToString() + " " + ((char)EvlatroCharacter.KEY_CIRC_K).ToString(), new Vector2(316 + 14, 356 + 4), EvlatroColor.Orange);

            int iPowerIndex = 0;
            // Scrolls the 15-row window so the selection stays on its last row; an index of 20
            // shows rows 6 to 20, and any index below 14 starts from row 0.
            if (theGame.iListBoxIndex >= 14) iPowerIndex = theGame.iListBoxIndex - 14;

            // With no powers at all, the batch is ended and the font restored before the early
            // return, so nothing below runs.
            if (usablePowers.Count == 0)
            {
                SetActiveFont(fontNyala24);
                currentLineDrawColor = Color.White;
                DrawWordWrappedString("You have no special powers.", new Vector2(76 + 24, vCurrentDrawLocation.Y + 64), 500);
                spriteBatch.End();

                SetActiveFont(fontNyala18);
                return;
            }


            // Wraps keyboard navigation: moving past the last power goes to the first, and moving
            // above the first goes to the last.
            if (theGame.iListBoxIndex > usablePowers.Count - 1) theGame.iListBoxIndex = 0;
            if (theGame.iListBoxIndex < 0) theGame.iListBoxIndex = usablePowers.Count - 1;

            dmInput theInput = theGame.theInput;

            // List the possible powers

            dmUIMouseFrameManager theFrames = theGame.theUIFrames;


            ui_mouseFrame theFrame;
            // A full-screen backdrop frame at layer 0 sits under the per-power buttons, which are
            // added at layer 1.
            theFrame = theFrames.AddFrame(0, 0, 1280, 800, 0, "skills_select_backdrop");
            theFrame.RemoveIfFalse = dmUICallbacks.GameInSelectPowerMode;

            String sTooltip = "";
            String sTitle = "";
            String sReason = "";

            dmSpecialPower tooltipPower = null;

            string strName;
            string strDescription;
            int iMaxPower;
            int i;
            dmSpecialPower thePower = null;

            ui_mouseFrame_DragAndDrop theDropFrame = null;

            bool bMouseMode;

            vCurrentDrawLocation.X = 100;


            iMaxPower = Math.Min(usablePowers.Count, iPowerIndex + 15);
            for (i = iPowerIndex; i < iMaxPower; i++)
            {
                thePower = usablePowers[i];

                strName = thePower.strPowerName;
                strDescription = thePower.GetPowerTooltip();

                // Each row becomes a 450 by 20 button keyed by the power's ArchetypeName, and it
                // carries its own tooltip title, text and flavor for mouse use.
                theDropFrame = theFrames.AddSkillSheetButton((int)vCurrentDrawLocation.X, (int)vCurrentDrawLocation.Y, 450, 20, 1, thePower.ArchetypeName);
                theDropFrame.RemoveIfFalse = dmUICallbacks.GameInSelectPowerMode;

                theDropFrame.var1 = thePower.ArchetypeName;

                theDropFrame.strTooltipMessage = thePower.GetPowerTooltip();
                theDropFrame.strTooltipTitle = thePower.strPowerName;
                theDropFrame.specialPowerToMakeIntoTooltip = thePower.ArchetypeName;
                theDropFrame.strTooltipFlavor = thePower.strFlavorText;

                bMouseMode = false;
                // With the mouse hidden, the highlight follows iListBoxIndex; with the mouse
                // visible, the hovered button sets iListBoxIndex instead, so both input modes
                // share one selection.
                if (theInput.bHideMouse && i == theGame.iListBoxIndex) bMouseMode = true;
                else if (!theInput.bHideMouse && theInput.activeMouseFrame == theDropFrame)
                {
                    bMouseMode = true;
                    theGame.iListBoxIndex = i;
                }

                Color colorToDraw = Color.White;

                if (bMouseMode)
                {
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 52, (int)vCurrentDrawLocation.Y, (int)32, (int)16, false);
                    colorToDraw = EvlatroColor.Cyan;
                    sTooltip = strDescription;
                    tooltipPower = thePower;
                    sTitle = thePower.strPowerName;
                }

                // A key binding of -1 means none; a bound key is printed 24 pixels left of the
                // name, and X is then moved back.
                if (thePower.iKeyBind > -1)
                {
                    vCurrentDrawLocation.X = vCurrentDrawLocation.X - 24;
                    DrawString("^6(" + thePower.iKeyBind + ")^7", vCurrentDrawLocation, Color.White);
                    vCurrentDrawLocation.X = vCurrentDrawLocation.X + 24;
                }


                // Powers that were only appended from specialPowers are greyed out, and when such
                // a power is highlighted its gear requirements become the tooltip's error text.
                if (i >= iUsablePowerCount)
                {
                    colorToDraw = Color.SlateGray;

                    if (bMouseMode)
                    {
                        sReason = thePower.GetGearRequirementsString();
                    }

                }

                DrawString(strName, vCurrentDrawLocation, colorToDraw);

                vCurrentDrawLocation.X = 316 + 14;
                if (thePower.strIreCost != null)
                    DrawString(thePower.strIreCost, vCurrentDrawLocation, EvlatroColor.Orange);

                vCurrentDrawLocation.X = 316 + 74;
                if (thePower.strDeadpulsesCost != null)
                    DrawString(thePower.strDeadpulsesCost, vCurrentDrawLocation, Color.LightGreen);

                vCurrentDrawLocation.X = 316 + 134;
                // The mana cost string is parsed to an int before display, so the column shows the
                // number from strBaseManaCost.
                if (thePower.strBaseManaCost != null) DrawString((dmUtilities.GetIntValue(thePower.strBaseManaCost)).ToString(), vCurrentDrawLocation, EvlatroColor.Cyan);

                vCurrentDrawLocation.X = 316 + 184;
                int iCooldown = thePower.GetBaseStaminaCost(theGame.dungeonMans);
                int iStaminaCost = thePower.GetStaminaCost(theGame.dungeonMans);
                // When the current stamina cost equals the base cost, only that number is shown;
                // otherwise the cost is shown in goldenrod with the cooldown in rounds, as in
                // 12(3rd).
                if (iStaminaCost == iCooldown)
                {
                    DrawString(iStaminaCost.ToString(), vCurrentDrawLocation, Color.LightYellow);
                }
                else
                {
                    DrawString(iStaminaCost + "(" + thePower.iCooldownRounds + "rd)", vCurrentDrawLocation, Color.Goldenrod);
                }

                // Each row resets X to the name column and moves down 20 pixels, so 15 rows fill
                // 300 pixels from y 384.
                vCurrentDrawLocation.X = 100;
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;

            }

            // X is back at 100 here, whether the loop ran or not, so the gear panel text starts at
            // x 116 and its list items at x 132, inside the middle parchment box.
            vCurrentDrawLocation.Y = 376 - 188;
            vCurrentDrawLocation.X = vCurrentDrawLocation.X + 16;
            SetActiveFont(fontNyala18);

            DrawString("What your character can hit:", vCurrentDrawLocation, Color.White);

            vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 32;
            vCurrentDrawLocation.X = vCurrentDrawLocation.X + 16;

            // Each true flag prints one line and moves down 20 pixels, so the list packs with no
            // gaps.
            if (bLightOn)
            {
                DrawString("  -Light armor", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }
            if (bMedOn)
            {
                DrawString("  -Medium armor", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }
            if (bHeavyOn)
            {
                DrawString("  -Heavy armor", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }




            if (bDoubleWeapon)
            {
                DrawString("  -Hand and a Half (2) + main attributes", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }
            if (bShield)
            {
                DrawString("  -Shields", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }
            if (bBackpack)
            {
                DrawString("  -Intellectual attributes", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }
            if (bSigil)
            {
                DrawString("  -Physical attributes ", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }
            if (bRing)
            {
                DrawString("  -Wilderness attributes", vCurrentDrawLocation, EvlatroColor.Cyan);
                vCurrentDrawLocation.Y = vCurrentDrawLocation.Y + 20;
            }



            // Only keyboard or gamepad mode fills the shared main tooltip, at a fixed spot right
            // of the list; in mouse mode the hovered button's own tooltip fields are used instead.
            if (tooltipPower != null)
            {
                if (theInput.bHideMouse)
                {
                    theGame.mainTooltip.bActive = true;
                    theGame.mainTooltip.tooltipPower = tooltipPower;
                    theGame.mainTooltip.strMainTooltipText = sTooltip;
                    theGame.mainTooltip.strTitleText = sTitle;
                    theGame.mainTooltip.strErrorString = sReason;
                    theGame.mainTooltip.vScreenLoc = new Vector2(558, 356);
                }
            }
            SetActiveFont(fontNyala18);
            spriteBatch.End();
        }

        public void DrawMainInGameMenu()
        {
            spriteBatch.Begin();

            // A half-transparent black quad (alpha 128) dims the game behind the menu.
            spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

            ui_DrawCharacterInformation(40, 40, false);

            SetActiveFont(fontNyala30);

            Color theMenuColor = Color.LightGray;

            // The sine has one full cycle per second, so the highlight color swings red between 96
            // and 160 and green between 160 and 224, with blue fixed at 255.
            float dPulseAmount = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);
            Color dLightBoxForegroundColor = (new Color(128 + (int)(32.0f * (dPulseAmount)), 192 + (int)(32.0f * (dPulseAmount)), 255));

            dmUIMouseFrameManager theUIMouseManager = theGame.theUIFrames;

            ui_mouseFrame tempFrame = null;

            tempFrame = theUIMouseManager.AddFrame(0, 0, 1280, 800, 0, "mainingamemenu_bg");
            tempFrame.RemoveIfFalse = dmUICallbacks.GameInMainGameMenu;

            // Frame names run mainingamemenu_0 to mainingamemenu_6 in draw order, which is not the
            // same as the selection numbers given to each box.
            int iFrameId = 0;

            tempFrame = theUIMouseManager.AddClickFrame(800, 100, 192, 96, 2, "mainingamemenu_" + iFrameId++, dmUICallbacks.GameInMainGameMenu);
            // Hovering a box makes it the selection; ui_iMainGameMenuSelectedBox is a field, so
            // the highlight stays after the mouse leaves or when input changes it elsewhere.
            if (theGame.theInput.IsActiveFrame(tempFrame))
                ui_iMainGameMenuSelectedBox = 1;

            if (ui_iMainGameMenuSelectedBox == 1)
            {
                theMenuColor = dLightBoxForegroundColor;
                DrawLightBox(800, 100, 6, 3);
            }
            else
                DrawDarkBox(800, 100, 6, 3);


            DrawString(((char)EvlatroCharacter.STAT_EXP_ICON) + " Stats " + ((char)EvlatroCharacter.KEY_CIRC_M), new Vector2(824, 132), theMenuColor);

            // theMenuColor is reset before each box so that only the selected box's label takes
            // the pulsing color.
            theMenuColor = Color.LightGray;
            tempFrame = theUIMouseManager.AddClickFrame(800, 500, 192, 96, 2, "mainingamemenu_" + iFrameId++, dmUICallbacks.GameInMainGameMenu);
            if (theGame.theInput.IsActiveFrame(tempFrame))
                ui_iMainGameMenuSelectedBox = 7;

            if (ui_iMainGameMenuSelectedBox == 7)
            {
                theMenuColor = dLightBoxForegroundColor;
                DrawLightBox(800, 500, 6, 3);
            }
            else
                DrawDarkBox(800, 500, 6, 3);


            DrawString(((char)EvlatroCharacter.STAT_BACKPACK).ToString() + " Items " + ((char)EvlatroCharacter.KEY_CIRC_S), new Vector2(800 + 44, 532), theMenuColor);



            theMenuColor = Color.LightGray;
            tempFrame = theUIMouseManager.AddClickFrame(550, 300, 192, 96, 2, "mainingamemenu_" + iFrameId++, dmUICallbacks.GameInMainGameMenu);
            if (theGame.theInput.IsActiveFrame(tempFrame))
                ui_iMainGameMenuSelectedBox = 3;

            if (ui_iMainGameMenuSelectedBox == 3)
            {
                theMenuColor = dLightBoxForegroundColor;
                DrawLightBox(550, 300, 6, 3);
            }
            else
                DrawDarkBox(550, 300, 6, 3);

            DrawString(((char)EvlatroCharacter.ITEM_SKILL_BOOK) + " Skills " + ((char)EvlatroCharacter.KEY_CIRC_E), new Vector2(550 + 18, 332), theMenuColor);



            theMenuColor = Color.LightGray;
            tempFrame = theUIMouseManager.AddClickFrame(1050, 300, 192, 96, 2, "mainingamemenu_" + iFrameId++, dmUICallbacks.GameInMainGameMenu);
            if (theGame.theInput.IsActiveFrame(tempFrame))
                ui_iMainGameMenuSelectedBox = 5;

            if (ui_iMainGameMenuSelectedBox == 5)
            {
                theMenuColor = dLightBoxForegroundColor;
                DrawLightBox(1050, 300, 6, 3);
            }
            else
                DrawDarkBox(1050, 300, 6, 3);

            DrawString(((char)EvlatroCharacter.ITEM_SCROLL) + " Quests " + ((char)EvlatroCharacter.KEY_CIRC_Q), new Vector2(1050 + 40, 332), theMenuColor);

            theMenuColor = Color.LightGray;
            tempFrame = theUIMouseManager.AddClickFrame(800, 300, 192, 96, 2, "mainingamemenu_" + iFrameId++, dmUICallbacks.GameInMainGameMenu);
            if (theGame.theInput.IsActiveFrame(tempFrame))
                ui_iMainGameMenuSelectedBox = 4;

            if (ui_iMainGameMenuSelectedBox == 4)
            {
                theMenuColor = dLightBoxForegroundColor;
                DrawLightBox(800, 300, 6, 3);
            }
            else
                DrawDarkBox(800, 300, 6, 3);


            DrawString("System", new Vector2(800 + 50, 332), theMenuColor);


            theMenuColor = Color.LightGray;
            tempFrame = theUIMouseManager.AddClickFrame(1050, 100, 192, 96, 2, "mainingamemenu_" + iFrameId++, dmUICallbacks.GameInMainGameMenu);
            if (theGame.theInput.IsActiveFrame(tempFrame))
                ui_iMainGameMenuSelectedBox = 2;

            if (ui_iMainGameMenuSelectedBox == 2)
            {
                theMenuColor = dLightBoxForegroundColor;
                DrawLightBox(1050, 100, 6, 3);
            }
            else
                DrawDarkBox(1050, 100, 6, 3);


            DrawString(((char)EvlatroCharacter.STAT_STAMINAICON).ToString() + " Powers " + ((char)EvlatroCharacter.KEY_CIRC_Q), new Vector2(1050 + 50, 132), theMenuColor);

            theMenuColor = Color.LightGray;
            tempFrame = theUIMouseManager.AddClickFrame(550, 100, 192, 96, 2, "mainingamemenu_" + iFrameId++, dmUICallbacks.GameInMainGameMenu);
            if (theGame.theInput.IsActiveFrame(tempFrame))
                ui_iMainGameMenuSelectedBox = 0;

            if (ui_iMainGameMenuSelectedBox == 0)
            {
                theMenuColor = dLightBoxForegroundColor;
                DrawLightBox(550, 100, 6, 3);
            }
            else
                DrawDarkBox(550, 100, 6, 3);


            DrawString("Map " + ((char)EvlatroCharacter.KEY_CIRC_8), new Vector2(550 + 40, 132), theMenuColor);



            theMenuColor = Color.LightGray;

            SetActiveFont(fontNyala18);
            spriteBatch.End();
        }

        // For drawing inventory, shop dialogs, etc with lots of items.
        public void DrawItemGridInterface(bool bAsShop, int xCorner, int yCorner)
        {
            // Rows grow with the list at one extra row per 7 items plus two spare rows, capped at
            // 10; 20 items give 4 rows.
            int iMaxInventorySlots = Math.Min(theGame.displayInventoryList.Count / 7 + 2, 10);
            int iSlotsYSize = 72 * iMaxInventorySlots;
            int bSizeOfYCorner;
            // Converts the grid's pixel height into 32-pixel box units plus a border: 4 rows are
            // 288 pixels, which give 11 units, and the result is capped at 20.
            bSizeOfYCorner = iSlotsYSize / 32 + 2;
            if (bSizeOfYCorner > 20) bSizeOfYCorner = 20;
            if (bAsShop)
            {
                // Shop layout takes two units from the inner box and adds four to the outer one,
                // leaving a 128-pixel band above the grid for the shopkeeper and banter.
                bSizeOfYCorner -= 2;
                DrawDarkBox(xCorner, yCorner, 17, bSizeOfYCorner + 4);
                DrawParchmentBox(xCorner + 16, yCorner + 128, 16, bSizeOfYCorner - 1);
                DrawInventoryGrid(xCorner + 32, yCorner + 138, 7, iMaxInventorySlots, ref theGame.iSelectedInventoryItemIndex, false);
            }
            else
            {
                DrawDarkBox(xCorner, yCorner, 17, bSizeOfYCorner);
                DrawParchmentBox(xCorner + 32, yCorner + 32, 15, bSizeOfYCorner - 2);
                DrawInventoryGrid(xCorner + 32, yCorner + 32, 7, iMaxInventorySlots, ref theGame.iSelectedInventoryItemIndex, false);
            }

        }
        
        public void DrawUseItemOnInventoryItemInterface(Type itemType, bool bShowEquipped, bool bOnlyShowUnidMagic)
        {
            theGame.bOnLeftSideOfShopWindow = true;

            List<Type> itemTypes = new List<Type>();
            itemTypes.Add(itemType);
            // Passing the negation of bShowEquipped means equipped items are left out unless the
            // caller asks for them.
            theGame.FillInventoryListWithItems(itemTypes, null, !bShowEquipped, false, false);

            if (bOnlyShowUnidMagic)
            {
                // Null items go first so that the next two filters can read myItem without a null
                // check; what remains is unidentified items that are consumables or magic.
                theGame.displayInventoryList.RemoveAll((i) => i.myItem == null);
                theGame.displayInventoryList.RemoveAll((i) => i.myItem.bIsIdentified == true);
                theGame.displayInventoryList.RemoveAll((i) => !((i.myItem is dmConsumable) || (i.myItem.bIsMagic == true)));


            }


            // A selection left over from a longer list is reset to the first item, so the index
            // used for the info panel below stays in range.
            if (theGame.iSelectedInventoryItemIndex >= theGame.displayInventoryList.Count)
                theGame.iSelectedInventoryItemIndex = 0;

            this.spriteBatch.Begin();
            DrawParchmentBox(50, 40, 17, 3);
            DrawSpriteToScreenCoordinates(theGame.spriteOfPowerToUseOnSelectedItem, 54, 54, 64, 64, false);

            bForceDropShadows = true;
            // The header names the item being used, or else the actor, or else asks for a plain
            // selection.
            if (theGame.strNameOfItemToUseOnSelectedItem != null && theGame.strNameOfItemToUseOnSelectedItem != "")
            {
                DrawString("Use " + theGame.strNameOfItemToUseOnSelectedItem + " on.", new Vector2(128, 64), Color.White);
            }
            else if (theGame.actorBeingUsedInActiveEffect != null)
            {
                DrawString("Use " + theGame.actorBeingUsedInActiveEffect.Name, new Vector2(128, 64), Color.White);
            }
            else
            {


                DrawString("Select an item.", new Vector2(128, 64), Color.White);
            }


            DrawItemGridInterface(false, 50, 120);

            // The info panel is skipped when the filters leave the list empty.
            if (theGame.displayInventoryList.Count > 0)
            {
                DrawItemWithInfo(580, 40, theGame.displayInventoryList[theGame.iSelectedInventoryItemIndex].myItem, false, null);
            }
            this.spriteBatch.End();
        }
        public void DrawInventoryEquipmentDialogBox()
        {
            DrawSmallDialogBox(400, 200, 2, 0);
        }
        public void DrawFeedbackWindow()
        {
            spriteBatch.Begin();
            // Any page value other than 0 or 1 draws only this dimming overlay.
            spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(0, 0, (int)fWindowXSize, (int)fWindowYSize), new Color(0, 0, 0, 128));

            switch (ui_iFeedbackWindowPage)
            {
                case 0:
                    ui_DrawFeedbackFirstPage();
                    break;

                case 1:
                    ui_DrawFeedbackSecondPage();
                    break;
            }
            spriteBatch.End();
        }
        public void ui_DrawFeedbackFirstPage()
        {
            // A one-second sine cycle drives the side-to-side bob of the selection sword by up to
            // 4 pixels.
            double dPulseAmount = Math.Sin(theGame.dTotalGameSeconds * 2.0 * 3.14);

            dmUIMouseFrameManager theUIMouseManager = theGame.theUIFrames;



            bUI_DrawShadow = true;

            bForceDropShadows = true;

            DrawParchmentBox(320, 50, 20, 8);
            DrawParchmentBox(320, 330, 20, 12);

            string strName = "Feedback " + ButtonPromptCancel;
            string strPageText = "Choose what type of feedback to give:";
            string strMore = "Choose a type of feedback and " + ButtonPromptAccept;





            SetActiveFont(fontNyala48);
            currentLineDrawColor = Color.White;
            DrawString(strName, new Vector2(336, 50 + 16), Color.White);

            SetActiveFont(fontNyala30);
            DrawWordWrappedString(strPageText, new Vector2(336, 140), 910);
            DrawString(strMore, new Vector2(335, 330 + 16), Color.White);

            // Six categories are stacked 32 pixels apart from y 400, and each row has a 600-pixel
            // click frame whose hover sets ui_iSelectedFeedbackType.
            for (int i = 0; i < 6; i++)
            {
                int iYSpot = 400 + i * 32;
                DrawString(ui_strFeedbackCategories[i], new Vector2(420, (float)iYSpot), Color.White);

                ui_mouseFrame tempFrame;
                tempFrame = theUIMouseManager.AddClickFrame(420, iYSpot, 600, 32, 2, "feedback_category_" + i, dmUICallbacks.GameInFeedback0);
                if (theGame.theInput.IsActiveFrame(tempFrame))
                    ui_iSelectedFeedbackType = i;

                if (i == ui_iSelectedFeedbackType)
                {
                    DrawSpriteToScreenCoordinates(GetSpriteByName("ui_sword"), 338 + (int)(4.0 * dPulseAmount), iYSpot, (int)64, (int)20, false);
                }
            }

            SetActiveFont(fontNyala18);
        }
        public void ui_DrawFeedbackSecondPage()
        {
            dmUIMouseFrameManager theUIMouseManager = theGame.theUIFrames;



            bUI_DrawShadow = true;

            bForceDropShadows = true;
            DrawLightBox(320, 50, 20, 20);

            SetActiveFont(fontNyala30);
            // End-of-game feedback uses a generic title; otherwise the title is the chosen
            // category name.
            if (ui_bEndGameFeedback == false)
            {
                DrawString(ui_strFeedbackCategories[ui_iSelectedFeedbackType] + "^7:", new Vector2(336, 50 + 16), Color.White);
            }
            else
            {
                DrawString("Feedback:", new Vector2(336, 50 + 16), Color.White);
            }


            // ui_iSecondFeedbackPageWindowIndex is the focused field: 0 is the message area, 1 is
            // the contact line and 2 is the Send button; a light backing is drawn behind the
            // message area at 0 and behind the contact line otherwise.
            if (ui_iSecondFeedbackPageWindowIndex == 0)
            {
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 120, 608, 320), new Color(0, 0, 0, 128));
            }
            else
            {
                spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 480, 608, 32), new Color(0, 0, 0, 128));
            }

            ui_mouseFrame tempFrame;
            tempFrame = theUIMouseManager.AddFrame(336, 120, 608, 320, 2, "feedback_message");
            tempFrame.funcOnClick = dmUICallbacks.Feedback_MessageWindow;
            tempFrame.RemoveIfFalse = dmUICallbacks.GameInFeedback1;






            SetActiveFont(fontNyala18);
            string strMessage = theGame.mainMenu.strFeedbackMessage;
            string strEmail = theGame.mainMenu.strFeedbackEmail;

            // The blink timer wraps every half second, and the underscore cursor shows in the
            // second quarter-second of each cycle.
            fCursorBlinkTime += (float)theGame.frameDeltaTime;
            if (fCursorBlinkTime > 0.5f)
            {
                fCursorBlinkTime -= 0.5f;
            }

            if (fCursorBlinkTime > 0.25)
            {
                if (ui_iSecondFeedbackPageWindowIndex == 1)
                {
                    // The cursor is appended to local copies only, so the stored message and
                    // contact text never contain it.
                    strEmail = strEmail + '_';
                }
                else if (ui_iSecondFeedbackPageWindowIndex == 0)
                {
                    strMessage = strMessage + '_';
                }
            }

            DrawWordWrappedString(strMessage, new Vector2(340, 124), 930);
            DrawWordWrappedString(strEmail, new Vector2(340, 484), 930);




            SetActiveFont(fontNyala30);
            DrawString("Contact Info", new Vector2(336, 330 + 112), Color.White);




            // These darker layers come after the text, so the unfocused field's text is dimmed
            // too; when Send is focused, only the message area is darkened.
            switch (ui_iSecondFeedbackPageWindowIndex)
            {
                case 0:
                    spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 480, 608, 32), new Color(0, 0, 0, 192));
                    break;

                case 1:
                    spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 120, 608, 320), new Color(0, 0, 0, 192));
                    break;

                case 2:
                    spriteBatch.Draw(m_DebugTexture.Texture, new Rectangle(336, 120, 608, 320), new Color(0, 0, 0, 192));
                    break;
            }



            tempFrame = theUIMouseManager.AddFrame(336, 480, 608, 32, 2, "feedback_email");
            tempFrame.funcOnClick = dmUICallbacks.Feedback_EmailWindow;
            tempFrame.RemoveIfFalse = dmUICallbacks.GameInFeedback1;

            SetActiveFont(fontNyala30);

            tempFrame = theUIMouseManager.AddClickFrame(336, 526, 160, 64, 2, "feedback_send", dmUICallbacks.GameInFeedback1);
            // Hovering Send moves focus to it, which also changes which field the layers above dim
            // on the next frame.
            if (theGame.theInput.IsActiveFrame(tempFrame))
                this.ui_iSecondFeedbackPageWindowIndex = 2;

            if (ui_iSecondFeedbackPageWindowIndex == 2)
            {
                DrawLightBox(336, 526, 5, 2);
                DrawString("Send " + ButtonPromptAccept, new Vector2(336 + 44, 540), EvlatroColor.Yellow);
            }
            else
            {
                DrawDarkBox(336, 526, 5, 2);
                DrawString("Send " + ButtonPromptAccept, new Vector2(336 + 44, 540), Color.White);
            }




            SetActiveFont(fontNyala18);

            // A null input string is replaced with an empty one first, so reading Length cannot
            // fail; 150 typed characters show 3850 remaining.
            if (theGame.mainMenu.strCurrentInputText == null)
            {
                theGame.mainMenu.strCurrentInputText = "";
            }

            DrawString((4000 - theGame.mainMenu.strCurrentInputText.Length).ToString()
                       + " characters remaining", new Vector2(336 + 400 + 4, 526), Color.White);
        }
    }
}
