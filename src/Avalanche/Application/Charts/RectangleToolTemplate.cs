/*
 * Registers the rectangle annotation under order value 230. NewTool creates a RectangleTool on the
 * chart, GetObjectType reports RectangleObject, and the icon comes from the Square resource.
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
	///RectangleTool.cs
	/// </summary>
	[OrderAttribute(230)]
	public class RectangleToolTemplate : AnnotationToolTemplate
	{
		public RectangleToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Rectangle tool");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			RectangleTool result = new RectangleTool(chart);
			// Ensures the tool's CreatorType ends as this template's runtime type; nothing is
			// written when it already matches.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(RectangleObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.Square;
			}
		}
	}


}
