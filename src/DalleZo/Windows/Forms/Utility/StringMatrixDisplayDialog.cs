using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A dialog showing a matrix of strings as a read-only table: columns first, then rows.
	/// </summary>
	public class StringMatrixDisplayDialog : Form
	{
		private ListView myListView;
		private Button myCloseButton;

		public StringMatrixDisplayDialog()
		{
			myListView = new ListView();
			myListView.View = View.Details;
			myListView.FullRowSelect = true;
			myListView.GridLines = true;
			myListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			myListView.Dock = DockStyle.Fill;

			myCloseButton = new Button();
			myCloseButton.Text = "Close";
			myCloseButton.DialogResult = DialogResult.OK;
			myCloseButton.Dock = DockStyle.Bottom;

			Controls.Add(myListView);
			Controls.Add(myCloseButton);
			AcceptButton = myCloseButton;
			CancelButton = myCloseButton;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			Size = new Size(600, 400);
		}

		public void BeginUpdate()
		{
			myListView.BeginUpdate();
		}

		public void EndUpdate()
		{
			myListView.EndUpdate();
		}

		public void AddColumn(string header)
		{
			AddColumn(header, HorizontalAlignment.Left);
		}

		public void AddColumn(string header, HorizontalAlignment alignment)
		{
			myListView.Columns.Add(header, 80, alignment);
		}

		/// <summary>
		/// A row longer than the columns is cut to them; a shorter one leaves its last cells empty.
		/// </summary>
		public void AddRow(string[] values)
		{
			int columnCount = Math.Max(1, myListView.Columns.Count);
			string[] cells = new string[columnCount];
			for (int i = 0; i < columnCount; i++)
			{
				cells[i] = (values != null && i < values.Length && values[i] != null) ? values[i] : string.Empty;
			}
			myListView.Items.Add(new ListViewItem(cells));
		}
	}
}
