/*
 * Runs a block-pushing puzzle in which the player's block moves through a grid of obstacles and
 * wins by stepping into the goal cell at (27, 13). The player pushes a single obstacle one cell
 * when the cell beyond it is empty. regenerate lays out a checkerboard of obstacles with open
 * corners at the start and goal, plus extra fixed blocks that depend on the game type. Update
 * starts a one-cell move on input and animates it, with any pushed block, over six updates. After
 * each completed move, Update fails the game if the player's and the goal's open regions are not
 * joined and either region has no block left to push. Draw renders the map with the pushed block
 * offset, then the goal and the player.
 */
using System;
using Microsoft.Xna.Framework;

namespace MinigameMarathon
{
    public class Push : MiniGame, IMiniGame
    {
        /// <summary>
        /// Centre of the player's block in cell units; casting to int gives its cell, so the start
        /// (2.5, 2.5) is cell (2, 2).
        /// </summary>
        private Vector2 position;
        /// <summary>
        /// Movement counters are 0 when idle; a move sets one of them to ±1, and each later update
        /// moves it one further from zero until it reaches ±7.
        /// </summary>
        private int characterMovingX, characterMovingY, characterBlockExplosion, targetBlockExplosion;
        /// <summary>
        /// Marks the cells reached by the last flood fill; it is static, so all Push instances
        /// share it, and puzzlePossible clears it before each fill.
        /// </summary>
        private static bool[,] floodFillResults = new bool[30, 16];
        private bool floodFillTargetReached;
        /// <summary>
        /// The cell the pushed block has already been written to in the map, or -1 when nothing is
        /// scrolling; the scroll amounts are its draw offset in cells, starting at -1 or 1 toward
        /// its old cell and shrinking to 0.
        /// </summary>
        private int scrollingBlockX, scrollingBlockY;
        private float blockScrollXAmount, blockScrollYAmount;

