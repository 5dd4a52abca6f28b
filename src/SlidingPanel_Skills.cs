/*
 * Lays out and draws a side panel with ten hotbar slots and, when opened, a masteries view with
 * category tabs and the perk grid of the selected category. Draw loads the panel's sprites on its
 * first call, and Update reads spriteBackground.Width, so Draw must run once before Update. Update
 * steps each slot's slide-out and click rectangle. Draw paints the slots, then, while the view is
 * visible, the banner, the perk grid and the tabs. Selection passes through selectedMastery and
 * selectedPerk, which are cleared at the start of each Draw and filled by the perk grid, and
 * through renderer fields that persist between frames.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
          public class SlidingPanel_Skills : dmUISlidingPanel
          {
                    #region Sprites
                    /// <summary>
                    /// Set by GetSprites; Draw checks it so the four sprite lookups run only on the
                    /// first Draw.
                    /// </summary>
                    bool bSpritesLoaded = false;
                    /// <summary>
                    /// Its Width sets the panel's slide distance and speed in Update and the hotbar
                    /// column's x position in Draw; it is null until the first Draw.
                    /// </summary>
                    dmSprite spriteBackground;
                    /// <summary>
                    /// Sizes every hotbar slot: its height is the vertical step between slots, and
                    /// half its width is how far a slot slides out.
                    /// </summary>
                    dmSprite spriteHotbarButtonCore;
                    dmSprite spriteFancyTextBar;
                    dmSprite spriteUnspentPointsBlock;
                    #endregion

                    /// <summary>
                    /// Slide state for one hotbar slot or one mastery category tab. Because it is a
                    /// struct, it is changed through the array element, as in
                    /// sideButtons[i].UpdateSlide(); a call on a local copy would leave the array
                    /// unchanged.
                    /// </summary>
                    public struct SidePanelHotbarData
                    {
                              public ui_mouseFrame_DragAndDrop myButton;
                              /// <summary>
                              /// Current slide-out in pixels, kept between 0 and iMaxSlideValue by
                              /// UpdateSlide.
                              /// </summary>
                              public int iSlideoutValue;
                              public int iMaxSlideValue;
                              /// <summary>
                              /// Only the sign matters: negative slides in, positive slides out,
                              /// and zero holds the current offset.
                              /// </summary>
                              public int iSlideDelta;
                              public int iHotbarSlot;
                                        
                              /// <summary>
                              /// Steps 2 pixels per call toward the chosen end and clamps there.
                              /// With iMaxSlideValue 32, a slot at 0 needs 16 calls to reach 32. An
                              /// odd maximum such as 31 is reached through the clamp: 30 steps to
                              /// 32, which is cut back to 31.
                              /// </summary>
                              public void UpdateSlide( )
                              {
                                        if ( iSlideDelta < 0 )
                                        {
                                                  iSlideoutValue -= 2;
                                                  if ( iSlideoutValue < 0 )
                                                            iSlideoutValue = 0;
                                        }
                                        else if ( iSlideDelta > 0 )
                                        {
                                                  iSlideoutValue += 2;
                                                  if ( iSlideoutValue > iMaxSlideValue )
                                                            iSlideoutValue = iMaxSlideValue;
                                        }
                              }
                    }
                    /// <summary>
                    /// Hotbar slots indexed 0 to 9. Update and Draw index all ten, so the array
                    /// must hold at least ten entries before either of them runs.
                    /// </summary>
                    public SidePanelHotbarData[] sideButtons;
                    /// <summary>
                    /// Slide state for the eight visible category-tab slots. DrawMasteriesButtons
                    /// creates it on first use, and Update skips it while it is still null.
                    /// </summary>
                    public SidePanelHotbarData[] masteryButtons;
                    /// <summary>
                    /// Index into masteryColumnTabs of the first tab considered for the visible
                    /// window. DrawMasteriesButtons clamps it, so callers may push it past either
                    /// end.
                    /// </summary>
                    public int iFirstMasteryIdx = 0;

                    /// <summary>
                    /// Set by DrawMasteriesInCatergoryOnBanner to the highlighted perk's mastery
                    /// and read later in the same Draw for the description box. It is cleared at
                    /// the start of every Draw, so null means nothing is highlighted this frame.
                    /// </summary>
                    dmMastery selectedMastery = null;
                    /// <summary>
                    /// Same lifetime as selectedMastery: it holds the highlighted perk from the
                    /// perk-grid step of one Draw until the next Draw begins.
                    /// </summary>
                    public dmPerk selectedPerk = null;

                    /// <summary>
                    /// Looks up the four panel sprites by name and marks them loaded. Draw calls it
                    /// before anything reads these sprites.
                    /// </summary>
                    void GetSprites( wg2DRenderer theRenderer )
                    {
                              spriteBackground = theRenderer.GetSpriteByName( "ui_ook_masteries_background" );
                              spriteHotbarButtonCore = theRenderer.GetSpriteByName( "ui_ook_masteries_panel_hotbar_button_core" );
                              spriteFancyTextBar = theRenderer.GetSpriteByName( "ui_ook_masteries_fancy_bar" );
                              spriteUnspentPointsBlock = theRenderer.GetSpriteByName( "ui_ook_masteries_unspent_points" );
                              bSpritesLoaded = true;
                    }

                    /// <summary>
                    /// Puts a power into a hotbar slot. iSlot is 1-based: slot 1 writes
                    /// sideButtons[0], and slot 10 writes sideButtons[9], which Draw labels 0. A
                    /// slot of 0 gives index -1 and throws. The archetype name is stored both as
                    /// the held ID and as the tooltip source, and bDrawPowerIcon makes Draw use the
                    /// power's icon.
                    /// </summary>
                    public void AddSkillToSlotViaHotkeyPress( int iSlot, dmSpecialPower power )
                    {
                              iSlot--;
                              sideButtons[ iSlot ].myButton.bDrawPowerIcon = true;
                              sideButtons[ iSlot ].myButton.strHeldArchetypeOrID = power.ArchetypeName;
                              sideButtons[ iSlot ].myButton.specialPowerToMakeIntoTooltip = power.ArchetypeName;
                    }

                    /// <summary>
                    /// Puts an item archetype into a 1-based hotbar slot, with the same index rule
                    /// as AddSkillToSlotViaHotkeyPress. bHotbarButtonContainsItem makes Draw show
                    /// the held count and darken the slot when the count is zero or less.
                    /// </summary>
                    public void AddItemToSlotViaHotkeyPress( int iSlot, string strItemArchetype )
                    {
                              iSlot--;
                              sideButtons[ iSlot ].myButton.bDrawPowerIcon = false;
                              sideButtons[ iSlot ].myButton.bHotbarButtonContainsItem = true;
                              sideButtons[ iSlot ].myButton.strHeldArchetypeOrID = strItemArchetype;

                              dmGame theGame = dmUtilities.theGame;
                              // A temporary item is spawned only to take its sprite and pickup
                              // sound, and it is removed again straight after. When spawning
                              // returns null, no sound plays and the slot keeps whatever icon it
                              // had before.
                              dmItem item = theGame.SpawnItemFromArchetype( strItemArchetype );
                              if ( item != null )
                              {
                                        dmAudio.PlayUIFX( item.GetPickupSFX() );
                                        sideButtons[ iSlot ].myButton.icon = item.sprite;
                                        item.RemoveMeFromGame( theGame );
                              }
                    }

                    /// <summary>
                    /// Runs every frame. It wires the mastery scroll callbacks once and sets the
                    /// panel's slide geometry from the background width. It then moves each hotbar
                    /// slot toward out or in and lays out its click rectangle. Last, it registers
                    /// the skills slide button and the menu button below the final slot.
                    /// </summary>
                    public override void Update( float fFrameTime )
                    {
                              base.Update( fFrameTime );

                              dmGame theGame = dmUtilities.theGame;
                              dmUIMouseFrameManager theFrames = theGame.theUIFrames;
                              dmInput theInput = theGame.theInput;

                              // onPulse is null only until the first Update wires it, so both
                              // scroll buttons are set once. The button stored as
                              // masteryButtonDown scrolls down, and masteryButtonUp scrolls up.
                              if ( theFrames.masteryButtonDown.onPulse == null )
                              {
                                        theFrames.masteryButtonDown.onPulse = new ui_scrollButton.UiFrameScrollButtonDown( dmUICallbacks.MoveMasteryScrollbarDown );
                                        theFrames.masteryButtonUp.onPulse = new ui_scrollButton.UiFrameScrollButtonDown( dmUICallbacks.MoveMasteryScrollbarUp );
                              }

                              int iSpriteHeight, i;

                              //panel in needs to know how wide it is in order to work properly.
                              iSpriteHeight = spriteBackground.Width;

                              // iSpriteHeight holds the background's width here. The slide speed
                              // is five widths per second, and vPanelIn puts the panel its full
                              // width to the left of x = 0, so its right edge meets the screen
                              // edge when it is in.
                              iSlidePXPerSecond = iSpriteHeight * 5;
                              vPanelIn = new Vector2( -iSpriteHeight, 0 );

                              // Slots stack downward from the panel's top, each one hotbar-core
                              // height below the last.
                              int yPos = (int)vPanelLocation.Y;

                              for ( i = 0; i < 10; i++ )
                              {
                                        // A slot slides out by half its width; with a 64-pixel
                                        // core it can move 32 pixels.
                                        sideButtons[ i ].iMaxSlideValue = spriteHotbarButtonCore.Width / 2;

                                        sideButtons[ i ].iHotbarSlot = i;
                                        sideButtons[ i ].myButton.iHotbarSlot = i;

                                        // A slot slides out while it is the active mouse frame,
                                        // holds an item object or holds a non-empty archetype ID.
                                        // Only an empty slot that is not hovered slides back in.
                                        if ( theInput.activeMouseFrame == sideButtons[ i ].myButton || sideButtons[ i ].myButton.containedItem != null
                                                   || ( sideButtons[ i ].myButton.strHeldArchetypeOrID != null && sideButtons[ i ].myButton.strHeldArchetypeOrID != "" ) )
                                        {
                                                  sideButtons[ i ].iSlideDelta = 1;
                                        }
                                        else
                                                  sideButtons[ i ].iSlideDelta = -1;

                                        sideButtons[ i ].UpdateSlide( );
                                        // The click rectangle sits at the panel's right edge with
                                        // no slide offset. Draw paints the slot at that edge minus
                                        // iMaxSlideValue plus iSlideoutValue, so the two line up
                                        // once the slot is fully out.
                                        sideButtons[ i ].myButton.rect = new Rectangle( (int)vPanelLocation.X + iSpriteHeight, yPos, spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height );


                                        yPos += spriteHotbarButtonCore.Height;
                                        // The eight mastery tab slots share this loop, so they
                                        // also step once per Update. Their iSlideDelta is set in
                                        // DrawMasteriesButtons.
                                        if ( i < 8 && masteryButtons != null )
                                        {
                                                  masteryButtons[ i ].UpdateSlide();
                                        }
                              }

                              //now skill slide out
                              slideButton = theFrames.AddFrame( 0, yPos + 16, 64, 64, 1, "skillspanel_slidebutton" );
                              // The slide button and the main-menu button sit 16 and 80 pixels
                              // below the last hotbar slot, matching the two 64-pixel sprites that
                              // Draw paints below the slots.
                              slideButton.bActive = true;
                              slideButton.funcOnClick = dmUICallbacks.ChangeSkillsSlideState;

                              ui_mouseFrame frame = theFrames.AddFrame( 0, yPos + 80, 64, 64, 1, "menupanel_openbutton" );
                              frame.bActive = true;
                              frame.funcOnClick = dmUICallbacks.OpenMainGameMenu;
                    }

                    /// <summary>
                    /// Paints the hotbar every frame and the masteries view only while it is
                    /// visible. Order matters: the selection fields are cleared first, the perk
                    /// grid then fills them and spends the select press, the description box reads
                    /// them, and base.Draw runs last so its output sits on top.
                    /// </summary>
                    public override void Draw( float fFrameTime )
                    {
                              selectedMastery = null;
                              selectedPerk = null;

                              dmGame theGame = dmUtilities.theGame;
                              wg2DRenderer theRenderer = theGame.theRenderer;

                              // The first Draw loads the sprites. Every later use of them,
                              // including the one in Update, depends on this call having run.
                              if ( !bSpritesLoaded  )
                                        GetSprites( theRenderer );

                              // Slots are drawn starting iMaxSlideValue to the left of the
                              // background's right edge. Example: with the panel in at X = -400, a
                              // 400-wide background and a maximum slide of 32, a slot is drawn at
                              // x = -32 when slid in and at x = 0 when fully out.
                              Vector2 drawLoc = new Vector2( vPanelLocation.X + spriteBackground.Width - sideButtons[ 0 ].iMaxSlideValue,
                                        vPanelLocation.Y + 10 );

                              for ( int i = 0; i < 10; i++ )
                              {
                                        int xPos = (int)drawLoc.X + sideButtons[ i ].iSlideoutValue;
                                        theRenderer.DrawSpriteToScreenCoordinates( spriteHotbarButtonCore, xPos, (int)drawLoc.Y, spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height, false );

                                        ui_mouseFrame_DragAndDrop iframe = sideButtons[ i ].myButton;

                                        //draw contained powers.
                                        dmSpecialPower specPow = null;
                                        // The held ID is treated as a power only if it names
                                        // generation data. GetSpecialPowerOrUseDefault then swaps
                                        // in the player's own version of that power.
                                        if ( theGame.CheckExistsGenerationData( iframe.strHeldArchetypeOrID ) )
                                        {
                                                  specPow = (dmSpecialPower)theGame.GetGenerationDataArchetype( iframe.strHeldArchetypeOrID );
                                                  specPow = theGame.dungeonMans.GetSpecialPowerOrUseDefault( specPow );
                                        }

                                        Rectangle rect = new Rectangle( xPos, (int)drawLoc.Y, spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height );

                                        // A non-empty held ID takes precedence over containedItem.
                                        // It shows either the power icon or the stored item icon,
                                        // depending on bDrawPowerIcon.
                                        if ( iframe.strHeldArchetypeOrID != null && iframe.strHeldArchetypeOrID != "" )
                                        {
                                                  if ( iframe.bDrawPowerIcon )
                                                            theRenderer.DrawPowerIconToScreen( rect, specPow, true, false );
                                                  else
                                                            theRenderer.DrawSpriteToScreenCoordinates( iframe.icon, xPos, (int)drawLoc.Y, spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height, false );
                                        }
                                        else
                                                  if ( iframe.containedItem != null )
                                                  {
                                                            theRenderer.DrawSpriteToScreenCoordinates( iframe.containedItem.sprite, xPos, (int)drawLoc.Y, spriteHotbarButtonCore.Width, spriteHotbarButtonCore.Height, false );
                                                  }


                                        //button id
                                        theRenderer.SetActiveFont( theRenderer.fontNyala18 );
                                        // Labels run 1 to 9 and then 0: for i = 9 the text "10" is
                                        // replaced by "0".
                                        string strNum = ( i + 1 ).ToString();
                                        if ( strNum == "10" )
                                                  strNum = "0";
                                        theRenderer.DrawString( strNum, new Vector2( xPos + 38, drawLoc.Y + 34 ), Color.White );

                                        //draw remaining item count.
                                        if ( iframe.bHotbarButtonContainsItem )
                                        {
                                                  // Item slots show how many items are held. At zero
                                                  // or below, the slot is darkened with a
                                                  // half-transparent black (alpha 128 of 255).
                                                  theRenderer.DrawString( iframe.iNumHeldItems.ToString(), new Vector2( xPos + 38, drawLoc.Y + 4 ), EvlatroColor.Yellow );

                                                  if ( iframe.iNumHeldItems <= 0 )
                                                            theRenderer.DrawDebugTexture( rect, new Color( 0, 0, 0, 128 ) );
                                        }
                                        else if ( specPow != null )
                                        {
                                                  //if player doesn't have this power, draw a locked overlay
                                                  bool bHasPower = false;

                                                  // A power slot is darkened unless a usable power has
                                                  // the same archetype name. The loop continues after
                                                  // a match, which only sets the flag again.
                                                  foreach ( dmSpecialPower ePower in theGame.dungeonMans.GetUsablePowers( ) )
                                                  {
                                                            if ( ePower.ArchetypeName == specPow.ArchetypeName )
                                                                      bHasPower = true;
                                                  }

                                                  if ( !bHasPower )
                                                            theRenderer.DrawDebugTexture( rect, new Color( 0, 0, 0, 128 ) );
                                        }

                                        drawLoc.Y += ( spriteHotbarButtonCore.Height );
                              }

                              // The pull-out and open-menu sprites are drawn before the visibility
                              // check, so they appear even when the masteries view is hidden.
                              theRenderer.DrawSpriteToScreenCoordinates( theRenderer.sprite_skills_and_masteries_pullout,
                                        0, (int)drawLoc.Y + 16, 64, 64, false );

                              //draw open menu button
                              theRenderer.DrawSpriteToScreenCoordinates( theRenderer.sprite_open_menu_button,
                                        0, (int)drawLoc.Y + 80, 64, 64, false );

                              // With masteries mode off and the panel fully closed, Draw stops
                              // here. This also skips the mask panel frame and base.Draw.
                              if ( !theGame.bShowMasteriesMode && slideState == SlidingPanelState.closed )
                                        return;

                              //-----------------

                              //draw background
                              theRenderer.DrawSpriteToScreenCoordinates( spriteBackground, (int)vPanelLocation.X, (int)vPanelLocation.Y, spriteBackground.Width, spriteBackground.Height, false );

                              //draw scroll bars -- has to happen after background but before the box
                              this.DrawMasteryScrollbars( theGame.theUIFrames );

                              // The current category comes from the renderer's
                              // iMasteryColumnIndex, which also drives the perk grid and the tab
                              // highlight. The banner is stretched to a fixed 329 by 552 at a
                              // fixed offset inside the panel.
                              MasteryLeftColumnTab tab = theRenderer.masteryColumnTabs[ theRenderer.iMasteryColumnIndex ];

                              dmSprite bannerSprite = tab.backgroundBannerSprite;
                              theRenderer.DrawSpriteToScreenCoordinates( bannerSprite, (int)vPanelLocation.X + 87, (int)vPanelLocation.Y + 43, 329, 552, false );

                              //title
                              EvlatroSpriteFont oldFont = theRenderer.GetActiveFont( );
                              theRenderer.SetActiveFont( theRenderer.fontNyala30 );
                              // iXLoc is the horizontal centre line of the banner area, 245 pixels
                              // right of the panel's left edge. The title, the points block and
                              // the perk rows are all centred on it; a title 100 pixels wide
                              // starts at panel X + 195.
                              int iXLoc = 245 + (int)vPanelLocation.X;

                              Vector2 v = theRenderer.MeasureString( tab.strTitle );
                              theRenderer.DrawString( tab.strTitle, new Vector2( iXLoc - v.X / 2, vPanelLocation.Y + 72 ), Color.White );

                              theRenderer.DrawSpriteToScreenCoordinates( spriteFancyTextBar, (int)vPanelLocation.X + 118, (int)vPanelLocation.Y + 102,
                                        spriteFancyTextBar.Width, spriteFancyTextBar.Height, false );

                              //points remaining?
                              if ( theGame.dungeonMans.iUnspentMasteryPoints > 0 )
                              {
                                        // Shown only while points are unspent. The block is
                                        // centred on iXLoc at the panel's top, the count is drawn
                                        // over it, and the pluralized label goes 28 pixels lower.
                                        int iNumUnspentPoints = theGame.dungeonMans.iUnspentMasteryPoints;
                                        theRenderer.DrawSpriteToScreenCoordinates( spriteUnspentPointsBlock, iXLoc - ( spriteUnspentPointsBlock.Width / 2 ),
                                                  (int)vPanelLocation.Y, spriteUnspentPointsBlock.Width, spriteUnspentPointsBlock.Height, false );

                                        theRenderer.DrawStringCentered( "^l" + iNumUnspentPoints.ToString( ) + "^7", new Vector2( iXLoc, vPanelLocation.Y ), Color.White, -1 );
                                        theRenderer.SetActiveFont( theRenderer.fontNyala18 );
                                        theRenderer.DrawStringCentered( dmUtilities.Pluralize( "point", iNumUnspentPoints ) + " unspent", new Vector2( iXLoc, vPanelLocation.Y + 28 ), Color.White, -1 );
                              }

                              //draw mastery buttons in the selected category.
                              DrawMasteriesInCatergoryOnBanner( (int)vPanelLocation.X, (int)vPanelLocation.Y + 175, iXLoc );
                              // That Draw has used the press, whether or not a perk was highlighted.
                              theRenderer.bPerkSelectButtonPressed = false;

                              theRenderer.SetActiveFont( theRenderer.fontNyala18 );
                              //draw selected mastery description
                              if ( selectedMastery != null && slideState != SlidingPanelState.closed && slideState != SlidingPanelState.sliding_in )
                              {
                                        // The description box needs a perk highlighted by the grid
                                        // above and a panel that is open or sliding out; it is not
                                        // drawn while the panel is closed or sliding in. Its
                                        // position (516, 32) is fixed on screen rather than
                                        // relative to the panel.
                                        Vector2 loc = new Vector2( 516, 32 );

                                        theRenderer.DrawParchmentBox( (int)loc.X, (int)loc.Y, 22, 6 );
                                        theRenderer.SetActiveFont( theRenderer.fontNyala30 );
                                        theRenderer.DrawString( "ĕ ޕ ੳ " + selectedMastery.strMasteryName, loc + new Vector2( 24, 24 ), Color.White );

                                        theRenderer.SetActiveFont( theRenderer.fontNyala24 );
                                        theRenderer.DrawSpriteToScreenCoordinates( 
                                                  spriteFancyTextBar, (int)loc.X + 24, (int)loc.Y + 56, spriteFancyTextBar.Width, spriteFancyTextBar.Height, false );

                                        theRenderer.DrawWordWrappedString( selectedMastery.strMasteryDescription,
                                                  loc + new Vector2( 24, 76 ), (int)loc.X + 672 );

                                        // The shared tooltip is fed here only while bHideMouse is
                                        // set; with the mouse shown, the perk frames carry their
                                        // own tooltips. Only one of tooltipPerk and tooltipPower
                                        // is left non-null: the perk itself or, if the perk names
                                        // a power in strPowerOnIconDrag, the player's version of
                                        // that power.
                                        if ( selectedPerk != null && theGame.theInput.bHideMouse )
                                        {
                                                  //draw perk description
                                                  if ( string.IsNullOrEmpty( selectedPerk.strPowerOnIconDrag ) )
                                                  {
                                                            theGame.mainTooltip.tooltipPerk = selectedPerk;
                                                            theGame.mainTooltip.tooltipPower = null;
                                                  }
                                                  else
                                                  {
                                                            dmSpecialPower specPow = (dmSpecialPower)theGame.GetGenerationDataArchetype( selectedPerk.strPowerOnIconDrag ); 
                                                            specPow = theGame.dungeonMans.GetSpecialPowerOrUseDefault( specPow );

                                                            theGame.mainTooltip.tooltipPerk = null;
                                                            theGame.mainTooltip.tooltipPower = specPow;
                                                  }
                                        }
                              }
                              
                              // The font saved before the title is restored before the tabs are
                              // drawn.
                              theRenderer.SetActiveFont( oldFont );
                              //draw mastery category buttons
                              DrawMasteriesButtons( (int)vPanelLocation.X, (int)vPanelLocation.Y + 48 );

                              // A full-screen 1280 by 800 frame at layer -1, removed once the game
                              // leaves masteries mode.
                              ui_mouseFrame maskpanel = theGame.theUIFrames.AddFrame( 0, 0, 1280, 800, -1, "masteries_backpanel" );
                              maskpanel.RemoveIfFalse = dmUICallbacks.GameInMasteriesMode;

                              //now the base has to be drawn after so it'll appear over the masteries panel.
                              base.Draw( fFrameTime );
                    }

                    /// <summary>
                    /// Draws up to eight visible category tabs in a column, starting at
                    /// iFirstMasteryIdx. It registers a click frame for each tab that selects the
                    /// category, and it sets each tab slot's slide direction for Update to apply.
                    /// </summary>
                    private void DrawMasteriesButtons( int xPos, int yPos )
                    {
                              dmGame theGame = dmUtilities.theGame;
                              dmInput theInput = theGame.theInput;
                              dmUIMouseFrameManager theFrames = theGame.theUIFrames;

                              wg2DRenderer theRenderer = theGame.theRenderer;

                              // Created on first use; until then, Update has no tab slots to step.
                              if ( masteryButtons == null )
                                        masteryButtons = new SidePanelHotbarData[ 8 ];

                              // The first clamp keeps a negative index out of the comparison
                              // below, and the second handles lists shorter than eight. Example:
                              // with 12 tabs, an index of 10 becomes 4; with 5 tabs, 5 - 8 = -3,
                              // which is raised to 0.
                              if ( iFirstMasteryIdx < 0 )
                                        iFirstMasteryIdx = 0;

                              // The first visible index is clamped so that eight tabs fit; with
                              // fewer than eight tabs this gives a negative value, which is
                              // raised back to zero.
                              if ( iFirstMasteryIdx > theRenderer.masteryColumnTabs.Length - 8 )
                                        iFirstMasteryIdx = theRenderer.masteryColumnTabs.Length - 8;
                              if ( iFirstMasteryIdx < 0 )
                                        iFirstMasteryIdx = 0;

                              // iBtnSlide counts the drawn tabs and picks the masteryButtons slot.
                              // The loop ends after at most eight visible tabs, so it never passes
                              // 7.
                              int iBtnSlide = 0;
                              int j_end = iFirstMasteryIdx + 8;

                              bool bToolTipped = false;

                              // All category frames are disabled first; the loop below then adds
                              // frames only for the tabs it draws.
                              for ( int i = 0; i < theRenderer.masteryColumnTabs.Length; i++ )
                              {
                                        theFrames.DisableFrame( theRenderer.masteryColumnTabs[ i ].strMasteryCategory );
                              }

                              for ( int j = iFirstMasteryIdx; j < j_end; j++ )
                              {
                                        if ( j >= theRenderer.masteryColumnTabs.Length )
                                                  break;

                                        //hidden tabs don't take up one of the visible slots
                                        if ( !theRenderer.masteryColumnTabs[ j ].ShouldDisplay() )
                                        {
                                                  // Each hidden tab extends the window by one, so
                                                  // eight visible tabs are still reached. Example: a
                                                  // start of 2 with tab 4 hidden runs j from 2 to 10
                                                  // and draws tabs 2, 3 and 5 to 10.
                                                  j_end++;
                                                  continue;
                                        }

                                        dmSprite iconSprite = theRenderer.masteryColumnTabs[ j ].sprite;
                                        // vLoc records the tab's screen row, with a fixed x of 16.
                                        theRenderer.masteryColumnTabs[ j ].vLoc = new Vector2( 16, yPos );

                                        // Tabs slide between 16 pixels left of xPos (slide 0) and
                                        // xPos itself (slide 16).
                                        int iButtonX = (int)masteryButtons[ iBtnSlide ].iSlideoutValue - 16;
                                        masteryButtons[ iBtnSlide ].iMaxSlideValue = 16;

                                        ui_mouseFrame masteryFrame = theFrames.AddFrame( xPos + iButtonX, yPos, iconSprite.Width, iconSprite.Height, 1, theRenderer.masteryColumnTabs[ j ].strMasteryCategory );
                                        // var1 carries the tab index j as text for the click
                                        // callback. The frame is dropped outside masteries mode or
                                        // when the panel is not being drawn.
                                        masteryFrame.var1 = j.ToString();
                                        masteryFrame.funcOnClick = dmUICallbacks.SelectMasteryCategory;
                                        masteryFrame.RemoveIfFalse = dmUICallbacks.GameInMasteriesMode;
                                        masteryFrame.RemoveIfTrue = dmUICallbacks.MasteryPanelNotBeingDrawn;

                                        bool bCurSelected = false;
                                        // At most one tab per call is marked current: the first
                                        // hovered tab or, with the mouse hidden, the tab at
                                        // iMasteryColumnIndex. bToolTipped stops later tabs from
                                        // claiming it.
                                        if ( theInput.IsActiveFrame( masteryFrame ) && !bToolTipped )
                                        {
                                                  bToolTipped = true;
                                                  bCurSelected = true;
                                        }
                                        else if ( theInput.bHideMouse && theRenderer.iMasteryColumnIndex == j && !bToolTipped )
                                        {
                                                  bToolTipped = true;
                                                  bCurSelected = true;
                                        }

                                        // && binds tighter than ||, so a tab slides out when it is
                                        // hovered with the mouse shown, or whenever it is the
                                        // selected category.
                                        if ( !theInput.bHideMouse && theInput.activeMouseFrame == masteryFrame
                                                  || ( theRenderer.iMasteryColumnIndex == j ) )
                                                  masteryButtons[ iBtnSlide ].iSlideDelta = 1;
                                        else
                                                  masteryButtons[ iBtnSlide ].iSlideDelta = -1;

                                        // The current tab is tinted yellow only while focus is in
                                        // the tab column; otherwise it is drawn white like the
                                        // others.
                                        if ( bCurSelected && theRenderer.bMasteryMenu_InMasteryColumn )
                                                  theRenderer.DrawSpriteToScreenCoordinates( theRenderer.masteryColumnTabs[ j ].sprite, xPos + iButtonX, yPos, iconSprite.Width, iconSprite.Height, false, Color.Yellow );
                                        else
                                                  theRenderer.DrawSpriteToScreenCoordinates( theRenderer.masteryColumnTabs[ j ].sprite, xPos + iButtonX, yPos, iconSprite.Width, iconSprite.Height, false, Color.White );

                                        yPos += iconSprite.Height;
                                        iBtnSlide++;
                              }
                    }

                    /// <summary>
                    /// For the selected category, draws each unlocked mastery as a centred title
                    /// followed by a row of perk frames, registering a click frame for each perk
                    /// and working out each perk's state. The selection cursor
                    /// vSelectedMasteryPosition (x = perk, y = mastery row) is clamped, moved by
                    /// mouse hover and used to pick the highlighted perk. That perk's mastery, the
                    /// perk and their texts are stored for Draw and the shared tooltip, and a
                    /// pending select press is spent on that perk.
                    /// </summary>
                    private void DrawMasteriesInCatergoryOnBanner( int xPos, int yPos, int iMiddleWidth )
                    {
                              dmGame theGame = dmUtilities.theGame;
                              wg2DRenderer theRenderer = theGame.theRenderer;
                              dmUIMouseFrameManager theFrames = theGame.theUIFrames;
                              dmInput theInput = theGame.theInput;

                              // iCategoryIdx must be a valid index into masteryColumnTabs; it is
                              // not checked here.
                              int iCategoryIdx = theRenderer.iMasteryColumnIndex;

                              string errStr = null;
                              string plotDesc = null;
                              string descFull = null;

                              if ( theRenderer.masteryColumnTabs[ iCategoryIdx ].containedMasteries != null )
                              {
                                        // Keeps the selected row within the category's mastery
                                        // count. An empty list sets the row to -1, which matches
                                        // no row.
                                        if ( theRenderer.vSelectedMasteryPosition.Y >= theRenderer.masteryColumnTabs[ iCategoryIdx ].containedMasteries.Count )
                                                  theRenderer.vSelectedMasteryPosition.Y = theRenderer.masteryColumnTabs[ iCategoryIdx ].containedMasteries.Count - 1;

                                        // v walks the grid alongside the drawing: v.X is the perk
                                        // column and v.Y is the row, and both are compared with
                                        // the selection cursor.
                                        Vector2 v = Vector2.Zero;
                                        foreach ( dmMastery baseMastery in theRenderer.masteryColumnTabs[ iCategoryIdx ].containedMasteries )
                                        {
                                                  //mastery name
                                                  dmMastery mastery = theGame.dungeonMans.GetMasteryOrUseDefault( baseMastery );

                                                // A mastery with an unlock function is shown only if
                                                // that function returns true. The name must be a
                                                // public, static, parameterless method on
                                                // dmGazetteer that returns bool; GetMethod returns
                                                // null for an unknown name, and the call then
                                                // throws. A locked mastery takes no row and advances
                                                // neither yPos nor v.Y.
                                                if ( string.IsNullOrEmpty( mastery.strMasteryUnlockCheckFunction ) == false )
                                                {
                                                          bool bUnlocked = ( bool )typeof( dmGazetteer ).GetMethod(
                                                                    mastery.strMasteryUnlockCheckFunction ).Invoke( null, null );

                                                          if ( !bUnlocked )
                                                                    continue;
                                                }

                                                  string masteryName = "";
                                                  string masteryDesc = "";
                                                  mastery.GetNameAndDescription( ref masteryName, ref masteryDesc );

                                                  theRenderer.SetActiveFont( theRenderer.fontNyala30 );
                                                  theRenderer.bForceDropShadows = true;
                                                  // The title shows points spent over the maximum, as
                                                  // in "Name (2/5)". It is measured and centred using
                                                  // the 18 font, which is the one active at that
                                                  // point.
                                                  string title = masteryName + " (" + mastery.iPointsSpentByPlayer + "/" + mastery.iMaxPerks + ")";
                                                  theRenderer.SetActiveFont( theRenderer.fontNyala18 );
                                                  Vector2 titleMeasured = theRenderer.GetActiveFont().MeasureString(title);
                                                  theRenderer.DrawString( title, new Vector2( iMiddleWidth - (int)(titleMeasured.X / 2), yPos ), Color.White );

                                                  theRenderer.SetActiveFont( theRenderer.fontNyala24 );

                                                  int iDrawIdx = 0;
                                                  // The perk row starts 22 pixels below the title.
                                                  yPos += 22;

                                                  //perks within the mastery
                                                  int iNumPerks = mastery.perkList.Length;
                                                  int iPerkSize = theRenderer.GetSpriteByName( "ui_perk_frame" ).Width;

                                                  // Row width is n frames plus a 16-pixel gap between
                                                  // each pair. With 4 perks and a 62-pixel frame it is
                                                  // 4*62 + 3*16 = 296, so the row starts at
                                                  // iMiddleWidth - 148. From here on, iNumPerks holds
                                                  // this width.
                                                  iNumPerks = iNumPerks * iPerkSize + ( iNumPerks - 1 ) * 16;

                                                  int iPerkX = iMiddleWidth - iNumPerks / 2;
                                                  int iFrameIDX = 0;

                                                  foreach ( string perkStr in mastery.perkList )
                                                  {
                                                            string errDescFromPrereqMastery = "";
                                                            string errDesc = "";
                                                            // On the cursor's row, a column past the last perk
                                                            // is pulled back to the last one.
                                                            if ( v.Y == theRenderer.vSelectedMasteryPosition.Y && theRenderer.vSelectedMasteryPosition.X >= mastery.perkList.Length )
                                                                      theRenderer.vSelectedMasteryPosition.X = mastery.perkList.Length - 1;

                                                            //perk names
                                                            dmPerk perk = (dmPerk)theGame.GetGameSystemDataArchetype( perkStr );

                                                            string perkName = "";
                                                            string perkDesc = "";
                                                            perk.GetNameAndDescription( ref perkName, ref perkDesc );
                                                            bool bAvailable = true;

                                                            bool bError = false;
                                                            // Either failing prerequisite makes the perk
                                                            // unavailable. When both checks return text, errDesc
                                                            // gains a leading newline so the two messages sit on
                                                            // separate lines.
                                                            if ( !perk.PrerequisitesMet( theGame.dungeonMans, ref errDescFromPrereqMastery ) )
                                                            {
                                                                      bAvailable = false;
                                                            }

                                                            if ( !mastery.PrerequisitesMet( theGame.dungeonMans, ref errDesc ) )
                                                            {
                                                                      bAvailable = false;
                                                            }

                                                            if ( !string.IsNullOrEmpty( errDescFromPrereqMastery ) && !string.IsNullOrEmpty( errDesc ) )
                                                            {
                                                                      errDesc = "\n " + errDesc;
                                                            }

                                                            // Perks are bought in order, one per spent point.
                                                            // With 2 points spent, perks 0 and 1 are owned
                                                            // (bError set, error text cleared), perk 2 is the
                                                            // only one that can be available, and perks 3 and
                                                            // later are not.
                                                            if ( iDrawIdx < mastery.iPointsSpentByPlayer )
                                                            {
                                                                      bAvailable = false;
                                                                      bError = true;
                                                                      //this is to quickly fix issue
                                                                      errDesc = errDescFromPrereqMastery = "";
                                                            }
                                                            else if ( iDrawIdx > mastery.iPointsSpentByPlayer )
                                                            {
                                                                      bAvailable = false;
                                                            }

                                                            ui_mouseFrame iframe;

                                                            // Passive perks and perks not yet owned get a plain
                                                            // frame, which is clickable only when the perk is
                                                            // available. An owned active perk gets a skill-sheet
                                                            // button for its power instead, falling back to a
                                                            // fixed archetype name when strPowerOnIconDrag is
                                                            // empty.
                                                            if ( perk.bPassive || !bError )
                                                            {
                                                                      iframe = theFrames.AddFrame( iPerkX, yPos, iPerkSize, iPerkSize, 2, perkName );
                                                                      iframe.RemoveIfFalse = dmUICallbacks.PerkFrameIsCurrentlySelected;
                                                                      // var1, var2 and var3 carry the category index, the
                                                                      // mastery archetype and the perk's position in the
                                                                      // row for the frame's callbacks.
                                                                      iframe.var1 = theRenderer.iMasteryColumnIndex.ToString();
                                                                      iframe.var2 = mastery.ArchetypeName;
                                                                      iframe.var3 = iFrameIDX.ToString();

                                                                      if ( bAvailable )
                                                                                iframe.funcOnClick = dmUICallbacks.ApplyPointToMastery;

                                                                      // With the mouse shown, hovering over a perk moves
                                                                      // the selection cursor to it.
                                                                      if ( !theInput.bHideMouse && iframe == theInput.activeMouseFrame )
                                                                                theRenderer.vSelectedMasteryPosition = v;

                                                                      iframe.bDisplayTooltip = true;
                                                                      iframe.strTooltipTitle = perk.Name;
                                                                      iframe.strTooltipMessage = perk.strDescription;
                                                                      iframe.strTooltipFlavor = perk.strPerkFlavor;
                                                            }
                                                            else
                                                            {
                                                                      string powerArchetype = perk.strPowerOnIconDrag;

                                                                      if ( powerArchetype == null || powerArchetype == "" )
                                                                                powerArchetype = "sp_coldnado"; //default to being cold....

                                                                      dmSpecialPower specPow = (dmSpecialPower)theGame.GetGenerationDataArchetype( powerArchetype );

                                                                      specPow.GetPowerTooltip( );

                                                                      iframe = theFrames.AddSkillSheetButton( iPerkX, yPos, iPerkSize, iPerkSize, 2, specPow.ArchetypeName );
                                                                      iframe.RemoveIfFalse = dmUICallbacks.PerkFrameIsCurrentlySelected;
                                                                      iframe.var1 = theRenderer.iMasteryColumnIndex.ToString();
                                                                      iframe.var2 = mastery.ArchetypeName;
                                                                      iframe.var3 = iFrameIDX.ToString();

                                                                      if ( !theInput.bHideMouse && iframe == (ui_mouseFrame)theInput.activeMouseFrame )
                                                                                theRenderer.vSelectedMasteryPosition = v;

                                                                      iframe.bDisplayTooltip = true;
                                                                      iframe.strTooltipTitle = perk.Name;
                                                                      iframe.strTooltipMessage = perk.strDescription;
                                                                      iframe.strTooltipFlavor = perk.strPerkFlavor;
                                                            }


                                                            bool bHighlight = false;

                                                            // A perk is highlighted when it is under the cursor
                                                            // and focus is not in the tab column.
                                                            if ( theRenderer.vSelectedMasteryPosition == v && !theRenderer.bMasteryMenu_InMasteryColumn )
                                                                      bHighlight = true;

                                                            if ( bHighlight )
                                                            {
                                                                      // The highlighted perk's error text, description and
                                                                      // name are kept for the shared tooltip at the end.
                                                                      // selectedMastery gets the category's base mastery,
                                                                      // not the player's version.
                                                                      errStr = errDescFromPrereqMastery + errDesc;
                                                                      descFull = perk.strDescription;
                                                                      plotDesc = perk.Name;
                                                                      selectedMastery = baseMastery;
                                                                      selectedPerk = perk;
                                                                      theRenderer.currentLineDrawColor = Color.White;
                                                                      theRenderer.SetActiveFont( theRenderer.fontNyala30 );
                                                                      theRenderer.SetActiveFont( theRenderer.fontNyala24 );

                                                                      // A pending select press buys a point if the perk is
                                                                      // available and AddPointToMastery succeeds, and it
                                                                      // plays a confirm sound or a back sound. Clearing
                                                                      // the flag here stops any later perk in this call
                                                                      // from using the same press.
                                                                      if ( theRenderer.bPerkSelectButtonPressed )
                                                                      {
                                                                                if ( bAvailable && theGame.dungeonMans.AddPointToMastery( mastery, false ) )
                                                                                          dmAudio.PlayUIFX( "ui_confirm" );
                                                                                else
                                                                                          dmAudio.PlayUIFX( "ui_back_01" );

                                                                                theRenderer.bPerkSelectButtonPressed = false;
                                                                      }
                                                            }

                                                            string fileName = null;
                                                            string frameFilename = null;

                                                            // Passive and active perks use different frame
                                                            // sprites. Each has a highlight overlay that is
                                                            // drawn after the icon, so it lies on top.
                                                            if ( perk.bPassive )
                                                            {
                                                                      if ( bHighlight )
                                                                                frameFilename = "ui_perk_frame_passive_highlight";

                                                                      fileName = "ui_perk_frame_passive";
                                                            }
                                                            else
                                                            {
                                                                      if ( bHighlight )
                                                                                frameFilename = "ui_perk_frame_highlight";

                                                                      fileName = "ui_perk_frame";
                                                            }

                                                            dmSprite s = theRenderer.GetSpriteByName( fileName );

                                                            theRenderer.DrawSpriteToScreenCoordinates( s, iPerkX, yPos, s.Width, s.Height, false );

                                                            // The icon fills a 48-pixel square set 7 pixels into
                                                            // the frame, with bError and bAvailable passed on to
                                                            // the renderer.
                                                            theRenderer.DrawPowerIconToScreen( new Rectangle( iPerkX + 7, yPos + 7, 48, 48 ), perk, bError, bAvailable );

                                                            if ( frameFilename != null )
                                                            {
                                                                      s = theRenderer.GetSpriteByName( frameFilename );
                                                                      theRenderer.DrawSpriteToScreenCoordinates( s, iPerkX, yPos, s.Width, s.Height, false );
                                                            }

                                                            // The next perk starts 16 pixels after this frame.
                                                            iPerkX += iPerkSize + 16;
                                                            iDrawIdx++;
                                                            iFrameIDX++;

                                                            v.X += 1;
                                                  }

                                                  // After each mastery, the cursor row advances and
                                                  // the column resets. A title plus its perk row spans
                                                  // 22 + 64 = 86 pixels.
                                                  v.Y += 1;
                                                  v.X = 0;

                                                  yPos += 64;
                                        }

                                        yPos += 32; //mastery gap.
                              }

                              // errStr is assigned on every call, so the shared error string is
                              // null when no perk is highlighted.
                              theGame.mainTooltip.strErrorString = errStr;

                              // With the mouse hidden, the shared tooltip is rebuilt from the
                              // highlighted perk at a fixed screen spot (512, 230), or switched
                              // off while focus is in the tab column.
                              if ( theInput.bHideMouse )
                              {
                                        theGame.ClearTooltip();

                                        if ( theGame.theRenderer.bMasteryMenu_InMasteryColumn )
                                        {
                                                  theGame.mainTooltip.bActive = false;
                                                  return;
                                        }

                                        theGame.mainTooltip.bActive = true;
                                        theGame.mainTooltip.strMainTooltipText = descFull;
                                        theGame.mainTooltip.strTitleText = plotDesc;
                                        theGame.mainTooltip.vScreenLoc = new Vector2( 512, 230 );
                              }
                    }

                    /// <summary>
                    /// Places and draws the two mastery scroll buttons at the panel's left edge.
                    /// Their rectangles are recomputed on each call, so they follow the panel as it
                    /// slides.
                    /// </summary>
                    public void DrawMasteryScrollbars( dmUIMouseFrameManager theUIFrames )
                    {
                              wg2DRenderer R = dmUtilities.theGame.theRenderer;

                              ui_scrollButton up = theUIFrames.masteryButtonDown;
                              ui_scrollButton down = theUIFrames.masteryButtonUp;

                              // Both buttons share one texture, which is loaded once while the
                              // first button has none.
                              if ( up.drawTex == null )
                              {
                                        up.drawTex = down.drawTex = R.GetTextureByName( "textures/ook_masteries_ui" ).Texture;
                              }

                              // The button held as masteryButtonUp sits 12 pixels above the
                              // panel's top. masteryButtonDown sits at background height - 64 + 13
                              // below the top, for example at panel Y + 589 with a 640-pixel
                              // background.
                              down.rect = new Rectangle( (int)this.vPanelLocation.X, (int)this.vPanelLocation.Y - 12, 64, 64 );
                              up.rect = new Rectangle( (int)this.vPanelLocation.X,
                                        (int)this.vPanelLocation.Y + this.spriteBackground.Height-64 + 13, 64, 64 );

                              R.DrawScrollbutton( down, down.rect.X, down.rect.Y );
                              R.DrawScrollbutton( up, up.rect.X, up.rect.Y );
                    }
          }
}
