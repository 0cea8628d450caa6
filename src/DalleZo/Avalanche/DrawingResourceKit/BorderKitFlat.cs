/*
 * Draws a flat two-tone rectangular border: a dark pen traces the bottom and right edges, then a
 * light pen the top and left, and both pens share one width. GetInnerRect and GetOuterRect shrink
 * or grow a rectangle by that width on every side, so callers can place content inside the border.
 * Save writes light color, dark color and width, and Load reads them back in that order before
 * rebuilding both pens.
 */
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using System.Drawing;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.DrawingResourceKit {
	public class BorderKitFlat : IBorderKit {
		UniPen myLightPen;
		UniPen myDarkPen;

		public BorderKitFlat() {
			myLightPen = new UniPen(SystemPens.ControlLight);
			myDarkPen = new UniPen(SystemPens.ControlDark);
		}

		public BorderKitFlat(Color light, Color dark, int width) {
			myLightPen = new UniPen(light, width);
			myDarkPen = new UniPen(dark, width);
		}
		public BorderKitFlat(BorderKitFlat other) {
			myLightPen = other.myLightPen.Clone();
			myDarkPen = other.myDarkPen.Clone();
		}

		public IBorderKit Clone() {
			return new BorderKitFlat(this);
		}

		public void Dispose() {
			// Fields are set to null after disposal so a second Dispose does nothing.
			if (myLightPen != null) { myLightPen.Dispose(); myLightPen = null; }
			if (myDarkPen != null) { myDarkPen.Dispose(); myDarkPen = null; }
		}

		public void Draw(UniGraphics g, Rectangle drawRect) {
			if (g.IsForcedBW) {
				// Forced black-and-white output ignores both colors and draws all four edges with
				// a temporary black pen of the current width, disposed when the block ends.
				using (UniPen blackPen = new UniPen(Color.Black, Width)) {
					LineDrawHelper.drawBottomRightShadow(g, blackPen, drawRect);
					LineDrawHelper.drawTopLeftShadow(g, blackPen, drawRect);
				}
			} else {
				LineDrawHelper.drawBottomRightShadow(g, myDarkPen, drawRect);
				LineDrawHelper.drawTopLeftShadow(g, myLightPen, drawRect);
			}
		}

		/// <summary>
		/// Inflating by minus Width trims Width from every side: with Width 2, (0,0,100,50) becomes
		/// (2,2,96,46); GetOuterRect reverses it.
		/// </summary>
		public Rectangle GetInnerRect(Rectangle outerRect) { return Rectangle.Inflate(outerRect, -Width, -Width); }
		public Rectangle GetOuterRect(Rectangle innerRect) { return Rectangle.Inflate(innerRect, Width, Width); }

		public Color LightColor {
			get { return myLightPen.GdiPlusColor; }
			set { myLightPen.GdiPlusColor = value; }
		}
		public Color DarkColor {
			get { return myDarkPen.GdiPlusColor; }
			set { myDarkPen.GdiPlusColor = value; }
		}
		public int Width {
			get { return myLightPen.Width; }
			set { myLightPen.Width = myDarkPen.Width = value; }
		}

		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			HierarchicalReadAdapter a = new HierarchicalReadAdapter(formatter, stream);
			Color light = (Color)a.Deserialize();
			Color dark = (Color)a.Deserialize();
			int width = (int)a.Deserialize();

			// Old pens are disposed before being replaced so reloading does not leave them
			// undisposed.
			if (myLightPen != null) {
				myLightPen.Dispose();
			}
			myLightPen = new UniPen(light, width);
			if (myDarkPen != null) {
				myDarkPen.Dispose();
			}
			myDarkPen = new UniPen(dark, width);
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			HierarchicalWriteAdapter a = new HierarchicalWriteAdapter(formatter, stream);
			a.Serialize(LightColor, "LightColor");
			a.Serialize(DarkColor, "DarkColor");
			a.Serialize(Width, "Width");
			a.Flush();
		}
	}
}
