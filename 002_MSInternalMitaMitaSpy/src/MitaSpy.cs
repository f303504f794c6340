using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;

namespace MS.Internal.Mita.MitaSpy
{
	/// <summary>
	/// Tool window listing the reports of one reporter. Start and Stop toggle each other, so
	/// exactly one of them is enabled.
	/// </summary>
	public class Events : Form
	{
		public Events(Reporter reporter)
		{
			this.reporter = reporter;
			InitializeComponent();
			this.Text = this.reporter.ToString();
			// The subscription lasts for the form's lifetime; reports are added to the list only
			// between Start and Stop.
			this.reporter.Report += new EventHandler<ReportEventArgs>(reporter_Report);
		}

		/// <summary>
		/// Clean up any resources being used.

		/// </summary>

		protected override void Dispose(bool disposing)
		{
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
		}


		#region Windows Form Designer generated code

		/// <summary>

		/// Required method for Designer support - do not modify

		/// the contents of this method with the code editor.

		/// </summary>

		private void InitializeComponent()
		{
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.clearButton = new System.Windows.Forms.ToolStripButton();
            this.startButton = new System.Windows.Forms.ToolStripButton();
            this.stopButton = new System.Windows.Forms.ToolStripButton();
            this.topmostButton = new System.Windows.Forms.ToolStripButton();
            this.eventList = new MS.Internal.Mita.MitaSpy.EventList();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearButton,
            this.startButton,
            this.stopButton,
            this.topmostButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.TabIndex = 0;
            // 
            // clearButton
            // 
            this.clearButton.Name = "clearButton";
            this.clearButton.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("ClearButtonText");
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // startButton
            // 
            this.startButton.Name = "startButton";
            this.startButton.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("StartButtonText");
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Enabled = false;
            this.stopButton.Name = "stopButton";
            this.stopButton.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("StopButtonText");
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // topmostButton
            // 
            this.topmostButton.Checked = true;
            this.topmostButton.CheckOnClick = true;
            this.topmostButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.topmostButton.Name = "topmostButton";
            this.topmostButton.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("TopmostButtonText");
            this.topmostButton.Click += new System.EventHandler(this.topMostButton_Click);
            // 
            // eventList
            // 
            this.eventList.CausesValidation = false;
            this.eventList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eventList.Location = new System.Drawing.Point(0, 25);
            this.eventList.Name = "eventList";
            this.eventList.Size = new System.Drawing.Size(444, 156);
            this.eventList.TabIndex = 0;
            // 
            // Events
            // 
            this.ClientSize = new System.Drawing.Size(444, 181);
            this.Controls.Add(this.eventList);
            this.Controls.Add(this.toolStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "Events";
            this.ShowInTaskbar = false;
            this.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("EventsFormText");
            this.TopMost = true;
            this.toolStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// An enabled stop button means the reporter is running; closing while it runs stops it
			// so no reports arrive for a closed form.
			if (stopButton.Enabled)
			{
				startButton.Enabled = true;
				stopButton.Enabled = false;
				reporter.Stop();
			}
			base.OnClosing(e);
		}

		private void reporter_Report(object sender, ReportEventArgs e)
		{
			eventList.AddReport(e);
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			eventList.Nodes.Clear();
		}

		private void startButton_Click(object sender, System.EventArgs e)
		{
			startButton.Enabled = false;
			stopButton.Enabled = true;
			reporter.Start();
		}

		private void stopButton_Click(object sender, System.EventArgs e)
		{
			startButton.Enabled = true;
			stopButton.Enabled = false;
			reporter.Stop();
		}

		private void topMostButton_Click(object sender, System.EventArgs e)
		{
			this.TopMost = topmostButton.Checked;
		}

		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton clearButton;
		private System.Windows.Forms.ToolStripButton startButton;
		private System.Windows.Forms.ToolStripButton stopButton;
		private System.Windows.Forms.ToolStripButton topmostButton;
		private EventList eventList;
		private Reporter reporter;
		private System.ComponentModel.IContainer components = null;
	};

	/// <summary>
	/// A class for displaying events in the tree view.

	/// </summary>

	[Serializable]
	public class EventNode : System.Windows.Forms.TreeNode
	{
		public EventNode(ReportEventArgs reportEventArgs)
		{
			Validate.ArgumentNotNull(reportEventArgs, "reportEventArgs");
			this.reportEventArgs = reportEventArgs;
			this.reportEventArgs.PopulateTreeNode(this);
			// Child rows are added before the node text is set; the text combines the time of the
			// report and its description.
			Text = reportEventArgs.Time.ToLongTimeString()
				+ " - " + reportEventArgs.Description;
		}

		/// <summary>
		/// Allows an object to control its own serialization and deserialization.
		/// </summary>

		protected EventNode(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context
			) : base(info, context)
		{
			info.AddValue("reportEventArgs", this.reportEventArgs);
		}

		public ReportEventArgs ReportEventArgs
		{
			get
			{
				return reportEventArgs;
			}
		}

