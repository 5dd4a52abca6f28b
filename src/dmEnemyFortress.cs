using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

#if (DEBUG && WINDOWS)
using System.Windows.Forms;
#endif

namespace DungeonMans
{
	public class dmEnemyFortress : dmDungeonLevel
	{
		public dmEnemyFortressData fortData;
		public dmBakedRoomInfo fortLayout;
		List<dmCreature> wallSoldiers;
		public dmMonster commander;
		public bool bGateStillStanding;
		public LocValue ramDestinationLocation;

		public override void InitializeFromData(dmGame theGame)
		{			
			fortData = (dmEnemyFortressData)genData;
			fortLayout = theGame.GetSpecialBakedRoom(fortData.strLayoutBakedRoom);;
			
			iWorldSizeX = fortLayout.iRoomWide;
			iWorldSizeY = fortLayout.iRoomTall;
			
			InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);
			
			base.InitializeFromData(theGame);
		}
		
		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

			List<WorldTile> spwnDoor = new List<WorldTile>();
			List<WorldTile> wallArchers = new List<WorldTile>();
			List<WorldTile> meleeSpwn = new List<WorldTile>();
			List<WorldTile> meleeAnchor = new List<WorldTile>();
			List<WorldTile> rangedSpwn = new List<WorldTile>();
			List<WorldTile> wizardSpwn = new List<WorldTile>();
			List<WorldTile> siegebroMelee = new List<WorldTile>();
			List<WorldTile> siegebroArch = new List<WorldTile>();

			LocValue warlordSpawn = new LocValue(); //last one found wins

			wallSoldiers = new List<dmCreature>();

