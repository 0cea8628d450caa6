/*
 * Keeps the state of one option-board tab and defines the undoable commands that change it.
 * PageData links a tab page, a display control and display properties. Setting Expression starts a
 * live option chain search, and OnSearchStatusChanged turns its hits into one grid row per strike
 * plus an underlyer data source, or asks the form to split a '*' expression into several pages.
 * Serialization stores only properties, expression and tab text, so a deserialized page needs its
 * tab page and display control assigned before FinishDeserializing rebuilds the view. Each action
 * class applies a change through OptionBoardForm, reverses it in PerformUndoAction and returns
 * itself.
 */
namespace DalleZo.Avalanche.OptionBoard {
	using System;
	using System.Collections;
	using System.Runtime.Serialization;
	using System.Windows.Forms;
	using DalleZo.Utility;
	using DalleZo.Utility.Undo;
	using DalleZo.Utility.Serialization;
	using DalleZo.Avalanche.Header;
	using DalleZo.Avalanche.PlugIn;
	using Crownwood.Magic.Controls;
	using TabPage = Crownwood.Magic.Controls.TabPage;
	
	
	/// <summary>
	/// Owns the current search reference and the underlyer data source while a query is active, and
	/// releases both in DeinitializePage.
	/// </summary>
	[Serializable]
	public class PageData : IDisposable, ISerializable, DomObjectContainer, DomObject {
		/// <summary>
		/// myTabTextSet stays false, so a later non-empty Expression replaces the title given here.
		/// ApplyProperties also subscribes to the control's column events, so the control must not
		/// be null.
		/// </summary>
		public PageData(TabPage tabPage, 
					string tabText,
					OBDisplayControl displayControl, OptionBoardProperties properties) {
			myTabPage = tabPage;
			myDisplayControl = displayControl;
			myTabPage.Title = tabText;
			myTabText = tabText;
			myProperties = properties;
			ApplyProperties();
		}
		
		/// <summary>
		/// Restores only the four stored values. The tab page, display control and data source stay
		/// null until the owner assigns them and calls FinishDeserializing.
		/// </summary>
		public PageData(SerializationInfo info, StreamingContext context) {
			myProperties = (OptionBoardProperties) info.GetValue("Properties", typeof(OptionBoardProperties));
			myExpression = info.GetString("Expression");
			myTabText = info.GetString("TabText");
			myTabTextSet = info.GetBoolean("TabTextSet");
		}
		
		/// <summary>
		/// Writes exactly the keys the deserializing constructor reads back. UI objects, data
		/// sources and the live search are not stored.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Properties", myProperties);
			info.AddValue("Expression", myExpression);
			info.AddValue("TabText", myTabText);
			info.AddValue("TabTextSet", myTabTextSet);
		}
		
		public OBDisplayControl DisplayControl {
			get {
				return myDisplayControl;
			}
			set {
				myDisplayControl = value;
			}
		}
		
		public TabPage TabPage {
			get {
				return myTabPage;
			}
			set {
				myTabPage = value;
			}
		}
		
		public OptionBoardProperties Properties {
			get { 
				return myProperties;
			}
			// When all three field lists equal the current ones, the old column widths are copied
			// onto the new object, because the columns are unchanged. A first assignment or any
			// change in the field lists keeps the new widths as given. The object is stored as
			// passed, and the control is not updated until ApplyProperties runs.
			set {
				if (myProperties == null
				|| !myProperties.Fields.Equals(value.Fields)
				|| !myProperties.CallsFields.Equals(value.CallsFields)	
				|| !myProperties.PutsFields.Equals(value.PutsFields) ) 
				{
					myProperties = value;
				} else {
					// we are preserving column widths
					double[] storedWidths = myProperties.Widths;
					myProperties = value;
					myProperties.Widths = storedWidths;
				}
			}
		}

		/// <summary>
		/// Call this after TabPage and DisplayControl are assigned, and after DataSource is
		/// assigned if a search should start. Re-running the stored expression also applies the
		/// custom-name rule to the title.
		/// </summary>
		public void FinishDeserializing() {
			myTabPage.Title = myTabText;
			ApplyProperties();
			if(myExpression != null && myExpression.Trim() != "") {
				Expression = myExpression;
			}			
		}

