/*
 * Minigame in which the player's block moves one cell per step in its current direction inside a
 * red border. Meanwhile red blocks extend one per step to form dividing lines: first one down the
 * middle, then one across, then two down, then two across, up to a count set per difficulty. Input
 * only queues a turn, which is taken at the next step. Stepping into the border or coming within
 * one unit of any line block fails, and outlasting the last line passes. In Demo mode there is no
 * player and the lines loop forever.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace MinigameMarathon {
    public class Split : MiniGame, IMiniGame {
        /// <summary>
        /// Indexed by (int)gameType in the order Easy, Tricky, Devious, RockHard, Demo: the number
        /// of lines, frames per step, and frames before each line starts. For example, Easy draws 2
        /// lines, steps every 10 frames and waits 60 frames before each line.
        /// </summary>
        private static readonly int[] numberOfDivisions = { 2, 3, 4, 4, 4 };
        private static readonly int[] framesBetweenMovements = { 10, 9, 9, 8, 2 };
        private static readonly int[] framesBeforeNextDivision = { 60, 60, 60, 120, 10 };

        /// <summary>
        /// Player cell in grid coordinates. The wall fills columns 0 and 29 and rows 0 and 15, so
        /// play stays within columns 1 to 28 and rows 1 to 14.
        /// </summary>
        private int positionX, positionY;

        private MovementDirection movementDirection, queuedDirection;

        /// <summary>
        /// 0 means no effect. It is set to 1 on pass or fail, then raised by Draw each frame up to
        /// 60 and passed to drawObject as the explosion amount.
        /// </summary>
        private int blockExplosion;

        /// <summary>
        /// Centres of the line blocks in grid units, kept as parallel lists with one entry per
        /// block.
        /// </summary>
        private List<float> splitX = new List<float>();
        private List<float> splitY = new List<float>();

        private enum MovementDirection { NoDirection, Up, Down, Left, Right }

        /// <summary>
        /// frame counts updates since the current line's wait began; totalDivisions counts finished
        /// lines and picks the next line's shape.
        /// </summary>
        int frame;
        int totalDivisions;

        #region Initialisation
        public Split(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex) {
            // The border uses map value 2, which drawMap shows as Tomato. It is set only here, so
            // regenerate leaves it in place.
            for(int a = 1; a < width - 1; a++) {
                map[a, 0] = 2;
                map[a, height - 1] = 2;
            }
            for(int a = 0; a < height; a++) {
                map[0, a] = 2;
                map[width - 1, a] = 2;
            }
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime) {
            // Unlike the base, this does not check doNotCallBaseUpdate, so the fast-forward call
            // from additionalUpdate runs a full step here. The base Update called at the end then
            // returns early.
            if(Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive) {
                base.Update(gameTime);
                return;
            }
            // Computed from frame before the increment below, so frame 0 and every multiple of the
            // step length is a movement step.
            bool changeSplit = frame % framesBetweenMovements[(int)gameType] == 0;
            if(gameType != GameType.Demo) {
                // A new press replaces the queued turn each frame. If several directions are
                // pressed at once, up wins over down, left and right.
                if(Input.movingUp(true, playerIndex)) {
                    queuedDirection = MovementDirection.Up;
                }
                else if(Input.movingDown(true, playerIndex)) {
                    queuedDirection = MovementDirection.Down;
                }
                else if(Input.movingLeft(true, playerIndex)) {
                    queuedDirection = MovementDirection.Left;
                }
                else if(Input.movingRight(true, playerIndex)) {
                    queuedDirection = MovementDirection.Right;
                }
                // The queued turn is applied only on a step and then cleared, so the block keeps
                // its last direction until another press.
                if(changeSplit) {
                    if(queuedDirection == MovementDirection.Left) {
                        movementDirection = MovementDirection.Left;
                    }
                    else if(queuedDirection == MovementDirection.Right) {
                        movementDirection = MovementDirection.Right;
                    }
                    else if(queuedDirection == MovementDirection.Up) {
                        movementDirection = MovementDirection.Up;
                    }
                    else if(queuedDirection == MovementDirection.Down) {
                        movementDirection = MovementDirection.Down;
                    }
                    queuedDirection = MovementDirection.NoDirection;
                    if(movementDirection == MovementDirection.Left) {
                        // Stepping into the border fails before the position changes: moving left
                        // from column 1 would enter wall column 0. The other directions check
                        // column 28 and rows 1 and 14 the same way.
                        if(positionX == 1) {
                            blockExplosion = 1;
                            fail();
                            base.Update(gameTime);
                            return;
                        }
                        positionX--;
                    }
                    else if(movementDirection == MovementDirection.Right) {
                        if(positionX == width - 2) {
                            blockExplosion = 1;
                            fail();
                            base.Update(gameTime);
                            return;
                        }
                        positionX++;
                    }
                    else if(movementDirection == MovementDirection.Up) {
                        if(positionY == 1) {
                            blockExplosion = 1;
                            fail();
                            base.Update(gameTime);
                            return;
                        }
                        positionY--;
                    }
                    else {
                        if(positionY == height - 2) {
                            blockExplosion = 1;
                            fail();
                            base.Update(gameTime);
                            return;
                        }
                        positionY++;
                    }
                }
            }
            frame++;
            // Easy trace: the step taken at frame 60 leaves frame at 61, giving
            // splitRunningPosition (61 - 60) / 10 + 1 = 1. The step at 70 gives 2, and so on, so
            // each line gains one block per step.
            if(frame >= framesBeforeNextDivision[(int)gameType]) {
                if(changeSplit) {
                    int splitRunningPosition = (frame - framesBeforeNextDivision[(int)gameType]) / framesBetweenMovements[(int)gameType] + 1;

                    // Checked before any line is extended, so passing happens on the first step
                    // after the last line is complete.
                    if(totalDivisions == numberOfDivisions[(int)gameType]) {
                        if(gameType == GameType.Demo) {
                            splitX.Clear();
                            splitY.Clear();
                            frame = 0;
                            totalDivisions = 0;
                        }
                        else {
                            blockExplosion = 1;
                            pass();
                        }
                        base.Update(gameTime);
                        return;
                    }
                    else if(splitRunningPosition == (totalDivisions % 2 == 0 ? height - 1 : width - 1)) {
                        frame = 0;
                        totalDivisions++;
                    }
                    else if(totalDivisions == 0) {
                        // width / 2 is integer 15, the boundary between columns 14 and 15, so both
                        // columns fall within distance 1 of this line. The horizontal line at
                        // height / 2 = 8 likewise catches rows 7 and 8.
                        splitX.Add(width / 2);
                        splitY.Add(splitRunningPosition + 0.5f);
                    }
                    else if(totalDivisions == 1) {
                        splitX.Add(splitRunningPosition + 0.5f);
                        splitY.Add(height / 2);
                    }
                    else if(totalDivisions == 2) {
                        // These lines sit on cell centres 7.5 and 22.5, so only columns 7 and 22
                        // are hit.
                        splitX.Add(width / 4f);
                        splitY.Add(splitRunningPosition + 0.5f);
                        splitX.Add(width * 3 / 4f);
                        splitY.Add(splitRunningPosition + 0.5f);
                    }
                    else if(totalDivisions == 3) {
                        splitX.Add(splitRunningPosition + 0.5f);
                        // height / 4 and height * 3 / 4 are integers 4 and 12, boundaries that
                        // catch rows 3 and 4 and rows 11 and 12.
                        splitY.Add(height / 4);
                        splitX.Add(splitRunningPosition + 0.5f);
                        splitY.Add(height * 3 / 4);
                    }
                }
            }
            if(gameType != GameType.Demo) {
                float positionXFloat = (float)positionX + 0.5f, positionYFloat = (float)positionY + 0.5f;
                Vector2 positionVector = new Vector2(positionXFloat, positionYFloat);
                // Any block within distance 1 of the player's cell centre fails. For example, a
                // player at (15.5, 8.5) is 0.5 from a block at (15, 8.5).
                for(int a = 0; a < splitX.Count; a++) {
                    if(Vector2.Distance(new Vector2(splitX[a], splitY[a]), positionVector) < 1) {
                        blockExplosion = 1;
                        fail();
                        break;
                    }
                }
            }
            base.Update(gameTime);
        }
        #endregion
        #region Draw
        public override void Draw(GameTime gameTime) {
            if(Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass) {
                base.Draw(gameTime);
                return;
            }
            // Everything is drawn into the render target; base.Draw at the end adds the
            // instructions overlay on top.
            activateRenderTarget();

            drawMap();

            for(int a = 0; a < splitX.Count; a++) {
                drawObject(ImageType.Block, splitX[a], splitY[a], Color.Tomato, 1, 0);
            }

            if(gameType != GameType.Demo) {
                // blockExplosion is the explosion amount, so the player appears as a plain block
                // until the result and then bursts.
                drawObject(ImageType.Block, (float)positionX + 0.5f, (float)positionY + 0.5f, Color.LimeGreen, 1,
                    blockExplosion);
            }
            // Counted here rather than in Update, so the effect advances once per drawn frame and
            // stops at 60.
            if(blockExplosion > 0 && blockExplosion < 60) {
                blockExplosion++;
            }

            base.Draw(gameTime);
        }
        #endregion
        #region Regenerate
        /// <summary>
        /// Starts a new attempt at the centre cell (15, 8), moving left or right by the seeded
        /// random, so the same seed gives the same opening direction. The border in map is not
        /// rebuilt.
        /// </summary>
        public void regenerate(GameType gameType) {
            reset(gameType);

            positionX = width / 2;
            positionY = height / 2;
            queuedDirection = MovementDirection.NoDirection;
            movementDirection = randomBool() ? MovementDirection.Left : MovementDirection.Right;

            blockExplosion = 0;

            splitX.Clear();
            splitY.Clear();

            frame = 0;
            totalDivisions = 0;
        }
        #endregion
        #region Fast Forwarding
        /// <summary>
        /// Runs the whole Split step once more for fast forward, but only while no result has been
        /// reached. The null GameTime is never read by Split's own logic.
        /// </summary>
        protected override void additionalUpdate() {
            if(!passed && !failed) {
                Update(null);
            }
            base.additionalUpdate();
        }
        #endregion
    }
}
