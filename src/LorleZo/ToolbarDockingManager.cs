/*
 * Places four edge rebars on a host form and tracks toolbars that are torn off into floating
 * windows, searching rebars first and then floating windows whenever a toolbar must be found,
 * moved or removed. Rebars call back through IRebarContainer when a dragged toolbar leaves them,
 * which creates a floating window, and when a drag point needs a docking target, which is picked
 * by squared distance to each rebar's widened docking rectangle. The floating-window list is
 * shared state that Disposed handlers keep in step, and activation events of the form and of the
 * floating windows show or hide all floating windows together. ToolbarLocationInfo records where a
 * toolbar sits so it can be serialized and later restored through SetToolbarLocationInfo.
 */
#region Using directives

using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using Debug=System.Diagnostics.Debug;

#endregion // Using directives

namespace LorleZo
{
public class ToolbarDockingManager : IRebarContainer, IDisposable
{
	/// <summary>
	/// Builds the four rebars with this manager as their docking manager. WinForms lays out docked
	/// controls from the last added to the first, so adding Top and Bottom last lets them span the
	/// full width while Left and Right fit between them.
	/// </summary>
	public ToolbarDockingManager( Form form )
	{
		myForm = form;
		myTopRebar = CreateRebar( DockStyle.Top );
		myBottomRebar = CreateRebar( DockStyle.Bottom );
		myLeftRebar = CreateRebar( DockStyle.Left );
		myRightRebar = CreateRebar( DockStyle.Right );

		myForm.Controls.Add( myLeftRebar );
		myForm.Controls.Add( myRightRebar );
		myForm.Controls.Add( myTopRebar );
		myForm.Controls.Add( myBottomRebar );

		// These handlers show or hide the floating windows as the host form gains or loses
		// activation.
		myForm.Activated += new System.EventHandler( ParentForm_Activated );
		myForm.Deactivate += new System.EventHandler( ParentForm_Deactivate );
		myForm.EnabledChanged += new System.EventHandler( ParentForm_EnabledChanged );
	}

	/// <summary>
	/// Clear runs first so every toolbar is released and every floating window destroyed before the
	/// rebars themselves are disposed.
	/// </summary>
	public void Dispose()
	{
		Clear();

		foreach( Rebar rebar in AllRebars )
			rebar.Dispose();
	}
	
	// IRebarContainer
	void IRebarContainer.ToolbarGoesOut( Rebar rebar, Toolbar toolbar )
	{
		// A toolbar dragged out of a rebar moves into a new floating window at the position the
		// window picks for itself; the debug flag is cleared only after Show, as in the restore
		// path of Add.
		ToolbarFloatingWindow wnd = CreateFloatingWindowFor( toolbar );
		wnd.Show();
		wnd.InCreation_Debug = false;
	}

	// IRebarContainer
	Rebar IRebarContainer.GetDockingRebar( Point toolbarScreenPt )
	{
		int squaredDist;
		Rebar rebar;
		GetNearestRebar( toolbarScreenPt, out rebar, out squaredDist );

		// The threshold is a squared distance, so the point must lie within 10 pixels of a docking
		// rectangle: 6 px above and 8 px to the left gives 36 + 64 = 100 and docks, while 7 and 8
		// gives 113 and returns null.
		if( squaredDist <= 100 )
		{
			return rebar;
		}
		else
		{
			return null;
		}	
	}

	/// <summary>
	/// Rebar toolbars come first in the order Top, Bottom, Left, Right, followed by floating
	/// toolbars in list order.
	/// </summary>
	public Toolbar[] GetAllToolbars()
	{
		ArrayList list = new ArrayList();
		foreach( Rebar rebar in AllRebars )
		{
			list.AddRange( rebar.GetAllToolbars() );
		}

		foreach( ToolbarFloatingWindow wnd in myFloatingWindows )
		{
			list.Add( wnd.Toolbar );
		}
		return (Toolbar[])list.ToArray( typeof( Toolbar ) );
	}

