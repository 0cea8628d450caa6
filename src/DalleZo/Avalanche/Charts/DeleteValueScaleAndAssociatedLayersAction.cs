/*
 * Deletes a value scale together with its first layer as an undoable action. PerformUserAction
 * records the layer's height and the scale's index in its pane, detaches both, serializes them
 * into one package and disposes them. The returned resurrect action builds new objects from that
 * package and reinserts them at the recorded positions. It then returns a new delete action aimed
 * at the rebuilt scale, so undo and redo can alternate.
 */
using System;
using System.Collections;

using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class DeleteValueScaleAndAssociatedLayersAction : UserAction
	{
		[SerializeReferenceOnly] private Chart myChart;
		[SerializeReferenceOnly] private ValueScale myValueScale;

		public DeleteValueScaleAndAssociatedLayersAction(Chart chart, ValueScale valueScale)
		{
			Param.NotNull(chart, valueScale);
			myChart = chart;
			myValueScale = valueScale;
		}

		public string GetActionName()
		{
			return "Delete Layer";
		}

		public UndoAction PerformUserAction()
		{
			LayerGroup layerGroup = myValueScale.LayerGroup;
			// Only the first layer is removed and saved, so the scale must have at least one
			// layer.
			Layer layer = (Layer)myValueScale.Layers[0];
			ArrayList layersToDelete = new ArrayList(myValueScale.Layers);

			// Height and scale index are read before removal so undo can reinsert both at their
			// former positions.
			int layerHeight = layerGroup.GetLayerHeight(layer);
			layerGroup.RemoveLayer(layer);

			Pane pane = myChart.GetPaneThatContains(layerGroup);
			int valueScaleIndex = pane.GetValueScaleIndex(myValueScale);
			pane.RemoveScale(myValueScale);
			myValueScale.DisconnectFromOutsideWorld();

			// Both objects go under one "ValueScaleAndLayer" element, which undo opens with a
			// matching XmlReadBlock and reads back scale first, then layer.
			SerializedSaveable packagedValueScaleAndLayer = SaveableSerializer.Serialize(new Saveable[] { myValueScale, layer }, "ValueScaleAndLayer", UndoBuffer.Get.PathManager);
			UndoAction undoAction = new ResurrectValueScaleAndAssociatedLayersAction(myChart, pane, packagedValueScaleAndLayer, valueScaleIndex, layerHeight);

			layer.Dispose();
			myValueScale.Dispose();
			return undoAction;
		}

		[Serializable]
		public class ResurrectValueScaleAndAssociatedLayersAction : UndoAction
		{
			[SerializeReferenceOnly] private Chart myChart;
			/// <summary>
			/// The pane itself is not deleted, so the same pane object later receives the rebuilt
			/// scale and layer.
			/// </summary>
			[SerializeReferenceOnly] private Pane myPane;
			private SerializedSaveable myValueScale;
			private int myValueScaleIndex;
			private int myLayerHeight;

			public ResurrectValueScaleAndAssociatedLayersAction(Chart chart, Pane pane, SerializedSaveable valueScale, int valueScaleIndex, int layerHeight)
			{
				Param.NotNull(chart, pane, valueScale);
				myChart = chart;
				myPane = pane;
				myValueScale = valueScale;
				myValueScaleIndex = valueScaleIndex;
				myLayerHeight = layerHeight;
			}

			public string GetActionName()
			{
				return "Delete Layer";
			}

			public UserAction PerformUndoAction()
			{
				IDictionary context = myChart.CreateContext();
				DeserializationPackage package = SaveableSerializer.DeserializePartially(myValueScale, context);
				using(new XmlReadBlock(package.Reader, "ValueScaleAndLayer"))
				{
					ValueScale valueScale = new ValueScale(myChart.ChartColors, ScreenRenderingContext.Instance, package.Reader, package.SharedObjects);
					// The layer is built around the newly read scale, so it must be constructed
					// after it.
					Layer layer = new Layer(ScreenRenderingContext.Instance, myChart.Kit, myChart, package.Reader, package.SharedObjects, valueScale, UndoBuffer.Get.PathManager);
					valueScale.ConnectToOutsideWorld(myPane.LayerGroup, myChart.ChartColors);
					myPane.InsertScale(myValueScaleIndex, valueScale);
					myPane.LayerGroup.InsertLayer(myLayerHeight, layer, true);
					SaveableSerializer.FinishDeserializationOf(package);
					return new DeleteValueScaleAndAssociatedLayersAction(myChart, valueScale);
				}
			}
		}
	}
}
