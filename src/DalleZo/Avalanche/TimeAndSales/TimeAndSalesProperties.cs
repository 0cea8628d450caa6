/*
 * Modal dialog that edits the Time & Sales display settings: text font, cell colours, highlight
 * colours such as Bid, Ask, Cancelled and Filtered, and gridlines. The caller fills it with
 * setData, shows it, and then reads a new STimeAndSalesData back with getData. Both methods walk
 * the same list of fields, including those with no visible control. Change events from the pickers
 * and boxes all reduce to a single dirty flag, which can only be raised after myCatchDialogChanges
 * has been switched on.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.TimeAndSales
{
	public class TimeAndSalesProperties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components;
		private GroupBox groupBoxHighlightProps;
		private Label label12;
		/// <summary>
		/// Hidden together with colorPickerHighColor and both their labels, so the user can never
		/// change either colour through this dialog.
		/// </summary>
		private EnhancedColorPicker colorPickerLowColor;
		private Label label13;
		private EnhancedColorPicker colorPickerHighColor;
		private Label label8;
		private EnhancedColorPicker colorPickerFilteredColor;
		private Label label6;
		private EnhancedColorPicker colorPickerTradeAskColor;
		private Label label7;
		private EnhancedColorPicker colorPickerAskColor;
		private Label label3;
		private EnhancedColorPicker colorPickerTradeBidColor;
		private Label label4;
		private EnhancedColorPicker colorPickerCancelledColor;
		private Label label5;
		private EnhancedColorPicker colorPickerBidColor;
		private GroupBox groupBoxGridlinesProps;
		private EnhancedColorPicker colorPickerGridLinesColor;
		private Label label16;
		private CheckBox checkBoxVGridLines;
		private CheckBox checkBoxHGridLines;
		private GroupBox groupBoxCellProps;
		private Label label2;
		private EnhancedColorPicker colorPickerBackgroundColor;
		private Label label9;
		private EnhancedColorPicker colorPickerTextColor;
		private GroupBox groupBoxTextProps;
		private FontPickerControl fontPickerFont;
		private Label label10;
		private Button btnOK;
		/// <summary>
		/// Public so the owning window can attach its own Click handler to apply settings without
		/// closing.
		/// </summary>
		public  Button btnApply;
		private Label label11;
		private EnhancedColorPicker colorPickerInsertedColor;

		/// <summary>
		/// Starts false, so a freshly opened dialog counts as unchanged. Once OnAnythingChanged
		/// sets it, it stays true for the life of the instance.
		/// </summary>
		private bool myIsDirty = false;
		/// <summary>
		/// Gates change tracking. It starts false, so any control values set before it is switched
		/// on, including everything setData loads, never mark the dialog dirty.
		/// </summary>
		private bool myCatchDialogChanges = false;

		/// <summary>
		/// Mirrors the export and copy default fields of STimeAndSalesData, one field for each.
		/// </summary>
		public struct ExtData
		{
			public int DefExportImageFilter;
			public int DefExportDataFilter;
			public bool DefExportDataYYYY;
			public bool DefExportDataLRF;
			public bool DefExportDataDecimal;
			public int DefExportToDataRows;
			public int DefExportLastDataRows;
			public STimeAndSalesData.RangeOption DefExportDataOption;
			public bool DefCopyDataYYYY;
			public bool DefCopyDataLRF;
			public bool DefCopyDataDecimal;
			public int DefCopyToDataRows;
			public int DefCopyLastDataRows;
			public STimeAndSalesData.RangeOption DefCopyDataOption;
		};
		/// <summary>
		/// Holds the export and copy defaults, which this dialog shows no controls for. setData
		/// stores them here and getData hands them back unchanged, so saving the display settings
		/// keeps them.
		/// </summary>
		public ExtData myExtData = new ExtData();
	

		/// <summary>
		/// Until setData overwrites them, the controls show the designer values: white in every
		/// colour picker and an 8-point Tahoma font.
		/// </summary>
		public TimeAndSalesProperties()
		{
			InitializeComponent();
		}

		/// <summary>
		/// components is only created when the designer adds components, so it can be null here.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Once the form is disposed explicitly, finalization is skipped. The finalizer
				// path, where disposing is false, reaches only base.Dispose.
				GC.SuppressFinalize( this );
			}
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// OK and Cancel close the dialog through their DialogResult. Apply has none, so it leaves
		/// the dialog open and does nothing unless the owner handles its Click.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBoxHighlightProps = new GroupBox();
			this.label11 = new Label();
			this.colorPickerInsertedColor = new EnhancedColorPicker();
			this.label12 = new Label();
			this.colorPickerLowColor = new EnhancedColorPicker();
			this.label13 = new Label();
			this.colorPickerHighColor = new EnhancedColorPicker();
			this.label8 = new Label();
			this.colorPickerFilteredColor = new EnhancedColorPicker();
			this.label6 = new Label();
			this.colorPickerTradeAskColor = new EnhancedColorPicker();
			this.label7 = new Label();
			this.colorPickerAskColor = new EnhancedColorPicker();
			this.label3 = new Label();
			this.colorPickerTradeBidColor = new EnhancedColorPicker();
			this.label4 = new Label();
			this.colorPickerCancelledColor = new EnhancedColorPicker();
			this.label5 = new Label();
			this.colorPickerBidColor = new EnhancedColorPicker();
			this.groupBoxGridlinesProps = new GroupBox();
			this.colorPickerGridLinesColor = new EnhancedColorPicker();
			this.label16 = new Label();
			this.checkBoxVGridLines = new CheckBox();
			this.checkBoxHGridLines = new CheckBox();
			this.groupBoxCellProps = new GroupBox();
			this.label2 = new Label();
			this.colorPickerBackgroundColor = new EnhancedColorPicker();
			this.label9 = new Label();
			this.colorPickerTextColor = new EnhancedColorPicker();
			this.groupBoxTextProps = new GroupBox();
			this.fontPickerFont = new FontPickerControl();
			this.label10 = new Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.groupBoxHighlightProps.SuspendLayout();
			this.groupBoxGridlinesProps.SuspendLayout();
			this.groupBoxCellProps.SuspendLayout();
			this.groupBoxTextProps.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(152, 392);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 24);
			this.btnCancel.TabIndex = 19;
			this.btnCancel.Text = "Cancel";
			// 
			// groupBoxHighlightProps
			// 
			this.groupBoxHighlightProps.Controls.Add(this.label11);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerInsertedColor);
			this.groupBoxHighlightProps.Controls.Add(this.label12);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerLowColor);
			this.groupBoxHighlightProps.Controls.Add(this.label13);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerHighColor);
			this.groupBoxHighlightProps.Controls.Add(this.label8);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerFilteredColor);
			this.groupBoxHighlightProps.Controls.Add(this.label6);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerTradeAskColor);
			this.groupBoxHighlightProps.Controls.Add(this.label7);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerAskColor);
			this.groupBoxHighlightProps.Controls.Add(this.label3);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerTradeBidColor);
			this.groupBoxHighlightProps.Controls.Add(this.label4);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerCancelledColor);
			this.groupBoxHighlightProps.Controls.Add(this.label5);
			this.groupBoxHighlightProps.Controls.Add(this.colorPickerBidColor);
			this.groupBoxHighlightProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBoxHighlightProps.Location = new System.Drawing.Point(16, 136);
			this.groupBoxHighlightProps.Name = "groupBoxHighlightProps";
			this.groupBoxHighlightProps.Size = new System.Drawing.Size(336, 152);
			this.groupBoxHighlightProps.TabIndex = 6;
			this.groupBoxHighlightProps.TabStop = false;
			this.groupBoxHighlightProps.Text = "Highlight Colors";
			// 
			// label11
			// 
			this.label11.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label11.Location = new Point(8, 91);
			this.label11.Name = "label11";
			this.label11.Size = new Size(56, 16);
			this.label11.TabIndex = 34;
			this.label11.Text = "Inserted:";
			this.label11.TextAlign = ContentAlignment.MiddleRight;
			// 
			// colorPickerInsertedColor
			// 
			this.colorPickerInsertedColor.BackColor = System.Drawing.Color.White;
			this.colorPickerInsertedColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerInsertedColor.Color = System.Drawing.Color.White;
			this.colorPickerInsertedColor.DroppedDown = false;
			this.colorPickerInsertedColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerInsertedColor.Is3DArrowButton = true;
			this.colorPickerInsertedColor.Is3DColorDropDown = true;
			this.colorPickerInsertedColor.Location = new System.Drawing.Point(72, 88);
			this.colorPickerInsertedColor.Name = "colorPickerInsertedColor";
			this.colorPickerInsertedColor.Selectable = true;
			this.colorPickerInsertedColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerInsertedColor.TabIndex = 11;
			// 
			// label12
			// 
			this.label12.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label12.Location = new Point(200, 123);
			this.label12.Name = "label12";
			this.label12.Size = new Size(88, 16);
			this.label12.TabIndex = 30;
			this.label12.Text = "Low:";
			this.label12.TextAlign = ContentAlignment.MiddleRight;
			this.label12.Visible = false;
			// 
			// colorPickerLowColor
			// 
			this.colorPickerLowColor.BackColor = System.Drawing.Color.White;
			this.colorPickerLowColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerLowColor.Color = System.Drawing.Color.White;
			this.colorPickerLowColor.DroppedDown = false;
			this.colorPickerLowColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerLowColor.Is3DArrowButton = true;
			this.colorPickerLowColor.Is3DColorDropDown = true;
			this.colorPickerLowColor.Location = new System.Drawing.Point(248, 120);
			this.colorPickerLowColor.Name = "colorPickerLowColor";
			this.colorPickerLowColor.Selectable = true;
			this.colorPickerLowColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerLowColor.TabIndex = 29;
			this.colorPickerLowColor.Visible = false;
			// 
			// label13
			// 
			this.label13.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label13.Location = new Point(232, 123);
			this.label13.Name = "label13";
			this.label13.Size = new Size(40, 16);
			this.label13.TabIndex = 28;
			this.label13.Text = "High:";
			this.label13.TextAlign = ContentAlignment.MiddleRight;
			this.label13.Visible = false;
			// 
			// colorPickerHighColor
			// 
			this.colorPickerHighColor.BackColor = System.Drawing.Color.White;
			this.colorPickerHighColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerHighColor.Color = System.Drawing.Color.White;
			this.colorPickerHighColor.DroppedDown = false;
			this.colorPickerHighColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerHighColor.Is3DArrowButton = true;
			this.colorPickerHighColor.Is3DColorDropDown = true;
			this.colorPickerHighColor.Location = new System.Drawing.Point(232, 120);
			this.colorPickerHighColor.Name = "colorPickerHighColor";
			this.colorPickerHighColor.Selectable = true;
			this.colorPickerHighColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerHighColor.TabIndex = 27;
			this.colorPickerHighColor.Visible = false;
			// 
			// label8
			// 
			this.label8.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label8.Location = new Point(8, 123);
			this.label8.Name = "label8";
			this.label8.Size = new Size(56, 16);
			this.label8.TabIndex = 26;
			this.label8.Text = "Filtered:";
			this.label8.TextAlign = ContentAlignment.MiddleRight;
			// 
			// colorPickerFilteredColor
			// 
			this.colorPickerFilteredColor.BackColor = System.Drawing.Color.White;
			this.colorPickerFilteredColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerFilteredColor.Color = System.Drawing.Color.White;
			this.colorPickerFilteredColor.DroppedDown = false;
			this.colorPickerFilteredColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerFilteredColor.Is3DArrowButton = true;
			this.colorPickerFilteredColor.Is3DColorDropDown = true;
			this.colorPickerFilteredColor.Location = new System.Drawing.Point(72, 120);
			this.colorPickerFilteredColor.Name = "colorPickerFilteredColor";
			this.colorPickerFilteredColor.Selectable = true;
			this.colorPickerFilteredColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerFilteredColor.TabIndex = 13;
			// 
			// label6
			// 
			this.label6.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label6.Location = new Point(128, 59);
			this.label6.Name = "label6";
			this.label6.Size = new Size(120, 16);
			this.label6.TabIndex = 24;
			this.label6.Text = "Trade at or above Ask:";
			this.label6.TextAlign = ContentAlignment.MiddleRight;
			// 
			// colorPickerTradeAskColor
			// 
			this.colorPickerTradeAskColor.BackColor = System.Drawing.Color.White;
			this.colorPickerTradeAskColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerTradeAskColor.Color = System.Drawing.Color.White;
			this.colorPickerTradeAskColor.DroppedDown = false;
			this.colorPickerTradeAskColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerTradeAskColor.Is3DArrowButton = true;
			this.colorPickerTradeAskColor.Is3DColorDropDown = true;
			this.colorPickerTradeAskColor.Location = new System.Drawing.Point(248, 56);
			this.colorPickerTradeAskColor.Name = "colorPickerTradeAskColor";
			this.colorPickerTradeAskColor.Selectable = true;
			this.colorPickerTradeAskColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerTradeAskColor.TabIndex = 10;
			// 
			// label7
			// 
			this.label7.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label7.Location = new Point(24, 59);
			this.label7.Name = "label7";
			this.label7.Size = new Size(40, 16);
			this.label7.TabIndex = 22;
			this.label7.Text = "Ask:";
			this.label7.TextAlign = ContentAlignment.MiddleRight;
			// 
			// colorPickerAskColor
			// 
			this.colorPickerAskColor.BackColor = System.Drawing.Color.White;
			this.colorPickerAskColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerAskColor.Color = System.Drawing.Color.White;
			this.colorPickerAskColor.DroppedDown = false;
			this.colorPickerAskColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerAskColor.Is3DArrowButton = true;
			this.colorPickerAskColor.Is3DColorDropDown = true;
			this.colorPickerAskColor.Location = new System.Drawing.Point(72, 56);
			this.colorPickerAskColor.Name = "colorPickerAskColor";
			this.colorPickerAskColor.Selectable = true;
			this.colorPickerAskColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerAskColor.TabIndex = 9;
			// 
			// label3
			// 
			this.label3.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label3.Location = new Point(128, 27);
			this.label3.Name = "label3";
			this.label3.Size = new Size(120, 16);
			this.label3.TabIndex = 20;
			this.label3.Text = "Trade at or below Bid:";
			this.label3.TextAlign = ContentAlignment.MiddleRight;
			this.label3.Click += new System.EventHandler(this.label3_Click);
			// 
			// colorPickerTradeBidColor
			// 
			this.colorPickerTradeBidColor.BackColor = System.Drawing.Color.White;
			this.colorPickerTradeBidColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerTradeBidColor.Color = System.Drawing.Color.White;
			this.colorPickerTradeBidColor.DroppedDown = false;
			this.colorPickerTradeBidColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerTradeBidColor.Is3DArrowButton = true;
			this.colorPickerTradeBidColor.Is3DColorDropDown = true;
			this.colorPickerTradeBidColor.Location = new System.Drawing.Point(248, 24);
			this.colorPickerTradeBidColor.Name = "colorPickerTradeBidColor";
			this.colorPickerTradeBidColor.Selectable = true;
			this.colorPickerTradeBidColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerTradeBidColor.TabIndex = 8;
			// 
			// label4
			// 
			this.label4.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label4.Location = new Point(176, 91);
			this.label4.Name = "label4";
			this.label4.Size = new Size(64, 16);
			this.label4.TabIndex = 18;
			this.label4.Text = "Cancelled:";
			this.label4.TextAlign = ContentAlignment.MiddleRight;
			// 
			// colorPickerCancelledColor
			// 
			this.colorPickerCancelledColor.BackColor = System.Drawing.Color.White;
			this.colorPickerCancelledColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerCancelledColor.Color = System.Drawing.Color.White;
			this.colorPickerCancelledColor.DroppedDown = false;
			this.colorPickerCancelledColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerCancelledColor.Is3DArrowButton = true;
			this.colorPickerCancelledColor.Is3DColorDropDown = true;
			this.colorPickerCancelledColor.Location = new System.Drawing.Point(248, 88);
			this.colorPickerCancelledColor.Name = "colorPickerCancelledColor";
			this.colorPickerCancelledColor.Selectable = true;
			this.colorPickerCancelledColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerCancelledColor.TabIndex = 12;
			// 
			// label5
			// 
			this.label5.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label5.Location = new Point(24, 27);
			this.label5.Name = "label5";
			this.label5.Size = new Size(40, 16);
			this.label5.TabIndex = 16;
			this.label5.Text = "Bid:";
			this.label5.TextAlign = ContentAlignment.MiddleRight;
			this.label5.Click += new System.EventHandler(this.label5_Click);
			// 
			// colorPickerBidColor
			// 
			this.colorPickerBidColor.BackColor = System.Drawing.Color.White;
			this.colorPickerBidColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerBidColor.Color = System.Drawing.Color.White;
			this.colorPickerBidColor.DroppedDown = false;
			this.colorPickerBidColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerBidColor.Is3DArrowButton = true;
			this.colorPickerBidColor.Is3DColorDropDown = true;
			this.colorPickerBidColor.Location = new System.Drawing.Point(72, 24);
			this.colorPickerBidColor.Name = "colorPickerBidColor";
			this.colorPickerBidColor.Selectable = true;
			this.colorPickerBidColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerBidColor.TabIndex = 7;
			this.colorPickerBidColor.Paint += new System.Windows.Forms.PaintEventHandler(this.colorPickerBidColor_Paint);
			// 
			// groupBoxGridlinesProps
			// 
			this.groupBoxGridlinesProps.Controls.Add(this.colorPickerGridLinesColor);
			this.groupBoxGridlinesProps.Controls.Add(this.label16);
			this.groupBoxGridlinesProps.Controls.Add(this.checkBoxVGridLines);
			this.groupBoxGridlinesProps.Controls.Add(this.checkBoxHGridLines);
			this.groupBoxGridlinesProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBoxGridlinesProps.Location = new System.Drawing.Point(16, 296);
			this.groupBoxGridlinesProps.Name = "groupBoxGridlinesProps";
			this.groupBoxGridlinesProps.Size = new System.Drawing.Size(336, 80);
			this.groupBoxGridlinesProps.TabIndex = 14;
			this.groupBoxGridlinesProps.TabStop = false;
			this.groupBoxGridlinesProps.Text = "Gridlines";
			// 
			// colorPickerGridLinesColor
			// 
			this.colorPickerGridLinesColor.BackColor = System.Drawing.Color.White;
			this.colorPickerGridLinesColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerGridLinesColor.Color = System.Drawing.Color.White;
			this.colorPickerGridLinesColor.DroppedDown = false;
			this.colorPickerGridLinesColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerGridLinesColor.Is3DArrowButton = true;
			this.colorPickerGridLinesColor.Is3DColorDropDown = true;
			this.colorPickerGridLinesColor.Location = new System.Drawing.Point(248, 24);
			this.colorPickerGridLinesColor.Name = "colorPickerGridLinesColor";
			this.colorPickerGridLinesColor.Selectable = true;
			this.colorPickerGridLinesColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerGridLinesColor.TabIndex = 16;
			// 
			// label16
			// 
			this.label16.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label16.Location = new Point(184, 24);
			this.label16.Name = "label16";
			this.label16.Size = new Size(56, 23);
			this.label16.TabIndex = 3;
			this.label16.Text = "Color:";
			this.label16.TextAlign = ContentAlignment.MiddleRight;
			// 
			// checkBoxVGridLines
			// 
			this.checkBoxVGridLines.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.checkBoxVGridLines.Location = new Point(16, 48);
			this.checkBoxVGridLines.Name = "checkBoxVGridLines";
			this.checkBoxVGridLines.Size = new Size(152, 16);
			this.checkBoxVGridLines.TabIndex = 17;
			this.checkBoxVGridLines.Text = "Show vertical gridlines";
			// 
			// checkBoxHGridLines
			// 
			this.checkBoxHGridLines.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.checkBoxHGridLines.Location = new Point(16, 24);
			this.checkBoxHGridLines.Name = "checkBoxHGridLines";
			this.checkBoxHGridLines.Size = new Size(152, 16);
			this.checkBoxHGridLines.TabIndex = 15;
			this.checkBoxHGridLines.Text = "Show horizontal gridlines";
			// 
			// groupBoxCellProps
			// 
			this.groupBoxCellProps.Controls.Add(this.label2);
			this.groupBoxCellProps.Controls.Add(this.colorPickerBackgroundColor);
			this.groupBoxCellProps.Controls.Add(this.label9);
			this.groupBoxCellProps.Controls.Add(this.colorPickerTextColor);
			this.groupBoxCellProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBoxCellProps.Location = new System.Drawing.Point(16, 72);
			this.groupBoxCellProps.Name = "groupBoxCellProps";
			this.groupBoxCellProps.Size = new System.Drawing.Size(336, 56);
			this.groupBoxCellProps.TabIndex = 3;
			this.groupBoxCellProps.TabStop = false;
			this.groupBoxCellProps.Text = "Cell Colors";
			// 
			// label2
			// 
			this.label2.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label2.Location = new Point(160, 27);
			this.label2.Name = "label2";
			this.label2.Size = new Size(88, 16);
			this.label2.TabIndex = 20;
			this.label2.Text = "Background:";
			this.label2.TextAlign = ContentAlignment.MiddleRight;
			// 
			// colorPickerBackgroundColor
			// 
			this.colorPickerBackgroundColor.BackColor = System.Drawing.Color.White;
			this.colorPickerBackgroundColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerBackgroundColor.Color = System.Drawing.Color.White;
			this.colorPickerBackgroundColor.DroppedDown = false;
			this.colorPickerBackgroundColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerBackgroundColor.Is3DArrowButton = true;
			this.colorPickerBackgroundColor.Is3DColorDropDown = true;
			this.colorPickerBackgroundColor.Location = new System.Drawing.Point(248, 24);
			this.colorPickerBackgroundColor.Name = "colorPickerBackgroundColor";
			this.colorPickerBackgroundColor.Selectable = true;
			this.colorPickerBackgroundColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerBackgroundColor.TabIndex = 5;
			// 
			// label9
			// 
			this.label9.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label9.Location = new Point(24, 27);
			this.label9.Name = "label9";
			this.label9.Size = new Size(40, 16);
			this.label9.TabIndex = 16;
			this.label9.Text = "Text:";
			this.label9.TextAlign = ContentAlignment.MiddleRight;
			// 
			// colorPickerTextColor
			// 
			this.colorPickerTextColor.BackColor = System.Drawing.Color.White;
			this.colorPickerTextColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.colorPickerTextColor.Color = System.Drawing.Color.White;
			this.colorPickerTextColor.DroppedDown = false;
			this.colorPickerTextColor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.colorPickerTextColor.Is3DArrowButton = true;
			this.colorPickerTextColor.Is3DColorDropDown = true;
			this.colorPickerTextColor.Location = new System.Drawing.Point(72, 24);
			this.colorPickerTextColor.Name = "colorPickerTextColor";
			this.colorPickerTextColor.Selectable = true;
			this.colorPickerTextColor.Size = new System.Drawing.Size(40, 23);
			this.colorPickerTextColor.TabIndex = 4;
			// 
			// groupBoxTextProps
			// 
			this.groupBoxTextProps.Controls.Add(this.fontPickerFont);
			this.groupBoxTextProps.Controls.Add(this.label10);
			this.groupBoxTextProps.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBoxTextProps.Location = new System.Drawing.Point(16, 8);
			this.groupBoxTextProps.Name = "groupBoxTextProps";
			this.groupBoxTextProps.Size = new System.Drawing.Size(336, 56);
			this.groupBoxTextProps.TabIndex = 1;
			this.groupBoxTextProps.TabStop = false;
			this.groupBoxTextProps.Text = "Text properties";
			// 
			// fontPickerFont
			// 
			this.fontPickerFont.BoldVisible = true;
			this.fontPickerFont.FaceNameVisible = true;
			this.fontPickerFont.FixedSizeFontsOnly = false;
			this.fontPickerFont.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.fontPickerFont.FontSizeVisible = true;
			this.fontPickerFont.ItalicVisible = true;
			this.fontPickerFont.Location = new System.Drawing.Point(64, 23);
			this.fontPickerFont.MaxSize = 72;
			this.fontPickerFont.MinSize = 6;
			this.fontPickerFont.Name = "fontPickerFont";
			this.fontPickerFont.SelectedFont = new System.Drawing.Font("Tahoma", 8F);
			this.fontPickerFont.Size = new System.Drawing.Size(248, 24);
			this.fontPickerFont.TabIndex = 2;
			// 
			// label10
			// 
			this.label10.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.label10.Location = new Point(24, 24);
			this.label10.Name = "label10";
			this.label10.Size = new Size(32, 23);
			this.label10.TabIndex = 5;
			this.label10.Text = "Font:";
			this.label10.TextAlign = ContentAlignment.MiddleRight;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(48, 392);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 24);
			this.btnOK.TabIndex = 18;
			this.btnOK.Text = "OK";
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(256, 392);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(96, 24);
			this.btnApply.TabIndex = 20;
			this.btnApply.Text = "Apply";
			// 
			// TimeAndSalesProperties
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(370, 432);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBoxHighlightProps);
			this.Controls.Add(this.groupBoxGridlinesProps);
			this.Controls.Add(this.groupBoxCellProps);
			this.Controls.Add(this.groupBoxTextProps);
			this.Controls.Add(this.btnCancel);
			this.Font = new Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TimeAndSalesProperties";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Time & Sales Display Settings";
			this.groupBoxHighlightProps.ResumeLayout(false);
			this.groupBoxGridlinesProps.ResumeLayout(false);
			this.groupBoxCellProps.ResumeLayout(false);
			this.groupBoxTextProps.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Builds a fresh STimeAndSalesData on each call from the current control values plus
		/// myExtData. The font is the picker's SelectedFont instance itself, not a new Font.
		/// </summary>
		public STimeAndSalesData getData()
		{
			// Colours and flags are copied by value into a new instance, so later edits in the
			// dialog do not change data already returned. The font is the exception, because it is
			// shared.
			STimeAndSalesData data = new STimeAndSalesData();

			data.TextFont = fontPickerFont.SelectedFont;
			data.CellTextColor = colorPickerTextColor.Color;
			data.CellBackground = colorPickerBackgroundColor.Color;
			data.BidColor = colorPickerBidColor.Color;
			data.AskColor = colorPickerAskColor.Color;
			data.TradeBidColor = colorPickerTradeBidColor.Color;
			data.TradeAskColor = colorPickerTradeAskColor.Color;
			data.CancelledColor = colorPickerCancelledColor.Color;
			data.FilteredColor = colorPickerFilteredColor.Color;
			// The High and Low pickers are hidden, but their colours are still copied. Whatever
			// setData loaded for them is therefore returned as it came in.
			data.HighColor = colorPickerHighColor.Color;
			data.LowColor = colorPickerLowColor.Color;
			data.InsertedColor = colorPickerInsertedColor.Color;
			// GridLinesColor is copied even when both gridline boxes are unchecked, so the colour
			// survives turning gridlines off and back on.
			data.HGridLines = checkBoxHGridLines.Checked;
			data.VGridLines = checkBoxVGridLines.Checked;
			data.GridLinesColor = colorPickerGridLinesColor.Color;

			// Must stay in step with the block in setData. A field copied only one way would be
			// reset to its default when the settings come back.
			data.DefExportDataDecimal = myExtData.DefExportDataDecimal;
			data.DefExportDataFilter = myExtData.DefExportDataFilter;
			data.DefExportDataYYYY = myExtData.DefExportDataYYYY;
			data.DefExportDataLRF = myExtData.DefExportDataLRF;
			data.DefExportToDataRows = myExtData.DefExportToDataRows;
			data.DefExportLastDataRows = myExtData.DefExportLastDataRows;
			data.DefExportDataOption = myExtData.DefExportDataOption;

			data.DefCopyDataDecimal = myExtData.DefCopyDataDecimal;
			data.DefCopyDataYYYY = myExtData.DefCopyDataYYYY;
			data.DefCopyDataLRF = myExtData.DefCopyDataLRF;
			data.DefCopyToDataRows = myExtData.DefCopyToDataRows;
			data.DefCopyLastDataRows = myExtData.DefCopyLastDataRows;
			data.DefCopyDataOption = myExtData.DefCopyDataOption;

			// This field sits apart from the export data block but follows the same both-ways rule
			// as the rest.
			data.DefExportImageFilter = myExtData.DefExportImageFilter;

			return data;
		}

		/// <summary>
		/// Loads every control and myExtData from data. Call it before showing the dialog so
		/// getData has real defaults to hand back.
		/// </summary>
		public void setData(STimeAndSalesData data)
		{
			// Every displayed value is replaced here, so calling setData after the user has made
			// edits discards those edits.
			fontPickerFont.SelectedFont = data.TextFont;
			colorPickerTextColor.Color = data.CellTextColor;
			colorPickerBackgroundColor.Color = data.CellBackground;
			colorPickerBidColor.Color = data.BidColor;
			colorPickerAskColor.Color = data.AskColor;
			colorPickerTradeBidColor.Color = data.TradeBidColor;
			colorPickerTradeAskColor.Color = data.TradeAskColor;
			colorPickerCancelledColor.Color = data.CancelledColor;
			colorPickerFilteredColor.Color = data.FilteredColor;
			// These are loaded even though their pickers are hidden. That is what lets getData
			// hand the High and Low colours back unchanged.
			colorPickerHighColor.Color = data.HighColor;
			colorPickerLowColor.Color = data.LowColor;
			colorPickerInsertedColor.Color = data.InsertedColor;
			// The two gridline flags are independent of each other and of the gridline colour
			// below.
			checkBoxHGridLines.Checked = data.HGridLines;
			checkBoxVGridLines.Checked = data.VGridLines;
			colorPickerGridLinesColor.Color = data.GridLinesColor;

			// Keep this field list matched with getData's; see the note there.
			myExtData.DefExportDataDecimal = data.DefExportDataDecimal;
			myExtData.DefExportDataFilter = data.DefExportDataFilter;
			myExtData.DefExportDataYYYY = data.DefExportDataYYYY;
			myExtData.DefExportDataLRF = data.DefExportDataLRF;
			myExtData.DefExportToDataRows = data.DefExportToDataRows;
			myExtData.DefExportLastDataRows = data.DefExportLastDataRows;
			myExtData.DefExportDataOption = data.DefExportDataOption;

			myExtData.DefCopyDataDecimal = data.DefCopyDataDecimal;
			myExtData.DefCopyDataYYYY = data.DefCopyDataYYYY;
			myExtData.DefCopyDataLRF = data.DefCopyDataLRF;
			myExtData.DefCopyToDataRows = data.DefCopyToDataRows;
			myExtData.DefCopyLastDataRows = data.DefCopyLastDataRows;
			myExtData.DefCopyDataOption = data.DefCopyDataOption;

			myExtData.DefExportImageFilter = data.DefExportImageFilter;
		}
		
		/// <summary>
		/// Colour, font, numeric, checkbox, radio and selection events all go to OnAnythingChanged,
		/// so each one affects the dirty flag the same way.
		/// </summary>
		void OnColorChanged(object sender, NewColorArgs e)
		{
			// Both sender and the colour arguments are ignored: the flag records only that
			// something changed, not which control or what value.
			OnAnythingChanged();
		}

		void OnSelectedFontChanged(object sender, FontPickerControl.SelectedFontChangedArgs args)
		{
			OnAnythingChanged();
		}

		void OnNumericUpDownChanged(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}

		void OnCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}

		void OnRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}

		void OnSelectedValueChanged(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}

		/// <summary>
		/// Every change handler funnels here. Changes are ignored while myCatchDialogChanges is
		/// false. The dirty flag only ever moves from false to true in this method; nothing here
		/// clears it.
		/// </summary>
		void OnAnythingChanged()
		{
			// This check comes first, so a change made while tracking is off is dropped for good
			// rather than counted later.
			if (!myCatchDialogChanges)
				return;

			// Once the flag is set, further changes stop here. The flag keeps no count of how many
			// edits were made.
			if (myIsDirty) 
				return;
			myIsDirty = true;
		}

		/// <summary>
		/// Subscribed to the Bid label's Click event in InitializeComponent. The body is empty, so
		/// clicking the label has no effect.
		/// </summary>
		private void label5_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Subscribed to the Bid picker's Paint event. With an empty body, the picker's appearance
		/// comes only from its own painting.
		/// </summary>
		private void colorPickerBidColor_Paint(object sender, PaintEventArgs e)
		{
		}

		/// <summary>
		/// Subscribed to the Click event of the "Trade at or below Bid" label. The body is empty,
		/// so a click has no effect.
		/// </summary>
		private void label3_Click(object sender, EventArgs e)
		{
		}
	}
}
