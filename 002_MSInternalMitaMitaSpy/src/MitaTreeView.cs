using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Collections;


namespace MS.Internal.Mita.MitaSpy
{
    public class MitaTreeView : TreeView
    {
        #region Internal Types

        /// <summary>
        /// A node state will set and get through this type
        /// </summary>
        internal enum StateImageIndex
        {
            /// <summary>
            /// The values are positions in StateImageList, so their order must match the order the
            /// images are added in the constructor.
            /// </summary>
            UncheckedState = 0,
            CheckedState = 1,
            DisabledState = 2,
        }

        #endregion Internal Types

        #region Constructors

        /// <summary>
        /// Creates a new instance of MitaTreeView.
        /// </summary>
        public MitaTreeView()
        {
            // Initialize the expanding menu items
            EventHandler eventSelected = new EventHandler(Event_Selected);
            MenuItem[] events = new MenuItem[]
            {
                new EventMenuItem(SR.Get("ContentLoadedMenuItemText"), ContentLoadedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("ElementAddedMenuItemText"), ElementAddedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("ElementRemovedMenuItemText"), ElementRemovedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("FocusAcquiredMenuItemText"), FocusAcquiredReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("MenuOpenedMenuItemText"), MenuOpenedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("PropertyChangedMenuItemText"), PropertyChangedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("ToolTipClosedMenuItemText"), ToolTipClosedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("ToolTipOpenedMenuItemText"), ToolTipOpenedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("WindowClosedMenuItemText"), WindowClosedReporter.Factory, eventSelected),
                new EventMenuItem(SR.Get("WindowOpenedMenuItemText"), WindowOpenedReporter.Factory, eventSelected)
            };

            // Initialize the context menu, including adding all new items
            MenuItem[] allItems = new MenuItem[]
            {
                new MenuItem(SR.Get("FriendlyNameMenuItemText"), new EventHandler(FriendlyName_Click)),
                new MenuItem("-"),
                new MenuItem(SR.Get("RefreshMenuItemText"), new EventHandler(Refresh_Click), Shortcut.F5),
                new MenuItem(SR.Get("ScreenshotMenuItemText"), new EventHandler(Screenshot_Click)),
                new MenuItem(SR.Get("ExpandAllMenuItemText"), new EventHandler(ExpandAll_Click)),
                new MenuItem(SR.Get("PopulateAllMenuItemText"), new EventHandler(PopulateAll_Click)),
                new MenuItem(SR.Get("FindMenuItemText"), new EventHandler(Find_Click)),
                new MenuItem(SR.Get("EventsMenuItemText"), events),
                new MenuItem(SR.Get("ForkOrUnForkMenuItemText"), new EventHandler(ForkOrUnFork_Click)),
                new MenuItem("-"),
                new MenuItem(SR.Get("SelectAllValidItemText"), new EventHandler(SelectAllValidNode_Click)),
                new MenuItem(SR.Get("DeselectAllValidItemText"), new EventHandler(DeselectAllValidNode_Click))
            };
            ContextMenu = new ContextMenu();
            ContextMenu.MenuItems.AddRange(allItems);
            
            // Image order matters: index 0 unchecked, 1 checked, 2 disabled, matching the
            // StateImageIndex values; the tree's own checkboxes are not used, the state image
            // drawn here stands for the check.
            StateImageList = new ImageList();
            StateImageList.Images.Add(ImageResource.uncheckedState);
            StateImageList.Images.Add(ImageResource.checkedState);
            StateImageList.Images.Add(ImageResource.disabledState);

            // The queue is taken from the form, so the form's queue must exist before this tree is
            // constructed.
            workQueue = MitaSpyForm.WorkQueue;
            // Both work items are built once and re-enqueued each time, so every BeginUpdate
            // queued here is paired with the same shared end item.
            beginUpdateWorkItem = new CallbackWorkItem(workQueue, new ThreadStart(AsyncBeginUpdate));
            endUpdateWorkItem = new CallbackWorkItem(workQueue, new ThreadStart(AsyncEndUpdate));

            // Selecting or expanding a node triggers population, so a node's children are loaded
            // lazily on first use.
            BeforeSelect += new TreeViewCancelEventHandler(MitaTreeView_StartPopulation);
            BeforeExpand += new TreeViewCancelEventHandler(MitaTreeView_StartPopulation);
            MouseClick += new MouseEventHandler(MitaTreeView_MouseClick);
            KeyDown += new KeyEventHandler(MitaTreeView_KeyDown);
        }

