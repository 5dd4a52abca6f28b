/*
 * Describes a fixed room layout held in the inherited areaData as a row-major character grid,
 * iRoomWide by iRoomTall. A tile at (x, y) is found at index y * iRoomWide + x.
 * BuildBorderLocations records which '.' tiles lie on each outer edge. IsEdgeTile and
 * GetMatchingEdgeLocation read those lists, so BuildBorderLocations must run before either of
 * them. GetNWCornerIfRoomConnectorIsTouchingLocation turns an edge index chosen this way into the
 * world position of the room's top-left corner, placing that connector beside a given tile. The
 * tile lookups scan the grid for a marker character.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
public class dmBakedRoomInfo : dmCryptAreaInfo
{
    // ---------------------------------------------------------------------------------------------------------

    public int iRoomWide;
    public int iRoomTall;

    public string strRoomName;

	// ---------------------------------------------------------------------------------------------------------

    public List<int> iBorderLocationsN;
    public List<int> iBorderLocationsE;
    public List<int> iBorderLocationsS;
    public List<int> iBorderLocationsW;

    // ---------------------------------------------------------------------------------------------------------

    public LocValue GetNWCornerIfRoomConnectorIsTouchingLocation(int iRoomConnector, LocValue touchLocation, CompassDirection dirFromLocationToRoom)
    {
        // Turns the flat index back into grid coordinates. With iRoomWide 10, connector 23 becomes
        // (3, 2).
        LocValue connectorLoc = new LocValue(iRoomConnector % iRoomWide, iRoomConnector / iRoomWide);

        LocValue nwCorner = new LocValue(0,0);

        switch (dirFromLocationToRoom)
        {
            // When the room lies east of touchLocation, its west column starts one tile past it.
            // Rows shift so the connector's row meets the touch row: touch (20, 15) with connector
            // (0, 2) gives a corner of (21, 13).
            case CompassDirection.CD_E:
                nwCorner.X = touchLocation.X + 1;
                nwCorner.Y = touchLocation.Y - connectorLoc.Y;
                break;
            case CompassDirection.CD_W:
                // Places the room's east column (X = iRoomWide - 1) at touchLocation.X - 1.
                // Diagonal directions match no case and return (0, 0).
                nwCorner.X = touchLocation.X - this.iRoomWide;
                nwCorner.Y = touchLocation.Y - connectorLoc.Y;
                break;
            case CompassDirection.CD_N:
                nwCorner.X = touchLocation.X - connectorLoc.X;
                // Same idea vertically: the room's bottom row ends one tile above touchLocation.
                nwCorner.Y = touchLocation.Y - this.iRoomTall;
                break;
            case CompassDirection.CD_S:
                nwCorner.X = touchLocation.X - connectorLoc.X;
                nwCorner.Y = touchLocation.Y + 1;
                break;
        }

        return nwCorner;
    }

    // -------------------------------------------------------------

    public LocValue GetLocationOfTileMarked(char target)
    {
        // Scans column by column, so the first hit has the lowest x, then the lowest y. If nothing
        // matches, an invalidated LocValue is returned.
        for (int x = 0; x < iRoomWide; x++)
        {
            for (int y = 0; y < iRoomTall; y++)
            {
                if (areaData[y * iRoomWide + x] == target)
                {
                    return new LocValue(x, y);
                }
            }
        }

        LocValue notFound = new LocValue();
        notFound.Invalidate();
        return notFound;
    }

    // -------------------------------------------------------------

    public List<LocValue> GetListOfTilesMarked(char target)
    {
        List<LocValue> retList = new List<LocValue>();

        for (int x = 0; x < iRoomWide; x++)
        {
            for (int y = 0; y < iRoomTall; y++)
            {
                if (areaData[y * iRoomWide + x] == target)
                {
                    retList.Add(new LocValue(x, y));
                }
            }
        }

        return retList;
    }


    // -------------------------------------------------------------

    public char GetTileChar(int x, int y)
    {
        int loc = y * this.iRoomWide + x;

        // Only the flat index is range-checked. With iRoomWide 10, (10, 0) reads index 10, which
        // is the tile at (0, 1). Indices outside the array give '\0'.
        if ( (loc < 0) || (loc >= this.areaData.Length))
            return '\0';

        return this.areaData[loc];    
    }

    // -------------------------------------------------------------

    public void BuildBorderLocations()
    {
        iBorderLocationsN = new List<int>();
        iBorderLocationsE = new List<int>();
        iBorderLocationsS = new List<int>();
        iBorderLocationsW = new List<int>();

        // North tiles are indices 0 to iRoomWide - 1. South tiles are offset by the start of the
        // bottom row: with width 10 and height 5 that row begins at 40.
        for (int x = 0; x < iRoomWide; x++)
        {
            if (areaData[x] == '.')
            {
                iBorderLocationsN.Add(x);
            }
            if (this.areaData[x + (iRoomWide * (iRoomTall - 1))] == '.')
            {
                iBorderLocationsS.Add(x + iRoomWide * (iRoomTall - 1));
            }
        }

        // A '.' corner tile lands in two lists, for example both N and W for index 0.
        for (int y = 0; y < iRoomTall; y++)
        {
            if (this.areaData[y * iRoomWide] == '.')
            {
                iBorderLocationsW.Add(y * iRoomWide);
            }
            if (this.areaData[y * iRoomWide + (iRoomWide - 1)] == '.')
            {
                iBorderLocationsE.Add(y * iRoomWide + (iRoomWide - 1));
            }
        }
    }

    // -------------------------------------------------------------

    public bool DontWorryAboutTileForRoomSpacing(int i)
    {
        return areaData[i] == 'x';
    }

    // -------------------------------------------------------------

    public bool IsEdgeTile(int i)
    {
        // Each check is a linear search of a list that BuildBorderLocations filled.
        if (iBorderLocationsN.Contains(i))
            return true;
        if (iBorderLocationsE.Contains(i))
            return true;
        if (iBorderLocationsS.Contains(i))
            return true;
        if (iBorderLocationsW.Contains(i))
            return true;
        return false;
    }

    // -------------------------------------------------------------

    public int GetMatchingEdgeLocation(CompassDirection doorDirection)
    {
        List<int> listToGetLocFrom = null;

        // Picks the edge opposite doorDirection: N uses the south list, E uses the west list, and
        // so on. Diagonals leave the list null.
        switch (doorDirection)
        {
            case CompassDirection.CD_N:
                listToGetLocFrom = this.iBorderLocationsS;
                break;
            case CompassDirection.CD_S:
                listToGetLocFrom = this.iBorderLocationsN;
                break;
            case CompassDirection.CD_E:
                listToGetLocFrom = this.iBorderLocationsW;
                break;
            case CompassDirection.CD_W:
                listToGetLocFrom = this.iBorderLocationsE;
                break;
        }

        if (listToGetLocFrom == null || listToGetLocFrom.Count == 0)
        {
            // Returns -1 for a diagonal direction or when that edge has no '.' tile.
            return -1;
        }

        return listToGetLocFrom[dmUtilities.RandomInt() % listToGetLocFrom.Count];
    }
}
}
