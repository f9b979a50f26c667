using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MinigameMarathon;
using VirtualGamePad;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinigameMarathon.Tests
{
    /// <summary>
    /// Starts the game once for all tests, as Program.Main does, on a thread of its own, with a
    /// fresh save folder and the stand-in controller. Tests run their steps on the game thread
    /// between frames through a component that Update calls first.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        public static readonly string SaveFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "minigame-tests-" + Guid.NewGuid().ToString("N"));
        public Game1 Game;
        private readonly Thread thread;
        private Driver driver;

        public GameHost()
        {
            Environment.SetEnvironmentVariable("SAVE_DATA_DIR", SaveFolder);
            ManualResetEventSlim created = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                Program.game = Game = new Game1();
                Game.Components.Add(driver = new Driver(Game));
                created.Set();
                Game.Run();
            });
            thread.Start();
            created.Wait();
            for (int i = 0; i < 1200 && Game1.gameState != Game1.GameState.TitleScreen; i++)
                Thread.Sleep(50);
            Run(() => VirtualController.Attach());
            // Player 1 skips the intro and joins with Start, which opens the main menu.
            Until(() => Storage.allStorageIdle());
            Hold("start");
            Hold("start");
            Until(() => MenuEngine.getCurrentMenu() == "Main Menu" && onMenus());
        }

        /// <summary>True once the press-start zoom has finished and the menus take input.</summary>
        public static bool onMenus()
        {
            return pressStartZoom() >= 30 && !MenuEngine.menuCurrentlyTransitioning();
        }

        /// <summary>The title screen's press-start counter: 0 waits for a controller to join.</summary>
        public static int pressStartZoom()
        {
            return (int)typeof(TitleScreen).GetField("pressStartZoom", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Dismisses any message and backs out of menus to the main menu.</summary>
        public void ToMainMenu()
        {
            for (int i = 0; i < 10; i++)
            {
                Until(() => onMenus() && Storage.allStorageIdle());
                if (Run(() => Message.isActive()))
                    Hold("a");
                else if (Run(() => MenuEngine.getCurrentMenu()) != "Main Menu")
                    Hold("b");
                else
                    return;
                Frames(60);
            }
            throw new InvalidOperationException("The main menu could not be reached.");
        }

        /// <summary>Moves down the current menu to the item and presses A on it.</summary>
        public void Choose(string item)
        {
            MoveTo(item);
            Hold("a");
            Frames(10);
            Until(() => !MenuEngine.menuCurrentlyTransitioning());
        }

        public void MoveTo(string item)
        {
            for (int i = 0; i < 10 && Run(() => MenuEngine.getCurrentMenuItem()) != item; i++)
            {
                Hold("dpdown");
                Until(() => !MenuEngine.menuCurrentlyTransitioning());
            }
            string where = Run(() => MenuEngine.getCurrentMenuItem() + " in " + MenuEngine.getCurrentMenu() + (Message.isActive() ? " under a message" : ""));
            Assert.True(where == item + " in " + Run(() => MenuEngine.getCurrentMenu()), "Looking for " + item + ", at " + where);
        }

        /// <summary>Runs f on the game thread before the next frame's update.</summary>
        public T Run<T>(Func<T> f)
        {
            T result = default(T);
            driver.Do(() => { result = f(); return true; });
            return result;
        }

        public void Run(Action a)
        {
            Run(() => { a(); return true; });
        }

        /// <summary>Lets frames pass until the condition holds, checked on the game thread.</summary>
        public bool Until(Func<bool> condition, int maxFrames = 600)
        {
            int frames = 0;
            bool held = false;
            driver.Do(() => (held = condition()) || ++frames >= maxFrames);
            return held;
        }

        public void Frames(int count)
        {
            Until(() => false, count);
        }

        /// <summary>
        /// Presses a button on the stand-in controller and lets go. Both wait until the game's
        /// GamePad reads the change, since SDL reports it only when a frame polls its events.
        /// </summary>
        public void Hold(string button, int frames = 3)
        {
            Run(() => VirtualController.SetButton(button, true));
            Until(() => isDown(button));
            Frames(frames);
            Run(() => VirtualController.SetButton(button, false));
            Until(() => !isDown(button));
            Frames(3);
        }

        private static bool isDown(string button)
        {
            GamePadState state = GamePad.GetState(PlayerIndex.One);
            switch (button)
            {
                case "a": return state.IsButtonDown(Buttons.A);
                case "b": return state.IsButtonDown(Buttons.B);
                case "start": return state.IsButtonDown(Buttons.Start);
                case "dpup": return state.IsButtonDown(Buttons.DPadUp);
                case "dpdown": return state.IsButtonDown(Buttons.DPadDown);
                case "leftshoulder": return state.IsButtonDown(Buttons.LeftShoulder);
                default: return state.IsButtonDown(Buttons.RightShoulder);
            }
        }

        /// <summary>Moves a stick on the stand-in controller and waits until the game reads it.</summary>
        public void Stick(float x, float y)
        {
            Run(() => VirtualController.SetAxis("leftx", x));
            Run(() => VirtualController.SetAxis("lefty", y));
            Until(() => Math.Abs(GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X - x) < 0.01f && Math.Abs(GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y - y) < 0.01f);
        }

        public void Dispose()
        {
            Run(() => Game.Exit());
            thread.Join(10000);
        }

        private sealed class Driver : GameComponent
        {
            private Func<bool> step;
            private readonly SemaphoreSlim done = new SemaphoreSlim(0);

            public Driver(Game game) : base(game)
            {
                UpdateOrder = int.MinValue;
            }

            public void Do(Func<bool> s)
            {
                step = s;
                if (!done.Wait(TimeSpan.FromMinutes(2)))
                    throw new TimeoutException("The game stopped updating.");
            }

            public override void Update(GameTime gameTime)
            {
                Func<bool> s = step;
                if (s != null && s())
                {
                    step = null;
                    done.Release();
                }
                base.Update(gameTime);
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost>
    {
    }
}
