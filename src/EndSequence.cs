/*
 * Shows a closing screen of congratulations and lifetime statistics over 500 bouncing balls.
 * activate fills the statistics strings, scatters the balls, starts the music and a pixelate
 * effect, and enables the single instance saved at construction. Update advances a shared frame
 * count and moves the balls. It also handles a button press, either by skipping the text reveal or
 * by starting a 60-frame fade that returns control to the title screen. Draw staggers each line's
 * fade-in by a growing frame offset, so the frame count drives all the animation timing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon {
  public class EndSequence : DrawableGameComponent {

    /// <summary>
    /// One colour per statistics line, alternating green for the passed totals and pink for the
    /// failed ones.
    /// </summary>
    private static readonly Color[] statisticsColours = new Color[] { Color.LightGreen, Color.Pink, Color.LightGreen, Color.Pink };

    private const int totalBalls = 500;
    private static Vector2[] ballPosition = new Vector2[totalBalls];
    private static Vector2[] ballDirection = new Vector2[totalBalls];
    private static Color[] ballColour = new Color[totalBalls];
    private static string[] statistics = new string[4];

    private static Song endSequenceMusic;

    private static int fadeOut;

    /// <summary>
    /// Set by the constructor so the static activate and isActive can reach the component; both
    /// need the constructor to have run first.
    /// </summary>
    private static EndSequence endSequenceInstance;

    public EndSequence( Game game ) : base( game ) {
      endSequenceMusic = game.Content.Load<Song>( "audio\\end" );
      endSequenceInstance = this;
      Enabled = false;
      Visible = false;
    }

    private static int frame;

    public override void Update( GameTime gameTime ) {
      frame++;

      // Input is only read before a fade starts, so presses during the fade are ignored.
      if ( fadeOut == 0 ) {
        if ( Input.stateA( true ) || Input.stateB( true ) || Input.stateStart( true ) || Input.stateBack( true ) ) {
          // An early press jumps to frame 255, the end of the last reveal window Draw uses (the
          // button icons, frames 135 to 255), so everything appears at once. A press from frame
          // 195 on leaves the screen.
          if ( frame < 195 ) {
            frame = 255;
            Audio.playSoundEffect( TitleScreen.menuSelectSound );
          } else {
            fadeOut = 1;
            SpriteBatchEffects.startScreenEffect( SpriteBatchEffects.ScreenEffectType.Pixelate, 60, false, true );
            Audio.playSoundEffect( TitleScreen.menuSelectSound );
          }
        }
      } else {
        // fadeOut counts frames since the press. The music fades over the first 45; at 60, the
        // pixelate effect's length, the component switches itself off and returns to the title
        // screen's main menu.
        fadeOut = fadeOut + 1;
        UsefulStuff.fadeMediaPlayer( 0, 45, fadeOut, true );

        if ( fadeOut == 60 ) {
          Enabled = false;
          Visible = false;
          TitleScreen.returnToTitleScreen( TitleScreen.ShowTitleScreenFrom.MainMenu, true );
        }
      }

      for ( int i = 0; i < totalBalls; i++ ) {
        ballPosition[i] = ballPosition[i] + ballDirection[i]; ;

        // A ball crossing the 16-pixel margin of the 1280 × 720 area is stepped back and its
        // direction on that axis is reversed, so it bounces.
        if ( ballPosition[i].X < 16 || ballPosition[i].X > 1280 - 16 ) {
          ballPosition[i].X = ballPosition[i].X - ballDirection[i].X;
          ballDirection[i].X = -ballDirection[i].X;
        }

        if ( ballPosition[i].Y < 16 || ballPosition[i].Y > 720 - 16 ) {
          ballPosition[i].Y = ballPosition[i].Y - ballDirection[i].Y;
          ballDirection[i].Y = -ballDirection[i].Y;
        }
      }

      base.Update( gameTime );
    }

    public override void Draw( GameTime gameTime ) {
      if ( Game1.drawPass != Game1.DrawPasses._2DPass ) {
        base.Draw( gameTime );
        return;
      }

      for ( int i = 0; i < totalBalls; i++ ) {
        // Each ball's dissolve amount comes from a wave shifted by its index and clamped at zero,
        // so the balls fade at different times; the normal effect is restored after the loop.
        SpriteBatchEffects.setNonParticleEffect( SpriteBatchEffects.SpriteBatchEffectType.Dissolve, Math.Max( UsefulStuff.wave( 5 * 60, frame + i, .1f, -.075f ), 0 ) );
        Game1.spriteBatch.Draw( MiniGame.blocksImage, ballPosition[i], MiniGame.noBorderBallRectangle, ballColour[i], 0f, MiniGame.noBorderImageCentre, .5f, SpriteEffects.None, 0f );
      }
      SpriteBatchEffects.restoreNormalEffect();

      // Each line's fade-in starts frameOffset frames into the sequence and lasts 120 frames. The
      // offsets are 0, 20 and 35 for the headings, then 55, 75, 95 and 115 for the statistics.
      int frameOffset = 0;

      int yPosition = 1000160;

      Text.drawText( "WELL DONE!", 2, 1000640, yPosition, Color.White, Color.Black, UsefulStuff.transition( frameOffset, frameOffset + 120, frame ) * UsefulStuff.wave( 180, (int)( ( Game1.globalAnimationLoopCounter + frameOffset ) % 180 ), .075f ) );
      frameOffset = frameOffset + 20;
      yPosition = yPosition + 90;

      Text.drawText( "YOU HAVE PASSED THE", 1, 1000640, yPosition, Color.LightGreen, Color.Black, UsefulStuff.transition( frameOffset, frameOffset + 120, frame ) * UsefulStuff.wave( 180, (int)( ( Game1.globalAnimationLoopCounter + frameOffset ) % 180 ), .075f ) );
      frameOffset = frameOffset + 15;
      yPosition = yPosition + 40;

      Text.drawText( "ROCK HARD DIFFICULTY", 1, 1000640, yPosition, Color.LightGreen, Color.Black, UsefulStuff.transition( frameOffset, frameOffset + 120, frame ) * UsefulStuff.wave( 180, (int)( ( Game1.globalAnimationLoopCounter + frameOffset ) % 180 ), .075f ) );
      frameOffset = frameOffset + 20;
      yPosition = yPosition + 140;

      for ( int i = 0; i < statistics.Length; i++ ) {
        Text.drawText( statistics[i], 1, 1000640, yPosition, statisticsColours[i], Color.Black, UsefulStuff.transition( frameOffset, frameOffset + 120, frame ) * UsefulStuff.wave( 180, (int)( ( Game1.globalAnimationLoopCounter + frameOffset ) % 180 ), .075f ) );
        frameOffset = frameOffset + 20;
        yPosition = yPosition + 40;
      }

      // The button icons grow in from frame 135 and slide up and left as they scale.
      float scale = UsefulStuff.transition( frameOffset, frameOffset + 120, frame );

      // The source rectangle picks an 80-pixel column of the guide image, chosen by player one's
      // controller value plus one.
      Game1.spriteBatch.Draw( Input.buttonGuideImage, new Vector2( 1152f - ( scale * 120 ), 648f - ( scale * 40 ) ), new Rectangle( ( Input.playerControllers[0] + 1 ) * 80, 0, 80, 80 ), Color.White, 0f, MultiplayerResults.buttonCentre, scale, SpriteEffects.None, 0f );
      Game1.spriteBatch.Draw( Input.buttonAImage, new Vector2( 1152f - ( scale * 40 ), 648f - ( scale * 40 ) ), null, Color.White, 0f, MultiplayerResults.buttonCentre, scale, SpriteEffects.None, 0f );

      base.Draw( gameTime );
    }

    public static void activate() {
      Audio.resetVolumes();
      Audio.playSong( endSequenceMusic, true );

      SpriteBatchEffects.startScreenEffect( SpriteBatchEffects.ScreenEffectType.Pixelate, 60, true, true );
      frame = 0;
      fadeOut = 0;

      for ( int i = 0; i < totalBalls; i++ ) {
        // Start positions stay inside the same 16-pixel margin that the bounce test uses.
        ballPosition[i] = new Vector2( (float)( UsefulStuff.random.NextDouble() * ( 1280 - 32 ) ) + 16, (float)( UsefulStuff.random.NextDouble() * ( 720 - 32 ) ) + 16 );
        ballDirection[i] = new Vector2( (float)UsefulStuff.random.NextDouble() - .5f, (float)UsefulStuff.random.NextDouble() - .5f );
        ballDirection[i].Normalize();
        // The normalised random direction is scaled to a speed in [1, 2) pixels per frame.
        ballDirection[i] = ballDirection[i] * ( (float)UsefulStuff.random.NextDouble() + 1 );
        ballColour[i] = new Color( (float)UsefulStuff.random.NextDouble(), (float)UsefulStuff.random.NextDouble(), 0f ) * .3f;
      }

      statistics[0] = "Total minigames passed: " + TitleScreen.mainStorage.totalPuzzlesPassed;
      statistics[1] = "Total minigames failed: " + TitleScreen.mainStorage.totalPuzzlesFailed;
      statistics[2] = "Total games passed: " + TitleScreen.mainStorage.totalGamesPassed;
      statistics[3] = "Total games failed: " + TitleScreen.mainStorage.totalGamesFailed;

      endSequenceInstance.Enabled = true;
      endSequenceInstance.Visible = true;
    }

    /// <summary>
    /// True from activate until the end fade finishes.
    /// </summary>
    public static bool isActive() {
      return endSequenceInstance.Enabled;
    }
  }
}
