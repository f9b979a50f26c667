/*
 * Runs a collecting game: balls drop from a dropper sweeping across the top, stack in columns, and
 * the player's block collects them by touching them. The parallel lists blockX, blockY,
 * blockExplosion and blockIsRed hold one entry per ball and are always added to and removed from
 * together. An explosion value of 0 means intact, 1 to 59 exploding and 60 gone; gone balls are
 * not drawn and no longer hold up balls above them. Collecting 150 yellow balls passes and
 * touching a red one fails, while the demo culls balls to keep the field from filling.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
    public class Fill : MiniGame, IMiniGame
    {
        const int maxBalls = 200;
        const int yellowBallsRequired = 150;

        /// <summary>
        /// Balls both spawn and fall only on frames divisible by this value, so it sets drop rate
        /// and fall speed together.
        /// </summary>
        static readonly int[] framesBetweenDrop = { 4, 4, 3, 2, 4 }; //if 1, there is a race condition whereby blocks might fall off screen before rendering happens
        /// <summary>
        /// Roughly the spacing between red balls, as used by the rule in Update.
        /// </summary>
        static readonly int[] chanceOfRedBall = { 22, 18, 14, 10, 10 };

        Vector2 characterPosition;
        Vector2 characterDirection;
        int characterExplosion;

        int fillX;
        int fillDirection;

        int frame;

        List<int> blockX = new List<int>();
        List<int> blockY = new List<int>();
        List<int> blockExplosion = new List<int>();
        List<bool> blockIsRed = new List<bool>();

        int yellowBallsCollected;
        int blocksSinceLastRed;
        /// <summary>
        /// Pitch rises 1/150 per yellow ball, reaching 1 as the pass count is met.
        /// </summary>
        float collectSoundPitch;

        public Fill(Game game, int playerIndex, int minigameIndex)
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

            if (gameType != GameType.Demo)
            {
                //adjust the character in line with joystick
                characterDirection = characterDirection * 0.5f //friction
                    +
                            new Vector2(
                            Input.amountLeftThumbstickX(playerIndex),
                            -Input.amountLeftThumbstickY(playerIndex)) * 0.1f;


                // Velocity halves each frame and gains 0.1 per unit of stick tilt; a step that
                // leaves the 1.5 margin is undone and that axis reversed, so the block bounces off
                // the walls.
                characterPosition += characterDirection;

                if (characterPosition.X < 1.5f || characterPosition.X > (width - 1.5f))
                {
                    characterPosition.X -= characterDirection.X;
                    characterDirection.X = -characterDirection.X;
                }
                if (characterPosition.Y < 1.5f || characterPosition.Y > (height - 1.5f))
                {
                    characterPosition.Y -= characterDirection.Y;
                    characterDirection.Y = -characterDirection.Y;
                }
            }

            //generate balls in holes
            frame++;
            if (frame % framesBetweenDrop[(int)gameType] == 0)
            {
                if (blockX.Count < maxBalls)
                {
                    // fillX is stepped and stored in one expression; past width - 2 or below 1 it
                    // steps back and reverses, so an end column gets two balls in a row, e.g.
                    // columns 2, 1, 1, 2 at the left.
                    blockX.Add(fillX += fillDirection);

                    //half stepped if direction moved
                    if (fillX > width - 2) { blockX[blockX.Count - 1]--; fillX--; fillDirection = -fillDirection; }
                    else if (fillX < 1) { blockX[blockX.Count - 1]++; fillX++; fillDirection = -fillDirection; }

                    blockY.Add(0);
                    blockExplosion.Add(0);

                    // Reds start after 45 balls. Since && binds tighter than ||, a red is forced
                    // after more than 1.5 × chance non-red drops and possible with odds of 1 in
                    // chance after more than 0.5 × chance; with 22, possible once more than 11 and
                    // forced once more than 33.
                    if (blockX.Count > 45 && (blocksSinceLastRed > chanceOfRedBall[(int)gameType] * 1.5 || blocksSinceLastRed > chanceOfRedBall[(int)gameType] * 0.5f && random.Next(chanceOfRedBall[(int)gameType]) == 0)) //add red blocks once we have a decent amount of blocks on the field
                    {
                        blockIsRed.Add(true);
                        blocksSinceLastRed = 0;
                    }
                    else
                    {
                        blockIsRed.Add(false);
                        blocksSinceLastRed++;
                    }
                }


                //if not blocked below and not on floor, keep falling
                for (int c = 0; c < blockX.Count; c++)
                {
                    // A ball falls one row unless it is on the bottom row, height - 2, or a ball
                    // that is not yet gone sits directly below.
                    if (blockY[c] < height - 2)
                    {
                        bool blocked = false;

                        for (int d = 0; d < blockX.Count; d++)
                            if (blockExplosion[d] < 60 && blockX[c] == blockX[d] && blockY[c] + 1 == blockY[d])
                            { blocked = true; break; }

                        if (!blocked)
                            blockY[c]++;
                    }
                }
            }

            if (gameType != GameType.Demo)
            {
                for (int c = 0; c < blockX.Count; c++)
                {
                    //progress any exploding blocks
                    if (blockExplosion[c] > 0 && blockExplosion[c] < 60) blockExplosion[c]++;

                    //player destroys balls if he walks over them
                    if (blockExplosion[c] == 0 && Vector2.Distance(new Vector2(blockX[c] + 0.5f, blockY[c] + 0.5f), characterPosition) < (blockIsRed[c] ? 0.75f : 1f))
                    {
                        // Only intact balls are touched; the reach from ball centre to character
                        // is 1 for yellow but 0.75 for red, making reds harder to hit by accident.
                        blockExplosion[c] = 1;

                        if (blockIsRed[c])
                        {
                            fail();
                            characterExplosion = 1;

                            // Returning at once stops further collection and the pass check in the
                            // failing frame.
                            base.Update(gameTime);
                            return;
                        }
                        else
                        {
                            yellowBallsCollected++;
                            GameControl.playCollectSound = collectSoundPitch;
                            collectSoundPitch += 1f / 150;
                        }
                    }
                }

                if (yellowBallsCollected >= yellowBallsRequired)
                {
                    pass();
                    characterExplosion = 1;
                }
            }
            else
            {
                //demo - remove explosed objects faster and remove some balls just to keep them on the screen
                if (frame % (framesBetweenDrop[(int)gameType] / 2) == 0 && blockX.Count > maxBalls * 0.5f)
                {
                    // Culling runs only above 100 balls, every framesBetweenDrop / 2 frames in
                    // integer division, and advances explosions here because the play-mode advance
                    // above is skipped in the demo.
                    for (int c = 0; c < blockX.Count; c++)
                        if (blockExplosion[c] > 0 && blockExplosion[c] < 60) blockExplosion[c]++; //progress any exploding blocks

                    // RemoveAt shifts later entries, so each removal restarts the scan until no
                    // ball at 60 remains.
                    bool removed = true;

                    while (removed)
                    {
                        removed = false;

                        for (int c = 0; c < blockX.Count; c++)
                            if (blockExplosion[c] == 60)
                            { blockX.RemoveAt(c); blockY.RemoveAt(c); blockExplosion.RemoveAt(c); blockIsRed.RemoveAt(c); removed = true; break; }
                    }

                    // Above 150 balls, or on a coin flip, an intact ball picked by list index, not
                    // by column, starts exploding.
                    if (blockX.Count > yellowBallsRequired || randomBool())
                    {
                        int i = random.Next(0, width - 2);

                        if (blockExplosion[i] == 0)
                            blockExplosion[i] = 1;
                    }
                }
            }

            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass) { base.Draw(gameTime); return; }

            activateRenderTarget();

            drawMap();

            //blocks
            for (int c = 0; c < blockX.Count; c++)
                if (blockExplosion[c] < 60)
                    drawObject(ImageType.Block, blockX[c] + 0.5f, blockY[c] + 0.5f, blockIsRed[c] ? Color.Tomato : Color.Yellow, 1f, blockExplosion[c]);

            //player
            if (gameType != GameType.Demo)
                drawObject(ImageType.Block, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1f, characterExplosion);


            if (characterExplosion > 0 && characterExplosion < 60) characterExplosion++; //always do this at the end - but pretty obvious why


            // Update returns early while inactive, so explosions advance here instead and can
            // finish during pauses.
            if (!active) //for pausing/instructions
                for (int c = 0; c < blockX.Count; c++)
                    if (blockExplosion[c] > 0 && blockExplosion[c] < 60)
                        blockExplosion[c]++;


            base.Draw(gameTime); //always leave at end - but pretty obvious why
        }
        public void regenerate(GameType gameType)
        {
            reset(gameType);

            characterPosition = new Vector2(2, 8);
            characterDirection = Vector2.Zero;

            blockX.Clear();
            blockY.Clear();
            blockExplosion.Clear();
            blockIsRed.Clear();

            characterExplosion = 0;

            // The first drop steps fillX to width - 2, so the first ball lands there and the
            // dropper sweeps left.
            fillX = width - 1;
            fillDirection = -1;

            frame = 0;
            yellowBallsCollected = 0;
            blocksSinceLastRed = 0;
            collectSoundPitch = 0;
        }
        protected override void additionalUpdate()
        {
            if (!passed && !failed) Update(null); //for user generated levels

            base.additionalUpdate(); //always leave at end - but pretty obvious why
        }
    }
}
