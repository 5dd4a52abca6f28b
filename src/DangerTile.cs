/*
 * Plain data record pairing a world tile with a duration and an actor.
 */
namespace DungeonMans
{
    public class DangerTile
    {
        public int iDuration;
        public WorldTile tile;
        public dmActor dangerInducer;
    }
}