        /// <summary>
        /// Marks the outer ring of the 30 by 16 map with 1; the movement limits in Update keep the
        /// player inside it.
        /// </summary>
        public Push(Game game, int playerIndex, int minigameIndex)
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
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            bool moved = false;
            // Input is read only when no move is in progress, so each one-cell move finishes
            // before the next one starts.
            if (characterMovingX == 0 && characterMovingY == 0)
            {
                int currentX = (int)this.position.X, currentY = (int)this.position.Y;
                // Demo picks a random direction on each idle update, weighted 2 in 6 down, 1 up, 1
                // left and 2 right.
                int demoDirection = (gameType == GameType.Demo) ? random.Next(6) : -1; // 0 = down, 1 = down, 2 = up, 3 = left, 4 = right, 5 = right

                // check for input
                if (currentY < 14 && ((gameType != GameType.Demo && Input.movingDown(false, playerIndex)) || (demoDirection == 0 || demoDirection == 1))) // moving down
                {
                    // Stepping into the goal from any side passes at once, before the emptiness
                    // test below, so the goal, itself a block cell, is never pushed.
                    if (gameType != GameType.Demo && currentX == 27 && currentY + 1 == 13) // goal
                    {
                        pass();
                        characterBlockExplosion = 1;
                        targetBlockExplosion = 1;
                        map[27, 13] = MiniGame.emptyCell;
                        base.Update(gameTime);
                        return;
                    }
                    // A free cell starts a plain move; otherwise a nonzero cell with a free cell
                    // beyond it is pushed, and currentY < 13 keeps the pushed block above the
                    // bottom border.
                    if (map[currentX, currentY + 1] == 0)
                        characterMovingY++;
                    else if (currentY < 13 && map[currentX, currentY + 1] > 0 && map[currentX, currentY + 2] == 0)
                    {
                        // The map holds the block in its new cell at once, so drawMap gets a Y
                        // offset of -1 to draw it one cell back, and the animation branch raises
                        // that offset by 1/6 per update to 0, in step with the player.
                        map[currentX, currentY + 2] = map[currentX, currentY + 1];
                        map[currentX, currentY + 1] = 0;
                        scrollingBlockX = currentX; scrollingBlockY = currentY + 2;
                        blockScrollXAmount = 0; blockScrollYAmount = -1;
                        characterMovingY++;
                        GameControl.playPushSound = true;
                    }
                }
                else if (currentY > 1 && ((gameType != GameType.Demo && Input.movingUp(false, playerIndex)) || demoDirection == 2)) // moving up
                {
                    if (gameType != GameType.Demo && currentX == 27 && currentY - 1 == 13) // goal
                    {
                        pass();
                        characterBlockExplosion = 1;
                        targetBlockExplosion = 1;
                        map[27, 13] = MiniGame.emptyCell;
                        base.Update(gameTime);
                        return;
                    }
                    if (map[currentX, currentY - 1] == 0)
                        characterMovingY--;
                    else if (currentY > 2 && map[currentX, currentY - 1] > 0 && map[currentX, currentY - 2] == 0)
                    {
                        // Same push as the downward case, mirrored; the offset starts at +1
                        // because the block moved toward smaller Y.
                        map[currentX, currentY - 2] = map[currentX, currentY - 1];
                        map[currentX, currentY - 1] = 0;
                        scrollingBlockX = currentX; scrollingBlockY = currentY - 2;
                        blockScrollXAmount = 0; blockScrollYAmount = 1;
                        characterMovingY--;
                        GameControl.playPushSound = true;
                    }
                }
                else if (currentX > 1 && ((gameType != GameType.Demo && Input.movingLeft(false, playerIndex)) || demoDirection == 3)) // moving left
                {
                    if (gameType != GameType.Demo && currentX - 1 == 27 && currentY == 13) // goal
                    {
                        pass();
                        characterBlockExplosion = 1;
                        targetBlockExplosion = 1;
                        map[27, 13] = MiniGame.emptyCell;
                        base.Update(gameTime);
                        return;
                    }
                    // currentX > 2 keeps the pushed block at column 1 or beyond, off the left
                    // border.
                    if (map[currentX - 1, currentY] == 0)
                        characterMovingX--;
                    else if (currentX > 2 && map[currentX - 1, currentY] > 0 && map[currentX - 2, currentY] == 0)
                    {
                        map[currentX - 2, currentY] = map[currentX - 1, currentY];
                        map[currentX - 1, currentY] = 0;
                        scrollingBlockX = currentX - 2; scrollingBlockY = currentY;
                        blockScrollXAmount = 1; blockScrollYAmount = 0;
                        characterMovingX--;
                        GameControl.playPushSound = true;
                    }
                }
                else if (currentX < 28 && ((gameType != GameType.Demo && Input.movingRight(false, playerIndex)) || (demoDirection == 4 || demoDirection == 5))) // moving right
                {
                    if (gameType != GameType.Demo && currentX + 1 == 27 && currentY == 13) // goal
                    {
                        pass();
                        characterBlockExplosion = 1;
                        targetBlockExplosion = 1;
                        map[27, 13] = MiniGame.emptyCell;
                        base.Update(gameTime);
                        return;
                    }
                    // currentX < 27 keeps the pushed block at column 28 or before, off the right
                    // border.
                    if (map[currentX + 1, currentY] == 0)
                        characterMovingX++;
                    else if (currentX < 27 && map[currentX + 1, currentY] > 0 && map[currentX + 2, currentY] == 0)
                    {
                        map[currentX + 2, currentY] = map[currentX + 1, currentY];
                        map[currentX + 1, currentY] = 0;
                        scrollingBlockX = currentX + 2; scrollingBlockY = currentY;
                        blockScrollXAmount = -1; blockScrollYAmount = 0;
                        characterMovingX++;
                        GameControl.playPushSound = true;
                    }
                }
            }
            else
            {
                // On the first animated update a counter goes from ±1 to ±2 and the block moves
                // 1/6; six updates later it reaches ±7, having moved exactly one cell. Math.Sign
                // is 0 on the idle axis, so only the moving axis changes.
                characterMovingX += Math.Sign(characterMovingX);
                this.position.X += Math.Sign(characterMovingX) / 6f;

                characterMovingY += Math.Sign(characterMovingY);
                this.position.Y += Math.Sign(characterMovingY) / 6f;

                // The pushed block's offset moves toward 0 by the same 1/6 as the player moves.
                blockScrollXAmount += Math.Sign(characterMovingX) / 6f;
                blockScrollYAmount += Math.Sign(characterMovingY) / 6f;

                // Completing the move sets moved, so the puzzle check below runs once per move and
                // not on every animated update.
                if (Math.Abs(characterMovingX) == 7)
                {
                    characterMovingX = 0;
                    moved = true;
                    scrollingBlockX = scrollingBlockY = -1; blockScrollXAmount = blockScrollYAmount = 0;
                }
                if (Math.Abs(characterMovingY) == 7)
                {
                    characterMovingY = 0;
                    moved = true;
                    scrollingBlockX = scrollingBlockY = -1; blockScrollXAmount = blockScrollYAmount = 0;
                }
            }

