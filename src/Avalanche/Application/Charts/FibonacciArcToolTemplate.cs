/*
 * Registers the Fibonacci arc annotation under order value 170. NewTool creates a FibonacciArc
 * tool on the chart, and GetObjectType names FibonacciArcObject as the annotation type it goes
 * with.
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
	/// FibonacciArcTool.cs
	/// </summary>
	[OrderAttribute(170)]
	public class FibonacciArcToolTemplate : AnnotationToolTemplate
	{
		public FibonacciArcToolTemplate()
		{
		}
		public override ChartTool NewTool(Chart chart)
		{
			FibonacciArc result = new FibonacciArc(chart);
			// After this the tool's CreatorType is always this template's runtime type; the
			// assignment is skipped when it already matches.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(FibonacciArcObject);
		}
		public override string Name
		{
			get
			{
				return "Fibonacci Arc";
			}
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.FibonacciArc;
			}
		}
	}
}
