using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;
using Xunit;

namespace Mita.Tests
{
    [Collection("Spy")]
    public class SpyEventTests
    {
        // APP: a window of nested controls; PID: the spy itself.
        private const string Desktop =
            "200 0 APP Main WindowsForms10.Window.8.app.0.1 100 100 400 300 - Main window\n" +
            "201 200 APP panel WindowsForms10.Window.8.app.0.2 110 130 390 290 - Panel\n" +
            "202 201 APP okButton WindowsForms10.BUTTON.app.0.3 120 140 200 170 focus OK\n" +
            "203 201 APP 0 Edit 120 180 300 200 - some text\n";

        // The kinds in the order of the tree's Events menu.
        private const int ContentLoaded = 0, ElementRemoved = 2, FocusAcquired = 3, PropertyChanged = 5, WindowClosed = 8, WindowOpened = 9;

        /// <summary>Loads APP's windows as the tree's roots (as a finder drop does) and selects Main.</summary>
        private static MitaTreeView Load(SpyHost host)
        {
            MitaTreeView tree = host.Field<MitaTreeView>("mitaTreeView");
            host.Ui(() => tree.InitializeProcess(host.App.Id));
            host.WaitIdle();
            host.Ui(() => tree.SelectedNode = tree.Nodes[0]);
            host.WaitIdle();
            return tree;
        }

        private static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Opens the Events window of a kind from the tree's context menu and starts it.</summary>
        private static Events Start(SpyHost host, int kind)
        {
            MitaTreeView tree = Load(host);
            Events events = host.Ui(delegate
            {
                tree.ContextMenu.MenuItems[7].MenuItems[kind].PerformClick();
                return Application.OpenForms.OfType<Events>().Last();
            });
            host.Ui(() => Get<ToolStripButton>(events, "startButton").PerformClick());
            return events;
        }

        /// <summary>The report rows: each report's text, then its child rows indented.</summary>
        private static string[] Rows(SpyHost host, Events events)
        {
            TreeView list = Get<TreeView>(events, "eventList");
            return host.Ui(() => list.Nodes.Cast<TreeNode>().SelectMany(n => new string[] { n.Text.Substring(n.Text.IndexOf(" - ") + 3) }
                .Concat(n.Nodes.Cast<TreeNode>().Select(c => "  " + c.Text))).ToArray());
        }

