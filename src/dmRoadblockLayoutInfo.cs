/*
 * Stores the roadblock layout characters directly, bypassing the base class parsing.
 */
namespace DungeonMans
{
    public class dmRoadblockLayoutInfo : dmCryptAreaInfo
    {
        public override void ParseAreaData(char[] data)
        {
            areaData = data;
        }
    }
}