			for ( int i = 0; i < fortLayout.areaData.Length; i++ )
			{
				worldTileData[i] = new WorldTile();
				worldTileData[i].iTileID = i;
				worldTileData[i].Location = new LocValue( i % iWorldSizeX, i / iWorldSizeX );
				worldTileData[i].iTerrain = TerrainType.TT_FLOOR;

				char toApply = fortLayout.areaData[i];
				switch ( toApply )
				{
					case '.':
						{
							//FloorPoint
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						} break;
					case ',':
						{
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR );
						} break;
					case '-':
						{
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR3 );
						} break;
					case 'W':
						{
							//WallPoint
							ChangeTileToArchetype( i, TerrainType.TT_WALL );
						} break;
					case 'a':
						{
							wallArchers.Add( worldTileData[i] );
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR3 );
						} break;
					case 'D':
						{
							
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR );
							
							CreateDoorAtLocation( worldTileData[i], theGame );
						} break;
					case 'd':
						{
							spwnDoor.Add( worldTileData[i] );
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						} break;
					case 'M':
						{
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR );

							meleeSpwn.Add( worldTileData[i] );
						} break;
					case 'R':
						{
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR );

							meleeAnchor.Add( worldTileData[i] );
						} break;
					case 'S':
						{
						
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR );

							wizardSpwn.Add( worldTileData[i] );
						} break;
					case 'X':
						{
							warlordSpawn = worldTileData[i].Location;

							ChangeTileToArchetype( i, TerrainType.TT_FLOOR );

						} break;
					case 'm':
						{
							meleeSpwn.Add( worldTileData[i] );

							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						} break;
					case 'r':
						{
							rangedSpwn.Add( worldTileData[i] );

							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						} break;
					case 'w':
						{
							wizardSpwn.Add( worldTileData[i] );

							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						} break;
					case '1':
						{
							siegebroMelee.Add( worldTileData[i] );

							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						} break;
					case '2':
						{
							siegebroArch.Add( worldTileData[i] );

							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						} break;
					case 'x':
						{
							ramDestinationLocation = worldTileData[i].Location;
							ChangeTileToArchetype( i, TerrainType.TT_FLOOR2 );
						}
						break;
				}
			}


			gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");

			gatewayOutOfArea.Location.X = 0;
			gatewayOutOfArea.Location.Y = 0;
			gatewayOutOfArea.bDontDrawMe = true;

			AddObjectToTile( gatewayOutOfArea, 0, 0 );

			LocValue clockworkSpawn = fortLayout.GetLocationOfTileMarked( 'b' );
			ChangeTileToArchetype( clockworkSpawn.X, clockworkSpawn.Y, TerrainType.TT_FLOOR2 );

			startLocation = fortLayout.GetLocationOfTileMarked( 's' );
			ChangeTileToArchetype( startLocation.X, startLocation.Y, TerrainType.TT_FLOOR2 );


			dmBatteringRamController ram = (dmBatteringRamController)SpawnCreature(clockworkSpawn, "battering_ram");
			ram.AssignRamsmens( 
				SpawnCreature( new LocValue( clockworkSpawn.X + 1, clockworkSpawn.Y - 1 ), "battering_ram_crewman"),
				SpawnCreature( new LocValue( clockworkSpawn.X + 1, clockworkSpawn.Y + 1 ), "battering_ram_crewman"),
				SpawnCreature( new LocValue( clockworkSpawn.X - 1, clockworkSpawn.Y + 1 ), "battering_ram_crewman"),
				SpawnCreature( new LocValue( clockworkSpawn.X - 1, clockworkSpawn.Y - 1 ), "battering_ram_crewman")
			);
			ram.ramDestination = ramDestinationLocation;

			List<dmCastleDoor> doors = new List<dmCastleDoor>();
			foreach ( WorldTile t in spwnDoor )
			{
				dmCastleDoor d = (dmCastleDoor)SpawnCreature(t.Location, "castle_door_monster", 0);
				doors.Add( d );

				if ( null == ram.mainDoorTarget )
				{
					ram.mainDoorTarget = d;
				}
			}

			foreach ( dmCastleDoor d in doors )
			{
				dmUtilities.AddAllItemsFrom<dmCastleDoor>( d.allDoors, doors );
			}

			foreach ( WorldTile t in wallArchers )
			{
				wallSoldiers.Add( SpawnCreature(t.Location, fortData.strWallArcherType, 1) );
			}

			foreach ( WorldTile t in meleeSpwn )
			{
				SpawnCreature(t.Location, fortData.strMeleeType);
			}

			foreach ( WorldTile t in rangedSpwn )
			{
				SpawnCreature(t.Location, fortData.strRangedType);
			}

			foreach ( WorldTile t in meleeAnchor )
			{
				dmCreature soldier = SpawnCreature(t.Location, fortData.strRangedType);
				soldier.SetAnchorLocation(theGame.dungeonMans, 5);
			}

			foreach ( WorldTile t in wizardSpwn )
			{
				SpawnCreature(t.Location, fortData.strWizardType);
			}

			foreach ( WorldTile t in siegebroMelee )
			{
				dmCreature soldier = SpawnCreature(t.Location, "academy_siegebro_melee");
				soldier.SetAnchorLocation(theGame.dungeonMans, 5);
				soldier.bFacingRight = true;
			}

			foreach ( WorldTile t in siegebroArch )
			{
				dmCreature soldier = SpawnCreature(t.Location, "academy_siegebro_archer");
				soldier.SetAnchorLocation(theGame.dungeonMans, 5);
				soldier.bFacingRight = true;
			}

			commander = (dmMonster)SpawnCreature(warlordSpawn, "warlord_conqueror");
			commander.bIsBossMonster = true;
			commander.bClearAllMonstersWhenIDie = true;

			bGateStillStanding = true;


			LightEverything(true);

			FinalizeDownStairwellCount();
			ApplyWallAndFloorVariants();
			GenerateRenderTiles();
		}

		public override void ApplyWallAndFloorVariants()
		{

			for ( int i = 0; i < iMaxTiles; i++ )
			{
				WorldTile curT = worldTileData[i];
				if ( curT.IsWall() )
				{
					WorldTile southT = GetTileNeighbor( curT, CompassDirection.CD_S );
					if ( null != southT )
					{
						if ( southT.iTerrain == TerrainType.TT_FLOOR2 )
						{
							ChangeTileToArchetype( ref curT, TerrainType.TT_WALL2 );
						}
						else if ( southT.iTerrain == TerrainType.TT_FLOOR3 )
						{
							ChangeTileToArchetype( ref curT, TerrainType.TT_WALL3 );
						}

						if ( curT.Location.X >= 50 && curT.Location.Y <= 28 && curT.Location.Y >= 7 )
						{
							for ( CompassDirection dir = CompassDirection.CD_N; dir <= CompassDirection.CD_NW; dir++ )
							{
								WorldTile curN = GetTileNeighbor( curT, dir );
								if ( null != curN && curN.iTerrain == TerrainType.TT_FLOOR2 )
								{
									curT.ForceSetBlocksLOS( false );
								}
							}
						}
					}
				}
			}
			base.ApplyWallAndFloorVariants();


		}

		public override void Update(GameTime gameTime, dmGame theGame)
		{
			if ( null != commander && true == commander.bRemove )
			{
				commander = null;
			}

			wallSoldiers.RemoveAll( delegate (dmCreature r)
			{
				return r.bRemove;
			});

			base.Update(gameTime, theGame);


		}

			
		public override LocValue GetStartLocation(dmGateway stairwell)
		{
			return startLocation;
		}

		public override void CreateOokRenderDataForTiles()
		{
			for ( int i = 0; i < iMaxTiles; i++ )
			{
				WorldTile curT = GetTile( i );

				if ( null != curT )
				{
					if ( true == curT.IsFloor() )
					{
						DetermineOokFloorData( curT );
					
						if ( 0 != curT.pathTerrain )
						{
							DetermineOokWallData( curT, true );
						}
					}
					else if ( curT.IsWall() )
					{
						DetermineOokWallData( curT );

						WorldTile wallAheadOfMe = GetTileNeighbor( curT, CompassDirection.CD_E );

						WorldTile wallToLeftOfMe = GetTileNeighbor( curT, CompassDirection.CD_W );

						WorldTile wallUpandLeftOfMe = GetTileNeighbor( curT, CompassDirection.CD_SE );

						WorldTile wallDownAndLeftOfMe = GetTileNeighbor( curT, CompassDirection.CD_SW );


						if ( null != wallToLeftOfMe && TerrainType.TT_FLOOR2 == wallToLeftOfMe.iTerrain )
						{
							curT.leftWallTerrain = TerrainType.TT_WALL2;
						}
						else if ( null != wallDownAndLeftOfMe && TerrainType.TT_FLOOR2 == wallDownAndLeftOfMe.iTerrain )
						{
							curT.leftWallTerrain = TerrainType.TT_WALL2;
						}
						else if ( null != wallToLeftOfMe && TerrainType.TT_FLOOR3 == wallToLeftOfMe.iTerrain )
						{
							curT.leftWallTerrain = TerrainType.TT_WALL3;
						}
						else if ( null != wallDownAndLeftOfMe && TerrainType.TT_FLOOR3 == wallDownAndLeftOfMe.iTerrain )
						{
							curT.leftWallTerrain = TerrainType.TT_WALL3;
						}
						else
						{
							curT.leftWallTerrain = TerrainType.TT_WALL;
						}


						if ( null != wallAheadOfMe && TerrainType.TT_FLOOR2 == wallAheadOfMe.iTerrain )
						{
							curT.rightWallTerrain = TerrainType.TT_WALL2;
						}
						else if ( null != wallUpandLeftOfMe && TerrainType.TT_FLOOR2 == wallUpandLeftOfMe.iTerrain )
						{
							curT.rightWallTerrain = TerrainType.TT_WALL2;
						}
						else if ( null != wallAheadOfMe && TerrainType.TT_FLOOR3 == wallAheadOfMe.iTerrain )
						{
							curT.rightWallTerrain = TerrainType.TT_WALL3;
						}
						else if ( null != wallUpandLeftOfMe && TerrainType.TT_FLOOR3 == wallUpandLeftOfMe.iTerrain )
						{
							curT.rightWallTerrain = TerrainType.TT_WALL3;
						}
						else
						{
							curT.rightWallTerrain = TerrainType.TT_WALL;
						}
					}
				}
			}


		}

		public void CastleGateDestroyed()
		{
			if ( false == bGateStillStanding)
			{
				return;
			}
			else
			{
				bGateStillStanding = false;

				string speedbark;
				foreach ( dmCreature c in wallSoldiers )
				{
					speedbark = dmUtilities.RollOnTable( "wall_guardian_gate_break_bark" );
					theGame.AddStringToLog("" + speedbark + "'^7");
				}
				if (null != commander)
				{
					commander.bActivated = true;
				}
				dmUtilities.theGame.StartSongAndDance( SongAndDanceType.castle_gate_down );

				dmUtilities.theGame.StopGameLogicUpdatingThisTick();
			}
		}

		
		
		public override void WriteToBinaryFile(ref BinaryWriter w)
		{
			w.Write(bGateStillStanding);
			
			//for ramming
			w.Write(ramDestinationLocation.X);
			w.Write(ramDestinationLocation.Y);

			w.Write( wallSoldiers.Count );
			foreach ( dmCreature c in wallSoldiers )
			{
				w.Write( c.m_id );
			}

			if ( null != commander )
			{
				w.Write( commander.m_id );
			}
			else
			{
				w.Write( (int)0 );
			}

			base.WriteToBinaryFile(ref w);
		}

		List<int> id_wallSoldiers;
		int id_commander;

		public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
		{
			bGateStillStanding = r.ReadBoolean();

			ramDestinationLocation.X = r.ReadInt32();
			ramDestinationLocation.Y = r.ReadInt32();

			int iNumWallGuards = r.ReadInt32();
			if ( 0 < iNumWallGuards )
			{
				id_wallSoldiers = new List<int>();
				for ( int i = 0; i < iNumWallGuards; i++ )
				{
					id_wallSoldiers.Add( r.ReadInt32() );
				}
			}
			id_commander = r.ReadInt32();

			base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
		}
		public override void PostLoadMapCleanup(dmGame theGame)
		{
			wallSoldiers = new List<dmCreature>();
			if ( null != id_wallSoldiers && 0 < id_wallSoldiers.Count )
			{
				foreach ( int id_soldier in id_wallSoldiers )
				{
					wallSoldiers.Add( (dmCreature)dmUtilities.GetGameActorByID( id_soldier ) );
				}
			}

			if ( 0 < id_commander )
			{
				commander = (dmMonster)dmUtilities.GetGameActorByID( id_commander );
			}

			base.PostLoadMapCleanup(theGame);
		}

		public override bool BossIsSlain( dmMonster boss )
		{
			dmAudio.StopMusic();
			dmAudio.PlayTrack( TrackListing.DUNGEON_VICTORY );
			dmAudio.QueueTrack( TrackListing.ACADEMY );

			dmDialogBox victoryDialog = new dmDialogBox();
			victoryDialog.strDialogText = "With the leader of the Conquering Warlords defeated, the Duke's army assaults the fortress! Before long, lordship over " + dunData.strName + " shifts back to the side of the Wise Selvri.";
			victoryDialog.dialogInstigator = theGame.dungeonMans;
			victoryDialog.iNumResponses = 1;
			victoryDialog.dialogResponses[0] = "*Nail*";
			theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
			theGame.SpawnDialog( victoryDialog );

			return true;
		}
	}
}
