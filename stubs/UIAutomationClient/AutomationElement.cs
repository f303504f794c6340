// A stand-in for UI Automation's AutomationElement: the stand-in desktop's windows, read the way
// UI Automation reads Win32 windows (handle 0 is the desktop, the root).
using System.Collections.Generic;

namespace System.Windows.Automation
{
	public sealed class AutomationElement
	{
		/// <summary>
		/// Only some of UI Automation's property identifiers are declared here; the library defines
		/// many more, such as HelpTextProperty and ItemStatusProperty.
		/// </summary>
		public static readonly AutomationProperty RuntimeIdProperty = new AutomationProperty(30000, "RuntimeId");
		public static readonly AutomationProperty BoundingRectangleProperty = new AutomationProperty(30001, "BoundingRectangle");
		public static readonly AutomationProperty ProcessIdProperty = new AutomationProperty(30002, "ProcessId");
		public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(30003, "ControlType");
		public static readonly AutomationProperty LocalizedControlTypeProperty = new AutomationProperty(30004, "LocalizedControlType");
		public static readonly AutomationProperty NameProperty = new AutomationProperty(30005, "Name");
		public static readonly AutomationProperty AccessKeyProperty = new AutomationProperty(30007, "AccessKey");
		public static readonly AutomationProperty HasKeyboardFocusProperty = new AutomationProperty(30008, "HasKeyboardFocus");
		public static readonly AutomationProperty IsKeyboardFocusableProperty = new AutomationProperty(30009, "IsKeyboardFocusable");
		public static readonly AutomationProperty IsEnabledProperty = new AutomationProperty(30010, "IsEnabled");
		public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty(30011, "AutomationId");
		public static readonly AutomationProperty ClassNameProperty = new AutomationProperty(30012, "ClassName");
		public static readonly AutomationProperty IsControlElementProperty = new AutomationProperty(30016, "IsControlElement");
		public static readonly AutomationProperty IsContentElementProperty = new AutomationProperty(30017, "IsContentElement");
		public static readonly AutomationProperty IsPasswordProperty = new AutomationProperty(30019, "IsPassword");
		public static readonly AutomationProperty NativeWindowHandleProperty = new AutomationProperty(30020, "NativeWindowHandle");
		public static readonly AutomationProperty IsOffscreenProperty = new AutomationProperty(30022, "IsOffscreen");
		public static readonly AutomationProperty FrameworkIdProperty = new AutomationProperty(30024, "FrameworkId");

		public static readonly AutomationEvent ToolTipOpenedEvent = new AutomationEvent(20000, "AutomationElementIdentifiers.ToolTipOpenedEvent");
		public static readonly AutomationEvent ToolTipClosedEvent = new AutomationEvent(20001, "AutomationElementIdentifiers.ToolTipClosedEvent");
		public static readonly AutomationEvent StructureChangedEvent = new AutomationEvent(20002, "AutomationElementIdentifiers.StructureChangedEvent");
		public static readonly AutomationEvent MenuOpenedEvent = new AutomationEvent(20003, "AutomationElementIdentifiers.MenuOpenedEvent");
		public static readonly AutomationEvent AutomationPropertyChangedEvent = new AutomationEvent(20004, "AutomationElementIdentifiers.AutomationPropertyChangedEvent");
		public static readonly AutomationEvent AutomationFocusChangedEvent = new AutomationEvent(20005, "AutomationElementIdentifiers.AutomationFocusChangedEvent");
		public static readonly AutomationEvent AsyncContentLoadedEvent = new AutomationEvent(20006, "AutomationElementIdentifiers.AsyncContentLoadedEvent");

		internal readonly int hwnd;
		readonly Snapshot known;   // for the sender of an event about a window that went: the desktop it was in

		internal AutomationElement(int hwnd)
		{
			this.hwnd = hwnd;
		}

		internal AutomationElement(int hwnd, Snapshot known)
		{
			this.hwnd = hwnd;
			this.known = known;
		}

		public static AutomationElement RootElement
		{
			get { return new AutomationElement(0); }
		}

		public static AutomationElement FocusedElement
		{
			get
			{
				foreach (Win w in Desktop.Now().All)
					if (w.Focus)
						return new AutomationElement(w.Hwnd);
				return RootElement;
			}
		}

