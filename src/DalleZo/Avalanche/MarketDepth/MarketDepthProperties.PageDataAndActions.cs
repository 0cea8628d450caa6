/*
 * PageData binds one tab page to a display control and a MarketDepthProperties object. Once a data
 * source and a non-blank symbol are both set, it also binds a level 1 quote source and a level 2
 * source built from it. Setters write the properties first and then mirror them onto the display
 * control, while column events from the display control write order, widths and visibilities back.
 * Serialization keeps only properties, symbol and tab text, so a restored page needs TabPage and
 * DisplayControl assigned before FinishDeserializing. The remaining classes are undoable form
 * actions holding the values to apply and to restore.
 */
namespace DalleZo.Avalanche.MarketDepth
{
	using System;
	using System.Collections;
	using System.Text;
	
	using System.Windows.Forms;
	using System.Runtime.Serialization;
	
	using DalleZo.Avalanche;
	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.Utility;

	using DalleZo.Avalanche.Header;

	using DalleZo.Utility.Serialization;
	using DalleZo.Utility.Undo;


	using Crownwood.Magic.Controls;

	using TabPage = Crownwood.Magic.Controls.TabPage;


	/// <summary>
	/// Holds the state of one market depth tab page.
	/// </summary>
	[Serializable]
	public class PageData : IDisposable, ISerializable, DomObjectContainer, DomObject
	{

		#region CTOR() 

		/// <summary>
		/// Fields are assigned before ApplyProperties because it calls into the display control and
		/// reads the properties, and true is passed for setL2Fields. The title starts as tabText
		/// while myTabTextSet stays false, so a later symbol replaces the title.
		/// </summary>
		public PageData( TabPage tabPage, string tabText , MDDisplayControl displayControl, MarketDepthProperties properties)
		{
			myTabPage = tabPage;
			myDisplayControl = displayControl;
			myTabPage.Title = tabText;
			myTabText = tabText;
			myProperties = properties;			
			ApplyProperties(true);
		}

		#endregion

		#region ISerializable Members ...

		/// <summary>
		/// Restores only the four values written by GetObjectData; tab page, display control and
		/// data source stay null, so TabPage and DisplayControl must be assigned before
		/// FinishDeserializing or the Symbol setter is used.
		/// </summary>
		public PageData(SerializationInfo info, StreamingContext context)
		{
			myProperties = (MarketDepthProperties)info.GetValue("Properties", typeof(MarketDepthProperties));
			mySymbol     = info.GetString("Symbol");
			myTabText    = info.GetString("TabText");
			myTabTextSet = info.GetBoolean("TabTextSet");

		}

		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue("Properties", myProperties);
			info.AddValue("Symbol", mySymbol);
			info.AddValue("TabText", myTabText);
			info.AddValue("TabTextSet", myTabTextSet);
		}
		#endregion

		#region DisplayControl

		public MDDisplayControl DisplayControl
		{
			get { return myDisplayControl; }
			set { myDisplayControl = value; }
		}
		#endregion

		#region TabPage

		public TabPage TabPage
		{
			get { return myTabPage; }
			set { myTabPage = value; }
		}

		#endregion

		#region Properties

		public MarketDepthProperties Properties
		{
			get { return myProperties; }
			set { myProperties = value; }
		}

		#endregion

		#region FinishDeserializing()

		/// <summary>
		/// Completes a page built by the deserializing constructor: it shows the saved tab text,
		/// reapplies the saved properties to the display control and, for a non-blank symbol, runs
		/// the Symbol setter. That setter connects data sources only if DataSource is already set,
		/// and it replaces the title with the symbol when the user had not named the tab.
		/// </summary>
		public void FinishDeserializing()
		{
			myTabPage.Title = myTabText;
			ApplyProperties(true);
			if(mySymbol != null && mySymbol.Trim() != "")
			{
				Symbol = mySymbol;
			}

		}

		#endregion

