/*
 * Dialog for editing the nine fan lines of a Gann fan owner. Each row holds a visibility checkbox,
 * an angle box, a color picker and a width box, and the read-only start price and time of the
 * owner's first point are shown beside them. The owner-taking constructor builds the nine rows and
 * then copies the owner's current values into them. OK and Apply both go through ApplySettings,
 * which checks every row and pushes the values to the owner as undoable actions, and also as new
 * defaults when asked. Width boxes take numeric keys and are range-checked as they change, while
 * angle boxes also accept the culture's decimal separator.
 */
namespace DalleZo.Avalanche.Charts.Annotations {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using UtilityLibrary.Old;

	public class GannFanPropDlg : System.Windows.Forms.Form {
		/// <summary>
		/// Builds only the designer controls: the row arrays stay unfilled and myOwner stays unset,
		/// because rows and owner are set up only by the other constructor.
		/// </summary>
		public GannFanPropDlg() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public GannFanPropDlg(GannFannCommon owner) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Rows must exist before InitControls fills them, and myOwner must be set before
			// InitControls reads it, so keep this order.
			CreateControls();

			myOwner = owner;
			InitControls();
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
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.txtBprice = new System.Windows.Forms.TextBox();
			this.txtBTime = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.saveSettings = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(8, 272);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(312, 8);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(72, 288);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(160, 288);
			this.btnApply.Name = "btnApply";
			this.btnApply.TabIndex = 2;
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(248, 288);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(65, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(45, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Angle";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(115, 10);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "Color";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(152, 10);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(35, 16);
			this.label3.TabIndex = 6;
			this.label3.Text = "Width";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(208, 10);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(96, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Beginning price:";
			// 
			// txtBprice
			// 
			this.txtBprice.BackColor = System.Drawing.SystemColors.Info;
			this.txtBprice.Location = new System.Drawing.Point(208, 30);
			this.txtBprice.Name = "txtBprice";
			this.txtBprice.ReadOnly = true;
			this.txtBprice.Size = new System.Drawing.Size(112, 20);
			this.txtBprice.TabIndex = 8;
			this.txtBprice.Text = "";
			// 
			// txtBTime
			// 
			this.txtBTime.BackColor = System.Drawing.SystemColors.Info;
			this.txtBTime.Location = new System.Drawing.Point(208, 80);
			this.txtBTime.Name = "txtBTime";
			this.txtBTime.ReadOnly = true;
			this.txtBTime.Size = new System.Drawing.Size(112, 20);
			this.txtBTime.TabIndex = 10;
			this.txtBTime.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(208, 64);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(96, 16);
			this.label5.TabIndex = 9;
			this.label5.Text = "Beginning time:";
			// 
			// saveSettings
			// 
			this.saveSettings.Location = new System.Drawing.Point(216, 120);
			this.saveSettings.Name = "saveSettings";
			this.saveSettings.Size = new System.Drawing.Size(104, 16);
			this.saveSettings.TabIndex = 11;
			this.saveSettings.Text = "Set as default";
			// 
			// GannFanPropDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(330, 319);
			this.Controls.Add(this.saveSettings);
			this.Controls.Add(this.txtBTime);
			this.Controls.Add(this.txtBprice);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GannFanPropDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Gann Fan Properties";
			this.ResumeLayout(false);

		}
		#endregion

		/// --------------------------------------------------------------------	
		/// <summary>
		/// Create controls
		/// </summary>
		private void CreateControls() {
			// One row per fan line, nine in all, matching the owner's nine lines and the nine
			// captions in myAnglesName.
			for( int j = 0; j < 9; j++) {
				// CheckBox - visible state
				this.myFanLinesVisibleStatus[j] = new System.Windows.Forms.CheckBox();
				// Rows stack down from y = 30, one checkbox height plus a 2-pixel gap apart; if
				// that height were 24, row 2 would start at 30 + 26*2 = 82.
				int lastTextBoxTop =
					30 + (myFanLinesVisibleStatus[j].Height + 2)*j;
				myFanLinesVisibleStatus[j].Location = new Point(15, lastTextBoxTop);
				myFanLinesVisibleStatus[j].TabIndex = j;
				myFanLinesVisibleStatus[j].Text = myAnglesName[j];
				myFanLinesVisibleStatus[j].Width = 45;

				// TextBox - Angles to draw
				this.myAngles[j] = new System.Windows.Forms.TextBox();
				// Each control sits 5 pixels right of the one before: the checkbox at 15, 45 wide,
				// ends at 60; the angle box runs 65 to 110; the color picker runs 115 to 147; the
				// width box starts at 152. These match the x positions of the Angle, Color and
				// Width labels.
				myAngles[j].Location = new Point( myFanLinesVisibleStatus[j].Right + 5, lastTextBoxTop );
				myAngles[j].TabIndex = j+1;
				myAngles[j].Text = "";
				myAngles[j].Width = 45;
				myAngles[j].KeyPress += new KeyPressEventHandler( this.GannFanPropDlgPercent_KeyPress );

				// EnhancedColorPicker - Fan line colors
				myFanLineColors[j] = new UtilityLibrary.Old.EnhancedColorPicker();
				myFanLineColors[j].BackColor = System.Drawing.Color.White;
				myFanLineColors[j].BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
				myFanLineColors[j].Color = System.Drawing.Color.White;
				myFanLineColors[j].Is3DArrowButton = true;
				myFanLineColors[j].Is3DColorDropDown = true;
				myFanLineColors[j].Location = new System.Drawing.Point(  myAngles[j].Right + 5, lastTextBoxTop );
				myFanLineColors[j].Selectable = true;
				myFanLineColors[j].Size = new System.Drawing.Size(32, myAngles[j].Height);
				myFanLineColors[j].TabIndex = 0;

				//		TextBox - Widths of fan lines
				this.myFanLineWidths[j] = new System.Windows.Forms.TextBox();
				myFanLineWidths[j].Location = new Point( myFanLineColors[j].Right + 5, lastTextBoxTop );
				myFanLineWidths[j].TabIndex = j+1;
				myFanLineWidths[j].Text = "";
				// Two characters plus the numeric key filter keep typed widths short; the real
				// range check is DoCheckWidth, run from the TextChanged handler.
				myFanLineWidths[j].MaxLength = 2;
				myFanLineWidths[j].KeyPress += new KeyPressEventHandler( this.GannFanPropDlg_KeyPress );
				myFanLineWidths[j].TextChanged += new EventHandler( this.GannFanPropDlg_TextChanged );
				myFanLineWidths[j].Width = 35;
			}

			this.Controls.AddRange( myFanLinesVisibleStatus );
			this.Controls.AddRange( myAngles );
			this.Controls.AddRange( myFanLineWidths );
			this.Controls.AddRange( myFanLineColors );
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// Initial information about form controls
		/// </summary>
		private void InitControls() {
			for ( int i = 0; i < 9; i++ ) {
				// Index i here, in ApplySettings and in the owner's VisibleLines, GetFanLine and
				// Angles all refer to the same fan line.
				myFanLinesVisibleStatus[i].Checked = myOwner.VisibleLines[i];

				myFanLineColors[i].Color = myOwner.GetFanLine(i).Color;
				myFanLineWidths[i].Text = myOwner.GetFanLine(i).Width.ToString();
				myAngles[i].Text = myOwner.Angles[i].ToString();
			}

			// The custom format drops a leading zero and trailing zeros, so 1234.5 shows as 1234.5
			// and 0.25 as .25; the time uses the culture's short date pattern.
			txtBprice.Text = myOwner.GetPoint(0).GetValue().ToString("####.##");
			txtBTime.Text = myOwner.GetPoint(0).GetDateTime().ToString("d");

			// The default box starts unchecked every time, so defaults are saved only when the
			// user ticks it in this session.
			saveSettings.Checked = false;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// Execute user's request - apply properties
		/// </summary>
		private bool ApplySettings() {
			bool[] aLinesVisibilityPropertyStatus = new bool[9];
			Color[] aLinesColorPropertyStatus = new Color[9];
			int[] aLinesWidthPropertyStatus = new int[9];
			float[] aAnglesArray = new float[9];
			bool bCurrentSettingsInvalid = false;
			// The first bad width or angle stops the loop and focuses that box, leaving the arrays
			// partly filled; nothing is applied in that case.
			for ( int i = 0; i < 9; i++ ) {
				aLinesVisibilityPropertyStatus[i] = myFanLinesVisibleStatus[i].Checked;
				aLinesColorPropertyStatus[i] = myFanLineColors[i].Color;

				// Check: width of drawing fan lines - must be an integer
				//			between 1 and the maximum line width
				if ( !this.DoCheckWidth( myFanLineWidths[i].Text ) ) {
					bCurrentSettingsInvalid = true;
					myFanLineWidths[i].Focus();
					break;
				}
				// DoCheckWidth has already shown that this text parses as an int in range.
				aLinesWidthPropertyStatus[i] = int.Parse( myFanLineWidths[i].Text );

				// Check: Angles - must be number value
				try {
					// Parsed with the current culture, the same one whose decimal separator the
					// angle key filter lets through; a bad angle only gets focus, with no message
					// box.
					aAnglesArray[i] = float.Parse( myAngles[i].Text );
				}
				catch {
					bCurrentSettingsInvalid = true;
					myAngles[i].Focus();
					break;
				}
			}
			if ( !bCurrentSettingsInvalid ) {
				DalleZo.Utility.Undo.UserAction actionSetFanProperties =
					new GannFanPropertiesAction( 
						myOwner, 
						aLinesVisibilityPropertyStatus, 
						aLinesColorPropertyStatus,
						aLinesWidthPropertyStatus,
						aAnglesArray );

				DalleZo.Utility.Undo.UserAction actionSetFanAsDefault = null;
				// With Set as default ticked, a composite undo action is opened before either
				// action runs. The fan change and the new defaults are then undone as one step,
				// named after the fan action plus " and defaults".
				if ( saveSettings.Checked ) {
					actionSetFanAsDefault = new DefaultGannFanPropertiesAction(
						aAnglesArray,
						aLinesVisibilityPropertyStatus, 
						aLinesColorPropertyStatus,
						aLinesWidthPropertyStatus );
					DalleZo.Utility.Undo.UndoBuffer.Get.BeginCompositeAction(
						actionSetFanProperties.GetActionName() + " and defaults" );
				}

				DalleZo.Utility.Undo.UndoBuffer.Get.Execute( actionSetFanProperties );
				if ( actionSetFanAsDefault != null ) {
					DalleZo.Utility.Undo.UndoBuffer.Get.Execute( actionSetFanAsDefault );
					DalleZo.Utility.Undo.UndoBuffer.Get.EndCompositeAction();
				}
			}
			// True means the values were applied; callers use false to keep the dialog open or to
			// skip the redraw.
			return !bCurrentSettingsInvalid;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// Ok button clicked
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e) {
			if ( !this.ApplySettings() ) {
				// The button's DialogResult of OK would close the form; resetting it to None keeps
				// the form open so the user can correct the focused box.
				this.DialogResult = DialogResult.None;
			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// Apply button Clicked
		/// </summary>
		private void btnApply_Click(object sender, System.EventArgs e)	{
			// Apply leaves the dialog open, so the owner's layer group is told its data changed
			// and can show the new settings right away.
			if( this.ApplySettings() )
				myOwner.Layer.LayerGroup.OnDataChanged(); 
		}

		// - - - ===  HELPERS  === - - -

		/// --------------------------------------------------------------------
		/// <summary>
		/// Check value of width
		/// </summary>
		private bool DoCheckWidth( string val ) {
			int nVal = 0;
			bool wrongVal = false;
			// try to convert to int
			try {
				// Null or empty text becomes 0 and fails the range test, and text that Int32.Parse
				// rejects sets wrongVal. If LineItem.MaxLineWidth were 10, "0" and "11" would fail
				// and "5" would pass.
				nVal = val != null && val != "" ? Int32.Parse( val ): 0;
			} catch {
				wrongVal = true;
			}
			if ( nVal < 1 || nVal > LineItem.MaxLineWidth || wrongVal ) {
				System.Windows.Forms.MessageBox.Show(
					this, 
					"Line width must be between 1 and " + LineItem.MaxLineWidth + ".",
					"Invalid Value",
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// Key pressed to edit width - handle this key press to check
		///		if value entered is digit
		/// </summary>
		private void GannFanPropDlg_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			// Handled = true drops the key, so only numeric characters and control keys such as
			// Backspace get through.
			e.Handled = !Char.IsNumber( e.KeyChar ) && !Char.IsControl( e.KeyChar );
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// Text in width text box has changed - handle this event to check
		///		if value entered is in range and focus the text box if
		///		value entered is out of range
		/// </summary>
		private void GannFanPropDlg_TextChanged(object sender, System.EventArgs e) {
			TextBox aTextBox = sender as TextBox;
			// Empty text is skipped so a box can be cleared while retyping; any other out-of-range
			// value shows the error at once and puts focus back on that box.
			if ( aTextBox != null && aTextBox.Text != "" && !this.DoCheckWidth( aTextBox.Text ) ) {
				aTextBox.Focus();
			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// Check keypressing and hadle "bad" key
		/// </summary>
		private void GannFanPropDlgPercent_KeyPress(object sender, KeyPressEventArgs e) {
			// Get System.Globalization.NumberFormatInfo.NumberDecimalSeparator
			char cDecSeparator =
				System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray()[0];
			// Only numeric keys, control keys and the first character of the culture's decimal
			// separator pass, and no sign key is accepted, so negative angles cannot be typed.
			e.Handled = !Char.IsNumber( e.KeyChar ) 
					&& !Char.IsControl( e.KeyChar ) 
					&& e.KeyChar != cDecSeparator;
		}

		private System.ComponentModel.Container components;
		private GannFannCommon myOwner;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txtBprice;
		private System.Windows.Forms.TextBox txtBTime;
		private System.Windows.Forms.CheckBox saveSettings;
		/// <summary>
		/// Row controls, one per fan line, indexed the same way as the owner's lines.
		/// </summary>
		private System.Windows.Forms.CheckBox[] myFanLinesVisibleStatus = new System.Windows.Forms.CheckBox[9];
		private System.Windows.Forms.TextBox[] myAngles = new System.Windows.Forms.TextBox[9];
		private System.Windows.Forms.TextBox[] myFanLineWidths = new System.Windows.Forms.TextBox[9];
		private UtilityLibrary.Old.EnhancedColorPicker[] myFanLineColors = new UtilityLibrary.Old.EnhancedColorPicker[9];
		private string[] myAnglesName = new string[] { "1x8", "1x4", "1x3", "1x2", "1x1", "2x1", "3x1", "4x1", "8x1" };
	}
}
