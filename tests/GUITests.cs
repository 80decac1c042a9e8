/*
 * Tests of the GUI layer: focus movement, confirm and cancel flags, popups, and exclusive
 * controller mode, plus an image that slides and a button group that fades. The input tests queue
 * frame steps inside a setup callback that Run executes on the game thread. Run then replays one
 * step per frame. Tap turns a button press into three steps: press, check and release, then one
 * idle frame. The constructor learns which player index each virtual pad was given before any test
 * reads sPlayers. Layout must be called inside a Run setup, because it builds on the mGui that Run
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Burst.Game;
using Burst.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Drives TGUIManager through real pads: two virtual game controllers attached to SDL, read
    /// through MonoGame's GamePad by the shared game's input manager. Each frame runs one step after
    /// the manager's Update; a pad change made in a step is read on the next frame. The pads are
    /// attached once, with the first test, and kept for the later ones.
    /// </summary>
    [Collection("Game")]
    public class GUITests
    {
        /// <summary>
        /// Button indices in SDL's game controller order. Each one is below the 15 buttons every
        /// virtual pad is attached with.
        /// </summary>
        const int sA = 0, sB = 1, sBack = 4, sDPadDown = 12, sDPadRight = 14;

        /// <summary>
        /// Native SDL calls bound by library file name, so that shared library must load at run
        /// time.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        /// <summary>
        /// Static so the pads outlive each test instance. It stays null until the first constructor
        /// attaches them.
        /// </summary>
        static IntPtr[] sPads;
        // The player index MonoGame gave each virtual pad.
        static PlayerIndex[] sPlayers = new PlayerIndex[2];

        readonly TGameFixture mFixture;
        /// <summary>
        /// Frame steps queued by a test's setup. Run executes entry k on frame k + 3.
        /// </summary>
        readonly List<Action> mSteps = new List<Action>();
        /// <summary>
        /// Recreated by every Run on the game thread. Layout and the steps use the latest one.
        /// </summary>
        TGUIManager mGui;

        public GUITests(TGameFixture fixture)
        {
            mFixture = fixture;
            // xUnit builds a new instance for each test, so this static check limits attaching to
            // the first instance.
            if (sPads == null)
            {
                sPads = new IntPtr[2];
                fixture.Invoke(game =>
                {
                    for (int i = 0; i < sPads.Length; i++)
                    {
                        // A game controller with 6 axes and 15 buttons; triggers rest at minimum.
                        sPads[i] = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
                        SDL_JoystickSetVirtualAxis(sPads[i], 4, short.MinValue);
                        SDL_JoystickSetVirtualAxis(sPads[i], 5, short.MinValue);
                    }
                });
                Run(game =>
                {
                    for (int i = 0; i < sPads.Length; i++)
                    {
                        // Copies the for variable, which C# does not give each iteration. Without
                        // the copy, both checks would see the loop's final value of 2.
                        int pad = i;
                        // Finds the pad's player index by holding Back on it alone.
                        Tap(pad, sBack, () =>
                        {
                            // Tries all four player indices. Only the pad just pressed has Back
                            // down, because the other pad's tap was released and read earlier.
                            for (int p = 0; p < 4; p++)
                                if (game.InputManager.IsButtonDown((PlayerIndex)p, Buttons.Back)) sPlayers[pad] = (PlayerIndex)p;
                        });
                    }
                });
                // Drops the discovery steps, which have already run, so the test's own Run does
                // not replay them.
                mSteps.Clear();
            }
        }

        void Set(int pad, int button, bool down)
        {
            SDL_JoystickSetVirtualButton(sPads[pad], button, (byte)(down ? 1 : 0));
        }

        /// <summary>
        /// Three steps: press now, then (after the press was read) run check and release, then wait.
        /// </summary>
        void Tap(int pad, int button, Action check)
        {
            mSteps.Add(() => Set(pad, button, true));
            mSteps.Add(() => { check?.Invoke(); Set(pad, button, false); });
            // The idle step lets the release be read before a following Tap presses again, so
            // back-to-back taps count as separate presses.
            mSteps.Add(() => { });
        }

        TGUILayout Layout(params string[][] groups)
        {
            TGUILayout layout = new TGUILayout(mGui);
            foreach (string[] names in groups)
            {
                TButtonGroup group = new TButtonGroup(mGui);
                // A non-circular group does not wrap inside itself. Down past its last button
                // leaves the group, and any wrapping comes from the layout.
                group.IsCircular = false;
                for (int i = 0; i < names.Length; i++)
                {
                    // Uses the "Button" bound that Run registers, stacking buttons 40 pixels
                    // apart, so the third one sits at y = 80.
                    TButton button = new TButton(mGui, "Button", new Rectangle(0, i * 40, 100, 30));
                    button.Text = names[i];
                    group.AddButton(button);
                }
                layout.AddButtonGroup(group);
            }
            // Gives the new layout its starting focus, which the tests expect to be the first
            // group's first button.
            layout.Focus();
            return layout;
        }

        /// <summary>
        /// Sets up a fresh GUI manager on the game thread, then runs the steps on consecutive
        /// frames after a few frames that let the pads settle.
        /// </summary>
        void Run(Action<MainGame> setup)
        {
            // The setup also queues the steps, so mSteps.Count is final before the first frame
            // compares against it.
            mFixture.Invoke(game =>
            {
                mGui = new TGUIManager(game);
                mGui.AddButtonBound("Button", new Rectangle[] { new Rectangle(0, 0, 100, 30) });
                setup(game);
            });
            // Frames 0 to 2 only update the GUI, while the pads settle.
            int frame = 0;
            // The frame limit equals the frames needed, so the run fails if the callback has not
            // finished in time. Two Taps make 6 steps, which take 9 frames.
            Assert.True(mFixture.WaitUntil(game =>
            {
                // The GUI update comes before the step, so a check sees flags the manager set
                // during this same frame.
                mGui.Update((float)game.TargetElapsedTime.TotalSeconds);
                if (frame >= 3) mSteps[frame - 3]();
                return ++frame >= mSteps.Count + 3;
            }, mSteps.Count + 3));
        }

        [Fact]
        public void DownMovesFocusThroughTheGroupsAndWraps()
        {
            List<string> focus = new List<string>();
            // Each tap is recorded on the frame its press is read. Focus goes A0 to A1 inside the
            // first group, then A1 to B0 in the next group, then wraps from the last group back to
            // A0. The "+" marks that the manager reported a focus move.
            Run(game =>
            {
                // Down from a group focused by reference goes on to the group after it.
                TGUILayout jumped = Layout(new[] { "A0" }, new[] { "B0" }, new[] { "C0" });
                jumped.FocusGroup(jumped.GetButtonGroup(1), true);
                jumped.FocusMoveDown();
                // This layout is never made the manager's layout, so it is read at once, before
                // any frame runs.
                focus.Add(jumped.CurrentFocusButton.Text);

                TGUILayout layout = Layout(new[] { "A0", "A1" }, new[] { "B0" });
                mGui.GUILayout = layout;
                for (int i = 0; i < 3; i++)
                    Tap(0, sDPadDown, () => focus.Add(layout.CurrentFocusButton.Text + (mGui.HasMoveFocus() ? "+" : "")));
            });
            Assert.Equal(new[] { "C0", "A1+", "B0+", "A0+" }, focus);
        }

        [Fact]
        public void AnImageSlidesToItsTargetAlongEitherAxisAndLeavesWhenHidden()
        {
            // No frames run here. Each Update is called directly with a 1/60 s step.
            mFixture.Invoke(game =>
            {
                Texture2D skin = new Texture2D(game.GraphicsDevice, 100, 100);
                // Both showers end at (240, 300). One starts 1140 pixels to the right and the
                // other 500 pixels below, so each slides along a single axis.
                TImageShower sideways = new TImageShower(skin, new Vector2(1380, 300), new Vector2(240, 300));
                TImageShower upwards = new TImageShower(skin, new Vector2(240, 800), new Vector2(240, 300));
                foreach (TImageShower shower in new[] { sideways, upwards })
                {
                    shower.Show();
                    // Sixty 1/60 s updates make one second, by which time the slide must be over
                    // and the state back to Normal.
                    for (int i = 0; i < 60; i++)
                        shower.Update(1.0f / 60, game.InputManager);
                    Assert.Equal("Normal", TKeys.Field<object>(shower, "mState").ToString());
                    Assert.Equal(new Vector2(240, 300), TKeys.Field<Vector2>(shower, "mLeftTop"));
                }
                // Another second after Hide must leave the shower inactive.
                sideways.Hide();
                for (int i = 0; i < 60; i++)
                    sideways.Update(1.0f / 60, game.InputManager);
                Assert.False(sideways.IsActive());
            });
        }

        [Fact]
        public void ABlendGroupShowsAtFullAlphaOrFadesInFromItsStartAlpha()
        {
            mFixture.Invoke(game =>
            {
                TGUIManager gui = new TGUIManager(game);
                // A 1x1 skin texture is added to the manager before the groups are created and
                // drawn.
                gui.AddSkin(new Texture2D(game.GraphicsDevice, 1, 1));
                TBlendButtonGroup plain = new TBlendButtonGroup(gui, Point.Zero), fading = new TBlendButtonGroup(gui, Point.Zero);
                // Only the fading group starts at alpha 0. The plain group keeps its default start
                // alpha.
                fading.StartAlpha = 0.0f;
                foreach (TBlendButtonGroup group in new[] { plain, fading })
                {
                    group.Activate();
                    // A single 1/60 s draw. The plain group must already read 255, while the
                    // fading one may only have risen to between 1 and 20.
                    group.Draw(1.0f / 60);
                }
                Assert.Equal(255, plain.Color.A);
                Assert.InRange(fading.Color.A, 1, 20);
            });
        }

        [Fact]
        public void AOnTheFocusedButtonPressesItWithThePadsPlayerIndex()
        {
            List<string> presses = new List<string>();
            Run(game =>
            {
                TGUILayout layout = Layout(new[] { "A0", "A1" });
                // The handler sits only on A1, so a press that reached A0 would not be recorded.
                layout.GetButtonGroup(0).GetButton(1).PressEvent += (button, player) => presses.Add(button.Text + " " + player);
                mGui.GUILayout = layout;
                // Pad 1 is the second virtual pad. Its press must come through with the player
                // index the constructor found for it.
                Tap(1, sDPadDown, null);
                // The confirm flag is checked on the frame the A press is read.
                Tap(1, sA, () => Assert.True(mGui.mHasConfirmAction));
            });
            Assert.Equal(new[] { "A1 " + sPlayers[1] }, presses);
        }

        [Fact]
        public void APopupTakesTheInputFromTheLayoutUnderIt()
        {
            List<string> presses = new List<string>();
            TGUILayout layout = null, popup = null;
            Run(game =>
            {
                layout = Layout(new[] { "L0", "L1" });
                popup = Layout(new[] { "P0", "P1" });
                layout.GetButtonGroup(0).GetButton(0).PressEvent += (button, player) => presses.Add(button.Text);
                popup.GetButtonGroup(0).GetButton(1).PressEvent += (button, player) => presses.Add(button.Text);
                mGui.GUILayout = layout;
                // The popup goes over the layout, and both taps below go to the popup.
                mGui.AddPopupLayout(popup);
                Tap(0, sDPadDown, null);
                Tap(0, sA, null);
            });
            // The layout keeps L0 and its L0 handler never fires, while the popup moves to P1 and
            // presses it.
            Assert.Equal("L0", layout.CurrentFocusButton.Text);
            Assert.Equal("P1", popup.CurrentFocusButton.Text);
            Assert.Equal(new[] { "P1" }, presses);
        }

        [Fact]
        public void InExclusiveModeAnotherPadIsIgnored()
        {
            List<string> presses = new List<string>();
            TGUILayout layout = null;
            Run(game =>
            {
                layout = Layout(new[] { "A0", "A1" });
                layout.GetButtonGroup(0).GetButton(0).PressEvent += (button, player) => presses.Add(player.ToString());
                mGui.GUILayout = layout;
                // Exclusive mode is set inside the first step, so it is already in place before
                // any pad is pressed.
                mSteps.Add(() =>
                {
                    mGui.IsInExclusiveControllerMode = true;
                    mGui.ExclusiveController = sPlayers[0];
                });
                Tap(1, sDPadDown, null);
                // The right flag must stay false even on the frame pad 1's DPad Right is read.
                Tap(1, sDPadRight, () => Assert.False(mGui.mHasRightAction));
                Tap(1, sA, null);
                // Only this press, from pad 0, may reach A0, and the recorded player must be pad
                // 0's index.
                Tap(0, sA, null);
            });
            Assert.Equal("A0", layout.CurrentFocusButton.Text);
            Assert.Equal(new[] { sPlayers[0].ToString() }, presses);
        }

        [Fact]
        public void BRaisesTheCancelFlagForOneFrame()
        {
            List<bool> cancel = new List<bool>();
            Run(game =>
            {
                mGui.GUILayout = Layout(new[] { "A0" });
                // The flag is read on the frame the B press is read, and then B is released.
                Tap(0, sB, () => cancel.Add(mGui.mHasCancelAction));
                // This step runs after Tap's idle step, two frames after the press was read, when
                // the flag must be clear again.
                mSteps.Add(() => cancel.Add(mGui.mHasCancelAction));
            });
            Assert.Equal(new[] { true, false }, cancel);
        }
    }
}
