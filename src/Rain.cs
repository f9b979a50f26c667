/*
 * Runs a dodging minigame on a 30-by-16 field. The player steers a block with the left thumbstick
 * while raindrops fall; touching an ordinary drop fails the round and touching a golden one passes
 * it. regenerate resets everything for a game type, whose integer value indexes each per-type
 * table, and creates that type's number of drops. Update moves the block and the drops, respawning
 * drops that fall off the bottom through generateRaindrop, and tests for hits. Draw renders
 * everything and advances the explosion counters. In demo mode only the rain runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MinigameMarathon {
  public class Rain : MiniGame, IMiniGame {
    // control settings
    private Vector2 characterPosition;
    /// <summary>
    /// Velocity in map cells per frame; it carries over between frames, so movement has momentum.
    /// </summary>
    private Vector2 characterDirection;
    private int characterExplosion;

    // raindrops settings
    private static readonly int[] totalRaindrops = new int[] { 9 * 5, 67, 9 * 10, 9 * 12 + 4, 9 * 5 };
    /// <summary>
    /// Per game type: simultaneousRaindrops is how many drops exist at once, and totalRaindrops is
    /// how many must be generated before golden drops can appear.
    /// </summary>
    private static readonly int[] simultaneousRaindrops = new int[] { 7, 8, 10, 12, 12 };
    /// <summary>
    /// Counts every drop generated since regenerate, respawns included.
    /// </summary>
    private int raindropCount = 0;
    private List<float> raindropX = new List<float>();
    private List<float> raindropY = new List<float>();
    private List<float> raindropSpeed = new List<float>();
    private List<bool> goldenRaindrops = new List<bool>();
    private List<int> raindropExplosion = new List<int>();
    private static readonly float[] minRaindropSpeed = new float[] { .075f, .1f, .1f, .125f, .125f };
    private static readonly float[] maxRaindropSpeed = new float[] { .1f, .15f, .175f, .2f, .25f };

    public Rain( Game game, int playerIndex, int minigameIndex ) : base( game, playerIndex, false, minigameIndex ) {
      for ( int y = 0; y < 30; y++ ) {
        map[y, 0] = 1;
        map[y, 16 - 1] = 1;
      }
      for ( int x = 0; x < 16; x++ ) {
        map[0, x] = 1;
        map[30 - 1, x] = 1;
      }
    }

    public override void Update( GameTime gameTime ) {
      // Nothing moves while content is loading, while the game is paused, instructions are
      // showing, a fade is running or a message is active, or when the window lacks focus.
      if ( Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive ) {
        base.Update( gameTime );
        return;
      }

      if ( gameType != GameType.Demo ) {
        // movement of the character
        characterDirection = characterDirection * .8f + new Vector2( Input.amountLeftThumbstickX( playerIndex ), -Input.amountLeftThumbstickY( playerIndex ) ) * .05f;
        characterPosition = characterPosition + characterDirection;

        // Keeps the block's centre half a cell inside the border by undoing the step and reversing
        // that axis of velocity.
        if ( characterPosition.X < 1 + .5f || characterPosition.X > 29 - .5f ) {
          characterPosition.X = characterPosition.X - characterDirection.X;
          characterDirection.X = -characterDirection.X;
        }
        if ( characterPosition.Y < 1 + .5f  || characterPosition.Y > 15 - .5f ) {
          characterPosition.Y = characterPosition.Y - characterDirection.Y;
          characterDirection.Y = -characterDirection.Y;
        }
      }

      for ( int i = 0; i < raindropX.Count; i++ ) {
        raindropY[i] = raindropY[i] + raindropSpeed[i];
        if ( raindropY[i] > 15 + .5f ) {
          // The argument is evaluated before generateRaindrop increments the count. A respawn is
          // golden when the count so far is at least the total and a multiple of a tenth of it.
          // For type 0, 45 / 10 = 4 by integer division, so respawns made at counts 48, 52, 56 and
          // so on are golden.
          generateRaindrop( i, raindropCount >= totalRaindrops[(int)gameType] && raindropCount % ( totalRaindrops[(int)gameType] / 10 ) == 0 );
        }
      }

      if ( gameType != GameType.Demo ) {
        for ( int i = 0; i < raindropX.Count; i++ ) {
          // A hit is a drop centre within one cell of the block's centre. Only the first hit in
          // index order counts, and it decides the round.
          if ( Vector2.Distance( new Vector2( raindropX[i], raindropY[i] ), characterPosition ) < 1 + 0f ) {
            characterExplosion = 1;
            raindropExplosion[i] = 1;
            if ( goldenRaindrops[i] ) {
              pass();
              break;
            } else {
              fail();
              break;
            }
          }
        }
      }

      base.Update( gameTime );
    }

    public override void Draw( GameTime gameTime ) {
      if ( Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass ) {
        base.Draw( gameTime );
        return;
      }

      activateRenderTarget();

      for ( int i = 0; i < raindropX.Count; i++ ) {
        drawObject( ImageType.Ball, raindropX[i], raindropY[i], goldenRaindrops[i] ? Color.Yellow : Color.Tomato, 1f, raindropExplosion[i] );
      }
      drawMap();

      if ( gameType != GameType.Demo ) {
        drawObject( ImageType.Block, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1f, characterExplosion );
      }

      // Explosion timers advance here, once per draw, until they reach framesSecond.
      if ( characterExplosion > 0 && characterExplosion < 1 * framesSecond ) {
        characterExplosion = characterExplosion + 1;
      }

      for ( int i = 0; i < raindropX.Count; i++ ) {
        if ( raindropExplosion[i] > 0 && raindropExplosion[i] < 1 * framesSecond ) {
          raindropExplosion[i] = raindropExplosion[i] + 1;
        }
      }

      base.Draw( gameTime );
    }

    public void regenerate( GameType gameType ) {
      reset( gameType );

      // initialising the player variables
      characterPosition = new Vector2( 15, 16 - 2.5f );
      characterDirection = Vector2.Zero;

      // setting up the raindrops
      raindropCount = 0;
      raindropX.Clear();
      raindropY.Clear();
      raindropSpeed.Clear();
      goldenRaindrops.Clear();
      raindropExplosion.Clear();
      for ( int i = 0; i < simultaneousRaindrops[(int)gameType]; i++ ) {
        generateRaindrop( -1, false );
      }

      characterExplosion = 0;
    }

    private void generateRaindrop( int index, bool goldenRaindrop ) {
      raindropCount++;

      // geenerating the raindrop
      float x = -1;
      bool testX = false;
      while ( !testX ) {
        testX = true;
        // x is drawn from [1.5, 28.5). Any value within one cell of a drop already listed is
        // redrawn, so drops keep apart sideways.
        x = (float)( random.NextDouble() * ( 30 - 3 ) ) + 1 + .5f;
        for ( int i = 0; i < raindropX.Count; i++ ) {
          if ( Math.Abs( raindropX[i] - x ) < 1 ) {
            testX = false;
            break;
          }
        }
      }
      // Uniform between the type's minimum and maximum speed; for type 0 this is .075 to .1 cells
      // per frame.
      float speed = (float)( random.NextDouble() * ( maxRaindropSpeed[(int)gameType] - minRaindropSpeed[(int)gameType] ) ) + minRaindropSpeed[(int)gameType];

      // adding the raindrop
      if ( index == -1 ) {
        raindropX.Add( x );
        raindropY.Add( 0 + .5f );
        raindropSpeed.Add( speed );
        goldenRaindrops.Add( goldenRaindrop );
        raindropExplosion.Add( 0 );
      } else {
        raindropX[index] = x;
        raindropY[index] = 0 + .5f;
        raindropSpeed[index] = speed;
        goldenRaindrops[index] = goldenRaindrop;
      }
    }

    protected override void additionalUpdate() {
      if ( !passed && !failed ) {
        // Runs one extra Update step per call while the round is still undecided.
        Update( null );
      }

      base.additionalUpdate();
    }
  }
}
