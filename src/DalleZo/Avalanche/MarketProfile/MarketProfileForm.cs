/*
 * Hosts a market profile chart control in a document window and ties it to a toolbar (symbol box
 * with autocomplete, symbol picker, aggregation combo), menus, paste, drag and drop, symbol
 * linking and the shared UndoBuffer. Most user changes are wrapped in nested UserAction classes
 * run through UndoBuffer.Get.Execute, which end in SetDataSource, ApplyProperties or
 * ApplyAdditionalSetings. Display settings are held in both myProps and the control, kept in step
 * by updateControl and updateFromControl; myAdditionalSettings mirrors the control's settings
 * string the same way. When loaded from a stream, the control and toolbar are built only in
 * OnDeserialization.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

using LorleZo;
using HostedMarketProfile;

using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.MarketProfile;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.CrashReporting;

namespace DalleZo.Avalanche.MarketProfile
{
	[Serializable]
	public partial class MarketProfileForm : AvalancheFormBase, ISerializable, IDeserializationCallback, DomObject, IToolbarSource, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient
	{
		#region Undo and Dom History Classes

		/// <summary>
		/// Records a change of the control's additional settings string and whether auto scale was
		/// on before it. Undo either turns auto scale back on or restores myOldData; redo
		/// re-applies myNewData. The form is stored by reference only when serialized.
		/// </summary>
		[Serializable]
		public class ChangeScalingAction : UserAction, UndoAction
		{
			[SerializeReferenceOnlyAttribute]
			private MarketProfileForm myMarketProfileForm;
			private string myOldData;
			private string myNewData;
			private bool myWasAutoScale;
			private bool myFirstExecution;

			public ChangeScalingAction(MarketProfileForm form, string oldData, string newData, bool wasAutoScale)
			{
				myMarketProfileForm = form;
				myOldData = oldData;
				myNewData = newData;
				myWasAutoScale = wasAutoScale;
				myFirstExecution = true;
			}

			public string GetActionName()
			{
				return "Change Scaling";
			}

			/// <summary>
			/// The first call leaves the form as it is, so the change must already be in place when
			/// the action is first executed; each later call, a redo, re-applies myNewData.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				if (myFirstExecution) myFirstExecution = false;
				else myMarketProfileForm.ApplyAdditionalSetings(myNewData);
				return this;
			}

			/// <summary>
			/// If auto scale was on before the change, switching it back on is the whole undo and
			/// myOldData is not applied.
			/// </summary>
			public UserAction PerformUndoAction()
			{
				if (myWasAutoScale) myMarketProfileForm.TurnAutoScaleOn();
				else myMarketProfileForm.ApplyAdditionalSetings(myOldData);
				return this;
			}
		}

		/// <summary>
		/// Same first-call rule as ChangeScalingAction but without the auto scale case: undo always
		/// re-applies myOldData.
		/// </summary>
		[Serializable]
		public class ChangeAdditionalSettingsAction : UserAction, UndoAction
		{
			[SerializeReferenceOnlyAttribute]
			private MarketProfileForm myMarketProfileForm;
			private string myOldData;
			private string myNewData;
			private bool myFirstExecution;

			public ChangeAdditionalSettingsAction(MarketProfileForm form, string oldData, string newData)
			{
				myMarketProfileForm = form;
                myOldData = oldData;
                myNewData = newData;
				myFirstExecution = true;
			}

			public string GetActionName()
			{
				return "Change Settings";
			}

			public UndoAction PerformUserAction()
			{
				if (myFirstExecution) myFirstExecution = false;
				else myMarketProfileForm.ApplyAdditionalSetings(myNewData);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myMarketProfileForm.ApplyAdditionalSetings(myOldData);
				return this;
			}
		}

		/// <summary>
		/// Records switching auto scale on; myOldData is the settings string from before. Undo
		/// turns auto scale off first and then applies myOldData, and the first execution again
		/// does nothing.
		/// </summary>
		[Serializable]
		public class TurnAutoScaleOnAction : UserAction, UndoAction
		{
			[SerializeReferenceOnlyAttribute]
			private MarketProfileForm myMarketProfileForm;
			private bool myFirstExecution;
            private string myOldData;

			public TurnAutoScaleOnAction(MarketProfileForm form, string oldData)
			{
                myMarketProfileForm = form;
				myOldData = oldData;
				myFirstExecution = true;
			}

			public string GetActionName()
			{
				return "Turn AutoScale On";
			}

			public UndoAction PerformUserAction()
			{
				if (myFirstExecution) myFirstExecution = false;
				else myMarketProfileForm.TurnAutoScaleOn();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myMarketProfileForm.TurnAutoScaleOff();
				myMarketProfileForm.ApplyAdditionalSetings(myOldData);
				return this;
			}
		}

		/// <summary>
		/// Counterpart of TurnAutoScaleOnAction: undo turns auto scale on, redo turns it off and
		/// re-applies myNewData, and the first execution does nothing.
		/// </summary>
		[Serializable]
		public class TurnAutoScaleOffAction : UserAction, UndoAction
		{
			[SerializeReferenceOnlyAttribute]
			private MarketProfileForm myMarketProfileForm;
			private bool myFirstExecution;
            private string myNewData;

			public TurnAutoScaleOffAction(MarketProfileForm form, string newData)
			{
                myMarketProfileForm = form;
                myNewData = newData;
                myFirstExecution = true;
			}

			public string GetActionName()
			{
				return "Turn AutoScale Off";
			}

			public UndoAction PerformUserAction()
			{
				if (myFirstExecution) myFirstExecution = false;
				else
				{
					myMarketProfileForm.TurnAutoScaleOff();
                    myMarketProfileForm.ApplyAdditionalSetings(myNewData);
				}
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myMarketProfileForm.TurnAutoScaleOn();
				return this;
			}
		}

        #region ApplyPropertiesToWindow
        /// <summary>
        /// Swaps the whole MarketProfileData of the window. The two-argument constructor takes the
        /// old data from form.GetProperties() when built, so it must be built before the new data
        /// is applied; the three-argument one takes it from the caller. Unlike the scaling actions,
        /// PerformUserAction applies myNewData on every call, the first included.
        /// </summary>
        [Serializable]
        public class ApplyPropertiesToWindow : UserAction, UndoAction
        {
            [SerializeReferenceOnlyAttribute]
            private MarketProfileForm myMarketProfileForm;
            private MarketProfileData myOldData;
            private MarketProfileData myNewData;

            public ApplyPropertiesToWindow(MarketProfileForm form, MarketProfileData newData)
            {
                myMarketProfileForm = form;
                myOldData = form.GetProperties();
                myNewData = newData;
            }

            public ApplyPropertiesToWindow(MarketProfileForm form, MarketProfileData newData, MarketProfileData oldData)
            {
                myMarketProfileForm = form;
                myOldData = oldData;
                myNewData = newData;
            }

            public string GetActionName()
            {
                return "Change Market Profile Window Display Settings";
            }

            public UndoAction PerformUserAction()
            {
                myMarketProfileForm.ApplyProperties(myNewData);
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myMarketProfileForm.ApplyProperties(myOldData);
                return this;
            }
        }
        #endregion

        /// <summary>
        /// Form factory step that puts a symbol into a form. It runs SetSymbolAction directly, not
        /// through UndoBuffer, so the step is not recorded for undo; a form of another type or a
        /// null symbol is ignored.
        /// </summary>
        [Serializable]
		public class OnSetSymbol : AvalancheFormFactory.FormAction
		{
			private string mySymbol;

			public OnSetSymbol(string symbol)
			{
				mySymbol = symbol;
			}

			public void Do(AvalancheForm form)
			{
                MarketProfileForm thisForm = form as MarketProfileForm;
				if (thisForm != null && mySymbol != null)
				{
					UserAction action = new MarketProfileForm.SetSymbolAction(thisForm, mySymbol);
					action.PerformUserAction();
				}
			}
		}

		#endregion Undo and Dom History Classes

		#region MarketProfileForm fields

        private System.ComponentModel.Container components;

        /// <summary>
        /// Text the symbol box returns to on Escape; set by SetSymbolText and SaveLastSymbol.
        /// </summary>
        private String myLastSymbol = "";
		/// <summary>
		/// True while OnAutoCompleteSearchDone is attached to the shared SymbolsAutoComplete
		/// instance; it stops the handler being added twice and tells the unsubscribe paths whether
		/// there is anything to remove.
		/// </summary>
		private bool mySubscribedToACEvents = false;
        private MenuItem[] myTopLevelMenuItems;
        /// <summary>
        /// Current symbol, or null when none is set; disposed and replaced in SetDataSource.
        /// </summary>
        private Symbol mySymbol;
        private Aggregation myAggregation = Aggregation.Intraday30min;
        private ToolbarAutoCompleteTextBoxProxy mySymbolEntryTextBox;
        private ToolbarButtonProxy myPickSymbolButton;
        private ToolbarTextComboBoxProxy myAggregationCombo;
        /// <summary>
        /// Toolbar items handed to the host by GetToolbarItemProxies; replaced each time
        /// BuildToolbarEx runs.
        /// </summary>
        private IToolbarItemProxy[] myProxies;
        private MarketProfileControl myMarketProfileControl;
        /// <summary>
        /// Display settings mirror of the control. It can lag behind the control, so it is read
        /// through GetProperties, which first copies the control's values in.
        /// </summary>
        private MarketProfileData myProps;
        /// <summary>
        /// Settings string read from and written to the control's AdditionalSettings; the undo
        /// actions pass copies of it around.
        /// </summary>
        private string myAdditionalSettings;

        /// <summary>
        /// Not serialized; the stream constructor takes it from the StreamingContext dictionary
        /// under the key typeof(Kit).
        /// </summary>
        [NonSerialized()]
        private Kit myKit;
        /// <summary>
        /// Values read by the serialization constructor and held until OnDeserialization builds the
        /// symbol and control from them.
        /// </summary>
        private string mySerSymbol;
        private Aggregation mySerAggregation;

        #endregion

		#region MarketProfileForm constructors and destructors

        /// <summary>
        /// Builds a fresh window: the control first, since updateControl at the end writes into it,
        /// then the toolbar, then a clone of the template defaults so edits to this window's
        /// myProps leave the shared default object alone.
        /// </summary>
        public MarketProfileForm(Kit kit, FormTemplate template)
		{
			KeyPreview = true;

			// To set the initial size of a form in FormBase, you set ClientSize, not Size.
			ClientSize = new Size(600, 400);
			
            myKit = kit;
            myTemplate = template;
            Caption = "Market Profile";

            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // InitEManager is called with the kit before any MarketProfileControl is created;
            // OnDeserialization keeps the same order.
            HostedMarketProfileControlCreator.InitEManager(myKit);
            myMarketProfileControl = new MarketProfileControl();
            // The control calls back into the form to build its context menu and to report cursor
            // display toggles, which SetDisplayCursor turns into undoable actions.
            myMarketProfileControl.ContextMenuItemsDelegate = new HostedMarketProfile.ContextMenuItemsDelegateType(this.GetContextMenuItems);
            myMarketProfileControl.SetDisplayCursorDelegate = new HostedMarketProfile.SetDisplayCursorDelegateType(this.SetDisplayCursor);
            myMarketProfileControl.Dock = DockStyle.Fill;
            myMarketProfileControl.DragEnter += new DragEventHandler(this.DragEnterHandler);
            myMarketProfileControl.DragDrop += new DragEventHandler(this.DragDropHandler);
            myMarketProfileControl.DragOver += new DragEventHandler(this.DragOverHandler);
            myMarketProfileControl.DragLeave += new EventHandler(this.DragLeaveHandler);
            myMarketProfileControl.AllowDrop = true;
            Controls.Add(myMarketProfileControl);

            // Build toolbar.
            BuildToolbarEx();

            SymbolLinkLevel = ESymbolLinkLevel.SendReceive;

            myProps = MarketProfileTemplate.DefaultMarketProfileData.Clone();
            myAdditionalSettings = "";

            CommonInit();  // This must be called after any changes to myKit.

            updateControl();
		}

        /// <summary>
        /// Serialization constructor. It only reads stored values; the control, toolbar and symbol
        /// are created later in OnDeserialization, so myMarketProfileControl and
        /// mySymbolEntryTextBox are still null when it returns.
        /// </summary>
        public MarketProfileForm(SerializationInfo info, StreamingContext context)
		{
			KeyPreview = true;

			IDictionary dict = (IDictionary)context.Context;
			myKit = dict[typeof(Kit)] as Kit;

            Caption = "Market Profile";

            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // A stream without a Version entry makes GetValue throw and is read as version 1.
            // Version 2 added AdditionalSettings (version 1 takes it from the MarketProfileData)
            // and version 3 added SymbolLinkLevel (older streams get SendReceive). Example: a
            // version 2 stream reads its own AdditionalSettings string and gets SendReceive.
            int version = 1;
            try
            {
                version = (int)info.GetValue("Version", typeof(int));
            }
            catch (Exception) { }

            mySerSymbol = (string)info.GetValue("Symbol", typeof(string));
            mySerAggregation = (Aggregation)info.GetValue("Aggregation", typeof(Aggregation));
            myProps = (MarketProfileData)info.GetValue("MarketProfileData", typeof(MarketProfileData));

            if (version >= 2) myAdditionalSettings = info.GetString("AdditionalSettings");
            else myAdditionalSettings = myProps.AdditionalSettings;

            if (version >= 3) SymbolLinkLevel = (ESymbolLinkLevel)info.GetValue("SymbolLinkLevel", typeof(ESymbolLinkLevel));
            else SymbolLinkLevel = ESymbolLinkLevel.SendReceive;

            CommonInit();
		}

		#endregion

		#region MarketProfileForm properties

        /// <summary>
        /// Never null: returns an empty string when no symbol is set, unlike CurrentSymbol, which
        /// returns null.
        /// </summary>
        public string Symbol
        {
            get
            {
                return mySymbol == null ? "" : mySymbol.ToString();
            }
        }

        public Aggregation Aggregation
        {
            get
            {
                return myAggregation;
            }
        }

		#endregion

		#region MarketProfileForm methods

        public void SetDataSource(string symbol, Aggregation ag)
        {
            SetDataSource(symbol, ag, null);
        }
        
        /// <summary>
        /// Central routine behind every symbol and aggregation change, used by all the undo
        /// actions. The old Symbol is disposed first; a null, empty or blank symbol then leaves
        /// mySymbol null and the control gets a null symbol, otherwise a new Symbol is built with
        /// NameChanged hooked to UpdateCaption.
        /// </summary>
        public void SetDataSource(string symbol, Aggregation ag, string additionalSettings)
        {
            if (mySymbol != null) mySymbol.Dispose();

            if (symbol == null) symbol = "";
            if (symbol.Trim() != "")
            {
                mySymbol = new Symbol(myKit, new SymbolName(symbol));
                mySymbol.NameChanged = new VoidFunction(UpdateCaption);
            }
            else mySymbol = null;

            myAggregation = ag;

            myAggregationCombo.Text = ag.ToString();

            // The box gets the raw string even when it was blank, and that text also becomes the
            // one Escape returns to.
            SetSymbolText(symbol);
            if (mySymbol != null) myMarketProfileControl.SetSymbolAndAggregation(mySymbol.ToString(),
                myAggregation);
            else myMarketProfileControl.SetSymbolAndAggregation(null,
                myAggregation);

            // A null settings string leaves the control's settings alone, which the two-argument
            // overload used by undo relies on. Auto scale is then switched on for every data
            // source change.
            if (additionalSettings != null)
                myMarketProfileControl.AdditionalSettings = additionalSettings;
            myMarketProfileControl.AutoScale = true;

            try
            {
                myMarketProfileControl.RemoveAllSplits();
            }
            catch (Exception) { /* Initial layout might fail. */ }

            // Reads the control's settings back so myAdditionalSettings matches what the control
            // now holds, including the auto scale change above.
            updateAdditionalSettingsFromControl();
            UpdateCaption();
            UpdateToolbarEnablements();
        }

        /// <summary>
        /// Builds the top-level View menu; both constructors call it because GetObjectData does not
        /// store the menu.
        /// </summary>
        private void CommonInit()
        {
            myTopLevelMenuItems = new MenuItem[]
            {
                new MenuItem("&View", GetViewMenuItems())
            };
			myTopLevelMenuItems[0].Popup += new EventHandler(this.OnViewMenuPopup);
		}

        /// <summary>
        /// Second stage of loading, run once the object graph is complete. Rebuilds the symbol from
        /// mySerSymbol, where an empty string means none, creates and wires the control as the
        /// normal constructor does, and pushes myProps and myAdditionalSettings into it before the
        /// toolbar is built.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
			HostedMarketProfileControlCreator.InitEManager(myKit);

            if (mySerSymbol != null && mySerSymbol != "")
            {
                mySymbol = new Symbol(myKit, new SymbolName(mySerSymbol));
                mySymbol.NameChanged = new VoidFunction(UpdateCaption);
            }
            myAggregation = mySerAggregation;

            myMarketProfileControl = new MarketProfileControl();
            // With no stored symbol, SetSymbolAndAggregation is not called, so the control keeps
            // its initial state.
            if (mySymbol != null) myMarketProfileControl.SetSymbolAndAggregation(mySymbol.ToString(),
                myAggregation);
            myMarketProfileControl.Dock = DockStyle.Fill;
            myMarketProfileControl.ContextMenuItemsDelegate = new HostedMarketProfile.ContextMenuItemsDelegateType(this.GetContextMenuItems);
            myMarketProfileControl.SetDisplayCursorDelegate = new HostedMarketProfile.SetDisplayCursorDelegateType(this.SetDisplayCursor);
            myMarketProfileControl.DragEnter += new DragEventHandler(this.DragEnterHandler);
            myMarketProfileControl.DragDrop += new DragEventHandler(this.DragDropHandler);
            myMarketProfileControl.DragOver += new DragEventHandler(this.DragOverHandler);
            myMarketProfileControl.DragLeave += new EventHandler(this.DragLeaveHandler);
            myMarketProfileControl.AllowDrop = true;
            Controls.Add(myMarketProfileControl);

            updateControl();
            updateControlAdditionalSettings();

            BuildToolbarEx();

            // Written after BuildToolbarEx so the stored symbol and aggregation replace the values
            // the new toolbar starts with, such as SelectedIndex 9.
            SetSymbolText(mySerSymbol);
            myAggregationCombo.Text = mySerAggregation.ToString();
            UpdateToolbarEnablements();

            UpdateCaption();
        }

		/// <summary>
		/// Releases the Symbol, detaches the autocomplete handler from the shared singleton if
		/// still attached, and disposes the menu items and myProps before the base class runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Suppress finalization if we get around to it.
				GC.SuppressFinalize(this);
			}

			if (disposing)
			{
				if (mySymbol != null) mySymbol.Dispose();
				if (mySubscribedToACEvents)
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
				foreach (MenuItem item in myTopLevelMenuItems) item.Dispose();
				myProps.Dispose();

				if (components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);			
			Caption = "MarketProfileForm";
			ClientSize = new System.Drawing.Size(400, 302);
			this.Name = "MarketProfileForm";
			this.Text = "MarketProfileForm";
		}
		#endregion

		#region MarketProfileForm methods overriding base class members

        /// <summary>
        /// Creates new toolbar proxies and wires their events; called by the constructor and by
        /// OnDeserialization, each time replacing myProxies.
        /// </summary>
        private void BuildToolbarEx()
        {
            mySymbolEntryTextBox = new ToolbarAutoCompleteTextBoxProxy("SymbolEntryComboBox");
            myPickSymbolButton = new ToolbarButtonProxy("PickSymbolButton");
            myAggregationCombo = new ToolbarTextComboBoxProxy("AggregationComboBox");
            myProxies = new IToolbarItemProxy[]{mySymbolEntryTextBox, myPickSymbolButton,
                                                   myAggregationCombo};

            mySymbolEntryTextBox.TextChanged += new EventHandler(this.OnSymbolEntryTextChanged);
            mySymbolEntryTextBox.EnterKeyPressed += new EventHandler(this.OnSymbolEntryEnterPressed);
            mySymbolEntryTextBox.KeyPress += new KeyPressEventHandler(this.OnSymbolTextboxKeyPressed);
			mySymbolEntryTextBox.SelectionChangeCommitted += new EventHandler(this.OnSymbolEntryTextBoxSelectionChangeCommitted);
			mySymbolEntryTextBox.TextChangedByUser += new EventHandler(this.OnSymbolEntryTextChangedByUser);
			mySymbolEntryTextBox.ArrowRMBClick += new EventHandler(this.OnSymbolEntryTextBox_ArrowRMBClick);

            myPickSymbolButton.Click += new EventHandler(this.OnPickSymbolButtonClicked);

            myAggregationCombo.Text = myAggregation.ToString();
            myAggregationCombo.SelectedIndex = 9;  // Make Intraday 30min the default since it follows the combobox conventions.
            myAggregationCombo.SelectionChangeCommitted += new EventHandler(OnAggregationEntered);
            myAggregationCombo.EnterKeyPressed += new EventHandler(OnAggregationComboEnterPressed);

            UpdateToolbarEnablements();
        }

        /// <summary>
        /// Focus is handed to the chart control whenever the window is activated.
        /// </summary>
        public override void onActivate(Form parent)
        {
            if (myMarketProfileControl != null) myMarketProfileControl.Focus();
        }

        public override void onDeactivate(Form parent)
        {
        }

        public override void DoDefaultInit()
        {
        }

		#endregion

		#region Serialization

        /// <summary>
        /// Writes format version 3, matching what the stream constructor reads. A missing symbol is
        /// stored as an empty string, which OnDeserialization reads as none; the MarketProfileData
        /// comes from GetProperties so it holds the control's current values.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", 3);
            if (mySymbol != null) info.AddValue("Symbol", mySymbol.ToString());
            else info.AddValue("Symbol", "");
            info.AddValue("Aggregation", myAggregation);
            info.AddValue("MarketProfileData", GetProperties());
            info.AddValue("AdditionalSettings", myAdditionalSettings);
            info.AddValue("SymbolLinkLevel", SymbolLinkLevel);
        }

        #endregion

        #region Symbol and Aggregation setting events

        /// <summary>
        /// A '/' moves focus to the aggregation combo. Otherwise the symbol box takes focus and its
        /// text is replaced by the typed character in upper case with the caret after it; typing
        /// 'x' gives "X" with SelectionStart 1, and further typing goes to the box.
        /// </summary>
        private void OnAlNumPressed(char key)
		{
			if (key == '/')
            {
                myAggregationCombo.Focus();
                return;
            }

            if (char.IsLetterOrDigit(key) || char.IsSymbol(key) || char.IsPunctuation(key))
			{
				mySymbolEntryTextBox.Focus();
				mySymbolEntryTextBox.Text = char.ToUpper(key).ToString();
				mySymbolEntryTextBox.SelectionStart = 1;
				UpdateToolbarEnablements();
				return; // Let autocomplete do it's thing.
			}
		}

		/// <summary>
		/// Letters and digits pressed while the form has focus (KeyPreview is on) start symbol
		/// entry and are marked handled before the base handler runs.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (char.IsLetterOrDigit(e.KeyChar))
			{
				OnAlNumPressed(e.KeyChar);
				e.Handled = true;
			}
			base.OnKeyPress (e);
		}

        private void OnSymbolEntryTextChanged(object sender, EventArgs e)
        {
            UpdateToolbarEnablements();
        }

		private void OnSymbolEntryTextChangedByUser(object sender, EventArgs e)
		{
			// A search mode of zero turns autocomplete off, so no query is sent. The subscription
			// is added only once and is removed on Escape, when a symbol is committed or on dispose.
			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0)
			{
				if (!mySubscribedToACEvents)
				{
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone += new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
					mySubscribedToACEvents = true;
				}
				SymbolsAutoComplete.Instance.AddQuery(mySymbolEntryTextBox.Text);
			}
		}

		/// <summary>
		/// Opens the autocomplete settings popup at the box's lower edge, 12 pixels in from the
		/// right, and asks to be told when the search type changes.
		/// </summary>
		private void OnSymbolEntryTextBox_ArrowRMBClick(object sender, EventArgs e)
		{
			SymbolsAutoComplete.Instance.SearchTypeChanged = new VoidFunction(OnACSearchTypeChanged);
			SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(sender as Control, new Point(((Control)sender).Width - 12, ((Control)sender).Height));
		}

		/// <summary>
		/// Copies the new search mode to the box and, if autocomplete is now on and text is
		/// present, reruns the query for the current text.
		/// </summary>
		private void OnACSearchTypeChanged()
		{
			mySymbolEntryTextBox.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
			if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0 && mySymbolEntryTextBox.Text.Length > 0)
				OnSymbolEntryTextChangedByUser(null, null);
		}

		/// <summary>
		/// Only results for the text still in the box and for the current search mode are shown, so
		/// late replies are dropped. Example: the user types XY then XYZ; a reply for "XY" arrives
		/// when the trimmed upper-case text is "XYZ" and is ignored. Null or empty result arrays
		/// are ignored too.
		/// </summary>
		private void OnAutoCompleteSearchDone(string keyword, int searchType, AutoCompleteSymbol[] symbols)
		{
			if (symbols != null && symbols.Length > 0 && keyword == mySymbolEntryTextBox.Text.Trim().ToUpperInvariant() && searchType == SymbolsAutoComplete.Instance.CurrentSearchMode)
			mySymbolEntryTextBox.LookupList = symbols;
		}

		/// <summary>
		/// Enter commits the typed symbol only when it differs from the current one; SaveLastSymbol
		/// runs first so a later Escape returns to this text. Focus returns to the chart either
		/// way.
		/// </summary>
		private void OnSymbolEntryEnterPressed(object sender, EventArgs e)
		{
            if (AnythingToChange())
            {
                SaveLastSymbol();
				OnSetSymbolButtonClicked(sender, new EventArgs());
            }

            myMarketProfileControl.Focus();
		}

        /// <summary>
        /// Escape (character 27) stops listening for autocomplete replies, puts back the last
        /// committed text and returns focus to the chart; other keys are left to the box.
        /// </summary>
        private void OnSymbolTextboxKeyPressed(object sender, KeyPressEventArgs e)
        {
			bool setFocus = false;
			if (e.KeyChar == (char)27)
			{
				if (mySubscribedToACEvents)
				{
					SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
					mySubscribedToACEvents = false;
				}
				RevertToLastSymbol();
				setFocus = true;
			}
			if (setFocus) myMarketProfileControl.Focus();
		}

        /// <summary>
        /// Picking an entry from the list copies it into the box and commits it like Enter, if it
        /// differs from the current symbol.
        /// </summary>
        private void OnSymbolEntryTextBoxSelectionChangeCommitted(object sender, EventArgs e)
        {
			mySymbolEntryTextBox.Text = (string)mySymbolEntryTextBox.SelectedItem;
			if (AnythingToChange())
            {
                SaveLastSymbol();
                OnSetSymbolButtonClicked(null, new EventArgs());
            }
        }

        /// <summary>
        /// Validates and commits the symbol box text. The validator may rewrite sy in place and
        /// shows a hint on failure, in which case nothing changes; a rewritten name is written back
        /// to the box. Autocomplete replies are no longer wanted once a symbol is committed.
        /// </summary>
        private void OnSetSymbolButtonClicked(object sender, EventArgs e)
        {
            if (mySymbolEntryTextBox.Text.Length == 0) return;
            
            string sy = mySymbolEntryTextBox.Text;
            if (!InputValidator.UpdateValidateSymbolNameAndShowHint(myKit, ref sy, mySymbolEntryTextBox.CurrentTextBox)) return;
            if (mySymbolEntryTextBox.Text != sy)
            {
                mySymbolEntryTextBox.Text = sy;
            }

			if (mySubscribedToACEvents)
			{
				SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
				mySubscribedToACEvents = false;
			}

			// SetMRUItem to the symbol combo's MRU list.
			mySymbolEntryTextBox.SetMRUItem(mySymbolEntryTextBox.Text);

			// With a current symbol, ChangeSymbolAction is used so undo returns to it; otherwise
			// SetSymbolAction, whose undo clears the symbol.
			if (mySymbol != null)
				UndoBuffer.Get.Execute(new MarketProfileForm.ChangeSymbolAction(this, mySymbol.ToString(), sy));
			else UndoBuffer.Get.Execute(new MarketProfileForm.SetSymbolAction(this, sy));

			myMarketProfileControl.Focus();
        }

        /// <summary>
        /// A list selection is already an Aggregation object, so it is cast and applied without
        /// parsing.
        /// </summary>
        private void OnAggregationEntered(object sender, EventArgs e)
        {
            Aggregation ag = (Aggregation)myAggregationCombo.SelectedItem;
            SetAggregation(ag);
        }

        /// <summary>
        /// Typed aggregation text is parsed; on a parse error the exception message is shown as a
        /// hint at the combo and nothing changes. The hint and closing the drop-down both need
        /// sender to be a ToolbarTextComboBox and are skipped otherwise.
        /// </summary>
        private void OnAggregationComboEnterPressed(object sender, EventArgs e)
        {
            ToolbarTextComboBox toolbarAggregationComboBox = sender as ToolbarTextComboBox;
            try
            {
                Aggregation ag = Aggregation.Parse(myAggregationCombo.Text);
                ClearAnyAggregationEntryErrors();
                SetAggregation(ag);
                if (toolbarAggregationComboBox != null) toolbarAggregationComboBox.DroppedDown = false;
				myMarketProfileControl.Focus();  // Focus back to the mp window in case it's hidden behind the dropped down list box.
            }
            catch (Exception ex)
            {
                if (toolbarAggregationComboBox != null) InputValidator.ShowHint(myAggregationCombo.Text, 0, ex.Message, true, toolbarAggregationComboBox);
            }
        }

        private void ClearAnyAggregationEntryErrors()
        {
			myAggregationCombo.ForeColor = SystemColors.ControlText;
		}

        /// <summary>
        /// ChangeAggregationAction reads the old aggregation from the form when built, so it is
        /// built here before the change is applied.
        /// </summary>
        private void SetAggregation(Aggregation ag)
        {
            UndoBuffer.Get.Execute(new MarketProfileForm.ChangeAggregationAction(this, ag));
            UpdateToolbarEnablements();
        }

        /// <summary>
        /// Opens the symbol chooser seeded with the box text. An empty result leaves everything as
        /// is, and of several chosen names only the first is used; no validator runs on this path.
        /// </summary>
        private void OnPickSymbolButtonClicked(object sender, EventArgs e)
        {
            string[] symbols = SymbolChoice.SymbolChoice.Choose(myKit, this, new Point(0, 0), new SymbolName(mySymbolEntryTextBox.Text), false, false);
            if (symbols.Length == 0) return;

            mySymbolEntryTextBox.Text = symbols[0];

			if (mySymbol != null) UndoBuffer.Get.Execute(new MarketProfileForm.ChangeSymbolAction(this, mySymbol.ToString(), mySymbolEntryTextBox.Text));
			else UndoBuffer.Get.Execute(new MarketProfileForm.SetSymbolAction(this, mySymbolEntryTextBox.Text));

			myMarketProfileControl.Focus();
        }

        private void UpdateToolbarEnablements()
        {
            bool somethingSelected = mySymbolEntryTextBox.Text.Length > 0;
        }

        /// <summary>
        /// True when no symbol is set or the box text differs from it; the comparison is
        /// case-sensitive, so box text "xyz" against symbol "XYZ" counts as a change.
        /// </summary>
        private bool AnythingToChange()
        {
            return (mySymbol == null || mySymbolEntryTextBox.Text != mySymbol.ToString());
        }

        /// <summary>
        /// Also called through Symbol.NameChanged, so the caption follows renames of the symbol.
        /// </summary>
        private void UpdateCaption()
        {
            string caption = "Market Profile";
            if (mySymbol != null) caption += " " + mySymbol.ErgonomicName;
            Caption = caption;
        }

        #endregion

        #region MarketProfile menu handling

        public override MenuItem[] TopLevelMenuItems
        {
            get { return myTopLevelMenuItems; }
        }

        /// <summary>
        /// The View menu is rebuilt on every popup, so its items are fresh each time.
        /// </summary>
        private void OnViewMenuPopup(Object sender, EventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            menu.MenuItems.Clear();
            menu.MenuItems.AddRange(GetViewMenuItems());
        }

        private MenuItem[] GetViewMenuItems()
        {
            MenuItem[] items =
            {
                new MenuItem("Display Settings...", new EventHandler(OnMenuProperties)),
            };
            return items;
        }

        /// <summary>
        /// The label names the first symbol in the clipboard, for example "Paste XYZ"; the item is
        /// disabled when there are no symbol names or the first has a null name. Clicking goes
        /// through OnMenuPaste, which reads the clipboard again.
        /// </summary>
        private MenuItem getPasteMenuItem()
        {
            MenuItem pasteMenu = new MenuItem("Paste Symbol", new EventHandler(this.OnMenuPaste));
            if (ClipboardSupport.AreSymbolNamesInClipboard())
            {
                IDataObject wholeObj = ClipboardWrapper.GetDataObject();
                DESymbols symbolsObj = (DESymbols)wholeObj.GetData(DEFormats.DESymbolFormat);
                string s = symbolsObj[0].Symbol;
                if (s != null) pasteMenu.Text = "Paste " + s;
                else pasteMenu.Enabled = false;
            }
            else pasteMenu.Enabled = false;
            return pasteMenu;
        }

        /// <summary>
        /// Built on each right click: paste, the shared form menu with a separator only if it has
        /// items, settings dialogs, display toggles whose check marks come from one GetProperties
        /// snapshot, and split and merge commands. A NullReferenceException part way through keeps
        /// the items added so far.
        /// </summary>
        private MenuItem[] GetContextMenuItems()
        {
            MenuItem pasteMenu = getPasteMenuItem();
            MenuItem propertiesMenu = new MenuItem("Display Settings...", new EventHandler(this.OnMenuProperties));
            MenuItem[] avalancheFormMenu = AvalancheFormMenuItems.Get(this);
            ArrayList menuItems = new ArrayList();
            try
            {
                menuItems.Add(pasteMenu);
                if (avalancheFormMenu.Length > 0)
                {
                    menuItems.Add(new MenuItem("-"));
                    menuItems.AddRange(avalancheFormMenu);
                }
                MarketProfileData md = GetProperties();
                menuItems.Add(new MenuItem("-"));
                menuItems.Add(propertiesMenu);
                menuItems.Add(GetSegmentPropertiesMenuItem());
                menuItems.Add(this.GetTickIncrementMenuItem());
                menuItems.Add(new MenuItem("-"));

				menuItems.Add(GetShowXAxisMenuItem(md));
				menuItems.Add(GetShowYAxisMenuItem(md));
				menuItems.Add(GetAutoScaleMenuItem(md));
				menuItems.Add(this.GetShowSnapshotWindowMenuItem(md));
				menuItems.Add(new MenuItem("-"));
				menuItems.Add(this.GetShowCursorMenuItem(md));

                menuItems.Add(new MenuItem("-"));

                menuItems.Add(this.GetAddSplitsMenuItem());
                menuItems.Add(this.GetRemoveSplitsMenuItem());
                menuItems.Add(this.GetRemoveAllSplitsMenuItem());

                menuItems.Add(new MenuItem("-"));

                menuItems.Add(this.GetMergeLeftMenuItem());
                menuItems.Add(this.GetUnmerge());
			}
			catch (NullReferenceException) { }

            return (MenuItem[])(menuItems.ToArray(typeof(MenuItem)));
        }

        /// <summary>
        /// Callback from the control. The flag is set on a clone and compared, so an undo step is
        /// recorded only when the cursor setting actually changes.
        /// </summary>
        private void SetDisplayCursor(bool b)
		{
			MarketProfileData oldProps = GetProperties();
			MarketProfileData newProps = oldProps.Clone();
			newProps.DisplayCursor = b;
			if (!oldProps.IsEqual(newProps))
			{
				UndoBuffer.Get.Execute(new MarketProfileForm.ApplyPropertiesToWindow(this, newProps));
			}
		}

        private MenuItem GetMergeLeftMenuItem()
        {
            return new MenuItem("Merge Left", new EventHandler(this.OnMergeLeft));
        }

        /// <summary>
        /// Enabled state follows the control; if reading it throws NullReferenceException the item
        /// stays enabled.
        /// </summary>
        private MenuItem GetUnmerge()
        {
            MenuItem menuItem = new MenuItem("Unmerge Distribution", new EventHandler(this.OnUnmerge));
            try { menuItem.Enabled = myMarketProfileControl.UnmergeEnabled; }
            catch (NullReferenceException) { }
            return menuItem;
        }

        private MenuItem GetUnmergeAll()
        {
            return new MenuItem("Unmerge All", new EventHandler(this.OnUnmergeAll));
        }

        private void OnMergeLeft(Object sender, EventArgs args)
        {
            myMarketProfileControl.MergeLeft();
        }

        private MenuItem GetAddSplitsMenuItem()
        {
            return new MenuItem("Add Splits", new System.EventHandler(this.OnAddSplits));
        }

        private MenuItem GetRemoveSplitsMenuItem()
        {
            MenuItem menuItem = new MenuItem("Remove Splits", new System.EventHandler(this.OnRemoveSplits));
            try { menuItem.Enabled = myMarketProfileControl.RemoveSplitsEnabled; }
            catch (NullReferenceException) { }
            return menuItem;
        }

        private MenuItem GetRemoveAllSplitsMenuItem()
        {
            return new MenuItem("Remove All Splits", new System.EventHandler(this.OnRemoveAllSplits));
        }

        public MenuItem GetSegmentPropertiesMenuItem()
        {
            return new MenuItem("Segment Properties...", new EventHandler(this.OnSegmentProperties));
        }

        public MenuItem GetTickIncrementMenuItem()
        {
            return new MenuItem("Set Tick Increment", new EventHandler(this.OnSetTickIncrement));
        }

        public MenuItem GetRefreshViewMenuItem()
        {
            return new MenuItem("Refresh", new EventHandler(this.OnRefreshView));
        }

        private void OnUnmerge(Object sender, EventArgs args)
        {
            myMarketProfileControl.Unmerge();
        }

        private void OnUnmergeAll(Object sender, EventArgs args)
        {
            myMarketProfileControl.UnmergeAll();
        }

        private void OnAddSplits(Object sender, EventArgs args)
        {
            myMarketProfileControl.AddSplits();
        }

        private void OnRemoveSplits(Object sender, EventArgs args)
        {
            myMarketProfileControl.RemoveSplits();
        }

        private void OnRemoveAllSplits(Object sender, EventArgs args)
        {
            myMarketProfileControl.RemoveAllSplits();
        }

        /// <summary>
        /// The settings string is read before and after the modal dialog so myAdditionalSettings
        /// reflects whatever the dialog changed.
        /// </summary>
        private void OnSegmentProperties(Object sender, EventArgs args)
        {
            updateAdditionalSettingsFromControl();
            myMarketProfileControl.InvokeTimeSegmentDialog();
            updateAdditionalSettingsFromControl();
        }

        /// <summary>
        /// Same read-before-and-after pattern around the tick dialog.
        /// </summary>
        private void OnSetTickIncrement(Object sender, EventArgs args)
        {
            updateAdditionalSettingsFromControl();
            bool autoScaleEnabled = myMarketProfileControl.AutoScale;
			myMarketProfileControl.InvokeTickDialog();
            updateAdditionalSettingsFromControl();
        }

        private void OnRefreshView(Object sender, EventArgs args)
        {
            myMarketProfileControl.RefreshView();
        }

        /// <summary>
        /// Check marks show the current state; each toggle handler inverts the item's Checked
        /// value, so clicking a checked X-Axis item hides the axis.
        /// </summary>
        private MenuItem GetShowXAxisMenuItem(MarketProfileData props)
        {
            MenuItem item = new MenuItemWithErrorHandling("X-Axis", new System.EventHandler(this.OnShowXAxis));
            item.Checked = props.ShowHorizontalAxis;
            return item;
        }

        private MenuItem GetShowYAxisMenuItem(MarketProfileData props)
        {
            MenuItem item = new MenuItemWithErrorHandling("Y-Axis", new System.EventHandler(this.OnShowYAxis));
            item.Checked = props.ShowVerticalAxis;
            return item;
        }

        private MenuItem GetShowSnapshotWindowMenuItem(MarketProfileData props)
        {
            MenuItem item = new MenuItemWithErrorHandling("Snapshot Window", new System.EventHandler(this.OnShowSnapshotWindow));
            item.Checked = props.ShowSnapshotWindow;
            return item;
        }

		private MenuItem GetShowVolumeMenuItem(MarketProfileData props)
		{
			MenuItem item = new MenuItemWithErrorHandling("Volume", new System.EventHandler(this.OnShowVolume));
			item.Checked = props.DisplayVolume;
			return item;
		}

        private MenuItem GetShowCursorMenuItem(MarketProfileData props)
        {
            MenuItem item = new MenuItemWithErrorHandling("Cursor", new System.EventHandler(this.OnShowCursor));
            item.Checked = props.DisplayCursor;
            return item;
        }

        /// <summary>
        /// Unlike the other toggles, the check comes from the control's live AutoScale value rather
        /// than from props, and the settings string is refreshed from the control as well.
        /// </summary>
        private MenuItem GetAutoScaleMenuItem(MarketProfileData props)
        {
            MenuItem item = new MenuItemWithErrorHandling("Auto Scale", new System.EventHandler(this.OnToggleAutoScale));
            updateAdditionalSettingsFromControl();
            item.Checked = myMarketProfileControl.AutoScale;
            return item;
        }

        /// <summary>
        /// The properties are cloned before editing because GetProperties returns the live myProps
        /// object; ApplyPropertiesToWindow then records that unedited object as its old data.
        /// </summary>
        private void OnShowXAxis(Object sender, EventArgs args)
        {
            MarketProfileData md = this.GetProperties().Clone();
            md.ShowHorizontalAxis = !((MenuItem)sender).Checked;
            UndoBuffer.Get.Execute(new MarketProfileForm.ApplyPropertiesToWindow(this, md));
        }

        private void OnShowYAxis(Object sender, EventArgs args)
        {
            MarketProfileData md = this.GetProperties().Clone();
            md.ShowVerticalAxis = !((MenuItem)sender).Checked;
            UndoBuffer.Get.Execute(new MarketProfileForm.ApplyPropertiesToWindow(this, md));
        }

        private void OnShowSnapshotWindow(Object sender, EventArgs args)
        {
            MarketProfileData md = this.GetProperties().Clone();
            md.ShowSnapshotWindow = !((MenuItem)sender).Checked;
            UndoBuffer.Get.Execute(new MarketProfileForm.ApplyPropertiesToWindow(this, md));
        }

		private void OnShowVolume(Object sender, EventArgs args)
		{
			MarketProfileData md = this.GetProperties().Clone();
			md.DisplayVolume = !((MenuItem)sender).Checked;
			UndoBuffer.Get.Execute(new MarketProfileForm.ApplyPropertiesToWindow(this, md));
		}

        private void OnShowCursor(Object sender, EventArgs args)
        {
            MarketProfileData md = this.GetProperties().Clone();
            md.DisplayCursor = !((MenuItem)sender).Checked;
            UndoBuffer.Get.Execute(new MarketProfileForm.ApplyPropertiesToWindow(this, md));
        }

        /// <summary>
        /// Sets the control's AutoScale directly, without an undo action, and refreshes
        /// myAdditionalSettings from the control afterwards.
        /// </summary>
        private void OnToggleAutoScale(Object sender, EventArgs args)
        {
            updateAdditionalSettingsFromControl();
            myMarketProfileControl.AutoScale = !((MenuItem)sender).Checked;
			updateAdditionalSettingsFromControl();
		}

        #region event handlers

        /// <summary>
        /// Paste shares the drop path; a clipboard failure shows the data exchange error dialog
        /// instead of throwing.
        /// </summary>
        private void OnMenuPaste(object sender, EventArgs e)
        {
            try
            {
                IDataObject wholeObj = ClipboardWrapper.GetDataObject();
                executeDropOrPaste(wholeObj, false);
            }
            catch (ClipboardException) { DataExchangeExceptionDialog.Execute(this); }
        }

		/// <summary>
		/// Builds the window settings action; its two-argument constructor records the form's
		/// current properties as the undo state.
		/// </summary>
		private static UserAction GetApplyPropertiesToWindowAction(MarketProfileForm marketProfileForm, MarketProfileData newData)
		{
			return new ApplyPropertiesToWindow(marketProfileForm, newData);
		}

		/// <summary>
		/// setData receives the live properties object, so a clone taken first is the baseline for
		/// comparison. On OK, up to two actions go into one CompositeAction: one for this window if
		/// the data changed, one for the defaults of new windows if that box is ticked and the data
		/// differs from them. The composite takes its single action's name, or a combined name for
		/// both; with none, nothing runs.
		/// </summary>
		private void OnMenuProperties(object sender, EventArgs e)
		{
			using (MarketProfileProperties properties = new MarketProfileProperties(this))
			{
				properties.ApplyTo = new MarketProfileProperties.ApplyToHandler(OnApplyPropertiesHandler);
				MarketProfileData data = GetProperties();
				MarketProfileData oldData = data.Clone();
				properties.setData(data);
				
				if (properties.ShowDialog(this)==DialogResult.OK)
				{
					MarketProfileData newData = properties.getData();

					CompositeAction compositeAction = new CompositeAction("");

					if (!newData.IsEqual(oldData))
					{
						UserAction action1 = GetApplyPropertiesToWindowAction(this, newData);
						compositeAction.AddUserAction(action1);
						compositeAction.SetActionName(action1.GetActionName());
					}

					if (!newData.IsEqual(MarketProfileTemplate.DefaultMarketProfileData) && properties.IsChangeDefaultChecked)
					{
						UserAction action2 = new MarketProfileTemplate.ChangeDefaultPropertiesForNewWindows(newData);
						compositeAction.AddUserAction(action2);
						if (compositeAction.ActionCount == 1) compositeAction.SetActionName(action2.GetActionName());
						else compositeAction.SetActionName("Change Market Profile Window and Default Market Profile Display Settings");
					}

					if (compositeAction.ActionCount > 0)
					{
						UndoBuffer.Get.Execute(compositeAction);
					}
				}
			}
		}

		/// <summary>
		/// Applies newData to every MarketProfileForm in the environment whose settings differ, and
		/// optionally to the defaults, as one undo step. Example: three windows, one already
		/// matching, and the defaults box ticked with new values give two window actions and one
		/// defaults action, named "Change Default and Display Settings For " plus the environment
		/// name. With nothing to change, nothing is executed.
		/// </summary>
		private void OnApplyPropertiesHandler(AvalancheEnvironmentForms env, MarketProfileData newData, bool isChangeDefaultChecked)
		{
			CompositeAction compositeAction = new CompositeAction("");

			bool needWindowAction = false;
			bool needDefaultsAction = false;

			foreach (AvalancheForm form in env.FormSet)
			{
				if (form is MarketProfileForm)
				{
					MarketProfileForm marketProfileForm = (MarketProfileForm)form;
					MarketProfileData oldData = marketProfileForm.GetProperties();

					if (!newData.IsEqual(oldData))
					{
						// Each form gets its own copy of newData, so no two forms share one
						// properties object.
						UserAction action1 = GetApplyPropertiesToWindowAction(marketProfileForm, newData.Clone());
						compositeAction.AddUserAction(action1);
						needWindowAction = true;
					}
				}
			}

			if (isChangeDefaultChecked && !newData.IsEqual(MarketProfileTemplate.DefaultMarketProfileData))
			{
				UserAction action2 = new MarketProfileTemplate.ChangeDefaultPropertiesForNewWindows(newData);
				compositeAction.AddUserAction(action2);
				needDefaultsAction = true;
			}

			if (compositeAction.ActionCount > 0)
			{
				if (needDefaultsAction)
				{
					if (needWindowAction) compositeAction.SetActionName("Change Default and Display Settings For " + env.AvalancheEnvironmentName);
					else compositeAction.SetActionName("Change Default Chart Display Settings");
				}
				else
				{
					if (needWindowAction) compositeAction.SetActionName("Change Display Settings For " + env.AvalancheEnvironmentName);
				}

				UndoBuffer.Get.Execute(compositeAction);
			}
		}

		#endregion

		#endregion

		#region viewing and updating property window settings
		/// <summary>
		/// Copies every field of myProps into the control and redraws. updateFromControl copies the
		/// same list back the other way, so a new setting has to be added to both or it is lost on
		/// the next GetProperties.
		/// </summary>
		private void updateControl()
        {
            myMarketProfileControl.TextFont = myProps.TextFont;
            myMarketProfileControl.TextColor = myProps.TextColor;
            myMarketProfileControl.BackgroundColor = myProps.BackgroundColor;
            myMarketProfileControl.GridColor = myProps.GridColor;
            myMarketProfileControl.OpenColor = myProps.OpenColor;
            myMarketProfileControl.LastColor = myProps.LastColor;
            myMarketProfileControl.MiddleColor = myProps.MiddleColor;
            myMarketProfileControl.IBColor = myProps.InitialBalanceColor;
            myMarketProfileControl.VolumeColor = myProps.VolumeColor;
            myMarketProfileControl.ValueAreaColor = myProps.ValueAreaColor;
            myMarketProfileControl.POCColor = myProps.PointOfControlColor;
            myMarketProfileControl.CursorForegroundColor = myProps.CursorForegroundColor;
            myMarketProfileControl.CursorBackgroundColor = myProps.CursorBackgroundColor;
            myMarketProfileControl.ShowHorizontalAxis = myProps.ShowHorizontalAxis;
            myMarketProfileControl.ShowVerticalAxis = myProps.ShowVerticalAxis;
			myMarketProfileControl.DisplayVolume = myProps.DisplayVolume;
			myMarketProfileControl.DisplayCursor = myProps.DisplayCursor;
            myMarketProfileControl.DisplayTPO = myProps.DisplayTPO;
            myMarketProfileControl.IBBars = myProps.IBBars;
            myMarketProfileControl.SnapshotWindowFont = myProps.SnapshotFont;
            myMarketProfileControl.ShowSnapshotWindow = myProps.ShowSnapshotWindow;
            myMarketProfileControl.SnapshotHorizontal = myProps.SnapshotHorizontal;
            myMarketProfileControl.SnapshotForegroundColor = myProps.SnapshotForegroundColor;
            myMarketProfileControl.SnapshotBackgroundColor = myProps.SnapshotBackgroundColor;
            myMarketProfileControl.RefreshView();
        }

        /// <summary>
        /// A null string leaves the control's settings unchanged.
        /// </summary>
        private void updateControlAdditionalSettings()
        {
            if (myAdditionalSettings != null)
                myMarketProfileControl.AdditionalSettings = myAdditionalSettings;
        }

        /// <summary>
        /// Called by GetProperties before myProps is handed out.
        /// </summary>
        private void updateFromControl()
        {
            myProps.TextFont = myMarketProfileControl.TextFont;
            myProps.TextColor = myMarketProfileControl.TextColor;
            myProps.BackgroundColor = myMarketProfileControl.BackgroundColor;
            myProps.GridColor = myMarketProfileControl.GridColor;
            myProps.OpenColor = myMarketProfileControl.OpenColor;
            myProps.LastColor = myMarketProfileControl.LastColor;
            myProps.MiddleColor = myMarketProfileControl.MiddleColor;
            myProps.InitialBalanceColor = myMarketProfileControl.IBColor;
            myProps.VolumeColor = myMarketProfileControl.VolumeColor;
            myProps.ValueAreaColor = myMarketProfileControl.ValueAreaColor;
            myProps.PointOfControlColor = myMarketProfileControl.POCColor;
            myProps.CursorForegroundColor = myMarketProfileControl.CursorForegroundColor;
            myProps.CursorBackgroundColor = myMarketProfileControl.CursorBackgroundColor;
            myProps.ShowHorizontalAxis = myMarketProfileControl.ShowHorizontalAxis;
            myProps.ShowVerticalAxis = myMarketProfileControl.ShowVerticalAxis;
			myProps.DisplayVolume = myMarketProfileControl.DisplayVolume;
			myProps.DisplayCursor = myMarketProfileControl.DisplayCursor;
            myProps.DisplayTPO = myMarketProfileControl.DisplayTPO;
            myProps.IBBars = myMarketProfileControl.IBBars;
            myProps.SnapshotFont = myMarketProfileControl.SnapshotWindowFont;
            myProps.ShowSnapshotWindow = myMarketProfileControl.ShowSnapshotWindow;
            myProps.SnapshotHorizontal = myMarketProfileControl.SnapshotHorizontal;
            myProps.SnapshotForegroundColor = myMarketProfileControl.SnapshotForegroundColor;
            myProps.SnapshotBackgroundColor = myMarketProfileControl.SnapshotBackgroundColor;
		}

        /// <summary>
        /// Reads the control's current settings string; called around each dialog or toggle that
        /// can change it.
        /// </summary>
        private void updateAdditionalSettingsFromControl()
        {
            myAdditionalSettings = myMarketProfileControl.AdditionalSettings;
        }

        /// <summary>
        /// Pass on focus to MarketProfileControl.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (myMarketProfileControl != null) myMarketProfileControl.Focus();
        }

        #endregion

        public override IToolbarItemProxy[] GetToolbarItemProxies()
        {
            return myProxies;
        }

        private void DragEnterHandler(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        private void DragOverHandler(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }

        private void DragLeaveHandler(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Shared by paste and drop. Takes the first symbol from the simple symbol format, or else
        /// the compound one, and requires at least one. An entry with an aggregation changes symbol
        /// and aggregation together; one with none changes only the symbol. Unparsable aggregation
        /// text falls back to Daily, so an entry with aggregation "xyz" becomes a symbol plus Daily
        /// change.
        /// </summary>
        public void executeDropOrPaste(IDataObject dobj, bool isDrop)
        {
            DESymbols symbols = (dobj.GetDataPresent(DEFormats.DESymbolFormat)) ?
                                ((DESymbols)dobj.GetData(DEFormats.DESymbolFormat)) :
                                ((DESymbols)dobj.GetData(DEFormats.DECompoundSymbolFormat));

            Param.Check(symbols.Count > 0);

            Aggregation ag;

            try
            {
                ag = Aggregation.Parse(symbols[0].Aggregation);
            }
            catch (Exception)
            {
                ag = Aggregation.Daily;
            }

            UserAction userAction;
            if (symbols[0].Aggregation == null)
            {
                if (mySymbol != null) userAction = new MarketProfileForm.ChangeSymbolAction(this, mySymbol.ToString(), symbols[0].ChartExpression);
                else userAction = new MarketProfileForm.SetSymbolAction(this, symbols[0].ChartExpression);
            }
            else
            {
                if (mySymbol != null) userAction = new MarketProfileForm.ChangeSymbolAndAggregationAction(this, mySymbol.ToString(), symbols[0].ChartExpression, ag);
                else userAction = new MarketProfileForm.SetSymbolAndAggregationAction(this, symbols[0].ChartExpression, ag);
            }

            // An expression error while building the symbol is shown in a dialog and ends the
            // operation; after a successful drop the action name, the dropped expression and a
            // description are written back into the data object.
            bool noErrors = true;
            try
            {
                UndoBuffer.Get.Execute(userAction);
            }
            catch (ExpressionException ex)
            {
                using (global::Avalanche.Application.Charts.SymbolCreationErrorDialog dialog = new global::Avalanche.Application.Charts.SymbolCreationErrorDialog())
                {
                    dialog.AddExpressionException(ex, symbols[0].ChartExpression);
                    dialog.ShowDialog(this);
                }
                noErrors = false;
            }

            if (isDrop & noErrors)
            {
                dobj.SetData(DEFormats.DEDropActionNameFormat, userAction.GetActionName());
                dobj.SetData(DEFormats.DEWhatDroppedFormat, symbols[0].ChartExpression);
                dobj.SetData(DEFormats.DEDropDescriptionFormat, "Historic Data");
            }
        }

        /// <summary>
        /// Drops pass isDrop as true, so the outcome is written back into the dragged data object.
        /// </summary>
        private void DragDropHandler(object sender, System.Windows.Forms.DragEventArgs e)
        {
            IDataObject dobj = e.Data;
            executeDropOrPaste(dobj, true);
        }

        /// <summary>
        /// Sets the box text and makes it the text Escape returns to; SaveLastSymbol records the
        /// box as it stands and RevertToLastSymbol puts the recorded text back.
        /// </summary>
        public void SetSymbolText(String symbol)
        {
            myLastSymbol = symbol;
            mySymbolEntryTextBox.Text = symbol;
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
        /// Used by the scaling undo actions; these change only the control, and
        /// myAdditionalSettings is not refreshed here.
        /// </summary>
        internal void TurnAutoScaleOn()
        {
            myMarketProfileControl.AutoScale = true;
        }

        internal void TurnAutoScaleOff()
        {
            myMarketProfileControl.AutoScale = false;
        }

        /// <summary>
        /// Returns the form's own myProps object after copying the control's values into it, not a
        /// copy; callers that edit the result clone it first.
        /// </summary>
        public MarketProfileData GetProperties()
        {
            updateFromControl();
            return myProps;
        }

        /// <summary>
        /// Keeps a reference to newData rather than a copy, then pushes it to the control.
        /// </summary>
        public void ApplyProperties(MarketProfileData newData)
        {
            myProps = newData;
            updateControl();
        }

        /// <summary>
        /// Stores the string and pushes it to the control unless it is null.
        /// </summary>
        public void ApplyAdditionalSetings(string newData)
        {
            myAdditionalSettings = newData;
            updateControlAdditionalSettings();
        }

        public string AdditionalSettings
        {
            get
            {
                return myAdditionalSettings;
            }
        }

		#region Symbol Name Fixer
		// This functionality is required by Avalanche.MarketProfile.dll because it contains a Symbol Name Fixer.

		public String CurrentSymbol
		{
			// Null when no symbol is set.
			get
			{
				return (mySymbol == null) ? null : mySymbol.ToString();
			}
			// Replaces the symbol through SetDataSource, keeping aggregation and settings, without
			// an undo action.
			set
			{
				SetDataSource(value, myAggregation, myAdditionalSettings);
				mySymbolEntryTextBox.SelectAll();
			}
		}

		/// <summary>
		/// Case-insensitive match against the current symbol; returns the number of replacements, 1
		/// or 0. Example: old "xyz" with current "XYZ" matches and the window switches to
		/// newSymbol.
		/// </summary>
		public int ReplaceSymbol(string oldSymbol, string newSymbol)
		{
			if (oldSymbol != null && CurrentSymbol != null && oldSymbol.ToUpper() == CurrentSymbol.ToUpper())
			{
				CurrentSymbol = newSymbol;
				return 1;
			}
			return 0;
		}
		#endregion

        #region Symbol Link functionality. 
        // This functionality is required by Avalanche.MarketProfile.dll because it contains a cursor window.
		public new ESymbolLinkLevel SymbolLinkLevel
		{
			get { return base.SymbolLinkLevel; }
			set { base.SymbolLinkLevel = value; }
		}

		/// <summary>
		/// A linked symbol that fails validation is ignored. Otherwise SetSymbolAction runs through
		/// the undo buffer whether or not a symbol is already set, so undoing it leaves the window
		/// without a symbol.
		/// </summary>
		public void ReceiveSymbolLink(string linkedSymbol)
		{
			if (InputValidator.ValidateSymbolName(myKit, linkedSymbol).IsError) return;

			UndoBuffer.Get.Execute (new MarketProfileForm.SetSymbolAction(this, linkedSymbol));
		}
		#endregion
    }
}
