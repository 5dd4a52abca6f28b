/*
 * Builds a 200 by 80 cave level from nine columns of markers spread west to east. A rough room is
 * carved at each marker, each marker in columns 0 to 7 is tunnelled to a random marker in the next
 * column, and stairways go at the lone western and eastern markers. The level keeps two start
 * locations plus the two overworld exits copied from the entry gateway. The entry side picks the
 * start, and whenever the hero stands on or heads for a start tile, the matching exit becomes the
 * game's last overworld position. These four locations are saved ahead of the base level data.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// One room site during generation; iTileNum is the flat tile index x + y * width, and west and
    /// east record markers joined to it by ConnectTwoCaveMarkers.
    /// </summary>
    public class CaveBuildMarker
    {
        public CaveBuildMarker west;
        public CaveBuildMarker east;
        public int iTileNum;
        /// <summary>
        /// Set on the first marker of each column 0 to 7, while bIsEastEnd is set only on the
        /// single column 8 marker.
        /// </summary>
        public bool bIsWestEnd;
        public bool bIsEastEnd;
    }

    public class dmDungeonLevel_Cave : dmDungeonLevel
    {
        /// <summary>
        /// Arrival points for heroes entering from the west or the east side; the west one is also
        /// stored as startLocation.
        /// </summary>
        LocValue westStartLocation;
        LocValue eastStartLocation;

        /// <summary>
        /// Overworld positions copied from the entry gateway and handed back to the game when the
        /// hero is at the matching start location.
        /// </summary>
        LocValue westOverworldExitLocation;
        LocValue eastOverworldExitLocation;

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, String strAreaName, int _floorNum, String strGenData, int iBaseThreat)
        {
            dmUtilities.SeedWorldGenerator(WorldGenSeed);

            theGame = _theGame;
            genData = (dmAreaData)theGame.GetGenerationDataArchetype(strGenData);
            dunData = genData as dmDungeonData;
            theGame = _theGame;

            floorNum = _floorNum;
            SetThreatLevel(iBaseThreat);

            levelName = strAreaName;
            InitializeFromData(theGame);            

            saveName = levelName.Replace(' ', '_');
            saveName = saveName + "_F_" + floorNum.ToString();

            // The world must be sized here, before the fill loop that wraps tile indices at
            // iWorldSizeX.
            InitializeWorld(200, 80, strAreaName, _theGame);

            // Generation needs the active gateway to be a dmCaveGateway; any other type casts to
            // null, and the exit reads below then throw.
            dmCaveGateway entryGateway = theGame.currentActivatedGateway as dmCaveGateway;

            westOverworldExitLocation = entryGateway.westExitLocation;
            eastOverworldExitLocation = entryGateway.eastExitLocation;

            for (int i = 0; i < iMaxTiles; i++)
            {
                // Every tile starts as the archetype at index 27 of the area's terrain list and is
                // lit, with its location unpacked from the flat index. For example, index 4030 at
                // width 200 is x 30, y 20.
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[27]);
                worldTileData[i].iTileID = i;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
                worldTileData[i].bIsLit = true;
            }

            // Column 0 gets one marker at x 10, columns 1 to 7 get 2 to 4 markers each at x 30, 50
            // and so on up to 150, and column 8 gets one marker at x 190.
            List<CaveBuildMarker>[] caveLines = new List<CaveBuildMarker>[9];
            int iMarkersToBuild = 1;

            for (int i = 0; i < 8; i++)
            {
                int xPos = 10 + (i * 20);

                for (int j = 0; j < iMarkersToBuild; j++)
                {
                    // Under standard dice notation y falls in 9..72; with rooms at most 9 tall and
                    // their edge neighbours, that keeps every touched tile inside the 80 rows.
                    int yPos = dmUtilities.RollDice("1d64 + 8");

                    CaveBuildMarker marker = new CaveBuildMarker();

                    if(j == 0)
                        marker.bIsWestEnd = true;

                    marker.iTileNum = xPos + (yPos * iWorldSizeX);

                    if(caveLines[i] == null)
                        caveLines[i] = new List<CaveBuildMarker>();

                    caveLines[i].Add(marker);
                }

                // The count rolled here applies to the next column, which is why column 0 uses the
                // initial value of 1.
                iMarkersToBuild = dmUtilities.RollDice("1d3+1");
            }

            {
                int xPos = 190;
                int yPos = dmUtilities.RollDice("1d64 + 8");

                CaveBuildMarker marker = new CaveBuildMarker();

                marker.bIsEastEnd = true;
                marker.iTileNum = xPos + (yPos * iWorldSizeX);

                caveLines[8] = new List<CaveBuildMarker>();
                caveLines[8].Add(marker);
            }

            // All rooms are carved before any tunnel, so tunnel floor overwrites walls that the
            // room edges scatter in its way.
            for (int i = 0; i < 9; i++)
            {
                foreach (CaveBuildMarker marker in caveLines[i])
                {
                    CreateCaveRoomFromLocation(marker.iTileNum);
                }
            }

            // Each marker in columns 0 to 7 gets exactly one tunnel east, so following links from
            // any marker ends at the single column 8 marker and no marker is left out of the
            // network.
            for (int i = 0; i < 8; i++)
            {
                foreach (CaveBuildMarker markerLeft in caveLines[i])
                {
                    // Any marker in the next column may be chosen, including one already picked by
                    // a sibling.
                    CaveBuildMarker randomRight = caveLines[i + 1][dmUtilities.RandomInt() % caveLines[i + 1].Count];
                    ConnectTwoCaveMarkers(markerLeft, randomRight);
                }
            }
            
            // Column 0 is skipped, so the western arrival room gets no encounter while the eastern
            // one does.
            for (int i = 1; i <= 8; i++)
            {
                foreach (CaveBuildMarker marker in caveLines[i])
                    dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(marker.iTileNum), 6, 6, this);
            }
                        
            // The single markers of column 0 and column 8 become the west and east arrivals;
            // startLocation is set to the west one.
            startLocation = GetTile(caveLines[0][0].iTileNum).Location;
            westStartLocation = startLocation;
            BuildUpStairway(westStartLocation);

            eastStartLocation = GetTile(caveLines[8][0].iTileNum).Location;
            BuildUpStairway(eastStartLocation);

            // These visual passes run last so they see the finished terrain.
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
            return;
        }

        public override LocValue GetStartLocation(dmGateway entry)
        {
            // Cave gateways choose a side by bWestSideEntry; any other gateway gets startLocation,
            // which generation sets equal to the west start.
            if (entry is dmCaveGateway)
            {
                dmCaveGateway caveEntry = entry as dmCaveGateway;

                if (caveEntry.bWestSideEntry)
                    return westStartLocation;
                else
                    return eastStartLocation;
            }
            else
                return startLocation;
        }

        /// <summary>
        /// Carves a floor rectangle 8 to 12 wide and 6 to 9 tall around the tile, then roughens its
        /// outer ring. Each ring tile has a 2 in 8 chance to turn to wall; otherwise 1 to 4 random
        /// neighbours flip between wall and floor.
        /// </summary>
        private void CreateCaveRoomFromLocation(int iTileNum)
        {
            WorldTile center = GetTile(iTileNum);
            ChangeTileToArchetype(ref center, TerrainType.TT_FLOOR, true);

            int iWidth = dmUtilities.RollDice("1d5 + 7");
            int iHeight = dmUtilities.RollDice("1d4 + 5");

            List<int> boundryTiles = new List<int>();
            
            for (int i = 0; i < iWidth; i++)
            {
                for (int j = 0; j < iHeight; j++)
                {
                    // Integer halving centres the box: width 9 covers offsets -4..+4, and width 10
                    // covers -5..+4.
                    int xPos = center.Location.X + i - (iWidth / 2);
                    int yPos = center.Location.Y + j - (iHeight / 2);
                    WorldTile t = GetTile(xPos, yPos);

                    // Null tiles are skipped and never join the boundary list.
                    if (t != null)
                    {
                        ChangeTileToArchetype(ref t, TerrainType.TT_FLOOR, true);

                        if (i == 0 || j == 0 || i == iWidth - 1 || j == iHeight - 1)
                            boundryTiles.Add(t.iTileID);
                    }
                }              
            }

            foreach (int i in boundryTiles)
            {
                WorldTile t = GetTile(i);

                int iSelectionArea = dmUtilities.RollDice("1d8");

                if (iSelectionArea < 3)
                {
                    ChangeTileToArchetype(ref t, TerrainType.TT_WALL, true);
                }
                else
                {
                    int iSelections = dmUtilities.RollDice("1d4");

                    for (int j = 0; j < iSelections; j++)
                    {
                        // The roll gives a direction from 0 to 7. The neighbour is not
                        // null-checked, so this relies on the marker ranges keeping every room at
                        // least one tile from the map edge.
                        int iDirection = dmUtilities.RollDice("1d8 -1 ");

                        WorldTile target = GetTileNeighbor(t, iDirection);

                        // A neighbour picked more than once flips again, so repeated picks can
                        // undo each other.
                        if (target.iTerrain == TerrainType.TT_WALL)
                            ChangeTileToArchetype(ref target, TerrainType.TT_FLOOR, true);
                        else
                            ChangeTileToArchetype(ref target, TerrainType.TT_WALL, true);
                    }
                }
            }
        }

        /// <summary>
        /// Digs a tunnel by walking a float position along the unit vector toward the east marker.
        /// At each new tile it floors a vertical strip from 2 to 4 rows above to 0 to 3 rows below.
        /// From (10,20) to (30,25), steps are about (0.97, 0.24), so x advances about a tile per
        /// step while y rises a row every four or so steps.
        /// </summary>
        private void ConnectTwoCaveMarkers(CaveBuildMarker west, CaveBuildMarker east)
        {
            west.east = east;
            east.west = west;

            WorldTile targetTile = GetTile(east.iTileNum);
            WorldTile inWardsTile = GetTile(west.iTileNum);

            Vector2 direction = targetTile.Location - inWardsTile.Location;
            LocValue currentLoc = inWardsTile.Location;
            Vector2 currentPos = currentLoc;

            direction.Normalize();

            // The loop ends on reaching the target cell without flooring it; that cell is already
            // floor as its room's centre.
            while (currentLoc != targetTile.Location)
            {
                WorldTile t = GetTile(currentLoc);
                ChangeTileToArchetype(ref t, TerrainType.TT_FLOOR, true);

                int iHieghtPlus = dmUtilities.RollDice("1d3 + 1");
                int iHeightMinus = dmUtilities.RollDice("1d4 - 1");

                int iStart = currentLoc.Y - iHieghtPlus;
                int iEnd = currentLoc.Y + iHeightMinus;

                for (int i = iStart; i <= iEnd; i++)
                {
                    WorldTile t2 = GetTile(currentLoc.X, i);
                    if(t2 != null)
                        ChangeTileToArchetype(ref t2, TerrainType.TT_FLOOR, true);
                }

                // Direction is recomputed from the float position each step, so the walk keeps
                // correcting toward the target.
                direction = targetTile.Location - currentPos;
                // Within one tile the position snaps onto the target, which guarantees the loop
                // ends.
                if (direction.Length() <= 1f)
                {
                    currentPos = targetTile.Location;
                }
                else
                {
                    direction.Normalize();
                    currentPos += direction;

                    // This keeps stepping until the truncated position reaches a new tile or comes
                    // within one step of the target.
                    while ((int)currentPos.X == currentLoc.X && (int)currentPos.Y == currentLoc.Y && Vector2.Distance(currentPos, targetTile.Location) > 1f)
                    {
                        currentPos += direction;
                    }
                }

                currentLoc = currentPos;
            }
        }

        public override void PostLoadMapCleanup(dmGame theGame)
        {
            // The hero's saved location serves as both current and next position, and this check
            // runs before the base cleanup.
            CheckHeroPositionVsOverworldExits(theGame.dungeonMans.Location);
            base.PostLoadMapCleanup(theGame);
        }

        /// <summary>
        /// The hero's current location takes priority over the proposed one; if neither is a start
        /// tile, the last overworld position keeps its old value.
        /// </summary>
        private void CheckHeroPositionVsOverworldExits(LocValue nextLoc)
        {
            LocValue heroLoc = theGame.dungeonMans.Location;

            if (heroLoc == eastStartLocation)
                theGame.lastOverworldPosition = eastOverworldExitLocation;
            else if (heroLoc == westStartLocation)
                theGame.lastOverworldPosition = westOverworldExitLocation;
            else if (nextLoc == eastStartLocation)
                theGame.lastOverworldPosition = eastOverworldExitLocation;
            else if (nextLoc == westStartLocation)
                theGame.lastOverworldPosition = westOverworldExitLocation;
        }

        public override bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            // Runs before the base check and regardless of its result, so the exit is recorded
            // even if the move is then refused.
            CheckHeroPositionVsOverworldExits(new LocValue(iXLoc, iYLoc));
            
            return base.CheckPotentialHeroPosition(iXLoc, iYLoc, theGame);
        }

        /// <summary>
        /// Eight values go first, each location as X then Y, in the order ReadFromBinaryFile
        /// expects, followed by the base level data.
        /// </summary>
        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            w.Write(westStartLocation.X);
            w.Write(westStartLocation.Y); 
            w.Write(eastStartLocation.X);
            w.Write(eastStartLocation.Y);
            w.Write(westOverworldExitLocation.X);
            w.Write(westOverworldExitLocation.Y);
            w.Write(eastOverworldExitLocation.X);
            w.Write(eastOverworldExitLocation.Y);

            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            // Reads back the eight integers in write order; C# evaluates constructor arguments
            // left to right, so X is read before Y.
            westStartLocation = new LocValue(r.ReadInt32(), r.ReadInt32());
            eastStartLocation = new LocValue(r.ReadInt32(), r.ReadInt32());
            westOverworldExitLocation = new LocValue(r.ReadInt32(), r.ReadInt32());
            eastOverworldExitLocation = new LocValue(r.ReadInt32(), r.ReadInt32());

            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
        }
    }
}