        #endregion Constructors

        #region Internal/Public Methods

        /// <summary>
        /// Initialize() is called after the name table is loaded and stores the tree condition.
        /// </summary>
        public void Initialize(UICondition treeCondition)
        {
            Validate.ArgumentNotNull(treeCondition, "treeCondition");

            this.treeCondition = treeCondition;
        }

        /// <summary>
        /// Building the tree for the process is queued, so it happens on the work queue rather than
        /// on this call.
        /// </summary>
        public void InitializeProcess(int processID)
        {
            WorkQueue.Enqueue(
                new TreeViewInitializationWorkItem(this, processID, WorkQueue)
            );
        }

        /// <summary>
        /// Each root is populated and expanded before the metadata work items, so import and apply
        /// see the loaded nodes; both run at low priority so they follow the population items
        /// already queued.
        /// </summary>
        public void InitializeMetaDataAndApplyMetaData(string metaDataFileName)
        {
            foreach (MitaTreeNode node in Nodes)
            {
                // Setting SelectedNode fires BeforeSelect, which may queue its own population
                // before the full population queued next.
                SelectedNode = node;
                PopulateAndExpandSelectedNode();
            }

            WorkQueue.Enqueue(
                new ImportMetaDataFromFileWorkItem(this, metaDataFileName, WorkQueue),
                WorkItemPriority.Low
            );

            WorkQueue.Enqueue(
                new ApplyMetaDataWorkItem(this, WorkQueue),
                WorkItemPriority.Low
            );
        }
        /// <summary>
        /// Finds a UI object by building its ancestor path and letting a queued search walk the
        /// tree from the root of its top-level window (the first root if none is). With no tree,
        /// or for the desktop itself, nothing is searched.
        /// </summary>
        public void FindInTree(UIObject uiObject)
        {
            Validate.ArgumentNotNull(uiObject, "uiObject");

            // To find a particular UIObject we need a search; walk ancestors and push
            Stack<UIObject> uiObjects = new Stack<UIObject>();

            Trace.WriteLine("Trying to find; " + uiObject.ToString(), "FindInTree");

            // The target is pushed first and each ancestor after it, so the stack pops from the
            // outermost ancestor down to the target itself.
            uiObjects.Push(uiObject);

            foreach (UIObject ancestor in new UIAncestors<UIObject>(uiObject, TreeCondition, UIObject.Factory))
            {
                Trace.WriteLine(" Ancestor;" + ancestor.ToString(), "FindInTree");
                uiObjects.Push(ancestor);
            }

            // There is always a desktop UI node on top of the stack, therefore pop it off
            uiObjects.Pop();
            if (Nodes.Count == 0 || uiObjects.Count == 0)
            {
                return;
            }
            // The next one is the top-level window: the search starts at its root node.
            MitaTreeNode root = (MitaTreeNode)Nodes[0];
            foreach (MitaTreeNode node in Nodes)
            {
                if (uiObjects.Peek().Equals(node.UIObject))
                {
                    root = node;
                    uiObjects.Pop();
                    break;
                }
            }
            if (uiObjects.Count == 0)
            {
                SelectedNode = root;
                return;
            }

            // Drawing stays suspended until endUpdateWorkItem runs; its low priority places it
            // after the search work.
            BeginUpdate();

            WorkQueue.Enqueue(
                new SearchWorkItem(WorkQueue, root, uiObjects)
            );

            WorkQueue.Enqueue(
                endUpdateWorkItem,
                WorkItemPriority.Low
            );
        }

        #endregion Internal/Public Methods

        #region Private/Protected Methods

        /// <summary>
        /// Force a Populate and Expand on the selected node.
        /// </summary>
        internal void PopulateAndExpandSelectedNode()
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;

