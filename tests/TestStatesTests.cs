using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Burst.Avatar;
using Burst.Game;
using Burst.Graphics;
using Burst.Scene;
using Microsoft.Xna.Framework;
using SnowWar.Game;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// The four test screens, each started by name as the program starts them.
    /// </summary>
    [Collection("Game")]
    public class TestStatesTests : IDisposable
    {
        private readonly TGameFixture mFixture;

        private readonly TimeSpan mMaxElapsedTime;

        public TestStatesTests(TGameFixture fixture)
        {
            mFixture = fixture;
            // One update a frame, so keys are let go within a step of the frame that checks.
            mMaxElapsedTime = TKeys.LimitCatchUp(mFixture, TimeSpan.FromTicks(166667));
        }

        public void Dispose()
        {
            mFixture.Invoke(game => game.MaxElapsedTime = mMaxElapsedTime);
        }

        private TGameState Start(string name)
        {
            TGameState lState = MainGame.CreateFirstState(name);
            Assert.Equal(name, lState.GetType().Name);
            TKeys.Enter(mFixture, lState);
            return lState;
        }

        [Fact]
        public void TestGameLetsThePadPlayerMoveMakeAndThrowSnowballsAmongThreeOthers()
        {
            TGameState lState = Start("TTestGameState");
            TGameWorld lWorld = TKeys.Field<TGameWorld>(lState, "mGameWorld");
            TCharacter lPlayer = TKeys.Field<TCharacter>(lState, "mCharacter");
            Assert.Equal(new[] { 2, 2 }, mFixture.Invoke(game => new[] { lWorld.GetCharacterCount(0), lWorld.GetCharacterCount(1) }));

            float lX = mFixture.Invoke(game => lPlayer.WorldObject.SceneNode.Position.X);
            TKeys.Hold(mFixture, TKeys.Left, 20);
            Assert.True(mFixture.Invoke(game => lPlayer.WorldObject.SceneNode.Position.X) < lX - 0.5f);

            TKeys.Push(TKeys.A, true);
            Assert.True(mFixture.WaitUntil(game => lPlayer.SnowBallCount > 0, 600));
            TKeys.Push(TKeys.A, false);
            Assert.True(mFixture.WaitUntil(game => lPlayer.State == TCharacterState.Idle, 120));
            // X held winds up and aims; the power then rises and falls, and the ball goes at the low.
            TKeys.Push(TKeys.X, true);
            Assert.True(mFixture.WaitUntil(game => lPlayer.BattleRecord.GetRecord(TBattleResultType.SnowballThrown) == 1, 600));
            TKeys.Push(TKeys.X, false);
            // 5 points for the throw, 2 more if it hits the target.
            Assert.InRange(mFixture.Invoke(game => lPlayer.Score), 5.0f, 7.0f);
            TKeys.Leave(mFixture);
        }

        [Fact]
        public void ModelViewerCyclesModelsWithTheirLightsAndFliesTheCamera()
        {
            Color lClearColor = TRenderManager.sClearColor;
            bool lIsEmissive = mFixture.Invoke(game => game.RenderManager.IsEmissiveEnabled);
            try
            {
                TGameState lState = Start("TTestModelState");
                TSceneNode lNode = TKeys.Field<TSceneNode>(lState, "mSceneNode");
                TCamera lCamera = TKeys.Field<TCamera>(lState, "mCamera");
                Assert.Single(mFixture.Invoke(game => lNode.Entities.ToArray()));

                // Page Up from the first model wraps to the tree, which carries the 13 lights.
                TKeys.Press(mFixture, TKeys.PageUp);
                Assert.Equal(14, mFixture.Invoke(game => lNode.Entities.Count));
                TKeys.Press(mFixture, TKeys.PageDown);
                Assert.Single(mFixture.Invoke(game => lNode.Entities.ToArray()));

                TKeys.Hold(mFixture, TKeys.W, 20);
                Assert.True(mFixture.Invoke(game => lCamera.Position.Z) < 2.5f);
                Assert.True(mFixture.Invoke(game => game.RenderManager.IsEmissiveEnabled));
                TKeys.Press(mFixture, TKeys.L);
                Assert.False(mFixture.Invoke(game => game.RenderManager.IsEmissiveEnabled));
                TKeys.Leave(mFixture);
            }
            finally
            {
                TRenderManager.sClearColor = lClearColor;
                mFixture.Invoke(game => game.RenderManager.IsEmissiveEnabled = lIsEmissive);
            }
        }

        [Fact]
        public void AnimationViewerCyclesAnimationsExpressionsAndSnow()
        {
            TGameState lState = Start("TestAnimationState");
            TAvatarEntity lAvatar = TKeys.Field<TAvatarEntity>(lState, "mAvatarEntity");
            TGameWorld lWorld = TKeys.Field<TGameWorld>(lState, "mGameWorld");
            TAvatarAnimationController lAnimations = lAvatar.AnimationController;

            TKeys.Press(mFixture, TKeys.PageDown);
            TKeys.Press(mFixture, TKeys.RB);
            Assert.Equal(2, mFixture.Invoke(game => TKeys.Field<int>(lState, "mAnimationIndex")));
            Assert.True(mFixture.WaitUntil(game => lAnimations.CurrentAnimation == lAnimations.GetAnimation(2), 60));
            TKeys.Press(mFixture, TKeys.PageUp);
            TKeys.Press(mFixture, TKeys.PageUp);
            TKeys.Press(mFixture, TKeys.PageUp);
            Assert.Equal(lAnimations.AnimationCount - 1, mFixture.Invoke(game => TKeys.Field<int>(lState, "mAnimationIndex")));

            // Y raises the eyebrows, A lowers the eyes (wrapping to the last), RT changes the mouth.
            TKeys.Press(mFixture, TKeys.Y);
            TKeys.Press(mFixture, TKeys.A);
            TKeys.Press(mFixture, TKeys.RT);
            Microsoft.Xna.Framework.GamerServices.AvatarExpression lExpression = mFixture.Invoke(game => lAvatar.Expression);
            Assert.Equal(new[] { 1, 1, 13, 13, 1 }, new[] { (int)lExpression.LeftEyebrow, (int)lExpression.RightEyebrow,
                (int)lExpression.LeftEye, (int)lExpression.RightEye, (int)lExpression.Mouth });

            TKeys.Press(mFixture, TKeys.KeypadPlus);
            Assert.Equal(TSnowEffectorType.None + 1, mFixture.Invoke(game => lWorld.SnowEffector.SnowEffectorType));
            TKeys.Leave(mFixture);
        }

        [Fact]
        public void PhysicsTestMovesTheCircleAtSevenWithArrowsAndOnlyTheFirstBoxLetsItThrough()
        {
            TGameState lState = Start("TTestPhyscisState");
            FarseerGames.FarseerPhysics.Dynamics.Body lCircle = TKeys.Field<TFarseerWorldObject>(lState, "mWorldObject").Body;
            TUpdateCounter lCounter = new TUpdateCounter();
            mFixture.Invoke(game => game.Components.Add(lCounter));
            try
            {
                // Down runs towards +Y, through the first box at (0, 5), whose handler vetoes it.
                float lY = mFixture.Invoke(game => lCircle.Position.Y);
                int lUpdates = lCounter.Count;
                TKeys.Push(TKeys.ArrowDown, true);
                Assert.True(mFixture.WaitUntil(game => lCircle.Position.Y > 7.5f, 300));
                float lSpeed = mFixture.Invoke(game => (lCircle.Position.Y - lY) / ((lCounter.Count - lUpdates) / 60.0f));
                TKeys.Push(TKeys.ArrowDown, false);
                // Drag takes the set speed of 7 down a little in each step.
                Assert.InRange(lSpeed, 5.0f, 7.0f);
                Assert.True(mFixture.WaitUntil(game => lCircle.LinearVelocity == Vector2.Zero, 10));

                // Under the second box, Up is stopped by it.
                Assert.True(mFixture.Invoke(game => lCircle.Position.X) < 0.5f);
                TKeys.Push(TKeys.ArrowRight, true);
                mFixture.WaitUntil(game => lCircle.Position.X >= 2.8f, 120);
                TKeys.Push(TKeys.ArrowRight, false);
                Assert.InRange(mFixture.Invoke(game => lCircle.Position.X), 2.8f, 3.2f);
                TKeys.Hold(mFixture, TKeys.ArrowUp, 60);
                Assert.True(mFixture.Invoke(game => lCircle.Position.Y) > 5.5f, "passed the second box at " + mFixture.Invoke(game => lCircle.Position));
            }
            finally
            {
                mFixture.Invoke(game => game.Components.Remove(lCounter));
            }
            TKeys.Leave(mFixture);
        }

        private sealed class TUpdateCounter : IGameComponent, IUpdateable
        {
            public int Count;

            public bool Enabled => true;

            public int UpdateOrder => 0;

            public event EventHandler<EventArgs> EnabledChanged { add { } remove { } }

            public event EventHandler<EventArgs> UpdateOrderChanged { add { } remove { } }

            public void Initialize()
            {
            }

            public void Update(GameTime gameTime) => Count++;
        }
    }

    /// <summary>
    /// Keys reach the game as the window's own would: as SDL key events, which the game's keyboard
    /// and the keyboard pad both read. Also enters and leaves states and reads their fields.
    /// </summary>
    internal static class TKeys
    {
        public static readonly (int Scancode, int Code) A = (44, ' '), B = (42, '\b'), X = (6, 'c'), Y = (25, 'v'),
            Start = (19, 'p'), Up = (12, 'i'), Down = (14, 'k'), Left = (13, 'j'), Right = (15, 'l'), RB = (18, 'o'),
            RT = (16, 'm'), L = (15, 'l'), W = (26, 'w'), ArrowRight = (79, 0x4000004F), ArrowLeft = (80, 0x40000050),
            ArrowDown = (81, 0x40000051), ArrowUp = (82, 0x40000052), PageUp = (75, 0x4000004B),
            PageDown = (78, 0x4000004E), KeypadPlus = (87, 0x40000057);

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_PushEvent(byte[] sdlEvent);

        public static void Push((int Scancode, int Code) key, bool isDown)
        {
            byte[] lEvent = new byte[56];
            BitConverter.GetBytes(isDown ? 0x300 : 0x301).CopyTo(lEvent, 0);
            lEvent[12] = (byte)(isDown ? 1 : 0);
            BitConverter.GetBytes(key.Scancode).CopyTo(lEvent, 16);
            BitConverter.GetBytes(key.Code).CopyTo(lEvent, 20);
            SDL_PushEvent(lEvent);
        }

        public static void Hold(TGameFixture fixture, (int Scancode, int Code) key, int frames)
        {
            Push(key, true);
            fixture.WaitFrames(frames);
            Push(key, false);
            fixture.WaitFrames(2);
        }

        public static void Press(TGameFixture fixture, (int Scancode, int Code) key) => Hold(fixture, key, 2);

        /// <summary>
        /// Makes state the active one and waits until it takes input (its fade-in done).
        /// </summary>
        public static void Enter(TGameFixture fixture, TGameState state)
        {
            fixture.Invoke(game => game.GameStateManager.SetActiveGameState(state));
            Assert.True(fixture.WaitUntil(game => game.GameStateManager.ActiveGameState == state && state.CanInput(), 1200));
        }

        public static void Leave(TGameFixture fixture) => Enter(fixture, new TGameFixture.TIdleState());

        /// <summary>
        /// Lets a slow frame catch up in at most limit of game time, not in many updates: a key
        /// held for two frames then never lasts the 0.4 s after which the menus repeat it, and
        /// lets go soon after its frame. Returns the limit to restore.
        /// </summary>
        public static TimeSpan LimitCatchUp(TGameFixture fixture, TimeSpan limit)
        {
            TimeSpan lLimit = fixture.Invoke(game => game.MaxElapsedTime);
            fixture.Invoke(game => game.MaxElapsedTime = limit);
            return lLimit;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
