/*
 * Runs a mini-game where wall rows, each with three gaps, scroll upward past the player, who
 * passes by pressing right from column 28 to break through the right edge. Walls are computed
 * rather than stored: row h is a wall when h % 8 is 5 to 7, it is shown at Y = h − gapTop, and its
 * gap columns come from verticalGapPositions at band h / 8 plus verticalGapOffset. Update and Draw
 * use the same formulas, so the hit test follows what is drawn. regenerate chooses the gap columns
 * and resets scrolling and the player.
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
    public class Tunnel : MiniGame, IMiniGame
    {
        const int gapHeight = 4;
        /// <summary>
        /// Number of gaps in each wall row.
        /// </summary>
        const int verticalGaps = 3;
        /// <summary>
        /// Upward scroll per update, indexed by (int)gameType; type 0 moves 0.06 rows, so a 16-row
        /// wrap takes about 267 updates.
        /// </summary>
        static readonly float[] speed = { 0.06f, 0.08f, 0.1f, 0.1125f, 0.125f };

        Vector2 position;
        int characterMovingX, characterMovingY;
        int characterBlockExplosion;

        /// <summary>
        /// Scroll distance in rows, kept at most 16 by the wrap in Update.
        /// </summary>
        float gapTop;
        /// <summary>
        /// Added to each band index so bands keep their gap columns when gapTop wraps.
        /// </summary>
        int verticalGapOffset;
        /// <summary>
        /// Gap column for each of the three gap sets in each of 20 bands. Band indices wrap modulo
        /// 20, so the pattern repeats every 20 bands.
        /// </summary>
        int[,] verticalGapPositions = new int[verticalGaps, 20];

        #region Loaded

        public Tunnel(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            // Top, bottom and left edges are 1. The right column 29 is set to 3: it is the edge
            // broken through to pass.
            for (int i = 0; i < 30; i++)
            {
                map[i, 0] = 1;
                map[i, 15] = 1;
            }
            for (int i = 1; i < 15; i++)
            {
                map[0, i] = 1;
                map[29, i] = 3;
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

            // Move player with keys
            if (gameType != GameType.Demo)
            {
                if (characterMovingX == 0 && characterMovingY == 0)
                {
                    int x = (int)position.X, y = (int)position.Y;
                    if (y < 14 && Input.movingDown(false, playerIndex))
                        characterMovingY++;
                    else if (y > 1 && Input.movingUp(false, playerIndex))
                        characterMovingY--;
                    else if (x > 1 && Input.movingLeft(false, playerIndex))
                        characterMovingX--;
                    else if (Input.movingRight(false, playerIndex))
                        if (x < 28)
                            characterMovingX++;
                        else
                        {
                            // Break through block
                            pass();
                            characterBlockExplosion = 1;
                            base.Update(gameTime);
                            return;
                        }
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
            }

            // Move top up
            gapTop += speed[(int)gameType];
            // Shift gap rows once the top wraps
            if (gapTop > 16)
            {
                // Subtracting 16 moves every wall row two bands lower in h, so adding 2 keeps each
                // band's gap index. Example: a row at h 21 with offset 0 uses band 2; after the
                // wrap it is at h 5 with offset 2, again band 2.
                gapTop -= 16;
                verticalGapOffset += 2;
            }
            // Check for collision
            if (gameType != GameType.Demo && position.X > 3.75f && position.X < 26.25f)
                if ((position.Y + gapTop + 0.25f) % 8f > 4.5f)
                {
                    // Player Y plus gapTop is its position in wall-row terms. The test above
                    // counts it inside a band when that value lies between 4.25 and 7.75 past a
                    // multiple of 8, matching rows 5–7 of each 8. The X range 3.75–26.25 spans
                    // wall columns 4 to 25.
                    int gap = (((int)((position.Y + gapTop + 0.25f) / 8f) + verticalGapOffset)) % verticalGapPositions.GetLength(1);
                    bool isAlive = false;
                    // Draw leaves columns g−1 to g+1 open, and here X from g−0.75 to g+1.75
                    // survives. For g 5 the gap touches the left end of the wall, so the lower
                    // bound drops to 0 and the open space to its left is not a hit.
                    for (int i = 0; i < verticalGaps; i++)
                        if (position.X >= (verticalGapPositions[i, gap] == 5 ? 0 : verticalGapPositions[i, gap] - 0.75f) &&
                            position.X <= verticalGapPositions[i, gap] + 1.75f)
                        {
                            isAlive = true;
                            break;
                        }
                    if (!isAlive)
                    {
                        fail();
                        characterBlockExplosion = 1;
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

            // Rows 0 to 31 cover the screen since gapTop is at most 16. Only wall rows lying
            // between 0.5 and 15.5 on screen are drawn.
            for (int h = 0; h < 32; h++)
                if (h - gapTop >= 0.5f && h - gapTop < 15.5f && h % 8 > 4)
                {
                    float start = -1;
                    int length = -1;
                    // Builds runs of consecutive wall columns from 4 to 25, skipping each gap's
                    // three columns. start doubles as the open-run flag, since a set start is at
                    // least 4.5.
                    for (int i = 4; i < 26; i++)
                    {
                        bool draw = true;
                        int gap = (((int)(h / 8f) + verticalGapOffset)) % verticalGapPositions.GetLength(1);
                        for (int j = 0; j < verticalGaps; j++)
                            if (i >= verticalGapPositions[j, gap] - 1 && i <= verticalGapPositions[j, gap] + 1)
                            {
                                draw = false;
                                break;
                            }
                        if (draw)
                        {
                            if (start < 0)
                            {
                                start = i + 0.5f;
                                length = 1;
                            }
                            else
                                length++;
                        }
                        else if (start > 0)
                        {
                            // A run of one uses the block image; longer runs use the ImageType
                            // whose value is length + 4.
                            if (length == 1)
                                drawObject(MiniGame.ImageType.Block, start, h - gapTop, Color.Tomato, 1, 0);
                            else
                                drawObject((MiniGame.ImageType)(length + 4), start, h - gapTop, Color.Tomato, 1, 0);
                            start = -1;
                        }
                    }
                    // Flushes a run that reaches column 25.
                    if (start > 0)
                    {
                        if (length == 1)
                            drawObject(MiniGame.ImageType.Block, start, h - gapTop, Color.Tomato, 1, 0);
                        else
                            drawObject((MiniGame.ImageType)(length + 4), start, h - gapTop, Color.Tomato, 1, 0);
                    }
                }
            drawMap();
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

            int[] verticalGapMin = new int[verticalGaps], verticalGapMax = new int[verticalGaps];
            // Splits the width into three ranges 20/3 wide, starting at 5. random.Next excludes
            // its upper bound, so the first set's gaps fall on columns 5 to 7 and the second's on
            // 11 to 14.
            float verticalGapGap = 20 / 3f, verticalGapGapStart = 5;
            for (int i = 0; i < verticalGaps; i++)
            {
                verticalGapMin[i] = (int)verticalGapGapStart;
                verticalGapMax[i] = (int)(verticalGapGapStart + verticalGapGap - 3);
                verticalGapGapStart += verticalGapGap;
            }

            for (int h = 0; h < verticalGaps; h++)
                for (int i = 0; i < verticalGapPositions.GetLength(1); i++)
                    verticalGapPositions[h, i] = random.Next(verticalGapMin[h], verticalGapMax[h]);

            // The player starts left of the first wall column, halfway down. Resetting gapTop and
            // the offset puts the first wall rows at h 5 to 7 again.
            position = new Vector2(2.5f, 8.5f);
            characterMovingX = 0;
            characterMovingY = 0;
            characterBlockExplosion = 0;

            gapTop = 0;
            verticalGapOffset = 0;
        }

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
