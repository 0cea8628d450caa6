/*
 * Two pieces of the quotes grid are defined here: QChain, a row whose content comes from a chain
 * input string, and QControl, a Windows Forms control that hosts a GridControl and the QDataSource
 * feeding it. QChain parses its input once per init, then either builds a SpreadChain, asks the
 * parent's Kit for a futures chain, or relies only on the parsed count. Status changes from
 * whichever source exists flow through OnChainStatusChanged into Text, which repaints the row
 * through its GUIProxy and raises Changed. QControl creates the grid before the data source, wires
 * data source events after it, and relays them as its own events carrying only itself as sender.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SpreadMatrixUtil;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// Grid row for one chain definition. Every query first checks the parser, so an input that
	/// fails to parse reports error, zero count and no symbols, whatever other state exists.
	/// </summary>
	internal class QChain : IQRow, IDisposable
	{
		private EventHandler myChainChanged;
		private QDataSource myParent;
		private string myInput;
		private QChainInputParser myInputParser;

		private string myText;
		private string mySnapshotText;

		/// <summary>
		/// Set by the grid through GUIProxy; while null, Text changes update no row.
		/// </summary>
		private GridControlRow myGUIProxy;

		private IFuturesChain myChain;
		private SpreadChain mySpreadChain;

		public QChain(QDataSource aParent, string aInput)
		{
			init(aParent, aInput);
		}

		/// <summary>
		/// Reads back the single NamedValue written by Serialize and rebuilds the row from its
		/// value, exactly as the plain constructor would.
		/// </summary>
		public QChain(QDataSource aParent, IFormatter formatter, System.IO.Stream stream)
		{
			DalleZo.Utility.Serialization.NamedValue input =
				(DalleZo.Utility.Serialization.NamedValue)formatter.Deserialize(stream);
			init(aParent, (string)input.Value);
		}

		public void Serialize(IFormatter formatter, System.IO.Stream stream)
		{
			// Only myInput is written under the name "Input", and the deserializing constructor
			// passes that value back to init as the chain input.
			DalleZo.Utility.Serialization.NamedValue input =
				new DalleZo.Utility.Serialization.NamedValue("Input", myInput);
			formatter.Serialize(stream, input);
		}

		public void Dispose()
		{
			deinit();
		}

		public event EventHandler Changed
		{
			add { myChainChanged += value; }
			remove { myChainChanged -= value; }
		}

		/// <summary>
		/// The branch order matters: a spread curve is checked before a defined count, so a spread
		/// input with a count still waits for its SpreadChain. A non-spread input with a defined
		/// count is ready at once and never downloads a chain.
		/// </summary>
		public bool IsReady
		{
			get
			{
				if (!myInputParser.IsParsingOK)
					return false;
				else if (myInputParser.IsSpreadCurve)
					return mySpreadChain != null && mySpreadChain.IsReady;
				else if (myInputParser.IsCountDefined)
					return true;
				else
					return myChain != null && myChain.IsReady;
			}
		}
		/// <summary>
		/// Mirrors IsReady: a missing SpreadChain or futures chain counts as an error rather than
		/// as still loading.
		/// </summary>
		public bool IsError
		{
			get
			{
				if (!myInputParser.IsParsingOK)
					return true;
				else if (myInputParser.IsSpreadCurve)
					return mySpreadChain == null || mySpreadChain.IsError;
				else if (myInputParser.IsCountDefined)
					return false;
				else
					return myChain == null || myChain.IsError;
			}
		}
		/// <summary>
		/// Both downloaded branches return 0 until ready, so callers cannot read
		/// SpreadCurveItemCount or myChain.Count while the chain is null.
		/// </summary>
		public int Count
		{
			get
			{
				if (!myInputParser.IsParsingOK)
					return 0;
				else if (myInputParser.IsSpreadCurve)
				{
					if (!IsReady)
						return 0;
					else
						return mySpreadChain.SpreadCurveItemCount;
				}
				else if (myInputParser.IsCountDefined)
					return myInputParser.DefinedCount;
				else
				{
					if (!IsReady)
						return 0;
					else
						return myChain.Count;
				}
			}
		}

		/// <summary>
		/// Returns an empty array until IsReady, which also keeps the chain fields non-null in the
		/// branches below.
		/// </summary>
		public string[] GetSymbols(bool asForwards)
		{
			if (!IsReady)
				return new string[0];
			else if (myInputParser.IsSpreadCurve)
			{
				// Converts the defined start to a zero-based shift, e.g. DefinedFrom 3 gives
				// shiftFrom 2; without a defined count the curve starts at 0.
				int shiftFrom = myInputParser.IsCountDefined ? myInputParser.DefinedFrom - 1 : 0;
				return mySpreadChain.GetSpreadCurve(asForwards, shiftFrom);
			}
			else if (myInputParser.IsCountDefined)
				return myInputParser.GetForwardSymbols();
			else
				return myInputParser.GetForwardSymbols(myChain.Count);
		}

		/// <summary>
		/// Also used by reinit, so it must not assume the chain fields are empty; reinit clears
		/// them first.
		/// </summary>
		private void init(QDataSource aParent, string aInput)
		{
			myParent = aParent;
			myInput = aInput;
			myInputParser = new QChainInputParser(myInput);

			if (myInputParser.IsParsingOK)
			{
				if (myInputParser.IsSpreadCurve)
				{
					// With a defined count the curve gets DefinedTo + 1 items, e.g. DefinedTo 5
					// gives 6; otherwise 0 is passed.
					int spreadCurveCount = myInputParser.IsCountDefined ? myInputParser.DefinedTo + 1 : 0;

					mySpreadChain = new SpreadChain(myInputParser.DefinedRoot, spreadCurveCount);
					mySpreadChain.Changed += OnChainStatusChanged;
				}
				else if (!myInputParser.IsCountDefined)
				{
					// If the Kit does not offer IFuturesChainFacet, myChain stays null, and the
					// status and IsError then report a download error.
					IFuturesChainFacet chainFacet = myParent.Kit as IFuturesChainFacet;
					myChain = chainFacet != null ? chainFacet.GetFuturesChainFor(myInputParser.DefinedRoot) : null;
					if (myChain != null)
						myChain.StatusChanged += OnChainStatusChanged;
				}
			}
			// Called once directly so Text reflects the initial state even when no chain was
			// created and no event will ever fire.
			OnChainStatusChanged(this, null);
		}
		/// <summary>
		/// Unlike reinit, this also clears and disposes the GUI proxy, so the row is finished after
		/// Dispose.
		/// </summary>
		private void deinit()
		{
			if (mySpreadChain != null)
			{
				mySpreadChain.Changed -= OnChainStatusChanged;
				mySpreadChain.Dispose();
				mySpreadChain = null;
			}
			if (myChain != null)
			{
				myChain.StatusChanged -= OnChainStatusChanged;
				myChain.Dispose();
				myChain = null;
			}
			// The proxy is cleared before being disposed, and the field is nulled so the Text
			// setter stops notifying it.
			if (myGUIProxy != null)
			{
				myGUIProxy.Clear();
				myGUIProxy.Dispose();
				myGUIProxy = null;
			}
		}
		/// <summary>
		/// Unsubscribes and disposes the old chain before init creates a new one, so events from
		/// the old chain no longer reach this row; the GUI proxy is kept so the same grid row shows
		/// the new input.
		/// </summary>
		private void reinit(string aInput)
		{
			if (mySpreadChain != null)
			{
				mySpreadChain.Changed -= OnChainStatusChanged;
				mySpreadChain.Dispose(); mySpreadChain = null;
			}
			if (myChain != null)
			{
				myChain.StatusChanged -= OnChainStatusChanged;
				myChain.Dispose(); myChain = null;
			}
			init(myParent, aInput);
		}

		/// <summary>
		/// Handles both chain events and the direct call from init (with null arguments). Setting
		/// Text repaints the row before Changed is raised, so listeners see the new status text.
		/// </summary>
		private void OnChainStatusChanged(object sender, EventArgs e)
		{
			if (!myInputParser.IsParsingOK)
				this.Text = "Chain definition error";
			else if (myInputParser.IsSpreadCurve)
			{
				if (mySpreadChain == null)
					this.Text = "Error downloading spread data for " + myInputParser.DefinedRoot;
				else if (mySpreadChain.IsError)
					this.Text = "Error downloading spread data for " + myInputParser.DefinedRoot + ": " + mySpreadChain.ErrorMessage;
				else if (mySpreadChain.IsReady)
				{
					// A ready spread chain with zero spreads gets its own message instead of
					// "downloaded".
					if (mySpreadChain.SpreadCount == 0)
						this.Text = "No spread data for " + myInputParser.DefinedRoot;
					else
						this.Text = "Spread data downloaded";
				}
				else
					this.Text = "Downloading root data for " + myInputParser.DefinedRoot;
			}
			else if (myInputParser.IsCountDefined)
				this.Text = "Ready";
			else if (myChain == null)
				this.Text = "Error downloading root data for " + myInputParser.DefinedRoot;
			else if (myChain.IsError)
				this.Text = "Error downloading root data for " + myInputParser.DefinedRoot + ": " + myChain.ErrorMessage;
			else if (myChain.IsReady)
			{
				if (myChain.Count == 0)
					this.Text = "No root data for " + myInputParser.DefinedRoot;
				else
					this.Text = "Root data downloaded";
			}
			else
				this.Text = "Downloading root data for " + myInputParser.DefinedRoot;

			if (myChainChanged != null)
				myChainChanged(this, null);
		}

		public GridControlRow GUIProxy
		{
			get { return myGUIProxy; }
			set { myGUIProxy = value; }
		}

		public ERowDrawStyle GetRowDrawStyle()
		{
			return ERowDrawStyle.RowDraw;
		}

		public Size MeasureRow(SRowDrawInfo rdInfo)
		{
			return getResKit(rdInfo).Measure(rdInfo.g, this.GetTextToDraw());
		}
		public void DrawRow(SRowDrawInfo rdInfo)
		{
			// Clips a row that starts left of the visible area, e.g. X -15 and Width 100 become X
			// 0 and Width 85.
			if (rdInfo.drawRect.Left < 0)
			{
				rdInfo.drawRect.Width += rdInfo.drawRect.X;
				rdInfo.drawRect.X = 0;
			}

			getResKit(rdInfo).Draw(rdInfo.g, rdInfo.drawRect, this.GetTextToDraw(), rdInfo.isSelected);

		}

		// ICell impl. (same behavior as in IRow)

		private SRowDrawInfo CellToRowInfo(SCellDrawInfo cdInfo)
		{
			SRowDrawInfo result = new SRowDrawInfo();
			result.clipRect = cdInfo.clipRect;
			result.drawRect = cdInfo.drawRect;
			result.drawRect.Width = cdInfo.clipRect.Width;
			result.extRowId = cdInfo.extRowId;
			result.g = cdInfo.g;
			result.grid = cdInfo.grid;
			result.isSelected = cdInfo.isSelected;
			result.rowIndex = cdInfo.rowIndex;
			return result;
		}

		public Size MeasureCell(SCellDrawInfo cdInfo)
		{
			Size measureResult = this.MeasureRow(CellToRowInfo(cdInfo));
			// Only the height is reported; the width is zeroed.
			measureResult.Width = 0;
			return measureResult;
		}
		public void DrawCell(SCellDrawInfo cdInfo)
		{
			// The row text is drawn only once, in the first column; other cells draw nothing.
			if (cdInfo.colIndex != 0)
				return;

			DrawRow(CellToRowInfo(cdInfo));
		}
		public float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width)
		{
			return 1;
		}

		// IExtensibleRow impl.
		public string GetCellContentAsString(object colExtId)
		{
			if (colExtId == null)
				return "";

			SQColumn column = (SQColumn)colExtId;
			if (column.IsSymbol())
				return Text;

			return "";
		}
		public string GetCellContentAsLink(object colExtId)
		{
			if (colExtId == null)
				return "";

			SQColumn column = (SQColumn)colExtId;
			if (column.IsSymbol())
				return ValueLinkSource.GetConstantValueLinkString(Text);

			return "";
		}
		public string GetCellContentAsRtdLink(object colExtId, bool isSnapshot)
		{
			if (colExtId == null)
				return "";

			SQColumn column = (SQColumn)colExtId;
			if (column.IsSymbol())
				return Text;

			return "";
		}

		public string Text
		{
			get { return myText; }
			set
			{
				// Every assignment notifies the grid row, even when the text is unchanged.
				myText = value;

				if (myGUIProxy != null)
					myGUIProxy.RowChanged();
			}
		}

		/// <summary>
		/// Freezes the current text for printing; GetTextToDraw uses it while the parent is in a
		/// print page, so status updates during printing do not change the printed output.
		/// </summary>
		public void CreateSnapshot()
		{
			mySnapshotText = myText;
		}
		public void DropSnapshot()
		{
			mySnapshotText = null;
		}
		private string GetTextToDraw()
		{
			// If no snapshot was taken, printing draws null text.
			if (myParent.InPrintPage == false)
				return myText;
			else
				return mySnapshotText;
		}

		/// <summary>
		/// Looks up the title kit pair for the row index and applies the grid's font resize ratio
		/// before it is used for measuring or drawing.
		/// </summary>
		private CellKitPair getResKit(SRowDrawInfo rdInfo)
		{
			ThemeKitCollection kitColl = myParent.ThemeKitCollection;
			CellKitPair kitPair = kitColl.GetTitle(rdInfo.rowIndex);
			kitPair.FontResizeRatio = rdInfo.grid.FontResizeRatio;

			return kitPair;
		}

		/// <summary>
		/// Estimates row height by measuring an empty string with the row-0 title kit, so the
		/// result does not depend on the current text.
		/// </summary>
		public int QuickRowHeight(UniversalGDI.UniGraphics g, float fontResizeRatio)
		{
			ThemeKitCollection kitColl = myParent.ThemeKitCollection;
			CellKitPair kitPair = kitColl.GetTitle(0);
			kitPair.FontResizeRatio = fontResizeRatio;
			return kitPair.Measure(g, "").Height;
		}

		// IQRow impl.
		public SQRowEditInfo GetEditInfo(SQColumn extColId)
		{
			SQRowEditInfo editInfo = new SQRowEditInfo();

			editInfo.isEditable = true;
			editInfo.isUpdatable = true;

			editInfo.initEditCtx = myInput;

			// Inputs longer than 10 characters are cut to 7 plus "...", e.g. a 12-character input
			// becomes 10 characters; exactly 10 stays whole.
			string shortInput = editInfo.initEditCtx.Length > 10 ?
				editInfo.initEditCtx.Substring(0, 7) + "..." : editInfo.initEditCtx;

			editInfo.editActionTitle = "&Chain '" + shortInput + "'";

			// The edit font uses the row-0 title font scaled by the parent's resize ratio, not the
			// grid's.
			CellKitPair kitPair = myParent.ThemeKitCollection.GetTitle(0);
			kitPair.FontResizeRatio = myParent.FontResizeRatio;
			editInfo.editFont = kitPair.Normal.ResizedFont;

			return editInfo;
		}
		public bool ShouldRemoveAfterIPE(bool isCanceled)
		{
			// A canceled in-place edit removes the row only if it never got any input. A row whose
			// chain input has been set survives the cancel.
			return (isCanceled && myInput.Trim().Length == 0 ); 
		}
		/// <summary>
		/// Any edit text is accepted and rebuilds the chain; parse failures show up in Text instead
		/// of rejecting the edit.
		/// </summary>
		public bool SetEditText(object extColId, string editCtx)
		{
			reinit(editCtx);
			return true;
		}
		public bool IsSymbolRow()
		{
			return false;
		}
		public bool IsSymbolOrExpressionRow()
		{
			return false;
		}
		public string GetSymbol()
		{
			return "";
		}

		// ISupportsPrevColumn impl.
		public int PrevRowCount
		{
			// Always -1; the setter discards any value.
			get
			{
				return -1;
			}
			set
			{
			}
		}

		public string GetCellToolTip(SQColumn extColId)
		{
			return "";
		}
	}

	/// <summary>
	/// Control wrapper that docks a grid, owns the QDataSource bound to it, and re-raises data
	/// source and focus events as QControl events.
	/// </summary>
	public class QControl : System.Windows.Forms.Control, DomObjectContainer, DomObject
	{
		private QControlEventHandler myActivatedEventHandler;
		private QControlEventHandler myDeactivatedEventHandler;
		private QControlEventHandler myThemeChangedEventHandler;
		private QControlEventHandler myAutoFitColumnsChangedEventHandler;
		private QControlEventHandler myAutoFitFontChangedEventHandler;
		private QControlEventHandler myColumnSetChangedEventHandler;


		private DalleZo.Avalanche.Grid.GridControl myGrid;
		private QDataSource myDataSource;

		//-------------------------------------------------------------------
		public QControl(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate)
		{
			// Each constructor builds the grid before the data source because QDataSource takes
			// myGrid, and links events only after the data source exists.
			TabStop = false;
			initGrid(sendSymbolLinkDelegate);
			myDataSource = new QDataSource(kit, myGrid, toiDelegate, viewSymDelegate, sendSymbolLinkDelegate);
			linkEvents();
		}

		public QControl(Kit kit, AddTabOptionsMenuItems toiDelegate, ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate, IFormatter formatter, System.IO.Stream stream)
		{
			TabStop = false;
			initGrid(sendSymbolLinkDelegate);

			DalleZo.Utility.Serialization.HierarchicalReadAdapter hierarchy =
				new DalleZo.Utility.Serialization.HierarchicalReadAdapter(formatter, stream);

			string nodeName = hierarchy.PeekNodeName();
			// A node named "DataSource" is read with one block; a "QControl" node, the layout
			// Serialize writes, needs two nested blocks. With any other name myDataSource stays
			// null, and linkEvents is never reached.
			if (nodeName == "DataSource") // free-floating child
			{
				hierarchy.Formatter.BeginReadBlock();
				myDataSource = new QDataSource(kit, myGrid, toiDelegate, viewSymDelegate, sendSymbolLinkDelegate, hierarchy.Formatter, hierarchy.ReadStream);
				linkEvents();
				hierarchy.Formatter.EndReadBlock();
			}
			else if (nodeName == "QControl") // external child
			{
				hierarchy.Formatter.BeginReadBlock();
				hierarchy.Formatter.BeginReadBlock();
				myDataSource = new QDataSource(kit, myGrid, toiDelegate, viewSymDelegate, sendSymbolLinkDelegate, hierarchy.Formatter, hierarchy.ReadStream);
				linkEvents();
				hierarchy.Formatter.EndReadBlock();
				hierarchy.Formatter.EndReadBlock();
			}

			// Flush runs whichever branch was taken, including none.
			hierarchy.Flush();
		}

		public QControl(QControl basedOn)
		{
			TabStop = false;
			// Reuses the source control's send-symbol delegate and clones its data source onto
			// this control's new grid.
			initGrid(basedOn.DataSource.SendSymbolLinkDelegate);
			myDataSource = basedOn.DataSource.Clone(myGrid);
			linkEvents();
		}

		public void Serialize(IFormatter formatter, System.IO.Stream stream)
		{
			DalleZo.Utility.Serialization.HierarchicalWriteAdapter hierarchy =
				new DalleZo.Utility.Serialization.HierarchicalWriteAdapter(formatter, stream);
			// The nested QControl and DataSource blocks are what the stream constructor's
			// "QControl" branch reads back.
			hierarchy.Formatter.BeginWriteBlock("QControl");
			hierarchy.Formatter.BeginWriteBlock("DataSource");
			myDataSource.Serialize(hierarchy.Formatter, hierarchy.WriteStream);
			hierarchy.Formatter.EndWriteBlock();
			hierarchy.Formatter.EndWriteBlock();
			hierarchy.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				GC.SuppressFinalize(this);

			// Cancels any open in-place edit before the data source is disposed; this also runs
			// when disposing is false.
			CloseInPlaceEditor(true);

			if (disposing)
			{
				if ( myDataSource != null )
				{
					// Events are unlinked before the data source is disposed so it can no longer
					// call back into this control.
					this.unlinkEvents();
					myDataSource.Dispose();
					myDataSource = null;
				}
				this.deinitGrid();
			}
			
			base.Dispose(disposing);
		}

		public void CloseInPlaceEditor(bool isCanceled)
		{
			if ( myDataSource != null )
				myDataSource.CloseInPlaceEditor(isCanceled);
		}

		#region Construtor and Destructor Helper Members

		private void initGrid(SendSymbolLinkDelegateType sendSymbolLinkDelegate)
		{
			myGrid = new DalleZo.Avalanche.Grid.GridControl();
			myGrid.Parent = this;
			myGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			myGrid.GotFocus += new EventHandler(myGrid_GotFocus);
			myGrid.LostFocus += new EventHandler(myGrid_LostFocus);
			myGrid.SendSymbolLinkDelegate = sendSymbolLinkDelegate;
		}
		private void deinitGrid()
		{
			if ( myGrid != null )
			{
				// Removing newly created delegates works because delegate equality compares target
				// and method.
				myGrid.GotFocus -= new EventHandler(myGrid_GotFocus);
				myGrid.LostFocus -= new EventHandler(myGrid_LostFocus);
				myGrid.Dispose();
				myGrid = null;
			}
		}

		private void myGrid_GotFocus(object sender, EventArgs e)
		{
			if ( myActivatedEventHandler != null )
				myActivatedEventHandler(this);
		}

		private void myGrid_LostFocus(object sender, EventArgs e)
		{
			if ( myDeactivatedEventHandler != null )
				myDeactivatedEventHandler(this);
		}

		#endregion

		// My events
		public event QControlEventHandler Activated
		{
			add { myActivatedEventHandler += value; }
			remove { myActivatedEventHandler -= value; }
		}
		public event QControlEventHandler Deactivated
		{
			add { myDeactivatedEventHandler += value; }
			remove { myDeactivatedEventHandler -= value; }
		}
		//-------------------------------------------------------------------
		public ThemeRecord Theme
		{
			get { return myDataSource.Theme; }
		}
		public event QControlEventHandler ThemeChanged
		{
			add { myThemeChangedEventHandler += value; }
			remove { myThemeChangedEventHandler -= value; }
		}

		// DomObject and DomObjectContainer impl.
		void DomObjectContainer.GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("DataSource", myDataSource);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// Passes focus on to the grid, whose GotFocus handler then raises Activated.
			myGrid.Select();
			base.OnGotFocus(e);
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			base.WndProc(ref m);
		}

		//-------------------------------------------------------------------
		public void PreviewKey(System.Windows.Forms.KeyEventArgs e)
		{
			myDataSource.PreviewKey(e);
		}

		public QDataSource DataSource
		{
			get { return myDataSource; }
		}
		public DalleZo.Avalanche.Grid.GridControl Grid
		{
			get { return myGrid; }
		}

		// Properties and Methods
		#region Properties and Methods

		public event QControlEventHandler AutoFitColumnsChanged
		{
			add { myAutoFitColumnsChangedEventHandler += value; }
			remove { myAutoFitColumnsChangedEventHandler -= value; }
		}

		public event QControlEventHandler AutoFitFontChanged
		{
			add { myAutoFitFontChangedEventHandler += value; }
			remove { myAutoFitFontChangedEventHandler -= value; }
		}

		public event QControlEventHandler ColumnSetChanged
		{
			add { myColumnSetChangedEventHandler += value; }
			remove { myColumnSetChangedEventHandler -= value; }
		}

		public bool AutoFitColumns
		{
			get { return myDataSource.AutoFitColumns; }
			set { myDataSource.AutoFitColumns = value; }
		}
		public bool AutoFitFont
		{
			get { return myDataSource.AutoFitFont; }
			set { myDataSource.AutoFitFont = value; }
		}

		public string CurrentColumnSetName
		{
			get { return myDataSource.CurrentColumnSetName; }
			set { myDataSource.CurrentColumnSetName = value; }
		}

		public string[] GetAllColumnSetNames()
		{
			return myDataSource.GetAllColumnSetNames();
		}

		public void ChooseAndInsertSymbols()
		{
			myDataSource.ChooseAndInsertSymbols();
		}
		public void InsertTitle()
		{
			myDataSource.InsertTitle();
		}

		//-------------------------------------------------------------------
		public void BestFitColumns()
		{
			myDataSource.BestFitColumns();
		}

		internal void fixShowLongErgonomicName(bool val) { myDataSource.fixShowLongErgonomicName(val); }

		public int OptimalWidth
		{
			// Adds 2 pixels to the grid's optimal width.
			get { return myGrid.OptimalWidth + 2; } // without it there is no proper gray drag rectangle around
		}
		public bool IsOptimalWidth
		{
			// True only when both the client width and the outer width equal OptimalWidth, e.g.
			// 200 and 200 for an OptimalWidth of 200; a border that makes the outer width 204
			// gives false.
			get
			{
				Size clientSize = this.ClientSize;
				int offsetClientToOptimal = clientSize.Width - this.OptimalWidth;
				int offsetOuterToOptimal = this.Width - this.OptimalWidth;

				int gridClientOuterDiff = myGrid.Width - myGrid.ClientSize.Width;
				return ( offsetClientToOptimal == 0 && offsetOuterToOptimal == 0 );
			}
		}

		//-------------------------------------------------------------------

		#region Internal Event handling Members

		private void linkEvents()
		{
			// Null-checked so the stream constructor path stays safe when no data source was read.
			if ( myDataSource != null )
			{
				myDataSource.AutoFitColumnsChanged  += new QDataSource.AutoFitColumnsChangedHandler(OnDataSource_AutoFitColumnsChanged);
				myDataSource.AutoFitFontChanged     += new QDataSource.AutoFitFontChangedHandler(OnDataSource_AutoFitFontChanged);
				myDataSource.ColumnSetChanged       += new QDataSource.ColumnSetChangedHandler(OnDataSource_ColumnSetChanged);
				myDataSource.ThemeChanged           += new QDataSource.ThemeChangedHandler(OnDataSource_ThemeChanged);
			}
		}
		private void unlinkEvents()
		{
			if ( myDataSource != null )
			{
				myDataSource.AutoFitColumnsChanged  -= new QDataSource.AutoFitColumnsChangedHandler(OnDataSource_AutoFitColumnsChanged);
				myDataSource.AutoFitFontChanged     -= new QDataSource.AutoFitFontChangedHandler(OnDataSource_AutoFitFontChanged);
				myDataSource.ColumnSetChanged       -= new QDataSource.ColumnSetChangedHandler(OnDataSource_ColumnSetChanged);
				myDataSource.ThemeChanged           -= new QDataSource.ThemeChangedHandler(OnDataSource_ThemeChanged);
			}
		}

		// QDataSource's public events
		private void OnDataSource_AutoFitColumnsChanged(QDataSource source, bool newValue)
		{
			if ( myAutoFitColumnsChangedEventHandler != null )
				myAutoFitColumnsChangedEventHandler(this); // no info about new value
		}
		private void OnDataSource_AutoFitFontChanged(QDataSource source, bool newValue)
		{
			if ( myAutoFitFontChangedEventHandler != null )
				myAutoFitFontChangedEventHandler(this); // no info about new value
		}
		private void OnDataSource_ColumnSetChanged(QDataSource source, string columnSetName)
		{
			if ( myColumnSetChangedEventHandler != null )
				myColumnSetChangedEventHandler(this); // no info about new value
		}
		private void OnDataSource_ThemeChanged(QDataSource source, ThemeRecord theme)
		{
			if ( myThemeChangedEventHandler != null )
				myThemeChangedEventHandler(this); // no info about new value
		}

		#endregion

		#endregion
	}
}
