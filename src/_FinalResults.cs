/*
 * Shows a player's end-of-run summary: passed and failed counts out of 26 puzzles, total time and
 * a verdict, faded in line by line by a frame counter. regenerate builds the strings and updates
 * stored totals and online scores. Update advances the counter and handles the A button, and Draw
 * animates the text and button guide. With several players, each player confirms and then the
 * screen waits until GameControl reports every player finished.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

namespace MinigameMarathon
{
    public class _FinalResults : MiniGame, IMiniGame
    {
        int frame;
        public static Song resultsSong;
        string passString;
        string failString;
        string timeString;
        string resultString;
        Color resultStringColour;
        int fadeOut;
        /// <summary>
        /// Font sizes are indexed by numberOfPlayers - 1, so one player gets larger text than two
        /// to four players.
        /// </summary>
        static readonly byte[] largeTextFontSize = new byte[4] { 2, 1, 1, 1 };
        static readonly byte[] smallTextFontSize = new byte[4] { 1, 0, 0, 0 };
        static bool loadedStaticStuff = false;

        public _FinalResults(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, true, minigameIndex)
        {
            // The song and the online scores component are loaded once and shared by every
            // instance through static state.
            if (!loadedStaticStuff)
            {
                loadedStaticStuff = true;
                resultsSong = game.Content.Load<Song>("audio\\section");
                Game1.addComponent(game, new OnlineScores(game, 4, 500, false, TitleScreen.storage, NetworkSessionType.PlayerMatch, 0.75f));
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }
            // The counter holds at 120, where it waits for A, and at 180, where the waiting text
            // has finished appearing.
            if (frame != 120 && frame != 180)
                frame++;
            if (Input.stateA(true, playerIndex))
            {
                // Before frame 120, A skips ahead to 120. After that a single player passes on A.
                // With several players the first A at 120 marks this player finished and moves to
                // 121, so the counter runs on to 180, and later presses do nothing.
                if (frame < 120)
                {
                    frame = 120;
                    Audio.playSoundEffect(TitleScreen.menuSelectSound);
                }
                else if (GameControl.numberOfPlayers == 1)
                {
                    pass();
                    Audio.playSoundEffect(TitleScreen.menuSelectSound);
                }
                else if (frame == 120)
                {
                    GameControl.playerFinished[playerIndex] = true;
                    frame = 121;
                    Audio.playSoundEffect(TitleScreen.menuSelectSound);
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
            // Once inactive, the counters keep running here so the fade-out still plays; frame
            // advances only if it had already started.
            if (!active)
            {
                if (frame > 0)
                    frame++;
                fadeOut++;
            }
            // Frame 0 means the run-in has not begun, so nothing is drawn.
            if (frame == 0)
            {
                base.Draw(gameTime);
                return;
            }
            activateRenderTarget();

            int drawTextX = playingArea.Width / 2 + 1000000;
            int drawTextY = playingArea.Height / 2 + 1000000;
            // Line spacing is a tenth of the height of the first main screen entry for the current
            // player count.
            int characterHeight = GameControl.mainScreen[GameControl.numberOfPlayers - 1][0].Height / 10;
            float fade = UsefulStuff.transition(70, 0, fadeOut, false, false, 1f);
            Color white = Color.White * fade;
            Color black = Color.Black * fade;
            Color red = Color.Tomato * fade;
            // Lines appear in a staggered order: passed from frame 30 to 60, failed from 50 to 80,
            // time from 70 to 100, then the verdict over 90 to 150.
            Text.drawText(passString, largeTextFontSize[GameControl.numberOfPlayers - 1], drawTextX, drawTextY - characterHeight * 4, Color.LimeGreen * fade, black, UsefulStuff.transition(30, 60, frame, true, true, 1f), 1f, SpriteEffects.None);
            Text.drawText(failString, largeTextFontSize[GameControl.numberOfPlayers - 1], drawTextX, drawTextY - characterHeight * 2, red, black, UsefulStuff.transition(50, 80, frame, true, true, 1f), 1f, SpriteEffects.None);
            Text.drawText(timeString, smallTextFontSize[GameControl.numberOfPlayers - 1], drawTextX, drawTextY, white, black, UsefulStuff.transition(70, 100, frame, true, true, 1f), 1f, SpriteEffects.None);
            if (GameControl.numberOfPlayers > 1 && !GameControl.allPlayersFinished())
            {
                Text.drawText("Waiting for", 0, drawTextX, drawTextY + (int)(characterHeight * 2.5), red, black, UsefulStuff.transition(130, 180, frame, true, true, 1f), 1f, SpriteEffects.None);
                Text.drawText("other players...", 0, drawTextX, drawTextY + (int)(characterHeight * 3.5), red, black, UsefulStuff.transition(130, 180, frame, true, true, 1f), 1f, SpriteEffects.None);
            }
            Text.drawText(resultString, largeTextFontSize[GameControl.numberOfPlayers - 1], drawTextX, drawTextY + (int)(characterHeight * 3.5), resultStringColour * fade, black, UsefulStuff.doubleTransition(90, 150, frame, true, 1f), 1f, SpriteEffects.None);
            // The button guide uses frames 110 to 130 and is scaled to 0.35 with more than two
            // players.
            float showButtonGuide = UsefulStuff.doubleTransition(110, 130, frame, true, 1f) * (GameControl.numberOfPlayers <= 2 ? 1f : 0.35f);
            if (showButtonGuide > 0f)
            {
                // The guide image is cut into 80-pixel cells, and the cell chosen is the player's
                // controller value plus one.
                Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(playingArea.Width - showButtonGuide * 121, playingArea.Height - showButtonGuide * 41), new Rectangle((Input.playerControllers[playerIndex] + 1) * 80, 0, 80, 80), Color.White, 0f, _AttemptResults.buttonCentre, showButtonGuide, SpriteEffects.None, 0f);
                Game1.spriteBatch.Draw(Input.buttonAImage, new Vector2(playingArea.Width - showButtonGuide * 41, playingArea.Height - showButtonGuide * 41), null, white, 0f, _AttemptResults.buttonCentre, showButtonGuide, SpriteEffects.None, 0f);
            }

            base.Draw(gameTime);
        }
        
        public void regenerate(GameType gameType)
        {
            reset(gameType);
            // When a new game is starting the screen is only reset, with fadeOut pushed far past
            // its 70-frame range.
            if (GameControl.startingGame)
            {
                fadeOut = 9999;
                return;
            }
            if (GameControl.numberOfPlayers == 1)
                Audio.playSong(resultsSong, false);
            int failedPuzzles = 0;
            // For example, three puzzles marked Fail give "Passed: 23", "Failed: 3" and "Try
            // Again!" in Tomato.
            for (int a = 0; a < 26; a++)
            {
                if (GameControl.puzzleResults[a, playerIndex] == GameControl.PuzzleResult.Fail)
                    failedPuzzles++;
            }
            passString = "Passed: " + (26 - failedPuzzles);
            failString = "Failed: " + failedPuzzles;
            // getTotalTime writes the formatted time into GameControl.timeStringBuilder, which is
            // read straight after.
            GameControl.getTotalTime(totalTime[playerIndex]);
            timeString = "Total time: " + GameControl.timeStringBuilder.ToString();
            bool allPass = failedPuzzles == 0;
            resultString = allPass ? "Well done!" : "Try Again!";
            resultStringColour = allPass ? Color.LimeGreen : Color.Tomato;
            if (allPass)
            {
                GameControl.allGamesPassed = true;
                TitleScreen.mainStorage.totalGamesPassed++;
            }
            else
                TitleScreen.mainStorage.totalGamesFailed++;
            // Only a run with no failures, outside the demo type, is sent to the online scores.
            if (allPass && gameType != GameType.Demo)
                OnlineScores.registerScore(playerIndex, (int)gameType, totalTime[playerIndex], DateTime.Now);
            frame = 0;
            fadeOut = 0;
        }
    }
}