		#region DomObjectContainer Members

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("MDDC", myDisplayControl);

		}

		#endregion

		#region DataSource

		public MDDataSource DataSource
		{
			get { return myDataSource;}
			set { myDataSource = value;}
		}

		#endregion 

		#region Symbol

		/// <summary>
		/// Every assignment first tears down the current sources and disables the display, even
		/// when the symbol is unchanged. Example: with no user tab name, assigning "ABC" titles the
		/// tab "ABC", while assigning "  " stores "" and shows myTabText. Without a DataSource the
		/// symbol is only remembered.
		/// </summary>
		public string Symbol
		{
			get { return mySymbol;}
			set {
				DeinitializePage();
				if(value == null || value.Trim() == "")
				{	
					mySymbol = "";
					myTabPage.Title = myTabText;
					return;
				}
				else
				{
					mySymbol = value;
				}
				if(!myTabTextSet)
				{
					myTabPage.Title = value;
				}
				if(myDataSource==null)
				{
					return;
				}

				// create datasources
				myLevel1QuoteDataSource = myDataSource.CreateLevel1QuoteDataSource(mySymbol);
				myLevel1QuoteDataSource.StatusChangedEvent += new StatusChanged(OnLevel1QuoteStatusChanged);
				myLevel1QuoteDataSource.FieldsChanged += new Level1QuoteFieldsChangedType(OnLevel1QuoteFieldsChanged);
				
				myDisplayControl.SetLevel1QuoteDataSource(myLevel1QuoteDataSource);

				
				// The level 2 source is created from the level 1 source, so the level 1 source
				// must exist first; each is handed to the display control right after creation.
				myLevel2DataSource = myDataSource.CreateLevel2DataSource(myLevel1QuoteDataSource);
				myLevel2DataSource.StatusChangedEvent  += new StatusChanged(OnLevel2StatusChanged);
				myDisplayControl.SetLevel2DataSource(myLevel2DataSource);

				// The display is enabled here only if level 1 already reports OK; otherwise
				// OnLevel1QuoteStatusChanged enables it when the status turns OK.
				if(myLevel1QuoteDataSource.StatusCode == StatusCode.OK && !myDisplayControl.GetEnabled())
				{
					myDisplayControl.SetEnabled(true);

				}
			}
		}
		#endregion

		#region TabText

		/// <summary>
		/// The getter returns the visible title, which may be the symbol rather than a user name. A
		/// blank value drops the user name, resets myTabText to "Sheet" and shows the symbol if one
		/// is set; a non-blank value stays as the title through later symbol changes.
		/// </summary>
		public string TabText
		{
			get { return myTabPage.Title; }
			set
			{
				if(value == null || value.Trim() == "")
				{
					
					myTabTextSet = false;
					myTabText = "Sheet";
					if(mySymbol != null && mySymbol.Trim() != "")
					{
						myTabPage.Title = mySymbol;
					}
					else
					{
						myTabPage.Title = myTabText;
					}
				}
				else
				{
					myTabTextSet = true;
					myTabText = value;
					myTabPage.Title = value;
				}
			}
		}

		#endregion

		#region Level1QuoteVisibility
		/// <summary>
		/// Determines whether the Level 1 Quote section of the MarketDepth should be shown or hidden.
		/// </summary>
		public bool ShowLevel1Quote
		{
			get { return myProperties.ShowLevel1Quote; }
			
			set 
			{ 
				myProperties.ShowLevel1Quote = value;
				myDisplayControl.ShowLevel1Quote = value;
			}
		}
		#endregion

		#region TickerVisibility
		/// <summary>
		/// Determines whether the Ticker section of the MarketDepth should be shown or hidden.
		/// </summary>
		public bool ShowTicker
		{
			get { return myProperties.ShowTicker; }
			
			set 
			{ 
				myProperties.ShowTicker = value;
				myDisplayControl.ShowTicker = value;
			}
		}
		#endregion


		#region DepthMeterVisibility
		/// <summary>
		/// Determines whether the depth meter section of the MarketDepth should be shown or hidden.
		/// </summary>
		public bool ShowMeter
		{
			get { return myProperties.ShowMeter; }
			
			set 
			{ 
				myProperties.ShowMeter = value;
				myDisplayControl.ShowMeter = value;
			}
		}
		#endregion

		#region DomeView
		/// <summary>
		/// Determines whether we are in Dome Mode or Side by Side Mode for Level2 Data Display.
		/// </summary>
		public bool DomeView
		{
			get { return myProperties.DomeView; }
			
			set 
			{ 
				myProperties.DomeView = value;
				myDisplayControl.DomeView = value;
			}
		}
		#endregion 

		#region Visibility setters for undo actions
		/// <summary>
		/// Method forms of the visibility properties; each goes through the property, so the
		/// properties object and the display control stay in step.
		/// </summary>
		public void SetShowLevel1Quote(bool val)
		{
			ShowLevel1Quote = val;
		}

		public void SetShowTicker(bool val)
		{
			ShowTicker = val;
		}

		public void SetShowMeter(bool val)
		{
			ShowMeter = val;
		}

		/// <summary>
		/// idx indexes the visibility array of the current mode, dome or side by side, so the same
		/// index names a different column after DomeView changes.
		/// </summary>
		public void ShowColumn(int idx, bool show)
		{
			if(myProperties.DomeView)
			{
				myProperties.L2DVisibilities[idx] = show;
				myDisplayControl.ShowDomeColumn(idx, show);
			}
			else
			{
				myProperties.L2SVisibilities[idx] = show;
				myDisplayControl.ShowColumn(idx, show);
			}
		}


		#endregion 


		#region IDispose

		public void Dispose()
		{
			DeinitializePage();
		}

		/// <summary>
		/// Handlers are removed before the level 1 source is disposed, and the display control
		/// drops its reference first. A new delegate instance removes the earlier subscription
		/// because delegates compare by target and method. The level 2 source is released through
		/// DecrementRefCount instead of Dispose. Fields are nulled, so a second call only disables
		/// the display again, and the display is disabled even when nothing was connected.
		/// </summary>
		private void DeinitializePage()
		{
			if(myLevel1QuoteDataSource != null)
			{
				myLevel1QuoteDataSource.StatusChangedEvent -= new StatusChanged(OnLevel1QuoteStatusChanged);
				myLevel1QuoteDataSource.FieldsChanged -= new Level1QuoteFieldsChangedType(OnLevel1QuoteFieldsChanged);
				myDisplayControl.SetLevel1QuoteDataSource(null);
				myLevel1QuoteDataSource.Dispose();
				myLevel1QuoteDataSource = null;
			}

			if(myLevel2DataSource != null)
			{
				myLevel2DataSource.DecrementRefCount();
				myLevel2DataSource = null;
			}
			myDisplayControl.SetEnabled(false);
		}
		#endregion 

		#region DisplayControl

		private void ConnectDCEvents()
		{
			myDisplayControl.Level1QuoteColumnMoved += new ColumnMovedType(OnLevel1QuoteColumnMoved);
			myDisplayControl.Level1QuoteColumnsChanged += new ColumnsChangedType(OnLevel1QuoteColumnsChanged);
			myDisplayControl.Level2ColumnMoved += new ColumnMovedType(OnLevel2ColumnMoved);
			myDisplayControl.Level2ColumnsChanged += new ColumnsChangedType(OnLevel2ColumnsChanged);
		}

		private void DisconnectDCEvents()
		{

			myDisplayControl.Level1QuoteColumnMoved -= new ColumnMovedType(OnLevel1QuoteColumnMoved);
			myDisplayControl.Level1QuoteColumnsChanged -= new ColumnsChangedType(OnLevel1QuoteColumnsChanged);
			myDisplayControl.Level2ColumnMoved -= new ColumnMovedType(OnLevel2ColumnMoved);
			myDisplayControl.Level2ColumnsChanged -= new ColumnsChangedType(OnLevel2ColumnsChanged);
		}
		#endregion 

		#region Data Access Events
		/// <summary>
		/// Events from a source other than the current one, such as one replaced by a later symbol,
		/// are ignored. The display is enabled once status becomes OK; other codes leave it as it
		/// is.
		/// </summary>
		private void OnLevel1QuoteStatusChanged( StatusSource source )
		{
			if(source != myLevel1QuoteDataSource)
			{
				return;
			}

			if(source.StatusCode==StatusCode.OK && !myDisplayControl.GetEnabled())
			{
				myDisplayControl.SetEnabled(true);
			}
		}

		private void OnLevel1QuoteFieldsChanged(MDLevel1QuoteDataSource source)
		{
			if(source!= myLevel1QuoteDataSource)
			{
				return;
			}
		}
	

		private void OnLevel2StatusChanged( StatusSource source )
		{
			if(source != myLevel2DataSource)
			{
				return;
			}
			StatusCode code = source.StatusCode;

		}	
		#endregion
		
		/// <summary>
		/// Column events are detached while the display control applies the properties, so columns
		/// it rebuilds do not write back into the properties being applied. Detaching first also
		/// keeps repeated calls from subscribing twice. The constructor and FinishDeserializing
		/// pass true for setL2Fields, while ChangeTabDisplaySettingsAction passes false.
		/// </summary>
		public void ApplyProperties(bool setL2Fields)
		{

			DisconnectDCEvents();
			myDisplayControl.ApplyProperties(myProperties, setL2Fields);
			ConnectDCEvents();

		}

		#region DisplayControl event handling (Undo/Redo Preserve column changes)...

		/// <summary>
		/// Keeps L1QFields in the order shown, with toIndex counting positions after the removal.
		/// Example: [A,B,C,D] with fromIndex 0 and toIndex 2 becomes [B,C,A,D].
		/// </summary>
		private void OnLevel1QuoteColumnMoved( int parentColumn, int fromIndex, int toIndex )
		{
			DisplayField _fld = myProperties.L1QFields[fromIndex];

			myProperties.L1QFields.RemoveAt(fromIndex);
			myProperties.L1QFields.AddAt(toIndex, _fld);

		}

		/// <summary>
		/// Replaces the stored level 1 width ratios with the header's current ones after any
		/// resize.
		/// </summary>
		void OnLevel1QuoteColumnsChanged( int parentColumn, int fromColumn )
		{
			myProperties.L1QWidths = myDisplayControl.Level1QuoteHeader.ColumnWidthRatios;

		}

		/// <summary>
		/// Moves the field within the array of the active mode the same way as
		/// OnLevel1QuoteColumnMoved, writes back a new array, and snapshots widths and visibilities
		/// from that mode's header; side-by-side mode reads them from the bid header.
		/// </summary>
		private void OnLevel2ColumnMoved( int parentColumn, int fromIndex, int toIndex )
		{
			ArrayList list = new ArrayList(myProperties.DomeView?myProperties.L2DFields:myProperties.L2SFields);
			MDTFields l2fld = (MDTFields)list[fromIndex];
			list.RemoveAt(fromIndex);
			list.Insert(toIndex, l2fld);
			if( myProperties.DomeView)
			{
				myProperties.L2DFields = (MDTFields[])list.ToArray(typeof(MDTFields));
				myProperties.L2DWidths = myDisplayControl.L2DomeHeader.ColumnWidthRatios;
				myProperties.L2DVisibilities = myDisplayControl.L2DomeHeader.ColumnVisibilities;
			}
			else
			{
				myProperties.L2SFields = (MDTFields[])list.ToArray(typeof(MDTFields));
				myProperties.L2SWidths = myDisplayControl.L2BidHeader.ColumnWidthRatios;
				myProperties.L2SVisibilities = myDisplayControl.L2BidHeader.ColumnVisibilities;

			}
		}

		/// <summary>
		/// Only the widths of the active mode are copied; side-by-side ratios come from the bid
		/// header.
		/// </summary>
		private void OnLevel2ColumnsChanged( int parentColumn, int fromColumn )
		{
			if( myProperties.DomeView)
			{
				myProperties.L2DWidths = myDisplayControl.L2DomeHeader.ColumnWidthRatios;
			}
			else
			{
				myProperties.L2SWidths = myDisplayControl.L2BidHeader.ColumnWidthRatios;
			}
		}

		#endregion 


		#region Private MarketDepthForm variables ...

		private TabPage myTabPage;
		private MDDisplayControl myDisplayControl;

		// myProperties keeps the state ... 
		
		private MarketDepthProperties myProperties = MarketDepthProperties.CreateDefault();

		// myTabText represents the last user defined name for the tab
		private string myTabText;
		/// <summary>
		/// True once a non-blank tab name is set through TabText; while false, the title follows
		/// the symbol.
		/// </summary>
		private bool myTabTextSet;

		/// <summary>
		/// The Symbol setter stores blank input as an empty string.
		/// </summary>
		private string mySymbol="";

		private MDLevel1QuoteDataSource myLevel1QuoteDataSource = null;
		private MDLevel2DataSource myLevel2DataSource = null;
		private MDDataSource myDataSource = null;

		#endregion 
	}


	#region At the form level ... 

	#region OnSetSymbol Action ...

	/// <summary>
	/// Acts only on a MarketDepthForm with a non-null symbol, and runs a SetSymbolAction on it at
	/// once.
	/// </summary>
	[Serializable]
	public class OnSetSymbol : AvalancheFormFactory.FormAction
	{
		private string mySymbol;

		public OnSetSymbol(string symbol)
		{
			mySymbol = symbol;
		}

		public void Do( AvalancheForm form )
		{
			MarketDepthForm _form = form as MarketDepthForm;
			
			if( _form != null && mySymbol != null )
			{
				UserAction setSymbol = new SetSymbolAction(_form, mySymbol);
				setSymbol.PerformUserAction();
			}
		}
	}
	#endregion

	#region ChangeDisplaySettingsAction ...
	/// <summary>
	/// Both property sets are cloned at construction, so later edits to the caller's object or to
	/// the page do not change what redo and undo restore. Each Perform clones again, so the page
	/// never holds the stored snapshot itself and repeated undo and redo start from the same
	/// values. Both paths pass false for setL2Fields and refresh the form's toolbar.
	/// </summary>
	[Serializable]
	public class ChangeTabDisplaySettingsAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;
		
		[SerializeReferenceOnly]
		private PageData myMDPage;
		
		private MarketDepthProperties myNewProps;

		private MarketDepthProperties myOldProps;

		public ChangeTabDisplaySettingsAction( MarketDepthForm form, PageData pData, MarketDepthProperties newprops)
		{
			myForm = form;
			myMDPage = pData;
			myNewProps = newprops.Clone();
			myOldProps = pData.Properties.Clone();
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Option Board Display Settings";
		}

		public UndoAction PerformUserAction()
		{
			myMDPage.Properties = myNewProps.Clone();
			
			myMDPage.ApplyProperties(false);
			myForm.UpdateToolbar();
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myMDPage.Properties = myOldProps.Clone();
			
			myMDPage.ApplyProperties(false);
			myForm.UpdateToolbar();
			return this;
		}

		#endregion
	
	}
	#endregion


	#region ChangeSymbolAction ...
	/// <summary>
	/// Stores both symbols, so undo sets the exact previous one.
	/// </summary>
	[Serializable]
	public class ChangeSymbolAction : UserAction, UndoAction
	{
		private string myOldSymbol;
		private string myNewSymbol;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public ChangeSymbolAction(MarketDepthForm form, string oldSymbol, string newSymbol)
		{
			myForm = form;
			myOldSymbol = oldSymbol;
			myNewSymbol = newSymbol;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Change Symbol";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetSymbol(myNewSymbol);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetSymbol(myOldSymbol);
			return this;
		}

		#endregion
	
	}
	#endregion

	#region SetSymbolAction ...
	/// <summary>
	/// Only the new symbol is stored; undo always passes an empty string to SetSymbol.
	/// </summary>
	[Serializable]
	public class SetSymbolAction : UserAction, UndoAction
	{
		private string mySymbol;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public SetSymbolAction(MarketDepthForm form, string symbol)
		{
			myForm = form;
			mySymbol = symbol;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Set Symbol";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetSymbol(mySymbol);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetSymbol("");
			return this;
		}

		#endregion
	
	}
	#endregion

	#region ChangeActiveTabAction ...
	/// <summary>
	/// Stores both indexes, so undo returns to the tab that was active before.
	/// </summary>
	[Serializable]
	public class ChangeActiveTabAction : UserAction, UndoAction
	{
		private int myOldTabIndex;
		private int myNewTabIndex;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public ChangeActiveTabAction(MarketDepthForm form, int oldTabIndex, int newTabIndex )
		{
			myForm = form;
			myOldTabIndex = oldTabIndex;
			myNewTabIndex = newTabIndex;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Change Active Tab";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetActiveTab(myNewTabIndex);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetActiveTab(myOldTabIndex);
			return this;
		}

		#endregion
	}
	#endregion

	#region ToggleDomeAction ...
	/// <summary>
	/// Only the target value is stored and undo applies its negation, so undo restores the earlier
	/// state only when the action was built with the opposite of the current value. The three show
	/// toggles below follow the same rule.
	/// </summary>
	[Serializable]
	public class ToggleDomeAction : UserAction, UndoAction
	{
		private bool myDomeView;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public ToggleDomeAction(MarketDepthForm form, bool domeView)
		{
			myForm = form;
			myDomeView = domeView;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Toggle DOME";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetDomeView(myDomeView);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetDomeView(!myDomeView);
			return this;
		}

		#endregion
	}
	#endregion

	#region ToggleShowLevel1QuoteAction ...
	[Serializable]
	public class ToggleShowLevel1QuoteAction : UserAction, UndoAction
	{
		private bool myShowLevel1Quote;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public ToggleShowLevel1QuoteAction(MarketDepthForm form, bool showLevel1Quote )
		{
			myForm = form;
			myShowLevel1Quote = showLevel1Quote;
		}
		
		#region UserAction, UndoAction Members

		/// <summary>
		/// The label follows the stored target: false gives the Hide label, true the Show label.
		/// </summary>
		public string GetActionName()
		{
			if (!myShowLevel1Quote)
				return "Hide Level 1 Quote";
			else
				return "Show Level 1 Quote";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetShowLevel1Quote(myShowLevel1Quote);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetShowLevel1Quote(!myShowLevel1Quote);
			return this;
		}

		#endregion
	}
	#endregion

	#region ToggleShowTickerAction ...
	[Serializable]
	public class ToggleShowTickerAction : UserAction, UndoAction
	{
		private bool myShowTicker;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public ToggleShowTickerAction(MarketDepthForm form, bool showTicker)
		{
			myForm = form;
			myShowTicker = showTicker;
		}
		
		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			if (!myShowTicker)
				return "Hide Ticker";
			else
				return "Show Ticker";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetShowTicker(myShowTicker);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetShowTicker(!myShowTicker);
			return this;
		}

		#endregion
	}
	#endregion

	#region ToggleShowMeterAction ...
	[Serializable]
	public class ToggleShowMeterAction : UserAction, UndoAction
	{
		private bool myShowMeter;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public ToggleShowMeterAction(MarketDepthForm form, bool showMeter )
		{
			myForm = form;
			myShowMeter = showMeter;
		}
		
		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			if (!myShowMeter)
				return "Hide Depth Meter";
			else
				return "Show Depth Meter";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetShowMeter(myShowMeter);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetShowMeter(!myShowMeter);
			return this;
		}

		#endregion
	}
	#endregion

	#region Hide/Show column Action
	/// <summary>
	/// HideColumnAction and ShowColumnAction are mirror images: each passes the stored index to the
	/// form's ShowColumn, with false and true swapped between do and undo.
	/// </summary>
	[Serializable]
	public class HideColumnAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;
		private int myColIndex;

		public HideColumnAction(MarketDepthForm form, int colIndex)
		{
			myForm = form;
			myColIndex = colIndex;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Hide Column";
		}

		public UndoAction PerformUserAction()
		{
			myForm.ShowColumn(myColIndex, false);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.ShowColumn(myColIndex, true);
			return this;
		}

		#endregion	
	}

	[Serializable]
	public class ShowColumnAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;
		private int myColIndex;

		public ShowColumnAction(MarketDepthForm form, int colIndex)
		{
			myForm = form;
			myColIndex = colIndex;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Show Column";
		}

		public UndoAction PerformUserAction()
		{
			myForm.ShowColumn(myColIndex, true);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.ShowColumn(myColIndex, false);
			return this;
		}

		#endregion	
	}
	#endregion 

	#region RenameTabPageAction ...
	[Serializable]
	public class RenameTabPageAction : UserAction, UndoAction
	{
		private string myOldName;
		private string myNewName;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public RenameTabPageAction(MarketDepthForm form, string oldName, string newName)
		{
			myForm = form;
			myOldName = oldName;
			myNewName = newName;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Rename Tab";
		}

		public UndoAction PerformUserAction()
		{
			myForm.SetSheetName(myNewName);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.SetSheetName(myOldName);
			return this;
		}

		#endregion
	}
	#endregion

	#region DeleteTabPageAction ...
	/// <summary>
	/// The page is serialized when the action is performed, not when it is built, so each redo
	/// captures the page as it is at that moment. Undo deserializes a new PageData and inserts it
	/// at the same index. As its deserializing constructor shows, that object holds only
	/// properties, symbol and tab text until a tab page and display control are attached and
	/// FinishDeserializing runs.
	/// </summary>
	[Serializable]
	public class DeleteTabPageAction : UserAction, UndoAction
	{
		private PackagedObjects myPackagedPage;
		private int myPageIndex;
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public DeleteTabPageAction(MarketDepthForm form, int pageIndex)
		{
			myForm = form;
			myPageIndex = pageIndex;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Delete Tab";
		}

		public UndoAction PerformUserAction()
		{
			myPackagedPage = UndoBuffer.Get.Serialize(myForm.Pages[myPageIndex]);
			myForm.DeletePageAt(myPageIndex);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			PageData _page = (PageData)UndoBuffer.Get.Deserialize(myPackagedPage);
			myForm.InsertPageAt(_page, myPageIndex);
			return this;
		}

		#endregion
	}
	#endregion

	#region CreateNewTabAction ...
	/// <summary>
	/// Undo deletes the last page, so it relies on the new page still being last when undone, and
	/// then steps the form's new tab counter back.
	/// </summary>
	[Serializable]
	public class CreateNewTabPageAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		private MarketDepthForm myForm;

		public CreateNewTabPageAction(MarketDepthForm form)
		{
			myForm = form;
		}

		#region UserAction, UndoAction Members

		public string GetActionName()
		{
			return "Add New Tab";
		}

		public UndoAction PerformUserAction()
		{
			myForm.CreateNewTabPage();
			return this;
		}

		public UserAction PerformUndoAction()
		{
			myForm.DeletePageAt(myForm.Pages.Length - 1);
			myForm.DecNewTabPageCounter();
			return this;
		}

		#endregion
	}
	#endregion
	
	#endregion

}
