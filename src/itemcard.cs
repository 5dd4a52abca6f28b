/*
 * Holds fixed pixel rectangles (x, y, width, height) that map out the pieces of an item card's
 * layout: frame edges, separators, the flavor panel, name-bar fillers and rating stars.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class itemcard
    {
        /// <summary>
        /// The separator strip sits at y 312 and is 13 high, with five pieces laid end to end from
        /// x 0 to 418 (49 + 139 + 42 + 139 + 49).
        /// </summary>
        public Rectangle leftSepEdge = new Rectangle(0, 312, 49, 13);
        public Rectangle leftSepBar = new Rectangle(49, 312, 139, 13);
        public Rectangle sepCenter = new Rectangle(188, 312, 42, 13);
        public Rectangle rightSepBar = new Rectangle(230, 312, 139, 13);
        public Rectangle rightSepEdge = new Rectangle(369, 312, 49, 13);

        /// <summary>
        /// The flavor panel spans y 327 to 422, with a 49-wide left column of three pieces beside a
        /// 320-wide top and center.
        /// </summary>
        public Rectangle flavorTopCorner = new Rectangle(0, 327, 49, 45);
        public Rectangle flavorLeft = new Rectangle(0, 372, 49, 33);
        public Rectangle flavorBottomCorner = new Rectangle(0, 405, 49, 17);
        public Rectangle flavorTop = new Rectangle(49, 327, 320, 45);
        public Rectangle flavorCenter = new Rectangle(49, 372, 320, 33);

        public Rectangle topLeftCorner;
        public Rectangle topRightCorner;
        public Rectangle bottomLeftCorner;
        public Rectangle bottomRightCorner;
        public Rectangle leftWall;
        public Rectangle rightWall;
        public Rectangle topWall;
        public Rectangle bottomWall;
        public Rectangle centerBlock;
        public Rectangle glowyPart;
        public Rectangle itemBlock;

        public Rectangle nameBarExtendedFillerLeft;
        public Rectangle nameBarExtendedFillerCenter;
        public Rectangle nameBarExtendedFillerRight;

        /// <summary>
        /// Two 16x16 stars sit side by side at x 425 and x 441.
        /// </summary>
        public Rectangle filledStar = new Rectangle(425, 96, 16, 16);
        public Rectangle emptyStar = new Rectangle(441, 96, 16, 16);

        public itemcard()
        {
            // The frame rows tile the same 418-pixel width: top 0..76 as 49 + 320 + 49, middle
            // 76..233 as 49 + 139 + 181 + 49, and bottom 233..309 as 138 + 142 + 138.
            topLeftCorner = new Rectangle(0, 0, 49, 76);
            topRightCorner = new Rectangle(369, 0, 49, 76);
            bottomLeftCorner = new Rectangle(0, 233, 138, 76);
            bottomRightCorner = new Rectangle(280, 233, 138, 76);
            leftWall = new Rectangle(0, 76, 49, 157);
            rightWall = new Rectangle(369, 76, 49, 157);
            topWall = new Rectangle(49, 0, 320, 76);
            bottomWall = new Rectangle(138, 233, 142, 76);
            centerBlock = new Rectangle(49, 76, 139, 157);
            glowyPart = new Rectangle(188, 76, 181, 157);
            // The 88x88 item block sits to the right of the 418-wide frame, at x 420.
            itemBlock = new Rectangle(420, 3, 88, 88);

            nameBarExtendedFillerLeft = new Rectangle(0, 443, 49, 22);
            nameBarExtendedFillerCenter = new Rectangle(0, 443, 49, 22);
            nameBarExtendedFillerLeft = new Rectangle(0, 443, 49, 22);
        }

    }
}
