// Stands in for the console's network session service (Microsoft.Xna.Framework.Net) in this process
// only: each NetworkSession is one machine's view of a shared session. A session created here can be
// found and joined here; sent packets go straight into the receiving gamers' queues, in order; and,
// as on the console, session events are raised by the receiving view's Update.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// All sessions live in one static list of Core objects, guarded by a lock, and every
    /// NetworkSession on a Core holds its own NetworkGamer view of each Member, so a gamer appears
    /// once per machine but shares one id and ready flag. Joins, leaves, host changes and the end
    /// of a session are queued on each machine and raised only when that machine calls Update.
    /// SendData hands the same byte array to every matching local inbox on all machines. Create,
    /// Find and Join run through Complete, which finishes them before Begin returns.
    /// </summary>
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }

    public enum NetworkSessionState
    {
        Creating,
        Lobby,
        Playing,
        Ended,
    }

    /// <summary>
    /// Delivery in this process is always reliable and in order, whatever the options.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
    }

    public class NetworkSessionProperties
    {
        private int?[] mValues = new int?[8];

        public int? this[int index]
        {
            get { return mValues[index]; }
            set { mValues[index] = value; }
        }

        /// <summary>
        /// True when every value set in the search is equal here.
        /// </summary>
        internal bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; search != null && i < mValues.Length; i++)
            {
                if (search.mValues[i].HasValue && search.mValues[i] != mValues[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        internal GamerCollection(List<T> gamers) : base(gamers) { }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        public HostChangedEventArgs(NetworkGamer oldHost, NetworkGamer newHost) { OldHost = oldHost; NewHost = newHost; }
        public NetworkGamer OldHost { get; private set; }
        public NetworkGamer NewHost { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } set { BaseStream.Position = value; } }

        public void Write(Vector2 value) { Write(value.X); Write(value.Y); }
        public void Write(Vector3 value) { Write(value.X); Write(value.Y); Write(value.Z); }

        /// <summary>
        /// The written bytes; the writer is emptied for the next packet, as SendData does.
        /// </summary>
        internal byte[] TakeData()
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

        public int Length { get { return (int)BaseStream.Length; } }
        public int Position { get { return (int)BaseStream.Position; } set { BaseStream.Position = value; } }

        public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }

        internal void Fill(byte[] data)
        {
            BaseStream.SetLength(0);
            BaseStream.Write(data, 0, data.Length);
            BaseStream.Position = 0;
        }
    }

    /// <summary>
    /// One gamer as seen by one machine's session view; the shared state lives in its Member.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        internal NetworkSession mSession;
        internal NetworkSession.Member mMember;

        internal NetworkGamer(NetworkSession session, NetworkSession.Member member)
        {
            mSession = session;
            mMember = member;
            Gamertag = member.mSignedInGamer.Gamertag;
        }

        public byte Id { get { return mMember.mId; } }
        public bool IsLocal { get { return mMember.mMachine == mSession; } }
        public bool IsHost { get { return mSession.mCore.mHost == mMember; } }
        public bool IsReady { get { return mMember.mIsReady; } set { mMember.mIsReady = value; } }
        public NetworkSession Session { get { return mSession; } }

        /// <summary>
        /// Packets reach every gamer of this process at once.
        /// </summary>
        public TimeSpan RoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private struct Packet
        {
            public byte[] Data;
            public NetworkGamer Sender;
        }

        private Queue<Packet> mInbox = new Queue<Packet>();

        internal LocalNetworkGamer(NetworkSession session, NetworkSession.Member member) : base(session, member) { }

        public bool IsDataAvailable { get { return mInbox.Count > 0; } }

        /// <summary>
        /// Sends to every gamer of the session, this one included.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();
            foreach (NetworkSession machine in mSession.mCore.mMachines)
            {
                NetworkGamer sender = machine.FindView(mMember);
                foreach (LocalNetworkGamer gamer in machine.LocalGamers)
                {
                    if (sender != null && (recipient == null || recipient.mMember == gamer.mMember))
                    {
                        gamer.mInbox.Enqueue(new Packet { Data = bytes, Sender = sender });
                    }
                }
            }
        }

        /// <summary>
        /// Puts the oldest packet into the reader (from position 0) and returns its size, or 0 and
        /// no sender when none is waiting.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet = (mInbox.Count > 0) ? mInbox.Dequeue() : new Packet { Data = new byte[0] };
            data.Fill(packet.Data);
            sender = packet.Sender;
            return packet.Data.Length;
        }
    }

    public class AvailableNetworkSession
    {
        internal NetworkSession.Core mCore;
        internal List<SignedInGamer> mLocalGamers;

        internal AvailableNetworkSession(NetworkSession.Core core, List<SignedInGamer> localGamers)
        {
            mCore = core;
            mLocalGamers = localGamers;
        }

        public string HostGamertag { get { return mCore.mHost.mSignedInGamer.Gamertag; } }
        public int CurrentGamerCount { get { return mCore.mMembers.Count; } }
        public int OpenPublicGamerSlots { get { return mCore.OpenPublicSlots; } }
        public int OpenPrivateGamerSlots { get { return mCore.mPrivateSlots; } }
        public NetworkSessionProperties SessionProperties { get { return mCore.mProperties; } }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(List<AvailableNetworkSession> sessions) : base(sessions) { }
    }

    public sealed class NetworkSession : IDisposable
    {
        #region Shared session state

        /// <summary>
        /// What all machines of one session share.
        /// </summary>
        internal sealed class Core
        {
            internal NetworkSessionType mType;
            internal int mMaxGamers;
            internal int mPrivateSlots;
            internal NetworkSessionProperties mProperties;
            internal NetworkSessionState mState = NetworkSessionState.Lobby;
            internal bool mAllowJoinInProgress;
            internal bool mAllowHostMigration;
            internal List<NetworkSession> mMachines = new List<NetworkSession>();
            internal List<Member> mMembers = new List<Member>();
            internal Member mHost;
            internal byte mNextId;

            internal int OpenPublicSlots
            {
                get { return Math.Max(0, mMaxGamers - mPrivateSlots - mMembers.Count); }
            }

            internal bool IsJoinable(int gamerCount)
            {
                return mState != NetworkSessionState.Ended && OpenPublicSlots >= gamerCount
                    && (mState == NetworkSessionState.Lobby || mAllowJoinInProgress);
            }

            internal void End()
            {
                mState = NetworkSessionState.Ended;
                lock (sCores)
                {
                    sCores.Remove(this);
                }
                foreach (NetworkSession machine in mMachines)
                {
                    machine.mEvents.Enqueue(new NetworkSessionEndedEventArgs());
                }
            }
        }

        /// <summary>
        /// One gamer of the session: who it is, the machine it plays on, whether it is ready.
        /// </summary>
        internal sealed class Member
        {
            internal byte mId;
            internal SignedInGamer mSignedInGamer;
            internal NetworkSession mMachine;
            internal bool mIsReady;
        }

        private static List<Core> sCores = new List<Core>();

        #endregion

        internal Core mCore;
        private List<NetworkGamer> mAllGamers = new List<NetworkGamer>();
        private List<LocalNetworkGamer> mLocalGamers = new List<LocalNetworkGamer>();
        private GamerCollection<NetworkGamer> mAllGamersView;
        private GamerCollection<LocalNetworkGamer> mLocalGamersView;
        private Queue<EventArgs> mEvents = new Queue<EventArgs>();
        private bool mIsDisposed;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        private NetworkSession(Core core, IEnumerable<SignedInGamer> localGamers)
        {
            mCore = core;
            mAllGamersView = new GamerCollection<NetworkGamer>(mAllGamers);
            mLocalGamersView = new GamerCollection<LocalNetworkGamer>(mLocalGamers);
            // A joining machine first sees everyone already there join, then its own gamers.
            foreach (Member member in core.mMembers)
            {
                AddView(member);
            }
            core.mMachines.Add(this);
            foreach (SignedInGamer signedInGamer in localGamers)
            {
                Member member = new Member { mId = core.mNextId++, mSignedInGamer = signedInGamer, mMachine = this };
                core.mMembers.Add(member);
                foreach (NetworkSession machine in core.mMachines)
                {
                    machine.AddView(member);
                }
            }
        }

        #region Properties

        public GamerCollection<NetworkGamer> AllGamers { get { return mAllGamersView; } }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return mLocalGamersView; } }
        public NetworkGamer Host { get { return FindView(mCore.mHost); } }
        public bool IsHost { get { return mCore.mHost != null && mCore.mHost.mMachine == this; } }
        public NetworkSessionState SessionState { get { return mCore.mState; } }
        public NetworkSessionProperties SessionProperties { get { return mCore.mProperties; } }
        public bool AllowJoinInProgress { get { return mCore.mAllowJoinInProgress; } set { mCore.mAllowJoinInProgress = value; } }

        /// <summary>
        /// Off by default, as on the console: the session ends when its host leaves.
        /// </summary>
        public bool AllowHostMigration { get { return mCore.mAllowHostMigration; } set { mCore.mAllowHostMigration = value; } }

        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in mAllGamers)
                {
                    if (!gamer.IsReady)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        #endregion

        #region Methods

        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer gamer in mAllGamers)
            {
                if (gamer.Id == gamerId)
                {
                    return gamer;
                }
            }
            return null;
        }

        public void StartGame()
        {
            CheckHost();
            mCore.mState = NetworkSessionState.Playing;
        }

        /// <summary>
        /// Back to the lobby; every gamer becomes not ready.
        /// </summary>
        public void EndGame()
        {
            CheckHost();
            mCore.mState = NetworkSessionState.Lobby;
            foreach (Member member in mCore.mMembers)
            {
                member.mIsReady = false;
            }
        }

        /// <summary>
        /// Raises the events queued for this machine since the last Update.
        /// </summary>
        public void Update()
        {
            while (mEvents.Count > 0)
            {
                EventArgs e = mEvents.Dequeue();
                if (e is GamerJoinedEventArgs) { GamerJoined?.Invoke(this, (GamerJoinedEventArgs)e); }
                else if (e is GamerLeftEventArgs) { GamerLeft?.Invoke(this, (GamerLeftEventArgs)e); }
                else if (e is HostChangedEventArgs) { HostChanged?.Invoke(this, (HostChangedEventArgs)e); }
                else { SessionEnded?.Invoke(this, (NetworkSessionEndedEventArgs)e); }
            }
        }

        /// <summary>
        /// Leaves the session: the others see this machine's gamers leave, and the session ends if
        /// the host left (unless host migration is allowed and someone remains).
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }
            mIsDisposed = true;

            Core core = mCore;
            core.mMachines.Remove(this);
            Member oldHost = core.mHost;
            foreach (LocalNetworkGamer gamer in mLocalGamers)
            {
                core.mMembers.Remove(gamer.mMember);
            }

            bool hostLeft = oldHost.mMachine == this;
            bool migrate = hostLeft && core.mAllowHostMigration && core.mMembers.Count > 0;
            if (migrate)
            {
                core.mHost = core.mMembers[0];
            }

            foreach (NetworkSession machine in core.mMachines)
            {
                NetworkGamer oldHostView = machine.FindView(oldHost);
                foreach (LocalNetworkGamer gamer in mLocalGamers)
                {
                    NetworkGamer view = machine.FindView(gamer.mMember);
                    machine.mAllGamers.Remove(view);
                    machine.mEvents.Enqueue(new GamerLeftEventArgs(view));
                }
                if (migrate)
                {
                    machine.mEvents.Enqueue(new HostChangedEventArgs(oldHostView, machine.FindView(core.mHost)));
                }
            }

            if (core.mState != NetworkSessionState.Ended && ((hostLeft && !migrate) || core.mMachines.Count == 0))
            {
                core.End();
            }
        }

        internal NetworkGamer FindView(Member member)
        {
            foreach (NetworkGamer gamer in mAllGamers)
            {
                if (gamer.mMember == member)
                {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds this machine's view of a gamer and queues its GamerJoined.
        /// </summary>
        private NetworkGamer AddView(Member member)
        {
            NetworkGamer gamer;
            if (member.mMachine == this)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(this, member);
                mLocalGamers.Add(local);
                gamer = local;
            }
            else
            {
                gamer = new NetworkGamer(this, member);
            }
            mAllGamers.Add(gamer);
            mEvents.Enqueue(new GamerJoinedEventArgs(gamer));
            return gamer;
        }

        private void CheckHost()
        {
            if (!IsHost)
            {
                throw new InvalidOperationException("Only the host can start or end the game.");
            }
        }

        #endregion

        #region Create, find and join (they complete at once)

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties,
            AsyncCallback callback, object asyncState)
        {
            return Complete(() =>
            {
                List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
                if (gamers.Count == 0 || gamers.Count > maxGamers || privateGamerSlots > maxGamers)
                {
                    throw new ArgumentException("A session needs 1 to maxGamers local gamers.");
                }

                Core core = new Core
                {
                    mType = sessionType,
                    mMaxGamers = maxGamers,
                    mPrivateSlots = privateGamerSlots,
                    mProperties = sessionProperties ?? new NetworkSessionProperties(),
                };
                NetworkSession session = new NetworkSession(core, gamers);
                core.mHost = core.mMembers[0];
                lock (sCores)
                {
                    sCores.Add(core);
                }
                return session;
            }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// Lists the joinable sessions of this process; the first maxLocalGamers signed-in gamers
        /// not already playing in one (those play on another machine) will join.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Complete(() =>
            {
                List<SignedInGamer> gamers = new List<SignedInGamer>();
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamers.Count < maxLocalGamers && !IsPlaying(gamer))
                    {
                        gamers.Add(gamer);
                    }
                }
                if (gamers.Count == 0)
                {
                    throw new InvalidOperationException("No gamer is signed in.");
                }

                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                lock (sCores)
                {
                    foreach (Core core in sCores)
                    {
                        if (core.mType == sessionType && core.IsJoinable(gamers.Count) && core.mProperties.Matches(searchProperties))
                        {
                            found.Add(new AvailableNetworkSession(core, gamers));
                        }
                    }
                }
                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        private static bool IsPlaying(SignedInGamer gamer)
        {
            lock (sCores)
            {
                return sCores.Exists(core => core.mMembers.Exists(member => member.mSignedInGamer == gamer));
            }
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Complete(() =>
            {
                lock (sCores)
                {
                    Core core = availableSession.mCore;
                    if (!sCores.Contains(core) || !core.IsJoinable(availableSession.mLocalGamers.Count))
                    {
                        throw new InvalidOperationException("The session can no longer be joined.");
                    }
                    return new NetworkSession(core, availableSession.mLocalGamers);
                }
            }, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// Unlike XNA, where these operations finish later, the work runs here on the calling
        /// thread and the callback is invoked before Begin returns. A failure such as a full
        /// session is kept in the task and thrown by the matching End call rather than by Begin.
        /// </summary>
        private static IAsyncResult Complete<T>(Func<T> operation, AsyncCallback callback, object asyncState)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>(asyncState);
            try
            {
                source.SetResult(operation());
            }
            catch (Exception e)
            {
                source.SetException(e);
            }
            callback?.Invoke(source.Task);
            return source.Task;
        }

        /// <summary>
        /// Returns the operation's result or throws its exception.
        /// </summary>
        private static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        #endregion
    }
}
