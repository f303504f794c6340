extern alias generator;

using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;
using Xunit;
using Generator = generator::MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator.WrapperClassGenerator;

namespace Mita.Tests
{
    [Collection("Spy")]
    public class SpyMetaDataTests
    {
        private const string Desktop =
            "200 0 APP Main WindowsForms10.Window.8.app.0.1 100 100 400 300 - Main window\n" +
            "201 200 APP panel WindowsForms10.Window.8.app.0.2 110 130 390 290 - Panel\n" +
            "202 201 APP okButton WindowsForms10.BUTTON.app.0.3 120 140 200 170 - OK\n" +
            "203 201 APP 0 Edit 120 180 300 200 - some text\n";

        private static MitaTreeView Load(SpyHost host)
        {
            MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
            SpyTreeTests.Drop(host, new Point(150, 150));
            host.Ui(() => tree.SelectedNode = tree.Nodes[0]);
            SpyTreeTests.ClickToolBar(host, "toolStripButton1");
            host.WaitIdle();
            return tree;
        }

        /// <summary>Rename... (toolbar) sets the selected node's friendly name through the form.</summary>
        [Fact]
        public void RenameSetsTheFriendlyName()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = Load(host);
                MitaTreeNode ok = host.Ui(() => (MitaTreeNode)tree.Nodes[0].Nodes[0].Nodes[0]);
                host.Ui(() => tree.SelectedNode = ok);
                host.Form.BeginInvoke(new MethodInvoker(() => SpyTreeTests.ClickToolBar(host, "toolStripButton2")));
                Assert.True(host.WaitFor(() => Application.OpenForms.OfType<FriendlyNameForm>().Any(f => f.Visible)));
                host.Ui(delegate
                {
                    FriendlyNameForm form = Application.OpenForms.OfType<FriendlyNameForm>().Single();
                    Assert.Equal("okButton", form.AutomationID);
                    form.Controls.OfType<GroupBox>().Single().Controls.OfType<TextBox>().Single(t => !t.ReadOnly).Text = "OkButton";
                    form.AcceptButton.PerformClick();
                });
                Assert.True(host.WaitFor(() => ok.FriendlyName == "OkButton" && ok.Text == "OkButton"));
            }
        }

        /// <summary>
        /// Space toggles the selected node's check; Select all valid items checks the subtree and
        /// Deselect unchecks it.
        /// </summary>
        [Fact]
        public void SpaceAndSelectAllToggleChecks()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = Load(host);
                MitaTreeNode panel = host.Ui(() => (MitaTreeNode)tree.Nodes[0].Nodes[0]);
                host.Ui(() => tree.SelectedNode = panel);
                host.Ui(() => SpyHost.Call(tree, "OnKeyDown", new KeyEventArgs(Keys.Space)));
                Assert.Equal(new int[] { 1, 0, 0 }, host.Ui(() => new int[] { panel.StateImageIndex, panel.Nodes[0].StateImageIndex, panel.Nodes[1].StateImageIndex }));
                host.Ui(() => tree.ContextMenu.MenuItems[10].PerformClick());
                Assert.Equal(new int[] { 1, 1, 1 }, host.Ui(() => new int[] { panel.StateImageIndex, panel.Nodes[0].StateImageIndex, panel.Nodes[1].StateImageIndex }));
                host.Ui(() => tree.ContextMenu.MenuItems[11].PerformClick());
                Assert.Equal(new int[] { 0, 0, 0 }, host.Ui(() => new int[] { panel.StateImageIndex, panel.Nodes[0].StateImageIndex, panel.Nodes[1].StateImageIndex }));
            }
        }

        /// <summary>
        /// Fork: a checked forked copy takes the node's place and the node moves to the root
        /// level with its children; Fork again on the copy puts it back.
        /// </summary>
        [Fact]
        public void ForkMovesTheNodeToTheRootAndUnforkPutsItBack()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = Load(host);
                MitaTreeNode panel = host.Ui(() => (MitaTreeNode)tree.Nodes[0].Nodes[0]);
                host.Ui(() => tree.SelectedNode = panel);
                host.Ui(() => tree.ContextMenu.MenuItems[8].PerformClick());
                host.WaitIdle();
                MitaTreeNode copy = host.Ui(() => (MitaTreeNode)tree.Nodes[0].Nodes[0]);
                Assert.True(copy.Forked);
                Assert.Equal(1, host.Ui(() => copy.StateImageIndex));
                Assert.Same(panel, host.Ui(() => tree.Nodes[1]));
                Assert.Equal(2, host.Ui(() => panel.Nodes.Count));

                host.Ui(() => tree.SelectedNode = copy);
                host.Ui(() => tree.ContextMenu.MenuItems[8].PerformClick());
                host.WaitIdle();
                Assert.Same(panel, host.Ui(() => tree.Nodes[0].Nodes[0]));
                Assert.Equal(1, host.Ui(() => tree.Nodes.Count));
            }
        }

        /// <summary>Answers the spy's dialog with this title: fill(form), then click the button.</summary>
        private static void Answer(SpyHost host, string title, string button, Action<Form> fill)
        {
            Assert.True(host.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == title && f.Visible)));
            host.Ui(delegate
            {
                Form form = Application.OpenForms.Cast<Form>().Last(f => f.Text == title && f.Visible);
                fill(form);
                form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            });
        }

        /// <summary>
        /// Export writes the checked nodes to the chosen file after the compliance checks (the
        /// element without AutomationId fails one, listed in the Error List, and the Yes/No
        /// question is answered Yes); the file's name is its Name, and the generator makes
        /// wrapper classes from it.
        /// </summary>
        [Fact]
        public void ExportWritesMetaDataThatTheGeneratorReads()
        {
            SpyHost host = new SpyHost(Desktop);
            string file = Path.Combine(host.Dir, "Sample.xml");
            using (host)
            {
                MitaTreeView tree = Load(host);
                host.Ui(() => tree.ContextMenu.MenuItems[10].PerformClick());
                host.Ui(() => host.Field<ToolStripMenuItem>("exportMenuItem").PerformClick());
                Answer(host, "Save As", "Save", f => f.Controls.OfType<ComboBox>().First(c => c.Text == "sleep").Text = file);
                Answer(host, "MitaSpy_PP - Warning!", "Yes", f => { });
                Answer(host, "", "OK", f => { });
                host.WaitIdle();

                string xml = File.ReadAllText(file);
                Assert.Contains("<Name>Sample</Name>", xml);
                Assert.Contains("<AutomationId>okButton</AutomationId>", xml);
                Assert.Equal(new string[] { "The automation ID is empty!" }, host.Ui(() => host.Field<RichTextBox>("richTextBoxErrorList").Lines.Where(l => l.Length > 0).ToArray()));
            }

            Generate(file, host.Dir);
            Assert.True(File.Exists(Path.Combine(host.Dir, "SampleApp.cs")));
            Assert.Contains(Directory.GetFiles(host.Dir, "*.cs"), f => File.ReadAllText(f).Contains("okButton"));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Generate(string file, string output)
        {
                string old = Environment.CurrentDirectory;
                try
                {
                    Environment.CurrentDirectory = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../003_MSInternalDirectoryUICommonToolW/example"));
                    Generator.Main(new string[] { "-f", file, "-output", output });
                }
                finally
                {
                    Environment.CurrentDirectory = old;
                }
        }

        /// <summary>
        /// Import applies a metadata file to the live tree: a unique match takes the entry's
        /// friendly name and check, an entry without a live match becomes a placeholder node.
        /// </summary>
        [Fact]
        public void ImportAppliesNamesChecksAndPlaceholders()
        {
            using (SpyHost host = new SpyHost(Desktop))
            {
                MitaTreeView tree = Load(host);
                string file = Path.Combine(host.Dir, "Import.xml");
                File.WriteAllText(file, "<Application><Name>Import</Name><DefaultAutomationImpl>MITA11</DefaultAutomationImpl><ProcessName>sleep</ProcessName><ChildControls>"
                    + "<ControlMetaData ID=\"MainWindow\"><Identifier><AutomationId>Main</AutomationId><ControlType>Window</ControlType></Identifier><ChildControls>"
                    + "<ControlMetaData ID=\"OkButton\"><Identifier><AutomationId>okButton</AutomationId><ControlType>Button</ControlType></Identifier><ChildControls /></ControlMetaData>"
                    + "<ControlMetaData ID=\"GoneBox\"><Identifier><AutomationId>goneBox</AutomationId></Identifier><ChildControls /></ControlMetaData>"
                    + "</ChildControls></ControlMetaData></ChildControls></Application>");
                host.Form.BeginInvoke(new MethodInvoker(host.Field<ToolStripMenuItem>("importMenuItem").PerformClick));
                Answer(host, "Open", "Open", f => f.Controls.OfType<ComboBox>().First(c => c.Text == "").Text = file);
                host.WaitIdle();

                MitaTreeNode main = host.Ui(() => (MitaTreeNode)tree.Nodes[0]);
                MitaTreeNode ok = host.Ui(() => (MitaTreeNode)main.Nodes[0].Nodes[0]);
                Assert.Equal(new string[] { "MainWindow", "OkButton" }, new string[] { main.FriendlyName, ok.FriendlyName });
                Assert.Equal(new int[] { 1, 1 }, host.Ui(() => new int[] { main.StateImageIndex, ok.StateImageIndex }));
                MitaTreeNode gone = host.Ui(() => main.Nodes.Cast<MitaTreeNode>().Last());
                Assert.Null(gone.UIObject);
                Assert.Equal("GoneBox", host.Ui(() => gone.Text));
            }
        }
    }
}
