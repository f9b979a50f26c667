/*
 * Checks that trial mode refuses two-player games and the harder single-player difficulties by
 * driving the game through GameHost with menu choices and held buttons. The constructor returns to
 * the main menu before each test. The second test resets the difficulty to Easy because that
 * setting lives in static storage shared across tests. Message's non-public static title is read
 * by reflection through host.Run.
 */
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using MinigameMarathon;
using Xunit;

namespace MinigameMarathon.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, which matters
    /// because they share static game state.
    /// </summary>
    [Collection("Game")]
    public class TrialTests
    {
        private readonly GameHost host;

        public TrialTests(GameHost host)
        {
            this.host = host;
            host.ToMainMenu();
        }

        private string messageTitle()
        {
            // GetValue(null) works because the field is static, so no instance is needed.
            return host.Run(() => (string)typeof(Message).GetField("title", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        [Fact]
        public void TwoPlayersIsRefusedInTrialAndThePurchaseCannotComplete()
        {
            Assert.True(Guide.IsTrialMode);
            host.Choose("Start Game");
            Assert.Equal("Start Game", host.Run(() => MenuEngine.getCurrentMenu()));
            host.Choose("Two Players");
            Assert.True(host.Until(() => Message.isActive()));
            Assert.Equal("Trial Mode", messageTitle());
            // The refusal keeps the menu on Start Game rather than moving on.
            Assert.Equal("Start Game", host.Run(() => MenuEngine.getCurrentMenu()));

            // B picks Purchase: no store exists, so the game's own failure message follows.
            host.Frames(10);
            host.Hold("b");
            Assert.True(host.Until(() => Message.isActive() && (string)typeof(Message).GetField("title", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == "Purchase Game"));
            // A failed purchase leaves trial mode on.
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void TrialSinglePlayerGamesRefuseTheHarderDifficulties()
        {
            host.Choose("Start Game");
            host.Choose("One Player");
            Assert.Equal("Single Player Options", host.Run(() => MenuEngine.getCurrentMenu()));
            // Difficulty goes from Easy to Tricky to Devious.
            host.MoveTo("Difficulty");
            host.Hold("rightshoulder");
            host.Hold("rightshoulder");
            // Two presses step 0 to 2, so Devious is selected.
            Assert.Equal(2, TitleScreen.mainStorage.singlePlayerDifficulty);
            host.Hold("dpup");
            host.Choose("Start Game");
            Assert.True(host.Until(() => Message.isActive()));
            Assert.Equal("Trial Mode", messageTitle());
            Assert.Equal(0, GameControl.fadeOut);
            host.Hold("a");
            // Waiting for the dialog to close lets the later menu moves reach the menu.
            host.Until(() => !Message.isActive());
            // Back to Easy for the other tests.
            host.MoveTo("Difficulty");
            host.Hold("leftshoulder");
            host.Hold("leftshoulder");
            Assert.Equal(0, TitleScreen.mainStorage.singlePlayerDifficulty);
        }
    }
}
