/*
 * Draws one player's attempt results screen. Each minigame's name is listed in two columns next to
 * three boxes, with crosses and ticks for earlier attempts and a reveal in the current box. Passed
 * games then fade out while failed ones slide into a vertically centred list per column.
 * regenerate must run once results are in: it reads GameControl.puzzleResults and attemptNumber to
 * set the colours, failed lists and target heights, then rewinds frame to zero. Update and Draw
 * share that frame counter: Update advances it and handles A presses, and Draw keeps counting once
 * the screen is no longer active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace MinigameMarathon
{
    /// <summary>
    /// One instance serves one player; playerIndex selects that player's column of puzzleResults
    /// and attemptNumber throughout.
    /// </summary>
    public class _AttemptResults : MiniGame, IMiniGame
    {
        // common variables
        private static readonly float[] rowYGap = new float[] { (float)74 / 1000, (float)62 / 1000, (float)59 / 1000, (float)59 / 1000 };
        /// <summary>
        /// Name columns centre at a quarter and three quarters of the width; puzzles 0 to 12 use
        /// the first column and the rest the second.
        /// </summary>
        private const float column1X = (float)25 / 100, column2X = (float)75 / 100, row1Y = (float)64 / 1000;
        /// <summary>
        /// Centre of one 80-by-80 button cell, used as the draw origin so button images scale about
        /// their middle.
        /// </summary>
        public static readonly Vector2 buttonCentre = new Vector2(40f);
        /// <summary>
        /// Icons shrink to 0.75 for two players and 0.45 for three or four, and the gaps between
        /// the three boxes shrink to match.
        /// </summary>
        private static readonly float[] iconScale = new float[] { 1f, 0.75f, 0.45f, 0.45f };
        private static readonly float[] iconXGap = new float[] { 40f, 28f, 18f, 18f };
        private static readonly int[] gameNameOffset = new int[] { 0, 14, 20, 20 };
        private static readonly float[] fontSize = new float[] { 1f, 1f, 0.65f, 0.65f };
        /// <summary>
        /// Half each name's measured width as a fraction of its screen width, already scaled by
        /// fontSize; Draw multiplies it by playingArea.Width and subtracts it from the column x.
        /// The first index is the player-count slot and the second the player.
        /// </summary>
        public static float[,][] minigameNameWidth = new float[4, 4][];

        // variables owned by this minigame
        private int frame;
        /// <summary>
        /// Pre colour is LimeGreen for games excluded from the reveal and white otherwise; post
        /// colour is Tomato for Fail and LimeGreen otherwise; Draw fades between them.
        /// </summary>
        private Color[] puzzlePreColours = new Color[GameControl.totalMinigames], puzzlePostColours = new Color[GameControl.totalMinigames];
        /// <summary>
        /// False for games passed on an earlier attempt, which get no size pulse and no icon in the
        /// current box.
        /// </summary>
        private bool[] revealPassOrFail = new bool[GameControl.totalMinigames];
        private static Texture2D tickBoxImage, tickImage, crossImage;
        private static Vector2 tickBoxImageCentre, tickImageCentre, crossImageCentre;
        /// <summary>
        /// Indices of failed puzzles per column in ascending order; a game's position in its list
        /// is its slot in the failed list.
        /// </summary>
        private List<int> leftColumn = new List<int>(), rightColumn = new List<int>();
        /// <summary>
        /// Pixel y of the first slot of each column's failed list.
        /// </summary>
        private int failedGamesTopLeftColumn, failedGamesTopRightColumn;
        /// <summary>
        /// Either flag lets the A press at frame 270 call pass() at once, skipping the slide into
        /// the failed list.
        /// </summary>
        private bool allFailed, allPassed;
        /// <summary>
        /// Static, so the three textures load once for all instances.
        /// </summary>
        private static bool loadedStaticStuff = false;

        /// <summary>
        /// Loads the shared textures on first construction, then recomputes every minigameNameWidth
        /// entry, which each later construction repeats; Text.fonts[0] and
        /// GameControl.attemptResultsScreen must already be set up.
        /// </summary>
        public _AttemptResults(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, true, minigameIndex)
        {
            // load graphics
            if (!loadedStaticStuff)
            {
                tickBoxImage = game.Content.Load<Texture2D>("images\\tickbox");
                tickImage = game.Content.Load<Texture2D>("images\\tick");
                crossImage = game.Content.Load<Texture2D>("images\\cross");
                // Texture centres serve as draw origins, so icons sit centred on their positions
                // and scale about their middle.
                tickBoxImageCentre = new Vector2((float)tickBoxImage.Width / 2, (float)tickBoxImage.Height / 2);
                tickImageCentre = new Vector2((float)tickImage.Width / 2, (float)tickImage.Height / 2);
                crossImageCentre = new Vector2((float)crossImage.Width / 2, (float)crossImage.Height / 2);
                loadedStaticStuff = true;
            }

            // other
            for (int screenSize = 0; screenSize < 4; screenSize++)
            {
                // Only slots whose second index is not above the first are filled, e.g. first
                // index 1 fills slots 1 and then 0.
                for (int numberOfPlayers = screenSize + 1; numberOfPlayers > 0; numberOfPlayers--)
                {
                    minigameNameWidth[screenSize, numberOfPlayers - 1] = new float[GameControl.totalMinigames];
                    // Example: a name measuring 200 pixels on an 800-pixel screen with fontSize
                    // 0.65 stores 200 / 800 / 2 * 0.65 = 0.08125.
                    for (int puzzleIndex = 0; puzzleIndex < GameControl.totalMinigames; puzzleIndex++)
                        minigameNameWidth[screenSize, numberOfPlayers - 1][puzzleIndex] = Text.fonts[0].MeasureString(GameControl.minigameNames[puzzleIndex]).X / GameControl.attemptResultsScreen[screenSize][numberOfPlayers - 1].Width / 2 * MinigameMarathon._AttemptResults.fontSize[screenSize];
                }
            }
        }

        /// <summary>
        /// Advances frame by one per update up to a hold at 270, then to a hold at 360; A presses
        /// jump ahead. Nothing runs while loading, paused, fading, showing instructions or a
        /// message, or inactive.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // ========================================================
            // ALL UPDATE METHODS START WITH A VARIATION OF THIS CODE AND END WITH base.Update(gameTime);
            // ========================================================
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }
            // ========================================================
            // END OF STANDARD BIT
            // ========================================================

            // update frame and also adding keyboard-setting press
            if (frame != 270 && frame != 360) frame++;
            // Trace: A at frame 100 jumps to 270; A at 270 calls pass() or steps to 271 so
            // counting resumes; A at 300 jumps to 360; A at 360 calls pass().
            if (Input.stateA(true, playerIndex))
            {
                Audio.playSoundEffect(TitleScreen.menuSelectSound);
                if (frame < 270) frame = 270;
                else if (frame == 270)
                {
                    // Nothing needs to slide when every game failed or every game passed, and no
                    // further attempt follows the third, so these cases leave directly.
                    if (allFailed || allPassed || GameControl.attemptNumber[playerIndex] == 3) pass(); else frame++;
                }
                else if (frame < 360) frame = 360;
                else pass();
            }

            // ========================================================
            // ALL UPDATE METHODS END WITH base.Update(gameTime);
            // ========================================================
            base.Update(gameTime);
        }

        /// <summary>
        /// Renders only in the 2D pass and only for frames 1 to 390. Once the screen stops being
        /// active, Draw itself advances frame, so the exit from 360 to 390 runs without Update.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // draw the basic blank screen to start with
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            // continue frame if this screen has been passed
            if (!active && frame > 0) frame++;

            // draw this frame onto the render target
            if (frame == 0 || frame > 390)
            {
                // Frame 0 means regenerate has just rewound and nothing is shown yet; past 390 the
                // exit is over.
                base.Draw(gameTime);
                return;
            }
            activateRenderTarget();

            // Pixel positions of the column centres and first row, taken from the fractional
            // layout.
            int puzzleX1 = (int)((float)playingArea.Width * column1X);
            int puzzleX2 = (int)((float)playingArea.Width * column2X);
            int puzzleY1 = (int)((float)playingArea.Height * row1Y);
            int puzzleYGap = (int)((float)playingArea.Height * rowYGap[GameControl.numberOfPlayers - 1]);
            // Offset that lifts the right column back up to the top row.
            int gapUpper13 = -puzzleYGap * 13;

            // screenTrans depends on frame over 360 to 390 and scales every name and icon size,
            // forming the exit.
            float screenTrans = MinigameMarathon.UsefulStuff.transition(390, 360, frame, true, true, 1f);
            float sizeTrans;
            // loop for each puzzle
            for (int i = 0; i < GameControl.totalMinigames; i++)
            {
                // work out trans
                float trans = UsefulStuff.transition(i * 3 + 150, i * 3 + 180, frame, true, true, 1f);
                // Puzzle 15, for example, lands in the right column at puzzleY1 + 15 gaps - 13
                // gaps, which is its third row.
                int posX = i < 13 ? puzzleX1 : puzzleX2, posY = puzzleY1 + i * puzzleYGap + (i < 13 ? 0 : gapUpper13);
                // work out and decide sizeTrans
                sizeTrans = frame < i * 3 + 30 ? UsefulStuff.transition(i * 3, i * 3 + 30, frame, false, true, 1.33f) : 1.33f - UsefulStuff.transition(i * 3 + 30, i * 3 + 40, frame, true, false, 1.33f - 1f);
                // Extra size pulse of up to 0.25 over frames i*3+150 to i*3+180, added only where
                // a reveal happens; the name colour fade uses the same window.
                float sizeTrans2 = revealPassOrFail[i] ? UsefulStuff.doubleTransition(i * 3 + 150, i * 3 + 180, frame, true, (float)25 / 100) : 0;
                float totalSize = (sizeTrans + sizeTrans2) * screenTrans;
                // trans for moving to failed games
                float transToMove;
                // failedListSlot is this puzzle's slot in the failed list of its own column. A value
                // of -1 means it passed, and it fades out between frames 270 and 300 instead of
                // moving.
                int failedListSlot = i < 13 ? leftColumn.IndexOf(i) : rightColumn.IndexOf(i);
                // Failed games slide from their grid row to their slot in the list between frames
                // i+300 and i+330; with tx 0.5, grid y 100 and target 40, posY is 70.
                if (failedListSlot != -1)
                {
                    // Failed games stay visible through the slide and fade over i+360 to i+390,
                    // during the exit.
                    transToMove = UsefulStuff.transition(i + 390, i + 360, frame, false, false, 1f);
                    float ty = (float)(i < 13 ? failedGamesTopLeftColumn : failedGamesTopRightColumn) + failedListSlot * puzzleYGap;
                    float tx = UsefulStuff.transition(i + 300, i + 330, frame, true, true, 1f);
                    posY = (int)(ty * tx + posY * (1f - tx));
                }
                else
                    transToMove = UsefulStuff.transition(i + 300, i + 270, frame, false, false, 1f);
                // Names and icons share this alpha. Below, the name colour blends per channel from
                // pre to post as trans goes from 0 to 1, snapping to the end colours below 0.01
                // and above 0.99; white to Tomato at 0.5 gives green 255*0.5 + 99*0.5 = 177.
                Color iconColour = Color.White * transToMove;

                // draw the puzzle name, blending from the pre colour to the post colour
                if (trans < 0.01f)
                    MinigameMarathon.Text.drawText(GameControl.minigameNames[i], 0, posX - (int)(minigameNameWidth[GameControl.numberOfPlayers - 1, playerIndex][i] * playingArea.Width) + 1000000 + gameNameOffset[GameControl.numberOfPlayers - 1], posY + 1000000, puzzlePreColours[i] * transToMove, Color.Black * transToMove, totalSize * fontSize[GameControl.numberOfPlayers - 1], 1f, SpriteEffects.None);
                else if (trans > (float)99 / 100)
                    MinigameMarathon.Text.drawText(GameControl.minigameNames[i], 0, posX - (int)(minigameNameWidth[GameControl.numberOfPlayers - 1, playerIndex][i] * playingArea.Width) + 1000000 + gameNameOffset[GameControl.numberOfPlayers - 1], posY + 1000000, puzzlePostColours[i] * transToMove, Color.Black * transToMove, totalSize * fontSize[GameControl.numberOfPlayers - 1], 1f, SpriteEffects.None);
                else
                    MinigameMarathon.Text.drawText(GameControl.minigameNames[i], 0, posX - (int)(minigameNameWidth[GameControl.numberOfPlayers - 1, playerIndex][i] * playingArea.Width) + 1000000 + gameNameOffset[GameControl.numberOfPlayers - 1], posY + 1000000, new Color((int)(puzzlePreColours[i].R * (1 - trans) + puzzlePostColours[i].R * trans), (int)(puzzlePreColours[i].G * (1 - trans) + puzzlePostColours[i].G * trans), (int)(puzzlePreColours[i].B * (1 - trans) + puzzlePostColours[i].B * trans)) * transToMove, Color.Black * transToMove, totalSize * fontSize[GameControl.numberOfPlayers - 1], 1f, SpriteEffects.None);

                // work out total size for ticks and crosses
                posX += 30;
                // sizeTrans still lacks screenTrans here, so the other boxes multiply it in, while
                // the current attempt's box uses totalSize and so pulses with the reveal.
                sizeTrans *= iconScale[GameControl.numberOfPlayers - 1];
                totalSize *= iconScale[GameControl.numberOfPlayers - 1];

                // draw tick / cross boxes
                for (int a = 0; a < 3; a++)
                    Game1.spriteBatch.Draw(tickBoxImage, new Vector2(posX + a * iconXGap[GameControl.numberOfPlayers - 1], posY), null, iconColour, 0, tickBoxImageCentre, a == GameControl.attemptNumber[playerIndex] - 1 ? totalSize : sizeTrans * screenTrans, SpriteEffects.None, 0);

                // draw ticks and crosses
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    // Only boxes before the current attempt get marks. On attempt 3, a
                    // PassAttempt2 game shows a cross then a tick, and a PassAttempt1 game shows a
                    // tick then an empty box.
                    if (attempt < GameControl.attemptNumber[playerIndex] - 1)
                    {
                        // draw crosses
                        if (GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.Incomplete || GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.Fail || (attempt < 1 && GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.PassAttempt2) || (attempt < 2 && GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.PassAttempt3))
                            Game1.spriteBatch.Draw(crossImage, new Vector2(posX + attempt * iconXGap[GameControl.numberOfPlayers - 1], posY), null, iconColour, 0, crossImageCentre, totalSize, SpriteEffects.None, 0);

                        // draw ticks
                        else if ((GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.PassAttempt1 && attempt == 0) || GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.PassAttempt2)
                            Game1.spriteBatch.Draw(tickImage, new Vector2(posX + attempt * iconXGap[GameControl.numberOfPlayers - 1], posY), null, iconColour, 0, tickImageCentre, totalSize, SpriteEffects.None, 0);
                    }
                }
                // From here sizeTrans includes the exit scale, so the reveal icon shrinks with
                // everything else.
                sizeTrans *= screenTrans;

                // reveal pass or fail results
                if (revealPassOrFail[i])
                {
                    // The reveal icon fades in over the same window as the name colour and the
                    // size pulse.
                    Color revealColour = iconColour * UsefulStuff.transition(i * 3 + 150, i * 3 + 180, frame, true, false, 1f);
                    // Incomplete and Fail show a cross in the current box; any pass shows a tick
                    // nudged 3 pixels right and up.
                    if ((GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.Incomplete || GameControl.puzzleResults[i, playerIndex] == GameControl.PuzzleResult.Fail))
                        Game1.spriteBatch.Draw(crossImage, new Vector2(posX + ((float)GameControl.attemptNumber[playerIndex] - 1) * iconXGap[GameControl.numberOfPlayers - 1], posY), null, revealColour, 0, crossImageCentre, sizeTrans, SpriteEffects.None, 0);
                    else
                        Game1.spriteBatch.Draw(tickImage, new Vector2(posX + ((float)GameControl.attemptNumber[playerIndex] - 1) * iconXGap[GameControl.numberOfPlayers - 1] + 3, posY - 3), null, revealColour, 0, tickImageCentre, sizeTrans, SpriteEffects.None, 0);
                }
            }

            // draw button images for skipping
            sizeTrans = (frame < 345 ? UsefulStuff.doubleTransition(260, 280, frame, true, 1f) : UsefulStuff.doubleTransition(350, 370, frame, true, 1f)) * (GameControl.numberOfPlayers <= 2 ? 1 : (float)35 / 100);
            // The A prompt pulses around the hold at 270 and again around 360, switching windows
            // at frame 345, and is drawn at 35% for three or more players.
            if (sizeTrans > 0)
            {
                // For one player the controller guide sits above the A button, otherwise to its
                // left; both move up 32 pixels for three or more players. The source cell steps 80
                // pixels per (playerControllers[playerIndex] + 1).
                Game1.spriteBatch.Draw(MinigameMarathon.Input.buttonGuideImage, new Vector2(playingArea.Width - sizeTrans * (GameControl.numberOfPlayers == 1 ? 41 : 121), playingArea.Height - sizeTrans * (GameControl.numberOfPlayers == 1 ? 121 : 41) - (GameControl.numberOfPlayers >= 3 ? 32 : 0)), new Rectangle((Input.playerControllers[playerIndex] + 1) * 80, 0, 80, 80), Color.White, 0, buttonCentre, sizeTrans, SpriteEffects.None, 0);
                Game1.spriteBatch.Draw(MinigameMarathon.Input.buttonAImage, new Vector2(playingArea.Width - sizeTrans * 41, playingArea.Height - sizeTrans * 41 - (GameControl.numberOfPlayers >= 3 ? 32 : 0)), null, Color.White, 0, buttonCentre, sizeTrans, SpriteEffects.None, 0);
            }

            // ========================================================
            // ALL DRAW METHODS END WITH THIS LINE HERE
            // ========================================================
            base.Draw(gameTime);
        }

        /// <summary>
        /// This should be called from GameControl once results are known. Gameplay is reset. NOTE: all puzzleResults are expected to be known at this point, so always Pass or Fail at the end.
        /// </summary>
        public void regenerate(GameType gameType)
        {
            // this wipes gameplay clean and lets the minigame regenerate itself
            reset(gameType);

            // check that we're not in starting mode
            if (GameControl.startingGame) return;

            // work out pre-colours
            for (int puzzleIndex = 0; puzzleIndex < GameControl.totalMinigames; puzzleIndex++)
            {
                // The reveal is skipped for PassAttempt1 when attemptNumber is above 0 and for
                // PassAttempt2 when it is above 1; those games start LimeGreen and stay that
                // colour.
                revealPassOrFail[puzzleIndex] = !(GameControl.puzzleResults[puzzleIndex, playerIndex] == GameControl.PuzzleResult.PassAttempt1 && GameControl.attemptNumber[playerIndex] > 0 || GameControl.puzzleResults[puzzleIndex, playerIndex] == GameControl.PuzzleResult.PassAttempt2 && GameControl.attemptNumber[playerIndex] > 1);
                puzzlePreColours[puzzleIndex] = !revealPassOrFail[puzzleIndex] ? Color.LimeGreen : Color.White;
                // Any result other than Fail, Incomplete included, ends LimeGreen.
                puzzlePostColours[puzzleIndex] = GameControl.puzzleResults[puzzleIndex, playerIndex] != GameControl.PuzzleResult.Fail ? Color.LimeGreen : Color.Tomato;
            }

            // clear lists and reset all fails and passes variables
            leftColumn.Clear();
            // Returning early for startingGame leaves these lists, the flags and frame unchanged.
            rightColumn.Clear();
            allFailed = true;
            // Both flags start true and each game clears one: a Fail clears allPassed and anything
            // else clears allFailed, so with no minigames both stay true.
            allPassed = true;

            // work out which games need moving to where
            for (int q = 0; q < GameControl.totalMinigames; q++)
                if (GameControl.puzzleResults[q, playerIndex] == GameControl.PuzzleResult.Fail)
                {
                    // Each Fail goes to the column its index is drawn in, so Draw can find its
                    // slot with IndexOf.
                    if (q < 13) leftColumn.Add(q); else rightColumn.Add(q);
                    allPassed = false;
                }
                else
                    allFailed = false;

            // work out y positions to move to
            failedGamesTopLeftColumn = GameControl.attemptResultsScreen[GameControl.numberOfPlayers - 1][playerIndex].Height / 2 - (int)((((float)leftColumn.Count / 2) * rowYGap[GameControl.numberOfPlayers - 1] - (float)0.04167) * GameControl.attemptResultsScreen[GameControl.numberOfPlayers - 1][playerIndex].Height) - ((GameControl.numberOfPlayers == 1 ? 0 : (GameControl.numberOfPlayers == 2 ? 35 : 26)));
            // Both tops centre their column's failed list on the screen height. With height 720,
            // one player and four left failures: 360 - (int)((2 * 0.074 - 0.04167) * 720) = 360 -
            // 76 = 284. Two players subtract a further 35, and three or four subtract 26.
            failedGamesTopRightColumn = GameControl.attemptResultsScreen[GameControl.numberOfPlayers - 1][playerIndex].Height / 2 - (int)((((float)rightColumn.Count / 2) * rowYGap[GameControl.numberOfPlayers - 1] - (float)0.04167) * GameControl.attemptResultsScreen[GameControl.numberOfPlayers - 1][playerIndex].Height) - ((GameControl.numberOfPlayers == 1 ? 0 : (GameControl.numberOfPlayers == 2 ? 35 : 26)));

            // reset
            frame = 0;
        }
    }
}
