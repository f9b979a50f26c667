using MinigameMarathon;
using Xunit;

namespace MinigameMarathon.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameHost host;

        public StartTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void TheGameLoadsItsContentReachesTheTitleScreenAndBLeavesTheMainMenuForPressStart()
        {
            Assert.Equal(Game1.GameState.TitleScreen, Game1.gameState);
            Assert.Equal(1f, Game1.loadProgress);
            Assert.True(host.Until(() => Storage.allStorageIdle()));

            // B on the main menu goes back to the press-start prompt with no menu left open, and
            // Start opens the main menu again.
            host.ToMainMenu();
            host.Hold("b");
            Assert.True(host.Until(() => GameHost.pressStartZoom() == 0 && MenuEngine.getCurrentMenu() == ""));
            host.Hold("start");
            Assert.True(host.Until(() => MenuEngine.getCurrentMenu() == "Main Menu" && GameHost.onMenus()));
        }
    }
}
