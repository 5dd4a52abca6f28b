/*
 * Holds source rectangles, in texture pixels, for the pieces of the inventory page art. There is
 * only data here, with no behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
	// Building a big skeuomorphic mess here, y'all
	public class inventoryPage
	{
		// Background
		public Rectangle topLeftCorner = new Rectangle(0,0,76,135);
		/// <summary>
		/// The four corners are 76×135 each and together tile a 152×270 block, split at X 76 and Y
		/// 135.
		/// </summary>
		public Rectangle topRightCorner = new Rectangle(76,0,76,135);
		public Rectangle bottomLeftCorner = new Rectangle(0,135,76,135);
		public Rectangle bottomRightCorner = new Rectangle(76,135,76,135);
		public Rectangle centerBlock = new Rectangle(0,0,256,256);

		public Rectangle topWall = new Rectangle(0,412,364,43);
		public Rectangle bottomWall = new Rectangle(0,457,364,55);

		public Rectangle leftWall = new Rectangle(379,0,66,375);
		public Rectangle rightWall = new Rectangle(445,0,66,375);

		// Tabs...
		public Rectangle smallTab = new Rectangle(0,383,36,33);

		/// <summary>
		/// The big tab is three pieces side by side, 24 + 101 + 24 = 149 pixels wide.
		/// </summary>
		public Rectangle bigTabLeft = new Rectangle(0,256,24,49);
		public Rectangle bigTabMiddle = new Rectangle(24,256,101,49);
		public Rectangle bigTabRight = new Rectangle(125,256,24,49);

		public Rectangle upButtonMouseover = new Rectangle(257,153,19,19);
		public Rectangle downButtonMouseover = new Rectangle(257,173,19,19);

		/// <summary>
		/// The scroll buttons step 20 pixels down in Y: mouseover at 153 and 173, mousedown at 193
		/// and 213.
		/// </summary>
		public Rectangle upButtonMousedown = new Rectangle(257,193, 19,19);
		public Rectangle downButtonMousedown = new Rectangle(257,213,19,19);

		public Rectangle bookmarkRect = new Rectangle(444, 376, 45, 27);
	}
}
