/*
 * Merges a subtree rooted at a source tree node into an existing target node, then removes the
 * source node. Execute marshals all work onto the tree view's thread. There it copies the source's
 * friendly name to the target, marks the target checked and calls MergeChildNodes. For each source
 * child, MergeChildNodes searches the target's whole subtree breadth-first for nodes whose UI
 * object info matches. With exactly one match it renames and checks that node and recurses into
 * it. Otherwise it moves the source child under the target as a new child.
 */
namespace MS.Internal.Mita.MitaSpy
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;

    using MS.Internal.Mita.Foundation;

    // Merge an entire subtree into an existing one
    // Handling two cases
    // Case 1: the target node has the same ID with the source nodes and their parents are the same also. Only friendly name changes.
    // Case 2: if they don't match, add them into the tree as child to the target parent node
    public class MergeTwoNodesWorkItem : WorkItem
    {
        protected MitaTreeView m_mitaTreeView;
        protected MitaTreeNode m_sourceNode;
        protected MitaTreeNode m_targetNode;

        public MergeTwoNodesWorkItem(WorkQueue workQueue, MitaTreeView mitaTreeView, MitaTreeNode sourceNode, MitaTreeNode targetNode) : base(workQueue)
        {
            Validate.ArgumentNotNull(mitaTreeView, "mitaTreeView");
            Validate.ArgumentNotNull(sourceNode, "sourceNode");
            Validate.ArgumentNotNull(targetNode, "targetNode");

            m_mitaTreeView = mitaTreeView;
            m_sourceNode = sourceNode;
            m_targetNode = targetNode;
        }

        public override void Execute()
        {
           ThreadStart ts = new ThreadStart(
            delegate()
            {
                m_targetNode.FriendlyName = m_sourceNode.FriendlyName;
                m_mitaTreeView.OnCustomizedCheck(m_targetNode, MitaTreeView.StateImageIndex.CheckedState, TreeViewAction.Unknown);

                MergeChildNodes(m_sourceNode, m_targetNode);
                // Children that were merged into matches, rather than moved, are still under the
                // source node and are removed along with it.
                m_sourceNode.Remove();

                m_targetNode.EnsureVisible();
            });

            // Tree nodes must be changed on the thread that owns the control, and Invoke waits
            // until the delegate finishes.
            m_mitaTreeView.Invoke(ts);
        }

        protected void MergeChildNodes(MitaTreeNode sourceNode, MitaTreeNode targetNode)
        {
            targetNode.Expand();

            // When a child is moved, the next one slides into index i, so i advances only when a
            // child is skipped or merged in place.
            int i = 0; // target node deters in ensureCleanup so iterator is not fit in this loop
            while (i < sourceNode.Nodes.Count)
            {
                MitaTreeNode nodeToCheck = sourceNode.Nodes[i] as MitaTreeNode;

                if (nodeToCheck == null) // UIObjectUnavailable
                {
                    ++i;
                    continue;
                }

                // The candidate queue is rebuilt for each source child, because earlier moves may
                // have added nodes under the target. Nodes whose UIObject is null are never
                // searched, and neither are their descendants.
                Queue<MitaTreeNode> targetNodeQueue = new Queue<MitaTreeNode>();
                foreach (MitaTreeNode node in targetNode.Nodes)
                {
                    if (node.UIObject != null)
                    {
                        targetNodeQueue.Enqueue(node);
                    }
                }

                List<MitaTreeNode> sameIDNodeList = new List<MitaTreeNode>();
                while (targetNodeQueue.Count != 0)
                {
                    MitaTreeNode matchNodeCandidate = targetNodeQueue.Dequeue();

                    foreach (MitaTreeNode node in matchNodeCandidate.Nodes)
                    {
                        if (node.UIObject != null)
                        {
                            targetNodeQueue.Enqueue(node);
                        }
                    }

                    if (UIObjXMLInfo.Match(nodeToCheck.UIObjInfo, matchNodeCandidate.UIObjInfo))
                    {
                        sameIDNodeList.Add(matchNodeCandidate);
                        // A second match is enough to show the match is ambiguous, so the search
                        // stops there.
                        if (sameIDNodeList.Count > 1)
                        {
                            break;
                        }
                    }
                }

                // With zero matches or two or more, for example two same-ID siblings, the node is
                // moved rather than merged into one arbitrary match.
                if (sameIDNodeList.Count != 1)
                {
                    // A node has to be removed from its current collection before it can be added
                    // to another one.
                    nodeToCheck.Remove();
                    targetNode.Nodes.Add(nodeToCheck);

                }
                else
                {
                    sameIDNodeList[0].FriendlyName = nodeToCheck.FriendlyName;
                    m_mitaTreeView.OnCustomizedCheck(sameIDNodeList[0], MitaTreeView.StateImageIndex.CheckedState, TreeViewAction.Unknown);

                    MergeChildNodes(nodeToCheck, sameIDNodeList[0]);
                    ++i;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            m_mitaTreeView = null;
            base.Dispose(disposing);
        }
    }
}
