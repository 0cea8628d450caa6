/*
 * Edits the expression shortcuts held by MacroManager.Instance. Add, Edit and Delete change the
 * manager right away and redraw the list from it. Execute then decides the outcome: OK saves the
 * user's shortcuts, and any other close reloads them in place of the changes. MacroEditor is the
 * modal form for one shortcut, and it keeps reopening until the entry is valid or cancelled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.Expressions;

namespace AvalancheUI
{
	/// <summary>
	/// Lists the expression shortcuts (macros) and lets the user add, change and delete them. New
	/// and changed shortcuts are the user's own; they are saved when the list is closed with OK.
	/// </summary>
	public class ExpressionMacrosList : Form
	{
		private readonly ListView myListView;

		public static void Execute(IWin32Window owner)
		{
			using (ExpressionMacrosList dialog = new ExpressionMacrosList())
			{
				if (dialog.ShowDialog(owner) == DialogResult.OK)
				{
					MacroManager.Instance.SaveUserMacros();
				}
				else
				{
					// Reloads the user's shortcuts through LoadUserMacros instead of saving the
					// changes made while the list was open.
					MacroManager.Instance.LoadUserMacros();
				}
			}
		}

		private ExpressionMacrosList()
		{
			Text = "Expression Shortcuts";
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(560, 360);

			myListView = new ListView();
			myListView.View = View.Details;
			myListView.FullRowSelect = true;
			myListView.MultiSelect = false;
			myListView.Columns.Add("Name", 120, HorizontalAlignment.Left);
			myListView.Columns.Add("Expression", 200, HorizontalAlignment.Left);
			myListView.Columns.Add("Category", 90, HorizontalAlignment.Left);
			myListView.Columns.Add("Description", 120, HorizontalAlignment.Left);
			myListView.SetBounds(12, 12, 420, 336);
			myListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			myListView.DoubleClick += new EventHandler(OnEdit);
			Controls.Add(myListView);

			AddButton("&Add...", 12, new EventHandler(OnAdd));
			AddButton("&Edit...", 44, new EventHandler(OnEdit));
			AddButton("&Delete", 76, new EventHandler(OnDelete));
			Button ok = DialogButtons.Add(this, "OK", DialogResult.OK, 440, 290);
			ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Button cancel = DialogButtons.Add(this, "Cancel", DialogResult.Cancel, 440, 322);
			cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			AcceptButton = ok;
			CancelButton = cancel;
			FillList();
		}

		private void AddButton(string text, int top, EventHandler onClick)
		{
			Button button = DialogButtons.Add(this, text, DialogResult.None, 440, top);
			button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			button.Click += onClick;
		}

		private void FillList()
		{
			myListView.Items.Clear();
			foreach (MacroRecord record in MacroManager.Instance.Records)
			{
				// Columns follow the headers above: name, expression, category, description. Tag
				// carries the record for SelectedRecord, Edit and Delete.
				ListViewItem item = new ListViewItem(new string[] { record.Name, record.Expression, record.Category, record.Description });
				item.Tag = record;
				myListView.Items.Add(item);
			}
		}

		private MacroRecord SelectedRecord
		{
			get { return myListView.SelectedItems.Count > 0 ? (MacroRecord)myListView.SelectedItems[0].Tag : null; }
		}

		private void OnAdd(object sender, EventArgs e)
		{
			MacroRecord record = MacroEditor.Edit(this, new MacroRecord("", "", "", ""));
			if (record != null)
			{
				// A name that already exists is rejected with a message, and nothing is added.
				if (MacroManager.Instance.Contains(record.Name))
				{
					MessageBox.Show(this, "A shortcut named " + record.Name + " exists already.", Text);
					return;
				}
				MacroManager.Instance.Add(record);
				FillList();
			}
		}

		private void OnEdit(object sender, EventArgs e)
		{
			MacroRecord old = SelectedRecord;
			if (old == null)
				return;
			// The editor works on a clone, so cancelling leaves the listed record untouched. On OK
			// the old record is replaced by deleting it and adding the new one.
			MacroRecord record = MacroEditor.Edit(this, old.Clone());
			if (record != null)
			{
				MacroManager.Instance.Delete(old);
				MacroManager.Instance.Add(record);
				FillList();
			}
		}

		private void OnDelete(object sender, EventArgs e)
		{
			MacroRecord record = SelectedRecord;
			if (record != null)
			{
				MacroManager.Instance.Delete(record);
				FillList();
			}
		}

		/// <summary>
		/// The four fields of one shortcut; name and expression must not be empty.
		/// </summary>
		private class MacroEditor : Form
		{
			private readonly TextBox[] myTextBoxes = new TextBox[4];

			/// <summary>
			/// Returns a new record with all four fields trimmed, or null on cancel. An empty name
			/// or expression shows a message and reopens the same editor with the typed text kept.
			/// </summary>
			public static MacroRecord Edit(IWin32Window owner, MacroRecord record)
			{
				using (MacroEditor editor = new MacroEditor(record))
				{
					while (editor.ShowDialog(owner) == DialogResult.OK)
					{
						string name = editor.myTextBoxes[0].Text.Trim();
						string expression = editor.myTextBoxes[1].Text.Trim();
						if (name.Length > 0 && expression.Length > 0)
						{
							return new MacroRecord(name, expression, editor.myTextBoxes[2].Text.Trim(), editor.myTextBoxes[3].Text.Trim());
						}
						MessageBox.Show(editor, "Enter a name and an expression.", editor.Text);
					}
					return null;
				}
			}

			private MacroEditor(MacroRecord record)
			{
				Text = "Expression Shortcut";
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterParent;
				MinimizeBox = false;
				MaximizeBox = false;
				ShowInTaskbar = false;
				ClientSize = new Size(400, 170);
				string[] labels = { "Name:", "Expression:", "Category:", "Description:" };
				string[] values = { record.Name, record.Expression, record.Category, record.Description };
				for (int i = 0; i < labels.Length; i++)
				{
					Label label = new Label();
					label.Text = labels[i];
					// Rows are 30 pixels apart; labels sit 4 pixels lower than their text boxes.
					label.SetBounds(12, 16 + i * 30, 80, 20);
					Controls.Add(label);
					myTextBoxes[i] = new TextBox();
					myTextBoxes[i].Text = values[i];
					myTextBoxes[i].SetBounds(96, 12 + i * 30, 292, 22);
					Controls.Add(myTextBoxes[i]);
				}
				AcceptButton = DialogButtons.Add(this, "OK", DialogResult.OK, 160, 134);
				CancelButton = DialogButtons.Add(this, "Cancel", DialogResult.Cancel, 278, 134);
			}
		}
	}
}
