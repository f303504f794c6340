/*
 * A fixed-size modal dialog that shows a tree node's automation id, class name and control type in
 * read-only boxes and offers its friendly name for editing. The constructor builds the controls,
 * swaps the designer's placeholder label texts for localized strings, then copies the values in
 * from the node. OK and Cancel set the dialog result, and Enter and Escape map to them. The four
 * properties read the text boxes directly, so they return whatever the boxes hold when read, edits
 * included.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace MS.Internal.Mita.MitaSpy
{
    public class FriendlyNameForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBoxControlType;
        private System.Windows.Forms.TextBox textBoxClassName;
        private System.Windows.Forms.TextBox textBoxAutomationID;
        private System.Windows.Forms.Label labelControlType;
        private System.Windows.Forms.Label labelClassName;
        private System.Windows.Forms.Label labelAutomationID;
        private System.Windows.Forms.Label labelFriendlyName;
        private System.Windows.Forms.TextBox textBoxFriendlyName;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When called from the finalizer, disposing is false and the component container is
            // left alone.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxAutomationID = new System.Windows.Forms.TextBox();
            this.textBoxControlType = new System.Windows.Forms.TextBox();
            this.textBoxClassName = new System.Windows.Forms.TextBox();
            this.labelAutomationID = new System.Windows.Forms.Label();
            this.labelClassName = new System.Windows.Forms.Label();
            this.labelControlType = new System.Windows.Forms.Label();
            this.labelFriendlyName = new System.Windows.Forms.Label();
            this.textBoxFriendlyName = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(79, 176);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(192, 176);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelFriendlyName);
            this.groupBox1.Controls.Add(this.textBoxFriendlyName);
            this.groupBox1.Controls.Add(this.labelControlType);
            this.groupBox1.Controls.Add(this.labelClassName);
            this.groupBox1.Controls.Add(this.labelAutomationID);
            this.groupBox1.Controls.Add(this.textBoxAutomationID);
            this.groupBox1.Controls.Add(this.textBoxControlType);
            this.groupBox1.Controls.Add(this.textBoxClassName);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(330, 149);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            // 
            // textBoxAutomationID
            // 
            this.textBoxAutomationID.Location = new System.Drawing.Point(102, 24);
            this.textBoxAutomationID.Name = "textBoxAutomationID";
            this.textBoxAutomationID.ReadOnly = true;
            this.textBoxAutomationID.Size = new System.Drawing.Size(222, 20);
            this.textBoxAutomationID.TabIndex = 4;
            // 
            // textBoxControlType
            // 
            this.textBoxControlType.Location = new System.Drawing.Point(102, 82);
            this.textBoxControlType.Name = "textBoxControlType";
            this.textBoxControlType.ReadOnly = true;
            this.textBoxControlType.Size = new System.Drawing.Size(222, 20);
            this.textBoxControlType.TabIndex = 6;
            // 
            // textBoxClassName
            // 
            this.textBoxClassName.Location = new System.Drawing.Point(102, 54);
            this.textBoxClassName.Name = "textBoxClassName";
            this.textBoxClassName.ReadOnly = true;
            this.textBoxClassName.Size = new System.Drawing.Size(222, 20);
            this.textBoxClassName.TabIndex = 5;
            // 
            // labelAutomationID
            // 
            this.labelAutomationID.AutoSize = true;
            this.labelAutomationID.Location = new System.Drawing.Point(6, 27);
            this.labelAutomationID.Name = "labelAutomationID";
            this.labelAutomationID.Size = new System.Drawing.Size(35, 13);
            this.labelAutomationID.TabIndex = 0;
            this.labelAutomationID.Text = "label1";
            // 
            // labelClassName
            // 
            this.labelClassName.AutoSize = true;
            this.labelClassName.Location = new System.Drawing.Point(6, 57);
            this.labelClassName.Name = "labelClassName";
            this.labelClassName.Size = new System.Drawing.Size(35, 13);
            this.labelClassName.TabIndex = 0;
            this.labelClassName.Text = "label2";
            // 
            // labelControlType
            // 
            this.labelControlType.AutoSize = true;
            this.labelControlType.Location = new System.Drawing.Point(6, 85);
            this.labelControlType.Name = "labelControlType";
            this.labelControlType.Size = new System.Drawing.Size(35, 13);
            this.labelControlType.TabIndex = 0;
            this.labelControlType.Text = "label3";
            // 
            // labelFriendlyName
            // 
            this.labelFriendlyName.AutoSize = true;
            this.labelFriendlyName.Location = new System.Drawing.Point(6, 113);
            this.labelFriendlyName.Name = "labelFriendlyName";
            this.labelFriendlyName.Size = new System.Drawing.Size(35, 13);
            this.labelFriendlyName.TabIndex = 7;
            this.labelFriendlyName.Text = "label4";
            // 
            // textBoxFriendlyName
            // 
            this.textBoxFriendlyName.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.textBoxFriendlyName.Location = new System.Drawing.Point(102, 110);
            this.textBoxFriendlyName.Name = "textBoxFriendlyName";
            this.textBoxFriendlyName.Size = new System.Drawing.Size(222, 20);
            this.textBoxFriendlyName.TabIndex = 8;
            // 
            // FriendlyNameForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(354, 213);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FriendlyNameForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        public FriendlyNameForm(MitaTreeNode mitaTreeNode)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // This must run after InitializeComponent, because it overwrites the placeholder texts
            // the designer assigns and needs the controls to exist.
            InitializeStrings();
            InitializeControlValues(mitaTreeNode);
        }

        
        public string FriendlyName
        {
            get { return this.textBoxFriendlyName.Text; }
        }
        public string ControlType
        {
            get { return this.textBoxControlType.Text; }
        }
        public string AutomationID
        {
            get { return this.textBoxAutomationID.Text; }
        }
        public string ClassName
        {
            get { return this.textBoxClassName.Text; }
        }

        private void InitializeStrings()
        {
            this.okButton.Text = SR.Get("OK");
            this.cancelButton.Text = SR.Get("Cancel");
            this.groupBox1.Text = SR.Get("ControlMetaData");
            this.labelAutomationID.Text = SR.Get("AutomationID");
            this.labelClassName.Text = SR.Get("ClassName");
            this.labelControlType.Text = SR.Get("ControlType");
            this.labelFriendlyName.Text = SR.Get("FriendlyName");
        }
        private void InitializeControlValues(MitaTreeNode mitaTreeNode)
        {
            textBoxAutomationID.Text = mitaTreeNode.UIObjInfo.AutomationId;
            textBoxControlType.Text = mitaTreeNode.UIObjInfo.ControlType;
            textBoxClassName.Text = mitaTreeNode.UIObjInfo.ClassName;
            textBoxFriendlyName.Text = mitaTreeNode.FriendlyName;
            // A node without a UI object, such as one built from meta-data alone, keeps its
            // friendly name read-only.
            textBoxFriendlyName.ReadOnly = mitaTreeNode.UIObject == null;
            this.Text = SR.Get("RenameFriendlyNameDialogTitle");
        }
    }
}
