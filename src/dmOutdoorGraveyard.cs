using System;
using System.Collections.Generic;
using System.IO;

namespace DungeonMans
{
    /// <summary>
    /// An overworld graveyard, 40x40: rows of grave statues in a ring of trees, with the entrance
    /// of its crypt (a dmDungeonLevel_Crypt with a gazetteer entry of its own) in the middle.
    /// The crypt's first up stairway leads back here.
    /// </summary>
    public class dmOutdoorGraveyard : dmOutdoorEncounter
    {
        // Dungeon data of the crypt under every graveyard.
        public const string kCryptDataArchetype = "crypt_dungeon_data";

        LocValue cryptEntrance;

        public override void InitializeFromData(dmGame theGame)
        {
            iWorldSizeX = 40;
            iWorldSizeY = 40;
            iMaxTiles = iWorldSizeX * iWorldSizeY;

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            FillWithOpenGroundAndHiddenWayOut();

            if ((int)theGame.oe_startCondition == 0)
            {
                startLocation = new LocValue(4, iWorldSizeY / 2);
            }
            else
            {
                startLocation = new LocValue(iWorldSizeX / 2 - 6, iWorldSizeY / 2);
            }
            cryptEntrance = new LocValue(iWorldSizeX / 2, iWorldSizeY / 2);

            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile w = GetTile(i);
                int x = w.Location.X;
                int y = w.Location.Y;
                int iEdge = Math.Min(Math.Min(x, y), Math.Min(iWorldSizeX - 1 - x, iWorldSizeY - 1 - y));
                if (!w.IsEmpty() || w.Location.FlatTileDistanceFrom(startLocation) < 3 || w.Location.FlatTileDistanceFrom(cryptEntrance) < 3)
                {
                    continue;
                }

                // Thick woods on the rim, graves in every third column and row inside it; the
                // west path to the start stays open.
                if (iEdge < 4 && y != iWorldSizeY / 2)
                {
                    if (dmUtilities.RollDice("1d10") > iEdge * 2)
                    {
                        AddTree(w);
                    }
                }
                else if (iEdge >= 6 && x % 3 == 0 && y % 3 == 0 && dmUtilities.RollDice("1d10") <= 7)
                {
                    SpawnActorProp(w, "graveyard_statue");
                }
            }

            BuildCryptEntrance();

            PlaceEncountersInField();

            LightEverything(true);
            ApplyWallAndFloorVariants();
            GenerateRenderTiles();
            CreateOokRenderDataForTiles();
        }

        private void BuildCryptEntrance()
        {
            // The crypt is listed at the graveyard's place on the overworld.
            WorldTile entryTile = GetTile(cryptEntrance);
            WorldTile mapTile = myGDE != null ? theGame.theWorld.GetTile(myGDE.location) : null;
            int id = dmGazetteer.GenerateDungeonEntryForLocation(mapTile ?? entryTile, iActualThreat, kCryptDataArchetype);
            GazetteerDungeonEntry gde = dmGazetteer.GetGDEForDungeon(id);

            dmGateway crypt = PlaceAreaEntranceForDataType(entryTile, kCryptDataArchetype);
            crypt.levelName = gde.strLocationName;
            crypt.saveName = gde.strLocationName.Replace(' ', '_') + "_F_1";
            crypt.iDestinationFloor = 1;
            crypt.nextAreaThreat = gde.baseThreat;
            crypt.direction = GatewayDirection.down;
            crypt.locationDataID = id;
        }

        public override void PlaceEncountersInField()
        {
            for (int i = 0; i < 5; i++)
            {
                WorldTile spawnTile = GetTile(8 + dmUtilities.RandomInt() % (iWorldSizeX - 16), 8 + dmUtilities.RandomInt() % (iWorldSizeY - 16));
                dmUtilities.PlaceEncounterInArea(dunData.strEncounterTable, spawnTile, 3, 3, this);
            }
            base.PlaceEncountersInField();
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            // Coming back up out of the crypt puts the hero at its entrance.
            if (stairwell != null && stairwell.direction == GatewayDirection.up)
            {
                return cryptEntrance;
            }
            return startLocation;
        }

        public override void WriteToBinaryFile(ref BinaryWriter w)
        {
            w.Write(cryptEntrance.X);
            w.Write(cryptEntrance.Y);
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            cryptEntrance = new LocValue(r.ReadInt32(), r.ReadInt32());
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
        }
    }
}
