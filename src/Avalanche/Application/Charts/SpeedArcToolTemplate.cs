/*
 * Registers the speed arc annotation under order value 210. NewTool creates a SpeedArc tool on the
 * chart, GetObjectType reports SpeedArcObject, and the icon is the SpeedResistanceArc resource.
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
	/// SpeedArcTool.cs
	/// </summary>
	[OrderAttribute(210)]
	public class SpeedArcToolTemplate : AnnotationToolTemplate
	{
		public SpeedArcToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Speed Arc");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			SpeedArc result = new SpeedArc(chart);
			// After this the tool's CreatorType always equals this template's runtime type; it is
			// assigned only when different.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(SpeedArcObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.SpeedResistanceArc;
			}
		}
	}


}
