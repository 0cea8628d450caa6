/*
 * Presents a modal dialog for editing a study template: names, a text block of property
 * declarations, the study code, a grid of plot definitions, value formatting, placement and a
 * keep-in-memory flag. A constructor loads the template's values into the controls. The form also
 * acts as the plots grid's cell source and in-place edit source, so grid edits add, change and
 * remove entries in myPlots directly. Pressing OK builds a fresh template in several steps: it
 * parses the properties text with a small lexer-driven parser, compiles the study code and every
 * plot expression inside a temporary AppDomain, and checks enum defaults there. Only when all
 * checks pass is the result applied to the edited template with SetTo. A failed check marks the
 * offending control and sets myRefuseNextClose, which cancels the close that follows.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.DrawingResourceKit;

using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite;

using DalleZo.Avalanche.Grid.Utilities;
using UtilityLibrary.Old;

using System.Text.RegularExpressions;
#endregion

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	/// <summary>
	/// Summary description for StudyTemplateEditor.
	/// </summary>
	public partial class StudyTemplateEditor : System.Windows.Forms.Form, IGridCellSource, IGridInPlaceEditSource
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox myProperties;
		private System.Windows.Forms.Button myOkButton;
		private System.Windows.Forms.TextBox myCode;
		private GridControl myPlotsGrid;
		/// <summary>
		/// The rows shown in the plots grid. The grid always has one more row than this collection
		/// holds; that extra trailing row is the blank line where typing a name or expression
		/// creates a new plot.
		/// </summary>
		private PlotDefinitionCollection myPlots;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox myShortName;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox myLongName;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.RadioButton myFormatSameAsDataSourceButton;
		private System.Windows.Forms.TextBox myFormatDataSourceName;
		private System.Windows.Forms.RadioButton myFormatUsingFixedNumberOfDecimalsChoice;
		private System.Windows.Forms.NumericUpDown myNumberOfDecimals;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox myStudyPlacement;
		private System.Windows.Forms.ErrorProvider myErrorProvider;
		private System.Windows.Forms.CheckBox myKeepStudyCodeInMemory;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The template being edited. Its values are loaded into the controls at construction, and
		/// it is changed only by SetTo at the end of a fully validated OK click.
		/// </summary>
		private StudyTemplate5 myTemplate;
		/// <summary>
		/// The control that currently carries the error provider's message, so ClearErrors can
		/// remove it before the next validation or error.
		/// </summary>
		private System.Windows.Forms.Control myLastErrorControl;
		/// <summary>
		/// Set by every failed OK check. OnClosing uses it to cancel exactly one close and then
		/// resets it. Where the OK button has no DialogResult, the finally block of
		/// myOkButton_Click consumes it instead.
		/// </summary>
		private bool myRefuseNextClose;

		/// <summary>
		/// Every cell is measured as a single "x" in the default cell kit, so each cell reports the
		/// same font-based size whatever its content.
		/// </summary>
		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			return cdInfo.grid.DefaultCellKit.Measure(cdInfo.g, "x");
		}

		/// <summary>
		/// Combo box used as the in-place editor for the Style column. Clearing WS_EX_CLIENTEDGE
		/// from the extended window style removes the sunken 3D edge, so the control sits flush
		/// inside a grid cell.
		/// </summary>
		private class BorderlessComboBox : ComboBox
		{
			/// <summary>
			/// Called before Create Method.
			/// </summary>
			protected override CreateParams CreateParams
			{
				get
				{
					int WS_EX_CLIENTEDGE = 0x200;

					CreateParams cp = base.CreateParams;

					int ex_style = cp.ExStyle;

					// Only the client-edge bit is masked out; every other extended style supplied
					// by the base class is kept.
					ex_style = ex_style & ~WS_EX_CLIENTEDGE;

					cp.ExStyle = ex_style;

					return cp;
				}
			}
		}

		/// <summary>
		/// Fills the cell background with the highlight or window colour according to selection,
		/// then draws the plot's value for that column. The text uses the form's font, the same
		/// font InitGrid gives the grid.
		/// </summary>
		public void DrawCell(SCellDrawInfo cdInfo)
		{
			UniGraphics uniG = cdInfo.g;
			Graphics g = uniG.Graphics;

			Brush backBrush = cdInfo.isSelected ? SystemBrushes.Highlight : SystemBrushes.Window;
			g.FillRectangle(backBrush, cdInfo.drawRect);

			Brush textBrush = cdInfo.isSelected ? SystemBrushes.HighlightText : SystemBrushes.WindowText;

			// Rows at or past myPlots.Count are the trailing blank rows, so they get only the
			// background.
			if(cdInfo.rowIndex < myPlots.Count)
			{
				PlotDefinition pd = myPlots[cdInfo.rowIndex];

				Font font = this.Font;
				Rectangle r = cdInfo.drawRect;

				switch(cdInfo.colIndex)
				{
					case 0:
						g.DrawString(pd.Name, font, textBrush, r);
						break;
					case 1:
						g.DrawString(pd.Expression, font, textBrush, r);
						break;
					case 2:
						g.DrawString(pd.PlotType.ToString(), font, textBrush, r);
						break;
					case 3:
						// Draws a colour swatch centred in the cell. Its height is the font
						// height, and its width is scaled by DpiX/DpiY so it looks square.
						// Example: a 13-pixel font at 96x96 DPI gives a 13x13 square; in a 40x19
						// cell it starts 13.5 pixels from the left and 3 from the top.
						using(Brush b = new SolidBrush(pd.Color))
						{
							float maxHeight	= font.GetHeight(g);
							float maxWidth	= maxHeight * g.DpiX / g.DpiY;
							float x = r.X + (r.Width - maxWidth)/2;
							float y = r.Y + (r.Height - maxHeight)/2;

							g.FillRectangle(b, x, y, maxWidth, maxHeight);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Uses the same centring arithmetic as the colour swatch, but rounds the font height up to
		/// whole pixels, because ControlPaint.DrawCheckBox takes integer bounds.
		/// </summary>
		private void DrawCheckBoxIn(Graphics g, Font f, Rectangle r, bool checkd)
		{
			int h		= (int)Math.Ceiling(f.GetHeight(g));
			int w		= (int)(h * g.DpiX / g.DpiY);
			int x		= r.X + (r.Width - w)/2;
			int y		= r.Y + (r.Height - h)/2;

			ControlPaint.DrawCheckBox(g, x, y, w, h, checkd ? ButtonState.Checked : ButtonState.Normal);
		}
	
		/// <summary>
		/// A row index equal to myPlots.Count means the blank row after the last plot. Name and
		/// Expression get a borderless text box even there, so typing on the blank row creates a
		/// plot. Style and Color return null on that row, so no editor opens for a plot that does
		/// not exist yet.
		/// </summary>
		public IInPlaceEditor GetInPlaceEditor(SPositionInfo posInfo, string keyPressed)
		{
			int		row	= posInfo.rowIndex;
			bool	isEmptyLine = row == myPlots.Count;
			int		col	= posInfo.colIndex;
			PlotDefinition pd = isEmptyLine ? null : myPlots[row];

			// Edit column Name and Expression, always with text box
			if(col == 0 || col == 1)
			{
				// An empty keyPressed means editing began without a keystroke, so an existing
				// plot's value is shown. Otherwise the typed key becomes the whole starting text.
				// Example: pressing "a" on a Name cell starts the box with "a", not the old name.
				string newTextboxContents = (keyPressed == "" && !isEmptyLine) ? (col == 0 ? pd.Name : pd.Expression) : keyPressed;
	
				TextBox tb = new TextBox();
				tb.Font			= this.Font;
				tb.BorderStyle	= BorderStyle.None;
				tb.AutoSize		= false;
				tb.Text			= newTextboxContents;
				
				// The text is selected only when editing began without a key, so the first
				// keystroke replaces the old value.
				if(keyPressed == "")
				{
					tb.SelectAll();
				}
				return new InPlaceEditCtrlWrapper(tb);
			}

			if(isEmptyLine)
				return null;

			if(col == 2)
			{
				ComboBox cb = new BorderlessComboBox();

				cb.DropDownStyle = ComboBoxStyle.DropDownList;
				cb.Items.Add("Line");
				cb.Items.Add("Area");
				cb.Items.Add("Histogram");
				cb.Items.Add("Dot");
				// The index order must match the Items added above and the switch in
				// InPlaceEditFinished. Any plot type other than Line, Area or Histogram maps to
				// index 3, "Dot".
				cb.SelectedIndex = pd.PlotType == PlotType.Line ? 0: pd.PlotType == PlotType.Area ? 1: pd.PlotType == PlotType.Histogram ? 2: 3;
				cb.Font = this.Font;
				InPlaceEditCtrlWrapper ipeCbWrapper = new InPlaceEditCtrlWrapper(cb);
				// The handler drops the list open as soon as the editor activates, so a single
				// click shows the choices.
				ipeCbWrapper.InPlaceEditControlActivated += new InPlaceEditControlActivated(OnInPlaceComboActivated);
				return ipeCbWrapper;
			}

			if(col == 3)
			{
				EnhancedColorPicker ecp = new EnhancedColorPicker();
				ecp.Color = pd.Color;
				ecp.Selectable = true;
				ecp.Is3DArrowButton = true;
				ecp.Is3DColorDropDown = true;
				
				InPlaceEditCtrlWrapper ipeCpWrapper = new InPlaceEditCtrlWrapper(ecp);
				// The picker's drop-down opens on activation, as the combo box's does.
				ipeCpWrapper.InPlaceEditControlActivated += new InPlaceEditControlActivated(OnInPlaceColorPickerActivated);
				return ipeCpWrapper;
			}
			return null;
		}

		private static void OnInPlaceComboActivated(InPlaceEditCtrlWrapper wrapper)
		{
			ComboBox cb = (ComboBox)wrapper.Control;
			cb.DroppedDown = true;
		}

		private static void OnInPlaceColorPickerActivated(InPlaceEditCtrlWrapper wrapper)
		{
			EnhancedColorPicker cp = (EnhancedColorPicker)wrapper.Control;
			cp.DroppedDown = true;
		}
	
		/// <summary>
		/// Writes the finished editor's value back into myPlots, choosing by column. It then keeps
		/// the grid's row count at one more than the number of plots and repaints the grid.
		/// </summary>
		public void InPlaceEditFinished(SPositionInfo posInfo, IInPlaceEditor ipe, bool isCanceled)
		{
			int		row	= posInfo.rowIndex;
			bool	isEmptyLine = row == myPlots.Count;
			int		col		= posInfo.colIndex;
			InPlaceEditCtrlWrapper ipeWrapper = (InPlaceEditCtrlWrapper)ipe;

			// Edit column Name and Expression, always with text box
			if(col == 0 || col == 1)
			{
				string newValue = ((TextBox)ipeWrapper.Control).Text;
				if(isEmptyLine)
				{
					// Leaving the blank row empty creates nothing.
					if(newValue == "")
					{
						return;
					}
					else
					{
						// A new plot holds the text in the column that was edited and an empty
						// string in the other; it starts as a red Line plot.
						myPlots.Add(new PlotDefinition((col==0) ? newValue : "", (col==1) ? newValue : "", PlotType.Line, Color.Red));
						// Re-establishes the "one blank row after the plots" rule after the
						// append.
						myPlotsGrid.TrailingEmptyRowsCount = myPlots.Count + 1;
					}
				}
				else
				{
					PlotDefinition pd = myPlots[row];
					if(col == 0)
					{
						pd.Name = newValue;
					}
					else
					{
						pd.Expression = newValue;
					}
					// Clearing both Name and Expression deletes the plot and shifts later rows up.
					// Example: a plot with an empty Name and Expression "x" disappears once the
					// expression is cleared too.
					if(pd.Name == "" && pd.Expression == "")
					{
						myPlots.RemoveAt(row);
						myPlotsGrid.TrailingEmptyRowsCount = myPlots.Count + 1;
					}
				}
			}
			else if(col == 2)
			{
				int selectedIndex = ((ComboBox)ipeWrapper.Control).SelectedIndex;
				
				PlotDefinition	pd = myPlots[row];
				// The cases mirror the combo item order. Any other index, such as -1 for no
				// selection, leaves the type unchanged.
				switch(selectedIndex)
				{
					case 0:	pd.PlotType = PlotType.Line; break;
					case 1:	pd.PlotType = PlotType.Area; break;
					case 2:	pd.PlotType = PlotType.Histogram; break;
					case 3:	pd.PlotType = PlotType.Dot; break;
				}
			}
			else if(col == 3)
			{
				Color newColor = ((EnhancedColorPicker)ipeWrapper.Control).Color;
				myPlots[row].Color = newColor;
			}
			// Repaints in every case, because edits change drawn text, colour or the row count.
			myPlotsGrid.Invalidate();
		}

		/// <summary>
		/// Starts from a moving-average template made by SomeStudyTemplates. Controls are created
		/// by InitializeComponent before any method touches them.
		/// </summary>
		public StudyTemplateEditor()
		{
			InitializeComponent();

			InitGrid();

			myTemplate = SomeStudyTemplates.CreateMovingAverageTemplate();

			myPlots = new PlotDefinitionCollection(myTemplate.Plots);

			InitFieldsBasedOnTemplate();
		}

		/// <summary>
		/// The template is passed to Param.NotNull before any control is built. The same load
		/// sequence as the default constructor then fills the dialog from it.
		/// </summary>
		public StudyTemplateEditor(StudyTemplate5 template)
		{
			DalleZo.Utility.Param.NotNull(template);

			InitializeComponent();

			InitGrid();

			myTemplate = template;
			myPlots = new PlotDefinitionCollection(myTemplate.Plots);

			InitFieldsBasedOnTemplate();
		}

		/// <summary>
		/// Gives the header and cells the form's font, matching the font DrawCell and the in-place
		/// editors use.
		/// </summary>
		private void InitGrid()
		{
			myPlotsGrid.HeaderCellKit.Font	= this.Font;
			myPlotsGrid.DefaultCellKit.Font	= this.Font;
		}

		/// <summary>
		/// Writes template.Fields back in the declaration syntax that ExtractProperties parses, one
		/// declaration per CRLF-ended line. Bounds equal to the type's extremes are left out,
		/// because the parser stores an omitted bound that way. Example: an int "n" with default
		/// 14, minimum 1 and no maximum becomes "int n default = 14 min = 1".
		/// </summary>
		private void InitPropertiesTextBox()
		{
			string s = "";
			foreach(StudyTemplateField field in myTemplate.Fields)
			{
				if(field.Value is IntProperty)
				{
					IntProperty p = (IntProperty)field.Value;
					s += "int " + p.Name;
					if(p.DefaultValue != null)
					{
						s += " default = " + p.DefaultValue.Value;
					}
					if(p.MinimumValue != int.MinValue)
					{
						s += " min = " + p.MinimumValue;
					}
					if(p.MaximumValue != int.MaxValue)
					{
						s += " max = " + p.MaximumValue;
					}
					s += "\r\n";
				}
				else if(field.Value is DoubleProperty)
				{
					DoubleProperty p = (DoubleProperty)field.Value;
					s += "double " + p.Name;
					if(p.DefaultValue != null)
					{
						s += " default = " + p.DefaultValue.Value;
					}
					if(p.MinimumValue != double.MinValue)
					{
						s += " min = " + p.MinimumValue;
					}
					if(p.MaximumValue != double.MaxValue)
					{
						s += " max = " + p.MaximumValue;
					}
					s += "\r\n";
				}
				else if(field.Value is DataSourceAndFieldsProperty)
				{
					DataSourceAndFieldsProperty p = (DataSourceAndFieldsProperty)field.Value;
					s += "data_source " + p.Name;
					if(p.DefaultValue.ToString() != null)
					{
						// The default is quoted because the parser expects a string literal after
						// "default =" for data sources. The field lines are indented beneath their
						// data source.
						s += " default = '" + p.DefaultValue + "'";
					}
					s += "\r\n";
					foreach(FieldProperty fp in p.Fields)
					{
						s += "    field " + fp.Name;
						if(fp.DefaultValue != null)
						{
							s += " default = '" + fp.DefaultValue + "'";
						}
						s += "\r\n";
					}
				}
				else if(field.Value is EnumProperty)
				{
					EnumProperty p = (EnumProperty)field.Value;
					// The enum type name comes first, because the parser treats any unrecognised
					// leading identifier as an enum type.
					s += p.DefaultValue.Name + " " + p.Name;
					s += " default = " + p.DefaultValue.Value;
					s += "\r\n";
				}
			}
			myProperties.Text = s;
		}

		private void InitFieldsBasedOnTemplate()
		{
			myShortName.Text = myTemplate.ShortName;
			myLongName.Text = myTemplate.LongName;
			InitPropertiesTextBox();
			// The multiline text box needs CRLF line ends; myOkButton_Click converts them back to
			// LF when storing the code.
			myCode.Text = myTemplate.StudyCode.Replace("\n", "\r\n");

			InitPlotsGrid();

			// A string specification selects the data-source option, and an int selects the
			// fixed-decimals option. Any other value leaves the radio buttons as the designer set
			// them.
			if(myTemplate.FormattingSpecification.Value is string)
			{
				myFormatSameAsDataSourceButton.Checked = true;
				myFormatDataSourceName.Text = (string)myTemplate.FormattingSpecification.Value;
			}
			else if(myTemplate.FormattingSpecification.Value is int)
			{
				myFormatUsingFixedNumberOfDecimalsChoice.Checked = true;
				myNumberOfDecimals.Value = (int)myTemplate.FormattingSpecification.Value;
			}

			// Overlay maps to combo index 0 and every other placement to index 1, the reverse of
			// the mapping applied on OK.
			myStudyPlacement.SelectedIndex = (myTemplate.StudyPlacement == StudyPlacement.Overlay) ? 0 : 1;
			// The box is checked whenever the template has a non-empty Guid. OK turns the choice
			// back into a new Guid or Guid.Empty.
			myKeepStudyCodeInMemory.Checked = (myTemplate.Guid != Guid.Empty);
		}

		/// <summary>
		/// Makes this form the grid's data source and creates the four columns. Name, Style and
		/// Color are as wide as their measured headings padded with "xxx". Expression takes the
		/// remaining width after a fixed 20 pixels, but never less than the width of
		/// "xxxExpression". Example: with a 528-pixel grid and other columns of 50, 75 and 45,
		/// Expression gets 528 - 20 - 170 = 338.
		/// </summary>
		private void InitPlotsGrid()
		{
			myPlotsGrid.DataSource = this;

			// create columns
			using(Graphics g = this.CreateGraphics())
			{
				int cw0, cw1, cw2, cw3;

				// column #0
				cw0 = g.MeasureString("xxxName", myPlotsGrid.Font).ToSize().Width;

				// column #2
				cw2 = g.MeasureString("xxxHistogram", myPlotsGrid.Font).ToSize().Width;

				// column #3
				cw3 = g.MeasureString("xxxColor", myPlotsGrid.Font).ToSize().Width;

				// column #1
				cw1 = myPlotsGrid.Width - 20 - cw0 - cw2 - cw3;

				// Enlarge col 1 to contain "xxxExpression" expression if it shorter
				cw1 = System.Math.Max(cw1, g.MeasureString("xxxExpression", myPlotsGrid.Font).ToSize().Width);

				myPlotsGrid.InsertColumnAt(new GridColumnHeader(null, "Name",		EHorAlign.Left, cw0), 0);
				myPlotsGrid.InsertColumnAt(new GridColumnHeader(null, "Expression",	EHorAlign.Left, cw1), 1);
				myPlotsGrid.InsertColumnAt(new GridColumnHeader(null, "Style",		EHorAlign.Left, cw2), 2);
				myPlotsGrid.InsertColumnAt(new GridColumnHeader(null, "Color",		EHorAlign.Left, cw3), 3);

			}

			// Sets the row count to one blank row after the plots; InPlaceEditFinished keeps this
			// rule after every add or removal.
			myPlotsGrid.TrailingEmptyRowsCount = myPlots.Count + 1;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if( disposing && (components != null) )
			{
				components.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StudyTemplateEditor));
			myCode = new System.Windows.Forms.TextBox();
			label2 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			myProperties = new System.Windows.Forms.TextBox();
			myOkButton = new System.Windows.Forms.Button();
			myPlotsGrid = new DalleZo.Avalanche.Grid.GridControl();
			label4 = new System.Windows.Forms.Label();
			myShortName = new System.Windows.Forms.TextBox();
			label5 = new System.Windows.Forms.Label();
			myLongName = new System.Windows.Forms.TextBox();
			myCancelButton = new System.Windows.Forms.Button();
			myFormatSameAsDataSourceButton = new System.Windows.Forms.RadioButton();
			label6 = new System.Windows.Forms.Label();
			myFormatDataSourceName = new System.Windows.Forms.TextBox();
			myFormatUsingFixedNumberOfDecimalsChoice = new System.Windows.Forms.RadioButton();
			myNumberOfDecimals = new System.Windows.Forms.NumericUpDown();
			label7 = new System.Windows.Forms.Label();
			myStudyPlacement = new System.Windows.Forms.ComboBox();
			myErrorProvider = new System.Windows.Forms.ErrorProvider();
			myKeepStudyCodeInMemory = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.myNumberOfDecimals)).BeginInit();
			this.SuspendLayout();
			// 
			// myCode
			// 
			this.myCode.AcceptsReturn = true;
			this.myCode.Font = new System.Drawing.Font("Lucida Console", 10F);
			this.myCode.Location = new System.Drawing.Point(8, 224);
			this.myCode.Multiline = true;
			this.myCode.Name = "myCode";
			this.myCode.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.myCode.Size = new System.Drawing.Size(528, 152);
			this.myCode.TabIndex = 7;
			this.myCode.Text = "";
			this.myCode.WordWrap = false;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 200);
			this.label2.Name = "label2";
			this.label2.TabIndex = 6;
			this.label2.Text = "Code:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 384);
			this.label3.Name = "label3";
			this.label3.TabIndex = 8;
			this.label3.Text = "Plots:";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 48);
			this.label1.Name = "label1";
			this.label1.TabIndex = 4;
			this.label1.Text = "Properties:";
			// 
			// myProperties
			// 
			this.myProperties.AcceptsReturn = true;
			this.myProperties.Font = new System.Drawing.Font("Lucida Console", 10F);
			this.myProperties.Location = new System.Drawing.Point(8, 72);
			this.myProperties.Multiline = true;
			this.myProperties.Name = "myProperties";
			this.myProperties.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.myProperties.Size = new System.Drawing.Size(416, 120);
			this.myProperties.TabIndex = 5;
			this.myProperties.Text = "";
			this.myProperties.WordWrap = false;
			// 
			// myOkButton
			// 
			this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			// Mono raises the closing events as soon as a button sets the dialog's result, before
			// myOkButton_Click has checked the edit; off Windows that handler sets the result.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.myOkButton.Location = new System.Drawing.Point(440, 16);
			this.myOkButton.Name = "myOkButton";
			this.myOkButton.Size = new System.Drawing.Size(96, 23);
			this.myOkButton.TabIndex = 17;
			this.myOkButton.Text = "OK";
			this.myOkButton.Click += new System.EventHandler(this.myOkButton_Click);
			// 
			// myPlotsGrid
			// 
			this.myPlotsGrid.AltCount = 0;
			this.myPlotsGrid.AutoFitColumns = false;
			this.myPlotsGrid.AutoFitFont = false;
			this.myPlotsGrid.BackColor = System.Drawing.SystemColors.Window;
			this.myPlotsGrid.EnableColumnDnd = true;
			this.myPlotsGrid.EnableColumnResizing = true;
			this.myPlotsGrid.EnableRowDnd = true;
			this.myPlotsGrid.EnableRowResizing = false;
			this.myPlotsGrid.FontResizeRatio = 1F;
			this.myPlotsGrid.ForeColor = System.Drawing.SystemColors.WindowText;
			this.myPlotsGrid.HeaderHeight = 19;
			this.myPlotsGrid.HGridLinesColor = System.Drawing.SystemColors.ScrollBar;
			this.myPlotsGrid.HGridLinesWidth = 1;
			this.myPlotsGrid.HideScrollbars = false;
			this.myPlotsGrid.Location = new System.Drawing.Point(8, 408);
			this.myPlotsGrid.MultiSelect = false;
			this.myPlotsGrid.Name = "myPlotsGrid";
			this.myPlotsGrid.NonScrollableColumnCount = 0;
			this.myPlotsGrid.PaintThrottlePeriodMs = 0;
			this.myPlotsGrid.RowHeaderStyle = DalleZo.Avalanche.Grid.GridControl.ERowHeaderStyle.Hidden;
			this.myPlotsGrid.SelectedColumn = 0;
			this.myPlotsGrid.SelectedRow = 0;
			this.myPlotsGrid.Size = new System.Drawing.Size(528, 88);
			this.myPlotsGrid.TabIndex = 9;
			this.myPlotsGrid.TrailingEmptyRowsCount = 50;
			this.myPlotsGrid.UseGdi = false;
			this.myPlotsGrid.UseGdiDoubleBuffer = false;
			this.myPlotsGrid.VGridLinesColor = System.Drawing.SystemColors.ScrollBar;
			this.myPlotsGrid.VGridLinesWidth = 1;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 20);
			this.label4.TabIndex = 0;
			this.label4.Text = "Short Name:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// myShortName
			// 
			this.myShortName.Location = new System.Drawing.Point(88, 16);
			this.myShortName.Name = "myShortName";
			this.myShortName.Size = new System.Drawing.Size(72, 20);
			this.myShortName.TabIndex = 1;
			this.myShortName.Text = "textBox1";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(176, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 20);
			this.label5.TabIndex = 2;
			this.label5.Text = "Long Name:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// myLongName
			// 
			this.myLongName.Location = new System.Drawing.Point(248, 16);
			this.myLongName.Name = "myLongName";
			this.myLongName.Size = new System.Drawing.Size(176, 20);
			this.myLongName.TabIndex = 3;
			this.myLongName.Text = "textBox2";
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(440, 48);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.Size = new System.Drawing.Size(96, 23);
			this.myCancelButton.TabIndex = 18;
			this.myCancelButton.Text = "Cancel";
			// 
			// myFormatSameAsDataSourceButton
			// 
			this.myFormatSameAsDataSourceButton.Location = new System.Drawing.Point(8, 528);
			this.myFormatSameAsDataSourceButton.Name = "myFormatSameAsDataSourceButton";
			this.myFormatSameAsDataSourceButton.Size = new System.Drawing.Size(176, 20);
			this.myFormatSameAsDataSourceButton.TabIndex = 11;
			this.myFormatSameAsDataSourceButton.TabStop = true;
			this.myFormatSameAsDataSourceButton.Text = "Same as data source named:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 504);
			this.label6.Name = "label6";
			this.label6.TabIndex = 10;
			this.label6.Text = "Value Formatting";
			// 
			// myFormatDataSourceName
			// 
			this.myFormatDataSourceName.Location = new System.Drawing.Point(232, 528);
			this.myFormatDataSourceName.Name = "myFormatDataSourceName";
			this.myFormatDataSourceName.Size = new System.Drawing.Size(128, 20);
			this.myFormatDataSourceName.TabIndex = 12;
			this.myFormatDataSourceName.Text = "";
			// 
			// myFormatUsingFixedNumberOfDecimalsChoice
			// 
			this.myFormatUsingFixedNumberOfDecimalsChoice.Location = new System.Drawing.Point(8, 560);
			this.myFormatUsingFixedNumberOfDecimalsChoice.Name = "myFormatUsingFixedNumberOfDecimalsChoice";
			this.myFormatUsingFixedNumberOfDecimalsChoice.Size = new System.Drawing.Size(224, 20);
			this.myFormatUsingFixedNumberOfDecimalsChoice.TabIndex = 13;
			this.myFormatUsingFixedNumberOfDecimalsChoice.TabStop = true;
			this.myFormatUsingFixedNumberOfDecimalsChoice.Text = "Using the following number of decimals:";
			// 
			// myNumberOfDecimals
			// 
			this.myNumberOfDecimals.Location = new System.Drawing.Point(232, 560);
			this.myNumberOfDecimals.Maximum = new System.Decimal(new int[] {
																			   6,
																			   0,
																			   0,
																			   0});
			this.myNumberOfDecimals.Name = "myNumberOfDecimals";
			this.myNumberOfDecimals.Size = new System.Drawing.Size(128, 20);
			this.myNumberOfDecimals.TabIndex = 14;
			this.myNumberOfDecimals.Value = new System.Decimal(new int[] {
																			 2,
																			 0,
																			 0,
																			 0});
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 600);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(96, 21);
			this.label7.TabIndex = 15;
			this.label7.Text = "Study placement:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// myStudyPlacement
			// 
			this.myStudyPlacement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.myStudyPlacement.Items.AddRange(new object[] {
																  "Overlay",
																  "New Pane"});
			this.myStudyPlacement.Location = new System.Drawing.Point(120, 600);
			this.myStudyPlacement.MaxDropDownItems = 2;
			this.myStudyPlacement.Name = "myStudyPlacement";
			this.myStudyPlacement.Size = new System.Drawing.Size(121, 21);
			this.myStudyPlacement.TabIndex = 16;
			// 
			// myKeepStudyCodeInMemory
			// 
			this.myKeepStudyCodeInMemory.Location = new System.Drawing.Point(256, 600);
			this.myKeepStudyCodeInMemory.Name = "myKeepStudyCodeInMemory";
			this.myKeepStudyCodeInMemory.Size = new System.Drawing.Size(192, 24);
			this.myKeepStudyCodeInMemory.TabIndex = 19;
			this.myKeepStudyCodeInMemory.Text = "Keep the study code in memory";
			// 
			// StudyTemplateEditor
			// 
			this.AcceptButton = this.myOkButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(546, 640);
			this.Controls.Add(this.myKeepStudyCodeInMemory);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.myStudyPlacement);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.myNumberOfDecimals);
			this.Controls.Add(this.myFormatUsingFixedNumberOfDecimalsChoice);
			this.Controls.Add(this.myFormatDataSourceName);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.myFormatSameAsDataSourceButton);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myLongName);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.myShortName);
			this.Controls.Add(this.myPlotsGrid);
			this.Controls.Add(this.myOkButton);
			this.Controls.Add(this.myProperties);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.myCode);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StudyTemplateEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Study Template Editor";
			((System.ComponentModel.ISupportInitialize)(this.myNumberOfDecimals)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Property names and data source field names share one dictionary, so any repeat across
		/// them is rejected. Example: "int a" followed by "double a" fails on the second. The error
		/// location is the lexer's current position, just past the name, because ReadIdentifier has
		/// already advanced.
		/// </summary>
		private void CheckNewPropertyName(string propertyName, IDictionary usedNames,
			StudyLanguageLexer lexer)
		{
			if(usedNames[propertyName] == null)
			{
				// we can use this name
				usedNames[propertyName] = propertyName;
			}
			else
			{
				String txt = "Property " + propertyName + " already defined.";
				throw new ParseException(txt, lexer.SourceLocation);
			}
		}

		/// <summary>
		/// Parses the properties text token by token and adds each declaration to fields in source
		/// order. A leading "int", "double" or "data_source" selects that kind; any other
		/// identifier is read as an enum type name. Each helper leaves the lexer on the next unread
		/// token. The returned map holds each enum property and its source location, so the enum
		/// defaults can be checked later against the compiled code.
		/// </summary>
		private IDictionary ExtractProperties(StudyTemplateFields fields)
		{
			// Used to check for duplicate names
			IDictionary usedNames = new ListDictionary();
			// Use the list to save locations of enum properties.
			IDictionary enumPropertyToSourceLocation = new ListDictionary();


			string text = myProperties.Text;
			ImprovedStringReader ss = new ImprovedStringReader(text);
			StudyLanguageLexer lexer = new StudyLanguageLexer(ss, new SourceLocationExtractor(ImprovedStringReader.ExtractLocation));
			// Primes the first token; every branch below expects the current token to be the start
			// of the next construct.
			lexer.Read();
			for(;;)
			{
				if(lexer.TokenType == TokenType.Identifier && (string)lexer.TokenValue == "int")
				{
					lexer.Read();
					string name = ReadIdentifier(lexer);
					CheckNewPropertyName(name, usedNames, lexer);
					bool defaultValueRead = false;
					bool minValueRead = false;
					bool maxValueRead = false;
					int defaultValue = 0;
					int minValue = 0;
					int maxValue = 0;
					// The default, min and max clauses may come in any order, each at most once;
					// the loop stops at the first token that starts none of them. Example: "int n
					// max = 10 default = 3" gives default 3, minimum int.MinValue and maximum 10.
					for(;;)
					{
						if(ReadDefaultMinMaxInteger(lexer, "default", ref defaultValueRead, ref defaultValue))
						{
						}
						else if(ReadDefaultMinMaxInteger(lexer, "min", ref minValueRead, ref minValue))
						{
						}
						else if(ReadDefaultMinMaxInteger(lexer, "max", ref maxValueRead, ref maxValue))
						{
						}
						else
						{
							break;
						}
					}

					IntProperty p = new IntProperty();
					p.Name = name;
					if(defaultValueRead)
					{
						p.DefaultValue = new IntValue(defaultValue);
					}
					if(minValueRead)
					{
						p.MinimumValue = minValue;
					}
					else
					{
						// An omitted bound is stored as the type's extreme, which
						// InitPropertiesTextBox reads as "not given".
						p.MinimumValue = int.MinValue;
					}
					if(maxValueRead)
					{
						p.MaximumValue = maxValue;
					}
					else
					{
						p.MaximumValue = int.MaxValue;
					}
					fields.Add(p);
				}
				else if(lexer.TokenType == TokenType.Identifier && (string)lexer.TokenValue == "double")
				{
					lexer.Read();
					string name = ReadIdentifier(lexer);
					CheckNewPropertyName(name, usedNames, lexer);
					bool defaultValueRead = false;
					bool minValueRead = false;
					bool maxValueRead = false;
					double defaultValue = 0;
					double minValue = 0;
					double maxValue = 0;
					for(;;)
					{
						if(ReadDefaultMinMaxDouble(lexer, "default", ref defaultValueRead, ref defaultValue))
						{
						}
						else if(ReadDefaultMinMaxDouble(lexer, "min", ref minValueRead, ref minValue))
						{
						}
						else if(ReadDefaultMinMaxDouble(lexer, "max", ref maxValueRead, ref maxValue))
						{
						}
						else
						{
							break;
						}
					}

					DoubleProperty p = new DoubleProperty();
					p.Name = name;
					if(defaultValueRead)
					{
						p.DefaultValue = new DoubleValue(defaultValue);
					}
					if(minValueRead)
					{
						p.MinimumValue = minValue;
					}
					else
					{
						p.MinimumValue = double.MinValue;
					}
					if(maxValueRead)
					{
						p.MaximumValue = maxValue;
					}
					else
					{
						p.MaximumValue = double.MaxValue;
					}
					fields.Add(p);
				}
				else if(lexer.TokenType == TokenType.Identifier && (string)lexer.TokenValue == "data_source")
				{
					lexer.Read();
					string name = ReadIdentifier(lexer);
					CheckNewPropertyName(name, usedNames, lexer);
					// The default is optional; when it is absent, null is passed to SymbolName.
					string defaultName = ReadDefaultValueStringIfAny(lexer);

					DataSourceAndFieldsProperty p = new DataSourceAndFieldsProperty();
					p.Name = name;
					p.DefaultValue = new SymbolName(defaultName);
					// Any number of "field" lines may follow a data source; each field name goes
					// through the same duplicate check as property names.
					while(lexer.TokenType == TokenType.Identifier && (string)lexer.TokenValue == "field")
					{
						lexer.Read();
						string fieldName = ReadIdentifier(lexer);
						CheckNewPropertyName(fieldName, usedNames, lexer);
						string defaultFieldName = ReadDefaultValueStringIfAny(lexer);

						p.Fields.Add(new FieldProperty(fieldName, defaultFieldName));
					}
					fields.Add(p);
				}
				else if(lexer.TokenType == TokenType.Identifier)
				{
					string type = ReadIdentifier(lexer);
					string name = ReadIdentifier(lexer);
					CheckNewPropertyName(name, usedNames, lexer);
					// An enum property must have a default, since the default's value is what
					// CheckEnumProperties looks up in the enum.
					string defaultValue = ReadDefaultValueIdentifierIfAny(lexer);
					if(defaultValue == null)
					{
						String msg = "Missing default value for enum property";
						throw new ParseException(msg, lexer.SourceLocation);
					}

					EnumProperty p = new EnumProperty();
					p.Name = name;
					p.DefaultValue = new EnumValue(type, defaultValue);
					// The location is taken after the default has been read, so errors about this
					// enum point just past its declaration.
					enumPropertyToSourceLocation[p] = lexer.SourceLocation;
					fields.Add(p);
				}
				else break;
			}

			// The loop ends at the first token that is not an identifier, so anything there other
			// than end of input is a syntax error.
			if(lexer.TokenType != TokenType.EOF)
			{
				throw new ParseException("Unexpected token found; expected an integer, double, enum or data source property.", lexer.SourceLocation);
			}

			return enumPropertyToSourceLocation;
		}

		/// <summary>
		/// Checks enum properties using the given AppDomain.
		/// The AppDomain is asked for the member names of each enum type,
		/// and the default value is looked up among them.
		/// </summary>
		private void CheckEnumProperties(IDictionary enumPropertyToSourceLocation, AppDomain appDomain)
		{
			// Each enum is looked up in the temporary AppDomain passed in by myOkButton_Click,
			// which also holds the compiled study code.
			foreach(EnumProperty prop in enumPropertyToSourceLocation.Keys)
			{
				SourceLocation propLocation = enumPropertyToSourceLocation[prop] as SourceLocation;
				string enumName = prop.DefaultValue.Name;
				string enumDefaultValue = prop.DefaultValue.Value;
				DalleZo.Utility.Marshaling.ObjectHandle2 shim2 = new DalleZo.Utility.Marshaling.ObjectHandle2();
				MyDescribeEnumShim shim = new MyDescribeEnumShim(enumName, shim2);
				appDomain.DoCallBack(new CrossAppDomainDelegate(shim.Execute));
				bool foundDefaultValue = false;
				// The shim's result arrives through an ObjectHandle2 that wraps another
				// ObjectHandle2; unwrapping both gives the enum's member names.
				string[] enumMemberNames = (string[])((DalleZo.Utility.Marshaling.ObjectHandle2)shim2.GetContainedValue()).GetContainedValue();
				// An empty list of member names is treated as "no such enum".
				if(enumMemberNames.Length == 0)
				{
					throw new CompileException("No enum (" + enumName + ") found", propLocation);
				}
				foreach(string memberName in enumMemberNames)
				{
					// The default must equal a member name exactly, in case as well.
					if(memberName == enumDefaultValue)
					{
						foundDefaultValue = true;
						break;
					}
				}
				if(!foundDefaultValue)
				{
					throw new CompileException("No value (" + enumDefaultValue + ") found for enum " + enumName, propLocation);
				}
			}
		}
		
		#region Utility functions
		/// <summary>
		/// Reads an optional "default = 'text'" clause. If the next token is not "default", nothing
		/// is consumed and null is returned. Once "default" is seen, the equal sign and a string
		/// literal are both required.
		/// </summary>
		private static string ReadDefaultValueStringIfAny(StudyLanguageLexer lexer)
		{
			if(IsNextIdentifier(lexer, "default"))
			{
				lexer.Read();
				if(IsNextIdentifier(lexer, '='))
				{
					lexer.Read();
				}
				else
				{
					String msg = "Equal sign expected";
					throw new ParseException(msg, lexer.SourceLocation);
				}

				if(lexer.TokenType != TokenType.String)
				{
					String msg = "String literal expected";
					throw new ParseException(msg, lexer.SourceLocation);
				}
				string defaultValue = (string)lexer.TokenValue;
				lexer.Read();
				return defaultValue;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same shape as ReadDefaultValueStringIfAny, but the value must be a bare identifier; enum
		/// defaults are read this way.
		/// </summary>
		private static string ReadDefaultValueIdentifierIfAny(StudyLanguageLexer lexer)
		{
			if(IsNextIdentifier(lexer, "default"))
			{
				lexer.Read();
				if(IsNextIdentifier(lexer, '='))
				{
					lexer.Read();
				}
				else
				{
					String msg = "Equal sign expected";
					throw new ParseException(msg, lexer.SourceLocation);
				}

				if(lexer.TokenType != TokenType.Identifier)
				{
					String msg = "Identifier expected";
					throw new ParseException(msg, lexer.SourceLocation);
				}
				string defaultValue = (string)lexer.TokenValue;
				lexer.Read();
				return defaultValue;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns false without consuming anything when the keyword is absent, so the caller can
		/// try the next keyword. The read flag rejects a second clause of the same kind, and val is
		/// written only when the clause matches.
		/// </summary>
		private static bool ReadDefaultMinMaxInteger(StudyLanguageLexer lexer, string what, ref bool read, ref int val)
		{
			if(IsNextIdentifier(lexer, what))
			{
				if(read)
				{
					String msg = what + " value already entered";
					throw new ParseException(msg, lexer.SourceLocation);
				}

				read = true;
				lexer.Read();
				if(IsNextIdentifier(lexer, '='))
				{
					lexer.Read();
				}
				else
				{
					String msg = "Equal sign expected";
					throw new ParseException(msg, lexer.SourceLocation);
				}
				val = ReadInteger(lexer);
				return true;
			}
			return false;
		}

		private static bool ReadDefaultMinMaxDouble(StudyLanguageLexer lexer, string what, ref bool read, ref double val)
		{
			if(IsNextIdentifier(lexer, what))
			{
				if(read)
				{
					String msg = what + " value already entered";
					throw new ParseException(msg, lexer.SourceLocation);
				}

				read = true;
				lexer.Read();
				if(IsNextIdentifier(lexer, '='))
				{
					lexer.Read();
				}
				else
				{
					String msg = "Equal sign expected";
					throw new ParseException(msg, lexer.SourceLocation);
				}
				val = ReadDouble(lexer);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Used for every type name and property name, not only integer ones; it advances past the
		/// identifier it returns.
		/// </summary>
		private static string ReadIdentifier(StudyLanguageLexer lexer)
		{
			if(lexer.TokenType != TokenType.Identifier)
			{
				String msg = "Integer property name expected";
				throw new ParseException(msg, lexer.SourceLocation);
			}

			string name = (string)lexer.TokenValue;
			lexer.Read();
			return name;
		}

		private static int ReadInteger(StudyLanguageLexer lexer)
		{
			if(lexer.TokenType != TokenType.Integer)
			{
				String msg = "Integer value expected";
				throw new ParseException(msg, lexer.SourceLocation);
			}

			int i = (int)lexer.TokenValue;
			lexer.Read();
			return i;
		}

		/// <summary>
		/// An integer token is accepted and widened to double. Example: "max = 5" on a double
		/// property gives 5.0.
		/// </summary>
		private static double ReadDouble(StudyLanguageLexer lexer)
		{
			if(lexer.TokenType == TokenType.Double)
			{
				double d = (double)lexer.TokenValue;
				lexer.Read();
				return d;
			}
			else if(lexer.TokenType == TokenType.Integer)
			{
				int i = (int)lexer.TokenValue;
				lexer.Read();
				return i;
			}
			else
			{
				String msg = "Double value expected";
				throw new ParseException(msg, lexer.SourceLocation);
			}
		}

		/// <summary>
		/// Matches an identifier token with the given text, such as a keyword.
		/// </summary>
		private static bool IsNextIdentifier(StudyLanguageLexer lexer, string s)
		{
			return lexer.TokenType == TokenType.Identifier && (string)lexer.TokenValue == s;
		}

		/// <summary>
		/// Matches a single-character token, such as '='.
		/// </summary>
		private static bool IsNextIdentifier(StudyLanguageLexer lexer, char c)
		{
			return lexer.TokenType == TokenType.Char && (char)lexer.TokenValue == c;
		}
		#endregion

		/// <summary>
		/// Shows one error at a time: it removes the previous mark, puts the message on c, focuses
		/// c and arms the refusal of the coming close.
		/// </summary>
		private void ShowErrorOnOkButton(Control c, string text)
		{
			ClearErrors();
			myErrorProvider.SetError(c, text);
			myLastErrorControl = c;
			c.Focus();
			myRefuseNextClose = true;
		}

		private void ClearErrors()
		{
			if(myLastErrorControl != null)
			{
				myErrorProvider.SetError(myLastErrorControl, null);
				myLastErrorControl = null;
			}
		}

		/// <summary>
		/// Validates the dialog in a fixed order: names, properties, study code, enum defaults,
		/// plots, then formatting. The first failure stops the click. The new template is built
		/// separately, so myTemplate is untouched unless everything passes. One temporary AppDomain
		/// per click holds all compiled code and is unloaded in the finally block on every path.
		/// </summary>
		private void myOkButton_Click(object sender, System.EventArgs e)
		{
			ClearErrors();

			AppDomain tempAD = AppDomain.CreateDomain("StudyTemplateEditor Temporary Domain");
			try
			{
				StudyTemplate2 template = new StudyTemplate5();

				if(myShortName.Text == "")
				{
					ShowErrorOnOkButton(myShortName, "Short name cannot be an empty string.");
					return;
				}
				template.ShortName = myShortName.Text;

				if(myLongName.Text == "")
				{
					ShowErrorOnOkButton(myLongName, "Long name cannot be an empty string.");
					return;
				}
				template.LongName = myLongName.Text;

				// First, retrive the properties
				IDictionary enumPropertyToSourceLocation;
				try
				{
					// A StudyLanguageException carries an ImprovedStringReaderPosition, which is
					// used to place the caret at the error. Any other exception is shown in full
					// in the error text.
					enumPropertyToSourceLocation = ExtractProperties(template.Fields);
				}
				catch(DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.StudyLanguageException ex)
				{
					ShowErrorOnOkButton(myProperties, ex.Message);
					DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition loc 
						= (DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition)ex.Location;
					myProperties.Select(loc.Position, 0);

					myRefuseNextClose = true;
					return;
				}
				catch(Exception ex)
				{
					ShowErrorOnOkButton(myProperties, ex.ToString());
					myRefuseNextClose = true;
					return;
				}

				// Second, parse the study code - in an empty surrounding class
				DynamicTypeIdentifier testedClass = null;
				try
				{
					// The code is stored with LF line ends, the form InitFieldsBasedOnTemplate
					// expands back to CRLF.
					template.StudyCode = myCode.Text.Replace("\r\n", "\n");
					ImprovedStringReader ss = new ImprovedStringReader(template.StudyCode);
					// The study code is parsed as the body of a class named MyStudyClass1 and
					// compiled into the temporary domain, with StandardStudyFunctions available.
					// The resulting type is kept so plot expressions can call the user's
					// functions.
					AbstractSyntaxTree astEmptyClass = StudyLanguageParser.ParseKnownClass(ss, new Identifier("MyStudyClass1", new DummySourceLocation()),
						new SourceLocationExtractor(ImprovedStringReader.ExtractLocation));
					testedClass = StudyLanguageCompiler.CompileToType(astEmptyClass, tempAD, 
						new DynamicTypeIdentifier[] { new DynamicTypeIdentifier(typeof(StandardStudyFunctions)) });
				}
				catch(DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.StudyLanguageException ex)
				{
					ShowErrorOnOkButton(myCode, ex.Message);
					DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition loc 
						= (DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition)ex.Location;
					myCode.Select(loc.Position, 0);

					myRefuseNextClose = true;
					return;
				}
				catch(Exception ex)
				{
					ShowErrorOnOkButton(myCode, ex.ToString());
					myRefuseNextClose = true;
					return;
				}

				// Third, check enum properties
				try
				{
					// Runs in the same temporary domain as the compiled study code.
					CheckEnumProperties(enumPropertyToSourceLocation, tempAD);
				}
				catch(DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.StudyLanguageException ex)
				{
					ShowErrorOnOkButton(myProperties, ex.Message);
					DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition loc 
						= ex.Location as DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition;
					if(loc != null)
					{
						myProperties.Select(loc.Position, 0);
					}

					myRefuseNextClose = true;
					return;
				}
				catch(Exception ex)
				{
					ShowErrorOnOkButton(myProperties, ex.ToString());
					myRefuseNextClose = true;
					return;
				}

				// Fourth, parse the plots - in a surrounding class, but with reference to the user's class
				// 4.0. Check names
				ListDictionary plotNames = new ListDictionary();
				int i;
				for(i = 0; i < myPlots.Count; ++i)
				{
					if(!Regex.IsMatch(myPlots[i].Name, @"[a-zA-Z_]+[0-9]*"))
					{
						ShowErrorOnOkButton(myPlotsGrid, "Plot name in line #" + (i + 1) + " is invalid; it can consist only of letters followed by numbers.");
						myRefuseNextClose = true;
						return;
					}
					if(plotNames[myPlots[i].Name] != null)
					{
						ShowErrorOnOkButton(myPlotsGrid, "Plot name in line #" + (i + 1) + " is a duplicate of another plot name.");
						myRefuseNextClose = true;
						return;
					}
					if(myPlots[i].Expression == "")
					{
						ShowErrorOnOkButton(myPlotsGrid, "Expression in line #" + (i + 1) + " is blank");
						myRefuseNextClose = true;
						return;
					}
					plotNames[myPlots[i].Name] = myPlots[i].Name;
				}


				// Builds one parameter list shared by every plot function. Int and double
				// properties become parameters of those types. Each data source field becomes a
				// vector parameter, while the data source itself adds none. An enum property
				// becomes a parameter of its enum type.
				ParameterCollection parameters = new ParameterCollection();
				foreach(StudyTemplateField spf in template.Fields)
				{
					if(spf.Value is IntProperty)
					{
						IntProperty p = spf.Value as IntProperty;
						parameters.Add(new Parameter(new Identifier("int", new DummySourceLocation()), new Identifier(p.Name, new DummySourceLocation()), null));
					}
					else if(spf.Value is DoubleProperty)
					{
						DoubleProperty p = spf.Value as DoubleProperty;
						parameters.Add(new Parameter(new Identifier("double", new DummySourceLocation()), new Identifier(p.Name, new DummySourceLocation()), null));
					}
					else if(spf.Value is DataSourceAndFieldsProperty)
					{
						DataSourceAndFieldsProperty p = spf.Value as DataSourceAndFieldsProperty;
						foreach(FieldProperty fp in p.Fields)
						{
							parameters.Add(new Parameter(new Identifier("vector", new DummySourceLocation()), new Identifier(fp.Name, new DummySourceLocation()), null));
						}
					}
					else if (spf.Value is EnumProperty)
					{
						EnumProperty ep = spf.Value as EnumProperty;
						parameters.Add(new Parameter(new Identifier(ep.DefaultValue.Name, new DummySourceLocation()), new Identifier(ep.Name, new DummySourceLocation()), null));
					}
				}

				try
				{
					AbstractSyntaxTree userClassAst = new AbstractSyntaxTree();
					userClassAst.ClassName = new Identifier("MyStudyClass2", new DummySourceLocation());

					for(i = 0; i < myPlots.Count; ++i)
					{
						// Each expression's reader is tagged with CellPosition(i, 1), the row and
						// Expression column, so a compile error can select that grid cell.
						// Example: an error in the third plot selects CellPosition(2, 1).
						ImprovedStringReader ss = new ImprovedStringReader(myPlots[i].Expression, new CellPosition(i, 1));
						// Each expression becomes a vector-returning function named "Plot." plus
						// the row index, so names cannot clash with user-chosen plot names.
						Expression plotExp = StudyLanguageParser.ParseExpression(ss, new SourceLocationExtractor(ImprovedStringReader.ExtractLocation));
						DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Function func =
							new DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.Function(
								new DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.FunctionAttributes(),
							new Identifier("vector", new DummySourceLocation()), new Identifier("Plot." + i, new DummySourceLocation()), parameters, plotExp);
						userClassAst.Functions.Add(func);
					}

					// Compiles against the user's class and StandardStudyFunctions. The resulting
					// type is not kept; only success or failure matters here.
					StudyLanguageCompiler.CompileToType(userClassAst, tempAD, 
						new DynamicTypeIdentifier[] { testedClass, 
						new DynamicTypeIdentifier(typeof(StandardStudyFunctions)) });
				}
				catch(DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage.StudyLanguageException ex)
				{
					ShowErrorOnOkButton(myPlotsGrid, ex.Message);
					DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition loc 
						= ex.Location as DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite.ImprovedStringReaderPosition;
					if(loc != null)
					{
						if(loc.LocationCookie is CellPosition)
						{
							CellPosition cp = (CellPosition)loc.LocationCookie;
							myPlotsGrid.SelectedCell = cp;
						}
					}

					myRefuseNextClose = true;
					return;
				}
				catch(Exception ex)
				{
					ShowErrorOnOkButton(myPlotsGrid, ex.ToString());
					myRefuseNextClose = true;
					return;
				}

				// The plots go into a new collection object instead of sharing the grid's myPlots
				// instance.
				template.Plots = new PlotDefinitionCollection(myPlots);

				// Fifth, apply other settings
				template.StudyPlacement = myStudyPlacement.SelectedIndex == 0 ? StudyPlacement.Overlay : StudyPlacement.SeparatePane;
				// The data source name must match a declared data_source property. The
				// specification is assigned before that check, but on failure the whole new
				// template is dropped.
				if(myFormatSameAsDataSourceButton.Checked)
				{
					template.FormattingSpecification = new FormattingSpecification(myFormatDataSourceName.Text);
					bool dataSourceFound = false;
					foreach(StudyTemplateField spf in template.Fields)
					{
						if(spf.Value is DataSourceAndFieldsProperty)
						{
							DataSourceAndFieldsProperty p = spf.Value as DataSourceAndFieldsProperty;
							if(p.Name == myFormatDataSourceName.Text)
							{
								dataSourceFound = true;
								break;
							}
						}
					}
					if(!dataSourceFound)
					{
						ShowErrorOnOkButton(myFormatDataSourceName, "Data source with this name does not exitst.");
						myRefuseNextClose = true;
						return;
					}
				}
				else
				{
					template.FormattingSpecification = new FormattingSpecification((int)myNumberOfDecimals.Value);
				}

				// A fresh Guid is made on each OK while the box is checked; Guid.Empty marks it
				// unchecked when the dialog is reopened.
				if(myKeepStudyCodeInMemory.Checked)
				{
					template.Guid = Guid.NewGuid();
				}
				else
				{
					template.Guid = Guid.Empty;
				}

				// Reached only after every check has passed; this is the one place where the
				// edited template changes.
				myTemplate.SetTo(template);
			}
			finally
			{
				// Unloading the domain drops the assemblies compiled during this click, on success
				// and failure alike.
				AppDomain.Unload(tempAD);
				// Off Windows the OK button sets no result (see InitializeComponent): the form closes
				// here once every check has passed, and a failed check has no close to cancel.
				if(myOkButton.DialogResult == DialogResult.None)
				{
					if(!myRefuseNextClose)
						DialogResult = DialogResult.OK;
					myRefuseNextClose = false;
				}
			}
		}

		/// <summary>
		/// Calls the base first so Closing subscribers run. Then, if a check failed, it cancels
		/// this close and clears the flag so a later close, such as through Cancel, goes through.
		/// On Windows the close requested by the OK button's DialogResult reaches here after the
		/// Click handler has set the flag.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs args)
		{
			base.OnClosing (args);

			if(myRefuseNextClose)
			{
				args.Cancel = true;
				myRefuseNextClose = false;
			}
		}
	}
}
