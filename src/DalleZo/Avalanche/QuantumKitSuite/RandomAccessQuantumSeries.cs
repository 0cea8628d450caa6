/*
 * Presents the newest bars of a QuantumSeries as an index-addressed window for listeners, copying
 * times and field values into parallel lists kept oldest to newest. The window size is
 * myBarsRequestedFor. When more bars are held than requested, GetIndexOf shifts listener indices
 * so that index 0 is the oldest of the newest requested bars. RequestMoreBars either widens the
 * window over bars already held or starts IterateInternal. IterateInternal re-reads the series
 * newest first, rebuilds the lists in ascending order, and tells listeners which bars arrived
 * older, changed or were appended. Status, range and timeline events from the wrapped series all
 * re-enter that same rebuild.
 */
using System;
using System.Collections;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite {
    internal class RandomAccessQuantumSeries :
        RandomAccessTimeSeries, FieldCollection, StatusSource, IDisposable {

        // Events

        private StatusChanged statusChangedEvent;

        // Constructor(s)

        internal RandomAccessQuantumSeries(QuantumSeries series, int numBars, RandomAccessTimeSeriesListener listener) {
            // The listener is registered first so that it hears the notifications RequestMoreBars
            // may raise at the end of the constructor.
            AddListener(listener);

            mySeries = series;

            // Paired with DecrementRefCount in Dispose.
            mySeries.IncrementRefCount();

            // Must follow the assignment of mySeries, because Fields reads the wrapped series to
            // create one empty list per field; the handlers below are attached only once these
            // lists exist.
            InitValuesAndDateTimesArrays();

            this.mySeries.StatusChangedEvent += new StatusChanged(mySeries_StatusChangedEvent);
            this.mySeries.BarsInRangeChanged += mySeries_BarsInRangeChanged;
            this.mySeries.FieldsChanged += mySeries_FieldsChanged;
            this.mySeries.TimelineChanged += mySeries_TimelineChanged;
            // Nothing is requested or held yet, so this takes the download branch of
            // RequestMoreBars.
            this.RequestMoreBars(numBars);
        }

        // IDisposable implementation

        public void Dispose() {
            // Removing a newly built delegate works because delegate equality compares target and
            // method; each line undoes one subscription from the constructor, and the reference
            // count is released last.
            this.mySeries.StatusChangedEvent -= new StatusChanged(mySeries_StatusChangedEvent);
            this.mySeries.BarsInRangeChanged -= new BarsInRangeChanged(mySeries_BarsInRangeChanged);
            this.mySeries.FieldsChanged -= new FieldsChanged(mySeries_FieldsChanged);
            this.mySeries.TimelineChanged -= new TimelineChanged(mySeries_TimelineChanged);
            mySeries.DecrementRefCount();
        }

        // Providing Data

        private int BarsAvailable {
            get { return myDateTimes.Count; }
        }

        private int BarsRequestedFor {
            get { return myBarsRequestedFor; }
        }

        private int GetIndexOf(int listenersPos) {
            // Maps a listener index to a list index by skipping the surplus older bars: with 150
            // held and 100 requested, listener index 0 reads list index 50 and index 99 reads 149;
            // with fewer bars held than requested, the offset is 0.
            return listenersPos + (BarsRequestedFor < BarsAvailable ? BarsAvailable - BarsRequestedFor : 0);
        }

        /// <summary>
        /// Takes a listener index, not a list index.
        /// </summary>
        public DateTime GetTimeAt(int index) {
            int index_ = GetIndexOf(index);
            return (DateTime) myDateTimes[index_];
        }

        // RandomAccessTimeSeries implementation

        public int Count {
            get {
                // The smaller of requested and held, so a pending request never exposes indices
                // beyond the end of the lists.
                return BarsRequestedFor < BarsAvailable ? BarsRequestedFor : BarsAvailable;
            }
        }

        public int ReadIntFieldAt(int index, TimeSeriesField field) {
            object val = ReadFieldAt(index, field);
            // The cast truncates a double toward zero, so 3.9 gives 3; any other value must be a
            // boxed int, or the unboxing cast throws InvalidCastException.
            if (val is double)
                return (int) (double) val;
            else
                return (int) val;
        }

        public long ReadLongFieldAt(int index, TimeSeriesField field) {
            object val = ReadFieldAt(index, field);
            // Doubles are truncated; other values go through Convert.ToInt64.
            if (val is double)
                return (long) (double) val;
            else
                return Convert.ToInt64(val);
        }

        public double ReadDoubleFieldAt(int index, TimeSeriesField field) {
            object val = ReadFieldAt(index, field);
            // A boxed int is widened; any other value must be a boxed double, or the unboxing cast
            // throws.
            if (val is int)
                return (int) val;
            else
                return (double) val;
        }

        public object ReadFieldAt(int index, TimeSeriesField field) {
            ArrayList values = GetValuesFor(field);
            int index_ = GetIndexOf(index);
            return values[index_];
        }

        public void RequestMoreBars(int numBars) {
            if (BarsRequestedFor < BarsAvailable) {
                int extra = BarsAvailable - BarsRequestedFor;

                // c1 is served from the surplus and c2 is the rest: with 100 requested, 150 held
                // and numBars 80, extra is 50, c1 is 50 and c2 is 30; with numBars 20, c1 is 20
                // and c2 is 0, so the request completes at once.
                int c1 = extra < numBars ? extra : numBars;
                int c2 = extra < numBars ? numBars - extra : 0;

                if (c1 > 0) {
                    myBarsRequestedFor += c1;
                    NotifyListenersChunkReceived(c1);
                    if (c2 == 0)
                        NotifyListenersAllReceived();
                }

                // By now requested equals held, so the recursive call takes the download branch,
                // for example raising requested from 150 to 180.
                if (c2 != 0)
                    RequestMoreBars(c2);
            } else {
                SetStatus(StatusCode.Transmitting);
                myBarsRequestedFor += numBars;
                // If the series is not OK, the download waits for mySeries_StatusChangedEvent to
                // report OK while bars are still owed.
                if (this.mySeries.StatusCode == StatusCode.OK)
                    Iterate();
            }
        }

        public CanonicalSession[] GetSessions() {
            return mySeries.GetSessions();
        }

        private void Iterate(DateTime from, DateTime to) {
            // Rescan for change events: with downloading false, the read loop stops after the
            // requested count, and no Transmitting status is set and no follow-up pass is posted.
            IterateInternal(false, from, to);
        }

        private void Iterate() {
            IterateInternal(true, DateTime.MinValue, DateTime.MaxValue);
        }

        private void IterateInternal(bool downloading, DateTime from, DateTime to) {
            if (downloading)
                SetStatus(StatusCode.Transmitting);

            // Bars still owed to listeners, for example 100 requested and 60 held gives 40; the
            // value is negative when surplus bars are held.
            int oldRequested = this.BarsRequestedFor - this.BarsAvailable;

            // Window bounds before the rebuild; with nothing held, both are MaxValue, so every bar
            // that is read counts as an older arrival.
            DateTime prevBarTime = BarsAvailable > 0 ? GetTimeAt(0) : DateTime.MaxValue;
            DateTime newestBarTime = BarsAvailable > 0 ? GetTimeAt(Count - 1) : DateTime.MaxValue;
            // List index of the window's first bar in the old arrays, advanced as matching bars
            // are found.
            int valPos = GetIndexOf(0);

            // Only the field-to-list map is copied; the old lists survive because
            // InitValuesAndDateTimesArrays assigns new lists instead of clearing them.
            Hashtable prevValues = CopyValuesArrays();
            ArrayList prevDateTimes = myDateTimes;
            InitValuesAndDateTimesArrays();

            #region downloading loop
            // Starts at the newest bar at or before the current time and moves to older bars with
            // Decrement, so these lists fill newest first.
            TimeSeriesIterator cit = this.mySeries.GetSmallerOrEqualIterator(DateTime.Now);

            int remained = this.BarsRequestedFor;
            bool end_ = false;
            // A download pass runs until IsAtHead; otherwise the loop stops once BarsRequestedFor
            // bars at or before the old newest time have been read, and bars newer than that do
            // not count.
            while(downloading || (remained > 0)) {
                if (cit.IsAtHead()) {
                    end_ = this.mySeries.DataSourceExhausted;
                    break;
                }

                myDateTimes.Add(cit.Time);
                foreach (TimeSeriesField fld in Fields)
                    GetValuesFor(fld).Add(cit.ReadField(fld));

                if (cit.Time <= newestBarTime)
                    remained--; // One of the old bars was reloaded

                cit.Decrement();
            } // while
            #endregion

            // The live lists are rebuilt a second time so that they end up oldest first.
            Hashtable tempValues = CopyValuesArrays();
            ArrayList tempDateTimes = myDateTimes;
            InitValuesAndDateTimesArrays();

            int gotFromOld = 0;
            ArrayList addedTimes = new ArrayList();
            ArrayList reloadedTimes = new ArrayList();
            #region main loop
            // Every bar is copied before it is classified, so the rebuilt lists hold all bars that
            // were read.
            for (int tempPos = tempDateTimes.Count - 1; tempPos >= 0; tempPos--) { // reverse order
                DateTime tempTime = (DateTime) tempDateTimes[tempPos];

                myDateTimes.Add(tempTime);
                foreach (TimeSeriesField fld in Fields) {
                    ArrayList tempArr = GetValuesFor(tempValues, fld);
                    GetValuesFor(fld).Add(tempArr[tempPos]);
                }

                if (tempTime < prevBarTime) {
                    gotFromOld++;
                    continue;
                }

                if (tempTime > newestBarTime) {
                    addedTimes.Add(tempTime);
                    continue;
                }

                // Inside the old window both sequences must line up bar for bar, which Param.Check
                // verifies before the field values are compared.
                DateTime prevTime = (DateTime) prevDateTimes[valPos];
                Param.Check(prevTime == tempTime);

                if (!CompareValues(tempValues, tempPos, prevValues, valPos))
                    reloadedTimes.Add(tempTime);

                valPos++;
            } // for

            // With 40 owed, 25 older bars give only a chunk notice; 50 give a chunk notice for 40,
            // status OK and the all-received notice.
            if (gotFromOld > 0) {
                if (gotFromOld < oldRequested)
                    NotifyListenersChunkReceived(gotFromOld);
                else {
                    NotifyListenersChunkReceived(oldRequested);

                    end_ = true;
                    SetStatus(StatusCode.OK);
                    NotifyListenersAllReceived();
                    // Clearing end_ stops the download branch below from reporting completion a
                    // second time.
                    end_ = false;
                }
            }

            while(reloadedTimes.Count > 0) {
                DateTime reloadedTime = (DateTime) reloadedTimes[0];
                reloadedTimes.RemoveAt(0);

                this.NotifyListenersBarChanged(reloadedTime);
            } // while
            #endregion

            while (addedTimes.Count > 0) {
                DateTime addedTime = (DateTime) addedTimes[0];
                addedTimes.RemoveAt(0);

                // Each appended bar widens the window by one, so it is visible at the newest index
                // before OnBarAdded fires.
                this.myBarsRequestedFor++;

                this.NotifyListenersBarAdded(addedTime);
            } // while

            // Process downloading case
            if (downloading) {
                if (end_) {
                    SetStatus(StatusCode.OK);
                    NotifyListenersAllReceived();
                    return;
                }

                // When the series is OK but bars are still owed, another pass is posted to the
                // message queue instead of recursing.
                if (mySeries.StatusCode == StatusCode.OK && this.BarsRequestedFor > BarsAvailable)
                    MessageQueuePoster.Post(new VoidFunction(Iterate));
            }
        } // IterateInternal()

        // Listener's management

        public void AddListener(RandomAccessTimeSeriesListener listener) {
            // A listener can be registered only once.
            Param.Check(!myListeners.Contains(listener));
            myListeners.Add(listener);
        }

        public void Remove(RandomAccessTimeSeriesListener listener) {
            Param.Check(myListeners.Contains(listener));
            myListeners.Remove(listener);
        }

        // Notify listeners

        private void NotifyListenersBarAdded(DateTime t) {
            foreach (RandomAccessTimeSeriesListener li in myListeners)
                li.OnBarAdded(t);
        }

        private void NotifyListenersBarChanged(DateTime t) {
            foreach (RandomAccessTimeSeriesListener li in myListeners)
                li.OnBarChanged(t);
        }

        private void NotifyListenersChunkReceived(int numBars) {
            foreach (RandomAccessTimeSeriesListener li in myListeners)
                li.OnChunkReceived();
        }

        private void NotifyListenersAllReceived() {
            foreach (RandomAccessTimeSeriesListener li in myListeners)
                li.OnAllChunksReceived();
        }

        // FieldCollection implementation

        public TimeSeriesField[] Fields {
            get { return mySeries.Fields; }
        }

        public TimeSeriesField DefaultField {
            get { return mySeries.DefaultField; }
        }

        // Utilities

        private bool CompareValues(Hashtable valuesTable1, int pos1, Hashtable valuesTable2, int pos2) {
            // Boxed Equals requires the type as well as the value to match, so an int 1 and a
            // double 1.0 differ; a null in the first table throws NullReferenceException.
            foreach(TimeSeriesField field in Fields) {
                object v1 = GetValuesFor(valuesTable1, field) [pos1];
                object v2 = GetValuesFor(valuesTable2, field) [pos2];

                if (!v1.Equals(v2))
                    return false;
            } // For each field

            return true;
        }

        // Initializing values

        private Hashtable CopyValuesArrays() {
            Hashtable r = new Hashtable();
            foreach(TimeSeriesField field in Fields)
                r[field] = myValues[field];

            return r;
        }

        private void InitValuesAndDateTimesArrays() {
            myValues = new Hashtable();
            foreach(TimeSeriesField field in Fields)
                myValues[field] = new ArrayList();

            myDateTimes = new ArrayList();
        }

        // Acceessors for table values

        private ArrayList GetValuesFor(TimeSeriesField fld) {
            return GetValuesFor(myValues, fld);
        }

        private ArrayList GetValuesFor(Hashtable valuesTable, TimeSeriesField fld) {
            // The field must have a list in the given table.
            Param.Check(valuesTable.ContainsKey(fld));
            ArrayList values = valuesTable[fld] as ArrayList;
            return values;
        }

        // Status handling

        public StatusDescription StatusDescription {
            get { return new SimpleStatusDescription(this.StatusCode); }
        }

        // Events

        public event StatusChanged StatusChangedEvent {
            // Lock-free subscription: combine with the value that was read, then publish only if
            // the field still holds that value; otherwise CompareExchange returns the newer
            // delegate and the loop retries from it.
            add {
                StatusChanged origEvent = this.statusChangedEvent;
                StatusChanged newEvent;

                for (;;) {
                    newEvent = (StatusChanged) System.Delegate.Combine(origEvent, value);
                    StatusChanged prevEvent = System.Threading.Interlocked.CompareExchange(ref this.statusChangedEvent, newEvent,
                        origEvent);
                    if (prevEvent == origEvent)
                        break;

                    origEvent = prevEvent;
                } // for
            }

            remove {
                StatusChanged origEvent = this.statusChangedEvent;
                StatusChanged newEvent;

                for (;;) {
                    // Same retry loop as add, using Delegate.Remove.
                    newEvent = (StatusChanged) System.Delegate.Remove(origEvent, value);
                    StatusChanged prevEvent = System.Threading.Interlocked.CompareExchange(ref this.statusChangedEvent, newEvent,
                        origEvent);
                    if (prevEvent == origEvent)
                        break;

                    origEvent = prevEvent;
                } // for
            } // remove
        }

        // Properties

        public StatusCode StatusCode {
            get { return myStatusCode;  }
        }

        private void SetStatus(StatusCode newStatus) {
            // A repeated status raises no event.
            if (newStatus == myStatusCode)
                return;

            myStatusCode = newStatus;

            if (this.statusChangedEvent != null)
                this.statusChangedEvent(this);
        }

        // QuantumSeries
        private void mySeries_StatusChangedEvent(StatusSource source) {
            // A failure of the wrapped series is mirrored here; an OK status resumes the download
            // only while bars are still owed.
            if (source.StatusCode == StatusCode.Failure) {
                SetStatus(StatusCode.Failure);
                return;
            }

            if (source.StatusCode == StatusCode.OK && BarsRequestedFor > BarsAvailable)
                Iterate();
        }

        // TimeSeries
        private void mySeries_BarsInRangeChanged(TimeSeries source, DateTime from, DateTime to,
            TimeSeriesField changedField) {

            // Rebuilds without downloading; listeners learn of changed or appended bars through
            // the usual notifications.
            Iterate(from, to);
        }

        private void mySeries_FieldsChanged(TimeSeries source) {
        }

        // Timeline
        private void mySeries_TimelineChanged(Timeline source, DateTime from, DateTime to) {
            Iterate(from, to);
        }

        private StatusCode myStatusCode;
        /// <summary>
        /// Window size listeners asked for; it grows through RequestMoreBars and by one for each
        /// appended bar.
        /// </summary>
        private int myBarsRequestedFor = 0;

        /// <summary>
        /// Bar times in ascending order after each rebuild, parallel to every list in myValues.
        /// </summary>
        private ArrayList myDateTimes;
        private Hashtable myValues;
        private ArrayList myListeners = new ArrayList();

        private QuantumSeries mySeries;
    } // class RandomAccessQuantumSeries
} // namespace DalleZo.Avalanche.QuantumKitSuite
