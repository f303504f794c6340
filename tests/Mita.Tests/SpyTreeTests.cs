using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;
using Xunit;

namespace Mita.Tests
{
    [Collection("Spy")]
    public class SpyTreeTests
    {
        // APP: a window of nested controls and a second window; OTHER: one window; PID: the spy itself.
        private const string Desktop =
            "200 0 APP Main WindowsForms10.Window.8.app.0.1 100 100 400 300 - Main window\n" +
            "201 200 APP panel WindowsForms10.Window.8.app.0.2 110 130 390 290 - Panel\n" +
            "202 201 APP okButton WindowsForms10.BUTTON.app.0.3 120 140 200 170 - OK\n" +
            "203 201 APP 0 Edit 120 180 300 200 - some text\n" +
            "210 0 APP 0 Notepad 420 100 600 200 - Second window\n" +
            "300 0 OTHER 0 Calc 420 250 600 400 - Other process\n" +
            "301 300 OTHER 0 Edit 430 260 590 280 - 0\n" +
            "400 0 PID 0 Spy 10 10 50 50 - the spy's own window\n";

        internal static void Drop(SpyHost host, Point point)
        {
            PictureBox finder = host.Field<PictureBox>("intelligencePictureBox");
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
            host.Ui(delegate
            {
                Cursor.Position = point;
                SpyHost.Call(finder, "OnMouseDown", e);
                SpyHost.Call(finder, "OnMouseMove", e);
            });
            Assert.Equal(new Rectangle(100, 100, 300, 200), host.Ui(() => host.Field<Form>("highLightForm").Bounds));
            host.Ui(() => SpyHost.Call(finder, "OnMouseUp", e));
            host.WaitIdle();
        }

        /// <summary>A click on a toolbar button, as its strip reports it (the overflow's, once it is there).</summary>
        internal static void ClickToolBar(SpyHost host, string button)
        {
            ToolStripItem item = host.Field<ToolStripItem>(button);
            host.Ui(() => SpyHost.Call(item.GetCurrentParent(), "OnItemClicked", new ToolStripItemClickedEventArgs(item)));
        }

        /// <summary>Waits for an open form of that title and clicks its button of that text.</summary>
        private static void Answer(SpyHost host, string title, string button)
        {
            Assert.True(host.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == title)));
            host.Ui(() => Application.OpenForms.Cast<Form>().First(f => f.Text == title).Controls.OfType<Button>().First(b => b.Text == button).PerformClick());
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>
        /// Dropping the finder on a control of a window: the red frame follows the top-level
        /// window, the process's top-level windows become the roots, the status bar shows the pid.
        /// </summary>
        [Fact]
        public void FinderDropLoadsTheProcessWindowsAsRoots()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                Drop(host, new Point(150, 150));

                Assert.Equal(new string[] { "ControlTypeWindow_WindowsForms10Window8app01_Main", "ControlTypeWindow_Notepad_" }, host.Ui(() => Texts(tree.Nodes)));
                Assert.True(host.Ui(() => ((MitaTreeNode)tree.Nodes[0]).IsRoot));
                Assert.Equal(host.App.Id, tree.ProcessID);
                Assert.Equal("Windows Process ID:" + host.App.Id, host.Ui(() => host.Field<ToolStripStatusLabel>("extendStatusBarItem").Text));
                Assert.True(host.Ui(() => tree.Focused));

                // A drop on another process first offers to export the old tree (Cancel: dropped).
                PictureBox finder = host.Field<PictureBox>("intelligencePictureBox");
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                host.Ui(() => Cursor.Position = new Point(500, 300));
                host.Form.BeginInvoke(new MethodInvoker(() => SpyHost.Call(finder, "OnMouseUp", e)));
                Answer(host, "Export Dialog", "Cancel");
                host.WaitIdle();
                Assert.Equal(new string[] { "ControlTypeWindow_Calc_" }, host.Ui(() => Texts(tree.Nodes)));

