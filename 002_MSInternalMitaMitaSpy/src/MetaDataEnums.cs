/*
 * Two serializable enums, one naming control types and one naming an automation implementation,
 * with warning 1591 for missing XML comments switched off.
 */
#pragma warning disable 1591

namespace MS.Internal.Mita.MitaSpy {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    public enum ControlTypeData {
        /// <summary>
        /// Values count from zero in declaration order, so Button is 0 and Window is 38; reordering
        /// changes the number behind each name.
        /// </summary>
        Button, Calendar, CheckBox, ComboBox, Custom, DataGrid, DataItem, Document, Edit, Group,
        Header, HeaderItem, Hyperlink, Image, List, ListItem, Menu, MenuBar, MenuItem, Pane,
        ProgressBar, RadioButton, ScrollBar, Separator, Slider, Spinner, SplitButton, StatusBar, Tab, TabItem,
        Table, Text, Thumb, TitleBar, ToolBar, ToolTip, Tree, TreeItem, Window,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    public enum AutomationImplData {
        MITA11,
    }
}