	/// <summary>
	/// One info is made per toolbar in GetAllToolbars order, so the two arrays line up index by
	/// index.
	/// </summary>
	public ToolbarLocationInfo[] GetAllLocationInfos()
	{
		ArrayList list = new ArrayList();
		Toolbar[] toolbars = GetAllToolbars();
		foreach( Toolbar toolbar in toolbars )
		{
			list.Add( GetToolbarLocationInfo( toolbar ) );
		}
		return (ToolbarLocationInfo[])list.ToArray( typeof( ToolbarLocationInfo ) );
	}

	// Properties of the rebars.
	public Rebar TopRebar
	{
		get { return myTopRebar; }
	}

	public Rebar BottomRebar
	{
		get { return myBottomRebar; }
	}

	public Rebar LeftRebar
	{
		get { return myLeftRebar; }
	}

	public Rebar RightRebar
	{
		get { return myRightRebar; }
	}

	// Add the toolbar to the top rebar. This function is provided for compatibility with the old ToolbarContainer.
	public void Add( Toolbar toolbar )
	{
		myTopRebar.Add( toolbar );
	}

	// Add the toolbar to the top rebar. This function is provided for compatibility with the old ToolbarContainer.
	public void Add( Toolbar toolbar, bool useNewLine )
	{
		myTopRebar.Add( toolbar, useNewLine );
	}
	
	// Add the toolbar to a rebar or it FloatingWindow according to the location parameter.
	public void Add( Toolbar toolbar, EToolbarLocation location )
	{
		// None means the toolbar is placed nowhere and is left unowned.
		if( location == EToolbarLocation.None )
			return;

		if( location == EToolbarLocation.Floating )
		{
			// Add this toolbar to the floating windows list.
			ToolbarFloatingWindow wnd = CreateFloatingWindowFor( toolbar, myDefaultFloatingToolbarLocation );
			// Stacks floating toolbars added this way: the next one starts 10 px below this
			// window's bottom while X stays the same, so a window at Y 10 with height 50 moves the
			// next start to Y 70.
			myDefaultFloatingToolbarLocation.Y = wnd.Bounds.Bottom + DOCKING_AREA_LENGTH;
		}
		else
		{
			// Add this toolbar to the appropriate rebar.
			Rebar rebar = GetRebarFromToolbarLocation( location );
			// Null comes back only for locations the switch does not map, and such toolbars fall
			// back to a new line on the top rebar.
			if( rebar != null )
			{
				rebar.Add( toolbar, true );
				return;
			}

			// Arrived here ? something must be wrong with the location parameter! 
			myTopRebar.Add( toolbar, true );
		}
	}

	// Add the toolbar to a rebar or it FloatingWindow according to the locationInfo parameter.
	public void Add( Toolbar toolbar, ToolbarLocationInfo locationInfo )
	{
		if( locationInfo.Location == EToolbarLocation.None )
			return;

		if( locationInfo.Location == EToolbarLocation.Floating )
		{
			// Add and show the ToolbarFloatingWindow.
			ToolbarFloatingWindow wnd = CreateFloatingWindowFor( toolbar, locationInfo.floatingInfo );
			wnd.Show();
			wnd.InCreation_Debug = false;
		}
		else
		{
			// Add this toolbar to the appropriate rebar.
			Rebar rebar = GetRebarFromToolbarLocation( locationInfo.Location );
			// Unlike the EToolbarLocation overload, an unmapped location here adds the toolbar
			// nowhere.
			if( rebar != null )
				rebar.Add( toolbar, locationInfo.rebarInfo );
		}
	}

