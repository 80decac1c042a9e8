/*
 * Base for one screen or phase of the game, driven by a TGameStateManager. OnEnter must run first,
 * because it stores the manager and creates the state's own TGUIManager. One fade value, shared by
 * entering and exiting, sets the alpha of a full-screen black quad: StartEnter and then repeated
 * FadeIn calls take it from mFadingTime down to zero, and StartExit and then FadeOut take it from
 * zero up to mFadingTime and mark the state exited. Update holds back the start of play until
 * loading has ended and a confirm press arrives. NeedUpdateWorld, CanInput and IsGameTransiting
 * turn the flags into answers for the manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Burst.GUI;

namespace Burst.Game
{
    public abstract class TGameState : IDisposable
    {
        private float mFadingTime = 0.5f; // how long we fade in to come in to this state
        private bool mNeedWorldUpdate = true; // whether the entity manager need update in this state ?

        private TGameStateManager mGameStateManager;

        private float mCurrentFadeTime; // when a game state starts entering, this var is set to the fading time
                                        // and decreases until it becomes 0.0f; when exiting, it starts at 0.0f
                                        // and increases up to the fading time

        private bool mIsGameExiting; // whether or not we're fading out
        private bool mIsGameEntering; // whether or not we're fading in
        /// <summary>
        /// Stays false until Update sees a confirm press after EndLoading, or until the setter sets
        /// it; NeedUpdateWorld returns false while it is false.
        /// </summary>
        private bool mIsGameStarted;
        private bool mIsGamePaused; // whether or not the game is paused
        private bool mIsExited;  // whether or not this game state has exited

        private bool mIsFinishedLoading; // Has finished loading
        private bool mCanPause;

        private TGUIManager mGuiManager;


        // flag to detect redundant calls
        private bool mIsDisposed;

        // dispose all managed and unmanaged resources
        protected virtual void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                if (disposing)
                {
                    // The GUI manager is the one created in OnEnter; mIsDisposed is set only on
                    // this path, so a later Dispose call skips the work.
                    mGuiManager.Dispose();
                    mIsDisposed = true;
                }
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// Act as Constructor, Initialize this State
        public virtual void OnEnter(TGameStateManager gameStateManager)
        {
            mGameStateManager = gameStateManager;
            mGuiManager = new TGUIManager(mGameStateManager.BaseGame);
            // Forces a full garbage collection each time a state is entered.
            GC.Collect();
        }

        public virtual void OnExit()
        {
        }

        public virtual void Update(float dt) 
        {
            TBaseGame game = mGameStateManager.BaseGame;
            // This check does nothing until a subclass calls EndLoading, and nothing once play has
            // started; Enter, or A on pad one or two, sets the started flag once.
            if (mIsGameStarted == false && mIsFinishedLoading == true)
            {
                if (game.InputManager.HasKeyPressed(Keys.Enter) || game.InputManager.HasButtonPressed(Buttons.A)
                    || game.InputManager.HasButtonPressed(PlayerIndex.Two, Buttons.A))
                {
                    mIsGameStarted = true;
                }
            }
        }

        public virtual void Draw(float dt) { }
        
        public virtual void DrawInterface(float dt) { }

        public virtual void PreDraw() { }

        public virtual void PostDraw()
        {
            // The quad's alpha is mCurrentFadeTime / mFadingTime: with the default 0.5 fade, 0.3
            // left while entering gives alpha 0.6, and it clears at zero. After exit the quad
            // keeps being drawn at full alpha, so the screen stays covered.
            if (mIsGameEntering || mIsGameExiting || mIsExited)
                mGameStateManager.BaseGame.RenderManager.DrawFullScreenQuad(
                    new Color(Color.Black, mCurrentFadeTime / mFadingTime));
        }

        public void DrawTransition() 
        {
            // Draws the same fade quad, black from the zero vector, whatever the transition flags
            // are.
            mGameStateManager.BaseGame.RenderManager.DrawFullScreenQuad(new Color(new Vector4(Vector3.Zero, mCurrentFadeTime / mFadingTime)));
        }

        public void ResetWorldAndUnloadResources()
        {
            mGameStateManager.BaseGame.Reset();
            // Resets the whole game through BaseGame, then empties this state's GUI layout.
            mGuiManager.ClearLayout();
        }

        /* Game Transition */
        public bool NeedUpdateWorld()
        {
            // All four conditions must hold: not fading out, play started, not paused, and the
            // state wanting world updates; fading in does not block it.
            return !mIsGameExiting && mIsGameStarted && !mIsGamePaused && mNeedWorldUpdate;
        }

        public bool IsGameTransiting()
        {
            return mIsGameEntering || mIsGameExiting;
        }

        public void StartExit()
        {
            // Exit counts up from zero; this reset is needed because entering leaves the value at
            // or below zero.
            mCurrentFadeTime = 0.0f;
            mIsGameExiting = true;
        }

        public void FadeOut(float dt)
        {
            mCurrentFadeTime += dt;
            // Any overshoot is kept, so the value may end above mFadingTime; the exited flag then
            // keeps PostDraw drawing.
            if (mCurrentFadeTime >= mFadingTime)
            {
                mIsGameExiting = false;
                mIsExited = true;
            }   
        }

        public bool IsEndExiting()
        {
            // True whenever no fade-out is running, including before StartExit has been called.
            return mIsGameExiting == false;
        }

        public void StartEnter()
        {
            // Entering counts down from the full fade time, so the first quad drawn is opaque.
            mCurrentFadeTime = mFadingTime;
            mIsGameEntering = true;
        }

        public void FadeIn(float dt)
        {
            mCurrentFadeTime -= dt;
            // Ends once the value reaches or passes zero; a negative remainder is left as it is.
            if (mCurrentFadeTime <= 0.0f)
            {
                mIsGameEntering = false;
            }
        }

        public bool IsEndEntering()
        {
            return mIsGameEntering == false;
        }

        //@@ call it at the end of update()
        public void SetActiveGameState(TGameState gameState)
        {
            mGameStateManager.SetActiveGameState(gameState);
        }

        public bool CanInput()
        {
            // Blocks input during either fade, after exit, and while the Guide overlay from
            // GamerServices is visible.
            return (!this.mIsGameEntering && !this.mIsGameExiting && !this.mIsExited && !Guide.IsVisible);
        }

        protected void StartLoading()
        {
            // Clearing this stops Update from accepting the start press until EndLoading is
            // called.
            mIsFinishedLoading = false;
        }

        protected void EndLoading()
        {
            mIsFinishedLoading = true;
        }

        /* Properties */
        public TBaseGame BaseGame 
        {
            get { return mGameStateManager.BaseGame; }
        }

        protected ContentManager Content
        {
            get { return mGameStateManager.BaseGame.ContentManager; }
        }

        protected float CurrentFadingTime
        {
            get { return mFadingTime; }
        }

        public bool IsGameExiting
        {
            set { mIsGameExiting = value; }
            get { return mIsGameExiting; }
        }

        public bool IsGameEntering
        {
            set { mIsGameEntering = value; }
            get { return mIsGameEntering; }
        }

        public bool IsGameStarted
        {
            set { mIsGameStarted = value; }
            get { return mIsGameStarted; }
        }

        public bool IsGamePaused
        {
            set { mIsGamePaused = value; }
            get { return mIsGamePaused; }
        }

        public bool IsGameExited
        {
            set { mIsExited = value; }
            get { return mIsExited; }
        }

        public TGameStateManager GameStateManager
        {
            get { return mGameStateManager; }
        }

        public TGUIManager GUIManager
        {
            get { return mGuiManager; }
            set { mGuiManager = value; }
        }

        public bool NeedWorldUpdate
        {
            get { return mNeedWorldUpdate; }
            set { mNeedWorldUpdate = value; }
        }

        public bool CanPause
        {
            get { return mCanPause; }
            set { mCanPause = value; }
        }

        public float FadingTime
        {
            get { return mFadingTime; }
        }

        public float CurrentFadeTime { get { return mCurrentFadeTime; } }
    }
}
