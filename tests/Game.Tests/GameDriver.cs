using System;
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
