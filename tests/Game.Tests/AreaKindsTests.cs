using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DungeonMans;
using Xunit;
using Keys = System.Windows.Forms.Keys;
using static Game.Tests.GameDriver;

namespace Game.Tests
{
    public class AreaKindsTests
    {
        // A new game whose hero, once his turn comes in the academy (greeting closed), runs the steps in turn.
        static void Play(int timeoutSeconds, IEnumerable<Func<dmGame, bool>> steps)
        {
            var all = steps.ToArray();
            int stage = 0, step = 0;
            Func<dmGame, bool> newGame = NewGame("testworld", "tester", "class_fighter");
            dmGame game = null;
            try
            {
                GameDriver.Run(g =>
                {
                    game = g;
                    if (stage == 0) { if (g.mainMenu == null || !newGame(g)) return false; stage = 1; }
                    if (stage == 1)
                    {
                        if (!Ready(g)) return false;
                        if (g.bDialogBoxMode) { Press(g, Keys.Escape); return false; }
                        stage = 2;
                    }
                    while (step < all.Length && all[step](g)) step++;
                    return step == all.Length;
                }, timeoutSeconds);
            }
            catch (Exception e)
            {
                throw new Exception("stuck at step " + step + " in " + game?.theCurrentLevel?.GetType().Name, e);
            }
        }

        static bool Ready(dmGame g) => g.gamePhase == GameTurnPhase.WaitForHeroAction && !g.theRenderer.bFadeMode && !g.bDelayingUpdate && g.dungeonMans.iCurrentAP >= 100;


        static readonly Func<dmGame, bool>[] LeaveAcademy =
        {
            Do(g => g.TeleportHeroToLocation(new LocValue(100, 155))),
            Until(g => g.bDialogBoxMode, Keys.Up),
            Until(g => g.theCurrentLevel is dmOverworld && Ready(g), Keys.Y),
        };

        // Steps onto the gateway and takes it with the EnterArea key.
        static Func<dmGame, bool>[] Take(Func<dmGame, LocValue> where) => new[]
        {
            Ready, Do(g => g.TeleportHeroToLocation(where(g))), Frames(2), Until(g => !Ready(g), Keys.Oemcomma),
        };

        // The hero stands on a tile he may stand on, in an area of the kind.
        static Func<dmGame, bool> InAreaOf(string kind) => g =>
        {
            if (g.theCurrentLevel.GetType().Name != kind || !Ready(g)) return false;
            WorldTile t = g.theCurrentLevel.GetTile(g.dungeonMans.Location);
            Assert.False(t.IsWall(), kind);
            Assert.Same(g.dungeonMans, t.ContainedObjects().Single(o => o.bBlockTileEntry));
            return true;
        };

        // Outdoor areas are left over their edge: the hero steps from x 2 to x 1 where both are free, and says yes.
        static Func<dmGame, bool>[] LeaveOverTheWestEdge() => new[]
        {
            Do(g =>
            {
                wgWorldData m = g.theCurrentLevel;
                int y = Enumerable.Range(2, m.WorldSizeY - 4).First(r => new[] { 1, 2 }.All(x => !m.GetTile(x, r).IsWall() && m.GetTile(x, r).IsEmpty()));
                g.TeleportHeroToLocation(new LocValue(2, y));
            }),
            Ready, Until(g => g.bDialogBoxMode && g.dungeonMans.dialogReason == HeroDialogReason.HERODR_LeaveArea, Keys.Left),
            Until(g => g.theCurrentLevel is dmOverworld && Ready(g), Keys.Y),
        };

        // A dungeon's way up and out: its first up stair, else its way out of the area.
        static LocValue WayOut(dmGame g) => ((dmDungeonLevel)g.theCurrentLevel).stairsUp?.FirstOrDefault()?.Location ?? ((dmDungeonLevel)g.theCurrentLevel).gatewayOutOfArea.Location;

