/*
 * Hosts a form for editing, saving and running data export configurations. On load it checks the
 * export enablement and reads a configuration, chosen by the command-line arguments, through a
 * ConfigurationManager. WriteToGUI copies that record into the controls, and ReadFromGUI turns the
 * controls back into a record for saving or exporting. Every control change goes through
 * OnAnythingChanged, which marks the selected configuration as modified and refreshes control
 * states; the myCatchChanges flag stops programmatic loads from counting as edits. Export runs
 * through a DataExportProcessor whose Info, BusyChanged and ConnectionStatusChanged events drive
 * the status list and the busy state. With a "/g" argument, the export starts once the feed is
 * connected and the form closes when the export finishes.
 */
#region Using Directives
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using DalleZo.Avalanche;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Windows.Forms;
using DalleZo.Utility;
using AvalancheResources;
#endregion Using Directives


namespace DataExport
{
	/// <summary>
	/// Built with a kit and the command-line arguments; the kit goes to each processor instance and
	/// the arguments select the startup configuration and the automatic and legacy modes.
	/// </summary>
	public class DataExportForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miFileExit;
		private System.Windows.Forms.MenuItem miConfiguration;
		private System.Windows.Forms.MenuItem miConfigurationLoad;
		private System.Windows.Forms.MenuItem miConfigurationSave;
		private System.Windows.Forms.MenuItem miConfigurationSaveAs;
		private System.Windows.Forms.MenuItem miConfigurationSetAsDefault;
		private System.Windows.Forms.MenuItem miFileExport;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miHelp;
		private System.Windows.Forms.ComboBox cbTimePeriod;
		private System.Windows.Forms.Label lblTimePeriod;
		private System.Windows.Forms.NumericUpDown nudMinutesPerBar;
		private System.Windows.Forms.Label lblMinutesPerBar;
		private System.Windows.Forms.Label lblRange;
		private System.Windows.Forms.ComboBox cbRange;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.NumericUpDown nudNumberOfRecords;
		private System.Windows.Forms.NumericUpDown nudNumberOfDays;
		private System.Windows.Forms.DateTimePicker dtpFromDate;
		private System.Windows.Forms.DateTimePicker dtpToDate;
		private System.Windows.Forms.Label lblFromDate;
		private System.Windows.Forms.Label lblToDate;
		private System.Windows.Forms.Label lblAspects;
		private System.Windows.Forms.ComboBox cbFormat;
		private System.Windows.Forms.Label lblFormat;
		private System.Windows.Forms.CheckBox chkLastRecordFirst;
		private System.Windows.Forms.TextBox tbAspects;
		private System.Windows.Forms.Label lblOutputPath;
		/// <summary>
		/// A recent-items combo; code that sets its Text calls UpdateLruItems afterwards, as
		/// WriteToGUI and btnOutputPath_Click do.
		/// </summary>
		private LruListComboBox cbOutputPath;
		private System.Windows.Forms.Button btnAspects;
		private System.Windows.Forms.Button btnOutputPath;
		private System.Windows.Forms.ListBox lbStatus;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Label lblSymbols;
		private LruListComboBox cbSymbols;
		private System.Windows.Forms.Label lblConfiguration;
		private System.Windows.Forms.ComboBox cbConfiguration;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnSetAsDefault;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnSaveAs;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.MenuItem miConfigurationDelete;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnAddSymbols;
		private System.Windows.Forms.ComboBox cbDateFormat;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbPriceFormat;
		private System.Windows.Forms.CheckBox chkHeader;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miCommandLine_Description;
		private System.Windows.Forms.MenuItem miCommandLine_ShowCurrent;
		private System.Windows.Forms.MenuItem miCommandLine_CopyCurrent;
		private System.Windows.Forms.CheckBox chkExportEmptyData;
		private System.Windows.Forms.MenuItem miSymbolWildcards;
		private System.Windows.Forms.MenuItem miSymbolWildcards_Format;
		private System.Windows.Forms.MenuItem miSymbolWildcards_Categories;
		private System.Windows.Forms.Label lblExportFormatFileExtension;
		/// <summary>
		/// Shown only while the Legacy format is selected, together with cbLegacy_Aspects;
		/// setControls swaps them with the aspects text box and button.
		/// </summary>
		private System.Windows.Forms.CheckBox chkLegacy_Convert32to16bit;
		private System.Windows.Forms.ComboBox cbLegacy_Aspects;
		/// <summary>
		/// Hidden by the designer; setControls only changes its Enabled state, which
		/// btnAddSymbols_Click also reads.
		/// </summary>
		private System.Windows.Forms.CheckBox chkExpiredContracts;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbTimeDisplayZone;
		/// <summary>
		/// Designer container, disposed in Dispose only when disposing is true.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Passed to each DataExportProcessor that initProcessor creates.
		/// </summary>
		DalleZo.Avalanche.KitSupport.Kit myKit;
		/// <summary>
		/// Command-line arguments read by IsMagic, IsAutoExport and ConfigurationManager.Read;
		/// DataExportForm_Load replaces them with an empty array after a failed first load.
		/// </summary>
		string[] myArgv;

		/// <summary>
		/// Null until DataExportForm_Load calls initProcessor, and null again after
		/// deinitProcessor; IsConnected and the export actions dereference it.
		/// </summary>
		DataExportProcessor myDataExportProcessor;
		/// <summary>
		/// Replaced on every LoadConfiguration; all reads, saves, deletes and default changes on
		/// stored configurations go through it.
		/// </summary>
		ConfigurationManager myManager;

		/// <summary>
		/// Creates the processor and subscribes the form to its three events.
		/// </summary>
		private void initProcessor()
		{
			// Releases any earlier processor first, so a second call never leaves an old instance
			// subscribed and undisposed.
			deinitProcessor();
			myDataExportProcessor = new DataExportProcessor(myKit, DataExportCommon.DataExportLogFilePath);
			myDataExportProcessor.Info += new DataExport.InfoEventHandler(myDataExportProcessor_Info);
			myDataExportProcessor.BusyChanged += new System.EventHandler(myDataExportProcessor_BusyChanged);
			myDataExportProcessor.ConnectionStatusChanged += new DalleZo.Avalanche.KitSupport.ConnectionStatusChangedEvent(myDataExportProcessor_ConnectionStatusChanged);
		}

		/// <summary>
		/// Unsubscribes and disposes the processor; both Dispose and the BusyChanged handler call
		/// it.
		/// </summary>
		private void deinitProcessor()
		{
			if (myDataExportProcessor != null)
			{
				// Removing a new delegate instance works because delegates compare equal by target
				// and method.
				myDataExportProcessor.Info -= new DataExport.InfoEventHandler(myDataExportProcessor_Info);
				myDataExportProcessor.BusyChanged -= new System.EventHandler(myDataExportProcessor_BusyChanged);
				myDataExportProcessor.ConnectionStatusChanged -= new DalleZo.Avalanche.KitSupport.ConnectionStatusChangedEvent(myDataExportProcessor_ConnectionStatusChanged);
				// Events are detached before Dispose so the processor can't call back into the
				// form while it shuts down.
				myDataExportProcessor.Dispose();
				// Setting the field to null makes a later call do nothing, so Dispose after an
				// automatic-export close is harmless.
				myDataExportProcessor = null;
			}
		}
		/// <summary>
		/// While false, markCurrentRecordModified ignores change events; only WriteToGUI turns it
		/// off.
		/// </summary>
		private bool myCatchChanges = true;

		/// <summary>
		/// Controls are built first, because the following lines rearrange them before the
		/// arguments are stored.
		/// </summary>
		public DataExportForm(DalleZo.Avalanche.KitSupport.Kit kit, string[] argv)
		{
			InitializeComponent();
			// The status list gets a context menu with Clear and Copy.
			lbStatus.ContextMenu = CreateStatusCM();
			// Cancel takes Export's exact bounds, so SetBusy can swap the two buttons in the same
			// place by toggling visibility.
			this.btnCancel.Bounds = btnExport.Bounds;
			this.btnCancel.Visible = false;

			this.Icon = AvalancheIcons.PlugInIcons.DataExport;

			myKit = kit;
			myArgv = argv;
			// The Legacy format is offered only when the exact "/f5mag1c" argument is present; it
			// is inserted at the top of the format list.
			if (IsMagic)
				cbFormat.Items.Insert(0, "Legacy");
		}

		/// <summary>
		/// Releases the processor on both the disposing and the finalizer path, and the designer
		/// components only when disposing.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Finalization is suppressed for this object once explicit disposal has started.
			if (disposing)
				GC.SuppressFinalize(this);

