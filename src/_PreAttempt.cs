/*
 * Shows the player's gamer picture, gamer tag and attempt label, then passes. Update counts frame
 * and calls pass when it reaches exactly 120, and Draw derives the fade alpha from the same
 * counter. Pressing A skips most of the wait.
 */
namespace MinigameMarathon
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Linq;

    public class _PreAttempt : MiniGame, IMiniGame
    {
        private static readonly string[] attemptStrings = { "Attempt 1", "Attempt 2", "Attempt 3" };
        private const int framesToShow = 120;
        private int frame;

        public _PreAttempt(Game game, int playerIndex, int minigameIndex) :
            base(game, playerIndex, true, minigameIndex)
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

            frame++;

            // A press before frame 105 jumps frame to the larger of 120-frame and 105, which lands
            // in 105..119, so the pass still happens at 120. For example, a press at frame 10
            // jumps to 110, and a press at frame 90 jumps to 105. After the jump the test is
            // false, so only one press counts.
            if (frame < framesToShow - 15 && Input.stateA(true, playerIndex))
            {
                frame = Math.Max(framesToShow - frame, framesToShow - 15);
                Audio.playSoundEffect(TitleScreen.menuSelectSound);
            }

            if (frame == framesToShow)
                pass();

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

            // The text positions carry an added 1000000 on each axis; the picture takes it back
            // off its y and uses the plain centre for x.
            int x = playingArea.Width / 2 + 1000000;
            int y = playingArea.Height / 2 + 1000000 - (GameControl.numberOfPlayers == 1 ? 65 : 35);
            float alpha = UsefulStuff.doubleTransition(0, framesToShow, frame, false, 4, 0, 1);

            Game1.spriteBatch.Draw(
                Input.getGamerPicturePlayerIndex(playerIndex),
                new Vector2(playingArea.Width / 2, y - 1000000),
                null,
                Color.White,
                0,
                new Vector2(32, 32),
                alpha * (GameControl.numberOfPlayers == 1 ? 1 : 0.5f),
                SpriteEffects.None,
                0);


            y += GameControl.numberOfPlayers == 1 ? 60 : 32;

            Text.drawText(Input.getGamerTagPlayerIndex(playerIndex), (byte)(GameControl.numberOfPlayers == 1 ? 1 : 0), x, y, Color.White, Color.Black, alpha);

            y += GameControl.numberOfPlayers == 1 ? 60 : 32;

            // This player's attemptNumber indexes both the three labels and attemptColours, so it
            // must be 0..2.
            Text.drawText(attemptStrings[GameControl.attemptNumber[playerIndex]], (byte)(GameControl.numberOfPlayers == 1 ? 2 : 1), x, y, GameControl.attemptColours[GameControl.attemptNumber[playerIndex]], Color.Black, alpha);

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType)
        {
            reset(gameType);

            frame = 0;
        }
    }
}