                // A drop on a window whose process has ended shows OpenProcess's error, and the spy goes
                // on (Application.Exit there would leave it unable to close).
                Process ended = Process.Start("true");
                ended.WaitForExit();
                host.WriteDesktop(Desktop + "500 0 " + ended.Id + " Gone WindowsForms10.Window.8.app.0.4 20 400 60 440 - Ended\n");
                host.Ui(() => Cursor.Position = new Point(30, 420));
                host.Form.BeginInvoke(new MethodInvoker(() => SpyHost.Call(finder, "OnMouseUp", e)));
                Answer(host, "Dialog Class Maker - Error", "OK");
                Answer(host, "Export Dialog", "Cancel");
                host.WaitIdle();
            }
        }

        /// <summary>
        /// Selecting populates one level (shown in the Output tab), Expand All loads and expands
        /// the subtree, and Refresh merges a changed desktop: kept nodes stay, gone ones go, new
        /// ones come; an element without AutomationId is coloured as an error.
        /// </summary>
        [Fact]
        public void SelectExpandAllAndRefreshPopulateAndMergeTheTree()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                Drop(host, new Point(150, 150));
                MitaTreeNode main = host.Ui(() => (MitaTreeNode)tree.Nodes[0]);

                host.Ui(() => tree.SelectedNode = main);
                host.WaitIdle();
                Assert.Equal(1, host.Ui(() => main.Nodes.Count));
                Assert.Contains("depth = 1", host.Ui(() => host.Field<RichTextBox>("richTextBoxOutput").Text));

                ClickToolBar(host, "toolStripButton1");
                host.WaitIdle();
                MitaTreeNode panel = host.Ui(() => (MitaTreeNode)main.Nodes[0]);
                MitaTreeNode ok = host.Ui(() => (MitaTreeNode)panel.Nodes[0]);
                Assert.True(host.Ui(() => main.IsExpanded && panel.IsExpanded));
                Assert.Equal(MitaTreeNodeState.VeryClean, panel.NodeState);
                Assert.Equal(Color.Red, host.Ui(() => panel.Nodes[1].ForeColor));

                host.WriteDesktop(Desktop.Replace("203 201 APP 0 Edit 120 180 300 200 - some text", "204 201 APP check WindowsForms10.BUTTON.app.0.3 120 210 300 230 - Check"));
                host.Ui(() => tree.SelectedNode = panel);
                host.Ui(() => tree.ContextMenu.MenuItems[2].PerformClick());
                host.WaitIdle();
                Assert.Same(ok, host.Ui(() => panel.Nodes[0]));
                Assert.Equal(new string[] { ok.Text, "ControlTypeButton_WindowsForms10BUTTONapp03_check" }, host.Ui(() => Texts(panel.Nodes)));
            }
        }

        /// <summary>
        /// Selecting a node lists its properties (name, value, type); Copy puts the selected rows
        /// on the clipboard; once the element is gone its rows fail and Details shows why.
        /// </summary>
        [Fact]
        public void PropertyListShowsCopiesAndDetailsFailedProperties()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaPropertyView view = host.Field<MitaPropertyView>("mitaPropertyView");
                Drop(host, new Point(150, 150));
                host.Ui(() => tree.SelectedNode = tree.Nodes[0]);
                host.WaitIdle();

                ListViewItem name = host.Ui(() => view.Items.Cast<ListViewItem>().First(i => i.Text == "Name"));
                Assert.Equal("Name Main window System.String ", name.ToString());
                host.Ui(delegate
                {
                    name.Selected = true;
                    SpyHost.Call(view, "Copy_Click", null, EventArgs.Empty);
                });
                Assert.Equal("Name Main window System.String \r\n", host.Ui(() => Clipboard.GetText()));

                host.WriteDesktop(Desktop.Replace("200 0 APP Main", "# gone"));
                host.Ui(() => view.Update(tree.SelectedUIObject));
                host.WaitIdle();
                host.Ui(() => view.Items.Cast<ListViewItem>().First(i => i.Text == "Name").Selected = true);
                string detail = null;
                Dialog(host, () => SpyHost.Call(view, "Details_Click", null, EventArgs.Empty), DetailsWindow.Instance, delegate
                {
                    detail = DetailsWindow.Instance.DetailText;
                    DetailsWindow.Instance.AcceptButton.PerformClick();
                });
                Assert.Contains("InvalidOperationException", detail);
            }
        }

        /// <summary>Loads APP's windows, selects the main window and waits.</summary>
        private static MitaTreeView LoadAndSelect(SpyHost host)
        {
            MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
            Drop(host, new Point(150, 150));
            host.Ui(() => tree.SelectedNode = tree.Nodes[0]);
            host.WaitIdle();
            return tree;
        }

        /// <summary>Opens a dialog as its menu does and answers it on the UI thread once shown.</summary>
        private static void Dialog(SpyHost host, Action open, Form dialog, Action answer)
        {
            host.Form.BeginInvoke(open);
            Assert.True(host.WaitFor(() => dialog.Visible));
            host.Ui(answer);
            Assert.True(host.WaitFor(() => !dialog.Visible));
            host.WaitIdle();
        }

        private static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Choose Tree: the content view shows in the status bar and, refreshed, leaves the pane
        /// out of the tree so its children come up a level. An invalid custom query is refused
        /// with the dialog left open; a valid one takes no elements of other windows.
        /// </summary>
        [Fact]
        public void ChooseTreeChangesTheConditionAndTheTree()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = LoadAndSelect(host);
                TreeChooser chooser = TreeChooser.Instance;
                Dialog(host, () => host.Field<ToolStripMenuItem>("chooseTreeMenuItem").PerformClick(), chooser, delegate
                {
                    Get<RadioButton>(chooser, "contentButton").Checked = true;
                    chooser.AcceptButton.PerformClick();
                });
                Assert.Equal(chooser.TreeCondition.ToString(), host.Ui(() => host.Field<ToolStripStatusLabel>("currentTreeStatusPanel").Text));
                Assert.Contains("IsContentElement", chooser.TreeCondition.ToString());

                host.Ui(() => tree.ContextMenu.MenuItems[2].PerformClick());
                host.WaitIdle();
                Assert.Equal(new string[] { "ControlTypeButton_WindowsForms10BUTTONapp03_okButton", "ControlTypeEdit_Edit_" }, host.Ui(() => Texts(tree.Nodes[0].Nodes)));

                host.Form.BeginInvoke(new MethodInvoker(() => host.Field<ToolStripMenuItem>("chooseTreeMenuItem").PerformClick()));
                Assert.True(host.WaitFor(() => chooser.Visible));
                host.Ui(() => Get<RadioButton>(chooser, "customButton").Checked = true);
                host.Ui(() => Get<TextBox>(chooser, "customText").Text = "@ControlType = ");
                host.Form.BeginInvoke(new MethodInvoker(chooser.AcceptButton.PerformClick));
                Answer(host, "&Edit Search Condition... ", "OK");
                host.WaitIdle();
                Assert.True(host.Ui(() => chooser.Visible));
                host.Ui(() => Get<TextBox>(chooser, "customText").Text = "@ControlType = Edit");
                host.Ui(() => chooser.AcceptButton.PerformClick());
                Assert.True(host.WaitFor(() => !chooser.Visible));
                host.Ui(() => tree.ContextMenu.MenuItems[2].PerformClick());
                host.WaitIdle();
                Assert.Equal(new string[] { "ControlTypeEdit_Edit_" }, host.Ui(() => Texts(tree.Nodes[0].Nodes)));
                Dialog(host, () => host.Field<ToolStripMenuItem>("chooseTreeMenuItem").PerformClick(), chooser, delegate
                {
                    Get<RadioButton>(chooser, "controlButton").Checked = true;
                    chooser.AcceptButton.PerformClick();
                });
            }
        }

        /// <summary>
        /// Find...: a valid query colours the matching loaded nodes; an invalid one is refused
        /// with the dialog left open.
        /// </summary>
        [Fact]
        public void FindColoursMatchingNodesAndRefusesAnInvalidQuery()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = LoadAndSelect(host);
                ClickToolBar(host, "toolStripButton1");
                host.WaitIdle();
                ConditionForm find = ConditionForm.Instance;
                ComboBox query = Get<ComboBox>(find, "comboBox");
                Dialog(host, () => tree.ContextMenu.MenuItems[6].PerformClick(), find, delegate
                {
                    query.Text = "@AutomationId = 'okButton'";
                    find.AcceptButton.PerformClick();
                });
                MitaTreeNode panel = host.Ui(() => (MitaTreeNode)tree.Nodes[0].Nodes[0]);
                Assert.Equal(new Color[] { Color.White, Settings.Instance.IndicationColor, Color.White }, host.Ui(() => new Color[] { panel.BackColor, panel.Nodes[0].BackColor, panel.Nodes[1].BackColor }));

                host.Form.BeginInvoke(new MethodInvoker(() => tree.ContextMenu.MenuItems[6].PerformClick()));
                Assert.True(host.WaitFor(() => find.Visible));
                host.Ui(() => query.Text = "@AutomationId = ");
                host.Form.BeginInvoke(new MethodInvoker(find.AcceptButton.PerformClick));
                Answer(host, "&Edit Search Condition... ", "OK");
                host.WaitIdle();
                Assert.True(host.Ui(() => find.Visible && find.QueryString == "@AutomationId = 'okButton'"));
                host.Ui(() => find.CancelButton.PerformClick());
                Assert.True(host.WaitFor(() => !find.Visible));
            }
        }

        /// <summary>
        /// With highlighting on the selected element is framed where it is; switching it off
        /// hides the frame.
        /// </summary>
        [Fact]
        public void HighlightingFramesTheSelectedElement()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = LoadAndSelect(host);
                // The highlighter form is the frame's top edge, just outside the element at 100,100 300x200.
                Assert.True(host.Ui(() => HighlightWorkItem.Highlighter.Visible && HighlightWorkItem.Highlighter.Bounds == new Rectangle(97, 97, 306, 3)));
                Assert.True(host.Ui(() => tree.Focused));
                host.Ui(() => host.Field<ToolStripMenuItem>("enableHighlightingMenuItem").PerformClick());
                Assert.False(host.Ui(() => HighlightWorkItem.Highlighter.Visible));
                Assert.False(Settings.Instance.HighlightEnabled);
                host.Ui(() => host.Field<ToolStripMenuItem>("enableHighlightingMenuItem").PerformClick());
            }
        }

        /// <summary>Identify Objects marks the nodes whose element has gone.</summary>
        [Fact]
        public void IdentifyMarksNodesWhoseElementIsGone()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = LoadAndSelect(host);
                ClickToolBar(host, "toolStripButton1");
                host.WaitIdle();
                host.WriteDesktop(Desktop.Replace("203 201 APP 0 Edit", "# gone"));
                host.Ui(() => host.Field<ToolStripMenuItem>("identifyUIObjMenuItem").PerformClick());
                host.WaitIdle();
                MitaTreeNode panel = host.Ui(() => (MitaTreeNode)tree.Nodes[0].Nodes[0]);
                Assert.Equal(new bool[] { true, true, false }, new bool[] { panel.IsExist, ((MitaTreeNode)panel.Nodes[0]).IsExist, ((MitaTreeNode)panel.Nodes[1]).IsExist });
                Assert.Equal(Color.Gray, host.Ui(() => panel.Nodes[1].ForeColor));
                host.Ui(() => host.Field<ToolStripMenuItem>("identifyUIObjMenuItem").PerformClick());
            }
        }

        /// <summary>
        /// The capture hotkey's WM_HOTKEY with the cursor over a control finds it in a tree not
        /// yet populated below the root: each level is repopulated once and the node selected.
        /// With an empty tree, or over no window, nothing is searched.
        /// </summary>
        [Fact]
        public void CaptureHotkeySelectsTheElementUnderTheCursor()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                ushort id = Get<ushort>(host.Field<Hotkey>("captureHotkey"), "id");
                Action<Point> capture = point => host.Ui(delegate
                {
                    Cursor.Position = point;
                    Message m = Message.Create(host.Form.Handle, 0x0312, (IntPtr)id, IntPtr.Zero);
                    SpyHost.Call(host.Form, "WndProc", m);
                });
                capture(new Point(150, 150));
                Drop(host, new Point(150, 150));
                capture(new Point(60, 400));
                host.WaitIdle();
                Assert.Null(host.Ui(() => tree.SelectedNode));
                capture(new Point(150, 150));
                host.WaitIdle();
                Assert.Equal("ControlTypeButton_WindowsForms10BUTTONapp03_okButton", host.Ui(() => tree.SelectedNode.Text));
            }
        }

        /// <summary>With Scroll Lock on, selecting a node does not populate it.</summary>
        [Fact]
        public void ScrollLockKeepsSelectionFromPopulating()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                Drop(host, new Point(150, 150));
                ((MitaTreeNode)tree.Nodes[0]).UIObject.SendKeys("{SCROLLLOCK}");
                try
                {
                    host.Ui(() => tree.SelectedNode = tree.Nodes[0]);
                    host.WaitIdle();
                    Assert.Equal(0, host.Ui(() => tree.Nodes[0].Nodes.Count));
                }
                finally
                {
                    ((MitaTreeNode)tree.Nodes[0]).UIObject.SendKeys("{SCROLLLOCK}");
                }
                host.Ui(() => tree.SelectedNode = tree.Nodes[1]);
                host.Ui(() => tree.SelectedNode = tree.Nodes[0]);
                host.WaitIdle();
                Assert.Equal(1, host.Ui(() => tree.Nodes[0].Nodes.Count));
            }
        }
    }
}
