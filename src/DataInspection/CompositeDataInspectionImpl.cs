/*
 * Combines several data inspections into one, reached by dotted key prefixes, with a built-in root
 * inspection under the empty key. myDataInspectionDict maps prefixes to inspections and myPrefixes
 * maps each inspection back to its prefix. The GetAvailable methods merge the children's
 * dictionaries under their prefixes, and change events from children are re-raised with the prefix
 * added to each item. Nested composites are flattened into this one's key map when added.
 */
namespace DataInspection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DalleZo.Utility;

	public class CompositeDataInspectionImpl : RefCountedImpl, IDataInspection
	{
		/// <summary>
		/// Holds the entries added through the Add* root methods; always present under the empty
		/// key, including after Clear.
		/// </summary>
		private DataInspectionImpl myRootDataInspection = new DataInspectionImpl();
		private Dictionary<IDataInspection, string> myPrefixes = new Dictionary<IDataInspection, string>();
		private Dictionary<string, IDataInspection> myDataInspectionDict = new Dictionary<string, IDataInspection>(); // indexed by prefix

		public CompositeDataInspectionImpl()
		{
			myDataInspectionDict[""] = myRootDataInspection;
		}

		/// <summary>
		/// Registers the child under key, subscribes to its changes, and by default reports an
		/// Added change with the key plus a dot, for example "quotes.".
		/// </summary>
		public void Add(string key, IDataInspection dataInspection, bool fireChanged = true)
		{
			myDataInspectionDict[key] = dataInspection;
			myPrefixes[dataInspection] = key;
			dataInspection.DataInspectionChanged += dataInspection_DataInspectionChanged;
		    if (fireChanged)
		    {
                RaiseDataInspectionChanged(this, ChangeEventData.CreateChangeList(dataInspection, ChangeType.Added, key + "."));
            }
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown key, as the dictionary indexer does;
		/// detaching the handler stops the child's later changes being forwarded.
		/// </summary>
		public void Remove(string key, bool fireChanged)
		{
		    var dataInspection = myDataInspectionDict[key];
			myDataInspectionDict.Remove(key);
			myPrefixes.Remove(dataInspection);

			dataInspection.DataInspectionChanged -= dataInspection_DataInspectionChanged;

			if (fireChanged)
			{
				RaiseDataInspectionChanged(this, ChangeEventData.CreateChangeList(dataInspection, ChangeType.Removed, key + "."));
			}
		}

		/// <summary>
		/// Same as the key overload, but finds the key through myPrefixes.
		/// </summary>
		public void Remove(IDataInspection dataInspection, bool fireChanged = true)
		{
			string key = myPrefixes[dataInspection];
			myDataInspectionDict.Remove(key);
			myPrefixes.Remove(dataInspection);

			dataInspection.DataInspectionChanged -= dataInspection_DataInspectionChanged;

			if (fireChanged)
			{
				RaiseDataInspectionChanged(this, ChangeEventData.CreateChangeList(dataInspection, ChangeType.Removed, key + "."));
			}
		}

		private void dataInspection_DataInspectionChanged(IDataInspection sender, IList<ChangeEventData> eventData)
		{
			// transform the event data to use the prefix
			var transformedEventData = TransformEventData(sender, eventData);

			// pass along the event
			RaiseDataInspectionChanged(this, transformedEventData);
		}

		private IList<ChangeEventData> TransformEventData(IDataInspection sender, IList<ChangeEventData> eventData)
		{
			// A child added as "a" gets prefix "a." while an empty prefix stays empty; a null
			// list, as FireChanged sends, passes through as null.
			var prefix = myPrefixes[sender];
			// append a "." if there isn't already on
			if (prefix != string.Empty && !prefix.EndsWith("."))
				prefix += ".";
			if (eventData == null)
				return null;
			return eventData.Select(data => new ChangeEventData(data, prefix)).ToList();
		}

		/// <summary>
		/// Copies the composite's current entries under keyPrefix, so its root lands at "sub." and
		/// its child "a" at "sub.a"; entries it gains later are not copied, and Dictionary.Add
		/// throws ArgumentException if a combined key already exists.
		/// </summary>
		public void Add(string keyPrefix, CompositeDataInspectionImpl composite, bool fireChanged = true)
		{
			// append a "." if there isn't already on
			if (keyPrefix != string.Empty && !keyPrefix.EndsWith("."))
				keyPrefix += ".";
			// add to mappings
			myPrefixes[composite] = keyPrefix;
			foreach (var kvp in composite.myDataInspectionDict)
			{
				myDataInspectionDict.Add(keyPrefix + kvp.Key, kvp.Value);
			}
			// attach to its events
			composite.DataInspectionChanged += dataInspection_DataInspectionChanged;

			if (fireChanged)
				FireChanged();
		}


        /// <summary>
        /// Removes the combined keys the composite has at removal time and stops forwarding its
        /// events; throws KeyNotFoundException if it was never added.
        /// </summary>
        public void Remove(CompositeDataInspectionImpl composite, bool fireChanged = true)
        {
            var keyPrefix = myPrefixes[composite];
            // append a "." if there isn't already on
            if (keyPrefix != string.Empty && !keyPrefix.EndsWith("."))
                keyPrefix += ".";
            // remove from mappings
            foreach (var kvp in composite.myDataInspectionDict)
            {
                myDataInspectionDict.Remove(keyPrefix + kvp.Key);
            }
            // detach from its events
            composite.DataInspectionChanged -= dataInspection_DataInspectionChanged;

            if (fireChanged)
                FireChanged();
        }

		/// <summary>
		/// Each Add* root method replaces any entry with the same key and raises a change with null
		/// data.
		/// </summary>
		public void AddDataProvider(string key, IDataProvider dataProvider)
		{
			myRootDataInspection.DataProviders[key] = dataProvider;
			FireChanged();
		}

		public void AddDataEvents(string key, IDataEvents dataEvents)
		{
			myRootDataInspection.DataEvents[key] = dataEvents;
			FireChanged();
		}

		public void AddStatusEvents(string key, IStatusEvents statusEvents)
		{
			myRootDataInspection.StatusEvents[key] = statusEvents;
			FireChanged();
		}

		public void AddLogEvents(string key, ILogEvents logEvents)
		{
			myRootDataInspection.LogEvents[key] = logEvents;
			FireChanged();
		}

		/// <summary>
		/// Raises no change event, unlike the Add* root methods.
		/// </summary>
		public void ClearRootElements()
		{
			myRootDataInspection.Clear();
		}

		public IDictionary<string, IDataProvider> RootDataProviders { get { return myRootDataInspection.DataProviders; } }
		public IDictionary<string, IDataEvents> RootDataEvents { get { return myRootDataInspection.DataEvents; } }
		public IDictionary<string, IStatusEvents> RootStatusEvents { get { return myRootDataInspection.StatusEvents; } }
		public IDictionary<string, ILogEvents> RootLogEvents { get { return myRootDataInspection.LogEvents; } }

		/// <summary>
		/// Selects which of an inspection's four dictionaries MergeDicts collects.
		/// </summary>
		private delegate IDictionary<string, T> GetDict<T>(IDataInspection dataInspection);
		private static GetDict<IDataProvider> s_getDataProviders = dict => dict.GetAvailableDataProviders(); 
		private static GetDict<IDataEvents> s_getDataEvents = dict => dict.GetAvailableDataEvents();
		private static GetDict<IStatusEvents> s_getStatusEvents = dict => dict.GetAvailableStatusEvents();
		private static GetDict<ILogEvents> s_getLogEvents = dict => dict.GetAvailableLogEvents();

        /// <summary>
        /// Builds a new dictionary on each call: with the root under "" holding provider "x" and
        /// child "a" holding "y", the result has keys "x" and "a.y". When two combined keys
        /// collide, the entry enumerated last wins.
        /// </summary>
        private IDictionary<string, T> MergeDicts<T>(GetDict<T> getDict)
		{
			var result = new Dictionary<string, T>();
			foreach (var key in myDataInspectionDict.Keys)
			{
				var dataInspection = myDataInspectionDict[key];
				var dict = getDict(dataInspection);
				var prefix = key == string.Empty || key.EndsWith(".") ? key : key + ".";
				foreach (var subKey in dict.Keys)
					result[prefix + subKey] = dict[subKey];
			}
			return result;

		}

		public IDictionary<string, IDataProvider> GetAvailableDataProviders()
		{
			return MergeDicts(s_getDataProviders);
		}

		public IDictionary<string, IDataEvents> GetAvailableDataEvents()
		{
			return MergeDicts(s_getDataEvents);
		}

		public IDictionary<string, IStatusEvents> GetAvailableStatusEvents()
		{
			return MergeDicts(s_getStatusEvents);
		}

		public IDictionary<string, ILogEvents> GetAvailableLogEvents()
		{
			return MergeDicts(s_getLogEvents);
		}

		public event DataInspectionChanged DataInspectionChanged;

		public void RaiseDataInspectionChanged(IDataInspection owner, IList<ChangeEventData> eventData)
		{
			// A null owner is reported as this composite.
			if (DataInspectionChanged != null)
				DataInspectionChanged(owner ?? this, eventData);
		}

		/// <summary>
		/// Drops all children and flattened entries from the key map and puts the root back under
		/// the empty key.
		/// </summary>
		public void Clear(bool fireEvent = true)
		{
			myDataInspectionDict.Clear();
			myDataInspectionDict[""] = myRootDataInspection;
			if (fireEvent)
				FireChanged();
		}

		private void FireChanged()
		{
			// Sends null change data, which TransformEventData passes through unchanged to any
			// parent composite.
			if (DataInspectionChanged != null) DataInspectionChanged(this, null);
		}

		protected override void dispose()
		{
		}
	}
}
