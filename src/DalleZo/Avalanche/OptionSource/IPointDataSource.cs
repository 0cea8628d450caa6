

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A series of points calculated for an option source chart or table.
	/// </summary>
	public interface IPointDataSource : IPointDataChangedNotificator
	{
		PointData[] GetData();
		string ShortName { get; set; }
	}
}
