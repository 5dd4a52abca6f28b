using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DungeonMans;
using Xunit;
using Keys = System.Windows.Forms.Keys;
using static Game.Tests.GameDriver;

namespace Game.Tests
{
    public class VictoryTests
    {
        static bool Ready(dmGame g) => g.gamePhase == GameTurnPhase.WaitForHeroAction && !g.theRenderer.bFadeMode && !g.bDelayingUpdate && !g.bDialogBoxMode && g.dungeonMans.iCurrentAP >= 100;


        [Fact]
        public void KillingTheSpiresBossesWinsTheVictoryDialogAndFeedbackFormRetireTheHeroAndTheEndingLeadsToTheTitleMenu()
        {
            GazetteerDungeonEntry spire = null;
            string heroDir = null;
            Func<dmGame, bool>[] steps =
            {
                NewGame("testworld", "Winmans", "class_fighter"),
                // the headmaster's greeting comes when the fade-in ends; the console's undying keeps the hero up in the fight
                g => g.bDialogBoxMode, Until(Ready, Keys.Escape), Do(g => g.ParseConsoleCommand("undying")),
                // out of the academy's north gate, onto the spire's gateway, and in
                Do(g => g.TeleportHeroToLocation(new LocValue(100, 155))), Until(g => g.bDialogBoxMode, Keys.Up), PressEach(Keys.Y), g => g.theCurrentLevel is dmOverworld && Ready(g),
                Do(g => g.TeleportHeroToLocation(g.allActors.OfType<dmGateway>().First(w => w.areaGenerationData == "purple_spire_data").Location)), Frames(2),
                Until(g => g.theCurrentLevel is dmDungeonLevel_PurpleSpire && Ready(g), Keys.Oemcomma),
                // the sealed door, reached while all four of its guardians stand, stays shut and says none has fallen
                Do(g =>
                {
                    var level = (dmDungeonLevel_PurpleSpire)g.theCurrentLevel;
                    Assert.Equal(4, level.doorGuardians.Count);
                    g.TeleportHeroToLocation((LocValue)typeof(dmDungeonLevel_PurpleSpire).GetField("doorAlertLocation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level));
                }),
                g => g.bDialogBoxMode, Do(g => Assert.DoesNotContain("finished", g.currentDialogBox.strDialogText)), Until(Ready, Keys.Escape),
                // into the final room (its bosses speak), then both fall to the hero's blows as the game's deaths go
                Do(g =>
                {
                    spire = ((dmDungeonLevel)g.theCurrentLevel).myGDE;
                    heroDir = (dmUtilities.GetSaveDirectory(0) + "worlds\\testworld\\Winmans").ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar);
                    Assert.True(Directory.Exists(heroDir), heroDir);
                    g.TeleportHeroToLocation(new LocValue(155, 162));
                }),
                Until(g => g.bDialogBoxMode, Keys.Up), Until(Ready, Keys.Enter),
                Do(g =>
                {
                    Assert.False(g.bGameWon || spire.bBossDefeated);
                    foreach (dmMonster boss in g.allActors.OfType<dmMonster>().Where(m => m.ArchetypeName == "boss_wizard" || m.ArchetypeName == "boss_warrior").ToList())
                        boss.TakeDamage(boss.health + 100, g.dungeonMans);
                }),
                // they die on their turn; the hero's next step in the room finds them fallen
                Until(g => g.allActors.OfType<dmMonster>().All(m => m.ArchetypeName != "boss_wizard" && m.ArchetypeName != "boss_warrior"), Keys.OemPeriod),
                Until(g => g.bDialogBoxMode, Keys.Down),
                Do(g =>
                {
                    Assert.Equal(HeroDialogReason.HERODR_SendFeedback, g.dungeonMans.dialogReason);
                    Assert.True(g.bGameWon, "won");
                    Assert.True(spire.bBossDefeated, "spire");
                    Assert.Equal(LocationStatus.cleared, spire.status);
                }),
                // the victory dialog's answer opens the feedback form; closing it retires the hero into the ending
                Until(g => g.bSendFeedbackMode, Keys.Enter), Until(g => !g.bSendFeedbackMode, Keys.Escape),
                Do(g =>
                {
                    Assert.True(dmGazetteer.GetRecordOfPlayerCharacter("Winmans").bRetired, "retired");
                    Assert.False(Directory.Exists(heroDir));
                }),
                // the kill screen shows the victory; its second choice goes to the title menu
                g => g.bHideGameUI, Do(g => Assert.True(g.bGameWon, "won at the end")), Frames(5), PressEach(Keys.Down, Keys.Enter),
                g => g.bShowMainMenu,
            };
            int step = 0;
            Run(g =>
            {
                if (g.mainMenu == null) return false;
                while (step < steps.Length && steps[step](g)) step++;
                return step == steps.Length;
            }, 120);
        }
    }
}
