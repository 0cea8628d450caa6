using System;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Utility
{
	/// <summary>
	/// Small modal dialogs that ask the user for one thing: a confirmation, a text, a name from a
	/// list, or a choice of items.
	/// </summary>
	public class InputBox
	{
		private InputBox()
		{
		}

		/// <summary>
		/// Asks a yes/no question; true for Yes.
		/// </summary>
		public static bool Confirm(string message, string caption)
		{
			return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public static bool Execute(string title, string prompt, ref string value)
		{
			return Execute(title, prompt, ref value, null);
		}

		/// <summary>
		/// Asks for a text, starting from value; on OK value holds the text entered.
		/// </summary>
		public static bool Execute(string title, string prompt, ref string value, IWin32Window owner)
		{
			TextBox textBox = new TextBox();
			textBox.Text = value;
			textBox.Width = 200;
			if (!Run(title, prompt, textBox, owner))
				return false;
			value = textBox.Text;
			return true;
		}

		/// <summary>
		/// Asks for a text that may be picked from items, starting from value; on OK value holds
		/// the text entered.
		/// </summary>
		public static bool ExecuteCombo(string title, string prompt, string[] items, ref string value, IWin32Window owner)
		{
			ComboBox comboBox = new ComboBox();
			comboBox.DropDownStyle = ComboBoxStyle.DropDown;
			if (items != null)
				comboBox.Items.AddRange(items);
			comboBox.Text = value;
			comboBox.Width = 200;
			if (!Run(title, prompt, comboBox, owner))
				return false;
			value = comboBox.Text;
			return true;
		}

		/// <summary>
		/// Lets the user pick one of the items, starting at initIndex; the index picked, or -1
		/// when cancelled.
		/// </summary>
		public static int ChooseOne(string title, string[] items, int initIndex, IWin32Window owner)
		{
			Param.NotNull(items);
			ComboBox comboBox = new ComboBox();
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Items.AddRange(items);
			if (0 <= initIndex && initIndex < items.Length)
				comboBox.SelectedIndex = initIndex;
			comboBox.Width = 200;
			if (!Run(title, null, comboBox, owner))
				return -1;
			return comboBox.SelectedIndex;
		}

		/// <summary>
		/// Lets the user check items, one per line, with initSelected checked at first; the
		/// indexes checked, none when cancelled.
		/// </summary>
		public static int[] ChooseMulti(string title, string[] items, int[] initSelected, IWin32Window owner)
		{
			return ChooseMulti(title, new TextListContent(items), initSelected, owner);
		}

		/// <summary>
		/// Lets the user check rows of the content, with initSelected checked at first; the row
		/// indexes checked, none when cancelled.
		/// </summary>
		public static int[] ChooseMulti(string title, MultiChoiceListContentBase content, int[] initSelected, IWin32Window owner)
		{
			Param.NotNull(content, initSelected);
			MultiChoiceList list = new MultiChoiceList();
			list.InitMultiChoice(content, initSelected);
			using (AutoLayoutDialog dialog = new AutoLayoutDialog())
			{
				dialog.Caption = title;
				dialog.Sizable = true;
				dialog.SetControls(list);
				if (dialog.ShowDialog(owner) != DialogResult.OK)
					return new int[0];
				return list.GetMultiChoice();
			}
		}

		private static bool Run(string title, string prompt, Control input, IWin32Window owner)
		{
			using (AutoLayoutDialog dialog = new AutoLayoutDialog())
			{
				dialog.Caption = title;
				dialog.SetControls(new string[] { prompt }, new Control[] { input });
				bool ok = dialog.ShowDialog(owner) == DialogResult.OK;
				// The input leaves the dialog before it is disposed, so the caller can still read it
				// (Mono empties a disposed combo box's text).
				dialog.Controls.Remove(input);
				return ok;
			}
		}

		/// <summary>
		/// One column of plain texts.
		/// </summary>
		private class TextListContent : MultiChoiceListContentBase
		{
			public TextListContent(string[] items)
			{
				Param.NotNull(items);
				AddColumn("", HorizontalAlignment.Left);
				foreach (string item in items)
					AddRow(new string[] { item });
			}
		}
	}
}
