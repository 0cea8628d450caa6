using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace AvalancheUI
{
	/// <summary>
	/// Follows a debug text item: its title is the form's caption and its text fills the form, both
	/// kept up to date while the form is open. The item is disposed with the form.
	/// </summary>
	public class DebugTextForm : Form
	{
		private readonly IDebugTextItem myItem;
		private readonly TextBox myTextBox;

		public static DebugTextForm Create(IDebugTextItem item)
		{
			return new DebugTextForm(item);
		}

		private DebugTextForm(IDebugTextItem item)
		{
			myItem = item;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(560, 400);
			myTextBox = new TextBox();
			myTextBox.Multiline = true;
			myTextBox.ReadOnly = true;
			myTextBox.ScrollBars = ScrollBars.Both;
			myTextBox.WordWrap = false;
			myTextBox.Dock = DockStyle.Fill;
			myTextBox.Font = new Font(FontFamily.GenericMonospace, 9f);
			Controls.Add(myTextBox);

			myItem.TitleChanged += new DebugTextItemDelegate(OnTitleChanged);
			myItem.TextChanged += new DebugTextItemDelegate(OnTextChanged);
			OnTitleChanged(myItem);
			OnTextChanged(myItem);
		}

		private void OnTitleChanged(IDebugTextItem source)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DebugTextItemDelegate(OnTitleChanged), source);
				return;
			}
			Text = source.Title;
		}

		private void OnTextChanged(IDebugTextItem source)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DebugTextItemDelegate(OnTextChanged), source);
				return;
			}
			myTextBox.Text = source.Text;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				myItem.TitleChanged -= new DebugTextItemDelegate(OnTitleChanged);
				myItem.TextChanged -= new DebugTextItemDelegate(OnTextChanged);
				myItem.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
