/*
 * Runs a maze mini-game on a 30×16 grid held in map, where only 0 is open. regenerate carves a
 * random maze and places the player and target. Update steps the player's block one cell at a time
 * from cell (1,1), passing it at the target cell (28,14) or failing it when it lands on a non-zero
 * cell. Draw renders the maze, target and player. Generation opens random walls until floodFill
 * finds a path from (2,2) to (27,13), then walls open cells back in as long as that path survives.
 * Along the way, value 99 keeps chosen cells out of the carving.
 */
#region Using Statements
using System;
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
    public class Maze : MiniGame, IMiniGame
    {
        /// <summary>
        /// Step counters: 0 when idle and ±1 when a step starts. Each later update adds the sign
        /// and moves position 1/6 cell, so a counter runs ±2 to ±7 over six updates and covers
        /// exactly one cell before it is reset.
        /// </summary>
        int characterMovingX, characterMovingY;
        /// <summary>
        /// Player centre in grid units: cell (1,1) is at (1.5, 1.5), so casting to int gives the
        /// current cell.
        /// </summary>
        Vector2 position;
        /// <summary>
        /// Shared by every Maze instance. floodFill clears the flag and the visit grid first, so
        /// they only hold meaningful results right after a call; the grid matches map's 30×16 size.
        /// </summary>
        static bool floodFillTargetReached;
        static bool[,] floodFillResults = new bool[30, 16];
        /// <summary>
        /// Goal cell as integer indices, set to (28,14) by regenerate.
        /// </summary>
        int targetX, targetY;
        /// <summary>
        /// Explosion animation counters: 0 means none. Update sets 1 on pass or fail, and Draw
        /// advances them up to 60.
        /// </summary>
        int characterBlockExplosion, targetBlockExplosion;
        /// <summary>
        /// Demo walking direction: 0 left, 1 right, 2 up, 3 down. -1 forces a fresh random pick.
        /// </summary>
        int demoDirection;

        #region Loaded

        public Maze(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            // Marks the outer ring of cells as 1. regenerate only rewrites cells 1–28 by 1–14, so
            // this ring persists and keeps demo moves and flood fill inside the grid.
            for (int i = 0; i < 30; i++)
            {
                map[i, 0] = 1;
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
            // While loading, paused, showing instructions or a message, fading out or with the
            // window inactive, game state is frozen and only the base update runs.
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            // Move player with keys, or demo
            if (characterMovingX == 0 && characterMovingY == 0)
            {
                int x = (int)position.X, y = (int)position.Y;
                if (gameType == GameType.Demo)
                {
                    // Keeps the current direction while the next cell that way is open (0);
                    // otherwise it draws random directions until one points at an open cell. The
                    // ring of 1s keeps the neighbour index inside the grid.
                    while (demoDirection == -1 || map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0), y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0)] != 0)
                        demoDirection = random.Next(4);
                    if (demoDirection == 0)
                        characterMovingX--;
                    else if (demoDirection == 1)
                        characterMovingX++;
                    else if (demoDirection == 2)
                        characterMovingY--;
                    else if (demoDirection == 3)
                        characterMovingY++;
                }
                else if (y < 14 && Input.movingDown(false, playerIndex))
                    characterMovingY++;
                else if (y > 1 && Input.movingUp(false, playerIndex))
                    characterMovingY--;
                else if (x > 1 && Input.movingLeft(false, playerIndex))
                    characterMovingX--;
                else if (x < 28 && Input.movingRight(false, playerIndex))
                    characterMovingX++;
            }
            else
            {
                // Mid-step: a non-zero counter gains one in its own sign and position moves 1/6
                // cell. A zero counter adds nothing, so only the axis being stepped moves.
                characterMovingX += Math.Sign(characterMovingX);
                position.X += Math.Sign(characterMovingX) / 6f;
                characterMovingY += Math.Sign(characterMovingY);
                position.Y += Math.Sign(characterMovingY) / 6f;
                if (Math.Abs(characterMovingX) == 7)
                    characterMovingX = 0;
                if (Math.Abs(characterMovingY) == 7)
                    characterMovingY = 0;
            }

            // The outcome is checked only between steps and never in Demo. Input checks only the
            // grid bounds, not walls, so walking into a wall fails once the step lands.
            if (characterMovingX == 0 && characterMovingY == 0 && gameType != GameType.Demo)
                if ((int)position.X == targetX && (int)position.Y == targetY)
                {
                    characterBlockExplosion = 1;
                    targetBlockExplosion = 1;
                    pass();
                }
                else if (map[(int)position.X, (int)position.Y] != 0)
                {
                    characterBlockExplosion = 1;
                    fail();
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

            drawMap();
            // The target is stored as a cell index, so 0.5 is added to draw it at the cell centre;
            // the player position already includes that offset.
            drawObject(MiniGame.ImageType.Block, targetX + 0.5f, targetY + 0.5f, Color.Yellow, 1, targetBlockExplosion);
            drawObject(MiniGame.ImageType.Block, position.X, position.Y, Color.LimeGreen, 1, characterBlockExplosion);

            // Explosion frames advance once per drawn frame, not per update, and stop at 60.
            if (characterBlockExplosion > 0 && characterBlockExplosion < 60)
                characterBlockExplosion++;
            if (targetBlockExplosion > 0 && targetBlockExplosion < 60)
                targetBlockExplosion++;

            base.Draw(gameTime);
        }

        #endregion

        #region Regenerate

        public void regenerate(GameType gameType)
        {
            reset(gameType);

            // Fills the interior with walls (2), leaving 2×2 clearings at the start (cells 1–2,
            // 1–2) and the goal (27–28, 13–14).
            for (int i = 1; i < 29; i++)
                for (int j = 1; j < 15; j++)
                    map[i, j] = (i <= 2 && j <= 2) || (i >= 27 && j >= 13) ? 0 : 2;

            // Tricky or easier maze: outer area bounded
            if ((int)gameType == 0 || gameType == GameType.Tricky)
            {
                // Marks every cell more than 8 from (15,8) as 99, except in the top-left block (x
                // ≤ 10, y ≤ 10) and the bottom-right block (x ≥ 20, y ≥ 6). Random openings
                // therefore never reach the far top-right and bottom-left, e.g. cell (28,1) at
                // distance about 14.8.
                Vector2 centre = new Vector2(15, 8);
                for (int x = 1; x < 29; x++)
                    for (int y = 1; y < 15; y++)
                        if (x > 10 || y > 10)
                            if (x < 20 || y < 6)
                                if (Vector2.Distance(new Vector2(x, y), centre) > 8)
                                    map[x, y] = 99;
            }
            // Devious maze: central forbidden zone
            else if (gameType == GameType.Devious)
                for (int i = 1; i < 20; i++)
                {
                    // Row 5 is blocked for x 1 to 19 and row 11 for x 28 down to 10. A path must
                    // cross row 5 at x 20 or more and row 11 at x 9 or less, zigzagging across the
                    // grid.
                    map[i, 5] = 99;
                    map[30 - i - 1, 11] = 99;
                }
            // RockHard maze: dividing wall with gaps
            else if (gameType == GameType.RockHard || gameType == GameType.Demo)
            {
                // Columns 11 and 19 become full-height barriers. Row 5 is blocked for x 1 to 27
                // and row 11 for x 2 to 28, leaving crossings only at x 28 and x 1 respectively.
                for (int i = 1; i < 15; i++)
                {
                    map[11, i] = 99;
                    map[19, 16 - i - 1] = 99;
                }
                for (int i = 1; i < 28; i++)
                {
                    map[i, 5] = 99;
                    map[30 - i - 1, 11] = 99;
                }
                // Opens one cell in each barrier column per band: rows 2–3 above row 5, row 9
                // between rows 5 and 11, and rows 12–13 below row 11. Together with the row
                // crossings, this forces a snaking route.
                map[11, random.Next(2, 4)] = 0;
                map[11, random.Next(7, 8) + 2] = 0;
                map[11, random.Next(12, 14)] = 0;
                map[19, random.Next(2, 4)] = 0;
                map[19, random.Next(7, 8) + 2] = 0;
                map[19, random.Next(12, 14)] = 0;
            }

            // Opens 24 random wall cells. Only value 2 is picked, so cells marked 99 stay closed.
            int targetSearchX = -1, targetSearchY = -1;
            for (int i = 0; i < 24; i++)
            {
                do
                {
                    targetSearchX = random.Next(1, 29); targetSearchY = random.Next(1, 15);
                } while (map[targetSearchX, targetSearchY] != 2);
                map[targetSearchX, targetSearchY] = 0;
            }

            // After each failed search, opens one more random wall cell until a path links (2,2)
            // to (27,13). The loop only ends once floodFill reports the target reached.
            do
            {
                // Everything up to now was "random," so see if it works
                floodFill(2, 2, 27, 13);
                // If not, do something reasonable, and repeat
                if (!floodFillTargetReached)
                {
                    do
                    {
                        targetSearchX = random.Next(1, 29);
                        targetSearchY = random.Next(1, 15);
                    } while (map[targetSearchX, targetSearchY] != 2);
                    map[targetSearchX, targetSearchY] = 0;
                }
            } while (!floodFillTargetReached);

            // Once a path exists, the reserved cells become ordinary walls again.
            for (int i = 1; i < 29; i++)
                for (int j = 1; j < 15; j++)
                    if (map[i, j] == 99)
                        map[i, j] = 2;

            // This modifies the maze so it is more or less as challenging all over

            // Run through all empty spaces in the maze...
            for (int x = 1; x < 29; x++)
                for (int y = 1; y < 15; y++)
                    if (x > 2 || y > 2)
                        if (x < 27 || y < 13)
                            if (map[x, y] == 0)
                            {
                                // On harder mazes, only try some of the spaces
                                if ((int)gameType != 0 && gameType != GameType.Tricky)
                                    if (random.Next(gameType == GameType.RockHard ? 2 : 3) != 0)
                                        continue;
                                // Fill that space, but if that results in the maze being broken, undo
                                map[x, y] = 2;
                                // Each candidate is walled in and kept only if the start still
                                // reaches the goal; otherwise it is reopened, so the corners stay
                                // connected throughout. Harder types try only 1 in 2 (RockHard) or
                                // 1 in 3 of the cells.
                                floodFill(2, 2, 27, 13);
                                if (!floodFillTargetReached)
                                    map[x, y] = 0;
                            }

            // Easier maze: create huge wall sections and clear some small blocks left
            if ((int)gameType == 0)
            {
                // For type 0, each open cell with chance 3 in 4 (random.Next(4) gives 0–3) marks
                // the walls in its 3×3 block as 99 rather than 0. Cells opened this way do not
                // spread the clearing further in the same scan. The border holds 1 and is
                // untouched.
                for (int x = 1; x < 29; x++)
                    for (int y = 1; y < 15; y++)
                        if (map[x, y] == 0 && random.Next(4) <= 2)
                            for (int x2 = -1; x2 <= 1; x2++)
                                for (int y2 = -1; y2 <= 1; y2++)
                                    if (map[x + x2, y + y2] == 2)
                                        map[x + x2, y + y2] = 99;
                // All marked cells open at once, widening the corridors.
                for (int x = 1; x < 29; x++)
                    for (int y = 1; y < 15; y++)
                        if (map[x, y] == 99)
                            map[x, y] = 0;
            }

            // The player starts at the centre of cell (1,1) and the target is cell (28,14), both
            // inside the clearings. A demoDirection of -1 makes the demo pick a direction
            // immediately.
            position.X = 1.5f;
            position.Y = 1.5f;
            targetX = 28;
            targetY = 14;
            characterMovingX = 0;
            characterMovingY = 0;
            characterBlockExplosion = 0;
            targetBlockExplosion = 0;
            demoDirection = -1;
        }

        #region Flood fill

        /// <summary>
        /// Sets floodFillTargetReached when the start reaches the target through cells of value 0
        /// by four-way moves. The shared flag and visit grid are reset first, since an earlier
        /// search leaves them set.
        /// </summary>
        void floodFill(int X, int Y, int targetX, int targetY)
        {
            for (int x = 0; x < 30; x++)
                for (int y = 0; y < 16; y++)
                    floodFillResults[x, y] = false;
            floodFillTargetReached = false;
            recursiveFloodFill(X, Y, targetX, targetY);
        }
        /// <summary>
        /// Depth-first search that unwinds as soon as the flag is set. The target test comes before
        /// the map test, so the target only needs to be next to an open cell. Recursion depth is
        /// bounded by the number of open cells.
        /// </summary>
        void recursiveFloodFill(int X, int Y, int targetX, int targetY)
        {
            if (floodFillTargetReached)
                return;

            // If we've found our spot, say so, and terminate recursion
            if (X == targetX && Y == targetY)
            {
                floodFillTargetReached = true;
                return;
            }

            // Check for range
            if (X < 0 || X >= 30 || Y < 0 || Y >= 16)
                return;

            // If we haven't been here before, and it's valid, keep going
            if (!floodFillResults[X, Y] && map[X, Y] == 0)
            {
                floodFillResults[X, Y] = true;
                recursiveFloodFill(X + 1, Y, targetX, targetY);
                if (!floodFillTargetReached)
                    recursiveFloodFill(X, Y + 1, targetX, targetY);
                if (!floodFillTargetReached)
                    recursiveFloodFill(X - 1, Y, targetX, targetY);
                if (!floodFillTargetReached)
                    recursiveFloodFill(X, Y - 1, targetX, targetY);
            }
        }

        #endregion

        #endregion

        #region fodder for AI

        /// <summary>
        /// While the round is undecided, runs one more Update step on each call. Update uses
        /// gameTime only to forward it to base.Update.
        /// </summary>
        protected override void additionalUpdate()
        {
            if (!passed && !failed)
                Update(null);
            base.additionalUpdate();
        }

        #endregion
    }
}
