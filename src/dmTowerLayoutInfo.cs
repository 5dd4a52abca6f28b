/*
 * Stores the tower layout characters directly, bypassing the base class parsing.
 */
namespace DungeonMans
{
    public class dmTowerLayoutInfo : dmCryptAreaInfo
    {
        public override void ParseAreaData(char[] data)
        {
            areaData = data;
        }
    }
}