		public void GetDomSubObjects(DomObjectCollection collection) {
			collection.Add("OBDC", myDisplayControl);
		}
		
		public OBDataSource DataSource {
			get {
				return myDataSource;
			}
			set {
				myDataSource = value;
			}
		}
		
		public string Expression {
			get {
				return myExpression;
			}
			set {
				// Clears the grid, the previous search and the underlyer first, so the page starts
				// empty for the new expression.
				DeinitializePage();
								
				// Empty or whitespace input leaves the page inactive with the plain tab text as
				// its title, and starts no search.
				if (value == null || value.Trim() == "") {
					myDisplayControl.DisplayState = EDisplayState.Inactive;
					myExpression = "";
					myTabPage.Title = myTabText;
					return;
				} else {
					myExpression = value;
				}

				// A name set through TabText takes priority; otherwise the tab shows the
				// expression itself.
				if (!myTabTextSet) {
					myTabPage.Title = value;
				}
				
				if(mySearch != null)
				{
					mySearch.StatusChangedEvent -= OnSearchStatusChanged;
					mySearch.CancelSearch();  // if this is still pending - cancel it
					mySearch.DecrementRefCount();
					mySearch = null;
					myDisplayControl.DisplayState = EDisplayState.Inactive;
				}

				// Without a data source whose Kit is an OptionChainSearchFacet, the expression is
				// stored but nothing is queried.
				if(myDataSource == null)
					return;
				OptionChainSearchFacet facet = myDataSource.Kit as OptionChainSearchFacet;
				if(facet == null)
					return;
				
				myDisplayControl.DisplayState = EDisplayState.WaitingQueryMessage;
				
				// The expression is decoded before the facet receives it. If the returned search
				// is already up to date, the handler is called directly, so a finished search
				// still gets handled.
				mySearch = facet.GetOptionChainSearchFor(DalleZo.Utility.SymbolNameEncoder.Decode(myExpression));
				mySearch.StatusChangedEvent += OnSearchStatusChanged;
				if(mySearch.StatusCode == StatusCode.UpToDate)
					OnSearchStatusChanged(mySearch);
			}
		}
		
		public string TabText {
			get {
				return myTabPage.Title;
			}
			// Empty input clears the custom name: the title falls back to the expression, or to
			// "Sheet" when there is none. Any other text becomes a custom name that the Expression
			// setter does not overwrite.
			set {
				if (value == null || value.Trim() == "") {
					myTabTextSet = false;
					myTabText = "Sheet";
					if (myExpression!=null && myExpression.Trim()!="") {
						myTabPage.Title = myExpression;
					}
					else {
						myTabPage.Title = myTabText;
					}
				}
				else {
					myTabTextSet = true;
					myTabText = value;
					myTabPage.Title = value;
				}
			}
		}
				
		/// <summary>
		/// This and the next three properties write to the stored properties, so the value is
		/// serialized, and to the display control, so it shows at once.
		/// </summary>
		public bool ShowAll {
			get {
				return myProperties.ShowAllRows;
			}
			set {
				myProperties.ShowAllRows = value;
				myDisplayControl.ShowAllSymbols = value;
			}
		}
		
		public bool HideScrollbar {
			get {
				return myProperties.HideScrollbar;
			}
			set {
				myProperties.HideScrollbar = value;
				myDisplayControl.HideScrollbar = value;
			}
		}

		public bool UseShortText {
			get {
				return myProperties.UseShortText;
			}
			set {
				myProperties.UseShortText = value;
				myDisplayControl.UseShortText = value;
			}
		}

		public int LinesToDisplay {
			get {
				return myProperties.RowsToDisplay;
			}
			set {
				myProperties.RowsToDisplay = value;
				myDisplayControl.LinesToDisplay = value;
			}
		}

		public string[] SelectedSymbols {
			get {
				return myDisplayControl.SelectedSymbols;
			}
		}

		public bool IsSelectionEmpty {
			get {
				return myDisplayControl.IsSelectionEmpty;
			}
		}

		public string GetSelectionAsText() {
			return myDisplayControl.GetSelectionAsText();
		}

		public string GetSelectionAsLink(bool isRtd, bool withHeaders) {
			return myDisplayControl.GetSelectionAsLink(isRtd, withHeaders);
		}

