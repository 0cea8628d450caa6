/*
 * Makes deleting a layer object an undoable action. Performing the delete records the object's
 * index and each of its visual objects' z-order heights, removes the object, serializes it and
 * disposes it. It then returns a ResurrectLayerObject holding that data. Undo rebuilds the object
 * in the layer's chart context, reinserts it at the saved index, reapplies the heights and returns
 * a fresh delete action for redo.
 */
using System;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.Utility;


namespace DalleZo.Avalanche.Charts {

	[Serializable]
	public class DeleteLayerObjectAction : UserAction {

		
		[SerializeReferenceOnly]

		readonly LayerObject	myObject;


		public DeleteLayerObjectAction(LayerObject layerObject) {

			myObject = layerObject;
		}


		public string GetActionName() {

			return "Delete Object";
		}


		public UndoAction PerformUserAction() {

			Layer		layer = myObject.Layer;

			VisualObject[]	objArray = myObject.GetVisualObjects();

			int[]		objectHeights = new int[objArray.Length];

			// Heights and the index are read while the object is still in the layer, so they must
			// come before RemoveLayerObject.
			for (int i=0; i<objArray.Length; i++) {

				objectHeights[i] = layer.GetObjectZOrderHeight(objArray[i]);
			}

			int		index = layer.GetLayerObjectIndex(myObject);

			layer.RemoveLayerObject(myObject);

			// The object is serialized after removal but before Dispose, so the package captures
			// it before it is torn down.
			SerializedSaveable	package = SaveableSerializer.Serialize(new SaveableLayerObject(myObject),
										UndoBuffer.Get.PathManager);

			myObject.Dispose();

			return new DeleteLayerObjectAction.ResurrectLayerObject(layer, package, index, objectHeights);
		}



		[Serializable]
		public class ResurrectLayerObject : UndoAction {


			[SerializeReferenceOnly]

			readonly Layer				myLayer;


			SerializedSaveable	myPackagedObject;

			int[]				myObjectHeights;

			int				myLayerObjectIndex;


			public ResurrectLayerObject(Layer layer, SerializedSaveable package, int layerObjectIndex,
							int[] objectHeights) {

				myLayer = layer;

				myPackagedObject = package;

				myObjectHeights = objectHeights;

				myLayerObjectIndex = layerObjectIndex;
			}


			public string GetActionName() {

				return "Delete Object";
			}


			public UserAction PerformUndoAction() {

				IDictionary		extensionTable = Chart.CreateContext(myLayer.ChartContext);

				DeserializationPackage	package = SaveableSerializer.DeserializePartially(myPackagedObject, extensionTable);

				LayerObject		layerObject = new SaveableLayerObject(ScreenRenderingContext.Instance,
								myLayer.ChartContext.Kit, myLayer.ChartContext.TimeSeriesProperties,
                                package.Reader, package.SharedObjects, UndoBuffer.Get.PathManager).Obj;

				myLayer.InsertLayerObject(layerObject, myLayerObjectIndex);

				VisualObject[] visualObjects = layerObject.GetVisualObjects();
				Pair[] heightsAndObjects = new Pair[visualObjects.Length];
				// Each height is paired by position, which requires GetVisualObjects to return the
				// same count and order as at deletion; fewer stored heights would throw.
				for (int i=0; i < heightsAndObjects.Length; i++) {
					heightsAndObjects[i].First = visualObjects[i];
					heightsAndObjects[i].Second = myObjectHeights[i];
				}

				Array.Sort(heightsAndObjects, new Chart.HeightComparer());
				foreach (Pair pair in heightsAndObjects) {
					myLayer.SetObjectZOrderHeight((VisualObject)pair.First, (int)pair.Second);
				}

				SaveableSerializer.FinishDeserializationOf(package);

				// Wrapping the rebuilt object in a new delete action lets undo and redo alternate.
				return new DeleteLayerObjectAction(layerObject);
			}
		}
	}
}
