using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;
using Xunit;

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
    }
}