		public string GetRowsAsLink(bool isRtd, bool selectedOnly, bool withHeaders) {
			return myDisplayControl.GetRowsAsLink(isRtd, selectedOnly, withHeaders);
		}

		/// <summary>
		/// Returns an empty string while no underlyer exists, for example before a search completes
		/// or after the page is deinitialized.
		/// </summary>
		public string UnderlyerSymbolName {
			get {
				if(myUnderlyerDataSource != null) {
					return myUnderlyerDataSource.SymbolName;
				} else
					return "";
			}
		}

		public DragDropEffects DoSystemDragDrop(object data, DragDropEffects allowedEffects){
			return myDisplayControl.DoSystemDragDrop(data, allowedEffects);
		}
		
		/// <summary>
		/// Releases the search and disposes the underlyer before the tab page is disposed. The
		/// display control is not disposed directly here.
		/// </summary>
		public void Dispose() {
			DeinitializePage();
			
			if (myTabPage != null) {
				myTabPage.Dispose();
			}
		}

		/// <summary>
		/// Initializes the underlyer only if it is not yet initialized, then repaints. Row sources
		/// are left as they are.
		/// </summary>
		public void WakeUpDataSources() {
			if(myUnderlyerDataSource != null) {
				if (!myUnderlyerDataSource.IsInitialized) {
					myUnderlyerDataSource.Initialize();
				}
			}
			myDisplayControl.Invalidate();
		}

		/// <summary>
		/// Reverses what a search set up. The search and underlyer are unsubscribed before they are
		/// released, so no later event reaches this page. The underlyer is detached from the
		/// control before it is disposed.
		/// </summary>
		private void DeinitializePage() {
			// underlying datasources
			if (myDisplayControl.DisplayState != EDisplayState.Inactive) {
				myDisplayControl.DisplayState = EDisplayState.Inactive;			
			}
			myDisplayControl.SetGridDataSources(new OBRowDataSource[]{});
			if(mySearch!= null)
			{
				mySearch.StatusChangedEvent -= OnSearchStatusChanged;
				mySearch.DecrementRefCount();
				mySearch = null;
			}
			if(myUnderlyerDataSource != null)
			{
				myUnderlyerDataSource.StatusChangedEvent -= OnUnderlyerStatusChanged;
				myUnderlyerDataSource.FieldsChanged -= OnUnderlyerFieldsChanged;
				myDisplayControl.SetUnderlyerDataSource(null);
				myUnderlyerDataSource.Dispose();
				myUnderlyerDataSource = null;
			}
		}
		
		/// <summary>
		/// Because ApplyProperties always disconnects before connecting, repeated calls leave
		/// exactly one subscription per handler.
		/// </summary>
		private void ConnectDCEvents() {
			myDisplayControl.ColumnMoved += new ColumnMovedType(OnColumnMoved);
			myDisplayControl.ColumnsChanged += new ColumnsChangedType(OnColumnsChanged);
			myDisplayControl.UnderlyerColumnMoved += new ColumnMovedType(OnUnderlyerColumnMoved);
			myDisplayControl.UnderlyerColumnsChanged += new ColumnsChangedType(OnUnderlyerColumnsChanged);			
		}
		
		/// <summary>
		/// Removing with a new delegate works because delegates compare equal by target and method.
		/// </summary>
		private void DisconnectDCEvents() {
			myDisplayControl.ColumnMoved -= new ColumnMovedType(OnColumnMoved);
			myDisplayControl.ColumnsChanged -= new ColumnsChangedType(OnColumnsChanged);			
			myDisplayControl.UnderlyerColumnMoved -= new ColumnMovedType(OnUnderlyerColumnMoved);
			myDisplayControl.UnderlyerColumnsChanged -= new ColumnsChangedType(OnUnderlyerColumnsChanged);			
		}
		
