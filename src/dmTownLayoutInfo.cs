/*
 * Stores the town layout characters directly, bypassing the base class parsing.
 */
namespace DungeonMans
{
    public class dmTownLayoutInfo : dmCryptAreaInfo
    {
        public override void ParseAreaData(char[] data)
        {
            areaData = data;
        }
    }
}
