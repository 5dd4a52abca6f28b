/*
 * Draws the item information card by laying out a frame that stretches around the item's name,
 * stat lines and flavor text, then painting every piece from one texture atlas, and also fills the
 * mastery tabs, feedback categories and option list used by other UI screens. The card drawer
 * first measures its text to choose a width and body height, then tiles the frame, and only then
 * draws the icon, name, stats, value and tier stars over it. It shares the renderer's active font,
 * the ui_itemInfoString buffer and the sprite batch, so the font is set before every measure or
 * draw that depends on it, and the batch must already be begun by the caller. PrepareUIContent has
 * to run before anything reads masteryColumnTabs, ui_strFeedbackCategories or optionsList.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	public partial class wg2DRenderer
	{
		/// <summary>
		/// Returns the screen Y just below the card's bottom edge, so a caller can stack something
		/// under it. Layout goes in two passes: measure the name and info strings to get the inner
		/// width (num2) and body height (num3), then tile the frame to those sizes and draw content
		/// at fixed offsets from xScreenPos and yScreenPos. The caller must have begun spriteBatch.
		/// When the item glows, the batch is ended and begun again with default settings, so any
		/// custom Begin settings the caller used are gone after this call.
		/// </summary>
		public int ook_ui_DrawItemWithInfo(int xScreenPos, int yScreenPos, dmItem currentItem, bool bDrawForVendor, dmItem compareAgainstItem)
		{
			// The card's atlas regions are built once on first use and reused by every later call.
			if (this.ookItemCard == null)
			{
				this.ookItemCard = new itemcard();
			}
			int num = 0;
			Vector2 vector = new Vector2((float)xScreenPos, (float)yScreenPos);
			Texture2D texture = this.GetTextureByName("textures/ook_ui_itemcard").Texture;
			Rectangle rectangle = this.AdjustedCardRect(this.ookItemCard.topLeftCorner, vector);
			Rectangle empty = Rectangle.Empty;
			Rectangle rectangle2 = rectangle;
			Rectangle rectangle3 = empty;
			EvlatroSpriteFont evlatroSpriteFont = this.fontNyala24;
			Vector2 vector2 = this.fontNyala24.MeasureString(currentItem.GetName());
			// A name wider than 480 pixels at 24 point drops to 18 point, and the chosen font is
			// kept for drawing the title later.
			if (vector2.X > 480f)
			{
				vector2 = this.fontNyala18.MeasureString(currentItem.GetName());
				evlatroSpriteFont = this.fontNyala18;
			}
			// Inner width is the wider of the top wall art and the measured name, so a long name
			// widens the whole card.
			int num2 = (int)((float)Math.Max((int)this.ookItemCard.topWall.Width, (int)vector2.X));
			int num3 = (int)((float)(this.ookItemCard.itemBlock.Height + this.ookItemCard.topWall.Height));
			// Wrapping results depend on the active font, so 18 point is set before
			// FillItemInfoStrings and the measuring loop.
			this.SetActiveFont(this.fontNyala18);
			// The info lines are stored from index 3 of ui_itemInfoString; indices 0 to 2 hold
			// header lines for equippables and index 19 holds the flavor text.
			int num4 = currentItem.FillItemInfoStrings(ref this.ui_itemInfoString, compareAgainstItem);
			int num5 = 0;
			Vector2 vector3 = new Vector2((float)(xScreenPos + 20), (float)yScreenPos);
			// The sum in num5 feeds only the body height. The same strings are drawn again later
			// at their final positions.
			for (int i = 0; i < num4; i++)
			{
				num5 += this.DrawWordWrappedString(this.ui_itemInfoString[3 + i], vector3, (int)((float)xScreenPos + (float)num2), true, 0);
			}
			// Line height, in pixels, used when sizing the body.
			int num6 = 24;
			int num7 = 0;
			if (this.ui_itemInfoString[19] != null)
			{
				num7 += this.DrawWordWrappedString(this.ui_itemInfoString[19], vector3, (int)(vector3.X + (float)num2 + (float)this.ookItemCard.topLeftCorner.Width), true, -1);
			}
			// The flavor middle is at least its art height and otherwise 22 pixels per wrapped
			// line counted in num7.
			int num8 = (int)((float)Math.Max((int)this.ookItemCard.flavorCenter.Height, num7 * 22));
			int num9 = (int)((float)this.ookItemCard.flavorTopCorner.Height + (float)num8 + (float)this.ookItemCard.flavorBottomCorner.Height);
			// The body grows by 24 pixels per info line, with at least 72. For example, 4 lines
			// plus 1 extra wrap gives 120, and a single line gives 72.
			num3 += (int)((float)Math.Max((int)((float)num6 * 3f), (float)(num6 * (num4 + num5))));
			// Flavor text taller than its base art pushes the body down by the excess, so the
			// flavor box does not run past the bottom edge.
			if (num8 > this.ookItemCard.flavorCenter.Height)
			{
				num3 += num8 - this.ookItemCard.flavorCenter.Height;
			}
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.topLeftCorner), Color.White);
			// rectangle2 still holds the top-left corner's size, so shifting it by the inner width
			// plus the corner width places the top-right corner.
			rectangle2.X += num2 + this.ookItemCard.topLeftCorner.Width;
			this.spriteBatch.Draw(texture, rectangle2, new Rectangle?(this.ookItemCard.topRightCorner), Color.White);
			rectangle.X = (int)vector.X + this.ookItemCard.topLeftCorner.Width;
			rectangle.Y = (int)vector.Y;
			rectangle.Width = num2;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.topWall), Color.White);
			int num10 = this.ookItemCard.topLeftCorner.Height;
			vector.Y = (float)yScreenPos + (float)this.ookItemCard.topLeftCorner.Height;
			rectangle = this.AdjustedCardRect(this.ookItemCard.leftWall, vector);
			empty = this.ookItemCard.leftWall;
			// The side walls are tiled downward from under the top corners until num10 reaches the
			// body height. Each pass also draws the right wall and the center fill for that strip.
			while (num10 < num3)
			{
				int num11 = this.ookItemCard.leftWall.Height;
				num10 += num11;
				// The last tile is clipped in both the destination and the source rectangle, so
				// the art is cut off rather than squashed. For example, with a 64 pixel wall, a 40
				// pixel corner and a body of 200, num10 goes 40, 104, 168, 232, and the last tile
				// is cut to 32.
				if (num10 > num3)
				{
					num11 -= num10 - num3;
					rectangle.Height = num11;
					empty.Height = num11;
				}
				this.spriteBatch.Draw(texture, rectangle, new Rectangle?(empty), Color.White);
				rectangle2 = rectangle;
				rectangle3 = empty;
				// The right wall keeps the left wall's source Y and the possibly clipped height,
				// and changes only the atlas X.
				rectangle3.X = this.ookItemCard.rightWall.X;
				rectangle2.X += this.ookItemCard.topLeftCorner.Width + num2;
				// The center strip is one pixel wider than the inner width, which closes any gap
				// against the right wall.
				Rectangle rectangle4 = new Rectangle(rectangle.X + rectangle.Width, rectangle.Y, num2 + 1, rectangle.Height);
				this.spriteBatch.Draw(texture, rectangle4, new Rectangle?(this.ookItemCard.centerBlock), Color.White);
				this.spriteBatch.Draw(texture, rectangle2, new Rectangle?(rectangle3), Color.White);
				vector.Y += (float)num11;
				rectangle.Y = (int)vector.Y;
			}
			// When the bottom corners are wider than the top ones, the bottom wall is shortened by
			// that difference on each side, so the bottom-right corner still lines up with the
			// right wall.
			int num12 = this.ookItemCard.bottomLeftCorner.Width - this.ookItemCard.topLeftCorner.Width;
			int num13 = num2 - num12 * 2;
			rectangle.Width = this.ookItemCard.bottomLeftCorner.Width;
			rectangle.Height = this.ookItemCard.bottomLeftCorner.Height;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.bottomLeftCorner), Color.White);
			rectangle.X += this.ookItemCard.bottomLeftCorner.Width;
			rectangle.Width = num13;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.bottomWall), Color.White);
			// Anchor for the coin value: the middle of the bottom wall, moved 16 left and 28 down.
			Vector2 vector4 = new Vector2((float)(rectangle.X + num13 / 2 - 16), (float)(rectangle.Y + 28));
			rectangle.X += num13;
			rectangle.Width = this.ookItemCard.bottomRightCorner.Width;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.bottomRightCorner), Color.White);
			// After the side-wall loop, rectangle.Y sits at the bottom strip, so this is the
			// card's lower edge and becomes the return value.
			num = rectangle.Y + rectangle.Height;
			rectangle = this.ookItemCard.itemBlock;
			rectangle.X = xScreenPos + 16;
			rectangle.Y = yScreenPos + 48;
			Vector2 vector5 = new Vector2((float)rectangle.X, (float)rectangle.Y);
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.itemBlock), Color.White);
			// White means no magic effect. Any other color gets an additive glow behind the icon,
			// tinted with that color.
			if (currentItem.sprite.magicEffectDrawColor != Color.White)
			{
				this.spriteBatch.End();
				// Additive blending needs its own batch, which is why the current batch is closed
				// here and a plain one is reopened afterwards.
				this.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);
				rectangle = this.ookItemCard.glowyPart;
				rectangle.X = xScreenPos - 32;
				rectangle.Y = yScreenPos + 13;
				this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.glowyPart), currentItem.sprite.magicEffectDrawColor);
				this.spriteBatch.End();
				this.spriteBatch.Begin();
			}
			this.DrawSpriteToScreenCoordinates(currentItem.sprite, (int)vector5.X + 10, (int)vector5.Y + 9, 64, 64, false);
			// The title is centered over the inner area, to the right of the left corner, 10
			// pixels below the top.
			Vector2 vector6 = new Vector2((float)(xScreenPos + this.ookItemCard.topLeftCorner.Width + num2 / 2), (float)(yScreenPos + 10));
			this.SetActiveFont(evlatroSpriteFont);
			string name = currentItem.GetName();
			this.DrawStringCentered(name, vector6, Color.White, -1);
			// The separator sits 84 pixels below the icon block: an edge, a bar, the center
			// ornament, a bar and an edge.
			Vector2 vector7 = new Vector2((float)xScreenPos, vector5.Y + 84f);
			rectangle = this.ookItemCard.leftSepEdge;
			rectangle.Y = (int)vector7.Y;
			rectangle.X = (int)vector7.X;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.leftSepEdge), Color.White);
			rectangle.X += this.ookItemCard.leftSepEdge.Width;
			int num14 = num2;
			num14 -= this.ookItemCard.sepCenter.Width;
			// Each bar gets half of what is left of the inner width after the ornament. Integer
			// division drops an odd pixel: an inner width of 262 with a 41 pixel ornament gives
			// two 110 pixel bars.
			rectangle.Width = num14 / 2;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.leftSepBar), Color.White);
			rectangle.X += num14 / 2;
			rectangle.Width = this.ookItemCard.sepCenter.Width;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.sepCenter), Color.White);
			rectangle.X += this.ookItemCard.sepCenter.Width;
			rectangle.Width = num14 / 2;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.rightSepBar), Color.White);
			rectangle.X += num14 / 2;
			rectangle.Width = this.ookItemCard.rightSepEdge.Width;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.rightSepEdge), Color.White);
			rectangle = this.ookItemCard.flavorTopCorner;
			rectangle.X = xScreenPos;
			// The flavor box is anchored to the body's bottom, num9 up from it plus a fixed 34, so
			// it moves down as the body grows.
			rectangle.Y = yScreenPos + num3 - num9 + 34;
			// The horizontal offset from a left flavor piece to its mirrored right copy.
			int num15 = num2 + this.ookItemCard.leftWall.Width;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorTopCorner), Color.White);
			rectangle.X += num15;
			// The right-hand flavor pieces are the left atlas regions drawn flipped horizontally,
			// so the atlas holds only one side of each.
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorTopCorner), Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.FlipHorizontally, 1f);
			rectangle.X -= num15;
			rectangle.X += this.ookItemCard.flavorLeft.Width;
			rectangle.Width = num2;
			rectangle.Height = this.ookItemCard.flavorTop.Height;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorTop), Color.White);
			rectangle.Width = this.ookItemCard.flavorLeft.Width;
			rectangle.Height = num8;
			rectangle.Y += this.ookItemCard.flavorTopCorner.Height;
			rectangle.X = xScreenPos;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorLeft), Color.White);
			rectangle.X += num15;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorLeft), Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.FlipHorizontally, 1f);
			rectangle.X -= num15;
			rectangle.X += this.ookItemCard.flavorLeft.Width;
			rectangle.Width = num2;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorCenter), Color.White);
			rectangle.X -= this.ookItemCard.flavorLeft.Width;
			rectangle.Width = this.ookItemCard.flavorBottomCorner.Width;
			rectangle.Height = this.ookItemCard.flavorBottomCorner.Height;
			// This moves down past the flavor middle, whose height num8 may exceed its art.
			rectangle.Y += num8;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorBottomCorner), Color.White);
			rectangle.X += num15;
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorBottomCorner), Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.FlipHorizontally, 1f);
			rectangle.X -= num15;
			rectangle.X = xScreenPos + this.ookItemCard.flavorLeft.Width;
			rectangle.Width = num2;
			rectangle.Height = this.ookItemCard.flavorTop.Height;
			// The flavor box's bottom bar is the top bar's region flipped vertically, drawn at the
			// bottom corners' Y.
			this.spriteBatch.Draw(texture, rectangle, new Rectangle?(this.ookItemCard.flavorTop), Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.FlipVertically, 1f);
			int num16 = xScreenPos + 116;
			vector3 = new Vector2((float)num16, (float)(yScreenPos + 46));
			this.SetActiveFont(this.fontNyala18);
			int num17 = 0;
			// Anything that is not an equippable gets its details from DrawConsumableInfo. Upgrade
			// hammers and blueprints also list secondary strings below the separator.
			if (!(currentItem is dmEquippable))
			{
				vector3.X -= 6f;
				num17 += this.DrawConsumableInfo(vector3, currentItem, num4, bDrawForVendor, num2);
				vector3.X = (float)(xScreenPos + 20);
				if (currentItem is dmUpgradeHammer || currentItem is dmBlueprintItem)
				{
					vector3.X = (float)(xScreenPos + 22);
					vector3.Y = (float)(yScreenPos + 20 + 96 + 28);
					// The loop runs num18 - 3 times, so the return value is used as an end index
					// that includes the three-slot offset, not as a count.
					int num18 = currentItem.GetItemDataSecondaryStrings(ref this.ui_itemInfoString, 3);
					for (int j = 0; j < num18 - 3; j++)
					{
						int num19 = this.DrawWordWrappedString(this.ui_itemInfoString[3 + j], vector3, (int)(vector3.X + (float)num2));
						vector3.Y += 18f * (float)(num19 + 1);
					}
				}
			}
			else
			{
				// Equippable header: entry 0 at 18 point, entry 1 at 48 point with a 46 pixel
				// step, then entry 2 at 18 point.
				this.DrawString(this.ui_itemInfoString[0], vector3, Color.White);
				vector3.Y += 18f;
				this.SetActiveFont(this.fontNyala48);
				this.DrawString(this.ui_itemInfoString[1], vector3, Color.White);
				vector3.Y += 46f;
				this.SetActiveFont(this.fontNyala18);
				this.DrawString(this.ui_itemInfoString[2], vector3, Color.White);
				vector3.X = (float)(xScreenPos + 22);
				vector3.Y = (float)(yScreenPos + 20 + 96 + 28);
				// Each info line advances 18 pixels, plus 18 more for each extra wrap the draw
				// call reports.
				for (int k = 0; k < num4; k++)
				{
					int num20 = this.DrawWordWrappedString(this.ui_itemInfoString[3 + k], vector3, (int)(vector3.X + (float)num2));
					vector3.Y += 18f * (float)(num20 + 1);
				}
			}
			// Flavor text starts 38 pixels below the flavor box top, which is 34 below the
			// body-relative anchor. X continues from whichever branch ran above.
			vector3.Y = (float)yScreenPos + (float)num3 - (float)num9 + 72f;
			vector3.X += 2f;
			// Shadows and line color are reset, so the flavor text does not inherit them from the
			// stat lines.
			this.bForceDropShadows = false;
			this.currentLineDrawColor = Color.White;
			if (this.ui_itemInfoString[19] != null)
			{
				this.DrawWordWrappedString(this.ui_itemInfoString[19], vector3, (int)(vector3.X + (float)num2 + (float)this.ookItemCard.topLeftCorner.Width));
			}
			this.DrawStringCentered(dmUtilities.ConvertIntToCoinString(currentItem.GetItemBaseValue()), vector4, Color.White, -1);
			// Five 16 pixel star slots start 8 pixels left of the inner width, at the height of
			// the icon block.
			Rectangle rectangle5 = new Rectangle(xScreenPos + num2 - 8, yScreenPos + 48, 16, 16);
			for (int l = 0; l < 5; l++)
			{
				// A slot is filled while its 1-based position is within itemTier: tier 3 fills
				// three stars. Tier 0 or less leaves all five empty, and anything above 5 fills
				// all five.
				if (l + 1 <= currentItem.itemTier)
				{
					this.spriteBatch.Draw(texture, rectangle5, new Rectangle?(this.ookItemCard.filledStar), Color.White);
				}
				else
				{
					this.spriteBatch.Draw(texture, rectangle5, new Rectangle?(this.ookItemCard.emptyStar), Color.White);
				}
				rectangle5.X += 16;
			}
			return num;
		}

		/// <summary>
		/// Places an atlas region's size at a screen point. Fractional coordinates are truncated
		/// toward zero.
		/// </summary>
		private Rectangle AdjustedCardRect(Rectangle trect, Vector2 coords)
		{
			return new Rectangle((int)coords.X, (int)coords.Y, trect.Width, trect.Height);
		}

		/// <summary>
		/// Lays the creature's condition labels out in rows. Each label is placed using its stored
		/// width plus a 6 pixel gap.
		/// </summary>
		public void DrawConditionText(dmCreature c, Vector2 vStart, int iXBoundary)
		{
			EvlatroSpriteFont activeFont = this.GetActiveFont();
			this.SetActiveFont(this.fontNyala18);
			int num = 0;
			Vector2 vector = vStart;
			foreach (dmConditionText current in c.listConditionText)
			{
				// A new row starts only when the row already holds a label and the next one would
				// pass iXBoundary. A single label wider than the boundary is still drawn, on its
				// own row.
				if (num != 0 && vector.X + (float)current.width > (float)iXBoundary)
				{
					// Rows stack upward: each wrap moves 18 pixels above the previous row.
					vector.Y -= 18f;
					num = 0;
					vector.X = vStart.X;
				}
				this.DrawString(current.strText, vector, current.drawColor);
				num += current.width + 6;
				vector.X = vStart.X + (float)num;
			}
			// The caller's font is restored, so this call leaves the shared font unchanged.
			this.SetActiveFont(activeFont);
		}

		/// <summary>
		/// Builds the ten mastery tabs, the feedback category names and the options list. Each tab
		/// gets a label sprite, a banner sprite, a visibility predicate, the masteries it contains,
		/// a category key and a title.
		/// </summary>
		public void PrepareUIContent()
		{
			dmGame dmGame = dmUtilities.theGame;
			this.masteryColumnTabs = new MasteryLeftColumnTab[10];
			this.uiQuad = new dmVertex_QuadBeam();
			this.uiQuad.Initialize();
			this.masteryColumnTabs[0] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[0].sprite = this.GetSpriteByName("mastery_label_adventure");
			this.masteryColumnTabs[0].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_adventure101");
			// Tabs whose predicate is ReturnTrue always show. Tabs 5, 6 and 7 use unlock checks,
			// so they appear only once those checks pass.
			this.masteryColumnTabs[0].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.ReturnTrue);
			this.masteryColumnTabs[0].containedMasteries = new List<dmMastery>();
			this.masteryColumnTabs[0].AddMastery("mastery_shieldcraft");
			this.masteryColumnTabs[0].AddMastery("mastery_weapons");
			this.masteryColumnTabs[0].AddMastery("mastery_bows");
			this.masteryColumnTabs[0].AddMastery("mastery_dungeon_dervish");
			this.masteryColumnTabs[0].strMasteryCategory = "mcategory_adventure101";
			this.masteryColumnTabs[0].strTitle = "ǘ ২ 101";
			this.masteryColumnTabs[1] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[1].sprite = this.GetSpriteByName("mastery_label_armor");
			this.masteryColumnTabs[1].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_armoring");
			this.masteryColumnTabs[1].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.ReturnTrue);
			this.masteryColumnTabs[1].containedMasteries = new List<dmMastery>();
			this.masteryColumnTabs[1].AddMastery("mastery_light_armor");
			this.masteryColumnTabs[1].AddMastery("mastery_medium_armor");
			this.masteryColumnTabs[1].AddMastery("mastery_heavy_armor");
			this.masteryColumnTabs[1].strMasteryCategory = "mcategory_armor";
			this.masteryColumnTabs[1].strTitle = "Š ॰ ";
			this.masteryColumnTabs[2] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[2].sprite = this.GetSpriteByName("mastery_label_fightermans");
			this.masteryColumnTabs[2].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_fightermans");
			this.masteryColumnTabs[2].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.ReturnTrue);
			this.masteryColumnTabs[2].AddMastery("mastery_sword_and_board");
			this.masteryColumnTabs[2].AddMastery("mastery_legendary_armsman");
			this.masteryColumnTabs[2].strMasteryCategory = "mcategory_fightermans";
			this.masteryColumnTabs[2].strTitle = "ѻ ̵ ";
			this.masteryColumnTabs[3] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[3].sprite = this.GetSpriteByName("mastery_label_wizardmans");
			this.masteryColumnTabs[3].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_wizardmans");
			this.masteryColumnTabs[3].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.ReturnTrue);
			this.masteryColumnTabs[3].AddMastery("mastery_basic_wizard");
			this.masteryColumnTabs[3].AddMastery("mastery_foominology");
			this.masteryColumnTabs[3].AddMastery("mastery_cryoscience");
			this.masteryColumnTabs[3].AddMastery("mastery_tricksonometry");
			this.masteryColumnTabs[3].strMasteryCategory = "mcategory_wizardmans";
			this.masteryColumnTabs[3].strTitle = "ό ϔ ";
			this.masteryColumnTabs[4] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[4].sprite = this.GetSpriteByName("mastery_label_rangermans");
			this.masteryColumnTabs[4].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_rangermans");
			this.masteryColumnTabs[4].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.ReturnTrue);
			this.masteryColumnTabs[4].AddMastery("mastery_iron_marksman");
			this.masteryColumnTabs[4].AddMastery("mastery_skirmish_archer");
			this.masteryColumnTabs[4].strMasteryCategory = "mcategory_rangermans";
			this.masteryColumnTabs[4].strTitle = "ع ƕ ";
			this.masteryColumnTabs[5] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[5].sprite = this.GetSpriteByName("mastery_label_necromansy");
			this.masteryColumnTabs[5].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_necromansy");
			this.masteryColumnTabs[5].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.IsNecromansyUnlocked);
			this.masteryColumnTabs[5].AddMastery("mastery_basic_necromansy");
			this.masteryColumnTabs[5].AddMastery("mastery_deadcrafting");
			this.masteryColumnTabs[5].AddMastery("mastery_necronomics");
			this.masteryColumnTabs[5].strMasteryCategory = "mcategory_necromanser";
			this.masteryColumnTabs[5].strTitle = "ׅ ٢ \u0600 ϔ ";
			this.masteryColumnTabs[6] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[6].sprite = this.GetSpriteByName("mastery_label_bannermans");
			this.masteryColumnTabs[6].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_bannermans");
			this.masteryColumnTabs[6].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.IsBannermansUnlocked);
			this.masteryColumnTabs[6].AddMastery("mastery_polearms");
			this.masteryColumnTabs[6].AddMastery("mastery_herald_militant");
			this.masteryColumnTabs[6].AddMastery("mastery_herald_triumphant");
			this.masteryColumnTabs[6].strMasteryCategory = "mcategory_bannermans";
			this.masteryColumnTabs[6].strTitle = "Ԫ ҇ ";
			this.masteryColumnTabs[7] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[7].sprite = this.GetSpriteByName("mastery_label_southern_gentlemans");
			this.masteryColumnTabs[7].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_southern_gentlemans");
			this.masteryColumnTabs[7].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.IsSouthernGentlemansUnlocked);
			this.masteryColumnTabs[7].AddMastery("mastery_decorum");
			this.masteryColumnTabs[7].AddMastery("mastery_sound_and_fury");
			this.masteryColumnTabs[7].AddMastery("mastery_fire_and_brimstone");
			this.masteryColumnTabs[7].strMasteryCategory = "mcategory_gentlemans";
			this.masteryColumnTabs[7].strTitle = "Ƀ Ԥ ޯ ̵ ";
			this.masteryColumnTabs[8] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[8].sprite = this.GetSpriteByName("mastery_label_fieldwork");
			this.masteryColumnTabs[8].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_fieldwork");
			this.masteryColumnTabs[8].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.ReturnTrue);
			this.masteryColumnTabs[8].AddMastery("mastery_cartography");
			this.masteryColumnTabs[8].AddMastery("mastery_advanced_delving");
			this.masteryColumnTabs[8].strMasteryCategory = "mcategory_fieldwork";
			this.masteryColumnTabs[8].strTitle = "\u0380 Ĺ ";
			this.masteryColumnTabs[9] = new MasteryLeftColumnTab();
			this.masteryColumnTabs[9].sprite = this.GetSpriteByName("mastery_label_masters");
			this.masteryColumnTabs[9].backgroundBannerSprite = this.GetSpriteByName("ui_mastery_banner_mastersprograms");
			this.masteryColumnTabs[9].ShouldDisplay = new MasteryLeftColumnTab.ShouldDisplayDelegate(dmGazetteer.ReturnTrue);
			this.masteryColumnTabs[9].strMasteryCategory = "mcategory_mastersprogram";
			this.masteryColumnTabs[9].strTitle = "ܧ ̵ ਕ ܁ ";
			this.masteryColumnTabs[9].AddMastery("mastery_grimdark_darkmans");
			// The six feedback slots are filled by index, so the order of these assignments has no
			// effect.
			this.ui_strFeedbackCategories = new string[6];
			this.ui_strFeedbackCategories[1] = "Light";
			this.ui_strFeedbackCategories[0] = "Broken";
			this.ui_strFeedbackCategories[2] = "ۜ њ ";
			this.ui_strFeedbackCategories[3] = "Ŷ ݄ ";
			this.ui_strFeedbackCategories[4] = "Ē Ϥ ࢘ ";
			this.ui_strFeedbackCategories[5] = "Ĕ ৡ ੯ ";
			// Each option binds to a game field through strNameOfProperty, with an optional
			// function name to call on change. Its starting value is read from the current dmGame
			// field.
			this.optionsList = new List<GameOption>();
			this.AddOption("", "Ͼ ʎ ", "Ǌ ো ", "option_showEnemyHealthBars", null, dmGame.option_showEnemyHealthBars);
			this.AddOption("শ ; ࢱ ࢴ ", "Ͼ ʎ ", "Ǌ ো ", "option_lockCameraToDmans", null, dmGame.option_lockCameraToDmans);
			this.AddOption("৮ ࡶ Ӈ ট ", "Ծ ", "ʉ ", "option_disableMouse", null, dmGame.option_disableMouse);
			this.AddOption("य़ ġ ॰ ਕ ", "ŗ ĭ উ Ē ƫ ", "ԫ ێ ", "option_singleCoreMode", "SillyUslessOption", dmGame.option_singleCoreMode);
			this.AddOption("Ǆ ΰ ", "", "Ǌ ো ", "option_fullScreen", null, dmGame.option_fullScreen);
			this.AddOption("", "Ͼ ʎ ", "Ǌ ো ", "option_screenShake", "OptionScreenShakeTest", dmGame.option_screenShake);
		}

		/// <summary>
		/// Wraps one toggle's display text and binding names in a GameOption, sets its state
		/// through ForceSetting, and adds it to optionsList in call order.
		/// </summary>
		private void AddOption(string strOptionName, string strTrue, string strFalse, string strNameOfProperty, string strNameOfFunction, bool bInitialValue)
		{
			GameOption gameOption = new GameOption();
			gameOption.strOptionText = strOptionName;
			gameOption.strTrue = strTrue;
			gameOption.strFalse = strFalse;
			gameOption.propertyToSetInGame = strNameOfProperty;
			gameOption.functionToCallInGameOnChange = strNameOfFunction;
			gameOption.ForceSetting(bInitialValue);
			this.optionsList.Add(gameOption);
		}

		/// <summary>
		/// Measures with the active font after taking out every caret together with the character
		/// after it, so those two-character markers add no width.
		/// </summary>
		public Vector2 MeasureString(string strText)
		{
			string text = strText;
			for (; text.IndexOf('^') != -1; text = text.Remove(text.IndexOf('^'), 2))
			{
			}
			return this.activeFont.MeasureString(text);
		}

		/// <summary>
		/// Covers the whole window with the debug texture tinted black at alpha 128 of 255. The
		/// sprite batch must already be begun.
		/// </summary>
		public void DimScreen()
		{
			this.spriteBatch.Draw(this.m_DebugTexture.Texture, new Rectangle(0, 0, (int)this.fWindowXSize, (int)this.fWindowYSize), new Color(0, 0, 0, 128));
		}
	}
}
