/*
 * Plays a new game from the academy through the overworld into the world's hermit house and back,
 * checking where the hero stands at each end. The steps array holds NewGame, then key presses,
 * console teleports and waits. Each step is asked once per driver call and passes only when it
 * returns true. hermit is captured in one step and read by the later ones. Before the first step,
 * Enter dismisses the preview alert and play waits for the main title.
 */
using System;
using System.Linq;
using DungeonMans;
using Xunit;
using Keys = System.Windows.Forms.Keys;
using static Game.Tests.GameDriver;
using static Game.Tests.WorldJobsTests;

namespace Game.Tests
{
    public class HermitHouseTests
    {
        [Fact]
        public void TheWorldsHermitHouseIsEnteredWalkedAndLeft()
        {
            dmGateway hermit = null;
            Func<dmGame, bool>[] steps =
            {
                NewGame("hermitworld", "Hermitmans", "class_fighter"),
                g => { if (g.bDialogBoxMode) GameDriver.Press(g, Keys.Escape); return HeroReady(g); },
                // out of the academy's north gate onto the overworld
                Do(g => g.ParseConsoleCommand("tp 100 155")), HeroReady, Key(Keys.Up),
                g => g.bDialogBoxMode && g.dungeonMans.dialogReason == HeroDialogReason.HERODR_LeaveArea, Key(Keys.Y),
                g => g.theCurrentLevel is dmOverworld && HeroReady(g),
                // onto the world's hermit site and in
                Do(g =>
                {
                    // Single requires the generated world to hold exactly one gateway with
                    // hermit_merchant generation data.
                    hermit = g.allActors.OfType<dmGateway>().Single(a => a.areaGenerationData == "hermit_merchant");
                    g.ParseConsoleCommand("tp " + hermit.Location.X + " " + hermit.Location.Y);
                }),
                g => HeroReady(g) && g.currentActivatedGateway == hermit, Key(Keys.Enter),
                g => g.theCurrentLevel is dmHermitHouse && HeroReady(g),
                Do(g =>
                {
                    Assert.Equal(hermit.levelName, g.theCurrentLevel.levelName);
                    WorldTile tile = g.theCurrentLevel.GetTile(g.dungeonMans.Location);
                    Assert.False(tile.IsWall());
                    Assert.Contains(g.dungeonMans, tile.ContainedObjects());
                    // to the west edge, and a step over it asks to leave
                    g.ParseConsoleCommand("tp 2 " + g.dungeonMans.Location.Y);
                }),
                HeroReady, Key(Keys.Left),
                g => g.bDialogBoxMode && g.dungeonMans.dialogReason == HeroDialogReason.HERODR_LeaveArea, Key(Keys.Y),
                g => g.theCurrentLevel is dmOverworld && HeroReady(g),
                Do(g => Assert.Equal(hermit.Location, g.dungeonMans.Location)),
            };
            int step = 0;
            GameDriver.Run(g =>
            {
                if (g.mainMenu == null) return false;
                if (step == 0)
                {
                    // Enter is paced by the game clock to about twice a second while the preview
                    // alert shows.
                    if (g.mainMenu.eMainMenuState == dmMainMenuInterface.MainMenuState.MMS_PreviewAlert && g.dTotalGameSeconds % 0.5 < 0.03) GameDriver.Press(g, Keys.Enter);
                    if (g.mainMenu.eMainMenuState != dmMainMenuInterface.MainMenuState.MMS_MainTitle) return false;
                }
                // At most one step passes per call, so each step is always checked on a later call
                // than the one before it.
                if (steps[step](g)) step++;
                return step == steps.Length;
            }, 120);
        }
    }
}