	// Remove a toolbar from the toolbar docking manager.
	public void Remove( Toolbar toolbar )
	{
		// Search the rebars for this toolbar.
		Rebar rebar = FindRebarWithToolbar( toolbar );
		if( rebar != null )
		{
			// ToolbarReleased fires only after the toolbar has left its container.
			rebar.Remove( toolbar );
			OnToolbarReleased( toolbar );
			return;
		}

		// Search the floating windows for this toolbar.
		ToolbarFloatingWindow floatingWnd = FindWindowWithToolbar( toolbar );
		if( floatingWnd != null )
		{
			// AutoDestruct may already drop the window from the list through
			// FloatingWindow_Disposed, so the Contains check keeps the removal to one.
			floatingWnd.AutoDestruct( null );
			if( myFloatingWindows.Contains( floatingWnd ) )
				myFloatingWindows.Remove( floatingWnd );
			OnToolbarReleased( toolbar );
		}
	}

	// Replace a toolbar with another toolbar, maintaining the old toolbars position.
	public void Replace( Toolbar toReplace, Toolbar replaceWith )
	{
		// These checks run only in debug builds; in release, a toReplace that is not held matches
		// neither branch and nothing is replaced or released.
		Debug.Assert( Contains( toReplace ), "Oi oi oi! This toolbar is not in the docking manager." );
		Debug.Assert( !Contains( replaceWith ), "This toolbar is already in the docking manager." );

		bool areSame = toReplace == replaceWith;
		Debug.Assert( !areSame, "This code, of course, will not work if toReplace and replaceWith are the same toolbar object." );
		// Same-object replacement returns early in release builds too.
		if( areSame )
			return;

		// Must make sure that the new toolbar has the same display style.
		replaceWith.DisplayStyle = toReplace.DisplayStyle;

		// Search the rebars for this toolbar.
		Rebar rebar = FindRebarWithToolbar( toReplace );
		if( rebar != null )
		{
			rebar.Replace( toReplace, replaceWith );
			// Only the outgoing toolbar is reported as released; the incoming one takes its slot.
			OnToolbarReleased( toReplace );
			return;
		}

		// Search the floating windows for this toolbar.
		ToolbarFloatingWindow floatingWnd = FindWindowWithToolbar( toReplace );
		if( floatingWnd != null )
		{
			floatingWnd.Replace( replaceWith );
			OnToolbarReleased( toReplace );
		}
	}

	// Clears the toolbar docking manager from toolbars.
	public void Clear()
	{
		// The toolbars are captured before anything is removed, because GetAllToolbars would
		// return nothing afterwards; their release events fire only once everything is gone.
		Toolbar[] toolbars = GetAllToolbars();
		foreach( Rebar rebar in AllRebars )
		{
			rebar.Clear();
		}

		// A copy is iterated because AutoDestruct may remove windows from myFloatingWindows
		// through the Disposed handler mid-loop.
		ToolbarFloatingWindow[] wnds = AllFloatingWindows;
		foreach( ToolbarFloatingWindow wnd in wnds )
			wnd.AutoDestruct( null );
		myFloatingWindows.Clear();

		foreach( Toolbar t in toolbars )
			OnToolbarReleased( t );
	}

	// Check containment of toolbar.
	public bool Contains( Toolbar toolbar )
	{
		if( FindRebarWithToolbar( toolbar ) != null )
			return true;
		if( FindWindowWithToolbar( toolbar ) != null )
			return true;
		return false;
	}

	// Save - Load
	public ToolbarLocationInfo GetToolbarLocationInfo( Toolbar toolbar )
	{
		Rebar rebar = FindRebarWithToolbar( toolbar );
		if( rebar != null )
			return new ToolbarLocationInfo( rebar, toolbar );
		ToolbarFloatingWindow wnd = FindWindowWithToolbar( toolbar );
		if( wnd != null )
			return new ToolbarLocationInfo( wnd );
		return new ToolbarLocationInfo();
	}

