using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Adds the push buttons of the program's small dialogs, each closing its dialog with a result.
	/// </summary>
	internal class DialogButtons
	{
		public static Button Add(Form dialog, string text, DialogResult result, int left, int top)
		{
			Button button = new Button();
			button.Text = text;
			button.DialogResult = result;
			button.SetBounds(left, top, 110, 26);
			dialog.Controls.Add(button);
			return button;
		}
	}
}
