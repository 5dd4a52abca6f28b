/*
 * Declares an empty class with no fields or methods.
 */
namespace DungeonMans
{
    class dmRoom_SummoningChamber
    {
    }
}
