/*
 * Runs a grid mini game in which a block moves one cell at a time over a field of tiles and must
 * land on every yellow tile, calling pass() once none remain and fail() as soon as it lands on a
 * grid cell with nothing to collect. regenerate lays out the tiles as one random self-avoiding
 * path and resets the motion and sound state that Update and Draw rely on. Update turns input, or
 * random moves in the demo game type, into ten-frame glides of two map units and checks the
 * landing cell when each glide ends. Draw renders the grid and the player and advances the 60-step
 * animation counters that Update starts.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
    public class Collect : MiniGame, IMiniGame
    {
        /// <summary>
        /// NoDirection is value 0, so random.Next(1, 5) elsewhere always yields one of the four
        /// real directions, 1 to 4.
        /// </summary>
        private enum MovementDirection
        {
            NoDirection, Up, Down, Left, Right
        }
        /// <summary>
        /// Grid sizes indexed by (int)gameType, so index 0 is a 5 by 3 grid and indexes 3 and 4 are
        /// 11 by 7.
        /// </summary>
        private static readonly int[] gridWidth = new int[] { 5, 5, 7, 11, 11 };
        private static readonly int[] gridHeight = new int[] { 3, 5, 7, 7, 7 };
        /// <summary>
        /// True marks a tile still to collect, which is drawn yellow. Both arrays are sized for the
        /// largest grid, 11 by 7, and only the top-left gridWidth by gridHeight part of the current
        /// game type is used.
        /// </summary>
        private bool[,] tilesToCollect = new bool[gridWidth.Max(), gridHeight.Max()];
        /// <summary>
        /// 0 means no animation; 1 to 60 is a counter that Draw advances once per call until it
        /// reaches 60.
        /// </summary>
        private int[,] tileExplosion = new int[gridWidth.Max(), gridHeight.Max()];
        /// <summary>
        /// 10 frames times 0.2 units gives 2 units per step, which is exactly the spacing of grid
        /// blocks in Draw.
        /// </summary>
        private const int framesBetweenMovements = 10;
        private const float singleFrameMovement = 0.2f;
        /// <summary>
        /// Map coordinates of the player; between steps both parts sit on a whole number plus 0.5.
        /// </summary>
        private Vector2 position;
        private MovementDirection movementDirection;
        private int blockExplosion;
        private Vector2 positionScroll;
        /// <summary>
        /// Counts frames since the last accepted step; a new direction is only chosen once it
        /// reaches framesBetweenMovements.
        /// </summary>
        private int framesSinceMovement;
        private float collectSoundPitch;
        private float collectSoundPitchChange;

        public Collect(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            // Sets the map cells on rows 0 and 15 for all 30 columns; the next loop does columns 0
            // and 29 for all 16 rows, giving a ring around a 30 by 16 map.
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
        
        public override void Update(GameTime gameTime)
        {
            // While loading, inactive, paused, showing instructions, fading out, showing a message
            // or without window focus, no game logic runs, but base.Update still does.
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 ||
                GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }
            if (framesSinceMovement >= framesBetweenMovements)
            {
                if (gameType == GameType.Demo)
                {
                    // Converts position to a grid cell. For a 5-wide grid and position.X 9.5: 9 /
                    // 2 = 4, plus 5 / 2 = 2, minus 6 gives column 0.
                    int blockX = (int)position.X / 2 + gridWidth[(int)gameType] / 2 - 6;
                    int blockY = (int)position.Y / 2 + gridHeight[(int)gameType] / 2 - 3;
                    int attempts = 0;
                    while (true)
                    {
                        attempts++;
                        movementDirection = (MovementDirection)random.Next(1, 5);
                        // The check comes before the tests, so the 25th pick is never tested and
                        // at most 24 directions are tried.
                        if (attempts == 25)
                            break;
                        // A demo pick is accepted if it leaves the grid or lands on a tile still
                        // to collect; otherwise another is drawn. The bounds tests run first, so
                        // the array lookups below only see cells inside the grid.
                        if (blockX + (movementDirection == MovementDirection.Left ? -1 :
                            movementDirection == MovementDirection.Right ? 1 : 0) < 0)
                            break;
                        if (blockY + (movementDirection == MovementDirection.Up ? -1 :
                            movementDirection == MovementDirection.Down ? 1 : 0) < 0)
                            break;
                        if (blockX + (movementDirection == MovementDirection.Left ? -1 :
                            movementDirection == MovementDirection.Right ? 1 : 0) >= gridWidth[(int)gameType])
                            break;
                        if (blockY + (movementDirection == MovementDirection.Up ? -1 :
                            movementDirection == MovementDirection.Down ? 1 : 0) >= gridHeight[(int)gameType])
                            break;
                        if (movementDirection == MovementDirection.Left && tilesToCollect[blockX - 1, blockY])
                            break;
                        if (movementDirection == MovementDirection.Right && tilesToCollect[blockX + 1, blockY])
                            break;
                        if (movementDirection == MovementDirection.Up && tilesToCollect[blockX, blockY - 1])
                            break;
                        if (movementDirection == MovementDirection.Down && tilesToCollect[blockX, blockY + 1])
                            break;
                    }
                    // Every demo pick was rejected, so the demo block stays put for this decision.
                    if (attempts >= 25)
                        movementDirection = MovementDirection.NoDirection;
                }
                else if (Input.movingLeft(false, base.playerIndex))
                    movementDirection = MovementDirection.Left;
                else if (Input.movingRight(false, base.playerIndex))
                    movementDirection = MovementDirection.Right;
                else if (Input.movingUp(false, base.playerIndex))
                    movementDirection = MovementDirection.Up;
                else if (Input.movingDown(false, base.playerIndex))
                    movementDirection = MovementDirection.Down;
                else
                    movementDirection = MovementDirection.NoDirection;
                // Resets the position to the cell centre before the next step, so float error from
                // adding 0.2f ten times cannot build up over many moves.
                position.X = (int)position.X + .5f;
                position.Y = (int)position.Y + .5f;
                positionScroll = Vector2.Zero;
                if (movementDirection == MovementDirection.Left)
                {
                    // Moves past the edge limits are turned into standing still.
                    // framesSinceMovement is then not reset, so the next frame decides again.
                    if (position.X < 2)
                        movementDirection = MovementDirection.NoDirection;
                    else
                    {
                        positionScroll.X = -singleFrameMovement;
                        framesSinceMovement = 0;
                    }
                }
                else if (movementDirection == MovementDirection.Right)
                {
                    if (position.X > 26)
                        movementDirection = MovementDirection.NoDirection;
                    else
                    {
                        positionScroll.X = singleFrameMovement;
                        framesSinceMovement = 0;
                    }
                }
                else if (movementDirection == MovementDirection.Up)
                {
                    if (position.Y < 2)
                        movementDirection = MovementDirection.NoDirection;
                    else
                    {
                        positionScroll.Y = -singleFrameMovement;
                        framesSinceMovement = 0;
                    }
                }
                else if (movementDirection == MovementDirection.Down)
                {
                    if (position.Y > 12)
                        movementDirection = MovementDirection.NoDirection;
                    else
                    {
                        positionScroll.Y = singleFrameMovement;
                        framesSinceMovement = 0;
                    }
                }
            }
            // When standing still, positionScroll is zero and the counter keeps rising past 10.
            position += positionScroll;
            framesSinceMovement++;

            // True only on the frame a step's tenth glide finishes. Standing still lets the
            // counter run past 10, so an idle block never triggers the landing check again.
            if (framesSinceMovement == framesBetweenMovements)
            {
                int blockX = (int)position.X / 2 + gridWidth[(int)gameType] / 2 - 6;
                int blockY = (int)position.Y / 2 + gridHeight[(int)gameType] / 2 - 3;
                // Landing outside the grid has no effect either way.
                if (blockX >= 0 && blockX < gridWidth[(int)gameType] && blockY >= 0 && blockY < gridHeight[(int)gameType])
                {
                    if (tilesToCollect[blockX, blockY])
                    {
                        // The demo never clears tiles, so it can keep wandering along the same
                        // path.
                        if (gameType != GameType.Demo)
                            tilesToCollect[blockX, blockY] = !tilesToCollect[blockX, blockY];
                        tileExplosion[blockX, blockY] = 1;
                        // The pitch starts at 0 and rises by 1/total per tile; with 6 tiles the
                        // pitches are 0, 1/6 … 5/6.
                        GameControl.playCollectSound = collectSoundPitch;
                        collectSoundPitch += collectSoundPitchChange;
                    }
                    else if (gameType != GameType.Demo)
                    {
                        // Landing on a grid cell with nothing to collect ends the round.
                        // base.Update still runs before the early return.
                        fail();
                        blockExplosion = 1;
                        base.Update(gameTime);
                        return;
                    }
                }

                if (gameType != GameType.Demo)
                {
                    // Passes only when no tile in the active part of the grid is still marked.
                    bool pass = true;
                    for (int x = 0; x < gridWidth[(int)gameType]; x++)
                    {
                        for (int y = 0; y < gridHeight[(int)gameType]; y++)
                        {
                            if (tilesToCollect[x, y])
                            {
                                pass = false;
                                break;
                            }
                        }
                        if (!pass)
                            break;
                    }
                    if (pass)
                    {
                        this.pass();
                        blockExplosion = 1;
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Drawing only happens in the 2D pass.
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }
            activateRenderTarget();
            drawMap();
            // Centres the grid. A 5 by 3 grid gets offsets 10 and 6, so block (0, 0) is drawn at
            // (10, 6).
            float blockXOffset = 15 - gridWidth[(int)gameType];
            float blockYOffset = 8 - gridHeight[(int)gameType] + 1;
            for (int x = 0; x < gridWidth[(int)gameType]; x++)
            {
                for (int y = 0; y < gridHeight[(int)gameType]; y++)
                {
                    // An animating tile is drawn twice, once in each colour. One layer gets the
                    // counter and the other gets 60 minus it as the last argument.
                    if (tileExplosion[x, y] > 0)
                    {
                        drawObject(ImageType.Block, x * 2 + blockXOffset, y * 2 + blockYOffset,
                            tilesToCollect[x, y] ? Color.Tomato : Color.Yellow, 2, tileExplosion[x, y]);
                        drawObject(ImageType.Block, x * 2 + blockXOffset, y * 2 + blockYOffset,
                            tilesToCollect[x, y] ? Color.Yellow : Color.Tomato, 2, 60 - tileExplosion[x, y]);
                    }
                    else
                        drawObject(ImageType.Block, x * 2 + blockXOffset, y * 2 + blockYOffset,
                            tilesToCollect[x, y] ? Color.Yellow : Color.Tomato, 2, 0);
                }
            }
            // position sits on whole numbers plus 0.5, so adding 0.5 lines the player up with the
            // whole-number coordinates used for grid blocks.
            drawObject(ImageType.Block, position.X + .5f, position.Y + .5f, Color.LimeGreen, 2, blockExplosion);
            // Animation counters advance per Draw call, not per Update, and stop at 60.
            if (blockExplosion > 0 && blockExplosion < 60)
                blockExplosion++;
            for (int x = 0; x < gridWidth[(int)gameType]; x++)
            {
                for (int y = 0; y < gridHeight[(int)gameType]; y++)
                {
                    if (tileExplosion[x, y] > 0 && tileExplosion[x, y] < 60)
                        tileExplosion[x, y]++;
                }
            }
            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType)
        {
            reset(gameType);
            // Starts left of the grid on its middle row. For a 5 by 3 grid, (1.5, 7.5) maps to
            // column -4 and row 1.
            position = new Vector2(1.5f, 7.5f);
            int attempts = 0;
            // Rebuilds the whole path until it has at least w*h*2/5 added cells. For 5 by 3 that
            // is 6, and the inner loop stops at 15*3/5 = 9, so the path holds 7 to 10 tiles.
            while (attempts < gridWidth[(int)gameType] * gridHeight[(int)gameType] * 2 / 5)
            {
                for (int x = 0; x < gridWidth[(int)gameType]; x++)
                {
                    for (int y = 0; y < gridHeight[(int)gameType]; y++)
                    {
                        tilesToCollect[x, y] = false;
                        tileExplosion[x, y] = 0;
                    }
                }
                int testX = 0;
                // The path always starts in column 0, on the top or bottom row.
                int testY = randomBool() ? 0 : gridHeight[(int)gameType] - 1;
                tilesToCollect[testX, testY] = true;
                int testAttempts = 0;
                attempts = 0;
                while (testAttempts < 100 && attempts < gridWidth[(int)gameType] * gridHeight[(int)gameType] * 3 / 5)
                {
                    testAttempts = 0;
                    MovementDirection newDirection;
                    int newX;
                    int newY;
                    while (true)
                    {
                        testAttempts++;
                        // Attempts 97 to 99 force Right, Left and Down in turn, so each is tested
                        // even if the random picks missed it. Attempt 100 breaks without testing.
                        if (testAttempts == 100)
                            newDirection = MovementDirection.Up;
                        else if (testAttempts == 99)
                            newDirection = MovementDirection.Down;
                        else if (testAttempts == 98)
                            newDirection = MovementDirection.Left;
                        else if (testAttempts == 97)
                            newDirection = MovementDirection.Right;
                        else
                            newDirection = (MovementDirection)random.Next(1, 5);
                        newX = testX + (newDirection == MovementDirection.Right ? 1 :
                            newDirection == MovementDirection.Left ? -1 : 0);
                        newY = testY + (newDirection == MovementDirection.Down ? 1 :
                            newDirection == MovementDirection.Up ? -1 : 0);
                        if (testAttempts >= 100)
                            break;
                        // Moves leaving the grid or revisiting a path tile are rejected, which
                        // keeps the path self-avoiding.
                        if (newDirection == MovementDirection.Up && testY == 0)
                            continue;
                        if (newDirection == MovementDirection.Down && testY == gridHeight[(int)gameType] - 1)
                            continue;
                        if (newDirection == MovementDirection.Left && testX == 0)
                            continue;
                        if (newDirection == MovementDirection.Right && testX == gridWidth[(int)gameType] - 1)
                            continue;
                        if (!tilesToCollect[newX, newY])
                            break;
                    }
                    // A walker with no free neighbour stops the inner loop. If the path is still
                    // too short, the outer loop clears the grid and starts over.
                    if (testAttempts < 100)
                    {
                        testX = newX;
                        testY = newY;
                        tilesToCollect[testX, testY] = true;
                        attempts++;
                    }
                }
            }
            movementDirection = MovementDirection.NoDirection;
            blockExplosion = 0;
            positionScroll = Vector2.Zero;
            // 99 lets the first Update accept a direction at once without running a landing check.
            framesSinceMovement = 99;
            collectSoundPitch = 0f;
            int totalToCollect = 0;
            for (int x = 0; x < gridWidth[(int)gameType]; x++)
            {
                for (int y = 0; y < gridHeight[(int)gameType]; y++)
                {
                    if (tilesToCollect[x, y])
                        totalToCollect++;
                }
            }
            // The start tile is always marked, so totalToCollect is at least 1 and the division
            // cannot be by zero.
            collectSoundPitchChange = 1f / totalToCollect;
        }

        protected override void additionalUpdate()
        {
            // While the round is undecided, each call of this hook runs one more full Update step
            // with a null GameTime.
            if (!passed && !failed)
                Update(null);
            base.additionalUpdate();
        }
    }
}
