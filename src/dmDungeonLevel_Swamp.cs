/*
 * Builds one swamp dungeon floor on a 90 by 90 tile map. InitializeFromData sizes the world and
 * sets up the lists. GenerateWorld then fills a base map and picks a layout by floor parity: even
 * floors grow a wandering chain of pools, and odd floors carve four blobs and a central pool,
 * drain swamp southward and scatter encounters. Swamp tiles are built with the PATH1 archetype and
 * then relabelled TT_SWAMP, and PostLoadMapCleanup repeats that after loading. IsFloorTile lets
 * swamp count as floor, both stair builders force their tile to floor first, and a boss kill
 * leaves a portal to the overworld.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace DungeonMans
{
	public class dmDungeonLevel_Swamp : dmDungeonLevel
	{
		protected List<WorldTile> SeedTiles;
		protected List<WorldTile> TreasureTiles;
		protected int MAX_FLOOR_SECTIONS;
		protected int MAX_FAILED_EXPANSIONS;
		/// <summary>
		/// Largest Y of any non-wall tile found by SpillSwampsSouth, then moved 5 rows north; it
		/// marks the middle of the swamp band and the row where RecursiveSwampDrain stops.
		/// </summary>
		private int iSouthernSwampEdgeY;

		public override void InitializeFromData(dmGame theGame)
		{
			iRoomCount = 1;
			iWorldSizeX = 90;
			iWorldSizeY = 90;
			
			InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);

			ListOfRooms = new List<dmDungeonRoom>();
			ListOfHalls = new List<dmDungeonHall>();
			SeedTiles = new List<WorldTile>();
			TreasureTiles = new List<WorldTile>();

			// The dice count grows with depth: floor 2 rolls "5d4", giving 17 to 32 sections.
			MAX_FLOOR_SECTIONS = 12 + dmUtilities.RollDice(1 + floorNum * 2 + "d4");
			MAX_FAILED_EXPANSIONS = 10000;
			
			bHasWanderingMonsters = true;
			base.InitializeFromData(theGame);
		}

		public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
		{
			DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);
			// Starts from a map filled with one terrain type taken from the dungeon data; the
			// layout methods carve into it.
			GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]);

			//even levels get a linear chain of swamps, odd levels an open swamp area.
			bool bEvenLevel = floorNum % 2 == 0;
			if (bEvenLevel)
			{
				GenerateLinearSwampArea();
			}
			else
			{
				GenerateOpenSwampArea();
			}
			
			int numRocks = 0;
			int numRockTryies = 0;
			int numRocksDesired = 0;
			while (numRocks < numRocksDesired && numRockTryies <1000)
			{
				numRockTryies++;
				LocValue newRockLoc = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
				WorldTile rockTargetTile = this.GetTile(newRockLoc);
				if (rockTargetTile != null && !rockTargetTile.IsWall() && rockTargetTile.IsEmpty())
				{
					numRocks++;
					SpawnActorProp(newRockLoc, "swamp_pile");
				}
			}

			numRocks = 0;
			numRockTryies = 0;
			// Places up to 20 snakes on empty swamp tiles, giving up after 1000 random picks.
			numRocksDesired = 20;
			while (numRocks < numRocksDesired && numRockTryies < 1000)
			{
				numRockTryies++;
				LocValue newRockLoc = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
				WorldTile rockTargetTile = this.GetTile(newRockLoc);
				if (rockTargetTile!=null && rockTargetTile.iTerrain == TerrainType.TT_SWAMP && rockTargetTile.IsEmpty())
				{
					numRocks++;
					
					// numRocks has already been incremented, so odd counts give spitting snakes
					// and even counts give slimesnakes, ten of each when all 20 land.
					if(numRocks%2 == 0)
					{
						SpawnCreature(newRockLoc, "oozing_slimesnake");
					}
					else
					{
						SpawnCreature(newRockLoc, "spitting_swamp_snake");
					}
					
				}
			}

			// These finishing steps run after all carving and spawning; ApplyWallAndFloorVariants
			// turns leftover blank tiles into swamp before the render tiles are built from the
			// final terrain.
			FinalizeDownStairwellCount();
			ApplyWallAndFloorVariants();
			GenerateRenderTiles();
			CreateOokRenderDataForTiles();
		}

		private void GenerateOpenSwampArea()
		{			
			List<int> allFloorCenters = new List<int>();
			List<int> floorCenters = new List<int>();

			//generate 4 blobs in center
			GenerateFilledCircularArea(GetTile(20, 20), 10, floorCenters, false);
			// Only the four outer blobs feed allFloorCenters; the endpoints of the radius-15
			// swampy pool at (30,30) are not added, so the carving loop picks among the outer
			// blobs' endpoints.
			dmUtilities.AddAllItemsFrom(allFloorCenters, floorCenters);
			floorCenters.Clear();
			GenerateFilledCircularArea(GetTile(40, 20), 10, floorCenters, false);
			dmUtilities.AddAllItemsFrom(allFloorCenters, floorCenters);
			floorCenters.Clear();
			GenerateFilledCircularArea(GetTile(20, 40), 10, floorCenters, false);
			dmUtilities.AddAllItemsFrom(allFloorCenters, floorCenters);
			floorCenters.Clear();
			GenerateFilledCircularArea(GetTile(40, 40), 10, floorCenters, false);
			dmUtilities.AddAllItemsFrom(allFloorCenters, floorCenters);
			floorCenters.Clear();
			GenerateFilledCircularArea(GetTile(30, 30), 15, floorCenters, true);

			//delete some of them!
			int iTries = 0;
			int iRemoved = 0;
			// Exactly 15 carves happen unless the 1000 tries run out first; each one targets a
			// random stored endpoint.
			while (iTries < 1000 && iRemoved < 15)
			{
				iTries++;
				int randint = dmUtilities.RandomInt() % allFloorCenters.Count;
				WorldTile pointToDelete = GetTile(allFloorCenters[randint]);
				if (pointToDelete != null)
				{
					//carve a smaller ring or filled swampy circle over it
					int chanceToSplit = dmUtilities.RollDice("1d10");
					// Rolls of 1 to 4 (40%) lay a ring and 5 to 10 lay a swampy filled circle,
					// both with a radius of 3 to 5.
					if (chanceToSplit < 5)
					{
						GenerateCircularArea(pointToDelete, dmUtilities.RollDice("1d3+2"), floorCenters, 0.002f);
					}
					else
					{
						GenerateFilledCircularArea(pointToDelete, dmUtilities.RollDice("1d3+2"), floorCenters, true);
					}
					
					iRemoved++;
					floorCenters.Clear();					
				}
			}

			//spill swamps southward
			SpillSwampsSouth();

			//place a downward staircase
			dmGateway downStairs = null;
			// iTries keeps its count from the carving loop, so this search uses only the attempts
			// left out of 1000.
			while (downStairs == null && iTries < 1000)
			{
				iTries++;
				LocValue newStairLoc = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
				WorldTile newStairTile = this.GetTile(newStairLoc);
				if (newStairTile != null && !newStairTile.IsWall() && newStairTile.IsEmpty())
				{
					ChangeTileToArchetype(ref newStairTile, TerrainType.TT_FLOOR, false);
					downStairs = this.BuildDownStairway(newStairTile.Location);                    
				}
			}                    

			//make sure it didn't fail and fall back to a fixed spot
			if(downStairs == null)
			{
				downStairs = this.BuildDownStairway(new LocValue(34, 35));                
			}
            //for boss level, make the boss level!
            if (floorNum == 4)
            {
                // On floor 4 the down stairs lead to the boss lair, set through the generation
                // data and archetype names on the gateway.
                downStairs.areaGenerationData = "swamp_boss_dungeon_data";
                downStairs.worldArchetypeToLoad = "dmDungeonLevel_SwampBossLair";
            }

            //place an upward staircase
            LocValue upStairLoc = new LocValue();
			upStairLoc.Invalidate();
			iTries = 0;
			while (!upStairLoc.IsValid() && iTries < 1000)
			{
				iTries++;
				LocValue newStairLoc = new LocValue(dmUtilities.RandomInt() % iWorldSizeX, dmUtilities.RandomInt() % iWorldSizeY);
				WorldTile newStairTile = this.GetTile(newStairLoc);
				// The up stairs must be at least 7 tiles from the down stairs.
				if (newStairTile != null && !newStairTile.IsWall() && newStairTile.IsEmpty() && 
					newStairTile.Location.FlatTileDistanceFrom(downStairs.Location) >= 7)
				{
					ChangeTileToArchetype(ref newStairTile, TerrainType.TT_FLOOR, false);
					upStairLoc = newStairTile.Location;
				}
			}
			
			//failsafe that always puts it somewhere
			if (!upStairLoc.IsValid())
			{
				this.BuildUpStairway(new LocValue(36, 35));
			}
			else
			{
				this.BuildUpStairway(upStairLoc);
			}
			
			//seed monsters, lots of them, in groups all over
			for(CompassDirection i=CompassDirection.CD_N; i<= CompassDirection.CD_NW; i++)
			{
				// Each compass direction from CD_N through CD_NW, in enum order, gets two
				// encounters 9 to 17 tiles (2d5+7) out from (30,30) along that direction, each in
				// a 6 by 6 area.
				Vector2 vect = dmUtilities.GetVectorFromCompassDirection(i);
				for(int j=0; j < 2; j++)
				{					
					Vector2 vectScaled = vect * dmUtilities.RollDice("2d5+7");
					dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(30+(int)vectScaled.X, 30+(int)vectScaled.Y), 6, 6, this);
				}
			}
		}

		/// <summary>
		/// Walks from (10,10) in random steps until the centre's X or Y reaches 80, laying one pool
		/// per step; the up stairs go near the start and the down stairs near the last pool.
		/// </summary>
		private void GenerateLinearSwampArea()
		{
			List<int> allFloorCenters = new List<int>();
			List<int> floorCenters = new List<int>();

			dmGateway downStairs;

			//build a linear chain of swamps.
			Vector2 prevCenter = new Vector2(10,10);
			Vector2 startCenter = prevCenter;
			Vector2 currCenter = prevCenter;			
			bool bSparse = false;
			int iLoops = 0;

			while (currCenter.X < iWorldSizeX - 10 && currCenter.Y < iWorldSizeY - 10)
			{
                int iRepeats = 0;
                prevCenter = currCenter;
				int swampRadius = 0;
				int iForkroll = dmUtilities.RollDice("1d10");
				
				// Steps alternate: a sparse step lays a plain filled circle of radius 3 to 6 with
				// no encounters, and every other step lays either a ring or a swampy filled
				// circle.
				if(bSparse)
				{
					//put a sparse loose set of pools next area
					swampRadius = 2 + dmUtilities.RollDice("1d4");
					GenerateFilledCircularArea(GetTile((LocValue)prevCenter), swampRadius, floorCenters, false);
					iRepeats = 0;
				}
				else if(iForkroll < 3)
				{
					//make a sparse set of pools going away from main path
					swampRadius = 3 + dmUtilities.RollDice("2d4");
					GenerateCircularArea(GetTile((LocValue)prevCenter), swampRadius, floorCenters, 0.002f);
					// A ring has a radius of 5 to 11 and gets 1 + radius/3 encounters, e.g. radius
					// 9 gives 4.
					iRepeats = 1 + swampRadius / 3;					
				}
				else
				{
					swampRadius = 3 + dmUtilities.RollDice("1d4");				
					GenerateFilledCircularArea(GetTile((LocValue)prevCenter), swampRadius, floorCenters, true);
					// A swampy pool has a radius of 4 to 7 and gets 1 + radius/6 encounters, so 1
					// or 2.
					iRepeats = 1 + swampRadius / 6;
				}
					
				
				// The first pool, where the up stairs are placed, gets no encounters.
				if(iLoops != 0)
				{
					while(iRepeats > 0)
					{
						dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile((LocValue)prevCenter), swampRadius, swampRadius, this);
						--iRepeats;
					}
				}

				iLoops++;

				//alternate sparse/not sparse
				bSparse = !bSparse;

                //get next direction to go
                Vector2 newDir = new Vector2((float)dmUtilities.RandomDouble(), (float)dmUtilities.RandomDouble());
                newDir.Normalize();
                // Step length is the radius plus 1 or 2, e.g. radius 5 with a roll of 2 moves the
                // centre 7 tiles, so consecutive pools stay close together.
                newDir = newDir * (swampRadius + dmUtilities.RollDice("1d2"));
                currCenter = prevCenter + newDir;                
            }

			// prevCenter is the last pool laid, because currCenter has already stepped outside the
			// loop bounds.
			downStairs = this.BuildDownStairway(GetStairAreaNear(prevCenter));
            //for boss level, make the boss level!
            if (floorNum == 4)
            {
                downStairs.areaGenerationData = "swamp_boss_dungeon_data";
                downStairs.worldArchetypeToLoad = "dmDungeonLevel_SwampBossLair";
            }
            
            this.BuildUpStairway(GetStairAreaNear(startCenter));

		}

		/// <summary>
		/// Returns the centre if it is an existing non-wall tile; otherwise it retries random spots
		/// from -5 to +6 tiles off the centre on each axis until one qualifies.
		/// </summary>
		private LocValue GetStairAreaNear(Vector2 vCenter)
		{
			LocValue startStairLoc = (LocValue)vCenter;
			WorldTile candidateTile = this.GetTile(startStairLoc);
			while(candidateTile == null || candidateTile.IsWall())
			{
				startStairLoc.X = (int)vCenter.X - 6 + dmUtilities.RollDice("1d12");
				startStairLoc.Y = (int)vCenter.Y - 6 + dmUtilities.RollDice("1d12");
				candidateTile = this.GetTile(startStairLoc);
			}	

			return startStairLoc;
		}

		/// <summary>
		/// Sets the tile to floor before the base builder runs, so stairs placed on a wall or swamp
		/// tile still stand on floor.
		/// </summary>
		protected override int BuildUpStairway(LocValue location)
		{
			ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR, false);
			return base.BuildUpStairway(location);
		}

		protected override dmGateway BuildDownStairway(LocValue location)
		{
			ChangeTileToArchetype(location.X, location.Y, TerrainType.TT_FLOOR, false);
			return base.BuildDownStairway(location);			
		}
		
		/// <summary>
		/// Every tile still blank after generation becomes swamp terrain before the base variants
		/// pass runs.
		/// </summary>
		public override void ApplyWallAndFloorVariants()
		{
			for (int i = 0; i < iMaxTiles; i++)
			{
				WorldTile theTile = GetTile(i);
				if (theTile != null && theTile.iTerrain == TerrainType.TT_BLANK)
				{
					theTile.iTerrain = TerrainType.TT_SWAMP;
				}
			}			
			base.ApplyWallAndFloorVariants();
		}

		public override void PostLoadMapCleanup(dmGame theGame)
		{
            //rebuild swamp tiles as path1 tiles to match adjacency, keeping them swamp
			for (int i = 0; i < iMaxTiles; i++)
			{
				WorldTile theTile = GetTile(i);
				if (theTile != null)
				{
					if (theTile.iTerrain == TerrainType.TT_SWAMP)
					{
						// The swamp label is restored after the archetype change, the same
						// PATH1-then-swamp pattern used during generation.
						ChangeTileToArchetype(theTile.iTileID, TerrainType.TT_PATH1, true);
						theTile.iTerrain = TerrainType.TT_SWAMP;
					}
				}
			}
			// Render tiles are rebuilt from the restored terrain before the base cleanup runs;
			// wandering monsters are then switched on, as in InitializeFromData.
			GenerateRenderTiles();
			base.PostLoadMapCleanup(theGame);
			
			bHasWanderingMonsters = true;
		}

		/// <summary>
		/// Lays a ring of radius iStartRoomRadius at startTile, then a room further along X when
		/// bEast is set or along Y otherwise, then recurses from beyond that room with one fewer
		/// try and the hall width as the next ring radius. It stops on zero tries or a null or
		/// clipped tile, or right after the ring when one try remains. Southward steps also start
		/// an eastward branch with 3 to 6 tries. Eastward example: radius 5, width 6 and room
		/// radius 7 put the room centre 12 tiles east and the next step 25 tiles east.
		/// </summary>
		public void GenerateSwampCavernChain(WorldTile startTile, int iTriesRemaining, int iStartRoomRadius, bool bEast)
		{
			if (iTriesRemaining == 0)
			{
				return;
			}

			if (startTile == null || startTile.bClipped)
			{
				return;
			}

			List<int> roomFilledTiles = new List<int>();

			int iHallLength = iStartRoomRadius;
			int iWidth = dmUtilities.RollDice("1d4+3");
			// East rooms have a radius of 4 to 10 and southward rooms 3 or 4; the filled circle
			// adds 1 to that.
			int iNewRoomRadius = bEast ? dmUtilities.RollDice("2d4+2") : dmUtilities.RollDice("1d2+2");

			GenerateCircularArea(startTile, iHallLength, roomFilledTiles, 0.002f);

			if(iTriesRemaining == 1)
			{
				return;
			}
			// The cross-axis roll 1d5-2 gives -1 to 3 tiles of jitter, which the next step's start
			// keeps.
			Microsoft.Xna.Framework.Vector2 newRoomCenterOffset = bEast ? new Microsoft.Xna.Framework.Vector2(iHallLength+iNewRoomRadius, dmUtilities.RollDice("1d5-2")):
																new Microsoft.Xna.Framework.Vector2(dmUtilities.RollDice("1d5-2"), iHallLength+iNewRoomRadius);

			WorldTile newRoomCenterTile = GetTile(startTile.Location + newRoomCenterOffset);
			if (newRoomCenterTile == null || newRoomCenterTile.bClipped)
			{
				return;
			}

			//make them swampy
			bool bIsSwampCircle = dmUtilities.RollDice("1d10") < (bEast ? 6 : 4) ;
			GenerateFilledCircularArea(newRoomCenterTile, iNewRoomRadius+1, roomFilledTiles, bIsSwampCircle);

			newRoomCenterOffset = bEast ? new Microsoft.Xna.Framework.Vector2(iHallLength + iWidth + iNewRoomRadius * 2, newRoomCenterOffset.Y) :
										  new Microsoft.Xna.Framework.Vector2(newRoomCenterOffset.X, iHallLength + iWidth + iNewRoomRadius * 2);
			WorldTile endOfHallCircle = GetTile(startTile.Location + newRoomCenterOffset);

			if (!bEast)
			{
				Microsoft.Xna.Framework.Vector2 branchPointOffset = new Microsoft.Xna.Framework.Vector2(iHallLength, dmUtilities.RollDice("1d5-2"));
				WorldTile branchPoint = GetTile(startTile.Location + branchPointOffset);
				this.GenerateSwampCavernChain(branchPoint, dmUtilities.RollDice("1d4+2"), iWidth, true);
			}

			// A null endOfHallCircle is caught by the null check at the top of the next call.
			GenerateSwampCavernChain(endOfHallCircle, iTriesRemaining - 1, iWidth, bEast);
		}

		/// <summary>
		/// The scan covers the square from centre-radius to centre+radius-1 on each axis. A floor
		/// tile there is changed only if the wall check at distance 2 finds no walls. With
		/// bMakeSwampy each such tile becomes swamp on rolls of 1 to 8 (80%) and wall otherwise;
		/// without it every such tile becomes wall.
		/// </summary>
		public virtual void GenerateFilledCircularArea(WorldTile center, int radius, List<int> endPoints, bool bMakeSwampy)
		{			
			//start with a circle in the center
			GenerateCircularArea(center, radius, endPoints, 0.002f);
			
			//then fill it in
			//loop over all tiles within the radius of the center,
			//fill in all floor tiles that have no walls near them
			List<int> tilesToChange = new List<int>();
			for(int i=center.Location.X-radius;i<center.Location.X+radius;i++)
			{
				for(int j=center.Location.Y-radius;j<center.Location.Y+radius;j++)
				{
					WorldTile tileCheck = GetTile(i,j);
					if(tileCheck != null)
					{
						if(tileCheck.iTerrain == TerrainType.TT_FLOOR)
						{
							if(!SlowlyCheckToSeeIfWallsAreNearThisTile(tileCheck, 2))
							{
								tilesToChange.Add(tileCheck.iTileID);								
							}
						}
					}
				}
			}

			// IDs are collected before any change, so the wall checks read the map as the ring
			// left it, not a half-converted one.
			foreach(int iTileToChange in tilesToChange)
			{
				if(bMakeSwampy && dmUtilities.RollDice("1d10") < 9)
				{
					ChangeTileToArchetype(iTileToChange, TerrainType.TT_PATH1, false);
					GetTile(iTileToChange).iTerrain = TerrainType.TT_SWAMP;
				}
				else
				{
					ChangeTileToArchetype(iTileToChange, TerrainType.TT_WALL, false);
				}
			}
		}

		/// <summary>
		/// Finds the southernmost non-wall row, lays a ragged three-row swamp band five rows above
		/// it across X 20 to 49, and drains swamp south from the lower edges of existing paths
		/// toward that band.
		/// </summary>
		private void SpillSwampsSouth()
		{
			//no vertical bound, find the most southern wall and then pour swaaaaaaamp.
			List<int> swampEndpoints = new List<int>();

			foreach (WorldTile thisTile in worldTileData)
			{
				if (thisTile == null) { continue; }
				//save all endpoints to pour swamps from, mark new lowest wall.
				if (!thisTile.IsWall() && thisTile.Location.Y > iSouthernSwampEdgeY)
				{
					iSouthernSwampEdgeY = thisTile.Location.Y;
				}

				if(thisTile.pathTerrain != TerrainType.TT_BLANK)
				{					
					WorldTile endSwampTile = this.GetTileNeighbor(thisTile, CompassDirection.CD_S);
					// Endpoints are path tiles whose south neighbour has no path, kept on rolls of
					// 1 to 6 (60%).
					if (endSwampTile.pathTerrain == TerrainType.TT_BLANK && dmUtilities.RollDice("1d10") < 7)
					{
						swampEndpoints.Add(thisTile.iTileID);
					}
				}
			}

			//lay three rows of swamp along the southern edge
			iSouthernSwampEdgeY -= 5;
			for (int i = 20; i < 50; i++)
			{				
				//copying paths to swamps
				if (dmUtilities.RollDice("1d10") < 7)
				{
					ChangeTileToArchetype(i, iSouthernSwampEdgeY, TerrainType.TT_PATH1, true);
					GetTile(i,iSouthernSwampEdgeY).iTerrain = TerrainType.TT_SWAMP;
				}

				if(dmUtilities.RollDice("1d10") < 7)
				{					
					ChangeTileToArchetype(i, iSouthernSwampEdgeY-1, TerrainType.TT_PATH1, true);
					GetTile(i,iSouthernSwampEdgeY-1).iTerrain = TerrainType.TT_SWAMP;
				}

				if(dmUtilities.RollDice("1d10") < 7)
				{					
					ChangeTileToArchetype(i, iSouthernSwampEdgeY+1, TerrainType.TT_PATH1, true);
					GetTile(i,iSouthernSwampEdgeY+1).iTerrain = TerrainType.TT_SWAMP;
				}
			}
			
			//go over new swamp endpoints, spill swamps southward with some randomness.			
			foreach(int endTileID in swampEndpoints)
			{
				// Each endpoint starts with 100 drain points.
				RecursiveSwampDrain(GetTile(endTileID), 100);
			}
		}

		/// <summary>
		/// Each step fills southern neighbours of swampTile and then recurses into the chosen
		/// target tile. It stops when the points run out, when the tile is at or past
		/// iSouthernSwampEdgeY, or when the target is missing, clipped or already has path terrain,
		/// so a drain ends where it meets an existing path.
		/// </summary>
		private void RecursiveSwampDrain(WorldTile swampTile, int iDrainPointsRemaining)
		{
			if(iDrainPointsRemaining <= 0)
			{
				return;
			}
			if(swampTile.Location.Y >= iSouthernSwampEdgeY)
			{
				return;
			}

			//pick a southward direction to drain in
			CompassDirection directionToDrain = (CompassDirection)(dmUtilities.RollDice("1d3") + 2);
			WorldTile drainTargetTile = GetTileNeighbor(swampTile, directionToDrain);
			if (drainTargetTile == null || drainTargetTile.bClipped || drainTargetTile.pathTerrain != TerrainType.TT_BLANK)
			{ 
				return; 
			}

			//fill the drain direction, and randomly the other southward neighbors.
			for (CompassDirection i = CompassDirection.CD_SE; i <= CompassDirection.CD_SW; i++)
			{
				// The drain direction is filled whenever it falls in the CD_SE to CD_SW range;
				// each other direction in that range is filled on rolls of 1 to 6.
				if (i == directionToDrain || dmUtilities.RollDice("1d10") < 7)
				{
					WorldTile fillTile = GetTileNeighbor(swampTile, i);
					ChangeTileToArchetype(ref fillTile, TerrainType.TT_PATH1, true);
					fillTile.iTerrain = TerrainType.TT_SWAMP;
				}
			}

			//decrement and go to the next part of the waterway
			iDrainPointsRemaining -= dmUtilities.RollDice("1d9-3");
			RecursiveSwampDrain(drainTargetTile, iDrainPointsRemaining);
		}

		public override bool IsFloorTile(WorldTile checkTile)
		{
			if (checkTile == null)
			{
				return false;
			}

			// Swamp counts as floor here; every other tile uses the base rule.
			if (checkTile.iTerrain == TerrainType.TT_SWAMP)
			{
				return true;
			}

			return base.IsFloorTile(checkTile);
		}

		/// <summary>
		/// Places a portal that sends the hero to the overworld on the boss's tile, or beside the
		/// hero when the boss location is invalid or more than 10 tiles away.
		/// </summary>
		public override void OnBossKilled(dmMonster boss)
		{
			LocValue bossLoc = boss.Location;
			dmHero theHero = theGame.dungeonMans;

			dmGateway endLevelReward = (dmGateway)theGame.SpawnActorFromArchetype("post_boss_portal");
			endLevelReward.bSendToOverworld = true;			
            if (!bossLoc.IsValid() || bossLoc.FlatTileDistanceFrom(theHero.Location) > 10)
            {
                endLevelReward.Location = this.FindClearSpaceAdjacentTo(theHero.Location, false, true);
            }
            else
            {
                endLevelReward.Location = bossLoc;
            }

			// Blocking actors that are not creatures are collected first and removed in a separate
			// pass, so nothing is removed while the tile's object list is being walked; creatures
			// stay in place.
			List<dmActor> bossObstructions = new List<dmActor>();
			List<dmActor> actorsInTargetTile = this.GetTile(endLevelReward.Location).ContainedObjects();
			foreach (dmActor obstruction in actorsInTargetTile)
			{
				if (obstruction != null && !(obstruction is dmCreature) && obstruction.bBlockTileEntry)
				{
					//if there's a non-creature object in the way of our gateway, remove it temporarily.
					bossObstructions.Add(obstruction);
				}
			}

            foreach (dmActor obstruction in bossObstructions)
            {
                obstruction.RemoveMeFromGame(theGame);
            }

            AddObjectToTile(endLevelReward, endLevelReward.Location.X, endLevelReward.Location.Y);		
		}
	}
}
