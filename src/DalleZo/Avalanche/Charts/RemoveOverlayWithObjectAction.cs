/*
 * Undoes an overlay addition on one pane by removing that pane's top layer and the value scale the
 * layer used, then disposing both. The top layer is taken as it stands when undo runs. The action
 * name and the redo step both come from the wrapped user action.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class RemoveOverlayWithObjectAction : UndoAction
	{
		[SerializeReferenceOnly]
		private readonly Chart myChart = null;

		private int myPaneNumber = 0;

		private UserAction myAction = null;

		public RemoveOverlayWithObjectAction(Chart chart, int paneNumber,
			UserAction action)
		{
			myChart = chart;
			myPaneNumber = paneNumber;
			myAction = action;
		}

		public string GetActionName()
		{
			return myAction.GetActionName();
		}

		public UserAction PerformUndoAction()
		{
			Pane p = myChart.GetPane(myPaneNumber);
			Layer l = p.LayerGroup.TopLayer;
			p.LayerGroup.RemoveLayer(l);
			// The scale is read from the layer after it leaves the group but before the layer is
			// disposed.
			ValueScale v = l.ValueScale;
			p.RemoveScale(v);
			l.Dispose();
			v.Dispose();
			return myAction;
		}
	}
}
