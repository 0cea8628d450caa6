/*
 * Undoes the addition of one layer object. Undo removes the object from the layer it currently
 * reports, disposes it, and returns the stored user action as the redo step.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class UndoAddLayerObject : UndoAction
	{
		[SerializeReferenceOnly]
		private readonly LayerObject myObject = null;
		
		private readonly UserAction myUserAction = null;

		private string myDescription = null;

		public UndoAddLayerObject(LayerObject layerObject, UserAction action, string description)			
		{
			myObject = layerObject;
			myUserAction = action;
			myDescription = description;
		}
		
		public string GetActionName()
		{
			return myDescription;
		}

		public UserAction PerformUndoAction()
		{
			// The layer is read before the object is removed and disposed.
			Layer l = myObject.Layer;

			l.RemoveLayerObject(myObject);
			myObject.Dispose();

			return myUserAction;
		}
	}
}