		public static AutomationElement FromPoint(Point pt)
		{
			return new AutomationElement(Desktop.mita_from_point((int)Math.Floor(pt.X), (int)Math.Floor(pt.Y)));
		}

		public AutomationElementInformation Current
		{
			get { return new AutomationElementInformation(this); }
		}

		public int[] GetRuntimeId()
		{
			return (int[])GetCurrentPropertyValue(RuntimeIdProperty);
		}

		public object GetCurrentPropertyValue(AutomationProperty property)
		{
			Snapshot s = Desktop.Now();
			Win w = s.Find(hwnd);
			if (w == null && known != null)
				w = (s = known).Find(hwnd);
			if (hwnd != 0 && w == null)
				throw new ElementNotAvailableException();
			return Value(s, w, property);
		}

		public override bool Equals(object obj)
		{
			AutomationElement e = obj as AutomationElement;
			return (object)e != null && e.hwnd == hwnd;
		}

		public override int GetHashCode()
		{
			return hwnd;
		}

		public static bool operator ==(AutomationElement left, AutomationElement right)
		{
			return (object)left == null ? (object)right == null : left.Equals(right);
		}

		public static bool operator !=(AutomationElement left, AutomationElement right)
		{
			return !(left == right);
		}

		// The value of a property for window w of snapshot s (w null: the desktop).
		internal static object Value(Snapshot s, Win w, AutomationProperty p)
		{
			int id = p.Id;
			if (id == RuntimeIdProperty.Id)
				return new int[] { 42, w == null ? 0 : w.Hwnd };
			if (id == ProcessIdProperty.Id)
				return w == null ? 0 : w.Pid;
			if (id == NativeWindowHandleProperty.Id)
				return w == null ? 0 : w.Hwnd;
			if (id == ClassNameProperty.Id)
				return w == null ? "#32769" : w.Cls;
			if (id == NameProperty.Id)
				return w == null ? "Desktop" : w.Text;
			if (id == BoundingRectangleProperty.Id)
				return Bounds(s, w);
			if (id == ControlTypeProperty.Id || id == LocalizedControlTypeProperty.Id || id == IsKeyboardFocusableProperty.Id || id == IsContentElementProperty.Id)
			{
				ControlType t = TypeOf(w);
				if (id == ControlTypeProperty.Id)
					return t;
				if (id == LocalizedControlTypeProperty.Id)
					return t.LocalizedControlType;
				if (id == IsContentElementProperty.Id)
					return t != ControlType.Pane && t != ControlType.ScrollBar && t != ControlType.Thumb && t != ControlType.TitleBar && t != ControlType.Separator;
				return w != null && Enabled(s, w) && !Offscreen(s, w) && t != ControlType.Text && t != ControlType.ToolTip && t != ControlType.Pane;
			}
			if (id == AutomationIdProperty.Id)
				return w == null || w.Parent == 0 && !IsWinForms(w) || w.Id == "0" ? "" : w.Id;
			if (id == FrameworkIdProperty.Id)
				return w == null ? "Win32" : IsWinForms(w) ? "WinForm" : "Win32";
			if (id == AccessKeyProperty.Id)
			{
				string t = w == null ? "" : w.Text.Replace("&&", "");
				int i = t.IndexOf('&');
				return i >= 0 && i + 1 < t.Length ? "Alt+" + Char.ToUpperInvariant(t[i + 1]) : "";
			}
			if (id == IsPasswordProperty.Id)
				return w != null && w.Password;
			if (id == IsEnabledProperty.Id)
				return w == null || Enabled(s, w);
			if (id == HasKeyboardFocusProperty.Id)
				return w != null && w.Focus;
			if (id == IsOffscreenProperty.Id)
				return w != null && Offscreen(s, w);
			if (id == IsControlElementProperty.Id)
				return true;
			// Any property not handled above gives null in this stub, unlike UI Automation, where
			// GetCurrentPropertyValue returns the property's default value for an unsupported
			// property.
			return null;
		}

		static bool IsWinForms(Win w)
		{
			return w.Cls.StartsWith("WindowsForms10.", StringComparison.Ordinal);
		}

