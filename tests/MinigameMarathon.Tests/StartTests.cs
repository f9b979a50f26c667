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
        public void TheGameLoadsItsContentAndReachesTheTitleScreen()
        {
            Assert.Equal(Game1.GameState.TitleScreen, Game1.gameState);
            Assert.Equal(1f, Game1.loadProgress);
            Assert.True(host.Until(() => Storage.allStorageIdle()));
        }
    }
}
