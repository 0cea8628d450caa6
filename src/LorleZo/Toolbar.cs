using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorleZo
{
	/// <summary>
	/// A bar of toolbar items laid out along its length. Docked in a rebar it shows a gripper
	/// header to drag it by; floating it shows a tool-window caption with a close button instead.
	/// The items are fitted to the current length by a LengthAligner: variable-width items shrink
	/// towards their minimal width first, and the items that still do not fit are hidden behind a
	/// chevron button that shows them in a popup.
	/// Position, Length, BreadthPosition and Breadth are the bounds read along and across the
	/// layout direction (X and width when horizontal, Y and height when vertical), which is how a
	/// ToolbarLine places the toolbar.
	/// </summary>
	public class Toolbar : Control, IAlignableLength, IDisplayStyle
	{
		#region Constants

		private const int HEADER_LENGTH = 8;
		private const int CAPTION_HEIGHT = 16;
		private const int CAPTION_MIN_WIDTH = 60;
		private const int END_SPACING = 2;
		private const int DEFAULT_BREADTH = 24;
		private const int EMPTY_ITEMS_LENGTH = 24;
		/// <summary>
		/// The chevron's cell at the end of an overflowing toolbar; the button is made only when a
		/// toolbar first overflows.
		/// </summary>
		private const int CHEVRON_LENGTH = 14;

		private static readonly string[] ourDisplayStyleTexts =
			{ "Default Style", "Text Only", "Image Only", "Text and Image" };

		#endregion

		#region Static members

		private static Control ourGraphicsHost;
		private static Toolbar ourDraggedToolbar;

		/// <summary>
		/// The background of a floating toolbar's caption.
		/// </summary>
		public static Color ToolbarCaptionColor
		{
			get { return SystemColors.ActiveCaption; }
		}

		/// <summary>
		/// A hidden control whose Graphics all toolbar items measure with, so that sizes do not
		/// depend on the Graphics that happens to paint them.
		/// </summary>
		public static Control GraphicsHost
		{
			get
			{
				if (ourGraphicsHost == null)
				{
					ourGraphicsHost = new Control();
				}
				return ourGraphicsHost;
			}
		}

		/// <summary>
		/// True while any toolbar is being dragged; items then show no hot state.
		/// </summary>
		public static bool IsDraggingActive
		{
			get { return ourDraggedToolbar != null; }
		}

		/// <summary>
		/// Raised when Escape is pressed in an item of any toolbar, asking the application to give
		/// the keyboard focus back to its document window.
		/// </summary>
		public static event EventHandler WantToGiveUpFocus;

		#endregion

		#region Fields

		private ToolbarItemCollection myItems = new ToolbarItemCollection();
		private Hashtable myItemLengths = new Hashtable();
		private LengthAligner myAligner = new LengthAligner();
		private ArrayList myHiddenItems = new ArrayList();
		private ToolTip myToolTip = new ToolTip();
		private ChevronToolbarButton myChevron;
		private CloseToolbarButton myCloseButton;
		private ShowWindow myChevronPopup;
		private IToolbarContainer myToolbarContainer;
		private ToolbarItemDisplayStyle myDisplayStyle = ToolbarItemDisplayStyle.Default;
		private bool myIsVertical;
		private bool myIsEmpty;
		private bool myShowHeader = true;
		private bool myShowToolWindowCaption;
		private bool myDragActive;
		private Point myDragGrabOffset = Point.Empty;
		private int myFreezeCount;
		private bool myLayoutPending;

		#endregion

		#region Construction

		public Toolbar()
		{
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			TabStop = false;
			myAligner.AutoFit = true;
			Size = OptimalSize;
		}

		public Toolbar(string name) : this()
		{
			Name = name;
		}

		/// <summary>
		/// The items are disposed with the toolbar, which also takes them out of their controllers.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DragActive = false;
				foreach (IToolbarItem item in myItems.ToArray())
				{
					UnsubscribeItem(item);
					item.Dispose();
				}
				myItems.Clear();
				myItemLengths.Clear();
				myAligner.Clear();
				myToolTip.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Items

		public void Add(IToolbarItem item)
		{
			myItems.Add(item);
			ItemLength itemLength = new ItemLength(this, item);
			myItemLengths[item] = itemLength;

			item.Control.Parent = this;
			ApplyItemSettings(item);

			item.OptimalSizeChanged += Item_OptimalSizeChanged;
			IVariableWidth variableWidth = item as IVariableWidth;
			if (variableWidth != null)
			{
				variableWidth.MinWidthChanged += Item_OptimalSizeChanged;
			}
			IToolTip toolTip = item as IToolTip;
			if (toolTip != null)
			{
				myToolTip.SetToolTip(item.Control, toolTip.ToolTip);
				toolTip.ToolTipChanged += Item_ToolTipChanged;
			}

			itemLength.Length = itemLength.OptimalLength;
			myAligner.Add(itemLength);
			OnItemsChanged();
		}

		public void AddRange(IToolbarItem[] items)
		{
			FreezeAlignment();
			foreach (IToolbarItem item in items)
			{
				Add(item);
			}
			UnfreezeAlignment();
		}

		/// <summary>
		/// Marks a placeholder toolbar that stands in a slot no source fills; it gets an empty
		/// item so that it still has a length to be seen and dragged by.
		/// </summary>
		public bool IsEmpty
		{
			get { return myIsEmpty; }
			set
			{
				myIsEmpty = value;
				if (myIsEmpty && myItems.Count == 0)
				{
					Add(new ToolbarPlaceHolder(new Size(EMPTY_ITEMS_LENGTH, DEFAULT_BREADTH - 2)));
				}
			}
		}

		private void UnsubscribeItem(IToolbarItem item)
		{
			item.OptimalSizeChanged -= Item_OptimalSizeChanged;
			IVariableWidth variableWidth = item as IVariableWidth;
			if (variableWidth != null)
			{
				variableWidth.MinWidthChanged -= Item_OptimalSizeChanged;
			}
			IToolTip toolTip = item as IToolTip;
			if (toolTip != null)
			{
				toolTip.ToolTipChanged -= Item_ToolTipChanged;
			}
		}

		private void ApplyItemSettings(IToolbarItem item)
		{
			ToolbarSeparator separator = item as ToolbarSeparator;
			if (separator != null)
			{
				separator.IsVertical = myIsVertical;
			}
			IDisplayStyle displayStyle = item as IDisplayStyle;
			if (displayStyle != null)
			{
				displayStyle.DisplayStyle = myDisplayStyle;
			}
		}

		private void Item_OptimalSizeChanged(object sender, EventArgs e)
		{
			OnItemsChanged();
		}

		/// <summary>
		/// A toolbar that no rebar or floating window holds takes the size its items need; then
		/// the items are laid out again and the container is told of the new lengths.
		/// </summary>
		private void OnItemsChanged()
		{
			if (Parent == null)
			{
				Size = OptimalSize;
			}
			LayoutItems();
			OnAlignDefinitionChanged();
		}

		private void Item_ToolTipChanged(object sender, EventArgs e)
		{
			IToolbarItem item = sender as IToolbarItem;
			IToolTip toolTip = sender as IToolTip;
			if (item != null && toolTip != null && item.Control != null)
			{
				myToolTip.SetToolTip(item.Control, toolTip.ToolTip);
			}
		}

		#endregion

		#region Properties

		public IToolbarContainer ToolbarContainer
		{
			get { return myToolbarContainer; }
			set { myToolbarContainer = value; }
		}

		public bool IsVertical
		{
			get { return myIsVertical; }
			set
			{
				if (value == myIsVertical)
				{
					return;
				}
				myIsVertical = value;
				FreezeAlignment();
				foreach (IToolbarItem item in myItems)
				{
					ApplyItemSettings(item);
				}
				Size = new Size(Height, Width);
				UnfreezeAlignment();
				OnItemsChanged();
			}
		}

		public ToolbarItemDisplayStyle DisplayStyle
		{
			get { return myDisplayStyle; }
			set
			{
				if (value == myDisplayStyle)
				{
					return;
				}
				myDisplayStyle = value;
				foreach (IToolbarItem item in myItems)
				{
					ApplyItemSettings(item);
				}
				OnItemsChanged();
				OnDisplayStyleChanged();
			}
		}

		public event EventHandler DisplayStyleChanged;

		/// <summary>
		/// The gripper at the start of a docked toolbar.
		/// </summary>
		public bool ShowHeader
		{
			get { return myShowHeader; }
			set
			{
				if (value == myShowHeader)
				{
					return;
				}
				myShowHeader = value;
				Invalidate();
				OnItemsChanged();
			}
		}

		/// <summary>
		/// The caption, with the toolbar's text and a close button, of a floating toolbar.
		/// </summary>
		public bool ShowToolWindowCaption
		{
			get { return myShowToolWindowCaption; }
			set
			{
				if (value == myShowToolWindowCaption)
				{
					return;
				}
				myShowToolWindowCaption = value;
				if (myShowToolWindowCaption && myCloseButton == null)
				{
					myCloseButton = new CloseToolbarButton("Close", CloseButton_Click);
					myCloseButton.Parent = this;
				}
				Invalidate();
				OnItemsChanged();
			}
		}

		public event EventHandler CloseButtonPressed;

		#endregion

		#region IAlignableLength and sizes

		public int Position
		{
			get { return myIsVertical ? Top : Left; }
			set
			{
				if (myIsVertical)
				{
					Top = value;
				}
				else
				{
					Left = value;
				}
			}
		}

		/// <summary>
		/// A toolbar whose items cannot grow is never made longer than its optimal length, so the
		/// rest of its line stays free for other toolbars.
		/// </summary>
		public int Length
		{
			get { return myIsVertical ? Height : Width; }
			set
			{
				if (IsLimited && value > OptimalLength)
				{
					value = OptimalLength;
				}
				if (myIsVertical)
				{
					Height = value;
				}
				else
				{
					Width = value;
				}
			}
		}

		public int BreadthPosition
		{
			get { return myIsVertical ? Left : Top; }
			set
			{
				if (myIsVertical)
				{
					Left = value;
				}
				else
				{
					Top = value;
				}
			}
		}

		public int Breadth
		{
			get { return myIsVertical ? Width : Height; }
			set
			{
				if (myIsVertical)
				{
					Width = value;
				}
				else
				{
					Height = value;
				}
			}
		}

		/// <summary>
		/// The header, then the chevron alone if it is shorter than the items squeezed to their
		/// minimal lengths.
		/// </summary>
		public int MinimalLength
		{
			get
			{
				int itemsMinimal = (myItems.Count == 0) ? 0 : Math.Min(myAligner.MinimalLength, CHEVRON_LENGTH);
				return HeaderLength + itemsMinimal + END_SPACING;
			}
		}

		public int OptimalLength
		{
			get { return HeaderLength + myAligner.OptimalLength + END_SPACING; }
		}

		/// <summary>
		/// The toolbar grows past its optimal length only when one of its items can.
		/// </summary>
		public bool IsLimited
		{
			get { return myAligner.IsLimited; }
		}

		public event EventHandler AlignDefinitionChanged;

		public Size MinimalSize
		{
			get { return Orient(MinimalLength, OptimalBreadth); }
		}

		/// <summary>
		/// The size that shows every item; a floating toolbar adds its caption.
		/// </summary>
		public Size OptimalSize
		{
			get
			{
				Size size = Orient(OptimalLength, OptimalBreadth);
				if (myShowToolWindowCaption)
				{
					size.Height += CAPTION_HEIGHT;
					size.Width = Math.Max(size.Width, CAPTION_MIN_WIDTH);
				}
				return size;
			}
		}

		private int OptimalBreadth
		{
			get
			{
				int breadth = 0;
				foreach (IToolbarItem item in myItems)
				{
					breadth = Math.Max(breadth, ItemBreadth(item));
				}
				return (breadth == 0) ? DEFAULT_BREADTH : breadth;
			}
		}

		private int HeaderLength
		{
			get { return myShowHeader ? HEADER_LENGTH : 0; }
		}


		private ChevronToolbarButton Chevron
		{
			get
			{
				if (myChevron == null)
				{
					myChevron = new ChevronToolbarButton("More buttons", Chevron_Click);
					myChevron.Visible = false;
					myChevron.Parent = this;
				}
				return myChevron;
			}
		}

		private Size Orient(int length, int breadth)
		{
			return myIsVertical ? new Size(breadth, length) : new Size(length, breadth);
		}

		internal int ItemOptimalLength(IToolbarItem item)
		{
			Size size = item.OptimalSize;
			SToolbarItemSpacing spacing = item.ToolbarItemSpacing;
			return myIsVertical ? size.Height + spacing.DHeight : size.Width + spacing.DWidth;
		}

		internal int ItemMinimalLength(IToolbarItem item)
		{
			int optimal = ItemOptimalLength(item);
			IVariableWidth variableWidth = item as IVariableWidth;
			if (myIsVertical || variableWidth == null)
			{
				return optimal;
			}
			return Math.Min(optimal, variableWidth.MinWidth + item.ToolbarItemSpacing.DWidth);
		}

		internal bool IsItemLimited(IToolbarItem item)
		{
			IVariableWidth variableWidth = item as IVariableWidth;
			return myIsVertical || variableWidth == null || variableWidth.MaxWidth <= item.OptimalSize.Width;
		}

		private int ItemBreadth(IToolbarItem item)
		{
			Size size = item.OptimalSize;
			SToolbarItemSpacing spacing = item.ToolbarItemSpacing;
			return myIsVertical ? size.Width + spacing.DWidth : size.Height + spacing.DHeight;
		}

		protected virtual void OnAlignDefinitionChanged()
		{
			if (AlignDefinitionChanged != null)
			{
				AlignDefinitionChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnDisplayStyleChanged()
		{
			if (DisplayStyleChanged != null)
			{
				DisplayStyleChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Layout

		public void FreezeAlignment()
		{
			myFreezeCount++;
		}

		public void UnfreezeAlignment()
		{
			if (myFreezeCount == 0)
			{
				return;
			}
			myFreezeCount--;
			if (myFreezeCount == 0 && myLayoutPending)
			{
				LayoutItems();
			}
		}

		private Rectangle CaptionRectangle
		{
			get { return new Rectangle(0, 0, ClientSize.Width, myShowToolWindowCaption ? CAPTION_HEIGHT : 0); }
		}

		private Rectangle HeaderRectangle
		{
			get
			{
				Rectangle area = ClientRectangle;
				area.Y += CaptionRectangle.Height;
				area.Height -= CaptionRectangle.Height;
				return myIsVertical
					? new Rectangle(area.X, area.Y, area.Width, HeaderLength)
					: new Rectangle(area.X, area.Y, HeaderLength, area.Height);
			}
		}

		/// <summary>
		/// What is left of the client area after the caption, the header and the end spacing.
		/// </summary>
		private Rectangle ItemsArea
		{
			get
			{
				Rectangle area = ClientRectangle;
				int caption = CaptionRectangle.Height;
				area.Y += caption;
				area.Height -= caption;
				if (myIsVertical)
				{
					area.Y += HeaderLength;
					area.Height -= HeaderLength + END_SPACING;
				}
				else
				{
					area.X += HeaderLength;
					area.Width -= HeaderLength + END_SPACING;
				}
				return area;
			}
		}

		/// <summary>
		/// Fits the items into the items area; when even their minimal lengths overflow it, the
		/// chevron takes the end of the area and the items that end past it are hidden.
		/// </summary>
		private void LayoutItems()
		{
			if (myFreezeCount > 0)
			{
				myLayoutPending = true;
				return;
			}
			myLayoutPending = false;

			Rectangle area = ItemsArea;
			int available = Math.Max(0, myIsVertical ? area.Height : area.Width);
			bool overflow = myItems.Count > 0 && myAligner.MinimalLength > available;
			int itemsLength = overflow ? Math.Max(0, available - CHEVRON_LENGTH) : available;

			myAligner.Length = itemsLength;
			myAligner.FitToLength();

			if (myChevronPopup == null)
			{
				myHiddenItems.Clear();
			}
			foreach (IToolbarItem item in myItems)
			{
				Control control = item.Control;
				if (control == null || control.Parent != this)
				{
					// The item is shown by the chevron popup right now.
					continue;
				}
				ItemLength itemLength = (ItemLength)myItemLengths[item];
				bool fits = itemLength.Position + itemLength.Length <= itemsLength;
				if (fits)
				{
					control.Bounds = GetItemBounds(item, area, itemLength);
				}
				else
				{
					myHiddenItems.Add(item);
				}
				control.Visible = fits;
			}

			if (overflow || myChevron != null)
			{
				Chevron.Visible = overflow;
				if (overflow)
				{
					Chevron.Bounds = myIsVertical
						? new Rectangle(area.X, area.Bottom - CHEVRON_LENGTH, area.Width, CHEVRON_LENGTH)
						: new Rectangle(area.Right - CHEVRON_LENGTH, area.Y, CHEVRON_LENGTH, area.Height);
				}
			}

			if (myCloseButton != null)
			{
				myCloseButton.Visible = myShowToolWindowCaption;
				int side = CAPTION_HEIGHT - 2;
				myCloseButton.Bounds = new Rectangle(ClientSize.Width - side - 1, 1, side, side);
			}
		}

		/// <summary>
		/// An item's cell runs its aligned length along the toolbar and the whole area across it;
		/// separators fill their cell's breadth, other items keep their optimal breadth, centred.
		/// </summary>
		private Rectangle GetItemBounds(IToolbarItem item, Rectangle area, ItemLength itemLength)
		{
			Rectangle cell = myIsVertical
				? new Rectangle(area.X, area.Y + itemLength.Position, area.Width, itemLength.Length)
				: new Rectangle(area.X + itemLength.Position, area.Y, itemLength.Length, area.Height);
			Rectangle inner = item.ToolbarItemSpacing.GetInnerRect(cell);
			if (item is ToolbarSeparator)
			{
				return inner;
			}
			Size optimal = item.OptimalSize;
			if (myIsVertical)
			{
				int width = Math.Min(optimal.Width, inner.Width);
				return new Rectangle(inner.X + (inner.Width - width) / 2, inner.Y, width, inner.Height);
			}
			int height = Math.Min(optimal.Height, inner.Height);
			return new Rectangle(inner.X, inner.Y + (inner.Height - height) / 2, inner.Width, height);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			LayoutItems();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		private void Chevron_Click(object sender, EventArgs e)
		{
			if (myChevronPopup != null || myHiddenItems.Count == 0)
			{
				return;
			}
			IToolbarItem[] hidden = (IToolbarItem[])myHiddenItems.ToArray(typeof(IToolbarItem));
			Rectangle chevronRect = myChevron.RectangleToScreen(myChevron.ClientRectangle);
			myChevronPopup = new ShowWindow(hidden, chevronRect);
			myChevronPopup.Closed += ChevronPopup_Closed;
			myChevronPopup.Show();
		}

		/// <summary>
		/// The popup hands the controls back without a parent; they come home here.
		/// </summary>
		private void ChevronPopup_Closed(object sender, EventArgs e)
		{
			myChevronPopup = null;
			if (IsDisposed)
			{
				return;
			}
			foreach (IToolbarItem item in myItems)
			{
				if (item.Control != null && item.Control.Parent == null)
				{
					item.Control.Parent = this;
				}
			}
			LayoutItems();
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			if (CloseButtonPressed != null)
			{
				CloseButtonPressed(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			using (Brush back = new SolidBrush(BackColor))
			{
				g.FillRectangle(back, ClientRectangle);
			}

			if (myShowToolWindowCaption)
			{
				Rectangle caption = CaptionRectangle;
				using (Brush captionBrush = new SolidBrush(ToolbarCaptionColor))
				using (Brush textBrush = new SolidBrush(SystemColors.ActiveCaptionText))
				{
					g.FillRectangle(captionBrush, caption);
					Rectangle textRect = new Rectangle(caption.X + 2, caption.Y, caption.Width - CAPTION_HEIGHT - 2, caption.Height);
					StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
					format.LineAlignment = StringAlignment.Center;
					format.Trimming = StringTrimming.EllipsisCharacter;
					g.DrawString(Text, Font, textBrush, textRect, format);
					format.Dispose();
				}
			}

			if (myShowHeader)
			{
				Rectangle header = HeaderRectangle;
				if (myIsVertical)
				{
					int y = header.Top + header.Height / 2 - 1;
					LineDrawHelper.drawHLine(g, SystemPens.ControlLightLight, y, header.Left + 3, header.Right - 3);
					LineDrawHelper.drawHLine(g, SystemPens.ControlDark, y + 1, header.Left + 3, header.Right - 3);
				}
				else
				{
					int x = header.Left + header.Width / 2 - 1;
					LineDrawHelper.drawVLine(g, SystemPens.ControlLightLight, x, header.Top + 3, header.Bottom - 3);
					LineDrawHelper.drawVLine(g, SystemPens.ControlDark, x + 1, header.Top + 3, header.Bottom - 3);
				}
			}
		}

		#endregion

		#region Dragging

		/// <summary>
		/// While active the toolbar holds the mouse and reports every move to its container, which
		/// moves it along its line, to another line, out to a floating window or into a rebar.
		/// </summary>
		public bool DragActive
		{
			get { return myDragActive; }
			set
			{
				if (value == myDragActive)
				{
					return;
				}
				myDragActive = value;
				if (myDragActive)
				{
					Point grab = PointToClient(Control.MousePosition);
					myDragGrabOffset = new Point(
						Math.Max(0, Math.Min(grab.X, Width - 1)),
						Math.Max(0, Math.Min(grab.Y, Height - 1)));
					ourDraggedToolbar = this;
					Capture = true;
				}
				else
				{
					if (ourDraggedToolbar == this)
					{
						ourDraggedToolbar = null;
					}
					Capture = false;
				}

				foreach (IToolbarItem item in myItems)
				{
					IDragNotifyReceiver receiver = item as IDragNotifyReceiver;
					if (receiver != null)
					{
						receiver.IsDragging = myDragActive;
					}
				}

				if (myToolbarContainer != null)
				{
					if (myDragActive)
					{
						myToolbarContainer.DragStarted(this);
					}
					else
					{
						myToolbarContainer.DragStopped(this);
					}
				}
			}
		}

		/// <summary>
		/// Where the toolbar's top-left corner should be, in screen coordinates, to keep the point
		/// it was grabbed at under the mouse.
		/// </summary>
		public Point DesiredDragScreenLocation
		{
			get
			{
				Point mouse = Control.MousePosition;
				return new Point(mouse.X - myDragGrabOffset.X, mouse.Y - myDragGrabOffset.Y);
			}
		}

		/// <summary>
		/// How far the toolbar must move to reach DesiredDragScreenLocation.
		/// </summary>
		public Point OffsetFromDesiredDragPoint
		{
			get
			{
				Point desired = DesiredDragScreenLocation;
				Point current = PointToScreen(Point.Empty);
				return new Point(desired.X - current.X, desired.Y - current.Y);
			}
		}

		private bool IsInDragArea(Point clientPt)
		{
			if (myShowToolWindowCaption && CaptionRectangle.Contains(clientPt))
			{
				return true;
			}
			return myShowHeader && HeaderRectangle.Contains(clientPt);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left && IsInDragArea(new Point(e.X, e.Y)))
			{
				DragActive = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (myDragActive)
			{
				if (myToolbarContainer != null)
				{
					myToolbarContainer.DragMoved(this);
				}
			}
			else
			{
				Cursor = IsInDragArea(new Point(e.X, e.Y)) ? Cursors.SizeAll : Cursors.Default;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left)
			{
				DragActive = false;
			}
		}

		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			base.OnMouseCaptureChanged(e);
			if (myDragActive && !Capture && (Control.MouseButtons & MouseButtons.Left) == 0)
			{
				DragActive = false;
			}
		}

		/// <summary>
		/// A dragged toolbar changes parent when it leaves a rebar or docks into one; it takes the
		/// mouse back so that the drag goes on.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (myDragActive && Parent != null)
			{
				Capture = true;
			}
		}

		#endregion

		#region Keyboard and menu

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Escape && WantToGiveUpFocus != null)
			{
				WantToGiveUpFocus(this, EventArgs.Empty);
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// The display style choices of this toolbar, the current one checked.
		/// </summary>
		public MenuItem[] GetContextMenuItems()
		{
			MenuItem[] menuItems = new MenuItem[ourDisplayStyleTexts.Length];
			for (int i = 0; i < menuItems.Length; i++)
			{
				ToolbarItemDisplayStyle style = (ToolbarItemDisplayStyle)i;
				MenuItem menuItem = new MenuItem(ourDisplayStyleTexts[i], delegate { DisplayStyle = style; });
				menuItem.RadioCheck = true;
				menuItem.Checked = (style == myDisplayStyle);
				menuItems[i] = menuItem;
			}
			return menuItems;
		}

		#endregion

		#region ItemLength

		/// <summary>
		/// An item seen by the LengthAligner: its lengths along the toolbar, spacing included.
		/// The toolbar re-fits all items itself whenever one changes, so no change is announced.
		/// </summary>
		private class ItemLength : IAlignableLength
		{
			private Toolbar myToolbar;
			private IToolbarItem myItem;

			public ItemLength(Toolbar toolbar, IToolbarItem item)
			{
				myToolbar = toolbar;
				myItem = item;
			}

			public int Position { get; set; }

			public int Length { get; set; }

			public int MinimalLength
			{
				get { return myToolbar.ItemMinimalLength(myItem); }
			}

			public int OptimalLength
			{
				get { return myToolbar.ItemOptimalLength(myItem); }
			}

			public bool IsLimited
			{
				get { return myToolbar.IsItemLimited(myItem); }
			}

			public event EventHandler AlignDefinitionChanged
			{
				add { }
				remove { }
			}
		}

		#endregion
	}
}