		private ReportEventArgs reportEventArgs;
	};

	/// <summary>

	/// This class represents a mediator between a tree node in the view (the treeNode field) and
	/// a target to find (the UIObject at the top of the stack).
	/// </summary>

	/// <remarks>
	/// Steps to find the UIObject in the stack:
	/// 1. Repopulate the current node and look for the UIObject.
	/// 2. If the node can't be found, assume that the tree is out of date, highlight the current node and bailout.
	/// 3. If the node is found, advance to the next node in the tree.
	/// </remarks>

	public class SearchWorkItem : WorkItem
	{
		public SearchWorkItem(WorkQueue queue, MitaTreeNode treeNode, System.Collections.Generic.Stack<MS.Internal.Mita.Foundation.UIObject> stack)
            : base(queue)
		{
			Validate.ArgumentNotNull(treeNode, "treeNode");
			Validate.ArgumentNotNull(stack, "stack");
			this.treeNode = treeNode;
			this.stack = stack;
		}

		protected override void Dispose(bool disposing)
		{
			treeNode = null;
			stack = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// One step of a descent from treeNode toward the object on the bottom of the stack. The
		/// item re-enqueues itself for each level instead of looping, so other queued work can run
		/// between levels.
		/// </summary>
		public override void Execute()
		{
			try
			{
				MS.Internal.Mita.Foundation.UIObject uiObject = stack.Peek();
                Trace.WriteLine("At " + this.treeNode.UIObject + " looking for " + uiObject, typeName);
				MitaTreeNode found = treeNode.FindInTree(uiObject);

				// If not found, try and repopulate the current node.
				if (found == null)
				{
					// Each level gets at most one repopulation; a second miss at the same level
					// ends the search.
					if (!repopulated == true)
					{
				        Trace.WriteLine("At " + treeNode.UIObject + " couldn't find " + uiObject + ". Repopulating current node.", typeName);
						treeNode.NodeState = MitaTreeNodeState.Dirty;
						repopulated = true;
						// The population item is queued ahead of this item, so the retry searches
						// the refreshed children of the same node.
						Queue.Enqueue(new PopulationWorkItem(Queue, treeNode, 1));
						Queue.Enqueue(this);
					}

					// Give up
					else
					{
				        Trace.WriteLine("At " + treeNode.UIObject + " couldn't find " + uiObject + ". Giving up.", typeName);
						ThreadStart invokeTarget = delegate()
						{
							treeNode.TreeView.SelectedNode = treeNode;
						};
						// Selection must happen on the UI thread; Invoke also blocks this worker
						// until it has happened.
						treeNode.TreeView.Invoke(invokeTarget);
					}
				}

				// Found, advance to the next item on the stack.
				else
				{
					Trace.WriteLine("At " + treeNode.UIObject + " advancing to " + uiObject, typeName);
					// Pop only on a match, so the top of the stack is always the object still
					// being looked for at the current level.
					stack.Pop();
					this.treeNode = found;
					// Reset so the next level gets its own single repopulation attempt.
					repopulated = false;

					// We may be at the end.  If so, select the node
					if (stack.Count == 0)
					{
						ThreadStart invokeTarget = delegate()
						{
							treeNode.TreeView.SelectedNode = treeNode;
						};
						treeNode.TreeView.Invoke(invokeTarget);
					}
					else
					{
						Queue.Enqueue(this);
					}
				}
			}

			// This finally block is needed to avoid a PreSharp warning (56502) for delegates that use method group conversion.
			finally
			{}
		}

		/// <summary>
		/// Peek throws on an empty stack, so this text is only available while the search is still
		/// in progress.
		/// </summary>
		public override string ToString()
		{
			return SR.Get("SearchWorkItem_ToString_2"
				, treeNode.UIObject.RuntimeId
				, stack.Peek().RuntimeId);
		}

		private const string typeName = "SearchWorkItem";
		private MitaTreeNode treeNode;
		private bool repopulated;
		private System.Collections.Generic.Stack<MS.Internal.Mita.Foundation.UIObject> stack;
	};

	/// <summary>
	/// This is a reporter for the Element Removed event.
	/// </summary>

	public class ElementRemovedReporter : Reporter
	{
		public ElementRemovedReporter(MS.Internal.Mita.Foundation.UIObject root)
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
			return "Element Removed events for " + _root;
		}

		protected override MS.Internal.Mita.Foundation.Waiters.UIEventWaiter CreateWaiter()
		{
			// Descendants scope reports removals anywhere below the root, not on the root itself.
			return new MS.Internal.Mita.Foundation.Waiters.ElementRemovedWaiter(_root, MS.Internal.Mita.Foundation.Scope.Descendants);
		}

		protected override void EventNotify(object sender, MS.Internal.Mita.Foundation.Waiters.WaiterEventArgs e)
		{
			OnReport(new ReportEventArgs(e));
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
				return new ElementRemovedReporter(root);
			}
		}
	};
}
