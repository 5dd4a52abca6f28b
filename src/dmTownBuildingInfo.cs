/*
 * Parses building area data with the base parser, then reads a building type digit.
 */
namespace DungeonMans
{
    public class dmTownBuildingInfo : dmCryptAreaInfo
    {
        public int buildingType;

        public override void ParseAreaData(char[] data)
        {
            base.ParseAreaData(data);
            // A digit character becomes its number: '3' (code 51) minus 48 gives 3.
            buildingType = data[1] - 48;
        }
    }
}
