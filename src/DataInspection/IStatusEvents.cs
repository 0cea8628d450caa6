namespace DataInspection
{
	/// <summary>
	/// A source of status events; IStatusEvents&lt;T&gt; tells the status type.
	/// </summary>
	public interface IStatusEvents
	{
	}

	/// <summary>
	/// Fires StatusChanged with the new status.
	/// </summary>
	public interface IStatusEvents<T> : IStatusEvents
	{
		event StatusChangedEvent<T> StatusChanged;
	}
}
