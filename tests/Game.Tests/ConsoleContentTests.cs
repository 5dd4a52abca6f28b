/*
 * Runs a live game session through the game's console commands and the monster forge editor,
 * asserting what each command creates or changes. Play starts a new game: it presses Enter past
 * the preview alert and waits for the main title before the NewGame step. It then polls the test's
 * steps in order on each driver call, moving on only when a step returns true and finishing once
 * all have. Steps share state through captured locals, as banner does between the step that drops
 * it and the later checks.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DungeonMans;
using Xunit;
using static Game.Tests.GameDriver;

namespace Game.Tests
{
    public class ConsoleContentTests
    {
        // Starts a new game and runs the steps in turn (a step returns true when done) with the hero in the academy.
        private static void Play(params Func<dmGame, bool>[] steps)
        {
            Func<dmGame, bool> startNewGame = NewGame("consoleworld", "Consolemans", "class_fighter");
            bool started = false;
            int step = 0;
            GameDriver.Run(game =>
            {
                if (game.mainMenu == null) return false;
                if (!started)
                {
                    if (game.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_PreviewAlert) GameDriver.Press(game, Keys.Enter);
                    if (game.mainMenu.eMainMenuState != dmMainMenuInterface.MainMenuState.MMS_MainTitle) return false;
                    // startNewGame is called again on each later call until it reports true; only
                    // then do the test's own steps begin.
                    started = startNewGame(game);
                    return false;
                }
                while (step < steps.Length && steps[step](game)) step++;
                return step == steps.Length;
            }, 90);
        }

        // Waits for the hero's turn with any dialog closed.
        private static bool Ready(dmGame game)
        {
            // Escape is pressed only when the game clock modulo 0.5 is under 0.03 seconds, so an
            // open dialog gets a press about twice a second rather than on every call. At 2.01
            // seconds it fires; at 2.2 it does not.
            if (game.bDialogBoxMode && game.dTotalGameSeconds % 0.5 < 0.03) GameDriver.Press(game, Keys.Escape);
            return game.gamePhase == GameTurnPhase.WaitForHeroAction && !game.bDialogBoxMode;
        }

        [Fact]
        public void ConsoleCommandsMakeTheGatewaysBannerBoxesTablesDescriptorItemAndPerkTheyName()
        {
            dmBattleBanner banner = null;
            Play(
                Ready,
                g =>
                {
                    // Gateways already in the world are counted first, so Skip leaves just the
                    // three the commands add. These must be appended in command order for the
                    // sequence assert to pass.
                    int gateways = g.allActors.OfType<dmGateway>().Count();
                    g.ParseConsoleCommand("spawnbraviantown");
                    g.ParseConsoleCommand("spawnacademy");
                    g.ParseConsoleCommand("hermithouse");
                    Assert.Equal(new[] { "dmBravianTown", "dmAcademy", "dmHermitHouse" }, g.allActors.OfType<dmGateway>().Skip(gateways).Select(x => x.worldArchetypeToLoad));
                    // A dialog is left open here, and the next Ready step escapes it before the
                    // banner is dropped.
                    Assert.True(g.bDialogBoxMode);
                    return true;
                },
                Ready,
                g =>
                {
                    g.ParseConsoleCommand("dropbanner battlebanner_evil_war_unending");
                    // Single fails if the level already had a banner or if the command made more
                    // than one.
                    banner = g.allActors.OfType<dmBattleBanner>().Single();
                    return true;
                },
                g => banner.affectedTiles != null,
                g =>
                {
                    Assert.Contains(banner, g.dungeonMans.activeBanners);

                    g.ParseConsoleCommand("testboxes");
                    var boxes = g.allActors.OfType<dmSingleUseConjuringBox>().ToArray();
                    Assert.Equal(3, boxes.Length);
                    // Of the three boxes, the one item box must name a weapon archetype, and the
                    // one monster box of champion rank 0 must name a monster.
                    Assert.IsType<dmWeapon>(g.SpawnItemFromArchetype(boxes.Single(b => b.bIsItem).strArchetypeOfThingToSpawn));
                    Assert.IsType<dmMonster>(g.GetActorArchetype(boxes.Single(b => !b.bIsItem && b.iChampionRank == 0).strArchetypeOfThingToSpawn));
                    dmSingleUseConjuringBox goonBox = boxes.Single(b => b.iChampionRank == 2);
                    // Using the rank 2 box must spawn a tier 2 goon on the box's own tile.
                    Assert.True(goonBox.UsedByActor(g.dungeonMans, g));
                    dmMonster goon = g.theCurrentLevel.GetTile(goonBox.Location).ContainedObjects().OfType<dmMonster>().Single();
                    Assert.Equal("purpleated_goon_destroyer", goon.ArchetypeName);
                    Assert.Equal(2, goon.iChampionTier);

                    // The front log entry must stay the same object, which shows that
                    // checkencounters adds no log message.
                    logMessageInfo lastLine = g.logMessages[0];
                    g.ParseConsoleCommand("checkencounters");
                    Assert.Same(lastLine, g.logMessages[0]);

                    dmUnidentifiedItemDescriptor potion = dmGazetteer.allRandomItemIDs.Single(d => d.itemType == "potion");
                    // The potion is identified first so that flayflavor can be seen to clear it.
                    dmGazetteer.IdentifyMe(potion.assignedArc);
                    Assert.True(potion.bIdentified);
                    g.ParseConsoleCommand("flayflavor");
                    Assert.False(potion.bIdentified);

                    g.ParseConsoleCommand("giveitem weapon_1h_sword_t0");
                    g.ParseConsoleCommand("test_giveui");
                    // test_giveui must open the how-many dialog, whose count can be raised once
                    // and then no further.
                    Assert.True(g.bGenericHowManyMode);
                    Assert.True(g.genericHowManyDialog.IncreaseGiveCount());
                    Assert.False(g.genericHowManyDialog.IncreaseGiveCount());

                    g.ParseConsoleCommand("madstremf");
                    Assert.Contains(g.dungeonMans.perks, p => p.ArchetypeName == "perk_bow_2");
                    return true;
                },
                Frames(5));
        }

        [Fact]
        public void MonsterForgeOpensARangedAndAPoisonMonsterAndKeepsAnEdit()
        {
            Play(
                Ready,
                g => { g.ParseConsoleCommand("monsterforge"); return true; }, Frames(3),
                g =>
                {
                    editMainForm forge = g.monsterForgeForm;
                    // Find searches nested controls too; indexing [0] throws if the named control
                    // is missing.
                    Func<string, Control> box = name => forge.Controls.Find(name, true)[0];
                    var list = (ListBoxAlphaSorted)box("listBoxAllMonsters");
                    list.SelectedItem = "scrobold_archer";
                    Assert.Equal("Scrobold Archer", box("txtBoxMonsterName").Text);
                    Assert.Equal("dmg_ranged", box("cboxRangedDamageType").Text);
                    Assert.Equal("5", box("txtRangedRange").Text);
                    box("txtBoxHit").Text = "0.5";
                    // OnKeyDown is protected, so it is invoked through reflection to send Enter to
                    // the hit box as a keypress would.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box("txtBoxHit"), new object[] { new KeyEventArgs(Keys.Enter) });

                    list.SelectedItem = "green_slime";
                    Assert.Equal("Green Slime", box("txtBoxMonsterName").Text);
                    Assert.Equal("dmg_melee, dmg_poison", box("cboxDamageType_00").Text);
                    Assert.Equal("1d4", box("txtDamageCode_00").Text);
                    Assert.Equal("0", box("txtBoxHit").Text);
                    // After switching to the slime, the hit box shows the slime's 0. The archer's
                    // stored editor data still holds 0.5 in its second pipe-separated field.
                    Assert.Equal("0.5", forge.copyOfGameActorList.OfType<dmMonster>().Single(m => m.ArchetypeName == "scrobold_archer").strEditorDataString.Split('|')[1]);
                    forge.Close();
                    return true;
                });
        }
    }
}
