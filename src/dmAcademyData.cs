/*
 * Declares a dungeon data type that adds nothing to dmDungeonData.
 */
namespace DungeonMans
{
    public class dmAcademyData : dmDungeonData
    {
    }
}
