/*
 * Swaps one symbol for another across a chosen set of windows. The scope buttons pick the windows:
 * the active window, the windows of the active workspace, or the windows of every workspace in the
 * configuration. Each window is woken if it is suspended, then asked through ISymbolEditReplacer
 * to do the replacement. All of this runs inside one global undo action, so a single undo reverts
 * every window. The dialog stays open after each replacement and reports how many replacements
 * were made.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Replaces one symbol by another in the active window, on the current page or on all pages,
	/// in every window whose form can replace symbols. All replacements form one undoable action.
	/// </summary>
	public class ReplaceSymbolsDlg : Form
	{
		private readonly MainForm myMainForm;
		private readonly TextBox myOldSymbolTextBox;
		private readonly TextBox myNewSymbolTextBox;
		private readonly RadioButton myActiveWindowRadio;
		private readonly RadioButton myPageRadio;
		private readonly RadioButton myAllPagesRadio;

		public ReplaceSymbolsDlg(MainForm mainForm)
		{
			myMainForm = mainForm;
			Text = "Replace Symbol";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 190);

			Label oldLabel = new Label();
			oldLabel.Text = "Replace:";
			oldLabel.SetBounds(12, 16, 70, 20);
			Controls.Add(oldLabel);
			myOldSymbolTextBox = new TextBox();
			myOldSymbolTextBox.SetBounds(90, 12, 218, 22);
			Controls.Add(myOldSymbolTextBox);
			Label newLabel = new Label();
			newLabel.Text = "With:";
			newLabel.SetBounds(12, 46, 70, 20);
			Controls.Add(newLabel);
			myNewSymbolTextBox = new TextBox();
			myNewSymbolTextBox.SetBounds(90, 42, 218, 22);
			Controls.Add(myNewSymbolTextBox);

			myActiveWindowRadio = AddRadio("In the active window", 74);
			myPageRadio = AddRadio("On the current page", 98);
			myAllPagesRadio = AddRadio("On all pages", 122);
			// The active-window scope can be picked only if an active window exists when the
			// dialog is built, and the current-page scope is checked by default.
			myActiveWindowRadio.Enabled = mainForm.ActiveWorkspace.ActiveWindow != null;
			myPageRadio.Checked = true;

			// DialogResult.None keeps the dialog open after each click, so several replacements
			// can be made before Close.
			Button replace = DialogButtons.Add(this, "&Replace", DialogResult.None, 80, 154);
			replace.Click += new EventHandler(OnReplace);
			AcceptButton = replace;
			CancelButton = DialogButtons.Add(this, "Close", DialogResult.Cancel, 198, 154);
		}

		private RadioButton AddRadio(string text, int top)
		{
			RadioButton radio = new RadioButton();
			radio.Text = text;
			radio.SetBounds(12, top, 296, 20);
			Controls.Add(radio);
			return radio;
		}

		private void OnReplace(object sender, EventArgs e)
		{
			string oldSymbol = myOldSymbolTextBox.Text.Trim();
			string newSymbol = myNewSymbolTextBox.Text.Trim();
			// Both symbols are compared after trimming, and blank input stops here before any undo
			// action is opened.
			if (oldSymbol.Length == 0 || newSymbol.Length == 0)
			{
				MessageBox.Show(this, "Enter both symbols.", Text);
				return;
			}

			ArrayList windows = new ArrayList();
			if (myActiveWindowRadio.Checked)
			{
				windows.Add(myMainForm.ActiveWorkspace.ActiveWindow);
			}
			else if (myPageRadio.Checked)
			{
				windows.AddRange(myMainForm.ActiveWorkspace.Windows.AsArray());
			}
			else
			{
				foreach (Workspace workspace in myMainForm.Configuration.Workspaces)
				{
					windows.AddRange(workspace.Windows.AsArray());
				}
			}

			int count = 0;
			// Begin and End bracket every replacement so they form one undo step. The finally
			// block makes sure End still runs if a window throws partway through.
			UndoBuffer.Get.BeginGlobalAction("Replace Symbol");
			try
			{
				foreach (Window window in windows)
				{
					if (window.Suspended)
					{
						// Suspended windows are woken before their form is queried for symbol
						// replacement.
						window.WakeUp();
					}
					ISymbolEditReplacer replacer = window.AvalancheForm as ISymbolEditReplacer;
					if (replacer != null)
					{
						count += replacer.ReplaceSymbol(oldSymbol, newSymbol);
					}
				}
			}
			finally
			{
				UndoBuffer.Get.EndGlobalAction();
			}
			MessageBox.Show(this, count + " replacement" + (count == 1 ? "" : "s") + " made.", Text);
		}
	}
}
