/*
 * A sorted combo box that adds its current text as a new item when the user commits a selection,
 * presses Enter, or validation completes, or when UpdateLruItems is called.
 */
using System;
using System.Windows.Forms;

namespace DataExport
{
    class LruListComboBox : System.Windows.Forms.ComboBox
    {
        public LruListComboBox()
        {
            // With Sorted on, added entries are placed alphabetically, not appended.
            this.Sorted = true;
        }

        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            updateItems();
        }
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            updateItems();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
           base.OnKeyPress(e);
            if( e.KeyChar =='\r')
            {
                updateItems();
            }
            
        }
        private void updateItems()
        {
            // A selected item takes precedence over typed text.
            string text = this.SelectedItem != null ? this.SelectedItem.ToString() : this.Text;
            // Whitespace-only text is skipped, but other text is stored untrimmed.
            if (text.Trim().Length == 0) return;
            if (!this.Items.Contains(text))
                this.Items.Add(text);
        }
        public void UpdateLruItems()
        {
            updateItems();
        }
    }
}
