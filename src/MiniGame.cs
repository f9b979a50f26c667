/*
 * Base class for every minigame played on a 30 by 16 cell grid. It holds the per-attempt state:
 * pass and fail flags, a frame clock that fails the game at 3600 frames, per-player running totals
 * and a seeded Random. It also holds the drawing helpers that turn grid coordinates into sprites
 * inside a scalable playing area. A subclass such as Split calls reset from its regeneration, runs
 * its own logic in Update and then calls base.Update, which handles the clock, the instructions
 * overlay, the B give-up and fast forward. Fast forward calls the subclass's additionalUpdate with
 * doNotCallBaseUpdate set, so an extra logic step runs without the clock counting twice. Drawing
 * goes through activateRenderTarget, drawMap and drawObject into a private render target, which
 * drawRenderTarget draws onto the playing area, rotated about its centre.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Text;
using Microsoft.Xna.Framework.Input;

namespace MinigameMarathon {
    public abstract class MiniGame : DrawableGameComponent {
        #region Constants

        /// <summary>
        /// Grid size in cells. Every map, position table and grid-to-pixel conversion is built from
        /// these, so a cell is playingArea.Width / 30 pixels wide, e.g. 64 pixels for a 1920-wide
        /// area.
        /// </summary>
        protected const int width = 30;
        protected const int height = 16;
        protected const int framesSecond = 60;
        /// <summary>
        /// Map cell values. drawMap treats any value above 0 as filled and colours it with
        /// mapColours[value - 1].
        /// </summary>
        public const int emptyCell = 0, blockCell = 1;
        /// <summary>
        /// Origins for drawObject: 64 is the centre of a full 128-texel bordered cell and 32 the
        /// centre of its 64-texel inner part, so either kind is drawn centred on the given grid
        /// point.
        /// </summary>
        private static readonly Vector2 imageCentre = new Vector2(64);
        public static readonly Vector2 noBorderImageCentre = new Vector2(32);
        /// <summary>
        /// Source rectangles in blocksImage. Each noBorder one is the inner 64x64 of the matching
        /// 128x128 cell, trimmed by 32 texels on every side.
        /// </summary>
        private static readonly Rectangle blockRectangle = new Rectangle(0, 0, 128, 128);
        private static readonly Rectangle ballRectangle = new Rectangle(128, 0, 128, 128);
        public static readonly Rectangle noBorderBlockRectangle = new Rectangle(32, 32, 64, 64);
        public static readonly Rectangle noBorderBallRectangle = new Rectangle(160, 32, 64, 64);
        private static readonly Rectangle leftHalfOfBlockRectangle = new Rectangle(0, 0, 64, 128);
        private static readonly Rectangle rightHalfOfBlockRectangle = new Rectangle(64, 0, 64, 128);
        private static readonly Rectangle topHalfOfBlockRectangle = new Rectangle(0, 0, 128, 64);
        private static readonly Rectangle bottomHalfOfBlockRectangle = new Rectangle(0, 64, 128, 64);
        /// <summary>
        /// Indexed by map value minus one, so 1 is white, 2 Tomato and 3 yellow.
        /// </summary>
        public static readonly Color[] mapColours = { Color.White, Color.Tomato, Color.Yellow };
        /// <summary>
        /// Regions passed to the explosion effect in drawObject, chosen by whether a ball or a
        /// block is drawn. They are given as fractions, not texels.
        /// </summary>
        private static readonly Vector4 blockImageSection = new Vector4(0, 0, 0.125f, 1);
        private static readonly Vector4 ballImageSection = new Vector4(0.125f, 0, 0.125f, 1);
        /// <summary>
        /// Strips of 2 to 12 joined cells, each 64 texels wider than the last, selected by
        /// imageType minus ImageType._2Blocks. drawMap uses them to draw a run of equal cells in
        /// one call.
        /// </summary>
        private static readonly Rectangle[] multipleBlocks = { new Rectangle(256, 0, 128, 64), new Rectangle(256, 0, 192, 64), new Rectangle(256, 0, 256, 64), new Rectangle(256, 0, 320, 64), new Rectangle(256, 0, 384, 64), new Rectangle(256, 0, 448, 64), new Rectangle(256, 0, 512, 64), new Rectangle(256, 0, 576, 64), new Rectangle(256, 0, 640, 64), new Rectangle(256, 0, 704, 64), new Rectangle(256, 0, 768, 64) };
        private static readonly Rectangle leftAndRightEdgeBlocksRectangle = new Rectangle(256, 96, 448, 32);

        public enum GameType { Easy, Tricky, Devious, RockHard, Demo }

        /// <summary>
        /// Bat4, Plank2, BlockTop, BlockBottomRight and BlockRight share values with earlier
        /// members (4, 4, 1, 2, 3). drawObject therefore draws them exactly as TopHalfOfBlock,
        /// TopHalfOfBlock, Ball, LeftHalfOfBlock and RightHalfOfBlock.
        /// </summary>
        public enum ImageType { Block, Ball, LeftHalfOfBlock, RightHalfOfBlock, TopHalfOfBlock, BottomHalfOfBlock, _2Blocks, _3Blocks, _4Blocks, _5Blocks, _6Blocks, _7Blocks, _8Blocks, _9Blocks, _10Blocks, _11Blocks, _12Blocks, LeftAndRightEdgeBlocks, Bat4 = 4, Plank2 = 4, BlockTop = 1, BlockBottomRight = 2, BlockRight = 3 }

        /// <summary>
        /// Indexed by minigameIndex. The first constructor wraps each entry into lines, and Draw
        /// shows the lines for this instance's index in the instructions overlay.
        /// </summary>
        private static readonly string[] minigameDescriptions = {
                                                                    "Avoid the red bouncing balls for as long as you can!",
                                                                    "Stay within the moving box!",
                                                                    "Move the bat left and right to keep the ball up and destroy all the bricks!",
                                                                    "Collect the yellow balls without being hit by any of the chasing red ones!",
                                                                    "Collect the yellow balls that are moving in a circular motion without running into a red one!",
                                                                    "Collect all the yellow squares without hitting a red one. Squares turn from yellow to red once collected!",
                                                                    "Cross the screen on the moving platforms without falling off!",
                                                                    "Move up and down to dodge the red blocks!",
                                                                    "Collect the falling yellow blocks without hitting a red one!",
                                                                    "Collect 75% of the falling yellow blocks without hitting a red one!",
                                                                    "Move through the gaps in the walls to get from one side of the screen to the other!",
                                                                    "Move left and right to jump onto the platforms and get to the top!",
                                                                    "Move the ball left and right to keep it bouncing on the moving platform!",
                                                                    "Get through the maze without hitting a wall!",
                                                                    "Get through the maze without coming within one square (horizontally, vertically or diagonally) of a mine!",
                                                                    "Move left and right to follow the path and get to the end without hitting the sides!",
                                                                    "Move left and right to bounce on the platforms and get to the end!",
                                                                    "Push the blocks out of the way to get to the target without getting stuck!",
                                                                    "Avoid the red raindrops and collect a yellow one when you see it!",
                                                                    "Cross to the top of the screen without hitting any of the red blocks moving across it!",
                                                                    "Navigate the snake towards the targets without the snake hitting itself or a wall!",
                                                                    "Collect the spinning yellow balls without hitting a red one!",
                                                                    "Avoid the red walls as the screen splits into smaller and smaller sections!",
                                                                    "Move left and right to get across the screen without getting squashed!",
                                                                    "Move the bat on the left of the screen up and down to beat the computer at tennis!",
                                                                    "Get to the other side by moving through the gaps in the tunnel without hitting the edges!"};
        /// <summary>
        /// Button prompt shown under the instructions, chosen by playerIndex, so player indexes 0
        /// to 3 are covered, matching the four entries of totalTime.
        /// </summary>
        private static readonly string[] guideButtonAndAButtonStrings = { "{g0}{a}", "{g1}{a}", "{g2}{a}", "{g3}{a}" };
        #endregion

        #region Variables
        /// <summary>
        /// Set by the first constructed instance so that the static tables, textures and sounds are
        /// filled only once.
        /// </summary>
        private static bool loadedStaticStuff = false;
        /// <summary>
        /// Cell centres in grid units: column a sits at a + 0.5, e.g. column 3 at 3.5, which
        /// drawObject then scales into pixels.
        /// </summary>
        protected static float[] fixedXPositions = new float[width];
        protected static float[] fixedYPositions = new float[height];
        protected static Vector2[,] fixedPositions = new Vector2[width, height];

        /// <summary>
        /// Per-instance cell grid indexed [x, y]. 0 is empty and any positive value is drawn by
        /// drawMap in mapColours[value - 1].
        /// </summary>
        protected int[,] map = new int[width, height];
        protected Rectangle playingArea;

        public static Texture2D blocksImage;

        /// <summary>
        /// active gates logic and the instructions overlay. activeDrawing is what subclasses check
        /// before drawing, so a minigame can still be drawn while its logic is stopped.
        /// </summary>
        protected bool active;
        protected bool activeDrawing;

        protected int playerIndex;

        /// <summary>
        /// Ratio of playing-area width to 1920, set in setPlayingArea. It scales every sprite so
        /// the grid keeps its proportions at any size.
        /// </summary>
        private float blockScale;

        protected bool passed;
        protected bool failed;

        /// <summary>
        /// Frames played per player index across minigames, cleared by resetAllMinigames. time
        /// counts only this minigame's frames and fails it at 3600.
        /// </summary>
        public static int[] totalTime = new int[4];
        private int time;

        /// <summary>
        /// Sized to the main screen rather than the playing area, so drawRenderTarget copies only
        /// its top-left, playing-area-sized region.
        /// </summary>
        private RenderTarget2D renderTarget;
        private Game game;

        private bool resultsScreen;

        protected GameType gameType;

        protected Random random;
        /// <summary>
        /// Shared by all minigames and changed only in resetAllMinigames. Until then, every reset
        /// rebuilds random with the same seed, so a minigame replays the same random sequence.
        /// </summary>
        static int randomSeed;

        protected int fastForward; //When the user presses A to fast forward.
        bool doNotCallBaseUpdate; //Used to stop the updates being called twice when the user is doing fast forward.

        /// <summary>
        /// Set to 1 when the player gives up with B, then counted up each frame. It is read back
        /// through getImmediateFailValue.
        /// </summary>
        int immediateFail;
        bool failDueToTimeRunOut;

        protected int instructionsDisplay; //If the instructions are being displayed if greater than -1.

        /// <summary>
        /// Reused by getTime so formatting allocates no new strings. Each call overwrites the text
        /// of the previous call, whichever instance made it.
        /// </summary>
        static StringBuilder timeStringBuilder = new StringBuilder();

        /// <summary>
        /// Wrapped lines per description, filled from minigameDescriptions by the first
        /// constructor.
        /// </summary>
        static string[][] minigameDescriptionsSplit = new string[minigameDescriptions.Length][];

        int minigameIndex;
        #endregion

        #region Initialisation
        /// <summary>
        /// The one-time block also calls reset(GameType.Demo) on the first instance itself, which
        /// deactivates it unless it is a results screen.
        /// </summary>
        public MiniGame(Game game, int playerIndex, bool resultsScreen, int minigameIndex)
            : base(game) {
            this.resultsScreen = resultsScreen;
            this.playerIndex = playerIndex;
            this.minigameIndex = minigameIndex;

            if(!loadedStaticStuff) {
                loadedStaticStuff = true;

                for(int a = 0; a < width; a++) {
                    fixedXPositions[a] = (float)a + 0.5f;
                }
                for(int a = 0; a < height; a++) {
                    fixedYPositions[a] = (float)a + 0.5f;
                }

                for(int a = 0; a < width; a++) {
                    for(int b = 0; b < height; b++) {
                        fixedPositions[a, b] = new Vector2(fixedXPositions[a], fixedYPositions[b]);
                    }
                }
                // Wraps each description with Text.splitText. Draw later centres the lines
                // vertically using their count.
                for(int a = 0; a < minigameDescriptions.Length; a++) {
                    minigameDescriptionsSplit[a] = Text.splitText(minigameDescriptions[a], 1, 800, 1);
                }

                blocksImage = game.Content.Load<Texture2D>("images\\blocks");

                passSound = game.Content.Load<SoundEffect>("audio\\pass");
                failSound = game.Content.Load<SoundEffect>("audio\\fail");

                reset(GameType.Demo);
            }
            this.game = game;

            // Each instance owns its own target with a 16-bit depth buffer, which
            // activateRenderTarget clears and draws into.
            renderTarget = new RenderTarget2D(game.GraphicsDevice, GameControl.mainScreen[0][0].Width, GameControl.mainScreen[0][0].Height, false, SurfaceFormat.Color, DepthFormat.Depth16);
            // A negative DrawOrder makes this component draw before components left at the default
            // order of 0.
            DrawOrder = -1;
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime) {
            // Outside a pause, the counters run even while the minigame is inactive, fading out or
            // behind a message, so that on-screen effects driven by them can finish. Here
            // immediateFail wraps back to 0 when it reaches 30.
            if(GameControl.paused == -1 && !doNotCallBaseUpdate) {
                if(fastForward > 0) {
                    fastForward--;
                }

                if(immediateFail > 0) {
                    immediateFail++;
                    if(immediateFail == width) {
                        immediateFail = 0;
                    }
                }
            }
            // Past this point the minigame is really playing: content loaded, active, unpaused,
            // not fading, no message and the window focused. The nested fast-forward call also
            // stops here, so the clock, input and counters run once per real frame.
            if(Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || doNotCallBaseUpdate || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive) {
                base.Update(gameTime);
                return;
            }

            // The clock runs only during play, not while instructions show or on a results screen.
            if(!resultsScreen && instructionsDisplay == -1) {
                time++;
                totalTime[playerIndex]++;
            }

            if(gameType != GameType.Demo) {
                // instructionsDisplay counts 0 to 60 as the overlay fades in and out, and holds at
                // 30 (width) until A is pressed. Pressing A between 6 and 30 mirrors the value to
                // 61 minus it, e.g. 20 becomes 41, so the fade-out continues from the matching
                // point and the overlay closes at 60.
                if(instructionsDisplay > 5 && instructionsDisplay <= width) {
                    if(Input.stateA(true, playerIndex)) {
                        Audio.playSoundEffect(TitleScreen.menuSelectSound);
                        instructionsDisplay = 61 - instructionsDisplay;
                    }
                }
                else if(instructionsDisplay == -1 && !passed && !failed && Input.stateA(false, playerIndex)) {
                    for(int a = 0; a < 2; a++) {
                        if(fastForward < width) {
                            fastForward++;
                        }
                    }
                    // The flag makes the nested call back into this Update take the early return,
                    // so the extra step advances only the subclass's logic, not the clock, input
                    // or counters.
                    doNotCallBaseUpdate = true;
                    additionalUpdate();
                    doNotCallBaseUpdate = false;
                }

                // The value is frozen at 30 so the overlay stays fully shown until A is pressed.
                // At 60 the overlay is finished, and -1 starts the clock.
                if(instructionsDisplay >= 0 && instructionsDisplay != width) {
                    instructionsDisplay++;
                    if(instructionsDisplay == 60) {
                        instructionsDisplay = -1;
                    }
                }
            }
            // While playing, this adds a second step per frame on top of the counter block above,
            // which otherwise runs even when the minigame is inactive.
            if(immediateFail > 0) {
                immediateFail++;
            }
            // B gives up at once during play. immediateFail marks the failure as chosen by the
            // player, as opposed to the timeout recorded below.
            if(gameType != GameType.Demo && !passed && !failed && !resultsScreen && instructionsDisplay == -1 && Input.stateB(true, playerIndex)) {
                fail();
                immediateFail = 1;
            }
            // 3600 frames is one minute at the 60 frames per second that getTime also assumes.
            // failDueToTimeRunOut records that this fail came from the clock.
            if(!passed && !failed && time == 3600) {
                fail();
                failDueToTimeRunOut = true;
            }

            base.Update(gameTime);
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime) {
            // Checks active rather than activeDrawing. Subclasses call this after their own
            // drawing, so the overlay lands on top inside the render target.
            if(Game1.gameState == Game1.GameState.LoadingContent || !active || Game1.drawPass != Game1.DrawPasses._2DPass) {
                base.Draw(gameTime);
                return;
            }
            if(instructionsDisplay > -1) {
                float opacity = UsefulStuff.doubleTransition(0, 60, instructionsDisplay);
                // Drawn from 0,0 at playing-area size because it goes into the render target,
                // whose top-left becomes playingArea's top-left in drawRenderTarget.
                Game1.spriteBatch.Draw(Game1.whiteScreen, new Rectangle(0, 0, playingArea.Width, playingArea.Height), Color.Black * opacity * 0.875f);

                Vector2 playingAreaCentre = getPlayingAreaCentre();
                // Text scale follows the playing-area width, e.g. 1.0 at 900 pixels and 2.0 at
                // 1800.
                float textScale = playingArea.Width / 900f;

                int initialTextRenderX = (int)playingAreaCentre.X - playingArea.X + 1000000;
                // Starts above the centre by half the text block's height. Each line takes 45
                // times the scale, so half is the line count times 22.5; with 3 lines at scale 1
                // the text starts 67 pixels above centre.
                int textRenderY = (int)playingAreaCentre.Y - playingArea.Y + 1000000 - (int)(minigameDescriptionsSplit[minigameIndex].Length * textScale * 22.5f);
                Color textColour = Color.White * opacity;
                Color textShadowColour = Color.Black * opacity;
                for(int a = 0; a < minigameDescriptionsSplit[minigameIndex].Length; a++) {
                    Text.drawText(minigameDescriptionsSplit[minigameIndex][a], 1, initialTextRenderX, textRenderY, textColour, textShadowColour, textScale, 1, SpriteEffects.None);
                    textRenderY += (int)(textScale * 45);
                }

                // Half a line of extra gap before the button prompt.
                textRenderY += (int)(textScale * 22.5f);
                Text.drawText(guideButtonAndAButtonStrings[playerIndex], 1, initialTextRenderX, textRenderY, textColour, textShadowColour, textScale, 1, SpriteEffects.None);
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Ends the caller's open sprite batch, so it must be called between Begin and End, then
        /// restarts batching on the private target. Immediate mode sends each sprite at once, which
        /// lets drawObject switch the particle effect around a single sprite.
        /// </summary>
        protected void activateRenderTarget() {
            Game1.spriteBatch.End();

            game.GraphicsDevice.SetRenderTarget(renderTarget);
            game.GraphicsDevice.Clear(Color.Transparent);
            Game1.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SpriteBatchEffects.spriteBatchEffect);
        }
        /// <summary>
        /// Draws the target's playing-area-sized region at playingArea's position. Adding origin to
        /// the position and also passing it as the origin makes the rotation, including the
        /// UsefulStuff.wave term, pivot on the area's centre.
        /// </summary>
        public void drawRenderTarget(float rotation, float alpha) {
            Vector2 origin = new Vector2(playingArea.Width / 2f, playingArea.Height / 2f);
            Game1.spriteBatch.Draw(renderTarget, new Vector2(playingArea.X, playingArea.Y) + origin, new Rectangle(0, 0, playingArea.Width, playingArea.Height), Color.White * alpha, rotation + UsefulStuff.wave(360, 0.025f, 0), origin, 1, SpriteEffects.None, 0);

        }

        /// <summary>
        /// -1, -1 matches no cell, so nothing is drawn offset.
        /// </summary>
        protected void drawMap() {
            drawMap(-1, -1, 0, 0);
        }
        /// <summary>
        /// Draws filled cells as merged horizontal runs of up to 12 equal values. The cell at
        /// (blockOffsetX, blockOffsetY) can optionally be drawn on its own, shifted by the offset
        /// amounts in grid units.
        /// </summary>
        protected void drawMap(int blockOffsetX, int blockOffsetY, float offsetXAmount, float offsetYAmount) {
            for(int y = 0; y < height; y++) {
                // The top and bottom rows are drawn across the full width. Other rows skip columns
                // 0 and 29, whose cells are drawn instead as the side strips after the loop.
                for(int x = y == 0 || y == height - 1 ? 0 : 1; x < (y == 0 || y == height - 1 ? width : width - 1); x++) {
                    if(map[x, y] > 0) {
                        // This local run length hides the class constant, which is why
                        // MiniGame.width is spelled out below.
                        int width = 1;
                        if(x == blockOffsetX && y == blockOffsetY) {
                            drawObject(width == 1 ? ImageType.Block : ImageType._2Blocks + (width - 2), fixedXPositions[x] + offsetXAmount, fixedYPositions[y] + offsetYAmount, mapColours[map[x, y] - 1], 1, 0);
                        }
                        else {
                            // Extends the run while the next cell has the same value and is not
                            // the offset cell, capped at 12 and at the grid edge. For Split's top
                            // border of thirty 2s this gives runs of 12, 12 and 6, starting at
                            // columns 0, 12 and 24.
                            while(width < 12 && x + width < MiniGame.width && map[x + width, y] == map[x, y] && !(y == blockOffsetY && x + width == blockOffsetX)) {
                                width++;
                            }
                            // Drawn at the first cell's centre. With the 32-texel no-border
                            // origin, the strip extends rightward from there over the whole run.
                            drawObject(width == 1 ? ImageType.Block : ImageType._2Blocks + (width - 2), fixedXPositions[x], fixedYPositions[y], mapColours[map[x, y] - 1], 1, 0);
                        }
                        // Skips the cells the run covered; the loop's own x++ moves past the last
                        // one.
                        if(width > 1) {
                            x = x + width - 1;
                        }
                    }
                }
            }
            // Only row 1's value decides whether each side column is drawn and in what colour. It
            // is drawn as one strip, turned a quarter turn, at double scale.
            if(map[0, 1] > 0) {
                drawObject(ImageType.LeftAndRightEdgeBlocks, fixedXPositions[0] - 0.5f, fixedYPositions[1] + 0.5f, mapColours[map[0, 1] - 1], 2, 0);
            }
            if(map[width - 1, 1] > 0) {
                drawObject(ImageType.LeftAndRightEdgeBlocks, fixedXPositions[width - 1] - 0.5f, fixedYPositions[1] + 0.5f, mapColours[map[width - 1, 1] - 1], 2, 0);
            }
        }

        /// <summary>
        /// White, scale 1, no explosion.
        /// </summary>
        protected void drawObject(ImageType imageType, float blockX, float blockY) {
            drawObject(imageType, blockX, blockY, mapColours[0]);
        }
        /// <summary>
        /// Converts grid coordinates to pixels in the playing area, e.g. blockX 15.5 in a 1920-wide
        /// area gives 1920 * 15.5 / 30 = 992. A positive explosionAmount switches to the bordered
        /// 128-texel images and wraps this one sprite in the explosion effect; otherwise plain
        /// blocks and balls use their 64-texel inner parts.
        /// </summary>
        protected void drawObject(ImageType imageType, float blockX, float blockY, Color colour, float scale = 1, int explosionAmount = 0) {
            Rectangle imageSection;
            float horizontalTextureShift = 0, verticalTextureShift = 0;
            bool allowPulsating = explosionAmount > 0, drawingBlocksWithBorder = allowPulsating;
            float imageRotation = 0;
            if(imageType == ImageType.Block) {
                imageSection = drawingBlocksWithBorder ? blockRectangle : noBorderBlockRectangle;
            }
            else if(imageType == ImageType.LeftHalfOfBlock) {
                imageSection = leftHalfOfBlockRectangle;
                drawingBlocksWithBorder = true;
            }
            else if(imageType == ImageType.RightHalfOfBlock) {
                imageSection = rightHalfOfBlockRectangle;
                // The right half's source starts 64 texels into the block, but the origin's x of
                // 64 is that half's left edge rather than the block's centre. The sprite is pushed
                // right by 64 scaled texels so the half sits where it would in a whole block.
                horizontalTextureShift = 64 * scale * blockScale;
                drawingBlocksWithBorder = true;
            }
            else if(imageType == ImageType.TopHalfOfBlock) {
                imageSection = topHalfOfBlockRectangle;
                drawingBlocksWithBorder = true;
            }
            else if(imageType == ImageType.BottomHalfOfBlock) {
                imageSection = bottomHalfOfBlockRectangle;
                // Same correction vertically for the bottom half.
                verticalTextureShift = 64 * scale * blockScale;
                drawingBlocksWithBorder = true;
            }
            else if(imageType == ImageType.Ball) {
                imageSection = drawingBlocksWithBorder ? ballRectangle : noBorderBallRectangle;
            }
            else if(imageType == ImageType.LeftAndRightEdgeBlocks) {
                imageSection = leftAndRightEdgeBlocksRectangle;
                // The edge strip is stored horizontally and turned a quarter turn so it runs down
                // the side of the grid.
                imageRotation = MathHelper.Pi / 2;
            }
            else {
                // Any other type is one of the _2Blocks to _12Blocks strips, and the enum offset
                // picks its entry. For example, _5Blocks gives index 3, a 320-texel strip.
                imageSection = multipleBlocks[imageType - ImageType._2Blocks];
            }
            if(allowPulsating) {
                // Set before the draw and restored after. It affects only this sprite because
                // activateRenderTarget began the batch in Immediate mode.
                SpriteBatchEffects.setParticleEffect(SpriteBatchEffects.SpriteBatchParticleEffectType.Explosion, explosionAmount, imageType == ImageType.Ball ? ballImageSection : blockImageSection);
            }
            // Multiplying by blockScale keeps a no-border cell exactly one grid cell wide. In a
            // 1920-wide area blockScale is 1 and the 64-texel section fills the 64-pixel cell,
            // while a bordered 128-texel image overhangs by 32 pixels on each side.
            Game1.spriteBatch.Draw(blocksImage, new Vector2(playingArea.Width * (blockX / width) + horizontalTextureShift, playingArea.Height * (blockY / height) + verticalTextureShift), imageSection, colour, imageRotation, drawingBlocksWithBorder ? imageCentre : noBorderImageCentre, scale * blockScale, SpriteEffects.None, 0);
            if(allowPulsating) {
                SpriteBatchEffects.restoreNormalEffect();
            }
        }
        #endregion

        public void activate() {
            active = true;
        }
        public void activateDrawing() {
            activeDrawing = true;
        }
        public void deactivate() {
            active = false;
        }
        public void deactivateDrawing() {
            activeDrawing = false;
        }
        /// <summary>
        /// Until this is called blockScale is 0 and sprites draw at zero size. For example, a
        /// 960-wide area gives blockScale 0.5.
        /// </summary>
        public void setPlayingArea(Rectangle playingArea) {
            this.playingArea = playingArea;
            blockScale = playingArea.Width / 1920f;
        }

        /// <summary>
        /// Clears per-attempt state and is called from subclasses' regeneration. Results-screen
        /// instances keep their active flags, and the new Random reuses the shared seed.
        /// </summary>
        protected void reset(GameType gameType) {
            if(!resultsScreen) {
                deactivate();
                deactivateDrawing();
            }

            passed = false;
            failed = false;

            immediateFail = 0;
            failDueToTimeRunOut = false;
            time = 0;

            this.gameType = gameType;

            // Instructions start at 0 (fading in, clock stopped) only when the stored setting
            // allows it and this is a playable, non-results attempt.
            instructionsDisplay = TitleScreen.mainStorage.showInstructions && !resultsScreen && gameType != GameType.Demo ? 0 : -1;

            fastForward = 0;

            random = new Random(randomSeed);
        }
        /// <summary>
        /// Clears every player's running total and picks a new shared seed, so later resets draw
        /// different random sequences.
        /// </summary>
        public static void resetAllMinigames() {
            for(int a = 0; a < totalTime.Length; a++) {
                totalTime[a] = 0;
            }
            randomSeed = UsefulStuff.random.Next(int.MaxValue);
        }

        /// <summary>
        /// Counts once per attempt and never after a fail, and Demo runs cannot pass. On a results
        /// screen, passed is still set, but no sound plays and the stored count is not raised.
        /// </summary>
        protected void pass() {
            if(!failed && !passed && gameType != GameType.Demo) {
                if(!resultsScreen) {
                    TitleScreen.mainStorage.totalPuzzlesPassed++;
                    Audio.playSoundEffect(passSound);
                }
                passed = true;
            }
        }
        /// <summary>
        /// Same once-only rule as pass, but without the results-screen exception: the sound and
        /// stored count happen either way.
        /// </summary>
        protected void fail() {
            if(!failed && !passed && gameType != GameType.Demo) {
                Audio.playSoundEffect(failSound);
                TitleScreen.mainStorage.totalPuzzlesFailed++;
                failed = true;
            }
        }

        public bool isPassed() {
            return passed;
        }
        public bool isFailed() {
            return failed;
        }
        /// <summary>
        /// Formats time as seconds and hundredths: time % 60 * 10 / 6 maps frames 0 to 59 onto 0 to
        /// 98, and single digits get a leading 0. For example, 63 frames gives 1 second and 3 * 10
        /// / 6 = 5, written 1.05; 90 frames gives 1.50.
        /// </summary>
        public StringBuilder getTime() {
            timeStringBuilder.Length = 0;
            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, time / 60);
            timeStringBuilder.Append('.');
            int tenths = time % 60 * 10 / 6;
            if(tenths < 10) {
                timeStringBuilder.Append('0');
            }
            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, tenths);
            return timeStringBuilder;
        }
        public bool drawingIsActive() {
            return activeDrawing;
        }
        public int getTimeFrames() {
            return time;
        }
        /// <summary>
        /// In screen coordinates, halving width and height with integer division.
        /// </summary>
        public Vector2 getPlayingAreaCentre() {
            return new Vector2(playingArea.X + playingArea.Width / 2, playingArea.Y + playingArea.Height / 2);
        }

        /// <summary>
        /// Even odds from the seeded random, so the result repeats for the same seed.
        /// </summary>
        protected bool randomBool() {
            return random.Next(2) == 0;
        }

        /// <summary>
        /// Called once per fast-forward frame from Update with doNotCallBaseUpdate set. Subclasses
        /// override it to run one extra logic step.
        /// </summary>
        protected virtual void additionalUpdate() {

        }

        public int getImmediateFailValue() {
            return immediateFail;
        }

        public bool getWhetherTimeHasRunOut() {
            return failDueToTimeRunOut;
        }

        public int getFastForwardValue() {
            return fastForward;
        }

        /// <summary>
        /// Closes the overlay at once, which also lets the clock run.
        /// </summary>
        public void resetInstructionsDisplay() {
            instructionsDisplay = -1;
        }

        /// <summary>
        /// Loaded by the first constructor and shared by all minigames.
        /// </summary>
        static SoundEffect passSound, failSound;
    }
}
