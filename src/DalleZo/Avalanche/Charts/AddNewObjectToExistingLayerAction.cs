/*
 * Undoable user action that adds a layer object, carried as a serialized package, to an existing
 * layer. The constructor that takes a live LayerObject serializes it at once and disposes it, so
 * the action keeps only the package plus the kit and time-series properties needed to rebuild it.
 * Each run of PerformUserAction deserializes a fresh object, optionally marks it user-entered,
 * adds it to the layer and selects the layer group. It returns an UndoAddLayerObject that points
 * back to this action for redo.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class AddNewObjectToExistingLayerAction : UserAction
	{
		[SerializeReferenceOnly]
		private readonly Layer myLayer;
		private readonly SerializedSaveable myObject;
		private readonly string myDescription;
		private bool myIsNewObjectEnteredByUser;

        [AppDomainLifetime]
        private readonly Kit myKit;
        [SerializeReferenceOnly]
        private readonly TimeSeriesProperties myTimeSeriesProperties;

		/// <summary>
		/// The chained constructor serializes the object before this body runs, so disposing it
		/// here does not lose its state; the caller's instance is unusable afterwards.
		/// </summary>
		public AddNewObjectToExistingLayerAction(Layer layer, LayerObject layerObject, string description, Kit kit, TimeSeriesProperties timeSeriesProperties)
			: this(layer, SaveableSerializer.Serialize(new SaveableLayerObject(layerObject)), description, false, kit, timeSeriesProperties)
		{
			layerObject.Dispose();
		}

        public AddNewObjectToExistingLayerAction(Layer layer, SerializedSaveable layerObject, string description, Kit kit, TimeSeriesProperties timeSeriesProperties)
			: this(layer, layerObject, description, false, kit, timeSeriesProperties)
		{
		}

        public AddNewObjectToExistingLayerAction(Layer layer, SerializedSaveable layerObject, string description, bool isNewObjectEnteredByUser, Kit kit, TimeSeriesProperties timeSeriesProperties)
		{
			myLayer = layer;
			myObject = layerObject;
			myDescription = description;
			myIsNewObjectEnteredByUser = isNewObjectEnteredByUser;
            myKit = kit;
            myTimeSeriesProperties = timeSeriesProperties;
		}

		#region IUndoAction Members

		/// <summary>
		/// Returns the Action description used to Undo/Redo this action.
		/// </summary>
		public string GetActionName()
		{
			return "Add " + myDescription + " to the Chart";
		}

		/// <summary>
		/// Deserializes the object to add and adds it to the Layer.  Creates the undo action associated with this and returns it.
		/// </summary>
		public UndoAction PerformUserAction()
		{
            // The static CreateContext is used because this action holds a layer, not a chart, so
            // the context is built from the stored properties and kit.
            System.Collections.IDictionary context = Chart.CreateContext(myTimeSeriesProperties, myKit);

			DeserializationPackage package = SaveableSerializer.DeserializePartially(myObject, context);
			SaveableLayerObject saveable = new SaveableLayerObject(ScreenRenderingContext.Instance, myKit, myTimeSeriesProperties, package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager);
			LayerObject layerObject = saveable.Obj;

			// The flag is set only when it was requested and the object is a UserEnterableObject;
			// other objects are added unchanged.
			if(myIsNewObjectEnteredByUser && layerObject is UserEnterableObject)
				((UserEnterableObject)layerObject).IsUserEntered = true;

			myLayer.AddLayerObject(layerObject);
			// The new object is deselected, and the layer group rather than the object becomes the
			// selection.
			layerObject.OnDeselected();

			myLayer.LayerGroup.Host.Focus();
			myLayer.LayerGroup.SelectionManager.SelectedObject = myLayer.LayerGroup;
			// The package is finished only after the object sits in the layer.
			SaveableSerializer.FinishDeserializationOf(package);
			return new UndoAddLayerObject(layerObject, this, GetActionName());
		}

		#endregion
	}
}
