using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.KitSupport
{
	/// <summary>
	/// Tells the user that the data server ended the session because the same user signed in
	/// elsewhere. Reconnect answers DialogResult.Retry, which makes the kit sign in again (and so
	/// ends the other session); Close answers DialogResult.Cancel and leaves the kit disconnected.
	/// </summary>
	public class AlternateLoginDialog : Form
	{
		private Label myMessageLabel;
		private Button myReconnectButton;
		private Button myCloseButton;

		public AlternateLoginDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			myMessageLabel = new Label();
			myMessageLabel.Location = new Point(12, 12);
			myMessageLabel.Size = new Size(316, 48);
			myMessageLabel.Text = "You have been disconnected from the data server because the same user name " +
				"has signed in from another place. Reconnect to sign in here again.";

			myReconnectButton = new Button();
			myReconnectButton.Location = new Point(172, 72);
			myReconnectButton.Size = new Size(75, 24);
			myReconnectButton.Text = "Reconnect";
			myReconnectButton.DialogResult = DialogResult.Retry;

			myCloseButton = new Button();
			myCloseButton.Location = new Point(253, 72);
			myCloseButton.Size = new Size(75, 24);
			myCloseButton.Text = "Close";
			myCloseButton.DialogResult = DialogResult.Cancel;

			SuspendLayout();
			Controls.Add(myMessageLabel);
			Controls.Add(myReconnectButton);
			Controls.Add(myCloseButton);
			AcceptButton = myReconnectButton;
			CancelButton = myCloseButton;
			ClientSize = new Size(340, 108);
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Disconnected";
			ResumeLayout(false);
		}
	}
}
