/*
 * Runs a scrolling corridor game. regenerate builds a 128-row winding path of centre columns, and
 * Update scrolls it past a player fixed on screen row 11 at a speed that climbs to a per-mode cap.
 * The player steers with the left thumbstick, or follows the path centre in Demo; leaving the
 * corridor fails, and scrolling to the last row passes. Draw renders two wall pieces per visible
 * row, a yellow finish row and the player.
 */
namespace MinigameMarathon
{
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework.Graphics;

    public class Path : MiniGame, IMiniGame
    {
        private const int pathLength = 128;
        private const float pathAcceleration = 0.01f;
        /// <summary>
        /// Per-mode tables indexed by (int)gameType: corridor half-width in cells, and top scroll
        /// speed in rows per Update.
        /// </summary>
        private static readonly int[] pathRadius = { 6, 5, 4, 4, 5 };
        private static readonly float[] maxPathSpeed = { 0.25f, 0.25f, 0.3f, 0.325f, 0.3f };
        private float positionX;
        private int characterBlockExplosion;
        /// <summary>
        /// top is how far the rows have scrolled. Row i is drawn at y = top - i + 0.5, so rows move
        /// down the screen as top grows.
        /// </summary>
        private float top, pathSpeed;
        /// <summary>
        /// Centre column of each row; row 0 is the first to pass the player.
        /// </summary>
        private int[] path = new int[pathLength];

        public Path(Game game, int playerIndex, int minigameIndex) :
            base(game, playerIndex, false, minigameIndex)
        {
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

            // Demo moves 20% of the way each Update toward the centre of row top-11, which is the
            // row drawn under the player.
            if (gameType == GameType.Demo)
                positionX = positionX * 0.8f + path[(int)(top - 11)] * 0.2f;
            else
                positionX += Input.amountLeftThumbstickX(playerIndex, true) / 5;

            // Speed rises by 0.01 per Update until it reaches the cap; for example, a cap of 0.25
            // is reached after 25 Updates.
            pathSpeed = Math.Min(pathSpeed + pathAcceleration, maxPathSpeed[(int)gameType]);
            top += pathSpeed;

            // At top 137 the last row (127) is drawn at y 10.5, just ahead of the player. A normal
            // run passes and freezes there, while Demo starts over.
            if (top >= 137)
            {
                if (gameType != GameType.Demo)
                {
                    pass();
                    top = 137;
                    characterBlockExplosion = 1;
                }
                else
                {
                    positionX = 15;
                    top = 16;
                }
            }
            else if (gameType != GameType.Demo)
                for (int i = (int)top - 10; i >= (int)top - (10 + 2 - 0.001f); i--)
                    if (positionX < path[i] - pathRadius[(int)gameType] + 1.5f || positionX > path[i] + pathRadius[(int)gameType] - 0.5f)
                    {
                        // Only rows (int)top-10 and (int)top-11 are tested, the two drawn over the
                        // player. For example, at top 20.3 they are rows 10 and 9, at y 10.8 and
                        // 11.8. The run fails when positionX leaves path-r+1.5 .. path+r-0.5,
                        // which is 10.5 .. 20.5 for centre 15 and radius 6.
                        fail();
                        characterBlockExplosion = 1;
                        break;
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

            // Every row index is walked, but only rows with y between 0 and 15 are drawn. Row 127
            // becomes three yellow pieces, earlier rows get two red wall pieces, and higher
            // indexes draw nothing.
            for (int i = 0; i < path.Length + 16; i++)
                if (top - i > 0 && top - i < 15)
                {
                    float y = top - i + 0.5f;
                    if (i == path.Length - 1)
                    {
                        drawObject(ImageType._12Blocks, 1.5f, y, Color.Yellow);
                        drawObject(ImageType._12Blocks, 13.5f, y, Color.Yellow);
                        drawObject(ImageType._4Blocks, 25.5f, y, Color.Yellow);
                    }
                    else if (i < path.Length - 1)
                    {
                        drawObject(ImageType._3Blocks, path[i] - pathRadius[(int)gameType] - 1.5f, y, Color.Tomato);
                        drawObject(ImageType._3Blocks, path[i] + pathRadius[(int)gameType] + 0.5f, y, Color.Tomato);
                    }
                }

            drawMap();

            drawObject(ImageType.Block, positionX, 11.5f, Color.LimeGreen, 1.0f, characterBlockExplosion);

            if (characterBlockExplosion > 0 && characterBlockExplosion < 60)
                characterBlockExplosion++;

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType)
        {
            reset(gameType);

            int i;
            // The first ten rows stay at column 15, so the run starts straight.
            for (i = 0; i < 10; i++)
                path[i] = 15;

            // Holds the four previous steps.
            List<int> last = new List<int>();

            for (i = 0; i < 4; i++)
                last.Add(0);

            int previous = 0;

            for (i = 10; i < pathLength; i++)
            {
                last.RemoveAt(0);
                last.Add(previous);
                // Math.Sign of -2..2 gives -1 or +1 two times in five each, and 0 one time in
                // five.
                previous = Math.Sign(random.Next(-2, 3));
                path[i] = path[i - 1] + previous;

                // A step is retried through i-- when it and all four history entries move the same
                // way, or when the centre would leave r+2 .. 27-r, which is columns 8 to 21 for
                // radius 6.
                if (Math.Abs(last[0] + last[1] + last[2] + last[3] + previous) > 4 || path[i] < pathRadius[(int)gameType] + 2 || path[i] > 30 - pathRadius[(int)gameType] - 3)
                    i--;
            }

            positionX = 15;
            characterBlockExplosion = 0;
            // Demo starts at full speed; the other modes start from rest.
            pathSpeed = gameType == GameType.Demo ? maxPathSpeed[(int)gameType] : 0;
            top = 16;
        }

        protected override void additionalUpdate()
        {
            if (!passed && !failed)
                Update(null);

            base.additionalUpdate();
        }
    }
}