		static bool Enabled(Snapshot s, Win w)
		{
			for (; w != null; w = s.Find(w.Parent))
				if (w.Disabled)
					return false;
			return true;
		}

		static bool Offscreen(Snapshot s, Win w)
		{
			for (; w != null; w = s.Find(w.Parent))
				if (w.Hidden)
					return true;
			return false;
		}

		static Rect Bounds(Snapshot s, Win w)
		{
			if (w != null)
				return new Rect(w.L, w.T, Math.Max(0, w.R - w.L), Math.Max(0, w.B - w.T));
			List<Win> tops = s.Children(0);
			if (tops.Count == 0)
				return new Rect();
			int l = int.MaxValue, t = int.MaxValue, r = int.MinValue, b = int.MinValue;
			foreach (Win top in tops)
			{
				l = Math.Min(l, top.L);
				t = Math.Min(t, top.T);
				r = Math.Max(r, top.R);
				b = Math.Max(b, top.B);
			}
			return new Rect(l, t, Math.Max(0, r - l), Math.Max(0, b - t));
		}

		static readonly string[] classes = {
			"button", "edit", "richedit", "richedit20a", "richedit20w", "richedit50w", "static", "combobox", "comboboxex32",
			"listbox", "syslistview32", "systreeview32", "systabcontrol32", "msctls_progress32", "msctls_trackbar32",
			"msctls_updown32", "msctls_statusbar32", "toolbarwindow32", "scrollbar", "sysheader32", "syslink", "#32768",
			"tooltips_class32", "#32770" };
		static readonly ControlType[] types = {
			ControlType.Button, ControlType.Edit, ControlType.Edit, ControlType.Edit, ControlType.Edit, ControlType.Edit, ControlType.Text,
			ControlType.ComboBox, ControlType.ComboBox, ControlType.List, ControlType.List, ControlType.Tree, ControlType.Tab,
			ControlType.ProgressBar, ControlType.Slider, ControlType.Spinner, ControlType.StatusBar, ControlType.ToolBar,
			ControlType.ScrollBar, ControlType.Header, ControlType.Hyperlink, ControlType.Menu, ControlType.ToolTip, ControlType.Window };

		// The control type from the class name; Windows Forms classes carry the Win32 class as their second part
		// (WindowsForms10.BUTTON.app.0.xxx).
		internal static ControlType TypeOf(Win w)
		{
			if (w == null)
				return ControlType.Pane;
			string c = w.Cls;
			if (IsWinForms(w))
				c = c.Split('.')[1];
			int i = Array.IndexOf(classes, c.ToLowerInvariant());
			if (i >= 0)
				return types[i];
			return w.Parent == 0 ? ControlType.Window : ControlType.Pane;
		}
	}

	/// <summary>
	/// This stub exposes only nine current properties; the UI Automation struct also has ProcessId,
	/// IsEnabled, NativeWindowHandle, HasKeyboardFocus and others.
	/// </summary>
	public struct AutomationElementInformation
	{
		readonly AutomationElement e;

		internal AutomationElementInformation(AutomationElement e)
		{
			this.e = e;
		}

		object Get(AutomationProperty p) { return e.GetCurrentPropertyValue(p); }

		public string Name { get { return (string)Get(AutomationElement.NameProperty); } }
		public string ClassName { get { return (string)Get(AutomationElement.ClassNameProperty); } }
		public string AutomationId { get { return (string)Get(AutomationElement.AutomationIdProperty); } }
		public string FrameworkId { get { return (string)Get(AutomationElement.FrameworkIdProperty); } }
		public string AccessKey { get { return (string)Get(AutomationElement.AccessKeyProperty); } }
		public bool IsPassword { get { return (bool)Get(AutomationElement.IsPasswordProperty); } }
		public ControlType ControlType { get { return (ControlType)Get(AutomationElement.ControlTypeProperty); } }
		public Rect BoundingRectangle { get { return (Rect)Get(AutomationElement.BoundingRectangleProperty); } }
		public string LocalizedControlType { get { return (string)Get(AutomationElement.LocalizedControlTypeProperty); } }
	}
}