		private void OnSearchStatusChanged(StatusSource source)
		{
			// Intermediate Updating notifications are ignored. The handler acts only on a final
			// status.
			if(source.StatusCode == StatusCode.Updating)
				return;
			LiveOptionChainSearch searchSource = source as LiveOptionChainSearch;
			// Events from a search this page has already dropped are ignored.
			if(searchSource == null || searchSource != mySearch)
				return;
			// Unsubscribes at once, so the handler runs at most once per search.
			mySearch.StatusChangedEvent -= OnSearchStatusChanged;
			
			
			// UpToDate with hits either splits the page or builds the grid. UpToDate with no hits
			// goes to the no-results branch, and any other status counts as a failure.
			if(mySearch.StatusCode == StatusCode.UpToDate && searchSource.Hits.Length > 0)
			{
				//test for multi-expressions
				if(myExpression.StartsWith("*")) {
					string multiexpr = myExpression.Substring(1).Trim();
					// check for suffix
                    string suffix = "";
					// For "*ABC-X 2-4", the text after '*' is split on spaces. The first word,
					// "ABC-X", is the base, and the second word, if any, is the optional series.
					string[] splitexpr = multiexpr.Split(new char[]{' '});
					multiexpr = splitexpr[0];
					// The base is cut at its first '-' only when that '-' is not at index 0, so
					// "ABC-X" gives the base "ABC" and the suffix "-X".
					if(multiexpr.IndexOf("-") > 0) {
						int p = multiexpr.IndexOf("-");
						suffix = multiexpr.Substring(p);
						multiexpr = multiexpr.Substring(0, p);
					}

					//test for the [series] style
					int seriesFrom = -1, seriesTo = -1;
					// The series word must be digits, a dash, then digits, and longer than two
					// characters. "2-4" gives seriesFrom 2 and seriesTo 4; otherwise both stay -1
					// and all atoms are kept.
					if(splitexpr.Length > 1 && splitexpr[1].Length > 2 && System.Text.RegularExpressions.Regex.IsMatch(splitexpr[1], "^[0-9]+-[0-9]+$", System.Text.RegularExpressions.RegexOptions.Singleline))
					{
						seriesFrom = int.Parse(System.Text.RegularExpressions.Regex.Match(splitexpr[1], "^[0-9]+").Value);
						seriesTo = int.Parse(System.Text.RegularExpressions.Regex.Match(splitexpr[1], "[0-9]+$").Value);
					}
					
					// generate list
					System.Collections.Generic.List<string> atoms = new System.Collections.Generic.List<string>();
					// Only future-option hits count. Each distinct MY value is kept once, in hit
					// order.
					foreach(SearchedOption hit in searchSource.Hits)
					{
						SearchedFutureOption futOpt = hit as SearchedFutureOption;
						if(futOpt == null) continue;
						
						if(atoms.Contains(futOpt.MY)) continue;
						atoms.Add(futOpt.MY);
					}
					// The search is released here because this branch returns before the release
					// at the end.
					mySearch.DecrementRefCount();
					mySearch = null;

					// create new sub-pages
					for(int t = 0; t < atoms.Count; ++t)
						atoms[t] = multiexpr + " " + atoms[t] + suffix;
					// The series is 1-based and inclusive, and its end is clamped to the list.
					// With 5 atoms, "2-4" keeps atoms 2 to 4 via GetRange(1, 3), and "4-9" keeps
					// atoms 4 and 5. A start of 0, or a start beyond the count, keeps every atom.
					if(seriesFrom > 0 && seriesTo > 0 && seriesTo >= seriesFrom && seriesFrom <= atoms.Count)
					{
						seriesTo = seriesTo <= atoms.Count ? seriesTo : atoms.Count;
						atoms = atoms.GetRange(seriesFrom-1, seriesTo-seriesFrom+1);
					}
					
					// If the page is not on an OptionBoardForm, nothing is replaced and the
					// display stays in its waiting state.
					OptionBoardForm form = myTabPage.FindForm() as OptionBoardForm;
					if(form != null)
					{
						form.ReplacePageByPages(this, atoms.ToArray());
					}
					return;
				}
				
				// create underlyer
				myUnderlyerDataSource = myDataSource.CreateUnderlyerDataSource(searchSource.UnderlyerSymbol);
				myUnderlyerDataSource.StatusChangedEvent += OnUnderlyerStatusChanged;
				myUnderlyerDataSource.FieldsChanged += OnUnderlyerFieldsChanged;
				myDisplayControl.SetUnderlyerDataSource(myUnderlyerDataSource);
				
				// create options
				SortedList sortedList = new SortedList();
				foreach (SearchedOption oData in searchSource.Hits)
				{
					if (sortedList.Contains(oData.StrikePrice))
					{
						if (oData.IsCall) {
							((CallPutPair)sortedList[oData.StrikePrice]).CallInstrument = oData;
						}
						else {
							((CallPutPair)sortedList[oData.StrikePrice]).PutInstrument = oData;
						}
					}
					else {
						CallPutPair newCpp = new CallPutPair();
						if (oData.IsCall) {
							newCpp.CallInstrument = oData;
						}
						else {
							newCpp.PutInstrument = oData;
						}
						sortedList[oData.StrikePrice] = newCpp;
					}
				}
				OBRowDataSource[] rows = new OBRowDataSource[sortedList.Count];
				int index = 0;
				foreach (DictionaryEntry de in sortedList) {
					CallPutPair cpp = (CallPutPair) de.Value;
					// A missing side is passed as a null symbol. The key is unboxed as a double,
					// so StrikePrice must box as a double.
					rows[index] = myDataSource.CreateRowDataSource((cpp.CallInstrument!=null?cpp.CallInstrument.Symbol:null), (cpp.PutInstrument!=null?cpp.PutInstrument.Symbol:null), (double) de.Key);
					index += 1;
				}

				myDisplayControl.SetGridDataSources(rows);

				// connect values to display
				if (myUnderlyerDataSource.IsInitialized && myUnderlyerDataSource.StatusCode == StatusCode.UpToDate) {
					myDisplayControl.SetPriceFormatDef(myUnderlyerDataSource.GetFormatDef());
					myDisplayControl.SetMatchingPrice((double) myUnderlyerDataSource.GetFieldValue(RecordSuite.StandardRecordFields.RECENT));

					myDisplayControl.DisplayState =  EDisplayState.Full;
					mySearch.DecrementRefCount();
					mySearch = null;
					return;
				}
				else {
					myDisplayControl.DisplayState = EDisplayState.WaitingUnderlyer;
				}
			}
			else if(source.StatusCode == StatusCode.UpToDate)
			{
				// no results
				OptionBoardForm form = myTabPage.FindForm() as OptionBoardForm;
				if(form != null)
				{
					form.ReplacePageByPages(this, null);
				}
				myDisplayControl.ErrorMessage = "Query yielded no results";
				myDisplayControl.DisplayState = EDisplayState.ErrorQueryMessage;
			}
			else
			{
				// call failed
				OptionBoardForm form = myTabPage.FindForm() as OptionBoardForm;
				if(form != null)
				{
					form.ReplacePageByPages(this, null);
				}
				myDisplayControl.ErrorMessage = "Instrument query error: " + source.StatusDescription;
				myDisplayControl.DisplayState = EDisplayState.ErrorQueryMessage;
			}
			// Reached by the waiting-underlyer, no-results and failure paths. The search is not
			// needed once its hits have been read.
			mySearch.DecrementRefCount();
			mySearch = null;
		}
		
