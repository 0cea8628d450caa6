/*
 * Exposes one time series to data-inspection clients as named data, status and log event sources.
 * Assigning TimeSeries detaches any earlier series, wraps the new one in a TimeSeriesView,
 * subscribes to its change, status and disposal signals and rebuilds one event object per field.
 * When the view reports changed bars, the handler turns them into single-value or prepended-range
 * notifications on the matching field's event object, then fires a general data event. Disposal of
 * the series, or of this provider, unhooks the handlers and clears the series and view references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataInspection
{
    public class TimeSeriesDataProvider : DalleZo.Utility.RefCountedImpl, IDataInspection, ITimeSeriesProvider, IDataProvider, IDataEvents, IStatusEvents<StatusCode>, IStatusEvents, ILogEvents
    {
        public TimeSeriesDataProvider()
        {}

        public DalleZo.Avalanche.TimeSeriesSuite.TimeSeries TimeSeries
        {
            get { return myTimeSeries; }

            set
            {
                // Detaches handlers from any previous series and view first, so a replaced series
                // no longer drives this provider's events.
                ReleaseTimeSeries();
                // Resetting to MinValue marks that no first buffered time has been seen, so the
                // next multi-bar change is treated as an initial prepend.
                myPreviousFirstTimeInBuffer = DateTime.MinValue;
                myTimeSeries = value;
                myTimeSeriesView = new TimeSeriesView(myTimeSeries, TimeSeriesView.ObservationType.Weak);
                myTimeSeriesView.BarsInRangeChanged += new BarsInRangeChanged(myTimeSeriesView_BarsInRangeChanged);
                myTimeSeries.FirstTimeChanged += new FirstTimeChanged(myTimeSeries_FirstTimeChanged);
                myTimeSeries.LastTimeChanged += new LastTimeChanged(myTimeSeries_LastTimeChanged);
                myTimeSeries.StatusChangedEvent += new StatusChanged(myTimeSeries_StatusChangedEvent);

                // Only the first matching type gets a disposal handler; ReleaseTimeSeries tests
                // the same types in the same order, so the same handler is removed.
                if (myTimeSeries is DalleZo.Utility.RefCountedImpl)
                    (myTimeSeries as DalleZo.Utility.RefCountedImpl).Disposed += new DalleZo.Utility.RefCountedDisposed(TimeSeriesDataProvider_RefCountedDisposed);
                else if (myTimeSeries is DalleZo.Avalanche.Utility.RefCountedStatusSource)
                    (myTimeSeries as DalleZo.Avalanche.Utility.RefCountedStatusSource).Disposed += new DalleZo.Utility.RefCountedDisposed(TimeSeriesDataProvider_RefCountedDisposed);
                else if (myTimeSeries is DalleZo.Avalanche.IDisposeSignal)
                    (myTimeSeries as DalleZo.Avalanche.IDisposeSignal).Disposed += new Disposed(TimeSeriesDataProvider_Disposed);

                // Must run after myTimeSeries is assigned because it reads the new series' Fields.
                InitializeDataEvents();
            }
        }

        private void TimeSeriesDataProvider_Disposed(IDisposable obj)
        {
            OnDisposed(obj);
        }

        private void TimeSeriesDataProvider_RefCountedDisposed(DalleZo.Utility.RefCounted obj)
        {
            OnDisposed(obj);
        }

        private void OnDisposed(object obj)
        {
            // The change data is built before ReleaseTimeSeries clears the references, and
            // listeners are told afterward, so they see the provider already detached.
            var eventData = ChangeEventData.CreateChangeList(this, ChangeType.ObjectDisposed, "");
            ReleaseTimeSeries();

            if (myDataInspectionChanged != null)
                myDataInspectionChanged(this, eventData);
        }

        protected override void dispose()
        {
            ReleaseTimeSeries();
        }

        private void InitializeDataEvents()
        {
            myDataEvents.Clear();

            // Keys are the prefix plus the field name, e.g. "SeriesEvents.Close" for a field named
            // Close; the generic argument follows FieldType so the handler can cast back to
            // SeriesEventsImpl<double> or SeriesEventsImpl<int>.
            foreach (var field in myTimeSeries.Fields)
                myDataEvents.Add(SeriesEventsPrefix + field.Name, Activator.CreateInstance(typeof(SeriesEventsImpl<>).MakeGenericType(field.FieldType)) as IDataEvents);
            // RaiseSimpleDataEvent looks up this fixed key, so every change notification depends
            // on this entry existing.
            myDataEvents.Add("SimpleDataEvents", new SimpleDataEventsImpl());
        }

        private void ClearDataEvents()
        {
            myDataEvents.Clear();
        }

        private void ReleaseTimeSeries()
        {
            // Returns early when no series is attached, so a release from both OnDisposed and
            // dispose does no harm.
            if (myTimeSeries == null)
                return;

            // Removing a newly created delegate works because delegate equality compares target
            // and method, matching the instance added in the setter.
            myTimeSeriesView.BarsInRangeChanged -= new BarsInRangeChanged(myTimeSeriesView_BarsInRangeChanged);
            myTimeSeries.FirstTimeChanged -= new FirstTimeChanged(myTimeSeries_FirstTimeChanged);
            myTimeSeries.LastTimeChanged -= new LastTimeChanged(myTimeSeries_LastTimeChanged);
            myTimeSeries.StatusChangedEvent -= new StatusChanged(myTimeSeries_StatusChangedEvent);
            if (myTimeSeries is DalleZo.Utility.RefCountedImpl)
                (myTimeSeries as DalleZo.Utility.RefCountedImpl).Disposed -= new DalleZo.Utility.RefCountedDisposed(TimeSeriesDataProvider_RefCountedDisposed);
            else if (myTimeSeries is DalleZo.Avalanche.Utility.RefCountedStatusSource)
                (myTimeSeries as DalleZo.Avalanche.Utility.RefCountedStatusSource).Disposed -= new DalleZo.Utility.RefCountedDisposed(TimeSeriesDataProvider_RefCountedDisposed);
            else if (myTimeSeries is DalleZo.Avalanche.IDisposeSignal)
                (myTimeSeries as DalleZo.Avalanche.IDisposeSignal).Disposed -= new Disposed(TimeSeriesDataProvider_Disposed);
            myTimeSeries = null;
            // Drops this provider's reference on the view created in the setter before forgetting
            // it.
            myTimeSeriesView.DecrementRefCount();
            myTimeSeriesView = null;
        }

        private void myTimeSeries_StatusChangedEvent(StatusSource source)
        {
            LogText("Status changed: code {0}, description {1}", source.StatusCode, source.StatusDescription);
            // Subscribers receive only the status code; the description goes only to the log.
            if (myStatusChanged != null)
                myStatusChanged(source.StatusCode);
        }

        private void myTimeSeries_LastTimeChanged(Timeline source)
        {
            LogText("Last time changed");
        }

        private void myTimeSeries_FirstTimeChanged(Timeline source)
        {
            LogText("First time changed");
        }

        private void myTimeSeriesView_BarsInRangeChanged(TimeSeries source, System.DateTime from, System.DateTime to, TimeSeriesField changedField)
        {
            LogText("BarsInRangeChanged: from {0} to {1}{2}", from, to, " for field " + changedField.DisplayName);
            foreach (var key in myDataEvents.Keys)
            {
                // Only prefixed keys are handled; a changed field named "ALL" matches every field,
                // otherwise only the key whose suffix equals the changed field's name.
                if (!IsSeriesEvent(key))
                    continue;
                if (changedField.Name != "ALL" && GetSeriesFieldName(key) != changedField.Name)
                    continue;

                var fieldName = GetSeriesFieldName(key);
                var field = GetSeriesField(fieldName);

                // Equal from and to means a single bar changed: its value is raised both with the
                // view's DataCount as the index and with its time.
                if (from == to)
                {
                    if (field.FieldType == typeof(double))
                    {
                        var val = myTimeSeriesView.GetData<double>(from, field);
                        var events = myDataEvents[key] as SeriesEventsImpl<double>;
                        events.RaiseIndexedValueChanged(myTimeSeriesView.DataCount, val);
                        events.RaiseTimeIndexedValueChanged(from, val);
                    }
                    if (field.FieldType == typeof(int))
                    {
                        var val = myTimeSeriesView.GetData<int>(from, field);
                        var events = myDataEvents[key] as SeriesEventsImpl<int>;
                        events.RaiseIndexedValueChanged(myTimeSeriesView.DataCount, val);
                        events.RaiseTimeIndexedValueChanged(from, val);
                    }
                }
                else if (from < myPreviousFirstTimeInBuffer || myPreviousFirstTimeInBuffer == DateTime.MinValue)
                {
                    // MinValue or MaxValue bounds act as open ends and are replaced by the view's
                    // first ready time and last time.
                    if (from == DateTime.MinValue || from == DateTime.MaxValue)
                        from = myTimeSeriesView.FirstReadyTime;
                    if (to == DateTime.MinValue || to == DateTime.MaxValue)
                        to = myTimeSeriesView.LastTime;
                    // With no earlier first time, the range end is recorded, so the whole from..to
                    // range is prepended; this value stays for later keys in the same loop.
                    if (myPreviousFirstTimeInBuffer == DateTime.MinValue)
                        myPreviousFirstTimeInBuffer = to;

                    if (field.FieldType == typeof(double))
                    {
                        myTimeSeriesView.GetData<double>(from, field);
                        var events = myDataEvents[key] as SeriesEventsImpl<double>;
                        // The range ends at the previous first time, or at from when that lies
                        // before from; e.g. previous first 10:00 and from 09:00 give 09:00 to
                        // 10:00, the bars newly in front of the buffer.
                        var other = myTimeSeriesView.GetData<double>(from, myPreviousFirstTimeInBuffer >= from ? myPreviousFirstTimeInBuffer : from, field);
                        events.RaiseRangePrepended(other);
                    }
                    if (field.FieldType == typeof(int))
                    {
                        myTimeSeriesView.GetData<int>(from, field);
                        var events = myDataEvents[key] as SeriesEventsImpl<int>;
                        // For int fields the range is raised only when the view's first ready time
                        // moved earlier than the recorded time, or none is recorded.
                        if (myTimeSeriesView.FirstReadyTime < myPreviousFirstTimeInBuffer || myPreviousFirstTimeInBuffer == DateTime.MinValue)
                        {
                            var other = myTimeSeriesView.GetData<int>(from, myPreviousFirstTimeInBuffer, field);
                            events.RaiseRangePrepended(other);
                        }
                    }
                }
            }
            // Recorded after all keys so the next change compares against the current buffer
            // start; the simple data event then fires on every call, even when no field matched.
            myPreviousFirstTimeInBuffer = myTimeSeriesView.FirstReadyTime;
            RaiseSimpleDataEvent();
        }

        private static TimeSeriesField GetSeriesField(string fieldName)
        {
            // Searches StandardFields only; Single throws when zero or several entries match, so
            // each series key must name exactly one standard field.
            return StandardFields.AsArray.Single(item => item.Name == fieldName);
        }

        private string GetSeriesFieldName(string key)
        {
            // Strips the prefix, so "SeriesEvents." plus a name gives back that name.
            return key.Remove(0, SeriesEventsPrefix.Length);
        }

        private void RaiseSimpleDataEvent()
        {
            var events = myDataEvents["SimpleDataEvents"] as SimpleDataEventsImpl;
            events.Raise(this);
        }

        private bool IsSeriesEvent(string key)
        {
            return key.StartsWith(SeriesEventsPrefix);
        }

		private void LogText(string text)
        {
			if (myLog != null)
				myLog(text);
		}

        private void LogText(string text, params object[] args)
        {
            if (myLog != null)
                myLog(string.Format(text, args));
        }

        public T[] GetData<T>(string fieldName)
        {
            // Returns null rather than an empty array when no series is attached; the requested
            // field is built from the name together with typeof(T).
            if (myTimeSeries == null)
                return null;
            return myTimeSeriesView.GetData<T>(new TimeSeriesField(fieldName, typeof(T))).ToArray();
		}

        public IList<string> GetFields()
        {
			// With no series an empty list is returned; otherwise display names, not the Name
			// values used in event keys.
			if (myTimeSeries == null)
				return new List<string>();
            return myTimeSeries.Fields.ToList().Select(item => item.DisplayName).ToList();
        }

        public IDictionary<string, IDataProvider> GetAvailableDataProviders()
        {
            // Each call builds a new dictionary mapping "TimeSeries" to this provider; the status
            // and log lookups below do the same.
            return new Dictionary<string, IDataProvider>
                       {{"TimeSeries", this}};
		}

        public IDictionary<string, IDataEvents> GetAvailableDataEvents()
        {
			// Returns the internal dictionary itself, so callers see it emptied and refilled
			// whenever a new series is assigned.
			return myDataEvents;
		}

        public IDictionary<string, IStatusEvents> GetAvailableStatusEvents()
        {
            return new Dictionary<string, IStatusEvents>
                       {{"TimeSeries", this}};
        }

        public IDictionary<string, ILogEvents> GetAvailableLogEvents()
        {
            return new Dictionary<string, ILogEvents>
                       {{"TimeSeries", this}};
        }
        
        /// <summary>
        /// The public events forward to private backing events, which the handlers raise after a
        /// null check.
        /// </summary>
        public event DataInspectionChanged DataInspectionChanged
        {
            add { myDataInspectionChanged += value; }
            remove { myDataInspectionChanged -= value; }
        }

        public event StatusChangedEvent<StatusCode> StatusChanged
		{
            add { myStatusChanged += value; }
            remove { myStatusChanged -= value; }
        }

        public event LogEvent Log
        {
            add { myLog += value; }
            remove { myLog -= value; }
        }

        public void RaiseDataInspectionChanged(IDataInspection owner, IList<ChangeEventData> eventData)
        {
            // A null owner is replaced by this provider as the event sender.
            if (myDataInspectionChanged != null)
                myDataInspectionChanged(owner == null ? this : owner, eventData);
        }

		/// <summary>
		/// Marks per-field entries in myDataEvents and is stripped to recover the field name.
		/// </summary>
		const string SeriesEventsPrefix = "SeriesEvents.";
        Dictionary<string, IDataEvents> myDataEvents = new Dictionary<string, IDataEvents>();

        TimeSeries myTimeSeries;
        TimeSeriesView myTimeSeriesView;
        /// <summary>
        /// DateTime.MinValue means no first buffered time has been recorded yet.
        /// </summary>
        DateTime myPreviousFirstTimeInBuffer = DateTime.MinValue;
        DateTime myPreviousLastTimeInBuffer = DateTime.MinValue;

        event DataInspectionChanged myDataInspectionChanged;
        event StatusChangedEvent<StatusCode> myStatusChanged;
        event LogEvent myLog;
    }
}
