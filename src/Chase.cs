/*
 * Runs the Chase minigame on a 30 by 16 grid, where the character steers around, collects every
 * yellow ball and avoids the red balls that home in on it. regenerate places the character and
 * balls and must run before play, Update moves everything and decides pass or fail, and Draw
 * renders the scene and advances the explosion counters. All arrays are indexed by (int)gameType,
 * so there are five difficulty entries. Red balls use the low ball indices and yellow balls follow
 * them. In Demo the character steers itself and red balls never cause a fail.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon {
    public class Chase : MiniGame, IMiniGame {
        /// <summary>
        /// Red ball count per gameType index. Indices 0 to count-1 of ballPosition and
        /// ballExplosion belong to red balls.
        /// </summary>
        private static readonly int[] redBalls = new int[] { 5, 7, 9, 12, 10 };
        private static readonly int[] yellowBalls = new int[] { 20, 25, 30, 35, 40 };
        /// <summary>
        /// Sum of red and yellow counts for each gameType, for example 5 + 20 = 25 at index 0. The
        /// largest entry, 12 + 35 = 47, sizes the ball arrays.
        /// </summary>
        private static readonly int[] totalBalls = new int[] { redBalls[0] + yellowBalls[0], redBalls[1] + yellowBalls[1], redBalls[2] + yellowBalls[2], redBalls[3] + yellowBalls[3], redBalls[4] + yellowBalls[4] };

        private Vector2 characterPosition;
        private Vector2 characterDirection;
        private int characterExplosion;
        /// <summary>
        /// Holds every ball: red ones first, then yellow ones from index redBalls[type] to
        /// totalBalls[type] - 1.
        /// </summary>
        private Vector2[] ballPosition = new Vector2[totalBalls.Max()];
        private int[] ballExplosion = new int[totalBalls.Max()];
        /// <summary>
        /// Countdown that regenerate sets to 30, so the red balls only start chasing after 30
        /// Updates.
        /// </summary>
        private int framesTilRedBallsMove;
        /// <summary>
        /// Rises by 1 / yellow count per pickup, so with 20 yellow balls it steps 0, 0.05, 0.1 and
        /// so on, and nears 1 as the last one is taken.
        /// </summary>
        private float collectSoundPitch;

        public Chase(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex) {
            // Marks the outer ring of the 30 by 16 map with 1 as a wall. The 1.5 and 28.5 / 14.5
            // limits in Update keep the character inside that ring.
            for (int x = 0; x < 30; x++) {
                map[x, 0] = 1;
                map[x, 15] = 1;
            }
            for (int y = 0; y < 16; y++) {
                map[0, y] = 1;
                map[29, y] = 1;
            }
        }

        public override void Update(GameTime gameTime) {
            // While loading, inactive, paused, showing instructions, fading, showing a message or
            // unfocused, the step only calls base.Update, so the simulation freezes.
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

            if (gameType == GameType.Demo) {
                // Demo AI: it flees only the last red ball, and only when that ball is within 1.5
                // and the character is at least 2.5 from every edge; near the walls it keeps
                // drifting instead of being pushed into a corner.
                if (Vector2.Distance(ballPosition[redBalls[(int)gameType] - 1], characterPosition) < 1.5f && characterPosition.X > 2.5f && characterPosition.X < 26.5f && characterPosition.Y > 2.5f && characterPosition.Y < 12.5f) {
                    characterDirection = characterPosition - ballPosition[redBalls[(int)gameType] - 1];
                } else {
                    // Adds a random turn of up to ±0.005 per axis so the demo path wanders.
                    characterDirection.X += (float)(random.NextDouble() * 0.01 - 0.005);
                    characterDirection.Y += (float)(random.NextDouble() * 0.01 - 0.005);
                }
                // Normalizing and scaling fixes the demo speed at 0.3 cells per Update, whichever
                // branch set the direction.
                characterDirection.Normalize();
                characterDirection *= 0.3f;
            } else {
                // Keeps 80% of the old velocity and adds 5% of the stick, which gives momentum.
                // Stick Y is negated so that pushing up lowers the screen Y.
                characterDirection = characterDirection * 0.8f + new Vector2(Input.amountLeftThumbstickX(playerIndex, true), -Input.amountLeftThumbstickY(playerIndex, true)) * 0.05f;
            }
            characterPosition += characterDirection;

            // Undoes the step on this axis and mirrors the velocity, so the character bounces off
            // the wall instead of entering it.
            if (characterPosition.X < 1.5f || characterPosition.X > 28.5f) {
                characterPosition.X -= characterDirection.X;
                characterDirection.X = -characterDirection.X;
            }
            if (characterPosition.Y < 1.5f || characterPosition.Y > 14.5f) {
                characterPosition.Y -= characterDirection.Y;
                characterDirection.Y = -characterDirection.Y;
            }
            if (framesTilRedBallsMove == 0) {
                for (int red = 0; red < redBalls[(int)gameType]; red++) {
                    // Each red ball moves a fixed share of the way toward the character, and the
                    // two weights always sum to 1. Ball 0 moves 0.5% per Update and ball 4 moves
                    // 2.5%, so higher-index red balls chase harder.
                    ballPosition[red] = ballPosition[red] * (0.995f - red * 0.005f) + characterPosition * (0.005f + red * 0.005f);
                }
            } else {
                framesTilRedBallsMove--;
            }
            // A yellow ball can only be collected while its explosion counter is 0. Setting it to
            // 1 both starts its explosion and stops it from being collected again.
            for (int yellow = redBalls[(int)gameType]; yellow < totalBalls[(int)gameType]; yellow++) {
                if (ballExplosion[yellow] == 0 && Vector2.Distance(ballPosition[yellow], characterPosition) < 1) {
                    ballExplosion[yellow] = 1;
                    GameControl.playCollectSound = collectSoundPitch;
                    collectSoundPitch += 1f / yellowBalls[(int)gameType];
                }
            }
            // Red-ball hits and the win check run only outside Demo. On a hit, the Update returns
            // right after calling fail and marking both explosions.
            if (gameType != GameType.Demo) {
                for (int red = 0; red < redBalls[(int)gameType]; red++) {
                    if (Vector2.Distance(ballPosition[red], characterPosition) < 1) {
                        fail();
                        characterExplosion = 1;
                        ballExplosion[red] = 1;   //explode hit ball
                        base.Update(gameTime);
                        return;
                    }
                }
                // Local flag for the win check. It stays true only if every yellow ball in this
                // level's range has a nonzero explosion counter.
                bool passed = true;
                for (int yellow = redBalls[(int)gameType]; yellow < totalBalls[(int)gameType]; yellow++) {
                    if (ballExplosion[yellow] == 0) {
                        passed = false;
                        break;
                    }
                }
                if (passed) {
                    pass();
                    characterExplosion = 1;
                }
            }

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

            drawMap();
            // Draws from the highest index down, so the red balls are drawn after the yellow ones.
            for (int red = totalBalls[(int)gameType] - 1; red >= 0; red--) {
                drawObject(MiniGame.ImageType.Ball, ballPosition[red].X, ballPosition[red].Y, red < redBalls[(int)gameType] ? Color.Tomato : Color.Yellow, 1, ballExplosion[red]);
            }
            drawObject(MiniGame.ImageType.Block, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1, characterExplosion);

            // Explosion counters advance here in Draw from 1 up to 60 and then hold. In Demo a
            // ball at 60 resets to 0, so collected yellow balls reappear and can be taken again.
            for (int ball = 0; ball < totalBalls[(int)gameType]; ball++) {
                if (ballExplosion[ball] > 0 && ballExplosion[ball] < 60) {
                    ballExplosion[ball]++;
                } else if (ballExplosion[ball] == 60 && gameType == GameType.Demo) {
                    ballExplosion[ball] = 0;
                }
            }
            if (characterExplosion > 0 && characterExplosion < 60) {
                characterExplosion++;
            }

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType) {
            reset(gameType);

            // Next's upper bound is exclusive, so the character starts at a cell centre with X
            // from 7.5 to 21.5 and Y from 4.5 to 11.5.
            characterPosition = new Vector2(random.Next(7, 22) + 0.5f, random.Next(4, 12) + 0.5f);
            characterDirection = Vector2.Zero;
            for (int ball = 0; ball < totalBalls[(int)gameType]; ball++) {
                // Balls land on whole coordinates with X from 2 to 26 and Y from 2 to 12.
                ballPosition[ball] = new Vector2(random.Next(2, 27), random.Next(2, 13));
                bool spotTaken = false;
                for (int otherBall = 0; otherBall < ball; otherBall++) {
                    if (Vector2.Distance(ballPosition[ball], ballPosition[otherBall]) < 1) {
                        spotTaken = true;
                        break;
                    }
                }
                // Rejection sampling: a spot closer than 1 to an earlier ball, or closer than 7 to
                // the character, is redrawn for the same index.
                if (spotTaken || Vector2.Distance(characterPosition, ballPosition[ball]) < 7) {
                    ball--;  //make a new one
                    continue;
                }
                ballExplosion[ball] = 0;
            }
            characterExplosion = 0;
            // Also resets the red-ball delay and the pickup pitch, so a regenerated round starts
            // fresh.
            framesTilRedBallsMove = 30;
            collectSoundPitch = 0;
        }

        /// <summary>
        /// Runs one more Update, with a null GameTime, whenever neither passed nor failed is set.
        /// </summary>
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
