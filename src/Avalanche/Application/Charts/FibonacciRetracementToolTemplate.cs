/*
 * Registers the Fibonacci retracement annotation under order value 160, the lowest of the
 * Fibonacci templates. NewTool creates a FibonacciRetracementTool on the chart, and GetObjectType
 * reports FibonacciRetrObject.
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
	/// FibonacciRetracementTool.cs
	/// </summary>
	[OrderAttribute(160)]
	public class FibonacciRetracementToolTemplate: AnnotationToolTemplate
	{
		public FibonacciRetracementToolTemplate()
		{
		}
		public override ChartTool NewTool(Chart chart)
		{
			FibonacciRetracementTool result = new FibonacciRetracementTool(chart);
			// Guarantees the tool's CreatorType is this template's runtime type, and assigns it
			// only when the current value differs.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(FibonacciRetrObject);
		}
		public override string Name
		{
			get
			{
				return "Fibonacci Retracement";
			}
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.FibonacciRetracement;
			}
		}
	}
}
