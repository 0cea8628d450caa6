/*
 * Undoes the addition of a pane by removing and disposing the chart's last pane, then restoring
 * the pane proportions saved beforehand. It acts on whichever pane is last when undo runs. The
 * stored user action is returned as the redo step.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class RemoveLastPaneUndoAction : UndoAction
	{
		[SerializeReferenceOnly]
		private readonly Chart myChart = null;

		private int[] myPaneProportions = null;

		private UserAction myAction = null;
		
		private string myDescription = null;

		public RemoveLastPaneUndoAction(Chart chart, string description,
			int[] paneProportions,
			UserAction action)
		{
			myChart = chart;
			myDescription = description;
			myPaneProportions = paneProportions;
			myAction = action;
		}
		
		public string GetActionName()
		{
			return myDescription;
		}

		public UserAction PerformUndoAction()
		{
			// The pane is fetched before removal so it can still be disposed after the chart drops
			// it.
			Pane p = myChart.GetPane(myChart.PaneCount - 1);
			myChart.RemovePane(myChart.PaneCount - 1);
			p.Dispose();
			
			// Proportions are reset only after the pane count has shrunk, so the saved array
			// matches the remaining panes.
			myChart.SetPaneProportions(myPaneProportions);

			return myAction;
		}
	}
}
