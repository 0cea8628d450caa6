/*
 * Registers the speed resistance annotation under order value 200, just before Speed Arc at 210.
 * NewTool creates a SpeedResistanceTool on the chart, and GetObjectType reports
 * SpeedResistanceObject, with the SpeedResistanceFan image as icon.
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
	/// SpeedResistanceTool.cs
	/// </summary>
	[OrderAttribute(200)]
	public class SpeedResistanceToolTemplate : AnnotationToolTemplate
	{
		public SpeedResistanceToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Speed resistance");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			// Ensures the tool's CreatorType is this template's runtime type, writing it only when
			// the current value differs.
			SpeedResistanceTool result = new SpeedResistanceTool(chart);
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(SpeedResistanceObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.SpeedResistanceFan;
			}
		}
	}


}
