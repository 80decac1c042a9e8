using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Burst.Game;
using Burst.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SnowWar.Tests
{
    /// <summary>
    /// Drives TGUIManager through real pads: two virtual game controllers attached to SDL, read
    /// through MonoGame's GamePad by a running TBaseGame. Each frame runs one step after the
    /// manager's Update; a pad change made in a step is read on the next frame. A disposed game
    /// cannot be followed by another in the same process, so the games are left undisposed, and
    /// the pads are attached once, with the first game, and kept for the later ones.
    /// </summary>
    public class GUITests
    {
        const int sA = 0, sB = 1, sBack = 4, sDPadDown = 12, sDPadRight = 14;

        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        static IntPtr[] sPads;
        // The player index MonoGame gave each virtual pad.
        static PlayerIndex[] sPlayers = new PlayerIndex[2];

        class TPadGame : TBaseGame
        {
            public TGUIManager mGui;
            public List<Action> mSteps = new List<Action>();
            public Action<TPadGame> mSetup;
            int mFrame;

            public TPadGame()
            {
                IsFixedTimeStep = false;
                if (sPads == null)
                {
                    sPads = new IntPtr[2];
                    for (int i = 0; i < sPads.Length; i++)
                    {
                        // A game controller with 6 axes and 15 buttons; triggers rest at minimum.
                        sPads[i] = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
                        SDL_JoystickSetVirtualAxis(sPads[i], 4, short.MinValue);
                        SDL_JoystickSetVirtualAxis(sPads[i], 5, short.MinValue);
                        int pad = i;
                        // Finds the pad's player index by holding Back on it alone.
                        Tap(pad, sBack, () =>
                        {
                            for (int p = 0; p < 4; p++)
                                if (InputManager.IsButtonDown((PlayerIndex)p, Buttons.Back)) sPlayers[pad] = (PlayerIndex)p;
                        });
                    }
                }
            }

            public void Set(int pad, int button, bool down)
            {
                SDL_JoystickSetVirtualButton(sPads[pad], button, (byte)(down ? 1 : 0));
            }

            /// <summary>
            /// Two steps: press now, then (after the press was read) run check and release.
            /// </summary>
            public void Tap(int pad, int button, Action check)
            {
                mSteps.Add(() => Set(pad, button, true));
                mSteps.Add(() => { check?.Invoke(); Set(pad, button, false); });
                mSteps.Add(() => { });
            }

            public TGUILayout Layout(params string[][] groups)
            {
                TGUILayout layout = new TGUILayout(mGui);
                foreach (string[] names in groups)
                {
                    TButtonGroup group = new TButtonGroup(mGui);
                    group.IsCircular = false;
                    for (int i = 0; i < names.Length; i++)
                    {
                        TButton button = new TButton(mGui, "Button", new Rectangle(0, i * 40, 100, 30));
                        button.Text = names[i];
                        group.AddButton(button);
                    }
                    layout.AddButtonGroup(group);
                }
                layout.Focus();
                return layout;
            }

            protected override void LoadContent()
            {
                mGui = new TGUIManager(this);
                mGui.AddButtonBound("Button", new Rectangle[] { new Rectangle(0, 0, 100, 30) });
                mSetup(this);
            }

            protected override void Update(GameTime gameTime)
            {
                InputManager.Update();
                mGui.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                // The first frames let the pads settle.
                if (mFrame >= 3)
                {
                    if (mFrame - 3 < mSteps.Count) mSteps[mFrame - 3]();
                    else Exit();
                }
                mFrame++;
            }

            protected override void Draw(GameTime gameTime)
            {
            }
        }

        static void Run(Action<TPadGame> setup)
        {
            TPadGame game = new TPadGame();
            game.mSetup = setup;
            game.Run();
        }

        [Fact]
        public void DownMovesFocusThroughTheGroupsAndWraps()
        {
            List<string> focus = new List<string>();
            Run(game =>
            {
                TGUILayout layout = game.Layout(new[] { "A0", "A1" }, new[] { "B0" });
                game.mGui.GUILayout = layout;
                for (int i = 0; i < 3; i++)
                    game.Tap(0, sDPadDown, () => focus.Add(layout.CurrentFocusButton.Text + (game.mGui.HasMoveFocus() ? "+" : "")));
            });
            Assert.Equal(new[] { "A1+", "B0+", "A0+" }, focus);
        }

        [Fact]
        public void AOnTheFocusedButtonPressesItWithThePadsPlayerIndex()
        {
            List<string> presses = new List<string>();
            Run(game =>
            {
                TGUILayout layout = game.Layout(new[] { "A0", "A1" });
                layout.GetButtonGroup(0).GetButton(1).PressEvent += (button, player) => presses.Add(button.Text + " " + player);
                game.mGui.GUILayout = layout;
                game.Tap(1, sDPadDown, null);
                game.Tap(1, sA, () => Assert.True(game.mGui.mHasConfirmAction));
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
                layout = game.Layout(new[] { "L0", "L1" });
                popup = game.Layout(new[] { "P0", "P1" });
                layout.GetButtonGroup(0).GetButton(0).PressEvent += (button, player) => presses.Add(button.Text);
                popup.GetButtonGroup(0).GetButton(1).PressEvent += (button, player) => presses.Add(button.Text);
                game.mGui.GUILayout = layout;
                game.mGui.AddPopupLayout(popup);
                game.Tap(0, sDPadDown, null);
                game.Tap(0, sA, null);
            });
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
                layout = game.Layout(new[] { "A0", "A1" });
                layout.GetButtonGroup(0).GetButton(0).PressEvent += (button, player) => presses.Add(player.ToString());
                game.mGui.GUILayout = layout;
                game.mSteps.Add(() =>
                {
                    game.mGui.IsInExclusiveControllerMode = true;
                    game.mGui.ExclusiveController = sPlayers[0];
                });
                game.Tap(1, sDPadDown, null);
                game.Tap(1, sDPadRight, () => Assert.False(game.mGui.mHasRightAction));
                game.Tap(1, sA, null);
                game.Tap(0, sA, null);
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
                game.mGui.GUILayout = game.Layout(new[] { "A0" });
                game.Tap(0, sB, () => cancel.Add(game.mGui.mHasCancelAction));
                game.mSteps.Add(() => cancel.Add(game.mGui.mHasCancelAction));
            });
            Assert.Equal(new[] { true, false }, cancel);
        }
    }
}
