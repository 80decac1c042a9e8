/*
 * Connects a multiplayer session to the game world. It writes outgoing game messages and applies
 * incoming ones to network controllers, the world, and the slot tables kept in TStatics. It hooks
 * the session's join, leave and host-change events and the network manager's incoming-packet
 * event. Every message starts with an int packet type written by CreatePacket, followed by fields
 * that the matching Receive method reads back in the same order. Gamer, tag, profile, avatar, team
 * and match-record data sit in parallel TStatics arrays indexed by a slot number that the host
 * hands out. Construct the handler once the session exists, and call OnDestroy before discarding
 * it.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Burst.Network;
using Burst.Game;
using Burst.System;
using Burst.Scene;
using Burst.Avatar;
using SnowWar.GameState;

namespace SnowWar.Game
{
    /// <summary>
    /// The constructor registers each instance on the game world as its message handler, so world
    /// code reaches the Broadcast methods through that reference.
    /// </summary>
    class TNetworkGameMessageHandler
    {
        TNetworkManager mNetworkManager;
        NetworkSession mSession;
        TMultiplayGameState mGameState;
        TGameWorld mGameWorld;
        StringBuilder mStringBuilder;
        /// <summary>
        /// Indexed by packet type minus Movement, so the entry order must match the TPacketType
        /// enum from Movement onward; any mismatch hands packets to the wrong reader, which then
        /// misreads their fields.
        /// </summary>
        TReceivePacketFunction[] mReceivePacketFunctions;

        /// <summary>
        /// Records whether the session events were subscribed, so OnDestroy only removes handlers
        /// the constructor actually added.
        /// </summary>
        bool mHasHookSessionEvents;

        #region Constructors & Destructor

        public TNetworkGameMessageHandler(TNetworkManager networkManager,
            TMultiplayGameState gameState, TGameWorld gameWorld)
        {
            // Shared by the session event handlers, which clear it before building each log line.
            mStringBuilder = new StringBuilder();

            mNetworkManager = networkManager;
            mSession = mNetworkManager.Session;
            mGameState = gameState;
            mGameWorld = gameWorld;

            // Marks the world as networked and mirrors the session's host role; OnDestroy resets
            // all three values.
            mGameWorld.IsNetworkGame = true;
            mGameWorld.NetworkGameMessageHandler = this;
            mGameWorld.IsHost = mSession.IsHost;

            if (mSession != null)
            {
                mSession.GamerJoined += OnGamerJoined;
                mSession.GamerLeft += OnGamerLeft;
                mSession.HostChanged += OnHostChanged;

                mHasHookSessionEvents = true;
            }

            // These two subscriptions are made whether or not a session was present; OnDestroy
            // removes them whenever the manager is non-null.
            mNetworkManager.OutcomingPacketEvent += OnOutcomingPackets;
            mNetworkManager.IncomingPacketEvent += OnIncomingPackets;

            // Initialize the packet receiving function list.
            mReceivePacketFunctions = new TReceivePacketFunction[]
            {
                ReceiveMovement,
                ReceiveCommonAction,
                ReceiveMakeSnowball,
                ReceiveDodge,
                ReceiveHurt,
                ReceiveChangeTarget,
                ReceiveCreateBullet,
                ReceiveCreateItem,
                ReceiveGetItem,

                ReceiveGameInfo,
                ReceiveRequestGameInfo,
                ReceiveRankingData,
                ReceiveChangeAnimation,
                ReceiveChangeTeam,
                ReceiveGamerIndex,
                ReceiveAvatarData,
            };
        }

        /// <summary>
        /// Undoes the constructor's registration. Until this runs, the session and manager events
        /// keep references to this handler and keep dispatching packets to it.
        /// </summary>
        public void OnDestroy()
        {
            mGameWorld.IsNetworkGame = false;
            mGameWorld.NetworkGameMessageHandler = null;
            mGameWorld.IsHost = false;

            if (mNetworkManager != null)
            {
                if (mSession != null && mHasHookSessionEvents)
                {
                    mSession.GamerJoined -= OnGamerJoined;
                    mSession.GamerLeft -= OnGamerLeft;
                    mSession.HostChanged -= OnHostChanged;
                }

                mNetworkManager.OutcomingPacketEvent -= OnOutcomingPackets;
                mNetworkManager.IncomingPacketEvent -= OnIncomingPackets;
            }
        }

        #endregion

        #region Network Event

        /// <summary>
        /// Logs the join, then keeps the slot tables in step with the session membership.
        /// </summary>
        private void OnGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            THelper.ClearStringBuilder(mStringBuilder);
            mStringBuilder.Append(e.Gamer.Gamertag);
            mStringBuilder.Append(" joined game");
            mNetworkManager.DisplayMessageLogger.AddMessage(mStringBuilder.ToString());

            // A non-host joiner causes this machine to send a RequestGameInfo packet to the
            // session host, which answers with slot indexes, avatars, teams and records.
            if (!e.Gamer.IsHost)
            {
                SendRequestGamerInfo();
            }

            // Only the host assigns slots, and only for a gamer not yet in the table; the slot
            // comes from TStatics.GetMinNetworkGamerIndex.
            if (mSession.IsHost && !TStatics.IsNetworkGamerExist(e.Gamer))
            {
                int minIndex = TStatics.GetMinNetworkGamerIndex();
                SetNetworkGamer(minIndex, e.Gamer);
            }
        }

        /// <summary>
        /// Clears every slot that holds the departed gamer, together with its avatar entity; that
        /// slot's tag, profile, team and record entries are left as they were.
        /// </summary>
        private void OnGamerLeft(object sender, GamerLeftEventArgs e)
        {
            THelper.ClearStringBuilder(mStringBuilder);
            mStringBuilder.Append(e.Gamer.Gamertag);
            mStringBuilder.Append(" left game");
            mNetworkManager.DisplayMessageLogger.AddMessage(mStringBuilder.ToString());

            for (int i = 0; i < TStatics.sNetworkGamers.Length; i++)
            {
                if (TStatics.sNetworkGamers[i] == e.Gamer)
                {
                    TStatics.sNetworkGamers[i] = null;
                    TStatics.sAvatarEntities[i] = null;
                }
            }
        }

        /// <summary>
        /// Only writes a log line; no slot or host state is changed here.
        /// </summary>
        private void OnHostChanged(object sender, HostChangedEventArgs e)
        {
            THelper.ClearStringBuilder(mStringBuilder);
            mStringBuilder.Append("Host changed from ");
            mStringBuilder.Append(e.OldHost.Gamertag);
            mStringBuilder.Append(" to ");
            mStringBuilder.Append(e.NewHost.Gamertag);
            mNetworkManager.DisplayMessageLogger.AddMessage(mStringBuilder.ToString());
        }

        /// <summary>
        /// Registered on the manager's outgoing-packet event but does no work.
        /// </summary>
        private void OnOutcomingPackets()
        {
        }

        /// <summary>
        /// Maps a raw type onto the delegate table. For example, Movement goes to index 0 and
        /// CommonAction to index 1. Types below Movement or at or above TypeCount are not handled
        /// by this class.
        /// </summary>
        private void OnIncomingPackets(int packetType, NetworkGamer sender, PacketReader packetReader)
        {
            TPacketType type = (TPacketType)packetType;

            if (type >= TPacketType.Movement && type < TPacketType.TypeCount)
            {
                mReceivePacketFunctions[(int)type - (int)TPacketType.Movement](sender, packetReader);
            }
        }

        #endregion

        /// <summary>
        /// Writes the type into the network manager's single shared PacketWriter and returns it.
        /// Callers append their fields and send before starting another packet; XNA's SendData
        /// empties the writer once it has sent.
        /// </summary>
        PacketWriter CreatePacket(TPacketType packetType)
        {
            PacketWriter packetWriter = mNetworkManager.PacketWriter;
            packetWriter.Write((int)packetType);

            return packetWriter;
        }

        /// <summary>
        /// Assumes the session has at least one local gamer; all sends go out as that gamer.
        /// </summary>
        public LocalNetworkGamer GetLocalGamer()
        {
            return mNetworkManager.Session.LocalGamers[0];
        }

        /// <summary>
        /// Sends a packet that holds only its type, reliably, to every gamer in the session.
        /// </summary>
        public void BroadcastMessage(TPacketType packetType)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(packetType);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Field order (position, direction, speed, hp, snowball count) must match ReceiveMovement.
        /// InOrder delivery may drop packets and discards ones that arrive late, which suits state
        /// that the next update replaces.
        /// </summary>
        public void BroadcastMovement(Vector3 position, Vector2 direction, float speed,
            int hp, int snowballCount)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.Movement);

            packetWriter.Write(position);
            packetWriter.Write(direction);
            packetWriter.Write(speed);
            packetWriter.Write(hp);
            packetWriter.Write(snowballCount);

            localGamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        /// <summary>
        /// Applies only to remote senders that have a controller, and reads the fields only in that
        /// case. The sender's round-trip time is passed in seconds; for example, 120 ms becomes
        /// 0.12f.
        /// </summary>
        public void ReceiveMovement(NetworkGamer sender, PacketReader packetReader)
        {
            if (!sender.IsLocal && mGameState != null)
            {
                TNetworkController networkController = mGameState.GetNetworkController(sender.Id);
                if (networkController != null)
                {
                    Vector3 position = packetReader.ReadVector3();
                    Vector2 direction = packetReader.ReadVector2();
                    float speed = packetReader.ReadSingle();
                    int hp = packetReader.ReadInt32();
                    int snowballCount = packetReader.ReadInt32();
                    
                    networkController.ReceiveMovement(position, direction, speed, hp, /*from TimeSpan to seconds*/(float)sender.RoundtripTime.TotalSeconds, snowballCount);
                }
            }
        }

        /// <summary>
        /// The state index is an int that the receiving controller interprets; InOrder delivery
        /// means a dropped action is not resent.
        /// </summary>
        public void BroadcastCommonAction(int stateIndex)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.CommonAction);

            packetWriter.Write(stateIndex);

            localGamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        /// <summary>
        /// Reads the payload before checking the sender, then forwards it to the sender's
        /// controller if that controller exists.
        /// </summary>
        public void ReceiveCommonAction(NetworkGamer sender, PacketReader packetReader)
        {
            int stateIndex = packetReader.ReadInt32();

            if (!sender.IsLocal && mGameState != null)
            {
                TNetworkController networkController = mGameState.GetNetworkController(sender.Id);
                if (networkController != null)
                {
                    networkController.ReceiveCommonAction(stateIndex);
                }
            }
        }

        /// <summary>
        /// Carries no payload; the type alone tells receivers to call ReceiveCreateSnowball on the
        /// sender's controller.
        /// </summary>
        public void BroadcastMakeSnowball()
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.MakeSnowball);

            localGamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        public void ReceiveMakeSnowball(NetworkGamer sender, PacketReader packetReader)
        {
            if (!sender.IsLocal && mGameState != null)
            {
                TNetworkController networkController = mGameState.GetNetworkController(sender.Id);
                if (networkController != null)
                {
                    networkController.ReceiveCreateSnowball();
                }
            }
        }

        /// <summary>
        /// Sends the dodge start position and direction; field order must match ReceiveDodge.
        /// </summary>
        public void BroadcastDodge(Vector3 position, Vector2 direction)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.Dodge);

            packetWriter.Write(position);
            packetWriter.Write(direction);

            localGamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        /// <summary>
        /// Both fields are read before the sender check, so the reader is positioned past them on
        /// every path.
        /// </summary>
        public void ReceiveDodge(NetworkGamer sender, PacketReader packetReader)
        {
            Vector3 position = packetReader.ReadVector3();
            Vector2 direction = packetReader.ReadVector2();

            if (!sender.IsLocal && mGameState != null)
            {
                TNetworkController networkController = mGameState.GetNetworkController(sender.Id);
                if (networkController != null)
                {
                    networkController.ReceiveDodge(position, direction);
                }
            }
        }

        /// <summary>
        /// Reports that the sending gamer's character was hurt. The attacker travels as a gamer ID
        /// and is resolved on each receiver.
        /// </summary>
        public void BroadcastHurt(int attackerID, float damage, float powerFactor, Vector3 velocity)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.Hurt);

            packetWriter.Write(attackerID);
            packetWriter.Write(damage);
            packetWriter.Write(powerFactor);
            packetWriter.Write(velocity);

            localGamer.SendData(packetWriter, SendDataOptions.InOrder);
        }

        /// <summary>
        /// The hurt is applied to the sender's controller. It is dropped if the sender has no
        /// controller or if GetCharacterByGamerID cannot resolve the attacker ID.
        /// </summary>
        public void ReceiveHurt(NetworkGamer sender, PacketReader packetReader)
        {
            int attackerID = packetReader.ReadInt32();
            float damage = packetReader.ReadSingle();
            float powerFactor = packetReader.ReadSingle();
            Vector3 velocity = packetReader.ReadVector3();
            
            if (!sender.IsLocal && mGameState != null)
            {
                TNetworkController networkController = mGameState.GetNetworkController(sender.Id);
                if (networkController != null)
                {
                    TCharacter attacker = mGameWorld.GetCharacterByGamerID(attackerID);

                    if (attacker != null)
                    {
                        networkController.ReceiveHurt(attacker, damage, powerFactor, velocity);
                    }
                }
            }
       }

        /// <summary>
        /// The ref parameters are only read here. Sent reliably so that every peer spawns the same
        /// bullet; field order must match ReceiveCreateBullet.
        /// </summary>
        public void BroadcastCreateBullet(int creatorGamerID, ref Vector3 startPosition, ref Vector3 velocity,
            int bulletType, int bulletSubType, float powerFactor)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.CreateBullet);

            packetWriter.Write(creatorGamerID);
            packetWriter.Write(startPosition);
            packetWriter.Write(velocity);
            packetWriter.Write(bulletType);
            packetWriter.Write(bulletSubType);
            packetWriter.Write(powerFactor);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Spawns the remote bullet and then advances it by half the sender's round-trip time to
        /// cover one-way latency. For example, a 100 ms round trip gives Update(0.05f). Nothing is
        /// spawned if the creator ID does not resolve.
        /// </summary>
        public void ReceiveCreateBullet(NetworkGamer sender, PacketReader packetReader)
        {
            int creatorID = packetReader.ReadInt32();
            Vector3 startPosition = packetReader.ReadVector3();
            Vector3 velocity = packetReader.ReadVector3();
            int bulletType = packetReader.ReadInt32();
            int bulletSubType = packetReader.ReadInt32();
            float powerFactor = packetReader.ReadSingle();

            if (!sender.IsLocal && mGameState != null)
            {
                TCharacter creator = mGameWorld.GetCharacterByGamerID(creatorID);

                if (creator != null)
                {
                    TBullet newBullet = mGameWorld.BulletManager.CreateBullet(
                        creator, ref startPosition, ref velocity, (TBulletType)bulletType, bulletSubType, powerFactor);

                    float deltaTime = (float)sender.RoundtripTime.TotalSeconds * 0.5f;    // from TimeSpan to seconds
                    newBullet.Update(deltaTime);
                }
            }
        }

        /// <summary>
        /// The item ID is sent so that later GetItem packets can refer to the same item on every
        /// peer.
        /// </summary>
        public void BroadcastCreateItem(int targetTeamID, Vector3 position, int itemID, int itemType, int itemSubType)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.CreateItem);

            packetWriter.Write(targetTeamID);
            packetWriter.Write(position);
            packetWriter.Write(itemID);
            packetWriter.Write(itemType);
            packetWriter.Write(itemSubType);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Recreates the item with the sender's ID, position, team, type and subtype. The check
        /// requires a game state, so packets received in the lobby are ignored.
        /// </summary>
        public void ReceiveCreateItem(NetworkGamer sender, PacketReader packetReader)
        {
            int targetTeamID = packetReader.ReadInt32();
            Vector3 position = packetReader.ReadVector3();
            int itemID = packetReader.ReadInt32();
            int itemType = packetReader.ReadInt32();
            int itemSubType = packetReader.ReadInt32();

            if (!sender.IsLocal && mGameState != null)
            {
                mGameWorld.ItemManager.CreateItem(ref position, targetTeamID, itemID, (TItemType)itemType, itemSubType);
            }
        }

        /// <summary>
        /// Announces that the gamer with this ID picked up the item with this ID; sent reliably.
        /// </summary>
        public void BroadcastGetItem(int gamerID, int itemID)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.GetItem);

            packetWriter.Write(gamerID);
            packetWriter.Write(itemID);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Runs the pickup only when both the item ID and the gamer ID resolve locally.
        /// </summary>
        public void ReceiveGetItem(NetworkGamer sender, PacketReader packetReader)
        {
            int gamerID = packetReader.ReadInt32();
            int itemID = packetReader.ReadInt32();

            if (!sender.IsLocal && mGameState != null)
            {
                TItem item = mGameWorld.ItemManager.GetItemByID(itemID);

                if (item != null)
                {
                    TCharacter player = mGameWorld.GetCharacterByGamerID(gamerID);

                    if (player != null)
                    {
                        item.ProcessGetItem(player);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the gamer ID of the character that the sender is now targeting.
        /// </summary>
        public void BroadcastChangeTarget(int targetID)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.ChangeTarget);

            packetWriter.Write(targetID);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Sets the target on the sender's networked character; skipped when either the controller
        /// or the target cannot be found.
        /// </summary>
        public void ReceiveChangeTarget(NetworkGamer sender, PacketReader packetReader)
        {
            int targetID = packetReader.ReadInt32();

            if (!sender.IsLocal && mGameState != null)
            {
                TCharacter target = mGameWorld.GetCharacterByGamerID(targetID);
                TNetworkController networkController = mGameState.GetNetworkController(sender.Id);
                if (networkController != null && target != null)
                {
                    networkController.Character.TargetCharacter = target;
                }
            }
        }

        #region Gamer Info

        /// <summary>
        /// Builds an avatar entity with a randomly generated appearance.
        /// </summary>
        TAvatarEntity CreateAvatar()
        {
            return CreateAvatar(AvatarDescription.CreateRandom());
        }

        /// <summary>
        /// Wraps the entity in a new unnamed scene node, then applies the character avatar setup
        /// before returning it.
        /// </summary>
        TAvatarEntity CreateAvatar(AvatarDescription description)
        {
            TBaseGame game = mGameWorld.BaseGame;

            TAvatarEntity avatarEntity = new TAvatarEntity(game.Content, 
                description, game.LineManager);

            TSceneNode node = new TSceneNode("");
            node.AddEntity(avatarEntity);

            TCharacter.SetupAvatarEntity(avatarEntity);

            return avatarEntity;
        }

        /// <summary>
        /// Does nothing when the slot already holds this gamer. Passing null clears only the
        /// sNetworkGamers entry. For a real gamer it fills the tag and profile, shares the local
        /// avatar, resets the team to 0, and lets a local host publish its region.
        /// </summary>
        public void SetNetworkGamer(int index, NetworkGamer gamer)
        {
            if (TStatics.sNetworkGamers[index] != gamer)
            {
                TStatics.sNetworkGamers[index] = gamer;

                if (gamer != null)
                {
                    TStatics.sGamerTags[index] = gamer.Gamertag;
                    try
                    {
                        TStatics.sGamerProfiles[index] = gamer.GetProfile();
                    }
                    catch (Exception)
                    {
                        // The slot keeps no profile of the gamer who held it before.
                        TStatics.sGamerProfiles[index] = null;
                    }

                    // Only the local gamer broadcasts its own avatar description; any exception
                    // while fetching or sending it is ignored, so the slot assignment still
                    // completes.
                    if (gamer.IsLocal)
                    {
                        try
                        {
                            // Set local avatar data.
                            BroadcastAvatarData(index, Gamer.SignedInGamers[TStatics.sPlayerIndex].Avatar.Description);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                    // Initial default team id.
                    TStatics.sTeams[index] = 0;

                    // The region session property is set only by a local host whose profile
                    // loaded; the profile's two-letter region code is mapped through
                    // TSessionSelector.GetRegionIndex.
                    if (gamer.IsHost && gamer.IsLocal && TStatics.sGamerProfiles[index] != null)
                    {
                        gamer.Session.SessionProperties[(int)TSessionProperties.Region] 
                            = TSessionSelector.GetRegionIndex(TStatics.sGamerProfiles[index].Region.TwoLetterISORegionName);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores indexes outside the avatar table. An existing entity gets its description
        /// replaced, and an empty slot gets a new entity.
        /// </summary>
        void SetAvatarData(int gamerIndex, byte[] avatarData)
        {
            if (gamerIndex >= 0 && gamerIndex < TStatics.sAvatarEntities.Length)
            {
                if (TStatics.sAvatarEntities[gamerIndex] != null)
                {
                    TStatics.sAvatarEntities[gamerIndex].Description = new AvatarDescription(avatarData);
                }
                else
                {
                    TStatics.sAvatarEntities[gamerIndex] = CreateAvatar(new AvatarDescription(avatarData));
                }

                // A null game state means no match is running. Random.Next excludes its upper
                // bound, hence the +1, so Win_B through ArcadeWin_D inclusive can be picked.
                if (mGameState == null)
                {
                    // In lobby, randome change some avatar animaton.
                    TStatics.SetAvatarAnimation(TStatics.sAvatarEntities[gamerIndex],
                        THelper.sRandom.Next((int)TAnimationState.Win_B, (int)TAnimationState.ArcadeWin_D + 1));
                }
            }
        }

        /// <summary>
        /// Tells one gamer which slot a given gamer ID occupies; used by the host when answering a
        /// RequestGameInfo packet.
        /// </summary>
        public void SendGamerIndex(NetworkGamer receiver, 
            int networkGamerIndex, int networkGamerID)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.AssignNetworkGamerIndex);

            packetWriter.Write(networkGamerIndex);
            packetWriter.Write(networkGamerID);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable, receiver);
        }

        /// <summary>
        /// Same payload as SendGamerIndex, sent to every gamer in the session.
        /// </summary>
        public void BroadcastGamerIndex(int networkGamerIndex, int networkGamerID)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.AssignNetworkGamerIndex);

            packetWriter.Write(networkGamerIndex);
            packetWriter.Write(networkGamerID);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// The ID is cast to byte for FindGamerById. Out-of-range indexes and unknown IDs are
        /// ignored. When the slot belongs to this machine's gamer, the slot is remembered locally,
        /// the local record is copied into it, and the record is announced to everyone.
        /// </summary>
        void ReceiveGamerIndex(NetworkGamer sender, PacketReader packetReader)
        {
            int networkGamerIndex = packetReader.ReadInt32();
            int networkGamerID = packetReader.ReadInt32();

            if (sender != null && !sender.IsLocal)
            {
                NetworkGamer gamer = mNetworkManager.Session.FindGamerById((byte)networkGamerID);

                if (gamer != null && networkGamerIndex >= 0 && networkGamerIndex < TStatics.sNetworkGamers.Length)
                {
                    if (gamer != TStatics.sNetworkGamers[networkGamerIndex])
                    {
                        SetNetworkGamer(networkGamerIndex, gamer);
                    }

                    if (gamer.IsLocal)
                    {
                        TStatics.sGamerIndex = networkGamerIndex;

                        // Set local gamer player record
                        TStatics.sMultiplayRecord[networkGamerIndex].MatchPlayed = TMultiplayRecord.MultiplayRecord.MatchPlayed;
                        TStatics.sMultiplayRecord[networkGamerIndex].MatchWon = TMultiplayRecord.MultiplayRecord.MatchWon;

                        BroadcastGameInfo(networkGamerIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Addressed to the session host only.
        /// </summary>
        void SendRequestGamerInfo()
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.RequestGameInfo);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable, mNetworkManager.Session.Host);
        }

        /// <summary>
        /// For each occupied slot, sends the requester that slot's index and avatar, broadcasts the
        /// slot's team to all gamers, and sends the record unless the slot belongs to the
        /// requester.
        /// </summary>
        void ReceiveRequestGameInfo(NetworkGamer sender, PacketReader packetReader)
        {
            if (sender != null && !sender.IsLocal)
            {
                for (int i = 0; i < TStatics.sNetworkGamers.Length; i++)
                {
                    if (TStatics.sNetworkGamers[i] != null)
                    {
                        SendGamerIndex(sender, i, TStatics.sNetworkGamers[i].Id);

                        if (TStatics.sAvatarEntities[i] != null)
                        {
                            SendAvatarData(i, TStatics.sAvatarEntities[i].Description.Description, sender);
                        }

                        BroadcastChangeTeam(i, TStatics.sTeams[i]);

                        // Do not send the requester its own game info.
                        if (TStatics.sNetworkGamers[i] != sender)
                        {
                            SendGameInfo(sender, i, TStatics.sMultiplayRecord[i].MatchPlayed, TStatics.sMultiplayRecord[i].MatchWon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a slot's raw avatar description bytes to a single gamer.
        /// </summary>
        public void SendAvatarData(int gamerIndex, byte[] data, NetworkGamer receiver)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.AvatarData);

            packetWriter.Write(gamerIndex);
            packetWriter.Write(data);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable, receiver);
        }

        /// <summary>
        /// Same payload as SendAvatarData, sent to every gamer in the session; used for the local
        /// gamer's own avatar.
        /// </summary>
        void BroadcastAvatarData(int gamerIndex, byte[] data)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.AvatarData);

            packetWriter.Write(gamerIndex);
            packetWriter.Write(data);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Reads a fixed sAvatarDataLength bytes, so senders must write descriptions of exactly
        /// that length. Unlike most receivers, there is no sender check here.
        /// </summary>
        void ReceiveAvatarData(NetworkGamer sender, PacketReader packetReader)
        {
            int gamerIndex = packetReader.ReadInt32();
            
            byte[] avatarData = packetReader.ReadBytes(TStatics.sAvatarDataLength);

            SetAvatarData(gamerIndex, avatarData);
        }

        // Send to client.
        void SendGameInfo(NetworkGamer receiver, int gamerIndex, int matchPlayed, int matchWon)
        {
            // Sends one slot's played and won counts to a single gamer.
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.GameInfo);
            packetWriter.Write(gamerIndex);
            packetWriter.Write(matchPlayed);
            packetWriter.Write(matchWon);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable, receiver);
        }

        // Broadcast local gamer info
        public void BroadcastGameInfo(int gamerIndex)
        {
            // Sends the local gamer's own played and won counts under the given slot index, so
            // peers can fill that slot's record.
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.GameInfo);
            packetWriter.Write(gamerIndex);
            packetWriter.Write(TMultiplayRecord.MultiplayRecord.MatchPlayed);
            packetWriter.Write(TMultiplayRecord.MultiplayRecord.MatchWon);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Stores a remote slot's counts; indexes outside the record table are ignored.
        /// </summary>
        void ReceiveGameInfo(NetworkGamer sender, PacketReader packetReader)
        {
            if (sender != null && !sender.IsLocal)
            {
                int gamerIndex = packetReader.ReadInt32();
                int matchPlayed = packetReader.ReadInt32();
                int matchWon = packetReader.ReadInt32();

                if (gamerIndex >= 0 && gamerIndex < TStatics.sMultiplayRecord.Length)
                {
                    TStatics.sMultiplayRecord[gamerIndex].MatchPlayed = matchPlayed;
                    TStatics.sMultiplayRecord[gamerIndex].MatchWon = matchWon;
                }
            }
        }

        // Broadcast local ranking data
        public void BroadcastRankingData()
        {
            // Writes every entry of the local ranking table as tag, played, won. Receivers read
            // the same number of entries, so both sides must have ranking tables of equal length.
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.RankingData);

            for (int i = 0; i < TMultiplayRecord.MultiplayRecord.RankingData.Length; i++)
            {
                packetWriter.Write(TMultiplayRecord.MultiplayRecord.RankingData[i].Gamertag);
                packetWriter.Write(TMultiplayRecord.MultiplayRecord.RankingData[i].MatchPlayed);
                packetWriter.Write(TMultiplayRecord.MultiplayRecord.RankingData[i].MatchWon);
            }

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Builds a full temporary table before calling CombineData, so a read failure is swallowed
        /// and leaves the local ranking untouched.
        /// </summary>
        void ReceiveRankingData(NetworkGamer sender, PacketReader packetReader)
        {
            if (sender != null && !sender.IsLocal)
            {
                try
                {
                    TRankingData[] rankingData = new TRankingData[TMultiplayRecord.MultiplayRecord.RankingData.Length];
                    for (int i = 0; i < rankingData.Length; i++)
                    {
                        rankingData[i].Gamertag = packetReader.ReadString();
                        rankingData[i].MatchPlayed = packetReader.ReadInt32();
                        rankingData[i].MatchWon = packetReader.ReadInt32();
                    }
                    TMultiplayRecord.MultiplayRecord.CombineData(rankingData);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sends a slot index and an animation index for that slot's avatar.
        /// </summary>
        void BroadcastChangeAnimation(int index, int animationIndex)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.ChangeAnimation);

            packetWriter.Write(index);
            packetWriter.Write(animationIndex);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Both indexes are range-checked; the slot index is checked against sTeams, which shares
        /// its length with the other slot arrays.
        /// </summary>
        void ReceiveChangeAnimation(NetworkGamer sender, PacketReader packetReader)
        {
            if (sender != null && !sender.IsLocal)
            {
                int index = packetReader.ReadInt32();
                int animationIndex = packetReader.ReadInt32();

                if (index >= 0 && index < TStatics.sTeams.Length
                    && animationIndex >= 0 && animationIndex < (int)TAnimationState.TypeCount)
                {
                    TStatics.SetAvatarAnimation(TStatics.sAvatarEntities[index], animationIndex);
                }
            }
        }

        /// <summary>
        /// Sends reliably to all gamers; also used by the host to replay teams to a gamer who
        /// requests info.
        /// </summary>
        public void BroadcastChangeTeam(int index, int teamID)
        {
            LocalNetworkGamer localGamer = GetLocalGamer();

            PacketWriter packetWriter = CreatePacket(TPacketType.ChangeTeam);

            packetWriter.Write(index);
            packetWriter.Write(teamID);

            localGamer.SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Accepts only team 0 or 1 for an in-range slot; any other value is ignored.
        /// </summary>
        void ReceiveChangeTeam(NetworkGamer sender, PacketReader packetReader)
        {
            if (sender != null && !sender.IsLocal)
            {
                int index = packetReader.ReadInt32();
                int teamID = packetReader.ReadInt32();

                if (index >= 0 && index < TStatics.sTeams.Length)
                {
                    if (teamID == 0 || teamID == 1)
                    {
                        TStatics.sTeams[index] = teamID;
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null while no match is running; receivers that need a controller or world update check
        /// it and skip their work while it is null.
        /// </summary>
        public TMultiplayGameState NetworkState
        {
            get { return mGameState; }
            set { mGameState = value; }
        }

        #endregion

        #region Subclass
        /// <summary>
        /// Signature shared by every entry in the dispatch table; the reader is positioned just
        /// after the packet type.
        /// </summary>
        delegate void TReceivePacketFunction(NetworkGamer sender, PacketReader packetReader);

        #endregion
    }
}
