using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.ExpressionFunctions;
using LorleZo;
using DalleZo.Windows.Forms;
namespace DalleZo.Avalanche.Alerts
{
	/// <summary>
	/// Row editor for a free condition expression. It keeps no live instrument; the expression is
	/// only compiled while validating.
	/// </summary>
	public class ConditionGridRowEditor : GridRowEditor
	{
		// Designer components
		//////////////////////
		public ComboBoxWithHistory cbExpression;
		private System.ComponentModel.Container components;
		///////////////////////////////////////////
		public ConditionGridRowEditor(LorleZo.StringHistory history)
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			cbExpression.StringHistory = history;
			DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(this);

			// We're at the end of initting - make recomputation smarter.
			FinishInitializing();
		}


		public override Control DefaultSelectableControl
		{
			get { return cbExpression.ComboBox; }
		}



		/// <summary>
		/// Validates all controls in the GridRowEditor. A true return value indicates validation success. If
		///	result is false, myErrorDesc contains a string description of the field or condition is invalid.
		/// </summary>
		/// <returns>true if everything is valid, false otherwise</returns>
		public override bool FieldValidate(bool showErrorNotification)
		{
			// An empty expression is rejected before any AlertCondition is built.
			if (cbExpression.Text.Trim() == "")
			{
				ActiveControl = cbExpression;
				cbExpression.FocusComboBox();
				if (showErrorNotification)
					InputValidator.ShowHint(" ", 0, "The Expression field cannot be empty", true, cbExpression);
				myErrorDesc = "the Expression field is empty";
				myErrorControl = cbExpression;
				return false;
			}


			// Temporary instrument approach..
			AlertCondition instrument = AlertsManager.Instance.CreateAlertCondition(cbExpression.Text);
			if (!instrument.IsValidExpression())
			{
				ActiveControl = cbExpression;
				cbExpression.FocusComboBox();
				if (showErrorNotification)
					InputValidator.ShowHint(cbExpression.Text, instrument.ExpressionErrorColumn, instrument.ExpressionErrorMessage, true, cbExpression);
				myErrorDesc = instrument.ExpressionErrorMessage;
				myErrorControl = cbExpression;
				instrument.Dispose();
				return false;
			}
			
			instrument.Dispose();

			
			// If we get this far, we know the expression is valid.
			cbExpression.SetMRUItem(cbExpression.Text);

			return true;
		}
		

		/// <summary>
		/// Handle alphanumeric keypress.
		/// </summary>
		/// <param name="val">the key pressed</param>
		public override void PassAlphaNumeric(string val)
		{
			// The key that started editing replaces the whole expression, and the caret goes to
			// the end so typing continues after it.
			cbExpression.Text = val;
			cbExpression.MoveCaretToEnd();
		}
		///////////////////////////////

		public override void	SetColumnsAndWidths(HeaderItem[] hItems)
		{
			// Each header item is expected to match one child control. On a count mismatch the
			// layout is skipped, and debug builds assert.
			if (hItems.Length != Controls.Count)
			{
				System.Diagnostics.Debug.Assert(false);
				return;
			}
			base.SetColumnsAndWidths(hItems);

			// Relayout
			int left = 0;
			for (int i = 0; i < hItems.Length; ++i)
			{
				int width = hItems[i].Width;
				switch ((AlertsFieldTags) hItems[i].Tag)
				{
					case AlertsFieldTags.FldEnabled:		chkEnabled.Left = left + 1;		chkEnabled.Width = width - 3;		break;
					case AlertsFieldTags.FldExpression:		cbExpression.Left = left + 1;	cbExpression.Width = width - 2;		break;
					case AlertsFieldTags.FldNote:			txtNote.Left = left + 2;		txtNote.Width = width - 3;			break;
					case AlertsFieldTags.FldEMailSubject:	txtEMailSubject.Left = left + 2; txtEMailSubject.Width = width - 3; break;
				}
				// left always moves on by the full column width, even for tags this row does not
				// show.
				left += hItems[i].Width;
			}
			this.Refresh();
		}


		// Get the Field tag, using the control as a key. Return FldNone if this isn't a control of ours.
		protected override AlertsFieldTags GetFieldTagForControl(Control control)
		{
			if (control == chkEnabled)
				return AlertsFieldTags.FldEnabled;
			else
			if (control == cbExpression)
				return AlertsFieldTags.FldExpression;
			else
			if (control == txtNote)
				return AlertsFieldTags.FldNote;
			else
			if (control == txtEMailSubject)
				return AlertsFieldTags.FldEMailSubject;
			else
				return AlertsFieldTags.FldNone;
		}

		// Reverse lookup: get the recognized control for a Field tag from one of our own Field tag constants. Return null if
		//	this isn't one of our own constants.
		protected override Control GetControlForFieldTag(AlertsFieldTags tag)
		{
			switch (tag)
			{
				case AlertsFieldTags.FldEnabled:			return chkEnabled;
				case AlertsFieldTags.FldExpression:			return cbExpression;
				case AlertsFieldTags.FldNote:				return txtNote;
				case AlertsFieldTags.FldEMailSubject:		return txtEMailSubject;
				default:									return null;
			}
		}
		//////////////

		
		protected override void Dispose( bool disposing )
		{
			if (disposing)
				GC.SuppressFinalize(this);
			if (disposing)
				if (components != null)
					components.Dispose();
			base.Dispose( disposing );
		}


		#region Designer Code

		
		private void InitializeComponent()
		{
			this.cbExpression = new DalleZo.Avalanche.Alerts.ComboBoxWithHistory();
			this.SuspendLayout();
			// 
			// cbExpression
			// 
			this.cbExpression.Location = new System.Drawing.Point(104, 0);
			this.cbExpression.Name = "cbExpression";
			this.cbExpression.Size = new System.Drawing.Size(64, 16);
			this.cbExpression.TabIndex = 2;
			this.cbExpression.KeyHandler += new DalleZo.Avalanche.Alerts.KeyHandlerType(this.OnHandleKey);
			this.cbExpression.TextChanged += new System.EventHandler(this.AnythingChanged);
			// 
			// ConditionGridRowEditor
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cbExpression});
			this.Name = "ConditionGridRowEditor";
			this.Size = new System.Drawing.Size(728, 23);
			this.ResumeLayout(false);

		}
		#endregion



		
	}
}
