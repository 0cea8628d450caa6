/*
 * Builds a Windows Forms dialog that holds controls for themes, colors, fonts, gridlines, and
 * numeric and format settings. The constructor first runs the designer setup. It then groups the
 * eight chart auto-color pickers and six font pickers into arrays, turns on every font option on
 * each font picker, and fills three combo boxes from their option types' All lists. It also takes
 * the shared ThemeRecordCollection through GetInstance and keeps it in myThemes. Dispose(true)
 * pairs that with a single ReleaseInstance before the base Form does its own cleanup.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

using DalleZo.Avalanche;
using DalleZo.Avalanche.OptionSourceAnalytics;
using UtilityLibrary.Old;

#endregion

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Dialog for editing display themes and analysis properties.
	/// </summary>
	public partial class OSPropertyDialog : System.Windows.Forms.Form
	{
        #region Windows Designer Variables
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// This is a PopupButton, like btnOK. The constructor gives each of the two buttons the
        /// items returned by its own call to GetApplyToMenuItems.
        /// </summary>
        private DalleZo.Avalanche.PopupButton btnApplyTo;
        /// <summary>
        /// The designer does not fill this array. The constructor builds it after
        /// InitializeComponent, in order cpAutoColor1 to cpAutoColor8, so index i holds auto color
        /// i+1. For example, index 0 is cpAutoColor1 and index 7 is cpAutoColor8.
        /// </summary>
        private EnhancedColorPicker[] colorPickers;
        /// <summary>
        /// The constructor fills this with exactly six pickers, from the position grid, simulation
        /// grid, chart and chart title controls. It is used to set the same visibility options on
        /// all of them in one loop.
        /// </summary>
        private FontPickerControl[] fontPickers;
        /// <summary>
        /// This container may be unassigned, so Dispose checks it for null before disposing it.
        /// </summary>
        private System.ComponentModel.Container components;

        private System.Windows.Forms.Control	myActiveContol;
        private System.Windows.Forms.GroupBox groupBoxTheme;
        private System.Windows.Forms.Button btnSetAsDefault;
        private System.Windows.Forms.Button btnThemeDelete;
        private System.Windows.Forms.Button btnThemeSaveAs;
        private System.Windows.Forms.Button btnThemeSave;
        private System.Windows.Forms.ComboBox comboBoxTheme;
        private System.Windows.Forms.DomainUpDown spnThetaMultiplier;
        private System.Windows.Forms.DomainUpDown spnGammaMultiplier;
        private System.Windows.Forms.TextBox txtDividendRate;
        private System.Windows.Forms.CheckBox chkDividendRate;
        private System.Windows.Forms.CheckBox chkInterestRate;
        private System.Windows.Forms.TextBox txtInterestRate;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.Label label88;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.CheckBox chkGreekDisplayFormat;
        private System.Windows.Forms.ComboBox cbGreekDisplayFormat;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.CheckBox chkValueDisplayFormat;
        private System.Windows.Forms.ComboBox cbValueDisplayFormat;
        private System.Windows.Forms.Label label83;
        private System.Windows.Forms.ComboBox cbTotalPriceFormat;
        private System.Windows.Forms.Label label82;
        private System.Windows.Forms.ComboBox cbMyColumnFormat;
        private System.Windows.Forms.Label label81;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.Label label80;
        private System.Windows.Forms.TabPage tabSimulationProperties;

        private System.Windows.Forms.TabPage tabPositionPage;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.NumericUpDown numericUpDownGridLinesWidth;
        private System.Windows.Forms.Label label17;
        private EnhancedColorPicker colorPickerGridLinesColor;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.CheckBox checkBoxVGridLines;
        private System.Windows.Forms.CheckBox checkBoxHGridLines;
        private EnhancedColorPicker colorPickerDirectionLow;
        private System.Windows.Forms.Label label21;
        private EnhancedColorPicker colorPickerDirectionHigh;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox comboBoxDirectionNewHLColumnName;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBoxDirectionPaintColumnName;
        private EnhancedColorPicker colorPickerDirectionDown;
        private System.Windows.Forms.Label label15;
        private EnhancedColorPicker colorPickerDirectionUp;
        private System.Windows.Forms.Label label14;
        private EnhancedColorPicker colorPickerDirectionZero;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox comboBoxDirectionFlashColumnName;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label29;
        private FontPickerControl fontPickerTitleFont;
        private EnhancedColorPicker colorPickerTitleTextColor;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label25;
        private FontPickerControl fontPickerCellFont;
        private EnhancedColorPicker colorPickerCellTextColor;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private EnhancedColorPicker colorPickerBgSelection;
        private EnhancedColorPicker colorPickerBgTitle;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private EnhancedColorPicker colorPickerBg2;
        private EnhancedColorPicker colorPickerBg1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDownAlternateEvery;
        private System.Windows.Forms.RadioButton radioButtonUseForEmptyRows;
        private System.Windows.Forms.RadioButton radioButtonAlternateEvery;
        private System.Windows.Forms.Label lblChartColors;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TabPage tabSimulationGrid;
        private System.Windows.Forms.CheckBox chkGridAlternateEvery;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.NumericUpDown spnGridGridlinesWidth;
        private System.Windows.Forms.Label label43;
        private EnhancedColorPicker cpGridGridlines;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.CheckBox chkGridShowVGridlines;
        private System.Windows.Forms.CheckBox chkGridShowHGridlines;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label38;
        private FontPickerControl fpGridFont;
        private EnhancedColorPicker cpGridForeground;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label label40;
        private EnhancedColorPicker cpGridBackground2;
        private EnhancedColorPicker cpGridBackground1;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.NumericUpDown spnGridAlternateRows;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label62;
        private DalleZo.Avalanche.PopupButton btnOK;
        private TabPage tabSimulationChart;
        private ComboBox cbTitleLayout;
        private Label label78;
        private EnhancedColorPicker cpTitleBackground;
        private Label label76;
        private EnhancedColorPicker cpTitleForeground;
        private Label label77;
        private FontPickerControl fpChartTitleFont;
        private Label label73;
        private Label label74;
        private Label label75;
        private EnhancedColorPicker cpMarker;
        private Label label69;
        private EnhancedColorPicker cpAutoColor8;
        private EnhancedColorPicker cpAutoColor7;
        private EnhancedColorPicker cpAutoColor6;
        private EnhancedColorPicker cpAutoColor5;
        private EnhancedColorPicker cpAutoColor4;
        private EnhancedColorPicker cpAutoColor3;
        private EnhancedColorPicker cpAutoColor2;
        private EnhancedColorPicker cpAutoColor1;
        private Label label67;
        private Label label68;
        private EnhancedColorPicker cpCrosshairsColor;
        private Label label66;
        private Label label65;
        private FontPickerControl fontPickerDataViewFont;
        private Label label63;
        private Label label64;
        private FontPickerControl fontPickerFont;
        private Label label61;
        private Label label59;
        private Label label60;
        private Label label56;
        private ComboBox cbGridLines;
        private EnhancedColorPicker cpGrid;
        private Label label57;
        private Label label58;
        private UtilityLibrary.DashStyleCombo cbGridStyle;
        private Label label53;
        private Label label54;
        private Label label47;
        private EnhancedColorPicker cpBackground;
        private Label label48;
        private EnhancedColorPicker cpForeground;
        private Label label49;
        private EnhancedColorPicker cpAlternateBackground;
        private Label label50;
        private EnhancedColorPicker cpSelectedPanel;
        private Label lblSelectedPanel;
        private Label label51;
        private EnhancedColorPicker cpComponentDivider;
        private Label label52;
        private EnhancedColorPicker cpSelectedObject;
        private CheckBox chkDrawSelectionRectangles;
        private Label label45;
        private Label label46;
        private Label label55;
        private TabControl tabControl;
        private Label label70;
        private EnhancedColorPicker colorPickerEditableCell;
        private CheckBox checkBoxUseEditableCellColor;
        private CheckBox chkZeroLine;
        private Label label71;
        private ComboBox cbTheoreticalPriceMode;
        private Label label89;
        private CheckBox chkHistVolCentered;
        private DomainUpDown spnHistVolPeriod;
        private Label label72;
        private CheckBox chkHistVolIncludeIncomplete;
        #endregion

        #region private vars - my
        /// <summary>
        /// These fields start as null or false when the form is created. Of them, the constructor
        /// assigns only myThemes, and Dispose clears only myThemes.
        /// </summary>
        private Form myActiveControlsParent = null;
        private ThemeRecord myBaseTheme = null;
        private ThemeRecord myPrivateTheme = null;
        private ThemeRecordCollection myThemes = null;
        private bool myIsDirty = false;
        private bool myCatchDialogChanges = false;
        #endregion

        /// <summary>
        /// The order matters here. InitializeComponent must run before anything else because every
        /// later line reads controls it creates. Reading them earlier would find null fields and
        /// throw.
        /// </summary>
        public OSPropertyDialog()
		{
            //
            // Required for Windows Forms Designer support
            //
            InitializeComponent();

            // The picker order sets the index-to-color mapping. Reordering this list changes which
            // auto color each index refers to.
            this.colorPickers = new EnhancedColorPicker[] { cpAutoColor1, cpAutoColor2, cpAutoColor3, cpAutoColor4, cpAutoColor5, cpAutoColor6, cpAutoColor7, cpAutoColor8 };
            // The six pickers are grouped so the loop below can set the same options on each one,
            // whichever tab page it sits on.
            this.fontPickers = new FontPickerControl[] { fontPickerCellFont, fontPickerTitleFont,
														 fontPickerFont, fontPickerDataViewFont,
                                                         fpGridFont, fpChartTitleFont };

            // This loop runs after InitializeComponent, so it overrides any visibility the
            // designer set. The effect is that all six pickers show size, bold, italic and face
            // name, with no picker hiding any of them.
            for (int i = 0; i < fontPickers.Length; i++)
            {
                fontPickers[i].FontSizeVisible = true;
                fontPickers[i].BoldVisible = true;
                fontPickers[i].ItalicVisible = true;
                fontPickers[i].FaceNameVisible = true;
            }

            // Clearing first drops any items InitializeComponent placed in the list, so the
            // entries come from the OSMYColumnFormat.All array alone and appear in its order.
            cbMyColumnFormat.Items.Clear();
            cbMyColumnFormat.Items.AddRange(OSMYColumnFormat.All);

            // This uses the same clear-then-fill step, so the total price list matches
            // OSTotalPriceFormat.All exactly, with no duplicate entries.
            cbTotalPriceFormat.Items.Clear();
            cbTotalPriceFormat.Items.AddRange(OSTotalPriceFormat.All);

            // The theoretical price mode choices likewise come only from
            // OSTheoreticalPriceMode.All, in that array's order.
            cbTheoreticalPriceMode.Items.Clear();
            cbTheoreticalPriceMode.Items.AddRange(OSTheoreticalPriceMode.All);

            // The form holds the shared collection in myThemes from here until Dispose(true). That
            // is the one place it calls ReleaseInstance to balance this GetInstance.
            myThemes = ThemeRecordCollection.GetInstance();
            
            // GetApplyToMenuItems is called once for btnOK and again on the next line for
            // btnApplyTo. The two buttons are not handed a single shared result from one call.
            btnOK.PopupItems = this.GetApplyToMenuItems();
            btnApplyTo.PopupItems = this.GetApplyToMenuItems();
		}

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// A call with disposing true comes from an explicit Dispose. With disposing false,
			// none of the blocks below run, and only base.Dispose executes.
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}
            if (disposing)
            {
                // This null check keeps Dispose from throwing a NullReferenceException when no
                // components container was assigned.
                if (components != null)
                {
                    components.Dispose();
                }
            }
			// The shared theme collection is released once, on an explicit dispose only, to match
			// the GetInstance in the constructor; it must come before base.Dispose
			// so the release happens even if the base call throws.
			if (disposing && myThemes != null)
			{
				// Worked case: on the first Dispose(true), myThemes is non-null, so
				// ReleaseInstance runs once. A second Dispose(true) then finds myThemes null and
				// skips the release, so each GetInstance is balanced by exactly one
				// ReleaseInstance.
				ThemeRecordCollection.ReleaseInstance();
				// Clearing the field is what makes the check above fail on a later call. Without
				// this line, a repeated Dispose would release the shared instance more than once.
				myThemes = null;
			}
			// This runs last on every path, whether disposing is true or false, so Form always
			// gets its own cleanup after this class's resources are handled.
			base.Dispose(disposing);
		}

		#endregion

    }
}
