/*
 * Plays runs through the menus as a player would, choosing items and holding buttons on the
 * virtual controller, and waits on game state with host.Until and a frame limit. Progress is read
 * through reflection on GameControl's current index and puzzle order, and on MiniGame's active
 * flag and instructions countdown. One test follows the first minigame through its instructions, a
 * lost controller, giving up and quitting to the title screen. The other passes every puzzle in
 * turn and checks both results screens, the totals stored in main.dat and the local high score.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using MinigameMarathon;
using VirtualGamePad;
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

        /// <summary>
        /// Reads MiniGame's private active flag on the instance in column 0 for the given minigame
        /// index.
        /// </summary>
        private static bool active(int minigameIndex)
        {
            return (bool)typeof(MiniGame).GetField("active", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameControl.miniGames[minigameIndex, 0]);
        }

        [Fact]
        public void ASinglePlayerRunPlaysTheFirstMinigamePausesForALostControllerAndCanBeQuitToTheTitleScreen()
        {
            // The stored totals carry over between tests, so the failure count is checked against
            // its value before this run.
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
            // The message title is read from Message's private static field on the game thread.
            Assert.Equal("Trial Mode", host.Run(() => (string)typeof(Message).GetField("title", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)));
            host.Frames(10);
            host.Hold("a");
            Assert.True(host.Until(() => active(0), 900));
            // A is pressed only once instructionsDisplay reads 30, and -1 is the value this test
            // waits for after A.
            Assert.True(host.Until(() => (int)typeof(MiniGame).GetField("instructionsDisplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameControl.miniGames[0, 0]) == 30));
            host.Hold("a");
            Assert.True(host.Until(() => (int)typeof(MiniGame).GetField("instructionsDisplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameControl.miniGames[0, 0]) == -1));
            // Thirty frames of play must leave the minigame unfailed with its timer above zero.
            host.Frames(30);
            Assert.False(GameControl.miniGames[0, 0].isFailed());
            Assert.True(GameControl.miniGames[0, 0].getTimeFrames() > 0);

            // A controller lost during play pauses the game with the notice, which goes once the
            // controller is back; A on Continue resumes the minigame.
            host.Run(() => VirtualController.Detach());
            // paused at 0 together with showMessage marks the pause that carries the disconnect
            // notice.
            Assert.True(host.Until(() => GameControl.paused == 0 && ControllerDisconnect.showMessage));
            // The timer is sampled and must be unchanged after 30 frames, which shows play has
            // stopped while the notice is up.
            int frames = GameControl.miniGames[0, 0].getTimeFrames();
            host.Frames(30);
            Assert.Equal(frames, GameControl.miniGames[0, 0].getTimeFrames());
            host.Run(() => VirtualController.Attach());
            Assert.True(host.Until(() => !ControllerDisconnect.showMessage));
            // The current menu item is read only after the menu has finished moving.
            Assert.True(host.Until(() => !MenuEngine.menuCurrentlyTransitioning()));
            Assert.Equal("Continue", host.Run(() => MenuEngine.getCurrentMenuItem()));
            host.Hold("a");
            // paused at -1 is the state this test waits for, together with the timer moving past
            // its sampled value.
            Assert.True(host.Until(() => GameControl.paused == -1 && GameControl.miniGames[0, 0].getTimeFrames() > frames));
            // B gives up, so the minigame must be failed at once and the stored failure total must
            // be one higher.
            host.Hold("b");
            Assert.True(GameControl.miniGames[0, 0].isFailed());
            Assert.Equal(failedBefore + 1, TitleScreen.mainStorage.totalPuzzlesFailed);

            // Start pauses; Return to Title Screen asks first, and Yes goes back to the main menu.
            host.Frames(60);
            // Start opens the pause menu, and the menu must stop moving before Choose picks an
            // item.
            host.Hold("start");
            Assert.True(host.Until(() => GameControl.paused == 0));
            host.Until(() => !MenuEngine.menuCurrentlyTransitioning());
            host.Choose("Return to Title Screen");
            Assert.True(host.Until(() => Message.isActive()));
            host.Frames(10);
            // A answers the confirmation message, and the title screen can take up to 900 frames
            // to settle on the main menu.
            host.Hold("a");
            Assert.True(host.Until(() => Game1.gameState == Game1.GameState.TitleScreen && MenuEngine.getCurrentMenu() == "Main Menu" && GameHost.onMenus(), 900));
        }
    
        /// <summary>The minigame instance the player is on: 0-25 puzzles, 26 attempt results, 27 pre-attempt, 28 final results.</summary>
        private static int current()
        {
            // Both fields are per-player arrays, and slot 0 is the single player. The index is
            // mapped through the order, so index 3 with order 5, 9, 2, 26 gives 26. An index
            // outside the list gives -1.
            int index = ((int[])typeof(GameControl).GetField("currentGameIndex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0];
            List<int> order = ((List<int>[])typeof(GameControl).GetField("puzzleOrder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0];
            return index >= 0 && index < order.Count ? order[index] : -1;
        }

        [Fact]
        public void AWholeRunEndsWithTheAttemptAndFinalResultsAndSavesItsTotalsAndBestTime()
        {
            // All 26 puzzles need the full game: only a test may leave trial mode.
            Guide.SimulateTrialMode = false;
            try
            {
                int passedBefore = TitleScreen.mainStorage.totalPuzzlesPassed, gamesBefore = TitleScreen.mainStorage.totalGamesPassed;
                host.Choose("Start Game");
                host.Choose("One Player");
                host.Choose("Start Game");
                Assert.True(host.Until(() => Game1.gameState == Game1.GameState.InGame, 900));

                // Each puzzle in turn, Spin and Squash among them, is passed as its own rule would.
                List<int> seen = new List<int>();
                // The loop expects current() to equal the loop count, so the puzzle order must run
                // 0 to 25 here. Each puzzle is passed through MiniGame's private pass method as
                // soon as it is current and active.
                for (int puzzle = 0; puzzle < 26; puzzle++)
                {
                    int minigame = puzzle;
                    Assert.True(host.Until(() => current() == minigame && active(minigame), 900), "puzzle " + puzzle);
                    host.Run(() => typeof(MiniGame).GetMethod("pass", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameControl.miniGames[minigame, 0], null));
                    seen.Add(minigame);
                }
                // The attempt results wait at their last stage for A, and so do the final results.
                Assert.True(host.Until(() => current() == 26 && active(26), 900));
                host.Frames(300);
                host.Hold("a");
                Assert.True(host.Until(() => current() == 28 && active(28), 900));
                // The run's time is taken from slot 0 of totalTime on the final results, and later
                // it must appear in local high-score list 0.
                int runTime = MiniGame.totalTime[0];
                host.Frames(150);
                host.Hold("a");
                // Spin at index 21 and Squash at 23 must be recorded as passed on the first
                // attempt.
                Assert.Equal(GameControl.PuzzleResult.PassAttempt1, GameControl.puzzleResults[21, 0]);
                Assert.Equal(GameControl.PuzzleResult.PassAttempt1, GameControl.puzzleResults[23, 0]);
                Assert.True(host.Until(() => Game1.gameState == Game1.GameState.TitleScreen && GameHost.onMenus(), 1800));
                Assert.Equal("Main Menu", host.Run(() => MenuEngine.getCurrentMenu()));

                Assert.Equal(passedBefore + 26, TitleScreen.mainStorage.totalPuzzlesPassed);
                Assert.Equal(gamesBefore + 1, TitleScreen.mainStorage.totalGamesPassed);
                Assert.True(host.Until(() => OnlineScores.onlineScoresStructure.localHighScoreScores[0].Contains(runTime), 600));

                // main.dat is read once storage is idle. This test expects the passed total as an
                // Int32 at offset 29 and the games-passed total at offset 37.
                string folder = System.IO.Path.Combine(GameHost.SaveFolder, Game1.storageContainerName);
                Assert.True(host.Until(() => Storage.allStorageIdle()));
                byte[] main = File.ReadAllBytes(System.IO.Path.Combine(folder, "main.dat"));
                Assert.Equal(passedBefore + 26, BitConverter.ToInt32(main, 29));
                Assert.Equal(gamesBefore + 1, BitConverter.ToInt32(main, 37));
                Assert.True(host.Until(() => File.Exists(System.IO.Path.Combine(folder, "onlinescores.dat")) && Storage.allStorageIdle(), 600));
            }
            finally
            {
                // Restored in finally so that later tests run in trial mode even when an assertion
                // above fails.
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
