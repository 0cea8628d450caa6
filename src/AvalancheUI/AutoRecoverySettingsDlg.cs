/*
 * Lets the user switch automatic recovery on or off and set its interval. The form reads
 * AppAutoRecovery.Instance when built and writes back only when closed with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Turns automatic recovery snapshots on or off and sets their interval in minutes; OK applies
	/// the choice and stores it in the user's settings.
	/// </summary>
	public class AutoRecoverySettingsDlg : Form
	{
		private readonly CheckBox myEnabledCheckBox;
		private readonly NumericUpDown myMinutesUpDown;

		public AutoRecoverySettingsDlg()
		{
			Text = "Auto Recovery";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 110);

			myEnabledCheckBox = new CheckBox();
			myEnabledCheckBox.Text = "Save auto recovery information";
			myEnabledCheckBox.SetBounds(12, 12, 276, 20);
			myEnabledCheckBox.Checked = AppAutoRecovery.Instance.Enabled;
			Controls.Add(myEnabledCheckBox);

			Label everyLabel = new Label();
			everyLabel.Text = "Every (minutes):";
			everyLabel.SetBounds(30, 42, 110, 20);
			Controls.Add(everyLabel);
			myMinutesUpDown = new NumericUpDown();
			myMinutesUpDown.Minimum = 1;
			myMinutesUpDown.Maximum = 120;
			// Tick is in milliseconds; it is shown in whole minutes clamped to 1..120. 300000
			// shows 5, 30000 rounds down to 0 and shows 1, and 90000 shows 1 and is saved back as
			// 60000.
			myMinutesUpDown.Value = Math.Max(1, Math.Min(120, AppAutoRecovery.Instance.Tick / 60000));
			myMinutesUpDown.SetBounds(140, 40, 60, 22);
			Controls.Add(myMinutesUpDown);
			// The interval can be edited only while saving is switched on.
			myEnabledCheckBox.CheckedChanged += delegate { myMinutesUpDown.Enabled = myEnabledCheckBox.Checked; };
			myMinutesUpDown.Enabled = myEnabledCheckBox.Checked;

			AcceptButton = DialogButtons.Add(this, "OK", DialogResult.OK, 60, 74);
			CancelButton = DialogButtons.Add(this, "Cancel", DialogResult.Cancel, 178, 74);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// Cancel or closing the window leaves the settings as they were.
			if (DialogResult == DialogResult.OK)
			{
				// Writes the interval and the enabled flag, then saves them. 5 minutes is stored
				// as 300000.
				AppAutoRecovery.Instance.Tick = (int)myMinutesUpDown.Value * 60000;
				AppAutoRecovery.Instance.Enabled = myEnabledCheckBox.Checked;
				AppAutoRecovery.Instance.SaveSettings();
			}
		}
	}
}