		/// <summary>
		/// Gathers the call and the put found for one strike. Either side may stay null.
		/// </summary>
		class CallPutPair {
			public SearchedOption CallInstrument;
			public SearchedOption PutInstrument;
		}
		
		/// <summary>
		/// Ignores sources other than the current underlyer. Every UpToDate notification refreshes
		/// the format and price and sets the display to Full.
		/// </summary>
		private void OnUnderlyerStatusChanged(StatusSource source) {
			if (source != myUnderlyerDataSource) {
				return;
			}
			if (source.StatusCode == StatusCode.UpToDate) {
				myDisplayControl.SetPriceFormatDef(myUnderlyerDataSource.GetFormatDef());
				myDisplayControl.SetMatchingPrice((double) myUnderlyerDataSource.GetFieldValue(RecordSuite.StandardRecordFields.RECENT));
				myDisplayControl.DisplayState = EDisplayState.Full;
			}
		}
				
		/// <summary>
		/// Keeps the matching price in step with the underlyer's RECENT field.
		/// </summary>
		private void OnUnderlyerFieldsChanged(OBUnderlyerDataSource source) {
			if (source != myUnderlyerDataSource) {
				return;
			}
			myDisplayControl.SetMatchingPrice((double) myUnderlyerDataSource.GetFieldValue(RecordSuite.StandardRecordFields.RECENT));
		}
		