            // check for incomplete puzzle
            map[27, 13] = MiniGame.emptyCell; // set goal cell to allow checking for negative space
            // Runs only on completed moves outside demo mode, with one check from the player's
            // cell and one from the goal's cell.
            if (gameType != GameType.Demo)
                if (moved)
                    if (!puzzlePossible((int)position.X, (int)position.Y, 27, 13) || !puzzlePossible(27, 13, (int)position.X, (int)position.Y))
                    {
                        fail();
                        characterBlockExplosion = 1;
                    }
            // Restored after the check, so between updates the goal is a block in the map again.
            map[27, 13] = MiniGame.blockCell;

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
            // Passes the scrolling block and its offset so drawMap can draw that cell shifted back
            // toward where it came from.
            drawMap(scrollingBlockX, scrollingBlockY, blockScrollXAmount, blockScrollYAmount);
            drawObject(MiniGame.ImageType.Block, 27.5f, 13.5f, Color.Yellow, 1f, targetBlockExplosion);
            drawObject(MiniGame.ImageType.Block, this.position.X, this.position.Y, Color.LimeGreen, 1f, characterBlockExplosion);
            if (characterBlockExplosion > 0 && characterBlockExplosion < 60)
                characterBlockExplosion++;
            if (targetBlockExplosion > 0 && targetBlockExplosion < 60)
                targetBlockExplosion++;
            base.Draw(gameTime);
        }

        public void regenerate(MiniGame.GameType gameType)
        {
            reset(gameType);

            // set obstacles
            int wallPattern = random.Next(0, 2);
            // Inner cells form a checkerboard in which a cell is an obstacle (1) when (x + y) % 2
            // equals wallPattern; with pattern 0, (4, 4) is an obstacle and (4, 5) is open. Cells
            // with x and y up to 3 around the start, and with x from 26 and y from 12 around the
            // goal, stay open.
            for (int x = 1; x < 29; x++)
            {
                for (int y = 1; y < 15; y++)
                {
                    this.map[x, y] = ((x <= 3 && y <= 3) || ((x >= 26 && y >= 12) || ((x + y) % 2 != wallPattern))) ? 0 : 1;
                }
            }

            // set goal
            this.map[27, 13] = MiniGame.blockCell;

            // set gap
            if (gameType == MiniGame.GameType.Easy)
            {
                // Easy closes half of column 15 with block cells, rows 0 to 7 or rows 8 to 15,
                // picked at random and including the border rows.
                int gapPosition = random.Next(0, 2);
                int startingGap = (gapPosition == 0) ? 0 : 8;
                while (startingGap < ((gapPosition == 0) ? 8 : 16))
                {
                    this.map[15, startingGap] = MiniGame.blockCell;
                    startingGap++;
                }
            }
            else if (gameType == MiniGame.GameType.Tricky)
            {
                // Tricky fills row 8 from column 15 to the right border.
                for (int x = 15; x < 30; x++)
                {
                    this.map[x, 8] = MiniGame.blockCell;
                }
            }
            else if (gameType == MiniGame.GameType.Devious)
            {
                // Devious fills column 10 from row 0 to 9 and column 20 from row 15 up to row 6,
                // so the two barriers come from opposite edges.
                for (int y = 0; y < 10; y++)
                {
                    this.map[10, y] = MiniGame.blockCell;
                    this.map[20, 16 - y - 1] = MiniGame.blockCell;
                }
            }
            else if (gameType == MiniGame.GameType.RockHard)
            {
                // RockHard sets every third cell along both axes, starting at (0, 0) and including
                // border cells.
                for (int x = 0; x < 30; x += 3)
                {
                    for (int y = 0; y < 16; y += 3)
                    {
                        this.map[x, y] = MiniGame.blockCell;
                    }
                }
            }

            // set character starting position
            this.position = new Vector2(2.5f, 2.5f);
            this.characterMovingX = 0;
            this.characterMovingY = 0;
            characterBlockExplosion = 0;
            targetBlockExplosion = 0;
            scrollingBlockX = scrollingBlockY = -1;
            blockScrollXAmount = blockScrollYAmount = 0;
        }

