/*
 * Holds the per-sprite data the renderer works with and a font wrapper used to measure text.
 * dmSprite is a value type carrying a location and size (returned by toRectangle), an on-screen
 * size, a draw sort key, a tint for magic effects and the current animation playback state, which
 * PlayAnim and StopAnim reset. dmAnimation is a named list of frames with a loop flag and an end
 * time. EvlatroSpriteFont wraps a SpriteFont, swaps unsupported characters for '?' and measures
 * strings with a spacing adjustment supplied by the renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Windows.Forms;

namespace DungeonMans
{
    public struct dmSprite
    {
        public string Name;

        public string TextureName;

        public int iTextureID;

        public int xLoc;
        public int yLoc;
        public int iXVariance;
        public int Width;
        public int Height;

        public int ScreenWidth;
        public int ScreenHeight;

        public float drawSort;

        // Magic Effect Tinting Variables
        public Color magicEffectDrawColor;

        // Sprite Animation Variables
        public float fAnimTime;
        public dmAnimation currentAnim;
        public int iAnimFrame;
        public int xAnimLoc;
        public int yAnimLoc;

        public Rectangle toRectangle()
        {
            return new Rectangle(xLoc, yLoc, Width, Height);
        }

        /// <summary>
        /// Looks the animation up by name on the renderer and restarts it from frame 0; an unknown
        /// name leaves the current animation playing untouched. Because dmSprite is a struct, these
        /// calls change only the instance they run on, so calling them on a copy leaves the stored
        /// sprite as it was.
        /// </summary>
        public void PlayAnim(string strAnim, wg2DRenderer theRenderer)
        {
            dmAnimation newAnim = theRenderer.GetAnimByName(strAnim);
            if (newAnim != null)
            {
                PlayAnim(newAnim);
            }
        }
        public void PlayAnim(dmAnimation newAnim)
        {
            currentAnim = newAnim;
            iAnimFrame = 0;
            fAnimTime = 0;
        }
        public void StopAnim()
        {
            currentAnim = null;
            iAnimFrame = 0;
            fAnimTime = 0f;
        }
    }

    public class dmAnimation
    {
        public string Name;
        public List<dmAnimationFrame> frameList;
        public bool bLoop;
        public float fEndTime;
    }

    public class EvlatroSpriteFont
    {
        public SpriteFont font;


        public EvlatroSpriteFont(SpriteFont f)
	    {
		    font = f;
	    }

	    /// <summary>
	    /// Each character missing from the font's character set becomes '?', so the result keeps
	    /// the length of s and contains only characters the font lists.
	    /// </summary>
	    public string ReplaceMissingCharsWithDefaults(string s)
        {
		    string newStr = "";

		    for (int i = 0; i < s.Length; ++i)
		    {
                if (!this.font.Characters.Contains(s[i]))
                {
				    newStr += '?';
			    }
			    else
			    {
				    newStr += s[i];
			    }
		    }

		    return newStr;
	    }

        /// <summary>
        /// Shrinks the SpriteFont measurement by the renderer's spacing adjustment: one offset for
        /// a single character, otherwise one offset plus two per extra character, and two offsets
        /// in height. With an offset of 2 and a 3-character string, the width drops by 2 + 2·2·2 =
        /// 10. An empty string takes the second branch with (0 − 1), so its width grows by the
        /// offset instead.
        /// </summary>
        public Vector2 MeasureString(string str)
        {
            int fontOffset = dmUtilities.theGame.theRenderer.GetFontSpacingAdjustment(this);
            Vector2 value = this.font.MeasureString(str);
            if (str.Length == 1)
            {
                value.X -= fontOffset;
            }
            else
            {
                value.X -= (fontOffset + ((str.Length - 1) * fontOffset * 2));
            }

            value.Y -= fontOffset * 2;
            return value;
        }
    }
}
