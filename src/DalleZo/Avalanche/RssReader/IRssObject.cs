namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Marks the objects the RSS category and channel tree holds and selects: categories,
	/// channels and items.
	/// </summary>
	public interface IRssObject
	{
	}
}
