using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MinigameMarathon
{
    public class OnlineScores : DrawableGameComponent
    {
        //Unique storage code used to identify this storage free data
        private const int storageUniqueCode = 2490337;

        //Unique codes used to synchronise high scores
        private const byte networkScoreDataCode = 255;
        private const byte networkScoreDataReceivedCode = 254;

        //Variables passed in within the constructor that define how the high scores are structured and in what way the network session type is used
        private static int scoreGroups;
        private static int scoresPerGroup;
        private static bool higherScoresAreBetter;
        private static NetworkSessionType networkSessionType;

        //The actual online score stats, inside this structure structure
        public static OnlineScoresStructure onlineScoresStructure;

        //Arrays to store the merged high scores for online score synchronisation
        private static int[,] highScoreScoresToBeMerged;
        private static string[,] highScoreNamesToBeMerged;
        private static DateTime[,] highScoreDatesToBeMerged;

        //The global storage object
        private static Storage storage;

        //The data file index of the score data
        private static int storageFilenameIndex;

        //Sync online scores
        private static readonly int timeToRemainJoinedToAGame = 720 + UsefulStuff.random.Next(360);
        private static readonly int timeToHostAGame = 1440 + UsefulStuff.random.Next(720);
        private static int syncOnlineScores = 0;
        private enum OnlineScoreNetworkState { Searching, Joining, Hosting }
        private static OnlineScoreNetworkState onlineScoreNetworkState = OnlineScoreNetworkState.Searching;
        private static int indexOfGameBeingJoined;
        private static string lastGamerTagAttemptedToJoin;
        private static int counter = 0;
        private static NetworkSessionProperties networkSessionPropertiesOnlineHighscores = new NetworkSessionProperties();
        /// <summary>
        /// One thread handles all score registration, merging, packet sending and save requests. It
        /// runs until Game1.terminateThreads is set.
        /// </summary>
        private static Thread sendReceiveRegisterAndSaveThread = new Thread(sendReceiveRegisterAndSaveThreadMethod);
        private static List<PacketReader> receiveDataPacketReaders = new List<PacketReader>();
        private static List<NetworkGamer> sendDataRecipients = new List<NetworkGamer>();

        private static string diagnosticsString = "";
        public static bool diagnostics = false;
        private static float diagnosticsTextScale;

        // high scores indexed as [score group, index in score list]
        public static string[,] highScoreDatesAsStrings;

        // high scores indexed as [index in score list]
        public static List<string>[] localHighScoreDatesAsStrings;

        //Register high score stuff
        private struct RegisterScoreStructure
        {
            public int playerIndex;
            public int scoreGroup;
            public int score;
            public DateTime currentDateTime;

            public RegisterScoreStructure(int playerIndex, int scoreGroup, int score, DateTime currentDateTime)
            {
                this.playerIndex = playerIndex;
                this.scoreGroup = scoreGroup;
                this.score = score;
                this.currentDateTime = currentDateTime;
            }
        }

        private static int saveRequired = 0;
        private static List<RegisterScoreStructure> registerScoreQueue = new List<RegisterScoreStructure>();
        private static List<string> gamerTagsWhoHaveBeenSentScores = new List<string>();
        private static List<string> gamerTagsWhoseGamesCannotBeJoined = new List<string>();



        public OnlineScores(Game game, int scoreGroups, int scoresPerGroup, bool higherScoresAreBetter, Storage storage, NetworkSessionType networkSessionType, float diagnosticsTextScale)
            : base(game)
        {
            OnlineScores.scoreGroups = scoreGroups;
            OnlineScores.scoresPerGroup = scoresPerGroup;
            OnlineScores.higherScoresAreBetter = higherScoresAreBetter;
            OnlineScores.networkSessionType = networkSessionType;
            OnlineScores.storage = storage;
            OnlineScores.diagnosticsTextScale = diagnosticsTextScale;

            //Create an instance of the high scores
            onlineScoresStructure = new OnlineScoresStructure(true);

            //Create arrays to store the scores to be merged
            highScoreScoresToBeMerged = new int[2, scoresPerGroup];
            highScoreNamesToBeMerged = new string[2, scoresPerGroup];
            highScoreDatesToBeMerged = new DateTime[2, scoresPerGroup];

            //Initialise the merge arrays
            for (int c = 0; c < scoresPerGroup; c++)
            {
                for (int d = 0; d < 2; d++)
                {
                    highScoreScoresToBeMerged[d, c] = higherScoresAreBetter ? int.MinValue : int.MaxValue;
                    highScoreNamesToBeMerged[d, c] = "";
                    highScoreDatesToBeMerged[d, c] = DateTime.MinValue;
                }
            }

            //Create 2D array of formatted scores so they are only formatted when necessary
            highScoreDatesAsStrings = new string[scoreGroups, scoresPerGroup];
            localHighScoreDatesAsStrings = new List<string>[scoreGroups];
            for (int i = 0; i < scoreGroups; i++)
            {
                localHighScoreDatesAsStrings[i] = new List<string>();
            }

            //Add an extra filename for storing the high score data
            storageFilenameIndex = storage.addFilename("onlinescores.dat", storageUniqueCode, typeof(OnlineScoresStructure), loadOnlineScoresDelegate, saveOnlineScoresDelegate, 1, true);

            //Set all but first filter for finding the highscore syncing session to null
            for (int c = 0; c < networkSessionPropertiesOnlineHighscores.Count; c++)
            {
                if (c == 0)
                {
                    networkSessionPropertiesOnlineHighscores[c] = 0;
                }
                else
                {
                    networkSessionPropertiesOnlineHighscores[c] = null;
                }
            }

            //Delegate adding for sync online scores
            Network.addReadDataDelegateFunction(networkScoreDataCode, onlineScoreDataReceived, false, false);
            Network.addReadDataDelegateFunction(networkScoreDataReceivedCode, onlineScoreDataReceivedConfirmed, false, false);

            //Start async communications
            sendReceiveRegisterAndSaveThread.Start();
        }



        private static void loadOnlineScoresDelegate(object o)
        {
            onlineScoresStructure = (OnlineScoresStructure)o;
        }



        private static object saveOnlineScoresDelegate()
        {
            return onlineScoresStructure;
        }



        public override void Update(GameTime gameTime)
        {
            //Save high scores if a period of inactivity has been detected, or if a long time has passed since any activity has been detected (36000 frames, or 10 minutes)
            if (OnlineScores.saveRequired == 1 && (Game1.gameState != Game1.GameState.InGame || GameControl.paused != -1))
            {
                // Promotes 1 to 2 on the 15th frame without a button press. It also promotes every
                // 36000 idle frames under the extra player 0 conditions, so a long idle period
                // still gets a save. Checking "== 15" rather than ">= 15" means this fires once
                // per lull, not every frame.
                if (Input.framesSinceLastButtonPress == 15 || (Input.framesSinceLastButtonPress > 0 && Input.framesSinceLastButtonPress % 36000 == 0 && Input.playerControllers[0] != -1 && Input.getGamerTagPlayerIndex(0) == "Sample Gamer" && Network.playerAllowedOnline(0)))
                {
                    OnlineScores.saveRequired = 2;
                }
            }

            //Check whether synchronising online scores
            if (!(syncOnlineScores > 0 && Network.networkState == Network.NetworkState.Idle && Game1.gameState != Game1.GameState.LoadingContent && sendDataRecipients.Count <= 0 && receiveDataPacketReaders.Count <= 0 && OnlineScores.saveRequired <= 1 && registerScoreQueue.Count <= 0))
            {
                //Check whether the high scores have finished saving
                if (OnlineScores.saveRequired == 3 && Storage.allStorageIdle())
                {
                    OnlineScores.saveRequired = 0;
                }

                base.Update(gameTime);
                return;
            }

            //Stop synchronising if no network session is active and no sessions have been found
            if (syncOnlineScores > 1 && !Network.networkSessionActive() && Network.availableNetworkSessionCollection == null)
            {
                syncOnlineScores = 0;
                base.Update(gameTime);
                return;
            }

            //Increment whether the high scores are being synchronised
            syncOnlineScores++;

            //Check whether the high score network session state is currently searching
            if (onlineScoreNetworkState == OnlineScoreNetworkState.Searching)
            {
                // counter is shared by all three states and means something different in each.
                // Here, 0 starts a search and 1 to 10 waits frames for the search result. At 10
                // the state moves on to Joining with counter reset to 0.
                if (counter == 0)
                {
                    Network.findGames(networkSessionType, new List<SignedInGamer> { Input.signedInGamer(0) }, networkSessionPropertiesOnlineHighscores, null, null);
                    counter = 1;
                }
                else if (counter < 10)
                {
                    counter++;
                }
                else if (counter == 10)
                {
                    onlineScoreNetworkState = OnlineScoreNetworkState.Joining;
                    indexOfGameBeingJoined = 0;
                    counter = 0;
                }
            }
            //Or joining a network session with existing highscore data, that is also set to highscore merge mode
            else if (onlineScoreNetworkState == OnlineScoreNetworkState.Joining)
            {
                // A null collection after searching means the search gave nothing usable, so sync
                // stops altogether rather than falling through to hosting.
                if (Network.availableNetworkSessionCollection == null)
                {
                    disableSync();
                }
                else if (counter == 0)
                {
                    for (int c = 0; c < Network.availableNetworkSessionCollection.Count; c++)
                    {
                        // A host is skipped if it has already confirmed receiving our scores, or
                        // if joining its session failed earlier. Only one join is attempted per
                        // pass, the first remaining match.
                        if (gamerTagsWhoHaveBeenSentScores.IndexOf(Network.availableNetworkSessionCollection[c].HostGamertag) == -1 && gamerTagsWhoseGamesCannotBeJoined.IndexOf(Network.availableNetworkSessionCollection[c].HostGamertag) == -1)
                        {
                            // The index is stored 1-based so the overlay reads "JOINING 1/3" for
                            // the first session of three.
                            indexOfGameBeingJoined = c + 1;
                            counter = 1;
                            diagnosticsString = "";

                            //Join the game and merge high scores
                            lastGamerTagAttemptedToJoin = Network.availableNetworkSessionCollection[c].HostGamertag;
                            // If the join fails, failedToJoinOnlineScoresGame blacklists this host
                            // and ends sync. gamerJoined queues our scores to each remote gamer as
                            // they appear.
                            Network.joinGame(Network.availableNetworkSessionCollection[c], null, failedToJoinOnlineScoresGame, gamerJoined, null, false, false, false);
                            break;
                        }
                    }

                    //Join error or no remaining games available, start hosting a game
                    if (counter == 0)
                    {
                        onlineScoreNetworkState = OnlineScoreNetworkState.Hosting;
                    }
                }
                else
                {
                    counter++;

                    //This network session has timed out, end it and start search again
                    if (counter == timeToRemainJoinedToAGame)
                    {
                        // The disable then enable pair ends the session and restarts at Searching
                        // with counter 0. enableSync returns early unless syncOnlineScores is
                        // already 0, which disableSync ensures.
                        disableSync();
                        enableSync();
                    }
                }
            }
            //Or hosting a network session with existing highscore data, that is also set to highscore merge mode
            else if (onlineScoreNetworkState == OnlineScoreNetworkState.Hosting)
            {
                // With counter 0 and no collection the search result is gone, so sync stops
                // instead of hosting.
                if (counter == 0 && Network.availableNetworkSessionCollection == null)
                {
                    disableSync();
                }
                else if (counter == 0)
                {
                    // The same session properties used for searching are used for hosting, so
                    // other consoles' searches can find this session. A hosting failure runs
                    // disableSync.
                    Network.hostGame(networkSessionType, 31, new List<SignedInGamer> { Input.signedInGamer(0) }, 1, networkSessionPropertiesOnlineHighscores, null, disableSync, gamerJoined, null, false, false, true, false);
                    counter = 1;
                    diagnosticsString = "";
                    // Hosts that refused a join are forgiven once this console hosts, so they are
                    // tried again on the next search cycle.
                    gamerTagsWhoseGamesCannotBeJoined.Clear();
                }
                else
                {
                    counter++;

                    //This network session has timed out, end it and start search again
                    if (counter == timeToHostAGame)
                    {
                        disableSync();
                        enableSync();
                    }
                }
            }

            base.Update(gameTime);
        }



        /// <summary>
        /// Starts a sync cycle from Searching. It does nothing in trial mode, or while a cycle is
        /// already running, which prevents restarting a session mid-exchange.
        /// </summary>
        public static void enableSync()
        {
            //Do not joing or start a new highscore merge session if trial mode or something else is sorting this out
            if (Guide.IsTrialMode || syncOnlineScores != 0)
            {
                return;
            }

            //Check that either a system link session has been selected and that player 0 is signed in, or an online session has been selected and that player 0 is allowed online
            if ((networkSessionType == NetworkSessionType.SystemLink && Input.playerSignedIn(0)) || (networkSessionType == NetworkSessionType.PlayerMatch && Network.playerAllowedOnline(0)))
            {
                syncOnlineScores = 1;
                onlineScoreNetworkState = OnlineScoreNetworkState.Searching;
                counter = 0;
            }
        }



        /// <summary>
        /// Setting the flag to 0 also makes the worker thread discard queued packets and recipients
        /// on its next loop.
        /// </summary>
        public static void disableSync()
        {
            syncOnlineScores = 0;
            Network.endNetworkSession();
        }



        public static bool isActive()
        {
            return (syncOnlineScores > 0);
        }



        /// <summary>
        /// Network callback for message code 255. It only queues the reader; parsing and merging
        /// happen on the worker thread.
        /// </summary>
        public static void onlineScoreDataReceived(PacketReader packetReader, int senderIndex)
        {
            //Add the message data to the online score data queue
            lock (receiveDataPacketReaders) receiveDataPacketReaders.Add(packetReader);

            //Send back the confirmation message
            if (senderIndex != -1)
            {
                lock (Network.packetWriter)
                {
                    Network.packetWriter.Write(networkScoreDataReceivedCode);
                    Network.packetWriter.Write(Input.getGamerTagPlayerIndex(0));
                    Network.sendData(SendDataOptions.Reliable, Network.networkSession.AllGamers[senderIndex]);
                    if (diagnostics)
                    {
                        diagnosticsString = "SC*" + diagnosticsString;
                    }
                }
            }
        }



        /// <summary>
        /// Worker loop. Each pass does one kind of work in priority order: registrations, then
        /// received packets, then sends, then a requested save. It sleeps 100 ms only when there is
        /// none of these.
        /// </summary>
        private static void sendReceiveRegisterAndSaveThreadMethod()
        {
            //Run this thread on hardware thread 5
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });

            while (!Game1.terminateThreads)
            {
                //Flush any packets and recipients if the highscores are no longer being synchronized
                if (syncOnlineScores == 0)
                {
                    lock (receiveDataPacketReaders) receiveDataPacketReaders.Clear();
                    lock (sendDataRecipients) sendDataRecipients.Clear();
                }

                //Nothing to do, wait
                if (receiveDataPacketReaders.Count <= 0 && sendDataRecipients.Count <= 0 && registerScoreQueue.Count <= 0 && OnlineScores.saveRequired != 2)
                {
                    Thread.Sleep(100);
                }

                //Start with any score registration requests
                else if (registerScoreQueue.Count > 0)
                {
                    // These two flags record whether the local table or the online table changed.
                    // A single save is then requested after the whole queue is drained.
                    bool scoreRegistered = false;
                    bool onlineScoreRegistered = false;
                    while (registerScoreQueue.Count > 0)
                    {
                        //Get the data
                        int playerIndex = registerScoreQueue[0].playerIndex;
                        int scoreGroup = registerScoreQueue[0].scoreGroup;
                        int score = registerScoreQueue[0].score;
                        DateTime currentDateTime = registerScoreQueue[0].currentDateTime;

                        //Abort this request if the player managed to sign out between the call and execution of the register score function
                        if (!Input.playerSignedIn(playerIndex))
                        {
                            lock (registerScoreQueue) registerScoreQueue.RemoveAt(0);
                            continue;
                        }

                        string gamerTag = Input.getGamerTagPlayerIndex(playerIndex);

                        //Merge the score in the local score list
                        bool scoreIsInList = false;
                        // Local table: each group holds at most one entry per gamertag, best
                        // first. A lower score for a tag that is already present leaves that entry
                        // untouched.
                        for (int i = 0; i < onlineScoresStructure.localHighScoreNames[scoreGroup].Count; i++)
                        {
                            if (onlineScoresStructure.localHighScoreNames[scoreGroup][i] == gamerTag)
                            {
                                //The score is better than the existing local score for this gamertag
                                if ((higherScoresAreBetter && score > onlineScoresStructure.localHighScoreScores[scoreGroup][i]) || (!higherScoresAreBetter && score < onlineScoresStructure.localHighScoreScores[scoreGroup][i]))
                                {
                                    //Update the score
                                    onlineScoresStructure.localHighScoreScores[scoreGroup][i] = score;

                                    //Shuffle the higher scores down to make space for it
                                    for (int j = i - 1; j >= 0; j--)
                                    {
                                        //The last score being shuffled down is better than the new score
                                        if ((higherScoresAreBetter && score > onlineScoresStructure.localHighScoreScores[scoreGroup][j]) || (!higherScoresAreBetter && score < onlineScoresStructure.localHighScoreScores[scoreGroup][j]))
                                        {
                                            //End of the list
                                            if (j + 1 >= onlineScoresStructure.localHighScoreNames[scoreGroup].Count)
                                            {
                                                onlineScoresStructure.localHighScoreNames[scoreGroup].Add(onlineScoresStructure.localHighScoreNames[scoreGroup][j]);
                                                onlineScoresStructure.localHighScoreScores[scoreGroup].Add(onlineScoresStructure.localHighScoreScores[scoreGroup][j]);
                                                onlineScoresStructure.localHighScoreDates[scoreGroup].Add(onlineScoresStructure.localHighScoreDates[scoreGroup][j]);
                                            }
                                            //Or in the middle
                                            else
                                            {
                                                onlineScoresStructure.localHighScoreNames[scoreGroup][j + 1] = onlineScoresStructure.localHighScoreNames[scoreGroup][j];
                                                onlineScoresStructure.localHighScoreScores[scoreGroup][j + 1] = onlineScoresStructure.localHighScoreScores[scoreGroup][j];
                                                onlineScoresStructure.localHighScoreDates[scoreGroup][j + 1] = onlineScoresStructure.localHighScoreDates[scoreGroup][j];
                                            }
                                        }
                                        //The last score being shuffled down is not better than the new score
                                        else
                                        {
                                            //Store the new score in its place and break
                                            if (j + 1 < onlineScoresStructure.localHighScoreNames[scoreGroup].Count)
                                            {
                                                onlineScoresStructure.localHighScoreNames[scoreGroup][j + 1] = gamerTag;
                                                onlineScoresStructure.localHighScoreScores[scoreGroup][j + 1] = score;
                                                onlineScoresStructure.localHighScoreDates[scoreGroup][j + 1] = currentDateTime;
                                                break;
                                            }
                                            onlineScoresStructure.localHighScoreNames[scoreGroup].Add(gamerTag);
                                            onlineScoresStructure.localHighScoreScores[scoreGroup].Add(score);
                                            onlineScoresStructure.localHighScoreDates[scoreGroup].Add(currentDateTime);
                                            break;
                                        }

                                        //The new score reached the top of the list, store it there
                                        if (j == 0)
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup][0] = gamerTag;
                                            onlineScoresStructure.localHighScoreScores[scoreGroup][0] = score;
                                            onlineScoresStructure.localHighScoreDates[scoreGroup][0] = currentDateTime;
                                        }
                                    }

                                    scoreRegistered = true;
                                }

                                scoreIsInList = true;
                                break;
                            }
                        }

                        //The score is not already in the table, insert it if it is better than any score in the table
                        if (!scoreIsInList)
                        {
                            // A new tag walks from the bottom of the local list. Each entry it
                            // beats, or ties on score and date with a smaller name, is copied one
                            // slot down. The list grows only while it is shorter than
                            // scoresPerGroup.
                            for (int i = onlineScoresStructure.localHighScoreScores[scoreGroup].Count - 1; i >= 0; i--)
                            {
                                // Example with higher scores better: list 900, 500, 300 and a new
                                // 600. 300 and 500 shift down, 900 stops the walk, and 600 is
                                // written at index 1, giving 900, 600, 500, 300.
                                if (higherScoresAreBetter && score > onlineScoresStructure.localHighScoreScores[scoreGroup][i] || !higherScoresAreBetter && score < onlineScoresStructure.localHighScoreScores[scoreGroup][i] || score == onlineScoresStructure.localHighScoreScores[scoreGroup][i] && currentDateTime == onlineScoresStructure.localHighScoreDates[scoreGroup][i] && String.Compare(gamerTag, onlineScoresStructure.localHighScoreNames[scoreGroup][i]) < 0)
                                {
                                    //There is space at the end of the table for shifting this score down
                                    if (i < scoresPerGroup - 1)
                                    {
                                        if (onlineScoresStructure.localHighScoreNames[scoreGroup].Count > i + 1)
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup][i + 1] = onlineScoresStructure.localHighScoreNames[scoreGroup][i];
                                            onlineScoresStructure.localHighScoreScores[scoreGroup][i + 1] = onlineScoresStructure.localHighScoreScores[scoreGroup][i];
                                            onlineScoresStructure.localHighScoreDates[scoreGroup][i + 1] = onlineScoresStructure.localHighScoreDates[scoreGroup][i];
                                        }
                                        else
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup].Add(onlineScoresStructure.localHighScoreNames[scoreGroup][i]);
                                            onlineScoresStructure.localHighScoreScores[scoreGroup].Add(onlineScoresStructure.localHighScoreScores[scoreGroup][i]);
                                            onlineScoresStructure.localHighScoreDates[scoreGroup].Add(onlineScoresStructure.localHighScoreDates[scoreGroup][i]);
                                        }
                                    }
                                }
                                else
                                {
                                    //There is space below this score, store the new score there
                                    if (i < scoresPerGroup - 1)
                                    {
                                        if (onlineScoresStructure.localHighScoreNames[scoreGroup].Count > i + 1)
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup][i + 1] = gamerTag;
                                            onlineScoresStructure.localHighScoreScores[scoreGroup][i + 1] = score;
                                            onlineScoresStructure.localHighScoreDates[scoreGroup][i + 1] = currentDateTime;
                                        }
                                        else
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup].Add(gamerTag);
                                            onlineScoresStructure.localHighScoreScores[scoreGroup].Add(score);
                                            onlineScoresStructure.localHighScoreDates[scoreGroup].Add(currentDateTime);
                                        }
                                    }

                                    //Either way the place of the score has been found
                                    scoreIsInList = true;
                                    break;
                                }
                            }

                            //Insert it if it has got to the top of the table
                            if (!scoreIsInList)
                            {
                                if (onlineScoresStructure.localHighScoreNames[scoreGroup].Count > 0)
                                {
                                    onlineScoresStructure.localHighScoreNames[scoreGroup][0] = gamerTag;
                                    onlineScoresStructure.localHighScoreScores[scoreGroup][0] = score;
                                    onlineScoresStructure.localHighScoreDates[scoreGroup][0] = currentDateTime;
                                }
                                else
                                {
                                    onlineScoresStructure.localHighScoreNames[scoreGroup].Add(gamerTag);
                                    onlineScoresStructure.localHighScoreScores[scoreGroup].Add(score);
                                    onlineScoresStructure.localHighScoreDates[scoreGroup].Add(currentDateTime);
                                }
                            }
                            scoreRegistered = true;
                        }

                        //Merge the score in the online score list unless the session is online and the player is not signed in to Live
                        if (networkSessionType == NetworkSessionType.PlayerMatch && !Input.playerSignedInToLive(playerIndex))
                        {
                            lock (registerScoreQueue) registerScoreQueue.RemoveAt(0);
                            continue;
                        }
                        bool onlineScoreIsInList = false;

                        //Check whether this player already has a high score entry for this table, overwrite if the new score is better
                        for (int i = 0; i < scoresPerGroup; i++)
                        {
                            if (onlineScoresStructure.highScoreNames[scoreGroup, i] == gamerTag)
                            {
                                if ((higherScoresAreBetter && onlineScoresStructure.highScoreScores[scoreGroup, i] < score) || (!higherScoresAreBetter && onlineScoresStructure.highScoreScores[scoreGroup, i] > score))
                                {
                                    //Shuffle the higher scores down to make space for it
                                    bool getOut = false;
                                    // Same upward shuffle as the local table, using j + 1 on the
                                    // 2D array. The player's old slot is overwritten by the entry
                                    // shifted down into it.
                                    for (int j = i - 1; j >= 0; j--)
                                    {
                                        if ((higherScoresAreBetter && score > onlineScoresStructure.highScoreScores[scoreGroup, j]) || (!higherScoresAreBetter && score < onlineScoresStructure.highScoreScores[scoreGroup, j]))
                                        {
                                            onlineScoresStructure.highScoreNames[scoreGroup, j + 1] = onlineScoresStructure.highScoreNames[scoreGroup, j];
                                            onlineScoresStructure.highScoreScores[scoreGroup, j + 1] = onlineScoresStructure.highScoreScores[scoreGroup, j];
                                            onlineScoresStructure.highScoreDates[scoreGroup, j + 1] = onlineScoresStructure.highScoreDates[scoreGroup, j];
                                        }
                                        else
                                        {
                                            onlineScoresStructure.highScoreNames[scoreGroup, j + 1] = gamerTag;
                                            onlineScoresStructure.highScoreScores[scoreGroup, j + 1] = score;
                                            onlineScoresStructure.highScoreDates[scoreGroup, j + 1] = currentDateTime;
                                            getOut = true;
                                            break;
                                        }
                                    }

                                    //If there were not enough higher scores to move it down any further then it is the highest in the list
                                    if (!getOut)
                                    {
                                        onlineScoresStructure.highScoreNames[scoreGroup, 0] = gamerTag;
                                        onlineScoresStructure.highScoreScores[scoreGroup, 0] = score;
                                        onlineScoresStructure.highScoreDates[scoreGroup, 0] = currentDateTime;
                                    }

                                    onlineScoreRegistered = true;
                                }
                                onlineScoreIsInList = true;
                            }
                        }
                        if (onlineScoreIsInList)
                        {
                            lock (registerScoreQueue) registerScoreQueue.RemoveAt(0);
                            continue;
                        }
                        // A tag not yet in the online table walks up from the last slot. Each
                        // entry it beats moves down one; the last slot is overwritten, not
                        // shifted, so its score drops out.
                        for (int i = scoresPerGroup - 1; i >= 0; i--)
                        {
                            if (higherScoresAreBetter && score > onlineScoresStructure.highScoreScores[scoreGroup, i] || !higherScoresAreBetter && score < onlineScoresStructure.highScoreScores[scoreGroup, i] || score == onlineScoresStructure.highScoreScores[scoreGroup, i] && currentDateTime == onlineScoresStructure.highScoreDates[scoreGroup, i] && String.Compare(gamerTag, onlineScoresStructure.highScoreNames[scoreGroup, i]) < 0)
                            {
                                //There is space at the end of the table for this score
                                if (i < scoresPerGroup - 1)
                                {
                                    onlineScoresStructure.highScoreNames[scoreGroup, i + 1] = onlineScoresStructure.highScoreNames[scoreGroup, i];
                                    onlineScoresStructure.highScoreScores[scoreGroup, i + 1] = onlineScoresStructure.highScoreScores[scoreGroup, i];
                                    onlineScoresStructure.highScoreDates[scoreGroup, i + 1] = onlineScoresStructure.highScoreDates[scoreGroup, i];
                                }
                            }
                            else
                            {
                                //There is space at the end of the table for this score, store this score there and get out
                                if (i < scoresPerGroup - 1)
                                {
                                    onlineScoresStructure.highScoreNames[scoreGroup, i + 1] = gamerTag;
                                    onlineScoresStructure.highScoreScores[scoreGroup, i + 1] = score;
                                    onlineScoresStructure.highScoreDates[scoreGroup, i + 1] = currentDateTime;
                                    onlineScoreRegistered = true;
                                    onlineScoreIsInList = true;
                                    break;
                                }
                                //There is no space to be found in the table, break and do nothing
                                else
                                {
                                    onlineScoreIsInList = true;
                                    break;
                                }
                            }

                            //The score must be first in the list
                            if (i == 0)
                            {
                                onlineScoresStructure.highScoreNames[scoreGroup, 0] = gamerTag;
                                onlineScoresStructure.highScoreScores[scoreGroup, 0] = score;
                                onlineScoresStructure.highScoreDates[scoreGroup, 0] = currentDateTime;
                                onlineScoreRegistered = true;
                                break;
                            }
                        }

                        //Remove the score registration request from the queue after the merge has been made
                        lock (registerScoreQueue) registerScoreQueue.RemoveAt(0);
                    }

                    //Required to resend high scores to everyone in the hope that whoever needs to know gets to know the new score
                    if (onlineScoreRegistered)
                    {
                        gamerTagsWhoHaveBeenSentScores.Clear();
                    }
                    if (onlineScoreRegistered || scoreRegistered)
                    {
                        // Registrations save straight away (state 2). Merges from the network wait
                        // for a lull in input (state 1).
                        saveOnlineScores(true);
                    }
                }

                //Move onto any received data messages
                else if (receiveDataPacketReaders.Count > 0)
                {
                    //Merge all the highscores received
                    while (receiveDataPacketReaders.Count > 0)
                    {
                        // The reader must consume fields in exactly the order the send branch
                        // writes them: per group, then per slot, an Int32 score, a string name and
                        // Int64 ticks. Any read failure abandons the rest of that packet. Groups
                        // already merged from it stay merged.
                        try
                        {
                            int newCheckSum = 0;

                            for (int i = 0; i < scoreGroups; i++)
                            {
                                for (int j = 0; j < scoresPerGroup; j++)
                                {
                                    highScoreScoresToBeMerged[0, j] = receiveDataPacketReaders[0].ReadInt32();
                                    // The checksum is only built for the overlay. Blank-slot
                                    // scores are left out, and each score is reduced modulo 10000.
                                    // For example, scores 12345 and 8000 give (2345 + 8000) %
                                    // 10000 = 345.
                                    if (diagnostics && highScoreScoresToBeMerged[0, j] != int.MinValue && highScoreScoresToBeMerged[0, j] != int.MaxValue)
                                    {
                                        newCheckSum += highScoreScoresToBeMerged[0, j] % 10000;
                                        newCheckSum %= 10000;
                                    }
                                    highScoreNamesToBeMerged[0, j] = receiveDataPacketReaders[0].ReadString();
                                    // Ticks are rebuilt with UTC kind whatever kind the sender's
                                    // dates had.
                                    highScoreDatesToBeMerged[0, j] = new DateTime(receiveDataPacketReaders[0].ReadInt64(), DateTimeKind.Utc);
                                }

                                mergeScores(i);
                            }

                            //Show the check sum of the incoming data
                            if (diagnostics)
                            {
                                diagnosticsString = "R:" + newCheckSum + "*" + diagnosticsString;
                            }
                        }
                        catch (Exception catchException)
                        {
                            if (diagnostics)
                            {
                                diagnosticsString = "R: FAIL: " + catchException.Message + "*" + diagnosticsString;
                            }
                        }

                        //Remove the packet from the queue
                        lock (receiveDataPacketReaders) receiveDataPacketReaders.RemoveAt(0);
                    }
                    // A completed merge resets the session countdown, keeping the session alive
                    // while data is still arriving.
                    counter = 1;

                    //Save the high scores to the hard drive or external storage device
                    saveOnlineScores(false);
                }

                //Move onto any data message recipients queued to be sent out to
                else if (sendDataRecipients.Count > 0)
                {
                    lock (Network.packetWriter)
                    {
                        // The writer is shared with the game thread's confirmations, so the packet
                        // is built and sent under its lock. One packet is built for all
                        // recipients: code 255, then every group and slot as score, name and date
                        // ticks. The receiving side parses it in that order.
                        Network.packetWriter.Write(networkScoreDataCode);
                        for (int i = 0; i < scoreGroups; i++)
                        {
                            for (int j = 0; j < scoresPerGroup; j++)
                            {
                                Network.packetWriter.Write(onlineScoresStructure.highScoreScores[i, j]);
                                Network.packetWriter.Write(onlineScoresStructure.highScoreNames[i, j]);
                                Network.packetWriter.Write(onlineScoresStructure.highScoreDates[i, j].Ticks);
                            }
                        }

                        //Send out the data to the intended recipients
                        while (sendDataRecipients.Count > 0)
                        {
                            // A failed send is only reported on the overlay. The recipient is
                            // still removed, and no retry is queued.
                            try
                            {
                                Network.sendData(SendDataOptions.Reliable, sendDataRecipients[0]);
                                if (diagnostics)
                                {
                                    diagnosticsString = "S:" + sendDataRecipients[0].Gamertag + "*" + diagnosticsString;
                                }
                            }
                            catch (Exception catchException)
                            {
                                if (diagnostics)
                                {
                                    diagnosticsString = "S: FAIL: " + catchException.Message + "*" + diagnosticsString;
                                }
                            }

                            //Remove the recipient from the queue
                            lock (sendDataRecipients) sendDataRecipients.RemoveAt(0);
                        }
                    }
                }

                //High scores need to be saved to the hard drive, wait for storage to be ready
                else if (OnlineScores.saveRequired == 2)
                {
                    // storage.save is started here; Update moves the state from 3 to 0 once all
                    // storage is idle.
                    storage.save(storageFilenameIndex);
                    OnlineScores.saveRequired = 3;
                }
            }
        }



        /// <summary>
        /// Merges the received group (row 0 of the merge arrays) with this console's group (row 1)
        /// back into the online table. The result keeps scoresPerGroup entries in order, with each
        /// gamertag appearing once.
        /// </summary>
        private static void mergeScores(int currentScoreGroup)
        {
            //Copy the current highscores to the local highscore merge table
            for (int i = 0; i < scoresPerGroup; i++)
            {
                highScoreScoresToBeMerged[1, i] = onlineScoresStructure.highScoreScores[currentScoreGroup, i];
                highScoreNamesToBeMerged[1, i] = onlineScoresStructure.highScoreNames[currentScoreGroup, i];
                highScoreDatesToBeMerged[1, i] = onlineScoresStructure.highScoreDates[currentScoreGroup, i];
            }

            //Compare data from both lists and merge them in order, removing duplicate gamertags
            int index1 = 0;
            int index2 = 0;
            int currentIndex = 0;
            while (currentIndex < scoresPerGroup)
            {
                //Skip removed entries in the first list until a meaningful value is found
                while (index1 < scoresPerGroup && highScoreScoresToBeMerged[0, index1] == (higherScoresAreBetter ? int.MinValue : int.MaxValue) && (highScoreDatesToBeMerged[0, index1] != DateTime.MinValue && highScoreDatesToBeMerged[0, index1] != DateTime.MaxValue))
                {
                    index1++;
                }

                //Skip removed entries in the second list until a meaningful value is found
                while (index2 < scoresPerGroup && highScoreScoresToBeMerged[1, index2] == (higherScoresAreBetter ? int.MinValue : int.MaxValue) && (highScoreDatesToBeMerged[1, index2] != DateTime.MinValue && highScoreDatesToBeMerged[1, index2] != DateTime.MaxValue))
                {
                    index2++;
                }

                //If the received list has been iterated to the end
                bool newScoresPreferred;
                if (index1 >= scoresPerGroup)
                {
                    newScoresPreferred = false;
                }

                //If the current list has been iterated to the end
                else if (index2 >= scoresPerGroup)
                {
                    newScoresPreferred = true;
                }

                //Determine which one is better
                else if (highScoreScoresToBeMerged[0, index1] > highScoreScoresToBeMerged[1, index2] || (highScoreScoresToBeMerged[0, index1] == highScoreScoresToBeMerged[1, index2] && highScoreDatesToBeMerged[0, index1] < highScoreDatesToBeMerged[1, index2]) || (highScoreScoresToBeMerged[0, index1] == highScoreScoresToBeMerged[1, index2] && highScoreDatesToBeMerged[0, index1] == highScoreDatesToBeMerged[1, index2] && String.Compare(highScoreNamesToBeMerged[0, index1], highScoreNamesToBeMerged[1, index2]) < 0))
                {
                    newScoresPreferred = higherScoresAreBetter;
                }
                else
                {
                    newScoresPreferred = !higherScoresAreBetter;
                }

                if (newScoresPreferred)
                {
                    //If one list has been iterated to the end of the list, pad it out with blanks, rather than with scores already in it
                    if (index1 >= scoresPerGroup)
                    {
                        onlineScoresStructure.highScoreScores[currentScoreGroup, currentIndex] = higherScoresAreBetter ? int.MinValue : int.MaxValue;
                        onlineScoresStructure.highScoreNames[currentScoreGroup, currentIndex] = "";
                        onlineScoresStructure.highScoreDates[currentScoreGroup, currentIndex++] = DateTime.MinValue;
                    }
                    else
                    {
                        //This score already exists in the new list, remove it from the new list and add it again
                        for (int i = index2; i < scoresPerGroup; i++)
                        {
                            if (highScoreNamesToBeMerged[1, i].Length == highScoreNamesToBeMerged[0, index1].Length && highScoreNamesToBeMerged[1, i] == highScoreNamesToBeMerged[0, index1])
                            {
                                highScoreScoresToBeMerged[1, i] = higherScoresAreBetter ? int.MinValue : int.MaxValue;
                                break;
                            }
                        }
                        onlineScoresStructure.highScoreScores[currentScoreGroup, currentIndex] = highScoreScoresToBeMerged[0, index1];
                        onlineScoresStructure.highScoreNames[currentScoreGroup, currentIndex] = highScoreNamesToBeMerged[0, index1];
                        onlineScoresStructure.highScoreDates[currentScoreGroup, currentIndex++] = highScoreDatesToBeMerged[0, index1++];
                    }
                }
                else
                {
                    //If one list has been iterated to the end of the list, pad it out with blanks, rather than with scores already in it
                    if (index2 >= scoresPerGroup)
                    {
                        onlineScoresStructure.highScoreScores[currentScoreGroup, currentIndex] = higherScoresAreBetter ? int.MinValue : int.MaxValue;
                        onlineScoresStructure.highScoreNames[currentScoreGroup, currentIndex] = "";
                        onlineScoresStructure.highScoreDates[currentScoreGroup, currentIndex++] = DateTime.MinValue;
                    }
                    else
                    {
                        //This score already exists in the new list, remove it from the new list and add it again
                        for (int i = index1; i < scoresPerGroup; i++)
                        {
                            if (highScoreNamesToBeMerged[0, i].Length == highScoreNamesToBeMerged[1, index2].Length && highScoreNamesToBeMerged[0, i] == highScoreNamesToBeMerged[1, index2])
                            {
                                highScoreScoresToBeMerged[0, i] = higherScoresAreBetter ? int.MinValue : int.MaxValue;
                                break;
                            }
                        }
                        onlineScoresStructure.highScoreScores[currentScoreGroup, currentIndex] = highScoreScoresToBeMerged[1, index2];
                        onlineScoresStructure.highScoreNames[currentScoreGroup, currentIndex] = highScoreNamesToBeMerged[1, index2];
                        onlineScoresStructure.highScoreDates[currentScoreGroup, currentIndex++] = highScoreDatesToBeMerged[1, index2++];
                    }
                }
            }
        }



        /// <summary>
        /// Only queues the recipient; the worker thread writes and sends the packet.
        /// </summary>
        private static void sendScoreData(NetworkGamer networkGamer)
        {
            //Queue for asynchronous packet writing and sending
            lock (sendDataRecipients) sendDataRecipients.Add(networkGamer);
        }



        /// <summary>
        /// Session callback for a gamer joining. Only remote gamers who have not yet confirmed our
        /// data are queued. Resetting counter restarts the joined or hosting timeout.
        /// </summary>
        private static void gamerJoined(NetworkGamer gamer, bool isLocal)
        {
            //Queue the score to be sent out to this newly connected gamer
            if (!isLocal && gamerTagsWhoHaveBeenSentScores.IndexOf(gamer.Gamertag) == -1)
            {
                //Send out the highscore data to the newly connected computer
                sendScoreData(gamer);
                counter = 1;
            }
        }



        /// <summary>
        /// DateTime.MinValue marks a blank slot in the online table, so a score with that date, or
        /// with MaxValue, is dropped rather than queued. Scores are applied later on the worker
        /// thread.
        /// </summary>
        public static void registerScore(int playerIndex, int scoreGroup, int score, DateTime currentDateTime)
        {
            //Require a valid date time to prevent data corruption
            if (currentDateTime != DateTime.MinValue && currentDateTime != DateTime.MaxValue)
            {
                lock (registerScoreQueue) registerScoreQueue.Add(new RegisterScoreStructure(playerIndex, scoreGroup, score, currentDateTime));
            }
        }



        /// <summary>
        /// A request never downgrades a pending one. Once the state is non-zero, this does nothing
        /// until the current save finishes and Update returns the state to 0.
        /// </summary>
        private static void saveOnlineScores(bool immediately)
        {
            if (OnlineScores.saveRequired == 0)
            {
                OnlineScores.saveRequired = immediately ? 2 : 1;
            }
        }



        public override void Draw(GameTime gameTime)
        {
            //Display diagnostics
            if (Game1.drawPass != Game1.DrawPasses._2DPass || !diagnostics || syncOnlineScores <= 0 || Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Draw(gameTime);
                return;
            }
            Text.drawText("SEARCHING", 0, 128, 648, onlineScoreNetworkState != OnlineScoreNetworkState.Searching ? Color.Gray : Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            if (Network.availableNetworkSessionCollection != null)
            {
                Text.drawText("JOINING " + indexOfGameBeingJoined + "/" + Network.availableNetworkSessionCollection.Count, 0, 318, 648, onlineScoreNetworkState != OnlineScoreNetworkState.Joining ? Color.Gray : Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            }
            else
            {
                Text.drawText("JOINING", 0, 318, 648, Color.Gray, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            }
            Text.drawText("HOSTING", 0, 518, 648, onlineScoreNetworkState != OnlineScoreNetworkState.Hosting ? Color.Gray : Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            Text.drawText("SENDING", 0, 678, 648, sendDataRecipients.Count == 0 ? Color.Gray : Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            Text.drawText("RECEIVING", 0, 818, 648, receiveDataPacketReaders.Count == 0 ? Color.Gray : Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            if (Network.networkSession != null)
            {
                Text.drawText("BYTES<" + Network.networkSession.BytesPerSecondReceived, 0, 128, 668, Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
                Text.drawText("BYTES>" + Network.networkSession.BytesPerSecondSent, 0, 318, 668, Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            }
            // The labels map saveRequired 0 to 3 in order; any other value shows as SAVE.
            Text.drawText("SAVE: " + (OnlineScores.saveRequired == 0 ? "IDLE" : OnlineScores.saveRequired == 1 ? "INPUT" : OnlineScores.saveRequired == 2 ? "WAIT" : "SAVE"), 0, 518, 668, Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            Text.drawText("REC Q: " + receiveDataPacketReaders.Count + " SEND Q: " + sendDataRecipients.Count + " REG Q: " + registerScoreQueue.Count + " #: " + gamerTagsWhoHaveBeenSentScores.Count + "/" + gamerTagsWhoseGamesCannotBeJoined.Count, 0, 678, 668, Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);
            Text.drawText(diagnosticsString, 0, 128, 688, Color.White, Color.Black, diagnosticsTextScale, 1f, SpriteEffects.None);

            base.Draw(gameTime);
        }



        /// <summary>
        /// Callback for code 254. It records the confirming player's gamertag once, so Joining will
        /// not rejoin that host until a new online score clears the list.
        /// </summary>
        private static void onlineScoreDataReceivedConfirmed(PacketReader packetReader, int senderIndex)
        {
            string gamerTag = packetReader.ReadString();

            if (gamerTagsWhoHaveBeenSentScores.IndexOf(gamerTag) == -1)
            {
                gamerTagsWhoHaveBeenSentScores.Add(gamerTag);
            }
            if (diagnostics)
            {
                diagnosticsString = "RC*" + diagnosticsString;
            }
        }



        /// <summary>
        /// Counts filled online slots and unique gamertags. A group counts as filled only when none
        /// of its slots has an empty name.
        /// </summary>
        public static void showOnlineScoreStats()
        {
            List<string> gamerTagList = new List<string>();
            int gamerTagCount = 0;
            int uniqueHighScoresTableCount = 0;
            for (int i = 0; i < scoreGroups; i++)
            {
                bool uniqueHighScoresTable = true;
                for (int j = 0; j < scoresPerGroup; j++)
                {
                    if (onlineScoresStructure.highScoreNames[i,j] != "")
                    {
                        gamerTagCount++;
                        if (gamerTagList.IndexOf(onlineScoresStructure.highScoreNames[i,j]) == -1)
                        {
                            gamerTagList.Add(onlineScoresStructure.highScoreNames[i,j]);
                        }
                    }
                    else
                    {
                        uniqueHighScoresTable = false;
                    }
                }
                if (uniqueHighScoresTable)
                {
                    uniqueHighScoresTableCount++;
                }
            }
            Message.setMessagePlayer("Online Scores Stats", "Groups: " + scoreGroups + " - Scores Per Group: " + scoresPerGroup + " - Slots Filled: " + gamerTagCount + "/" + (scoreGroups * scoresPerGroup) + " - Groups Filled: " + uniqueHighScoresTableCount + " - Unique Gamertags: " + gamerTagList.Count, "OK", "", 0, true, true, null, null);
        }



        /// <summary>
        /// Blacklists the host of the failed join until this console next hosts, then ends sync.
        /// The next enableSync searches again.
        /// </summary>
        private static void failedToJoinOnlineScoresGame()
        {
            gamerTagsWhoseGamesCannotBeJoined.Add(lastGamerTagAttemptedToJoin);
            OnlineScores.disableSync();
        }



        /// <summary>
        /// Dates are formatted once here so drawing does not format them every frame. Blank online
        /// slots, recognised by the worst-possible score, get an empty string. The local lists are
        /// rebuilt to match their current lengths.
        /// </summary>
        public static void setDateStrings()
        {
            for (int i = 0; i < scoreGroups; i++)
            {
                for (int j = 0; j < scoresPerGroup; j++)
                {
                    if (onlineScoresStructure.highScoreScores[i, j] != (higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue))
                    {
                        highScoreDatesAsStrings[i, j] = onlineScoresStructure.highScoreDates[i, j].ToString("dd MMM yyyy");
                    }
                    else
                    {
                        highScoreDatesAsStrings[i, j] = "";
                    }
                }

                localHighScoreDatesAsStrings[i].Clear();
                for (int j = 0; j < onlineScoresStructure.localHighScoreDates[i].Count; j++)
                {
                    localHighScoreDatesAsStrings[i].Add(onlineScoresStructure.localHighScoreDates[i][j].ToString("dd MMM yyyy"));
                }
            }
        }



        //The high score structure
        public struct OnlineScoresStructure
        {
            /// <summary>
            /// Both marker fields hold storageUniqueCode, one before the tables and one after.
            /// </summary>
            public int uniqueCodeTop;

            // array index [score group,total score index][score]
            public int[,] highScoreScores;
            public string[,] highScoreNames;
            public DateTime[,] highScoreDates;

            // array index [score group][total score index]
            public List<int>[] localHighScoreScores;
            public List<string>[] localHighScoreNames;
            public List<DateTime>[] localHighScoreDates; 
            
            public int uniqueCodeBottom;

            /// <summary>
            /// Sizes come from the static fields, so this must only run after the OnlineScores
            /// constructor has set scoreGroups, scoresPerGroup and higherScoresAreBetter. The
            /// parameter only selects this constructor.
            /// </summary>
            public OnlineScoresStructure(bool newInstance)
            {
                this.uniqueCodeTop = storageUniqueCode;
                this.uniqueCodeBottom = storageUniqueCode;

                highScoreScores = new int[scoreGroups, scoresPerGroup];
                highScoreNames = new string[scoreGroups, scoresPerGroup];
                highScoreDates = new DateTime[scoreGroups, scoresPerGroup];

                for (int i = 0; i < scoreGroups; i++)
                {
                    for (int j = 0; j < scoresPerGroup; j++)
                    {
                        highScoreScores[i, j] = higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue;
                        highScoreNames[i, j] = "";
                        highScoreDates[i, j] = DateTime.MinValue;
                    }
                }

                localHighScoreScores = new List<int>[scoreGroups];
                localHighScoreNames = new List<string>[scoreGroups];
                localHighScoreDates = new List<DateTime>[scoreGroups];

                // Local lists start empty and grow as scores are registered; the online grid is
                // full-size from the start.
                for (int i = 0; i < scoreGroups; i++)
                {
                    localHighScoreScores[i] = new List<int>();
                    localHighScoreNames[i] = new List<string>();
                    localHighScoreDates[i] = new List<DateTime>();
                }
            }
        }
    }
}
