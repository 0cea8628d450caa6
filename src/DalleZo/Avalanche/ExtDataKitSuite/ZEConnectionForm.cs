/*
 * Shows the data service settings of ZEDataManager.Instance in five text boxes, filled in the
 * constructor from the manager's current settings. When OK is clicked, the handler builds a new
 * settings object from the boxes, hands it to the manager and calls Connect. The button's
 * DialogResult then closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// The data service log-in dialog of the main menu: edits the account and service addresses of
	/// ZEDataManager. OK stores them (which saves ZEConnection.xml and drops the old connection) and
	/// signs in again.
	/// </summary>
	public class ZEConnectionForm : Form
	{
		/// <summary>
		/// Each box is created with the form and positioned by AddRow. The password box hides its
		/// text through UseSystemPasswordChar.
		/// </summary>
		private TextBox myUserName = new TextBox();
		private TextBox myPassword = new TextBox();
		private TextBox myQueryURL = new TextBox();
		private TextBox mySecurityURL = new TextBox();
		private TextBox myCompanyID = new TextBox();

		public ZEConnectionForm()
		{
			Text = "Data Service Login";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(380, 210);
			myPassword.UseSystemPasswordChar = true;

			AddRow(0, "User name:", myUserName);
			AddRow(1, "Password:", myPassword);
			AddRow(2, "Query URL:", myQueryURL);
			AddRow(3, "Security URL:", mySecurityURL);
			AddRow(4, "Company ID:", myCompanyID);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(210, 175, 75, 23);
			ok.Click += new EventHandler(OnOK);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(295, 175, 75, 23);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;

			// When the manager has no settings, the boxes start empty and OK stores whatever the
			// user types.
			ZEConnectionSettings settings = ZEDataManager.Instance.Settings;
			if (settings != null)
			{
				myUserName.Text = settings.UserName;
				myPassword.Text = settings.Password;
				myQueryURL.Text = settings.QueryURL;
				mySecurityURL.Text = settings.SecurityURL;
				myCompanyID.Text = settings.CompanyID;
			}
		}

		private void AddRow(int row, string caption, TextBox box)
		{
			Label label = new Label();
			label.Text = caption;
			// Rows are 32 pixels apart, and each label sits 3 pixels lower than its box so the
			// caption lines up with the text. Row 4 ends at 10 + 4 * 32 + 20 = 158, above the
			// buttons at 175.
			label.SetBounds(10, 13 + row * 32, 90, 20);
			box.SetBounds(105, 10 + row * 32, 265, 20);
			Controls.Add(label);
			Controls.Add(box);
		}

		private void OnOK(object sender, EventArgs e)
		{
			// A fresh object replaces the manager's settings as a whole through the Settings
			// setter, rather than the current object being edited in place.
			ZEConnectionSettings settings = new ZEConnectionSettings();
			settings.UserName = myUserName.Text;
			settings.Password = myPassword.Text;
			settings.QueryURL = myQueryURL.Text;
			settings.SecurityURL = mySecurityURL.Text;
			settings.CompanyID = myCompanyID.Text;
			ZEDataManager.Instance.Settings = settings;
			// Connect runs with the new settings before the dialog closes, so any exception it
			// throws comes out of the click handler.
			ZEDataManager.Instance.Connect();
		}
	}
}
