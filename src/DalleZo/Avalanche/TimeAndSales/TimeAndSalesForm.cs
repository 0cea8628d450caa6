/*
 * Shows the bid, ask and trade events of one symbol as a scrolling table, with a toolbar for
 * entering the symbol and an optional date and time window, plus filtering, sorting, column
 * choice, clipboard copy, file export and printing. Toolbar and menu handlers validate input and
 * then wrap each change in an undoable action object. These actions dispose and rebuild the Symbol
 * subscription, with the current transient time template and any server-side filter, and rebind
 * the display control to it. The form's state is shared between handlers and nested actions:
 * mySymbol, myFilterData, the time template pair and a per-form copy of template-wide display
 * properties. The static AllForms list lets a settings change reach every open form. Restoring a
 * saved form is done in two steps: the deserialization constructor stages values in mySer* fields,
 * and OnDeserialization later binds them. Printing runs CreateSnapshot, BeginPrint, PrintPage once
 * per page, EndPrint and then DropSnapshot.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.Collections;
using System.Runtime.Serialization;
using LorleZo;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.TimeSeriesGUIUtils;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.TimeAndSales
{
    /// <summary>
    /// Displays Time and Sales information for a specified symbol.
    /// </summary>
    [Serializable()]
    public class TimeAndSalesForm : AvalancheFormBase, ISerializable, IDeserializationCallback, IPrintable, IPrintableHeader, ICustomPrinting, DomObjectContainer, DomObject, IToolbarSource, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
    {
        private System.ComponentModel.Container components;
        /// <summary>
        /// True while OnAutoCompleteSearchDone is attached to the shared SymbolsAutoComplete
        /// singleton. The flag keeps the handler from being attached twice, and it lets Esc, a
        /// committed symbol and Dispose detach it exactly once.
        /// </summary>
        private bool mySubscribedToACEvents = false;
        /// <summary>
        /// The symbol text that Esc restores in the entry box. SetSymbolText and SaveLastSymbol
        /// update it, and RevertToLastSymbol reads it.
        /// </summary>
        private string myLastSymbol = "";
        /// <summary>
        /// Built once in CommonInit and returned by TopLevelMenuItems. The popup handlers replace
        /// the submenu items each time a menu opens.
        /// </summary>
        private MenuItem[] myTopLevelMenuItems;
        private ToolbarAutoCompleteTextBoxProxy mySymbolEntryTextBox;
        private ToolbarButtonProxy myPickSymbolButton;
        private ToolbarButtonProxy myGoToLastTimeButton;
        /// <summary>
        /// Toolbar item proxies in the order GetToolbarItemProxies hands them out. BuildToolbarEx
        /// fills this array.
        /// </summary>
        private IToolbarItemProxy[] myProxies;
        private ToolbarTextBoxProxy myDateEntryTextBox;
        private ToolbarTextBoxProxy myTimeEntryTextBox;
        private ToolbarButtonProxy myApplyDateTimeButton;

        private TimeSeriesTabularDisplayControl myTimeSeriesDisplayControl;
        /// <summary>
        /// Null until a symbol is set. Every symbol, filter or time-window change disposes the
        /// current Symbol and creates a new one, and many members test for null before using it.
        /// </summary>
        private Symbol mySymbol;
        /// <summary>
        /// This form's own clone of TimeAndSalesTemplate.Instance.FormProperties, refreshed by
        /// ApplyProperties. The copy and export dialogs write their defaults here first and then
        /// push them back to the template when they differ.
        /// </summary>
        private STimeAndSalesData myProps;
        /// <summary>
        /// Key returned by TimeTemplatesManager.AddTransientTimeTemplate for myTimeTemplateEntry.
        /// The constructors and ChangeTimeTemplateAction set the two together and clear them
        /// together, and the key is removed from the manager when it is replaced and in Dispose.
        /// </summary>
        private string myTimeTemplate;
        private TimeTemplateEntry myTimeTemplateEntry;
        private STimeAndSalesFilterData myFilterData = STimeAndSalesFilterData.CreateDefault();
        /// <summary>
        /// Defaults are 100 rows, fit to page width and no colour. The print dialogs replace these
        /// options only when the user presses OK.
        /// </summary>
        private TSPrintOptions myPrintOptions = TSPrintOptions.CreateDefault();

        /// <summary>
        /// Print state. The custom print dialogs store the document, CreateSnapshot takes
        /// ref-counted series, format and time-zone objects, BeginPrint and PrintPage walk the
        /// iterator, and DropSnapshot releases everything.
        /// </summary>
        private System.Drawing.Printing.PrintDocument myPrintDocument;
        private TimeSeriesIterator myPrintIterator;
        private TimeSeries myPrintSeries;
        private LiveFormatDef myPrintFormDef;
        private TimeZoneOffset myPrintTzo;
        /// <summary>
        /// Rows still allowed across all pages. PrintPage counts it down and stops the job when it
        /// reaches zero.
        /// </summary>
        private int myPrintRowsToGo;
        /// <summary>
        /// UTC time of the row the display is positioned on. Printing starts there and walks
        /// backwards in time.
        /// </summary>
        private DateTime myPrintBarTime;
        /// <summary>
        /// Page number shown in the right header. PrintHeaderText post-increments it, and
        /// BeginPrint resets it to 1.
        /// </summary>
        private int myPrintPageNo;

        /// <summary>
        /// Static list of live forms. Both creation paths add to it and Dispose removes from it, so
        /// ApplyPropertiesToAll reaches only open forms.
        /// </summary>
        private static ArrayList AllForms = new ArrayList();

        /// <summary>
        /// Defines the nine-column schema shared by all forms and records the position of each
        /// special column. The deserialization constructor inserts missing columns at these
        /// indices, so reordering the array also changes how older saved layouts are upgraded.
        /// </summary>
        static TimeAndSalesForm()
        {
            ourFields = new TimeSeriesField[9];
            ourFields[0] = new TimeSeriesField("Date", typeof(System.DateTime));
            ourFields[1] = new TimeSeriesField("Time", typeof(System.DateTime));
            ourFields[2] = new TimeSeriesField("ExgDate", typeof(System.DateTime));
            ourFields[3] = new TimeSeriesField("ExgTime", typeof(System.DateTime));
            ourFields[4] = new TimeSeriesField("Type", typeof(BidAskSettleOrTrade));
            ourFields[5] = new TimeSeriesField("Value", typeof(double));
            ourFields[6] = new TimeSeriesField("Size", typeof(int));
            ourFields[7] = new TimeSeriesField("Flags", typeof(BidAskSettleOrTradeFlags));
            ourFields[8] = new TimeSeriesField("Sequence", typeof(long), "Seq Num");
            ourExgDateFieldIndex = 2;
            ourExgTimeFieldIndex = 3;
            ourBATEFieldIndex = 4;
            ourPriceFieldIndex = 5;
            ourSizeFieldIndex = 6;
            ourBATEFlagsFieldIndex = 7;
            ourSeqNumFieldIndex = 8;
        }

        /// <summary>
        /// Creates a fresh form with no symbol. The display control has to exist before
        /// ApplyProperties runs, because ApplyProperties returns early when the control is null.
        /// The control then gets its callbacks and event handlers and starts with the exchange
        /// date, exchange time and sequence columns hidden. The form builds its toolbar, registers
        /// in AllForms and builds its menus in CommonInit.
        /// </summary>
        public TimeAndSalesForm(DalleZo.Avalanche.KitSupport.Kit kit, FormTemplate template)
        {
            // Initial client size before any host layout applies.
            ClientSize = new Size(600, 400); // default value
            CreateLocalKit(kit);

            myTemplate = template;
            Caption = "Time & Sales";

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            myTimeSeriesDisplayControl = new TimeSeriesTabularDisplayControl();
            // Copies the template's font, grid and colour settings onto the freshly created
            // control.
            ApplyProperties();

            myTimeSeriesDisplayControl.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
            myTimeSeriesDisplayControl.RowBackgroundColorDelegate = new RowBackgroundColorDelegateType(CalcRowColor);
            myTimeSeriesDisplayControl.UnknownTypeDelegate = new UnknownTypeDelegateType(DisplayEnumsAndFlags);
            myTimeSeriesDisplayControl.UnknownTypeToolTipDelegate = new UnknownTypeToolTipDelegateType(GetEnumsAndFlagsToolTip);
            myTimeSeriesDisplayControl.TimeToolTipDelegate = new TimeToolTipDelegateType(GetTimeToolTip);
            myTimeSeriesDisplayControl.ExchangeTimeToolTipDelegate = new TimeToolTipDelegateType(GetExgTimeToolTip);
            // The control asks FilterDisplayData whether to hide each row. CalcRowColor colours
            // the rows that stay visible.
            myTimeSeriesDisplayControl.FilterDataDelegate = new FilterDataDelegateType(FilterDisplayData);
            myTimeSeriesDisplayControl.LastBarChangedEvent += new LastBarChanged(this.OnLastBarChanged);
            myTimeSeriesDisplayControl.AlNumPressedEvent += new AlNumPressed(this.OnAlNumPressed);
            myTimeSeriesDisplayControl.HomePressedEvent += new HomePressed(this.OnHomePressed);
            myTimeSeriesDisplayControl.Dock = DockStyle.Fill;
            myTimeSeriesDisplayControl.Fields = ourFields;
            // The three secondary columns stay in the schema but are hidden, so the user can
            // switch them on from the Columns menu.
            myTimeSeriesDisplayControl.ShowColumn(ourExgDateFieldIndex, false);
            myTimeSeriesDisplayControl.ShowColumn(ourExgTimeFieldIndex, false);
            myTimeSeriesDisplayControl.ShowColumn(ourSeqNumFieldIndex, false);
            myTimeSeriesDisplayControl.DragEnter += new DragEventHandler(this.DragEnterHandler);
            myTimeSeriesDisplayControl.DragDrop += new DragEventHandler(this.DragDropHandler);
            myTimeSeriesDisplayControl.DragOver += new DragEventHandler(this.DragOverHandler);
            myTimeSeriesDisplayControl.DragLeave += new EventHandler(this.DragLeaveHandler);
            myTimeSeriesDisplayControl.AllowDrop = true;
            Controls.Add(myTimeSeriesDisplayControl);

            // New forms receive symbol links by default. The deserialization path uses the same
            // level when the saved data has none.
            SymbolLinkLevel = ESymbolLinkLevel.linkLevelTo;

            BuildToolbarEx();

            AllForms.Add(this);

            CommonInit();
        }

        /// <summary>
        /// Staging fields filled by the deserialization constructor and consumed by
        /// OnDeserialization. The display control cannot be bound to data until then.
        /// </summary>
        private TimeSeriesField[] mySerAllFields;
        private bool[] mySerFieldVisibilities;
        private string mySerSymbol;
        private double[] mySerColRatios;
        private STimeAndSalesFilterData mySerFilterData;

        /// <summary>
        /// Restores a saved form. The kit comes from context.Context, which must be an IDictionary
        /// keyed by the Kit type. The constructor reads the layout, time window, filter and link
        /// level, and upgrades layouts saved without the Size, exchange date, exchange time or
        /// sequence columns. It does not create a Symbol: that waits for OnDeserialization, after
        /// the whole object graph is restored.
        /// </summary>
        public TimeAndSalesForm(SerializationInfo info, StreamingContext context)
        {
            IDictionary dictionary = (IDictionary)context.Context;
            CreateLocalKit((DalleZo.Avalanche.KitSupport.Kit)dictionary[typeof(DalleZo.Avalanche.KitSupport.Kit)]);
            Caption = "Time & Sales";

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // SerializationInfo.GetValue throws for a missing name, so the stored names are
            // collected first. Optional entries such as TimeTemplateEntry, VisibleFieldsCount and
            // SymbolLinkLevel can then be probed with Contains.
            ArrayList enumKeys = new ArrayList();
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                enumKeys.Add(enumerator.Name);
            }

            mySerSymbol = (string)info.GetValue("Symbol", typeof(string));
            if (enumKeys.Contains("TimeTemplateEntry"))
            {
                myTimeTemplateEntry = (TimeTemplateEntry)info.GetValue("TimeTemplateEntry", typeof(TimeTemplateEntry));
                // The saved window is registered again as a new transient template. The key it
                // returns is only valid for this session.
                myTimeTemplate = TimeTemplatesManager.Instance.AddTransientTimeTemplate(myTimeTemplateEntry);
            }
            else
            {
                myTimeTemplate = null;
                myTimeTemplateEntry = null;
            }

            int count = (int)info.GetValue("AllFieldsCount", typeof(int));
            mySerAllFields = new TimeSeriesField[count];
            for (int i = 0; i < count; i++)
                mySerAllFields[i] = (TimeSeriesField)info.GetValue("AField" + i.ToString(), typeof(TimeSeriesField));

            // Older layouts stored the list of visible fields rather than one flag per column.
            // Here each column's flag is true only when that field, compared with Equals, appears
            // in the saved list, and every other flag keeps the default false.
            if (enumKeys.Contains("VisibleFieldsCount"))
            {
                int visCount = (int)info.GetValue("VisibleFieldsCount", typeof(int));
                ArrayList visFields = new ArrayList();
                for (int i = 0; i < visCount; i++)
                    visFields.Add((TimeSeriesField)info.GetValue("VField" + i.ToString(), typeof(TimeSeriesField)));

                mySerFieldVisibilities = new bool[count];
                for (int i = 0; i < count; i++)
                    if (visFields.Contains(mySerAllFields[i]))
                    {
                        mySerFieldVisibilities[i] = true;
                    }
            }
            else
            {
                mySerFieldVisibilities = (bool[])info.GetValue("FieldVisibilities", typeof(bool[]));
            }
            // The ratios must line up one-to-one with the fields and visibility flags, because
            // each upgrade below inserts into all three arrays at the same position.
            mySerColRatios = (double[])info.GetValue("HeaderRatios", typeof(double[]));

            // The search covers the first count entries, the number of fields actually saved. When
            // Size is absent it is appended at the end, hidden, with a width ratio equal to the
            // average of the existing ratios. For example, ratios 0.2, 0.3 and 0.5 sum to 1.0, so
            // the new column gets 1.0 / 3 ≈ 0.333.
            bool foundSizeField = false;
            for (int i = 0; i < count; ++i)
            {
                if (mySerAllFields[i].Name.ToUpper() == "SIZE")
                {
                    foundSizeField = true;
                    break;
                }
            }
            if (!foundSizeField)
            {
                ArrayList allFieldsList = new ArrayList(mySerAllFields);
                allFieldsList.Add(ourFields[ourSizeFieldIndex]);
                mySerAllFields = (TimeSeriesField[])allFieldsList.ToArray(typeof(TimeSeriesField));

                ArrayList visibilitiesList = new ArrayList(mySerFieldVisibilities);
                visibilitiesList.Add(false);
                mySerFieldVisibilities = (bool[])visibilitiesList.ToArray(typeof(bool));

                double sum = 0;
                for (int i = 0; i < mySerColRatios.Length; ++i)
                    sum += mySerColRatios[i];
                ArrayList ratiosList = new ArrayList(mySerColRatios);
                ratiosList.Add(sum / mySerColRatios.Length);
                mySerColRatios = (double[])ratiosList.ToArray(typeof(double));
            }

            // A missing exchange date column is inserted at its schema position, index 2. The
            // fields after it shift right by one, and its hidden flag and averaged ratio go into
            // the same slot so the three arrays stay aligned.
            bool foundExgDateField = false;
            for (int i = 0; i < count; ++i)
            {
                if (mySerAllFields[i].Name.ToUpper() == "EXGDATE")
                {
                    foundExgDateField = true;
                    break;
                }
            }
            if (!foundExgDateField)
            {
                ArrayList allFieldsList = new ArrayList(mySerAllFields);
                allFieldsList.Insert(ourExgDateFieldIndex, ourFields[ourExgDateFieldIndex]);
                mySerAllFields = (TimeSeriesField[])allFieldsList.ToArray(typeof(TimeSeriesField));

                ArrayList visibilitiesList = new ArrayList(mySerFieldVisibilities);
                visibilitiesList.Insert(ourExgDateFieldIndex, false);
                mySerFieldVisibilities = (bool[])visibilitiesList.ToArray(typeof(bool));

                double sum = 0;
                for (int i = 0; i < mySerColRatios.Length; ++i)
                    sum += mySerColRatios[i];
                ArrayList ratiosList = new ArrayList(mySerColRatios);
                ratiosList.Insert(ourExgDateFieldIndex, sum / mySerColRatios.Length);
                mySerColRatios = (double[])ratiosList.ToArray(typeof(double));
            }

            // Runs after the exchange date insertion, so index 3 lands directly after the exchange
            // date column, matching the schema order.
            bool foundExgTimeField = false;
            for (int i = 0; i < count; ++i)
            {
                if (mySerAllFields[i].Name.ToUpper() == "EXGTIME")
                {
                    foundExgTimeField = true;
                    break;
                }
            }
            if (!foundExgTimeField)
            {
                ArrayList allFieldsList = new ArrayList(mySerAllFields);
                allFieldsList.Insert(ourExgTimeFieldIndex, ourFields[ourExgTimeFieldIndex]);
                mySerAllFields = (TimeSeriesField[])allFieldsList.ToArray(typeof(TimeSeriesField));

                ArrayList visibilitiesList = new ArrayList(mySerFieldVisibilities);
                visibilitiesList.Insert(ourExgTimeFieldIndex, false);
                mySerFieldVisibilities = (bool[])visibilitiesList.ToArray(typeof(bool));

                double sum = 0;
                for (int i = 0; i < mySerColRatios.Length; ++i)
                    sum += mySerColRatios[i];
                ArrayList ratiosList = new ArrayList(mySerColRatios);
                ratiosList.Insert(ourExgTimeFieldIndex, sum / mySerColRatios.Length);
                mySerColRatios = (double[])ratiosList.ToArray(typeof(double));
            }

            // The sequence number column is the last schema entry, so it is appended rather than
            // inserted. It is hidden with an averaged width like the other upgrades.
            bool foundSeqNumField = false;
            for (int i = 0; i < count; ++i)
            {
                if (mySerAllFields[i].Name.ToUpper() == "SEQUENCE")
                {
                    foundSeqNumField = true;
                    break;
                }
            }
            if (!foundSeqNumField)
            {
                ArrayList allFieldsList = new ArrayList(mySerAllFields);
                allFieldsList.Add(ourFields[ourSeqNumFieldIndex]);
                mySerAllFields = (TimeSeriesField[])allFieldsList.ToArray(typeof(TimeSeriesField));

                ArrayList visibilitiesList = new ArrayList(mySerFieldVisibilities);
                visibilitiesList.Add(false);
                mySerFieldVisibilities = (bool[])visibilitiesList.ToArray(typeof(bool));

                double sum = 0;
                for (int i = 0; i < mySerColRatios.Length; ++i)
                    sum += mySerColRatios[i];
                ArrayList ratiosList = new ArrayList(mySerColRatios);
                ratiosList.Add(sum / mySerColRatios.Length);
                mySerColRatios = (double[])ratiosList.ToArray(typeof(double));
            }

            // The filter entry is read without a presence check, so every saved layout this
            // constructor accepts must contain FilterData.
            mySerFilterData = (STimeAndSalesFilterData)info.GetValue("FilterData", typeof(STimeAndSalesFilterData));

            // Layouts without a link level fall back to the same default a new form gets.
            if (enumKeys.Contains("SymbolLinkLevel"))
            {
                SymbolLinkLevel = (ESymbolLinkLevel)info.GetValue("SymbolLinkLevel", typeof(ESymbolLinkLevel));
            }
            else
            {
                SymbolLinkLevel = ESymbolLinkLevel.linkLevelTo;
            }

            // Created bare. Delegates, handlers, data binding and properties are applied in
            // OnDeserialization.
            myTimeSeriesDisplayControl = new TimeSeriesTabularDisplayControl();

            CommonInit();
        }

        /// <summary>
        /// Builds the View and Filter top-level menus once. Their child items are built again on
        /// every popup, so checkmarks and enabled states reflect the form's state at the moment the
        /// menu opens.
        /// </summary>
        private void CommonInit()
        {
            MenuItem viewMenuItem = new MenuItem("&View", GetViewMenuItems());
            viewMenuItem.Popup += new EventHandler(OnViewMenuPopup);
            MenuItem filterMenuItem = new MenuItem("Fi&lter", GetFilterMenuItems());
            filterMenuItem.Popup += new EventHandler(OnFilterMenuPopup);

            myTopLevelMenuItems = new MenuItem[] { viewMenuItem, filterMenuItem };
        }

        /// <summary>
        /// Completes a restore once the object graph is ready. It wires the display callbacks,
        /// restores the filter, and, when a symbol was saved, creates the Symbol with the restored
        /// time template and any server filter. It then binds the upgraded field list, visibility
        /// flags and width ratios. Finally it builds the toolbar, fills the entry boxes and
        /// caption, and registers the form.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
            myTimeSeriesDisplayControl.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
            myTimeSeriesDisplayControl.RowBackgroundColorDelegate = new RowBackgroundColorDelegateType(CalcRowColor);
            myTimeSeriesDisplayControl.UnknownTypeDelegate = new UnknownTypeDelegateType(DisplayEnumsAndFlags);
            myTimeSeriesDisplayControl.UnknownTypeToolTipDelegate = new UnknownTypeToolTipDelegateType(GetEnumsAndFlagsToolTip);
            myTimeSeriesDisplayControl.TimeToolTipDelegate = new TimeToolTipDelegateType(GetTimeToolTip);
            myTimeSeriesDisplayControl.FilterDataDelegate = new FilterDataDelegateType(FilterDisplayData);
            myTimeSeriesDisplayControl.AlNumPressedEvent += new AlNumPressed(this.OnAlNumPressed);
            myTimeSeriesDisplayControl.HomePressedEvent += new HomePressed(this.OnHomePressed);
            myTimeSeriesDisplayControl.Dock = DockStyle.Fill;
            myTimeSeriesDisplayControl.Fields = ourFields;
            // The filter must be in place before CreateServerFilter and before the Symbol is
            // built, because both the server-side filter and the client-side FilterData read it.
            myFilterData = mySerFilterData;
            TimeSeriesFilter filter = CreateServerFilter(myFilterData);
            // An empty saved symbol means the form was saved without data. The control then keeps
            // the default schema assigned just above, and the saved visibility flags and ratios
            // are not applied.
            if (mySerSymbol != "")
            {
                mySymbol = new Symbol(LocalKit, new SymbolName(mySerSymbol), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTimeTemplate, filter));
                mySymbol.NameChanged = new VoidFunction(UpdateCaption);
                myTimeSeriesDisplayControl.SetFieldsAndDataSource(mySerAllFields, mySerFieldVisibilities, mySymbol.GetTimeSeries(), mySymbol.GetFormatDef(), mySymbol.GetTimeZoneOffset());
                // Ratios are set after the data source so they act on the restored columns.
                myTimeSeriesDisplayControl.HeaderWidthRatios = mySerColRatios;
            }
            myTimeSeriesDisplayControl.LastBarChangedEvent += new LastBarChanged(this.OnLastBarChanged);
            myTimeSeriesDisplayControl.DragEnter += new DragEventHandler(this.DragEnterHandler);
            myTimeSeriesDisplayControl.DragDrop += new DragEventHandler(this.DragDropHandler);
            myTimeSeriesDisplayControl.DragOver += new DragEventHandler(this.DragOverHandler);
            myTimeSeriesDisplayControl.DragLeave += new EventHandler(this.DragLeaveHandler);
            myTimeSeriesDisplayControl.AllowDrop = true;
            Controls.Add(myTimeSeriesDisplayControl);

            // Called here because the deserialization constructor skips it.
            ApplyProperties();

            BuildToolbarEx();

            // SetSymbolText also makes the restored symbol the Esc restore point. SetDateTimeText
            // shows the restored window in the date and time boxes.
            SetSymbolText(mySerSymbol);
            SetDateTimeText(myTimeTemplateEntry);
            UpdateToolbarEnablements();
            UpdateCaption();

            AllForms.Add(this);
        }

        /// <summary>
        /// Exposes the display control under the "TSTDC" key in the DOM collection.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("TSTDC", myTimeSeriesDisplayControl);
        }

        /// <summary>
        /// On disposal the form leaves AllForms so settings changes no longer reach it. It detaches
        /// its auto-complete handler from the singleton, which would otherwise keep a reference to
        /// this form, and disposes the Symbol subscription. It also removes its transient time
        /// template from the manager and disposes the menus it built in CommonInit.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) { GC.SuppressFinalize(this); }

            if (disposing)
            {
                AllForms.Remove(this);
                if (mySubscribedToACEvents)
                    SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
                if (mySymbol != null)
                    mySymbol.Dispose();
                if (myTimeTemplate != null)
                {
                    TimeTemplatesManager.Instance.RemoveTransientTimeTemplate(myTimeTemplate);
                }
                foreach (MenuItem item in myTopLevelMenuItems)
                {
                    item.Dispose();
                }
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.Caption = "TimeAndSalesForm";
            this.ClientSize = new System.Drawing.Size(400, 302);
            this.Name = "TimeAndSalesForm";
            this.Text = "TimeAndSalesForm";
        }
        #endregion

        /// <summary>
        /// Positions of the special columns inside ourFields, set once in the static constructor.
        /// Row readers, the column-hiding defaults and the layout upgrade all depend on them
        /// matching the array order.
        /// </summary>
        static private TimeSeriesField[] ourFields;
        static private int ourExgDateFieldIndex;
        static private int ourExgTimeFieldIndex;
        static private int ourBATEFieldIndex;
        static private int ourBATEFlagsFieldIndex;
        static private int ourSizeFieldIndex;
        static private int ourPriceFieldIndex;
        static private int ourSeqNumFieldIndex;

        /// <summary>
        /// Creates the six toolbar proxies by name and hooks their events to this form's handlers.
        /// It is called from the main constructor and from OnDeserialization. It ends by refreshing
        /// enablements, which reads mySymbol and the display control, so the control has to exist
        /// first.
        /// </summary>
        private void BuildToolbarEx()
        {
            mySymbolEntryTextBox = new ToolbarAutoCompleteTextBoxProxy("SymbolEntryComboBox");
            myPickSymbolButton = new ToolbarButtonProxy("PickSymbolButton");
            myGoToLastTimeButton = new ToolbarButtonProxy("GoToLastTimeButton");

            mySymbolEntryTextBox.TextChanged += new System.EventHandler(this.OnSymbolEntryTextChanged);
            mySymbolEntryTextBox.TextChangedByUser += new System.EventHandler(this.OnSymbolEntryTextChangedByUser);
            mySymbolEntryTextBox.EnterKeyPressed += new System.EventHandler(this.OnSymbolEntryEnterPressed);
            mySymbolEntryTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSymbolEntryTextboxKeyPressed);
            mySymbolEntryTextBox.SelectionChangeCommitted += new System.EventHandler(this.OnSymbolEntryTextBoxSelectionChangeCommitted);
            mySymbolEntryTextBox.ArrowRMBClick += new System.EventHandler(OnSymbolEntryTextBox_ArrowRMBClick);

            myGoToLastTimeButton.Click += new EventHandler(this.OnGoToLastTimeButtonClicked);
            myPickSymbolButton.Click += new System.EventHandler(this.OnPickSymbolButtonClicked);

            myDateEntryTextBox = new ToolbarTextBoxProxy("DateEntryTextBox");
            myTimeEntryTextBox = new ToolbarTextBoxProxy("TimeEntryTextBox");
            myApplyDateTimeButton = new ToolbarButtonProxy("ApplyDateTimeButton");

            myDateEntryTextBox.TextBoxTextChanged += new System.EventHandler(this.OnDateEntryTextChanged);
            myDateEntryTextBox.EnterKeyPressed += new System.EventHandler(this.OnDateTimeEntryEnterPressed);
            myDateEntryTextBox.TextBoxKeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnDateEntryTextBoxKeyPressed);
            myTimeEntryTextBox.TextBoxTextChanged += new System.EventHandler(this.OnTimeEntryTextChanged);
            myTimeEntryTextBox.EnterKeyPressed += new System.EventHandler(this.OnDateTimeEntryEnterPressed);
            myTimeEntryTextBox.TextBoxKeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTimeEntryTextBoxKeyPressed);
            myApplyDateTimeButton.Click += new System.EventHandler(this.OnApplyDateTimeButtonClicked);

            // The order of this array is the order GetToolbarItemProxies returns to the toolbar
            // host.
            myProxies = new IToolbarItemProxy[] { mySymbolEntryTextBox, myPickSymbolButton, myGoToLastTimeButton, myDateEntryTextBox, myTimeEntryTextBox, myApplyDateTimeButton };

            UpdateToolbarEnablements();
        }

        /// <summary>
        /// Activating the form moves keyboard focus to the grid, so typing immediately reaches
        /// OnAlNumPressed and the navigation keys.
        /// </summary>
        public override void onActivate(System.Windows.Forms.Form parent)
        {
            if (myTimeSeriesDisplayControl != null)
            {
                myTimeSeriesDisplayControl.Focus();
            }
        }

        public override void onDeactivate(System.Windows.Forms.Form parent)
        {
        }

        public override void DoDefaultInit()
        {
        }

        /// <summary>
        /// Writes the symbol as text, or an empty string when there is none, and the time template
        /// entry only when one is active. Fields are written as AllFieldsCount followed by AField0
        /// to AFieldN−1. Visibility is written as a FieldVisibilities bool array, the current
        /// layout that the reader falls back to when VisibleFieldsCount is absent. Ratios, filter
        /// and link level follow.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // the symbol isn't serializable
            if (mySymbol != null)
            {
                info.AddValue("Symbol", mySymbol.ToString());
                info.AddValue("OnLastBar", myTimeSeriesDisplayControl.IsOnLastBar);
                // The display time is stored only when the grid is not following the newest row.
                if (!myTimeSeriesDisplayControl.IsOnLastBar) info.AddValue("Time", myTimeSeriesDisplayControl.Time);
            }
            else
            {
                info.AddValue("Symbol", "");
            }
            if (myTimeTemplateEntry != null)
            {
                info.AddValue("TimeTemplateEntry", myTimeTemplateEntry);
            }
            // This count must equal the number of AField entries written below, because the reader
            // loops from zero to this count.
            info.AddValue("AllFieldsCount", myTimeSeriesDisplayControl.Fields.Length);
            for (int i = 0; i < myTimeSeriesDisplayControl.Fields.Length; i++)
                info.AddValue("AField" + i.ToString(), myTimeSeriesDisplayControl.Fields[i]);
            info.AddValue("FieldVisibilities", myTimeSeriesDisplayControl.ColumnVisibilities);
            info.AddValue("HeaderRatios", myTimeSeriesDisplayControl.HeaderWidthRatios);
            info.AddValue("FilterData", myFilterData);
            info.AddValue("SymbolLinkLevel", SymbolLinkLevel);
        }

        #region Toolbar events
        /// <summary>
        /// The Go to Last button is useful only while the grid is scrolled away from the newest
        /// row.
        /// </summary>
        private void OnLastBarChanged(bool IsOnLastBar)
        {
            myGoToLastTimeButton.Enabled = !IsOnLastBar;
        }

        /// <summary>
        /// Typing a letter, digit, symbol or punctuation character in the grid starts a new symbol
        /// entry. The box gets the upper-cased character, and the caret is placed after it so the
        /// following keys append. Pressing "m" leaves "M" with the caret at position 1.
        /// </summary>
        private void OnAlNumPressed(char key)
        {
            if (Char.IsLetterOrDigit(key) || Char.IsSymbol(key) || Char.IsPunctuation(key))
            {
                mySymbolEntryTextBox.Focus();
                mySymbolEntryTextBox.Text = Char.ToUpper(key).ToString();
                mySymbolEntryTextBox.SelectionStart = 1;
                UpdateToolbarEnablements();
            }
        }

        /// <summary>
        /// Home jumps back to the newest row through an undoable action. DateTime.Now is passed but
        /// not used, because GotoTimeAction calls GotoLastTime whenever gotoLast is true.
        /// </summary>
        private void OnHomePressed()
        {
            if ((mySymbol != null) && !myTimeSeriesDisplayControl.IsOnLastBar)
                UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, true, DateTime.Now));
        }

        private void OnSymbolEntryTextChanged(object sender, System.EventArgs e)
        {
            UpdateToolbarEnablements();
        }

        /// <summary>
        /// Queries go to auto-complete only when a search mode is on. The result handler is
        /// attached once, and it is detached again on Esc, when a symbol is committed or on dispose.
        /// </summary>
        private void OnSymbolEntryTextChangedByUser(object sender, EventArgs e)
        {
            if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0)
            {
                if (!mySubscribedToACEvents)
                {
                    SymbolsAutoComplete.Instance.AutoCompleteSearchDone += new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
                    mySubscribedToACEvents = true;
                }
                // Every user edit queues a query with the raw text. Results arrive later through
                // OnAutoCompleteSearchDone, which ignores any that no longer match the box.
                SymbolsAutoComplete.Instance.AddQuery(mySymbolEntryTextBox.Text);
            }
        }

        /// <summary>
        /// Enter commits the typed text only when it differs from the current symbol. The text is
        /// saved as the Esc restore point before OnSetSymbolButtonClicked validates and applies it,
        /// so if it is rejected, Esc returns to the rejected text. Focus then goes back to the grid
        /// in every case.
        /// </summary>
        private void OnSymbolEntryEnterPressed(object sender, System.EventArgs e)
        {
            if (this.AnythingToChange())
            {
                SaveLastSymbol();
                this.OnSetSymbolButtonClicked(sender, new EventArgs());
            }
            this.myTimeSeriesDisplayControl.Focus();
        }

        /// <summary>
        /// Esc detaches the auto-complete handler and restores the last committed text. Pending
        /// query results for the abandoned text are then no longer delivered to this form.
        /// </summary>
        private void OnSymbolEntryTextboxKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // react to Esc by restoring symbol
            if (e.KeyChar == 27)
            {
                if (mySubscribedToACEvents)
                {
                    SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
                    mySubscribedToACEvents = false;
                }
                RevertToLastSymbol();
                this.myTimeSeriesDisplayControl.Focus();
            }
        }

        private void OnSymbolEntryTextBoxSelectionChangeCommitted(object sender, EventArgs e)
        {
            // The selected item is cast to string, so the lookup list is expected to yield strings
            // here.
            mySymbolEntryTextBox.Text = (string)mySymbolEntryTextBox.SelectedItem;
            if (this.AnythingToChange())
            {
                SaveLastSymbol();
                this.OnSetSymbolButtonClicked(null, new EventArgs());
            }
        }

        /// <summary>
        /// Applies the symbol typed in the entry box. Empty text does nothing. The validator may
        /// rewrite the name through the ref argument, or reject it and show a hint. After that the
        /// handler detaches auto-complete and records the text as a recent item. It then executes
        /// SetSymbolAction when no symbol exists, whose undo clears the form, or
        /// ChangeSymbolAction, whose undo restores the previous symbol.
        /// </summary>
        private void OnSetSymbolButtonClicked(object sender, System.EventArgs e)
        {
            if (mySymbolEntryTextBox.Text.Length == 0)
                return;

            string symb = mySymbolEntryTextBox.Text;
            if (!InputValidator.UpdateValidateSymbolNameAndShowHint(LocalKit, ref symb, mySymbolEntryTextBox.CurrentTextBox))
                return;

            // A normalised name from the validator is written back so the box shows what will
            // actually be loaded.
            if(mySymbolEntryTextBox.Text != symb)
                mySymbolEntryTextBox.Text = symb;

            if (mySubscribedToACEvents)
            {
                SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
                mySubscribedToACEvents = false;
            }
            mySymbolEntryTextBox.SetMRUItem(mySymbolEntryTextBox.Text);
            if (mySymbol != null)
                UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(), symb));
            else
                UndoBuffer.Get.Execute(new SetSymbolAction(this, symb));
            myTimeSeriesDisplayControl.Focus();
        }

        /// <summary>
        /// Only acts when a symbol is loaded and the grid is away from the newest row, so no empty
        /// step is added to the undo history.
        /// </summary>
        private void OnGoToLastTimeButtonClicked(object sender, System.EventArgs e)
        {
            if ((mySymbol != null) && !myTimeSeriesDisplayControl.IsOnLastBar)
                UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, true, DateTime.Now));
            myTimeSeriesDisplayControl.Focus();
        }

        /// <summary>
        /// A right-click on the drop-down arrow opens the auto-complete settings just under the
        /// control, 12 pixels in from its right edge. OnACSearchTypeChanged is registered to be
        /// called when the user picks a different search type.
        /// </summary>
        private void OnSymbolEntryTextBox_ArrowRMBClick(object sender, EventArgs e)
        {
            SymbolsAutoComplete.Instance.SearchTypeChanged = new VoidFunction(OnACSearchTypeChanged);
            SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(sender as Control, new Point(((Control)sender).Width - 12, ((Control)sender).Height));
        }

        /// <summary>
        /// Copies the new search mode to the entry box. When searching is on and the box has text,
        /// the current text is queried again so the list matches the new mode.
        /// </summary>
        private void OnACSearchTypeChanged()
        {
            mySymbolEntryTextBox.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
            if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0 &&
                mySymbolEntryTextBox.Text.Length > 0)
                OnSymbolEntryTextChangedByUser(null, null);
        }

        /// <summary>
        /// Results are accepted only when they are non-empty and their keyword and mode match the
        /// box's current trimmed, upper-cased text and the current mode. A late answer for "MS"
        /// that arrives after the user has typed "MSF" is therefore dropped.
        /// </summary>
        private void OnAutoCompleteSearchDone(string keyword, int searchType, AutoCompleteSymbol[] symbols)
        {
            if (symbols != null && symbols.Length > 0
                && keyword == mySymbolEntryTextBox.Text.Trim().ToUpperInvariant()
                && searchType == SymbolsAutoComplete.Instance.CurrentSearchMode)
                mySymbolEntryTextBox.LookupList = symbols;
        }

        /// <summary>
        /// Opens the symbol chooser seeded with the box's text and takes only the first chosen
        /// name. Unlike typed entry, the chosen name is not passed through InputValidator before
        /// the symbol action is executed.
        /// </summary>
        private void OnPickSymbolButtonClicked(object sender, System.EventArgs e)
        {
            string[] result = SymbolChoice.SymbolChoice.Choose(LocalKit, this, new Point(0, 0), new SymbolName(mySymbolEntryTextBox.Text), false, false);
            if (result.Length == 0)
                return; // The 'Symbol Choice' dialog box was cancelled.
            mySymbolEntryTextBox.Text = result[0];
            if (mySymbol != null)
                UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(), mySymbolEntryTextBox.Text));
            else
                UndoBuffer.Get.Execute(new SetSymbolAction(this, mySymbolEntryTextBox.Text));
            myTimeSeriesDisplayControl.Focus();
        }

        private void OnDateEntryTextChanged(object sender, System.EventArgs e)
        {
            UpdateToolbarEnablements();
        }

        private void OnTimeEntryTextChanged(object sender, System.EventArgs e)
        {
            UpdateToolbarEnablements();
        }

        private void OnDateEntryTextBoxKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // react to Esc by clearing entry
            if (e.KeyChar == 27)
                myDateEntryTextBox.Text = "";
            // react to anything not a number, backspace or the date separator
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8 && e.KeyChar.ToString() != CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator)
            {
                // Setting Handled suppresses the character. Esc is not a digit, so after clearing
                // the box it is swallowed here too. The date separator check compares the whole
                // separator string with one character, so only a one-character separator can be
                // typed.
                e.Handled = true;
            }
        }

        private void OnTimeEntryTextBoxKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // react to Esc by clearing entry
            if (e.KeyChar == 27)
                myTimeEntryTextBox.Text = "";
            // react to anything not allowed for times
            String allowed = "0123456789-:APM" + (char)8;
            // Upper-casing the key before the lookup also admits lowercase a, p and m. The hyphen
            // separates start and end times, and a space is not allowed, so AM and PM must follow
            // the digits directly, as in 9:30AM.
            if (allowed.IndexOf(e.KeyChar.ToString().ToUpper()) < 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter in either date or time box first commits any pending symbol text. It then applies
        /// the date and time window, but only when the Apply button is enabled, which means the
        /// entries parse and differ from the active window.
        /// </summary>
        private void OnDateTimeEntryEnterPressed(object sender, System.EventArgs e)
        {
            if (this.AnythingToChange())
            {
                SaveLastSymbol();
                this.OnSetSymbolButtonClicked(sender, new EventArgs());
            }
            this.myTimeSeriesDisplayControl.Focus();
            if (myApplyDateTimeButton.Enabled)
                this.OnApplyDateTimeButtonClicked(sender, e);
        }

        /// <summary>
        /// Converts a time entry to minutes after midnight. It returns −1 for empty text and −2 for
        /// text that cannot be read. Pure digits are read right to left as seconds, minutes and
        /// hours. For example, "930" gives 9 h 30 min, or 570, and "143015" gives 14 h 30 min, or
        /// 870, with the seconds dropped. Otherwise DateTime.Parse handles forms such as "2:15PM",
        /// which gives 855.
        /// </summary>
        private int ParseTime(string ts)
        {
            if (ts.Length == 0) return -1;

            int HH, MM, SS;
            try
            {
                int t = Int32.Parse(ts);
                // A leading minus sign is ignored, so "-930" also gives 570. Math.Abs throws for
                // Int32.MinValue, and that case falls through to DateTime.Parse.
                t = Math.Abs(t);
                HH = MM = SS = 0;
                if (t > 9999)
                {
                    SS = t % 100;
                    t /= 100;
                }
                if (t > 99)
                {
                    MM = t % 100;
                    t /= 100;
                }
                HH = t;
                // Out-of-range parts are clamped instead of rejected. "2575" gives 25 h clamped to
                // 23 and 75 min clamped to 59, so 23 × 60 + 59 = 1439.
                if (HH > 23) HH = 23;
                if (MM > 59) MM = 59;
                if (SS > 59) SS = 59;
                return HH * 60 + MM;
            } catch {};
            try
            {
                // Reached for text that is not a plain integer, such as "9:30". Only the hour and
                // minute of the parsed value are used.
                DateTime t = DateTime.Parse(ts);
                return t.Hour * 60 + t.Minute;
            } catch {};
            return -2;
        }

        /// <summary>
        /// Reads the date and time boxes. DateTime.MinValue and −1 mean "not set". The method
        /// returns false when the date does not parse or when either time part is −2.
        /// </summary>
        private bool GetDateTimeEntriesValues(out DateTime date, out int startTime, out int endTime)
        {
            date = DateTime.MinValue;
            startTime = -1;
            endTime = -1;
            if (myDateEntryTextBox.Text.Trim() != "")
            {
                try
                {
                    date = DateTime.Parse(myDateEntryTextBox.Text);
                }
                catch
                {
                    return false;
                }
            }
            if (myTimeEntryTextBox.Text.Trim() != "")
            {
                // The time text is split on hyphens into start and end, and any third part is
                // ignored. "-1030" leaves start at −1 and sets end to 630, meaning "until 10:30".
                // "0930-" sets start to 570 and leaves end at −1.
                string[] st = myTimeEntryTextBox.Text.Trim().Split('-');
                startTime = ParseTime(st[0]);
                if (st.Length > 1) endTime = ParseTime(st[1]);
            }
            if (startTime == -2 || endTime == -2) return false;
            return true;
        }

        /// <summary>
        /// Commits any pending symbol first, then turns the date and time boxes into a new window.
        /// When all three values are unset, the entry is null, and ChangeTimeTemplateAction then
        /// removes the current window and returns to unrestricted data.
        /// </summary>
        private void OnApplyDateTimeButtonClicked(object sender, System.EventArgs e)
        {
            if (this.AnythingToChange())
            {
                SaveLastSymbol();
                this.OnSetSymbolButtonClicked(sender, new EventArgs());
            }
			this.myTimeSeriesDisplayControl.Focus();
            DateTime date;
            int start, end;
            if (!GetDateTimeEntriesValues(out date, out start, out end))
                return;
            TimeTemplateEntry ttEntry = ((date == DateTime.MinValue) && (start == -1) && (end == -1)) ? null : new TimeTemplateEntry(date, start, end);
            UndoBuffer.Get.Execute(new ChangeTimeTemplateAction(this, ttEntry));
        }

        /// <summary>
        /// Decides whether Apply would change anything. Unparseable entries give false. All-empty
        /// entries give true only when a window is active, so it can be cleared. With no active
        /// window, any set value gives true. Otherwise the result is true when date, start or end
        /// differs from the active entry. This relies on myTimeTemplateEntry being non-null
        /// whenever myTimeTemplate is.
        /// </summary>
        private bool ValidateChangedDateTimeEntries()
        {
            DateTime date;
            int start, end;
            if (!GetDateTimeEntriesValues(out date, out start, out end))
                return false;
            if ((date == DateTime.MinValue) && (start == -1) && (end == -1))
            {
                return myTimeTemplate != null;
            }
            if (myTimeTemplate == null)
            {
                return true;
            }
            return !((myTimeTemplateEntry.Date == date) && (myTimeTemplateEntry.StartTime == start) && (myTimeTemplateEntry.EndTime == end));
        }

        /// <summary>
        /// Called after every edit, symbol change and window change so both buttons track the
        /// current state.
        /// </summary>
        private void UpdateToolbarEnablements()
        {
            myGoToLastTimeButton.Enabled = (mySymbol != null) && !myTimeSeriesDisplayControl.IsOnLastBar;
            myApplyDateTimeButton.Enabled = ValidateChangedDateTimeEntries();
        }

        /// <summary>
        /// True when no symbol is loaded or the box text differs from the loaded symbol's text. The
        /// comparison is case-sensitive, so "msft" against "MSFT" counts as a change.
        /// </summary>
        private bool AnythingToChange()
        {
            return mySymbol == null || mySymbolEntryTextBox.Text != mySymbol.ToString();
        }
        #endregion

        /// <summary>
        /// Chooses a row's background in this priority order. In highlight mode, rows that the
        /// active filter would exclude get the filtered colour. Next come cancelled and then
        /// inserted rows, so a row flagged as both shows as cancelled. Bids and asks get their own
        /// colours, and trades are coloured by how TimeSeriesHistory.FindTradeRelation classifies
        /// the trade price. All other rows use the normal background.
        /// </summary>
        private Color CalcRowColor(TimeSeriesIterator it)
        {            
            if ((myFilterData.IsActive) && myFilterData.ShowAllData)
            {
                if (!FilterData(it)) return myProps.FilteredColor;                         
            }
            int eventFlags = (int)it.ReadField(ourFields[ourBATEFlagsFieldIndex]);
            if ((eventFlags & (int)BidAskSettleOrTradeFlags.HasQualifiersCancel) != 0)
            {
                return myProps.CancelledColor;
            }
            if ((eventFlags & (int)BidAskSettleOrTradeFlags.HasQualifiersInsert) != 0)
            {
                return myProps.InsertedColor;
            }
            double value = it.ReadDoubleField(ourFields[ourPriceFieldIndex]);
            switch ((BidAskSettleOrTrade)it.ReadField(ourFields[ourBATEFieldIndex]))
            {
                case BidAskSettleOrTrade.Bid: return myProps.BidColor;
                case BidAskSettleOrTrade.Ask: return myProps.AskColor;
                case BidAskSettleOrTrade.Trade:
                    // Only the three listed relations have their own colour. Any other value
                    // breaks out to the default background below.
                    switch (TimeSeriesHistory.FindTradeRelation(it, value))
                    {
                        case TimeSeriesHistory.TradeRelation.TradeNeutral:
                            return myProps.CellBackground;
                        case TimeSeriesHistory.TradeRelation.TradeAtOrAboveAsk:
                            return myProps.TradeAskColor;
                        case TimeSeriesHistory.TradeRelation.TradeAtOrBelowBid:
                            return myProps.TradeBidColor;
                    }
                    break;
            }
            return myProps.CellBackground;
        }
        /// <summary>
        /// True hides the row. In highlight mode nothing is hidden, and excluded rows are shown in
        /// the filtered colour by CalcRowColor instead.
        /// </summary>
        private bool FilterDisplayData(TimeSeriesIterator it)
        {
            if (myFilterData.ShowAllData) return false;

            return (FilterData(it));
        }
        /// <summary>
        /// True when the active filter excludes the row. Each unchecked event type excludes its
        /// events. Unchecked insert or cancel excludes rows carrying that flag. Size excludes rows
        /// below the minimum, and price excludes rows outside min and max, where a bound of 0
        /// switches that bound off. With min 10 and max 0, a trade at 9.5 is excluded and one at
        /// 1000 is kept.
        /// </summary>
        private bool FilterData(TimeSeriesIterator it)
        {
            if (!myFilterData.IsActive) return false;

            if (myFilterData.FilterByType)
            {
                BidAskSettleOrTrade BATEvalue = (BidAskSettleOrTrade)it.ReadField(ourFields[ourBATEFieldIndex]);
                if (!myFilterData.FilterByTypeTrade)
                {
                    // Trades reported only by the vendor count as trades, so they follow the Trade
                    // checkbox.
                    if (BATEvalue == BidAskSettleOrTrade.Trade || BATEvalue == BidAskSettleOrTrade.TradeOnlyByVendor) return true;
                }
                if (!myFilterData.FilterByTypeBid) if (BATEvalue == BidAskSettleOrTrade.Bid) return true;
                if (!myFilterData.FilterByTypeAsk) if (BATEvalue == BidAskSettleOrTrade.Ask) return true;

                int eventFlags = (int)it.ReadField(ourFields[ourBATEFlagsFieldIndex]);
                if (!myFilterData.FilterByTypeInsert) if ((eventFlags & (int)BidAskSettleOrTradeFlags.HasQualifiersInsert) != 0) return true;
                if (!myFilterData.FilterByTypeCancel) if ((eventFlags & (int)BidAskSettleOrTradeFlags.HasQualifiersCancel) != 0) return true;
            }

            if (myFilterData.FilterBySize)
            {
                int value = (int)it.ReadField(ourFields[ourSizeFieldIndex]);
                // An undefined size returns "keep" at once, so the price test below is not
                // evaluated for that row.
                if (Value.IsUndefined(value)) return false;
                if (value < myFilterData.FilterBySizeValue) return true;
            }

            if (myFilterData.FilterByPrice)
            {
                double value = (double)it.ReadField(ourFields[ourPriceFieldIndex]);
                // An undefined price keeps the row.
                if (Value.IsUndefined(value)) return false;
                if (value < myFilterData.FilterByPriceMinValue && myFilterData.FilterByPriceMinValue != 0) return true;               
                if (value > myFilterData.FilterByPriceMaxValue && myFilterData.FilterByPriceMaxValue != 0) return true;              
            }

            return false;
        }

        /// <summary>
        /// Supplies text for columns the grid cannot format itself, and sets the alignment to left
        /// for the two types it knows. A null iterator asks for header text, "Type" or
        /// "Identifier". For the flags column it lists the qualifier words, joins them with commas
        /// and appends the raw qualifiers after a space. For example, fast, cancel and insert
        /// together give "fast, cancelled insert", and open with qualifiers "X" gives "open X".
        /// Other types get an "Unhandled" text.
        /// </summary>
        private string DisplayEnumsAndFlags(TimeSeriesIterator tsit, TimeSeriesField field, ref StringAlignment align)
        {
            if (field.FieldType == typeof(DalleZo.Avalanche.TimeSeriesSuite.BidAskSettleOrTrade))
            {
                align = StringAlignment.Near;
                if (tsit != null)
                    return tsit.ReadField(field).ToString();
                return "Type";
            }
            else if (field.FieldType == typeof(DalleZo.Avalanche.TimeSeriesSuite.BidAskSettleOrTradeFlags))
            {
                align = StringAlignment.Near;
                if (tsit != null)
                {
                    int v = (int)tsit.ReadField(field);
                    string s = "";
                    if ((v & (int)BidAskSettleOrTradeFlags.HasQualifiersFastMarket) != 0)
                    {
                        s = "fast";
                    }
                    if ((v & (int)BidAskSettleOrTradeFlags.HasQualifiersOpen) != 0)
                    {
                        if (s != "")
                        {
                            s += ", ";
                        }
                        s += "open";
                    }
                    if ((v & (int)BidAskSettleOrTradeFlags.HasQualifiersCancel) != 0)
                    {
                        if (s != "")
                        {
                            s += ", ";
                        }
                        s += "cancel";
                    }
                    if ((v & (int)BidAskSettleOrTradeFlags.HasQualifiersInsert) != 0)
                    {
                        if ((v & (int)BidAskSettleOrTradeFlags.HasQualifiersCancel) != 0)
                        {
                            // When cancel was already written, the insert flag extends that word
                            // to "cancelled insert" instead of adding a separate item.
                            s += "led insert";
                        }
                        else
                        {
                            if (s != "")
                            {
                                s += ", ";
                            }
                            s += "insert";
                        }
                    }
                    if ((v & (int)BidAskSettleOrTradeFlags.TradeFlaggedAtOrAboveAskOrAtOrBelowBid) != 0)
                    {
                        // Appended without a comma, so it qualifies the preceding words, as in
                        // "open by vendor".
                        s += " by vendor";
                    }
                    // When no flag words were produced, the qualifiers appear without a leading
                    // space.
                    s += (s == "" ? "" : " ") + tsit.ReadField(StandardFields.Qualifiers);
                    return s;
                }
                return "Identifier";
            }
            else if (tsit != null)
                return "Unhandled: " + tsit.ReadField(field).ToString();
            return "Unhandled " + field.FieldType.ToString();
        }

        /// <summary>
        /// The tooltip for the flags column shows the extended qualifiers. Line breaks are
        /// converted to CR LF for display, and any other column or a missing row gets no tooltip.
        /// </summary>
        private string GetEnumsAndFlagsToolTip(TimeSeriesIterator tsit, TimeSeriesField field)
        {
            if (field.FieldType != typeof(DalleZo.Avalanche.TimeSeriesSuite.BidAskSettleOrTradeFlags))
                return null;
            if (tsit == null)
                return null;
            string toolTip = (string)tsit.ReadField(StandardFields.ExtQualifiers);
            if (toolTip != null)
                toolTip = toolTip.Trim().Replace("\n", "\r\n");
            return toolTip;
        }

        /// <summary>
        /// The Time column tooltip shows the exchange time only while the exchange time column is
        /// hidden, because otherwise it would repeat a visible cell. Both times are converted to
        /// the display zone using the symbol's UTC offset. The date is included in the formatted
        /// text only when the exchange time falls on a different display-zone day than the row
        /// time.
        /// </summary>
        private string GetTimeToolTip(TimeSeriesIterator tsit)
        {
            if (tsit == null) return null;
            if (myTimeSeriesDisplayControl.IsColumnVisible(ourExgTimeFieldIndex)) return null;
            DateTime ExgTime = (DateTime)tsit.ReadField(StandardFields.ExchangeTime);
            if (Value.IsUndefined(ExgTime)) return null;
            DateTime laTime = Time.FromUTC(tsit.Time, mySymbol.OffsetFromUtc(tsit.Time), TimeDisplay.DefaultTimeDisplayZone);
            DateTime ExgLAtime = Time.FromUTC(ExgTime, mySymbol.OffsetFromUtc(ExgTime), TimeDisplay.DefaultTimeDisplayZone);
            return "ExgTime: " + TimeDisplay.Format(ExgTime, mySymbol.OffsetFromUtc(ExgTime), TimeDisplay.DefaultTimeDisplayZone, (laTime.Date != ExgLAtime.Date), TimeDisplay.DefaultShowAMPM, true);
        }

        /// <summary>
        /// The exchange time column tooltip appears only when the exchange time falls on a
        /// different display-zone day than the row time. It then gives that exchange date in short
        /// date format.
        /// </summary>
        private string GetExgTimeToolTip(TimeSeriesIterator tsit)
        {
            if (tsit == null) return null;
            DateTime ExgTime = (DateTime)tsit.ReadField(StandardFields.ExchangeTime);
            if (Value.IsUndefined(ExgTime)) return null;
            DateTime laTime = Time.FromUTC(tsit.Time, mySymbol.OffsetFromUtc(tsit.Time), TimeDisplay.DefaultTimeDisplayZone);
            DateTime ExgLAtime = Time.FromUTC(ExgTime, mySymbol.OffsetFromUtc(ExgTime), TimeDisplay.DefaultTimeDisplayZone);
            if (laTime.Date == ExgLAtime.Date)
                return null;
            return "ExgDate: " + ExgLAtime.ToString("d");
        }

        /// <summary>
        /// Rebuilds the caption from the symbol, the active filter kinds and the time window, for
        /// example "Time &amp; Sales SYM (filtered by Type, Price) [From 09:30 To 16:00]". Minutes
        /// are turned back into clock text, so 570 becomes 570 / 60 = 9 and 570 % 60 = 30, shown as
        /// "09:30". An end time without a start reads "Until 16:00". The method hides the base
        /// UpdateCaption.
        /// </summary>
        new private void UpdateCaption()
        {
            string capt = "Time & Sales";
            if (mySymbol != null)
            {
                capt += " " + mySymbol.ErgonomicName;
            }
            if (myFilterData.IsActive)
            {
                string s = "";
                if (myFilterData.FilterByType)
                {
                    s = "Type";
                }
                if (myFilterData.FilterByPrice)
                {
                    if (s != "")
                    {
                        s += ", ";
                    }
                    s += "Price";
                }
                if (myFilterData.FilterBySize)
                {
                    if (s != "")
                    {
                        s += ", ";
                    }
                    s += "Size";
                }
                capt += " (filtered by " + s + ")";
            }
            if (myTimeTemplateEntry != null)
            {
                string s = "";
                if (myTimeTemplateEntry.Date != DateTime.MinValue)
                {
                    s = "On " + myTimeTemplateEntry.Date.ToShortDateString();
                }
                if (myTimeTemplateEntry.StartTime != -1)
                {
                    s += (s == "" ? "" : " ") + "From " + new DateTime(1, 1, 1, myTimeTemplateEntry.StartTime / 60, myTimeTemplateEntry.StartTime % 60, 0, 0).ToString("HH:mm");
                }
                if (myTimeTemplateEntry.EndTime != -1)
                {
                    if (myTimeTemplateEntry.StartTime != -1)
                        s += " To ";
                    else
                        s += (s == "" ? "" : " ") + "Until ";
                    s += new DateTime(1, 1, 1, myTimeTemplateEntry.EndTime / 60, myTimeTemplateEntry.EndTime % 60, 0, 0).ToString("HH:mm");
                }
                capt += " [" + s + "]";
            }
            this.Caption = capt;
        }

        #region Menus
        /// <summary>
        /// The top-level array stays the same for the form's lifetime, while the export and edit
        /// items are built fresh on every access so their enabled states are current.
        /// </summary>
        public override MenuItem[] TopLevelMenuItems { get { return myTopLevelMenuItems; } }
        public override MenuItem[] ExportMenuItems { get { return GetExportMenuItems(); } }
        public override MenuItem[] EditMenuItems { get { return GetEditMenuItems(); } }

        /// <summary>
        /// Replaces the submenu each time it opens, so the sort checkmark and column checkmarks
        /// match the grid at that moment.
        /// </summary>
        private void OnViewMenuPopup(object sender, EventArgs e)
        {
            MenuItem m = (MenuItem)sender;
            m.MenuItems.Clear();
            m.MenuItems.AddRange(GetViewMenuItems());
        }

        /// <summary>
        /// The Columns submenu is built only when a symbol is loaded, and is disabled otherwise.
        /// Items are added in the order of ColumnNames, so each item's Index equals its column
        /// index, which OnMenuColumn relies on. The price column, named "Price" or "Value", cannot
        /// be hidden.
        /// </summary>
        private MenuItem[] GetViewMenuItems()
        {
            MenuItem gotoItem = new MenuItem("Go to Date/Time", new System.EventHandler(OnMenuGotoTime));

            MenuItem sortMenu = new MenuItem("Sort");
            MenuItem sortAscend = new MenuItem("Ascending by Time", new System.EventHandler(this.OnMenuSortAscending));
            MenuItem sortDescending = new MenuItem("Descending by Time", new System.EventHandler(this.OnMenuSortDescending));
            if (myTimeSeriesDisplayControl.SortAscending)
            {
                sortAscend.Checked = true;
            }
            else
            {
                sortDescending.Checked = true;
            }
            sortMenu.MenuItems.AddRange(new MenuItem[] { sortAscend, sortDescending });

            MenuItem columnsMenu = new MenuItem("Columns");
            columnsMenu.Enabled = false;
            if (mySymbol != null)
            {
                columnsMenu.Enabled = true;
                string[] names = myTimeSeriesDisplayControl.ColumnNames;
                bool[] visible = myTimeSeriesDisplayControl.ColumnVisibilities;
                for (int i = 0; i < names.Length; ++i)
                {
                    MenuItem m = new MenuItem(names[i], new System.EventHandler(OnMenuColumn));
                    m.Checked = visible[i];
                    if (names[i] == "Price" || names[i] == "Value")
                    {
                        m.Enabled = false;
                    }
                    columnsMenu.MenuItems.Add(m);
                }
            }

            MenuItem displaySettings = new MenuItem("Display Settings...", new System.EventHandler(OnMenuProperties));
            return new MenuItem[] { gotoItem, sortMenu, columnsMenu, displaySettings };
        }

        private void OnFilterMenuPopup(object sender, EventArgs e)
        {
            MenuItem m = (MenuItem)sender;
            m.MenuItems.Clear();
            m.MenuItems.AddRange(GetFilterMenuItems());
        }

        /// <summary>
        /// Show-only and Highlight behave as a radio pair driven by ShowAllData. Clear is enabled
        /// only while a filter is active.
        /// </summary>
        private MenuItem[] GetFilterMenuItems()
        {
            MenuItem filterSettings = new MenuItem("Set Filter", new System.EventHandler(OnMenuSetFilter));
            filterSettings.Checked = myFilterData.IsActive;
            MenuItem filterClear = new MenuItem("Clear Filter", new System.EventHandler(OnMenuClearFilter));
            filterClear.Enabled = myFilterData.IsActive;
            MenuItem filterFiltered = new MenuItem("Show filtered data only", new System.EventHandler(OnMenuShowFiltered));
            MenuItem filterAll = new MenuItem("Highlight filtered data", new System.EventHandler(OnMenuShowAll));
            if (myFilterData.ShowAllData)
            {
                filterAll.Checked = true;
            }
            else
            {
                filterFiltered.Checked = true;
            }
            return new MenuItem[] { filterSettings, filterClear, filterFiltered, filterAll };
        }

        /// <summary>
        /// Export needs a loaded symbol. OnMenuExportData reads mySymbol without checking it, and
        /// relies on this item being disabled when there is none.
        /// </summary>
        private MenuItem[] GetExportMenuItems()
        {
            MenuItem dataItem = new MenuItem("Data", new System.EventHandler(OnMenuExportData));
            if (mySymbol == null)
            {
                dataItem.Enabled = false;
            }
            return new MenuItem[] { dataItem };
        }

        /// <summary>
        /// The paste item is named after the first symbol on the clipboard, and is disabled when
        /// the clipboard holds no symbol names or the first name is null.
        /// </summary>
        private MenuItem getPasteMenuItem()
        {
            MenuItem pasteItem = new MenuItem("Paste Symbol", new System.EventHandler(OnMenuPaste));
            if (ClipboardSupport.AreSymbolNamesInClipboard())
            {
                IDataObject dao = ClipboardWrapper.GetDataObject();
                DESymbols symbols = (DESymbols)dao.GetData(DEFormats.DESymbolFormat);
                string symbolName = symbols[0].Symbol;
                if (symbolName != null)
                {
                    pasteItem.Text = "Paste " + symbolName;
                }
                else
                {
                    pasteItem.Enabled = false;
                }
            }
            else
            {
                pasteItem.Enabled = false;
            }
            return pasteItem;
        }

        private MenuItem[] GetEditMenuItems()
        {
            MenuItem copyItem = new MenuItem("Copy To Clipboard...", new System.EventHandler(OnMenuCopy));
            if (mySymbol == null)
            {
                copyItem.Enabled = false;
            }
            MenuItem pasteItem = getPasteMenuItem();
            return new MenuItem[] { pasteItem, new MenuItem("-"), copyItem };
        }

        /// <summary>
        /// Builds the grid's context menu with copy, paste, filter, sort, columns, the shared form
        /// items and display settings, separated by dividers. Without a symbol, the Columns submenu
        /// is left out entirely instead of being disabled as in the View menu. A separator is added
        /// before the shared items only when there are some.
        /// </summary>
        private MenuItem[] GetPopupMenuItems()
        {
            MenuItem copyItem = new MenuItem("Copy To Clipboard...", new System.EventHandler(OnMenuCopy));
            if (mySymbol == null)
            {
                copyItem.Enabled = false;
            }
            MenuItem pasteItem = getPasteMenuItem();

            MenuItem gotoItem = new MenuItem("Go to Date/Time", new System.EventHandler(OnMenuGotoTime));

            MenuItem filterMenu = new MenuItem("Filter");
            filterMenu.Checked = myFilterData.IsActive;
            MenuItem filterSettings = new MenuItem("Set Filter", new System.EventHandler(OnMenuSetFilter));
            MenuItem filterClear = new MenuItem("Clear Filter", new System.EventHandler(OnMenuClearFilter));
            filterClear.Enabled = myFilterData.IsActive;
            MenuItem filterFiltered = new MenuItem("Show filtered data only", new System.EventHandler(OnMenuShowFiltered));
            MenuItem filterAll = new MenuItem("Highlight filtered data", new System.EventHandler(OnMenuShowAll));
            if (myFilterData.ShowAllData)
            {
                filterAll.Checked = true;
            }
            else
            {
                filterFiltered.Checked = true;
            }
            filterMenu.MenuItems.AddRange(new MenuItem[] { filterSettings, filterClear, filterFiltered, filterAll });

            MenuItem sortMenu = new MenuItem("Sort");
            MenuItem sortAscend = new MenuItem("Ascending by Time", new System.EventHandler(this.OnMenuSortAscending));
            MenuItem sortDescending = new MenuItem("Descending by Time", new System.EventHandler(this.OnMenuSortDescending));
            if (myTimeSeriesDisplayControl.SortAscending)
            {
                sortAscend.Checked = true;
            }
            else
            {
                sortDescending.Checked = true;
            }
            sortMenu.MenuItems.AddRange(new MenuItem[] { sortAscend, sortDescending });

            MenuItem columnsMenu = null;
            if (mySymbol != null)
            {
                columnsMenu = new MenuItem("Columns");
                string[] names = myTimeSeriesDisplayControl.ColumnNames;
                bool[] visible = myTimeSeriesDisplayControl.ColumnVisibilities;
                for (int i = 0; i < names.Length; ++i)
                {
                    MenuItem m = new MenuItem(names[i], new System.EventHandler(OnMenuColumn));
                    m.Checked = visible[i];
                    if (names[i] == "Price" || names[i] == "Value")
                    {
                        m.Enabled = false;
                    }
                    columnsMenu.MenuItems.Add(m);
                }
            }

            MenuItem displaySettings = new MenuItem("Display Settings...", new System.EventHandler(OnMenuProperties));
            MenuItem[] genericItems = AvalancheFormMenuItems.Get(this);
            ArrayList menuArray = new ArrayList();
            menuArray.AddRange(new MenuItem[] { copyItem, new MenuItem("-"), pasteItem, new MenuItem("-"), filterMenu, sortMenu });
            if (columnsMenu != null)
                menuArray.Add(columnsMenu);
            if (genericItems.Length > 0)
            {
                menuArray.Add(new MenuItem("-"));
                menuArray.AddRange(genericItems);
            }
            menuArray.Add(new MenuItem("-"));
            menuArray.Add(displaySettings);
            return (MenuItem[])menuArray.ToArray(typeof(MenuItem));
        }

        /// <summary>
        /// Opens the go-to dialog preset to the grid's time. Choosing "last" acts only when the
        /// grid is not already on the newest row. Otherwise the chosen time is applied through an
        /// undoable GotoTimeAction.
        /// </summary>
        private void OnMenuGotoTime(object sender, System.EventArgs e)
        {
            using (TimeAndSalesGotoTime dlg = new TimeAndSalesGotoTime())
            {
                dlg.Value = myTimeSeriesDisplayControl.Time;
                if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    if (dlg.rbLast.Checked && !myTimeSeriesDisplayControl.IsOnLastBar)
                        UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, true, myTimeSeriesDisplayControl.Time));
                    else if (!dlg.rbLast.Checked)
                        UndoBuffer.Get.Execute(new GotoTimeAction(myTimeSeriesDisplayControl, false, dlg.Value));
                }
            }
        }

        /// <summary>
        /// Undoable hiding of one column by index. Like the other nested actions here, both Perform
        /// methods return the same object, so a single instance carries the change in both
        /// directions.
        /// </summary>
        [Serializable]
        private class HideColumnAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeSeriesTabularDisplayControl myTstdControl;
            private int myColIndex;

            public HideColumnAction(TimeSeriesTabularDisplayControl tstdControl, int colIndex)
            {
                myTstdControl = tstdControl;
                myColIndex = colIndex;
            }

            public string GetActionName()
            {
                return "Hide Column";
            }

            public UndoAction PerformUserAction()
            {
                myTstdControl.ShowColumn(myColIndex, false);
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myTstdControl.ShowColumn(myColIndex, true);
                return this;
            }
        }

        [Serializable]
        private class ShowColumnAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeSeriesTabularDisplayControl myTstdControl;
            private int myColIndex;

            public ShowColumnAction(TimeSeriesTabularDisplayControl tstdControl, int colIndex)
            {
                myTstdControl = tstdControl;
                myColIndex = colIndex;
            }

            public string GetActionName()
            {
                return "Show Column";
            }

            public UndoAction PerformUserAction()
            {
                myTstdControl.ShowColumn(myColIndex, true);
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myTstdControl.ShowColumn(myColIndex, false);
                return this;
            }
        }
        
        /// <summary>
        /// Changes template-wide display settings rather than one form's, so both doing and undoing
        /// re-apply the settings to every open form. Both property sets are cloned on construction
        /// and again on every apply, so later edits to any copy cannot change what is restored.
        /// </summary>
        [Serializable]
        private class ChangeDisplaySettingsAction : UserAction, UndoAction
        {
            private STimeAndSalesData myNewProps;
            private STimeAndSalesData myOldProps;

            public ChangeDisplaySettingsAction(STimeAndSalesData oldprops, STimeAndSalesData newprops)
            {
                myNewProps = newprops.Clone();
                myOldProps = oldprops.Clone();
            }

            public string GetActionName()
            {
                return "Time & Sales Display Settings";
            }

            public UndoAction PerformUserAction()
            {
                TimeAndSalesTemplate.Instance.FormProperties = myNewProps.Clone();
                ApplyPropertiesToAll();
                return this;
            }

            public UserAction PerformUndoAction()
            {
                TimeAndSalesTemplate.Instance.FormProperties = myOldProps.Clone();
                ApplyPropertiesToAll();
                return this;
            }
        }

        /// <summary>
        /// Captures the filter in force at construction time as the undo state. Both directions
        /// call Resubscribe, because the filter can change which server-side filter the Symbol is
        /// created with, and then refresh the caption.
        /// </summary>
        [Serializable]
        private class ChangeFilterAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeAndSalesForm myTSForm;
            STimeAndSalesFilterData myNewFilter;
            STimeAndSalesFilterData myOldFilter;

            public ChangeFilterAction(TimeAndSalesForm tsForm, STimeAndSalesFilterData filterData)
            {
                myTSForm = tsForm;
                myNewFilter = filterData;
                myOldFilter = myTSForm.myFilterData;
            }

            public string GetActionName()
            {
                return "Change Filter";
            }

            public UndoAction PerformUserAction()
            {
                myTSForm.myFilterData = myNewFilter;
                myTSForm.Resubscribe();
                myTSForm.UpdateCaption();
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myTSForm.myFilterData = myOldFilter;
                myTSForm.Resubscribe();
                myTSForm.UpdateCaption();
                return this;
            }
        }

        /// <summary>
        /// Clearing installs a newly constructed STimeAndSalesFilterData, not the CreateDefault
        /// value the form starts with. Undo puts back the filter captured at construction.
        /// </summary>
        [Serializable]
        private class ClearFilterAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeAndSalesForm myTSForm;
            STimeAndSalesFilterData myOldFilter;

            public ClearFilterAction(TimeAndSalesForm tsForm)
            {
                myTSForm = tsForm;
                myOldFilter = myTSForm.myFilterData;
            }

            public string GetActionName()
            {
                return "Clear Filter";
            }

            public UndoAction PerformUserAction()
            {
                myTSForm.myFilterData = new STimeAndSalesFilterData();
                myTSForm.Resubscribe();
                myTSForm.UpdateCaption();
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myTSForm.myFilterData = myOldFilter;
                myTSForm.Resubscribe();
                myTSForm.UpdateCaption();
                return this;
            }
        }

        /// <summary>
        /// Switches to hiding excluded rows, and undo switches back to highlighting them.
        /// Resubscribe is needed because CreateServerFilter asks for a server-side filter only when
        /// ShowAllData is false. Undo assumes highlighting was on, which OnMenuShowFiltered ensures
        /// before executing this.
        /// </summary>
        [Serializable]
        private class ShowFilteredOnlyAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeAndSalesForm myTSForm;

            public ShowFilteredOnlyAction(TimeAndSalesForm tsForm)
            {
                myTSForm = tsForm;
            }

            public string GetActionName()
            {
                return "Show Filtered Data Only";
            }

            public UndoAction PerformUserAction()
            {
                myTSForm.myFilterData.ShowAllData = false;
                myTSForm.Resubscribe();
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myTSForm.myFilterData.ShowAllData = true;
                myTSForm.Resubscribe();
                return this;
            }
        }

        [Serializable]
        private class ShowAllDataAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeAndSalesForm myTSForm;

            public ShowAllDataAction(TimeAndSalesForm tsForm)
            {
                myTSForm = tsForm;
            }

            public string GetActionName()
            {
                return "Show All Data";
            }

            public UndoAction PerformUserAction()
            {
                myTSForm.myFilterData.ShowAllData = true;
                myTSForm.Resubscribe();
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myTSForm.myFilterData.ShowAllData = false;
                myTSForm.Resubscribe();
                return this;
            }
        }

        /// <summary>
        /// The undo simply sets the opposite order. The menu handler executes this action only when
        /// the grid is currently descending.
        /// </summary>
        [Serializable]
        private class SortAscendingAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeSeriesTabularDisplayControl myTStdControl;

            public SortAscendingAction(TimeSeriesTabularDisplayControl tstdControl)
            {
                myTStdControl = tstdControl;
            }

            public string GetActionName()
            {
                return "Sort Ascending";
            }

            public UndoAction PerformUserAction()
            {
                myTStdControl.SortAscending = true;
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myTStdControl.SortAscending = false;
                return this;
            }
        }

        [Serializable]
        private class SortDescendingAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeSeriesTabularDisplayControl myTStdControl;
            public SortDescendingAction(TimeSeriesTabularDisplayControl tstdControl)
            {
                myTStdControl = tstdControl;
            }

            public string GetActionName()
            {
                return "Sort Descending";
            }

            public UndoAction PerformUserAction()
            {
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
        /// Records the grid's position when the action is constructed, before it runs, so undo can
        /// return there. A last-bar target, old or new, is restored with GotoLastTime and ignores
        /// the stored time.
        /// </summary>
        [Serializable]
        private class GotoTimeAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeSeriesTabularDisplayControl myTStdControl;
            private bool myOldLastBar;
            private DateTime myOldTime;
            private bool myNewLastBar;
            private DateTime myNewTime;

            public GotoTimeAction(TimeSeriesTabularDisplayControl tstdControl, bool gotoLast, DateTime newtime)
            {
                myTStdControl = tstdControl;
                myOldLastBar = myTStdControl.IsOnLastBar;
                myOldTime = myTStdControl.Time;
                myNewLastBar = gotoLast;
                myNewTime = newtime;
            }

            public string GetActionName()
            {
                return "Go to Date/Time";
            }

            public UndoAction PerformUserAction()
            {
                if (myNewLastBar)
                {
                    myTStdControl.GotoLastTime();
                }
                else
                {
                    myTStdControl.Time = myNewTime;
                }
                return this;
            }

            public UserAction PerformUndoAction()
            {
                if (myOldLastBar)
                {
                    myTStdControl.GotoLastTime();
                }
                else
                {
                    myTStdControl.Time = myOldTime;
                }
                return this;
            }
        }

        /// <summary>
        /// Replaces the loaded symbol. The new Symbol is first created without a filter to learn
        /// whether it is quotes-only. When switching from a symbol that was not quotes-only to one
        /// that is, a trades-only type filter (Trade on, Bid and Ask off) is turned off, and the
        /// action name gains " and Filter". The Symbol is then recreated with a server filter if
        /// one applies, and the grid keeps its current columns while getting the new data.
        /// </summary>
        [Serializable]
        private class ChangeSymbolAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeAndSalesForm myTSForm;
            private string myNewSymbol;
            private string myOldSymbol;
            private bool myChangedFilterForQuotesOnlySymbol = false;

            public ChangeSymbolAction(TimeAndSalesForm tsForm, string oldsymbol, string newsymbol)
            {
                myTSForm = tsForm;
                myNewSymbol = newsymbol;
                myOldSymbol = oldsymbol;
            }

            public string GetActionName()
            {
                return "Change Symbol" + (myChangedFilterForQuotesOnlySymbol ? " and Filter" : "");
            }

            public UndoAction PerformUserAction()
            {
                bool oldSymbolQuotesOnly = false;
                if (myTSForm.mySymbol != null)
                {
                    oldSymbolQuotesOnly = myTSForm.mySymbol.IsQuotesOnlySymbol;
                    myTSForm.mySymbol.Dispose();
                }
                myTSForm.mySymbol = new Symbol(myTSForm.LocalKit ,new SymbolName(myNewSymbol), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate));
                // A form with no previous symbol counts as "not quotes-only", so the first load of
                // a quotes-only symbol can also turn the type filter off.
                if (!oldSymbolQuotesOnly && myTSForm.mySymbol.IsQuotesOnlySymbol)
                {
                    if (myTSForm.myFilterData.FilterByType && myTSForm.myFilterData.FilterByTypeTrade && !myTSForm.myFilterData.FilterByTypeBid && !myTSForm.myFilterData.FilterByTypeAsk)
                    {
                        myTSForm.myFilterData.FilterByType = false;
                        myChangedFilterForQuotesOnlySymbol = true;
                    }
                }
                // When a server filter applies, the probe Symbol is disposed and a second one is
                // created with the filter. When none applies, the probe Symbol is kept as it is.
                TimeSeriesFilter filter = CreateServerFilter(myTSForm.myFilterData);
                if (filter != null)
                {
                    myTSForm.mySymbol.Dispose();
                    myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, new SymbolName(myNewSymbol), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate, filter));
                }
                myTSForm.mySymbol.NameChanged = new VoidFunction(myTSForm.UpdateCaption);
                myTSForm.myTimeSeriesDisplayControl.SetFieldsAndDataSource(myTSForm.myTimeSeriesDisplayControl.Fields, myTSForm.myTimeSeriesDisplayControl.ColumnVisibilities, myTSForm.mySymbol.GetTimeSeries(), myTSForm.mySymbol.GetFormatDef(), myTSForm.mySymbol.GetTimeZoneOffset());
                myTSForm.SetSymbolText(myNewSymbol);
                myTSForm.UpdateCaption();
                myTSForm.UpdateToolbarEnablements();
                myTSForm.mySymbolEntryTextBox.SelectAll();
                return this;
            }

            /// <summary>
            /// Reloads the old symbol the same way and turns the type filter back on if
            /// PerformUserAction turned it off. The Bid, Ask and Trade settings were never changed,
            /// so the original trades-only filter returns.
            /// </summary>
            public UserAction PerformUndoAction()
            {
                if (myTSForm.mySymbol != null)
                {
                    myTSForm.mySymbol.Dispose();
                }
                myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, new SymbolName(myOldSymbol), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate));
                if (myChangedFilterForQuotesOnlySymbol)
                {
                    myTSForm.myFilterData.FilterByType = true;
                }
                TimeSeriesFilter filter = CreateServerFilter(myTSForm.myFilterData);
                if (filter != null)
                {
                    myTSForm.mySymbol.Dispose();
                    myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, new SymbolName(myOldSymbol), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate, filter));
                }
                myTSForm.mySymbol.NameChanged = new VoidFunction(myTSForm.UpdateCaption);
                myTSForm.myTimeSeriesDisplayControl.SetFieldsAndDataSource(myTSForm.myTimeSeriesDisplayControl.Fields, myTSForm.myTimeSeriesDisplayControl.ColumnVisibilities, myTSForm.mySymbol.GetTimeSeries(), myTSForm.mySymbol.GetFormatDef(), myTSForm.mySymbol.GetTimeZoneOffset());
                myTSForm.SetSymbolText(myOldSymbol);
                myTSForm.UpdateCaption();
                myTSForm.UpdateToolbarEnablements();
                myTSForm.mySymbolEntryTextBox.SelectAll();
                return this;
            }
        }

        /// <summary>
        /// Loads the first symbol into an empty form. PerformUserAction matches ChangeSymbolAction.
        /// Undo returns the form to its empty state: the grid gets the full schema with all nine
        /// columns visible, including the three normally hidden, and no data source. The Symbol is
        /// disposed and cleared, and the entry box emptied.
        /// </summary>
        [Serializable]
        private class SetSymbolAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeAndSalesForm myTSForm;
            private string mySymbol;
            private bool myChangedFilterForQuotesOnlySymbol = false;

            public SetSymbolAction(TimeAndSalesForm tsForm, string symbol)
            {
                myTSForm = tsForm;
                mySymbol = symbol;
            }

            public string GetActionName()
            {
                return "Set Symbol" + (myChangedFilterForQuotesOnlySymbol ? " and Filter" : "");
            }

            public UndoAction PerformUserAction()
            {
                bool oldSymbolQuotesOnly = false;
                if(myTSForm.mySymbol != null)
                {
                    oldSymbolQuotesOnly = myTSForm.mySymbol.IsQuotesOnlySymbol;
                    myTSForm.mySymbol.Dispose();
                }
                myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, new SymbolName(mySymbol), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate));
                if (!oldSymbolQuotesOnly && myTSForm.mySymbol.IsQuotesOnlySymbol)
                {
                    if (myTSForm.myFilterData.FilterByType && myTSForm.myFilterData.FilterByTypeTrade && !myTSForm.myFilterData.FilterByTypeBid && !myTSForm.myFilterData.FilterByTypeAsk)
                    {
                        myTSForm.myFilterData.FilterByType = false;
                        myChangedFilterForQuotesOnlySymbol = true;
                    }
                }
                TimeSeriesFilter filter = CreateServerFilter(myTSForm.myFilterData);
                if (filter != null)
                {
                    myTSForm.mySymbol.Dispose();
                    myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, new SymbolName(mySymbol), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate, filter));
                }
                myTSForm.mySymbol.NameChanged = new VoidFunction(myTSForm.UpdateCaption);
                myTSForm.myTimeSeriesDisplayControl.SetFieldsAndDataSource(myTSForm.myTimeSeriesDisplayControl.Fields, myTSForm.myTimeSeriesDisplayControl.ColumnVisibilities, myTSForm.mySymbol.GetTimeSeries(), myTSForm.mySymbol.GetFormatDef(), myTSForm.mySymbol.GetTimeZoneOffset());
                myTSForm.SetSymbolText(mySymbol);
                myTSForm.UpdateCaption();
                myTSForm.UpdateToolbarEnablements();
                myTSForm.mySymbolEntryTextBox.SelectAll();
                return this;
            }

            public UserAction PerformUndoAction()
            {
                bool[] visibilities = new bool[ourFields.Length];
                for (int i = 0; i < visibilities.Length; i++)
                    visibilities[i] = true;
                myTSForm.myTimeSeriesDisplayControl.SetFieldsAndDataSource(ourFields, visibilities, null, null, null);
                if (myTSForm.mySymbol != null)
                {
                    myTSForm.mySymbol.Dispose();
                    myTSForm.mySymbol = null;
                }
                if (myChangedFilterForQuotesOnlySymbol)
                {
                    myTSForm.myFilterData.FilterByType = true;
                }
                myTSForm.SetSymbolText("");
                myTSForm.UpdateCaption();
                myTSForm.UpdateToolbarEnablements();
                myTSForm.mySymbolEntryTextBox.SelectAll();
                return this;
            }
        }

        /// <summary>
        /// Installs or removes a date and time window. The action name describes the transition:
        /// first window, back to live data, or a different window. Both directions remove the
        /// current transient template, register the target entry under a new key, update the entry
        /// boxes and, when a symbol is loaded, rebuild it with the target template and current
        /// filter. With no symbol loaded, only the template state and the boxes change.
        /// </summary>
        [Serializable]
        private class ChangeTimeTemplateAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly()]
            private TimeAndSalesForm myTSForm;
            private TimeTemplateEntry myNewTTEntry;
            private TimeTemplateEntry myOldTTEntry;
            private string myActionName;

            public ChangeTimeTemplateAction(TimeAndSalesForm tsForm, TimeTemplateEntry newTTEntry)
            {
                myTSForm = tsForm;
                myNewTTEntry = newTTEntry;
                myOldTTEntry = myTSForm.myTimeTemplateEntry;
                if (myOldTTEntry == null)
                {
                    myActionName = "Go To Date/Time";
                }
                else
                {
                    if (myNewTTEntry == null)
                    {
                        myActionName = "Go To Last Date/Time";
                    }
                    else
                    {
                        myActionName = "Go To New Date/Time";
                    }
                }
            }

            public string GetActionName()
            {
                return myActionName;
            }

            public UndoAction PerformUserAction()
            {
                if (myTSForm.myTimeTemplate != null)
                {
                    TimeTemplatesManager.Instance.RemoveTransientTimeTemplate(myTSForm.myTimeTemplate);
                    myTSForm.myTimeTemplate = null;
                    myTSForm.myTimeTemplateEntry = null;
                }
                if (myNewTTEntry != null)
                {
                    myTSForm.myTimeTemplate = TimeTemplatesManager.Instance.AddTransientTimeTemplate(myNewTTEntry);
                    myTSForm.myTimeTemplateEntry = myNewTTEntry;
                }
                myTSForm.SetDateTimeText(myNewTTEntry);
                if (myTSForm.mySymbol != null)
                {
                    SymbolName symbol = myTSForm.mySymbol.SymbolName;
                    myTSForm.mySymbol.Dispose();
                    myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, symbol, new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate));
                    TimeSeriesFilter filter = CreateServerFilter(myTSForm.myFilterData);
                    if (filter != null)
                    {
                        myTSForm.mySymbol.Dispose();
                        myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, symbol, new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate, filter));
                    }
                    myTSForm.mySymbol.NameChanged = new VoidFunction(myTSForm.UpdateCaption);
                    myTSForm.myTimeSeriesDisplayControl.SetFieldsAndDataSource(myTSForm.myTimeSeriesDisplayControl.Fields, myTSForm.myTimeSeriesDisplayControl.ColumnVisibilities, myTSForm.mySymbol.GetTimeSeries(), myTSForm.mySymbol.GetFormatDef(), myTSForm.mySymbol.GetTimeZoneOffset());
                    myTSForm.UpdateCaption();
                    myTSForm.UpdateToolbarEnablements();
                }
                return this;
            }

            public UserAction PerformUndoAction()
            {
                if (myTSForm.myTimeTemplate != null)
                {
                    TimeTemplatesManager.Instance.RemoveTransientTimeTemplate(myTSForm.myTimeTemplate);
                    myTSForm.myTimeTemplate = null;
                    myTSForm.myTimeTemplateEntry = null;
                }
                if (myOldTTEntry != null)
                {
                    myTSForm.myTimeTemplate = TimeTemplatesManager.Instance.AddTransientTimeTemplate(myOldTTEntry);
                    myTSForm.myTimeTemplateEntry = myOldTTEntry;
                }
                myTSForm.SetDateTimeText(myOldTTEntry);
                if (myTSForm.mySymbol != null)
                {
                    SymbolName symbol = myTSForm.mySymbol.SymbolName;
                    myTSForm.mySymbol.Dispose();
                    myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, symbol, new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate));
                    TimeSeriesFilter filter = CreateServerFilter(myTSForm.myFilterData);
                    if (filter != null)
                    {
                        myTSForm.mySymbol.Dispose();
                        myTSForm.mySymbol = new Symbol(myTSForm.LocalKit, symbol, new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTSForm.myTimeTemplate, filter));
                    }
                    myTSForm.mySymbol.NameChanged = new VoidFunction(myTSForm.UpdateCaption);
                    myTSForm.myTimeSeriesDisplayControl.SetFieldsAndDataSource(myTSForm.myTimeSeriesDisplayControl.Fields, myTSForm.myTimeSeriesDisplayControl.ColumnVisibilities, myTSForm.mySymbol.GetTimeSeries(), myTSForm.mySymbol.GetFormatDef(), myTSForm.mySymbol.GetTimeZoneOffset());
                    myTSForm.UpdateCaption();
                    myTSForm.UpdateToolbarEnablements();
                }
                return this;
            }
        }
        #endregion

        /// <summary>
        /// Guards like this one keep actions that would change nothing out of the undo history. The
        /// undo methods of the show and sort actions also depend on these guards to know the
        /// previous state.
        /// </summary>
        private void OnMenuShowFiltered(object sender, System.EventArgs e)
        {
            if (!myFilterData.ShowAllData) return;

            UndoBuffer.Get.Execute(new ShowFilteredOnlyAction(this));
        }

        private void OnMenuShowAll(object sender, System.EventArgs e)
        {
            if (myFilterData.ShowAllData) return;

            UndoBuffer.Get.Execute(new ShowAllDataAction(this));
        }

        private void OnMenuSetFilter(object sender, System.EventArgs e)
        {
            using (TimeAndSalesFilter dlg = new TimeAndSalesFilter())
            {
                if (mySymbol != null)
                {
                    dlg.SetFormatDef(mySymbol.GetFormatDef().FormatDef);
                }
                dlg.setData(myFilterData);
                if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    if (myFilterData.Equals(dlg.getData()))
                    {
                        return;
                    }
                    UndoBuffer.Get.Execute(new ChangeFilterAction(this, dlg.getData()));
                }
            }
        }

        private void OnMenuClearFilter(object sender, System.EventArgs e)
        {
            if (!myFilterData.IsActive) return;

            UndoBuffer.Get.Execute(new ClearFilterAction(this));
        }

        private void OnMenuSortAscending(object sender, System.EventArgs e)
        {
            if (myTimeSeriesDisplayControl.SortAscending) return;

            UndoBuffer.Get.Execute(new SortAscendingAction(myTimeSeriesDisplayControl));
        }

        private void OnMenuSortDescending(object sender, System.EventArgs e)
        {
            if (!myTimeSeriesDisplayControl.SortAscending) return;

            UndoBuffer.Get.Execute(new SortDescendingAction(myTimeSeriesDisplayControl));
        }

        /// <summary>
        /// Uses the item's position in the Columns submenu as the column index, which matches
        /// because the submenu is built in column order. A checked item hides its column and an
        /// unchecked one shows it.
        /// </summary>
        private void OnMenuColumn(object sender, System.EventArgs e)
        {
            MenuItem m = (MenuItem)sender;
            if (m == null) return;

            if (m.Checked)
            {
                UndoBuffer.Get.Execute(new HideColumnAction(myTimeSeriesDisplayControl, m.Index));
            }
            else
            {
                UndoBuffer.Get.Execute(new ShowColumnAction(myTimeSeriesDisplayControl, m.Index));
            }
        }

        /// <summary>
        /// A clipboard access failure is reported through the shared data-exchange error dialog
        /// instead of propagating.
        /// </summary>
        private void OnMenuPaste(object sender, System.EventArgs e)
        {
            try
            {
                IDataObject dao = ClipboardWrapper.GetDataObject();
                executeDropOrPaste(dao, false);
            }
            catch (ClipboardException)
            {
                DataExchangeExceptionDialog.Execute(this);
            }
        }

        /// <summary>
        /// Copies rows to the clipboard as tab-separated text. The dialog is prefilled from this
        /// form's copy defaults, and on OK the choices are saved and pushed to all forms when they
        /// differ from the template. A progress dialog downloads the requested range. The rows are
        /// then walked from newest to oldest, skipping any row FilterData excludes, even in
        /// highlight mode. Each row is formatted from the visible columns, the list is reversed
        /// unless "last record first" is set, and the reference counts are released.
        /// </summary>
        private void OnMenuCopy(object sender, System.EventArgs e)
        {
            using (TimeAndSalesExportData dlg = new TimeAndSalesExportData())
            {
                dlg.ShowTime = true;
                dlg.ShowFilename = false;
                dlg.Text = "Copy Time & Sales Data To Clipboard";
                dlg.chkDecimalOutput.Checked = myProps.DefCopyDataDecimal;
                dlg.chkFourDigitYears.Checked = myProps.DefCopyDataYYYY;
                dlg.chkLastRecordFirst.Checked = myProps.DefCopyDataLRF;
                dlg.udLastRecords.Value = myProps.DefCopyLastDataRows;
                dlg.udRecordsUntil.Value = myProps.DefCopyToDataRows;
                dlg.RangeOption = myProps.DefCopyDataOption;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    myProps.DefCopyDataDecimal = dlg.chkDecimalOutput.Checked;
                    myProps.DefCopyDataYYYY = dlg.chkFourDigitYears.Checked;
                    myProps.DefCopyDataLRF = dlg.chkLastRecordFirst.Checked;
                    myProps.DefCopyLastDataRows = (int)dlg.udLastRecords.Value;
                    myProps.DefCopyToDataRows = (int)dlg.udRecordsUntil.Value;
                    myProps.DefCopyDataOption = dlg.RangeOption;

                    //propogate the changes to all TimeAndSales forms (as per current behaviour)
                    if (!myProps.IsEqual(TimeAndSalesTemplate.Instance.FormProperties))
                    {
                        TimeAndSalesTemplate.Instance.FormProperties = myProps.Clone();
                        ApplyPropertiesToAll();
                    }

                    string sep = "\t";
                    // GetTimeSeries, GetFormatDef and GetTimeZoneOffset hand out references that
                    // are released with DecrementRefCount once the copy finishes.
                    TimeSeries ser = mySymbol.GetTimeSeries(); 
                    LiveFormatDef def = mySymbol.GetFormatDef(); 
                    TimeZoneOffset tzo = mySymbol.GetTimeZoneOffset();
                    CompositeStatus status = new CompositeStatus();
                    status.Add(ser, def, tzo);
                    TimeSeriesDownloadProgress dp;
                    // There are three range options: the newest N rows, N rows ending at a chosen
                    // time, or every row between two times. Dialog times are in the display zone
                    // and are converted to UTC with the offset in force at each time.
                    if (myProps.DefCopyDataOption == STimeAndSalesData.RangeOption.LastRecords)
                    {
                        dp = new TimeSeriesDownloadProgress("Time & Sales", ser, (int)dlg.udLastRecords.Value, status, new FilterDataDelegateType(FilterDisplayData));
                    }
                    else if (myProps.DefCopyDataOption == STimeAndSalesData.RangeOption.RecordsTo)
                    {
                        dp = new TimeSeriesDownloadProgress("Time & Sales", ser, Time.ToUTC(dlg.dtpUpTo.Value, tzo.GetOffsetFromUTC(dlg.dtpUpTo.Value), TimeDisplay.DefaultTimeDisplayZone), (int)dlg.udRecordsUntil.Value, status, new FilterDataDelegateType(FilterDisplayData));
                    }
                    else
                    {
                        dp = new TimeSeriesDownloadProgress("Time & Sales", ser, Time.ToUTC(dlg.dtpTo.Value, tzo.GetOffsetFromUTC(dlg.dtpTo.Value), TimeDisplay.DefaultTimeDisplayZone), Time.ToUTC(dlg.dtpFrom.Value, tzo.GetOffsetFromUTC(dlg.dtpFrom.Value), TimeDisplay.DefaultTimeDisplayZone), status, new FilterDataDelegateType(FilterDisplayData));
                    }
                    if (dp.ShowDialog(this) == DialogResult.OK)
                    {
                        TimeSeriesIterator it;
                        if (myProps.DefCopyDataOption == STimeAndSalesData.RangeOption.LastRecords)
                        {
                            // The iterator starts at the newest row at or before the range's end
                            // time and is decremented toward older rows.
                            it = ser.GetSmallerOrEqualIterator(ser.LastTime);
                        }
                        else if (myProps.DefCopyDataOption == STimeAndSalesData.RangeOption.RecordsTo)
                        {
                            it = ser.GetSmallerOrEqualIterator(Time.ToUTC(dlg.dtpUpTo.Value, tzo.GetOffsetFromUTC(dlg.dtpUpTo.Value), TimeDisplay.DefaultTimeDisplayZone));
                        }
                        else
                        {
                            it = ser.GetSmallerOrEqualIterator(Time.ToUTC(dlg.dtpTo.Value, tzo.GetOffsetFromUTC(dlg.dtpTo.Value), TimeDisplay.DefaultTimeDisplayZone));
                        }
                        string s;
                        // Adjusts the culture's short date pattern to the four-digit-year choice.
                        // With the box checked, "M/d/yy" becomes "M/d/yyyy". Unchecked, "M/d/yyyy"
                        // becomes "M/d/yy".
                        string spec = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                        if (myProps.DefCopyDataYYYY)
                        {
                            if (spec.IndexOf("yyyy") < 0)
                            {
                                spec = spec.Replace("yy", "yyyy");
                            }
                        }
                        else
                        {
                            spec = spec.Replace("yyyy", "yy");
                        }

                        ArrayList recordsReversed = new ArrayList();
                        StringBuilder sb = new StringBuilder();
                        if(dlg.RangeOption == STimeAndSalesData.RangeOption.LastRecords || dlg.RangeOption == STimeAndSalesData.RangeOption.RecordsTo)
                        {
                            int rowCount = 0;
                            s = "";
                            int recordsCount;
                            if (dlg.RangeOption == STimeAndSalesData.RangeOption.LastRecords)
                            {
                                recordsCount = (int)dlg.udLastRecords.Value;
                            }
                            else
                            {
                                recordsCount = (int)dlg.udRecordsUntil.Value;
                            }
                            TimeSeriesField[] fields = myTimeSeriesDisplayControl.VisibleFields;
                            // Stops after the requested number of copied rows or when the iterator
                            // reports it is at the head of the series.
                            while (rowCount < recordsCount && !it.IsAtHead())
                            {
                                // Excluded rows are stepped over without counting, so the count
                                // applies to rows actually copied.
                                if (FilterData(it)) { it.Decrement(); continue; }
                                sb.Length = 0;
                                for (int i = 0; i < fields.Length; ++i)
                                {
                                    if (fields[i].FieldType == typeof(double))
                                    {
                                        double v = it.ReadDoubleField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            // With "decimal output" checked and a symbol whose
                                            // format is not decimal, the raw double text is
                                            // written. Otherwise the symbol's own price format is
                                            // used.
                                            if (myProps.DefCopyDataDecimal && !def.FormatDef.IsDecimal)
                                            {
                                                s = v.ToString();
                                            }
                                            else
                                            {
                                                s = def.FormatDef.Format(new Price(v));
                                            }
                                        }
                                        else
                                        {
                                            // Undefined values become a single space, so the
                                            // column separators stay in place.
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(int))
                                    {
                                        int v = it.ReadIntField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(long))
                                    {
                                        long v = it.ReadLongField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(string))
                                    {
                                        s = (string)it.ReadField(fields[i]);
                                    }
                                    else if (fields[i].FieldType == typeof(DateTime))
                                    {
                                        // Date and time cells come from the row time converted to
                                        // the display zone, not from the field's stored value.
                                        DateTime t = it.Time;
                                        if(fields[i].Name == "DATE")
                                        {
                                            DateTime laT = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone);
                                            s = laT.ToString(spec);
                                        }
                                        else if (fields[i].Name == "TIME")
                                        {
                                            DateTime laT = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone);
                                            s = laT.ToString(TimeDisplay.DefaultShowAMPM ? "hh:mm:ss tt" : "HH:mm:ss");
                                        }
                                    }
                                    else
                                    {
                                        StringAlignment align = StringAlignment.Near;
                                        s = DisplayEnumsAndFlags(it, fields[i], ref align);
                                    }
                                    sb.Append(s);
                                    if (i != fields.Length - 1)
                                        sb.Append(sep);
                                }
                                recordsReversed.Add(sb.ToString());
                                it.Decrement();
                                ++rowCount;
                            }
                        }
                        else
                        {
                            // date/time operation
                            s = "";
                            TimeSeriesField[] fields = myTimeSeriesDisplayControl.VisibleFields;
                            DateTime toThisTime = Time.ToUTC(dlg.dtpFrom.Value, tzo.GetOffsetFromUTC(dlg.dtpFrom.Value), TimeDisplay.DefaultTimeDisplayZone);
                            // In the time-range mode there is no row limit. Rows are copied while
                            // their time is at or after the start of the range.
                            while (it.Time >= toThisTime && !it.IsAtHead())
                            {
                                if (FilterData(it)) { it.Decrement(); continue; }
                                sb.Length = 0;
                                for (int i = 0; i < fields.Length; ++i)
                                {
                                    if (fields[i].FieldType == typeof(double))
                                    {
                                        double v = it.ReadDoubleField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            if (myProps.DefCopyDataDecimal && !def.FormatDef.IsDecimal)
                                            {
                                                s = v.ToString();
                                            }
                                            else
                                            {
                                                s = def.FormatDef.Format(new Price(v));
                                            }
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(int))
                                    {
                                        int v = it.ReadIntField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(long))
                                    {
                                        long v = it.ReadLongField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(string))
                                    {
                                        s = (string)it.ReadField(fields[i]);
                                    }
                                    else if (fields[i].FieldType == typeof(DateTime))
                                    {
                                        DateTime t = it.Time;
                                        if (fields[i].Name == "DATE")
                                        {
                                            s = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone).ToString(spec);
                                        }
                                        else if (fields[i].Name == "TIME")
                                        {
                                            DateTime laT = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone);
                                            s = laT.ToString(TimeDisplay.DefaultShowAMPM ? "hh:mm:ss tt" : "HH:mm:ss");
                                        }
                                    }
                                    else
                                    {
                                        StringAlignment align = StringAlignment.Near;
                                        s = DisplayEnumsAndFlags(it, fields[i], ref align);
                                    }
                                    sb.Append(s);
                                    if (i != fields.Length - 1)
                                        sb.Append(sep);
                                }
                                recordsReversed.Add(sb.ToString());
                                it.Decrement();
                            }
                        }
                        StringBuilder finalSb = new StringBuilder();
                        // Rows were collected newest first. "Last record first" keeps that order,
                        // and otherwise the list is written in reverse, oldest first. Every row
                        // ends with CR LF.
                        if (myProps.DefCopyDataLRF)
                        {
                            for (int i = 0; i <= recordsReversed.Count - 1; i++)
                            {
                                finalSb.Append((string)recordsReversed[i] + "\r\n");
                            }
                        }
                        else
                        {
                            for (int i = recordsReversed.Count - 1; i >= 0; --i)
                            {
                                finalSb.Append((string)recordsReversed[i] + "\r\n");
                            }
                        }
                        // push the clipboard data
                        try
                        {
                            ClipboardWrapper.SetDataObject(finalSb.ToString(), true);
                        }
                        catch (ClipboardException)
                        {
                            DataExchangeExceptionDialog.Execute(this);
                        }
                    }
                    // The progress dialog and the three references are released whether or not the
                    // download completed.
                    dp.Dispose();
                    ser.DecrementRefCount();
                    def.DecrementRefCount();
                    tzo.DecrementRefCount();
                }
            }
        }

        /// <summary>
        /// Default export path: the given file name inside an Export folder under the user's
        /// workspaces folder.
        /// </summary>
        private static string ExportFilePath(string fileName)
        {
            return Path.Combine(GetUserDefaultExportFolder(), fileName);
        }

        private static string GetUserDefaultWorkspaceFolder()
        {
            // The workspaces folder sits under the user's Personal folder and is created if it is
            // missing, so the save dialog always starts in an existing directory.
            DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\My DalleZo Workspaces");
            if (!di.Exists)
            {
                di.Create();
            }
            return di.FullName;
        }

        private static string GetUserDefaultExportFolder()
        {
            DirectoryInfo di = new DirectoryInfo(GetUserDefaultWorkspaceFolder() + @"\Export");
            if (!di.Exists)
            {
                di.Create();
            }
            return di.FullName;
        }

        /// <summary>
        /// Exports rows to a file. The default file name is the caption with path-unsafe characters
        /// replaced, so "From 09:30" becomes "From 09-30". The chosen file type decides the
        /// separator and is remembered for next time. The export options are saved and propagated
        /// like the copy defaults, and rows are gathered the same way as for copying, skipping
        /// FilterData exclusions.
        /// </summary>
        private void OnMenuExportData(object sender, System.EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sdlg = new System.Windows.Forms.SaveFileDialog();
            sdlg.AddExtension = true;
            sdlg.CheckPathExists = true;
            sdlg.Filter = "Space Delimited (*.prn)|*.prn|Comma delimited (*.csv)|*.csv|Tab Delimited (*.txt)|*.txt";
            sdlg.OverwritePrompt = true;
            sdlg.Title = "Export Data As";
            sdlg.ValidateNames = true;
            string capt = this.Caption;
            capt = capt.Replace('/', '-');
            capt = capt.Replace('\\', '-');
            capt = capt.Replace(':', '-');
            capt = capt.Replace(';', '-');
            sdlg.FileName = ExportFilePath(capt);
            sdlg.FilterIndex = myProps.DefExportDataFilter;
            if (sdlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                myProps.DefExportDataFilter = sdlg.FilterIndex;
                TimeAndSalesExportData tsDlg = new TimeAndSalesExportData();
                tsDlg.ShowTime = true;
                tsDlg.laFilename.Text = Path.GetFileName(sdlg.FileName);
                tsDlg.chkDecimalOutput.Checked = myProps.DefExportDataDecimal;
                tsDlg.chkFourDigitYears.Checked = myProps.DefExportDataYYYY;
                tsDlg.chkLastRecordFirst.Checked = myProps.DefExportDataLRF;
                tsDlg.udLastRecords.Value = myProps.DefExportLastDataRows;
                tsDlg.udRecordsUntil.Value = myProps.DefExportToDataRows;
                tsDlg.RangeOption = myProps.DefExportDataOption;
                if (tsDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    myProps.DefExportDataDecimal = tsDlg.chkDecimalOutput.Checked;
                    myProps.DefExportDataYYYY = tsDlg.chkFourDigitYears.Checked;
                    myProps.DefExportDataLRF = tsDlg.chkLastRecordFirst.Checked;
                    myProps.DefExportLastDataRows = (int)tsDlg.udLastRecords.Value;
                    myProps.DefExportToDataRows = (int)tsDlg.udRecordsUntil.Value;
                    myProps.DefExportDataOption = tsDlg.RangeOption;

                    //propogate the changes to all TimeAndSales forms (as per current behaviour)
                    if (!myProps.IsEqual(TimeAndSalesTemplate.Instance.FormProperties))
                    {
                        TimeAndSalesTemplate.Instance.FormProperties = myProps.Clone();
                        ApplyPropertiesToAll();
                    }

                    System.IO.StreamWriter sw;
                    // When the file cannot be opened, a message is shown and the export ends
                    // before any data is downloaded.
                    try { sw = new System.IO.StreamWriter(sdlg.FileName); }
                    catch { System.Windows.Forms.MessageBox.Show(this, "Unable to open destination file"); return; }
                    string sep;
                    // FilterIndex is 1-based and follows the order of the Filter string. 1 gives a
                    // space, 2 gives comma plus space, and 3 gives a tab, with a space for any
                    // other value.
                    switch(sdlg.FilterIndex)
                    {
                        case 1: sep = " "; break;
                        case 2: sep = ", "; break;
                        case 3: sep = "\t"; break;
                        default:
                            sep = " "; break;
                    }
                    TimeSeries ser = mySymbol.GetTimeSeries(); 
                    LiveFormatDef def = mySymbol.GetFormatDef(); 
                    TimeZoneOffset tzo = mySymbol.GetTimeZoneOffset();
                    CompositeStatus status = new CompositeStatus();
                    status.Add(ser, def, tzo);
                    TimeSeriesDownloadProgress dp;
                    if (myProps.DefExportDataOption == STimeAndSalesData.RangeOption.LastRecords)
                    {
                        dp = new TimeSeriesDownloadProgress("Time & Sales", ser, (int)tsDlg.udLastRecords.Value, status, new FilterDataDelegateType(FilterDisplayData));
                    }
                    else if (myProps.DefExportDataOption == STimeAndSalesData.RangeOption.RecordsTo)
                    {
                        dp = new TimeSeriesDownloadProgress("Time & Sales", ser, Time.ToUTC(tsDlg.dtpUpTo.Value, tzo.GetOffsetFromUTC(tsDlg.dtpUpTo.Value), TimeDisplay.DefaultTimeDisplayZone), (int)tsDlg.udRecordsUntil.Value, status, new FilterDataDelegateType(FilterDisplayData));
                    }
                    else
                    {
                        dp = new TimeSeriesDownloadProgress("Time & Sales", ser, Time.ToUTC(tsDlg.dtpTo.Value, tzo.GetOffsetFromUTC(tsDlg.dtpTo.Value), TimeDisplay.DefaultTimeDisplayZone), Time.ToUTC(tsDlg.dtpFrom.Value, tzo.GetOffsetFromUTC(tsDlg.dtpFrom.Value), TimeDisplay.DefaultTimeDisplayZone), status, new FilterDataDelegateType(FilterDisplayData));
                    }
                    if (dp.ShowDialog(this) == DialogResult.OK)
                    {
                        TimeSeriesIterator it;
                        if (myProps.DefExportDataOption == STimeAndSalesData.RangeOption.LastRecords)
                        {
                            it = ser.GetSmallerOrEqualIterator(ser.LastTime);
                        }
                        else if (myProps.DefExportDataOption == STimeAndSalesData.RangeOption.RecordsTo)
                        {
                            it = ser.GetSmallerOrEqualIterator(Time.ToUTC(tsDlg.dtpUpTo.Value, tzo.GetOffsetFromUTC(tsDlg.dtpUpTo.Value), TimeDisplay.DefaultTimeDisplayZone));
                        }
                        else
                        {
                            it = ser.GetSmallerOrEqualIterator(Time.ToUTC(tsDlg.dtpTo.Value, tzo.GetOffsetFromUTC(tsDlg.dtpTo.Value), TimeDisplay.DefaultTimeDisplayZone));
                        }
                        string s;
                        string spec = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                        if (myProps.DefExportDataYYYY)
                        {
                            if (spec.IndexOf("yyyy") < 0)
                            {
                                spec = spec.Replace("yy", "yyyy");
                            }
                        }
                        else
                        {
                            spec = spec.Replace("yyyy", "yy");
                        }

                        ArrayList recordsReversed = new ArrayList();
                        StringBuilder sb = new StringBuilder();
                        if (tsDlg.RangeOption == STimeAndSalesData.RangeOption.LastRecords || tsDlg.RangeOption == STimeAndSalesData.RangeOption.RecordsTo)
                        {
                            int rowCount = 0;
                            s = "";
                            int recordsCount;
                            if (tsDlg.RangeOption == STimeAndSalesData.RangeOption.LastRecords)
                            {
                                recordsCount = (int)tsDlg.udLastRecords.Value;
                            }
                            else
                            {
                                recordsCount = (int)tsDlg.udRecordsUntil.Value;
                            }
                            TimeSeriesField[] fields = myTimeSeriesDisplayControl.VisibleFields;
                            while (rowCount < recordsCount && !it.IsAtHead())
                            {
                                if (FilterData(it)) { it.Decrement(); continue; }
                                sb.Length = 0;
                                for (int i = 0; i < fields.Length; ++i)
                                {
                                    if (fields[i].FieldType == typeof(double))
                                    {
                                        double v = it.ReadDoubleField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            if (myProps.DefExportDataDecimal && !def.FormatDef.IsDecimal)
                                            {
                                                s = v.ToString();
                                            }
                                            else
                                            {
                                                s = def.FormatDef.Format(new Price(v));
                                            }
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(int))
                                    {
                                        int v = it.ReadIntField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(long))
                                    {
                                        long v = it.ReadLongField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(string))
                                    {
                                        s = (string)it.ReadField(fields[i]);
                                    }
                                    else if (fields[i].FieldType == typeof(DateTime))
                                    {
                                        DateTime t = it.Time;
                                        if (fields[i].Name == "DATE")
                                        {
                                            DateTime laT = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone);
                                            s = laT.ToString(spec);
                                        }
                                        else if (fields[i].Name == "TIME")
                                        {
                                            DateTime laT = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone);
                                            s = laT.ToString(TimeDisplay.DefaultShowAMPM ? "hh:mm:ss tt" : "HH:mm:ss");
                                        }
                                    }
                                    else
                                    {
                                        StringAlignment align = StringAlignment.Near;
                                        s = DisplayEnumsAndFlags(it, fields[i], ref align);
                                    }
                                    sb.Append(s);
                                    if (i != fields.Length - 1)
                                        sb.Append(sep);
                                }
                                // With "last record first", each row is written as soon as it is
                                // formatted, newest first. Otherwise the rows are buffered and
                                // written in reverse after the loop.
                                if (myProps.DefExportDataLRF)
                                {
                                    sw.WriteLine(sb.ToString());
                                }
                                else
                                {
                                    recordsReversed.Add(sb.ToString());
                                }
                                it.Decrement();
                                ++rowCount;
                            }
                            if (!myProps.DefExportDataLRF)
                            {
                                for (int i = recordsReversed.Count - 1; i >= 0; --i)
                                {
                                    sw.WriteLine((string)recordsReversed[i]);
                                }
                            }
                        }
                        else
                        {
                            // date/time operation
                            s = "";
                            TimeSeriesField[] fields = myTimeSeriesDisplayControl.VisibleFields;
                            DateTime toThisTime = Time.ToUTC(tsDlg.dtpFrom.Value, tzo.GetOffsetFromUTC(tsDlg.dtpFrom.Value), TimeDisplay.DefaultTimeDisplayZone);
                            while (it.Time >= toThisTime && !it.IsAtHead())
                            {
                                if (FilterData(it)) { it.Decrement(); continue; }
                                sb.Length = 0;
                                for (int i = 0; i < fields.Length; ++i)
                                {
                                    if (fields[i].FieldType == typeof(double))
                                    {
                                        double v = it.ReadDoubleField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            if (myProps.DefExportDataDecimal && !def.FormatDef.IsDecimal)
                                            {
                                                s = v.ToString();
                                            }
                                            else
                                            {
                                                s = def.FormatDef.Format(new Price(v));
                                            }
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(int))
                                    {
                                        int v = it.ReadIntField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(long))
                                    {
                                        long v = it.ReadLongField(fields[i]);
                                        if (Value.IsDefined(v))
                                        {
                                            s = v.ToString();
                                        }
                                        else
                                        {
                                            s = " ";
                                        }
                                    }
                                    else if (fields[i].FieldType == typeof(string))
                                    {
                                        s = (string)it.ReadField(fields[i]);
                                    }
                                    else if (fields[i].FieldType == typeof(DateTime))
                                    {
                                        DateTime t = it.Time;
                                        if (fields[i].Name == "DATE")
                                        {
                                            s = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone).ToString(spec);
                                        }
                                        else if (fields[i].Name == "TIME")
                                        {
                                            DateTime laT = Time.FromUTC(t, tzo.GetOffsetFromUTC(t), TimeDisplay.DefaultTimeDisplayZone);
                                            s = laT.ToString(TimeDisplay.DefaultShowAMPM ? "hh:mm:ss tt" : "HH:mm:ss");
                                        }
                                    }
                                    else
                                    {
                                        StringAlignment align = StringAlignment.Near;
                                        s = DisplayEnumsAndFlags(it, fields[i], ref align);
                                    }
                                    sb.Append(s);
                                    if (i != fields.Length - 1)
                                        sb.Append(sep);
                                }
                                if (myProps.DefExportDataLRF)
                                {
                                    sw.WriteLine(sb.ToString());
                                }
                                else
                                {
                                    recordsReversed.Add(sb.ToString());
                                }
                                it.Decrement();
                            }
                            if (!myProps.DefExportDataLRF)
                            {
                                for (int i = recordsReversed.Count - 1; i >= 0; --i)
                                {
                                    sw.WriteLine((string)recordsReversed[i]);
                                }
                            }
                        }
                    }
                    // The writer is closed and the references released after the progress dialog,
                    // whether or not the download completed.
                    dp.Dispose();
                    sw.Close();
                    ser.DecrementRefCount();
                    def.DecrementRefCount();
                    tzo.DecrementRefCount();
                }
                tsDlg.Dispose();
            }
            sdlg.Dispose();
        }

        /// <summary>
        /// A form factory action that loads a symbol into a newly made form. It calls
        /// PerformUserAction directly, so the change is not recorded in the undo buffer. Forms of
        /// any other type and a null symbol are ignored.
        /// </summary>
        [Serializable]
        public class OnSetSymbol : AvalancheFormFactory.FormAction
        {
            string mySymbol;
            public OnSetSymbol(string symbol)
            {
                mySymbol = symbol;
            }

            public void Do(AvalancheForm form)
            {
                TimeAndSalesForm f = form as TimeAndSalesForm;
                if (f != null && mySymbol != null)
                {
                    UserAction action = new SetSymbolAction(f, mySymbol);
                    action.PerformUserAction();
                }
            }
        }

        /// <summary>
        /// The properties dialog's Apply button writes to the template immediately through
        /// OnApplyProperties. On OK, a change from the original settings is recorded as one
        /// undoable step. On Cancel after Apply, the applied settings stay in effect, and the step
        /// from the original settings to them is recorded so it can be undone.
        /// </summary>
        private void OnMenuProperties(object sender, System.EventArgs e)
        {
            using (TimeAndSalesProperties dlg = new TimeAndSalesProperties())
            {
                STimeAndSalesData oldProps = myProps.Clone();
                dlg.setData(myProps);
                dlg.btnApply.Click += new System.EventHandler(this.OnApplyProperties);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    if (!oldProps.IsEqual(dlg.getData()))
                        UndoBuffer.Get.Execute(new ChangeDisplaySettingsAction(oldProps, dlg.getData().Clone()));
                }
                else
                {
                    // undo changes
                    if (!oldProps.IsEqual(myProps)) UndoBuffer.Get.Execute(new ChangeDisplaySettingsAction(oldProps, myProps.Clone()));
                }
            }
        }

        /// <summary>
        /// The right-hand header post-increments the page number, so it should be requested once
        /// per printed page. BeginPrint starts the count at 1.
        /// </summary>
        public string PrintHeaderText(PrintHeaderTextPosition p)
        {
            switch (p)
            {
                case PrintHeaderTextPosition.Left:
                    return Caption;
                case PrintHeaderTextPosition.Right:
                    return "Page " + (myPrintPageNo++).ToString();
                default:
                    return "";
            }
        }

        public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
        {
            return (mySymbol != null);
        }

        /// <summary>
        /// Takes references to the symbol's series, format and time-zone objects, and converts the
        /// grid's display-zone time to UTC as the print starting point. Unless "print all" is set,
        /// the NumBars rows ending there are downloaded first. Cancelling the download releases the
        /// references and clears the series, which makes BeginPrint, PrintPage and EndPrint cancel.
        /// </summary>
        public void CreateSnapshot(WSPrintFlags wsPrintFlags)
        {
            if (mySymbol == null)
                return;
            myPrintSeries = mySymbol.GetTimeSeries(); 
            myPrintFormDef = mySymbol.GetFormatDef(); 
            myPrintTzo = mySymbol.GetTimeZoneOffset();
            CompositeStatus status = new CompositeStatus();
            status.Add(myPrintSeries, myPrintFormDef, myPrintTzo);
            myPrintBarTime = Time.ToUTC(myTimeSeriesDisplayControl.Time,myPrintTzo.GetOffsetFromUTC(myTimeSeriesDisplayControl.Time), TimeDisplay.DefaultTimeDisplayZone);
            if (!wsPrintFlags.IsPrintAll)
            {
                TimeSeriesDownloadProgress dp = new TimeSeriesDownloadProgress("Time & Sales", myPrintSeries, myPrintBarTime, myPrintOptions.NumBars, status, new FilterDataDelegateType(FilterDisplayData));
                if (dp.ShowDialog(this) == DialogResult.OK)
                {
                    myPrintRowsToGo = myPrintOptions.NumBars;
                    // Uses the document stored by ShowCustomPrintDialog or
                    // ShowCustomPrintOptionsDialog, so one of those must run before the snapshot.
                    myPrintDocument.DefaultPageSettings.Color = myPrintOptions.Color;
                }
                else
                {
                    myPrintTzo.DecrementRefCount();
                    myPrintTzo = null;
                    myPrintFormDef.DecrementRefCount();
                    myPrintFormDef = null;
                    myPrintSeries.DecrementRefCount();
                    myPrintSeries = null;
                    myPrintIterator = null;
                }
                dp.Dispose();
            }
        }

        /// <summary>
        /// Releases the snapshot's references and clears the stored document. A second call, or a
        /// call after a cancelled download, returns early because the series is already null.
        /// </summary>
        public void DropSnapshot()
        {
            if (mySymbol == null) return;
            if (myPrintSeries == null) return;
            myPrintTzo.DecrementRefCount();
            myPrintTzo = null;
            myPrintFormDef.DecrementRefCount();
            myPrintFormDef = null;
            myPrintSeries.DecrementRefCount();
            myPrintSeries = null;
            myPrintIterator = null;
            myPrintDocument = null;
        }

        /// <summary>
        /// Positions the iterator on the newest row at or before the snapshot time. The NumBars row
        /// budget is reset here in every case, including print-all.
        /// </summary>
        public void BeginPrint(WSPrintEventArgs e)
        {
            if (myPrintSeries == null)
            {
                e.Cancel = true;
                return;
            }
            myPrintIterator = myPrintSeries.GetSmallerOrEqualIterator(myPrintBarTime);
            myPrintRowsToGo = myPrintOptions.NumBars;
            myPrintPageNo = 1;
        }

        /// <summary>
        /// Draws one page: a header row of column names, then rows walking backwards from the
        /// iterator until the page, the row budget or the series runs out. Rows hidden by
        /// FilterDisplayData are skipped, while in highlight mode they are printed and coloured
        /// like other rows when colour is on. The iterator and row budget carry over to the next
        /// page.
        /// </summary>
        public void PrintPage(WSPrintPageEventArgs e)
        {
            if (myPrintSeries == null)
            {
                e.Cancel = true;
                return;
            }
            TimeSeriesField[] fields = myTimeSeriesDisplayControl.VisibleFields;
            bool hgrid = myTimeSeriesDisplayControl.HGridLines;
            bool vgrid = myTimeSeriesDisplayControl.VGridLines;
            Graphics g = e.Graphics;
            System.Drawing.Rectangle r = e.MarginBounds;
            // When not fitting to width, the printed table width is capped at the form's width
            // scaled by the printer-to-screen width of "H", so text prints at screen size. If the
            // screen "H" is 8 units and the printer "H" is 10, a 600-wide form is capped at 750.
            if (!myPrintOptions.FitWidth)
            {
                // We want the displayed numbers to be the same size just like those in the Time & Sales spreadsheet.
                // If we don't do this, we might get a number below the col header.
                Graphics measure = this.CreateGraphics();
                double w1 = g.MeasureString("H", myTimeSeriesDisplayControl.Font).Width;
                double w2 = measure.MeasureString("H", myTimeSeriesDisplayControl.Font).Width;
                if (r.Width > base.Width * w1 / w2)
                {
                    r.Width = (int)(base.Width * w1 / w2);
                }
                measure.Dispose();
            }
            // The row height is the font's line height plus 4 for padding, for example 16 + 4 =
            // 20. With a 1000-high margin area, the header takes 20 and data rows are drawn while
            // y stays below 980, which gives 48 rows.
            int oneRowHeight = (int)g.MeasureString("H", myTimeSeriesDisplayControl.Font).Height + 4;
            int[] colx = new int[fields.Length];
            int[] colw = new int[fields.Length];
            HeaderItem[] leafcols = myTimeSeriesDisplayControl.Header.LeafColumns;
            StringAlignment[] colalign = new StringAlignment[fields.Length];
            int[] columnwidths = new int[fields.Length];
            int j = 0;
            // Alignment and width are taken from the visible leaf header columns in order. Their
            // count has to match the visible fields, because both arrays are indexed by the same
            // position.
            for (int i = 0; i < leafcols.Length; ++i)
            {
                if (leafcols[i].Visible)
                {
                    switch (leafcols[i].Alignment)
                    {
                        case EHorAlign.firstLine :
                        case EHorAlign.left:
                            colalign[j] = StringAlignment.Near;
                            break;
                        case EHorAlign.center:
                            colalign[j] = StringAlignment.Center;
                            break;
                        case EHorAlign.right:
                            colalign[j] = StringAlignment.Far;
                            break;
                        default :
                            colalign[j] = StringAlignment.Near;
                            break;
                    }
                    columnwidths[j++] = leafcols[i].Width;
                }
            }
            double width = 0;
            for (int i = 0; i < fields.Length; ++i) width += columnwidths[i];
            // The screen column widths are scaled to fill the printable width. Widths of 100, 50
            // and 50 on an 800-wide area give a ratio of 4, so the columns print 400, 200 and 200
            // wide.
            double ratio = r.Width / width;
            int x = r.Left;
            for (int i = 0; i < fields.Length; ++i)
            {
                colx[i] = x;
                colw[i] = (int)(columnwidths[i] * ratio);
                x += colw[i];
            }
            StringFormat sf = new StringFormat();
            sf.Trimming = StringTrimming.EllipsisCharacter;
            if (myPrintOptions.Color)
                g.FillRectangle(SystemBrushes.Control, r.Left, r.Top + oneRowHeight, r.Width, oneRowHeight);
            for (int i = 0; i < fields.Length; ++i)
            {
                sf.Alignment = colalign[i];
                RectangleF rf = new RectangleF(colx[i] + 2, r.Top + 2, colw[i] - 4, oneRowHeight - 4);
                g.DrawString(myTimeSeriesDisplayControl.ColumnNames[i], myTimeSeriesDisplayControl.Font, Brushes.Black, rf, sf);
            }
            int y = r.Top + oneRowHeight;
            bool atBottom = myPrintIterator.IsAtHead();
            while (!atBottom && y < r.Bottom - oneRowHeight)
            {
                if (myPrintIterator.IsAtHead())
                {
                    atBottom = true;
                    break;
                }
                // Steps past hidden rows. Reaching the head of the series while skipping ends the
                // print.
                while (FilterDisplayData(myPrintIterator))
                {
                    myPrintIterator.Decrement();
                    if (myPrintIterator.IsAtHead())
                    {
                        atBottom = true;
                        break;
                    }
                }
                if (atBottom) break;
                DateTime ds = myPrintIterator.Time;
                if (myPrintOptions.Color)
                {
                    using (Brush b = new SolidBrush(CalcRowColor(myPrintIterator)))
                    {
                        g.FillRectangle(b, r.Left, y, r.Width, oneRowHeight);
                    }
                }
                for (int i = 0; i < fields.Length; ++i)
                {
                    sf.Alignment = colalign[i];
                    RectangleF rf = new RectangleF(colx[i] + 2, y + 2, colw[i] - 4, oneRowHeight - 4);
                    if (fields[i].FieldType == typeof(double))
                    {
                        double v = myPrintIterator.ReadDoubleField(fields[i]);
                        if (Value.IsDefined(v))
                        {
                            string s = myPrintFormDef.FormatDef.Format(new Price(v));
                            g.SetClip(rf);
                            // Prices are drawn from the cell's right edge inside a clip, so long
                            // values lose their left part instead of spilling into the next
                            // column.
                            g.DrawString(s, myTimeSeriesDisplayControl.Font, Brushes.Black, rf.Right - 2, rf.Top, sf);
                            g.ResetClip();
                        }
                    }
                    else if (fields[i].FieldType == typeof(int))
                    {
                        int v = myPrintIterator.ReadIntField(fields[i]);
                        if (Value.IsDefined(v))
                        {
                            string s = v.ToString();
                            g.DrawString(s, myTimeSeriesDisplayControl.Font, Brushes.Black, rf, sf);
                        }
                    }
                    else if (fields[i].FieldType == typeof(long))
                    {
                        long v = myPrintIterator.ReadLongField(fields[i]);
                        if (Value.IsDefined(v))
                        {
                            string s = v.ToString();
                            g.DrawString(s, myTimeSeriesDisplayControl.Font, Brushes.Black, rf, sf);
                        }
                    }
                    else if (fields[i].FieldType == typeof(string))
                    {
                        string s = (string)myPrintIterator.ReadField(fields[i]);
                        g.DrawString(s, myTimeSeriesDisplayControl.Font, Brushes.Black, rf, sf);
                    }
                    else if (fields[i].FieldType == typeof(DateTime))
                    {
                        string s;
                        if (fields[i].Name == "DATE")
                        {
                            DateTime laT = Time.FromUTC(ds, myPrintTzo.GetOffsetFromUTC(ds), TimeDisplay.DefaultTimeDisplayZone);
                            s = laT.ToString("d");
                        }
                        else if (fields[i].Name == "TIME")
                        {
                            DateTime laT = Time.FromUTC(ds, myPrintTzo.GetOffsetFromUTC(ds), TimeDisplay.DefaultTimeDisplayZone);
                            s = laT.ToString(TimeDisplay.DefaultShowAMPM ? "hh:mm:ss tt" : "HH:mm:ss");
                        }
                        else
                        {
                            s = ((DateTime)myPrintIterator.ReadField(fields[i])).ToString("T");
                        }
                        // A time that does not fit is drawn right-aligned inside a clip, keeping
                        // its end, the seconds or AM/PM, visible.
                        SizeF size = g.MeasureString(s, myTimeSeriesDisplayControl.Font);
                        if (size.Width < rf.Width - 4)
                        {
                            g.DrawString(s, myTimeSeriesDisplayControl.Font, Brushes.Black, rf, sf);
                        }
                        else
                        {
                            g.SetClip(rf);
                            g.DrawString(s, myTimeSeriesDisplayControl.Font, Brushes.Black, rf.Right - g.MeasureString(s, myTimeSeriesDisplayControl.Font).Width, rf.Top, sf);
                            g.ResetClip();
                        }
                    }
                    else
                    {
                        StringAlignment alignment = StringAlignment.Near;
                        string s = DisplayEnumsAndFlags(myPrintIterator, fields[i], ref alignment);
                        sf.Alignment = alignment;
                        g.DrawString(s, myTimeSeriesDisplayControl.Font, Brushes.Black, rf, sf);
                    }
                }
                myPrintIterator.Decrement();
                y += oneRowHeight;
                // The row budget runs across pages. Reaching zero ends the page and, through
                // HasMorePages, the whole job.
                if (--myPrintRowsToGo == 0) break;
            }
            if (hgrid)
            {
                // Horizontal lines are drawn at every row boundary from the top of the header down
                // to the last printed row. Vertical lines are drawn at each column's left edge and
                // at the right margin.
                for (int yy = r.Top; yy <= y; yy += oneRowHeight)
                {
                    g.DrawLine(Pens.Black, r.Left, yy, r.Right, yy);
                }
            }
            if (vgrid)
            {
                for (int i = 0; i < fields.Length; ++i)
                {
                    g.DrawLine(Pens.Black, colx[i] - 1, r.Top, colx[i] - 1, y);
                }
                g.DrawLine(Pens.Black, r.Right, r.Top, r.Right, y);
            }
            // Another page is requested only while rows remain in the budget and the head of the
            // series has not been reached.
            e.HasMorePages = (myPrintRowsToGo > 0) && !atBottom;
        }

        public void EndPrint(WSPrintEventArgs e)
        {
            if (myPrintSeries == null)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Stores the document for CreateSnapshot and shows the print dialog with the current
        /// options. The options are replaced only on OK. A null document returns Cancel without
        /// showing anything.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowCustomPrintDialog(System.Drawing.Printing.PrintDocument pdoc)
        {
            if (pdoc == null)
                return DialogResult.Cancel;
            myPrintDocument = pdoc;
            TimeAndSalesPrintDialog dlg = new TimeAndSalesPrintDialog();
            dlg.Document = myPrintDocument;
            dlg.ExtraData = myPrintOptions;
            DialogResult dr = dlg.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                myPrintOptions = dlg.ExtraData;
            }
            dlg.Dispose();
            return dr;
        }

        public System.Windows.Forms.DialogResult ShowCustomPrintOptionsDialog(System.Drawing.Printing.PrintDocument pdoc)
        {
            if (pdoc == null)
                return DialogResult.Cancel;
            // With no symbol there is nothing to print, so OK is returned without showing the
            // options dialog or storing the document.
            if (mySymbol == null)
                return DialogResult.OK;
            myPrintDocument = pdoc;
            TimeAndSalesPrintOptionsDialog dlg = new TimeAndSalesPrintOptionsDialog();
            dlg.ExtraData = myPrintOptions;
            DialogResult dr = dlg.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                myPrintOptions = dlg.ExtraData;
            }
            dlg.Dispose();
            return dr;
        }

        /// <summary>
        /// Print settings for this form: the maximum number of rows printed across all pages,
        /// whether to stretch the table to the page width, and whether to fill rows with their
        /// display colours. As a struct it is copied on assignment, so the dialog's ExtraData and
        /// myPrintOptions do not share state.
        /// </summary>
        public struct TSPrintOptions
        {
            public int NumBars;
            public bool FitWidth;
            public bool Color;

            public static TSPrintOptions CreateDefault()
            {
                TSPrintOptions porders = new TimeAndSalesForm.TSPrintOptions();
                porders.NumBars = 100;
                porders.FitWidth = true;
                porders.Color = false;
                return porders;
            }
        }

        /// <summary>
        /// Handler for the properties dialog's Apply button. It finds the dialog through the
        /// button's Parent, so the button must sit directly on that dialog. It pushes the dialog's
        /// data to the template and every form without adding an undo entry.
        /// </summary>
        private void OnApplyProperties(object sender, System.EventArgs e)
        {
            Button b = (Button)sender;
            if (b == null) return;
            TimeAndSalesProperties f = (TimeAndSalesProperties)b.Parent;
            if (f == null) return;
            TimeAndSalesTemplate.Instance.FormProperties = f.getData();
            ApplyPropertiesToAll();
        }

        /// <summary>
        /// Every open form copies the template's settings again, which also resets the copy and
        /// export defaults in each form's myProps.
        /// </summary>
        private static void ApplyPropertiesToAll()
        {
            for(int i = 0; i < AllForms.Count; ++i)
                ((TimeAndSalesForm)AllForms[i]).ApplyProperties();
        }

        /// <summary>
        /// Cloning gives each form its own properties object. The copy and export handlers can then
        /// edit myProps and detect a difference from the template before pushing it back. The
        /// method does nothing until the display control exists.
        /// </summary>
        public void ApplyProperties()
        {
            if (myTimeSeriesDisplayControl == null) return;
            myProps = TimeAndSalesTemplate.Instance.FormProperties.Clone();
            myTimeSeriesDisplayControl.Font = myProps.TextFont;
            myTimeSeriesDisplayControl.HGridLines = myProps.HGridLines;
            myTimeSeriesDisplayControl.VGridLines = myProps.VGridLines;
            myTimeSeriesDisplayControl.GridColor = myProps.GridLinesColor;
            myTimeSeriesDisplayControl.TextColor = myProps.CellTextColor;
            myTimeSeriesDisplayControl.BackgroundColor = myProps.CellBackground;
        }

        /// <summary>
        /// The form forwards focus straight to the grid so keyboard input reaches the table.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (myTimeSeriesDisplayControl != null) myTimeSeriesDisplayControl.Focus();
        }

        #region IToolbarSource Members
        /// <summary>
        /// Returns the proxies built by BuildToolbarEx. The array is null only before the toolbar
        /// has been built.
        /// </summary>
        public override IToolbarItemProxy[] GetToolbarItemProxies()
        {
            return myProxies;
        }
        #endregion

        #region DND functions
        // DragEnterHandler
        private void DragEnterHandler(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // If dragging from the desktop or another app, don't let it in.
            if (e.Data.GetDataPresent(DEFormats.DESymbolFormat) == true)
            {
                // Only the application's symbol format is accepted, and it is accepted as a copy.
                // When the target is the grid, it is given the dragged names, and an empty list
                // refuses the drop.
                e.Effect = DragDropEffects.Copy;
                if (sender == myTimeSeriesDisplayControl)
                {
                    string[] symbols = ((DESymbols)e.Data.GetData(DEFormats.DESymbolFormat)).GetSymbols();
                    if (symbols.Length > 0)
                        myTimeSeriesDisplayControl.DNDSymbols = symbols;
                    else
                        e.Effect = DragDropEffects.None;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        // DragOverHandler
        private void DragOverHandler(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        private void DragLeaveHandler(object sender, System.EventArgs e)
        {
        }
      
        #endregion

        #region Drop
        /// <summary>
        /// Loads the first dragged or pasted symbol through an undoable Set or Change action,
        /// depending on whether a symbol is already loaded. Param.Check requires at least one
        /// symbol. For a drop, the action name, the dropped symbol and a description are written
        /// back into the data object.
        /// </summary>
        public void executeDropOrPaste(IDataObject dobj, bool isDrop)
        {
            DESymbols drag = (DESymbols)dobj.GetData(DEFormats.DESymbolFormat);
            Param.Check(drag.Count > 0);

            UserAction action;
            if (mySymbol != null)
            {
                action = new ChangeSymbolAction(this, mySymbol.ToString(), drag[0].Symbol);
            }
            else
            {
                action = new SetSymbolAction(this, drag[0].Symbol);
            }
            UndoBuffer.Get.Execute(action);

            if (isDrop)
            {
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropActionNameFormat, action.GetActionName());
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEWhatDroppedFormat, drag[0].Symbol);
                dobj.SetData(DalleZo.Avalanche.DataExchange.DEFormats.DEDropDescriptionFormat, "Time & Sales");
            }
        }

        private void DragDropHandler(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The object was successfully dragged
            IDataObject dobj = e.Data;
            executeDropOrPaste(dobj, true);
        }
        #endregion

        /// <summary>
        /// Sets the entry box and makes this text the Esc restore point.
        /// </summary>
        public void SetSymbolText(string symbol)
        {
            myLastSymbol = symbol;
            mySymbolEntryTextBox.Text = symbol;
        }

        /// <summary>
        /// Turns a window entry back into box text, the inverse of GetDateTimeEntriesValues. Start
        /// 570 and end 960 become "09:30-16:00". An end time alone becomes "-16:00", which parses
        /// back as start −1 and end 960. A null entry or the "not set" values leave the boxes
        /// empty.
        /// </summary>
        public void SetDateTimeText(TimeTemplateEntry ttEntry)
        {
            if ((ttEntry == null) || (ttEntry.Date == DateTime.MinValue))
                myDateEntryTextBox.Text = "";
            else
                myDateEntryTextBox.Text = ttEntry.Date.ToShortDateString();
            if ((ttEntry == null) || ((ttEntry.StartTime == -1) && (ttEntry.EndTime == -1)))
            {
                myTimeEntryTextBox.Text = "";
            }
            else
            {
                string s = "";
                if (ttEntry.StartTime != -1)
                {
                    s = new DateTime(1, 1, 1, ttEntry.StartTime / 60, ttEntry.StartTime % 60, 0, 0).ToString("HH:mm");
                }
                if (ttEntry.EndTime != -1)
                {
                    s += "-" + new DateTime(1, 1, 1, ttEntry.EndTime / 60, ttEntry.EndTime % 60, 0, 0).ToString("HH:mm");
                }
                myTimeEntryTextBox.Text = s;
            }
        }

        public void SaveLastSymbol()
        {
            myLastSymbol = mySymbolEntryTextBox.Text;
        }

        public void RevertToLastSymbol()
        {
            mySymbolEntryTextBox.Text = myLastSymbol;
        }

        /// <summary>
        /// A server-side filter is requested only when rows are hidden rather than highlighted, a
        /// type filter is active, and the Trade setting differs from both Bid and Ask. Trade on
        /// with Bid and Ask off gives trades-only, and Trade off with both quotes on gives
        /// quotes-only. Mixed cases, and the insert and cancel settings, are left to FilterData on
        /// the client.
        /// </summary>
        static internal TimeSeriesFilter CreateServerFilter(STimeAndSalesFilterData filter)
        {
            TimeSeriesFilter ret = null;
            if (!filter.ShowAllData && filter.FilterByType && (filter.FilterByTypeTrade != filter.FilterByTypeAsk && filter.FilterByTypeTrade != filter.FilterByTypeBid))
            {
                if (filter.FilterByTypeTrade)
                {
                    ret = TimeSeriesFilter.TradesOnlyFilter;
                }
                else
                {
                    ret = TimeSeriesFilter.QuotesOnlyFilter;
                }
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds the Symbol with the current time template and filter after a filter change,
        /// rebinds the grid with its existing columns, and refreshes the entry text, caption and
        /// toolbar. Without a loaded symbol it does nothing.
        /// </summary>
        internal void Resubscribe()
        {
            if (mySymbol == null) return;
            if (mySymbol != null)
                mySymbol.Dispose();
            mySymbol = new Symbol(LocalKit, mySymbol.SymbolName, new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTimeTemplate));
            TimeSeriesFilter filter = CreateServerFilter(myFilterData);
            if (filter != null)
            {
                mySymbol.Dispose();
                mySymbol = new Symbol(LocalKit, mySymbol.SymbolName, new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTimeTemplate, filter));
            }
            mySymbol.NameChanged = new VoidFunction(UpdateCaption);
            myTimeSeriesDisplayControl.SetFieldsAndDataSource(myTimeSeriesDisplayControl.Fields, myTimeSeriesDisplayControl.ColumnVisibilities, mySymbol.GetTimeSeries(), mySymbol.GetFormatDef(), mySymbol.GetTimeZoneOffset());
            SetSymbolText(mySymbol.SymbolName.Decoded);
            UpdateCaption();
            UpdateToolbarEnablements();
        }

        #region ISymbolEditReplacer Members

        /// <summary>
        /// Symbol access used by symbol search-and-replace. The setter swaps the symbol directly
        /// without an undo entry, but builds it the same way the actions do, with the current time
        /// template and any server filter.
        /// </summary>
        public string CurrentSymbol
        {
            get
            {
                if (mySymbol != null)
                    return mySymbol.ToString();
                return null;
            }
            set
            {
                if (mySymbol != null)
                {
                    mySymbol.Dispose();
                }
                SimpleTimeSeriesProperties props = new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTimeTemplate);
                mySymbol = new Symbol(LocalKit, new SymbolName(value), props);
                TimeSeriesFilter filter = CreateServerFilter(myFilterData);
                if (filter != null)
                {
                    mySymbol.Dispose();
                    mySymbol = new Symbol(LocalKit, new SymbolName(value), new SimpleTimeSeriesProperties(Aggregation.BidsAsksAndTrades, myTimeTemplate, filter));
                }
                mySymbol.NameChanged = new VoidFunction(UpdateCaption);
                myTimeSeriesDisplayControl.SetFieldsAndDataSource(myTimeSeriesDisplayControl.Fields, myTimeSeriesDisplayControl.ColumnVisibilities, mySymbol.GetTimeSeries(), mySymbol.GetFormatDef(), mySymbol.GetTimeZoneOffset());
                SetSymbolText(mySymbol.ToString());
                UpdateCaption();
                UpdateToolbarEnablements();
                mySymbolEntryTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Compares case-insensitively and replaces at most once, so the result is 0 or 1.
        /// </summary>
        public int ReplaceSymbol(string oldSymbol, string newSymbol)
        {
            int replacements = 0;
            if (CurrentSymbol != null && oldSymbol.ToUpper() == CurrentSymbol.ToUpper())
            {
                CurrentSymbol = newSymbol;
                ++replacements;
            }
            return replacements;
        }
        #endregion

        #region ISymbolLinkReceiver, ISymbolLinkSender members

        /// <summary>
        /// Forwards to the base class property.
        /// </summary>
        public new ESymbolLinkLevel SymbolLinkLevel
        {
            get { return base.SymbolLinkLevel; }
            set { base.SymbolLinkLevel = value; }
        }

        /// <summary>
        /// Loads a symbol sent from a linked window after validating it. Invalid names are ignored
        /// silently. The change is undoable and is recorded even when the linked symbol is the one
        /// already loaded.
        /// </summary>
        public void ReceiveSymbolLink(string linkedSymbol)
        {
            if (InputValidator.ValidateSymbolName(LocalKit, linkedSymbol).IsError)
                return;
            if (mySymbol == null)
            {
                UndoBuffer.Get.Execute(new SetSymbolAction(this, linkedSymbol));
            }
            else
            {
                UndoBuffer.Get.Execute(new ChangeSymbolAction(this, mySymbol.ToString(), linkedSymbol));
            }
        }
        #endregion
    }
}