	public void SetToolbarLocationInfo( Toolbar toolbar, ToolbarLocationInfo info )
	{
		// Removing first keeps the toolbar in one place only; this raises ToolbarReleased even
		// though the toolbar is added again, and an info with Location None leaves it removed.
		if( Contains( toolbar ) )
			Remove( toolbar );

		Add( toolbar, info );
	}

	public Toolbar FindToolbarWithText( string text )
	{
		foreach( Rebar rebar in AllRebars )
		{
			Toolbar toolbar = rebar.FindToolbarWithText( text );
			if( toolbar != null )
				return toolbar;
		}

		// Floating toolbars match on exact, case-sensitive text, and the first match in list order
		// wins.
		foreach( ToolbarFloatingWindow wnd in myFloatingWindows )
		{
			if( wnd.Toolbar.Text == text )
				return wnd.Toolbar;
		}

		return null;
	}

	public Toolbar FindToolbarFromPoint( Point screenPt )
	{
		foreach( Rebar rebar in AllRebars )
		{
			Toolbar toolbar = rebar.FindToolbarFromPoint( screenPt );
			if( toolbar != null )
				return toolbar;
		}

		// A point over a rebar toolbar wins even if a floating window overlaps it, and whole
		// window bounds in screen coordinates count as a hit.
		ToolbarFloatingWindow[] wnds = AllFloatingWindows;
		foreach( ToolbarFloatingWindow wnd in wnds )
		{
			if( wnd.Bounds.Contains( screenPt ) )
				return wnd.Toolbar;
		}

		return null;
	}

	/// <summary>
	/// ToolbarReleased is raised by Remove, Replace and Clear; FloatingToolbarClosed is raised by a
	/// floating window's close button before that window destroys itself.
	/// </summary>
	public event ToolbarDelegate ToolbarReleased;
	public event ToolbarDelegate FloatingToolbarClosed;

	// Properties
	public ContextMenu ContextMenu
	{
		get{ return myContextMenu; }
		// The menu is pushed to every rebar and existing floating window, and windows created
		// later receive it in CreateFloatingWindowFor.
		set
		{ 
			if( myContextMenu == value ) 
				return;

			myContextMenu = value; 
			foreach( Rebar rebar in AllRebars ) 
				rebar.ContextMenu = myContextMenu; 
			foreach( ToolbarFloatingWindow wnd in myFloatingWindows ) 
				wnd.ContextMenu = myContextMenu; 
		}
	}

	public void BeginModalDialog() { }
	public void EndModalDialog() { }

#region Private member functions.
	protected virtual void OnToolbarReleased( Toolbar toolbar )
	{
		if( ToolbarReleased != null )
			ToolbarReleased( toolbar );
	}

	// Creates a new rebar.
	private Rebar CreateRebar( DockStyle dockStyle )
	{
		Rebar rebar = new Rebar();
		rebar.Dock = dockStyle;
		// Setting the docking manager lets the rebar call back through IRebarContainer.
		rebar.DockingManager = this;
		return rebar;
	}

	// Returns the rebar if location is EToolbarLocation.Left, Right, Top or Bottom, else returns null.
	private Rebar GetRebarFromToolbarLocation( EToolbarLocation location )
	{
		switch( location )
		{
			case EToolbarLocation.Left : return myLeftRebar;
			case EToolbarLocation.Right : return myRightRebar;
			case EToolbarLocation.Top : return myTopRebar;
			case EToolbarLocation.Bottom : return myBottomRebar;
		}
		// Floating and None reach this point and yield null.
		Debug.Assert( false, "Unhandled location code!" );
		return null;
	}

	// Search a rebar that contains this toolbar.
	private Rebar FindRebarWithToolbar( Toolbar toolbar )
	{
		foreach( Rebar rebar in AllRebars )
		{
			if( rebar.Contains( toolbar ) )
				return rebar;
		}

		return null;
	}

