using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Utilities;

namespace MS.Internal.Mita.MitaSpy
{
    internal static class MitaSpyConstants
    {
        // The extension filter for the test meta data file
        public static readonly string MetaFileExtensionFilter = "XML Document (*.xml)|*.xml";

        // The default extension when saving the meta data file
        public static readonly string MetaFileExtension = "xml";

        // The highlighter default color for UIObject bounding rectangle
        public static readonly Color HighLighterDefaultColor = Color.LemonChiffon;

        // The highlighter color for UIObject without an Automation ID and ClassName
        public static readonly Color NoAutomationIdErrorColor = Color.Red;
        
        // The spy tree's tree node color of which the node's UIObject can't be translated into an UIObject object.
        public static readonly Color UIObjectNotExistColor = Color.Gray;

        // The spy tree's tree node forked node's text color
        public static readonly Color FolkedTreeNodeColor = Color.DarkBlue;
    }
	/// <summary>
	/// The work item for extracting meta data of the AUT represented by the pass-in MitaTreeNode.
    /// This work item is meant to be used by MitaSpyForm to export the meta data only.
	/// </summary>

    public class ExtractAppMetaDataWorkItem : WorkItem
    {
        public ExtractAppMetaDataWorkItem(WorkQueue workQueue, MitaTreeView mitaTreeView, bool needCleanUp)
            : base(workQueue)
        {
            Validate.ArgumentNotNull(workQueue, "workQueue");
            Validate.ArgumentNotNull(mitaTreeView, "mitaTreeView");

            m_mitaTreeView = mitaTreeView;
            m_needCleanUp = needCleanUp;

            m_exportErrorCount = 0;
        }

