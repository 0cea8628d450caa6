/*
 * Shows any IDictionary as a read-only two-column list, sorted by key. Execute builds the dialog,
 * shows it modally and disposes it afterwards. A null value shows as empty text.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Shows the pairs of a dictionary in two columns, sorted by key.
	/// </summary>
	public class ShowDictionaryDialog : Form
	{
		public static void Execute(IWin32Window owner, string title, string keyHeader, string valueHeader, IDictionary table)
		{
			using (ShowDictionaryDialog dialog = new ShowDictionaryDialog(title, keyHeader, valueHeader, table))
			{
				dialog.ShowDialog(owner);
			}
		}

		private ShowDictionaryDialog(string title, string keyHeader, string valueHeader, IDictionary table)
		{
			Text = title;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(400, 360);

			ListView list = new ListView();
			list.View = View.Details;
			list.FullRowSelect = true;
			list.Columns.Add(keyHeader, 190, HorizontalAlignment.Left);
			list.Columns.Add(valueHeader, 190, HorizontalAlignment.Left);
			ArrayList keys = new ArrayList(table.Keys);
			// Sorting uses the keys' default comparison, so keys of mixed types that cannot be
			// compared make Sort throw.
			keys.Sort();
			foreach (object key in keys)
			{
				object value = table[key];
				list.Items.Add(new ListViewItem(new string[] { key.ToString(), value == null ? "" : value.ToString() }));
			}
			list.SetBounds(12, 12, 376, 300);
			list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(list);

			Button ok = DialogButtons.Add(this, "OK", DialogResult.OK, 278, 324);
			ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			AcceptButton = ok;
			// The single OK button is both the accept and the cancel button, so Enter and Escape
			// both close the dialog.
			CancelButton = ok;
		}
	}
}
