/*
 * Runs a snake minigame on a 30 by 16 cell grid whose outer ring is wall. The body is two parallel
 * coordinate lists with the head at index 0. Every few frames Update inserts a new head and drops
 * the tail unless growth is pending, then checks the target, the walls and the body. regenerate
 * must run before Update, since both Update and setTargetPosition read snakeX[0]. In the demo type
 * the snake follows fixed waypoints towards a fixed target, and no hit or crash checks run.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
    public class Snake : MiniGame, IMiniGame
    {
        /// <summary>
        /// Per-difficulty tables indexed by (int)gameType: cells grown per target, frames between
        /// moves (smaller is faster), and targets needed to pass.
        /// </summary>
        static readonly int[] snakeExpansionOnHit = new int[5] { 7, 9, 12, 14, 40 };
        static readonly int[] framesBetweenSnakeMovements = new int[5] { 8, 7, 6, 5, 6 };
        static readonly int[] targetsRequired = new int[5] { 5, 6, 7, 7, 1 };
        /// <summary>
        /// Demo waypoints: when the head sits on (demoPathX[i], demoPathY[i]) it turns to
        /// demoPathDirection[i]. The start at (3,3) moving Right reaches (4,3), which keeps Right,
        /// then (7,3), which turns Down.
        /// </summary>
        static readonly int[] demoPathX = new int[12] { 7, 7, 13, 13, 26, 26, 21, 21, 19, 19, 4, 4 };
        static readonly int[] demoPathY = new int[12] { 3, 8, 8, 2, 2, 13, 13, 8, 8, 11, 11, 3 };
        static readonly SnakeDirection[] demoPathDirection = new SnakeDirection[12] { SnakeDirection.Down, SnakeDirection.Right, SnakeDirection.Up, SnakeDirection.Right, SnakeDirection.Down, SnakeDirection.Left, SnakeDirection.Up, SnakeDirection.Left, SnakeDirection.Down, SnakeDirection.Left, SnakeDirection.Up, SnakeDirection.Right };
        enum SnakeDirection { NoDirection, Up, Down, Left, Right };
        private List<int> snakeX = new List<int>();
        private List<int> snakeY = new List<int>();
        private SnakeDirection snakeDirection;
        private int snakeExpand;
        private int targetX;
        private int targetY;
        private int targetsHit;
        private SnakeDirection queuedDirection;
        private int snakeExplosion;
        private int targetExplosion;
        private int frame;
        private float collectSoundPitch;

        public Snake(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            //set up borders
            for (int x = 1; x < 29; x++)
            {
                map[x, 0] = 2;
                map[x, 15] = 2;
            }
            for (int y = 0; y < 16; y++)
            {
                map[0, y] = 2;
                map[29, y] = 2;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Skips all game logic while loading, inactive, paused, showing instructions, fading,
            // showing a message or while the window lacks focus.
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }
            if (gameType != GameType.Demo)
            {
                // Input only queues a direction and the turn is applied at the next move step, so
                // the last press before that step wins and a press between steps is not lost.
                if (Input.movingUp(true, playerIndex))
                    queuedDirection = SnakeDirection.Up;
                else if (Input.movingDown(true, playerIndex))
                    queuedDirection = SnakeDirection.Down;
                else if (Input.movingLeft(true, playerIndex))
                    queuedDirection = SnakeDirection.Left;
                else if (Input.movingRight(true, playerIndex))
                    queuedDirection = SnakeDirection.Right;
            }
            frame++;
            bool updateSnakeThisFrame = frame % framesBetweenSnakeMovements[(int)gameType] == 0;
            if (updateSnakeThisFrame)
            {
                //move the snake
                if (gameType == GameType.Demo)
                {
                    for (int a = 0; a < demoPathX.Length; a++)
                    {
                        if (snakeX[0] == demoPathX[a] && snakeY[0] == demoPathY[a])
                        {
                            snakeDirection = demoPathDirection[a];
                            break;
                        }
                    }
                }
                else
                {
                    // Only a turn perpendicular to the current heading is accepted, so the snake
                    // can never reverse into its own neck.
                    if (snakeDirection == SnakeDirection.Up || snakeDirection == SnakeDirection.Down)
                    {
                        if (queuedDirection == SnakeDirection.Left)
                            snakeDirection = SnakeDirection.Left;
                        else if (queuedDirection == SnakeDirection.Right)
                            snakeDirection = SnakeDirection.Right;
                    }
                    else
                    {
                        if (queuedDirection == SnakeDirection.Up)
                            snakeDirection = SnakeDirection.Up;
                        else if (queuedDirection == SnakeDirection.Down)
                            snakeDirection = SnakeDirection.Down;
                    }
                }
                queuedDirection = SnakeDirection.NoDirection;
                int newSnakeX = snakeX[0];
                int newSnakeY = snakeY[0];
                // Any direction other than Left, Right or Up, including NoDirection, moves the
                // head down.
                if (snakeDirection == SnakeDirection.Left)
                    newSnakeX--;
                else if (snakeDirection == SnakeDirection.Right)
                    newSnakeX++;
                else if (snakeDirection == SnakeDirection.Up)
                    newSnakeY--;
                else
                    newSnakeY++;
                snakeX.Insert(0, newSnakeX);
                snakeY.Insert(0, newSnakeY);

                //remove end of the snake and have it expand if there's any to expand left
                if (snakeExpand == 0)
                {
                    // With no growth pending the tail is removed, so the length stays the same.
                    // Otherwise the tail stays and the body grows by one cell per step: a starting
                    // snakeExpand of 7 turns the one-cell snake into eight cells after seven
                    // steps.
                    snakeX.RemoveAt(snakeX.Count - 1);
                    snakeY.RemoveAt(snakeY.Count - 1);
                }
                else
                    snakeExpand--;
            }

            //hit target
            if (gameType != GameType.Demo)
            {
                // While a hit target's explosion plays, targetExplosion rises by 3 per update and
                // no new hit can register. Starting from 1 it passes 60 after 20 updates, and then
                // the target moves and the counter resets.
                if (targetExplosion > 0)
                {
                    targetExplosion += 3;
                    if (targetExplosion >= 60)
                    {
                        setTargetPosition();
                        targetExplosion = 0;
                    }
                }
                else if (updateSnakeThisFrame && snakeX[0] == targetX && snakeY[0] == targetY)
                {
                    targetExplosion = 1;
                    snakeExpand += snakeExpansionOnHit[(int)gameType];
                    targetsHit++;
                    GameControl.playCollectSound = collectSoundPitch;
                    // Each hit raises the next sound's pitch by 1/targetsRequired, so with 5
                    // targets the hits play at 0, 0.2, 0.4, 0.6 and 0.8.
                    collectSoundPitch += 1f / targetsRequired[(int)gameType];
                    if (targetsHit == targetsRequired[(int)gameType])
                        pass();
                }

                //hit wall/hit own tail
                if (updateSnakeThisFrame)
                {
                    if (snakeX[0] == 0 || snakeX[0] == 29 || snakeY[0] == 0 || snakeY[0] == 15)
                    {
                        fail();
                        snakeExplosion = 1;
                    }
                    else
                    {
                        // Compares the head with every other segment. The tail has already been
                        // dropped this step, so moving into the cell it just left is allowed
                        // unless the snake is growing.
                        for (int a = 1; a < snakeX.Count; a++)
                            if (snakeX[0] == snakeX[a] && snakeY[0] == snakeY[a])
                            {
                                fail();
                                snakeExplosion = 1;
                                break;
                            }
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
            drawObject(ImageType.Block, targetX + 0.5f, targetY + 0.5f, Color.Yellow, 1f, targetExplosion);
            // Drawn from tail to head so the green head is drawn last, over any overlapping
            // segment.
            for (int a = snakeX.Count - 1; a >= 0; a--)
                drawObject(ImageType.Ball, snakeX[a] + 0.5f, snakeY[a] + 0.5f, a == 0 ? Color.LimeGreen : Color.Tomato, 1f, snakeExplosion);
            // Explosion counters advance here once per draw and stop at 60. The target counter
            // advances here only once the minigame is inactive, because Update drives it while
            // active.
            if (snakeExplosion > 0 && snakeExplosion < 60)
                snakeExplosion++;
            if (!active && targetExplosion > 0 && targetExplosion < 60)
                targetExplosion++;

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType)
        {
            reset(gameType);
            snakeX.Clear();
            snakeY.Clear();
            if (gameType == GameType.Demo)
            {
                snakeX.Add(3);
                snakeY.Add(3);
                snakeDirection = SnakeDirection.Right;
            }
            else
            {
                // Random.Next excludes the upper bound, so the head starts at x 3 to 26 and y 3 to
                // 12. It heads Right when x is below 15, which faces the farther wall: x 5 gives
                // 23 free cells ahead.
                snakeX.Add(random.Next(3, 27));
                snakeY.Add(random.Next(3, 13));
                snakeDirection = snakeX[0] < 15 ? SnakeDirection.Right : SnakeDirection.Left;
            }
            snakeExpand = snakeExpansionOnHit[(int)gameType];
            setTargetPosition();
            targetsHit = 0;
            queuedDirection = SnakeDirection.NoDirection;
            targetExplosion = 0;
            snakeExplosion = 0;
            frame = 0;
            collectSoundPitch = 0f;
        }

        private void setTargetPosition()
        {
            if (gameType == GameType.Demo)
            {
                targetX = 5;
                targetY = 5;
                return;
            }
            bool noRepeat = false;
            while (!noRepeat)
            {
                while (true)
                {
                    // The ranges x 2 to 27 and y 2 to 13 keep the target at least one cell from
                    // the walls. The candidate must also be in neither the head's row nor its
                    // column, and at least 7 cells from the head in straight-line distance.
                    targetX = random.Next(2, 28);
                    targetY = random.Next(2, 14);
                    if (targetX != snakeX[0] && targetY != snakeY[0] && Vector2.Distance(new Vector2(snakeX[0], snakeY[0]), new Vector2(targetX, targetY)) >= 7f)
                        break;
                }
                noRepeat = true;
                // Any candidate that lands on a body segment restarts the whole search.
                for (int a = 0; a < snakeX.Count; a++)
                {
                    if (targetX == snakeX[a] && targetY == snakeY[a])
                    {
                        noRepeat = false;
                        break;
                    }
                }
            }
        }
        protected override void additionalUpdate()
        {
            // Runs an extra logic step with a null GameTime while the round is undecided; Update's
            // own logic never reads gameTime.
            if (!passed && !failed)
                Update(null);
            base.additionalUpdate();
        }
    }
}
