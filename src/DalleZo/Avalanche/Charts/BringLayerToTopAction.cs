/*
 * Moves a layer to the top of its layer group as an undoable user action. PerformUserAction
 * records the layer's index in the group's Layers list before moving it. The returned undo object
 * puts the layer back at that index and returns a fresh bring-to-top action, so the step can be
 * redone.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class BringLayerToTopAction : UserAction
	{
		[SerializeReferenceOnly]
		private Layer myLayer = null;

		public BringLayerToTopAction(Layer layer)
		{
			myLayer = layer;
		}
	
		public string GetActionName()
		{
			return "Bring Layer to Top";
		}

		public UndoAction PerformUserAction()
		{
			LayerGroup lg = myLayer.LayerGroup;
			// The index must be read before BringToTop reorders the list, since undo feeds it back
			// to SetLayerZOrder.
			int oldZOrder = lg.Layers.IndexOf(myLayer);
			lg.BringToTop(myLayer);
			return new UndoBringLayerToTop(myLayer, oldZOrder);
		}

		[Serializable]
		public class UndoBringLayerToTop : UndoAction
		{
			[SerializeReferenceOnly]
			private Layer myLayer = null;

			private int myPosition = 0;

			public UndoBringLayerToTop(Layer layer, int position)
			{
				myLayer = layer;
				myPosition = position;
			}

			public string GetActionName()
			{
				return "Bring Layer to Top";
			}

			public UserAction PerformUndoAction()
			{
				// The group is looked up through the layer when undo runs, so the group that holds
				// the layer at that moment is the one reordered.
				myLayer.LayerGroup.SetLayerZOrder(myLayer, myPosition);
				return new BringLayerToTopAction(myLayer);
			}
		}
	}
}
