/*
 * Undoable user action that rebuilds a whole pane from a serialized package and appends it after
 * the existing panes. The pane proportions are recorded before insertion and passed, together with
 * this action, to the returned RemoveLastPaneUndoAction.
 */
using System;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class AddPaneAction : UserAction
	{
		[SerializeReferenceOnly]
		private readonly Chart myChart;
		private SerializedSaveable myPackagedObject;
		private bool myDeleteGenerationSettings;
		
		public AddPaneAction(Chart chart, SerializedSaveable serializedPane, bool deleteGenerationSettings)
		{
			myChart = chart;
			myPackagedObject = serializedPane;
			myDeleteGenerationSettings = deleteGenerationSettings;
		}

		#region IUndoAction Members

		public string GetActionName()
		{
			return "Add Pane";
		}

		public UndoAction PerformUserAction()
		{
			int[] proportions = myChart.GetPaneProportions();
			IDictionary context = myChart.CreateContext();
			DeserializationPackage package = SaveableSerializer.DeserializePartially(myPackagedObject, context);
			Pane pane = new Pane(myChart.Kit, myChart, ScreenRenderingContext.Instance, package.Reader, package.SharedObjects, myChart.SelectionManager);
			// When set, generation settings are cleared on every layer of the deserialized pane,
			// not only the first.
			if(myDeleteGenerationSettings)
			{
				foreach(Layer layer in pane.LayerGroup.Layers)
					layer.GenerationSettings = null;
			}
			// Inserting at PaneCount makes the new pane the last one.
			myChart.InsertPane(myChart.PaneCount, pane);

			SaveableSerializer.FinishDeserializationOf(package);
			return new RemoveLastPaneUndoAction(myChart, GetActionName(), proportions, this);
		}

		#endregion
	}
}
