/*
 * Keeps four name-keyed registries of data providers, data events, status events and log events.
 * Each GetAvailable method returns the live public dictionary itself, not a copy, so callers see
 * and can change the same entries, and Clear empties all four.
 */
using System.Collections.Generic;
using DalleZo.Utility;

namespace DataInspection
{
	public class DataInspectionImpl : RefCountedImpl, IDataInspection
	{

		public IDictionary<string, IDataProvider> GetAvailableDataProviders()
		{
			return DataProviders;
		}

		public IDictionary<string, IDataEvents> GetAvailableDataEvents()
		{
			return DataEvents;
		}

		public IDictionary<string, IStatusEvents> GetAvailableStatusEvents()
		{
			return StatusEvents;
		}

		public IDictionary<string, ILogEvents> GetAvailableLogEvents()
		{
			return LogEvents;
		}

		public event DataInspectionChanged DataInspectionChanged;

		/// <summary>
		/// Public fields, filled directly by other code and returned as-is by the GetAvailable
		/// methods.
		/// </summary>
		public Dictionary<string, IDataProvider> DataProviders = new Dictionary<string, IDataProvider>();
		public Dictionary<string, IDataEvents> DataEvents = new Dictionary<string, IDataEvents>();
		public Dictionary<string, IStatusEvents> StatusEvents = new Dictionary<string, IStatusEvents>();
		public Dictionary<string, ILogEvents> LogEvents = new Dictionary<string, ILogEvents>();

		public void Clear()
		{
			DataProviders.Clear();
			DataEvents.Clear();
			StatusEvents.Clear();
			LogEvents.Clear();
		}

		/// <summary>
		/// There is nothing to release here; the registries are emptied only by Clear.
		/// </summary>
		protected override void dispose()
		{
		}
	}
}
