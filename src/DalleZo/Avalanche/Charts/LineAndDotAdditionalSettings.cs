/*
 * Holds the dash style, pen width and dot size of a combined line-and-dot plot as one immutable
 * settings value, and saves it to and loads it from an XML element whose name is also returned by
 * GetName.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public struct LineAndDotAdditionalSettings : AdditionalSettings, Saveable {
		public readonly float DotSize;
		public readonly float PenWidth;
		public readonly DashStyle PenDashStyle;

		public LineAndDotAdditionalSettings(DashStyle penDashStyle, float penWidth, float dotSize) {
			PenDashStyle = penDashStyle;
			PenWidth = penWidth;
			DotSize = dotSize;
		}

		/// <summary>
		/// The dash style is stored as its integer enum value, followed by the width and then the
		/// dot size. The XML constructor reads them in this same order, so the two must change
		/// together.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
			using(XmlWriteBlock m = new XmlWriteBlock(writer, "LineAndDotCobinedPlotSettings")) {
				writer.WriteAttributeString("Version", "1");
				XmlUtils.WriteIntElement(writer, "PenStyle", (int)PenDashStyle);	
				XmlUtils.WriteFloatElement(writer, "PenWidth", PenWidth);		
				XmlUtils.WriteFloatElement(writer, "DotSize", DotSize);
			}
		}

		public LineAndDotAdditionalSettings(XmlReader reader) {
			using(XmlReadBlock m = new XmlReadBlock(reader, "LineAndDotCobinedPlotSettings")) {
				int version = int.Parse(m.GetAttribute("Version"));
				// The stored integer is cast straight back to DashStyle.
				PenDashStyle = (DashStyle)XmlUtils.ReadIntElement(reader, "PenStyle");	
				PenWidth = XmlUtils.ReadFloatElement(reader, "PenWidth");		
				DotSize = XmlUtils.ReadFloatElement(reader, "DotSize");
			}
		}
		public static readonly string Name = "LineAndDotCobinedPlotSettings";
		public string GetName() { return Name; }
	}
}
