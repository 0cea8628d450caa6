/*
 * A single-instance tool window that lists the actions held by ActionPlayer.Get, shows the
 * selected action's XML, and lets the user execute the next action, skip it, or run forward to a
 * chosen one. Display builds the window only when none is open, and keeps the owner (cast to
 * ConfigurationLoader) for every ExecuteNext call. Each playback step is wrapped in
 * BeginUpdateDialog and EndUpdateDialog, which move the listbox selection to the player position
 * before and after the step. Closing the window clears the static reference, so the next Display
 * builds a new one.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace AvalancheUI {
	public class ActionPlaybackDialog : System.Windows.Forms.Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox myRecordedActionsListbox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button myCloseButton;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button myExecuteNextButton;
		private System.Windows.Forms.Button mySkipNextButton;
		private System.Windows.Forms.TextBox myRecordedActionDescription;
		private System.Windows.Forms.Button myRunToButton;

		/// <summary>
		/// Null while no window is open; the Closed handler resets it.
		/// </summary>
		private static ActionPlaybackDialog ourActionPlaybackDialog = null;
		/// <summary>
		/// Null when the owner is not a ConfigurationLoader, because the cast uses as.
		/// </summary>
		private static ConfigurationLoader ourConfigurationLoader = null;

		/// <summary>
		/// If a window is already open, a later call with another owner reuses it and keeps the
		/// first owner and loader.
		/// </summary>
		public static void Display(Form owner) {
			if (ourActionPlaybackDialog == null) {
				ourActionPlaybackDialog = new ActionPlaybackDialog(owner);
				ourConfigurationLoader = owner as ConfigurationLoader;
			}
			ourActionPlaybackDialog.Show();
			ourActionPlaybackDialog.Focus();
		}

		public static void BeginUpdateDialog() {
			// Setting SelectedIndex raises SelectedIndexChanged, which refreshes the description
			// and button states.
			if (ourActionPlaybackDialog != null && ourActionPlaybackDialog.myRecordedActionsListbox.SelectedIndex != ActionPlayer.Get.Position) {
				ourActionPlaybackDialog.myRecordedActionsListbox.SelectedIndex = ActionPlayer.Get.Position;
			}
		}

		public static void EndUpdateDialog() {
			if (ourActionPlaybackDialog != null) {
				ourActionPlaybackDialog.UpdateSelection();
			}
		}

		private ActionPlaybackDialog(Form owner) {
			InitializeComponent();
			Owner = owner;
		}

		private void UpdateButtons() {
			myExecuteNextButton.Enabled = !ActionPlayer.Get.EOF;
			// The && short-circuit means CurrentAction is read only when the player is not at EOF.
			mySkipNextButton.Enabled = myExecuteNextButton.Enabled && ActionPlayer.Get.CurrentAction.isSkippable();
			// Run To needs a selection after the current action: with Position 2, selecting 5
			// enables it and selecting 2 disables it.
			myRunToButton.Enabled = myExecuteNextButton.Enabled && myRecordedActionsListbox.SelectedIndex != -1 && myRecordedActionsListbox.SelectedIndex > ActionPlayer.Get.Position;
		}

		private void UpdateSelection() {
			if (ActionPlayer.Get.EOF) {
				// At the end of playback the selection is cleared, which empties the description
				// when the index changes.
				myRecordedActionsListbox.SelectedIndex = -1;
			} else {
				myRecordedActionsListbox.SelectedIndex = ActionPlayer.Get.Position;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing) {
				GC.SuppressFinalize( this );
			}
			if ( disposing ) {
				if ( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.myRecordedActionsListbox = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.myExecuteNextButton = new System.Windows.Forms.Button();
			this.mySkipNextButton = new System.Windows.Forms.Button();
			this.myCloseButton = new System.Windows.Forms.Button();
			this.myRecordedActionDescription = new System.Windows.Forms.TextBox();
			this.myRunToButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 11.25F);
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "Recorded Actions";
			// 
			// myRecordedActionsListbox
			// 
			this.myRecordedActionsListbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.myRecordedActionsListbox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.myRecordedActionsListbox.Font = new System.Drawing.Font("Tahoma", 11.25F);
			this.myRecordedActionsListbox.ItemHeight = 18;
			this.myRecordedActionsListbox.Location = new System.Drawing.Point(8, 32);
			this.myRecordedActionsListbox.Name = "myRecordedActionsListbox";
			this.myRecordedActionsListbox.Size = new System.Drawing.Size(304, 382);
			this.myRecordedActionsListbox.TabIndex = 1;
			this.myRecordedActionsListbox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.myRecordedActionsListbox_DrawItem);
			this.myRecordedActionsListbox.SelectedIndexChanged += new System.EventHandler(this.myRecordedActionsListbox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 11.25F);
			this.label2.Location = new System.Drawing.Point(320, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 24);
			this.label2.TabIndex = 2;
			this.label2.Text = "Action Details";
			// 
			// myExecuteNextButton
			// 
			this.myExecuteNextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.myExecuteNextButton.BackColor = System.Drawing.SystemColors.Control;
			this.myExecuteNextButton.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.myExecuteNextButton.Location = new System.Drawing.Point(648, 40);
			this.myExecuteNextButton.Name = "myExecuteNextButton";
			this.myExecuteNextButton.Size = new System.Drawing.Size(104, 23);
			this.myExecuteNextButton.TabIndex = 10;
			this.myExecuteNextButton.Text = "Execute";
			this.myExecuteNextButton.Click += new System.EventHandler(this.myExecuteNextButton_Click);
			// 
			// mySkipNextButton
			// 
			this.mySkipNextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.mySkipNextButton.BackColor = System.Drawing.SystemColors.Control;
			this.mySkipNextButton.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mySkipNextButton.Location = new System.Drawing.Point(648, 72);
			this.mySkipNextButton.Name = "mySkipNextButton";
			this.mySkipNextButton.Size = new System.Drawing.Size(104, 23);
			this.mySkipNextButton.TabIndex = 11;
			this.mySkipNextButton.Text = "Skip";
			this.mySkipNextButton.Click += new System.EventHandler(this.mySkipNextButton_Click);
			// 
			// myCloseButton
			// 
			this.myCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.myCloseButton.BackColor = System.Drawing.SystemColors.Control;
			this.myCloseButton.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.myCloseButton.Location = new System.Drawing.Point(648, 391);
			this.myCloseButton.Name = "myCloseButton";
			this.myCloseButton.Size = new System.Drawing.Size(104, 23);
			this.myCloseButton.TabIndex = 12;
			this.myCloseButton.Text = "Close";
			this.myCloseButton.Click += new System.EventHandler(this.myCloseButton_Click);
			// 
			// myRecordedActionDescription
			// 
			this.myRecordedActionDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.myRecordedActionDescription.BackColor = System.Drawing.SystemColors.Window;
			this.myRecordedActionDescription.Font = new System.Drawing.Font("Tahoma", 11.25F);
			this.myRecordedActionDescription.Location = new System.Drawing.Point(320, 32);
			this.myRecordedActionDescription.Multiline = true;
			this.myRecordedActionDescription.Name = "myRecordedActionDescription";
			this.myRecordedActionDescription.ReadOnly = true;
			this.myRecordedActionDescription.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.myRecordedActionDescription.Size = new System.Drawing.Size(304, 382);
			this.myRecordedActionDescription.TabIndex = 13;
			this.myRecordedActionDescription.TabStop = false;
			this.myRecordedActionDescription.Text = "";
			// 
			// myRunToButton
			// 
			this.myRunToButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.myRunToButton.BackColor = System.Drawing.SystemColors.Control;
			this.myRunToButton.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.myRunToButton.Location = new System.Drawing.Point(648, 144);
			this.myRunToButton.Name = "myRunToButton";
			this.myRunToButton.Size = new System.Drawing.Size(104, 23);
			this.myRunToButton.TabIndex = 14;
			this.myRunToButton.Text = "Run To";
			this.myRunToButton.Click += new System.EventHandler(this.myRunToButton_Click);
			// 
			// ActionPlaybackDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(776, 434);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.myRunToButton,
																		  this.myRecordedActionDescription,
																		  this.myCloseButton,
																		  this.mySkipNextButton,
																		  this.myExecuteNextButton,
																		  this.label2,
																		  this.myRecordedActionsListbox,
																		  this.label1});
			this.ForeColor = System.Drawing.SystemColors.WindowText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(784, 300);
			this.Name = "ActionPlaybackDialog";
			this.ShowInTaskbar = false;
			this.TopLevel = true;
			this.Text = "Action Playback";
			this.Load += new System.EventHandler(this.ActionPlaybackDialog_Load);
			this.Closed += new System.EventHandler(this.ActionPlaybackDialog_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void myCloseButton_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void ActionPlaybackDialog_Closed(object sender, System.EventArgs e) {
			// A closed form cannot be shown again, so the next Display must create a fresh
			// instance.
			ourActionPlaybackDialog = null;
		}

		private void ActionPlaybackDialog_Load(object sender, System.EventArgs e) {
			// The list is filled here once when the window loads.
			foreach (RecordedAction action in ActionPlayer.Get.RecordedActions) {
				myRecordedActionsListbox.Items.Add(action);
			}
			UpdateSelection();
		}

		private void myRecordedActionsListbox_SelectedIndexChanged(object sender, System.EventArgs e) {
			// display the currently selected action
			if (myRecordedActionsListbox.SelectedIndex == -1) {
				myRecordedActionDescription.Text = "";
			} else {
				RecordedAction selectedAction = myRecordedActionsListbox.Items[myRecordedActionsListbox.SelectedIndex] as RecordedAction;
				myRecordedActionDescription.Text = selectedAction.ContentAsXml;
			}
			UpdateButtons();
		}

		private void myExecuteNextButton_Click(object sender, System.EventArgs e) {
			// The finally block resyncs the selection even if ExecuteNext throws.
			BeginUpdateDialog();
			try {
				ActionPlayer.Get.ExecuteNext(ourConfigurationLoader);
			} finally {
				EndUpdateDialog();
			}
		}

		private void mySkipNextButton_Click(object sender, System.EventArgs e) {
			BeginUpdateDialog();
			try {
				ActionPlayer.Get.SkipNext();
			} finally {
				EndUpdateDialog();
			}
		}

		private void myRecordedActionsListbox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e) {
			int playbackIndex = ActionPlayer.Get.Position;
			int listIndex = e.Index;
			if (listIndex == -1) {
				return;
			}

			RecordedAction action = myRecordedActionsListbox.Items[listIndex] as RecordedAction;
			bool listItemSelected = (e.State & DrawItemState.Selected) != 0;

			Font font;
			// Actions before the playback position are struck out, the current one is bold, and
			// later ones are regular.
			if (listIndex < playbackIndex) {
				font = new Font(e.Font, FontStyle.Strikeout);
			} else if (listIndex == playbackIndex) {
				font = new Font(e.Font, FontStyle.Bold);
			} else {
				font = new Font(e.Font, FontStyle.Regular);
			}

			Brush textBrush;
			// Skippable actions stay gray even when selected, ahead of the highlight text color.
			if (action.isSkippable()) {
				textBrush = new SolidBrush(SystemColors.GrayText);
			} else if (listItemSelected) {
				textBrush = new SolidBrush(SystemColors.HighlightText);
			} else {
				textBrush = new SolidBrush(e.ForeColor);
			}

			Brush backgroundBrush;
			if (listItemSelected) {
				backgroundBrush = new SolidBrush(SystemColors.Highlight);
			} else {
				backgroundBrush = new SolidBrush(e.BackColor);
			}

			// The font and brushes are created for each item drawn, so they are disposed here.
			using (font)
			using (textBrush)
			using (backgroundBrush) {
				e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
				e.Graphics.DrawString(action.ToString(), font, textBrush, e.Bounds);
			}
		}

		private void myRunToButton_Click(object sender, System.EventArgs e) {
			int targetIndex = myRecordedActionsListbox.SelectedIndex;
			// Each pass runs one full Execute step, including its selection sync. The loop ends
			// once Position reaches the selected index.
			while (ActionPlayer.Get.Position < targetIndex) {
				myExecuteNextButton_Click(sender, e);
			}
		}
	}
}
