using System.Reflection;
using MinigameMarathon;
using Xunit;

namespace MinigameMarathon.Tests
{
    [Collection("Game")]
    public class RunTests
    {
        private readonly GameHost host;

        public RunTests(GameHost host)
        {
            this.host = host;
            host.ToMainMenu();
        }

        private static bool active(int minigameIndex)
        {
            return (bool)typeof(MiniGame).GetField("active", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameControl.miniGames[minigameIndex, 0]);
        }

        [Fact]
        public void ASinglePlayerRunPlaysTheFirstMinigameAndCanBeQuitToTheTitleScreen()
        {
            int failedBefore = TitleScreen.mainStorage.totalPuzzlesFailed;
            host.Choose("Start Game");
            host.Choose("One Player");
            host.Choose("Start Game");
            Assert.True(host.Until(() => Game1.gameState == Game1.GameState.InGame, 900));
            Assert.Equal(1, GameControl.numberOfPlayers);
            Assert.Equal(MiniGame.GameType.Easy, GameControl.gameType);

            // Bounce comes first in alphabetical order; A clears its instructions and B gives up.
            // In trial mode the run opens with the trial message; A is OK.
            Assert.True(host.Until(() => Message.isActive(), 900));
            Assert.Equal("Trial Mode", host.Run(() => (string)typeof(Message).GetField("title", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)));
            host.Frames(10);
            host.Hold("a");
            Assert.True(host.Until(() => active(0), 900));
            Assert.True(host.Until(() => (int)typeof(MiniGame).GetField("instructionsDisplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameControl.miniGames[0, 0]) == 30));
            host.Hold("a");
            Assert.True(host.Until(() => (int)typeof(MiniGame).GetField("instructionsDisplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameControl.miniGames[0, 0]) == -1));
            host.Frames(30);
            Assert.False(GameControl.miniGames[0, 0].isFailed());
            Assert.True(GameControl.miniGames[0, 0].getTimeFrames() > 0);
            host.Hold("b");
            Assert.True(GameControl.miniGames[0, 0].isFailed());
            Assert.Equal(failedBefore + 1, TitleScreen.mainStorage.totalPuzzlesFailed);

            // Start pauses; Return to Title Screen asks first, and Yes goes back to the main menu.
            host.Frames(60);
            host.Hold("start");
            Assert.True(host.Until(() => GameControl.paused == 0));
            host.Until(() => !MenuEngine.menuCurrentlyTransitioning());
            host.Choose("Return to Title Screen");
            Assert.True(host.Until(() => Message.isActive()));
            host.Frames(10);
            host.Hold("a");
            Assert.True(host.Until(() => Game1.gameState == Game1.GameState.TitleScreen && MenuEngine.getCurrentMenu() == "Main Menu" && GameHost.onMenus(), 900));
        }
    }
}
