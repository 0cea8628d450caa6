/*
 * Undoable user action that appends a new pane to the chart and places one deserialized layer
 * object in the layer the new pane starts with. PerformUserAction saves the pane proportions
 * first, then appends the pane. It rebuilds the object from its package within the chart's context
 * and optionally flags it as user-entered. Finally it focuses and selects the new layer group. The
 * RemoveLastPaneUndoAction it returns is given those proportions and this action for redo.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Collections;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class AddNewObjectToNewPaneAction : UserAction
	{
		[SerializeReferenceOnly]
		private readonly Chart myChart;
		private readonly SerializedSaveable myLayerObject;
		private readonly string myObjectDescription;
		private bool myIsNewObjectEnteredByUser;

        [AppDomainLifetime]
        private readonly Kit myKit;
        [SerializeReferenceOnly]
        private readonly TimeSeriesProperties myTimeSeriesProperties;

		public AddNewObjectToNewPaneAction(Chart chart, SerializedSaveable layerObject, string objectDescription, Kit kit, TimeSeriesProperties timeSeriesProperties)
			: this(chart, layerObject, objectDescription, false, kit, timeSeriesProperties)
		{
		}

		public AddNewObjectToNewPaneAction(Chart chart, SerializedSaveable layerObject, string objectDescription, bool isNewObjectEnteredByUser, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			myChart = chart;
			myLayerObject = layerObject;
			myObjectDescription = objectDescription;
			myIsNewObjectEnteredByUser = isNewObjectEnteredByUser;
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
		}

		#region CSIAction Members

		public string GetActionName()
		{
			return "Add " + myObjectDescription + " to the Chart";
		}

		public UndoAction PerformUserAction()
		{
			// Taken before AppendNewPane so the undo step receives the layout without the new
			// pane.
			int[] proportions = myChart.GetPaneProportions();
			Layer layer = myChart.AppendNewPane();

			IDictionary context = myChart.CreateContext();
			// Deserialization is opened here and finished only after the object has been added to
			// the layer.
			DeserializationPackage package = SaveableSerializer.DeserializePartially(myLayerObject, context);
			SaveableLayerObject saveable = new SaveableLayerObject(ScreenRenderingContext.Instance, myKit, myTimeSeriesProperties, package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager);
			LayerObject layerObject = saveable.Obj;

			// The flag is applied only when requested and when the object is a
			// UserEnterableObject.
			if(myIsNewObjectEnteredByUser && layerObject is UserEnterableObject)
				((UserEnterableObject)layerObject).IsUserEntered = true;

			layer.AddLayerObject(layerObject);
			layer.LayerGroup.Host.Focus();
			layer.LayerGroup.SelectionManager.SelectedObject = layer.LayerGroup;
			SaveableSerializer.FinishDeserializationOf(package);
			return new RemoveLastPaneUndoAction(myChart, GetActionName(), proportions, this);
		}

		#endregion
	}
}
