/*
 * A Windows Forms user control that loads an ExtDataSymbol into its fields and builds a new one
 * back from them. The ExtDataSymbol setter fills the name, the link editor, the parsing options
 * and the display fields, and its getter reads them back; both preview buttons read the symbol
 * through that getter. The aggregation choice decides the column list and whether the time zone
 * offset is editable, through the AggregationType setter and the combo's SelectedIndexChanged
 * handler. The constructor fills the combos after the designer has created them. ValidateInput
 * checks the typed name against a repository and then hands over to the link editor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
  /// <summary>
  ///  Allows editing of an ExtendedData symbol
  /// </summary>
  public class ExtDataSymbolEditor : UserControl
  {
    /// <summary>
    /// Symbol name is upper-cased as typed; lblXD shows a fixed prefix beside it that is not part
    /// of the stored name.
    /// </summary>
    private TextBox tbSymbolName;
    private Label lblName;
    private Label lblDateFormat;
    private ComboBox cbDateFormat;
    private ComboBox cbPriceFormat;
    private Label lblPriceFormat;
    private Label lblLink;
    private Label lblColumns;
    private TextBox tbColumns;
    private Button btnChooseColumns;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Owns the link: its Changed event drives the name suggestion, and its ValidateInput is the
    /// last step of this control's validation.
    /// </summary>
    private ExtDataLinkEditor edLink;
    private Label lblCategory;
    private DalleZo.Windows.Forms.Utility.AutoCompleteTextBox tbCategory;
    private Label lblDescription;
    private TextBox tbDescription;
    private Label lblInterval;
    private NumericUpDown nudInterval;
    private ComboBox cbDisplayFormat;
    private Label label1;
    /// <summary>
    /// Name captured by the ExtDataSymbol setter, and null until a symbol is loaded. While it is
    /// null, every non-empty name is checked against the repository.
    /// </summary>
    private string myPrvSymbolName;
    private Label lblXD;
    private CheckBox chkShowGaps;
    private ComboBox cbAggregation;
    private Label label2;
    private NumericUpDown nudTZO;
    private Label label3;
    /// <summary>
    /// Gates nudInterval, which is editable only while this box is checked. The ExtDataSymbol
    /// getter still reads the interval whether the box is checked or not.
    /// </summary>
    private CheckBox cbRefresh;
    private Button btnPreviewData;
    private Button btnPreviewLink;

    public ExtDataSymbolEditor()
    {
      // The designer must run first: the init methods below fill and select items in controls it
      // creates.
      InitializeComponent();
      initDateFormatCombo();
      initPriceFormatCombo();
      initPriceDisplayCombo();
      initAggregationTypeCombo();
      // Runs after the aggregation combo is filled, so it replaces any column list that the
      // aggregation handler may have written while that combo was being set.
      initColumnNames();
      InitRefreshInterval();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Setting SelectedIndex raises SelectedIndexChanged when the index changes. For cbAggregation
    /// this means the column and enablement adjustments already run here, before
    /// initAggregationTypeCombo picks its own default.
    /// </summary>
    private void initCombo(ComboBox cb, string[] values)
    {
      cb.BeginUpdate();
      cb.Items.Clear();
      cb.Items.AddRange(values);
      // Selects the first entry as the default; throws if values is empty. Clearing first discards
      // items the designer added.
      cb.SelectedIndex = 0;
      cb.EndUpdate();
    }

    private void initDateFormatCombo()
    {
      initCombo(cbDateFormat, DateParser.AllDescriptions);
    }

    private void initPriceFormatCombo()
    {
      initCombo(cbPriceFormat, SimplifiedPriceParser.AllParseNames);
    }

    private void initPriceDisplayCombo()
    {
      initCombo(cbDisplayFormat, SimplifiedPriceParser.AllDisplayNames);
    }

    private void initAggregationTypeCombo()
    {
      initCombo(cbAggregation, ExtDataAggregationType.AllNames);
      // Overrides the first-item default that initCombo selected.
      cbAggregation.SelectedItem = ExtDataAggregationType.DefaultName;
    }

    private void initColumnNames()
    {
      // Starts with the full column list, stored as one ';'-joined string in tbColumns.
      ColumnNames = ExtDataColumn.AllDWM.GetNames();
    }

    private void InitRefreshInterval()
    {
      // CheckedChanged fires only on a change, so the initial unchecked state has to be applied
      // here.
      nudInterval.Enabled = cbRefresh.Checked;
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.tbSymbolName = new System.Windows.Forms.TextBox();
      this.lblName = new System.Windows.Forms.Label();
      this.lblDateFormat = new System.Windows.Forms.Label();
      this.cbDateFormat = new System.Windows.Forms.ComboBox();
      this.cbPriceFormat = new System.Windows.Forms.ComboBox();
      this.lblPriceFormat = new System.Windows.Forms.Label();
      this.lblLink = new System.Windows.Forms.Label();
      this.lblColumns = new System.Windows.Forms.Label();
      this.tbColumns = new System.Windows.Forms.TextBox();
      this.btnChooseColumns = new System.Windows.Forms.Button();
      this.edLink = new ExtDataLinkEditor();
      this.lblCategory = new System.Windows.Forms.Label();
      this.tbCategory = new DalleZo.Windows.Forms.Utility.AutoCompleteTextBox();
      this.lblDescription = new System.Windows.Forms.Label();
      this.tbDescription = new System.Windows.Forms.TextBox();
      this.lblInterval = new System.Windows.Forms.Label();
      this.nudInterval = new System.Windows.Forms.NumericUpDown();
      this.cbDisplayFormat = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.lblXD = new System.Windows.Forms.Label();
      this.chkShowGaps = new System.Windows.Forms.CheckBox();
      this.cbAggregation = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.nudTZO = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.cbRefresh = new System.Windows.Forms.CheckBox();
      this.btnPreviewData = new System.Windows.Forms.Button();
      this.btnPreviewLink = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.nudInterval)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudTZO)).BeginInit();
      this.SuspendLayout();
      // 
      // tbSymbolName
      // 
      this.tbSymbolName.CharacterCasing = CharacterCasing.Upper;
      this.tbSymbolName.Location = new Point(176, 32);
      this.tbSymbolName.Name = "tbSymbolName";
      this.tbSymbolName.Size = new Size(176, 20);
      this.tbSymbolName.TabIndex = 1;
      // 
      // lblName
      // 
      this.lblName.Location = new Point(8, 32);
      this.lblName.Name = "lblName";
      this.lblName.Size = new Size(128, 20);
      this.lblName.TabIndex = 1;
      this.lblName.Text = "Symbol Name:";
      this.lblName.TextAlign = ContentAlignment.MiddleRight;
      // 
      // lblDateFormat
      // 
      this.lblDateFormat.Location = new Point(8, 56);
      this.lblDateFormat.Name = "lblDateFormat";
      this.lblDateFormat.Size = new Size(128, 20);
      this.lblDateFormat.TabIndex = 2;
      this.lblDateFormat.Text = "Date Format:";
      this.lblDateFormat.TextAlign = ContentAlignment.MiddleRight;
      // 
      // cbDateFormat
      // 
      this.cbDateFormat.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbDateFormat.Location = new Point(144, 56);
      this.cbDateFormat.MaxDropDownItems = 20;
      this.cbDateFormat.Name = "cbDateFormat";
      this.cbDateFormat.Size = new Size(208, 21);
      this.cbDateFormat.TabIndex = 3;
      // 
      // cbPriceFormat
      // 
      this.cbPriceFormat.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbPriceFormat.Location = new Point(144, 80);
      this.cbPriceFormat.MaxDropDownItems = 20;
      this.cbPriceFormat.Name = "cbPriceFormat";
      this.cbPriceFormat.Size = new Size(208, 21);
      this.cbPriceFormat.TabIndex = 4;
      // 
      // lblPriceFormat
      // 
      this.lblPriceFormat.Location = new Point(8, 80);
      this.lblPriceFormat.Name = "lblPriceFormat";
      this.lblPriceFormat.Size = new Size(128, 20);
      this.lblPriceFormat.TabIndex = 4;
      this.lblPriceFormat.Text = "Price Input Format:";
      this.lblPriceFormat.TextAlign = ContentAlignment.MiddleRight;
      // 
      // lblLink
      // 
      this.lblLink.Location = new Point(8, 8);
      this.lblLink.Name = "lblLink";
      this.lblLink.Size = new Size(128, 20);
      this.lblLink.TabIndex = 7;
      this.lblLink.Text = "Link:";
      this.lblLink.TextAlign = ContentAlignment.MiddleRight;
      // 
      // lblColumns
      // 
      this.lblColumns.Location = new Point(8, 152);
      this.lblColumns.Name = "lblColumns";
      this.lblColumns.Size = new Size(128, 20);
      this.lblColumns.TabIndex = 9;
      this.lblColumns.Text = "Columns:";
      this.lblColumns.TextAlign = ContentAlignment.MiddleRight;
      // 
      // tbColumns
      // 
      this.tbColumns.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
      this.tbColumns.Location = new Point(144, 152);
      this.tbColumns.Name = "tbColumns";
      this.tbColumns.ReadOnly = true;
      this.tbColumns.Size = new Size(388, 20);
      this.tbColumns.TabIndex = 10;
      // 
      // btnChooseColumns
      // 
      this.btnChooseColumns.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
      this.btnChooseColumns.Location = new Point(532, 152);
      this.btnChooseColumns.Name = "btnChooseColumns";
      this.btnChooseColumns.Size = new Size(24, 20);
      this.btnChooseColumns.TabIndex = 11;
      this.btnChooseColumns.Text = "...";
      this.btnChooseColumns.Click += new EventHandler(this.btnChooseColumns_Click);
      // 
      // lblCategory
      // 
      this.lblCategory.Location = new Point(8, 176);
      this.lblCategory.Name = "lblCategory";
      this.lblCategory.Size = new Size(128, 20);
      this.lblCategory.TabIndex = 12;
      this.lblCategory.Text = "Category:";
      this.lblCategory.TextAlign = ContentAlignment.MiddleRight;
      // 
      // tbCategory
      // 
      this.tbCategory.AutoCompleteList = null;
      this.tbCategory.Location = new Point(144, 176);
      this.tbCategory.Name = "tbCategory";
      this.tbCategory.Size = new Size(208, 20);
      this.tbCategory.TabIndex = 12;
      this.tbCategory.Enter += new EventHandler(this.tbCategory_Enter);
      // 
      // lblDescription
      // 
      this.lblDescription.Location = new Point(8, 200);
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new Size(128, 20);
      this.lblDescription.TabIndex = 14;
      this.lblDescription.Text = "Description:";
      this.lblDescription.TextAlign = ContentAlignment.MiddleRight;
      // 
      // tbDescription
      // 
      this.tbDescription.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
      this.tbDescription.Location = new Point(144, 200);
      this.tbDescription.Name = "tbDescription";
      this.tbDescription.Size = new Size(412, 20);
      this.tbDescription.TabIndex = 13;
      // 
      // lblInterval
      // 
      this.lblInterval.Location = new Point(8, 224);
      this.lblInterval.Name = "lblInterval";
      this.lblInterval.Size = new Size(128, 20);
      this.lblInterval.TabIndex = 15;
      this.lblInterval.Text = "Refresh Interval (mins):";
      this.lblInterval.TextAlign = ContentAlignment.MiddleRight;
      // 
      // nudInterval
      // 
      this.nudInterval.Location = new Point(144, 224);
      this.nudInterval.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
      this.nudInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.nudInterval.Name = "nudInterval";
      this.nudInterval.Size = new Size(64, 20);
      this.nudInterval.TabIndex = 14;
      this.nudInterval.TextAlign = HorizontalAlignment.Right;
      this.nudInterval.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      // 
      // cbDisplayFormat
      // 
      this.cbDisplayFormat.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbDisplayFormat.Location = new Point(144, 104);
      this.cbDisplayFormat.MaxDropDownItems = 20;
      this.cbDisplayFormat.Name = "cbDisplayFormat";
      this.cbDisplayFormat.Size = new Size(208, 21);
      this.cbDisplayFormat.TabIndex = 5;
      // 
      // label1
      // 
      this.label1.Location = new Point(8, 104);
      this.label1.Name = "label1";
      this.label1.Size = new Size(128, 20);
      this.label1.TabIndex = 17;
      this.label1.Text = "Price Display Format:";
      this.label1.TextAlign = ContentAlignment.MiddleRight;
      // 
      // lblXD
      // 
      this.lblXD.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.lblXD.Location = new Point(136, 32);
      this.lblXD.Name = "lblXD";
      this.lblXD.Size = new Size(40, 20);
      this.lblXD.TabIndex = 18;
      this.lblXD.Text = "XD@";
      this.lblXD.TextAlign = ContentAlignment.MiddleRight;
      // 
      // chkShowGaps
      // 
      this.chkShowGaps.Location = new Point(363, 224);
      this.chkShowGaps.Name = "chkShowGaps";
      this.chkShowGaps.Size = new Size(104, 24);
      this.chkShowGaps.TabIndex = 15;
      this.chkShowGaps.Text = "Show Gaps";
      // 
      // cbAggregation
      // 
      this.cbAggregation.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cbAggregation.Items.AddRange(new object[] {
            "Tick",
            "Intraday",
            "Daily or Greater"});
      this.cbAggregation.Location = new Point(144, 128);
      this.cbAggregation.MaxDropDownItems = 20;
      this.cbAggregation.Name = "cbAggregation";
      this.cbAggregation.Size = new Size(208, 21);
      this.cbAggregation.TabIndex = 6;
      this.cbAggregation.SelectedIndexChanged += new EventHandler(this.cbAggregation_SelectedIndexChanged);
      // 
      // label2
      // 
      this.label2.Location = new Point(8, 128);
      this.label2.Name = "label2";
      this.label2.Size = new Size(128, 20);
      this.label2.TabIndex = 21;
      this.label2.Text = "Aggregation:";
      this.label2.TextAlign = ContentAlignment.MiddleRight;
      // 
      // nudTZO
      // 
      this.nudTZO.Location = new Point(480, 128);
      this.nudTZO.Maximum = new decimal(new int[] {
            12,
            0,
            0,
            0});
      this.nudTZO.Minimum = new decimal(new int[] {
            12,
            0,
            0,
            -2147483648});
      this.nudTZO.Name = "nudTZO";
      this.nudTZO.Size = new Size(56, 20);
      this.nudTZO.TabIndex = 9;
      this.nudTZO.TextAlign = HorizontalAlignment.Right;
      // 
      // label3
      // 
      this.label3.Location = new Point(360, 128);
      this.label3.Name = "label3";
      this.label3.Size = new Size(128, 20);
      this.label3.TabIndex = 28;
      this.label3.Text = "Time Zone Offset (hrs):";
      this.label3.TextAlign = ContentAlignment.MiddleLeft;
      // 
      // cbRefresh
      // 
      this.cbRefresh.AutoSize = true;
      this.cbRefresh.Location = new Point(214, 226);
      this.cbRefresh.Name = "cbRefresh";
      this.cbRefresh.Size = new Size(63, 17);
      this.cbRefresh.TabIndex = 29;
      this.cbRefresh.Text = "Refresh";
      this.cbRefresh.UseVisualStyleBackColor = true;
      this.cbRefresh.CheckedChanged += new EventHandler(this.cbRefresh_CheckedChanged);
      // 
      // btnPreviewData
      // 
      this.btnPreviewData.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
      this.btnPreviewData.Location = new Point(465, 287);
      this.btnPreviewData.Name = "btnPreviewData";
      this.btnPreviewData.Size = new Size(88, 23);
      this.btnPreviewData.TabIndex = 31;
      this.btnPreviewData.Text = "Preview Data";
      this.btnPreviewData.Click += new EventHandler(this.btnPreviewData_Click);
      // 
      // btnPreviewLink
      // 
      this.btnPreviewLink.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
      this.btnPreviewLink.Location = new Point(465, 263);
      this.btnPreviewLink.Name = "btnPreviewLink";
      this.btnPreviewLink.Size = new Size(88, 23);
      this.btnPreviewLink.TabIndex = 30;
      this.btnPreviewLink.Text = "Preview Link";
      this.btnPreviewLink.Click += new EventHandler(this.btnPreviewLink_Click);
      // 
      // edLink
      // 
      this.edLink.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
      this.edLink.ExtDataLink = new ExtDataLink();
      this.edLink.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.edLink.Location = new Point(144, 8);
      this.edLink.Name = "edLink";
      this.edLink.Size = new Size(412, 24);
      this.edLink.TabIndex = 0;
      this.edLink.Changed += new EventHandler(this.edLink_Changed);
      // 
      // ExtDataSymbolEditor
      // 
      this.Controls.Add(this.btnPreviewData);
      this.Controls.Add(this.btnPreviewLink);
      this.Controls.Add(this.cbRefresh);
      this.Controls.Add(this.nudTZO);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.cbAggregation);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.chkShowGaps);
      this.Controls.Add(this.lblXD);
      this.Controls.Add(this.cbDisplayFormat);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.nudInterval);
      this.Controls.Add(this.lblInterval);
      this.Controls.Add(this.lblDescription);
      this.Controls.Add(this.tbDescription);
      this.Controls.Add(this.lblCategory);
      this.Controls.Add(this.tbCategory);
      this.Controls.Add(this.btnChooseColumns);
      this.Controls.Add(this.lblColumns);
      this.Controls.Add(this.tbColumns);
      this.Controls.Add(this.lblLink);
      this.Controls.Add(this.edLink);
      this.Controls.Add(this.cbPriceFormat);
      this.Controls.Add(this.lblPriceFormat);
      this.Controls.Add(this.cbDateFormat);
      this.Controls.Add(this.lblDateFormat);
      this.Controls.Add(this.lblName);
      this.Controls.Add(this.tbSymbolName);
      this.Name = "ExtDataSymbolEditor";
      this.Size = new Size(556, 313);
      ((System.ComponentModel.ISupportInitialize)(this.nudInterval)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudTZO)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private void btnChooseColumns_Click(object sender, System.EventArgs e)
    {
      try
      {
        // The current columns are the chooser's preselection; the allowed set comes from the
        // selected aggregation, or the default when no name matches.
        ExtDataColumnSet defaultSet = new ExtDataColumnSet(ColumnNames);
        ExtDataAggregationType aggregation = ExtDataAggregationType.Find(AggregationType, ExtDataAggregationType.Default);
        ExtDataColumnSet result = ExtDataColumnChooser.Execute(this.ParentForm, aggregation.ColumnSet, defaultSet);
        // A null result leaves the columns unchanged.
        if (result != null)
        {
          ColumnNames = result.GetNames();
        }
      }
      catch (Exception error)
      {
        // Any failure while building the sets or running the chooser is reported here. The columns
        // stay as they were, because ColumnNames is assigned only after GetNames succeeds.
        MessageBox.Show(this.ParentForm, error.Message, "Error in column selection", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private string[] ColumnNames
    {
      get
      {
        // Empty text yields one empty name, not an empty array.
        return tbColumns.Text.Split(';');
      }
      set
      {
        // Join and Split round-trip only names that contain no ';'. For example, {"Date","Close"}
        // is stored as "Date;Close" and read back as two names.
        tbColumns.Text = string.Join(";", value);
      }
    }

    private string AggregationType
    {
      get
      {
        // Null when nothing is selected. Callers pass Default as the fallback to Find.
        return (string)cbAggregation.SelectedItem;
      }
      set
      {
        // The != on strings compares text, so a different string instance with the same text
        // counts as unchanged.
        string prvValue = (string)cbAggregation.SelectedItem;
        // Setting SelectedItem also raises SelectedIndexChanged, which runs the same two
        // adjustments. Both are repeatable, so running them twice is harmless.
        if (value != prvValue)
        {
          cbAggregation.SelectedItem = value;
          adjustColumnNamesToAggregationType();
          adjustEnablementsToAggregationType();
        }
      }
    }

    private int TimeZoneOffsetHrs
    {
      get
      {
        // Designer limits are -12 to 12; the cast truncates any fraction.
        return (int)nudTZO.Value;
      }
      set
      {
        // Values outside -12 to 12 throw ArgumentOutOfRangeException.
        nudTZO.Value = value;
      }
    }

    private void adjustColumnNamesToAggregationType()
    {
      ExtDataAggregationType aggregation = ExtDataAggregationType.Find(AggregationType, ExtDataAggregationType.Default);
      // Columns are kept if all of them are allowed, otherwise replaced by the aggregation's full
      // set. For example, a daily column list is replaced when switching to Tick unless Tick
      // allows every name.
      if (!aggregation.ColumnSet.ContainsAll(ColumnNames))
      {
        ColumnNames = aggregation.ColumnSet.GetNames();
      }
    }

    private void adjustEnablementsToAggregationType()
    {
      ExtDataAggregationType aggregation = ExtDataAggregationType.Find(AggregationType, ExtDataAggregationType.Default);
      // The offset is editable only for tick and intraday data; daily or greater ignores time of
      // day.
      nudTZO.Enabled = aggregation.IsTick || aggregation.IsIntraday;
    }

    private ExtDataParsingOptions ParsingOptions
    {
      get
      {
        // A new options object is built on each get, so changing it does not update the controls.
        // It has to be assigned back through the setter.
        ExtDataParsingOptions options = new ExtDataParsingOptions();
        options.DateFormat = (string)cbDateFormat.SelectedItem;
        options.PriceFormat = (string)cbPriceFormat.SelectedItem;
        options.AggregationType = AggregationType;
        options.ColumnNames = ColumnNames;
        options.TimeZoneOffsetHrs = TimeZoneOffsetHrs;
        return options;
      }
      set
      {
        cbDateFormat.SelectedItem = value.DateFormat;
        // A name not in the list, such as the default "Dec 2" (parsed as Formatted Dec), keeps the
        // current item as on Windows; Mono would clear the selection.
        if (cbPriceFormat.Items.Contains(value.PriceFormat))
          cbPriceFormat.SelectedItem = value.PriceFormat;
        // Columns are set before the aggregation so that an aggregation change checks the loaded
        // columns, not the previous ones. If the aggregation is unchanged, no check runs.
        ColumnNames = value.ColumnNames;
        AggregationType = value.AggregationType;
        // Set last, so a value outside -12 to 12 throws only after the earlier fields have already
        // been changed.
        TimeZoneOffsetHrs = value.TimeZoneOffsetHrs;
      }
    }

    public ExtDataSymbol ExtDataSymbol
    {
      get
      {
        // Builds a new symbol from the current field values on every get.
        ExtDataSymbol result = new ExtDataSymbol();
        result.Name = tbSymbolName.Text;
        result.Link = edLink.ExtDataLink;
        result.Options = ParsingOptions;
        result.DisplayFormat = (string)cbDisplayFormat.SelectedItem;
        result.Category = tbCategory.Text;
        result.Description = tbDescription.Text;
        result.RefreshIntervalInMinutes = (int)nudInterval.Value;
        result.ShowGaps = chkShowGaps.Checked;
        result.IsRefresh = cbRefresh.Checked;
        return result;
      }
      set
      {
        // The name is set before the link. If the link editor raises Changed during the load, a
        // non-empty loaded name is therefore not replaced by the suggestion.
        tbSymbolName.Text = value.Name;
        edLink.ExtDataLink = value.Link;
        ParsingOptions = value.Options;
        cbDisplayFormat.SelectedItem = value.DisplayFormat;
        tbCategory.Text = value.Category;
        tbDescription.Text = value.Description;
        // Must lie between 1 and 9999, or the control throws.
        nudInterval.Value = value.RefreshIntervalInMinutes;
        chkShowGaps.Checked = value.ShowGaps;
        // Raises CheckedChanged only when the value differs, and that handler enables or disables
        // the interval to match.
        cbRefresh.Checked = value.IsRefresh;
        // Remembers the loaded name so that ValidateInput accepts keeping it.
        myPrvSymbolName = tbSymbolName.Text;
      }
    }

    /// <summary>
    /// The checks run in order and stop at the first failure: empty name, invalid name, name
    /// already taken, then the link. Each name failure shows a hint on tbSymbolName before
    /// returning false; a link failure returns false with no hint here. symbolRepository is used
    /// only when the name differs from the loaded one.
    /// </summary>
    public bool ValidateInput(ExtDataSymbolRepository symbolRepository)
    {
      // check symbol name
      string name = tbSymbolName.Text;
      if (name.Length == 0)
      {
        DalleZo.Avalanche.ExpressionFunctions.InputValidator.ShowHint("-", 0, "Symbol Name not defined", true, tbSymbolName);
        return false;
      }
      if (!ExtDataSymbolValidityChecker.Instance.IsValidSymbol(name))
      {
        DalleZo.Avalanche.ExpressionFunctions.InputValidator.ShowHint(name, 0, "Symbol Name not valid", true, tbSymbolName);
        return false;
      }
      // The duplicate check is skipped when the name is the one loaded, so editing a symbol does
      // not clash with itself.
      if (name != myPrvSymbolName && symbolRepository.Contains(name))
      {
        DalleZo.Avalanche.ExpressionFunctions.InputValidator.ShowHint(name, 0, "Symbol Name already used", true, tbSymbolName);
        return false;
      }
      // check link
      if (!edLink.ValidateInput())
      {
        return false;
      }

      return true;
    }

    private void tbCategory_Enter(object sender, EventArgs e)
    {
      // Reloaded on every entry so that categories added elsewhere appear.
      tbCategory.AutoCompleteList = DalleZo.Utility.SymbolCategoryRegistry.Instance.GetCategories();
    }

    private void edLink_Changed(object sender, EventArgs e)
    {
      // Suggests a name only while the field is empty, so a typed name is never overwritten.
      if (tbSymbolName.Text.Length == 0)
      {
        tbSymbolName.Text = edLink.SuggestedSymbolName;
      }
    }

    /// <summary>
    /// Also fires inside the constructor's combo setup, when tbColumns may still be empty, and
    /// whenever the AggregationType setter changes the selection.
    /// </summary>
    private void cbAggregation_SelectedIndexChanged(object sender, EventArgs e)
    {
      adjustColumnNamesToAggregationType();
      adjustEnablementsToAggregationType();
    }

    /// <summary>
    /// Keeps the interval's enabled state in step with the checkbox. InitRefreshInterval applies
    /// the same rule once at construction.
    /// </summary>
    private void cbRefresh_CheckedChanged(object sender, EventArgs e)
    {
      nudInterval.Enabled = cbRefresh.Checked;
    }

    private void btnPreviewLink_Click(object sender, EventArgs e)
    {
      try
      {
        // Builds the whole symbol only to take its link, so the preview reflects the link editor's
        // current state.
        ExtDataPreview.Preview(this, this.ExtDataSymbol.Link);
      }
      catch (Exception error)
      {
        MessageBox.Show(this, error.Message, "Error in link preview", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void btnPreviewData_Click(object sender, EventArgs e)
    {
      try
      {
        // Parses the unsaved field values, so the preview shows what saving would produce.
        ExtDataSymbol symbol = this.ExtDataSymbol;
        ExtDataRecordCollection recordCollection = ExtDataParser.Parse(symbol);
        ExtDataPreview.Preview(this, recordCollection);
      }
      catch (Exception error)
      {
        // Failures in both parsing and previewing are reported here. The control's fields are left
        // unchanged, because the getter only reads them.
        MessageBox.Show(this, error.Message, "Error in link preview", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
