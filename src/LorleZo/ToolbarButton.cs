/*
 * Implements the toolbar button controls. A shared base class holds an optional wrapped image,
 * text, tooltip, checked state and drop-down state. From the display style it decides whether to
 * show the image, the text or both, and hands measuring, layout and painting to
 * ToolbarControlPaint along with a draw state worked out from enablement, focus, mouse and check
 * state. Changes that affect size raise OptimalSizeChanged so the owner can resize the item, while
 * purely visual changes only invalidate. The subclasses change how clicks, keys and drop-downs
 * behave: push, check, drop-down, grouped, combo-style and label items.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Windows.Forms;
using DalleZo.Windows.Forms.Utility;

namespace LorleZo
{
	/// <summary>
	/// Base for every toolbar button here. Measuring and layout always use a Graphics from
	/// Toolbar.GraphicsHost, never the paint Graphics, so the sizes, hit-tests and drawing stay in
	/// step.
	/// </summary>
	public abstract class ToolbarButtonBase : Control, IToolbarItem, IDisposable, IDisplayStyle, IToolTip, IDragNotifyReceiver
	{
		/// <summary>
		/// Passed unchanged to ToolbarControlPaint.DrawButton; subclasses may set it.
		/// </summary>
		protected bool KeepImagePosition = false;
		/// <summary>
		/// Returned as-is by ToolbarItemSpacing; it is protected so subclasses can replace it.
		/// </summary>
		protected SToolbarItemSpacing myToolbarItemSpacing = new SToolbarItemSpacing(1, 1, 1, 0);
		/// <summary>
		/// Each instance takes its own Clone() of DrawStateColorSet.Default instead of a reference
		/// to it; ToolbarLabel writes its colors into this set.
		/// </summary>
		internal DrawStateColorSet ColorSet;

		/// <summary>
		/// Used by ToolbarButtonGroup, which has no image, text or click handler of its own until
		/// updateDefaultButton copies them from a member button.
		/// </summary>
		protected ToolbarButtonBase() : base()
		{
			myImage = null;
			Text = null;
			myDefaultDisplayStyle = ToolbarItemDisplayStyle.Default;
			myChecked = false;
			ColorSet = DrawStateColorSet.Default.Clone();
		}

		/// <summary>
		/// A non-null image is wrapped with false as the ownership flag. A null clickHandler adds
		/// nothing to Click. Sizing is left to the subclass constructors, which call
		/// SetOptimalSize.
		/// </summary>
		public ToolbarButtonBase(Image image, string text, string toolTip, EventHandler clickHandler, ToolbarItemDisplayStyle defaultDisplayStyle) : base()
		{
			myImage = (image != null) ? new WrappedImage(image, false) : null;
			Text = text;
			myToolTip = toolTip;
			Click += clickHandler;
			myDefaultDisplayStyle = defaultDisplayStyle;
			myChecked = false;
			ColorSet = DrawStateColorSet.Default.Clone();
		}

#region IDisposable

		/// <summary>
		/// Releases the image wrapper and detaches from the controller before the base disposal, so
		/// the controller drops its event subscriptions to this button.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (myImage != null)
				{
					myImage.Dispose();
					myImage = null;
				}

				if (Controller != null)
				{
					Controller.RemoveItem(this);
				}
			}
			
			base.Dispose (disposing);
		}

#endregion

		/// <summary>
		/// Sets the size of this control to the value of OptimalSize
		/// </summary>
		public void SetOptimalSize()
		{
			// OptimalSize is virtual and creates a Graphics on every read, so it is read once
			// here.
			Size dimensions = OptimalSize;
			Size = dimensions;
		}

		/// <summary>
		/// Sets the width of this control to the value of OptimalSize
		/// </summary>
		public void SetOptimalWidth()
		{
			Size dimensions = OptimalSize;
			Width = dimensions.Width;
		}

		/// <summary>
		/// The previous wrapper is disposed before the new one is made, and a null image simply
		/// clears the image. takeOwnership is passed straight to WrappedImage. OnImageChanged then
		/// raises ImageChanged and OptimalSizeChanged and repaints.
		/// </summary>
		public void SetImage(Image image, bool takeOwnership)
		{
			if (myImage != null)
			{
				myImage.Dispose();
				myImage = null;
			}

			myImage = (image != null) ? new WrappedImage(image, takeOwnership) : null;
			OnImageChanged();
		}

		/// <summary>
		/// Same effect as SetImage(null, ...): the wrapper is disposed and the change is announced.
		/// </summary>
		public void ClearImage()
		{
			if (myImage != null)
			{
				myImage.Dispose();
				myImage = null;
			}

			myImage = null;
			OnImageChanged();
		}

		/// <summary>
		/// Returns the image held by the wrapper; ToolbarButtonGroup uses it to show its default
		/// button's image.
		/// </summary>
		internal Image GetImage()
		{
			return (myImage == null) ? null : myImage.GetImageRef();
		}

		public event EventHandler ImageChanged;

		/// <summary>
		/// Raised with null EventArgs, like the other events in this class. An image change can
		/// alter the measured size, so OptimalSizeChanged follows.
		/// </summary>
		protected virtual void OnImageChanged()
		{
			if (ImageChanged != null)
			{
				ImageChanged(this, null);
			}

			OnOptimalSizeChanged();
			Invalidate();
		}

		/// <summary>
		/// Text takes part in measuring, so a change is reported as a size change as well as
		/// repainted.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);
			OnOptimalSizeChanged();
			Invalidate();
		}

		/// <summary>
		/// Only repaints: the centering flag goes to layout and drawing but not to MeasureButton,
		/// so it cannot change the optimal size.
		/// </summary>
		public bool IsIconCentered
		{
			get { return myIsIconCentered; }
			set
			{
				myIsIconCentered = value;
				Invalidate();
			}
		}
		private bool myIsIconCentered = false;

		/// <summary>
		/// Setting the current value does nothing. Otherwise DisplayStyleChanged is raised and the
		/// control repaints.
		/// </summary>
		public ToolbarItemDisplayStyle DisplayStyle
		{
			get { return myDisplayStyle; }
			set
			{
				if (value != myDisplayStyle)
				{
					myDisplayStyle = value;
					OnDisplayStyleChanged();
				}
			}
		}
		public event EventHandler DisplayStyleChanged;
		protected virtual void OnDisplayStyleChanged()
		{
			if (DisplayStyleChanged != null)
			{
				DisplayStyleChanged(this, null);
			}
			Invalidate();
		}

		/// <summary>
		/// Default falls back to the style chosen at construction. For example, DisplayStyle
		/// Default with a constructor style of TextOnly gives TextOnly, while DisplayStyle
		/// ImageOnly wins over any constructor style.
		/// </summary>
		protected ToolbarItemDisplayStyle CombinedDisplayStyle
		{
			get
			{
				return (myDisplayStyle == ToolbarItemDisplayStyle.Default) ? myDefaultDisplayStyle : myDisplayStyle;
			}
		}
		/// <summary>
		/// Assigns directly, raising no event and causing no repaint.
		/// </summary>
		protected internal ToolbarItemDisplayStyle DefaultDisplayStyle
		{
			get { return myDefaultDisplayStyle; }
			set { myDefaultDisplayStyle = value; }
		}

		/// <summary>
		/// The drop-down arrow changes both drawing and measured width, so both events are raised,
		/// but only on an actual change.
		/// </summary>
		public bool IsDropDown
		{
			get { return myIsDropDown; }
			set
			{
				if (value != myIsDropDown)
				{
					myIsDropDown = value;
					OnDisplayStyleChanged();
					OnOptimalSizeChanged();
				}
			}
		}
		public event EventHandler DropDown;
		/// <summary>
		/// ToolbarButtonGroup and ToolbarComboButton override this to open their own lists.
		/// </summary>
		protected virtual void OnDropDown()
		{
			if (DropDown != null)
			{
				DropDown(this, null);
			}
		}

		/// <summary>
		/// Setting the current value is ignored, so CheckedChanged fires only on real toggles.
		/// ToolbarCheckButton's handler and ToolbarButtonController both listen to it.
		/// </summary>
		public bool Checked
		{
			get { return myChecked; }
			set
			{
				if (myChecked != value)
				{
					myChecked = value;
					OnCheckedChanged();
				}
			}
		}
		public event EventHandler CheckedChanged;
		protected virtual void OnCheckedChanged()
		{
			if (CheckedChanged != null)
			{
				CheckedChanged(this, null);
			}
			Invalidate();
		}

		/// <summary>
		/// adds inheritance to the 'Tooltip' property
		/// </summary>
		public virtual string ToolTip
		{
			get { return myToolTip; }
			set
			{
				if (value != myToolTip)
				{
					myToolTip = value;
					OnToolTipChanged();
				}
			}
		}
		private string myToolTip;
		public event EventHandler ToolTipChanged;
		/// <summary>
		/// Only raises the event; nothing is repainted.
		/// </summary>
		protected virtual void OnToolTipChanged()
		{
			if (ToolTipChanged != null)
			{
				ToolTipChanged(this, null);
			}
		}

		// IToolbarItem ////////////////////////////////////////////////////////

		public Control Control
		{
			get { return this; }
		}
		/// <summary>
		/// Measures again on every read and creates a new Graphics each time.
		/// </summary>
		public virtual Size OptimalSize
		{
			get { return Measure(); }
		}
		public event EventHandler OptimalSizeChanged;
		protected virtual void OnOptimalSizeChanged()
		{
			if (OptimalSizeChanged != null)
			{
				OptimalSizeChanged(this, null);
			}
		}
		/// <summary>
		/// Plain storage. Dispose uses it to call RemoveItem.
		/// </summary>
		public IToolbarItemController Controller
		{
			get { return myController; }
			set { myController = value; }
		}
		public SToolbarItemSpacing ToolbarItemSpacing
		{
			get { return myToolbarItemSpacing; }
		}
		/// <summary>
		/// Forwards to Control.Name, so the interface and the control share one name.
		/// </summary>
		string IToolbarItem.Name
		{
			get { return Name; }
			set { Name = value; }
		}

#region Event overrides

		/// <summary>
		/// Click is raised only if the last mouse press was the left button, tracked by OnMouseDown
		/// and OnMouseUp. The control is repainted either way.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			if (WasLeftMouseDown)
			{
				base.OnClick (e);
			}

			Invalidate();
		}
		/// <summary>
		/// Raises Click without the left-button check. ToolbarButtonGroup uses it to trigger member
		/// buttons from its own click or menu.
		/// </summary>
		protected internal virtual void FireClick()
		{
			base.OnClick(null);
		}

		/// <summary>
		/// overriden to activate hotkeys not associated with the mnemonic key
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Return raises Click directly, bypassing the mouse check in OnClick.
			if (e.KeyData == Keys.Return)
			{
				base.OnClick(null);
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown (e);
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			OnOptimalSizeChanged();
			Invalidate();
		}

		/// <summary>
		/// called in the ctor to init user ctrl stuff
		/// </summary>
		private void InitControl()
		{
			// Owner-drawn, double-buffered painting done entirely in the paint message.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// tells if this is a full redraw - region to be redrawn is larger or equal to the current control rectangle
		/// </summary>
		private bool IsFullRedraw(PaintEventArgs pe)
		{
			// True when the clip rectangle covers the whole client area.
			return pe.ClipRectangle.Contains(this.ClientRectangle);
		}

		/// <summary>
		/// overriden to paint the control
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			// The base runs first so Paint handlers are raised, then the button is drawn over the
			// full client rectangle.
			base.OnPaint (pe);
			DrawAll(pe.Graphics);
		}

		/// <summary>
		/// No image means false. An image with null text is always shown whatever the style.
		/// Otherwise only TextOnly hides it. An empty string counts as text, which
		/// ToolbarComboButton relies on.
		/// </summary>
		protected virtual bool ShouldDisplayImage
		{
			get
			{
				if (myImage == null)
				{
					return false;
				}
				if (Text == null)
				{
					return true;
				}
				if (CombinedDisplayStyle == ToolbarItemDisplayStyle.TextOnly)
				{
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Mirrors ShouldDisplayImage: with both image and text present, only ImageOnly hides the
		/// text, so at least one of the two is always displayed.
		/// </summary>
		protected virtual bool ShouldDisplayText
		{
			get
			{
				if (Text == null)
				{
					return false;
				}
				if (myImage == null)
				{
					return true;
				}
				if (CombinedDisplayStyle == ToolbarItemDisplayStyle.ImageOnly)
				{
					return false;
				}
				return true;
			}
		}

		protected bool IsMouseOverControl
		{
			// Uses the live cursor position rather than event coordinates, so it can be asked
			// outside mouse events.
			get { return IsScreenPointInControl(Control.MousePosition); }
		}
		protected bool IsMouseOverDropDownArrow
		{
			get { return IsScreenPointInDropDownArrow(Control.MousePosition); }
		}

		protected bool IsScreenPointInControl(Point screenPt)
		{
			Point clientPt = PointToClient(screenPt);
			return ClientRectangle.Contains(clientPt);
		}
		/// <summary>
		/// Always false for non-drop-down buttons. Otherwise the arrow rectangle is laid out again,
		/// with a fresh Graphics, on each call.
		/// </summary>
		protected bool IsScreenPointInDropDownArrow(Point screenPt)
		{
			bool isOverDropDownArrow = false;
			if (IsDropDown)
			{
				Rectangle imageRect;
				Rectangle textRect;
				Rectangle arrowRect;
				GetRectangles(ClientRectangle, out imageRect, out textRect, out arrowRect);
				Point clientPt = PointToClient(screenPt);
				isOverDropDownArrow = arrowRect.Contains(clientPt);
			}
			return isOverDropDownArrow;
		}
		protected bool IsClientPointInDropDownArrow(Point clientPt)
		{
			bool isOverDropDownArrow = false;
			if (IsDropDown)
			{
				Rectangle imageRect;
				Rectangle textRect;
				Rectangle arrowRect;
				GetRectangles(ClientRectangle, out imageRect, out textRect, out arrowRect);
				isOverDropDownArrow = arrowRect.Contains(clientPt);
			}
			return isOverDropDownArrow;
		}

		/// <summary>
		/// myDidMouseEnter gates the hot and pressed states in GetDrawState.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			myDidMouseEnter = true;

			base.OnMouseEnter (e);
			Invalidate();
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			myDidMouseEnter = false;

			base.OnMouseLeave (e);
			Invalidate();
		}

		protected bool WasLeftMouseDown
		{
			get { return myWasLeftMouseDown; }
		}
		/// <summary>
		/// A left press on the arrow raises DropDown and skips the base, so no MouseDown event
		/// fires. Any other press goes to the base. The left-button flag is recorded for every
		/// press: true only for the left button.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{

			bool isLeftButton = e.Button == MouseButtons.Left;
			Point pt = new Point(e.X, e.Y);

			bool isOverDropDownArrow = IsMouseOverDropDownArrow;

			if (isLeftButton && isOverDropDownArrow != false)
			{
				OnDropDown();
			}
			else
			{
				base.OnMouseDown (e);
			}
			Invalidate();
			
			myWasLeftMouseDown = isLeftButton;
		}
		/// <summary>
		/// Cleared on any release, so WasLeftMouseDown is true only between a left press and the
		/// next release.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			myWasLeftMouseDown = false;
			base.OnMouseUp (e);
			Invalidate();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			Invalidate();
		}

		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover (e);
		}

		/// <summary>
		/// Focus is drawn as Hot, so Update repaints immediately rather than waiting for the queued
		/// paint.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			Invalidate();
			Update();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
			Invalidate();
			Update();
		}

#endregion

#region drag/drop

		/// <summary>
		/// Only stores the flag and repaints when it changes.
		/// </summary>
		public bool IsDragging
		{
			get { return myIsDragging; }
			set
			{
				if (value != myIsDragging)
				{
					myIsDragging = value;
					Invalidate();
				}
			}
		}

#endregion

		/// <summary>
		/// determines the current draw state of this control
		/// </summary>
		protected virtual EDrawState GetDrawState()
		{
			// Checks run in priority order: disabled, then focused (drawn Hot), then mouse over
			// the control while no toolbar drag is active and after a MouseEnter. In that case the
			// state is Pressed if the left button is down now and the press began on this control,
			// otherwise Hot. After that comes checked, then normal. A checked button under the
			// mouse therefore draws Hot, not Checked.
			if (Enabled == false)
			{
				return EDrawState.Disabled;
			}

			if (Focused)
			{
				return EDrawState.Hot;
			}

			if (IsMouseOverControl && Toolbar.IsDraggingActive == false && myDidMouseEnter)
			{
				bool isLeftMouseDown = ((Control.MouseButtons & MouseButtons.Left) != 0);
				if (isLeftMouseDown && myWasLeftMouseDown)
				{
					return EDrawState.Pressed;
				}

				return EDrawState.Hot;
			}

			if (this.Checked)
			{
				return EDrawState.Checked;
			}

			return EDrawState.Normal;
		}

		/// <summary>
		/// determines the size required to draw this control
		/// </summary>
		public Size Measure()
		{
			// The Graphics is disposed by the using block after measuring.
			using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
			{
				return Measure(g);
			}
		}
		/// <summary>
		/// determines the size required to draw this control
		/// note: the pass-in graphics should be Toolbar.Host.CreateGraphics() (or equivalent) - not
		/// the graphics from the paint event args in order to create consistent results since it
		/// may rely on measuring text using 'private ToolbarControlPaint.MeasureText'
		/// </summary>
		public Size Measure(Graphics g)
		{
			// The same image, text and drop-down selection is used for measuring, layout and
			// drawing, so all three agree.
			WrappedImage	drawImage = ShouldDisplayImage ? myImage : null;
			string			drawText = ShouldDisplayText ? Text : null;
			Font			drawFont = Font;
			bool			drawIsDropDown = IsDropDown;

			return ToolbarControlPaint.MeasureButton(g, drawImage, drawText, drawFont, drawIsDropDown);
		}

		/// <summary>
		/// gets the sub-rectangles that compose this control
		/// </summary>
		/// <param name="inRect">rectangle to "create" sub-rectangles from</param>
		/// <param name="imageRect">rectangle for the image</param>
		/// <param name="textRect">rectangle for the text</param>
		/// <param name="arrowRect">rectangle for the drop-down arrow (invalid is not a drop-down button)</param>
		protected void GetRectangles(Rectangle inRect, out Rectangle imageRect, out Rectangle textRect, out Rectangle arrowRect)
		{
			// Creates and disposes a Graphics on each call, which the hit-tests above trigger on
			// every mouse press.
			using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
			{
				GetRectangles(g, inRect, out imageRect, out textRect, out arrowRect);
			}
		}
		/// <summary>
		/// gets the sub-rectangles that compose this control
		/// note: the pass-in graphics should be Toolbar.Host.CreateGraphics() (or equivalent) - not
		/// the graphics from the paint event args in order to create consistent results since it
		/// may rely on measuring text using 'private ToolbarControlPaint.MeasureText'
		/// </summary>
		/// <param name="g">graphics context</param>
		/// <param name="inRect">rectangle to "create" sub-rectangles from</param>
		/// <param name="imageRect">rectangle for the image</param>
		/// <param name="textRect">rectangle for the text</param>
		/// <param name="arrowRect">rectangle for the drop-down arrow (invalid is not a drop-down button)</param>
		protected void GetRectangles(Graphics g, Rectangle inRect, out Rectangle imageRect, out Rectangle textRect, out Rectangle arrowRect)
		{
			WrappedImage	drawImage = ShouldDisplayImage ? myImage : null;
			string			drawText = ShouldDisplayText ? Text : null;
			Font			drawFont = Font;
			bool			drawIsDropDown = IsDropDown;

			// IsIconCentered affects layout here but not MeasureButton.
			ToolbarControlPaint.GetButtonRectangles(g, drawImage, drawText, drawFont, drawIsDropDown, IsIconCentered, inRect, out imageRect, out textRect, out arrowRect);
		}

		/// <summary>
		/// draws everything related to this control
		/// </summary>
		/// <param name="g">graphics context</param>
		/// <param name="inRect">rectangle inside which to draw this control</param>
		protected void DrawAll(Graphics g, Rectangle inRect)
		{
			WrappedImage	drawImage = ShouldDisplayImage ? myImage : null;
			string			drawText = ShouldDisplayText ? Text : null;
			Font			drawFont = Font;
			bool			drawIsDropDown = IsDropDown;
			EDrawState		drawState = GetDrawState();

			// The draw state is worked out on each paint, and the per-instance ColorSet supplies
			// the colors.
			ToolbarControlPaint.DrawButton(g, drawImage, drawText, drawFont, drawIsDropDown, IsIconCentered, inRect, drawState, KeepImagePosition, ColorSet);
		}

		/// <summary>
		/// draws everything related to this control (using the entire control rectangle - same as 'DrawAll(Graphics)')
		/// </summary>
		protected void DrawAll(Graphics g)
		{
			DrawAll(g, ClientRectangle);
		}

		private WrappedImage			myImage;
		private bool					myIsDragging = false;
		private bool					myChecked;
		private bool					myIsDropDown = false;
		private bool					myDidMouseEnter;
		private bool					myWasLeftMouseDown;
		private ToolbarItemDisplayStyle myDisplayStyle = ToolbarItemDisplayStyle.Default;
		private ToolbarItemDisplayStyle myDefaultDisplayStyle;
		private IToolbarItemController	myController = null;
	}

	/// <summary>
	/// Sizes itself once the base constructor has set the image and text.
	/// </summary>
	public class ToolbarPushButton : ToolbarButtonBase
	{
		public ToolbarPushButton(Image image, string text, string toolTip, EventHandler clickHandler, ToolbarItemDisplayStyle defaultDisplayStyle) : base(image, text, toolTip, clickHandler, defaultDisplayStyle)
		{
			SetOptimalSize();
		}
	}

	public class ToolbarCheckButton : ToolbarButtonBase
	{
		/// <summary>
		/// The handler is attached to CheckedChanged, not Click. It therefore runs on every toggle,
		/// including programmatic Checked assignments such as ToolbarButtonController.SetChecked.
		/// </summary>
		public ToolbarCheckButton(Image image, string text, string toolTip, EventHandler clickHandler, ToolbarItemDisplayStyle defaultDisplayStyle) : base(image, text, toolTip, null, defaultDisplayStyle)
		{
			CheckedChanged += clickHandler;
			SetOptimalSize();
		}

		/// <summary>
		/// Does not call the base, so Click is never raised from the mouse; a left click only
		/// toggles Checked.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			if (WasLeftMouseDown)
			{
				Checked = !Checked;
			}
		}
		/// <summary>
		/// overriden to activate hotkeys not associated with the mnemonic key
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Return or Space toggles the check. The base is not called, so no key reaches KeyDown
			// handlers or the base Return handling.
			if (e.KeyData == Keys.Return || e.KeyData == Keys.Space)
			{
				Checked = !Checked;
			}
		}
	}

	public class ToolbarDropDownButton : ToolbarButtonBase
	{
		public ToolbarDropDownButton(Image image, string text, string toolTip, EventHandler clickHandler, EventHandler dropDownHandler, ToolbarItemDisplayStyle defaultDisplayStyle) : base(image, text, toolTip, clickHandler, defaultDisplayStyle)
		{
			// Set before SetOptimalSize so the measured width includes the arrow.
			IsDropDown = true;
			DropDown += dropDownHandler;
			SetOptimalSize();
		}

		protected override void OnClick(EventArgs e)
		{
			// Presses on the arrow already raised DropDown in OnMouseDown. Here only clicks on the
			// body, judged by the cursor position at click time, go on to Click.
			if (WasLeftMouseDown && !IsMouseOverDropDownArrow)
			{
				base.OnClick (e);
			}
		}

		/// <summary>
		/// added to make sure hotkeys can be processed (ie in OnProcessCmdKey of the parent control...)
		/// </summary>
		/// <returns>'true' for all keys we are interested in</returns>
		protected override bool IsInputKey(Keys keyData)
		{
			// Claiming Down as an input key makes it reach OnKeyDown instead of being used for
			// focus navigation.
			if (keyData == Keys.Down)
			{
				return true;
			}

			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// overriden to activate hotkeys not associated with the mnemonic key
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyData == Keys.Down)
			{
				// Opens the drop-down from the keyboard, in the same way as a left press on the
				// arrow.
				base.OnDropDown();
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown (e);
			}
		}
	}

	/// <summary>
	/// Stands for several buttons at once. It shows the button with the lowest order and forwards
	/// body clicks to it; the others are reached through the drop-down.
	/// </summary>
	public class ToolbarButtonGroup : ToolbarButtonBase
	{
		public ToolbarButtonGroup(ToolbarButtonBase b, int order, bool dropDownMenu) : base()
		{
			myDropDownMenu = dropDownMenu;
			Add(b, order);
		}

		/// <summary>
		/// Orders are Hashtable keys, so a taken order is bumped upward until free. For example,
		/// with 0 and 1 taken, Add(x, 0) stores x at 2. The cached sorted array is cleared, and the
		/// arrow appears once two or more buttons are held.
		/// </summary>
		public void Add(ToolbarButtonBase button, int order)
		{
			while (myItems.Contains(order))
			{
				++order;
			}
			myItems.Add(order, button);

			updateDefaultButton(button, order);

			myOrderedButtons = null;

			IsDropDown = (myItems.Count > 1);
		}

		/// <summary>
		/// The group's own Click is not raised; the default button's Click is raised instead.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			if (WasLeftMouseDown && !IsMouseOverDropDownArrow)
			{
				DefaultButton.FireClick();
			}
		}
		/// <summary>
		/// Replaces the base behaviour, so the group's own DropDown handlers are not raised.
		/// </summary>
		protected override void OnDropDown()
		{
			if (myDropDownMenu)
			{
				showMenu();
			}
			else
			{
				showButtons();
			}
		}
		private void showButtons()
		{
			// Passes the ordered buttons and this control's bounds in screen coordinates.
			Rectangle ctrlRectInScreen = RectangleToScreen(ClientRectangle);

			ShowWindow sw = new ShowWindow(AllButtons, ctrlRectInScreen);
			sw.Show();
		}
		private void showMenu()
		{
			// One menu item per button in order, labelled with its text; MenuItem_Click maps items
			// back by matching that text.
			ArrayList al = new ArrayList();
			foreach (ToolbarButtonBase currButton in AllButtons)
			{
				MenuItem mi = new MenuItem(currButton.Text);
				mi.Click += new EventHandler(MenuItem_Click);
				al.Add(mi);
			}
			ContextMenu contextMenu = new ContextMenu((MenuItem[])(al.ToArray(typeof(MenuItem))));
			{
				// Client point at the bottom-left corner, so the menu opens just below the button.
				Point ctxMenuDropLoc = new Point(0, ClientSize.Height);
				OneTimeContextMenuManager.Show(contextMenu, this, ctxMenuDropLoc);
			}
		}

		private ToolbarButtonBase DefaultButton
		{
			get { return myDefaultButton; }
		}
		private ToolbarButtonBase[] AllButtons
		{
			get
			{
				// The sorted array is rebuilt lazily after Add resets it.
				reorderButtons();
				return myOrderedButtons;
			}
		}
		private void reorderButtons()
		{
			if (myOrderedButtons == null)
			{
				// Hashtable enumeration order is undefined, so the keys are sorted to give
				// ascending order.
				ArrayList keys = new ArrayList(myItems.Keys);
				keys.Sort();

				int[] orders = (int[])keys.ToArray(typeof(int));
				myOrderedButtons = new ToolbarButtonBase[orders.Length];
				for (int i=0; i<orders.Length; ++i)
				{
					myOrderedButtons[i] = myItems[orders[i]] as ToolbarButtonBase;
				}
			}
		}
		private void updateDefaultButton(ToolbarButtonBase button, int order)
		{
			// The first button, or any with an order no greater than the lowest so far, becomes
			// the default. Its image (not owned: false), text and tooltip are copied. For example,
			// adding orders 5, then 3, then 7 leaves the order-3 button as default. The copied
			// text raises OptimalSizeChanged.
			if (myDefaultButton == null || (order <= myMinOrder))
			{
				myDefaultButton = button;
				myMinOrder = order;

				SetImage(button.GetImage(), false);
				Text = button.Text;
				ToolTip = button.ToolTip;
			}
		}
		/// <summary>
		/// Every button whose Text equals the item's text is clicked, so buttons sharing a label
		/// all fire.
		/// </summary>
		private void MenuItem_Click(object sender, EventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			string text = (mi != null) ? mi.Text : null;

			foreach (ToolbarButtonBase button in AllButtons)
			{
				if (button.Text == text)
				{
					button.FireClick();
				}
			}
		}

		private ToolbarButtonBase	myDefaultButton;
		private Hashtable			myItems = new Hashtable();
		/// <summary>
		/// Starts at int.MaxValue so the first added order is always lower or equal.
		/// </summary>
		private int					myMinOrder = int.MaxValue;
		/// <summary>
		/// True selects a context menu, false a ShowWindow popup.
		/// </summary>
		private bool				myDropDownMenu = true;
		private ToolbarButtonBase[]	myOrderedButtons;
	}


	public class ToolbarComboButton : ToolbarButtonBase
	{
		/// <summary>
		/// A null selectedItem becomes "", so Text is never null and ShouldDisplayText stays true.
		/// The text-change handler is attached after sizing, so it reports only later changes,
		/// including menu picks.
		/// </summary>
		public ToolbarComboButton(Image image, string[] items, string selectedItem, string toolTip, EventHandler textChangedHandler, ToolbarItemDisplayStyle defaultDisplayStyle) : base(image, selectedItem != null ? selectedItem : "", toolTip, null, defaultDisplayStyle)
		{
			IsDropDown = true;
			myItems = items;
			SetOptimalSize();
			TextChanged += textChangedHandler;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Any left press opens the list, not just a press on the arrow. Since the base is
			// skipped, WasLeftMouseDown is not set by these presses.
			if (e.Button == MouseButtons.Left)
			{
				OnDropDown();
			}
			else
			{
				base.OnMouseDown (e);
			}
		}
		protected override void OnDropDown()
		{
			// Raises DropDown first, then shows a freshly built menu.
			base.OnDropDown ();
			ShowDropDownContextMenu();
		}

		/// <summary>
		/// added to make sure hotkeys can be processed (ie in OnProcessCmdKey of the parent control...)
		/// </summary>
		/// <returns>'true' for all keys we are interested in</returns>
		protected override bool IsInputKey(Keys keyData)
		{
			if (keyData == Keys.Down)
			{
				return true;
			}

			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// overriden to activate hotkeys not associated with the mnemonic key
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyData == Keys.Down)
			{
				OnDropDown();
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown (e);
			}
		}

		/// <summary>
		/// Replacing the list neither resizes nor raises OptimalSizeChanged. The list is read again
		/// each time the menu opens.
		/// </summary>
		public string[] Items
		{
			get { return myItems; }
			set { myItems = value; }
		}
		/// <summary>
		/// Measures with the current text, then widens by the gap between the widest item and the
		/// current text, so picking a longer item still fits. For example, text at 40 px and a
		/// widest item at 70 px add 30 px. With no items, the plain measured size is returned.
		/// </summary>
		public override Size OptimalSize
		{
			get
			{
				Size size;
				int labelTextWidth, maxWidth;
				using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
				{
					size = Measure(g);
					Size textSize = ToolbarControlPaint.MeasureText(g, Text, Font);
					labelTextWidth = textSize.Width;
					maxWidth = labelTextWidth;

					if (myItems != null)
					{
						foreach (string item in myItems)
						{
							int itemWidth = ToolbarControlPaint.MeasureText(g, item, Font).Width;
							if (itemWidth > maxWidth)
							{
								maxWidth = itemWidth;
							}
						}
					}

					if (maxWidth > labelTextWidth)
					{
						size.Width += (maxWidth - labelTextWidth);
					}
				}
				return size;
			}
		}
		protected void ShowDropDownContextMenu()
		{
			ContextMenu contextMenu = new ContextMenu(GetMenuItems());

			Point ptMouseScreen = new Point(Left, Bottom);

			// Opens at client point (0, Height), directly under the button.
			contextMenu.Show(this, new Point(0, Height));
		}

		protected MenuItem[] GetMenuItems()
		{
			ArrayList al = new ArrayList();
			MenuItem mi;
			foreach (string currItem in myItems)
			{
				mi = new MenuItem(currItem);
				mi.RadioCheck = true;
				// The radio mark goes on every item whose text equals the current Text.
				mi.Checked = (currItem == this.Text);
				mi.Click += new EventHandler(MenuItem_Click);
				al.Add(mi);
			}
			return (MenuItem[])(al.ToArray(typeof(MenuItem)));
		}
		private void MenuItem_Click(Object sender, EventArgs e) 
		{
			MenuItem mi = (MenuItem)sender;
			// Setting Text raises TextChanged for the handler passed to the constructor, plus
			// OptimalSizeChanged and a repaint.
			this.Text = mi.Text;
		}

		private string[]		myItems;
	}


	/// <summary>
	/// A non-interactive item: TabStop is off, it never shows hot or pressed states, and its width
	/// reserves room for a longest expected text.
	/// </summary>
	public class ToolbarLabel : ToolbarButtonBase
	{
		public ToolbarLabel(Image image, string text, string maxText, string toolTip, ToolbarItemDisplayStyle defaultDisplayStyle) : base(image, text, toolTip, null, defaultDisplayStyle)
		{
			myMaxText = maxText;
			this.TabStop = false;
		}

		/// <summary>
		/// Same widening as ToolbarComboButton, but against myMaxText. For example, text at 30 px
		/// with a max text at 80 px adds 50 px; a max text narrower than the current text adds
		/// nothing.
		/// </summary>
		public override Size OptimalSize
		{
			get
			{
				int labelTextWidth, maxWidth;
				Size size;
				using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
				{
					size = Measure(g);
					Size textSize = ToolbarControlPaint.MeasureText(g, Text, Font);
					labelTextWidth = textSize.Width;

					Size maxTextSize = ToolbarControlPaint.MeasureText(g, myMaxText, Font);
					maxWidth = maxTextSize.Width;
				}

				if (maxWidth > labelTextWidth)
				{
					size.Width += maxWidth - labelTextWidth;
				}

				return size;
			}
		}

		/// <summary>
		/// Only Disabled or Normal, so mouse, focus and Checked never change a label's look.
		/// </summary>
		protected override EDrawState GetDrawState()
		{
			if (!Enabled)
			{
				return EDrawState.Disabled;
			}
			return EDrawState.Normal;
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			// Writes into the normal background slot of this instance's color set, which
			// DrawButton paints with; Update then flushes the invalidated area at once.
			ColorSet.Background.Normal = BackColor;
			base.OnBackColorChanged(e);
			Update();
		}
		protected override void OnForeColorChanged(EventArgs e)
		{
			ColorSet.Text.Normal = ForeColor;
			base.OnForeColorChanged(e);
			Update();
		}
		protected override void OnFontChanged(EventArgs e)
		{
			// The base raises OptimalSizeChanged and invalidates; Update repaints right away.
			base.OnFontChanged (e);
			Update();
		}

		public int MinWidth
		{
			// Always 10.
			get { return 10; }
		}
		public event System.EventHandler MinWidthChanged;
		/// <summary>
		/// MinWidthChanged is raised only through this method.
		/// </summary>
		protected void OnMinWidthChanged()
		{
			if (MinWidthChanged != null)
			{
				MinWidthChanged(this, null);
			}
		}

		private string myMaxText;
	}
}
