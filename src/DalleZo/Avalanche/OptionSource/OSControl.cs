/*
 * Hosts a grid and an info label for an OSDataSource, plus an optional test panel: a simulation
 * page with a splitter, shown under the grid. Three constructors cover a new view, one read back
 * from a stream and one built from import info. Each creates the label, the grid and the data
 * source with undo suspended, then takes a baseline snapshot and re-raises the data source's
 * events with this control as sender. Undo is built on string snapshots. SubmitUndo hands each
 * change to GenericUndoAction.Execute, and the delta methods compare the current snapshot of the
 * data-source sections and the test panel against the last saved one. Hiding the test panel caches
 * its state as XML so that showing it again rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.Undo;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.IO;
using System.Drawing;

namespace DalleZo.Avalanche.OptionSource
{
	public class OSControl : Control, IUndoTarget, DomObject
	{
		/// <summary>
		/// Whether the test panel is currently shown; it is changed only by setShowTest, which
		/// builds or tears down the panel to match.
		/// </summary>
		bool myShowTest = false;
		/// <summary>
		/// Grid height cached by hideTestControl; zero means no saved height, and showTestControl
		/// then uses half the control's height.
		/// </summary>
		int mySavedGridHeight = 0;
		/// <summary>
		/// Calculator range values and page state as XML, cached on hide and replayed by
		/// showTestControl when it rebuilds the panel.
		/// </summary>
		string mySavedCalcRanges = null;
		string mySavedTestControl = null;

		#region SS ShowTest Property
		/// <summary>
		/// Plain delegate field, not an event; setShowTest invokes it with the new visibility only
		/// when the visibility actually changes.
		/// </summary>
		public VoidFunctionBool TestControlVisibilityEvent;
		#endregion

		#region SS ActiveChartTool Property
		/// <summary>
		/// Raised through ActiveChartToolChanged when the simulation page reports a change of its
		/// active chart tool.
		/// </summary>
		public event VoidFunction OnActiveChartToolChangedEvent;
		#endregion

		// AL
		public event AlNumPressed OnAlNumPressed;
		/// <summary>
		/// This event and the three below are raised by the On... handlers, which forward the data
		/// source's matching events with this control as the source.
		/// </summary>
		public event AutoFitColumnsChangedProxyHandler AutoFitColumnsChanged;
		public event AutoFitFontChangedProxyHandler AutoFitFontChanged;
		public event ColumnSetChangedProxyHandler ColumnSetChanged;
		public event ValuationDateChangedProxyHandler ValuationDateChanged;

		/// <summary>
		/// Called by fireTitleChanged with the effective Title whenever the Title or UserTitle
		/// setter stores a new value.
		/// </summary>
		public VoidFunctionString OnTitleChangedEvent;

		public delegate void AutoFitColumnsChangedProxyHandler(OSControl source, bool newValue);
		public delegate void AutoFitFontChangedProxyHandler(OSControl source, bool newValue);
		public delegate void ColumnSetChangedProxyHandler(OSControl source, string columnSetName);
		public delegate void ValuationDateChangedProxyHandler(OSControl source, Date valuationDate);

		#region SS Natural Constructor
		/// <summary>
		/// Builds a fresh control. The data source is created with undo suspended, then
		/// InitializeUndo records the baseline that the first delta is compared against.
		/// </summary>
		public OSControl(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, string title)
		{
			// Layout stays deferred until ResumeLayout(true) at the end, so the docking of the
			// label and grid is computed only once.
			SuspendLayout();

			// Makes the control focusable so that OnGotFocus can pass focus on to the grid.
			SetStyle(ControlStyles.Selectable, true);

			// Info
			myInfoLabel = new InfoLabel();
			myInfoLabel.BackColor = this.BackColor;
			// The label starts hidden; HandleGridAndLabelVisibility sets its real text and
			// visibility once the data source exists.
			myInfoLabel.Text = "Waiting for data...";
			myInfoLabel.Visible = false;
			Controls.Add(myInfoLabel);

			// Grid
			myGrid = new GridControl();
			myGrid.Size = new System.Drawing.Size(100, 100);
			myGrid.Dock = DockStyle.Fill;
			// Kept hidden until HandleGridAndLabelVisibility finds a ready record set.
			myGrid.Visible = false;
			this.Controls.Add(myGrid);

			// Data Source
			SuspendUndo();
			// With the suspend counter raised, any SubmitUndo reached while the data source
			// initializes returns at once instead of recording a step.
			myDataSource = new OSDataSource(kit, myGrid, toiDelegate, viewSymDelegate);
			ResumeUndo();

			// Must follow data source creation, because the snapshot reads each section from
			// myDataSource.
			InitializeUndo();

			// Handlers are attached after construction, so events raised while the data source
			// initializes are not forwarded; Dispose detaches this same set of five.
			myDataSource.RecordSetDataChangedProxy += OnRecordSet_DataChanged;
			myDataSource.AutoFitColumnsChanged += OnAutoFitColumnsChanged;
			myDataSource.AutoFitFontChanged += OnAutoFitFontChanged;
			myDataSource.ColumnSetChanged += OnColumnSetChanged;
			myDataSource.ValuationDateChanged += OnValuationDateChanged;

			// Title
			Title = title;

			// With no record set yet this shows the label with empty text and hides the grid.
			HandleGridAndLabelVisibility();

			ResumeLayout(true);
		}
		#endregion

		#region SS Deserialize Constructor
		/// <summary>
		/// Reads the layout written by Serialize in the same order: title, optional user title,
		/// data-source block, then test block. Any change to one side must be mirrored in the
		/// other.
		/// </summary>
		public OSControl(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, System.Runtime.Serialization.IFormatter formatter, Stream stream)
		{
			SuspendLayout();

			SetStyle(ControlStyles.Selectable, true);

			HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);
			ha.BeginRead();
			// Opens the outer "OSControl" block.
			ha.Formatter.BeginReadBlock();
				Title = (string) ha.Formatter.Deserialize();

				// Serialize writes UserTitle only when it is non-empty, so the next node name is
				// checked before reading it.
				if (ha.Formatter.PeekNodeName() == "UserTitle")
				{
					UserTitle = (string) ha.Formatter.Deserialize();
				}

				// Only this constructor clears TabStop; the other two keep the default.
				TabStop = false;

			// Info
			myInfoLabel = new InfoLabel();
			myInfoLabel.BackColor = this.BackColor;
			myInfoLabel.Text = "Waiting for data...";
			myInfoLabel.Visible = false;
			Controls.Add(myInfoLabel);

			// Grid
			myGrid = new GridControl();
			myGrid.Parent = this;
			myGrid.Dock = DockStyle.Fill;
			myGrid.Visible = false;
			this.Controls.Add(myGrid);
				
			// Data Source

			SuspendUndo();
			// The "DataSource" block; the data source reads its own contents from the formatter.
			ha.Formatter.BeginReadBlock();
			myDataSource = new OSDataSource(kit, myGrid, toiDelegate, viewSymDelegate, ha.Formatter, ha.ReadStream);
			ha.Formatter.EndReadBlock();
			ResumeUndo();

			myDataSource.RecordSetDataChangedProxy += OnRecordSet_DataChanged;
			myDataSource.AutoFitColumnsChanged += OnAutoFitColumnsChanged;
			myDataSource.AutoFitFontChanged += OnAutoFitFontChanged;
			myDataSource.ColumnSetChanged += OnColumnSetChanged;
			myDataSource.ValuationDateChanged += OnValuationDateChanged;

				// Test
				ha.Formatter.BeginReadBlock();

					// ShowTest flag from the "TestControl" block. When it is false the block holds
					// nothing else.
					bool showTest = (bool) ha.Formatter.Deserialize();
					if (showTest)
					{
						// Grid height saved with the panel; it sizes the grid above the splitter.
						int savedGridHeight = (int) ha.Formatter.Deserialize();

						// setShowTest(true, h) runs showTestControl, which creates the calculator,
						// the simulation page and the splitter that the next lines rely on.
						setShowTest(showTest, savedGridHeight);

				// Inner "TestControlData" block holding the simulation page state.
				ha.Formatter.BeginReadBlock();

					// The calculator stays disabled while the page state is read, and is enabled
					// again only after layout resumes further down.
					myTestCalculator.Enabled = false;
					myTestControl.Deserialize(ha.Formatter, ha.ReadStream);

				ha.Formatter.EndReadBlock();
					}

				ha.Formatter.EndReadBlock();

			ha.Formatter.EndReadBlock();
			// Closes the adapter; the stream is read no further.
			ha.EndRead();

			// If the loaded record set is not ready, this hides the just-restored test panel
			// again, caching its state in the mySaved fields.
			HandleGridAndLabelVisibility();

			// The baseline is taken only after title, data source and test panel are all restored,
			// so loading itself never shows up as an undo delta.
			InitializeUndo();
			ResumeLayout(true);

			// The calculator is null here if the panel was never shown or was hidden again by the
			// visibility check above.
			if (myTestCalculator != null)
			{
				myTestCalculator.Enabled = true;
			}

			// Runs the same path as a data-change notification for the record set just loaded.
			OnRecordSet_DataChanged(myDataSource.RecordSet);
		}
		#endregion

		#region SS Record Set Import Constructor
		/// <summary>
		/// Same steps as the plain constructor, except that the data source is built from the
		/// import info.
		/// </summary>
		public OSControl(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, string title, OSImportInfo importInfo)
		{
			SuspendLayout();

			SetStyle(ControlStyles.Selectable, true);

			// Info
			myInfoLabel = new InfoLabel();
			myInfoLabel.BackColor = this.BackColor;
			myInfoLabel.Text = "Waiting for data...";
			myInfoLabel.Visible = false;
			Controls.Add(myInfoLabel);

			// Grid
			myGrid = new GridControl();
			myGrid.Size = new System.Drawing.Size(100, 100);
			myGrid.Dock = DockStyle.Fill;
			myGrid.Visible = false;
			this.Controls.Add(myGrid);

			// Data Source
			SuspendUndo();
			myDataSource = new OSDataSource(kit, myGrid, toiDelegate, viewSymDelegate, importInfo);
			ResumeUndo();

			InitializeUndo();

			myDataSource.RecordSetDataChangedProxy += OnRecordSet_DataChanged;
			myDataSource.AutoFitColumnsChanged += OnAutoFitColumnsChanged;
			myDataSource.AutoFitFontChanged += OnAutoFitFontChanged;
			myDataSource.ColumnSetChanged += OnColumnSetChanged;
			myDataSource.ValuationDateChanged += OnValuationDateChanged;

			// Title
			Title = title;

			HandleGridAndLabelVisibility();

			ResumeLayout(true);
		}
		#endregion

		#region SS Serialization
		/// <summary>
		/// Writes the nested block layout that the deserializing constructor reads back:
		/// "OSControl" containing Title, optional UserTitle, "DataSource" and "TestControl".
		/// </summary>
		public void Serialize(System.Runtime.Serialization.IFormatter formatter, Stream stream)
		{
			HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);

			ha.BeginWrite();
			ha.Formatter.BeginWriteBlock("OSControl");

			ha.Formatter.Serialize(myTitle, "Title");

			// An empty or null user title is left out entirely, and the reader detects its absence
			// by peeking at the node name.
			if (myUserTitle != null && myUserTitle != "")
			{
				ha.Formatter.Serialize(myUserTitle, "UserTitle");
			}

			ha.Formatter.BeginWriteBlock("DataSource");
			myDataSource.Serialize(ha.Formatter, ha.WriteStream);
			ha.Formatter.EndWriteBlock();

			ha.Formatter.BeginWriteBlock("TestControl");
				ha.Formatter.Serialize(ShowTest, "ShowTest");

				if (ShowTest)
				{
					// The grid's current height becomes the saved height when the file is loaded
					// again, which restores the splitter position.
					int gridHeight  = myGrid.Height;
					ha.Formatter.Serialize(gridHeight, "GridHeight");

					ha.Formatter.BeginWriteBlock("TestControlData");
					myTestControl.Serialize(ha.Formatter, ha.WriteStream);
					ha.Formatter.EndWriteBlock();
				}
			ha.Formatter.EndWriteBlock();

			ha.Formatter.EndWriteBlock();
			ha.EndWrite();
		}
		#endregion

		#region IDispose Members

		/// <summary>
		/// Detaches from the data source before disposing it, so that no forwarded events reach
		/// this control while it is being torn down.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}

            if (disposing)
            {
                // The field is nulled after disposal, so later null checks such as the one in
                // RecordSet see it as gone.
                if (myDataSource != null)
                {
					myDataSource.RecordSetDataChangedProxy -= OnRecordSet_DataChanged;
					myDataSource.AutoFitColumnsChanged -= OnAutoFitColumnsChanged;
					myDataSource.AutoFitFontChanged -= OnAutoFitFontChanged;
					myDataSource.ColumnSetChanged -= OnColumnSetChanged;
					myDataSource.ValuationDateChanged -= OnValuationDateChanged;
					myDataSource.Dispose();
					myDataSource = null;
                }

                if (myGrid != null)
                {
                    myGrid.Dispose();
                    myGrid = null;
                }
            }
            base.Dispose(disposing);
		}

		#endregion

		#region SS Test Control
		/// <summary>
		/// Builds the calculator, simulation page and splitter when none exist, replaying any
		/// ranges and page state cached by hideTestControl. It then stacks grid, splitter and page
		/// in the control.
		/// </summary>
		void showTestControl()
		{
			// Example: with no saved height and Height 600, the grid gets 300 pixels and the page
			// fills the rest.
			int height = (mySavedGridHeight != 0) ? mySavedGridHeight : this.Height / 2;

			if (myTestControl == null)
			{
				myTestCalculator = new OSTestSeriesCalculator(myDataSource.RecordSet);

				if (mySavedCalcRanges != null)
				{
					// Restores the range values captured when the panel was last hidden.
					myTestCalculator.RangeValuesAsXml = mySavedCalcRanges;
				}

				// The page comes from the data source, which also holds a reference to it that
				// hideTestControl clears.
				myTestControl = myDataSource.CreateSimulationPage();
				myTestControl.OSCalculator = myTestCalculator;

				// Rebuilds the page from the XML that hideTestControl produced.
				if (mySavedTestControl != null)
				{
					HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();

					formatter.BeginRead(mySavedTestControl);
					myTestControl.Deserialize(formatter, formatter.ReadStream);
					formatter.EndRead();					
				}

				myTestControl.OnActiveChartToolChangedEvent += ActiveChartToolChanged;

				// The page takes whatever space is left below the grid and splitter.
				this.myTestControl.Dock = DockStyle.Fill;

				// Splitter
				mySplitter = new Splitter();
				// A splitter docked Top resizes the control docked Top just before it, here the
				// grid.
				mySplitter.Dock = DockStyle.Top;
				mySplitter.SplitterMoved += mySplitter_SplitterMoved;
			}

			myGrid.Dock = DockStyle.Top;
			myGrid.Height = height;
			// Detaching the grid and re-adding it after the page and splitter puts it last in the
			// collection. WinForms docks from the back of the collection, so the grid takes the
			// top edge, the splitter sits under it and the page fills the rest.
			myGrid.Parent = null;

			Controls.AddRange(new Control[] { myTestControl, mySplitter, myGrid });
		}

		/// <summary>
		/// Needs a shown panel, because it dereferences the calculator and page. It caches grid
		/// height, ranges and page XML, then disposes the page, splitter and calculator and lets
		/// the grid fill the control again.
		/// </summary>
		void hideTestControl()
		{
			mySavedGridHeight = myGrid.Height;
			mySavedCalcRanges = myTestCalculator.RangeValuesAsXml;

			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();

			formatter.BeginWrite();
			myTestControl.Serialize(formatter, formatter.WriteStream);
			formatter.EndWrite();

			mySavedTestControl = formatter.ContentAsXml;
			
			Controls.Remove(myTestControl);
			myTestControl.Dispose();
			myTestControl = null;

			// Drops the data source's reference to the page that was just disposed.
			myDataSource.SimulationPage = null;

			Controls.Remove(mySplitter);
			mySplitter.Dispose();
			mySplitter = null;

			myTestCalculator.Dispose();
			myTestCalculator = null;

			myGrid.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Returns early when the value is unchanged, so neither panel code nor the visibility
		/// delegate runs twice. It never submits undo; callers that need an undo step do that
		/// themselves.
		/// </summary>
		void setShowTest(bool value)
		{
			if (myShowTest == value)
			{
				return;
			}

			myShowTest = value;

			if (myShowTest)
			{
				showTestControl();
			}
			else
			{
				hideTestControl();
			}

			if (TestControlVisibilityEvent != null)
			{
				TestControlVisibilityEvent(myShowTest);
			}
		}

		/// <summary>
		/// Stores the height for showTestControl. If the panel is already shown, setShowTest(true)
		/// returns early, so the grid is resized here directly. Example: shown panel and gridHeight
		/// 250 give a 250-pixel grid; a gridHeight of 0 changes nothing now and makes the next show
		/// use half the height.
		/// </summary>
		void setShowTest(bool value, int gridHeight)
		{
			mySavedGridHeight = gridHeight;
			if (value && myShowTest && gridHeight != 0)
			{
				myGrid.Height = gridHeight;
			}
			setShowTest(value);
		}

		public SimulationControl TestControl
		{
			get { return myTestControl; }
		}

		/// <summary>
		/// The public setter records a "Toggle Analyze" undo step; internal paths call setShowTest
		/// and record none.
		/// </summary>
		public bool ShowTest
		{
			set
			{
				if (value == myShowTest)
				{
					return;
				}

				setShowTest(value);	
				SubmitUndo("Toggle Analyze");
			}

			get { return myShowTest; }
		}

		/// <summary>
		/// Checks ShowTest first, so myTestControl is not touched while the panel is hidden and the
		/// page is null.
		/// </summary>
		public bool CanReinitRanges()
		{
			return ShowTest && myTestControl.CanReinitRange();
		}

		/// <summary>
		/// Does nothing and records no undo step while the panel is hidden.
		/// </summary>
		public void ReinitRanges()
		{
			if (myTestControl != null)
			{
				myTestControl.ReinitRange();
				SubmitUndo("Reinit Ranges");
			}
		}

		#endregion

		#region SS Active Chart Tool

		void ActiveChartToolChanged()
		{
			if (OnActiveChartToolChangedEvent != null)
				OnActiveChartToolChangedEvent();
		}

		/// <summary>
		/// Returns null while the panel is hidden or the page does not exist.
		/// </summary>
		public IChartTool GetActiveChartTool()
		{
			if (ShowTest == false || myTestControl == null)
				return null;

			return myTestControl.GetActiveChartTool();
		}

		#endregion

		#region SS GridSizing

		/// <summary>
		/// Grid height is part of the test snapshot string, so moving the splitter yields a
		/// non-empty delta for this step.
		/// </summary>
		void mySplitter_SplitterMoved(object sender, SplitterEventArgs e)
		{
			SubmitUndo("Resize Test Control");
		}

		#endregion

		/// <summary>
		/// Forwards a character to OnAlNumPressed subscribers, if there are any.
		/// </summary>
		void OnGridAlNumPressed(char key)
		{
			if (OnAlNumPressed != null)

				OnAlNumPressed(key);
		}

		/// <summary>
		/// Handles keys in this order: in symbol entry mode a symbol key is upper-cased and raised
		/// as an alphanumeric press; on a focused grid with no in-place editor, Space is raised as
		/// ' '; anything else goes to the data source only when the grid has focus. Handled keys
		/// set e.Handled.
		/// </summary>
		public void PreviewKey(KeyEventArgs e)
		{
			if (myDataSource.IsInSymbolEntryMode)
			{
				char symbolChar = keyToSymbolChar(e.KeyCode);
				if (symbolChar != '\0')
				{
					// Captured by symbol entry box when it gets the focus.
					e.Handled = true;
					OnGridAlNumPressed(Char.ToUpper(symbolChar));
					return;
				}

			}

			if (myGrid.Focused && !myDataSource.IsInPlaceEditorActive)
			{
				// Capture spacebar and make it an al num event for symbol entry
				if (e.KeyCode == Keys.Space)
				{
					e.Handled = true;
					OnGridAlNumPressed(' ');
					return;
				}
			}

			if (myGrid.Focused)
			{
				myDataSource.PreviewKey(e);
			}
		}

		/// <summary>
		/// Keys.A to Keys.Z and Keys.D0 to Keys.D9 have the same values as the characters 'A' to
		/// 'Z' and '0' to '9', so they are cast directly. Numpad keys are offset, so NumPad7 gives
		/// '0' + 7 = '7'. Returning '\0' means the key is not a symbol character.
		/// </summary>
		internal static char keyToSymbolChar(Keys key)
		{
			if ((key >= Keys.A && key <= Keys.Z) || (key >= Keys.D0 && key <= Keys.D9))
				return (char)key;
			if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
				return (char)('0' + (key - Keys.NumPad0));
			switch (key)
			{
				case Keys.OemPeriod:
				case Keys.Decimal:
					return '.';
				case Keys.Oemcomma:
					return ',';
				case Keys.OemMinus:
				case Keys.Subtract:
					return '-';
				case Keys.Divide:
					return '/';
			}
			return '\0';
		}

		#region SS Test Controls

		/// <summary>
		/// True while the panel is shown; otherwise it needs a record set that is ready and has
		/// non-zero quantity.
		/// </summary>
		public bool IsTestControlAvailable
		{
			get	
			{
				return myShowTest
					|| (myDataSource.RecordSet != null
						&& myDataSource.RecordSet.IsReady
						&& myDataSource.RecordSet.IsZeroQuantity == false);
			}
		}

		#region SS AutoFit
		/// <summary>
		/// This property and AutoFitFont below pass straight through to the data source; changes
		/// come back through the forwarded AutoFit events.
		/// </summary>
		public bool AutoFitColumns
		{
			set
			{
				myDataSource.AutoFitColumns = value;
			}
			get
			{
				return myDataSource.AutoFitColumns;
			}
		}

		public bool AutoFitFont
		{
			set
			{
				myDataSource.AutoFitFont = value;
			}
			get
			{
				return myDataSource.AutoFitFont;
			}
		}

		public void BestFitColumns()
		{
			myDataSource.BestFitColumns();
		}

		#endregion

		public Kit Kit
		{
			get
			{
				return myDataSource.Kit;
			}
		}

		public event VoidFunctionBool TestControlAvailabilityEvent;

		/// <summary>
		/// On each record-set change the label and grid visibility is re-evaluated, which may close
		/// the test panel, and subscribers learn the new availability.
		/// </summary>
		void OnRecordSet_DataChanged(IOSRecordSet source)
		{
			HandleGridAndLabelVisibility();

			if (TestControlAvailabilityEvent != null)
				TestControlAvailabilityEvent(IsTestControlAvailable);
		}

		#endregion

		#region SS AutoFit
		void OnAutoFitColumnsChanged(OSDataSource source, bool newValue)
		{
			if (AutoFitColumnsChanged != null)

				AutoFitColumnsChanged(this, newValue);
		}

		void OnAutoFitFontChanged(OSDataSource source, bool newValue)
		{
			if (AutoFitFontChanged != null)

				AutoFitFontChanged(this, newValue);
		}
		#endregion

		#region SS ColumnSets
		void OnColumnSetChanged(OSDataSource source, string columnSetName)
		{
			if (ColumnSetChanged != null)

				ColumnSetChanged(this, columnSetName);
		}
		#endregion

		#region SS ValuationDate
		void OnValuationDateChanged(OSDataSource source, Date valuationDate)
		{
			if (ValuationDateChanged != null)

				ValuationDateChanged(this, valuationDate);
		}
		#endregion

		#region SS ControlParams
		/// <summary>
		/// Applies the parameters, refreshes visibility for the possibly new record set, then
		/// records the result as "Update Record Set".
		/// </summary>
		public void ApplyControlParams(OSControlParams controlParams)
		{
			this.myDataSource.ApplyControlParams(controlParams);

			HandleGridAndLabelVisibility();
			SubmitUndo("Update Record Set");
		}

		public OSControlParams GetControlParams()
		{
			return myDataSource.GetControlParams();
		}

		/// <summary>
		/// Raised by SSnapshot.ApplyTo after control parameters are restored during undo or redo.
		/// </summary>
		internal event VoidFunction RefreshControlParamsEvent;
		#endregion

		#region SS ChartTool

		/// <summary>
		/// Ignored while the panel is hidden.
		/// </summary>
		public void ChangeChartTool(ChartToolInfo toolInfo)
		{
			if (ShowTest)
				myTestControl.ChangeChartTool(toolInfo);
		}

		#endregion

		#region SS Layout

		/// <summary>
		/// Passes focus to the grid whenever the grid is visible.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);

			if (myGrid.Visible == true)
				myGrid.Focus();
		}

		/// <summary>
		/// The grid is docked, but the label is not, so while it is visible it is stretched to full
		/// width and given its recommended height.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);

			if (!Visible) return;

			if (myInfoLabel.Visible == true)
			{
				myInfoLabel.Width = Width;
				myInfoLabel.Height = myInfoLabel.RecommendedHeight;
			}
		}

		#endregion

		#region SS Data Visibility

		/// <summary>
		/// Chooses one of four states. No data source or record set shows an empty label; an error
		/// shows the error text in red; not ready shows "Waiting for data..."; otherwise the label
		/// is hidden. The grid is visible exactly when the label is hidden.
		/// </summary>
		void HandleGridAndLabelVisibility()
		{
			// Info label
			if (myDataSource == null || myDataSource.RecordSet == null)
			{
                myInfoLabel.Text = "";
				myInfoLabel.ForeColor = SystemColors.ControlText;
				myInfoLabel.Visible = true;

			}
			else if (myDataSource.RecordSet.IsError)
			{
				myInfoLabel.Text = myDataSource.RecordSet.ErrorText;
				myInfoLabel.ForeColor = Color.Red;
				myInfoLabel.Visible = true;
			}
			else if (!myDataSource.RecordSet.IsReady)
			{
				myInfoLabel.Text = "Waiting for data...";
				myInfoLabel.ForeColor = SystemColors.ControlText;
				myInfoLabel.Visible = true;
			}
			else
			{
				myInfoLabel.Visible = false;
			}

			// An empty label blends into the control's background, and a label with text gets the
			// window colour.
			myInfoLabel.BackColor = (myInfoLabel.Text == "") ? BackColor : SystemColors.Window;
			
			// do not show test panel if there is nothing to show
			if (myInfoLabel.Visible == true && myShowTest)
			{
				// Goes through setShowTest, so the panel closes without recording an undo step.
				setShowTest(false);

				if (TestControlAvailabilityEvent != null)
					TestControlAvailabilityEvent(IsTestControlAvailable);


			}

			// Grid
			myGrid.Visible = (myInfoLabel.Visible == false);

			// Focus moves to the grid only when this control itself holds focus.
			if (myGrid.Visible == true && Focused)
			{
				myGrid.Focus();
			}

			PerformLayout();
		}

		bool myWasGridVisible;

		/// <summary>
		/// Auto-sizes all columns only on a hidden-to-visible change of the grid, using
		/// myWasGridVisible as the previous state.
		/// </summary>
		void fitColumnsIfNeeded()
		{
			bool isGridVisible = (myGrid != null && myGrid.Visible);

			// if grid switched to being visible, fit columns
			if (!myWasGridVisible)
			{
				if (isGridVisible)
					myGrid.AutoSizeAllColumns();
			}

			myWasGridVisible = isGridVisible;
		}

		#endregion

		#region SS Hierarchy

		public OSDataSource DataSource
		{
			get { return myDataSource; }
		}

		public GridControl Grid
		{
			get { return myGrid; }
		}

		#endregion

		/// <summary>
		/// Passes the effective Title, so a user title overrides the automatic one.
		/// </summary>
		void fireTitleChanged()
		{
			if (OnTitleChangedEvent != null)

				OnTitleChangedEvent(Title);
		}
		#region SS data members

		GridControl				myGrid;
		InfoLabel				myInfoLabel;
		OSDataSource			myDataSource;
		string					myTitle;
		string					myUserTitle;
		/// <summary>
		/// The calculator, page and splitter are non-null only while the test panel exists;
		/// hideTestControl disposes and nulls all three.
		/// </summary>
		OSTestSeriesCalculator	myTestCalculator;
		SimulationControl		myTestControl;
		Splitter				mySplitter;

		NamedValues mySavedTestRange = null;

		#endregion

		#region SS Title Properties
		/// <summary>
		/// The setter stores the automatic title. The getter returns the user title unless it is
		/// null or whitespace, so a user title of "  " yields the automatic one.
		/// </summary>
		public string Title
		{
			set
			{
				if (myTitle == value)
				{
					return;
				}
				myTitle = value;
				fireTitleChanged();
			}
			get 
			{ 
				if (myUserTitle != null && myUserTitle.Trim().Length > 0)
				{
					return myUserTitle;
				}

				return myTitle;
			}
		}

		/// <summary>
		/// Setting the same value again returns early and does not fire a title change.
		/// </summary>
		public string UserTitle
		{
			set
			{
				if (myUserTitle == value)
				{
					return;
				}

				myUserTitle = value;
				fireTitleChanged();
			}
			get { return myUserTitle; }
		}
		#endregion

		#region SS DataSource Props
		/// <summary>
		/// Returns null after Dispose has released the data source.
		/// </summary>
		public IOSRecordSet RecordSet
		{
			get
			{
				if (myDataSource == null)
					return null;

				return myDataSource.RecordSet;
			}
		}
		#endregion

		#region SS OS TotalRecord
		public OSTotalRecord		TotalRecord
		{
			get 
			{ 
				if (RecordSet == null)
					return null;

				return RecordSet.TotalRecord; 
			}
		}
		#endregion

		#region SS Total Record ID
		/// <summary>
		/// Returns 0 when there is no record set or total record.
		/// </summary>
		public long TotalRecordId
		{
			get
			{
				if (TotalRecord == null)
					return 0;

				return TotalRecord.RecordId;
			}
		}
		#endregion

		#region SS Differential Undo

		// SS Differential Undo:
		//
		// See SSnapshot below to see what is being considered a delta.
		// 
		// Each time after we apply command to change something,
		// App makes a snapshot of the the OSControl and compares
		// it to the saved old snapshot. The saved snapshot is replaced to the new one.
		// The result of the difference (delta) is saved to the history.
		//
		// When we 'undo' this command, App retrieves it from the history (as the delta),
		// looks up saved state of an OSControls and applies delta - thus restoring previous state.
		// During this delta applying, all undo suspended. 
		//
		// Note that no reference to the relevant objects is saved to the history, only deltas.
		// The objects being find using path from OSControl (root) to a particular object,
		// or app default state.

		#region Delta snapshot structure
		[Serializable] 
		private class SSnapshot
		{
			/// <summary>
			/// Each field holds one section as a serialized string. In a delta, null means the
			/// section is unchanged and is not restored.
			/// </summary>
			public string Options = null;				// OSDataSource
			public string Theme = null;					// OSDataSource
			public string Columns = null;				// OSDataSource
			public string Rows = null;					// OSDataSource
			public string GridOptions = null;			// OSDataSource
			public string Selection = null;				// OSDataSource

			/// <summary>
			/// Produced by saveTestControlToString, so it covers panel visibility, grid height and
			/// page state.
			/// </summary>
			public string TestControl = null;			// OSControl

			public string ControlParams = null;			// OSControl

			public SSnapshot() { }

			public SSnapshot(OSControl source)
			{
				GetFrom(source);
			}

			public SSnapshot(string str)
			{
				LoadFromString(str);
			}

			/// <summary>
			/// Captures every section, so a snapshot built this way has no null fields unless a
			/// save method returns null.
			/// </summary>
			public void GetFrom(OSControl source)
			{
				Options = source.myDataSource.saveOptionsToString();
				Theme = source.myDataSource.saveThemeToString();
				Columns = source.myDataSource.saveColumnsToString();
				Rows = source.myDataSource.saveRowsToString();
				GridOptions = source.myDataSource.saveGridOptionsToString();
				Selection = source.myDataSource.saveSelectionToString();
				TestControl = source.saveTestControlToString();
				ControlParams = source.myDataSource.saveControlParamsToString();
			}

			/// <summary>
			/// Restores only the non-null sections: data-source sections first, then the test
			/// panel, then control parameters, after which RefreshControlParamsEvent runs.
			/// </summary>
			public void ApplyTo(OSControl source)
			{
				if (Options != null) source.myDataSource.restoreOptionsFromString(Options);
				if (Theme != null) source.myDataSource.restoreThemeFromString(Theme);
				if (Columns != null) source.myDataSource.restoreColumnsFromString(Columns);
				if (Rows != null) source.myDataSource.restoreRowsFromString(Rows);
				if (GridOptions != null) source.myDataSource.restoreGridOptionsFromString(GridOptions);
				if (Selection != null) source.myDataSource.restoreSelectionFromString(Selection);
				if (TestControl != null) source.restoreTestControlFromString(TestControl);
				if (ControlParams != null)
				{
					source.myDataSource.restoreControlParamsFromString(ControlParams);
					if (source.RefreshControlParamsEvent != null)
						source.RefreshControlParamsEvent();
				}
			}

			/// <summary>
			/// Returns the second value when the two strings differ, and null when they are equal.
			/// </summary>
			private string Diff(string s1, string s2) 
			{ 
				if (s1 == s2) 
					return null; 

				return s2;
			}

			/// <summary>
			/// Used as newSnapshot.Diff(saved), so each changed section holds the saved, older
			/// value. Example: saved Theme "A" and current Theme "B" give a delta Theme of "A". A
			/// null argument yields an all-null result.
			/// </summary>
			public SSnapshot Diff(SSnapshot other)
			{
				SSnapshot result = new SSnapshot();

				if (other != null)
				{
					result.Options = Diff(Options, other.Options);
					result.Theme = Diff(Theme, other.Theme);
					result.Columns = Diff(Columns, other.Columns);
					result.Rows = Diff(Rows, other.Rows);
					result.GridOptions = Diff(GridOptions, other.GridOptions);
					result.Selection = Diff(Selection, other.Selection);
					result.TestControl = Diff(TestControl, other.TestControl);
					result.ControlParams = Diff(ControlParams, other.ControlParams);
				}

				return result;
			}

			/// <summary>
			/// Example: saved Theme "B" and a delta Theme of "A" give "B", the value to put back
			/// when reversing; equal values or a null delta give null.
			/// </summary>
			private string ReverseDiff(string s, string diff) 
			{ 
				if (diff == null)
					return null;	// no diff = no need to restore

				if (s == diff) 
					return null; 

				return s;
			}

			public SSnapshot ReverseDiff(SSnapshot diff)
			{
				SSnapshot result = new SSnapshot();

				result.Options = ReverseDiff(Options, diff.Options);
				result.Theme = ReverseDiff(Theme, diff.Theme);
				result.Columns = ReverseDiff(Columns, diff.Columns);
				result.Rows = ReverseDiff(Rows, diff.Rows);
				result.GridOptions = ReverseDiff(GridOptions, diff.GridOptions);
				result.Selection = ReverseDiff(Selection, diff.Selection);
				result.TestControl = ReverseDiff(TestControl, diff.TestControl);
				result.ControlParams = ReverseDiff(ControlParams, diff.ControlParams);

				return result;
			}

			/// <summary>
			/// Writes a flag before the value, so a null section survives the round trip that Load
			/// reads back.
			/// </summary>
			private void SerializeNullableString(System.Runtime.Serialization.IFormatter formatter, Stream stream, string str)
			{
				bool isNull = (str == null);

				formatter.Serialize(stream, isNull);

				if (!isNull)
					formatter.Serialize(stream, str);
			}

			private string DeserializeNullableString(System.Runtime.Serialization.IFormatter formatter, Stream stream)
			{
				bool isNull = (bool) formatter.Deserialize(stream);
				if (isNull)
					return null;
				
				return (string) formatter.Deserialize(stream);
			}

			/// <summary>
			/// Load must read the fields in exactly this order.
			/// </summary>
			private void Save(System.Runtime.Serialization.IFormatter formatter, Stream stream)
			{
				SerializeNullableString(formatter, stream, Options);
				SerializeNullableString(formatter, stream, Theme);
				SerializeNullableString(formatter, stream, Columns);
				SerializeNullableString(formatter, stream, Rows);
				SerializeNullableString(formatter, stream, GridOptions);
				SerializeNullableString(formatter, stream, Selection);
				SerializeNullableString(formatter, stream, TestControl);
				SerializeNullableString(formatter, stream, ControlParams);
			}

			private void Load(System.Runtime.Serialization.IFormatter formatter, Stream stream)
			{
				Options = DeserializeNullableString(formatter, stream);
				Theme = DeserializeNullableString(formatter, stream);
				Columns = DeserializeNullableString(formatter, stream);
				Rows = DeserializeNullableString(formatter, stream);
				GridOptions = DeserializeNullableString(formatter, stream);
				Selection = DeserializeNullableString(formatter, stream);
				TestControl = DeserializeNullableString(formatter, stream);
				ControlParams = DeserializeNullableString(formatter, stream);
			}

			private string SaveToString()
			{
				HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();

				formatter.BeginWrite();
				Save(formatter, formatter.WriteStream);
				formatter.EndWrite();

				return formatter.ContentAsXml;
			}

			private void LoadFromString(string str)
			{
				HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();

				formatter.BeginRead(str);
				Load(formatter, formatter.ReadStream);
				formatter.EndRead();
			}

			/// <summary>
			/// The XML form produced by HierarchicalXmlFormatter; the setter parses it back into
			/// the fields.
			/// </summary>
			public string Content
			{
				set { LoadFromString(value); }
				get { return SaveToString(); }
			}

			/// <summary>
			/// Compares all eight sections by string value.
			/// </summary>
			public bool IsEqual(SSnapshot other)
			{
				return Options == other.Options 
					&& Theme == other.Theme 
					&& Columns == other.Columns 
					&& Rows == other.Rows 
					&& GridOptions == other.GridOptions 
					&& Selection == other.Selection
					&& TestControl == other.TestControl
					&& ControlParams == other.ControlParams;
			}

			public bool IsNull()
			{
				return Options == null 
					&& Theme == null 
					&& Columns == null 
					&& Rows == null 
					&& GridOptions == null 
					&& Selection == null 
					&& TestControl == null
					&& ControlParams == null;
			}

			private static int SafeStringLength(string s)
			{
				if (s == null)
					return 0;

				return s.Length;
			}

			/// <summary>
			/// Total characters across all sections, with null sections counting as zero.
			/// </summary>
			public int Length
			{
				get 
				{ 
					return 
						SafeStringLength(Options) + 
						SafeStringLength(Theme) + 
						SafeStringLength(Columns) + 
						SafeStringLength(Rows) + 
						SafeStringLength(GridOptions) + 
						SafeStringLength(Selection) + 
						SafeStringLength(TestControl) +
						SafeStringLength(ControlParams);
				}
			}
		}
		#endregion

		/// <summary>
		/// The last full snapshot and the baseline for the next delta; every delta method that
		/// changes state replaces it.
		/// </summary>
		SSnapshot mySavedSnapshot = null;
		/// <summary>
		/// Nested counter; SubmitUndo is ignored while it is above zero, so every SuspendUndo needs
		/// a matching ResumeUndo.
		/// </summary>
		int myUndoSuspendCount = 0;

		#region Undo/Redo helpers

		internal void InitializeUndo()
		{
			mySavedSnapshot = new SSnapshot(this);
		}

		/// <summary>
		/// Suspends undo while the action executes, so any SubmitUndo reached inside it returns
		/// early instead of recording a nested step.
		/// </summary>
		internal void SubmitUndo(string actionName)
		{
			if (myUndoSuspendCount != 0) return;

			SuspendUndo();
			GenericUndoAction.Execute(this, actionName);
			ResumeUndo();
		}

		internal void SuspendUndo()
		{
			myUndoSuspendCount += 1;
		}

		internal void ResumeUndo()
		{
			myUndoSuspendCount -= 1;
		}

		/// <summary>
		/// Ends a suspension that an earlier SuspendUndo began, then records one step for the whole
		/// change.
		/// </summary>
		private void ResumeAndSubmitUndo(string actionName)
		{
			ResumeUndo();
			SubmitUndo(actionName);
		}

		/// <summary>
		/// Returns null and keeps the old baseline when nothing changed. Otherwise it stores the
		/// new snapshot and returns the earlier values of the changed sections.
		/// </summary>
		public string GetDeltaAndSaveSnapshot()
		{
			SSnapshot newSnapshot = new SSnapshot(this);
			SSnapshot diff = newSnapshot.Diff(mySavedSnapshot);

			if (diff.IsNull()) return null;

			mySavedSnapshot = newSnapshot;
			return diff.Content;
		}

		/// <summary>
		/// Restores the sections in the delta, then returns the values they held just before, which
		/// is the delta for going back the other way, and moves the baseline to the restored state.
		/// </summary>
		public string SaveSnapshotAndApplyDelta(string deltaString)
		{
			if (deltaString == null) return null;

			SSnapshot delta = new SSnapshot(deltaString);
			ApplyDelta(delta);

			SSnapshot newSnapshot = new SSnapshot(this);
			SSnapshot diff = newSnapshot.Diff(mySavedSnapshot);

			mySavedSnapshot = newSnapshot;
			return diff.Content;
		}

		/// <summary>
		/// Uses the baseline without changing it, returning the current values of the sections
		/// whose delta value differs.
		/// </summary>
		public string GetReversedDelta(string deltaString)
		{
			SSnapshot delta = new SSnapshot(deltaString);
			SSnapshot diff = mySavedSnapshot.ReverseDiff(delta);
			
			return diff.Content;
		}

		/// <summary>
		/// Undo stays suspended so that changes made during the restore record no new steps, and
		/// grid structure updates are batched around the restore.
		/// </summary>
		private void ApplyDelta(SSnapshot delta)
		{
			// HACK: Columns state change does not handled properly within single suspended update
			SuspendUndo();
			myGrid.SuspendGridStructure();
			delta.ApplyTo(this);
			myGrid.ResumeGridStructure();
			ResumeUndo();
		}
		#endregion

		#region Save/restore testControl to string presentation
		/// <summary>
		/// Same content as the test block in Serialize but under its own block names; grid height
		/// is included, so splitter moves change the string.
		/// </summary>
		internal string saveTestControlToString()
		{
			HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();

			formatter.BeginWrite();
				formatter.BeginWriteBlock("Test");
					formatter.Serialize(ShowTest, "ShowTest");

					if (ShowTest)
					{
						int gridHeight  = myGrid.Height;
						formatter.Serialize(gridHeight, "GridHeight");

						formatter.BeginWriteBlock("TestControl");
						myTestControl.Serialize(formatter, formatter.WriteStream);
						formatter.EndWriteBlock();
					}

				formatter.EndWriteBlock();
			formatter.EndWrite();

			return formatter.ContentAsXml;
		}

		/// <summary>
		/// A shown state resizes or rebuilds the panel before the page reads its data, and a hidden
		/// state closes it. Any exception is caught and discarded, so ApplyTo goes on to restore
		/// the control parameters.
		/// </summary>
		internal void restoreTestControlFromString(string testControl)
		{
			try
			{
				HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
				formatter.BeginRead(testControl);

				formatter.BeginReadBlock();

					// Same order as written: flag, then, only if shown, height and the page block.
					bool showTest = (bool) formatter.Deserialize();
					if (showTest)
					{
						int savedGridHeight = (int) formatter.Deserialize();

						setShowTest(showTest, savedGridHeight);

						formatter.BeginReadBlock();

						myTestControl.Deserialize(formatter, formatter.ReadStream);

						formatter.EndReadBlock();
					}
					else
						setShowTest(false);

				formatter.EndReadBlock();
				formatter.EndRead();
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#endregion

	}
}
