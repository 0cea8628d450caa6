/*
 * Shows one symbol or expression as a table of time-series rows, and lets the user change the
 * symbol and aggregation, add studies, seasonals and forward curves, and copy, export or print the
 * rows. Each change of symbol, aggregation, sort, time or display settings runs through the shared
 * undo buffer as a nested action, and that action rebuilds the form's Symbol and hands its series,
 * format and time-zone offset to the display control. Display settings come from a template shared
 * by every open form, and a static list of forms lets one change reach them all. Deserialization
 * stashes the saved values in the constructor and rebuilds the control in OnDeserialization.
 * Printing takes series references in CreateSnapshot and releases them in DropSnapshot.
 */
namespace DalleZo.Avalanche.HistoricData
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Collections;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Runtime.Serialization;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Messaging;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing.Printing;

	using LorleZo;
	using DalleZo.Utility;
	using DalleZo.Utility.Undo;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Avalanche.TimeSeriesSuite;
	using DalleZo.Avalanche.TimeSeriesSuite.Studies;
	using DalleZo.Avalanche.DataExchange;
	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.Printing;
	using DalleZo.Avalanche.KitSupport;
	using DalleZo.Avalanche.Charts;
	using DalleZo.Avalanche.Header;
	using DalleZo.Avalanche.Expressions;
	using DalleZo.Avalanche.ExpressionFunctions;
	using DalleZo.Avalanche.SymbolChoice;
	using DalleZo.Avalanche.TimeSeriesGUIUtils;

	using ChartsTemplate = global::Avalanche.Application.Charts.ChartsTemplate;
	using StudyCreator = global::Avalanche.Application.Charts.StudyCreator;
	using SymbolCreationErrorDialog = global::Avalanche.Application.Charts.SymbolCreationErrorDialog;
	using SeasonalWizard = DalleZo.Avalanche.Charts.SeasonalWizard;
	using ForwardCurveWizard = DalleZo.Avalanche.Charts.ForwardCurveWizard;
	using ForwardCurveSpreadWizard = DalleZo.Avalanche.Charts.ForwardCurveSpreadWizard;
	using SeasonalSpreadWizard = DalleZo.Avalanche.Charts.SeasonalSpreadWizard;


	/// <summary>
	/// A data-table window that owns one TimeSeriesTabularDisplayControl, a set of toolbar proxies
	/// and, once a symbol is chosen, one Symbol. A null mySymbol means the form is empty, so most
	/// handlers check it before touching series data.
	/// </summary>
	[Serializable]
	public class HistoricDataForm : AvalancheFormBase, ISerializable, IDeserializationCallback, IPrintable, IPrintableHeader, ICustomPrinting, DomObjectContainer, DomObject, IToolbarSource, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
	{		
		/// <summary>
		/// These are the extra data that are specific to the print options dialog 
		/// that pops up before printing.  It is passed with the document when
		/// printing.
		/// 
		/// Note that the dialog allows us to set the new defaults for the form settings. 
		/// </summary>
		public struct TSPrintOptions
		{
			/// <summary>
			/// The row budget for a print session. CreateSnapshot downloads this many bars ending
			/// at the shown bar, and PrintPage counts myPrintRowsToGo down from it across all
			/// pages.
			/// </summary>
			public int  NumBars;
			/// <summary>
			/// When false, PrintPage caps the print rectangle at the form's on-screen width, scaled
			/// by the printer-to-screen width of the letter "H".
			/// </summary>
			public bool FitWidth;  // fits to width like Excel.
			/// <summary>
			/// Copied into the print document's page color setting and also turns on the gray band
			/// that PrintPage fills.
			/// </summary>
			public bool Color;
		

			/// <summary>
			/// The defaults are 100 bars, fit to width and monochrome. Each new form starts with
			/// these until a print dialog returns OK.
			/// </summary>
			public static TSPrintOptions CreateDefault()
			{
				TSPrintOptions r = new TSPrintOptions();
				r.NumBars	= 100;
				r.FitWidth	= true;
				r.Color		= false;
				return r;
			}
		}

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// True while OnAutoCompleteSearchDone is attached to the singleton autocomplete's event.
		/// The flag lets the form attach the handler once and detach it on Escape, on commit or on
		/// dispose, so the singleton's event stops referring to this form.
		/// </summary>
		bool mySubscribedToACEvents;

		/// <summary>
		/// The View menu. CommonInit builds it and OnViewMenuPopup rebuilds its items on every
		/// opening, so the sort check marks follow the control.
		/// </summary>
		private MenuItem myViewMenu;
		/// <summary>
		/// The Seasonal menu. It starts with a placeholder child that OnSeasonalsMenuPopup replaces
		/// on each opening.
		/// </summary>
		private MenuItem mySeasonalsMenu;
		/// <summary>
		/// The Forward Curve menu. It starts with a placeholder child that OnForwardCurveMenuPopup
		/// replaces on each opening.
		/// </summary>
		private MenuItem myForwardCurveMenu;

		/// <summary>
		/// The child control that draws the rows. Both construction paths create it before anything
		/// else reads its TimeSeriesProperties.
		/// </summary>
		private TimeSeriesTabularDisplayControl myTimeSeriesDisplayControl;
		/// <summary>
		/// Owned by the form: the undo actions and the CurrentSymbol setter dispose the old Symbol
		/// whenever they replace it, and Dispose releases the last one.
		/// </summary>
		private Symbol mySymbol;
		/// <summary>
		/// A per-form clone of the template's properties. Copy and export write their dialog
		/// choices here first and push them to the template only when they differ.
		/// </summary>
		private SHistoricDataProps myProps;

		/// <summary>
		/// Every live form. Both construction paths add the form at the end, Dispose removes it,
		/// and ApplyPropertiesToAll walks it to restyle each open table.
		/// </summary>
		private static ArrayList AllForms = new ArrayList();

		// Toolbar items
		private ToolbarAutoCompleteTextBoxProxy		mySymbolEntryTextBox;
		/// <summary>
		/// Opens the symbol chooser dialog.
		/// </summary>
		private ToolbarButtonProxy					myPickSymbolButton;
		/// <summary>
		/// Holds Aggregation items, and also accepts typed text that is parsed on Enter.
		/// </summary>
		private ToolbarTextComboBoxProxy			myAggregationCombo;
		/// <summary>
		/// Enabled only while a symbol is set and the table is not already on its last bar.
		/// </summary>
		private ToolbarButtonProxy					myGoToLastTimeButton;
		/// <summary>
		/// One button per study creator, named "Study." plus the creator's unique name. The click
		/// and enablement code strip that prefix to find the creator again.
		/// </summary>
		private ToolbarButtonProxy[]				myStudyButtons;
		/// <summary>
		/// All toolbar proxies in toolbar order, cached for GetToolbarItemProxies.
		/// </summary>
		private IToolbarItemProxy[]					myProxies;
		
		// For serialization
		private string					mySerCDS;
		/// <summary>
		/// Read in the deserializing constructor and used only by OnDeserialization. They carry the
		/// saved state across the gap before the control is wired up.
		/// </summary>
		private string					mySerSymbol;
		/// <summary>
		/// The saved column fields, in order, restored together with the data source.
		/// </summary>
		private TimeSeriesField[]		mySerFields;
		/// <summary>
		/// The saved aggregation. It becomes the control's TimeSeriesProperties and the combo text.
		/// </summary>
		private Aggregation				mySerAggregation;
		/// <summary>
		/// The saved column width ratios, applied after the fields so that the columns exist.
		/// </summary>
		private double[]				mySerColRatios;

		// Used to store the last valid symbol typed in case a validation error
		// occurs and we need to reset the old value.
		private string myLastSymbol = "";

		/// <summary>
		/// Supplied by ShowCustomPrintDialog or ShowCustomPrintOptionsDialog. CreateSnapshot sets
		/// its page color, and DropSnapshot clears it.
		/// </summary>
		private PrintDocument			myPrintDocument;
		/// <summary>
		/// Each form keeps its own copy. The print dialogs replace it only when they return OK.
		/// </summary>
		private	TSPrintOptions			myPrintOptions	= TSPrintOptions.CreateDefault();
		private	TimeSeriesIterator		myPrintIterator;  // current place in set of times
		/// <summary>
		/// Null whenever no print snapshot is held. BeginPrint, PrintPage and EndPrint cancel on
		/// null, and that is how a cancelled download or an empty form stops printing.
		/// </summary>
		private	TimeSeries				myPrintSeries;		// time series to print.
		/// <summary>
		/// The snapshot's price format, released in DropSnapshot.
		/// </summary>
		private LiveFormatDef			myPrintFormDef;
		/// <summary>
		/// The snapshot's time-zone offset, released in DropSnapshot.
		/// </summary>
		private TimeZoneOffset			myPrintTzo;
		private int						myPrintRowsToGo;// how many more to print
		/// <summary>
		/// The UTC time of the bar shown when the snapshot was taken. Printing starts at the newest
		/// row at or before it and walks back.
		/// </summary>
		private DateTime				myPrintBarTime;
		/// <summary>
		/// The page counter read by PrintHeaderText. BeginPrint resets it to 1.
		/// </summary>
		private int						myPrintPageNo;



		/// <summary>
		/// Builds an empty form. The control must exist and hold Daily properties before
		/// ApplyProperties, which returns early without a control, and before BuildToolbarEx, which
		/// reads the control's aggregation for the combo text.
		/// </summary>
		public HistoricDataForm(Kit kit, FormTemplate template)
		{
			ClientSize		= new System.Drawing.Size(600, 400);

			// LocalKit must exist before any Symbol or validation call uses it.
			CreateLocalKit(kit);

			this.myTemplate	= template;

			Caption			= "Data Table";


			// ignore windows painting, we'll do it ourselves;
			base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			
			myTimeSeriesDisplayControl						= new TimeSeriesTabularDisplayControl();
			// A new table starts at Daily aggregation, and the field set below is chosen to match
			// it.
			myTimeSeriesDisplayControl.TimeSeriesProperties	= new SimpleTimeSeriesProperties(Aggregation.Daily);

			// Applies the shared template's font, grid and colors now that the control exists.
			ApplyProperties();

			myTimeSeriesDisplayControl.PopupMenuItemsDelegate	= new PopupMenuItemsDelegateType(GetPopupMenuItems);
			myTimeSeriesDisplayControl.TimeToolTipDelegate		= new TimeToolTipDelegateType(GetTimeToolTip);

			// Keeps the go-to-last button in step as the user scrolls onto or off the newest bar.
			myTimeSeriesDisplayControl.LastBarChangedEvent		+= new LastBarChanged(OnLastBarChanged);

			// al-num presses are needed for beginning symbol autocompletion
			myTimeSeriesDisplayControl.AlNumPressedEvent		+= new AlNumPressed(OnAlNumPressed);

			myTimeSeriesDisplayControl.HomePressedEvent			+= new HomePressed(OnHomePressed);

			myTimeSeriesDisplayControl.Dock						= DockStyle.Fill;

			// For Daily this yields six columns: Date, Open, High, Low, Close and OpenInterest.
			myTimeSeriesDisplayControl.Fields					= GetFieldsForAggregation(myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation.AggregationType);

			// This control will do the drag and drop stuff
			myTimeSeriesDisplayControl.DragEnter				+= new DragEventHandler(DragEnterHandler);
			// The table itself accepts symbol drops, and a drop is handled like a paste.
			myTimeSeriesDisplayControl.DragDrop					+= new DragEventHandler(DragDropHandler);
			myTimeSeriesDisplayControl.DragOver					+= new DragEventHandler(DragOverHandler);
			myTimeSeriesDisplayControl.DragLeave				+= new EventHandler(DragLeaveHandler);
			myTimeSeriesDisplayControl.AllowDrop				= true;
			
			this.Controls.Add(myTimeSeriesDisplayControl);

			// New forms link symbols at column level. Deserialized forms read this value from the
			// stream instead.
			this.SymbolLinkLevel = ESymbolLinkLevel.Column;

			// Must follow the control setup, because the toolbar reads the control's aggregation
			// and UpdateToolbarEnablements reads IsOnLastBar.
			BuildToolbarEx();
			// Registers the form, so later display-setting changes reach it through
			// ApplyPropertiesToAll.
			AllForms.Add(this);
			CommonInit();
		}



		/// <summary>
		/// The deserializing constructor. The Kit comes from the streaming context, which must be a
		/// dictionary keyed by typeof(Kit). This constructor only reads values; wiring the control
		/// and building the Symbol wait for OnDeserialization, which the formatter calls once the
		/// object graph is complete.
		/// </summary>
		public HistoricDataForm(SerializationInfo info, StreamingContext context)
		{
			IDictionary ctxt = (IDictionary)context.Context;
			this.CreateLocalKit((Kit)ctxt[typeof(Kit)]);

			Caption = "Data Table";

			// ignore windows painting, we'll do it ourselves;
			base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);


			// Collects the entry names first, because SerializationInfo.GetValue throws for a
			// missing name. Optional entries such as StudyCDS and SymbolLinkLevel are read only
			// when they are listed.
			ArrayList objectsInStream = new ArrayList();
			SerializationInfoEnumerator objEnum = info.GetEnumerator();
			while (objEnum.MoveNext())
			{
				objectsInStream.Add(objEnum.Name);
			}


			// Always present, because GetObjectData writes "Symbol" even for an empty form, as an
			// empty string.
			mySerSymbol = (string)info.GetValue("Symbol",typeof(string));
			
			if (objectsInStream.Contains("StudyCDS"))
				mySerCDS = (string)info.GetValue("StudyCDS", typeof(string));
			else
				mySerCDS = "";
			
			// Required. It drives both the Symbol's properties and the control's properties in
			// OnDeserialization.
			mySerAggregation = (Aggregation)info.GetValue("Aggregation",typeof(Aggregation));
			
			// Fields are stored as a count plus numbered entries. A count of 6 means entries
			// AField0 through AField5, read back in the same order.
			int total = (int)info.GetValue("AllFieldsCount",typeof(int));
			mySerFields = new TimeSeriesField[total];
			for(int i = 0; i < total; i++)
				mySerFields[i] = (TimeSeriesField) info.GetValue("AField" + i.ToString(), typeof(TimeSeriesField));

			mySerColRatios  = (double [])info.GetValue("HeaderRatios",typeof(double[]));

			// Streams that lack this entry fall back to column-level linking, the same default the
			// other constructor uses.
			if (objectsInStream.Contains("SymbolLinkLevel"))
				this.SymbolLinkLevel = (ESymbolLinkLevel) info.GetValue("SymbolLinkLevel", typeof(ESymbolLinkLevel));
			else
				this.SymbolLinkLevel = ESymbolLinkLevel.Column;
 
			// Creates a bare control here. Its handlers, properties and data are set in
			// OnDeserialization.
			myTimeSeriesDisplayControl = new TimeSeriesTabularDisplayControl();

			CommonInit();
		}


		/// <summary>
		/// Shared by both constructors. The Seasonal and Forward Curve menus get a lone separator
		/// child so that each opens as a submenu; their Popup handlers replace it with the real
		/// items.
		/// </summary>
		void CommonInit()
		{
			myViewMenu = new MenuItem("&View", GetViewMenuItems());
			myViewMenu.Popup += new EventHandler(OnViewMenuPopup);
			mySeasonalsMenu = new MenuItem("Seasonal", new MenuItem[] {new MenuItem("-")});
			mySeasonalsMenu.Popup += new EventHandler(OnSeasonalsMenuPopup);
			myForwardCurveMenu = new MenuItem("Forward Curve", new MenuItem[] {new MenuItem("-")});
			myForwardCurveMenu.Popup += new EventHandler(OnForwardCurveMenuPopup);
		}


		/// <summary>
		/// Finishes deserialization. It wires the control's handlers as the normal constructor
		/// does, then rebuilds the Symbol from the saved symbol or, failing that, the saved
		/// StudyCDS expression. With neither present, the form stays empty. The toolbar is built
		/// only after the control holds the saved aggregation, because the combo reads it.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			myTimeSeriesDisplayControl.PopupMenuItemsDelegate	= new PopupMenuItemsDelegateType(GetPopupMenuItems);
			myTimeSeriesDisplayControl.TimeToolTipDelegate		= new TimeToolTipDelegateType(GetTimeToolTip);
			myTimeSeriesDisplayControl.AlNumPressedEvent		+= new AlNumPressed(OnAlNumPressed);
			myTimeSeriesDisplayControl.HomePressedEvent			+= new HomePressed(OnHomePressed);
			myTimeSeriesDisplayControl.Dock						= DockStyle.Fill;

			myTimeSeriesDisplayControl.TimeSeriesProperties	= new SimpleTimeSeriesProperties(mySerAggregation);
			// The saved symbol takes priority. GetObjectData always writes StudyCDS as an empty
			// string, so the second branch runs only for a stream that carries a non-empty
			// StudyCDS entry.
			if (mySerSymbol != null  && mySerSymbol != "")
			{
				// Each saved expression goes through ExpressionConverter.UpdateExpression before
				// use, and the rewritten text is what the box shows afterwards.
				mySerSymbol = ExpressionConverter.UpdateExpression(mySerSymbol, LocalKit);
				mySymbol	= new Symbol(LocalKit, new SymbolName(mySerSymbol), new SimpleTimeSeriesProperties(mySerAggregation));
				mySymbol.NameChanged = new VoidFunction(UpdateCaption);
				TimeSeries ts				= mySymbol.GetTimeSeries();
				// Restores the saved column list together with the data. The width ratios follow
				// because they apply to the columns this call creates.
				myTimeSeriesDisplayControl.SetFieldsAndDataSource(mySerFields, mySymbol.ChartDataSource, ts, mySymbol.GetFormatDef(), mySymbol.GetTimeZoneOffset());
				myTimeSeriesDisplayControl.HeaderWidthRatios = mySerColRatios;
			}
			else if (mySerCDS != null && mySerCDS != "")
			{
				mySerCDS = ExpressionConverter.UpdateExpression(mySerCDS, LocalKit);
				mySymbol	= new Symbol(LocalKit, mySerCDS, new SimpleTimeSeriesProperties(mySerAggregation));
				mySymbol.NameChanged = new VoidFunction(UpdateCaption);
				TimeSeries ts				= mySymbol.GetTimeSeries();
				myTimeSeriesDisplayControl.SetFieldsAndDataSource(mySerFields, mySymbol.ChartDataSource, ts, mySymbol.GetFormatDef(), mySymbol.GetTimeZoneOffset());
				myTimeSeriesDisplayControl.HeaderWidthRatios = mySerColRatios;
			}

			myTimeSeriesDisplayControl.LastBarChangedEvent	+= new LastBarChanged(OnLastBarChanged);

			myTimeSeriesDisplayControl.DragEnter		+= new DragEventHandler(DragEnterHandler);
			myTimeSeriesDisplayControl.DragDrop			+= new DragEventHandler(DragDropHandler);
			myTimeSeriesDisplayControl.DragOver			+= new DragEventHandler(DragOverHandler);
			myTimeSeriesDisplayControl.DragLeave		+= new EventHandler(DragLeaveHandler);
			myTimeSeriesDisplayControl.AllowDrop		= true;
		
			this.Controls.Add(myTimeSeriesDisplayControl);

			// Template properties are applied only now, because the constructor ran before the
			// control was configured.
			ApplyProperties();
			// Creates the toolbar proxies. The symbol text and combo text set next need them to
			// exist.
			BuildToolbarEx();
			// Also records the text as the last committed symbol, so Escape reverts to it. An
			// empty form passes an empty or null string.
			SetSymbolText(mySerSymbol);
			myAggregationCombo.Text = mySerAggregation.ToString();
			UpdateToolbarEnablements();
			UpdateCaption();
			// Only now does the form join the list that ApplyPropertiesToAll updates.
			AllForms.Add(this);
		}


		#region IDomObjectContainer implementation
		/// <summary>
		/// Exposes the table control to the DOM under the key "TSTDC".
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("TSTDC",this.myTimeSeriesDisplayControl);
		}
		#endregion



		/// <summary>
		/// Besides the usual cleanup, this drops the form from AllForms so that settings changes no
		/// longer touch it, detaches the autocomplete handler if it is attached, and disposes the
		/// current Symbol.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if(disposing)
			{
				AllForms.Remove(this);
				if (mySubscribedToACEvents)
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
				if (mySymbol != null)
					mySymbol.Dispose();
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
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Caption = "HistoricDataForm";
			this.ClientSize = new System.Drawing.Size(400, 302);
			this.Name = "HistoricDataForm";
			this.Text = "HistoricDataForm";

		}
		#endregion



		/// <summary>
		/// Picks default columns by aggregation. Intraday gets seven: Date, Time, Open, High, Low,
		/// Close and Volume. Daily through Yearly get six: Date, the four prices and OpenInterest.
		/// Any other type, such as Tick, falls through to four: Date, Time, ExgTime and Price. Each
		/// call returns new arrays.
		/// </summary>
		public static TimeSeriesField[] GetFieldsForAggregation(AggregationType ag)
		{
			switch(ag)
			{
				case AggregationType.Intraday:
					return new TimeSeriesField[] { new TimeSeriesField("Date", typeof(DateTime)), 
															 new TimeSeriesField("Time", typeof(DateTime)), 
															 StandardFields.Open, 
															 StandardFields.High, 
															 StandardFields.Low, 
															 StandardFields.Close,  
															 StandardFields.Volume};
				case AggregationType.Daily:
				case AggregationType.Weekly:
				case AggregationType.Monthly:
				case AggregationType.Quarterly:
				case AggregationType.Semiannually:
				case AggregationType.Yearly:
					return new TimeSeriesField[] {new TimeSeriesField("Date", typeof(DateTime)), 
															 StandardFields.Open, 
															 StandardFields.High, 
															 StandardFields.Low, 
															 StandardFields.Close,  
															 StandardFields.OpenInterest};

			}
			return new TimeSeriesField[] {new TimeSeriesField("Date", typeof(DateTime)), 
													 new TimeSeriesField("Time", typeof(DateTime)),
													 new TimeSeriesField("ExgTime", typeof(DateTime)),
													 StandardFields.Price};
		}



		/// <summary>
		/// Creates the toolbar proxies in a fixed order: symbol box, pick button, aggregation
		/// combo, go-to-last button, then one button per study creator. It also hooks their events.
		/// Both construction paths call it after the control has its TimeSeriesProperties.
		/// </summary>
		private void BuildToolbarEx()
		{
			mySymbolEntryTextBox			= new ToolbarAutoCompleteTextBoxProxy("SymbolEntryComboBox");
			myPickSymbolButton				= new ToolbarButtonProxy("PickSymbolButton");
			myAggregationCombo				= new ToolbarTextComboBoxProxy("AggregationComboBox");
			myGoToLastTimeButton			= new ToolbarButtonProxy("GoToLastTimeButton");

			ArrayList myProxiesList = new ArrayList();
			myProxiesList.Add(mySymbolEntryTextBox);
			myProxiesList.Add(myPickSymbolButton);
			myProxiesList.Add(myAggregationCombo);
			myProxiesList.Add(myGoToLastTimeButton);

			// The study buttons are created on the fly here.

			global::Avalanche.Application.Charts.StudyCreator []ar = ChartsTemplate.GetStudyCreators();

			// Sized to the number of study creators, so every creator gets exactly one button.
			this.myStudyButtons	= new ToolbarButtonProxy[ar.Length];

			int i = 0;
			ToolbarButtonProxy tmpbprxy;

			foreach(global::Avalanche.Application.Charts.StudyCreator sc in ar)
			{
				// The "Study." prefix is removed again with Substring("Study.".Length). For
				// example, "Study.X" gives back the creator name "X".
				tmpbprxy		= new ToolbarButtonProxy("Study." + sc.GetUniqueName());
				tmpbprxy.Click	+= new EventHandler(OnStudyButtonClick);

				this.myStudyButtons[i++]	= tmpbprxy;
			}

			myProxiesList.AddRange(myStudyButtons);


			// Cached here because GetToolbarItemProxies returns this array as is.
			this.myProxies	= (IToolbarItemProxy[])myProxiesList.ToArray(typeof(IToolbarItemProxy));

			mySymbolEntryTextBox.TextChanged							+= new EventHandler(OnSymbolEntryTextChanged);
			mySymbolEntryTextBox.TextChangedByUser						+= new EventHandler(OnSymbolEntryTextChangedByUser);
			mySymbolEntryTextBox.EnterKeyPressed						+= new EventHandler(OnSymbolEntryEnterPressed);
			mySymbolEntryTextBox.KeyPress								+= new KeyPressEventHandler(OnSymbolTextboxKeyPressed);
			mySymbolEntryTextBox.SelectionChangeCommitted				+= new EventHandler(OnSymbolEntryTextBoxSelectionChangeCommitted);
			mySymbolEntryTextBox.ArrowRMBClick							+= new EventHandler(OnSymbolEntryTextBox_ArrowRMBClick);
			myGoToLastTimeButton.Click									+= new EventHandler(OnGoToLastTimeButtonClicked);
			myPickSymbolButton.Click									+= new EventHandler(OnPickSymbolButtonClicked);

			myAggregationCombo.Text												= myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation.ToString();
			myAggregationCombo.SelectedIndex									= 11;
			myAggregationCombo.SelectionChangeCommitted							+= new EventHandler(OnAggregationEntered);
			myAggregationCombo.EnterKeyPressed									+= new EventHandler(OnAggregationComboEnterPressed);
			// Study buttons need myStudyButtons to be filled, so enablement is computed only after
			// the loop above.
			UpdateToolbarEnablements();
		}

		/// <summary>
		/// Appends the clicked study to the current expression with a pipe, as one undoable symbol
		/// change. A creator with fields targets one part of the expression, giving for example
		/// "ABC|SN(ABC)" for symbol ABC and short name SN. A creator without fields gives
		/// "ABC|SN()". Nothing happens when there is no symbol or no target is found.
		/// </summary>
		private void OnStudyButtonClick(object sender, EventArgs args)
		{
			IToolbarItem item = sender as IToolbarItem;
			if (item != null && mySymbol != null)
			{
				// Recovers the creator name by dropping the "Study." prefix added in
				// BuildToolbarEx.
				string name				= item.Name.Substring("Study.".Length);
				StudyCreator creator	= ChartsTemplate.FindStudyCreator(name);
				if (creator.GetFields().Count > 0)
				{
					string target		= FindSymbolForNewStudy();
					if (target != null)
					{
						UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(),
																		mySymbol.ToString() + "|" +
																		creator.GetShortName() +
																		"(" + target + ")"));
					}
				}
				else
				{
					UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(),
																	mySymbol.ToString() + "|" +
																	creator.GetShortName() + "()"));
				}
			}
		}

		/// <summary>
		/// A right-click on the box's arrow opens the autocomplete settings popup just below the
		/// control, 12 pixels in from its right edge. The assignment replaces any earlier
		/// SearchTypeChanged callback on the singleton with this form's handler.
		/// </summary>
		private void OnSymbolEntryTextBox_ArrowRMBClick(object sender, EventArgs e)
		{
			SymbolsAutoComplete.Instance.SearchTypeChanged						= new VoidFunction(OnACSearchTypeChanged);

			SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(sender as Control, new Point(((Control)sender).Width - 12, ((Control)sender).Height));
		}


		/// <summary>
		/// Copies the new search mode into the box. If searching is now on and text is already
		/// typed, it queries at once through the user-text handler, which ignores its arguments.
		/// </summary>
		private void OnACSearchTypeChanged()
		{
			this.mySymbolEntryTextBox.LookupMode		= SymbolsAutoComplete.Instance.CurrentSearchMode;

			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0 && mySymbolEntryTextBox.Text.Length > 0)
				OnSymbolEntryTextChangedByUser(null, null);		// there is some text to search already entered - do a search now
		}

		/// <summary>
		/// Search results can arrive after the user has typed more. They are shown only if some
		/// symbols were found, the keyword equals the box's current trimmed, upper-cased text, and
		/// the search mode is unchanged. For example, a late result for "AB" is dropped once the
		/// box holds "ABC".
		/// </summary>
		private void OnAutoCompleteSearchDone(string keyword, int searchType, AutoCompleteSymbol[] symbols)
		{
			if (symbols != null && symbols.Length > 0 &&	// i.e., there are symbols that were found
				keyword == mySymbolEntryTextBox.Text.Trim().ToUpperInvariant() && // but nothing changed in the text that we send a query with
				searchType == SymbolsAutoComplete.Instance.CurrentSearchMode) // but the search types stayed the same the whole time
			{
				mySymbolEntryTextBox.LookupList = symbols;
			}
		}


		/// <summary>
		/// Gives the table focus on activation, so typed keys reach it and OnAlNumPressed can route
		/// them.
		/// </summary>
		public override void onActivate(Form parent)
		{
			if (myTimeSeriesDisplayControl != null)
				myTimeSeriesDisplayControl.Focus();
		}


		public override void onDeactivate(Form parent)
		{
			// Nothing to do in this particular case.
		}


		public override void DoDefaultInit()
		{
			// We should NOT do anything by default because we get called for all new forms
		}


		/// <summary>
		/// Writes the entries the deserializing constructor reads. "Symbol" is the data source's
		/// full name when one exists, otherwise the symbol string, and an empty string for an empty
		/// form. "StudyCDS" is always empty. Fields are written as AllFieldsCount plus
		/// AField0..AFieldN-1, followed by the header ratios and the link level.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// No extra information is common to all historic data forms figure
			//  out from the streaming context.
			if (mySymbol != null)
			{
				// do not serialize file paths
				if (mySymbol.ChartDataSource != null)
					info.AddValue("Symbol", mySymbol.ChartDataSource.GetName(KindOfName.Full));
				else
					info.AddValue("Symbol", mySymbol.ToString());
				info.AddValue("StudyCDS", "");
				// The table's position is stored too: a flag for being on the last bar, plus the
				// time when it is not.
				info.AddValue("OnLastBar", myTimeSeriesDisplayControl.IsOnLastBar);
				if (!myTimeSeriesDisplayControl.IsOnLastBar)
					info.AddValue("Time", myTimeSeriesDisplayControl.Time);
			}
			else
				info.AddValue("Symbol","");

			info.AddValue("Aggregation",myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation);

			info.AddValue("AllFieldsCount", myTimeSeriesDisplayControl.Fields.Length);
			for(int i = 0; i < myTimeSeriesDisplayControl.Fields.Length; i++)
				info.AddValue("AField" + i.ToString(), myTimeSeriesDisplayControl.Fields[i]);

			info.AddValue("HeaderRatios", myTimeSeriesDisplayControl.HeaderWidthRatios);
			info.AddValue("SymbolLinkLevel", this.SymbolLinkLevel);
		}


		/// <summary>
		/// The button is useful only when the table has scrolled away from the newest bar.
		/// </summary>
		private void OnLastBarChanged(bool IsOnLastBar)
		{
			myGoToLastTimeButton.Enabled = !IsOnLastBar;
		}

		/// <summary>
		/// Routes keys typed in the table. '/' jumps to the aggregation combo, and this test must
		/// come first because '/' is also punctuation. Any other letter, digit, symbol or
		/// punctuation starts symbol entry: the box gets focus, its text becomes the upper-cased
		/// key, and the caret goes after it. For example, pressing 'e' leaves "E" with the caret at
		/// 1.
		/// </summary>
		private void OnAlNumPressed(char key)
		{
			if (key == '/')
			{
				this.myAggregationCombo.Focus();
				return;
			}
			
			if (Char.IsLetterOrDigit(key) || Char.IsSymbol(key) || Char.IsPunctuation(key))
			{
				mySymbolEntryTextBox.Focus();
				mySymbolEntryTextBox.Text = Char.ToUpper(key).ToString();
				mySymbolEntryTextBox.SelectionStart = 1;
				UpdateToolbarEnablements();
			}
			
		}

		/// <summary>
		/// Home jumps to the newest bar as an undoable step. It is skipped with no symbol or when
		/// already there, so no empty undo entries build up. The time passed is ignored because
		/// gotoLast is true.
		/// </summary>
		private void OnHomePressed()
		{
			if (mySymbol != null && !myTimeSeriesDisplayControl.IsOnLastBar)
				UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, true, System.DateTime.Now));
		}

		private void OnSymbolEntryTextChanged(object sender, EventArgs e)
		{
			UpdateToolbarEnablements();
		}

		/// <summary>
		/// A search mode of zero or less means no autocomplete query. Otherwise the form subscribes
		/// once and sends the current text; results come back through OnAutoCompleteSearchDone.
		/// </summary>
		private void OnSymbolEntryTextChangedByUser(object sender, EventArgs e)
		{
			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0)
			{
				// The form subscribes at most once. The flag is cleared whenever the handler is
				// removed, on Escape, on commit or on dispose.
				if (!mySubscribedToACEvents)
				{
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone += new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
					mySubscribedToACEvents = true;
				}

				SymbolsAutoComplete.Instance.AddQuery(mySymbolEntryTextBox.Text);
			}
		}

		/// <summary>
		/// Commits only when the text differs from the current symbol, and records it as the last
		/// symbol before committing, so Escape later reverts to it. Focus returns to the table
		/// either way.
		/// </summary>
		private void OnSymbolEntryEnterPressed(object sender, EventArgs e)
		{
			if (AnythingToChange())
			{
				SaveLastSymbol();
				this.OnSetSymbolButtonClicked(sender, new EventArgs());
			}
			myTimeSeriesDisplayControl.Focus();
		}

		/// <summary>
		/// Character 27 is Escape. It stops listening for autocomplete results and restores the
		/// last committed text without changing the symbol.
		/// </summary>
		private void OnSymbolTextboxKeyPressed(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == 27)
			{
				if (this.mySubscribedToACEvents)
				{
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
					this.mySubscribedToACEvents = false;
				}
				RevertToLastSymbol();
				myTimeSeriesDisplayControl.Focus();
			}
		}

		private void OnSymbolEntryTextBoxSelectionChangeCommitted(object sender, EventArgs e)
		{
			// Copies the chosen dropdown item into the text first, because AnythingToChange and
			// the commit both read the text.
			mySymbolEntryTextBox.Text = (string)mySymbolEntryTextBox.SelectedItem;
			if (AnythingToChange())
			{
				SaveLastSymbol();
				this.OnSetSymbolButtonClicked(sender, new EventArgs());
			}
		}

		/// <summary>
		/// Same guard as Home, and it also hands focus back to the table.
		/// </summary>
		private void OnGoToLastTimeButtonClicked(object sender, EventArgs e)
		{
			if (mySymbol != null && !myTimeSeriesDisplayControl.IsOnLastBar)
				UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, true, System.DateTime.Now));
			myTimeSeriesDisplayControl.Focus();
		}


		/// <summary>
		/// Commits the typed expression in two validation passes. The first may rewrite the
		/// expression through ref, and the rewritten text is shown even when invalid. After that,
		/// the form stops listening for autocomplete, records the text as most recently used,
		/// validates again with a hint placed under the sender, converts the expression and runs a
		/// Change or Set action. An ExpressionException from the action is shown as a hint at its
		/// column.
		/// </summary>
		private void OnSetSymbolButtonClicked(object sender, EventArgs e)
		{
			// Empty text commits nothing and leaves the current symbol in place.
			if (mySymbolEntryTextBox.Text.Length == 0)
				return;

			string expression = mySymbolEntryTextBox.Text;
			bool invalid = !InputValidator.UpdateValidateAndShowHint(LocalKit, 
														ref expression, 
														PreferWhat.TimeSeries, 
														this.mySymbolEntryTextBox.CurrentTextBox);
			if (mySymbolEntryTextBox.Text != expression)
				mySymbolEntryTextBox.Text = expression;
			if (invalid)
				return;

			if (this.mySubscribedToACEvents)
			{
				SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
				this.mySubscribedToACEvents = false;
			}

			mySymbolEntryTextBox.SetMRUItem(mySymbolEntryTextBox.Text);

			try
			{
				ToolbarAutoCompleteTextBox tatb = sender as ToolbarAutoCompleteTextBox;
				InputValidationResult ivr;
				if (!InputValidator.ValidateAndShowHint(LocalKit,
					expression,
					PreferWhat.TimeSeries,
					tatb.Parent,
					tatb.Left,
					tatb.Bottom - 1,
					tatb.Width,
					out ivr))
				{ 
					return;
				}

				// Converts the box text, not the validated local copy. The box was already updated
				// to match the expression above.
				expression = ExpressionConverter.UpdateExpression(mySymbolEntryTextBox.Text, LocalKit);
				// With a current symbol, the Change action keeps the old name so that undo can
				// restore it. On an empty form, the Set action's undo clears the form instead.
				if (mySymbol != null)
					UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(), expression));
				else
					UndoBuffer.Get.Execute(new SetSymbolAction(this, expression));
			}
			catch (ExpressionException ex)
			{
				// The hint needs the text box to anchor to, so nothing is shown when the sender is
				// some other object.
				ToolbarAutoCompleteTextBox tb = sender as ToolbarAutoCompleteTextBox;
				if (tb != null)
					DalleZo.Avalanche.ExpressionFunctions.InputValidator.ShowHint(expression,
																					   ex.InputPosition.Column,
																					   ex.Message,
																					   true,
																					   tb);
			}

			myTimeSeriesDisplayControl.Focus();
		}


		private void OnAggregationEntered(object sender, EventArgs e)
		{
			// Combo items are Aggregation objects, so the selection casts directly.
			Aggregation ag = (Aggregation)myAggregationCombo.SelectedItem;
			SetAggregation(ag);
		}


		/// <summary>
		/// Parses typed aggregation text on Enter. On success it clears the error color, applies
		/// the aggregation, closes the dropdown and focuses the table. A parse failure shows the
		/// exception message as a hint at position 0 and leaves focus in the combo.
		/// </summary>
		void OnAggregationComboEnterPressed(object sender, System.EventArgs e)
		{
			ToolbarTextComboBox Combo = sender as ToolbarTextComboBox;
			try
			{
				Aggregation ag	= Aggregation.Parse(myAggregationCombo.Text);
				ClearAnyAggregationEntryErrors();
				SetAggregation(ag);
				if (Combo != null)
					Combo.DroppedDown = false;
				myTimeSeriesDisplayControl.Focus();
			}
			catch (Exception ex)
			{
				if (Combo != null)
					InputValidator.ShowHint(myAggregationCombo.Text, 0, ex.Message, true, Combo);
			}
		}

		private void ClearAnyAggregationEntryErrors()
		{
			myAggregationCombo.ForeColor = SystemColors.ControlText;
		}


		private void SetAggregation(Aggregation ag)
		{
			// The action reads the old aggregation from the control when it is built, so it has to
			// be created before anything changes the control.
			UndoBuffer.Get.Execute(new ChangeAggregationAction(this, ag));
			UpdateToolbarEnablements();
		}


		/// <summary>
		/// Opens the symbol chooser seeded with the current text and uses only the first chosen
		/// symbol. An empty result is treated as a cancel.
		/// </summary>
		private void OnPickSymbolButtonClicked(object sender, EventArgs e)
		{
			string[] symbols = DalleZo.Avalanche.SymbolChoice.SymbolChoice.Choose(LocalKit, this, new Point(0, 0),
																		new SymbolName(mySymbolEntryTextBox.Text),
																		false, false, false, true);
			if (symbols.Length == 0)
				return;

			mySymbolEntryTextBox.Text = symbols[0];
			string expression = ExpressionConverter.UpdateExpression(mySymbolEntryTextBox.Text, LocalKit);
			if (mySymbol != null)
				UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(), expression));
			else
				UndoBuffer.Get.Execute(new SetSymbolAction(this, expression));
			myTimeSeriesDisplayControl.Focus();
		}


		/// <summary>
		/// The go-to-last button needs a symbol and a table that is off the last bar. A study
		/// button is enabled only when a study target exists and its creator, matched by unique
		/// name after the prefix is stripped, is among the applicable studies. For expressions with
		/// several parts, the target depends on the mouse position, as FindSymbolForNewStudy reads
		/// the cursor.
		/// </summary>
		private void UpdateToolbarEnablements()
		{
			myGoToLastTimeButton.Enabled = mySymbol != null && !myTimeSeriesDisplayControl.IsOnLastBar;

			StudyCreator[] applicable	= GetApplicableStudies();
			bool hasTarget				= FindSymbolForNewStudy() != null;
			foreach (ToolbarButtonProxy button in myStudyButtons)
			{
				bool enabled = false;
				if (hasTarget)
				{
					string name = button.Name.Substring("Study.".Length);
					foreach (StudyCreator creator in applicable)
					{
						if (creator.GetUniqueName().Equals(name))
						{
							enabled = true;
							break;
						}
					}
				}
				button.Enabled = enabled;
			}
		}


		private bool AnythingToChange()
		{
			// An empty form always counts as changed. Otherwise the comparison is case-sensitive,
			// so "abc" against a current "ABC" counts as a change.
			return mySymbol == null || mySymbolEntryTextBox.Text != mySymbol.ToString();
		}


		/// <summary>
		/// Gives a tooltip only for Tick aggregation over a SymbolChartDataSource whose row carries
		/// a defined exchange time. Both bar time and exchange time are converted to the display
		/// zone so their dates can be compared. The result of that comparison goes to
		/// TimeDisplay.Format, for example when a bar just before midnight has an exchange time
		/// just after.
		/// </summary>
		private string GetTimeToolTip(TimeSeriesIterator tsit)
		{
			if (mySymbol.Aggregation.AggregationType != AggregationType.Tick || tsit == null)
				return null;

			if (!(mySymbol.ChartDataSource is SymbolChartDataSource))
				return null;

			DateTime exchangeTime	= (DateTime)tsit.ReadField(StandardFields.ExchangeTime);
			if (Value.IsUndefined(exchangeTime))
				return null;

			DateTime barTime		= Time.FromUTC(tsit.Time, mySymbol.OffsetFromUtc(tsit.Time), TimeDisplay.DefaultTimeDisplayZone);
			DateTime exgTime		= Time.FromUTC(exchangeTime, mySymbol.OffsetFromUtc(exchangeTime), TimeDisplay.DefaultTimeDisplayZone);
			return "ExgTime: " + TimeDisplay.Format(exchangeTime, mySymbol.OffsetFromUtc(exchangeTime), TimeDisplay.DefaultTimeDisplayZone,
												   barTime.Date != exgTime.Date, TimeDisplay.DefaultShowAMPM, true);
		}


		/// <summary>
		/// The dialog opens at the table's current time. Choosing Last moves to the newest bar only
		/// if the table is not already there. Any other choice jumps to the entered time. Both
		/// moves are undoable.
		/// </summary>
		void OnMenuGotoTime(object sender, EventArgs e)
		{
			using (HistoricDataGotoTime form = new HistoricDataGotoTime())
			{
				form.Value = myTimeSeriesDisplayControl.Time;
				if (form.ShowDialog(this) == DialogResult.OK)
					if (form.rbLast.Checked && !myTimeSeriesDisplayControl.IsOnLastBar)
						UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, true, myTimeSeriesDisplayControl.Time));
					else
						if (!form.rbLast.Checked)
							UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, false, form.Value));
			}
		}


		private void OnMenuSortAscending(object sender, EventArgs e)
		{
			// Pushes an action only when the order actually changes, because each sort action's
			// undo sets the opposite order.
			if (!myTimeSeriesDisplayControl.SortAscending)
				UndoBuffer.Get.Execute(new SortAscendingAction(myTimeSeriesDisplayControl));
		}


		private void OnMenuSortDescending(object sender, EventArgs e)
		{
			if (myTimeSeriesDisplayControl.SortAscending)
				UndoBuffer.Get.Execute(new SortDescendingAction(myTimeSeriesDisplayControl));
		}

		/// <summary>
		/// A paste is handled like a drop, except that no drop information is written back. A
		/// clipboard failure shows the data-exchange error dialog.
		/// </summary>
		void OnMenuPaste(object sender, System.EventArgs e)
		{
			try
			{
				IDataObject x = ClipboardWrapper.GetDataObject();
				executeDropOrPaste(x, false);
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(this);
			}
		}

		/// <summary>
		/// Copies rows to the clipboard as tab-separated text. The dialog opens with this form's
		/// copy defaults, and changed choices are pushed to the template and every form. The needed
		/// range is downloaded behind a progress dialog, an iterator walks back from the range end
		/// building one line per row, and the lines are ordered by the last-record-first option.
		/// Every Get call on the symbol is matched by a DecrementRefCount.
		/// </summary>
		void OnMenuCopy(object sender, System.EventArgs e)
		{
			// show export dialog and do export.  Copy is a subset of export with
			// a fixed output format (tab separated).
			TimeSeries ts				= mySymbol.GetTimeSeries();
			Aggregation ag				= ts.GetAggregation();
			// Time of day matters only for Intraday and Tick. Only these convert picker values to
			// UTC and row dates back to the display zone.
			bool ShowTime				= (ag.AggregationType == AggregationType.Intraday || ag.AggregationType == AggregationType.Tick);
			// The series was fetched only to read its aggregation, so its reference is released at
			// once.
			ts.DecrementRefCount();

			HistoricDataExportData form = new HistoricDataExportData();
			form.ShowTime				= ShowTime;
			form.ShowFilename			= false;
			form.Text					= "Copy Data Table To Clipboard";
			form.chkDecimalOutput.Checked	= myProps.DefCopyDataDecimal;
			form.chkFourDigitYears.Checked	= myProps.DefCopyDataYYYY;
			form.chkLastRecordFirst.Checked = myProps.DefCopyDataLRF;
			form.udLastRecords.Value		= myProps.DefCopyLastDataRows;
			form.udRecordsUntil.Value		= myProps.DefCopyToDataRows;
			form.RangeOption				= myProps.DefCopyDataOption;

			if (form.ShowDialog(this) == DialogResult.OK)
			{
				myProps.DefCopyDataDecimal	= form.chkDecimalOutput.Checked;
				myProps.DefCopyDataYYYY		= form.chkFourDigitYears.Checked;
				myProps.DefCopyDataLRF		= form.chkLastRecordFirst.Checked;
				myProps.DefCopyLastDataRows	= (int)form.udLastRecords.Value;
				myProps.DefCopyToDataRows	= (int)form.udRecordsUntil.Value;
				myProps.DefCopyDataOption	= form.RangeOption;


				// if these properties are different from those in the template, make them the default.
				// if there are existing windows, update those too.
				if (!myProps.IsEqual(HistoricDataTemplate.Instance.FormProperties))
				{
					// A clone, so the template never shares an object with this form's myProps.
					HistoricDataTemplate.Instance.FormProperties = myProps.Clone();
					ApplyPropertiesToAll();
				}

				string sep = "\t";

				TimeSeries series	  = mySymbol.GetTimeSeries();
				LiveFormatDef format  = mySymbol.GetFormatDef();
				TimeZoneOffset tzo    = mySymbol.GetTimeZoneOffset();
				CompositeStatus cstat = new CompositeStatus();
				// Groups the series, format and offset, and is handed to the progress dialog
				// together with the series.
				cstat.Add(series, format, tzo);
				TimeSeriesDownloadProgress dlg = null;

				// Chooses what to download. LastRecords takes a count up to the end, RecordsTo
				// takes a count ending at the chosen time, DateTimeRange takes the To and From
				// times in that order, and any other option loads everything up to one day past
				// now. With ShowTime, picker values are display-zone times converted to UTC;
				// otherwise they are used as dates.
				if (myProps.DefCopyDataOption == SHistoricDataProps.RangeOption.LastRecords)
					dlg		= new TimeSeriesDownloadProgress("Data Table", series, (int)form.udLastRecords.Value, cstat);
				else if (myProps.DefCopyDataOption == SHistoricDataProps.RangeOption.RecordsTo)
					dlg		= new TimeSeriesDownloadProgress("Data Table", series, 
															 ShowTime ? Time.ToUTC(form.dtpUpTo.Value, tzo.GetOffsetFromUTC(form.dtpUpTo.Value), TimeDisplay.DefaultTimeDisplayZone) : form.dtpUpTo.Value,
															 (int)form.udRecordsUntil.Value, cstat);
				else if (myProps.DefCopyDataOption == SHistoricDataProps.RangeOption.DateTimeRange)
					dlg		= new TimeSeriesDownloadProgress("Data Table", series,
															 ShowTime? Time.ToUTC(form.dtpTo.Value, tzo.GetOffsetFromUTC(form.dtpTo.Value), TimeDisplay.DefaultTimeDisplayZone) : form.dtpTo.Value,
															 ShowTime ? Time.ToUTC(form.dtpFrom.Value, tzo.GetOffsetFromUTC(form.dtpFrom.Value), TimeDisplay.DefaultTimeDisplayZone) : form.dtpFrom.Value,
															 cstat);
				else
					dlg		= new TimeSeriesDownloadProgress("Data Table", series, DateTime.Now + new TimeSpan(1,0,0,0), cstat);

				// If the download is cancelled, nothing is copied, but the dialog and references
				// are still released below.
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					TimeSeriesIterator it;
					// Each iterator starts at the newest row at or before the range end, the last
					// time or the chosen time, so reading runs newest to oldest.
					if (myProps.DefCopyDataOption == SHistoricDataProps.RangeOption.LastRecords)
						it		= series.GetSmallerOrEqualIterator(series.LastTime);
					else if (myProps.DefCopyDataOption == SHistoricDataProps.RangeOption.RecordsTo)
						it		= series.GetSmallerOrEqualIterator(ShowTime ? Time.ToUTC(form.dtpUpTo.Value, tzo.GetOffsetFromUTC(form.dtpUpTo.Value), 
																						TimeDisplay.DefaultTimeDisplayZone) : form.dtpUpTo.Value);
					else if (myProps.DefCopyDataOption == SHistoricDataProps.RangeOption.DateTimeRange)
						it		= series.GetSmallerOrEqualIterator(ShowTime ? Time.ToUTC(form.dtpTo.Value, tzo.GetOffsetFromUTC(form.dtpTo.Value),
																						TimeDisplay.DefaultTimeDisplayZone) : form.dtpTo.Value);
					else
						it		= series.GetSmallerOrEqualIterator(series.LastTime);
				
					// Starts from the culture's short date pattern and adjusts the year width.
					// With four-digit years, "M/d/yy" becomes "M/d/yyyy", and a pattern that
					// already has "yyyy" is left alone so it does not become six y's. Without,
					// "M/d/yyyy" becomes "M/d/yy".
					string fmt	  = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
					if (myProps.DefCopyDataYYYY)
					{
						// use long years
						if (fmt.IndexOf("yyyy") < 0)
							fmt		= fmt.Replace("yy", "yyyy");
					}
					else
					{
						// use short years
						fmt				= fmt.Replace("yyyy", "yy");
					}

					ArrayList rowlist = new ArrayList();
					StringBuilder sb  = new StringBuilder();
					string s		  = "";
					int i,j,k;
					long q;
					DateTime dt;

					// The count-limited ranges, and "all" with a cap of 1,000,000 rows, stop after
					// maxRows rows or at the series head. The date range is handled by the other branch.
					if (form.RangeOption == SHistoricDataProps.RangeOption.LastRecords || 
						form.RangeOption == SHistoricDataProps.RangeOption.RecordsTo || 
						form.RangeOption == SHistoricDataProps.RangeOption.AllRecords)
					{
						// number of rows

						i					= 0;
						// The row cap. The all-records case borrows a limit of 1,000,000.
						int maxRows;
						if (form.RangeOption == SHistoricDataProps.RangeOption.LastRecords)
							maxRows		= (int)form.udLastRecords.Value;
						else if (form.RangeOption == SHistoricDataProps.RangeOption.RecordsTo)
							maxRows		= (int)form.udRecordsUntil.Value;
						else 
							maxRows		= 1000000;

						// Only visible columns are copied, in display order.
						TimeSeriesField[] fields	= myTimeSeriesDisplayControl.VisibleFields;
						// Stops at the cap or when the iterator reaches the head, whichever comes
						// first, so a short series gives fewer rows than asked.
						for (; i < maxRows && !it.IsAtHead(); i++)
						{
							sb.Length	= 0;
							for (j = 0; j < fields.Length; j++)
							{
								// An undefined value becomes a single space, which keeps the
								// column in place. The decimal option matters only when the format
								// is not already decimal; then the raw double is written instead
								// of the formatted price.
								if (fields[j].FieldType == typeof(double))
								{
									double d	= it.ReadDoubleField(fields[j]);
									if (Value.IsDefined(d))
									{
										if (myProps.DefCopyDataDecimal && !format.FormatDef.IsDecimal)
											s		= d.ToString();
										else
											s		= format.FormatDef.Format(new Price(d));
									}
									else
										s = " ";
								}
								else if (fields[j].FieldType == typeof(int))
								{
									int t		= it.ReadIntField(fields[j]);
									if (Value.IsDefined(t))
										s		= t.ToString();
									else
										s		= " ";
								}
								else if (fields[j].FieldType == typeof(Int64))
								{
									q		= it.ReadLongField(fields[j]);
									if (Value.IsDefined(q))
										s		= q.ToString();
									else
										s		= " ";
								}
								else if (fields[j].FieldType == typeof(String))
								{
									s		= (string)it.ReadField(fields[j]);
								}
								else if (fields[j].FieldType == typeof(DateTime))
								{
									// Date and time columns show the row's time rather than a
									// stored value. With ShowTime the UTC time is moved to the
									// display zone before the date is formatted, and the TIME
									// column is formatted through TimeDisplay with the same
									// offset.
									dt		= it.Time;
									if (fields[j].Name == "DATE")
									{
										if (ShowTime)
										{
											DateTime dtt	= Time.FromUTC(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone);
											s				= dtt.ToString(fmt);
										}
										else
											s		= dt.ToString(fmt);
									}
									else if (fields[j].Name == "TIME")
									{
										s		= TimeDisplay.Format(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone, false, 
										TimeDisplay.DefaultShowAMPM, 
										ag.AggregationType != AggregationType.Intraday);
									}
								}
								else
								{
									s		= "Unknown type";
								}
								sb.Append(s);
								if (j != myTimeSeriesDisplayControl.Fields.Length-1)
									sb.Append(sep);
							}

							rowlist.Add(sb.ToString());

							// Steps to the next older row.
							it.Decrement();// move back one row
						}
					}
					else
					{
						string field		= "";
						TimeSeriesField[] fields	= myTimeSeriesDisplayControl.VisibleFields;
						// The lower bound of the range, in UTC when times matter.
						DateTime tm = ShowTime? 
							Time.ToUTC(form.dtpFrom.Value, tzo.GetOffsetFromUTC(form.dtpFrom.Value), 
							TimeDisplay.DefaultTimeDisplayZone)
							: form.dtpFrom.Value;
						// Includes every row from the end back to the From time. For example, From
						// 1 March with the iterator at 10 March gives ten daily rows, stopping
						// before 28 February.
						while (it.Time >= tm	 && !it.IsAtHead())
						{
							sb.Length	= 0;
							for (j = 0; j < fields.Length; j++)
							{
								if (fields[j].FieldType == typeof(double))
								{
									double d	= it.ReadDoubleField(fields[j]);
									if (Value.IsDefined(d))
									{
										if (myProps.DefCopyDataDecimal && !format.FormatDef.IsDecimal)
											field		= d.ToString();
										else
											field		= format.FormatDef.Format(new Price(d));
									}
									else
										field = " ";
								}
								else if (fields[j].FieldType == typeof(int))
								{
									int t		= it.ReadIntField(fields[j]);
									if (Value.IsDefined(t))
										field		= t.ToString();
									else
										field		= " ";
								}
								else if (fields[j].FieldType == typeof(Int64))
								{
									q		= it.ReadLongField(fields[j]);
									if (Value.IsDefined(q))
										field		= q.ToString();
									else
										field		= " ";
								}
								else if (fields[j].FieldType == typeof(String))
								{
									field		= (string)it.ReadField(fields[j]);
								}
								else if (fields[j].FieldType == typeof(DateTime))
								{
									dt		= it.Time;
									if (fields[j].Name == "DATE")
									{
										if (ShowTime)
										{
											field = Time.FromUTC(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone).ToString(fmt);
										}
										else
											field		= dt.ToString(fmt);
									}
									else if (fields[j].Name == "TIME")
									{
										field		= TimeDisplay.Format(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone, false, 
										TimeDisplay.DefaultShowAMPM, 
										ag.AggregationType != AggregationType.Intraday);
									}
								}
								else
								{
									field		= "Unknown type";
								}
								sb.Append(field);
								if (j != myTimeSeriesDisplayControl.Fields.Length-1)
									sb.Append(sep);
							}

							rowlist.Add(sb.ToString());

							it.Decrement();// move back one row
						}
					}

					// Rows were collected newest first. Last-record-first keeps that order;
					// otherwise they are reversed, so rows collected as [10, 9, 8] are written 8,
					// 9, 10.
					StringBuilder output = new StringBuilder();
					if (myProps.DefCopyDataLRF)
					{
						for (k = 0; k <= rowlist.Count-1; k++)
							output.Append((string)rowlist[k] + "\r\n");
					}
					else
					{
						for (k = rowlist.Count-1; k >= 0; k--)
							output.Append((string)rowlist[k] + "\r\n");
					}

					try
					{
						ClipboardWrapper.SetDataObject(output.ToString());
					}
					catch (ClipboardException)
					{
						DataExchangeExceptionDialog.Execute(this);
					}
				}

				// Runs whether or not the download completed, balancing the three Get calls above.
				dlg.Dispose();

				series.DecrementRefCount();
				format.DecrementRefCount();
				tzo.DecrementRefCount();
			}
			form.Dispose();
		}

		/// <summary>
		/// Puts the default export file in the user's export folder. Both folders are created if
		/// missing, so the save dialog opens in a folder that exists.
		/// </summary>
		private static string ExportFilePath(string fileName)
		{
			return Path.Combine(GetUserDefaultExportFolder(), fileName);
		}

		/// <summary>Returns the path of the user's workspace settings folder.</summary>
		/// <remarks>user setting folder can contain sub-directiories 
		/// for a workspace & exports (dats, exe , pdf's).</remarks>
		private static string GetUserDefaultWorkspaceFolder()
		{
			// The workspace folder is under the user's Personal folder, joined with a backslash,
			// and is created on first use.
			DirectoryInfo info = new DirectoryInfo(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
				"\\My DalleZo Workspaces");

			if (!info.Exists)
				info.Create();

			return info.FullName;
		}

		/// <summary>Returns the path of the user's setting's folder for Exports.</summary>
		private static string GetUserDefaultExportFolder()
		{
			// The Export subfolder of the workspace folder, also created on first use.
			DirectoryInfo info = new DirectoryInfo(GetUserDefaultWorkspaceFolder() + "\\Export");

			if (!info.Exists)
				info.Create();

			return info.FullName;
		}

		/// <summary>
		/// Writes rows to a file. The flow follows the copy to clipboard, except that the separator
		/// comes from the chosen file type and last-record-first rows are written as the iterator
		/// walks, so only the oldest-first order needs buffering.
		/// </summary>
		void OnMenuExportData(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.AddExtension		= true;
			dlg.CheckPathExists		= true;
			dlg.Filter				= "Space Delimited (*.prn)|*.prn|Comma delimited (*.csv)|*.csv|Tab Delimited (*.txt)|*.txt";
			dlg.OverwritePrompt		= true;
			dlg.Title				= "Export Data As";
			dlg.ValidateNames		= true;
			
			TimeSeries ts			= mySymbol.GetTimeSeries();
			Aggregation ag			= ts.GetAggregation();
			ErgonomicName en		= mySymbol.GetErgonomicName();
			// Builds the default name from the short name, a dash, the first letter of the
			// aggregation type, and the minutes for Intraday. A 5-minute Intraday "ABC" gives
			// "ABC-I5"; a Daily one gives "ABC-D". The replacements below turn path or separator
			// characters into dashes, so "A/B" becomes "A-B".
			string nm				= en.ShortName.Trim() + "-" + ag.AggregationType.ToString().Substring(0,1) +
								  (ag.AggregationType == AggregationType.Intraday? ag.IntradayMinutes.ToString() : "");
			nm						= nm.Replace('/', '-');
			nm						= nm.Replace('\\', '-');
			nm						= nm.Replace(':', '-');
			nm						= nm.Replace(';', '-');
			nm						= nm.Replace('|', '-');
			bool ShowTime			= (ag.AggregationType == AggregationType.Intraday || ag.AggregationType == AggregationType.Tick);
			en.DecrementRefCount();
			ts.DecrementRefCount();

			dlg.FileName	= ExportFilePath(nm);
			// The save dialog's filter index is 1-based and is remembered in myProps, so the next
			// export opens on the same file type.
			dlg.FilterIndex	= myProps.DefExportDataFilter;

			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				// remember preferences for the next time

				myProps.DefExportDataFilter = dlg.FilterIndex;

				HistoricDataExportData form = new HistoricDataExportData();
				form.ShowTime					= ShowTime;
				form.laFilename.Text			= Path.GetFileName(dlg.FileName);
				form.chkDecimalOutput.Checked	= myProps.DefExportDataDecimal;
				form.chkFourDigitYears.Checked	= myProps.DefExportDataYYYY;
				form.chkLastRecordFirst.Checked = myProps.DefExportDataLRF;
				form.udLastRecords.Value		= myProps.DefExportLastDataRows;
				form.udRecordsUntil.Value		= myProps.DefExportToDataRows;
				form.RangeOption				= myProps.DefExportDataOption;

				if (form.ShowDialog(this) == DialogResult.OK)
				{
					myProps.DefExportDataDecimal= form.chkDecimalOutput.Checked;
					myProps.DefExportDataYYYY	= form.chkFourDigitYears.Checked;
					myProps.DefExportDataLRF	= form.chkLastRecordFirst.Checked;
					myProps.DefExportLastDataRows = (int)form.udLastRecords.Value;
					myProps.DefExportToDataRows	= (int)form.udRecordsUntil.Value;
					myProps.DefExportDataOption	= form.RangeOption;

					// update the default values in the template if these are different.
					if (!myProps.IsEqual(HistoricDataTemplate.Instance.FormProperties))
					{
						HistoricDataTemplate.Instance.FormProperties = myProps.Clone();
						ApplyPropertiesToAll();
					}

					StreamWriter sw;
					try
					{
						// If the file cannot be opened, the user sees a message and no rows are
						// read.
						sw = new StreamWriter(dlg.FileName);
					}
					catch
					{
						MessageBox.Show(this, "Unable to open destination file");
						return;
					}
					
					string sep;
					// Maps the filter index to a separator: 1 (.prn) is a space, 2 (.csv) is a
					// comma and a space, 3 (.txt) is a tab. Any other index falls back to a space.
					switch(dlg.FilterIndex)
					{
						case 1:
							sep		= " ";
							break;
						case 2:
							sep		= ", ";
							break;
						case 3:
							sep		= "\t";
							break;
						default:
							sep		= " ";
							break;
					}
					
					TimeSeries series	  = mySymbol.GetTimeSeries();
					LiveFormatDef format  = mySymbol.GetFormatDef();
					TimeZoneOffset tzo    = mySymbol.GetTimeZoneOffset();
					CompositeStatus cstat = new CompositeStatus();
					cstat.Add(series, format, tzo);
					TimeSeriesDownloadProgress progress = null;

					// Same download choices as the copy path, keyed by the export settings.
					if (myProps.DefExportDataOption == SHistoricDataProps.RangeOption.LastRecords)
						progress	= new TimeSeriesDownloadProgress("Data Table", series, (int)form.udLastRecords.Value, cstat);
					else if (myProps.DefExportDataOption == SHistoricDataProps.RangeOption.RecordsTo)
						progress	= new TimeSeriesDownloadProgress("Data Table", series, 
																 ShowTime ? Time.ToUTC(form.dtpUpTo.Value, tzo.GetOffsetFromUTC(form.dtpUpTo.Value), TimeDisplay.DefaultTimeDisplayZone) : form.dtpUpTo.Value,
																 (int)form.udRecordsUntil.Value, cstat);
					else if (myProps.DefExportDataOption == SHistoricDataProps.RangeOption.DateTimeRange)
						progress	= new TimeSeriesDownloadProgress("Data Table", series,
																 ShowTime? Time.ToUTC(form.dtpTo.Value, tzo.GetOffsetFromUTC(form.dtpTo.Value), TimeDisplay.DefaultTimeDisplayZone) : form.dtpTo.Value,
																 ShowTime ? Time.ToUTC(form.dtpFrom.Value, tzo.GetOffsetFromUTC(form.dtpFrom.Value), TimeDisplay.DefaultTimeDisplayZone) : form.dtpFrom.Value,
																 cstat);
					else
						progress	= new TimeSeriesDownloadProgress("Data Table", series, DateTime.Now + new TimeSpan(1,0,0,0), cstat);

					if (progress.ShowDialog(this) == DialogResult.OK)
					{
						TimeSeriesIterator it;

						// Starts at the newest row at or before the range end, as the copy path
						// does.
						if (myProps.DefExportDataOption == SHistoricDataProps.RangeOption.LastRecords)
							it		= series.GetSmallerOrEqualIterator(series.LastTime);
						else if (myProps.DefExportDataOption == SHistoricDataProps.RangeOption.RecordsTo)
							it		= series.GetSmallerOrEqualIterator(ShowTime ? Time.ToUTC(form.dtpUpTo.Value, tzo.GetOffsetFromUTC(form.dtpUpTo.Value), 
																							TimeDisplay.DefaultTimeDisplayZone) : form.dtpUpTo.Value);
						else if (myProps.DefExportDataOption == SHistoricDataProps.RangeOption.DateTimeRange)
							it		= series.GetSmallerOrEqualIterator(ShowTime ? Time.ToUTC(form.dtpTo.Value, tzo.GetOffsetFromUTC(form.dtpTo.Value),
																							TimeDisplay.DefaultTimeDisplayZone) : form.dtpTo.Value);
						else
							it		= series.GetSmallerOrEqualIterator(series.LastTime);
					
						// Adjusts the year width in the culture's short date pattern, as the copy
						// path does.
						string fmt	  = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
						if (myProps.DefExportDataYYYY)
						{
							// use long years
							if (fmt.IndexOf("yyyy") < 0)
								fmt		= fmt.Replace("yy", "yyyy");
						}
						else
							// use short years
							fmt		= fmt.Replace("yyyy", "yy");

						// We need to keep track of the last records option
						// until we're done for the last record first option

						ArrayList rowlist = new ArrayList();
						StringBuilder sb  = new StringBuilder();
						string s		  = "";
						int i,j,k;
						long q;
						DateTime dt;

						// As in copy, "all" goes through the count branch here, with a cap of
						// 1,000,000 rows.
						if (form.RangeOption == SHistoricDataProps.RangeOption.LastRecords || 
							form.RangeOption == SHistoricDataProps.RangeOption.RecordsTo || 
							form.RangeOption == SHistoricDataProps.RangeOption.AllRecords)
						{
							// number of rows

							i					= 0;
							int maxRows;
							if (form.RangeOption == SHistoricDataProps.RangeOption.LastRecords)
								maxRows		= (int)form.udLastRecords.Value;
							else if (form.RangeOption == SHistoricDataProps.RangeOption.RecordsTo)
								maxRows		= (int)form.udRecordsUntil.Value;
							else 
								maxRows		= 1000000;

							TimeSeriesField[] fields	= myTimeSeriesDisplayControl.VisibleFields;
							for (; i < maxRows && !it.IsAtHead(); i++)
							{
								sb.Length	= 0;
								for (j = 0; j < fields.Length; j++)
								{
									if (fields[j].FieldType == typeof(double))
									{
										double d	= it.ReadDoubleField(fields[j]);
										if (Value.IsDefined(d))
										{
											if (myProps.DefExportDataDecimal && !format.FormatDef.IsDecimal)
												s		= d.ToString();
											else
												s		= format.FormatDef.Format(new Price(d));
										}
										else
											s = " ";
									}
									else if (fields[j].FieldType == typeof(int))
									{
										int t		= it.ReadIntField(fields[j]);
										if (Value.IsDefined(t))
											s		= t.ToString();
										else
											s		= " ";
									}
									else if (fields[j].FieldType == typeof(Int64))
									{
										q		= it.ReadLongField(fields[j]);
										if (Value.IsDefined(q))
											s		= q.ToString();
										else
											s		= " ";
									}
									else if (fields[j].FieldType == typeof(String))
									{
										s		= (string)it.ReadField(fields[j]);
									}
									else if (fields[j].FieldType == typeof(DateTime))
									{
										dt		= it.Time;
										if (fields[j].Name == "DATE")
										{
											if (ShowTime)
											{
												DateTime dtt	= Time.FromUTC(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone);
												s				= dtt.ToString(fmt);
											}
											else
												s		= dt.ToString(fmt);
										}
										else if (fields[j].Name == "TIME")
										{

											s		= TimeDisplay.Format(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone, false, 
											TimeDisplay.DefaultShowAMPM, 
											ag.AggregationType != AggregationType.Intraday);
										}
									}
									else
									{
										s		= "Unknown type";
									}
									sb.Append(s);
									if (j != myTimeSeriesDisplayControl.Fields.Length-1)
										sb.Append(sep);
								}

								// With last-record-first, each line goes to the file as soon as it
								// is built. Otherwise lines are buffered and written in reverse,
								// oldest first.
								if (myProps.DefExportDataLRF)
								{
									sw.WriteLine(sb.ToString());
								}
								else
								{
									rowlist.Add(sb.ToString());
								}

								it.Decrement();// move back one row
							}

							if (!myProps.DefExportDataLRF)
							{
								for (k = rowlist.Count-1; k >= 0; k--)
								{
									sw.WriteLine((string)rowlist[k]);
								}
							}
						}
						else
						{
							string field		= "";
							TimeSeriesField[] fields	= myTimeSeriesDisplayControl.VisibleFields;
							DateTime tm = ShowTime? 
								Time.ToUTC(form.dtpFrom.Value, tzo.GetOffsetFromUTC(form.dtpFrom.Value), 
								TimeDisplay.DefaultTimeDisplayZone)
								: form.dtpFrom.Value;
							// The date-range loop, bounded below by the From time and by the head
							// of the series.
							while (it.Time >= tm	 && !it.IsAtHead())
							{
								sb.Length	= 0;
								for (j = 0; j < fields.Length; j++)
								{
									if (fields[j].FieldType == typeof(double))
									{
										double d	= it.ReadDoubleField(fields[j]);
										if (Value.IsDefined(d))
										{
											if (myProps.DefExportDataDecimal && !format.FormatDef.IsDecimal)
												field		= d.ToString();
											else
												field		= format.FormatDef.Format(new Price(d));
										}
										else
											field = " ";
									}
									else if (fields[j].FieldType == typeof(int))
									{
										int t		= it.ReadIntField(fields[j]);
										if (Value.IsDefined(t))
											field		= t.ToString();
										else
											field		= " ";
									}
									else if (fields[j].FieldType == typeof(Int64))
									{
										q		= it.ReadLongField(fields[j]);
										if (Value.IsDefined(q))
											field		= q.ToString();
										else
											field		= " ";
									}
									else if (fields[j].FieldType == typeof(String))
									{
										field		= (string)it.ReadField(fields[j]);
									}
									else if (fields[j].FieldType == typeof(DateTime))
									{
										dt		= it.Time;
										if (fields[j].Name == "DATE")
										{
											if (ShowTime)
											{
												field = Time.FromUTC(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone).ToString(fmt);
											}
											else
												field		= dt.ToString(fmt);
										}
										else if (fields[j].Name == "TIME")
										{

											field		= TimeDisplay.Format(dt, tzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone, false, 
											TimeDisplay.DefaultShowAMPM, 
											ag.AggregationType != AggregationType.Intraday);
										}
									}
									else
									{
										field		= "Unknown type";
									}
									sb.Append(field);
									if (j != myTimeSeriesDisplayControl.Fields.Length-1)
										sb.Append(sep);
								}

								if (myProps.DefExportDataLRF)
								{
									sw.WriteLine(sb.ToString());
								}
								else
								{
									rowlist.Add(sb.ToString());
								}

								it.Decrement();// move back one row
							}

							if (!myProps.DefExportDataLRF)
							{
								for (k = rowlist.Count-1; k >= 0; k--)
								{
									sw.WriteLine((string)rowlist[k]);
								}
							}
						}
					}

					// Closes the file and releases the three references, whether or not the
					// download completed.
					progress.Dispose();
					sw.Close();
					series.DecrementRefCount();
					format.DecrementRefCount();
					tzo.DecrementRefCount();
				}
				form.Dispose();
			}
			dlg.Dispose();
		}

		/// <summary>
		/// Edits the display settings. The dialog's Apply button pushes settings to every form at
		/// once, outside the undo buffer. On OK, any change from the starting settings becomes one
		/// undoable action. On cancel, a change already applied shows up as a difference in
		/// myProps, because ApplyPropertiesToAll refreshed it, and is recorded so it can be undone.
		/// </summary>
		void OnMenuProperties(object sender, EventArgs e)
		{
			using (HistoricDataProperties form = new HistoricDataProperties())
			{
				SHistoricDataProps orig		= myProps.Clone();
				form.setData(myProps);
				form.btnApply.Click			+= new EventHandler(OnApplyProperties);

				if(form.ShowDialog(this) == DialogResult.OK)
				{
					if (!orig.IsEqual(form.getData()))
					{
						// got to do this here, not onapply, since allows undo
						UndoBuffer.Get.Execute(new ChangeDisplaySettingsAction(orig, form.getData().Clone()));
					}
				}
				else
				{
					if (!orig.IsEqual(myProps))
					{
						UndoBuffer.Get.Execute(new ChangeDisplaySettingsAction(orig, this.myProps.Clone()));
					}
				}
			}
		}

		#region IPrintableHeader implementation
		/// <summary>
		/// Puts the caption left of middle and "Page N" right of middle; other positions are empty.
		/// Each right-of-middle call increments the page counter, so it must be asked once per
		/// page: the first call gives "Page 1" and leaves 2.
		/// </summary>
		public string PrintHeaderText(PrintHeaderTextPosition p)
		{
			if (p == PrintHeaderTextPosition.LeftOfMiddle)
			{
				return this.Caption;
			}
			else if (p == PrintHeaderTextPosition.RightOfMiddle)
			{
				return "Page "+myPrintPageNo++;
			}
			else
				return "";
		
		}
		#endregion

		#region IPrintable implementation
		public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
		{
			// Always true, even for an empty form. CreateSnapshot then leaves the print series
			// null, and the later print calls cancel.
			return true;
		}


		/// <summary>
		/// Takes references to the series, format and offset, and converts the table's shown time
		/// to UTC as the starting bar. Unless printing all, a progress dialog first downloads
		/// NumBars ending there. A cancelled download releases everything and nulls the series,
		/// which makes BeginPrint, PrintPage and EndPrint cancel.
		/// </summary>
		public void CreateSnapshot(WSPrintFlags wsPrintFlags)
		{
			if (mySymbol == null)
				return;

			bool isPrintAll	= wsPrintFlags.IsPrintAll;

			// Historic data form doesn't waste resources keeping a print buffer
			// around, except during a print session.
			myPrintSeries				 = mySymbol.GetTimeSeries();
			myPrintFormDef				 = mySymbol.GetFormatDef();
			myPrintTzo					 = mySymbol.GetTimeZoneOffset();
			CompositeStatus status		 = new CompositeStatus();
			status.Add(myPrintSeries, myPrintFormDef, myPrintTzo);
			myPrintBarTime				 = Time.ToUTC(myTimeSeriesDisplayControl.Time, myPrintTzo.GetOffsetFromUTC(myTimeSeriesDisplayControl.Time), 
													  TimeDisplay.DefaultTimeDisplayZone);


			if (!isPrintAll)
			{
				// if the print all option is NOT set, then we print only the given
				// number of bars.
				TimeSeriesDownloadProgress dlg		 = new TimeSeriesDownloadProgress("Data Table", myPrintSeries, myPrintBarTime, myPrintOptions.NumBars, status);
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					myPrintRowsToGo					 = myPrintOptions.NumBars;
					myPrintDocument.DefaultPageSettings.Color		 = myPrintOptions.Color;
				}
				else
				{
					myPrintTzo.DecrementRefCount();
					myPrintTzo							= null;
					myPrintFormDef.DecrementRefCount();
					myPrintFormDef						= null;
					myPrintSeries.DecrementRefCount();
					myPrintSeries						= null;
					myPrintIterator						= null;
				}
				dlg.Dispose();
			}

		}


		/// <summary>
		/// Releases what CreateSnapshot took. Nothing is held when the form is empty or the
		/// download was cancelled.
		/// </summary>
		public void DropSnapshot()
		{
			if (mySymbol == null)
				return;

			if (myPrintSeries == null)	// print was bypassed
				return;

			myPrintTzo.DecrementRefCount();
			myPrintTzo							= null;
			myPrintFormDef.DecrementRefCount();
			myPrintFormDef						= null;
			myPrintSeries.DecrementRefCount();
			myPrintSeries						= null;
			myPrintIterator						= null;
			myPrintDocument						= null;
		}


		/// <summary>
		/// Positions the iterator at the newest row at or before the snapshot bar, resets the row
		/// budget to NumBars, and resets the page counter to 1.
		/// </summary>
		public void BeginPrint(WSPrintEventArgs e)
		{
			// Save the document and printer settings.
			// setup the page position.
			if (myPrintSeries == null)
			{
				e.Cancel	= true;
				return;
			}


			myPrintIterator			= myPrintSeries.GetSmallerOrEqualIterator(myPrintBarTime);
			myPrintRowsToGo			= myPrintOptions.NumBars;
			myPrintPageNo			= 1;
		}

		/// <summary>
		/// Draws one page: a header row, then data rows walking back from the iterator until the
		/// page fills, the row budget ends or the series head is reached, then grid lines over the
		/// drawn area. Column widths are the visible on-screen widths scaled to the print width,
		/// and the iterator and budget carry over to the next page.
		/// </summary>
		public void PrintPage(WSPrintPageEventArgs e)
		{
			if (myPrintSeries == null)	// wasn't set due to print bypass
			{
				e.Cancel	= true;
				return;
			}

			TimeSeriesField[] fields		= myTimeSeriesDisplayControl.VisibleFields;
			bool hor				= myTimeSeriesDisplayControl.HGridLines;
			bool ver				= myTimeSeriesDisplayControl.VGridLines;

			Graphics g				= e.Graphics;
			Rectangle rect			= e.MarginBounds;
			Graphics scrg;
			double strszreal, strszscr;

			// make sure that the label column doesn't fill the whole margin -- it can cover up the lines.
			if (!myPrintOptions.FitWidth)
			{
				scrg					= CreateGraphics();
				strszreal				= g.MeasureString("H", myTimeSeriesDisplayControl.Font).Width;		// number of pixels for a line in a printer
				strszscr				= scrg.MeasureString("H", this.myTimeSeriesDisplayControl.Font).Width;
				if (rect.Width > this.Width/strszscr*strszreal)
				{
					rect.Width			= (int)(this.Width/strszscr*strszreal);
				}
				scrg.Dispose();
			}

			// Row height is the height of "H" in the control's font plus 4.
			int dy					= (int)g.MeasureString("H", this.myTimeSeriesDisplayControl.Font).Height+4;


			int[] hdrsX				= new int[fields.Length];
			// hdrs Y is just rect.top
			int[] hdrsW				= new int[fields.Length];
			HeaderItem[] hdrsal		= myTimeSeriesDisplayControl.Header.LeafColumns;
			StringAlignment[] sal	= new StringAlignment[fields.Length];
			int[] saw				= new int[fields.Length];
			int hdrs2				= 0;
			// Walks the header's leaf columns, keeping only the visible ones. The hdrs2 counter
			// packs their alignment and width in visible order, so the number of visible leaf
			// columns must not exceed VisibleFields.
			for(int i = 0; i < hdrsal.Length; i++)
			{
				if (hdrsal[i].Visible)
				{
					// convert the enums.
					switch(hdrsal[i].Alignment)
					{
						case EHorAlign.Left:
							sal[hdrs2]		= StringAlignment.Near;
							break;
						case EHorAlign.Center:
							sal[hdrs2]		= StringAlignment.Center;
							break;
						case EHorAlign.Right:
							sal[hdrs2]		= StringAlignment.Far;
							break;
						default:
							sal[hdrs2]		= StringAlignment.Near;
							break;
					}

					saw[hdrs2++]	= hdrsal[i].Width;
				}
			}

			// total width
			double availw			= 0;
			for(int i = 0; i < fields.Length; i++)
				availw				+= saw[i];

			// ratio available space to print with the available screen space.
			double qq				= rect.Width/availw;
			
			// calc positions (shift first thing by rect's shift)
			int ptsx				= rect.Left;
			for(int i = 0; i < hdrsX.Length; i++)
			{
				hdrsX[i]			= ptsx;
				hdrsW[i]			= (int)(saw[i]*qq);
				ptsx				+= hdrsW[i];
			}

			StringFormat strfy		= new StringFormat();
			strfy.Trimming			= StringTrimming.EllipsisCharacter;

			// Draw gray headers if in color.
			// Do this over the whole region.
			if (myPrintOptions.Color)
			{
				g.FillRectangle(SystemBrushes.Control, rect.Left, rect.Top+dy, rect.Width, dy);
			}

			for(int i = 0; i < hdrsX.Length; i++)
			{
				strfy.Alignment		= sal[i];
				// Header text is inset 2 units on each side of its cell so it clears the grid
				// lines.
				RectangleF rc		= new RectangleF(hdrsX[i]+2, rect.Top+2, hdrsW[i]-4, dy-4);
				g.DrawString(myTimeSeriesDisplayControl.ColumnNames[i], this.myTimeSeriesDisplayControl.Font, 
					Brushes.Black, rc, strfy);
			}

			// Data begins one row below the header. A row is drawn only while a full row height
			// still fits above the bottom margin.
			int y					= rect.Top+dy;
			bool done				= myPrintIterator.IsAtHead();
			while (!done && y < rect.Bottom-dy)
			{
				// fill the data.
				if (myPrintIterator.IsAtHead())
				{
					done = true;
					break;
				}

				if (done)
					break;

				DateTime dt			= myPrintIterator.Time;
				for(int i = 0; i < hdrsX.Length; i++)
				{
					strfy.Alignment		= sal[i];
					RectangleF rc		= new RectangleF(hdrsX[i]+2, y+2, hdrsW[i]-4, dy-4);
					if (fields[i].FieldType == typeof(double))
					{
						double x		= myPrintIterator.ReadDoubleField(fields[i]);
						if (Value.IsDefined(x))
						{
							// The value is clipped to its cell, so a long price cannot spill into
							// the next column.
							string v		= myPrintFormDef.FormatDef.Format(new Price(x));

							// right align flush right like the display
							g.SetClip(rc);
							g.DrawString(v, this.myTimeSeriesDisplayControl.Font, Brushes.Black, rc.Right-2, rc.Top, strfy);
							g.ResetClip();
						}
					}
					else if (fields[i].FieldType == typeof(int))
					{
						int x			= myPrintIterator.ReadIntField(fields[i]);
						if (Value.IsDefined(x))
						{
							string v		= x.ToString();
							g.DrawString(v, this.myTimeSeriesDisplayControl.Font, Brushes.Black, rc, strfy);
						}
					}
					else if (fields[i].FieldType == typeof(Int64))
					{
						long x			= myPrintIterator.ReadLongField(fields[i]);
						if (Value.IsDefined(x))
						{
							string v		= x.ToString();
							g.DrawString(v, this.myTimeSeriesDisplayControl.Font, Brushes.Black, rc, strfy);
						}
					}
					else if (fields[i].FieldType == typeof(String))
					{
						string x		= (string)myPrintIterator.ReadField(fields[i]);
						g.DrawString(x, this.myTimeSeriesDisplayControl.Font, Brushes.Black, rc, strfy);
					}
					else if (fields[i].FieldType == typeof(DateTime))
					{
						string outp;
						if (fields[i].Name == "DATE")
						{
							// A DATE column on an aggregation with time converts the UTC bar time
							// to the display zone before printing the short date. Other
							// aggregations print the stored date. Other DateTime fields print
							// their own value in the long time pattern.
							Aggregation ag	= myPrintSeries.GetAggregation();
							if (ag.HasTime)
							{
								DateTime dtt	= Time.FromUTC(dt, myPrintTzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone);
								outp			= dtt.ToString("d");
							}
							else
								outp		= dt.ToString("d");
						}
						else if (fields[i].Name == "TIME")
						{
							outp		= TimeDisplay.Format(dt, myPrintTzo.GetOffsetFromUTC(dt), TimeDisplay.DefaultTimeDisplayZone, false, 
							TimeDisplay.DefaultShowAMPM, 
							myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation.AggregationType != AggregationType.Intraday);
						}
						else
						{
							outp		= ((DateTime)myPrintIterator.ReadField(fields[i])).ToString("T");
						}

						// it's a date of some sort.  just print
						SizeF sf = g.MeasureString(outp, this.myTimeSeriesDisplayControl.Font);
						// Text that fits is drawn normally. Longer text is drawn so its right end
						// meets the cell's right edge, which clips the start and keeps the end
						// visible.
						if (sf.Width < rc.Width - 4)
						{
							g.DrawString(outp, this.myTimeSeriesDisplayControl.Font, Brushes.Black, rc, strfy);
						}
						else
						{
							// print it right aligned to clip to the left.
							g.SetClip(rc);
							g.DrawString(outp, this.myTimeSeriesDisplayControl.Font, Brushes.Black, rc.Right-g.MeasureString(outp, this.myTimeSeriesDisplayControl.Font).Width, rc.Top, strfy);
							g.ResetClip();
						}
					}
					else
					{
						strfy.Alignment		= StringAlignment.Near;
						g.DrawString("Unknown type", this.myTimeSeriesDisplayControl.Font, Brushes.Black, rc, strfy);
					}
				}

				myPrintIterator.Decrement();
				y					+= dy;

				// Counts down the session's row budget. With 100 bars and 45 rows per page, pages
				// one and two print 45 each, page three prints 10, and the budget reaches zero.
				if (--myPrintRowsToGo == 0)
					break;
			}

			if (hor)
			{
				// Horizontal lines run from the top of the header every row height, down to the
				// last row drawn.
				for(int i = rect.Top; i <= y; i += dy)
				{
					g.DrawLine(Pens.Black, rect.Left, i, rect.Right, i);
				}
			}

			if (ver)
			{
				// Vertical lines sit one unit left of each column start, plus one at the right
				// edge.
				for(int i = 0; i < hdrsX.Length; i++)
				{
					g.DrawLine(Pens.Black, hdrsX[i]-1, rect.Top, hdrsX[i]-1, y);
				}

				g.DrawLine(Pens.Black, rect.Right, rect.Top, rect.Right, y);
			}

			// Another page follows only while budget remains and the iterator has not reached the
			// head.
			e.HasMorePages	=  (myPrintRowsToGo > 0 && done == false);
		}

		public void EndPrint(WSPrintEventArgs e)
		{
			if (myPrintSeries == null)	// wasn't set due to print bypass
				e.Cancel	= true;
		}


	
		/// <summary>
		/// Keeps the print document for CreateSnapshot's color setting and edits the print options
		/// through the dialog's ExtraData. The options are taken back only on OK.
		/// </summary>
		public DialogResult ShowCustomPrintDialog(PrintDocument pdoc)
		{
			if (pdoc == null)
				return DialogResult.Cancel;
			myPrintDocument		= pdoc;

			HistoricDataPrintDialog pst		= new HistoricDataPrintDialog();
			pst.Document		= myPrintDocument;
			pst.ExtraData		= myPrintOptions;
			DialogResult dr		= pst.ShowDialog(this);
			if (dr == DialogResult.OK)
				myPrintOptions	= (TSPrintOptions)pst.ExtraData;
			pst.Dispose();
			return dr;
		}

		public DialogResult ShowCustomPrintOptionsDialog(PrintDocument pdoc)
		{
			if (pdoc == null)
				return DialogResult.Cancel;
			// An empty form skips the options dialog and reports OK. Printing then goes ahead, and
			// the later print calls cancel on the null series.
			if (mySymbol == null)
				return DialogResult.OK;

			myPrintDocument		= pdoc;

			HistoricDataPrintOptionsDialog picf		= new HistoricDataPrintOptionsDialog();
			picf.ExtraData		= myPrintOptions;
			DialogResult dr;
			dr					= picf.ShowDialog(this);
			if (dr == DialogResult.OK)
				myPrintOptions	= (TSPrintOptions)picf.ExtraData;
			picf.Dispose();
			return dr;
		}
		#endregion



		/// <summary>
		/// Handles the properties dialog's Apply button. It makes the dialog's data the template at
		/// once and restyles every form. Undo for this comes from OnMenuProperties when the dialog
		/// closes.
		/// </summary>
		private void OnApplyProperties(object sender, EventArgs e)
		{
			Button btn						= (Button)sender;
			if (btn == null)
				return;
			HistoricDataProperties tmpform	= (HistoricDataProperties)btn.Parent;
			if (tmpform == null)
				return;
			HistoricDataTemplate.Instance.FormProperties		= tmpform.getData();
			ApplyPropertiesToAll();
		}


		/// <summary>
		/// Each open form re-clones the template, so all tables show the same settings afterwards.
		/// </summary>
		private static void ApplyPropertiesToAll()
		{
			for(int i = 0; i < AllForms.Count; i++)
				((HistoricDataForm)AllForms[i]).ApplyProperties();
		}


		/// <summary>
		/// Clones the template into myProps, so later per-form edits to copy and export defaults do
		/// not touch the template, then copies font, grid and colors to the control. Before the
		/// control exists, nothing happens.
		/// </summary>
		public void ApplyProperties()
		{
			if (myTimeSeriesDisplayControl == null)
				return;
			myProps						= HistoricDataTemplate.Instance.FormProperties.Clone();

			// make updates.
			myTimeSeriesDisplayControl.Font				= this.myProps.TextFont;
			myTimeSeriesDisplayControl.HGridLines		= myProps.HGridLines;
			myTimeSeriesDisplayControl.VGridLines		= myProps.VGridLines;
			myTimeSeriesDisplayControl.GridColor		= myProps.GridLinesColor;
			myTimeSeriesDisplayControl.TextColor		= myProps.CellTextColor;
			myTimeSeriesDisplayControl.BackgroundColor	= myProps.CellBackground;
		}


		protected override void OnGotFocus(EventArgs e)
		{
			// Forwards focus to the table, which handles the keys.
			if (myTimeSeriesDisplayControl != null)
				myTimeSeriesDisplayControl.Focus();
		}


		#region IToolbarItemProxySource implementation

		/// <summary>
		/// This is passed to the toolbar template to tell it what toolbar items
		/// to create.
		/// 
		/// The toolbar proxies are cached in myProxies.
		/// </summary>
		/// <returns></returns>
		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			// Returns the array BuildToolbarEx cached; it is null before that method runs.
			return myProxies;
		}
		#endregion





		#region Drag'n'Drop stuff
		/// <summary>
		/// Handler for the drag enter event.
		/// 
		/// This is called when the mouse moves over one of my controls
		/// when the drag'n'drop begins.
		/// </summary>
		void DragEnterHandler(object sender, DragEventArgs e)
		{
			// Accepts simple or compound symbol data as a copy and refuses anything else. When the
			// table is the sender, it also hands the dragged chart expressions to the control.
			if (e.Data.GetDataPresent(DEFormats.DESymbolFormat))
			{
				e.Effect				= DragDropEffects.Copy;
				if (sender == myTimeSeriesDisplayControl)
				{
					myTimeSeriesDisplayControl.DNDSymbols		= ((DESymbols)e.Data.GetData(DEFormats.DESymbolFormat)).GetChartExpressions();
				}
			}
			else if (e.Data.GetDataPresent(DEFormats.DECompoundSymbolFormat))
			{
				e.Effect				= DragDropEffects.Copy;
				if (sender == myTimeSeriesDisplayControl)
				{
					myTimeSeriesDisplayControl.DNDSymbols		= ((DESymbols)e.Data.GetData(DEFormats.DECompoundSymbolFormat)).GetChartExpressions();
				}
			}
			else
			{
				e.Effect				= DragDropEffects.None;
			}
		}

		private void DragOverHandler(object sender, DragEventArgs e)
		{
			//do nothing.
		}

		private void DragLeaveHandler(object sender, EventArgs e)
		{
			// do nothing
		}
		

		/// <summary>
		/// Called to execute either a drop or a paste.  Takes a data
		/// structure and isDrop is true if you want to set the drop
		/// information in the data into the dataobject.
		/// 
		/// This can throw a ClipboardException...
		/// </summary>
		/// <param name="dobj"></param>
		/// <param name="isDrop"></param>
		public void executeDropOrPaste(IDataObject dobj, bool isDrop)
		{
			// Prefers simple symbol data, then compound. At least one symbol must be present, and
			// only the first is used. An aggregation that fails to parse becomes Daily. With no
			// aggregation attached, only the symbol changes and the table keeps its aggregation;
			// otherwise symbol and aggregation change together in one undoable step.
			DESymbols symb		= dobj.GetDataPresent(DEFormats.DESymbolFormat)? (DESymbols)dobj.GetData(DEFormats.DESymbolFormat) :
											(DESymbols)dobj.GetData(DEFormats.DECompoundSymbolFormat);
			Param.Check((symb.Count > 0));
			Aggregation agg;
			try
			{
				agg		= Aggregation.Parse(symb[0].Aggregation);
			}
			catch
			{
				agg		= Aggregation.Daily;
			}
			UserAction act;
			if (symb[0].Aggregation == null)
			{
				if (mySymbol != null)
					act = new ChangeSymbolAction(this, mySymbol.ToString(), symb[0].ChartExpression);
				else
					act = new SetSymbolAction(this, symb[0].ChartExpression);
			}
			else
			{
				if (mySymbol != null)
					act = new ChangeSymbolAndAggregationAction(this, mySymbol.ToString(), symb[0].ChartExpression, agg);
				else
					act = new SetSymbolAndAggregationAction(this, symb[0].ChartExpression, agg);
			}

			// An expression that cannot be built is shown in the error dialog, and no drop
			// information is written back.
			bool didit		= true;
			try
			{
				UndoBuffer.Get.Execute(act);
			}
			catch (ExpressionException ex)
			{
				using (SymbolCreationErrorDialog f = new SymbolCreationErrorDialog())
				{
					f.AddExpressionException(ex, symb[0].ChartExpression);
					f.ShowDialog(this);
				}
				didit		= false;
			}

			if (isDrop && didit)
			{
				// After a successful drop, the action name, the dropped expression and a "Historic
				// Data" description are written back into the data object.
				dobj.SetData(DEFormats.DEDropActionNameFormat, act.GetActionName());
				dobj.SetData(DEFormats.DEWhatDroppedFormat, symb[0].ChartExpression);
				dobj.SetData(DEFormats.DEDropDescriptionFormat, "Historic Data");
			}
		}

		/// <summary>
		/// This handler gets called on the drop event...
		/// </summary>
		private void DragDropHandler(object sender, DragEventArgs e)
		{
			executeDropOrPaste(e.Data, true);
		}
		#endregion

		#region ISymbolEditReplacer implementation
		
		/// <summary>
		/// Sets the box text and the remembered last symbol together, so Escape reverts to this
		/// value.
		/// </summary>
		public void SetSymbolText(string symbol)
		{
			this.myLastSymbol					= symbol;
			this.mySymbolEntryTextBox.Text		= symbol;
		}
		/// <summary>
		/// Records the box text as the value Escape goes back to.
		/// </summary>
		public void SaveLastSymbol()
		{
			this.myLastSymbol					= mySymbolEntryTextBox.Text;
		}
		/// <summary>
		/// Restores the box to the last saved value without touching the Symbol.
		/// </summary>
		public void RevertToLastSymbol()
		{
			this.mySymbolEntryTextBox.Text		= this.myLastSymbol;
		}

		public string CurrentSymbol
		{
			get
			{
				// Null for an empty form, which ReplaceSymbol relies on.
				if (mySymbol != null)
					return mySymbol.ToString();
				return null;
			}
			set
			{
				// Replaces the symbol directly, outside the undo buffer. The current aggregation
				// is kept, or an empty form uses BidsAsksAndTrades. The old Symbol is disposed
				// before the new one is built.
				SimpleTimeSeriesProperties props = null;
				if (mySymbol != null)
				{
					props		= new SimpleTimeSeriesProperties(mySymbol.Aggregation);
					mySymbol.Dispose();
				}
				else
				{
					props		= new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades);
				}
				mySymbol = new Symbol(LocalKit, new SymbolName(value), props);
				mySymbol.NameChanged = new VoidFunction(UpdateCaption);
				myTimeSeriesDisplayControl.SetDataSource(mySymbol.ChartDataSource, mySymbol.GetTimeSeries(), mySymbol.GetFormatDef(), mySymbol.GetTimeZoneOffset());
				SetSymbolText(mySymbol.ToString());
				UpdateCaption();
				UpdateToolbarEnablements();
				mySymbolEntryTextBox.SelectAll();
			}
		}

		public int ReplaceSymbol(string oldSymbol, string newSymbol)
		{
			// Matches without regard to case, so "abc" replaces a current "ABC". The return value
			// counts replacements: 1 or 0.
			if (CurrentSymbol != null && oldSymbol.ToUpper() == CurrentSymbol.ToUpper())
			{
				CurrentSymbol = newSymbol;
				return 1;
			}
			return 0;
		}
		#endregion

		#region Symbol linking

		public new ESymbolLinkLevel SymbolLinkLevel
		{
			get
			{
				return base.SymbolLinkLevel;
			}
			set
			{
				base.SymbolLinkLevel = value;
			}
		}

		/// <summary>
		/// A linked symbol arrives from another window and is set or changed through the undo
		/// buffer, like a typed symbol.
		/// </summary>
		public void ReceiveSymbolLink(string linkedSymbol)
		{
			if (mySymbol == null)
			{
				UndoBuffer.Get.Execute(new SetSymbolAction(this, linkedSymbol));
				return;
			}
			UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(), linkedSymbol));
		}
		#endregion

		#region Undo Actions

		/// <summary>
		/// Changes the display settings of all data tables.
		/// </summary>
		[System.Serializable]
		private class	ChangeDisplaySettingsAction : UserAction, UndoAction
		{
			private SHistoricDataProps myNewProps;
			private SHistoricDataProps myOldProps;

			/// <summary>
			/// Both settings are cloned on construction, so later edits to either object cannot
			/// change what redo or undo restores.
			/// </summary>
			public ChangeDisplaySettingsAction(SHistoricDataProps oldprops, SHistoricDataProps newprops)
			{
				myNewProps		= newprops.Clone();
				myOldProps		= oldprops.Clone();
			}

			/// <summary>
			/// The action name shows up as the name of the undo action in the menu.
			/// </summary>
			public string GetActionName()
			{
				return "Data Table Display Settings";
			}

			public UndoAction PerformUserAction()
			{
				// Installs a fresh clone into the template on each redo and undo, then restyles
				// every open form.
				HistoricDataTemplate.Instance.FormProperties = this.myNewProps.Clone();
				HistoricDataForm.ApplyPropertiesToAll();
				return this;
			}
			public UserAction PerformUndoAction()
			{
				HistoricDataTemplate.Instance.FormProperties = this.myOldProps.Clone();
				HistoricDataForm.ApplyPropertiesToAll();
				return this;
			}
		}

		/// <summary>
		/// Sorting
		/// </summary>
		[System.Serializable]
		private class SortAscendingAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private TimeSeriesTabularDisplayControl myTStdControl;

			public SortAscendingAction(TimeSeriesTabularDisplayControl tstdControl)
			{
				this.myTStdControl = tstdControl;
			}

			public string GetActionName()
			{
				return "Sort Ascending";
			}

			public UndoAction PerformUserAction()
			{
				// Sets ascending order, and undo sets descending. This is exact only because
				// OnMenuSortAscending creates the action only when the table is currently
				// descending.
				myTStdControl.SortAscending = true;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myTStdControl.SortAscending = false;
				return this;
			}
		}

		[System.Serializable]
		private class SortDescendingAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private TimeSeriesTabularDisplayControl myTStdControl;

			public SortDescendingAction(TimeSeriesTabularDisplayControl tstdControl)
			{
				this.myTStdControl = tstdControl;
			}

			public string GetActionName()
			{
				return "Sort Descending";
			}

			public UndoAction PerformUserAction()
			{
				// The mirror of SortAscendingAction: it sets descending order, and undo sets
				// ascending.
				myTStdControl.SortAscending = false;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myTStdControl.SortAscending = true;
				return this;
			}
		}
		

		/// <summary>
		/// Go to the last bar or a particular time.
		/// </summary>
		[System.Serializable]
		private class GotoTimeAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private TimeSeriesTabularDisplayControl myTStdControl;
			private bool myOldLastBar;
			private DateTime myOldTime;
			private bool myNewLastBar;
			private DateTime myNewTime;
				
			/// <summary>
			/// Captures the control's current last-bar flag and time on construction. The action
			/// must therefore be built before the table moves.
			/// </summary>
			public GotoTimeAction(TimeSeriesTabularDisplayControl tstdControl, bool gotoLast, DateTime newtime)
			{
				this.myTStdControl		= tstdControl;
				this.myOldLastBar		= myTStdControl.IsOnLastBar;
				this.myOldTime			= myTStdControl.Time;
				this.myNewLastBar		= gotoLast;
				this.myNewTime			= newtime;
			}

			public string GetActionName()
			{
				return "Go to Date/Time";
			}

			public UndoAction PerformUserAction()
			{
				// Going to the last bar calls GotoLastTime, so the stored time is ignored and the
				// table reaches whatever bar is newest when the action runs or is redone.
				if (this.myNewLastBar)
					myTStdControl.GotoLastTime();
				else
					myTStdControl.Time		= this.myNewTime;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				// Undo returns to the newest bar if the table was there before, otherwise to the
				// exact earlier time.
				if (myOldLastBar)
					myTStdControl.GotoLastTime();
				else
				myTStdControl.Time		= this.myOldTime;
				return this;
			}
		}


		/// <summary>
		/// Actually does a symbol change
		/// </summary>
		[System.Serializable]
		private class ChangeSymbolAction : UserAction, UndoAction
		{
			string myNewSymbol;
			string myOldSymbol;
			[SerializeReferenceOnly]
			HistoricDataForm myhdForm;

			public ChangeSymbolAction(HistoricDataForm hdForm, string oldsymbol, string newsymbol)
			{
				this.myhdForm		= hdForm;
				this.myNewSymbol	= newsymbol;
				this.myOldSymbol	= oldsymbol;
			}
			/// <summary>
			/// The action name shows up as the name of the undo action in the menu.
			/// </summary>
			public string GetActionName()
			{
				return "Change Symbol";
			}

			/// <summary>
			/// Builds the new Symbol with the control's current aggregation before disposing the
			/// old one. If construction throws, the form keeps its previous symbol untouched, and
			/// callers catch the ExpressionException.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				Symbol smb		  = new Symbol(myhdForm.LocalKit, new SymbolName(myNewSymbol), 
														new SimpleTimeSeriesProperties(myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation));
				if (myhdForm.mySymbol != null)
					myhdForm.mySymbol.Dispose();

				myhdForm.mySymbol = smb;
				myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
				TimeSeries ts	  = myhdForm.mySymbol.GetTimeSeries();
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts, myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());
				// Also updates the remembered last symbol, so Escape keeps this name after the
				// change.
				myhdForm.SetSymbolText(myNewSymbol);

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				myhdForm.mySymbolEntryTextBox.SelectAll();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				// Undo disposes first, then rebuilds the old name under the current aggregation.
				// An aggregation change made since then is kept.
				if (myhdForm.mySymbol != null)
					myhdForm.mySymbol.Dispose();

				myhdForm.mySymbol = new Symbol(myhdForm.LocalKit, new SymbolName(myOldSymbol), 
														new SimpleTimeSeriesProperties(myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation));
				myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
				TimeSeries ts	  = myhdForm.mySymbol.GetTimeSeries();
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts,
					myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());
				myhdForm.SetSymbolText(myOldSymbol);

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				myhdForm.mySymbolEntryTextBox.SelectAll();
				return this;
			}
		}



		/// <summary>
		/// Sets a symbol on an empty historic data form.
		/// </summary>
		[System.Serializable]
		private class SetSymbolAction : UserAction, UndoAction
		{
			string mySymbol;
			[SerializeReferenceOnly]
			HistoricDataForm myhdForm;

			public SetSymbolAction(HistoricDataForm hdForm, string symbol)
			{
				this.myhdForm		= hdForm;
				this.mySymbol	= symbol;
			}
			/// <summary>
			/// The action name shows up as the name of the undo action in the menu.
			/// </summary>
			public string GetActionName()
			{
				return "Set Symbol";
			}

			public UndoAction PerformUserAction()
			{
				// The same steps as ChangeSymbolAction's perform, used when the form starts empty.
				Symbol smb		  = new Symbol(myhdForm.LocalKit, new SymbolName(mySymbol), 
														new SimpleTimeSeriesProperties(myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation));
				if (myhdForm.mySymbol != null)
					myhdForm.mySymbol.Dispose();

				myhdForm.mySymbol = smb;
				myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
				TimeSeries ts	  = myhdForm.mySymbol.GetTimeSeries();
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts, myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());
				myhdForm.SetSymbolText(mySymbol);

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				myhdForm.mySymbolEntryTextBox.SelectAll();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				// Returns the control to an empty table with the default columns for the current
				// aggregation, all shown. For Daily that is six visible columns with no data.
				TimeSeriesField[] fields = HistoricDataForm.GetFieldsForAggregation(myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation.AggregationType);
				bool[] shows = new bool[fields.Length];
				for (int i = 0; i < shows.Length; ++i)
					shows[i] = true;
				myhdForm.myTimeSeriesDisplayControl.SetFieldsAndDataSource(fields, shows, null, null, null);

				if (myhdForm.mySymbol != null)
				{
					myhdForm.mySymbol.Dispose();
					myhdForm.mySymbol = null;
				}
				myhdForm.SetSymbolText("");

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				myhdForm.mySymbolEntryTextBox.SelectAll();
				return this;
			}
		}

		/// <summary>
		/// This is for setting a symbol and aggregation on historicdata form.
		/// </summary>
		[System.Serializable]
		private class SetSymbolAndAggregationAction : UserAction, UndoAction
		{
			string mySymbol;
			Aggregation myNewAg;
			[SerializeReferenceOnly]
			HistoricDataForm myhdForm;

			public SetSymbolAndAggregationAction(HistoricDataForm hdForm, string symbol, Aggregation newAg)
			{
				this.myhdForm			= hdForm;
				this.mySymbol			= symbol;
				this.myNewAg			= newAg;
			}
			/// <summary>
			/// The action name shows up as the name of the undo action in the menu.
			/// </summary>
			public string GetActionName()
			{
				return "Set Symbol And Aggregation";
			}

			public UndoAction PerformUserAction()
			{
				// The new Symbol is built with the new aggregation before the old one is disposed.
				// The control's properties are set to match after the data source.
				Symbol smb		  = new Symbol(myhdForm.LocalKit, new SymbolName(mySymbol), 
					new SimpleTimeSeriesProperties(this.myNewAg));
				if (myhdForm.mySymbol != null)
					myhdForm.mySymbol.Dispose();

				try
				{
					myhdForm.mySymbol = smb;
					myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
					TimeSeries ts	  = myhdForm.mySymbol.GetTimeSeries();
					myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts, myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());
					myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties = new SimpleTimeSeriesProperties(myNewAg);
					myhdForm.SetSymbolText(mySymbol);
					myhdForm.myAggregationCombo.Text = myNewAg.ToString();

					myhdForm.UpdateCaption();
					myhdForm.UpdateToolbarEnablements();
					myhdForm.mySymbolEntryTextBox.SelectAll();
					return this;
				}
				catch (ExpressionException ex)
				{
					using (SymbolCreationErrorDialog f = new SymbolCreationErrorDialog())
					{
						f.AddExpressionException(ex, mySymbol);
						f.ShowDialog(Form.ActiveForm);
					}
					throw;
				}
			}

			public UserAction PerformUndoAction()
			{
				// Undo empties the table and the box and sets the combo text to the Daily type
				// name.
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(null, null, null, null);

				if (myhdForm.mySymbol != null)
				{
					myhdForm.mySymbol.Dispose();
					myhdForm.mySymbol = null;
				}
				myhdForm.SetSymbolText("");
				myhdForm.myAggregationCombo.Text			= AggregationType.Daily.ToString();

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				myhdForm.mySymbolEntryTextBox.SelectAll();
				return this;
			}
		}

		/// <summary>
		/// This is for changing a symbol on historicdata form.
		/// </summary>
		[System.Serializable]
		private class ChangeSymbolAndAggregationAction : UserAction, UndoAction
		{
			string myOldSymbol;
			Aggregation myOldAg;
			string myNewSymbol;
			Aggregation myNewAg;
			[SerializeReferenceOnly]
			HistoricDataForm myhdForm;

			public ChangeSymbolAndAggregationAction(HistoricDataForm hdForm, string oldSymbol, string newSymbol, Aggregation newAg)
			{
				this.myhdForm		= hdForm;
				this.myOldSymbol	= oldSymbol;
				this.myNewSymbol	= newSymbol;
				// The old aggregation is read from the control now, so the action must be built
				// before anything changes it.
				this.myOldAg		= hdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation;
				this.myNewAg		= newAg;
				
			}
			/// <summary>
			/// The action name shows up as the name of the undo action in the menu.
			/// </summary>
			public string GetActionName()
			{
				return "Change Symbol And Aggregation";
			}

			public UndoAction PerformUserAction()
			{
				Symbol smb		  = new Symbol(myhdForm.LocalKit, new SymbolName(myNewSymbol), 
					new SimpleTimeSeriesProperties(myNewAg));
				if (myhdForm.mySymbol != null)
					myhdForm.mySymbol.Dispose();

				myhdForm.mySymbol = smb;
				myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
				TimeSeries ts	  = myhdForm.mySymbol.GetTimeSeries();
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts,
					myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());
				myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties = new SimpleTimeSeriesProperties(myNewAg);
				myhdForm.SetSymbolText(myNewSymbol);
				myhdForm.myAggregationCombo.Text = myNewAg.ToString();

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				myhdForm.mySymbolEntryTextBox.SelectAll();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				if (myhdForm.mySymbol != null)
					myhdForm.mySymbol.Dispose();

				// Undo rebuilds the old symbol under the old aggregation and restores the
				// control's properties and the combo text.
				myhdForm.mySymbol = new Symbol(myhdForm.LocalKit, new SymbolName(myOldSymbol), 
					new SimpleTimeSeriesProperties(myOldAg));
				myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
				TimeSeries ts	  = myhdForm.mySymbol.GetTimeSeries();
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts,
					myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());
				myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties = new SimpleTimeSeriesProperties(myOldAg);
				myhdForm.SetSymbolText(myOldSymbol);
				myhdForm.myAggregationCombo.Text			= myOldAg.ToString();

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				myhdForm.mySymbolEntryTextBox.SelectAll();
				return this;
			}
		}


		/// <summary>
		/// Changes the aggregation of the data table.
		/// </summary>
		[System.Serializable]
		private class	ChangeAggregationAction : UserAction, UndoAction
		{
			private Aggregation myNewAg;
			private Aggregation myOldAg;
			[SerializeReferenceOnly]
			HistoricDataForm myhdForm;

			public ChangeAggregationAction(HistoricDataForm hdForm, Aggregation newAg)
			{
				this.myhdForm		= hdForm;
				// Captures the aggregation in force now, so undo can restore it.
				this.myOldAg		= hdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation;
				this.myNewAg		= newAg;
			}

			/// <summary>
			/// The action name shows up as the name of the undo action in the menu.
			/// </summary>
			public string GetActionName()
			{
				return "Change Aggregation";
			}

			public UndoAction PerformUserAction()
			{
				// going from this aggregation to the new one
				myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties	= new SimpleTimeSeriesProperties(myNewAg);
				myhdForm.myAggregationCombo.Text							= this.myNewAg.ToString();
				if (myhdForm.mySymbol == null)
					return this;
				// Rebuilds the same symbol name under the new aggregation, because a Symbol's
				// aggregation is fixed when it is built.
				string name				= myhdForm.mySymbol.ToString();
				myhdForm.mySymbol.Dispose();
				myhdForm.mySymbol		= new Symbol(myhdForm.LocalKit, new SymbolName(name), 
					new SimpleTimeSeriesProperties(myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation));
				myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
				TimeSeries ts			= myhdForm.mySymbol.GetTimeSeries();
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts,
					myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				return this;
			}


			/// <summary>
			/// Actually undo
			/// </summary>
			public UserAction PerformUndoAction()
			{
				// going FROM new aggregation TO old
				myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties	= new SimpleTimeSeriesProperties(myOldAg);
				myhdForm.myAggregationCombo.Text							= this.myOldAg.ToString();
				if (myhdForm.mySymbol == null)
					return this;
				string name				= myhdForm.mySymbol.ToString();
				myhdForm.mySymbol.Dispose();
				myhdForm.mySymbol		= new Symbol(myhdForm.LocalKit, new SymbolName(name), 
					new SimpleTimeSeriesProperties(myhdForm.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation));
				myhdForm.mySymbol.NameChanged = new VoidFunction(myhdForm.UpdateCaption);
				TimeSeries ts			= myhdForm.mySymbol.GetTimeSeries();
				myhdForm.myTimeSeriesDisplayControl.SetDataSource(myhdForm.mySymbol.ChartDataSource, ts,
					myhdForm.mySymbol.GetFormatDef(), myhdForm.mySymbol.GetTimeZoneOffset());

				myhdForm.UpdateCaption();
				myhdForm.UpdateToolbarEnablements();
				return this;
			}
		}

		#endregion


		// caption is set based on the time series we're showing, aggregation, and the symbol.
		private void UpdateCaption()
		{
			// The caption is "Data Table", the aggregation in parentheses, and then the symbol's
			// ergonomic name when a symbol is set.
			string s = "Data Table (" + myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation.ToString() + ")";
			if (mySymbol != null)
				s			+= " " + mySymbol.ErgonomicName;
			Caption			= s;
		}



		#region IMenuProviding implementation
		public override MenuItem[] TopLevelMenuItems
		{
			get
			{
				// Returns the three menus built in CommonInit. Their items are filled on popup.
				return new MenuItem[] { myViewMenu, mySeasonalsMenu, myForwardCurveMenu};
			}
		}

		public override MenuItem[] ExportMenuItems
		{
			get
			{
				return GetExportMenuItems();
			}
		}

		public override MenuItem[] EditMenuItems
		{
			get
			{
				return GetEditMenuItems();
			}
		}
		#endregion
		#region Context Menu creation Methods

		private void OnViewMenuPopup(object sender, EventArgs e)
		{
			// Rebuilds the items on each opening, so the sort check marks match the control.
			MenuItem m = (MenuItem) sender;
			// Clear menuitems
			m.MenuItems.Clear();
			m.MenuItems.AddRange(GetViewMenuItems());
		}

		private void OnSeasonalsMenuPopup(object sender, EventArgs e)
		{
			// Clear menuitems
			this.mySeasonalsMenu.MenuItems.Clear();
			// Rebuilt on each opening, so enablement follows the current aggregation.
			this.mySeasonalsMenu.MenuItems.AddRange(new MenuItem[]{CreateAddSeasonalMenuItem(), CreateAddSeasonalSpreadMenuItem()});
		}

		private void OnForwardCurveMenuPopup(object sender, EventArgs e)
		{
			// Clear back menuitems
			this.myForwardCurveMenu.MenuItems.Clear();
			this.myForwardCurveMenu.MenuItems.AddRange(new MenuItem[]{CreateAddForwardCurveMenuItem()});
			this.myForwardCurveMenu.MenuItems.AddRange(new MenuItem[]{CreateAddForwardCurveSpreadMenuItem()});
		}

		/// <summary>
		/// Builds the Sort submenu, with a check on the current order, and the display-settings
		/// item.
		/// </summary>
		private MenuItem[] GetViewMenuItems()
		{
			MenuItem myGotoTime, myTopSorting, mySortingAscending, mySortingDescending, myDisplaySettings;

			myGotoTime					= new MenuItem("Go to Date/Time", new EventHandler(OnMenuGotoTime));

			// sorting by time
			myTopSorting				= new MenuItem("Sort");
			mySortingAscending			= new MenuItem("Ascending by Time", new EventHandler(OnMenuSortAscending));
			mySortingDescending			= new MenuItem("Descending by Time", new EventHandler(OnMenuSortDescending));
			if (this.myTimeSeriesDisplayControl.SortAscending)
				mySortingAscending.Checked			= true;
			else
				mySortingDescending.Checked			= true;
			myTopSorting.MenuItems.AddRange(new MenuItem[] {mySortingAscending, mySortingDescending});

			// settings dialog
			myDisplaySettings			= new MenuItem("Display Settings...", new EventHandler(OnMenuProperties));


			return new MenuItem[]{myTopSorting, myDisplaySettings};
		}

		private MenuItem[] GetExportMenuItems()
		{
			MenuItem myExportData;
			myExportData		= new MenuItem("Data", new EventHandler(OnMenuExportData));
			// Exporting needs a symbol, so an empty form disables the item.
			if (mySymbol == null)
				myExportData.Enabled	= false;
			return new MenuItem[1] {myExportData};
		}

		private MenuItem getPasteMenuItem()
		{
			// The label names the first clipboard expression and its aggregation, with Daily when
			// the aggregation does not parse. Without symbol data on the clipboard, the item is
			// disabled.
			MenuItem myCopyToClipboard	= new MenuItem("Paste Symbol", new EventHandler(OnMenuPaste));
			if (ClipboardSupport.AreSymbolNamesInClipboard())
			{
				DESymbols symb		= (DESymbols)ClipboardWrapper.GetDataObject().GetData(DEFormats.DESymbolFormat);
				Aggregation agg;
				try
				{
					agg				= Aggregation.Parse(symb[0].Aggregation);
				}
				catch
				{
					agg				= Aggregation.Daily;
				}
				string desc			= symb[0].ChartExpression + " (" + agg.ToString() + ")";
				myCopyToClipboard.Text = "Paste " + desc;
			}
			else if (ClipboardSupport.AreCompoundSymbolNamesInClipboard())
			{
				DESymbols symb		= (DESymbols)ClipboardWrapper.GetDataObject().GetData(DEFormats.DECompoundSymbolFormat);
				Aggregation agg;
				try
				{
					agg				= Aggregation.Parse(symb[0].Aggregation);
				}
				catch
				{
					agg				= Aggregation.Daily;
				}
				string desc			= symb[0].ChartExpression + " (" + agg.ToString() + ")";
				myCopyToClipboard.Text = "Paste " + desc;
			}
			else
			{
				myCopyToClipboard.Enabled = false;
			}
			return myCopyToClipboard;
		}


		private MenuItem[] GetEditMenuItems()
		{
			// Returns paste, a separator, then copy. Copy is disabled on an empty form.
			MenuItem myCopyToClipboard, myPaste;
			
			myCopyToClipboard	= new MenuItem("Copy To Clipboard...", new EventHandler(OnMenuCopy));
			if (mySymbol == null)
				myCopyToClipboard.Enabled	= false;

			myPaste				= getPasteMenuItem();
			return new MenuItem[] {myPaste, new MenuItem("-"), myCopyToClipboard};
		}


		// context menus to be appended after the ones above.
		private MenuItem[] GetPopupMenuItems()
		{
			// Builds the right-click menu fresh on each call: copy, paste, sort, the study,
			// seasonal and forward-curve items, then any form-wide items, with a separator only
			// when there are some, then display settings.
			MenuItem myCopyToClipboard, myGotoTime, myTopSorting, mySortingAscending, mySortingDescending, myDisplaySettings,
				myPaste;
			MenuItem[] auto;
			
			myCopyToClipboard	= new MenuItem("Copy To Clipboard...", new EventHandler(OnMenuCopy));
			if (mySymbol == null)
				myCopyToClipboard.Enabled	= false;

			myPaste				= getPasteMenuItem();

			myGotoTime			= new MenuItem("Go to Date/Time", new EventHandler(OnMenuGotoTime));

			myTopSorting		= new MenuItem("Sort");
			mySortingAscending	= new MenuItem("Ascending by Time", new EventHandler(OnMenuSortAscending));
			mySortingDescending	= new MenuItem("Descending by Time", new EventHandler(OnMenuSortDescending));
			if (this.myTimeSeriesDisplayControl.SortAscending)
				mySortingAscending.Checked			= true;
			else
				mySortingDescending.Checked			= true;
			myTopSorting.MenuItems.AddRange(new MenuItem[] {mySortingAscending, mySortingDescending});


			myDisplaySettings	= new MenuItem("Display Settings...", new EventHandler(OnMenuProperties));

			auto				= AvalancheFormMenuItems.Get(this);

			ArrayList mil		= new ArrayList();
			mil.AddRange(new MenuItem[] { myCopyToClipboard, new MenuItem("-"), myPaste, new MenuItem("-"), myTopSorting, 
											new MenuItem("-"),
											CreateAddStudyMenuItem(),
											CreateAddSeasonalMenuItem(), 
											CreateAddSeasonalSpreadMenuItem(),
											CreateAddForwardCurveMenuItem(), 
											CreateAddForwardCurveSpreadMenuItem()
								   }
					);
			
			if (auto.Length > 0)
			{
				mil.Add(new MenuItem("-"));
				mil.AddRange(auto);
			}

			mil.Add(new MenuItem("-"));
			mil.Add(myDisplaySettings);

			return (MenuItem[])mil.ToArray(typeof(MenuItem));
		}
		#endregion



		/// <summary>
		/// The add methods take parameters to command the form to do the add.
		/// </summary>
		[System.Serializable]
		public class OnSetSymbolAndAggregation : AvalancheFormFactory.FormAction
		{
			string			mySymbol;
			Aggregation		myAggregation;

			/// <summary>
			/// Parses the aggregation once, with Daily as the fallback for unparsable text.
			/// </summary>
			public OnSetSymbolAndAggregation(string symbol, string aggregation)
			{
				mySymbol				= symbol;
				try
				{
					myAggregation		= Aggregation.Parse(aggregation);
				}
				catch
				{
					myAggregation		= Aggregation.Daily;
				}
			}

			/// <summary>
			/// Applies the action directly, outside the undo buffer, and only when the target is a
			/// HistoricDataForm and a symbol was given.
			/// </summary>
			public void Do(AvalancheForm form)
			{
				HistoricDataForm tsForm	= form as HistoricDataForm;
				if (tsForm != null)
				{
					if (mySymbol != null)
					{
						UserAction act	= new SetSymbolAndAggregationAction(tsForm, mySymbol,
																			 myAggregation);
						act.PerformUserAction();
					}
				}
			}
		}

		#region Study Menu Items

		/// <summary>
		/// This is the menu item used to attach studies to a menu.
		/// </summary>
		private class MyStudyMenuItem : MenuItem
		{
			StudyCreator myCreator;
			HistoricDataForm myForm;
			string myTargetSymbol;

			/// <summary>
			/// Strips one leading "=" from the target and normalizes it, so the study text uses the
			/// plain normalized name.
			/// </summary>
			public MyStudyMenuItem(HistoricDataForm form, string targetSymbol, StudyCreator c) : base(c.GetDescription())
			{
				myForm					= form;
				myTargetSymbol			= targetSymbol.StartsWith("=") ? targetSymbol.Substring(1) : targetSymbol;
				myTargetSymbol			= SymbolNameEncoder.Normalize(myTargetSymbol);
				myCreator				= c;
			}

			/// <summary>
			/// Builds the new expression from the current symbol, adding "=" and normalizing unless
			/// it already starts with "=". Then comes the pipe and the study call. For a current
			/// "abc" and target "xyz", this gives "=" plus normalized abc, then "|SN(" plus
			/// normalized xyz and ")".
			/// </summary>
			protected override void OnClick(EventArgs args)
			{
				base.OnClick (args);

				string nm				= myForm.mySymbol.ToString();
				string ns				= nm.StartsWith("=") ? nm : "=" + SymbolNameEncoder.Normalize(nm);

				if (myCreator.GetFields().Count > 0)
				{
					UndoBuffer.Get.Execute(new ChangeSymbolAction(myForm, myForm.mySymbol.ToString(),
																	ns + "|" +
																	myCreator.GetShortName() + 
																	"(" + myTargetSymbol + ")"));
				}
				else
				{
					UndoBuffer.Get.Execute(new ChangeSymbolAction(myForm, myForm.mySymbol.ToString(),
																	ns + "|" +
																	myCreator.GetShortName() + "()"));
				}
			}

			public override MenuItem CloneMenu()
			{
				// Copies made by CloneMenu keep the form, target and creator, so a cloned item
				// still adds the study.
				return new MyStudyMenuItem(myForm, myTargetSymbol, myCreator);
			}
		}
		#endregion

		private class StudyCreatorComparer : IComparer
		{

			public int Compare(object x, object y)
			{
				// Orders creators by description, which is the text the menu shows.
				return ((StudyCreator)x).GetDescription().CompareTo(((StudyCreator)y).GetDescription());
			}

		}


		/// <summary>
		/// Offers an "Add Study For" submenu named after the target's display text. Without a
		/// target, the item is a disabled "Add Study".
		/// </summary>
		private MenuItem CreateAddStudyMenuItem()
		{
			string q, r;
			FindSymbolForNewStudy(out q, out r);
			
			if (q == null)
			{
				MenuItem mir	= new MenuItem("Add Study");
				mir.Enabled		= false;
				return mir;
			}

			MenuItem m			= new MenuItem("Add Study For " + r);
			this.FillStudiesMenu(m, q);
			return m;
		}

		private string FindSymbolForNewStudy()
		{
			string q, r;
			FindSymbolForNewStudy(out q, out r);
			return q;
		}

		// if you call as an overload on symbols, if you're pointing at a column,
		// then it returns a column.  otherwise, it returns the A symbol.
		// if no data, then symbol is null and name is null.
		private void FindSymbolForNewStudy(out string symbol, out string displaySymbol)
		{
			// For a single-part expression, the target is the whole symbol and its short ergonomic
			// name. For expressions split on "|", it finds the header column under the mouse,
			// where date columns do not count as parts and pointing at one gives no target.
			// Example: "A|B" with columns Date (80), A (100), B (100) and the mouse at x=150 gives
			// "A". A point past the columns falls back to the last part and the last header's
			// text.
			symbol				= null;
			displaySymbol		= null;

			if (mySymbol == null)
				return;

			string s			= mySymbol.ToString();

			// get the top of this list.
			string[] st			= s.Split('|');
			int i				= 0;
			if (st.Length == 1)
			{
				symbol			= mySymbol.ToString();
				ErgonomicName en = mySymbol.GetErgonomicName();
				displaySymbol	= en.ShortName;
				en.DecrementRefCount();
				return;
			}

			// look for point.
			Point pt			= this.myTimeSeriesDisplayControl.PointToClient(Cursor.Position);
			int pp				= 0;
			HeaderItem hi		= null;
			// The loop adds each column's width only after its body, so pp is always the left edge
			// of the column being checked.
			for(int j = 0; j < myTimeSeriesDisplayControl.Header.Items.Count; pp += hi.Width, j++)
			{
				hi				= myTimeSeriesDisplayControl.Header.Items[j];

				// if point is inside the range.
				if (pt.X >= pp && pt.X < pp+hi.Width)
				{
					// within that range
					if (hi.Tag != null)
					{
						// a date column.  don't show for a date column
						TimeSeriesField tsf = (TimeSeriesField)hi.Tag;
						if (tsf.FieldType == typeof(DateTime))
						{
							return;
						}
					}
					symbol			= st[i];
					displaySymbol	= hi.Text;
					// you get symbol st[i]
					break;
				}

				if (hi.Tag != null)
				{
					if (((TimeSeriesField)hi.Tag).FieldType == typeof(DateTime) )
					{
						// doesn't count as a field.  so don't alter index
					}
					else
					{
						i++;
					}
				}
				else
					i++;
			}

			// not in valid range, use last one.
			if (symbol == null)
			{
				symbol			= st[st.Length-1];
				displaySymbol	= this.myTimeSeriesDisplayControl.Header.Items[myTimeSeriesDisplayControl.Header.Items.Count-1].Text;
			}
		}


		private void FillStudiesMenu(MenuItem studyMenu, string symbol)
		{
			// Lists the applicable studies sorted by description, or a disabled "None" when there
			// are none.
			studyMenu.MenuItems.Clear();
			StudyCreator[] ar		= GetApplicableStudies();
			Array.Sort(ar, new StudyCreatorComparer());
			foreach(StudyCreator sc in ar)
			{
				studyMenu.MenuItems.Add(new MyStudyMenuItem(this, symbol, sc));
			}
			if (studyMenu.MenuItems.Count == 0)
			{
				MenuItem mi			= new MenuItem("None");
				mi.Enabled			= false;
				studyMenu.MenuItems.Add(mi);
			}
		}
		

		private bool IsStudyEnabled(StudyCreator creator)
		{
			// Studies whose description starts with this prefix appear only when the enablement
			// flag allows them. All others are always allowed.
			string desc = creator.GetDescription();
			if (desc.StartsWith("Traders International"))
				return EnablementsHandler.Instance.AllowTIStudies;
			return true;
		}


		// returns studies where there is only one symbol that needs to
		// match the field (plus empty ones, and one time series)
		private StudyCreator[] GetApplicableStudies()
		{
			// Keeps only studies that need no user input beyond one series. A study is dropped if
			// it is disabled, has no short name, has an int or double property without a default,
			// or has a data-source field without a default. Exactly one counted data-source
			// property is also required.
			ArrayList ret			= new ArrayList();
			StudyCreator [] sc		= ChartsTemplate.GetStudyCreators();
			bool allhave;
			int cntrs;
			foreach(StudyCreator creator in sc)
			{
				if (!IsStudyEnabled(creator))
					continue;

				if (creator.GetShortName() == null)
					continue;

				// determine enablement
				allhave			= true;
				cntrs			= 0;
				foreach(StudyTemplateField fld in creator.GetFields())
				{
					if (fld.Value is IntProperty)
					{
						IntProperty ip = fld.Value as IntProperty;
						if (ip.DefaultValue == null)
						{
							allhave		= false;
							break;
							// don't add if there is a non-nullable custom property (meaning it is required)
						}
					}
					else if (fld.Value is DoubleProperty)
					{
						DoubleProperty dp = fld.Value as DoubleProperty;
						if (dp.DefaultValue == null)
						{
							allhave		= false;
							break;
							// don't add if there is a non-nullable custom property (meaning it is required)
						}
					}
					else if (fld.Value is DataSourceAndFieldsProperty)
					{
						DataSourceAndFieldsProperty df = fld.Value as DataSourceAndFieldsProperty;

						if (df.DefaultValue.ToString() == null)
						{
							// only one that may be blank is the data source.
							cntrs++;
						}
						foreach(FieldProperty fp in df.Fields)
						{
							if (fp.DefaultValue == null)
							{
								allhave		= false;
								break;
							}
						}
					}
				}

				if (allhave && cntrs == 1)
				{
					ret.Add(creator);
				}
			}

			return (StudyCreator[])ret.ToArray(typeof(StudyCreator));
		}

		#region Seasonal Menus

		private MenuItem CreateAddSeasonalSpreadMenuItem()
		{
			MenuItem mi = new MenuItem("Seasonal Spread...",new EventHandler(OnAddSeasonalSpread));
			Aggregation ag = this.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation;
			// Seasonal and forward-curve items are enabled only for Daily, Weekly and Monthly
			// aggregation.
			mi.Enabled = ((ag == Aggregation.Daily) || (ag == Aggregation.Weekly) || (ag == Aggregation.Monthly));
			return mi;
		}
		private MenuItem CreateAddSeasonalMenuItem()
		{
			MenuItem mi = new MenuItem("Seasonal...",new EventHandler(OnAddSeasonal));
			Aggregation ag = this.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation;
			mi.Enabled = ((ag == Aggregation.Daily) || (ag == Aggregation.Weekly) || (ag == Aggregation.Monthly));
			return mi;
		}
		private MenuItem CreateAddForwardCurveMenuItem()
		{
			MenuItem mi = new MenuItem("Forward Curve...",new EventHandler(OnAddForwardCurve));
			Aggregation ag = this.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation;
			mi.Enabled = ((ag == Aggregation.Daily) || (ag == Aggregation.Weekly) || (ag == Aggregation.Monthly));
			return mi;
		}
		private MenuItem CreateAddForwardCurveSpreadMenuItem()
		{
			MenuItem mi = new MenuItem("Forward Curve Spread...",new EventHandler(OnAddForwardCurveSpread));
			Aggregation ag = this.myTimeSeriesDisplayControl.TimeSeriesProperties.Aggregation;
			mi.Enabled = ((ag == Aggregation.Daily) || (ag == Aggregation.Weekly) || (ag == Aggregation.Monthly));
			return mi;
		}


		/// <summary>
		/// Shows the wizard owned by the active form and replaces the table's symbol with the
		/// expression it builds, through an undoable Change or Set action. An expression that fails
		/// is reported in the symbol error dialog.
		/// </summary>
		private void OnAddSeasonalSpread(object sender, EventArgs args)
		{
			using (global::DalleZo.Avalanche.Charts.SeasonalSpreadWizard wiz = new SeasonalSpreadWizard())
			{
				if (wiz.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					string expr = wiz.Expression;
					UserAction act;
					if (mySymbol != null)
					{
						act = new ChangeSymbolAction(this, mySymbol.ToString(), expr);
					}
					else
					{
						act = new SetSymbolAction(this, expr);
					}
					try
					{
						UndoBuffer.Get.Execute(act);
					}
					catch (ExpressionException ex)
					{
						using (SymbolCreationErrorDialog f = new SymbolCreationErrorDialog())
						{
							f.AddExpressionException(ex, expr);
							f.ShowDialog(this);
						}
					}
				}
			}
		}
		private void OnAddSeasonal(object sender, EventArgs args)
		{
			using (SeasonalWizard wiz = new SeasonalWizard())
			{
				if (wiz.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					string expr = wiz.Expression;
					UserAction act;
					if (mySymbol != null)
					{
						act = new ChangeSymbolAction(this, mySymbol.ToString(), expr);
					}
					else
					{
						act = new SetSymbolAction(this, expr);
					}
					try
					{
						UndoBuffer.Get.Execute(act);
					}
					catch (ExpressionException ex)
					{
						using (SymbolCreationErrorDialog f = new SymbolCreationErrorDialog())
						{
							f.AddExpressionException(ex, expr);
							f.ShowDialog(this);
						}
					}
				}
			}
		}
		private void OnAddForwardCurve(object sender, EventArgs args)
		{
			using (ForwardCurveWizard wiz = new ForwardCurveWizard())
			{
				// Clears the wizard's settings so each opening starts fresh; otherwise it follows
				// the seasonal handlers.
				wiz.ClearSettings();
				if (wiz.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					string expr = wiz.Expression;
					UserAction act;
					if (mySymbol != null)
					{
						act = new ChangeSymbolAction(this, mySymbol.ToString(), expr);
					}
					else
					{
						act = new SetSymbolAction(this, expr);
					}
					try
					{
						UndoBuffer.Get.Execute(act);
					}
					catch (ExpressionException ex)
					{
						using (SymbolCreationErrorDialog f = new SymbolCreationErrorDialog())
						{
							f.AddExpressionException(ex, expr);
							f.ShowDialog(this);
						}
					}
				}
			}
		}
		private void OnAddForwardCurveSpread(object sender, EventArgs args)
		{
			using (ForwardCurveSpreadWizard wiz = new ForwardCurveSpreadWizard())
			{
				// Clears the wizard's settings first, like the forward-curve handler.
				wiz.ClearSettings();
				if (wiz.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					string expr = wiz.Expression;
					UserAction act;
					if (mySymbol != null)
					{
						act = new ChangeSymbolAction(this, mySymbol.ToString(), expr);
					}
					else
					{
						act = new SetSymbolAction(this, expr);
					}
					try
					{
						UndoBuffer.Get.Execute(act);
					}
					catch (ExpressionException ex)
					{
						using (SymbolCreationErrorDialog f = new SymbolCreationErrorDialog())
						{
							f.AddExpressionException(ex, expr);
							f.ShowDialog(this);
						}
					}
				}
			}
		}

		#endregion
	}
}
