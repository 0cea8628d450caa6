/*
 * Registers the straight line annotation under order value 20, the lowest of the annotation
 * templates shown. NewTool creates a LineTool on the chart, and GetObjectType reports LineObject
 * as the matching annotation type.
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
	/// Muster für Annotations einer linie.
	/// </summary>
	[OrderAttribute(20)]
	public class  LineToolTemplate : AnnotationToolTemplate
	{
		public LineToolTemplate()
		{
		}

		public override string Name
		{
			get
			{
				return "Line";
			}
		}
		public override ChartTool NewTool(Chart chart)
		{
			LineTool result = new LineTool(chart);
			// After this the tool's CreatorType always equals this template's runtime type; the
			// write is skipped when already equal.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(LineObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.LineTool;
			}
		}
	}
}
