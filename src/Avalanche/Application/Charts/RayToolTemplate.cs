/*
 * Registers the ray annotation under order value 30, between Line (20) and Andrew's pitchfork
 * (40). NewTool creates a RayTool on the chart, and GetObjectType reports RayObject.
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
	/// RayTool.cs
	/// </summary>
	[OrderAttribute(30)]
	public class RayToolTemplate : AnnotationToolTemplate
	{
		public RayToolTemplate()
		{
		}
		public override ChartTool NewTool(Chart chart)
		{
			RayTool result = new RayTool(chart);
			// Leaves the tool's CreatorType equal to this template's runtime type, and assigns it
			// only when different.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(RayObject);
		}
		public override string Name
		{
			get
			{
				return "Ray";
			}
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.RayTool;
			}
		}
	}
}
