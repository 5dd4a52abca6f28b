/*
 * Marks the rectangular extent of a hall by its north-west and south-east corner locations.
 */
namespace DungeonMans
{
public class dmDungeonHall : dmObject
{
    public LocValue NWCorner;
    public LocValue SECorner;
}
}
