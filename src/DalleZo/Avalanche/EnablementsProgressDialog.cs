/*
 * Shows a small "Logging in..." dialog while authentication runs, and closes it with the outcome.
 * Authentication is started from OnLoad with the flags stored by the constructor. Its callback
 * sets DialogResult to OK or No and then hands Close to MessageQueuePoster rather than calling it
 * directly. The Cancel button closes the dialog with DialogResult.Cancel instead.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Avalanche.Authentication;
using DalleZo.Utility;

namespace DalleZo.Avalanche {
	internal class EnablementsProgressDialog : Form {
		private Label laMsg;
		private Button btnCancel;
		private System.ComponentModel.Container components = null;
		private AuthenticationHandler auth;
		private bool forceLogin;
		private bool systemCleanupOnError;

		/// <summary>
		/// The flags must be stored here because OnLoad passes them to AuthenticateAsync.
		/// </summary>
		public EnablementsProgressDialog(EnablementsHandler handler, AuthenticationHandler auth, bool forceLogin, bool systemCleanupOnError) {
			InitializeComponent();
			this.auth = auth;
			this.forceLogin = forceLogin;
			this.systemCleanupOnError = systemCleanupOnError;
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// Authentication starts once the dialog is being shown, so its callback arrives
			// after the dialog is shown.
			auth.AuthenticateAsync(OnAuthFinished, true, forceLogin, systemCleanupOnError);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				GC.SuppressFinalize(this);
			}
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vanilla Designer Code - DO NOT MODIFY

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnablementsProgressDialog));
			this.laMsg = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// laMsg
			// 
			this.laMsg.Location = new System.Drawing.Point(24, 8);
			this.laMsg.Name = "laMsg";
			this.laMsg.Size = new System.Drawing.Size(176, 24);
			this.laMsg.TabIndex = 0;
			this.laMsg.Text = "Logging in...";
			this.laMsg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(64, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			// 
			// EnablementsProgressDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(218, 70);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.laMsg);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnablementsProgressDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = AvalancheResources.CompanyInfo.FullProductName;
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// DialogResult is set before Close is posted so the form closes with it. True gives OK and
		/// false gives No, which a caller can tell apart from Cancel.
		/// </summary>
		private void OnAuthFinished(bool result) {
			this.DialogResult = result ? DialogResult.OK : DialogResult.No;
			MessageQueuePoster.Post(new VoidFunction(Close));
		}
	}
}
