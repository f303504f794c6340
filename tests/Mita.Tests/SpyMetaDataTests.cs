extern alias generator;

using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;
using Xunit;
using Generator = generator::MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator.WrapperClassGenerator;

namespace Mita.Tests
{
    [Collection("Spy")]
    public class SpyMetaDataTests
    {
        // APP: a window, a pane, a button with an AutomationId, a label and two buttons without one.
        private const string Desktop =
            "200 0 APP MainForm WindowsForms10.Window.8.app.0.1 100 100 500 400 - Main window\n" +
            "201 200 APP optionsPane WindowsForms10.Window.8.app.0.2 110 130 490 390 - Options\n" +
            "202 201 APP okButton WindowsForms10.BUTTON.app.0.3 120 140 200 170 - OK\n" +
            "203 201 APP 0 Static 120 210 300 230 - a label\n" +
            "204 201 APP 0 Button 120 240 200 260 - A\n" +
            "205 201 APP 0 Button 210 240 290 260 - B\n";

        private const int Fork = 8, SelectAll = 10, DeselectAll = 11;

        /// <summary>Loads the process's windows as the finder does and expands the first root fully.</summary>
        private static MitaTreeNode Load(SpyHost host, MitaTreeView tree)
        {
            host.Ui(() => tree.InitializeProcess(host.App.Id));
            host.WaitIdle();
            MitaTreeNode main = host.Ui(() => (MitaTreeNode)tree.Nodes[0]);
            host.Ui(() => tree.SelectedNode = main);
            SpyTreeTests.ClickToolBar(host, "toolStripButton1");
            host.WaitIdle();
            return main;
        }

        private static MitaTreeNode Child(SpyHost host, TreeNode node, int index)
        {
            return host.Ui(() => (MitaTreeNode)node.Nodes[index]);
        }

        private static void Menu(SpyHost host, MitaTreeView tree, MitaTreeNode node, int item)
        {
            host.Ui(delegate
            {
                tree.SelectedNode = node;
                tree.ContextMenu.MenuItems[item].PerformClick();
            });
            host.WaitIdle();
        }

        /// <summary>Runs an action that opens a modal dialog, without waiting for it.</summary>
        private static void Later(SpyHost host, Action action)
        {
            host.Form.BeginInvoke(new MethodInvoker(action));
        }

        /// <summary>Waits for an open dialog of the given type and acts on it on the UI thread.</summary>
        private static T Dialog<T>(SpyHost host, string type, Func<Form, T> act)
        {
            Form form = null;
            Assert.True(host.WaitFor(() => (form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == type && f.Visible)) != null), type);
            return host.Ui(() => act(form));
        }

