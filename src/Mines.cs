/*
 * Runs a minefield game on a 30 by 16 grid. Border cells hold 1, mines hold 2 and open ground
 * holds 0. regenerate builds the field, using floodFill to keep a route from the start corner to
 * the goal corner on which no cell has a mine in its 3×3 block. It then puts the player on cell
 * (1,1) and the goal on (28,14). Update moves the player one cell per six steps, by input or by a
 * random walk in Demo. After each move it passes on the goal or fails when a mine touches the
 * player. Draw shows the goal, the player and, after an explosion, the mines that went off.
 */
namespace MinigameMarathon
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;

    public class Mines : MiniGame, IMiniGame
    {
        /// <summary>
        /// Visit marks for the recursive fill, sized like map. Both flood-fill fields are static,
        /// so every instance shares them; floodFill clears them before each run.
        /// </summary>
        private static bool[,] floodFillResults = new bool[30, 16];
        private static bool floodFillTargetReached;
        /// <summary>
        /// Updates into the current one-cell step, signed by direction. A step sets it to ±1, each
        /// later Update grows it by one until it reaches ±7, and then it drops back to 0. Zero on
        /// both axes means the player is standing on a cell.
        /// </summary>
        private int characterMovingX, characterMovingY;
        /// <summary>
        /// Cells of mines that went off, kept as parallel lists for Draw.
        /// </summary>
        private List<int> mineX = new List<int>();
        private List<int> mineY = new List<int>();
        /// <summary>
        /// Player centre in cell units; it starts at 1.5, so (int) of each axis gives the cell
        /// index.
        /// </summary>
        private Vector2 position;
        private int targetX, targetY;
        /// <summary>
        /// Explosion animation counters: 0 means none; otherwise Draw advances them from 1 and
        /// holds them at 60.
        /// </summary>
        private int characterBlockExplosion, targetBlockExplosion, mineExplosion;
        /// <summary>
        /// Demo walk direction: 0 left, 1 right, 2 up, 3 down, and -1 for none chosen yet.
        /// </summary>
        private int demoDirection;

        public Mines(Game game, int playerIndex, int minigameIndex) :
            base(game, playerIndex, false, minigameIndex)
        {
            // Border cells become 1; regenerate writes only cells 1..28 by 1..14, so the border
            // stays.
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
            // While loading, inactive, paused, showing instructions, fading, showing a message or
            // unfocused, only the base update runs.
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            if (characterMovingX == 0 && characterMovingY == 0)
            {
                int x = (int)position.X, y = (int)position.Y;

                if (gameType == GameType.Demo)
                {
                    // Picks random directions until the next cell is 0 and no cell in its 3×3
                    // block is a mine; the initial -1 forces a first pick. The wall test comes
                    // first and short-circuits, so the neighbour reads happen only for an interior
                    // cell and stay inside the array. For example, at (5,3) going right it checks
                    // (6,3) and then x 5..7, y 2..4. A direction is kept until it is blocked.
                    while (demoDirection == -1 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0), y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0)] != 0 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0) - 1, y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0) - 1] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0) - 1, y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0)] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0) - 1, y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0) + 1] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0), y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0) - 1] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0), y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0)] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0), y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0) + 1] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0) + 1, y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0) - 1] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0) + 1, y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0)] == 2 ||
                        map[x + (demoDirection == 0 ? -1 : demoDirection == 1 ? 1 : 0) + 1, y + (demoDirection == 2 ? -1 : demoDirection == 3 ? 1 : 0) + 1] == 2)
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
                else
                {
                    // Only one axis moves per step, and down wins when several inputs are held.
                    // The bounds keep the player on cells 1..28 by 1..14.
                    if (y < 14 && Input.movingDown(false, playerIndex))
                        characterMovingY++;
                    else if (y > 1 && Input.movingUp(false, playerIndex))
                        characterMovingY--;
                    else if (x > 1 && Input.movingLeft(false, playerIndex))
                        characterMovingX--;
                    else if (x < 28 && Input.movingRight(false, playerIndex))
                        characterMovingX++;
                }
            }
            else
            {
                // The counter runs from ±2 to ±7, which adds six sixths, so each step moves
                // exactly one cell over six Updates. The Update that started the step moved
                // nothing. Math.Sign of 0 leaves the idle axis alone.
                characterMovingX += Math.Sign(characterMovingX);
                position.X += Math.Sign(characterMovingX) / 6.0f;
                characterMovingY += Math.Sign(characterMovingY);
                position.Y += Math.Sign(characterMovingY) / 6.0f;

                if (Math.Abs(characterMovingX) == 7)
                    characterMovingX = 0;
                if (Math.Abs(characterMovingY) == 7)
                    characterMovingY = 0;
            }

            // These checks run on every Update in which the player stands still, including the one
            // where a step ends; Demo never passes or fails.
            if (characterMovingX == 0 && characterMovingY == 0 && gameType != GameType.Demo)
            {
                // The goal is tested before the mines, so standing on it passes.
                if ((int)position.X == targetX && (int)position.Y == targetY)
                {
                    characterBlockExplosion = 1;
                    targetBlockExplosion = 1;
                    pass();
                }
                else
                {
                    // Any non-zero cell in the 3×3 block around the player is a mine; the range
                    // test skips the border, which also holds 1. Each hit cell is cleared and
                    // recorded, so later checks do not find it again, and fail runs only for the
                    // first explosion.
                    for (int x = -1; x <= 1; x++)
                        for (int y = -1; y <= 1; y++)
                            if ((int)position.X + x > 0 && (int)position.X + x < 29 && (int)position.Y + y > 0 && (int)position.Y + y < 15 &&
                                map[(int)position.X + x, (int)position.Y + y] != 0)
                            {
                                if (mineExplosion == 0)
                                {
                                    mineExplosion = 1;
                                    fail();
                                    characterBlockExplosion = 1;
                                }
                                map[(int)position.X + x, (int)position.Y + y] = 0;
                                mineX.Add((int)position.X + x);
                                mineY.Add((int)position.Y + y);
                            }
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

            // Only the mines that went off are drawn here, and only once an explosion has started.
            if (mineExplosion > 0)
                for (int i = 0; i < mineX.Count; i++)
                    drawObject(ImageType.Block, mineX[i] + 0.5f, mineY[i] + 0.5f, Color.Tomato, 1.0f, mineExplosion);

            // Cell indexes get 0.5 added to reach the cell centre; position already is a centre.
            drawObject(ImageType.Block, targetX + 0.5f, targetY + 0.5f, Color.Yellow, 1.0f, targetBlockExplosion);
            drawObject(ImageType.Block, position.X, position.Y, Color.LimeGreen, 1.0f, characterBlockExplosion);

            // The counters advance once per drawn frame, not per Update, and stop at 60.
            if (characterBlockExplosion > 0 && characterBlockExplosion < 60)
                characterBlockExplosion++;
            if (targetBlockExplosion > 0 && targetBlockExplosion < 60)
                targetBlockExplosion++;
            if (mineExplosion > 0 && mineExplosion < 60)
                mineExplosion++;

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType)
        {
            reset(gameType);

            // Puts a mine in every interior cell except the start block (x and y at most 2) and
            // the goal block (x at least 27, y at least 13).
            for (int x = 1; x < 29; x++)
                for (int y = 1; y < 15; y++)
                    map[x, y] = (x > 2 || y > 2) && (x < 27 || y < 13) ? 2 : 0;

            if (gameType == GameType.Easy || gameType == GameType.Tricky)
            {
                // For Easy and Tricky, cells more than 8 from the centre (15,8) outside the
                // two corner bands become temporary walls. This carves a round open middle.
                Vector2 location = new Vector2(15, 8);

                for (int x = 1; x < 29; x++)
                    for (int y = 1; y < 15; y++)
                        if ((x > 10 || y > 10) && (x < 20 || y < 6) && Vector2.Distance(new Vector2(x, y), location) > 8)
                            map[x, y] = 99;
            }
            else if (gameType == GameType.Devious)
            {
                // Devious: 99 in column 10, rows 1–5, and in column 20, rows 13 down to 9.
                for (int i = 1; i < 6; i++)
                {
                    map[10, i] = 99;
                    map[20, 16 - i - 1] = 99;
                }
            }
            else if (gameType == GameType.RockHard || gameType == GameType.Demo)
            {
                // RockHard and Demo: column 10, rows 1–8, and column 20, rows 13 down to 6,
                // followed by scattered single cells.
                for (int i = 1; i < 9; i++)
                {
                    map[10, i] = 99;
                    map[20, 16 - i - 1] = 99;
                }
                // Each row picks one or two fixed columns by i % 4; for example, row 4 gets 9 and
                // 25, and row 5 gets 17.
                for (int i = 1; i < 15; i++)
                {
                    if (i % 4 == 0)
                    {
                        map[9, i] = 99;
                        map[25, i] = 99;
                    }
                    else if (i % 4 == 1)
                        map[17, i] = 99;
                    else if (i % 4 == 2)
                        map[13, i] = 99;
                    else
                    {
                        map[21, i] = 99;
                        map[5, i] = 99;
                    }
                }
                // Marks top-row cells at x = 6, 12, 18, 24 and bottom-row cells at x = 1, 7, 13,
                // 19.
                for (int i = 1; i < 25; i++)
                {
                    if (i % 6 == 0)
                        map[i, 1] = 99;
                    else if (i % 6 == 1)
                        map[i, 14] = 99;
                }
                // Marks column 1 at rows 4 and 8, and column 28 at rows 2, 6 and 10.
                for (int i = 1; i < 11; i++)
                {
                    if (i % 4 == 0)
                        map[1, i] = 99;
                    else if (i % 4 == 2)
                        map[28, i] = 99;
                }
            }

            // Clears random mine cells one at a time until the fill reaches (27,13). Cells at 99
            // are above 1, so the fill cannot pass them and this loop never picks them, which
            // forces the route around them.
            do
            {
                floodFill(2, 2, 27, 13);

                if (!floodFillTargetReached)
                {
                    int x, y;
                    do
                    {
                        x = random.Next(1, 29);
                        y = random.Next(1, 15);
                    } while (map[x, y] != 2);

                    map[x, y] = 0;
                }
            } while (!floodFillTargetReached);

            // The held cells become ordinary mines only after the route exists.
            for (int x = 1; x < 29; x++)
                for (int y = 1; y < 15; y++)
                    if (map[x, y] == 99)
                        map[x, y] = 2;

            // Puts mines back on each open cell, keeping one only if the route stays open.
            // Easy and Tricky try every cell, other modes try about half, so those leave more
            // open ground. Each try runs a full flood fill.
            for (int x = 1; x < 29; x++)
                for (int y = 1; y < 15; y++)
                    if ((x > 2 || y > 2) && (x < 27 || y < 13) && map[x, y] == 0 &&
                        (gameType == GameType.Easy || gameType == GameType.Tricky || (
                        gameType != GameType.Easy && gameType != GameType.Tricky && random.Next(2) == 0)))
                    {
                        map[x, y] = 2;
                        floodFill(2, 2, 27, 13);
                        if (!floodFillTargetReached)
                            map[x, y] = 0;
                    }

            if (gameType == GameType.Easy)
            {
                // Easy only: around about 3 in 4 open cells, all nearby mines are marked and
                // then cleared, which thins the field a lot.
                for (int x = 1; x < 29; x++)
                    for (int y = 1; y < 15; y++)
                        if (map[x, y] == 0 && random.Next(4) <= 2)
                            for (int x2 = -1; x2 <= 1; x2++)
                                for (int y2 = -1; y2 <= 1; y2++)
                                    if (map[x + x2, y + y2] == 2)
                                        map[x + x2, y + y2] = 99;

                // The marks are cleared only in this second pass, so cells emptied by the thinning
                // did not count as open in the first pass, and the clearing does not spread.
                for (int x = 1; x < 29; x++)
                    for (int y = 1; y < 15; y++)
                        if (map[x, y] == 99)
                            map[x, y] = 0;
            }

            // Both the player start and the goal lie inside the clear corner blocks.
            position.X = 1.5f; 
            position.Y = 1.5f;
            targetX = 28;
            targetY = 14;
            characterMovingX = 0; 
            characterMovingY = 0;
            characterBlockExplosion = 0; 
            targetBlockExplosion = 0; 
            mineExplosion = 0;
            mineX.Clear(); 
            mineY.Clear();
            // -1 makes the Demo walk choose a direction on its first step.
            demoDirection = -1;
        }

        /// <summary>
        /// Leaves its answer in floodFillTargetReached; the visit marks are reset so each call
        /// starts fresh.
        /// </summary>
        private void floodFill(int X, int Y, int targetX, int targetY)
        {
            for (int x = 0; x < 30; x++)
                for (int y = 0; y < 16; y++)
                    floodFillResults[x, y] = false;

            floodFillTargetReached = false;

            recursiveFloodFill(X, Y, targetX, targetY);
        }

        /// <summary>
        /// Depth-first search over cells where a player would be safe. A cell is entered only if it
        /// lies in 1..28 by 1..14, is unvisited, and all nine cells of its 3×3 block are at most 1;
        /// border walls count as clear, but mines and 99 do not. The target counts as reached
        /// before that test. Neighbours are tried right, down, left, then up, and every branch
        /// stops once the target is found.
        /// </summary>
        private void recursiveFloodFill(int X, int Y, int targetX, int targetY)
        {
            if (floodFillTargetReached)
                return;
            else if (X == targetX && Y == targetY)
            {
                floodFillTargetReached = true;
                return;
            }

            if (X <= 0 || X >= 29 || Y <= 0 || Y >= 15)
                return;
            else if (!floodFillResults[X, Y] &&
                map[X - 1, Y - 1] <= 1 && map[X, Y - 1] <= 1 && map[X + 1, Y - 1] <= 1 &&
                map[X - 1, Y] <= 1 && map[X, Y] <= 1 && map[X + 1, Y] <= 1 &&
                map[X - 1, Y + 1] <= 1 && map[X, Y + 1] <= 1 && map[X + 1, Y + 1] <= 1)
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

        /// <summary>
        /// While neither pass nor fail has happened, runs one more Update step with a null
        /// GameTime, which this class's own Update logic does not read.
        /// </summary>
        protected override void additionalUpdate()
        {
            if (!passed && !failed)
                Update(null);

            base.additionalUpdate();
        }
    }
}
