#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

using MS.Internal.Mita.Foundation;

#endregion Using directives

namespace MS.Internal.Mita.MitaSpy
{
	/// <summary>
	/// This class is used when the user chooses to search for an element
	/// using a UI query string instead through the user interface.
	/// </summary>
	public class ConditionForm : Form
	{
        #region Singleton Property

        private static object synchronizationObject = new Object();
        private static ConditionForm instance;

        /// <summary>
        /// Retrieves singleton instance of ConditionForm
        /// </summary>
		public static ConditionForm Instance
		{
			get 
            {
                // The outer test skips the lock once the instance exists. The inner test stops two
                // threads that both saw null from each creating a form.
                if (instance == null)
                {
                    lock (synchronizationObject)
                    {
                        if (instance == null)
                        {
                            instance = new ConditionForm();
                        }
                    }
                }

                return instance; 
            }
		}

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns a UI condition that is determined by the string the
        /// user typed into the form's combo box.
        /// </summary>
		public UICondition Condition
		{
			get { return condition; }
		}

        /// <summary>
        /// Retrieves the string the user typed into the form's combo box.
        /// </summary>
		public string QueryString
		{
			get { return queryString; }
		}

        #endregion
		private UICondition condition;
		private string queryString;
					
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox comboBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label example;

        #region Private Data and Dialog Initialization

        /// <summary>
        /// The private constructor making this a singleton class.
        /// </summary>
        private ConditionForm()
		{
			InitializeComponent();
			
			// Condition is never null, even before OK succeeds once. This starting value holds
			// until a query parses.
			condition = UICondition.True;
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboBox = new System.Windows.Forms.ComboBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.example = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// comboBox
			// 
			this.comboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.comboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.comboBox.CausesValidation = false;
			this.comboBox.FormattingEnabled = true;
			this.comboBox.Location = new System.Drawing.Point(3, 87);
			this.comboBox.Name = "comboBox";
			this.comboBox.Size = new System.Drawing.Size(439, 21);
			this.comboBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(146, 115);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("OK");
			this.okButton.Click += new System.EventHandler(okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(228, 115);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("Cancel");
			// 
			// example
			// 
			this.example.Location = new System.Drawing.Point(3, 13);
			this.example.Name = "example";
			this.example.Size = new System.Drawing.Size(439, 64);
			this.example.TabIndex = 3;
			this.example.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("Example");
			// 
			// conditionForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(444, 144);
			this.Controls.Add(this.example);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.comboBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "conditionForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = global::MS.Internal.Mita.MitaSpy.SR.Get("ConditionFormText");
			this.ResumeLayout(false);

        }

        #endregion

        #region Private UI Methods

        private void okButton_Click(object sender, EventArgs e)
		{
            try
            {
                // Create runs first, so an invalid query throws before QueryString or the history
                // lists change.
                condition = UICondition.Create(comboBox.Text);
                
                queryString = comboBox.Text;

                // Each accepted query is appended to both the dropdown and the autocomplete
                // source, even if it is already listed.
                comboBox.Items.Add(queryString);

                comboBox.AutoCompleteCustomSource.Add(queryString);

                // okButton has no DialogResult: the dialog closes only once the query parses, so
                // the user can correct an invalid one.
                DialogResult = DialogResult.OK;
            }
            catch (UIQueryException ex)
            {
                // The message box uses right-to-left reading only when the form itself is
                // right-to-left.
                if (RightToLeft == RightToLeft.Yes)
                {
                    MessageBox.Show(
                        /* string  text       */ ex.Message,
                        /* string  caption    */ SR.Get("InvalidQuery"),
                        /* DialogButtons btn  */ MessageBoxButtons.OK,
                        /* DialogIcon   icon  */ MessageBoxIcon.Error,
                        /* DialogDefButtons   */ MessageBoxDefaultButton.Button1,
                        /* MessageBoxOptions  */ MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                }
                else
                {
                    MessageBox.Show(
                        /* string  text       */ ex.Message,
                        /* string  caption    */ SR.Get("InvalidQuery"),
                        /* DialogButtons btn  */ MessageBoxButtons.OK,
                        /* DialogIcon   icon  */ MessageBoxIcon.Error,
                        /* DialogDefButtons   */ MessageBoxDefaultButton.Button1,
                        /* MessageBoxOptions  */ new MessageBoxOptions());
                }
            }
		}

        #endregion
    }
}
