using System;
using System.Collections.Generic;
using System.Linq;
using DungeonMans;
using Xunit;
using Xunit.Abstractions;
using Keys = System.Windows.Forms.Keys;
using static Game.Tests.GameDriver;

namespace Game.Tests
{
    public class PlayJobsTests
    {
        readonly ITestOutputHelper log;
        public PlayJobsTests(ITestOutputHelper output) { log = output; }

        // Does what the menu does for a new game (world, hero, class, sprite, BeginGameplay), then runs the steps in turn
        // (a step returns true when done) once the hero stands in the academy and the turn loop waits for him.
        void Play(string heroClass, params Func<dmGame, bool>[] steps)
        {
            Play(heroClass, true, steps);
        }

        // With bNew false, the game loads the hero saved in the slot, as Continue does.
        void Play(string heroClass, bool bNew, params Func<dmGame, bool>[] steps)
        {
            int stage = 0, step = 0, frames = 0;
            dmGame game = null;
            Func<dmGame, bool> newGame = GameDriver.NewGame("testworld", "tester", heroClass);
            try
            {
                GameDriver.Run(g =>
                {
                    game = g;
                    if (stage == 0)
                    {
                        if (g.mainMenu == null || ++frames < 3) return false;
                        if (!bNew)
                        {
                            g.iSaveSlot = 0;
                            g.strPlayerName = "tester";
                            g.strActiveWorldName = "testworld";
                            g.mainMenu.InitMainMenu();
                            Assert.True(g.BeginGameplay(false), g.mainMenu.strErrorText);
                            g.bShowMainMenu = false;
                            stage = 2;
                        }
                        else stage = 1;
                    }
                    if (stage == 1)
                    {
                        if (!newGame(g)) return false;
                        stage = 2;
                    }
                    if (stage == 2)
                    {
                        if (!Ready(g)) return false;
                        if (g.bDialogBoxMode) { GameDriver.Press(g, Keys.Escape); return false; }
                        stage = 3;
                    }
                    while (step < steps.Length && steps[step](g)) step++;
                    return step == steps.Length;
                }, 120);
            }
            catch
            {
                log.WriteLine("stuck at stage " + stage + " step " + step + (game?.dungeonMans == null ? "" : " in " + game.theCurrentLevel?.GetType().Name
                    + " at " + game.dungeonMans.Location.X + "," + game.dungeonMans.Location.Y + ", " + game.gamePhase + (game.bDialogBoxMode ? ", dialog open" : "")));
                throw;
            }
        }

        // The hero's turn: the loop waits for him, nothing holds the game (fades, flying shots) and his AP is back.
        static bool Ready(dmGame g) { return g.gamePhase == GameTurnPhase.WaitForHeroAction && !g.theRenderer.bFadeMode && !g.bDelayingUpdate && g.dungeonMans.iCurrentAP >= 100; }

        // Opens the console, types the line (letters, digits, spaces, underscores) and runs it, then closes the console.
        static Func<dmGame, bool>[] Console(string line)
        {
            var keys = new List<Keys[]> { new[] { Keys.Oemtilde } };
            foreach (char c in line)
                keys.Add(c == '_' ? new[] { Keys.ShiftKey, Keys.OemMinus } : new[] { c == '-' ? Keys.OemMinus : c == ' ' ? Keys.Space : char.IsDigit(c) ? Keys.D0 + (c - '0') : Keys.A + (c - 'a') });
            keys.Add(new[] { Keys.Enter });
            keys.Add(new[] { Keys.Oemtilde });
            int next = 0, frames = 0;
            double last = -1;
            return new Func<dmGame, bool>[]
            {
                Ready,
                g =>
                {
                    if (g.dTotalGameSeconds != last) { last = g.dTotalGameSeconds; frames++; }
                    if (frames < 2) return false;
                    frames = 0;
                    if (next == keys.Count) return !g.bConsoleMode;
                    foreach (Keys k in keys[next++]) GameDriver.Press(g, k);
                    return false;
                },
            };
        }

        // Steps made when reached (from the game's state then), run in turn.
        static Func<dmGame, bool> Later(Func<dmGame, IEnumerable<Func<dmGame, bool>>> make)
        {
            Func<dmGame, bool>[] steps = null;
            int i = 0;
            return g =>
            {
                steps = steps ?? make(g).ToArray();
                while (i < steps.Length && steps[i](g)) i++;
                return i == steps.Length;
            };
        }

        // Moves the targeting icon with the arrow keys until it is on the tile.
        static Func<dmGame, bool> MoveIcon(Func<dmGame, LocValue> to)
        {
            int frame = 0;
            return g =>
            {
                if (g.targetingIcon.Location == to(g)) return true;
                if (++frame % 4 == 0) GameDriver.Press(g, KeyToward(g.targetingIcon.Location, to(g)));
                return false;
            };
        }

