/*
 * Runs a dodge-and-collect round. The player steers a block around a walled field while eight
 * columns of red and yellow blocks fall and wrap back to the top. Touching a red block fails the
 * round, and touching every yellow block once passes it. regenerate must run first to randomize
 * the heights and speeds. Update sets an explosion counter to 1 on each hit, and Draw advances
 * those counters toward 60.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MinigameMarathon
{
  public class Fall : MiniGame, IMiniGame
  {
    #region fields
    #region perDifficulty
    /// <summary>
    /// One row per difficulty, indexed by (int)gameType. Slot c is drawn and collided at tile x =
    /// 2*c + 1, so slot 2 sits at x 5. Every row must be as long as row 0, because row 0's length
    /// sizes the per-slot arrays below.
    /// </summary>
    private static readonly int[][] columns = {
      new int[] { 2, 3, 5, 6, 8, 9, 11, 12 },
      new int[] { 3, 4, 5, 7, 8, 10, 11, 12 },
      new int[] { 3, 4, 5, 6, 9, 10, 11, 12 },
      new int[] { 4, 5, 6, 7, 8, 9, 10, 11 },
      new int[] { 2, 3, 5, 6, 8, 9, 11, 12 }
    };

    /// <summary>
    /// Per-difficulty range of block speed in tiles per frame, used by regenerate.
    /// </summary>
    private static readonly float[] minSpeed = { 0.075f, 0.100f, 0.125f, 0.125f, 0.150f };
    private static readonly float[] maxSpeed = { 0.125f, 0.150f, 0.175f, 0.175f, 0.200f };
    #endregion
    
    private float[] redHeight = new float[columns[0].Length];
    private float[] yellowHeight = new float[columns[0].Length];
    private float[] speed = new float[columns[0].Length];

    /// <summary>
    /// 0 means intact, 1 starts the explosion, and Draw counts it up to 60. A yellow block with a
    /// nonzero counter counts as collected and stops moving.
    /// </summary>
    private int[] redExplosion = new int[columns[0].Length];
    private int[] yellowExplosion = new int[columns[0].Length];
    
    private Vector2 characterPosition;
    private Vector2 characterDirection;
    private int characterExplosion;
    private float collectSoundPitch;
    #endregion
    
    #region Public Member Functions
    
    // constructor
    public Fall(Game game, int playerIndex, int minigameIndex)
      : base(game, playerIndex, false, minigameIndex)
    {
      // generate the map
      for (int x = 0; x < width; x++)
      {
        map[x, 0] = (int)ImageType.BlockTop;
        map[x, height - 1] = (int)ImageType.BlockTop;
      }
      for (int y = 0; y < height; y++)
      {
        map[0, y] = (int)ImageType.BlockTop;
        map[width - 1, y] =(int)ImageType.BlockTop;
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
        // update character
        if (gameType != GameType.Demo)
        {
          // Velocity keeps 80% of its last value and adds 5% of the stick deflection. Stick Y is
          // negated because map Y grows downward.
          characterDirection = characterDirection * 0.8f + new Vector2(Input.amountLeftThumbstickX(playerIndex, true), -Input.amountLeftThumbstickY(playerIndex, true)) * 0.05f;
          characterPosition += characterDirection;
          
          // collide with walls
          if(characterPosition.X < 1.5f || characterPosition.X > width - 1.5f)
          {
            // Moving closer than 1.5 tiles to a wall undoes that step and reverses that axis, so
            // the block bounces off the border.
            characterPosition.X -= characterDirection.X;
            characterDirection.X = -characterDirection.X;
          }
          if(characterPosition.Y < 1.5f || characterPosition.Y > height - 1.5f)
          {
            characterPosition.Y -= characterDirection.Y;
            characterDirection.Y = -characterDirection.Y;
          }
        }
        
        for (int x = 0; x < columns[0].Length; x++)
        {
          // update heights
          redHeight[x] += speed[x];
          if (yellowExplosion[x] == 0)
            yellowHeight[x] += speed[x];
          
          // update location if needed
          if (redHeight[x] > height)
            redHeight[x] -= height;
          // Pipes wrap from the bottom back to the top by subtracting height, keeping the fractional
          // offset.
          if (yellowHeight[x] > height)
            yellowHeight[x] -= height;
        }
        
        // collision
        if (gameType != GameType.Demo)
        {
          // Scans every tile column the character overlaps, for example tiles 5 to 6 at X 5.5. A
          // hit needs the centres within 1.24 tiles vertically, because the falling block spans ±1
          // and the character ±0.24.
          for(int x = (int)(characterPosition.X - 0.24f); x <= (int)(characterPosition.X + 1.24f); x++)
          {
            for (int i = 0; i < columns[0].Length; i++)
            {
              if (x == 2 * columns[(int)gameType][i] + 1)
              {
                if (characterPosition.Y - 0.24f < redHeight[i] + 1 && characterPosition.Y + 0.24f > redHeight[i] - 1)
                {
                  // Returning here skips the pass check, so if a red hit and a final yellow
                  // collect happen in the same frame, the round counts as a fail.
                  fail();
                  redExplosion[i] = 1;
                  characterExplosion = 1;
                  base.Update(gameTime);
                  return;
                }
                else if(yellowExplosion[i] == 0 && characterPosition.Y - 0.24f < yellowHeight[i] + 1 && characterPosition.Y + 0.24f > yellowHeight[i] - 1)
                {
                  yellowExplosion[i] = 1;
                  // Each collect raises the pitch by 1/8, so the eight collects play at 0, 0.125
                  // ... 0.875.
                  GameControl.playCollectSound = collectSoundPitch;
                  collectSoundPitch += 1.0f / columns[0].Length;
                }
                break;
              }
            }
          }

          // The round passes once every yellow block has been collected.
          bool passedHere = true;
          for(int i = 0; i < columns[0].Length; i++)
            if (yellowExplosion[i] == 0)
            {
              passedHere = false;
              break;
            }
          
          if(passedHere)
          {
            pass();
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
        activateRenderTarget();
        
        // enemies
        for(int i = 0; i < columns[0].Length; i++)
        {
          // Within one tile of the top or bottom, a block is drawn as a half block, matching the
          // place where it wraps around.
          drawObject((redHeight[i] < 1 ? ImageType.BottomHalfOfBlock : (redHeight[i] > height - 1 ? ImageType.TopHalfOfBlock : ImageType.Block)),
            columns[(int)gameType][i] * 2 + 1, redHeight[i], Color.Tomato, 2, redExplosion[i]);

          drawObject((yellowHeight[i] < 1 ? ImageType.BottomHalfOfBlock : (yellowHeight[i] > height - 1 ? ImageType.TopHalfOfBlock : ImageType.Block)),
            columns[(int)gameType][i] * 2 + 1, yellowHeight[i], Color.Yellow, 2, yellowExplosion[i]);
        }
        
        // map
        drawMap();
        
        // character
        drawObject(ImageType.Block, characterPosition.X, characterPosition.Y, Color.LimeGreen, 1, characterExplosion);
        #endregion
         
        // explosion
        for(int i = 0; i < columns[0].Length; i++)
        {
          // Counters advance only in drawn frames and stop at 60.
          if (redExplosion[i] > 0 && redExplosion[i] < 60)
            redExplosion[i]++;
          if (yellowExplosion[i] > 0 && yellowExplosion[i] < 60)
            yellowExplosion[i]++;
        }
        if (characterExplosion > 0 && characterExplosion < 60)
          characterExplosion++;
      }
      base.Draw(gameTime);
    }
    
    // regenerate: randomizes stuff and resets everything
    // gameType: what difficulty to use
    public void regenerate(GameType gameType)
    {
      reset(gameType);
      
      // reset character stuff
      characterPosition = new Vector2(2.5f, 8);
      characterDirection = Vector2.Zero;
      
      // go through all the enemies
      for(int i = 0; i < columns[0].Length; i++)
      {
        // reset enemy heights
        redHeight[i] = (float)(random.NextDouble() * 4) + 2 * (i % 2 == 0 ? 1 : 5);
        // Even slots start red in [2, 6) and yellow in [10, 14), and odd slots swap the bands, so
        // the two blocks in a slot begin about eight tiles apart. Speed is then redrawn until it
        // differs from the previous slot's speed by at least a quarter of the range, for example
        // 0.0125 when the range is 0.075 to 0.125.
        yellowHeight[i] = (float)(random.NextDouble() * 4) + 2 * (i % 2 == 0 ? 5 : 1);

        // set speed
        do
          speed[i] = (float)(random.NextDouble() * (maxSpeed[(int)gameType] - minSpeed[(int)gameType])) + minSpeed[(int)gameType];
        while(i > 0 && Math.Abs(speed[i] - speed[i-1]) < (maxSpeed[(int)gameType] - minSpeed[(int)gameType]) / 4);
        
        // reset explosion
        redExplosion[i] = 0;
        yellowExplosion[i] = 0;
      }
      
      // reset character explosion
      characterExplosion = 0;

      collectSoundPitch = 0;
    }
    #endregion

    #region Protected Memeber Functions
    // additionalUpdate: used by inherited classes to add more to the update function
    protected override void additionalUpdate()
    {
      // While the round is undecided, runs an extra Update with a null GameTime, which Update only
      // forwards to base.Update.
      if(!passed && !failed)
      {
        Update(null);
      }
      base.additionalUpdate();
    }
    #endregion
  }
}
