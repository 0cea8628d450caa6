using System;
using System.Drawing;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// A line that starts at its first point and runs on through the second one to the edge of
	/// the chart. It keeps the line defaults for colour, width and prices; its extension is fixed.
	/// </summary>
	[Serializable]
	public class RayObject : LineObject
	{
		public RayObject()
		{
		}

		public RayObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
			: base(renderingContext, kit, timeSeriesProperties, reader, sharedObjects)
		{
		}

		public RayObject(RayObject other)
			: base(other)
		{
		}

		public override string GetShortName()
		{
			return "Ray";
		}

		public override void ApplyDefault()
		{
			base.ApplyDefault();
			myLine.Extension = LineExtension.ThroughPoint2;
		}

		/// <summary>
		/// The fixed extension of a ray does not become the default extension of lines.
		/// </summary>
		public override UserAction GetApplyGlobalAction(Color clr, int width, LineExtension extension, bool displayPrices)
		{
			return base.GetApplyGlobalAction(clr, width, LineObject.ourExtend, displayPrices);
		}

		public override bool IsDefaultChanged(Color clr, int width, LineExtension extension, bool displayPrices)
		{
			return base.IsDefaultChanged(clr, width, LineObject.ourExtend, displayPrices);
		}
	}
}