        static Keys KeyToward(LocValue from, LocValue to)
        {
            int dx = Math.Sign(to.X - from.X), dy = Math.Sign(to.Y - from.Y);
            if (dy < 0) return dx < 0 ? Keys.NumPad7 : dx > 0 ? Keys.NumPad9 : Keys.Up;
            if (dy > 0) return dx < 0 ? Keys.NumPad1 : dx > 0 ? Keys.NumPad3 : Keys.Down;
            return dx < 0 ? Keys.Left : Keys.Right;
        }

        // A free floor tile beside the target tile (orthogonal), or null.
        static WorldTile FreeBeside(dmGame g, LocValue target)
        {
            foreach (var d in new[] { CompassDirection.CD_W, CompassDirection.CD_E, CompassDirection.CD_N, CompassDirection.CD_S })
            {
                WorldTile t = g.theCurrentLevel.GetTileNeighbor(g.theCurrentLevel.GetTile(target), d);
                if (t != null && !t.IsWall() && t.IsEmpty()) return t;
            }
            return null;
        }

        // Steps the hero into the target tile with the key toward it, then waits for his next turn.
        static Func<dmGame, bool>[] Bump(Func<dmGame, LocValue> target)
        {
            Keys key = Keys.None;
            Func<dmGame, bool> press = null;
            return new Func<dmGame, bool>[]
            {
                Ready,
                Do(g => { LocValue t = target(g); g.TeleportHeroToLocation(FreeBeside(g, t).Location); key = KeyToward(g.dungeonMans.Location, t); }),
                Ready,
                g => (press = press ?? PressEach(key))(g),
                Frames(6),
                Ready,
            };
        }


        // Puts the hero on the first gateway that matches and takes it with the EnterArea key.
        static Func<dmGame, bool>[] TakeGateway(Func<dmGateway, bool> which)
        {
            return new Func<dmGame, bool>[]
            {
                Ready,
                Do(g => g.TeleportHeroToLocation(g.allActors.OfType<dmGateway>().First(which).Location)),
                Frames(2),
                Until(g => !Ready(g), Keys.Oemcomma),
                Ready,
            };
        }

        // Walks out of the academy's north edge and says yes to leaving.
        static Func<dmGame, bool>[] LeaveAcademy()
        {
            return new Func<dmGame, bool>[]
            {
                Ready,
                Do(g => g.TeleportHeroToLocation(new LocValue(100, 155))),
                PressEach(Keys.Up),
                g => g.bDialogBoxMode,
                PressEach(Keys.Y),
                g => !Ready(g),
                Ready,
            };
        }

        // The tiles a walker reaches from a tile: no walls, and no blockers but doors and creatures.
        static HashSet<int> Reachable(wgWorldData m, LocValue from)
        {
            var seen = new HashSet<int>();
            var todo = new Queue<WorldTile>();
            todo.Enqueue(m.GetTile(from));
            while (todo.Count > 0)
            {
                WorldTile t = todo.Dequeue();
                if (t == null || seen.Contains(t.iTileID)) continue;
                if (t.Location != from && (t.IsWall() || t.ContainedObjects().Any(a => a.bBlockTileEntry && !(a is dmDoor) && !(a is dmCreature) && !(a is dmContainer)))) continue;
                seen.Add(t.iTileID);
                for (int d = 0; d < 8; d++) todo.Enqueue(m.GetTileNeighbor(t, (CompassDirection)d));
            }
            return seen;
        }

        static int ItemsAround(dmGame g, LocValue at)
        {
            int n = 0;
            for (int x = -3; x <= 3; x++)
                for (int y = -3; y <= 3; y++)
                {
                    WorldTile t = g.theCurrentLevel.GetTile(at.X + x, at.Y + y);
                    if (t != null) n += t.ContainedObjects().Count(a => a is dmTreasure);
                }
            return n;
        }

        // Into the academy's world: out of the academy, onto the overworld, down a standard dungeon's entrance.
        static IEnumerable<Func<dmGame, bool>> IntoADungeon()
        {
            foreach (var st in LeaveAcademy()) yield return st;
            yield return Do(g => Assert.True(g.dungeonMans.bIsInOverworld && g.theCurrentLevel is dmOverworld));
            foreach (var st in TakeGateway(w => w.areaGenerationData == "standard_dungeon_a")) yield return st;
        }

