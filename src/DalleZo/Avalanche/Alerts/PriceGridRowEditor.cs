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
	/// Row editor for a price alert: a symbol, a quote field, an Above and a Below threshold, and a
	/// label that shows the field's live value from an alert instrument.
	/// </summary>
	public class PriceGridRowEditor : GridRowEditor
	{
		// Designer components
		//////////////////////
		public System.Windows.Forms.Label laValue;
		public PassControlTextBox txtValueBelow;
		public PassControlTextBox txtValueAbove;
		public CroppedCombo cbField;
		public SymbolEditWithHistory cbSymbol;
		private System.ComponentModel.Container components;

		///////////////////////////////////////////
		

		// MyValue - put data in while detecting errors, then use it to update main document 
		//	(while preserving undo stack).
		private AlertInstrument	myInstrument = null;
		private string			myReqdInstrument = "";
		/// <summary>
		/// An empty Above field leaves +infinity and an empty Below field leaves -infinity, so a
		/// missing bound can never be crossed. FieldValidate always stores one of these when a box
		/// is blank.
		/// </summary>
		private double			myValueAbove = Double.PositiveInfinity;
		private double			myValueBelow = Double.NegativeInfinity;


		public PriceGridRowEditor(LorleZo.StringHistory history)
		{
			// This is a static event, and Dispose does not unhook it, so the class's static
			// delegate keeps each editor alive after disposal.
			FormatDefinition.Changed += new FormatDefinitionChanged(OnFormatDefChanged);

			// Required for Windows Form Designer support
			InitializeComponent();
			cbSymbol.StringHistory = history;
			DalleZo.Windows.Forms.Utility.MenuFont.ImbueInto(this);

			// Preload field combo viz field tags
			cbField.Items.AddRange(AlertsFields.FieldItems);

			// We're at the end of initting - make recomputation smarter.
			FinishInitializing();


		}


		public override Control DefaultSelectableControl
		{
			get { return cbSymbol.ComboBox; }
		}


		// Called when this class has put some new data into the document. This happens after a valid
		//	new document rowtext has been placed in the GridRow. This really means that we have just
		//	received some new data into the PriceGridRowEditor's Fields.
		public override void NewValuesSet()
		{
			// The threshold boxes stay disabled until the new instrument reports
			// FinishedWithoutError, so no value can be typed before its format is known.
			txtValueAbove.Enabled	= false;
			txtValueBelow.Enabled 	= false;

			// Retry the global
			myReqdInstrument = "";
			// Preload the global instrument here
			TryGetInstrument();
		}


		/// <summary>
		/// Validates all controls in the GridRowEditor. A true return value indicates validation success. If
		///	result is false, myErrorDesc contains a string description of the field or condition is invalid.
		/// </summary>
		/// <returns>true if everything is valid, false otherwise</returns>
		public override bool FieldValidate(bool showErrorNotification)
		{
			// The symbol check goes first because every later step needs myInstrument, which only
			// exists for a non-empty symbol.
			if (cbSymbol.Text.Trim() == "")
			{
				ActiveControl = cbSymbol;
				cbSymbol.FocusComboBox();
				if (showErrorNotification)
					InputValidator.ShowHint(" ", 0, "The Expression field cannot be emtpy", true, cbSymbol);
				myErrorDesc = "the Expression field is empty";
				myErrorControl = cbSymbol;
				return false;
			}

			// Check that the symbol is valid here using expressioncheck(), because it would be too
			//	expensive to create instrument when incurring text changes.
			if (showErrorNotification)
			{
				string symbol = cbSymbol.Text.Trim();
				// This can rewrite symbol through ref into a cleaned form. Text is only set when
				// the result differs, so an unchanged symbol does not raise TextChanged and
				// rebuild the instrument.
				if (!InputValidator.UpdateValidateAndShowHint(AlertsManager.Instance.Kit, ref symbol, PreferWhat.Symbol, cbSymbol))
				{
					myErrorDesc = "the Expression field is invalid";
					myErrorControl = cbSymbol;
					return false;
				}
				// Silently clean up, but don't incur text change cost.
				if (cbSymbol.Text != symbol)
					cbSymbol.Text = symbol;
			}
			

			// Make sure both these are still OK, and that we are also ready for alert retrieval.
			if (myInstrument == null)
			{
				ActiveControl = cbSymbol;
				cbSymbol.FocusComboBox();
				if (showErrorNotification)
					InputValidator.ShowHint(cbSymbol.Text, 0, "The Expression field is invalid", true, cbSymbol);
				myErrorDesc = "the Expression field is invalid";
				myErrorControl = cbSymbol;
				return false;
			}
			if (!myInstrument.IsValidExpression())
			{
				ActiveControl = cbSymbol;
				cbSymbol.FocusComboBox();
				if (showErrorNotification)
					InputValidator.ShowHint(cbSymbol.Text, myInstrument.ExpressionErrorColumn, myInstrument.ExpressionErrorMessage, true, cbSymbol);
				myErrorDesc = myInstrument.ExpressionErrorMessage;
				myErrorControl = cbSymbol;
				return false;
			}
			if (myInstrument.StatusCode == StatusCode.Working)
			{
				ActiveControl = cbSymbol;
				cbSymbol.FocusComboBox();
				if (showErrorNotification)
					InputValidator.ShowHint(cbSymbol.Text, 0, "The Expression has not been retrieved yet", true, cbSymbol);
				myErrorDesc = "the Expression could not be retrieved";
				myErrorControl = cbSymbol;
				return false;
			}
			if (myInstrument.StatusCode == StatusCode.FinishedWithError)
			{
				ActiveControl = cbSymbol;
				cbSymbol.FocusComboBox();
				if (showErrorNotification)
					InputValidator.ShowHint(cbSymbol.Text, 0, "The Expression could not be retrieved", true, cbSymbol);
				myErrorDesc = "the Expression could not be retrieved";
				myErrorControl = cbSymbol;
				return false;
			}
			// At least one bound is required; one alone is enough, and the other falls back to its
			// infinity.
			if (txtValueBelow.Text.Trim() == "" && txtValueAbove.Text.Trim() == "")
			{
				ActiveControl = txtValueAbove;
				if (showErrorNotification)
					InputValidator.ShowHint(" ", 0, "Both Above and Below fields cannot be empty", true, txtValueAbove);
				myErrorDesc = "both Above and Below fields are empty";
				myErrorControl = txtValueAbove;
				return false;
			}


			// If we get this far, we know the symbol is valid.
			cbSymbol.SetMRUItem(cbSymbol.Text);


			// Fill in the value fields
			System.Type fieldType = myInstrument.ReadFieldValue(cbField.Text).GetType();
			if (fieldType == typeof(Price))														// PRICES
			{
				if (txtValueAbove.Text.Trim() != "")
				{
					// Parse failure shows up as an undefined Price, not an exception, so it is
					// tested with IsUndefined.
					Price price = myInstrument.FormatDefinition.ParsePrice(txtValueAbove.Text, true);
					if (price.IsUndefined())
					{
						ActiveControl = txtValueAbove;
						if (showErrorNotification)
							InputValidator.ShowHint(txtValueAbove.Text, 0, "The Above field is not correctly formatted", true, txtValueAbove);
						myErrorDesc = "the Above field is not correctly formatted";
						myErrorControl = txtValueAbove;
						return false;
					}
					// It's ok; reformat the text, and set the variable
					myValueAbove = (double) price;
					// The text is written back in the instrument's own format, so after a
					// successful validation both boxes show the canonical form of the stored
					// value.
					txtValueAbove.Text = myInstrument.FormatDefinition.Format(myValueAbove);
				}
				else
				{
					myValueAbove = Double.PositiveInfinity;
					txtValueAbove.Text = "";
				}


				if (txtValueBelow.Text.Trim() != "")
				{
					Price price = myInstrument.FormatDefinition.ParsePrice(txtValueBelow.Text, true);
					if (price.IsUndefined())
					{
						ActiveControl = txtValueBelow;
						if (showErrorNotification)
							InputValidator.ShowHint(txtValueBelow.Text, 0, "The Below field is not correctly formatted", true, txtValueBelow);
						myErrorDesc = "the Below field is not correctly formatted";
						myErrorControl = txtValueBelow;
						return false;
					}
					// It's ok; reformat the text, and set the variable
					myValueBelow = (double) price;
					txtValueBelow.Text = myInstrument.FormatDefinition.Format(myValueBelow);
				}
				else
				{
					myValueBelow = Double.NegativeInfinity;
					txtValueBelow.Text = "";
				}
					
				return true;
			}
			else
			if (fieldType == typeof(double))													// DOUBLE
			{
				try
				{
					if (txtValueAbove.Text.Trim() != "")
					{
						// Double.Parse uses the current culture and throws on bad text. The bare
						// catch turns any such exception into a validation failure for this box.
						myValueAbove = Double.Parse(txtValueAbove.Text);
					}
					else
					{
						myValueAbove = Double.PositiveInfinity;
						txtValueAbove.Text = "";
					}
				}
				catch
				{
					ActiveControl = txtValueAbove;
					if (showErrorNotification)
						InputValidator.ShowHint(txtValueAbove.Text, 0, "The Above field is not correctly formatted", true, txtValueAbove);
					myErrorDesc = "the Above field is not correctly formatted";
					myErrorControl = txtValueAbove;
					return false;
				}


				try
				{
					if (txtValueBelow.Text.Trim() != "")
					{
						myValueBelow = Double.Parse(txtValueBelow.Text);
					}
					else
					{
						myValueBelow = Double.NegativeInfinity;
						txtValueBelow.Text = "";
					}
				}
				catch
				{
					ActiveControl = txtValueBelow;
					if (showErrorNotification)
						InputValidator.ShowHint(txtValueBelow.Text, 0, "The Below field is not correctly formatted", true, txtValueBelow);
					myErrorDesc = "the Below field is not correctly formatted";
					myErrorControl = txtValueBelow;
					return false;
				}


				return true;
			}
			else
			if (fieldType == typeof(int) || fieldType == typeof(long))							// INT, LONG
			{
				try
				{
					if (txtValueAbove.Text.Trim() != "")
					{
						// Int64.Parse rejects decimals, so for an integer field 10.5 fails while
						// 10 is stored as 10.0.
						myValueAbove = Int64.Parse(txtValueAbove.Text);
					}
					else
					{
						myValueAbove = Double.PositiveInfinity;
						txtValueAbove.Text = "";
					}
				}
				catch
				{
					ActiveControl = txtValueAbove;
					if (showErrorNotification)
						InputValidator.ShowHint(txtValueAbove.Text, 0, "The Above field is not correctly formatted", true, txtValueAbove);
					myErrorDesc = "the Above field is not correctly formatted";
					myErrorControl = txtValueAbove;
					return false;
				}


				try
				{
					if (txtValueBelow.Text.Trim() != "")
					{
						myValueBelow = Int64.Parse(txtValueBelow.Text);
					}
					else
					{
						myValueBelow = Double.NegativeInfinity;
						txtValueBelow.Text = "";
					}
				}
				catch
				{
					ActiveControl = txtValueBelow;
					if (showErrorNotification)
						InputValidator.ShowHint(txtValueBelow.Text, 0, "The Below field is not correctly formatted", true, txtValueBelow);
					myErrorDesc = "the Below field is not correctly formatted";
					myErrorControl = txtValueBelow;
					return false;
				}


				return true;
			}
			else
			{	// Most fields in most instruments use doubles or prices.
				return false;
			}
			
		}


		/// <summary>
		/// Handle alphanumeric keypress.
		/// </summary>
		/// <param name="val">the key pressed</param>
		public override void PassAlphaNumeric(string val)
		{
			// The key that started editing replaces the whole symbol text, and the caret goes to
			// the end so typing continues after it.
			cbSymbol.Text = val;
			cbSymbol.MoveCaretToEnd();
		}


		public double FieldValueAbove
		{
			get { return myValueAbove; }
		}
		public double FieldValueBelow
		{
			get { return myValueBelow; }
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

			// Layout
			int left = 0;
			for (int i = 0; i < hItems.Length; ++i)
			{
				int width = hItems[i].Width;
				switch ((AlertsFieldTags) hItems[i].Tag)
				{
					// Each control starts 1 or 2 pixels into its column and is 2 or 3 pixels
					// narrower. For example, a column at 100 with width 80 puts cbSymbol at 101
					// with width 78.
					case AlertsFieldTags.FldEnabled:		chkEnabled.Left = left + 1;		chkEnabled.Width = width - 3;		break;
					case AlertsFieldTags.FldSymbol:			cbSymbol.Left = left + 1;		cbSymbol.Width = width - 2;			break;
					case AlertsFieldTags.FldField:			cbField.Left = left + 1;		cbField.Width = width - 2;			break;
					case AlertsFieldTags.FldCurrentValue:	laValue.Left = left + 1;		laValue.Width = width - 2;			break;
					case AlertsFieldTags.FldAbove:			txtValueAbove.Left = left + 1;	txtValueAbove.Width = width - 3;	break;
					case AlertsFieldTags.FldBelow:			txtValueBelow.Left = left + 1;	txtValueBelow.Width = width - 3;	break;
					case AlertsFieldTags.FldNote:			txtNote.Left = left + 2;		txtNote.Width = width - 3;			break;
					case AlertsFieldTags.FldEMailSubject:	txtEMailSubject.Left = left + 2; txtEMailSubject.Width = width - 3; break;
				}
				// left always moves on by the full column width, even for tags with no matching
				// control.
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
			if (control == cbSymbol)
				return AlertsFieldTags.FldSymbol;
			else
			if (control == cbField)
				return AlertsFieldTags.FldField;
			else
			if (control == laValue)
				return AlertsFieldTags.FldCurrentValue;
			else
			if (control == txtValueAbove)
				return AlertsFieldTags.FldAbove;
			else
			if (control == txtValueBelow)
				return AlertsFieldTags.FldBelow;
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
				case AlertsFieldTags.FldSymbol:				return cbSymbol;
				case AlertsFieldTags.FldField:				return cbField;
				case AlertsFieldTags.FldCurrentValue:		return laValue;
				case AlertsFieldTags.FldAbove:				return txtValueAbove;
				case AlertsFieldTags.FldBelow:				return txtValueBelow;
				case AlertsFieldTags.FldNote:				return txtNote;
				case AlertsFieldTags.FldEMailSubject:		return txtEMailSubject;
				default:									return null;
			}
		}
		///////////////////


		protected override void Dispose( bool disposing )
		{
			if (disposing)
				GC.SuppressFinalize(this);
			if (disposing)
			{
				// This unhooks and disposes the live instrument before the components go, so no
				// instrument event reaches a disposed label.
				DisposeInstrument();
				if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Designer Code

		private void InitializeComponent()
		{
			this.laValue = new System.Windows.Forms.Label();
			this.txtValueAbove = new PassControlTextBox();
			this.txtValueBelow = new PassControlTextBox();
			this.cbField = new DalleZo.Avalanche.Alerts.CroppedCombo();
			this.cbSymbol = new DalleZo.Avalanche.Alerts.SymbolEditWithHistory();
			this.SuspendLayout();
			// 
			// laValue
			// 
			this.laValue.Location = new System.Drawing.Point(256, 0);
			this.laValue.Name = "laValue";
			this.laValue.Size = new System.Drawing.Size(96, 24);
			this.laValue.TabIndex = 0;
			this.laValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtValueAbove
			// 
			this.txtValueAbove.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtValueAbove.Enabled = false;
			this.txtValueAbove.Location = new System.Drawing.Point(464, 4);
			this.txtValueAbove.MaxLength = 16;
			this.txtValueAbove.Name = "txtValue";
			this.txtValueAbove.Size = new System.Drawing.Size(80, 14);
			this.txtValueAbove.TabIndex = 5;
			this.txtValueAbove.Text = "";
			this.txtValueAbove.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtValueAbove.TextChanged += new System.EventHandler(this.AnythingChanged);
			// 
			// txtValueBelow
			// 
			this.txtValueBelow.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtValueBelow.Enabled = false;
			this.txtValueBelow.Location = new System.Drawing.Point(464, 4);
			this.txtValueBelow.MaxLength = 16;
			this.txtValueBelow.Name = "txtValue";
			this.txtValueBelow.Size = new System.Drawing.Size(80, 14);
			this.txtValueBelow.TabIndex = 6;
			this.txtValueBelow.Text = "";
			this.txtValueBelow.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtValueBelow.TextChanged += new System.EventHandler(this.AnythingChanged);
			// 
			// cbField
			// 
			this.cbField.Location = new System.Drawing.Point(176, 0);
			this.cbField.Name = "cbField";
			this.cbField.Size = new System.Drawing.Size(72, 17);
			this.cbField.Sorted = false;
			this.cbField.TabIndex = 3;
			this.cbField.KeyHandler += new DalleZo.Avalanche.Alerts.KeyHandlerType(this.OnHandleKey);
			this.cbField.DataChanged += new System.EventHandler(this.AnythingChanged);
			// 
			// cbSymbol
			// 
			this.cbSymbol.Location = new System.Drawing.Point(104, 0);
			this.cbSymbol.Name = "txtSymbol";
			this.cbSymbol.Size = new System.Drawing.Size(64, 16);
			this.cbSymbol.TabIndex = 2;
			this.cbSymbol.KeyHandler += new DalleZo.Avalanche.Alerts.KeyHandlerType(this.OnHandleKey);
			this.cbSymbol.SelectClick += new System.EventHandler(this.OnSymbolSelect);
			this.cbSymbol.TextChanged += new System.EventHandler(this.AnythingChanged);
			this.cbSymbol.Leave += new System.EventHandler(this.OnLeaveSymbol);
			// 
			// PriceGridRowEditor
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cbSymbol,
																		  this.cbField,
																		  this.laValue,
																		  this.txtValueAbove,
																		  this.txtValueBelow});
			this.Name = "PriceGridRowEditor";
			this.Size = new System.Drawing.Size(728, 23);
			this.ResumeLayout(false);

		}
		#endregion


		// EVENT DISPATCH
		protected override void AnythingChanged(object sender, System.EventArgs e)
		{
			base.AnythingChanged(sender, e);

			// cbField may raise the change from its inner combo, so both senders count as a field
			// change.
			if (sender == cbField || sender == cbField.UnderlyingCombo)
				OnFieldChanged();
			if (sender == cbSymbol)
				OnSymbolChanged();
		}


		// Put up the symbol chooser to pick an instrument, then insert the chosen symbol into
		//	cbSymbol.Text.
		private void OnSymbolSelect(object sender, System.EventArgs e)
		{
			string[] syms = DalleZo.Avalanche.SymbolChoice.SymbolChoice.Choose(AlertsManager.Instance.Kit, this, new Point(0, 0), new SymbolName(cbSymbol.Text), false);
			// Only a single chosen symbol is used; cancelling or picking several leaves the text
			// unchanged.
			if (syms.Length == 1)
			{
				cbSymbol.Text = syms[0];
				cbSymbol.FocusComboBox();
				cbSymbol.MoveCaretToEnd();
			}
		}


		// Retrieve the instrument
		private void OnLeaveSymbol(object sender, System.EventArgs e)
		{
			TryGetInstrument();
		}


		//////////////////
		// GLOBAL
		//////////////////


		private void OnSymbolChanged()
		{
			// The old value is cleared at once, because the new instrument may not be ready yet.
			laValue.Text = "";
			TryGetInstrument();
		}


		// Get rid of global instrument if present.
		private void DisposeInstrument()
		{
			// The boxes are disabled before the instrument goes, and only a FinishedWithoutError
			// status turns them back on.
			txtValueAbove.Enabled = false;
			txtValueBelow.Enabled = false;
			if (myInstrument != null)
			{
				myInstrument.StatusChangedEvent -= new StatusChanged(OnInstrumentStatusChanged);
				myInstrument.ContentChangedEvent -= new System.EventHandler(OnInstrumentContextChanged);
				myInstrument.Dispose();
				myInstrument = null;
			}
		}


		// Delete the global instrument if there, and retrieve another if the symbol field is filled
		//	and the instrument is different.
		private void TryGetInstrument()
		{
			// Test if any change
			SymbolName symbol = new SymbolName(cbSymbol.Text);
			// Comparing decoded names stops a reformatted symbol from rebuilding the instrument.
			// NewValuesSet clears myReqdInstrument to force a rebuild.
			if (new SymbolName(myReqdInstrument).Decoded == symbol.Decoded)
				return;


			DisposeInstrument();


			// An empty symbol leaves no instrument, which FieldValidate reports as invalid.
			if (cbSymbol.Text != "")
			{
				// Create one and set the key reqd
				myReqdInstrument = cbSymbol.Text;
				myInstrument = AlertsManager.Instance.CreateAlertInstrument(myReqdInstrument);
				myInstrument.StatusChangedEvent += new StatusChanged(OnInstrumentStatusChanged);
				myInstrument.ContentChangedEvent += new System.EventHandler(OnInstrumentContextChanged);

				// If already finished - refresh
				if (myInstrument.StatusCode == StatusCode.FinishedWithoutError)
				{
					OnInstrumentContextChanged(myInstrument, new EventArgs());
					txtValueAbove.Enabled = true;
					txtValueBelow.Enabled = true;
				}
			}
		}


		private void OnInstrumentStatusChanged(StatusSource source)
		{
			// When the instrument is up and running..
			if (myInstrument.StatusCode == StatusCode.FinishedWithoutError)
			{
				OnInstrumentContextChanged(myInstrument, new EventArgs());
			
				txtValueAbove.Enabled = true;
				txtValueBelow.Enabled = true;
			}
		}


		// Show the current value of the selected field.
		private void OnInstrumentContextChanged(object source, EventArgs e)
		{
			// This is reached only while myInstrument is set, because every caller checks for it
			// or is one of its own handlers.
			laValue.Text = myInstrument.ReadFormattedFieldValue(cbField.Text);
		}


		private void OnFieldChanged()
		{
			if (myInstrument != null && myInstrument.StatusCode == StatusCode.FinishedWithoutError)
				OnInstrumentContextChanged(myInstrument, new EventArgs());
		}

		private void OnFormatDefChanged()
		{
			// N/A
		}
	}
}