			// Runs whatever the disposing flag is, so the processor's events are always detached.
			deinitProcessor();
			if( disposing )
				if(components != null)
					components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer-built layout; the event hookups wired here are the entry points into the change
		/// tracking below.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.MainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miFileExport = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miFileExit = new System.Windows.Forms.MenuItem();
			this.miConfiguration = new System.Windows.Forms.MenuItem();
			this.miConfigurationLoad = new System.Windows.Forms.MenuItem();
			this.miConfigurationSetAsDefault = new System.Windows.Forms.MenuItem();
			this.miConfigurationSave = new System.Windows.Forms.MenuItem();
			this.miConfigurationSaveAs = new System.Windows.Forms.MenuItem();
			this.miConfigurationDelete = new System.Windows.Forms.MenuItem();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miCommandLine_Description = new System.Windows.Forms.MenuItem();
			this.miCommandLine_ShowCurrent = new System.Windows.Forms.MenuItem();
			this.miCommandLine_CopyCurrent = new System.Windows.Forms.MenuItem();
			this.miSymbolWildcards = new System.Windows.Forms.MenuItem();
			this.miSymbolWildcards_Format = new System.Windows.Forms.MenuItem();
			this.miSymbolWildcards_Categories = new System.Windows.Forms.MenuItem();
			this.cbTimePeriod = new System.Windows.Forms.ComboBox();
			this.lblTimePeriod = new System.Windows.Forms.Label();
			this.nudMinutesPerBar = new System.Windows.Forms.NumericUpDown();
			this.lblMinutesPerBar = new System.Windows.Forms.Label();
			this.lblRange = new System.Windows.Forms.Label();
			this.cbRange = new System.Windows.Forms.ComboBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.nudNumberOfRecords = new System.Windows.Forms.NumericUpDown();
			this.nudNumberOfDays = new System.Windows.Forms.NumericUpDown();
			this.dtpFromDate = new System.Windows.Forms.DateTimePicker();
			this.dtpToDate = new System.Windows.Forms.DateTimePicker();
			this.lblFromDate = new System.Windows.Forms.Label();
			this.lblToDate = new System.Windows.Forms.Label();
			this.lblAspects = new System.Windows.Forms.Label();
			this.cbFormat = new System.Windows.Forms.ComboBox();
			this.lblFormat = new System.Windows.Forms.Label();
			this.chkLastRecordFirst = new System.Windows.Forms.CheckBox();
			this.tbAspects = new System.Windows.Forms.TextBox();
			this.btnAspects = new System.Windows.Forms.Button();
			this.lblOutputPath = new System.Windows.Forms.Label();
			this.btnOutputPath = new System.Windows.Forms.Button();
			this.lbStatus = new System.Windows.Forms.ListBox();
			this.lblStatus = new System.Windows.Forms.Label();
			this.lblSymbols = new System.Windows.Forms.Label();
			this.lblConfiguration = new System.Windows.Forms.Label();
			this.cbConfiguration = new System.Windows.Forms.ComboBox();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnSetAsDefault = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnSaveAs = new System.Windows.Forms.Button();
			this.btnExport = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnAddSymbols = new System.Windows.Forms.Button();
			this.cbDateFormat = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cbPriceFormat = new System.Windows.Forms.ComboBox();
			this.chkHeader = new System.Windows.Forms.CheckBox();
			this.chkExportEmptyData = new System.Windows.Forms.CheckBox();
			this.lblExportFormatFileExtension = new System.Windows.Forms.Label();
			this.chkLegacy_Convert32to16bit = new System.Windows.Forms.CheckBox();
			this.cbLegacy_Aspects = new System.Windows.Forms.ComboBox();
			this.chkExpiredContracts = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cbTimeDisplayZone = new System.Windows.Forms.ComboBox();
			this.cbOutputPath = new LruListComboBox();
			this.cbSymbols = new LruListComboBox();
			((System.ComponentModel.ISupportInitialize)(this.nudMinutesPerBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudNumberOfRecords)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudNumberOfDays)).BeginInit();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFile,
            this.miConfiguration,
            this.miHelp});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFileExport,
            this.menuItem2,
            this.miFileExit});
			this.miFile.Text = "&File";
			// 
			// miFileExport
			// 
			this.miFileExport.Index = 0;
			this.miFileExport.Text = "&Export";
			this.miFileExport.Click += new System.EventHandler(this.miFileExport_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// miFileExit
			// 
			this.miFileExit.Index = 2;
			this.miFileExit.Text = "E&xit";
			this.miFileExit.Click += new System.EventHandler(this.miFileExit_Click);
			// 
			// miConfiguration
			// 
			this.miConfiguration.Index = 1;
			this.miConfiguration.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miConfigurationLoad,
            this.miConfigurationSetAsDefault,
            this.miConfigurationSave,
            this.miConfigurationSaveAs,
            this.miConfigurationDelete});
			this.miConfiguration.Text = "&Configuration";
			this.miConfiguration.Popup += new System.EventHandler(this.miConfiguration_Popup);
			// 
			// miConfigurationLoad
			// 
			this.miConfigurationLoad.Index = 0;
			this.miConfigurationLoad.Text = "&Load";
			// 
			// miConfigurationSetAsDefault
			// 
			this.miConfigurationSetAsDefault.Index = 1;
			this.miConfigurationSetAsDefault.Text = "Set As &Default";
			this.miConfigurationSetAsDefault.Click += new System.EventHandler(this.miConfigurationSetAsDefault_Click);
			// 
			// miConfigurationSave
			// 
			this.miConfigurationSave.Index = 2;
			this.miConfigurationSave.Text = "&Save";
			this.miConfigurationSave.Click += new System.EventHandler(this.miConfigurationSave_Click);
			// 
			// miConfigurationSaveAs
			// 
			this.miConfigurationSaveAs.Index = 3;
			this.miConfigurationSaveAs.Text = "Save &As";
			this.miConfigurationSaveAs.Click += new System.EventHandler(this.miConfigurationSaveAs_Click);
			// 
			// miConfigurationDelete
			// 
			this.miConfigurationDelete.Index = 4;
			this.miConfigurationDelete.Text = "&Delete";
			this.miConfigurationDelete.Click += new System.EventHandler(this.miConfigurationDelete_Click);
			// 
			// miHelp
			// 
			this.miHelp.Index = 2;
			this.miHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.miSymbolWildcards});
			this.miHelp.Text = "&Help";
			this.miHelp.Visible = false;
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miCommandLine_Description,
            this.miCommandLine_ShowCurrent,
            this.miCommandLine_CopyCurrent});
			this.menuItem1.Text = "&Command Line";
			// 
			// miCommandLine_Description
			// 
			this.miCommandLine_Description.Index = 0;
			this.miCommandLine_Description.Text = "&Description";
			this.miCommandLine_Description.Click += new System.EventHandler(this.miCommandLine_Description_Click);
			// 
			// miCommandLine_ShowCurrent
			// 
			this.miCommandLine_ShowCurrent.Index = 1;
			this.miCommandLine_ShowCurrent.Text = "&Show Current";
			this.miCommandLine_ShowCurrent.Click += new System.EventHandler(this.miCommandLine_ShowCurrent_Click);
			// 
			// miCommandLine_CopyCurrent
			// 
			this.miCommandLine_CopyCurrent.Index = 2;
			this.miCommandLine_CopyCurrent.Text = "&Copy Current (with /g)";
			this.miCommandLine_CopyCurrent.Click += new System.EventHandler(this.miCommandLine_CopyCurrent_Click);
			// 
			// miSymbolWildcards
			// 
			this.miSymbolWildcards.Index = 1;
			this.miSymbolWildcards.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSymbolWildcards_Format,
            this.miSymbolWildcards_Categories});
			this.miSymbolWildcards.Text = "Symbol &Wildcards";
			// 
			// miSymbolWildcards_Format
			// 
			this.miSymbolWildcards_Format.Index = 0;
			this.miSymbolWildcards_Format.Text = "&Format";
			this.miSymbolWildcards_Format.Click += new System.EventHandler(this.miSymbolWildcards_Format_Click);
			// 
			// miSymbolWildcards_Categories
			// 
			this.miSymbolWildcards_Categories.Index = 1;
			this.miSymbolWildcards_Categories.Text = "&Categories";
			this.miSymbolWildcards_Categories.Click += new System.EventHandler(this.miSymbolWildcards_Categories_Click);
			// 
			// cbTimePeriod
			// 
			this.cbTimePeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTimePeriod.Items.AddRange(new object[] {
            "Tick",
            "Intra-Day",
            "Daily",
            "Weekly",
            "Monthly"});
			this.cbTimePeriod.Location = new System.Drawing.Point(88, 104);
			this.cbTimePeriod.Name = "cbTimePeriod";
			this.cbTimePeriod.Size = new System.Drawing.Size(128, 21);
			this.cbTimePeriod.TabIndex = 2;
			this.cbTimePeriod.SelectionChangeCommitted += new System.EventHandler(this.OnTimePeriodChanged);
			// 
			// lblTimePeriod
			// 
			this.lblTimePeriod.Location = new System.Drawing.Point(8, 104);
			this.lblTimePeriod.Name = "lblTimePeriod";
			this.lblTimePeriod.Size = new System.Drawing.Size(80, 23);
			this.lblTimePeriod.TabIndex = 3;
			this.lblTimePeriod.Text = "Time Period:";
			this.lblTimePeriod.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudMinutesPerBar
			// 
			this.nudMinutesPerBar.Location = new System.Drawing.Point(224, 104);
			this.nudMinutesPerBar.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
			this.nudMinutesPerBar.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudMinutesPerBar.Name = "nudMinutesPerBar";
			this.nudMinutesPerBar.Size = new System.Drawing.Size(56, 20);
			this.nudMinutesPerBar.TabIndex = 3;
			this.nudMinutesPerBar.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudMinutesPerBar.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudMinutesPerBar.ValueChanged += new System.EventHandler(this.OnMinutesPerBarChanged);
			// 
			// lblMinutesPerBar
			// 
			this.lblMinutesPerBar.Location = new System.Drawing.Point(280, 104);
			this.lblMinutesPerBar.Name = "lblMinutesPerBar";
			this.lblMinutesPerBar.Size = new System.Drawing.Size(80, 23);
			this.lblMinutesPerBar.TabIndex = 5;
			this.lblMinutesPerBar.Text = "minutes/bar";
			this.lblMinutesPerBar.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblRange
			// 
			this.lblRange.Location = new System.Drawing.Point(8, 128);
			this.lblRange.Name = "lblRange";
			this.lblRange.Size = new System.Drawing.Size(80, 23);
			this.lblRange.TabIndex = 6;
			this.lblRange.Text = "Range:";
			this.lblRange.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbRange
			// 
			this.cbRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbRange.Items.AddRange(new object[] {
            "All Available Data",
            "Number Of Records",
            "Number Of Days",
            "Date Range"});
			this.cbRange.Location = new System.Drawing.Point(88, 128);
			this.cbRange.Name = "cbRange";
			this.cbRange.Size = new System.Drawing.Size(128, 21);
			this.cbRange.TabIndex = 5;
			this.cbRange.SelectionChangeCommitted += new System.EventHandler(this.OnRangeChanged);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(0, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 596);
			this.splitter1.TabIndex = 9;
			this.splitter1.TabStop = false;
			// 
			// nudNumberOfRecords
			// 
			this.nudNumberOfRecords.Location = new System.Drawing.Point(224, 128);
			this.nudNumberOfRecords.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.nudNumberOfRecords.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudNumberOfRecords.Name = "nudNumberOfRecords";
			this.nudNumberOfRecords.Size = new System.Drawing.Size(56, 20);
			this.nudNumberOfRecords.TabIndex = 6;
			this.nudNumberOfRecords.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudNumberOfRecords.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudNumberOfRecords.ValueChanged += new System.EventHandler(this.OnNumberOfRecordsChanged);
			// 
			// nudNumberOfDays
			// 
			this.nudNumberOfDays.Location = new System.Drawing.Point(280, 128);
			this.nudNumberOfDays.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.nudNumberOfDays.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudNumberOfDays.Name = "nudNumberOfDays";
			this.nudNumberOfDays.Size = new System.Drawing.Size(56, 20);
			this.nudNumberOfDays.TabIndex = 7;
			this.nudNumberOfDays.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudNumberOfDays.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudNumberOfDays.ValueChanged += new System.EventHandler(this.OnNumberOfDaysChanged);
			// 
			// dtpFromDate
			// 
			this.dtpFromDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpFromDate.Location = new System.Drawing.Point(376, 128);
			this.dtpFromDate.Name = "dtpFromDate";
			this.dtpFromDate.ShowUpDown = true;
			this.dtpFromDate.Size = new System.Drawing.Size(88, 20);
			this.dtpFromDate.TabIndex = 8;
			this.dtpFromDate.ValueChanged += new System.EventHandler(this.OnFromDateChanged);
			// 
			// dtpToDate
			// 
			this.dtpToDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpToDate.Location = new System.Drawing.Point(496, 128);
			this.dtpToDate.Name = "dtpToDate";
			this.dtpToDate.ShowUpDown = true;
			this.dtpToDate.Size = new System.Drawing.Size(88, 20);
			this.dtpToDate.TabIndex = 9;
			this.dtpToDate.ValueChanged += new System.EventHandler(this.OnToDateChanged);
			// 
			// lblFromDate
			// 
			this.lblFromDate.Location = new System.Drawing.Point(344, 128);
			this.lblFromDate.Name = "lblFromDate";
			this.lblFromDate.Size = new System.Drawing.Size(32, 23);
			this.lblFromDate.TabIndex = 14;
			this.lblFromDate.Text = "from";
			this.lblFromDate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblToDate
			// 
			this.lblToDate.Location = new System.Drawing.Point(464, 128);
			this.lblToDate.Name = "lblToDate";
			this.lblToDate.Size = new System.Drawing.Size(32, 23);
			this.lblToDate.TabIndex = 15;
			this.lblToDate.Text = "to";
			this.lblToDate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblAspects
			// 
			this.lblAspects.Location = new System.Drawing.Point(16, 320);
			this.lblAspects.Name = "lblAspects";
			this.lblAspects.Size = new System.Drawing.Size(72, 23);
			this.lblAspects.TabIndex = 17;
			this.lblAspects.Text = "Aspects:";
			this.lblAspects.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbFormat
			// 
			this.cbFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFormat.Items.AddRange(new object[] {
            "Space Delimited",
            "Comma Delimited",
            "Tab Delimited"});
			this.cbFormat.Location = new System.Drawing.Point(88, 152);
			this.cbFormat.Name = "cbFormat";
			this.cbFormat.Size = new System.Drawing.Size(128, 21);
			this.cbFormat.TabIndex = 10;
			this.cbFormat.SelectionChangeCommitted += new System.EventHandler(this.OnFormatChanged);
			// 
			// lblFormat
			// 
			this.lblFormat.Location = new System.Drawing.Point(8, 152);
			this.lblFormat.Name = "lblFormat";
			this.lblFormat.Size = new System.Drawing.Size(80, 23);
			this.lblFormat.TabIndex = 18;
			this.lblFormat.Text = "Format:";
			this.lblFormat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkLastRecordFirst
			// 
			this.chkLastRecordFirst.Location = new System.Drawing.Point(88, 248);
			this.chkLastRecordFirst.Name = "chkLastRecordFirst";
			this.chkLastRecordFirst.Size = new System.Drawing.Size(128, 24);
			this.chkLastRecordFirst.TabIndex = 15;
			this.chkLastRecordFirst.Text = "Last Record First";
			this.chkLastRecordFirst.CheckedChanged += new System.EventHandler(this.OnLastRecordFirstChanged);
			// 
			// tbAspects
			// 
			this.tbAspects.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tbAspects.Location = new System.Drawing.Point(88, 320);
			this.tbAspects.Name = "tbAspects";
			this.tbAspects.ReadOnly = true;
			this.tbAspects.Size = new System.Drawing.Size(576, 20);
			this.tbAspects.TabIndex = 19;
			// 
			// btnAspects
			// 
			this.btnAspects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAspects.Location = new System.Drawing.Point(664, 320);
			this.btnAspects.Name = "btnAspects";
			this.btnAspects.Size = new System.Drawing.Size(22, 18);
			this.btnAspects.TabIndex = 20;
			this.btnAspects.Text = "...";
			this.btnAspects.Click += new System.EventHandler(this.btnAspects_Click);
			// 
			// lblOutputPath
			// 
			this.lblOutputPath.Location = new System.Drawing.Point(16, 352);
			this.lblOutputPath.Name = "lblOutputPath";
			this.lblOutputPath.Size = new System.Drawing.Size(72, 23);
			this.lblOutputPath.TabIndex = 25;
			this.lblOutputPath.Text = "Output Path:";
			this.lblOutputPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnOutputPath
			// 
			this.btnOutputPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOutputPath.Location = new System.Drawing.Point(664, 352);
			this.btnOutputPath.Name = "btnOutputPath";
			this.btnOutputPath.Size = new System.Drawing.Size(22, 18);
			this.btnOutputPath.TabIndex = 22;
			this.btnOutputPath.Text = "...";
			this.btnOutputPath.Click += new System.EventHandler(this.btnOutputPath_Click);
			// 
			// lbStatus
			// 
			this.lbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
			this.lbStatus.HorizontalScrollbar = true;
			this.lbStatus.Location = new System.Drawing.Point(88, 384);
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(600, 199);
			this.lbStatus.TabIndex = 23;
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(16, 384);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(72, 23);
			this.lblStatus.TabIndex = 29;
			this.lblStatus.Text = "Status:";
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblSymbols
			// 
			this.lblSymbols.Location = new System.Drawing.Point(8, 80);
			this.lblSymbols.Name = "lblSymbols";
			this.lblSymbols.Size = new System.Drawing.Size(80, 23);
			this.lblSymbols.TabIndex = 1;
			this.lblSymbols.Text = "Symbol(s):";
			this.lblSymbols.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblConfiguration
			// 
			this.lblConfiguration.Location = new System.Drawing.Point(8, 8);
			this.lblConfiguration.Name = "lblConfiguration";
			this.lblConfiguration.Size = new System.Drawing.Size(80, 23);
			this.lblConfiguration.TabIndex = 31;
			this.lblConfiguration.Text = "Configuration:";
			this.lblConfiguration.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbConfiguration
			// 
			this.cbConfiguration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbConfiguration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbConfiguration.Location = new System.Drawing.Point(88, 8);
			this.cbConfiguration.Name = "cbConfiguration";
			this.cbConfiguration.Size = new System.Drawing.Size(184, 21);
			this.cbConfiguration.Sorted = true;
			this.cbConfiguration.TabIndex = 30;
			this.cbConfiguration.SelectionChangeCommitted += new System.EventHandler(this.OnConfigurationChanged);
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSave.Location = new System.Drawing.Point(384, 8);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(96, 24);
			this.btnSave.TabIndex = 33;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnSetAsDefault
			// 
			this.btnSetAsDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSetAsDefault.Location = new System.Drawing.Point(280, 8);
			this.btnSetAsDefault.Name = "btnSetAsDefault";
			this.btnSetAsDefault.Size = new System.Drawing.Size(96, 24);
			this.btnSetAsDefault.TabIndex = 32;
			this.btnSetAsDefault.Text = "Set As Default";
			this.btnSetAsDefault.Click += new System.EventHandler(this.btnSetAsDefault_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete.Location = new System.Drawing.Point(592, 8);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(96, 24);
			this.btnDelete.TabIndex = 35;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnSaveAs
			// 
			this.btnSaveAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSaveAs.Location = new System.Drawing.Point(488, 8);
			this.btnSaveAs.Name = "btnSaveAs";
			this.btnSaveAs.Size = new System.Drawing.Size(96, 24);
			this.btnSaveAs.TabIndex = 34;
			this.btnSaveAs.Text = "Save As...";
			this.btnSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
			// 
			// btnExport
			// 
			this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnExport.Location = new System.Drawing.Point(592, 40);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(96, 24);
			this.btnExport.TabIndex = 36;
			this.btnExport.Text = "Export";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(488, 40);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 24);
			this.btnCancel.TabIndex = 37;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnAddSymbols
			// 
			this.btnAddSymbols.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddSymbols.Location = new System.Drawing.Point(664, 80);
			this.btnAddSymbols.Name = "btnAddSymbols";
			this.btnAddSymbols.Size = new System.Drawing.Size(22, 18);
			this.btnAddSymbols.TabIndex = 1;
			this.btnAddSymbols.Text = "+";
			this.btnAddSymbols.Click += new System.EventHandler(this.btnAddSymbols_Click);
			// 
			// cbDateFormat
			// 
			this.cbDateFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDateFormat.Items.AddRange(new object[] {
            "MM/dd/yyyy",
            "MM/dd/yy",
            "yy/MM/dd",
            "dd-MM-yyyy",
            "dd-MM-yy",
            "yy-MM-dd",
            "yyMMdd"});
			this.cbDateFormat.Location = new System.Drawing.Point(88, 200);
			this.cbDateFormat.Name = "cbDateFormat";
			this.cbDateFormat.Size = new System.Drawing.Size(128, 21);
			this.cbDateFormat.TabIndex = 13;
			this.cbDateFormat.SelectionChangeCommitted += new System.EventHandler(this.OnDateFormatChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 200);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 23);
			this.label1.TabIndex = 38;
			this.label1.Text = "Date Format:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 176);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 23);
			this.label2.TabIndex = 40;
			this.label2.Text = "Price Format:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbPriceFormat
			// 
			this.cbPriceFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPriceFormat.Items.AddRange(new object[] {
            "Classic",
            "Formatted",
            "Decimal"});
			this.cbPriceFormat.Location = new System.Drawing.Point(88, 176);
			this.cbPriceFormat.Name = "cbPriceFormat";
			this.cbPriceFormat.Size = new System.Drawing.Size(128, 21);
			this.cbPriceFormat.TabIndex = 12;
			this.cbPriceFormat.SelectionChangeCommitted += new System.EventHandler(this.OnPriceFormatChanged);
			// 
			// chkHeader
			// 
			this.chkHeader.Location = new System.Drawing.Point(88, 272);
			this.chkHeader.Name = "chkHeader";
			this.chkHeader.Size = new System.Drawing.Size(128, 24);
			this.chkHeader.TabIndex = 16;
			this.chkHeader.Text = "Write Header";
			this.chkHeader.CheckedChanged += new System.EventHandler(this.OnWriteHeaderChanged);
			// 
			// chkExportEmptyData
			// 
			this.chkExportEmptyData.Location = new System.Drawing.Point(88, 296);
			this.chkExportEmptyData.Name = "chkExportEmptyData";
			this.chkExportEmptyData.Size = new System.Drawing.Size(128, 24);
			this.chkExportEmptyData.TabIndex = 18;
			this.chkExportEmptyData.Text = "Export Empty Data";
			this.chkExportEmptyData.CheckedChanged += new System.EventHandler(this.OnExportEmptyDataChanged);
			// 
			// lblExportFormatFileExtension
			// 
			this.lblExportFormatFileExtension.Location = new System.Drawing.Point(224, 152);
			this.lblExportFormatFileExtension.Name = "lblExportFormatFileExtension";
			this.lblExportFormatFileExtension.Size = new System.Drawing.Size(56, 23);
			this.lblExportFormatFileExtension.TabIndex = 41;
			this.lblExportFormatFileExtension.Text = "*.*";
			this.lblExportFormatFileExtension.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkLegacy_Convert32to16bit
			// 
			this.chkLegacy_Convert32to16bit.Location = new System.Drawing.Point(280, 152);
			this.chkLegacy_Convert32to16bit.Name = "chkLegacy_Convert32to16bit";
			this.chkLegacy_Convert32to16bit.Size = new System.Drawing.Size(128, 24);
			this.chkLegacy_Convert32to16bit.TabIndex = 11;
			this.chkLegacy_Convert32to16bit.Text = "Convert 32 to 16 bits";
			this.chkLegacy_Convert32to16bit.CheckedChanged += new System.EventHandler(this.OnConvert32to16Changed);
			// 
			// cbLegacy_Aspects
			// 
			this.cbLegacy_Aspects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLegacy_Aspects.Items.AddRange(new object[] {
            "Tick or OHLC",
            "VOI",
            "Both OHLC and VOI"});
			this.cbLegacy_Aspects.Location = new System.Drawing.Point(280, 272);
			this.cbLegacy_Aspects.Name = "cbLegacy_Aspects";
			this.cbLegacy_Aspects.Size = new System.Drawing.Size(128, 21);
			this.cbLegacy_Aspects.TabIndex = 17;
			this.cbLegacy_Aspects.SelectionChangeCommitted += new System.EventHandler(this.OnLegacyAspectChanged);
			// 
			// chkExpiredContracts
			// 
			this.chkExpiredContracts.Location = new System.Drawing.Point(360, 104);
			this.chkExpiredContracts.Name = "chkExpiredContracts";
			this.chkExpiredContracts.Size = new System.Drawing.Size(128, 24);
			this.chkExpiredContracts.TabIndex = 4;
			this.chkExpiredContracts.Text = "Expired Contracts";
			this.chkExpiredContracts.Visible = false;
			this.chkExpiredContracts.CheckedChanged += new System.EventHandler(this.OnExpiredContractsChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 224);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 23);
			this.label3.TabIndex = 43;
			this.label3.Text = "Time Zone:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbTimeDisplayZone
			// 
			this.cbTimeDisplayZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTimeDisplayZone.Items.AddRange(new object[] {
            "Local",
            "Exchange",
            "UTC"});
			this.cbTimeDisplayZone.Location = new System.Drawing.Point(88, 224);
			this.cbTimeDisplayZone.Name = "cbTimeDisplayZone";
			this.cbTimeDisplayZone.Size = new System.Drawing.Size(128, 21);
			this.cbTimeDisplayZone.TabIndex = 14;
			this.cbTimeDisplayZone.SelectionChangeCommitted += new System.EventHandler(this.OnTimeDisplayZoneChanged);
			// 
			// cbOutputPath
			// 
			this.cbOutputPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbOutputPath.Location = new System.Drawing.Point(88, 352);
			this.cbOutputPath.Name = "cbOutputPath";
			this.cbOutputPath.Size = new System.Drawing.Size(576, 21);
			this.cbOutputPath.Sorted = true;
			this.cbOutputPath.TabIndex = 21;
			this.cbOutputPath.TextChanged += new System.EventHandler(this.OnOutputPathChanged);
			// 
			// cbSymbols
			// 
			this.cbSymbols.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbSymbols.ItemHeight = 13;
			this.cbSymbols.Location = new System.Drawing.Point(88, 80);
			this.cbSymbols.Name = "cbSymbols";
			this.cbSymbols.Size = new System.Drawing.Size(576, 21);
			this.cbSymbols.Sorted = true;
			this.cbSymbols.TabIndex = 0;
			this.cbSymbols.TextChanged += new System.EventHandler(this.OnSymbolsChanged);
			// 
			// DataExportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(696, 596);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cbTimeDisplayZone);
			this.Controls.Add(this.chkExpiredContracts);
			this.Controls.Add(this.cbLegacy_Aspects);
			this.Controls.Add(this.chkLegacy_Convert32to16bit);
			this.Controls.Add(this.lblExportFormatFileExtension);
			this.Controls.Add(this.chkExportEmptyData);
			this.Controls.Add(this.chkHeader);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cbPriceFormat);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbDateFormat);
			this.Controls.Add(this.btnAddSymbols);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnSetAsDefault);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnSaveAs);
			this.Controls.Add(this.lblConfiguration);
			this.Controls.Add(this.cbConfiguration);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.lbStatus);
			this.Controls.Add(this.btnOutputPath);
			this.Controls.Add(this.cbOutputPath);
			this.Controls.Add(this.lblOutputPath);
			this.Controls.Add(this.btnAspects);
			this.Controls.Add(this.tbAspects);
			this.Controls.Add(this.chkLastRecordFirst);
			this.Controls.Add(this.cbFormat);
			this.Controls.Add(this.lblFormat);
			this.Controls.Add(this.lblAspects);
			this.Controls.Add(this.lblToDate);
			this.Controls.Add(this.lblFromDate);
			this.Controls.Add(this.dtpToDate);
			this.Controls.Add(this.dtpFromDate);
			this.Controls.Add(this.nudNumberOfDays);
			this.Controls.Add(this.nudNumberOfRecords);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.cbRange);
			this.Controls.Add(this.lblRange);
			this.Controls.Add(this.lblMinutesPerBar);
			this.Controls.Add(this.nudMinutesPerBar);
			this.Controls.Add(this.lblTimePeriod);
			this.Controls.Add(this.cbTimePeriod);
			this.Controls.Add(this.lblSymbols);
			this.Controls.Add(this.cbSymbols);
			this.Controls.Add(this.btnCancel);
			this.Menu = this.MainMenu;
			this.Name = "DataExportForm";
			this.Text = "Data Export";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DataExportForm_Closing);
			this.Load += new System.EventHandler(this.DataExportForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.nudMinutesPerBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudNumberOfRecords)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudNumberOfDays)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region GUI Manipulation
		/// <summary>
		/// True when any argument equals "/f5mag1c" exactly; the comparison is case-sensitive.
		/// </summary>
		bool IsMagic
		{
			get
			{
				// A null argument array counts as no arguments.
				if (myArgv != null)
					foreach (string arg in myArgv)
						if (arg == "/f5mag1c")
							return true;
				return false;
			}
		}
		/// <summary>
		/// Closes the gap left for the hidden days control. For example, with from-label at 344 and
		/// records at 224, the shift is 120, moving from to 224 and to to 344.
		/// </summary>
		private void moveControls()
		{
			// Adjust positions of FromDate and ToDate labels and controls
			nudNumberOfDays.Left = nudNumberOfRecords.Left;
			// A second call does nothing more: after the first, lblFromDate.Left equals
			// nudNumberOfRecords.Left, so labelsDx becomes 0.
			int labelsDx = lblFromDate.Left - nudNumberOfRecords.Left;
			lblFromDate.Left = lblFromDate.Left - labelsDx;
			dtpFromDate.Left = dtpFromDate.Left - labelsDx;
			lblToDate.Left = lblToDate.Left - labelsDx;
			dtpToDate.Left = dtpToDate.Left - labelsDx;

			// Move the Legacy_Aspects to the position of aspects textbox
			this.cbLegacy_Aspects.Location = this.tbAspects.Location;
		}
		/// <summary>
		/// Tick and intraday periods allow only the first two ranges; the four-item list keeps the
		/// same first two entries.
		/// </summary>
		private string[] getApplicableRangeComboItems(TimePeriod timePeriod)
		{
			bool ticks = timePeriod == TimePeriod.Tick;
			bool intraDay = timePeriod == TimePeriod.IntraDay;
			if (ticks || intraDay)
				return new string[] { "All Available Data", "Number Of Records" };
			else
				return new string[] { "All Available Data", "Number Of Records", "Number Of Days", "Date Range" };
		}
		/// <summary>
		/// The items are rebuilt only when the count differs: 2 for tick or intraday, 4 otherwise.
		/// The current range is kept if it still applies, otherwise the first item is selected.
		/// </summary>
		private void adjustRangeCombo(TimePeriod timePeriod)
		{
			// Because the short list is a prefix of the long one, comparing counts is enough to
			// tell whether the items must change.
			string[] newItems = getApplicableRangeComboItems(timePeriod);
			if (newItems.Length == cbRange.Items.Count)
				return;
			// Saved before Clear, which empties the selection.
			string rangeBeforeChange = cbRange.Text;
			cbRange.Items.Clear();
			cbRange.Items.AddRange(newItems);

			if (cbRange.Items.Contains(rangeBeforeChange))
				cbRange.SelectedItem = rangeBeforeChange;
			else
				cbRange.SelectedItem = newItems[0];
		}
		/// <summary>
		/// Derives visibility and enabled states from the current combo texts; it is called after
		/// loads and after every change, so it must not mark anything modified.
		/// </summary>
		private void setControls()
		{
			TimePeriod tp = TimePeriod.GetByName(cbTimePeriod.Text);
			bool ticks = tp == TimePeriod.Tick;
			bool intraDay = tp == TimePeriod.IntraDay;
			nudMinutesPerBar.Visible = intraDay;
			lblMinutesPerBar.Visible = intraDay;
			// Expired contracts apply only to Daily, Weekly and Monthly periods.
			this.chkExpiredContracts.Enabled = !ticks && !intraDay;

			Range range = Range.GetByName(cbRange.Text);
			// The days control shares the records control's position after moveControls; only one
			// of them is visible at a time.
			nudNumberOfRecords.Visible = (range == Range.NumberOfRecords);
			nudNumberOfDays.Visible = (range == Range.NumberOfDays);
			lblFromDate.Visible = (range == Range.DateRange);
			dtpFromDate.Visible = (range == Range.DateRange);
			lblToDate.Visible = (range == Range.DateRange);
			dtpToDate.Visible = (range == Range.DateRange);

			ExportFormat f = ExportFormat.GetByName(cbFormat.Text);
			// An unknown format gives "(*.*)"; a format whose extension is X shows "(*.X)".
			lblExportFormatFileExtension.Text = "(*." +	(f != null ? f.FileExtension : "*") + ")";
            bool formatLegacy = f == ExportFormat.Legacy;

			// The Legacy format ignores the text-format options, so they are disabled rather than
			// hidden.
			cbPriceFormat.Enabled = !formatLegacy;
			cbDateFormat.Enabled = !formatLegacy;
			chkLastRecordFirst.Enabled = !formatLegacy;
			chkHeader.Enabled = !formatLegacy;

			// Chained assignment: both the aspects text box and its button follow the same flag.
			tbAspects.Visible = btnAspects.Visible =!formatLegacy;
			chkLegacy_Convert32to16bit.Visible = cbLegacy_Aspects.Visible = formatLegacy;

			// Only a saved, unmodified, non-default configuration can be made default or deleted.
			// Save is enabled only when there are changes.
			bool isOriginalSelected = DisplayName.IsDefault(cbConfiguration.Text);
			bool isConfigurationModified = DisplayName.IsModified(cbConfiguration.Text);
			btnSetAsDefault.Enabled = !isOriginalSelected && !isConfigurationModified;
			btnSave.Enabled = isConfigurationModified;
			btnSaveAs.Enabled = true;
			btnDelete.Enabled = !isOriginalSelected && !isConfigurationModified;

			// The Configuration menu items mirror the buttons so both paths respect the same
			// rules.
			miConfigurationSave.Enabled = btnSave.Enabled;
			miConfigurationSaveAs.Enabled = btnSaveAs.Enabled;
			miConfigurationSetAsDefault.Enabled = btnSetAsDefault.Enabled;
			miConfigurationDelete.Enabled = btnDelete.Enabled;
        }
        #endregion GUI Manipulation

        /// <summary>
        /// Runs once the form is shown.
        /// </summary>
        private void DataExportForm_Load(object sender, System.EventArgs e)
        {
			// Layout is adjusted and control states set before the enablement check, so even a
			// form that closes at once is laid out.
			moveControls();
			setControls();

			// Without the export enablement the form shows a warning and closes before any
			// configuration or processor is created.
			if (!DalleZo.Avalanche.EnablementsHandler.Instance.AllowDataExport)
			{
				string msg = "Your account is not enabled for the selected feature.\n\nPlease call Northwind Quotes Sales at:\n\n\tUnited States:  (555) 010-0100\n\n\tUnited Kingdom: +44 (0) 20 7946 0000\n\n\tAustralia:  +61 (2) 5550 0000\n\nNorthwind Quotes - A Product of Contoso Holdings\n";
				MessageBox.Show(msg, "Data Export Not Enabled", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// Return stops the rest of loading; Dispose then finds no processor to release.
				Close();
				return;
			}
			
			// A failure in the first load is shown to the user before the retry below.
			try
			{
				LoadConfiguration();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Initialization error");
				// A failed load is retried with no arguments, so a bad command line falls back to
				// the stored configuration instead of leaving the form empty. A second failure is
				// not caught.
				myArgv = new string[0];
				LoadConfiguration();
			}

			// The processor is created only after the configuration is on screen, because
			// OnConnected may start an automatic export at once using ReadFromGUI.
			initProcessor();
			OnConnected();
        }

		#region Configuration Management
		/// <summary>
		/// Builds a record from the current controls. It assumes the configuration, time period,
		/// range, format and legacy aspect combos each have a selection; a null SelectedItem
		/// throws.
		/// </summary>
		private ConfigurationRecord ReadFromGUI()
		{
			// Every field is captured whether or not its control is visible, so hidden settings
			// such as the date range survive a save.
			ConfigurationRecord cfg = new ConfigurationRecord();
			// Takes the decorated display text; SaveNewConfiguration overwrites Name with the
			// plain base name before inserting.
			cfg.Name = cbConfiguration.SelectedItem.ToString();
			cfg.Symbols = cbSymbols.Text;
			cfg.ExpiredContracts = chkExpiredContracts.Checked;
			// Uses SelectedItem, not Text, so an empty selection throws here and actionExport logs
			// it as a failed export.
			cfg.TimePeriod = TimePeriod.GetByName(cbTimePeriod.SelectedItem.ToString());
			// The decimal casts are within the spinner ranges: 1 to 1440 minutes, 1 to 1000 days
			// and 1 to 10000 records.
			cfg.MinutesPerBar = (int) nudMinutesPerBar.Value;
			cfg.Range = Range.GetByName(cbRange.SelectedItem.ToString());
			cfg.DayCount = (int) nudNumberOfDays.Value; 
			cfg.RecordCount = (int) nudNumberOfRecords.Value; 
			cfg.FromDate = dtpFromDate.Value;
			cfg.ToDate = dtpToDate.Value;
			cfg.ExportFormat = ExportFormat.GetByName(cbFormat.SelectedItem.ToString());
			// If the combo text matches no case, PriceFormat keeps the record's default; the same
			// is true for TimeDisplayZone below.
			switch (cbPriceFormat.Text)
			{
				case ("Classic"): cfg.PriceFormat = EPriceFormat.Classic; break;
				case ("Formatted"): cfg.PriceFormat = EPriceFormat.Formatted; break;
				case ("Decimal"): cfg.PriceFormat = EPriceFormat.Decimal; break;
			}

			// The date format is rebuilt from the combo text, which may be a stored format
			// WriteToGUI added to the list.
			cfg.DateFormat = new DateFormatter(cbDateFormat.Text);

			switch (cbTimeDisplayZone.Text)
			{
				case ("UTC"): cfg.TimeDisplayZone = ETimeDisplayZone.UTC; break;
				case ("Exchange"): cfg.TimeDisplayZone = ETimeDisplayZone.Exchange; break;
				case ("Local"): cfg.TimeDisplayZone = ETimeDisplayZone.Local; break;
			}
			
			cfg.IsLastRecordFirst = chkLastRecordFirst.Checked;
			cfg.WriteHeader = chkHeader.Checked;
			cfg.ExportEmpty = chkExportEmptyData.Checked;
			ArrayList aspects = new ArrayList();
			// Aspect names not known to DataAspect are dropped, so an empty text box gives an
			// empty aspect array. For example, "Open, Bogus" gives one aspect.
			string[] aspectNames = tbAspects.Text.Split(',');
			foreach (string name in aspectNames)
			{
				DataAspect aspect = DataAspect.GetByName(name.Trim());
				if (aspect != null)
					aspects.Add(aspect);
			}
			// ToArray with a type gives a typed DataAspect array rather than an object array.
			cfg.Aspects = (DataAspect[]) aspects.ToArray(typeof(DataAspect));
			{
				// The legacy aspect is read even when the combo is hidden; a null selection throws
				// on StartsWith.
				string sName = (string)cbLegacy_Aspects.SelectedItem;
				// "Tick or OHLC" maps to OHLC; any text that matches no prefix falls back to
				// OHLCVOI, the same as "Both".
				if (sName.StartsWith("Tick")) cfg.LegacyAspect = ELegacyDataAspect.OHLC;
				else if (sName.StartsWith("VOI")) cfg.LegacyAspect = ELegacyDataAspect.VOI;
				else if (sName.StartsWith("Both")) cfg.LegacyAspect = ELegacyDataAspect.OHLCVOI;
				else cfg.LegacyAspect = ELegacyDataAspect.OHLCVOI;

				cfg.LegacyConvert32to16 = chkLegacy_Convert32to16bit.Checked;

				// The output path is taken as typed, without checking that the folder exists.
				cfg.OutputPath = cbOutputPath.Text;
				return cfg;
			}
		}
		/// <summary>
		/// Loads a record into the controls with change tracking off, so programmatic updates don't
		/// mark the configuration as modified. The flag is restored only at the end, so an
		/// exception midway leaves tracking off.
		/// </summary>
		private void WriteToGUI(ConfigurationRecord r)
		{
			// Must be cleared before any control is set; every control's change handler reaches
			// markCurrentRecordModified, which checks this flag.
			myCatchChanges = false;

			// The box holds display names ("Default (default)"), not the record's base name.
			selectConfigurationInCombo(r.Name);
			// Text is set first and the recent-items list updated after, so the loaded symbols
			// join the list.
			cbSymbols.Text = r.Symbols;
			cbSymbols.UpdateLruItems();
			chkExpiredContracts.Checked = r.ExpiredContracts;
			cbTimePeriod.SelectedItem = r.TimePeriod.Name;
			// Assigning a NumericUpDown value outside its Minimum and Maximum throws, so stored
			// counts must lie within the designer ranges.
			nudMinutesPerBar.Value = r.MinutesPerBar;
			// The range is selected before adjustRangeCombo so that, if the items get replaced,
			// the saved range is kept when it still applies and otherwise falls back to the first
			// item.
			cbRange.SelectedItem = r.Range.Name;
			adjustRangeCombo(r.TimePeriod);

			nudNumberOfDays.Value = r.DayCount;
			nudNumberOfRecords.Value = r.RecordCount;
			dtpFromDate.Value = r.FromDate;
			dtpToDate.Value = r.ToDate;
			// The format combo is matched by the format's name; Legacy is among the items only in
			// the IsMagic mode.
			cbFormat.SelectedItem = r.ExportFormat.Name;
			switch (r.PriceFormat)
			{
				case EPriceFormat.Classic: cbPriceFormat.SelectedItem = "Classic"; break;
				case EPriceFormat.Formatted: cbPriceFormat.SelectedItem = "Formatted"; break;
				case EPriceFormat.Decimal: cbPriceFormat.SelectedItem = "Decimal"; break;
				default: cbPriceFormat.SelectedItem = "Decimal"; break;
			}

			// A date format string from a stored record may not be among the built-in choices; it
			// is added so that the SelectedItem assignment below can select it.
			if (!cbDateFormat.Items.Contains(r.DateFormat.FormatString))
				cbDateFormat.Items.Add(r.DateFormat.FormatString);
			cbDateFormat.SelectedItem = r.DateFormat.FormatString;

			switch (r.TimeDisplayZone)
			{
				case ETimeDisplayZone.UTC: cbTimeDisplayZone.SelectedItem = "UTC"; break;
				case ETimeDisplayZone.Exchange: cbTimeDisplayZone.SelectedItem = "Exchange"; break;
				case ETimeDisplayZone.Local: cbTimeDisplayZone.SelectedItem = "Local"; break;
				// An unrecognised zone shows as Exchange, just as an unrecognised price format
				// shows as Decimal above.
				default: cbTimeDisplayZone.SelectedItem = "Exchange"; break;
			}

			chkLastRecordFirst.Checked = r.IsLastRecordFirst;
			chkHeader.Checked = r.WriteHeader;
			chkExportEmptyData.Checked = r.ExportEmpty;
			// Names are joined with ", ", which ReadFromGUI splits on commas and trims, so the
			// text round-trips.
			string[] aspectNames = new string[r.Aspects.Length];
			for (int i = 0; i < aspectNames.Length; i++)
				aspectNames[i] = r.Aspects[i].Name;
			tbAspects.Text = String.Join(", ", aspectNames);

			// With no default case, an unrecognised legacy aspect leaves the previous selection in
			// place.
			switch (r.LegacyAspect)
			{
				case ELegacyDataAspect.OHLC: cbLegacy_Aspects.SelectedItem = "Tick or OHLC"; break;
				case ELegacyDataAspect.VOI: cbLegacy_Aspects.SelectedItem = "VOI"; break;
				case ELegacyDataAspect.OHLCVOI: cbLegacy_Aspects.SelectedItem = "Both OHLC and VOI"; break;
			}
			chkLegacy_Convert32to16bit.Checked = r.LegacyConvert32to16;

			cbOutputPath.Text = r.OutputPath;
			cbOutputPath.UpdateLruItems();

			// Restored only after every control is set, so none of the change events above marked
			// the record modified.
			myCatchChanges = true;
		}
		/// <summary>
		/// Builds a new manager, fills the combos, then reads the record chosen by the command-line
		/// arguments. If reading changed the record (cfgAdjusted), it is marked modified so the
		/// user is asked to save on exit.
		/// </summary>
		private void LoadConfiguration()
		{
			// A fresh manager on each call means the retry in DataExportForm_Load starts from
			// newly read storage.
			myManager = new ConfigurationManager();
			// The combos are filled before Read so that the returned record's name has an item to
			// select.
			fillDomains();
			bool cfgAdjusted;
			string[] suspiciousArguments;
			// suspiciousArguments is received but not used here.
			ConfigurationRecord r = myManager.Read(myArgv, out cfgAdjusted, out suspiciousArguments);
			selectConfigurationInCombo(r.Name);
			WriteToGUI(r);
			// Runs after WriteToGUI has turned tracking back on, so the mark is actually applied.
			if (cfgAdjusted)
				markCurrentRecordModified();
		}
		/// <summary>
		/// Matches by base name because combo items carry default and modified decorations that the
		/// stored name lacks. If nothing matches, the selection stays as it is.
		/// </summary>
		private void selectConfigurationInCombo(string cfgNameToSelect)
		{
			// Example: a stored name and its decorated combo item share a base name, so the
			// decorated item is selected.
			string baseName = DisplayName.GetBaseName(cfgNameToSelect);
			string matchingName = null;
			foreach (string s in cbConfiguration.Items)
			{
				if (baseName == DisplayName.GetBaseName(s))
				{
					matchingName = s;
					break;
				}
			}
			if (matchingName != null)
				cbConfiguration.SelectedItem = matchingName;
		}
		private void fillDomains()
		{
			// Only these three combos come from code; the format, price, date, zone and legacy
			// lists come from the designer.
			fillCombo(cbConfiguration, myManager.AllDisplayNames);
			fillCombo(cbTimePeriod, TimePeriod.AllNames);
			fillCombo(cbRange, Range.AllNames);
		}
		/// <summary>
		/// Clearing drops the current selection, so callers select an item again afterwards.
		/// </summary>
		private void fillCombo(System.Windows.Forms.ComboBox combo, string[] domain)
		{
			combo.Items.Clear();
			combo.Items.AddRange(domain);
		}

		/// <summary>
		/// Switching configurations discards unsaved edits: the record is read fresh and every
		/// modified mark is cleared.
		/// </summary>
		private void OnConfigurationChanged(object sender, System.EventArgs e)
		{
			// The decorated display text is passed straight to the manager's Read.
			ConfigurationRecord r = myManager.Read(cbConfiguration.Text);
			WriteToGUI(r);
			clearModifiedMarks();
			setControls();
		}
		private void OnTimePeriodChanged(object sender, System.EventArgs e)
		{
			// Changing the period replaces the aspects with all aspects applicable to the new
			// period, dropping the user's earlier choice.
			TimePeriod timePeriod = TimePeriod.GetByName(cbTimePeriod.Text);
			string[] aspectNames = DataAspect.GetApplicableAspectNames(timePeriod);
			string newAspects = string.Join(", ", aspectNames);
			this.tbAspects.Text = newAspects;
			// May also swap the range list and reset the range to its first item.
			adjustRangeCombo(timePeriod);

			OnAnythingChanged();
		}
		private void OnMinutesPerBarChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnRangeChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnNumberOfRecordsChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnNumberOfDaysChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnFromDateChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnToDateChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnFormatChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnDecimalOutputChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void On4DigitYearChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnLastRecordFirstChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnOutputPathChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		/// <summary>
		/// Every change handler funnels here: mark the record as modified, then recompute control
		/// states.
		/// </summary>
		private void OnAnythingChanged()
		{
			markCurrentRecordModified();
			setControls();
		}
		/// <summary>
		/// Returns the first combo item with the given base name, or null.
		/// </summary>
		private string findDisplayName(string baseName)
		{
			foreach (string displayName in cbConfiguration.Items)
				if (baseName == DisplayName.GetBaseName(displayName))
					return displayName;
			return null;
		}
		/// <summary>
		/// Returns the position of the first combo item with the given base name, or -1.
		/// </summary>
		private int findNameIndex(string baseName)
		{
			for (int i = 0; i < cbConfiguration.Items.Count; ++i)
			{
				string displayName = (string) cbConfiguration.Items[i];
				if (baseName == DisplayName.GetBaseName(displayName))
					return i;
			}
			return -1;
		}
		/// <summary>
		/// Switches the selected item to its "modified" display form, keeping the default mark. It
		/// does nothing while WriteToGUI is running or when the item is already marked.
		/// </summary>
		private void markCurrentRecordModified()
		{
			if (!myCatchChanges)
				return;
				
			// Once the item is marked, later edits skip the rewrite.
			bool alreadyModified = DisplayName.IsModified(cbConfiguration.Text);
			if (alreadyModified)
				return;
			string baseName = DisplayName.GetBaseName(cbConfiguration.Text);
			int index = findNameIndex(baseName);
			// The default mark is read from the current text so that marking as modified keeps it.
			bool isDefault = DisplayName.IsDefault(cbConfiguration.Text);
			// The item is replaced in place rather than removed and re-added, so the sorted combo
			// keeps its selection index stable.
			cbConfiguration.Items[index] = DisplayName.Compose(baseName, isDefault, true);
			return;
		}
		/// <summary>
		/// Clears the modified mark from every item, not just the selected one, so at most one item
		/// was marked before a switch.
		/// </summary>
		private void clearModifiedMarks()
		{
			// Items are rewritten in place; items without a modified mark are left untouched.
			for (int i = 0; i < cbConfiguration.Items.Count; ++i)
			{
				string displayName = (string) cbConfiguration.Items[i];
				if (!DisplayName.IsModified(displayName))
					continue;
				string baseName = DisplayName.GetBaseName(displayName);
				bool isDefault = DisplayName.IsDefault(displayName);
				cbConfiguration.Items[i] = DisplayName.Compose(baseName, isDefault, false);
			}
		}
		/// <summary>
		/// Proposes the first "Configuration N" name not already in the combo, checking N from 1 to
		/// 9999. It compares against display names, so a decorated item doesn't block its base
		/// name.
		/// </summary>
		private string NewConfigurationName()
		{
			// Example: with "Configuration 1" and "Configuration 2" present, the first free name
			// is "Configuration 3".
			const string prefix = "Configuration ";
			for (int i = 1; i < 10000; ++i)
			{
				string candidateResult = prefix + i.ToString();
				if (!cbConfiguration.Items.Contains(candidateResult))
					return candidateResult;
			}
			// Reached only when all 9999 candidates are taken.
			return prefix + "???";
		}
		/// <summary>
		/// Keeps asking until the name is valid or the user cancels. An existing name is
		/// overwritten only after confirmation; declining it abandons the save rather than asking
		/// again.
		/// </summary>
		private void actionSaveAs()
		{
			// The suggested name is passed by ref, so whatever the user typed is shown again after
			// a rejection.
			string newName = NewConfigurationName();
			while (true)
			{
				// A false result means the dialog was cancelled, and nothing is saved.
				if (!InputBox.ExecuteCombo("Save Configuration As", "New configuration name:", myManager.AllBaseNames, ref newName, this))
					return;
				if (DisplayName.IsBaseNameValid(newName))
					break;
				// After this message the loop reopens the dialog with the rejected name.
				MessageBox.Show('\'' + newName + "' is not valid configuration name");
			}

			// The check uses the manager, not the combo, so the decorated display names don't
			// affect it.
			if (myManager.Contains(newName))
			{
				if (InputBox.Confirm("Overwrite configuration '" + newName + "'?", "Configuration already exists"))
					SaveExistingConfiguration(newName);
				return;
			}

			SaveNewConfiguration(newName);
		}
		private void actionSave()
		{
			// The decorations are stripped, since the manager stores plain names.
			string baseName = DisplayName.GetBaseName(cbConfiguration.Text);
			string msg = "Save changes to configuration " + baseName + "?";
			bool save = InputBox.Confirm(msg, "");
			if (save)
				SaveExistingConfiguration(baseName);
		}
		private void actionSetAsDefault()
		{
			string baseName = DisplayName.GetBaseName(cbConfiguration.Text);
			// The change is saved at once, then reload selects the new default, which is the
			// configuration just chosen.
			myManager.SetDefault(baseName);
			myManager.Save();
			reload();
		}
		private void actionDelete()
		{
			string baseName = DisplayName.GetBaseName(cbConfiguration.Text);
			string msg = "Delete configuration " + baseName + "?";
			bool delete = InputBox.Confirm(msg, "");
			if (delete)
			{
				int index = findNameIndex(baseName);
				// Chooses the next item to show after deletion: the following one, or the previous
				// one when the last item is deleted. If the deleted item is the only one, the
				// index is -1 and the lookup throws.
				int nextIndex = index < (cbConfiguration.Items.Count - 1) ? index + 1 : index - 1;
				// The next item's text is read before deletion, because reload rebuilds the combo.
				// Example: with A, B and C, deleting C (index 2 of 3) selects B.
				string nextItem = cbConfiguration.Items[nextIndex].ToString();
				// The deletion is saved at once; reload then shows the neighbouring configuration.
				myManager.Delete(baseName);
				myManager.Save();
				reload(nextItem);
			}
		}
		/// <summary>
		/// The busy state is set before logging so that the controls are locked for the whole run.
		/// On success it is cleared by the BusyChanged event, not here; only a synchronous failure
		/// resets it directly.
		/// </summary>
		private void actionExport()
		{
			try
			{
				// Set inside the try, so any exception below, including from ReadFromGUI, still
				// reaches the reset in the catch.
				SetBusy(true);
				ConfigurationRecord cfg = ReadFromGUI();
				string[] text = cfg.GetDescriptionArray();
				myDataExportProcessor.WriteInfo("========================================================");
				myDataExportProcessor.WriteInfo("Requested data export:");
				foreach (string line in text)
					myDataExportProcessor.WriteInfo("    " + line);
				myDataExportProcessor.WriteInfo("--------------------------------------------------------");
				// The start time is logged in UTC, matching the completion line written by the
				// BusyChanged handler.
				myDataExportProcessor.WriteInfo("Export started (UTC " + DateTime.UtcNow.ToString() + ")");
				// Completion is reported later through BusyChanged, which restores the controls.
				myDataExportProcessor.Export(cfg);
			}
			catch (Exception e)
			{
				myDataExportProcessor.WriteInfo("Export Failed: " + e.Message);
				SetBusy(false);
			}
		}
		private void actionCancel()
		{
			try
			{
				myDataExportProcessor.WriteInfo("Canceling export...");
				// Only requests cancellation; the busy state clears when the processor raises
				// BusyChanged.
				myDataExportProcessor.Cancel();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Data Export Cancel Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Overwrite is done as delete followed by insert under the same name.
		/// </summary>
		private void SaveExistingConfiguration(string cfgName)
		{
			// The delete is not saved on its own; the Save inside SaveNewConfiguration persists
			// both the delete and the insert.
			myManager.Delete(cfgName);
			SaveNewConfiguration(cfgName);
		}
		private void SaveNewConfiguration(string cfgName)
		{
			// The record is built from the controls as they stand, so unsaved edits are what get
			// stored.
			ConfigurationRecord r = ReadFromGUI();
			r.Name = cfgName;
			myManager.Insert(r);
			myManager.Save();
			// Reloading rebuilds the combo, which also drops the modified mark.
			reload(cfgName);
		}
		private void reload()
		{
			// Selects the manager's current default configuration.
			reload(myManager.GetDefault().Name);
		}
		/// <summary>
		/// Rebuilds all the combos from the manager and selects the active record by composing its
		/// display name with no modified mark. This matches what fillDomains just loaded.
		/// </summary>
		private void reload(string activeCfg)
		{
			fillDomains();
			ConfigurationRecord r = myManager.Read(activeCfg);
			string displayCfg = DisplayName.Compose(r.Name, myManager.IsDefault(r.Name), false);
			cbConfiguration.SelectedItem = displayCfg;
			// WriteToGUI selects the configuration again by base name, and the final setControls
			// refreshes buttons for the unmarked item.
			WriteToGUI(r);
			setControls();
		}
		/// <summary>
		/// Deletes and saves without rebuilding the combos, unlike actionDelete, which reloads.
		/// </summary>
		private void DeleteConfiguration(string cfgName)
		{
			myManager.Delete(cfgName);
			myManager.Save();
			clearModifiedMarks();
			setControls();
		}
		private void btnSaveAs_Click(object sender, System.EventArgs e)
		{
			actionSaveAs();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			actionSave();
		}

		private void btnSetAsDefault_Click(object sender, System.EventArgs e)
		{
			actionSetAsDefault();
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			actionDelete();
		}
		private void btnAspects_Click(object sender, System.EventArgs e)
		{
			// Splits the current text into trimmed names. Example: "A, C" with applicable names A,
			// B, C gives selected indexes 0 and 2.
			string selectedStr = this.tbAspects.Text;

			string[] selectedTxts = selectedStr.Split(',');
			for (int i = 0; i < selectedTxts.Length; i++)
				selectedTxts[i] = selectedTxts[i].Trim();

			string[] txts = DataAspect.GetApplicableAspectNames(TimePeriod.GetByName(cbTimePeriod.Text));
			int[] selectedIdxs = new int[selectedTxts.Length];
			for (int i = 0; i < selectedTxts.Length; i++)
			{
				// Names not applicable to the current period stay at -1.
				selectedIdxs[i] = -1;
				for (int j = 0; j < txts.Length; j++)
				{
					if (selectedTxts[i] == txts[j])
					{
						selectedIdxs[i] = j;
						break;
					}
				}
			}

			// An empty result leaves the aspects unchanged, so this dialog can't set the list to
			// no aspects.
			int[] resultIdxs = DalleZo.Utility.InputBox.ChooseMulti("Choose Aspects", txts, selectedIdxs, this);
			string[] resultTxts = new string[resultIdxs.Length];
			if (resultTxts.Length == 0)
				return;
			for (int i = 0; i < resultTxts.Length; i++)
				resultTxts[i] = txts[resultIdxs[i]];

			string resultTxt = String.Join(", ", resultTxts);
			// An unchanged selection leaves the configuration unmarked.
			if (selectedStr == resultTxt)
				return;

			this.tbAspects.Text = resultTxt;
			OnAnythingChanged();
		}
		private void btnOutputPath_Click(object sender, System.EventArgs e)
		{
			string cur = cbOutputPath.Text;
			// The dialog opens at the current path.
			this.folderBrowserDialog1.SelectedPath = cur;
			DialogResult ret = folderBrowserDialog1.ShowDialog(this);
			// Only an OK result with a different folder changes the path and marks the
			// configuration modified.
			if (ret == DialogResult.OK && folderBrowserDialog1.SelectedPath != cur)
			{
				this.cbOutputPath.Text = folderBrowserDialog1.SelectedPath;
				cbOutputPath.UpdateLruItems();
				OnAnythingChanged();
			}
		}
		
		private void miFileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// During an automatic export the prompt is skipped, so an unattended run can close without
		/// user input and pending edits are dropped.
		/// </summary>
		private void DataExportForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (IsAutoExport)
				return;
			// An unmodified configuration closes without a prompt.
			if (DisplayName.IsModified(cbConfiguration.Text)) // current configuration modified
			{
				string baseName = DisplayName.GetBaseName(cbConfiguration.Text);
                string formatFileName = "Save changes to " + baseName + "?";
				DialogResult dr = MessageBox.Show(formatFileName, "Data Export", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (dr == DialogResult.Yes)
				{
					// Saves under the base name and then lets the close go on.
					SaveExistingConfiguration(baseName);
				}
				else if (dr == DialogResult.No)
				{
					// Ignore changes on form closing
				}
				else
					e.Cancel = true; // on Cancel do not close the form
			}
		}

		private void OnSymbolsChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		#endregion Configuration Management

		/// <summary>
		/// The Load submenu is rebuilt each time it opens so that it reflects configurations saved
		/// or deleted since it was last shown.
		/// </summary>
		private void miConfiguration_Popup(object sender, System.EventArgs e)
		{
			// Each entry carries a display name, which OnLoadConfiguration reads back from the
			// item's Text.
			miConfigurationLoad.MenuItems.Clear();
			string[] an = myManager.AllDisplayNames;
			foreach (string displayName in an)
				miConfigurationLoad.MenuItems.Add(new MenuItem(displayName, new EventHandler(this.OnLoadConfiguration)));
		}

		private void OnLoadConfiguration(object source, EventArgs e)
		{
			// Unlike OnConfigurationChanged, this leaves existing modified marks in place.
			string displayName = ((System.Windows.Forms.MenuItem) source).Text;
			cbConfiguration.SelectedItem = displayName;
			WriteToGUI(myManager.Read(displayName));
			setControls();
		}

		private void miConfigurationSetAsDefault_Click(object sender, System.EventArgs e)
		{
			actionSetAsDefault();
		}

		private void miConfigurationSave_Click(object sender, System.EventArgs e)
		{
			actionSave();
		}

		private void miConfigurationSaveAs_Click(object sender, System.EventArgs e)
		{
			actionSaveAs();
		}

		private void miConfigurationDelete_Click(object sender, System.EventArgs e)
		{
			actionDelete();
		}

		private void btnExport_Click(object sender, System.EventArgs e)
		{
			actionExport();
		}

		private void miFileExport_Click(object sender, System.EventArgs e)
		{
			actionExport();
		}
		/// <summary>
		/// Returns the shared route map, which ProcessEnablements passes to the enablement query.
		/// </summary>
		public static RouteMap GetRouteMap()	{ return CommonRouteMap.GetRouteMap(); }

		/// <summary>
		/// Returns false if user parameters can't be initialised, the user is invalid, the service
		/// is offline, or the login dialog is cancelled.
		/// </summary>
		private static bool ProcessEnablements()
		{
			if (!DalleZo.Avalanche.EnablementsHandler.Instance.InitializeUserParameters())
				return false;
			while (true)
			{
				DalleZo.Avalanche.EnablementsHandler.EnablementsResult ret
					= DalleZo.Avalanche.EnablementsHandler.Instance.GetEnablements(null, false, true, GetRouteMap());
				if (ret == DalleZo.Avalanche.EnablementsHandler.EnablementsResult.UserInvalid || ret == DalleZo.Avalanche.EnablementsHandler.EnablementsResult.Offline)
					return false;
				else if (ret == DalleZo.Avalanche.EnablementsHandler.EnablementsResult.UserInvalidRetry)
				{
					// On a retryable invalid user the login dialog is shown and the query repeats;
					// any other result ends the loop as success.
					if (!DalleZo.Avalanche.EnablementsHandler.Instance.InvokeLoginDialog())
						return false;
					else
						continue;
				}
				else
					break;
			}
			return true;
		}

		/// <summary>
		/// The list follows new messages only when the last line was already selected (or the list
		/// was empty), so a user scrolled back to earlier lines is not jumped to the end.
		/// </summary>
		private void DisplayMessage(string message)
		{
			// The test is done before adding, since the add changes Items.Count.
			bool atEnd = lbStatus.Items.Count == 0 || lbStatus.SelectedIndex == lbStatus.Items.Count - 1;
			lbStatus.Items.Add(message);
			if (atEnd)
				lbStatus.SelectedIndex = lbStatus.Items.Count - 1;
		}

		#region Export Event Handlers
		/// <summary>
		/// Each processor message is appended to the status list.
		/// </summary>
		private void myDataExportProcessor_Info(string message)
		{
			DisplayMessage(message);
		}
		#endregion Export Event Handlers

		private void clearStatus()
		{
			lbStatus.Items.Clear();
		}
		private void copyStatus()
		{
			// Every line, including the last, ends with CRLF.
			StringBuilder content = new StringBuilder();
			for (int i = 0; i < lbStatus.Items.Count; i++)
			{
				content.Append(lbStatus.Items[i]);
				content.Append("\r\n");
			}
			try
			{
				ClipboardWrapper.SetDataObject(content.ToString());
			}
			catch (ClipboardException)
			{
				// A clipboard failure shows the shared exchange error dialog instead of throwing.
				DalleZo.Avalanche.DataExchange.DataExchangeExceptionDialog.Execute(this);
			}
		}
		private void OnClearStatus(object sender, System.EventArgs e)
		{
			clearStatus();
		}

		private void OnCopyStatus(object sender, System.EventArgs e)
		{
			copyStatus();
		}
		/// <summary>
		/// Status list context menu: Clear empties the list and Copy puts all lines on the
		/// clipboard.
		/// </summary>
		private ContextMenu CreateStatusCM()
		{
			MenuItem mi0 = new MenuItem("Clear", new System.EventHandler(OnClearStatus));
			MenuItem mi1 = new MenuItem("Copy", new System.EventHandler(OnCopyStatus));
			return new ContextMenu(new MenuItem[] { mi0, mi1 });
		}

		#region Export Event Handlers
		/// <summary>
		/// The form closes only after the processor is released, so an automatic run ends right
		/// after the completion message is logged.
		/// </summary>
		private void myDataExportProcessor_BusyChanged(object sender, System.EventArgs e)
		{
			// The form follows the processor's busy state; the completion line is logged whenever
			// busy clears, including after a cancel.
			SetBusy(myDataExportProcessor.IsBusy);
			if (!myDataExportProcessor.IsBusy)
			{
				myDataExportProcessor.WriteInfo("Export completed (UTC " + DateTime.UtcNow.ToString() + ")");
				if (IsAutoExport)
				{
					// The processor is released before Close, so the later Dispose finds nothing
					// left to release.
					deinitProcessor();
					Close();
				}
			}
		}
		#endregion Export Event Handlers

		private void SetBusy(bool isBusy)
		{
			if (isBusy)
			{
				// Export is hidden and Cancel is shown in its place, since they share bounds.
				this.btnCancel.Visible = true;
				this.btnExport.Visible = false;

				// Labels, the status list and Cancel stay enabled so the log can be read and the
				// export stopped while busy.
				foreach (Control c in this.Controls)
					if (c != btnCancel && c != lbStatus && !(c is System.Windows.Forms.Label))
						c.Enabled = false;
				// Menus are locked as well, so no export or configuration change can start
				// mid-run.
				this.miFileExport.Enabled = false;
				this.miConfiguration.Enabled = false;
				this.Text = "DataExport - Busy";
			}
			else
			{
				this.btnExport.Visible = true;
				this.btnCancel.Visible = false;
				foreach (Control c in this.Controls)
					if (c != btnCancel && c != lbStatus && !(c is System.Windows.Forms.Label))
						c.Enabled = true;
				// Restoring everything to enabled would undo the format-dependent disabling;
				// setControls reapplies it.
				setControls();
				this.miFileExport.Enabled = true;
				this.miConfiguration.Enabled = true;
				// After a run, focus returns to the symbols box.
				this.cbSymbols.Select();
				this.Text = "DataExport";
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			actionCancel();
		}

		/// <summary>
		/// Any argument beginning with "/g" turns on automatic export. Unlike IsMagic, this reads
		/// myArgv without a null check.
		/// </summary>
		bool IsAutoExport
		{
			get
			{
				// A prefix match: "/g" and any longer argument starting with it, such as "/go",
				// count.
				foreach (string arg in myArgv)
					if (arg.StartsWith("/g"))
						return true;
				return false;
			}
		}
		bool IsConnected
		{
			get
			{
				// Reads the processor directly, so it needs initProcessor to have run.
				return myDataExportProcessor.ConnectionStatus == EConnectionStatus.Connected;
			}
		}

		/// <summary>
		/// The event arguments are ignored; IsConnected rereads the processor's status.
		/// </summary>
		private void myDataExportProcessor_ConnectionStatusChanged(IConnectionStatus source, EConnectionStatus status)
		{
			if (IsConnected)
				OnConnected();
		}
		/// <summary>
		/// Called both after loading and on each connection change, so an automatic export starts
		/// whichever happens last: the form load or the feed connecting.
		/// </summary>
		private void OnConnected()
		{
			// Exports only when both conditions hold.
			if (IsAutoExport && IsConnected)
				actionExport();
		}

		#region AddSymbols
		private void btnAddSymbols_Click(object sender, System.EventArgs e)
		{
			// Expired contracts are offered when the checkbox is enabled, meaning daily or longer
			// periods, whether or not it is checked.
			bool includeExpired = this.chkExpiredContracts.Enabled;
			// The picker opens just below the symbols box and uses the processor's kit.
			string[] choice = SymbolChoice.Choose(
				this.myDataExportProcessor.Kit,
				this,
				new Point(this.cbSymbols.Left, this.cbSymbols.Bottom),
				new SymbolName(""),
				true, false, true, includeExpired);

			// A cancelled or empty choice leaves the symbols unchanged.
			if (choice == null || choice.Length == 0)
				return;
			string res;
			// Example: text "A,B" and choice C give "A,B,C"; setting Text fires OnSymbolsChanged,
			// which marks the configuration modified.
			if (cbSymbols.Text.Trim().Length == 0)
				res = String.Join(",", choice);
			else
			{
				// New symbols are appended to the existing comma-separated text without removing
				// duplicates.
				ArrayList al = new ArrayList(cbSymbols.Text.Split(','));
				al.AddRange(choice);
				res = String.Join(",", (string[])al.ToArray(typeof(string)));
			}

			cbSymbols.Text = res;
			// The combined symbol list joins the recent items.
			cbSymbols.UpdateLruItems();
		}
		#endregion AddSymbols

		#region Command Line
		private string ComposeCurrentCommandLine(bool useNewLines)
		{
			// The line is built from the controls as they stand, not from the stored record.
			ConfigurationRecord r = ReadFromGUI();
			string[] args = r.ComposeCommandLineArgs();
			if (useNewLines)
				return string.Join("\r\n", args);
			else
				return string.Join(" ", args);
		}

		private void OnPriceFormatChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		private void OnDateFormatChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		private void OnWriteHeaderChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		private void OnExportEmptyDataChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		private void miCommandLine_Description_Click(object sender, System.EventArgs e)
		{
			// The manager's switch text is shown with the "/g" switch added at the end.
			string text = ConfigurationManager.CommandLineSwitches + "/g - Execute export and exit\n";
			MessageBox.Show(text, "Command Line Switches");
		}
		private void miCommandLine_ShowCurrent_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(ComposeCurrentCommandLine(true), "Current Command Line Arguments");
		}
		private void miCommandLine_CopyCurrent_Click(object sender, System.EventArgs e)
		{
			try
			{
				// " /g" is appended so that the copied line exports and exits when run.
				ClipboardWrapper.SetDataObject(ComposeCurrentCommandLine(false) + " /g");
			}
			catch (ClipboardException)
			{
				DalleZo.Avalanche.DataExchange.DataExchangeExceptionDialog.Execute(this);
			}
		}

		#endregion Command Line

		#region Help
		private void miSymbolWildcards_Format_Click(object sender, System.EventArgs e)
		{
			// Shows the processor's help text on symbol wildcard syntax.
			MessageBox.Show(DataExportProcessor.SymbolWildcardsDescription, "Symbol Wildcards");
		}
		private void miSymbolWildcards_Categories_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(DataExportProcessor.SymbolCategoryNames, "Symbol Categories");
		}
		#endregion Help

		#region LegacyExportFormat
		private void OnLegacyAspectChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		private void OnConvert32to16Changed(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
		#endregion LegacyExportFormat

		private void OnExpiredContractsChanged(object sender, System.EventArgs e)
		{
			this.OnAnythingChanged();
		}

		private void OnTimeDisplayZoneChanged(object sender, System.EventArgs e)
		{
			this.OnAnythingChanged();
		}
	}
}
