/*
 * Draws two modal menus for the 2D renderer: the armory screen for crafting the chosen blueprint,
 * and the museum screen for picking a rank of mysterious items to reveal. Both lay themselves out
 * top-down every frame, drawing sprites and text while registering click frames with the game's UI
 * frame manager, so input can mark a row or icon as active. The crafting menu walks the
 * blueprint's requirements (base item, hammer upgrades, then metal tiers) and clears one shared
 * can-craft flag whenever any requirement is missing. That flag decides how the confirm option is
 * drawn. The museum menu opens and closes its own sprite batch, restores the caller's font, and
 * writes the chosen rank back into the dialog.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;



namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        public struct TextureInfo
        {
            public string Name;
            public Texture2D Texture;

        };



        /// <summary>
        /// Draws the confirmation for dmArmory.selectedBlueprint and registers two clickable option
        /// rows, setting dmArmory.iSelectedIdx to the row whose frame is active; with no learned
        /// blueprints it returns after drawing only the backdrop.
        /// </summary>
        public void Armory_DrawCraftSpecificItemMenu()
        {

            // The menu has two choices, craft and the second option, matching the two-iteration
            // option loop below.
            dmArmory.iMenuChoicesCount = 2;

            // Draw menu for the selected item.
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;

            // Get a backing box.
            Rectangle box = Armory_DrawBackdrop();


            // Decay shake.
            if (dmArmory.fFailShake > 0)
            {
                // fFailShake counts down by frame time; while it stays above zero the craft option
                // jitters, and a slightly negative leftover simply reads as off in the > 0 tests.
                dmArmory.fFailShake -= (float)theGame.frameDeltaTime;
            }

            // Content starts 96 pixels in from the backdrop's left edge, at a fixed screen y of
            // 200 whatever the box height.
            Vector2 vStartDraw = new Vector2(box.X + 96, 200);

            if (dmArmory.learnedBlueprints == null || dmArmory.learnedBlueprints.Count == 0)
            {
                return;
            }

            dmBlueprintData blue = (dmBlueprintData)dmArmory.selectedBlueprint;
            dmHero hero = theGame.dungeonMans;
            dmItem baseItemArchetype = blue.GetBaseItemArchetype();

            bool bCanCraft = true;

            // Draw the necessary components.
            DrawStringCentered("",
                               new Vector2((float)box.Center.X, (float)box.Y + 30),
                               Color.White);

            // yAdvance is the running vertical offset below vStartDraw: each 64-pixel sprite row
            // adds 66, each metal line adds 30.
            int yAdvance = 66;
            // DRAW ITEM FIRST.
            if (baseItemArchetype != null)
            {
                // The hero must already carry an item of the base archetype; if not, the sprite is
                // drawn gray at alpha 96 and crafting is blocked.
                dmItem extantItem = hero.GetItemInInventoryOfThisArchetype(baseItemArchetype.ArchetypeName);
                Color colorDraw = Color.White;
                if (extantItem == null)
                {
                    bCanCraft = false;
                    colorDraw = Color.Gray;
                    colorDraw.A = 96;
                }

                DrawSpriteToScreenCoordinates(GetSpriteByName(baseItemArchetype.spriteName),
                                              (int)vStartDraw.X, (int)vStartDraw.Y,
                                              64, 64, false, colorDraw);

                SetActiveFont(fontNyala24);
                // Alpha goes back to 255 so the name is opaque even when the sprite was faded,
                // while the gray tint still marks a missing item.
                colorDraw.A = 255;
                DrawString(baseItemArchetype.Name,
                     new Vector2(vStartDraw.X + 70, vStartDraw.Y + 8), colorDraw);

                // Draw each hammer requirement as well.
                bool bHammerFound;
                // Each required hammer upgrade takes its own row, and any hammer the hero lacks
                // blocks crafting; two required hammers move yAdvance from 66 to 198.
                foreach (string sUpgradeNeeded in blue.hammerUpgradesRequired)
                {
                    bHammerFound = false;
                    if (hero.HasHammerOfType(sUpgradeNeeded))
                    {
                        bHammerFound = true;
                    }
                    colorDraw = Color.White;
                    if (!bHammerFound)
                    {
                        bCanCraft = false;
                        colorDraw = Color.Gray;
                        colorDraw.A = 96;
                    }

                    DrawSpriteToScreenCoordinates(GetSpriteByName("upgrade_hammer_sprite"),
                                              (int)vStartDraw.X, (int)vStartDraw.Y + yAdvance,
                                              64, 64, false, colorDraw);

                    // The hammer's display name comes from the magic modifier registered under the
                    // same upgrade string.
                    dmMagicModifier modifier = dmUtilities.theGame.GetMagicModifierInfo(sUpgradeNeeded);
                    string sName = "";
                    string sDescription = "";
                    modifier.GetNameAndDescription(ref sName, ref sDescription);

                    sName = "Ⱥ ޣ ় ੳ " + sName;

                    SetActiveFont(fontNyala24);
                    colorDraw.A = 255;

                    DrawString(sName,
                         new Vector2(vStartDraw.X + 70, vStartDraw.Y + yAdvance + 8), colorDraw);
                    yAdvance += 66;
                }

                // And each metal that is required. We draw these out differently, because you can't
                // "supply the wrong" alloy - you can only be missing a certain amount of alloy.
                Color metalColor;
                int iMetalRequired;
                string sMetalLine;
                // metalRequired is indexed 0 to 4 while tiers are 1-based, hence i+1 for the name
                // and affordability lookups; only nonzero entries get a line, so {0,3,0,0,0} draws
                // one line for tier 2 and adds 30 to yAdvance.
                for (int i = 0; i < 5; i++)
                {
                    if (blue.metalRequired[i] != 0)
                    {
                        iMetalRequired = blue.metalRequired[i];
                        sMetalLine = iMetalRequired.ToString() + " " + dmArmory.GetElementNameForTier(i+1);


                        // Only the amount is checked, so a shortfall grays the line and blocks
                        // crafting, without the faded alpha used for items and hammers.
                        if (dmArmory.CanAffordUpgrade(iMetalRequired, i+1))
                        {
                            metalColor = Color.White;
                        }
                        else
                        {
                            metalColor = Color.Gray;
                            bCanCraft = false;
                        }
                        DrawString(sMetalLine, new Vector2(vStartDraw.X, vStartDraw.Y + yAdvance), metalColor);

                        yAdvance += 30;
                    }
                }

            }
            else
            {
                // Without a base archetype no requirements are drawn and crafting is blocked.
                bCanCraft = false;
            }

            // And we've got standardized confirm/cancel options on this thing.
            yAdvance += 80;

            // Option 0 carries the blueprint's item name only when every requirement was met;
            // option 1 is fixed.
            string[] options = new string[] {
                bCanCraft ? ("" +  blue.GetItemName() + "!") : "",
                "ހ ľ ć"
            };

            // The first option's offset is kept so the sword and highlight land at iyOptionStart +
            // index * 28, matching the 28-pixel row step.
            int iyOptionStart = yAdvance;
            for (int i = 0; i < 2; i++)
            {
                int yDraw = (int)vStartDraw.Y + yAdvance;
                int xDraw = (int)vStartDraw.X + 70;
                Color cShadow = Color.White;
                if (i == 0 && !bCanCraft)
                    cShadow = Color.Gray;

                // For non-negative random values each axis moves by -2 to +2 pixels per frame
                // while the shake lasts.
                if (i == 0 && dmArmory.fFailShake > 0)
                {// do the shake.
                    xDraw += -2 + (dmUtilities.RandomInt() % 5);
                    yDraw += -2 + (dmUtilities.RandomInt() % 5);
                }
                DrawString(options[i], new Vector2(xDraw, yDraw), cShadow);

                // The hit area uses the unshaken position, spans the full backdrop width and is 24
                // pixels tall; both rows share the Armory_InDecideCraft callback and differ only
                // by the index suffix in the frame name.
                ui_mouseFrame frameP = theUIFrames.AddClickFrame((int)vStartDraw.X, (int)vStartDraw.Y + yAdvance, box.Width, 24, 2, "armory_craft_craftitem_" + i, dmUICallbacks.Armory_InDecideCraft);

                // An active frame makes this row the current selection.
                if (theGame.theInput.IsActiveFrame(frameP))
                {
                    dmArmory.iSelectedIdx = i;
                }

                yAdvance += 28;
            }

            // Also, draw the selection sword sprite.
            DrawSelectSword(new Vector2((int)vStartDraw.X + 64, (int)vStartDraw.Y + iyOptionStart + (dmArmory.iSelectedIdx * 28)));

            // And draw select text.
            if (dmArmory.iSelectedIdx < 2)
            {
                // The selected option is redrawn in yellow over its earlier text, except an
                // unavailable craft option, where the method returns so it stays gray.
                Color cDraw = EvlatroColor.Yellow;
                if (!bCanCraft && (dmArmory.iSelectedIdx == 0))
                    return;
                DrawString(options[dmArmory.iSelectedIdx],
                         new Vector2((int)vStartDraw.X + 70, (int)vStartDraw.Y + iyOptionStart + (dmArmory.iSelectedIdx * 28)), cDraw);
            }

        }


        /// <summary>
        /// Draws the museum's five item-rank icons inside its own spriteBatch Begin/End, so it must
        /// run outside any open batch; the highlighted rank is dialog.iSelectedItemRank when the
        /// mouse is hidden, otherwise only the rank whose icon frame is active.
        /// </summary>
        public void Museum_DrawRevealItemsMenu(ui_identifyMysteriousItemsDialog dialog)
        {
            this.spriteBatch.Begin();
            Vector2 vStartLoc = new Vector2(100, 100);
            dmGame theGame = dmUtilities.theGame;
            dmUIMouseFrameManager theUIFrames = theGame.theUIFrames;

            // Catchall frame for anything else in here.
            ui_mouseFrame frame = theUIFrames.AddFrame(0, 0, (int)this.fWindowXSize, (int)this.fWindowYSize, 0, "armory_backdrop");
            // The full-window catch-all frame is tied to museum item mode through its
            // RemoveIfFalse callback.
            frame.RemoveIfFalse = dmUICallbacks.GameInMuseumItemMode;

            // Draw parchment box with all the options as mouse frames.
            DrawParchmentBox((int)vStartLoc.X, (int)vStartLoc.Y, 16, 10);

            int iSelectShade = dialog.iSelectedItemRank;
            if (!theGame.theInput.bHideMouse)
            {
                // With the mouse visible the stored rank is dropped, so nothing is highlighted
                // unless the pointer is over an available icon.
                iSelectShade = -1;
            }

            EvlatroSpriteFont oldFont = activeFont;
            SetActiveFont(fontNyala30);


            // Draw each item.
            for (int i = 0; i < 5; i++)
            {
                // Slot i shows rank i+1; icons sit 96 pixels apart, so i = 2 lands at x = 100 + 32
                // + 192 = 324, y = 250.
                Vector2 vDraw = new Vector2(vStartLoc.X + 32 + (i * 96), vStartLoc.Y + 150);

                if (dialog.HasItemsOfRank(i + 1))
                {
                    DrawSpriteToScreenCoordinates(dialog.itemIcons[i], (int)vDraw.X, (int)vDraw.Y, 64, 64, false);

                    frame = theUIFrames.AddClickFrame(
                            (int)vDraw.X, (int)vDraw.Y, 64, 64, 1,
                            "museum_identify_0" + i,
                            dmUICallbacks.GameInMuseumItemMode);

                    if (theGame.theInput.IsActiveFrame(frame))
                    {
                        iSelectShade = i;
                    }

                }
                else
                {
                    // An empty rank's frame is disabled by the same name it would have been added
                    // under, and its icon is darkened to (90, 90, 90).
                    theUIFrames.DisableFrame("museum_identify_0" + i);
                    DrawSpriteToScreenCoordinates(dialog.itemIcons[i],
                        (int)vDraw.X, (int)vDraw.Y, 64, 64, false,
                                         new Color(90, 90, 90, 255));
                }

                // Also, draw the count of them.
                int iItemCount = dialog.GetMuseumItemCount(i + 1);
                Color cDraw = (iItemCount > 0) ? Color.White : Color.Gray;
                DrawStringCentered(iItemCount.ToString(), new Vector2(vDraw.X + 32, vDraw.Y + 62), cDraw);

            }

            // Draw the selected one.
            if (iSelectShade != -1)
            {
                // The selected icon is redrawn at 80x80 and shifted 8 pixels up and left so it
                // grows evenly around the 64x64 slot; the count text adds those 8 back to stay
                // aligned and is drawn in yellow.
                Vector2 vDraw = new Vector2(vStartLoc.X + 32 + (iSelectShade * 96), vStartLoc.Y + 150);
                vDraw.X -= 8;
                vDraw.Y -= 8;

                DrawSpriteToScreenCoordinates(dialog.itemIcons[iSelectShade], (int)vDraw.X, (int)vDraw.Y, 80, 80, false);

                int iItemCount = dialog.GetMuseumItemCount(iSelectShade + 1);
                Color cDraw = (iItemCount > 0) ? Color.White : Color.Gray;
                DrawStringCentered(iItemCount.ToString(), new Vector2((int)vDraw.X + 32 + 8, (int)vDraw.Y + 62 + 8), Color.Yellow);

                // This is what focus searches for when the Attack button is released.
                dialog.iSelectedItemRank = iSelectShade;
            }


            // Draw text instructions.
            Vector2 vTextDraw = vStartLoc;
            // Instruction text is centered 256 pixels right of the panel's left edge.
            vTextDraw.X += 256;
            vTextDraw.Y += 24;

            SetActiveFont(fontNyala24);
            DrawStringCentered("",
                                vTextDraw, Color.White);
            vTextDraw.Y += 24;
            DrawStringCentered("ր ݅ ܺ ݈ \u0600 ˱ ੯ ",
                                vTextDraw, Color.White);

            if (iSelectShade > -1)
            {
                // The selected rank's name comes from the archetype whose name ends in that rank's
                // number, 1 to 5.
                dmItem selectedArchetype = theGame.GetItemArchetype("academyitem_mysterious_item_0" + (iSelectShade + 1));
                string sDrawName = selectedArchetype.Name;

                vTextDraw.Y = vStartLoc.Y + 110;
                DrawStringCentered(sDrawName, vTextDraw, EvlatroColor.Orange);
            }

            vTextDraw.Y = vStartLoc.Y + 264;
            // The bottom instruction line depends on whether the mouse is hidden.
            if (theGame.theInput.bHideMouse)
            {
                DrawStringCentered("",
                               vTextDraw, Color.White);
            }
            else
            {
                DrawStringCentered("٬ Ǵ \u0600 ˱ հ ঝ ; ੯ ",
                                vTextDraw, Color.White);
            }

            // The caller's font is restored before the batch ends, so later drawing is unaffected
            // by the fonts set here.
            SetActiveFont(oldFont);
            this.spriteBatch.End();

        }
    };
};
