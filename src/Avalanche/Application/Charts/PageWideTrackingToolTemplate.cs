/*
 * Template for the page-wide cross hair, placed at position 16 in the template order. Each NewTool
 * call builds a fresh value-mode data-info tool for the given chart, with its own scaling tool and
 * a callback that returns the chart to the selection tool.
 */
using System.Drawing;
using AvalancheResources;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility;

namespace Avalanche.Application.Charts
{
	[Order (16)]
	public class PageWideTrackingToolTemplate : StretchedChartCompatibleChartToolTemplate
	{
		public override ChartTool NewTool (Chart chart)
		{
            DataInfoTool tool = new DataInfoTool(chart, new DataInfoToolData(), true, false, false, new VoidFunction(new RevertToSelectionTool(chart).SetSelectionTool), DataInfoMode.Value, new ChartScalingTool(chart), false);
            // Records this template's runtime type on the new tool.
            tool.CreatorType = GetType();
            return tool;
        }

		/// <summary>
		///   <para>Get the name of this tool type.</para>
		/// </summary>
		/// <value>The name of this tool type.</value>
		public override string Name 
		{
			get
			{
				return "Global Cross Hair";
			}
		}

		public override Image Image 
		{
			get 
			{
				return AvalancheImages.Annotations.PageWideDataInspectionTool;
			}
		}
	}
}
