using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace UtilityLibrary.WinControls
{
	/// <summary>
	/// The content of the auto-complete drop-down: a caption telling what the list holds, above
	/// the list itself. Symbol rows show the symbol, its description and its exchange in columns
	/// set by the list's tab offsets.
	/// </summary>
	public class LookupListControl : UserControl
	{
		private Label myLabel;
		private ListBox myListBox;
		private int myLookupMode = -1;

		public LookupListControl(Font font)
		{
			myLabel = new Label();
			myLabel.Dock = DockStyle.Top;
			myLabel.BackColor = SystemColors.ControlDark;
			myLabel.ForeColor = SystemColors.ControlLightLight;
			myLabel.TextAlign = ContentAlignment.MiddleLeft;

			myListBox = new ListBox();
			myListBox.Dock = DockStyle.Fill;
			myListBox.BorderStyle = BorderStyle.None;
			myListBox.IntegralHeight = false;
			myListBox.UseTabStops = true;
			myListBox.UseCustomTabOffsets = true;
			myListBox.FormattingEnabled = true;
			myListBox.Format += OnListBoxFormat;

			Controls.Add(myListBox);
			Controls.Add(myLabel);
			SetFont(font);
			UpdateLabel();
		}

		public ListBox ListBox
		{
			get { return myListBox; }
		}

		/// <summary>
		/// 0 for the recently typed entries, above 0 for symbol search results.
		/// </summary>
		public int LookupMode
		{
			get { return myLookupMode; }
			set
			{
				myLookupMode = value;
				UpdateLabel();
			}
		}

		public int LabelHeight
		{
			get { return myLabel.Height; }
		}

		public void SetFont(Font font)
		{
			Font = font;
			myListBox.Font = font;
			myLabel.Font = font;
			myLabel.Height = font.Height + 4;
		}

		private void UpdateLabel()
		{
			myLabel.Text = (myLookupMode > 0) ? "Symbol search" : "Recent entries";
		}

		private static void OnListBoxFormat(object sender, ListControlConvertEventArgs e)
		{
			AutoCompleteSymbol symbol = e.ListItem as AutoCompleteSymbol;
			if (symbol != null)
			{
				e.Value = symbol.SymbolName + "\t" + symbol.SymbolDescription + "\t" + symbol.Exchange;
			}
		}
	}
}
