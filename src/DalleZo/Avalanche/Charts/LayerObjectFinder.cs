/*
 * Finds the data-providing layer objects that relate to a selected chart element.
 * GetMainLayerObjects expands the context (a visual object, layer object, layer, value scale,
 * layer group, chart or time-scale object) into the layer objects it covers, and visitLayerObject
 * filters each one. GetMainLayerObject uses that list to choose a single object, preferring
 * user-entered objects when there are several.
 */
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts
{
	public class LayerObjectFinder
	{
		/// <summary>
		/// Keeps only data source providers; with findUserEnteredOnly it also requires a
		/// user-enterable object that is marked as user-entered; with findNotGeneratedOnly it drops
		/// objects that their layer's generation settings report as generated.
		/// </summary>
		private static void visitLayerObject(
			LayerObject			layerObject, 
			IList					layerObjectList,
			bool					findUserEnteredOnly,
			bool					findNotGeneratedOnly)
		{
			if (layerObject is ChartDataSourceProvider)
			{
				if (!findUserEnteredOnly || (layerObject is UserEnterableObject &&
					((UserEnterableObject)layerObject).IsUserEntered))
				{
					// An object with no layer or no generation settings counts as not generated
					// and is kept.
					if (	findNotGeneratedOnly && 
						layerObject.Layer != null &&
						layerObject.Layer.GenerationSettings != null &&
						layerObject.Layer.GenerationSettings.IsGenerated(layerObject))
					{
						return;
					}
					layerObjectList.Add(layerObject);
				}
			}
		}
		public static IList GetMainLayerObjects(
			object					objectOrObjectsContext, 
			bool					findUserEnteredOnly,
			bool					findNotGeneratedOnly)
		{
			ArrayList layerObjectList = new ArrayList();
			if (objectOrObjectsContext is VisualObject)
			{
				// A visual object stands for its owning layer object, so only that single owner is
				// checked.
				visitLayerObject(
					((VisualObject)objectOrObjectsContext).Owner, 
					layerObjectList,
					findUserEnteredOnly,
					findNotGeneratedOnly);
			}
			else if (objectOrObjectsContext is LayerObject)
			{
				visitLayerObject(
					(LayerObject)objectOrObjectsContext, 
					layerObjectList,
					findUserEnteredOnly,
					findNotGeneratedOnly);
			}
			else if (objectOrObjectsContext is Layer)
			{
				foreach (LayerObject layerObject in ((Layer)objectOrObjectsContext).LayerObjects)
				{
					visitLayerObject(
						layerObject, 
						layerObjectList,
						findUserEnteredOnly,
						findNotGeneratedOnly);
				}
			}
			else if (objectOrObjectsContext is ValueScale)
			{
				// A value scale and a layer group both cover every object in each of their layers.
				foreach (Layer layer in ((ValueScale)objectOrObjectsContext).Layers)
				{
					foreach (LayerObject layerObject in layer.LayerObjects)
					{
						visitLayerObject(
							layerObject, 
							layerObjectList,
							findUserEnteredOnly,
							findNotGeneratedOnly);
					}
				}
			}
			else if (objectOrObjectsContext is LayerGroup)
			{
				foreach (Layer layer in ((LayerGroup)objectOrObjectsContext).Layers)
				{
					foreach (LayerObject layerObject in layer.LayerObjects)
					{
						visitLayerObject(
							layerObject,
							layerObjectList,
							findUserEnteredOnly,
							findNotGeneratedOnly);
					}
				}
			}
			else if (objectOrObjectsContext is Chart)
			{
				foreach (LayerGroup layerGroup in ((Chart)objectOrObjectsContext).LayerGroups)
				{
					foreach (Layer layer in layerGroup.Layers)
					{
						foreach (LayerObject layerObject in layer.LayerObjects)
						{
							visitLayerObject(
								layerObject,
								layerObjectList,
								findUserEnteredOnly,
								findNotGeneratedOnly);
						}
					}
				}
			}
			else if (objectOrObjectsContext is TimeScaleObject)
			{
				// A time-scale object reaches the whole chart through its owner's chart context,
				// so it is searched in the same way as a Chart.
				foreach (LayerGroup layerGroup in ((TimeScaleObject)objectOrObjectsContext).Owner.ChartContext.LayerGroups)
				{
					foreach (Layer layer in layerGroup.Layers)
					{
						foreach (LayerObject layerObject in layer.LayerObjects)
						{
							visitLayerObject(
								layerObject,
								layerObjectList,
								findUserEnteredOnly,
								findNotGeneratedOnly);
						}
					}
				}
			}
			else
			{
				// Any other context type fails the parameter check; if execution continues, the
				// list returned is empty.
				Param.Check(false);
			}
			return layerObjectList;
		}
		/// <summary>
		/// Returns the only candidate when there is exactly one, or null when there is none. With
		/// several it filters again to user-entered objects and returns one only if exactly one
		/// remains; for example, three providers with one user-entered give that one, and three
		/// with two user-entered give null.
		/// </summary>
		public static LayerObject GetMainLayerObject(
			object					objectOrObjectsContext, 
			bool					findNotGeneratedOnly)
		{
			IList layerObjectList = GetMainLayerObjects(
				objectOrObjectsContext, 
				false,
				findNotGeneratedOnly);
			if (layerObjectList.Count == 1)
			{
				return (LayerObject)layerObjectList[0];
			}
			else if (layerObjectList.Count == 0)
			{
				return null;
			}
			layerObjectList = GetMainLayerObjects(
				objectOrObjectsContext, 
				true,
				findNotGeneratedOnly);
			if (layerObjectList.Count == 1)
			{
				return (LayerObject)layerObjectList[0];
			}
			return null;
		}
	}
}