        [Fact]
        public void HeroEntersADungeonWhereAMonsterComesAtHimDiesToHisSwordAndLeavesXpAndLoot()
        {
            dmMonster rat = null;
            int xp = 0, loot = 0;
            var steps = new List<Func<dmGame, bool>>(IntoADungeon());
            steps.Add(Do(g =>
            {
                var lvl = Assert.IsType<dmDungeonLevel_Structured>(g.theCurrentLevel);
                LocValue h = g.dungeonMans.Location;
                Assert.Equal(lvl.stairsUp[0].Location, h);
                Assert.True(lvl.GetTile(h).bHasHeroLOS && lvl.GetTile(h).bExplored, "the hero sees where he stands");
                Assert.Contains(lvl.worldTileData, t => !t.bExplored);
                xp = g.dungeonMans.iCurrentXP;
            }));
            steps.AddRange(RatInSight(m => rat = m));
            // He waits; the rat comes at him and attacks.
            steps.Add(Later(g => Enumerable.Range(0, 6).SelectMany(i => new[] { PressEach(Keys.OemPeriod), Frames(8), (Func<dmGame, bool>)Ready })));
            steps.Add(Do(g =>
            {
                Assert.True(rat.Location.IsAdjacentTo(g.dungeonMans.Location, true), "the rat came to the hero");
                Assert.Same(rat, g.dungeonMans.lastCreatureToTargetMe);
            }));
            // He hits it until it dies.
            steps.Add(g => { if (rat.health <= 0 || rat.bRemove) return true; if (Ready(g)) GameDriver.Press(g, KeyToward(g.dungeonMans.Location, rat.Location)); return false; });
            steps.Add(Frames(20));
            steps.Add(Do(g =>
            {
                Assert.True(g.dungeonMans.iCurrentXP > xp, "killing the rat gives XP");
                Assert.DoesNotContain(rat, g.allActors);
            }));
            // A boss always leaves treasure.
            steps.AddRange(Spawn("spawnmonster giant_rat boss", m => rat = m));
            steps.Add(Do(g => loot = ItemsAround(g, rat.Location)));
            steps.Add(g => { if (rat.health <= 0 || rat.bRemove) return true; if (Ready(g)) GameDriver.Press(g, KeyToward(g.dungeonMans.Location, rat.Location)); return false; });
            // The boss's death plays out, then a word from the game; after the hero's next turn the loot flies out and lands.
            steps.Add(g => g.bDialogBoxMode);
            steps.Add(Until(g => !g.bDialogBoxMode, Keys.Enter));
            steps.Add(Until(g => ItemsAround(g, rat.Location) > loot, Keys.OemPeriod));
            Play("class_fighter", steps.ToArray());
        }

        [Fact]
        public void SaveKeyWritesTheDungeonAndHeroAndTheyLoadBackAfterARestart()
        {
            string level = null;
            LocValue at = default(LocValue);
            int xp = 0, items = 0, monsters = 0;
            string[] files = null;
            var steps = new List<Func<dmGame, bool>>(IntoADungeon());
            steps.Add(Do(g =>
            {
                level = g.theCurrentLevel.saveName;
                // The game lower-cases its save paths.
                string dir = (dmUtilities.GetSaveDirectory(0) + "worlds/testworld/").ToLowerInvariant();
                files = new[] { dir + "tester/tester_save.xml", dir + "tester/tester_hero.xml", dir + "tester/" + level.ToLowerInvariant() + ".map", dir + level.ToLowerInvariant() + "_actors.xml", dir + "testworld_gazetteer.xml" };
                foreach (string f in files) System.IO.File.Delete(f);
            }));
            // a battering ram with no crew yet is saved with the floor
            steps.AddRange(Console("spawn battering_ram 2 0"));
            steps.Add(Until(g => System.IO.File.Exists(files[0]), Keys.F12));
            steps.Add(Do(g =>
            {
                foreach (string f in files) Assert.True(System.IO.File.Exists(f), f);
                at = g.dungeonMans.Location;
                xp = g.dungeonMans.iCurrentXP;
                items = g.dungeonMans.GetInventoryList().Count;
                monsters = g.allActors.OfType<dmMonster>().Count();
            }));
            // a save that can't be written gives up with the error instead of retrying for ever: the game file, then the
            // floor's actors (a folder stands in the file's place)
            steps.Add(Do(g =>
            {
                foreach (string f in new[] { files[0], files[3] })
                {
                    System.IO.File.Delete(f);
                    System.IO.Directory.CreateDirectory(f);
                    Exception failed = null;
                    var save = new System.Threading.Thread(() => { try { g.SaveAllGameData(); } catch (Exception ex) { failed = ex; } }) { IsBackground = true };
                    save.Start();
                    Assert.True(save.Join(30000), f);
                    Assert.IsType<UnauthorizedAccessException>(failed);
                    System.IO.Directory.Delete(f);
                }
                g.SaveAllGameData();
            }));
            Play("class_fighter", steps.ToArray());
            Play("class_fighter", false, Do(g =>
            {
                Assert.IsType<dmDungeonLevel_Structured>(g.theCurrentLevel);
                Assert.Equal(level, g.theCurrentLevel.saveName);
                Assert.Equal(at, g.dungeonMans.Location);
                Assert.Equal(xp, g.dungeonMans.iCurrentXP);
                Assert.Equal(items, g.dungeonMans.GetInventoryList().Count);
                Assert.Equal(monsters, g.allActors.OfType<dmMonster>().Count());
            }));
        }

