/*
 * Reads the four gamepads once per frame and answers button, stick and trigger queries, both
 * edge-triggered ("single press") and held, from a current/previous state pair. It keeps a slot
 * table, playerControllers, that maps player slots 0-3 to physical controllers; most queries take
 * a slot and go through that table, while the "Controller" variants index the pads directly.
 * Controllers join through a Start press, fill the first empty slot, and fire callbacks registered
 * per slot; sign-in and sign-out events load the gamer picture and score and fire the same
 * callbacks, the sign-in ones deferred to Update. It also handles vibration that fades each frame,
 * gamer-tag and presence lookups, keyboard input and the marketplace. The constructor must run
 * first, because it sets the static game reference and creates the callback lists the static
 * methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace MinigameMarathon
{
    /// <summary>
    /// A game component whose state is almost entirely static. One instance must be constructed so
    /// the static members have a game and callback lists. After that, Update polls the pads each
    /// frame, and the static query methods read what that poll stored.
    /// </summary>
    public class Input : DrawableGameComponent
    {
        /// <summary>
        /// Stick deflection, on a -1..1 axis, that counts as a directional press. Both sticks use
        /// 0.65; only the matching axis is tested, so a diagonal of about (0.7, 0.7) counts as two
        /// directions at once.
        /// </summary>
        private const float leftThumbstickCutOffPoint = 0.65f;
        private const float rightThumbstickCutOffPoint = 0.65f;
        /// <summary>
        /// Trigger travel, 0..1, at or above which a trigger counts as pressed.
        /// </summary>
        private const float leftTriggerCutOffPoint = 0.5f;
        private const float rightTriggerCutOffPoint = 0.5f;


        /// <summary>
        /// Set by the constructor and used by static methods for IsActive, content and the graphics
        /// device; nothing here works until it is set.
        /// </summary>
        private static Game game;


        /// <summary>
        /// Selects which motor setControllerVibration raises; Both raises the two motors to the
        /// same amount.
        /// </summary>
        public enum ControllerVibration
        {
            Left,
            Right,
            Both
        }

        /// <summary>
        /// Indexed by controller (0-3), not by player slot. setKeyboardAndGamePadStates copies
        /// current into previous before each poll, and that pair is what single-press detection
        /// compares.
        /// </summary>
        private static GamePadState[] currentGP = new GamePadState[4];
        private static GamePadState[] previousGP = new GamePadState[4];
        /// <summary>
        /// A default state with no buttons down, sticks centred and not connected. It is written
        /// over both arrays while the game is inactive.
        /// </summary>
        private static readonly GamePadState emptyGamePadState = new GamePadState();
        /// <summary>
        /// Per-controller motor strengths from 0 to 1. They are raised by setControllerVibration
        /// and lowered by 0.02 each active frame.
        /// </summary>
        private static float[] controllerVibrationLeft = new float[4];
        private static float[] controllerVibrationRight = new float[4];

        /// <summary>
        /// Counts consecutive polls in which none of the four pad states changed, and resets to 0
        /// on any change, including stick drift or a pad connecting. It also goes up on inactive
        /// frames.
        /// </summary>
        public static int framesSinceLastButtonPress;

        public static Color buttonAColour = new Color(192, 255, 128);
        public static Color buttonBColour = new Color(255, 128, 128);
        public static Color buttonXColour = new Color(128, 192, 255);
        public static Color buttonYColour = new Color(255, 255, 128);

        /// <summary>
        /// Fallback names indexed by controller, not slot, used when no gamer is signed in on that
        /// controller.
        /// </summary>
        private static readonly string[] gamerTagsForPlayersNotSignedIn = { "Player 1", "Player 2", "Player 3", "Player 4" };

        /// <summary>
        /// Player slot to controller index, with -1 for an empty slot. Joining fills the first
        /// empty slot and removal shifts later slots down, so filled slots stay at the front;
        /// activePlayers relies on this.
        /// </summary>
        public static int[] playerControllers = { -1, -1, -1, -1 };

        /// <summary>
        /// Indexed by controller. Set when a profile loads, and set back to null on sign-out or a
        /// failed load; the lookups return the silhouette for null.
        /// </summary>
        private static Texture2D[] gamerPictures = new Texture2D[4];
        /// <summary>
        /// Indexed by controller, with -1 where no profile score is known.
        /// </summary>
        private static int[] gamerScores = { -1, -1, -1, -1 };

        /// <summary>
        /// Loaded once by the constructor and shared as public statics. silhouette is also the
        /// fallback picture for gamers without a loaded picture.
        /// </summary>
        public static Texture2D silhouette;
        public static Texture2D buttonGuideImage;
        public static Texture2D buttonStartImage;
        public static Texture2D buttonBackImage;
        public static Texture2D buttonAImage;
        public static Texture2D buttonBImage;
        public static Texture2D buttonXImage;
        public static Texture2D buttonYImage;
        public static Texture2D leftStickImage;
        public static Texture2D rightStickImage;
        public static Texture2D leftTriggerImage;
        public static Texture2D rightTriggerImage;
        public static Texture2D leftShoulderImage;
        public static Texture2D rightShoulderImage;
        public static Texture2D DPadImage;

        /// <summary>
        /// Per player slot, not per controller. Each slot's three lists are filled together by
        /// addSignedInDelegateFunctions and run in the order they were added.
        /// </summary>
        private static List<PlayerJoinedOrSignedInDelegateFunction>[] playerJoinedOrSignedInDelegateFunctions = new List<PlayerJoinedOrSignedInDelegateFunction>[4];
        private static List<PlayerJoinedWithoutBeingSignedInDelegateFunction>[] playerJoinedWithoutBeingSignedInDelegateFunctions = new List<PlayerJoinedWithoutBeingSignedInDelegateFunction>[4];
        private static List<PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction>[] playerSwappedByRemovalOfAnotherPlayerDelegateFunctions = new List<PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction>[4];

        /// <summary>
        /// Gets the gamer now tied to the slot. It is called when a signed-in controller joins, or
        /// when a gamer already in a slot finishes signing in.
        /// </summary>
        public delegate void PlayerJoinedOrSignedInDelegateFunction(Gamer gamer);
        /// <summary>
        /// Gets the slot index. It is called when a controller joins with nobody signed in, when a
        /// slot's gamer signs out, and for the first slot left empty after a removal.
        /// </summary>
        public delegate void PlayerJoinedWithoutBeingSignedInDelegateFunction(int controllerIndex);
        /// <summary>
        /// Gets the slot index the controller came from when removePlayerFromGame shifts it down
        /// into this slot.
        /// </summary>
        public delegate void PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction(int oldIndex);
        /// <summary>
        /// Holds the gamer whose profile finished loading most recently, until the next Update runs
        /// the slot's callbacks.
        /// </summary>
        private SignedInGamer signInDelegatesGamer;
        /// <summary>
        /// Static, so the SignedIn and SignedOut handlers are attached once, by the first Update
        /// that runs after loading.
        /// </summary>
        private static bool signedInEventsSetUp = false;
        /// <summary>
        /// Set by the profile callback and cleared by Update, which then runs the sign-in
        /// callbacks. This moves them out of the asynchronous callback and into the component's
        /// Update.
        /// </summary>
        private static bool callSignInDelegates = false;

        public delegate void KeyboardInputDelegateFunction(string input);
        /// <summary>
        /// Only one keyboard request can be outstanding: a second getKeyboardInput before the first
        /// finishes replaces both this callback and the default text.
        /// </summary>
        private static KeyboardInputDelegateFunction keyboardInputDelegateFunction;
        private static string keyboardDefaultText;

        /// <summary>
        /// Loads every button texture and creates three empty callback lists for each of the four
        /// slots. Building a second Input replaces those lists, which drops any callbacks already
        /// registered.
        /// </summary>
        public Input(Game game) : base(game)
        {
            // Stored statically so the static query and profile methods can reach IsActive and the
            // graphics device without an instance.
            Input.game = game;

            silhouette = game.Content.Load<Texture2D>("images\\fixed\\silhouette");
            buttonGuideImage = game.Content.Load<Texture2D>("images\\fixed\\guide");
            buttonStartImage = game.Content.Load<Texture2D>("images\\fixed\\start");
            buttonBackImage = game.Content.Load<Texture2D>("images\\fixed\\back");
            buttonAImage = game.Content.Load<Texture2D>("images\\fixed\\A");
            buttonBImage = game.Content.Load<Texture2D>("images\\fixed\\B");
            buttonXImage = game.Content.Load<Texture2D>("images\\fixed\\X");
            buttonYImage = game.Content.Load<Texture2D>("images\\fixed\\Y");
            leftStickImage = game.Content.Load<Texture2D>("images\\fixed\\leftstick");
            rightStickImage = game.Content.Load<Texture2D>("images\\fixed\\rightstick");
            leftTriggerImage = game.Content.Load<Texture2D>("images\\fixed\\lefttrigger");
            rightTriggerImage = game.Content.Load<Texture2D>("images\\fixed\\righttrigger");
            leftShoulderImage = game.Content.Load<Texture2D>("images\\fixed\\leftshoulder");
            rightShoulderImage = game.Content.Load<Texture2D>("images\\fixed\\rightshoulder");
            DPadImage = game.Content.Load<Texture2D>("images\\fixed\\dpad");

            // The lists must exist before addSignedInDelegateFunctions or any join, removal or
            // sign-in code runs, since these index them without a null check.
            for (int i = 0; i < 4; ++i)
            {
                playerJoinedOrSignedInDelegateFunctions[i] = new List<PlayerJoinedOrSignedInDelegateFunction>();
                playerJoinedWithoutBeingSignedInDelegateFunctions[i] = new List<PlayerJoinedWithoutBeingSignedInDelegateFunction>();
                playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i] = new List<PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction>();
            }
        }

        /// <summary>
        /// Each frame it runs any sign-in callbacks from the last finished profile load, then polls
        /// the pads. Game code that calls the static queries after this component updates sees this
        /// frame's states.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Nothing is polled and no events are attached while content is loading, so the
            // queries keep returning the last stored states.
            if (Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Update(gameTime);
                return;
            }

            // The handlers are instance methods, and the flag is static, so only the first Input
            // to reach this point subscribes.
            if (!signedInEventsSetUp)
            {
                SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(gamerSignedIn);
                SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(gamerSignedOut);
                signedInEventsSetUp = true;
            }

            // The flag is cleared before the callbacks run. A callback that causes another profile
            // load then sets it again for the next frame instead of being lost.
            if (callSignInDelegates)
            {
                callSignInDelegates = false;
                int playerIndex = -1;
                // Finds the slot that holds the gamer's controller. A gamer signing in on a
                // controller that has not joined matches no slot, so no callback runs.
                for (int i = 0; i < 4; ++i)
                {
                    if (playerControllers[i] == playerIndexToInt(signInDelegatesGamer.PlayerIndex))
                    {
                        playerIndex = i;
                        break;
                    }
                }
                if (playerIndex != -1)
                {
                    for (int i = 0; i < playerJoinedOrSignedInDelegateFunctions[playerIndex].Count; ++i)
                    {
                        playerJoinedOrSignedInDelegateFunctions[playerIndex][i](signInDelegatesGamer);
                    }
                }
            }

            // Polling comes after the deferred callbacks, so those callbacks see the previous
            // frame's states.
            setKeyboardAndGamePadStates();
            base.Update(gameTime);
        }

        /// <summary>
        /// Maps 0-3 to PlayerIndex.One through Four. Any other value throws, including -1 from an
        /// empty slot, so callers that pass playerControllers[slot] need that slot to be filled.
        /// </summary>
        public static PlayerIndex intToPlayerIndex(int controller)
        {
            switch (controller)
            {
                case 0:
                    return PlayerIndex.One;
                case 1:
                    return PlayerIndex.Two;
                case 2:
                    return PlayerIndex.Three;
                case 3:
                    return PlayerIndex.Four;
                // Reached for an empty slot's -1 or any value outside 0-3.
                default:
                    throw new Exception("BS: Attempted to read player index of primary controller before it was assigned.");
            }
        }

        /// <summary>
        /// Inverse of intToPlayerIndex. The default branch is reached only by a value outside the
        /// four named members.
        /// </summary>
        public static int playerIndexToInt(PlayerIndex playerIndex)
        {
            switch (playerIndex)
            {
                case PlayerIndex.One:
                    return 0;
                case PlayerIndex.Two:
                    return 1;
                case PlayerIndex.Three:
                    return 2;
                case PlayerIndex.Four:
                    return 3;
                default:
                    throw new Exception("BS: Attempted to read player index of primary controller before it was assigned.");
            }
        }

        /// <summary>
        /// Registers the three callbacks for one slot, or for all four slots when playerIndex is
        /// -1. Registering the same delegate twice means it is called twice. Every list is invoked
        /// without a null check, so each of the three delegates must be callable.
        /// </summary>
        public static void addSignedInDelegateFunctions(PlayerJoinedOrSignedInDelegateFunction playerJoinedOrSignedInDelegateFunction, PlayerJoinedWithoutBeingSignedInDelegateFunction playerJoinedWithoutBeingSignedInDelegateFunction, PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction playerSwappedByRemovalOfAnotherPlayerDelegateFunction, int playerIndex)
        {
            // With -1, the same three delegates go into all four slots' lists, so a single handler
            // can tell slots apart only by the argument it receives.
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    playerJoinedOrSignedInDelegateFunctions[i].Add(playerJoinedOrSignedInDelegateFunction);
                    playerJoinedWithoutBeingSignedInDelegateFunctions[i].Add(playerJoinedWithoutBeingSignedInDelegateFunction);
                    playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i].Add(playerSwappedByRemovalOfAnotherPlayerDelegateFunction);
                }
                return;
            }
            playerJoinedOrSignedInDelegateFunctions[playerIndex].Add(playerJoinedOrSignedInDelegateFunction);
            playerJoinedWithoutBeingSignedInDelegateFunctions[playerIndex].Add(playerJoinedWithoutBeingSignedInDelegateFunction);
            playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[playerIndex].Add(playerSwappedByRemovalOfAnotherPlayerDelegateFunction);
        }

        /// <summary>
        /// Starts an asynchronous profile load with the gamer as state. The picture, score and
        /// callbacks are all handled when getProfileCompleted runs.
        /// </summary>
        private void gamerSignedIn(object sender, SignedInEventArgs e)
        {
            e.Gamer.BeginGetProfile(new AsyncCallback(getProfileCompleted), e.Gamer);
        }

        /// <summary>
        /// Stores the loaded picture and score under the gamer's controller index, then marks the
        /// gamer for the sign-in callbacks in the next Update. These are marked whether or not the
        /// load succeeded.
        /// </summary>
        private void getProfileCompleted(IAsyncResult result)
        {
            SignedInGamer gamer = (SignedInGamer)result.AsyncState;
            try
            {
                GamerProfile gamerProfile = gamer.EndGetProfile(result);

                // The stream is disposed once the texture has been created from it on the game's
                // graphics device.
                using (System.IO.Stream pictureStream = gamerProfile.GetGamerPicture())
                    gamerPictures[playerIndexToInt(gamer.PlayerIndex)] = Texture2D.FromStream(game.GraphicsDevice, pictureStream);
                gamerScores[playerIndexToInt(gamer.PlayerIndex)] = gamerProfile.GamerScore;
            }
            catch
            {
                // Any failure, in the profile, the picture or the texture, leaves the controller
                // with no picture and a score of -1, so the lookups fall back to the silhouette.
                gamerPictures[playerIndexToInt(gamer.PlayerIndex)] = null;
                gamerScores[playerIndexToInt(gamer.PlayerIndex)] = -1;
            }

            // Set after the picture and score are stored, so callbacks run by Update can already
            // read them.
            signInDelegatesGamer = gamer;
            callSignInDelegates = true;
        }

        /// <summary>
        /// Clears the controller's picture and score. If that controller is in a slot, the slot
        /// keeps it and the slot's joined-without-sign-in callbacks run with the slot index; a
        /// controller not in a slot triggers nothing.
        /// </summary>
        private void gamerSignedOut(object sender, SignedOutEventArgs e)
        {
            gamerPictures[playerIndexToInt(e.Gamer.PlayerIndex)] = null;
            gamerScores[playerIndexToInt(e.Gamer.PlayerIndex)] = -1;

            // A controller appears in at most one slot when it joins through
            // detectControllerJoiningGame, so the loop stops at the first match.
            for (int i = 0; i < 4; ++i)
            {
                if (playerControllers[i] == playerIndexToInt(e.Gamer.PlayerIndex))
                {
                    for (int j = 0; j < playerJoinedWithoutBeingSignedInDelegateFunctions[i].Count; ++j)
                    {
                        playerJoinedWithoutBeingSignedInDelegateFunctions[i][j](i);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns "" for an empty slot. Otherwise it returns the signed-in gamer's tag, or, with
        /// nobody signed in on that controller, the fallback name chosen by controller. For
        /// example, slot 0 holding controller 2 gives the third fallback name.
        /// </summary>
        public static string getGamerTagPlayerIndex(int playerIndex)
        {
            if (playerControllers[playerIndex] == -1)
            {
                return "";
            }
            // The null check below covers a controller with no signed-in gamer.
            SignedInGamer signedInGamer = SignedInGamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])];
            if (signedInGamer == null)
            {
                // Indexed by the controller, not by the slot passed in.
                return gamerTagsForPlayersNotSignedIn[playerControllers[playerIndex]];
            }
            return signedInGamer.Gamertag;
        }

        /// <summary>
        /// Like getGamerTagPlayerIndex, but by controller index, which must be 0-3 since there is
        /// no -1 case.
        /// </summary>
        public static string getGamerTagControllerIndex(int controllerIndex)
        {
            SignedInGamer signedInGamer = SignedInGamer.SignedInGamers[intToPlayerIndex(controllerIndex)];
            if (signedInGamer == null)
            {
                return gamerTagsForPlayersNotSignedIn[controllerIndex];
            }
            return signedInGamer.Gamertag;
        }

        /// <summary>
        /// True only when the slot is filled and a gamer is signed in on its controller; the
        /// &amp;&amp; order means an empty slot never reaches intToPlayerIndex.
        /// </summary>
        public static bool playerSignedIn(int playerIndex)
        {
            return (playerControllers[playerIndex] != -1 && SignedInGamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])] != null);
        }

        /// <summary>
        /// Like playerSignedIn, but it also needs IsSignedInToLive. The null test comes before the
        /// property read, so a controller with no gamer returns false.
        /// </summary>
        public static bool playerSignedInToLive(int playerIndex)
        {
            return (playerControllers[playerIndex] != -1 && SignedInGamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])] != null && SignedInGamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])].IsSignedInToLive == true);
        }

        /// <summary>
        /// Unlike the tag and score lookups, there is no empty-slot check here: the slot must hold
        /// a controller, because its value indexes gamerPictures directly.
        /// </summary>
        public static Texture2D getGamerPicturePlayerIndex(int playerIndex)
        {
            if (gamerPictures[playerControllers[playerIndex]] != null)
            {
                return gamerPictures[playerControllers[playerIndex]];
            }
            return silhouette;
        }

        /// <summary>
        /// Returns the picture loaded for this controller, or the shared silhouette when none has
        /// loaded or the load failed.
        /// </summary>
        public static Texture2D getGamerPictureControllerIndex(int controllerIndex)
        {
            if (gamerPictures[controllerIndex] != null)
            {
                return gamerPictures[controllerIndex];
            }
            return silhouette;
        }

        /// <summary>
        /// Returns -1 for an empty slot as well as for a controller with no known score, so callers
        /// cannot tell the two apart from the result.
        /// </summary>
        public static int getGamerScorePlayerIndex(int playerIndex)
        {
            if (playerControllers[playerIndex] == -1)
            {
                return -1;
            }
            return gamerScores[playerControllers[playerIndex]];
        }

        /// <summary>
        /// Returns the stored score directly; -1 means none has loaded.
        /// </summary>
        public static int getGamerScoreControllerIndex(int controllerIndex)
        {
            return gamerScores[controllerIndex];
        }

        /// <summary>
        /// Call once per frame after polling. It returns true when a controller newly pressed Start
        /// and was placed in a slot.
        /// </summary>
        public static bool detectControllerJoiningGame()
        {
            return detectControllerJoiningGame(-1);
        }

        /// <summary>
        /// Picks at most one controller per call. Controllers are checked from 0 up, and the first
        /// one that either pressed Start this frame or is forced, and is in no slot yet, is chosen.
        /// That controller goes into the first empty slot and the slot's join callbacks run. For
        /// example, with slots {2,-1,-1,-1} and controller 0 pressing Start, slot 1 becomes 0 and
        /// the method returns true.
        /// </summary>
        private static bool detectControllerJoiningGame(int forcedController)
        {
            int controllerToAdd = -1;
            // The single-press test means holding Start does not retrigger the join on later
            // frames.
            if (stateStartController(true, 0) || forcedController == 0)
            {
                // A controller already in any slot is skipped, so pressing Start again cannot give
                // it a second slot.
                if (playerControllers[0] != 0 && playerControllers[1] != 0 && playerControllers[2] != 0 && playerControllers[3] != 0)
                {
                    controllerToAdd = 0;
                }
            }
            // The controllerToAdd == -1 guard stops a later controller from overriding an earlier
            // one in the same frame.
            if (controllerToAdd == -1 && (stateStartController(true, 1) || forcedController == 1))
            {
                if (playerControllers[0] != 1 && playerControllers[1] != 1 && playerControllers[2] != 1 && playerControllers[3] != 1)
                {
                    controllerToAdd = 1;
                }
            }
            if (controllerToAdd == -1 && (stateStartController(true, 2) || forcedController == 2))
            {
                if (playerControllers[0] != 2 && playerControllers[1] != 2 && playerControllers[2] != 2 && playerControllers[3] != 2)
                {
                    controllerToAdd = 2;
                }
            }
            if (controllerToAdd == -1 && (stateStartController(true, 3) || forcedController == 3))
            {
                if (playerControllers[0] != 3 && playerControllers[1] != 3 && playerControllers[2] != 3 && playerControllers[3] != 3)
                {
                    controllerToAdd = 3;
                }
            }
            // With all four slots filled, no empty slot is found and the method returns false.
            if (controllerToAdd != -1)
            {
                for (int i = 0; i < playerControllers.Length; ++i)
                {
                    // Taking the first -1 keeps filled slots contiguous at the front.
                    if (playerControllers[i] == -1)
                    {
                        playerControllers[i] = controllerToAdd;
                        int signInDelegatesGamer = -1;
                        // Searches the signed-in gamers for one on the joining controller; the
                        // local holds a position in that collection, not a controller.
                        for (int j = 0; j < SignedInGamer.SignedInGamers.Count; ++j)
                        {
                            if (SignedInGamer.SignedInGamers[j].PlayerIndex == intToPlayerIndex(controllerToAdd))
                            {
                                signInDelegatesGamer = j;
                                break;
                            }
                        }
                        // Exactly one of the two callback lists runs: the signed-in list gets the
                        // gamer, the other gets the slot index.
                        if (signInDelegatesGamer != -1)
                        {
                            for (int j = 0; j < playerJoinedOrSignedInDelegateFunctions[i].Count; ++j)
                            {
                                playerJoinedOrSignedInDelegateFunctions[i][j](SignedInGamer.SignedInGamers[signInDelegatesGamer]);
                            }
                        }
                        else
                        {
                            // No gamer is signed in on this controller, so the slot's handlers get
                            // only the slot number.
                            for (int j = 0; j < playerJoinedWithoutBeingSignedInDelegateFunctions[i].Count; ++j)
                            {
                                playerJoinedWithoutBeingSignedInDelegateFunctions[i][j](i);
                            }
                        }

                        // Returns right after the first empty slot is filled, so one controller
                        // takes one slot.
                        return (true);
                    }
                }
            }
            // Reached when no controller qualified this frame, or when no slot was free.
            return (false);
        }

        /// <summary>
        /// Joins a specific controller without a Start press. Start presses are still checked
        /// first, so a lower-numbered controller that pressed Start this frame is added instead.
        /// The success flag is discarded.
        /// </summary>
        public static void forceControllerToJoinGame(PlayerIndex playerIndexToJoin)
        {
            detectControllerJoiningGame(playerIndexToInt(playerIndexToJoin));
        }

        /// <summary>
        /// Empties every slot, or every slot but slot 0. No callbacks run, and pictures, scores and
        /// vibration stay as they are.
        /// </summary>
        public static void clearControllersInGame(bool exceptFirst)
        {
            // With exceptFirst, slot 0 keeps its controller; the slots after it are emptied, which
            // keeps filled slots contiguous.
            for (int i = (exceptFirst == true ? 1 : 0); i < playerControllers.Length; ++i)
            {
                if (playerControllers[i] != -1)
                {
                    playerControllers[i] = -1;
                }
            }
        }

        /// <summary>
        /// Shifts every slot after playerIndex down by one, then empties slot 3. For {0,1,2,-1},
        /// removing slot 0 gives {1,2,-1,-1}. Along the way, slot 0's swap callbacks get 1, slot
        /// 1's get 2, slot 2's get 3, and slot 2, now the first empty slot, gets its
        /// joined-without-sign-in callbacks with 2.
        /// </summary>
        public static void removePlayerFromGame(int playerIndex)
        {
            // Stops at 2 because each step reads slot i + 1; slot 3 is cleared separately below.
            for (int i = playerIndex; i < 3; ++i)
            {
                if (playerControllers[i] != -1)
                {
                    playerControllers[i] = playerControllers[i + 1];
                    // Each callback is told the slot the controller came from, so a handler can
                    // move per-player data from i + 1 to i.
                    for (int j = 0; j < playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i].Count; ++j)
                    {
                        playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i][j](i + 1);
                    }
                }
            }
            // Runs even when the loop changed nothing, such as removing slot 3 from a full table.
            playerControllers[3] = -1;
            // Only the first empty slot is notified, which after the shift is the one just freed.
            for (int i = 0; i < 4; ++i)
            {
                if (playerControllers[i] == -1)
                {
                    for (int j = 0; j < playerJoinedWithoutBeingSignedInDelegateFunctions[i].Count; ++j)
                    {
                        playerJoinedWithoutBeingSignedInDelegateFunctions[i][j](i);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Raises, never lowers, the motor strength for the slot's controller: with 0.5 set and
        /// then 0.3 requested, it stays at 0.5 until the per-frame decay brings it down. The slot
        /// must be filled because its value indexes the arrays.
        /// </summary>
        public static void setControllerVibration(int playerIndex, float amount, ControllerVibration vibration)
        {
            if (vibration == ControllerVibration.Left || vibration == ControllerVibration.Both)
            {
                // Math.Max lets several requests in one frame combine into the strongest one.
                controllerVibrationLeft[playerControllers[playerIndex]] = Math.Max(amount, controllerVibrationLeft[playerControllers[playerIndex]]);
            }
            if (vibration == ControllerVibration.Right || vibration == ControllerVibration.Both)
            {
                controllerVibrationRight[playerControllers[playerIndex]] = Math.Max(amount, controllerVibrationRight[playerControllers[playerIndex]]);
            }
        }

        /// <summary>
        /// Polls all four pads into currentGP after moving the old states to previousGP, updates
        /// the idle counter, and drives the vibration motors. Despite the name, only gamepads are
        /// read.
        /// </summary>
        public static void setKeyboardAndGamePadStates()
        {
            // While the game window is not active, both state arrays are set to the empty state.
            // Every button query then reads false. When the game becomes active again, a button
            // still held reads as a fresh single press, because previous starts empty.
            if (game.IsActive == false)
            {
                for (int c = 0; c < 4; ++c)
                {
                    previousGP[c] = emptyGamePadState;
                    currentGP[c] = emptyGamePadState;
                }
                // Motors are stopped on every inactive frame, but the stored strengths are not
                // decayed, so vibration picks up where it left off when the game becomes active
                // again.
                for (PlayerIndex pi = PlayerIndex.One; (int)pi < 4; ++pi)
                {
                    GamePad.SetVibration(pi, 0f, 0f);
                }
                ++framesSinceLastButtonPress;
                return;
            }

            // This copy must come before the new reads; otherwise current and previous would hold
            // the same state and no single press could ever be seen.
            for (int c = 0; c < 4; ++c)
            {
                previousGP[c] = currentGP[c];
            }
            currentGP[0] = GamePad.GetState(PlayerIndex.One);
            currentGP[1] = GamePad.GetState(PlayerIndex.Two);
            currentGP[2] = GamePad.GetState(PlayerIndex.Three);
            currentGP[3] = GamePad.GetState(PlayerIndex.Four);
            // GamePadState equality covers buttons, sticks, triggers and connection, so small
            // stick movement also resets the counter.
            if (currentGP[0] == previousGP[0] && currentGP[1] == previousGP[1] && currentGP[2] == previousGP[2] && currentGP[3] == previousGP[3])
            {
                framesSinceLastButtonPress++;
            }
            else
            {
                framesSinceLastButtonPress = 0;
            }

            // controller runs alongside playerIndex as the 0-3 array index for the same pad.
            int controller = 0;
            for (PlayerIndex playerIndex = PlayerIndex.One; (int)playerIndex < 4; ++playerIndex)
            {
                // The motors get this frame's strength before the decay, so a request is felt at
                // its full amount for one frame. For example, 1.0 is sent as 1.0, then 0.98, and
                // so on, reaching 0 after about 50 active frames.
                GamePad.SetVibration(playerIndex, controllerVibrationLeft[controller], controllerVibrationRight[controller]);
                if (controllerVibrationLeft[controller] > 0f)
                {
                    // The clamp stops the strength from going below 0 when fewer than 0.02
                    // remains.
                    controllerVibrationLeft[controller] = Math.Max(controllerVibrationLeft[controller] - 0.02f, 0f);
                }
                if (controllerVibrationRight[controller] > 0f)
                {
                    controllerVibrationRight[controller] = Math.Max(controllerVibrationRight[controller] - 0.02f, 0f);
                }
                ++controller;
            }
        }

        /// <summary>
        /// Any of the four controllers, whether or not it is in a slot.
        /// </summary>
        public static bool stateA(bool singlePress)
        {
            return stateA(singlePress, -1);
        }

        /// <summary>
        /// A held query when singlePress is false. When it is true, the button must be down now and
        /// up in the previous poll, so holding A reports true for one frame only. A playerIndex of
        /// -1 checks all four controllers; any other value must be a filled slot, whose controller
        /// is read.
        /// </summary>
        public static bool stateA(bool singlePress, int playerIndex)
        {
            // The -1 branch scans the raw controllers, so a pad that has not joined can still
            // trigger it.
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.A))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.A) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // playerControllers[playerIndex] must not be -1, since it is used as an array
                // index.
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.A) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.A) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same press rules as stateA, but controllerIndex names the pad directly, with -1 meaning
        /// any pad.
        /// </summary>
        public static bool stateAController(bool singlePress, int controllerIndex)
        {
            // True as soon as any pad meets the condition; later pads are not checked.
            if (controllerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.A))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.A) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[controllerIndex].IsButtonDown(Buttons.A) && (singlePress == false || previousGP[controllerIndex].IsButtonDown(Buttons.A) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as stateA(singlePress), for B on any controller.
        /// </summary>
        public static bool stateB(bool singlePress)
        {
            return stateB(singlePress, -1);
        }

        /// <summary>
        /// B counterpart of stateA: -1 means any pad, and otherwise the slot must be filled.
        /// </summary>
        public static bool stateB(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.B))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.B) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.B) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.B) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// B by physical controller, with -1 meaning any pad.
        /// </summary>
        public static bool stateBController(bool singlePress, int controllerIndex)
        {
            if (controllerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.B))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.B) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[controllerIndex].IsButtonDown(Buttons.B) && (singlePress == false || previousGP[controllerIndex].IsButtonDown(Buttons.B) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// X on any controller.
        /// </summary>
        public static bool stateX(bool singlePress)
        {
            return stateX(singlePress, -1);
        }

        /// <summary>
        /// X by player slot, with the same single-press and -1 rules as stateA.
        /// </summary>
        public static bool stateX(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.X))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.X) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.X) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.X) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// X by physical controller, with -1 meaning any pad.
        /// </summary>
        public static bool stateXController(bool singlePress, int controllerIndex)
        {
            if (controllerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.X))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.X) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[controllerIndex].IsButtonDown(Buttons.X) && (singlePress == false || previousGP[controllerIndex].IsButtonDown(Buttons.X) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Y on any controller.
        /// </summary>
        public static bool stateY(bool singlePress)
        {
            return stateY(singlePress, -1);
        }

        /// <summary>
        /// Y by player slot, with the same rules as stateA.
        /// </summary>
        public static bool stateY(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Y))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.Y) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Y) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Y) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Y by physical controller, with -1 meaning any pad.
        /// </summary>
        public static bool stateYController(bool singlePress, int controllerIndex)
        {
            if (controllerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Y))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.Y) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[controllerIndex].IsButtonDown(Buttons.Y) && (singlePress == false || previousGP[controllerIndex].IsButtonDown(Buttons.Y) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Left bumper on any controller.
        /// </summary>
        public static bool stateLeftShoulder(bool singlePress)
        {
            return stateLeftShoulder(singlePress, -1);
        }

        /// <summary>
        /// Left bumper by player slot, with -1 meaning any pad.
        /// </summary>
        public static bool stateLeftShoulder(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.LeftShoulder))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.LeftShoulder) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftShoulder) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftShoulder) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right bumper on any controller.
        /// </summary>
        public static bool stateRightShoulder(bool singlePress)
        {
            return stateRightShoulder(singlePress, -1);
        }

        /// <summary>
        /// Right bumper by player slot, with the same rules as stateA.
        /// </summary>
        public static bool stateRightShoulder(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.RightShoulder))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.RightShoulder) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightShoulder) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightShoulder) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Trigger counterpart of the button scans: a pad counts when its left trigger is at or
        /// above 0.5. In single-press mode it must also have been below 0.5 in the previous poll.
        /// For example, 0.3 then 0.6 reports true on that frame, and 0.6 again on the next frame
        /// does not.
        /// </summary>
        public static bool stateLeftTrigger(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountLeftTriggerController(i) >= leftTriggerCutOffPoint)
                {
                    // continue, rather than return false, so the other pads are still checked when
                    // this one was already held.
                    if (singlePress == true && amountLeftTriggerController(i, true) >= leftTriggerCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// There is no -1 case here: playerIndex must be a filled slot, because both reads go
        /// through playerControllers.
        /// </summary>
        public static bool stateLeftTrigger(bool singlePress, int playerIndex)
        {
            if (amountLeftTrigger(playerIndex) >= leftTriggerCutOffPoint)
            {
                // The trigger was already past the threshold in the previous poll, so this is not
                // a new press.
                if (singlePress == true && amountLeftTriggerPlayer(playerIndex, true) >= leftTriggerCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Right trigger on any controller, using the same 0.5 threshold and edge test as
        /// stateLeftTrigger.
        /// </summary>
        public static bool stateRightTrigger(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountRightTriggerController(i) >= rightTriggerCutOffPoint)
                {
                    if (singlePress == true && amountRightTriggerController(i, true) >= rightTriggerCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right trigger for one filled slot; -1 is not accepted.
        /// </summary>
        public static bool stateRightTrigger(bool singlePress, int playerIndex)
        {
            if (amountRightTrigger(playerIndex) >= rightTriggerCutOffPoint)
            {
                if (singlePress == true && amountRightTriggerPlayer(playerIndex, true) >= rightTriggerCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start on any controller.
        /// </summary>
        public static bool stateStart(bool singlePress)
        {
            return stateStart(singlePress, -1);
        }

        /// <summary>
        /// Start by player slot, with -1 meaning any pad.
        /// </summary>
        public static bool stateStart(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Start))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.Start) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Start) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Start) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Used by detectControllerJoiningGame. There is no -1 case, so controllerIndex must be
        /// 0-3.
        /// </summary>
        public static bool stateStartController(bool singlePress, int controllerIndex)
        {
            if (currentGP[controllerIndex].IsButtonDown(Buttons.Start) && (singlePress == false || previousGP[controllerIndex].IsButtonDown(Buttons.Start) == false))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Back on any controller.
        /// </summary>
        public static bool stateBack(bool singlePress)
        {
            return stateBack(singlePress, -1);
        }

        /// <summary>
        /// Back by player slot, with the same rules as stateA.
        /// </summary>
        public static bool stateBack(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Back))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.Back) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Back) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Back) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// D-pad up on any controller.
        /// </summary>
        public static bool stateDPadUp(bool singlePress)
        {
            return stateDPadUp(singlePress, -1);
        }

        /// <summary>
        /// D-pad up by player slot. Each d-pad direction is a separate button, so up and left can
        /// both read true at once.
        /// </summary>
        public static bool stateDPadUp(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadUp))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.DPadUp) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadUp) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadUp) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// D-pad down on any controller.
        /// </summary>
        public static bool stateDPadDown(bool singlePress)
        {
            return stateDPadDown(singlePress, -1);
        }

        public static bool stateDPadDown(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadDown))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.DPadDown) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadDown) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadDown) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// D-pad left on any controller.
        /// </summary>
        public static bool stateDPadLeft(bool singlePress)
        {
            return stateDPadLeft(singlePress, -1);
        }

        public static bool stateDPadLeft(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadLeft))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.DPadLeft) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadLeft) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadLeft) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// D-pad right on any controller.
        /// </summary>
        public static bool stateDPadRight(bool singlePress)
        {
            return stateDPadRight(singlePress, -1);
        }

        public static bool stateDPadRight(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadRight))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.DPadRight) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadRight) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadRight) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Treats the left stick's Y axis as an up button: a pad counts at 0.65 or more. In
        /// single-press mode the stick must have been below 0.65 in the previous poll, so the stick
        /// has to drop back under the threshold before it can fire again.
        /// </summary>
        public static bool stateLeftThumbstickUp(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountLeftThumbstickYController(i) >= leftThumbstickCutOffPoint)
                {
                    // Already past the threshold in the previous poll, so the scan moves on to the
                    // next pad.
                    if (singlePress == true && amountLeftThumbstickYController(i, true) >= leftThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Per-slot version with no -1 case; the slot must be filled.
        /// </summary>
        public static bool stateLeftThumbstickUp(bool singlePress, int playerIndex)
        {
            if (amountLeftThumbstickYPlayer(playerIndex, false) >= leftThumbstickCutOffPoint)
            {
                if (singlePress == true && amountLeftThumbstickYPlayer(playerIndex, true) >= leftThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Down is the mirror image of up: Y at or below -0.65.
        /// </summary>
        public static bool stateLeftThumbstickDown(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountLeftThumbstickYController(i) <= -leftThumbstickCutOffPoint)
                {
                    if (singlePress == true && amountLeftThumbstickYController(i, true) <= -leftThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Down for one filled slot, using the same -0.65 edge test.
        /// </summary>
        public static bool stateLeftThumbstickDown(bool singlePress, int playerIndex)
        {
            if (amountLeftThumbstickYPlayer(playerIndex, false) <= -leftThumbstickCutOffPoint)
            {
                if (singlePress == true && amountLeftThumbstickYPlayer(playerIndex, true) <= -leftThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Left uses the X axis at or below -0.65.
        /// </summary>
        public static bool stateLeftThumbstickLeft(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountLeftThumbstickXController(i) <= -leftThumbstickCutOffPoint)
                {
                    if (singlePress == true && amountLeftThumbstickXController(i, true) <= -leftThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Left for one filled slot.
        /// </summary>
        public static bool stateLeftThumbstickLeft(bool singlePress, int playerIndex)
        {
            if (amountLeftThumbstickXPlayer(playerIndex, false) <= -leftThumbstickCutOffPoint)
            {
                if (singlePress == true && amountLeftThumbstickXPlayer(playerIndex, true) <= -leftThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Right uses the X axis at or above 0.65.
        /// </summary>
        public static bool stateLeftThumbstickRight(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountLeftThumbstickXController(i) >= leftThumbstickCutOffPoint)
                {
                    if (singlePress == true && amountLeftThumbstickXController(i, true) >= leftThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right for one filled slot.
        /// </summary>
        public static bool stateLeftThumbstickRight(bool singlePress, int playerIndex)
        {
            if (amountLeftThumbstickXPlayer(playerIndex, false) >= leftThumbstickCutOffPoint)
            {
                if (singlePress == true && amountLeftThumbstickXPlayer(playerIndex, true) >= leftThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pressing the left stick in as a button, on any controller, as opposed to tilting it.
        /// </summary>
        public static bool stateLeftThumbstick(bool singlePress)
        {
            return stateLeftThumbstick(singlePress, -1);
        }

        /// <summary>
        /// Left stick click by player slot, with -1 meaning any pad, as in stateA.
        /// </summary>
        public static bool stateLeftThumbstick(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.LeftStick))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.LeftStick) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftStick) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftStick) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for d-pad or stick. With singlePress, each source has its own edge test, so a d-pad
        /// press while the stick is already held still counts. The stick half reads
        /// playerControllers[playerIndex] directly, so pass a filled slot.
        /// </summary>
        public static bool movingUp(bool singlePress, int playerIndex)
        {
            return (stateDPadUp(singlePress, playerIndex) || stateLeftThumbstickUp(singlePress, playerIndex));
        }

        /// <summary>
        /// Downward counterpart of movingUp, with the same slot requirement.
        /// </summary>
        public static bool movingDown(bool singlePress, int playerIndex)
        {
            return (stateDPadDown(singlePress, playerIndex) || stateLeftThumbstickDown(singlePress, playerIndex));
        }

        /// <summary>
        /// Leftward counterpart of movingUp.
        /// </summary>
        public static bool movingLeft(bool singlePress, int playerIndex)
        {
            return (stateDPadLeft(singlePress, playerIndex) || stateLeftThumbstickLeft(singlePress, playerIndex));
        }

        /// <summary>
        /// Rightward counterpart of movingUp.
        /// </summary>
        public static bool movingRight(bool singlePress, int playerIndex)
        {
            return (stateDPadRight(singlePress, playerIndex) || stateLeftThumbstickRight(singlePress, playerIndex));
        }

        /// <summary>
        /// Right-stick up on any pad, using the 0.65 threshold and the same single-press rule as
        /// the left stick.
        /// </summary>
        public static bool stateRightThumbstickUp(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountRightThumbstickYController(i) >= rightThumbstickCutOffPoint)
                {
                    if (singlePress == true && amountRightThumbstickYController(i, true) >= rightThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right-stick up for one filled slot; no -1 case.
        /// </summary>
        public static bool stateRightThumbstickUp(bool singlePress, int playerIndex)
        {
            if (amountRightThumbstickY(playerIndex) >= rightThumbstickCutOffPoint)
            {
                if (singlePress == true && amountRightThumbstickY(playerIndex, true) >= rightThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Right-stick down on any pad, at -0.65 or below.
        /// </summary>
        public static bool stateRightThumbstickDown(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountRightThumbstickYController(i) <= -rightThumbstickCutOffPoint)
                {
                    if (singlePress == true && amountRightThumbstickYController(i, true) <= -rightThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right-stick down for one filled slot.
        /// </summary>
        public static bool stateRightThumbstickDown(bool singlePress, int playerIndex)
        {
            if (amountRightThumbstickY(playerIndex) <= -rightThumbstickCutOffPoint)
            {
                if (singlePress == true && amountRightThumbstickY(playerIndex, true) <= -rightThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Right-stick left on any pad.
        /// </summary>
        public static bool stateRightThumbstickLeft(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountRightThumbstickXController(i) <= -rightThumbstickCutOffPoint)
                {
                    if (singlePress == true && amountRightThumbstickXController(i, true) <= -rightThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right-stick left for one filled slot.
        /// </summary>
        public static bool stateRightThumbstickLeft(bool singlePress, int playerIndex)
        {
            if (amountRightThumbstickX(playerIndex) <= -rightThumbstickCutOffPoint)
            {
                if (singlePress == true && amountRightThumbstickXPlayer(playerIndex, true) <= -rightThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Right-stick right on any pad.
        /// </summary>
        public static bool stateRightThumbstickRight(bool singlePress)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (amountRightThumbstickXController(i) >= rightThumbstickCutOffPoint)
                {
                    if (singlePress == true && amountRightThumbstickXController(i, true) >= rightThumbstickCutOffPoint)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Right-stick right for one filled slot.
        /// </summary>
        public static bool stateRightThumbstickRight(bool singlePress, int playerIndex)
        {
            if (amountRightThumbstickX(playerIndex) >= rightThumbstickCutOffPoint)
            {
                if (singlePress == true && amountRightThumbstickXPlayer(playerIndex, true) >= rightThumbstickCutOffPoint)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Right stick click on any controller.
        /// </summary>
        public static bool stateRightThumbstick(bool singlePress)
        {
            return stateRightThumbstick(singlePress, -1);
        }

        /// <summary>
        /// Right stick click by player slot, with -1 meaning any pad.
        /// </summary>
        public static bool stateRightThumbstick(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (currentGP[i].IsButtonDown(Buttons.RightStick))
                    {
                        if (singlePress == false || previousGP[i].IsButtonDown(Buttons.RightStick) == false)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                if (currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightStick) && (singlePress == false || previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightStick) == false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// By default a held d-pad overrides the stick with a full -1 or 1, and left wins if both
        /// left and right are down. Pass false for the raw stick X in -1..1. The slot must be
        /// filled, because the stick read does not handle -1.
        /// </summary>
        public static float amountLeftThumbstickX(int playerIndex, bool includeDPad = true)
        {
            if (includeDPad == true)
            {
                // Held state (false), not single press, so the override lasts as long as the d-pad
                // is down.
                if (stateDPadLeft(false, playerIndex))
                {
                    return -1;
                }
                else if (stateDPadRight(false, playerIndex))
                {
                    return 1;
                }
            }

            // Reached when the d-pad is ignored or neither horizontal direction is down.
            return amountLeftThumbstickXPlayer(playerIndex, false);
        }

        /// <summary>
        /// previous picks last poll's value, which the single-press stick tests compare against.
        /// </summary>
        private static float amountLeftThumbstickXPlayer(int playerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Left.X;
            }
            return currentGP[playerControllers[playerIndex]].ThumbSticks.Left.X;
        }

        /// <summary>
        /// Current frame, by physical controller.
        /// </summary>
        private static float amountLeftThumbstickXController(int controllerIndex)
        {
            return amountLeftThumbstickXController(controllerIndex, false);
        }

        /// <summary>
        /// Raw controller-indexed read used by the any-pad scans, which do not go through slots.
        /// </summary>
        private static float amountLeftThumbstickXController(int controllerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[controllerIndex].ThumbSticks.Left.X;
            }
            return currentGP[controllerIndex].ThumbSticks.Left.X;
        }

        /// <summary>
        /// Vertical counterpart of amountLeftThumbstickX: d-pad up gives 1 and down gives -1, with
        /// up winning if both are down.
        /// </summary>
        public static float amountLeftThumbstickY(int playerIndex, bool includeDPad = true)
        {
            if (includeDPad == true)
            {
                if (stateDPadUp(false, playerIndex))
                {
                    return 1;
                }
                else if (stateDPadDown(false, playerIndex))
                {
                    return -1;
                }
            }

            return amountLeftThumbstickYPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-mapped Y read; previous selects last poll.
        /// </summary>
        private static float amountLeftThumbstickYPlayer(int playerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Left.Y;
            }
            return currentGP[playerControllers[playerIndex]].ThumbSticks.Left.Y;
        }

        /// <summary>
        /// Current frame by controller.
        /// </summary>
        private static float amountLeftThumbstickYController(int controllerIndex)
        {
            return amountLeftThumbstickYController(controllerIndex, false);
        }

        /// <summary>
        /// Controller-indexed Y read for the any-pad scans.
        /// </summary>
        private static float amountLeftThumbstickYController(int controllerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[controllerIndex].ThumbSticks.Left.Y;
            }
            return currentGP[controllerIndex].ThumbSticks.Left.Y;
        }

        /// <summary>
        /// Raw right-stick X for a filled slot; there is no d-pad blending on the right stick.
        /// </summary>
        public static float amountRightThumbstickX(int playerIndex)
        {
            return amountRightThumbstickXPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-mapped right X; previous selects last poll.
        /// </summary>
        private static float amountRightThumbstickXPlayer(int playerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Right.X;
            }
            return currentGP[playerControllers[playerIndex]].ThumbSticks.Right.X;
        }

        /// <summary>
        /// Current frame by controller.
        /// </summary>
        private static float amountRightThumbstickXController(int controllerIndex)
        {
            return amountRightThumbstickXController(controllerIndex, false);
        }

        private static float amountRightThumbstickXController(int controllerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[controllerIndex].ThumbSticks.Right.X;
            }
            return currentGP[controllerIndex].ThumbSticks.Right.X;
        }

        /// <summary>
        /// Raw right-stick Y for a filled slot.
        /// </summary>
        public static float amountRightThumbstickY(int playerIndex)
        {
            return amountRightThumbstickY(playerIndex, false);
        }

        /// <summary>
        /// Private overload with the previous flag, used by the right-stick single-press tests.
        /// </summary>
        private static float amountRightThumbstickY(int playerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Right.Y;
            }
            return currentGP[playerControllers[playerIndex]].ThumbSticks.Right.Y;
        }

        /// <summary>
        /// Current frame by controller.
        /// </summary>
        private static float amountRightThumbstickYController(int controllerIndex)
        {
            return amountRightThumbstickYController(controllerIndex, false);
        }

        private static float amountRightThumbstickYController(int controllerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[controllerIndex].ThumbSticks.Right.Y;
            }
            return currentGP[controllerIndex].ThumbSticks.Right.Y;
        }

        /// <summary>
        /// Current left-trigger travel, 0..1, for a filled slot.
        /// </summary>
        public static float amountLeftTrigger(int playerIndex)
        {
            return amountLeftTriggerPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-mapped left trigger; previous selects last poll.
        /// </summary>
        private static float amountLeftTriggerPlayer(int playerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[playerControllers[playerIndex]].Triggers.Left;
            }
            return currentGP[playerControllers[playerIndex]].Triggers.Left;
        }

        /// <summary>
        /// Current frame by controller.
        /// </summary>
        private static float amountLeftTriggerController(int controllerIndex)
        {
            return amountLeftTriggerController(controllerIndex, false);
        }

        private static float amountLeftTriggerController(int controllerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[controllerIndex].Triggers.Left;
            }
            return currentGP[controllerIndex].Triggers.Left;
        }

        /// <summary>
        /// Current right-trigger travel for a filled slot.
        /// </summary>
        public static float amountRightTrigger(int playerIndex)
        {
            return amountRightTriggerPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-mapped right trigger; previous selects last poll.
        /// </summary>
        private static float amountRightTriggerPlayer(int playerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[playerControllers[playerIndex]].Triggers.Right;
            }
            return currentGP[playerControllers[playerIndex]].Triggers.Right;
        }

        /// <summary>
        /// Current frame by controller.
        /// </summary>
        private static float amountRightTriggerController(int controllerIndex)
        {
            return amountRightTriggerController(controllerIndex, false);
        }

        private static float amountRightTriggerController(int controllerIndex, bool previous)
        {
            if (previous == true)
            {
                return previousGP[controllerIndex].Triggers.Right;
            }
            return currentGP[controllerIndex].Triggers.Right;
        }

        /// <summary>
        /// Returns radians with 0 meaning up and positive values turning left: up 0, left π/2,
        /// right -π/2, down ±π. The stick is used once either axis exceeds 0.2. Otherwise, if
        /// allowed, the d-pad gives the same angles in 45-degree steps. A stick inside the 0.2 zone
        /// with no usable d-pad returns 0, the same as up.
        /// </summary>
        public static float leftThumbstickAngle(int playerIndex, bool includeDPad)
        {
            // The raw stick is read with the d-pad excluded, so the d-pad does not decide whether
            // the stick is past the dead zone.
            if (Math.Abs(amountLeftThumbstickX(playerIndex, false)) > 0.2f || Math.Abs(amountLeftThumbstickY(playerIndex, false)) > 0.2f)
            {
                // atan2(x, y) with the minus sign: (1, 0) gives -π/2 and (0, -1) gives -π,
                // matching the d-pad values below apart from down's sign.
                return (float)-Math.Atan2(amountLeftThumbstickX(playerIndex, false), amountLeftThumbstickY(playerIndex, false));
            }
            else if (includeDPad == true)
            {
                // Held states, read once so each combination is tested on the same values.
                bool stateUp = stateDPadUp(false, playerIndex);
                bool stateRight = stateDPadRight(false, playerIndex);
                bool stateDown = stateDPadDown(false, playerIndex);
                bool stateLeft = stateDPadLeft(false, playerIndex);
                // Up with neither left nor right falls through to the final return 0, which is the
                // angle for up. Up is tested before down, so holding both reads as up.
                if (stateUp)
                {
                    if (stateLeft)
                    {
                        return (float)(Math.PI * 0.25);
                    }
                    else if (stateRight)
                    {
                        return (float)(Math.PI * -0.25);
                    }
                }
                else if (stateDown)
                {
                    if (stateLeft)
                    {
                        return (float)(Math.PI * 0.75);
                    }
                    else if (stateRight)
                    {
                        return (float)(Math.PI * -0.75);
                    }
                    else
                    {
                        // Down alone gives +π, where the stick gives -π for straight down; both
                        // mean the same direction.
                        return (float)Math.PI;
                    }
                }
                else
                {
                    // Neither up nor down: left wins if both left and right are down, and nothing
                    // held returns 0.
                    if (stateLeft)
                    {
                        return (float)(Math.PI * 0.5);
                    }
                    else if (stateRight)
                    {
                        return (float)(Math.PI * -0.5);
                    }
                }
            }
            // Covers no input, a centred stick with the d-pad excluded, and d-pad up alone.
            return 0;
        }

        /// <summary>
        /// Same angle convention as leftThumbstickAngle, but with no dead zone and no d-pad: a
        /// centred stick gives atan2(0, 0), which is 0, and small drift can turn into any angle.
        /// </summary>
        public static float rightThumbstickAngle(int playerIndex)
        {
            return (float)-Math.Atan2(amountRightThumbstickX(playerIndex), amountRightThumbstickY(playerIndex));
        }

        /// <summary>
        /// True whenever the game is inactive, because the states are blanked then and the empty
        /// state reads as not connected. Pausing for a disconnect should only happen while active.
        /// The slot must be filled.
        /// </summary>
        public static bool controllerConnected(int playerIndex)
        {
            return (game.IsActive == false || currentGP[playerControllers[playerIndex]].IsConnected);
        }

        /// <summary>
        /// Sets only the mode; int.MinValue tells the overload to leave the presence value alone.
        /// </summary>
        public static void setPresence(GamerPresenceMode gamerPresenceMode)
        {
            setPresence(gamerPresenceMode, int.MinValue);
        }

        /// <summary>
        /// Applies to every signed-in gamer, including ones whose controllers are not in a slot.
        /// </summary>
        public static void setPresence(GamerPresenceMode gamerPresenceMode, int gamerPresenceValue)
        {
            foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
            {
                signedInGamer.Presence.PresenceMode = gamerPresenceMode;
                // int.MinValue is reserved as "no value", so it cannot itself be set as a presence
                // value.
                if (gamerPresenceValue != int.MinValue)
                {
                    signedInGamer.Presence.PresenceValue = gamerPresenceValue;
                }
            }
        }

        /// <summary>
        /// Counts filled slots from the front until the first empty one, relying on slots being
        /// contiguous. For example, {1, 3, -1, -1} gives 2.
        /// </summary>
        public static int activePlayers()
        {
            int activePlayers = 0;
            // The break means a filled slot after an empty one is not counted.
            for (int i = 0; i < playerControllers.Length; ++i)
            {
                if (playerControllers[i] == -1)
                {
                    break;
                }
                ++activePlayers;
            }
            return activePlayers;
        }

        /// <summary>
        /// Null for an empty slot. Otherwise it is the indexer's result for the slot's controller,
        /// which the other lookups here treat as possibly null when nobody is signed in there.
        /// </summary>
        public static SignedInGamer signedInGamer(int playerIndex)
        {
            if (playerControllers[playerIndex] != -1)
            {
                return SignedInGamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])];
            }
            return null;
        }

        /// <summary>
        /// Opens the on-screen keyboard for the slot's controller and returns at once; the text
        /// arrives later through the callback, from endKeyboardInput. The slot must be filled, or
        /// intToPlayerIndex throws before the keyboard opens.
        /// </summary>
        public static void getKeyboardInput(int playerIndex, string title, string description, string defaultText, KeyboardInputDelegateFunction keyboardInputDelegateFunction)
        {
            keyboardDefaultText = defaultText;
            Input.keyboardInputDelegateFunction = keyboardInputDelegateFunction;
            // No state object is passed; the callback and default text are read from the static
            // fields set above.
            Guide.BeginShowKeyboardInput(intToPlayerIndex(playerControllers[playerIndex]), title, description, defaultText, endKeyboardInput, null);
        }

        /// <summary>
        /// Completion callback for the keyboard guide; it hands the typed text, or the stored
        /// default, to the stored callback.
        /// </summary>
        private static void endKeyboardInput(IAsyncResult result)
        {
            try
            {
                // If the keyboard is cancelled (the result is null) or fails, the caller gets the
                // default text, so the callback is always invoked exactly once per request.
                keyboardInputDelegateFunction(Guide.EndShowKeyboardInput(result) ?? keyboardDefaultText);
            }
            catch
            {
                // The same default is used when ending the request throws.
                keyboardInputDelegateFunction(keyboardDefaultText);
            }
        }

        /// <summary>
        /// Opens the marketplace for the slot's controller. Any exception shows a message through
        /// Message.setMessagePlayer with the given title and text, and an "OK" label among its
        /// arguments. An empty slot also ends up in the catch, since intToPlayerIndex(-1) throws
        /// inside the try.
        /// </summary>
        public static void purchaseGamePlayer(int playerIndex, string failMessageTitle, string failMessageText)
        {
            try
            {
                Guide.ShowMarketplace(intToPlayerIndex(playerControllers[playerIndex]));
            }
            catch
            {
                // The failure message is shown for the player slot.
                Message.setMessagePlayer(failMessageTitle, failMessageText, "OK", "", playerIndex, true, true, null, null);
            }
        }

        /// <summary>
        /// Controller-indexed version of purchaseGamePlayer; an index outside 0-3 throws inside the
        /// try and shows the message.
        /// </summary>
        public static void purchaseGameController(int controllerIndex, string failMessageTitle, string failMessageText)
        {
            try
            {
                Guide.ShowMarketplace(intToPlayerIndex(controllerIndex));
            }
            catch
            {
                // On failure, the message goes to the controller through
                // Message.setMessageController.
                Message.setMessageController(failMessageTitle, failMessageText, "OK", "", controllerIndex, true, true, null, null);
            }
        }
    }
}
