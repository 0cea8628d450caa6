using System;
using System.Drawing;
using System.Windows.Forms;

using HostedMarketProfile;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.MarketProfile
{
	/// <summary>
	/// Wraps a HostedMarketProfileControl. Every setting is cached in a field here and passed on
	/// only once the hosted control has a native window; ApplyProperties pushes the cached values
	/// when that happens. This lets settings be made before a symbol is chosen, and they survive a
	/// change of hosted control.
	/// </summary>
	public class MarketProfileControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		public MarketProfileControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A null, empty or whitespace-only symbol removes and disposes the current hosted control,
		/// leaving an empty view. Otherwise a new hosted control replaces the old one.
		/// </summary>
		public void SetSymbolAndAggregation(string symbol, Aggregation aggregation)
		{
			if (symbol == null || symbol.Trim() == "")
			{
				HostedControl = null;
				return;
			}
			
			HostedControl = HostedMarketProfileControlCreator.GetMarketProfileControlFor(symbol, aggregation);
		}

		#region properties

		/////////////////////////////////////////////////////////////////////////
		// Text Font	

		///<summary>
		///Font used for all text on and in the MarketProfileControl and SnapshotWindow
		///</summary>
		private Font myTextFont;
		/// <summary>
		/// A font counts as changed only when its name, size or style differs, so assigning an
		/// equal Font object does nothing. The first assignment is always accepted.
		/// </summary>
		public Font TextFont
		{
			get { return myTextFont; }
			set
			{
				if (myTextFont == null ||
					(myTextFont.Name != value.Name ||
					myTextFont.Size != value.Size ||
					myTextFont.Style != value.Style))
				{
					myTextFont = value;
					if (myControlHasHandle)
						myHostedControl.TextFont = value;
				}
			}
		}
		
		/////////////////////////////////////////////////////////////////////////
		// Show/Hide AXES	

		///<summary>
		///Set to true to keep the vertical axis always visible.
		///</summary>
		private bool myShowVerticalAxis = true;
		public bool ShowVerticalAxis
		{
			get
			{ return myShowVerticalAxis; }
			set
			{
				if (myShowVerticalAxis == value)
					return;
				myShowVerticalAxis = value;
				if (myControlHasHandle)
				  myHostedControl.ShowVerticalAxis = value;
			}
		}

		///<summary>
		///Set to true to keep the horizontal axis always visible.
		///</summary>
		private bool myShowHorizontalAxis = true;
		public bool ShowHorizontalAxis
		{
			get
			{ return myShowHorizontalAxis; }
			set
			{
				if (myShowHorizontalAxis == value)
					return;
				myShowHorizontalAxis = value;
				if (myControlHasHandle)
				  myHostedControl.ShowHorizontalAxis = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Background Color	

		///<summary>
		///Color used for background drawing in the control and SnapshotWindow.
		///</summary>
		private Color myBackgroundColor;
		/// <summary>
		/// BackColor is also set here, so the panel shows the colour even while no hosted control
		/// exists.
		/// </summary>
		public Color BackgroundColor
		{
			get
			{ return myBackgroundColor; }
			set
			{
				if (myBackgroundColor == value)
					return;
				this.BackColor = value;
				myBackgroundColor = value;
				if (myControlHasHandle)
					myHostedControl.BackgroundColor = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Text Color	

		///<summary>
		///Color used for text in control and SnapshotWindow
		///</summary>
		private Color myTextColor;
		public Color TextColor
		{
			get
			{ return myTextColor; }
			set
			{
				if (myTextColor == value)
					return;
				myTextColor = value;
				if (myControlHasHandle)
					myHostedControl.TextColor = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Grid Color	

		///<summary>
		///Color drawn to highlight point/volume levels and the row of ValueArea.
		///</summary>
		private Color myGridColor;
		public Color GridColor
		{
			get
			{ return myGridColor; }
			set
			{
				if (myGridColor == value)
					return;
				myGridColor = value;
				if (myControlHasHandle)
					myHostedControl.GridColor = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Open Color	

		///<summary>
		///Color used for highlighting level of opening in ValueArea's row.
		///</summary>
		private Color myOpenColor;
		public Color OpenColor
		{
			get
			{ return myOpenColor; }
			set
			{
				if (myOpenColor == value)
					return;
				myOpenColor = value;
				if (myControlHasHandle)
					myHostedControl.OpenColor = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Last Color	

		///<summary>
		///Color used for highlighting level of last price in ValueArea's row.
		///</summary>
		private Color myLastColor;
		public Color LastColor
		{
			get
			{ return myLastColor; }
			set
			{
				if (myLastColor == value)
					return;
				myLastColor = value;
				if (myControlHasHandle)
					myHostedControl.LastColor = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Middle Color	

		///<summary>
		///Color used for highlighting lmiddle price in ValueArea's row.
		///</summary>
		private Color myMiddleColor;
		public Color MiddleColor
		{
			get
			{ return myMiddleColor; }
			set
			{
				if (myMiddleColor == value)
					return;
				myMiddleColor = value;
				if (myControlHasHandle)
					myHostedControl.MiddleColor = value;
			}
		}
		
		/////////////////////////////////////////////////////////////////////////
		// IB Color	

		///<summary>
		///Color used for highlighting lows and highs in ValueArea's row.
		///</summary>
		private Color myIBColor;
		public Color IBColor
		{
			get
			{ return myIBColor; }
			set
			{
				if (myIBColor == value)
					return;
				myIBColor = value;
				if (myControlHasHandle)
					myHostedControl.IBColor = value;
			}
		}
	
		/////////////////////////////////////////////////////////////////////////
		// Volume Color

		///<summary>
		///Color used for drawing volume bars.
		///</summary>
		private Color myVolumeColor;
		public Color VolumeColor
		{
			get
			{ return myVolumeColor; }
			set
			{
				if (myVolumeColor == value)
					return;
				myVolumeColor = value;
				if (myControlHasHandle)
					myHostedControl.VolumeColor = value;
			}
		}
		
		/////////////////////////////////////////////////////////////////////////
		// ValueArea Color	

		///<summary>
		///Color used for highlighting price/volume points in ValueArea's row.
		///</summary>
		private Color myValueAreaColor;
		public Color ValueAreaColor
		{
			get
			{ return myValueAreaColor; }
			set
			{
				if (myValueAreaColor == value)
					return;
				myValueAreaColor = value;
				if (myControlHasHandle)
					myHostedControl.ValueAreaColor = value;
			}
		}
		
		/////////////////////////////////////////////////////////////////////////
		// POC Color

		///<summary>
		///Color used for highlighting point of control.
		///</summary>
		private Color myPOCColor;
		public Color POCColor
		{
			get
			{ return myPOCColor; }
			set
			{
				if (myPOCColor == value)
					return;
				myPOCColor = value;
				if (myControlHasHandle)
					myHostedControl.POCColor = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Cursor BackgroundColor	

		///<summary>
		///Color used as background for the cursor
		///</summary>
		private Color myCursorBackgroundColor;
		public Color CursorBackgroundColor
		{
			get
			{ return myCursorBackgroundColor; }
			set
			{
				if (myCursorBackgroundColor == value)
					return;
				myCursorBackgroundColor = value;
				if (myControlHasHandle)
					myHostedControl.CursorBackgroundColor = value;
			}
		}
		
		/////////////////////////////////////////////////////////////////////////
		// Cursor ForegroundColor	

		///<summary>
		///Color used as foreground for the cursor
		///</summary>
		private Color myCursorForegroundColor;
		public Color CursorForegroundColor
		{
			get
			{ return myCursorForegroundColor; }
			set
			{
				if (myCursorForegroundColor == value)
					return;
				myCursorForegroundColor = value;
				if (myControlHasHandle)
					myHostedControl.CursorForegroundColor = value;
			}
		}

		/////////////////////////////////////////////////////////////////////////
		// Display Volume	

		///<summary>
		///Set to true to display the volume in a histogram from left to right.
		///</summary>
		private bool myDisplayVolume;
		public bool DisplayVolume
		{
			get
			{ return myDisplayVolume; }
			set
			{
				if (myDisplayVolume == value)
					return;
				myDisplayVolume = value;
				if (myControlHasHandle)
					myHostedControl.DisplayVolume = value;
			}
		}
		
		/////////////////////////////////////////////////////////////////////////
		// Display Cursor

		///<summary>
		///Set to true to display a cursor when the mouse hovers over the view.
		///</summary>
		private bool myDisplayCursor;
		public bool DisplayCursor
		{
			get
			{ return myDisplayCursor; }
			set
			{
				if (myDisplayCursor == value)
					return;
				myDisplayCursor = value;
				if (myControlHasHandle)
				  myHostedControl.DisplayCursor = value;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// AutoScale

		///<summary>
		///Set to see Autoscaling in action.
		///</summary>
		private bool myAutoScale;
		/// <summary>
		/// Once the hosted control has a handle, the getter reads the value back from it. A change
		/// made inside the hosted control therefore overrides the cached value.
		/// </summary>
		public bool AutoScale
		{
			get
			{
				if (myControlHasHandle)
					myAutoScale = myHostedControl.AutoScale;
				return myAutoScale;
			}
			set
			{
				if (myAutoScale == value)
					return;
				myAutoScale = value;
				// A change in scaling is followed by a refresh so the view redraws right away.
				if (myControlHasHandle)
				{
					myHostedControl.AutoScale = value;
				  RefreshView();
				}
			}
		}

		///<summary>
		///Splits can currently be removed.
		///</summary>
		public bool RemoveSplitsEnabled
		{
			get
			{ return myControlHasHandle && myHostedControl.RemoveSplitsEnabled; }
		}

		///<summary>
		///At least one column can be unmerged.
		///</summary>
		public bool UnmergeEnabled
		{
			get
			{ return myControlHasHandle && myHostedControl.UnmergeEnabled; }
		}

		//////////////////////////////////////////////////////////////////////////
		// DisplayTPO

		///<summary>
		///Set to true to use Time as base for the histogram.
		///</summary>
		private bool myDisplayTPO;
		public bool DisplayTPO
		{
			get
			{ return myDisplayTPO; }
			set
			{
				if (myDisplayTPO == value)
					return;
				myDisplayTPO = value;
				if (myControlHasHandle)
				  myHostedControl.DisplayTPO = value;
			}
		}
		
		//////////////////////////////////////////////////////////////////////////
		// IBBars

		///<summary>
		///Number of bars during which the IB will be calculated.
		///</summary>
		private int myIBBars;
		public int IBBars
		{
			get
			{ return myIBBars; }
			set
			{
				if (myIBBars == value)
					return;
				myIBBars = value;
				if (myControlHasHandle)
				  myHostedControl.IBBars = value;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// SnapshotHorizontal

		///<summary>
		///Snapshot shows lines for Value Area horizontally oriented.
		///</summary>
		private bool mySnapshotHorizontal;
		public bool SnapshotHorizontal
		{
			get
			{ return mySnapshotHorizontal; }
			set
			{
				if (mySnapshotHorizontal == value)
					return;
				mySnapshotHorizontal = value;
				if (myControlHasHandle)
				myHostedControl.SnapshotHorizontal = value;
			}
		}
		
		//////////////////////////////////////////////////////////////////////////
		// SnapShotForegroundColor

		///<summary>
		///Color used for text in the SnapshotWindow.
		///</summary>
		private Color mySnapshotForegroundColor;
		public Color SnapshotForegroundColor
		{
			get
			{ return mySnapshotForegroundColor; }
			set
			{
				if (mySnapshotForegroundColor == value)
					return;
				mySnapshotForegroundColor = value;
				if (myControlHasHandle)
					myHostedControl.SnapshotForegroundColor = value;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// SnapshotBackgroundColor

		///<summary>
		///Color used for background of the SnapshotWindow.
		///</summary>
		private Color mySnapshotBackgroundColor;
		public Color SnapshotBackgroundColor
		{
			get
			{ return mySnapshotBackgroundColor; }
			set
			{
				if (mySnapshotBackgroundColor == value)
					return;
				mySnapshotBackgroundColor = value;
				if (myControlHasHandle)
					myHostedControl.SnapshotBackgroundColor = value;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// ShowSnapshotWindow

		///<summary>
		///Set to make the SnapshotWindow visible.
		///</summary>
		private bool myShowSnapshotWindow;
		public bool ShowSnapshotWindow
		{
			get
			{ return myShowSnapshotWindow; }
			set
			{
				if (myShowSnapshotWindow == value)
					return;
				myShowSnapshotWindow = value;
				if (myControlHasHandle)
					myHostedControl.ShowSnapshotWindow = value;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// SnapshotWindowAutoHideFocus

		///<summary>
		///Set to have the SnapshotWindow hide shen it's not the active window.
		///</summary>
		private bool mySnapshotWindowAutoHideFocus;
		public bool SnapshotWindowAutoHideFocus
		{
			get
			{ return mySnapshotWindowAutoHideFocus; }
			set
			{
				if (mySnapshotWindowAutoHideFocus == value)
					return;
				mySnapshotWindowAutoHideFocus = value;
				if (myControlHasHandle)
					myHostedControl.SnapshotWindowAutoHideFocus = value;
			}
		}
		
		//////////////////////////////////////////////////////////////////////////
		// SnapshotWindowAutoHideMouse

		///<summary>
		///Set to have the SnapshotWindow hide shen the mouse is moved out of view.
		///</summary>
		private bool mySnapshotWindowAutoHideMouse;
		public bool SnapshotWindowAutoHideMouse
		{
			get
			{ return mySnapshotWindowAutoHideMouse; }
			set
			{
				if (mySnapshotWindowAutoHideMouse == value)
					return;
				mySnapshotWindowAutoHideMouse = value;
				if (myControlHasHandle)
				myHostedControl.SnapshotWindowAutoHideMouse = value;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// SnapshotWindowFont

		///<summary>
		///Font used by the SnapshotWindow.
		///</summary>
		private Font mySnapshotWindowFont;
		public Font SnapshotWindowFont
		{
			get { return mySnapshotWindowFont; }
			set
			{
				if (mySnapshotWindowFont == null ||
					(mySnapshotWindowFont.Name != value.Name ||
					mySnapshotWindowFont.Size != value.Size ||
					mySnapshotWindowFont.Style != value.Style))
				{
					mySnapshotWindowFont = value;
					if (myControlHasHandle)
						myHostedControl.SnapshotWindowFont = value;
				}
			}
		}

		///<summary>
		///Additional settings to be applied using the Additional Settings scripting language.
		///</summary>
		private string myAdditionalSettings;
		/// <summary>
		/// The getter reads back from the hosted control once it has a handle, like AutoScale. A
		/// null value is cached but never passed to the hosted control.
		/// </summary>
		public string AdditionalSettings
		{
			get
			{
				if (myControlHasHandle)
					myAdditionalSettings = myHostedControl.AdditionalSettings;
				return myAdditionalSettings;
			}
			set
			{
				if (myAdditionalSettings == value)
					return;
				myAdditionalSettings = value;
				if (myControlHasHandle && myAdditionalSettings != null)
				{
					myHostedControl.AdditionalSettings = value;
					RefreshView();
				}
			}
		}

		#endregion

		#region functions
			
		///<summary>
		///Adds a Split where there is not one currently.
		///</summary>
		public void AddSplits()
		{
			if (myHostedControl != null)
				myHostedControl.AddSplits();
		}
		
		///<summary>
		///Removes a Split from the merge group that is closest to the mouse cursor location.
		///</summary>
		public void RemoveSplits()
		{
			if (myHostedControl != null)
				myHostedControl.RemoveSplits();
		}
		
		///<summary>
		///Removes all Splits.
		///</summary>
		public void RemoveAllSplits()
		{
			if (myHostedControl != null)
				myHostedControl.RemoveAllSplits();
		}
		
		///<summary>
		///Merges the group of columns that is closest to the mouse cursor location leftward.
		///</summary>
		public void MergeLeft()
		{
			if (myHostedControl != null)
				myHostedControl.MergeLeft();
		}
		
		///<summary>
		///Unmerges the merge group that is closest to the mouse cursor location.
		///</summary>
		public void Unmerge()
		{
			if (myHostedControl != null)
				myHostedControl.Unmerge();
		}

		///<summary>
		///Unmerges all merge groups.
		///</summary>
		public void UnmergeAll()
		{
			if (myHostedControl != null)
				myHostedControl.UnmergeAll();
		}

		///<summary>
		///Time Segment dialog
		///</summary>
		public void InvokeTimeSegmentDialog()
		{
			if (myHostedControl != null)
				myHostedControl.InvokeTimeSegmentDialog();
		}

		///<summary>
		///Tick Segment dialog
		///</summary>
		public void InvokeTickDialog()
		{
			if (myHostedControl != null)
				myHostedControl.InvokeTickDialog();
		}
		#endregion

		#region delegates
		private ContextMenuItemsDelegateType myContextMenuItemsDelegate;
		/// <summary>
		/// The hosted control is given a wrapper, OnContextMenu, not the delegate itself. Replacing
		/// the delegate later takes effect without rewiring, and the wrapper is installed only for
		/// a non-null value.
		/// </summary>
		public ContextMenuItemsDelegateType ContextMenuItemsDelegate
		{
			set
			{
				myContextMenuItemsDelegate = value;
				if (myHostedControl != null && value != null)
					myHostedControl.ContextMenuItemsDelegate = new ContextMenuItemsDelegateType(OnContextMenu);
			}
		}

		private SetDisplayCursorDelegateType mySetDisplayCursorDelegate;
		/// <summary>
		/// Same wrapper scheme as ContextMenuItemsDelegate, forwarding through OnSetDisplayCursor.
		/// </summary>
		public SetDisplayCursorDelegateType SetDisplayCursorDelegate
		{
			set
			{
				mySetDisplayCursorDelegate = value;
				if (myHostedControl != null && value != null)
					myHostedControl.SetDisplayCursorDelegate = new SetDisplayCursorDelegateType(OnSetDisplayCursor);
			}
		}

		#endregion

		#region hosted-control
		private HostedMarketProfileControl myHostedControl;
		/// <summary>
		/// The previous control is unhooked, removed and disposed before the new one is stored. The
		/// handle flag is reset so nothing is pushed until the new control raises
		/// NativeWindowCreated.
		/// </summary>
		public HostedMarketProfileControl HostedControl 
		{
			get { return myHostedControl; }
			set
			{
				if (myHostedControl != null)
				{
					myHostedControl.NativeWindowCreated -= new EventHandler(OnHostedControlNativeWindowCreated);
					this.Controls.Remove(myHostedControl);
					myHostedControl.Dispose();
				}
				myHostedControl = value;
				myControlHasHandle = false;
				if (myHostedControl != null)
				{
					// Delegates and the handle-created event are wired before the control is added
					// to Controls, so they are in place before it is parented and shown.
					if (myContextMenuItemsDelegate != null)
						myHostedControl.ContextMenuItemsDelegate = new ContextMenuItemsDelegateType(OnContextMenu);
					if (mySetDisplayCursorDelegate != null)
						myHostedControl.SetDisplayCursorDelegate = new SetDisplayCursorDelegateType(OnSetDisplayCursor);
					myHostedControl.NativeWindowCreated += new EventHandler(OnHostedControlNativeWindowCreated);
					this.Controls.Add(myHostedControl);
					myHostedControl.Dock = DockStyle.Fill;
				}
			}
		}
		#endregion

		#region view-control
		///<summary>
		///Force an initial view refresh.
		///</summary>
		public void RefreshView()
		{
			if (myControlHasHandle)
				myHostedControl.RefreshView();
		}
		#endregion

		// implementation methods

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Returns null when no delegate has been set.
		/// </summary>
		private MenuItem[] OnContextMenu()
		{
			if (myContextMenuItemsDelegate != null)
				return myContextMenuItemsDelegate();
			return null;
		}

		/// <summary>
		/// Installed only when a non-null delegate was set. It calls the field as it stands at the
		/// time of the call, and does nothing once the field was set back to null.
		/// </summary>
		private void OnSetDisplayCursor(bool b)
		{
			if (mySetDisplayCursorDelegate != null)
				mySetDisplayCursorDelegate(b);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.BackColor = System.Drawing.Color.White;
			this.Name = "MarketProfileControl";
		}
		#endregion

		#region HostedControl events
		private bool myControlHasHandle = false;
		/// <summary>
		/// Marks the hosted control ready and pushes every cached setting. Until this runs,
		/// property setters only update their fields.
		/// </summary>
		private void OnHostedControlNativeWindowCreated(object sender, EventArgs e)
		{
			myControlHasHandle = true;
			// apply properties: fonts, text etc.
			ApplyProperties();
			// apply additional settings
			ApplyAdditionalSettings();
		}
		#endregion

		/// <summary>
		/// The axis flags are written only when they differ from the hosted control's current
		/// state. All other values are written unconditionally.
		/// </summary>
		private void ApplyProperties()
		{
			myHostedControl.TextFont = myTextFont;
			if (myHostedControl.ShowVerticalAxis != myShowVerticalAxis)
				myHostedControl.ShowVerticalAxis = myShowVerticalAxis;
			if (myHostedControl.ShowHorizontalAxis != myShowHorizontalAxis)
				myHostedControl.ShowHorizontalAxis = myShowHorizontalAxis;
			myHostedControl.BackgroundColor = myBackgroundColor;
			myHostedControl.TextColor = myTextColor;
			myHostedControl.GridColor = myGridColor;
			myHostedControl.OpenColor = myOpenColor;
			myHostedControl.LastColor = myLastColor;
			myHostedControl.MiddleColor = myMiddleColor;
			myHostedControl.IBColor = myIBColor;
			myHostedControl.VolumeColor = myVolumeColor;
			myHostedControl.ValueAreaColor = myValueAreaColor;
			myHostedControl.POCColor = myPOCColor;
			myHostedControl.CursorBackgroundColor = myCursorBackgroundColor;
			myHostedControl.CursorForegroundColor = myCursorForegroundColor;
			myHostedControl.DisplayVolume = myDisplayVolume;
			myHostedControl.DisplayCursor = myDisplayCursor;
			myHostedControl.DisplayTPO = myDisplayTPO;
			myHostedControl.IBBars = myIBBars;
			myHostedControl.SnapshotHorizontal = mySnapshotHorizontal;
			myHostedControl.SnapshotForegroundColor = mySnapshotForegroundColor;
			myHostedControl.SnapshotBackgroundColor = mySnapshotBackgroundColor;
			myHostedControl.ShowSnapshotWindow = myShowSnapshotWindow;
			myHostedControl.SnapshotWindowAutoHideFocus = mySnapshotWindowAutoHideFocus;
			myHostedControl.SnapshotWindowAutoHideMouse = mySnapshotWindowAutoHideMouse;
			myHostedControl.SnapshotWindowFont = mySnapshotWindowFont;
		}

		/// <summary>
		/// AutoScale and AdditionalSettings are applied after the basic properties. A
		/// NullReferenceException from either assignment is caught, so a failure in one does not
		/// stop the other from being tried. A null AdditionalSettings value is skipped.
		/// </summary>
		private void ApplyAdditionalSettings()
		{
			try
			{
				myHostedControl.AutoScale = myAutoScale;
			}
			catch (NullReferenceException)
			{
			}
			if (myAdditionalSettings != null)
			try
			{
				myHostedControl.AdditionalSettings = myAdditionalSettings;
			}
			catch (NullReferenceException)
			{
			}
		}
	}
}
