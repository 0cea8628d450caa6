/*
 * Draws one horizontal line across a chart layer at a level it gets from a data source, hit-tests
 * it, and saves or loads its appearance as XML. The level is not stored here: drawing, hit testing
 * and range reporting each ask the data source for it, and an undefined level makes the line
 * neither drawn nor hit. Width and dash style changes invalidate the connected layer, while color
 * changes raise ColoredChanged instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	public class HorizontalLine : VisualObject, IDisposable, DomObject, Colored
	{
		#region Properties
		public Color Color
		{
			get
			{
				return this.myColor;
			}
			set
			{
				// Colors are compared by ARGB value, so assigning a color with the same
				// components, named or not, raises no event.
				if (value.ToArgb() != this.myColor.ToArgb())
				{
					this.myColor = value;
					if (this.ColoredChanged != null)
					{
						this.ColoredChanged(this, value);
					}
				}
			}
		}

		public bool IsColored
		{
			get { return true; }
		}

		public event ColoredChanged ColoredChanged;

		/************************************************
			Dash Style
		 ***********************************************/
		public DashStyle DashStyle
		{
			get
			{
				return this.myDashStyle;
			}
			set
			{
				if (value != this.myDashStyle)
				{
					this.myDashStyle = value;
					// The layer is null until OnConnected, so an unattached line just stores the
					// value.
					if (this.myLayer != null)
					{
						this.myLayer.Invalidate();
					}
				}
			}
		}

		/************************************************
			Width
		 ************************************************/
		public float Width
		{
			get
			{
				return this.myWidth;
			}
			set
			{
				if (value != this.myWidth)
				{
					this.myWidth = value;
					if (this.myLayer != null)
					{
						this.myLayer.Invalidate();
					}
				}
			}
		}
		#endregion

		#region Constructors

		public HorizontalLine(LayerObject owner, HorizontalLineDataSource dataSource)
		{
			Param.NotNull(owner, dataSource);
			this.myOwner = owner;
			this.myDataSource = dataSource;
		}

		public HorizontalLine(LayerObject owner, HorizontalLineDataSource dataSource, XmlReader reader, IdToObjectMap sharedObjects) : this(owner, dataSource)
		{
			Param.NotNull(dataSource, reader, sharedObjects);
			using (XmlReadBlock ele = new XmlReadBlock(reader, "Plot"))
			{
				int version = int.Parse(ele.GetAttribute("Version"), System.Globalization.CultureInfo.InvariantCulture);
				Param.Check(1 <= version && version <= 2);
				this.myColor = XmlUtils.ReadColorElement(reader, "Color");
				// Version 1 data holds only the color; width and dash style then keep their field
				// defaults, zero and DashStyle.Solid.
				if (version >= 2)
				{
					this.myWidth = XmlUtils.ReadFloatElement(reader, "Width");
					this.myDashStyle = (DashStyle)Enum.Parse(typeof(DashStyle),XmlUtils.ReadAttributeOnlyElement(reader, "DashStyle"));
				}
			}
		}

		#endregion

		#region Methods

		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects)
		{
			using (new XmlWriteBlock(writer, "Plot"))
			{
				// Always writes version 2, so all three values round-trip through the reading
				// constructor.
				writer.WriteAttributeString("Version", "2");
				XmlUtils.WriteColorElement(writer, "Color", this.myColor);
				XmlUtils.WriteFloatElement(writer, "Width", this.myWidth);
				XmlUtils.WriteAttributeOnlyElement(writer, "DashStyle", this.myDashStyle.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
		}
		#endregion
		
		#region implements LayerElement

		public LayerObject Owner
		{
			get
			{
				return this.myOwner;
			}
		}
		
		/// <summary>
		/// Hits when y lies within DrawingTweaks.HitTestingToleranceY pixels of the line's row,
		/// whatever x is; e.g. with a tolerance of 3 and the line at pixel 100, y from 97 to 103
		/// hits.
		/// </summary>
		public bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			// check for existence
			double level = myDataSource.GetHorizontalLineLevel(this);
			if (!Value.IsDefined(level)) return false;
			
			// get pixel value
			float valueY = context.ValueToY(level);

			// perform hit testing
			return y - DrawingTweaks.HitTestingToleranceY <= valueY && valueY <= y + DrawingTweaks.HitTestingToleranceY;
		}

		public void Draw(Graphics g, LayerRenderingContext context,
										VisualObjectPaintMode mode, bool focused)
		{
			// check for existence
			double level = myDataSource.GetHorizontalLineLevel(this);
			if (!Value.IsDefined(level)) return;
			
			// get pixel value
			float valueY = context.ValueToY(level);
			if (valueY < 0) return; // skip level above the visible area
			if (valueY > context.ClientSize.Height) return; // skip level below the visible area
			
			// highlights if required
			if (!context.RenderingContext.IsForcedBW && mode != VisualObjectPaintMode.PaintForPrinting)
			{
				// The focus highlight is drawn before the line, so it sits beneath it, and only in
				// colour screen rendering, not when printing.
				if (focused)
				{
					// highlight itself
					using (Pen p = new Pen(context.SelectedObjectHighlightColor, DrawingTweaks.HighlightSize))
						g.DrawLine(p, 0, valueY, context.ClientSize.Width, valueY);
				
				}
			}

			// draw the line
			using (Pen p = new Pen(context.RenderingContext.IsForcedBW ? Color.Black : myColor, this.myWidth))
			{
				// Forced black-and-white rendering swaps the color for black but keeps width and
				// dash style.
				p.DashStyle = myDashStyle;
				g.DrawLine(p, 0, valueY, context.ClientSize.Width, valueY);
			}

		}

		public DoubleRange GetVisibleDataRange(Graphics g,
												RenderingContext context, DateTime from, DateTime to)
		{
			// A zero-height range at the level, whatever the dates; an undefined level is passed
			// through as is.
			double level = myDataSource.GetHorizontalLineLevel(this);
			return new DoubleRange(level, level);
		}

		public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
		{
			top = 0;
			bottom = 0;
		}

		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);
			// A second connect without a disconnect in between fails this check, as does
			// disconnecting while unconnected.
			Param.IsNull(myLayer);
			this.myLayer = layer;
		}

		public void OnDisconnected()
		{
			Param.NotNull(myLayer);
			this.myLayer = null;
		}

		public void Dispose()
		{
		}
		#endregion
		
		private Color myColor = Color.Black;
		private float myWidth;
		private DashStyle myDashStyle;
		
		private Layer myLayer;
		private LayerObject myOwner;
		private HorizontalLineDataSource myDataSource;
	}
}
