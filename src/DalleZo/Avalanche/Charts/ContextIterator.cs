using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// A class that helps iterate through Chart objects.
    /// </summary>
    public class ContextIterator
    {
        /// <summary>
        /// Iterates through the chart's layerobjects.
        /// When the LayerObjectFunction returns false, iteration through the objects
        /// of the current layer stops and continues with the next layer.
        /// </summary>
        /// <param name="context">The context to iterate in.</param>
        /// <param name="f">The function that will be execuited on every chart object.</param>
        public static void IterateThroughLayerObjects(ChartContext context, LayerObjectFunction f)
        {
            // Read the groups and get all the layers from them.
            LayerGroup[] layerGroups = context.LayerGroups;
            // Walks groups, then layers, then objects, in collection order.
            foreach (LayerGroup group in layerGroups)
            {
                // Read all the layers of each group.
                IList layers = group.Layers;
                foreach (Avalanche.Charts.Layer layer in layers)
                {
                    // Read all the Objects in each layer.
                    ICollection layerObjects = layer.LayerObjects;
                    // A false result from f only skips the rest of this layer; the walk always
                    // goes on to the next layer and group.
                    foreach (LayerObject obj in layerObjects)
                    {
                        // Execute the function using the layer object.
                        if(!f(obj))
                            break; // if the result is false then break this loop.
                    }
                }
            }
        }
    }
}
