using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// How far a node's children are known: Dirty = not read, Clean = one level read,
    /// VeryClean = the whole subtree read.
    /// </summary>
    public enum MitaTreeNodeState
    {
        Dirty,
        Clean,
        VeryClean
    }

    public delegate void PopulationWorkItemEventHandler(object sender, PopulationWorkItemEventArgs e);

    /// <summary>
    /// A message about queued tree work, shown in the Output and Error List tabs.
    /// </summary>
    public class PopulationWorkItemEventArgs : EventArgs
    {
        private string popWorkItem;

        public PopulationWorkItemEventArgs(string popWorkItem)
        {
            this.popWorkItem = popWorkItem;
        }

        public string PopWorkItem
        {
            get { return popWorkItem; }
        }
    }

    /// <summary>
    /// Runs a callback on the queue's thread.
    /// </summary>
    public class CallbackWorkItem : WorkItem
    {
        private ThreadStart callback;

        public CallbackWorkItem(WorkQueue queue, ThreadStart callback)
            : base(queue)
        {
            Validate.ArgumentNotNull(callback, "callback");
            this.callback = callback;
        }

        public override void Execute()
        {
            callback();
        }
    }

    /// <summary>
    /// Reads the children of a node's UIObject under the tree's condition off the UI thread and
    /// merges them into the node on the UI thread: nodes whose UIObject is still there are kept,
    /// new ones added, gone ones removed. A depth of 1 reads one level, -1 the whole subtree.
    /// </summary>
    public class PopulationWorkItem : WorkItem
    {
        private MitaTreeNode treeNode;
        private int depth;

        public PopulationWorkItem(WorkQueue queue, MitaTreeNode treeNode, int depth)
            : base(queue)
        {
            Validate.ArgumentNotNull(treeNode, "treeNode");
            this.treeNode = treeNode;
            this.depth = depth;
        }

        public override void Execute()
        {
            MitaTreeView treeView = treeNode.TreeView as MitaTreeView;
            // Placeholders have nothing to read, a forked copy's children live at its root-level
            // original; a node already taken out of the tree is left.
            if (treeNode.UIObject == null || treeNode.Forked || treeView == null)
            {
                return;
            }
            treeView.OnBeforePopulationWorkItemChanged(new PopulationWorkItemEventArgs(ToString()));

            List<MitaTreeNode> found = new List<MitaTreeNode>();
            foreach (UIObject child in GetChildren(treeNode.UIObject.AutomationElement, treeView.TreeCondition))
            {
                found.Add(new MitaTreeNode(child));
            }

            List<MitaTreeNode> children = null;
            ThreadStart merge = delegate()
            {
                children = Merge(treeNode.Nodes, found, null);
                treeNode.NodeState = depth < 0 ? MitaTreeNodeState.VeryClean : MitaTreeNodeState.Clean;
            };
            treeView.Invoke(merge);
            treeView.OnPopulationWorkItemChanged(new PopulationWorkItemEventArgs(treeNode.Text + ": " + children.Count + " children"));

            if (depth != 1)
            {
                foreach (MitaTreeNode child in children)
                {
                    Queue.Enqueue(new PopulationWorkItem(Queue, child, depth < 0 ? depth : depth - 1));
                }
            }
            treeView.OnAfterPopulationWorkItemChanged(new PopulationWorkItemEventArgs("Done: " + ToString()));
        }

        /// <summary>
        /// The elements under parent in the view of the condition. When parent is not in the view,
        /// the view's next sibling can lie past parent's subtree: the walk stops there.
        /// </summary>
        internal static List<UIObject> GetChildren(AutomationElement parent, UICondition condition)
        {
            List<UIObject> children = new List<UIObject>();
            TreeWalker walker = new TreeWalker(condition.AutomationCondition);
            for (AutomationElement element = walker.GetFirstChild(parent); element != null; element = walker.GetNextSibling(element))
            {
                AutomationElement above = element;
                while (above != null && above != parent)
                {
                    above = TreeWalker.RawViewWalker.GetParent(above);
                }
                if (above == null)
                {
                    break;
                }
                children.Add(new UIObject(element));
            }
            return children;
        }

        /// <summary>
        /// On the UI thread: keeps the nodes whose UIObject equals a found one, adds the new ones in
        /// order, removes live nodes that are gone (placeholders stay). Returns the live nodes;
        /// changed receives (node, added) for each added or removed node.
        /// </summary>
        internal static List<MitaTreeNode> Merge(TreeNodeCollection nodes, List<MitaTreeNode> found, Action<MitaTreeNode, bool> changed)
        {
            List<MitaTreeNode> result = new List<MitaTreeNode>();
            foreach (MitaTreeNode candidate in found)
            {
                MitaTreeNode existing = null;
                foreach (MitaTreeNode node in nodes)
                {
                    if (candidate.UIObject.Equals(node.UIObject) && !result.Contains(node))
                    {
                        existing = node;
                        break;
                    }
                }
                if (existing != null)
                {
                    existing.IsNew = false;
                    existing.IsExist = true;
                    result.Add(existing);
                }
                else
                {
                    nodes.Add(candidate);
                    result.Add(candidate);
                    if (changed != null)
                    {
                        changed(candidate, true);
                    }
                }
            }

            List<MitaTreeNode> gone = new List<MitaTreeNode>();
            foreach (MitaTreeNode node in nodes)
            {
                if (node.UIObject != null && !result.Contains(node))
                {
                    gone.Add(node);
                }
            }
            foreach (MitaTreeNode node in gone)
            {
                if (changed != null)
                {
                    changed(node, false);
                }
                nodes.Remove(node);
            }
            return result;
        }

        public override string ToString()
        {
            return SR.Get("PopulationWorkItem_ToString_2", treeNode.Text, depth);
        }

        protected override void Dispose(bool disposing)
        {
            treeNode = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Makes the top-level windows of a process the tree's roots.
    /// </summary>
    public class TreeViewInitializationWorkItem : WorkItem
    {
        private MitaTreeView treeView;
        private int processId;

        public TreeViewInitializationWorkItem(MitaTreeView treeView, int processId, WorkQueue queue)
            : base(queue)
        {
            Validate.ArgumentNotNull(treeView, "treeView");
            this.treeView = treeView;
            this.processId = processId;
        }

        public override void Execute()
        {
            string processName = Process.GetProcessById(processId).ProcessName;
            UICondition condition = treeView.TreeCondition.AndWith(UICondition.Create("@ProcessId = {0}", processId));

            List<MitaTreeNode> found = new List<MitaTreeNode>();
            foreach (UIObject window in PopulationWorkItem.GetChildren(AutomationElement.RootElement, condition))
            {
                MitaTreeNode node = new MitaTreeNode(window);
                node.IsRoot = true;
                found.Add(node);
            }

            ThreadStart initialize = delegate()
            {
                treeView.ProcessID = processId;
                treeView.ProcessName = processName;
                PopulationWorkItem.Merge(treeView.Nodes, found, treeView.RootNodesChanged);
            };
            treeView.Invoke(initialize);
        }

        public override string ToString()
        {
            return GetType().Name + " " + processId;
        }

        protected override void Dispose(bool disposing)
        {
            treeView = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Forks a node: a forked copy takes its place and the node itself, with its subtree, moves to
    /// the root level (as ApplyMetaDataWorkItem does for components). On a forked copy, or on the
    /// moved original, it undoes that.
    /// </summary>
    public class TreeViewForkOrUnForkNodeWorkItem : WorkItem
    {
        private MitaTreeView treeView;
        private MitaTreeNode treeNode;

        public TreeViewForkOrUnForkNodeWorkItem(MitaTreeView treeView, MitaTreeNode treeNode, WorkQueue queue)
            : base(queue)
        {
            Validate.ArgumentNotNull(treeView, "treeView");
            Validate.ArgumentNotNull(treeNode, "treeNode");
            this.treeView = treeView;
            this.treeNode = treeNode;
        }

        public override void Execute()
        {
            ThreadStart fork = delegate()
            {
                MitaTreeNode copy = treeNode.Forked ? treeNode : treeNode.Tag as MitaTreeNode;
                if (copy != null && copy.Forked && copy.TreeView != null)
                {
                    UnFork(copy);
                }
                else if (treeNode.Parent != null)
                {
                    Fork((MitaTreeNode)treeNode.Parent, treeNode);
                }
            };
            treeView.Invoke(fork);
        }

        private void Fork(MitaTreeNode parentNode, MitaTreeNode original)
        {
            MitaTreeNode copy = new MitaTreeNode(original.UIObject);
            copy.IsNew = original.IsNew;
            copy.IsExist = original.IsExist;
            copy.UIObjInfo = original.UIObjInfo;
            copy.FriendlyName = original.FriendlyName;
            copy.ForeColor = MitaSpyConstants.FolkedTreeNodeColor;
            copy.ToolTipText = SR.Get("TreeNodeFolkedPromptText", original.Text);
            copy.Text = original.Text;
            copy.Forked = true;

            original.Tag = copy;
            parentNode.Nodes.Insert(original.Index, copy);
            original.Remove();
            treeView.Nodes.Add(original);
            treeView.OnCustomizedCheck(copy, MitaTreeView.StateImageIndex.CheckedState, TreeViewAction.Unknown);
            treeView.SelectedNode = original;
        }

        private void UnFork(MitaTreeNode copy)
        {
            MitaTreeNode original = null;
            foreach (MitaTreeNode root in treeView.Nodes)
            {
                if (root.Tag == copy)
                {
                    original = root;
                    break;
                }
            }
            if (original == null || copy.Parent == null)
            {
                return;
            }
            original.Tag = null;
            original.Remove();
            copy.Parent.Nodes.Insert(copy.Index, original);
            copy.Remove();
            treeView.SelectedNode = original;
        }

        protected override void Dispose(bool disposing)
        {
            treeView = null;
            treeNode = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Reads the property rows of an element off the UI thread, fills the view, and hands the
    /// element to HighlightWorkItem. A newer selection supersedes it.
    /// </summary>
    public class PropertyListWorkItem : UniqueWorkItem<PropertyListWorkItem>
    {
        private MitaPropertyView view;
        private UIObject uiObject;

        public PropertyListWorkItem(WorkQueue queue, MitaPropertyView view, UIObject uiObject)
            : base(queue)
        {
            Validate.ArgumentNotNull(view, "view");
            this.view = view;
            this.uiObject = uiObject;
        }

        public override void Execute()
        {
            if (Superseded)
            {
                return;
            }

            List<ListViewItem> items = new List<ListViewItem>();
            if (uiObject != null)
            {
                foreach (UIProperty property in UIProperty.All)
                {
                    items.Add(new PropertyItem(uiObject, property));
                }
            }

            ThreadStart fill = delegate()
            {
                view.BeginUpdate();
                view.Items.Clear();
                view.Items.AddRange(items.ToArray());
                view.EndUpdate();
            };
            view.Invoke(fill);

            if (uiObject != null)
            {
                Queue.Enqueue(new HighlightWorkItem(Queue, uiObject, Settings.Instance.HighlightEnabled));
            }
        }

        public override string ToString()
        {
            return SR.Get("PropertyListWorkItem_ToString_1", uiObject);
        }

        protected override void Dispose(bool disposing)
        {
            view = null;
            uiObject = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Marks which nodes of the tree still have their element: a node whose element is gone
    /// turns grey with the "not found" tooltip and IsExist false.
    /// </summary>
    public class IdentifyWorkItem : WorkItem
    {
        private MitaTreeView treeView;

        public IdentifyWorkItem(WorkQueue queue, MitaTreeView treeView)
            : base(queue)
        {
            Validate.ArgumentNotNull(treeView, "treeView");
            this.treeView = treeView;
        }

        public override void Execute()
        {
            List<MitaTreeNode> nodes = new List<MitaTreeNode>();
            ThreadStart collect = delegate()
            {
                Collect(treeView.Nodes, nodes);
            };
            treeView.Invoke(collect);

            List<MitaTreeNode> gone = new List<MitaTreeNode>();
            foreach (MitaTreeNode node in nodes)
            {
                try
                {
                    node.UIObject.AutomationElement.GetCurrentPropertyValue(AutomationElement.ProcessIdProperty);
                }
                catch (ElementNotAvailableException)
                {
                    gone.Add(node);
                }
            }

            ThreadStart mark = delegate()
            {
                foreach (MitaTreeNode node in nodes)
                {
                    node.IsExist = !gone.Contains(node);
                }
                foreach (MitaTreeNode node in gone)
                {
                    node.ForeColor = MitaSpyConstants.UIObjectNotExistColor;
                    node.ToolTipText = SR.Get("UIObjectNotFoundErrorText");
                }
            };
            treeView.Invoke(mark);
        }

        private static void Collect(TreeNodeCollection from, List<MitaTreeNode> nodes)
        {
            foreach (MitaTreeNode node in from)
            {
                if (node.UIObject != null)
                {
                    nodes.Add(node);
                }
                Collect(node.Nodes, nodes);
            }
        }

        protected override void Dispose(bool disposing)
        {
            treeView = null;
            base.Dispose(disposing);
        }
    }
}
