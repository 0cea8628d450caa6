/*
 * A modal Windows Forms dialog that edits one Fibonacci retracement annotation object. It offers
 * eight rows of display flag, percent, color and width, plus control line, vertical line, label
 * and extension settings. The owner constructor builds the designer controls, then the coded
 * controls, then loads the owner's values into them. Edits go through shared handlers that set a
 * changed flag and clear an applied flag. Apply and OK validate every field and, if all pass,
 * execute a properties action through the undo buffer, grouped with a defaults action when "Set as
 * default" is checked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using UtilityLibrary.Old;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	public class FibonacciRetracementPropDlg : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The annotation being edited; it is read in InitControls and handed to the properties
		/// action. It stays null with the parameterless constructor, which never calls
		/// InitControls.
		/// </summary>
		private FibonacciRetrObject myOwner = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label labPercent;
		private System.Windows.Forms.Label labColor;
		private System.Windows.Forms.Label labRetrWidth;
		private System.Windows.Forms.CheckBox chkControlLineDisplay;
		private System.Windows.Forms.CheckBox chkVerticalLineDisplay;
		private System.Windows.Forms.CheckBox chkDisplayPercents;
		private System.Windows.Forms.CheckBox chkDisplayPrices;
		/// <summary>
		/// Each of the four row arrays holds eight entries, and index i in each refers to owner
		/// retracement i, both when loading and when applying. The loops hard-code the count 8, so
		/// these sizes must change together with them.
		/// </summary>
		private System.Windows.Forms.TextBox[] myPercentRates = new System.Windows.Forms.TextBox[8];
		private EnhancedColorPicker[] myRetracementColors = new EnhancedColorPicker[8];
		private System.Windows.Forms.TextBox[] myRetracementWidth = new System.Windows.Forms.TextBox[8];
		private System.Windows.Forms.CheckBox[] myRetracementVisibleStatus = new System.Windows.Forms.CheckBox[8];
		private EnhancedColorPicker clrControlLine;
		private EnhancedColorPicker clrVerticalLine;
		private System.Windows.Forms.RadioButton radExtendForever;
		private System.Windows.Forms.RadioButton radExtendFinite;
		private System.Windows.Forms.TextBox txtControlLineWidth;
		private System.Windows.Forms.TextBox txtVerticalLineWidth;
		private System.Windows.Forms.TextBox txtExtendRetracementWidth;
		private System.Windows.Forms.Label labCtrlLineColor;
		private System.Windows.Forms.Label labCtrlLineWidth;
		private System.Windows.Forms.Label labVertLineColor;
		private System.Windows.Forms.Label labVertLineWidth;
		private System.Windows.Forms.Label labExtendRetracements;
		/// <summary>
		/// Three thin boxes, 4 pixels high, drawn as horizontal separators in the right-hand
		/// column.
		/// </summary>
		private GroupBox[] splitgroupBoxes = new System.Windows.Forms.GroupBox[3];
		/// <summary>
		/// When checked at apply time, ApplySettings also executes a defaults action built from the
		/// same values. InitControls unchecks it each time values are loaded.
		/// </summary>
		private System.Windows.Forms.CheckBox saveSettings;
		private Label labTimesCtrlLine;
		/// <summary>
		/// The two flags work as a pair. myIschanged is set by the edit handlers and cleared after
		/// loading or a successful apply. myIsApplied is set by a successful apply and cleared by
		/// any edit. Apply and OK call ApplySettings only when the settings have changed and are
		/// not yet applied, so pressing Apply twice executes at most one action.
		/// </summary>
		private bool myIsApplied = false;
		private bool myIschanged = false;


		/// <summary>
		/// Builds the full layout without an owner, so the fields keep their created contents:
		/// empty text and white colors.
		/// </summary>
		public FibonacciRetracementPropDlg()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			CreateMyControls();
		}

		/// <summary>
		/// The call order matters here. InitControls writes into controls that only exist after
		/// CreateMyControls, and it needs myOwner already set.
		/// </summary>
		public FibonacciRetracementPropDlg(FibonacciRetrObject	owner)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			myOwner = owner;
			CreateMyControls();
			InitControls();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
				GC.SuppressFinalize(this);
			
			if( disposing )
			{
				// Drops the reference to the annotation so the dialog no longer holds it after
				// disposal.
				myOwner = null;
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.saveSettings = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.groupBox1.Location = new System.Drawing.Point(8, 240);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(440, 4);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 256);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(296, 256);
			this.btnApply.Name = "btnApply";
			this.btnApply.TabIndex = 2;
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 256);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// saveSettings
			// 
			this.saveSettings.Location = new System.Drawing.Point(344, 112);
			this.saveSettings.Name = "saveSettings";
			this.saveSettings.Size = new System.Drawing.Size(104, 16);
			this.saveSettings.TabIndex = 4;
			this.saveSettings.Text = "Set as default";
			this.saveSettings.CheckStateChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);
			// 
			// FibonacciRetracementPropDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(458, 287);
			this.Controls.Add(this.saveSettings);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FibonacciRetracementPropDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fibonacci Retracement Properties";
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Builds every control that InitializeComponent does not create. Each control's position
		/// is computed from controls already placed, so the order of blocks matters. Row i sits at
		/// y = 30 + (checkbox height + 2) * i. With the default checkbox height of 24, row 0 is at
		/// 30, row 3 at 108 and row 7 at 212. Within a row, each column starts 5 pixels right of
		/// the previous control's Right edge.
		/// </summary>
		private void CreateMyControls()
		{
			int i;
			int yPosition;

			for (i = 0; i < 8; i++)
			{
				myRetracementVisibleStatus[i] = new System.Windows.Forms.CheckBox();
				yPosition = 30 + (myRetracementVisibleStatus[i].Height+2) * i;
				myRetracementVisibleStatus[i].Location = new System.Drawing.Point(15,yPosition);
				myRetracementVisibleStatus[i].Name = "Display" + i;
				myRetracementVisibleStatus[i].TabIndex = i;
				myRetracementVisibleStatus[i].Text = "Display";
				myRetracementVisibleStatus[i].Width = 65;
				// Toggling a row's visibility only marks the dialog as changed; the value is read
				// later in ApplySettings.
				myRetracementVisibleStatus[i].CheckStateChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);

				myPercentRates[i] = new System.Windows.Forms.TextBox();
				myPercentRates[i].Location = new System.Drawing.Point(myRetracementVisibleStatus[i].Right + 5, yPosition);
				myPercentRates[i].Name = "PercentRate" + i;
				myPercentRates[i].TabIndex = i + 1;
				myPercentRates[i].Text = "";
				myPercentRates[i].Width = 45;
				// Percent text is not checked while typing; it is parsed as a double only in
				// ApplySettings. The key filter allows digits, control keys and the culture's
				// decimal separator.
				myPercentRates[i].TextChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);
				myPercentRates[i].KeyPress += new KeyPressEventHandler(FibonacciRetracementPropDlgPercent_KeyPress);

				myRetracementColors[i] = new EnhancedColorPicker();
				myRetracementColors[i].BackColor = Color.White;
				myRetracementColors[i].BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
				myRetracementColors[i].Color = Color.White;
				myRetracementColors[i].Is3DArrowButton = true;
				myRetracementColors[i].Is3DColorDropDown = true;
				myRetracementColors[i].Location = new System.Drawing.Point(myPercentRates[i].Right + 5, yPosition);
				myRetracementColors[i].Name = "enhancedColorPicker1";
				myRetracementColors[i].Selectable = true;
				myRetracementColors[i].Size = new System.Drawing.Size(32, myPercentRates[i].Height);
				myRetracementColors[i].TabIndex = 0;
				myRetracementColors[i].ColorChanged += new EnhancedColorPicker.ColorChangeEventHandler(this.FibonacciRetracementPropDlg_ColorChanged);

				myRetracementWidth[i] = new TextBox();
				myRetracementWidth[i].Location = new System.Drawing.Point(myRetracementColors[i].Right + 5, yPosition);
				myRetracementWidth[i].Name = "PercentRate" + i;
				myRetracementWidth[i].TabIndex = i + 1;
				myRetracementWidth[i].Text = "";
				myRetracementWidth[i].Width = 35;
				// Two characters at most, with digits only from the key filter. On each change the
				// TextChanged handler checks the range from 1 to LineItem.MaxLineWidth.
				myRetracementWidth[i].MaxLength = 2;
				myRetracementWidth[i].TextChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_TextChanged);
				myRetracementWidth[i].KeyPress += new KeyPressEventHandler(FibonacciRetracementPropDlg_KeyPress);
			}
			// The three column headers sit at y = 10, aligned with the Left of the row-0 control
			// in their column.
			this.labPercent = new System.Windows.Forms.Label();
			this.labPercent.Location = new System.Drawing.Point(myPercentRates[0].Left, 10);
			this.labPercent.Name = "Percentlabel";
			this.labPercent.Size = new System.Drawing.Size(48, 16);
			this.labPercent.TabIndex = 0;
			this.labPercent.Text = "Percent";
			
			this.labColor = new System.Windows.Forms.Label();
			this.labColor.Location = new System.Drawing.Point(myRetracementColors[0].Left, 10);
			this.labColor.Name = "Colorlabel";
			this.labColor.Size = new System.Drawing.Size(32, 16);
			this.labColor.TabIndex = 0;
			this.labColor.Text = "Color";

			this.labRetrWidth = new System.Windows.Forms.Label();
			this.labRetrWidth.Location = new System.Drawing.Point(myRetracementWidth[0].Left, 10);
			this.labRetrWidth.Name = "RetracementWidthlabel";
			this.labRetrWidth.Size = new System.Drawing.Size(40, 16);
			this.labRetrWidth.TabIndex = 0;
			this.labRetrWidth.Text = "Width";

			chkControlLineDisplay = new System.Windows.Forms.CheckBox();
			// The right-hand column starts 8 pixels past the Width header's Right edge. Its
			// controls line up with the rows of the left grid: row 0 holds the control line and
			// row 1 holds the vertical line. Rows 3 to 7 hold the label toggles and the extension
			// choice.
			chkControlLineDisplay.Location = new System.Drawing.Point(labRetrWidth.Right + 8, 10);
			chkControlLineDisplay.Name = "ControlLineDisplay";
			chkControlLineDisplay.TabIndex = 0;
			chkControlLineDisplay.Text = "Display control line";
			chkControlLineDisplay.Width = 125;
			chkControlLineDisplay.Height = 16;
			chkControlLineDisplay.CheckedChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);

			labCtrlLineColor = new System.Windows.Forms.Label();
			// Labels sit 4 pixels below the matching text box Top so their text lines up with the
			// box contents.
			labCtrlLineColor.Location = new System.Drawing.Point(labRetrWidth.Right + 8, myPercentRates[0].Top + 4);
			labCtrlLineColor.Name = "ControlLinelabel";
			labCtrlLineColor.Size = new System.Drawing.Size(100, 16);
			labCtrlLineColor.TabIndex = 0;
			labCtrlLineColor.Text = "Control line color:";

			clrControlLine = new EnhancedColorPicker();
			clrControlLine.BackColor = Color.White;
			clrControlLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			clrControlLine.Color = Color.White;
			clrControlLine.Is3DArrowButton = true;
			clrControlLine.Is3DColorDropDown = true;
			clrControlLine.Location = new System.Drawing.Point(labCtrlLineColor.Right + 5, myPercentRates[0].Top);
			clrControlLine.Name = "enhancedColorPicker1";
			clrControlLine.Selectable = true;
			clrControlLine.Size = new System.Drawing.Size(32, myPercentRates[0].Height);
			clrControlLine.TabIndex = 0;
			clrControlLine.ColorChanged += new EnhancedColorPicker.ColorChangeEventHandler(this.FibonacciRetracementPropDlg_ColorChanged);

			labCtrlLineWidth = new System.Windows.Forms.Label();
			labCtrlLineWidth.Location = new System.Drawing.Point(clrControlLine.Right + 5, myPercentRates[0].Top + 4);
			labCtrlLineWidth.Name = "ControlLineWidthlabel";
			labCtrlLineWidth.Size = new System.Drawing.Size(40, 16);
			labCtrlLineWidth.TabIndex = 0;
			labCtrlLineWidth.Text = "Width:";

			this.txtControlLineWidth = new System.Windows.Forms.TextBox();
			txtControlLineWidth.Location = new System.Drawing.Point(labCtrlLineWidth.Right + 2, myPercentRates[0].Top);
			txtControlLineWidth.Name = "CtrlLineWidth";
			txtControlLineWidth.TabIndex = 0;
			txtControlLineWidth.Text = "";
			txtControlLineWidth.MaxLength = 2;
			txtControlLineWidth.Width = 45;
			txtControlLineWidth.TextChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_TextChanged);
			txtControlLineWidth.KeyPress += new KeyPressEventHandler(FibonacciRetracementPropDlg_KeyPress);

			chkVerticalLineDisplay = new System.Windows.Forms.CheckBox();
			chkVerticalLineDisplay.Location = new System.Drawing.Point(labRetrWidth.Right + 8, myPercentRates[1].Top);
			chkVerticalLineDisplay.Name = "VerticalLineDisplay";
			chkVerticalLineDisplay.TabIndex = 0;
			chkVerticalLineDisplay.Text = "Display vertical line";
			chkVerticalLineDisplay.Width = 125;
			chkVerticalLineDisplay.Height = 16;
			chkVerticalLineDisplay.CheckedChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);

			labVertLineColor = new System.Windows.Forms.Label();
			// The vertical line color row is placed under the vertical line checkbox rather than
			// on a grid row.
			labVertLineColor.Location = new System.Drawing.Point(labRetrWidth.Right + 8, chkVerticalLineDisplay.Bottom + 8);
			labVertLineColor.Name = "VerticalLinelabel";
			labVertLineColor.Size = new System.Drawing.Size(100, 16);
			labVertLineColor.TabIndex = 0;
			labVertLineColor.Text = "Vertical line color:";

			clrVerticalLine = new EnhancedColorPicker();
			clrVerticalLine.BackColor = Color.White;
			clrVerticalLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			clrVerticalLine.Color = Color.White;
			clrVerticalLine.Is3DArrowButton = true;
			clrVerticalLine.Is3DColorDropDown = true;
			clrVerticalLine.Location = new System.Drawing.Point(labVertLineColor.Right + 5, chkVerticalLineDisplay.Bottom + 4);
			clrVerticalLine.Name = "clrVerticalLine";
			clrVerticalLine.Selectable = true;
			clrVerticalLine.Size = new System.Drawing.Size(32, myPercentRates[0].Height);
			clrVerticalLine.TabIndex = 0;
			clrVerticalLine.ColorChanged += new EnhancedColorPicker.ColorChangeEventHandler(this.FibonacciRetracementPropDlg_ColorChanged);

			labVertLineWidth = new System.Windows.Forms.Label();
			labVertLineWidth.Location = new System.Drawing.Point(clrVerticalLine.Right + 5, chkVerticalLineDisplay.Bottom + 8);
			labVertLineWidth.Name = "VerticallLineWidthlabel";
			labVertLineWidth.Size = new System.Drawing.Size(40, 16);
			labVertLineWidth.TabIndex = 0;
			labVertLineWidth.Text = "Width:";

			this.txtVerticalLineWidth = new System.Windows.Forms.TextBox();
			txtVerticalLineWidth.Location = new System.Drawing.Point(labVertLineWidth.Right + 2, chkVerticalLineDisplay.Bottom + 4);
			txtVerticalLineWidth.Name = "VertLineWidth";
			txtVerticalLineWidth.TabIndex = 0;
			txtVerticalLineWidth.Text = "";
			txtVerticalLineWidth.MaxLength = 2;
			txtVerticalLineWidth.Width = 45;
			txtVerticalLineWidth.TextChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_TextChanged);
			txtVerticalLineWidth.KeyPress += new KeyPressEventHandler(FibonacciRetracementPropDlg_KeyPress);

			chkDisplayPercents = new System.Windows.Forms.CheckBox();
			// The percent and price checkboxes share the Top of width rows 3 and 4.
			chkDisplayPercents.Location = new System.Drawing.Point(labRetrWidth.Right + 8, myRetracementWidth[3].Top);
			chkDisplayPercents.Name = "ControlLineDisplay";
			chkDisplayPercents.TabIndex = 0;
			chkDisplayPercents.Text = "Display percents";
			chkDisplayPercents.Width = 125;
			chkDisplayPercents.Height = 16;
			chkDisplayPercents.CheckedChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);

			chkDisplayPrices = new System.Windows.Forms.CheckBox();
			chkDisplayPrices.Location = new System.Drawing.Point(labRetrWidth.Right + 8, myRetracementWidth[4].Top);
			chkDisplayPrices.Name = "ControlLineDisplay";
			chkDisplayPrices.TabIndex = 0;
			chkDisplayPrices.Text = "Display prices";
			chkDisplayPrices.Width = 125;
			chkDisplayPrices.Height = 16;
			chkDisplayPrices.CheckedChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);

			this.labExtendRetracements = new System.Windows.Forms.Label();
			labExtendRetracements.Location = new System.Drawing.Point(labRetrWidth.Right + 5 , myRetracementWidth[5].Top);
			labExtendRetracements.Name = "labExtendRetracements";
			labExtendRetracements.Size = new System.Drawing.Size(150, 16);
			labExtendRetracements.TabIndex = 0;
			labExtendRetracements.Text = "Extend retracements:";

			radExtendForever = new System.Windows.Forms.RadioButton();
			radExtendForever.Location = new System.Drawing.Point(labRetrWidth.Right + 5 , myRetracementWidth[6].Top);
			radExtendForever.Name = "radExtendForever";
			radExtendForever.Size = new System.Drawing.Size(85, 16);
			radExtendForever.TabIndex = 0;
			radExtendForever.Text = "Forever"; 
			radExtendForever.CheckedChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);

			// The Finite button has no text. The factor box and the "times the control line
			// length" label beside it read as its caption. Both radio buttons share the form as
			// container, so checking one clears the other.
			radExtendFinite = new System.Windows.Forms.RadioButton();
			radExtendFinite.Location = new System.Drawing.Point(labRetrWidth.Right + 5 , myRetracementWidth[7].Top);
			radExtendFinite.Name = "radExtendFinite";
			radExtendFinite.Size = new System.Drawing.Size(18, 16);
			radExtendFinite.TabIndex = 0;
			radExtendFinite.Text = "";
			radExtendFinite.CheckedChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);

			txtExtendRetracementWidth = new System.Windows.Forms.TextBox();
			txtExtendRetracementWidth.Location = new System.Drawing.Point(radExtendFinite.Right + 2 , myRetracementWidth[7].Top);
			txtExtendRetracementWidth.Name = "txtExtendRetracementWidth";
			txtExtendRetracementWidth.TabIndex = 0;
			txtExtendRetracementWidth.Text = "";
			txtExtendRetracementWidth.Width = 35;
			// The extension factor uses the percent key filter, so decimals are allowed. Its text
			// goes straight to the change handler without the width check, and it is parsed as a
			// float in ApplySettings.
			txtExtendRetracementWidth.TextChanged += new System.EventHandler(this.FibonacciRetracementPropDlg_CheckStateChanged);
			txtExtendRetracementWidth.KeyPress += new KeyPressEventHandler(FibonacciRetracementPropDlgPercent_KeyPress);

			labTimesCtrlLine = new System.Windows.Forms.Label();
			labTimesCtrlLine.Location = new System.Drawing.Point(txtExtendRetracementWidth.Right + 2 , myRetracementWidth[7].Top);
			labTimesCtrlLine.Name = "labTimesCtrlLine";
			labTimesCtrlLine.Size = new System.Drawing.Size(150, 16);
			labTimesCtrlLine.TabIndex = 0;
			labTimesCtrlLine.Text = "times the control line length";

			splitgroupBoxes[0] = new GroupBox();
			splitgroupBoxes[0].FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			// Separators are placed under the control line color label, the vertical line color
			// label and the prices checkbox.
			splitgroupBoxes[0].Location = new System.Drawing.Point(labCtrlLineColor.Left, labCtrlLineColor.Bottom);
			splitgroupBoxes[0].Name = "groupBoxn_";
			splitgroupBoxes[0].Size = new System.Drawing.Size(230, 4);
			splitgroupBoxes[0].TabIndex = 0;
			splitgroupBoxes[0].TabStop = false;

			splitgroupBoxes[1] = new GroupBox();
			splitgroupBoxes[1].FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			splitgroupBoxes[1].Location = new System.Drawing.Point(labVertLineColor.Left, labVertLineColor.Bottom);
			splitgroupBoxes[1].Name = "groupBoxn1_";
			splitgroupBoxes[1].Size = new System.Drawing.Size(230, 4);
			splitgroupBoxes[1].TabIndex = 0;
			splitgroupBoxes[1].TabStop = false;

			splitgroupBoxes[2] = new GroupBox();
			splitgroupBoxes[2].FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			splitgroupBoxes[2].Location = new System.Drawing.Point(chkDisplayPrices.Left, chkDisplayPrices.Bottom );
			splitgroupBoxes[2].Name = "groupBoxn2_";
			splitgroupBoxes[2].Size = new System.Drawing.Size(230, 4);
			splitgroupBoxes[2].TabIndex = 0;
			splitgroupBoxes[2].TabStop = false;


			// The typed row arrays are passed where a Control array is expected, which array
			// covariance allows.
			this.Controls.AddRange(myRetracementVisibleStatus);
			this.Controls.AddRange(myPercentRates);
			this.Controls.AddRange(myRetracementColors);
			this.Controls.AddRange(myRetracementWidth);
			this.Controls.AddRange(new System.Windows.Forms.Control[] 
										{labPercent,
										labColor,
										labRetrWidth,
										chkControlLineDisplay,
										labCtrlLineColor,clrControlLine,
										labCtrlLineWidth,txtControlLineWidth,
										chkVerticalLineDisplay,
										labVertLineColor,clrVerticalLine,
										labVertLineWidth,txtVerticalLineWidth,
										chkDisplayPrices,chkDisplayPercents,
										labExtendRetracements,radExtendForever,
										radExtendFinite,txtExtendRetracementWidth,
										labTimesCtrlLine});
			this.Controls.AddRange(splitgroupBoxes);
		}

		/// <summary>
		/// Loads the owner's values into the controls. Setting Checked, Text and Color fires the
		/// same handlers that user edits fire, which leaves myIschanged true until the reset at the
		/// end. The width TextChanged handler also runs its range check on the loaded widths.
		/// </summary>
		private void InitControls()
		{
			int i;

			for (i = 0; i < 8; i++)
			{
				myRetracementVisibleStatus[i].Checked = myOwner.GetVisibleState(i);
				myPercentRates[i].Text = myOwner.GetRetracementFactor(i).ToString();
				myRetracementColors[i].Color = myOwner.GetRetracementLine(i).Color;
				myRetracementWidth[i].Text = myOwner.GetRetracementLine(i).Width.ToString();
			}
			chkControlLineDisplay.Checked = myOwner.ShowControlLine;
			clrControlLine.Color = myOwner.ControlLine.Color;
			txtControlLineWidth.Text = myOwner.ControlLine.Width.ToString();
			chkVerticalLineDisplay.Checked = myOwner.ShowVerticalLine;
			clrVerticalLine.Color = myOwner.VerticalLine.Color;
			txtVerticalLineWidth.Text = myOwner.VerticalLine.Width.ToString();
			chkDisplayPercents.Checked = myOwner.DisplayPercents;
			chkDisplayPrices.Checked = myOwner.DisplayPrices;

			radExtendForever.Checked = myOwner.ExtendForever;
			// Both radio buttons are set explicitly from the single ExtendForever flag, so exactly
			// one is checked after loading.
			radExtendFinite.Checked = !myOwner.ExtendForever;
			txtExtendRetracementWidth.Text = myOwner.ExtendFactor.ToString();
			saveSettings.Checked = false;
			
			myIschanged = false;
		}

		/// <summary>
		/// Validates every field and returns false if any is rejected, leaving focus on the last
		/// rejected field. Only when all pass does it build and execute the actions. Width failures
		/// show a message box through DoCheckWidth. Percent and extension factor failures only move
		/// focus.
		/// </summary>
		private bool ApplySettings()
		{
			int i;
			double[] factors = new double[8];
			int[] widths = new int[8];
			Color[] colors = new Color[8];
			bool[] visible = new bool[8];
			bool isModelsNotValid = false;

			// The loop stops at the first bad row, so later rows stay unparsed. The control line
			// and vertical line checks below still run. For example, with row 2's percent "abc"
			// and vertical width "0", the loop stops at i = 2. One width message then appears, and
			// focus ends on the vertical width box.
			for (i = 0; i < 8; i++)
			{
				try
				{
					// double.Parse uses the current culture, which matches the decimal separator
					// allowed by the percent key filter.
					factors[i] =  double.Parse(myPercentRates[i].Text);
				}
				catch
				{
					isModelsNotValid = true;
					myPercentRates[i].Focus();
					break;
				}
				if (!DoCheckWidth(myRetracementWidth[i].Text))
				{
					isModelsNotValid = true;
					myRetracementWidth[i].Focus();
					break;
				}
				// int.Parse accepts this text because DoCheckWidth has just parsed the same
				// non-empty string and returned true.
				widths[i] = int.Parse(myRetracementWidth[i].Text);
				colors[i] = myRetracementColors[i].Color;
				visible[i] = myRetracementVisibleStatus[i].Checked;
			}

			if (!DoCheckWidth(txtControlLineWidth.Text))
			{
				txtControlLineWidth.Focus();
				isModelsNotValid = true;
			}

			if (!DoCheckWidth(txtVerticalLineWidth.Text))
			{
				txtVerticalLineWidth.Focus();
				isModelsNotValid = true;
			}
			float extendFactor = 0;
			// float.TryParse also uses the current culture. On failure extendFactor is 0, but the
			// flag below stops it from being applied.
			if (!float.TryParse(txtExtendRetracementWidth.Text, out extendFactor))
			{
				txtExtendRetracementWidth.Focus();
				isModelsNotValid = true;
			}
			if (!isModelsNotValid)
			{
				// The width parses here repeat ones DoCheckWidth already accepted. The defaults
				// action below takes factors, visible, colors and widths in a different order than
				// this one, so keep each call's own order when adding parameters.
				UserAction actionCurrent = new FibonacciRetracementPropertiesAction(myOwner,
					visible,factors,widths,
					colors,chkControlLineDisplay.Checked,clrControlLine.Color,int.Parse(txtControlLineWidth.Text),
					chkVerticalLineDisplay.Checked,clrVerticalLine.Color,int.Parse(txtVerticalLineWidth.Text),
					chkDisplayPercents.Checked,chkDisplayPrices.Checked,radExtendForever.Checked,
					extendFactor);
				UserAction actionDefaults = null;
				if (saveSettings.Checked)
				{
					actionDefaults = new DefaultFibonacciRetracementPropertiesAction(
						factors,visible,
						colors,widths,
						chkControlLineDisplay.Checked,clrControlLine.Color,int.Parse(txtControlLineWidth.Text),
						chkVerticalLineDisplay.Checked,clrVerticalLine.Color,int.Parse(txtVerticalLineWidth.Text),
						chkDisplayPercents.Checked,chkDisplayPrices.Checked,radExtendForever.Checked,
						extendFactor);
					// The composite group is opened only when a defaults action exists and is
					// closed after both are executed. The current and default changes are then
					// recorded together under the current action's name plus " and defaults".
					UndoBuffer.Get.BeginCompositeAction(actionCurrent.GetActionName() + " and defaults");
				}
				UndoBuffer.Get.Execute(actionCurrent);
				if (null != actionDefaults)
				{
					UndoBuffer.Get.Execute(actionDefaults);
					UndoBuffer.Get.EndCompositeAction();
				}
			}
			// The result is true only when every field passed.
			return !isModelsNotValid;
		}

		/// <summary>
		/// Applies only pending edits. On failure the flags stay as they were, so the user can
		/// correct the field and press Apply again.
		/// </summary>
		private void btnApply_Click(object sender, System.EventArgs e)
		{
			if (myIschanged  && !myIsApplied)
			{
				if (ApplySettings())
				{
					myIschanged = false;
					myIsApplied = true;
				}
			}
		}

		/// <summary>
		/// The button's DialogResult is OK, so the form closes after this handler unless it is
		/// reset. Setting None on a validation failure keeps the dialog open for correction. With
		/// nothing changed, or changes already applied, OK just closes.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (myIschanged  && !myIsApplied)
			{
				if (ApplySettings())
				{
					myIschanged = false;
					myIsApplied = true;
				}
				else
				{
					this.DialogResult = DialogResult.None;
				}
			}
		}

		/// <summary>
		/// Cancel closes through the button's DialogResult only. Settings already executed by Apply
		/// are not reverted here.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Shared by checkboxes, radio buttons, percent and factor text boxes, the save-defaults
		/// box and, after validation, the width boxes.
		/// </summary>
		private void FibonacciRetracementPropDlg_CheckStateChanged(object sender, System.EventArgs e)
		{
			myIschanged = true;
			myIsApplied = false;
		}

		/// <summary>
		/// Color picker changes mark the dialog as changed in the same way as the other edits.
		/// </summary>
		private void FibonacciRetracementPropDlg_ColorChanged(object sender, System.Drawing.Color c)
		{
			myIschanged = true;
			myIsApplied = false;
		}

		/// <summary>
		/// Accepts only integers from 1 to LineItem.MaxLineWidth and shows the error message
		/// itself, so callers only move focus. Null or empty text becomes 0 and is rejected. A
		/// failed parse is rejected too, even though width keeps 0 from the failed attempt. For
		/// example, "0" is rejected, while "3" passes when MaxLineWidth is at least 3.
		/// </summary>
		private bool DoCheckWidth(string val)
		{
			int width = 0;
			bool isConversionFailed = false;

			try
			{
				width = ((val != null) && (val != "")) ? int.Parse(val) : 0;
			}
			catch 
			{
				isConversionFailed = true;
			}

			if (width < 1 || width > LineItem.MaxLineWidth || isConversionFailed)
			{
				MessageBox.Show(this, "Line width must be between 1 and " + LineItem.MaxLineWidth.ToString() + ".", "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			return true;
		}

		private void FibonacciRetracementPropDlg_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Setting Handled drops the key. Only number characters and control keys such as
			// Backspace reach the box. Text pasted in does not pass through this filter.
			e.Handled = !(char.IsNumber(e.KeyChar) || char.IsControl(e.KeyChar));
		}

		/// <summary>
		/// Runs on every edit of a width box. Empty text is allowed through so the user can clear
		/// the box before typing a new value. Non-empty text out of range shows the message, keeps
		/// focus and returns without marking the dialog changed. For example, typing "0" shows the
		/// error and the edit is not flagged.
		/// </summary>
		private void FibonacciRetracementPropDlg_TextChanged(object sender, System.EventArgs e)
		{
			TextBox box = sender as TextBox;
			if (box != null)
			{
				if (box.Text != "" && !DoCheckWidth(box.Text))
				{
					box.Focus();
                    return;
				}
			}
			FibonacciRetracementPropDlg_CheckStateChanged(sender, e);
		}

		private void FibonacciRetracementPropDlgPercent_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only the first character of the current culture's decimal separator is accepted, so
			// in a culture that writes 1,5 the comma is allowed and the period is not.
			char decimalSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray()[0];
			e.Handled = !(char.IsNumber(e.KeyChar) || char.IsControl(e.KeyChar) || (e.KeyChar == decimalSep));
		}
	}
}
