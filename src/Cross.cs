using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
    public class Cross : MiniGame, IMiniGame
    {
        const int maxPlatformsOnOneRow = 5;
        
        static readonly int[][] validPlatformLengths = { new int[] { 4, 5 }, new int[] { 3, 4 }, new int[] { 2, 3 }, new int[] { 2 }, new int[] { 4, 5 }};
        static readonly int[][] validPlatformIntervals = { new int[] { 2, 3, 4 }, new int[] { 4, 5, 6 }, new int[] { 5, 6, 7 }, new int[] { 7, 8 }, new int[] { 2, 3, 4}};
        static readonly float[] minimumPlatformSpeed = { 0.125f, 0.150f, 0.1875f, 0.2375f, 0.2375f };
        static readonly float[] maximumPlatformSpeed = { 0.225f, 0.250f, 0.275f, 0.300f, 0.300f };
        
        float[] platformSpeeds = new float[maxPlatformsOnOneRow];
        int[] platformLengths = new int[maxPlatformsOnOneRow];
        int[] platformIntervals = new int[maxPlatformsOnOneRow];
        float[] platformX = new float[maxPlatformsOnOneRow];
        Vector2 position;
        int characterMovingX;
        int characterMovingY;
        int characterBlockExplosion;
        float upDownDivisor; //depending on whether previous step was an empty step, altered once in the jump function
        float xAdjust; //when character falls onto a platform, lands slightly off so it needs stepping back on to line up

        public Cross(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            for (int c = 1; c < width - 1; c++) { map[c, 0] = 3; map[c, height - 1] = 1; }
            for (int c = 0; c < 16; c++) { map[0, c] = 1; map[29, c] = 1; }
        }
        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }


            //Character movement
            if (gameType != GameType.Demo)
            {
                //if character not moving
                if (characterMovingX == 0 && characterMovingY == 0)
                {
                    int xPosition = (int)position.X - 1, yPosition = (int)position.Y;


                    if (yPosition < height - 2 && Input.movingDown(yPosition > 3 && yPosition < 12, playerIndex)) //down
                    {
                        characterMovingY++;


                        if (yPosition == 2 || yPosition == 12) { xAdjust = (int)(position.X + 0.5f) - position.X + 0.5f; upDownDivisor = 4; }
                        else if (yPosition > 2 && yPosition < 12) upDownDivisor = 3;
                        else upDownDivisor = 6;
                    }
                    else if (Input.movingUp(yPosition > 4 && yPosition < 13, playerIndex)) //up
                    {
                        if (yPosition > 1)
                        {
                            characterMovingY--;

                            if (yPosition == 4 || yPosition == 13) { xAdjust = (int)(position.X + 0.5f) - position.X + 0.5f; upDownDivisor = 4; }
                            else if (yPosition > 4 && yPosition < 13) upDownDivisor = 3;
                            else upDownDivisor = 6;
                        }
                        else
                        {
                            //don't bother doing the move animation - just jump over it
                            pass();
                            characterBlockExplosion = 1;
                            base.Update(gameTime);
                            return;
                        }
                    }
                    else if (xPosition > 0 && Input.movingLeft(false, playerIndex)) //left
                        characterMovingX--;
                    else if (xPosition < width - 3 && Input.movingRight(false, playerIndex)) //right
                        characterMovingX++;
                }
                else //if character is moving already, add to x/y movement
                {
                    characterMovingX += Math.Sign(characterMovingX);
                    position.X += (Math.Sign(characterMovingX) + xAdjust) / 6f;
                    characterMovingY += Math.Sign(characterMovingY);
                    position.Y += Math.Sign(characterMovingY) / upDownDivisor;

                    if (Math.Abs(characterMovingX) == 7)
                        characterMovingX = 0;
                    if (Math.Abs(characterMovingY) == 7)
                    { characterMovingY = 0; xAdjust = 0; }
                }
            }


            //scroll platforms
            for (int c = 0; c < platformLengths.Length; c++)
            {
                platformX[c] += platformSpeeds[c];

                //Wrap around as they scroll off screen
                if (platformX[c] > 0) { platformX[c] -= (platformLengths[c] + platformIntervals[c]) * 2; }
                else if (platformX[c] < (platformLengths[c] + platformIntervals[c]) * -2) { platformX[c] += (platformLengths[c] + platformIntervals[c]) * 2; }
            }


            //begin checking/performing death/movement of character on platforms
            if (position.Y > 3 && position.Y < 13 && characterMovingY == 0) //don't falsely kill the player as he passes across platform rows after dying - only check once his movement is completed (characterMovingY == 0)
            {
                position.X = MathHelper.Clamp(position.X + platformSpeeds[(int)((position.Y + 1) / 2) - 2], 1.5f, width - 1.5f); //platforms are two rows of the map - so 5,7,9,11,13 drive 5 rows on the grid (each row is 2 pixels tall)

                if (gameType != GameType.Demo)
                {
                    //check for death or victory
                    int rowIndex = (int)((position.Y + 1) / 2) - 2;
                    float x = platformX[rowIndex];

                    for (int c = 0; c < maxPlatformsOnOneRow; c++) //there is a maximum of 5 platforms on each row
                    {
                        if (position.X > x + platformLengths[rowIndex] * 2 - 0.75f && position.X < x + (platformLengths[rowIndex] + platformIntervals[rowIndex]) * 2 - 1.25f)
                        {
                            fail();
                            characterBlockExplosion = 1;
                            break;
                        }

                        x += (platformLengths[rowIndex] + platformIntervals[rowIndex]) * 2;
                    }
                }
            }


            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass) { base.Draw(gameTime); return; }

            activateRenderTarget();


            //platform background (draw even if it's hidden by platforms, for simpilicity/programming/no gaps in lines)
            for (int c = 2; c < width - 1; c += 2)
                for (int d = 4; d < height - 3; d += 2)
                    drawObject(ImageType.Block, c, d, Color.Tomato, 2);


            //platforms
            for (int c = 0; c < platformLengths.Length; c++)
                for (int d = 0; d < maxPlatformsOnOneRow; d++) //there is a maximum of 5 platforms on each row
                    for (int e = 0; e < platformLengths[c]; e++)
                    {
                        float x = platformX[c] + d * (platformLengths[c] + platformIntervals[c]) * 2 + e * 2;

                        if ((x >= 0 && x <= width)) //If it's on-screen...
                            drawObject((ImageType)(x < 1 ? 3 : x > width - 1 ? 2 : 0), x, c * 2 + 4, Color.White, 2);
                    }


            //map
            drawMap();


            //character
            drawObject(ImageType.Block, position.X, position.Y, Color.LimeGreen, 1f, characterBlockExplosion);


            if (characterBlockExplosion > 0 && characterBlockExplosion < 60) characterBlockExplosion++;//always do this at the end - but pretty obvious why


            base.Draw(gameTime); //always leave at end - but pretty obvious why
        }
        public void regenerate(GameType gameType)
        {
            reset(gameType);


            for (int c = 0; c < platformLengths.Length; c++)
            {
                platformLengths[c] = validPlatformLengths[(int)gameType][random.Next(0, validPlatformLengths[(int)gameType].Length)];
                platformIntervals[c] = validPlatformIntervals[(int)gameType][random.Next(0, validPlatformIntervals[(int)gameType].Length)];

                do
                {
                    platformSpeeds[c] = (float)(random.NextDouble() * (maximumPlatformSpeed[(int)gameType] - minimumPlatformSpeed[(int)gameType]) + minimumPlatformSpeed[(int)gameType]) * ((c % 2 == 0) ? 1 : -1);
                } while (c > 0 && (Math.Abs(platformSpeeds[c] - platformSpeeds[c - 1]) < (maximumPlatformSpeed[(int)gameType] - minimumPlatformSpeed[(int)gameType]) / 4f)); //abs for the opposite direction rows, don't need that (could clash with first row, ignore)

                platformX[c] = 0;
            }

            position = new Vector2(width / 2 - 0.5f, height - 2.5f);
            characterMovingX = 0;
            characterMovingY = 0;
            characterBlockExplosion = 0;
            upDownDivisor = 1;
            xAdjust = 0;
        }
        protected override void additionalUpdate()
        {
            if (!passed && !failed) Update(null); //for user generated levels

            base.additionalUpdate(); //always leave at end - but pretty obvious why
        }
    }
}
