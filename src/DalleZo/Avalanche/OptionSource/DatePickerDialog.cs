using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Asks the user for a date.
	/// </summary>
	public class DatePickerDialog : Form
	{
		private DateTimePicker myDate = new DateTimePicker();

		private DatePickerDialog(string title, Date date)
		{
			Text = title;
			myDate.Format = DateTimePickerFormat.Short;
			myDate.Value = date.ToDateTime();
			int y = 12;
			LineToolPropertiesDialog.AddRow(this, "Date:", myDate, ref y);
			LineToolPropertiesDialog.AddButtons(this, y);
		}

		/// <summary>
		/// Shows the dialog starting at date; on OK date takes the picked day and true is returned.
		/// </summary>
		public static bool Execute(IWin32Window parent, string title, ref Date date)
		{
			using (DatePickerDialog dialog = new DatePickerDialog(title, date))
			{
				if (dialog.ShowDialog(parent) != DialogResult.OK)
					return false;
				date = Date.From(dialog.myDate.Value);
				return true;
			}
		}
	}
}
