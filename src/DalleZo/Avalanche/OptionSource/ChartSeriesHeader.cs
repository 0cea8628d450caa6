/*
 * Draws one series' header strip with its short name, min and max values. A left press followed by
 * a move past the system drag size becomes a drag that the parent handles through start, move, end
 * and paint callbacks. The drag flag is static, so a press on any header while a drag is running
 * ends it. It also supplies the series' Y value at a given X, formatted by the Y axis formatter,
 * for the data window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Combines visual element and business logic code.
	/// </summary>
	public class ChartSeriesHeader : ChartControlBase, IChartSeriesHeader, IDataWindowDataProvider
	{

		public ChartSeriesHeader(IChartSeries chartSeries, IChartContext chartContext, IChartDnDParent chartDnDParent) : base(chartContext)
		{
			myChartSeries = chartSeries;
			myChartDnDParent = chartDnDParent;
		}

		#region Overriden methods...

		#region Dragging

		/// <summary>
		/// Static, so every header reads and writes the same flag; it stays true from StartDrag
		/// until EndDrag.
		/// </summary>
		static private bool ourDragInProgress;
		private bool myReadyForDrag;
		private Point myStartDragPosition = Point.Empty;

		/// <summary>
		/// Points sent to the parent are in parent coordinates, Left or Top plus the mouse offset.
		/// Base is not called, so the base class's active-tool and cursor handling does not run for
		/// headers.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (ourDragInProgress)
			{
				if (myChartDnDParent != null)
				{
					myChartDnDParent.DragOverParent(this, new Point (Left + e.X, Top + e.Y));
				}
			}
			else
			{
				if (myReadyForDrag)
				{
					// The drag starts only once the pointer has moved at least the system drag
					// size in X or Y from the press point; with a 4-pixel drag size, a 3-pixel
					// move keeps waiting.
					if (myChartDnDParent != null 
						&& (Math.Abs(myStartDragPosition.X - (Left + e.X)) >= SystemInformation.DragSize.Width || Math.Abs(myStartDragPosition.Y - (Top + e.Y)) >= SystemInformation.DragSize.Height))
					{
						myReadyForDrag = false;
						ourDragInProgress = true;
						myChartDnDParent.StartDrag(this, new Point (Left + e.X, Top + e.Y));
					}
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A press while a drag is running drops the dragged header at this point instead of
			// arming a new drag.
			if (ourDragInProgress)
			{
				ourDragInProgress = false;
				myReadyForDrag = false;
				if (myChartDnDParent != null)
				{
					myChartDnDParent.EndDrag(this, new Point (Left + e.X, Top + e.Y));
				}
			}
			else
			{
				if (e.Button ==	MouseButtons.Left)
				{
					myReadyForDrag = true;
					myStartDragPosition = new Point (Left + e.X, Top + e.Y);
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			if (e.Button == MouseButtons.Left)
			{
				if (ourDragInProgress && myChartDnDParent != null)
				{
					myChartDnDParent.EndDrag(this, new Point(Left + e.X, Top + e.Y));
				}
				ourDragInProgress = false;
				myReadyForDrag = false;
				myStartDragPosition = Point.Empty;
			}
		}
		#endregion

		#endregion
		
		#region IChartSeriesHeader Members

		public IChartSeries ChartSeries
		{
			get
			{
				return myChartSeries;
			}
		}

		public Control GetMyControl()
		{
			return this;
		}

		public void DoLayout(HeaderLayoutData data)
		{
			myLayoutData = data;
			Bounds = data.Bounds;
			Refresh();
		}

		public void DrawHeader(Graphics g, HeaderLayoutData layoutData, IChartMeasures measures)
		{
			// The highlight needs both selection of this header and measures that allow
			// selections, so measures can suppress it.
			bool dataSourceHighlighted = myChartContext.SelectionManager.SelectedObject == this && measures.DrawSelections;
			Color backColor = dataSourceHighlighted ? Color.FromArgb(150, myChartContext.Settings.SelectedObjectHighlightColor) : myChartContext.Settings.BackgroundColor;
			if (measures.IsForcedBW)
			{
				backColor = Color.White;
			}
			else
			{
				if (backColor == Color.Empty)
				{
					backColor = Control.DefaultBackColor;
				}
			}
			using (Brush bkgndBrush = new SolidBrush(backColor))
			{
				g.FillRectangle(bkgndBrush, layoutData.ClientRectangle);
			}
			using (Pen pen = new Pen(measures.IsForcedBW ? Color.Black : myChartContext.Settings.ForegroundColor))
			{
				g.DrawRectangle(pen, 0, 0, layoutData.ClientRectangle.Width - 1, layoutData.ClientRectangle.Height - 1);
				string[] txt = new string[] {myChartSeries.DataSource.ShortName, myChartSeries.MinValueStr, myChartSeries.MaxValueStr};
				// With NameWidth 60 and MinWidth 40, text starts at 2, 62 and 100, and separators
				// are drawn 2 pixels left of all but the first, at 60 and 98.
				int[] positions = new int[] {2, layoutData.NameWidth + 2, layoutData.NameWidth + layoutData.MinWidth};
				using (Brush brush = new SolidBrush (measures.IsForcedBW ? Color.Black : myChartSeries.Line.Color))
				{
					for (int i = 0; i < txt.Length; i++)
					{
						g.DrawString (txt[i], myChartContext.Settings.Font, brush, positions[i], 1);
						if (i > 0)
						{
							g.DrawLine(pen, positions[i] - 2, 0, positions[i] - 2, layoutData.ClientRectangle.Height - 1);
						}
					}
				}
			}
		}

		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			DrawHeader(e.Graphics, myLayoutData, myChartContext.Measures);
			if (ourDragInProgress && myChartDnDParent != null)
			{
				myChartDnDParent.DragPaintHook(this, e.Graphics, e.ClipRectangle);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}
			if (disposing && myChartSeries != null)
			{
				myChartSeries.Dispose();
			}
			base.Dispose(disposing);
		}

		#region IDataWindowDataProvider Members

		public DataWindowData GetDataWindowData(double forXValue)
		{
			string data = "n/a";
			// NaN from the series means no value at that X and leaves the text as n/a.
			double val = myChartSeries.GetYValue(forXValue, myChartContext);
			if (!double.IsNaN(val))
			{
				data = myChartContext.YAxis.AxisSettings.ValueFormatter.Format(val);	
			}
			return new DataWindowData(myChartSeries.DataSource.ShortName, data, myChartSeries.Line.Color);
		}
		#endregion

		#region Data members
		private IChartSeries myChartSeries;
		private IChartDnDParent myChartDnDParent;
		/// <summary>
		/// A zero-size default, so painting before the first DoLayout has an empty rectangle to
		/// draw into.
		/// </summary>
		private HeaderLayoutData myLayoutData = new HeaderLayoutData(new Rectangle(0, 0, 0, 0), 0, 0);
		#endregion
	}

	/// <summary>
	/// Bounds place the header in its parent; ClientRectangle has the same size at the origin and
	/// is the frame DrawHeader paints.
	/// </summary>
	public struct HeaderLayoutData
	{
		public HeaderLayoutData(Rectangle bounds, int nameWidth, int minWidth)
		{
			Bounds = bounds;
			NameWidth = nameWidth;
			MinWidth = minWidth;
			ClientRectangle = new Rectangle (new Point (0, 0), bounds.Size);
		}

		public Rectangle Bounds;
		public int NameWidth;
		public int MinWidth;
		public Rectangle ClientRectangle;
	}
}
