/*
 * One animation frame: an x,y location plus a float play duration.
 */
namespace DungeonMans {
    public struct dmAnimationFrame {
        public int xLoc;
        public int yLoc;
        public float fTimeToPlay;
    }
}
