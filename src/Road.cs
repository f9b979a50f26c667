/*
 * Runs a road-crossing mini-game with ten cars, one per lane on rows 3 to 12, drifting sideways
 * and wrapping around the screen. regenerate sets each lane's direction, a speed within the game
 * type's bounds, the car lengths and the player's start below the lanes. Update moves the cars on
 * every active update. Outside Demo, it also steps the player, who passes by pressing up from row
 * 1 and fails on overlapping a car. Draw renders cars, map and player, and is the only place the
 * explosion counter advances.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace MinigameMarathon
{
    public class Road : MiniGame, IMiniGame
    {
        /// <summary>
        /// Per game type (cast to int as the index), the lower and upper car speed in cells per
        /// update; e.g. type 0 gives 0.1 to 0.2.
        /// </summary>
        static readonly float[] carMinimumSpeeds = { 0.1f, 0.15f, 0.1875f, 0.2125f, 0.2125f };
        static readonly float[] carMaximumSpeeds = { 0.2f, 0.25f, 0.2875f, 0.3125f, 0.3125f };

        Vector2 position;
        int characterMovingX, characterMovingY;
        int characterBlockExplosion;

        /// <summary>
        /// Car i runs in lane i at Y = i + 3.5. cars[i].X is its first block, with blocks at X, X+1
        /// … X+length−1.
        /// </summary>
        Vector2[] cars = new Vector2[10];
        float[] carSpeeds = new float[10];
        int[] carLengths = new int[10];

        #region Loaded

        public Road(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            // The top row gets 3 (its corners stay 1 from the next loop): it is the edge the
            // player passes through. The other edges are 1.
            for (int i = 1; i < 29; i++)
            {
                map[i, 0] = 3;
                map[i, 15] = 1;
            }
            for (int i = 0; i < 16; i++)
            {
                map[0, i] = 1;
                map[29, i] = 1;
            }
        }

        #endregion

        #region Update

        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            // Move cars 
            for (int i = 0; i < cars.Length; i++)
            {
                // A car leaving one side reappears on the other. Moving right, it jumps at X 30 to
                // −length+1.5, putting its last block at 0.5, which Draw skips; e.g. length 4
                // wraps to −2.5. Moving left, it jumps to 30 once its last block is below 0.5.
                cars[i].X += carSpeeds[i];
                if (cars[i].X >= 30)
                    cars[i].X = -carLengths[i] + 1.5f;
                else if (cars[i].X < -carLengths[i] + 1.5f)
                    cars[i].X = 30;
            }

            // Move player with keys
            if (gameType != GameType.Demo)
            {
                int x, y;
                if (characterMovingX == 0 && characterMovingY == 0)
                {
                    x = (int)position.X; y = (int)position.Y;
                    if (y < 14 && Input.movingDown(false, playerIndex))
                        characterMovingY++;
                    else if (Input.movingUp(false, playerIndex))
                        if (y > 1)
                            characterMovingY--;
                        else
                        {
                            // Pressing up on row 1 passes at once. Returning here skips the car
                            // test for this update.
                            pass();
                            characterBlockExplosion = 1;
                            base.Update(gameTime);
                            return;
                        }
                    else if (x > 1 && Input.movingLeft(false, playerIndex))
                        characterMovingX--;
                    else if (x < 28 && Input.movingRight(false, playerIndex))
                        characterMovingX++;
                }
                else
                {
                    // Mid-step: six moves of 1/6 cell per step, with the counter reset at ±7.
                    characterMovingX += Math.Sign(characterMovingX);
                    position.X += Math.Sign(characterMovingX) / 6f;
                    characterMovingY += Math.Sign(characterMovingY);
                    position.Y += Math.Sign(characterMovingY) / 6f;
                    if (Math.Abs(characterMovingX) == 7)
                        characterMovingX = 0;
                    if (Math.Abs(characterMovingY) == 7)
                        characterMovingY = 0;
                }
                // Lane i sits at Y = i + 3.5. The ±0.24 window finds the lane or lanes the block
                // currently overlaps, which can be two mid-step. Flooring keeps the rows above lane
                // 0 at negative lanes.
                int start = (int)Math.Floor(position.Y - 3.24f), end = (int)Math.Floor(position.Y - 2.76f);
                // A hit needs horizontal overlap beyond a quarter cell on each side. A car at X
                // 10.5 of length 4 hits a player whose X is strictly between 9.75 and 14.25. Lanes
                // outside 0–9 have no car, and break stops after the first hit.
                for (int i = Math.Min(start, end); i <= Math.Max(start, end); i++)
                    if (i >= 0 && i < cars.Length && position.X + 0.75f > cars[i].X && position.X + 0.25f < cars[i].X + carLengths[i])
                    {
                        characterBlockExplosion = 1;
                        fail();
                        break;
                    }
            }

            base.Update(gameTime);
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }
            activateRenderTarget();

            for (int i = 0; i < cars.Length; i++)
            {
                // Cars clear of both side borders are drawn as one image whose ImageType value is
                // length + 4. Others are drawn block by block, skipping blocks whose X is not
                // strictly between 0.5 and 29.5.
                if (cars[i].X > 1 && cars[i].X < 30 - carLengths[i] - 1)
                    drawObject((MiniGame.ImageType)(carLengths[i] + 4), cars[i].X, cars[i].Y, Color.Tomato, 1, 0);
                else
                    for (int j = 0; j < carLengths[i]; j++)
                        if (cars[i].X + j > 0.5f && cars[i].X + j < 29.5f)
                            drawObject(MiniGame.ImageType.Block, cars[i].X + j, cars[i].Y, Color.Tomato, 1, 0);
            }
            drawMap();
            // In Demo, only cars and map are drawn, as Update moves no player there.
            if (gameType != GameType.Demo)
                drawObject(MiniGame.ImageType.Block, position.X, position.Y, Color.LimeGreen, 1, characterBlockExplosion);

            if (characterBlockExplosion > 0 && characterBlockExplosion < 60)
                characterBlockExplosion++;

            base.Draw(gameTime);
        }

        #endregion

        #region Regenerate

        public void regenerate(GameType gameType)
        {
            reset(gameType);

            // Even lanes start in the left half and move right; odd lanes start in the right half
            // and move left. Speed is uniform between the type's bounds, e.g. type 1 with
            // NextDouble 0.5 gives 0.15 + 0.5 × 0.1 = 0.2 before the sign.
            for (int i = 0; i < carSpeeds.Length; i++)
            {
                carLengths[i] = 4;
                cars[i] = new Vector2((i % 2 == 0 ? random.Next(0, 15) : random.Next(15, 30)) + 0.5f, i + 3.5f);
                carSpeeds[i] = ((float)(random.NextDouble() * (carMaximumSpeeds[(int)gameType] - carMinimumSpeeds[(int)gameType])) + carMinimumSpeeds[(int)gameType]) * (i % 2 == 0 ? 1 : -1);
            }
            // 1000 random transfers of one unit of length. A transfer needs the giver above 3 and
            // the taker below 7, so every length stays in 3–7 and the total stays 40, giving
            // ImageType values 7 to 11 in Draw.
            for (int i = 0; i < 1000; i++)
            {
                int from = random.Next(0, carLengths.Length), to = random.Next(0, carLengths.Length);
                if (from != to)
                    if (carLengths[from] > 3 && carLengths[to] < 7)
                    {
                        carLengths[from]--;
                        carLengths[to]++;
                    }
            }

            // The player starts mid-width on row 13, just below the last lane on row 12.
            position = new Vector2(14.5f, 13.5f);
            characterMovingX = 0;
            characterMovingY = 0;
            characterBlockExplosion = 0;
        }

        #endregion

        #region fodder for AI

        protected override void additionalUpdate()
        {
            if (!passed && !failed)
                Update(null);
            base.additionalUpdate();
        }

        #endregion
    }
}
