/*
 * Checks that a hero's death uploads the record book's report only when consent is given, and that
 * the kill screen's feedback form uploads the hero's message. A local UploadServer on a free
 * loopback port writes what it receives into a fresh temporary folder. The process-wide default
 * web proxy is pointed at that server so the game's requests land there. Play starts each run from
 * a new game, and the finally block restores the proxy, stops the server, and removes the consent
 * file, the report files and the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using DungeonMans;
using Xunit;
using Keys = System.Windows.Forms.Keys;
using static Game.Tests.GameDriver;
using static Game.Tests.WorldJobsTests;

namespace Game.Tests
{
    public class UploadTests
    {
        // A new game (as the menu makes it) with the hero in the academy and the greeting closed, then the steps in turn.
        private static void Play(string heroName, params Func<dmGame, bool>[] steps)
        {
            // Stage 0 waits for the menu and then the new game. While step is still 0, the loop
            // also waits for the hero's first turn, closing any dialog (the greeting) with Escape.
            int stage = 0, step = 0, frames = 0;
            Func<dmGame, bool> newGame = NewGame("testworld", heroName, "class_fighter");
            GameDriver.Run(g =>
            {
                // The menu must exist for at least three ticks before the new game is started.
                if (stage == 0 && (g.mainMenu == null || ++frames < 3 || !newGame(g))) return false;
                stage = 1;
                if (step == 0 && (g.gamePhase != GameTurnPhase.WaitForHeroAction || g.theRenderer.bFadeMode || g.bDialogBoxMode))
                {
                    if (g.bDialogBoxMode) GameDriver.Press(g, Keys.Escape);
                    return false;
                }
                while (step < steps.Length && steps[step](g)) step++;
                return step == steps.Length;
            }, 90);
        }

        [Fact]
        public void DeathWithConsentAndTheFeedbackFormReachTheStandInServerAndWithoutConsentNothingIsSent()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory, phr = Path.Combine(baseDir, "phr.dmf");
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-uploads-" + Guid.NewGuid().ToString("N"));
            // The stand-in listens on a free loopback port; the game's web requests go to it as their proxy.
            UploadServer.UploadServer server = new UploadServer.UploadServer(0, folder);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
            // Returns the text of every received file whose name matches the pattern.
            Func<string, string[]> arrived = pattern => Directory.GetFiles(folder, pattern).Select(File.ReadAllText).ToArray();
            try
            {
                // No consent (no phr.dmf): the death sends no record book.
                File.Delete(phr);
                Play("Quietmans", Do(g => g.ParseConsoleCommand("takedamage 1000")), g => g.bSongAndDanceMode, Do(g =>
                {
                    Assert.False(g.bAllowPhoneHome || g.bPhoneHomeSent);
                    Assert.Null(g.PhoneHomeThread);
                }));
                // Consent: the death uploads the record book's report; the kill screen's feedback form sends the hero's message.
                File.WriteAllText(phr, "yes");
                Play("Uploadmans",
                    Do(g => g.ParseConsoleCommand("takedamage 1000")), g => arrived("*_dungeonmans_report_uploadmans_*.drb").Length == 1, Do(g =>
                    {
                        string report = arrived("*_dungeonmans_report_uploadmans_*.drb")[0];
                        Assert.StartsWith("money, " + dmRecordBook.theBook.iTotalMoneyEarned + ",", report);
                        Assert.Contains("\nGamedata\nmoney, " + dmRecordBook.theBook.iTotalMoneyEarned + ",", report);
                    }),
                    g => g.bWaitingForPlayerToPressEnterOrSpace, Key(Keys.Enter), g => g.bHideGameUI, Wait(5), Key(Keys.Enter),
                    g => g.bSendFeedbackMode && g.theRenderer.ui_bEndGameFeedback, Key(Keys.H), Wait(3), Key(Keys.I), g => g.mainMenu.strFeedbackMessage == "hi",
                    Key(Keys.Escape), g => arrived("*_dungeonmans_feedback_*").Length == 1, Do(g =>
                    {
                        string feedback = arrived("*_dungeonmans_feedback_*")[0];
                        Assert.Contains(",Uploadmans,", feedback);
                        Assert.EndsWith("\nhi\n", feedback);
                    }));
                // Exactly two files arrive, the report and the feedback, which proves the run
                // without consent sent nothing.
                Assert.Equal(2, Directory.GetFiles(folder).Length);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                server.Stop();
                File.Delete(phr);
                // Report files named after the hero are also deleted from the base directory.
                foreach (string report in Directory.GetFiles(baseDir, "dungeonmans_report_uploadmans_*.drb")) File.Delete(report);
                Directory.Delete(folder, true);
            }
        }
    }
}
