/*
 * Fills the export control with the user's expression shortcuts, external data symbols and time
 * templates. Export then collects an entry name and an XML text for each ticked kind and writes
 * them into a newly created zip. btnExport_Click asks for the target file and shows one of three
 * messages: success, nothing selected, or the exception's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{
	/// <summary>
	/// Dialog that writes the ticked kinds of user data (the user's expression shortcuts, external
	/// data definitions and time templates) into a zip archive, one XML entry per kind, under the
	/// entry names that UserDataImportForm accepts.
	/// </summary>
	public class UserDataExportForm : Form
	{
		public const string EXPRESSION_SHORTCUTS_ENTRY = "ExpressionShortcuts.Xml";
		public const string EXTERNAL_DATA_ENTRY = "ExternalData.Xml";
		public const string TIME_TEMPLATES_ENTRY = "TimeTemplates.Xml";

		private Button btnExport;
		private Button btnClose;
		private Panel panel1;
		private UserDataExportControl userDataExportControl1;

		public UserDataExportForm(bool isExternalDataChecked = true, bool isExpressionShortcutsChecked = true, bool isTimeTemplatesChecked = true)
		{
			InitializeComponent();
			// Only records whose name MacroManager reports through ContainsUser are offered for
			// export.
			userDataExportControl1.ExpressionShortcuts = MacroManager.Instance.Records.Where(r => MacroManager.Instance.ContainsUser(r.Name)).ToList();
			userDataExportControl1.ExternalDataSymbols = ExtDataSymbolRepository.Instance.GetSymbols(true);
			userDataExportControl1.TimeTemplates = TimeTemplatesManager.Instance.TimeTemplates.ToList();
			// Only kinds that have data stay enabled; of those, the caller's choice is ticked.
			userDataExportControl1.SetCheckStates(
				isExternalDataChecked && userDataExportControl1.IsExportExternalData,
				isExpressionShortcutsChecked && userDataExportControl1.IsExportExpressionShortcuts,
				isTimeTemplatesChecked && userDataExportControl1.IsExportTimeTemplates);
		}

		/// <summary>
		/// Writes the ticked kinds into the archive at filePath; returns false when none is ticked.
		/// </summary>
		public bool Export(string filePath)
		{
			// Each pair holds an entry name and its XML text. They are added in the order
			// shortcuts, external data, time templates, and the archive entries follow that order.
			List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
			if (userDataExportControl1.IsExportExpressionShortcuts)
				entries.Add(new KeyValuePair<string, string>(EXPRESSION_SHORTCUTS_ENTRY, userDataExportControl1.ExpressionShortcutsXml));
			if (userDataExportControl1.IsExportExternalData)
				entries.Add(new KeyValuePair<string, string>(EXTERNAL_DATA_ENTRY, userDataExportControl1.ExternalDataXml));
			if (userDataExportControl1.IsExportTimeTemplates)
				entries.Add(new KeyValuePair<string, string>(TIME_TEMPLATES_ENTRY, userDataExportControl1.TimeTemplatesXml));
			// Returning before the zip is opened means no file is created or truncated when
			// nothing is ticked.
			if (entries.Count == 0)
				return false;

			using (ZipOutputStream zip = new ZipOutputStream(File.Create(filePath)))
			{
				foreach (KeyValuePair<string, string> entry in entries)
				{
					// A null XML text is written as an empty entry instead of failing.
					byte[] bytes = Encoding.UTF8.GetBytes(entry.Value ?? "");
					// Size is the UTF-8 byte count of the text written just below, so a
					// 10-character ASCII text gives Size 10.
					zip.PutNextEntry(new ZipEntry(entry.Key) { DateTime = DateTime.Now, Size = bytes.Length });
					zip.Write(bytes, 0, bytes.Length);
					zip.CloseEntry();
				}
				// Finish completes the archive, and disposing the stream then closes the file
				// created above.
				zip.Finish();
			}
			return true;
		}

		private void btnExport_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Filter = "Zip Files (*.zip)|*.zip|All Files (*.*)|*.*";
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				// Any exception from writing, such as an unwritable path, is shown in a message
				// box and does not propagate.
				try
				{
					if (Export(dlg.FileName))
						MessageBox.Show("Export completed successfully", "Success");
					else
						MessageBox.Show("Select at least one type of data to export", "Warning");
				}
				catch (Exception ex)
				{
					MessageBox.Show("Export failed. " + ex.Message, "Error");
				}
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void InitializeComponent()
		{
			btnExport = new Button();
			btnClose = new Button();
			panel1 = new Panel();
			userDataExportControl1 = new UserDataExportControl();
			panel1.SuspendLayout();
			SuspendLayout();

			btnExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnExport.Location = new System.Drawing.Point(524, 5);
			btnExport.Size = new System.Drawing.Size(75, 23);
			btnExport.Text = "Export";
			btnExport.Click += new EventHandler(btnExport_Click);

			btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnClose.Location = new System.Drawing.Point(605, 5);
			btnClose.Size = new System.Drawing.Size(75, 23);
			btnClose.Text = "Close";
			btnClose.Click += new EventHandler(btnClose_Click);

			panel1.Controls.Add(btnClose);
			panel1.Controls.Add(btnExport);
			panel1.Dock = DockStyle.Bottom;
			panel1.Size = new System.Drawing.Size(688, 36);

			userDataExportControl1.Dock = DockStyle.Fill;

			CancelButton = btnClose;
			ClientSize = new System.Drawing.Size(688, 694);
			Controls.Add(userDataExportControl1);
			Controls.Add(panel1);
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Export Data";
			panel1.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
