using System.Collections.Generic;

namespace DataInspection
{
	/// <summary>
	/// One change of an IDataInspection: the key of the entry, what happened to it, which kind of
	/// entry it is and the entry itself.
	/// </summary>
	public class ChangeEventData
	{
		public ChangeEventData(string key, ChangeType changeType, ChangeTarget changeTarget, object targetProvider)
		{
			myKey = key;
			myChangeType = changeType;
			myChangeTarget = changeTarget;
			myTargetProvider = targetProvider;
		}

		/// <summary>
		/// Copies the change with its key put under the given prefix.
		/// </summary>
		public ChangeEventData(ChangeEventData data, string prefix)
			: this(prefix + data.Key, data.ChangeType, data.ChangeTarget, data.TargetProvider)
		{
		}

		/// <summary>
		/// One change of the given type for each entry that the inspection offers now, keyed
		/// prefix + entry key.
		/// </summary>
		public static IList<ChangeEventData> CreateChangeList(IDataInspection dataInspection, ChangeType changeType, string prefix)
		{
			List<ChangeEventData> changes = new List<ChangeEventData>();
			foreach (KeyValuePair<string, IDataProvider> kvp in dataInspection.GetAvailableDataProviders())
				changes.Add(new ChangeEventData(prefix + kvp.Key, changeType, ChangeTarget.Provider, kvp.Value));
			foreach (KeyValuePair<string, IDataEvents> kvp in dataInspection.GetAvailableDataEvents())
				changes.Add(new ChangeEventData(prefix + kvp.Key, changeType, ChangeTarget.DataEvents, kvp.Value));
			foreach (KeyValuePair<string, IStatusEvents> kvp in dataInspection.GetAvailableStatusEvents())
				changes.Add(new ChangeEventData(prefix + kvp.Key, changeType, ChangeTarget.StatusEvents, kvp.Value));
			foreach (KeyValuePair<string, ILogEvents> kvp in dataInspection.GetAvailableLogEvents())
				changes.Add(new ChangeEventData(prefix + kvp.Key, changeType, ChangeTarget.LogEvents, kvp.Value));
			return changes;
		}

		public string Key
		{
			get { return myKey; }
		}

		public ChangeType ChangeType
		{
			get { return myChangeType; }
		}

		public ChangeTarget ChangeTarget
		{
			get { return myChangeTarget; }
		}

		/// <summary>
		/// The entry that changed: an IDataProvider, IDataEvents, IStatusEvents or ILogEvents.
		/// </summary>
		public object TargetProvider
		{
			get { return myTargetProvider; }
		}

		private readonly string myKey;
		private readonly ChangeType myChangeType;
		private readonly ChangeTarget myChangeTarget;
		private readonly object myTargetProvider;
	}
}
