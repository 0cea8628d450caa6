using System;
using System.Windows.Forms;

using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// This Action is undone with an instance of RemoveOverlayWithObjectAction.  See that action's header for more details on why
	/// that's necessary.
	/// </summary>
	[Serializable]
	public class AddNewObjectAsOverlayAction : UserAction
	{
		/// <summary>
		/// Chart, time series properties and the object package are all the action keeps. Perform
		/// rebuilds a new object from the package each time it runs, so redo never reuses a
		/// disposed instance.
		/// </summary>
		[SerializeReferenceOnly]
		private readonly Chart myChart;
		private readonly SerializedSaveable myLayerObject;
		private readonly string myObjectDescription;
		private int myPaneNumber;
		private bool myIsNewObjectEnteredByUser;

        [AppDomainLifetime]
        private readonly Kit myKit;
        [SerializeReferenceOnly]
        private readonly TimeSeriesProperties myTimeSeriesProperties;

        /// <summary>
		/// Creates an action for a new object to be created in a generated worksheet's pane as an overlay.  When the action is undone by this,
		/// RemoveOverlayWithObjectAction is used to remove the overlay.
		/// </summary>
		public AddNewObjectAsOverlayAction(Chart chart, SerializedSaveable layerObject, string objectDescription, int paneNumber, Kit kit, TimeSeriesProperties timeSeriesProperties)
			: this(chart, layerObject, objectDescription, paneNumber, false, kit, timeSeriesProperties)
		{
		}

		/// <summary>
		/// Creates an action for a new object to be created in a generated worksheet's pane as an overlay.  When the action is undone by this,
		/// RemoveOverlayWithObjectAction is used to remove the overlay.
		/// </summary>
		public AddNewObjectAsOverlayAction(Chart chart, SerializedSaveable layerObject, string objectDescription, int paneNumber, bool isNewObjectEnteredByUser, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			myChart = chart;
			myLayerObject = layerObject;
			myObjectDescription = objectDescription;
			myPaneNumber = paneNumber;
			myIsNewObjectEnteredByUser = isNewObjectEnteredByUser;
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
		}

		public string GetActionName()
		{
			return "Add " + myObjectDescription + " to the Chart";
		}

		public UndoAction PerformUserAction()
		{
			Pane pane = myChart.GetPane(myPaneNumber);
			LayerGroup layerGroup = pane.LayerGroup;
			System.Collections.IDictionary context = myChart.CreateContext();
			// Deserialization is split in two. The object is built from the partial package and
			// attached to the pane first, and FinishDeserializationOf runs only after that, on
			// both branches.
			DeserializationPackage package = SaveableSerializer.DeserializePartially(myLayerObject, context);
			SaveableLayerObject saveable = new SaveableLayerObject(ScreenRenderingContext.Instance, myKit, myTimeSeriesProperties, package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager);
			LayerObject layerObject = saveable.Obj;


			// The user-entered flag only reaches objects that are UserEnterableObject. Other
			// objects ignore it.
			if(myIsNewObjectEnteredByUser && layerObject is UserEnterableObject)
				((UserEnterableObject)layerObject).IsUserEntered = true;

			Layer layer;
			// A pane holding a single empty layer takes the object directly, with no new overlay.
			// Undo then removes only the object, and the empty layer stays.
			if(layerGroup.Layers.Count == 1 && ((Layer)layerGroup.Layers[0]).LayerObjects.Count == 0)
			{
				layer = (Layer)layerGroup.Layers[0];
				layer.AddLayerObject(layerObject);
				SaveableSerializer.FinishDeserializationOf(package);
				return new UndoAddLayerObject(layerObject, this, GetActionName());
			}
			else
			{
                // Otherwise the object gets its own value scale and layer. Undo must take that
                // whole overlay away, so RemoveOverlayWithObjectAction is returned instead of
                // UndoAddLayerObject.
                ValueScaleControl valueScaleControl = new ValueScaleControl(layerGroup, myChart.ChartColors);
				pane.AddScale(valueScaleControl);
				Layer newLayer = new Layer(valueScaleControl, myChart);
				layerGroup.AddLayer(newLayer, false);
				newLayer.AddLayerObject(layerObject);
				newLayer.LayerGroup.SelectionManager.SelectedObject = valueScaleControl.ValueScale;
				valueScaleControl.Focus();
				SaveableSerializer.FinishDeserializationOf(package);
				return new RemoveOverlayWithObjectAction(myChart, myPaneNumber, this);
			}
		}
	}
}