	// Search a floating window that contains this toolbar.
	private ToolbarFloatingWindow FindWindowWithToolbar( Toolbar toolbar )
	{
		foreach( ToolbarFloatingWindow wnd in myFloatingWindows )
		{
			if( wnd.Toolbar == toolbar )
				return wnd;
		}
		return null;
	}

	private Rebar GetNearestRebar( Point screenPt )
	{
		Rebar rebar;
		int squaredDistance;
		GetNearestRebar( screenPt, out rebar, out squaredDistance );
		return rebar;
	}

	private void GetNearestRebar( Point screenPt, out Rebar rebar, out int squaredDistance )
	{
		// Rebar bounds are in form client coordinates, so the screen point is converted first.
		Point formPt = myForm.PointToClient( screenPt );

		int topSquaredDist = CalcSquaredDistance( formPt, myTopRebar );
		int bottomSquaredDist = CalcSquaredDistance( formPt, myBottomRebar );
		int leftSquaredDist = CalcSquaredDistance( formPt, myLeftRebar );
		int rightSquaredDist = CalcSquaredDistance( formPt, myRightRebar );

		// The strict comparisons make ties go to the earlier rebar in the order Top, Bottom, Left,
		// Right.
		int minSquaredDistance = topSquaredDist;
		Rebar minSquaredRebar = myTopRebar;

		if( minSquaredDistance > bottomSquaredDist )
		{
			minSquaredDistance = bottomSquaredDist;
			minSquaredRebar = myBottomRebar;
		}
		if( minSquaredDistance > leftSquaredDist )
		{
			minSquaredDistance = leftSquaredDist;
			minSquaredRebar = myLeftRebar;
		}
		if( minSquaredDistance > rightSquaredDist )
		{
			minSquaredDistance = rightSquaredDist;
			minSquaredRebar = myRightRebar;
		}

		rebar = minSquaredRebar;
		squaredDistance = minSquaredDistance;
		return ;
	}

	private int CalcSquaredDistance( Point formPt, Rebar rebar )
	{
		Rectangle r = GetDockingRectangle( rebar );
		return CalcSquaredDistance( formPt, r );
	}

	/// <summary>
	/// Returns the squared distance to the nearest edge or corner, 0 inside. For a rectangle at
	/// (0,0) sized 100 by 20 and the point (110,30), the point is below and to the right, dbottom
	/// and dright are 10, so the result is 200; a point exactly on Right or Bottom is outside
	/// Contains but adds 0 on that axis.
	/// </summary>
	private int CalcSquaredDistance( Point pt, Rectangle r )
	{
		if( r.Contains( pt ) )
			return 0;

		bool isOnTop = pt.Y < r.Top;
		bool isOnBottom = pt.Y > r.Bottom;
		bool isOnLeft = pt.X < r.Left;
		bool isOnRight = pt.X > r.Right;

		int dtop = Math.Abs( r.Top - pt.Y );
		int dbottom = Math.Abs( r.Bottom - pt.Y );
		int dleft = Math.Abs( r.Left - pt.X ); 
		int dright = Math.Abs( r.Right - pt.X ); 

		int res = 0;
		if( isOnTop )
			res += dtop * dtop;
		else if( isOnBottom )
			res += dbottom * dbottom;

		if( isOnLeft )
			res += dleft * dleft;
		else if( isOnRight )
			res += dright * dright;

		return res;
	}

	/// <summary>
	/// Each rectangle grows 10 px toward the form's interior, so even a zero-size rebar offers a
	/// strip to dock on; Left and Right are also moved down 10 and made 20 shorter, which narrows
	/// their reach near the top and bottom ends.
	/// </summary>
	private Rectangle GetDockingRectangle( Rebar rebar )
	{
		Rectangle r = rebar.Bounds;
		switch( rebar.Dock )
		{
			case DockStyle.Top: 
			{
				r.Height += DOCKING_AREA_LENGTH; 
				break;
			}
			case DockStyle.Bottom:
			{
				r.Y -= DOCKING_AREA_LENGTH;
				r.Height += DOCKING_AREA_LENGTH;
				break;
			}
			case DockStyle.Left:
			{
				r.Y += DOCKING_AREA_LENGTH;
				r.Height -= 20;
				r.Width += DOCKING_AREA_LENGTH;
				break;
			}
			case DockStyle.Right:
			{
				r.Y += DOCKING_AREA_LENGTH;
				r.Height -= 20;
				r.X -= DOCKING_AREA_LENGTH;
				r.Width += DOCKING_AREA_LENGTH;
				break;
			}
		}
		return r;
	}

