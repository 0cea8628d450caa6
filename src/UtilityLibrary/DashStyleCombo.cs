/*
 * A drop-down list of five fixed line dash styles, each drawn as a sample line instead of text.
 * The combo is owner-drawn, so every visible item is painted by OnDrawItem through the private
 * item class's Draw. SelectedStyle maps between the current item and its DashStyle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace UtilityLibrary
{
	/// <summary>
	/// A combo box that enables selection of a line dash style.
	/// </summary>
	public class DashStyleCombo : ComboBox
	{
		public DashStyleCombo()
		{
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			// OwnerDrawFixed is what routes item painting to OnDrawItem; without it the items
			// would show as their ToString text.
			this.DrawMode = DrawMode.OwnerDrawFixed;
			Items.Add(new DashStyleItem(DashStyle.Solid));
			Items.Add(new DashStyleItem(DashStyle.Dash));
			Items.Add(new DashStyleItem(DashStyle.DashDot));
			Items.Add(new DashStyleItem(DashStyle.DashDotDot));
			Items.Add(new DashStyleItem(DashStyle.Dot));
		}

		public DashStyle SelectedStyle
		{
			get
			{
				// Needs a current selection, because SelectedIndex is used directly as the Items
				// index.
				return ((DashStyleItem) Items[SelectedIndex]).DashStyle;
			}
			set
			{
				// Linear search for the matching item; if no item has the given style, the
				// selection is left unchanged.
				foreach (object o in Items)
				{
					if (((DashStyleItem) o).DashStyle == value)
					{
						SelectedItem = o;
						break;
					}
				}
			}
		}

		protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
		{
			base.OnDrawItem (e);

			// The control can ask to draw with an index of -1 when there is no item to paint, so
			// nothing is drawn.
			if (e.Index < 0)
				return;

			Graphics g = e.Graphics;
			DashStyleItem item = (DashStyleItem) Items[e.Index];
			item.Draw(g, e.Bounds, e.State);
		}

		private class DashStyleItem
		{
			private readonly DashStyle myStyle;
			public DashStyleItem(DashStyle style)
			{
				this.myStyle = style;
			}
			public DashStyle DashStyle
			{
				get {return myStyle;}
			}

			public void Draw(Graphics g, Rectangle bounds, DrawItemState state)
			{
				// Unselected items get a black pen on the window colour, and selected ones get
				// highlight colours.
				if ((state & DrawItemState.Selected) == 0)
					using (Pen pen = new Pen(Brushes.Black, 2.0f))
					{
        
						// Clear the item.
						g.FillRectangle(SystemBrushes.Window, bounds);
						pen.DashStyle = myStyle;
						// The line is inset by half the item height at each end and centred
						// vertically; for bounds of 100×16 at the origin it runs from (8,8) to
						// (92,8).
						g.DrawLine(pen, bounds.Left + bounds.Height / 2,
							bounds.Top + bounds.Height / 2,
							bounds.Right - bounds.Height / 2,
							bounds.Top + bounds.Height / 2);
					}
				else
					using (Pen pen = new Pen(SystemBrushes.HighlightText, 2.0f))
					{

						// Clear the item.
						g.FillRectangle(SystemBrushes.Highlight, bounds);

						pen.DashStyle = myStyle;
						g.DrawLine(pen, bounds.Left + bounds.Height / 2,
							bounds.Top + bounds.Height / 2,
							bounds.Right - bounds.Height / 2,
							bounds.Top + bounds.Height / 2);
					}
			}
		}
	}
}
