// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net (the console's matchmaking and peer
// sessions) and the avatar calls it uses, which MonoGame does not have. There is no online
// service: a search finds nothing, a join fails as for a session that is gone, and a created
// session is a lobby holding only the local gamers. Completions are delivered later, never inside
// the Begin call. Packets are BinaryWriter/BinaryReader data over memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        public bool IsValid { get; private set; }

        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            return StubAsyncResult.Start(callback, state, () => throw new InvalidOperationException("No avatar service is available."));
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result) => StubAsyncResult.End<AvatarDescription>(result);
        /// <summary>
        /// CreateRandom in this stub only marks the description valid and gives it no avatar data,
        /// while XNA fills it with a randomly generated avatar.
        /// </summary>
        public static AvatarDescription CreateRandom() => new AvatarDescription { IsValid = true };
    }
}

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }
    public enum NetworkSessionState { Creating, Lobby, Playing, Ended }
    [Flags] public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3, Chat = 4 }

    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];
        public int Count => values.Length;
        public int? this[int index] { get => values[index]; set => values[index] = value; }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        /// <summary>The written bytes; sending empties the writer.</summary>
        internal byte[] take()
        {
            Flush();
            byte[] data = ((MemoryStream)BaseStream).ToArray();
            BaseStream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        internal void fill(byte[] data)
        {
            BaseStream.SetLength(0);
            BaseStream.Write(data, 0, data.Length);
            BaseStream.Position = 0;
        }
    }

    public class NetworkGamer : Gamer
    {
        public byte Id { get; }
        public bool IsLocal => this is LocalNetworkGamer;
        public bool IsReady { get; set; }
        /// <summary>
        /// Both flags are always false in this stub, unlike XNA, which reports whether the gamer is
        /// speaking or muted through voice chat.
        /// </summary>
        public bool IsTalking => false;
        public bool IsMutedByLocalUser => false;

        internal NetworkGamer(byte id, string gamertag)
        {
            Id = id;
            Gamertag = gamertag;
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly NetworkSession session;
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        public bool IsDataAvailable => inbox.Count > 0;

        internal LocalNetworkGamer(NetworkSession session, byte id, SignedInGamer signedInGamer) : base(id, signedInGamer.Gamertag)
        {
            this.session = session;
        }

        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] packet = data.take();
            foreach (LocalNetworkGamer recipient in session.LocalGamers)
                recipient.inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, packet));
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] packet = data.take();
            if (recipient is LocalNetworkGamer local)
                local.inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(this, packet));
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = inbox.Dequeue();
            data.fill(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        /// <summary>
        /// This does nothing in this stub, unlike XNA, where it turns voice chat with the remote
        /// gamer on or off, so no voice is ever sent here.
        /// </summary>
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable) { }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; }
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public NetworkGamer Gamer { get; }
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; }
        public InviteAcceptedEventArgs(SignedInGamer gamer) { Gamer = gamer; }
    }

    public class AvailableNetworkSession
    {
        public string HostGamertag { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection() : base(new List<AvailableNetworkSession>()) { }
        public void Dispose() { }
    }

    public class NetworkSession : IDisposable
    {
        /// <summary>Never raised: there is no service to send invites.</summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private int gamersAnnounced = 0;

        public ReadOnlyCollection<NetworkGamer> AllGamers => allGamers.AsReadOnly();
        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers => localGamers.AsReadOnly();
        public ReadOnlyCollection<NetworkGamer> RemoteGamers => new List<NetworkGamer>().AsReadOnly();
        public NetworkSessionState SessionState { get; private set; } = NetworkSessionState.Lobby;
        public NetworkSessionProperties SessionProperties { get; }
        public bool IsHost => true;
        public bool IsEveryoneReady => allGamers.TrueForAll(g => g.IsReady);
        public bool AllowJoinInProgress { get; set; }
        public bool AllowHostMigration { get; set; }
        /// <summary>
        /// Both simulation settings are only stored in this stub; XNA applies them to the packets
        /// it sends, delaying or dropping them, while here a packet reaches the inbox at once.
        /// </summary>
        public TimeSpan SimulatedLatency { get; set; }
        public float SimulatedPacketLoss { get; set; }
        /// <summary>
        /// Both traffic figures are always zero in this stub, unlike XNA, which measures the
        /// session's traffic.
        /// </summary>
        public int BytesPerSecondReceived => 0;
        public int BytesPerSecondSent => 0;

        private NetworkSession(IEnumerable<SignedInGamer> gamers, NetworkSessionProperties properties)
        {
            SessionProperties = properties ?? new NetworkSessionProperties();
            foreach (SignedInGamer gamer in gamers)
            {
                if (gamer == null) continue;
                LocalNetworkGamer local = new LocalNetworkGamer(this, (byte)allGamers.Count, gamer);
                localGamers.Add(local);
                allGamers.Add(local);
            }
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // sessionType, maxGamers and privateGamerSlots are ignored in this stub, while XNA
            // uses them to set up the session.
            return StubAsyncResult.Start(callback, asyncState, () => new NetworkSession(localGamers, sessionProperties), 100);
        }

        public static NetworkSession EndCreate(IAsyncResult result) => StubAsyncResult.End<NetworkSession>(result);

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return StubAsyncResult.Start(callback, asyncState, () => new AvailableNetworkSessionCollection(), 100);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result) => StubAsyncResult.End<AvailableNetworkSessionCollection>(result);

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return StubAsyncResult.Start(callback, asyncState, () => throw new InvalidOperationException("The session is no longer available."), 100);
        }

        public static NetworkSession EndJoin(IAsyncResult result) => StubAsyncResult.End<NetworkSession>(result);

        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            return StubAsyncResult.Start(callback, asyncState, () => throw new InvalidOperationException("The session is no longer available."), 100);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result) => StubAsyncResult.End<NetworkSession>(result);

        /// <summary>Raises GamerJoined for gamers not yet announced.</summary>
        public void Update()
        {
            while (gamersAnnounced < allGamers.Count)
                GamerJoined?.Invoke(this, new GamerJoinedEventArgs(allGamers[gamersAnnounced++]));
        }

        public void ResetReady()
        {
            foreach (NetworkGamer gamer in allGamers) gamer.IsReady = false;
        }

        public void Dispose()
        {
            if (SessionState == NetworkSessionState.Ended) return;
            SessionState = NetworkSessionState.Ended;
            foreach (NetworkGamer gamer in allGamers) GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer));
        }
    }
}
