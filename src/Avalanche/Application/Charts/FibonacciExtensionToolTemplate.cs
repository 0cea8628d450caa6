/*
 * Registers the Fibonacci extension annotation under order value 185. NewTool creates a
 * FibonacciExtensionTool for the chart, and GetObjectType reports FibonacciExtension as the
 * annotation type, with no Object suffix on that class name.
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
	/// FibonacciExtensionTool.cs
	/// </summary>
	[OrderAttribute(185)]
	public class FibonacciExtensionToolTemplate : AnnotationToolTemplate
	{
		public FibonacciExtensionToolTemplate()
		{
		}
		public override ChartTool NewTool(Chart chart)
		{
			FibonacciExtensionTool result = new FibonacciExtensionTool(chart);
			// Ensures the tool's CreatorType ends up as this template's runtime type, and writes
			// it only when it differs.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(FibonacciExtension);
		}
		public override string Name
		{
			get
			{
				return "Fibonacci Extension";
			}
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.FibonacciExtension;
			}
		}
	}
}
