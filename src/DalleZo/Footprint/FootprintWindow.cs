/*
 * Shows a live footprint chart for one symbol, with toolbar proxies for choosing the symbol, the
 * aggregation (a tick count or minutes) and the display type. Each user change goes through the
 * undo buffer as an action whose Perform calls the matching *Impl method and returns an action
 * that restores the previous value. SetSymbolImpl swaps the reference-counted record, format
 * definition and ergonomic name held in fields, and ClearUpSubscriptionsIfAny releases the old
 * ones. Record updates are deferred through the message queue, then turned into Trade values that
 * feed the footprint model and the control.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using LorleZo;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.SymbolChoice;

using DalmeVex;
using MarketDeltaCtrl;

namespace DalleZo.Footprint {
  [Serializable]
  public class FootprintWindow :AvalancheFormBase, IToolbarSource, DomObject, ISerializable  {



    internal enum FootprintAggregationType {Tick, Intraday}
    [Serializable] 
    internal class FootprintAggregation {
      public readonly int Count;
      public readonly FootprintAggregationType Tp;
      public FootprintAggregation(int count, FootprintAggregationType t) {
        Count = count; Tp = t;
      }
      public override string ToString() {
        if (Tp == FootprintAggregationType.Tick) {
          return Count == 1 ?  "1 tick" : Count + " ticks";
        } else return Count + " min.";
      }
      /// <summary>
      /// Compares by Count and Tp; the casts to object avoid calling this operator recursively on
      /// the null checks, and two nulls count as equal while one null does not.
      /// </summary>
      public static bool operator == (FootprintAggregation a1, FootprintAggregation a2) {
        if ((object)a1 != null && (object)a2 != null) {
          return a1.Count == a2.Count && a1.Tp == a2.Tp;
        } else {
          return ((object)a1 == null) == ((object)a2 == null);
        }                
      }      
      public static bool operator != (FootprintAggregation a1, FootprintAggregation a2) {
        return !(a1 == a2);
      }          
      /// <summary>
      /// The checks run in order. "1 tick" needs its own case because the plural pattern requires
      /// "ticks". Bare digits mean ticks, so the default combo text "2" becomes 2 ticks; "15min" or
      /// "15 min." becomes 15 Intraday; "5 t" becomes 5 ticks. Anything else throws
      /// ArgumentException, and int.Parse throws on digit runs too large for an int.
      /// </summary>
      public static FootprintAggregation Parse (string s) {
        if (s == "1 tick" || s == "1 t") {
          return new FootprintAggregation(1, FootprintAggregationType.Tick);
        }        
        if (Regex.IsMatch(s, @"^[0-9]+$", RegexOptions.Singleline)) {        
          return new FootprintAggregation(int.Parse(s), FootprintAggregationType.Tick);
        }
        if (Regex.IsMatch(s, @"^[0-9]+ *min(\.|)$", RegexOptions.Singleline)) {
          return new FootprintAggregation(int.Parse(Regex.Match(s, @"[0-9]+").Value), FootprintAggregationType.Intraday);
        }
        if (Regex.IsMatch(s, @"^[0-9]+ *ticks$", RegexOptions.Singleline)) {
          return new FootprintAggregation(int.Parse(Regex.Match(s, @"[0-9]+").Value), FootprintAggregationType.Tick);
        }
        if (Regex.IsMatch(s, @"^[0-9]+ *t$", RegexOptions.Singleline)) {
          return new FootprintAggregation(int.Parse(Regex.Match(s, @"[0-9]+").Value), FootprintAggregationType.Tick);
        }
        throw new ArgumentException("Unrecognized aggregation: " + s);
      }
    }
    [Serializable]
    private class ChangeDisplayTypeAction : DoAndUndoUserAction {
     [SerializeReferenceOnly]
      private readonly FootprintWindow myWindow;  
      private readonly FootprintCtrl.DispType myDispType;
      
      public ChangeDisplayTypeAction (FootprintWindow window,  FootprintCtrl.DispType dispType) {
        myWindow = window; myDispType = dispType;
      }
      protected override DoAndUndoUserAction Perform () {
        FootprintCtrl.DispType curType = myWindow.myFootprintCtrl.DisplayType;
        myWindow.SetDisplayTypeImpl(myDispType);
        return new ChangeDisplayTypeAction(myWindow, curType);
      }
      public override string GetActionName() {
        return "Change Display Type";
      }
    }
    [Serializable]
    private class ChangeAggregation : DoAndUndoUserAction {
      [SerializeReferenceOnly]
      private readonly FootprintWindow myWindow;  
      private readonly FootprintAggregation myAggregation;
      
      public ChangeAggregation (FootprintWindow window,  FootprintAggregation ag) {
        myWindow = window; myAggregation = ag;
      }
      protected override DoAndUndoUserAction Perform () {
        FootprintAggregation oldAg = myWindow.myAggregation;
        myWindow.SetAggregationImpl(myAggregation);
        return new ChangeAggregation(myWindow, oldAg);
      }
      public override string GetActionName() {
        return "Change Aggregation";
      }
    }

    
    [Serializable]
    private class ChangeSymbolAction : DoAndUndoUserAction {
      [SerializeReferenceOnly]
      private readonly FootprintWindow myWindow;  
      private readonly SymbolName mySymbol;
      
      public ChangeSymbolAction (FootprintWindow window, SymbolName symbol) {
        myWindow = window; mySymbol = symbol;
      }
      protected override DoAndUndoUserAction Perform () {
        SymbolName oldSymbol = myWindow.mySymbol;
        myWindow.SetSymbolImpl(mySymbol);
        return new ChangeSymbolAction(myWindow, oldSymbol);
      }
      public override string GetActionName() {
        return "Change Symbol";
      }
    }

    
    private readonly DalmeVex.Footprint myFootprint = new DalmeVex.Footprint();
    /// <summary>
    /// Positions in the display type combo map to entries here; SetDisplayTypeImpl maps a type back
    /// with Array.IndexOf, which yields -1 for a type that is not in the list.
    /// </summary>
    private FootprintCtrl.DispType[] ourDisplayTypes = new FootprintCtrl.DispType[]{
      FootprintCtrl.DispType.BarChart, FootprintCtrl.DispType.Delta, FootprintCtrl.DispType.Bid_Ask, FootprintCtrl.DispType.Volume };      
    private FootprintCtrl myFootprintCtrl;
    /// <summary>
    /// The 2-tick default matches the "2" that BuildToolbar puts into the aggregation combo.
    /// </summary>
    private FootprintAggregation myAggregation = new FootprintAggregation (2, FootprintAggregationType.Tick);
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Tracks whether OnAutoCompleteSearchDone is attached to the shared autocomplete instance, so
    /// it is attached at most once and detached only when attached.
    /// </summary>
    private bool mySubscribedToACEvents = false;
    /// <summary>
    /// A blank symbol means no data source; SetSymbolImpl acquires nothing when the trimmed value
    /// is empty.
    /// </summary>
    private SymbolName mySymbol = new SymbolName("");
    private LorleZo.ToolbarAutoCompleteTextBoxProxy mySymbolEntryTextBox;    
    private LorleZo.ToolbarButtonProxy myPickSymbolButton;
    private LorleZo.ToolbarTextComboBoxProxy myAggregationCombo;
    private LorleZo.ToolbarTextComboBoxProxy myDisplayTypeCombo;
    private LorleZo.IToolbarItemProxy[] myProxies;
    

    /// <summary>
    /// The record, format definition and ergonomic name are held together for the current symbol
    /// and released together by ClearUpSubscriptionsIfAny.
    /// </summary>
    private Record myRecord = null;
    private bool myIsRecordInitialized = false;

    private LiveFormatDef myFormatDef = null;
    private ErgonomicName myErgonomicName = null;

    
     /// <summary>
     /// The control must exist before the toolbar is built and before the footprint model is
     /// attached to it.
     /// </summary>
     public FootprintWindow() {
      InitializeComponent();
      BuildToolbar();
      myFootprintCtrl.Footprint = myFootprint;      
    }

    public FootprintWindow(FootprintTemplate template, Kit kit) : this() {
      CreateLocalKit(kit);
      myTemplate = template;
      UpdateCaption();
    }
    
    /// <summary>
    /// The kit comes from the streaming context dictionary under the key typeof(Kit). The
    /// aggregation is applied before the symbol because SetSymbolImpl may call
    /// InitializeBasedOnTheRecord, which reads myAggregation. The *Impl methods are used so that
    /// restoring state adds no undo entries.
    /// </summary>
    public FootprintWindow(SerializationInfo info, StreamingContext context) : this() {
      IDictionary table = (IDictionary)context.Context;
      CreateLocalKit((Kit)table[typeof(Kit)]);
      string aggrString = info.GetString("Aggregation");
      string symbolString = info.GetString("Symbol");
      string dispString = info.GetString("DisplayType");
      FootprintAggregation ag = FootprintAggregation.Parse(aggrString);
      SymbolName symName = new SymbolName (symbolString);
      FootprintCtrl.DispType dispType = (FootprintCtrl.DispType)Enum.Parse (typeof(FootprintCtrl.DispType), dispString);
      SetDisplayTypeImpl (dispType);
      SetAggregationImpl (ag);
      SetSymbolImpl (symName); 
      UpdateCaption();
    }            
    
    /// <summary>
    /// Stores three strings that the deserialization constructor parses back; for example an
    /// aggregation of 2 ticks is written as "2 ticks" and matches the ticks pattern in Parse.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context) {
      info.AddValue("Aggregation", myAggregation.ToString());
      info.AddValue("Symbol", mySymbol.Value);
      info.AddValue ("DisplayType", myFootprintCtrl.DisplayType.ToString());
    }      


    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      // Detaching from the autocomplete singleton and from the record and name events matters
      // because those event sources hold delegates that reference this form and would otherwise
      // keep calling it.
      if( disposing ) {
        System.GC.SuppressFinalize(this);        
      }
      if( disposing ) {
        UnsubscribeFromACEvents();
        ClearUpSubscriptionsIfAny();
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.myFootprintCtrl = new MarketDeltaCtrl.FootprintCtrl();
      this.SuspendLayout();
      // 
      // myFootprintCtrl
      // 
      this.myFootprintCtrl.Location = new System.Drawing.Point(0, 0);
      this.myFootprintCtrl.Name = "myFootprintCtrl";
      this.myFootprintCtrl.Size = new System.Drawing.Size(592, 266);
      this.myFootprintCtrl.TabIndex = 0;
      this.myFootprintCtrl.TabStop = true;
      this.myFootprintCtrl.Dock = DockStyle.Fill;
      this.myFootprintCtrl.BackColor = Color.White;
      // 
      // FootprintWindow
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(592, 266);
      this.Controls.Add(this.myFootprintCtrl);
      this.Name = "FootprintWindow";
      this.Text = "FootprintWindow";
      this.ResumeLayout(false);

    }
    #endregion    
    /// <summary>
    /// The order of myProxies is the order returned by GetToolbarItemProxies. Handlers are attached
    /// here, once per window.
    /// </summary>
    private void BuildToolbar() {
      mySymbolEntryTextBox = new ToolbarAutoCompleteTextBoxProxy("SymbolEntryComboBox");   
      myPickSymbolButton = new ToolbarButtonProxy("PickSymbolButton");   
      myAggregationCombo = new ToolbarTextComboBoxProxy("FootprintAggregationComboBox");   
      myDisplayTypeCombo = new ToolbarTextComboBoxProxy("DisplayTypeComboBox");         
      myProxies = new IToolbarItemProxy[] {mySymbolEntryTextBox, myPickSymbolButton, myAggregationCombo, myDisplayTypeCombo};
      
      mySymbolEntryTextBox.EnterKeyPressed += new EventHandler(OnSymbolEntryEnterPressed);
      mySymbolEntryTextBox.SelectionChangeCommitted +=new EventHandler(OnSymbolEntryTextBoxSelectionChangeCommitted);
      mySymbolEntryTextBox.TextChangedByUser +=new EventHandler(OnSymbolEntryTextChangedByUser);
      mySymbolEntryTextBox.ArrowRMBClick +=new EventHandler(OnSymbolEntryTextBox_ArrowRMBClick);

      myPickSymbolButton.Click +=new EventHandler(OnPickSymbolButtonClicked);

      myAggregationCombo.Text =  "2";
      myAggregationCombo.SelectionChangeCommitted += new EventHandler(OnAggregationEntered);
      myAggregationCombo.EnterKeyPressed +=new EventHandler(OnAggregationComboEnterPressed);

      myDisplayTypeCombo.Text = "Bid/Ask";
      myDisplayTypeCombo.SelectionChangeCommitted +=new EventHandler(OnDisplayTypeChanged);
      myDisplayTypeCombo.SelectedIndex = 0;
    }
    
    /// <summary>
    /// Returns array of proxies to the toolbar items.
    /// </summary>    
    public override IToolbarItemProxy [] GetToolbarItemProxies() {
      return myProxies;
    }
    
    /// <summary>
    /// The range check ignores an index of -1 (no selection). An unchanged type adds no undo entry,
    /// but focus still returns to the chart.
    /// </summary>
    private void OnDisplayTypeChanged (Object sender, EventArgs args) {
      int index = myDisplayTypeCombo.SelectedIndex;
      if (0 <= index && index < ourDisplayTypes.Length) {
        FootprintCtrl.DispType newType = ourDisplayTypes [index];
        if (newType != myFootprintCtrl.DisplayType) {
          UndoBuffer.Get.Execute(new ChangeDisplayTypeAction(this, newType));
        }
        myFootprintCtrl.Focus();
      }      
    }
    
    /// <summary>
    /// Bypasses the undo buffer; only the undo action and the deserialization constructor call it,
    /// and it keeps the combo selection in step with the control.
    /// </summary>
    private void SetDisplayTypeImpl (FootprintCtrl.DispType t) {
      myFootprintCtrl.DisplayType = t;
      myDisplayTypeCombo.SelectedIndex = Array.IndexOf (ourDisplayTypes, t);
    }

    
    
    private void OnAggregationEntered(Object sender, EventArgs e) {
      // This cast requires the combo's items to be FootprintAggregation instances.
      FootprintAggregation ag = (FootprintAggregation) myAggregationCombo.SelectedItem;
      SetAggregation(ag);
    }                
    
    /// <summary>
    /// Typed text is parsed when Enter is pressed. On failure, the exception message is shown as a
    /// hint at position 0 of the text. If the sender is not a ToolbarTextComboBox, tcb is null, the
    /// dropdown is left as is and no hint is shown.
    /// </summary>
    private void OnAggregationComboEnterPressed (Object sender, EventArgs e) {
      ToolbarTextComboBox tcb = sender as ToolbarTextComboBox;            
      try {
        FootprintAggregation ag = FootprintAggregation.Parse (myAggregationCombo.Text);
        SetAggregation(ag);
        if (tcb != null) {
          tcb.DroppedDown = false;                
        }
      } catch (Exception ex) {
        if (tcb != null) {
          InputValidator.ShowHint(myAggregationCombo.Text, 0, ex.Message, true, tcb);                
        } 
      }
    }
    
    /// <summary>
    /// Uses the value equality operator, so re-entering the current aggregation adds no undo entry.
    /// </summary>
    private void SetAggregation (FootprintAggregation ag) {
      if (ag != myAggregation) {
        UndoBuffer.Get.Execute(new ChangeAggregation(this, ag));  
      }
      myFootprintCtrl.Focus();
    }

    /// <summary>
    /// The model type is changed and the control is reset before the field is stored. The combo
    /// text is rewritten in canonical form, for example "5" becomes "5 ticks".
    /// </summary>
    private void SetAggregationImpl (FootprintAggregation ag) {
      SetFootprintType(ag);
      myFootprintCtrl.Reset();
      myAggregation = ag;
      myAggregationCombo.Text = ag.ToString();
    }

    private void SetFootprintType (FootprintAggregation ag) {
      // Tick aggregation maps to the ticks footprint type and Intraday to the intraday type, with
      // the count passed through unchanged.
      myFootprint.SetFootprintType(ag.Tp == FootprintAggregationType.Tick ? DalmeVex.Footprint.enumFootprintType.enumFootprintType_Ticks : DalmeVex.Footprint.enumFootprintType.enumFootprintType_Intraday, ag.Count);
    }

    
    private void OnPickSymbolButtonClicked(Object sender, EventArgs e) {
      // Choose returns the picked names; an empty array means nothing was picked. Only the first
      // name is used.
      string [] names = SymbolChoice.Choose(LocalKit, this, new System.Drawing.Point (0, 0), new SymbolName (mySymbolEntryTextBox.Text), false, false, false, true);
      if (names.Length == 0) {
        return;
      }
      mySymbolEntryTextBox.Text = names[0];
      mySymbolEntryTextBox.SetMRUItem(mySymbolEntryTextBox.Text);
      SetSymbol(new SymbolName (names[0]));
    }      
    
    /// <summary>
    /// When no search mode is on, typing sends no query.
    /// </summary>
    private void OnSymbolEntryTextChangedByUser(Object sender, EventArgs e) {
      // Queries go to autocomplete only when a search mode is on; the results handler is hooked
      // once and unhooked when a symbol is set or the window is disposed.
      if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0) {
        if (!mySubscribedToACEvents) {
          SymbolsAutoComplete.Instance.AutoCompleteSearchDone +=new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
          mySubscribedToACEvents = true;
        }
        SymbolsAutoComplete.Instance.AddQuery(mySymbolEntryTextBox.Text);
      }    
    }

    private void OnSymbolEntryTextBox_ArrowRMBClick(object sender, System.EventArgs e) {
      // The callback is assigned with = rather than +=, so it replaces whatever callback the
      // shared instance held. The settings popup opens at the bottom of the box, 12 pixels in from
      // its right edge.
      Utility.VoidFunction searchTypeChangedDelegate = new Utility.VoidFunction (OnACSearchTypeChanged);
      SymbolsAutoComplete.Instance.SearchTypeChanged = searchTypeChangedDelegate;
      SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(sender as Control, new Point(((Control)sender).Width - 12, ((Control)sender).Height));    
    }
    
    /// <summary>
    /// When a search mode has just been turned on and the box has text, the query is rerun at once
    /// so that suggestions appear without further typing.
    /// </summary>
    private void OnACSearchTypeChanged () {
      mySymbolEntryTextBox.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
      if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0 && mySymbolEntryTextBox.Text.Length > 0) {
        OnSymbolEntryTextChangedByUser(null, null);
      }
    }
    
    private void OnAutoCompleteSearchDone(string keyword, int searchType, Utility.AutoCompleteSymbol[] symbols) {
      // Stale results are dropped: the keyword must equal the current text trimmed and
      // upper-cased, and the search type must be the current mode. For example, results for "ES"
      // arriving after the user has typed "esz" are ignored.
      if (symbols != null && symbols.Length > 0 && keyword == mySymbolEntryTextBox.Text.Trim().ToUpperInvariant() && 
        searchType == SymbolsAutoComplete.Instance.CurrentSearchMode) {
        mySymbolEntryTextBox.LookupList = symbols;
      }
    }

    private void OnSymbolEntryEnterPressed(Object sender, EventArgs e) {      
      mySymbolEntryTextBox.SetMRUItem(mySymbolEntryTextBox.Text);
      SetSymbol(new SymbolName (mySymbolEntryTextBox.Text));
    }              
    
    private void OnSymbolEntryTextBoxSelectionChangeCommitted(object sender, EventArgs e) {
      mySymbolEntryTextBox.Text = (string)mySymbolEntryTextBox.SelectedItem;
      SetSymbol(new SymbolName (mySymbolEntryTextBox.Text));
    }

    
    /// <summary>
    /// Releases the old subscriptions and clears the model and the control before acquiring new
    /// objects from the kit's facets. If the record is already initialized, the price increment is
    /// set now; otherwise OnRecordChangedLater sets it on the first update that reports
    /// initialization. A blank symbol is still stored, leaving an empty chart and the plain
    /// caption.
    /// </summary>
    private void SetSymbolImpl (SymbolName symbol) {

      ClearUpSubscriptionsIfAny();      
      myFootprint.Clear();
      myFootprintCtrl.Reset();

      if (symbol.Value.Trim() != "") {
        RecordFacet recordFacet = (RecordFacet)LocalKit;
        myRecord = recordFacet.GetRecordFor(symbol);
        SymbolInfoFacet symbolInfoFacet = (SymbolInfoFacet)LocalKit;
        myFormatDef = symbolInfoFacet.GetFormatDefFor(symbol);
        myErgonomicName = symbolInfoFacet.GetErgonomicNameFor(symbol);            
        myErgonomicName.ErgonomicNameChanged +=new ErgonomicNameChanged(OnErgonomicNameChanged);
        myIsRecordInitialized = myRecord.Initialized;
        if (myIsRecordInitialized) {
          InitializeBasedOnTheRecord();
        }
        myRecord.FieldsChangedEvent += new FieldsChangedDelegate (OnRecordChanged);
      }      
      mySymbol = symbol;
      UpdateCaption();               
    }        
    
    
    private void UnsubscribeFromACEvents() {
      if (mySubscribedToACEvents) {
        SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
        mySubscribedToACEvents = false;
      }
    }

    /// <summary>
    /// Detaching from autocomplete first keeps late search results from overwriting the lookup list
    /// after the symbol has been committed.
    /// </summary>
    private void SetSymbol (SymbolName symbol) {
      UnsubscribeFromACEvents();
      if (symbol != mySymbol) {
         UndoBuffer.Get.Execute(new ChangeSymbolAction(this, symbol));
      }                
      myFootprintCtrl.Focus();
    }    
    
    private void OnErgonomicNameChanged(ErgonomicName n) {
      UpdateCaption();
    }
    
    private void UpdateCaption() {
      if (myErgonomicName != null) {
        Caption = "Footprint: " + myErgonomicName.LongName;
      } else {
        Caption = "Footprint";
      }
    }
    
    /// <summary>
    /// Each handler is removed before its reference count is decremented, and each field is nulled,
    /// so a second call (from Dispose after SetSymbolImpl) does nothing.
    /// </summary>
    private void ClearUpSubscriptionsIfAny() {
      if (myRecord != null) {
        myRecord.FieldsChangedEvent -= new FieldsChangedDelegate (OnRecordChanged);            
        myRecord.DecrementRefCount();
        myRecord = null;
      }
      if (myFormatDef != null) {
        myFormatDef.DecrementRefCount();
        myFormatDef = null;
      }
      if (myErgonomicName != null) {
        myErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(OnErgonomicNameChanged);
        myErgonomicName.DecrementRefCount();
        myErgonomicName = null;            
      }
    }
    
    private void InitializeBasedOnTheRecord() {
      FormatDefinition fd = myFormatDef.FormatDef;
      // The price increment is the minimum move divided by ticks per point, for example 25 / 100 =
      // 0.25; the float cast avoids integer division.
      myFootprint.PriceIncrement = fd.MinimumMove / (float)fd.TicksPerPoint;
      // The footprint type follows the chosen aggregation, so it matches the combo.
      SetFootprintType(myAggregation);
    }
    
    private void OnRecordChanged(Record record, RecordField[] changedFields) {
      // Here we fire the OnRecordChangedLater event to queue message and allow Avalanche protocol messages process first!
      Utility.MessageQueuePoster.CallAfterCurrentMessageIsProcessed(new FieldsChangedDelegate(OnRecordChangedLater), record, changedFields);            
    }
    
    /// <summary>
    /// After a symbol switch, queued calls for the old record can still arrive and are ignored
    /// here. Until the record reports that it is initialized, updates only check for
    /// initialization, and the update that initializes it adds no trade. After that, only updates
    /// that change LAST on a non-settlement value become trades.
    /// </summary>
    private void OnRecordChangedLater(Record record, RecordField[] changedFields) {
      if (record != myRecord) {
        return;
      }
      
      if (!myIsRecordInitialized) {
        myIsRecordInitialized = myRecord.Initialized;
        if (myIsRecordInitialized) {
          InitializeBasedOnTheRecord();          
          return;
        }
      } else if (Array.IndexOf(changedFields, StandardRecordFields.LAST) != -1 && !(bool)myRecord.ReadField(StandardRecordFields.IS_SETTLE)) {
        double trP = (double)(Price)myRecord.ReadField(StandardRecordFields.LAST);
        DateTime ts = (DateTime)myRecord.ReadField(StandardRecordFields.LAST_TIME);
        int trQ = (int)myRecord.ReadField(StandardRecordFields.TRADE_SIZE);
        double askP = (double)(Price)myRecord.ReadField(StandardRecordFields.ASK);
        int askQ = (int)myRecord.ReadField(StandardRecordFields.ASK_SIZE);
        double bidP = (double)(Price)myRecord.ReadField(StandardRecordFields.BID);
        int bidQ = (int)myRecord.ReadField(StandardRecordFields.BID_SIZE);
      
        // A trade is built only when all seven values are defined; otherwise the update is
        // skipped. Prices are narrowed to float for the model.
        if (Value.IsDefined(trP) && Value.IsDefined(ts) && Value.IsDefined(trQ) && Value.IsDefined(askP) && Value.IsDefined(askQ) && Value.IsDefined(bidP) && Value.IsDefined(bidQ)) {
          Trade tr = new Trade();
          tr.AskPrice = (float)askP;
          tr.AskQuantity = askQ;
          tr.BidPrice = (float)bidP;
          tr.BidQuantity = bidQ;
          tr.TimeStamp = ts;
          tr.TradePrice = (float)trP;
          tr.TradeQuantity = trQ;
          // AddTrade returns the change it made, and the control applies that change through
          // Update.
          FootprintUpdate upd = myFootprint.AddTrade(tr);          
          myFootprintCtrl.Update(upd);
        }
      }
    }

  }

  
}