            if (mitaTreeNode != null)
            {
                // Populate it first, then expand the node after populating successfully
                BeginUpdate();

                // A depth of -1 is passed for a full population, unlike the 1 used when a single
                // node is selected or expanded.
                WorkQueue.Enqueue(
                    new PopulationWorkItem(WorkQueue, mitaTreeNode, -1)
                );

                // Expanding is queued at low priority so it runs after the population has filled
                // the node.
                WorkQueue.Enqueue(
                    new ExpandTreeNodeWorkItem(WorkQueue, this, mitaTreeNode),
                    WorkItemPriority.Low
                );

                WorkQueue.Enqueue(
                    endUpdateWorkItem,
                    WorkItemPriority.Low
                );
            }
        }

        /// <summary>
        /// Applies the friendly name to a node
        /// </summary>
        internal void SetFriendlyName()
        {
            // Shows the friendly name dialog for the selected node, as the menu item does.
            FriendlyName_Click(null, null);
        }

        /// <summary>
        /// Raises the check events for a node and toggles its state in between, letting BeforeCheck
        /// handlers cancel the change. A null node does nothing.
        /// </summary>
        internal void OnCustomizedCheck(MitaTreeNode node, TreeViewAction treeViewAction)
        {
            if (node == null)
            {
                return;
            }

            TreeViewCancelEventArgs e = new TreeViewCancelEventArgs(
                node,
                false, 
                treeViewAction);
            
            // Base TreeView check events are raised by hand because the check state lives in
            // StateImageIndex, not in the node's Checked property.
            OnBeforeCheck(e);

            if (e.Cancel == true)
            {
                return;
            }
            
            //change tree node state
            ChangeNodeState(node);

            TreeViewEventArgs tve = new TreeViewEventArgs(node, treeViewAction);

            OnAfterCheck(tve);
        }

        /// <summary>
        /// Same as the toggling overload, but sets a given state instead of flipping it.
        /// </summary>
        internal void OnCustomizedCheck(
            MitaTreeNode node, 
            StateImageIndex newState, 
            TreeViewAction treeViewAction)
        {
            if ( node == null )
            {
                return;
            }

            TreeViewCancelEventArgs e = new TreeViewCancelEventArgs(
                node,
                false, 
                treeViewAction);
            
            OnBeforeCheck(e);

            if (e.Cancel == true)
            {
                return;
            }
            
            //change tree node state
            ChangeNodeState(node, newState);

            TreeViewEventArgs tve = new TreeViewEventArgs(node, treeViewAction);

            OnAfterCheck(tve);
        }

        /// <summary>
        /// Sets the state on a node and on every descendant already in the tree, but for disabled
        /// ones; children not yet populated are not reached.
        /// </summary>
        private void CheckSubTreeNode(MitaTreeNode node, StateImageIndex nodeChecked)
        {
            if (node == null)
            {
                return;
            }

            // Each node raises its own check events, so a cancelled BeforeCheck skips that node
            // but its children are still visited.
            if (node.StateImageIndex != (int)StateImageIndex.DisabledState)
            {
                OnCustomizedCheck(node, nodeChecked, TreeViewAction.Unknown);
            }

            // Recursion to check all child node 
            foreach (MitaTreeNode childNode in node.Nodes)
            {
                CheckSubTreeNode(childNode, nodeChecked);
            }
            
        }

        /// <summary>
        /// Runs on the work queue thread, so BeginUpdate is marshalled to the UI thread with
        /// Invoke, which blocks until it has run.
        /// </summary>
        private void AsyncBeginUpdate()
        {
            ThreadStart beginUpdate = delegate
            {
                BeginUpdate();
            };

            Invoke(beginUpdate);
        }

        private void AsyncEndUpdate()
        {
            ThreadStart endUpdate = delegate
            {
                EndUpdate();
            };

            Invoke(endUpdate);
        }

        /// <summary>
        /// OnBeforePopulationWorkItemChanged
        /// </summary>
        /// <param name="e"></param>
        internal void OnBeforePopulationWorkItemChanged(PopulationWorkItemEventArgs e)
        {
            if (BeforePopulationWorkItemChanged != null)
            {
                BeforePopulationWorkItemChanged(this, e);
            }
        }

        /// <summary>
        /// OnPopulationWorkItemChanged.
        /// </summary>
        internal void OnPopulationWorkItemChanged(PopulationWorkItemEventArgs e)
        {
            if (PopulationWorkItemChanged != null)
            {
                PopulationWorkItemChanged(this, e);
            }
        }

