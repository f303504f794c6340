// A stand-in for UI Automation's identifiers (properties, events, control types).

namespace System.Windows.Automation
{
	public class AutomationIdentifier
	{
		readonly int id;
		readonly string name;

		internal AutomationIdentifier(int id, string programmaticName)
		{
			this.id = id;
			this.name = programmaticName;
		}

		public int Id { get { return id; } }
		public string ProgrammaticName { get { return name; } }

		public override string ToString()
		{
			return name;
		}
	}

	public class AutomationProperty : AutomationIdentifier
	{
		internal AutomationProperty(int id, string name) : base(id, "AutomationElementIdentifiers." + name + "Property") { }
	}

	public class AutomationEvent : AutomationIdentifier
	{
		internal AutomationEvent(int id, string programmaticName) : base(id, programmaticName) { }
	}

	public class ControlType : AutomationIdentifier
	{
		readonly string localized;

		ControlType(int id, string name) : base(id, "ControlType." + name)
		{
			// The English name is built from the programmatic name by lowercasing it and adding a
			// space before each later capital, so "CheckBox" gives "check box" whatever the
			// culture. UI Automation instead returns a string localized for the current culture.
			string s = "";
			foreach (char c in name)
				s += (Char.IsUpper(c) && s.Length > 0 ? " " : "") + Char.ToLowerInvariant(c);
			localized = s;
		}

		public string LocalizedControlType { get { return localized; } }

		public static readonly ControlType Button = new ControlType(50000, "Button");
		public static readonly ControlType Calendar = new ControlType(50001, "Calendar");
		public static readonly ControlType CheckBox = new ControlType(50002, "CheckBox");
		public static readonly ControlType ComboBox = new ControlType(50003, "ComboBox");
		public static readonly ControlType Edit = new ControlType(50004, "Edit");
		public static readonly ControlType Hyperlink = new ControlType(50005, "Hyperlink");
		public static readonly ControlType Image = new ControlType(50006, "Image");
		public static readonly ControlType ListItem = new ControlType(50007, "ListItem");
		public static readonly ControlType List = new ControlType(50008, "List");
		public static readonly ControlType Menu = new ControlType(50009, "Menu");
		public static readonly ControlType MenuBar = new ControlType(50010, "MenuBar");
		public static readonly ControlType MenuItem = new ControlType(50011, "MenuItem");
		public static readonly ControlType ProgressBar = new ControlType(50012, "ProgressBar");
		public static readonly ControlType RadioButton = new ControlType(50013, "RadioButton");
		public static readonly ControlType ScrollBar = new ControlType(50014, "ScrollBar");
		public static readonly ControlType Slider = new ControlType(50015, "Slider");
		public static readonly ControlType Spinner = new ControlType(50016, "Spinner");
		public static readonly ControlType StatusBar = new ControlType(50017, "StatusBar");
		public static readonly ControlType Tab = new ControlType(50018, "Tab");
		public static readonly ControlType TabItem = new ControlType(50019, "TabItem");
		public static readonly ControlType Text = new ControlType(50020, "Text");
		public static readonly ControlType ToolBar = new ControlType(50021, "ToolBar");
		public static readonly ControlType ToolTip = new ControlType(50022, "ToolTip");
		public static readonly ControlType Tree = new ControlType(50023, "Tree");
		public static readonly ControlType TreeItem = new ControlType(50024, "TreeItem");
		public static readonly ControlType Custom = new ControlType(50025, "Custom");
		public static readonly ControlType Group = new ControlType(50026, "Group");
		public static readonly ControlType Thumb = new ControlType(50027, "Thumb");
		public static readonly ControlType DataGrid = new ControlType(50028, "DataGrid");
		public static readonly ControlType DataItem = new ControlType(50029, "DataItem");
		public static readonly ControlType Document = new ControlType(50030, "Document");
		public static readonly ControlType SplitButton = new ControlType(50031, "SplitButton");
		public static readonly ControlType Window = new ControlType(50032, "Window");
		public static readonly ControlType Pane = new ControlType(50033, "Pane");
		public static readonly ControlType Header = new ControlType(50034, "Header");
		public static readonly ControlType HeaderItem = new ControlType(50035, "HeaderItem");
		public static readonly ControlType Table = new ControlType(50036, "Table");
		public static readonly ControlType TitleBar = new ControlType(50037, "TitleBar");
		public static readonly ControlType Separator = new ControlType(50038, "Separator");
	}

	public enum TreeScope
	{
		Element = 1, Children = 2, Descendants = 4, Subtree = 7, Parent = 8, Ancestors = 16
	}

	public class WindowPattern
	{
		/// <summary>
		/// Only the window opened and closed events are given here, while UI Automation's
		/// WindowPattern also has its pattern identifier, properties and methods such as Close,
		/// SetWindowVisualState and WaitForInputIdle.
		/// </summary>
		internal WindowPattern() { }
		public static readonly AutomationEvent WindowOpenedEvent = new AutomationEvent(20016, "WindowPatternIdentifiers.WindowOpenedEvent");
		public static readonly AutomationEvent WindowClosedEvent = new AutomationEvent(20017, "WindowPatternIdentifiers.WindowClosedEvent");
	}
}
