/*
 * Undoable user action that appends a new pane to the chart and fills it with one layer rebuilt
 * from a serialized package. PerformUserAction first records the pane proportions and then appends
 * a pane, which comes with a placeholder layer. It adds a fresh value scale and the deserialized
 * layer, then removes and disposes the placeholder layer and its scale. The returned
 * RemoveLastPaneUndoAction is given the saved proportions and this action for redo.
 */
using System;
using System.Collections;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class AddLayerToNewPaneAction : UserAction
	{
		[SerializeReferenceOnly]
		private readonly Chart myChart;
		private SerializedSaveable myPackagedObject;
		private bool myDeleteGenerationSettings;		

		public AddLayerToNewPaneAction(Chart chart, SerializedSaveable package, bool deleteGenerationSettings)
		{
			myChart = chart;
			myPackagedObject = package;
			myDeleteGenerationSettings = deleteGenerationSettings;
		}

		#region IUndoAction Members

		public string GetActionName()
		{
			return "Add Layer";
		}

		public UndoAction PerformUserAction()
		{        
			// Captured before AppendNewPane so the undo step gets the layout as it was without the
			// new pane.
			int[] proportions = myChart.GetPaneProportions();
			Layer tempLayer = myChart.AppendNewPane();
			Pane pane = myChart.GetPaneThatContains(tempLayer.LayerGroup);
			LayerGroup layerGroup = pane.LayerGroup;		
			ValueScale valueScale = new ValueScaleControl(layerGroup, myChart.ChartColors);

			IDictionary context = myChart.CreateContext();
			DeserializationPackage package = SaveableSerializer.DeserializePartially(myPackagedObject, context);

			pane.AddScale(valueScale);
			Layer layer = new Layer(ScreenRenderingContext.Instance, myChart.Kit, myChart, package.Reader, package.SharedObjects, valueScale, UndoBuffer.Get.PathManager);
			if(myDeleteGenerationSettings)
				layer.GenerationSettings = null;
			layerGroup.AddLayer(layer, false);

			// The placeholder's scale is read before its layer is removed, then taken out of the
			// pane; both are disposed so only the deserialized layer remains.
			ValueScale tempValueScale = tempLayer.ValueScale;
			layerGroup.RemoveLayer(tempLayer);
			pane.RemoveScale(tempValueScale);
			tempLayer.Dispose();
			tempValueScale.Dispose();

			SaveableSerializer.FinishDeserializationOf(package);

			return new RemoveLastPaneUndoAction(myChart, GetActionName(), proportions, this);
		}

		#endregion
	}
}
