/*
 * Declares platform-invoke signatures for user32 and kernel32 functions, along with the flag,
 * message, access-right and accessibility constants passed to or compared with them. Most handles,
 * addresses and sizes are typed as int and cross the boundary as 32-bit integers; LockResource
 * alone returns IntPtr. GetWindow takes the GW_ values, GetAncestor takes the GA_ values, and
 * EnumChildWindows calls back through EnumWindowsCallback. The process calls pair up: a handle
 * from OpenProcess is released with CloseHandle, and memory from VirtualAllocEx with
 * VirtualFreeEx.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MS.Internal.Mita.MitaSpy.Extend
{
    #region Win32 API Definition

    public class Win32API
    {
        // Enumeration Windows
        [DllImport("user32.dll")]
        public static extern int EnumChildWindows(int hWndParent, EnumWindowsCallback lpEnumFunc, ref bool bDummy);

        // Gets the parent 
        [DllImport("user32.dll")]
        public static extern int GetAncestor(int hwnd, uint gaFlags);

        /// <summary>
        /// nMaxCount is the buffer capacity in characters including the terminating null. The
        /// return value is the count copied, with 0 on failure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetClassName(int hwnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// uCmd takes one of the GW_ constants; the result is 0 when no such window exists.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindow(int hwnd, uint uCmd);

        //Only direct parent window.
        [DllImport("user32.dll")]
        public static extern int GetParent(int hwnd);

        [DllImport("user32.dll")]
        public static extern int GetWindowRect(int hwnd, out RECT lpRect);

        // Get Window Text
        [DllImport("user32.dll")]
        public static extern int GetWindowText(int hwnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// POINT is passed by value in screen coordinates. The result is the handle of the window
        /// under that point, or 0.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int WindowFromPoint(POINT point);

        /// <summary>
        /// Nonzero only if the window and all its parents have the visible style.
        /// </summary>
        [DllImport("user32.Dll")]
        public static extern int IsWindowVisible(int hwnd);

        /// <summary>
        /// Blocks until the target window's thread has processed the message, then returns that
        /// window's reply.
        /// </summary>
        [DllImport("user32.Dll")]
        public static extern int SendMessage(int hwnd, int msg, int wParam, int lParam);

        //process
        [DllImport("kernel32.Dll")]
        public static extern int OpenProcess(int dwDesiredAccess, int bInheritHandle, int dwProcessID);

        //memory to process
        [DllImport("kernel32.Dll")]
        public static extern int VirtualAllocEx(int hProcess, int lpAddress,
            int dwSize, int flAllocationType, int flProtect);

        //release memory
        [DllImport("kernel32.Dll")]
        public static extern int VirtualFreeEx(int hProcess, int lpAddress, int dwSize, int dwFreeType);

        //close
        [DllImport("kernel32.Dll")]
        public static extern int CloseHandle(int handle);

        /// <summary>
        /// The same string yields the same message number for every process, in the range 0xC000 to
        /// 0xFFFF.
        /// </summary>
        [DllImport("user32.Dll")]
        public static extern int RegisterWindowMessage(string lpstrMessage);

        /// <summary>
        /// [In][Out] makes the marshaler copy the data back after the call, so the fields the
        /// function fills reach the managed argument.
        /// </summary>
        [DllImport("kernel32.Dll")]
        public static extern int GetVersionExW([In][Out]OSVERSIONINFOW osvi);

        //get process ID
        [DllImport("user32.Dll")]
        public static extern int GetWindowThreadProcessId(int hwnd, ref int dwProcessID);

        //read memory
        [DllImport("kernel32.Dll")]
        public static extern int ReadProcessMemory(int handle, int lpBaseAddress, byte[] lpBuffer, int nSize, ref int lpNumberOfBytesToRead);

        //get style
        public const int GWL_ID = -12;
        /// <summary>
        /// With nIndex set to GWL_ID (-12), the result is the control's identifier.
        /// </summary>
        [DllImport("user32.Dll")]
        public static extern int GetWindowLong(int handle, int nIndex);

        //Loads a DLL
        [DllImport("kernel32.Dll")]
        public static extern int LoadLibrary(string fileName);

        //Frees a DLL
        [DllImport("kernel32.Dll")]
        public static extern int FreeLibrary(int hModule);

        //find inner resource
        [DllImport("kernel32.Dll")]
        public static extern int EnumResourceNames(int hModule, int lpType,
            EnumResourcesCallback callback, int lParam);

        //find resource
        [DllImport("kernel32.Dll")]
        public static extern int FindResource(int hModule, int lpName, int lpType);

        //load resource
        [DllImport("kernel32.Dll")]
        public static extern int LoadResource(int hModule, int hResourceInfo);

        //lock resource
        [DllImport("kernel32.Dll")]
        public static extern IntPtr LockResource(int hMem);

        //get last error
        [DllImport("kernel32.Dll")]
        public static extern int GetLastError();

        /// <summary>
        /// Returns 0 on failure or timeout; otherwise dwResult holds the window's reply.
        /// </summary>
        [DllImport("user32.Dll")]
        public static extern int SendMessageTimeout(int hWnd, int msg, int wParam, int lParam,
            uint fuFlags, uint nTimeout, ref int dwResult);

        //Definition of GetAncestor flags.
        public const uint GA_PARENT = 1;
        /// <summary>
        /// GA_ROOT follows the parent chain, while GA_ROOTOWNER also follows owners.
        /// </summary>
        public const uint GA_ROOT = 2;
        public const uint GA_ROOTOWNER = 3;

        //Definition of GetWindow's arg 'uCmd'
        public const uint GW_HWNDFIRST = 0;
        public const uint GW_HWNDLAST = 1;
        public const uint GW_HWNDNEXT = 2;
        public const uint GW_HWNDPREV = 3;
        public const uint GW_OWNER = 4;
        public const uint GW_CHILD = 5;

        //Definition of Page tab arg.
        public const int TCM_GETCURSEL = 0x1300 + 11;

        /// <summary>
        /// The callback returns nonzero to continue the resource enumeration and 0 to stop it.
        /// </summary>
        public delegate int EnumResourcesCallback(int hModule, int type, int lpName, int lParam);
        /// <summary>
        /// Returns nonzero to continue. The ref bool passed to EnumChildWindows reaches each
        /// callback as this lParam, so a callback can write to it.
        /// </summary>
        public delegate int EnumWindowsCallback(int hwnd, ref bool lParam);

        #region process memory Read and Write parameter
        /// <summary>
        /// Combined with OR these give 0x38, the access OpenProcess needs before VirtualAllocEx and
        /// ReadProcessMemory can act on the handle.
        /// </summary>
        public const short PROCESS_VM_OPERATION = 0x8;
        public const short PROCESS_VM_READ = 0x10;
        public const short PROCESS_VM_WRITE = 0x20;
        /// <summary>
        /// MEM_COMMIT | MEM_RESERVE is 0x3000. MEM_RELEASE frees the whole region and requires a
        /// dwSize of 0.
        /// </summary>
        public const int MEM_COMMIT = 0x1000;
        public const int MEM_RESERVE = 0x2000;
        public const int MEM_RELEASE = 0x8000;
        public const int PAGE_READWRITE = 0x0004;
        #endregion

        //Accessible Object guid
        public const string strAccessibleGUID = "{618736E0-3C3D-11CF-810C-00AA00389B71}";

        /// <summary>
        /// A child id of 0 addresses the accessible object itself rather than one of its children.
        /// </summary>
        public const int CHILDID_SELF = 0;

        //This's Access Object Id.
        public const uint OBJID_WINDOW = 0x00000000;
        /// <summary>
        /// unchecked lets these constant casts compile. The bit patterns are -16 and -4 as signed
        /// ints.
        /// </summary>
        public const uint OBJID_NATIVEOM = unchecked((uint)((int)0xFFFFFFF0));
        public const uint OBJID_CLIENT = unchecked((uint)((int)0xFFFFFFFC));

        /* Role Constants */

        public const int ROLE_SYSTEM_CLIENT = 10;
        /// <summary>
        /// MSAA role numbers, compared against the role an accessible object reports.
        /// </summary>
        public const int ROLE_SYSTEM_GROUPING = 20;
        public const int ROLE_SYSTEM_TOOLBAR = 22;
        public const int ROLE_SYSTEM_STATUSBAR = 23;
        public const int ROLE_SYSTEM_TABLE = 24;
        public const int ROLE_SYSTEM_COLUMNHEADER = 25;
        public const int ROLE_SYSTEM_ROWHEADER = 26;
        public const int ROLE_SYSTEM_LIST = 33;
        public const int ROLE_SYSTEM_OUTLINE = 35;
        public const int ROLE_SYSTEM_STATICTEXT = 41;
        public const int ROLE_SYSTEM_TEXT = 42;                           // Actually this is Edit Control, for compatibility with MSAA 1.0.
        public const int ROLE_SYSTEM_PUSHBUTTON = 43;
        public const int ROLE_SYSTEM_CHECKBUTTON = 44;
        public const int ROLE_SYSTEM_RADIOBUTTON = 45;
        public const int ROLE_SYSTEM_COMBOBOX = 46;
        public const int ROLE_SYSTEM_DROPLIST = 47;
        public const int ROLE_SYSTEM_PROGRESSBAR = 48;
        public const int ROLE_SYSTEM_SLIDER = 51;
        public const int ROLE_SYSTEM_SPINBUTTON = 52;
        /// <summary>
        /// The list skips values; for example, 49 and 50 have no constant here.
        /// </summary>
        public const int ROLE_SYSTEM_PAGETABLIST = 60;
    }

    #endregion
}
