namespace DalleZo.Avalanche.Charts.Annotations
{
    /// <summary>
    /// Factories that implement this decide how an arc object is drawn in each rendering context.
    /// </summary>
    public interface ArcVisualObjectDataSource
    {
        /// <summary>
        /// Returns arc visual object data for specific visual object, in specific context.
        /// </summary>
        ArcVisualObjectData GetArcData(VisualObject vobj, LayerRenderingContext context);
    }
}
