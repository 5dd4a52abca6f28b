using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DungeonMans;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Runs the real game: dmGame through its own Run loop, on the content shipped next to the tests (saves go under
    // the HOME that test.runsettings gives). A WinForms timer on the game's thread runs the test's steps between frames.
    public static class GameDriver
    {
        // step is called every 20 ms with the game; returning true ends the run. Fails after timeoutSeconds.
        public static void Run(Func<dmGame, bool> step, int timeoutSeconds = 60)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Exception failure = null;
            bool done = false;
            DateTime deadline = DateTime.Now.AddSeconds(timeoutSeconds);
            using (dmGame game = new dmGame())
            using (Timer timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    if (done) return;
                    try { done = step(game); } catch (Exception ex) { failure = ex; done = true; }
                    if (!done && DateTime.Now > deadline) { failure = new TimeoutException("the game did not reach the expected state"); done = true; }
                    if (done) game.Exit();
                };
                timer.Start();
                game.Run();
            }
            if (failure != null) throw new Exception("game run failed", failure);
        }

        // A step that does what the title menu's new game does: a fresh world in slot 0 and, once it is made, a hero of the
        // class, in the record book under the name, begun in the academy. Returns true when gameplay has begun.
        public static Func<dmGame, bool> NewGame(string world, string heroName, string heroClass)
        {
            bool started = false;
            return game =>
            {
                if (!started)
                {
                    game.iSaveSlot = 0;
                    game.DeleteCurrentAcademy();
                    game.GenerateOverworld(world);
                    started = true;
                }
                if (game.iThreadCompleteNumber != 100) return false;
                string className = ((dmCharacterClass)game.GetGameSystemDataArchetype(heroClass)).strClassName;
                game.SaveAllGameData();
                game.strPlayerName = heroName;
                dmGazetteer.AddRecordOfPlayerCharacter(new RecordOfPlayerCharacter { strName = heroName, bIsAlive = true, bIsHero = true, strClassName = className });
                game.SaveGazetteerData();
                game.selectedStatsFromMenu = new[] { 14, 14, 14, 14, 0 };
                game.dungeonMans = game.SpawnDungeonmans();
                game.chosenClassName = className;
                game.dungeonMans.strCharacterClassArch = heroClass;
                game.dungeonMans.strFriendlyClassName = className;
                game.dungeonMans.AssignSprite(game.theRenderer.GetSpriteByName(game.heroSpriteData[0].strSpriteName));
                game.dungeonMans.heroData = game.heroSpriteData[0];
                game.mainMenu.InitMainMenu();
                Assert.True(game.BeginGameplay(true), game.mainMenu.strErrorText);
                game.bShowMainMenu = false;
                return true;
            };
        }

        // A step that presses the keys one every other game frame, so a repeated key is seen as a new press.
        public static Func<dmGame, bool> PressEach(params Keys[] keys)
        {
            int next = 0, frames = 0;
            double lastFrame = -1;
            return game =>
            {
                if (game.dTotalGameSeconds != lastFrame) { lastFrame = game.dTotalGameSeconds; frames++; }
                if (frames < 2) return false;
                frames = 0;
                if (next == keys.Length) return true;
                Press(game, keys[next++]);
                return false;
            };
        }

        // A step that waits for n more game frames.
        public static Func<dmGame, bool> Frames(int n)
        {
            double lastFrame = -1;
            return game =>
            {
                if (game.dTotalGameSeconds != lastFrame) { lastFrame = game.dTotalGameSeconds; n--; }
                return n < 0;
            };
        }

        // A step that presses the key every ten frames until the condition holds (a key pressed while the game is busy is
        // dropped).
        public static Func<dmGame, bool> Until(Func<dmGame, bool> done, Keys key)
        {
            int frames = 0;
            double last = -1;
            return g =>
            {
                if (done(g)) return true;
                if (g.dTotalGameSeconds != last) { last = g.dTotalGameSeconds; if (frames++ % 10 == 0) Press(g, key); }
                return false;
            };
        }

        public static Func<dmGame, bool> Do(Action<dmGame> action) => game => { action(game); return true; };

        // Writes the object as a save does and hands back a reader standing on what was written.
        public static System.Xml.XmlReader SavedAndReread(dmObject saved)
        {
            var text = new System.Text.StringBuilder();
            using (var w = System.Xml.XmlWriter.Create(text, new System.Xml.XmlWriterSettings { ConformanceLevel = System.Xml.ConformanceLevel.Fragment }))
                saved.WriteToSaveGame(w);
            var r = System.Xml.XmlReader.Create(new System.IO.StringReader(text.ToString()), new System.Xml.XmlReaderSettings { ConformanceLevel = System.Xml.ConformanceLevel.Fragment });
            r.MoveToContent();
            return r;
        }

        static readonly MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo onKeyUp = typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance);

        // Presses and releases a key on the game's window, as a person at the keyboard would.
        public static void Press(dmGame game, Keys key)
        {
            Control form = Control.FromHandle(game.Window.Handle);
            onKeyDown.Invoke(form, new object[] { new KeyEventArgs(key) });
            onKeyUp.Invoke(form, new object[] { new KeyEventArgs(key) });
        }
    }
}
