using System;
using System.Drawing;
using System.Xml;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Paints the background in one colour, white by default. Two painters of the same colour are
	/// equal, so setting an equal painter on the chart colours changes nothing.
	/// </summary>
	[Serializable]
	public class ColorBackgroundPainter : BackgroundPainter
	{
		private readonly Color myColor;

		public ColorBackgroundPainter() : this(Color.White)
		{
		}

		public ColorBackgroundPainter(Color color)
		{
			myColor = color;
		}

		public ColorBackgroundPainter(XmlReader reader, IdToObjectMap sharedObjects)
		{
			using (XmlReadBlock block = new XmlReadBlock(reader, "ColorBackgroundPainter"))
			{
				myColor = XmlUtils.ReadColorElement(reader, "Color");
			}
		}

		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using (new XmlWriteBlock(writer, "ColorBackgroundPainter"))
			{
				writer.WriteAttributeString("Version", "1");
				XmlUtils.WriteColorElement(writer, "Color", myColor);
			}
		}

		public Color Color
		{
			get { return myColor; }
		}

		/// <summary>
		/// Printing in black and white gets a white background.
		/// </summary>
		public void PaintBackground(Graphics g, HostedComponent component, RenderingContext context)
		{
			Color color = context.IsForcedBW ? Color.White : myColor;
			using (SolidBrush brush = new SolidBrush(color))
			{
				g.FillRectangle(brush, new Rectangle(Point.Empty, context.GetClientSize(component)));
			}
		}

		public override bool Equals(object obj)
		{
			ColorBackgroundPainter other = obj as ColorBackgroundPainter;
			return other != null && other.myColor == myColor;
		}

		public override int GetHashCode()
		{
			return myColor.GetHashCode();
		}
	}
}