        /// <summary>
        /// Returns true when a fill from the start cell reaches the target, or when some reached
        /// inner cell has a block beside it with an empty cell beyond, so the layout can still
        /// change. Each call inspects only the region around its own start, which is why Update
        /// checks from both ends.
        /// </summary>
        private bool puzzlePossible(int characterX, int characterY, int targetX, int targetY)
        {
            for (int x = 0; x < 30; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    floodFillResults[x, y] = false;
                }
            }

            // Set by recursiveFloodFill when a fill step lands on the target, even if that cell is
            // not empty.
            floodFillTargetReached = false;
            recursiveFloodFill(characterX, characterY, targetX, targetY);

            if (floodFillTargetReached == true)
                return true;

            // check for bumpable blocks
            for (int x = 1; x < 29; x++)
            {
                for (int y = 1; y < 15; y++)
                {
                    // impossible to bump if next to two walls
                    if (floodFillResults[x, y] == true)
                    {
                        // These are the same conditions Update needs for a push; a block with no
                        // free cell behind it can never move. The goal cell, emptied for the fill,
                        // is solid to a push.
                        if ((x + 2 < 30 && map[x + 1, y] > 0 && map[x + 2, y] == 0 && !(x + 2 == 27 && y == 13)) ||
                            (x - 2 > 0 && map[x - 1, y] > 0 && map[x - 2, y] == 0 && !(x - 2 == 27 && y == 13)) ||
                            (y + 2 < 16 && map[x, y + 1] > 0 && map[x, y + 2] == 0 && !(x == 27 && y + 2 == 13)) ||
                            (y - 2 > 0 && map[x, y - 1] > 0 && map[x, y - 2] == 0 && !(x == 27 && y - 2 == 13)))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first fill over empty cells (map value 0) that marks each one in floodFillResults.
        /// The target test comes before the bounds and emptiness tests, so a solid target still
        /// counts as reached when the fill steps onto it from an empty neighbour. Once the target
        /// is found, no further neighbours are started; the marks are then incomplete, but
        /// puzzlePossible returns true without reading them.
        /// </summary>
        private void recursiveFloodFill(int X, int Y, int targetX, int targetY)
        {
            if (X == targetX && Y == targetY)
                floodFillTargetReached = true;

            if (X < 0 || X >= 30 || Y < 0 || Y >= 16)
                return;

            if (floodFillResults[X, Y] == false && map[X, Y] == 0)
            {
                floodFillResults[X, Y] = true;

                recursiveFloodFill(X + 1, Y, targetX, targetY);
                if (floodFillTargetReached == false)
                    recursiveFloodFill(X, Y + 1, targetX, targetY);
                if (floodFillTargetReached == false)
                    recursiveFloodFill(X - 1, Y, targetX, targetY);
                if (floodFillTargetReached == false)
                    recursiveFloodFill(X, Y - 1, targetX, targetY);
            }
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
