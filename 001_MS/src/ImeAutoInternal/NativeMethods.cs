/*
 * Declares the Win32 calls and the ImeAuto.dll entry points that the input code reaches, along
 * with the structs they fill. Each struct follows its native counterpart field by field and uses
 * fixed-size inline buffers, so the marshaler copies each record whole. Most Ia* functions return
 * a bool for success and hand state back through out or ref parameters, or through caller-sized
 * [In, Out] arrays paired with a capacity and a fetched count. The composition record flattens its
 * clauses into one int array, which GetClause and the clause-text helpers slice back into
 * per-clause views over its two inline strings. A few managed helpers wrap SendInput, HKL
 * decoding, screen size and candidate text in simpler calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ImeAutoInternal
{
    /// <summary>
    /// P/Invoke declarations the Input classes call: Win32 functions, the IME automation helper
    /// (ImeAuto.dll, the Ia* functions) and the structs they exchange. Strings are UTF-16.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Every Ia* declaration below names this library, so the DLL is located by the normal DLL
        /// search when the first such call runs.
        /// </summary>
        const string IaDll = "ImeAuto.dll";
        /// <summary>
        /// Sizes both inline string buffers of IA_COMPOSITION. It must agree with the helper's own
        /// buffer size, because the marshaler lays out the struct from these constants alone.
        /// </summary>
        const int IA_MAXSTR = 512;          // characters in a composition string
        const int IA_MAXCLAUSE = 128;       // clauses in a composition
        /// <summary>
        /// GetClause reads the nine ints in exactly this order. aClausesData holds IA_MAXCLAUSE
        /// times this many ints, 128 × 9 = 1152.
        /// </summary>
        const int IA_CLAUSESTRIDE = 9;      // ints per clause: ich, cch, ichReading, cchReading, attr, RECT

        /// <summary>
        /// Four ints in Win32 RECT order; Width and Height are computed properties and add nothing
        /// to the marshaled layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
            /// <summary>
            /// For left 10 and right 110, Width is 100; an inverted rect gives a negative value.
            /// </summary>
            public int Width { get { return right - left; } }
            public int Height { get { return bottom - top; } }
        }

        /// <summary>
        /// Filled by the profile queries, singly or in arrays. The bool field marshals as a
        /// four-byte Win32 BOOL by default, and szDescription is an inline 128-character buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct IA_KEYBOARDPROFILE
        {
            public short langid;
            public bool fTextService;
            public IntPtr hkl;
            public IntPtr hklSubstitute;
            public Guid clsid;
            public Guid guidProfile;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szDescription;
        }

        /// <summary>
        /// Never passed to native code: GetClause builds it from aClausesData. Its ich/cch pairs
        /// are start offsets and lengths into szText and szReadingText.
        /// </summary>
        public struct IA_COMPCLAUSE
        {
            public int ichText;
            public int cchText;
            public int ichReadingText;
            public int cchReadingText;
            public int attr;
            public RECT rcTextExt;
        }

        /// <summary>
        /// Returned whole through IaGetCompositionStatus; only the first cClauses stride groups of
        /// aClausesData describe clauses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct IA_COMPOSITION
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IA_MAXSTR)]
            public string szText;
            public int cchText;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IA_MAXSTR)]
            public string szReadingText;
            public int cchReadingText;
            /// <summary>
            /// Bounds the valid clause slots; GetClause treats any index at or past this value as
            /// absent.
            /// </summary>
            public int cClauses;
            /// <summary>Clause i takes the nine ints from i * 9 (see IA_CLAUSESTRIDE).</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = IA_MAXCLAUSE * IA_CLAUSESTRIDE)]
            public int[] aClausesData;
            public int ichCaretCharIndex;
            public RECT rcTextExt;

            /// <summary>
            /// For index 2 it reads ints 18 through 26. An index below zero or at or past cClauses
            /// does not throw; it yields a clause whose fields are all zero.
            /// </summary>
            public IA_COMPCLAUSE GetClause(int index)
            {
                IA_COMPCLAUSE c = new IA_COMPCLAUSE();
                if (index >= 0 && index < cClauses)
                {
                    int i = index * IA_CLAUSESTRIDE;
                    c.ichText = aClausesData[i];
                    c.cchText = aClausesData[i + 1];
                    c.ichReadingText = aClausesData[i + 2];
                    c.cchReadingText = aClausesData[i + 3];
                    c.attr = aClausesData[i + 4];
                    c.rcTextExt.left = aClausesData[i + 5];
                    c.rcTextExt.top = aClausesData[i + 6];
                    c.rcTextExt.right = aClausesData[i + 7];
                    c.rcTextExt.bottom = aClausesData[i + 8];
                }
                return c;
            }

            public string GetClauseText(int index)
            {
                IA_COMPCLAUSE c = GetClause(index);
                // An out-of-range index gives zero start and length, hence empty text. A span that
                // runs past szText as marshaled makes Substring throw ArgumentOutOfRangeException.
                return szText.Substring(c.ichText, c.cchText);
            }

            public string GetClauseReadingText(int index)
            {
                IA_COMPCLAUSE c = GetClause(index);
                // Same slicing as GetClauseText, but with the reading offsets, which index
                // szReadingText separately from the text offsets.
                return szReadingText.Substring(c.ichReadingText, c.cchReadingText);
            }
        }

        /// <summary>
        /// Passed by ref to each dictionary call to pick the dictionary; szFilePath is an inline
        /// 260-character buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct IA_DICTIONARYINFO
        {
            public Guid clsid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szFilePath;
        }

        /// <summary>
        /// One user-dictionary entry. It is the element of the fetched word array and the record
        /// passed to register and unregister; each string is an inline buffer of the given
        /// character count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct IA_DICTIONARYWORD
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szReading;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szDisplay;
            public int lPartOfSpeech;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szComment;
        }

        /// <summary>
        /// Mirrors the Text Services Framework record of the same name, including its 32-character
        /// inline description, so IaGetLangBarItemsInfo can fill an array of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TF_LANGBARITEMINFO
        {
            public Guid clsidService;
            public Guid guidItem;
            public int dwStyle;
            public int ulSort;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDescription;
        }

        /// <summary>
        /// Used only by SendInputVk. Scan code, time and extra info stay zero, so the key is taken
        /// from wVk.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct KEYBDINPUT
        {
            public short wVk;
            public short wScan;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
            /// <summary>
            /// SendInput fails when its size argument differs from the native INPUT size. This
            /// field makes Marshal.SizeOf(INPUT) cover the whole union even though only the
            /// keyboard member is used.
            /// </summary>
            public long padding;    // the union's mouse member is 8 bytes longer
        }

        [StructLayout(LayoutKind.Sequential)]
        struct INPUT
        {
            public int type;
            public KEYBDINPUT ki;
        }

        // Win32
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();
        /// <summary>
        /// Returns the thread that owns the window. Declaring pid as IntPtr lets a caller pass
        /// IntPtr.Zero when it needs no process id.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, IntPtr pid);
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);
        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hwnd, int x, int y, int width, int height, bool repaint);
        /// <summary>
        /// klid is a layout identifier string of eight hexadecimal digits, and flags are KLF_
        /// values.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadKeyboardLayout(string klid, uint flags);
        [DllImport("user32.dll")]
        public static extern bool UnloadKeyboardLayout(IntPtr hkl);
        /// <summary>
        /// Returns the number of characters copied; size is the buffer capacity in characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder buffer, int size, string file);
        /// <summary>
        /// Returns an HRESULT rather than a bool, so zero means success.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int SHLoadIndirectString(string source, StringBuilder buffer, int size, IntPtr reserved);
        [DllImport("user32.dll")]
        static extern int SendInput(int count, INPUT[] inputs, int size);

        /// <summary>Presses (down) or releases one virtual key through SendInput.</summary>
        public static void SendInputVk(short vk, bool down)
        {
            // A one-element array, because SendInput takes an array of events.
            INPUT[] input = new INPUT[1];
            input[0].type = 1;                      // INPUT_KEYBOARD
            input[0].ki.wVk = vk;
            // Zero flags press the key; 2 with the same code in wVk releases it.
            input[0].ki.dwFlags = down ? 0 : 2;        // KEYEVENTF_KEYUP
            SendInput(1, input, Marshal.SizeOf(typeof(INPUT)));
        }

        /// <summary>The layout part of an HKL: the whole handle for an IME (0xE...), else its high word.</summary>
        public static int GetKeyboardLayoutFromHkl(IntPtr hkl)
        {
            // Converting through long keeps the low 32 bits of the handle whatever the pointer
            // size.
            int h = (int)(long)hkl;
            // Example: 0x04090409 has top nibble 0, so the result is its high word 0x0409.
            // 0xE0010409 has top nibble 0xE and comes back whole, as a negative int.
            return (h & unchecked((int)0xf0000000)) == unchecked((int)0xe0000000) ? h : (h >> 16) & 0xffff;
        }

        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(int index);

        /// <summary>The work area of the screen that holds the point (x, y): the one screen, whole.</summary>
        public static void GetDesktopWorkAreaRect(int x, int y, out RECT rect)
        {
            // x and y do not affect the result: the rect spans the primary screen from (0, 0) to
            // the pixel size that SM_CXSCREEN and SM_CYSCREEN report.
            rect.left = 0;
            rect.top = 0;
            rect.right = GetSystemMetrics(0);       // SM_CXSCREEN
            rect.bottom = GetSystemMetrics(1);      // SM_CYSCREEN
        }

        // IME automation helper: IME state
        [DllImport(IaDll)]
        public static extern bool IaWaitForInputIdle(IntPtr hwnd);
        [DllImport(IaDll)]
        public static extern IntPtr IaGetFocusedHwnd();
        /// <summary>
        /// Like the other Get/Set pairs below, the bool result says whether the call succeeded, and
        /// the state itself comes back in the out parameter.
        /// </summary>
        [DllImport(IaDll)]
        public static extern bool IaGetImeOnOff(IntPtr hwnd, out bool fImeOn);
        [DllImport(IaDll)]
        public static extern bool IaSetImeOnOff(IntPtr hwnd, bool fImeOn);
        [DllImport(IaDll)]
        public static extern bool IaGetImeConversionMode(IntPtr hwnd, out int mode);
        [DllImport(IaDll)]
        public static extern bool IaSetImeConversionMode(IntPtr hwnd, int mode);
        [DllImport(IaDll)]
        public static extern bool IaGetImeSentenceMode(IntPtr hwnd, out int mode);
        [DllImport(IaDll)]
        public static extern bool IaSetImeSentenceMode(IntPtr hwnd, int mode);
        [DllImport(IaDll)]
        public static extern bool IaIsTsfInput(IntPtr hwnd, out bool fTsf);
        [DllImport(IaDll)]
        public static extern bool IaIsTsfNativeInput(IntPtr hwnd, out bool fTsfNative);

        // keyboard profiles and layouts
        [DllImport(IaDll)]
        public static extern bool IaGetCurrentKeyboardProfile(IntPtr hwnd, out IA_KEYBOARDPROFILE profile);
        /// <summary>
        /// The caller allocates profiles and passes its length as size, and fetched returns how
        /// many entries were filled. [In, Out] is needed because an array of these non-blittable
        /// structs would otherwise be copied in only. The installed-profiles call follows the same
        /// contract.
        /// </summary>
        [DllImport(IaDll)]
        public static extern bool IaGetEnabledKeyboardProfiles(short langid, [In, Out] IA_KEYBOARDPROFILE[] profiles, int size, out int fetched);
        [DllImport(IaDll)]
        public static extern bool IaGetInstalledKeyboardProfiles(short langid, [In, Out] IA_KEYBOARDPROFILE[] profiles, int size, out int fetched);
        [DllImport(IaDll)]
        public static extern bool IaActivateKeyboardProfile(IntPtr hwnd, ref IA_KEYBOARDPROFILE profile, bool fWait);
        [DllImport(IaDll)]
        public static extern bool IaActivateKeyboardLayout(IntPtr hwnd, IntPtr hkl);
        [DllImport(IaDll)]
        public static extern IntPtr IaGetKeyboardLayout(IntPtr hwnd);
        [DllImport(IaDll)]
        public static extern bool IaIsCurrentKeyboardTsfTextService(IntPtr hwnd, out bool fTextService);
        /// <summary>
        /// Two overloads of one entry point. This one takes raw GUID pointers, so a caller may pass
        /// IntPtr.Zero; the next marshals each Guid as a pointer to a copy of it. The enable pair
        /// below works the same way.
        /// </summary>
        [DllImport(IaDll)]
        public static extern bool IaIsEnabledKeyboardProfile(short langid, int layout, IntPtr clsid, IntPtr guidProfile);
        [DllImport(IaDll)]
        public static extern bool IaIsEnabledKeyboardProfile(short langid, int layout, [MarshalAs(UnmanagedType.LPStruct)] Guid clsid, [MarshalAs(UnmanagedType.LPStruct)] Guid guidProfile);
        [DllImport(IaDll)]
        public static extern bool IaEnableKeyboardProfile(bool fEnable, short langid, int layout, IntPtr clsid, IntPtr guidProfile, bool fDefault);
        [DllImport(IaDll)]
        public static extern bool IaEnableKeyboardProfile(bool fEnable, short langid, int layout, [MarshalAs(UnmanagedType.LPStruct)] Guid clsid, [MarshalAs(UnmanagedType.LPStruct)] Guid guidProfile, bool fDefault);

        // composition and candidates
        [DllImport(IaDll)]
        public static extern bool IaGetCompositionStatus(IntPtr hwnd, out IA_COMPOSITION composition);
        [DllImport(IaDll)]
        public static extern bool IaTerminateComposition(IntPtr hwnd);
        [DllImport(IaDll)]
        public static extern bool IaStartCorrection(IntPtr hwnd);
        [DllImport(IaDll)]
        public static extern bool IaStartImmReconversion(IntPtr hwnd);
        /// <summary>
        /// The candidate calls take no window handle, unlike the composition calls above them.
        /// </summary>
        [DllImport(IaDll)]
        public static extern bool IaIsCandidateWindowVisible();
        [DllImport(IaDll)]
        public static extern bool IaGetCandidateWindowRect(out RECT rect);
        [DllImport(IaDll)]
        public static extern int IaGetCandidateItemsCount();
        [DllImport(IaDll)]
        public static extern int IaGetCandidateItemsSelectedIndex();
        [DllImport(IaDll)]
        public static extern bool IaSetCandidateItemsSelectedIndex(int index);
        /// <summary>
        /// size is the StringBuilder capacity in characters, since the text is UTF-16.
        /// </summary>
        [DllImport(IaDll, CharSet = CharSet.Unicode)]
        public static extern bool IaGetCandidateItemText(int index, StringBuilder text, int size);
        [DllImport(IaDll)]
        public static extern bool IaGetCandidateItemRect(int index, out RECT rect);

        /// <summary>
        /// Overload that hides the buffer: it allows 260 characters and returns empty text when the
        /// native call reports failure.
        /// </summary>
        public static string IaGetCandidateItemText(int index)
        {
            StringBuilder text = new StringBuilder(260);
            if (IaGetCandidateItemText(index, text, text.Capacity))
                return text.ToString();
            return "";
        }

        // user dictionary
        [DllImport(IaDll)]
        public static extern bool IaGetImeDictionaryWordCount(ref IA_DICTIONARYINFO info, out int count);
        /// <summary>
        /// Same capacity-and-fetched contract as the profile queries; IaGetImeDictionaryWordCount
        /// gives a count for sizing the array first.
        /// </summary>
        [DllImport(IaDll)]
        public static extern bool IaGetImeDictionaryWords(ref IA_DICTIONARYINFO info, [In, Out] IA_DICTIONARYWORD[] words, int size, out int fetched);
        [DllImport(IaDll)]
        public static extern bool IaRegisterImeDictionaryWord(ref IA_DICTIONARYINFO info, ref IA_DICTIONARYWORD word);
        [DllImport(IaDll)]
        public static extern bool IaUnregisterImeDictionaryWord(ref IA_DICTIONARYINFO info, ref IA_DICTIONARYWORD word);

        // language bar
        [DllImport(IaDll)]
        public static extern IntPtr IaFindLangbarWnd();
        [DllImport(IaDll)]
        public static extern bool IaGetLangBarShowFlags(IntPtr hwnd, out int flags);
        [DllImport(IaDll)]
        public static extern bool IaSetLangBarShowFlags(IntPtr hwnd, int flags);
        /// <summary>
        /// info and status are two caller-allocated arrays, each holding at least size entries;
        /// fetched says how many entries were filled.
        /// </summary>
        [DllImport(IaDll)]
        public static extern bool IaGetLangBarItemsInfo(IntPtr hwnd, [In, Out] TF_LANGBARITEMINFO[] info, [In, Out] int[] status, int size, out int fetched);
        [DllImport(IaDll)]
        public static extern bool IaGetLangBarItemBoundingRectangle2(IntPtr hwnd, int index, out RECT rect);
        [DllImport(IaDll)]
        public static extern bool IaIsLangBarItemVisible(IntPtr hwnd, int index, out bool visible);
        [DllImport(IaDll)]
        public static extern bool IaShowLangBarItem(IntPtr hwnd, int index, bool show);
        [DllImport(IaDll, CharSet = CharSet.Unicode)]
        public static extern bool IaGetLangBarItemButtonText(IntPtr hwnd, int index, StringBuilder text, int size);
        [DllImport(IaDll)]
        public static extern bool IaIsLangBarMenuVisible();
        [DllImport(IaDll)]
        public static extern bool IaGetLangBarMenuRect(out RECT rect);
        [DllImport(IaDll)]
        public static extern bool IaGetLangBarMenuItemCount(out int count);
        [DllImport(IaDll, CharSet = CharSet.Unicode)]
        public static extern bool IaGetLangBarMenuItemText(int index, StringBuilder text, int size);
        [DllImport(IaDll)]
        public static extern bool IaGetLangBarMenuItemRect(int index, out RECT rect);
    }
}
