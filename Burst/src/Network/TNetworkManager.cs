using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Burst.Network
{
    public delegate void TAsyncEndHandler(IAsyncResult ar);

    public delegate void TIncomingPacketHandler(int packetType, NetworkGamer sender, PacketReader packetReader);

    public delegate void TOutcomingPacketHandler();

    /// <summary>
    /// Hosts, finds, joins and leaves one network session and pumps its packets. Each host, find or
    /// join ends in a later Update, which raises the matching end event; Session or
    /// AvailableSessions is null if the operation failed.
    /// </summary>
    public class TNetworkManager
    {
        #region Fields

        private NetworkSession mSession;

        private AvailableNetworkSessionCollection mAvailableSessions;

        private LocalNetworkGamer mLocalNetworkGamer;

        private PacketWriter mPacketWriter = new PacketWriter();

        private PacketReader mPacketReader = new PacketReader();

        private TMessageLogger mDisplayMessageLogger = new TMessageLogger();

        private int mMaxGamer = 4;

        private IAsyncResult mHostResult;

        private IAsyncResult mFindResult;

        private IAsyncResult mJoinResult;

        #endregion

        #region Events

        public event TAsyncEndHandler HostGameEndEvent;

        public event TAsyncEndHandler FindGameEndEvent;

        public event TAsyncEndHandler JoinGameEndEvent;

        /// <summary>
        /// Raised for each received packet after its leading int packet type has been read.
        /// </summary>
        public event TIncomingPacketHandler IncomingPacketEvent;

        /// <summary>
        /// Raised once per Update, before receiving, to let the game send its packets.
        /// </summary>
        public event TOutcomingPacketHandler OutcomingPacketEvent;

        #endregion

        #region Session methods

        public void HostGame(NetworkSessionType sessionType, SignedInGamer[] localGamers)
        {
            LeaveGame();
            mHostResult = NetworkSession.BeginCreate(sessionType, localGamers, mMaxGamer, 0, null, null, null);
        }

        public void FindGame(NetworkSessionType sessionType)
        {
            mFindResult = NetworkSession.BeginFind(sessionType, 1, null, null, null);
        }

        public void JoinGame(int sessionIndex)
        {
            LeaveGame();
            mJoinResult = NetworkSession.BeginJoin(mAvailableSessions[sessionIndex], null, null);
        }

        public void LeaveGame()
        {
            if (mSession != null)
            {
                mSession.Dispose();
                mSession = null;
            }
            mLocalNetworkGamer = null;
        }

        #endregion

        #region Update

        /// <summary>
        /// Once LocalNetworkGamer is set: lets the game send, updates the session (raising its
        /// events) and hands every packet waiting for LocalNetworkGamer to IncomingPacketEvent.
        /// Then ends the host, find or join operations that have completed.
        /// </summary>
        public void Update()
        {
            if (mSession != null && mLocalNetworkGamer != null)
            {
                if (OutcomingPacketEvent != null)
                {
                    OutcomingPacketEvent();
                }

                mSession.Update();

                // A handler may leave the session, which clears the local gamer.
                while (mLocalNetworkGamer != null && mLocalNetworkGamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    if (mLocalNetworkGamer.ReceiveData(mPacketReader, out sender) >= sizeof(int))
                    {
                        int packetType = mPacketReader.ReadInt32();
                        if (IncomingPacketEvent != null)
                        {
                            IncomingPacketEvent(packetType, sender, mPacketReader);
                        }
                    }
                }
            }

            EndOperations();
        }

        private void EndOperations()
        {
            IAsyncResult result;
            if (TakeCompleted(ref mHostResult, out result))
            {
                mSession = EndOperation(NetworkSession.EndCreate, result);
                HostGameEndEvent?.Invoke(result);
            }

            if (TakeCompleted(ref mFindResult, out result))
            {
                mAvailableSessions = EndOperation(NetworkSession.EndFind, result);
                FindGameEndEvent?.Invoke(result);
            }

            if (TakeCompleted(ref mJoinResult, out result))
            {
                mSession = EndOperation(NetworkSession.EndJoin, result);
                JoinGameEndEvent?.Invoke(result);
            }
        }

        /// <summary>
        /// Takes a completed operation out of its pending field.
        /// </summary>
        private static bool TakeCompleted(ref IAsyncResult pending, out IAsyncResult result)
        {
            result = pending;
            if (result == null || !result.IsCompleted)
            {
                return false;
            }
            pending = null;
            return true;
        }

        /// <summary>
        /// The operation's result, or null when it failed.
        /// </summary>
        private static T EndOperation<T>(Func<IAsyncResult, T> end, IAsyncResult result) where T : class
        {
            try
            {
                return end(result);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        #endregion

        #region Properties

        public NetworkSession Session
        {
            get { return mSession; }
        }

        public AvailableNetworkSessionCollection AvailableSessions
        {
            get { return mAvailableSessions; }
            set { mAvailableSessions = value; }
        }

        public int AvailableSessionCount
        {
            get { return (mAvailableSessions != null) ? mAvailableSessions.Count : 0; }
        }

        /// <summary>
        /// The gamer whose packets Update receives; Update pumps nothing until it is set.
        /// </summary>
        public LocalNetworkGamer LocalNetworkGamer
        {
            get { return mLocalNetworkGamer; }
            set { mLocalNetworkGamer = value; }
        }

        /// <summary>
        /// The shared writer for outgoing packets; SendData empties it.
        /// </summary>
        public PacketWriter PacketWriter
        {
            get { return mPacketWriter; }
        }

        public int MaxGamer
        {
            get { return mMaxGamer; }
            set { mMaxGamer = value; }
        }

        public TMessageLogger DisplayMessageLogger
        {
            get { return mDisplayMessageLogger; }
        }

        #endregion
    }
}
