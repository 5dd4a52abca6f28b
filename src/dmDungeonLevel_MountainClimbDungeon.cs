using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
#if INCLUDE_EXPANSION_PRIMORDIAL
    public class dmDungeonLevel_MountainClimbDungeon : dmDungeonLevel
    {
        public override void GenerateWorld( int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat )
        {
            DoBaseGenerateWorldFunctionsForDungeon( WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat );
            
            iWorldSizeX = 100;
            iWorldSizeY = 100;
            iMaxTiles = iWorldSizeX * iWorldSizeY;         

            GenerateClearDungeonBaseMap( dunData.terrainTileTypes[ 38 ] );

            for( int ix = 20; ix < 25; ++ix )
            {
                for( int iy = 20; iy < 25; ++iy )
                {
                    this.ChangeTileToArchetype( ix, iy, TerrainType.TT_FLOOR, false );
                }
            }

            BuildUpStairway( new LocValue( 22, 22 ) );
            FinalizeDownStairwellCount();

            GenerateRenderTiles();
        }

        public override void CreateOokRenderDataForTiles()
        {
            
        }

        public override void CreateSingleRenderTile( int iTileIdx )
        {            
            WorldTile iEditTile = this.GetTile( iTileIdx );
            if( iEditTile == null )
                return;
            iEditTile.iSpecialSnowflakeTexture = theGame.theRenderer.GetIDFromTexturePath( "textures/mountain_climb_environment" );

            if( iEditTile.iTerrain == TerrainType.TT_FLOOR )
            {
                WorldTile checkTile = this.GetTileNeighbor( iEditTile, CompassDirection.CD_W );
                if( checkTile == null || checkTile.iTerrain == TerrainType.TT_NODRAW )
                {
                    iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_floor_left_01 : tex_floor_left_02 ) );
                }
                else
                {
                    checkTile = this.GetTileNeighbor( iEditTile, CompassDirection.CD_E );
                    if( checkTile == null || checkTile.iTerrain == TerrainType.TT_NODRAW )
                    {
                        iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_floor_right_01 : tex_floor_right_02 ) );                    
                    }
                    else
                    {                        
                        switch( dmUtilities.RollDice( "1d4" ) )
                        {
                            case 1:
                                iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_floor_01 );
                                break;
                            case 2:
                                iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_floor_02 );
                                break;
                            case 3:
                                iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_floor_03 );
                                break;
                            case 4:
                                iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_floor_04 );
                                break;
                        }
                    }
                }
            }
            else if( iEditTile.iTerrain == TerrainType.TT_FENCE )
            {
                WorldTile checkTileSouth = this.GetTileNeighbor( iEditTile, CompassDirection.CD_S );

                bool bTopOfWall = checkTileSouth == null || ( checkTileSouth.iTerrain != TerrainType.TT_FENCE );

                WorldTile checkTileNorth = this.GetTileNeighbor( iEditTile, CompassDirection.CD_N );
                bool bBottomOfWall = checkTileNorth == null || ( checkTileNorth.iTerrain != TerrainType.TT_FENCE );

                WorldTile checkTileWest = this.GetTileNeighbor( iEditTile, CompassDirection.CD_W );
                bool bLeftOfWall = checkTileWest == null || ( checkTileWest.iTerrain != TerrainType.TT_FENCE );

                WorldTile checkTileEast = this.GetTileNeighbor( iEditTile, CompassDirection.CD_E );
                bool bRightOfWall = checkTileEast == null || ( checkTileEast.iTerrain != TerrainType.TT_FENCE );

                if( bTopOfWall )
                {
                    if( bBottomOfWall )
                    {
                        if( bLeftOfWall )
                        {
                            iEditTile.rectOokWall = dmUtilities.Vec2TileRect( tex_wall_ftc_left );                            
                        }
                        else if( bRightOfWall )
                        {
                            iEditTile.rectOokWall = dmUtilities.Vec2TileRect( tex_wall_ftc_right );                                                    
                        }
                        else
                        {
                            iEditTile.rectOokWall = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_wall_ftc_middle_01 : tex_wall_ftc_middle_02 ) );
                        }
                        return;
                    }
                }

                if( bTopOfWall )
                {
                    if( bLeftOfWall )
                    {
                        iEditTile.rectOokWall = dmUtilities.Vec2TileRect( tex_wall_bottom_left );
                    }
                    else if( bRightOfWall )
                    {
                        iEditTile.rectOokWall = dmUtilities.Vec2TileRect( tex_wall_bottom_right );                        
                    }
                    else
                    {
                        iEditTile.rectOokWall = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_wall_bottom_middle_01 : tex_wall_bottom_middle_02 ) );
                    }                    
                }
                else 
                {
                    if( bLeftOfWall )
                    {
                        iEditTile.rectOokWall = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_wall_left_01 : tex_wall_left_02 ) );
                    }
                    else if( bRightOfWall )
                    {
                        iEditTile.rectOokWall = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_wall_right_01 : tex_wall_right_02 ) );                        
                    }
                    else
                    {
                        if( dmUtilities.RollDice( "1d10" ) < 5 )
                        {
                            iEditTile.rectOokWall = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_wall_middle_01_01 : tex_wall_middle_02_01 ) );
                        }
                        else
                        {
                            iEditTile.rectOokWall = dmUtilities.Vec2TileRect( ( dmUtilities.RollDice( "1d10" ) < 5 ? tex_wall_middle_01_02 : tex_wall_middle_02_02 ) );                            
                        }
                        
                    }                    
                }                
            }
            else if( iEditTile.iTerrain == TerrainType.TT_HALLWAY )
            {
                WorldTile checkTileSouth = this.GetTileNeighbor( iEditTile, CompassDirection.CD_S );

                bool bTopOfWall = checkTileSouth == null || ( checkTileSouth.iTerrain != TerrainType.TT_HALLWAY );

                WorldTile checkTileNorth = this.GetTileNeighbor( iEditTile, CompassDirection.CD_N );
                bool bBottomOfWall = checkTileNorth == null || ( checkTileNorth.iTerrain != TerrainType.TT_HALLWAY );

                if( bTopOfWall )
                {
                    if( bBottomOfWall )
                    {
                        iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_ladder_ftc );
                        return;
                    }
                }

                if( bTopOfWall )
                {
                    iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_ladder_bottom );

                }
                else if( bBottomOfWall )
                {
                    iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_ladder_top );                    
                }
                else
                {
                    iEditTile.rectOokFloor = dmUtilities.Vec2TileRect( tex_ladder_middle );
                }
            }
        }

        public override bool IsFloorTile( WorldTile checkTile )
        {
            if( checkTile == null )
                return false;
            return checkTile.iTerrain == TerrainType.TT_FLOOR || checkTile.iTerrain == TerrainType.TT_HALLWAY;
        }

        Vector2 tex_floor_01        = new Vector2( 64, 128 );
        Vector2 tex_floor_02        = new Vector2( 128, 128 );
        Vector2 tex_floor_03        = new Vector2( 64, 192 );
        Vector2 tex_floor_04        = new Vector2( 128, 192 );

        Vector2 tex_floor_left_01   = new Vector2( 0, 128 );
        Vector2 tex_floor_left_02   = new Vector2( 0, 192 );
        Vector2 tex_floor_right_01  = new Vector2( 192, 128 );
        Vector2 tex_floor_right_02  = new Vector2( 192, 192 );

        Vector2 tex_wall_ftc_left           = new Vector2( 0, 256 );
        Vector2 tex_wall_ftc_middle_01      = new Vector2( 64, 256 );
        Vector2 tex_wall_ftc_middle_02      = new Vector2( 128, 256 );
        Vector2 tex_wall_ftc_right          = new Vector2( 192, 256 );

        Vector2 tex_wall_left_01            = new Vector2( 0, 320 );
        Vector2 tex_wall_middle_01_01       = new Vector2( 64, 320 );
        Vector2 tex_wall_middle_02_01       = new Vector2( 128, 320 );
        Vector2 tex_wall_right_01           = new Vector2( 192, 320 );

        Vector2 tex_wall_left_02            = new Vector2( 0, 384 );
        Vector2 tex_wall_middle_01_02       = new Vector2( 64, 384 );
        Vector2 tex_wall_middle_02_02       = new Vector2( 128, 384 );
        Vector2 tex_wall_right_02           = new Vector2( 192, 384 );

        Vector2 tex_wall_bottom_left        = new Vector2( 0, 448 );
        Vector2 tex_wall_bottom_middle_01   = new Vector2( 64, 448 );
        Vector2 tex_wall_bottom_middle_02   = new Vector2( 128, 448 );
        Vector2 tex_wall_bottom_right       = new Vector2( 192, 448 );

        Vector2 tex_ladder_top              = new Vector2( 256, 320 );
        Vector2 tex_ladder_middle           = new Vector2( 256, 384 );
        Vector2 tex_ladder_bottom           = new Vector2( 256, 448 );
        Vector2 tex_ladder_ftc              = new Vector2( 320, 448 );
    }
#endif
}