        // Onto its way out, then the EnterArea key on each of his turns there until he is out (a press that the guards'
        // turns take is dropped).
        static Func<dmGame, bool>[] OutOfTheFortress()
        {
            int frames = 0;
            return new[]
            {
                Ready, Do(g => g.TeleportHeroToLocation(WayOut(g))), Frames(2),
                g =>
                {
                    if (g.theCurrentLevel is dmOverworld) return Ready(g);
                    if (Ready(g) && frames++ % 10 == 0) Press(g, Keys.Oemcomma);
                    return false;
                },
            };
        }

        static List<dmCreature> WallSoldiers(dmGame g) =>
            (List<dmCreature>)typeof(dmEnemyFortress).GetField("wallSoldiers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g.theCurrentLevel);

        [Fact]
        public void EveryOutdoorEncounterAndDungeonKindIsMadeEnteredAndLeft()
        {
            var steps = new List<Func<dmGame, bool>>(LeaveAcademy);
            // The overworld's encounter table offers every outdoor kind; the console's soe makes each.
            steps.Add(Do(g => Assert.Equal(7, dmUtilities.GetNumberOfTableEntries("overworld_encounter_table"))));
            foreach (var oe in new[] { "outdoor_forest_encounter", "outdoor_camp_encounter", "outdoor_road_encounter", "outdoor_roadblock_encounter", "outdoor_graveyard_encounter", "temple_of_the_stars_encounter" })
            {
                string kind = null;
                steps.Add(Do(g => { kind = ((dmAreaData)g.GetGenerationDataArchetype(oe)).worldArchetype; g.ParseConsoleCommand("soe " + oe); }));
                steps.Add(g => InAreaOf(kind)(g));
                if (oe == "outdoor_road_encounter") steps.Add(Do(g => Assert.NotEmpty(g.allActors.OfType<dmMonster>())));
                steps.AddRange(LeaveOverTheWestEdge());
            }
            // The world lays out the warren and the fortress among its sites; sd makes every kind.
            steps.Add(Do(g => Assert.Superset(new HashSet<string> { "warren_dungeon_data", "enemy_fortress_data" }, new HashSet<string>(dmGazetteer.locationDictionary.Values.OfType<GazetteerDungeonEntry>().Select(e => e.dungeonArchetype)))));
            foreach (var sd in new[] { "warren_dungeon_data", "boss_lair_dungeon_data", "enemy_fortress_data", "mountain_climb_data" })
            {
                string kind = null;
                dmGateway gate = null;
                int cobras = 0;
                // on a tile of its own, off the entrance he came out of
                steps.Add(Do(g => g.TeleportHeroToLocation(g.theCurrentLevel.worldTileData.First(t => t.IsEmpty() && !t.IsWall() && t.iTerrain != TerrainType.TT_WATER && t.Location.FlatTileDistanceFrom(g.dungeonMans.Location) > 3 && !g.allActors.OfType<dmGateway>().Any(w => w.Location == t.Location)).Location)));
                steps.Add(Ready);
                steps.Add(Do(g => { kind = ((dmAreaData)g.GetGenerationDataArchetype(sd)).worldArchetype; g.ParseConsoleCommand("sd " + sd); gate = g.allActors.OfType<dmGateway>().Last(w => w.areaGenerationData == sd); }));
                steps.AddRange(Take(g => g.dungeonMans.Location));
                steps.Add(g => InAreaOf(kind)(g));
                if (sd == "boss_lair_dungeon_data")
                {
                    // the lair is lit around the hero, saved under its own name, and a cobra killed there dies as the game's deaths go;
                    // its way up stands inside the walled entry box (walls at x 9 and 22, y 19 and 25)
                    steps.Add(Do(g =>
                    {
                        Assert.Equal(gate.saveName, g.theCurrentLevel.saveName);
                        LocValue up = ((dmDungeonLevel)g.theCurrentLevel).stairsUp[0].Location;
                        Assert.InRange(up.X, 10, 21);
                        Assert.InRange(up.Y, 20, 24);
                        foreach (int d in Enumerable.Range(0, 9)) Assert.True(g.theCurrentLevel.GetTile(g.dungeonMans.Location.X + d % 3 - 1, g.dungeonMans.Location.Y + d / 3 - 1).bIsLit, "lit " + d);
                        var all = g.allActors.OfType<dmMonster>().Where(m => m.ArchetypeName == "royal_cobra").ToList();
                        cobras = all.Count;
                        all[0].TakeDamage(all[0].health + 100, g.dungeonMans);
                    }));
                    steps.Add(Until(g => g.allActors.OfType<dmMonster>().Count(m => m.ArchetypeName == "royal_cobra") == cobras - 1 && Ready(g), Keys.OemPeriod));
                }
                steps.AddRange(Take(WayOut));
                steps.Add(g => g.theCurrentLevel is dmOverworld && Ready(g));
                if (sd == "boss_lair_dungeon_data")
                {
                    // entered again, it is the same saved floor: the cobra stays dead
                    steps.AddRange(Take(g => gate.Location));
                    steps.Add(g => InAreaOf(kind)(g));
                    steps.Add(Do(g =>
                    {
                        Assert.Equal(gate.saveName, g.theCurrentLevel.saveName);
                        Assert.Equal(cobras - 1, g.allActors.OfType<dmMonster>().Count(m => m.ArchetypeName == "royal_cobra"));
                    }));
                    steps.AddRange(Take(g => ((dmDungeonLevel)g.theCurrentLevel).stairsUp[0].Location));
                    steps.Add(g => g.theCurrentLevel is dmOverworld && Ready(g));
                }
                if (sd == "enemy_fortress_data")
                {
                    // its wall archers all fall (the hero, undying, waits out the guards); entered again, the fortress saved
                    // without them goes on
                    steps.AddRange(Take(g => gate.Location));
                    steps.Add(g => InAreaOf(kind)(g));
                    steps.Add(Do(g =>
                    {
                        g.dungeonMans.bUndying = true;
                        foreach (dmCreature c in WallSoldiers(g).ToList()) c.TakeDamage(c.health + 100, g.dungeonMans);
                    }));
                    steps.Add(Until(g => WallSoldiers(g).Count == 0 && Ready(g), Keys.OemPeriod));
                    steps.AddRange(OutOfTheFortress());
                    steps.AddRange(Take(g => gate.Location));
                    steps.Add(g => InAreaOf(kind)(g));
                    steps.Add(Frames(5));
                    steps.Add(Do(g => Assert.Empty(WallSoldiers(g))));
                    steps.AddRange(OutOfTheFortress());
                }
            }
            Play(240, steps);
        }

        [Fact]
        public void AMapChangeStartsTheNewAreasTrack()
        {
            Play(90, new List<Func<dmGame, bool>>(LeaveAcademy)
            {
                Do(g => Assert.Equal("overworld", dmAudio.GetCurrentTrackName())),
                Do(g => g.ParseConsoleCommand("soe outdoor_forest_encounter")),
                InAreaOf("dmOutdoorEncounter_Forest"),
                Do(g => Assert.Equal("outdoor_battle_02", dmAudio.GetCurrentTrackName())),
                Do(g =>
                {
                    // the area's track entered again while it plays starts on a new cue, and the cue that played stops
                    var currentMusic = typeof(dmAudio).GetField("currentMusic", BindingFlags.NonPublic | BindingFlags.Static);
                    var playing = ((dmCue)currentMusic.GetValue(null)).track;
                    dmAudio.EnterArea(TrackListing.OUTDOOR_BATTLE_2, 1f);
                    Assert.True(playing.IsStopped);
                    Assert.True(((dmCue)currentMusic.GetValue(null)).track.IsPlaying);
                }),
            });
        }
    }
}