        [Fact]
        public void TheSwampBossLairSavedAndContinuedOpensItsPortalWhenTheBossFalls()
        {
            var steps = new List<Func<dmGame, bool>>(LeaveAcademy());
            steps.Add(Do(g => g.ParseConsoleCommand("sd swamp_boss_dungeon_data")));
            steps.AddRange(TakeGateway(w => w.areaGenerationData == "swamp_boss_dungeon_data"));
            steps.Add(Do(g => Assert.IsType<dmDungeonLevel_SwampBossLair>(g.theCurrentLevel)));
            steps.Add(PressEach(Keys.F12));
            steps.Add(Frames(5));
            Play("class_fighter", steps.ToArray());
            Play("class_fighter", false, Do(g =>
            {
                Assert.IsType<dmDungeonLevel_SwampBossLair>(g.theCurrentLevel);
                dmMonster boss = g.allActors.OfType<dmMonster>().Single(m => m.ArchetypeName == "lizardmans_pope");
                boss.TakeDamage(boss.health + 100, g.dungeonMans);
            }),
            g => g.allActors.OfType<dmGateway>().Any(w => w.ArchetypeName == "post_boss_portal"));
        }

        [Theory]
        [InlineData("class_fighter", "mastery_weapons", "perk_weapons_2", "sp_mighty_whack", 0)]
        [InlineData("class_wizard", "mastery_basic_wizard", "perk_basic_wizard_2", "sp_bolt_of_foom", 3)]
        public void XpLevelsTheHeroUpAndHisPointBuysTheNextPerkInTheMasteriesPanel(string heroClass, string masteryName, string perkName, string firstPerksPower, int tab)
        {
            Func<dmGame, dmMastery> mastery = g => g.dungeonMans.masteries.Single(m => m.ArchetypeName == masteryName);
            // The class's tab is reached with Down from the first; Right goes in to the first perk, Right again to the second.
            Keys[] toSecondPerk = Enumerable.Repeat(Keys.Down, tab).Concat(new[] { Keys.Right, Keys.Right }).ToArray();
            var steps = new List<Func<dmGame, bool>>
            {
                Do(g =>
                {
                    Assert.Equal(1, g.dungeonMans.iLevel);
                    Assert.Equal(1, mastery(g).iPointsSpentByPlayer);
                    Assert.DoesNotContain(g.dungeonMans.perks, p => p.ArchetypeName == perkName);
                }),
            };
            // Without a point to spend, the second perk stays unbought.
            steps.Add(PressEach(Keys.K));
            steps.Add(g => g.bShowMasteriesMode);
            steps.Add(PressEach(toSecondPerk.Concat(new[] { Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter }).ToArray()));
            steps.Add(Frames(4));
            steps.Add(Do(g => Assert.Equal(1, mastery(g).iPointsSpentByPlayer)));
            steps.Add(PressEach(Keys.K));
            steps.Add(g => !g.bShowMasteriesMode);
            // 130 XP reach level 2, which gives a mastery point.
            steps.AddRange(Console("awardxp 130"));
            steps.Add(Do(g =>
            {
                Assert.Equal(2, g.dungeonMans.iLevel);
                Assert.Equal(1, g.dungeonMans.iUnspentMasteryPoints);
                Assert.Equal(g.dungeonMans.maxHealth, g.dungeonMans.health);
                // the XP bar runs from the XP that reached level 2 to the XP level 3 needs
                int current, required;
                float percent = g.GetPercentXPTowardNextLevel(out current, out required);
                Assert.Equal(425, required);
                Assert.Equal((current - 120) / (float)(425 - 120), percent);
            }));
            steps.Add(Ready);
            steps.Add(PressEach(Keys.K));
            steps.Add(g => g.bShowMasteriesMode);
            // One Enter buys it: the panel takes the press in Update and keeps it for the Draw that spends it.
            steps.Add(PressEach(Keys.Enter));
            steps.Add(g => mastery(g).iPointsSpentByPlayer == 2);
            steps.Add(Do(g =>
            {
                Assert.Equal(0, g.dungeonMans.iUnspentMasteryPoints);
                Assert.Contains(g.dungeonMans.perks, p => p.ArchetypeName == perkName);
                // the next perk carries what the first gave
                Assert.Contains(g.dungeonMans.specialPowers, p => p.ArchetypeName == firstPerksPower);
            }));
            Play(heroClass, steps.ToArray());
        }

