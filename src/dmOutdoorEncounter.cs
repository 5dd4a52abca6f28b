using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

#if WINDOWS
using System.Windows.Forms;
#endif

namespace DungeonMans
{
	public class dmOutdoorEncounter : dmDungeonLevel
	{
		protected dmActor treeArchStamp;

		public override int GetSightRadiusForMapType()
		{
			return 20;
		}

		public virtual LocValue GetAmbushPlayerStart()
		{
			return new LocValue(0, 0);
		}

		public void AddTree( int x, int y )
		{
			dmActor foo = theGame.SpawnActorFromArchetype( genData.treeActorType + "_01", -1, treeArchStamp);

			foo.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice("1d22+4") * -1;
			foo.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice("1d22-11");

			WorldTile t = GetTile( x, y );
			
			foo.Location = t.Location;
			AddObjectToTile( foo, t );
			
			treeArchStamp = foo;
		}

		public void AddTree( WorldTile treeTile )
		{
			dmActor foo = theGame.SpawnActorFromArchetype( genData.treeActorType + "_01", -1, treeArchStamp);

			foo.iVerticalOffsetFromBottomOfSprite = dmUtilities.RollDice("1d22+4") * -1;
			foo.iHorizontalOffsetFromLeftOfTile = dmUtilities.RollDice("1d22-11");
			
			foo.Location = treeTile.Location;
			AddObjectToTile( foo, treeTile );
			
			treeArchStamp = foo;
		}

		public virtual void PlaceEncountersInField()
		{
		}

		// Open, lit and explored ground of the area's first terrain type, with the unseen way back to the overworld at 0,0.
		protected void FillWithOpenGroundAndHiddenWayOut()
		{
			FillWithOpenGround();

			gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
			gatewayOutOfArea.Location.X = 0;
			gatewayOutOfArea.Location.Y = 0;
			gatewayOutOfArea.bDontDrawMe = true;
			AddObjectToTile(gatewayOutOfArea, 0, 0);
		}

		// Open, lit and explored ground of the area's first terrain type over the whole area. Tiles are stored row-major:
		// index 45 is X=5, Y=1 on a 40-wide map.
		protected void FillWithOpenGround()
		{
			worldTileData = new WorldTile[iMaxTiles];
			for (int i = 0; i < iMaxTiles; i++)
			{
				worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
				worldTileData[i].iTileID = i;
				worldTileData[i].Location.X = i % iWorldSizeX;
				worldTileData[i].Location.Y = i / iWorldSizeX;
				worldTileData[i].bExplored = true;
				worldTileData[i].bHasHeroLOS = true;
				worldTileData[i].bIsLit = true;
				worldTileData[i].fBrightness = 1.0f;
				worldTileData[i].iXVariance = GetOutdoorWildGrassTileVariance();
			}
		}

		public override void PostLoadMapCleanup(dmGame theGame)
		{
			base.PostLoadMapCleanup(theGame);

			AddPolymorphicActorArcToUpdate("obstacle_barricade");
		}
		public virtual dmMonster SpawnBarricade( LocValue spawnLoc, int iType, bool bLoadedFromTextFile  )
		{
			return SpawnBarricade(spawnLoc.X, spawnLoc.Y, iType, bLoadedFromTextFile);
		}

		public virtual dmMonster SpawnBarricade( int x, int y, int iType, bool bLoadedFromTextFile )
		{
			iType = 0;
			dmMonster barricade = (dmMonster)SpawnActorProp(x,y, "obstacle_barricade");

			barricade.sprite.xLoc = (iType % 3) * 64;
			if ( true == bLoadedFromTextFile )
			{
				if ( iType >= 6 )
				{
					barricade.sprite.yLoc = 0;
				}
				else if ( iType >= 3 )
				{
					barricade.sprite.yLoc = 64;
				}
				else
				{
					barricade.sprite.yLoc = 128;
				}				
			}
			else
			{
				barricade.sprite.yLoc = (iType / 3) * 64;
			}

			return barricade;
		}	

		public override void EndOfHeroTurnUpdate()
		{
			if ( null != theGame.dungeonMans )
			{
				CheckHeroExit(theGame.dungeonMans.Location.X, theGame.dungeonMans.Location.Y);
			}
			
			base.EndOfHeroTurnUpdate();
		}


