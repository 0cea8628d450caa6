/*
 * Registers the cycle annotation under order value 215. NewTool creates a CycleTool bound to the
 * chart, and GetObjectType reports CycleObject as the matching annotation type.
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
	/// CycleTool.cs
	/// </summary>
	[OrderAttribute(215)]
	public class CycleToolTemplate : AnnotationToolTemplate
	{
		public CycleToolTemplate()
		{
		}
		public override string Name
		{
			get{return("Cycle");}
		}
		public override ChartTool NewTool(Chart chart)
		{
			CycleTool result = new CycleTool(chart);
			// Ensures the new tool records this template's runtime type as its creator, and
			// assigns it only when the value differs.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(CycleObject);
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.Cycle;
			}
		}
	}
}
