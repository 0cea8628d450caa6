/*
 * Collects error reports from symbol creation into a read-only, monospaced text box and counts
 * them. Callers start from ClearExceptions, which the constructor also runs. They append entries
 * with AddExpressionException, which adds a caret under the failing column, or with AddException
 * for other errors. ExceptionCount then gives the number of entries added since the last clear.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Avalanche.Expressions;

using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// Dialog listing the errors raised during symbol creation.
	/// </summary>
	public class SymbolCreationErrorDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblDesc;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TextBox txtErrors;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Goes up by one for each Add call since the last clear, not for each text line.
		/// </summary>
		private int myExceptionCount;

		public SymbolCreationErrorDialog() {
			InitializeComponent();
			ClearExceptions();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				GC.SuppressFinalize( this );
			}
			if( disposing && ( components != null ) ) components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.lblDesc = new System.Windows.Forms.Label();
			this.txtErrors = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDesc
			// 
			this.lblDesc.Location = new System.Drawing.Point(8, 8);
			this.lblDesc.Name = "lblDesc";
			this.lblDesc.Size = new System.Drawing.Size(272, 23);
			this.lblDesc.TabIndex = 0;
			this.lblDesc.Text = "Following error(s) occured during symbol creation:";
			// 
			// txtErrors
			// 
			this.txtErrors.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtErrors.Location = new System.Drawing.Point(8, 32);
			this.txtErrors.Multiline = true;
			this.txtErrors.Name = "txtErrors";
			this.txtErrors.ReadOnly = true;
			this.txtErrors.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtErrors.Size = new System.Drawing.Size(272, 184);
			this.txtErrors.TabIndex = 1;
			this.txtErrors.TabStop = false;
			this.txtErrors.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOK.Location = new System.Drawing.Point(107, 224);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// SymbolCreationErrorDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(290, 256);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtErrors);
			this.Controls.Add(this.lblDesc);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SymbolCreationErrorDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Error";
			this.ResumeLayout(false);
		}
		#endregion

		public void ClearExceptions() {
			txtErrors.Text = "";
			myExceptionCount = 0;
		}

		public void AddExpressionException( ExpressionException ex, string expression ) {
			txtErrors.Text += "Error:  "+ex.Message+"\r\n";
			txtErrors.Text += "Symbol: "+expression+"\r\n";
			// Eight spaces match the width of "Symbol: ", followed by Column more spaces. In the
			// monospaced font, a Column of 3 puts the caret under the fourth character of the
			// expression.
			txtErrors.Text += "        "+new string(' ', ex.InputPosition.Column)+"^\r\n";
			txtErrors.Text += "\r\n";
			// Leaves the caret at the start with nothing selected after the text is rebuilt.
			txtErrors.Select(0,0);
			IncrementExceptionCount();
		}

		public void AddException( Exception ex ) {
			txtErrors.Text += "Error:  "+ex.Message+"\r\n";
			txtErrors.Text += "\r\n";
			txtErrors.Select(0,0);
			IncrementExceptionCount();
		}

		private void IncrementExceptionCount() {
			myExceptionCount ++;
		}

		public int ExceptionCount {
			get { return myExceptionCount; }
		}
	}
}