		public virtual bool CheckHeroExit( int iXLoc, int iYLoc )
		{
			if ( iXLoc < 2 || (iWorldSizeX - iXLoc) < 2 || iYLoc < 2 || (iWorldSizeY - iYLoc) < 2 )
			{
				string[] responses = { "Yes", "" };
				dmDialogBox leaveAreaDialog = new dmDialogBox(theGame.dungeonMans, "Do you want to exit the area, " + levelName + "?", responses);
				theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_LeaveArea;
				leaveAreaDialog.bUseSmallBox = true;
				theGame.SpawnDialog( leaveAreaDialog );
				return false;
			}
			else
			{
				return true;
			}
		}

		public override string GenerateEpitaphBasedOnDungeonDeath( dmHero victim, dmActor killer)
		{
			string sEpitaph = "" + theGame.strPlayerName + "^7 the level " + theGame.dungeonMans.iLevel + " " +
				theGame.dungeonMans.strFriendlyClassName + "" + theGame.theCurrentLevel.levelName + ".";
			sEpitaph += "\n\n\" . ^1 " + killer.Name + "";
			return sEpitaph;
		}
		
		public override int DetermineThreatFromLocation(int xLoc, int yLoc)
		{
			return iActualThreat;
		}
		
		public override void HandleDeadHero(dmHero victim, dmActor killer)
		{
			LocValue foundSpotToPutDungeon = theGame.lastOverworldPosition;
			
			wgWorldData overworld = theGame.theWorld;
			
			foundSpotToPutDungeon.Invalidate();
			
			int iBailcountOutOfWhileLoop = 100;
			bool foundTile = false;
			while ( iBailcountOutOfWhileLoop > 0 && foundTile == false )
			{
				foundSpotToPutDungeon.X = theGame.lastOverworldPosition.X + (dmUtilities.RollDice( "1d8" ) - 4);
				foundSpotToPutDungeon.Y = theGame.lastOverworldPosition.Y + (dmUtilities.RollDice( "1d8" ) - 4);
				iBailcountOutOfWhileLoop--;
				
				WorldTile possibleTile = overworld.GetTile( foundSpotToPutDungeon );
				if ( null != possibleTile && false == possibleTile.bClipped && possibleTile.IsEmpty() && possibleTile.iTerrain != TerrainType.TT_WATER && possibleTile.iTerrain != TerrainType.TT_MOUNTAIN && possibleTile.iTerrain != TerrainType.TT_ROAD && possibleTile.iTerrain != TerrainType.TT_CORRUPT_PLAINS && possibleTile.iTerrain != TerrainType.TT_CORRUPT_CRYSTAL )
				{
					foundTile = true;
				}
			}
			
			int newdungeonindex = dmGazetteer.GenerateDungeonEntryForLocation( overworld.GetTile(foundSpotToPutDungeon), DetermineThreatFromLocation(victim.Location) );
			GazetteerDungeonEntry newEntry = dmGazetteer.GetGDEForDungeon( newdungeonindex );
			dmDungeonData newDungeonData = (dmDungeonData)theGame.GetGenerationDataArchetype( newEntry.dungeonArchetype );
			
			RecordOfPlayerCharacter victimRecord = dmGazetteer.GetRecordOfPlayerCharacter(victim.Name);
			
			victimRecord.iDeathLocation_Floor = 1;
			victimRecord.iDeathLocation_GDE_ID = newdungeonindex;
			newEntry.status = LocationStatus.unavenged; 
			
			if ( null == newEntry.strDefeatedDungeonmens )
			{
				newEntry.strDefeatedDungeonmens = new List<string>();	
			}
			newEntry.strDefeatedDungeonmens.Add( victim.Name );

			if ( true == killer.ShouldReactToKillingHero(victim) )
			{
				dmCreature killerAsCreature = (dmCreature)killer;
				newEntry.strNameOfDungeonBoss = killerAsCreature.GenerateAndAssignName();
				newEntry.strArchetypeOfDungeonBoss = killerAsCreature.ArchetypeName;
				newEntry.bCanBeClaimedByDmansKiller = false;	
			}
			
			newEntry.bNeedsToBeAddedToOverworld = true;
			
			theGame.strEpitaph = GenerateEpitaphBasedOnDungeonDeath(victim, killer);
		}

	}
}
