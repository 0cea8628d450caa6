/*
 * Collects the choices for saving images of a page's windows and exposes them as properties for
 * the caller to read after OK; none of the values are checked here.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AvalancheUI
{
	/// <summary>
	/// Options for saving an image of every window of a page: the folder, the image format (by
	/// index: BMP, PNG, GIF, JPEG, TIFF), a date and time prefix and numbered names instead of
	/// overwriting.
	/// </summary>
	public class ExportWorkspaceImagesDlg : Form
	{
		private readonly TextBox myFolderTextBox;
		private readonly ComboBox myFormatComboBox;
		private readonly CheckBox myPrependDateTimeCheckBox;
		private readonly CheckBox myAddSuffixCheckBox;

		public ExportWorkspaceImagesDlg()
		{
			Text = "Export Images";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(420, 180);

			Label folderLabel = new Label();
			folderLabel.Text = "Folder:";
			folderLabel.SetBounds(12, 16, 60, 20);
			Controls.Add(folderLabel);
			myFolderTextBox = new TextBox();
			myFolderTextBox.SetBounds(80, 12, 240, 22);
			Controls.Add(myFolderTextBox);
			Button browse = new Button();
			browse.Text = "Browse...";
			browse.SetBounds(328, 11, 80, 24);
			browse.Click += delegate
			{
				using (FolderBrowserDialog dlg = new FolderBrowserDialog())
				{
					// The browser opens at the folder already typed, and the text changes only
					// when the user confirms.
					dlg.SelectedPath = myFolderTextBox.Text;
					if (dlg.ShowDialog(this) == DialogResult.OK)
						myFolderTextBox.Text = dlg.SelectedPath;
				}
			};
			Controls.Add(browse);

			Label formatLabel = new Label();
			formatLabel.Text = "Format:";
			formatLabel.SetBounds(12, 48, 60, 20);
			Controls.Add(formatLabel);
			myFormatComboBox = new ComboBox();
			myFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			// ImageFormat is this list's index, so the order here fixes its meaning: 0 BMP, 1 PNG,
			// 2 GIF, 3 JPEG, 4 TIFF.
			myFormatComboBox.Items.AddRange(new object[] { "BMP", "PNG", "GIF", "JPEG", "TIFF" });
			// PNG is preselected, and the DropDownList style rules out typed text, so ImageFormat
			// is always 0 to 4.
			myFormatComboBox.SelectedIndex = 1;
			myFormatComboBox.SetBounds(80, 44, 120, 22);
			Controls.Add(myFormatComboBox);

			myPrependDateTimeCheckBox = new CheckBox();
			myPrependDateTimeCheckBox.Text = "Start file names with the date and time";
			myPrependDateTimeCheckBox.SetBounds(12, 78, 396, 20);
			Controls.Add(myPrependDateTimeCheckBox);
			myAddSuffixCheckBox = new CheckBox();
			myAddSuffixCheckBox.Text = "Number the names of files that exist already";
			myAddSuffixCheckBox.SetBounds(12, 102, 396, 20);
			Controls.Add(myAddSuffixCheckBox);

			AcceptButton = DialogButtons.Add(this, "OK", DialogResult.OK, 180, 140);
			CancelButton = DialogButtons.Add(this, "Cancel", DialogResult.Cancel, 298, 140);
		}

		public string OutputFolder
		{
			get { return myFolderTextBox.Text; }
			set { myFolderTextBox.Text = value; }
		}

		/// <summary>
		/// Read-only; the format can't be preset by the caller.
		/// </summary>
		public int ImageFormat
		{
			get { return myFormatComboBox.SelectedIndex; }
		}

		public bool PrependDateTime
		{
			get { return myPrependDateTimeCheckBox.Checked; }
			set { myPrependDateTimeCheckBox.Checked = value; }
		}

		public bool AddSuffixForExistingFiles
		{
			get { return myAddSuffixCheckBox.Checked; }
			set { myAddSuffixCheckBox.Checked = value; }
		}
	}
}
