/*
 * Starts the game and waits for the title menu, pressing Enter on every 25th frame of the preview
 * alert because the alert ignores keys at first.
 */
using DungeonMans;
using Xunit;
using Keys = System.Windows.Forms.Keys;

namespace Game.Tests
{
    public class StartupTests
    {
        [Fact]
        public void GameStartsThroughInitializeAndLoadContentToTheTitleMenu()
        {
            int frames = 0;
            GameDriver.Run(game =>
            {
                if (game.mainMenu == null) return false;
                var state = game.mainMenu.eMainMenuState;
                if (state == dmMainMenuInterface.MainMenuState.MMS_PreviewAlert && ++frames % 25 == 0)
                    GameDriver.Press(game, Keys.Enter);
                return state == dmMainMenuInterface.MainMenuState.MMS_MainTitle;
            });
        }
    }
}
