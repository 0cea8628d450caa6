using System;
using System.Collections;

using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class AddLayerAsOverlayAction : UserAction
	{
		[SerializeReferenceOnly]
		private readonly Chart myChart;
		private SerializedSaveable myPackagedObject;
		private int myPaneNumber;
		private bool myDeleteGenerationSettings;
		
		public AddLayerAsOverlayAction(Chart chart, SerializedSaveable package, int paneNumber, bool deleteGenerationSettings)
		{
			myChart = chart;
			myPackagedObject = package;
			myPaneNumber = paneNumber;
			myDeleteGenerationSettings = deleteGenerationSettings;
		}

		#region IUndoAction Members

		public string GetActionName()
		{
			return "Add Layer";
		}

		public UndoAction PerformUserAction()
		{        
			Pane pane = myChart.GetPane(myPaneNumber);
			LayerGroup layerGroup = pane.LayerGroup;		

            // The scale control is created and added to the pane before deserialization because
            // the Layer constructor takes it as the layer's scale.
            ValueScaleControl valueScaleControl = new ValueScaleControl(layerGroup, myChart.ChartColors);
			pane.AddScale(valueScaleControl);

            IDictionary context = myChart.CreateContext();
			DeserializationPackage package = SaveableSerializer.DeserializePartially(myPackagedObject, context);
			
			Layer layer = new Layer(ScreenRenderingContext.Instance, myChart.Kit, myChart, package.Reader, package.SharedObjects, valueScaleControl, UndoBuffer.Get.PathManager);
			// Generation settings are cleared after the layer is deserialized and before it joins
			// the group.
			if(myDeleteGenerationSettings)
				layer.GenerationSettings = null;
			layerGroup.AddLayer(layer, false);

			SaveableSerializer.FinishDeserializationOf(package);

			return new RemoveOverlayAction(this, myChart, valueScaleControl.ValueScale);
		}

		#endregion

		[Serializable]
		public class RemoveOverlayAction : UndoAction
		{
			private UserAction myUserAction;

			[SerializeReferenceOnly]
			private Chart myChart;

			[SerializeReferenceOnly]
			private ValueScale myValueScale;

			public RemoveOverlayAction(UserAction userAction, Chart chart, ValueScale valueScale)
			{
				myUserAction = userAction;
				myChart = chart;
				myValueScale = valueScale;
			}

			#region IUndoAction Members

			public string GetActionName()
			{
				return myUserAction.GetActionName();
			}

			/// <summary>
			/// Undo removes every layer on the scale, not only the one this action added.
			/// </summary>
			public UserAction PerformUndoAction()
			{	
				LayerGroup layerGroup = myValueScale.LayerGroup;
				ArrayList layers = new ArrayList();
				foreach(Layer layer in myValueScale.Layers)
				{
					layers.Add(layer);	// ValueScale collection will be modified by the LayerGroup removal;
					layerGroup.RemoveLayer(layer);
				}

				// The pane is looked up after the layers are removed, using the layer group
				// captured before removal.
				Pane pane = myChart.GetPaneThatContains(layerGroup);
				pane.RemoveScale(myValueScale); //is the valueScaleControl

				// Disconnect the scale and layers from the outside world since we're holding on to them, so references like UndoAction don't keep them alive.
				myValueScale.DisconnectFromOutsideWorld();

				// Once disconnected, it's safe to tell the layered objects to clean themselves up, successfully disconnecting from any Tools they created.
				foreach(Layer layer in layers)
					layer.Dispose();
				
				// Now it is safe to dispose the scale as well.
				myValueScale.Dispose();

				// Returning the original user action makes redo deserialize the layer again from
				// its stored package.
				return myUserAction;
			}

			#endregion
		}
	}
}
