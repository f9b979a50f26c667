/*
 * Runs the KeepUp minigame: the character falls under gravity and must keep bouncing on a bat that
 * slides along the bottom. Once the ball first touches the bat, characterHitBatFrame counts
 * Updates. The bat starts moving at that point, and a bounce after 600 counted frames passes the
 * round. Falling to Y 14.5 fails it. All tuning arrays are indexed by (int)gameType, and in Demo
 * the character follows the bat and never fails.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon {
    public class KeepUp : MiniGame, IMiniGame {
        /// <summary>
        /// Half-width of the bat in cells. The bat is drawn 2 * radius cells wide, starting at batX
        /// - radius.
        /// </summary>
        private static readonly int[] batRadius = new int[] { 5, 4, 3, 3, 4 };
        private static readonly float[] gravity = new float[] { 0.02f, 0.03f, 0.0375f, 0.045f, 0.05f };
        private static readonly float[] waveSpeedVariationRange = new float[] { 0.175f, 0.225f, 0.25f, 0.3f, 0.3f };    //based on a wave (difficulty: D*C*B*A*S)
        /// <summary>
        /// Limits on the bat's speed magnitude. The random drift in Update clamps to these, and the
        /// sign sets the direction.
        /// </summary>
        private const float minimumRandomBatSpeed = 0.225f;
        private const float maximumRandomBatSpeed = 0.275f;
        private const int waveSpeedVariationPeriod = 175;

        private Vector2 characterPosition;
        private Vector2 characterDirection;
        private int characterExplosion;
        private float batX;
        private float batSpeed;
        /// <summary>
        /// 0 until the first bat contact, then incremented every Update. Above 600 the bat turns
        /// yellow and the next bounce passes.
        /// </summary>
        private int characterHitBatFrame;

        public KeepUp(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex) {
            for (int x = 1; x < 29; x++) {
                map[x, 0] = 1;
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

            if (gameType != GameType.Demo) {
                // Damped steering: keeps 80% of the old horizontal velocity and adds 7.5% of the
                // stick.
                characterDirection.X = characterDirection.X * 0.8f + Input.amountLeftThumbstickX(playerIndex, true) * 0.075f;
            }
            // No terminal speed here, so the fall speed grows each Update until a bounce flips it.
            characterDirection.Y += gravity[(int)gameType];
            Vector2 lastCharacterPosition = characterPosition;
            characterPosition += characterDirection;

            if (characterPosition.X < 1.5f || characterPosition.X > 28.5f) {   //hit a wall?
                characterPosition.X -= characterDirection.X;   //stickyfix
                characterDirection.X = -characterDirection.X;
            }
            // Counts only a downward crossing of Y 12.5, with X inside the bat span, from batX -
            // radius - 1 to batX + radius. For radius 5 and batX 15 that span is 9 to 20.
            if (lastCharacterPosition.Y < 12.5f && characterPosition.Y >= 12.5f && characterPosition.X > batX - batRadius[(int)gameType] - 1 && characterPosition.X < batX + batRadius[(int)gameType]) {   //hit the bat
                characterPosition.Y -= characterDirection.Y;   //stickyfix
                characterDirection.Y = -characterDirection.Y;
                // Max keeps the counter running once started, so later bounces don't reset it.
                characterHitBatFrame = Math.Max(characterHitBatFrame, 1);
                GameControl.playBounceSound = 0.5f;
                if (gameType != GameType.Demo && characterHitBatFrame > 600) {
                    pass();
                    characterExplosion = 1;
                    base.Update(gameTime);
                    return;
                }
            }

            if (gameType == GameType.Demo) {
                // Demo steering: X eases 20% of the way toward the bat centre each Update.
                characterPosition.X = characterPosition.X * 0.8f + batX * 0.2f;
            }

            //bat wave movement
            if (characterHitBatFrame > 0) {
                characterHitBatFrame++;
                // Bat speed is scaled by UsefulStuff.transition over frames 0 to 90 of the
                // counter, and by UsefulStuff.wave with period 175 and the level's range.
                float xChange = batSpeed * UsefulStuff.transition(0, 90, characterHitBatFrame, false, false, 1f) * UsefulStuff.wave(waveSpeedVariationPeriod, waveSpeedVariationRange[(int)gameType], 1f);
                batX += xChange;
                // Keeps the bat centre between radius + 1.5 and 30 - radius - 0.5, for example 6.5
                // to 24.5 at radius 5. At a limit the step is undone and the direction reversed.
                if (batX > 30 - batRadius[(int)gameType] - 0.5f || batX < batRadius[(int)gameType] + 1.5f) {
                    batX -= xChange;
                    batSpeed = -batSpeed;
                }
                // Random walk of up to ±0.0025 per Update. The clamp keeps the magnitude between
                // 0.225 and 0.275 without changing the sign.
                if (batSpeed > 0) {
                    batSpeed = MathHelper.Clamp(batSpeed + (float)(random.NextDouble() * 0.005f - 0.0025f), minimumRandomBatSpeed, maximumRandomBatSpeed);
                } else {
                    batSpeed = MathHelper.Clamp(batSpeed + (float)(random.NextDouble() * 0.005f - 0.0025f), -maximumRandomBatSpeed, -minimumRandomBatSpeed);
                }
            }

            // Unlike the bat pass, fail does not return early, so the bat logic has already run
            // this Update.
            if (gameType != GameType.Demo && characterPosition.Y >= 14.5f) {
                characterPosition.Y = 14.5f;   //stickyfix
                fail();
                characterExplosion = 1;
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
            drawObject(MiniGame.ImageType.Plank2 + batRadius[(int)gameType] * 2, -batRadius[(int)gameType] + batX, 13.5f, characterHitBatFrame > 600 && gameType != GameType.Demo ? Color.Yellow : Color.White);
            drawObject(MiniGame.ImageType.Ball, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1, characterExplosion);
            if (characterExplosion > 0 && characterExplosion < 60) {
                characterExplosion++;
            }

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType) {
            reset(gameType);

            characterPosition = new Vector2(15, 4);
            characterDirection = Vector2.Zero;
            characterExplosion = 0;
            batX = 15;
            // The start speed is ±0.25, inside the clamp range, with a random direction.
            batSpeed = 0.5f / (randomBool() ? 2 : -2);
            // Demo starts the counter at 1, so the bat moves from the first Update without waiting
            // for a hit.
            characterHitBatFrame = gameType == GameType.Demo ? 1 : 0;
        }

        /// <summary>
        /// Runs one more Update, with a null GameTime, while the round is neither passed nor
        /// failed.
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