        public override void Execute()
        {
            // Need to use "Invoke()" mechanism because the data needs to be retrieved from the tree-view.
            ThreadStart invokeTarget = delegate()
            {
                // No roots
                if (m_mitaTreeView.Nodes.Count == 0)
                {
                    return;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = MitaSpyConstants.MetaFileExtensionFilter;
                saveFileDialog.DefaultExt = MitaSpyConstants.MetaFileExtension;
                // Default MetaData file name is the AUT process name
                saveFileDialog.FileName = m_mitaTreeView.ProcessName;

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // User-input file path and name
                    string metaDataFileName = saveFileDialog.FileName;

                    StringBuilder metaDataXMLDoc = new StringBuilder();
                    // Application name should be the meta data file name,
                    // No extension but relative path csn be included.
                    metaDataXMLDoc.Append("<Application>");
                    metaDataXMLDoc.Append(System.Environment.NewLine);

                    // The name runs from the last '\' or '/' to the last '.': "C:\a\App.xml" and
                    // "/a/App.xml" both give "App".
                    int slashPos = metaDataFileName.LastIndexOfAny(new char[] { '\\', '/' });
                    int dotPos = metaDataFileName.LastIndexOf('.');
                    metaDataXMLDoc.Append("<Name>");
                    metaDataXMLDoc.Append(System.Security.SecurityElement.Escape(metaDataFileName.Substring(slashPos + 1, dotPos - slashPos - 1)));
                    metaDataXMLDoc.Append("</Name>");
                    metaDataXMLDoc.Append(System.Environment.NewLine);

                    metaDataXMLDoc.Append("<DefaultAutomationImpl>MITA11</DefaultAutomationImpl>");
                    metaDataXMLDoc.Append(System.Environment.NewLine);

                    metaDataXMLDoc.Append("<ProcessName>");
                    metaDataXMLDoc.Append(System.Security.SecurityElement.Escape(m_mitaTreeView.ProcessName));
                    metaDataXMLDoc.Append("</ProcessName>");
                    metaDataXMLDoc.Append(System.Environment.NewLine);

                    // The top node, usually a New Window (while iterating UIObjInfo is null) or App process.
                    // This top node should never be an UIObject that can also be found somewhere in the tree.
                    metaDataXMLDoc.Append("<ChildControls>");
                    metaDataXMLDoc.Append(System.Environment.NewLine);

                    // Can't use recursive method here because the MitaTree's nodes collection may contains mupltiple roots.
                    foreach (MitaTreeNode currentNode in m_mitaTreeView.Nodes)
                    {
                        // The leading space count for the XML format meta data write-out start with 4 spaces.
                        metaDataXMLDoc.Append(GenerateXMLContent(currentNode, 4));
                    }

                    metaDataXMLDoc.Append("</ChildControls>");
                    metaDataXMLDoc.Append(System.Environment.NewLine);
                    metaDataXMLDoc.Append("</Application>");
                    metaDataXMLDoc.Append(System.Environment.NewLine);

                    // The user can abandon the export when checks failed; answering No cleans up
                    // without writing a file.
                    if (m_exportErrorCount > 0)
                    {
                        DialogResult dr = MessageBox.Show(SR.Get("ExportErrorTextErrorOccured", m_exportErrorCount),
                        SR.Get("GeneralWarningDialogTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                        if (dr == DialogResult.No)
                        {
                            CleanUp();
                            return;
                        }
                    }

                    string metaDataStr = metaDataXMLDoc.ToString();

                    try
                    {
                        // Write meta data to a file
                        using (StreamWriter sw = new StreamWriter(metaDataFileName))
                        {
                            sw.Write(metaDataStr);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failed to write to the file
                        MessageBox.Show(SR.Get("ExportErrorTextSaveFileFailed", metaDataFileName, ex.ToString())
                            , SR.Get("GeneralErrorDialogTitle")
                            , MessageBoxButtons.OK, MessageBoxIcon.Error);
                        CleanUp();
                        return;
                    }

                    // Successfully saved to the file
                    MessageBox.Show(SR.Get("ExportSuccessfullyText"
                        , metaDataFileName)
                        , string.Empty
                        , MessageBoxButtons.OK);
                }

                CleanUp();
            };
            // The whole export, including the dialogs, runs on the tree view's thread, and this
            // worker is blocked until it finishes.
            m_mitaTreeView.Invoke(invokeTarget);
        }

        /// <summary>
        /// Generate the XML format meta data for a tree node.
        /// </summary>
        protected string GenerateXMLContent(MitaTreeNode node, int leadingSpaceCount)
        {
            Validate.ArgumentNotNull(node, "node");

            StringBuilder metaData = new StringBuilder();

            // The checked state image marks a checked node. An unchecked node writes no element
            // of its own, but its children are still visited at the same indent, so checked
            // descendants move up to the nearest checked ancestor.
            if (node.StateImageIndex == (int)MitaTreeView.StateImageIndex.CheckedState)
            {
                // Check the node's compliance first and count the errors
                CheckMitaTreeNodeCompliance(node);

                string metaDataId;
                if (!string.IsNullOrEmpty(node.FriendlyName))
                {
                    metaDataId = node.FriendlyName;
                }
                else if (node.UIObjInfo != null)
                {
                    // The  Id we desire for the meta data only if:
                    // the node doesn't have a friendly name and automation Id is a none empty string.
                    metaDataId = node.UIObjInfo.AutomationId;
                }
                else
                {
                    metaDataId = string.Empty;
                }

                // If the checked node is forked or root node, a Component="true" is needed
                metaData.Append(GenerateSpacesString(leadingSpaceCount));
                // The ID may be empty when the node has neither a friendly name nor object info.
                metaData.Append(string.Format("<ControlMetaData ID=\"{0}\">", System.Security.SecurityElement.Escape(metaDataId)));
                metaData.Append(Environment.NewLine);

                if (node.IsRoot || node.Forked)
                {
                    metaData.Append(GenerateSpacesString(leadingSpaceCount + 4));
                    metaData.Append("<Component>true</Component>");
                    metaData.Append(Environment.NewLine);
                }

                metaData.Append(GenerateSpacesString(leadingSpaceCount + 4));
                metaData.Append("<Identifier>");
                metaData.Append(Environment.NewLine);

                // If the node has an automation Id, we always write it to the Meta data
                bool targetCompliant = false;
                // An automation id makes the target compliant, and then ClassName is left out.
                if (node.UIObjInfo != null && !string.IsNullOrEmpty(node.UIObjInfo.AutomationId))
                {
                    metaData.Append(GenerateSpacesString(leadingSpaceCount + 8));
                    metaData.Append("<AutomationId>");
                    metaData.Append(System.Security.SecurityElement.Escape(node.UIObjInfo.AutomationId));
                    metaData.Append("</AutomationId>");
                    metaData.Append(Environment.NewLine);
                    targetCompliant = true;
                }

                // Track - The same as RegressionRun, only use ClassName when ever AutomationId fails.
                if (node.UIObjInfo != null && !string.IsNullOrEmpty(node.UIObjInfo.ClassName) && !targetCompliant)
                {
                    metaData.Append(GenerateSpacesString(leadingSpaceCount + 8));
                    metaData.Append("<ClassName>");
                    metaData.Append(System.Security.SecurityElement.Escape(node.UIObjInfo.ClassName));
                    metaData.Append("</ClassName>");
                    metaData.Append(Environment.NewLine);
                }

                // Write ControlType if it exists
                if (node.UIObjInfo != null && !string.IsNullOrEmpty(node.UIObjInfo.ControlType))
                {
                    metaData.Append(GenerateSpacesString(leadingSpaceCount + 8));
                    metaData.Append("<ControlType>");
                    metaData.Append(node.UIObjInfo.ControlType);
                    metaData.Append("</ControlType>");
                    metaData.Append(Environment.NewLine);
                }

                if (node.UIObjInfo != null && node.UIObjInfo.IsPassword)
                {
                    metaData.Append(GenerateSpacesString(leadingSpaceCount + 8));
                    metaData.Append("<IsPassword>true</IsPassword>");
                    metaData.Append(Environment.NewLine);
                }

                metaData.Append(GenerateSpacesString(leadingSpaceCount + 4));
                metaData.Append("</Identifier>");
                metaData.Append(Environment.NewLine);

                metaData.Append(GenerateSpacesString(leadingSpaceCount + 4));
                metaData.Append("<ChildControls>");
                metaData.Append(Environment.NewLine);
            }

            // If current node is forked, we need to get all the child node of the same node from the top level
            MitaTreeNode linkedSameNode = null;
            if (node.Forked)
            {
                // The result is null when no root matches, and the node's own children are used
                // instead.
                linkedSameNode = GetLinkedNode(node);
            }

            // Treat the forked node's counter part in the tree view as its forked substitution
            MitaTreeNode fromNode = (linkedSameNode == null) ? node : linkedSameNode;

            // Recursively go through the node's children to collect the writable child meta data
            foreach (MitaTreeNode childNode in fromNode.Nodes)
            {
                // Children of a checked node sit inside its ChildControls element. For a node at
                // indent 4, ChildControls is at 8 and the children are at 12.
                int childIndent = (node.StateImageIndex == (int)MitaTreeView.StateImageIndex.CheckedState) ? leadingSpaceCount + 8 : leadingSpaceCount;
                string childContent = GenerateXMLContent(childNode, childIndent);

                if (!string.IsNullOrEmpty(childContent))
                {
                    metaData.Append(childContent);
                }
            }

            if (node.StateImageIndex == (int)MitaTreeView.StateImageIndex.CheckedState)
            {
                metaData.Append(GenerateSpacesString(leadingSpaceCount + 4) + "</ChildControls>");
                metaData.Append(Environment.NewLine);
                metaData.Append(GenerateSpacesString(leadingSpaceCount) + "</ControlMetaData>");
                metaData.Append(Environment.NewLine);
            }

            return metaData.ToString();
        }

        private MitaTreeNode GetLinkedNode(MitaTreeNode node)
        {
            Validate.ArgumentNotNull(node, "node");

            // When a UIObject is iterated the second time, it usually means it's a forked root.
            // If current node is forked, we need to get all the child node of the same node from the top level
            // so we can generate meta data that aligned with the formed of UIParter requirement.
            // E.g. there are 2 menu items are namded with the same name, the second one should have a MetaData Id = 
            // "MenuItem1". Check whether the current child is forked or not when adding it to the MetaData node.
            if (!string.IsNullOrEmpty(node.FriendlyName))
            {
                // The first root with the same friendly name wins.
                foreach (MitaTreeNode rootNode in m_mitaTreeView.Nodes)
                {
                    if (rootNode.FriendlyName == node.FriendlyName)
                    {
                        return rootNode;
                    }
                }
            }
            else
            {
                foreach (MitaTreeNode rootNode in m_mitaTreeView.Nodes)
                {
                    // The match is by automation id only, and roots or nodes without object info,
                    // or without an automation id, never match.
                    if (rootNode.UIObjInfo != null
                        && node.UIObjInfo != null
                        && !string.IsNullOrEmpty(node.UIObjInfo.AutomationId)
                        && rootNode.UIObjInfo.AutomationId == node.UIObjInfo.AutomationId)
                    {
                        return rootNode;
                    }
                }
            }

            return null;
        }

        protected string GenerateSpacesString(int spaceCount)
        {
            return new string(' ', spaceCount);
        }

        protected void CheckMitaTreeNodeCompliance(MitaTreeNode nodeToCheck)
        {
            Validate.ArgumentNotNull(nodeToCheck, "rootNode");

            MitaTreeNodeComplianceCheckList nodeCheckList = new MitaTreeNodeComplianceCheckList();
            nodeCheckList.Add(new MitaTreeNodeMetaDataIDCheck(nodeToCheck));
            nodeCheckList.Add(new MitaTreeNodeAutomationIDCheck(nodeToCheck));

            // Run checks and tally counts of errors into error count variable.
            nodeCheckList.RunChecks();
            // Failed checks accumulate over the whole export; the constructor starts the count at
            // zero.
            m_exportErrorCount += nodeCheckList.FailedCheckCount;
        }

        protected void CleanUp()
        {
            // Clean up
            if (m_needCleanUp)
            {
                // Each root is reported as removed before the collection is cleared.
                foreach (MitaTreeNode rootNode in m_mitaTreeView.Nodes)
                {
                    m_mitaTreeView.RootNodesChanged(rootNode, false);
                }

                m_mitaTreeView.Nodes.Clear();
            }
        }

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            m_mitaTreeView = null;
            base.Dispose(disposing);
        }
        #endregion

        #region Private Fields
        protected MitaTreeView m_mitaTreeView;
        protected bool m_needCleanUp;
        protected int m_exportErrorCount;
        #endregion
    }

	/// <summary>
	/// This is a reporter for the Content Loaded event.
	/// </summary>

	public class ContentLoadedReporter : Reporter
	{
		public ContentLoadedReporter(MS.Internal.Mita.Foundation.UIObject root)
		{
			Validate.ArgumentNotNull(root, "root");
			_root = root;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			_root = null;
		}

		public override string ToString()
		{
			return "Content Loaded events for " + _root;
		}

		protected override MS.Internal.Mita.Foundation.Waiters.UIEventWaiter CreateWaiter()
		{
			return new MS.Internal.Mita.Foundation.Waiters.AutomationEventWaiter(AutomationElement.AsyncContentLoadedEvent, _root, MS.Internal.Mita.Foundation.Scope.Descendants);
		}

		protected override void EventNotify(object sender, MS.Internal.Mita.Foundation.Waiters.WaiterEventArgs e)
		{
			OnReport(new ContentLoadedReportEventArgs(e));
		}

		public static IReporterFactory Factory
		{
			get
			{
				return _factory;
			}
		}

		private MS.Internal.Mita.Foundation.UIObject _root;

		private static IReporterFactory _factory
			= new FactoryImplementation();

		// Expose a factory as the means of creation.
		private class FactoryImplementation : IReporterFactory
		{
			public Reporter Create(MS.Internal.Mita.Foundation.UIObject root)
			{
				return new ContentLoadedReporter(root);
			}
		}

		private class ContentLoadedReportEventArgs : ReportEventArgs
		{
			public ContentLoadedReportEventArgs(
				MS.Internal.Mita.Foundation.Waiters.WaiterEventArgs e
				) : base(e)
			{}

			public override void PopulateTreeNode(EventNode treeNode)
			{
				base.PopulateTreeNode(treeNode);
				System.Windows.Automation.AsyncContentLoadedEventArgs contentLoadedEventArgs = ((System.Windows.Automation.AsyncContentLoadedEventArgs) ((MS.Internal.Mita.Foundation.Waiters.WaiterEventArgs) EventArgs).EventArgs);
				treeNode.Nodes.Add(
					String.Format(System.Globalization.CultureInfo.InstalledUICulture, "PercentComplete = {0}", contentLoadedEventArgs.PercentComplete)
					);
			}
		};
	};

	public class ReportEventArgs : EventArgs
	{
		public ReportEventArgs(MS.Internal.Mita.Foundation.Waiters.WaiterEventArgs e)
		{
			Validate.ArgumentNotNull(e, "e");

			// Sender stays null when the event has no sender; Description then returns an empty
			// string.
			if (e.Sender != null)
			{
				sender = new MS.Internal.Mita.Foundation.UIObject((System.Windows.Automation.AutomationElement) e.Sender);
			}
			eventArgs = e;
			// The time is taken when the report object is created, not when the event was raised.
			time = System.DateTime.Now;
		}

		public System.DateTime Time
		{
			get
			{
				return time;
			}
		}

		public virtual string Description
		{
			get
			{
                if (Sender != null)
                    return Sender.Name;
                else return string.Empty;
			}
		}

		public virtual void PopulateTreeNode(EventNode treeNode)
		{
			Validate.ArgumentNotNull(treeNode, "treeNode");
			Validate.ArgumentNotNull(treeNode.Nodes, "treeNode.Nodes");

			if (Sender != null)
			{
				treeNode.Nodes.Add(SR.Get("Sender_1", Sender));
			}
			else
			{
				treeNode.Nodes.Add(SR.Get("NoSender"));
			}
		}

		public MS.Internal.Mita.Foundation.UIObject Sender
		{
			get
			{
				return sender;
			}
		}

		public System.EventArgs EventArgs
		{
			get
			{
				return eventArgs;
			}
		}

		private MS.Internal.Mita.Foundation.UIObject sender;
		private MS.Internal.Mita.Foundation.Waiters.WaiterEventArgs eventArgs;
		private System.DateTime time;
	};

	/// <summary>
	/// A class for displaying properties in the list view.
	/// </summary>

	[Serializable]
	public class PropertyItem : ListViewItem, System.Runtime.Serialization.ISerializable
	{
		public PropertyItem(params string[] items)
            : base(items)
		{}

		/// <summary>
		/// Allows an object to control its own serialization and deserialization.
		/// </summary>

		protected PropertyItem(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context
			) : base(info, context)
		{
			this.exception = (System.Exception) info.GetValue("exception", typeof(System.Exception));
		}

		public PropertyItem(MS.Internal.Mita.Foundation.UIObject uiObject, MS.Internal.Mita.Foundation.UIProperty uiProperty)
		{
			Validate.ArgumentNotNull(uiObject, "element");
			Validate.ArgumentNotNull(uiProperty, "property");

			string typeName = string.Empty;
			string valueString = string.Empty;
			try
			{
				object val = uiObject.GetProperty(uiProperty);
				if (val != null)
				{
                    typeName = val.GetType().ToString();
                    // RuntimeId values are int arrays and are shown as formatted text rather than
                    // the array type name.
                    if (uiProperty == MS.Internal.Mita.Foundation.UIProperty.Get("RuntimeId"))
                    {
                        valueString = Utilities.RuntimeIdToString((int[])val);
                    }
                    else if (uiProperty == MS.Internal.Mita.Foundation.UIProperty.Get("ControlType"))
                    {
                        ControlType ctype = val as ControlType;
                        // A ControlType property value that is not a ControlType is shown as an
                        // empty value.
                        if (ctype == null)
                        {
                            valueString = string.Empty;
                        }
                        else
                        {
                            valueString = ctype.ProgrammaticName;
                        }
                    }
                    else
                    {
                        valueString = val.ToString();

                        // Values that are UIObjects are drawn as underlined blue text.
                        if (val is MS.Internal.Mita.Foundation.UIObject)
                        {
                            this.Font = hotFont;
                            this.ForeColor = System.Drawing.Color.Blue;
                        }
                    }
				}
			}
			catch (System.InvalidOperationException e)
			{
				this.Font = failureFont;
				this.ForeColor = System.Drawing.Color.Red;
				this.exception = e;
			}

			// The columns are property name, value and type name, in that order.
			this.Text = uiProperty.Name;
			this.SubItems.Add(valueString);
			this.SubItems.Add(typeName);
		}

		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object.
		/// </summary>

		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,SerializationFormatter=true)]
		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			if (info == null)
			{
				throw new System.ArgumentNullException("info");
			}
			Serialize(info, context);
			info.AddValue("exception", this.exception);
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Each column is followed by a space, including the last one.
			foreach (ListViewSubItem item in this.SubItems)
			{
				sb.Append(item.Text);
				sb.Append(" ");
			}
			return sb.ToString();
		}

