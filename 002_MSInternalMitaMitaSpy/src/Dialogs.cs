/*
 * Defines three dialog forms. Each is reached through a lazily created static Instance, so one
 * form object is reused for the life of the program. TreeChooser maps four radio buttons and a
 * query box to a UICondition. It refreshes a preview label on every change and commits the
 * condition only when OK succeeds. About builds its text from resources and the running assembly's
 * version. DetailsWindow shows whatever string a caller puts in DetailText in a read-only,
 * scrollable box.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Picks the view the tree shows: raw, control, content, or a custom query. Until it is
    /// first accepted the condition is the control view.
    /// </summary>
    public class TreeChooser : Form
    {
        /// <summary>
        /// Created on the first read of Instance and then kept, so later reads get the same form
        /// with its controls in their current state.
        /// </summary>
        private static TreeChooser instance;

        private RadioButton rawButton = new RadioButton();
        private RadioButton controlButton = new RadioButton();
        private RadioButton contentButton = new RadioButton();
        private RadioButton customButton = new RadioButton();
        private TextBox customText = new TextBox();
        private Label viewLabel = new Label();
        /// <summary>
        /// Holds the last committed condition. Cancel and a failed OK leave it unchanged, even
        /// though the buttons may then show another choice.
        /// </summary>
        private UICondition treeCondition;

        public static TreeChooser Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TreeChooser();
                }
                return instance;
            }
        }

        /// <summary>
        /// The condition of the last accepted view.
        /// </summary>
        public UICondition TreeCondition
        {
            get { return treeCondition; }
        }

        private TreeChooser()
        {
            Text = SR.Get("TreeChooserText");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 230);

            GroupBox group = new GroupBox();
            group.Text = SR.Get("PossibleTrees");
            group.SetBounds(8, 8, 304, 150);
            // buttons and texts are parallel arrays: index i pairs a button with its label and
            // with its row at y = 20 + 25 * i, so the custom button sits at y 95.
            RadioButton[] buttons = new RadioButton[] { rawButton, controlButton, contentButton, customButton };
            string[] texts = new string[] { SR.Get("RawTree"), SR.Get("ControlTree"), SR.Get("ContentTree"), SR.Get("CustomTree", SR.Get("ChooseCondition")) };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Text = texts[i];
                buttons[i].SetBounds(10, 20 + 25 * i, 280, 22);
                // All four share View_Changed. Being in one GroupBox makes them mutually
                // exclusive, so checking one raises CheckedChanged on both the old and the new
                // button.
                buttons[i].CheckedChanged += new EventHandler(View_Changed);
                group.Controls.Add(buttons[i]);
            }
            // Placed under the custom button, whose row ends at 95 + 22 = 117.
            customText.SetBounds(30, 122, 264, 20);
            // Also wired to View_Changed, so the preview label follows the query while it is
            // typed.
            customText.TextChanged += new EventHandler(View_Changed);
            group.Controls.Add(customText);

            // Sits just below the group, which ends at 8 + 150 = 158.
            viewLabel.SetBounds(8, 165, 304, 20);

            Button okButton = new Button();
            okButton.Text = SR.Get("OK");
            okButton.SetBounds(150, 195, 75, 25);
            // OK has no DialogResult of its own, so it closes the form only through
            // OkButton_Click, after the condition has been built.
            okButton.Click += new EventHandler(OkButton_Click);
            Button cancelButton = new Button();
            cancelButton.Text = SR.Get("Cancel");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(235, 195, 75, 25);

            Controls.AddRange(new Control[] { group, viewLabel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Raises CheckedChanged, so View_Changed sets the label and disables the query box
            // before the form is first shown. The control view then becomes the starting
            // condition.
            controlButton.Checked = true;
            treeCondition = SelectedCondition();
        }

        /// <summary>
        /// Tests the buttons in turn and falls back to the control view when none of raw, content
        /// or custom is checked. The custom branch passes the box text to UICondition.Create
        /// unchanged, and a UIQueryException from it is left to the caller.
        /// </summary>
        private UICondition SelectedCondition()
        {
            if (rawButton.Checked)
            {
                return UICondition.True;
            }
            if (contentButton.Checked)
            {
                return UICondition.Create("@IsContentElement = true");
            }
            if (customButton.Checked)
            {
                return UICondition.Create(customText.Text);
            }
            return UICondition.Create("@IsControlElement = true");
        }

        private void View_Changed(object sender, EventArgs e)
        {
            // The query box is editable only while the custom choice is checked.
            customText.Enabled = customButton.Checked;
            // Uses the same precedence as SelectedCondition, so the label describes the condition
            // that OK would commit.
            viewLabel.Text = rawButton.Checked ? SR.Get("TreeViewRawViewText")
                : contentButton.Checked ? SR.Get("TreeViewContentViewText")
                : customButton.Checked ? SR.Get("TreeViewCustomViewText_1", customText.Text)
                : SR.Get("TreeViewControlViewText");
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // If SelectedCondition throws, this assignment is skipped and the previous
                // condition stays.
                treeCondition = SelectedCondition();
                // Closes only once the query parses, so it can be corrected, as ConditionForm does.
                DialogResult = DialogResult.OK;
            }
            catch (UIQueryException ex)
            {
                // The form stays open with the text in place for editing.
                MessageBox.Show(ex.Message, SR.Get("InvalidQuery"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Shows the program's name, version and description.
    /// </summary>
    public class About : Form
    {
        private static About instance;

        public static About Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new About();
                }
                return instance;
            }
        }

        private About()
        {
            Text = SR.Get("AboutFormText");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 130);

            Label label = new Label();
            label.SetBounds(12, 12, 296, 70);
            // Puts the name and version on the first line, then a blank line, then the
            // description. Version is read from the running assembly's metadata.
            label.Text = SR.Get("MitaSpyFormText") + " " + Assembly.GetExecutingAssembly().GetName().Version
                + Environment.NewLine + Environment.NewLine + SR.Get("AboutDescription");

            Button okButton = new Button();
            okButton.Text = SR.Get("OK");
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(122, 95, 75, 25);

            Controls.AddRange(new Control[] { label, okButton });
            // The single button serves as both AcceptButton and CancelButton, so Enter and Escape
            // both close the form with OK.
            AcceptButton = okButton;
            CancelButton = okButton;
        }
    }

    /// <summary>
    /// Shows a long text, such as the exception of a property that could not be read.
    /// </summary>
    public class DetailsWindow : Form
    {
        private static DetailsWindow instance;
        private TextBox textBox = new TextBox();

        public static DetailsWindow Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DetailsWindow();
                }
                return instance;
            }
        }

        /// <summary>
        /// Setting it replaces the whole shown text.
        /// </summary>
        public string DetailText
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        private DetailsWindow()
        {
            // Menu texts carry '&' mnemonic markers, which are removed for the window title.
            Text = SR.Get("DetailsMenuItemText").Replace("&", "");
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 300);

            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.ScrollBars = ScrollBars.Both;
            // Horizontal scrolling only takes effect with WordWrap off, so long lines stay
            // unbroken and scroll sideways.
            textBox.WordWrap = false;
            textBox.Dock = DockStyle.Fill;

            Button dismissButton = new Button();
            dismissButton.Text = SR.Get("Dismiss");
            dismissButton.DialogResult = DialogResult.OK;
            dismissButton.Dock = DockStyle.Bottom;

            // Docking is laid out from the last control in the collection back. The button
            // therefore takes the bottom strip first and the text box fills what remains;
            // reversing the order would let the box cover the button.
            Controls.AddRange(new Control[] { textBox, dismissButton });
            AcceptButton = dismissButton;
            CancelButton = dismissButton;
        }
    }
}
