/*
 * Hosts the game on a 1280 by 720 back buffer. The loading-screen textures and the core components
 * load on the main thread. The first Update then starts a worker thread that adds the heavier
 * components while Draw shows a progress screen. Until loading ends, Update skips component
 * updates and Draw runs only the 2D pass. After that, each frame draws all components three times,
 * and the static drawPass tells each component which pass is running; the minigames draw only in
 * _2DPass.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace MinigameMarathon {
    public class Game1 : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// Passes run in declaration order within one Draw. The pre and post passes are skipped
        /// while content is loading.
        /// </summary>
        public enum DrawPasses {
            _2DScreenEffectPre2DPass,
            _2DPass,
            _2DScreenEffectPost2DPass
        }

        /// <summary>
        /// FirstLoad lasts only until the first Update, which switches to LoadingContent and starts
        /// the loader thread.
        /// </summary>
        public enum GameState {
            FirstLoad,
            LoadingContent,
            TitleScreen,
            InGame
        }

        public const string storageContainerName = "Minigame Marathon";

        public const int SW = 1280;
        public const int SH = 720;

        /// <summary>
        /// Loading fraction from 0 to 1, written by the loader thread and read by
        /// drawLoadingContent for the bar width and the percentage.
        /// </summary>
        public static float loadProgress = 0;

        GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static GameState gameState = GameState.FirstLoad;
        /// <summary>
        /// Counts every Update, including those during loading, and drives the animated dots in the
        /// loading text.
        /// </summary>
        public static long globalAnimationLoopCounter = 0;
        private static Thread loadContentThread;
        /// <summary>
        /// Set in OnExiting, so the flag goes up before the base class handles the exit.
        /// </summary>
        public static bool terminateThreads = false;

        public static Input input;
        public static Message message;

        public static DrawPasses drawPass;

        public static Texture2D whiteScreen;
        private static Texture2D loadProgressBorder;
        private static Texture2D loadProgressBar;

        public Game1() {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));
            graphics.PreferredBackBufferWidth = SW;
            graphics.PreferredBackBufferHeight = SH;
        }

        protected override void Initialize() {
            base.Initialize();
            Guide.NotificationPosition = NotificationPosition.TopRight;
        }

        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            whiteScreen = Content.Load<Texture2D>("images/fixed/whitescreen");
            loadProgressBorder = Content.Load<Texture2D>("images/fixed/loadprogressborder");
            loadProgressBar = Content.Load<Texture2D>("images/fixed/loadprogressbar");
            Storage.loadStorageDiskIcon();
            Components.Add(new Input(this));
            Text.load();
            Components.Add(new Message(this));
            Components.Add(new Network(this, TimeSpan.Zero, 0));
            Components.Add(new SpriteBatchEffects(this));
        }

        protected override void Update(GameTime gameTime) {
            globalAnimationLoopCounter++;
            if (gameState == Game1.GameState.FirstLoad) {
                gameState = Game1.GameState.LoadingContent;
                loadContentThread = new Thread(loadContentInThread);
                loadContentThread.Start();
            } else if(gameState == GameState.LoadingContent) {
                Thread.Sleep(1);    //don't hog resources when in loading screen
            } else {
                // Components are updated only after loading finishes.
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Adds a component under the lock that Draw holds while it walks the components, because
        /// the loader thread adds components while loading frames are drawn. The component is
        /// built before the lock is taken.
        /// </summary>
        public static void addComponent(Game game, IGameComponent component) {
            lock (componentsLock) {
                game.Components.Add(component);
            }
        }

        /// <summary>
        /// Guards Components: the loader thread adds components through addComponent while Draw
        /// walks the list during the 2D pass.
        /// </summary>
        private static readonly object componentsLock = new object();

        protected override void Draw(GameTime gameTime) {
            // Clears colour to black and depth to 1 every frame before any pass.
            graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

            if (gameState != GameState.LoadingContent) {
                drawPass = DrawPasses._2DScreenEffectPre2DPass;
                base.Draw(gameTime);    //call "Draw()" on all DrawableGameComponents that are in this game's Components list
            }

            // Opens one shared SpriteBatch for the whole 2D pass with
            // SpriteBatchEffects.spriteBatchEffect. Components draw into it during base.Draw, and
            // the loading screen draws in the same batch.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, SpriteBatchEffects.spriteBatchEffect);
            drawPass = DrawPasses._2DPass;
            // Only this pass runs during loading, so only this one needs the lock.
            lock (componentsLock) base.Draw(gameTime);    //call "Draw()" on all DrawableGameComponents that are in this game's Components list
            if (gameState == GameState.LoadingContent) {
                drawLoadingContent();
            }
            spriteBatch.End();

            if (gameState != GameState.LoadingContent) {
                drawPass = DrawPasses._2DScreenEffectPost2DPass;
                base.Draw(gameTime);    //call "Draw()" on all DrawableGameComponents that are in this game's Components list
            }
        }

        /// <summary>
        /// Runs on the worker thread, and each component is added under componentsLock.
        /// loadProgress reaches 1 only after returnToTitleScreen returns.
        /// </summary>
        public void loadContentInThread() {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });  //ensure that this worker thread does not slow down main thread
            addComponent(this, new Backgrounds(this));
            addComponent(this, new TitleScreen(this));
            addComponent(this, new GameControl(this));
            addComponent(this, new MultiplayerResults(this));
            loadProgress = 0.9359f;
            addComponent(this, new EndSequence(this));
            loadProgress = 0.9369f;
            TitleScreen.returnToTitleScreen(TitleScreen.ShowTitleScreenFrom.Intro, true);
            loadProgress = 1;
            GC.Collect();               //free up space used, to save memory
        }

        private void drawLoadingContent() {
            // The dot count is counter / 25 % 4, so it cycles every 100 Updates. For example,
            // counter 60 gives 2, padding to length 9 gives LOADING.. . The text is centred about
            // x 640 using the width of LOADING.. .
            Text.drawText("LOADING".PadRight((int)(globalAnimationLoopCounter / 25 % 4) + 7, '.'), 2, 640 - (int)(Text.fonts[2].MeasureString("LOADING..").X / 2), 1000324);
            // The bar sits at x 320 and is 640 wide, so it is centred on the 1280 screen. The
            // source rectangle crops it to loadProgress: at 0.5 only 320 pixels show.
            spriteBatch.Draw(
                loadProgressBar,
                new Vector2(320, 384),
                new Rectangle(0, 0, (int)(loadProgress * 640), 25),
                Color.White
            );
            // The border is drawn after the bar so that it overlays the bar's edges.
            spriteBatch.Draw(
                loadProgressBorder,
                new Vector2(320, 384),
                Color.White
            );
            Text.drawText((int)(loadProgress * 100) + "%", 0, 1000640, 410);
            spriteBatch.Draw(Storage.diskImage, Storage.diskIconPosition, Color.White);
        }

        protected override void OnExiting(Object sender, ExitingEventArgs args) {
            terminateThreads = true;
            base.OnExiting(sender, args);
        }
    }
}
