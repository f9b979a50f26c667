/*
 * Each test builds one minigame through make, moves it a set number of frames with update, and
 * reads or overwrites its private fields and methods through reflection to put the player where a
 * rule is decided. Field lookup climbs the base-type chain, so fields declared on MiniGame are
 * found from a Spin or a Squash. The virtual stick is read during Update, so a test sets it before
 * update and centres it afterwards. Every class in the Game collection shares one host, so xUnit
 * runs these tests one at a time.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using MinigameMarathon;
using Xunit;

namespace MinigameMarathon.Tests
{
    /// <summary>
    /// Minigame rules, each on a fresh instance made as GameControl makes them, updated on the game
    /// thread and steered through the stand-in controller. Positions are set directly where a
    /// rule needs the player in a given place.
    /// </summary>
    [Collection("Game")]
    public class MinigameTests
    {
        private readonly GameHost host;

        /// <summary>
        /// Each test starts from the main menu with the stick centred, so a stick left pushed by an
        /// earlier test cannot move a newly made minigame.
        /// </summary>
        public MinigameTests(GameHost host)
        {
            this.host = host;
            host.ToMainMenu();
            host.Stick(0, 0);
        }

        /// <summary>
        /// Runs on the game thread and returns the instance from there. The playing area is set
        /// before regenerate lays the minigame out for gameType, and the instructions are reset
        /// before activate. The third constructor argument is the minigame index that other code
        /// also uses, for example 21 for Spin and 23 for Squash.
        /// </summary>
        private T make<T>(int minigameIndex, MiniGame.GameType gameType = MiniGame.GameType.Easy) where T : MiniGame, IMiniGame
        {
            return host.Run(() =>
            {
                T minigame = (T)Activator.CreateInstance(typeof(T), host.Game, 0, minigameIndex);
                minigame.setPlayingArea(new Rectangle(0, 0, 1280, 720));
                minigame.regenerate(gameType);
                minigame.resetInstructionsDisplay();
                minigame.activate();
                return minigame;
            });
        }

        /// <summary>
        /// Searches the type and then each base type in turn, and returns the first field with that
        /// name, whether public or not and instance or static. A name found nowhere throws
        /// ArgumentException carrying the name, so the test fails at the lookup rather than later
        /// with a null.
        /// </summary>
        private static FieldInfo field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                if (info != null)
                    return info;
            }
            throw new ArgumentException(name);
        }

        /// <summary>
        /// Both helpers look the field up on the object's runtime type, so one name reaches a field
        /// on the subclass or on MiniGame.
        /// </summary>
        private static object get(object o, string name) => field(o.GetType(), name).GetValue(o);
        private static void set(object o, string name, object value) => field(o.GetType(), name).SetValue(o, value);

        /// <summary>
        /// All frames run inside a single game-thread call, each with a new GameTime whose times
        /// are zero, so nothing else on the game thread runs between them.
        /// </summary>
        private void update(MiniGame minigame, int frames = 1)
        {
            host.Run(() =>
            {
                for (int i = 0; i < frames; i++)
                    minigame.Update(new GameTime());
            });
        }

        [Fact]
        public void SpinPassesOnceEveryYellowBallIsCollectedAndFailsOnARedOne()
        {
            Spin spin = make<Spin>(21);
            Vector2 start = (Vector2)get(spin, "characterPosition");
            // Holding right for ten frames must move the character more than one unit to the right
            // of its start.
            host.Stick(1, 0);
            update(spin, 10);
            host.Stick(0, 0);
            Assert.True(((Vector2)get(spin, "characterPosition")).X > start.X + 1);

            MethodInfo ballPosition = typeof(Spin).GetMethod("ballPosition", BindingFlags.NonPublic | BindingFlags.Instance);
            // The first entry of the static arms array is taken as the number of arms to walk.
            int arms = ((int[])field(typeof(Spin), "arms").GetValue(null))[0];
            // Walks every other arm from 0 and each of three rings on it. The test treats these
            // balls as the ones to collect, so passing must not come before the last one.
            for (int arm = 0; arm < arms; arm += 2)
                for (int ring = 0; ring < 3; ring++)
                {
                    Assert.False(spin.isPassed());
                    // Puts the character on the ball with no direction, so that the single next
                    // frame decides the collection. After it, the ball's ballExplosion entry must
                    // be non-zero.
                    host.Run(() =>
                    {
                        set(spin, "characterPosition", ballPosition.Invoke(spin, new object[] { arm, ring }));
                        set(spin, "characterDirection", Vector2.Zero);
                    });
                    update(spin);
                    Assert.NotEqual(0, ((int[,])get(spin, "ballExplosion"))[arm, ring]);
                }
            Assert.True(spin.isPassed());
            Assert.False(spin.isFailed());

            // Regenerate, reset and activate bring the minigame back for a second try. Arm 1 is
            // odd, so it lies outside the collected set, and touching ring 2 on it must fail
            // without passing.
            host.Run(() => spin.regenerate(MiniGame.GameType.Easy));
            host.Run(() => { spin.resetInstructionsDisplay(); spin.activate(); set(spin, "characterPosition", ballPosition.Invoke(spin, new object[] { 1, 2 })); });
            update(spin);
            Assert.True(spin.isFailed());
            Assert.False(spin.isPassed());
        }

        [Fact]
        public void SquashPassesAtTheFarSideAndFailsUnderACrusherThatComesDown()
        {
            Squash squash = make<Squash>(23);
            // Starts the character at x 27, and twenty frames holding right must reach the pass
            // point.
            host.Run(() => set(squash, "characterX", 27f));
            host.Stick(1, 0);
            update(squash, 20);
            host.Stick(0, 0);
            Assert.True(squash.isPassed());

            // Every crusher resting on the floor: the gaps between them are safe, under one is not.
            int[] cycle = (int[])field(typeof(Squash), "cycleFrames").GetValue(null), rise = (int[])field(typeof(Squash), "riseFrames").GetValue(null);
            // This phase sits two frames before the rise begins. For example, a 120-frame cycle
            // with a 30-frame rise gives phase 88.
            int resting = cycle[0] - rise[0] - 2;
            squash = make<Squash>(23);
            host.Run(() =>
            {
                set(squash, "frame", 0);
                set(squash, "crusherPhase", new int[] { resting, resting, resting, resting, resting, resting });
                set(squash, "characterX", 7f);
            });
            // With frame 0 and all six phases equal, x 7 must survive a frame while x 5 must fail
            // on the next one.
            update(squash);
            Assert.False(squash.isFailed());
            host.Run(() => set(squash, "characterX", 5f));
            update(squash);
            Assert.True(squash.isFailed());
        }

        [Fact]
        public void SpinAndSquashPlayThemselvesInTheTitleScreensDemo()
        {
            Spin spin = make<Spin>(21, MiniGame.GameType.Demo);
            // After 600 demo frames, at least three balls must be collected, counted as non-zero
            // explosion entries.
            update(spin, 600);
            int collected = 0;
            foreach (int explosion in (int[,])get(spin, "ballExplosion"))
                if (explosion != 0)
                    collected++;
            Assert.True(collected >= 3);

            Squash squash = make<Squash>(23, MiniGame.GameType.Demo);
            // After every demo frame, no crusher may be over the character with its bottom past
            // 14.25. The demo must also pass x 26 somewhere in the 600 frames.
            MethodInfo underCrusher = typeof(Squash).GetMethod("underCrusher", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo crusherBottom = typeof(Squash).GetMethod("crusherBottom", BindingFlags.NonPublic | BindingFlags.Instance);
            float furthest = 0;
            for (int i = 0; i < 600; i++)
            {
                update(squash);
                float x = (float)get(squash, "characterX");
                furthest = Math.Max(furthest, x);
                for (int crusher = 0; crusher < 6; crusher++)
                    Assert.False((bool)underCrusher.Invoke(squash, new object[] { x, crusher }) && (float)crusherBottom.Invoke(squash, new object[] { crusher }) > 14.25f);
            }
            Assert.True(furthest > 26);
            Assert.False(spin.isFailed() || squash.isFailed());
        }

        [Fact]
        public void PlatformFailsOnItsDeadlyFloorAndPassesAtItsExit()
        {
            Platform platform = make<Platform>(16);
            int[,] map = (int[,])get(platform, "map");
            // Map cells hold a 1-based index into MiniGame.mapColours, so a cell value of 1 picks
            // entry 0. These checks fix the colour of chosen cells in Platform's and Fall's maps.
            Assert.Equal(Color.White, MiniGame.mapColours[map[0, 5] - 1]);
            Assert.Equal(Color.Tomato, MiniGame.mapColours[map[5, 15] - 1]);
            Assert.Equal(Color.Yellow, MiniGame.mapColours[map[29, 5] - 1]);
            int[,] fallMap = (int[,])get(make<Fall>(8), "map");
            Assert.Equal(Color.White, MiniGame.mapColours[fallMap[0, 0] - 1]);
            Assert.Equal(Color.White, MiniGame.mapColours[fallMap[29, 15] - 1]);

            // Clearing every platform leaves the character at 15, 8 with nothing under it, and
            // within 300 frames it must reach the floor and fail.
            host.Run(() =>
            {
                bool[,] platforms = (bool[,])get(platform, "platforms");
                Array.Clear(platforms, 0, platforms.Length);
                set(platform, "characterPosition", new Vector2(15, 8));
            });
            update(platform, 300);
            Assert.True(platform.isFailed());

            platform = make<Platform>(16);
            // Sets left to the platform array width minus 30 and places a still character at 28.9,
            // 7.45, which one frame must count as a pass.
            host.Run(() =>
            {
                set(platform, "left", (float)((int)field(typeof(Platform), "platformArrayWidth").GetValue(null) - 30));
                set(platform, "characterPosition", new Vector2(28.9f, 7.45f));
                set(platform, "characterDirection", Vector2.Zero);
            });
            update(platform);
            Assert.True(platform.isPassed());
            Assert.False(platform.isFailed());
        }

        [Fact]
        public void RoadFailsOnlyOnACarInThePlayersOwnRow()
        {
            Road road = make<Road>(19);
            host.Run(() =>
            {
                // Every car is stopped so positions hold across the frame. Car 0 sits at x 12.5
                // and every other car at 20.5, while the player stays at x 14.5.
                Vector2[] cars = (Vector2[])get(road, "cars");
                float[] speeds = (float[])get(road, "carSpeeds");
                for (int i = 0; i < cars.Length; i++)
                {
                    cars[i].X = i == 0 ? 12.5f : 20.5f;
                    speeds[i] = 0;
                }
                // The row just above lane 0, over lane 0's car.
                set(road, "position", new Vector2(14.5f, 2.5f));
            });
            update(road);
            Assert.False(road.isFailed());
            // One row lower, at y 3.5, the player shares lane 0's row, and the same car must now
            // fail it.
            host.Run(() => set(road, "position", new Vector2(14.5f, 3.5f)));
            update(road);
            Assert.True(road.isFailed());
        }

        [Fact]
        public void MinesOnEasyTakesTheEasiestLayout()
        {
            // Counts cells whose map value is 2 on a new Mines made for the given type.
            int mines(MiniGame.GameType gameType)
            {
                int[,] map = (int[,])get(make<Mines>(14, gameType), "map");
                int count = 0;
                foreach (int cell in map)
                    if (cell == 2)
                        count++;
                return count;
            }
            // Easy shares Tricky's layout and then thins the mines around the open cells.
            Assert.True(mines(MiniGame.GameType.Easy) < mines(MiniGame.GameType.Tricky));
        }

        [Fact]
        public void AnIncompletePuzzleCountsAsNotPassedOnTheMultiplayerResults()
        {
            bool[,] attemptWinner = null, timeWinner = null;
            // Sets up two players on puzzle 0 on the game thread: player 0 passed on the first
            // attempt in time 500, and player 1 is Incomplete with the lower time of 100. The
            // player count is put back and controller slot 1 is returned to -1 before leaving, so
            // later tests see one player.
            host.Run(() =>
            {
                int players = GameControl.numberOfPlayers;
                GameControl.numberOfPlayers = 2;
                Input.playerControllers[1] = 1;
                GameControl.puzzleResults[0, 0] = GameControl.PuzzleResult.PassAttempt1;
                GameControl.puzzleResults[0, 1] = GameControl.PuzzleResult.Incomplete;
                set(GameControl.miniGames[0, 0], "time", 500);
                set(GameControl.miniGames[0, 1], "time", 100);
                // reset builds the winner tables from the results and times just set, and they are
                // read straight after. The lower time of player 1 must not win, because its puzzle
                // is incomplete.
                MultiplayerResults.reset();
                attemptWinner = (bool[,])field(typeof(MultiplayerResults), "attemptWinner").GetValue(null);
                timeWinner = (bool[,])field(typeof(MultiplayerResults), "timeWinner").GetValue(null);
                field(typeof(MultiplayerResults), "frame").SetValue(null, 0);
                GameControl.numberOfPlayers = players;
                Input.playerControllers[1] = -1;
            });
            Assert.True(attemptWinner[0, 0]);
            Assert.False(attemptWinner[0, 1]);
            Assert.True(timeWinner[0, 0]);
            Assert.False(timeWinner[0, 1]);
        }
    }
}
