/*
 * Records one zoom-in step as an action that can be undone. Performing it pushes the saved layer
 * group, reference time and bar width onto the chart's zoom history, and undoing it pops the
 * newest entry.
 */
using System;
using System.Drawing.Imaging;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class PushZoomInDataAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		private Chart		myChart;
		[SerializeReferenceOnly]
		private LayerGroup	myLayerGroup;
		private DateTime	myReferenceTime;
		private int		myAverageBarWidth;
		public PushZoomInDataAction(
			Chart		chart,
			LayerGroup	layerGroup,
			DateTime	referenceTime,
			int			avgBarWidth)
		{
			myChart = chart;
			myLayerGroup = layerGroup;
			myReferenceTime = referenceTime;
			myAverageBarWidth = avgBarWidth;
		}
		public string GetActionName()
		{
			return "PushZoomInData";
		}
		/// <summary>
		/// Returns itself as the undo action, so the same object alternates between the redo and
		/// undo roles.
		/// </summary>
		public UndoAction PerformUserAction()
		{
			myChart.ZoomingManager.PushZoomInData(
				myLayerGroup,
				myReferenceTime,
				myAverageBarWidth);
			return this;
		}
		public UserAction PerformUndoAction()
		{
			myChart.ZoomingManager.PopZoomInData();
			return this;
		}
	}
}
