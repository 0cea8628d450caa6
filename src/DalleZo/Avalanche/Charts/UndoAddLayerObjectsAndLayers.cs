/*
 * Undoes a compound addition of layer objects and whole layers on a chart. Objects are removed and
 * disposed first. Each layer is then taken out of its group and disposed, and its value scale is
 * removed from the containing pane and disposed. References sit in small serializable holder
 * structs so each element carries the reference-only serialization attribute, and the stored user
 * action is returned as the redo step.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class UndoAddLayerObjectsAndLayers : UndoAction
	{
		public UndoAddLayerObjectsAndLayers(Chart chart,
			LayerObject[] layerObjects, Layer[] layers,
			UserAction action, string description)
		{
			myChart = chart;

			// The holder arrays hold structs, so their elements already exist and are filled in
			// place; a null array argument throws on Length.
			myObjects
				= new LayerObjectReferenceHolder[layerObjects.Length];
			for (int i = 0; i < layerObjects.Length; i++)
			{
				myObjects[i].LayerObject = layerObjects[i];
			}

			myLayers
				= new LayerReferenceHolder[layers.Length];
			for (int i = 0; i < layers.Length; i++)
			{
				myLayers[i].Layer = layers[i];
			}

			myUserAction = action;
			myDescription = description;
		}
		
		public string GetActionName()
		{
			return myDescription;
		}

		public UserAction PerformUndoAction()
		{
			foreach (LayerObjectReferenceHolder objectHolder in myObjects)
			{
				// Layer objects go before layers, so each object is still reachable through its
				// layer when it is removed.
				objectHolder.LayerObject.Layer.RemoveLayerObject(objectHolder.LayerObject);
				objectHolder.LayerObject.Dispose();
			}
			foreach (LayerReferenceHolder layerHolder in myLayers)
			{
				// The pane and the scale are captured while the layer is still in its group and
				// not yet disposed; only then are the layer and the scale removed.
				Pane pane = myChart.GetPaneThatContains(layerHolder.Layer.LayerGroup);
				ValueScale oldScale = layerHolder.Layer.ValueScale;
				
				layerHolder.Layer.LayerGroup.RemoveLayer(layerHolder.Layer);
				layerHolder.Layer.Dispose();
				
				pane.RemoveScale(oldScale);
				oldScale.Dispose();
			}

			return myUserAction;
		}
		
		[Serializable]
		private struct LayerObjectReferenceHolder
		{
			[SerializeReferenceOnly]
			public LayerObject LayerObject;
		}
		
		[Serializable]
		private struct LayerReferenceHolder
		{
			[SerializeReferenceOnly]
			public Layer Layer;
		}
		
		[SerializeReferenceOnly]
		private readonly Chart myChart = null;
		
		private readonly LayerObjectReferenceHolder[] myObjects = null;

		private readonly LayerReferenceHolder[] myLayers = null;

		private readonly UserAction myUserAction = null;

		private string myDescription = null;
	}
}
