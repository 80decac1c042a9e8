/*
 * Shows the items unlocked after an arcade level and then moves on. The constructor does the
 * unlocking at once: it records the saved unlock index, advances it by up to two and unlocks the
 * matching entries of TStatics.sItemUnlocked. OnEnter loads textures and starts the snow and ring
 * effects, and Update runs them every frame. Update also counts time and reads input while the
 * guide is hidden and the game is not exiting. After more than one second, pressing A saves and
 * opens the arcade road for the level, or the arcade end screen past level 7. DrawInterface draws
 * the background, snow, ring and the one or two new items.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Burst.Game;
using SnowWar.Game;

namespace SnowWar.GameState
{
    internal class TShowUnlockedItemState : TGameState
    {
        private SpriteFont mFont = null;
        private Texture2D mSkin = null;
        private Texture2D mIconSkin = null;
        private Texture2D mTitleSkin = null;
        private Texture2D mBackground = null;
        private Texture2D mPathBackground = null;
        private TSnowEffector mSnowEffector = null;
        private TRingEffector mRingEffector = null;
        private float mTimer = 0f;
        /// <summary>
        /// Saved unlock index before this screen added to it. Items from here + 1 on are the new
        /// ones both unlocked and drawn.
        /// </summary>
        private int mLastUnlockIndex;
        private int mLevel;
        private int mUnlockCount;
        private TGameWorld mGameWorld = null;
        public TShowUnlockedItemState(int level, int unlockCount, TGameWorld gameWorld)
        {
            this.mLastUnlockIndex = TSaveData.OptionData.UnlockIndex;
            this.mLevel = level;
            // Capped at two because the layout has at most two slots. From UnlockIndex 3 with
            // unlockCount 5, the count becomes 2, entries 4 and 5 are unlocked and the saved index
            // becomes 5.
            this.mUnlockCount = Math.Min(2, unlockCount);
            this.mGameWorld = gameWorld;
            TSaveData.OptionData.UnlockIndex += this.mUnlockCount;
            // Keeps the saved index on the last valid entry when the new total runs past the end
            // of the table.
            if (TSaveData.OptionData.UnlockIndex >= TStatics.sItemUnlocked.Length)
                TSaveData.OptionData.UnlockIndex = TStatics.sItemUnlocked.Length - 1;

            for (int i = 0; i < this.mUnlockCount; i++)
            {
                int index = this.mLastUnlockIndex + 1 + i;
                // Entries past the end of the table are skipped, so a high starting index unlocks
                // fewer items than counted.
                if (index >= 0 && index < TStatics.sItemUnlocked.Length)
                    TItemUnlocked.Unlock(TStatics.sItemUnlocked[index]);
            }
        }
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);

            ContentManager contentManager = this.BaseGame.Content;
            TBaseGame baseGame = this.BaseGame;

            this.mFont = contentManager.Load<SpriteFont>("Arial");
            this.mSkin = contentManager.Load<Texture2D>("Texture/AvatarSnowWar_GUI_export");
            this.mIconSkin = contentManager.Load<Texture2D>("Texture/ASW_icons_export");
            this.mTitleSkin = contentManager.Load<Texture2D>("Texture/ASW_GUI_titles");
            this.mBackground = contentManager.Load<Texture2D>("Texture/ASW_GUI_Bkgd");
            this.mPathBackground = contentManager.Load<Texture2D>("Texture/ASW_arcade_route");

            this.mSnowEffector = new TSnowEffector(baseGame);
            this.mSnowEffector.SetRandomSnowType();
            this.mSnowEffector.PromptSnow();

            this.mRingEffector = new TRingEffector(contentManager.Load<Texture2D>("Texture/ring"));
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            this.mSnowEffector.Update(dt);
            this.mRingEffector.Update(dt);

            // While the guide is shown or the game is exiting, the timer and input pause but the
            // effects keep animating, so the one-second delay counts only active time.
            if (!Guide.IsVisible &&
                !this.IsGameExiting  &&
                !this.IsGameExited)
            {
                this.mTimer += dt;
                this.ProcessInput(dt);
            }
        }
        public override void Draw(float dt)
        {
            base.Draw(dt);
        }
        public override void DrawInterface(float dt)
        {
            base.DrawInterface(dt);
            
            TBaseGame baseGame = this.BaseGame;
            SpriteBatch spriteBatch = this.BaseGame.SpriteBatch;

            // Draw order sets the layering. The background is drawn in its own batch, which is
            // closed before the snow effector's Draw (it takes no SpriteBatch). A second batch
            // then puts the ring and items above the snow.
            spriteBatch.Begin();

            spriteBatch.Draw(
                this.mBackground,
                Vector2.Zero,
                Color.White);

            spriteBatch.End();

            this.mSnowEffector.Draw();

            spriteBatch.Begin();

            this.mRingEffector.Draw(spriteBatch);

            this.DrawItems(spriteBatch);

            spriteBatch.End();
        }
        #region Input
        private void ProcessInput(float dt)
        {
            TInputManager inputManager = this.BaseGame.InputManager;
            this.ProcessGamepadInput(inputManager, dt);
        }
        private void ProcessGamepadInput(TInputManager inputManager, float dt)
        {
            if (this.CanExit() &&
                inputManager.HasButtonPressedForAll(Buttons.A))
            {
                TAudioHelper.PlayCue2D(TAudioHelper.TCue2DType.Change);
                // Saving before the state changes writes the unlock index and unlocked items
                // advanced in the constructor.
                TSaveData.Save(this.BaseGame);

                // Levels up to 7 go back to the arcade route with this level number. Any higher
                // level ends the arcade run and passes the game world on.
                if(this.mLevel <= 7)
                    this.SetActiveGameState(new TArcadeRoadState(this.mLevel));
                else
                    this.SetActiveGameState(new TArcadeEndState(this.mGameWorld));
            }
        }
        #endregion
        #region Output
        private bool CanExit()
        {
            // Strictly more than one second of active time must pass, which keeps a held or
            // repeated A press from skipping the screen at once.
            return this.mTimer > 1f;
        }
        private void DrawItems(SpriteBatch sb)
        {
            Vector2 position = Vector2.Zero;

            position.Y = 80f;
            // Dark text strip 1280 wide, 4 pixels above the heading's Y, drawn behind
            // "Congratulations!".
            sb.Draw(this.mSkin,
                new Rectangle(0, (int)position.Y - 4, 1280, 45),
                TRects.sRect[(int)TRects.TRectType.TextBackground],
                Color.Black);

            TGUIHelper.DrawTextCentered(sb, this.mFont, "Congratulations!", (int)position.Y);

            // The first test implies the second, so the title shows whenever at least one entry
            // lies past the last saved index.
            if(this.mLastUnlockIndex + 2 < TStatics.sItemUnlocked.Length ||
                this.mLastUnlockIndex + 1 < TStatics.sItemUnlocked.Length)
            {
            TGUIHelper.DrawImageCentered(sb, this.mTitleSkin, 220,
                ref TRects.sRect[(int)TRects.TRectType.ItemUnlocked],
                    Color.White);
            }

            float gap = 50f;
            // Any count other than one takes the two-slot layout below.
            if (this.mUnlockCount == 1)
            {
                position.Y = 300f;
                // Centres one item on X = 640, the middle of the 1280-wide layout. Width is an
                // int, so halving it rounds down.
                position.X = 640f - TRects.sRects[(int)TRects.TRectsType.ItemUnlock][0].Width / 2;
                // The first item unlocked in the constructor, one past the last unlocked before.
                int index = this.mLastUnlockIndex+1;
                if (index < TStatics.sItemUnlocked.Length)
                    TItemUnlockedState.DrawUnlockedItem(sb, this.mSkin, this.mIconSkin, this.mFont,
                        ref position, 1f, 1f, 1f, index);
            }
            else
            {
                position.Y = 300f;
                // Two items sit gap units either side of the centre. For an item width of 200 the
                // left one starts at 390, ending at 590, and the right one starts at 690.
                position.X = 640f - gap - TRects.sRects[(int)TRects.TRectsType.ItemUnlock][0].Width;
                int index = this.mLastUnlockIndex+1;

                if (index < TStatics.sItemUnlocked.Length)
                    TItemUnlockedState.DrawUnlockedItem(sb, this.mSkin, this.mIconSkin, this.mFont,
                        ref position, 1f, 1f, 1f, index);

                position.X = 640f + gap;
                // The second slot shows the next table entry, and the bound check skips it if that
                // runs past the end.
                index++;
                if (index < TStatics.sItemUnlocked.Length)
                    TItemUnlockedState.DrawUnlockedItem(sb, this.mSkin, this.mIconSkin, this.mFont,
                        ref position, 1f, 1f, 1f, index);
            }

            // The Continue prompt appears only once A is accepted, so the prompt and the input
            // stay in step.
            if (this.CanExit())
            {
                position.X = 800f;
                position.Y = 595f;
                TGUIHelper.DrawButtonInstruction(sb, this.mSkin, this.mFont,
                    ref position, TRects.TButtonRectType.A, "Continue");
            }
        }
        #endregion
    }
}
