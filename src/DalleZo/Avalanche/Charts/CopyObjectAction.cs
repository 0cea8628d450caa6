using System;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// This action represents copying of objects in the layer
    /// it uses the serialization and file path manager
    /// </summary>
    [Serializable]
    public class CopyObjectAction : UserAction
    {
        /// <summary>
        /// New layer object
        /// </summary>
        [NonSerialized]
        private LayerObject myObj = null;

        /// <summary>
        /// Serialized object
        /// </summary>
        private SerializedSaveable myObject;

        /// <summary>
        /// Layer
        /// </summary>
        [SerializeReferenceOnly]
        private Layer myLayer = null;

        /// <summary>
        /// Description
        /// </summary>
        private string myDescription = "";

        /// <summary>
        /// The object is serialized right away and then disposed, so the caller must not use it
        /// after this call; each perform rebuilds a fresh copy.
        /// </summary>
        public CopyObjectAction(LayerObject obj, Layer layer, string description)
        {
            myLayer = layer;
            SaveableLayerObject c = new SaveableLayerObject(obj);
            myObject = SaveableSerializer.Serialize(c, UndoBuffer.Get.PathManager);
            obj.Dispose();
            myDescription = description;
        }

        /// <summary>
        /// performs this action and return undo action
        /// </summary>
        public UndoAction PerformUserAction()
        {
            ChartContext chartContext = myLayer.ChartContext;
            // Deserialization is split: the layer object is built and added to the layer before
            // the shared state is finished.
            DeserializationPackage pack = SaveableSerializer.DeserializePartially(myObject, Chart.CreateContext(chartContext));
            myObj = new SaveableLayerObject(ScreenRenderingContext.Instance, chartContext.Kit, chartContext.TimeSeriesProperties, pack.Reader, pack.SharedObjects, UndoBuffer.Get.PathManager).Obj;

            myLayer.AddLayerObject(myObj);
            // The new copy is added unselected.
            myObj.OnDeselected();
            // This must follow AddLayerObject, since finishing the deserialization may need the
            // object to be in the layer already.
            SaveableSerializer.FinishDeserializationOf(pack);

            return new UndoAddLayerObject(myObj, this, myDescription);
        }


        /// <summary>
        /// Get action name
        /// </summary>
        public string GetActionName()
        {
            return myDescription;
        }

        public LayerObject GetLayerObject
        {
            get { return myObj; }
        }
    }
}