        private static object Field(object target, Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Answers the message box with the button of that text and gives its message.</summary>
        private static string Answer(SpyHost host, string button)
        {
            return Dialog(host, "MessageBoxForm", delegate(Form box)
            {
                box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                return (string)Field(box, box.GetType(), "msgbox_text");
            });
        }

        /// <summary>Types a path into the open or save file dialog and accepts it.</summary>
        private static void ChooseFile(SpyHost host, string path)
        {
            Dialog(host, "DialogForm", delegate(Form form)
            {
                object dialog = Field(form, form.GetType(), "owner");
                ((ComboBox)Field(dialog, typeof(FileDialog), "fileNameComboBox")).Text = path;
                // Clicked later, so that a message box of the file dialog's own cannot block this thread.
                Later(host, ((Button)Field(dialog, typeof(FileDialog), "openSaveButton")).PerformClick);
                return 0;
            });
        }

        /// <summary>Export from the toolbar into a file, answering the message box that follows.</summary>
        private static string Export(SpyHost host, string path, string answer)
        {
            Later(host, () => SpyTreeTests.ClickToolBar(host, "exportXMLToolBarItem"));
            ChooseFile(host, path);
            string message = Answer(host, answer);
            host.WaitIdle();
            return message;
        }

        /// <summary>File > Import of the metadata text; the answer is for a process name mismatch.</summary>
        private static void Import(SpyHost host, string xml, string answer)
        {
            string path = Path.Combine(host.Dir, "import.xml");
            File.WriteAllText(path, xml);
            Later(host, () => host.Field<ToolStripMenuItem>("importMenuItem").PerformClick());
            ChooseFile(host, path);
            if (answer != null)
            {
                Answer(host, answer);
            }
            host.WaitIdle();
        }

        private static string Entry(string id, string identifier, string children, bool component = false)
        {
            return "<ControlMetaData ID=\"" + id + "\">" + (component ? "<Component>true</Component>" : "") +
                "<Identifier>" + identifier + "</Identifier><ChildControls>" + children + "</ChildControls></ControlMetaData>";
        }

        /// <summary>
        /// Rename... on the toolbar opens FriendlyNameForm with the node's identifiers; its OK
        /// gives the node the typed friendly name, which the node shows.
        /// </summary>
        [Fact]
        public void RenameSetsTheFriendlyNameTypedInTheDialog()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode ok = Child(host, Child(host, Load(host, tree), 0), 0);
                host.Ui(() => tree.SelectedNode = ok);

                Later(host, () => SpyTreeTests.ClickToolBar(host, "toolStripButton2"));
                Assert.Equal("okButton Button", Dialog(host, "FriendlyNameForm", delegate(Form form)
                {
                    ((TextBox)Field(form, form.GetType(), "textBoxFriendlyName")).Text = "OkButton";
                    ((Button)Field(form, form.GetType(), "okButton")).PerformClick();
                    return ((FriendlyNameForm)form).AutomationID + " " + ((FriendlyNameForm)form).ControlType;
                }));
                host.WaitIdle();

                Assert.Equal("OkButton", ok.FriendlyName);
                Assert.Equal("OkButton", host.Ui(() => ok.Text));
            }
        }

        /// <summary>
        /// A click on the state image and Space toggle a node's check; Select/Deselect all valid
        /// items set the whole loaded subtree.
        /// </summary>
        [Fact]
        public void StateImageClickSpaceAndSelectAllToggleChecks()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode main = Load(host, tree);
                MitaTreeNode pane = Child(host, main, 0);

                Rectangle label = host.Ui(() => pane.Bounds);
                host.Ui(() => SpyHost.Call(tree, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, label.X - 8, label.Y + label.Height / 2, 0)));
                Assert.Equal(1, host.Ui(() => pane.StateImageIndex));
                host.Ui(delegate
                {
                    tree.SelectedNode = pane;
                    SpyHost.Call(tree, "OnKeyDown", new KeyEventArgs(Keys.Space));
                });
                Assert.Equal(0, host.Ui(() => pane.StateImageIndex));

                Menu(host, tree, main, SelectAll);
                Assert.True(host.Ui(() => main.StateImageIndex == 1 && pane.Nodes.Cast<TreeNode>().All(n => n.StateImageIndex == 1)));
                Menu(host, tree, pane, DeselectAll);
                Assert.True(host.Ui(() => main.StateImageIndex == 1 && pane.StateImageIndex == 0 && pane.Nodes.Cast<TreeNode>().All(n => n.StateImageIndex == 0)));
            }
        }

        /// <summary>
        /// Fork puts a checked, forked copy in the node's place and moves the node with its subtree
        /// to the root level (Expand All above leaves the copy without children); Fork on the copy
        /// puts the node back.
        /// </summary>
        [Fact]
        public void ForkMovesTheNodeToTheRootsAndUnforkPutsItBack()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode main = Load(host, tree);
                MitaTreeNode pane = Child(host, main, 0);

                Menu(host, tree, pane, Fork);
                MitaTreeNode copy = Child(host, main, 0);
                Assert.True(copy.Forked);
                Assert.Equal(1, host.Ui(() => copy.StateImageIndex));
                Assert.Same(pane, host.Ui(() => tree.Nodes[tree.Nodes.Count - 1]));
                Assert.Equal(4, host.Ui(() => pane.Nodes.Count));
                host.Ui(() => tree.SelectedNode = main);
                SpyTreeTests.ClickToolBar(host, "toolStripButton1");
                host.WaitIdle();
                Assert.Equal(0, host.Ui(() => copy.Nodes.Count));

                Menu(host, tree, copy, Fork);
                Assert.Same(pane, Child(host, main, 0));
                Assert.Equal(new[] { 1, 1 }, host.Ui(() => new[] { main.Nodes.Count, tree.Nodes.Count }));
            }
        }

        /// <summary>A check that leaves no result.</summary>
        private sealed class NoResultCheck : MitaTreeNodeComplianceCheck
        {
            public NoResultCheck() : base(null) { }
            protected override bool? Check() { return null; }
            protected override void LogFailureResult() { }
        }

        /// <summary>
        /// The checks of a node with a valid id pass; a node without AutomationId and with an
        /// invalid metadata id fails both, and each failure is listed in the Error List tab.
        /// A check that leaves no result counts as unrun, also when it is removed after the run.
        /// </summary>
        [Fact]
        public void ComplianceChecksPassAValidNodeAndListTheFailuresOfAnInvalidOne()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode pane = Child(host, Load(host, tree), 0);
                MitaTreeNodeComplianceCheckList good = new MitaTreeNodeComplianceCheckList();
                MitaTreeNodeComplianceCheckList bad = new MitaTreeNodeComplianceCheckList();
                host.Ui(delegate
                {
                    MitaTreeNode label = (MitaTreeNode)pane.Nodes[1];
                    label.FriendlyName = "1 label";
                    good.Add(new MitaTreeNodeMetaDataIDCheck((MitaTreeNode)pane.Nodes[0]));
                    good.Add(new MitaTreeNodeAutomationIDCheck((MitaTreeNode)pane.Nodes[0]));
                    bad.Add(new MitaTreeNodeMetaDataIDCheck(label));
                    bad.Add(new MitaTreeNodeAutomationIDCheck(label));
                });
                NoResultCheck none = new NoResultCheck();
                good.Add(none);
                good.RunChecks();
                bad.RunChecks();
                Assert.Equal(new[] { 2, 0, 1 }, new[] { good.PassedCheckCount, good.FailedCheckCount, good.UnrunCheckCount });
                good.Remove(none);

                Assert.Equal(new[] { 2, 0, 0, 0, 2 }, new[] { good.PassedCheckCount, good.FailedCheckCount, good.UnrunCheckCount, bad.PassedCheckCount, bad.FailedCheckCount });
                string errors = host.Ui(() => host.Field<RichTextBox>("richTextBoxErrorList").Text);
                Assert.Contains("Meta Data Id is not valid!", errors);
                Assert.Contains("The automation ID is empty!", errors);
            }
        }

        /// <summary>
        /// Export writes the checked nodes as metadata named after the chosen file; with a failed
        /// check it lists the failure and asks first, and No writes nothing. Values are escaped,
        /// so import reads them back; a forked copy with neither friendly name nor AutomationId
        /// takes the children of no root (not those of the label's, the first root without one).
        /// </summary>
        [Fact]
        public void ExportWritesCheckedNodesAndAsksWhenACheckFails()
        {
            using (SpyHost host = new SpyHost(Desktop + "206 203 APP 0 Edit 125 212 150 228 - C\n"))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode main = Load(host, tree);
                MitaTreeNode pane = Child(host, main, 0);
                Menu(host, tree, main, SelectAll);

                string refused = Path.Combine(host.Dir, "Refused.xml");
                Assert.Contains("error occurred", Export(host, refused, "No"));
                Assert.False(File.Exists(refused));
                Assert.Contains("The automation ID is empty!", host.Ui(() => host.Field<RichTextBox>("richTextBoxErrorList").Text));

                Menu(host, tree, Child(host, pane, 1), DeselectAll);
                Menu(host, tree, Child(host, pane, 2), DeselectAll);
                Menu(host, tree, Child(host, pane, 3), DeselectAll);
                string path = Path.Combine(host.Dir, "App.xml");
                Assert.Equal("Export successfully", Export(host, path, "OK"));
                string xml = File.ReadAllText(path);
                Assert.Contains("<Name>App</Name>", xml);
                Assert.Contains("<ProcessName>sleep</ProcessName>", xml);
                Assert.Contains("<ControlMetaData ID=\"ControlTypeWindow_WindowsForms10Window8app01_MainForm\">" + Environment.NewLine + "        <Component>true</Component>", xml);
                Assert.Contains("<AutomationId>okButton</AutomationId>", xml);
                Assert.DoesNotContain("Static", xml);

                MitaTreeNode label = Child(host, pane, 1), a = Child(host, pane, 2);
                host.Ui(() => main.FriendlyName = "A&\"<'B'>");
                host.Ui(() => a.FriendlyName = "");
                Menu(host, tree, label, Fork);
                Menu(host, tree, a, Fork);
                Menu(host, tree, Child(host, label, 0), SelectAll);
                path = Path.Combine(host.Dir, "Escaped.xml");
                Later(host, () => SpyTreeTests.ClickToolBar(host, "exportXMLToolBarItem"));
                ChooseFile(host, path);
                Answer(host, "Yes");
                Assert.Equal("Export successfully", Answer(host, "OK"));
                host.WaitIdle();
                Assert.Equal(3, File.ReadAllText(path).Split(new[] { "ID=\"ControlTypeEdit_Edit_\"" }, StringSplitOptions.None).Length);
                host.Ui(() => main.FriendlyName = "Renamed");
                Import(host, File.ReadAllText(path), null);
                Assert.Equal("A&\"<'B'>", main.FriendlyName);
            }
        }

        /// <summary>
        /// Import (after the process name question) names and checks the nodes an entry matches
        /// uniquely, forks components (a placeholder's copy keeps its object info), and makes
        /// placeholders for entries matching no node or two (the two buttons without AutomationId);
        /// an entry may leave out ChildControls. A file that is not metadata then changes nothing,
        /// and its reader is closed.
        /// </summary>
        [Fact]
        public void ImportAppliesUniqueMatchesAndMakesPlaceholdersForTheRest()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode main = Load(host, tree);
                MitaTreeNode pane = Child(host, main, 0);
                string ok = Entry("Ok", "<AutomationId>okButton</AutomationId><ControlType>Button</ControlType>", "");
                string options = "<AutomationId>optionsPane</AutomationId><ControlType>Pane</ControlType>";
                Import(host, "<Application><Name>App</Name><ProcessName>other</ProcessName><ChildControls>" +
                    Entry("Main", "<AutomationId>MainForm</AutomationId><ControlType>Window</ControlType>", Entry("Options", options, ok, true) + Entry("Gone", "<AutomationId>gonePane</AutomationId><ControlType>Pane</ControlType>", "", true), true) +
                    Entry("Options", options, ok + Entry("Cancel", "<AutomationId>cancelButton</AutomationId><ControlType>Button</ControlType>", "")) +
                    "<ControlMetaData ID=\"Label\"><Identifier><ClassName>Static</ClassName><ControlType>Text</ControlType></Identifier></ControlMetaData>" +
                    Entry("Either", "<ClassName>Button</ClassName><ControlType>Button</ControlType>", "") +
                    "</ChildControls></Application>", "Yes");

                Assert.Equal("Main", main.FriendlyName);
                Assert.True(Child(host, main, 0).Forked);
                Assert.Same(pane, host.Ui(() => tree.Nodes[1]));
                Assert.Equal(new[] { "Options", "Ok", "Label" }, new[] { pane.FriendlyName, Child(host, pane, 0).FriendlyName, Child(host, pane, 1).FriendlyName });
                Assert.Equal(1, host.Ui(() => pane.Nodes[0].StateImageIndex));
                Func<TreeNodeCollection, string[]> placeholders = nodes => nodes.Cast<MitaTreeNode>().Where(n => n.UIObject == null).Select(n => n.Text + n.StateImageIndex).ToArray();
                Assert.Equal(new[] { "Cancel2" }, host.Ui(() => placeholders(pane.Nodes)));
                Assert.Equal(new[] { "Gone2", "Either2" }, host.Ui(() => placeholders(tree.Nodes)));
                Assert.Same(host.Ui(() => ((MitaTreeNode)tree.Nodes[2]).UIObjInfo), Child(host, main, 1).UIObjInfo);

                host.Ui(() => main.FriendlyName = "Renamed");
                Import(host, "not metadata", null);
                Assert.Equal("Renamed", main.FriendlyName);
                // Mono refuses to write a file still open for reading.
                File.WriteAllText(Path.Combine(host.Dir, "import.xml"), "");
            }
        }

        /// <summary>
        /// Select/Deselect all valid items leave a placeholder node disabled, and Find goes
        /// through it. Dropping it on a live node merges them: the live node takes the
        /// placeholder's friendly name and check, and the placeholder goes.
        /// </summary>
        [Fact]
        public void DroppingAPlaceholderOnALiveNodeMergesThem()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode main = Load(host, tree);
                Import(host, "<Application><Name>App</Name><ProcessName>sleep</ProcessName><ChildControls>" +
                    Entry("Main", "<AutomationId>MainForm</AutomationId><ControlType>Window</ControlType>", Entry("Cancel", "<AutomationId>cancelButton</AutomationId><ControlType>Button</ControlType>", "")) +
                    "</ChildControls></Application>", null);
                MitaTreeNode placeholder = Child(host, main, 1);
                MitaTreeNode label = Child(host, Child(host, main, 0), 1);
                Assert.Null(placeholder.UIObject);
                Menu(host, tree, main, SelectAll);
                Assert.Equal(2, host.Ui(() => placeholder.StateImageIndex));
                Menu(host, tree, main, DeselectAll);
                Assert.Equal(2, host.Ui(() => placeholder.StateImageIndex));
                Later(host, delegate
                {
                    tree.SelectedNode = main;
                    tree.ContextMenu.MenuItems[6].PerformClick();
                });
                Dialog(host, "ConditionForm", delegate(Form form)
                {
                    ((ComboBox)Field(form, typeof(ConditionForm), "comboBox")).Text = "@AutomationId = 'okButton'";
                    form.AcceptButton.PerformClick();
                    return 0;
                });
                host.WaitIdle();
                Assert.Equal(Color.White, host.Ui(() => placeholder.BackColor));

                Point drop = host.Ui(() => tree.PointToScreen(new Point(label.Bounds.X + 5, label.Bounds.Y + label.Bounds.Height / 2)));
                host.Ui(() => SpyHost.Call(host.Form, "mitaTreeView_DragDrop", tree, new DragEventArgs(new DataObject(placeholder), 0, drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.Move)));
                host.WaitIdle();

                Assert.Equal("Cancel", label.FriendlyName);
                Assert.Equal(1, host.Ui(() => label.StateImageIndex));
                Assert.Null(host.Ui(() => placeholder.TreeView));
            }
        }

        /// <summary>
        /// The chain: a file the spy exports is the input of the wrapper-class generator, which
        /// writes the application class named after the file and the component classes.
        /// </summary>
        [Fact]
        public void TheSpysExportGeneratesWrapperClasses()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
                MitaTreeNode main = Load(host, tree);
                MitaTreeNode pane = Child(host, main, 0);
                Menu(host, tree, main, SelectAll);
                Menu(host, tree, Child(host, pane, 1), DeselectAll);
                Menu(host, tree, Child(host, pane, 2), DeselectAll);
                Menu(host, tree, Child(host, pane, 3), DeselectAll);
                Menu(host, tree, pane, Fork);
                string path = Path.Combine(host.Dir, "Dialog.xml");
                Export(host, path, "OK");

                string output = Path.Combine(host.Dir, "out");
                Directory.CreateDirectory(output);
                string old = Environment.CurrentDirectory;
                try
                {
                    Environment.CurrentDirectory = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../003_MSInternalDirectoryUICommonToolW/example"));
                    Generator.Main(new[] { "-f", path, "-output", output });
                }
                finally
                {
                    Environment.CurrentDirectory = old;
                }

                Assert.Contains("public class DialogApp", File.ReadAllText(Path.Combine(output, "DialogApp.cs")));
                Assert.Contains("ControlTypePane_WindowsForms10Window8app02_optionsPane.cs \\", File.ReadAllText(Path.Combine(output, "sources")));
            }
        }
    }
}
