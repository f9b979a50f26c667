using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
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

        public void Hold(string button, int frames = 3)
        {
            Run(() => VirtualController.SetButton(button, true));
            Frames(frames);
            Run(() => VirtualController.SetButton(button, false));
            Frames(3);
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