		/// <summary>
		/// Disconnecting around the push means any column events the control raises while applying
		/// the properties are not handled and do not rewrite them.
		/// </summary>
		public void ApplyProperties() {
			DisconnectDCEvents();
			myDisplayControl.ApplyProperties(myProperties);
			ConnectDCEvents();
		}

		/// <summary>
		/// A parentColumn of -1 means a top-level column. Otherwise the move happened inside a
		/// group: the group named "Calls" edits the call fields, and any other group edits the put
		/// fields. A move is a remove then an insert, so moving index 0 to 2 in [A,B,C,D] gives
		/// [B,C,A,D].
		/// </summary>
		private void OnColumnMoved(int parentColumn, int fromIndex,  int toIndex) {
			// set new properties
			if (parentColumn == -1) {
				DisplayField df = myProperties.Fields[fromIndex];
				myProperties.Fields.RemoveAt(fromIndex);
				myProperties.Fields.AddAt(toIndex, df);
			}
			else if (myProperties.Fields[parentColumn].Name == "Calls") {
				DisplayField df = myProperties.CallsFields[fromIndex];
				myProperties.CallsFields.RemoveAt(fromIndex);
				myProperties.CallsFields.AddAt(toIndex, df);
			}
			else {
				DisplayField df = myProperties.PutsFields[fromIndex];
				myProperties.PutsFields.RemoveAt(fromIndex);
				myProperties.PutsFields.AddAt(toIndex, df);
			}
			// Widths are read again from the header so the stored ratios follow the new column
			// order.
			myProperties.Widths = myDisplayControl.Header.ColumnWidthRatios;
		}
		
		private void OnColumnsChanged(int parentColumn, int fromColumn) {
			myProperties.Widths = myDisplayControl.Header.ColumnWidthRatios;
		}
		
		/// <summary>
		/// Reorders the underlyer's fields with the same remove-then-insert step.
		/// </summary>
		private void OnUnderlyerColumnMoved(int parentColumn, int fromIndex,  int toIndex) {
			DisplayField df = myProperties.UnderlyerFields[fromIndex];
			myProperties.UnderlyerFields.RemoveAt(fromIndex);
			myProperties.UnderlyerFields.AddAt(toIndex, df);
		}
		
		private void OnUnderlyerColumnsChanged(int parentColumn, int fromColumn) {
			myProperties.UnderlyerWidths = myDisplayControl.UnderlyerHeader.ColumnWidthRatios;
		}

