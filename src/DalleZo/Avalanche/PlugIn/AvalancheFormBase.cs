/*
 * Serves as the base window for plug-in forms inside an MDI host, adding caption and update
 * events, toolbar forwarding to a FormTemplate, a per-form ProxyKit, and a symbol-link indicator
 * drawn in the title bar. WndProc turns minimize, maximize and restore commands into an event, can
 * suppress MDI activation, and, while the indicator is on, paints it after each frame repaint and
 * catches clicks on it. The Text setter, OnResize and PerformTitlebarLayout all lead to
 * AdjustCaption. AdjustCaption pads the caption with spaces and sets the icon or glyph rectangle
 * that PaintNC and the hit tests share. A click on the indicator posts a context menu, and its
 * choices change the link level or trigger through undoable actions. When the framework destroys
 * the handle while hiding the form, DestroyHandle hides the window instead and passes MDI
 * activation on.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.ProxyKitSupport;

using LorleZo;

namespace DalleZo.Avalanche.PlugIn {
	/// <summary>
	/// Subclasses that also implement ISymbolLinkClient get the caption indicator and link menu;
	/// other forms keep the plain frame.
	/// </summary>
	public class AvalancheFormBase : System.Windows.Forms.Form, AvalancheForm, DomObject, IToolbarSource {

		#region Imports

		/// <summary>
		/// Used by DestroyHandle to hide the window while keeping its handle.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int ShowWindow(IntPtr handle, int showCommand);

		/// <summary>
		/// Sends MDI activation messages and the synchronous WM_NCPAINT used by NCInvalidate.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

		/// <summary>
		/// Gives a DC covering the whole window, caption included, which CreateGraphics cannot
		/// reach because it covers only the client area.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr GetDCEx(IntPtr hWnd, IntPtr hrgnClip, DeviceContextValues flags);

		/// <summary>
		/// Each DC obtained from GetDCEx in WndProc is released here after PaintNC has drawn on it.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern void ReleaseDC(IntPtr hWnd, IntPtr hdc);

		/// <summary>
		/// Of these flags WndProc combines only Window, Cache and ClipSiblings.
		/// </summary>
		[Flags()]
		private enum DeviceContextValues : uint
		{
			 /// <summary>DCX_WINDOW: Returns a DC that corresponds to the window rectangle rather 
			 /// than the client rectangle.</summary>
			 Window = 0x00000001,
			 /// <summary>DCX_CACHE: Returns a DC from the cache, rather than the OWNDC or CLASSDC 
			 /// window. Essentially overrides CS_OWNDC and CS_CLASSDC.</summary>
			 Cache = 0x00000002,
			 /// <summary>DCX_NORESETATTRS: Does not reset the attributes of this DC to the 
			 /// default attributes when this DC is released.</summary>
			 NoResetAttrs = 0x00000004,
			 /// <summary>DCX_CLIPCHILDREN: Excludes the visible regions of all child windows 
			 /// below the window identified by hWnd.</summary>
			 ClipChildren = 0x00000008,
			 /// <summary>DCX_CLIPSIBLINGS: Excludes the visible regions of all sibling windows 
			 /// above the window identified by hWnd.</summary>
			 ClipSiblings = 0x00000010,
			 /// <summary>DCX_PARENTCLIP: Uses the visible region of the parent window. The 
			 /// DC's origin is set to the upper-left corner of the window identified by hWnd.</summary>
			 ParentClip = 0x00000020,
			 /// <summary>DCX_EXCLUDERGN: The clipping region identified by hrgnClip is excluded 
			 /// from the visible region of the returned DC.</summary>
			 ExcludeRgn = 0x00000040,
			 /// <summary>DCX_INTERSECTRGN: The clipping region identified by hrgnClip is intersected 
			 /// with the visible region of the returned DC.</summary>
			 IntersectRgn = 0x00000080,
			 /// <summary>DCX_EXCLUDEUPDATE: Unknown...Undocumented</summary>
			 ExcludeUpdate = 0x00000100,
			 /// <summary>DCX_INTERSECTUPDATE: Unknown...Undocumented</summary>
			 IntersectUpdate = 0x00000200,
			 /// <summary>DCX_LOCKWINDOWUPDATE: Allows drawing even if there is a LockWindowUpdate 
			 /// call in effect that would otherwise exclude this window. Used for drawing during 
			 /// tracking.</summary>
			 LockWindowUpdate = 0x00000400,
			 /// <summary>DCX_VALIDATE When specified with DCX_INTERSECTUPDATE, causes the DC 
			 /// to be completely validated. Using this function with both DCX_INTERSECTUPDATE and 
			 /// DCX_VALIDATE is identical to using the BeginPaint function.</summary>
			Validate = 0x00200000
		}

		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;
		private const int WM_MDIDESTROY = 0x0221;
		private const int WM_MDINEXT = 0x0224;
		private const int WM_MDIACTIVATE = 0x0222;

		// More command constants in win32con.h
		private const int WM_SYSCOMMAND =   0x112;
		/// <summary>
		/// Compared with the system-command wParam after WndProc masks off its low four bits.
		/// </summary>
		private const int SC_MINIMIZE =     0xF020;
		private const int SC_MAXIMIZE =     0xF030;
		private const int SC_RESTORE =      0xF120;
		private const int WS_SYSMENU  =     0x00080000;
		private const int WM_PAINT	  =		0x000F;
		/// <summary>
		/// WM_NCPAINT and WM_NCACTIVATE both repaint the frame, so after either one WndProc redraws
		/// the indicator.
		/// </summary>
		private const int WM_NCPAINT  =    	0x0085;
		private const int WM_NCACTIVATE =  	0x0086;
		private const int WM_NCLBUTTONDOWN=	0x00A1;
		private const int WM_NCHITTEST = 	0x0084;
		private const int WM_ACTIVATE = 	0x000006;
		private const int WM_SIZE =			0x000005;
		private const int WM_ERASEBKGND = 	0x000014;
		private const int WM_GETTEXT = 		0x0D;
		private const int WM_GETTEXTLENGTH= 0x0E;
		
		#endregion
	
		/// <summary>
		/// Template, environment and kit are not serialized with the form.
		/// </summary>
		[NonSerialized()]
		protected FormTemplate myTemplate = null;
		[NonSerialized()]
		protected object myEnvironment = null;
		[NonSerialized()]
		private ProxyKit myProxyKit = null;
		/// <summary>
		/// Event backing fields, changed only through the lock-free add and remove accessors below.
		/// </summary>
		private AvalancheFormEvent fCaptionChanged = null;
		private AvalancheUpdateFormEvent fUpdateRequested = null;
		private AvalancheFormLinkRequestEvent fLinkRequested = null;
		/// <summary>
		/// Placeholder returned by Caption until the Caption setter runs, unless a UserCaption is
		/// set.
		/// </summary>
		private string myCaption = "<caption not set>";
		/// <summary>
		/// When non-null it overrides myCaption in the Caption getter; setting it back to null
		/// restores myCaption.
		/// </summary>
		private string myUserCaption = null;
		/// <summary>
		/// Written only through IgnoreWmMdiActivate; while true WndProc drops WM_MDIACTIVATE
		/// without passing it on.
		/// </summary>
		private bool myIgnoreWmMdiActivate = false;
		private FormBoundsChangedByUser fBoundsChangedByUser = null;
		private FormWindowStateChangeCommandIssuedByUser fWindowStateChangeCommandIssuedByUser = null;
		/// <summary>
		/// True only for the duration of base.SetVisibleCore, so DestroyHandle can tell a
		/// hide-triggered destroy from any other.
		/// </summary>
		private bool amIInSetVisibleCore = false;
		
		public AvalancheFormBase() {
			this.AllowDrop = true;
			AutoScale = false;
			StartPosition = FormStartPosition.WindowsDefaultBounds;
		}

		/// <summary>
		/// Marks the span of the base call for DestroyHandle. An exception from the base call is
		/// discarded, and finally clears the flag on every path.
		/// </summary>
		protected override void SetVisibleCore(bool makeVisible) {
			try {
				this.amIInSetVisibleCore = true;
				base.SetVisibleCore(makeVisible);
			} catch {
			} finally {
				this.amIInSetVisibleCore = false;
			}
		}
		
		/// <summary>
		/// When the handle is being destroyed as part of hiding, and not recreated, the window is
		/// hidden and its handle kept. Activation moves to another MDI child, and the control's
		/// visible state is cleared by reflection so it matches the hidden window.
		/// </summary>
		protected override void DestroyHandle() {
			if (!this.amIInSetVisibleCore || this.RecreatingHandle) {
				base.DestroyHandle();
				return;
			}

			int childCount = 0;
			// Counts visible controls in the parent container, this form included, so a count of 1
			// means this is the only visible child; Parent must be non-null here.
			foreach(Control ctl in this.Parent.Controls) {
				if (ctl.Visible)
					childCount += 1;
			}

			// A maximized child is restored before hiding. For example, with three visible
			// children and this one maximized, it is restored, WM_MDINEXT activates the next
			// child, and that child is maximized again so the host stays in maximized layout.
			bool wasMaximized = (this.WindowState == FormWindowState.Maximized);
			if (wasMaximized)
				this.WindowState = FormWindowState.Normal;

			Form parentForm = this.MdiParent;

			// Drop to previous activation ONLY IF this isn't the only active child of our parent
			if (childCount != 1)
				SendMessage(this.Parent.Handle, WM_MDINEXT, this.Handle.ToInt32(), IntPtr.Zero);
			else {
				// As the only visible child, the form is deactivated with wParam 0 and focus goes
				// to the MDI parent, since there is no other child to activate.
				SendMessage(this.Handle, WM_MDIACTIVATE, 0, IntPtr.Zero);
				parentForm.Focus();
			}
			
			ShowWindow(this.Handle, SW_HIDE);
			
			// SetState is non-public on Control, so it is looked up by name; the call passes a
			// state bit and false to clear it.
			MethodInfo setState = typeof(Control).GetMethod("SetState", BindingFlags.Instance | BindingFlags.NonPublic);
			setState.Invoke(this, new object[] {2, false});

			if (childCount != 1 && wasMaximized)
				parentForm.ActiveMdiChild.WindowState = FormWindowState.Maximized;
		}
		
		/// <summary>
		/// UpdateZOrder runs after the base handler has raised Activated.
		/// </summary>
		protected override void OnActivated(EventArgs args) {
			base.OnActivated(args);
			this.UpdateZOrder();
		}

		/// <summary>
		/// The getter prefers UserCaption. The setter changes only myCaption and raises
		/// CaptionChanged whenever myCaption changes, even if the displayed caption does not: with
		/// UserCaption "A", setting Caption to "B" fires the event but Caption still returns "A".
		/// </summary>
		public string Caption {
			get { return myUserCaption == null ? myCaption : myUserCaption; }
			set {
				if (value != myCaption) {
					myCaption = value;
					if (fCaptionChanged != null)
						fCaptionChanged(this);
				}
			}
		}
		
		/// <summary>
		/// Any change, including back to null, raises CaptionChanged.
		/// </summary>
		public string UserCaption {
			get { return myUserCaption; }
			set {
				if (value != myUserCaption) {
					myUserCaption = value;
					if (fCaptionChanged != null)
						fCaptionChanged(this);
				}
			}
		}
		
		
		/// <summary>
		/// Raises UpdateRequested with the given data; without subscribers nothing happens.
		/// </summary>
		public void RequestUpdate(UpdateFormData updateData) {
			if (fUpdateRequested != null)
				fUpdateRequested(this, updateData);
		}
		
		public object AvalancheEnvironment {
			get { return myEnvironment; }
			set { myEnvironment = value; }
		}
		
		/// <summary>
		/// Default allows hibernation; subclasses override to refuse.
		/// </summary>
		public virtual bool AllowHibernation() {
			return true;
		}
		
		/// <summary>
		/// Lock-free add and remove: each loop reads the field, builds the combined delegate and
		/// swaps it in only if the field still holds what was read, retrying otherwise, so
		/// concurrent subscriptions are not lost. The other events below use the same pattern.
		/// </summary>
		public event AvalancheFormEvent CaptionChanged {
			add {
				AvalancheFormEvent originalValue;
				AvalancheFormEvent computedValue;
				do {
					originalValue = fCaptionChanged;
					computedValue = (AvalancheFormEvent)Delegate.Combine(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fCaptionChanged, computedValue, originalValue));
			}
			remove {
				AvalancheFormEvent originalValue;
				AvalancheFormEvent computedValue;
				do {
					originalValue = fCaptionChanged;
					computedValue = (AvalancheFormEvent)Delegate.Remove(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fCaptionChanged, computedValue, originalValue));
			}
		}
		
		public event AvalancheUpdateFormEvent UpdateRequested {
			add {
				AvalancheUpdateFormEvent originalValue;
				AvalancheUpdateFormEvent computedValue;
				do {
					originalValue = fUpdateRequested;
					computedValue = (AvalancheUpdateFormEvent)Delegate.Combine(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fUpdateRequested, computedValue, originalValue));
			}
			remove {
				AvalancheUpdateFormEvent originalValue;
				AvalancheUpdateFormEvent computedValue;
				do {
					originalValue = fUpdateRequested;
					computedValue = (AvalancheUpdateFormEvent)Delegate.Remove(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fUpdateRequested, computedValue, originalValue));
			}
		}
		
		/// <summary>
		/// Empty hooks for subclasses, called with the parent form on activation and deactivation.
		/// </summary>
		public virtual void onActivate(System.Windows.Forms.Form parent) {
		}
		
		public virtual void onDeactivate(System.Windows.Forms.Form parent) {
		}
		
		#region ToolBar stuff
		
		/// <summary>
		/// An EasyToolbarGroup on the template takes precedence; otherwise the template's defined
		/// slot names are used, and with no template the result is an empty array, never null.
		/// </summary>
		public virtual string[] GetToolbarSlotNames()
		{
			if (myTemplate != null && myTemplate.EasyToolbarGroup != null)
				return myTemplate.EasyToolbarGroup.GetToolbarSlotNames();
			else
				return myTemplate == null ? new string[0] : myTemplate.DefinedToolbarSlotNames();
		}
		
		/// <summary>
		/// Returns null unless a subclass overrides it.
		/// </summary>
		public virtual Toolbar GetToolbar(string slotName)
		{
			return null;
		}
		
		/// <summary>
		/// Proxies come only from an EasyToolbarGroup; without one the result is an empty array.
		/// </summary>
		public virtual IToolbarItemProxy[] GetToolbarItemProxies()
		{
			if (myTemplate != null && myTemplate.EasyToolbarGroup != null)
				return myTemplate.EasyToolbarGroup.GetToolbarItemProxies();
			else
				return new IToolbarItemProxy[0];
		}
		
		
		/// <summary>
		/// These four forward through the virtual Template property, while the two toolbar getters
		/// above read myTemplate directly, so a Template override affects only these.
		/// </summary>
		public virtual void OnEasyActivating() 
		{
			if (this.Template != null && this.Template.EasyToolbarGroup != null)
				this.Template.EasyToolbarGroup.OnEasyActivating();
		}
		
		public virtual void OnEasyActivated()
		{
			if (this.Template != null && this.Template.EasyToolbarGroup != null)
				this.Template.EasyToolbarGroup.OnEasyActivated();
		}
		
		public virtual void OnEasyDeactivating() 
		{
			if (this.Template != null && this.Template.EasyToolbarGroup != null)
				this.Template.EasyToolbarGroup.OnEasyDeactivating();
		}

		public virtual void OnEasyDeactivated()
		{
			if (this.Template != null && this.Template.EasyToolbarGroup != null)
				this.Template.EasyToolbarGroup.OnEasyDeactivated();
		}
		
		#endregion
		
		#region AvalancheForm members

		/// <summary>
		/// This and the menu properties below return null unless a subclass overrides them.
		/// </summary>
		public virtual System.Windows.Forms.UserControl SideToolbar {
			get  { return null; }
		}

		
		public virtual FormTemplate Template {
			get { return myTemplate; }
			set { myTemplate = value; }
		}
	
		public virtual System.Windows.Forms.MenuItem[] TopLevelMenuItems {
			get { return null; }
		}
		
		public virtual System.Windows.Forms.MenuItem[] FileMenuItems {
			get { return null; }
		}
		
		public virtual System.Windows.Forms.MenuItem[] ExportMenuItems {
			get { return null; }
		}

		public virtual System.Windows.Forms.MenuItem[] EditMenuItems {
			get { return null; }
		}
		
		
		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void DoDefaultInit() {
		}

		#endregion
	
		/// <summary>
		/// The base form is disposed first; after that the local kit is released and the small icon
		/// detached, all only on explicit disposal.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing)
				GC.SuppressFinalize(this);
			base.Dispose (disposing);
			
			if (disposing) {
				DisposeLocalKit();

				// The small icon is kept in a private Form field, so it is read and cleared
				// through reflection and disposed here, after base disposal. Mono's Form has no
				// such field.
				FieldInfo fi = typeof(Form).GetField("smallIcon", BindingFlags.Instance | BindingFlags.NonPublic);
				Icon old = fi == null ? null : (Icon)fi.GetValue(this);
				if (fi != null)
					fi.SetValue(this, null);
				if (old != null)
					old.Dispose();
			}
		}
		

		/// <summary>
		/// Write-only switch read by WndProc for WM_MDIACTIVATE.
		/// </summary>
		public bool IgnoreWmMdiActivate {
			set { myIgnoreWmMdiActivate = value; }
		}
		
		
//		********* Code corresponding to symbol link drawing in the non-client area of the form  *********
		private bool myShowCaptionIcon = false;
		/// <summary>
		/// True when the window is in Normal state and the caption is non-empty; the indicator is
		/// then an icon left of the caption text.
		/// </summary>
		private bool myShowIconInternal = false;
		/// <summary>
		/// True when the window is in Normal state and the caption is empty; the indicator is then
		/// a glyph in the top frame border.
		/// </summary>
		private bool myShowGlyphInternal = false;
		/// <summary>
		/// Measured from the window's top-left corner, the origin of the window DC PaintNC draws
		/// on; AdjustCaption replaces both initial rectangles.
		/// </summary>
		private System.Drawing.Rectangle myIconRect = new System.Drawing.Rectangle(50, 0, 12, 12);
		private System.Drawing.Rectangle myGlyphRect = new System.Drawing.Rectangle(50, 0, 12, 12);
		/// <summary>
		/// Caption as last given to the Text setter; base.Text may hold a space-padded copy of it.
		/// </summary>
		private string mySLCaption = "<caption not defined>";
		/// <summary>
		/// Used as an index into SymbolLinksManager's Images and Glyphs and matched against menu
		/// item positions.
		/// </summary>
		private ESymbolLinkLevel mySymbolLinkLevel;
		private bool myDoIconOverlay = false;		// for efficiency, only overlay for non-maximized windows
		/// <summary>
		/// ESLTDefault defers to the workspace default; GetSymbolLinkTrigger resolves it.
		/// </summary>
		private ESymbolLinkTrigger mySymbolLinkTrigger = ESymbolLinkTrigger.ESLTDefault;
		/// <summary>
		/// Last border style and caption seen by OnResize; a difference forces a title-bar
		/// re-layout.
		/// </summary>
		private System.Windows.Forms.FormBorderStyle myLastKnownFormBorderStyle;
		private string myLastKnownSLCaption;

		public event FormBoundsChangedByUser FormBoundsChangedByUser {
			add {
				FormBoundsChangedByUser originalValue;
				FormBoundsChangedByUser computedValue;
				do {
					originalValue = fBoundsChangedByUser;
					computedValue = (FormBoundsChangedByUser)Delegate.Combine(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fBoundsChangedByUser, computedValue, originalValue));
			}
			remove {
				FormBoundsChangedByUser originalValue;
				FormBoundsChangedByUser computedValue;
				do {
					originalValue = fBoundsChangedByUser;
					computedValue = (FormBoundsChangedByUser)Delegate.Remove(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fBoundsChangedByUser, computedValue, originalValue));
			}
		}

		public event FormWindowStateChangeCommandIssuedByUser FormWindowStateChangeCommandIssuedByUser {
			add {
				FormWindowStateChangeCommandIssuedByUser originalValue;
				FormWindowStateChangeCommandIssuedByUser computedValue;
				do {
					originalValue = fWindowStateChangeCommandIssuedByUser;
					computedValue = (FormWindowStateChangeCommandIssuedByUser)Delegate.Combine(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fWindowStateChangeCommandIssuedByUser, computedValue, originalValue));
			}
			remove {
				FormWindowStateChangeCommandIssuedByUser originalValue;
				FormWindowStateChangeCommandIssuedByUser computedValue;
				do {
					originalValue = fWindowStateChangeCommandIssuedByUser;
					computedValue = (FormWindowStateChangeCommandIssuedByUser)Delegate.Remove(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fWindowStateChangeCommandIssuedByUser, computedValue, originalValue));
			}
		}
		
		/// <summary>
		/// Messages are checked in this order: system commands, MDI activation, then indicator
		/// messages only when the indicator is on under Windows NT; everything else goes to the
		/// base handler.
		/// </summary>
		protected override void WndProc(ref Message m) {
			if (m.Msg == WM_SYSCOMMAND) {
				// The low four bits of a system command's wParam are used by the system, so they
				// are masked before comparing.
				int command = m.WParam.ToInt32() & 0xFFF0;
				// Minimize, maximize and restore never reach the base handler; the target state
				// goes to the event instead, so the window changes only if a handler changes it.
				if (command == SC_MINIMIZE || command == SC_MAXIMIZE || command == SC_RESTORE) {
					FormWindowState newVal = FormWindowState.Normal;
					switch (command) {
						case SC_MINIMIZE:
							newVal = FormWindowState.Minimized;
							break;
						case SC_RESTORE:
							newVal = FormWindowState.Normal;
							break;
						case SC_MAXIMIZE:
							newVal = FormWindowState.Maximized;
							break;
					}
					if (fWindowStateChangeCommandIssuedByUser != null)
						fWindowStateChangeCommandIssuedByUser(this, newVal);
				} else
					base.WndProc(ref m);
			} else if (m.Msg == WM_MDIACTIVATE) {
				if (!myIgnoreWmMdiActivate)
					base.WndProc(ref m);
			} else if (!myShowCaptionIcon || (!myShowIconInternal && !myShowGlyphInternal)
				// The indicator is drawn on the caption through a Windows window DC (user32),
				// which Mono lacks; there the frame stays as the framework draws it.
				|| Environment.OSVersion.Platform != PlatformID.Win32NT) {
				base.WndProc(ref m);
			} else {
					switch (m.Msg) {
						// The base handler paints the frame first; the indicator is then drawn
						// over it. The return skips the bounds check at the end.
						case WM_NCPAINT:
							base.WndProc(ref m);
							IntPtr hdc = IntPtr.Zero;
							hdc = GetDCEx(m.HWnd, IntPtr.Zero, DeviceContextValues.Window 
								| DeviceContextValues.Cache 
								| DeviceContextValues.ClipSiblings);
							if (hdc != IntPtr.Zero) {
								PaintNC(hdc);
								ReleaseDC(m.HWnd, hdc);
							}
							return;
						// An activation change repaints the caption, which would cover the
						// indicator, so it is redrawn after the base handler.
						case WM_NCACTIVATE:
							base.WndProc(ref m);
							IntPtr hdc2 = IntPtr.Zero;
							hdc2 = GetDCEx(m.HWnd, IntPtr.Zero, DeviceContextValues.Window 
								| DeviceContextValues.Cache 
								| DeviceContextValues.ClipSiblings);
							if (hdc2 != IntPtr.Zero) {
								PaintNC(hdc2);
								ReleaseDC(m.HWnd, hdc2);
							}
							return;
						case WM_NCLBUTTONDOWN:
							// check if we clicked the link button
			                long lParam = m.LParam.ToInt64();
			                // lParam holds screen coordinates as signed 16-bit halves; casting to
			                // short keeps negative positions on monitors left of or above the
			                // primary one.
			                short x = (short) (lParam & 0xFFFF);
			                short y = (short) (lParam >> 16);
			                // Adding the border and caption height before PointToClient yields
			                // window-relative coordinates, the frame of myIconRect. With the
			                // window at (100,200), border 4 and caption 23, the point (170,210)
			                // becomes (174,237) and then (70,10). The caption height is added only
			                // in icon mode.
			                Point pt = PointToClient(new Point(x + SystemInformation.FrameBorderSize.Width, y + (myShowIconInternal ? (FormBorderStyle == System.Windows.Forms.FormBorderStyle.SizableToolWindow) ? System.Windows.Forms.SystemInformation.ToolWindowCaptionHeight : System.Windows.Forms.SystemInformation.CaptionHeight : 0) + SystemInformation.FrameBorderSize.Height));
			                if (myShowIconInternal && myIconRect.Contains(pt)) {
			                	// The menu is posted to run after this message, and the click is
			                	// not passed to the base handler.
			                	MessageQueuePoster.Post(new VoidFunction(OnLinkButtonClicked));
								return;
							}
			                if (myShowGlyphInternal && myGlyphRect.Contains(pt)) {
			                	MessageQueuePoster.Post(new VoidFunction(OnLinkButtonClicked));
								return;
							}
							base.WndProc(ref m);
							break;
						case WM_NCHITTEST:
							// The base handler sets the normal hit-test result first; it is
							// replaced with 18 only over the indicator.
							base.WndProc(ref m);
							// check if we selected the link button
			                long lParam2 = m.LParam.ToInt64();
							short x2 = (short) (lParam2 & 0xFFFF);
			                short y2 = (short) (lParam2 >> 16);
			                Point pt2 = PointToClient(new Point(x2 + SystemInformation.FrameBorderSize.Width, y2 + (myShowIconInternal ? (FormBorderStyle == System.Windows.Forms.FormBorderStyle.SizableToolWindow) ? System.Windows.Forms.SystemInformation.ToolWindowCaptionHeight : System.Windows.Forms.SystemInformation.CaptionHeight : 0) + SystemInformation.FrameBorderSize.Height));
			                if (myShowIconInternal && myIconRect.Contains(pt2)) {
								m.Result = new IntPtr(18);
								return;
							} else if (myShowGlyphInternal && myGlyphRect.Contains(pt2)) {
								m.Result = new IntPtr(18);
							}
							return;
						default:
							base.WndProc(ref m);
							break;
					}
			}
			
			// Runs only for messages that did not return earlier; with a subscriber, message 562
			// reports the current Bounds.
			if (m.Msg == 562 && fBoundsChangedByUser != null) {
				fBoundsChangedByUser(this, this.Bounds);
			}
		}

		
		/// <summary>
		/// Lets callers outside the class run the protected OnClosed.
		/// </summary>
		public void CallOnClosed() {
			OnClosed(EventArgs.Empty);
		}

		
		/// <summary>
		/// Creates the proxy only once; later calls are ignored while a kit exists, even with a
		/// different baseKit.
		/// </summary>
		public void CreateLocalKit(Kit baseKit) {
			if (myProxyKit == null)
				myProxyKit = new ProxyKit(baseKit);
		}
		
		/// <summary>
		/// Calling it again after disposal does nothing, since the field is already null.
		/// </summary>
		public void DisposeLocalKit() {
			if (myProxyKit != null) {
				myProxyKit.Dispose();
				myProxyKit = null;
			}
		}
		
		/// <summary>
		/// Takes the ProxyKit behind localKit when it implements IHeldByProxyKit, else null, and
		/// disposes the current one unless it is that same instance; passing any other kit leaves
		/// no local kit.
		/// </summary>
		public void AssignLocalKit(Kit localKit) {
			IHeldByProxyKit ihold = localKit as IHeldByProxyKit;
			ProxyKit pk = ihold == null ? null : ihold.GetProxyKitInternal();
			if (myProxyKit != null && !object.ReferenceEquals(myProxyKit, pk))
				myProxyKit.Dispose();
			myProxyKit = pk;
		}
		
		/// <summary>
		/// Returns the proxy's dynamic proxy, or null with no kit.
		/// </summary>
		public Kit LocalKit {
			get { return myProxyKit == null ? null : myProxyKit.GetDynamicProxy(); }
		}
		
		public ProxyKit ProxyKit {
			get { return myProxyKit; }
		}
		
		public event AvalancheFormLinkRequestEvent LinkRequest {
			add {
				AvalancheFormLinkRequestEvent originalValue;
				AvalancheFormLinkRequestEvent computedValue;
				do {
					originalValue = fLinkRequested;
					computedValue = (AvalancheFormLinkRequestEvent)Delegate.Combine(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fLinkRequested, computedValue, originalValue));
			}
			remove {
				AvalancheFormLinkRequestEvent originalValue;
				AvalancheFormLinkRequestEvent computedValue;
				do {
					originalValue = fLinkRequested;
					computedValue = (AvalancheFormLinkRequestEvent)Delegate.Remove(originalValue, value);
				} while (originalValue != System.Threading.Interlocked.CompareExchange(ref fLinkRequested, computedValue, originalValue));
			}
		}
		
		/// <summary>
		/// Raises LinkRequest with the link text; does nothing without subscribers.
		/// </summary>
		protected void FireLinkRequest(string link) {
			if (fLinkRequested != null)
				fLinkRequested(this, link);
		}

		
		/// <summary>
		/// One value shared by all forms; only the static property reads or writes it.
		/// </summary>
		private static AvalancheForm ourActiveAvalancheForm = null;
		
		public static AvalancheForm ActiveAvalancheForm {
			get { return ourActiveAvalancheForm; }
			set { ourActiveAvalancheForm = value; }
		}
		
		protected bool SupportsSymbolLinking {
			get { return this is ISymbolLinkClient; }
		}
		


		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			
			// Only forms implementing ISymbolLinkClient get the caption indicator. Mono draws none
			// (see WndProc), and a handle made again after the form left its MDI parent must not
			// change the text there: Mono's old MDI manager still handles the change and fails.
			if (SupportsSymbolLinking && Environment.OSVersion.Platform == PlatformID.Win32NT) {
				myShowCaptionIcon = true;
			
				// Until the first OnResize sets a show flag, this applies mySLCaption unpadded.
				AdjustCaption();
			}
		}
		

		/// <summary>
		/// With the indicator off, or neither show flag set, or the form hidden, base.Text becomes
		/// mySLCaption unchanged. In icon mode the text is padded and myIconRect placed, and in
		/// glyph mode only the rectangles change.
		/// </summary>
		private void AdjustCaption() {
			
			if (!myShowCaptionIcon) {
				base.Text = mySLCaption;
				return;
			}
			
			if (!myShowIconInternal && !myShowGlyphInternal) {
				base.Text = mySLCaption;
				return;
			}
			
			if (this.IsHandleCreated && this.Visible) {
				
				if (myShowIconInternal) {
					// Height of the caption font, used as the icon rectangle's height.
					int h = -1;
					using (Graphics g = this.CreateGraphics()) {
						string toCenter = "H";
						Font captionFont = FormBorderStyle == FormBorderStyle.SizableToolWindow ? SystemFonts.SmallCaptionFont : SystemFonts.CaptionFont;
						System.Drawing.SizeF size = g.MeasureString(toCenter, captionFont, 1000);
						int thinW = (int)size.Width;
						h = (int)size.Height;
						
						if (mySLCaption.Length > 0) {
							// Spaces are prefixed to "H" until the string is at least 18 pixels
							// wider than "H" alone; if each space added 4 pixels, the extra widths
							// would be 0, 4, 8, 12, 16, 20 and the loop would stop at five spaces.
							while (true)	// figure out how many spaces we need to pad to hit the middle
							{
								int w = (int) g.MeasureString(toCenter, captionFont, 1000).Width;
								if (w - thinW < 18)
									toCenter = " " + toCenter;
								else
									break;
							}
						
							// Drops the trailing "H", leaving only the padding before the caption.
							base.Text = toCenter.Substring(0, toCenter.Length - 1) + mySLCaption;

						} else {
							base.Text = "";
						}
					}
					
					// For tool windows the icon starts at the border; otherwise it sits past the
					// system small icon plus 4 and 2 pixel margins. In both cases it is 16 wide
					// and centred vertically in the caption strip.
					if (FormBorderStyle == FormBorderStyle.SizableToolWindow)
						myIconRect = new Rectangle(SystemInformation.FrameBorderSize.Width, SystemInformation.FrameBorderSize.Height + (System.Windows.Forms.SystemInformation.ToolWindowCaptionHeight - h) / 2, 16, h);
					else
						myIconRect = new Rectangle(System.Windows.Forms.SystemInformation.SmallIconSize.Width + 4 + SystemInformation.FrameBorderSize.Width + 2, SystemInformation.FrameBorderSize.Height + (System.Windows.Forms.SystemInformation.CaptionHeight - h) / 2, 16, h);
					myGlyphRect = Rectangle.Empty;

					
				} else {
					// The glyph occupies a 16-pixel-wide strip in the top frame border at y 0.
					myGlyphRect = new Rectangle(SystemInformation.FrameBorderSize.Width, 0, 16, SystemInformation.FrameBorderSize.Height);
					myIconRect = Rectangle.Empty;
				}
			
			} else {
				base.Text = mySLCaption;
			}

		}

		/// <summary>
		/// Only symbol-link forms re-layout here. A change between Normal and other states, of
		/// border style or of caption sets the show flags again and posts a recompute after the
		/// base resize. On maximizing, for example, both flags turn false and the posted
		/// AdjustCaption restores the plain text.
		/// </summary>
		protected override void OnResize(EventArgs e) {
			if (!SupportsSymbolLinking) {
				base.OnResize(e);
			} else {
			
				bool tryAdjust = (WindowState == FormWindowState.Normal);
				bool forceAdjust = false;
				
				if (FormBorderStyle != this.myLastKnownFormBorderStyle) {
					forceAdjust = true;
					this.myLastKnownFormBorderStyle = FormBorderStyle;
				}
				
				if (mySLCaption != myLastKnownSLCaption) {
					forceAdjust = true;
					myLastKnownSLCaption = mySLCaption;
				}
				
				if (myDoIconOverlay != tryAdjust || forceAdjust) {
					myDoIconOverlay = tryAdjust;
					myShowIconInternal = myDoIconOverlay && (mySLCaption != "");
					myShowGlyphInternal = myDoIconOverlay && (mySLCaption == "");
					// Ensures a state flip also leads to the posted re-layout below.
					forceAdjust = true;
				}
				base.OnResize(e);		

				if (forceAdjust && this.IsHandleCreated) {
					// Posted so it runs after the current resize has finished.
					MessageQueuePoster.Post(new VoidFunction(AdjustAndUpdateCaption));
				}
			}
		}
		
		/// <summary>
		/// Recomputes caption and rectangles, then repaints the frame with the new layout.
		/// </summary>
		private void AdjustAndUpdateCaption() {
			AdjustCaption();
			NCInvalidate();
		}
		
		/// <summary>
		/// Builds a new menu on every click. The level items come first, in the same order as
		/// SymbolLinksManager's Images, which the checkmark loop and OnLinkTypeSelected rely on.
		/// </summary>
		private void OnLinkButtonClicked() {
			if (this is ISymbolLinkClient) {
				// create a context menu strip
				
				ContextMenuStrip cmnu = new ContextMenuStrip();
				cmnu.Items.Add(new ToolStripMenuItem("No Symbol Link", SymbolLinksManager.Instance.Images[0], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripMenuItem("Link to All", SymbolLinksManager.Instance.Images[1], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripSeparator());
				cmnu.Items.Add(new ToolStripMenuItem("Green", SymbolLinksManager.Instance.Images[2], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripMenuItem("Red", SymbolLinksManager.Instance.Images[3], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripMenuItem("Blue", SymbolLinksManager.Instance.Images[4], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripMenuItem("Yellow", SymbolLinksManager.Instance.Images[5], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripMenuItem("Pink", SymbolLinksManager.Instance.Images[6], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripMenuItem("Purple", SymbolLinksManager.Instance.Images[7], new EventHandler(OnLinkTypeSelected)));
				cmnu.Items.Add(new ToolStripMenuItem("Orange", SymbolLinksManager.Instance.Images[8], new EventHandler(OnLinkTypeSelected)));
				
				// Forms that are ISymbolLinkReceiver get no trigger submenu.
				if (!(this is ISymbolLinkReceiver)) {
					cmnu.Items.Add(new ToolStripSeparator());
					string defaultTriggerName = "";
					switch (SymbolLinksManager.Instance.DefaultTrigger) {
						case ESymbolLinkTrigger.ESLTSingleClick:
							defaultTriggerName = "Single Click";
							break;
						case ESymbolLinkTrigger.ESLTDoubleClick:
							defaultTriggerName = "Double Click";
							break;
						case ESymbolLinkTrigger.ESLTAltClick:
							defaultTriggerName = "Alt + Click";
							break;
						case ESymbolLinkTrigger.ESLTOff:
							defaultTriggerName = "Off";
							break;
					}
					// The item Names "default", "single", "double" and "alt" are what
					// OnTriggerTypeSelected matches.
					ToolStripMenuItem mnuDefault = new ToolStripMenuItem("Workspace Default (" + defaultTriggerName + ")", null, new EventHandler(OnTriggerTypeSelected), "default");
					if (this.SymbolLinkTrigger == ESymbolLinkTrigger.ESLTDefault)
						mnuDefault.Checked = true;
					ToolStripMenuItem mnuSingle = new ToolStripMenuItem("Single Click", null, new EventHandler(OnTriggerTypeSelected), "single");
					if (this.SymbolLinkTrigger == ESymbolLinkTrigger.ESLTSingleClick)
						mnuSingle.Checked = true;
					ToolStripMenuItem mnuDouble = new ToolStripMenuItem("Double Click", null, new EventHandler(OnTriggerTypeSelected), "double");
					if (this.SymbolLinkTrigger == ESymbolLinkTrigger.ESLTDoubleClick)
						mnuDouble.Checked = true;
					ToolStripMenuItem mnuAlt = new ToolStripMenuItem("Alt + Click", null, new EventHandler(OnTriggerTypeSelected), "alt");
					if (this.SymbolLinkTrigger == ESymbolLinkTrigger.ESLTAltClick)
						mnuAlt.Checked = true;
					ToolStripMenuItem mnuTrigger = new ToolStripMenuItem("Send Symbol to Linked Windows On", null, new ToolStripItem[] { mnuDefault, new ToolStripSeparator(), mnuSingle, mnuDouble, mnuAlt } );
					cmnu.Items.Add(mnuTrigger);
				}
				
				// sets checkmark arguments appropriately for default status
				
				int i = 0;
				// i counts only menu items and skips separators, so the k-th menu item is checked
				// when SymbolLinkLevel equals k. The trigger submenu item, when present, takes the
				// next index.
				foreach (ToolStripItem item in cmnu.Items) {
					if (item is ToolStripMenuItem) {
						item.ImageScaling = ToolStripItemImageScaling.None;
						if (this.SymbolLinkLevel == (ESymbolLinkLevel)i) {
							(item as ToolStripMenuItem).Checked = true;
						}
						i++;
					}
				}
				
				
				// Repaints the frame when the menu closes.
				cmnu.Closing += new ToolStripDropDownClosingEventHandler(SLcmnu_Closing);
				
				// show the menu on the appropriate button
				
				if (this.myShowIconInternal) {
					// Turns the window-relative rectangle back into client coordinates by
					// subtracting border and caption height, so the menu opens under the
					// indicator; the glyph case subtracts only the border.
					cmnu.Show(this, new Point(myIconRect.Left - SystemInformation.FrameBorderSize.Width, myIconRect.Bottom - SystemInformation.FrameBorderSize.Height - (this.FormBorderStyle == FormBorderStyle.SizableToolWindow ? SystemInformation.ToolWindowCaptionHeight : SystemInformation.CaptionHeight)));
				} else {
					cmnu.Show(this, new Point(myGlyphRect.Left - SystemInformation.FrameBorderSize.Width, myGlyphRect.Bottom - SystemInformation.FrameBorderSize.Height));
				}

			}
		}
		
		private void SLcmnu_Closing(object sender, ToolStripDropDownClosingEventArgs e) {
			NCInvalidate();
		}
		
		/// <summary>
		/// The level is found by matching the clicked item's Image reference against Images; if
		/// nothing matches, None is used. A change goes through the undo buffer so it can be
		/// undone.
		/// </summary>
		private void OnLinkTypeSelected(object sender, EventArgs e)
		{
			if (!(this is ISymbolLinkClient))
				return;
			
			ESymbolLinkLevel newLevel = ESymbolLinkLevel.ESLLNone; // default to None
			ToolStripMenuItem item = sender as ToolStripMenuItem;

			for (int i = 0; i < SymbolLinksManager.Instance.Images.Length; i++) {
				if (SymbolLinksManager.Instance.Images[i] == item.Image) {
					newLevel = (ESymbolLinkLevel)i;
					break;
				}
			}

			if (SymbolLinkLevel != newLevel) {
            	UndoBuffer.Get.Execute(new ChangeSymbolLinkLevelAction(this, SymbolLinkLevel, newLevel));
            	NCInvalidate();
			}
		}
				
		/// <summary>
		/// Maps item Names to triggers; any name other than the first three gives AltClick.
		/// </summary>
		private void OnTriggerTypeSelected(object sender, EventArgs e)
		{
			if (!(this is ISymbolLinkClient))
				return;
			
			ESymbolLinkTrigger newTrigger;
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			
			if (item.Name == "default")
				newTrigger = ESymbolLinkTrigger.ESLTDefault;
			else if (item.Name == "single")
				newTrigger = ESymbolLinkTrigger.ESLTSingleClick;
			else if (item.Name == "double")
				newTrigger = ESymbolLinkTrigger.ESLTDoubleClick;
			else
				newTrigger = ESymbolLinkTrigger.ESLTAltClick;

			if (SymbolLinkTrigger != newTrigger)
            	UndoBuffer.Get.Execute(new ChangeSymbolLinkTriggerAction(this, SymbolLinkTrigger, newTrigger));
		}
		
		/// <summary>
		/// Returns the workspace default when this form is set to ESLTDefault.
		/// </summary>
		protected ESymbolLinkTrigger GetSymbolLinkTrigger() {
			if (this.SymbolLinkTrigger == ESymbolLinkTrigger.ESLTDefault)
				return SymbolLinksManager.Instance.DefaultTrigger;
			else
				return this.SymbolLinkTrigger;
		}
		

		/// <summary>
		/// Picks from Images in icon mode and Glyphs in glyph mode by level, and centres it
		/// vertically; a 16-high rectangle with a 12-high image puts it 2 pixels down.
		/// </summary>
		private void PaintNC(IntPtr hdc) {
			if (!(this is ISymbolLinkClient))
				return;
			
			Image image = myShowIconInternal ? SymbolLinksManager.Instance.Images[(int)SymbolLinkLevel] : SymbolLinksManager.Instance.Glyphs[(int)SymbolLinkLevel];
			
			Graphics g = Graphics.FromHdc(hdc);
			if (myShowIconInternal) {
				g.DrawImage(image, new Point(myIconRect.X, myIconRect.Y + (myIconRect.Height - image.Height) / 2));
			} else {
				g.DrawImage(image, new Point(myGlyphRect.X, myGlyphRect.Y + (myGlyphRect.Height - image.Height) / 2));
			}
			g.Dispose();

		}
		
		/// <summary>
		/// The setter stores the requested caption and recomputes the title bar. The getter returns
		/// base.Text, which may include padding, so setting "Chart" can read back with leading
		/// spaces.
		/// </summary>
		public override string Text {
			get {
				return base.Text;
			}
			set {
					mySLCaption = value;
					
					AdjustAndUpdateCaption();
			}
		}

//		********* End of code corresponding to symbol link drawing in the non-client area of the form  *********

		private void NCInvalidate() {
			// Without a handle there is no frame to repaint.
			if (!this.IsHandleCreated)
				return;

			// Sent rather than posted, so WndProc repaints frame and indicator before this
			// returns.
			SendMessage(this.Handle, WM_NCPAINT, 1, IntPtr.Zero);
		}

		/// <summary>
		/// Every set repaints the frame; the undo actions change the level through this.
		/// </summary>
		protected ESymbolLinkLevel SymbolLinkLevel {
			get { return mySymbolLinkLevel; }
			set {
					mySymbolLinkLevel = value;
					NCInvalidate();
			}
		}
		
		/// <summary>
		/// Setting the trigger does not repaint, since the trigger is not drawn.
		/// </summary>
		protected ESymbolLinkTrigger SymbolLinkTrigger {
			get { return mySymbolLinkTrigger; }
			set { mySymbolLinkTrigger = value; }
		}
		
		/// <summary>
		/// Only turning it on lays out the title bar; turning it off takes effect in WndProc, which
		/// checks the flag on each message.
		/// </summary>
		protected bool ShowCaptionIcon {
			get { return myShowCaptionIcon; }
			set {
				if (value != myShowCaptionIcon) {
					myShowCaptionIcon = value;
					if (myShowCaptionIcon) {
						PerformTitlebarLayout();
					}
				}
			}

		}
		
		/// <summary>
		/// Sets the show flags from Caption, not mySLCaption as OnResize does, and re-lays out only
		/// when a handle exists.
		/// </summary>
		protected void PerformTitlebarLayout() {
			
			bool tryAdjust = (WindowState == FormWindowState.Normal);
			
			this.myShowGlyphInternal = tryAdjust && Caption == "";
			this.myShowIconInternal = tryAdjust && Caption != "";

			if (this.IsHandleCreated) {
				AdjustAndUpdateCaption();
			}
		}
		
		/// <summary>
		/// Undoable level change; the form is serialized by reference, and both directions go
		/// through SymbolLinkLevel, which repaints.
		/// </summary>
		[Serializable]
		private class ChangeSymbolLinkLevelAction : UserAction, UndoAction {
			[SerializeReferenceOnly]
			private AvalancheFormBase myForm;
			private ESymbolLinkLevel myOldLevel;
			private ESymbolLinkLevel myNewLevel;
			
			public ChangeSymbolLinkLevelAction(AvalancheFormBase form, ESymbolLinkLevel oldLevel, ESymbolLinkLevel newLevel) {
				myForm = form;
				myNewLevel = newLevel;
				myOldLevel = oldLevel;
			}
			
			public string GetActionName() {
				return "Change Symbol Link Level";
			}
			
			public UndoAction PerformUserAction() {
				myForm.SymbolLinkLevel = myNewLevel;
				return this;
			}
			
			public UserAction PerformUndoAction() {
				myForm.SymbolLinkLevel = myOldLevel;
				return this;
			}
		}
		
		/// <summary>
		/// Undoable trigger change, holding old and new values so undo restores the previous
		/// trigger.
		/// </summary>
		[Serializable]
		private class ChangeSymbolLinkTriggerAction : UserAction, UndoAction {
			[SerializeReferenceOnly]
			private AvalancheFormBase myForm;
			private ESymbolLinkTrigger myOldTrigger;
			private ESymbolLinkTrigger myNewTrigger;
			
			public ChangeSymbolLinkTriggerAction(AvalancheFormBase form, ESymbolLinkTrigger oldTrigger, ESymbolLinkTrigger newTrigger) {
				myForm = form;
				myNewTrigger = newTrigger;
				myOldTrigger = oldTrigger;
			}
			
			public string GetActionName() {
				return "Change Symbol Link Activation";
			}
			
			public UndoAction PerformUserAction() {
				myForm.SymbolLinkTrigger = myNewTrigger;
				return this;
			}
			
			public UserAction PerformUndoAction() {
				myForm.SymbolLinkTrigger = myOldTrigger;
				return this;
			}
		}
		
	}
}
