// Stand-in for ShellLib's SourceCustomList: the strings an auto-complete object offers.
using System.Windows.Forms;

namespace ShellLib
{
	/// <summary>
	/// A custom list of completion strings; setting StringList updates an attached auto-complete
	/// at once.
	/// </summary>
	public class SourceCustomList
	{
		private readonly AutoCompleteStringCollection myStrings = new AutoCompleteStringCollection();

		public string[] StringList
		{
			get
			{
				string[] list = new string[myStrings.Count];
				myStrings.CopyTo(list, 0);
				return list;
			}
			set
			{
				myStrings.Clear();
				if (value != null)
					myStrings.AddRange(value);
			}
		}

		internal AutoCompleteStringCollection Strings
		{
			get { return myStrings; }
		}
	}
}
