

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Tells when the points behind a series changed.
	/// </summary>
	public interface IPointDataChangedNotificator
	{
		event DalleZo.Utility.VoidFunction OnDataChangedEvent;
	}
}
