/*
 * Draws a slowly drifting, cross-fading backdrop during the 2D pass. The constructor loads ten
 * textures, precomputes an elliptical drift path and a long shuffled play order, and reports
 * loading progress as it goes. Update advances two wrapping values: a frame counter that picks the
 * current entry in the play order, and a colour offset for the shader. Draw pauses the shared
 * sprite batch, renders the backdrop into the screenshot render target with its own effect, then
 * restarts the batch with the normal sprite effect for later drawing. All state is static and
 * filled by the constructor, so the constructor must run before Update or Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon {
  public class Backgrounds : DrawableGameComponent {
    private const int totalBackgrounds = 10;
    /// <summary>
    /// Number of points on the drift path, 2500. Draw indexes the path by the global animation
    /// counter modulo this, so one lap takes 2500 frames.
    /// </summary>
    private const int totalBackgroundPositions = 100 * 1000 / 40;
    private const int framesPerBackground = 600;
    /// <summary>
    /// The play order holds 25 shuffled runs of all ten backgrounds, 250 entries in all, so the
    /// frame counter wraps after 250 × 600 = 150000 frames.
    /// </summary>
    private const int backgroundSeriesRepetitions = 25;
    private const float colourOffsetChange = .005f;

    /// <summary>
    /// Draw origin, so each texture's point (960, 540) sits on the drift path.
    /// </summary>
    private static readonly Vector2 backgroundCentre = new Vector2( 960, 540 );
    private static readonly Color backgroundColour = new Color( 128, 128, 128 );

    private static Game game;
    private static readonly float[] loadProgress = new float[] { .0715f, .1346f, .1802f, .2258f, .284f, .3483f, .3829f, .4393f, .4852f, .535f };
    private static Texture2D[] backgrounds = new Texture2D[totalBackgrounds];
    private static Vector2[] backgroundPositions = new Vector2[totalBackgroundPositions];
    private static int backgroundFrameCounter = 0;
    private static int[] backgroundOrder = new int[totalBackgrounds * backgroundSeriesRepetitions];
    private static Effect backgroundEffect;
    private static float colourOffset = (float)UsefulStuff.random.NextDouble() * 8;

    public Backgrounds( Game game ) : base( game ) {
      Backgrounds.game = game;

      for ( int i = 0; i < totalBackgrounds; i++ ) {
        backgrounds[i] = game.Content.Load<Texture2D>( "images\\backgrounds\\background" + i );
        Game1.loadProgress = loadProgress[i];
      }
      backgroundEffect = game.Content.Load<Effect>( "effects\\background" );
      for ( int i = 0; i < totalBackgroundPositions; i++ ) {
        // Point i lies on an ellipse centred at (640, 360), reaching 213.33 to each side and 120
        // up and down; i = 625, a quarter turn, gives about (853.3, 360).
        backgroundPositions[i] = new Vector2( (float)Math.Sin( (double)( i / (float)totalBackgroundPositions * MathHelper.TwoPi ) ) * 213.33333f + 640, (float)Math.Cos( (double)( i / (float)totalBackgroundPositions * MathHelper.TwoPi ) ) * 120 + 360 );
      }
      Game1.loadProgress = .538f;

      for ( int i = 0; i < backgroundSeriesRepetitions; i++ ) {
        for ( int j = 0; j < totalBackgrounds; j++ ) {
          backgroundOrder[i * totalBackgrounds + j] = j;
        }
        // Each run is shuffled with 1000 random swap attempts; attempts that pick the same slot
        // twice do nothing.
        for ( int j = 0; j < ( 1000 * totalBackgrounds ) / 10; j++ ) {
          int firstIndex = UsefulStuff.random.Next( totalBackgrounds );
          int secondIndex = UsefulStuff.random.Next( totalBackgrounds );
          if ( firstIndex != secondIndex ) {
            int temporary = backgroundOrder[i * totalBackgrounds + firstIndex];
            backgroundOrder[i * totalBackgrounds + firstIndex] = backgroundOrder[i * totalBackgrounds + secondIndex];
            backgroundOrder[i * totalBackgrounds + secondIndex] = temporary;
          }
        }
      }
      // Passes repeat until one finds no entry equal to any of the next three, counted circularly
      // over all 250 entries, so any four neighbouring entries differ. Each clash is swapped with
      // a random other slot, which may create new clashes, hence the loop.
      bool redo = true;
      while ( redo ) {
        redo = false;
        for ( int i = 0; i < totalBackgrounds * backgroundSeriesRepetitions; i++ ) {
          if ( backgroundOrder[i] == backgroundOrder[( i + 1 ) % ( totalBackgrounds * backgroundSeriesRepetitions )]
            || backgroundOrder[i] == backgroundOrder[( i + 2 ) % ( totalBackgrounds * backgroundSeriesRepetitions )]
            || backgroundOrder[i] == backgroundOrder[( i + 3 ) % ( totalBackgrounds * backgroundSeriesRepetitions )] ) {
            redo = true;
            int otherIndex;
            do {
              otherIndex = UsefulStuff.random.Next( totalBackgrounds * backgroundSeriesRepetitions );
            } while ( otherIndex == i );
            int temporary = backgroundOrder[i];
            backgroundOrder[i] = backgroundOrder[otherIndex];
            backgroundOrder[otherIndex] = temporary;
          }
        }
      }
      Game1.loadProgress = .5501f;
    }

    public override void Update( GameTime gameTime ) {
      if ( Game1.gameState == Game1.GameState.LoadingContent ) {
        base.Update( gameTime );
        return;
      }
      backgroundFrameCounter = backgroundFrameCounter + 1;
      if ( backgroundFrameCounter >= totalBackgrounds * backgroundSeriesRepetitions * framesPerBackground ) {
        backgroundFrameCounter = 0;
      }

      colourOffset = colourOffset + colourOffsetChange;
      // At .005 per frame the offset cycles through [0, 8) every 1600 frames.
      if ( colourOffset >= 8f ) {
        colourOffset = colourOffset - 8f;
      }

      base.Update( gameTime );
    }

    public override void Draw( GameTime gameTime ) {
      if ( Game1.gameState == Game1.GameState.LoadingContent || Game1.drawPass != Game1.DrawPasses._2DPass ) {
        base.Draw( gameTime );
        return;
      }

      // The backdrop needs its own effect and render target, so the 2D pass's batch is ended here
      // and begun again at the end of Draw.
      Game1.spriteBatch.End();

      game.GraphicsDevice.SetRenderTarget( SpriteBatchEffects.screenshotRenderTarget );
      game.GraphicsDevice.Clear( Color.Black );

      Game1.spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, backgroundEffect );

      // The offset also follows the picture's spot on its path; at path point 0, (640, 480), it
      // adds 640/1920 + 480/1080 + 1 ≈ 1.78.
      backgroundEffect.Parameters["colourOffset"].SetValue( colourOffset + (float)backgroundPositions[Game1.globalAnimationLoopCounter % totalBackgroundPositions].X / 1920f + (float)backgroundPositions[Game1.globalAnimationLoopCounter % totalBackgroundPositions].Y / 1080f + 1 );
      backgroundEffect.Techniques[0].Passes[0].Apply();

      // Each entry holds for 600 frames, so frame 1250 shows entry 2.
      int backgroundSeriesFrame = backgroundFrameCounter / framesPerBackground;
      float scale = UsefulStuff.transition( framesPerBackground, framesPerBackground * 3 / 4, backgroundFrameCounter % framesPerBackground, false, false );

      Game1.spriteBatch.Draw( backgrounds[backgroundOrder[backgroundSeriesFrame]], backgroundPositions[Game1.globalAnimationLoopCounter % totalBackgroundPositions], null, backgroundColour * scale, 0f, backgroundCentre, 1f, SpriteEffects.None, 0f );

      // While the fade factor is below one, the next entry, wrapping at 250, is drawn over the
      // current one with the complementary weight, cross-fading the two.
      if ( scale < 1f ) {
        Game1.spriteBatch.Draw( backgrounds[backgroundOrder[( backgroundSeriesFrame + 1 ) % ( totalBackgrounds * backgroundSeriesRepetitions )]], backgroundPositions[Game1.globalAnimationLoopCounter % totalBackgroundPositions], null, backgroundColour * ( 1f - scale ), 0f, backgroundCentre, 1f, SpriteEffects.None, 0f );
      }

      Game1.spriteBatch.End();

      Game1.spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SpriteBatchEffects.spriteBatchEffect );

      base.Draw( gameTime );
    }
  }
}
