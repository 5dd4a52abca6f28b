/*
 * Path-finding rule for a creature that can only cross tiles that are neither walls nor floor, are
 * not clipped, and hold no closed door or entry-blocking object.
 */
using Microsoft.Xna.Framework;


namespace DungeonMans
{
	public class dmHallwayCrawler : dmCreature
	{
		public bool bTurnWallsIntoDoors;
		public float fCostMultiplierForExistingRoad;

		public dmHallwayCrawler()
		{
			bTurnWallsIntoDoors = false;
			fCostMultiplierForExistingRoad = 0.05f;
		}

		public override bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
		{
			if(tile.bClipped)
				return false;

			if(tile.IsWall() || tile.iTerrain == TerrainType.TT_FLOOR)
			{
				return false;
			}

			foreach(dmObject o in tile.ContainedObjects())
			{

                if (o is dmDoor)
                {
                    dmDoor theDoor = (dmDoor)o;
                    // An open door does not block by itself, but its bBlockTileEntry is still
                    // checked.
                    if (theDoor.bOpen == false)
                        return false;
                }

                if(o.bBlockTileEntry)
					return false;
			}

			return true;

		}
	}
}
