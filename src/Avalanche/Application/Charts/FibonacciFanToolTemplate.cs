/*
 * Registers the Fibonacci fan annotation under order value 180. NewTool creates a FibonacciFan
 * tool on the chart, and GetObjectType reports FibonacciFanObject as the matching annotation type.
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
	/// FibonacciFanTool.cs
	/// </summary>
	[OrderAttribute(180)]
	public class FibonacciFanToolTemplate : AnnotationToolTemplate
	{
		public FibonacciFanToolTemplate()
		{
		}
		public override ChartTool NewTool(Chart chart)
		{
			FibonacciFan result = new FibonacciFan(chart);
			// After this the tool's CreatorType always equals this template's runtime type; the
			// write is skipped when already equal.
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();
			return(result);
		}
      
		public override Type GetObjectType()
		{
			return typeof(FibonacciFanObject);
		}
		public override string Name
		{
			get
			{
				return "Fibonacci Fan";
			}
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return AvalancheResources.AvalancheImages.Annotations.FibonacciFan;
			}
		}
	}
}
