/*
 * Runs a maze minigame in which a block moves one cell every 12 updates and must exit through the
 * right-hand column. regenerate builds the maze from per-game-type tables of wall columns and wall
 * rows, opens random gaps in them, and sets the start cell and heading. Update turns the latest
 * directional input into the heading on each step tick, moves the block and checks the cell it
 * entered. Draw renders the block at the centre of that cell. In demo mode the block wanders at
 * random and can neither pass nor fail.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MinigameMarathon
{
    public class Gaps : MiniGame, IMiniGame
    {
        /// <summary>
        /// Update counts frames and moves only when the count is a multiple of this, so the block
        /// advances one cell per 12 updates.
        /// </summary>
        private const int framesBetweenMovements = 12;

        /// <summary>
        /// Vertical wall columns for each game type index; regenerate gives each column one gap,
        /// alternating between the top and bottom sections.
        /// </summary>
        static readonly List<int>[] wallX = new List<int>[5] {
            new List<int>() { 8, 21},
            new List<int>() { 7, 15, 23 },
            new List<int>() { 6, 11, 18, 23 },
            new List<int>() { 5, 10, 15, 20, 25 },
            new List<int>() { 5, 10, 15, 20, 25 }
        };

        /// <summary>
        /// Horizontal wall rows, which span only between the first and last wall column and get one
        /// gap between each pair of neighbouring columns.
        /// </summary>
        static readonly List<int>[] wallY = new List<int>[5] {
            new List<int>() { 8 },
            new List<int>() { 5, 10 },
            new List<int>() { 5, 10 },
            new List<int>() { 4, 8, 12 },
            new List<int>() { 4, 8, 12 }
        };

        private int positionX, positionY;
        private MovementDirection movementDirection, queuedDirection;
        private int blockExplosion;
        private int frame;

        /// <summary>
        /// Borders are 2, except the right column from row 1 to 14, which is 3; entering any border
        /// cell ends the game, and Update counts only column 29 as a pass.
        /// </summary>
        public Gaps(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            // set borders
            for (int x = 0; x < 30; x++)
            {
                map[x, 0] = 2;
                map[x, 15] = 2;
            }
            for (int y = 1; y < 15; y++)
            {
                map[0, y] = 2;
                map[29, y] = 3;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            // get queued direction
            if (gameType != GameType.Demo)
            {
                // Input is checked in the order up, down, left, right, and only the last direction
                // queued before a step tick is used.
                if (Input.movingUp(true, playerIndex)) { queuedDirection = MovementDirection.Up; }
                else if (Input.movingDown(true, playerIndex)) { queuedDirection = MovementDirection.Down; }
                else if (Input.movingLeft(true, playerIndex)) { queuedDirection = MovementDirection.Left; }
                else if (Input.movingRight(true, playerIndex)) { queuedDirection = MovementDirection.Right; }
            }

            frame++;
            // frame restarts at 0 in regenerate, so the first step comes on the 12th update.
            bool moved = frame % framesBetweenMovements == 0;

            if (moved)
            {
                // change direction
                if (gameType == GameType.Demo)
                {
                    // In demo mode a new random heading (1 to 4, never NoDirection) is drawn while
                    // a coin flip says so or the cell ahead is not empty, so the loop ends only
                    // with a free cell ahead and the demo block never enters a wall.
                    while (randomBool() || map[positionX + ((movementDirection == MovementDirection.Left) ? -1 : (movementDirection == MovementDirection.Right) ? 1 : 0),
                        positionY + ((movementDirection == MovementDirection.Up) ? -1 : (movementDirection == MovementDirection.Down) ? 1 : 0)] != 0)
                        movementDirection = (MovementDirection)random.Next(1, 5);
                }
                else if (queuedDirection == MovementDirection.Left) { movementDirection = MovementDirection.Left; }
                else if (queuedDirection == MovementDirection.Right) { movementDirection = MovementDirection.Right; }
                else if (queuedDirection == MovementDirection.Up) { movementDirection = MovementDirection.Up; }
                else if (queuedDirection == MovementDirection.Down) { movementDirection = MovementDirection.Down; }
                // Clearing the queue keeps the current heading until new input arrives, because a
                // NoDirection queue matches none of the branches above.
                queuedDirection = MovementDirection.NoDirection;

                // make move
                if (movementDirection == MovementDirection.Left) { positionX--; }
                else if (movementDirection == MovementDirection.Right) { positionX++; }
                else if (movementDirection == MovementDirection.Up) { positionY--; }
                else { positionY++; }
            }

            // check for victory or failure
            if (gameType != GameType.Demo)
            {
                // Checked only on step ticks, after the move, so a wall is caught on the tick the
                // block enters it.
                if (moved && map[positionX, positionY] != 0)
                {
                    // Column 29 is the right border, so reaching it passes, while any other
                    // nonzero cell fails.
                    if (positionX == 29)
                        pass();
                    else
                        fail();
                    blockExplosion = 1;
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
            drawObject(MiniGame.ImageType.Block, positionX + 0.5f, positionY + 0.5f, Color.LimeGreen, 1f, blockExplosion);
            if (blockExplosion > 0 && blockExplosion < 60)
                blockExplosion++;
            base.Draw(gameTime);
        }

        public void regenerate(MiniGame.GameType gameType)
        {
            reset(gameType);

            for (int x = 1; x < 29; x++)
            {
                for (int y = 1; y < 15; y++)
                {
                    // An inner cell becomes wall 2 if its column is in wallX, or if its row is in
                    // wallY and its column lies strictly between the first and last wall columns;
                    // every other inner cell is cleared to 0.
                    this.map[x, y] = (wallX[(int)gameType].IndexOf(x) != -1 || (wallY[(int)gameType].IndexOf(y) != -1 && x > wallX[(int)gameType][0] && x < wallX[(int)gameType][wallX[(int)gameType].Count - 1])) ? 2 : 0;
                }
            }

            // Even positions get their gap above the first wall row and odd positions below the
            // last wall row, so the open route alternates between top and bottom.
            for (int position = 0; position < wallX[(int)gameType].Count; position++)
            {
                int gap;

                if (position % 2 == 0)
                {
                    // For Easy and Tricky the centre is drawn from 3 to the first wall row minus 3
                    // and rows centre - 1 to centre + 1 are opened; with a first row of 8 the
                    // centre is 3 to 5, and centre 4 opens rows 3 to 5. Other types draw from 1
                    // and open the centre and the row below, and RockHard opens only the centre.
                    gap = random.Next((gameType == GameType.Easy || gameType == GameType.Tricky) ? 3 : 1, wallY[(int)gameType][0] - ((gameType == GameType.Easy || gameType == GameType.Tricky) ? 2 : 1));
                    for (int height = (gameType == GameType.Easy || gameType == GameType.Tricky) ? -1 : 0; height <= ((gameType == GameType.RockHard) ? 0 : 1); height++)
                    {
                        this.map[wallX[(int)gameType][position], gap + height] = 0;
                    }
                }
                else
                {
                    // Mirrors the top case below the last wall row; for a type other than Easy or
                    // Tricky with a last row of 10, the centre is 11 to 13 and two rows open,
                    // reaching row 14 at most.
                    gap = random.Next(wallY[(int)gameType][wallY[(int)gameType].Count - 1] + ((gameType == GameType.Easy || gameType == GameType.Tricky) ? 3 : 1), 16 - ((gameType == GameType.Easy || gameType == GameType.Tricky) ? 3 : 2));
                    for (int height = (gameType == GameType.Easy || gameType == GameType.Tricky) ? -1 : 0; height <= ((gameType == GameType.RockHard) ? 0 : 1); height++)
                    {
                        this.map[wallX[(int)gameType][position], gap + height] = 0;
                    }
                }

                // The last column has no right-hand neighbour, so it adds no horizontal gaps.
                if (position < wallX[(int)gameType].Count - 1)
                {
                    for (int side = 0; side < wallY[(int)gameType].Count; side++)
                    {
                        // The centre lies between the two columns; for Easy and Tricky with
                        // columns 8 and 21 it is 11 to 18, and columns centre - 1 to centre + 1
                        // open, which keeps the opening clear of both walls. RockHard still opens
                        // two cells here.
                        gap = random.Next(wallX[(int)gameType][position] + ((gameType == GameType.Easy || gameType == GameType.Tricky) ? 3 : 1), wallX[(int)gameType][position + 1] - ((gameType == GameType.Easy || gameType == GameType.Tricky) ? 2 : 1));
                        for (int height = (gameType == GameType.Easy || gameType == GameType.Tricky) ? -1 : 0; height <= 1; height++)
                        {
                            this.map[gap + height, wallY[(int)gameType][side]] = 0;
                        }
                    }
                }
            }

            // set character starting position
            if (gameType == GameType.Demo)
            {
                // Demo starts mid-maze; play starts at cell (2, 13), near the bottom left, heading
                // up.
                positionX = 16;
                positionY = 9;
            }
            else
            {
                positionX = 2;
                positionY = 13;
            }
            queuedDirection = MovementDirection.NoDirection;
            movementDirection = MovementDirection.Up;
            blockExplosion = 0;
            frame = 0;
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

        /// <summary>
        /// Values 1 to 4 are the ones the demo draws with random.Next(1, 5).
        /// </summary>
        enum MovementDirection { NoDirection, Up, Down, Left, Right }
    }
}
