/*
 * Swaps a layer's generation settings as an undoable step: Perform installs the new settings,
 * notifies the chart, and returns a copy of itself with old and new exchanged. Undoing runs the
 * same code to restore the earlier settings.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class ChangeGenerationSettings : DoAndUndoUserAction
	{
		[SerializeReferenceOnly] private readonly Chart myChart;
		[SerializeReferenceOnly] private readonly Layer myLayer; 
		private readonly GenerationSettings myOldSettings;
		private readonly GenerationSettings myNewSettings;

		public ChangeGenerationSettings(Chart chart, Layer layer, GenerationSettings oldSettings, GenerationSettings newSettings)
		{
			myChart = chart;
			myLayer = layer;
			myOldSettings = oldSettings;
			myNewSettings = newSettings;
		}

		protected override DoAndUndoUserAction Perform()
		{
			myLayer.GenerationSettings = myNewSettings;
			myChart.FireChartChanged();
			return new ChangeGenerationSettings(myChart, myLayer, myNewSettings, myOldSettings);
		}

		public override string GetActionName()
		{
			return "";
		}
	}
}
