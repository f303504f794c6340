// The wrapper control classes of the framework that the generated code is compiled against,
// in their plainest form: SchemaUtil hands out their types and the generator pastes the names.
namespace MS.Internal.Directory.UI.Framework
{
	public class DSButton { }
	public class DSCalendar { }
	public class DSCheckBox { }
	public class DSComboBox { }
	public class DSCustom { }
	public class DSDataGrid { }
	public class DSDataItem { }
	public class DSDocument { }
	public class DSEdit { }
	public class DSGroup { }
	public class DSHeader { }
	public class DSHeaderItem { }
	public class DSHyperlink { }
	public class DSImage { }
	public class DSList { }
	public class DSListItem { }
	public class DSMenu { }
	public class DSMenuBar { }
	public class DSMenuItem { }
	public class DSPane { }
	public class DSProgressBar { }
	public class DSRadioButton { }
	public class DSScrollBar { }
	public class DSSlider { }
	public class DSSpinner { }
	public class DSSplitButton { }
	public class DSStatusBar { }
	public class DSTab { }
	public class DSTabItem { }
	public class DSTable { }
	public class DSText { }
	public class DSToolBar { }
	public class DSTree { }
	public class DSTreeItem { }
	public class DSWindow { }
}
