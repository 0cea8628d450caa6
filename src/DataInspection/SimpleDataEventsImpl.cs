namespace DataInspection
{
	/// <summary>
	/// Data events that only tell that the data of a provider changed.
	/// </summary>
	public class SimpleDataEventsImpl : IDataEvents
	{
		public event DataProviderChanged DataChanged;

		/// <summary>
		/// Fires DataChanged for the given provider (null: the data went away).
		/// </summary>
		public void Raise(IDataProvider provider)
		{
			if (DataChanged != null)
				DataChanged(provider);
		}
	}
}