	private Rebar[] AllRebars
	{
		get
		{ 
			// A new array is built per call, and this order sets the search precedence used
			// throughout.
			Rebar[] rebars = { myTopRebar, myBottomRebar, myLeftRebar, myRightRebar };
			return rebars;
		} 
	}

	private ToolbarFloatingWindow[] AllFloatingWindows
	{
		get
		{
			// A snapshot lets callers iterate while windows remove themselves from the collection.
			ToolbarFloatingWindow[] wnds = new ToolbarFloatingWindow[myFloatingWindows.Count];
			for( int i=0; i<myFloatingWindows.Count; ++i )
			{
				wnds[i] = myFloatingWindows[i];
			}
			return wnds;
		}
	}

	private bool HasModalWindow()
	{
		// Reports a modal state when the form cannot take focus or any form it owns is shown
		// modally.
		if( !myForm.CanFocus )
			return true;

		foreach( Form childForm in myForm.OwnedForms )
		{
			if( childForm.Modal )
				return true;
		}
		return false;
	}

	private void SetFloatingWindowsTopMost()
	{
	}

	private void SetFloatingWindowsVisibility( bool isVisible )
	{
		foreach( ToolbarFloatingWindow wnd in myFloatingWindows )
			wnd.Visible = isVisible;
	}

	private void FloatingWindow_Disposed( object sender, System.EventArgs e )
	{
		// Whatever destroyed the window, this keeps the list in step and hands activation back to
		// the form.
		RemoveFloatingWindow( sender as ToolbarFloatingWindow );
	}
		
	private void ParentForm_Activated( object sender, System.EventArgs e )
	{
		SetFloatingWindowsTopMost();
		SetFloatingWindowsVisibility( true );
	}

	private void ParentForm_Deactivate( object sender, System.EventArgs e )
	{
		// A null ActiveForm means focus left the application, so floating windows are hidden;
		// otherwise focus moved to another form of this application and they stay visible.
		if( Form.ActiveForm == null )
		{
			SetFloatingWindowsVisibility( false );
		}
		else
		{
			SetFloatingWindowsTopMost();
		}
	}

	private void FloatingWindow_Activated( object sender, System.EventArgs e )
	{
		SetFloatingWindowsVisibility( true );
		// Activating a floating window still paints the main form, and any active MDI child, with
		// active captions.
		SetActiveFormCaptions();
	}
	
	private void FloatingWindow_Deactivate( object sender, System.EventArgs e )
	{
		// Floating windows are hidden only when focus leaves the application, not when it moves to
		// the main form.
		if( Form.ActiveForm == null )
		{
			SetFloatingWindowsVisibility( false );
		}
	}

	/// <summary>
	/// All three overloads wire the same four events, copy the context menu and add the window to
	/// the list; this one lets the window pick its own position.
	/// </summary>
	private ToolbarFloatingWindow CreateFloatingWindowFor( Toolbar toolbar )
	{
		ToolbarFloatingWindow wnd = new ToolbarFloatingWindow( toolbar, myForm );
		wnd.DockingManager = this;
		wnd.Activated += new System.EventHandler( FloatingWindow_Activated );
		wnd.Deactivate += new System.EventHandler( FloatingWindow_Deactivate );
		wnd.Disposed += new System.EventHandler( FloatingWindow_Disposed );
		wnd.CloseButtonPressed += new System.EventHandler( FloatingWindow_CloseButtonPressed );
		wnd.ContextMenu = myContextMenu;

		myFloatingWindows.Add( wnd );
		return wnd;
	}

