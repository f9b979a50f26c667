// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (the console's Guide, sign-in
// profiles and system message boxes), which MonoGame does not have. Only the members the game
// calls. There is no store and no online service: the game stays in trial mode (unpaid), and the
// profiles are local ones, one for each connected controller, never signed in to an online service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum NotificationPosition { TopLeft, TopCenter, TopRight, CenterLeft, Center, CenterRight, BottomLeft, BottomCenter, BottomRight }
    public enum MessageBoxIcon { None, Error, Warning, Alert }
    public enum GamerPresenceMode { None, AtMenu, Paused, DifficultyEasy, DifficultyMedium, DifficultyHard, DifficultyExtreme }

    /// <summary>An IAsyncResult whose completion is delivered later, never inside the Begin call.</summary>
    public class StubAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
        public object AsyncState { get; }
        public object Result;
        public Exception Error;
        public bool IsCompleted { get; private set; }
        public bool CompletedSynchronously => false;
        public WaitHandle AsyncWaitHandle => waitHandle;

        private StubAsyncResult(object state) { AsyncState = state; }

        /// <summary>Completes after delayMilliseconds on a worker thread, then calls the callback.</summary>
        public static StubAsyncResult Start(AsyncCallback callback, object state, Func<object> work, int delayMilliseconds = 20)
        {
            StubAsyncResult result = new StubAsyncResult(state);
            Task.Delay(delayMilliseconds).ContinueWith(_ =>
            {
                try { result.Result = work(); }
                catch (Exception e) { result.Error = e; }
                result.IsCompleted = true;
                result.waitHandle.Set();
                callback?.Invoke(result);
            });
            return result;
        }

        public static T End<T>(IAsyncResult asyncResult)
        {
            StubAsyncResult result = (StubAsyncResult)asyncResult;
            result.waitHandle.WaitOne();
            if (result.Error != null) throw result.Error;
            return (T)result.Result;
        }
    }

    public static class Guide
    {
        /// <summary>
        /// The stand-in is unpaid. Only a test's own call may set this; the program never does.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode => SimulateTrialMode;
        public static bool IsVisible => false;
        public static NotificationPosition NotificationPosition { get; set; }

        /// <summary>No store exists, so no purchase can complete: fails as for a player who is not signed in online.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException("No marketplace is available for " + player + ".");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(PlayerIndex.One, title, text, buttons, focusButton, icon, callback, state);
        }

        private static readonly object messageBoxConsole = new object();

        /// <summary>
        /// No system box exists: the box is shown on the console, its buttons numbered from 1, and
        /// the player answers on standard input with one line holding a button's number. Boxes
        /// wait their turn on a worker thread while the game goes on drawing. Where standard input
        /// has ended, so that no answer can come, the focused button is the answer.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            List<string> choices = new List<string>(buttons);
            return StubAsyncResult.Start(callback, state, () =>
            {
                lock (messageBoxConsole)
                {
                    Console.WriteLine("[" + title + "] " + text);
                    for (int i = 0; i < choices.Count; i++)
                        Console.WriteLine("  " + (i + 1) + ". " + choices[i]);
                    while (true)
                    {
                        Console.WriteLine("Answer with a button's number (1 to " + choices.Count + "):");
                        string line = Console.In.ReadLine();
                        if (line == null)
                            return (int?)focusButton;
                        if (int.TryParse(line.Trim(), out int number) && number >= 1 && number <= choices.Count)
                            return (int?)(number - 1);
                    }
                }
            });
        }

        public static int? EndShowMessageBox(IAsyncResult result) => StubAsyncResult.End<int?>(result);

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            return StubAsyncResult.Start(callback, state, () => defaultText);
        }

        public static string EndShowKeyboardInput(IAsyncResult result) => StubAsyncResult.End<string>(result);
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message) { }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; internal set; }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    /// <summary>A profile with no picture: GetGamerPicture throws, so the game shows its silhouette.</summary>
    public class GamerProfile
    {
        public int GamerScore { get; internal set; }
        public Stream GetGamerPicture() => throw new InvalidOperationException("This profile has no gamer picture.");
        public void Dispose() { }
    }

    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object state)
        {
            return StubAsyncResult.Start(callback, state, () => new GamerProfile());
        }

        public GamerProfile EndGetProfile(IAsyncResult result) => StubAsyncResult.End<GamerProfile>(result);
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; }
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; }
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
    }

    /// <summary>A local profile for one controller, not signed in to any online service.</summary>
    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public PlayerIndex PlayerIndex { get; }
        public bool IsSignedInToLive { get; set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GamerPresence Presence { get; } = new GamerPresence();

        internal SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Gamertag = "Player " + ((int)playerIndex + 1);
        }

        /// <summary>Signs a profile in for each connected controller and out for each disconnected one.</summary>
        internal static void refresh()
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                bool connected = GamePad.GetState(i).IsConnected;
                SignedInGamer gamer = SignedInGamers[i];
                if (connected && gamer == null)
                {
                    gamer = new SignedInGamer(i);
                    SignedInGamers.set(i, gamer);
                    SignedIn?.Invoke(null, new SignedInEventArgs(gamer));
                }
                else if (!connected && gamer != null)
                {
                    SignedInGamers.set(i, null);
                    SignedOut?.Invoke(null, new SignedOutEventArgs(gamer));
                }
            }
        }
    }

    /// <summary>Indexed by PlayerIndex (null for an empty seat), or by position among the signed-in ones.</summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly SignedInGamer[] bySeat = new SignedInGamer[4];

        internal void set(PlayerIndex playerIndex, SignedInGamer gamer) { bySeat[(int)playerIndex] = gamer; }
        private List<SignedInGamer> signedIn() { List<SignedInGamer> list = new List<SignedInGamer>(); foreach (SignedInGamer g in bySeat) if (g != null) list.Add(g); return list; }

        public SignedInGamer this[PlayerIndex playerIndex] => bySeat[(int)playerIndex];
        public SignedInGamer this[int index] => signedIn()[index];
        public int Count => signedIn().Count;
        public IEnumerator<SignedInGamer> GetEnumerator() => signedIn().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Keeps the local profiles in step with the connected controllers.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            SignedInGamer.refresh();
            base.Update(gameTime);
        }
    }
}
