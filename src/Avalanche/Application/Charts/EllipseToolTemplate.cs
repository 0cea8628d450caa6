/*
 * Registers the ellipse annotation under order value 240. NewTool creates an EllipseTool for the
 * chart, GetObjectType reports EllipseObject, and the icon comes from the Circle resource.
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
	/// EllipseTool.cs
	/// </summary>
	[OrderAttribute(240)]
	public class EllipseToolTemplate : AnnotationToolTemplate
	{
		public EllipseToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Ellipse tool");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			EllipseTool result = new EllipseTool(chart);
			// Leaves the tool's CreatorType equal to this template's runtime type, whatever the
			// tool's constructor set.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(EllipseObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.Circle;
			}
		}
	}
}
