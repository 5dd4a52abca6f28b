/*
 * Adds a barricade roadblock to a road encounter once the base road is generated. One layout is
 * picked at random, and its 40 by 7 grid is stamped onto the map with its corner at (10,10). Every
 * 'x' becomes a barricade. Two ranged creatures and a champion boss are then spawned at fixed
 * positions, and the boss may be renamed after an unused rejected applicant.
 */
using System;
using System.Linq;

namespace DungeonMans
{
    public class dmOutdoorEncounter_Roadblock : dmOutdoorEncounter_Road
    {
        public override void GenerateWorld(int WorldGenSeed, dmGame _theGame, string strAreaName, int _floorNum, string strGenData, int iBaseThreat)
        {
            base.GenerateWorld(WorldGenSeed, _theGame, strAreaName, _floorNum, strGenData, iBaseThreat);

            dmOutdoorAreaCampData camp = (dmOutdoorAreaCampData)genData;

            // Picks a layout from the remainder of a random number and the number of loaded
            // layouts.
            dmRoadblockLayoutInfo layout = theGame.roadblockLayouts[dmUtilities.RandomInt() % theGame.roadblockLayouts.Count];

            for (int y = 10; y < 17; y++)
            {
                for (int x = 10; x < 50; x++)
                {
                    // Maps the map coordinates back to the layout's row-major grid. For example,
                    // x=12, y=11 gives index 2 + 40 = 42.
                    char c = layout.areaData[(x-10) + ((y-10) * 40)];

                    WorldTile tile = GetTile(x,y);
                    switch (c)
                    {
                        case 'x':
                            {
                                SpawnActorProp(x, y, "obstacle_barricade");
                                break;
                            }
                    }
                }
            }

            SpawnCreature(new LocValue(26, 11), camp.strRangedGuy, 2);
            SpawnCreature(new LocValue(26, 14), camp.strRangedGuy, 2);
            dmCreature boss = SpawnCreature(new LocValue(28, 12), camp.bossArchetype, -1);
            // Promotes the boss to at least one level above its own. When the threat at (0,0) is
            // higher, that is used instead.
            boss.PromoteToChampion(dmUtilities.theGame, true, Math.Max(boss.iLevel + 1, DetermineThreatFromLocation(0, 0)));
            if (boss.tags.Contains("can_be_rejected_pc"))
            {
                // Only bosses with this tag can be renamed, on 1 chance in 10, and only if an
                // unused applicant is left. The applicant is then marked as used.
                if(dmUtilities.RollDice("1d10") == 1)
                {
                    RecordOfPlayerCharacter pc = dmGazetteer.GetRandomUnusedRejectedApplicant();
                    if (pc != null)
                    {
                        boss.Name = pc.strClassName;
                        pc.bIsUsedInWorld = true;
                    }
                }
            }


            // Runs after every barricade has been placed.
            UpdatePolymorphicActorsOfType("obstacle_barricade");
        }
    }
}
