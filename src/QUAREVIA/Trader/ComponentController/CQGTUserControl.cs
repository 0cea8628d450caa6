/*
 * Host control that holds one child at a time: it clears the old child, sizes the new one to
 * itself and gives it focus.
 */
using System.Windows.Forms;

namespace QUAREVIA.Trader.ComponentController
{
    internal sealed class CQGTUserControl : UserControl
    {
        public void AssignControl(UserControl control)
        {
            this.SuspendLayout();
            this.Controls.Clear();
            this.Controls.Add(control);
            control.Size = this.Size;
            this.ResumeLayout(true);
            control.Focus();
        }
    }
}
