/*
 * A small dialog that edits one number, the chart updates per second, between 1 and 100. The
 * caller loads the value with SetData, shows the dialog, and after OK reads the value back with
 * GetData.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Edits how many time series updates per second the kit delivers.
	/// </summary>
	public class PerformanceSettingsDialog : Form
	{
		private readonly NumericUpDown myUpdatesUpDown;

		public PerformanceSettingsDialog()
		{
			Text = "Performance Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 84);

			Label label = new Label();
			label.Text = "Chart updates per second:";
			label.SetBounds(12, 14, 170, 20);
			Controls.Add(label);
			myUpdatesUpDown = new NumericUpDown();
			myUpdatesUpDown.Minimum = 1;
			myUpdatesUpDown.Maximum = 100;
			myUpdatesUpDown.SetBounds(190, 12, 60, 22);
			Controls.Add(myUpdatesUpDown);

			AcceptButton = DialogButtons.Add(this, "OK", DialogResult.OK, 60, 48);
			CancelButton = DialogButtons.Add(this, "Cancel", DialogResult.Cancel, 178, 48);
		}

		public void SetData(int updatesPerSecond)
		{
			// Values outside the range are clamped rather than rejected, because assigning an
			// out-of-range Value to a NumericUpDown throws. For example, 0 shows as 1 and 250
			// shows as 100.
			myUpdatesUpDown.Value = System.Math.Max(myUpdatesUpDown.Minimum, System.Math.Min(myUpdatesUpDown.Maximum, updatesPerSecond));
		}

		public int GetData()
		{
			return (int)myUpdatesUpDown.Value;
		}
	}
}
