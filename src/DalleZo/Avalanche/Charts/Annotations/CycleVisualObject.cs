/*
 * Draws and hit-tests a row of evenly spaced vertical lines whose grid comes from a data source.
 * GetData supplies two x positions: the first fixes the grid origin and their distance is the
 * spacing. Draw and IsHitAt both snap the first visible x onto that grid and step by the spacing
 * up to the last visible x, so drawn lines and hit zones line up. Selection is held in two flags,
 * one set by the paint mode and one forced by the owner.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Lets the item take its geometry from its owner instead of storing positions; only X1 and X2
	/// of the result are read here.
	/// </summary>
	public interface CycleVisualObjectDataSource
	{
		LineVisualObjectData GetData(CycleItem cobj, LayerRenderingContext context);
	}
	
	/// <summary>
	/// Draws the repeated lines across the visible range, skipping the central line, which is drawn
	/// by a LineItem.
	/// </summary>
	[Serializable]
	public class CycleItem : VisualObject, Colored, WithControlPoints
	{
		#region Fields
		private bool mySelected;
		private bool myForceSelected;
		private Layer myLayer;
		private Color myColor;
		private int myWidth = 1;
		private LayerObject myOwner;
		/// <summary>
		/// Handlers for ColoredChanged, invoked by the Color setter only when the colour really
		/// changes, after the layer has been notified.
		/// </summary>
		private ColoredChanged myColoredChanged;
		#endregion

		private CycleVisualObjectDataSource myDataSource;

		public CycleItem(LayerObject owner, Color color, CycleVisualObjectDataSource dataSource)
		{
			myOwner = owner;
			myColor = color;
			myDataSource = dataSource;
		}

		#region Public Properties
		public Color Color
		{
			get
			{
				return myColor;
			}
			set
			{
				if (myColor != value)
				{
					myColor = value;
					// Layer is null while disconnected, so the new colour is then only stored and
					// passed to listeners.
					if (myLayer != null)
						myLayer.OnDataChanged();
					if (myColoredChanged != null)
						myColoredChanged(this, value);
				}
			}
		}

		public bool IsColored
		{
			get
			{
				return true;
			}
		}

		public event ColoredChanged ColoredChanged
		{
			add
			{
				myColoredChanged = (ColoredChanged)System.Delegate.Combine(myColoredChanged, value);
			}
			remove
			{
				myColoredChanged = (ColoredChanged)System.Delegate.Remove(myColoredChanged, value);
			}
		}			
		#endregion

			#region IDisposable Members

			public void Dispose()
		{
		}

		#endregion

		#region ILayerObject Members

		public LayerObject Owner
		{
			get
			{
				return myOwner;
			}
		}

		/// <summary>
		/// An as-cast, so this is null when the owner does not implement ControlPoints.
		/// </summary>
		public ControlPoints ControlPoints
		{
			get
			{
				return myOwner as ControlPoints;
			}
		}

		public void OnConnected(Layer layer)
		{
			myLayer = layer;
		}

		public void OnDisconnected()
		{
			myLayer = null;
		}

		#endregion

		#region VisualObject  support
		/// <summary>
		/// A hit is any x within 3 px of a grid line (distance under 4). y is never checked because
		/// the lines span the full height.
		/// </summary>
		public bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			LineVisualObjectData vod = myDataSource.GetData(this, context);
			int xx = vod.X1;
			int len = Math.Abs(vod.X2 - vod.X1);
			// The central line is hit even when the spacing is zero.
			if (Math.Abs(x - xx) < 4)
				return true;

			if (len == 0)
				return false;

			int firstV = context.DateTimeToXMid(context.FirstVisibleTime);
			if (firstV < xx)
			{
				// Snaps the first visible x onto the grid through xx: xx 500, first 120, len 100
				// gives 120 + 380 % 100 = 200.
				firstV = firstV + (xx - firstV) % len;
			}
			else if (firstV > xx)
			{
				// Same snap from the right side: xx 100, first 250, len 100 gives 250 - 150 % 100
				// = 200.
				firstV = firstV - (firstV - xx) % len;
			}


			int lastV = context.DateTimeToXMid(context.LastVisibleTime);
			for (int vert = firstV; vert <= lastV; vert += len)
				if (Math.Abs(x - vert) < 4)
					return true;
			return false;
		}

		/// <summary>
		/// When false, Draw returns at once, but IsHitAt still reports hits.
		/// </summary>
		private bool myEnableDrawing = true;
		public void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			if (!myEnableDrawing)
				return;
			
			bool noColor = context.RenderingContext.IsForcedBW;
			LineVisualObjectData vod = myDataSource.GetData(this, context);
			int xx = vod.X1;
			int len = Math.Abs(vod.X2 - vod.X1);
			// Zero spacing would make the loops below never advance, so nothing is drawn.
			if (len == 0)
				return;
			using (Pen pen = new Pen(noColor ? Color.Black : myColor))
			{
				// Each line runs from the top edge down to the client height.
				float y = 0;
				float height = context.ClientSize.Height;
				switch (mode)
				{
					case VisualObjectPaintMode.Normal:
						// Paint mode records selection so the highlight pass can use it.
						mySelected = false;
						pen.Width = myWidth;
						break;
					case VisualObjectPaintMode.Selected:
						mySelected = true;
						// A focused selected item is drawn one pixel wider.
						pen.Width = focused ? myWidth + 1 : myWidth;
						break;
				}


				// Same snapping as IsHitAt. From the right it rounds down, so the first line may
				// lie up to one spacing left of the visible start.
				int firstV = context.DateTimeToXMid(context.FirstVisibleTime);
				if (firstV < xx)
				{
					firstV = firstV + (xx - firstV) % len;
				}
				else if (firstV > xx)
				{
					firstV = firstV - (firstV - xx) % len;
				}
				
				
				int lastV = context.DateTimeToXMid(context.LastVisibleTime);
				// The translucent highlight is drawn first so the lines sit on top; skipped in
				// forced black-and-white output.
				if (!noColor)
				{
					// The highlight needs focus plus selection, either from the last paint pass or
					// forced by the owner.
					if (focused && (mySelected || myForceSelected))
					{
						using (Brush brush = new SolidBrush(System.Drawing.Color.FromArgb(150, context.SelectedObjectHighlightColor)))
						{
							using (Pen highlighter =  new Pen(brush, DrawingTweaks.HighlightSize))
							{
								for (int vert = firstV; vert <= lastV; vert += len)
									if (vert != xx)
										g.DrawLine(highlighter, vert, y, vert, y + height);
							}
						}
					}
				}

				// The vert != xx test skips the origin line. With xx 500, len 100 and visible x
				// 120 to 800, lines are drawn at 200, 300, 400, 600, 700 and 800.
				for (int vert = firstV; vert <= lastV; vert += len)
					if (vert != xx)
						g.DrawLine(pen, vert, y, vert, y + height);
			}
		}

		public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
		{
			top = 0;
			bottom = 0;
		}

		public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
		{
			// No value range: both bounds are NaN, since the lines carry no data values.
			return new DoubleRange(double.NaN, double.NaN);
		}

		public bool Selected
		{
			get
			{
				return mySelected;
			}
			set
			{
				mySelected = value;
			}
		}

		public bool ForceSelected
		{
			get
			{
				return myForceSelected;
			}
			set
			{
				myForceSelected = value;
			}
		}

		public bool EnableDrawing
		{
			get
			{
				return myEnableDrawing;
			}
			set
			{
				myEnableDrawing = value;
			}
		}
		#endregion
	}
}
