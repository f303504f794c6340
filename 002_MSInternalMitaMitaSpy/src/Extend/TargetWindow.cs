using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Specialized;

namespace MS.Internal.Mita.MitaSpy.Extend
{
    /// <summary>
    /// TargetWindow contains information about a single window that the user has
    /// chosen to 'dissect'.  It has a list of the child controls in the window.
    /// </summary>
    internal class TargetWindow
    {
        public ArrayList		supportedControls;
        public int				winHandle;					// Parent window's hwnd
		public string			winClassName;		// Parent window's Class Name
		public string			winCaption;		// Parent window's Caption
		private ArrayList		controls;					// List of control text strings
		private StringDictionary		dictRoles;					// MSAA role id to 'friendly' name for common windows controls
		public bool				managedWindow = false;		// Is this a managed (winforms/hybrid) or non-managed (native) window?
		/// <summary>
		/// Set to 0 here; nothing in this class changes it.
		/// </summary>
		public int				_hwndDialog = 0;				// hwnd of target window (can be NULL)
		public int				processID = 0;					// process ID of winform window

		// our custom winform win32 message for querying for control metadata.
		private int WM_GETCONTROLNAME = 0;

		#region Initialization

		/// <summary>
		/// This constructor sets up data for a new TargetWindow objected and is
		/// usually called when a new window is chosen from the user.
		/// </summary>
		public TargetWindow(int hwnd, string strClassName, string strCaption)
		{
			winHandle =  hwnd;
			winCaption = strCaption;
			winClassName = strClassName;
			controls = new ArrayList();

			// Register our message for winforms AUTs.
			WM_GETCONTROLNAME		= Win32API.RegisterWindowMessage("WM_GETCONTROLNAME");

			dictRoles = new StringDictionary();
			// Keys are role numbers written as decimal strings, so ROLE_SYSTEM_GROUPING is stored
			// as "20"; StringDictionary lowercases keys, which leaves these digit keys unchanged,
			// and a duplicate key would throw.
			dictRoles.Add( Win32API.ROLE_SYSTEM_GROUPING.ToString(), "InternalGroupBox");	// Group Box (container)
			dictRoles.Add( Win32API.ROLE_SYSTEM_TOOLBAR.ToString(), "Toolbar");			// Toolbar
			dictRoles.Add( Win32API.ROLE_SYSTEM_STATUSBAR.ToString(), "StatusBar");		// Statusbar
			dictRoles.Add( Win32API.ROLE_SYSTEM_TABLE.ToString(), "PropertyGridView");	// property grid
			dictRoles.Add( Win32API.ROLE_SYSTEM_COLUMNHEADER.ToString(), "ColumnHeader");	// column header
			dictRoles.Add( Win32API.ROLE_SYSTEM_ROWHEADER.ToString(), "RowHeader");		// row header
			dictRoles.Add( Win32API.ROLE_SYSTEM_CHECKBUTTON.ToString(), "CheckBox");	// Checkbox
			dictRoles.Add( Win32API.ROLE_SYSTEM_RADIOBUTTON.ToString(), "RadioButton");	// Radio button
			dictRoles.Add( Win32API.ROLE_SYSTEM_COMBOBOX.ToString(), "EditComboBox");	// editable combo
			dictRoles.Add( Win32API.ROLE_SYSTEM_DROPLIST.ToString(), "ComboBox");		// combo
			dictRoles.Add( Win32API.ROLE_SYSTEM_SLIDER.ToString(), "Slider");			// slider
			dictRoles.Add( Win32API.ROLE_SYSTEM_SPINBUTTON.ToString(), "Spinner");		// spinner
			dictRoles.Add( Win32API.ROLE_SYSTEM_PUSHBUTTON.ToString(), "Button");		// Button
			dictRoles.Add( Win32API.ROLE_SYSTEM_TEXT.ToString(), "Edit");				// Text box
			dictRoles.Add( Win32API.ROLE_SYSTEM_OUTLINE.ToString(), "TreeView");		// Treeview
			dictRoles.Add( Win32API.ROLE_SYSTEM_LIST.ToString(), "ListBox");			// Listbox
			dictRoles.Add( Win32API.ROLE_SYSTEM_STATICTEXT.ToString(), "StaticControl");	// Static text
			// Why is this 0x3C?  tab is supposed to be page tab list (0x28), page tab (0x3c), and property page (0x25)
			dictRoles.Add( Win32API.ROLE_SYSTEM_PAGETABLIST.ToString(), "Tab");			// Tab control

			// These names are matched as exact strings, so they must keep the spelling used as the
			// friendly names above.
			supportedControls = new ArrayList();
			supportedControls.Add("Edit");
			supportedControls.Add("Button");
			supportedControls.Add("CheckBox");
			supportedControls.Add("RadioButton");
			supportedControls.Add("EditComboBox");
			supportedControls.Add("ComboBox");
			supportedControls.Add("ListView");
			supportedControls.Add("ListBox");
			supportedControls.Add("IPAddress");
			supportedControls.Add("Tab");

			// processID is filled from the parent window's handle, and GetControlID later opens
			// that process for every control it queries.
			Win32API.GetWindowThreadProcessId(winHandle, ref processID);
		}
		#endregion

