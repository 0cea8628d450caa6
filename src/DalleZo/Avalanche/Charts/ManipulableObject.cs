namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Marks the objects a chart tool can pick up and manipulate: layer objects and time scale
	/// objects. A tool hands the object it is working on out through GetManipulatedObject, and the
	/// chart then leaves that object to the tool while painting.
	/// </summary>
	public interface ManipulableObject
	{
	}
}
