using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Offered at start-up after the program ended without closing a workspace: the workspace can
	/// be opened from one of its recovery snapshots or as last saved, or the snapshots can be left
	/// alone. Either choice ends the crash session and starts a new recovery session for the
	/// workspace.
	/// </summary>
	public class CrashRecoveryWnd : Form
	{
		private readonly string myWorkspaceName;
		private readonly ListBox myFilesListBox;
		private readonly string[] myRecoveryFileNames;

		public CrashRecoveryWnd(string workspaceName, string[] recoveryFileNames)
		{
			myWorkspaceName = workspaceName;
			myRecoveryFileNames = recoveryFileNames;

			Text = "Workspace Recovery";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(460, 230);

			Label label = new Label();
			label.Text = AvalancheResources.CompanyInfo.FullProductName + " did not close properly. Recovered versions of " +
				workspaceName + " are available:";
			label.SetBounds(12, 12, 436, 40);
			Controls.Add(label);

			myFilesListBox = new ListBox();
			foreach (string fileName in recoveryFileNames)
			{
				myFilesListBox.Items.Add("Saved " + File.GetLastWriteTime(fileName).ToString("g"));
			}
			if (myFilesListBox.Items.Count > 0)
				myFilesListBox.SelectedIndex = 0;
			myFilesListBox.SetBounds(12, 56, 436, 120);
			Controls.Add(myFilesListBox);

			Button recover = DialogButtons.Add(this, "&Recover", DialogResult.None, 102, 190);
			recover.Click += new EventHandler(OnRecover);
			Button original = DialogButtons.Add(this, "Open &Original", DialogResult.None, 220, 190);
			original.Click += new EventHandler(OnOpenOriginal);
			Button ignore = DialogButtons.Add(this, "&Ignore", DialogResult.None, 338, 190);
			ignore.Click += new EventHandler(OnIgnore);
			AcceptButton = recover;
		}

		/// <summary>
		/// The snapshot opens under the workspace's own name, marked as changed, so saving it
		/// replaces the workspace.
		/// </summary>
		private void OnRecover(object sender, EventArgs e)
		{
			if (myFilesListBox.SelectedIndex < 0)
				return;
			Hide();
			if (ApplicationMain.ReloadConfigurationNoSavePrevious(myRecoveryFileNames[myFilesListBox.SelectedIndex]))
			{
				ApplicationMain.FileName = myWorkspaceName;
				ApplicationMain.SetConfigurationModified();
			}
			EndCrashSession();
		}

		private void OnOpenOriginal(object sender, EventArgs e)
		{
			Hide();
			ApplicationMain.ReloadConfigurationNoSavePrevious(myWorkspaceName);
			EndCrashSession();
		}

		private void OnIgnore(object sender, EventArgs e)
		{
			Hide();
			EndCrashSession();
		}

		private void EndCrashSession()
		{
			AppAutoRecovery.Instance.StopCrashSession();
			if (ApplicationMain.FileName != ApplicationMain.DEFAULT_FILENAME)
			{
				AppAutoRecovery.Instance.StartAutorecoverySession(ApplicationMain.FileName);
			}
			ApplicationMain.UpdateTitles();
			Close();
		}
	}
}
