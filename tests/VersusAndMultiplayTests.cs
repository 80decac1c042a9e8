using System;
using Burst.Game;
using Burst.GUI;
using Burst.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using SnowWar.Game;
using SnowWar.GameState;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Versus and LIVE multiplayer, which the program keeps behind the trial check: each test
    /// switches trial off for itself and drives the screens with the keyboard pad (pad One).
    /// </summary>
    [Collection("Game")]
    public class VersusAndMultiplayTests : IDisposable
    {
        private readonly TGameFixture mFixture;

        private readonly int[] mTeams = (int[])TStatics.sTeams.Clone();

        private readonly TAIValue[] mCPULevels = (TAIValue[])TStatics.sVersusCPULevels.Clone();

        private readonly int[] mWinCounts = (int[])TStatics.sWinCount.Clone();

        private readonly TMultiplayRankingData mRecord = TMultiplayRecord.MultiplayRecord;

        private readonly TimeSpan mMaxElapsedTime;

        public VersusAndMultiplayTests(TGameFixture fixture)
        {
            mFixture = fixture;
            mMaxElapsedTime = TKeys.LimitCatchUp(mFixture, TimeSpan.FromSeconds(0.1));
            Guide.SimulateTrialMode = false;
            Guide.ShowSignIn(2, false);
            TStatics.sPlayerIndex = PlayerIndex.One;
            Array.Clear(TStatics.sTeams);
        }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
            TKeys.Leave(mFixture);
            mFixture.Invoke(game => game.MaxElapsedTime = mMaxElapsedTime);
            mFixture.Invoke(game => game.NetworkManager?.LeaveGame());
            TStatics.ClearCachedData();
            TStatics.ClearNetworkMultiplayData();
            mTeams.CopyTo(TStatics.sTeams, 0);
            mCPULevels.CopyTo(TStatics.sVersusCPULevels, 0);
            mWinCounts.CopyTo(TStatics.sWinCount, 0);
            TMultiplayRecord.MultiplayRecord = mRecord;
        }

        private T WaitFor<T>() where T : TGameState
        {
            T lState = null;
            Assert.True(mFixture.WaitUntil(game => (lState = game.GameStateManager.ActiveGameState as T) != null && lState.CanInput(), 1200),
                "never reached " + typeof(T).Name);
            return lState;
        }

        /// <summary>
        /// On the title: Game, then the entry of its submenu that many presses of Down below Arcade.
        /// </summary>
        private void PressOnTitle(int downs)
        {
            TKeys.Enter(mFixture, new TTitleState());
            TKeys.Press(mFixture, TKeys.A);
            mFixture.WaitFrames(10);
            for (int i = 0; i < downs; i++)
            {
                TKeys.Press(mFixture, TKeys.Down);
            }
            TKeys.Press(mFixture, TKeys.A);
        }

        private int PopupCount(TGameState state) => mFixture.Invoke(game => TKeys.Field<TGUIManager>(state, "mGuiManager").PopupLayoutCount);

        /// <summary>
        /// Waits out the first 3 s of the end screen, during which A is ignored, then presses A.
        /// </summary>
        private void PressAWhenEnded(TGameState state)
        {
            Assert.True(mFixture.WaitUntil(game => TKeys.Field<TGameStatus>(state, "mGameStatus") == TGameStatus.Ended
                && TKeys.Field<float>(state, "mStateDuration") > 3.0f, 1200));
            TKeys.Press(mFixture, TKeys.A);
        }

        [Fact]
        public void VersusRunsFromPadSelectionThroughSetupAndAMatchToTheResultMenu()
        {
            // Selection: Start goes on to the setup; A joins pad One with its profile, Y with a
            // random female avatar, and as every connected pad has then joined, the setup follows.
            PressOnTitle(2);
            WaitFor<TSelectGamepadState>();
            TKeys.Press(mFixture, TKeys.Start);
            WaitFor<TVersusSetupState>();
            TKeys.Press(mFixture, TKeys.B);
            WaitFor<TSelectGamepadState>();
            TKeys.Press(mFixture, TKeys.A);
            WaitFor<TVersusSetupState>();
            Assert.Equal(new object[] { TParticipationType.Player, "Player1", false },
                new object[] { TStatics.sParticipationTypes[0], TStatics.sGamerTags[0], TStatics.sIsRandomBody[0] });
            TKeys.Press(mFixture, TKeys.B);
            WaitFor<TSelectGamepadState>();
            TKeys.Press(mFixture, TKeys.Y);
            TVersusSetupState lSetup = WaitFor<TVersusSetupState>();
            Assert.Equal(new object[] { TParticipationType.Player, AvatarBodyType.Female, true },
                new object[] { TStatics.sParticipationTypes[0], TStatics.sRandomBodyType[0], TStatics.sIsRandomBody[0] });
            Assert.NotEqual("Player1", TStatics.sGamerTags[0]);

            // Setup: the second slot becomes a computer player (X skips Player: it has no avatar), Y
            // raises its level; on one team Start is refused, A moves it to the other team.
            TKeys.Press(mFixture, TKeys.Right);
            TKeys.Press(mFixture, TKeys.X);
            TKeys.Press(mFixture, TKeys.Y);
            Assert.Equal(new object[] { TParticipationType.CPU, TAIValue.High },
                new object[] { TStatics.sParticipationTypes[1], TStatics.sVersusCPULevels[1] });
            TKeys.Press(mFixture, TKeys.Start);
            Assert.Same(lSetup, mFixture.Invoke(game => game.GameStateManager.ActiveGameState));
            Assert.True(mFixture.Invoke(game => TKeys.Field<float>(lSetup, "mMessageTimer")) > 0);
            TKeys.Press(mFixture, TKeys.A);
            Assert.Equal(new[] { 0, 1 }, new[] { TStatics.sTeams[0], TStatics.sTeams[1] });
            TKeys.Press(mFixture, TKeys.Start);

            // The entrance is skipped with Start.
            WaitFor<TPrepareFightState>();
            TKeys.Press(mFixture, TKeys.Start);
            TVersusState lVersus = WaitFor<TVersusState>();
            TGameWorld lWorld = TKeys.Field<TGameWorld>(lVersus, "mGameWorld");
            TCharacter lPlayer = mFixture.Invoke(game => lWorld.GetCharacter(0, 0));
            TCharacter lCpu = mFixture.Invoke(game => lWorld.GetCharacter(1, 0));
            Assert.Equal(TStatics.sGamerTags[0], lPlayer.Name);
            Assert.True(mFixture.WaitUntil(game => TKeys.Field<TGameStatus>(lVersus, "mGameStatus") == TGameStatus.Playing, 600));

            // A player in the fourth slot, whose pad is not connected, pauses the match for it.
            mFixture.Invoke(game => TStatics.sParticipationTypes[3] = TParticipationType.Player);
            Assert.True(mFixture.WaitUntil(game => lVersus.IsGamePaused, 10));
            mFixture.Invoke(game =>
            {
                TStatics.sParticipationTypes[3] = TParticipationType.None;
                TKeys.Field<TPauseMenu>(lVersus, "mPauseMenu").Deactivate(PlayerIndex.Four);
            });
            Assert.True(mFixture.WaitUntil(game => !lVersus.IsGamePaused, 120));

            // The pad moves the player; the computer player makes snowballs on its own.
            float lX = mFixture.Invoke(game => lPlayer.WorldObject.SceneNode.Position.X);
            TKeys.Hold(mFixture, TKeys.Left, 20);
            Assert.True(mFixture.Invoke(game => lPlayer.WorldObject.SceneNode.Position.X) < lX - 0.5f);
            Assert.True(mFixture.WaitUntil(game => lCpu.SnowBallCount > 0 || lCpu.BattleRecord.GetRecord(TBattleResultType.SnowballThrown) > 0, 1200));

            // A hit that takes all its heat freezes the computer's team: the player's team wins.
            int lWins = TStatics.sWinCount[0];
            mFixture.Invoke(game =>
            {
                Vector3 lVelocity = Vector3.Zero;
                lCpu.Hurt(lPlayer, lCpu.HP, 0.0f, ref lVelocity);
            });
            Assert.Equal(TCharacterState.Freezed, mFixture.Invoke(game => lCpu.State));
            PressAWhenEnded(lVersus);
            TVersusResultState lResult = WaitFor<TVersusResultState>();
            Assert.Equal(lWins + 1, TStatics.sWinCount[0]);

            // The table marks the best values: the winner's score, and its heat lowered.
            TBattleResult lTable = TKeys.Field<TBattleResult>(lResult, "mBattleResult");
            Assert.True(lTable.IsBestRecord(0));
            Assert.False(lTable.IsBestRecord(1));
            Assert.Equal((int)lTable.GetRecord(0).GetRecord(TBattleResultType.HeatLowered), lTable.GetBestRecord((int)TBattleResultType.HeatLowered));

            // A opens the menu; Play Again replays in the same world, Team Setup and Back To Title
            // are one and two below it.
            TKeys.Press(mFixture, TKeys.A);
            mFixture.WaitFrames(10);
            TKeys.Press(mFixture, TKeys.A);
            TPrepareFightState lAgain = WaitFor<TPrepareFightState>();
            Assert.Same(lWorld, TKeys.Field<TGameWorld>(lAgain, "mGameWorld"));
            foreach (int lDowns in new[] { 1, 2 })
            {
                TKeys.Enter(mFixture, new TVersusResultState(lTable, lWorld));
                TKeys.Press(mFixture, TKeys.A);
                mFixture.WaitFrames(10);
                for (int i = 0; i < lDowns; i++)
                {
                    TKeys.Press(mFixture, TKeys.Down);
                }
                TKeys.Press(mFixture, TKeys.A);
                if (lDowns == 1)
                {
                    // Back in the setup, the second slot (a computer player) has no player
                    // avatar, so X takes it off and then skips Player.
                    WaitFor<TVersusSetupState>();
                    TKeys.Press(mFixture, TKeys.Right);
                    TKeys.Press(mFixture, TKeys.X);
                    TKeys.Press(mFixture, TKeys.X);
                    Assert.Equal(TParticipationType.CPU, TStatics.sParticipationTypes[1]);
                }
            }
            WaitFor<TTitleState>();
        }

        [Fact]
        public void LiveMenuFindsNoGameThenTheHostedOneAndJoinsItThroughTheListAndConfirm()
        {
            TNetworkManager lHost = new TNetworkManager();
            try
            {
                PressOnTitle(1);
                TMultiplayMenuState lMenu = WaitFor<TMultiplayMenuState>();

                // Ranking opens the ranking display; B closes it.
                for (int i = 0; i < 3; i++)
                {
                    TKeys.Press(mFixture, TKeys.Down);
                }
                TKeys.Press(mFixture, TKeys.A);
                TRecordDisplayer lRanking = TKeys.Field<TRecordDisplayer>(lMenu, "mRecordDisplayer");
                Assert.True(lRanking.IsActive);
                mFixture.WaitFrames(30);
                TKeys.Press(mFixture, TKeys.B);
                Assert.True(mFixture.WaitUntil(game => !lRanking.IsActive, 120));

                // Find Game with nothing hosted: a notice, and Join Game stays off.
                TKeys.Press(mFixture, TKeys.Up);
                TKeys.Press(mFixture, TKeys.Up);
                TKeys.Press(mFixture, TKeys.A);
                Assert.True(mFixture.WaitUntil(game => game.NetworkManager.AvailableSessions != null, 60));
                Assert.Equal(0, mFixture.Invoke(game => game.NetworkManager.AvailableSessionCount));
                Assert.Equal(1, PopupCount(lMenu));
                TButton lJoin = TKeys.Field<TButton>(lMenu, "mJoinGameButton");
                Assert.False(lJoin.IsEnabled);
                TKeys.Press(mFixture, TKeys.A);
                Assert.Equal(0, PopupCount(lMenu));

                // Player2 hosts on another manager: now one game is found.
                mFixture.Invoke(game =>
                {
                    lHost.HostGame(NetworkSessionType.PlayerMatch, new[] { Gamer.SignedInGamers[PlayerIndex.Two] });
                    lHost.Update();
                });
                TKeys.Press(mFixture, TKeys.A);
                Assert.True(mFixture.WaitUntil(game => game.NetworkManager.AvailableSessionCount == 1, 60));
                Assert.True(lJoin.IsEnabled);
                TKeys.Press(mFixture, TKeys.A);

                // Join Game lists the sessions, a second press asks to confirm, Join joins.
                TKeys.Press(mFixture, TKeys.Down);
                TKeys.Press(mFixture, TKeys.A);
                Assert.True(TKeys.Field<TSessionSelector>(lMenu, "mSessionSelector").IsActive);
                TKeys.Press(mFixture, TKeys.A);
                Assert.Equal(1, PopupCount(lMenu));
                TKeys.Press(mFixture, TKeys.A);
                WaitFor<TMultiplayLobbyState>();
                NetworkSession lSession = mFixture.Invoke(game => game.NetworkManager.Session);
                Assert.Equal(new[] { "Player2", "Player1" }, new[] { lSession.Host.Gamertag, lSession.LocalGamers[0].Gamertag });
                Assert.Equal(2, lSession.AllGamers.Count);

                // The host leaving ends the session: back to the menu, whose Back goes to the title.
                mFixture.Invoke(game => lHost.LeaveGame());
                WaitFor<TMultiplayMenuState>();
                for (int i = 0; i < 4; i++)
                {
                    TKeys.Press(mFixture, TKeys.Down);
                }
                TKeys.Press(mFixture, TKeys.A);
                WaitFor<TTitleState>();
            }
            finally
            {
                mFixture.Invoke(game => lHost.LeaveGame());
            }
        }

        [Fact]
        public void LobbyHostStartsWhenTwoTeamsAreReadyAndPlaysOutAMatchWithTheJoinedGamer()
        {
            TNetworkManager lGuest = new TNetworkManager();
            TNetworkGameMessageHandler lGuestHandler = null;
            try
            {
                // The guest's machine has a world of its own, made before the title's: the world
                // made last is the one the game steps.
                TGameWorld lGuestWorld = mFixture.Invoke(game => new TGameWorld(game));
                PressOnTitle(1);
                TGameWorld lWorld = TKeys.Field<TGameWorld>(WaitFor<TMultiplayMenuState>(), "mGameWorld");
                TKeys.Press(mFixture, TKeys.A);
                TMultiplayLobbyState lLobby = WaitFor<TMultiplayLobbyState>();
                TNetworkManager lNetwork = mFixture.Invoke(game => game.NetworkManager);

                // Alone, ready is refused ("Cannot start with 1 player").
                TKeys.Press(mFixture, TKeys.X);
                Assert.Equal(1, PopupCount(lLobby));
                TKeys.Press(mFixture, TKeys.A);
                Assert.Equal(0, PopupCount(lLobby));

                // Player2 finds the game and joins it through a second manager.
                lGuestHandler = mFixture.Invoke(game =>
                {
                    lGuest.FindGame(NetworkSessionType.PlayerMatch);
                    lGuest.Update();
                    int lIndex = 0;
                    while (lGuest.AvailableSessions[lIndex].HostGamertag != "Player1")
                    {
                        lIndex++;
                    }
                    lGuest.JoinGame(lIndex);
                    lGuest.Update();
                    // Only sends: its manager is not pumped, so nothing it would receive reaches
                    // the statics this process shares with the game.
                    return new TNetworkGameMessageHandler(lGuest, null, lGuestWorld);
                });
                LocalNetworkGamer lGuestGamer = lGuest.Session.LocalGamers[0];
                Assert.Equal("Player2", lGuestGamer.Gamertag);
                Assert.True(mFixture.WaitUntil(game => TStatics.sNetworkGamers[1]?.Gamertag == "Player2", 60));

                // On one team, ready is refused too ("Cannot start with 1 team"). A flips the
                // host's team; the guest's own team change arrives from its handler.
                TKeys.Press(mFixture, TKeys.X);
                Assert.Equal(1, PopupCount(lLobby));
                TKeys.Press(mFixture, TKeys.A);
                TKeys.Press(mFixture, TKeys.A);
                Assert.Equal(1, TStatics.sTeams[0]);
                TKeys.Press(mFixture, TKeys.A);
                Assert.Equal(0, TStatics.sTeams[0]);
                mFixture.Invoke(game => lGuestHandler.BroadcastChangeTeam(1, 1));
                Assert.True(mFixture.WaitUntil(game => TStatics.sTeams[1] == 1, 60));

                // Both ready: the host starts the session and, after the 5 s countdown, the match.
                TKeys.Press(mFixture, TKeys.X);
                Assert.True(mFixture.Invoke(game => lNetwork.Session.LocalGamers[0].IsReady));
                mFixture.Invoke(game => lGuestGamer.IsReady = true);
                Assert.True(mFixture.WaitUntil(game => lNetwork.Session.SessionState == NetworkSessionState.Playing, 60));
                TMultiplayGameState lMatch = WaitFor<TMultiplayGameState>();
                Assert.True(mFixture.WaitUntil(game => TKeys.Field<TGameStatus>(lMatch, "mGameStatus") == TGameStatus.Playing, 600));

                // The guest's character is driven by its packets.
                TCharacter lHostCharacter = mFixture.Invoke(game => lWorld.GetCharacterByGamerID(lNetwork.Session.LocalGamers[0].Id));
                TCharacter lRemote = mFixture.Invoke(game => lWorld.GetCharacterByGamerID(lGuestGamer.Id));
                Assert.Equal(new[] { 0, 1 }, new[] { lHostCharacter.TeamID, lRemote.TeamID });
                Assert.True(lRemote.IsNetworkControlled);
                Vector3 lTarget = mFixture.Invoke(game => lRemote.WorldObject.SceneNode.Position) + new Vector3(1.0f, 0.0f, 0.0f);
                mFixture.Invoke(game => lGuestHandler.BroadcastMovement(lTarget, new Vector2(1.0f, 0.0f), 0.0f, 100, 2));
                Assert.True(mFixture.WaitUntil(game => Math.Abs(lRemote.WorldObject.SceneNode.Position.X - lTarget.X) < 0.2f, 300));
                Assert.Equal(2, mFixture.Invoke(game => lRemote.SnowBallCount));

                // Hits reported by the guest count on the host, which makes an item for the
                // other team every second hit and sends it to the guest.
                mFixture.Invoke(game =>
                {
                    lGuestHandler.BroadcastHurt(lHostCharacter.GamerID, 10.0f, 0.0f, Vector3.Zero);
                    lGuestHandler.BroadcastHurt(lHostCharacter.GamerID, 10.0f, 0.0f, Vector3.Zero);
                });
                Assert.True(mFixture.WaitUntil(game => lRemote.HP <= 80, 60));
                Assert.True(mFixture.WaitUntil(game => HasPacket(lGuestGamer, TPacketType.CreateItem), 60));

                // The guest's last hit freezes its team: the host's team wins, the host ends the
                // game and saves its record under its gamertag.
                int lWon = TMultiplayRecord.MultiplayRecord.MatchWon;
                mFixture.Invoke(game => lGuestHandler.BroadcastHurt(lHostCharacter.GamerID, 1000.0f, 0.0f, Vector3.Zero));
                PressAWhenEnded(lMatch);
                Assert.Equal(NetworkSessionState.Lobby, mFixture.Invoke(game => lNetwork.Session.SessionState));
                Assert.Equal(lWon + 1, TMultiplayRecord.MultiplayRecord.MatchWon);
                StorageDevice lDevice = mFixture.Invoke(game => game.StorageDeviceManager.Device);
                Assert.Equal(lWon + 1, TMultiplayRankingData.Load(lDevice, TSaveData.sTitleName, "Player1").MatchWon);
                WaitFor<TMultiplayLobbyState>();

                // The guest leaves: its slot empties and the lobby says so.
                mFixture.Invoke(game => lGuest.LeaveGame());
                Assert.True(mFixture.WaitUntil(game => TStatics.sNetworkGamers[1] == null, 60));
                Assert.Equal("Player2 left game", mFixture.Invoke(game =>
                    lNetwork.DisplayMessageLogger.GetMessage(lNetwork.DisplayMessageLogger.MessageCount - 1)));
            }
            finally
            {
                mFixture.Invoke(game =>
                {
                    lGuestHandler?.OnDestroy();
                    lGuest.LeaveGame();
                });
            }
        }

        /// <summary>
        /// Looks through the packets waiting for the guest, which nothing else reads.
        /// </summary>
        private static bool HasPacket(LocalNetworkGamer gamer, TPacketType type)
        {
            PacketReader lReader = new PacketReader();
            while (gamer.IsDataAvailable)
            {
                gamer.ReceiveData(lReader, out NetworkGamer lSender);
                if (lReader.ReadInt32() == (int)type)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
