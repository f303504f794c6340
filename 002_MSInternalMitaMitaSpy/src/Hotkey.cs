using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

using System.Collections.Generic;

namespace MS.Internal.Mita.MitaSpy
{
	/// <summary>
	/// Manages hotkeys.
	/// </summary>
	public class Hotkey : System.IDisposable
	{
		/// <summary>
		/// Constructs a hotkey.
		/// </summary>
		/// <param name="description">Description of the hotkey.</param>
		/// <param name="handler">The handler called when the hotkey was pressed.</param>
		/// <param name="modifiers">Modifiers pressed with the key.</param>
		/// <param name="key">The key.</param>
		public Hotkey(string description, System.EventHandler handler, ModKeys modifiers,
					  System.Windows.Forms.Keys key)
		{
			Validate.ArgumentNotNull(description, "description");
			Validate.ArgumentNotNull(handler, "handler");

			this.description = description;
			this.handler = handler;
			this.modifiers = (uint)modifiers;
			this.key = (uint)key;
		}

		/// <summary>
		/// Deconstructs the hotkey.
		/// </summary>
		~Hotkey()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		/// <param name="disposing">True when called from Dispose; false when called from the finalizer.</param>
		protected virtual void Dispose(bool disposing)
		{
			this.Unregister();
		}

		/// <summary>
		/// Registers the given hotkey.
		/// </summary>
		/// <param name="windowHandle">The handle of the owner window.</param>
		public void Register(System.IntPtr windowHandle)
		{
			this.windowHandle = windowHandle;
			// The atom is created from the description, so two hotkeys with the same description
			// get the same id, and the second one makes hotkeyTable.Add throw.
			this.id = NativeMethods.GlobalAddAtom(this.description);
			if (this.id == 0)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(),
									 SR.Get("UnableToCreateAtom"));
			}
			// A failed registration only traces; the hotkey is still added to the table so that
			// Unregister can clean up the atom.
			if (!NativeMethods.RegisterHotkey(windowHandle, this.id, this.modifiers, this.key))
			{
				Trace.WriteLine("Unable to register the hotkey. Error = " +
								Marshal.GetLastWin32Error().ToString(CultureInfo.InvariantCulture));
			}

			lock (syncObject)
			{
				if (hotkeyTable == null)
				{
					hotkeyTable = new Dictionary<ushort, Hotkey>();
				}
				hotkeyTable.Add(this.id, this);
			}
		}

		/// <summary>
		/// Unregister the hotkey.
		/// </summary>
		public void Unregister()
		{
			// An id of 0 means Register never ran or failed, or Unregister already ran, so there
			// is no atom or hotkey to release.
			if (0 == this.id)
			{
				return;
			}

			//Unregister the hotkey.
			if (!NativeMethods.UnregisterHotkey(this.windowHandle, this.id))
			{
				Trace.WriteLine("Unregistering the hotkey failed. Error = " +
								Marshal.GetLastWin32Error().ToString(CultureInfo.InvariantCulture));
			}
			//Remove atom registered for the hotkey.
			NativeMethods.GlobalDeleteAtom(this.id);

			// The table is dropped when empty and is created again on the next Register.
			lock (syncObject)
			{
				if (null == hotkeyTable)
				{
					return;
				}

				// The id is reset once it leaves the table, so a second Unregister, or Dispose
				// after Unregister, does not repeat the native calls.
				hotkeyTable.Remove(this.id);
				this.id = 0;
				if (hotkeyTable.Count == 0)
				{
					hotkeyTable = null;
				}
			}
		}

		/// <summary>Invokes the handler.</summary>
		public void Invoke()
		{
			this.handler(this, null);
		}

		/// <summary>Invokes the handler for the given hotkey ID.</summary>
		/// <param name="id">The id.</param>
		public static void InvokeById(ushort id)
		{
			lock (syncObject)
			{
				// Throws KeyNotFoundException, or NullReferenceException when the table is empty,
				// if the id was never registered. The handler runs while the lock is held, so it
				// must not register or unregister hotkeys from another thread.
				hotkeyTable[id].Invoke();
			}
		}

		/// <summary>Description of the hotkey, also used as the atom name.</summary>
		private string description;

		/// <summary>The handle of the owner window.</summary>
		private System.IntPtr windowHandle;

		/// <summary>The handler called when the hotkey was pressed.</summary>
		private System.EventHandler handler;

		/// <summary>The atom identifying the hotkey.</summary>
		private ushort id;

		/// <summary>Modifiers pressed with the key.</summary>
		private uint modifiers;

		/// <summary>The key.</summary>
		private uint key;

		/// <summary>The registered hotkeys by their IDs.</summary>
		private static Dictionary<ushort, Hotkey> hotkeyTable;

		/// <summary>The sync object.</summary>
		private static object syncObject = new object();

		#region Native methods

		/// <summary>Platform invoked native methods.</summary>
		internal static class NativeMethods
		{
			[DllImport("kernel32.dll", EntryPoint = "GlobalAddAtomW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
			internal static extern ushort GlobalAddAtom([MarshalAs(UnmanagedType.LPWStr)] string atomName);

			[DllImport("kernel32.dll", ExactSpelling = true)]
			internal static extern ushort GlobalDeleteAtom(ushort atom);

			[DllImport("user32.dll", EntryPoint = "RegisterHotKey", ExactSpelling = true, SetLastError = true)]
			internal static extern bool RegisterHotkey(System.IntPtr hwnd, int id,
													   uint fsModifiers, uint vk);

			[DllImport("user32.dll", EntryPoint = "UnregisterHotKey", ExactSpelling = true, SetLastError = true)]
			internal static extern bool UnregisterHotkey(System.IntPtr hwnd, int id);
		}

		#endregion Native methods
	}
}
