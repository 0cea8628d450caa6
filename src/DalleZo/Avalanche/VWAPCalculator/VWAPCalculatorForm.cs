/*
 * A fixed-size, top-most dialog collects a symbol, a start and end time, and optional size and
 * price limits. It then asks the local kit for an IVWAPCalc and shows that calculator's result as
 * a value and a size. The symbol box takes suggestions from the shared SymbolsAutoComplete service
 * and lists from the toolbar's shared symbol history, so the form subscribes to both singletons
 * and detaches in Dispose. The kit and deserialization constructors build the controls first and
 * run CommonInit after, because it sets control values and attaches handlers. The calculator's
 * progress events drive the status strip, and its reference is released on the next run, after
 * finish and on close.
 */
namespace DalleZo.Avalanche.VWAPCalculator
{
	using System.Collections;
	using System.Runtime.Serialization;
	using System.ComponentModel;
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DalleZo.Avalanche.KitSupport;
	using DalleZo.Avalanche.SymbolChoice;
	using UtilityLibrary.WinControls;
	using DalleZo.Avalanche.VWAPCalc;
	using UtilityLibrary;
	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.Toolbars;
	using DalleZo.Utility;
	using LorleZo;
	using System.Resources;

	/// <summary>
	/// Serialization goes through GetObjectData and the (SerializationInfo, StreamingContext)
	/// constructor, and the only entry written or read is "Symbol".
	/// </summary>
	[Serializable]
	public class VWAPCalculatorForm : AvalancheFormBase, ISerializable
	{
		/// <summary>
		/// Owns the ErrorProvider and ToolTip created in InitializeComponent; Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip myToolTip;
		private UtilityLibrary.WinControls.AutoCompleteTextBox cbSymbolEntry;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnSymbolLookup;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button CalculateBtn;
		private System.Windows.Forms.Button CancelBtn;
		private System.Windows.Forms.Button ResetBtn;
		private System.Windows.Forms.Button CloseBtn;

		private System.Windows.Forms.CheckBox chkMinimumSize;
		private System.Windows.Forms.NumericUpDown udMaximumSize;
		private System.Windows.Forms.CheckBox chkMaximumSize;
		private System.Windows.Forms.NumericUpDown udMinimumSize;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.TextBox txtMaximumPrice;
		private System.Windows.Forms.CheckBox chkMaximumPrice;
		private System.Windows.Forms.TextBox txtMinimumPrice;
		private System.Windows.Forms.CheckBox chkMinimumPrice;
		private System.Windows.Forms.TextBox CalculateText;
		private System.Windows.Forms.DateTimePicker dtpStartTime;
		private System.Windows.Forms.DateTimePicker dtpEndTime;
		private System.Collections.ArrayList txtSymbolEntryDataSource;
		private System.Windows.Forms.ErrorProvider myErrorProvider;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;

		/// <summary>
		/// True while OnAutoCompleteSearchDone is attached to the shared autocomplete instance. It
		/// is set by the first query in a lookup mode, cleared by Escape, and read by Dispose to
		/// decide whether to detach.
		/// </summary>
		bool mySubscribedToACEvents = false;
		/// <summary>
		/// Progress updates counted since the last finished update; OnVWAPCalcUpdate reads it at
		/// finish and resets it.
		/// </summary>
		int symbolDoesNotExist = 0;
		/// <summary>
		/// The calculator for the current run, or null when idle. Only DestroyCalc clears it, after
		/// dropping its reference count.
		/// </summary>
		IVWAPCalc myCalc = null;
		/// <summary>
		/// Written only by the public SaveLastSymbol, so Escape restores an empty box until that
		/// method has been called.
		/// </summary>
		private string myLastSymbol = "";
		private FormatDefinition myFormatDef = null;

		/// <summary>
		/// Builds the controls only. No kit is created and CommonInit does not run, so the pickers,
		/// tooltips and symbol-box handlers stay at their designer state.
		/// </summary>
		public VWAPCalculatorForm()
		{
			InitializeComponent();
		}

		#region Avalanche-specific creation/init code

		/// <summary>
		/// The local kit is created before the controls exist, and CommonInit must follow
		/// InitializeComponent because it writes to the pickers and the symbol box.
		/// </summary>
		public VWAPCalculatorForm(Kit kit, FormTemplate template)
		{
			CreateLocalKit(kit);
			myTemplate = template;

			Caption = "VWAP Calculator";

			InitializeComponent();
			CommonInit();
		}
		/// <summary>
		/// Shared by the kit and deserialization constructors. It subscribes this form to the
		/// toolbar history's Changed event, which Dispose undoes.
		/// </summary>
		void CommonInit()
		{
			// Seconds are cut so both pickers start on a whole minute. The one-minute default span
			// passes the start-before-end check.
			DateTime now = DateTime.Now;
			now = now.AddSeconds(-now.Second);
			dtpEndTime.Value = now;
			dtpStartTime.Value = now.AddMinutes(-1);

			myToolTip.SetToolTip(cbSymbolEntry, "Right-Click the arrow to choose Lookup Mode");
			myToolTip.SetToolTip(btnSymbolLookup, "Symbol Search");
			
			cbSymbolEntry.TextChangedByUser += new EventHandler(this.SymbolEntry_TextChangedByUser);
			cbSymbolEntry.EnterKeyPressed += new EventHandler(this.SymbolEntry_EnterPressed);
			cbSymbolEntry.KeyPress += new KeyPressEventHandler(this.SymbolEntry_TextboxKeyPressed);
			cbSymbolEntry.RightButtonArrowClick += new EventHandler(this.SymbolEntry_RightButtonArrowClick);
			
			// Copies the shared service's current mode, replacing the designer's -1, so queries in
			// SymbolEntry_TextChangedByUser follow that setting.
			cbSymbolEntry.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
			// The box shares the toolbar's symbol history. SymbolHistory_Changed keeps it in step,
			// and Dispose must remove that handler, or the shared history keeps this form alive.
			cbSymbolEntry.MRUHistory = ToolbarBuilder.SymbolHistory.CompleteHistory;
			
			ToolbarBuilder.SymbolHistory.Changed += new LorleZo.StringHistoryChangedEventHandler(this.SymbolHistory_Changed);
		}