        [Fact]
        public void InventoryEquipsABladeIdentifiesAnotherAndTheDrinkablesMenuHealsWithAPotion()
        {
            dmItem blade = null;
            int hp = 0, potions = 0;
            Func<dmGame, int> Potions = g => g.dungeonMans.GetInventoryList().Count(i => i.ArchetypeName == "potion_healing");
            var steps = new List<Func<dmGame, bool>>();
            steps.AddRange(Console("giveitem weapon_1h_legendary"));
            steps.Add(Do(g =>
            {
                blade = g.dungeonMans.GetInventoryList().Single(i => i.ArchetypeName == "weapon_1h_legendary");
                Assert.Equal("weapon_sword", g.dungeonMans.GetItemForSlot(ESlot.ES_RightHand).ArchetypeName);
            }));
            // The equipment panel: down the list to the blade, Enter wields it.
            steps.Add(PressEach(Keys.E));
            steps.Add(g => g.bInventoryMode);
            steps.Add(Later(g => Enumerable.Repeat(Keys.Down, g.displayInventoryList.FindIndex(h => h.myItem == blade)).Concat(new[] { Keys.Enter }).Select(k => PressEach(k))));
            steps.Add(g => g.dungeonMans.GetItemForSlot(ESlot.ES_RightHand) == blade);
            steps.Add(Do(g => Assert.Contains(g.dungeonMans.GetInventoryList(), i => i.ArchetypeName == "weapon_sword" && !i.bEquipped)));
            steps.Add(PressEach(Keys.E));
            steps.Add(g => !g.bInventoryMode && Ready(g));
            // An item card compares two bucklers by the block it shows, their magic bonus with it.
            steps.Add(Do(g =>
            {
                dmItem plain = g.SpawnItemFromArchetype("armor_shield"), better = g.SpawnItemFromArchetype("armor_shield");
                better.iMagicPlusToItem = 2;
                string[] card = new string[24];
                better.FillItemInfoStrings(ref card, plain);
                Assert.Equal("12 ^5(+2)^7", card[1]);
                // a cap is set against the worn cap and gloves against the worn gloves
                dmHero hero = g.dungeonMans;
                dmItem swapped = null;
                foreach (string kind in new[] { "helm_cap", "gloves_leather" })
                {
                    dmEquippable worn = (dmEquippable)g.SpawnItemFromArchetype(kind);
                    hero.Equip(worn, false, ref swapped);
                    Assert.Same(worn, hero.GetComparisonVsItem((dmEquippable)g.SpawnItemFromArchetype(kind)));
                }
                // a set of one armour type is shoulders, chest, pants and boots alike: light boots break a heavy set
                dmEquippable[] kept = (dmEquippable[])hero.equippedItems.Clone();
                ulong heavy = (ulong)ItemInformation.II_HeavyArmor;
                hero.equippedItems[(int)ESlot.ES_Shoulders] = new dmShoulders { itemInfoFlags = heavy };
                hero.equippedItems[(int)ESlot.ES_Chest] = new dmArmor { itemInfoFlags = heavy };
                hero.equippedItems[(int)ESlot.ES_Pants] = new dmPants { itemInfoFlags = heavy };
                hero.equippedItems[(int)ESlot.ES_Boots] = new dmBoots { itemInfoFlags = (ulong)ItemInformation.II_LightArmor };
                bool usable = false;
                Assert.False(hero.IsWearingSetOfThisArmorType(ItemInformation.II_HeavyArmor, ref usable, out int pieces));
                Assert.Equal(3, pieces);
                hero.equippedItems = kept;
            }));
            // An unknown magic blade in the pack: X on it in the panel reads a scroll of identify over it.
            steps.AddRange(Console("giveitem scroll_identify"));
            steps.Add(Do(g => { blade = g.dungeonMans.GetInventoryList().First(i => i.ArchetypeName == "weapon_sword"); blade.bIsMagic = true; blade.bIsIdentified = false; }));
            steps.Add(PressEach(Keys.E));
            steps.Add(g => g.bInventoryMode);
            steps.Add(Later(g => Enumerable.Repeat(Keys.Down, g.displayInventoryList.FindIndex(h => h.myItem == blade)).Concat(new[] { Keys.X }).Select(k => PressEach(k))));
            steps.Add(g => blade.bIsIdentified);
            steps.Add(Do(g => Assert.DoesNotContain(g.dungeonMans.GetInventoryList(), i => i.ArchetypeName == "scroll_identify")));
            steps.Add(PressEach(Keys.E));
            steps.Add(g => !g.bInventoryMode && Ready(g));
            // Hurt, he drinks a healing potion from the drinkables menu; it costs his turn.
            steps.Add(Do(g => { g.dungeonMans.health = hp = g.dungeonMans.maxHealth - 10; potions = Potions(g); Assert.True(potions > 0); }));
            steps.Add(PressEach(Keys.Q));
            steps.Add(g => g.bDrinkablesMode);
            steps.Add(PressEach(Keys.Enter));
            steps.Add(g => g.dungeonMans.health > hp);
            steps.Add(Do(g =>
            {
                Assert.Equal(hp + 10, g.dungeonMans.health);
                Assert.Equal(potions - 1, Potions(g));
                Assert.False(g.bDrinkablesMode);
            }));
            Play("class_fighter", steps.ToArray());
        }

        // Runs a console line that spawns a monster, then hands it over.
        static IEnumerable<Func<dmGame, bool>> Spawn(string line, Action<dmMonster> got)
        {
            List<dmMonster> before = null;
            yield return Do(g => before = g.allActors.OfType<dmMonster>().ToList());
            foreach (var st in Console(line)) yield return st;
            yield return Do(g => got(g.allActors.OfType<dmMonster>().Except(before).Single()));
        }

        // A rat three tiles away in the hero's sight, spawned with the console; the steps hand it over when it stands.
        static IEnumerable<Func<dmGame, bool>> RatInSight(Action<dmMonster> got)
        {
            LocValue spot = default(LocValue);
            // Some way off in the hero's sight, three steps where the floor allows.
            yield return Do(g => spot = g.theCurrentLevel.worldTileData.Where(t => !t.IsWall() && t.IsEmpty() && t.bHasHeroLOS && t.Location.FlatTileDistanceFrom(g.dungeonMans.Location) >= 2)
                .OrderBy(t => Math.Abs(t.Location.FlatTileDistanceFrom(g.dungeonMans.Location) - 3)).First().Location);
            yield return Later(g => Console("spawn giant_rat " + (spot.X - g.dungeonMans.Location.X) + " " + (spot.Y - g.dungeonMans.Location.Y)));
            yield return Do(g => got((dmMonster)g.theCurrentLevel.GetTile(spot).ContainedObjects().First(a => a is dmMonster)));
        }

