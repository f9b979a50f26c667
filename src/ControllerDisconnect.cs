/*
 * Draws one configured line of text over the game only while showMessage is set, the game is in
 * play and paused, and the 2D draw pass is running; otherwise it adds nothing to the frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
    public class ControllerDisconnect : DrawableGameComponent
    {
        /// <summary>
        /// These settings are static, so each new instance overwrites them for every instance.
        /// </summary>
        static string text;
        static byte textSize;
        static int textX;
        static int textY;
        static Color textColour;
        public static bool showMessage;

        public ControllerDisconnect(Game game, string text, byte textSize, int textX, int textY, Color textColour)
            : base(game)
        {
            ControllerDisconnect.text = text;
            ControllerDisconnect.textSize = textSize;
            ControllerDisconnect.textX = textX;
            ControllerDisconnect.textY = textY;
            ControllerDisconnect.textColour = textColour;
            DrawOrder = 1000;
        }

        public override void Draw(GameTime gameTime)
        {
            // A paused value of -1 is what the minigames treat as not paused, so the message shows
            // only over a paused game.
            if (!showMessage || GameControl.paused == -1 || Game1.gameState != Game1.GameState.InGame || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            Text.drawText(text, textSize, textX, textY, textColour);

            base.Draw(gameTime);
        }
    }
}
