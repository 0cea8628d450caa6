/*
 * Gathers the layers that have generation settings within the scope of a selected chart element.
 * Null, a time scale or a time-scale object searches every layer group of the given chart; a layer
 * group, a value scale, a layer object or a visual object narrows the search to its own layers.
 * Any other type gives an empty list.
 */
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
	public class LayerWithGenerationSettingFinder
	{
		/// <summary>
		/// The chart argument is read only in the whole-chart branch; the other branches find their
		/// layers through the context object.
		/// </summary>
		public static IList GetLayersWithGenerationSettings(Chart chart, object objectOrObjectsContext)
		{
			ArrayList foundLayers = new ArrayList();
			if (	objectOrObjectsContext is TimeScale || 
				objectOrObjectsContext == null ||
				objectOrObjectsContext is TimeScaleObject)
			{
				foreach (LayerGroup layerGroup in chart.LayerGroups)
				{
					foreach (Layer layer in layerGroup.Layers)
					{
						if (layer.GenerationSettings != null)
						{
							foundLayers.Add(layer);
						}
					}
				}
			}
			else if (objectOrObjectsContext is LayerGroup)
			{
				LayerGroup layerGroup = (LayerGroup)objectOrObjectsContext;
				foreach (Layer layer in layerGroup.Layers)
				{
					if (layer.GenerationSettings != null)
					{
						foundLayers.Add(layer);
					}
				}
			}
			else if (objectOrObjectsContext is ValueScale)
			{
				//
				// There is only one layer in a value scale, because the value
				// scaling and edit lines are not shared between layers in the
				// same value scale.
				//
				Layer layer = (Layer)((ValueScale)objectOrObjectsContext).Layers[0];
				if (layer.GenerationSettings != null)
				{
					foundLayers.Add(layer);
				}
			}
			else if (objectOrObjectsContext is LayerObject)
			{
				// A layer object and a visual object each add at most one layer, their own or
				// their owner's.
				Layer layer = ((LayerObject)objectOrObjectsContext).Layer;
				if (layer.GenerationSettings != null)
				{
					foundLayers.Add(layer);
				}
			}
			else if (objectOrObjectsContext is VisualObject)
			{
				Layer layer = ((VisualObject)objectOrObjectsContext).Owner.Layer;
				if (layer.GenerationSettings != null)
				{
					foundLayers.Add(layer);
				}
			}
			return foundLayers;
		}
	}
}
