/*
 * Reports a failed action with its formatted exception text. The choice comes back to the caller
 * as Ignore or Abort, and a button can save the recorded actions first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Shown when an undoable action fails: Ignore goes on running, Exit closes the program, and
	/// the recorded actions can first be saved for replaying the failure.
	/// </summary>
	public class ExceptionDlg : Form
	{
		public ExceptionDlg(Exception exception, EventHandler saveRecording)
		{
			Text = AvalancheResources.CompanyInfo.FullProductName + " - Error";
			FormBorderStyle = FormBorderStyle.Sizable;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(480, 280);

			Label label = new Label();
			label.Text = "An error occurred while carrying out the last action:";
			label.SetBounds(12, 12, 456, 20);
			Controls.Add(label);

			TextBox details = new TextBox();
			details.Multiline = true;
			details.ReadOnly = true;
			details.ScrollBars = ScrollBars.Both;
			details.Text = ExceptionFormatter.Format(exception);
			details.SetBounds(12, 36, 456, 196);
			details.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(details);

			// DialogResult.None keeps the form open after saving, so the user can still choose
			// Ignore or Exit.
			Button save = DialogButtons.Add(this, "Save Actions...", DialogResult.None, 12, 244);
			save.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			// Enabled only when a handler was given and ActionRecorder is recording. The += below
			// adds nothing when the handler is null.
			save.Enabled = saveRecording != null && ActionRecorder.IsRecording;
			save.Click += saveRecording;
			Button ignore = DialogButtons.Add(this, "&Ignore", DialogResult.Ignore, 240, 244);
			ignore.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// Exit only returns Abort; the caller acts on it.
			Button exit = DialogButtons.Add(this, "E&xit", DialogResult.Abort, 358, 244);
			exit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// Enter means Ignore. No cancel button is set, so Esc does not close the form.
			AcceptButton = ignore;
		}
	}
}