		public System.Exception Exception
		{
			get
			{
				return this.exception;
			}
		}

		private System.Exception exception;

		/// <summary>
		/// These fonts are shared by all items and derived from the default control font.
		/// </summary>
		private static System.Drawing.Font hotFont
			= new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, FontStyle.Underline);
		private static System.Drawing.Font failureFont
			= new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, FontStyle.Bold);
	};

	public abstract class UniqueWorkItem<T> : WorkItem
		where T : WorkItem
	{
		protected UniqueWorkItem(WorkQueue queue)
			: base(queue)
		{
			// Each new item takes the next value of a counter, so only the most recently created
			// item is not superseded. The static counter is separate for each closed type T.
			this.cookie = ++currentCookie;
		}

		protected bool Superseded
		{
			get
			{
				return (cookie != currentCookie);
			}
		}

		private int cookie;
		private static int currentCookie;
	};

	/// <summary>
	/// Given a UIObject, show it.
	/// </summary>

	public class HighlightWorkItem : UniqueWorkItem<HighlightWorkItem>
	{
        public HighlightWorkItem(WorkQueue queue, MS.Internal.Mita.Foundation.UIObject uiObject, bool show)
            : base(queue)
		{
			Validate.ArgumentNotNull(uiObject, "uiObject");

			this.uiObject = uiObject;
            m_show = show;
		}

		protected override void Dispose(bool disposing)
		{
			uiObject = null;
			base.Dispose(disposing);
		}

		public override void Execute()
		{
			// A newer highlight created before this one ran makes this one do nothing, so rapid
			// selection changes only draw the last one.
			if (Superseded)
			{
				return;
			}

			// The bounding rectangle is read on the worker thread, so the UI thread only draws.
			Rectangle rectangle = uiObject.BoundingRectangle;

			// This call reverses the drawing of the highlighted element.  Need to use Invoke, because the drawing must be done from
			// the UI thread.
			ThreadStart invokeTarget = delegate()
			{
				// The highlighter is always hidden and moved first; when m_show is false, the item
				// only hides it.
				Highlighter.Hide();
				Highlighter.SetLocation(rectangle);

                if (m_show)
                {
                    // Red marks objects with no automation id; all others get the default color.
                    Highlighter.BackColor = string.IsNullOrEmpty(uiObject.AutomationId)
                        ? MitaSpyConstants.NoAutomationIdErrorColor
                        : MitaSpyConstants.HighLighterDefaultColor;

                    Highlighter.Show();
                }
			};
            MitaSpyForm.Instance.Invoke(invokeTarget);
		}

		public static Highlighter Highlighter
		{
			get
			{
				// Created lazily on first use, with the default color set before construction.
				if (highlighter == null)
				{
					HighlighterProperties.Default.Color = MitaSpyConstants.HighLighterDefaultColor;
					highlighter = new Highlighter();
				}
				return highlighter;
			}
		}

		private MS.Internal.Mita.Foundation.UIObject uiObject;
		private static Highlighter highlighter;
        protected bool m_show;
	};
};