        /// <summary>
        /// OnAfterPopulationWorkItemChanged.
        /// </summary>
        internal void OnAfterPopulationWorkItemChanged(PopulationWorkItemEventArgs e)
        {
            if (AfterPopulationWorkItemChanged != null)
            {
                AfterPopulationWorkItemChanged(this, e);
            }
        }

        internal void OnMetaDataExtractorError(PopulationWorkItemEventArgs e)
        {
            if (MetaDataExtractorError != null)
            {
                MetaDataExtractorError(this, e);
            }
        }

        /// <summary>
        /// Toggles only between checked and unchecked; a disabled node, or any other index, is left
        /// as it is.
        /// </summary>
        private void ChangeNodeState(MitaTreeNode mitaTreeNode)
        {
            if (mitaTreeNode == null)
            {
                return;
            }
            else if (mitaTreeNode.StateImageIndex == (int)StateImageIndex.CheckedState)
            {
                 mitaTreeNode.StateImageIndex=(int)StateImageIndex.UncheckedState;
            }
            else if (mitaTreeNode.StateImageIndex == (int)StateImageIndex.UncheckedState)
            {
                mitaTreeNode.StateImageIndex = (int)StateImageIndex.CheckedState;  
            }
        }

        /// <summary>
        /// Sets any state with no check, so callers can also give the disabled state.
        /// </summary>
        private void ChangeNodeState(MitaTreeNode mitaTreeNode, StateImageIndex newState)
        {
            if (mitaTreeNode == null)
            {
                return;
            }
            
            mitaTreeNode.StateImageIndex = (int)newState;
            
        }

        /// <summary>
        /// A checked node shows the ID that export will use: friendly name, else automation ID,
        /// else an error text in the error color. An unchecked node shows the friendly name or
        /// "'Name' - ClassName".
        /// </summary>
        private void UpdateTreeNodeText(MitaTreeNode mitaTreeNode)
        { 
            // A node in the disabled state matches neither branch and keeps its text.
            if (mitaTreeNode.StateImageIndex == (int)StateImageIndex.CheckedState)
            {
                if (!string.IsNullOrEmpty(mitaTreeNode.FriendlyName))
                {
                    mitaTreeNode.Text = mitaTreeNode.FriendlyName;
                }
                else if (!string.IsNullOrEmpty(mitaTreeNode.UIObject.AutomationId))
                {
                    mitaTreeNode.Text = mitaTreeNode.UIObject.AutomationId;
                }
                else
                {
                    mitaTreeNode.Text = SR.Get("NoAutomationIdSpecifiedErrorText");
                    mitaTreeNode.ForeColor = MitaSpyConstants.NoAutomationIdErrorColor;
                    mitaTreeNode.ToolTipText = SR.Get("NoAutomationIdSpecifiedErrorText");
                }
            }
            else if (mitaTreeNode.StateImageIndex == (int)StateImageIndex.UncheckedState)
            {
                if (!string.IsNullOrEmpty(mitaTreeNode.FriendlyName))
                {
                    mitaTreeNode.Text = mitaTreeNode.FriendlyName;
                }
                else
                {
                    mitaTreeNode.Text = string.Format(
                            CultureInfo.InstalledUICulture,
                            "'{0}' - {1}",
                            mitaTreeNode.UIObject.Name,
                            mitaTreeNode.UIObject.ClassName
                        );
                }
            }
        }

