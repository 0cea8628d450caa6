/*
 * Template for the ordinary cross hair, placed at position 13 in the template order. It builds a
 * data-info tool with the same arguments as the page-wide template and differs only in name, image
 * and order.
 */
using System.Drawing;
using AvalancheResources;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility;

namespace Avalanche.Application.Charts
{
	[Order (13)]
	public class StickyTrackingToolTemplate : StretchedChartCompatibleChartToolTemplate
	{
		public override ChartTool NewTool (Chart chart)
		{
            // Each call creates a new reverting helper and scaling tool bound to this chart, so
            // tools share no state.
            DataInfoTool tool = new DataInfoTool(chart, new DataInfoToolData(), true, false, false, new VoidFunction(new RevertToSelectionTool(chart).SetSelectionTool), DataInfoMode.Value, new ChartScalingTool(chart), false);
            // A subclass template stamps its own runtime type here, not this base type.
            if (tool.CreatorType != GetType())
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
				return "Cross Hair";
			}
		}

		public override Image Image 
		{
			get 
			{
				return AvalancheImages.Annotations.DataInspectionTool;
			}
		}
	}
}
