using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Windows.Automation;
using System.Windows.Forms;

using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Collections;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// This is a helper class for use when exporting metadata from the Mita Tree nodes.  It checks a very specific property
    ///  for its compliance with application metadata.
    /// </summary>
    /// <remarks>
    /// Keeping these checks in a separate class lends itself to easier modification/expansion later on.
    /// </remarks>
    public abstract class MitaTreeNodeComplianceCheck
    {
        #region Protected Members
        /// <summary>
        /// A check is built for one node and reused; the result stays cached until RunCheck or
        /// ResetCheckResult.
        /// </summary>
        protected MitaTreeNode m_nodeToCheck;
        protected FailureActions m_failureAction;
        /// <summary>
        /// Null means the check has not been run, or its result has been reset.
        /// </summary>
        protected bool? m_checkResult;
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new MitaTreeNodeComplianceCheck class.
        /// </summary>
        /// <param name="nodeToCheck">MitaTreeNode to check.</param>
        public MitaTreeNodeComplianceCheck(MitaTreeNode nodeToCheck) 
            : this(nodeToCheck, FailureActions.Continue) { }
        
        /// <summary>
        /// Create a new MitaTreeNodeComplianceCheck class.
        /// </summary>
        /// <param name="nodeToCheck">MitaTreeNode to check.</param>
        /// <param name="failureAction">FailureActions for the export handler to perform if this check fails.</param>
        public MitaTreeNodeComplianceCheck(MitaTreeNode nodeToCheck, FailureActions failureAction)
        {
            m_nodeToCheck = nodeToCheck;
            m_failureAction = failureAction;

            m_checkResult = null;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Run the specified check.
        /// </summary>
        /// <returns>Result of the check.</returns>
        protected abstract bool? Check();

        /// <summary>
        /// Called by RunCheck only when Check returns false; a null result is not logged.
        /// </summary>
        protected abstract void LogFailureResult();
        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the result, then logs only on an explicit false.
        /// </summary>
        public void RunCheck()
        {
            m_checkResult = Check();

            if (m_checkResult == false)
            {
                LogFailureResult();
            }
        }
        #endregion

        #region Types

        /// <summary>
        /// Different types of failure actions.
        /// </summary>
        public enum FailureActions
        {
            /// <summary>
            /// Continue exporting the data, but keep track of the compliance check failure.
            /// </summary>
            Continue,
            
            /// <summary>
            /// Stop exporting metadata immediately.
            /// </summary>
            Abort,

            /// <summary>
            /// This compliance check should be quietly passed over.
            /// </summary>
            IgnoreFailure
        }
        #endregion
        
        #region Properties
        /// <summary>
        /// Return the Failure Action that this check takes if it determines the metadata is not valid and compliant.
        /// </summary>
        public FailureActions FailureAction
        {
            get { return m_failureAction; }
        }

        /// <summary>
        /// The result of this check if it has been run.
        /// </summary>
        public bool? CheckResult
        {
            get { return m_checkResult; }
        }

        /// <summary>
        /// If needed, forget the result of this check if it has been run.
        /// </summary>
        public void ResetCheckResult()
        {
            m_checkResult = null;
        }
        #endregion
    }

    /// <summary>
    /// This compliance check determines whether a MitaTreeNode has an automation ID specified, since this is what will be used.
    /// </summary>
    /// <remarks>
    /// The XSD for custom metadata restricts the ApplicationMetaData ID like an AutomationID (required and a restricted maximum string size).
    /// </remarks>
    public class MitaTreeNodeAutomationIDCheck : MitaTreeNodeComplianceCheck
    {
        #region Constructors
        /// <summary>
        /// Constructor that fails on FailureAction.Continue
        /// </summary>
        /// <param name="nodeToCheck">MitaTreeNode to check.</param>
        public MitaTreeNodeAutomationIDCheck(MitaTreeNode nodeToCheck) : base(nodeToCheck) {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nodeToCheck">MitaTreeNode to check.</param>
        /// <param name="failureAction">FailureActions for the export handler to perform if this check fails.</param>
        public MitaTreeNodeAutomationIDCheck(MitaTreeNode nodeToCheck, FailureActions failureAction) : base(nodeToCheck, failureAction) { }
        #endregion

        #region Implementations
        protected override bool? Check()
        {
            if (m_nodeToCheck == null)
            {
                // A null node throws here instead of returning false, so the problem is not
                // reported as a compliance failure.
                throw new MitaSpyException("Mita tree node to check is null");
            }

            // A missing UIObjInfo fails the same way as an empty automation ID.
            if (m_nodeToCheck.UIObjInfo == null || string.IsNullOrEmpty(m_nodeToCheck.UIObjInfo.AutomationId))
            {
                return false;
            }

            return true;
        }

        protected override void LogFailureResult()
        {
            if (m_nodeToCheck == null)
            {
                throw new MitaSpyException("Mita tree node to check is null");
            }

            // The node must be in a MitaTreeView; in any other tree, treeView is null and the next
            // call throws.
            MitaTreeView treeView = m_nodeToCheck.TreeView as MitaTreeView;
            treeView.OnMetaDataExtractorError(
                new PopulationWorkItemEventArgs(SR.Get("ExportErrorTextAutomationIDIsEmpty", m_nodeToCheck.FullPath))
            );
        }
        #endregion
    }

    /// <summary>
    /// This compliance check determines whether an ApplicationMetaDataType ID (stored in MitaTreeNode's FriendlyName if one exists, otherwise UIObjectInfo.AutomationID) is valid
    ///   according to the pattern specified in the XSD.
    /// </summary>
    public class MitaTreeNodeMetaDataIDCheck : MitaTreeNodeComplianceCheck
    {
        /// <summary>
        /// Set once at construction, so a later change to the friendly name or automation ID is not
        /// seen until a new check is created.
        /// </summary>
        protected string m_metaDataID;        

        #region Constructors
        /// <summary>
        /// Constructor that fails on FailureAction.Continue
        /// </summary>
        /// <param name="nodeToCheck">MitaTreeNode to check.</param>
        /// <remarks>
        /// This constructor will try to retrieve an AutomationID if available.  Otherwise it
        /// leaves it blank, and fails.
        /// </remarks>
        public MitaTreeNodeMetaDataIDCheck(MitaTreeNode nodeToCheck) : this(nodeToCheck, FailureActions.Continue) 
        {
            // The ID is read twice, since the chained constructor has already read it.
            GetMetaDataID();
        }

        /// <summary>
        /// First character is a letter, underscore or @, followed by one or more letters, digits or
        /// underscores, so at least two characters. Example: "_ok1" matches, "a" and "1ab" do not.
        /// </summary>
        protected Regex m_validNamePattern = new Regex("^(([a-zA-Z]|[_]|[@]){1,1})([a-zA-Z0-9]|[_])+$", RegexOptions.Compiled);
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nodeToCheck">MitaTreeNode to check.</param>
        /// <param name="failureAction">FailureActions for the export handler to perform if this check fails.</param>
        public MitaTreeNodeMetaDataIDCheck(MitaTreeNode nodeToCheck, FailureActions failureAction) 
            : base(nodeToCheck, failureAction) 
        {
            GetMetaDataID();
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// The friendly name comes before the automation ID, the same order UpdateTreeNodeText
        /// uses. This reads m_nodeToCheck without a null check, so a null node throws here during
        /// construction.
        /// </summary>
        protected void GetMetaDataID()
        {
            if (!string.IsNullOrEmpty(m_nodeToCheck.FriendlyName))
            {
                m_metaDataID = m_nodeToCheck.FriendlyName;
            }
            else if (m_nodeToCheck.UIObjInfo != null && !string.IsNullOrEmpty(m_nodeToCheck.UIObjInfo.AutomationId))
            {
                m_metaDataID = m_nodeToCheck.UIObjInfo.AutomationId;
            }
            else
            {
                // With no ID at all the value is empty, and an empty string never matches the
                // pattern, so the check fails.
                m_metaDataID = string.Empty;
            }
        }
        #endregion

        #region Implementations
        protected override bool? Check()
        {
            if (m_nodeToCheck == null)
            {
                throw new MitaSpyException("Mita tree node to check is null");
            }

            return m_validNamePattern.IsMatch(m_metaDataID);
        }

        protected override void LogFailureResult()
        {
            if (m_nodeToCheck == null)
            {
                throw new MitaSpyException("Mita tree node to check is null");
            }

            MitaTreeView treeView = m_nodeToCheck.TreeView as MitaTreeView;
            treeView.OnMetaDataExtractorError(
                new PopulationWorkItemEventArgs(SR.Get("ExportErrorTextMetaDataIDInvalid", m_nodeToCheck.FullPath, m_metaDataID))
            );
        }
        #endregion
    }
}
