/*
 * Runs a dodge-and-collect minigame: balls circle fixed centres, and a player-steered block must
 * touch every yellow ball without touching a red one. regenerate must run first: it places the
 * block at the grid centre and gives each ball a centre, orbit radius, starting angle and spin
 * speed. Update then moves the block, advances each live ball's angle and checks for touches, and
 * Draw renders the same positions and advances the explosion counters. The per-ball arrays are
 * indexed in parallel, with red balls in the low indices and yellow in the rest, and the
 * per-difficulty tables are indexed by the game type's integer value.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MinigameMarathon
{
    public class Circles : MiniGame, IMiniGame
    {
        /// <summary>
        /// For each game type index, totalBalls is the red count plus the yellow count, giving 10,
        /// 14, 18, 22 and 20.
        /// </summary>
        static readonly int[] redBalls = new int[5] { 2, 4, 6, 6, 6 }, yellowBalls = new int[5] { 8, 10, 12, 16, 14 },
            totalBalls = new int[5] { redBalls[0] + yellowBalls[0], redBalls[1] + yellowBalls[1], redBalls[2] + yellowBalls[2], redBalls[3] + yellowBalls[3], redBalls[4] + yellowBalls[4] };
        /// <summary>
        /// Spin speeds are radians added to a ball's angle per Update; regenerate spreads the
        /// speeds between these two bounds.
        /// </summary>
        static readonly float[] minSpinSpeed = new float[5] { 0.01f, 0.015f, 0.025f, 0.035f, 0.035f },
            maxSpinSpeed = new float[5] { 0.03f, 0.035f, 0.045f, 0.055f, 0.055f };
        private const float minBallRadius = 2, maxBallRadius = 3;

        private Vector2 characterPosition, characterDirection;
        /// <summary>
        /// Sized to the largest total (22) so one set of arrays serves every game type; only the
        /// first totalBalls entries for the current type are used.
        /// </summary>
        private Vector2[] ballPosition = new Vector2[ totalBalls.Max() ];
        private float[] angle = new float[totalBalls.Max()], radius = new float[totalBalls.Max()], speed = new float[totalBalls.Max()];
        /// <summary>
        /// 0 means the ball is live; a nonzero value is an explosion frame counter, and an exploded
        /// ball stops spinning and can no longer be touched.
        /// </summary>
        private int[] ballExplosion = new int[totalBalls.Max()];
        private int characterExplosion;
        /// <summary>
        /// Rises by one yellow share per collected ball, so with 8 yellow balls the pitches go 0,
        /// 0.125, 0.25 and so on.
        /// </summary>
        private float collectSoundPitch;

        /// <summary>
        /// Marks the outer ring of the 30 by 16 map with 1; the movement limits in Update keep the
        /// block inside it.
        /// </summary>
        public Circles(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            // set borders
            for (int x = 0; x < 30; x++)
            {
                map[x, 0] = 1;
                map[x, 15] = 1;
            }
            for (int y = 0; y < 16; y++)
            {
                map[0, y] = 1;
                map[29, y] = 1;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Skips the game logic while loading, inactive, paused, showing instructions, fading,
            // showing a message or when the window is inactive; base.Update still runs in every
            // case.
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            if (gameType != GameType.Demo)
            {
                // Velocity keeps 80 percent of its old value and adds 0.05 times the stick, so a
                // held full stick settles at 0.25 cells per update (0.05 / (1 - 0.8)). Y is
                // negated so pushing the stick up moves toward smaller Y.
                this.characterDirection = this.characterDirection * 0.8f + new Vector2(Input.amountLeftThumbstickX(playerIndex, true), -Input.amountLeftThumbstickY(playerIndex, true)) * .05f;
                this.characterPosition += this.characterDirection;

                // check screen bounds
                if (this.characterPosition.X < 1.5f || this.characterPosition.X > 28.5f)
                {
                    // Undoes this update's step on that axis and reverses it, bouncing the block
                    // off a limit 1.5 cells from the edge.
                    this.characterPosition.X -= this.characterDirection.X;
                    this.characterDirection.X = -this.characterDirection.X;
                }
                if (this.characterPosition.Y < 1.5f || this.characterPosition.Y > 14.5f)
                {
                    this.characterPosition.Y -= this.characterDirection.Y;
                    this.characterDirection.Y = -this.characterDirection.Y;
                }
            }

            // Balls also spin in demo mode, but only live ones; an exploded ball stays where it
            // was touched.
            for (int i = 0; i < totalBalls[(int)gameType]; i++)
                if (ballExplosion[i] == 0)
                    angle[i] += speed[i];

            if (gameType != GameType.Demo)
            {
                // check if character got any objects
                for (int i = 0; i < totalBalls[(int)gameType]; i++)
                {
                    // A ball is drawn at its centre plus (sin, cos) of its angle times its radius;
                    // a touch is any distance under one cell.
                    if (ballExplosion[i] == 0 && Vector2.Distance(new Vector2((float)(Math.Sin(angle[i]) * radius[i]) + ballPosition[i].X, (float)(Math.Cos(angle[i]) * radius[i]) + ballPosition[i].Y), characterPosition) < 1)
                    {
                        ballExplosion[i] = 1;
                        // Low indices are red, so touching one fails at once and skips the
                        // remaining balls.
                        if (i < redBalls[(int)gameType])
                        {
                            fail();
                            characterExplosion = 1;
                            base.Update(gameTime);
                            return;
                        }
                        else
                        {
                            GameControl.playCollectSound = collectSoundPitch;
                            collectSoundPitch += 1f / yellowBalls[(int)gameType];
                        }
                    }
                }

                // check if all yellow objects have been collected
                bool allCharacterPieces_taken = true;
                // Scans only the yellow range; an exploded yellow ball counts as collected.
                for (int i = redBalls[(int)gameType]; i < totalBalls[(int)gameType]; i++)
                    if (ballExplosion[i] == 0)
                    {
                        allCharacterPieces_taken = false;
                        break;
                    }

                if (allCharacterPieces_taken)
                {
                    pass();
                    characterExplosion = 1;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            activateRenderTarget();
            drawMap();
            // Drawn from the last index down, so the red balls, which have the lowest indices, are
            // drawn last.
            for (int i = totalBalls[(int)gameType] - 1; i >= 0; i--)
                drawObject(MiniGame.ImageType.Ball, (float)(Math.Sin(angle[i]) * radius[i]) + ballPosition[i].X, (float)(Math.Cos(angle[i]) * radius[i]) + ballPosition[i].Y, (i < redBalls[(int)gameType]) ? Color.Tomato : Color.Yellow, 1f, ballExplosion[i]);
            drawObject(MiniGame.ImageType.Block, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1f, characterExplosion);

            // Explosion counters advance here, once per Draw, from 1 up to 60, where they stop.
            for (int i = 0; i < totalBalls[(int)gameType]; i++)
                if (ballExplosion[i] > 0 && ballExplosion[i] < 60)
                    ballExplosion[i]++;
            if (characterExplosion > 0 && characterExplosion < 60)
                characterExplosion++;

            base.Draw(gameTime);
        }

        public void regenerate(MiniGame.GameType gameType)
        {
            reset(gameType);

            // set character starting position
            this.characterPosition = new Vector2(15, 8);
            this.characterDirection = Vector2.Zero;

            // Speeds rise linearly with index, and the step divides by the total, so the last
            // ball's speed is one step below the maximum. For the first table entry, (0.03 - 0.01)
            // / 10 = 0.002 gives 0.01, 0.012 and so on up to 0.028.
            float spinDifference = (maxSpinSpeed[(int)gameType] - minSpinSpeed[(int)gameType]) / totalBalls[(int)gameType];
            for (int i = 0; i < totalBalls[(int)gameType]; i++)
            {
                this.angle[i] = (float)(random.NextDouble() * MathHelper.TwoPi - MathHelper.Pi);
                this.speed[i] = minSpinSpeed[(int)gameType] + i * spinDifference;
                this.radius[i] = (float)(random.NextDouble() * (maxBallRadius - minBallRadius) + minBallRadius);

                // Redraws the centre until it is at least 0.25 from every earlier centre and at
                // least 5 from the block's start at (15, 8).
                bool tooClose;
                do
                {
                    // Even indices get centres in the left half (x from radius + 2 to 15) and odd
                    // ones in the right half (15 to 30 - radius - 3); y runs from radius + 2 to 16
                    // - radius - 3, so every orbit stays between cells 2 and 27 across and between
                    // 2 and 13 down.
                    float xMin = (i % 2 == 0) ? radius[i] + 2 : 15, xBuffer = radius[i] + 2,
                        xMax = (i % 2 == 0) ? 15 : 30 - radius[i] - 3, yMax = 16 - radius[i] - 3;
                    ballPosition[i] = new Vector2((float)(random.NextDouble() * (xMax - xMin)) + xMin, (float)(random.NextDouble() * (yMax - xBuffer)) + xBuffer);

                    tooClose = false;
                    for (int j = 0; j < i; j++)
                    {
                        if (Vector2.Distance(ballPosition[i], ballPosition[j]) < 0.25f)
                        {
                            tooClose = true;
                            break;
                        }
                    }
                }
                while (tooClose || Vector2.Distance(characterPosition, ballPosition[i]) < 5);

                this.ballExplosion[i] = 0;
            }

            characterExplosion = 0;
            collectSoundPitch = 0;
        }

        /// <summary>
        /// Runs one extra Update, with no game time, only while the game has neither passed nor
        /// failed.
        /// </summary>
        protected override void additionalUpdate()
        {
            if (passed == false && failed == false)
                Update(null);
            base.additionalUpdate();
        }
    }
}
