/*
 * Shows, in a small control laid over the chart, the time and price from a DataInfoToolData,
 * followed by the lines that each data point info provider in the pointed layer group reports for
 * that time. Every DataChanged event from the data runs Refill, whatever its flags. Refill
 * rebuilds the line array, sizes the control to fit it and hides the control when there are no
 * lines. OnPaint draws from that array in the chart colours, and Dispose removes the DataChanged
 * handler.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// The small window the data info tool lays over the chart: the time and price under the
	/// cursor, then what each data point info provider of the pointed layer group reports for that
	/// time. It follows the tool's data and resizes to its lines.
	/// </summary>
	public class DataWindow : Control
	{
		private const int TextMargin = 3;

		private readonly ChartContext myContext;
		private readonly DataInfoToolData myData;
		private DataPointInfo[] myLines = new DataPointInfo[0];

		public DataWindow(ChartContext context, DataInfoToolData data)
		{
			myContext = context;
			myData = data;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
			Location = new Point(TextMargin, TextMargin);
			// The handler is removed in Dispose; without that, the data object would keep
			// referencing this control.
			myData.DataChanged += OnDataChanged;
			Refill();
		}

		/// <summary>
		/// The three flags are ignored, so any change rebuilds every line.
		/// </summary>
		private void OnDataChanged(bool layerGroup, bool dateTime, bool price)
		{
			Refill();
		}

		/// <summary>
		/// Rebuilds the lines from the tool's data and resizes the window to them.
		/// </summary>
		private void Refill()
		{
			ArrayList lines = new ArrayList();
			Color foreground = myContext.ChartColors.Foreground;
			LayerGroup layerGroup = myData.LayerGroup;
			// With no layer group no lines are added, so the window ends up hidden.
			if (layerGroup != null)
			{
				lines.Add(new DataPointInfo("Time", myData.Time.ToString("g"), foreground));
				// NaN shows as "n/a". Otherwise the top layer's value scale formats the price,
				// falling back to plain ToString when there is no top layer.
				string price = double.IsNaN(myData.Price) ? "n/a" :
					(layerGroup.TopLayer != null ? layerGroup.TopLayer.ValueScale.FormatDef.Format(myData.Price) : myData.Price.ToString());
				lines.Add(new DataPointInfo("Price", price, foreground));
				foreach (Layer layer in layerGroup.Layers)
				{
					foreach (LayerObject layerObject in layer.LayerObjects)
					{
						DataPointInfoProvider provider = layerObject as DataPointInfoProvider;
						if (provider == null)
							continue;
						DataPointInfo[] infos = provider.GetInfoFor(myData.Time);
						if (infos != null)
							lines.AddRange(infos);
					}
				}
			}
			myLines = (DataPointInfo[])lines.ToArray(typeof(DataPointInfo));

			using (Graphics g = CreateGraphics())
			{
				float width = 0, height = 0;
				foreach (DataPointInfo line in myLines)
				{
					SizeF size = g.MeasureString(line.Name + ": " + line.Value, Font);
					width = Math.Max(width, size.Width);
					height += size.Height;
				}
				Size = new Size((int)Math.Ceiling(width) + 2 * TextMargin, (int)Math.Ceiling(height) + 2 * TextMargin);
			}
			Visible = myLines.Length != 0;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			ChartColors colors = myContext.ChartColors;
			using (Brush background = new SolidBrush(colors.Background))
			{
				e.Graphics.FillRectangle(background, ClientRectangle);
			}
			using (Pen border = new Pen(colors.Foreground))
			{
				e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
			}
			float y = TextMargin;
			foreach (DataPointInfo line in myLines)
			{
				using (Brush brush = new SolidBrush(line.Color))
				{
					e.Graphics.DrawString(line.Name + ": " + line.Value, Font, brush, TextMargin, y);
				}
				y += e.Graphics.MeasureString(line.Name, Font).Height;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				myData.DataChanged -= OnDataChanged;
			}
			base.Dispose(disposing);
		}
	}
}
