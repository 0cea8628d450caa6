/*
 * Provides a WinForms panel where the user picks an X range, a contour range and a Y quantity,
 * feeds those ranges to an OSTestSeriesCalculator, and shows the calculator's result series in a
 * themed chart and table that share one point data provider. Spinner and list edits are kept per
 * range in RangeDescription objects. A 500 ms throttler then calls FireChanged, which copies every
 * stored range into the calculator's XRange and Contour and submits an undo entry. Result events
 * pass through a second throttler into FireCalcResultChanged, which copies the results and
 * rebuilds the display. While the code sets controls itself, myDataChangedEventsEnabled is cleared
 * so those changes are not reported; it is set again and followed by ApplyNewControlParams. Chart
 * drawing objects are kept per X range and Y axis name, and the panel state is serialized in a
 * fixed order that Deserialize reads back in the same order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.IO;
using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource {
	/// <summary>
	/// User control that also takes part in context serialization through IOSSerializableContext;
	/// it owns the chart and grid it creates and adds them to pnlChart and pnlGrid.
	/// </summary>
	public class SimulationControl : System.Windows.Forms.UserControl, IOSSerializableContext {
		/// <summary>
		/// Six X ranges at fixed positions: 0 futures, 1 date, 2 volatility, 3 volatility change, 4
		/// strike, 5 history. SetBESValues and ApplyNewControlParams address them by index, so the
		/// order must not change.
		/// </summary>
		private RangeDescription[] myXRanges;
		/// <summary>
		/// Positions 0 to 3 are built from the X ranges at the same positions, and position 4 is
		/// the Current range; SetBESValues fills only positions 0 to 3.
		/// </summary>
		private RangeDescription[] myContourRanges;
		private YAxisDescription[] myYAxis;
		/// <summary>
		/// Range whose values the X spinners show at the moment; null makes XAxisChanged reload the
		/// spinners without first writing them back into a range.
		/// </summary>
		private RangeDescription myLastXSelection = null;
		private RangeDescription myLastContourSelection = null;
		/// <summary>
		/// Y axis whose chart drawing objects are on screen; its AxisName is the key under which
		/// those objects are stored per X range.
		/// </summary>
		private YAxisDescription myLastYAxisSelection = YAxisDescription.Empty;
		private bool myGridVisible = true;
		private bool myChartVisible = true;

		/// <summary>
		/// Groups bursts of control edits into one FireChanged call after 500 ms; pressing Enter
		/// fires it at once.
		/// </summary>
		private DataChangeEventThrottler myOnChangeThrottler;
		/// <summary>
		/// While false, OnDataChanged and YAxisChanged do nothing, so values set by code do not
		/// start a recalculation.
		/// </summary>
		private bool myDataChangedEventsEnabled = true;
		private DataChangeEventThrottler myOnNewCalcResultThrottler;

		private ThemedChart myChart;
		private ThemedSimulationTable myGrid;
		/// <summary>
		/// Grid width saved when the chart is hidden, so the split can be restored when the chart
		/// is shown again.
		/// </summary>
		private int myPrevGridWidth;

		private OSTestSeriesCalculator myOSCalculator = null;
		/// <summary>
		/// Copy of the last calculator result, or null when no result has arrived since the
		/// calculator was assigned; ConditionalOnDataChanged uses it to redraw without
		/// recalculating.
		/// </summary>
		private OSPointSeries[] myLastResults;
		private GetMenuItemsFunction myGetExternalMenuItems = null;
		private EventHandler myExternalDisplayPropertiesHandler = null;

		/// <summary>
		/// Width change applied to panel2 when its vertical scrollbar appears or disappears; -1
		/// until it is first computed.
		/// </summary>
		private int myPropsGrowDelta = -1;
		private bool myLastPropsVScrollVisible;
		private ThemeRecord myTheme = null;
		private VoidFunctionString mySubmitUndo = null;
		/// <summary>
		/// SubmitUndo reports only while this count is zero.
		/// </summary>
		private int myUndoSuspendCount = 0;
		/// <summary>
		/// While true, PopulateChartAndGrid returns at once, so the display stays as it was until
		/// DropSnapshot.
		/// </summary>
		private bool myIsSnapshotActive = false;

		/// <summary>
		/// Priority for the default contour: XAxisChanged picks the first type here that the
		/// filtered contour list holds, so with X = Futures the Date contour is chosen.
		/// </summary>
		private static EOSXRangeType[] ourContourDefaultOrder
			= new EOSXRangeType[]{ EOSXRangeType.FuturesRange, EOSXRangeType.DateRange, EOSXRangeType.VolatilityRange,
									EOSXRangeType.VolatilityChangeRange, EOSXRangeType.CurrentRange
								 };
		/// <summary>
		/// Y axis selected by the constructor, P/L.
		/// </summary>
		private static EYAxisType ourYDefaultItem = EYAxisType.PL;

		//-- BEGIN designer variables
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox chkDollar;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.ComboBox lstContourType;
		private DalleZo.Avalanche.OptionSource.UniversalUpDown spnXBegin;
		private System.Windows.Forms.ComboBox lstXType;
		private DalleZo.Avalanche.OptionSource.UniversalUpDown spnXStep;
		private DalleZo.Avalanche.OptionSource.UniversalUpDown spnXEnd;
		private DalleZo.Avalanche.OptionSource.UniversalUpDown spnContEnd;
		private DalleZo.Avalanche.OptionSource.UniversalUpDown spnContStep;
		private DalleZo.Avalanche.OptionSource.UniversalUpDown spnContBegin;
		private System.Windows.Forms.ComboBox lstYType;
		private System.Windows.Forms.Panel pnlChart;
		private System.Windows.Forms.Panel pnlGrid;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label lblMY;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ListView lvUnderlyingData;
		private System.Windows.Forms.Label lblValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		//-- END designer variables

		public SimulationControl(OSTestSeriesCalculator osCalculator, ThemeRecordFunction getDefaultTheme,
								EventHandler externalDisplayPropertiesHandler, VoidFunctionString submitUndo) {

			// Must run first, because every line below uses the designer controls.
			InitializeComponent();
			mySubmitUndo = submitUndo;
			myExternalDisplayPropertiesHandler = externalDisplayPropertiesHandler;
			// Off during construction so the selections made below do not start throttled
			// recalculations.
			myDataChangedEventsEnabled = false;

			// The chart and grid get the same theme function, properties handler and undo callback
			// as this control.
			myChart = new ThemedChart(getDefaultTheme, myExternalDisplayPropertiesHandler, mySubmitUndo);
			pnlChart.Controls.Add(myChart);
			myChart.Dock = System.Windows.Forms.DockStyle.Fill;
			myChart.GetExternalMenuItems = new GetMenuItemsFunction(OnGetExternalMenuItems);
			myChart.OnActiveChartToolChangedEvent += new VoidFunction(ActiveChartToolChanged);
			// Updates the X axis title when the chart's title style changes.
			myChart.Settings.OnPropertyChangedEvent += new VoidFunction(OnChartSettingsPropertyChanged);

			myGrid = new ThemedSimulationTable(getDefaultTheme, myExternalDisplayPropertiesHandler, mySubmitUndo);
			pnlGrid.Controls.Add(myGrid);
			myGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			myGrid.GetExternalMenuItems = new GetMenuItemsFunction(OnGetExternalMenuItems);

			// Creates list of "X range" items
			myXRanges = new RangeDescription[]{
				new RangeDescription(
					new StringCallbackDelegate(BaseUnderlyingSymbolName),
					EOSXRangeType.FuturesRange,
					"Futures", "Futures", "Futures Prices",
					EUpDownType.Price, EUpDownType.Price,
					1, 1, 0, true),
				new RangeDescription(
					null,
					EOSXRangeType.DateRange,
					"Time", "Date", "Date Range",
					EUpDownType.Date, EUpDownType.Integer,
					1, 1, 0, false),
				new RangeDescription(
					null,
					EOSXRangeType.VolatilityRange,
					"Volatility", "Vol.", "Volatility Range",
					EUpDownType.Decimal, EUpDownType.Decimal,
					0.025, 0.005, 4, false),
				new RangeDescription(
					null,
					EOSXRangeType.VolatilityChangeRange,
					"Vol.Change", "Vol.Chg", "Vol.Change Range",
					EUpDownType.Decimal, EUpDownType.Decimal,
					0.025, 0.005, 4, false),
				new RangeDescription(
					null,
					EOSXRangeType.StrikeRange,
					"Strike", "Strike", "Strike Prices",
					EUpDownType.Price, EUpDownType.Price,
					1, 1, 0, true),
				new RangeDescription(
					null,
					EOSXRangeType.HistoryRange,
					"History", "History", "History",
					EUpDownType.Date, EUpDownType.Integer,
					1, 1, 0, false)
			};

			// Creates list of "Contour ranges" objects
			myContourRanges = new RangeDescription[]{
				new RangeDescription(myXRanges[0]),
				new RangeDescription(myXRanges[1]),
				new RangeDescription(myXRanges[2]),
				new RangeDescription(myXRanges[3]),
				new RangeDescription(
					null,
					EOSXRangeType.CurrentRange,
					"Current", "Cur", "Current Values",
					EUpDownType.Date, EUpDownType.Integer,
					1, 1, 0, false)
			};

			// Creates list of "YAxis" items
			myYAxis = new YAxisDescription[]{
				new YAxisDescription(EYAxisType.Theo, "Theo", "Theoretical Options Market Value"),
				new YAxisDescription(EYAxisType.PL, "P/L", "Theoretical Profit and Loss"),
				new YAxisDescription(EYAxisType.Delta, "Delta", "Theoretical Delta"),
				new YAxisDescription(EYAxisType.Gamma, "Gamma", "Theoretical Gamma"),
				new YAxisDescription(EYAxisType.Theta, "Theta", "Theoretical Theta"),
				new YAxisDescription(EYAxisType.Vega, "Vega", "Theoretical Vega"),
				new YAxisDescription(EYAxisType.USD_Theo, "$Theo", "Theoretical Options Market $Value"),
				new YAxisDescription(EYAxisType.USD_PL, "$P/L", "Theoretical $ Profit and Loss"),
				new YAxisDescription(EYAxisType.USD_Theta, "$Theta", "Theoretical $Theta"),
				new YAxisDescription(EYAxisType.USD_Vega, "$Vega", "Theoretical $Vega"),
				new YAxisDescription(EYAxisType.CallImpVol, "CallImpVol", "Call Implied Volatility"),
				new YAxisDescription(EYAxisType.PutImpVol, "PutImpVol", "Put Implied Volatility"),
				new YAxisDescription(EYAxisType.ImpVol, "ImpVol", "Implied Volatility")
			};

			// Both throttlers wait 500 ms: the first applies control values and submits undo, the
			// second redraws from new results.
			myOnChangeThrottler = new DataChangeEventThrottler(new VoidFunction(FireChanged), 500);
			myOnNewCalcResultThrottler = new DataChangeEventThrottler(new VoidFunction(FireCalcResultChanged), 500, false);

			// Only the X and Y lists are filled here; XAxisChanged fills the contour list, because
			// its items depend on the X choice.
			FillControlPanel();

			// Attached after the lists are filled, so filling them raises no selection handlers.
			lstXType.SelectedIndexChanged += new System.EventHandler(this.XAxisChanged);
			lstContourType.SelectedIndexChanged += new System.EventHandler(this.ContourChanged);
			lstYType.SelectedIndexChanged += new System.EventHandler(this.YAxisChanged);

			AssignValueChangedEventHandlers();
			chkDollar.CheckStateChanged += new System.EventHandler(this.ControlValueChanged);

			// Runs XAxisChanged, which loads the futures range into the spinners, builds the
			// contour list and selects its default contour.
			lstXType.SelectedIndex = 0;

			// YAxisChanged returns early while events are off, so the chosen Y axis is recorded by
			// hand on the next line.
			foreach (YAxisDescription yAxis in lstYType.Items) {
				if (yAxis.AxisType == ourYDefaultItem) {
					lstYType.SelectedItem = yAxis;
					break;
				}
			}
			myLastYAxisSelection = (YAxisDescription)lstYType.SelectedItem;

			// The setter resets to default ranges when given null; for a calculator it loads that
			// calculator's ranges, turns events back on and applies the control values.
			OSCalculator = osCalculator;

			FormatDefinition.Changed += new FormatDefinitionChanged(OnFormatDefinitionChanged);
			// A small positive price minimum for both step spinners;
			// AddFormatDefinitionToPriceControls later replaces it with the instrument's minimum
			// price move.
			spnXStep.PriceMin = new Price(0.00001);
			spnContStep.PriceMin = new Price(0.00001);

			// Events are turned back on before the final apply, so the control values are pushed
			// to the calculator once setup is complete.
			myDataChangedEventsEnabled = true;
			ApplyNewControlParams();
		}

		#region Active Chart Tool interface
		/// <summary>
		/// Supplied as a callback to the futures range description; it gives null while no
		/// calculator is set.
		/// </summary>
		private string BaseUnderlyingSymbolName() {
			if (myOSCalculator != null)
				return myOSCalculator.UnderlyingData.Symbol;
			else
				return null;
		}

		/// <summary>
		/// Re-raises the chart's active tool change to listeners of this control.
		/// </summary>
		public event VoidFunction OnActiveChartToolChangedEvent;
		private void ActiveChartToolChanged() {
			if (OnActiveChartToolChangedEvent != null)
				OnActiveChartToolChangedEvent();
		}

		public IChartTool GetActiveChartTool() {
			if (myChart == null)
				return null;
			else
				return myChart.ActiveTool;
		}
		#endregion
		#region properties
		/// <summary>
		/// The stored callback is called twice each time a menu is built, once for the Top items
		/// and once for the Bottom items.
		/// </summary>
		public GetMenuItemsFunction GetExternalMenuItems {
			set { myGetExternalMenuItems = value; }
		}
		/// <summary>
		/// Keeps its own clone of the theme and disposes the previous clone; null clears the theme
		/// and passes null on to the chart and grid.
		/// </summary>
		public ThemeRecord Theme {
			get { return myTheme; }
			set {
				if (myTheme != null)
					myTheme.Dispose();
				myTheme = null;
				if (value != null)
					myTheme = value.Clone();

				myChart.ApplyTheme(myTheme);
				myGrid.ApplyTheme(myTheme);
			}
		}
		public bool CanReinitRange() {
			return (myOSCalculator != null);
		}
		/// <summary>
		/// Has the calculator recompute its range values, then assigns the same calculator again so
		/// the spinners reload from its updated XRange and Contour.
		/// </summary>
		public void ReinitRange() {
			if (myOSCalculator == null)
				return;

			myOSCalculator.RecalculateRangeValues();
			OSCalculator = myOSCalculator;
		}
		/// <summary>
		/// Handlers are detached from the old calculator before the swap, and the cached results
		/// are dropped, so results from the old calculator are never drawn.
		/// </summary>
		public OSTestSeriesCalculator OSCalculator {
			get { return myOSCalculator; }
			set {
				// Clears the underlying data list first, so it is empty when the new value is
				// null.
				ShowUnderlyingDataExt(null);
				if (value == null)
					SetDefaultBESValues();

				if (myOSCalculator != null) {
					myOSCalculator.UnderlyingData.Changed -= new OSUnderlyingDataEvent(OnUnderlyingDataChanged);
					myOSCalculator.ResultChanged -= new OSTestSeriesCalculatorEvent(OnOSResultChanged);
				}

				myOSCalculator = value;
				myLastResults = null;
				if (myOSCalculator == null)
					return;

				// Off while the new ranges are loaded, so each spinner update is not reported as a
				// user edit.
				myDataChangedEventsEnabled = false;
				
				ShowUnderlyingDataExt(myOSCalculator.UnderlyingData);

				// The format definition is applied only once the underlying data reports it is
				// ready.
				if (myOSCalculator.UnderlyingData.isReady) {
					AddFormatDefinitionToPriceControls(myOSCalculator.UnderlyingData.FormatDef);
				}

				// initialize control values
				SetBESValues(myOSCalculator.XRange, myOSCalculator.Contour);

				// Clearing both selections stops XAxisChanged from writing the old spinner values
				// over the ranges just loaded, and makes it reload even if the same X item stays
				// selected.
				myLastContourSelection = null;
				myLastXSelection = null;
				if (lstXType.SelectedItem != null)
					XAxisChanged(lstXType, null);

				// Subscribed only after loading, so no result or data event arrives while the
				// controls are half set.
				myOSCalculator.ResultChanged += new OSTestSeriesCalculatorEvent(OnOSResultChanged);
				myOSCalculator.UnderlyingData.Changed += new OSUnderlyingDataEvent(OnUnderlyingDataChanged);

				// Turns events back on, then applies the control values once so the calculator and
				// the control agree.
				myDataChangedEventsEnabled = true;
				ApplyNewControlParams();
			}
		}

		/// <summary>
		/// Sets every range to the values from OSXRangeData.CreateRangeDefault, used when no
		/// calculator is assigned.
		/// </summary>
		private void SetDefaultBESValues() {
			SetBESValues(OSXRangeData.CreateRangeDefault(), OSXRangeData.CreateRangeDefault());
		}

		/// <summary>
		/// Maps the calculator's named ranges to array positions; note the argument order begin,
		/// end, step. The Current contour at position 4 is not set.
		/// </summary>
		private void SetBESValues(OSXRangeData xRange, OSXRangeData cRange) {
			myXRanges[0].SetBESValues(xRange.Futures.Begin, xRange.Futures.End, xRange.Futures.Step);
			myXRanges[1].SetBESValues(xRange.Time.Begin, xRange.Time.End, xRange.Time.Step);
			myXRanges[2].SetBESValues(xRange.Volatility.Begin, xRange.Volatility.End, xRange.Volatility.Step);
			myXRanges[3].SetBESValues(xRange.VolChange.Begin, xRange.VolChange.End, xRange.VolChange.Step);
			myXRanges[4].SetBESValues(xRange.Strike.Begin, xRange.Strike.End, xRange.Strike.Step);
			myXRanges[5].SetBESValues(xRange.History.Begin, xRange.History.End, xRange.History.Step);

			myContourRanges[0].SetBESValues(cRange.Futures.Begin, cRange.Futures.End, cRange.Futures.Step);
			myContourRanges[1].SetBESValues(cRange.Time.Begin, cRange.Time.End, cRange.Time.Step);
			myContourRanges[2].SetBESValues(cRange.Volatility.Begin, cRange.Volatility.End, cRange.Volatility.Step);
			myContourRanges[3].SetBESValues(cRange.VolChange.Begin, cRange.VolChange.End, cRange.VolChange.Step);
		}

		/// <summary>
		/// Paired with RemoveValueChangedEventHandlers around spinner values set by code, so
		/// ControlValueChanged does not correct begin against end in the middle of a load.
		/// </summary>
		private void AssignValueChangedEventHandlers() {
			spnXBegin.OnValueChangedEvent += new System.EventHandler(this.ControlValueChanged);
			spnXStep.OnValueChangedEvent += new System.EventHandler(this.ControlValueChanged);
			spnXEnd.OnValueChangedEvent += new System.EventHandler(this.ControlValueChanged);
			spnContBegin.OnValueChangedEvent += new System.EventHandler(this.ControlValueChanged);
			spnContStep.OnValueChangedEvent += new System.EventHandler(this.ControlValueChanged);
			spnContEnd.OnValueChangedEvent += new System.EventHandler(this.ControlValueChanged);
		}

		private void RemoveValueChangedEventHandlers() {
			spnXBegin.OnValueChangedEvent -= new System.EventHandler(this.ControlValueChanged);
			spnXStep.OnValueChangedEvent -= new System.EventHandler(this.ControlValueChanged);
			spnXEnd.OnValueChangedEvent -= new System.EventHandler(this.ControlValueChanged);
			spnContBegin.OnValueChangedEvent -= new System.EventHandler(this.ControlValueChanged);
			spnContStep.OnValueChangedEvent -= new System.EventHandler(this.ControlValueChanged);
			spnContEnd.OnValueChangedEvent -= new System.EventHandler(this.ControlValueChanged);
		}

		/// <summary>
		/// Refuses to hide the grid while the chart is already hidden and this control is visible,
		/// so at least one pane stays on screen; while the control is hidden both may be turned
		/// off.
		/// </summary>
		public bool GridVisible {
			get { return myGridVisible; }
			set {
				if (myGridVisible == value || (!value && !myChartVisible && this.Visible))
					return;

				myGridVisible = value;
				pnlGrid.Visible = value;
				splitter.Visible = value;
				SubmitUndo("toggle Grid visibility");
			}
		}

		/// <summary>
		/// Same guard as GridVisible. Hiding the chart saves the grid width and docks the grid to
		/// fill the space; showing it docks the grid left again at the saved width.
		/// </summary>
		public bool ChartVisible {
			get { return myChartVisible; }
			set {
				if (myChartVisible == value || (!value && !myGridVisible && this.Visible))
					return;

				myChartVisible = value;
				pnlChart.Visible = value;
				if (!myChartVisible) {
					myPrevGridWidth = pnlGrid.Width;
					splitter.Visible = false;
					pnlGrid.Dock = System.Windows.Forms.DockStyle.Fill;
				}
				else {
					pnlGrid.Dock = System.Windows.Forms.DockStyle.Left;
					pnlGrid.Width = myPrevGridWidth;
					splitter.Visible = true;
				}
				SubmitUndo("toggle Chart visibility");
			}
		}
		#endregion

		public void ChangeChartTool(ChartToolInfo toolInfo) {
			if (myChart != null)
				myChart.ChangeChartTool(toolInfo);
		}

		/// <summary>
		/// All six spinners take the instrument's formatting, with the minimum price move as their
		/// lower bound; this also replaces the step minimum set in the constructor.
		/// </summary>
		private void AddFormatDefinitionToPriceControls(FormatDefinition formatDef) {
			spnXBegin.FormatDefinition = formatDef;
			spnXBegin.PriceMin = new Price(formatDef.MinimumPriceMove);
			spnXStep.FormatDefinition = formatDef;
			spnXStep.PriceMin = new Price(formatDef.MinimumPriceMove);
			spnXEnd.FormatDefinition = formatDef;
			spnXEnd.PriceMin = new Price(formatDef.MinimumPriceMove);
			spnContBegin.FormatDefinition = formatDef;
			spnContBegin.PriceMin = new Price(formatDef.MinimumPriceMove);
			spnContStep.FormatDefinition = formatDef;
			spnContStep.PriceMin = new Price(formatDef.MinimumPriceMove);
			spnContEnd.FormatDefinition = formatDef;
			spnContEnd.PriceMin = new Price(formatDef.MinimumPriceMove);
		}

		/// <summary>
		/// Adds the description objects themselves as list items, so SelectedItem casts back to
		/// RangeDescription or YAxisDescription.
		/// </summary>
		private void FillControlPanel() {
			lstXType.Items.Clear();
			foreach (RangeDescription range in myXRanges)
				lstXType.Items.Add(range);

			lstYType.Items.Clear();
			foreach (YAxisDescription yAxis in myYAxis)
				lstYType.Items.Add(yAxis);
		}

		/// <summary>
		/// Turning events back on through this setter also reports one change.
		/// </summary>
		private bool DataChangedEventsEnabled {
			set {
				if (myDataChangedEventsEnabled == value)
					return;

				myDataChangedEventsEnabled = value;
				if (myDataChangedEventsEnabled)
					OnDataChanged();
			}
		}

		/// <summary>
		/// Writes the X spinner values back into the range they belong to; note the order begin,
		/// end, step.
		/// </summary>
		private void StoreCurrentXRangeValues() {
			if (myLastXSelection != null)
				myLastXSelection.SetBESValues(spnXBegin.Value, spnXEnd.Value, spnXStep.Value);
		}

		/// <summary>
		/// History X hides the contour and Y groups and the X step; a Current contour hides the
		/// contour spinners and labels. Requires myLastXSelection to be set.
		/// </summary>
		private void SetVisibilities() {
			if (myLastXSelection.RangeType == EOSXRangeType.HistoryRange) {
				groupBox2.Visible = false;
				groupBox3.Visible = false;
				spnXStep.Visible = false;
				label2.Visible = false;
			}
			else {
				groupBox2.Visible = true;
				groupBox3.Visible = true;
				spnXStep.Visible = true;
				label2.Visible = true;
			}

			if (myLastContourSelection != null) {
				bool showContourValues = myLastContourSelection.RangeType != EOSXRangeType.CurrentRange;
				label6.Visible = showContourValues;
				label5.Visible = showContourValues;
				label4.Visible = showContourValues;
				spnContBegin.Visible = showContourValues;
				spnContStep.Visible = showContourValues;
				spnContEnd.Visible = showContourValues;
			}
		}

		/// <summary>
		/// Stores the outgoing spinner values, swaps chart objects between the old and new X range,
		/// reconfigures and reloads the X spinners, rebuilds the contour list and reports a change.
		/// </summary>
		private void XAxisChanged(object sender, System.EventArgs e) {
			// Runs before the same-item check, so edits are saved into the current range even when
			// the selection did not move.
			StoreCurrentXRangeValues();
			if (myLastXSelection != null && myLastXSelection == (RangeDescription)lstXType.SelectedItem)
				return;

			if (lstXType.SelectedItem != null) {
				// Saves the chart objects under the outgoing X range and current Y axis, then
				// shows those stored for the incoming X range.
				if (myLastXSelection != null && !YAxisDescription.IsEmpty(myLastYAxisSelection))
					StoreVisualObjects(myLastXSelection, myLastYAxisSelection);

				myLastXSelection = (RangeDescription)lstXType.SelectedItem;
				if (!YAxisDescription.IsEmpty(myLastYAxisSelection))
					RestoreVisualObjects(myLastXSelection, myLastYAxisSelection);

				// Type, increment and decimal places are set before the values, so the loaded
				// values are read in the new range's unit.
				spnXBegin.UpDownType = myLastXSelection.BeginEndUpDownType;
				spnXStep.UpDownType = myLastXSelection.StepUpDownType;
				spnXEnd.UpDownType = myLastXSelection.BeginEndUpDownType;
				spnXBegin.Increment = (decimal)myLastXSelection.BeginEndIncrement;
				spnXStep.Increment = (decimal)myLastXSelection.StepIncrement;
				spnXEnd.Increment = (decimal)myLastXSelection.BeginEndIncrement;
				spnXBegin.DecimalPlaces = myLastXSelection.DecimalPlaces;
				// The step minimum is one unit of the last decimal place: 0 places gives 1, and 4
				// places gives about 0.0001.
				spnXStep.NumericMin = (decimal)(myLastXSelection.DecimalPlaces == 0 ? 1d : Math.Pow(0.1f, myLastXSelection.DecimalPlaces));
				spnXStep.DecimalPlaces = myLastXSelection.DecimalPlaces;
				spnXEnd.DecimalPlaces = myLastXSelection.DecimalPlaces;

				// A null begin value means this range has never been stored, so the spinners keep
				// what they show; handlers stay detached while the three values are set.
				if (myLastXSelection.LastBeginValue != null) {
					RemoveValueChangedEventHandlers();
					try {
						spnXBegin.Value = myLastXSelection.LastBeginValue;
						spnXStep.Value = myLastXSelection.LastStepValue;
						spnXEnd.Value = myLastXSelection.LastEndValue;
					}
					finally {
						AssignValueChangedEventHandlers();
					}
				}

				// Price based X axes show a vertical marker at the underlying's theoretical price;
				// every other axis hides it.
				if ((myLastXSelection.RangeType == EOSXRangeType.FuturesRange || myLastXSelection.RangeType == EOSXRangeType.StrikeRange)
					&& myOSCalculator != null) {
					myChart.PlotArea.XMarker = myOSCalculator.UnderlyingData.TheoreticalPrice.AsDouble;
					myChart.PlotArea.XMarkerVisible = true;
				}
				else
					myChart.PlotArea.XMarkerVisible = false;
			}

			// the contour list holds every range that can be combined with the selected X range
			lstContourType.SelectedIndexChanged -= new System.EventHandler(this.ContourChanged);
			lstContourType.Items.Clear();
			// Expects lstXType to have a selection.
			RangeDescription xSelection = (RangeDescription)lstXType.SelectedItem;
			// Skips the X type itself, pairs Volatility with Volatility Change in both directions,
			// and allows Current only with Strike. For example, X = Volatility leaves Futures and
			// Date, and X = Strike leaves Futures, Date, Volatility, Vol.Change and Current.
			foreach (RangeDescription contour in myContourRanges) {
				if (xSelection.RangeType == contour.RangeType)
					continue;
				if (xSelection.RangeType == EOSXRangeType.VolatilityRange && contour.RangeType == EOSXRangeType.VolatilityChangeRange)
					continue;
				if (contour.RangeType == EOSXRangeType.VolatilityRange && xSelection.RangeType == EOSXRangeType.VolatilityChangeRange)
					continue;
				if (xSelection.RangeType != EOSXRangeType.StrikeRange && contour.RangeType == EOSXRangeType.CurrentRange)
					continue;
				lstContourType.Items.Add(contour);
			}
			// Reattached before the default is selected, so that selection runs ContourChanged and
			// loads the contour spinners.
			lstContourType.SelectedIndexChanged += new System.EventHandler(this.ContourChanged);

			RangeDescription defaultContour = null;
			// Both loops stop at the first match, so the first type in the priority order that the
			// list holds wins; X = Strike gives Futures.
			for (int i = 0; i < ourContourDefaultOrder.Length && defaultContour == null; i++) {
				for (int j = 0; j < lstContourType.Items.Count && defaultContour == null; j++) {
					if (((RangeDescription)lstContourType.Items[j]).RangeType == ourContourDefaultOrder[i])
						defaultContour = (RangeDescription)lstContourType.Items[j];
				}
			}
			if (defaultContour != null)
				lstContourType.SelectedItem = defaultContour;
			else
				lstContourType.SelectedIndex = 0;

			// Run after both selections are set, because the visibility rules read both of them.
			SetVisibilities();
			OnDataChanged();
		}

		/// <summary>
		/// Also refreshes visibilities, since ApplyNewControlParams reaches this path with no
		/// selection event.
		/// </summary>
		private void StoreCurrentContourValues() {
			SetVisibilities();
			if (myLastContourSelection != null)
				myLastContourSelection.SetBESValues(spnContBegin.Value, spnContEnd.Value, spnContStep.Value);
		}

		/// <summary>
		/// Same pattern as XAxisChanged for the contour spinners, without chart objects and without
		/// rebuilding any list.
		/// </summary>
		private void ContourChanged(object sender, System.EventArgs e) {
			StoreCurrentContourValues();
			if (myLastContourSelection != null && myLastContourSelection == (RangeDescription)lstContourType.SelectedItem)
				return;

			if (lstContourType.SelectedItem != null) {
				myLastContourSelection = (RangeDescription)lstContourType.SelectedItem;
				spnContBegin.UpDownType = myLastContourSelection.BeginEndUpDownType;
				spnContStep.UpDownType = myLastContourSelection.StepUpDownType;
				spnContEnd.UpDownType = myLastContourSelection.BeginEndUpDownType;
				spnContBegin.Increment = (decimal)myLastContourSelection.BeginEndIncrement;
				spnContStep.Increment = (decimal)myLastContourSelection.StepIncrement;
				spnContEnd.Increment = (decimal)myLastContourSelection.BeginEndIncrement;
				spnContBegin.DecimalPlaces = myLastContourSelection.DecimalPlaces;
				spnContStep.NumericMin = (decimal)(myLastContourSelection.DecimalPlaces == 0 ? 1d : Math.Pow(0.1f, myLastContourSelection.DecimalPlaces));
				spnContStep.DecimalPlaces = myLastContourSelection.DecimalPlaces;
				spnContEnd.DecimalPlaces = myLastContourSelection.DecimalPlaces;

				// Loads the stored contour values with handlers detached; the finally block clamps
				// negative volatilities before the handlers come back.
				if (myLastContourSelection.LastBeginValue != null) {
					RemoveValueChangedEventHandlers();
					try {
						spnContBegin.Value = myLastContourSelection.LastBeginValue;
						spnContStep.Value = myLastContourSelection.LastStepValue;
						spnContEnd.Value = myLastContourSelection.LastEndValue;
					}
					finally {
						CheckNegativeVolatilityValues();
						AssignValueChangedEventHandlers();
					}
				}
			}
			OnDataChanged();
		}

		/// <summary>
		/// Ignored while events are off, so code that selects a Y axis at those times has to set
		/// myLastYAxisSelection and restore chart objects itself.
		/// </summary>
		private void YAxisChanged(object sender, System.EventArgs e) {
			if (!myDataChangedEventsEnabled)
				return;

			// Chart objects are saved under the previous Y axis before the new one's are restored
			// for the same X range.
			if (!YAxisDescription.IsEmpty(myLastYAxisSelection))
				StoreVisualObjects((RangeDescription)lstXType.SelectedItem, myLastYAxisSelection);

			myLastYAxisSelection = (YAxisDescription)lstYType.SelectedItem;
			RestoreVisualObjects((RangeDescription)lstXType.SelectedItem, myLastYAxisSelection);
			// A Y change only reprojects existing results, so it redraws directly when results
			// exist and asks for a recalculation only when none have arrived.
			ConditionalOnDataChanged();
		}

		private void StoreVisualObjects(RangeDescription xRange, YAxisDescription yAxis) {
			// The chart's current drawing objects are stored in the X range's holder under the Y
			// axis name, replacing or adding that entry.
			xRange.VisualObjects.AddVisualObjects(yAxis.AxisName, myChart.VisualObjectManager.GetVisualObjects(false));
		}

		private void RestoreVisualObjects(RangeDescription xRange, YAxisDescription yAxis) {
			// The chart is cleared first, so a combination with nothing stored shows no objects.
			myChart.VisualObjectManager.RemoveAllObjects();
			ArrayList visualObjects = xRange.VisualObjects.GetVisualObjects(yAxis.AxisName);
			if (visualObjects == null)
				return;

			// Each stored entry is a string that ChartToolFactory turns back into a chart tool on
			// this chart.
			foreach (string toolData in visualObjects) {
				myChart.VisualObjectManager.AddVisualObject(
					(IVisualObject)ChartToolFactory.CreateChartTool(toolData, myChart, new VoidFunction(myChart.CancelActiveTool), false));
			}
		}

		/// <summary>
		/// Keeps begin no greater than end by moving the other spinner to the edited value: begin
		/// 100 and end 120, with begin typed as 130, sets end to 130. Every edit is then reported
		/// to the throttler, including the dollar check box.
		/// </summary>
		private void ControlValueChanged(object sender, System.EventArgs e) {
			if (sender == spnXBegin || sender == spnXEnd) {
				RangeDescription xRange = (RangeDescription)lstXType.SelectedItem;
				if (IsBeginAfterEnd(xRange, spnXBegin.Value, spnXEnd.Value)) {
					if (sender == spnXBegin)
						spnXEnd.Value = spnXBegin.Value;
					else
						spnXBegin.Value = spnXEnd.Value;
				}
			}
			else if (sender == spnContBegin || sender == spnContEnd) {
				// Volatility contour values are clamped to zero before the order check.
				CheckNegativeVolatilityValues();
				RangeDescription contour = (RangeDescription)lstContourType.SelectedItem;
				if (IsBeginAfterEnd(contour, spnContBegin.Value, spnContEnd.Value)) {
					if (sender == spnContBegin)
						spnContEnd.Value = spnContBegin.Value;
					else
						spnContBegin.Value = spnContEnd.Value;
				}
			}
			OnDataChanged();
		}

		/// <summary>
		/// DateRange compares its values as dates; every other type compares them as doubles.
		/// </summary>
		private static bool IsBeginAfterEnd(RangeDescription range, object beginValue, object endValue) {
			if (range.RangeType == EOSXRangeType.DateRange)
				return UniversalUpDown.ObjToDate(beginValue) > UniversalUpDown.ObjToDate(endValue);
			else
				return UniversalUpDown.ObjToDouble(beginValue) > UniversalUpDown.ObjToDouble(endValue);
		}

		/// <summary>
		/// For a volatility contour, negative begin or end values become 0, so -0.05 becomes 0.
		/// Requires a contour selection.
		/// </summary>
		private void CheckNegativeVolatilityValues() {
			RangeDescription contour = (RangeDescription)lstContourType.SelectedItem;
			if (contour.RangeType == EOSXRangeType.VolatilityRange) {
				spnContBegin.Value = Math.Max(0d, UniversalUpDown.ObjToDouble(spnContBegin.Value));
				spnContEnd.Value = Math.Max(0d, UniversalUpDown.ObjToDouble(spnContEnd.Value));
			}
		}

		/// <summary>
		/// Writes the symbol and value into the labels of groupBox4.
		/// </summary>
		private void ShowUnderlyingData(string uSymbol, string uValue) {
			lblMY.Text = uSymbol;
			lblValue.Text = uValue;
		}

		/// <summary>
		/// One row per price difference, paired by index with MYs, so MYs must be at least as long
		/// as StrTheoreticalPriceDiffs; null only clears the list.
		/// </summary>
		private void ShowUnderlyingDataExt(OSUnderlyingData data) {
			if (data == null) {
				lvUnderlyingData.Items.Clear();
				return;
			}

			string[] monthYears = data.MYs;
			string[] priceDiffs = data.StrTheoreticalPriceDiffs;
			lvUnderlyingData.Items.Clear();
			for (int i = 0; i < priceDiffs.Length; i++)
				lvUnderlyingData.Items.Add(new ListViewItem(new string[] { monthYears[i], priceDiffs[i] }));
		}

		/// <summary>
		/// Does not apply anything itself; it only restarts the throttler's wait.
		/// </summary>
		private void OnDataChanged() {
			if (myDataChangedEventsEnabled)
				myOnChangeThrottler.ReportDataChanged();
		}

		/// <summary>
		/// With results cached, it redraws at once and records undo directly, because no
		/// recalculation is needed.
		/// </summary>
		private void ConditionalOnDataChanged() {
			if (myLastResults != null) {
				PopulateChartAndGrid();
				SubmitUndo("change Test Control parameters");
				return;
			}
			OnDataChanged();
		}

		/// <summary>
		/// Throttler callback: pushes the control values to the calculator, then records one undo
		/// step for the whole burst of edits.
		/// </summary>
		private void FireChanged() {
			ApplyNewControlParams();
			SubmitUndo("change Test Control parameters");
		}

		/// <summary>
		/// Stores the spinner values first so the edits of the current selections reach the
		/// calculator; with no calculator it stops after storing. Any exception is dropped, leaving
		/// whatever fields were assigned before it.
		/// </summary>
		private void ApplyNewControlParams() {
			StoreCurrentXRangeValues();
			StoreCurrentContourValues();
			if (myOSCalculator == null)
				return;

			try {
				// The calculator is disabled while its ranges are replaced one by one and
				// re-enabled in finally, even if a conversion throws.
				myOSCalculator.Enabled = false;
				try {
					// Same lock as PopulateChartAndGrid, so a redraw never reads range types
					// halfway through this update.
					lock (this) {
						OSXRangeData xRange = myOSCalculator.XRange;
						xRange.Futures = new OSPriceRange(UniversalUpDown.ObjToDouble(myXRanges[0].LastBeginValue),
							UniversalUpDown.ObjToDouble(myXRanges[0].LastEndValue), UniversalUpDown.ObjToDouble(myXRanges[0].LastStepValue));
						xRange.Strike = new OSPriceRange(UniversalUpDown.ObjToDouble(myXRanges[4].LastBeginValue),
							UniversalUpDown.ObjToDouble(myXRanges[4].LastEndValue), UniversalUpDown.ObjToDouble(myXRanges[4].LastStepValue));
						// The date step is unboxed with (int), so date ranges must hold their step
						// as a boxed int, as SetBESValues and deserialization supply it.
						xRange.Time = new OSDateRange(UniversalUpDown.ObjToDate(myXRanges[1].LastBeginValue),
							UniversalUpDown.ObjToDate(myXRanges[1].LastEndValue), (int)myXRanges[1].LastStepValue);
						xRange.History = new OSDateRange(UniversalUpDown.ObjToDate(myXRanges[5].LastBeginValue),
							UniversalUpDown.ObjToDate(myXRanges[5].LastEndValue), (int)myXRanges[5].LastStepValue);
						xRange.Volatility = new OSVolatilityRange(UniversalUpDown.ObjToDouble(myXRanges[2].LastBeginValue),
							UniversalUpDown.ObjToDouble(myXRanges[2].LastEndValue), UniversalUpDown.ObjToDouble(myXRanges[2].LastStepValue));
						xRange.VolChange = new OSVolatilityRange(UniversalUpDown.ObjToDouble(myXRanges[3].LastBeginValue),
							UniversalUpDown.ObjToDouble(myXRanges[3].LastEndValue), UniversalUpDown.ObjToDouble(myXRanges[3].LastStepValue));
						// The range types come from the current selections, which pick which of
						// the assigned ranges are swept.
						xRange.RangeType = myLastXSelection.RangeType;

						OSXRangeData contour = myOSCalculator.Contour;
						contour.Futures = new OSPriceRange(UniversalUpDown.ObjToDouble(myContourRanges[0].LastBeginValue),
							UniversalUpDown.ObjToDouble(myContourRanges[0].LastEndValue), UniversalUpDown.ObjToDouble(myContourRanges[0].LastStepValue));
						contour.Time = new OSDateRange(UniversalUpDown.ObjToDate(myContourRanges[1].LastBeginValue),
							UniversalUpDown.ObjToDate(myContourRanges[1].LastEndValue), (int)myContourRanges[1].LastStepValue);
						contour.Volatility = new OSVolatilityRange(UniversalUpDown.ObjToDouble(myContourRanges[2].LastBeginValue),
							UniversalUpDown.ObjToDouble(myContourRanges[2].LastEndValue), UniversalUpDown.ObjToDouble(myContourRanges[2].LastStepValue));
						contour.VolChange = new OSVolatilityRange(UniversalUpDown.ObjToDouble(myContourRanges[3].LastBeginValue),
							UniversalUpDown.ObjToDouble(myContourRanges[3].LastEndValue), UniversalUpDown.ObjToDouble(myContourRanges[3].LastStepValue));
						contour.RangeType = myLastContourSelection.RangeType;
					}
				}
				finally {
					myOSCalculator.Enabled = true;
				}
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Only restarts the result throttler; the redraw happens in FireCalcResultChanged.
		/// </summary>
		private void OnOSResultChanged(OSTestSeriesCalculator source) {
			myOnNewCalcResultThrottler.ReportDataChanged();
		}

		/// <summary>
		/// A null result keeps the previous display; otherwise the array is copied, so later
		/// changes to the calculator's array do not alter what is drawn.
		/// </summary>
		private void FireCalcResultChanged() {
			if (myOSCalculator.Result == null)
				return;

			myLastResults = new OSPointSeries[myOSCalculator.Result.Length];
			myOSCalculator.Result.CopyTo(myLastResults, 0);
			PopulateChartAndGrid();
		}

		/// <summary>
		/// Projects each cached series into points for the chosen Y quantity, labels it by its
		/// contour value, sets unit formatting and hands one provider to both chart and grid.
		/// </summary>
		private void PopulateChartAndGrid() {
			if (myLastResults == null || myIsSnapshotActive)
				return;

			CommonPointDataProvider provider = (CommonPointDataProvider)myGrid.PointDataProvider;
			// The existing provider is reused when the series count matches, with each source
			// updated in place; with 5 old and 6 new series a new provider is built.
			bool isNewProvider = provider == null || provider.GetPointDataSources().Length != myLastResults.Length;
			if (isNewProvider) {
				provider = new CommonPointDataProvider();
				provider.SameXValues = true;
			}

			// The first series supplies the format definition used for price formatting of both
			// axes.
			FormatDefinition formatDef = null;
			lock (this) {
				YAxisDescription yAxis = (YAxisDescription)lstYType.SelectedItem;
				// Range types are read from the calculator rather than the lists, so labels match
				// what was actually calculated.
				EOSXRangeType xType = myOSCalculator.XRange.RangeType;
				EOSXRangeType contourType = myOSCalculator.Contour.RangeType;

				for (int i = 0; i < myLastResults.Length; i++) {
					OSPointSeries series = myLastResults[i];
					if (formatDef == null)
						formatDef = series.FormatDef;

					CommonPointDataSource source = isNewProvider
						? new CommonPointDataSource()
						: (CommonPointDataSource)provider.GetPointDataSources()[i];
					// A failing series is skipped: with a new provider it is left out, and with a
					// reused one it keeps its earlier data.
					try {
						// String contour values are used as they are; otherwise the label is
						// formatted by contour type, and a Current contour is named after the Y
						// axis.
						if (series.Contour.IsString)
							source.ShortName = series.Contour.AsString;
						else if (contourType == EOSXRangeType.FuturesRange || contourType == EOSXRangeType.StrikeRange)
							source.ShortName = series.FormatDef.Format(series.Contour.AsPrice);
						else if (contourType == EOSXRangeType.DateRange)
							source.ShortName = ValueFormatter.Format(series.Contour.AsDate.ToDateTime().ToOADate(), EUpDownType.Date, 0);
						else if (contourType == EOSXRangeType.VolatilityRange || contourType == EOSXRangeType.VolatilityChangeRange)
							source.ShortName = ValueFormatter.Format(series.Contour.AsVolatility.DoubleValue, EUpDownType.Decimal, 4);
						else if (contourType == EOSXRangeType.HistoryRange)
							source.ShortName = series.Contour.AsString;
						else if (contourType == EOSXRangeType.CurrentRange)
							source.ShortName = yAxis.AxisName;
						else
							source.ShortName = "***";

						PointData[] points = new PointData[series.Points.Length];

						if (xType == EOSXRangeType.FuturesRange || xType == EOSXRangeType.StrikeRange) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].x = (double)series.Points[j].X.AsPrice;
						}
						else if (xType == EOSXRangeType.DateRange || xType == EOSXRangeType.HistoryRange) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].x = series.Points[j].X.AsDate.ToDateTime().ToOADate();
						}
						else if (xType == EOSXRangeType.VolatilityRange || xType == EOSXRangeType.VolatilityChangeRange) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].x = series.Points[j].X.AsVolatility.DoubleValue;
						}

						// History X always plots History values, whatever Y axis is selected.
						if (xType == EOSXRangeType.HistoryRange) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.History;
						}
						else if (yAxis.AxisType == EYAxisType.Theo) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = (double)series.Points[j].Y.TheoreticalPrice;
						}
						else if (yAxis.AxisType == EYAxisType.PL) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.Profit;
						}
						else if (yAxis.AxisType == EYAxisType.Delta) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.Delta.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.Gamma) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.Gamma.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.Theta) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.Theta.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.Vega) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.Vega.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.USD_Theo) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.USD_TheoreticalPrice.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.USD_PL) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.USD_Profit.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.USD_Theta) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.USD_Theta.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.USD_Vega) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.USD_Vega.DoubleValue;
						}
						else if (yAxis.AxisType == EYAxisType.CallImpVol) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.ImpVol.Call;
						}
						else if (yAxis.AxisType == EYAxisType.PutImpVol) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.ImpVol.Put;
						}
						else if (yAxis.AxisType == EYAxisType.ImpVol) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.ImpVol.Both;
						}
						else if (yAxis.AxisType == EYAxisType.History) {
							for (int j = 0; j < series.Points.Length; j++)
								points[j].y = series.Points[j].Y.History;
						}

						// New sources are added to a new provider only after their data is set.
						source.SetData(points);
						if (isNewProvider)
							provider.AddDataSource(source);
					}
					catch (Exception) {
					}
				}

				// Date and history X use date units; price X uses price units only when a format
				// definition was found, otherwise decimal.
				if (xType == EOSXRangeType.DateRange || xType == EOSXRangeType.HistoryRange) {
					provider.XValueFormatter.ValueUnit = EUpDownType.Date;
				}
				else if (xType == EOSXRangeType.FuturesRange || xType == EOSXRangeType.StrikeRange) {
					provider.XValueFormatter.FormatDef = formatDef;
					provider.XValueFormatter.ValueUnit = formatDef == null ? EUpDownType.Decimal : EUpDownType.Price;
				}
				else if (xType == EOSXRangeType.VolatilityRange || xType == EOSXRangeType.VolatilityChangeRange) {
					provider.XValueFormatter.ValueUnit = EUpDownType.Volatility;
					provider.YValueFormatter.DecimalPlaces = 4;
				}
				else {
					provider.XValueFormatter.ValueUnit = EUpDownType.Decimal;
					provider.XValueFormatter.DecimalPlaces = 4;
				}

				// Implied volatility and history show as volatility to 4 places, Theo and P/L as
				// prices, dollar quantities with 2 decimals, and the rest with 4.
				if (xType == EOSXRangeType.HistoryRange) {
					provider.YValueFormatter.ValueUnit = EUpDownType.Volatility;
					provider.YValueFormatter.DecimalPlaces = 4;
					provider.YValueFormatter.MinimalStep = 0.0001;
				}
				else if (yAxis.AxisType == EYAxisType.ImpVol || yAxis.AxisType == EYAxisType.CallImpVol || yAxis.AxisType == EYAxisType.PutImpVol) {
					provider.YValueFormatter.ValueUnit = EUpDownType.Volatility;
					provider.YValueFormatter.DecimalPlaces = 4;
				}
				else if (yAxis.AxisType == EYAxisType.Theo || yAxis.AxisType == EYAxisType.PL) {
					provider.YValueFormatter.FormatDef = formatDef;
					provider.YValueFormatter.ValueUnit = formatDef == null ? EUpDownType.Decimal : EUpDownType.Price;
				}
				else if (yAxis.AxisType == EYAxisType.USD_Theo || yAxis.AxisType == EYAxisType.USD_PL
					|| yAxis.AxisType == EYAxisType.USD_Theta || yAxis.AxisType == EYAxisType.USD_Vega) {
					provider.YValueFormatter.ValueUnit = EUpDownType.Decimal;
					provider.YValueFormatter.DecimalPlaces = 2;
				}
				else {
					provider.YValueFormatter.ValueUnit = EUpDownType.Decimal;
					provider.YValueFormatter.DecimalPlaces = 4;
				}

				// The grid's first column header is the short name of the calculated X type.
				foreach (RangeDescription range in myXRanges) {
					if (range.RangeType == xType) {
						provider.ZeroColumnHeader = range.ShortName;
						break;
					}
				}
			}

			// The full description is used only for the FullTitles style, the short one otherwise.
			if (myChart.Settings.AxisTitleStyle == EAxisTitlesStyle.FullTitles)
				myChart.XTitle.Text = ((RangeDescription)lstXType.SelectedItem).Description;
			else
				myChart.XTitle.Text = ((RangeDescription)lstXType.SelectedItem).ShortDescription;

			if (myOSCalculator.XRange.RangeType == EOSXRangeType.HistoryRange)
				myChart.YTitle.Text = "Volatilities";
			else
				myChart.YTitle.Text = ((YAxisDescription)lstYType.SelectedItem).Description;

			// Both views get the same provider, so chart and table always show the same data.
			myChart.SetPointDataProvider(provider);
			myGrid.SetPointDataProvider(provider);
			// A reused provider's sources changed in place, so the chart layout and grid contents
			// are refreshed here.
			if (!isNewProvider) {
				myChart.DoLayout();
				myGrid.InvalidateContext(false);
			}
		}

		/// <summary>
		/// Handler for the static FormatDefinition.Changed event; it does nothing until the
		/// underlying has a defined theoretical price.
		/// </summary>
		private void OnFormatDefinitionChanged() {
			if (myOSCalculator != null && myOSCalculator.UnderlyingData != null
				&& myOSCalculator.UnderlyingData.TheoreticalPrice != Price.UNDEFINED) {
				ShowUnderlyingDataExt(myOSCalculator.UnderlyingData);
				if (myOSCalculator.UnderlyingData.isReady)
					AddFormatDefinitionToPriceControls(myOSCalculator.UnderlyingData.FormatDef);

				myChart.InvalidateContext();
				myGrid.InvalidateContext(false);
			}
		}

		/// <summary>
		/// Moves the price marker for price based X axes and refreshes the underlying list and
		/// spinner formatting; marker visibility is set only in XAxisChanged.
		/// </summary>
		private void OnUnderlyingDataChanged(OSUnderlyingData source) {
			EOSXRangeType xType = ((RangeDescription)lstXType.SelectedItem).RangeType;
			if (xType == EOSXRangeType.FuturesRange || xType == EOSXRangeType.StrikeRange)
				myChart.PlotArea.XMarker = source.TheoreticalPrice.AsDouble;

			ShowUnderlyingDataExt(source);
			if (source.isReady)
				AddFormatDefinitionToPriceControls(source.FormatDef);
		}

		#region menu
		/// <summary>
		/// Builds the external Top items, then this control's own items for the requested position,
		/// then the external Bottom items, so external items of both groups appear on every call.
		/// </summary>
		private MenuItem[] OnGetExternalMenuItems(object sender, EMenuItemsPosition itemsPosition) {
			ArrayList items = new ArrayList();
			if (myGetExternalMenuItems != null)
				items.AddRange(myGetExternalMenuItems(this, EMenuItemsPosition.Top));

			if (itemsPosition == EMenuItemsPosition.Top) {
				MenuItem showGrid = new MenuItem("Show Table", new EventHandler(OnMenuShowGrid));
				showGrid.Checked = myGridVisible;
				// Each toggle is enabled only while the other pane is visible, matching the guard
				// in the visibility setters.
				showGrid.Enabled = myChartVisible;

				MenuItem showChart = new MenuItem("Show Chart", new EventHandler(OnMenuShowChart));
				showChart.Checked = myChartVisible;
				showChart.Enabled = myGridVisible;

				items.AddRange(new MenuItem[] { showGrid, showChart, new MenuItem("-") });
			}
			else if (itemsPosition == EMenuItemsPosition.Bottom) {
				DisplaySettingsMenuItem calcSettings = new DisplaySettingsMenuItem("Calculation Settings...",
					new EventHandler(OnMenuCalcProperties), EOSPropertiesPage.CalculationProperies);
				MenuItem exportDetails = new MenuItem("Export calculation details", new EventHandler(OnMenuCalculationDetails));
				items.Add(calcSettings);
				// The export item is offered only when the calculator reports it can export.
				if (OSCalculator != null && OSCalculator.CanExport())
					items.Add(exportDetails);
			}

			if (myGetExternalMenuItems != null)
				items.AddRange(myGetExternalMenuItems(this, EMenuItemsPosition.Bottom));

			MenuItem[] result = new MenuItem[items.Count];
			items.CopyTo(result);
			return result;
		}

		private void OnMenuCalculationDetails(object sender, EventArgs e) {
			// A .txt suffix is appended to a new temp file name; if the export creates the file,
			// it is opened with the shell's default program.
			string fileName = Path.GetTempFileName() + ".txt";
			((ICalculationDetails)OSCalculator).ExportToFile(fileName);
			if (File.Exists(fileName))
				Process.Start(fileName);
		}

		private void OnMenuCalcProperties(object sender, EventArgs e) {
			if (myExternalDisplayPropertiesHandler != null)
				myExternalDisplayPropertiesHandler(sender, e);
		}

		/// <summary>
		/// The toggles go through the properties, so the visibility guard and the undo entry apply.
		/// </summary>
		private void OnMenuShowGrid(object sender, EventArgs e) {
			GridVisible = !GridVisible;
		}

		private void OnMenuShowChart(object sender, EventArgs e) {
			ChartVisible = !ChartVisible;
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				// The static event would otherwise keep this control reachable after disposal, so
				// it is detached along with the calculator handlers.
				FormatDefinition.Changed -= new FormatDefinitionChanged(OnFormatDefinitionChanged);
				myOnChangeThrottler.Dispose();
				myOnNewCalcResultThrottler.Dispose();
				if (myOSCalculator != null) {
					myOSCalculator.UnderlyingData.Changed -= new OSUnderlyingDataEvent(OnUnderlyingDataChanged);
					myOSCalculator.ResultChanged -= new OSTestSeriesCalculatorEvent(OnOSResultChanged);
				}
				if (myTheme != null)
					myTheme.Dispose();
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimulationControl));
			this.pnlChart = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lvUnderlyingData = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.lblValue = new System.Windows.Forms.Label();
			this.lblMY = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.lstYType = new System.Windows.Forms.ComboBox();
			this.chkDollar = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.spnContEnd = new DalleZo.Avalanche.OptionSource.UniversalUpDown();
			this.spnContStep = new DalleZo.Avalanche.OptionSource.UniversalUpDown();
			this.spnContBegin = new DalleZo.Avalanche.OptionSource.UniversalUpDown();
			this.lstContourType = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.spnXEnd = new DalleZo.Avalanche.OptionSource.UniversalUpDown();
			this.spnXStep = new DalleZo.Avalanche.OptionSource.UniversalUpDown();
			this.spnXBegin = new DalleZo.Avalanche.OptionSource.UniversalUpDown();
			this.lstXType = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.pnlGrid = new System.Windows.Forms.Panel();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panel2.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlChart
			// 
			this.pnlChart.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlChart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlChart.Location = new System.Drawing.Point(507, 0);
			this.pnlChart.Name = "pnlChart";
			this.pnlChart.Size = new System.Drawing.Size(341, 464);
			this.pnlChart.TabIndex = 4;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.Control;
			this.panel2.Controls.Add(this.lvUnderlyingData);
			this.panel2.Controls.Add(this.groupBox4);
			this.panel2.Controls.Add(this.groupBox3);
			this.panel2.Controls.Add(this.groupBox2);
			this.panel2.Controls.Add(this.groupBox1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(134, 464);
			this.panel2.TabIndex = 0;
			this.panel2.AutoScroll = true;
			this.panel2.ClientSizeChanged += new System.EventHandler(this.OnPropsPanelClientSizeChanged);
			// 
			// lvUnderlyingData
			// 
			this.lvUnderlyingData.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)));
			this.lvUnderlyingData.BackColor = System.Drawing.SystemColors.Control;
			this.lvUnderlyingData.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lvUnderlyingData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2});
			this.lvUnderlyingData.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvUnderlyingData.Location = new System.Drawing.Point(8, 304);
			this.lvUnderlyingData.Name = "lvUnderlyingData";
			this.lvUnderlyingData.Size = new System.Drawing.Size(120, 152);
			this.lvUnderlyingData.TabIndex = 6;
			this.lvUnderlyingData.UseCompatibleStateImageBehavior = false;
			this.lvUnderlyingData.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Futures";
			this.columnHeader1.Width = 54;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Value";
			this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.lblValue);
			this.groupBox4.Controls.Add(this.lblMY);
			this.groupBox4.Controls.Add(this.label8);
			this.groupBox4.Controls.Add(this.label7);
			this.groupBox4.Location = new System.Drawing.Point(8, 298);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(120, 40);
			this.groupBox4.TabIndex = 5;
			this.groupBox4.TabStop = false;
			this.groupBox4.Visible = false;
			// 
			// lblValue
			// 
			this.lblValue.Location = new System.Drawing.Point(52, 18);
			this.lblValue.Name = "lblValue";
			this.lblValue.Size = new System.Drawing.Size(60, 16);
			this.lblValue.TabIndex = 5;
			this.lblValue.Text = "lblValue";
			this.lblValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblMY
			// 
			this.lblMY.Location = new System.Drawing.Point(5, 18);
			this.lblMY.Name = "lblMY";
			this.lblMY.Size = new System.Drawing.Size(51, 16);
			this.lblMY.TabIndex = 4;
			this.lblMY.Text = "lblMY";
			this.lblMY.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(72, 0);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(33, 13);
			this.label8.TabIndex = 3;
			this.label8.Text = "Value";
			this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(16, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(21, 13);
			this.label7.TabIndex = 2;
			this.label7.Text = "MY";
			this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.lstYType);
			this.groupBox3.Controls.Add(this.chkDollar);
			this.groupBox3.Location = new System.Drawing.Point(8, 246);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(120, 48);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Y Axis";
			// 
			// lstYType
			// 
			this.lstYType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstYType.Location = new System.Drawing.Point(7, 20);
			this.lstYType.MaxDropDownItems = 15;
			this.lstYType.Name = "lstYType";
			this.lstYType.Size = new System.Drawing.Size(105, 21);
			this.lstYType.TabIndex = 1;
			this.lstYType.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// chkDollar
			// 
			this.chkDollar.Location = new System.Drawing.Point(87, 23);
			this.chkDollar.Name = "chkDollar";
			this.chkDollar.Size = new System.Drawing.Size(27, 16);
			this.chkDollar.TabIndex = 1;
			this.chkDollar.Text = "$";
			this.chkDollar.Visible = false;
			this.chkDollar.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.spnContEnd);
			this.groupBox2.Controls.Add(this.spnContStep);
			this.groupBox2.Controls.Add(this.spnContBegin);
			this.groupBox2.Controls.Add(this.lstContourType);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Location = new System.Drawing.Point(8, 122);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(120, 120);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Contour";
			// 
			// spnContEnd
			// 
			this.spnContEnd.DateCustomFormat = "M/d/yy";
			this.spnContEnd.DateFormat = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.spnContEnd.DateMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.spnContEnd.DateMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.spnContEnd.DateValue = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnContEnd.DecimalPlaces = 0;
			this.spnContEnd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spnContEnd.FormatDefinition = null;
			this.spnContEnd.Increment = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spnContEnd.Location = new System.Drawing.Point(40, 92);
			this.spnContEnd.Name = "spnContEnd";
			this.spnContEnd.NumericMax = new decimal(new int[] {
			-1,
			-1,
			-1,
			0});
			this.spnContEnd.NumericMin = new decimal(new int[] {
			-1,
			-1,
			-1,
			-2147483648});
			this.spnContEnd.NumericValue = new decimal(new int[] {
			0,
			0,
			0,
			0});
			this.spnContEnd.PriceIncrement = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContEnd.PriceIncrement")));
			this.spnContEnd.PriceMax = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContEnd.PriceMax")));
			this.spnContEnd.PriceMin = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContEnd.PriceMin")));
			this.spnContEnd.PriceValue = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContEnd.PriceValue")));
			this.spnContEnd.Size = new System.Drawing.Size(73, 21);
			this.spnContEnd.TabIndex = 12;
			this.spnContEnd.UpDownType = EUpDownType.Date;
			this.spnContEnd.Value = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnContEnd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// spnContStep
			// 
			this.spnContStep.DateCustomFormat = "M/d/yy";
			this.spnContStep.DateFormat = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.spnContStep.DateMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.spnContStep.DateMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.spnContStep.DateValue = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnContStep.DecimalPlaces = 0;
			this.spnContStep.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spnContStep.FormatDefinition = null;
			this.spnContStep.Increment = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spnContStep.Location = new System.Drawing.Point(40, 69);
			this.spnContStep.Name = "spnContStep";
			this.spnContStep.NumericMax = new decimal(new int[] {
			-1,
			-1,
			-1,
			0});
			this.spnContStep.NumericMin = new decimal(new int[] {
			1,
			0,
			0,
			458752});
			this.spnContStep.NumericValue = new decimal(new int[] {
			1,
			0,
			0,
			458752});
			this.spnContStep.PriceIncrement = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContStep.PriceIncrement")));
			this.spnContStep.PriceMax = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContStep.PriceMax")));
			this.spnContStep.PriceMin = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContStep.PriceMin")));
			this.spnContStep.PriceValue = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContStep.PriceValue")));
			this.spnContStep.Size = new System.Drawing.Size(73, 21);
			this.spnContStep.TabIndex = 11;
			this.spnContStep.UpDownType = EUpDownType.Date;
			this.spnContStep.Value = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnContStep.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// spnContBegin
			// 
			this.spnContBegin.DateCustomFormat = "M/d/yy";
			this.spnContBegin.DateFormat = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.spnContBegin.DateMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.spnContBegin.DateMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.spnContBegin.DateValue = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnContBegin.DecimalPlaces = 0;
			this.spnContBegin.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spnContBegin.FormatDefinition = null;
			this.spnContBegin.Increment = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spnContBegin.Location = new System.Drawing.Point(40, 46);
			this.spnContBegin.Name = "spnContBegin";
			this.spnContBegin.NumericMax = new decimal(new int[] {
			-1,
			-1,
			-1,
			0});
			this.spnContBegin.NumericMin = new decimal(new int[] {
			-1,
			-1,
			-1,
			-2147483648});
			this.spnContBegin.NumericValue = new decimal(new int[] {
			0,
			0,
			0,
			0});
			this.spnContBegin.PriceIncrement = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContBegin.PriceIncrement")));
			this.spnContBegin.PriceMax = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContBegin.PriceMax")));
			this.spnContBegin.PriceMin = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContBegin.PriceMin")));
			this.spnContBegin.PriceValue = ((DalleZo.Avalanche.Price)(resources.GetObject("spnContBegin.PriceValue")));
			this.spnContBegin.Size = new System.Drawing.Size(73, 21);
			this.spnContBegin.TabIndex = 10;
			this.spnContBegin.UpDownType = EUpDownType.Date;
			this.spnContBegin.Value = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnContBegin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// lstContourType
			// 
			this.lstContourType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstContourType.Location = new System.Drawing.Point(7, 18);
			this.lstContourType.Name = "lstContourType";
			this.lstContourType.Size = new System.Drawing.Size(106, 21);
			this.lstContourType.TabIndex = 7;
			this.lstContourType.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(3, 96);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(33, 16);
			this.label4.TabIndex = 5;
			this.label4.Text = "End";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(3, 73);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(33, 16);
			this.label5.TabIndex = 3;
			this.label5.Text = "Step";
			this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(3, 50);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(33, 16);
			this.label6.TabIndex = 1;
			this.label6.Text = "Begin";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.spnXEnd);
			this.groupBox1.Controls.Add(this.spnXStep);
			this.groupBox1.Controls.Add(this.spnXBegin);
			this.groupBox1.Controls.Add(this.lstXType);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, -2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(120, 120);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "X Axis";
			// 
			// spnXEnd
			// 
			this.spnXEnd.DateCustomFormat = "M/d/yy";
			this.spnXEnd.DateFormat = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.spnXEnd.DateMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.spnXEnd.DateMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.spnXEnd.DateValue = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnXEnd.DecimalPlaces = 0;
			this.spnXEnd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spnXEnd.FormatDefinition = null;
			this.spnXEnd.Increment = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spnXEnd.Location = new System.Drawing.Point(40, 92);
			this.spnXEnd.Name = "spnXEnd";
			this.spnXEnd.NumericMax = new decimal(new int[] {
			-1,
			-1,
			-1,
			0});
			this.spnXEnd.NumericMin = new decimal(new int[] {
			-1,
			-1,
			-1,
			-2147483648});
			this.spnXEnd.NumericValue = new decimal(new int[] {
			0,
			0,
			0,
			0});
			this.spnXEnd.PriceIncrement = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXEnd.PriceIncrement")));
			this.spnXEnd.PriceMax = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXEnd.PriceMax")));
			this.spnXEnd.PriceMin = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXEnd.PriceMin")));
			this.spnXEnd.PriceValue = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXEnd.PriceValue")));
			this.spnXEnd.Size = new System.Drawing.Size(73, 21);
			this.spnXEnd.TabIndex = 9;
			this.spnXEnd.UpDownType = EUpDownType.Date;
			this.spnXEnd.Value = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnXEnd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// spnXStep
			// 
			this.spnXStep.DateCustomFormat = "M/d/yy";
			this.spnXStep.DateFormat = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.spnXStep.DateMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.spnXStep.DateMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.spnXStep.DateValue = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnXStep.DecimalPlaces = 0;
			this.spnXStep.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spnXStep.FormatDefinition = null;
			this.spnXStep.Increment = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spnXStep.Location = new System.Drawing.Point(40, 69);
			this.spnXStep.Name = "spnXStep";
			this.spnXStep.NumericMax = new decimal(new int[] {
			-1,
			-1,
			-1,
			0});
			this.spnXStep.NumericMin = new decimal(new int[] {
			1,
			0,
			0,
			458752});
			this.spnXStep.NumericValue = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spnXStep.PriceIncrement = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXStep.PriceIncrement")));
			this.spnXStep.PriceMax = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXStep.PriceMax")));
			this.spnXStep.PriceMin = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXStep.PriceMin")));
			this.spnXStep.PriceValue = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXStep.PriceValue")));
			this.spnXStep.Size = new System.Drawing.Size(73, 21);
			this.spnXStep.TabIndex = 8;
			this.spnXStep.UpDownType = EUpDownType.Date;
			this.spnXStep.Value = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnXStep.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// spnXBegin
			// 
			this.spnXBegin.DateCustomFormat = "M/d/yy";
			this.spnXBegin.DateFormat = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.spnXBegin.DateMax = new System.DateTime(9998, 12, 31, 0, 0, 0, 0);
			this.spnXBegin.DateMin = new System.DateTime(1753, 1, 1, 0, 0, 0, 0);
			this.spnXBegin.DateValue = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnXBegin.DecimalPlaces = 0;
			this.spnXBegin.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spnXBegin.FormatDefinition = null;
			this.spnXBegin.Increment = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spnXBegin.Location = new System.Drawing.Point(40, 46);
			this.spnXBegin.Name = "spnXBegin";
			this.spnXBegin.NumericMax = new decimal(new int[] {
			-1,
			-1,
			-1,
			0});
			this.spnXBegin.NumericMin = new decimal(new int[] {
			-1,
			-1,
			-1,
			-2147483648});
			this.spnXBegin.NumericValue = new decimal(new int[] {
			0,
			0,
			0,
			0});
			this.spnXBegin.PriceIncrement = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXBegin.PriceIncrement")));
			this.spnXBegin.PriceMax = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXBegin.PriceMax")));
			this.spnXBegin.PriceMin = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXBegin.PriceMin")));
			this.spnXBegin.PriceValue = ((DalleZo.Avalanche.Price)(resources.GetObject("spnXBegin.PriceValue")));
			this.spnXBegin.Size = new System.Drawing.Size(73, 21);
			this.spnXBegin.TabIndex = 7;
			this.spnXBegin.UpDownType = EUpDownType.Date;
			this.spnXBegin.Value = new System.DateTime(2006, 5, 31, 17, 38, 33, 31);
			this.spnXBegin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// lstXType
			// 
			this.lstXType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstXType.Location = new System.Drawing.Point(7, 18);
			this.lstXType.Name = "lstXType";
			this.lstXType.Size = new System.Drawing.Size(106, 21);
			this.lstXType.TabIndex = 6;
			this.lstXType.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(3, 96);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(33, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "End";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(3, 73);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(33, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Step";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 50);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(33, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Begin";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// pnlGrid
			// 
			this.pnlGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlGrid.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlGrid.Location = new System.Drawing.Point(134, 0);
			this.pnlGrid.Name = "pnlGrid";
			this.pnlGrid.Size = new System.Drawing.Size(370, 464);
			this.pnlGrid.TabIndex = 6;
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(504, 0);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(3, 464);
			this.splitter.TabIndex = 7;
			this.splitter.TabStop = false;
			this.splitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter_SplitterMoved);
			// 
			// SimulationControl
			// 
			this.Controls.Add(this.pnlChart);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.pnlGrid);
			this.Controls.Add(this.panel2);
			this.Name = "SimulationControl";
			this.Size = new System.Drawing.Size(848, 464);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
			this.panel2.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Acts only when panel2's vertical scrollbar visibility flips. The delta is computed once
		/// as scrollbar width minus (panel width minus groupBox1.Right): with a 17 px bar, width
		/// 134 and right edge 128 it is 11, so the panel grows to 145 and later shrinks back.
		/// </summary>
		private void OnPropsPanelClientSizeChanged(object sender, EventArgs e) {
			if (myLastPropsVScrollVisible == panel2.VerticalScroll.Visible)
				return;

			myLastPropsVScrollVisible = panel2.VerticalScroll.Visible;
			if (myPropsGrowDelta < 0)
				myPropsGrowDelta = SystemInformation.VerticalScrollBarWidth - panel2.Width + groupBox1.Right;

			if (myLastPropsVScrollVisible)
				panel2.Width += myPropsGrowDelta;
			else
				panel2.Width -= myPropsGrowDelta;
		}

		/// <summary>
		/// Enter applies pending edits at once instead of waiting for the 500 ms delay, and is
		/// marked handled.
		/// </summary>
		private void OnKeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == '\r') {
				e.Handled = true;
				myOnChangeThrottler.FireDataChanged();
			}
		}

		#region undo
		private void SubmitUndo(string actionName) {
			if (myUndoSuspendCount == 0 && mySubmitUndo != null)
				mySubmitUndo(actionName);
		}

		private void SuspendUndo() {
			myUndoSuspendCount++;
		}

		private void ResumeUndo() {
			myUndoSuspendCount--;
		}
		#endregion

		#region serialization
		/// <summary>
		/// Writes grid, chart, layout, then eleven range records (six X, five contour) and the
		/// panel selections; Deserialize must read them in this order. The chart objects on screen
		/// are saved into the selected X range first so they are included.
		/// </summary>
		public void Serialize(IFormatter formatter, Stream stream) {
			myGrid.Serialize(formatter, stream);
			myChart.Serialize(formatter, stream);
			SerializeGridChartLayout(formatter, stream);
			StoreVisualObjects((RangeDescription)lstXType.SelectedItem, (YAxisDescription)lstYType.SelectedItem);
			SerializeControlPanelState(formatter, stream);
		}

		/// <summary>
		/// Reads in the same order as Serialize; any exception stops the rest silently and leaves
		/// the state partly restored.
		/// </summary>
		public void Deserialize(IFormatter formatter, Stream stream) {
			try {
				myGrid.Deserialize(formatter, stream);
				myChart.Deserialize(formatter, stream);
				DeserializeGridChartLayout(formatter, stream);
				DeserializeControlPanelState(formatter, stream);
				ApplyNewControlParams();
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Only the grid and chart defaults are written; range and layout state are not part of the
		/// defaults.
		/// </summary>
		public void SaveDefaultProperties(IFormatter formatter, Stream stream) {
			myGrid.SaveDefaultProperties(formatter, stream);
			myChart.SaveDefaultProperties(formatter, stream);
		}

		public void LoadDefaultProperties(IFormatter formatter, Stream stream) {
			myGrid.LoadDefaultProperties(formatter, stream);
			myChart.LoadDefaultProperties(formatter, stream);
		}

		private void SerializeGridChartLayout(IFormatter formatter, Stream stream) {
			NamedValues values = new NamedValues("GridChartLayout");
			values["GridVisible"] = GridVisible;
			values["ChartVisible"] = ChartVisible;
			values["GridWidth"] = pnlGrid.Width;
			formatter.Serialize(stream, values);
		}

		/// <summary>
		/// The visibility setters keep their guard and submit undo entries, so a saved layout with
		/// both panes hidden is not fully applied while the control is visible.
		/// </summary>
		private void DeserializeGridChartLayout(IFormatter formatter, Stream stream) {
			NamedValues values = (NamedValues)formatter.Deserialize(stream);
			GridVisible = (bool)values["GridVisible"];
			ChartVisible = (bool)values["ChartVisible"];
			pnlGrid.Width = (int)values["GridWidth"];
		}

		private void SerializeControlPanelState(IFormatter formatter, Stream stream) {
			SerializeRangeDescriptions(formatter, stream);
			SerializePanelControls(formatter, stream);
		}

		private void SerializeRangeDescriptions(IFormatter formatter, Stream stream) {
			foreach (RangeDescription range in myXRanges)
				SerializeRangeDescription(formatter, stream, range);
			foreach (RangeDescription range in myContourRanges)
				SerializeRangeDescription(formatter, stream, range);
		}

		/// <summary>
		/// Date and history ranges are written as DateTime with an int step, the rest as doubles;
		/// records are read back by position, not by name.
		/// </summary>
		private void SerializeRangeDescription(IFormatter formatter, Stream stream, RangeDescription range) {
			NamedValues values = new NamedValues(range.ShortName);
			if (range.RangeType == EOSXRangeType.DateRange || range.RangeType == EOSXRangeType.HistoryRange) {
				values["LastBegin"] = UniversalUpDown.ObjToDate(range.LastBeginValue).ToDateTime();
				values["LastStep"] = (int)range.LastStepValue;
				values["LastEnd"] = UniversalUpDown.ObjToDate(range.LastEndValue).ToDateTime();
			}
			else {
				values["LastBegin"] = UniversalUpDown.ObjToDouble(range.LastBeginValue);
				values["LastStep"] = UniversalUpDown.ObjToDouble(range.LastStepValue);
				values["LastEnd"] = UniversalUpDown.ObjToDouble(range.LastEndValue);
			}
			values["VisualObjects"] = range.VisualObjects;
			formatter.Serialize(stream, values);
		}

		private void SerializePanelControls(IFormatter formatter, Stream stream) {
			NamedValues values = new NamedValues("PanelControls");
			values["XAxisIndex"] = lstXType.SelectedIndex;
			values["ContourIndex"] = lstContourType.SelectedIndex;
			values["YAxisIndex"] = lstYType.SelectedIndex;
			values["Dollar"] = chkDollar.Checked;
			formatter.Serialize(stream, values);
		}

		/// <summary>
		/// Events are off while the ranges and selections are restored, then turned back on and
		/// applied once, even if reading fails.
		/// </summary>
		private void DeserializeControlPanelState(IFormatter formatter, Stream stream) {
			myDataChangedEventsEnabled = false;
			try {
				DeserializeRangeDescriptions(formatter, stream);
				DeserializePanelControls(formatter, stream);
			}
			finally {
				myDataChangedEventsEnabled = true;
				ApplyNewControlParams();
			}
		}

		private void DeserializeRangeDescriptions(IFormatter formatter, Stream stream) {
			foreach (RangeDescription range in myXRanges)
				DeserializeRangeDescription(formatter, stream, range);
			foreach (RangeDescription range in myContourRanges)
				DeserializeRangeDescription(formatter, stream, range);

			// Clearing the selections makes XAxisChanged reload the spinners from the restored
			// values instead of writing the current spinner values over them.
			myLastXSelection = null;
			myLastContourSelection = null;
			XAxisChanged(lstXType, null);
		}

		/// <summary>
		/// A Current range keeps its values and restores only its chart objects; a missing
		/// VisualObjects entry yields an empty holder.
		/// </summary>
		private void DeserializeRangeDescription(IFormatter formatter, Stream stream, RangeDescription range) {
			NamedValues values = (NamedValues)formatter.Deserialize(stream);
			if (range.RangeType == EOSXRangeType.DateRange || range.RangeType == EOSXRangeType.HistoryRange) {
				range.LastBeginValue = Date.From((DateTime)values["LastBegin"]);
				range.LastStepValue = (int)values["LastStep"];
				range.LastEndValue = Date.From((DateTime)values["LastEnd"]);
			}
			else if (range.RangeType != EOSXRangeType.CurrentRange) {
				range.LastBeginValue = (double)values["LastBegin"];
				range.LastStepValue = (double)values["LastStep"];
				range.LastEndValue = (double)values["LastEnd"];
			}
			range.VisualObjects = (VisualObjectsHolder)values.SafeGet("VisualObjects", new VisualObjectsHolder());
		}

		private void DeserializePanelControls(IFormatter formatter, Stream stream) {
			NamedValues values = (NamedValues)formatter.Deserialize(stream);
			if (values == null)
				return;

			// Each saved index is clamped to the list: -1 becomes 0, and contour index 4 with 2
			// items becomes 1. X is set first because its handler rebuilds the contour list.
			lstXType.SelectedIndex = Math.Max(0, Math.Min(lstXType.Items.Count - 1, (int)values["XAxisIndex"]));
			lstContourType.SelectedIndex = Math.Max(0, Math.Min(lstContourType.Items.Count - 1, (int)values["ContourIndex"]));
			lstYType.SelectedIndex = Math.Max(0, Math.Min(lstYType.Items.Count - 1, (int)values["YAxisIndex"]));
			chkDollar.Checked = (bool)values["Dollar"];
			// YAxisChanged ignores the selection while events are off, so the Y axis and its chart
			// objects are restored here.
			myLastYAxisSelection = (YAxisDescription)lstYType.SelectedItem;
			RestoreVisualObjects((RangeDescription)lstXType.SelectedItem, myLastYAxisSelection);
		}
		#endregion

		private void OnChartSettingsPropertyChanged() {
			RangeDescription xRange = (RangeDescription)lstXType.SelectedItem;
			// The Labels style uses the short description and every other style the full one; both
			// titles are redrawn unless the style is Hide.
			myChart.XTitle.Text = myChart.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels ? xRange.ShortDescription : xRange.Description;
			if (myChart.Settings.AxisTitleStyle != EAxisTitlesStyle.Hide) {
				myChart.XTitle.Invalidate();
				myChart.YTitle.Invalidate();
			}
		}

		private void splitter_SplitterMoved(object sender, SplitterEventArgs e) {
			SubmitUndo("resize Test Grid and Chart");
		}

		#region printing
		public bool HasDataToPrint() {
			// True only when the grid has rows.
			return myGrid.Rows.Count > 0;
		}

		public void PrintGrid(PrintPageEventArgs e) {
			myGrid.PrintPage(e);
		}

		public void PrintChart(PrintPageEventArgs e) {
			myChart.Print(e);
		}

		public void EndPrint(PrintEventArgs e) {
			myGrid.EndPrint(e);
		}
		#endregion

		#region snapshot
		public void CreateSnapshot() {
			// Freezes the current display; new results are still cached but not drawn until
			// DropSnapshot.
			myIsSnapshotActive = true;
		}

		public void DropSnapshot() {
			myIsSnapshotActive = false;
			// Redraws from the latest cached results once the snapshot is released.
			PopulateChartAndGrid();
		}
		#endregion
	}
}
