// Stand-in for the Crownwood Magic TabControl, built over the WinForms TabControl: selection
// events, a close glyph on the selected tab, dragging a tab to another place, in-place editing of
// a tab's title, and hiding the tab strip.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.Magic.Controls
{
	/// <summary>
	/// A tab control whose pages are Crownwood.Magic.Controls.TabPage.
	/// </summary>
	public class TabControl: System.Windows.Forms.TabControl
	{
		public delegate void DoubleClickTabHandler(TabControl sender, TabPage page);
		public delegate void TabPageIPEHandler(TabControl sender, TabPage page);
		public delegate void TabPageIPERenamedHandler(TabControl sender, TabPage page, string oldName);

		/// <summary>The selected page changed.</summary>
		public event EventHandler SelectionChanged;
		/// <summary>The close glyph of the selected tab was clicked; the owner closes the page.</summary>
		public event EventHandler ClosePressed;
		/// <summary>A tab was double-clicked.</summary>
		public event DoubleClickTabHandler DoubleClickTab;
		/// <summary>A tab was dragged onto another tab and moved there (from index, to index).</summary>
		public event TwoPagesEvent PageDragEnd;
		public event TabPageIPEHandler TabPageIPEStarted;
		public event TabPageIPEHandler TabPageIPECanceled;
		public event TabPageIPERenamedHandler TabPageIPERenamed;

		private const int CloseGlyphSize = 8;

		private readonly Crownwood.Magic.Controls.TabPageCollection myPages;
		private bool myShowClose;
		private bool myShowArrows = true;
		private bool myShrinkPagesToFit = true;
		private bool myPageDragEnabled;
		private bool myHideTabsAlways;
		private int myDragFrom = -1;
		private bool myMoving;
		private TextBox myEditBox;
		private TabPage myEditPage;

		public TabControl()
		{
			myPages = new Crownwood.Magic.Controls.TabPageCollection(base.TabPages);
			DrawMode = TabDrawMode.OwnerDrawFixed;
		}

		#region Pages and selection

		public new Crownwood.Magic.Controls.TabPageCollection TabPages
		{
			get { return myPages; }
		}

		public new TabPage SelectedTab
		{
			get { return (TabPage)base.SelectedTab; }
			set { SelectedIndex = myPages.IndexOf(value); }
		}

		/// <summary>
		/// The WinForms strip raises no SelectedIndexChanged for a selection made before its handle
		/// exists; SelectionChanged is raised for it here, as for any other.
		/// </summary>
		public new int SelectedIndex
		{
			get { return base.SelectedIndex; }
			set
			{
				bool unseen = !IsHandleCreated && value != base.SelectedIndex;
				base.SelectedIndex = value;
				if (unseen)
					OnSelectedIndexChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// The first page is selected as it is added, with or without a handle.
		/// </summary>
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			if (SelectedIndex < 0)
				SelectedIndex = 0;
		}

		/// <summary>
		/// Moves the page at index from to index to; the selected page stays selected, and no
		/// SelectionChanged is raised for the move.
		/// </summary>
		public void MoveTab(int from, int to)
		{
			if (from == to)
				return;
			TabPage selected = SelectedTab;
			TabPage page = myPages[from];
			myMoving = true;
			try
			{
				SuspendLayout();
				base.TabPages.RemoveAt(from);
				base.TabPages.Insert(to, page);
				if (selected != null)
					base.SelectedTab = selected;
				ResumeLayout();
			}
			finally
			{
				myMoving = false;
			}
		}

		/// <summary>
		/// Brings the page's tab into view. The WinForms strip scrolls the selected tab into view
		/// itself, so only selection is needed.
		/// </summary>
		public void MakePageVisible(TabPage page)
		{
			if (SelectedTab != page)
				SelectedTab = page;
		}

		public void MakePageVisible(int index)
		{
			MakePageVisible(myPages[index]);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (SelectionChanged != null && !myMoving)
				SelectionChanged(this, e);
			Invalidate();
		}

		#endregion

		#region Appearance

		public bool ShowClose
		{
			get { return myShowClose; }
			set { myShowClose = value; Invalidate(); }
		}

		/// <summary>
		/// Scroll arrows when the tabs do not fit (one line of tabs); off, the tabs wrap onto rows.
		/// </summary>
		public bool ShowArrows
		{
			get { return myShowArrows; }
			set { myShowArrows = value; Multiline = !value; }
		}

		/// <summary>
		/// Kept for the callers; the WinForms strip sizes its tabs to their titles.
		/// </summary>
		public bool ShrinkPagesToFit
		{
			get { return myShrinkPagesToFit; }
			set { myShrinkPagesToFit = value; }
		}

		public bool PageDragEnabled
		{
			get { return myPageDragEnabled; }
			set { myPageDragEnabled = value; }
		}

		/// <summary>
		/// Hides the tab strip, leaving only the selected page's area.
		/// </summary>
		public bool HideTabsAlways
		{
			get { return myHideTabsAlways; }
			set
			{
				myHideTabsAlways = value;
				Appearance = value ? TabAppearance.FlatButtons : TabAppearance.Normal;
				SizeMode = value ? TabSizeMode.Fixed : TabSizeMode.Normal;
				ItemSize = value ? new Size(0, 1) : Size.Empty;
				Invalidate();
			}
		}

		private Rectangle CloseGlyphRect(int index)
		{
			Rectangle tab = GetTabRect(index);
			return new Rectangle(tab.Right - CloseGlyphSize - 4, tab.Top + (tab.Height - CloseGlyphSize) / 2, CloseGlyphSize, CloseGlyphSize);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);
			if (myHideTabsAlways || e.Index < 0 || e.Index >= myPages.Count)
				return;
			Rectangle bounds = e.Bounds;
			bool withClose = myShowClose && e.Index == SelectedIndex;
			if (withClose)
				bounds.Width -= CloseGlyphSize + 4;
			TextRenderer.DrawText(e.Graphics, myPages[e.Index].Title, Font, bounds, ForeColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			if (withClose)
			{
				Rectangle glyph = CloseGlyphRect(e.Index);
				using (Pen pen = new Pen(ForeColor))
				{
					e.Graphics.DrawLine(pen, glyph.Left, glyph.Top, glyph.Right, glyph.Bottom);
					e.Graphics.DrawLine(pen, glyph.Left, glyph.Bottom, glyph.Right, glyph.Top);
				}
			}
		}

		#endregion

		#region Mouse

		private int TabIndexAt(Point point)
		{
			for (int i = 0; i < myPages.Count; ++i)
			{
				if (GetTabRect(i).Contains(point))
					return i;
			}
			return -1;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			myDragFrom = e.Button == MouseButtons.Left ? TabIndexAt(e.Location) : -1;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			int from = myDragFrom;
			myDragFrom = -1;
			if (e.Button == MouseButtons.Left && from >= 0)
			{
				int to = TabIndexAt(e.Location);
				if (myShowClose && to == from && from == SelectedIndex && CloseGlyphRect(from).Contains(e.Location))
				{
					if (ClosePressed != null)
						ClosePressed(this, EventArgs.Empty);
				}
				else if (myPageDragEnabled && to >= 0 && to != from)
				{
					MoveTab(from, to);
					if (PageDragEnd != null)
						PageDragEnd(this, from, to);
				}
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			int index = TabIndexAt(e.Location);
			if (index >= 0 && DoubleClickTab != null)
				DoubleClickTab(this, myPages[index]);
		}

		#endregion

		#region In-place editing of titles

		public bool InPlaceEditingActive
		{
			get { return myEditBox != null; }
		}

		/// <summary>
		/// Opens an edit box over the tab at index. Enter renames the page and raises
		/// TabPageIPERenamed with the old title; Escape or leaving the box cancels.
		/// </summary>
		public void InPlaceEditTitle(int index)
		{
			if (myEditBox != null || index < 0 || index >= myPages.Count)
				return;
			myEditPage = myPages[index];
			Rectangle tab = GetTabRect(index);
			myEditBox = new TextBox();
			myEditBox.Text = myEditPage.Title;
			myEditBox.Bounds = new Rectangle(Left + tab.Left, Top + tab.Top, Math.Max(tab.Width, 80), tab.Height);
			myEditBox.KeyDown += OnEditBoxKeyDown;
			myEditBox.LostFocus += delegate { CancelIPE(); };
			Control host = Parent != null ? Parent : this;
			if (host == this)
				myEditBox.Location = tab.Location;
			host.Controls.Add(myEditBox);
			myEditBox.BringToFront();
			myEditBox.SelectAll();
			myEditBox.Focus();
			if (TabPageIPEStarted != null)
				TabPageIPEStarted(this, myEditPage);
		}

		/// <summary>
		/// Closes the edit box without renaming.
		/// </summary>
		public void CancelIPE()
		{
			TabPage page = CloseEditBox();
			if (page != null && TabPageIPECanceled != null)
				TabPageIPECanceled(this, page);
		}

		private void OnEditBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				CancelIPE();
			}
			else if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				string newTitle = myEditBox.Text;
				TabPage page = CloseEditBox();
				string oldTitle = page.Title;
				page.Title = newTitle;
				if (TabPageIPERenamed != null)
					TabPageIPERenamed(this, page, oldTitle);
			}
		}

		private TabPage CloseEditBox()
		{
			if (myEditBox == null)
				return null;
			TextBox box = myEditBox;
			TabPage page = myEditPage;
			myEditBox = null;
			myEditPage = null;
			if (box.Parent != null)
				box.Parent.Controls.Remove(box);
			box.Dispose();
			return page;
		}

		#endregion
	}
}
