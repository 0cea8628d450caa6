/*
 * Provides the selection tool in two ways. SelectionToolTemplate, ordered 10 and built on
 * StretchedChartCompatibleChartToolTemplate rather than the annotation base, creates one per chart
 * with a CreatorType stamp. RevertToSelectionTool installs a fresh one directly as a stored
 * chart's active tool.
 */
using System.Windows.Forms;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;

namespace Avalanche.Application.Charts
{
	[OrderAttribute(10)]
	public class SelectionToolTemplate: StretchedChartCompatibleChartToolTemplate
	{
		public SelectionToolTemplate()
		{
		}
      
		public override ChartTool NewTool(Chart chart)
		{
			// Unlike the annotation templates, the tool also receives the chart's
			// SelectionManager.
			SelectionTool result = new SelectionTool(chart.SelectionManager, chart);
			if (result.CreatorType != GetType())
				result.CreatorType = GetType();			
			return(result);
		}
		public override string Name
		{
			get{return("Selection");}
		}
		public override System.Drawing.Image Image
		{
			get
			{
				return(AvalancheResources.AvalancheImages.Annotations.SelectionTool);
			}
		}

	}

	/// <summary>
	/// Switches the chart back to the selection tool.
	/// </summary>
	public class RevertToSelectionTool 
	{
		private readonly Chart myChart;

		/// <summary>
		/// Checks the chart with Param.NotNull before keeping it for later SetSelectionTool calls.
		/// </summary>
		public RevertToSelectionTool(Chart chart)
		{
			Param.NotNull(chart);
			myChart = chart;
		}
		public void SetSelectionTool()
		{
			// Builds the tool from the chart's SelectionManager as NewTool does, but sets no
			// CreatorType, and makes it the chart's current ChartTool.
			myChart.ChartTool = new SelectionTool(myChart.SelectionManager, myChart);
		}
	
	}
}