        /// <summary>Waits a few seconds at most for a condition checked on the UI thread.</summary>
        private static void Poll(SpyHost host, Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!host.Ui(condition) && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits for the window to list the reports, then a little for any more.</summary>
        private static string[] Until(SpyHost host, Events events, int count)
        {
            Poll(host, () => Get<TreeView>(events, "eventList").Nodes.Count >= count);
            Thread.Sleep(400);
            return Rows(host, events);
        }

        /// <summary>Runs a test on a spy, closing the Events windows it left open.</summary>
        private static void OnSpy(string desktop, Action<SpyHost> test)
        {
            using (SpyHost host = new SpyHost(desktop))
            {
                try
                {
                    test(host);
                }
                finally
                {
                    host.Ui(() => Application.OpenForms.OfType<Events>().ToList().ForEach(e => e.Close()));
                }
            }
        }

        /// <summary>
        /// Window Opened (a waiter with the spy's filter): Start lists a window opening among the
        /// root's children with the sender as child row, the spy's own window is left out; Stop
        /// stops; Clear empties; Topmost toggles.
        /// </summary>
        [Fact]
        public void WindowOpenedListsChangesUntilStoppedAndClosingStops()
        {
            OnSpy(Desktop, delegate(SpyHost host)
            {
                Events events = Start(host, WindowOpened);
                Assert.StartsWith("Window Opened events for window \"Main window\"", host.Ui(() => events.Text));
                host.WriteDesktop(Desktop + "204 200 PID 0 #32770 120 140 300 200 - Spy dialog\n205 200 APP 0 #32770 120 140 300 200 - A dialog\n");
                Assert.Equal(new string[] { "A dialog", "  window \"A dialog\" (#32770, , 42.205)" }, Until(host, events, 1));

                host.Ui(() => Get<ToolStripButton>(events, "stopButton").PerformClick());
                host.WriteDesktop(Desktop + "206 200 APP 0 #32770 120 140 300 200 - Later\n");
                Thread.Sleep(1000);
                Assert.Equal(2, Rows(host, events).Length);
                host.Ui(() => Get<ToolStripButton>(events, "clearButton").PerformClick());
                Assert.Empty(Rows(host, events));
                host.Ui(() => Get<ToolStripButton>(events, "topmostButton").PerformClick());
                Assert.False(host.Ui(() => events.TopMost));
            });
        }

        /// <summary>
        /// Element Removed (a structure waiter without filter): a control removed below the root is
        /// listed as it was.
        /// </summary>
        [Fact]
        public void ElementRemovedListsAGoneElement()
        {
            OnSpy(Desktop, delegate(SpyHost host)
            {
                Events events = Start(host, ElementRemoved);
                host.WriteDesktop(Desktop.Replace("203 201 APP 0 Edit", "# 203"));
                Assert.Equal(new string[] { "some text", "  edit \"some text\" (Edit, , 42.203)" }, Until(host, events, 1));
            });
        }

        /// <summary>
        /// Window Closed (a waiter with the spy's filter, on an element that is gone): the closed
        /// window of the application is listed as it was, the spy's own one is left out.
        /// </summary>
        [Fact]
        public void WindowClosedListsAGoneWindowButNotTheSpysOwn()
        {
            string dialogs = "204 200 PID 0 #32770 120 140 300 200 - Spy dialog\n205 200 APP 0 #32770 120 140 300 200 - A dialog\n";
            OnSpy(Desktop + dialogs, delegate(SpyHost host)
            {
                Events events = Start(host, WindowClosed);
                host.WriteDesktop(Desktop);
                Assert.Equal(new string[] { "A dialog", "  window \"A dialog\" (#32770, , 42.205)" }, Until(host, events, 1));
            });
        }

        /// <summary>
        /// Content Loaded (a waiter without filter): a control added to the panel reports the panel
        /// loaded, with the percentage as a child row.
        /// </summary>
        [Fact]
        public void ContentLoadedListsTheLoadedParentWithItsPercentage()
        {
            OnSpy(Desktop, delegate(SpyHost host)
            {
                Events events = Start(host, ContentLoaded);
                host.WriteDesktop(Desktop + "204 201 APP 0 Button 120 210 200 230 - New\n");
                Assert.Equal(new string[] { "Panel", "  pane \"Panel\" (WindowsForms10.Window.8.app.0.2, panel, 42.201)", "  PercentComplete = 100" }, Until(host, events, 1));
            });
        }

        /// <summary>
        /// Focus Acquired (the focus waiter): focus moving to the edit below the root is listed;
        /// focus moving to a window outside the root is not.
        /// </summary>
        [Fact]
        public void FocusAcquiredListsFocusBelowTheRoot()
        {
            OnSpy(Desktop + "210 0 APP 0 Notepad 420 100 600 200 - Second window\n", delegate(SpyHost host)
            {
                Events events = Start(host, FocusAcquired);
                host.WriteDesktop(Desktop.Replace(" focus OK", " - OK").Replace("- some text", "focus some text") + "210 0 APP 0 Notepad 420 100 600 200 - Second window\n");
                Assert.Equal("some text", Until(host, events, 1)[0]);
                host.WriteDesktop(Desktop.Replace(" focus OK", " - OK") + "210 0 APP 0 Notepad 420 100 600 200 focus Second window\n");
                Thread.Sleep(1000);
                Assert.Equal(2, Rows(host, events).Length);
            });
        }

        /// <summary>
        /// Property Changed (the property waiter): a text change below the root is listed with the
        /// property, its old and its new value as child rows.
        /// </summary>
        [Fact]
        public void PropertyChangedListsPropertyOldAndNewValue()
        {
            OnSpy(Desktop, delegate(SpyHost host)
            {
                Events events = Start(host, PropertyChanged);
                host.WriteDesktop(Desktop.Replace("- some text", "- other text"));
                Assert.Equal(new string[] { "other text", "  edit \"other text\" (Edit, , 42.203)", "  Property = AutomationElementIdentifiers.NameProperty", "  OldValue = some text", "  NewValue = other text" }, Until(host, events, 1));
            });
        }
    
        /// <summary>
        /// Real Time Extraction (toolbar): while on, a control added below the root rebuilds the
        /// tree and repopulates the selected node, and with Identify on marks nodes that are gone;
        /// off stops following.
        /// </summary>
        [Fact]
        public void RealTimeExtractionFollowsStructureChangesWhileOn()
        {
            string desktop = Desktop + "205 200 APP 0 #32770 120 210 300 280 - A dialog\n";
            SpyHost host = new SpyHost(desktop);
            using (host)
            {
                MitaTreeView tree = Load(host);
                MitaTreeNode main = host.Ui(() => (MitaTreeNode)tree.Nodes[0]);
                MitaTreeNode panel = host.Ui(() => (MitaTreeNode)main.Nodes[0]), dialog = host.Ui(() => (MitaTreeNode)main.Nodes[1]);
                host.Ui(() => tree.SelectedNode = panel);
                host.WaitIdle();
                SpyTreeTests.ClickToolBar(host, "identifyToolBarItem");
                SpyTreeTests.ClickToolBar(host, "realTimeToolBarItem");
                host.WaitIdle();

                host.WriteDesktop(Desktop + "204 201 APP 0 Button 120 210 200 230 - New\n");
                Poll(host, () => panel.Nodes.Count == 3 && !dialog.IsExist);
                Assert.Equal(new string[] { "OK", "some text", "New" }, host.Ui(() => panel.Nodes.Cast<MitaTreeNode>().Select(n => n.UIObject.Name).ToArray()));
                Assert.False(dialog.IsExist);
                Assert.Same(main, host.Ui(() => tree.Nodes[0]));
                SpyTreeTests.ClickToolBar(host, "identifyToolBarItem");

                SpyTreeTests.ClickToolBar(host, "realTimeToolBarItem");
                host.WriteDesktop(Desktop);
                Thread.Sleep(1000);
                host.WaitIdle();
                Assert.Equal(3, host.Ui(() => panel.Nodes.Count));
            }
        }
    }
}
