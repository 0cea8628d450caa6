using System.Collections.Generic;

namespace DataInspection
{
	/// <summary>
	/// Something whose inner data can be looked at: named data providers, data events, status
	/// events and log events.
	/// </summary>
	public interface IDataInspection
	{
		IDictionary<string, IDataProvider> GetAvailableDataProviders();

		IDictionary<string, IDataEvents> GetAvailableDataEvents();

		IDictionary<string, IStatusEvents> GetAvailableStatusEvents();

		IDictionary<string, ILogEvents> GetAvailableLogEvents();

		/// <summary>
		/// Fired when entries are added, removed or become obsolete. The event data may be null
		/// when the whole set changed.
		/// </summary>
		event DataInspectionChanged DataInspectionChanged;
	}
}
