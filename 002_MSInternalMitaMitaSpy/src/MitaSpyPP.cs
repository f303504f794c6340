/*
 * Builds three helpers for the spy tool: a null-argument guard, a status-bar label that shows the
 * process's permission state, and a record of one UI element's identifying properties.
 * UIObjXMLInfo fills that record through ExtractInfo, from either raw strings or a UIObject. Match
 * then decides whether two records describe the same element.
 */
#region Using directives

using System;
using System.Windows.Forms;
using Microsoft.Win32;

using System.ComponentModel.Design;

using MS.Internal.Mita.Foundation;


using System.Windows.Automation;


#endregion Using directives

namespace MS.Internal.Mita.MitaSpy
{
    static class Validate
    {
        /// <summary>
        /// Validates argument against not being null.
        /// </summary>
        /// <param name="argument">validated argument</param>
        /// <param name="argumentName">name of the validated argument</param>
        /// <exception cref="ArgumentNullException">argument == null.</exception>        
        internal static void ArgumentNotNull(object argument, string argumentName)
        {
            if (object.ReferenceEquals(argument, null))
            {
                throw new ArgumentNullException(argumentName, SR.Get("ArgumentNull"));
            }            
        }
    }

    /// <summary>
    /// Class handls the status bar items that display UIAutmation object Spy's permission status.
    /// </summary>
    internal class PermissionStatusLabel : System.Windows.Forms.ToolStripStatusLabel
    {
        /// <summary>
        /// Text is computed once here, when the label is built. Nothing in this class updates it
        /// later, so a change in permissions after construction is not shown.
        /// </summary>
        public PermissionStatusLabel() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Updates the status bar items to be IsElevated and HasUIAccess permission status.
        /// </summary>
        private void InitializeComponent()
        {
            //permissions are NA for Windows OS's earlier than Vista
            if (System.Environment.OSVersion.Version.Major >= 6)
            {                
                this.Text = SR.Get("PermissionStatusText_2", ProcessInformation.IsElevated().ToString(),
                    ProcessInformation.HasUIAccess().ToString());
            }
            else
            {
                string NA = SR.Get("NotApplicable");
                this.Text = SR.Get("PermissionStatusText_2", NA, NA);
            }
        }
    }

    /// <summary>
    /// This class is used in the XML tree for uiobject element.
    /// </summary>
    public class UIObjXMLInfo
    {
        /// <summary>
        /// Each string input is stored as string.Empty when it is null or empty, so records built
        /// through this method never hold null strings. Match and the callers can then compare
        /// fields with == without null checks.
        /// </summary>
        private void ExtractInfo(string name, string className, string controlType, string automationId, string frameworkId, string accessKey,  string runTimeId, bool isPassword)
        {
            if (!string.IsNullOrEmpty(name))
            {
                this.name = string.Copy(name);
            }
            else
            {
                this.name = string.Empty;
            }

            if (!string.IsNullOrEmpty(className))
            {
                this.className = string.Copy(className);
            }
            else
            {
                this.className = string.Empty;
            }

            if (!string.IsNullOrEmpty(controlType))
            {
                this.controlType = string.Copy(controlType);
            }
            else
            {
                this.controlType = string.Empty;
            }

            if (!string.IsNullOrEmpty(accessKey))
            {
                this.accessKey = string.Copy(accessKey);
            }
            else
            {
                this.accessKey = string.Empty;
            }

            // Keeps only the text after the first dot. For example, "ControlType.Button" becomes
            // "Button". A name with no dot is kept whole, and so is one that starts with a dot,
            // because the check needs index > 0.
            int index = this.controlType.IndexOf('.');
            if (index > 0)
            {
                this.controlType = this.controlType.Substring(index + 1);
            }

            if (!string.IsNullOrEmpty(automationId))
            {
                this.automationId = string.Copy(automationId);
            }
            else
            {
                this.automationId = string.Empty;
            }

            if (!string.IsNullOrEmpty(frameworkId))
            {
                this.frameworkId = string.Copy(frameworkId);
            }
            else
            {
                this.frameworkId = string.Empty;
            }

            this.isPassword = isPassword;

             // This tests the raw frameworkId argument, not the normalized field. runTimeId must
             // be non-null on this path, because IndexOf is called on it. Example: with runTimeId
             // "7.15" and automationId "15", the automation ID matches the text after the dot and
             // is cleared.
             if ((frameworkId == "WinForm"))
             {
               index = runTimeId.IndexOf('.');
               if (index > 0)
               {
                  if (this.automationId == runTimeId.Substring(index + 1))
                  {
                      this.automationId = string.Empty;
                  }
               }
             }
        }
        public UIObjXMLInfo(string name, string className, string controlType, string automationId, string frameworkId, string accessKey, string runTimeId, bool isPassword)
        {
            ExtractInfo(name, className, controlType, automationId, frameworkId, accessKey, runTimeId, isPassword);
        }

        /// <summary>
        /// When uiObject or its ControlType is null, ExtractInfo is skipped and every string field
        /// stays null. This differs from the other constructor, which always yields empty strings.
        /// </summary>
        public UIObjXMLInfo(UIObject uiObject)
        {
            if (uiObject != null && uiObject.ControlType != null)
            {
                ExtractInfo(uiObject.Name,
                    uiObject.ClassName,
                    uiObject.ControlType.ProgrammaticName,
                    uiObject.AutomationId,
                    uiObject.FrameworkId,
                    uiObject.AccessKey,
                    uiObject.RuntimeId,
                    uiObject.IsPassword);
            }
        }

        /// <summary>
        /// The setters store values as given, with no empty-string normalization, so a caller can
        /// put null back into a field.
        /// </summary>
        public string Name
        {
            get { return name;  }
            set { name = value; }
        }

        public string ClassName
        {
            get { return className; }
            set { className = value;  }
        }

        public string ControlType
        {
            get { return controlType; }
            set { controlType = value; }
        }

        public string AccessKey
        {
            get { return accessKey; }
            set { accessKey = value; }
        }

        public string AutomationId
        {
            get { return automationId; }
            set { automationId = value; }
        }

        public string FrameworkID
        {
            get { return frameworkId; }
            set { frameworkId = value; }
        }

        public bool IsPassword
        {
            get { return isPassword; }
            set { isPassword = value; }
        }

        /// <summary>
        /// Returns false if either argument is null, even when both are. Name, AccessKey and
        /// FrameworkID are not compared. Two records with different names but equal class name,
        /// automation ID, control type and password flag therefore match.
        /// </summary>
        public static bool Match(UIObjXMLInfo firstElement, UIObjXMLInfo secondElement)
        {
            if (firstElement == null || secondElement == null)
            {
                return false;
            }
            return (firstElement.ClassName == secondElement.ClassName
                && firstElement.AutomationId == secondElement.AutomationId
                && firstElement.ControlType == secondElement.ControlType
                && firstElement.IsPassword == secondElement.IsPassword);
        }

        string name;
        string className;
        string controlType;
        string automationId;
        string frameworkId;
        string accessKey;
        bool isPassword;
    } /* CS class UIObjXMLInfo{} */
} /*namespace MS.Internal.Mita.MitaSpy{}*/
