using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Burst.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using SnowWar.GameState;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SnowWar.Tests
{
    [CollectionDefinition("Game")]
    public class TGameCollection : ICollectionFixture<TGameFixture>
    {
    }

    /// <summary>
    /// The one game of the test run (MonoGame allows one per process), made as Program makes it and
    /// run by its own loop on a thread of its own; tests reach it on that thread between frames.
    /// Once booted to the title it is moved to an idle state, so input and shared statics are quiet.
    /// </summary>
    public sealed class TGameFixture : IDisposable
    {
        private readonly ConcurrentQueue<Func<MainGame, bool>> mWork = new ConcurrentQueue<Func<MainGame, bool>>();
        private readonly List<(Type State, int Update)> mHistory = new List<(Type State, int Update)>();
        private readonly string mStorageRoot = Path.Combine(Path.GetTempPath(), "SnowWarTests-" + Guid.NewGuid().ToString("N"));
        private readonly Thread mThread;
        private Exception mError;

        public TGameFixture()
        {
            // Saves go to a folder of this run, not to the user's own.
            StorageDevice.RootDirectory = mStorageRoot;
            bool lPadOne = false;
            Task lFirstFrame = Post(game => { lPadOne = game.InputManager.IsGamePadConnected(PlayerIndex.One); return true; });
            mThread = new Thread(Run) { IsBackground = true, Name = "Game" };
            mThread.Start();
            Wait(lFirstFrame);
            IsPadOneConnectedAtFirstFrame = lPadOne;
            bool lHasTitle = WaitUntil(game => game.GameStateManager.ActiveGameState is TTitleState, 1200);
            Invoke(game => game.GameStateManager.SetActiveGameState(new TIdleState()));
            if (!lHasTitle || !WaitUntil(game => game.GameStateManager.ActiveGameState is TIdleState, 600))
            {
                throw new TimeoutException("The game did not boot to the title and leave it.");
            }
        }

        public bool IsPadOneConnectedAtFirstFrame { get; }

        /// <summary>
        /// Each change of the active state: its type and the update it was first seen in (from 1).
        /// </summary>
        public IReadOnlyList<(Type State, int Update)> History
        {
            get { lock (mHistory) return mHistory.ToArray(); }
        }

        public T Invoke<T>(Func<MainGame, T> func)
        {
            T lResult = default;
            Wait(Post(game => { lResult = func(game); return true; }));
            return lResult;
        }

        public void Invoke(Action<MainGame> action) => Invoke(game => { action(game); return true; });

        public void WaitFrames(int n) => Wait(Post(game => --n <= 0));

        /// <summary>
        /// Tests condition on each frame from the next one on; false if it never held in maxFrames.
        /// </summary>
        public bool WaitUntil(Func<MainGame, bool> condition, int maxFrames)
        {
            bool lMet = false;
            Wait(Post(game => (lMet = condition(game)) || --maxFrames <= 0));
            return lMet;
        }

        public void Dispose()
        {
            Post(game => { game.Exit(); return true; });
            mThread.Join(10000);
            if (Directory.Exists(mStorageRoot))
            {
                Directory.Delete(mStorageRoot, true);
            }
        }

        private void Run()
        {
            try
            {
                using (MainGame lGame = new MainGame("SnowWar"))
                {
                    lGame.Components.Add(new TProbe(lGame, this));
                    lGame.Run();
                }
            }
            catch (Exception e)
            {
                mError = e;
            }
        }

        /// <summary>
        /// Queues step to run on the game thread once a frame until it returns true or throws.
        /// </summary>
        private Task Post(Func<MainGame, bool> step)
        {
            TaskCompletionSource lDone = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            mWork.Enqueue(game =>
            {
                try
                {
                    return step(game) && lDone.TrySetResult();
                }
                catch (Exception e)
                {
                    return lDone.TrySetException(e);
                }
            });
            return lDone.Task;
        }

        private void Wait(Task task)
        {
            DateTime lDeadline = DateTime.UtcNow.AddMinutes(2);
            while (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(100))
            {
                if (!mThread.IsAlive || DateTime.UtcNow > lDeadline)
                {
                    throw new InvalidOperationException("The game has stopped or stopped answering.", mError);
                }
            }
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs after the game's own update and draw (components come last). It records every
        /// update, but runs the queued work only on the first update of a frame: when the loop
        /// catches up, several updates share one event pump, and input changed by one frame's work
        /// must have been pumped before the next frame's work reads it.
        /// </summary>
        private sealed class TProbe : DrawableGameComponent
        {
            private readonly TGameFixture mFixture;
            private bool mIsFirstOfFrame = true;
            private int mUpdates;

            public TProbe(MainGame game, TGameFixture fixture)
                : base(game)
            {
                mFixture = fixture;
            }

            public override void Update(GameTime gameTime)
            {
                MainGame lGame = (MainGame)Game;
                Type lState = lGame.GameStateManager.ActiveGameState?.GetType();
                List<(Type State, int Update)> lHistory = mFixture.mHistory;
                lock (lHistory)
                {
                    ++mUpdates;
                    if (lState != null && (lHistory.Count == 0 || lHistory[lHistory.Count - 1].State != lState))
                    {
                        lHistory.Add((lState, mUpdates));
                    }
                }
                for (int i = mIsFirstOfFrame ? mFixture.mWork.Count : 0; i > 0 && mFixture.mWork.TryDequeue(out var lStep); i--)
                {
                    if (!lStep(lGame))
                    {
                        mFixture.mWork.Enqueue(lStep);
                    }
                }
                mIsFirstOfFrame = false;
            }

            public override void Draw(GameTime gameTime) => mIsFirstOfFrame = true;
        }

        /// <summary>
        /// A screen that reads no input and draws nothing: the scene is cleared and no camera set.
        /// </summary>
        internal sealed class TIdleState : TGameState
        {
            public override void OnEnter(TGameStateManager gameStateManager)
            {
                base.OnEnter(gameStateManager);
                BaseGame.Reset();
                BaseGame.SetCamera(null);
            }
        }
    }
}
