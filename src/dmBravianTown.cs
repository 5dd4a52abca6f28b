/*
 * Lays out a fixed town map by rewriting terrain tiles and spawning actors at hard-coded
 * coordinates. CreateTownLayout is the entry point. It stores the game, then builds six square
 * huts through CreateBravianHut and a walled pen through CreateTremorWurmRanch. After that it lays
 * an east-west road lined with trees, a north-south road, loose trees and the townsfolk, and last
 * sets the start location. All terrain writes go through the inherited ChangeTileToArchetype, so a
 * later write replaces an earlier one on the same tile. Wurm positions come from dice rolls; every
 * other coordinate passed is a constant.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// TOWN FLAVORMART
    /// 
    /// Builds the Bravian town: a set of huts, a tremor wurm ranch, tree-lined roads
    /// and the townsfolk who live there.
    /// </summary>
    public class dmBravianTown : dmTown
    {
        //--------------------------------------------------------------------------
        // HELPER METHOD: Creation of a single hut
        //--------------------------------------------------------------------------
        private void CreateBravianHut(dmGame theGame, int iRoomSize, LocValue center)
        {
            // Integer halving centres odd sizes exactly but shifts even ones. Size 5 at (40, 20)
            // gives top-left (38, 18) and a floor of x 38–42, y 18–22. Size 4 at (30, 21) gives
            // top-left (28, 19), so the centre sits right of and below the true middle.
            LocValue topLeftCorner = (LocValue)new Vector2(center.X - (iRoomSize / 2), center.Y - (iRoomSize / 2));

            // build floor
            for(int x = topLeftCorner.X; x < (topLeftCorner.X + iRoomSize); x++)
            {
                for(int y = topLeftCorner.Y; y < (topLeftCorner.Y + iRoomSize); y++)
                {
                    ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR, false);
                }
            }
            // build basic walls (top and bottom)
            for(int x = topLeftCorner.X; x <= (topLeftCorner.X + iRoomSize - 1); x++)
            {
                ChangeTileToArchetype(x, topLeftCorner.Y - 1, TerrainType.TT_WALL_INTERIOR, false);
                // The wall ring sits one tile outside the floor. For size 5 at (40, 20) the top
                // row is y 17, using the interior wall type, and the bottom row is y 23, plain
                // wall, where the door is later placed at (40, 23). These loops never write the
                // four diagonal tiles of the ring.
                ChangeTileToArchetype(x, topLeftCorner.Y + iRoomSize, TerrainType.TT_WALL, false);
            }
            // build basic walls (left and right)
            for (int y = topLeftCorner.Y; y <= (topLeftCorner.Y + iRoomSize - 1); y++)
            {
                ChangeTileToArchetype(topLeftCorner.X - 1, y, TerrainType.TT_WALL, false);
                ChangeTileToArchetype(topLeftCorner.X + iRoomSize, y, TerrainType.TT_WALL, false);
            }
            // base four corners
            ChangeTileToArchetype(topLeftCorner.X, topLeftCorner.Y, TerrainType.TT_WALL_INTERIOR, false);
            // The corner writes overwrite floor tiles laid above, so every hut loses its four
            // floor corners; a size-3 hut keeps only a plus-shaped floor of five tiles.
            ChangeTileToArchetype(topLeftCorner.X + iRoomSize - 1, topLeftCorner.Y, TerrainType.TT_WALL_INTERIOR, false);
            ChangeTileToArchetype(topLeftCorner.X, topLeftCorner.Y + iRoomSize - 1, TerrainType.TT_WALL, false);
            ChangeTileToArchetype(topLeftCorner.X + iRoomSize - 1, topLeftCorner.Y + iRoomSize - 1, TerrainType.TT_WALL, false);
       
            // build door
            CreateDoorAtLocation(GetTile(center.X, topLeftCorner.Y + iRoomSize), theGame);
            
            // all done.
        }


        //--------------------------------------------------------------------------
        // SPECIAL BUILDING: Wurm Ranch
        //--------------------------------------------------------------------------
        void CreateTremorWurmRanch(dmGame theGame, LocValue topLeftCorner)
        {
            // Top and bottom walls span x to x+8 on rows y and y+9, and the side loop adds column
            // x+9 over ten rows. Together they close a 10-by-10 ring around an 8-by-8 interior; at
            // (50, 20) the ring covers x 50–59, y 20–29.
            for(int x = topLeftCorner.X; x < topLeftCorner.X + 9; x++)
            {
                ChangeTileToArchetype(x, topLeftCorner.Y, TerrainType.TT_WALL3, false);
                ChangeTileToArchetype(x, topLeftCorner.Y + 9, TerrainType.TT_WALL3, false);
            }
            for(int y = topLeftCorner.Y; y < topLeftCorner.Y + 10; y++)
            {
                ChangeTileToArchetype(topLeftCorner.X, y, TerrainType.TT_WALL3, false);
                ChangeTileToArchetype(topLeftCorner.X + 9, y, TerrainType.TT_WALL3, false);
            }
            // add an entrance
            ChangeTileToArchetype(topLeftCorner.X, topLeftCorner.Y + 5, TerrainType.TT_PLAINS, false);

            // fill with wurms
            for (int i = 0; i < 8; i++)
            {
                // Each axis gets offset 2 plus a 1d5 roll, so rolls of 3 and 1 at (50, 20) give
                // (55, 23); repeated rolls across the eight passes can pick the same tile.
                LocValue wurmTile = new LocValue(topLeftCorner.X + 2 + dmUtilities.RollDice("1d5"), topLeftCorner.Y + 2 + dmUtilities.RollDice("1d5"));
                SpawnTownsmans(wurmTile, "npc_bravian_tame_wurm", 4);
            }
            // The wrangler stands at (x+2, y+5), in line with the entrance at (x, y+5), which was
            // turned to plains after the wall loops had set it.
            SpawnTownsmans(new LocValue(topLeftCorner.X + 2, topLeftCorner.Y + 5), "npc_bravian_wurm_wrangler", 2);
        }


        //--------------------------------------------------------------------------
        // MAIN ENTRY POINT: Construction of Bravian Town
        //--------------------------------------------------------------------------
        public override void CreateTownLayout(dmGame _theGame)
        {
            // Stored first, since every call below passes this field rather than the parameter.
            theGame = _theGame;
            // build huts

            CreateBravianHut(theGame, 3, new LocValue(21, 21));
            // The upper huts' bottom walls all fall on row 23 and the lower huts' top walls on row
            // 28, which leaves rows 24–27 for the trees and roads.
            CreateBravianHut(theGame, 4, new LocValue(30, 21));
            CreateBravianHut(theGame, 5, new LocValue(40, 20));
            CreateBravianHut(theGame, 5, new LocValue(24, 31));
            CreateBravianHut(theGame, 5, new LocValue(33, 31));
            CreateBravianHut(theGame, 5, new LocValue(41, 31));

            // The pen covers x 50–59, y 20–29, east of every hut, whose walls all end by x 44.
            CreateTremorWurmRanch(theGame, new LocValue(50, 20));

            WorldTile x = null;
            dmActor actor = null;
            // i takes 20, 23, …, 47, giving ten passes. Each pass places one tree on row 24 and
            // three road tiles on row 25, so the road covers x 20–49 without a gap and ends beside
            // the pen entrance at (50, 25). The tree columns skip 21, 30 and 40, where the upper
            // huts' doors sit on row 23.
            for(int i = 20; i < 50; i+= 3)
            {
                x = GetTile(i, 24);
                actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
                // Every tree in this method gets the same -16 offset right after creation.
                actor.iVerticalOffsetFromBottomOfSprite = -16;

                ChangeTileToArchetype(i, 25, TerrainType.TT_ROAD, false);
                ChangeTileToArchetype(i + 1, 25, TerrainType.TT_ROAD, false);
                ChangeTileToArchetype(i + 2, 25, TerrainType.TT_ROAD, false);
            }
            // SCATTERED TREES
            x = GetTile(28, 26);
            // (28, 26) and (30, 26) flank column 29, where the north-south road starts below.
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;
            x = GetTile(30, 26);
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;

            // These trees cluster around x 45–49, between the huts and the pen's west wall at x
            // 50.
            x = GetTile(45, 30);
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;
            x = GetTile(49, 29);
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;
            x = GetTile(48, 31);
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;
            x = GetTile(46, 29);
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;
            x = GetTile(45, 22);
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;
            x = GetTile(49, 23);
            actor = CreateTreeAtLocation(x, theGame, this.genData.treeActorType);
            actor.iVerticalOffsetFromBottomOfSprite = -16;

            for(int i = 25; i < 45; i++)
            {
                // Column 29, rows 25–44, meets the east-west road and runs south between the lower
                // huts, whose walls stop at x 27 and resume at x 30.
                ChangeTileToArchetype(29, i, TerrainType.TT_ROAD, false);
            }

            
            // SEE THE PEOPLE
            SpawnTownsmans(new LocValue(30, 25), "npc_bravian_archer", 4);

            SpawnTownsmans(new LocValue(26,23), "npc_bravian_town_guard", 2);
            SpawnTownsmans(new LocValue(32, 25), "npc_bravian_town_guard", 2);
            SpawnTownsmans(new LocValue(24, 25), "npc_bravian_town_guard", 2);
            SpawnTownsmans(new LocValue(22, 27), "npc_bravian_town_guard", 2);
            SpawnTownsmans(new LocValue(36, 25), "npc_bravian_town_guard", 2);

            SpawnTownsmans(new LocValue(40, 25), "npc_bravian_adventurer", 4);
            SpawnTownsmans(new LocValue(40, 23), "npc_bravian_sorceress", 3);


            // This pair, and the mother at (24, 30), fall on the floor of the lower hut centred at
            // (24, 31), which spans x 22–26, y 29–33. The next pair and the townsbird fall inside
            // the hut centred at (33, 31).
            SpawnTownsmans(new LocValue(23, 30), "npc_bravian_babby_flock", 1);
            SpawnTownsmans(new LocValue(25, 30), "npc_bravian_babby_flock", 1);

            SpawnTownsmans(new LocValue(32, 30), "npc_bravian_babby_flock", 1);
            SpawnTownsmans(new LocValue(34, 30), "npc_bravian_babby_flock", 1);

            SpawnTownsmans(new LocValue(24, 30), "npc_bravian_mother", 1);

            SpawnTownsmans(new LocValue(33, 30), "npc_bravian_townsbird", 1);


            // (30, 20) lies on the floor of the size-4 hut centred at (30, 21), whose floor spans
            // x 28–31, y 19–22, and it is not one of that floor's corner tiles.
            startLocation.X = 30;
            startLocation.Y = 20;

            // DONE
        }
    }
}
