/*
 * Runs one round of the wheel game. Update steers a drifting character, turns the wheel and tests
 * each ball for a touch, and Draw paints the wheel and advances the explosion counters. regenerate
 * starts a round: it resets with the chosen type, places the character and clears all ball state.
 * Ball positions are never stored; ballPosition recomputes each one from the shared angle, so
 * Update, Draw and the demo steering agree within a step. ballExplosion serves both as the taken
 * flag and as the animation frame: Update sets it and Draw advances it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MinigameMarathon
{
    /// <summary>
    /// Collecting challenge: the balls sit on the arms of a wheel spinning around the middle of the
    /// screen, red arms between yellow ones. Touching a red ball ends the run; collecting every
    /// yellow one wins.
    /// </summary>
    public class Spin : MiniGame, IMiniGame
    {
        /// <summary>
        /// Indexed by (int)GameType. Arms alternate yellow and red, so each type has as many red
        /// arms as yellow ones; on the counter-rotating types every other ring turns the other way.
        /// </summary>
        static readonly int[] arms = new int[5] { 4, 6, 6, 8, 6 };
        /// <summary>
        /// Radians added to the wheel angle each logic step; at 0.008 a full turn takes about 785
        /// steps.
        /// </summary>
        static readonly float[] spinSpeed = new float[5] { 0.008f, 0.011f, 0.012f, 0.014f, 0.011f };
        static readonly bool[] counterRotatingRings = new bool[5] { false, false, true, true, true };
        private const int rings = 3;
        /// <summary>
        /// Ring radii are 2.5, 4.5 and 6.5, so around the centre (15, 8) the outer ring spans x 8.5
        /// to 21.5 and y 1.5 to 14.5.
        /// </summary>
        private const float innermostRadius = 2.5f, ringGap = 2;
        private static readonly Vector2 wheelCentre = new Vector2(15, 8);

        private Vector2 characterPosition, characterDirection;
        private float angle;
        /// <summary>
        /// Sized for the largest arm count so every game type fits. 0 means the ball is still on
        /// the wheel; 1 to 60 is its explosion frame, so any nonzero value counts as taken.
        /// </summary>
        private int[,] ballExplosion = new int[arms.Max(), rings];
        private int characterExplosion;
        private float collectSoundPitch;

        public Spin(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            // set borders
            for (int x = 0; x < 30; x++)
            {
                // Sets the outer ring of tiles of the 30 by 16 map to 1 for drawMap; the
                // character's movement limits are applied separately in Update.
                map[x, 0] = 1;
                map[x, 15] = 1;
            }
            for (int y = 0; y < 16; y++)
            {
                map[0, y] = 1;
                map[29, y] = 1;
            }
        }

        private static bool isRed(int arm)
        {
            // Odd arms are red and even ones yellow; with an even arm count the colours alternate
            // all the way round, including across arm 0.
            return arm % 2 == 1;
        }

        private Vector2 ballPosition(int arm, int ring)
        {
            // Arms are spaced evenly: with 4 arms, arm 1 sits a quarter turn (π/2) past arm 0. On
            // counter-rotating types, odd rings take the negated angle.
            float ringAngle = (counterRotatingRings[(int)gameType] && ring % 2 == 1 ? -angle : angle) + arm * MathHelper.TwoPi / arms[(int)gameType];
            float radius = innermostRadius + ring * ringGap;
            // Sine for X and cosine for Y puts arm 0 along +Y at angle 0, and a growing angle
            // swings it towards +X.
            return wheelCentre + new Vector2((float)Math.Sin(ringAngle) * radius, (float)Math.Cos(ringAngle) * radius);
        }

        public override void Update(GameTime gameTime)
        {
            // Anything that freezes play (loading, pause, instructions, fade, message or an
            // inactive window) skips the game logic but still runs the base update.
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            Vector2 steering;
            if (gameType != GameType.Demo)
                steering = new Vector2(Input.amountLeftThumbstickX(playerIndex, true), -Input.amountLeftThumbstickY(playerIndex, true));
            else
                steering = demoSteering();
            // Damped velocity: each step keeps 80% of the old direction and adds 5% of the stick,
            // so a held full stick settles at 0.05 / 0.2 = 0.25 units per step.
            this.characterDirection = this.characterDirection * 0.8f + steering * .05f;
            this.characterPosition += this.characterDirection;

            // check screen bounds
            if (this.characterPosition.X < 1.5f || this.characterPosition.X > 28.5f)
            {
                // On crossing a limit, the step on that axis is undone and the velocity reversed,
                // so the character bounces off instead of sticking to the edge.
                this.characterPosition.X -= this.characterDirection.X;
                this.characterDirection.X = -this.characterDirection.X;
            }
            if (this.characterPosition.Y < 1.5f || this.characterPosition.Y > 14.5f)
            {
                this.characterPosition.Y -= this.characterDirection.Y;
                this.characterDirection.Y = -this.characterDirection.Y;
            }

            angle += spinSpeed[(int)gameType];

            // check if character got any balls; the demo only collects yellow ones
            for (int arm = 0; arm < arms[(int)gameType]; arm++)
                for (int ring = 0; ring < rings; ring++)
                {
                    // Skips balls already taken, balls at least 1 unit away, and red balls in the
                    // demo, so the demo can never fail.
                    if (ballExplosion[arm, ring] != 0 || Vector2.Distance(ballPosition(arm, ring), characterPosition) >= 1 || (isRed(arm) && gameType == GameType.Demo))
                        continue;
                    ballExplosion[arm, ring] = 1;
                    if (isRed(arm))
                    {
                        // A red touch fails the run and returns at once, so the win check below
                        // never runs in that step.
                        fail();
                        characterExplosion = 1;
                        base.Update(gameTime);
                        return;
                    }
                    if (gameType != GameType.Demo)
                        GameControl.playCollectSound = collectSoundPitch;
                    // Only yellow balls reach this line, and there are arms * rings / 2 of them.
                    // With 4 arms there are 12 balls, so the pitch steps by 1/6 and the sounds
                    // play at 0, 1/6 up to 5/6.
                    collectSoundPitch += 2f / (arms[(int)gameType] * rings);
                }

            // check if all yellow balls have been collected
            bool allYellowBallsTaken = true;
            for (int arm = 0; arm < arms[(int)gameType]; arm += 2)
                for (int ring = 0; ring < rings; ring++)
                    if (ballExplosion[arm, ring] == 0)
                        allYellowBallsTaken = false;

            // The demo never passes; once every yellow ball is taken it heads back to its start
            // point and keeps running.
            if (allYellowBallsTaken && gameType != GameType.Demo)
            {
                pass();
                characterExplosion = 1;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// The demo steers towards the nearest yellow ball still on the wheel, and back to the
        /// middle of the left side once none is left.
        /// </summary>
        private Vector2 demoSteering()
        {
            // The target used when no yellow ball remains: the character's start point.
            Vector2 target = new Vector2(3, 8);
            float nearest = float.MaxValue;
            for (int arm = 0; arm < arms[(int)gameType]; arm += 2)
                for (int ring = 0; ring < rings; ring++)
                    if (ballExplosion[arm, ring] == 0 && Vector2.Distance(ballPosition(arm, ring), characterPosition) < nearest)
                    {
                        target = ballPosition(arm, ring);
                        nearest = Vector2.Distance(target, characterPosition);
                    }
            Vector2 steering = target - characterPosition;
            // Full steering until within 1 unit of the target, then proportional to the distance,
            // so the character slows as it arrives.
            return steering.Length() > 1 ? Vector2.Normalize(steering) : steering;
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
            for (int arm = 0; arm < arms[(int)gameType]; arm++)
                for (int ring = 0; ring < rings; ring++)
                {
                    Vector2 position = ballPosition(arm, ring);
                    drawObject(MiniGame.ImageType.Ball, position.X, position.Y, isRed(arm) ? Color.Tomato : Color.Yellow, 1f, ballExplosion[arm, ring]);
                    // Counters advance here, once per drawn frame, and stop at 60, so a taken ball
                    // stays nonzero.
                    if (ballExplosion[arm, ring] > 0 && ballExplosion[arm, ring] < 60)
                        ballExplosion[arm, ring]++;
                }
            drawObject(MiniGame.ImageType.Block, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1f, characterExplosion);
            if (characterExplosion > 0 && characterExplosion < 60)
                characterExplosion++;

            base.Draw(gameTime);
        }

        public void regenerate(MiniGame.GameType gameType)
        {
            reset(gameType);

            // The character starts at the middle of the left side, clear of the outer ring.
            this.characterPosition = new Vector2(3, 8);
            this.characterDirection = Vector2.Zero;
            // A random starting angle gives the wheel a different layout each round.
            angle = (float)(random.NextDouble() * MathHelper.TwoPi);

            // Clears the whole array, not just the current type's arms, so nothing carries over
            // from a type with more arms.
            for (int arm = 0; arm < ballExplosion.GetLength(0); arm++)
                for (int ring = 0; ring < rings; ring++)
                    ballExplosion[arm, ring] = 0;

            characterExplosion = 0;
            collectSoundPitch = 0;
        }

        protected override void additionalUpdate()
        {
            // While the run is undecided, this repeats the full Update step with a null time,
            // which Update only passes on to the base.
            if (passed == false && failed == false)
                Update(null);
            base.additionalUpdate();
        }
    }
}
