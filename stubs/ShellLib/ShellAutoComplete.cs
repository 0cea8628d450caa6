// Stand-in for ShellLib's ShellAutoComplete: attaches auto-completion to an edit field. Here the
// WinForms auto-complete of the text box or combo box owning EditHandle does the work.
using System;
using System.Windows.Forms;

namespace ShellLib
{
	/// <summary>
	/// Auto-completion of the edit field EditHandle from ListSource (a SourceCustomList).
	/// </summary>
	public class ShellAutoComplete
	{
		[Flags]
		public enum AutoCompleteOptions
		{
			None = 0,
			AutoSuggest = 1,
			AutoAppend = 2
		}

		private IntPtr myEditHandle = IntPtr.Zero;
		private AutoCompleteOptions myOptions;
		private object myListSource;

		public IntPtr EditHandle
		{
			get { return myEditHandle; }
			set { myEditHandle = value; }
		}

		public AutoCompleteOptions ACOptions
		{
			get { return myOptions; }
			set { myOptions = value; }
		}

		public object ListSource
		{
			get { return myListSource; }
			set { myListSource = value; }
		}

		/// <summary>
		/// Turns completion on or off for the control that owns EditHandle. Without an edit field
		/// (none found) nothing happens.
		/// </summary>
		public void SetAutoComplete(bool enable)
		{
			if (myEditHandle == IntPtr.Zero)
				return;
			Control owner = Control.FromChildHandle(myEditHandle);
			SourceCustomList list = myListSource as SourceCustomList;
			AutoCompleteMode mode = AutoCompleteMode.None;
			if (enable)
			{
				bool suggest = (myOptions & AutoCompleteOptions.AutoSuggest) != 0;
				bool append = (myOptions & AutoCompleteOptions.AutoAppend) != 0;
				mode = suggest && append ? AutoCompleteMode.SuggestAppend : suggest ? AutoCompleteMode.Suggest : append ? AutoCompleteMode.Append : AutoCompleteMode.None;
			}
			ComboBox combo = owner as ComboBox;
			TextBox text = owner as TextBox;
			if (combo != null)
			{
				if (list != null)
					combo.AutoCompleteCustomSource = list.Strings;
				combo.AutoCompleteSource = AutoCompleteSource.CustomSource;
				combo.AutoCompleteMode = mode;
			}
			else if (text != null)
			{
				if (list != null)
					text.AutoCompleteCustomSource = list.Strings;
				text.AutoCompleteSource = AutoCompleteSource.CustomSource;
				text.AutoCompleteMode = mode;
			}
		}
	}
}
