/*
 * A sorted details ListView with property, value and type columns, and a context menu that copies
 * the selection or shows a stored exception. Update does not fill the list itself: it queues a
 * low-priority work item on the shared work queue taken from MitaSpyForm when the view is built.
 * The Details handler and the popup handler cast selected items to PropertyItem, so the list must
 * hold only that type. Dispose drops the queue reference, so Update must not be called afterward.
 */
using System;
using System.Windows.Forms;
using System.Text;

using MS.Internal.Mita.MitaSpy;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
    public class MitaPropertyView : ListView
    {
        private MenuItem detailsMenuItem;
        private MenuItem copyMenuItem;
        private WorkQueue workQueue;

        public MitaPropertyView()
        {
            // Double buffering is turned on only outside a remote session.
            if (!SystemInformation.TerminalServerSession)
            {
                this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            }

            // The Ctrl+C and Ctrl+D shortcuts belong to the menu items, so the keys work through
            // the context menu.
            copyMenuItem = new MenuItem(SR.Get("CopyMenuItemText"), new EventHandler(Copy_Click), Shortcut.CtrlC);
            detailsMenuItem = new MenuItem(SR.Get("DetailsMenuItemText"), new EventHandler(Details_Click), Shortcut.CtrlD);

            ContextMenu menu = new ContextMenu(new MenuItem[] {copyMenuItem, detailsMenuItem});

            ColumnHeader[] columns = new ColumnHeader[3];
            columns[0] = new ColumnHeader();
            columns[0].Text = SR.Get("PropertyColumnHeaderText");
            columns[0].Width = 150;
            columns[1] = new ColumnHeader();
            columns[1].Text = SR.Get("ValueColumnHeaderText");
            columns[1].Width = 150;
            columns[2] = new ColumnHeader();
            columns[2].Text = SR.Get("TypeColumnHeaderText");
            columns[2].Width = 350;
            this.Columns.AddRange(columns);
            // Ascending sort orders rows by each item's text, which is the property column.
            this.Sorting = SortOrder.Ascending;
            this.View = View.Details;
            this.FullRowSelect = true;
            this.ContextMenu = menu;
            this.ContextMenu.Popup += new EventHandler(ContextMenu_Popup);

            workQueue = MitaSpyForm.WorkQueue;
        }

        protected override void Dispose(bool disposing)
        {
            workQueue = null;
            base.Dispose(disposing);
        }

        private void Copy_Click(object sender, EventArgs e)
        {
            // An empty selection clears the clipboard instead of leaving old contents in place.
            if (this.SelectedItems.Count == 0)
            {
                // Clear clipboard
                Clipboard.Clear();
            }
            else
            {
                StringBuilder clipText = new StringBuilder();
                foreach (ListViewItem item in this.SelectedItems)
                {
                    // Each item gets its own line ending in CRLF, so two selected items "A" and
                    // "B" give "A\r\nB\r\n", with a trailing line break.
                    clipText.Append(item.ToString());
                    clipText.Append("\r\n");
                }
                Clipboard.SetText(clipText.ToString());
            }
        }

        private void Details_Click(object sender, EventArgs e)
        {
            if (this.SelectedItems.Count > 0)
            {
                // Only the first selected item is used when several are selected.
                PropertyItem item = (PropertyItem)this.SelectedItems[0];
                if (item.Exception == null)
                {
                    return;
                }
                
                DetailsWindow details = DetailsWindow.Instance;
                details.DetailText = item.Exception.ToString();
                details.ShowDialog();
            }
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            // The item is reset on every popup and enabled only for exactly one selected item that
            // carries an exception.
            detailsMenuItem.Enabled = false;
            if (this.SelectedItems.Count == 1)
            {
                PropertyItem item = (PropertyItem)this.SelectedItems[0];
                if (item.Exception != null)
                {
                    detailsMenuItem.Enabled = true;
                }
            }
        }

        public void Update(UIObject uiObject)
        {
            // Use the work queue to defer until any higher priority items have been executed.
            // As the user changes node selection, this provides a target user experience.
            workQueue.Enqueue(new PropertyListWorkItem(workQueue, this, uiObject), WorkItemPriority.Low);
        }
    }
}
