/*
 * A drop-down list of line widths, each shown as a line drawn at that width, with an optional "n
 * pt" legend to its left. The widths come from a constructor or the LineWidths setter, and each
 * setter or constructor re-measures the widest legend. OnDrawItem passes that width, the font and
 * the dotted flag to each item's Draw. The legend width keeps every line starting at the same x.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace UtilityLibrary
{
	/// <summary>
	/// A combo box that enables selection of line width.
	/// </summary>
	public class LineWidthCombo : ComboBox
	{
		/// <summary>
		/// When set, every line is drawn with a dot dash style.
		/// </summary>
		private bool myDotted;
		/// <summary>
		/// Pixel width of the widest legend string in the current font; kept up to date by
		/// CalcMaxLegendWidth.
		/// </summary>
		private int myMaxLegendWidth;
		private bool myShowLegend = true;

		public LineWidthCombo() : base ()
		{
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			this.DrawMode = DrawMode.OwnerDrawFixed;
		    // The default list holds the whole widths 0 through 6.
		    for (int i = 0; i <= 6; i++)
			{
                Items.Add(new LineWidthItem(i));
			}
			CalcMaxLegendWidth();
		}
		public LineWidthCombo(float[] acceptableWidths) : base ()
		{
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			this.DrawMode = DrawMode.OwnerDrawFixed;
			foreach (float width in acceptableWidths)
				Items.Add(new LineWidthItem(width));
			CalcMaxLegendWidth();
		}
		public float[] LineWidths
		{
			get
			{
				float[] widths = new float[Items.Count];
				for (int i = 0; i < widths.Length; i++)
				{
					LineWidthItem element = (LineWidthItem) Items[i];
					widths[i] = element.LineWidth;
				}
				return widths;
			}
			set
			{
				// Replacing the list drops the old items, and with them the current selection.
				Items.Clear();
				foreach (float width in value)
					Items.Add(new LineWidthItem(width));
				CalcMaxLegendWidth();
			}
		}

		public LineWidthCombo(float[] acceptableWidths, bool dotted) : base ()
		{
			myDotted = dotted;
			this.DropDownStyle = ComboBoxStyle.DropDownList;
			this.DrawMode = DrawMode.OwnerDrawFixed;
			foreach (float width in acceptableWidths)
				Items.Add(new LineWidthItem(width));
			CalcMaxLegendWidth();
		}
		public float SelectedWidth
		{
			get
			{
				return ((LineWidthItem) Items[SelectedIndex]).LineWidth;
			}
			set
			{
				foreach (object o in Items)
				{
					// Exact float equality, so the value must match a stored width precisely or
					// the selection stays as it was.
					if (((LineWidthItem) o).LineWidth == value)
					{
						SelectedItem = o;
						break;
					}
				}
			}
		}

		[System.ComponentModel.Category("Appearance"),
		System.ComponentModel.DefaultValue(true)]
		public bool ShowLegend
		{
			get {return myShowLegend;}
			set {myShowLegend = value;}
		}

		protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
		{
			base.OnDrawItem (e);
			if (e.Index < 0)
				return;

			Graphics g = e.Graphics;
			LineWidthItem item = (LineWidthItem) Items[e.Index];
			item.Draw(g, Font, e.Bounds, e.State, ShowLegend, myMaxLegendWidth, myDotted);
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			// Legend text size depends on the font, so the stored maximum is recomputed on every
			// font change.
			CalcMaxLegendWidth();
		}

		private void CalcMaxLegendWidth()
		{
			myMaxLegendWidth = 0;
			using (Graphics g = CreateGraphics())
			{
				foreach (LineWidthItem ws in Items)
				{
				    // Builds the same text as the legend drawn by DrawItemInternal: the whole
				    // part, "½" when there is any fraction, then " pt". For example, 2.5 gives "2½
				    // pt". Both places must stay in step, or the lines will not line up.
				    string widthString = ((int)ws.LineWidth).ToString();
                    if ((int)ws.LineWidth < ws.LineWidth)
                        widthString += "½";
                    widthString += " pt";
					int width = g.MeasureString(widthString, Font).ToSize().Width;
					if (width > myMaxLegendWidth)
						myMaxLegendWidth = width;
				}
			}
		}

		public bool Dotted
		{
			get {return myDotted;}
			set {myDotted = value;}
		}

		public class LineWidthItem
		{
			private readonly float myLineWidth = 1.0f;
			public LineWidthItem(float lineWidth)
			{
				this.myLineWidth = lineWidth;
			}
			public float LineWidth
			{
				get {return myLineWidth;}
			}

			public void Draw(Graphics g, Font font, Rectangle bounds, DrawItemState state,
				bool showLegend, int maxLegendTextWidth, bool dotted)
			{
				// Draws with no horizontal shift.
				Draw(g, font, bounds, state, showLegend, maxLegendTextWidth, dotted, 0);
			}
			public void Draw(Graphics g, Font font, Rectangle bounds, DrawItemState state,
				bool showLegend, int maxLegendTextWidth, bool dotted, int xdisplacement)
			{
				if ((state & DrawItemState.Selected) == 0)
					DrawItemInternal(g, font, Color.Black, SystemColors.Window, bounds, 
						showLegend, maxLegendTextWidth, dotted, xdisplacement);
				else
					DrawItemInternal(g, font, SystemColors.HighlightText, SystemColors.Highlight, bounds, 
						showLegend, maxLegendTextWidth, dotted, xdisplacement);
			}
		    private void DrawItemInternal(Graphics g, Font font, Color penColor, Color backColor, Rectangle bounds,
				bool showLegend, int maxLegendTextWidth, bool dotted, int xdisplacement)
			{
			// Clear the item.
		    using (Brush backBrush = new SolidBrush(backColor))
		        g.FillRectangle(backBrush, bounds);


			// Move over to accomodate for horizontal scrolling
				bounds.X += xdisplacement;
		    // Shifts the drawing area right by the scroll offset, while the background fill above
		    // still covers the full bounds.
		    bounds.Width -= xdisplacement;

				// A width of -1 marks an item that shows the word "Automatic" instead of a line.
				if (myLineWidth == -1f)
				{
				// Draw the automatic text
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Center;
					using (Brush pen = new SolidBrush(penColor))
					{
						// Get a small text area height
						int height = g.MeasureString("H", font).ToSize().Height;
						// Moves the text box down so a single text line sits at the bottom of the
						// item.
						bounds.Y += bounds.Height - height;
						g.DrawString("Automatic", font, pen, bounds, format);
					}
				}
				else
				{
					// Draw the legend
					if (showLegend)
					{
					  string widthString = ((int)myLineWidth).ToString();
                      if (myLineWidth > (int)myLineWidth)
                          widthString += "½";
					  widthString += " pt";
						Size textSize = g.MeasureString(widthString, font).ToSize();
						using (Brush pen = new SolidBrush(penColor))
							g.DrawString(widthString, font, pen, bounds.Left, bounds.Top + (bounds.Height - textSize.Height) / 2);
						// Skips past the widest legend, less half the height, because the line
						// adds half the height back at its start. With a maximum legend of 30 and
						// a height of 16, the line begins 30 pixels from the left edge.
						bounds.X += maxLegendTextWidth - bounds.Height / 2;
						bounds.Width -= maxLegendTextWidth - bounds.Height / 2;
					}

					// Draw the line
					using (Pen pen = new Pen(penColor, myLineWidth))
					{
						// Dotted applies to every item and replaces the default solid style.
						if (dotted)
							pen.DashStyle = DashStyle.Dot;
						g.DrawLine(pen, bounds.Left + bounds.Height / 2,
							bounds.Top + bounds.Height / 2,
							bounds.Right - bounds.Height / 2,
							bounds.Top + bounds.Height / 2);
					}
				}
			}

		}
	}
}
