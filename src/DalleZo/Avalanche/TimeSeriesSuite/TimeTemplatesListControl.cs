/*
 * Shows time templates as a two-level tree with a column header above it. Each top-level node's
 * Tag is a TimeTemplate, and each child node's Tag is one of that template's entries. The tree's
 * owner-draw handler paints every row into the header's current column widths. The public add,
 * remove and replace methods find nodes by comparing Tag references and then move the selection.
 * Each selection change that is not caused by expanding or collapsing raises
 * SelectedTTEntryChanged. The control owns a bold font that is rebuilt when its font changes and
 * released on dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using DalleZo.Avalanche.Header;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	public class TimeTemplatesListControl: UserControl
	{
		private System.ComponentModel.Container components;
		private Hashtable myExpandedTimeTemplates = new Hashtable();
		private ArrayList myTemplates = new ArrayList();
		private Panel myBackgroundPanel;
		private HeaderControl myHeaderControl;
		private TreeViewEx myTreeView;
		private Font myBoldFont;
		/// <summary>
		/// Last tree client width seen after an expand or collapse; it lets the tree be fully
		/// repainted only when that width has changed.
		/// </summary>
		private int myTVClientWidth;

		public TimeTemplatesListControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Template names are drawn in this font; OnFontChanged and Dispose release it.
			myBoldFont = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
			this.SuspendLayout();
			
			myBackgroundPanel = new Panel();
			myBackgroundPanel.Dock = DockStyle.Fill;
			myBackgroundPanel.BorderStyle = BorderStyle.Fixed3D;
			this.Controls.Add(myBackgroundPanel);

			myHeaderControl = new HeaderControl();
			myHeaderControl.UseUndoBuffer = false;
			// Painting reads these columns by position: name, interval, start time, end time.
			myHeaderControl.Items.Add(new HeaderItem("Name", EHorAlign.Left, 20.0, false));
			myHeaderControl.Items.Add(new HeaderItem("Interval", EHorAlign.Left, 10.0, false));
			myHeaderControl.Items.Add(new HeaderItem("Start Time", EHorAlign.Left, 10.0, false));
			myHeaderControl.Items.Add(new HeaderItem("End Time", EHorAlign.Left, 10.0, false));
			// Moving is turned off because the paint code assumes this fixed column order.
			myHeaderControl.MovingEnabled = false;
			myHeaderControl.ColumnsChanged += new ColumnsChangedType(this.OnHeaderControlColumnsChanged);
			myHeaderControl.Location = new Point(0, 0);
			myBackgroundPanel.Controls.Add(myHeaderControl);

			myTreeView = new TreeViewEx();
			myTreeView.FullRowSelect = true;
			myTreeView.HideSelection = false;
			myTreeView.MouseDown += new MouseEventHandler(this.OnTreeView_MouseDown);
			// Rows carry no text of their own; this handler draws all the content from each node's
			// Tag.
			myTreeView.PaintTreeNode += new PaintTreeNodeDelegate(this.OnTreeView_PaintTreeNode);
			myTreeView.BorderStyle = BorderStyle.None;
			myTreeView.AfterSelect += new TreeViewEventHandler(this.OnTreeView_AfterSelect);
			myTreeView.AfterExpand += new TreeViewEventHandler(this.OnTreeView_AfterExpandCollapse);
			myTreeView.AfterCollapse += new TreeViewEventHandler(this.OnTreeView_AfterExpandCollapse);
			myBackgroundPanel.Controls.Add(myTreeView);
			
			// The panel fills the control; its layout handler puts the header on top and the tree
			// below it.
			myBackgroundPanel.Layout += new LayoutEventHandler(this.OnBackgroundPanel_Layout);
			
			this.ResumeLayout();
		}

		public event SelectedTTEntryChangedDelegate SelectedTTEntryChanged;

		public TimeTemplate SelectedTemplate
		{
			get 
			{
				if (myTreeView.SelectedNode == null)
					return null;

				// An entry row gets its template from its parent, because entries are only ever
				// direct children of template nodes.
				if (myTreeView.SelectedNode.Tag is TimeTemplate)
					return myTreeView.SelectedNode.Tag as TimeTemplate;
				else
					return myTreeView.SelectedNode.Parent.Tag as TimeTemplate;
			}
		}

		public TimeTemplateEntry SelectedTemplateEntry
		{
			get 
			{
				if (myTreeView.SelectedNode == null)
					return null;

				if (myTreeView.SelectedNode.Tag is TimeTemplate)
					return null;
				else
					return myTreeView.SelectedNode.Tag as TimeTemplateEntry;
			}
		}

		/// <summary>
		/// Child nodes are built from tt.Entries only at this point, so later entry changes must go
		/// through AddTemplateEntry, ReplaceTemplateEntry or RemoveTemplateEntry.
		/// </summary>
		public void AddTemplate(TimeTemplate tt, bool selectAfterAdd)
		{
			myTemplates.Add(tt);
			TreeNode tempNode = new TreeNode(tt.Name);
			tempNode.Tag = tt;
			for (int i = 0; i < tt.EntriesCount; i++)
			{
				TreeNode tempNode2 = new TreeNode();
				tempNode2.Tag = tt.Entries[i];
				tempNode.Nodes.Add(tempNode2);
			}
			myTreeView.Nodes.Add(tempNode);
			if (selectAfterAdd)
				myTreeView.SelectedNode = tempNode;
		}

		public bool RemoveTemplate(TimeTemplate tt)
		{
			foreach (TreeNode tn in myTreeView.Nodes)
			{ 
				// Tags are compared by reference, and only the first matching node is removed.
				// Returning right away means the loop never continues over the collection after it
				// has changed.
				if (tn.Tag == tt)
				{
					myTreeView.Nodes.Remove(tn);
					return true;
				}
			}
			return false;
		}

		public bool RemoveTemplateEntry(TimeTemplate tt, TimeTemplateEntry te)
		{
			foreach (TreeNode tn in myTreeView.Nodes)
			{ 
				if (tn.Tag == tt)
				{
					foreach (TreeNode tn2 in tn.Nodes)
					{
						if (tn2.Tag == te)
						{
							myTreeView.Nodes.Remove(tn2);
							// Setting SelectedNode from code raises AfterSelect with an Unknown
							// action, so listeners get this template with a null entry.
							myTreeView.SelectedNode = tn;
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool AddTemplateEntry(TimeTemplate tt, TimeTemplateEntry te)
		{
			foreach (TreeNode tn in myTreeView.Nodes)
			{ 
				if (tn.Tag == tt)
				{
					TreeNode tempNode = new TreeNode();
					tempNode.Tag = te;
					tn.Nodes.Add(tempNode);
					// Selecting the new node raises SelectedTTEntryChanged. Refresh repaints
					// straight away, because the node has no text that would trigger a redraw.
					myTreeView.SelectedNode = tempNode;
					myTreeView.Refresh();
					return true;
				}
			}
			return false;
		}

		public bool ReplaceTemplateEntry(TimeTemplate tt, TimeTemplateEntry oldTe, TimeTemplateEntry newTe)
		{
			foreach (TreeNode tn in myTreeView.Nodes)
			{ 
				if (tn.Tag == tt)
				{
					foreach (TreeNode tn2 in tn.Nodes)
					{
						if (tn2.Tag == oldTe)
						{
							// Swapping only the Tag keeps the node's position and selection state.
							// Since no node property visible to the tree changes, Refresh is
							// needed to redraw the new values.
							tn2.Tag = newTe;
							myTreeView.SelectedNode = tn2;
							myTreeView.Refresh();
							return true;
						}
					}
				}
			}
			return false;
		}

		private void OnBackgroundPanel_Layout(object sender, LayoutEventArgs e)
		{
			myHeaderControl.Bounds = new Rectangle(0, 0, myBackgroundPanel.ClientSize.Width, myHeaderControl.RecommendedHeight);
			// The tree fills the space left below the header. For example, with a panel client
			// area of 300x200 and a header height of 20, the tree gets (0, 20, 300, 180).
			myTreeView.Bounds = new Rectangle(0, myHeaderControl.Bottom, myBackgroundPanel.ClientSize.Width, myBackgroundPanel.ClientSize.Height-myHeaderControl.Bottom);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			if (myBoldFont != null)
				myBoldFont.Dispose();
			myBoldFont = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
			// The old bold font is disposed before it is replaced; Invalidate repaints with the
			// new fonts.
			this.Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				if (myBoldFont != null)
				{
					myBoldFont.Dispose();
					myBoldFont = null;
				}
			}
			base.Dispose(disposing);
		}

		private void OnTreeView_PaintTreeNode(TreeNode tNode, Graphics g, bool hasFocus)
		{
			Brush bgBrush = SystemBrushes.Window;
			Brush pBrush = SystemBrushes.WindowText;
			if (hasFocus || tNode.IsSelected)
			{
				bgBrush = SystemBrushes.Highlight;
				pBrush = SystemBrushes.HighlightText;
			}
			Rectangle r = tNode.Bounds;
			Size tvSize = myTreeView.ClientSize;
			// The row rectangle is stretched to the tree's right edge, so the highlight covers the
			// whole row and not just the node's own bounds.
			r.Width = tvSize.Width - r.Left;
			
			Rectangle tempRect = new Rectangle(r.Left, r.Top, r.Width+1, r.Height+1);

			g.FillRectangle(bgBrush, tempRect);
			int[] widths = myHeaderControl.ColumnsWidths;
			if (tNode.Tag is TimeTemplate)
			{
				TimeTemplate tt = tNode.Tag as TimeTemplate;
				g.DrawString(tt.Name, myBoldFont, pBrush, r);
			}
			else if (tNode.Tag is TimeTemplateEntry)
			{
				TimeTemplateEntry tte = tNode.Tag as TimeTemplateEntry;
				Rectangle subRect = r;
				// Column widths are used as pixel offsets from the tree's left edge, so the
				// interval column starts where the name column ends.
				subRect.X = widths[0];
				subRect.Width = widths[1];
				// An interval of zero shows "I-Default", and positive values show as numbers. The
				// switch names -1 to -4; any other negative value draws nothing in this column.
				if (tte.Interval >= 0)
				{
					g.DrawString(tte.Interval == 0 ? "I-Default" : tte.Interval.ToString(), this.Font, pBrush, subRect);
				}
				else
				{
					switch (tte.Interval)
					{
						case -4:
							g.DrawString("Tick", this.Font, pBrush, subRect); 
							break;
						case -1:
							g.DrawString("Daily", this.Font, pBrush, subRect); 
							break;
						case -2:
							g.DrawString("Weekly", this.Font, pBrush, subRect); 
							break;
						case -3:
							g.DrawString("Monthly", this.Font, pBrush, subRect); 
							break;
					}
				}

				StringFormat farFormat = new StringFormat();
				farFormat.Alignment = StringAlignment.Far;
				StringFormat centerFormat = new StringFormat();
				centerFormat.Alignment = StringAlignment.Center;

				// Start and end columns are drawn only for non-negative intervals.
				if (tte.Interval >= 0)
				{
					subRect.X += widths[1];
					subRect.Width = widths[2]; 
					// StartTime is split as hours and minutes; for example, 570 gives 570/60 = 9
					// and 570%60 = 30, which is drawn as "9:30", right-aligned.
					if (tte.AutoSessions == EAutoSessions.EASNone)
						g.DrawString((tte.StartTime/60).ToString()+":"+(tte.StartTime%60).ToString("00"), this.Font, pBrush, subRect, farFormat);
					else
					{
						// Any AutoSessions value other than None, FirstSession or AllSessions is
						// drawn as "All Data".
						if (tte.AutoSessions == EAutoSessions.EASFirstSession)
							g.DrawString("Auto First", this.Font, pBrush, subRect, centerFormat);
						else if (tte.AutoSessions == EAutoSessions.EASAllSessions)
							g.DrawString("Auto", this.Font, pBrush, subRect, centerFormat);
						else 
							g.DrawString("All Data", this.Font, pBrush, subRect, centerFormat);
					}

					subRect.X += widths[2];
					subRect.Width = widths[3]; 
					// The last column is cut at the client edge. For example, with a client width
					// of 250, a left edge of 200 and a column width of 80, the width becomes 50.
					if (subRect.Right > myTreeView.ClientSize.Width)
					{
						subRect.Width = myTreeView.ClientSize.Width - subRect.Left;
					}
					if (tte.AutoSessions == EAutoSessions.EASNone)
						g.DrawString((tte.EndTime/60).ToString()+":"+(tte.EndTime%60).ToString("00"), this.Font, pBrush, subRect, farFormat);
					else
					{
						if (tte.AutoSessions == EAutoSessions.EASFirstSession)
							g.DrawString("Auto First", this.Font, pBrush, subRect, centerFormat);
						else if (tte.AutoSessions == EAutoSessions.EASAllSessions)
							g.DrawString("Auto", this.Font, pBrush, subRect, centerFormat);
						else 
							g.DrawString("All Data", this.Font, pBrush, subRect, centerFormat);
					}
				}
			}
			// The focus rectangle is drawn around the stretched full-row rectangle.
			if (hasFocus)
				ControlPaint.DrawFocusRectangle(g, r);				
		}

		private void OnHeaderControlColumnsChanged(int parentColumn, int fromColumn)
		{
			myTreeView.Refresh();
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		private void OnTreeView_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;
			// A left click anywhere on a row's line selects that node and scrolls it into view.
			TreeNode tn = myTreeView.GetNodeAt(e.X, e.Y);
			if (tn != null)
			{
				myTreeView.SelectedNode = tn;
				tn.EnsureVisible();
			}
		}

		private void OnTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Unknown covers selections made from code, so this control's own methods also raise
			// the event. Expand and collapse actions are left out.
			if (e.Action == TreeViewAction.Unknown || 
				e.Action == TreeViewAction.ByKeyboard ||
				e.Action == TreeViewAction.ByMouse)
			{
				if (SelectedTTEntryChanged != null)
				{
					if (e.Node.Tag is TimeTemplate)
						SelectedTTEntryChanged(e.Node.Tag as TimeTemplate, null);
					else
						SelectedTTEntryChanged(e.Node.Parent.Tag as TimeTemplate, e.Node.Tag as TimeTemplateEntry);
				}
			}
		}

		private void OnTreeView_AfterExpandCollapse(object sender, TreeViewEventArgs e)
		{
			// Expanding or collapsing can change the client width, for example when a scroll bar
			// appears or goes away. Rows are painted to that width, so the whole tree is redrawn
			// only when the width has actually changed.
			if (myTVClientWidth != myTreeView.ClientSize.Width)
			{
				myTVClientWidth = myTreeView.ClientSize.Width;
				myTreeView.Invalidate();
			}
		}
	}
}
