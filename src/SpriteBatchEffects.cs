/*
 * Holds the shaders and render targets for sprite and full-screen effects in static fields set by
 * the constructor, so an instance must exist before any static method is called. startScreenEffect
 * arms a timed full-screen effect, Update counts it back to zero and then returns to Normal, and
 * Draw applies the matching technique and fade. The set and restore methods switch the sprite
 * batch shader between the particle, glow, dissolve and normal techniques and load their
 * parameters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MinigameMarathon
{
    public class SpriteBatchEffects : DrawableGameComponent
    {
        static readonly Vector4 entireImageSection = new Vector4(0f, 0f, 1f, 1f);

        public enum SpriteBatchEffectType { Glow, Dissolve };
        public enum SpriteBatchParticleEffectType { Explosion };
        /// <summary>
        /// Particle atlases indexed by SpriteBatchParticleEffectType; the constructor adds the
        /// Explosion atlas at index 0.
        /// </summary>
        static List<RenderTarget2D> spriteBatchEffectRenderTargets = new List<RenderTarget2D>();
        static Game game;

        static Effect screenEffect;
        public static Effect spriteBatchEffect;
        public static RenderTarget2D screenshotRenderTarget;

        public enum ScreenEffectType { Normal, Blur, BlackHole, SmallSquares, Pixelate };
        static ScreenEffectType screenEffectType = ScreenEffectType.Normal;
        /// <summary>
        /// The sign gives the direction: positive counts down for a fade-in, negative counts up for
        /// a fade-out, and zero means no effect.
        /// </summary>
        static int screenEffectCounter = 0;
        static int screenEffectRange = 0;
        static bool screenEffectFadeScreen = false;

        public SpriteBatchEffects(Game game)
            : base(game)
        {
            SpriteBatchEffects.game = game;
            screenEffect = game.Content.Load<Effect>("effects\\fixed\\screeneffect");
            spriteBatchEffect = game.Content.Load<Effect>("effects\\fixed\\spritebatch");
            // Scenes are drawn into this 1280x720 target during the _2DScreenEffectPre2DPass pass, then
            // drawn back to the screen through screenEffect.
            screenshotRenderTarget = new RenderTarget2D(game.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth16);

            //create the particle effect render target
            Color[] pixelData = new Color[2048 * 2048];
            // The 2048 by 2048 atlas holds 60 animation frames in an 8 by 8 grid of 256 by 256
            // cells, starting fully transparent.
            for (int a = 0; a < pixelData.Length; a++)
                pixelData[a] = Color.Transparent;
            Vector2[,] particleMovement = new Vector2[128, 128];
            Vector2[,] particlePosition = new Vector2[128, 128];
            // Each of the 128 by 128 particles starts at (x+64, y+64), filling the centre of a
            // cell. Its X speed is from -3 to 3 and its Y speed from -1.5 to 0.5.
            for (int x = 0; x < 128; x++)
            {
                for (int y = 0; y < 128; y++)
                {
                    particlePosition[x, y] = new Vector2(x + 64, y + 64);
                    particleMovement[x, y] = new Vector2((float)(UsefulStuff.random.NextDouble() * 6d) - 3f, (float)(UsefulStuff.random.NextDouble() * 2d) - 1.5f);
                }
            }
            Vector2 centerPosition = new Vector2(128f, 128f);
            for (int a = 0; a < 60; a++)
            {
                for (int x = 0; x < 128; x++)
                {
                    for (int y = 0; y < 128; y++)
                    {
                        // Frame a lands in column a % 8 and row a / 8, where each row of cells is
                        // 256 lines of 2048 pixels (524288), so frame 9 is offset by 256 + 524288.
                        // Red and green keep the particle's start coordinates. Blue is 512 - 4d
                        // clamped, where d is the distance from the cell centre, so d 100 gives
                        // 112 and anything within 64 gives 255. Particles outside the cell are
                        // skipped.
                        if (particlePosition[x, y].X >= 0f && particlePosition[x, y].X < 256f && particlePosition[x, y].Y >= 0f && particlePosition[x, y].Y < 256f)
                            pixelData[(int)particlePosition[x, y].X + (int)particlePosition[x, y].Y * 2048 + a % 8 * 256 + a / 8 * 524288] = new Color(x + 64, y + 64, (byte)MathHelper.Clamp(512f - Vector2.Distance(particlePosition[x, y], centerPosition) * 4f, 0f, 255f));
                        particlePosition[x, y] += particleMovement[x, y];
                        // Gravity: each frame adds 0.15 to the downward speed.
                        particleMovement[x, y].Y += 0.15f;
                    }
                }
            }
            RenderTarget2D newRenderTarget = new RenderTarget2D(game.GraphicsDevice, 2048, 2048);
            newRenderTarget.SetData<Color>(pixelData);
            spriteBatchEffectRenderTargets.Add(newRenderTarget);
        }

        public override void Update(GameTime gameTime)
        {
            if (screenEffectCounter != 0)
            {
                // Moves the counter one step toward zero from either side.
                bool countUp = screenEffectCounter < 0;
                screenEffectCounter += countUp ? 1 : -1;
            }
            if (screenEffectCounter == 0)
            {
                screenEffectType = ScreenEffectType.Normal;
                screenEffectFadeScreen = false;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Only these two passes touch the render target; every other pass falls straight
            // through to base.Draw.
            if (Game1.drawPass == Game1.DrawPasses._2DScreenEffectPre2DPass)
                game.GraphicsDevice.SetRenderTarget(screenshotRenderTarget);
            else if (Game1.drawPass == Game1.DrawPasses._2DScreenEffectPost2DPass)
            {
                game.GraphicsDevice.SetRenderTarget(null);
                // The transition's start and end swap with the counter's sign, and its position is
                // the counter's magnitude, so a fade-in and a fade-out run the same range in
                // opposite directions.
                float amount = UsefulStuff.transition(screenEffectCounter < 0 ? screenEffectRange : 0, screenEffectCounter < 0 ? 0 : screenEffectRange, Math.Abs(screenEffectCounter), false, false, 1f);
                if (screenEffectType != ScreenEffectType.Normal)
                    screenEffect.Parameters["amount"].SetValue(amount);
                if (screenEffectType == ScreenEffectType.Normal)
                    screenEffect.CurrentTechnique = screenEffect.Techniques["Normal"];
                else if(screenEffectType == ScreenEffectType.Blur)
                    screenEffect.CurrentTechnique = screenEffect.Techniques["Blur"];
                else if (screenEffectType == ScreenEffectType.BlackHole)
                    screenEffect.CurrentTechnique = screenEffect.Techniques["BlackHole"];
                else if (screenEffectType == ScreenEffectType.SmallSquares)
                    screenEffect.CurrentTechnique = screenEffect.Techniques["SmallSquares"];
                else if (screenEffectType == ScreenEffectType.Pixelate)
                    screenEffect.CurrentTechnique = screenEffect.Techniques["Pixelate"];
                game.GraphicsDevice.Clear(Color.Black);
                Game1.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, screenEffect);
                // With fadeScreen set the screenshot's alpha is 1 - amount; otherwise it is drawn
                // opaque over the black clear.
                float alpha = screenEffectFadeScreen ? 1f - amount : 1f;
                Game1.spriteBatch.Draw(screenshotRenderTarget, Vector2.Zero, Color.White * alpha);
                Game1.spriteBatch.End();
            }
            base.Draw(gameTime);
        }

        public static void setParticleEffect(SpriteBatchParticleEffectType spriteBatchParticleEffectType, int frame)
        {
            setParticleEffect(spriteBatchParticleEffectType, frame, entireImageSection);
        }

        public static void setParticleEffect(SpriteBatchParticleEffectType spriteBatchParticleEffectType, int frame, Vector4 imageSection)
        {
            int rtIndex = (int)spriteBatchParticleEffectType;
            // Picks the technique that matches the atlas width; the Explosion atlas is 2048 wide.
            spriteBatchEffect.CurrentTechnique = spriteBatchEffect.Techniques[spriteBatchEffectRenderTargets[rtIndex].Width == 2048 ? "Particle2048" : "Particle1024"];
            spriteBatchEffect.Parameters["particleImage"].SetValue(spriteBatchEffectRenderTargets[rtIndex]);
            spriteBatchEffect.Parameters["particleShaderFrame"].SetValue(frame);
            spriteBatchEffect.Parameters["imageSection"].SetValue(imageSection);
        }

        public static void setNonParticleEffect(SpriteBatchEffectType spriteBatchEffectType, float value)
        {
            if (spriteBatchEffectType == SpriteBatchEffectType.Glow)
                spriteBatchEffect.CurrentTechnique = spriteBatchEffect.Techniques["Glow"];
            else if (spriteBatchEffectType == SpriteBatchEffectType.Dissolve)
                spriteBatchEffect.CurrentTechnique = spriteBatchEffect.Techniques["Dissolve"];
            spriteBatchEffect.Parameters["nonParticleShaderValue"].SetValue(value);
        }

        public static void restoreNormalEffect()
        {
            spriteBatchEffect.CurrentTechnique = spriteBatchEffect.Techniques["Normal"];
        }

        public static void startScreenEffect(ScreenEffectType effectType, int frames, bool fadeIn = true, bool fadeScreen = true)
        {
            screenEffectType = effectType;
            // startScreenEffect(Blur, 30) sets the counter to 30, Update takes it to 0 over 30
            // updates, and then Normal is restored. With fadeIn false the counter starts at -30
            // instead.
            screenEffectCounter = frames * (fadeIn ? 1 : -1);
            screenEffectRange = frames;
            screenEffectFadeScreen = fadeScreen;
        }

    }
}
