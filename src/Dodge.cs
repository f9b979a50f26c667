/*
 * Runs a side-scrolling dodge game: regenerate lays out obstacle blocks along a 300-column road,
 * Update scrolls the road left while the player steers a block up and down, and Draw renders the
 * visible columns and the road edges. Each column keeps an inclusive row range in blockMinPosition
 * and blockMaxPosition, and both the collision test and the drawing loop read those ranges.
 * Reaching the finish passes and touching a block fails, and each starts an explosion counter that
 * Draw advances to 60. The demo skips steering and collision and loops the road.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
    public class Dodge : MiniGame, IMiniGame
    {
        const int roadRadius = 5; //distance from the road the blocks are generated (in Y axis)
        const int roadLength = 300; //10x longer than a normal screen
        const int accelerationFrames = 120;

        /// <summary>
        /// Each table is indexed by (int)gameType, so every one needs an entry per game type;
        /// widths and gaps are counted in columns.
        /// </summary>
        static readonly int[][] blockWidths = { new int[] { 3, 4, 5 }, new int[] { 3, 4, 5 }, new int[] { 3, 4 }, new int[] { 3, 4 }, new int[] { 3, 4, 5 } };
        static readonly int[][] blockGaps = { new int[] { 14, 15 }, new int[] { 13, 14 }, new int[] { 16, 17 }, new int[] { 21, 22 }, new int[] { 13, 14, 15, 16 } };
        static readonly float[] speed = { 0.25f, 0.325f, 0.425f, 0.525f, 0.5f };
        
        /// <summary>
        /// An empty column holds min -1 and max -2, so Draw's row loop draws nothing and the
        /// collision test cannot succeed.
        /// </summary>
        int[] blockMinPosition = new int[roadLength];
        int[] blockMaxPosition = new int[roadLength];
        float characterPositionY;
        float characterDirectionY;
        int characterExplosion;

        float left;
        int roadTop;
        int roadBottom;

        int frame;

        public Dodge(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            for (int c = 0; c < 30; c++) { map[c, 0] = 1; map[c, 15] = 1; }
            for (int c = 0; c < 16; c++) { map[0, c] = 1; map[29, c] = 1; }
        }
        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            // Velocity decays by 0.8 each frame and gains 0.05 per unit of stick tilt, negated
            // because rows grow downward.
            if (gameType != GameType.Demo)
            {

                //adjust the character in line with joystick
                characterDirectionY = characterDirectionY * 0.8f //friction
                    + -Input.amountLeftThumbstickY(playerIndex) * 0.05f;


                characterPositionY += characterDirectionY;

                // Leaving the 4.5 to 11.5 band undoes the step and reverses the velocity, so the
                // character bounces inside rows 4 to 11.
                if (characterPositionY < 4.5f || characterPositionY > 11.5f)
                {
                    characterPositionY -= characterDirectionY;
                    characterDirectionY = -characterDirectionY;
                }
            }

            frame++;
            left += speed[(int)gameType] * (gameType == GameType.Demo ? 1 : UsefulStuff.transition(0, accelerationFrames, frame, false, false, 1)); //always accelerate in the demo: acceleration just wastes time and sometimes stuck in a corner

            // Subtracting 5 more than roadLength restarts the loop a little before column 0.
            if (gameType == GameType.Demo)
            {
                //always be first in the demo, but have each cycle loop (happens once)
                if (left > roadLength) left -= roadLength + 5;
            }


            if (gameType != GameType.Demo)
            {
                // At 295.5 the finish column, roadLength - 1, sits at screen x 3.5 beside the
                // character drawn at 2.5; clamping left there stops the scroll.
                if (left >= roadLength - 4.5f)
                {
                    left = roadLength - 4.5f;
                    pass();
                    characterExplosion = 1;
                }
                else
                    for (int c = (int)(left + 3); c < (int)(left + 3) + 1; c++)//only check one block for character overlap (is faster and works because it's line by line)
                        if (characterPositionY > blockMinPosition[c] && characterPositionY < blockMaxPosition[c] + 1)
                        {
                            // The test treats rows min..max as covering y from min to max + 1, so
                            // a block with min 6 and max 9 hits a character at 7.2 but not one at
                            // 10.2.
                            fail();
                            characterExplosion = 1;
                            break;
                        }
            }

            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass) { base.Draw(gameTime); return; }

            activateRenderTarget();



            //road
            int yvar, c;
            for (c = 0; c < roadLength; c++)
                if (c - left > 0.5f && c - left < width - 0.5f)
                {
                    // In play the last column becomes a yellow finish line across every road row;
                    // regenerate never places blocks there.
                    if (c == roadLength - 1 && gameType != GameType.Demo)
                    {
                        //finish line
                        for (yvar = roadTop; yvar < roadBottom + 1; yvar++)
                            drawObject(ImageType.Block, c - left, yvar + 0.5f, Color.Yellow);
                    }
                    else
                        for (yvar = blockMinPosition[c]; yvar <= blockMaxPosition[c]; yvar++)
                            drawObject(ImageType.Block, c - left, yvar + 0.5f, Color.Tomato);
                }

            // The images span 12 + 12 + 6 = 30 columns and shift by the fractional part of left,
            // so the edges scroll with the road.
            float x = 0.5f - (float)(left - (int)(left)); //draw 1 extra line along at 12 blocks, 6 blocks....and at the start
            drawObject(ImageType._12Blocks, x, roadTop + 0.5f);
            drawObject(ImageType._12Blocks, x, roadBottom + 0.5f);
            x += 12;
            drawObject(ImageType._12Blocks, x, roadTop + 0.5f);
            drawObject(ImageType._12Blocks, x, roadBottom + 0.5f);
            x += 12;
            drawObject(ImageType._6Blocks, x, roadTop + 0.5f);
            drawObject(ImageType._6Blocks, x, roadBottom + 0.5f);

            drawMap();

            //character
            if (gameType != GameType.Demo)            
                drawObject(ImageType.Block, 2.5f, characterPositionY, Color.LimeGreen, 1f, characterExplosion);
            if (characterExplosion > 0 && characterExplosion < 60) characterExplosion++; 

            base.Draw(gameTime);
        }
        public void regenerate(GameType gameType)
        {
            reset(gameType);

            roadTop = 3;
            roadBottom = roadTop + roadRadius * 2 - 1;
            characterPositionY = 8;
            characterDirectionY = 0;

            for (int c = 0; c < roadLength; c++)
            {
                blockMinPosition[c] = -1;
                blockMaxPosition[c] = -2;
            }

            // New obstacles start only from column 25 up to 277, leaving an empty run-up and an
            // empty stretch before the finish.
            int position = 25;
            int border = -1;
            int consecutiveTopBorders = 0, consecutiveBottomBorders = 0;

            while (position < roadLength - 22)
            {
                int i = blockWidths[(int)gameType][random.Next(blockWidths[(int)gameType].Length)];


                int j, k;

                // After three obstacles without a top border one is forced, and likewise for the
                // bottom; otherwise the type is random but never repeats the last one.
                if (consecutiveTopBorders >= 3)
                    k = 1;
                else if (consecutiveBottomBorders >= 3)
                    k = 2;
                else
                    do { k = random.Next(0, 3); } while (k == border); //0 no, 1 top, 2 bottom

                // k is reused below as the bottom row, so the type is saved first.
                border = k; //save the border type for the next time


                // A middle block spans rows 6 or 7 to 8 or 9, leaving gaps above and below; a top
                // block starts at row 4, the highest row the character reaches, forcing it below;
                // a bottom block mirrors this down to row 11.
                if (k == 0) //no border
                {
                    j = random.Next(roadTop + 3, 8);
                    k = random.Next(8, roadBottom - 2);

                    consecutiveTopBorders++;
                    consecutiveBottomBorders++;
                }
                else if (k == 1) //top border
                {
                    j = roadTop + 1;
                    k = random.Next(8, roadBottom - 2);

                    consecutiveTopBorders = 0;
                    consecutiveBottomBorders++;
                }
                else //bottom border
                {
                    j = random.Next(roadTop + 3, 8);
                    k = roadBottom - 1;

                    consecutiveTopBorders++;
                    consecutiveBottomBorders = 0;
                }

                for (int l = 0; l < i; l++)
                {
                    blockMinPosition[position] = j;
                    blockMaxPosition[position++] = k;
                }


                //position now moved to the end of the block, so add the gap
                position += blockGaps[(int)gameType][random.Next(blockGaps[(int)gameType].Length)];
            }

            
            characterExplosion = 0;
            left = 0;
            frame = 0;
        }
        protected override void additionalUpdate()
        {
            if (!passed && !failed) Update(null); //for user generated levels

            base.additionalUpdate(); //always leave at end - but pretty obvious why
        }
    }

}
