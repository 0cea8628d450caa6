/*
 * Base for chart annotation tools: it keeps the chart, shows a cross cursor while the pointer
 * enters or moves over a layer group, and leaves the tool through Cancel, which installs a new
 * SelectionTool as the chart's tool.
 */
using System;
using System.Windows.Forms;

using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
    [Serializable]
    public class AnnotationTool : ChartScrollingAndScalingTool
	{
		private Chart myChart;

		public AnnotationTool(Chart chart) : base(chart)
		{
            Param.NotNull(chart);

            myChart = chart;
		}

        public override void OnMouseEnter(LayerGroup layerGroup, EventArgs args)
        {
            layerGroup.Cursor = Cursors.Cross;
        }

        public override void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args)
        {
            layerGroup.Cursor = Cursors.Cross;
        }

        public void Cancel()
        {
            myChart.ChartTool = new SelectionTool(myChart.SelectionManager, myChart);
        }

        public Chart Chart
        {
            get
            {
                return myChart;
            }
        }
	}
}
