// Stand-in for a real gamepad, for machines that have none (these build and test machines). Inside
// the game's process it attaches an SDL virtual game controller through the same libSDL2 that
// MonoGame loaded, so GamePad.GetState sees a connected controller, and presses its buttons and
// moves its sticks. Nothing in the game changes for it: tests call it directly, and a run loads it
// with DOTNET_STARTUP_HOOKS (see StartupHook.cs).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace VirtualGamePad
{
    public static class VirtualController
    {
        /// <summary>Button names in SDL's standard order, which is also the descriptor's button order.</summary>
        public static readonly string[] ButtonNames = { "a", "b", "x", "y", "back", "guide", "start", "leftstick", "rightstick", "leftshoulder", "rightshoulder", "dpup", "dpdown", "dpleft", "dpright" };
        public static readonly string[] AxisNames = { "leftx", "lefty", "rightx", "righty", "lefttrigger", "righttrigger" };

        private const string sdl = "SDL2";
        private static IntPtr joystick = IntPtr.Zero;

        [StructLayout(LayoutKind.Sequential)]
        private struct VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendorId, productId, padding;
            public uint buttonMask, axisMask;
            public IntPtr name, userdata, update, setPlayerIndex, rumble, rumbleTriggers, setLed, sendEffect;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct JoystickGuid
        {
            public ulong low, high;
        }

        [DllImport(sdl)] private static extern uint SDL_WasInit(uint flags);
        [DllImport(sdl)] private static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(sdl)] private static extern JoystickGuid SDL_JoystickGetDeviceGUID(int deviceIndex);
        [DllImport(sdl)] private static extern void SDL_JoystickGetGUIDString(JoystickGuid guid, byte[] text, int length);
        [DllImport(sdl)] private static extern int SDL_GameControllerAddMapping(byte[] mapping);
        [DllImport(sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(sdl)] private static extern IntPtr SDL_GetError();
        [DllImport(sdl)] private static extern int SDL_JoystickInstanceID(IntPtr joystick);
        [DllImport(sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(sdl)] private static extern int SDL_NumJoysticks();
        [DllImport(sdl)] private static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);
        [DllImport(sdl)] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        static VirtualController()
        {
            // Binds "SDL2" to the libSDL2 file that MonoGame loaded from the output folder, so both
            // share one SDL.
            NativeLibrary.SetDllImportResolver(typeof(VirtualController).Assembly, (name, assembly, path) =>
                name == sdl ? NativeLibrary.Load(findSdl()) : IntPtr.Zero);
        }

        private static string findSdl()
        {
            string rid = (RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "linux-arm64" : "linux-x64");
            string file = Path.Combine(AppContext.BaseDirectory, "runtimes", rid, "native", "libSDL2-2.0.so.0");
            return File.Exists(file) ? file : "libSDL2-2.0.so.0";
        }

        /// <summary>True once MonoGame has started SDL's game controller subsystem.</summary>
        public static bool SdlReady => SDL_WasInit(0x2000) != 0;

        public static bool IsAttached => joystick != IntPtr.Zero;

        /// <summary>
        /// Attaches (plugs in) the controller, once until it is detached; MonoGame sees it on its
        /// next event poll and gives it the first free player, player 1 when it is the only one.
        /// </summary>
        public static void Attach()
        {
            if (IsAttached)
                return;
            VirtualJoystickDesc desc = new VirtualJoystickDesc
            {
                version = 1,
                type = 2,
                naxes = (ushort)AxisNames.Length,
                nbuttons = (ushort)ButtonNames.Length,
                name = Marshal.StringToHGlobalAnsi("Virtual Controller"),
            };
            int device = SDL_JoystickAttachVirtualEx(ref desc);
            if (device < 0)
                throw new InvalidOperationException("SDL could not attach a virtual controller: " + Marshal.PtrToStringAnsi(SDL_GetError()));

            byte[] guid = new byte[33];
            SDL_JoystickGetGUIDString(SDL_JoystickGetDeviceGUID(device), guid, guid.Length);
            StringBuilder mapping = new StringBuilder(Encoding.ASCII.GetString(guid, 0, 32)).Append(",Virtual Controller");
            for (int i = 0; i < ButtonNames.Length; i++)
                mapping.Append(',').Append(ButtonNames[i]).Append(":b").Append(i);
            for (int i = 0; i < AxisNames.Length; i++)
                mapping.Append(',').Append(AxisNames[i]).Append(":a").Append(i);
            SDL_GameControllerAddMapping(Encoding.ASCII.GetBytes(mapping.Append('\0').ToString()));

            joystick = SDL_JoystickOpen(device);
            if (joystick == IntPtr.Zero)
                throw new InvalidOperationException("SDL could not open the virtual controller: " + Marshal.PtrToStringAnsi(SDL_GetError()));
        }

        /// <summary>Unplugs the controller: MonoGame sees it disconnected on its next event poll.</summary>
        public static void Detach()
        {
            if (!IsAttached)
                return;
            int instance = SDL_JoystickInstanceID(joystick);
            SDL_JoystickClose(joystick);
            joystick = IntPtr.Zero;
            for (int device = 0; device < SDL_NumJoysticks(); device++)
            {
                if (SDL_JoystickGetDeviceInstanceID(device) == instance && SDL_JoystickDetachVirtual(device) < 0)
                    throw new InvalidOperationException("SDL could not detach the virtual controller: " + Marshal.PtrToStringAnsi(SDL_GetError()));
            }
        }

        public static void SetButton(string button, bool down)
        {
            SDL_JoystickSetVirtualButton(joystick, Array.IndexOf(ButtonNames, button), (byte)(down ? 1 : 0));
        }

        /// <summary>
        /// Sticks take -1 to 1 with up positive, as XNA reports them; triggers take 0 to 1.
        /// </summary>
        public static void SetAxis(string axis, float value)
        {
            int index = Array.IndexOf(AxisNames, axis);
            if (axis == "lefty" || axis == "righty")
                value = -value;
            if (index >= 4)
                value = value * 2 - 1;
            SDL_JoystickSetVirtualAxis(joystick, index, (short)Math.Round(Math.Clamp(value, -1, 1) * 32767));
        }

        /// <summary>A button (1 down, 0 up), an axis, or "connected" (1 plugs in, 0 unplugs) by name.</summary>
        public static void Set(string name, float value)
        {
            if (name == "connected")
            {
                if (value != 0)
                    Attach();
                else
                    Detach();
            }
            else if (Array.IndexOf(ButtonNames, name) >= 0)
                SetButton(name, value != 0);
            else if (Array.IndexOf(AxisNames, name) >= 0)
                SetAxis(name, value);
            else
                throw new ArgumentException("No button or axis is named " + name + ".");
        }
    }
}
