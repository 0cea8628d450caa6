/*
 * Shows a scrollable, owner-drawn log of alert lines, newest first, each with wrapped text, a
 * timestamp and an optional note, plus an [Enable]/[Disable] link when the line is bound to an
 * AlertEntry. AddItem inserts at index 0. OnPaint then measures items from myTopIndex downward,
 * pulls the top index back when the list's end leaves free space, shows or hides the scroll bar,
 * and draws the items while building myActiveRegion from their link rectangles. The mouse handlers
 * hit-test that region to track the hovered and pressed link, and toggle Enabled when the button
 * is released over the same link. A right-click opens a story or symbol menu. The scroll bar,
 * wheel and keys only move myTopIndex and repaint, and OnPaint corrects the value.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using UtilityLibrary.Old;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.News;

namespace DalleZo.Avalanche.Alerts
{
	public class AlertsPopUpLogDisplay : UserControl
	{
		#region	Inner classes

		/// <summary>
		/// One log line. Height, ActiveRect and Visible are layout results that MeasureItem and
		/// OnPaint rewrite on every paint; they are not input data.
		/// </summary>
		private	class	ListEntry
		{
			public	string	Text = "";
			public	DateTime	Time = DateTime.Now;
			public	string	Note = "";
			public	AlertEntry	BoundEntry;

			public	NewsStory NewsStory;
			public	string	Symbol;

			public	int	Height;
			/// <summary>
			/// Link rectangle relative to the item's own top, or Rectangle.Empty when there is no
			/// BoundEntry.
			/// </summary>
			public	Rectangle	ActiveRect;
			/// <summary>
			/// True only for items drawn in the last paint; the hit tests stop at the first item
			/// that is not visible.
			/// </summary>
			public	bool	Visible;
		}
		
		/// <summary>
		/// Typed list that raises NotifyListChanged with the first affected index; Remove and Clear
		/// report 0 because later indexes shift.
		/// </summary>
		private	class	ItemsCollection : CollectionBase
		{
			public	event	VoidFunctionInt	NotifyListChanged;

			public	void	Add(ListEntry item)
			{
				List.Add(item);
				// Count - 1 is the index of the item just appended.
				OnNotifyListChanged(Count - 1);
			}
			public	void	AddAt(int index, ListEntry item)
			{
				List.Insert(index, item);
				OnNotifyListChanged(index);
			}
			public	void	Remove(ListEntry item)
			{
				List.Remove(item);
				OnNotifyListChanged(0);
			}
			public	new	void	Clear()
			{
				base.Clear();
				OnNotifyListChanged(0);
			}
			public	int	IndexOf(ListEntry item)
			{
				return List.IndexOf(item);
			}
			public	bool	Contains(ListEntry item)
			{
				return List.Contains(item);
			}
			public	ListEntry	this[int index]
			{
				get { return (ListEntry)List[index]; }
			}
			
			private	void	OnNotifyListChanged(int fromindex)
			{
				if(NotifyListChanged != null)
					NotifyListChanged(fromindex);
			}
		}

		#endregion

		public delegate	void	EnablementChangedEvent(object obj, bool val);
		private delegate void	VoidFunctionInt(int par);

		#region	Variables

		private	Container	components;
		private	ItemsCollection	myItems = new ItemsCollection();
		private	int	myTopIndex;
		private	int	myVisibleItems;
		private	VScrollBar	myScrollBar;

		/// <summary>
		/// Pixels added to each measured item height as the gap between entries.
		/// </summary>
		private	const	int	myVSpacing = 5;
		/// <summary>
		/// Union of the drawn items' link rectangles in client coordinates, rebuilt on each paint;
		/// mouse handlers test against it before searching for an item.
		/// </summary>
		private	Region	myActiveRegion;
		/// <summary>
		/// myActiveItem is the link pressed with the left button, myHoverItem the link under the
		/// cursor, and myRMBItem the row right-clicked, kept until mouse-up or a menu choice.
		/// </summary>
		private	ListEntry	myActiveItem, myHoverItem, myRMBItem;
		/// <summary>
		/// A mouse-up is acted on only when it matches the button recorded at mouse-down.
		/// </summary>
		private	MouseButtons	myLastButton;
		private	EnablementChangedEvent	myEnablementChanged;
		#endregion

		#region	Public methods

		public AlertsPopUpLogDisplay()
		{
			// AllPaintingInWmPaint with DoubleBuffer paints in one buffered pass; Selectable lets
			// the control take focus so OnKeyDown receives the scroll keys.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, true);
			InitializeComponent();
			// Time-display and date changes alter what DateTimeToString returns
			// ("Today"/"Yesterday"), so both handlers only repaint.
			TimeDisplay.TimeDisplayChanged += new TimeDisplayChanged(OnTimeDisplayChanged);
			AlertsManager.Instance.DateChangedEvent += new AlertsManager.DateChanged(OnDateChanged);
		}

		/// <summary>
		/// New entries go on top. If the user has scrolled, for example to myTopIndex 3, the index
		/// becomes 4 so the same rows stay in view; at the top the new entry shows up directly.
		/// </summary>
		public	void	AddItem(DateTime time, string text, string note, AlertEntry boundto, NewsStory story, string symbol)
		{
			ListEntry	ent = new ListEntry();
			ent.Text = text;
			ent.Time = time;
			ent.Note = note;
			ent.BoundEntry = boundto;
			ent.NewsStory = story;
			ent.Symbol = symbol;
			myItems.AddAt(0, ent);
			if(myTopIndex != 0)
			{
				++myTopIndex;
				// This branch only pushes the new count and top index into the scroll bar; it does
				// not invalidate.
				RecalcScrollbar();
			}
			else
				Invalidate();
		}

		public	void	Clear()
		{
			// The top index is reset so the next paint starts from the first entry.
			myTopIndex = 0;
			myItems.Clear();
			Invalidate();
		}

		/// <summary>
		/// The log line stays but loses its link: MeasureItem then gives an empty ActiveRect and
		/// DrawItem skips the link.
		/// </summary>
		public	void	ObjectDeleted(object obj)
		{
			bool	anychanges = false;
			foreach(ListEntry ent in myItems)
				if(ent.BoundEntry == obj)
				{
					ent.BoundEntry = null;
					anychanges = true;
				}
			if(anychanges == true)
				Invalidate();
		}

		/// <summary>
		/// Repaints only when a drawn item is bound to obj, so the link text reads Enabled again;
		/// ObjectDeactivated uses the same check.
		/// </summary>
		public	void	ObjectActivated(object obj)
		{
			bool	anychanges = false;
			foreach(ListEntry ent in myItems)
				if(ent.BoundEntry == obj && ent.Visible == true)
					anychanges = true;
			if(anychanges == true)
				Invalidate();
		}

		public	void	ObjectDeactivated(object obj)
		{
			bool	anychanges = false;
			foreach(ListEntry ent in myItems)
				if(ent.BoundEntry == obj && ent.Visible == true)
					anychanges = true;
			if(anychanges == true)
				Invalidate();
		}

		public	int	ItemCount
		{
			get { return myItems.Count; }
		}

		/// <summary>
		/// Explicit accessors combine handlers into myEnablementChanged, which OnEnablementChanged
		/// raises.
		/// </summary>
		public	event	EnablementChangedEvent	EnablementChanged
		{
			add
			{
				myEnablementChanged = (EnablementChangedEvent)Delegate.Combine(myEnablementChanged, value);
			}
			remove
			{
				myEnablementChanged = (EnablementChangedEvent)Delegate.Remove(myEnablementChanged, value);
			}
		}

		private	void	OnEnablementChanged(object obj, bool val)
		{
			if(myEnablementChanged != null)
				myEnablementChanged(obj, val);
		}

		private	void	OnTimeDisplayChanged()
		{
			Invalidate();
		}

		private	void	OnDateChanged()
		{
			Invalidate();
		}

		#endregion

		#region	Control paint

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.myScrollBar = new VScrollBar();
			this.SuspendLayout();

			this.myScrollBar.Location = new Point(312, 0);
			this.myScrollBar.Name = "myScrollBar";
			this.myScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
			this.myScrollBar.TabIndex = 0;
			this.myScrollBar.Visible = false;
			this.myScrollBar.Scroll += new ScrollEventHandler(this.OnScroll);

			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.myScrollBar});
			this.Name = "AlertsPopUpLogDisplay";
			this.Size = new System.Drawing.Size(328, 256);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Returns the pixel height of the text wrapped to width. On Win32, DrawText with
		/// DT_CALCRECT only computes the rectangle and returns its height; left 2 and right width-4
		/// give a wrap width of width-6, matching the TextRenderer branch.
		/// </summary>
		private	int	MeasureTextHeight(Graphics g, string text, Font font, int width)
		{
			// Without Win32 (Mono on Linux) there is no GDI DrawText: TextRenderer wraps the text
			// the same way.
			if(Environment.OSVersion.Platform != PlatformID.Win32NT)
				return TextRenderer.MeasureText(g, text, font, new Size(width - 6, int.MaxValue), TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding).Height;
			IntPtr	hdc = g.GetHdc();
			WindowsAPI.RECT	r = new WindowsAPI.RECT();
			r.left = 2;
			r.top = 0;
			r.right = width - 4;
			r.bottom = 0;

			// The GDI font handle made from Font is selected out and deleted afterwards, and the
			// HDC is released before the Graphics is used again.
			IntPtr	hfont = font.ToHfont();
			IntPtr	oldfont = WindowsAPI.SelectObject(hdc, hfont);
			int	height = WindowsAPI.DrawText(hdc, text, -1, ref r, WindowsAPI.DrawTextFlags.DT_CALCRECT | WindowsAPI.DrawTextFlags.DT_WORDBREAK | WindowsAPI.DrawTextFlags.DT_NOPREFIX);
			WindowsAPI.SelectObject(hdc, oldfont);
			DalleZo.Avalanche.GDI.GdiAPI.DeleteObject(hfont);
			g.ReleaseHdc(hdc);
			return height;
		}

		/// <summary>
		/// Uses the same inset as MeasureTextHeight (2 left, 4 right), so the text wraps the same
		/// way it was measured.
		/// </summary>
		private	void	DrawGDIText(Graphics g, string text, Font font, Color color, Rectangle layoutRect)
		{
			if(Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				TextRenderer.DrawText(g, text, font, Rectangle.FromLTRB(layoutRect.Left + 2, layoutRect.Top, layoutRect.Right - 4, layoutRect.Bottom), color, TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
				return;
			}
			IntPtr	hdc = g.GetHdc();
			WindowsAPI.RECT	r = new WindowsAPI.RECT();
			r.left = layoutRect.Left + 2;
			r.top = layoutRect.Top;
			r.right = layoutRect.Right - 4;
			r.bottom = layoutRect.Bottom;

			IntPtr	hfont = font.ToHfont();
			IntPtr	oldfont = WindowsAPI.SelectObject(hdc, hfont);
			// The color is packed as 0x00BBGGRR; for example, DarkBlue (0,0,139) gives 139<<16 =
			// 9109504.
			WindowsAPI.SetTextColor(hdc, color.R + (color.G << 8) + (color.B << 16));
			// A transparent background lets the text lie over the item, and lets DrawItem's
			// second, blue pass overdraw the first one.
			WindowsAPI.SetBkMode(hdc, WindowsAPI.HDCBkMode.TRANSPARENT);
			WindowsAPI.DrawText(hdc, text, -1, ref r, WindowsAPI.DrawTextFlags.DT_NOPREFIX | WindowsAPI.DrawTextFlags.DT_WORDBREAK);
			WindowsAPI.SelectObject(hdc, oldfont);
			DalleZo.Avalanche.GDI.GdiAPI.DeleteObject(hfont);
			g.ReleaseHdc(hdc);
		}

		private	void	MeasureItem(Graphics g, int width, ListEntry ent)
		{
			// Builds the same string as DrawItem. The extra "\n[Disable]" line reserves room for
			// the link. Example: width 300, link 60x15, height 45 gives an ActiveRect of (236, 30,
			// 64, 15), right-aligned on the last line.
			string	stng = ent.Text + " " + DateTimeToString(ent.Time) + (ent.Note == "" ? "" : " --- " + ent.Note);
			ent.Height = MeasureTextHeight(g, stng + "\n[Disable]", this.Font, width);
			SizeF	sz = g.MeasureString("[Disable]", this.Font);
			if(ent.BoundEntry != null)
				ent.ActiveRect = new Rectangle(width - (int)sz.Width - 4, ent.Height - (int)sz.Height, (int)sz.Width + 4, (int)sz.Height);
			else
				ent.ActiveRect = Rectangle.Empty;
			// The spacing is added after ActiveRect is placed, so the link sits on the last text
			// line rather than in the gap.
			ent.Height += myVSpacing;
		}

		private	void	DrawItem(Graphics g, Rectangle itemrect, ListEntry ent)
		{
			StringFormat	sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			string	stng = ent.Text + " " + DateTimeToString(ent.Time) + (ent.Note == "" ? "" : " --- " + ent.Note);
			int	pos;
			// Draws the whole string red, then draws the part before " --- " in dark blue inside
			// the same rectangle. The prefix glyphs land on the same spots, so only the separator
			// and the note stay red.
			if((pos = stng.IndexOf(" --- ")) >= 0)
			{
				DrawGDIText(g, stng, Font, Color.Red, itemrect);
				DrawGDIText(g, stng.Substring(0, pos), Font, Color.DarkBlue, itemrect);
			}
			else
				DrawGDIText(g, stng, Font, Color.DarkBlue, itemrect);
			// Separator line under each item.
			g.DrawLine(SystemPens.Control, 0, itemrect.Bottom, itemrect.Width + 4, itemrect.Bottom);
			if(ent.BoundEntry == null)
				return;
			Rectangle	r = ent.ActiveRect;
			r.Offset(0, itemrect.Top);
			// Link colors: hovered with nothing pressed is blue and underlined; pressed and
			// hovered is red and underlined; pressed with the cursor moved off is plain red;
			// anything else uses window text. The label follows Enabled, so it names what a click
			// will do.
			if(ent == myHoverItem && myActiveItem == null)
			{
				using(Font f = new Font(this.Font, FontStyle.Underline))
				{
					g.DrawString(ent.BoundEntry.Enabled ? "[Disable]" : "[Enable]", f, Brushes.Blue, r, sf);
				}
			}
			else	if(ent == myActiveItem && ent == myHoverItem)
			{
				using(Font f = new Font(this.Font, FontStyle.Underline))
				{
					g.DrawString(ent.BoundEntry.Enabled ? "[Disable]" : "[Enable]", f, Brushes.Red, r, sf);
				}
			}
			else	if(ent == myActiveItem && ent != myHoverItem)
				g.DrawString(ent.BoundEntry.Enabled ? "[Disable]" : "[Enable]", this.Font, Brushes.Red, r, sf);
			else
				g.DrawString(ent.BoundEntry.Enabled ? "[Disable]" : "[Enable]", this.Font, SystemBrushes.WindowText, r, sf);
		}

		/// <summary>
		/// Repaints only if the item is at or below the top index and was drawn in the last paint;
		/// it still invalidates the whole control.
		/// </summary>
		private	void	RedrawItem(ListEntry ent)
		{
			int	index = myItems.IndexOf(ent);
			if(index < myTopIndex)
				return;
			if(ent.Visible == false)
				return;
			Invalidate();
		}

		/// <summary>
		/// Compares t's date with today's and yesterday's UTC dates. Older entries show t's local
		/// short date. The time part comes from TimeDisplay.Format in the exchange zone.
		/// </summary>
		private	string	DateTimeToString(DateTime t)
		{
			if(t.Date == DateTime.UtcNow.Date)
				return "Today at " + TimeDisplay.Format(t, new TimeSpan(0), ETimeDisplayZone.Exchange, false, TimeDisplay.DefaultShowAMPM, true);
			if(t.Date == (DateTime.UtcNow - new TimeSpan(1, 0, 0, 0)).Date)
				return "Yesterday at " + TimeDisplay.Format(t, new TimeSpan(0), ETimeDisplayZone.Exchange, false, TimeDisplay.DefaultShowAMPM, true);
			return t.ToLocalTime().ToShortDateString() + " at " + TimeDisplay.Format(t, new TimeSpan(0), ETimeDisplayZone.Exchange, false, TimeDisplay.DefaultShowAMPM, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics	g = e.Graphics;
			g.FillRectangle(SystemBrushes.Window, ClientRectangle);

			int	index = myTopIndex;
			int	accHeight = 0;
			int	fittingitems = 0;
			int	width1 = this.Width - (myScrollBar.Visible ? SystemInformation.VerticalScrollBarWidth : 0) - 4;
			// First pass: measure from the top index until the height is filled, clearing Visible
			// so only items drawn below are marked.
			while(index < myItems.Count && accHeight < this.Height)
			{
				myItems[index].Visible = false;
				MeasureItem(g, width1, myItems[index]);
				accHeight += myItems[index].Height;
				++index;
				++fittingitems;
			}
			// Adjust the top index

			if(index == myItems.Count && myTopIndex > 0)
			{
				// The end of the list was reached while scrolled, so earlier items are pulled back
				// while they fit whole. Example: height 200, items from index 5 take 120, item 4
				// is 60 (total 180), item 3 is 40 (220 is too much), so myTopIndex becomes 4.
				int	rindex = myTopIndex - 1;
				while(rindex >= 0 && (accHeight + myItems[rindex].Height) <= this.Height)
				{
					MeasureItem(g, width1, myItems[rindex]);
					accHeight += myItems[rindex].Height;
					myItems[rindex].Visible = false;
					--rindex;
					++fittingitems;
				}
				if(myTopIndex > rindex + 1)
					myTopIndex = rindex + 1;
			}

			// Adjust the scroll bar

			bool	changed = false;
			// The bar is needed when the list is scrolled, overflows, or has items left
			// unmeasured.
			if(myTopIndex > 0 || accHeight > this.Height || index < myItems.Count)
			{
				if(myScrollBar.Visible == false)
				{
					myScrollBar.Visible = true;
					changed = true;
				}
			}
			else
			{
				if(myScrollBar.Visible == true)
				{
					myScrollBar.Visible = false;
					changed = true;
				}
			}
			if(changed == true)
			{
				// The visibility flipped, so the fitting run is counted again from the possibly
				// adjusted myTopIndex.
				index = myTopIndex;
				accHeight = 0;
				fittingitems = 0;
				while(index < myItems.Count && accHeight < this.Height)
				{
					MeasureItem(g, width1, myItems[index]);
					accHeight += myItems[index].Height;
					++index;
					++fittingitems;
				}
			}

			// Counts only wholly visible items. Example: four items taking 230 pixels in a height
			// of 200 give 3. The result is the scroll bar's LargeChange and the paging step.
			myVisibleItems = fittingitems - (accHeight > this.Height ? 1 : 0);
			if(myScrollBar.Visible == true)
				RecalcScrollbar();

			// Draw items

			if(myActiveRegion != null)
				myActiveRegion.Dispose();
			// Starts empty and grows by each drawn link rectangle, shifted by the same +2 top
			// offset as the item rectangle.
			myActiveRegion = new Region(new Rectangle(0, 0, 0, 0));
			accHeight = 0;
			for(index = myTopIndex; index < (myTopIndex + fittingitems); ++index)
			{
				myItems[index].Visible = true;
				Rectangle	r = new Rectangle(2, accHeight + 2, width1, myItems[index].Height - 2);
				DrawItem(g, r, myItems[index]);
				Rectangle	ar = myItems[index].ActiveRect;
				ar.Offset(0, accHeight + 2);
				myActiveRegion.Union(ar);
				accHeight += myItems[index].Height;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout (e);
			// The bar spans the full height at the right edge on every layout pass.
			myScrollBar.Height = this.Height;
			myScrollBar.Width = SystemInformation.VerticalScrollBarWidth;
			myScrollBar.Left = this.Width - SystemInformation.VerticalScrollBarWidth;
			Invalidate();
		}

		private	void	OnScroll(Object sender, ScrollEventArgs e)
		{
			// The scroll value is used directly as the top item index; OnPaint may clamp it back.
			myTopIndex = e.NewValue;
			Invalidate();
		}

		private	bool	RegionHitTest(Region rgn, int x, int y)
		{
			bool	inregion = false;
			// Region.IsVisible needs a Graphics for its transform, so one is created per call; a
			// null region gives false.
			using(Graphics g = this.CreateGraphics())
				if(rgn != null && rgn.IsVisible(new	Point(x, y), g))
					inregion = true;
			return inregion;
		}

		private	void	OnItemClicked(ListEntry item)
		{
			if(item.BoundEntry != null)
				item.BoundEntry.Enabled = !item.BoundEntry.Enabled;
		}

		/// <summary>
		/// Maximum is Count-1 and LargeChange is the count of whole visible items, so user
		/// scrolling stops at Count minus the visible items.
		/// </summary>
		private	void	RecalcScrollbar()
		{
			myScrollBar.Maximum = myItems.Count - 1;
			myScrollBar.LargeChange = myVisibleItems;
			myScrollBar.Value = myTopIndex;
		}

		/// <summary>
		/// Sums heights from the top to find the row whose band holds y, stopping at items not
		/// drawn, then tests that row's link. Example: heights 50 and 60, y=70: 50&lt;70 so acc is
		/// 50, then 110 is not &lt;70, so row 1 is picked and its rectangle is offset by 52.
		/// </summary>
		private	ListEntry	FindActiveItemFromXY(int x, int y)
		{
			int	acc = 0;
			int	i = myTopIndex;
			while(i < myItems.Count && (acc + myItems[i].Height) < y && myItems[i].Visible)
				acc += myItems[i++].Height;
			if(i == myItems.Count || myItems[i].Visible == false)
				return null;
			Rectangle	r = myItems[i].ActiveRect;
			r.Offset(0, acc + 2);
			using(Region rgn = new Region(r))
				if(RegionHitTest(rgn, x, y) == true)
					return myItems[i];
				else
					return null;
		}
		/// <summary>
		/// Same row search, but any point in the row counts; only rows with a symbol or story
		/// qualify for a context menu.
		/// </summary>
		private	ListEntry	FindRMBItemFromXY(int x, int y)
		{
			int	acc = 0;
			int	i = myTopIndex;
			while(i < myItems.Count && (acc + myItems[i].Height) < y && myItems[i].Visible)
				acc += myItems[i++].Height;
			if(i == myItems.Count || myItems[i].Visible == false)
				return null;
			if(myItems[i].Symbol == null && myItems[i].NewsStory == null)
				return null;
			return myItems[i];
		}

		/// <summary>
		/// Shows the hand cursor over a link when nothing is pressed or over the pressed link
		/// itself; a change of hover repaints to move the underline.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			if(RegionHitTest(myActiveRegion, e.X, e.Y) == true)
			{
				ListEntry	ent = FindActiveItemFromXY(e.X, e.Y);
				if(myActiveItem == null || myActiveItem == ent)
					Cursor = Cursors.Hand;
				if(ent != null && myHoverItem != ent)
				{
					myHoverItem = ent;
					Invalidate();
				}
			}
			else
			{
				Cursor = Cursors.Default;
				if(myHoverItem != null)
				{
					myHoverItem = null;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Left press records the pressed link, right press records the row for a menu, and any
		/// other button cancels a left press.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			myLastButton = e.Button;
			if(e.Button == MouseButtons.Left)
			{
				if(RegionHitTest(myActiveRegion, e.X, e.Y) == true)
				{
					myActiveItem = FindActiveItemFromXY(e.X, e.Y);
					if(myActiveItem !=  null)
						RedrawItem(myActiveItem);
				}
			}
			else if(e.Button == MouseButtons.Right)
				myRMBItem = FindRMBItemFromXY(e.X, e.Y);
			else
			{
				if(myActiveItem != null)
					RedrawItem(myActiveItem);
				myActiveItem = null;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// A release completes only with the button that was pressed; for the left button, also
			// over the same link as the press.
			if(e.Button != myLastButton)
				return;
			if(e.Button == MouseButtons.Left)
			{
				if(myActiveItem != null && myActiveItem == FindActiveItemFromXY(e.X, e.Y))
				{
					OnItemClicked(myActiveItem);
				}
				if(myActiveItem != null)
				{
					myActiveItem = null;
					Invalidate();
				}
			}
			else	if(e.Button == MouseButtons.Right)
			{
				if(myRMBItem == null || myRMBItem != FindRMBItemFromXY(e.X, e.Y))
					return;
				// A story menu takes precedence over the symbol menu. myRMBItem is kept while a
				// menu is shown so OnShowStory can read it; otherwise it is cleared at the end.
				if(myRMBItem.NewsStory !=  null)
				{
					ContextMenu	ctxmenu = new ContextMenu(new MenuItem[] { new MenuItem("Show Story \"" + myRMBItem.NewsStory[StandardNewsFields.HEADLINE] + "\"", new EventHandler(OnShowStory)) });
					if(ctxmenu != null)
					{
						ctxmenu.Show(this, new Point(e.X, e.Y));
						return;
					}
				}
				if(myRMBItem.Symbol != null)
				{
					ArrayList	items = new ArrayList();
					// Menu items for the symbol come from PopUpMenuManager for
					// AlertsTemplate.Instance; an empty result shows no menu.
					items.AddRange(PopUpMenuManager.Instance.GetMenuItemsForSingle(AlertsTemplate.Instance, myRMBItem.Symbol));
					if(items.Count > 0)
					{
						ContextMenu	ctxmenu = new ContextMenu((MenuItem[])items.ToArray(typeof(MenuItem)));
						if(ctxmenu != null)
						{
							ctxmenu.Show(this, new Point(e.X, e.Y));
							return;
						}
					}
				}
				myRMBItem = null;
			}
		}

		protected	void	OnShowStory(object sender, EventArgs e)
		{
			if(myRMBItem != null && myRMBItem.NewsStory != null)
				AlertsManager.Instance.DisplayNewsStory(myRMBItem.NewsStory);
			myRMBItem = null;
		}

		/// <summary>
		/// Leaving clears the press, the hover and the recorded button, so a release elsewhere does
		/// not click.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			myLastButton = MouseButtons.None;
			myActiveItem = null;
			myHoverItem = null;
			if(this.Cursor == Cursors.Hand)
				this.Cursor = Cursors.Default;
			this.Invalidate();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// One wheel notch is 120. Wheel up gives a negative step, toward the newest entries.
			// Example: Delta -240 gives 2 items down, clamped so top plus visible items stays at
			// most Count.
			int	rmw = -e.Delta / 120;
			if(rmw < 0 && myTopIndex > 0)
			{
				myTopIndex += rmw;
				if(myTopIndex < 0)
					myTopIndex = 0;
				Invalidate();
				// A synthetic mouse move refreshes hover and cursor for whatever now lies under
				// the pointer.
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, PointToClient(MousePosition).X, PointToClient(MousePosition).Y, 0));
			}
			else	if(rmw > 0 && (myTopIndex + myVisibleItems) < myItems.Count)
			{
				myTopIndex += rmw;
				if(myTopIndex + myVisibleItems > myItems.Count)
					myTopIndex = myItems.Count - myVisibleItems;
				Invalidate();
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, PointToClient(MousePosition).X, PointToClient(MousePosition).Y, 0));
			}
		}

		protected override bool IsInputKey(Keys k)
		{
			// These keys normally drive focus navigation; claiming them sends them to OnKeyDown.
			return base.IsInputKey (k) || k == Keys.Up || k == Keys.Down || k == Keys.PageUp || k == Keys.PageDown || k == Keys.Home;
		}

		/// <summary>
		/// Each key moves myTopIndex by one item or by myVisibleItems, clamped to 0 through Count
		/// minus myVisibleItems. Example: Count 20, 6 visible, top 10, PageDown gives 16, which is
		/// clamped to 14.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			if(e.KeyCode == Keys.Home && myTopIndex != 0)
			{
				myTopIndex = 0;
				Invalidate();
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, PointToClient(MousePosition).X, PointToClient(MousePosition).Y, 0));
			}
			else	if(e.KeyCode == Keys.Down && (myTopIndex + myVisibleItems) < myItems.Count)
			{
				++myTopIndex;
				if(myTopIndex + myVisibleItems > myItems.Count)
					myTopIndex = myItems.Count - myVisibleItems;
				Invalidate();
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, PointToClient(MousePosition).X, PointToClient(MousePosition).Y, 0));
			}
			else	if(e.KeyCode == Keys.Up && myTopIndex > 0)
			{
				--myTopIndex;
				if(myTopIndex < 0)
					myTopIndex = 0;
				Invalidate();
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, PointToClient(MousePosition).X, PointToClient(MousePosition).Y, 0));
			}
			else	if(e.KeyCode == Keys.PageDown && (myTopIndex + myVisibleItems) < myItems.Count)
			{
				myTopIndex += myVisibleItems;
				if(myTopIndex + myVisibleItems > myItems.Count)
					myTopIndex = myItems.Count - myVisibleItems;
				Invalidate();
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, PointToClient(MousePosition).X, PointToClient(MousePosition).Y, 0));
			}
			else	if(e.KeyCode == Keys.PageUp && myTopIndex > 0)
			{
				myTopIndex -= myVisibleItems;
				if(myTopIndex < 0)
					myTopIndex = 0;
				Invalidate();
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, PointToClient(MousePosition).X, PointToClient(MousePosition).Y, 0));
			}
		}

		#endregion
	}
}
