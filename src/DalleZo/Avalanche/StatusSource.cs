namespace DalleZo.Avalanche
{
	/// <summary>
	/// An object whose data has a status: a code, a text describing it, and an event raised when
	/// either changes.
	/// </summary>
	public interface StatusSource
	{
		StatusCode StatusCode { get; }

		StatusDescription StatusDescription { get; }

		event StatusChanged StatusChangedEvent;
	}
}
