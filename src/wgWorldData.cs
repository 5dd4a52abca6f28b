/*
 * Holds one area's tile map as a row-major array of WorldTile with a parallel array of render
 * tiles, and supplies what the game does with it: index and neighbour lookup, placing actors and
 * gateways, swapping tiles for roads, doors or other terrain, a cost-sorted path search, line of
 * sight by octant shadow casting and by stepped lines, exploration, and sprite-sheet rectangles
 * chosen from neighbour bit masks for walls, floors, paths and linked props. InitializeWorld or
 * CreateNewFromLevelEditor must run first, since they set the size, tile count and arrays that
 * every other method indexes. Many virtual members return plain defaults for subclasses to
 * replace.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;



namespace DungeonMans
{

    /// <summary>
    /// Virtual members below that return null, false or a constant, or do nothing, are defaults;
    /// the non-virtual tile, path and sight helpers are shared by all subclasses.
    /// </summary>
    public class wgWorldData
    {
        
        
        /// <summary>
        /// When true, middle wall faces skip the one-in-ten random fancy variant and always
        /// alternate between the two plain cells by column parity; path faces ignore it.
        /// </summary>
        public bool bOokRendering_ForceNoFancyWalls;

        /// <summary>
        /// Indices of tiles whose explored flag ExecuteMapSteal cleared; RestoreStolenMap sets them
        /// back and empties the list. Created on first use.
        /// </summary>
        protected List<int> stolenTiles;
        /// <summary>
        /// Map width in tiles. Every index conversion in this class uses index = x + y *
        /// iWorldSizeX, with x = index % width and y = index / width.
        /// </summary>
        protected int iWorldSizeX;         
        protected int iWorldSizeY;            
        /// <summary>
        /// Product of width and height: the exclusive upper bound for tile indices and the length
        /// of both tile arrays; GetTile returns null at or beyond it.
        /// </summary>
        protected int iMaxTiles;
        
        
        /// <summary>
        /// Tiles stored row by row: with a width of 10, tile (3, 2) sits at index 23. Slots may be
        /// replaced wholesale by ChangeTileToArchetype, TurnTileToRoad, AddDoorToRoom and
        /// WriteTile, so a WorldTile reference held across those calls can point at a tile no
        /// longer in the map.
        /// </summary>
        public WorldTile[] worldTileData;
        /// <summary>
        /// One render tile per map tile, built by CreateSingleRenderTile; each scores its own tile
        /// together with the tiles to the right, below and below-right.
        /// </summary>
        public worldRenderTile[] renderTileData;
        
        protected Random randObj;
        protected LocValue startLocation;
        
        /// <summary>
        /// Tiles listed here make CheckForFreeArea fail. InitializeWorld creates it empty.
        /// </summary>
        List<WorldTile> WallList;
        
        public string saveName;
        public string levelName;
        public string overworldName;
        /// <summary>
        /// While bUseLocalPathing is true, FindBestPath ignores neighbours whose squared distance
        /// from pathingCenter exceeds 2500, that is, more than 50 tiles away; FindBestPath_Local
        /// sets both and clears the flag afterwards.
        /// </summary>
        public bool bUseLocalPathing;
        public LocValue pathingCenter;
        public string trapTable;
        public string trapHallTable;
        
        public Color dungeonBGColor;
        public Color unlitColor;
        
        
        /// <summary>
        /// Filled by InitLocValuesByBitValue with 17 pixel offsets, one per value 0 to 16, each a
        /// whole number of tiles.
        /// </summary>
        public LocValue[] LocValuesByBitValue;

        /// <summary>
        /// The t_ fields carry arguments from PrepareForThread to GenerateWorldViaThread, which
        /// takes none, so a thread can start the latter directly.
        /// </summary>
        public int t_WorldGenSeed;
        /// <summary>
        /// Game that owns this map; set by InitializeWorld or PrepareForThread, and needed before
        /// CreateNewFromLevelEditor, the gateway and door builders and tile conversion.
        /// </summary>
        public dmGame theGame;
        public string t_strAreaName;
        public int t_floorNum;
        public string t_strGenData;
        public dmMenace t_menace;
        /// <summary>
        /// Generation data; ChangeTileToArchetype reads its terrainTileTypes table and
        /// GetWorldArchetype its worldArchetype, so both need it set first.
        /// </summary>
        public dmAreaData genData;
                
        /// <summary>
        /// Threat value DetermineThreatFromLocation returns unless overridden; set by GenerateWorld
        /// and kept in the binary save.
        /// </summary>
        public int baseThreat;                
        /// <summary>
        /// Written and read first in the binary save, before baseThreat.
        /// </summary>
        public bool bAlwaysVisible;
        /// <summary>
        /// Timed messages ticked by EndOfHeroTurnUpdate; the list is created on the first
        /// AddDungeonSenseMessage call.
        /// </summary>
        public List<DungeonSenseMessage> strDungeonSenseMessages;

        /// <summary>
        /// Archetype names queued by AddPolymorphicActorArcToUpdate, each at most once; Update
        /// relinks their actors and then clears the queue.
        /// </summary>
        protected List<string> polymorphicActorsThatNeedUpdating;

        /// <summary>
        /// Fills sprite rectangles for every tile: floors get floor, shadow and hanging-edge cells,
        /// walls get face or half cells, and any tile whose pathTerrain is not plains gets a
        /// further path pass. Run it after the tile array is fully populated, since every choice
        /// reads neighbour tiles.
        /// </summary>
        public virtual void CreateOokRenderDataForTiles()
        {

            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile ThisTile = GetTile(i);
                // Null slots are skipped rather than rendered.
                if (ThisTile == null) { continue; }

                if (IsFloorTile(ThisTile))
                {
                    DetermineOokFloorData(ThisTile);
                }
                else if (ThisTile.IsWall())
                {
                    DetermineOokWallData(ThisTile, false);
                }

                // The path pass runs after the wall or floor pass and writes the same wall-style
                // fields, so on a wall tile that also has a path its results replace the wall's.
                if (ThisTile.pathTerrain != TerrainType.TT_PLAINS)
                {
                    DetermineOokWallData(ThisTile, true);
                }

            }
        }

        /// <summary>
        /// Same passes as CreateOokRenderDataForTiles for a single tile. Neighbours are not
        /// recomputed, so after changing a tile the tiles around it keep masks that were based on
        /// the old one.
        /// </summary>
        public virtual void CreateOokRenderDataForThisOneTileHereOnly(WorldTile justMe)
        {
            if (justMe == null) { return; }
            if (IsFloorTile(justMe))
            {
                DetermineOokFloorData(justMe);
            }
            else if (justMe.IsWall())
            {
                DetermineOokWallData(justMe, false);
            }

            if (justMe.pathTerrain != TerrainType.TT_PLAINS)
            {
                DetermineOokWallData(justMe, true);
            }
        }

        /// <summary>
        /// Picks the art for a wall tile, or for a path when bActuallyDeterminePathData is true, in
        /// which case solid means pathTerrain is not plains instead of IsWall. If the tile to the
        /// south is open, the tile shows a front face styled from its east and west neighbours;
        /// otherwise it gets left and right halves from DetermineWallHalf or DeterminePathHalf.
        /// Off-map neighbours count as solid in both modes.
        /// </summary>
        protected virtual void DetermineOokWallData(WorldTile wallTile, bool bActuallyDeterminePathData = false)
        {
            WorldTile SouthTile = GetTileNeighbor(wallTile, CompassDirection.CD_S);
            // True when the south neighbour is off the map or solid in the current mode; only then
            // is the tile treated as hidden behind more wall.
            bool bThreeCenterTileWalls = SouthTile == null || (bActuallyDeterminePathData ? SouthTile.pathTerrain != TerrainType.TT_PLAINS :  SouthTile.IsWall() );
            
            if (SouthTile != null && bThreeCenterTileWalls == false )
            {
                //-|- comes in 5 variants 
                int threeTileWallConstructed = 0;
                WorldTile horizontal = null;
                // East solid adds 1, west solid adds 2. With a wall to the east only, the mask is
                // 1 and the face becomes wall_left; both sides solid gives 3, a middle piece.
                if (bActuallyDeterminePathData)
                {
                    horizontal = GetTileNeighbor(wallTile, CompassDirection.CD_E);
                    if (horizontal == null || horizontal.pathTerrain != TerrainType.TT_PLAINS)
                    {
                        threeTileWallConstructed ^= 1;
                    }
                    horizontal = GetTileNeighbor(wallTile, CompassDirection.CD_W);
                    if (horizontal == null || horizontal.pathTerrain != TerrainType.TT_PLAINS)
                    {
                        threeTileWallConstructed ^= 2;
                    }
                }
                else
                {
                    horizontal = GetTileNeighbor(wallTile, CompassDirection.CD_E);
                    if (horizontal == null || horizontal.IsWall())
                    {
                        threeTileWallConstructed ^= 1;
                    }
                    horizontal = GetTileNeighbor(wallTile, CompassDirection.CD_W);
                    if (horizontal == null || horizontal.IsWall())
                    {
                        threeTileWallConstructed ^= 2;
                    }
                }

               


                // Mask 0 means both sides are open, so the narrow single-tile face is used.
                if (threeTileWallConstructed == 0)
                {
                    wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_narrow;
                    
                }
                else if(threeTileWallConstructed == 1)
                {
                    wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_left;
                }
                else if(threeTileWallConstructed == 2)
                {
                    wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_right;
                }
                else
                {
                    // Paths have one middle cell, so path mode never randomises.
                    if (bActuallyDeterminePathData)
                    {
                        wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_01;
                    }
                    else if (bOokRendering_ForceNoFancyWalls || dmUtilities.RandomInt() % 10 != 0)
                    {
                        // Reached when fancy walls are forced off or RandomInt() % 10 is not 0,
                        // nine of ten remainders; the two plain cells alternate by column so a
                        // long run of wall does not repeat one cell. X = 4 gives middle_01, X = 5
                        // middle_02.
                        if (wallTile.Location.X % 2 == 0)
                        {
                            wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_01;
                        }
                        else
                        {
                            wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_02;
                        }
                    }
                    else
                    {
                        // Otherwise one of five fancy middles is picked from RandomInt() % 5, so
                        // the result differs between runs and between repeated render-data passes
                        // over the same map.
                        switch (dmUtilities.RandomInt() % 5)
                        {
                            case 0:
                                wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_03;
                                break;
                            case 1:
                                wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_04;
                                break;
                            case 2:
                                wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_05;
                                break;
                            case 3:
                                wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_06;
                                break;
                            case 4:
                                wallTile.bottomWallStyle = WorldTile.ookBottomWallStyle.wall_middle_07;
                                break;
                        }
                    }
                }


            }
            else
            {
                // South is solid, so the tile shows its top; each side is styled from the
                // horizontal neighbour and the tile diagonally below it on that side.
                wallTile.leftWallHalf = bActuallyDeterminePathData ? DeterminePathHalf(wallTile, CompassDirection.CD_W, CompassDirection.CD_SW) : DetermineWallHalf(wallTile, CompassDirection.CD_W, CompassDirection.CD_SW);
                wallTile.rightWallHalf = bActuallyDeterminePathData ? DeterminePathHalf(wallTile, CompassDirection.CD_E, CompassDirection.CD_SE) : DetermineWallHalf(wallTile, CompassDirection.CD_E, CompassDirection.CD_SE);

            }

          // Full 64 by 64 wall cell; the X and Y set below place it on the sheet.
          wallTile.rectOokWall = new Rectangle(0,0,64,64);
            // Path art uses a different sheet layout, so its rectangles are placed by
            // DeterminePathRenderRectangles and the wall switches below are skipped.
            if (bActuallyDeterminePathData)
            {
                DeterminePathRenderRectangles(wallTile);
                return;
            }

          // Each style maps to fixed pixel coordinates on the wall sheet; a style with no case
          // leaves the cell at (0, 0).
          if (wallTile.bottomWallStyle != WorldTile.ookBottomWallStyle.none)
          {
              switch (wallTile.bottomWallStyle)
              {
                  case WorldTile.ookBottomWallStyle.wall_left:
                      wallTile.rectOokWall.X = 0;
                      wallTile.rectOokWall.Y = 192;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_right:
                      wallTile.rectOokWall.X = 192;
                      wallTile.rectOokWall.Y = 192;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_narrow:
                      wallTile.rectOokWall.X = 320;
                      wallTile.rectOokWall.Y = 128;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_middle_01:
                      wallTile.rectOokWall.X = 64;
                      wallTile.rectOokWall.Y = 192;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_middle_02:
                      wallTile.rectOokWall.X = 128;
                      wallTile.rectOokWall.Y = 192;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_middle_03:
                      wallTile.rectOokWall.X = 384;
                      wallTile.rectOokWall.Y = 256;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_middle_04:
                      wallTile.rectOokWall.X = 448;
                      wallTile.rectOokWall.Y = 256;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_middle_05:
                      wallTile.rectOokWall.X = 320;
                      wallTile.rectOokWall.Y = 320;
                      break;
                  case WorldTile.ookBottomWallStyle.wall_middle_06:
                      wallTile.rectOokWall.X = 384;
                      wallTile.rectOokWall.Y = 320;  
                      break;
                  case WorldTile.ookBottomWallStyle.wall_middle_07:
                      wallTile.rectOokWall.X = 448;
                      wallTile.rectOokWall.Y = 320;
                      break;

              }
          }

          // Half cells are 32 wide; none maps to (64, 64) here and to (96, 64) for the right half,
          // two adjacent 32-pixel columns.
          wallTile.rectOokLeftWallHalf = new Rectangle(0, 0, 32, 64);

          switch (wallTile.leftWallHalf)
          {
              case WorldTile.ookSolidWallHalf.none:
                  wallTile.rectOokLeftWallHalf.X = 64;
                  wallTile.rectOokLeftWallHalf.Y = 64;
                  break;
              case WorldTile.ookSolidWallHalf.corner_north:
                  wallTile.rectOokLeftWallHalf.X = 320;
                  wallTile.rectOokLeftWallHalf.Y = 256;
                  break;
              case WorldTile.ookSolidWallHalf.corner_south:
                  wallTile.rectOokLeftWallHalf.X = 320;
                  wallTile.rectOokLeftWallHalf.Y = 192;
                  break;
              case WorldTile.ookSolidWallHalf.edge:
                  wallTile.rectOokLeftWallHalf.X = 0;
                  wallTile.rectOokLeftWallHalf.Y = 64;
                  break;
          }

          // Right-half cells sit 32 pixels right of the matching left ones, except edge, which is
          // at 224.
          wallTile.rectOokRightWallHalf = new Rectangle(0, 0, 32, 64);

          switch (wallTile.rightWallHalf)
          {
              case WorldTile.ookSolidWallHalf.none:
                  wallTile.rectOokRightWallHalf.X = 96;
                  wallTile.rectOokRightWallHalf.Y = 64;
                  break;
              case WorldTile.ookSolidWallHalf.corner_north:
                  wallTile.rectOokRightWallHalf.X = 352;
                  wallTile.rectOokRightWallHalf.Y = 256;
                  break;
              case WorldTile.ookSolidWallHalf.corner_south:
                  wallTile.rectOokRightWallHalf.X = 352;
                  wallTile.rectOokRightWallHalf.Y = 192;
                  break;
              case WorldTile.ookSolidWallHalf.edge:
                  wallTile.rectOokRightWallHalf.X = 224;
                  wallTile.rectOokRightWallHalf.Y = 64;
                  break;
          }





        }


        /// <summary>
        /// Path counterpart of the wall switches: only the four bottom styles that path mode can
        /// produce have cells, and rectOokWall keeps the (0, 0, 64, 64) the caller set for any
        /// other style.
        /// </summary>
        private void DeterminePathRenderRectangles(WorldTile pathFloorTile)
        {
            if (pathFloorTile.bottomWallStyle != WorldTile.ookBottomWallStyle.none)
            {
                switch (pathFloorTile.bottomWallStyle)
                {
                    case WorldTile.ookBottomWallStyle.wall_left:
                        pathFloorTile.rectOokWall.X = 0;
                        pathFloorTile.rectOokWall.Y = 64;
                        break;
                    case WorldTile.ookBottomWallStyle.wall_right:
                        pathFloorTile.rectOokWall.X = 128;
                        pathFloorTile.rectOokWall.Y = 64;
                        break;
                    case WorldTile.ookBottomWallStyle.wall_narrow:
                        pathFloorTile.rectOokWall.X = 192;
                        pathFloorTile.rectOokWall.Y = 0;
                        break;
                    case WorldTile.ookBottomWallStyle.wall_middle_01:
                        pathFloorTile.rectOokWall.X = 64;
                        pathFloorTile.rectOokWall.Y = 128;
                        break;
                }
            }


            

            // Left and right path halves use the same four states as walls, mapped to path-sheet
            // cells.
            pathFloorTile.rectOokLeftWallHalf = new Rectangle(0, 0, 32, 64);

            switch (pathFloorTile.leftWallHalf)
            {
                case WorldTile.ookSolidWallHalf.none:
                    pathFloorTile.rectOokLeftWallHalf.X = 64;
                    pathFloorTile.rectOokLeftWallHalf.Y = 64;
                    break;
                case WorldTile.ookSolidWallHalf.corner_north:
                    pathFloorTile.rectOokLeftWallHalf.X = 192;
                    pathFloorTile.rectOokLeftWallHalf.Y = 64;
                    break;
                case WorldTile.ookSolidWallHalf.corner_south:
                    pathFloorTile.rectOokLeftWallHalf.X = 192;
                    pathFloorTile.rectOokLeftWallHalf.Y = 128;
                    break;
                case WorldTile.ookSolidWallHalf.edge:
                    pathFloorTile.rectOokLeftWallHalf.X = 0;
                    pathFloorTile.rectOokLeftWallHalf.Y = 64;
                    break;
            }

            pathFloorTile.rectOokRightWallHalf = new Rectangle(0, 0, 32, 64);

            switch (pathFloorTile.rightWallHalf)
            {
                case WorldTile.ookSolidWallHalf.none:
                    pathFloorTile.rectOokRightWallHalf.X = 96;
                    pathFloorTile.rectOokRightWallHalf.Y = 64;
                    break;
                case WorldTile.ookSolidWallHalf.corner_north:
                    pathFloorTile.rectOokRightWallHalf.X = 224;
                    pathFloorTile.rectOokRightWallHalf.Y = 64;
                    break;
                case WorldTile.ookSolidWallHalf.corner_south:
                    pathFloorTile.rectOokRightWallHalf.X = 224;
                    pathFloorTile.rectOokRightWallHalf.Y = 128;
                    break;
                case WorldTile.ookSolidWallHalf.edge:
                    pathFloorTile.rectOokRightWallHalf.X = 160;
                    pathFloorTile.rectOokRightWallHalf.Y = 64;
                    break;
            }
        }




        /// <summary>
        /// Decides one side of a wall's top. Open side neighbour and open diagonal below gives
        /// edge; open side but solid diagonal gives corner_north; solid side but open diagonal
        /// gives corner_south; both solid gives none. A null neighbour counts as solid, so map
        /// borders never produce edges.
        /// </summary>
        private WorldTile.ookSolidWallHalf DetermineWallHalf(WorldTile wallTile, CompassDirection checkDirectionHorizontal, CompassDirection checkDirectionSouthHorizontal)
        {
            WorldTile TileBeside = GetTileNeighbor(wallTile, checkDirectionHorizontal);
            WorldTile TileBesideSouth = GetTileNeighbor(wallTile, checkDirectionSouthHorizontal);

            WorldTile.ookSolidWallHalf resultHalf = WorldTile.ookSolidWallHalf.none;

            if (TileBeside != null && TileBeside.IsWall() == false)
            {
                if (TileBesideSouth != null && TileBesideSouth.IsWall() == false)
                {
                    resultHalf = WorldTile.ookSolidWallHalf.edge;
                }
                else
                {
                    resultHalf = WorldTile.ookSolidWallHalf.corner_north;
                }            
                

            }
            else if(TileBesideSouth != null && TileBesideSouth.IsWall() == false)
            {
                resultHalf = WorldTile.ookSolidWallHalf.corner_south;
            }
            return resultHalf;
        }
        /// <summary>
        /// Path version with its own rules: a side neighbour that is path (not plains) gives
        /// corner_north when the diagonal below is missing or also path, and edge when that
        /// diagonal is plains; a side that is missing or plains gives corner_south when the
        /// diagonal exists and is plains, otherwise none.
        /// </summary>
        private WorldTile.ookSolidWallHalf DeterminePathHalf(WorldTile wallTile, CompassDirection checkDirectionHorizontal, CompassDirection checkDirectionSouthHorizontal)
        {
            WorldTile TileBeside = GetTileNeighbor(wallTile, checkDirectionHorizontal);
            WorldTile TileBesideSouth = GetTileNeighbor(wallTile, checkDirectionSouthHorizontal);

            WorldTile.ookSolidWallHalf resultHalf = WorldTile.ookSolidWallHalf.none;

            if (TileBeside != null && TileBeside.pathTerrain!=TerrainType.TT_PLAINS)
            {
                if (TileBesideSouth == null || TileBesideSouth.pathTerrain != TerrainType.TT_PLAINS)
                {
                    resultHalf = WorldTile.ookSolidWallHalf.corner_north;
                }
                else
                {
                    resultHalf = WorldTile.ookSolidWallHalf.edge;
                }


            }
            else if (TileBesideSouth != null && TileBesideSouth.pathTerrain == TerrainType.TT_PLAINS)
            {
                resultHalf = WorldTile.ookSolidWallHalf.corner_south;
            }
            return resultHalf;
        }


        //here we're going to do two things
        //we're going to determine if the floor has wall edge directly touching it
        //much trickier, we have to not only consider the immediate neighbors of this tile but the three
        //neighbors beyond that.  Sheesh.
        protected virtual void DetermineOokFloorData(WorldTile floorTile)
        {
            // Sets a floor tile's random base style, its hanging edge from the wall below and its
            // shadow from the walls above and to the left, then turns each into a sheet rectangle.
            // RandomInt makes the base style differ on every call.
            WorldTile SouthTile = GetTileNeighbor(floorTile, CompassDirection.CD_S);

            // About one call in ten (remainder 1) picks style 4; otherwise one of styles 0 to 3 is
            // chosen, with mirroring when a second roll's remainder is 5 to 9.
            if (dmUtilities.RandomInt() % 10 == 1)
            {
                floorTile.basicFloorStyle = 4;
            }
            else
            {
                floorTile.basicFloorStyle = dmUtilities.RandomInt() % 4;
                floorTile.bMirrorFloorTile = (dmUtilities.RandomInt() % 10) > 4;
            }

            // A floor with a wall or the map edge directly south gets a hanging wall edge; SE and
            // SW decide its shape the way east and west shape a wall face.
            if (floorTile.IsWall() == false && (SouthTile == null || SouthTile.IsWall()))
            {
                int wallConstructed = 000;
                WorldTile checkNeighbor = null;
                checkNeighbor = GetTileNeighbor(floorTile, CompassDirection.CD_SE);
                if (checkNeighbor == null || checkNeighbor.IsWall())
                {
                    wallConstructed ^= 1;
                }
                checkNeighbor = GetTileNeighbor(floorTile, CompassDirection.CD_SW);
                if (checkNeighbor == null || checkNeighbor.IsWall())
                {
                    wallConstructed ^= 2;
                }

                // C# has no octal literals, so 000, 001 and 002 are plain 0, 1 and 2. Bit 1 is a
                // solid SE tile, bit 2 a solid SW tile.
                if (wallConstructed == 000)
                {
                    floorTile.hangingWallEdgeStyle = WorldTile.ookTopWallStyle.edge_narrow;
                }
                else if (wallConstructed == 001)
                {
                    floorTile.hangingWallEdgeStyle = WorldTile.ookTopWallStyle.edge_left;
                }
                else if (wallConstructed == 002)
                {
                    floorTile.hangingWallEdgeStyle = WorldTile.ookTopWallStyle.edge_right;
                }
                else
                {
                    // Solid on both diagonals: two middle cells alternate by column parity, so
                    // even X gives edge_middle_01.
                    if (floorTile.Location.X % 2 == 0)
                    {
                        floorTile.hangingWallEdgeStyle = WorldTile.ookTopWallStyle.edge_middle_01;
                    }
                    else
                    {
                        floorTile.hangingWallEdgeStyle = WorldTile.ookTopWallStyle.edge_middle_02;
                    }
                }

            }
            else
            {
                floorTile.hangingWallEdgeStyle = WorldTile.ookTopWallStyle.none;
            }

            // Shadow mask from the tiles that can cast onto this floor: north adds 1, northwest 2,
            // west 4; missing tiles count as casting.
            int shadowCalculation = 000;
            WorldTile NeighborTile = null;
            NeighborTile = GetTileNeighbor(floorTile, CompassDirection.CD_N);
            // Fences are walls for IsWall but cast no shadow here.
            if (NeighborTile == null || (NeighborTile.IsWall() && !NeighborTile.IsFence()))
            {
                shadowCalculation ^= 1;
            }
            NeighborTile = GetTileNeighbor(floorTile, CompassDirection.CD_NW);
            if (NeighborTile == null || NeighborTile.IsWall() && !NeighborTile.IsFence())
            {
                shadowCalculation ^= 2;
            }
            NeighborTile = GetTileNeighbor(floorTile, CompassDirection.CD_W);
            if (NeighborTile == null || NeighborTile.IsWall() && !NeighborTile.IsFence())
            {
                shadowCalculation ^= 4;
            }

            // Mask to shadow: wall north and west with an open northwest gives 1 + 4 = 5,
            // kitty_corner; north and northwest gives 3, a bottom middle cell chosen by column
            // parity; all three gives 7, inner_corner. Mask 0 has no case, so the tile keeps
            // whatever floorShadowStyle it already had.
            switch (shadowCalculation)
	        {
                case 1:
                    floorTile.floorShadowStyle = WorldTile.ookTileShadow.bottom_left;
                    break;
                case 2:
                    floorTile.floorShadowStyle = WorldTile.ookTileShadow.bottom_right;
                    break;
                case 3:
                    if (floorTile.Location.X % 2 == 0)
                    {
                        floorTile.floorShadowStyle = WorldTile.ookTileShadow.bottom_middle_01;
                    }
                    else
                    {
                        floorTile.floorShadowStyle = WorldTile.ookTileShadow.bottom_middle_02;
                    }
                    break;
                case 4:
                    floorTile.floorShadowStyle = WorldTile.ookTileShadow.right_top;
                    break;
                case 5:
                    floorTile.floorShadowStyle = WorldTile.ookTileShadow.kitty_corner;
                    break;
                // Northwest and west alternate by row parity rather than column, so even Y gives
                // right_middle_1.
                case 6:
                    if (floorTile.Location.Y % 2 == 0)
                    {
                        floorTile.floorShadowStyle = WorldTile.ookTileShadow.right_middle_1;
                    }
                    else
                    {
                        floorTile.floorShadowStyle = WorldTile.ookTileShadow.right_middle_2;
                    }
                    break;
                case 7:
                    floorTile.floorShadowStyle = WorldTile.ookTileShadow.inner_corner;
                    break;
                        
	        }

            //now we have to go cut some rectangles
            floorTile.rectOokFloor = new Rectangle(0, 0, 64, 64);
            
            // The hanging-edge cell starts at (0, 0) and keeps that when the style is none.
            floorTile.rectOokHangingWall = new Rectangle(0, 0, 64, 64);


            // Shadowed floors are never mirrored: mirroring is cleared before a shadow cell is
            // chosen, so the shadow art is drawn as stored.
            if (floorTile.floorShadowStyle != WorldTile.ookTileShadow.none)
            {
                if (floorTile.bMirrorFloorTile)
                {
                    floorTile.bMirrorFloorTile = false;
                }

                switch (floorTile.floorShadowStyle)
                {
                    
                    
                    case WorldTile.ookTileShadow.bottom_middle_01:
                        floorTile.rectOokFloor.X = 64;
                        floorTile.rectOokFloor.Y = 256;
                        break;
                    case WorldTile.ookTileShadow.bottom_middle_02:
                        floorTile.rectOokFloor.X = 128;
                        floorTile.rectOokFloor.Y = 256;
                        break;
                    case WorldTile.ookTileShadow.bottom_left:
                        floorTile.rectOokFloor.X = 0;
                        floorTile.rectOokFloor.Y = 256;
                        break;
                    case WorldTile.ookTileShadow.bottom_right:
                        floorTile.rectOokFloor.X = 256;
                        floorTile.rectOokFloor.Y = 256;
                        break;
                    case WorldTile.ookTileShadow.right_middle_1:
                        floorTile.rectOokFloor.X = 256;
                        floorTile.rectOokFloor.Y = 192;
                        break;
                    case WorldTile.ookTileShadow.right_middle_2:
                        floorTile.rectOokFloor.X = 256;
                        floorTile.rectOokFloor.Y = 128;
                        break;
                    case WorldTile.ookTileShadow.right_top:
                        floorTile.rectOokFloor.X = 0;
                        floorTile.rectOokFloor.Y = 384;
                        break;
                    case WorldTile.ookTileShadow.kitty_corner:
                        floorTile.rectOokFloor.X = 256;
                        floorTile.rectOokFloor.Y = 384;
                        break;
                    case WorldTile.ookTileShadow.inner_corner:
                        floorTile.rectOokFloor.X = 256;
                        floorTile.rectOokFloor.Y = 320;
                        break;

                }               
            }
            else
            {
                //random floor stuff
                switch (floorTile.basicFloorStyle)
                {
                    // Unshadowed floors use one of the base cells on the row at Y = 320, picked by
                    // basicFloorStyle.
                    case 0:
                        floorTile.rectOokFloor.X = 0;
                        floorTile.rectOokFloor.Y = 320;
                        break;
                    case 1:
                        floorTile.rectOokFloor.X = 64;
                        floorTile.rectOokFloor.Y = 320;
                        break;
                    case 2:
                        floorTile.rectOokFloor.X = 128;
                        floorTile.rectOokFloor.Y = 320;
                        break;
                    case 3:
                        floorTile.rectOokFloor.X = 192;
                        floorTile.rectOokFloor.Y = 320;
                        break;
                    case 4:
                        floorTile.rectOokFloor.X = 64;
                        floorTile.rectOokFloor.Y = 320;
                        break;
                }
                
            }

            // Hanging edges come from the top row of the sheet, Y = 0.
            switch (floorTile.hangingWallEdgeStyle)
            {
                case WorldTile.ookTopWallStyle.edge_left:
                    floorTile.rectOokHangingWall.X = 0;
                    floorTile.rectOokHangingWall.Y = 0;
                    break;
                case WorldTile.ookTopWallStyle.edge_middle_01:
                    floorTile.rectOokHangingWall.X = 64;
                    floorTile.rectOokHangingWall.Y = 0;
                    break;
                case WorldTile.ookTopWallStyle.edge_middle_02:
                    floorTile.rectOokHangingWall.X = 128;
                    floorTile.rectOokHangingWall.Y = 0;
                    break;
                case WorldTile.ookTopWallStyle.edge_right:
                    floorTile.rectOokHangingWall.X = 192;
                    floorTile.rectOokHangingWall.Y = 0;
                    break;
                case WorldTile.ookTopWallStyle.edge_narrow:
                    floorTile.rectOokHangingWall.X = 320;
                    floorTile.rectOokHangingWall.Y = 0;
                    break;
            }
        }
        /// <summary>
        /// Chooses a carpet cell from which neighbours share this tile's iTerrain.
        /// vTopLeftSourceCorner is the top-left of the carpet block on the sheet, and offsets of 64
        /// pick a cell inside it. The result goes into rectOokFloor and texCoords, and mirroring is
        /// turned off.
        /// </summary>
        protected virtual void ConvertFloorToSpecialCarpetTile(WorldTile checkTile, Vector2 vTopLeftSourceCorner)
        {
            int borders = 0;
            int borderMask = 1;
                // Steps the direction by two from CD_N to just before CD_MAX, doubling borderMask
                // each time, so the first direction checked sets bit 1, the next bit 2, then 4 and
                // 8. A neighbour off the map leaves its bit clear.
                for (CompassDirection dir = CompassDirection.CD_N; dir < CompassDirection.CD_MAX; dir+=2)
	{
		 WorldTile checkAround = GetTileNeighbor(checkTile, dir);
                 if (checkAround != null && checkAround.iTerrain == checkTile.iTerrain)
                 {
                     borders = borders | borderMask;
                 }
                 borderMask = borderMask * 2;
	}
            // Leading zeros do not make octal in C#: 014 is 14, 012 is 12, 009 is 9. So 14 means
            // bits 2, 4 and 8 set with bit 1 clear.
            switch (borders)
            {
                //outside corners
                case 014:
                    vTopLeftSourceCorner.X = vTopLeftSourceCorner.X + 64;
                    break;
                case 012:
                    vTopLeftSourceCorner.X = vTopLeftSourceCorner.X + 128;
                    break;
                //inner corners
                case 013:
                    vTopLeftSourceCorner.X = vTopLeftSourceCorner.X + 128;
                    vTopLeftSourceCorner.Y = vTopLeftSourceCorner.Y + 64;
                    break;
                case 009:
                    vTopLeftSourceCorner.X = vTopLeftSourceCorner.X + 128;
                    vTopLeftSourceCorner.Y = vTopLeftSourceCorner.Y + 128;
                    break;
                case 011:
                    vTopLeftSourceCorner.X = vTopLeftSourceCorner.X + 64;
                    vTopLeftSourceCorner.Y = vTopLeftSourceCorner.Y + 128;
                    break;
                //edges only the bottom gets a FREE appendix
                case 003:
                    vTopLeftSourceCorner.Y = vTopLeftSourceCorner.Y + 128;
                    break;
                case 007:
                    vTopLeftSourceCorner.Y = vTopLeftSourceCorner.Y + 64;
                    break;
                case 006:
                    
                    break;
                // Any mask without a case, including all four neighbours matching (15), takes the
                // cell one step right and one step down.
                default:
                    vTopLeftSourceCorner.X = vTopLeftSourceCorner.X + 64;
                    vTopLeftSourceCorner.Y = vTopLeftSourceCorner.Y + 64;
                    break;
            }
            checkTile.rectOokFloor.X = (int)(vTopLeftSourceCorner.X);
            checkTile.rectOokFloor.Y = (int)(vTopLeftSourceCorner.Y);

            // texCoords stores the same corner as a LocValue.
            checkTile.texCoords = (LocValue)vTopLeftSourceCorner;
            checkTile.bMirrorFloorTile = false;
        }

        /// <summary>
        /// Picks one cell of a three-wide block of floor art from iFancyFloorSealIDX, counted from
        /// 1 across then down. Index 5 becomes quadrant 4, column 4 % 3 = 1, row 4 / 3 = 1, so the
        /// corner moves 64 right and 64 down.
        /// </summary>
        protected virtual void ConvertFloorToMutliTileArt(WorldTile checkTile, Vector2 vTopLeftSourceCorner)
        {
            int useCorrectQuadrant = checkTile.iFancyFloorSealIDX - 1;
            vTopLeftSourceCorner.X = vTopLeftSourceCorner.X + ((useCorrectQuadrant % 3)*64);
            vTopLeftSourceCorner.Y = vTopLeftSourceCorner.Y + ((useCorrectQuadrant/3)*64);
            checkTile.rectOokFloor.X = (int)(vTopLeftSourceCorner.X);
            checkTile.rectOokFloor.Y = (int)(vTopLeftSourceCorner.Y);

            checkTile.bMirrorFloorTile = false;

        }

        /// <summary>
        /// Moves shadowed floor rectangles onto the exterior-floor cells; both right_middle
        /// variants share one cell, and a style with no case keeps its current rectangle.
        /// </summary>
        protected virtual void ConvertTileFloorTextureDataToExteriorFloor(WorldTile checkTile)
        {
            switch (checkTile.floorShadowStyle)
            {
                case WorldTile.ookTileShadow.bottom_left:
                    checkTile.rectOokFloor.X = 0;
                    checkTile.rectOokFloor.Y = 448;
                    break;
                case WorldTile.ookTileShadow.bottom_middle_01:
                    checkTile.rectOokFloor.X = 64;
                    checkTile.rectOokFloor.Y = 448;
                    break;
                case WorldTile.ookTileShadow.bottom_middle_02:
                    checkTile.rectOokFloor.X = 128;
                    checkTile.rectOokFloor.Y = 448;
                    break;
                case WorldTile.ookTileShadow.academy_exception_corner:
                    checkTile.rectOokFloor.X = 192;
                    checkTile.rectOokFloor.Y = 448;
                    break;
                case WorldTile.ookTileShadow.bottom_right:
                    checkTile.rectOokFloor.X = 256;
                    checkTile.rectOokFloor.Y = 448;
                    break;
                case WorldTile.ookTileShadow.right_middle_1:
                case WorldTile.ookTileShadow.right_middle_2:
                    checkTile.rectOokFloor.X = 256;
                    checkTile.rectOokFloor.Y = 384;
                    break;
                case WorldTile.ookTileShadow.inner_corner:
                    checkTile.rectOokFloor.X = 256;
                    checkTile.rectOokFloor.Y = 320;
                    break;
                case WorldTile.ookTileShadow.right_top:
                    checkTile.rectOokFloor.X = 384;
                    checkTile.rectOokFloor.Y = 320;
                    break;
                case WorldTile.ookTileShadow.kitty_corner:
                    checkTile.rectOokFloor.X = 448;
                    checkTile.rectOokFloor.Y = 256;
                    break;
                case WorldTile.ookTileShadow.none:
                    checkTile.rectOokFloor.X = 320;
                    checkTile.rectOokFloor.Y = 384;
                    break;
                
            }
        }



        /// <summary>
        /// Read-only width and height as set by InitializeWorld or CreateNewFromLevelEditor.
        /// </summary>
        public int WorldSizeX { get { return  iWorldSizeX; } }
        public int WorldSizeY {get { return iWorldSizeY; } }


        
        /// <summary>
        /// Uses the game's active world name as the overworld name, so theGame must not be null
        /// here.
        /// </summary>
        public  void InitializeWorld(int XSize, int YSize, string _levelName, dmGame theGame)
        {
            InitializeWorld(XSize, YSize, _levelName, theGame.strActiveWorldName, theGame);
        }
        
        /// <summary>
        /// Sets the size and allocates empty tile and render arrays and the wall list; the tiles
        /// themselves are left null for generation to fill. Any earlier map data on this object is
        /// dropped.
        /// </summary>
        public void InitializeWorld(int XSize, int YSize, string _levelName, string worldName, dmGame _theGame)
        {
                
            theGame = _theGame;
            // Non-positive sizes are raised to 1, so the map always has at least one tile; a 0 by
            // 5 request becomes 1 by 5.
            iWorldSizeX = (XSize > 0) ? XSize : 1;
            iWorldSizeY = (YSize > 0) ? YSize : 1;
            iMaxTiles = iWorldSizeY * iWorldSizeX;
            worldTileData = new WorldTile[iMaxTiles];
            renderTileData = new worldRenderTile[iMaxTiles];
            WallList = new List<WorldTile>();
            levelName = _levelName;
            overworldName = worldName;
            // saveName is only derived when empty, replacing spaces with underscores: level "North
            // Hall" saves as "North_Hall". A name set before this call is kept.
            if (saveName == null || saveName == "")
            {
                saveName = levelName.Replace(' ','_');
            }
        }

        /// <summary>
        /// The base version only records the threat; subclasses build the map.
        /// </summary>
        public virtual void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            baseThreat = iBaseThreat;
            //this gets overridden but we just want to acquire the baseThreat here
        }


        /// <summary>
        /// Builds a full grid of "nodraw_tile" tiles, lit, with IDs and locations derived from
        /// their index: width 10, index 23 lands at (3, 2). Unlike InitializeWorld it neither
        /// clamps the sizes nor allocates render tiles or the wall list, and theGame must already
        /// be set.
        /// </summary>
        public virtual void CreateNewFromLevelEditor(int xSize, int ySize)
        {
            iWorldSizeX = xSize;
            iWorldSizeY = ySize;
            iMaxTiles = xSize * ySize;
            worldTileData = new WorldTile[iMaxTiles];
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype("nodraw_tile");
                worldTileData[i].iTileID = i;
                worldTileData[i].bIsLit = true;
                worldTileData[i].Location.X = i % iWorldSizeX;
                worldTileData[i].Location.Y = i / iWorldSizeX;
            }
        }

        /// <summary>
        /// These overloads resolve a location or index to a tile and hand it to the WorldTile
        /// version.
        /// </summary>
        public virtual dmGateway PlaceAreaEntranceForDataType(LocValue loc, string strDataArc)
        {
            WorldTile loadTile = GetTile(loc);
            return PlaceAreaEntranceForDataType(loadTile, strDataArc);
        }

        public virtual dmGateway PlaceAreaEntranceForDataType(int iTileNumber, string strDataArc)
        {
            WorldTile loadTile = GetTile(iTileNumber);
            return PlaceAreaEntranceForDataType(loadTile, strDataArc);
        }
        /// <summary>
        /// Spawns a default gateway on placeTile pointing at the world archetype and generation
        /// data named by strDataArc. The sprite is only replaced when the area data names one other
        /// than "none".
        /// </summary>
        public virtual dmGateway PlaceAreaEntranceForDataType(WorldTile placeTile, string strDataArc)
        {
            dmAreaData genData = (dmAreaData)theGame.GetGenerationDataArchetype(strDataArc);
            dmGateway gateway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");

            if (genData.strOverworldGatewaySprite != null && genData.strOverworldGatewaySprite != "none")
            {
                gateway.AssignSprite(genData.strOverworldGatewaySprite);
            }

            gateway.worldArchetypeToLoad = genData.worldArchetype;
            gateway.areaGenerationData = strDataArc;
            gateway.Location = placeTile.Location;
            placeTile.AddObjectToContainedList(gateway);
            return gateway;
        }

        /// <summary>
        /// Adds a message that counts down from iRounds; EndOfHeroTurnUpdate ticks it.
        /// </summary>
        public void AddDungeonSenseMessage(string strMessage, int iRounds)
        {
            if (strDungeonSenseMessages == null)
            {
                strDungeonSenseMessages = new List<DungeonSenseMessage>();
            }
            DungeonSenseMessage ThisMessage = new DungeonSenseMessage();
            ThisMessage.strMessage = strMessage;
            ThisMessage.iCountDown = iRounds;
            strDungeonSenseMessages.Add(ThisMessage);
        }
        public virtual bool ShouldDrawBackdrop()
        {
            return false;
        }

        /// <summary>
        /// Creates a linked pair of cave gateways on two tiles that share one gazetteer entry. The
        /// entry is generated at the west tile with the average threat of both ends, and both
        /// gateways get the same level and save names, destination floor 1, and both exit
        /// locations.
        /// </summary>
        public virtual void BuildCaveEastAndWestEntrances(WorldTile eastTile, WorldTile westTile, string strCaveArc)
        {
            int iEastThreat = DetermineThreatFromLocation(eastTile.Location);
            int iWestThreat = DetermineThreatFromLocation(westTile.Location);

            // Integer division rounds down: threats 4 and 7 average to 5.
            int iAvgThreat = (iEastThreat + iWestThreat) / 2;
            int iDynamicLocationDataIndex = dmGazetteer.GenerateDungeonEntryForLocation(westTile, iAvgThreat, strCaveArc);

            GazetteerDungeonEntry entry = dmGazetteer.GetGDEForDungeon(iDynamicLocationDataIndex);

            dmAreaData genData = (dmAreaData)theGame.GetGenerationDataArchetype(strCaveArc);

            dmCaveGateway westGateway = (dmCaveGateway)theGame.SpawnActorFromArchetype("default_cave_west");
            if (genData.strOverworldGatewaySprite != null && genData.strOverworldGatewaySprite != "none")
            {
                westGateway.AssignSprite(genData.strOverworldGatewaySprite);
            }

            // The save name is the entry's name with spaces as underscores plus "_f_1" for the
            // first floor; the display name keeps its spaces.
            string slevelName = entry.strLocationName;
            slevelName = slevelName.Replace(' ', '_');
            slevelName += "_f_1";
            westGateway.levelName = entry.strLocationName;
            westGateway.saveName = slevelName;

            westGateway.worldArchetypeToLoad = genData.worldArchetype;
            westGateway.areaGenerationData = strCaveArc;
            westGateway.Location = westTile.Location;
            westGateway.iDestinationFloor = 1;
            westTile.AddObjectToContainedList(westGateway);

            dmCaveGateway eastGateway = (dmCaveGateway)theGame.SpawnActorFromArchetype("default_cave_east");
            if (genData.strOverworldGatewaySprite != null && genData.strOverworldGatewaySprite != "none")
            {
                eastGateway.AssignSprite(genData.strOverworldGatewaySprite);
            }
            eastGateway.levelName = entry.strLocationName;
            eastGateway.saveName = slevelName;

            eastGateway.worldArchetypeToLoad = genData.worldArchetype;
            eastGateway.areaGenerationData = strCaveArc;
            eastGateway.Location = eastTile.Location;
            eastGateway.iDestinationFloor = 1;
            eastTile.AddObjectToContainedList(eastGateway);

            // Each gateway records both ends, so either one knows where the east and west exits
            // are.
            eastGateway.eastExitLocation = eastGateway.Location;
            eastGateway.westExitLocation = westGateway.Location;

            westGateway.eastExitLocation = eastGateway.Location;
            westGateway.westExitLocation = westGateway.Location;

            eastGateway.locationDataID = iDynamicLocationDataIndex;
            westGateway.locationDataID = iDynamicLocationDataIndex;

        }

        /// <summary>
        /// Queues an archetype for relinking on the next Update; a name already queued is not added
        /// twice.
        /// </summary>
        public virtual void AddPolymorphicActorArcToUpdate(string strArc)
        {
            if (polymorphicActorsThatNeedUpdating == null)
            {
                polymorphicActorsThatNeedUpdating = new List<string>();
            }
            
            if (polymorphicActorsThatNeedUpdating.Contains(strArc) == false)
            {
                polymorphicActorsThatNeedUpdating.Add(strArc);
            }
        }

        /// <summary>
        /// Marks a tile explored once, lights it, and promotes any gateway on it whose gazetteer
        /// status is rumored or unseen to unvisited_but_seen. Returns at once for a tile already
        /// explored, so repeat calls do nothing.
        /// </summary>
        public virtual void OnTileExplored(WorldTile explored)
        {
            if (explored.bExplored == true) { return; }
            explored.bExplored = true;
            explored.ChangeTileLighting(true);

            //everything gets seen
            foreach (dmObject foundIt in explored.ContainedObjects())
            {
                if (foundIt is dmGateway)
                {
                    dmGateway revealMe = (dmGateway)foundIt;
                    GazetteerLocationEntry entry = dmGazetteer.GetLocationEntry(revealMe.locationDataID);
                    if (entry.status == LocationStatus.rumored || entry.status == LocationStatus.unseen)
                    {
                        entry.status = LocationStatus.unvisited_but_seen;
                    }
                }
            }
        }
        /// <summary>
        /// Both overloads end in the (x, y) version, which here ignores the position and returns
        /// baseThreat; subclasses can vary it by location.
        /// </summary>
        public virtual int DetermineThreatFromLocation(LocValue loc)
        {
            return DetermineThreatFromLocation(loc.X, loc.Y);
        }

        public virtual int DetermineThreatFromLocation(int xLoc, int yLoc)
        {
            return baseThreat;
        }

        // The area's own threat, as callers ask with (0, 0).
        public int DetermineThreatFromLocation()
        {
            return DetermineThreatFromLocation(0, 0);
        }

        /// <summary>
        /// Replaces the render array and rebuilds every entry; worldTileData must hold a tile at
        /// every index first.
        /// </summary>
        public virtual void GenerateRenderTiles()
        {
            renderTileData = new worldRenderTile[iMaxTiles];
            for (int i = 0; i < iMaxTiles; i++)
            {
                CreateSingleRenderTile(i);
            }
        }

        /// <summary>
        /// Builds the render tile whose top-left corner is tile iTileIdx, scoring up to four tiles
        /// with weights 1 (itself), 2 (right), 4 (below-right) and 8 (below).
        /// </summary>
        public virtual void CreateSingleRenderTile(int iTileIdx)
        {
            // terrainScores gets 39 slots.
            int iNumTerrains = 39;

            renderTileData[iTileIdx] = new worldRenderTile();
            worldRenderTile ThisTile = renderTileData[iTileIdx];
            ThisTile.terrainScores = new char[iNumTerrains];
            ThisTile.iTopLeftTile = iTileIdx;
            ThisTile.ApplyScoresForTile(worldTileData[iTileIdx], '\u0001');
            int tlCornerTileRight = iTileIdx + 1;
            int tlCornerTileBelow = iTileIdx + iWorldSizeX;
            int tlCornerTileBelowRight = iTileIdx + 1 + iWorldSizeX;

            // (index + 1) % width is 0 only for the last column, so right-hand tiles are skipped
            // there instead of wrapping into the next row. Width 10, index 9: 10 % 10 = 0, so only
            // the tile below, 19, is scored.
            if ((tlCornerTileRight) % iWorldSizeX != 0)
            {
                ThisTile.ApplyScoresForTile(worldTileData[tlCornerTileRight], '\u0002');
                if (tlCornerTileBelowRight < iMaxTiles)
                {
                    ThisTile.ApplyScoresForTile(worldTileData[tlCornerTileBelowRight], '\u0004');
                }
            }
            // Tiles below exist only while the index stays under iMaxTiles, so the bottom row
            // scores no lower tiles.
            if (tlCornerTileBelow < iMaxTiles)
            {
                ThisTile.ApplyScoresForTile(worldTileData[tlCornerTileBelow], '\u0008');
            }
        }

        public virtual dmDungeonData GetAreaDungeonData()
        {
            return null;
        }

        public virtual void BossHasSightedPlayer(dmMonster boss)
        {
        }

        public virtual bool BossIsSlain(dmMonster boss)
        {
            return false;
        }

        /// <summary>
        /// Stores the generation arguments for GenerateWorldViaThread.
        /// </summary>
        public virtual void PrepareForThread(int WorldGenSeed, dmGame _theGame, string strAreaName, int floorNum, string strGenData, dmMenace menace)
        {
            t_WorldGenSeed = WorldGenSeed;
            theGame = _theGame;
            t_strAreaName = strAreaName;
            t_floorNum = floorNum;
            t_strGenData = strGenData;
        }

        /// <summary>
        /// Generates with threat 0, saves the new map under the area name, and only then sets
        /// bWorldGenThreadDone, so code waiting on the flag sees a saved map.
        /// </summary>
        public virtual void GenerateWorldViaThread()
        {
            GenerateWorld(t_WorldGenSeed, theGame, t_strAreaName, t_floorNum, t_strGenData, 0);
            theGame.SaveNewWorldMap(t_strAreaName);
            theGame.bWorldGenThreadDone = true;
        }

        public virtual void ProcessFogOfWar(dmGame theGame)
        {
        }

        /// <summary>
        /// Relinks every queued archetype once per call, then empties the queue.
        /// </summary>
        public virtual void Update(GameTime gameTime, dmGame theGame)
        {
            if (polymorphicActorsThatNeedUpdating == null)
            {
                polymorphicActorsThatNeedUpdating = new List<string>();
            }

            if (polymorphicActorsThatNeedUpdating.Count > 0)
            {
                foreach (string strArc in polymorphicActorsThatNeedUpdating)
                {
                    UpdatePolymorphicActorsOfType(strArc);
                }
            }
                
            
            
            polymorphicActorsThatNeedUpdating.Clear();
        }

        /// <summary>
        /// Two passes over all actors of one archetype. The first only flags actors with more than
        /// two matching cardinal neighbours as junctions; those are dropped from the list, and the
        /// second pass sets sprites for the rest, with junctions no longer counted as neighbours.
        /// </summary>
        protected void UpdatePolymorphicActorsOfType(string strArc)
        {
            List<dmActor> actorsToUpdate = new List<dmActor>();
            foreach (dmActor updateMe in theGame.allActors)
            {
                if (updateMe.ArchetypeName == strArc)
                {
                    actorsToUpdate.Add(updateMe);
                }
            }
            foreach (dmActor determineMe in actorsToUpdate)
            {
                DeterminePolymorphicState(determineMe, true);
            }
                
            // Flagged junction actors keep the sprite set in the first pass and are not revisited.
            actorsToUpdate.RemoveAll(a => a.polymorphicSprite_cantBeMatched);
            

            foreach (dmActor determineMe in actorsToUpdate)
            {
                DeterminePolymorphicState(determineMe, false);
            }
        }

        /// <summary>
        /// Builds a cardinal-neighbour bit mask of actors with the same archetype that are not
        /// flagged unmatchable and turns it into a sprite cell. Actors off the map are left alone.
        /// </summary>
        private void DeterminePolymorphicState(dmActor sourceActor, bool bOnlyCheckForTJunctions)
        {

            WorldTile sourceTile = GetTile(sourceActor.Location);

            if (sourceTile == null)
            {
                return;
            }

            int iLookingForBitmask = 0;

            int iGoingThroughBit = 1;

            int iMatchesFound = 0;

            // Loops from CD_N up to CD_W stepping the direction by two and doubling the bit each
            // step, so the first direction checked sets 1, then 2, 4 and 8.
            for (CompassDirection dir = CompassDirection.CD_N; (int)dir <= (int)CompassDirection.CD_W; dir += 2)
            {
                WorldTile checkMe = GetTileNeighbor(sourceTile, dir);
                if (checkMe != null)
                {
                    foreach (dmActor otherPoly in checkMe.ContainedObjects())
                    {
                        if (otherPoly.ArchetypeName == sourceActor.ArchetypeName && otherPoly.polymorphicSprite_cantBeMatched == false)
                        {
                            iLookingForBitmask = iLookingForBitmask | iGoingThroughBit;
                            iMatchesFound++;
                        }
                    }
                }
                iGoingThroughBit *= 2;
            }

            // More than two matches flags the actor unmatchable and gives it the cell at (192,
            // 128).
            if (iMatchesFound > 2)
            {
                sourceActor.polymorphicSprite_cantBeMatched = true;
                sourceActor.sprite.xLoc = 192;
                sourceActor.sprite.yLoc = 128;
            }


            // In the second pass the mask picks the cell. Bits 1 and 4 alone give mask 5, one of
            // two cells chosen by polymorhpicSprite_randomNumber % 2 (X = 0 or 128); masks with no
            // case, such as 7, fall to the default cell at (192, 128).
            if (bOnlyCheckForTJunctions == false)
            {
                switch (iLookingForBitmask)
                {
                        //   X    

                    case 0:
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 128;
                        break;

                    //   X     X    X
                    //   |     -|    |-
                    //   |          |    

                    case 1:
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 64;
                        break;
                    case 2:
                        sourceActor.sprite.xLoc = 0;
                        sourceActor.sprite.yLoc = 192;
                        break;
                    case 3:
                        sourceActor.sprite.xLoc = 0;
                        sourceActor.sprite.yLoc = 128;
                        break;

                    //        X        
                    //    ---------
                    //        |
                    case 4:
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 0;
                        break;
                    case 5:
                        sourceActor.sprite.xLoc = (sourceActor.polymorhpicSprite_randomNumber % 2) * 128;
                        sourceActor.sprite.yLoc = 64;
                        break;

                    //        |
                    //        |     
                    //        |
                    case 6:
                        sourceActor.sprite.xLoc = 0;
                        sourceActor.sprite.yLoc = 0;
                        break;

                    //     
                    //        |
                    //    ---------
                    //        |
                    //     
                    case 8:
                        sourceActor.sprite.xLoc = 64;
                        sourceActor.sprite.yLoc = 192;
                        break;
                    case 9:
                        sourceActor.sprite.xLoc = 128;
                        sourceActor.sprite.yLoc = 128;
                        break;
                    case 10:
                        sourceActor.sprite.xLoc = 64;
                        sourceActor.sprite.yLoc = (sourceActor.polymorhpicSprite_randomNumber % 2) * 128;
                        break;
                    //        |
                    //        |      --
                    //        |
                    case 12:
                        sourceActor.sprite.xLoc = 128;
                        sourceActor.sprite.yLoc = 0;
                        break;

                    default:
                        sourceActor.sprite.xLoc = 192;
                        sourceActor.sprite.yLoc = 128;
                        break;

                }
            }
        }

        public virtual void HandleDeadHero(dmHero victim, dmActor killer)
        {
            
        }

        public virtual string GetTrueBossName()
        {
            return null; //has to be overridden
        }

        public virtual bool enforceLOS()
        {
            return true;
        }

        public virtual LocValue GetStartLocation(dmGateway gateway)
        {
            return startLocation; 
        }

        public virtual string GetNameOfPreviousFloor()
        {
            return null;
        }

        public virtual string GetNameOfNextFloor()
        {
            return null;
        }

        /// <summary>
        /// Lights every tile and, with the flag, also sets brightness to full; every slot must hold
        /// a tile.
        /// </summary>
        public virtual void LightEverything(bool bAlsoChangeBrightnessToMax)
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bIsLit = true;
                if (bAlsoChangeBrightnessToMax)
                {
                    worldTileData[i].fBrightness = 1.0f;
                }
            }
        }

        public virtual dmActor SpawnActorProp(int iTileID, string arch)
        {
            WorldTile loadTile = GetTile(iTileID);
            return SpawnActorProp(loadTile, arch);
        }

        public virtual dmActor SpawnActorProp(int x, int y, string arch)
        {
            WorldTile loadTile = GetTile(x, y);
            return SpawnActorProp(loadTile, arch);
        }

        public virtual dmActor SpawnActorProp(LocValue location, string arch)
        {
            return SpawnActorProp(GetTile(location), arch);
        }

        /// <summary>
        /// Spawns an actor from an archetype through dmUtilities.theGame and places it on the tile;
        /// returns null when the tile is missing or the spawn fails. The other overloads only
        /// resolve the tile.
        /// </summary>
        public virtual dmActor SpawnActorProp(WorldTile tile, string arch)
        {
            if (tile == null)
            {
                return null;
            }
            dmActor spawned = dmUtilities.theGame.SpawnActorFromArchetype(arch);
            if (spawned == null) { return null; }
            spawned.Location = tile.Location;
            AddObjectToTile(spawned, tile);
            return spawned;
        }

        /// <summary>
        /// Out-of-bounds coordinates return false without touching anything.
        /// </summary>
        public bool AddObjectToTile(dmObject _object, int xLoc, int yLoc)
        {
            if (CoordinatesInBounds(xLoc, yLoc))
            {
                return AddObjectToTile(_object, worldTileData[xLoc + yLoc * iWorldSizeX]);
            }
            return false;
        }


        /// <summary>
        /// Returns false if the object is already on the tile, so adding twice never duplicates it;
        /// otherwise adds it and moves its Location to the tile.
        /// </summary>
        public bool AddObjectToTile(dmObject _object, WorldTile tile)
        {
            if (tile.ContainsObject(_object))
            {
                return false;
            }
            tile.AddObjectToContainedList(_object);
            _object.Location = tile.Location;
            return true;
        }

        /// <summary>
        /// Replaces the slot at (x, y); out-of-bounds writes are silently ignored. The tile's own
        /// ID and Location are not changed.
        /// </summary>
        public void WriteTile(int xLoc, int yLoc, WorldTile tileData)
        {
            if (CoordinatesInBounds(xLoc, yLoc))
            {
                worldTileData[xLoc + yLoc * iWorldSizeX] = tileData;
            }
        }

        /// <summary>
        /// Trivial when the creature's level exceeds the area's threat at (0, 0) by three or more:
        /// threat 5 against level 8 gives -3 and returns true; level 7 gives -2 and returns false.
        /// </summary>
        public virtual bool IsTrivial(dmCreature dmans)
        {
            int iTopLevelVal = DetermineThreatFromLocation(0, 0);
            int iLevelSub = iTopLevelVal - dmans.iLevel;
            if (iLevelSub < -2) { return true; }
            return false;
        }

        /// <summary>
        /// Clamps i into [min, max]; if min exceeds max the result is max, because the second check
        /// runs last.
        /// </summary>
        public void BoundsPlease(ref int i, int min, int max)
        {
            if (i < min) { i = min; }
            if (i > max) { i = max; }
        }

        /// <summary>
        /// Checks the rectangle from (x1, y1) spanning width by height with no extra allowed
        /// terrain.
        /// </summary>
        public bool CheckForFreeArea(int x1, int y1, int width, int height, bool bUseAdditionalDataAsCheck)
        {
            List<TerrainType> emptylist = new List<TerrainType>();
            return CheckForFreeArea(x1, y1, width, height, bUseAdditionalDataAsCheck, emptylist);
        }

        /// <summary>
        /// True only if every tile in the width by height rectangle exists, is not in WallList, has
        /// zero iAdditionalData when asked, and is plains, dungeon base or one of okTerrains.
        /// Returns at the first failure; a zero width or height checks nothing and returns true.
        /// </summary>
        public bool CheckForFreeArea(int x1, int y1, int width, int height, bool bUseAdditionalDataAsCheck, List<TerrainType> okTerrains)
        {
            for (int i = x1; i < x1 + width; i++)
            {
                for (int j = y1; j < y1 + height; j++)
                {
                    WorldTile checkTile = GetTile(i, j);
                    if (checkTile == null) { return false; }
                    if (WallList.Contains(checkTile)) { return false; }
                    if (bUseAdditionalDataAsCheck && checkTile.iAdditionalData != 0) { return false; }
                    TerrainType passTerrain = checkTile.iTerrain;
                    bool bOkTerrain = false;
                    for (int n = 0; n < okTerrains.Count; n++)
                    {
                        if (passTerrain == okTerrains[n])
                        {
                            bOkTerrain = true;
                        }
                    }
                    if (bOkTerrain == false && passTerrain != TerrainType.TT_PLAINS && passTerrain != TerrainType.TT_DUNGEON_BASE)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Euclidean distance between two tile indices. Width 10: tiles 0 and 34 are (0, 0) and (4,
        /// 3), distance 5.0.
        /// </summary>
        public double DistanceFrom(int iFirstTile, int iSecondTile)
        {
            int iFirstX = iFirstTile % iWorldSizeX, iFirstY = iFirstTile / iWorldSizeX;
            int iSecondX = iSecondTile % iWorldSizeX, iSecondY = iSecondTile / iWorldSizeX;

            return Math.Sqrt((iSecondX - iFirstX) * (iSecondX - iFirstX) + (iSecondY - iFirstY) * (iSecondY - iFirstY));
        }

        /// <summary>
        /// Squared form of DistanceFrom without the square root: the same pair gives 25.
        /// </summary>
        public int SquareDistanceFrom(int iFirstTile, int iSecondTile)
        {
            int iFirstX = iFirstTile % iWorldSizeX, iFirstY = iFirstTile / iWorldSizeX;
            int iSecondX = iSecondTile % iWorldSizeX, iSecondY = iSecondTile / iWorldSizeX;

            return ((iSecondX - iFirstX) * (iSecondX - iFirstX) + (iSecondY - iFirstY) * (iSecondY - iFirstY));
        }
        public void FillWorldWithRandomTiles()
        {
        }



        /// <summary>
        /// The coordinate overloads check x and y separately before converting, so an x past the
        /// right edge returns null rather than a tile on the next row; the index overload only
        /// checks the range 0 to iMaxTiles - 1.
        /// </summary>
        public WorldTile GetTile(LocValue location)
        {
            if (location.X < 0 || location.X >= iWorldSizeX || location.Y < 0 || location.Y >= iWorldSizeY)
            {
                return null;
            }
            return GetTile(location.X + location.Y * iWorldSizeX);
        }

        public WorldTile GetTile(int xLoc, int yLoc)
        {
            if (xLoc < 0 || xLoc >= iWorldSizeX || yLoc < 0 || yLoc >= iWorldSizeY)
            {
                return null;
            }
            return GetTile(xLoc + yLoc * iWorldSizeX);
        }

        public WorldTile GetTile(int iTileToGrab)
        {
            if (iTileToGrab < 0 || iTileToGrab >= iMaxTiles)
            {
                return null;
            }
            return worldTileData[iTileToGrab];
        }

        public bool IsTileBlocked(int xLoc, int yLoc)
        {
          
            WorldTile workTile = GetTile(xLoc, yLoc);
            return (IsTileBlocked(workTile));
        }

        /// <summary>
        /// Blocked when clipped or when any object on it has bBlockTileEntry. The tile must not be
        /// null, so the coordinate overload needs in-bounds input.
        /// </summary>
        public bool IsTileBlocked(WorldTile tile)
        {
            if (tile.bClipped)
            {
                return true; //clipped
            }

            List<dmActor> workList = tile.ContainedObjects();
            foreach(dmObject blockTest in workList)
            {
                if (blockTest.bBlockTileEntry)
                {
                    return true;
                }
            }            
            return false;
        }

        /// <summary>
        /// Folds x and y into one index before the lookup, so a tile must exist there.
        /// </summary>
        public TerrainType GetTerrain(int xLoc, int yLoc)
        {
       
            WorldTile workTile = GetTile(xLoc + yLoc * iWorldSizeX);
            return workTile.iTerrain;
        }

        public bool CoordinatesInBounds(int x, int y)
        {
            if (x >= 0 && x < iWorldSizeX && y >= 0 && y < iWorldSizeY)
            {
                return true;
            }
            return (false);
        }

        public void FillWorldWith(TerrainType ttTerrain)
        {   
        }

        protected void SetTerrain(int x, int y, TerrainType ttTerrain)
        {
        }

        protected void SetTerrain(int iPos, TerrainType ttTerrain)
        {
        }

        /// <summary>
        /// Applies SetTerrain over the inclusive rectangle (x1, y1) to (x2, y2), skipping
        /// out-of-bounds cells. With no filters every cell is passed; with onlyTerrain, matching
        /// cells are passed; with avoidTerrain, cells that differ from it are passed; with both, a
        /// cell passes if it matches the first or differs from the second.
        /// </summary>
        protected void AddTerrainFromPointToPoint(int x1, int y1, int x2, int y2, TerrainType ttTerrain, TerrainType? onlyTerrain, TerrainType? avoidTerrain)
        {
            for (int i = x1; i <= x2; i++)
            {
                for (int j = y1; j <= y2; j++)
                {
                    if (CoordinatesInBounds(i, j))
                    {
                        if (onlyTerrain == null && avoidTerrain == null)
                        {
                            SetTerrain(i, j, ttTerrain);
                        }
                        else
                        {
                            if (onlyTerrain != null)
                            {
                                TerrainType checkTerrain = GetTile(i, j).iTerrain;
                                if (checkTerrain == onlyTerrain)
                                {
                                    SetTerrain(i, j, ttTerrain);
                                    continue;
                                }
                            }
                            if (avoidTerrain != null)
                            {
                                TerrainType checkTerrain = GetTile(i, j).iTerrain;
                                if (checkTerrain != avoidTerrain)
                                {
                                    SetTerrain(i, j, ttTerrain);
                                    continue;
                                }
                            }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Compares two neighbours with this tile's terrain and returns 1 if both match, 0 if only
        /// the first does, 4 if only the second does, 5 if neither.
        /// </summary>
        public int GetBorderQuadrantToDrawFromDirections(WorldTile checkTile, CompassDirection dir1, CompassDirection dir2)
        {
            // A missing neighbour counts as matching.
            TerrainType firstTile = (GetTileNeighbor(checkTile, dir1) != null) ? GetTileNeighbor(checkTile, dir1).iTerrain : checkTile.iTerrain;
            TerrainType secondTile = (GetTileNeighbor(checkTile, dir2) != null) ? GetTileNeighbor(checkTile, dir2).iTerrain : checkTile.iTerrain;

            if (firstTile == checkTile.iTerrain && secondTile == checkTile.iTerrain)
            {
                return 1;
            }
            if (firstTile == checkTile.iTerrain && secondTile != checkTile.iTerrain)
            {
                return 0;
            }
            if (firstTile != checkTile.iTerrain && secondTile == checkTile.iTerrain)
            {
                return 4;
            }
            return 5;
        }
           

        
        /// <summary>
        /// Searches the neighbours for a non-wall tile that is empty, or holds anything when
        /// bOKIfSpaceHasAnyActors, and has no blocking actor unless that is allowed. Returns the
        /// first such location, or sourceLocation when none qualifies.
        /// </summary>
        public LocValue FindClearSpaceAdjacentTo(LocValue sourceLocation, bool bOKIfSpaceHasBlockingActors, bool bOKIfSpaceHasAnyActors)
        {
            CompassDirection dir = CompassDirection.CD_NE;
            WorldTile workTile = GetTile(sourceLocation);
            // dir starts at CD_NE and is incremented before use, wrapping from CD_MAX to CD_N, so
            // the search begins one step past CD_NE and runs (int)CD_MAX times.
            for (int i = 0; i < (int)CompassDirection.CD_MAX; i++)
            {
                dir++;
                if (dir == CompassDirection.CD_MAX)
                {
                    dir = CompassDirection.CD_N;
                }
                
                WorldTile checkTile = GetTileNeighbor(workTile, dir);
                if (checkTile != null && checkTile.IsWall() == false)
                {
                    if (bOKIfSpaceHasAnyActors || checkTile.IsEmpty())
                    {
                        bool bSpaceIsGood = true;
                        if (!bOKIfSpaceHasBlockingActors)
                        {
                            foreach (dmObject obj in checkTile.ContainedObjects())
                            {
                                if (obj.bBlockTileEntry)
                                {
                                    bSpaceIsGood = false;
                                }
                            }
                        }

                        if (bSpaceIsGood)
                        {
                            return checkTile.Location;
                        }
                    }
                }

            }

            return (sourceLocation);
        }

        public virtual bool CheckPotentialHeroPosition(int iXLoc, int iYLoc, dmGame theGame)
        {
            return true;
        }

        public virtual void LeaveArea(dmGame theGame)
        {

        }

        /// <summary>
        /// Only messages whose countdown is still above zero are updated; finished ones stay in the
        /// list.
        /// </summary>
        public virtual void EndOfHeroTurnUpdate()
        {
            if (strDungeonSenseMessages != null)
            {
                for (int i = 0; i < strDungeonSenseMessages.Count;i++)
                {
                DungeonSenseMessage workMessage = strDungeonSenseMessages[i];
                if (workMessage.iCountDown > 0)
                {
                    workMessage.Update(theGame);
                }
                }
            }
        }

        /// <summary>
        /// 17 entries, index 0 to 16, each a LocValue in multiples of squareTileSize; index 5, for
        /// example, is two tiles right and two down. Indices 0, 15 and 16 are all (0, 0).
        /// </summary>
        public void InitLocValuesByBitValue()
        {
            LocValuesByBitValue = new LocValue[17];
            LocValuesByBitValue[0] = new LocValue(0, 0);
            LocValuesByBitValue[1] = new LocValue(3 * dmUtilities.squareTileSize, 3 * dmUtilities.squareTileSize);
            LocValuesByBitValue[2] = new LocValue(0 * dmUtilities.squareTileSize, 3 * dmUtilities.squareTileSize);
            LocValuesByBitValue[3] = new LocValue(1 * dmUtilities.squareTileSize, 1 * dmUtilities.squareTileSize);
            LocValuesByBitValue[4] = new LocValue(1 * dmUtilities.squareTileSize, 3 * dmUtilities.squareTileSize);
            LocValuesByBitValue[5] = new LocValue(2 * dmUtilities.squareTileSize, 2 * dmUtilities.squareTileSize);
            LocValuesByBitValue[6] = new LocValue(1 * dmUtilities.squareTileSize, 0 * dmUtilities.squareTileSize);
            LocValuesByBitValue[7] = new LocValue(0 * dmUtilities.squareTileSize, 2 * dmUtilities.squareTileSize);
            LocValuesByBitValue[8] = new LocValue(2 * dmUtilities.squareTileSize, 3 * dmUtilities.squareTileSize);
            LocValuesByBitValue[9] = new LocValue(2 * dmUtilities.squareTileSize, 0 * dmUtilities.squareTileSize);
            LocValuesByBitValue[10] = new LocValue(3 * dmUtilities.squareTileSize, 2 * dmUtilities.squareTileSize);
            LocValuesByBitValue[11] = new LocValue(3 * dmUtilities.squareTileSize, 1 * dmUtilities.squareTileSize);
            LocValuesByBitValue[12] = new LocValue(0 * dmUtilities.squareTileSize, 1 * dmUtilities.squareTileSize);
            LocValuesByBitValue[13] = new LocValue(2 * dmUtilities.squareTileSize, 1 * dmUtilities.squareTileSize);
            LocValuesByBitValue[14] = new LocValue(1 * dmUtilities.squareTileSize, 2 * dmUtilities.squareTileSize);
            LocValuesByBitValue[15] = new LocValue(0 * dmUtilities.squareTileSize, 0 * dmUtilities.squareTileSize);
            LocValuesByBitValue[16] = new LocValue(0 * dmUtilities.squareTileSize, 0 * dmUtilities.squareTileSize);
        }

        /// <summary>
        /// Orders tiles by ascending dPathingCost; equal costs compare as 0.
        /// </summary>
        private static int CompareWorldTileCosts(WorldTile a, WorldTile b)
        {
            if (a.dPathingCost > b.dPathingCost) { return 1; }
            if (b.dPathingCost > a.dPathingCost) { return -1; }
            return 0;
        }
        /// <summary>
        /// Inserts the tile after every entry whose cost is less than or equal to its own, keeping
        /// the list sorted and equal-cost tiles in arrival order. Also marks it as in the open
        /// list.
        /// </summary>
        private void AddWorldTileSorted(ref LinkedList<WorldTile> addList, ref WorldTile node)
        {
            LinkedListNode<WorldTile> pos = addList.First;
            node.bInOpenList = true;
            while (pos != null && pos.Value.dPathingCost <= node.dPathingCost)
            {
                pos = pos.Next;
            }
            if (pos == null)
            {
                addList.AddLast(node);
                return;
            }
            addList.AddBefore(pos, node);
        }

        /// <summary>
        /// Follows pathPrev back from the goal and pushes each location onto currentPath, skipping
        /// the traveler's own tile. Pushing runs from goal toward start, so the last one pushed is
        /// the step next to the traveler. currentPath is cleared first.
        /// </summary>
        public void BuildPathForActorFromWorldTile(WorldTile goalTile, ref dmCreature pTraveler)
        {
            pTraveler.currentPath.Clear();
            WorldTile nextTile = goalTile;
            while (nextTile != null)
            {
                LocValue push = new LocValue();
                push.X = nextTile.Location.X;
                push.Y = nextTile.Location.Y;
                if (push.X == pTraveler.Location.X && push.Y == pTraveler.Location.Y)
                {
                    nextTile = nextTile.pathPrev;
                    continue;
                }
                else
                {
                    pTraveler.currentPath.Push(push);
                }
                nextTile = nextTile.pathPrev;
            }
        }

        /// <summary>
        /// Base search budget; FindBestPath reads the traveler's MaxPathfindingTries, not this one.
        /// </summary>
        protected virtual int MaxPathfindingTries()
        {
            return 65536;
        }

        /// <summary>
        /// Runs FindBestPath restricted to 50 tiles (squared distance 2500) around centerLocation,
        /// then turns the restriction off again.
        /// </summary>
        public bool FindBestPath_Local(WorldTile startPoint, WorldTile goalPoint, ref dmCreature pTraveler, bool bNoDiagonals, LocValue centerLocation)
        {
            bUseLocalPathing = true;
            pathingCenter = centerLocation;
            bool returnVal = FindBestPath(startPoint, goalPoint, ref pTraveler, bNoDiagonals);
            bUseLocalPathing = false;
            return returnVal;
        }

        public bool FindBestPath(WorldTile startPoint, WorldTile goalPoint, ref dmCreature pTraveler)
        {
            return FindBestPath(startPoint, goalPoint, ref pTraveler, false);
        }
        /// <summary>
        /// Best-first search over the grid with a cost-sorted linked list as the open set. Each
        /// expanded tile's neighbours get its cost plus their straight-line distance to the goal
        /// times a traveler-dependent flavour cost, and the lowest cost is expanded next. On
        /// reaching the goal it builds the traveler's path and returns true; it returns false when
        /// the open list empties or the traveler's try limit is reached.
        /// </summary>
        public bool FindBestPath(WorldTile startPoint, WorldTile goalPoint, ref dmCreature pTraveler, bool bNoDiagonals)
        {
            LinkedList<WorldTile> sortedList = new LinkedList<WorldTile>();
            // Clears search flags and flavour costs on every tile, so every slot must hold a tile.
            // dPathingCost is not reset; it is only read for tiles this search has already closed
            // or put in the open list.
            foreach(WorldTile resetFirst in worldTileData)
            {
                resetFirst.bClosed = false;
                resetFirst.bInOpenList = false;
                resetFirst.fExtraFlavorCost = 0.0f;
            }

            // Start cost is 1.0 and its pathPrev is null, which ends
            // BuildPathForActorFromWorldTile's walk.
            startPoint.dPathingCost = 1.0d;
            startPoint.pathPrev = null;
            AddWorldTileSorted(ref sortedList, ref startPoint);
            
            WorldTile pathCheck;
            int pathEvaluations = 0;
            // Each pop counts as one evaluation; the traveler's MaxPathfindingTries caps them.
            while (sortedList.Count > 0 && pathEvaluations < pTraveler.MaxPathfindingTries())
            {
                pathEvaluations++;
                pathCheck = sortedList.First.Value;
                sortedList.Remove(pathCheck);
                pathCheck.bInOpenList = false;
                // The goal is recognised by Location, and it can be reached even if impassable
                // because the passability check below spares it.
                if (pathCheck.Location == goalPoint.Location)
                {                  
                    BuildPathForActorFromWorldTile(pathCheck,ref pTraveler);
                    return true;
                }

                // Expanded tiles are tinted blue, and the tint stays after the search.
                pathCheck.tintColor = Color.Blue;

                pathCheck.bClosed = true;

                // x runs 1, 0, -1 and y runs -1, 0, 1, giving the eight surrounding offsets;
                // bNoDiagonals keeps only the four with a zero component.
                for (int x = 0+1; x > -2; x--)
                {
                    for (int y = -1; y < 2; y++)
	                {
	                    if (x == 0 && y == 0) { continue; } //don't study the tile we're standing on!
                        if (bNoDiagonals && x != 0 && y != 0) { continue; }
                        int existenceCheck = pathCheck.Location.X + x;
                        int whyCheck = pathCheck.Location.Y + y;
                        if (existenceCheck >= 0 && existenceCheck < iWorldSizeX && whyCheck >= 0 && whyCheck < iWorldSizeY)
	                    {
                            WorldTile checkTile = GetTile(existenceCheck, whyCheck);
                            // With local pathing on, neighbours more than 50 tiles from
                            // pathingCenter are skipped.
                            if (bUseLocalPathing && SquareDistanceFrom(checkTile.iTileID, GetTile(pathingCenter).iTileID) > 2500) { continue; }
                            // A zero flavour cost is set to 1 before CanPathThroughTile can adjust
                            // it by reference.
                            if (checkTile.fExtraFlavorCost == 0)
                            {
                                checkTile.fExtraFlavorCost = 1.0f;
                            }
	                        // Cost example: expanded tile at 1.0, neighbour 4 tiles from the goal,
	                        // flavour 1.5, gives 1.0 + 4 * 1.5 = 7.0.
	                        bool bPassable = pTraveler.CanPathThroughTile(checkTile, ref checkTile.fExtraFlavorCost);                          
                            //going to use a very super simple cost to traverse which is the distance from the goal
                            double newEvaluation = pathCheck.dPathingCost + (DistanceFrom(checkTile.iTileID, goalPoint.iTileID) * checkTile.fExtraFlavorCost);
                            // A closed tile is reopened only when the new cost is lower.
                            if (checkTile.bClosed && newEvaluation >= checkTile.dPathingCost)//dijkstra - if cheaper than the cost calculate already we can reexamine it
                            {
                                continue;
                            }

                            // Impassable tiles other than the goal are closed so they are not
                            // evaluated again.
                            if (checkTile != goalPoint && !bPassable)
                            {
                                checkTile.bClosed = true;
                                continue;
                            }

                            // Only tiles not yet in the open list are inserted; a tile already
                            // there gets its cost and pathPrev lowered where it stands.
                            if (!checkTile.bInOpenList || (newEvaluation < checkTile.dPathingCost))
                            {
                                checkTile.dPathingCost = newEvaluation;
                                checkTile.pathPrev = pathCheck;
                                if (!checkTile.bInOpenList)
                                {
                                    AddWorldTileSorted(ref sortedList, ref checkTile);
                                    checkTile.bInOpenList = true;
                                }
                            }

	                    }
	                }
                }
                DebugCheckThatListIsTrueSorted(sortedList);
            }
            return false;     
        }

        /// <summary>
        /// Returns true when every cost is no greater than the next one; an empty or one-item list
        /// counts as sorted.
        /// </summary>
        private bool DebugCheckThatListIsTrueSorted(LinkedList<WorldTile> checkList)
        {
            LinkedListNode<WorldTile> sortCheck = checkList.First;
            while (sortCheck != null)
            {
                if (sortCheck.Next == null)
                {
                    sortCheck = sortCheck.Next;
                    continue;
                }
                if (sortCheck.Value.dPathingCost <= sortCheck.Next.Value.dPathingCost)
                {
                    sortCheck = sortCheck.Next;
                    continue;
                }
                return false;
                
            }
            return true;
        }



        /// <summary>
        /// Replaces checkTile with a new "dungeon_floor" tile marked TT_DOOR at the same ID and
        /// location, removes "simple_wall" actors from the old tile, and puts a "simple_door" on
        /// the new one. Other objects on the old tile are not moved across. The door's tile ID is
        /// recorded in room when one is given, and the spawned actor is returned cast to dmDoor.
        /// </summary>
        public virtual dmDoor AddDoorToRoom(WorldTile checkTile, dmDungeonRoom room, dmGame theGame)
        {

            //create new floor tile
            WorldTile newTile = theGame.CreateTileFromArchetype("dungeon_floor");
            newTile.iTerrain = TerrainType.TT_DOOR;
            newTile.iTileID = checkTile.iTileID;
            newTile.Location = checkTile.Location;


            foreach (dmActor checkWall in checkTile.ContainedObjects())
            {
                if (checkWall.ArchetypeName == "simple_wall")
                {
                    checkWall.RemoveMeFromGame(theGame);
                }
            }

            //spawn door
            dmActor spawnedDoor = theGame.SpawnActorFromArchetype("simple_door");
            AddObjectToTile(spawnedDoor, newTile);
            //turn old wall tile into new floor tile
            worldTileData[newTile.iTileID] = newTile;
            if (room != null)
            {
                room.doorsInRoom.Add(newTile.iTileID);
            }

            return (dmDoor)spawnedDoor;

        }

        /// <summary>
        /// Offsets the tile by the direction's vector, truncated to whole tiles, and returns null
        /// off the map. The int overload casts to CompassDirection and behaves the same.
        /// </summary>
        public WorldTile GetTileNeighbor(WorldTile baseTile, int iDirection)
        {
            Vector2 vDir = dmUtilities.GetVectorFromCompassDirection((CompassDirection)iDirection);
            LocValue loc = baseTile.Location;
            WorldTile nextTile = GetTile(loc.X + (int)vDir.X, loc.Y + (int)vDir.Y);
            return nextTile;
        }

        public WorldTile GetTileNeighbor(WorldTile baseTile, CompassDirection iDirection)
        {
            Vector2 vDir = dmUtilities.GetVectorFromCompassDirection(iDirection);
            LocValue loc = baseTile.Location;
            WorldTile nextTile = GetTile(loc.X + (int)vDir.X, loc.Y + (int)vDir.Y);
            return nextTile;
        }

        /// <summary>
        /// False for off-map locations as well as for a different terrain.
        /// </summary>
        public bool IsTileOfType(LocValue location, TerrainType tType)
        {
            if (GetTile(location) != null && GetTile(location).iTerrain == tType)
            {
                return true;
            }
            return false;
        }
        
        public bool IsTileOfType(int x, int y, TerrainType tType)
        {
            LocValue loc = new LocValue();
            loc.SetVal(x, y);
            return IsTileOfType(loc, tType);
        }



        /// <summary>
        /// Tries up to iMaxTiles random indices, with repeats, for a tile holding no objects.
        /// Returns its location, or an invalidated LocValue if every try hit an occupied tile,
        /// which can happen even when free tiles exist.
        /// </summary>
        public LocValue FindClearSpace()
        {
            bool bFound = false;
            int count = 0;
            int iSpace = 0;
            LocValue returnLocation = new LocValue();
            returnLocation.Invalidate();

            while(!bFound && count < iMaxTiles)
            {
                iSpace = dmUtilities.RandomInt() % iMaxTiles;
                bFound = true;
                List<dmActor> checkList = GetTile(iSpace).ContainedObjects();
                if (checkList.Count > 0)
                {
                    bFound = false;
                }
                
                
                count++;
            }
            
            if (bFound)
            {
                returnLocation = GetTile(iSpace).Location;
            }
             
            return returnLocation;
        }
        

        /// <summary>
        /// Returns the levelName of the first gateway on the tile, or null if there is none; the
        /// location must be on the map.
        /// </summary>
        public string GetNameOfLocation(LocValue location)
        {
            WorldTile tileToCheck = GetTile(location);
            string returnString;
            
          
            foreach (dmObject checkRetVal in tileToCheck.ContainedObjects())
            {
                //sort through contained objects for dmGateways
                if (checkRetVal is dmGateway)
                {    dmGateway Workingy = (dmGateway)checkRetVal;
                    returnString = Workingy.levelName; 
                    return returnString;
                }
            }
            return null;
        }

        public virtual string GetDescriptionString()
        {
            return "Base wgWorldData String :( ";
        }

        public virtual string GetAreaStringForTitleBar()
        {
            return levelName;
        }

        public enum TileObjectType
        {
            TT_TOWN,
            TT_RUIN,
            TT_CAVE,
            TT_TOWER,
        };

        /// <summary>
        /// Index overload for TurnTileToRoad with the "grass_road" tile.
        /// </summary>
        public void TurnTileToRoad(int iTileID, dmGame theGame)
        {
            WorldTile pTile = GetTile(iTileID);
            TurnTileToRoad(ref pTile, theGame);
        }

        /// <summary>
        /// The coordinate and index overloads return null for an off-map tile and otherwise the
        /// replacement tile.
        /// </summary>
        public WorldTile ChangeTileToArchetype(int x, int y, TerrainType ttype, bool bCarryActors = true)
        {
            WorldTile ticket = GetTile(x, y);
            if (ticket != null)
            {
                ChangeTileToArchetype(ref ticket, ttype, bCarryActors);
            }
            return ticket;
        }

        public WorldTile ChangeTileToArchetype(int iNum, TerrainType ttype, bool bCarryActors = true)
        {
            WorldTile ticket = GetTile(iNum);

            if (ticket != null)
            {
                ChangeTileToArchetype(ref ticket, ttype, bCarryActors);
            }
            return ticket;
        }

        /// <summary>
        /// Swaps the tile for a new one built from genData.terrainTileTypes at the terrain's index.
        /// Objects are moved across when bCarryActors is true and removed from the game otherwise,
        /// and the old tile's list is emptied either way. The new tile replaces the array slot and
        /// the ref argument, so the caller's variable points at it.
        /// </summary>
        public WorldTile ChangeTileToArchetype(ref WorldTile changeTile, TerrainType ttype, bool bCarryActors = true)
        {
            string arch = genData.terrainTileTypes[(int)ttype];
            WorldTile newTile = theGame.CreateTileFromArchetype(arch);
            foreach (dmObject destroyPerson in changeTile.ContainedObjects())
            {
                if (bCarryActors)
                {
                    newTile.AddObjectToContainedList(destroyPerson);
                }
                else
                {
                    destroyPerson.RemoveMeFromGame(theGame);
                }
            }
            changeTile.ClearContainedObjectsList();
            newTile.CopyActiveInformation(changeTile);
            // Path terrains are kept separately: TT_PATH1 or TT_PATH2 goes into pathTerrain over
            // plains ground, and any other terrain resets pathTerrain to plains.
            if (ttype == TerrainType.TT_PATH1 || ttype == TerrainType.TT_PATH2)
            {
                newTile.pathTerrain = ttype;
                newTile.iTerrain = TerrainType.TT_PLAINS;
            }
            else
            {
                newTile.iTerrain = ttype;
                newTile.pathTerrain = TerrainType.TT_PLAINS;
            }
            // The slot index comes from newTile.iTileID as set by CopyActiveInformation above, so
            // that copy must come first.
            worldTileData[newTile.iTileID] = newTile;
            changeTile = newTile;
            
            return changeTile;
        }

        public void TurnTileToRoad(ref WorldTile changeTile, dmGame theGame)
        {
            TurnTileToRoad(ref changeTile, theGame, "grass_road");
        }
        /// <summary>
        /// Builds a road tile of the given archetype, carries objects over except trees, walls and
        /// mountains, copies ID, location, explored, LOS and lit state, and writes it into the
        /// array and the ref argument.
        /// </summary>
        public virtual WorldTile TurnTileToRoad(ref WorldTile changeTile, dmGame theGame, string roadTileType)
        {
            WorldTile newTile = theGame.CreateTileFromArchetype(roadTileType);
            foreach (dmObject destroyPerson in changeTile.ContainedObjects())
            {
                // Trees, walls and mountains are removed from the game; everything else is copied
                // onto the road tile's list.
                if (destroyPerson.ArchetypeName == "overworld_tree" || destroyPerson.ArchetypeName == "simple_wall" || destroyPerson.ArchetypeName == "simple_mountain" || destroyPerson.ArchetypeName == "simple_tree" || destroyPerson.ArchetypeName == "palm_tree")
                {
                    destroyPerson.RemoveMeFromGame(theGame);
                    continue;
                }
                newTile.AddObjectToContainedList(destroyPerson);
            }
            newTile.iTileID = changeTile.iTileID;
            newTile.Location = changeTile.Location;
            newTile.bExplored = changeTile.bExplored;
            newTile.bHasHeroLOS = changeTile.bHasHeroLOS;
            newTile.bIsLit = changeTile.bIsLit;
            worldTileData[newTile.iTileID] = newTile;
            changeTile = newTile;

            return newTile;
        }

        /// <summary>
        /// Pops the traveler's path and turns each tile into the given terrain, carrying actors,
        /// then removes trees, walls and mountains from it. Leaves currentPath empty.
        /// </summary>
        public void GenerateTerrainAlongPath(dmCreature pathMaker, dmGame theGame, bool bForOverworld, TerrainType terrain)
        {
            while (pathMaker.currentPath.Count > 0)
            {
                LocValue traveler = pathMaker.currentPath.Pop();
                WorldTile changeMe = GetTile(traveler.X, traveler.Y);

                ChangeTileToArchetype(ref changeMe, terrain, true);

                List<dmActor> checkObjects = changeMe.ContainedObjects();
                foreach (dmObject checkObject in checkObjects)
                {
                    if (checkObject.ArchetypeName == "overworld_tree" || checkObject.ArchetypeName == "simple_wall" || checkObject.ArchetypeName == "simple_mountain")
                    {
                        checkObject.RemoveMeFromGame(theGame);
                    }
                }
            }
        }

        public virtual void CreateWalkablePath(dmCreature pathMaker, dmGame theGame, bool bForOverworld)
        {
        
        }

        /// <summary>
        /// Pops every step of the path and lays a road tile there; overworld roads are also
        /// registered with the game by tile ID. currentPath ends empty.
        /// </summary>
        public void GenerateRoadAlongPath(dmCreature pathMaker, dmGame theGame, bool bForOverworld, string roadTileType)
        {

            while (pathMaker.currentPath.Count > 0)
            {
                LocValue traveler = pathMaker.currentPath.Pop();
                WorldTile changeMe = GetTile(traveler.X, traveler.Y);

                TurnTileToRoad(ref changeMe, theGame, roadTileType);

                if (bForOverworld)
                {
                    theGame.AddTileIDToRoadList(changeMe.iTileID);
                }
            }
        }

        /// <summary>
        /// Searches a four-way path between every pair of points and lays grass road along each, so
        /// 4 points mean 6 searches. GenerateRoadAlongPath drains currentPath, so a later failed
        /// search finds it empty and lays nothing.
        /// </summary>
        public virtual void GenerateRoadsBetweenTiles(LinkedList<WorldTile> roadPoints, dmGame theGame)
        {
            dmCreature roadBuilder = new dmRoadBuilder();
   
                for (LinkedListNode<WorldTile> first = roadPoints.First; first != null; first = first.Next)
                {
                    for (LinkedListNode<WorldTile> second = first.Next; second != null; second = second.Next)
                    {
                        FindBestPath(first.Value, second.Value, ref roadBuilder, true);
                        GenerateRoadAlongPath(roadBuilder, theGame, true, "grass_road");
                    }
                }    
            
        }

        /// <summary>
        /// Runs the actor version on every object on the tile whose archetype is strWallTile.
        /// </summary>
        public void CleanUpWallTiles(ref WorldTile wallTile, string strWallTile)
        {
                foreach (dmActor wall in wallTile.ContainedObjects())
                {
                    dmActor checkWall = wall;
                    if (checkWall.ArchetypeName == strWallTile)
                    {
                        CleanUpWallTiles(ref checkWall);
                    }
                }           
        }

        /// <summary>
        /// When the tile directly south of the wall exists, is explored and is not TT_WALL terrain,
        /// moves the wall sprite one tile down the sheet.
        /// </summary>
        public void CleanUpWallTiles(ref dmActor wall)
        {
            LocValue checkSpot = wall.Location;
            checkSpot.Y = checkSpot.Y + 1;
            WorldTile checkTile = GetTile(checkSpot.X, checkSpot.Y);
            if (checkTile != null && checkTile.bExplored && checkTile.iTerrain != TerrainType.TT_WALL)
            {
                wall.sprite.yLoc = dmUtilities.squareTileSize;
            }
        }

        /// <summary>
        /// Off-map locations give null tiles, which return false.
        /// </summary>
        public bool LineOfSightBetween(LocValue aLoc, LocValue bLoc)
        {
            return LineOfSightBetween(GetTile(aLoc), GetTile(bLoc));
        }

        /// <summary>
        /// Walks a Bresenham line from a toward b and returns false at the first tile between them
        /// that blocks sight; a and b themselves never block. Deltas are doubled so the error term
        /// stays integral.
        /// </summary>
        public bool LineOfSightBetween(WorldTile a, WorldTile b)
        {
            if(a == null || b == null)
            {
                return false;
            }
        
            LocValue start = a.Location;
            LocValue end = b.Location;
        
            int dx = Math.Abs(end.X - start.X) << 1;
            int dy = Math.Abs(end.Y - start.Y) << 1;

            int ix = (end.X > start.X) ? +1 : -1;
            int iy = (end.Y > start.Y) ? +1 : -1;

            int x = start.X, endX = end.X;
            int y = start.Y, endY = end.Y;

            if ( dx >= dy ) 
            {
                // Example a (0, 0) to b (4, 2): dx 8, dy 4, pd starts at 0. The tie steps y first,
                // and the walk visits (1, 1), (2, 1), (3, 2) and (4, 2).
                int pd = dy - (dx >> 1);
                while ( x != endX ) 
                {
                    if (pd >= 0) 
                    {
                        // On an exact tie (pd == 0) the minor axis steps only when moving in the
                        // positive major direction.
                        if (pd != 0 || ix > 0) 
                        {
                            y += iy;
                            pd -= dx;
                        }
                    }
                    x += ix;
                    pd += dy;
                    WorldTile pTile = GetTile(x,y);
                    // Every tile checked lies inside the box spanned by a and b, so GetTile stays
                    // on the map.
                    if (pTile != a && pTile != b && pTile.BlocksLOS())
                    {   
                        return false;
                    }
                }
            } 
            else 
            {
                // Steep lines swap the roles: y is the major axis and x the minor.
                int pd = dx - (dy >> 1);
                while (y != endY) 
                {
                    if (pd >= 0) 
                    {
                        if (pd != 0 || iy > 0) 
                        {
                            x += ix;
                            pd -= dy;
                        }
                    }
                    y += iy;
                    pd += dx;
                    WorldTile pTile = GetTile(x,y);
                    if (pTile != a && pTile != b && pTile.BlocksLOS())
                    {                       
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Walks the same stepped line from aLoc toward bLoc and returns the last tile reached
        /// before the first wall or blocking actor, putting that blocker's location in blockerLoc.
        /// With bAllowJumpable, tiles that CanBeJumped are passed over. When nothing blocks it
        /// returns bLoc with blockerLoc invalid; off-map ends return aLoc.
        /// </summary>
        public LocValue GetLineMovementBetween(LocValue aLoc, LocValue bLoc, out LocValue blockerLoc, bool bAllowJumpable)
        {
            WorldTile a = GetTile(aLoc);
            WorldTile b = GetTile(bLoc);
            blockerLoc = new LocValue();
            blockerLoc.Invalidate();
            
            if (a == null || b == null)
            {
                return aLoc;
            }

            LocValue start = a.Location;
            LocValue result = start;
            LocValue end = b.Location;

            int dx = Math.Abs(end.X - start.X) << 1;
            int dy = Math.Abs(end.Y - start.Y) << 1;

            int ix = (end.X > start.X) ? +1 : -1;
            int iy = (end.Y > start.Y) ? +1 : -1;

            int x = start.X, endX = end.X;
            int y = start.Y, endY = end.Y;

            if (dx >= dy)
            {
                int pd = dy - (dx >> 1);
                while (x != endX)
                {
                    if (pd >= 0)
                    {
                        if (pd != 0 || ix > 0)
                        {
                            y += iy;
                            pd -= dx;
                        }
                    }
                    x += ix;
                    pd += dy;
                    // The start tile is never tested, so an actor standing on it does not block
                    // its own line.
                    if (GetTile(x, y) != a)
                    {
                        WorldTile pTile = GetTile(x, y);
                        if (!bAllowJumpable || !pTile.CanBeJumped())
                        {
                            if (pTile.IsWall() || pTile.GetBlockingActorFromContainedObjects() != null)
                            {
                                blockerLoc = new LocValue(x, y);
                                return result;
                            }
                        }
                    }
                    result.X = x;
                    result.Y = y;
                }
            }
            else
            {
                int pd = dx - (dy >> 1);
                while (y != endY)
                {
                    if (pd >= 0)
                    {
                        if (pd != 0 || iy > 0)
                        {
                            x += ix;
                            pd -= dy;
                        }
                    }
                    y += iy;
                    pd += dx;
                    if (GetTile(x, y) != a)
                    {
                        WorldTile pTile = GetTile(x, y);
                        if (!bAllowJumpable || !pTile.CanBeJumped())
                        {
                            if (pTile.IsWall() || pTile.GetBlockingActorFromContainedObjects() != null)
                            {
                                blockerLoc = new LocValue(x, y);
                                return result;
                            }
                        }
                    }
                    result.X = x;
                    result.Y = y;
                }
            }
            return result;
        }

        /// <summary>
        /// Shadow casting over one octant: for each distance i along mainDirection, tiles j = 0 to
        /// i along subDirection are treated as slope intervals from j / (i + 1) to (j + 1) / (i +
        /// 1). A tile is visible unless the open window between top and bottom has closed or
        /// excludes it, or one recorded shadow covers enough of its three sample points. Visible
        /// tiles get LOS and full brightness, and lit visible tiles are explored.
        /// </summary>
        public virtual void DetermineLOSForOctant(CompassDirection mainDirection, CompassDirection subDirection, LocValue originLocation, int iLightRadius, int iSightRadius)
        {
            // The origin is always in sight, and is lit when iLightRadius is positive.
            WorldTile originTile = GetTile(originLocation);
            if (originTile != null)
            {
                originTile.bHasHeroLOS = true;
                originTile.ChangeTileLighting((iLightRadius > 0));
            }
            float gradSize = 1.0f;

            //think straight if the two directions are n and e, we should start at x1y0, and look at all squares containing diagnoals between x1y0
            
            //and x0 and y radius at the edge of our sight

            //we can cross it out if the upper right corner of the square is <= 0, and the
            //lower left corner is > 0

            Vector2 vMainDir = dmUtilities.GetVectorFromCompassDirection(mainDirection);
            Vector2 vSubDir = dmUtilities.GetVectorFromCompassDirection(subDirection);
            int inputConst = 50; 
            // Shadow intervals are stored in fixed arrays of 50. Shadows beyond that count are
            // not stored; each recorded shadow advances occupied.
            float[] vUpper = new float[inputConst];
            float[] vLower = new float[inputConst];
            int occupied = 0;
            float top = 0.0f;
            float bottom = 1.0f;
            
            for (int i = 1; i <= iSightRadius; i++)
	        {
		        // At distance 3 gradSize is 0.25, so tile j = 1 spans 0.25 to 0.5 with its middle
		        // at 0.375.
		        gradSize = 1.0f / (i + 1.0f);
                LocValue startLoc = originLocation + (vMainDir * i);

                for (int j = 0; j <= i; j++)
                {
                    WorldTile checkTile = GetTile(startLoc + (vSubDir * j));
                    // Off-map and TT_DUNGEON_BASE tiles are skipped; they neither get sight nor
                    // cast shadow.
                    if (checkTile == null || checkTile.iTerrain == TerrainType.TT_DUNGEON_BASE)
                    {
                        continue;
                    }
                    
                    //corners of square start at corner of grad - gradsqare
                    float occluded = j * gradSize;
                    float middle = occluded + (gradSize * 0.5f);
                    float nextEnd = occluded + gradSize;
                    bool blocked = false;

                    // The window closes once walls have pushed top down to bottom; a tile wholly
                    // above top, or starting at or beyond bottom, is also out.
                    if (bottom <= top)
                    {
                        blocked = true;
                    }

                    //if upper corner is < lower corner we're blocked
                    if (nextEnd <= top)
                    {
                        blocked = true;
                    }

                    //objects are always on the lower left corner
                    if (occluded >= bottom)
                    {
                        blocked = true;

                    }

                    // A tile starts with 2 uncovered points, 3 if it blocks sight itself, so walls
                    // need all three points covered. Each of occluded, middle and nextEnd inside
                    // one shadow, or past the window edge for the ends, removes one, and reaching
                    // zero blocks the tile. Only one shadow at a time is counted.
                    for (int k = 0; k < occupied && k < inputConst && !blocked; k++)
                    {
                        int cornersCovered = 2;
                        if (checkTile.BlocksLOS())
                        {
                            cornersCovered = 3;
                        }
                        if (occluded <= top || occluded >= vUpper[k] && occluded <= vLower[k]) //basic checking of and adding covered pieces of wall
                        {
                            cornersCovered--;
                        }
                        if (middle >= vUpper[k] && middle <= vLower[k])
                        {
                            cornersCovered--;
                        }
                        if (nextEnd >= bottom || nextEnd >= vUpper[k] && nextEnd <= vLower[k])
                        {
                            cornersCovered--;
                        }
                        if (cornersCovered <= 0)
                        {
                            blocked = true;
                        }
                    }

                    // Each octant sets or clears bHasHeroLOS, so tiles shared by two octants, on
                    // the axes and diagonals, end with the later octant's result.
                    if (!blocked)
                    {
                        checkTile.bHasHeroLOS = true;
                        checkTile.fBrightness = 1.0f;
                    }
                    else
                    {
                        checkTile.bHasHeroLOS = false;
                    }

                    if(checkTile.bHasHeroLOS && checkTile.bIsLit)
                    {
                        OnTileExplored(checkTile);
                    }
                    // Sight-blocking tiles narrow what follows: one straddling top raises top to
                    // its end, one straddling bottom lowers bottom to its start, and any other
                    // unblocked one is recorded as a shadow while fewer than 50 exist.
                    if (checkTile.BlocksLOS())
                    {                                    
                        if (occluded <= top && nextEnd > top)  //this is "pushing" the top of the segment to cut off squares
                        {                                    
                            top = nextEnd;
                        }
                        else if (nextEnd >= bottom && occluded < bottom) //and this is pulling in the bottom
                        {                                 
                            bottom = occluded;
                        }
                        else if (!blocked && occupied < inputConst)
                        {
                            
                            // The recorded interval is widened 5 percent each way: a wall spanning
                            // 0.25 to 0.5 stores 0.2375 to 0.525.
                            vUpper[occupied] = occluded * 0.95f; //this is literally a hack for 11 pixels lol
                            vLower[occupied++] = nextEnd * 1.05f;
                        }
                    }
                }
            }

            
        }


        /// <summary>
        /// Returns the direction 180 degrees around; any other value, including CD_MAX, gives
        /// CD_MAX.
        /// </summary>
        public CompassDirection GetOpposingCompassDirection(CompassDirection direction)
        {
            switch (direction)
            {
                case CompassDirection.CD_N:
                    return CompassDirection.CD_S;                    
                case CompassDirection.CD_NE:
                    return CompassDirection.CD_SW;                    
                case CompassDirection.CD_E:
                    return CompassDirection.CD_W;                    
                case CompassDirection.CD_SE:
                    return CompassDirection.CD_NW;                    
                case CompassDirection.CD_S:
                    return CompassDirection.CD_N;                    
                case CompassDirection.CD_SW:
                    return CompassDirection.CD_NE;                   
                case CompassDirection.CD_W:
                    return CompassDirection.CD_E;                    
                case CompassDirection.CD_NW:
                    return CompassDirection.CD_SE;
                default:
                    break;

            }
            return CompassDirection.CD_MAX;
        }

        /// <summary>
        /// Hero LOS sets the flag directly, lit goes through ChangeTileLighting, and other types do
        /// nothing.
        /// </summary>
        public void SetTileVariableForLOSCalculationType(WorldTile ThisTile, LOSCalculationType CalcType, bool inValue)
        {
            switch (CalcType)
            {
                case LOSCalculationType.LOSCalc_HeroLOS:
                    ThisTile.bHasHeroLOS = inValue;
                    break;
                case LOSCalculationType.LOSCalc_IsLit:
                    ThisTile.ChangeTileLighting(inValue);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Walks tile by tile from ThisTile toward EndTile, recursing once per step. Each tile
        /// within MaximumDistance of StartTile is visible when more than one of the four lines from
        /// StartTile's centre to its corners misses every wall met along the walk so far. Every
        /// visited tile is appended to TilesTraveled and stamped with the frame time. Returns 0 on
        /// reaching EndTile and -1 if no exit edge is found; InWall is the edge it entered through
        /// and is not used to leave.
        /// </summary>
        public int CalculateLOSAlongSegment(WorldTile ThisTile, LOSCalculationType CalculationType, WorldTile StartTile, WorldTile EndTile, int MaximumDistance, List<WorldTile> TilesTraveled, CompassDirection InWall, GameTime ThisFrameTime)
        {   
               
            //nice clean line from start to end? pow, you now explore and think about it!
            Vector2 StartPosition = new Vector2((StartTile.Location.X * dmUtilities.squareTileSize + dmUtilities.halfTileSize), (StartTile.Location.Y * dmUtilities.squareTileSize + dmUtilities.halfTileSize));
            int accumulateExploreValue = 0;
            // Squared distance is compared with MaximumDistance squared, so a tile exactly at the
            // limit counts as out of range.
            if (ThisTile.Location.SquareDistanceFrom(StartTile.Location) < (MaximumDistance * MaximumDistance))
            {
                Vector2 Corner_NW = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize));
                Vector2 Corner_NE = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize + dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize));
                Vector2 Corner_SW = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize + dmUtilities.squareTileSize));
                Vector2 Corner_SE = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize + dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize + dmUtilities.squareTileSize));


                List<LineSegment> PossiblePathSegments = new List<LineSegment>();
                LineSegment Segment_NW = new LineSegment(StartPosition, Corner_NW);
                PossiblePathSegments.Add(Segment_NW);
                LineSegment Segment_NE = new LineSegment(StartPosition, Corner_NE);
                PossiblePathSegments.Add(Segment_NE);
                LineSegment Segment_SW = new LineSegment(StartPosition, Corner_SW);
                PossiblePathSegments.Add(Segment_SW);
                LineSegment Segment_SE = new LineSegment(StartPosition, Corner_SE);
                PossiblePathSegments.Add(Segment_SE);

                int pathSegmentsNotBlocked = 0;

                List<WorldTile> WallTiles = new List<WorldTile>();

                // Walls come from tiles already walked plus their sight-blocking cardinal
                // neighbours, except ThisTile, so each wall's adjoining walls are part of the test
                // as well.
                foreach (WorldTile TraveledTile in TilesTraveled)
                {
                    if (TraveledTile.BlocksLOS() == true)
                    {                        
                        if(WallTiles.Contains(TraveledTile)==false)
                        {
                            WallTiles.Add(TraveledTile);
                        }

                        //check out the possible joints for how this wall cracks open
                        WorldTile northJoint = GetTileNeighbor(TraveledTile, CompassDirection.CD_N);
                        WorldTile eastJoint = GetTileNeighbor(TraveledTile, CompassDirection.CD_E);
                        WorldTile southJoint = GetTileNeighbor(TraveledTile, CompassDirection.CD_S);
                        WorldTile westJoint = GetTileNeighbor(TraveledTile, CompassDirection.CD_W);
                        if (northJoint != null && northJoint != ThisTile && northJoint.BlocksLOS() && WallTiles.Contains(northJoint) == false)
                        {
                            WallTiles.Add(northJoint);
                        }
                        if (eastJoint != null && eastJoint != ThisTile && eastJoint.BlocksLOS() && WallTiles.Contains(eastJoint) == false)
                        {
                            WallTiles.Add(eastJoint);
                        }
                        if (southJoint != null && southJoint != ThisTile && southJoint.BlocksLOS() && WallTiles.Contains(southJoint) == false)
                        {
                            WallTiles.Add(southJoint);
                        }
                        if (westJoint != null && westJoint != ThisTile && westJoint.BlocksLOS() && WallTiles.Contains(westJoint) == false)
                        {
                            WallTiles.Add(westJoint);
                        }

                    }
                }

                foreach (LineSegment Segment in PossiblePathSegments)
                {
                    bool bSegmentIntersectsWall = false;
                    foreach (WorldTile WallTile in WallTiles)
                    {
                        // Each wall is tested as a square shrunk by squareTileSize / 32 on every
                        // side, so rays that only graze a wall within that margin are not counted
                        // as blocked.
                        Vector2 vTopLeft = new Vector2((WallTile.Location.X * dmUtilities.squareTileSize + (dmUtilities.squareTileSize / 32)), (WallTile.Location.Y * dmUtilities.squareTileSize + (dmUtilities.squareTileSize / 32)));
                        Vector2 vBottomRight = new Vector2((WallTile.Location.X * dmUtilities.squareTileSize + dmUtilities.squareTileSize) - (dmUtilities.squareTileSize / 32), (WallTile.Location.Y * dmUtilities.squareTileSize + dmUtilities.squareTileSize) - (dmUtilities.squareTileSize / 32));
                        if (dmUtilities.SegmentIntersectRectangle(ref vTopLeft, ref vBottomRight, Segment) == true)
                        {
                            bSegmentIntersectsWall = true;
                            break;
                        }
                    }
                    if (bSegmentIntersectsWall == false)
                    {
                        pathSegmentsNotBlocked++;
                    }
                }

                // Two or more clear corner rays make the tile visible; one or none hides it.
                if (pathSegmentsNotBlocked > 1)
                {
                    SetTileVariableForLOSCalculationType(ThisTile, CalculationType, true);
                } else
                {
                    SetTileVariableForLOSCalculationType(ThisTile, CalculationType, false);
                }
            }
            else
            {
                SetTileVariableForLOSCalculationType(ThisTile, CalculationType, false);
            }

            if(ThisTile.bHasHeroLOS && ThisTile.bIsLit)
            {               
                OnTileExplored(ThisTile);
            }
            // The frame time is stamped before recursion, so every tile on the walk gets the same
            // time.
            ThisTile.LastTimeLOSChecked = ThisFrameTime.TotalGameTime;
            TilesTraveled.Add(ThisTile);
            if (ThisTile == EndTile)
            {
                return accumulateExploreValue;
            }
                CompassDirection LookForCompassDirection = CompassDirection.CD_MAX;
                // In the same column or row the next step is straight toward EndTile; otherwise it
                // leaves through the edge where the centre-to-centre line crosses closest to
                // EndTile.
                if (ThisTile.Location.X == EndTile.Location.X)
                {
                    if (ThisTile.Location.Y < EndTile.Location.Y)
                    {
                        LookForCompassDirection = CompassDirection.CD_S;
                    }
                    else
                    {
                        LookForCompassDirection = CompassDirection.CD_N;
                    }
                }
                else if (ThisTile.Location.Y == EndTile.Location.Y)
                {
                    if (ThisTile.Location.X < EndTile.Location.X)
                    {
                        LookForCompassDirection = CompassDirection.CD_E;
                    }
                    else
                    {
                        LookForCompassDirection = CompassDirection.CD_W;
                    }
                }
                else
                {
                    //lets find the supposed "middle" of this tile, we'll ask if that's "good enough"
                    Vector2 EndPosition = new Vector2((EndTile.Location.X * dmUtilities.squareTileSize + dmUtilities.halfTileSize), (EndTile.Location.Y * dmUtilities.squareTileSize + dmUtilities.halfTileSize));


                    Vector2 Corner_NW = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize));
                    Vector2 Corner_NE = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize + dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize));
                    Vector2 Corner_SW = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize + dmUtilities.squareTileSize));
                    Vector2 Corner_SE = new Vector2((ThisTile.Location.X * dmUtilities.squareTileSize + dmUtilities.squareTileSize), (ThisTile.Location.Y * dmUtilities.squareTileSize + dmUtilities.squareTileSize));


                    //old line from start to end is segment1   segment2 3, and four are the edge sides of this current tile
                    LineSegment eSegment = new LineSegment(StartPosition, EndPosition);
                    LineSegment Segment_NW = new LineSegment(Corner_NW, Corner_NE);
                    LineSegment Segment_NE = new LineSegment(Corner_NE, Corner_SE);
                    LineSegment Segment_SE = new LineSegment(Corner_SE, Corner_SW);
                    LineSegment Segment_SW = new LineSegment(Corner_NW, Corner_SW);

                    bool didIntersect = false;

                    Vector2 IntersectionPos = new Vector2();
                    Vector2 vLengthCompare = StartPosition;
                    // vLengthCompare starts at StartPosition, so an edge crossing counts only if
                    // it is nearer EndPosition than the start is; the entry edge InWall is
                    // excluded so the walk never steps back.
                    if (InWall != CompassDirection.CD_N)
                    {
                        didIntersect = dmUtilities.SegmentIntersectSegment(Segment_NW, eSegment, ref IntersectionPos);
                        if (didIntersect == true)
                        {
                            Vector2 vIntersectPos = EndPosition - IntersectionPos;
                            if (vIntersectPos.LengthSquared() < (EndPosition - vLengthCompare).LengthSquared())
                            {
                                vLengthCompare = IntersectionPos;
                                LookForCompassDirection = CompassDirection.CD_N;
                            }
                        }
                    }
                    if (InWall != CompassDirection.CD_S)
                    {
                        didIntersect = dmUtilities.SegmentIntersectSegment(Segment_SE, eSegment, ref IntersectionPos);
                        if (didIntersect == true)
                        {
                            Vector2 vIntersectPos = EndPosition - IntersectionPos;
                            if (vIntersectPos.LengthSquared() < (EndPosition - vLengthCompare).LengthSquared())
                            {
                                vLengthCompare = IntersectionPos;
                                LookForCompassDirection = CompassDirection.CD_S;
                            }
                        }
                    }
                    if (InWall != CompassDirection.CD_E)
                    {
                        didIntersect = dmUtilities.SegmentIntersectSegment(Segment_NE, eSegment, ref IntersectionPos);
                        if (didIntersect == true)
                        {
                            Vector2 vIntersectPos = EndPosition - IntersectionPos;
                            if (vIntersectPos.LengthSquared() < (EndPosition - vLengthCompare).LengthSquared())
                            {
                                vLengthCompare = IntersectionPos;
                                LookForCompassDirection = CompassDirection.CD_E;
                            }
                        }
                    }
                    if (InWall != CompassDirection.CD_W)
                    {
                        didIntersect = dmUtilities.SegmentIntersectSegment(Segment_SW, eSegment, ref IntersectionPos);
                        if (didIntersect == true)
                        {
                            Vector2 vIntersectPos = EndPosition - IntersectionPos;
                            if (vIntersectPos.LengthSquared() < (EndPosition - vLengthCompare).LengthSquared())
                            {
                                vLengthCompare = IntersectionPos;
                                LookForCompassDirection = CompassDirection.CD_W;
                            }
                        }
                    }
                }
                // No qualifying edge means the line does not leave this tile toward EndTile, and
                // the walk stops with -1.
                if (LookForCompassDirection == CompassDirection.CD_MAX)
                {
                    return -1;
                }

                if (LookForCompassDirection != CompassDirection.CD_MAX)
                {
                    // The opposite direction is passed on as the next tile's entry edge.
                    CompassDirection InverseWalkDirection = GetOpposingCompassDirection(LookForCompassDirection);
                    WorldTile NextTile = GetTileNeighbor(ThisTile, LookForCompassDirection);

                    return (accumulateExploreValue+CalculateLOSAlongSegment(NextTile, CalculationType, StartTile, EndTile, MaximumDistance, TilesTraveled, InverseWalkDirection, ThisFrameTime));
                }
                return -1;             

        }

        /// <summary>
        /// Sight radius used by the actor LOS call; 20 tiles in the base class.
        /// </summary>
        public virtual int GetSightRadiusForMapType()
        {
            return 20;
        }

        /// <summary>
        /// Computes LOS from the actor's world position converted to a tile location.
        /// </summary>
        public void DoLineOfSightCalcuationForActor(dmActor SourceActor, LOSCalculationType CalcType, int MaximumLOSRange, dmGame theGame)
        {
            LocValue sourceLoc = (LocValue)SourceActor.GetWorldPosition();

            DoLineOfSightCalcuationForActorFromLocation(SourceActor, sourceLoc, CalcType, MaximumLOSRange, theGame);
        }

        /// <summary>
        /// Runs all eight octants around sourceLoc with the map's sight radius as both light and
        /// sight radius; each main axis is paired with both perpendicular directions, so the eight
        /// runs together cover every direction.
        /// </summary>
        public void DoLineOfSightCalcuationForActorFromLocation(dmActor SourceActor, LocValue sourceLoc, LOSCalculationType CalcType, int MaximumLOSRange, dmGame theGame)        {
            int iSightRadius = GetSightRadiusForMapType();            
            DetermineLOSForOctant(CompassDirection.CD_N, CompassDirection.CD_E, sourceLoc, iSightRadius, iSightRadius);           
            DetermineLOSForOctant(CompassDirection.CD_N, CompassDirection.CD_W, sourceLoc, iSightRadius, iSightRadius);            
            DetermineLOSForOctant(CompassDirection.CD_S, CompassDirection.CD_E, sourceLoc, iSightRadius, iSightRadius);            
            DetermineLOSForOctant(CompassDirection.CD_S, CompassDirection.CD_W, sourceLoc, iSightRadius, iSightRadius);            
            DetermineLOSForOctant(CompassDirection.CD_E, CompassDirection.CD_N, sourceLoc, iSightRadius, iSightRadius);            
            DetermineLOSForOctant(CompassDirection.CD_E, CompassDirection.CD_S, sourceLoc, iSightRadius, iSightRadius);            
            DetermineLOSForOctant(CompassDirection.CD_W, CompassDirection.CD_N, sourceLoc, iSightRadius, iSightRadius);
            DetermineLOSForOctant(CompassDirection.CD_W, CompassDirection.CD_S, sourceLoc, iSightRadius, iSightRadius);


        }

        /// <summary>
        /// Tries to plant iCount power seeds at random offsets around center, each through
        /// planter.PlantPowerSeed with a delay from strDelayDice. Rejections (off map, or wrong
        /// terrain or occupied when a terrain is given) count toward a limit of 100 while successes
        /// do not, so at most 100 misses are allowed in total.
        /// </summary>
        public virtual void PlantPowersAtRandomAroundLocation(string strPower, int iCount, LocValue center, int xrange, int yrange, TerrainType acceptableTerrain, string strDelayDice, dmCreature planter)
        {
            int tryCounter = 0;
            LocValue checkMe = center;
            WorldTile checkTile = null;

            while (iCount > 0 && tryCounter < 100)
            {
                // Offsets are rolled from a dice string built from the range: xrange 3 gives "1d6
                // - 3".
                int xcheck = dmUtilities.RollDice("1d"+((xrange*2).ToString())+" - "+xrange.ToString());
                int ycheck = dmUtilities.RollDice("1d"+((yrange*2).ToString())+" - "+(yrange.ToString()));
                checkMe.X = center.X + xcheck;
                checkMe.Y = center.Y + ycheck;

                checkTile = GetTile(checkMe);
                if (checkTile == null)
                {
                    tryCounter++;
                    continue;
                }

                // TT_MAX means any terrain, and then an occupied tile is also accepted.
                if (acceptableTerrain != TerrainType.TT_MAX)
                {
                    if (checkTile.iTerrain != acceptableTerrain)
                    {
                        tryCounter++;
                        continue;
                    }
                    else if (checkTile.IsEmpty() == false)
                    {
                        tryCounter++;
                        continue;
                    }
                }

                planter.PlantPowerSeed(strPower, checkMe, dmUtilities.RollDice(strDelayDice));
                iCount--; 
            }
        }

        public virtual bool IsWallAnOutsideWall(WorldTile checkTile)
        {
            return false;
        }

        public virtual bool IsExteriorFloorTile(WorldTile checkTile)
        {
            return false;
        }

        /// <summary>
        /// Null tiles are never floor.
        /// </summary>
        public virtual bool IsFloorTile(WorldTile checkTile)
        {
            if (checkTile != null && checkTile.IsFloor() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the wall cell one tile row up the sheet.
        /// </summary>
        public virtual void PointWallTileAtInteriorWallTexture(WorldTile checkTile)
        {
            checkTile.rectOokWall.Y -= dmUtilities.squareTileSize;
            
        }

        /// <summary>
        /// Moves the floor cell one tile row up, then overrides some shadow styles with fixed
        /// cells; an unshadowed floor gets a random column 0 to 4 on row 4.
        /// </summary>
        public virtual void PointRegularFloorAtInteriorFloor(WorldTile checkTile)
        {
            checkTile.rectOokFloor.Y -= dmUtilities.squareTileSize;
            switch (checkTile.floorShadowStyle)
            {

                case WorldTile.ookTileShadow.inner_corner:
                    checkTile.rectOokFloor.Y = dmUtilities.squareTileSize * 1;
                    break;
                case WorldTile.ookTileShadow.right_middle_2:
                    checkTile.rectOokFloor.Y = dmUtilities.squareTileSize * 2;
                    break;
                case WorldTile.ookTileShadow.right_top:
                    checkTile.rectOokFloor.X = dmUtilities.squareTileSize * 6;
                    checkTile.rectOokFloor.Y = dmUtilities.squareTileSize * 4;
                    break;
                case WorldTile.ookTileShadow.kitty_corner:
                    checkTile.rectOokFloor.X = dmUtilities.squareTileSize * 7;
                    checkTile.rectOokFloor.Y = dmUtilities.squareTileSize * 4;
                    break;
                case WorldTile.ookTileShadow.none:
                    checkTile.rectOokFloor.Y = dmUtilities.squareTileSize * 4;
                    checkTile.rectOokFloor.X = (dmUtilities.RandomInt() % 5) * dmUtilities.squareTileSize;
                    break;
            }
        }

        /// <summary>
        /// Moves both wall and floor cells three tile rows down the sheet.
        /// </summary>
        public virtual void PointRegularWallAtExteriorWallTexture(WorldTile checkTile)
        {
            checkTile.rectOokWall.Y += dmUtilities.squareTileSize * 3;
            checkTile.rectOokFloor.Y += dmUtilities.squareTileSize * 3;
            
        }

        /// <summary>
        /// After loading, only the render tiles are rebuilt from the loaded tile array.
        /// </summary>
        public virtual void PostLoadMapCleanup(dmGame theGame)
        {
            GenerateRenderTiles();
        }


        /// <summary>
        /// Writes bAlwaysVisible then baseThreat; ReadFromBinaryFile must read them in this order,
        /// and overrides that add fields must keep reads and writes matched.
        /// </summary>
        public virtual void WriteToBinaryFile(ref BinaryWriter w)
        {
            w.Write(bAlwaysVisible);
            w.Write(baseThreat);
        }

        public virtual void ReadFromBinaryFile(ref BinaryReader r, dmGame theGame, DungeonmansWorldVersions SavedVersion)
        {
            bAlwaysVisible = r.ReadBoolean();
            baseThreat = r.ReadInt32();
        }

        /// <summary>
        /// Needs genData to be set.
        /// </summary>
        public virtual string GetWorldArchetype()
        {
            return genData.worldArchetype;
        }

        /// <summary>
        /// Scans from x - iHowClose up to x + iHowClose - 1, and the same for y, for any wall; the
        /// upper bound is exclusive, so iHowClose 2 at (5, 5) checks X and Y from 3 to 6. Off-map
        /// tiles are skipped, and it returns at the first wall.
        /// </summary>
        public bool SlowlyCheckToSeeIfWallsAreNearThisTile(WorldTile checkMe, int iHowClose)
        {
            for (int iXCheck = checkMe.Location.X - iHowClose; iXCheck < checkMe.Location.X + iHowClose; iXCheck++)
            {
                for (int iYCheck = checkMe.Location.Y - iHowClose; iYCheck < checkMe.Location.Y + iHowClose; iYCheck++)
                {
                    WorldTile crawler = GetTile(iXCheck, iYCheck);
                    if (crawler != null)
                    {
                        if (crawler.IsWall() == true)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the explored map by recording every explored tile index and clearing its flag. The
        /// list is cleared first, so a second call before RestoreStolenMap forgets the first set.
        /// </summary>
        public void ExecuteMapSteal()
        {
            if (stolenTiles == null)
            {
                stolenTiles = new List<int>();
            }
            stolenTiles.Clear();
            for (int i = 0; i < iMaxTiles; i++)
            {
                if (worldTileData[i].bExplored)
                {
                    stolenTiles.Add(i);
                    worldTileData[i].bExplored = false;
                }
            }
        }

        /// <summary>
        /// Marks every recorded tile explored again and empties the list; does nothing if no steal
        /// has happened.
        /// </summary>
        public void RestoreStolenMap()
        {
            if (stolenTiles != null)
            {
                foreach (int i in stolenTiles)
                {
                    worldTileData[i].bExplored = true;
                }
                stolenTiles.Clear();
            }
        }

        /// <summary>
        /// These overloads convert tiles to locations and default to carrying actors without
        /// clipping.
        /// </summary>
        public virtual void ConvertLineToTerrain(WorldTile startTile, WorldTile endTile, TerrainType convertToThis, bool bCarryActors, bool bClipTiles)
        {
            ConvertLineToTerrain(startTile.Location, endTile.Location, convertToThis, bCarryActors, bClipTiles);
        }

        public virtual void ConvertLineToTerrain(WorldTile startTile, WorldTile endTile, TerrainType convertToThis)
        {
            ConvertLineToTerrain(startTile.Location, endTile.Location, convertToThis, true, false);
        }

        public virtual void ConvertLineToTerrain(LocValue startLoc, LocValue endLoc, TerrainType convertToThis)
        {
            ConvertLineToTerrain(startLoc, endLoc, convertToThis, true, false);
        }

        /// <summary>
        /// Walks from startLoc toward endLoc in unit-length float steps, converting every unclipped
        /// tile it lands on, and with bClipArea marks converted tiles clipped so later lines leave
        /// them alone. The end tile is converted after the loop.
        /// </summary>
        public virtual void ConvertLineToTerrain(LocValue startLoc, LocValue endLoc, TerrainType convertToThis, bool bCarryActors, bool bClipArea)
        {
            Vector2 vDistance = (Vector2)(endLoc - startLoc);
            LocValue movingLoc = startLoc;
            Vector2 vMovingLoc = (Vector2)movingLoc;
            vDistance.Normalize();
            // Both ends must be on the map, since GetTile must return a tile at each step.
            while (movingLoc != endLoc)
            {
                WorldTile convertThisTile = GetTile(movingLoc);
                if (convertThisTile.bClipped == false)
                {
                    ChangeTileToArchetype(ref convertThisTile, convertToThis, bCarryActors);
                    if (bClipArea)
                    {
                        convertThisTile.bClipped = true;
                    }
                }
                // The direction is recomputed from the current float position each step, so the
                // walk keeps aiming at endLoc.
                vDistance = (Vector2)(endLoc - vMovingLoc);
                vDistance.Normalize();
                vMovingLoc += vDistance;
                // Extra steps are taken until the truncated position reaches a new tile: from (0,
                // 0) toward (3, 1) the first step lands near (0.95, 0.32), still tile (0, 0), so a
                // second lands near (1.90, 0.63), tile (1, 0).
                while ((int)vMovingLoc.X == movingLoc.X && (int)vMovingLoc.Y == movingLoc.Y)
                {
                    vMovingLoc += vDistance;
                }
                movingLoc = (LocValue)vMovingLoc;
            }
            WorldTile c = GetTile(endLoc.X, endLoc.Y);
            if (c.bClipped == false)
            {
                ChangeTileToArchetype(ref c, convertToThis, bCarryActors);

                if (bClipArea)
                {
                    c.bClipped = true;
                }
            }
        }


        /// <summary>
        /// Breadth-first search over tile indices from iCurrentTile through all eight index
        /// neighbours, collecting tiles with terrain ttTarget into possibleSuccesses without
        /// searching past them. Visited indices go in alreadyLookedHere, so repeated queue entries
        /// are ignored. When iMaximumDistance is positive, tiles farther away are handed to
        /// SetTerrain with TT_FOREST and not expanded.
        /// </summary>
        private void FindNearestTilesWithTerrain(int iCurrentTile, TerrainType ttTarget, ref List<int> alreadyLookedHere, ref List<int> possibleSuccesses, int iMaximumDistance)
        {
            Queue<int> canVisitHereNext = new Queue<int>();
            int iStartTile = iCurrentTile;
            canVisitHereNext.Enqueue(iCurrentTile);
            while (canVisitHereNext.Count > 0)
            {
                iCurrentTile = canVisitHereNext.Dequeue();
                if (alreadyLookedHere.Contains(iCurrentTile))
                {
                }
                else if (iCurrentTile < 0 || iCurrentTile >= iMaxTiles)
                {
                }
                else
                {
                    alreadyLookedHere.Add(iCurrentTile);

                    if (iMaximumDistance > 0 && SquareDistanceFrom(iStartTile, iCurrentTile) > (iMaximumDistance * iMaximumDistance))
                    {
                        SetTerrain(iCurrentTile, TerrainType.TT_FOREST);
                    }
                    else if (GetTile(iCurrentTile).iTerrain == ttTarget)
                    {
                        possibleSuccesses.Add(iCurrentTile);
                    }
                    else
                    {
                        // Neighbours come from index arithmetic: width 10 and tile 23 enqueue 22,
                        // 24, 13, 33, 32, 34, 12 and 14. Out-of-range indices are dropped when
                        // dequeued.
                        canVisitHereNext.Enqueue(iCurrentTile - 1);
                        canVisitHereNext.Enqueue(iCurrentTile + 1);
                        canVisitHereNext.Enqueue(iCurrentTile - iWorldSizeX);
                        canVisitHereNext.Enqueue(iCurrentTile + iWorldSizeX);
                        canVisitHereNext.Enqueue(iCurrentTile - 1 + iWorldSizeX);
                        canVisitHereNext.Enqueue(iCurrentTile + 1 + iWorldSizeX);
                        canVisitHereNext.Enqueue(iCurrentTile - 1 - iWorldSizeX);
                        canVisitHereNext.Enqueue(iCurrentTile + 1 - iWorldSizeX);
                    }
                }
            }
        }

    }
}
