/*
 * Drives the game through its developer tools from xUnit: most tests start the game with
 * GameDriver, walk the menu into a new game, then feed a list of per-frame steps. These steps
 * press keys, move the mouse, type console lines or call game methods, and assert on the state
 * that results. The private Play helper owns that loop and the menu phases. The other helpers
 * build steps or inputs for it: Line turns text into keys, Ready waits for the hero's turn, Mouse
 * injects pointer input and OpenRow finds room to walk. Steps share state through captured locals,
 * so a step that records a baseline must run before the one that compares with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DungeonMans;
using Xunit;
using static Game.Tests.GameDriver;

namespace Game.Tests
{
    /// <summary>
    /// A step is a Func&lt;dmGame, bool&gt; called once per frame until it returns true. A step
    /// that returns true at once acts as a one-shot action, and one that tests a condition acts as
    /// a wait.
    /// </summary>
    public class ToolJobsTests
    {
        // Starts the game, does what the menu does for a new game, then runs the steps in turn (a step returns
        // true when done) with the hero standing in the academy; or, with newGame false, on the title menu.
        private static void Play(int timeoutSeconds, params Func<dmGame, bool>[] steps)
        {
            // The form used by tests that need a running new game; the form with newGame false is
            // for tests that must act before any world exists.
            Play(timeoutSeconds, true, steps);
        }

        private static void Play(int timeoutSeconds, bool newGame, params Func<dmGame, bool>[] steps)
        {
            // phase 0 waits for the title menu, 1 runs the new-game step and 2 runs the test's own
            // steps. step indexes steps, and frames counts the frames spent on the preview alert.
            int phase = 0, frames = 0, step = 0;
            string status = "";
            // Created once here rather than inside the frame callback, so the same step object is
            // called on every frame of phase 1.
            Func<dmGame, bool> startNewGame = NewGame("toolworld", "Toolmans", "class_fighter");
            try
            {
                Run();
            }
            catch (Exception e)
            {
                // Wraps whatever escaped the run with the phase, the step index and the last
                // world-generation status, so a failure shows where the test got to; e.g. 'stuck
                // in phase 1, step 0 ...' means the new game never finished.
                throw new Exception("stuck in phase " + phase + ", step " + step + " " + status, e);
            }
            // A local function, so the frame callback can read and update phase, frames, step and
            // status, which the catch block above then reports.
            void Run() => GameDriver.Run(game =>
            {
                // Nothing can happen until the game has built its main menu.
                if (game.mainMenu == null) return false;
                if (phase == 0)
                {
                    // While the preview alert is up, Enter goes in only on every 25th frame,
                    // giving the menu time to react between presses.
                    if (game.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_PreviewAlert && ++frames % 25 == 0)
                        GameDriver.Press(game, Keys.Enter);
                    if (game.mainMenu.eMainMenuState != dmMainMenuInterface.MainMenuState.MMS_MainTitle) return false;
                    // Title-menu runs skip the new game and reach the steps on the next frame.
                    if (!newGame) phase = 2;
                    if (!newGame) return false;
                    phase = 1;
                }
                if (phase == 1)
                {
                    // Recorded each frame only for the error message: the count of finished
                    // threads and the world-generation thread's state.
                    status = game.iThreadCompleteNumber + " " + game.WorldGenThread?.ThreadState;
                    if (!startNewGame(game)) return false;
                    phase = 2;
                    // The test's steps start on the frame after the new game is done.
                    return false;
                }
                while (step < steps.Length && steps[step](game)) step++;
                // The loop runs as many steps as return true in one frame, so one-shot steps chain
                // without waiting; the first step that returns false is called again on the next
                // frame. The run ends only when the last step has returned true.
                return step == steps.Length;
            }, timeoutSeconds);
        }

        // The keys that type a console line (lower-case letters, digits, spaces, '<' for Backspace) and Enter.
        private static Keys[] Line(string text)
        {
            // Relies on Keys.A to Keys.Z and Keys.D0 to Keys.D9 being consecutive values, so 'x'
            // maps to Keys.A + 23 and '5' to Keys.D0 + 5; upper-case letters or other punctuation
            // would map to unrelated keys. Example: 'awardxp 5' gives A, W, A, R, D, X, P, Space,
            // D5, then Enter.
            return text.Select(c => c == ' ' ? Keys.Space : c == '<' ? Keys.Back : char.IsDigit(c) ? Keys.D0 + (c - '0') : Keys.A + (c - 'a'))
                .Concat(new[] { Keys.Enter }).ToArray();
        }

        // Waits for the hero's turn with any opening dialog closed.
        private static bool Ready(dmGame game)
        {
            // Escape goes in only when the game clock is within 0.03 s past a half-second mark, so
            // a dialog gets a press about twice a second instead of on every frame.
            if (game.bDialogBoxMode && game.dTotalGameSeconds % 0.5 < 0.03) GameDriver.Press(game, Keys.Escape);
            // Done only when the game waits for a hero action and no dialog remains, so keys
            // pressed by the next steps reach the hero.
            return game.gamePhase == GameTurnPhase.WaitForHeroAction && !game.bDialogBoxMode;
        }


        private static bool ConsoleSaid(dmGame game, string text)
        {
            // A substring match over every console message, skipping null entries and null texts.
            return game.consoleMessages.Any(m => m != null && m.strMessage != null && m.strMessage.Contains(text));
        }

        [Fact]
        public void ConsoleOpensInPlayAndRunsTypedCommands()
        {
            // Baselines are taken once the console is open, so the checks compare against the hero
            // as the test found him.
            long money = 0;
            int xp = 0, actors = 0;
            // Each typed line ends with Enter. In 'givecoin 2509<' the '<' is Backspace, so the
            // line run is 'givecoin 250'. The four Downs and Enter after 'nosuchword' pick an
            // earlier line from the console history and run it again. The checks then expect 500
            // more coins and 'givecoin 250' at the head of the history, which fits that line
            // having run twice.
            Play(90,
                Ready,
                PressEach(Keys.Oemtilde),
                g => g.bConsoleMode,
                g => { money = g.dungeonMans.iMoney; xp = g.dungeonMans.iCurrentXP; actors = g.allActors.Count(a => a.ArchetypeName == "scrobold"); return true; },
                PressEach(Line("givecoin 2509<")),
                PressEach(Line("awardxp 5")),
                PressEach(Line("revealall")),
                PressEach(Line("spawnmonster scrobold")),
                PressEach(Line("nosuchword")),
                PressEach(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter),
                Frames(3),
                g =>
                {
                    Assert.Equal(money + 500, g.dungeonMans.iMoney);
                    // Only a lower bound is checked, not an exact sum.
                    Assert.True(g.dungeonMans.iCurrentXP >= xp + 5);
                    Assert.True(ConsoleSaid(g, "No command 'nosuchword'"));
                    // revealall leaves every tile of the current level explored.
                    Assert.All(g.theCurrentLevel.worldTileData, t => Assert.True(t.bExplored));
                    // Counts only monsters, so exactly one scrobold monster was added by the
                    // spawn.
                    Assert.Equal(actors + 1, g.allActors.Count(a => a is dmMonster && a.ArchetypeName == "scrobold"));
                    // Checked here with no phr.dmf written; the record-book test writes that file
                    // and sees phone-home on.
                    Assert.False(g.bAllowPhoneHome);
                    Assert.Equal(new[] { "givecoin 250", "nosuchword", "spawnmonster scrobold" }, g.consoleCommands.Take(3));
                    return true;
                },
                PressEach(Keys.Oemtilde),
                g => !g.bConsoleMode);
        }

        [Fact]
        public void AudioStartsOnTheShippedBanksAndKeysAndOptionsChangeVolumes()
        {
            // Eleven End presses then one Home, and eleven Delete presses then one Insert, are
            // expected to bring music and effects volume to the 10 checked below from whatever
            // level the options held.
            Keys[] elevenEnds = Enumerable.Repeat(Keys.End, 11).ToArray(), elevenDeletes = Enumerable.Repeat(Keys.Delete, 11).ToArray();
            // currentMusic is a private static field of dmAudio, read by reflection to reach the
            // cue playing now; the lambda reads it afresh on each call, so it follows track
            // changes.
            Func<dmCue> playing = () => (dmCue)typeof(dmAudio).GetField("currentMusic", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Play(90,
                Ready,
                g =>
                {
                    Assert.True(dmAudio.bInitialized);
                    Assert.Equal("academy", dmAudio.GetCurrentTrackName());
                    return true;
                },
                PressEach(elevenEnds), PressEach(Keys.Home), PressEach(elevenDeletes), PressEach(Keys.Insert), Frames(2),
                g =>
                {
                    Assert.Equal(10, dmAudio.musicVolume);
                    Assert.Equal(10, dmAudio.sfxVolume);
                    // The playing cue's own Volume variable follows the music setting, 10 here.
                    Assert.Equal(10f, playing().track.GetVariable("Volume"));
                    return true;
                },
                PressEach(Keys.Escape), g => g.bOptionsMode,
                PressEach(Keys.Right, Keys.Down, Keys.Right, Keys.Right), Frames(2),
                g =>
                {
                    // From 10 each: one Right on the first row makes music 20, then Down moves to
                    // the effects row and two Rights make that 30, so each Right is a step of 10.
                    Assert.Equal(20, dmAudio.musicVolume);
                    Assert.Equal(30, dmAudio.sfxVolume);
                    return true;
                },
                PressEach(Keys.Escape), Frames(10),
                g =>
                {
                    Assert.False(g.bOptionsMode);
                    // The same UI sound asked for twice in one frame plays only the first time;
                    // ten frames later it is accepted again, as the wait step below checks.
                    Assert.True(dmAudio.PlayUIFX("ui_click_01"));
                    Assert.False(dmAudio.PlayUIFX("ui_click_01"));
                    Assert.True(dmAudio.PlayFX("pickup_coin"));
                    // With no closing track given, the area change switches the music at once.
                    dmAudio.EnterArea("dungeon_loop_01", "", 1f);
                    Assert.Equal("dungeon_loop_01", dmAudio.GetCurrentTrackName());
                    // Given a closing track, the change to town_01 is not immediate; the wait step
                    // below sees town_01 only some frames later.
                    dmAudio.EnterArea("town_01", "dungeon_victory_01", 0f);
                    Assert.Equal("dungeon_loop_01", dmAudio.GetCurrentTrackName());
                    return true;
                },
                Frames(10), g => dmAudio.PlayUIFX("ui_click_01") && dmAudio.GetCurrentTrackName() == "town_01",
                // a queued track waits for the playing one to end, then follows it
                g => { dmAudio.QueueTrack(TrackListing.ACADEMY); return true; }, Frames(10),
                g =>
                {
                    Assert.Equal("town_01", dmAudio.GetCurrentTrackName());
                    // Stopping the cue as authored ends it the way the track itself would end,
                    // which lets the queued academy track take over, as the last step waits for.
                    playing().track.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                    return true;
                },
                g => dmAudio.GetCurrentTrackName() == "academy");
        }

        [Fact]
        public void DebugKeysToggleOverlayWalkThroughWallsGiveABlueprintAndOpenTheFakeShop()
        {
            // Filled in by one step and read by a later one.
            LocValue start = new LocValue(0, 0);
            Play(90,
                Ready,
                PressEach(Keys.F11), Frames(3),
                g =>
                {
                    Assert.True(g.dungeonMans.bDebugMode);
                    wgWorldData level = g.theCurrentLevel;
                    // Looks for an empty floor tile in a band of the academy with a wall directly
                    // to its right, so a Right press walks into that wall.
                    WorldTile spot = Enumerable.Range(0, level.worldTileData.Count()).Select(i => level.GetTile(i)).First(t => t.Location.X > 60 && t.Location.X < 135 && t.Location.Y > 160
                        && !t.IsWall() && !t.ContainedObjects().Any() && level.GetTile(t.Location.X + 1, t.Location.Y).IsWall());
                    Assert.True(g.MoveActorToTile(g.dungeonMans, spot.Location.X, spot.Location.Y, false));
                    start = g.dungeonMans.Location;
                    return true;
                },
                PressEach(Keys.Right), g => g.gamePhase == GameTurnPhase.WaitForHeroAction,
                g =>
                {
                    // One tile to the right means the hero stepped into the wall while debug mode
                    // was on.
                    Assert.Equal(start.X + 1, g.dungeonMans.Location.X);
                    return true;
                },
                PressEach(Keys.F11, Keys.Pause), Frames(3),
                g =>
                {
                    // F11 again turns debug mode off; Pause starts the song-and-dance state and
                    // puts a blueprint in the inventory.
                    Assert.False(g.dungeonMans.bDebugMode);
                    Assert.True(g.bSongAndDanceMode);
                    Assert.Contains(g.dungeonMans.GetInventoryList(), i => i is dmBlueprintItem);
                    return true;
                },
                g => !g.bSongAndDanceMode && Ready(g),
                PressEach(Keys.Scroll), Frames(5),
                g =>
                {
                    // Scroll Lock opens the shop, which lists as many entries as the hero carries.
                    Assert.True(g.bShopMode);
                    Assert.Equal(g.dungeonMans.GetInventoryList().Count, g.displayInventoryList.Count);
                    return true;
                },
                PressEach(Keys.Escape), Frames(3), g => !g.bShopMode);
        }

        // A floor tile in the academy with n free floor tiles to its right.
        private static WorldTile OpenRow(dmGame g, int n)
        {
            wgWorldData level = g.theCurrentLevel;
            // A tile counts as free when it exists, is not a wall, holds nothing and the level
            // would accept the hero there; the null check covers tiles that GetTile does not
            // return.
            Func<WorldTile, bool> free = t => t != null && !t.IsWall() && !t.ContainedObjects().Any() && g.theCurrentLevel.CheckPotentialHeroPosition(t.Location.X, t.Location.Y, g);
            // Needs n + 1 free tiles starting at the one returned; e.g. n = 3 checks x, x+1, x+2
            // and x+3. First throws if the band holds no such row.
            return Enumerable.Range(0, level.worldTileData.Count()).Select(i => level.GetTile(i)).First(t => t.Location.X > 60 && t.Location.X < 130 && t.Location.Y > 160
                && Enumerable.Range(0, n + 1).All(d => free(level.GetTile(t.Location.X + d, t.Location.Y))));
        }

        [Fact]
        public void RecordBookCountsStepsMoneyAttacksAndKillsAndDeathPhonesHomeInTheBackground()
        {
            // phr.dmf holding 'yes' beside the executable is what this test uses to turn
            // phone-home on, as the first step checks.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory, phr = Path.Combine(baseDir, "phr.dmf");
            Func<string[]> reports = () => Directory.GetFiles(baseDir, "dungeonmans_report_toolmans_*.drb");
            // Old reports are removed first, so that Single below finds only the one this death
            // writes.
            Array.ForEach(reports(), File.Delete);
            File.WriteAllText(phr, "yes");
            try
            {
                dmStoredRecord book = dmRecordBook.theBook;
                long steps = 0;
                int lvl = 0, money = 0, kills = 0, attacks = 0;
                dmMonster scrobold = null;
                Play(120,
                    Ready,
                    g =>
                    {
                        Assert.True(g.bAllowPhoneHome);
                        WorldTile spot = OpenRow(g, 3);
                        Assert.True(g.MoveActorToTile(g.dungeonMans, spot.Location.X, spot.Location.Y, false));
                        lvl = g.dungeonMans.iLevel;
                        // Baselines for the hero's current level; the record book keeps a separate
                        // set of counts for each level.
                        steps = book.stepsTakenPerLevel[lvl];
                        money = book.iMoneyPerLevel[lvl];
                        // A level may have no scrobold entry yet, which counts as zero kills or
                        // attacks.
                        kills = book.monsterKills[lvl].TryGetValue("scrobold", out int k) ? k : 0;
                        attacks = book.heroAttackMonsterCollection[lvl].TryGetValue("scrobold", out var a) ? a.Count : 0;
                        dmCoins coins = (dmCoins)g.SpawnActorFromArchetype("coins_copper");
                        coins.iQuantity = 37;
                        // Two tiles to the right, so the second Right step lands on the coins:
                        // steps go up by 2 and money by 37.
                        coins.Location = new LocValue(spot.Location.X + 2, spot.Location.Y);
                        g.theCurrentLevel.AddObjectToTile(coins, coins.Location.X, coins.Location.Y);
                        return true;
                    },
                    PressEach(Keys.Right), Ready, PressEach(Keys.Right), Ready,
                    g =>
                    {
                        Assert.Equal(steps + 2, book.stepsTakenPerLevel[lvl]);
                        Assert.Equal(money + 37, book.iMoneyPerLevel[lvl]);
                        scrobold = (dmMonster)g.SpawnActorFromArchetype("scrobold");
                        scrobold.Location = new LocValue(g.dungeonMans.Location.X + 1, g.dungeonMans.Location.Y);
                        g.theCurrentLevel.AddObjectToTile(scrobold, scrobold.Location.X, scrobold.Location.Y);
                        return true;
                    },
                    g =>
                    {
                        // Right now attacks the scrobold standing there. A press goes in at most
                        // once per 0.2 s of game time and only on the hero's turn, until its
                        // health is gone.
                        if (scrobold.health > 0 && Ready(g) && g.dTotalGameSeconds % 0.2 < 0.03) GameDriver.Press(g, Keys.Right);
                        return scrobold.health <= 0 && Ready(g);
                    },
                    g =>
                    {
                        Assert.Equal(kills + 1, book.monsterKills[lvl]["scrobold"]);
                        Assert.True(book.heroAttackMonsterCollection[lvl]["scrobold"].Count > attacks);
                        // Kills the hero through the console, which starts the phone-home thread
                        // that the next step waits on.
                        g.ParseConsoleCommand("takedamage 9999");
                        return true;
                    },
                    g => g.PhoneHomeThread != null && !g.PhoneHomeThread.IsAlive,
                    Frames(5),
                    g =>
                    {
                        Assert.True(g.bPhoneHomeSent);
                        string text = File.ReadAllText(reports().Single());
                        // The report begins with the book's total money and lists kills by name,
                        // here 'scrobold, ' followed by the new count.
                        Assert.StartsWith("money, " + book.iTotalMoneyEarned + ",", text);
                        Assert.Contains("scrobold, " + (kills + 1), text);
                        return true;
                    });
            }
            finally
            {
                // Runs even when an assertion fails, so neither the phone-home switch nor reports
                // are left for the next run.
                File.Delete(phr);
                Array.ForEach(reports(), File.Delete);
            }
        }

        // Moves the pointer over a point of the game's 1280x800 screen; then presses, releases or clicks the left button.
        private static void Mouse(dmGame g, int x, int y, bool down, bool up)
        {
            var form = Control.FromHandle(g.Window.Handle);
            var vp = g.GraphicsDevice.Viewport;
            // Scales from game coordinates to window pixels by viewport size over the renderer's
            // window size; e.g. x 700 with a 1920-wide viewport and fWindowXSize 1280 gives 1050.
            // The division is done in float, then truncated.
            var p = new System.Drawing.Point((int)(x * vp.Width / g.theRenderer.fWindowXSize), (int)(y * vp.Height / g.theRenderer.fWindowYSize));
            // The real cursor is moved, so anything that reads the pointer position sees the same
            // spot.
            Cursor.Position = form.PointToScreen(p);
            var args = new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) };
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // OnMouseDown and OnMouseUp are protected on Control, so they are called by reflection
            // to raise the form's left-button events at that spot; down and up both true make a
            // click.
            if (down) typeof(Control).GetMethod("OnMouseDown", flags).Invoke(form, args);
            if (up) typeof(Control).GetMethod("OnMouseUp", flags).Invoke(form, args);
        }

        [Fact]
        public void MouseFramesRunTheirCallbacksAndParticleEmittersSpawnUpdateAndEnd()
        {
            dmParticleEffect fire = null;
            dmVertexParticleEmitter emitter = null;
            int vfx = 0;
            Func<dmGame, string, dmSpecialPower> power = (g, name) => (dmSpecialPower)g.GetGenerationDataArchetype(name);
            // Builds a step that puts the pointer on the middle of hotbar slot i and, if asked,
            // presses or releases the button there.
            Func<int, bool, bool, Func<dmGame, bool>> slot = (i, down, up) => g =>
            {
                var r = g.theUIFrames.hotbar1[i].rect;
                Mouse(g, r.X + r.Width / 2, r.Y + r.Height / 2, down, up);
                return true;
            };
            Play(90,
                Ready,
                // the hotbar: a power dragged onto another swaps with it, and the one handed back is still a power where it is put
                g =>
                {
                    // Power hotkeys 1 and 2 fill the first two hotbar slots, as the checks on
                    // slots 0 and 1 assume.
                    dmGazetteer.SetPowerHotkey(1, power(g, "sp_mighty_whack"));
                    dmGazetteer.SetPowerHotkey(2, power(g, "sp_bolt_of_foom"));
                    return true;
                },
                slot(0, false, false), Frames(2), slot(0, true, false), Frames(2), slot(1, false, false), Frames(2), slot(1, false, true), Frames(2),
                slot(0, false, false), Frames(2), slot(0, true, true), Frames(2),
                g =>
                {
                    // The hover, press on slot 0, hover on slot 1 and release above drag the first
                    // power onto the second; the last hover and click on slot 0 put down the power
                    // handed back. The Frames(2) between moves give the game frames to see each
                    // pointer state.
                    Assert.Equal(new[] { "sp_bolt_of_foom", "sp_mighty_whack" }, g.theUIFrames.hotbar1.Take(2).Select(b => b.strHeldArchetypeOrID));
                    // The swap also reaches the gazetteer's hotkey list, whose index 0 belongs to
                    // the first slot.
                    Assert.Equal("sp_bolt_of_foom", dmGazetteer.PowerHotkeys[0]);
                    Assert.True(g.theUIFrames.hotbar1[0].bDrawPowerIcon);
                    return true;
                },
                g => { Mouse(g, 1200, 700, false, false); return true; }, Frames(2),
                g =>
                {
                    // Point 1200,700 of the game screen lies over the backpack button, so hovering
                    // makes it the active mouse frame without opening anything; the click below
                    // opens the inventory.
                    Assert.Equal("ui_openclose_backpack_frame", g.theInput.activeMouseFrame?.strFrameID);
                    Assert.False(g.bInventoryMode);
                    Mouse(g, 1200, 700, true, true);
                    return true;
                },
                Frames(3),
                g =>
                {
                    Assert.True(g.bInventoryMode);
                    // Baseline VFX count before the fire effect; its emitter should raise the
                    // count by one and, once it ends, bring it back.
                    vfx = dmUtilities.iVFXSystemCount;
                    g.ParseConsoleCommand("spawnparticle particle_on_fire");
                    // The newest particle effect in the actor list is the one spawnparticle just
                    // made.
                    fire = (dmParticleEffect)g.allActors.Last(a => a is dmParticleEffect);
                    fire.AddEmitterOnEnd("summoning_poof", null);
                    fire.AddEmitterOnEnd("heal_burst_emitter", null);
                    return true;
                },
                g => (emitter = fire.boundVertexEmitter) != null,
                g =>
                {
                    Assert.Equal(vfx + 1, dmUtilities.iVFXSystemCount);
                    Assert.Contains(emitter, g.allUpdateActors);
                    return true;
                },
                g => !g.allActors.Contains(fire),
                g =>
                {
                    // each emitter added to the effect starts where it ends; the next effect of its kind has none of them
                    Assert.Contains(g.allActors, a => a is dmEmitter && a.ArchetypeName == "summoning_poof");
                    Assert.Contains(g.allActors, a => a is dmEmitter && a.ArchetypeName == "heal_burst_emitter");
                    // emittersOnEnd is private, so it is read by reflection on a freshly spawned
                    // effect of the same archetype; all entries being empty means the added
                    // emitters stayed with the instance and never reached the archetype.
                    var next = (string[])typeof(dmParticleEffect).GetField("emittersOnEnd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g.SpawnParticleEffectFromArchetype("particle_on_fire"));
                    Assert.All(next, e => Assert.True(string.IsNullOrEmpty(e)));
                    return true;
                },
                g => dmUtilities.iVFXSystemCount == vfx,
                g => !g.allActors.Contains(emitter));
        }

        [Fact]
        public void LevelEditModePaintsPlacesSavesLoadsAndPulses()
        {
            // Level files go to DungeonmansLevelEdit under the user's personal folder, which the
            // finally block clears of jdevlevel files.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DungeonmansLevelEdit");
            WorldTile painted = null, placed = null;
            try
            {
                Play(90,
                    Ready,
                    g =>
                    {
                        g.ParseConsoleCommand("edit_mountain");
                        Assert.True(g.InEditMode());
                        Assert.True(g.bHideGameUI);
                        // The tiles under screen points 700,400 and 700,300, taken before any
                        // change so their locations can be looked up again after the reload.
                        painted = g.theCurrentLevel.GetTile(g.theRenderer.GetLocValueFromScreenCoordinates(700, 400));
                        placed = g.theCurrentLevel.GetTile(g.theRenderer.GetLocValueFromScreenCoordinates(700, 300));
                        // Starting from a tile that is not fence makes the paint check meaningful.
                        Assert.NotEqual(TerrainType.TT_FENCE, painted.iTerrain);
                        return true;
                    },
                    PressEach(Keys.D1, Keys.D), g => { Mouse(g, 700, 400, true, false); return true; }, Frames(2), g => { Mouse(g, 700, 400, false, true); return true; },
                    PressEach(Keys.D2), g => { Mouse(g, 700, 300, true, false); return true; }, Frames(2), g => { Mouse(g, 700, 300, false, true); return true; }, Frames(2),
                    g =>
                    {
                        // Key 1 chose primary terrain 1, and the press and release at 700,400
                        // painted fence there; key 2 then made the click at 700,300 place a
                        // scrobold spawner.
                        Assert.Equal(1, g.editmode_primaryTerrain);
                        Assert.Equal(TerrainType.TT_FENCE, g.theCurrentLevel.GetTile(painted.Location).iTerrain);
                        Assert.Contains(placed.ContainedObjects(), a => a.ArchetypeName == "edit_spawner_scrobold");
                        g.ParseConsoleCommand("edit_savelevel jdevlevel");
                        Assert.True(File.Exists(Path.Combine(dir, "jdevlevel.dmans")));
                        // Saving writes jdevlevel.dmans and one more file whose name starts the
                        // same way.
                        Assert.Equal(2, Directory.GetFiles(dir, "jdevlevel*.dmans").Length);
                        // Set back to floor in memory, so the load below can only restore fence
                        // from the file.
                        g.theCurrentLevel.GetTile(painted.Location).iTerrain = TerrainType.TT_FLOOR;
                        g.ParseConsoleCommand("edit_loadlevel jdevlevel");
                        Assert.Equal(TerrainType.TT_FENCE, g.theCurrentLevel.GetTile(painted.Location).iTerrain);
                        // Loading a level puts the hero at 3,3.
                        Assert.Equal(new LocValue(3, 3), g.dungeonMans.Location);
                        // A pulse makes the spawner produce a scrobold on its own tile.
                        g.ParseConsoleCommand("edit_pulse");
                        Assert.Contains(g.theCurrentLevel.GetTile(placed.Location).ContainedObjects(), a => a is dmMonster && a.ArchetypeName == "scrobold");
                        g.ParseConsoleCommand("edit_loadlevel nosuchlevel");
                        Assert.True(ConsoleSaid(g, "Noooooope"));
                        // edit_mountain a second time leaves edit mode.
                        g.ParseConsoleCommand("edit_mountain");
                        Assert.False(g.InEditMode());
                        return true;
                    },
                    Frames(5));
            }
            finally
            {
                // Directory.GetFiles throws on an absent folder, hence the Exists check.
                foreach (string f in Directory.Exists(dir) ? Directory.GetFiles(dir, "jdevlevel*") : new string[0]) File.Delete(f);
            }
        }

        [Fact]
        public void MonsterForgeListsSortedMonstersShowsStatsAndWritesALoadableDataFile()
        {
            // A throwaway folder holding the Content/ActorData/MonsterData path, so the forge's
            // save lands there rather than in the game's own files while the current directory
            // points at it.
            string copy = Path.Combine(Path.GetTempPath(), "forge_" + Guid.NewGuid().ToString("N"));
            dmMonster victim = null;
            int xp = 0;
            Directory.CreateDirectory(Path.Combine(copy, "Content", "ActorData", "MonsterData"));
            try
            {
                Play(90,
                    Ready,
                    g => { g.ParseConsoleCommand("monsterforge"); return true; }, Frames(3),
                    g =>
                    {
                        editMainForm forge = g.monsterForgeForm;
                        Assert.True(forge.Visible);
                        // Finds controls by name, searching nested controls too.
                        var list = (ListBoxAlphaSorted)forge.Controls.Find("listBoxAllMonsters", true)[0];
                        string[] names = list.Items.Cast<string>().ToArray();
                        // The list must hold every monster archetype in the game's own alphabetic
                        // order, not in ordinal order.
                        Assert.Equal(g.actorArchetypes.OfType<dmMonster>().Select(m => m.ArchetypeName).OrderBy(n => n, Comparer<string>.Create(dmUtilities.CompareStringsAlphabetic)), names);
                        list.SelectedIndex = Array.IndexOf(names, "training_dummy");
                        dmMonster dummy = g.actorArchetypes.OfType<dmMonster>().First(m => m.ArchetypeName == "training_dummy");
                        Assert.Equal(dummy.Name, forge.Controls.Find("txtBoxMonsterName", true)[0].Text);
                        Assert.Equal(dummy.iLevel.ToString(), forge.Controls.Find("txtBoxLevel", true)[0].Text);
                        Assert.NotNull(((PictureBox)forge.Controls.Find("pboxMonsterSprite", true)[0]).Image);
                        // Sound fields set here so they can be seen coming back from the saved
                        // file as die_sfx.
                        dummy.strAttackSfx = "dummy_swing";
                        dummy.strDieSfx = "dummy_fall";
                        // picking another monster commits the edit: the dodge modifier goes on the dummy's dodge, and the type
                        // boxes left at NONE give it no resistance and no ranged attack; picked again, it keeps its dodge
                        forge.Controls.Find("txtBoxDodge", true)[0].Text = "0.5";
                        list.SelectedIndex = Array.IndexOf(names, "scrobold");
                        Assert.Equal(45, dummy.iDodgeValue);
                        Assert.Empty(dummy.weaknessesAndResists);
                        Assert.Empty(dummy.rangedAttacks);
                        list.SelectedIndex = Array.IndexOf(names, "training_dummy");
                        Assert.Equal(45, dummy.iDodgeValue);

                        // The forge saves under the current directory, so that directory points at
                        // the temp copy only for the Ctrl+S keystroke and is restored even if the
                        // save throws.
                        string cwd = Environment.CurrentDirectory;
                        Environment.CurrentDirectory = copy;
                        try
                        {
                            var keyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                            // OnKeyDown is protected, so Ctrl+S reaches the form's key handling by
                            // reflection.
                            keyDown.Invoke(forge, new object[] { new KeyEventArgs(Keys.S | Keys.Control) });
                        }
                        finally
                        {
                            Environment.CurrentDirectory = cwd;
                        }
                        // Only the Content folder may appear, so the save wrote nothing else under
                        // the copy.
                        Assert.Equal(new[] { "Content" }, Directory.GetFileSystemEntries(copy).Select(Path.GetFileName));
                        var defs = new Dictionary<string, dvDefInfo>();
                        new dvDefParser().ReadAFile(Path.Combine(copy, "Content", "ActorData", "MonsterData", "monsterdata.txt"), ref defs);
                        // The saved file holds one def per listed monster, compared as sorted sets
                        // of names.
                        Assert.Equal(names.OrderBy(n => n), defs.Keys.OrderBy(n => n));
                        // Saving leaves the number of monster archetypes as it was.
                        Assert.Equal(names.Length, g.actorArchetypes.OfType<dmMonster>().Count());
                        forge.Close();
                        // read back through the game's loader, as the next start does: a saved monster (nodrop False) still gives XP
                        Assert.Contains("nodrop False", File.ReadAllText(Path.Combine(copy, "Content", "ActorData", "MonsterData", "monsterdata.txt")));
                        Assert.Equal("dummy_fall", defs["training_dummy"].GetKey("die_sfx"));
                        Assert.Equal("45", defs["training_dummy"].GetKey("dodge"));
                        // The game's defs are swapped for the saved ones only long enough to
                        // rebuild every monster archetype from them, then put back.
                        var shipped = g.entityDefs;
                        g.entityDefs = defs;
                        g.actorArchetypes.RemoveAll(a => a is dmMonster);
                        g.BuildActorFromLoadedEntityDefs();
                        g.entityDefs = shipped;
                        WorldTile spot = OpenRow(g, 1);
                        Assert.True(g.MoveActorToTile(g.dungeonMans, spot.Location.X, spot.Location.Y, false));
                        victim = (dmMonster)g.SpawnActorFromArchetype("scrobold");
                        victim.Location = new LocValue(spot.Location.X + 1, spot.Location.Y);
                        g.theCurrentLevel.AddObjectToTile(victim, victim.Location.X, victim.Location.Y);
                        xp = g.dungeonMans.iCurrentXP;
                        // Damage beyond its health kills the scrobold with the hero as the killer,
                        // which should award XP.
                        victim.TakeDamage(victim.health + 100, g.dungeonMans);
                        return true;
                    },
                    g => victim.health <= 0 && Ready(g),
                    Frames(3),
                    g => { Assert.True(g.dungeonMans.iCurrentXP > xp, "xp"); return true; });
            }
            finally
            {
                Directory.Delete(copy, true);
            }
        }

        [Fact]
        public void DmfDefsLoadAndTheTextureMapIsWrittenReadAndRebuilt()
        {
            // A dmf file placed among the particle-effect data before the game loads, which is why
            // this test runs with newGame false and checks from the title menu.
            string dmf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "ParticleEffectData", "jdev_test.dmf");
            string notes = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Textures", "notes.txt");
            // Written in the encoded form that the game reads.
            new dvDefCompiler { currentStringToEncode = "entityDef dmf_puff { class dmParticleEffect sprite vfx_puff lifespan 0.2 endcondition lifespan }" }.WriteEncodedString(dmf);
            try
            {
                string texmap = dmUtilities.GetBaseDirectory() + "texmap.dat";
                // Expected texture map: each file in Content/Textures as 'textures/' plus its
                // lower-case name without extension, sorted; e.g. Hero.png gives textures/hero.
                string[] textures = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content", "Textures")).Select(f => "textures/" + Path.GetFileNameWithoutExtension(f).ToLowerInvariant()).OrderBy(n => n).ToArray();
                // Decodes texmap.dat, splits it on commas and drops empty parts, so a trailing
                // comma adds no entry.
                Func<dmGame, string[]> mapped = g => g.defCompiler.GetDecodedStringFromFile(texmap).Split(',').Where(n => n != "").OrderBy(n => n).ToArray();
                Play(60, false,
                    g =>
                    {
                        Assert.Contains(g.particleEffectArchetypes, p => p.ArchetypeName == "dmf_puff");
                        Assert.Equal(textures, mapped(g));
                        // A map with a stale entry, textures/gone, that has no file; the reload
                        // must drop it.
                        g.defCompiler.currentStringToEncode = string.Join(",", textures) + ",textures/gone";
                        g.defCompiler.WriteEncodedString(texmap);
                        g.ParseConsoleCommand("reloadtextures");
                        Assert.Equal(textures, mapped(g));
                        // a new file in the folder that is no picture is left out of the map, and lookups go past it
                        File.WriteAllText(notes, "not a picture");
                        g.ParseConsoleCommand("reloadtextures");
                        File.Delete(notes);
                        Assert.Equal(textures, mapped(g));
                        // Looking up the non-picture returns the same texture as missing_texture.
                        Assert.Same(g.theRenderer.GetTextureByName("textures/missing_texture").Texture, g.theRenderer.GetTextureByName("textures/notes").Texture);
                        // With the map deleted, the reload rebuilds it from the folder.
                        File.Delete(texmap);
                        g.ParseConsoleCommand("reloadtextures");
                        Assert.Equal(textures, mapped(g));
                        Assert.NotSame(g.theRenderer.GetTextureByName("textures/missing_texture").Texture, g.theRenderer.GetTextureByName("textures/hero").Texture);
                        // a sprite may name its texture without the folder
                        var shipped = g.entityDefs;
                        g.entityDefs = new Dictionary<string, dvDefInfo>();
                        new dvDefParser().ParseDefString("entityDef bare_hero_sprite { texturename hero }", ref g.entityDefs);
                        int slot = 1000;
                        g.theRenderer.BuildSpriteFromLoadedEntityDefs(ref slot);
                        g.entityDefs = shipped;
                        Assert.Equal("textures/hero", g.theRenderer.GetSpriteByName("bare_hero_sprite").TextureName);
                        return true;
                    },
                    Frames(5));
            }
            finally
            {
                // Removes the test's own files and the texture map it rewrote.
                File.Delete(dmf);
                File.Delete(notes);
                File.Delete(dmUtilities.GetBaseDirectory() + "texmap.dat");
            }
        }

        [Fact]
        public void ExternalConsoleFormShowsEachLineTheWorldThreadPosts()
        {
            // Runs without the game: only the form and the static string that the world thread
            // writes to.
            using (var form = new dmExternalConsoleForm())
            {
                form.Show();
                var box = form.Controls[0];
                Action<string> post = line =>
                {
                    // Set from a separate thread and joined before going on, as a line from the
                    // world thread would arrive.
                    var t = new System.Threading.Thread(() => dmGame.strConsoleStringFromThread = line);
                    t.Start();
                    t.Join();
                    // Pumps window messages for a second so the form can pick up and show the
                    // posted line.
                    for (DateTime end = DateTime.Now.AddSeconds(1); DateTime.Now < end; System.Threading.Thread.Sleep(5)) Application.DoEvents();
                };
                post("Dungeon Gloomdeep houses menace Scrobold King");
                post("Dungeon Rattlebone Pit houses menace Skeleton Lord");
                // Cleared afterwards so the static value does not carry into other tests.
                dmGame.strConsoleStringFromThread = null;
                // Each shown line ends with a newline, so splitting leaves an empty last entry.
                Assert.Equal(new[] { "Dungeon Gloomdeep houses menace Scrobold King", "Dungeon Rattlebone Pit houses menace Skeleton Lord", "" },
                    box.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
        }
    }
}
