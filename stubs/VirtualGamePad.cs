// Stand-in for an Xbox 360 controller: an SDL virtual game controller attached in the same
// process, through the SDL library that MonoGame itself loads. The game reads it through
// GamePad.GetState unchanged; the tests press and release its buttons.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace OverscanSniperHD.Tests
{
    internal sealed class VirtualGamePad
    {
        private const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)]
        private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport(Sdl)]
        private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(Sdl)]
        private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        // SDL's virtual game controller numbers its buttons A, B, X, Y, Back, Guide, Start.
        private static readonly Buttons[] buttonOrder =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start
        };

        // Calls go to the very SDL library that MonoGame loaded (its own copy on x86-64, Debian's on
        // arm64), so that the controller is attached where the game looks for it.
        static VirtualGamePad()
        {
            var loaded = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            NativeLibrary.SetDllImportResolver(typeof(VirtualGamePad).Assembly, (name, assembly, path) => name == Sdl ? loaded : IntPtr.Zero);
        }

        private readonly IntPtr joystick;

        /// <summary>
        /// Attaches a controller with 6 axes and 15 buttons. SDL must already be started, which
        /// constructing the game does.
        /// </summary>
        public VirtualGamePad()
        {
            int deviceIndex = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            joystick = deviceIndex < 0 ? IntPtr.Zero : SDL_JoystickOpen(deviceIndex);
            if (joystick == IntPtr.Zero)
                throw new InvalidOperationException("SDL could not attach a virtual game controller.");
        }

        public void Press(Buttons button)
        {
            SDL_JoystickSetVirtualButton(joystick, Array.IndexOf(buttonOrder, button), 1);
        }

        public void Release(Buttons button)
        {
            SDL_JoystickSetVirtualButton(joystick, Array.IndexOf(buttonOrder, button), 0);
        }
    }
}
