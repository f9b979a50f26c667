/*
 * Runs a side-scrolling bounce round. A ball rebounds automatically off each platform it lands on
 * and is steered across a 180-tile course seen through a 30-tile window. regenerate builds the
 * platform grid and the demo's list of platform midpoints, then resets the ball. Update applies
 * steering or the demo autopilot, then gravity, landing and scrolling. It fails the round at the
 * bottom and passes it at the course end, and Draw renders the visible slice.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
  public class Platform : MiniGame, IMiniGame
  {
    #region fields
#region perDifficulty
    private const float gravity = 0.01f;
    /// <summary>
    /// The window is a sixth of the course (30 tiles), so the map's right border is column 29 and
    /// the scroll offset left runs from 0 to 150.
    /// </summary>
    private const int platformArrayWidth = 180;
    /// <summary>
    /// Applied on every landing. With gravity 0.01 the ball then rises 0.315 + 0.305 + ... + 0.005,
    /// about 5.1 tiles over 32 frames.
    /// </summary>
    private const float jumpHeight = -0.325f;

    private static readonly int[][] platformWidths =
    {
      new int[] { 4, 5, 6 },
      new int[] { 3, 4, 5 },
      new int[] { 2, 3 },
      new int[] { 1, 2 },
      new int[] { 3, 4, 5 }
    };
    /// <summary>
    /// Every value is below one tile per frame, so a falling ball enters at most one new row per
    /// frame.
    /// </summary>
    private static readonly float[] terminalVelocity = { 0.25f, 0.30f, 0.35f, 0.45f, 0.35f };
    private static readonly int[][] platformGapX =
    {
      new int[] { 6, 7, 8 },
      new int[] { 7, 8, 9 },
      new int[] { 8, 9, 10 },
      new int[] { 11 },
      new int[] { 7, 8, 9 }
    };
    private static readonly int[] platformGapY = { -3, -2, -1, 1, 2, 3 };
#endregion
    
    private bool[,] platforms = new bool[platformArrayWidth, height];
    
    private Vector2 characterPosition;
    private Vector2 characterDirection;
    private int characterExplosion;
    
    /// <summary>
    /// onPlatform is set in the frame of a landing and triggers the jump at the start of the next
    /// Update. left is the scroll offset, so course x is characterPosition.X + left.
    /// </summary>
    private bool onPlatform;
    private float left;
    
    private List<float> demoPlatformXAmounts = new List<float>(); // x value that the demo wants to go to
    /// <summary>
    /// Index of the midpoint the demo heads for. It advances on every bounce, including the bounce
    /// on the starting platform.
    /// </summary>
    private int demoNextPlatform;
    #endregion

    #region Public Member Functions

    // constructor
    public Platform(Game game, int playerIndex, int minigameIndex)
      : base(game, playerIndex, false, minigameIndex)
    {
      // generate the map
      for (int x = 1; x < platformArrayWidth / 6 - 1; x++)
      {
        map[x, 0] = (int)ImageType.BlockTop;
        map[x, height - 1] = (int)ImageType.BlockBottomRight;
      }
      for (int y = 0; y < height; y++)
      {
        map[0, y] = (int)ImageType.BlockTop;
        map[platformArrayWidth / 6 - 1, y] = (y < height - 1 ? (int)ImageType.BlockRight : (int)ImageType.BlockTop);
      }
    }

    // overridden methods

    // Update: update data for this frame
    public override void Update(GameTime gameTime)
    {
      // make sure the game is active
      if (Game1.gameState != Game1.GameState.LoadingContent && active &&
        GameControl.paused == -1 && instructionsDisplay <= -1 && GameControl.fadeOut <= 0 && !Message.isActive() &&
        Game.IsActive)
      {
        if (gameType != GameType.Demo)
        {
          // In demo mode X velocity stays zero. Instead, the ball slides 0.35 tiles per frame
          // until its course x reaches the current target midpoint.
          characterDirection.X = characterDirection.X * 0.8f + Input.amountLeftThumbstickX(playerIndex, true) * 0.05f;
        }
        else if (characterPosition.X + left < demoPlatformXAmounts[demoNextPlatform])
          characterPosition.X += 0.35f;
        
        // make sure the character does not go too far
        if (characterPosition.X < 1.5f ||
          (
            characterPosition.Y > 0.5f &&
              (
                characterDirection.X > 0 && platforms[(int)(characterPosition.X + left + 0.5f), (int)(characterPosition.Y - 0.5f)] ||
                characterDirection.X < 0 && platforms[(int)(characterPosition.X + left - 0.5f), (int)(characterPosition.Y - 0.5f)]
              )
          )
        )
        {
          // Bounces off the left border, or off a platform cell just past the ball's leading edge
          // in the row of its top edge. The platform part is skipped while the ball is above Y
          // 0.5.
          characterPosition.X -= characterDirection.X;
          characterDirection.X = -characterDirection.X;
        }
        

        // accelerate
        if (onPlatform)
        {
          characterDirection.Y = jumpHeight;
          demoNextPlatform++;
        }
        characterDirection.Y = Math.Min(characterDirection.Y + gravity, terminalVelocity[(int)gameType]);

        Vector2 oldCharacterPosition = characterPosition;
        if (gameType != GameType.Demo)
        {
          // move
          characterPosition += characterDirection;

          // check for fails
          if (characterPosition.Y >= height - 0.5f)
          {
            // Returning here skips landing and scrolling in the failing frame. The demo path never
            // fails this way.
            fail();
            characterPosition.Y = height - 0.5f;
            characterExplosion = 1;
            base.Update(gameTime);
            return;
          }
        }
        else
          characterPosition.Y += characterDirection.Y;
        
        // check for fails (cont.)
        if (characterPosition.X < 1.501f)
        {
          characterPosition.X = 1.501f;
        }

        // check platform
        if (characterDirection.Y > 0 && (int)(oldCharacterPosition.Y + 1.5f) != (int)(characterPosition.Y + 1.5f))
        {
          // (int)(Y + 1.5) changes when the ball's bottom edge (Y + 0.5) enters a new row, and the
          // old value is that row. The cells under both edges in that row are tested, and on a hit
          // the ball is snapped to rest above it. For example, falling from 6.45 to 6.6 tests row
          // 7 and snaps Y to 6.495.
          if (platforms[(int)(characterPosition.X + left - 0.5f), (int)(oldCharacterPosition.Y + 1.5f)] ||
            platforms[(int)(characterPosition.X + left + 0.5f), (int)(oldCharacterPosition.Y + 1.5f)])
          {
            characterPosition.Y = (int)(characterPosition.Y) + 0.495f;
            characterDirection.Y = 0;
            onPlatform = true;
            GameControl.playBounceSound = 0;
          }
          else
            onPlatform = false;
        }
        else
          onPlatform = false;
        
        // move right
        float oldLeft = left;
        // Keeps the ball at screen X 15 where possible: left 10 and X 15.4 give left 10.4 and X
        // 15.0. Near either end the clamp stops scrolling, and the ball moves on screen instead.
        left = MathHelper.Clamp(oldLeft + (characterPosition.X - 15), 0, platformArrayWidth - 30);
        characterPosition.X += oldLeft - left; // keeps it in the center while at the same time allowing the character to go past the middle

        // X 28.5 can only be reached once left is 150, so it marks the course end.
        if (characterPosition.X > platformArrayWidth / 6 - 1.5f)
        {
          if (gameType == GameType.Demo)
          {
            characterPosition = new Vector2(2.5f, 7.45f);
            characterDirection = Vector2.Zero;
            onPlatform = false;
            left = 0;
            demoNextPlatform = 0;
          }
          else
          {
            pass();
            characterPosition.X = platformArrayWidth / 6 - 1.5f;
            characterExplosion = 1;
          }
        }
      }
      base.Update(gameTime);
    }
    
    // Draw: draw primitives & meshes
    public override void Draw(GameTime gameTime)
    {
      // prepare for 2D drawing
      if (Game1.gameState != Game1.GameState.LoadingContent && activeDrawing && Game1.drawPass == Game1.DrawPasses._2DPass)
      {
      
        #region 2D drawing
        // The loop below skips platform columns outside the window and shifts the rest by the
        // scroll offset.
        activateRenderTarget();
        
        // platforms
        for (int x = 0; x < platformArrayWidth; x++)
          if (x > left && x < left + width - 1) // culling
            for (int y = 0; y < height; y++)
              if (platforms[x, y])
                drawObject(ImageType.Block, x + 0.5f - left, y + 0.5f, Color.White, 1, 0);

        // character
        if (characterPosition.Y > 0.5f)
          drawObject(ImageType.Ball, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1, characterExplosion);
        
        // map
        drawMap();
        #endregion
         
        // explosion
        if (characterExplosion > 0 && characterExplosion < 60)
          characterExplosion++;
      }
      base.Draw(gameTime);
    }

    // regenerate: fills platform array with random platforms, then resets all variables
    // gameType: what difficulty to use
    public void regenerate(GameType gameType)
    {
      reset(gameType);

      demoPlatformXAmounts.Clear();

      // fill up the platforms array with empty values
      for (int x = 0; x < platforms.GetLength(0); x++)
        for (int y = 0; y < platforms.GetLength(1); y++)
          platforms[x, y] = false;

      // fill up the platforms array with actual platforms
      int currentX = 0;
      int currentY = 8;
      // The first platform is at least 5 tiles wide, so the ball, which starts at course x 2.5,
      // lands on it.
      int currentLength = Math.Max(platformWidths[(int)gameType][random.Next(0, platformWidths[(int)gameType].Length)], 5);
      do
      {
        // make sure we are not crossing boundaries
        int newX = Math.Min(currentX + currentLength, platformArrayWidth);
        // set the platform
        for (int x = currentX; x < newX; x++)
          platforms[x, currentY] = true;
        // get the middle of the platform
        demoPlatformXAmounts.Add(currentX + currentLength / 2.0f);
        
        currentX += currentLength + platformGapX[(int)gameType][random.Next(0, platformGapX[(int)gameType].Length)];
        // The rerolls below always start from this row and repeat until the new row lies between 7
        // and 12.
        int newY = currentY;
        do
          currentY = newY + platformGapY[random.Next(0, platformGapY.Length)];
        while (currentY < 7 || currentY > 12); // no empty spaces at the top or the bottom
        currentLength = platformWidths[(int)gameType][random.Next(0, platformWidths[(int)gameType].Length)];
      } while (currentX < platformArrayWidth);

      // reset other stuff
      characterPosition = new Vector2(2.5f, 7.45f);
      characterDirection = Vector2.Zero;
      characterExplosion = 0;
      onPlatform = false;
      left = 0;
      demoNextPlatform = 0;
      // Appended after all the midpoints, so the demo keeps sliding right past the last platform
      // toward the course end, where it restarts.
      demoPlatformXAmounts.Add(platformArrayWidth);
    }
    #endregion

    #region Protected Memeber Functions
    // additionalUpdate: used by inherited classes to add more to the update function
    protected override void additionalUpdate()
    {
      // While the round is undecided, runs an extra Update with a null GameTime.
      if(!passed && !failed)
      {
        Update(null);
      }
      base.additionalUpdate();
    }
    #endregion
  }
}
