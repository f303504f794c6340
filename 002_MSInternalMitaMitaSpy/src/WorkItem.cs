using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// This is a base class for representation of a request to execute a specific block of code asynchronously.
    /// </summary>
    public abstract class WorkItem : IDisposable
    {
        private WorkQueue queue;

        /// <summary>
        /// Execute the work item synchrously on the current thread.
        /// <hr/>
        /// <para><em>Note: This method does not honor thread affinity of the queue in which the item was enqueued.
        /// Sub classes that have thread affinity must implement this method to ensure that it is called on the
        /// correct thread.</em></para>
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Initialize an instance, binding it to a specific queue.
        /// </summary>
        /// <param name="queue">The queue to which the instance will be bound.</param>
        protected WorkItem(WorkQueue queue) {
            // The queue may be null; the base class keeps it only so derived items can enqueue
            // follow-up work.
            this.queue = queue;
        }

        /// <summary>
        /// Release resources associated with the instance by calling Dispose(true).
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release resources associated with the instance. Derived classes override this in order
        /// to release additional resources.
        /// </summary>
        /// <param name="disposing">true when releasing managed resources, false when releasing native resources.</param>
        protected virtual void Dispose(bool disposing) {
            // Dropping the queue reference means Queue returns null afterwards, so an item must
            // not be executed after it is disposed.
            queue = null;
        }

        /// <summary>
        /// Accessor for retrieving the queue.
        /// </summary>
        protected WorkQueue Queue {
            get {
                return queue;
            }
        }
    }

    /// <summary>
    /// This work item produces feedback to the user by coloring nodes in the tree view.
    /// <hr/>
    /// <para><em> Note: This can run on the same thread as user interaction.</em></para>
    /// </summary>
    public class IndicationWorkItem : WorkItem
    {
        private MitaTreeNode treeNode;
        private UICondition indicationCondition;

        /// <summary>
        /// Binds a node to a condition declaring criteria for indication.
        /// </summary>
        /// <param name="queue"><see cref="WorkQueue"/> to which the instance is bound.</param>
        /// <param name="treeNode">The node that will be indicated.</param>
        /// <param name="indicationCondition">The condition for indication.</param>
        public IndicationWorkItem(WorkQueue queue, MitaTreeNode treeNode, UICondition indicationCondition)
                : base(queue)
        {
            Validate.ArgumentNotNull(treeNode, "treeNode");
            Validate.ArgumentNotNull(indicationCondition, "indicationCondition");

            this.treeNode = treeNode;
            this.indicationCondition = indicationCondition;
        }

        /// <summary>
        /// Releases resources held by the instance.
        /// </summary>
        /// <param name="disposing">true when releasing managed resources, false when releasing native resources.</param>
        protected override void Dispose(bool disposing) {
            treeNode = null;
            indicationCondition = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Execute the work item performing evaluation of the condition and setting the node indication.
        /// This can run on a non-UI thread, so we need to be certain the details synchronize with the UI thread.
        /// </summary>
        public override void Execute() {
                // Color the newly reached node.
            Color newColor = Color.White;
            // The match test runs on the calling thread, before marshaling; only the tree node
            // changes happen on the UI thread. A placeholder, with no UI object, never matches.
            if (treeNode.UIObject != null && treeNode.UIObject.Matches(indicationCondition)) {
                newColor = Settings.Instance.IndicationColor;
            }

            // Child items are created inside the UI-thread delegate because both reading Nodes and
            // calling Enqueue must happen on the UI thread.
            ThreadStart start = delegate()
            {
                // Set color and condition.
                treeNode.BackColor = newColor;
                treeNode.IndicationCondition = indicationCondition;

                // Queue up extra items for further exploration...
                foreach (MitaTreeNode childNode in treeNode.Nodes) {
                    // Note: We can only call Enqueue on the UI thread.
                    Queue.Enqueue(new IndicationWorkItem(Queue, childNode, indicationCondition));
                }
            };
            // Invoke blocks until the UI thread has run the delegate, so the children are queued
            // before Execute returns.
            treeNode.TreeView.Invoke(start);
        }

        /// <summary>
        /// Retrieve a string representation of the instance.
        /// </summary>
        public override string ToString() {
            // Throws if the item has been disposed, since treeNode is then null.
            return SR.Get("IndicationWorkItem_ToString_1", new object[] { treeNode.UIObject.RuntimeId });
        }
    }

    /// <summary>
    /// This work item represents/produces loading meta-data from a file.
    /// <hr/>
    /// <para><em>Note: This can run on the same thread as user interaction.</em></para>
    /// </summary>
    public class ImportMetaDataFromFileWorkItem : WorkItem
    {
        private MitaTreeView treeView;
        private string metaDataFileName;

        /// <summary>
        /// Create an instance which loads meta-data from a file by deserializing it.
        /// </summary>
        /// <param name="treeView">The treeview to which we will apply changes.</param>
        /// <param name="metaDataFileName">The file with meta-data that we will load.</param>
        /// <param name="queue">The <see cref="WorkQueue"/> to which the new instance will be bound.</param>
        public ImportMetaDataFromFileWorkItem(MitaTreeView treeView, string metaDataFileName, WorkQueue queue)
                : base(queue) {
            Validate.ArgumentNotNull(treeView, "treeView");
            Validate.ArgumentNotNull(metaDataFileName, "metaDataFileName");

            this.treeView = treeView;
            this.metaDataFileName = metaDataFileName;
        }

        /// <summary>
        /// Releases resources held by the instance.
        /// </summary>
        /// <param name="disposing">true when releasing managed resources, false when releasing native resources.</param>
        protected override void Dispose(bool disposing) {
            treeView = null;
            metaDataFileName = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Execute the work item by deserialization of the meta-data contained in the file.
        /// </summary>
        public override void Execute() {
            ThreadStart threadStart = delegate()
            {
                // The whole load runs on the UI thread via Invoke, so a large file blocks the
                // interface while it is read.
                // The old meta-data goes first, so that a file that cannot be read applies nothing.
                treeView.MetaData = null;
                XmlSerializer myXmlSerializerObj = new XmlSerializer(typeof(ApplicationMetaDataType));
                ApplicationMetaDataType applicationMetaData;
                // Deserializes from the underlying stream rather than the reader, so the XML
                // declaration, not the reader, decides the encoding. Any read or format error
                // propagates out of Invoke once the reader is closed.
                using (StreamReader applicationMetaDataStreamReader = new StreamReader(metaDataFileName))
                {
                    applicationMetaData = (ApplicationMetaDataType)myXmlSerializerObj.Deserialize(applicationMetaDataStreamReader.BaseStream);
                }

                // Only stores the meta-data; applying it to the tree is the job of
                // ApplyMetaDataWorkItem.
                treeView.MetaData = applicationMetaData;
            };
            treeView.Invoke(threadStart);
        }


    }

    /// <summary>
    /// This work item represents/produces modification of the treeview to contain in-memory meta-data.
    /// <hr/>
    /// <para><em>Note: This can run on the same thread as user interaction.</em></para>
    ///
    /// </summary>
    public class ApplyMetaDataWorkItem : WorkItem
    {
        private MitaTreeView treeView;
        /// <summary>
        /// Create an instance which represents the task of applying meta-data to the treeview.
        /// </summary>
        /// <param name="treeView">The treeview to which the instances will apply changes.</param>
        /// <param name="queue">The <see cref="WorkQueue"/> to which the new instance will be bound.</param>
        public ApplyMetaDataWorkItem(MitaTreeView treeView, WorkQueue queue)
                : base(queue)
        {
            Validate.ArgumentNotNull(treeView, "treeView");
            this.treeView = treeView;
        }

        protected override void Dispose(bool disposing)
        {
            treeView = null;
            base.Dispose(disposing);
        }
        /// <summary>
        /// Apply the meta data if it exists.
        /// </summary>
        public override void Execute()
        {

            ThreadStart threadStart = delegate()
            {
                // Nothing to do when no meta-data is loaded or no live tree is shown.
                if (treeView.MetaData == null || treeView.Nodes.Count == 0)
                {
                    return;
                }
                else
                {
                    //Check databinding
                    try
                    {
                        // Throws ArgumentException when no process with this id is running, which
                        // is treated as the inspected application having closed.
                        Process.GetProcessById(treeView.ProcessID);
                    }
                    catch (ArgumentException)
                    {
                        MessageBox.Show(string.Format(SR.Get("ProcessClosedErrorText"), treeView.ProcessName, treeView.ProcessID), SR.Get("GeneralErrorDialogTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }

                    // A differing process name is only a warning; the user may choose Yes and
                    // apply the meta-data anyway.
                    if ((treeView.ProcessName != treeView.MetaData.ProcessName) &&
                        (MessageBox.Show(string.Format(SR.Get("ProcessNameInconsistentErrorText"), treeView.MetaData.ProcessName, treeView.ProcessName), SR.Get("GeneralWarningDialogTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No))
                    {
                        return;
                    }

                    //Walk through meta-data
                    RemoveAllEmptyNodes();
                    MitaTreeNode currentMitaTreeNode;
                    foreach (ControlMetaDataType rootChildMetaData in treeView.MetaData.ChildControls)
                    {
                        currentMitaTreeNode = null;
                        foreach (MitaTreeNode rootDescendant in treeView.Nodes)
                        {
                            // Searches each root and its whole subtree; the first root giving a
                            // unique match wins.
                            currentMitaTreeNode = FindNode(rootDescendant, rootChildMetaData);
                            if (currentMitaTreeNode != null) break;
                        }
                        if (currentMitaTreeNode == null)
                        {
                            // No live control matched, so a placeholder node without a UI object
                            // stands in and is marked as a root.
                            currentMitaTreeNode = CreateNode(rootChildMetaData);
                            currentMitaTreeNode.IsRoot = true;
                            treeView.Nodes.Add(currentMitaTreeNode);
                        }

                        ApplyMetaData(currentMitaTreeNode, rootChildMetaData);

                    }
                }
            };
            treeView.Invoke(threadStart);


        }

        /// <summary>
        /// Recursively matches each child meta-data entry under parentNode, creating placeholders
        /// for entries with no live match.
        /// </summary>
        private void ApplyMetaData(MitaTreeNode parentNode, ControlMetaDataType parentMetaData)
        {
            // A leaf entry may have no ChildControls element, which leaves the array null.
            if (parentMetaData.ChildControls == null)
            {
                return;
            }
            foreach (ControlMetaDataType childMetaData in parentMetaData.ChildControls)
            {
                MitaTreeNode currentMitaTreeNode = null;

                foreach (MitaTreeNode node in parentNode.Nodes)
                {
                    currentMitaTreeNode = FindNode(node, childMetaData);
                    if (currentMitaTreeNode != null) break;
                }
                if (currentMitaTreeNode == null)
                {
                    currentMitaTreeNode = CreateNode(childMetaData);
                    parentNode.Nodes.Add(currentMitaTreeNode);
                }

                // A component entry is moved out as a separate top-level node, leaving a forked
                // copy in its original place.
                if (childMetaData.Component)
                {
                    MitaTreeNode newCurrentMitaTreeNode=null;
                    if (!currentMitaTreeNode.Forked)
                    {
                        // The copy shares the same UI object and stays under the parent; the
                        // original node, with its subtree, moves to the top level.
                        newCurrentMitaTreeNode = new MitaTreeNode(currentMitaTreeNode.UIObject);
                        newCurrentMitaTreeNode.IsNew = currentMitaTreeNode.IsNew;
                        newCurrentMitaTreeNode.IsExist = currentMitaTreeNode.IsExist;
                        newCurrentMitaTreeNode.UIObjInfo = currentMitaTreeNode.UIObjInfo;

                        newCurrentMitaTreeNode.FriendlyName = currentMitaTreeNode.FriendlyName;
                        newCurrentMitaTreeNode.ForeColor = MitaSpyConstants.FolkedTreeNodeColor;
                        newCurrentMitaTreeNode.ToolTipText = SR.Get("TreeNodeFolkedPromptText", currentMitaTreeNode.Text);
                        newCurrentMitaTreeNode.Text = currentMitaTreeNode.Text;
                        newCurrentMitaTreeNode.Forked = true;


                        treeView.OnCustomizedCheck(newCurrentMitaTreeNode, MitaTreeView.StateImageIndex.CheckedState, TreeViewAction.Unknown);
                        // The original's Tag points at its forked copy so the two can be linked
                        // later.
                        currentMitaTreeNode.Tag = newCurrentMitaTreeNode;

                        parentNode.Nodes.Add(newCurrentMitaTreeNode);
                        // Remove must come before adding to treeView.Nodes, because a tree node
                        // cannot belong to two collections at once.
                        parentNode.Nodes.Remove(currentMitaTreeNode);
                        treeView.Nodes.Add(currentMitaTreeNode);
                        treeView.SelectedNode = currentMitaTreeNode;

                    }
                    else
                    {
                        // Already forked: continue with the top-level node that has the same
                        // friendly name; if none is found, the current node is kept.
                        foreach (MitaTreeNode node in treeView.Nodes)
                        {
                            if (node.FriendlyName == currentMitaTreeNode.FriendlyName)
                            {
                                currentMitaTreeNode = node;
                                treeView.OnCustomizedCheck(node, MitaTreeView.StateImageIndex.CheckedState, TreeViewAction.Unknown);
                                break;
                            }
                        }
                    }
                }

                // Recursion goes as deep as the meta-data nesting; placeholder nodes have no
                // children, so all their descendants become placeholders too.
                ApplyMetaData(currentMitaTreeNode, childMetaData);
            }
        }

        /// <summary>
        /// Returns a unique identifier match within the subtree of parentNode, else parentNode
        /// itself when its friendly name equals the meta-data ID, else null.
        /// </summary>
        private MitaTreeNode FindNode(MitaTreeNode parentNode, ControlMetaDataType metaData)
        {
            // Placeholder nodes never match.
            if (parentNode.UIObject == null)
            {
                return null;
            }
            MitaTreeNode retVal = MatchNode(parentNode, metaData);
            if (retVal != null)
            {
                // A matched live node takes the meta-data ID as its friendly name.
                retVal.FriendlyName = metaData.ID;
                treeView.OnCustomizedCheck(retVal, MitaTreeView.StateImageIndex.CheckedState, TreeViewAction.Unknown);
            }
            else if (parentNode.FriendlyName == metaData.ID)
            {
                retVal = parentNode;
                treeView.OnCustomizedCheck(retVal, MitaTreeView.StateImageIndex.CheckedState, TreeViewAction.Unknown);
            }

            return retVal;

        }

        /// <summary>
        /// Breadth-first search of parentNode and all its descendants; returns a node only when
        /// exactly one matches, so ambiguous identifiers give null.
        /// </summary>
        private MitaTreeNode MatchNode(MitaTreeNode parentNode, ControlMetaDataType metaData)
        {
            if (parentNode == null || metaData == null || parentNode.UIObject == null)
            {
                return null;
            }

            Queue<MitaTreeNode> descendantNodes = new Queue<MitaTreeNode>();
            descendantNodes.Enqueue(parentNode);
            List<MitaTreeNode> matchNodes = new List<MitaTreeNode>();

            while (descendantNodes.Count!=0)
            {
                MitaTreeNode node = descendantNodes.Dequeue();
                foreach (MitaTreeNode childTreeNode in node.Nodes)
                {
                    descendantNodes.Enqueue(childTreeNode);
                }
                // A forked copy stands in for its root-level original; only the original matches.
                bool match = !node.Forked;

                // IsPassword is always compared; the other fields are compared only when the
                // meta-data sets them, so an entry with every field empty matches any node but a
                // forked copy with the same IsPassword.
                match &= (node.UIObjInfo.IsPassword == metaData.Identifier.IsPassword);
                if (!string.IsNullOrEmpty(metaData.Identifier.AutomationId))
                {
                    match &= (node.UIObjInfo.AutomationId == metaData.Identifier.AutomationId);
                }
                if (!string.IsNullOrEmpty(metaData.Identifier.ClassName))
                {
                    match &= (node.UIObjInfo.ClassName == metaData.Identifier.ClassName);
                }
                if (!string.IsNullOrEmpty(ControlTypeToString(metaData.Identifier.ControlType)))
                {
                    match &= (node.UIObjInfo.ControlType==ControlTypeToString(metaData.Identifier.ControlType));
                }
                                
                if (match)
                {
                    matchNodes.Add(node);
                    // Stops once a second match is found; the answer is already known to be
                    // ambiguous.
                    if(matchNodes.Count>1) break;
                }
            }

            if (matchNodes.Count == 1)
            {
                return matchNodes[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the names compared with UIObjInfo.ControlType; an unlisted value maps to empty,
        /// which then disables the control type check in MatchNode.
        /// </summary>
        private string ControlTypeToString(ControlTypeData controlType)
        {
            switch (controlType)
            {
                case ControlTypeData.Button:
                    return "Button";
                  
                case ControlTypeData.Calendar:
                    
                    return "Calendar";
                    
                case ControlTypeData.CheckBox:
                    
                    return "CheckBox";
                    
                case ControlTypeData.ComboBox:
                    
                    return "ComboBox";
                    
                case ControlTypeData.Custom:
                    
                    return "Custom";
                    
                case ControlTypeData.DataGrid:
                    
                    return "DataGrid";
                    
                case ControlTypeData.DataItem:
                    
                    return "DataItem";
                    
                case ControlTypeData.Document:
                    
                    return "Document";
                    
                case ControlTypeData.Edit:
                    
                    return "Edit";
                    
                case ControlTypeData.Group:
                    
                    return "Group";
                    
                case ControlTypeData.Header:
                    
                    return "Header";
                    
                case ControlTypeData.HeaderItem:
                    
                    return "HeaderItem";
                    
                case ControlTypeData.Hyperlink:
                    
                    return "Hyperlink";
                    
                case ControlTypeData.Image:
                    
                    return "Image";
                    
                case ControlTypeData.List:
                    
                    return "List";
                    
                case ControlTypeData.ListItem:
                    
                    return "ListItem";
                    
                case ControlTypeData.Menu:
                    
                    return "Menu";
                    
                case ControlTypeData.MenuBar:
                    
                    return "MenuBar";
                    
                case ControlTypeData.MenuItem:
                    
                    return "MenuItem";
                    
                case ControlTypeData.Pane:
                    
                    return "Pane";
                    
                case ControlTypeData.ProgressBar:
                    
                    return "ProgressBar";
                    
                case ControlTypeData.RadioButton:
                    
                    return "RadioButton";
                    
                case ControlTypeData.ScrollBar:
                    
                    return "ScrollBar";
                    
                case ControlTypeData.Separator:
                    
                    return "Separator";
                    
                case ControlTypeData.Slider:
                    
                    return "Slider";
                    
                case ControlTypeData.Spinner:
                    
                    return "Spinner";
                    
                case ControlTypeData.SplitButton:
                    
                    return "SplitButton";
                    
                case ControlTypeData.StatusBar:
                    
                    return "StatusBar";
                    
                case ControlTypeData.Tab:
                    
                    return "Tab";
                    
                case ControlTypeData.TabItem:
                    
                    return "TabItem";
                    
                case ControlTypeData.Table:
                    
                    return "Table";
                    
                case ControlTypeData.Text:
                    
                    return "Text";
                    
                case ControlTypeData.Thumb:
                    
                    return "Thumb";

                case ControlTypeData.TitleBar:
                    
                    return "TitleBar";

                case ControlTypeData.ToolBar:
                    
                    return "ToolBar";

                case ControlTypeData.ToolTip:
                    
                    return "ToolTip";

                case ControlTypeData.Tree:
                    
                    return "Tree";

                case ControlTypeData.TreeItem:

                    return "TreeItem";
                    
                case ControlTypeData.Window:
                    
                    return "Window";


                default:
                    return string.Empty;

            }
        }

        private MitaTreeNode CreateNode(ControlMetaDataType metaData)
        {
            // A null UI object marks the node as a placeholder; RemoveAllEmptyNodes and FindNode
            // depend on this.
            MitaTreeNode retVal = new MitaTreeNode(null);
            retVal.FriendlyName = metaData.ID;
            retVal.Text = metaData.ID;
            retVal.IsExist = false;
            retVal.IsNew = true;

            // The empty string fills the field that the meta-data has no value for.
            UIObjXMLInfo uiObjXMLInfo = new UIObjXMLInfo(metaData.Identifier.Name, metaData.Identifier.ClassName, ControlTypeToString(metaData.Identifier.ControlType), metaData.Identifier.AutomationId, metaData.Identifier.FormsId, metaData.Identifier.AccessKey, "", metaData.Identifier.IsPassword);
            retVal.UIObjInfo = uiObjXMLInfo;

            return retVal;
        }

        private void RemoveAllEmptyNodes()
        {
            // Nodes are copied to a list first, since removing from the collection while
            // enumerating it would throw.
            List<MitaTreeNode> nodes = new List<MitaTreeNode>();
            foreach (MitaTreeNode mitaNode in treeView.Nodes)
            {
                nodes.Add(mitaNode);
            }
            foreach (MitaTreeNode mitaNode in nodes)
            {
                // A placeholder is removed with its whole subtree; live nodes are searched
                // recursively.
                if (mitaNode.UIObject == null)
                {
                    treeView.Nodes.Remove(mitaNode);
                }
                else
                {
                    RemoveEmptyNodes(mitaNode);
                }
            }
        }

        private void RemoveEmptyNodes(MitaTreeNode node)
        {
            List<MitaTreeNode> nodes = new List<MitaTreeNode>();
            foreach (MitaTreeNode mitaNode in node.Nodes)
            {
                nodes.Add(mitaNode);
            }
            foreach (MitaTreeNode mitaNode in nodes)
            {
                if (mitaNode.UIObject == null)
                {
                    node.Nodes.Remove(mitaNode);
                }
                else
                {
                    RemoveEmptyNodes(mitaNode);
                }
            }
        }
    }
}
