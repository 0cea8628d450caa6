using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A text box that suggests and appends completions from a list of strings as the user types.
	/// </summary>
	public class AutoCompleteTextBox : TextBox
	{
		private string[] myAutoCompleteList;

		/// <summary>
		/// The strings offered as completions; null offers none.
		/// </summary>
		public string[] AutoCompleteList
		{
			get { return myAutoCompleteList; }
			set
			{
				myAutoCompleteList = value;
				AutoCompleteStringCollection source = new AutoCompleteStringCollection();
				if (value != null)
				{
					source.AddRange(value);
				}
				AutoCompleteCustomSource = source;
				AutoCompleteSource = AutoCompleteSource.CustomSource;
				AutoCompleteMode = (value == null) ? AutoCompleteMode.None : AutoCompleteMode.SuggestAppend;
			}
		}
	}
}
