namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Marks the layer objects a user draws over the data (lines, fans, arcs, texts...), as
	/// opposed to the data sources and studies.
	/// </summary>
	public interface Annotation
	{
	}
}
