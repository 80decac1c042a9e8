// Stand-in for the Xbox 360 controller: a virtual game controller attached to SDL inside the game
// process and driven from the keyboard, so MonoGame's GamePad reports pad One connected.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Key map: I/J/K/L left stick and DPad up/left/down/right, Space A, Backspace B, C X, V Y,
    /// P Start, Tab Back, U/O LB/RB, N/M LT/RT, keypad 8/4/2/6 (by scancode) right stick.
    /// </summary>
    internal static unsafe class TVirtualGamePad
    {
        /// <summary>
        /// The name MonoGame loads SDL by. On x64 the runtime finds it in the package's
        /// runtimes/linux-x64/native folder, the copy MonoGame loaded first (glibc also reuses a
        /// loaded library with that soname); on arm64 it is Debian's libsdl2.
        /// </summary>
        private const string cSdl = "libSDL2-2.0.so.0";

        private const int cJoystickTypeGameController = 1;
        private const uint cKeyDown = 0x300;
        private const uint cKeyUp = 0x301;
        private const int cLeftTrigger = 4;
        private const int cRightTrigger = 5;
        private const int cDPadUp = 11;

        /// <summary>
        /// Held directions: left stick up, left, down, right, then the right stick the same way.
        /// </summary>
        private static bool[] sHeld = new bool[8];

        private static IntPtr sJoystick;

        [DllImport(cSdl)]
        private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);

        [DllImport(cSdl)]
        private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(cSdl)]
        private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        [DllImport(cSdl)]
        private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(cSdl)]
        private static extern void SDL_AddEventWatch(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int> filter, IntPtr userData);

        [DllImport(cSdl)]
        private static extern IntPtr SDL_GetError();

        /// <summary>
        /// Must run after the Game constructor has started SDL: MonoGame adds the pad when it sees
        /// the device-added event, so attaching from a component's constructor connects pad One
        /// from the first frame.
        /// </summary>
        public static void Attach()
        {
            // 6 axes (LX LY RX RY LT RT) and 15 buttons, which SDL maps as a game controller.
            int lIndex = SDL_JoystickAttachVirtual(cJoystickTypeGameController, 6, 15, 0);
            IntPtr lJoystick = (lIndex < 0) ? IntPtr.Zero : SDL_JoystickOpen(lIndex);
            if (lJoystick == IntPtr.Zero)
            {
                throw new InvalidOperationException("SDL virtual pad: " + Marshal.PtrToStringUTF8(SDL_GetError()));
            }

            sJoystick = lJoystick;
            Array.Clear(sHeld);
            // A trigger at axis 0 would read half pressed.
            SDL_JoystickSetVirtualAxis(sJoystick, cLeftTrigger, short.MinValue);
            SDL_JoystickSetVirtualAxis(sJoystick, cRightTrigger, short.MinValue);
            SDL_AddEventWatch(&OnEvent, IntPtr.Zero);
        }

        /// <summary>
        /// Sees every event as SDL queues it, so the pad changes on the same frame as the keyboard.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int OnEvent(IntPtr userData, IntPtr sdlEvent)
        {
            byte* lEvent = (byte*)sdlEvent;
            uint lType = *(uint*)lEvent;
            // Byte 13 is the repeat flag, 16 the scancode, 20 the key code.
            if ((lType == cKeyDown || lType == cKeyUp) && lEvent[13] == 0)
            {
                SetKey(*(int*)(lEvent + 16), *(int*)(lEvent + 20), lType == cKeyDown);
            }
            return 1;
        }

        private static void SetKey(int scancode, int keyCode, bool isDown)
        {
            int lButton = keyCode switch
            {
                ' ' => 0, '\b' => 1, 'c' => 2, 'v' => 3, '\t' => 4, 'p' => 6, 'u' => 9, 'o' => 10,
                _ => -1
            };
            if (lButton >= 0)
            {
                SDL_JoystickSetVirtualButton(sJoystick, lButton, isDown ? (byte)1 : (byte)0);
                return;
            }

            if (keyCode == 'n' || keyCode == 'm')
            {
                SDL_JoystickSetVirtualAxis(sJoystick, keyCode == 'n' ? cLeftTrigger : cRightTrigger,
                    isDown ? short.MaxValue : short.MinValue);
                return;
            }

            // Keypad 8, 4, 2, 6 by scancode, whatever Num Lock makes of their key codes.
            int lDirection = keyCode switch
            {
                'i' => 0, 'j' => 1, 'k' => 2, 'l' => 3,
                _ => scancode switch { 96 => 4, 92 => 5, 90 => 6, 94 => 7, _ => -1 }
            };
            if (lDirection < 0)
            {
                return;
            }

            sHeld[lDirection] = isDown;
            if (lDirection < 4)
            {
                // SDL's DPad buttons run up, down, left, right.
                int lDPad = cDPadUp + ((lDirection == 0) ? 0 : (lDirection == 2) ? 1 : (lDirection == 1) ? 2 : 3);
                SDL_JoystickSetVirtualButton(sJoystick, lDPad, isDown ? (byte)1 : (byte)0);
            }

            // Axes 0-1 are the left stick, 2-3 the right; SDL's Y axis is positive downward.
            int lStick = lDirection / 4;
            SDL_JoystickSetVirtualAxis(sJoystick, lStick * 2, ToAxis(sHeld[lStick * 4 + 1], sHeld[lStick * 4 + 3]));
            SDL_JoystickSetVirtualAxis(sJoystick, lStick * 2 + 1, ToAxis(sHeld[lStick * 4], sHeld[lStick * 4 + 2]));
        }

        private static short ToAxis(bool isNegative, bool isPositive)
        {
            return (isNegative == isPositive) ? (short)0 : isNegative ? short.MinValue : short.MaxValue;
        }
    }
}
