/*
 * Border kit with no visible border: Draw paints nothing, the inner and outer rectangles equal the
 * given one, and Load and Save neither read nor write the stream, so it holds no state and owns no
 * resources.
 */
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using System.Drawing;

namespace DalleZo.Avalanche.DrawingResourceKit {
	public class BorderKitNone : IBorderKit {
		public BorderKitNone() { }

		public IBorderKit Clone() {
			return new BorderKitNone();
		}

		public void Dispose() { }
		public void Draw(UniGraphics g, Rectangle drawRect) { }
		public Rectangle GetInnerRect(Rectangle outerRect) { return outerRect; }
		public Rectangle GetOuterRect(Rectangle innerRect) { return innerRect; }
		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) { }
		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) { }
	}
}
