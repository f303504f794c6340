namespace MS.Internal.Mita.MitaSpy
{
    using System.Collections.Generic;
    using System.Windows.Automation;

    /// <summary>
    /// A Simple Class to Hold MiraNode Compliance Check Class to be used to store a list of compliance checks
    /// done Use in simple scenarios.
    /// </summary>
    public class MitaTreeNodeComplianceCheckList
    {
        /// <summary>
        /// Creates an empty list of compliance checks.
        /// </summary>
        public MitaTreeNodeComplianceCheckList()
        {
            m_checkList = new List<MitaTreeNodeComplianceCheck>();
            m_unrunCheckCount = 0;
            m_passedCheckCount = 0;
            m_failedCheckCount = 0;
        }

        /// <summary>
        /// The check is counted by its result at the moment it is added: null counts as unrun, true
        /// as passed, and false as failed.
        /// </summary>
        public void Add(MitaTreeNodeComplianceCheck check)
        {
            m_checkList.Add(check);
            if (check.CheckResult == null)
            {
                m_unrunCheckCount++;
            }
            else
            {
                if (check.CheckResult == true)
                {
                    m_passedCheckCount++;
                }
                else
                {
                    m_failedCheckCount++;
                }
            }
        } /* Add() */

        public void Remove(MitaTreeNodeComplianceCheck check)
        {
            m_checkList.Remove(check);
            if (check.CheckResult == null)
            {
                m_unrunCheckCount--;
            }
            else
            {
                if (check.CheckResult == true)
                {
                    m_passedCheckCount--;
                }
                else
                {
                    m_failedCheckCount--;
                }
            }
        } /* Remove() */

        /// <summary>
        /// Every result is cleared before any check runs, so a check never sees a stale result from
        /// an earlier run.
        /// </summary>
        public void RunChecks()
        {
            // All checks start as unrun, and each check's result moves one count out of unrun. If
            // an Abort failure stops the loop, the checks after it stay counted as unrun. For
            // example, with 5 checks where the third fails with Abort, the counts are passed 2,
            // failed 1, unrun 2.
            m_unrunCheckCount = m_checkList.Count;
            m_passedCheckCount = 0;
            m_failedCheckCount = 0;

            foreach (MitaTreeNodeComplianceCheck check in m_checkList)
            {
                check.ResetCheckResult();
            }

            foreach (MitaTreeNodeComplianceCheck check in m_checkList)
            {                
                check.RunCheck();
                // CheckResult is nullable here. A check that ran but left no result stays counted
                // as unrun, as Add and Remove count it.
                if (check.CheckResult == null)
                {
                    continue;
                }
                m_unrunCheckCount--;

                if (check.CheckResult == true)
                {
                    m_passedCheckCount++;
                }
                else /* false */
                {
                    m_failedCheckCount++;
                    if (check.FailureAction == MitaTreeNodeComplianceCheck.FailureActions.Abort)
                    {
                        break;
                    }
                }
            } /*foreach()*/
        } /* RunChecks() */

        public int PassedCheckCount
        {
            get { return m_passedCheckCount; }
        }
        
        public int FailedCheckCount
        {
            get { return m_failedCheckCount; }
        }

        public int UnrunCheckCount
        {
            get { return m_unrunCheckCount; }
        }

        //////////////////// data fields ....

        protected List<MitaTreeNodeComplianceCheck> m_checkList;

        /// <summary>
        /// Keeps track of number of passed checks
        /// </summary>
        protected int m_passedCheckCount;
        
        /// <summary>
        /// Keeps track of number of failed checks
        /// </summary>
        protected int m_failedCheckCount;

        /// <summary>
        /// Keeps track of number of checks that have not been run.
        /// </summary>
        protected int m_unrunCheckCount;
    }
}
