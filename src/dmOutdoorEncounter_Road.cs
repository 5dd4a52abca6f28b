using System;
using System.Collections.Generic;

namespace DungeonMans
{
    /// <summary>
    /// A stretch of overworld road, 60x27: the road runs west to east over rows 10..16 with
    /// wilderness (trees, bushes, rocks) on both verges. Subclasses such as the roadblock put
    /// their obstacles and foes on the road.
    /// </summary>
    public class dmOutdoorEncounter_Road : dmOutdoorEncounter
    {
        protected const int kRoadTop = 10;
        protected const int kRoadBottom = 16;

        public override void InitializeFromData(dmGame theGame)
        {
            iWorldSizeX = 60;
            iWorldSizeY = 27;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            FillWithOpenGroundAndHiddenWayOut();
            for (int i = kRoadTop * iWorldSizeX; i < (kRoadBottom + 1) * iWorldSizeX; i++)
            {
                ChangeTileToArchetype(i, TerrainType.TT_ROAD, false);
            }

            // A normal start walks in from the west end of the road; any other start is mid-road.
            int iRoadMiddle = (kRoadTop + kRoadBottom) / 2;
            if ((int)theGame.oe_startCondition == 0)
            {
                startLocation = new LocValue(3, iRoadMiddle);
            }
            else
            {
                startLocation = new LocValue(iWorldSizeX / 2, iRoadMiddle);
            }

            // The verges thicken with distance from the road: 1d10 against the rows away from it.
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile w = GetTile(i);
                int iAway = Math.Max(kRoadTop - w.Location.Y, w.Location.Y - kRoadBottom);
                if (iAway < 2 || !w.IsEmpty() || dmUtilities.RollDice("1d10") > iAway + 1)
                {
                    continue;
                }

                int r = dmUtilities.RollDice("1d10");
                if (r <= 6)
                {
                    AddTree(w);
                }
                else if (r <= 8)
                {
                    SpawnActorProp(w, "outdoor_bush");
                }
                else
                {
                    SpawnActorProp(w, "outdoor_rock");
                }
            }

            PlaceEncountersInField();

            LightEverything(true);
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
        }

        public override void PlaceEncountersInField()
        {
            // Groups wait at the east end of the road, past the columns (10..49) where a roadblock lays its barricades.
            dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(iWorldSizeX - 7, kRoadTop + 1), 2, 2, this);
            dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, GetTile(iWorldSizeX - 7, kRoadBottom - 1), 2, 2, this);
            base.PlaceEncountersInField();
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            return startLocation;
        }

        public override LocValue GetAmbushPlayerStart()
        {
            return new LocValue(iWorldSizeX / 2, (kRoadTop + kRoadBottom) / 2);
        }
    }
}
