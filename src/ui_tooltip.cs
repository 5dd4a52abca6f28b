/*
 * The tooltip is drawn for one frame inside its own sprite batch, and it restores the font it
 * found. Its position comes from the mouse or, while the mouse is hidden, from vScreenLoc. The
 * plain box is sized before anything is drawn, using the same wrapped-text call that later draws
 * each section. Empty sections add no height and draw nothing.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// The game's one tooltip: an item card for a hotbar item, otherwise a dark box with title,
    /// text, flavor and error lines and the icon of the power or perk it describes. It sits beside
    /// the mouse, or at vScreenLoc while the mouse is hidden.
    /// </summary>
    public class ui_tooltip
    {
        public bool bActive;
        public string strTooltipItem = "";
        public dmItem tooltipCachedItem;
        public dmSpecialPower tooltipPower;
        public dmPerk tooltipPerk;
        public string strTitleText;
        public string strMainTooltipText;
        public string strFlavorTooltipText;
        public string strErrorString;
        public Vector2 vScreenLoc;

        const int kWidth = 384;
        const int kMargin = 16;

        public void Draw(float fFrameTime)
        {
            dmGame theGame = dmUtilities.theGame;
            wg2DRenderer r = theGame.theRenderer;
            dmInput input = theGame.theInput;
            // The tooltip sits 24 px right of and below the cursor.
            Vector2 vLoc = input.bHideMouse ? vScreenLoc : input.vMousePosition + new Vector2(24, 24);

            r.BeginSpriteBatch();
            // The caller's font is saved here and restored near the end, since this method
            // switches between the 18 and 24 fonts.
            EvlatroSpriteFont oldFont = r.GetActiveFont();

            // The item card needs both a cached item and a non-empty item string.
            if (tooltipCachedItem != null && !string.IsNullOrEmpty(strTooltipItem))
            {
                // x is capped at window width minus 520. For a 1280 px window and a mouse at x
                // 1000, the card starts at 760.
                r.ook_ui_DrawItemWithInfo((int)Math.Min(vLoc.X, r.fWindowXSize - 520), (int)vLoc.Y, tooltipCachedItem, false, null);
            }
            else
            {
                // A power or perk kept from an earlier tooltip shows its icon only if the title is still its own.
                bool bPowerIcon = tooltipPower != null && strTitleText == tooltipPower.strPowerName;
                bool bPerkIcon = !bPowerIcon && tooltipPerk != null && strTitleText == tooltipPerk.Name;
                // Text shifts 40 px right when the 32 px icon occupies the left spot.
                int iTextX = kMargin + ((bPowerIcon || bPerkIcon) ? 40 : 0);

                r.SetActiveFont(r.fontNyala18);
                // The height of "A" in the body font serves as the line height for every section.
                int iLineHeight = (int)r.MeasureString("A").Y;
                int iWrap = kWidth - kMargin;
                // The box height is margin + 32 px title row + the three section heights + margin.
                // A main text measuring 40 px with empty flavor and error lines gives 104.
                int iHeight = kMargin + 32 + LineCount(r, strMainTooltipText, iWrap, iLineHeight) + LineCount(r, strFlavorTooltipText, iWrap, iLineHeight)
                              + LineCount(r, strErrorString, iWrap, iLineHeight) + kMargin;

                int x = (int)MathHelper.Clamp(vLoc.X, 0, r.fWindowXSize - kWidth);
                // The lower bound of 0 keeps a box taller than the window at the top edge.
                int y = (int)MathHelper.Clamp(vLoc.Y, 0, Math.Max(0, r.fWindowYSize - iHeight));
                // The size is given in 32 px cells: width 384/32 = 12, and height 104/32 + 1 = 4
                // cells (128 px), so integer division never cuts off the last partial row.
                r.DrawDarkBox(x, y, kWidth / 32, iHeight / 32 + 1);

                if (bPowerIcon) r.DrawPowerIconToScreen(new Rectangle(x + kMargin, y + kMargin, 32, 32), tooltipPower, true, false);
                if (bPerkIcon) r.DrawPowerIconToScreen(new Rectangle(x + kMargin, y + kMargin, 32, 32), tooltipPerk, true, false);

                r.SetActiveFont(r.fontNyala24);
                if (!string.IsNullOrEmpty(strTitleText)) r.DrawString(strTitleText, new Vector2(x + iTextX, y + kMargin), EvlatroColor.Yellow);

                r.SetActiveFont(r.fontNyala18);
                Vector2 vText = new Vector2(x + kMargin, y + kMargin + 32);
                // Each section moves the pen down by the height it drew, so the next section
                // starts below it.
                vText.Y += DrawText(r, strMainTooltipText, vText, x + iWrap, iLineHeight, Color.White);
                vText.Y += DrawText(r, strFlavorTooltipText, vText, x + iWrap, iLineHeight, Color.Gray);
                DrawText(r, strErrorString, vText, x + iWrap, iLineHeight, Color.Red);
            }

            r.SetActiveFont(oldFont);
            r.EndSpriteBatch();
        }

        static int LineCount(wg2DRenderer r, string str, int iWrap, int iLineHeight)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            // The height is (returned count + 1) × line height, the same formula DrawText uses, so
            // the measured box matches the drawn text.
            return (r.DrawWordWrappedString(str, Vector2.Zero, iWrap - kMargin, true, 0) + 1) * iLineHeight;
        }

        static int DrawText(wg2DRenderer r, string str, Vector2 vLoc, int iWrapX, int iLineHeight, Color color)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            // The line colour is swapped only for this call, so later line draws keep whatever
            // colour was set before.
            Color oldColor = r.currentLineDrawColor;
            r.currentLineDrawColor = color;
            int iLines = r.DrawWordWrappedString(str, vLoc, iWrapX);
            r.currentLineDrawColor = oldColor;
            return (iLines + 1) * iLineHeight;
        }
    }
}