	private ToolbarFloatingWindow CreateFloatingWindowFor( Toolbar toolbar, Point initScreenLocation )
	{
		ToolbarFloatingWindow wnd = new ToolbarFloatingWindow( toolbar, myForm, initScreenLocation );
		wnd.DockingManager = this;
		wnd.Activated += new System.EventHandler( FloatingWindow_Activated );
		wnd.Deactivate += new System.EventHandler( FloatingWindow_Deactivate );
		wnd.Disposed += new System.EventHandler( FloatingWindow_Disposed );
		wnd.CloseButtonPressed += new System.EventHandler( FloatingWindow_CloseButtonPressed );
		wnd.ContextMenu = myContextMenu;
		myFloatingWindows.Add( wnd );
		return wnd;
	}

	private ToolbarFloatingWindow CreateFloatingWindowFor( Toolbar toolbar, ToolbarFloatingWindow.ToolbarLocationInfo locationInfo )
	{
		// Orientation is applied to the toolbar before the window is built around it, and the
		// saved info is applied after the events are wired.
		toolbar.IsVertical = locationInfo.IsVertical;
		ToolbarFloatingWindow wnd = new ToolbarFloatingWindow( toolbar, myForm, new Point( locationInfo.FloatingX, locationInfo.FloatingY ) );
		wnd.DockingManager = this;
		wnd.Activated += new System.EventHandler( FloatingWindow_Activated );
		wnd.Deactivate += new System.EventHandler( FloatingWindow_Deactivate );
		wnd.Disposed += new System.EventHandler( FloatingWindow_Disposed );
		wnd.CloseButtonPressed += new System.EventHandler( FloatingWindow_CloseButtonPressed );
		wnd.SetToolbarLocationInfo( locationInfo );
		wnd.ContextMenu = myContextMenu;
		myFloatingWindows.Add( wnd );
		return wnd;
	}

	private void RemoveFloatingWindow( ToolbarFloatingWindow floatingWindow )
	{
		myFloatingWindows.Remove( floatingWindow );
		// Activation returns to the host form once a floating window is gone.
		myForm.Activate();
	}

	private void FloatingWindow_CloseButtonPressed( object sender, System.EventArgs e )
	{
		ToolbarFloatingWindow wnd = sender as ToolbarFloatingWindow;

		if( FloatingToolbarClosed != null )
			FloatingToolbarClosed( wnd.Toolbar );
		wnd.AutoDestruct( null );
	}

	// Used to change the color of the form's active titlebar-caption.
	private void Send_WM_NCACTIVATE( Form form, bool isActive )
	{
		// Without Win32 (Mono on Linux) there is no user32 to send the message through.
		if( Environment.OSVersion.Platform != PlatformID.Win32NT )
			return;
		// Reading Handle creates the window handle if needed; wParam 1 paints the caption active
		// and 0 inactive.
		IntPtr formHandle = form.Handle;
		int msg = WM_NCACTIVATE;
		int wParam = isActive ? 1 : 0;
		int lParam = 0;
		SendMessage( formHandle, msg, wParam, lParam );
	}

	// Used to change the color of the form's active titlebar-caption.
	private void SetActiveFormCaptions()
	{
		Send_WM_NCACTIVATE( myForm, true );
		Form mdiChild = myForm.ActiveMdiChild;
		if( mdiChild != null )
			Send_WM_NCACTIVATE( mdiChild, true );
	}

#endregion

#region Event handling for the parentForm.

