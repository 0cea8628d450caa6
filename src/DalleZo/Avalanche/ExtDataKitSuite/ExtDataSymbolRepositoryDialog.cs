/*
 * Lists the repository's symbols and runs add, edit and delete against it. Add and Edit pass a
 * symbol to runEditor, a modal form hosting ExtDataSymbolEditor, and change the repository only
 * when it returns a symbol. Each change goes through saveAndFill, which saves first and then
 * rebuilds the list. Each list item keeps its symbol in Tag, and selected reads it back from
 * there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Lists the external data symbols of the repository and lets the user add, edit and delete
	/// them; every change is saved to the repository's file at once.
	/// </summary>
	public class ExtDataSymbolRepositoryDialog : Form
	{
		private ListView myList = new ListView();
		private ExtDataSymbolRepository myRepository;

		public ExtDataSymbolRepositoryDialog(ExtDataSymbolRepository repository)
		{
			myRepository = repository;
			Text = "External data";
			ClientSize = new Size(560, 320);
			MinimumSize = new Size(400, 240);

			// The list ends at x 464, leaving room for the buttons at x 472. Anchored on all
			// sides, the list grows with the form, while the top-right buttons stay beside it.
			myList.SetBounds(8, 8, 456, 304);
			myList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			myList.View = View.Details;
			myList.FullRowSelect = true;
			myList.MultiSelect = false;
			myList.HideSelection = false;
			myList.Columns.Add("Symbol", 120);
			myList.Columns.Add("Category", 100);
			myList.Columns.Add("Source", 220);
			myList.DoubleClick += delegate { edit(); };
			Controls.Add(myList);

			addButton("Add...", 8, delegate { add(); });
			addButton("Edit...", 40, delegate { edit(); });
			addButton("Delete", 72, delegate { delete(); });
			// Close gets no Click handler. Its DialogResult closes the form, and as CancelButton
			// it also answers Escape.
			Button close = addButton("Close", 288, null);
			close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			close.DialogResult = DialogResult.OK;
			CancelButton = close;

			// The list is filled once here; after that, it is refilled only through saveAndFill.
			fill();
		}

		/// <summary>
		/// Shows the dialog over the repository of the running program.
		/// </summary>
		public static void Test()
		{
			using (ExtDataSymbolRepositoryDialog dlg = new ExtDataSymbolRepositoryDialog(ExtDataSymbolRepository.Instance))
			{
				dlg.ShowDialog();
			}
		}

		private Button addButton(string text, int top, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.SetBounds(472, top, 80, 24);
			b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			if (click != null)
			{
				b.Click += click;
			}
			Controls.Add(b);
			return b;
		}

		private void fill()
		{
			myList.BeginUpdate();
			myList.Items.Clear();
			foreach (ExtDataSymbolBase sym in myRepository.GetSymbols(true))
			{
				ListViewItem item = new ListViewItem(new string[] { sym.Name, sym.Category, sym.DisplayPath });
				item.Tag = sym;
				myList.Items.Add(item);
			}
			myList.EndUpdate();
		}

		private ExtDataSymbol selected
		{
			// Gives null when no item or several items are selected, or when the Tag is not an
			// ExtDataSymbol. In those cases edit and delete do nothing.
			get { return myList.SelectedItems.Count == 1 ? myList.SelectedItems[0].Tag as ExtDataSymbol : null; }
		}

		private void add()
		{
			// A new symbol starts with an empty link, which the editor shows as no file yet.
			ExtDataSymbol blank = new ExtDataSymbol();
			blank.Link = new ExtDataLink();
			// A null result means the user cancelled, so the repository is left as it was.
			ExtDataSymbol sym = runEditor(blank);
			if (sym != null)
			{
				myRepository.Add(sym);
				saveAndFill();
			}
		}

		private void edit()
		{
			ExtDataSymbol old = selected;
			if (old == null)
			{
				return;
			}
			ExtDataSymbol sym = runEditor(old);
			if (sym != null)
			{
				// A renamed symbol leaves its old name.
				if (sym.Name != old.Name)
				{
					// The old name is removed before Add stores the symbol under its new name.
					myRepository.Delete(old.Name);
				}
				myRepository.Add(sym);
				saveAndFill();
			}
		}

		private void delete()
		{
			ExtDataSymbol sym = selected;
			// The confirmation is shown only when a symbol is selected.
			if (sym != null && MessageBox.Show(this, "Delete " + sym.Name + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				myRepository.Delete(sym.Name);
				saveAndFill();
			}
		}

		private void saveAndFill()
		{
			// If Save throws, the list is not refilled.
			myRepository.Save();
			fill();
		}

		/// <summary>
		/// The symbol as edited, or null when the user cancels; OK is taken only for input the
		/// editor accepts.
		/// </summary>
		private ExtDataSymbol runEditor(ExtDataSymbol sym)
		{
			using (Form form = new Form())
			{
				ExtDataSymbolEditor editor = new ExtDataSymbolEditor();
				form.Text = "External data symbol";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				// The form is 40 pixels taller than the editor, which leaves room for the button
				// row at editor.Height + 8.
				form.ClientSize = new Size(editor.Width, editor.Height + 40);
				editor.Location = new Point(0, 0);
				form.Controls.Add(editor);

				Button ok = new Button();
				ok.Text = "OK";
				ok.SetBounds(editor.Width - 176, editor.Height + 8, 80, 24);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.SetBounds(editor.Width - 88, editor.Height + 8, 80, 24);
				cancel.DialogResult = DialogResult.Cancel;
				// OK has no DialogResult of its own, so input that ValidateInput rejects keeps the
				// form open.
				ok.Click += delegate
				{
					if (editor.ValidateInput(myRepository))
					{
						form.DialogResult = DialogResult.OK;
					}
				};
				form.Controls.Add(ok);
				form.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				editor.ExtDataSymbol = sym;
				// After OK, the editor's current symbol is returned.
				return form.ShowDialog(this) == DialogResult.OK ? editor.ExtDataSymbol : null;
			}
		}
	}
}