        // Equips an item the console gives, through the equipment panel.
        static IEnumerable<Func<dmGame, bool>> GiveAndEquip(string arc)
        {
            dmItem item = null;
            foreach (var st in Console("giveitem " + arc)) yield return st;
            yield return PressEach(Keys.E);
            yield return g => g.bInventoryMode;
            yield return Later(g =>
            {
                item = g.dungeonMans.GetInventoryList().First(i => i.ArchetypeName == arc);
                return Enumerable.Repeat(Keys.Down, g.displayInventoryList.FindIndex(h => h.myItem == item)).Concat(new[] { Keys.Enter, Keys.E }).Select(k => PressEach(k));
            });
            yield return g => !g.bInventoryMode && item.bEquipped && Ready(g);
        }

        [Fact]
        public void LookModeThenABowShotAimedWithTheIconAndAShotAtHimselfAskedFirst()
        {
            dmMonster rat = null;
            var steps = new List<Func<dmGame, bool>>(IntoADungeon());
            steps.AddRange(GiveAndEquip("weapon_bow"));
            // A champion, so one arrow does not kill it.
            steps.AddRange(Spawn("spawnmonster giant_rat champ", m => rat = m));
            // Look: the icon comes up and goes away again.
            steps.Add(PressEach(Keys.L));
            steps.Add(g => g.bTargetingMode && g.targetingIcon != null);
            steps.Add(PressEach(Keys.L));
            steps.Add(g => !g.bTargetingMode && g.targetingIcon == null);
            // Ranged: the icon starts on the hero; he moves it onto the rat, and the second press shoots and ends the turn.
            steps.Add(PressEach(Keys.F));
            steps.Add(g => g.bTargetingMode);
            steps.Add(Do(g => Assert.Equal(g.dungeonMans.Location, g.targetingIcon.Location)));
            steps.Add(MoveIcon(g => rat.Location));
            steps.Add(PressEach(Keys.F));
            steps.Add(g => !g.bTargetingMode && Ready(g));
            steps.Add(Do(g =>
            {
                Assert.Same(rat, g.dungeonMans.lastTargetedActor);
                Assert.Same(g.dungeonMans, rat.lastCreatureToTargetMe);
            }));
            // The next shot starts on the last target; aimed at himself, he is asked first and No cancels.
            steps.Add(PressEach(Keys.F));
            steps.Add(g => g.bTargetingMode);
            steps.Add(Do(g => Assert.Equal(rat.Location, g.targetingIcon.Location)));
            steps.Add(MoveIcon(g => g.dungeonMans.Location));
            steps.Add(PressEach(Keys.F));
            steps.Add(g => g.bDialogBoxMode);
            steps.Add(Do(g => Assert.Equal(HeroDialogReason.HERODR_TryingToShootSelf, g.dungeonMans.dialogReason)));
            steps.Add(PressEach(Keys.N));
            steps.Add(g => !g.bDialogBoxMode);
            Play("class_fighter", steps.ToArray());
        }

