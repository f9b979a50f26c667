using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MinigameMarathon
{
    /// <summary>
    /// Crossing challenge: the player moves along the floor from the left wall to the yellow exit on
    /// the right, under red crushers that wait at the top, slam down to the floor and rise again.
    /// Being under a crusher when it comes down, or walking into a lowered one, ends the run.
    /// </summary>
    public class Squash : MiniGame, IMiniGame
    {
        /// <summary>
        /// Indexed by (int)GameType. Each crusher repeats a cycle of waiting at the top, falling,
        /// resting on the floor and rising; the wait is whatever the cycle leaves over.
        /// </summary>
        static readonly int[] cycleFrames = new int[5] { 180, 150, 125, 105, 150 };
        static readonly int[] fallFrames = new int[5] { 30, 20, 12, 8, 20 };
        static readonly int[] restFrames = new int[5] { 20, 20, 16, 14, 20 };
        static readonly int[] riseFrames = new int[5] { 60, 50, 42, 36, 50 };
        /// <summary>
        /// Left columns of the crushers, each two blocks wide with two-block gaps to stand in.
        /// </summary>
        static readonly int[] crusherX = { 4, 8, 12, 16, 20, 24 };
        private const int crusherWidth = 2;
        private const float floorY = 14.5f;

        private float characterX, characterDirection;
        private int characterExplosion;
        private int frame;
        private int[] crusherPhase = new int[crusherX.Length];

        public Squash(Game game, int playerIndex, int minigameIndex)
            : base(game, playerIndex, false, minigameIndex)
        {
            for (int x = 0; x < 30; x++)
            {
                map[x, 0] = 1;
                map[x, 15] = 1;
            }
            for (int y = 0; y < 16; y++)
            {
                // Tile 3 down the right wall marks the exit.
                map[0, y] = 1;
                map[29, y] = y == 0 || y == 15 ? 1 : 3;
            }
        }

        /// <summary>
        /// Frames into the crusher's cycle.
        /// </summary>
        private int cycleFrame(int crusher)
        {
            return (frame + crusherPhase[crusher]) % cycleFrames[(int)gameType];
        }

        /// <summary>
        /// The frame of the cycle at which a crusher starts to fall, after its wait at the top.
        /// </summary>
        private int fallStart()
        {
            return cycleFrames[(int)gameType] - fallFrames[(int)gameType] - restFrames[(int)gameType] - riseFrames[(int)gameType];
        }

        /// <summary>
        /// How far down the crusher is, from 0 at the top to 1 on the floor.
        /// </summary>
        private float crusherDrop(int crusher)
        {
            int t = cycleFrame(crusher);
            return UsefulStuff.transition(fallStart(), fallStart() + fallFrames[(int)gameType], t) - UsefulStuff.transition(cycleFrames[(int)gameType] - riseFrames[(int)gameType], cycleFrames[(int)gameType], t);
        }

        /// <summary>
        /// The bottom edge of the crusher, from 1 (under the top border) to 15 (on the floor).
        /// </summary>
        private float crusherBottom(int crusher)
        {
            return 1 + 14 * crusherDrop(crusher);
        }

        /// <summary>
        /// A quarter of a block is allowed on each side, as in Road.
        /// </summary>
        private bool underCrusher(float x, int crusher)
        {
            return x + 0.25f > crusherX[crusher] && x - 0.25f < crusherX[crusher] + crusherWidth;
        }

        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !active || GameControl.paused != -1 || instructionsDisplay > -1 || GameControl.fadeOut > 0 || Message.isActive() || !Game.IsActive)
            {
                base.Update(gameTime);
                return;
            }

            frame++;

            float steering = gameType != GameType.Demo ? Input.amountLeftThumbstickX(playerIndex, true) : demoSteering();
            characterDirection = characterDirection * 0.8f + steering * 0.05f;
            characterX = MathHelper.Clamp(characterX + characterDirection, 1.5f, 28.5f);

            if (gameType != GameType.Demo)
            {
                for (int i = 0; i < crusherX.Length; i++)
                    if (underCrusher(characterX, i) && crusherBottom(i) > floorY - 0.25f)
                    {
                        fail();
                        characterExplosion = 1;
                        base.Update(gameTime);
                        return;
                    }

                if (characterX >= 28.5f)
                {
                    pass();
                    characterExplosion = 1;
                }
            }
            else if (characterX >= 28.5f)
            {
                // The demo starts again from the left wall.
                characterX = 1.5f;
                characterDirection = 0;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// The demo walks right, but waits in a gap while the next crusher is down or will come
        /// down before it could get past.
        /// </summary>
        private float demoSteering()
        {
            for (int i = 0; i < crusherX.Length; i++)
            {
                if (crusherX[i] + crusherWidth < characterX - 0.5f)
                    continue;
                if (underCrusher(characterX, i) || crusherX[i] - characterX > 1.5f)
                    return 1;
                return crusherDrop(i) == 0 && cycleFrame(i) < fallStart() - 24 ? 1 : 0;
            }
            return 1;
        }

        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent || !activeDrawing || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }
            activateRenderTarget();

            // Each crusher is a two-block strip stacked up from its bottom edge; the top border is
            // drawn over whatever reaches above it.
            for (int i = 0; i < crusherX.Length; i++)
                for (float y = crusherBottom(i) - 0.5f; y > 0; y--)
                    drawObject(MiniGame.ImageType._2Blocks, crusherX[i] + 0.5f, y, Color.Tomato);
            drawMap();
            drawObject(MiniGame.ImageType.Block, characterX, floorY, Color.LimeGreen, 1, characterExplosion);

            if (characterExplosion > 0 && characterExplosion < 60)
                characterExplosion++;

            base.Draw(gameTime);
        }

        public void regenerate(GameType gameType)
        {
            reset(gameType);

            // Phases are spread so the crushers do not all fall together.
            for (int i = 0; i < crusherPhase.Length; i++)
                crusherPhase[i] = random.Next(cycleFrames[(int)gameType]);

            frame = 0;
            characterX = 1.5f;
            characterDirection = 0;
            characterExplosion = 0;
        }

        protected override void additionalUpdate()
        {
            if (!passed && !failed)
                Update(null);
            base.additionalUpdate();
        }
    }
}
