/*
 * Registers the plain Gann fan annotation under order value 190. NewTool creates a GannFan tool on
 * the chart, and GetObjectType reports GannFanObject, a different type from the FixedGannFanObject
 * used by the up and down fixed fans.
 */
using System;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Utility.CrashReporting;
using DalleZo.Avalanche.Charts.Annotations;
using DalleZo.Avalanche.PlugIn;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// GannFanTool.cs
	/// </summary>
	[OrderAttribute(190)]
	public class GannFanToolTemplate : AnnotationToolTemplate
	{
		public GannFanToolTemplate()
		{
		}
		public override string Name
		{
			get
			{
				return "Gann Fan";
			}
		}
		public override ChartTool NewTool(Chart chart)
		{
			GannFan result = new GannFan(chart);
			// After this the tool's CreatorType is always this template's runtime type; the
			// assignment only runs when they differ.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(GannFanObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.GannFan;
			}
		}
	}
}
