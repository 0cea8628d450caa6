/*
 * Base for chart child controls that paint themselves double-buffered and forward keyboard and
 * mouse input to the chart context's active tool, when one is set. Mouse moves and entries also
 * let that tool choose the cursor, and a click takes focus. A release inside the client area makes
 * the control the selected object, and a right-button release opens the context menu the context
 * supplies for it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	public class ChartControlBase : Control
	{
		protected IChartContext myChartContext;

		public ChartControlBase(IChartContext chartContext)
		{
			if (chartContext == null)
			{
				throw new ChartException("Valid ChartContext expected");
			}
			myChartContext = chartContext;
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw| ControlStyles.Selectable|
				ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		///<summary>When overrided it updates internal control structures and call Refresh() to show changes</summary>
		public virtual void DoLayout()
		{
		}

		#region Overrides

		/// <summary>
		/// Reporting arrows and Delete as input keys keeps them from being used for focus
		/// navigation, so they reach OnKeyDown and the active tool.
		/// </summary>
		protected override bool IsInputKey(Keys key)
		{
			switch (key)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Delete:
					return true;
			}
			return base.IsInputKey (key);
		}
	
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			if (myChartContext.ActiveTool != null)
			{
				myChartContext.ActiveTool.OnKeyDown(e);
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress (e);
			if (myChartContext.ActiveTool != null)
			{
				myChartContext.ActiveTool.OnKeyPress(e);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
			// Taking focus on click is what lets later key presses arrive here and be forwarded to
			// the tool.
			Focus();
		}
	
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			if (myChartContext.ActiveTool != null)
			{
				myChartContext.ActiveTool.OnMouseDown(e);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			if (myChartContext.ActiveTool != null)
			{
				System.Windows.Forms.Cursor cur = myChartContext.ActiveTool.GetCursor(this, e);
				if (cur != null)
				{
					this.Cursor = cur;
				}
				else
				{
					// A null cursor from the tool resets to the default, so a cursor set for an
					// earlier tool does not linger.
					this.Cursor = System.Windows.Forms.Cursors.Default;
				}
				myChartContext.ActiveTool.OnMouseMove(e);
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			if (myChartContext.ActiveTool != null)
			{
				// No mouse arguments exist on enter, so the tool gets null; a null result leaves
				// the cursor unchanged, unlike OnMouseMove.
				System.Windows.Forms.Cursor cur = myChartContext.ActiveTool.GetCursor(this, null);
				if (cur != null)
				{
					this.Cursor = cur;
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// The point is checked because, with the mouse captured after a press here, the
			// release may land outside the control.
			if (ClientRectangle.Contains(e.X, e.Y))
			{
				myChartContext.SelectionManager.SelectedObject = this;
			}

			if (e.Button == MouseButtons.Right)
			{
				ShowContextMenu(this, this, new Point(e.X, e.Y));
			}

		}

		protected void ShowContextMenu (object sender, Control control, Point pos)
		{
			if (myChartContext == null)
			{
				return;
			}
			ContextMenu menu = myChartContext.GetContextMenuForObject(sender);
			if (menu == null)
			{
				return;
			}
			DalleZo.Windows.Forms.Utility.OneTimeContextMenuManager.Show (menu, control, pos);
		}
		#endregion

		internal virtual void DrawSelectionRectangle(Graphics g, Rectangle rect)
		{
			using (Pen selectionPen = new Pen(myChartContext.Settings.SelectedPanelHighlightColor, 5))
			{
				g.DrawRectangle(selectionPen, rect);
			}
		}
	}
}
