/*
 * Deletes a chart pane as an undoable action. PerformUserAction removes and serializes the pane,
 * disposes the live object and returns a ResurrectPane holding the package, the index and the
 * earlier pane proportions. That action rebuilds a new Pane from the package, reinserts it and
 * returns a fresh DeletePaneAction for redo.
 */
using System;
using System.Collections;

using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class DeletePaneAction : UserAction
	{
		[SerializeReferenceOnly] private Chart myChart;
		/// <summary>
		/// Stored as a position, not a reference, because undo rebuilds the pane as a new object.
		/// </summary>
		private int myPaneNumber;

		public DeletePaneAction(Chart chart, Pane pane)
		{
			Param.NotNull(chart, pane);
			Param.PartOf(chart.Panes, pane);
			myChart = chart;
			myPaneNumber = chart.Panes.IndexOf(pane);
		}

		public string GetActionName()
		{
			return "Delete Pane";
		}

		public UndoAction PerformUserAction()
		{
			// Read before removal so undo can restore the original split between panes.
			int[] paneProportions = myChart.GetPaneProportions();
			Pane pane = myChart.GetPane(myPaneNumber);
			myChart.RemovePane(myPaneNumber);
			pane.LayerGroup.DisconnectFromOutsideWorld();
			foreach(ValueScale valueScale in pane.ValueScales)
				valueScale.ChartColors = null;
			SerializedSaveable packagedPane = SaveableSerializer.Serialize(pane, UndoBuffer.Get.PathManager);
			pane.Dispose();
			// Keeps the selection at the same position, or on the new last pane: deleting index 2
			// of 3 panes leaves PaneCount 2, so pane 1 is selected.
			int selectedPaneNumber = Math.Min(myPaneNumber, myChart.PaneCount - 1);
			myChart.SelectionManager.SelectedObject = myChart.GetPane(selectedPaneNumber).LayerGroup;
			return new ResurrectPane(myChart, packagedPane, myPaneNumber, paneProportions);
		}

		[Serializable]
		public class ResurrectPane : UndoAction
		{
			[SerializeReferenceOnly] private Chart myChart;
			private SerializedSaveable myPackagedPane;
			private int myPaneNumber;
			private int[] myPaneProportions;

			public ResurrectPane(Chart chart, SerializedSaveable packagedPane, int paneNumber, int[] paneProportions)
			{
				myChart = chart;
				myPackagedPane = packagedPane;
				myPaneNumber = paneNumber;
				myPaneProportions = paneProportions;
			}

			public string GetActionName()
			{
				return "Delete Pane";
			}

			public UserAction PerformUndoAction()
			{
				IDictionary context = myChart.CreateContext();
				DeserializationPackage package = SaveableSerializer.DeserializePartially(myPackagedPane, context);

				bool chartWasActive = myChart.IsActive;

				Pane pane = new Pane(myChart.Kit, myChart, ScreenRenderingContext.Instance, package.Reader, package.SharedObjects, myChart.SelectionManager);
				pane.LayerGroup.IsActive = chartWasActive;
				foreach(ValueScale scale in pane.ValueScales)
					scale.ChartColors = myChart.ChartColors;
				myChart.InsertPane(myPaneNumber, pane);
				// Applied after insertion, once the pane count is back to what it was when the
				// proportions were read.
				myChart.SetPaneProportions(myPaneProportions);

				SaveableSerializer.FinishDeserializationOf(package);
				return new DeletePaneAction(myChart, pane);
			}
		}
	}
}