		#region Control ID
		/// <summary>
		/// Get the ID for this control.  The ID is determiend by the automation method and is
		/// typically either a uid for winforms or 'name' for a native win32 control.
		/// </summary>
		/// <param name="hwndControl">hwnd for the control.</param>
		/// <param name="managedControl">Is this a hybrid/managed/winforms control?  This will be set if
		/// this is being passed a non-managed control that you know is part of a managed/hybrid win.</param>
		/// <returns>The control ID, or an empty string if it could not be read.</returns>
		public string GetControlID(int hwndControl, ref bool managedControl)
		{
			// Set the return value to managedWindow meaning that all
			// controls in this window will be managed controls.
			managedControl = managedWindow;

			// Then, determine if the class name is in the list of
			// known managed class names.
			if(!managedWindow)
			{
				StringBuilder sbClassName = new StringBuilder(256);
				Win32API.GetClassName(hwndControl, sbClassName, 256);
				string strClassName = sbClassName.ToString();
				// A class name containing either substring counts as managed; this check is
				// skipped when the whole window is already known to be managed.
				if(strClassName.IndexOf("WindowsForms")>=0 || strClassName.IndexOf("WinForms")>=0)
				{
					managedControl = true;
				}
			}

			// Native Control?  Get and return the ID that is set in the
			// resource file.
			if (!managedControl)
			{
				// Native controls answer with the numeric control ID from GWL_ID, as a decimal
				// string.
				return Win32API.GetWindowLong(hwndControl, Win32API.GWL_ID).ToString();
			}
			else // managed control - need to do some
			{    // fun IPC stuff to get the name.

				// Each process has its own memory space.  Creating this
				// control for us will be in the process of the control itself.

				// We need to external marshal a buffer into that process memory
				// pass it with the message, and then extract the value from the
				// buffer back in our process's context.

				string strID = "";
				string strError = "";
				int err = 0, hProcess = 0, hmem = 0;
				// One fixed 1024-byte buffer is used for allocation, message and read, so these
				// three sizes always stay equal.
				int preAlocatedBufferLength = 1024;

				// Open the control's process.
				hProcess = Win32API.OpenProcess(Win32API.PROCESS_VM_READ |
										 Win32API.PROCESS_VM_OPERATION,
										 0, processID);
				// On failure each later step is skipped by testing strError, so only the first
				// error is reported.
				if ( hProcess == 0 )  // that didn't work...
				{
					err = Win32API.GetLastError();
					strError = String.Format("WinformID[get] : Error {0} occurred during in call to OpenProcess.", err);
				}
				
				// We are reading stuff into child process memory, so
				// we have to allocate that memory in the control's process space.
				if ( strError.Length == 0 )
				{
					// The buffer must live in the target's address space, because a pointer into
					// this process means nothing to the receiving window.
					hmem = Win32API.VirtualAllocEx(hProcess, 
												   0, 
												   preAlocatedBufferLength, 
												   Win32API.MEM_RESERVE|Win32API.MEM_COMMIT, 
												   Win32API.PAGE_READWRITE);
					if ( hmem == 0 )
					{
						err = Win32API.GetLastError();
						strError = String.Format("WinformID[get] : Error {0} occurred during call to VirtualAllocEx.", err);
					}
				}
								
				// Ask the control to write its ID into the allocated memory.
				if ( strError.Length == 0 )
				{
					int  numOfBytes = 0, result = 0;
					byte[] rcBuffer = new byte[preAlocatedBufferLength];

					// The buffer size in bytes goes in wParam and the address inside the target
					// process goes in lParam, so the target writes its name straight into memory
					// allocated there; the return value is overwritten unread.
					result = Win32API.SendMessage(hwndControl, 
											 WM_GETCONTROLNAME, 
											 preAlocatedBufferLength, 
											 hmem);

					// This call reads the data on the child memory address
					// and copies it into our rcBuffer for reading.
					result = Win32API.ReadProcessMemory(hProcess, 
													  hmem, 
													  rcBuffer, 
													  preAlocatedBufferLength, 
													  ref numOfBytes);
					if ( result == 0 )  // death...
					{
						err = Win32API.GetLastError();
						strError = String.Format("WinformID[get] : Error {0} occurred when calling ReadProcessMemory.", err);
					}
 					else
					{
						// All 1024 bytes are decoded, 512 UTF-16 characters, whatever the control
						// actually wrote; numOfBytes is not used to limit it.
						strID = System.Text.Encoding.Unicode.GetString(rcBuffer);
						// The reply is read as UTF-16 and cut at the first NUL; if the buffer
						// holds no NUL, IndexOf returns -1 and Substring throws.
						strID = strID.Substring(0, strID.IndexOf('\0'));
						strID = strID.Trim();
					}
				}

				// Close the handles we're using.
				if ( hmem != 0 ) Win32API.VirtualFreeEx(hProcess, hmem, 0, Win32API.MEM_RELEASE);
				// Handles are released whether or not a step failed; the memory is freed before
				// the process handle that owns it is closed.
				if ( hProcess != 0 ) Win32API.CloseHandle(hProcess);

				// Display the error if there is one.
				if ( strError.Length > 0 )
				{
					// Any failure here shows a message; the ID is then returned empty.
					System.Windows.Forms.MessageBox.Show(strError, "Dialog Class Maker - Error", System.Windows.Forms.MessageBoxButtons.OK);
				}

				return strID;
			}
		}
		
		#endregion 

		#region IID and GUID Coded values
		protected static Guid _riidAccessible = new System.Guid("{618736E0-3C3D-11CF-810C-00AA00389B71}");

		#endregion
	}
}
