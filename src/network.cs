/*
 * Wraps an XNA NetworkSession in a game-wide component that hosts, searches for and joins
 * sessions, including joins started by accepting an invite, and routes incoming packets to
 * handlers registered by message index. Each Begin call stores its callbacks and options in static
 * fields before it starts. The matching async callback then does one of two things: it disposes
 * the result if endNetworkSession set a cancel flag in the meantime, or it stores the session,
 * hooks GamerJoined and GamerLeft and fires the stored succeed or fail event. While the game is
 * not loading content, Update advances the session and drains received packets each frame; an
 * accepted invite waits in needToJoinGame until loading ends. Profiles, pictures and avatars are
 * fetched asynchronously as gamers join. fixNetworkState copies tags, pictures, scores and sender
 * positions into fixed arrays, so callers can keep using stable positions after gamers leave.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Collections.Generic;

namespace MinigameMarathon
{
    /// <summary>
    /// The framework calls Update and Draw each frame because this is a DrawableGameComponent, but
    /// all state lives in static fields. The static methods therefore work without an instance, and
    /// each constructor call overwrites the same shared state.
    /// </summary>
    public class Network : DrawableGameComponent
    {
        #region Delegates
        /// <summary>
        /// Raised from networkSession_GamerJoined for each gamer that joins, local or remote;
        /// isLocal comes from the gamer itself.
        /// </summary>
        public delegate void GamerJoinEvent(NetworkGamer gamer, bool isLocal);
        /// <summary>
        /// previousGamerPosition is the gamer's AllGamers position as recorded at the start of the
        /// last active Update, or -1 if its Id was not in that record.
        /// </summary>
        public delegate void GamerLeaveEvent(NetworkGamer gamer, bool isLocal, int previousGamerPosition);
        /// <summary>
        /// The reader is positioned just after the leading message-index byte. senderIndex is
        /// either the sender's live AllGamers position or its fixed position, depending on how the
        /// handler was registered.
        /// </summary>
        public delegate void ReadData(PacketReader packetReader, int senderIndex);
        /// <summary>
        /// Called from Update after the current session has been ended and just before an invite
        /// join starts.
        /// </summary>
        public delegate void PrepareForNetworkInvite();
        public delegate void FailOrSucceedEvent();
        #endregion

        #region Network States
        /// <summary>
        /// Names the async operation in flight; each completion callback, on success or failure,
        /// sets it back to Idle.
        /// </summary>
        public enum NetworkState
        {
            Idle,
            Hosting,
            Searching,
            Joining,
            /// <summary>
            /// Set only for joins started from an accepted invite; it shares
            /// networkJoiningCancelled with Joining.
            /// </summary>
            JoiningFromInvite
        }
        #endregion

        #region Fields
        /// <summary>
        /// Null whenever no session exists. Queries check networkSessionActive first, which also
        /// treats an Ended session as inactive.
        /// </summary>
        public static NetworkSession networkSession = null;

        public static NetworkState networkState = NetworkState.Idle;

        private static Game game;

        /// <summary>
        /// Result of the last findGames, read by callers in their succeed event; endNetworkSession
        /// disposes it and sets it to null.
        /// </summary>
        public static AvailableNetworkSessionCollection availableNetworkSessionCollection;

        /// <summary>
        /// The one shared writer. Callers write a message-index byte and then the payload, then
        /// call a sendData overload. receiveData reads that first byte as the index, so it must be
        /// written first.
        /// </summary>
        public static PacketWriter packetWriter = new PacketWriter();
        /// <summary>
        /// A pool of 100 readers reused in a ring by getNextPacketReaderIndex, so each received
        /// packet gets its own reader until 100 more packets have arrived.
        /// </summary>
        public static PacketReader[] packetReaders = new PacketReader[100];

        /// <summary>
        /// Applied to every session this class creates or joins, on both host and client paths.
        /// </summary>
        private static TimeSpan simulatedLatency;
        private static float simulatedPacketLoss;
        
        /// <summary>
        /// Indexed by the first byte of each packet, giving one slot for each of the 256 possible
        /// message indices; packets whose slot is null are dropped.
        /// </summary>
        private static ReadData[] readDataDelegates = new ReadData[Byte.MaxValue + 1];
        /// <summary>
        /// When false for an index, receiveData skips packets with that index that were sent by a
        /// local gamer.
        /// </summary>
        private static bool[] readDataDelegatesReturnToSender = new bool[Byte.MaxValue + 1];

        /// <summary>
        /// All three start true, so a completion that arrives with no request pending is discarded.
        /// Each Begin method clears its own flag, and endNetworkSession sets all three again.
        /// </summary>
        private static bool networkHostingCancelled = true,
                            networkJoiningCancelled = true,
                            networkSearchingCancelled = true;

        /// <summary>
        /// The callbacks and flags below belong to whichever host or join is current. Update copies
        /// the invite versions into them before an invite join.
        /// </summary>
        private static GamerJoinEvent gamerJoinDelegate;
        private static GamerJoinEvent networkInviteGamerJoinDelegate;
        private static GamerLeaveEvent gamerLeaveDelegate;
        private static GamerLeaveEvent networkInviteGamerLeaveDelegate;
        private static FailOrSucceedEvent succeedEvent,
                                            failEvent,
                                            networkInviteSucceedEvent,
                                            networkInviteFailEvent;

        /// <summary>
        /// getProfiles decides whether joiners' profiles are fetched, and getAvatars whether their
        /// avatars are fetched once the profile arrives.
        /// </summary>
        private static bool getProfiles, networkInviteGetProfiles, getAvatars, networkInviteGetAvatars, networkInviteEnableVoice;

        /// <summary>
        /// Parallel lists filled in getProfileCompleted, which adds a picture and a profile
        /// together so one index matches both. Each picture's Tag holds its gamer's Id, and lookups
        /// use that Id to find the entry.
        /// </summary>
        private static List<GamerProfile> gamerProfiles = new List<GamerProfile>();
        private static List<Texture2D> gamerPictures = new List<Texture2D>();
        /// <summary>
        /// Position of LocalGamers[0] within AllGamers, recomputed by setNetworkGamerIndex after
        /// each join or leave; -1 when not found.
        /// </summary>
        private static int networkGamerIndex = -1;
        private static int fixedNetworkGamerIndex = -1;

        /// <summary>
        /// Snapshots for slots 0 to 30 taken by fixNetworkState. Slots past the gamer count get an
        /// empty tag, the silhouette and a score of -1.
        /// </summary>
        private static string[] fixedGamerTags = new string[31];
        private static Texture2D[] fixedGamerPictures = new Texture2D[31];
        private static int[] fixedGamerscores = new int[31];
        /// <summary>
        /// Indexed by the byte gamer Id; true while a profile request for that gamer is
        /// outstanding.
        /// </summary>
        private static bool[] gettingGamerProfile = new bool[Byte.MaxValue + 1];

        public static NetworkSessionType networkSessionType;

        private static bool allowJoinInProgress;

        /// <summary>
        /// Eight frames of a loading animation, shown in place of a gamer picture while its profile
        /// is being fetched.
        /// </summary>
        private static Texture2D[] smallTickerImages = new Texture2D[8];
        public static Texture2D tickerImage;

        /// <summary>
        /// Per message index: when true, the handler gets the sender's position from the last
        /// fixNetworkState call instead of its live position.
        /// </summary>
        private static bool[] readDataDelegatesReturnFixedSender = new bool[Byte.MaxValue + 1];
        /// <summary>
        /// Maps a gamer Id to that gamer's AllGamers position at the last fixNetworkState call.
        /// </summary>
        private static byte[] fixedSenderIndexValues = new byte[Byte.MaxValue + 1];
        /// <summary>
        /// Gamer Ids by fixed position, read by fixedPlayerStillConnected.
        /// </summary>
        private static byte[] fixedNetworkIDs = new byte[31];
        /// <summary>
        /// One avatar per gamer Id, filled by gotAvatarFromGamer.
        /// </summary>
        private static AvatarDescription[] avatarDescriptions = new AvatarDescription[Byte.MaxValue + 1];
        private static string[] inviteLoadingMessage;
        private static byte inviteLoadingFontSize;
        private static int inviteLoadingTextX, inviteLoadingTextY;
        private static Color inviteLoadingTextColour;
        private static int inviteLoadingTextGap;
        /// <summary>
        /// Set by the InviteAccepted handler and read in Update, so the join runs in the update
        /// pass once content loading has finished rather than inside the event.
        /// </summary>
        private static bool needToJoinGame = false;
        private static PrepareForNetworkInvite prepareForNetworkInvite;
        private static SignedInGamer gamerWhoHasAcceptedInvite;
        /// <summary>
        /// Starts at -1 so the first call to getNextPacketReaderIndex returns 0.
        /// </summary>
        private static int nextFreePacketReaderIndex = -1;

        private static bool enableVoice;
        #endregion

        #region Initialisation and Update
        /// <summary>
        /// Only this constructor handles invites. It stores the settings used when an invite is
        /// accepted, keeps the loading message as lines split by Text.splitText, and subscribes to
        /// NetworkSession.InviteAccepted.
        /// </summary>
        public Network(Game game, TimeSpan simulatedLatency, float simulatedPacketLoss, String inviteLoadingMessage, byte inviteLoadingFontSize, int inviteLoadingTextX, int inviteLoadingTextY, Color inviteLoadingTextColour, int inviteLoadingTextGap, PrepareForNetworkInvite prepareForNetworkInvite, FailOrSucceedEvent networkInviteSucceedEvent, FailOrSucceedEvent networkInviteFailEvent, GamerJoinEvent networkInviteGamerJoinDelegate, GamerLeaveEvent networkInviteGamerLeaveDelegate, bool networkInviteGetProfiles, bool networkInviteGetAvatars, bool networkInviteEnableVoice)
            : base(game)
        {
            Network.game = game;

            Network.simulatedLatency = simulatedLatency;
            Network.simulatedPacketLoss = simulatedPacketLoss;

            // The message is split once here; Draw then draws it line by line.
            Network.inviteLoadingMessage = Text.splitText(inviteLoadingMessage, inviteLoadingFontSize, 1024, 1.0f);
            Network.inviteLoadingFontSize = inviteLoadingFontSize;
            Network.inviteLoadingTextX = inviteLoadingTextX;
            Network.inviteLoadingTextY = inviteLoadingTextY;
            Network.inviteLoadingTextColour = inviteLoadingTextColour;
            Network.inviteLoadingTextGap = inviteLoadingTextGap;

            Network.prepareForNetworkInvite = prepareForNetworkInvite;

            Network.networkInviteSucceedEvent = networkInviteSucceedEvent;
            Network.networkInviteFailEvent = networkInviteFailEvent;
            Network.networkInviteGamerJoinDelegate = networkInviteGamerJoinDelegate;
            Network.networkInviteGamerLeaveDelegate = networkInviteGamerLeaveDelegate;
            Network.networkInviteGetProfiles = networkInviteGetProfiles;
            Network.networkInviteGetAvatars = networkInviteGetAvatars;
            Network.networkInviteEnableVoice = networkInviteEnableVoice;

            networkSetup();
            
            // A static event, so it fires for the whole program, whichever screen is active.
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);
        }

        /// <summary>
        /// Without invite handling: InviteAccepted is not subscribed, so needToJoinGame stays false
        /// and Draw never reaches the unset invite message.
        /// </summary>
        public Network(Game game, TimeSpan simulatedLatency, float simulatedPacketLoss)
            : base(game)
        {
            Network.game = game;

            Network.simulatedLatency = simulatedLatency;
            Network.simulatedPacketLoss = simulatedPacketLoss;

            networkSetup();
        }

        /// <summary>
        /// Creates every packet reader up front and loads the ticker textures. The content paths
        /// smallticker0 to smallticker7 must exist, one per frame slot.
        /// </summary>
        private void networkSetup()
        {
            for (int i = 0; i < packetReaders.Length; i++)
            {
                packetReaders[i] = new PacketReader();
            }

            tickerImage = game.Content.Load<Texture2D>(@"images\fixed\ticker");
            for (int i = 0; i < smallTickerImages.Length; i++)
            {
                smallTickerImages[i] = game.Content.Load<Texture2D>(@"images\fixed\smallticker" + i);
            }

            DrawOrder = 105;
        }

        /// <summary>
        /// Each index has at most one handler: a second registration for the same index throws, and
        /// this class never clears a slot. returnToSender lets packets from local gamers reach the
        /// handler; returnFixedSender passes the fixed sender position instead of the live one.
        /// </summary>
        public static void addReadDataDelegateFunction(int messageIndex, ReadData readDataDelegate, bool returnToSender, bool returnFixedSender)
        {
            if (readDataDelegates[messageIndex] != null)
                throw new Exception("BS: Read Data Delegate already assigned for message index " + messageIndex);

            readDataDelegates[messageIndex] = readDataDelegate;
            readDataDelegatesReturnToSender[messageIndex] = returnToSender;
            readDataDelegatesReturnFixedSender[messageIndex] = returnFixedSender;
        }

        public override void Update(GameTime gameTime)
        {
            // The flag is cleared first, so the join starts only once per accepted invite.
            if (needToJoinGame && Game1.gameState != Game1.GameState.LoadingContent)
            {
                needToJoinGame = false;
                // endNetworkSession also sets all cancel flags; networkJoiningCancelled is cleared
                // again below, before the new join begins.
                endNetworkSession();
                Input.clearControllersInGame(false);
                Input.forceControllerToJoinGame(gamerWhoHasAcceptedInvite.PlayerIndex);

                prepareForNetworkInvite();
                clearDownGamerDetails();
                networkState = NetworkState.JoiningFromInvite;
                networkJoiningCancelled = false;
                // BeginJoinInvited takes a list of local gamers; only the gamer who accepted is
                // included.
                List<SignedInGamer> localGamers = new List<SignedInGamer>();
                localGamers.Add(gamerWhoHasAcceptedInvite);

                // These callbacks are assigned before BeginJoinInvited starts, because
                // gameJoinedInvited reads them and the join may complete on another thread at once.
                succeedEvent = networkInviteSucceedEvent;
                failEvent = networkInviteFailEvent;
                gamerJoinDelegate = networkInviteGamerJoinDelegate;
                gamerLeaveDelegate = networkInviteGamerLeaveDelegate;
                getProfiles = networkInviteGetProfiles;
                getAvatars = networkInviteGetAvatars;
                enableVoice = networkInviteEnableVoice;
                NetworkSession.BeginJoinInvited(localGamers, gameJoinedInvited, null);
            }

            // With no active session, or while content is loading, session updates and packet
            // handling are skipped for this frame.
            if (!networkSessionActive() || Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Update(gameTime);
                return;
            }

            // Records each gamer's Id by position before networkSession.Update runs, since that
            // update can raise GamerLeft. networkSession_GamerLeft uses this record to report the
            // position the departed gamer held.
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                networkIDs[i] = networkSession.AllGamers[i].Id;
            }
            networkSession.Update();

            // Packets are read after the session update for this frame.
            receiveData();

            base.Update(gameTime);
        }
        #endregion

        #region Host, Search and Join
        /// <summary>
        /// Ends any existing session and disposes profile data, then stores the callbacks and
        /// options that gameHosted reads. maximumGamers, privateGamerSlots and the properties go
        /// straight to BeginCreate.
        /// </summary>
        public static void hostGame(NetworkSessionType networkSessionType, int maximumGamers, List<SignedInGamer> localGamers, int privateGamerSlots, NetworkSessionProperties networkSessionProperties, FailOrSucceedEvent succeedEvent, FailOrSucceedEvent failEvent, GamerJoinEvent gamerJoinDelegate, GamerLeaveEvent gamerLeaveDelegate, bool getProfiles, bool getAvatars, bool allowJoinInProgress, bool enableVoice)
        {
            Network.endNetworkSession();
            Network.clearDownGamerDetails();
            Network.getProfiles = getProfiles;

            networkState = NetworkState.Hosting;
            networkHostingCancelled = false;

            Network.succeedEvent = succeedEvent;
            Network.failEvent = failEvent;
            Network.gamerJoinDelegate = gamerJoinDelegate;
            Network.gamerLeaveDelegate = gamerLeaveDelegate;
            Network.networkSessionType = networkSessionType;
            Network.getAvatars = getAvatars;
            Network.allowJoinInProgress = allowJoinInProgress;
            Network.enableVoice = enableVoice;
            // Started once the settings above are in place, since gameHosted may run at once on
            // another thread.
            NetworkSession.BeginCreate(networkSessionType, localGamers, maximumGamers, privateGamerSlots, networkSessionProperties, gameHosted, null);
        }

        /// <summary>
        /// Completion for BeginCreate. If endNetworkSession ran while the create was pending, the
        /// new session is disposed and no event fires.
        /// </summary>
        private static void gameHosted(IAsyncResult result)
        {
            if (networkHostingCancelled)
            {
                try
                {
                    // EndCreate is still called to finish the async operation; any exception is
                    // ignored because the result is discarded anyway.
                    NetworkSession.EndCreate(result).Dispose();
                }
                catch
                {
                }
                
                return;
            }

            try
            {
                // If EndCreate throws, the state returns to Idle and failEvent fires instead.
                networkSession = NetworkSession.EndCreate(result);
            }
            catch
            {
                networkSession = null;
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }
            // Run before succeedEvent, so getNetworkGamerIndex is valid inside the caller's
            // handler.
            setNetworkGamerIndex();

            // Only the host path sets AllowJoinInProgress and AllowHostMigration; the join paths
            // set just the simulated latency and loss.
            networkSession.AllowJoinInProgress = allowJoinInProgress;
            networkSession.AllowHostMigration = true;
            networkSession.SimulatedLatency = simulatedLatency;
            networkSession.SimulatedPacketLoss = simulatedPacketLoss;
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);

            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }

        /// <summary>
        /// Ignored once the session is gone. Otherwise it refreshes the local position, voice
        /// settings, loading flag and ready state before notifying the caller and requesting the
        /// profile.
        /// </summary>
        private static void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!networkSessionActive())
                return;

            setNetworkGamerIndex();

            // Applies enableVoice from every local gamer to every remote gamer, repeated for all
            // pairs on each join so the new remote gamer is covered.
            for (int i = 0; i < networkSession.RemoteGamers.Count; i++)
            {
                for (int j = 0; j < networkSession.LocalGamers.Count; j++)
                {
                    networkSession.LocalGamers[j].EnableSendVoice(networkSession.RemoteGamers[i], enableVoice);
                }
            }

            // Marks the profile as loading so getGamerPicture shows the animated ticker until
            // getProfileCompleted clears it; nothing is loading when getProfiles is off.
            gettingGamerProfile[e.Gamer.Id] = getProfiles;

            // In the lobby, the host clears every ready flag whenever membership changes, so each
            // player must mark ready again before everyoneReady returns true.
            if (networkSession.SessionState == NetworkSessionState.Lobby && networkSession.IsHost)
            {
                networkSession.ResetReady();
            }

            if (gamerJoinDelegate != null)
                gamerJoinDelegate(e.Gamer, e.Gamer.IsLocal);

            // The gamer is passed as the async state so getProfileCompleted knows whose profile
            // arrived.
            if (getProfiles)
                e.Gamer.BeginGetProfile(getProfileCompleted, e.Gamer);
        }

        private static void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (!networkSessionActive())
                return;

            setNetworkGamerIndex();

            if (networkSession.SessionState == NetworkSessionState.Lobby && networkSession.IsHost)
            {
                networkSession.ResetReady();
            }

            if (gamerLeaveDelegate != null)
            {
                // The departed gamer is no longer in AllGamers, so its old position comes from the
                // Id record taken in Update. Example: recorded Ids 3, 7, 12 and gamer 7 leaves, so
                // position 1 is reported.
                int previousGamerPosition = -1;
                for (int i = 0; i < networkIDs.Length; i++)
                {
                    if (networkIDs[i] == e.Gamer.Id)
                    {
                        previousGamerPosition = i;
                        break;
                    }
                }

                gamerLeaveDelegate(e.Gamer, e.Gamer.IsLocal, previousGamerPosition);
            }
        }

        /// <summary>
        /// Ignored once the session is gone. Otherwise it decodes the profile picture into a
        /// texture tagged with the gamer's Id, stores picture and profile at matching indices, then
        /// requests the avatar if enabled. Errors are swallowed, so lookups fall back to the
        /// silhouette. After the session check the loading flag is cleared in either case, which
        /// stops the ticker.
        /// </summary>
        private static void getProfileCompleted(IAsyncResult result)
        {
            if (!networkSessionActive())
                return;

            NetworkGamer gamer = (NetworkGamer)result.AsyncState;

            // Finds the gamer's current position, which is then used to read the Id and to request
            // the avatar.
            int gamerIndex = -1;
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                if (networkSession.AllGamers[i].Id == gamer.Id)
                {
                    gamerIndex = i;
                    break;
                }
            }

            try
            {
                GamerProfile gamerProfile = gamer.EndGetProfile(result);

                Texture2D gamerPicture;
                using (System.IO.Stream pictureStream = gamerProfile.GetGamerPicture())
                    gamerPicture = Texture2D.FromStream(game.GraphicsDevice, pictureStream);
                // The Id is stored as a byte; getGamerPicture and getGamerscore cast Tag back to
                // byte when matching.
                gamerPicture.Tag = networkSession.AllGamers[gamerIndex].Id;

                gamerPictures.Add(gamerPicture);
                gamerProfiles.Add(gamerProfile);

                if (getAvatars)
                {
                    AvatarDescription.BeginGetFromGamer(networkSession.AllGamers[gamerIndex], gotAvatarFromGamer, gamer);
                }
            }
            catch
            {
            }

            gettingGamerProfile[gamer.Id] = false;
        }

        /// <summary>
        /// If the fetch throws or returns an invalid description, a random avatar is stored
        /// instead, so any gamer whose request completes ends up with a usable description.
        /// </summary>
        private static void gotAvatarFromGamer(IAsyncResult result)
        {
            if (!networkSessionActive())
                return;

            NetworkGamer gamer = (NetworkGamer)result.AsyncState;
            try
            {
                avatarDescriptions[gamer.Id] = AvatarDescription.EndGetFromGamer(result);
            }
            catch
            {
                avatarDescriptions[gamer.Id] = AvatarDescription.CreateRandom();
                return;
            }

            if (!avatarDescriptions[gamer.Id].IsValid)
                avatarDescriptions[gamer.Id] = AvatarDescription.CreateRandom();
        }

        /// <summary>
        /// Unlike hostGame, this neither ends the current session nor clears gamer details before
        /// starting the search.
        /// </summary>
        public static void findGames(NetworkSessionType networkSessionType, List<SignedInGamer> localGamers, NetworkSessionProperties networkSessionProperties, FailOrSucceedEvent succeedEvent, FailOrSucceedEvent failEvent)
        {
            networkState = NetworkState.Searching;
            networkSearchingCancelled = false;

            Network.succeedEvent = succeedEvent;
            Network.failEvent = failEvent;
            Network.networkSessionType = networkSessionType;
            // Started once the callbacks are stored, since gamesFound may run at once on another
            // thread.
            NetworkSession.BeginFind(networkSessionType, localGamers, networkSessionProperties, gamesFound, null);
        }

        /// <summary>
        /// Completion for BeginFind. A cancelled search has its results disposed; otherwise they
        /// are stored in availableNetworkSessionCollection before succeedEvent fires.
        /// </summary>
        private static void gamesFound(IAsyncResult result)
        {
            if (networkSearchingCancelled)
            {
                try
                {
                    NetworkSession.EndFind(result).Dispose();
                }
                catch
                {
                }

                return;
            }

            try
            {
                availableNetworkSessionCollection = NetworkSession.EndFind(result);
            }
            catch
            {
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }

            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }

        /// <summary>
        /// The callbacks are stored before BeginJoin, since gameJoined may run at once on another
        /// thread. If BeginJoin throws at once, the given failEvent is called directly.
        /// </summary>
        public static void joinGame(AvailableNetworkSession availableNetworkSession, FailOrSucceedEvent succeedEvent, FailOrSucceedEvent failEvent, GamerJoinEvent gamerJoinDelegate, GamerLeaveEvent gamerLeaveDelegate, bool getProfiles, bool getAvatars, bool enableVoice)
        {
            // Profile data is cleared, but any current session is left as it is.
            clearDownGamerDetails();

            networkState = NetworkState.Joining;
            networkJoiningCancelled = false;

            Network.succeedEvent = succeedEvent;
            Network.failEvent = failEvent;
            Network.gamerJoinDelegate = gamerJoinDelegate;
            Network.gamerLeaveDelegate = gamerLeaveDelegate;
            Network.getProfiles = getProfiles;
            Network.getAvatars = getAvatars;
            Network.enableVoice = enableVoice;

            try
            {
                NetworkSession.BeginJoin(availableNetworkSession, gameJoined, null);
            }
            catch
            {
                networkJoiningCancelled = true;
                if (failEvent != null)
                    failEvent();
                return;
            }
        }

        /// <summary>
        /// Completion for BeginJoin. It follows the same cancel, failure and success pattern as
        /// gameHosted, but does not change AllowJoinInProgress or host migration.
        /// </summary>
        private static void gameJoined(IAsyncResult result)
        {
            if (networkJoiningCancelled)
            {
                try
                {
                    NetworkSession.EndJoin(result).Dispose();
                }
                catch
                {
                }

                return;
            }

            try
            {
                networkSession = NetworkSession.EndJoin(result);
            }
            catch
            {
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }
            setNetworkGamerIndex();

            networkSession.SimulatedLatency = simulatedLatency;
            networkSession.SimulatedPacketLoss = simulatedPacketLoss;
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);

            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }

        /// <summary>
        /// Only records who accepted and raises the flag, because the event can arrive at any time,
        /// including while content is loading; Update does the join.
        /// </summary>
        private static void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            gamerWhoHasAcceptedInvite = e.Gamer;

            needToJoinGame = true;
        }

        /// <summary>
        /// Completion for BeginJoinInvited, with the same cancel, failure and success handling as
        /// gameJoined.
        /// </summary>
        private static void gameJoinedInvited(IAsyncResult result)
        {
            if (networkJoiningCancelled)
            {
                try
                {
                    NetworkSession.EndJoinInvited(result).Dispose();
                }
                catch
                {
                }

                return;
            }

            try
            {
                networkSession = NetworkSession.EndJoinInvited(result);
                // A session whose first property is 0 is refused: it is ended here and the thrown
                // exception is caught below, so the failure path runs and failEvent fires.
                if (networkSession.SessionProperties[0] == 0) //Check the properties of joined session
                {
                    endNetworkSession();
                    throw new Exception("BS: Cannot join online score session!");
                }
            }
            catch
            {
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }
            setNetworkGamerIndex();

            networkSession.SimulatedLatency = simulatedLatency;
            networkSession.SimulatedPacketLoss = simulatedPacketLoss;
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);

            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }
        #endregion

        #region General Network
        /// <summary>
        /// An Ended session counts as inactive even while the object is still held.
        /// </summary>
        public static bool networkSessionActive()
        {
            return networkSession != null && networkSession.SessionState != NetworkSessionState.Ended;
        }

        /// <summary>
        /// Ends the session and any search results, and cancels any pending request. With no
        /// session, Dispose throws on null and the exception is caught, so calling this while idle
        /// only resets the state.
        /// </summary>
        public static void endNetworkSession()
        {
            try
            {
                networkSession.Dispose();
            }
            catch
            {
            }
            networkSession = null;

            if (availableNetworkSessionCollection != null)
            {
                try
                {
                    availableNetworkSessionCollection.Dispose();
                }
                catch
                {
                }
                availableNetworkSessionCollection = null;
            }
            // With all cancel flags set, a create, find or join still pending disposes its result
            // on arrival instead of installing it.
            networkHostingCancelled = networkSearchingCancelled = networkJoiningCancelled = true;
            networkState = NetworkState.Idle;
        }
        #endregion

        #region Sending and Receiving Data
        /// <summary>
        /// For each local gamer, reads every waiting packet and dispatches it by its first byte to
        /// the registered handler.
        /// </summary>
        private static void receiveData()
        {
            if (!networkSessionActive())
                return;

            for (int i = 0; i < networkSession.LocalGamers.Count; i++)
            {
                // Drains every waiting packet this frame rather than one per Update.
                while (networkSession.LocalGamers[i].IsDataAvailable)
                {
                    NetworkGamer sender;

                    // Each packet gets the next reader in the ring, so a handler's reader is only
                    // overwritten after 100 more packets.
                    int currentPacketReader = getNextPacketReaderIndex();
                    networkSession.LocalGamers[i].ReceiveData(packetReaders[currentPacketReader], out sender);

                    // The first byte selects the handler; the rest of the packet is left for the
                    // handler to read.
                    byte messageIndex = packetReaders[currentPacketReader].ReadByte();

                    if (readDataDelegates[messageIndex] == null)
                        continue;

                    // Packets sent by a local gamer reach the handler only if it was registered
                    // with returnToSender.
                    if (!readDataDelegatesReturnToSender[messageIndex] && sender.IsLocal)
                        continue;

                    if (readDataDelegatesReturnFixedSender[messageIndex])
                        readDataDelegates[messageIndex](packetReaders[currentPacketReader], fixedSenderIndexValues[sender.Id]);
                    else
                    {
                        // The sender's live AllGamers position, or -1 if it is no longer present.
                        int senderIndex = -1;

                        for (int j = 0; j < networkSession.AllGamers.Count; j++)
                        {
                            if (networkSession.AllGamers[j] == sender)
                            {
                                senderIndex = j;
                                break;
                            }
                        }

                        readDataDelegates[messageIndex](packetReaders[currentPacketReader], senderIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the shared writer from the first local gamer to everyone; any error, including
        /// having no local gamer, is swallowed.
        /// </summary>
        public static void sendData(SendDataOptions sendDataOptions)
        {
            if (!networkSessionActive())
                return;

            try
            {
                sendData(networkSession.LocalGamers[0], sendDataOptions);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the shared writer from the given local gamer to every gamer in the session; errors
        /// are swallowed.
        /// </summary>
        public static void sendData(LocalNetworkGamer localNetworkGamer, SendDataOptions sendDataOptions)
        {
            if (!networkSessionActive())
                return;

            try
            {
                localNetworkGamer.SendData(packetWriter, sendDataOptions);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Like the broadcast overload, but the packet goes only to recipientNetworkGamer.
        /// </summary>
        public static void sendData(SendDataOptions sendDataOptions, NetworkGamer recipientNetworkGamer)
        {
            if (!networkSessionActive())
                return;

            try
            {
                sendData(networkSession.LocalGamers[0], sendDataOptions, recipientNetworkGamer);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends from the given local gamer to one recipient; errors are swallowed.
        /// </summary>
        public static void sendData(LocalNetworkGamer localNetworkGamer, SendDataOptions sendDataOptions, NetworkGamer recipientNetworkGamer)
        {
            if (!networkSessionActive())
                return;

            try
            {
                localNetworkGamer.SendData(packetWriter, sendDataOptions, recipientNetworkGamer);
            }
            catch
            {
            }
        }

        public static bool playerAllowedOnline(int playerIndex) //Checks if signed in controller is allowed online and is signed in to Xbox Live
        {
            // Any exception while reading the gamer or its privileges counts as not allowed.
            try
            {
                SignedInGamer sig = Input.signedInGamer(playerIndex);
                if (sig != null && sig.IsSignedInToLive && sig.Privileges.AllowOnlineSessions)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Disposes each stored profile and picture, then empties both lists. The single loop
        /// indexes both lists by gamerProfiles.Count, which matches because getProfileCompleted
        /// adds to both together.
        /// </summary>
        private static void clearDownGamerDetails()
        {
            for (int i = 0; i < gamerProfiles.Count; i++)
            {
                if (gamerProfiles[i] != null)
                {
                    try
                    {
                        gamerProfiles[i].Dispose();
                    }
                    catch
                    {
                    }

                    gamerProfiles[i] = null;
                }
                
                if (gamerPictures[i] != null)
                {
                    try
                    {
                        gamerPictures[i].Dispose();
                    }
                    catch
                    {
                    }

                    gamerPictures[i] = null;
                }
                
            }
            gamerProfiles.Clear();
            gamerPictures.Clear();
        }

        /// <summary>
        /// Checks run in this order: no session gives the silhouette; a fixed request returns the
        /// snapshot without checking the live gamers; a live index past the end gives the
        /// silhouette; a profile still loading gives a ticker frame; otherwise the picture tagged
        /// with that gamer's Id, or the silhouette if none loaded.
        /// </summary>
        public static Texture2D getGamerPicture(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return Input.silhouette;

            if (isFixed)
                return fixedGamerPictures[index];

            if (index >= networkSession.AllGamers.Count)
                return Input.silhouette;

            if (gettingGamerProfile[networkSession.AllGamers[index].Id])
                return Network.smallTickerImages[(Game1.globalAnimationLoopCounter % 64) / 8];

            for (int i = 0; i < gamerPictures.Count; i++)
            {
                if ((byte)gamerPictures[i].Tag == networkSession.AllGamers[index].Id)
                    return gamerPictures[i];
            }

            return Input.silhouette;
        }

        /// <summary>
        /// Returns an empty tag with no session or for a live index past the end; fixed requests
        /// read the snapshot.
        /// </summary>
        public static string getGamerTag(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return "";

            if (isFixed)
                return fixedGamerTags[index];

            if (index >= networkSession.AllGamers.Count)
                return "";

            return networkSession.AllGamers[index].Gamertag;
        }

        /// <summary>
        /// Returns 0 with no session, but -1 for a live index past the end or a gamer whose profile
        /// has not loaded. The score is read from the profile at the same list index as the
        /// matching picture.
        /// </summary>
        public static int getGamerscore(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return 0;

            if (isFixed)
                return fixedGamerscores[index];

            if (index >= networkSession.AllGamers.Count)
                return -1;

            for (int i = 0; i < gamerPictures.Count; i++)
            {
                if ((byte)gamerPictures[i].Tag == networkSession.AllGamers[index].Id)
                    return gamerProfiles[i].GamerScore;
            }

            return -1;
        }

        /// <summary>
        /// Compares by reference to find LocalGamers[0] in AllGamers; the result stays -1 if it is
        /// not found.
        /// </summary>
        private static void setNetworkGamerIndex()
        {
            if (!networkSessionActive())
                return;

            networkGamerIndex = -1;
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                if (networkSession.AllGamers[i] == networkSession.LocalGamers[0])
                {
                    networkGamerIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the live ready flag of the gamer at this AllGamers position.
        /// </summary>
        public static bool playerReady(int index)
        {
            if (!networkSessionActive())
                return false;

            return networkSession.AllGamers[index].IsReady;
        }

        /// <summary>
        /// Sets the flag on this machine's first local gamer, located through networkGamerIndex.
        /// </summary>
        public static void setReadyState(bool readyState)
        {
            if (networkSessionActive())
                networkSession.AllGamers[networkGamerIndex].IsReady = readyState;
        }

        public static bool everyoneReady()
        {
            if (!networkSessionActive())
                return false;

            return networkSession.IsEveryoneReady;
        }

        public static int gamerCount()
        {
            if (!networkSessionActive())
                return 0;

            return networkSession.AllGamers.Count;
        }

        /// <summary>
        /// Snapshots the gamers' positions, tags, pictures and scores. Later isFixed lookups and
        /// fixed-sender handlers keep using these positions even after gamers leave and AllGamers
        /// shifts.
        /// </summary>
        public static void fixNetworkState()
        {
            if (!networkSessionActive())
                return;

            fixedNetworkGamerIndex = networkGamerIndex;

            // Fills all 31 slots through the live getters, so slots past the gamer count take
            // their out-of-range values.
            for (int i = 0; i < fixedGamerTags.Length; i++)
            {
                fixedGamerTags[i] = getGamerTag(i, false);
                fixedGamerPictures[i] = getGamerPicture(i, false);
                fixedGamerscores[i] = getGamerscore(i, false);
            }

            // Records each gamer's position under its Id, and its Id under its position, for
            // reverse lookups.
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                fixedSenderIndexValues[networkSession.AllGamers[i].Id] = (byte)i;
                fixedNetworkIDs[i] = networkSession.AllGamers[i].Id;
            }
        }

        /// <summary>
        /// The fixed value is -1 until fixNetworkState has run with an active session.
        /// </summary>
        public static int getNetworkGamerIndex(bool isFixed)
        {
            if (!isFixed)
                return networkGamerIndex;
            else
                return fixedNetworkGamerIndex;
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the invite loading message only during the 2D pass, while content loads and an
        /// accepted invite is waiting. Lines are spaced inviteLoadingTextGap apart, starting at
        /// inviteLoadingTextY.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent && Game1.drawPass == Game1.DrawPasses._2DPass && needToJoinGame)
            {
                int textY = inviteLoadingTextY;
                for (int i = 0; i < inviteLoadingMessage.Length; i++)
                {
                    Text.drawText(inviteLoadingMessage[i], inviteLoadingFontSize, inviteLoadingTextX, textY, inviteLoadingTextColour);
                    textY += inviteLoadingTextGap;
                }
            }

            base.Draw(gameTime);
        }
        #endregion

        #region Chatpad
        /// <summary>
        /// True when the gamer is talking and not muted by a local user. With isFixed, index is a
        /// fixed position, so the live gamer whose recorded fixed position matches is checked; if
        /// none matches, the result is false.
        /// </summary>
        public static bool isChatting(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return false;

            if (isFixed)
            {
                for (int i = 0; i < networkSession.AllGamers.Count; i++)
                {
                    if (fixedSenderIndexValues[networkSession.AllGamers[i].Id] == index)
                    {
                        return networkSession.AllGamers[i].IsTalking && !networkSession.AllGamers[i].IsMutedByLocalUser;
                    }
                }

                return false;
            }

            return networkSession.AllGamers[index].IsTalking && !networkSession.AllGamers[index].IsMutedByLocalUser;
        }
        #endregion

        #region Packet Readers
        /// <summary>
        /// Advances around the pool: with 100 readers the sequence runs 0, 1, … 99, then back to 0.
        /// </summary>
        private static int getNextPacketReaderIndex()
        {
            nextFreePacketReaderIndex = (nextFreePacketReaderIndex + 1) % packetReaders.Length;
            return nextFreePacketReaderIndex;
        }
        #endregion

        #region Network Index Fixing
        /// <summary>
        /// True when the Id recorded at this fixed position still belongs to a live gamer; false
        /// with no session.
        /// </summary>
        public static bool fixedPlayerStillConnected(int index)
        {
            if (!networkSessionActive())
                return false;

            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                if (networkSession.AllGamers[i].Id == fixedNetworkIDs[index])
                    return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Gamer Ids by AllGamers position, refreshed at the start of each active Update and read
        /// by networkSession_GamerLeft.
        /// </summary>
        private static int[] networkIDs = new int[31];
    }
}
