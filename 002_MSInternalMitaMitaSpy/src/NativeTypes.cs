/*
 * Interop declarations: modifier flags for hot-key registration, and three structures laid out
 * sequentially so their fields match the Win32 POINT, RECT and OSVERSIONINFOW layouts when
 * marshaled.
 */
using System;
using System.Runtime.InteropServices;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Modifier flags for RegisterHotKey.
    /// </summary>
    [Flags]
    public enum ModKeys : uint
    {
        /// <summary>
        /// These are the Win32 MOD_ flag values, and they combine bitwise, e.g. Control | Shift is
        /// 6.
        /// </summary>
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }
}

namespace MS.Internal.Mita.MitaSpy.Extend
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class OSVERSIONINFOW
    {
        /// <summary>
        /// Initialized to the structure's own marshaled size, which Win32 version queries expect in
        /// this first field.
        /// </summary>
        public int dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOW));
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        /// <summary>
        /// Holds 128 UTF-16 characters inline, as the native structure does.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
    }
}
