using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace MS.Internal.Mita.Foundation
{
    /// <summary>
    /// Mouse buttons for Mouse.Click.
    /// </summary>
    public enum MouseButtons
    {
        Left,
        Right,
        Middle
    }

    /// <summary>
    /// Modifier keys held down during Mouse.Click.
    /// </summary>
    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4
    }

    /// <summary>
    /// The keyboard: lock key states and typing through SendInput.
    /// </summary>
    public sealed class Keyboard
    {
        private Keyboard()
        {
        }

        public static Keyboard Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The lock keys, by virtual key code.
        /// </summary>
        public enum LockKey
        {
            CapsLock = 0x14,
            NumLock = 0x90,
            ScrollLock = 0x91
        }

        public enum KeyState
        {
            Off,
            On
        }

        /// <summary>
        /// Whether the lock key is toggled on.
        /// </summary>
        public KeyState GetKeyState(LockKey key)
        {
            return (Native.GetKeyState((int)key) & 1) != 0 ? KeyState.On : KeyState.Off;
        }

        /// <summary>
        /// Milliseconds to wait after each key that SendKeys types.
        /// </summary>
        public int SendKeysDelay
        {
            get { return sendKeysDelay; }
            set { sendKeysDelay = value; }
        }

        /// <summary>
        /// Types into the focused window, in the notation of Windows Forms' SendKeys: characters
        /// stand for themselves; {NAME} or {NAME n} names a key (ENTER, TAB, ESC, BACKSPACE, LEFT,
        /// F1, ...) or a character ({+}, {{}) typed n times; ~ is ENTER; + ^ % hold Shift, Ctrl,
        /// Alt down for the next key or the (group) that follows.
        /// </summary>
        internal void SendKeys(string keys)
        {
            int index = 0;
            SendGroup(keys, ref index, false);
            if (index < keys.Length)
            {
                throw new ArgumentException("Unbalanced ')' in \"" + keys + "\".", "keys");
            }
        }

        private void SendGroup(string keys, ref int index, bool inGroup)
        {
            List<ushort> held = new List<ushort>();
            while (index < keys.Length)
            {
                char c = keys[index++];
                ushort modifier = c == '+' ? VK_SHIFT : c == '^' ? VK_CONTROL : c == '%' ? VK_MENU : (ushort)0;
                if (modifier != 0)
                {
                    Native.Key(modifier, '\0', false);
                    held.Add(modifier);
                    continue;
                }
                if (c == ')' && inGroup)
                {
                    return;
                }
                if (c == '(')
                {
                    SendGroup(keys, ref index, true);
                }
                else if (c == '~')
                {
                    Press(VK_RETURN);
                }
                else if (c == '{')
                {
                    // "{}}" names the brace itself, so the name is at least one character.
                    int end = keys.IndexOf('}', index + 1);
                    if (end < 0)
                    {
                        throw new ArgumentException("Unclosed '{' in \"" + keys + "\".", "keys");
                    }
                    SendToken(keys.Substring(index, end - index), held.Count > 0);
                    index = end + 1;
                }
                else
                {
                    Type(c, held.Count > 0);
                }
                Release(held);
            }
            if (inGroup)
            {
                throw new ArgumentException("Unclosed '(' in \"" + keys + "\".", "keys");
            }
            Release(held);
        }

        private void SendToken(string token, bool modified)
        {
            string name = token;
            int count = 1;
            int space = token.LastIndexOf(' ');
            if (space > 0 && int.TryParse(token.Substring(space + 1), out count))
            {
                name = token.Substring(0, space);
            }
            else
            {
                count = 1;
            }
            ushort vk;
            bool isKey = keyNames.TryGetValue(name, out vk);
            if (!isKey && name.Length != 1)
            {
                throw new ArgumentException("Unknown key {" + token + "}.", "keys");
            }
            for (int i = 0; i < count; i++)
            {
                if (isKey)
                {
                    Press(vk);
                }
                else
                {
                    Type(name[0], modified);
                }
            }
        }

        /// <summary>
        /// A character goes as itself (KEYEVENTF_UNICODE); under a modifier a letter or digit
        /// goes as its key, so that e.g. ^a is Ctrl+A.
        /// </summary>
        private void Type(char c, bool modified)
        {
            if (modified && c < 0x80 && char.IsLetterOrDigit(c))
            {
                Press(char.ToUpperInvariant(c));
                return;
            }
            Native.Key(0, c, false);
            Native.Key(0, c, true);
            Wait();
        }

        private void Press(ushort vk)
        {
            Native.Key(vk, '\0', false);
            Native.Key(vk, '\0', true);
            Wait();
        }

        private static void Release(List<ushort> held)
        {
            for (int i = held.Count - 1; i >= 0; i--)
            {
                Native.Key(held[i], '\0', true);
            }
            held.Clear();
        }

        private void Wait()
        {
            if (sendKeysDelay > 0)
            {
                Thread.Sleep(sendKeysDelay);
            }
        }

        private static Dictionary<string, ushort> CreateKeyNames()
        {
            Dictionary<string, ushort> names = new Dictionary<string, ushort>(StringComparer.OrdinalIgnoreCase);
            names["ENTER"] = VK_RETURN;
            names["TAB"] = 0x09;
            names["BACKSPACE"] = names["BS"] = names["BKSP"] = 0x08;
            names["ESC"] = names["ESCAPE"] = 0x1B;
            names["SPACE"] = 0x20;
            names["PGUP"] = 0x21;
            names["PGDN"] = 0x22;
            names["END"] = 0x23;
            names["HOME"] = 0x24;
            names["LEFT"] = 0x25;
            names["UP"] = 0x26;
            names["RIGHT"] = 0x27;
            names["DOWN"] = 0x28;
            names["INSERT"] = names["INS"] = 0x2D;
            names["DELETE"] = names["DEL"] = 0x2E;
            names["CAPSLOCK"] = 0x14;
            names["NUMLOCK"] = 0x90;
            names["SCROLLLOCK"] = 0x91;
            for (int i = 1; i <= 16; i++)
            {
                names["F" + i] = (ushort)(0x6F + i);
            }
            return names;
        }

        internal const ushort VK_SHIFT = 0x10;
        internal const ushort VK_CONTROL = 0x11;
        internal const ushort VK_MENU = 0x12;
        private const ushort VK_RETURN = 0x0D;

        private int sendKeysDelay;
        private static readonly Dictionary<string, ushort> keyNames = CreateKeyNames();
        private static readonly Keyboard instance = new Keyboard();

        /// <summary>
        /// user32's input functions.
        /// </summary>
        internal static class Native
        {
            [DllImport("user32.dll")]
            public static extern short GetKeyState(int virtualKey);

            [DllImport("user32.dll")]
            public static extern int GetSystemMetrics(int index);

            [DllImport("user32.dll", SetLastError = true)]
            private static extern uint SendInput(uint count, INPUT[] inputs, int size);

            public static void Key(ushort vk, char unicode, bool up)
            {
                INPUT input = new INPUT();
                input.type = INPUT_KEYBOARD;
                input.u.ki.wVk = vk;
                input.u.ki.wScan = unicode;
                input.u.ki.dwFlags = (unicode != 0 ? KEYEVENTF_UNICODE : 0) | (up ? KEYEVENTF_KEYUP : 0);
                Send(input);
            }

            /// <summary>
            /// A mouse event at the screen point, in the 0..65535 coordinates of MOUSEEVENTF_ABSOLUTE.
            /// </summary>
            public static void Mouse(int flags, double x, double y)
            {
                INPUT input = new INPUT();
                input.type = INPUT_MOUSE;
                input.u.mi.dx = (int)Math.Round(x * 65535 / Math.Max(1, GetSystemMetrics(SM_CXSCREEN) - 1));
                input.u.mi.dy = (int)Math.Round(y * 65535 / Math.Max(1, GetSystemMetrics(SM_CYSCREEN) - 1));
                input.u.mi.dwFlags = flags | MOUSEEVENTF_ABSOLUTE;
                Send(input);
            }

            private static void Send(INPUT input)
            {
                if (SendInput(1, new INPUT[] { input }, Marshal.SizeOf(typeof(INPUT))) != 1)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct INPUT
            {
                public int type;
                public INPUTUNION u;
            }

            [StructLayout(LayoutKind.Explicit)]
            private struct INPUTUNION
            {
                [FieldOffset(0)] public MOUSEINPUT mi;
                [FieldOffset(0)] public KEYBDINPUT ki;
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct MOUSEINPUT
            {
                public int dx;
                public int dy;
                public int mouseData;
                public int dwFlags;
                public int time;
                public IntPtr dwExtraInfo;
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct KEYBDINPUT
            {
                public ushort wVk;
                public ushort wScan;
                public int dwFlags;
                public int time;
                public IntPtr dwExtraInfo;
            }

            private const int INPUT_MOUSE = 0;
            private const int INPUT_KEYBOARD = 1;
            private const int KEYEVENTF_KEYUP = 0x2;
            private const int KEYEVENTF_UNICODE = 0x4;
            private const int MOUSEEVENTF_ABSOLUTE = 0x8000;
            private const int SM_CXSCREEN = 0;
            private const int SM_CYSCREEN = 1;
        }
    }

    /// <summary>
    /// The mouse: clicks at screen points through SendInput.
    /// </summary>
    public sealed class Mouse
    {
        private Mouse()
        {
        }

        public static Mouse Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Moves to the screen point and clicks the button there, with the modifier keys held.
        /// </summary>
        public void Click(MouseButtons button, double x, double y, ModifierKeys modifiers)
        {
            // Down and up flags of the left, right and middle buttons.
            int down = button == MouseButtons.Left ? 0x2 : button == MouseButtons.Right ? 0x8 : 0x20;
            List<ushort> held = new List<ushort>();
            if ((modifiers & ModifierKeys.Shift) != 0) held.Add(Keyboard.VK_SHIFT);
            if ((modifiers & ModifierKeys.Control) != 0) held.Add(Keyboard.VK_CONTROL);
            if ((modifiers & ModifierKeys.Alt) != 0) held.Add(Keyboard.VK_MENU);
            foreach (ushort vk in held)
            {
                Keyboard.Native.Key(vk, '\0', false);
            }
            try
            {
                Keyboard.Native.Mouse(MOUSEEVENTF_MOVE, x, y);
                Keyboard.Native.Mouse(down, x, y);
                Keyboard.Native.Mouse(down << 1, x, y);
            }
            finally
            {
                for (int i = held.Count - 1; i >= 0; i--)
                {
                    Keyboard.Native.Key(held[i], '\0', true);
                }
            }
        }

        private const int MOUSEEVENTF_MOVE = 0x1;
        private static readonly Mouse instance = new Mouse();
    }

    /// <summary>
    /// What the running process may do.
    /// </summary>
    public static class ProcessInformation
    {
        /// <summary>
        /// Whether the process runs with full rights: on this host, as root.
        /// </summary>
        public static bool IsElevated()
        {
            return geteuid() == 0;
        }

        /// <summary>
        /// Whether the process may drive the windows of more privileged ones. This host has no such
        /// right, so no process holds it.
        /// </summary>
        public static bool HasUIAccess()
        {
            return false;
        }

        [DllImport("libc")]
        private static extern uint geteuid();
    }
}
