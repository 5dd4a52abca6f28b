/*
 * Draws the character finalize screen and the in-game character sheet, and builds framed boxes
 * from dialog tiles. Boxes are made in two steps. First, Add* row helpers write OokNewDialogBlock
 * values into the shared ui_renderblocks array through a ref index, one row after another. Then
 * DrawPreparedUIRectangle draws that grid at a screen position, so the rows must be filled first,
 * top to bottom, with width entries each. ui_dialog_textureSourceColumn is set before filling: 2
 * for light boxes, 0 for dark and parchment boxes. GetOokDialogTileTextureSource maps a block to
 * its 32x32 tile in a sheet with 1-pixel gutters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DungeonMans
{
	public partial class wg2DRenderer
	{
	/// <summary>
	/// Draws a one-row title banner sized to the title. It can move xScreenPos left to keep the
	/// banner on screen, and moves yScreenPos below the banner. Returns the banner width in tiles.
	/// </summary>
	public int DrawParchmentTitleBox( ref int xScreenPos, ref int yScreenPos, string strTitle, EvlatroSpriteFont useThisFont ) {
		EvlatroSpriteFont oldFont = activeFont;
		int FONT_Y_INC = 1;
		this.SetActiveFont( useThisFont );
		// Fonts other than Nyala24 and Nyala48 leave the row height at 0, so the title gets no
		// vertical offset and yScreenPos does not move.
		int smallestReasonableHeightMultiple = 0;
		if ( activeFont == fontNyala24 ) {
			smallestReasonableHeightMultiple = 44;//might actually be the exact height of this font
		} else if ( activeFont == fontNyala48 ) {
			smallestReasonableHeightMultiple = 84;
			FONT_Y_INC = 2;//to push it down the last 4 pix
		}
		string strStrippedTitle = strTitle;
		// Each '^' and the character after it are removed before measuring, because those pairs
		// are markup, not drawn text. Every '^' therefore needs a character after it, since Remove
		// takes two.
		while ( strStrippedTitle.IndexOf( '^' ) != -1 ) {
			strStrippedTitle = strStrippedTitle.Remove( strStrippedTitle.IndexOf( '^' ), 2 );
		}
		Vector2 titleSize = activeFont.MeasureString( strStrippedTitle );
		int intTitleWidth = (int)titleSize.X;
		// The width is rounded down to a multiple of 32 before 64 is added. A 400-pixel title
		// gives 12*32 + 64 = 448. A 250-pixel title gives 288, which the next line raises to 320.
		int iPreferredWidth = intTitleWidth / 32 * 32 + 64;//nice little arrangement of numbers: 16 accounts for two fringe boxes on sides, 48 is a margin of 24 on each side
		iPreferredWidth = Math.Max( 320, iPreferredWidth );//320 is the minimum size for the box
		if ( xScreenPos + iPreferredWidth > fWindowXSize ) {
			// An overflowing box is shifted so it ends 16 pixels inside the window's right edge.
			// The caller sees the new x through ref.
			xScreenPos = (int)fWindowXSize - iPreferredWidth - 16;
		}
		int index = 0;
		//at the time of building this method the width % 32 was always 0, but in the future that might change
		AddParchmentTitleBanner( iPreferredWidth / 32, ref index );
		DrawPreparedUIRectangle( xScreenPos, yScreenPos, iPreferredWidth / 32, FONT_Y_INC, 32, smallestReasonableHeightMultiple );
		// For a 448-wide box and a 400-pixel title, the text starts at x + 224 - 200 = x + 24.
		int leftMarginOfBoxPlusBorder = iPreferredWidth / 2;//this works out so the title will be centered no matter how long it is
		int halfStrLen = intTitleWidth / 2;
		Vector2 titleCenterVector = new Vector2( xScreenPos + leftMarginOfBoxPlusBorder - halfStrLen, //subtract half length of title
			yScreenPos + smallestReasonableHeightMultiple / 5 ); //1/5 is some fraction of the height which just happens to look good
		// The ^7 prefix puts the markup at a known state before the title's own codes.
		DrawString( "^7" + strTitle, titleCenterVector, Color.Black );//black is standard text color
		yScreenPos = yScreenPos + smallestReasonableHeightMultiple;//move past this box for the convenience of the caller
		SetActiveFont( oldFont );
		// A 448-pixel box returns 14, the number of tiles in the banner row.
		return iPreferredWidth / 32;
	}
    /// <summary>
    /// Draws one frame of the finalize screen: background, name, doubled hero sprite, sprite and
    /// gender selectors, stat column, perk list and start button. Every click frame removes itself
    /// once MainMenu_Finalize says the screen is gone.
    /// </summary>
    public void DrawFinalizeCharacterScreen() {
        spriteBatch.End();//wow, I just added this recently(?) and god damn this saves my entire ass
        // PointClamp samples the nearest texel, so the hero sprite drawn at double size keeps hard
        // pixel edges. XNA requires End to be called while a batch is open.
        spriteBatch.Begin( SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null );
        dmUIMouseFrameManager UIFramesManager = this.theGame.theUIFrames;
        dmHero theHero = this.theGame.dungeonMans;
        theHero.Name = theGame.strPlayerName;
        theHero.GetBattleData();
        
        DrawSpriteToScreenCoordinates( sprite_characterSheet, 0, 0, (int)fWindowXSize, (int)fWindowYSize, false );
        
        string strHeroNameTitle = theHero.GetHeroNameAndTitle();
        // The dark box width grows by one tile for every two characters of the name and title.
        DrawDarkBox( 8, 8, 6 + strHeroNameTitle.Length / 2, 14 );
        bool hideMouse = this.theGame.theInput.bHideMouse;
        SetActiveFont( fontNyala48 );
        DrawString( strHeroNameTitle, new Vector2( 32, 16 ), Color.White );
        
        int xOffset = 64;
        // The doubled sprite is placed so its bottom edge sits at y = 240 whatever its height.
        int yOffset = 240 - theHero.sprite.Height * 2;
        DrawSpriteToScreenCoordinates( theHero.sprite, 64, yOffset, theHero.sprite.Width * 2, theHero.sprite.Height * 2, true );

        Rectangle rectYourSprite = new Rectangle( xOffset, yOffset, theHero.sprite.Width * 2, theHero.sprite.Height * 2 );
        
        ui_mouseFrame mouseFrame = null;
        // Both branches register the same left and right arrow frames and only the arrow font
        // differs. Hovering either arrow while the mouse is shown selects row 0.
        if ( this.theGame.mainMenu.iFinalizeCharacterSelectRow == 0 ) {
            SetActiveFont( fontXarHighlight30 );
            DrawString( "<", new Vector2( 32, 96 ), Color.White );
            mouseFrame = UIFramesManager.AddClickFrame( 32, 96, 32, 32, 2, "sprite_change_left",
                new ui_mouseFrame.UiFrameRemoveCheck( dmUICallbacks.MainMenu_Finalize ) );
            mouseFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
            if ( this.theGame.theInput.IsActiveFrame( mouseFrame ) && !hideMouse ) {
                theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
            }
            DrawString( ">", new Vector2( rectYourSprite.Right + 16, 96 ), Color.White );
            mouseFrame = UIFramesManager.AddClickFrame( rectYourSprite.Right + 16, 96, 32, 32, 2, "sprite_change_right",
                new ui_mouseFrame.UiFrameRemoveCheck( dmUICallbacks.MainMenu_Finalize ) );
            mouseFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
            if ( this.theGame.theInput.IsActiveFrame( mouseFrame ) && !hideMouse ) {
                theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
            }
        } else {
            SetActiveFont( fontXarGray30 );
            DrawString( "<", new Vector2( 32, 96 ), Color.White );
            mouseFrame = UIFramesManager.AddClickFrame( 32, 96, 32, 32, 2, "sprite_change_left",
                new ui_mouseFrame.UiFrameRemoveCheck( dmUICallbacks.MainMenu_Finalize ) );
            mouseFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
            if ( this.theGame.theInput.IsActiveFrame( mouseFrame ) && !hideMouse ) {
                theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
            }
            DrawString( ">", new Vector2( rectYourSprite.Right + 16, 96 ), Color.White );
            mouseFrame = UIFramesManager.AddClickFrame( rectYourSprite.Right + 16, 96, 32, 32, 2, "sprite_change_right",
                new ui_mouseFrame.UiFrameRemoveCheck( dmUICallbacks.MainMenu_Finalize ) );
            mouseFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
            if ( this.theGame.theInput.IsActiveFrame( mouseFrame ) && !hideMouse ) {
                theGame.mainMenu.iFinalizeCharacterSelectRow = 0;
            }
        }
        SetActiveFont( fontNyala24 );
        // The gender row is white when row 0 is selected and cyan otherwise.
        Color activeRowColor = theGame.mainMenu.iFinalizeCharacterSelectRow == 0 ? Color.White : EvlatroColor.Cyan;
        DrawString( "<", new Vector2( rectYourSprite.Left, rectYourSprite.Bottom + 24), activeRowColor );
        // The left frame covers 32 pixels before the sprite plus the sprite's left half. The right
        // frame covers the right half plus 32 pixels, so the two frames meet at the sprite's
        // center.
        mouseFrame = UIFramesManager.AddClickFrame( rectYourSprite.Left - 32, rectYourSprite.Bottom + 24, rectYourSprite.Width / 2 + 32, 24, 2, "gender_change_left",
            new ui_mouseFrame.UiFrameRemoveCheck( dmUICallbacks.MainMenu_Finalize ) );
        mouseFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionLeft;
        if ( this.theGame.theInput.IsActiveFrame( mouseFrame ) && !hideMouse )
            theGame.mainMenu.iFinalizeCharacterSelectRow = 1;
        // The current font is saved and restored around measuring and drawing the gender text, in
        // case those calls change it.
        EvlatroSpriteFont activeStateFont = this.GetActiveFont();
        string genderDescription = dmUtilities.GetGenderDescription( this.theGame.dungeonMans.gender );
        Vector2 genderDescriptionSize = this.MeasureString( genderDescription );//from here I can use X but not Y
        DrawString( genderDescription, new Vector2( rectYourSprite.Left + 24 ,
            rectYourSprite.Bottom + 24 ), activeRowColor );
        this.SetActiveFont( activeStateFont );
        mouseFrame = UIFramesManager.AddClickFrame( rectYourSprite.Left + rectYourSprite.Width / 2, rectYourSprite.Bottom + 24, rectYourSprite.Width / 2 + 32, 24, 2, "gender_change_right",
            new ui_mouseFrame.UiFrameRemoveCheck( dmUICallbacks.MainMenu_Finalize ) );
        mouseFrame.funcOnClick = dmUICallbacks.GenericClickAction_ActionRight;
        if ( this.theGame.theInput.IsActiveFrame( mouseFrame ) && !hideMouse )
            theGame.mainMenu.iFinalizeCharacterSelectRow = 1;
        // The measured text width places the closing arrow 16 pixels after the description, which
        // itself starts 24 pixels in from the sprite.
        DrawString( ">", new Vector2( rectYourSprite.Left + genderDescriptionSize.X + 16 + 24, rectYourSprite.Bottom + 24 ), activeRowColor );
        
        Vector2 StatsStart = new Vector2( rectYourSprite.Right + 48, rectYourSprite.Top + 32 );
        SetActiveFont( fontNyala30 );
        int iHeightMult = 32;
        StatsStart.Y = 64;
        string strLastUsed = "";
        DrawString( strLastUsed, StatsStart, Color.White );
        // Values are drawn 115 pixels right of their labels, and X is moved back after each one so
        // the next label lines up.
        StatsStart.X = StatsStart.X + 115;
        DrawString( theHero.maxHealth.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
        StatsStart.Y = StatsStart.Y + iHeightMult;
        // Each resource row appears only when its maximum is above zero, so rows below move up
        // when a pool is missing.
        if ( theHero.maxStamina > 0 ) {
            strLastUsed = "^3߭ Ș ੳ ^7 "; DrawString( strLastUsed, StatsStart, Color.White );
            StatsStart.X = StatsStart.X + 115;
            DrawString( theHero.maxStamina.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        if ( theHero.maxMana > 0 ) {
            strLastUsed = "^5\u0A53 \u0600 Ƨ ੳ ^7 "; DrawString( strLastUsed, StatsStart, Color.White ); StatsStart.X = StatsStart.X + 115;
            DrawString( theHero.maxMana.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        if ( theHero.maxIre > 0.0f ) {
            strLastUsed = "^5Ѫ к ੳ ^7 "; DrawString( strLastUsed, StatsStart, Color.White ); StatsStart.X = StatsStart.X + 115;
            DrawString( theHero.maxIre.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        // The deadpulse row depends on the bit with value 2 in enabledClassFeatures, not on a
        // maximum.
        if ( ( theHero.enabledClassFeatures & 2 ) != 0 ) {
            strLastUsed = "^pׅ Ō ࠖ ǟ ੳ ^7 " + theHero.GetDeadpulses().ToString() + " / " + theHero.GetMaxDeadpulses().ToString();
            DrawString( strLastUsed, StatsStart, Color.White ); StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        StatsStart.Y = StatsStart.Y + iHeightMult;
        // After one blank row, every CharacterStat before NUM_CHARACTERSTATS is drawn 32 pixels
        // apart.
        for ( int icounter = 0; icounter < (int)CharacterStat.NUM_CHARACTERSTATS; icounter++ ) {
            DrawStat( (int)StatsStart.X, (int)StatsStart.Y, 115, (CharacterStat)icounter );
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        StatsStart.X = 32;
        StatsStart.Y = StatsStart.Y + 32;
        // Perks are listed from x = 32, starting 32 pixels below the last stat.
        for ( int iperk = 0; iperk < theGame.dungeonMans.perks.Count; iperk++ ) {
            dmPerk perkThis = theGame.dungeonMans.perks[iperk];
            DrawString( perkThis.Name, StatsStart, Color.White );
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        // The start button is a 9x3 light box at (256, 324). Its click frame is 288x96, which is
        // the same box in 32-pixel tiles.
        DrawLightBox( 256, 324, 9, 3 );
        mouseFrame = UIFramesManager.AddClickFrame( 256, 324, 288, 96, 2, "begingame",
            new ui_mouseFrame.UiFrameRemoveCheck( dmUICallbacks.MainMenu_Finalize ) );
        if ( this.theGame.theInput.IsActiveFrame( mouseFrame ) )
            SetActiveFont( fontXarHighlight30 );
        else SetActiveFont( fontXarNormal30 );
        DrawString( "ə ǘ ২ ੯ ", new Vector2( 280, 346 ), Color.White );
    }
    /// <summary>
    /// Draws the in-game sheet over a fixed 1280x800 background in 18-pixel rows. The rows form
    /// groups of resources, core stats, defenses, hit values and defeat values, separated by blank
    /// rows.
    /// </summary>
    public void ui_DrawCharacterSheet() {
        dmHero theHero = theGame.dungeonMans;
        CachedBattleData battleData = theHero.GetBattleData();

        DrawSpriteToScreenCoordinates( sprite_characterSheet, 0, 0, 1280, 800, false );

        string strHeroNameTitle = theHero.GetHeroNameAndTitle();
        bool hasRoomForExtraOffhand = false;
        // The extra off-hand hit row needs the 4096 bit in proficientEquippableTypes. Slot 8 must
        // also hold a weapon that is not a wizard staff and is not the same object as slot 7.
        if ((theHero.proficientEquippableTypes & 4096ul) != 0 )
		{
			dmItem offhandItem = theHero.equippedItems[8];
			if ( offhandItem != null &&
				offhandItem != theHero.equippedItems[7] &&
				offhandItem is dmWeapon &&
				!( offhandItem is dmWizardStaff ) )
			{
				hasRoomForExtraOffhand = true;
			}
		}
        bool hasRoomForExtraRanged = false;
        // Any item in slot 9 adds the ranged hit row.
        if ( theHero.equippedItems[9] != null )
		{
			hasRoomForExtraRanged = true;
		}
        SetActiveFont( fontNyala48 );
        DrawString( strHeroNameTitle, new Vector2( 32, 32 ), Color.White );
        DrawSpriteToScreenCoordinates( theHero.sprite, 32, 62, theHero.sprite.Width*2, theHero.sprite.Height*2, true );
        SetActiveFont( fontNyala18 );
        Vector2 StatsStart = new Vector2( 32 + theHero.sprite.Width*2 + 32, 32 );
        string strLastUsed = "";
        int iHeightMult = 18;
        // The health line is the only one with no label, just current over maximum.
        strLastUsed = "" + theHero.health.ToString() + " / " + theHero.maxHealth.ToString();
        DrawString( strLastUsed, StatsStart, Color.White );
        StatsStart.Y = StatsStart.Y + iHeightMult;
        if ( theHero.maxStamina > 0 )
        {
            strLastUsed = "^3߭ Ș ੳ ^7 " + theHero.stamina.ToString() + " / " + theHero.maxStamina.ToString();
            DrawString( strLastUsed, StatsStart, Color.White );
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        if ( theHero.maxMana > 0 )
        {
            strLastUsed = "^5\u0A53 \u0600 Ƨ ੳ ^7 " + theHero.mana.ToString() + " / " + theHero.maxMana.ToString();
            DrawString( strLastUsed, StatsStart, Color.White );
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        if ( ( theHero.enabledClassFeatures & 2 ) != 0 )
        {
            strLastUsed = "^pׅ Ō ࠖ ǟ ੳ ^7 " + theHero.GetDeadpulses().ToString() + " / " + theHero.GetMaxDeadpulses().ToString();
            DrawString( strLastUsed, StatsStart, Color.White );
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
        StatsStart.Y = StatsStart.Y + iHeightMult;
        for ( int icounter = 0; icounter < (int)CharacterStat.NUM_CHARACTERSTATS; icounter++ ) {
            DrawStat( (int)StatsStart.X, (int)StatsStart.Y, 115, (CharacterStat)icounter );
            StatsStart.Y = StatsStart.Y + iHeightMult;
        }
		StatsStart.Y = StatsStart.Y + iHeightMult;
		DrawString( "Ҩ ۑ ੳ ", StatsStart, Color.White );
		StatsStart.X = StatsStart.X + 115;
		DrawString( battleData.iArmor.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
		StatsStart.Y = StatsStart.Y + iHeightMult;
		DrawString( "֕ ӌ ੳ ", StatsStart, Color.White );
		StatsStart.X = StatsStart.X + 115;
		DrawString( battleData.iBlock.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
		StatsStart.Y = StatsStart.Y + iHeightMult;
		DrawString( "\u09CA ঁ ੳ ", StatsStart, Color.White );
		StatsStart.X = StatsStart.X + 115;
		DrawString( battleData.iDodge.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
		StatsStart.Y = StatsStart.Y + iHeightMult;
		DrawString( "ҷ ս ੳ ", StatsStart, Color.White );
		StatsStart.X = StatsStart.X + 115;
		DrawString( battleData.iParry.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
		StatsStart.Y = StatsStart.Y + iHeightMult;
		
		StatsStart.Y = StatsStart.Y + iHeightMult;
        DrawString( "पॅ ੳ ", StatsStart, Color.White );
        StatsStart.X = StatsStart.X + 115;
        DrawString( battleData.iMeleeHit.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
        // The extra rows only push later rows down. The defeat group below starts lower when they
        // are present.
        if ( hasRoomForExtraOffhand )
        {
			StatsStart.Y = StatsStart.Y + iHeightMult;
        	DrawString( "पॅ ੳ ", StatsStart, Color.White );
        	StatsStart.X = StatsStart.X + 115;
			DrawString( battleData.iOffhandMeleeHit.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
        }
        if ( hasRoomForExtraRanged )
        {
			StatsStart.Y = StatsStart.Y + iHeightMult;
        	DrawString( "ᇐ ˟ ੳ ", StatsStart, Color.White );
        	StatsStart.X = StatsStart.X + 115;
			DrawString( battleData.iRangedHit.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
        }
		StatsStart.Y = StatsStart.Y + iHeightMult;
		
		StatsStart.Y = StatsStart.Y + iHeightMult;
        DrawString( "Ҩ ੳ ", StatsStart, Color.White );
        StatsStart.X = StatsStart.X + 115;
        DrawString( battleData.iDefeatArmor.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
		StatsStart.Y = StatsStart.Y + iHeightMult;
        DrawString( "֕ ੳ ", StatsStart, Color.White );
        StatsStart.X = StatsStart.X + 115;
        DrawString( battleData.iDefeatBlock.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
		StatsStart.Y = StatsStart.Y + iHeightMult;
        DrawString( "ҷ ੳ ", StatsStart, Color.White );
        StatsStart.X = StatsStart.X + 115;
        DrawString( battleData.iDefeatParry.ToString(), StatsStart, Color.White ); StatsStart.X = StatsStart.X - 115;
		StatsStart.Y = StatsStart.Y + iHeightMult;
    }

	/// <summary>
	/// Tiles start at (1, 1) with a 33-pixel stride, 32 plus a 1-pixel gutter, in two columns.
	/// BottomRight gives (34, 34) and Center gives (1, 133). Any value without a case keeps (1, 1),
	/// the TopLeft tile.
	/// </summary>
	public Rectangle GetOokDialogTileTextureSource( OokNewDialogBlock position )
	{
		Rectangle dialogTileSourceRect = new Rectangle( 1, 1, 32, 32 );

		switch ( position )
		{
			case OokNewDialogBlock.TopLeft:
				break;

			case OokNewDialogBlock.TopRight:
				dialogTileSourceRect.X += ( 32 + 1 );
				break;

			case OokNewDialogBlock.BottomLeft:
				dialogTileSourceRect.Y += ( 32 + 1 );
				break;

			case OokNewDialogBlock.BottomRight:
				dialogTileSourceRect.Y += ( 32 + 1 );
				dialogTileSourceRect.X += ( 32 + 1 );
				break;

			case OokNewDialogBlock.TopSide:
				dialogTileSourceRect.Y += ( 32 + 1 ) * 2;
				break;

			case OokNewDialogBlock.RightSide:
				dialogTileSourceRect.X += ( 32 + 1 );
				dialogTileSourceRect.Y += ( 32 + 1 ) * 2;
				break;

			case OokNewDialogBlock.LeftSide:
				dialogTileSourceRect.Y += ( 32 + 1 ) * 3;
				break;

			case OokNewDialogBlock.Bottom:
				dialogTileSourceRect.X += ( 32 + 1 );
				dialogTileSourceRect.Y += ( 32 + 1 ) * 3;
				break;

			case OokNewDialogBlock.Center:
				dialogTileSourceRect.Y += ( 32 + 1 ) * 4;
				break;
		}

		return dialogTileSourceRect;
	}

	/// <summary>
	/// Fills ui_renderblocks with a top row, height - 2 middle rows and a bottom row of the plain
	/// dialog blocks, then draws them with source column 2.
	/// </summary>
	public void DrawLightBox(int xScreenPos, int yScreenPos, int width, int height)
	{
		int index = 0;

		ui_dialog_textureSourceColumn = 2;
		// prevent excess size from exceeding the array, this will cause weird drawing if true
		while ( width * height >= ui_renderblocks.Length )
		{
			width--;
			height--;
		}
		this.AddOokDialogTopRow( width, ref index );

		for ( int row = 0; row < height-2; row++ )
		{
			this.AddOokDialogRow( width, ref index );
		}
		this.AddOokDialogBottomRow( width, ref index );
		DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
	}

	/// <summary>
	/// Same layout as DrawLightBox but with source column 0.
	/// </summary>
	public void DrawDarkBox( int xScreenPos, int yScreenPos, int width, int height )
	{
		int index = 0;

		ui_dialog_textureSourceColumn = 0;
		// prevent excess size from exceeding the array, this will cause weird drawing if true
		while ( width * height >= ui_renderblocks.Length )
		{
			width--;
			height--;
		}
		this.AddOokDialogTopRow( width, ref index );

		for ( int row = 0; row < height-2; row++ )
		{
			this.AddOokDialogRow( width, ref index );
		}
		this.AddOokDialogBottomRow( width, ref index );
		DrawPreparedUIRectangle(xScreenPos, yScreenPos, width, height);
	}
	
	/// <summary>
	/// Builds the same block grid as DrawDarkBox with source column 0. Setting the column after the
	/// size check makes no difference, because the loop does not read it.
	/// </summary>
	public void DrawParchmentBox( int xScreenPos, int yScreenPos, int width, int height )
		{
		int index = 0;//index numbers the spots in the UIrenderblocks array to pass to the draw rectangle method by reference

		// prevent excess size from exceeding the array, this will cause weird drawing if true
		while ( width * height >= ui_renderblocks.Length )
		{
			width--;
			height--;
		}
		ui_dialog_textureSourceColumn = 0;
		this.AddOokDialogTopRow( width, ref index );

		for ( int row = 0; row < height-2; row++ )
		{
			this.AddOokDialogRow( width, ref index );
		}
		this.AddOokDialogBottomRow( width, ref index );
		DrawPreparedUIRectangle( xScreenPos, yScreenPos, width, height );
	}
	// All this shit will be determining the indeces in UIrenderblocks, which is an array of the tile numbers we will draw
	// in the dialogbox texture. I think the one integer per drawn tile actually takes less memory than the 
	// Rectangle structure!
	void AddOokDialogTopRow( int length, ref int index )
	{
		ui_renderblocks[index++] = (int)( OokNewDialogBlock.TopLeft );
		for ( int i = 0; i < length-2; i++ )
		{
			ui_renderblocks[index++] = (int)( OokNewDialogBlock.TopSide );
		}
		ui_renderblocks[index++] = (int)( OokNewDialogBlock.TopRight );
	}

	/// <summary>
	/// Middle rows put Center blocks between the side pieces. Calling this height - 2 times between
	/// the top and bottom rows completes a width x height grid.
	/// </summary>
	void AddOokDialogRow( int length, ref int index )
	{
		ui_renderblocks[index++] = (int)( OokNewDialogBlock.LeftSide );
		for ( int i = 0; i < length-2; i++ )
		{
			ui_renderblocks[index++] = (int)( OokNewDialogBlock.Center );
		}
		ui_renderblocks[index++] = (int)( OokNewDialogBlock.RightSide );
	}

	void AddOokDialogBottomRow( int length, ref int index )
	{
		ui_renderblocks[index++] = (int)( OokNewDialogBlock.BottomLeft );
		for ( int i = 0; i < length-2; i++ )
		{
            ui_renderblocks[index++] = (int)( OokNewDialogBlock.Bottom );
		}
		ui_renderblocks[index++] = (int)( OokNewDialogBlock.BottomRight );
	}

	/// <summary>
	/// Writes the same corner-sides-corner pattern with the Boxlight block values.
	/// </summary>
	void AddLightTopRow(int length, ref int index)
	{
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightTopLeft);
		for (int i=0; i<length-2; i++)
		{
			ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightTopSide);
		}
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightTopRight);
	}
	void AddLightRow(int length, ref int index)
	{
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightLeftSide);
		for (int i=0; i<length-2; i++)
		{
			ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightCenter);
		}
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightRightSide);
	}
	void AddLightBottomRow(int length, ref int index)
	{
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightBottomLeft);
		for (int i=0; i<length-2; i++)
		{
			ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightBottom);
		}
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxlightBottomRight);
	}

	/// <summary>
	/// Writes the same pattern with the Boxdark block values.
	/// </summary>
	void AddDarkTopRow(int length, ref int index)
	{
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkTopLeft);
		for (int i=0; i<length-2; i++)
		{
			ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkTopSide);
		}
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkTopRight);
	}
	void AddDarkRow(int length, ref int index)
	{
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkLeftSide);
		for (int i=0; i<length-2; i++)
		{
			ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkCenter);
		}
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkRightSide);
	}
	void AddDarkBottomRow(int length, ref int index)
	{
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkBottomLeft);
		for (int i=0; i<length-2; i++)
		{
			ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkBottom);
		}
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BoxdarkBottomRight);
	}
    /// <summary>
    /// Writes the same pattern with the Parch block values.
    /// </summary>
    void AddParchTopRow( int length, ref int index )
    {
        ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchTopLeft );
        for ( int i = 0; i < length - 2; i++ )
        {
            ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchTopSide );
        }
        ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchTopRight );
    }
    void AddParchRow( int length, ref int index )
    {
        ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchLeftSide );
        for ( int i = 0; i < length - 2; i++ )
        {
            ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchCenter );
        }
        ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchRightSide );
    }
    void AddParchBottomRow( int length, ref int index )
    {
        ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchBottomLeft );
        for ( int i = 0; i < length - 2; i++ )
        {
            ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchBottom );
        }
        ui_renderblocks[index++] = (int)( OokNewDialogBlock.ParchBottomRight );
    }
	/// <summary>
	/// Writes one row of banner blocks. DrawParchmentTitleBox fills it with iPreferredWidth / 32
	/// entries.
	/// </summary>
	void AddParchmentTitleBanner(int length, ref int index)
	{
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BanCenterTopL);
		for (int i=0; i<length-2; i++)
		{
			ui_renderblocks[index++] = (int)(OokNewDialogBlock.BanCenterTop);
		}
		ui_renderblocks[index++] = (int)(OokNewDialogBlock.BanCenterTopR);
	}
	/// <summary>
	/// Writes two rows, a parchment top row then a bottom row, so it fills 2 * length entries and a
	/// caller must draw it as two tiles high.
	/// </summary>
	void AddParchmentTitleBannerTall(int length, ref int index)
	{
		AddParchTopRow(length, ref index);
		AddParchBottomRow(length, ref index);
	}
	}
}