		/// <summary>
		/// Assigns, rather than adds, the shared SearchTypeChanged callback, so the form that
		/// opened the settings most recently is the one told of a mode change. The popup anchor is
		/// 12 pixels left of the box's right edge at its bottom; for a 210 by 22 box that is (198,
		/// 22).
		/// </summary>
		private void SymbolEntry_RightButtonArrowClick(object sender, EventArgs e)
		{
			SymbolsAutoComplete.Instance.SearchTypeChanged = new VoidFunction(OnACSearchTypeChanged);
			SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(sender as Control, new Point(((Control)sender).Width - 12, ((Control)sender).Height));
		}

		private void OnACSearchTypeChanged()
		{
			cbSymbolEntry.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
			
			// Re-queries after a mode change. An empty box is skipped because an empty query would
			// list every symbol.
			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0 && cbSymbolEntry.Text.Length > 0) // empty string would return all symbols
				SymbolEntry_TextChangedByUser(null, null);
		}
		
		/// <summary>
		/// Both flags are ignored, and the box always receives the complete history.
		/// </summary>
		private void SymbolHistory_Changed(StringHistory source, bool mruChanged, bool histChanged)
		{
			cbSymbolEntry.MRUHistory = source.CompleteHistory;
		}
		
		/// <summary>
		/// Only search modes above 0 query. Answers arrive asynchronously through
		/// OnAutoCompleteSearchDone, which filters out stale ones.
		/// </summary>
		private void SymbolEntry_TextChangedByUser(object sender, EventArgs e)
		{
			//make symbols retrieval
			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0)
			{
				// Subscribes once to the shared autocomplete service. The flag keeps repeated
				// keystrokes from adding duplicate handlers.
				if (!mySubscribedToACEvents)
				{
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone += new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(this.OnAutoCompleteSearchDone);
					mySubscribedToACEvents = true;
				}

				// The raw box text is queried, and the box upper-cases what is typed.
				SymbolsAutoComplete.Instance.AddQuery((cbSymbolEntry.Text));

			}
		}

		/// <summary>
		/// Enter starts a calculation directly. Focus moves to the button first, so the symbol box
		/// is left before the run.
		/// </summary>
		private void SymbolEntry_EnterPressed(object sender, EventArgs e)
		{
			CalculateBtn.Focus();
			OnCalculateBtnClicked(null, null);
		}

		private void SymbolEntry_TextboxKeyPressed(object sender, KeyPressEventArgs e)
		{
			// Escape drops the autocomplete subscription and restores the last saved symbol.
			if (e.KeyChar == 27)
			{
				if (mySubscribedToACEvents)
				{
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(this.OnAutoCompleteSearchDone);
					mySubscribedToACEvents = false;
				}

				// Restores whatever SaveLastSymbol stored, which is an empty string if it was
				// never called.
				RevertToLastSymbol();
			}
		}

		// Called when deserializing
		public VWAPCalculatorForm(SerializationInfo info, StreamingContext context)
		{
			// Deserialization expects the Kit under the key typeof(Kit) in the streaming context
			// dictionary. Only the symbol text is persisted.
			IDictionary contextValues = (IDictionary)context.Context;
			CreateLocalKit((Kit)contextValues[typeof(Kit)]);

			InitializeComponent();
			Caption = "VWAP Calculator";

			// The saved text is restored before CommonInit attaches the symbol-box handlers.
			// Unlike the kit constructor, this path does not assign myTemplate.
			cbSymbolEntry.Text = (String) info.GetValue("Symbol", typeof(String));
			CommonInit();
		}

		/// <summary>
		/// Times, size and price limits and the last result are not persisted.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Symbol", cbSymbolEntry.Text);
		}

		/// <summary>
		/// Tells the template first, then removes this form's handlers from the shared history and,
		/// if still attached, from the autocomplete service, before the components are freed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{

			if (disposing)
				GC.SuppressFinalize(this);

			if (disposing)
			{
				VWAPCalculatorTemplate.Instance.NotifyFormDisposed();
				ToolbarBuilder.SymbolHistory.Changed -= new LorleZo.StringHistoryChangedEventHandler(this.SymbolHistory_Changed);
				if (mySubscribedToACEvents)
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(this.OnAutoCompleteSearchDone);
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Initialize Components

		/// <summary>
		/// Designer layout. The Cancel button and the four limit inputs start disabled, both size
		/// spinners accept up to 100,000,000, both price boxes start as "0.0", and CloseBtn doubles
		/// as the form's CancelButton.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(VWAPCalculatorForm));
			this.CloseBtn = new System.Windows.Forms.Button();
			this.cbSymbolEntry = new UtilityLibrary.WinControls.AutoCompleteTextBox();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.ResetBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.CalculateBtn = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.CalculateText = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.txtMaximumPrice = new System.Windows.Forms.TextBox();
			this.chkMaximumPrice = new System.Windows.Forms.CheckBox();
			this.txtMinimumPrice = new System.Windows.Forms.TextBox();
			this.chkMinimumPrice = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.udMaximumSize = new System.Windows.Forms.NumericUpDown();
			this.chkMaximumSize = new System.Windows.Forms.CheckBox();
			this.udMinimumSize = new System.Windows.Forms.NumericUpDown();
			this.chkMinimumSize = new System.Windows.Forms.CheckBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.dtpEndTime = new System.Windows.Forms.DateTimePicker();
			this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
			this.label10 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.btnSymbolLookup = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.myErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.statusStrip.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udMaximumSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udMinimumSize)).BeginInit();
			this.groupBox5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.myErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// CloseBtn
			// 
			this.CloseBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CloseBtn.Location = new System.Drawing.Point(248, 341);
			this.CloseBtn.Name = "CloseBtn";
			this.CloseBtn.Size = new System.Drawing.Size(72, 23);
			this.CloseBtn.TabIndex = 10;
			this.CloseBtn.Text = "Close";
			this.CloseBtn.UseVisualStyleBackColor = true;
			this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
			// 
			// cbSymbolEntry
			// 
			this.cbSymbolEntry.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.cbSymbolEntry.Location = new System.Drawing.Point(68, 19);
			this.cbSymbolEntry.LookupList = null;
			this.cbSymbolEntry.LookupMode = -1;
			this.cbSymbolEntry.MRUHistory = null;
			this.cbSymbolEntry.Name = "cbSymbolEntry";
			this.cbSymbolEntry.SelectionLength = 0;
			this.cbSymbolEntry.SelectionStart = 0;
			this.cbSymbolEntry.Size = new System.Drawing.Size(210, 22);
			this.cbSymbolEntry.TabIndex = 1;
			this.cbSymbolEntry.UseInToolbar = false;
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
		this.toolStripProgressBar,
		this.toolStripStatusLabel});
			this.statusStrip.Location = new System.Drawing.Point(0, 369);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(327, 22);
			this.statusStrip.SizingGrip = false;
			this.statusStrip.TabIndex = 11;
			// 
			// toolStripProgressBar
			// 
			this.toolStripProgressBar.Name = "toolStripProgressBar";
			this.toolStripProgressBar.Size = new System.Drawing.Size(320, 16);
			this.toolStripProgressBar.Visible = false;
			// 
			// toolStripStatusLabel
			// 
			this.toolStripStatusLabel.Name = "toolStripStatusLabel";
			this.toolStripStatusLabel.Size = new System.Drawing.Size(39, 17);
			this.toolStripStatusLabel.Text = "Ready";
			// 
			// ResetBtn
			// 
			this.ResetBtn.Location = new System.Drawing.Point(169, 341);
			this.ResetBtn.Name = "ResetBtn";
			this.ResetBtn.Size = new System.Drawing.Size(72, 23);
			this.ResetBtn.TabIndex = 9;
			this.ResetBtn.Text = "Reset";
			this.ResetBtn.UseVisualStyleBackColor = true;
			this.ResetBtn.Click += new System.EventHandler(this.OnResetBtnClicked);
			// 
			// CancelBtn
			// 
			this.CancelBtn.Enabled = false;
			this.CancelBtn.Location = new System.Drawing.Point(88, 341);
			this.CancelBtn.Name = "CancelBtn";
			this.CancelBtn.Size = new System.Drawing.Size(72, 23);
			this.CancelBtn.TabIndex = 8;
			this.CancelBtn.Text = "Cancel";
			this.CancelBtn.UseVisualStyleBackColor = true;
			this.CancelBtn.Click += new System.EventHandler(this.OnCancelCalculate);
			// 
			// CalculateBtn
			// 
			this.CalculateBtn.Location = new System.Drawing.Point(9, 341);
			this.CalculateBtn.Name = "CalculateBtn";
			this.CalculateBtn.Size = new System.Drawing.Size(72, 23);
			this.CalculateBtn.TabIndex = 7;
			this.CalculateBtn.Text = "Calculate";
			this.CalculateBtn.UseVisualStyleBackColor = true;
			this.CalculateBtn.Click += new System.EventHandler(this.OnCalculateBtnClicked);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.CalculateText);
			this.groupBox4.Location = new System.Drawing.Point(19, 286);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(286, 49);
			this.groupBox4.TabIndex = 6;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Calculate";
			// 
			// CalculateText
			// 
			this.CalculateText.Location = new System.Drawing.Point(6, 18);
			this.CalculateText.Name = "CalculateText";
			this.CalculateText.ReadOnly = true;
			this.CalculateText.Size = new System.Drawing.Size(223, 21);
			this.CalculateText.TabIndex = 0;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.txtMaximumPrice);
			this.groupBox3.Controls.Add(this.chkMaximumPrice);
			this.groupBox3.Controls.Add(this.txtMinimumPrice);
			this.groupBox3.Controls.Add(this.chkMinimumPrice);
			this.groupBox3.Location = new System.Drawing.Point(19, 214);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(286, 71);
			this.groupBox3.TabIndex = 5;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Price Range";
			// 
			// txtMaximumPrice
			// 
			this.txtMaximumPrice.Enabled = false;
			this.txtMaximumPrice.Location = new System.Drawing.Point(116, 42);
			this.txtMaximumPrice.Name = "txtMaximumPrice";
			this.txtMaximumPrice.Size = new System.Drawing.Size(91, 21);
			this.txtMaximumPrice.TabIndex = 3;
			this.txtMaximumPrice.Text = "0.0";
			this.txtMaximumPrice.WordWrap = false;
			this.txtMaximumPrice.Validating += new System.ComponentModel.CancelEventHandler(this.OnTxtMaximumPriceValidating);
			// 
			// chkMaximumPrice
			// 
			this.chkMaximumPrice.AutoSize = true;
			this.chkMaximumPrice.Location = new System.Drawing.Point(6, 44);
			this.chkMaximumPrice.Name = "chkMaximumPrice";
			this.chkMaximumPrice.Size = new System.Drawing.Size(100, 17);
			this.chkMaximumPrice.TabIndex = 2;
			this.chkMaximumPrice.Text = "Maximum Price:";
			this.chkMaximumPrice.UseVisualStyleBackColor = true;
			this.chkMaximumPrice.CheckedChanged += new System.EventHandler(this.OnChkMaximumPriceChanged);
			// 
			// txtMinimumPrice
			// 
			this.txtMinimumPrice.Enabled = false;
			this.txtMinimumPrice.Location = new System.Drawing.Point(116, 16);
			this.txtMinimumPrice.Name = "txtMinimumPrice";
			this.txtMinimumPrice.Size = new System.Drawing.Size(91, 21);
			this.txtMinimumPrice.TabIndex = 1;
			this.txtMinimumPrice.Text = "0.0";
			this.txtMinimumPrice.WordWrap = false;
			this.txtMinimumPrice.Validating += new System.ComponentModel.CancelEventHandler(this.OnTxtMinimumPriceValidating);
			// 
			// chkMinimumPrice
			// 
			this.chkMinimumPrice.AutoSize = true;
			this.chkMinimumPrice.Location = new System.Drawing.Point(5, 18);
			this.chkMinimumPrice.Name = "chkMinimumPrice";
			this.chkMinimumPrice.Size = new System.Drawing.Size(97, 17);
			this.chkMinimumPrice.TabIndex = 0;
			this.chkMinimumPrice.Text = "Minimum Price:";
			this.chkMinimumPrice.UseVisualStyleBackColor = true;
			this.chkMinimumPrice.CheckedChanged += new System.EventHandler(this.OnChkMinimumPriceChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.udMaximumSize);
			this.groupBox2.Controls.Add(this.chkMaximumSize);
			this.groupBox2.Controls.Add(this.udMinimumSize);
			this.groupBox2.Controls.Add(this.chkMinimumSize);
			this.groupBox2.Location = new System.Drawing.Point(19, 136);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(286, 78);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Size Range";
			// 
			// udMaximumSize
			// 
			this.udMaximumSize.Enabled = false;
			this.udMaximumSize.Location = new System.Drawing.Point(100, 43);
			this.udMaximumSize.Maximum = new decimal(new int[] {
		100000000,
		0,
		0,
		0});
			this.udMaximumSize.Name = "udMaximumSize";
			this.udMaximumSize.Size = new System.Drawing.Size(94, 21);
			this.udMaximumSize.TabIndex = 3;
			// 
			// chkMaximumSize
			// 
			this.chkMaximumSize.AutoSize = true;
			this.chkMaximumSize.Location = new System.Drawing.Point(5, 46);
			this.chkMaximumSize.Name = "chkMaximumSize";
			this.chkMaximumSize.Size = new System.Drawing.Size(96, 17);
			this.chkMaximumSize.TabIndex = 2;
			this.chkMaximumSize.Text = "Maximum Size:";
			this.chkMaximumSize.UseVisualStyleBackColor = true;
			this.chkMaximumSize.CheckedChanged += new System.EventHandler(this.OnChkMaximumSizeChanged);
			// 
			// udMinimumSize
			// 
			this.udMinimumSize.Enabled = false;
			this.udMinimumSize.Location = new System.Drawing.Point(100, 18);
			this.udMinimumSize.Maximum = new decimal(new int[] {
		100000000,
		0,
		0,
		0});
			this.udMinimumSize.Name = "udMinimumSize";
			this.udMinimumSize.Size = new System.Drawing.Size(95, 21);
			this.udMinimumSize.TabIndex = 1;
			// 
			// chkMinimumSize
			// 
			this.chkMinimumSize.AutoSize = true;
			this.chkMinimumSize.Location = new System.Drawing.Point(5, 21);
			this.chkMinimumSize.Name = "chkMinimumSize";
			this.chkMinimumSize.Size = new System.Drawing.Size(93, 17);
			this.chkMinimumSize.TabIndex = 0;
			this.chkMinimumSize.Text = "Minimum Size:";
			this.chkMinimumSize.UseVisualStyleBackColor = true;
			this.chkMinimumSize.CheckedChanged += new System.EventHandler(this.OnChkMinimumSizeChanged);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.dtpEndTime);
			this.groupBox5.Controls.Add(this.dtpStartTime);
			this.groupBox5.Controls.Add(this.label10);
			this.groupBox5.Controls.Add(this.label13);
			this.groupBox5.Location = new System.Drawing.Point(20, 52);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(286, 83);
			this.groupBox5.TabIndex = 3;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Time Range";
			// 
			// dtpEndTime
			// 
			this.dtpEndTime.CustomFormat = "MM/dd/yyyy HH:mm:ss";
			this.dtpEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpEndTime.Location = new System.Drawing.Point(87, 52);
			this.dtpEndTime.MinDate = new System.DateTime(1980, 12, 1, 0, 0, 0, 0);
			this.dtpEndTime.Name = "dtpEndTime";
			this.dtpEndTime.Size = new System.Drawing.Size(151, 21);
			this.dtpEndTime.TabIndex = 3;
			// 
			// dtpStartTime
			// 
			this.dtpStartTime.CustomFormat = "MM/dd/yyyy HH:mm:ss";
			this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpStartTime.Location = new System.Drawing.Point(87, 24);
			this.dtpStartTime.MinDate = new System.DateTime(1980, 12, 1, 0, 0, 0, 0);
			this.dtpStartTime.Name = "dtpStartTime";
			this.dtpStartTime.Size = new System.Drawing.Size(151, 21);
			this.dtpStartTime.TabIndex = 1;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(5, 58);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(54, 13);
			this.label10.TabIndex = 2;
			this.label10.Text = "End Time:";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(5, 26);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(60, 13);
			this.label13.TabIndex = 0;
			this.label13.Text = "Start Time:";
			// 
			// btnSymbolLookup
			// 
			this.btnSymbolLookup.Image = ((System.Drawing.Image)(resources.GetObject("btnSymbolLookup.Image")));
			this.btnSymbolLookup.Location = new System.Drawing.Point(278, 20);
			this.btnSymbolLookup.Name = "btnSymbolLookup";
			this.btnSymbolLookup.Size = new System.Drawing.Size(22, 21);
			this.btnSymbolLookup.TabIndex = 2;
			this.btnSymbolLookup.UseVisualStyleBackColor = true;
			this.btnSymbolLookup.Click += new System.EventHandler(this.SymbolLookup_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(17, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(45, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Symbol:";
			// 
			// myErrorProvider
			// 
			this.myErrorProvider.ContainerControl = this;
			// 
			// VWAPCalculatorForm
			// 
			this.AllowDrop = false;
			this.CancelButton = this.CloseBtn;
			this.Caption = "VWAP Calculator";
			this.ClientSize = new System.Drawing.Size(327, 391);
			this.Controls.Add(this.cbSymbolEntry);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.CloseBtn);
			this.Controls.Add(this.ResetBtn);
			this.Controls.Add(this.CancelBtn);
			this.Controls.Add(this.CalculateBtn);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.btnSymbolLookup);
			this.Controls.Add(this.label1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VWAPCalculatorForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "VWAP Calculator";
			this.TopMost = true;
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.udMaximumSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udMinimumSize)).EndInit();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.myErrorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		#region Event Handling

		/// <summary>
		/// Results can arrive after the user has typed further or changed mode. A list is applied
		/// only when its keyword matches the current trimmed, upper-cased text and its search type
		/// matches the current mode, so late answers do not overwrite newer ones.
		/// </summary>
		void OnAutoCompleteSearchDone(string keyword, int searchType, AutoCompleteSymbol[] symbols)
		{
			// A null or empty result leaves the previous lookup list in place.
			if (symbols != null && symbols.Length > 0 && keyword == cbSymbolEntry.Text.Trim().ToUpperInvariant()
				&& searchType == SymbolsAutoComplete.Instance.CurrentSearchMode)
			{				
				cbSymbolEntry.LookupList = symbols;
			}
		}

		/// <summary>
		/// The only writer of myLastSymbol; it stores the symbol box text exactly as shown.
		/// </summary>
		public void SaveLastSymbol()
		{
			myLastSymbol = cbSymbolEntry.Text;
		}

		public void RevertToLastSymbol()
		{
			cbSymbolEntry.Text = myLastSymbol;
		}

		protected override void OnMove(EventArgs e)
		{
			base.OnMove(e);
			// Each move reports the new bounds to the template singleton.
			VWAPCalculatorTemplate.Instance.OnBoundsChanged(Bounds);
		}

		/// <summary>
		/// Closing releases any calculator still held.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Only the reference is dropped here, without calling Cancel; CloseBtn_Click cancels
			// before it calls Close.
			DestroyCalc();
			base.OnClosing(e);
		}
		/// <summary>
		/// Starts a new run. Any earlier calculator is released first, so only one is ever
		/// referenced and subscribed to. The checks below each clear their own error mark once they
		/// pass.
		/// </summary>
		private void OnCalculateBtnClicked(object sender, System.EventArgs e)
		{
			CalculateText.Text = "";
			DestroyCalc();
			
			if (cbSymbolEntry.Text.Trim().Length == 0)
			{
				myErrorProvider.SetError(this.btnSymbolLookup, "Please enter a symbol name");
				cbSymbolEntry.Focus();
				return;
			}

			myErrorProvider.SetError(this.btnSymbolLookup, "");
			
			// The name is built once and reused for the calculator request and for the history
			// entry.
			SymbolName sname = new SymbolName(cbSymbolEntry.Text);

			// Equal times fail too: a start and end both at 10:00 give this error.
			if (dtpStartTime.Value >= dtpEndTime.Value)
			{
				myErrorProvider.SetError(this.dtpStartTime, "Start Time must be less than End Time");
				dtpStartTime.Focus();
				return;
			}

			myErrorProvider.SetError(this.dtpStartTime, "");

			// The span is limited to 14 days. With start at 09:00 on day 1, an end of 09:00 on day
			// 15 still passes, and one second later fails.
			if (dtpEndTime.Value - dtpStartTime.Value > TimeSpan.FromDays(14))
			{
				myErrorProvider.SetError(this.dtpEndTime,
					"Start Time and End Time difference can not be longer then 14 days");
				dtpEndTime.Focus();
				return;
			}

			myErrorProvider.SetError(this.dtpEndTime, "");

			// An unchecked size box sends 0, the same value the checkbox handlers and Reset put
			// back into the spinner.
			int minSize = 0;
			if (chkMinimumSize.Checked)
			{
				// The spinner maximum of 100,000,000 fits in an int, so this cast cannot overflow.
				minSize = (int)udMinimumSize.Value;
			}
			int maxSize = 0;
			if (chkMaximumSize.Checked)
			{
				maxSize = (int)udMaximumSize.Value;
			}

			// When the kit does not implement VWAPCalcFacet, the method ends here with no status
			// change and the buttons untouched.
			if (LocalKit is VWAPCalcFacet)
			{
				// The pickers hold local time, and the calculator is given both ends in UTC.
				myCalc = ((VWAPCalcFacet)LocalKit).GetVWAPCalcFor(sname, dtpStartTime.Value.ToUniversalTime(), dtpEndTime.Value.ToUniversalTime(),
					ParsePrice(txtMinimumPrice.Text), ParsePrice(txtMaximumPrice.Text), minSize, maxSize);

				// A null calculator is reported as a quotes-only symbol.
				if (myCalc != null)
				{
					// The handler is attached only after myCalc is set, because OnVWAPCalcUpdate
					// reads myCalc when it finishes.
					toolStripStatusLabel.Visible = false;
					toolStripProgressBar.Visible = true;
					toolStripProgressBar.Value = 0;
					myCalc.VWAPCalcUpdate += new VWAPCalcUpdateDelegate(OnVWAPCalcUpdate);
				
					CalculateBtn.Enabled = false;
					CancelBtn.Enabled = true;

					// The symbol enters the shared history only when a calculator was obtained.
					ToolbarBuilder.SymbolHistory.SetMRUItem(sname.ToString());
				}
				else
				{
			 		// The progress bar is hidden before the finish call, so that call keeps this
			 		// status text instead of replacing it with "Ready". With myCalc null, the
			 		// result shows 0.0000 ( 0 ) and the buttons return to idle.
			 		toolStripProgressBar.Visible = false;
			     	toolStripStatusLabel.Text = "Symbol is quotes-only symbol";
			     	toolStripStatusLabel.Visible = true;
			     	OnVWAPCalcUpdate(100, true);	// to set controls status
				}
			}
		}

		/// <summary>
		/// Handles progress and completion from the calculator, and is also called directly for the
		/// quotes-only case. While running, percentDone is cast straight to the bar value.
		/// </summary>
		private void OnVWAPCalcUpdate(double percentDone, bool finished)
		{
			if (finished)
			{
				// A visible bar marks a normal run; the quotes-only path has already hidden it and
				// set its own text.
				if (toolStripProgressBar.Visible)
				{
			     	toolStripStatusLabel.Text = "Ready";
					toolStripProgressBar.Visible = false;
			     	toolStripStatusLabel.Visible = true;
			    }
				
				toolStripProgressBar.Value = 0;
				int calcSize = 0;
				double calcVal = 0;
				if (myCalc != null)
				{
					// The calculated size is truncated to an int for display.
					calcSize = (int)myCalc.CalculatedSize;
					calcVal = myCalc.CalculatedValue;
				}

				// symbolDoesNotExist counts progress updates since the last finish. If a run
				// finishes with no progress update at all and a value of 0, the symbol is reported
				// as missing. Any other finish resets the count.
				if (symbolDoesNotExist == 0 && myCalc != null && calcVal == 0)
				{
					// The count is not reset here, so it stays 0.
					toolStripStatusLabel.Text = "Symbol does not exist";
				}
				else
				{
					symbolDoesNotExist = 0;
				}

				// A value of 12.3456789 and a size of 15000 show as "12.3457 ( 15,000 ) ", with
				// group separators from the current culture.
				CalculateText.Text = calcVal.ToString("f4") + " ( " + (calcSize).ToString("n0") + " ) ";
				// The release is posted rather than done here, so the reference is dropped after
				// this handler returns, not inside the calculator's own update callback.
				MessageQueuePoster.Post(new VoidFunction(DestroyCalc));
				
				// Controls return to idle on every finish, including the quotes-only path.
				CalculateBtn.Enabled = true;
				CancelBtn.Enabled = false;
			}
			else
			{
				symbolDoesNotExist++;
				// Casting truncates, so a percentDone of 42.7 shows as 42.
				toolStripProgressBar.Value = (int)percentDone;

				if (!toolStripProgressBar.Visible)
				{
					toolStripStatusLabel.Visible = false;
					toolStripProgressBar.Visible = true;
				}
			}
		}

		/// <summary>
		/// The null check makes repeated calls harmless, such as a posted release after Close has
		/// already released.
		/// </summary>
		private void DestroyCalc()
		{
			if (myCalc != null)
			{
				myCalc.DecrementRefCount();
				myCalc = null;
			}
		}

		/// <summary>
		/// Cancels any run, then restores every input to the same defaults CommonInit and the
		/// checkboxes use.
		/// </summary>
		private void OnResetBtnClicked(object sender, System.EventArgs e)
		{
			// Any running calculator is only asked to stop, and its reference stays held until the
			// next run, a finish or close.
			OnCancelCalculate(sender, e);
			cbSymbolEntry.Text = "";

			DateTime dNow = System.DateTime.Now;
			// Same whole-minute rounding and one-minute span as CommonInit.
			dNow = dNow.AddSeconds(-dNow.Second);

			dtpStartTime.Value = dNow.AddMinutes(-1);
			dtpEndTime.Value = dNow;
			udMinimumSize.Value = 0;
			// Unchecking also fires the CheckedChanged handlers, which zero and disable the
			// matching input again.
			chkMinimumSize.Checked = false;
			udMaximumSize.Value = 0;
			chkMaximumSize.Checked = false;
			txtMinimumPrice.Text = "0.0";
			chkMinimumPrice.Checked = false;
			txtMaximumPrice.Text = "0.0";
			chkMaximumPrice.Checked = false;

			CalculateText.Text = "";

			toolStripProgressBar.Value = 0;
			toolStripProgressBar.Visible = false;
			toolStripStatusLabel.Text = "Ready";
		}

		/// <summary>
		/// Cancel only asks the calculator to stop. Its reference is released on the next
		/// calculation, on finish, or on close.
		/// </summary>
		private void OnCancelCalculate(object sender, System.EventArgs e)
		{	
			if (myCalc != null)
			{
				// With no calculator, only the buttons change.
				myCalc.Cancel();
			}

			CalculateBtn.Enabled = true;
			CancelBtn.Enabled = false;
		}

		private void SymbolLookup_Click(object sender, System.EventArgs e)
		{
			// The current text seeds the chooser, and only its first returned choice is used.
			string[] choices = SymbolChoice.Choose(LocalKit, this, new Point (0,0), new SymbolName(cbSymbolEntry.Text), false, false);
			// An empty choice leaves the symbol unchanged.
			if (0 == choices.Length)
				return;
			cbSymbolEntry.Text = choices[0];
		}

		private void CloseBtn_Click(object sender, System.EventArgs e)
		{
			// Cancelling before Close lets OnClosing release a calculator that has already been
			// told to stop.
			OnCancelCalculate(sender, e);
			Close();
		}

		/// <summary>
		/// Unchecking puts the spinner back to 0, so a hidden value is never sent.
		/// </summary>
		private void OnChkMinimumSizeChanged(object sender, System.EventArgs e)
		{
			if (chkMinimumSize.Checked)
			{
				udMinimumSize.Enabled = true;
			}
			else
			{
				udMinimumSize.Value = 0;
				udMinimumSize.Enabled = false;
			}
		}

		/// <summary>
		/// Same rule as the minimum size: unchecking zeroes and disables the spinner.
		/// </summary>
		private void OnChkMaximumSizeChanged(object sender, System.EventArgs e)
		{
			if (chkMaximumSize.Checked)
			{
				udMaximumSize.Enabled = true;
			}
			else
			{
				udMaximumSize.Value = 0;
				udMaximumSize.Enabled = false;
			}
		}

		/// <summary>
		/// Unchecking puts back the same "0.0" text that the designer and Reset use.
		/// </summary>
		private void OnChkMinimumPriceChanged(object sender, System.EventArgs e)
		{
			if (chkMinimumPrice.Checked)
			{
				txtMinimumPrice.Enabled = true;
			}
			else
			{
				txtMinimumPrice.Text = "0.0";
				txtMinimumPrice.Enabled = false;
			}
		}

		/// <summary>
		/// Same rule as the minimum price box.
		/// </summary>
		private void OnChkMaximumPriceChanged(object sender, System.EventArgs e)
		{
			if (chkMaximumPrice.Checked)
			{
				txtMaximumPrice.Enabled = true;
			}
			else
			{
				txtMaximumPrice.Text = "0.0";
				txtMaximumPrice.Enabled = false;
			}
		}

		/// <summary>
		/// Checks a price typed in the instrument's notation, which is decimal or fractional as set
		/// by myFormatDef. Throws FormatException on bad input, and an empty string gives 0.
		/// </summary>
		private double ParsePrice(string sprice)
		{
			double price = 0.0;

			if (sprice == "")
				return price;

			if (myFormatDef == null)
			{
				price = Convert.ToDouble(sprice);
			}
			else if (myFormatDef.IsDecimal)
			{
				if (sprice.IndexOf('.') >= 0)
				{
					// A typed dot means the text is read as an ordinary decimal number, without
					// checking for other characters.
					price = Convert.ToDouble(sprice);
				}
				else
				{
					foreach (char c in sprice)
					{
						if (!Char.IsDigit(c))
							throw new FormatException("Invalid character in price value");
					}					

					// With no dot typed, the last NumDecimals digits are the fraction. With
					// NumDecimals 2, "5" is padded to "005" and becomes "0.05", and "12345"
					// becomes "123.45".
					if (sprice.Length < myFormatDef.NumDecimals + 1)
						sprice = sprice.PadLeft(myFormatDef.NumDecimals + 1, '0');
					
					sprice = sprice.Insert(sprice.Length - myFormatDef.NumDecimals, ".");
					price = Convert.ToDouble(sprice);
				}
			}
			else
			{
				// With no apostrophe typed, the trailing digits are split into primary and
				// secondary fraction fields, each as wide as the digits of its denominator minus
				// one.
				if (sprice.IndexOf('\'') < 0)
				{
					foreach (char c in sprice)
					{
						if (!Char.IsDigit(c))
							throw new FormatException("Invalid character in price value");
					}
					
					// If both widths come out as 2 and 0, "10116" becomes "101'16", and "5" is
					// padded to "005" and becomes "0'05".
					int primaryDigits = myFormatDef.PrimaryDenominator == 1 ? 0 :
						FormatDefinition.GetNumDigitsIn(myFormatDef.PrimaryDenominator - 1);
					
					int secondaryDigits = myFormatDef.SecondaryDenominator == 1 ? 0 :
						FormatDefinition.GetNumDigitsIn(myFormatDef.SecondaryDenominator - 1);
					
					if (sprice.Length < primaryDigits + secondaryDigits + 1)
						sprice = sprice.PadLeft(primaryDigits + secondaryDigits + 1, '0');
					
					sprice = sprice.Insert(sprice.Length - primaryDigits - secondaryDigits, "'");
					
					// With widths of 2 and 1, "101165" becomes "101'165" and then "101'16.5".
					if (secondaryDigits > 0)
						sprice = sprice.Insert(sprice.Length - secondaryDigits, ".");
				}						

				double primary = 0;
				double secondary = 0;
				double residual = 0;

				// The text is read as a whole part, then an optional apostrophe and fraction,
				// then, when SecondaryDenominator is not 1, a dot.
				Parser p = new Parser(sprice);
				// Negative prices are rejected before the number is read.
				if (p.PeekChar(true) == '-')
					throw new FormatException("Price cannot be negative");

				string token = p.GetNumToken(true);
				if (token == null)
					throw new FormatException("Invalid character in price value");

				// Only the whole-number token read here becomes the primary part of the price.
				primary = Convert.ToDouble(token);
				char ch;
				if (!p.IsEOS(true))
				{
					if ((ch = p.GetChar(true)) != '\'')
						throw new FormatException("Expected \"" + '\'' + "\", found \""
							+ ch + '"');
	
					token = p.GetNumToken(true);
					if (token != null)
					{
						secondary = Convert.ToDouble(token);

						if (!p.IsEOS(true))
						{
							if (myFormatDef.SecondaryDenominator == 1)
								throw new FormatException("Invalid character after fractional part");
							else if ((ch = p.GetChar(true)) != '.')
								throw new FormatException("Expected \"" + '.' + "\", found \""
									+ ch + '"');
							else
								residual = secondary - Math.Round(secondary);
						}
					}
				}

				// The fraction must be below its denominator. With PrimaryDenominator 32, "101'31"
				// is accepted and "101'32" throws.
				if (secondary >= myFormatDef.PrimaryDenominator)
					throw new FormatException("Primary fraction should be less than "
						+ myFormatDef.PrimaryDenominator);

				if (residual >= myFormatDef.SecondaryDenominator)
					throw new FormatException("Secondary fraction should be less than "
						+ myFormatDef.SecondaryDenominator);

				
				// With PrimaryDenominator 32 and SecondaryDenominator 1, "101'16" gives 101 +
				// 16/32 = 101.5.
				price = primary + (secondary + residual / myFormatDef.SecondaryDenominator) / myFormatDef.PrimaryDenominator;
			}

			return price;
		}

		/// <summary>
		/// A failed parse keeps focus in the box until the text is valid or the box is emptied,
		/// since an empty text parses as 0.
		/// </summary>
		private void OnTxtMinimumPriceValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				ParsePrice(txtMinimumPrice.Text);
				myErrorProvider.SetError(this.txtMinimumPrice, "");
			}
			catch (FormatException ex)
			{
				myErrorProvider.SetError(this.txtMinimumPrice, ex.Message);
				e.Cancel = true;
				txtMinimumPrice.Focus();
			}
		}
		/// <summary>
		/// Same validation as the minimum price box, applied to the maximum price text.
		/// </summary>
		private void OnTxtMaximumPriceValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				ParsePrice(txtMaximumPrice.Text);
				myErrorProvider.SetError(this.txtMaximumPrice, "");
			}
			catch (FormatException ex)
			{
				myErrorProvider.SetError(this.txtMaximumPrice, ex.Message);
				e.Cancel = true;
				txtMaximumPrice.Focus();
			}
		}
		#endregion
	}
}
