/*
 * Draws a one-color rectangular border with a single pen on all four edges, or with black under
 * forced black-and-white output, and shrinks or grows rectangles by the pen width. The pen is
 * saved as color then width, and Load reads them in that order to build a fresh pen.
 */
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using System.Drawing;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.DrawingResourceKit {
	public class BorderKitSingle : IBorderKit {
		private UniPen myPen;

		public BorderKitSingle() {
			myPen = new UniPen(Color.Black, 1);
		}
		public BorderKitSingle(Pen pen) {
			Param.NotNull(pen);
			myPen = new UniPen(pen);
		}
		public BorderKitSingle(Color color) {
			myPen = new UniPen(color, 1);
		}
		public BorderKitSingle(Color color, int width) {
			myPen = new UniPen(color, width);
		}
		public BorderKitSingle(BorderKitSingle other){
			Param.NotNull(other);
			myPen = other.myPen.Clone();
		}

		public IBorderKit Clone() {
			return new BorderKitSingle(this);
		}

		public void Dispose() {
			myPen.Dispose();
		}

		public void Draw(UniGraphics g, Rectangle drawRect) {
			if (g.IsForcedBW) {
				using (UniPen blackPen = new UniPen(Color.Black, Width)) {
					LineDrawHelper.drawBottomRightShadow(g, blackPen, drawRect);
					LineDrawHelper.drawTopLeftShadow(g, blackPen, drawRect);
				}
			} else {
				LineDrawHelper.drawBottomRightShadow(g, myPen, drawRect);
				LineDrawHelper.drawTopLeftShadow(g, myPen, drawRect);
			}
		}

		public Rectangle GetInnerRect(Rectangle outerRect) { return Rectangle.Inflate(outerRect, -Width, -Width); }
		public Rectangle GetOuterRect(Rectangle innerRect) { return Rectangle.Inflate(innerRect, Width, Width); }

		public Pen Pen {
			get { return myPen.GdiPlusPen; }
			set { myPen.GdiPlusPen = value; }
		}
		public Color Color {
			get { return myPen.GdiPlusPen.Color; }
			set {
				// A temporary Pen with the new color and the current width is assigned to the
				// wrapper and then disposed; the Width setter does the same with the current
				// color.
				using (Pen newPen = new Pen(value, Width)) {
					myPen.GdiPlusPen = newPen;
				}
			}
		}
		public int Width {
			// The GDI+ width is a float and the cast truncates it, so a 1.7 pen reports 1; Save
			// stores the same truncated value.
			get { return (int)(myPen.GdiPlusPen.Width); }
			set {
				using (Pen newPen = new Pen(Color, value)) {
					myPen.GdiPlusPen = newPen;
				}
			}

		}

		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			HierarchicalReadAdapter a = new HierarchicalReadAdapter(formatter, stream);
			Color color = (Color)a.Deserialize();
			int width = (int)a.Deserialize();
			// The previous pen is disposed before a new one replaces it.
			if (myPen != null) {
				myPen.Dispose();
			}
			myPen = new UniPen(color, width);
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			Color color = myPen.GdiPlusPen.Color;
			int width = (int)myPen.GdiPlusPen.Width;

			HierarchicalWriteAdapter a = new HierarchicalWriteAdapter(formatter, stream);
			a.Serialize(color, "Color");
			a.Serialize(width, "Width");
			a.Flush();
		}
	}
}
