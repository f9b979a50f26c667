using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
    // This is the game component responsible for updating and drawing the current puzzle and all the in-game graphics around it.
    public class GameControl : DrawableGameComponent
    {
        // Get the maximum, current and total numbers of players.  This may seem a little silly saying all three, but it means if we ever
        // decided to make a bigger game we may not necessarily have to change these but instead change the maximum instead.
        public const int maxPlayers = 4;

        // The total number of minigames in the game (including the miscellaneous ones like pre-attempt and final results).
        public const int totalMinigameInstances = 29;

        // The total number of actual puzzles to pass.
        public const int totalMinigames = 26;

        // The various special indices in the minigames array that contain the attempt results minigames and the final results minigame.
        private const int attemptResultsMiniGameInstance = 26;
        /// <summary>
        /// These must match the instance numbers given to the constructors below, and
        /// minigameNames.
        /// </summary>
        private const int preAttemptMiniGameInstance = 27;
        private const int finalResultsMiniGameInstance = 28;

        // The number of frames it takes to transition between games.
        private const int gameTransitionFrames = 150;
        
        // The font size used for the smaller in-game text.
        private const byte smallerTextSize = 0;
        /// <summary>
        /// Rectangles the outgoing game slides to, indexed by [player count - 1][player].
        /// </summary>
        private static readonly Rectangle[][] lastScreen = new Rectangle[][]
        {
            new Rectangle[] { new Rectangle(1282, 722, 180, 96) },
            new Rectangle[] { new Rectangle(293, 722, 180, 96), new Rectangle(818, 722, 180, 96) },
            new Rectangle[] { new Rectangle(0, 0, 0, 0), new Rectangle(1280, 0, 0, 0), new Rectangle(0, 720, 0, 0) },
            new Rectangle[] { new Rectangle(0, 0, 0, 0), new Rectangle(1280, 0, 0, 0), new Rectangle(0, 720, 0, 0), new Rectangle(1280, 720, 0, 0) }
        };
        /// <summary>
        /// Resting playing areas indexed by [player count - 1][player]. The PASS/FAIL banner and
        /// the centred titles on the results screens also use them.
        /// </summary>
        public static readonly Rectangle[][] mainScreen = new Rectangle[][]
        {
            new Rectangle[] { new Rectangle(190, 176, 900, 480) },
            new Rectangle[] { new Rectangle(138, 287, 500, 266), new Rectangle(658, 287, 500, 266) },
            new Rectangle[] { new Rectangle(159, 139, 412, 220), new Rectangle(714, 139, 412, 220), new Rectangle(159, 428, 412, 220) },
            new Rectangle[] { new Rectangle(159, 139, 412, 220), new Rectangle(714, 139, 412, 220), new Rectangle(159, 428, 412, 220), new Rectangle(714, 428, 412, 220) }
        };
        public static readonly Rectangle[][] attemptResultsScreen = new Rectangle[][]
        {
            new Rectangle[] { new Rectangle(190, 176, 900, 480) },
            new Rectangle[] { new Rectangle(138, 200, 500, 452), new Rectangle(658, 200, 500, 452) },
            new Rectangle[] { new Rectangle(159, 132, 412, 265), new Rectangle(714, 132, 412, 265), new Rectangle(159, 421, 412, 265) },
            new Rectangle[] { new Rectangle(159, 132, 412, 265), new Rectangle(714, 132, 412, 265), new Rectangle(159, 421, 412, 265), new Rectangle(714, 421, 412, 265) }
        };
        public static readonly Rectangle[][] finalResultsScreen = new Rectangle[][]
        {
            new Rectangle[] { new Rectangle(190, 176, 900, 480) },
            new Rectangle[] { new Rectangle(138, 169, 500, 416), new Rectangle(658, 169, 500, 416) },
            new Rectangle[] { new Rectangle(159, 139, 412, 220), new Rectangle(714, 139, 412, 220), new Rectangle(159, 428, 412, 220) },
            new Rectangle[] { new Rectangle(159, 139, 412, 220), new Rectangle(714, 139, 412, 220), new Rectangle(159, 428, 412, 220), new Rectangle(714, 428, 412, 220) }
        };
        /// <summary>
        /// Rectangles the incoming game slides in from, indexed like lastScreen.
        /// </summary>
        private static readonly Rectangle[][] nextScreen = new Rectangle[][]
        {
            new Rectangle[] { new Rectangle(-182, -98, 180, 96) },
            new Rectangle[] { new Rectangle(293, -98, 180, 96), new Rectangle(818, -98, 180, 96) },
            new Rectangle[] { new Rectangle(0, 0, 0, 0), new Rectangle(1280, 0, 0, 0), new Rectangle(0, 720, 0, 0) },
            new Rectangle[] { new Rectangle(0, 0, 0, 0), new Rectangle(1280, 0, 0, 0), new Rectangle(0, 720, 0, 0), new Rectangle(1280, 720, 0, 0) }
        };

        public static readonly string[] minigameNames = new string[totalMinigameInstances]
        {
            "Bounce", "Box", "Bricks", "Chase", "Circles", "Collect", "Cross", "Dodge", "Fall", "Fill", "Gaps", "Jump", "Keep Up", "Maze",
            "Mines", "Path", "Platform", "Push", "Rain", "Road", "Snake", "Spin", "Split", "Squash", "Tennis", "Tunnel", "Results", "", "Final Results"
        };
        /// <summary>
        /// Indexed by player count - 1, like the position tables below.
        /// </summary>
        private static readonly byte[] gameTitleSize = new byte[] { 2, 2, 1, 1 };
        private static readonly byte[] finalResultsGameTitleSize = new byte[] { 2, 1, 1, 1 };

        /// <summary>
        /// Like the tables after it, this is indexed by [player count - 1][player].
        /// </summary>
        private static readonly int[][] gameTitleX = new int[][] { new int[] { 1000640 }, new int[] { 1000379, 1000901 }, new int[] { 1000345, 1000902, 1000345 }, new int[] { 1000345, 1000902, 1000345, 1000902 } };
        private static readonly int[][] gameTitleY = new int[][] { new int[] { 1000130 }, new int[] { 1000140, 1000140 }, new int[] { 1000115, 1000115, 1000406 }, new int[] { 1000115, 1000115, 1000406, 1000406 } };
        private static readonly int[][] gamerTagY = new int[][] { new int[] { 1000081 }, new int[] { 1000086, 1000086 }, new int[] { 1000086, 1000086, 1000377 }, new int[] { 1000086, 1000086, 1000377, 1000377 } };
        private static readonly int[][] smallerTextLeftX = new int[][] { new int[] { 1000201 }, new int[] { 1000248, 1000780 }, new int[] { 1000162, 1000715, 1000162 }, new int[] { 1000162, 1000715, 1000162, 1000715 } };
        private static readonly int[][] smallerTextRightX = new int[][] { new int[] { 1001079 }, new int[] { 1000520, 1001032 }, new int[] { 1000545, 1001097, 1000545 }, new int[] { 1000545, 1001097, 1000545, 1001097 } };
        private static readonly int[][] smallerTextTopY = new int[][] { new int[] { 1000090 }, new int[] { 1000571, 1000571 }, new int[] { 1000079, 1000079, 1000373 }, new int[] { 1000079, 1000079, 1000373, 1000373 } };
        private static readonly int[][] smallerTextCentreY = new int[][] { new int[] { 1000115 }, new int[] { 1000594, 1000594 }, new int[] { 1000099, 1000099, 1000393 }, new int[] { 1000099, 1000099, 1000393, 1000393 } };
        private static readonly int[][] smallerTextBottomY = new int[][] { new int[] { 1000150 }, new int[] { 1000631, 1000631 }, new int[] { 1000119, 1000119, 1000413 }, new int[] { 1000119, 1000119, 1000413, 1000413 } };
        private static readonly int[][] fastForwardX = new int[][] { new int[] { 311 }, new int[] { 278, 790 }, new int[] { 219, 772, 219 }, new int[] { 219, 772, 219, 772 } };
        private static readonly int[][] quitX = new int[][] { new int[] { 955 }, new int[] { 490, 1002 }, new int[] { 474, 1029, 474 }, new int[] { 474, 1029, 474, 1029 } };
        private static readonly int[][] fastForwardAndQuitButtonY = new int[][] { new int[] { 95 }, new int[] { 210, 210 }, new int[] { 100, 100, 391 }, new int[] { 100, 100, 391, 391 } };
        private static readonly int[][] fastForwardAndQuitIconY = new int[][] { new int[] { 141 }, new int[] { 256, 256 }, new int[] { 122, 122, 413 }, new int[] { 122, 122, 413, 413 } };
        private static readonly string[] attemptStrings = new string[] { "1/3", "2/3", "3/3" };
        public static readonly Color[] attemptColours = new Color[] { Color.LimeGreen, Color.Yellow, Color.Tomato };
        private static readonly float[] textScale = new float[] { 1f, 1f, 0.8f, 0.8f };
        private static readonly string[] pauseMenuTitles = new string[] { "Paused {g0}", "Paused {g1}", "Paused {g2}", "Paused {g3}" };

        private static readonly Vector2 buttonCentre = new Vector2(40f);
        private static readonly Vector2 fastForwardCentre = new Vector2(36f, 24f);
        private static readonly Vector2 failCentre = new Vector2(24f);

        private static readonly float[] maxGamerTagWidth = new float[] { 480f, 480f, 205f, 205f };

        // The entire Marathon is done with a two-dimensional array of game instances (as in there's one for each player).  The double list of
        // game orders is for when different game orders are needed for different players.
        public static IMiniGame[,] miniGames = new IMiniGame[totalMinigameInstances, maxPlayers];
        /// <summary>
        /// Each entry is an instance index into the first dimension of miniGames. That includes 26,
        /// 27 and 28, the results and pre-attempt screens, and puzzles can repeat on later
        /// attempts.
        /// </summary>
        private static List<int>[] puzzleOrder = new List<int>[maxPlayers];
        /// <summary>
        /// The transition frame for each player. 0 means no transition is running. 1 to 149 means a
        /// transition is in progress, and reaching 150 ends it.
        /// </summary>
        private static int[] scrollGame = new int[maxPlayers];
        /// <summary>
        /// The player's current position in puzzleOrder. It is -1 before the first transition, and
        /// it reaches Count once the list is done.
        /// </summary>
        private static int[] currentGameIndex = new int[maxPlayers];

        // These arrays of rectangles contain the moving transition between the game areas during the transitions between games.  They're
        // re-used by all lists of games for all players.
        private static Rectangle[,][] gameTransitionIn = new Rectangle[maxPlayers, maxPlayers][];
        private static Rectangle[,][] gameTransitionOut = new Rectangle[maxPlayers, maxPlayers][];
        private static Rectangle[,][] gameTransitionIntoResultsScreen = new Rectangle[maxPlayers, maxPlayers][];
        private static Rectangle[,][] gameTransitionOutFromResultsScreen = new Rectangle[maxPlayers, maxPlayers][];
        private static Rectangle[,][] gameTransitionIntoFinalResultsScreen = new Rectangle[maxPlayers, maxPlayers][];
        private static Rectangle[,][] gameTransitionOutFromFinalResultsScreen = new Rectangle[maxPlayers, maxPlayers][];

        // The final result of the current puzzle (or in an incomplete state while the player is still playind the puzzle).
        private static PuzzleResult[] lastPuzzleResult = new PuzzleResult[maxPlayers];
        public static PuzzleResult[,] puzzleResults = new PuzzleResult[totalMinigames, maxPlayers];
        /// <summary>
        /// Rows index the game number and columns the total shown. Both must stay below 100.
        /// </summary>
        private static string[,] puzzleNumbers = new string[100, 100];
        
        // A StringBuilder object used to draw the time string.
        public static System.Text.StringBuilder timeStringBuilder = new System.Text.StringBuilder();

        // This is used in method bodies where the game or media player is needed.
        private static Game game;

        // Get the number of players who are playing the game, hence the actual number of game instances.
        public static int numberOfPlayers;
        /// <summary>
        /// Values 0 to 2 index attemptStrings and attemptColours. It reaches 3 only when the third
        /// results screen begins, and the puzzle HUD is not drawn from then on.
        /// </summary>
        public static int[] attemptNumber = new int[maxPlayers];
        private static Song gameMusic;
        public static int fadeOut;
        public static bool[] playerFinished = new bool[maxPlayers];

        // If the game is paused, this represents the index of the player who's requested the game pauses.  If nobody's paused, this value is -1.
        public static int paused;
        
        public static MiniGame.GameType gameType;
        public static SoundEffect bounceSound;
        private static SoundEffect generateSound;
        private static SoundEffect collectSound;
        private static SoundEffect pushSound;
        /// <summary>
        /// A value above -0.5 is the pitch to play at this frame. -1 means no sound was requested.
        /// </summary>
        public static float playBounceSound;
        public static float playCollectSound;
        public static bool playGenerateSound;
        public static bool playPushSound;
        private static Texture2D fastForwardImage;
        private static Texture2D failImage;
        public static bool allGamesPassed;
        public static bool startingGame = false;
        private static bool returningToTitleScreen;
        private static bool gameHadControlOfMediaPlayerOnPause;

        // The posssible orders in which the minigames can appear.
        public enum GameOrder
        {
            Alphabetical,
            RandomSameForEachPlayer,
            RandomDifferentForEachPlayer
        }

        // Possible results of completioon of a puzzle.  Either not passed or failed yet, passed on first, second or third attempt or locked out altogether.
        public enum PuzzleResult
        {
            Incomplete,
            PassAttempt1,
            PassAttempt2,
            PassAttempt3,
            Fail
        }

        // Constructor, takes the current Game object as a parameter.
        public GameControl(Game game)
            : base(game)
        {
            // Store the game object locally
            GameControl.game = game;

            // Create the various arrays in here that don't have must-be-immedaite-children-of-the-current-class-definition initializers.
            for (int a = 0; a < maxPlayers; a++) { puzzleOrder[a] = new List<int>(); }
            for (int a = 0; a < puzzleNumbers.GetLength(0); a++)
            {
                for (int b = 0; b < puzzleNumbers.GetLength(1); b++)
                {
                    // Row a and column b hold the zero-padded "a+1/b+1". For example, a = 2 and b
                    // = 25 give "03/26". The strings are built once here so drawing never creates
                    // new ones.
                    puzzleNumbers[a, b] = (a < 9 ? "0" : "") + (a + 1).ToString() + "/" + (b < 9 ? "0" : "") + (b + 1).ToString();
                }
            }
            // Loading bar progress. The values rise through construction.
            Game1.loadProgress = 0.7608f;

            #region Filling in the main minigames array, add each minigame to the game components and create the various rectangle arrays
            for (int j = 0; j < maxPlayers; j++)
            {
                // Create all the game instances and add them to the game's component list.
                miniGames[0, j] = new Bounce(game, j, 0);
                Game1.addComponent(game, (Bounce)miniGames[0, j]);
                if (j == 0) { Game1.loadProgress = 0.8312f; }
                miniGames[1, j] = new Box(game, j, 1);
                Game1.addComponent(game, (Box)miniGames[1, j]);
                if (j == 0) { Game1.loadProgress = 0.8320f; }
                miniGames[2, j] = new Bricks(game, j, 2);
                Game1.addComponent(game, (Bricks)miniGames[2, j]);
                if (j == 0) { Game1.loadProgress = 0.8320f; }
                miniGames[3, j] = new Chase(game, j, 3);
                Game1.addComponent(game, (Chase)miniGames[3, j]);
                if (j == 0) { Game1.loadProgress = 0.8327f; }
                miniGames[4, j] = new Circles(game, j, 4);
                Game1.addComponent(game, (Circles)miniGames[4, j]);
                if (j == 0) { Game1.loadProgress = 0.8334f; }
                miniGames[5, j] = new Collect(game, j, 5);
                Game1.addComponent(game, (Collect)miniGames[5, j]);
                if (j == 0) { Game1.loadProgress = 0.8341f; }
                miniGames[6, j] = new Cross(game, j, 6);
                Game1.addComponent(game, (Cross)miniGames[6, j]);
                if (j == 0) { Game1.loadProgress = 0.8347f; }
                miniGames[7, j] = new Dodge(game, j, 7);
                Game1.addComponent(game, (Dodge)miniGames[7, j]);
                if (j == 0) { Game1.loadProgress = 0.8356f; }
                miniGames[8, j] = new Fall(game, j, 8);
                Game1.addComponent(game, (Fall)miniGames[8, j]);
                if (j == 0) { Game1.loadProgress = 0.8379f; }
                miniGames[9, j] = new Fill(game, j, 9);
                Game1.addComponent(game, (Fill)miniGames[9, j]);
                if (j == 0) { Game1.loadProgress = 0.8388f; }
                miniGames[10, j] = new Gaps(game, j, 10);
                Game1.addComponent(game, (Gaps)miniGames[10, j]);
                if (j == 0) { Game1.loadProgress = 0.8394f; }
                miniGames[11, j] = new Jump(game, j, 11);
                Game1.addComponent(game, (Jump)miniGames[11, j]);
                if (j == 0) { Game1.loadProgress = 0.8401f; }
                miniGames[12, j] = new KeepUp(game, j, 12);
                Game1.addComponent(game, (KeepUp)miniGames[12, j]);
                if (j == 0) { Game1.loadProgress = 0.8410f; }
                miniGames[13, j] = new Maze(game, j, 13);
                Game1.addComponent(game, (Maze)miniGames[13, j]);
                if (j == 0) { Game1.loadProgress = 0.8417f; }
                miniGames[14, j] = new Mines(game, j, 14);
                Game1.addComponent(game, (Mines)miniGames[14, j]);
                if (j == 0) { Game1.loadProgress = 0.8423f; }
                miniGames[15, j] = new Path(game, j, 15);
                Game1.addComponent(game, (Path)miniGames[15, j]);
                if (j == 0) { Game1.loadProgress = 0.8429f; }
                miniGames[16, j] = new Platform(game, j, 16);
                Game1.addComponent(game, (Platform)miniGames[16, j]);
                if (j == 0) { Game1.loadProgress = 0.8436f; }
                miniGames[17, j] = new Push(game, j, 17);
                Game1.addComponent(game, (Push)miniGames[17, j]);
                if (j == 0) { Game1.loadProgress = 0.8444f; }
                miniGames[18, j] = new Rain(game, j, 18);
                Game1.addComponent(game, (Rain)miniGames[18, j]);
                if (j == 0) { Game1.loadProgress = 0.8452f; }
                miniGames[19, j] = new Road(game, j, 19);
                Game1.addComponent(game, (Road)miniGames[19, j]);
                if (j == 0) { Game1.loadProgress = 0.8459f; }
                miniGames[20, j] = new Snake(game, j, 20);
                Game1.addComponent(game, (Snake)miniGames[20, j]);
                if (j == 0) { Game1.loadProgress = 0.8466f; }
                miniGames[21, j] = new Spin(game, j, 21);
                Game1.addComponent(game, (Spin)miniGames[21, j]);
                if (j == 0) { Game1.loadProgress = 0.8474f; }
                miniGames[22, j] = new Split(game, j, 22);
                Game1.addComponent(game, (Split)miniGames[22, j]);
                if (j == 0) { Game1.loadProgress = 0.8482f; }
                miniGames[23, j] = new Squash(game, j, 23);
                Game1.addComponent(game, (Squash)miniGames[23, j]);
                if (j == 0) { Game1.loadProgress = 0.8489f; }
                miniGames[24, j] = new Tennis(game, j, 24);
                Game1.addComponent(game, (Tennis)miniGames[24, j]);
                if (j == 0) { Game1.loadProgress = 0.8496f; }
                miniGames[25, j] = new Tunnel(game, j, 25);
                Game1.addComponent(game, (Tunnel)miniGames[25, j]);
                if (j == 0) { Game1.loadProgress = 0.8503f; }
                miniGames[26, j] = new _AttemptResults(game, j, 26);
                Game1.addComponent(game, (_AttemptResults)miniGames[26, j]);
                if (j == 0) { Game1.loadProgress = 0.8509f; }
                miniGames[27, j] = new _PreAttempt(game, j, 27);
                Game1.addComponent(game, (_PreAttempt)miniGames[27, j]);
                if (j == 0) { Game1.loadProgress = 0.862f; }
                miniGames[28, j] = new _FinalResults(game, j, 28);
                Game1.addComponent(game, (_FinalResults)miniGames[28, j]);
                if (j == 0) { Game1.loadProgress = 0.8633f; }
            }
            #endregion
            Game1.loadProgress = 0.9092f;

            #region Create the various transition rectangles between games
            for (int m = 0; m < maxPlayers; m++)
            {
                // n <= m builds tables only for the players that exist for each player count.
                // mainScreen[m] has m + 1 entries.
                for (int n = 0; n <= m; n++)
                {
                    // 75 entries, one per frame of the slide, which is half of
                    // gameTransitionFrames.
                    gameTransitionIn[m, n] = new Rectangle[75];
                    gameTransitionOut[m, n] = new Rectangle[75];
                    gameTransitionIntoResultsScreen[m, n] = new Rectangle[75];
                    gameTransitionOutFromResultsScreen[m, n] = new Rectangle[75];
                    gameTransitionIntoFinalResultsScreen[m, n] = new Rectangle[75];
                    gameTransitionOutFromFinalResultsScreen[m, n] = new Rectangle[75];
                    for (int o = 0; o < gameTransitionFrames / 2; o++)
                    {
                        // Each value is the start rectangle plus an eased share of the difference
                        // to the target. Frame 0 is the start position and frame 74 is close to
                        // the target.
                        gameTransitionIn[m, n][o].X = (int)UsefulStuff.transition(0, 75, o, true, true, mainScreen[m][n].X - nextScreen[m][n].X) + nextScreen[m][n].X;
                        gameTransitionIn[m, n][o].Y = (int)UsefulStuff.transition(0, 75, o, true, true, mainScreen[m][n].Y - nextScreen[m][n].Y) + nextScreen[m][n].Y;
                        gameTransitionIn[m, n][o].Width = (int)UsefulStuff.transition(0, 75, o, true, true, mainScreen[m][n].Width - nextScreen[m][n].Width) + nextScreen[m][n].Width;
                        gameTransitionIn[m, n][o].Height = (int)UsefulStuff.transition(0, 75, o, true, true, mainScreen[m][n].Height - nextScreen[m][n].Height) + nextScreen[m][n].Height;
                        gameTransitionOut[m, n][o].X = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].X - mainScreen[m][n].X) + mainScreen[m][n].X;
                        gameTransitionOut[m, n][o].Y = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Y - mainScreen[m][n].Y) + mainScreen[m][n].Y;
                        gameTransitionOut[m, n][o].Width = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Width - mainScreen[m][n].Width) + mainScreen[m][n].Width;
                        gameTransitionOut[m, n][o].Height = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Height - mainScreen[m][n].Height) + mainScreen[m][n].Height;
                        gameTransitionIntoResultsScreen[m, n][o].X = (int)UsefulStuff.transition(0, 75, o, true, true, attemptResultsScreen[m][n].X - nextScreen[m][n].X) + nextScreen[m][n].X;
                        gameTransitionIntoResultsScreen[m, n][o].Y = (int)UsefulStuff.transition(0, 75, o, true, true, attemptResultsScreen[m][n].Y - nextScreen[m][n].Y) + nextScreen[m][n].Y;
                        gameTransitionIntoResultsScreen[m, n][o].Width = (int)UsefulStuff.transition(0, 75, o, true, true, attemptResultsScreen[m][n].Width - nextScreen[m][n].Width) + nextScreen[m][n].Width;
                        gameTransitionIntoResultsScreen[m, n][o].Height = (int)UsefulStuff.transition(0, 75, o, true, true, attemptResultsScreen[m][n].Height - nextScreen[m][n].Height) + nextScreen[m][n].Height;
                        gameTransitionOutFromResultsScreen[m, n][o].X = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].X - attemptResultsScreen[m][n].X) + attemptResultsScreen[m][n].X;
                        gameTransitionOutFromResultsScreen[m, n][o].Y = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Y - attemptResultsScreen[m][n].Y) + attemptResultsScreen[m][n].Y;
                        gameTransitionOutFromResultsScreen[m, n][o].Width = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Width - attemptResultsScreen[m][n].Width) + attemptResultsScreen[m][n].Width;
                        gameTransitionOutFromResultsScreen[m, n][o].Height = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Height - attemptResultsScreen[m][n].Height) + attemptResultsScreen[m][n].Height;
                        gameTransitionIntoFinalResultsScreen[m, n][o].X = (int)UsefulStuff.transition(0, 75, o, true, true, finalResultsScreen[m][n].X - nextScreen[m][n].X) + nextScreen[m][n].X;
                        gameTransitionIntoFinalResultsScreen[m, n][o].Y = (int)UsefulStuff.transition(0, 75, o, true, true, finalResultsScreen[m][n].Y - nextScreen[m][n].Y) + nextScreen[m][n].Y;
                        gameTransitionIntoFinalResultsScreen[m, n][o].Width = (int)UsefulStuff.transition(0, 75, o, true, true, finalResultsScreen[m][n].Width - nextScreen[m][n].Width) + nextScreen[m][n].Width;
                        gameTransitionIntoFinalResultsScreen[m, n][o].Height = (int)UsefulStuff.transition(0, 75, o, true, true, finalResultsScreen[m][n].Height - nextScreen[m][n].Height) + nextScreen[m][n].Height;
                        gameTransitionOutFromFinalResultsScreen[m, n][o].X = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].X - finalResultsScreen[m][n].X) + finalResultsScreen[m][n].X;
                        gameTransitionOutFromFinalResultsScreen[m, n][o].Y = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Y - finalResultsScreen[m][n].Y) + finalResultsScreen[m][n].Y;
                        gameTransitionOutFromFinalResultsScreen[m, n][o].Width = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Width - finalResultsScreen[m][n].Width) + finalResultsScreen[m][n].Width;
                        gameTransitionOutFromFinalResultsScreen[m, n][o].Height = (int)UsefulStuff.transition(0, 75, o, true, true, lastScreen[m][n].Height - finalResultsScreen[m][n].Height) + finalResultsScreen[m][n].Height;
                    }
                }
            }
            #endregion
            Game1.loadProgress = 0.9141f;

            #region Load up the miscellaneous media
            gameMusic = game.Content.Load<Song>("audio\\game");
            bounceSound = game.Content.Load<SoundEffect>("audio\\bounce");
            collectSound = game.Content.Load<SoundEffect>("audio\\collect");
            generateSound = game.Content.Load<SoundEffect>("audio\\generate");
            pushSound = game.Content.Load<SoundEffect>("audio\\push");
            fastForwardImage = game.Content.Load<Texture2D>("images\\fastforward");
            failImage = game.Content.Load<Texture2D>("images\\fail");
            #endregion
            Game1.loadProgress = 0.9349f;

            #region Give all the pause menus a continue, return to title screen and return to Dashboard option.
            for (int a = 0; a < maxPlayers; a++)
            {
                MenuEngine.addMenu(pauseMenuTitles[a], 0.75f, a, "Continue", "");
                MenuEngine.addMenuItem(pauseMenuTitles[a], "Continue", "Continue with the current game.", "", new MenuEngine.MenuItemSelected(unpause), null, null, false, false);
                MenuEngine.addMenuItem(pauseMenuTitles[a], "Return to Title Screen", "Quit the game and return to the title screen.", "", new MenuEngine.MenuItemSelected(confirmReturnToTitleScreen), null, null, true, false);
                MenuEngine.addMenuItem(pauseMenuTitles[a], "Return to XBox 360 Dashboard", "Quit the game and return to the XBox 360 Dashboard.", "", new MenuEngine.MenuItemSelected(confirmQuitGame), null, null, true, false);
            }
            #endregion
            // Shows the disconnect message that the checks in Update switch on.
            Game1.addComponent(game, new ControllerDisconnect(game, "CONTROLLER DISCONNECTED", 1, 1000640, 1000250, Color.Tomato));
            Game1.loadProgress = 0.9358f;
        }

        // Update method, called once per frame
        public override void Update(GameTime gameTime)
        {
            // Ignore this method if the game is inactive or we're fading out, just update the components and quit.
            if (Game1.gameState != Game1.GameState.InGame || EndSequence.isActive())
            {
                base.Update(gameTime);
                return;
            }

            #region Fade out the current puzzle, return to the title screen and save if the game is over
            // fadeOut has two counting ranges. 1 to 60 is the normal end or quit. 1000001 to
            // 1000060 is the multiplayer end. Taking the value modulo 1000000 gives the same frame
            // count (1 to 59) for both, so one media fade serves both.
            if (fadeOut > 0 && fadeOut < 1000060)
            {
                // Note that the following trick is only possible because IMiniGame and GameControl are based around integers rather than longs.  If these were longs
                // it would take a really, really long time (long, that is) to reach an integer bigger than a million - and would probably cause the game to crash!
                UsefulStuff.fadeMediaPlayer(0, 30, fadeOut % 1000000, true);
                // The music is faded out by frame 30, so it is stopped at that point.
                if (fadeOut % 1000000 == 30) { MediaPlayer.Stop(); }
                fadeOut++;
                // Frame 60 of the normal range saves and then leaves, either to the end sequence
                // or to the title screen. The offset range never equals 60, so it takes the other
                // branch instead.
                if (fadeOut == 60)
                {
                    // Save at the end of the puzzle
                    TitleScreen.storage.save(TitleScreen.storageFileIndex);
                    if (gameType == MiniGame.GameType.RockHard && allGamesPassed && !returningToTitleScreen) { EndSequence.activate(); }
                    else { TitleScreen.returnToTitleScreen(TitleScreen.ShowTitleScreenFrom.MainMenu, true); }
                }
                else if (fadeOut == 1000060)
                {
                    // Stop and deactivate all games
                    for (int a = 0; a < totalMinigameInstances; a++)
                    {
                        for (int b = 0; b < maxPlayers; b++)
                        {
                            miniGames[a, b].deactivate();
                            miniGames[a, b].deactivateDrawing();
                        }
                    }
                    // If a game's just come to an end, save again (to unlock the 'Starting time' trophies, etc) and reset the results screen if in win sequence.
                    TitleScreen.storage.save(TitleScreen.storageFileIndex);
                    // Also resets the multiplayer results.
                    MultiplayerResults.reset();
                }
                base.Update(gameTime);
                return;
            }
            #endregion

            #region Message check
            // If a message is being shown to ask the user to fix a problem, don't update the actual marathon.
            if (Message.isActive())
            {
                base.Update(gameTime);
                return;
            }
            #endregion

            #region Trial mode check
            // If the trial mode's being used and someone's just completed the first 8 puzzles in the game, ask if the player'd like to buy the game.
            if (Guide.IsTrialMode && currentGameIndex[0] == 9)
            {
                if (game.IsActive)
                {
                    Message.setMessagePlayer("End of Trial", "You have reached the end of the trial mode. Press {a} to return to the main menu or {b} to purchase the full version of the game.", "Main Menu", "Purchase", 0, true, false, new Message.ButtonPress(returnToTitleScreen), new Message.ButtonPress(TitleScreen.purchaseFromController0));
                }
                base.Update(gameTime);
                return;
            }
            #endregion

            #region Pausing and unpausing

            // If the current game's paused, check for controller disconnection so a 'controller disconnected' message can be displayed and ignore the rest of the update method.
            if (paused != -1)
            {
                // While paused, the message flag is worked out again each frame, so reconnecting a
                // controller clears it.
                ControllerDisconnect.showMessage = false;
                for (int a = 0; a < numberOfPlayers; a++)
                {
                    if (!Input.controllerConnected(a))
                    {
                        ControllerDisconnect.showMessage = true;
                        break;
                    }
                }
                // Paused frames still update the components so the menu and messages keep working,
                // but the marathon logic is skipped.
                base.Update(gameTime);
                return;
            }

            // If the game's running, check for somebody pushing Start to pause.
            if (fadeOut == 0)
            {
                // Opening the platform guide pauses the game as player 0, so the game does not run
                // on under the guide.
                if (Guide.IsVisible)
                {
                    pause(0, false);
                }
                else
                {
                    for (int a = 0; a < numberOfPlayers; a++)
                    {
                        if (Input.stateStart(true, a) || Input.stateBack(true, a))
                        {
                            // Pausing with Back starts the menu on "Return to Title Screen". Start
                            // leaves the default highlight.
                            pause(a, Input.stateBack(true, a));
                            base.Update(gameTime);
                            return;
                        }
                    }
                }
            }

            // Check again anyway for a disconnected controller in case it was disconnected between the Update method starting and this point being reached.
            for (int a = 0; a < numberOfPlayers; a++)
            {
                // A controller lost during play pauses the game as that player and shows the
                // disconnect message.
                if (!Input.controllerConnected(a))
                {
                    ControllerDisconnect.showMessage = true;
                    pause(a, false);
                    base.Update(gameTime);
                    return;
                }
            }
            #endregion

            // For multiplayer games, end the whole game when all players have finished their set of 26 puzzle
            if (numberOfPlayers > 1 && allPlayersFinished() && fadeOut == 0)
            {
                // The offset start keeps this end on the deactivate-everything path rather than
                // the return-to-title path. The fadeOut == 0 test stops it restarting every frame.
                fadeOut = 1000001;
                SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 60, false, true);
            }

            #region Updating all of the remaining minigames
            for (int a = 0; a < numberOfPlayers; a++)
            {
                if (currentGameIndex[a] < puzzleOrder[a].Count)
                {
                    // If this player's not currently scrolling the game and the current game's been passed, initiate a scroll.
                    if (currentGameIndex[a] >= 0 && scrollGame[a] == 0)
                    {
                        bool passed = miniGames[puzzleOrder[a][currentGameIndex[a]], a].isPassed();
                        bool failed = miniGames[puzzleOrder[a][currentGameIndex[a]], a].isFailed();
                        // Results are recorded only for real puzzles (instances 0 to 25). The
                        // pre-attempt and results screens also report passed or failed only to
                        // move the player on.
                        if (puzzleOrder[a][currentGameIndex[a]] < attemptResultsMiniGameInstance)
                        {
                            if (passed)
                            {
                                // attemptNumber 0, 1 and 2 map to PassAttempt1, 2 and 3.
                                lastPuzzleResult[a] = (attemptNumber[a] == 0 ? PuzzleResult.PassAttempt1 : (attemptNumber[a] == 1 ? PuzzleResult.PassAttempt2 : PuzzleResult.PassAttempt3));
                                puzzleResults[puzzleOrder[a][currentGameIndex[a]], a] = lastPuzzleResult[a];
                            }
                            else if (failed)
                            {
                                lastPuzzleResult[a] = PuzzleResult.Fail;
                                puzzleResults[puzzleOrder[a][currentGameIndex[a]], a] = PuzzleResult.Fail;
                                // A failed puzzle is queued again only while attempts remain
                                // (attemptNumber 0 or 1). It lands after the attempt results
                                // screen already at the end of the list, so it is played in the
                                // next attempt. On the third attempt a fail stays final.
                                if (attemptNumber[a] < 2) { puzzleOrder[a].Add(puzzleOrder[a][currentGameIndex[a]]); }
                            }
                        }
                        if (passed || failed) { startScrollingGame(a); }
                    }

                    // If this player's currently scrolling the game, update this.
                    if (scrollGame[a] > 0)
                    {
                        // Only frames 76 to 149 move the playing areas. The lookup index
                        // scrollGame - 75 therefore runs 1 to 74, within the 75-entry arrays built
                        // in the constructor.
                        if (scrollGame[a] > 75)
                        {
                            // We have to update playing areas here too
                            if (currentGameIndex[a] >= 0 && currentGameIndex[a] < puzzleOrder[a].Count)
                            {
                                if (puzzleOrder[a][currentGameIndex[a]] == finalResultsMiniGameInstance) { miniGames[puzzleOrder[a][currentGameIndex[a]], a].setPlayingArea(gameTransitionOutFromFinalResultsScreen[numberOfPlayers - 1, a][scrollGame[a] - 75]); }
                                else if (puzzleOrder[a][currentGameIndex[a]] == attemptResultsMiniGameInstance) { miniGames[puzzleOrder[a][currentGameIndex[a]], a].setPlayingArea(gameTransitionOutFromResultsScreen[numberOfPlayers - 1, a][scrollGame[a] - 75]); }
                                else { miniGames[puzzleOrder[a][currentGameIndex[a]], a].setPlayingArea(gameTransitionOut[numberOfPlayers - 1, a][scrollGame[a] - 75]); }
                            }
                            if (currentGameIndex[a] + 1 < puzzleOrder[a].Count)
                            {
                                if (puzzleOrder[a][currentGameIndex[a] + 1] == finalResultsMiniGameInstance) { miniGames[puzzleOrder[a][currentGameIndex[a] + 1], a].setPlayingArea(gameTransitionIntoFinalResultsScreen[numberOfPlayers - 1, a][scrollGame[a] - 75]); }
                                else if (puzzleOrder[a][currentGameIndex[a] + 1] == attemptResultsMiniGameInstance) { miniGames[puzzleOrder[a][currentGameIndex[a] + 1], a].setPlayingArea(gameTransitionIntoResultsScreen[numberOfPlayers - 1, a][scrollGame[a] - 75]); }
                                else { miniGames[puzzleOrder[a][currentGameIndex[a] + 1], a].setPlayingArea(gameTransitionIn[numberOfPlayers - 1, a][scrollGame[a] - 75]); }
                            }
                        }

                        // Increment this player's scrolling value and if it reaches the end, end this player's scrolling.
                        scrollGame[a]++;
                        if (scrollGame[a] == gameTransitionFrames) { endScrollingGame(a); }
                    }
                }
            }
            #endregion

            #region Playing sound effects
            // Play the sound of the ball bouncing at the correct pitch in the bounce minigame or collecting in the collect (or cross)
            if (playBounceSound > -.5f) { Audio.playSoundEffect(bounceSound, 1f, playBounceSound); }
            if (playCollectSound > -.5f) { Audio.playSoundEffect(collectSound, 1f, playCollectSound); }

            // If one of the games generates a new value to be entered, play this.
            if (playGenerateSound) { Audio.playSoundEffect(generateSound); }

            // If the player's just pushed a box or cross, play this.
            if (playPushSound) { Audio.playSoundEffect(pushSound); }

            // The sound requests are set by the minigames during the frame and cleared here. Each
            // request plays at most once per frame. A value of -1 means no bounce or collect
            // sound; otherwise the value is the pitch.
            playBounceSound = -1f;
            playCollectSound = -1f;
            playGenerateSound = false;
            playPushSound = false;
            #endregion

            // As ever, let the components get updated
            base.Update(gameTime);
        }

        // Draw method, called once per frame
        public override void Draw(GameTime gameTime)
        {
            // Stop everything drawing if the game isn't being drawn (only the 2D pass is all in all these new-gen games!)
            if (Game1.gameState != Game1.GameState.InGame || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            // Also don't bother to draw this stuff when all players have finished the game - there's nothing going on on screen any more
            if (allPlayersFinished() && fadeOut >= 1000060) { base.Draw(gameTime); return; }

            #region Foreach player, draw the results transitions, the other games transitioning and the on-screen text
            for (int a = 0; a < numberOfPlayers; a++)
            {

                #region Drawing this player's minigames
                for (int b = 0; b < totalMinigameInstances; b++)
                {
                    // Note that drawing is only active if the game's still running or a transition's happening
                    if (miniGames[b, a].drawingIsActive()) { miniGames[b, a].drawRenderTarget(UsefulStuff.rotation(75, gameTransitionFrames, scrollGame[a], true, true, 1f), 1f); }
                }
                #endregion

                // Get the current in-game index of this player
                int gameIndex = currentGameIndex[a] + (scrollGame[a] > 112 ? 1 : 0);
                
                #region Drawing the black overlay, front and back borders and PASS/FAIL text

                // When the transition is between games or underway, draw the results transition assuming the current minigame's an actual puzzle and the result isn't incomplete
                if (scrollGame[a] > 0 && lastPuzzleResult[a] != PuzzleResult.Incomplete && gameIndex < puzzleOrder[a].Count && puzzleOrder[a][gameIndex] < attemptResultsMiniGameInstance)
                {
                    // Variables storing the centre of the play area for code neatness later
                    int halfOfMainScreenWidth = (mainScreen[numberOfPlayers - 1][a].X * 2 + mainScreen[numberOfPlayers - 1][a].Width) / 2;
                    int halfOfMainScreenHeight = (mainScreen[numberOfPlayers - 1][a].Y * 2 + mainScreen[numberOfPlayers - 1][a].Height) / 2;

                    // Work out how opaque the black background / front borders / PASS/FAIL texts are
                    float opaqueItems = UsefulStuff.doubleTransition(37, 111, scrollGame[a], false, 3, 0, 1);

                    // Colour this black first
                    Color opaqueItemsColour = Color.Black * opaqueItems;

                    // Work out the desired colour of the front border - it's LimeGreen if passed, Tomato if failed
                    Color frontBorderColour = (lastPuzzleResult[a] == PuzzleResult.PassAttempt1 || lastPuzzleResult[a] == PuzzleResult.PassAttempt2 || lastPuzzleResult[a] == PuzzleResult.PassAttempt3 ? Color.LimeGreen : Color.Tomato) * opaqueItems;

                    // Draw the black background and rows/columns of front and back borders first
                    Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(halfOfMainScreenWidth - 160, halfOfMainScreenHeight - 96), new Rectangle(0, 0, 320, 196), opaqueItemsColour * 0.5f);
                    // 320 pixels at 32-pixel steps gives 11 blocks for the top and bottom rows.
                    for (int bb = halfOfMainScreenWidth - 160; bb <= halfOfMainScreenWidth + 160; bb += 32)
                    {
                        // The top and bottom rows of blocks
                        Game1.spriteBatch.Draw(MiniGame.blocksImage, new Vector2(bb, halfOfMainScreenHeight - 96), MiniGame.noBorderBlockRectangle, frontBorderColour, 0, MiniGame.noBorderImageCentre, opaqueItems * 0.5f, SpriteEffects.None, 0);
                        Game1.spriteBatch.Draw(MiniGame.blocksImage, new Vector2(bb, halfOfMainScreenHeight + 96), MiniGame.noBorderBlockRectangle, frontBorderColour, 0, MiniGame.noBorderImageCentre, opaqueItems * 0.5f, SpriteEffects.None, 0);
                    }
                    // The side columns run only ±64, five blocks. The top and bottom rows already
                    // cover the corners at ±96.
                    for (int bb = halfOfMainScreenHeight - 64; bb <= halfOfMainScreenHeight + 64; bb += 32)
                    {
                        // The left and right columns of blocks
                        Game1.spriteBatch.Draw(MiniGame.blocksImage, new Vector2(halfOfMainScreenWidth - 160, bb), MiniGame.noBorderBlockRectangle, frontBorderColour, 0, MiniGame.noBorderImageCentre, opaqueItems * 0.5f, SpriteEffects.None, 0);
                        Game1.spriteBatch.Draw(MiniGame.blocksImage, new Vector2(halfOfMainScreenWidth + 160, bb), MiniGame.noBorderBlockRectangle, frontBorderColour, 0, MiniGame.noBorderImageCentre, opaqueItems * 0.5f, SpriteEffects.None, 0);
                    }

                    // Draw PASS/FAIL in the middle of the screen
                    Text.drawText(lastPuzzleResult[a] == PuzzleResult.PassAttempt1 || lastPuzzleResult[a] == PuzzleResult.PassAttempt2 || lastPuzzleResult[a] == PuzzleResult.PassAttempt3 ? "PASS" : (miniGames[puzzleOrder[a][gameIndex], a].getWhetherTimeHasRunOut() ? "TIME UP" : "FAIL"), 2, halfOfMainScreenWidth + 1000000, halfOfMainScreenHeight + 1000000, frontBorderColour, opaqueItemsColour, opaqueItems * (lastPuzzleResult[a] == PuzzleResult.PassAttempt1 || lastPuzzleResult[a] == PuzzleResult.PassAttempt2 || lastPuzzleResult[a] == PuzzleResult.PassAttempt3 || !miniGames[puzzleOrder[a][gameIndex], a].getWhetherTimeHasRunOut() ? 1 : 0.7f), 1, SpriteEffects.None);
                }
                #endregion

                #region Drawing the puzzle name, gamer tag and game information
                if (gameIndex > -1 && gameIndex < puzzleOrder[a].Count)
                {
                    // First get the correct opacity
                    float opacity = textScale[numberOfPlayers - 1] - UsefulStuff.doubleTransition(75, gameTransitionFrames, scrollGame[a], false, textScale[numberOfPlayers - 1]);

                    // Draw the puzzle name
                    Text.drawText(minigameNames[puzzleOrder[a][gameIndex]], puzzleOrder[a][gameIndex] == finalResultsMiniGameInstance ? finalResultsGameTitleSize[numberOfPlayers - 1] : gameTitleSize[numberOfPlayers - 1], puzzleOrder[a][gameIndex] < attemptResultsMiniGameInstance ? gameTitleX[numberOfPlayers - 1][a] : (mainScreen[numberOfPlayers - 1][a].X + mainScreen[numberOfPlayers - 1][a].Width / 2) + 1000000, gameTitleY[numberOfPlayers - 1][a], Color.White, Color.Black, opacity, 1, SpriteEffects.None);

                    // Draw the gamer tag if the minigame's not in pre-attempt mode
                    if (puzzleOrder[a][gameIndex] != preAttemptMiniGameInstance)
                    {
                        String playerName = Input.getGamerTagPlayerIndex(a);
                        // The measured width includes the opacity factor. A tag wider than the
                        // limit is scaled down, so a 600-wide tag in a 4-player game draws at 205
                        // / 600, about 0.34.
                        float nameWidth = Text.fonts[smallerTextSize].MeasureString(playerName).X * opacity;
                        float gamerTagScale = nameWidth > maxGamerTagWidth[numberOfPlayers - 1] ? maxGamerTagWidth[numberOfPlayers - 1] / nameWidth : 1;
                        Text.drawText(playerName, smallerTextSize, puzzleOrder[a][gameIndex] < attemptResultsMiniGameInstance ? gameTitleX[numberOfPlayers - 1][a] : (mainScreen[numberOfPlayers - 1][a].X + mainScreen[numberOfPlayers - 1][a].Width / 2) + 1000000, gamerTagY[numberOfPlayers - 1][a], Color.Yellow, Color.Black, opacity * gamerTagScale, 1, SpriteEffects.None);
                    }

                    // In real-game mode (and minigames, not results screens), write the game number, attempt numbers, timers and button guides for skipping
                    if (puzzleOrder[a][gameIndex] < attemptResultsMiniGameInstance)
                    {
                        // Text showing game and attempt numbers
                        Text.drawText("Game", smallerTextSize, smallerTextLeftX[numberOfPlayers - 1][a], smallerTextTopY[numberOfPlayers - 1][a], Color.LimeGreen, Color.Black, opacity, 1, SpriteEffects.None);
                        // The list starts as pre-attempt, 26 puzzles and results, which is 28
                        // entries. Count - 3 gives column 25, shown as "/26". gameIndex - 1 skips
                        // the pre-attempt screen, so gameIndex 1 shows "01/26". Each later
                        // attempt's two extra entries are taken off both indices.
                        Text.drawText(puzzleNumbers[Math.Max(gameIndex - attemptNumber[a] * 2 - 1, 0), puzzleOrder[a].Count - attemptNumber[a] * 2 - 3], smallerTextSize, smallerTextLeftX[numberOfPlayers - 1][a], smallerTextCentreY[numberOfPlayers - 1][a], Color.White, Color.Black, opacity, 1, SpriteEffects.None);
                        Text.drawText(miniGames[puzzleOrder[a][gameIndex], a].getTime(), smallerTextSize, smallerTextLeftX[numberOfPlayers - 1][a], smallerTextBottomY[numberOfPlayers - 1][a], Color.White, Color.Black, opacity, SpriteEffects.None);
                        Text.drawText("Attempt", smallerTextSize, smallerTextRightX[numberOfPlayers - 1][a], smallerTextTopY[numberOfPlayers - 1][a], attemptColours[attemptNumber[a]], Color.Black, opacity, 1, SpriteEffects.None);
                        Text.drawText(attemptStrings[attemptNumber[a]], smallerTextSize, smallerTextRightX[numberOfPlayers-1][a], smallerTextCentreY[numberOfPlayers-1][a], attemptColours[attemptNumber[a]], Color.Black, opacity, 1, SpriteEffects.None);
                        getTotalTime(MiniGame.totalTime[a]);
                        Text.drawText(timeStringBuilder, smallerTextSize, smallerTextRightX[numberOfPlayers-1][a], smallerTextBottomY[numberOfPlayers-1][a], Color.White, Color.Black, opacity, SpriteEffects.None);

                        // Shrink the images a bit when there are lots of players
                        if (numberOfPlayers >= 3) { opacity *= 0.65f; }

                        // Text showing the fast-forward button for skipping puzzles
                        Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(fastForwardX[numberOfPlayers - 1][a] - (opacity * 21), fastForwardAndQuitButtonY[numberOfPlayers - 1][a]), new Rectangle((Input.playerControllers[a] + 1) * 80, 0, 80, 80), Color.White, 0, buttonCentre, opacity * 0.5f, SpriteEffects.None, 0);
                        Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(quitX[numberOfPlayers - 1][a] - (opacity * 21), fastForwardAndQuitButtonY[numberOfPlayers - 1][a]), new Rectangle((Input.playerControllers[a] + 1) * 80, 0, 80, 80), Color.White, 0, buttonCentre, opacity * 0.5f, SpriteEffects.None, 0);
                        Game1.spriteBatch.Draw(Input.buttonAImage, new Vector2(fastForwardX[numberOfPlayers - 1][a] + (opacity * 21), fastForwardAndQuitButtonY[numberOfPlayers - 1][a]), null, Color.White, 0, buttonCentre, opacity * 0.5f, SpriteEffects.None, 0);
                        int fastForwardValue = miniGames[puzzleOrder[a][gameIndex], a].getFastForwardValue();
                        // fastForwardValue runs 0 to 30 here. At 30 this gives 255 - 252 = 3, so
                        // the icon turns from white to fully green as the hold fills.
                        int fastForwardYellowness = 255 - (int)(fastForwardValue * 8.4);
                        Game1.spriteBatch.Draw(fastForwardImage, new Vector2(fastForwardX[numberOfPlayers - 1][a], fastForwardAndQuitIconY[numberOfPlayers - 1][a]), null, new Color(fastForwardYellowness, 255, fastForwardYellowness), 0, fastForwardCentre, opacity + UsefulStuff.transition(0, 30, fastForwardValue, false, false, 1) * UsefulStuff.wave(28, 0.2f, 0), SpriteEffects.None, 0);

                        // Text showing the exit button for skipping games
                        Game1.spriteBatch.Draw(Input.buttonBImage, new Vector2(quitX[numberOfPlayers - 1][a] + (opacity * 21), fastForwardAndQuitButtonY[numberOfPlayers - 1][a]), null, Color.White, 0, buttonCentre, opacity * 0.5f, SpriteEffects.None, 0);
                        Game1.spriteBatch.Draw(failImage, new Vector2(quitX[numberOfPlayers - 1][a], fastForwardAndQuitIconY[numberOfPlayers - 1][a]), null, Color.White, 0, failCentre, opacity + UsefulStuff.doubleTransition(0, 30, miniGames[puzzleOrder[a][gameIndex], a].getImmediateFailValue(), true, .35f), SpriteEffects.None, 0);
                    }
                }
                #endregion
            }
            #endregion
 
            // Call the base method to draw the components and quit
            base.Draw(gameTime);
        }

        // Call this method to start a new game.
        public static void startGame(int numberOfPlayers, MiniGame.GameType gameType, GameOrder gameOrder)
        {
            // Fill the list in with numbers dependant on the game order - first off, if the player wants them all played in order, just arrange each player's list that way. 
            if (gameOrder == GameOrder.Alphabetical)
            {
                for (int a = 0; a < numberOfPlayers; a++)
                {
                    // The lists are reused from the last game, so they must be emptied first.
                    puzzleOrder[a].Clear();
                    for (int b = 0; b < totalMinigames; b++) { puzzleOrder[a].Add(b); }
                }
            }
            else
            {
                // If the player has requested that some or all of the game orders be different, make random orderings appropriately (with 1,000 switches)
                for (int m = 0; m < numberOfPlayers; m++)
                {
                    puzzleOrder[m].Clear();

                    // Real minigame instances (i.e. 0-25) only
                    if (m == 0 || gameOrder == GameOrder.RandomDifferentForEachPlayer)
                    {
                        for (int n = 0; n < totalMinigames; n++) { puzzleOrder[m].Add(n); }
                        // 1000 random swaps of 26 entries. Draws that pick the same slot are
                        // skipped.
                        for (int n = 0; n < 1000; n++)
                        {
                            int firstMinigame = UsefulStuff.random.Next(totalMinigames);
                            int secondMinigame = UsefulStuff.random.Next(totalMinigames);
                            if (firstMinigame != secondMinigame)
                            {
                                int swap = puzzleOrder[m][firstMinigame];
                                puzzleOrder[m][firstMinigame] = puzzleOrder[m][secondMinigame];
                                puzzleOrder[m][secondMinigame] = swap;
                            }
                        }
                    }
                    else
                    {
                        // Same-order mode copies player 0's shuffled list.
                        for (int n = 0; n < totalMinigames; n++) { puzzleOrder[m].Add(puzzleOrder[0][n]); }
                    }
                }
            }
            for (int m = 0; m < numberOfPlayers; m++)
            {
                // Every list starts with the pre-attempt screen and ends with an attempt results
                // screen.
                puzzleOrder[m].Insert(0, preAttemptMiniGameInstance);
                puzzleOrder[m].Add(attemptResultsMiniGameInstance);
            }
            MiniGame.resetAllMinigames();
            // The flag is set only while every instance regenerates for the new game.
            startingGame = true;
            for (int n = 0; n < totalMinigameInstances; n++)
            {
                for (int m = 0; m < numberOfPlayers; m++)
                {
                    miniGames[n, m].regenerate(gameType);
                }
            }
            startingGame = false;
            for (int m = 0; m < numberOfPlayers; m++) { miniGames[puzzleOrder[m][0], m].activateDrawing(); }

            // Put the game into gaming mode and start the first minigames
            Game1.gameState = Game1.GameState.InGame;
            GameControl.numberOfPlayers = numberOfPlayers;
            for (int m = 0; m < numberOfPlayers; m++)
            {
                // -1 makes startScrollingGame start at frame 75, so the first screen slides
                // straight in with no banner.
                currentGameIndex[m] = -1;
                startScrollingGame(m);
                lastPuzzleResult[m] = PuzzleResult.Incomplete;
                attemptNumber[m] = 0;
                playerFinished[m] = false;
            }

            // Clear whether or not each game's been passed and fully reset everything once each
            for (int a = 0; a < totalMinigames; a++)
            {
                for (int b = 0; b < numberOfPlayers; b++)
                {
                    puzzleResults[a, b] = PuzzleResult.Incomplete;
                }
            }
            fadeOut = 0;
            paused = -1;
            GameControl.gameType = gameType;
            playBounceSound = -1;
            playCollectSound = -1;
            playGenerateSound = false;
            playPushSound = false;
            allGamesPassed = false;
            returningToTitleScreen = false;
            Audio.resetVolumes();
            Audio.playSong(gameMusic, true);

            if (gameType == MiniGame.GameType.Demo) { Input.setPresence(GamerPresenceMode.DifficultyEasy); }
            else if (gameType == MiniGame.GameType.Tricky) { Input.setPresence(GamerPresenceMode.DifficultyMedium); }
            else if (gameType == MiniGame.GameType.Devious) { Input.setPresence(GamerPresenceMode.DifficultyHard); }
            else if (gameType == MiniGame.GameType.RockHard) { Input.setPresence(GamerPresenceMode.DifficultyExtreme); }
            SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 60, true, true);
            // Collects after the bulk regeneration, before play begins.
            GC.Collect();
            if (Guide.IsTrialMode) { Message.setMessagePlayer("Trial Mode", "In trial mode, you will only be able to play the first 8 puzzles in alphabetical order. To purchase the game and play all 26, press {b}.", "OK", "Purchase", 0, true, false, null, new Message.ButtonPress(TitleScreen.purchaseFromController0)); }
        }

        // Call this method to start the scrolling transition between games for a given player.
        private static void startScrollingGame(int playerIndex)
        {
            // The starting frame sets how much of the 150-frame transition runs. It starts at 75
            // before the first game and after any non-puzzle screen, so only the slide half plays.
            // It starts at 37 after an immediate fail or a timeout, which cuts the PASS/FAIL
            // banner short. Otherwise it starts at 1, for the full banner and then the slide.
            scrollGame[playerIndex] = currentGameIndex[playerIndex] < 0 ? 75 : (puzzleOrder[playerIndex][currentGameIndex[playerIndex]] >= attemptResultsMiniGameInstance ? 75 : (miniGames[puzzleOrder[playerIndex][currentGameIndex[playerIndex]], playerIndex].getImmediateFailValue() > 0 || miniGames[puzzleOrder[playerIndex][currentGameIndex[playerIndex]], playerIndex].getWhetherTimeHasRunOut() ? 37 : 1));
            if (currentGameIndex[playerIndex] >= 0)
            {
                // Stop the current game
                miniGames[puzzleOrder[playerIndex][currentGameIndex[playerIndex]], playerIndex].deactivate();
            }

            // Start the next one moving and activate drawing
            if (currentGameIndex[playerIndex] + 1 < puzzleOrder[playerIndex].Count)
            {
                miniGames[puzzleOrder[playerIndex][currentGameIndex[playerIndex] + 1], playerIndex].activateDrawing();
                miniGames[puzzleOrder[playerIndex][currentGameIndex[playerIndex] + 1], playerIndex].setPlayingArea(nextScreen[numberOfPlayers - 1][playerIndex]);
            }
        }

        // Call this method to end the scrolling transition between games for a given player.
        private static void endScrollingGame(int playerIndex)
        {
            // End scrolling and increment the Marathon
            scrollGame[playerIndex] = 0;
            // Moving on can step past the end of the list. The checks below handle that case.
            currentGameIndex[playerIndex]++;
            
            // If the player just started (or finished the last) attempt results mini-game, update the minigame appropriately.
            if (currentGameIndex[playerIndex] < puzzleOrder[playerIndex].Count && puzzleOrder[playerIndex][currentGameIndex[playerIndex]] >= attemptResultsMiniGameInstance) { sortOutNonPuzzleMiniGame(playerIndex, puzzleOrder[playerIndex][currentGameIndex[playerIndex]]); }

            // The screen that just slid out stops drawing. Index 0 has no previous screen.
            if (currentGameIndex[playerIndex] - 1 >= 0)
            {
                // Stop drawing the last minigame too.
                miniGames[puzzleOrder[playerIndex][currentGameIndex[playerIndex] - 1], playerIndex].deactivateDrawing();
            }

            // If the player just completed the very last game, stop and finish
            if (currentGameIndex[playerIndex] >= puzzleOrder[playerIndex].Count)
            {
                // This player ran out of screens, so the normal fade starts.
                fadeOut = 1;
                SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 60, false, true);
            }
            else
            {
                // Start this minigame off
                miniGames[puzzleOrder[playerIndex][currentGameIndex[playerIndex]], playerIndex].activate();
            }
        }

        // Call this method to get the total time taken for the current set of puzzles.  The actual field's public static because it needs to be used outside this class.
        public static void getTotalTime(int time)
        {
            #region Minutes:Seconds.Hundredths (the time is counted in 1/60ths of a second)

            // First work out the string we need to display, this is made up of the number of minutes, the number of seconds and the number of hundredths of a second
            timeStringBuilder.Length = 0;
            // time counts sixtieths of a second. The fields shown are whole minutes, then seconds
            // within the minute, then hundredths. For example, 3725 gives 3725/3600 = 1, then 62 %
            // 60 = 2, then 5 * 10 / 6 = 8, shown as "1:02.08". The local named minutes holds the
            // seconds field.
            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, time / 3600);
            timeStringBuilder.Append(':');
            int minutes = ((time / 60) % 60);
            if (minutes < 10) { timeStringBuilder.Append('0'); }
            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, minutes);
            timeStringBuilder.Append('.');
            // (time % 60) * 10 / 6 turns sixtieths (0 to 59) into hundredths (0 to 98).
            int seconds = (time % 60) * 10 / 6;
            if (seconds < 10) { timeStringBuilder.Append('0'); }
            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, seconds);
            #endregion
        }

        // Call this method to regenerate or activate a non-puzzle miniGame once it's just begun.
        private static void sortOutNonPuzzleMiniGame(int playerIndex, int puzzleIndex)
        {
            // first re-generate the new miniGame - it makes more sense to generate the entire results screen again for multiplayer games since they might have
            // completed the screen in the time the other player took to return.
            miniGames[puzzleIndex, playerIndex].regenerate(gameType);
            
            // Now if it's an attempt results screen or the final results one, the puzzle order might need changing at all
            if (puzzleIndex >= attemptResultsMiniGameInstance)
            {
                // If the end of an attempt's just been reached, 
                if (puzzleIndex == attemptResultsMiniGameInstance)
                {
                    // Incompleid the failed puzzles in the marathon and re-add them on the end of the queue, as well as adding the locked-out attempt results and the final results minigame
                    attemptNumber[playerIndex]++;
                    bool failed = false;
                    if (attemptNumber[playerIndex] < 3)
                    {
                        for (int a = 0; a < totalMinigames; a++)
                        {
                            if (puzzleResults[a, playerIndex] == PuzzleResult.Fail)
                            {
                                failed = true;
                                // Failed puzzles go back to Incomplete and are regenerated, so the
                                // copies appended to the order during the attempt start fresh.
                                puzzleResults[a, playerIndex] = PuzzleResult.Incomplete;
                                miniGames[a, playerIndex].regenerate(gameType);
                            }
                        }
                    }
                    if (failed)
                    {
                        // The pre-attempt screen goes straight after the current results screen. A
                        // new results screen is added after the re-queued puzzles. Each extra
                        // attempt therefore adds two entries to the list.
                        puzzleOrder[playerIndex].Insert(currentGameIndex[playerIndex] + 1, preAttemptMiniGameInstance);
                        puzzleOrder[playerIndex].Add(attemptResultsMiniGameInstance);
                    }
                    else puzzleOrder[playerIndex].Add(finalResultsMiniGameInstance);
                }
            }
        }

        // Call this method to check whether all players' final results screens have been reached.
        public static bool allPlayersFinished()
        {
            // Return false if at least one player isn't finished
            bool everyoneIsFinished = true;
            // With zero players the result is true.
            for (int a = 0; a < numberOfPlayers; a++) { everyoneIsFinished &= playerFinished[a]; }
            return everyoneIsFinished;
        }

        // Resets the minigames ready for play in demo mode once returning to the title screen.
        public static void resetMinigamesInDemoMode()
        {
            // Reset the number of random movements for all the minigames
            MiniGame.resetAllMinigames();

            // Create a new game in demo mode controlled by the player who logged into demo mode
            for (int a = 0; a < totalMinigameInstances; a++)
            {
                for (int b = 0; b < maxPlayers; b++)
                {
                    // Only player 0's puzzles are regenerated as a demo. Every other instance is
                    // shut down.
                    if (b == 0)
                    {
                        if (a < attemptResultsMiniGameInstance) { miniGames[a, 0].regenerate(MiniGame.GameType.Demo); }
                        else { miniGames[a, 0].deactivate(); miniGames[a, 0].deactivateDrawing(); }
                        miniGames[a, 0].setPlayingArea(mainScreen[0][0]);
                    }
                    else
                    {
                        miniGames[a, b].deactivate();
                        miniGames[a, b].deactivateDrawing();
                    }
                }
            }
            GC.Collect();
        }

        // These methods pause, unpause and stop the current game while pausing and unpausing the current game.
        private static void pause(int playerIndex, bool highlightBackToTitleScreen)
        {
            paused = playerIndex;
            MenuEngine.resetMenu(pauseMenuTitles[playerIndex], highlightBackToTitleScreen ? "Return to Title Screen" : "", false);
            MediaPlayer.Pause();
            Input.setPresence(GamerPresenceMode.Paused);
            Audio.playSoundEffect(TitleScreen.menuSelectSound);
            // This is recorded so unpause knows whether to resume the paused song or start the
            // game music again.
            gameHadControlOfMediaPlayerOnPause = MediaPlayer.GameHasControl;
        }
        private static void unpause()
        {
            paused = -1;
            // If the media player was not under the game's control when paused, the game song is
            // started again instead of resumed.
            if (gameHadControlOfMediaPlayerOnPause) { MediaPlayer.Resume(); }
            else { Audio.playSong(gameMusic, true);}
            if (gameType == MiniGame.GameType.Demo) { Input.setPresence(GamerPresenceMode.DifficultyEasy); }
            else if (gameType == MiniGame.GameType.Tricky) { Input.setPresence(GamerPresenceMode.DifficultyMedium); }
            else if (gameType == MiniGame.GameType.Devious) { Input.setPresence(GamerPresenceMode.DifficultyHard); }
            else if (gameType == MiniGame.GameType.RockHard) { Input.setPresence(GamerPresenceMode.DifficultyExtreme); }
        }

        // These methods return to the title screen and quit the game

        
        private static void returnToTitleScreen()
        {
            fadeOut = 1;
            SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 60, false, true);
            // This flag stops a completed RockHard run from going into the end sequence when the
            // player quits.
            returningToTitleScreen = true;

            // Closes the pause menu.
            MenuEngine.leaveMenu(null);
        }
        private static void quitGame() { game.Exit(); }

        // These methods draw a message to confirm having to return to the title screen or quitting the game.
        private static void confirmReturnToTitleScreen() { Message.setMessagePlayer("Return to Title Screen", "Are you sure you want to return to the title screen?", "Yes", "No", paused, true, true, new Message.ButtonPress(returnToTitleScreen), null); }
        /// <summary>
        /// The message goes to the player who paused.
        /// </summary>
        private static void confirmQuitGame() { Message.setMessagePlayer("Quit Game", "Are you sure you want to return to the Xbox 360 dashboard?", "Yes", "No", paused, false, true, new Message.ButtonPress(quitGame), null); }
    }
}
