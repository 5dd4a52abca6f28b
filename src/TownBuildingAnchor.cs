namespace DungeonMans
{
    public class TownBuildingAnchor
    {
        public int iTileID;
        public CompassDirection directionOfProperty; // where inside of the town the building should be placed relative to the road its anchored on
        public LocValue propertyNWCorner; // after placing a property's bounding box this is set to its NW corner
    }
}
