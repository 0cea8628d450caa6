/*
 * Combines the daily historic records of several symbols into one record whose OPEN, HIGH, LOW and
 * LAST fields are the sums of the matching fields of its members. The constructor subscribes to
 * each member's field changes and to a composite status over all members. Whenever that status is
 * Ok, a member change or a status change recomputes all four sums and raises FieldsChangedEvent.
 * While the status is not Ok, ReadField returns undefined values. dispose unsubscribes from every
 * member and releases it.
 */
using System;
using System.Threading;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
    /// <summary>
    /// A record composed of other records, summing their fields.
    /// </summary>
    internal class SeasonAverageHelperRecord : RefCountedStatusSource, Record {

        private FieldsChangedDelegate myFieldsChangedEvent;

        private Kit myKit;
        private string[] mySymbols;
        private CompositeStatus myStatus;
        private Record[] myRecords;

        /// <summary>
        /// Cached sums, NaN until the first recompute, exposed only through ReadField as Price
        /// values.
        /// </summary>
        private double myOpen;
        private double myHigh;
        private double myLow;
        private double myLast;

        /// <summary>
        /// symbols must not be null; an empty array gives a record with no members, whose sums
        /// become 0 after a recompute.
        /// </summary>
        public SeasonAverageHelperRecord(Kit kit, string[] symbols)
            : base(StatusCode.Pending, new SimpleStatusDescription(StatusCode.Pending))
        {
            myKit = kit;
            mySymbols = symbols;
            myOpen = myHigh = myLow = myLast = double.NaN;
            myStatus = new CompositeStatus();

            myRecords = new Record[mySymbols.Length];
            for (int i=0;i<mySymbols.Length;i++) {
                // The cast requires the kit to implement RecordFacet, otherwise
                // InvalidCastException is thrown. Each returned record is owned here and is
                // released in dispose.
                myRecords[i] = ((RecordFacet)myKit).GetHistoricRecordFor(new SymbolName(mySymbols[i]), Value.UndefinedDateTime, TimeSeriesSuite.Aggregation.Daily, false);
                myStatus.Add(myRecords[i]);
                myRecords[i].FieldsChangedEvent += OnRecordFieldsChangedEvent;
            }
            myStatus.StatusChangedEvent += OnCompositeStatusChanged;

            // If every member is already Ok here, no status change may arrive to start the first
            // recompute, so the status is copied and the sums are computed now. No listener can be
            // attached yet, so no event reaches outside code.
            if (myStatus.StatusCode == StatusCode.Ok) {
                OnCompositeStatusChanged(myStatus);
                OnRecordFieldsChangedEvent(this, GetFields());
            }
        }

        public RecordField[] GetFields() {
            return new RecordField[] {
										 StandardRecordFields.OPEN  , 
										 StandardRecordFields.HIGH  , 
										 StandardRecordFields.LOW   , 
										 StandardRecordFields.LAST    
									 };
        }

        /// <summary>
        /// Both accessors swap the delegate with a compare-and-exchange loop: each pass combines or
        /// removes against the value last seen and retries if another thread replaced the field
        /// meanwhile, so concurrent subscriptions are not lost without a lock.
        /// </summary>
        public event FieldsChangedDelegate FieldsChangedEvent {
            add {
                FieldsChangedDelegate oldEvent = myFieldsChangedEvent;
                FieldsChangedDelegate assumedEventInMemory;
                do {
                    assumedEventInMemory = oldEvent;
                    FieldsChangedDelegate newEvent = (FieldsChangedDelegate)Delegate.Combine(assumedEventInMemory, value);
                    oldEvent = Interlocked.CompareExchange(ref myFieldsChangedEvent, newEvent, assumedEventInMemory);
                } while (oldEvent != assumedEventInMemory);
            }
            remove {
                FieldsChangedDelegate oldEvent = myFieldsChangedEvent;
                FieldsChangedDelegate assumedEventInMemory;
                do {
                    assumedEventInMemory = oldEvent;
                    FieldsChangedDelegate newEvent = (FieldsChangedDelegate)Delegate.Remove(assumedEventInMemory, value);
                    oldEvent = Interlocked.CompareExchange(ref myFieldsChangedEvent, newEvent, assumedEventInMemory);
                } while (oldEvent != assumedEventInMemory);
            }
        }

        public bool Initialized => true;

        public bool IsSnapshot {
            get { return false; }
            set { }
        }

        public void Refresh() { }

		/// <summary>
		/// Detaches from the composite status before releasing members. After the loop, myRecords
		/// is an empty array, so a late recompute sums nothing.
		/// </summary>
		protected override void dispose() {
			myStatus.StatusChangedEvent -= OnCompositeStatusChanged;
			myStatus.RemoveAll();
            for (int i=0;i<myRecords.Length;i++) {
                myRecords[i].FieldsChangedEvent -= OnRecordFieldsChangedEvent;
                myRecords[i].DecrementRefCount();
            }
            myRecords = new Record[0];
		}

        /// <summary>
        /// Only the four fields from GetFields are answered; any other field, or any field while
        /// the status is not Ok, gets the undefined value for its type.
        /// </summary>
        public object ReadField(RecordField field) {
            if (myStatus.StatusCode != StatusCode.Ok) {
                return Value.GetUndefinedFor(field.FieldType);
            }

            if (field == StandardRecordFields.OPEN) {
                return new Price(myOpen);
            }
            if (field == StandardRecordFields.HIGH) {
                return new Price(myHigh);
            }
            if (field == StandardRecordFields.LOW) {
                return new Price(myLow);
            }
            if (field == StandardRecordFields.LAST) {
                return new Price(myLast);
            }
            return Value.GetUndefinedFor(field.FieldType);
        }

        /// <summary>
        /// The arguments are ignored: any change in any member recomputes all four sums from
        /// scratch over every member. Example: two members whose RECENT fields are 10.5 and 20 give
        /// myLast 30.5.
        /// </summary>
        private void OnRecordFieldsChangedEvent(Record record, RecordField[] changedFields) {
            if (myStatus.StatusCode != StatusCode.Ok) {
                return;
            }

            double open = 0;
            double high = 0;
            double low = 0;
            double last = 0;

			for (int i=0;i<myRecords.Length;i++) {
                // Each read is unboxed to Price and then converted to double, so a member
                // returning another type throws InvalidCastException.
                open += (double)(Price)myRecords[i].ReadField(StandardRecordFields.OPEN);
                high += (double)(Price)myRecords[i].ReadField(StandardRecordFields.HIGH);
                low += (double)(Price)myRecords[i].ReadField(StandardRecordFields.LOW);
                // LAST is built from each member's RECENT field, not from its LAST field.
                last += (double)(Price)myRecords[i].ReadField(StandardRecordFields.RECENT);
			}
			
            myOpen = open;
            myHigh = high;
            myLow = low;
            myLast = last;

            // Listeners are told that all four fields changed, even if only one sum moved.
            if (myFieldsChangedEvent != null) {
                myFieldsChangedEvent(this, GetFields());
            }
        }

        /// <summary>
        /// Sums are refreshed before the new status is published, so a listener that sees Ok
        /// through SetStatus reads current values. Any other status code and its description are
        /// copied as they are.
        /// </summary>
        private void OnCompositeStatusChanged(StatusSource source) {
            if (myStatus.StatusCode == StatusCode.Ok) {
                OnRecordFieldsChangedEvent(this, GetFields());
            }
            SetStatus(myStatus.StatusCode, myStatus.StatusDescription);
        }
    }
}
