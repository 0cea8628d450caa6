using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SharedSymbolsLists
{
	/// <summary>
	/// A message box without buttons that stays up while an operation runs and closes itself
	/// when OperationCompleted is called.
	/// </summary>
	public class AutoCloseMessageBox : Form
	{
		public AutoCloseMessageBox()
		{
			myLabel = new Label();
			myLabel.Dock = DockStyle.Fill;
			myLabel.TextAlign = ContentAlignment.MiddleCenter;
			Controls.Add(myLabel);

			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(260, 60);
			Text = "Shared Symbol Lists";
		}

		public string MessageText
		{
			get { return myLabel.Text; }
			set { myLabel.Text = value; }
		}

		/// <summary>
		/// Closes the box; when the operation ends before the box is shown, it closes as soon as
		/// it is.
		/// </summary>
		public void OperationCompleted(object sender, EventArgs e)
		{
			myCompleted = true;
			if (Visible)
			{
				Close();
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (myCompleted)
			{
				Close();
			}
		}

		private Label myLabel;
		private bool myCompleted = false;
	}
}
