/*
 * Presents a fixed set of records as one forward curve series, where each record becomes one point
 * placed at its expiry date and carries open, high, low and close values. The constructor sorts
 * the records, symbol names and expiry dates together into ascending expiry order, subscribes to
 * each record's status and field events, and then replays the status handler once per record. From
 * then on, the two record handlers keep the per-rank field values and presence flags current and
 * raise the series' own range, timeline and status events. Iterators and info objects read the
 * same rank-indexed arrays, so every array here must keep that shared sorted order.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Welmenia.Charts;
using RecordField = DalleZo.Avalanche.RecordSuite.RecordField;


namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// Its time axis is the set of expiry dates rather than trading time, which is why it reports
    /// itself as expired and has no sessions.
    /// </summary>
    public class ImprovedHistoricForwardCurveTimeSeries : RefCountedImpl, TimeSeries, ForwardCurveTimeSeries
    {
        /// <summary>
        /// The three lists are parallel by position: entry i of recordList belongs with entry i of
        /// expDateList and of symbolNames. No reference count is taken here, yet dispose decrements
        /// each record once, so the caller's reference passes to this series.
        /// </summary>
        public ImprovedHistoricForwardCurveTimeSeries(TimeSeriesProperties timeSeriesProperties, DateTime atTime, IList recordList,
                                                      IList expDateList, string descriptiveName, IList symbolNames)
        {
            Param.Check(recordList.Count == expDateList.Count);
            Param.Check(symbolNames.Count == recordList.Count);
            myAtTime = atTime;
            myTimeSeriesProperties = timeSeriesProperties;
            int numRecords = recordList.Count;
            myRecordArray = new Record[numRecords];
            myExpDateArray = new DateTime[numRecords];
            myValuePresentArray = new bool[numRecords];
            // Holds one double per field per rank, with rank being the sorted position of the
            // record.
            myFieldsArrays = new FieldsArrays(numRecords, Fields);
            myDescriptiveName = descriptiveName;
            mySymbolNames = new string[numRecords];

            // The presence flags are all false when the sort below runs, so they need no
            // reordering along with the dates, records and names.
            for (int i = 0; i < numRecords; i++)
            {
                myRecordArray[i] = (Record) recordList[i];
                myValuePresentArray[i] = false;
                myRecordArray[i].StatusChangedEvent += OnRecordStatusChangedEvent;
                myRecordArray[i].FieldsChangedEvent += OnFieldsChangedEvent;
                mySymbolNames[i] = (String) symbolNames[i];
            }

            GetAggregation();
            // Insertion sort keyed on expiry date that reads from the input lists and shifts
            // earlier placed entries right. Example: expiries Jun, Mar, Sep give Mar, Jun after i
            // = 1; at i = 2, Jun <= Sep stops the shift at once. Because the test is <=, equal
            // dates also stop the shift, which keeps input order for ties.
            for (int i = 0; i < numRecords; i++)
            {
                DateTime expDate = (DateTime) expDateList[i];
                Record record = (Record)recordList[i];
                string symbolName = (String) symbolNames[i];
                int insertionPoint = i - 1;
                while (insertionPoint >= 0)
                {
                    if (myExpDateArray[insertionPoint].CompareTo(expDate) <= 0)
                    {
                        break;
                    }
                    myExpDateArray[insertionPoint + 1] = myExpDateArray[insertionPoint];
                    myRecordArray[insertionPoint + 1] = myRecordArray[insertionPoint];
                    mySymbolNames[insertionPoint + 1] = mySymbolNames[insertionPoint];
                    insertionPoint--;
                }
                // Only the neighbour directly before the insertion point is compared. A record
                // whose expiry equals it is moved ten days later, so that both points get distinct
                // times; for example, two records expiring 1 March end up at 1 March and 11 March.
                if (insertionPoint >= 0 && myExpDateArray[insertionPoint] == expDate)
                {
                    expDate = expDate.AddDays(10);
                }

                myExpDateArray[insertionPoint + 1] = expDate;
                myRecordArray[insertionPoint + 1] = record;
                mySymbolNames[insertionPoint + 1] = symbolName;
            }
            // Replaying the status handler loads values from records that are already Ok and
            // computes the first aggregate status. It must run after sorting, because the handler
            // finds a record's rank by its position in myRecordArray.
            for (int i = 0; i < numRecords; i++)
            {
                OnRecordStatusChangedEvent(myRecordArray[i]);
            }
        }

        /// <summary>
        /// Unsubscribes before decrementing, so that no handler runs for a record whose reference
        /// this series has already given up.
        /// </summary>
        protected override void dispose()
        {
            for (int i = 0; i < myRecordArray.Length; i++)
            {
                myRecordArray[i].StatusChangedEvent -= OnRecordStatusChangedEvent;
                myRecordArray[i].FieldsChangedEvent -= OnFieldsChangedEvent;
                myRecordArray[i].DecrementRefCount(); 
            }
        }

        /// <summary>
        /// Finds the record's rank by a reference scan of myRecordArray, which is linear in the
        /// number of records; a record not in the array is ignored. Each of the four mapped fields
        /// is compared with the stored value, and only differing values are written back.
        /// </summary>
        private void OnFieldsChangedEvent(Record record, RecordField[] changedFields)
        {
            for (int rank = 0; rank < myRecordArray.Length; rank++)
            {
                if (record == myRecordArray[rank])
                {
                    ArrayList changed = new ArrayList();
                    for (int j = 0; j < ourRecordFields.Length; j++)
                    {
                        RecordField recordField = ourRecordFields[j];
                        TimeSeriesField fieldToFind = ourFields[j];
                        object value = record.ReadField(recordField);
                        // Price values are converted through AsDouble. Any other value is unboxed
                        // as double, so a field holding some other type raises
                        // InvalidCastException. The status handler converts values the same way.
                        double myNewValue = value is Price ? ((Price) value).AsDouble : (double) value;
                        double myOldValue = myFieldsArrays.GetValue(fieldToFind, rank);
                        if (myNewValue != myOldValue)
                        {
                            myFieldsArrays.SetValue(fieldToFind, rank, myNewValue);
                            if (!changed.Contains(fieldToFind))
                            {
                                changed.Add(fieldToFind);
                            }
                        }
                    }
                    if (changed.Count > 0)
                    {
                        if (myBarsInRangeChanged != null)
                        {
                            // The reported range runs from the neighbouring expiry on one side to
                            // the neighbouring expiry on the other. Example with five points: a
                            // change at rank 2 reports exp[1] to exp[3]; rank 4 (the last) reports
                            // exp[3] to MaxValue; ranks 0 and 1 both use MinValue as the lower
                            // bound.
                            DateTime dt1 = rank > 1 ? myExpDateArray[rank - 1]: DateTime.MinValue;
                            DateTime dt2 = rank < myRecordArray.Length - 1 ? myExpDateArray[rank + 1] : DateTime.MaxValue;
                            myBarsInRangeChanged.Invoke(this, dt1, dt2, StandardFields.All);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Runs on record status changes and once per record from the constructor. Only an Ok
        /// source updates values, but every call recomputes the aggregate status.
        /// </summary>
        private void OnRecordStatusChangedEvent(StatusSource source)
        {
            StatusCode oldStatusCode = StatusCode;
            bool newValueAdded = false;
            if (source.StatusCode == StatusCode.Ok)
            {
                // Only sources reporting Ok reach this cast, and their rank is found by reference,
                // as in the field handler.
                Record record = (Record) source;
                for (int rank = 0; rank < myRecordArray.Length; rank++)
                {
                    if (record == myRecordArray[rank])
                    {
                        // The first Ok for a rank adds a point to the curve. That is reported as a
                        // timeline change rather than a bar change.
                        if (!myValuePresentArray[rank])
                        {
                            myValuePresentArray[rank] = true;
                            newValueAdded = true;
                        }
                        ArrayList changed = new ArrayList();
                        for (int j = 0; j < ourRecordFields.Length; j++)
                        {
                            RecordField recordField = ourRecordFields[j];
                            TimeSeriesField fieldToFind = ourFields[j];

                            object value = record.ReadField(recordField);
                            double myNewValue = value is Price ? ((Price) value).AsDouble : (double) value;
                            double myOldValue = myFieldsArrays.GetValue(fieldToFind, rank);
                            if (myNewValue != myOldValue)
                            {
                                myFieldsArrays.SetValue(fieldToFind, rank, myNewValue);
                                if (!changed.Contains(fieldToFind))
                                {
                                    changed.Add(fieldToFind);
                                }
                            }
                        }
                        // For a point that was already present, changed values are reported as a
                        // bar change over the whole curve, not over the neighbour range that the
                        // field handler uses.
                        if (!newValueAdded)
                        {
                            if (changed.Count > 0)
                            {
                                if (myBarsInRangeChanged != null)
                                {
                                    myBarsInRangeChanged.Invoke(this, DateTime.MinValue, DateTime.MaxValue, StandardFields.All);
                                }
                            }
                        }
                        break;
                    }
                }
                if (newValueAdded)
                {
                    if (myTimelineChanged != null)
                    {
                        myTimelineChanged.Invoke(this, DateTime.MinValue, DateTime.MaxValue);
                    }
                }
            }
            // Status is recomputed from all records, not just the source. StatusChanged fires only
            // when the aggregate differs from its value before this call; since myStatusCode
            // starts as InProgress, the first time the aggregate reaches Ok also fires.
            myStatusCode = GetStatusCode();
            if (myStatusCode != oldStatusCode)
            {
                if (myStatusChanged != null)
                    myStatusChanged.Invoke(this);
            }
        }

        public TimeSeriesField[] Fields { get { return ourFields; } }
        public TimeSeriesField DefaultField { get { return StandardFields.Close; } }
        public bool Expired { get { return true; } }

        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
        {
            return ForwardCurveExtendedTimeSeriesInfoAtTimeFactory.Create(myDescriptiveName, mySymbolNames, myAtTime, myExpDateArray, d);
        }

        /// <summary>
        /// The factory takes d before d1 and d2, which is a different order from this method's
        /// parameters.
        /// </summary>
        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
        {
            return ForwardCurveExtendedTimeSeriesInfoAtTimeFactory.Create(myDescriptiveName, mySymbolNames, myAtTime, myExpDateArray, d, d1, d2);
        }

        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            // The iterator gets the rank-indexed expiry dates, field values and presence flags
            // that the record handlers maintain.
            return new ForwardCurveTimeSeriesIterator(d, myExpDateArray, myFieldsArrays, myValuePresentArray);
        }

        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            // The time iterator is built from the aggregation alone, not from the expiry dates.
            return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, GetAggregation());
        }

        public Aggregation GetAggregation()
        {
            return myTimeSeriesProperties.Aggregation;
        }

        public CanonicalSession[] GetSessions()
        {
            return new CanonicalSession[0];
        }

        public Object GetIdentity()
        {
            return this;
        }

        /// <summary>
        /// With one point, the first and last times would be equal, so each is widened by a day: a
        /// single expiry of 1 June gives 31 May to 2 June. With more points, the span runs exactly
        /// from the first expiry to the last. With no records, both properties index out of range.
        /// </summary>
        public DateTime LastTime { get { return myExpDateArray[myExpDateArray.Length - 1] + (myExpDateArray.Length == 1 ? TimeSpan.FromDays(1) : TimeSpan.FromDays(0)); } }
        public DateTime FirstTime{get { return myExpDateArray[0] - (myExpDateArray.Length == 1 ? TimeSpan.FromDays(1) : TimeSpan.FromDays(0)); }}
        /// <summary>
        /// True only for daily aggregation.
        /// </summary>
        public bool HasFirstTime { get { return myTimeSeriesProperties.Aggregation == Aggregation.Daily; } }

        /// <summary>
        /// Recomputes the status from the records rather than reading the cached myStatusCode.
        /// </summary>
        public TimeSeriesDataInfo GetDataInfo() { return new TimeSeriesDataInfo(FirstTime, LastTime, GetStatusCode() == StatusCode.Ok); }

        public StatusCode StatusCode { get { return myStatusCode; } }

        /// <summary>
        /// Any faulted record makes the series faulted. Otherwise the series waits only on records
        /// that are InProgress and have never delivered values, so a record that has data and goes
        /// back to InProgress does not hold it back. Every other case, including an empty record
        /// array, yields Ok.
        /// </summary>
        private StatusCode GetStatusCode()
        {
            for (int i = 0; i < myRecordArray.Length; i++)
            {
                if (myRecordArray[i].StatusCode == StatusCode.Faulted)
                    return StatusCode.Faulted;
            }
            for (int i = 0; i < myRecordArray.Length; i++)
            {
                if ((myRecordArray[i].StatusCode == StatusCode.InProgress) && !myValuePresentArray[i])
                    return StatusCode.InProgress;
            }
            return StatusCode.Ok;
        }

        /// <summary>
        /// Anything other than Ok or InProgress is reported with the error description.
        /// </summary>
        public StatusDescription StatusDescription
        {
            get
            {
                if (StatusCode == StatusCode.Ok)
                    return myOkStatusDescription;
                if (StatusCode == StatusCode.InProgress)
                    return myDownloadingStatusDescription;
                return myErrorStatusDescription;
            }
        }

        /// <summary>
        /// Lock-free subscribe: it reads the delegate, builds the combined one, and publishes it
        /// with CompareExchange only if the field still holds what was read. Otherwise another
        /// thread changed it in between, and the loop retries, so concurrent subscriptions are not
        /// lost. Removal and the event accessors below follow the same pattern.
        /// </summary>
        public event BarsInRangeChanged BarsInRangeChanged
        {
            add
            {
                BarsInRangeChanged o, n;
                do
                {
                    o = myBarsInRangeChanged;
                    n = (BarsInRangeChanged) System.Delegate.Combine(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myBarsInRangeChanged, n, o) != o);
            }
            remove
            {
                BarsInRangeChanged o, n;
                do
                {
                    o = myBarsInRangeChanged;
                    n = (BarsInRangeChanged) System.Delegate.Remove(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myBarsInRangeChanged, n, o) != o);
            }
        }

        public event TimelineIdentityChanged TimelineIdentityChanged
        {
            add
            {
                TimelineIdentityChanged o, n;
                do
                {
                    o = myTimelineIdentityChanged;
                    n = (TimelineIdentityChanged) System.Delegate.Combine(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myTimelineIdentityChanged, n, o) != o);
            }
            remove
            {
                TimelineIdentityChanged o, n;
                do
                {
                    o = myTimelineIdentityChanged;
                    n = (TimelineIdentityChanged) System.Delegate.Remove(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myTimelineIdentityChanged, n, o) != o);
            }
        }

        public event TimelineChanged TimelineChanged
        {
            add
            {
                TimelineChanged o, n;
                do
                {
                    o = myTimelineChanged;
                    n = (TimelineChanged) System.Delegate.Combine(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myTimelineChanged, n, o) != o);
            }
            remove
            {
                TimelineChanged o, n;
                do
                {
                    o = myTimelineChanged;
                    n = (TimelineChanged) System.Delegate.Remove(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myTimelineChanged, n, o) != o);
            }
        }

        public event LastTimeChanged LastTimeChanged
        {
            add
            {
                LastTimeChanged o, n;
                do
                {
                    o = myLastTimeChanged;
                    n = (LastTimeChanged) System.Delegate.Combine(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myLastTimeChanged, n, o) != o);
            }
            remove
            {
                LastTimeChanged o, n;
                do
                {
                    o = myLastTimeChanged;
                    n = (LastTimeChanged) System.Delegate.Remove(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myLastTimeChanged, n, o) != o);
            }
        }

        public event FirstTimeChanged FirstTimeChanged
        {
            add
            {
                FirstTimeChanged o, n;
                do
                {
                    o = myFirstTimeChanged;
                    n = (FirstTimeChanged) System.Delegate.Combine(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myFirstTimeChanged, n, o) != o);
            }
            remove
            {
                FirstTimeChanged o, n;
                do
                {
                    o = myFirstTimeChanged;
                    n = (FirstTimeChanged) System.Delegate.Remove(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myFirstTimeChanged, n, o) != o);
            }
        }

        public event StatusChanged StatusChangedEvent
        {
            add
            {
                StatusChanged o, n;
                do
                {
                    o = myStatusChanged;
                    n = (StatusChanged) System.Delegate.Combine(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myStatusChanged, n, o) != o);
            }
            remove
            {
                StatusChanged o, n;
                do
                {
                    o = myStatusChanged;
                    n = (StatusChanged) System.Delegate.Remove(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myStatusChanged, n, o) != o);
            }
        }

        public event FieldsChanged FieldsChanged
        {
            add
            {
                FieldsChanged o, n;
                do
                {
                    o = myFieldsChanged;
                    n = (FieldsChanged) System.Delegate.Combine(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myFieldsChanged, n, o) != o);
            }
            remove
            {
                FieldsChanged o, n;
                do
                {
                    o = myFieldsChanged;
                    n = (FieldsChanged) System.Delegate.Remove(o, value);
                } while (System.Threading.Interlocked.CompareExchange(ref myFieldsChanged, n, o) != o);
            }
        }

        private StatusDescription myOkStatusDescription = new SimpleStatusDescription("Ok");
        private StatusDescription myDownloadingStatusDescription = new SimpleStatusDescription("Downloading");
        private StatusDescription myErrorStatusDescription = new SimpleStatusDescription("Error");
        /// <summary>
        /// Stays InProgress until the constructor's replay computes the real aggregate.
        /// </summary>
        private StatusCode myStatusCode = StatusCode.InProgress;
        private BarsInRangeChanged myBarsInRangeChanged;
        private TimelineIdentityChanged myTimelineIdentityChanged;
        private TimelineChanged myTimelineChanged;
        private LastTimeChanged myLastTimeChanged;
        private FirstTimeChanged myFirstTimeChanged;
        private StatusChanged myStatusChanged;
        private FieldsChanged myFieldsChanged;
        private Record[] myRecordArray;
        /// <summary>
        /// Sorted ascending by the constructor; an index here is the rank shared with the records,
        /// symbol names, field arrays and presence flags.
        /// </summary>
        private DateTime[] myExpDateArray;
        private FieldsArrays myFieldsArrays;
        /// <summary>
        /// A flag becomes true once the record at that rank reports Ok, and this class never sets
        /// it back to false.
        /// </summary>
        private bool[] myValuePresentArray;
        private String myDescriptiveName;
        private string[] mySymbolNames;
        private DateTime myAtTime;
        /// <summary>
        /// This array and ourRecordFields are parallel: index j maps a record field to a series
        /// field, with LAST feeding Close. Both handlers rely on the two arrays having the same
        /// length and order.
        /// </summary>
        internal static TimeSeriesField[] ourFields = new TimeSeriesField[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close };
        internal static RecordField[] ourRecordFields = new RecordField[] { StandardRecordFields.OPEN, StandardRecordFields.HIGH, StandardRecordFields.LOW, StandardRecordFields.LAST };
        private TimeSeriesProperties myTimeSeriesProperties;
    }
}
