/*
 * Generates a small, always-visible outdoor area that holds one run-down house. The generation
 * data sets the area size, and a 10-tile margin is added on every side. GenerateWorld seeds the
 * generator, sizes the world through InitializeFromData, and fills every tile with the first
 * terrain type plus some random clutter. It then clips the top and bottom rows, builds the house
 * room with a door, and scatters battlefield trash around a fixed point before the shared
 * post-load cleanup. Each update forces every tile to be explored, seen and fully lit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmHermitHouse : dmTown
    {
        public override void InitializeFromData(dmGame theGame)
        {
            // Width and height each come from their own call on townDimensions. For example, a
            // result of 20 for both gives a 40 by 40 world with the town's north-west corner at
            // (10,10) and its center at (20,20).
            iTownSizeX = dmUtilities.GetIntValue(((dmTownData)genData).townDimensions);
            iTownSizeY = dmUtilities.GetIntValue(((dmTownData)genData).townDimensions);

            float fOuterPadding = 10;

            iWorldSizeX = (int)(iTownSizeX + (fOuterPadding * 2));
            iWorldSizeY = (int)(iTownSizeY + (fOuterPadding * 2));

            townNWCorner.X = (int)fOuterPadding;
            townNWCorner.Y = (int)fOuterPadding;

            //common field when we build towns
            townCenter.X = iWorldSizeX / 2;
            townCenter.Y = iWorldSizeY / 2;

            //set up the world data structures
            InitializeWorld(iWorldSizeX, iWorldSizeY, "HermitHouse", theGame);

            // A fixed 60 is set here, whatever the generation data holds.
            iWalledCityChance = 60;

            ListOfRooms = new List<dmDungeonRoom>();
            ListOfNPCs = new List<dmTownsmans>();
            townGates = new int[4];

            unlitColor = genData.unlitColor;
            dungeonBGColor = genData.bgColor;

            base.InitializeFromData(theGame);
        }

        public override void GenerateWorld(int WorldGenSeed, dmGame theGame, string strAreaName, int floorNum, string strGenData, int iBaseThreat)
        {
            // The seed is set before any dice are rolled in this method.
            dmUtilities.SeedWorldGenerator(WorldGenSeed);
            genData = (dmDungeonData)theGame.GetGenerationDataArchetype(strGenData);
            dunData = (dmDungeonData)genData;
            strTownName = strAreaName;

            // Must run after genData is assigned, because it reads the dimensions and colours from
            // it.
            InitializeFromData(theGame);

            bAlwaysVisible = true;
            levelName = strAreaName;
            saveName = levelName.Replace(' ', '_');
            saveName += "_F_0";

            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i] = theGame.CreateTileFromArchetype(genData.terrainTileTypes[0]);
                worldTileData[i].iTileID = i;
                // Converts a flat index to coordinates. With a width of 40, index 85 becomes
                // (5,2).
                worldTileData[i].Location.X = (i % iWorldSizeX);
                worldTileData[i].Location.Y = (i / iWorldSizeX);
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;

                // Each tile has a 10 in 100 chance to get one clutter actor from the grass clutter
                // table.
                if (dmUtilities.RollDice("1d100") <= 10)
                {
                    string clutterActor = dmUtilities.RollOnTable("outdoor_grass_clutter", 0);
                    dmActor clutter = theGame.SpawnActorFromArchetype(clutterActor);
                    clutter.Location = worldTileData[i].Location;
                    worldTileData[i].AddObjectToContainedList(clutter);
                }
            }

            //add box to cap the map off
            for (int y = 0; y < iWorldSizeY; y += (iWorldSizeY - 1))
            {
                for (int x = 0; x < iWorldSizeX; x++)
                {
                    worldTileData[x + (y * iWorldSizeX)].bClipped = true;
                }
            }

            dmDungeonRoom rundown = new dmDungeonRoom();
            // The room's id is the list count before it is added, so ids match list positions.
            rundown.iRoomID = ListOfRooms.Count;
            BuildRoom(15, 15, 8, 8, theGame, TerrainType.TT_FLOOR, ref rundown);
            ListOfRooms.Add(rundown);

            // The door location is chosen from where townCenter lies relative to the room.
            LocValue outerDoorLoc = rundown.ReturnDoorLocBasedOnPositionRelativeTo(townCenter);
            AddDoorToRoom(GetTile(outerDoorLoc), rundown, theGame);

            BuildRundownHouse(ref rundown, theGame);

            gatewayOutOfArea = (dmGateway)theGame.SpawnActorFromArchetype("overworld_gateway");
            startLocation.SetVal(25, 20);

            // Forty attempts at placing trash around (19,19). A roll of 1d8-1 picks a compass
            // direction from 0 to 7, and the spot is pushed out 6 to 15 tiles along it.
            for (int i = 0; i < 40; i++)
            { 
                LocValue trashLoc = new LocValue(19,19);
                CompassDirection trashOffsetDirection = (CompassDirection)dmUtilities.RollDice("1d8-1");

 
                Vector2 vOffset;
                vOffset.X = vOffset.Y = dmUtilities.RollDice("1d10+5");
                vOffset *= dmUtilities.GetVectorFromCompassDirection(trashOffsetDirection);

                trashLoc += vOffset;

                //waffle a bit too
                trashOffsetDirection = (CompassDirection)((((int)trashOffsetDirection) + 8 + ( dmUtilities.RollDice("1d100") > 50 ? 1: -1)) % 8);
                trashLoc += (dmUtilities.GetVectorFromCompassDirection(trashOffsetDirection) * (float)dmUtilities.RollDice("1d11-6"));

                WorldTile tile = GetTile(trashLoc);

                // Trash is placed only on existing, empty tiles, so fewer than 40 pieces can
                // appear.
                if (tile != null && tile.IsEmpty())
                {
                    string trashActor = dmUtilities.RollOnTable("outdoor_battlefield_trash", 0);

                    dmActor trash = theGame.SpawnActorFromArchetype(trashActor);
                    trash.Location = trashLoc;
                    tile.AddObjectToContainedList(trash);
                }
            }

            PostLoadMapCleanup(theGame);
        }
        /// <summary>
        /// Visibility and light are reset on every tile each frame before the base update, so this
        /// area never goes dark or unexplored.
        /// </summary>
        public override void Update(GameTime gameTime, dmGame theGame)
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                worldTileData[i].bExplored = true;
                worldTileData[i].bHasHeroLOS = true;
                worldTileData[i].bIsLit = true;
                worldTileData[i].fBrightness = 1.0f;
            }
            base.Update(gameTime, theGame);
        }
    }
}
