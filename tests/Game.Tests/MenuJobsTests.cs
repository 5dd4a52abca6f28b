/*
 * Drives the title menu with real key presses on the running game. Each test wipes the base
 * folder, then runs the game through a list of steps that press keys, wait for a menu state, or
 * assert on game and file state. Play starts the steps only once the main menu exists and tries
 * them one at a time. A run may end with the game exiting on its own. Some tests run the game
 * several times in a row, each run reading the settings.ini and saves the one before left, so the
 * order of their Play calls matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DungeonMans;
using Xunit;
using MMS = DungeonMans.dmMainMenuInterface.MainMenuState;

namespace Game.Tests
{
    public class MenuJobsTests
    {
        // Marks that the game is expected to end by itself at this step.
        private static readonly Func<dmGame, bool> GameExits = g => false;

        // Runs the game on the saves left by the last run, doing the steps one after another: a step returns true when
        // done; a few frames pass between steps.
        private static void Play(int timeoutSeconds, params Func<dmGame, bool>[] steps)
        {
            // i is the current step and ticks counts timer calls since the last step finished.
            // Each step is first tried on the fifth call, about 100 ms after the one before.
            int i = 0, ticks = 0;
            try
            {
                GameDriver.Run(game =>
                {
                    // By short-circuit, ticks only counts once mainMenu is non-null, so the wait
                    // before the first step begins with the menu.
                    if (game.mainMenu != null && ++ticks > 4 && steps[i](game)) { i++; ticks = 0; }
                    // Returning true after the last step makes GameDriver.Run exit the game.
                    return i == steps.Length;
                }, timeoutSeconds);
            }
            catch (Exception e)
            {
                // Timeouts and failed asserts are rethrown with the index of the step that was
                // current.
                throw new Exception("step " + i + " failed", e);
            }
            // Run also returns normally when the game quits by itself. That is accepted only if
            // the current step is GameExits, compared by reference.
            if (i < steps.Length && steps[i] != GameExits) throw new Exception("the game ended at step " + i);
        }

        // No saves and no settings.ini, with the given folders made under the base folder.
        private static void Fresh(params string[] dirs)
        {
            // The whole base folder goes, settings.ini included, so the next start writes fresh
            // settings.
            if (Directory.Exists(dmUtilities.GetBaseDirectory())) Directory.Delete(dmUtilities.GetBaseDirectory(), true);
            // Each dir is appended straight to the base directory. For example, "save0/worlds/old"
            // in the erase test makes slot 0 count as loadable.
            foreach (string dir in dirs) Directory.CreateDirectory(dmUtilities.GetBaseDirectory() + dir);
        }

        // Presses the keys one by one, a few frames apart.
        private static Func<dmGame, bool> Key(params Keys[] keys)
        {
            // n is the next key and t counts calls. A key goes down on every fourth call, so keys
            // land about 80 ms apart.
            int n = 0, t = 0;
            // The step is done on the same call that pressed the last key, before the game has
            // necessarily acted on it; the At steps that follow wait for that.
            return g => { if (++t % 4 == 0) GameDriver.Press(g, keys[n++]); return n == keys.Length; };
        }

        private static Func<dmGame, bool> Type(string text)
        {
            // Each character becomes the Keys value of its upper-case code, which matches for the
            // letters A to Z. Enter ends the entry, so "bob" becomes B, O, B, Enter.
            return Key(text.Select(c => (Keys)char.ToUpperInvariant(c)).Concat(new[] { Keys.Enter }).ToArray());
        }

        private static Func<dmGame, bool> At(MMS state)
        {
            // Done only once the menu reaches the state; it is used after a key press to wait for
            // the screen that key leads to.
            return g => g.mainMenu.eMainMenuState == state;
        }

        private static Func<dmGame, bool> Check(Action<dmGame> check)
        {
            // Runs its assertions once and always completes; a failing assert throws out through
            // Play.
            return g => { check(g); return true; };
        }

        // The preview alert takes keys only after 5 s.
        private static Func<dmGame, bool> PastPreview()
        {
            // Enter is pressed on every call while the alert is up, so a press made before it
            // accepts keys is simply repeated. The step is done at the title.
            return g => { if (g.mainMenu.eMainMenuState == MMS.MMS_PreviewAlert) GameDriver.Press(g, Keys.Enter); return g.mainMenu.eMainMenuState == MMS.MMS_MainTitle; };
        }

        // Title New game → empty slot 0 → world "world" → hero name → first stat row → class → two perks → sprite.
        private static Func<dmGame, bool>[] NewGame(string strHero, params Func<dmGame, bool>[] atRollStats)
        {
            // The atRollStats steps run on the stat roll screen before Enter accepts the current
            // row. The last two steps wait for the menu to close and for the hero's first turn.
            return new Func<dmGame, bool>[]
            {
                PastPreview(), Key(Keys.Enter), At(MMS.MMS_SelectNewAcademySlot),
                Key(Keys.Up), Check(g => Assert.Equal(0, g.mainMenu.iMainMenuSelect)),
                Key(Keys.Enter), At(MMS.MMS_WorldGeneration),
                Type("world"), At(MMS.MMS_WaitForWorld),
                g => g.iThreadCompleteNumber == 100,
                Key(Keys.Enter), At(MMS.MMS_EnterName),
                Type(strHero), At(MMS.MMS_RollStats),
            }.Concat(atRollStats).Concat(new Func<dmGame, bool>[]
            {
                Key(Keys.Enter), At(MMS.MMS_ChooseClass),
                Key(Keys.Enter), At(MMS.MMS_ChoosePerks),
                Key(Keys.Enter, Keys.Enter), At(MMS.MMS_ChooseSprite), Check(g => Assert.Equal(2, g.dungeonMans.perks.Count)),
                Key(Keys.Enter), g => !g.bShowMainMenu,
                g => g.gamePhase == GameTurnPhase.WaitForHeroAction,
            }).ToArray();
        }

        [Fact]
        public void TheSplashGoesAtTheFirstUpdateAndTheErrorFormShowsTheException()
        {
            // Program.splash is a static field reached by reflection. A splash shown and stored
            // there must be cleared and hidden by the running game.
            FieldInfo splash = typeof(dmGame).Assembly.GetType("DungeonMans.Program").GetField("splash");
            dmSplashScreen screen = new dmSplashScreen();
            screen.Show();
            splash.SetValue(null, screen);
            Play(30, g => splash.GetValue(null) == null && !screen.Visible);

            using (dmErrorForm form = new dmErrorForm { thrownException = new InvalidOperationException("the dungeon fell in") })
            {
                form.Show();
                // The form's single TextBox carries the exception's message.
                Assert.Contains("the dungeon fell in", form.Controls.OfType<TextBox>().Single().Text);
            }
        }

        [Fact]
        public void SettingsAreWrittenWhenMissingAndAnOutdatedFileWipesTheSaveSlots()
        {
            Fresh();
            string ini = dmUtilities.GetBaseDirectory() + "settings.ini";
            // One run with no settings.ini writes a default file and makes the save folders; slot
            // 2 is checked here.
            Play(30, g => true);
            Assert.Contains("version=SteamEarlyAccess1_2_2", File.ReadAllLines(ini));
            Assert.Contains("music=80", File.ReadAllLines(ini));
            Assert.True(Directory.Exists(dmUtilities.GetSaveDirectory(2)));

            // An old world in slot 1 and a file at version 0 set up the outdated case. Its music
            // value must still be kept.
            Directory.CreateDirectory(dmUtilities.GetSaveDirectory(1) + "worlds/old");
            File.WriteAllLines(ini, new[] { "version=0", "lastworld=old", "music=30" });
            Play(30, Check(g =>
            {
                // The volume comes from the file, while the outdated version clears the world name
                // and removes slot 1's worlds.
                Assert.Equal(30, dmAudio.musicVolume);
                Assert.Equal("", g.strActiveWorldName);
                Assert.False(Directory.Exists(dmUtilities.GetSaveDirectory(1) + "worlds"));
                Assert.False(g.mainMenu.bCanLoadGame);
            }));
            Assert.Contains("version=SteamEarlyAccess1_2_2", File.ReadAllLines(ini));
            // the wiped world leaves an empty lastworld line: read again, it stays empty and the lines after it keep their keys
            Assert.Contains("lastworld=", File.ReadAllLines(ini));
            // The third run reads the file that the second run rewrote.
            Play(30, Check(g =>
            {
                Assert.Equal("", g.strActiveWorldName);
                Assert.Equal(30, dmAudio.musicVolume);
            }));
            Assert.Contains("music=30", File.ReadAllLines(ini));
        }

        [Fact]
        public void PreviewWaitsFiveSecondsThenTheTitleSkipsContinueLeadsToCreditsAndQuitEndsTheGame()
        {
            Fresh();
            // Up from the preview lands on new_academy. Two Downs and Enter open the credits.
            // After Escape, one Down and Enter quits, so the game ends itself at GameExits.
            Play(30,
                Key(Keys.Enter), Check(g => Assert.Equal(MMS.MMS_PreviewAlert, g.mainMenu.eMainMenuState)),
                PastPreview(),
                Key(Keys.Up), Check(g => Assert.Equal((int)MainMenuOption.new_academy, g.theRenderer.ui_SelectedStartMenuOption)),
                Key(Keys.Down, Keys.Down, Keys.Enter), At(MMS.MMS_Credits),
                Key(Keys.Escape), At(MMS.MMS_MainTitle),
                Key(Keys.Down, Keys.Enter), GameExits);
        }

        [Fact]
        public void NewGameFromTheTitleMenuPutsTheNewHeroInTheAcademyGreetedByTheHeadmaster()
        {
            Fresh();
            // At the roll screen, the rolls must lie in 7 to 18 and every class is given helm_cap
            // as shoulder start. Then the sixth row rejects bob, so a second bob is refused and
            // tom is typed instead.
            Play(120, NewGame("bob",
                Check(g => Assert.All(g.mainMenu.statRolls, v => Assert.InRange(v, 7, 18))),
                // a class whose definition names shoulder gear starts with it worn
                Check(g => { foreach (dmCharacterClass c in g.gameSystemArchetypes.OfType<dmCharacterClass>()) c.strShouldersStart = "helm_cap"; }),
                // The sixth row rejects the candidate; the name stays taken.
                Key(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Right, Keys.Enter), At(MMS.MMS_CharacterRejected),
                Key(Keys.Enter), At(MMS.MMS_EnterName),
                Type("bob"), Check(g => Assert.NotEqual("", g.mainMenu.strErrorText)),
                Key(Keys.Back, Keys.Back, Keys.Back), Type("tom"), At(MMS.MMS_RollStats)
            ).Concat(new[]
            {
                Check(g =>
                {
                    // The hero is tom, the name typed after bob was refused.
                    Assert.Equal("tom", g.dungeonMans.Name);
                    Assert.Equal("helm_cap", g.dungeonMans.GetItemForSlot(ESlot.ES_Shoulders)?.ArchetypeName);
                    Assert.IsType<dmAcademy>(g.theCurrentLevel);
                    // The restart test expects this same spot after the hero is saved and loaded.
                    Assert.Equal(new LocValue(100, 171), g.dungeonMans.Location);
                    Assert.True(g.bDialogBoxMode);
                    Assert.Equal("npc_academy_headmaster", g.currentDialogBox.dialogInstigator.ArchetypeName);
                }),
            }).ToArray());
        }

        [Fact]
        public void AWorldNameWithAForbiddenCharacterWaitsAndAnEmptyOneRollsTheWorldNameTable()
        {
            Fresh();
            // With OemPeriod in the name, Enter leaves the menu in WorldGeneration. After Back
            // clears it, the state reaches WaitForWorld with an empty name.
            Play(60,
                PastPreview(), Key(Keys.Enter, Keys.Up, Keys.Enter), At(MMS.MMS_WorldGeneration),
                Key(Keys.OemPeriod, Keys.Enter), Check(g => Assert.Equal(MMS.MMS_WorldGeneration, g.mainMenu.eMainMenuState)),
                Key(Keys.Back), At(MMS.MMS_WaitForWorld),
                g => g.iThreadCompleteNumber == 100,
                Check(g =>
                {
                    // The empty name rolls one of these four. The overworld file sits under the
                    // lower-cased name in slot 0.
                    Assert.Contains(g.strActiveWorldName, new[] { "Grimholt", "Bravia", "Mansfell", "Oakmarch" });
                    Assert.IsType<dmVoronoiOverworld>(g.theWorld);
                    Assert.True(File.Exists(dmUtilities.GetSaveDirectory(0) + "worlds/" + g.strActiveWorldName.ToLowerInvariant() + "/overworld.map"));
                }),
                Key(Keys.Enter), At(MMS.MMS_EnterName));
        }

        [Fact]
        public void AnOccupiedSlotIsErasedOnlyWhenTheEraseDialogIsConfirmed()
        {
            // A bare worlds/old folder in slot 0 is enough to make the slot occupied.
            Fresh("save0/worlds/old");
            // Down and Enter pick a new game, and Enter on occupied slot 0 raises the erase
            // question. The next Enter leaves the folder in place; Enter, Right and Enter then
            // erase it.
            Play(30,
                PastPreview(), Check(g => Assert.True(g.mainMenu.bCanLoadGame)),
                Key(Keys.Down, Keys.Enter), At(MMS.MMS_SelectNewAcademySlot),
                Key(Keys.Enter), Check(g => Assert.True(g.mainMenu.bAboutToEraseAcademy)),
                Key(Keys.Enter), Check(g => Assert.True(Directory.Exists(dmUtilities.GetSaveDirectory(0) + "worlds/old"))),
                Key(Keys.Enter, Keys.Right, Keys.Enter), g => !g.mainMenu.bAboutToEraseAcademy,
                Check(g =>
                {
                    Assert.False(Directory.Exists(dmUtilities.GetSaveDirectory(0) + "worlds"));
                    // Slot 0 has no loadable hero once it is wiped.
                    Assert.Null(g.mainMenu.loadableHeroes[0]);
                }),
                Key(Keys.Up, Keys.Enter), At(MMS.MMS_WorldGeneration));
        }

        [Fact]
        public void ContinueAfterARestartLoadsTheSavedHeroWhereHeStood()
        {
            Fresh();
            // After Escape and F12, the first run ends once bob_hero.xml exists under the world's
            // folder in slot 0.
            Play(120, NewGame("bob").Concat(new[] { Key(Keys.Escape, Keys.F12), g => File.Exists(dmUtilities.GetSaveDirectory(0) + "worlds/world/bob/bob_hero.xml") }).ToArray());
            // The second run is a fresh start on those saves, and Continue loads the hero.
            Play(60,
                PastPreview(),
                Key(Keys.Up), Check(g => Assert.Equal((int)MainMenuOption.load_game, g.theRenderer.ui_SelectedStartMenuOption)),
                Key(Keys.Enter), At(MMS.MMS_SelectGameToLoad),
                Key(Keys.Enter), g => !g.bShowMainMenu,
                Check(g =>
                {
                    Assert.Equal("", g.mainMenu.strErrorText);
                    Assert.Equal("bob", g.dungeonMans.Name);
                    Assert.IsType<dmAcademy>(g.theCurrentLevel);
                    Assert.Equal(new LocValue(100, 171), g.dungeonMans.Location);
                }));
        }

        [Fact]
        public void OptionsChangeVolumesAndTogglesAndLeavingWritesThemToSettings()
        {
            Fresh();
            // The values are read on the options screen, so the expected settings lines follow
            // from whatever the defaults are.
            bool bShowHealth = false;
            int iMusic = 0;
            Play(30,
                PastPreview(), Key(Keys.Down, Keys.Enter), At(MMS.MMS_Options),
                Check(g => { iMusic = dmAudio.musicVolume; bShowHealth = g.option_showEnemyHealthBars; }),
                Key(Keys.Left, Keys.Down, Keys.Down, Keys.Left), Check(g => Assert.NotEqual(bShowHealth, g.option_showEnemyHealthBars)),
                Key(Keys.Escape), At(MMS.MMS_MainTitle));
            // Leaving with Escape wrote settings.ini. Left lowered music by 10 and the later Left
            // flipped the health bar toggle, so a default of 80 is written as music=70.
            string[] lines = File.ReadAllLines(dmUtilities.GetBaseDirectory() + "settings.ini");
            Assert.Contains("music=" + (iMusic - 10), lines);
            Assert.Contains("showenemyhealth=" + (bShowHealth ? "0" : "1"), lines);
        }
    }
}
