using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Asks the user for a whole number within a range.
	/// </summary>
	public class NumericUpDownDialog : Form
	{
		private NumericUpDown myValue = new NumericUpDown();

		private NumericUpDownDialog(string title, int value, int min, int max)
		{
			Text = title;
			myValue.Minimum = min;
			myValue.Maximum = max;
			myValue.Value = System.Math.Max(min, System.Math.Min(max, value));
			int y = 12;
			LineToolPropertiesDialog.AddRow(this, "Value:", myValue, ref y);
			LineToolPropertiesDialog.AddButtons(this, y);
		}

		/// <summary>
		/// Shows the dialog starting at value; on OK value takes the entered number and true is
		/// returned.
		/// </summary>
		public static bool Execute(IWin32Window parent, string title, ref int value, int min, int max)
		{
			using (NumericUpDownDialog dialog = new NumericUpDownDialog(title, value, min, max))
			{
				if (dialog.ShowDialog(parent) != DialogResult.OK)
					return false;
				value = (int)dialog.myValue.Value;
				return true;
			}
		}
	}
}