        [Fact]
        public void AWizardChambersBoltOfFoomByItsHotkeyAndCastsAScriptedPowerFromTheMenu()
        {
            dmMonster rat = null;
            int mana = 0;
            var steps = new List<Func<dmGame, bool>>(IntoADungeon());
            // The dungeon's own creatures are sent away, so the rat is the only foe about.
            steps.Add(Do(g => g.allActors.OfType<dmCreature>().Where(c => c != g.dungeonMans).ToList().ForEach(c => c.RemoveMeFromGame(g))));
            steps.AddRange(Spawn("spawnmonster giant_rat champ", m => rat = m));
            // The rat ends its moves before the hero acts, so it stands where the target is put.
            steps.Add(Ready);
            steps.Add(Do(g => mana = g.dungeonMans.mana));
            // The powers menu: F1 puts the bolt on hotkey 1. Key 1 then chambers it, the target on the nearest foe; Escape
            // puts it away unspent.
            steps.Add(PressEach(Keys.P));
            steps.Add(g => g.bSelectPowerMode);
            steps.Add(PressEach(Keys.F1, Keys.P));
            steps.Add(g => !g.bSelectPowerMode && dmGazetteer.PowerHotkeys[0] == "sp_bolt_of_foom");
            steps.Add(PressEach(Keys.D1));
            steps.Add(g => g.bTargetingMode);
            steps.Add(Do(g =>
            {
                Assert.Equal("sp_bolt_of_foom", g.dungeonMans.chamberedSpecialPower.ArchetypeName);
                Assert.Equal(rat.Location, g.targetingIcon.Location);
            }));
            steps.Add(PressEach(Keys.Escape));
            steps.Add(g => !g.bTargetingMode && g.dungeonMans.chamberedSpecialPower == null);
            steps.Add(Do(g => Assert.Equal(mana, g.dungeonMans.mana)));
            // a power he has not got is refused, and preparing it chambers nothing
            steps.Add(Do(g =>
            {
                Assert.False(g.TryUsingHeroPower("sp_mighty_whack"));
                g.dungeonMans.PrepareSpecialAttack(g, "sp_mighty_whack", null);
                Assert.Null(g.dungeonMans.chamberedSpecialPower);
                Assert.False(g.bTargetingMode);
            }));
            // Foomsplosion, the next power in the menu, runs its launch script: Enter chambers it, Enter casts it; the mana is
            // paid and the bursts around the target fall on the rat.
            steps.Add(PressEach(Keys.P));
            steps.Add(g => g.bSelectPowerMode);
            steps.Add(PressEach(Keys.Down, Keys.Enter));
            steps.Add(g => g.bTargetingMode);
            steps.Add(Do(g => Assert.Equal("sp_foomsplosion", g.dungeonMans.chamberedSpecialPower.ArchetypeName)));
            steps.Add(PressEach(Keys.Enter));
            steps.Add(g => !g.bTargetingMode);
            steps.Add(Do(g => { Assert.Equal(mana - 5, g.dungeonMans.mana); Assert.Null(g.dungeonMans.chamberedSpecialPower); }));
            steps.Add(g => rat.lastCreatureToTargetMe == g.dungeonMans);
            Play("class_wizard", steps.ToArray());
        }

        [Fact]
        public void StairsLeadDownAndBackUpToTheSavedFloorAndOutToTheOverworld()
        {
            LocValue entrance = default(LocValue), down = default(LocValue);
            string floor1 = null;
            var steps = new List<Func<dmGame, bool>>(IntoADungeon());
            steps.Add(Do(g =>
            {
                var lvl = (dmDungeonLevel)g.theCurrentLevel;
                entrance = g.lastOverworldPosition;
                down = lvl.stairsDown[0].Location;
                floor1 = lvl.saveName;
                Assert.Equal(1, g.dungeonMans.iCurrentFloor);
            }));
            steps.AddRange(TakeGateway(w => w.direction == GatewayDirection.down));
            steps.Add(Do(g =>
            {
                var lvl = (dmDungeonLevel)g.theCurrentLevel;
                Assert.Equal(2, g.dungeonMans.iCurrentFloor);
                Assert.NotEqual(floor1, lvl.saveName);
                Assert.Null(lvl.stairsDown);
                Assert.IsType<dmRoom_BossArena>(lvl.GetRoomFromID(0));
                Assert.Equal(lvl.stairsUp[0].Location, g.dungeonMans.Location);
            }));
            // Back up: the first floor is the one saved on the way down, and he stands on its stairs down.
            steps.AddRange(TakeGateway(w => w.direction == GatewayDirection.up));
            steps.Add(Do(g =>
            {
                var lvl = (dmDungeonLevel)g.theCurrentLevel;
                Assert.Equal(floor1, lvl.saveName);
                Assert.Equal(down, g.dungeonMans.Location);
                Assert.Equal(down, lvl.stairsDown[0].Location);
            }));
            // Up again: out to the dungeon's entrance on the overworld.
            steps.AddRange(TakeGateway(w => w.direction == GatewayDirection.up));
            steps.Add(Do(g =>
            {
                Assert.True(g.dungeonMans.bIsInOverworld);
                Assert.Same(g.theWorld, g.theCurrentLevel);
                Assert.Equal(entrance, g.dungeonMans.Location);
            }));
            Play("class_fighter", steps.ToArray());
        }

        [Fact]
        public void HeroWalksBumpsWallsOpensDoorsAndSwapsWithNpcsAsTheTurnsGoRound()
        {
            LocValue start = default(LocValue), npcAt = default(LocValue), heroAt = default(LocValue);
            dmTownsmans npc = null;
            dmDoor door = null;
            int minAP = 100;
            float camY = 0;
            // Down out of the great hall: the door on the way opens as he walks into it.
            var steps = new List<Func<dmGame, bool>>
            {
                Ready,
                Do(g => { start = g.dungeonMans.Location; camY = g.vCameraAnchor.Y; door = (dmDoor)g.theCurrentLevel.GetTile(start.X, start.Y + 5).ContainedObjects().First(a => a is dmDoor); }),
            };
            for (int i = 1; i <= 7; i++)
            {
                int n = i;
                steps.Add(PressEach(Keys.Down));
                steps.Add(g => { minAP = Math.Min(minAP, g.dungeonMans.iCurrentAP); return g.dungeonMans.Location.Y == start.Y + n && Ready(g) && g.dungeonMans.iCurrentAP >= 100; });
            }
            steps.Add(Do(g =>
            {
                Assert.True(door.bOpen);
                Assert.True(minAP < 100, "a step costs AP, given back when the turn comes round");
                Assert.True(g.vCameraAnchor.Y > camY, "the camera follows the hero");
            }));
            // A wall stops him and costs nothing.
            steps.AddRange(Bump(g => g.theCurrentLevel.worldTileData.First(t => t.IsWall() && FreeBeside(g, t.Location) != null && t.Location.FlatTileDistanceFrom(g.dungeonMans.Location) < 20).Location));
            steps.Add(Do(g => { heroAt = g.dungeonMans.Location; }));
            steps.Add(Frames(10));
            steps.Add(Do(g => { Assert.Equal(heroAt, g.dungeonMans.Location); Assert.Equal(100, g.dungeonMans.iCurrentAP); }));
            // A townsman swaps places with him.
            steps.AddRange(Bump(g =>
            {
                npc = g.allActors.OfType<dmTownsmans>().First(n => n.GetType() == typeof(dmTownsmans) && !n.bDontSwapWithHero && n.questToGive == null && FreeBeside(g, n.Location) != null);
                npcAt = npc.Location;
                return npcAt;
            }));
            steps.Add(Do(g => { Assert.Equal(npcAt, g.dungeonMans.Location); Assert.True(npc.Location.IsAdjacentTo(npcAt, true), "the NPC takes the hero's tile"); }));
            Play("class_fighter", steps.ToArray());
        }

