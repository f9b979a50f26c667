/*
 * Builds and shows the multiplayer results table: for each minigame, which attempt each player
 * passed on, their time and their points, plus an OVERALL row and the final standings with gamer
 * tags and pictures. All state is static. reset computes every string, width, winner flag and
 * point total, renders each gamer picture into its render target, starts the results song and sets
 * frame to 1, which is what activates the screen. While frame is 0, Update and Draw only call the
 * base. Update counts frame up to 294, and Draw uses frame to fade each cell in on its own
 * staggered window.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon {
    public class MultiplayerResults : DrawableGameComponent {

        /// <summary>
        /// This and the other per-count tables are indexed by numberOfPlayers - 1, so only player
        /// counts 1 to 4 fit.
        /// </summary>
        private static readonly int[] columnX = new int[] { 0, 308, 261, 261 };

        /// <summary>
        /// Measured once when the class's static fields are initialised, so Text.fonts must be
        /// loaded by then; scaled by 0.85 like the other widths here.
        /// </summary>
        private static readonly int failWidth = (int)(Text.fonts[0].MeasureString("FAIL").X * 0.85f);
        private static readonly int overallWidth = (int)(Text.fonts[0].MeasureString("OVERALL").X * 0.85f);

        private static readonly Vector2 gamerPictureCentre = new Vector2(32);
        public static readonly Vector2 buttonCentre = new Vector2(40);

        private static readonly Color[] positionColours = new Color[] { new Color(239, 241, 26), new Color(208, 208, 208), new Color(206, 103, 41), Color.White };

        /// <summary>
        /// Entries 4 to 7 are the tied forms, chosen by adding 4 when finishingPositionsEqual is
        /// set.
        /// </summary>
        private static readonly string[] positionStrings = new string[] { "1st", "2nd", "3rd", "4th", "1st=", "2nd=", "3rd=", "4th=" };

        private const int row1Y = 145;
        private const int rowYGap = 19;
        private static readonly int[] firstToFourthTop = new int[] { 0, 195, 121, 77 };

        private static readonly int[] maxGamerTagWidth = new int[] { 0, 324, 249, 228 };

        /// <summary>
        /// 0 means idle; reset sets it to 1, Update advances it to 294 and holds there, and a
        /// button press then runs it from 295 to 354, when the screen closes.
        /// </summary>
        private static int frame = 0;

        /// <summary>
        /// Indexed [minigame, player] over the 26 minigames; the points arrays have a 27th row for
        /// the overall attempt bonus.
        /// </summary>
        private static bool[,] attemptWinner = new bool[26, 4];
        private static bool[,] timeWinner = new bool[26, 4];

        private static int[,] points = new int[27, 4];
        private static string[,] pointsStrings = new string[27, 4];

        private static int[] totalPoints = new int[4];

        private static string[,] timeStrings = new string[26, 4];
        private static int[,] timeStringWidths = new int[26, 4];

        private static int[] overallAttemptNumbers = new int[4];
        private static bool[] overallAttemptWinner = new bool[4];
        private static string[] overallAttemptTime = new string[4];
        private static int[] overallAttemptTimeWidths = new int[4];

        private static string[] totalPointsStrings = new string[4];

        private static int[] finishingPositions = new int[4];
        private static bool[] finishingPositionsEqual = new bool[4];

        private static float[] overallAttemptScale = new float[4];

        private static string[] gamerTags = new string[4];
        private static float[] gamerTagScale = new float[4];

        /// <summary>
        /// One 64 by 64 target per possible player, holding a copy of that player's gamer picture
        /// drawn in reset.
        /// </summary>
        private static RenderTarget2D[] gamerPicture = new RenderTarget2D[4];

        /// <summary>
        /// Kept statically so the static reset can reach the graphics device, which means an
        /// instance must be constructed before reset is called.
        /// </summary>
        private static Game game;

        public MultiplayerResults(Game game)
            : base(game) {
            MultiplayerResults.game = game;
            for (int i = 0; i < 4; i++) {
                gamerPicture[i] = new RenderTarget2D(game.GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth16);
            }
        }

        public override void Update(GameTime gameTime) {
            if (frame == 0) {
                base.Update(gameTime);
                return;
            }

            // Frame 354 is 60 frames after the exit press started a pixelate effect given 60 as
            // its length, so the screen leaves once that has run.
            if (frame == 294 + 60) {
                frame = 0;
                if (GameControl.gameType == MiniGame.GameType.RockHard && GameControl.allGamesPassed) {
                    EndSequence.activate();
                }
                else {
                    TitleScreen.returnToTitleScreen(TitleScreen.ShowTitleScreenFrom.MainMenu, true);
                }
                base.Update(gameTime);
                return;
            }

            // Holds at 294 until a press. The increment comes before the input check, so a press
            // on the update where frame reaches 294 starts the exit at once rather than just
            // skipping ahead.
            if (frame != 294) {
                frame++;
            }

            // Only input for index 0 is read. Before 294 a press jumps to the fully shown table;
            // at 294 it starts the exit.
            if (Input.stateA(true, 0) || Input.stateStart(true, 0)) {
                if (frame < 294) {
                    frame = 294;
                    Audio.playSoundEffect(TitleScreen.menuSelectSound);
                }
                else if (frame == 294) {
                    SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 60, false, true);
                    frame = 295;
                    Audio.playSoundEffect(TitleScreen.menuSelectSound);
                }
            }

            // Over frames 295 to 324 the music fades out, and it is stopped on the last of them.
            if (frame > 294 && frame <= 294 + 30) {
                UsefulStuff.fadeMediaPlayer(294, 294 + 30, frame, true);

                if (frame == 294 + 30) {
                    MediaPlayer.Stop();
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            if (frame == 0 || Game1.drawPass != Game1.DrawPasses._2DPass) {
                base.Draw(gameTime);
                return;
            }

            int x = 0, y, i, j;

            // Rows 0 to 25 are the minigames and row 26 is OVERALL; x walks rightward across the
            // row's columns, with steps that depend on the player count.
            for (j = 0; j < 27; j++) {
                x = columnX[GameControl.numberOfPlayers - 1];
                y = row1Y + j * rowYGap + 1000000;

                // Each row fades in over a four-frame window starting at frame 60 plus the row
                // index, so rows appear one after another.
                float trans = UsefulStuff.transition(j + 60, j + 64, frame, false, false, 0.85f);

                Text.drawText(j == 26 ? "OVERALL" : GameControl.minigameNames[j], 0, x - (j == 26 ? overallWidth : (int)(_AttemptResults.minigameNameWidth[0, 0][j] * 1530)), y, (j == 26 ? Color.Yellow : Color.White) * trans, Color.Black * trans, trans);

                x += GameControl.numberOfPlayers == 4 ? 8 : 69;

                // Row 0 also draws the column heading and a small gamer picture above each
                // player's column.
                if (j == 0) {
                    trans = UsefulStuff.transition(60 + 6, 60 + 10, frame, false, false, 0.85f);

                    Text.drawText("ATTEMPT", 0, x + (GameControl.numberOfPlayers == 4 ? 46 + 1000000 : GameControl.numberOfPlayers == 3 ? 31 + 1000000 : 13 + 1000000), y - 57, Color.White * trans, Color.Black * trans, trans);

                    for (i = 0; i < GameControl.numberOfPlayers; i++) {
                        trans = UsefulStuff.transition(60 + 6 + i * 10, 60 + 10 + i * 10, frame, false, false, 0.85f);

                        Game1.spriteBatch.Draw(gamerPicture[i], new Vector2(x + i * 34 - 4, y - 28 - 1000000), null, Color.White * trans, 0f, gamerPictureCentre, trans * 0.6f, SpriteEffects.None, 0);
                    }
                }

                x -= GameControl.numberOfPlayers == 2 ? 7 : GameControl.numberOfPlayers == 3 ? 5 : -2;

                for (i = 0; i < GameControl.numberOfPlayers; i++) {
                    // Each player's cell is delayed a further 10 frames per player index on top of
                    // the row delay.
                    trans = UsefulStuff.transition(j + 60 + 10 + i * 10, j + 60 + 14 + i * 10, frame, false, false, 0.85f);

                    if (j == 26) {
                        // The digit is shifted 4 left for 1 and 4 right for the dash, and green
                        // marks every player who shared the row's winning attempt.
                        Text.drawText(overallAttemptNumbers[i] == 1 ? "1" : overallAttemptNumbers[i] == 2 ? "2" : overallAttemptNumbers[i] == 3 ? "3" : "-", 0, x - (overallAttemptNumbers[i] == 1 ? 4 : (overallAttemptNumbers[i] != 1 && overallAttemptNumbers[i] != 2 && overallAttemptNumbers[i] != 3) ? -4 : 0), y, (overallAttemptWinner[i] ? Color.LimeGreen : Color.Tomato) * trans, Color.Black, trans);
                    }
                    else {
                        Text.drawText(GameControl.puzzleResults[j, i] == GameControl.PuzzleResult.PassAttempt1 ? "1" : GameControl.puzzleResults[j, i] == GameControl.PuzzleResult.PassAttempt2 ? "2" : GameControl.puzzleResults[j, i] == GameControl.PuzzleResult.PassAttempt3 ? "3" : "-", 0, x - (GameControl.puzzleResults[j, i] == GameControl.PuzzleResult.PassAttempt1 ? 4 : (GameControl.puzzleResults[j, i] != GameControl.PuzzleResult.PassAttempt1 && GameControl.puzzleResults[j, i] != GameControl.PuzzleResult.PassAttempt2 && GameControl.puzzleResults[j, i] != GameControl.PuzzleResult.PassAttempt3) ? -4 : 0), y, (attemptWinner[j, i] ? Color.LimeGreen : Color.Tomato) * trans, Color.Black, trans);
                    }

                    x += 25;
                }

                x += GameControl.numberOfPlayers == 4 ? 102 : 156;

                if (j == 0) {
                    trans = UsefulStuff.transition(60 + 46, 60 + 50, frame, false, false, 0.85f);

                    Text.drawText("TIMES", 0, x + (GameControl.numberOfPlayers == 4 ? 115 + 1000000 : GameControl.numberOfPlayers == 3 ? 67 + 1000000 : 14 + 1000000), y - 57, Color.White * trans, Color.Black * trans, trans);

                    for (i = 0; i < GameControl.numberOfPlayers; i++) {
                        trans = UsefulStuff.transition(60 + 46 + i * 10, 60 + 50 + i * 10, frame, false, false, 0.85f);

                        Game1.spriteBatch.Draw(gamerPicture[i], new Vector2(x + i * 100 - 36, y - 28 - 1000000), null, Color.White * trans, 0f, gamerPictureCentre, trans * 0.6f, SpriteEffects.None, 0);
                    }
                }

                for (i = 0; i < GameControl.numberOfPlayers; i++) {
                    trans = UsefulStuff.transition(j + 60 + 50 + i * 10, j + 60 + 54 + i * 10, frame, false, false, 0.85f);

                    if (j == 26) {
                        Text.drawText(overallAttemptTime[i], 0, x - overallAttemptTimeWidths[i], y, Color.White * trans, Color.Black, trans * overallAttemptScale[i]);
                    }
                    else if (GameControl.puzzleResults[j, i] != GameControl.PuzzleResult.Fail && GameControl.puzzleResults[j, i] != GameControl.PuzzleResult.Incomplete) {
                        Text.drawText(timeStrings[j, i], 0, x - timeStringWidths[j, i], y, (timeWinner[j, i] ? Color.LimeGreen : Color.Tomato) * trans, Color.Black, trans);
                    }
                    else {
                        Text.drawText("FAIL", 0, x - failWidth, y, Color.Tomato * trans, Color.Black, trans);
                    }

                    x += 100;
                }

                x -= GameControl.numberOfPlayers == 4 ? 66 : 36;

                if (j == 0) {
                    trans = UsefulStuff.transition(60 + 86, 60 + 90, frame, false, false, 0.85f);

                    Text.drawText("POINTS", 0, x + (GameControl.numberOfPlayers == 4 ? 45 + 1000000 : GameControl.numberOfPlayers == 3 ? 28 + 1000000 : 11 + 1000000), y - 57, Color.White * trans, Color.Black * trans, trans);

                    for (i = 0; i < GameControl.numberOfPlayers; i++) {
                        trans = UsefulStuff.transition(60 + 86 + i * 10, 60 + 90 + i * 10, frame, false, false, 0.85f);

                        Game1.spriteBatch.Draw(gamerPicture[i], new Vector2(x + i * 34 - 7, y - 28 - 1000000), null, Color.White * trans, 0f, gamerPictureCentre, trans * 0.6f, SpriteEffects.None, 0);
                    }
                }

                x -= 6;

                for (i = 0; i < GameControl.numberOfPlayers; i++) {
                    trans = UsefulStuff.transition(j + 60 + 90 + i * 10, j + 60 + 94 + i * 10, frame, false, false, 0.85f);

                    Text.drawText(pointsStrings[j, i], 0, x + 1000000 - (points[j, i] == 1 || points[j, i] == 10 ? 4 : 0), y, Color.White * trans, Color.Black, trans);

                    x += 34;
                }
            }

            x += GameControl.numberOfPlayers == 4 ? 98 : (GameControl.numberOfPlayers == 3 ? 109 : 165);
            y = firstToFourthTop[GameControl.numberOfPlayers - 1];

            // The outer loop walks positions and the inner loop walks players, so entries are
            // listed best first and tied players are drawn one after another; y steps down per
            // entry and also delays each entry's fade through y / 10.
            for (int p = 0; p < GameControl.numberOfPlayers; p++) {
                for (int P = 0; P < GameControl.numberOfPlayers; P++) {
                    if (finishingPositions[P] == p) {
                        float trans = UsefulStuff.transition(P + 200 + y / 10, P + 220 + y / 10, frame, false, false, 1f);

                        Color colour = Color.White * trans, colour2 = Color.Black * trans;

                        Text.drawText(positionStrings[finishingPositions[P] + (finishingPositionsEqual[P] ? 4 : 0)], 0, x + 1000000, y + 1000000, positionColours[finishingPositions[P]] * trans, Color.Black * trans, trans);

                        y += 24;

                        Text.drawText(gamerTags[P], 0, x + 1000000, y + 1000000, (positionColours[finishingPositions[P]]) * trans, Color.Black * trans, trans * gamerTagScale[P]);

                        y += 4;

                        Text.drawText(totalPointsStrings[P], 0, x + 1000000, y, colour, colour2, trans);

                        y += 36;

                        Game1.spriteBatch.Draw(gamerPicture[P], new Vector2(x - 1, y + 32), null, colour, 0f, gamerPictureCentre, trans, SpriteEffects.None, 0);

                        y += GameControl.numberOfPlayers == 4 ? 85 : (GameControl.numberOfPlayers == 3 ? 115 : row1Y);
                    }
                }
            }

            // The button prompts fade in over the 30 frames before 294 and stay while the table
            // waits for a press.
            float addTrans = UsefulStuff.transition(294 - 30, 294, frame, false, false, 1f);

            // Picks an 80-pixel cell of the button guide sheet from player 0's controller index
            // plus one.
            Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(1080 + 12, 628), new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), Color.White * addTrans, 0f, buttonCentre, addTrans * 0.5f, SpriteEffects.None, 0f);

            Game1.spriteBatch.Draw(Input.buttonAImage, new Vector2(1120 + 12, 628), null, Color.White * addTrans, 0f, buttonCentre, addTrans * 0.5f, SpriteEffects.None, 0f);

            base.Draw(gameTime);
        }

        public static void reset() {
            int i, j;
            float scale;

            // Only active players are refreshed, so entries beyond numberOfPlayers keep whatever
            // earlier calls left there.
            for (i = 0; i < GameControl.numberOfPlayers; i++) {
                overallAttemptNumbers[i] = 1;
                overallAttemptWinner[i] = false;
                // The total time string is read from GameControl.timeStringBuilder straight after
                // getTotalTime is called with this player's total.
                GameControl.getTotalTime(MiniGame.totalTime[i]);
                overallAttemptTime[i] = GameControl.timeStringBuilder.ToString();
                // Times of 8 or more characters are drawn at 0.8 scale, and the stored width
                // includes that scale so right alignment still holds.
                overallAttemptScale[i] = overallAttemptTime[i].Length >= 8 ? 0.8f : 1f;
                overallAttemptTimeWidths[i] = (int)(Text.fonts[0].MeasureString(overallAttemptTime[i]).X * 0.85f * overallAttemptScale[i]);

                for (j = 0; j < 27; j++) {
                    points[j, i] = 0;
                }
                totalPoints[i] = 0;

                gamerTags[i] = Input.getGamerTagPlayerIndex(i);
                scale = Text.fonts[0].MeasureString(gamerTags[i]).X;
                // Tags at or above the column limit are shrunk to fit, e.g. a 300-pixel tag with
                // four players, whose limit is 228, gets a scale of 228 / 300 = 0.76.
                gamerTagScale[i] = scale < maxGamerTagWidth[GameControl.numberOfPlayers - 1] ? 1f : maxGamerTagWidth[GameControl.numberOfPlayers - 1] / scale;

                // Copies the gamer picture into this player's render target; the device is
                // switched back to the back buffer after the loop, before anything else draws.
                game.GraphicsDevice.SetRenderTarget(gamerPicture[i]);
                Game1.spriteBatch.Begin();
                Game1.spriteBatch.Draw(Input.getGamerPicturePlayerIndex(i), Vector2.Zero, Color.White);
                Game1.spriteBatch.End();
            }
            game.GraphicsDevice.SetRenderTarget(null);

            for (j = 0; j < 26; j++) {
                // This is the best (lowest) result value among the non-Incomplete players. It starts at
                // 3, so if no non-Incomplete result is below 3, players whose result casts to 3 are the
                // ones who score.
                int least = 3;
                for (i = 0; i < GameControl.numberOfPlayers; i++) {
                    if (GameControl.puzzleResults[j, i] != GameControl.PuzzleResult.Incomplete) {

                        if ((int)GameControl.puzzleResults[j, i] < least) {
                            least = (int)GameControl.puzzleResults[j, i];
                        }

                        // Each player's overall attempt number is the highest result value they
                        // got on any non-Incomplete game. It starts at 1.
                        if ((int)GameControl.puzzleResults[j, i] > overallAttemptNumbers[i]) {
                            overallAttemptNumbers[i] = (int)GameControl.puzzleResults[j, i];
                        }
                    }

                    // Time strings are built for every player, including those who failed, though
                    // Draw shows FAIL for them.
                    timeStrings[j, i] = GameControl.miniGames[j, i].getTime().ToString();
                    timeStringWidths[j, i] = (int)(Text.fonts[0].MeasureString(timeStrings[j, i]).X * 0.85f);
                }

                // Every player whose result equals least gets the attempt point, so tied players
                // all score.
                for (i = 0; i < GameControl.numberOfPlayers; i++) {
                    if (GameControl.puzzleResults[j, i] == (GameControl.PuzzleResult)least) {
                        attemptWinner[j, i] = true;
                        points[j, i]++;
                        totalPoints[i]++;
                    }
                    else {
                        attemptWinner[j, i] = false;
                    }
                }

                // Starting one below int.MaxValue means the int.MaxValue given to Fail and
                // Incomplete is never taken, so this ends as the fewest frames among the other
                // players.
                int mostFrames = int.MaxValue - 1;
                for (i = 0; i < GameControl.numberOfPlayers; i++) {
                    // Fail and Incomplete count as int.MaxValue here, so they can't become the fastest
                    // time.
                    int frames = GameControl.puzzleResults[j, i] == GameControl.PuzzleResult.Fail || GameControl.puzzleResults[j, i] == GameControl.PuzzleResult.Incomplete ? int.MaxValue : GameControl.miniGames[j, i].getTimeFrames();
                    if (frames < mostFrames) {
                        mostFrames = GameControl.miniGames[j, i].getTimeFrames();
                    }
                }

                // Every player matching that frame count gets the time point, so equal times all
                // score.
                for (i = 0; i < GameControl.numberOfPlayers; i++) {
                    if (GameControl.miniGames[j, i].getTimeFrames() == mostFrames) {
                        timeWinner[j, i] = true;
                        points[j, i]++;
                        totalPoints[i]++;
                    }
                    else {
                        timeWinner[j, i] = false;
                    }
                }
            }

            // The lowest overall attempt number earns a 10-point bonus, stored in row 26, for
            // every player who shares it.
            int leastOverallAttempts = 3;
            for (i = 0; i < GameControl.numberOfPlayers; i++) {
                if (overallAttemptNumbers[i] < leastOverallAttempts) {
                    leastOverallAttempts = overallAttemptNumbers[i];
                }
            }
            for (i = 0; i < GameControl.numberOfPlayers; i++) {
                if (overallAttemptNumbers[i] == leastOverallAttempts) {
                    overallAttemptWinner[i] = true;
                    points[26, i] += 10;
                    totalPoints[i] += 10;
                }
            }

            for (i = 0; i < GameControl.numberOfPlayers; i++) {
                // Singular only for exactly 1: 1 Point, 0 Points, 12 Points.
                totalPointsStrings[i] = totalPoints[i] + " Point" + (totalPoints[i] == 1 ? "" : "s");

                for (j = 0; j < 27; j++) {
                    pointsStrings[j, i] = points[j, i].ToString();
                }
            }

            // Each player starts at the last position and moves up one for each other player whose
            // total they match or beat, so ties share the better place; totals 5, 5, 3 give
            // positions 0, 0, 2.
            for (i = 0; i < GameControl.numberOfPlayers; i++) {
                finishingPositions[i] = GameControl.numberOfPlayers - 1;
                finishingPositionsEqual[i] = false;

                for (j = 0; j < GameControl.numberOfPlayers; j++) {
                    if (i != j && totalPoints[i] >= totalPoints[j]) {
                        finishingPositions[i]--;
                    }
                }
            }

            // A player is flagged as tied if any other player has the same total, which selects
            // the tied forms of positionStrings.
            for (i = 0; i < GameControl.numberOfPlayers; i++) {
                for (j = 0; j < GameControl.numberOfPlayers; j++) {
                    if (i != j && totalPoints[i] == totalPoints[j]) {
                        finishingPositionsEqual[i] = true;
                        break;
                    }
                }
            }

            Audio.resetVolumes();
            Audio.playSong(_FinalResults.resultsSong, false);
            SpriteBatchEffects.startScreenEffect(SpriteBatchEffects.ScreenEffectType.Pixelate, 45, true, true);
            // Setting frame to 1 comes last because it is what makes Update and Draw start using
            // all the values computed above.
            frame = 1;
        }
    }
}