		private TabPage myTabPage;
		private OBDisplayControl myDisplayControl;
		private string  myTabText;
		private bool	myTabTextSet;
		private string  myExpression = "";
		private OBUnderlyerDataSource myUnderlyerDataSource;
		private OBDataSource myDataSource;
		private OptionBoardProperties myProperties = OptionBoardProperties.CreateDefault();
		private LiveOptionChainSearch mySearch;
	}

	
	/// <summary>
	/// Helper action to set the form's initial symbol expression when matching an AVLink
	/// </summary>
	[Serializable]
	public class OnSetSymbol : AvalancheFormFactory.FormAction
	{
		public OnSetSymbol(string symbol)
		{
			mySymbol = symbol;
		}
		
		/// <summary>
		/// Acts only on an OptionBoardForm with a non-null symbol. The undo action returned by
		/// PerformUserAction is discarded here.
		/// </summary>
		public void Do(AvalancheForm form)
		{
			OptionBoardForm obForm = form as OptionBoardForm;
			if(obForm != null && mySymbol != null)
			{
				UserAction action = new SetSymbolAction(obForm, mySymbol);
				action.PerformUserAction();
			}
		}
		
		string mySymbol;
	}
	
	[Serializable]
	public class ChangeTabDisplaySettingsAction : UserAction, UndoAction {
		
		/// <summary>
		/// Both property sets are cloned now and cloned again on each perform and undo, so the page
		/// never holds the action's own copies and every redo or undo starts from the same values.
		/// </summary>
		public ChangeTabDisplaySettingsAction(OptionBoardForm form, PageData pData, OptionBoardProperties newprops) {
			myForm = form;
			myOBPage = pData;
			myNewProps = newprops.Clone();
			myOldProps = pData.Properties.Clone();
		}
		
		public string GetActionName () {
			return "Option Board Display Settings";
		}
		
		public UndoAction PerformUserAction() {
			// Going through the Properties setter keeps the current column widths when the field
			// lists are unchanged. ApplyProperties then pushes the result to the control.
			myOBPage.Properties = myNewProps.Clone();
			myOBPage.ApplyProperties();
			myForm.UpdateToolbar();
			return this;
		}
		
		public UserAction PerformUndoAction() {
			myOBPage.Properties = myOldProps.Clone();
			myOBPage.ApplyProperties();
			myForm.UpdateToolbar();
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		[SerializeReferenceOnly]
		PageData myOBPage;
		OptionBoardProperties myNewProps;
		OptionBoardProperties myOldProps;
	}
	
	[Serializable]
	public class ChangeSymbolAction : UserAction, UndoAction {
		
		public ChangeSymbolAction(OptionBoardForm form, string oldSymbol, string newSymbol) {
			myForm = form;
			myOldSymbol = oldSymbol;
			myNewSymbol = newSymbol;
		}
		
		public string GetActionName () {
			return "Change Symbol";
		}
		
		public UndoAction PerformUserAction() {
			myForm.SetSearchExpression(myNewSymbol);
			return this;
		}
		
		/// <summary>
		/// A '*' expression led the form to replace pages, so the form is asked to undo its last
		/// page replacement before the old expression is set again.
		/// </summary>
		public UserAction PerformUndoAction() {
			if(myNewSymbol.StartsWith("*"))
				myForm.UndoLastReplacePage();
			myForm.SetSearchExpression(myOldSymbol);
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		string myOldSymbol;
		string myNewSymbol;
	}
	
	[Serializable]
	public class SetSymbolAction : UserAction, UndoAction {
		
		public SetSymbolAction(OptionBoardForm form, string symbol) {
			myForm = form;
			mySymbol = symbol;
		}
		
		public string GetActionName () {
			return "Set Symbol";
		}
		
		public UndoAction PerformUserAction() {
			myForm.SetSearchExpression(mySymbol);
			return this;
		}
		
		/// <summary>
		/// Undo clears the expression rather than restoring an earlier one. For a '*' expression,
		/// the form's last page replacement is undone first.
		/// </summary>
		public UserAction PerformUndoAction() {
			if(mySymbol.StartsWith("*"))
				myForm.UndoLastReplacePage();
			myForm.SetSearchExpression("");
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		string mySymbol;
	}
	
	[Serializable]
	public class ChangeActiveTabAction : UserAction, UndoAction {

		public ChangeActiveTabAction(OptionBoardForm form, int oldTabIndex, int newTabIndex) {
			myForm = form;
			myOldTabIndex = oldTabIndex;
			myNewTabIndex = newTabIndex;
		}
		
		public string GetActionName () {
			return "Change Active Tab";
		}
		
		public UndoAction PerformUserAction() {
			myForm.SetActiveTab(myNewTabIndex);
			return this;
		}
		
		public UserAction PerformUndoAction() {
			myForm.SetActiveTab(myOldTabIndex);
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		int myOldTabIndex;
		int myNewTabIndex;
	}
	
	[Serializable]
	public class ToggleShowAllRowsAction : UserAction, UndoAction {
		
		public ToggleShowAllRowsAction(OptionBoardForm form, bool showAllRows) {
			myForm = form;
			myShowAllRows = showAllRows;
		}
		
		public string GetActionName () {
			if (myShowAllRows) {
				return "Show All Strikes";
			}
			else {
				return "Show Selected Strikes";
			}
		}
		
		public UndoAction PerformUserAction() {
			myForm.SetShowAllRows(myShowAllRows);
			return this;
		}
		
		/// <summary>
		/// Undo sets the opposite value, so it restores the state only if the setting held that
		/// opposite value before the action ran.
		/// </summary>
		public UserAction PerformUndoAction() {
			myForm.SetShowAllRows(!myShowAllRows);
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		bool myShowAllRows;
	}
	
	[Serializable]
	public class ToggleUseShortTextAction : UserAction, UndoAction {
		
		public ToggleUseShortTextAction(OptionBoardForm form, bool useShortText) {
			myForm = form;
			myUseShortText = useShortText;
		}
		
		public string GetActionName () {
			if (myUseShortText) {
				return "Use Abbreviated Column Names";
			}
			else {
				return "Use Normal Column Names";
			}
		}
		
		public UndoAction PerformUserAction() {
			myForm.SetUseShortText(myUseShortText);
			return this;
		}
		
		public UserAction PerformUndoAction() {
			myForm.SetUseShortText(!myUseShortText);
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		bool myUseShortText;
	}
	
	[Serializable]
	public class ToggleHideScrollbarAction : UserAction, UndoAction {
		
		public ToggleHideScrollbarAction(OptionBoardForm form, bool hideScrollbar) {
			myForm = form;
			myHideScrollBar = hideScrollbar;
		}
		
		public string GetActionName () {
			if (myHideScrollBar) {
				return "Hide Scrollbar";
			}
			else {
				return "Show Scrollbar";
			}
		}
		
		public UndoAction PerformUserAction() {
			myForm.SetHideScrollbar(myHideScrollBar);
			return this;
		}
		
		public UserAction PerformUndoAction() {
			myForm.SetHideScrollbar(!myHideScrollBar);
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		bool myHideScrollBar;
	}
	
	[Serializable]
	public class RenameTabPageAction : UserAction, UndoAction {
		
		public RenameTabPageAction(OptionBoardForm form, string oldName, string newName) {
			myForm = form;
			myOldName = oldName;
			myNewName = newName;
		}
		
		public string GetActionName () {
			return "Rename Tab";
		}
				
		public UndoAction PerformUserAction() {
			myForm.SetSheetName(myNewName);
			return this;
		}
		
		public UserAction PerformUndoAction() {
			myForm.SetSheetName(myOldName);
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		string myOldName;
		string myNewName;
	}
	
	[Serializable]
	public class DeleteTabPageAction : UserAction, UndoAction {
		
		public DeleteTabPageAction(OptionBoardForm form, int pageIndex) {
			myForm = form;
			myPageIndex = pageIndex;
		}
		
		public string GetActionName () {
			return "Delete Tab";
		}
		
		public UndoAction PerformUserAction() {
			// The page is serialized before deletion so undo can rebuild it at the same index.
			myPackagedPage = UndoBuffer.Get.Serialize(myForm.Pages[myPageIndex]);
			myForm.DeletePageAt(myPageIndex);
			return this;
		}
		
		public UserAction PerformUndoAction() {
			// The rebuilt page is inserted at the index it was deleted from.
			PageData pData = (PageData)UndoBuffer.Get.Deserialize(myPackagedPage);
			myForm.InsertPageAt(pData, myPageIndex);
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		int myPageIndex;
		PackagedObjects myPackagedPage;
	}
	
	[Serializable]
	public class CreateNewTabPageAction : UserAction, UndoAction {
		public CreateNewTabPageAction(OptionBoardForm form) {
			myForm = form;
		}

		public string GetActionName () {
			return "Add New Tab";
		}

		public UndoAction PerformUserAction() {
			myForm.CreateNewTabPage();
			return this;
		}

		public UserAction PerformUndoAction() {
			// Undo assumes the created page is still the last one, and also decrements the form's
			// new-tab counter.
			myForm.DeletePageAt(myForm.Pages.Length - 1);
			myForm.DecNewTabPageCounter();
			return this;
		}

		[SerializeReferenceOnly]
		OptionBoardForm myForm;
	}
	
	[Serializable]
	public class InsertNewTabPageAction : UserAction, UndoAction {
		
		public InsertNewTabPageAction(OptionBoardForm form, int atIdx) {
			myForm = form;
			myIdx = atIdx;
		}
		
		public string GetActionName () {
			return "Insert New Tab";
		}
		
		public UndoAction PerformUserAction() {
			myForm.CreateNewTabPageAt(myIdx);
			return this;
		}
		
		public UserAction PerformUndoAction() {
			// Removes the page at the index where it was inserted and decrements the same counter.
			myForm.DeletePageAt(myIdx);
			myForm.DecNewTabPageCounter();
			return this;
		}
		
		[SerializeReferenceOnly]
		OptionBoardForm myForm;
		int myIdx;
	}
}