        // Each kind of dungeon in the new world, floor after floor down its stairs, made as ChangeMap makes a new level
        // from the gateway taken: every floor must let the hero walk from where he arrives to all its gateways.
        [Fact]
        public void EveryKindOfDungeonInTheWorldGeneratesWalkableFloorsDownItsStairs()
        {
            var kinds = new HashSet<string>();
            Play("class_fighter", Do(g =>
            {
                // Temples only rise in deep forest: one is put on the map as a rumour would put it.
                dmGazetteer.GenerateRumoredDungeonBasedOnLocation(new LocValue(40, 40), "temple_dungeon_data");
                foreach (var gde in dmGazetteer.locationDictionary.Values.OfType<GazetteerDungeonEntry>().GroupBy(e => e.dungeonArchetype).Select(e => e.First()))
                    for (int seed = 1; seed <= 3; seed++)
                    {
                        string arc = ((dmAreaData)g.GetGenerationDataArchetype(gde.dungeonArchetype)).worldArchetype;
                        dmGateway gw = arc == "dmDungeonLevel_Cave" ? new dmCaveGateway { bWestSideEntry = true } : new dmGateway();
                        gw.worldArchetypeToLoad = arc;
                        gw.areaGenerationData = gde.dungeonArchetype;
                        gw.levelName = gde.strLocationName;
                        gw.iDestinationFloor = 1;
                        gw.nextAreaThreat = gde.baseThreat;
                        gw.direction = GatewayDirection.down;
                        while (gw != null)
                        {
                            string where = gw.worldArchetypeToLoad + " floor " + gw.iDestinationFloor + " seed " + seed;
                            g.allActors.Clear(); g.allObjects.Clear(); g.allUpdateActors.Clear();
                            g.currentActivatedGateway = gw;
                            var m = (dmDungeonLevel)Activator.CreateInstance(typeof(dmGame).Assembly.GetType("DungeonMans." + gw.worldArchetypeToLoad));
                            g.theCurrentLevel = m;
                            m.GenerateWorld(seed, g, gw.levelName, gw.iDestinationFloor, gw.areaGenerationData, gw.nextAreaThreat);
                            kinds.Add(gw.worldArchetypeToLoad);
                            var reach = Reachable(m, m.GetStartLocation(gw));
                            var stairs = (m.stairsUp ?? new List<dmGateway>()).Concat(m.stairsDown ?? new List<dmGateway>()).ToList();
                            Assert.All(stairs, st => Assert.True(reach.Contains(m.GetTile(st.Location).iTileID), where + ": stairs at " + st.Location.X + "," + st.Location.Y));
                            // A floor without stairs is a boss's: its way out opens where the boss falls.
                            dmMonster boss = (m.GetRoomFromID(0) as dmRoom_BossArena)?.bossCreature ?? m.worldTileData.SelectMany(t => t.ContainedObjects().OfType<dmMonster>()).FirstOrDefault(b => b.bIsBossMonster);
                            Assert.True(stairs.Any() || (boss != null && reach.Contains(m.GetTile(boss.Location).iTileID)), where + ": no way on");
                            if (gw.iDestinationFloor < gde.numFloors) Assert.True(m.stairsDown != null && m.stairsDown.Count > 0, where + ": no way down");
                            gw = m.stairsDown?.FirstOrDefault();
                        }
                    }
            }));
            // All the kinds the shipped data names: the standard dungeons, the temple and the sites every world gets.
            Assert.Equal(new[] { "Cave", "Crypt", "NaturalStructured", "PurpleSpire", "Structured", "Swamp", "SwampBossLair", "Temple", "Tower", "Warren", "dmEnemyFortress" },
                kinds.Select(k => k.Replace("dmDungeonLevel_", "")).OrderBy(k => k, StringComparer.Ordinal));
        }
    }
}
