/*
 * Brings a visual object to the top in two steps: its layer is raised within the layer group, then
 * the object is raised within that layer. Both previous positions, the layer's index in the group
 * and the object's height in its layer, are captured first. Undo restores both and returns a new
 * action so the move can be redone.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class BringVisualObjectToTopAction : UserAction
	{
		[SerializeReferenceOnly]
		private VisualObject myVisualObject = null;

		public BringVisualObjectToTopAction(VisualObject obj)
		{
			myVisualObject = obj;
		}
	
		public string GetActionName()
		{
			return "Bring Object to Top";
		}

		public UndoAction PerformUserAction()
		{
			Layer l = myVisualObject.Owner.Layer;
			LayerGroup lg = l.LayerGroup;
			// Both positions are read before either BringToTop call, since each call changes the
			// order being measured.
			int prevLayerHeight = lg.Layers.IndexOf(l);
			int prevObjectHeight = l.GetObjectZOrderHeight(myVisualObject);
			lg.BringToTop(l);
			l.BringToTop(myVisualObject);
			return new UndoBringVisualObjectToTop(myVisualObject, 
				prevLayerHeight, prevObjectHeight);
		}

		[Serializable]
		public class UndoBringVisualObjectToTop : UndoAction
		{
			[SerializeReferenceOnly]
			private VisualObject myVisualObject = null;
			
			private int myPrevLayerHeight = 0;
			
			private int myPrevObjectHeight = 0;

			public UndoBringVisualObjectToTop(VisualObject obj,
				int prevLayerHeight, int prevObjectHeight)
			{
				myVisualObject = obj;
				myPrevLayerHeight = prevLayerHeight;
				myPrevObjectHeight = prevObjectHeight;
			}

			public string GetActionName()
			{
				return "Bring Object to Top";
			}

			public UserAction PerformUndoAction()
			{
				// The layer is found again through the object's owner, so undo acts on the layer
				// that holds the object at that time.
				Layer l = myVisualObject.Owner.Layer;
				LayerGroup lg = l.LayerGroup;
				lg.SetLayerZOrder(l, myPrevLayerHeight);
				l.SetObjectZOrderHeight(myVisualObject, myPrevObjectHeight);
				return new BringVisualObjectToTopAction(myVisualObject);
			}
		}
	}
}
