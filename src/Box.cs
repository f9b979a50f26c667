/*
 * Runs a dodging minigame on a 30 by 16 grid: a hollow square of blocks drifts and bounces around,
 * and the player's block fails on touching it or passes once passFrames updates have gone by.
 * regenerate places both at the centre, picks a random heading and builds the ring for the game
 * type, so it must run before play. Update moves both and checks the outcome, and Draw renders
 * them and advances the explosion counter that Update starts.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MinigameMarathon {
    public class Box : MiniGame, IMiniGame {

        private const int accelerationFrames = 120;
        private const int passFrames = 600;

        /// <summary>
        /// Indexed by the game type cast to int, so each table needs an entry per type; radius r
        /// makes a ring of 8r blocks, e.g. 40 blocks at radius 5.
        /// </summary>
        private static readonly int[] boxRadius = new int[] { 5, 4, 4, 3, 4 };
        private static readonly float[] boxSpeed = new float[] { 0.07f, 0.07f, 0.08f, 0.08f, 0.08f };
        private Vector2 characterPosition;
        private Vector2 characterDirection;
        /// <summary>
        /// 0 while playing; set to 1 on pass or fail, then counted up to 60 by Draw and passed to
        /// drawObject.
        /// </summary>
        private int characterExplosion;
        private Vector2 boxPosition;
        private Vector2 boxDirection;
        private List<Vector2> boxBlocks = new List<Vector2>();
        private int frame;

        public Box(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex) {

            // Marks the border cells of the 30 by 16 map with 1.
            for (int i = 0; i < 30; i++) {
                map[i, 0] = 1;
                map[i, 15] = 1;
            }

            for (int i = 0; i < 16; i++) {
                map[0, i] = 1;
                map[29, i] = 1;
            }
        }

        public override void Update(GameTime gameTime) {
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive) {
                base.Update(gameTime);
                return;
            }

            if (gameType == GameType.Demo) {
                // In Demo the character eases a tenth of the way toward the box centre each
                // update, and no pass or fail is ever checked.
                characterPosition = characterPosition * 0.9f + boxPosition * 0.1f;
            }
            else {
                // Damping of 0.8 with an input gain of 0.05 settles at 0.25 times the stick value,
                // so full tilt moves a quarter cell per update.
                characterDirection = characterDirection * 0.8f + new Vector2(Input.amountLeftThumbstickX(playerIndex, true), -Input.amountLeftThumbstickY(playerIndex, true)) * 0.05f;

                characterPosition += characterDirection;
            }

            frame++;

            Vector2 change = boxDirection * boxSpeed[(int)gameType] * UsefulStuff.transition(0, accelerationFrames, frame, false, false, 1f);

            boxPosition += change;

            // Keeps the box centre at least radius plus 1.5 cells from each edge, e.g. X within
            // 6.5 to 23.5 at radius 5; a breach undoes that axis's step and flips its direction.
            if (boxPosition.X < boxRadius[(int)gameType] + 1.5f || boxPosition.X > 30 - boxRadius[(int)gameType] - 1.5f) {
                boxPosition.X -= change.X;
                boxDirection.X = -boxDirection.X;
            }
            if (boxPosition.Y < boxRadius[(int)gameType] + 1.5f || boxPosition.Y > 16 - boxRadius[(int)gameType] - 1.5f) {
                boxPosition.Y -= change.Y;
                boxDirection.Y = -boxDirection.Y;
            }

            boxDirection.X += (float)(random.NextDouble() * 0.2 - 0.1);
            boxDirection.Y += (float)(random.NextDouble() * 0.2 - 0.1);
            // Renormalising after the jitter keeps the heading unit length, so speed comes only
            // from boxSpeed and the transition factor.
            boxDirection.Normalize();

            if (gameType != MiniGame.GameType.Demo) {
                for (int i = 0; i < boxBlocks.Count; i++) {
                    // Returning here skips the pass check, so a hit on the last frame still fails.
                    if (Vector2.Distance(boxPosition + boxBlocks[i], characterPosition) < 1) {
                        characterExplosion = 1;
                        fail();
                        base.Update(gameTime);
                        return;
                    }
                }

                if (frame >= passFrames) {
                    pass();
                    characterExplosion = 1;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass) {
                base.Draw(gameTime);
                return;
            }

            activateRenderTarget();
            drawMap();

            for (int i = 0; i < boxBlocks.Count; i++) {
                drawObject(ImageType.Block, boxPosition.X + boxBlocks[i].X, boxPosition.Y + boxBlocks[i].Y, Color.Tomato, 1, 0);
            }

            drawObject(ImageType.Block, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1, characterExplosion);

            // Advances once per draw, not per update, and stops at 60.
            if (characterExplosion > 0 && characterExplosion < 60) {
                characterExplosion++;
            }
            base.Draw(gameTime);
        }

        public void regenerate(MiniGame.GameType gameType) {
            reset(gameType);

            characterPosition = new Vector2(15, 8);
            characterDirection = Vector2.Zero;

            boxPosition = new Vector2(15, 8);
            boxDirection = new Vector2((float)(random.NextDouble() * 2 - 1), (float)(random.NextDouble() * 2 - 1));
            boxDirection.Normalize();

            boxBlocks.Clear();
            for (int i = -boxRadius[(int)gameType]; i <= boxRadius[(int)gameType]; i++) {
                boxBlocks.Add(new Vector2(i, -boxRadius[(int)gameType]));
                boxBlocks.Add(new Vector2(i, boxRadius[(int)gameType]));

                // Side cells skip the two end values so the corners are not added twice.
                if (i > -boxRadius[(int)gameType] && i < boxRadius[(int)gameType]) {
                    boxBlocks.Add(new Vector2(-boxRadius[(int)gameType], i));
                    boxBlocks.Add(new Vector2(boxRadius[(int)gameType], i));
                }
            }

            characterExplosion = 0;
            frame = 0;
        }

        protected override void additionalUpdate() {
            if (!passed && !failed) {
                // Update only forwards gameTime to base.Update, so null is passed here.
                Update(null);
            }
            base.additionalUpdate();
        }
    }
}
