/*
 * Runs a modal dialog in which the user builds an ordered list of column names from an allowed
 * set. Execute creates the form, fills the list from the current set and the drop-down from the
 * allowed set, then shows it. The Add, Remove, Up and Down buttons change only the list, and on OK
 * the list's order becomes a new column set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Lets the user put the columns of an external data file in their order in the file, out of
	/// the columns an aggregation allows; Empty marks a column of the file to skip.
	/// </summary>
	public class ExtDataColumnChooser : Form
	{
		private ListBox myChosen = new ListBox();
		private ComboBox myAllowed = new ComboBox();

		private ExtDataColumnChooser(ExtDataColumnSet allowed, ExtDataColumnSet current)
		{
			Text = "File columns";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(300, 260);

			myChosen.SetBounds(8, 8, 190, 212);
			foreach (string name in current.GetNames())
			{
				myChosen.Items.Add(name);
			}
			myAllowed.SetBounds(8, 228, 190, 21);
			myAllowed.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (string name in allowed.GetNames())
			{
				myAllowed.Items.Add(name);
			}
			if (myAllowed.Items.Count > 0)
			{
				myAllowed.SelectedIndex = 0;
			}
			Controls.Add(myChosen);
			Controls.Add(myAllowed);

			// Add does not check for duplicates, so one name can appear several times in the
			// result.
			addButton("Add", 228, delegate { if (myAllowed.SelectedItem != null) myChosen.Items.Add(myAllowed.SelectedItem); });
			addButton("Remove", 8, delegate { if (myChosen.SelectedIndex >= 0) myChosen.Items.RemoveAt(myChosen.SelectedIndex); });
			addButton("Up", 40, delegate { move(-1); });
			addButton("Down", 72, delegate { move(1); });
			// OK and Cancel get no click handler. Their DialogResult closes the modal form and
			// becomes the value that ShowDialog returns.
			Button ok = addButton("OK", 160, null);
			ok.DialogResult = DialogResult.OK;
			Button cancel = addButton("Cancel", 192, null);
			cancel.DialogResult = DialogResult.Cancel;
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The columns the user chose, or null when the dialog is cancelled.
		/// </summary>
		public static ExtDataColumnSet Execute(IWin32Window owner, ExtDataColumnSet allowed, ExtDataColumnSet current)
		{
			// The using block disposes the form only after the chosen names are copied out of its
			// list.
			using (ExtDataColumnChooser dlg = new ExtDataColumnChooser(allowed, current))
			{
				if (dlg.ShowDialog(owner) != DialogResult.OK)
				{
					return null;
				}
				string[] names = new string[dlg.myChosen.Items.Count];
				dlg.myChosen.Items.CopyTo(names, 0);
				return new ExtDataColumnSet(names);
			}
		}

		private Button addButton(string text, int top, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.SetBounds(210, top, 80, 24);
			if (click != null)
			{
				b.Click += click;
			}
			Controls.Add(b);
			return b;
		}

		/// <summary>
		/// Moves the selected name by step places and keeps it selected, for example from index 2
		/// with step -1 to index 1. It does nothing when nothing is selected or when the name is
		/// already at that end.
		/// </summary>
		private void move(int step)
		{
			int i = myChosen.SelectedIndex;
			int j = i + step;
			if (i < 0 || j < 0 || j >= myChosen.Items.Count)
			{
				return;
			}
			object item = myChosen.Items[i];
			myChosen.Items.RemoveAt(i);
			myChosen.Items.Insert(j, item);
			myChosen.SelectedIndex = j;
		}
	}
}
