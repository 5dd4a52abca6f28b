/*
 * Builds and runs a fixed 80 by 80 swamp level around a baked boss arena. Generation fills the map
 * with a base terrain tile and stamps the arena from its character layout, which places the start
 * point and spawns the boss. Tile variants and render data are applied after that. The boss is
 * saved by its actor id and found again after loading, when swamp tiles are also rebuilt. Each
 * update checks whether the boss has died, and if so opens one portal back to the overworld next
 * to the player.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmDungeonLevel_SwampBossLair : dmDungeonLevel
    {
        /// <summary>
        /// Live reference to the boss. It is set when the arena is built or after a load, and
        /// cleared once the escape portal has been spawned.
        /// </summary>
        public dmMonster bossCreature;
        /// <summary>
        /// Boss actor id read from the binary save. A value of 0 means no boss was saved.
        /// </summary>
        public int id_bossCreature;

        public override void InitializeFromData(dmGame theGame)
        {
            // Size and room count are set before InitializeWorld so the world is allocated at 80
            // by 80.
            iRoomCount = 1;

            iWorldSizeX = 80;
            iWorldSizeY = 80;

            InitializeWorld(iWorldSizeX, iWorldSizeY, levelName, theGame);

 
            base.InitializeFromData(theGame);

        }

        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            // Shared dungeon setup runs first. The steps after it build on that state in order:
            // base map, arena, pyres, variants, then render tiles.
            DoBaseGenerateWorldFunctionsForDungeon(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            GenerateClearDungeonBaseMap(dunData.terrainTileTypes[27]); //swamp tiles

            BuildBossRoom();
            BuildPyresForEachFallenDungeonmans();

            ApplyWallAndFloorVariants();
            GenerateRenderTiles();

            CreateOokRenderDataForTiles();
        }

        /// <summary>
        /// Copies the swamp_boss_arena layout onto the map with its top-left corner at (10,10),
        /// then spawns and marks the boss at the tile marked 'b'.
        /// </summary>
        private void BuildBossRoom()
        {
            LocValue bossLocation;
            bossLocation = new LocValue();

            dmBakedRoomInfo rm = theGame.GetSpecialBakedRoom("swamp_boss_arena");

            LocValue origin = new LocValue(10, 10);

            // Starts at -1 so the first increment gives index 0. It advances for every cell,
            // skipped ones included, which keeps it aligned with the row-major areaData.
            int counter = -1;

            for(int y = origin.Y; y < origin.Y+rm.iRoomTall; y++)
            {
                for(int x = origin.X; x < origin.X + rm.iRoomWide; x++)
                {
                    counter++;

                    // Cells the room reports as not needing attention keep whatever terrain the
                    // base map gave them.
                    if (rm.DontWorryAboutTileForRoomSpacing(counter) == false)
                    {
                        WorldTile worldTile = GetTile(x,y);

                        switch (rm.areaData[counter])
                        {
                            case '.':
                                {
                                    ChangeTileToArchetype(ref worldTile, TerrainType.TT_FLOOR, false);
                                    break;
                                }
                            case 'o':
                                {
                                    ChangeTileToArchetype(ref worldTile, TerrainType.TT_PATH1, false);
                                    // The terrain is overwritten after the archetype change, so
                                    // these tiles keep the path archetype but count as swamp
                                    // terrain, which IsFloorTile treats as floor.
                                    worldTile.iTerrain = TerrainType.TT_SWAMP;
                                    SpawnActorProp(worldTile, "swamp_boss_bubble");
                                    break;
                                }
                            case 'b':
                                {
                                    ChangeTileToArchetype(ref worldTile, TerrainType.TT_FLOOR, false);
                                    // When the layout has no 'b', bossLocation keeps the default
                                    // LocValue created above, and the boss spawns there.
                                    bossLocation = worldTile.Location;
                                    break;
                                }
                            case 's':
                                {
                                    ChangeTileToArchetype(ref worldTile, TerrainType.TT_FLOOR, false);
                                    startLocation = worldTile.Location;
                                    break;
                                }
                            case '\'':
                                {
                                    ChangeTileToArchetype(ref worldTile, TerrainType.TT_PATH1, false);
                                    worldTile.iTerrain = TerrainType.TT_SWAMP;

                                    break;
                                }
                            case 'W':
                                {
                                    ChangeTileToArchetype(ref worldTile, TerrainType.TT_WALL, false);
                                    break;
                                }
                            default:
                                {
                                    ChangeTileToArchetype(ref worldTile, TerrainType.TT_FLOOR, false);
                                    break;
                                }
                        }
                    }
                }
            }

            bossCreature = (dmMonster)SpawnCreature(bossLocation, "lizardmans_pope", -1);
            bossCreature.AddNewStatusEffect("swamp_boss_battle_effect", bossCreature);
            bossCreature.bIsBossMonster = true;
        }

        public override LocValue GetStartLocation(dmGateway stairwell)
        {
            return startLocation;
        }

        /// <summary>
        /// Any tile still left with null terrain becomes swamp before the base class applies its
        /// variants.
        /// </summary>
        public override void ApplyWallAndFloorVariants()
        {
            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile tile = GetTile(i);
                if (tile != null && tile.iTerrain == TerrainType.TT_NULL)
                {
                    tile.iTerrain = TerrainType.TT_SWAMP;
                }
            }

            base.ApplyWallAndFloorVariants();
        }

        public override void WriteToBinaryFile(ref System.IO.BinaryWriter w)
        {
            // Writes 0 when there is no boss, and PostLoadMapCleanup treats 0 as "nothing to look
            // up".
            w.Write(bossCreature != null ? bossCreature.m_id : 0);
            base.WriteToBinaryFile(ref w);
        }

        public override void ReadFromBinaryFile(ref System.IO.BinaryReader r, dmGame _theGame, DungeonmansWorldVersions SavedVersion)
        {
            // This id is read before the base data, mirroring the write order.
            id_bossCreature = r.ReadInt32();
            base.ReadFromBinaryFile(ref r, _theGame, SavedVersion);
        }

        /// <summary>
        /// Turns the saved id back into an actor reference. It then reapplies the path archetype to
        /// every swamp tile and restores the swamp terrain, as the arena builder does. Render tiles
        /// are regenerated after that.
        /// </summary>
        public override void PostLoadMapCleanup(dmGame theGame)
        {
            if (id_bossCreature != 0)
            {
                bossCreature = (dmMonster)dmUtilities.GetGameActorByID(id_bossCreature);
            }

            for (int i = 0; i < iMaxTiles; i++)
            {
                WorldTile tile = GetTile(i);

                if (tile != null && tile.iTerrain == TerrainType.TT_SWAMP)
                {
                    // The archetype change resets iTerrain, so the next line puts TT_SWAMP back.
                    ChangeTileToArchetype(tile.iTileID, TerrainType.TT_PATH1, true);
                    tile.iTerrain = TerrainType.TT_SWAMP;
                }
            }

            GenerateRenderTiles();

            base.PostLoadMapCleanup(theGame);
        }

        public override bool IsFloorTile(WorldTile checkTile)
        {
            if (checkTile == null)
            {
                return false;
            }

            if (checkTile.iTerrain == TerrainType.TT_SWAMP)
            {
                return true;
            }

            return base.IsFloorTile(checkTile);
        }

        public override void Update(GameTime gameTime, dmGame theGame)
        {
            base.Update(gameTime, theGame);

            // bossCreature is cleared after the portal is spawned, so it appears only once. After
            // a load it is found again by the id saved with the level.
            if (bossCreature != null)
            {
                // The portal is placed in a clear space next to the player's current position, not
                // next to the boss.
                if (bossCreature.health <= 0)
                {
                    dmGateway escape = (dmGateway)theGame.SpawnActorFromArchetype("post_boss_portal");
                    escape.bSendToOverworld = true;
                    escape.Location = FindClearSpaceAdjacentTo(theGame.dungeonMans.Location, false, true);
                    escape.direction = GatewayDirection.portal;
                    AddObjectToTile(escape, escape.Location.X, escape.Location.Y);

                    bossCreature = null;
                }
            }
        }

        /// <summary>
        /// Always false for this level, whatever creature is passed in.
        /// </summary>
        public override bool IsTrivial(dmCreature dmans)
        {
            return false;
        }
    }
}