        /// <summary>
        /// Event handler for the MouseClick event of the MitaTreeView
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">MouseEventArgs</param>
        /// <remarks>
        /// This is the only way we can do user input for the tree nodes without 
        /// having to manually overwrite the nodes themselves.
        /// </remarks>
        private void MitaTreeView_MouseClick(object sender, MouseEventArgs e)
        {
            // Left-click on the state image checks and unchecks nodes
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Check for mouse to node selection
                TreeViewHitTestInfo hitTestInfo = HitTest(e.X, e.Y);
                // Only clicks on the state image change the check; clicks on the label or the
                // expander do not.
                if (hitTestInfo.Location == TreeViewHitTestLocations.StateImage)
                {
                    OnCustomizedCheck(hitTestInfo.Node as MitaTreeNode, TreeViewAction.ByMouse);
                }
            }
            // Right-click selects the node under the mouse for the context menu
            else if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Make sure that the label is the one right-clicked before setting as selected
                TreeViewHitTestInfo hitTestInfo = HitTest(e.X, e.Y);
                // Right-clicks off the label leave the selection alone, so the context menu acts
                // on the node that was already selected.
                if (hitTestInfo.Location == TreeViewHitTestLocations.Label)
                {
                    SelectedNode = hitTestInfo.Node;
                }
            }
        }

        /// <summary>
        /// Event handler for the KeyDown event of the MitaTreeView
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">KeyEventArgs</param>
        /// <remarks>
        /// This is the only way we can do user input for the tree nodes without 
        /// having to manually overwrite the nodes themselves.
        /// </remarks>
        private void MitaTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            if (mitaTreeNode == null)
            {
                return;
            }

            // Using space to check nodes
            if (e.KeyCode == Keys.Space)
            {
                // Space toggles the selected node the same way a click on the state image does.
                OnCustomizedCheck(mitaTreeNode, TreeViewAction.ByKeyboard);
            }
        }

        /// <summary>
        /// Override for TreeView to catch the actual check event.
        /// </summary>
        /// <param name="e">TreeViewEventArgs</param>
        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            // Base handlers run first so subscribers see the event before the node text is
            // updated.
            base.OnAfterCheck(e);

            MitaTreeNode mitaTreeNode = e.Node as MitaTreeNode;
            if (mitaTreeNode == null)
            {
                return;
            }

            // Apply the same state to the root nodes sharing the friendly name of a forked node
            if (mitaTreeNode.Forked)
            {
                foreach (MitaTreeNode node in Nodes)
                {
                    // Two null friendly names compare equal, so roots without a friendly name also
                    // match a forked node without one.
                    if (node.FriendlyName == mitaTreeNode.FriendlyName)
                    {
                        OnCustomizedCheck(node, (StateImageIndex)mitaTreeNode.StateImageIndex, TreeViewAction.Unknown);
                    }
                }
            }

            UpdateTreeNodeText(mitaTreeNode);

        }

        /// <summary>
        /// Event handler for population of a node for before select and expand events
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">TreeViewCancelEventArgs</param>
        private void MitaTreeView_StartPopulation(object sender, TreeViewCancelEventArgs e)
        {
            // With Scroll Lock on, selecting and expanding no longer populate nodes, so the tree
            // can be browsed without querying the target application.
            if (Keyboard.Instance.GetKeyState(Keyboard.LockKey.ScrollLock) == Keyboard.KeyState.On)
            {
                return;
            }

            MitaTreeNode mitaTreeNode = e.Node as MitaTreeNode;
            if (mitaTreeNode != null)
            {
                // Nodes already marked VeryClean are not populated again.
                if (mitaTreeNode.NodeState != MitaTreeNodeState.VeryClean)
                {
                    workQueue.Enqueue(new PopulationWorkItem(workQueue, mitaTreeNode, 1));
                }
            }
        }

        /// <summary>
        /// Event handler for refreshing a node
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void Refresh_Click(object sender, EventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            if (mitaTreeNode != null)
            {
                // The node is marked Dirty before it is queued, so its population is not skipped.
                mitaTreeNode.NodeState = MitaTreeNodeState.Dirty;

                // Unlike the other commands, BeginUpdate is queued here and runs on the work
                // thread through AsyncBeginUpdate.
                WorkQueue.Enqueue(beginUpdateWorkItem);

                workQueue.Enqueue(new PopulationWorkItem(workQueue, mitaTreeNode, 1));

                WorkQueue.Enqueue(
                    endUpdateWorkItem, 
                    WorkItemPriority.Low
                );
            }
        }

        /// <summary>
        /// Repopulates the selected node when the structure of the observed UI changes
        /// and no other work is pending.
        /// </summary>
        public void OnStructureChangedEventHandler(object sender, StructureChangedEventArgs e)
        {
            // Structure events come in on an automation thread. Events that arrive while work is
            // still pending are dropped, so a burst of changes leads to one refresh.
            if (this.WorkQueue.IsEmpty())
            {
                ThreadStart workQueueStart = delegate
                {
                    MitaTreeNode treeNode = SelectedNode as MitaTreeNode;
                    if (treeNode != null)
                    {
                        treeNode.NodeState = MitaTreeNodeState.Dirty;

                        // Both the update suspension and the queueing run on the UI thread through
                        // Invoke, as the tree is only touched there.
                        BeginUpdate();

                        // The whole tree is built again for the stored process ID before the
                        // selected node is fully populated again.
                        this.WorkQueue.Enqueue(new TreeViewInitializationWorkItem(this, m_processID, WorkQueue));
                        workQueue.Enqueue(new PopulationWorkItem(workQueue, treeNode, -1));

                        this.WorkQueue.Enqueue(
                            endUpdateWorkItem,
                            WorkItemPriority.Low
                        );

                        if (Settings.Instance.IdentifyUIObj)
                        {
                            this.WorkQueue.Enqueue(
                                new IdentifyWorkItem(WorkQueue, this)
                            );
                        }
                    }
                };

                Invoke(workQueueStart);
            }
        }

        /// <summary>
        /// Event handler for Screenshot of a node
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void Screenshot_Click(object sender, EventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            // The screenshot is taken only while the element still exists; the image stays on the
            // clipboard after the tool exits.
            if (mitaTreeNode != null && mitaTreeNode.IsExist)
            {
                Clipboard.SetDataObject(mitaTreeNode.UIObject.GetImage(), true);
            }
        }

        /// <summary>
        /// Event handler for expanding a node
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void ExpandAll_Click(object sender, EventArgs e)
        {
            PopulateAndExpandSelectedNode();
        }

        /// <summary>
        /// Event handler for a populating a node
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void PopulateAll_Click(object sender, EventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            if (mitaTreeNode != null)
            {
                BeginUpdate();

                workQueue.Enqueue(new PopulationWorkItem(workQueue, mitaTreeNode, -1));

                WorkQueue.Enqueue(
                    endUpdateWorkItem, 
                    WorkItemPriority.Low
                );
            }
        }

        /// <summary>
        /// Event handler for find a UI object in tree
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void Find_Click(object sender, EventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            if (mitaTreeNode != null)
            {
                // ConditionForm is a shared instance, so the last condition entered is kept
                // between searches.
                ConditionForm conditionForm = ConditionForm.Instance;
                
                if (conditionForm.ShowDialog() == DialogResult.OK)
                {
                    BeginUpdate();

                    workQueue.Enqueue(
                        new IndicationWorkItem(WorkQueue, mitaTreeNode, conditionForm.Condition)
                    );

                    WorkQueue.Enqueue(
                        endUpdateWorkItem, 
                        WorkItemPriority.Low
                    );
                }
            }
        }

        /// <summary>
        /// Event handler for create a friendly name of a node
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void FriendlyName_Click(object sender, EventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            if (mitaTreeNode != null)
            {
                FriendlyNameForm friendlyNameForm = new FriendlyNameForm(mitaTreeNode);

                if (friendlyNameForm.ShowDialog() == DialogResult.OK)
                {
                    // Only an OK result changes the name; the text is refreshed at once so the
                    // label shows the new name.
                    mitaTreeNode.FriendlyName = friendlyNameForm.FriendlyName;
                    UpdateTreeNodeText(mitaTreeNode);
                }
            }
        }

        /// <summary>
        /// Event handler for forks nodes of a node
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void ForkOrUnFork_Click(object sender, EventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            if (mitaTreeNode != null)
            {
                BeginUpdate();
                
                WorkQueue.Enqueue(
                    new TreeViewForkOrUnForkNodeWorkItem(this, mitaTreeNode, WorkQueue),
                    WorkItemPriority.Low
                );

                WorkQueue.Enqueue(
                    endUpdateWorkItem, 
                    WorkItemPriority.Low
                );
            }
        }

        /// <summary>
        /// Event handler for an event_Selected
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void Event_Selected(object sender, EventArgs e)
        {
            MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
            if (mitaTreeNode != null)
            {
                EventMenuItem eventMenuItem = sender as EventMenuItem;
                if (eventMenuItem != null)
                {
                    // Each menu item carries its own reporter factory, so the event kind comes
                    // from the clicked item and one handler serves them all.
                    Events events = new Events(eventMenuItem.ReporterFactory.Create(mitaTreeNode.UIObject));
                    events.Show();
                }
            }
        }

        /// <summary>
        /// Event handler for checking all valid nodes
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void SelectAllValidNode_Click(object sender, EventArgs e)
        {
            CheckSubTreeNode(SelectedNode as MitaTreeNode, StateImageIndex.CheckedState);
        }

        /// <summary>
        /// Event handler for unchecking all nodes
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">EventArgs</param>
        private void DeselectAllValidNode_Click(object sender, EventArgs e)
        {
            CheckSubTreeNode(SelectedNode as MitaTreeNode, StateImageIndex.UncheckedState);
        }

        /// <summary>
        /// Dispose unmanaged and managed resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Clearing the field makes WorkQueue return null, so handlers that run after disposal
            // will throw.
            workQueue = null;

            base.Dispose(disposing);
        }

        #endregion Private/Protected Methods

        #region Properties

        /// <summary>
        /// Provides the WorkQueue
        /// </summary>
        public WorkQueue WorkQueue
        {
            get { return workQueue; }
        }

        /// <summary>
        /// Provides the TreeCondition
        /// </summary>
        public UICondition TreeCondition
        {
            get { return treeCondition; }
        }

        /// <summary>
        /// Provides the SelectedUIObject
        /// </summary>
        public UIObject SelectedUIObject
        {
            get
            {
                MitaTreeNode mitaTreeNode = SelectedNode as MitaTreeNode;
                if (mitaTreeNode != null)
                {
                    return mitaTreeNode.UIObject;
                }

                return null;
            }
        }

        public ApplicationMetaDataType MetaData
        {
            get { return metaData; }
            set { metaData = value; }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Adds or removes the structure handler on a root only when real-time extraction is on;
        /// roots that no longer exist are skipped.
        /// </summary>
        public void RootNodesChanged(MitaTreeNode rootNode, bool add)
        {
            if (!rootNode.IsExist)
            {
                return;
            }

            if (MitaSpyForm.Instance.RealTimeExtractionEnabled)
            {
                if (add)
                {
                    // The handler covers Descendants, so any change below the root raises
                    // OnStructureChangedEventHandler.
                    Automation.AddStructureChangedEventHandler(
                        rootNode.UIObject.AutomationElement,
                        TreeScope.Descendants,
                        new StructureChangedEventHandler(OnStructureChangedEventHandler)
                    );
                }
                else
                {
                    // Removal passes a new delegate for the same method and target, which UI
                    // Automation matches to the one added earlier.
                    Automation.RemoveStructureChangedEventHandler(
                        rootNode.UIObject.AutomationElement,
                        new StructureChangedEventHandler(OnStructureChangedEventHandler)
                    );
                }
            }
        }
        #endregion Events

        #region Custom Events

        /// <summary>
        /// Custom PopulationWorkItemEventHandler
        /// </summary>
        public event PopulationWorkItemEventHandler BeforePopulationWorkItemChanged;

        /// <summary>
        /// Custom PopulationWorkItemEventHandler
        /// </summary>
        public event PopulationWorkItemEventHandler PopulationWorkItemChanged;

        /// <summary>
        /// Custom PopulationWorkItemEventHandler
        /// </summary>
        public event PopulationWorkItemEventHandler AfterPopulationWorkItemChanged;

        /// <summary>
        /// Custom PopulationWorkItemEventHandler
        /// </summary>
        public event PopulationWorkItemEventHandler MetaDataExtractorError;

        /// <summary>
        /// Process ID
        /// </summary>
        public int ProcessID
        {
            get { return m_processID; }
            set { m_processID = value; }
        }

        /// <summary>
        /// Process Name
        /// </summary>
        public string ProcessName
        {
            get { return m_processName; }
            set { m_processName = value; }
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Reused across all operations that suspend drawing; see the constructor.
        /// </summary>
        private WorkItem beginUpdateWorkItem;
        private WorkItem endUpdateWorkItem;

        private WorkQueue workQueue;
        private UICondition treeCondition;

        private ApplicationMetaDataType metaData; // A copy of the app meta data resulting from this tree

        private int m_processID;
        private string m_processName;

        #endregion Private Fields
   }
}
