using System;

namespace Burst.Game
{
    /// <summary>
    /// Holds the active game state. A switch fades the old state out, exits and disposes it, then
    /// enters the new one and fades it in.
    /// </summary>
    public class TGameStateManager
    {
        #region Fields

        private TBaseGame mBaseGame;

        private TGameState mActiveGameState;

        private TGameState mNextGameState;

        #endregion

        #region Constructors

        public TGameStateManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The old state starts fading out now; the new one is entered by Update once the fade has
        /// ended.
        /// </summary>
        public void SetActiveGameState(TGameState gameState)
        {
            mNextGameState = gameState;

            if (mActiveGameState != null && !mActiveGameState.IsGameExiting && !mActiveGameState.IsGameExited)
            {
                mActiveGameState.StartExit();
            }
        }

        public void Update(float dt)
        {
            if (mNextGameState != null)
            {
                if (mActiveGameState != null && mActiveGameState.IsGameExiting)
                {
                    mActiveGameState.FadeOut(dt);
                }

                if (mActiveGameState == null || mActiveGameState.IsEndExiting())
                {
                    TGameState lOldState = mActiveGameState;
                    mActiveGameState = mNextGameState;
                    mNextGameState = null;

                    if (lOldState != null)
                    {
                        lOldState.OnExit();
                        lOldState.Dispose();
                    }

                    mActiveGameState.OnEnter(this);
                    mActiveGameState.StartEnter();
                }
            }
            else if (mActiveGameState != null && mActiveGameState.IsGameEntering)
            {
                mActiveGameState.FadeIn(dt);
            }

            if (mActiveGameState != null)
            {
                mActiveGameState.Update(dt);
            }
        }

        #endregion

        #region Properties

        public TBaseGame BaseGame
        {
            get { return mBaseGame; }
        }

        public TGameState ActiveGameState
        {
            get { return mActiveGameState; }
        }

        #endregion
    }
}
