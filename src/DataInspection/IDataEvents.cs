namespace DataInspection
{
	/// <summary>
	/// A source of data events (see SimpleDataEventsImpl and SeriesEventsImpl).
	/// </summary>
	public interface IDataEvents
	{
	}
}
