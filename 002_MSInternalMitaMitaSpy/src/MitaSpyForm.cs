/*
 * Main window of a UI-inspection tool. It shows a tree of UI objects for one target process, a
 * property list for the selected node, and Output and Error List tabs. The user picks a target by
 * dragging from the picture box over a window, with a red frame outlining the root window under
 * the cursor, or by pressing Win+C to find the UI object at the cursor. Slow jobs such as export,
 * identification and node merging are queued as work items on a static shared WorkQueue. The
 * tree's progress and error events are marshalled to the UI thread with Invoke before they are
 * written to the tabs. Settings keeps window placement and toggle states, and placement saving is
 * paused while spy mode moves the form aside.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Drawing;
using MS.Internal.Mita.MitaSpy.Extend;
using MS.Internal.Mita.Foundation;
namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// MitaSpy++ main dialog
    /// </summary>
    public class MitaSpyForm : Form
    {
        /// <summary>
        /// Windows message number for a pressed registered hotkey; WndProc routes it by id to
        /// Hotkey.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;

        private StatusStrip statusStrip;
        private MenuStrip menuStrip;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem exportMenuItem;
        private SplitContainer splitContainer;
        private ToolStripMenuItem optionsMenuItem;
        private ToolStripMenuItem chooseTreeMenuItem;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem aboutMenuItem;
        private ToolStripStatusLabel currentTreeStatusPanel;
        private PermissionStatusLabel permissionStatusLabel;
        private ToolStripMenuItem enableHighlightingMenuItem;
        private ToolStripMenuItem enableRealTimeExtractionMenuItem;
        private ToolStripMenuItem identifyUIObjMenuItem;
        private MitaPropertyView mitaPropertyView;
        private ToolStrip toolBar;
        private ToolStripButton importXMLToolBarItem;
        private ToolStripButton exportXMLToolBarItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton chooseTreeToolBarItem;
        private ToolStripButton highLightingToolBarItem;
        private ToolStripButton realTimeToolBarItem;
        private ToolStripButton identifyToolBarItem;
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Drag source for window picking: pressing on it enters spy mode, moving draws the frame
        /// around the window under the cursor, and releasing picks that window's process.
        /// </summary>
        private PictureBox intelligencePictureBox;
        private ToolStripMenuItem importMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripStatusLabel extendStatusBarItem;
        /// <summary>
        /// Shown while the mouse button is held on the picture box; loaded from an embedded
        /// resource in InitResource.
        /// </summary>
        private Cursor draggingCursor;
        /// <summary>
        /// Idle image of the picture box, set in InitResource and set again on mouse up.
        /// </summary>
        private Bitmap dragBitmap;
        /// <summary>
        /// Bitmap converted from the Dragging.ico resource in InitResource.
        /// </summary>
        private Bitmap draggingBitmap;
        /// <summary>
        /// Borderless red form used to outline the picked window; its white inner panel is made
        /// see-through by the transparency key, so only a thin red border shows.
        /// </summary>
        private Form highLightForm;
        /// <summary>
        /// Toolbar index 3; toolBar_ItemClicked maps a click on it to
        /// PopulateAndExpandSelectedNode.
        /// </summary>
        private ToolStripButton toolStripButton1;
        /// <summary>
        /// Toolbar index 4; toolBar_ItemClicked maps a click on it to SetFriendlyName.
        /// </summary>
        private ToolStripButton toolStripButton2;
        private ToolStripSeparator toolStripSeparator4;
        private SplitContainer childSplitContainer;
        private MitaTreeView mitaTreeView;
        private TabControl tabControl1;
        private TabPage tabPageOutput;
        private RichTextBox richTextBoxOutput;
        private TabPage tabPageErrorList;
        private RichTextBox richTextBoxErrorList;
        private ToolStripMenuItem viewHelpMenuItem;
        /// <summary>
        /// Win+C hotkey registered against this form's handle in Init; its WM_HOTKEY message
        /// arrives in WndProc.
        /// </summary>
        private Hotkey captureHotkey;

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// True from mouse down to mouse up on the picture box; while it is set, mouse moves draw
        /// the frame and the size and location handlers skip saving the temporary off-screen
        /// position.
        /// </summary>
        private bool m_inSpyMode = false;

        /// <summary>
        /// Filter that drops UI objects of this process, built once from the current process id
        /// through the format placeholder; Init and chooseTreeMenuItem_Click AND it with the chosen
        /// tree condition.
        /// </summary>
        private static UICondition extraCondition = UICondition.Create("not @ProcessId = {0}", System.Diagnostics.Process.GetCurrentProcess().Id);
        /// <summary>
        /// Static, so every form shares it through the WorkQueue property; OnClosed disposes it and
        /// sets it to null, and Init recreates it.
        /// </summary>
        private static WorkQueue workQueue = new WorkQueue();

        /// <summary>
        /// Condition to exclude objects from providers. 
        /// Eg. Exclud MitaSpy objects, ignore some object types based on a selected provider
        /// </summary>
        public static UICondition Exclusions
        {
            get
            {
                return extraCondition;
            }
        }
        
        /// <summary>
        /// Assigned in Init, so it refers to the most recently constructed form.
        /// </summary>
        private static MitaSpyForm instance;

        /// <summary>
        /// the singleton active object of MS.Internal.Mita.MitaSpy.MitaSpyForm
        /// </summary>
        public static MitaSpyForm Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// The shared work queue of MitaSpy
        /// </summary>
        public static WorkQueue WorkQueue
        {
            get
            {
                return workQueue;
            }
        }

        /// <summary>
        /// Whether real time extraction is switched on
        /// </summary>
        public bool RealTimeExtractionEnabled
        {
            get
            {
                // Reads the menu item's check state directly; the toggle handler keeps the toolbar
                // copy equal, so there is no separate flag.
                return enableRealTimeExtractionMenuItem.Checked;
            }
        }

        /// <summary>
        /// The method about the MitaSpy's constructor
        /// </summary>
        public MitaSpyForm()
        {
            // All setup, including handle creation and hotkey registration, happens in Init.
            Init();
        }

        /// <summary>
        /// Finds the given UIObject in the tree
        /// </summary>
        public void Find(UIObject uiObject)
        {
            // Delegates to the tree to locate the object's node; the capture hotkey reaches this
            // through captureKey_Invoke.
            mitaTreeView.FindInTree(uiObject);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent, so after construction this branch
            // depends only on disposing; the hotkey is disposed in the same branch.
            if (disposing && (components != null))
            {
                components.Dispose();
                captureHotkey.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout: a menu, a toolbar of eleven items whose order toolBar_ItemClicked
        /// relies on, the picture box at the top right, and a vertical split with the property view
        /// on the right and, on the left, a horizontal split of tree above tabs;
        /// InitializeMainWindowLayout later overrides these sizes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MitaSpyForm));
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.currentTreeStatusPanel = new System.Windows.Forms.ToolStripStatusLabel();
            this.permissionStatusLabel = new PermissionStatusLabel();
            this.extendStatusBarItem = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.chooseTreeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableHighlightingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableRealTimeExtractionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.identifyUIObjMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewHelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolBar = new System.Windows.Forms.ToolStrip();
            this.importXMLToolBarItem = new System.Windows.Forms.ToolStripButton();
            this.exportXMLToolBarItem = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.chooseTreeToolBarItem = new System.Windows.Forms.ToolStripButton();
            this.highLightingToolBarItem = new System.Windows.Forms.ToolStripButton();
            this.realTimeToolBarItem = new System.Windows.Forms.ToolStripButton();
            this.identifyToolBarItem = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.intelligencePictureBox = new System.Windows.Forms.PictureBox();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.childSplitContainer = new System.Windows.Forms.SplitContainer();
            this.mitaTreeView = new MitaTreeView();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageOutput = new System.Windows.Forms.TabPage();
            this.richTextBoxOutput = new System.Windows.Forms.RichTextBox();
            this.tabPageErrorList = new System.Windows.Forms.TabPage();
            this.richTextBoxErrorList = new System.Windows.Forms.RichTextBox();
            this.mitaPropertyView = new MitaPropertyView();
            this.statusStrip.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.toolBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.intelligencePictureBox)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.childSplitContainer.Panel1.SuspendLayout();
            this.childSplitContainer.Panel2.SuspendLayout();
            this.childSplitContainer.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageOutput.SuspendLayout();
            this.tabPageErrorList.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip
            // 
            this.statusStrip.AutoSize = false;
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentTreeStatusPanel,
            this.permissionStatusLabel,
            this.extendStatusBarItem});
            this.statusStrip.Location = new System.Drawing.Point(0, 485);
            this.statusStrip.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Padding = new System.Windows.Forms.Padding(0, 0, 12, 0);
            this.statusStrip.Size = new System.Drawing.Size(634, 22);
            this.statusStrip.TabIndex = 0;
            // 
            // currentTreeStatusPanel
            // 
            this.currentTreeStatusPanel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.currentTreeStatusPanel.BorderStyle = System.Windows.Forms.Border3DStyle.RaisedInner;
            this.currentTreeStatusPanel.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
            this.currentTreeStatusPanel.Name = "currentTreeStatusPanel";
            this.currentTreeStatusPanel.Size = new System.Drawing.Size(32, 20);
            this.currentTreeStatusPanel.Text = "ddd";
            this.currentTreeStatusPanel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // permissionStatusLabel
            // 
            this.permissionStatusLabel.AutoSize = false;
            this.permissionStatusLabel.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.permissionStatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.RaisedInner;
            this.permissionStatusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.permissionStatusLabel.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
            this.permissionStatusLabel.Name = "permissionStatusLabel";
            this.permissionStatusLabel.Size = new System.Drawing.Size(164, 20);
            this.permissionStatusLabel.Text = "Elevated = N/A UIAccess = N/A";
            this.permissionStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // extendStatusBarItem
            // 
            this.extendStatusBarItem.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.extendStatusBarItem.BorderStyle = System.Windows.Forms.Border3DStyle.Adjust;
            this.extendStatusBarItem.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.extendStatusBarItem.Margin = new System.Windows.Forms.Padding(0, 1, 1, 1);
            this.extendStatusBarItem.Name = "extendStatusBarItem";
            this.extendStatusBarItem.Size = new System.Drawing.Size(423, 20);
            this.extendStatusBarItem.Spring = true;
            this.extendStatusBarItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.optionsMenuItem,
            this.helpMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(634, 24);
            this.menuStrip.TabIndex = 0;
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportMenuItem,
            this.importMenuItem,
            this.toolStripSeparator3,
            this.exitMenuItem});
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileMenuItem.Text = "File";
            // 
            // exportMenuItem
            // 
            this.exportMenuItem.Name = "exportMenuItem";
            this.exportMenuItem.Size = new System.Drawing.Size(151, 22);
            this.exportMenuItem.Text = "Export To XML";
            this.exportMenuItem.Click += new System.EventHandler(this.exportMenuItem_Click);
            // 
            // importMenuItem
            // 
            this.importMenuItem.Name = "importMenuItem";
            this.importMenuItem.Size = new System.Drawing.Size(151, 22);
            this.importMenuItem.Text = "Import XML";
            this.importMenuItem.Click += new System.EventHandler(this.importMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(148, 6);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(151, 22);
            this.exitMenuItem.Text = "Exit";
            this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
            // 
            // optionsMenuItem
            // 
            this.optionsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.chooseTreeMenuItem,
            this.enableHighlightingMenuItem,
            this.enableRealTimeExtractionMenuItem,
            this.identifyUIObjMenuItem});
            this.optionsMenuItem.Name = "optionsMenuItem";
            this.optionsMenuItem.Size = new System.Drawing.Size(59, 20);
            this.optionsMenuItem.Text = "Actions";
            // 
            // chooseTreeMenuItem
            // 
            this.chooseTreeMenuItem.Name = "chooseTreeMenuItem";
            this.chooseTreeMenuItem.Size = new System.Drawing.Size(181, 22);
            this.chooseTreeMenuItem.Text = "Choose Tree";
            this.chooseTreeMenuItem.Click += new System.EventHandler(this.chooseTreeMenuItem_Click);
            // 
            // enableHighlightingMenuItem
            // 
            this.enableHighlightingMenuItem.Checked = true;
            this.enableHighlightingMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.enableHighlightingMenuItem.Name = "enableHighlightingMenuItem";
            this.enableHighlightingMenuItem.Size = new System.Drawing.Size(181, 22);
            this.enableHighlightingMenuItem.Text = "Enable Highlighting";
            this.enableHighlightingMenuItem.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            this.enableHighlightingMenuItem.Click += new System.EventHandler(this.enableHighlightingMenuItem_Click);
            // 
            // enableRealTimeExtractionMenuItem
            // 
            this.enableRealTimeExtractionMenuItem.Name = "enableRealTimeExtractionMenuItem";
            this.enableRealTimeExtractionMenuItem.Size = new System.Drawing.Size(181, 22);
            this.enableRealTimeExtractionMenuItem.Text = "Real Time Extraction";
            this.enableRealTimeExtractionMenuItem.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            this.enableRealTimeExtractionMenuItem.Click += new System.EventHandler(this.enableRealTimeExtractionMenuItem_Click);
            // 
            // identifyUIObjMenuItem
            // 
            this.identifyUIObjMenuItem.Name = "identifyUIObjMenuItem";
            this.identifyUIObjMenuItem.Size = new System.Drawing.Size(181, 22);
            this.identifyUIObjMenuItem.Text = "Identify Objects";
            this.identifyUIObjMenuItem.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            this.identifyUIObjMenuItem.Click += new System.EventHandler(this.identifyUIObjMenuItem_Click);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewHelpMenuItem,
            this.aboutMenuItem});
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpMenuItem.Text = "Help";
            // 
            // viewHelpMenuItem
            // 
            this.viewHelpMenuItem.Name = "viewHelpMenuItem";
            this.viewHelpMenuItem.Size = new System.Drawing.Size(169, 22);
            this.viewHelpMenuItem.Text = "View Help";
            this.viewHelpMenuItem.Click += new System.EventHandler(this.viewHelpMenuItem_Click);
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Size = new System.Drawing.Size(169, 22);
            this.aboutMenuItem.Text = "About MitaSpy++";
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // 
            // toolBar
            // 
            this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importXMLToolBarItem,
            this.exportXMLToolBarItem,
            this.toolStripSeparator1,
            this.toolStripButton1,
            this.toolStripButton2,
            this.toolStripSeparator4,
            this.chooseTreeToolBarItem,
            this.highLightingToolBarItem,
            this.realTimeToolBarItem,
            this.identifyToolBarItem,
            this.toolStripSeparator2});
            this.toolBar.Location = new System.Drawing.Point(0, 24);
            this.toolBar.Name = "toolBar";
            this.toolBar.Size = new System.Drawing.Size(634, 37);
            this.toolBar.TabIndex = 5;
            this.toolBar.Text = "ToolBar";
            this.toolBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolBar_ItemClicked);
            // 
            // importXMLToolBarItem
            // 
            this.importXMLToolBarItem.Image = ((System.Drawing.Image)(resources.GetObject("importXMLToolBarItem.Image")));
            this.importXMLToolBarItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.importXMLToolBarItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.importXMLToolBarItem.Name = "importXMLToolBarItem";
            this.importXMLToolBarItem.Size = new System.Drawing.Size(37, 34);
            this.importXMLToolBarItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // exportXMLToolBarItem
            // 
            this.exportXMLToolBarItem.Image = ((System.Drawing.Image)(resources.GetObject("exportXMLToolBarItem.Image")));
            this.exportXMLToolBarItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.exportXMLToolBarItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exportXMLToolBarItem.Name = "exportXMLToolBarItem";
            this.exportXMLToolBarItem.Size = new System.Drawing.Size(37, 34);
            this.exportXMLToolBarItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 37);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(37, 34);
            this.toolStripButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(37, 34);
            this.toolStripButton2.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            this.toolStripButton2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 37);
            // 
            // chooseTreeToolBarItem
            // 
            this.chooseTreeToolBarItem.Image = ((System.Drawing.Image)(resources.GetObject("chooseTreeToolBarItem.Image")));
            this.chooseTreeToolBarItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.chooseTreeToolBarItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chooseTreeToolBarItem.Name = "chooseTreeToolBarItem";
            this.chooseTreeToolBarItem.Size = new System.Drawing.Size(37, 34);
            this.chooseTreeToolBarItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // highLightingToolBarItem
            // 
            this.highLightingToolBarItem.Checked = true;
            this.highLightingToolBarItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.highLightingToolBarItem.Image = ((System.Drawing.Image)(resources.GetObject("highLightingToolBarItem.Image")));
            this.highLightingToolBarItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.highLightingToolBarItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.highLightingToolBarItem.Name = "highLightingToolBarItem";
            this.highLightingToolBarItem.Size = new System.Drawing.Size(37, 34);
            this.highLightingToolBarItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // realTimeToolBarItem
            // 
            this.realTimeToolBarItem.Image = ((System.Drawing.Image)(resources.GetObject("realTimeToolBarItem.Image")));
            this.realTimeToolBarItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.realTimeToolBarItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.realTimeToolBarItem.Name = "realTimeToolBarItem";
            this.realTimeToolBarItem.Size = new System.Drawing.Size(37, 34);
            this.realTimeToolBarItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // identifyToolBarItem
            // 
            this.identifyToolBarItem.Image = ((System.Drawing.Image)(resources.GetObject("identifyToolBarItem.Image")));
            this.identifyToolBarItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.identifyToolBarItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.identifyToolBarItem.Name = "identifyToolBarItem";
            this.identifyToolBarItem.Size = new System.Drawing.Size(37, 34);
            this.identifyToolBarItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 37);
            // 
            // intelligencePictureBox
            // 
            this.intelligencePictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.intelligencePictureBox.BackColor = System.Drawing.SystemColors.Info;
            this.intelligencePictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.intelligencePictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.intelligencePictureBox.Location = new System.Drawing.Point(587, 27);
            this.intelligencePictureBox.Name = "intelligencePictureBox";
            this.intelligencePictureBox.Size = new System.Drawing.Size(44, 48);
            this.intelligencePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.intelligencePictureBox.TabIndex = 6;
            this.intelligencePictureBox.TabStop = false;
            this.intelligencePictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.intelligencePictureBox_MouseMove);
            this.intelligencePictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.intelligencePictureBox_MouseDown);
            this.intelligencePictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.intelligencePictureBox_MouseUp);
            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer.Location = new System.Drawing.Point(0, 80);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.childSplitContainer);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.mitaPropertyView);
            this.splitContainer.Size = new System.Drawing.Size(634, 402);
            this.splitContainer.SplitterDistance = 210;
            this.splitContainer.TabIndex = 4;
            // 
            // childSplitContainer
            // 
            this.childSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.childSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.childSplitContainer.Name = "childSplitContainer";
            this.childSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // childSplitContainer.Panel1
            // 
            this.childSplitContainer.Panel1.Controls.Add(this.mitaTreeView);
            // 
            // childSplitContainer.Panel2
            // 
            this.childSplitContainer.Panel2.Controls.Add(this.tabControl1);
            this.childSplitContainer.Size = new System.Drawing.Size(210, 402);
            this.childSplitContainer.SplitterDistance = 185;
            this.childSplitContainer.TabIndex = 0;
            // 
            // mitaTreeView
            // 
            this.mitaTreeView.CausesValidation = false;
            this.mitaTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mitaTreeView.HideSelection = false;
            this.mitaTreeView.ItemHeight = 18;
            this.mitaTreeView.Location = new System.Drawing.Point(0, 0);
            this.mitaTreeView.MetaData = null;
            this.mitaTreeView.Name = "mitaTreeView";
            this.mitaTreeView.ProcessID = 0;
            this.mitaTreeView.ProcessName = null;
            this.mitaTreeView.ShowNodeToolTips = true;
            this.mitaTreeView.Size = new System.Drawing.Size(210, 185);
            this.mitaTreeView.TabIndex = 3;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageOutput);
            this.tabControl1.Controls.Add(this.tabPageErrorList);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(210, 213);
            this.tabControl1.TabIndex = 3;
            // 
            // tabPageOutput
            // 
            this.tabPageOutput.Controls.Add(this.richTextBoxOutput);
            this.tabPageOutput.Location = new System.Drawing.Point(4, 22);
            this.tabPageOutput.Name = "tabPageOutput";
            this.tabPageOutput.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageOutput.Size = new System.Drawing.Size(202, 187);
            this.tabPageOutput.TabIndex = 0;
            this.tabPageOutput.UseVisualStyleBackColor = true;
            // 
            // richTextBoxOutput
            // 
            this.richTextBoxOutput.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxOutput.Location = new System.Drawing.Point(3, 3);
            this.richTextBoxOutput.Name = "richTextBoxOutput";
            this.richTextBoxOutput.Size = new System.Drawing.Size(196, 181);
            this.richTextBoxOutput.TabIndex = 0;
            this.richTextBoxOutput.Text = "";
            // 
            // tabPageErrorList
            // 
            this.tabPageErrorList.Controls.Add(this.richTextBoxErrorList);
            this.tabPageErrorList.Location = new System.Drawing.Point(4, 22);
            this.tabPageErrorList.Name = "tabPageErrorList";
            this.tabPageErrorList.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageErrorList.Size = new System.Drawing.Size(202, 187);
            this.tabPageErrorList.TabIndex = 1;
            this.tabPageErrorList.UseVisualStyleBackColor = true;
            // 
            // richTextBoxErrorList
            // 
            this.richTextBoxErrorList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxErrorList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxErrorList.ForeColor = System.Drawing.Color.Red;
            this.richTextBoxErrorList.Location = new System.Drawing.Point(3, 3);
            this.richTextBoxErrorList.Name = "richTextBoxErrorList";
            this.richTextBoxErrorList.Size = new System.Drawing.Size(196, 181);
            this.richTextBoxErrorList.TabIndex = 2;
            this.richTextBoxErrorList.Text = "";
            // 
            // mitaPropertyView
            // 
            this.mitaPropertyView.CausesValidation = false;
            this.mitaPropertyView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mitaPropertyView.FullRowSelect = true;
            this.mitaPropertyView.Location = new System.Drawing.Point(0, 0);
            this.mitaPropertyView.Name = "mitaPropertyView";
            this.mitaPropertyView.Size = new System.Drawing.Size(420, 402);
            this.mitaPropertyView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.mitaPropertyView.TabIndex = 0;
            this.mitaPropertyView.UseCompatibleStateImageBehavior = false;
            this.mitaPropertyView.View = System.Windows.Forms.View.Details;
            // 
            // MitaSpyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 507);
            this.Controls.Add(this.intelligencePictureBox);
            this.Controls.Add(this.toolBar);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.statusStrip);
            this.MinimumSize = new System.Drawing.Size(650, 400);
            this.Name = "MitaSpyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.toolBar.ResumeLayout(false);
            this.toolBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.intelligencePictureBox)).EndInit();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.childSplitContainer.Panel1.ResumeLayout(false);
            this.childSplitContainer.Panel2.ResumeLayout(false);
            this.childSplitContainer.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPageOutput.ResumeLayout(false);
            this.tabPageErrorList.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Initialize MitaSpy
        /// </summary>
        private void Init()
        {
            // Instance points at this form from the start of construction, before any control
            // exists.
            instance = this;
            // A previous form's OnClosed leaves the shared queue null, so a new form creates a
            // fresh one here.
            if (workQueue == null)
                workQueue = new WorkQueue();

            // Controls must exist before the handlers below are attached to them.
            InitializeComponent();

            /// If the user's selection changes, then:
            ///     a) Update the data in the property grid
            mitaTreeView.AfterSelect +=
                new TreeViewEventHandler(elementTree_AfterSelect);

            // The three population events report progress and the error event reports failures;
            // each handler goes through Invoke, so they can be raised off the UI thread.
            mitaTreeView.BeforePopulationWorkItemChanged +=
                new PopulationWorkItemEventHandler(mitaTreeView_BeforePopulationWorkItemChanged);
            mitaTreeView.PopulationWorkItemChanged +=
                new PopulationWorkItemEventHandler(mitaTreeView_PopulationWorkItemChanged);
            mitaTreeView.AfterPopulationWorkItemChanged +=
                new PopulationWorkItemEventHandler(mitaTreeView_AfterPopulationWorkItemChanged);
            mitaTreeView.MetaDataExtractorError +=
                    new PopulationWorkItemEventHandler(mitaTreeView_MetaDataExtractorError);

            // Enables dragging one node onto another, which mitaTreeView_DragDrop turns into a
            // queued merge.
            mitaTreeView.AllowDrop = true;
            mitaTreeView.ItemDrag +=
                    new ItemDragEventHandler(mitaTreeView_ItemDrag);
            mitaTreeView.DragEnter +=
                    new DragEventHandler(mitaTreeView_DragEnter);
            mitaTreeView.DragOver +=
                    new DragEventHandler(mitaTreeView_DragOver);
            mitaTreeView.DragDrop +=
                    new DragEventHandler(mitaTreeView_DragDrop);

            // set a condition which will exclude internal UI
            mitaTreeView.Initialize(TreeChooser.Instance.TreeCondition.AndWith(extraCondition));

            // Display the start condition in the status bar
            currentTreeStatusPanel.Text = TreeChooser.Instance.TreeCondition.ToString();

            // Win+C calls captureKey_Invoke through Hotkey.InvokeById when WndProc sees WM_HOTKEY
            // with this key's id.
            captureHotkey = new Hotkey("MitaSpy capture key",
                new EventHandler(captureKey_Invoke),
                ModKeys.Win,
                Keys.C
                );
            // Reading Handle creates the window handle if it doesn't exist yet, so registration
            // can happen inside the constructor.
            captureHotkey.Register(this.Handle);

            //initialize the resource
            InitResource();
            // initialize highlight form
            InitHighLightForm();

            // Initialize the strings via SR
            InitializeStrings();

            // Initialize the layout and size of the main window
            InitializeMainWindowLayout();
            
            // Placement handlers are attached only after InitializeMainWindowLayout has set
            // Location, Size and WindowState, so restoring saved values doesn't write them back
            // during setup.
            FormClosing += new FormClosingEventHandler(MitaSpyForm_FormClosing);
            this.SizeChanged += new EventHandler(MitaSpyForm_SizeChanged);
            this.LocationChanged += new EventHandler(MitaSpyForm_LocationChanged);
        }

        /// <summary>
        /// Initialize the external resources which used in MitaSpyForm
        /// </summary>
        protected void InitResource()
        {
            //
            // Loading external resources
            //
            Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Names are full manifest resource names; GetManifestResourceStream returns null when
            // no resource has the given name.
            Stream myCurStream = myAssembly.GetManifestResourceStream(
                "MS.Internal.Mita.MitaSpy.Extend.Dragging.cur");
            this.draggingCursor = new Cursor(myCurStream);
            // The cursor is built from the stream before the stream is closed.
            myCurStream.Close();

            Stream myIconStream = myAssembly.GetManifestResourceStream(
                "MS.Internal.Mita.MitaSpy.Extend.Dragging.ico");
            Icon dragIcon = new Icon(myIconStream);
            // Converted to a Bitmap so the icon can be used as a PictureBox image.
            this.draggingBitmap = dragIcon.ToBitmap();
            myIconStream.Close();

            myIconStream = myAssembly.GetManifestResourceStream(
                "MS.Internal.Mita.MitaSpy.Extend.Drag.ico");
            Icon plainIcon = new Icon(myIconStream);
            this.dragBitmap = plainIcon.ToBitmap();
            myIconStream.Close();

            // The picture box starts with the idle image.
            intelligencePictureBox.Image = dragBitmap;
        }

        /// <summary>
        /// Initialize highlight window.
        /// Initialize the highlight form with a red background, which will cover
        /// the window being spied.
        /// </summary>
        protected void InitHighLightForm()
        {
            highLightForm = new Form();
            highLightForm.BackColor = Color.Red;
            // White becomes transparent, so the white inner panel, sized in mouse move with
            // 3-pixel margins, becomes a hole framed in red.
            highLightForm.TransparencyKey = Color.White;
            highLightForm.FormBorderStyle = FormBorderStyle.None;
            highLightForm.ShowInTaskbar = false;
            highLightForm.StartPosition = FormStartPosition.Manual;

            // Only control added to the form; mouse move gets it back as Controls[0].
            Panel innerPanel = new Panel();
            innerPanel.BackColor = Color.White;
            highLightForm.Controls.Add(innerPanel);
            
            // Restores the saved highlighting choice and keeps the menu and toolbar check states
            // equal.
            enableHighlightingMenuItem.Checked = Settings.Instance.HighlightEnabled;
            highLightingToolBarItem.Checked = enableHighlightingMenuItem.Checked;
        }

        /// <summary>
        /// Initialize strings for MitaSpy.
        /// </summary>
        protected void InitializeStrings()
        {
            // Runs after InitializeComponent, so localized strings looked up by key from SR
            // overwrite the designer texts.
            fileMenuItem.Text = SR.Get("FileMenuItemText");
            exportMenuItem.Text = SR.Get("ExportMenuItemText");
            importMenuItem.Text = SR.Get("ImportMenuItemText");
            exitMenuItem.Text = SR.Get("ExitMenuItemText");
            optionsMenuItem.Text = SR.Get("OptionsMenuItemText");
            chooseTreeMenuItem.Text = SR.Get("ChooseTreeMenuItemText");
            enableHighlightingMenuItem.Text = SR.Get("EnableHighlightingMenuItemText");
            enableRealTimeExtractionMenuItem.Text = SR.Get("EnableRealTimeExtractionMenuItemText");
            identifyUIObjMenuItem.Text = SR.Get("IdentifyUIObjMenuItemText");
            helpMenuItem.Text = SR.Get("HelpMenuItemText");
            viewHelpMenuItem.Text = SR.Get("ViewHelpMenuItemText");
            aboutMenuItem.Text = SR.Get("AboutMenuItemText");

            importXMLToolBarItem.Text = SR.Get("ToolBarItemImportText");
            importXMLToolBarItem.ToolTipText = SR.Get("ToolBarItemImportToolTipText");
            exportXMLToolBarItem.Text = SR.Get("ToolBarItemExportText");
            exportXMLToolBarItem.ToolTipText = SR.Get("ToolBarItemExportToolTipText");
            // Expand-all and friendly-name texts go to the buttons at toolbar indices 3 and 4.
            toolStripButton1.Text = SR.Get("ToolBarItemExpandAllText");
            toolStripButton1.ToolTipText = SR.Get("ToolBarItemExpandAllToolTipText");
            toolStripButton2.Text = SR.Get("ToolBarItemFriendlyNameText");
            toolStripButton2.ToolTipText = SR.Get("ToolBarItemFriendlyNameToolTipText");
            chooseTreeToolBarItem.Text = SR.Get("ToolBarItemChooseText");
            chooseTreeToolBarItem.ToolTipText = SR.Get("ToolBarItemChooseToolTipText");
            highLightingToolBarItem.Text = SR.Get("ToolBarItemHighLightText");
            highLightingToolBarItem.ToolTipText = SR.Get("ToolBarItemHighLightToolTipText");
            realTimeToolBarItem.Text = SR.Get("ToolBarItemRealTimeText");
            realTimeToolBarItem.ToolTipText = SR.Get("ToolBarItemRealTimeToolTipText");
            identifyToolBarItem.Text = SR.Get("ToolBarItemIdentifyText");
            identifyToolBarItem.ToolTipText = SR.Get("ToolBarItemIdentifyToolTipText");

            tabPageOutput.Text = SR.Get("InformationTabText");
            tabPageErrorList.Text = SR.Get("ErrorListTabText");
            
            this.Text = SR.Get("MitaSpyFormText");
        }

        /// <summary>
        /// Initialize the layout and size of the main window.
        /// </summary>
        protected void InitializeMainWindowLayout()
        {
            // Restores the last saved placement; the handlers that save placement are not attached
            // yet.
            Location = Settings.Instance.WindowLocation;
            Size = Settings.Instance.WindowSize;
            WindowState = Settings.Instance.WindowState;

            // Calculate tree split
            splitContainer.SplitterDistance =
                splitContainer.Width / 2;
            // The outer split was just set to half the width (634 wide gives 317); the tree takes
            // two thirds of the left pane's height, multiplied before dividing: 402 gives 804 / 3
            // = 268.
            childSplitContainer.SplitterDistance =
                childSplitContainer.Height * 2 / 3;
        }

        /// <summary>
        /// Add a message into output tab.
        /// </summary>
        /// <param name="information">the recource string to add into output tab</param>
        protected void OuputInformation(string information)
        {
            // Switches to the Output tab (index 0) so the message is visible, and also shows the
            // latest message in the status bar.
            tabControl1.SelectedIndex = 0;
            extendStatusBarItem.Text = information;
            // Each message goes on its own line; ScrollToCaret keeps the newest line in view.
            richTextBoxOutput.AppendText(information);
            richTextBoxOutput.AppendText(Environment.NewLine);
            richTextBoxOutput.ScrollToCaret();
        }

        /// <summary>
        /// Ouput a error message into Error List Tab.
        /// </summary>
        /// <param name="error">the recource string to add into error list tab</param>
        protected void OuputError(string error)
        {
            // The Error List tab is index 1; unlike OuputInformation, errors don't go to the
            // status bar.
            tabControl1.SelectedIndex = 1;
            richTextBoxErrorList.AppendText(error);
            richTextBoxErrorList.AppendText(Environment.NewLine);
            richTextBoxErrorList.ScrollToCaret();
        }

        /// <summary>
        /// The method about the message proc of MitaSpyForm
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Only WM_HOTKEY is acted on; base.WndProc still runs for every message, including
            // this one.
            switch (m.Msg)
            {
                case WM_HOTKEY:
                    // For WM_HOTKEY, WParam carries the registration id; the cast keeps its low 16
                    // bits and Hotkey dispatches to the handler registered with that id.
                    Hotkey.InvokeById((ushort)m.WParam.ToInt32());
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The method about the cleaning the tree of the form
        /// </summary>
        private void ClearFormerProcess()
        {
            // GetNodeCount(false) counts only top-level nodes, so nothing happens when the tree is
            // empty.
            if (mitaTreeView.GetNodeCount(false) > 0)
            {
                // OK exports and leaves cleanup to the queued work item; Cancel detaches every
                // root and clears the tree at once.
                DialogResult result = MessageBox.Show(
                    "Do you want to export the ProcessID:"
                    + mitaTreeView.ProcessID + " ProcessName:"
                    + mitaTreeView.ProcessName + " application?",
                    "Export Dialog",
                    MessageBoxButtons.OKCancel);
                
                if (result == DialogResult.OK)
                {
                    // needCleanUp true hands tree cleanup to ExtractAppMetaDataWorkItem, so the
                    // tree isn't cleared here.
                    ExportMitaTree(true);
                }
                else
                {
                    foreach (MitaTreeNode rootNode in mitaTreeView.Nodes)
                    {
                        // Each root is reported with false before the collection is cleared.
                        mitaTreeView.RootNodesChanged(rootNode, false);                                        
                    }
                    mitaTreeView.Nodes.Clear();
                }
            }
        }

        /// <summary>
        /// The method about the exporting the tree of the form
        /// </summary>
        /// <param name="needCleanUp">Stop spying</param>
        private void ExportMitaTree(bool needCleanUp)
        {
            // The designer sets ProcessName to null, so this rejects a tree with no process name
            // assigned.
            if (mitaTreeView == null || mitaTreeView.ProcessName == null)
            {
                MessageBox.Show(SR.Get("NoneTargetWindowErrorText"), 
                    SR.Get("GeneralErrorDialogTitle"), 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Stop);
            }
            else
            {
                // Cleared so the Error List shows only errors from this export.
                richTextBoxErrorList.Clear();
                // Export runs on the shared queue and this method returns at once.
                workQueue.Enqueue(
                        new ExtractAppMetaDataWorkItem(workQueue, mitaTreeView, needCleanUp)
                        );
            }
        }

        #region Event handler for mitaTreeView EventHandler
        /// <summary>
        /// The method about MetaDataExtractorError event of the mitaTreeView
        /// </summary>
        private void mitaTreeView_MetaDataExtractorError(
            object sender, PopulationWorkItemEventArgs e)
        {
            // Invoke blocks the raising thread until the UI thread has appended the error;
            // e.PopWorkItem is the text shown.
            this.Invoke(
                new ThreadStart(delegate() { OuputError(e.PopWorkItem); }));
        }
        /// <summary>
        /// The method about AfterPopulationWorkItemChanged event of the mitaTreeView
        /// </summary>
        private void mitaTreeView_AfterPopulationWorkItemChanged(
            object sender, PopulationWorkItemEventArgs e)
        {
            // Before, during and after population events all go to the Output tab and status bar
            // in the same way.
            this.Invoke(
                new ThreadStart(delegate() { OuputInformation(e.PopWorkItem); }));
        }

        /// <summary>
        /// The method about PopulationWorkItemChanged event of the mitaTreeView
        /// </summary>
        private void mitaTreeView_PopulationWorkItemChanged(
            object sender, PopulationWorkItemEventArgs e)
        {
            this.Invoke(
                new ThreadStart(delegate() { OuputInformation(e.PopWorkItem); }));
        }

        /// <summary>
        /// The method about BeforePopulationWorkItemChanged event of the mitaTreeView
        /// </summary>
        private void mitaTreeView_BeforePopulationWorkItemChanged(
            object sender, PopulationWorkItemEventArgs e)
        {
            this.Invoke(
                new ThreadStart(delegate() { OuputInformation(e.PopWorkItem); }));
        }
        #endregion Event handler for mitaTreeView EventHandler

        #region MitaSpyForm EventHandler
        /// <summary>
        /// The method about FormClosing event of the MitaSpyForm
        /// </summary>
        private void MitaSpyForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the highlight choice is saved here; placement was saved as it changed by the
            // size and location handlers.
            Settings.Instance.HighlightEnabled = enableHighlightingMenuItem.Checked;
            Settings.Instance.SaveSettings();
            if (RealTimeExtractionEnabled)
            {
                // Calling the toggle while it is on turns it off, removing the structure-changed
                // handlers from the root elements; its arguments are not read.
                enableRealTimeExtractionMenuItem_Click(this, null);
            }
        }

        /// <summary>
        /// The method about SizeChanged event of the MitaSpyForm
        /// </summary>
        private void MitaSpyForm_SizeChanged(object sender, EventArgs e)
        {
            // Spy mode moves the form to the screen's bottom edge, and this return keeps that
            // position out of Settings.
            if (m_inSpyMode)
            {
                return;
            }
            else
            {
                // Normal state saves full placement; maximized saves only the state so the earlier
                // normal bounds stay; minimized saves nothing.
                if (this.WindowState == FormWindowState.Normal)
                {
                    Settings.Instance.WindowLocation = Location;
                    Settings.Instance.WindowSize = Size;
                    Settings.Instance.WindowState = WindowState;
                }
                else if (this.WindowState == FormWindowState.Maximized)
                {
                    Settings.Instance.WindowState = WindowState;
                }
            }
        }

        /// <summary>
        /// The method about LocationChanged event of the MitaSpyForm
        /// </summary>
        private void MitaSpyForm_LocationChanged(object sender, EventArgs e)
        {
            // Same rule as the size handler: location is stored only outside spy mode and only in
            // Normal state.
            if (!m_inSpyMode)
            {
                if (this.WindowState == FormWindowState.Normal)
                {
                    Settings.Instance.WindowLocation = Location;
                }
            }
        }

        /// <summary>
        /// The method about the Closed event of the MitaSpyForm
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The queue is static and shared. After the form closes, WorkQueue returns null until
            // the next MitaSpyForm's Init makes a new one.
            workQueue.Dispose();
            workQueue = null;
            base.OnClosed(e);
        }
        #endregion MitaSpyForm EventHandler

        #region StatusStrip Items EventHandler
        /// <summary>
        /// The method about exit menu item's click event of MitaSpyForm
        /// </summary>
        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            // Close ends this form, and Application.Exit ends the message loops of all remaining
            // forms.
            this.Close();
            Application.Exit();
        }

        /// <summary>
        /// The method about export menu item's click event of MitaSpyForm
        /// </summary>
        private void exportMenuItem_Click(object sender, EventArgs e)
        {
            // needCleanUp false: the tree stays loaded after the export.
            ExportMitaTree(false);
        }

        /// <summary>
        /// The method about mouse down event of intelligence button
        /// </summary>
        private void intelligencePictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            // The cursor stays set while the button is held, because the picture box captures the
            // mouse and receives the moves.
            Cursor.Current = this.draggingCursor;
            m_inSpyMode = true;
            // Leave the maximized state first so the Location change below takes effect.
            if (WindowState == FormWindowState.Maximized)
            {
                WindowState = FormWindowState.Normal;
            }
            // Moves the form's top-left corner to the primary screen's bottom-left corner, pushing
            // it out of view; on a 1920x1080 screen it goes to (0, 1080).
            Location = new Point(Screen.PrimaryScreen.Bounds.Left,
                                Screen.PrimaryScreen.Bounds.Bottom);
        }

        /// <summary>
        /// The method about mouse up event of intelligence button
        /// </summary>
        private void intelligencePictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            // Screen coordinates of the cursor at release.
            POINT point;
            point.x = MousePosition.X;
            point.y = MousePosition.Y;
            // WindowFromPoint returns 0 when there is no window at the point.
            int hWnd = Win32API.WindowFromPoint(point);
            intelligencePictureBox.Image = dragBitmap;
            highLightForm.Visible = false;
            // The frame took the focus when shown (Mono activates it); the tree gets it back.
            mitaTreeView.Focus();
            // Cleared before placement is restored, so the location handler stores values equal to
            // those already in Settings.
            m_inSpyMode = false;
            
            Location =
                Settings.Instance.WindowLocation;
            WindowState =
                Settings.Instance.WindowState;
            
            // A zero handle means nothing was picked: the form is already restored and the tree is
            // unchanged.
            if (hWnd != 0)
            {                
                //get the root
                hWnd = Win32API.GetAncestor(hWnd, Win32API.GA_ROOT);

                // Get data from the window being spied.
                StringBuilder title = new StringBuilder(256);
                // 256-character buffers; GetWindowText and GetClassName truncate longer text to
                // fit the capacity passed.
                StringBuilder className = new StringBuilder(256);
                Win32API.GetWindowText(hWnd, title, title.Capacity); // Get the title of the window being spied.
                Win32API.GetClassName(hWnd,
                    className, className.Capacity);

                // Refresh this data in the Tree view.
                TargetWindow target = 
                    new TargetWindow(hWnd, className.ToString(), title.ToString());

                bool warning = false;
                // GetControlID can set warning through its ref argument.
                string controlid = target.GetControlID(hWnd, ref warning);

                extendStatusBarItem.Text = "Windows Process ID:" + target.processID;

                // A process id of 0 or less leaves the tree untouched.
                if (target.processID > 0)
                {
                    // When the same process is already loaded, this returns without prompting or
                    // reloading.
                    if (mitaTreeView.ProcessID.Equals(target.processID))
                    {
                        return;
                    }
                    // Asks whether to export or discard the old tree before the new process is
                    // loaded.
                    ClearFormerProcess();
                    mitaTreeView.InitializeProcess(target.processID);
                }
            }
        }

        /// <summary>
        /// The method about mouse move event of intelligence button
        /// </summary>
        private void intelligencePictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless the drag started on the picture box.
            if (!m_inSpyMode)
            {
                return;
            }

            // Identify the window on which the cursor resides and
            // broadcast this ownership to relevant event handlers.
            //
            POINT point;
            point.x = MousePosition.X;
            point.y = MousePosition.Y;
            // The int handle is wrapped in IntPtr; the API calls below take it back as int.
            IntPtr hWnd = new IntPtr( Win32API.WindowFromPoint( point ) );

            if (hWnd.ToInt32() != 0)
            {                
                //get the root
                hWnd = new IntPtr(Win32API.GetAncestor(hWnd.ToInt32(), Win32API.GA_ROOT));
                RECT rt;
                Win32API.GetWindowRect(hWnd.ToInt32(), out rt);
                // RECT edges become a size: left 100 and right 500 give width 400.
                Rectangle rect = 
                    new Rectangle(rt.left, rt.top, rt.right - rt.left, rt.bottom - rt.top);   
                // Skips redrawing when the frame already covers the same window, which avoids
                // flicker on every mouse move.
                if(highLightForm.Visible && rect == highLightForm.Bounds)
                    return;

                // Hidden while it is moved and resized, then shown again at the new bounds.
                highLightForm.Visible = false;
                highLightForm.Location = new Point(rt.left, rt.top);
                highLightForm.Size = new Size(rt.right-rt.left, rt.bottom-rt.top);
                Panel insidePanel = (Panel)(highLightForm.Controls[0]);
                insidePanel.Location = new Point(3, 3);
                // Inset by 3 pixels on each side: a 400x300 window gives a panel at (3,3) sized
                // 394x294, leaving a 3-pixel red border.
                insidePanel.Size = new Size(highLightForm.Width - 6, highLightForm.Height - 6);
                highLightForm.Visible = true;
            }
        }
        #endregion StatusStrip Items EventHandler


        #region toolBar1 EventHandler
        /// <summary>
        /// The method about import file
        /// </summary>
        private void importMenuItem_Click(object sender, EventArgs e)
        {
            // Imported metadata is applied to the current nodes, so an empty tree is refused.
            if (mitaTreeView.Nodes.Count == 0)
            {
                MessageBox.Show(SR.Get("NoneTargetWindowErrorText"), 
                    SR.Get("GeneralErrorDialogTitle"), 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Stop);
                return;
            }
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Filter = MitaSpyConstants.MetaFileExtensionFilter;
            openDlg.DefaultExt = MitaSpyConstants.MetaFileExtension;

            if (openDlg.ShowDialog(this) == DialogResult.OK)
            {
                // Real-time extraction is switched off before applying metadata; the toggle
                // removes the structure-changed handlers.
                if (RealTimeExtractionEnabled)
                {
                    enableRealTimeExtractionMenuItem_Click(sender, e);
                }
                mitaTreeView.InitializeMetaDataAndApplyMetaData(openDlg.FileName);
            }
        }

        /// <summary>
        /// The method about toolbar's item clicked event handler
        /// </summary>
        private void toolBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem currentItem = e.ClickedItem;
            // Dispatch is by position in the toolbar. The separators at indices 2, 5 and 10 fall
            // to default, and reordering the items in InitializeComponent changes this mapping.
            switch (toolBar.Items.IndexOf(currentItem))
            {
                case 0:
                    // click import item
                    importMenuItem.PerformClick();
                    break;
                case 1:
                    // click export item
                    exportMenuItem.PerformClick();
                    break;
                case 3:
                    // expand tree to bottom
                    // click expand to bottom item
                    mitaTreeView.PopulateAndExpandSelectedNode();
                    break;
                case 4:
                    // click friendly name item
                    mitaTreeView.SetFriendlyName();
                    break;
                case 6:
                    // click choose tree item
                    chooseTreeMenuItem.PerformClick();
                    break;
                case 7:
                    // click highlight item
                    enableHighlightingMenuItem.PerformClick();
                    break;
                case 8:
                    // click real time item
                    enableRealTimeExtractionMenuItem.PerformClick();
                    break;
                case 9:
                    // click identify item
                    identifyUIObjMenuItem.PerformClick();
                    break;
                default:
                    break;
            }

        }
        #endregion tooBar1 EventHandler

        #region MenuStrip Items EventHandler
        /// <summary>
        /// Displays the TreeChooserDialog which provides the user the ability to select from
        /// the list of available providers.
        /// </summary>
        private void chooseTreeMenuItem_Click(object sender, EventArgs e)
        {
            // TreeChooser is a shared instance whose TreeCondition Init also reads at startup.
            TreeChooser dialog = TreeChooser.Instance;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                currentTreeStatusPanel.Text = dialog.TreeCondition.ToString();
                // The tree is rebuilt with the chosen condition ANDed with the self-exclusion;
                // Cancel leaves the tree and status text as they were.
                mitaTreeView.Initialize(dialog.TreeCondition.AndWith(extraCondition));
            }
        }

        /// <summary>
        /// the method about the highlighting function
        /// </summary>
        private void enableHighlightingMenuItem_Click(object sender, EventArgs e)
        {
            // Flips the state and applies it to the menu, the toolbar and Settings.
            bool bCheck = !enableHighlightingMenuItem.Checked;
            enableHighlightingMenuItem.Checked = bCheck;
            highLightingToolBarItem.Checked = bCheck;
            Settings.Instance.HighlightEnabled = bCheck;
            if (bCheck == false)
            {
                // Turning highlighting off hides the shared Highlighter at once.
                HighlightWorkItem.Highlighter.Hide();
            }
            else
            {
                MitaTreeNode node = mitaTreeView.SelectedNode as MitaTreeNode;
                if(node != null && node.UIObject != null)
                {
                    // Turning it on reshows the highlight for the selected node, colored to flag a
                    // missing AutomationId.
                    HighlightWorkItem.Highlighter.BackColor =
                        string.IsNullOrEmpty(node.UIObject.AutomationId)?
                            MitaSpyConstants.NoAutomationIdErrorColor:
                            MitaSpyConstants.HighLighterDefaultColor;
                    HighlightWorkItem.Highlighter.Show();
                }
            }
        }

        /// <summary>
        /// the method about the identify  UI Object function
        /// </summary>
        private void identifyUIObjMenuItem_Click(object sender, EventArgs e)
        {
            // The work item is queued only when the option is switched on; switching it off only
            // updates the flags.
            bool bCheck = !identifyUIObjMenuItem.Checked;
            identifyUIObjMenuItem.Checked = bCheck;
            identifyToolBarItem.Checked = bCheck;
            Settings.Instance.IdentifyUIObj = bCheck;
            if (bCheck == true)
            {
                workQueue.Enqueue(new IdentifyWorkItem(workQueue, mitaTreeView));
            }
        }

        /// <summary>
        /// Set/Cancel real time extraction
        /// </summary>
        private void enableRealTimeExtractionMenuItem_Click(object sender, EventArgs e)
        {
            // When switched on, subscribes to structure changes on all descendants of each root
            // node whose element still exists; when switched off, unsubscribes the same way.
            bool bCheck = !enableRealTimeExtractionMenuItem.Checked;
            enableRealTimeExtractionMenuItem.Checked = bCheck;
            realTimeToolBarItem.Checked = bCheck;
            if (bCheck == true)
            {
                foreach (MitaTreeNode node in mitaTreeView.Nodes)
                {
                    if( node.IsExist)
                        System.Windows.Automation.Automation.AddStructureChangedEventHandler(node.UIObject.AutomationElement,
                                            System.Windows.Automation.TreeScope.Descendants,
                                            new System.Windows.Automation.StructureChangedEventHandler(mitaTreeView.OnStructureChangedEventHandler));
                }
            }
            else
            {
                // A new delegate for the same method and target compares equal to the one added,
                // so removal matches the earlier subscription.
                foreach (MitaTreeNode node in mitaTreeView.Nodes)
                {
                    if( node.IsExist)
                        System.Windows.Automation.Automation.RemoveStructureChangedEventHandler(node.UIObject.AutomationElement,
                                            new System.Windows.Automation.StructureChangedEventHandler(mitaTreeView.OnStructureChangedEventHandler));
                }
            }
        }

        /// <summary>
        /// the method about the event handler of view help request
        /// </summary>
        private void viewHelpMenuItem_Click(object sender, EventArgs e)
        {
            // The help file is named without a path.
            Help.ShowHelp(this, "MitaSpyPP.chm");
        }

        /// <summary>
        /// Creates and displays the about dialog.
        /// </summary>
        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            
            // Shows the shared About dialog modally.
            About.Instance.ShowDialog();
        }

        #endregion MenuStrip Items EventHandler

        #region MitaTreeView Event Handler
        /// <summary>
        /// When the user selects an Element in the tree, every properties of the Element 
        /// is then be displayed in a table format.
        /// </summary>
        private void elementTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Nodes that are not MitaTreeNode are ignored; the property view is refilled from the
            // node's UIObject.
            MitaTreeNode node = e.Node as MitaTreeNode;
            if (node != null)
            {
                mitaPropertyView.Update(node.UIObject);
            }
        }

        /// <summary>
        /// The method about the event handler of capture hot key
        /// Finds the UIObject from where the cursor is
        /// </summary>
        private void captureKey_Invoke(object sender, EventArgs e)
        {
            // Cursor.Position is in screen coordinates; the object found there is then located in
            // the tree.
            Find(UIObject.FromPoint(Cursor.Position));
        }

        /// <summary>
        /// The method about the event handler of mouse down event for drag
        /// </summary>
        private void mitaTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only MitaTreeNode items can be dragged.
            MitaTreeNode mitaNode = e.Item as MitaTreeNode;
            if(mitaNode == null)
            {
                return;
            }
            mitaTreeView.SelectedNode = mitaNode;
            // Only a left-button drag of a node without a UIObject gets the Move effect; every
            // other drag runs with effect None.
            if(e.Button != System.Windows.Forms.MouseButtons.Left || mitaNode.UIObject != null)
            {
                mitaTreeView.DoDragDrop(e.Item, DragDropEffects.None);
            }
            else
            {
                mitaTreeView.DoDragDrop(e.Item, DragDropEffects.Move);

            }
        }

        /// <summary>
        /// The method about the event handler of drag enter
        /// </summary>
        private void mitaTreeView_DragEnter(object sender, DragEventArgs e)
        {
            // Accepts whatever effect the source allowed, Move or None.
            e.Effect = e.AllowedEffect;
        }

        /// <summary>
        /// The method about the event handler of drag over event
        /// </summary>
        private void mitaTreeView_DragOver(object sender, DragEventArgs e)
        {
            // e.X and e.Y are screen coordinates, so they are converted to tree-client coordinates
            // first.
            Point point =
                mitaTreeView.PointToClient(new Point(e.X, e.Y));
            MitaTreeNode dropNode = mitaTreeView.GetNodeAt(point) as MitaTreeNode;
            if (dropNode != null)
            {
                // Only nodes that have a UIObject, the valid drop targets, are selected while
                // hovering.
                if (dropNode.UIObject != null)
                {
                    mitaTreeView.SelectedNode = dropNode;
                }
            }
            else
            {
                return;
            }
            // Within 30 pixels of the top or bottom edge the neighbouring node is scrolled into
            // view; with Bottom at 185, a Y of 160 or more reveals the next node.
            const int scrollOffset = 30;
            if (point.Y <= mitaTreeView.Top + scrollOffset)
            {
                if (dropNode.PrevVisibleNode != null)
                    dropNode.PrevVisibleNode.EnsureVisible();
            }
            else if (point.Y >= mitaTreeView.Bottom - scrollOffset)
            {
                if (dropNode.NextVisibleNode != null)
                    dropNode.NextVisibleNode.EnsureVisible();
            }
        }

        /// <summary>
        /// The method about the event handler of drop
        /// </summary>
        private void mitaTreeView_DragDrop(object sender, DragEventArgs e)
        
        {
            // The dragged node is read back by type from the drag data.
            MitaTreeNode dragNode = e.Data.GetData(typeof(MitaTreeNode)) as MitaTreeNode;
            if(dragNode == null)
            {
                return;
            }
            Point point =
                mitaTreeView.PointToClient(new Point(e.X, e.Y));
            MitaTreeNode dropNode = mitaTreeView.GetNodeAt(point) as MitaTreeNode;
            // Dropping on empty space or on a node without a UIObject restores the dragged node as
            // the selection and does nothing else.
            if(dropNode == null || dropNode.UIObject == null)
            {
                mitaTreeView.SelectedNode = dragNode;
                return;
            }
            // The merge runs as a work item on the tree's WorkQueue, so the drop handler returns
            // at once.
            mitaTreeView.WorkQueue.Enqueue(
                    new MergeTwoNodesWorkItem(mitaTreeView.WorkQueue, mitaTreeView,
                                    dragNode, dropNode));
        }

        #endregion MitaTreeView Event Handler
    }
}