	private void ParentForm_EnabledChanged( object sender, System.EventArgs e )
	{
	}

#endregion

#region Save - Load Toolbar location info.
	/// <summary>
	/// Location selects which of rebarInfo and floatingInfo holds data, and the other stays null;
	/// both are stored under the keys "Location" and "Info".
	/// </summary>
	[Serializable]
	public class ToolbarLocationInfo : ISerializable
	{
		public EToolbarLocation Location;
		internal Rebar.ToolbarLocationInfo rebarInfo;
		internal ToolbarFloatingWindow.ToolbarLocationInfo floatingInfo;

		public ToolbarLocationInfo()
		{
			Clear();
		}

		internal ToolbarLocationInfo( Rebar rebar, Toolbar toolbar )
		{
			Clear();
			switch( rebar.Dock )
			{
				case DockStyle.Left:
					Location = EToolbarLocation.Left;
					break;
				case DockStyle.Right:
					Location = EToolbarLocation.Right;
					break;
				case DockStyle.Top:
					Location = EToolbarLocation.Top;
					break;
				case DockStyle.Bottom:
					Location = EToolbarLocation.Bottom;
					break;
				default:
					Debug.Assert( false, "Unhandled case" );
					// A rebar docked to anything else leaves Location at None.
					return;
			}
			rebarInfo = rebar.GetToolbarLocationInfo( toolbar );
		}

		internal ToolbarLocationInfo( ToolbarFloatingWindow floatingWindow )
		{
			Clear();
			Location = EToolbarLocation.Floating;
			floatingInfo = floatingWindow.GetToolbarLocationInfo();
		}

		/// <summary>
		/// The type read for "Info" depends on Location and must mirror GetObjectData, or
		/// deserialization fails.
		/// </summary>
		public ToolbarLocationInfo( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			Clear();
			Location = (EToolbarLocation) info.GetValue( "Location", typeof( EToolbarLocation ) );
			if( Location == EToolbarLocation.None )
				return;

			if( Location == EToolbarLocation.Floating )
				floatingInfo = (ToolbarFloatingWindow.ToolbarLocationInfo)info.GetValue( "Info", typeof( ToolbarFloatingWindow.ToolbarLocationInfo ) );
			else
				rebarInfo = (Rebar.ToolbarLocationInfo)info.GetValue( "Info", typeof( Rebar.ToolbarLocationInfo ) );
		}

		#region ISerializable Members

		public void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			info.AddValue( "Location", this.Location, typeof( EToolbarLocation ) );
			if( Location == EToolbarLocation.None )
				return;

			if( Location == EToolbarLocation.Floating )
				info.AddValue( "Info", floatingInfo, typeof( ToolbarFloatingWindow.ToolbarLocationInfo ) );
			else
				info.AddValue( "Info", rebarInfo, typeof( Rebar.ToolbarLocationInfo ) );
		}

		#endregion

		private void Clear()
		{
			Location = EToolbarLocation.None;
			rebarInfo = null;
			floatingInfo = null;
		}
		}
#endregion

	/// <summary>
	/// Used for the growth of docking rectangles, the 10 px radius implied by the threshold of 100,
	/// and the gap between stacked floating windows.
	/// </summary>
	private const int DOCKING_AREA_LENGTH = 10;

	private Form myForm;
	private Rebar myTopRebar;
	private Rebar myBottomRebar;
	private Rebar myLeftRebar;
	private Rebar myRightRebar;
	/// <summary>
	/// A screen location that advances with each floating Add and is never reset.
	/// </summary>
	private Point myDefaultFloatingToolbarLocation = new Point( 10, 10 );
	private ToolbarFloatingWindowCollection myFloatingWindows = new ToolbarFloatingWindowCollection();
	private ContextMenu myContextMenu = null;

	// Used to change the color of the form's titlebar-caption when deactivated.
	private const int WM_NCACTIVATE = 0x0086;
	[DllImport( "user32.dll", CharSet = CharSet.Auto )]
	private static extern int SendMessage( IntPtr hWnd, int msg, int wParam, int lParam );
}

}
