/*
 * Runs the Jump minigame: the character falls under gravity and bounces off a stairway of
 * platforms to reach the highest one. Platforms live in a 30 by 96 grid, and a screen of 16 rows
 * views it from the float row offset top. characterPosition.Y is in screen rows, so the grid row
 * is Y + top. regenerate must build the stairway before Update and Draw run, and all tuning arrays
 * are indexed by (int)gameType. In Demo, play restarts at the bottom instead of passing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon {
    public class Jump : MiniGame, IMiniGame {
        /// <summary>
        /// Added to the vertical speed every Update, per gameType index.
        /// </summary>
        private static readonly float[] gravity = new float[] { 0.01f, 0.02f, 0.03f, 0.04f, 0.02f };
        /// <summary>
        /// Choices for platform width per gameType. regenerate picks one at random for each
        /// platform.
        /// </summary>
        private static readonly int[][] platformWidths = new int[][] {
            new int[] { 3, 4 },
            new int[] { 2, 3 },
            new int[] { 2 },
            new int[] { 2 },
            new int[] { 2, 3 }
        };
        /// <summary>
        /// Upward speed set on each bounce. At index 1, 0.4875 with gravity 0.02 takes about 24
        /// Updates to stop rising.
        /// </summary>
        private static readonly float[] bounceHeight = new float[] { -0.35f, -0.4875f, -0.65f, -0.8f, -0.4875f };
        private static readonly float[] terminalVelocity = new float[] { 0.25f, 0.3f, 0.35f, 0.4f, 0.3f };

        /// <summary>
        /// True cells are platform tiles. Each stairway row gets exactly one contiguous platform.
        /// </summary>
        private bool[,] platforms = new bool[30, 96];
        private const int platformArrayHeight = 96;
        private Vector2 characterPosition;
        private Vector2 characterDirection;
        /// <summary>
        /// Grid row shown at the top of the screen. It eases toward targetTop, and both start at 80
        /// so that rows 80 to 95 are visible.
        /// </summary>
        private float top;
        private float targetTop;
        /// <summary>
        /// Grid row of the highest platform. Bouncing on it passes, or restarts the climb in Demo.
        /// </summary>
        private int topRow;
        private int characterExplosion;

        public Jump(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex) {
            for (int x = 1; x < 29; x++) {
                map[x, 0] = 1;
                // The bottom row is marked 2 instead of the wall value 1, matching the fail at Y
                // 14.5 in Update.
                map[x, 15] = 2;
            }
            for (int y = 0; y < 16; y++) {
                map[0, y] = 1;
                map[29, y] = 1;
            }
        }

        public override void Update(GameTime gameTime) {
            if (
                Game1.gameState == Game1.GameState.LoadingContent
                || !active
                || GameControl.paused != -1
                || instructionsDisplay > -1
                || GameControl.fadeOut > 0
                || Message.isActive()
                || !Game.IsActive
            ) {
                base.Update(gameTime);
                return;
            }

            // Horizontal wall bouncing is applied only outside Demo. In Demo, X is only eased
            // toward platforms, and only while rising.
            if (gameType != GameType.Demo) {
                characterDirection.X = characterDirection.X * 0.8f + Input.amountLeftThumbstickX(playerIndex, true) * 0.05f;
                if (characterPosition.X < 1.5f || characterPosition.X > 28.5f) {
                    characterPosition.X -= characterDirection.X;
                    characterDirection.X = -characterDirection.X;
                }
            } else if (characterDirection.Y < 0) {
                //move the character toward the average x of the next available platform
                float x = 0;
                int count = 0;
                // Scans upward from four rows below the character's grid row, averaging the cell
                // centres of the first row that has any platform. The character then moves 10% of
                // the way toward that average each Update.
                for (int y = (int)(characterPosition.Y + top + 4); y >= 0; y--) {
                    for (int xOffset = 0; xOffset < 30; xOffset++) {
                        if (platforms[xOffset, y] == true) {
                            x += xOffset + 0.5f;
                            count++;
                        }
                    }
                    if (count > 0) {
                        x /= count;
                        break;
                    }
                }
                characterPosition.X = characterPosition.X * 0.9f + x * 0.1f;
            }

            // Vertical speed is capped at terminalVelocity, so a long fall never goes faster than
            // 0.25 to 0.4 rows per Update.
            characterDirection.Y = Math.Min(characterDirection.Y + gravity[(int)gameType], terminalVelocity[(int)gameType]);
            Vector2 lastCharacterPosition = characterPosition;
            characterPosition += characterDirection;

            //check if character fell toward death pit below
            if (gameType != GameType.Demo && characterPosition.Y >= 14.5f) {
                fail();
                characterPosition.Y = 14.5f;   //stickyfix
                characterExplosion = 1;
                base.Update(gameTime);
                return;
            }
            //check if character bounced on a platform
            if (characterDirection.Y > 0 && (int)(lastCharacterPosition.Y + top + 2) != (int)(characterPosition.Y + top + 2)) {
                // A bounce needs a downward move that crosses a whole row of Y + top + 2. It then
                // tests the row left behind, at the ball's left and right edges X - 0.5 and X +
                // 0.5.
                if (
                    platforms[(int)(characterPosition.X - 0.5f), (int)(lastCharacterPosition.Y + top + 2)] ||
                    platforms[(int)(characterPosition.X + 0.5f), (int)(lastCharacterPosition.Y + top + 2)]
                ) {
                    characterPosition.Y -= characterDirection.Y;   //stickyfix
                    characterDirection.Y = bounceHeight[(int)gameType];
                    // The view only ever scrolls upward. For example, with top 80 a bounce at Y
                    // 6.4 gives 80 + 6 - 11 = 75, but a bounce at Y 11.3 gives 80 and leaves the
                    // target unchanged.
                    targetTop = Math.Min(top + (int)lastCharacterPosition.Y - 16 + 5, targetTop);
                    GameControl.playBounceSound = 0;
                    // Landing on topRow ends the climb. In Demo the view, position and speed are
                    // reset to the regenerate values.
                    if ((int)(lastCharacterPosition.Y + top + 2) == topRow) {
                        if (gameType == GameType.Demo) {
                            //keep playing - move topRow back to bottom
                            top = platforms.GetLength(1) - 16;
                            targetTop = top;
                            characterPosition = new Vector2(15, 11);
                            characterDirection = Vector2.Zero;
                        } else {
                            pass();
                            characterExplosion = 1;
                            base.Update(gameTime);
                            return;
                        }
                    }
                }
            }

            //move the screen to track the character
            float oldTop = top;
            top = top * 0.9f + targetTop * 0.1f;
            // Shifting Y by the scroll amount keeps Y + top, the character's grid row, unchanged
            // while the view eases toward targetTop.
            characterPosition.Y += oldTop - top;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            if (
                Game1.gameState == Game1.GameState.LoadingContent
                || !activeDrawing
                || Game1.drawPass != Game1.DrawPasses._2DPass
            ) {
                base.Draw(gameTime);
                return;
            }

            activateRenderTarget();

            for (int y = 0; y < platformArrayHeight; y++) {
                // Draws only rows strictly inside the 16-row window, allowing half a row at each
                // end.
                if (y > top + 0.5f && y < top + 16 - 0.5f) {
                    // Counts the row's platform cells and records where the first one lands on
                    // screen. A single cell is drawn as a block, and wider platforms use
                    // ImageType.Plank2 offset by the cell count.
                    int total = 0;
                    float firstX = 0;
                    float firstY = 0;
                    for (int x = 0; x < 30; x++) {
                        if (platforms[x, y] == true) {
                            if (total == 0) {
                                firstX = x + 0.5f;
                                firstY = y - top;
                            }
                            total++;
                        }
                    }
                    if (total == 1) {
                        drawObject(MiniGame.ImageType.Block, firstX, firstY, y == topRow && gameType != GameType.Demo ? Color.Yellow : Color.White);
                    } else if (total > 0) {
                        drawObject(MiniGame.ImageType.Plank2 + total, firstX, firstY, y == topRow && gameType != GameType.Demo ? Color.Yellow : Color.White);
                    }
                }
            }

            drawMap();
            drawObject(MiniGame.ImageType.Ball, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1, characterExplosion);
            if (characterExplosion > 0 && characterExplosion < 60) {
                characterExplosion++;
            }

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType) {
            reset(gameType);

            //make the entire platform array empty
            for (int x = 0; x < platforms.GetLength(0); x++) {
                // Clears the whole grid, because the platforms array is reused from one round to
                // the next.
                for (int y = 0; y < platforms.GetLength(1); y++) {
                    platforms[x, y] = false;
                }
            }
            //make a line near the bottom deathpit
            int width = platformWidths[(int)gameType][random.Next(0, platformWidths[(int)gameType].Length)];
            // Centres the first platform. For example, width 3 gives (int)13.5 = 13, so cells 13
            // to 15 are set.
            int platform = (int)(15 - width / 2f);
            // The first platform sits in row 93. Starting at (15, 11) with top 80 puts the
            // character's test row, 11 + 80 + 2, right on it.
            topRow = platforms.GetLength(1) - 3;
            for (int x = platform; x < platform + width; x++) {
                platforms[x, topRow] = true;
            }
            //make a stairway of platforms from there to near the top
            while (topRow > 8) {
                // Platforms go every 5 rows: 93, 88, … down to 8, which makes 18 in all.
                topRow -= 5;
                int lastPlatform = platform;
                do {
                    // Each platform starts 4 to 7 cells left or right of the previous one. It is
                    // redrawn until its start is at least 2 and its end is at most 28.
                    platform = lastPlatform + random.Next(4, 8) * (randomBool() ? -1 : 1);
                } while (platform < 2 || (platform + width) > 28);
                for (int x = platform; x < platform + width; x++) {
                    platforms[x, topRow] = true;
                }
                // The width picked here is used for the next platform, so the first stair platform
                // reuses the bottom platform's width.
                width = platformWidths[(int)gameType][random.Next(0, platformWidths[(int)gameType].Length)];
            }

            characterPosition = new Vector2(15, 11);
            characterDirection = Vector2.Zero;
            top = platforms.GetLength(1) - 16;
            targetTop = top;
            characterExplosion = 0;
        }

        protected override void additionalUpdate() {
            if (
                !passed && !failed
            ) {
                Update(null);
            }
            base.additionalUpdate();
        }
    }
}
