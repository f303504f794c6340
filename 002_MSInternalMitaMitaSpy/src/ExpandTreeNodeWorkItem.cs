using System.Windows.Automation;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
	/// <summary>
	/// Work item that expands the given tree node, or the whole tree view
	/// when no node is given, on the tree view's thread
	/// </summary>
    public class ExpandTreeNodeWorkItem : WorkItem
    {
        protected MitaTreeView m_mitaTreeView;
        protected MitaTreeNode m_nodeToExpand;

        public ExpandTreeNodeWorkItem(WorkQueue workQueue, MitaTreeView mitaTreeView, MitaTreeNode nodeToExpand)
            : base(workQueue)
        {
            Validate.ArgumentNotNull(mitaTreeView, "mitaTreeView");
            m_mitaTreeView = mitaTreeView;
            // A null node is allowed and means the whole tree view is expanded.
            m_nodeToExpand = nodeToExpand;
        }

        public override void Execute()
        {
            System.Threading.ThreadStart fn = delegate()
             {
                 // The node is read at run time, so Dispose before Execute turns a node expansion
                 // into a null-reference failure.
                 if (m_nodeToExpand != null)
                 {
                     m_nodeToExpand.ExpandAll();
                 }
                 else
                 {
                     m_mitaTreeView.ExpandAll();
                 }
             };
            // Expansion touches controls, so it runs on the tree view's thread and Invoke waits
            // for it to finish.
            m_mitaTreeView.Invoke(fn);
        }

        protected override void Dispose(bool disposing)
        {
            m_mitaTreeView = null;
            m_nodeToExpand = null;
            base.Dispose(disposing);
        }
    }
}
