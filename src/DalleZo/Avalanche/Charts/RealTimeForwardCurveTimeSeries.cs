/*
 * Keeps a live forward curve with one point per expiry date, and each point's Close value copied
 * from its record's RECENT field. The constructor sorts the records by expiry, carrying the symbol
 * names along, and subscribes to each record's status and field events. Both event handlers find
 * the sending record by reference, write its value into myFieldsArrays at that record's sorted
 * index, and raise range, timeline or status notifications. Iterators, time bounds and info
 * lookups all read the same index-aligned arrays: expiries, values and present flags. The overall
 * status is recomputed from every record after each status event, and dispose detaches from the
 * records and releases them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Welmenia.Charts;

namespace DalleZo.Avalanche.Charts
{
    public class RealTimeForwardCurveTimeSeries :
        RefCountedImpl, TimeSeries, ForwardCurveTimeSeries
    {
        #region constructor & destructor
        public RealTimeForwardCurveTimeSeries(
            TimeSeriesProperties timeSeriesProperties, IList recordList, IList expDateList,
            string descriptiveName, IList symbolNames)
        {
            // Each index of the three lists must describe the same contract, so all three lists
            // need equal length.
            Param.Check(recordList.Count == expDateList.Count);
            Param.Check(symbolNames.Count == recordList.Count);
            myTimeSeriesProperties = timeSeriesProperties;
            int count = recordList.Count;
            myRecordArray = new Record[count];
            myExpDateArray = new DateTime[count];
            myValuePresentArray = new bool[count];
            // Holds one value per field per curve point, and only the two record event handlers
            // write to it.
            myFieldsArrays = new FieldsArrays(count, Fields);
            myDescriptiveName = descriptiveName;
            mySymbolNames = new string[count];
            for (int i = 0; i < count; ++i)
            {
                myRecordArray[i] = (Record)recordList[i];
                myValuePresentArray[i] = false;
                myRecordArray[i].ReadField(StandardRecordFields.RECENT);
                // The handlers look up the sender's position when an event arrives rather than
                // capturing it now, so subscribing before the sort below is fine.
                myRecordArray[i].StatusChangedEvent += OnRecordStatusChangedEvent;
                myRecordArray[i].FieldsChangedEvent += OnFieldsChangedEvent;
                mySymbolNames[i] = (string)symbolNames[i];
            }
            GetAggregation();
            // This is an insertion sort by expiry. Slots 0 to i-1 are already sorted, and any
            // later expiry moves one slot right together with its record and symbol name. For
            // example, expiries Jun, Mar, Sep become Mar, Jun after i=1, and Sep stays in slot 2.
            for (int i = 0; i < count; ++i)
            {
                DateTime expDate = (DateTime)expDateList[i];
                Record record = (Record)recordList[i];
                string symbolName = (string)symbolNames[i];
                int j;
                for (j = i - 1; j >= 0; --j)
                {
                    if (myExpDateArray[j].CompareTo(expDate) <= 0)
                        break;
                    myExpDateArray[j + 1] = myExpDateArray[j];
                    myRecordArray[j + 1] = myRecordArray[j];
                    mySymbolNames[j + 1] = mySymbolNames[j];
                }
                // An expiry equal to its left neighbour is moved ten days later, so Mar 15 twice
                // becomes Mar 15 and Mar 25. Only the immediate neighbour is compared.
                if (j >= 0 && myExpDateArray[j] == expDate)
                    expDate = expDate.AddDays(10);
                myExpDateArray[j + 1] = expDate;
                myRecordArray[j + 1] = record;
                mySymbolNames[j + 1] = symbolName;
            }
            // Replays status for every record, so records that are already Ok fill their values
            // and the overall status gets computed. No listener can be attached during
            // construction, so this only sets state.
            for (int i = 0; i < count; ++i)
            {
                OnRecordStatusChangedEvent(myRecordArray[i]);
            }

        }

        /// <summary>
        /// Removes both handlers and then releases one reference per record, which makes this
        /// series the owner of the records it was given.
        /// </summary>
        protected override void dispose()
        {
            for (int i = 0; i < myRecordArray.Length; ++i)
            {
                myRecordArray[i].StatusChangedEvent -= OnRecordStatusChangedEvent;
                myRecordArray[i].FieldsChangedEvent -= OnFieldsChangedEvent;
                myRecordArray[i].DecrementRefCount();
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Runs for each field update from any subscribed record. A record that is not in the array
        /// is ignored.
        /// </summary>
        private void OnFieldsChangedEvent(Record record, RecordField[] changedFields)
        {
            for (int recordArrayIndex = 0; recordArrayIndex < myRecordArray.Length; ++recordArrayIndex)
            {
                if (record == myRecordArray[recordArrayIndex])
                {
                    ArrayList fieldsChanged = new ArrayList();
                    for (int i = 0; i < ourRecordFields.Length; ++i)
                    {
                        RecordField rf = ourRecordFields[i];
                        TimeSeriesField tsf = ourFields[i];
                        Object recordFieldValue = record.ReadField(rf);
                        // RECENT is read either as a Price or as a boxed double. Any other boxed
                        // type makes the unboxing cast throw.
                        double value = recordFieldValue is Price ? ((Price)recordFieldValue).AsDouble : (double)recordFieldValue;
                        double oldValue = myFieldsArrays.GetValue(tsf, recordArrayIndex);
                        // Uses exact comparison, so an unchanged value is not rewritten and raises
                        // nothing.
                        if (value != oldValue)
                        {
                            myFieldsArrays.SetValue(tsf, recordArrayIndex, value);
                            if (!fieldsChanged.Contains(tsf))
                                fieldsChanged.Add(tsf);
                        }
                    }

                    if (fieldsChanged.Count > 0 && myTimeSeriesChanged != null)
                    {
                        // The left bound is the previous expiry only when the index is above 1, so
                        // indices 0 and 1 both get MinValue. The right bound is MaxValue at the
                        // last index. With five points, index 2 gives exp[1] to exp[3], and index
                        // 4 gives exp[3] to MaxValue.
                        DateTime el = recordArrayIndex > 1 ? myExpDateArray[recordArrayIndex - 1] : DateTime.MinValue;
                        DateTime er = recordArrayIndex < myRecordArray.Length - 1 ? myExpDateArray[recordArrayIndex + 1] : DateTime.MaxValue;
                        // Passes StandardFields.All rather than the list of fields that actually
                        // changed.
                        myTimeSeriesChanged(this, el, er, StandardFields.All);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Copies values on Ok, raises a timeline or bars change, then recomputes the overall
        /// status and reports a transition.
        /// </summary>
        private void OnRecordStatusChangedEvent(StatusSource source)
        {
            // Despite its name, this holds the status from before this event, which is compared
            // against the recomputed status at the end.
            StatusCode newStatus = StatusCode;
            bool newValuePresent = false;
            // Statuses other than Ok skip the value copy and only feed the recompute.
            if (source.StatusCode == StatusCode.Ok)
            {
                Record record = (Record)source;
                for (int recordArrayIndex = 0; recordArrayIndex < myRecordArray.Length; ++recordArrayIndex)
                {
                    if (record == myRecordArray[recordArrayIndex])
                    {
                        // The first Ok for a point sets its present flag. From then on
                        // GetStatusCode treats a Waiting state on that record as Ok.
                        if (!myValuePresentArray[recordArrayIndex])
                        {
                            myValuePresentArray[recordArrayIndex] = true;
                            newValuePresent = true;
                        }

                        ArrayList fieldsChanged = new ArrayList();
                        for (int i = 0; i < ourRecordFields.Length; ++i)
                        {
                            RecordField rf = ourRecordFields[i];
                            TimeSeriesField tsf = ourFields[i];
                            Object recordFieldValue = record.ReadField(rf);
                            double value = recordFieldValue is Price ? ((Price)recordFieldValue).AsDouble : (double)recordFieldValue;
                            double oldValue = myFieldsArrays.GetValue(tsf, recordArrayIndex);
                            if (value != oldValue)
                            {
                                myFieldsArrays.SetValue(tsf, recordArrayIndex, value);
                                if (!fieldsChanged.Contains(tsf))
                                    fieldsChanged.Add(tsf);
                            }
                        }

                        // On the first arrival, TimelineChanged is raised below instead. A later
                        // Ok that carries a new value raises a full-range bars change.
                        if (!newValuePresent && fieldsChanged.Count > 0 && myTimeSeriesChanged != null)
                            myTimeSeriesChanged(this, DateTime.MinValue, DateTime.MaxValue, StandardFields.All);
                        
                        break;
                    }
                }

                if (newValuePresent && myTimelineChanged != null)
                    myTimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
            }

            // Caches the recomputed status for StatusCode and StatusDescription.
            myStatusCode = GetStatusCode();
            if (myStatusCode != newStatus && myStatusChanged != null)
                myStatusChanged(this);
        }
        #endregion

        #region TimeSeries implementation
        public TimeSeriesField[] Fields
        { get { return ourFields; } }

        public TimeSeriesField DefaultField
        { get { return StandardFields.Close; } }

        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
        {
            // The single-date lookup passes d alone, and the overload below also passes d1 and d2.
            // Both pass the sorted expiries and the symbol names, which share one index.
            return ForwardCurveExtendedTimeSeriesInfoAtTimeFactory.Create(
                myDescriptiveName, mySymbolNames, DateTime.MaxValue, myExpDateArray, d);
        }

        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
        {
            return ForwardCurveExtendedTimeSeriesInfoAtTimeFactory.Create(
                myDescriptiveName, mySymbolNames, DateTime.MaxValue, myExpDateArray, d, d1, d2);
        }
        #endregion

        #region iterators
        /// <summary>
        /// Walks the curve points by expiry at or before d, using the expiries, values and present
        /// flags that share one index.
        /// </summary>
        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            return new ForwardCurveTimeSeriesIterator(d, myExpDateArray, myFieldsArrays, myValuePresentArray);
        }
        
        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            // Builds the time axis from the aggregation alone, not from the expiry dates.
            return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, GetAggregation());
        }
        #endregion

        #region TimeSeriesReadMethod implementation
        public Aggregation GetAggregation()
        {
            return myTimeSeriesProperties.Aggregation;
        }
        public CanonicalSession[] GetSessions()
        {
            // Reports no trading sessions, as an empty array.
            return new CanonicalSession[0];
        }
        public object GetIdentity()
        {
            return this; // nobody is holding TimeSeries for long
        }
        /// <summary>
        /// Always reports the series as expired.
        /// </summary>
        public bool Expired { get { return true; } }
        #endregion

        #region Timeline implementation
        /// <summary>
        /// Each accessor combines or removes delegates in a private field. The handlers above raise
        /// BarsInRangeChanged, TimelineChanged and StatusChangedEvent.
        /// </summary>
        public event BarsInRangeChanged BarsInRangeChanged
        {
            add { myTimeSeriesChanged = (BarsInRangeChanged)Delegate.Combine(myTimeSeriesChanged, value); }
            remove { myTimeSeriesChanged = (BarsInRangeChanged)Delegate.Remove(myTimeSeriesChanged, value); }
        }

        public event TimelineIdentityChanged TimelineIdentityChanged
        {
            add { myTimelineIdentityChanged = (TimelineIdentityChanged)Delegate.Combine(myTimelineIdentityChanged, value); }
            remove { myTimelineIdentityChanged = (TimelineIdentityChanged)Delegate.Remove(myTimelineIdentityChanged, value); }
        }

        public event TimelineChanged TimelineChanged
        {
            add { myTimelineChanged = (TimelineChanged)Delegate.Combine(myTimelineChanged, value); }
            remove { myTimelineChanged = (TimelineChanged)Delegate.Remove(myTimelineChanged, value); }
        }

        public event LastTimeChanged LastTimeChanged
        {
            add { myLastTimeChanged = (LastTimeChanged)Delegate.Combine(myLastTimeChanged, value); }
            remove { myLastTimeChanged = (LastTimeChanged)Delegate.Remove(myLastTimeChanged, value); }
        }

        public event FirstTimeChanged FirstTimeChanged
        {
            add { myFirstTimeChanged = (FirstTimeChanged)Delegate.Combine(myFirstTimeChanged, value); }
            remove { myFirstTimeChanged = (FirstTimeChanged)Delegate.Remove(myFirstTimeChanged, value); }
        }

        public DateTime LastTime
        {
            get
            {
                // With two or more points this is exactly the last expiry, and with one point it
                // is a day later. An empty curve throws IndexOutOfRangeException here.
                return myExpDateArray[myExpDateArray.Length - 1] +
                    (myExpDateArray.Length == 1 ? TimeSpan.FromDays(1.0) : TimeSpan.FromDays(0.0));
            }
        }

        /// <summary>
        /// Mirrors LastTime, so a single point at expiry E spans E minus one day to E plus one day.
        /// </summary>
        public DateTime FirstTime
        {
            get
            {
                return myExpDateArray[0] - // not exactly, but will be N trade days earlier
                    (myExpDateArray.Length == 1 ? TimeSpan.FromDays(1.0) : TimeSpan.FromDays(0.0));
            }
        }

        public bool HasFirstTime
        {
            get 
            { 
                // Only a Daily aggregation reports a first time.
                return myTimeSeriesProperties.Aggregation == Aggregation.Daily; 
            }
        }

        public TimeSeriesDataInfo GetDataInfo()
        {
            // Recomputes the status here instead of reading the cached myStatusCode.
            return new TimeSeriesDataInfo(FirstTime, LastTime, GetStatusCode() == StatusCode.Ok);            
        }
        #endregion
        
        #region StatusSource implementation
        public StatusCode StatusCode
        { get { return myStatusCode; } }

        private StatusCode GetStatusCode()
        {
            // Any record in Error makes the whole curve Error.
            for (int i = 0; i < myRecordArray.Length; ++i)
            {
                if (myRecordArray[i].StatusCode == StatusCode.Error)
                    return StatusCode.Error;
            }
            for (int i = 0; i < myRecordArray.Length; ++i)
            {
                // A Waiting record blocks Ok only while its point has no value yet. Every other
                // combination counts as Ok.
                if (myRecordArray[i].StatusCode == StatusCode.Waiting && !myValuePresentArray[i])
                    return StatusCode.Waiting;
            }
            return StatusCode.Ok;
        }

        public StatusDescription StatusDescription
        {
            get
            {
                // Chooses the description from the cached status, so it changes only after a
                // status event has been handled.
                if (StatusCode == StatusCode.Ok)
                    return myOkStatusDescription;
                else if (StatusCode == StatusCode.Waiting)
                    return myDownloadingStatusDescription;
                else
                    return myErrorStatusDescription;
            }
        }
        #endregion

        #region "remaining" event implementations
        public event StatusChanged StatusChangedEvent
        {
            add { myStatusChanged = (StatusChanged)Delegate.Combine(myStatusChanged, value); }
            remove { myStatusChanged = (StatusChanged)Delegate.Remove(myStatusChanged, value); }
        }

        public event FieldsChanged FieldsChanged
        {
            add { myFieldsChanged = (FieldsChanged)Delegate.Combine(myFieldsChanged, value); }
            remove { myFieldsChanged = (FieldsChanged)Delegate.Remove(myFieldsChanged, value); }
        }
        #endregion

        // event multicast
        private BarsInRangeChanged myTimeSeriesChanged;
        private TimelineIdentityChanged myTimelineIdentityChanged;
        private TimelineChanged myTimelineChanged;
        private LastTimeChanged myLastTimeChanged;
        private FirstTimeChanged myFirstTimeChanged;
        private StatusChanged myStatusChanged;
        private FieldsChanged myFieldsChanged;

        // actual data
        internal static TimeSeriesField[] ourFields = new TimeSeriesField[] { StandardFields.Close };
        /// <summary>
        /// Paired by index with ourFields: RECENT at index i fills Close at index i in both
        /// handlers.
        /// </summary>
        internal static RecordField[] ourRecordFields = new RecordField[] { StandardRecordFields.RECENT };
        private Record[] myRecordArray;
        /// <summary>
        /// Sorted ascending after construction. The record, symbol, value and present arrays all
        /// use the same index.
        /// </summary>
        private DateTime[] myExpDateArray;
        private FieldsArrays myFieldsArrays;
        /// <summary>
        /// Set to true once a point's record first reports Ok, and never cleared afterwards.
        /// </summary>
        private bool[] myValuePresentArray;
        private string myDescriptiveName;
        private string[] mySymbolNames;

        private TimeSeriesProperties myTimeSeriesProperties;
        private StatusDescription myOkStatusDescription = new SimpleStatusDescription("Ok");
        private StatusDescription myDownloadingStatusDescription = new SimpleStatusDescription("Downloading");
        private StatusDescription myErrorStatusDescription = new SimpleStatusDescription("Error");
        /// <summary>
        /// Stays Waiting until the constructor's status replay computes the real status.
        /// </summary>
        private StatusCode myStatusCode = StatusCode.Waiting;
    }

}
