using System;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite {
    /// <summary>
    /// Exchange level implementation of the TimeZoneOffset; TimeZoneOffsets derived from the TimeZoneLookUpRecords and ExchangeRecords
    /// are stored at the exchange level, with a count of how many derived from each other.
    /// </summary>
    internal partial class ESignalExchangeTimeZoneOffset : RefCountedStatusSource, TimeZoneOffset {
        
        public bool IsSnapshot {
            get {
                return false;
            }
            set { }
        }

        public void Refresh() {
            return;
        }

        public TimeSpan GetOffsetFromUTC(DateTime t) {
            return myTimeSpan;
        }

        /// <summary>
        /// Removes this exchange's entry from the kit's table. dispose runs only when the last
        /// reference is released, so every holder shares one entry per exchange.
        /// </summary>
        protected override void dispose() {
            myKit.RemoveExchangeTimeZoneOffset(myExchange);
        }

        public event TimeZoneOffsetChanged TimeZoneOffsetChanged;

        ESignalKit myKit;
        TimeSpan myTimeSpan;
        string myExchange;
    }

    /// <summary>
    /// Public implementation of TimeZoneOffset
    /// </summary>
    internal class ESignalTimeZoneOffset : RefCountedStatusSource, TimeZoneOffset {
        
        /// <summary>
        /// Wraps a shared exchange-level offset. The caller passes in a reference that this object
        /// releases in dispose(), so the caller must have counted it for this wrapper.
        /// </summary>
        public ESignalTimeZoneOffset(ESignalKit kit, ESignalExchangeTimeZoneOffset etzo) : base(StatusCode.Ok, new SimpleStatusDescription(StatusCode.Ok)) {
            myKit = kit;
            myExchangeTZO = etzo;
            myExchangeTZO.TimeZoneOffsetChanged += new TimeZoneOffsetChanged(OnTZOChanged);
        }

        /// <summary>
        /// Get the TimeSpan offset from the passed in TimeSpan. It is assumed that the passed in time
        /// is in UTC and we want to receive the offset from UTC.
        /// </summary>
        /// <param name="t">Time in UTC</param>
        public TimeSpan GetOffsetFromUTC(DateTime t) {
            return myExchangeTZO.GetOffsetFromUTC(t);
        }

        public bool IsSnapshot {
            get {
                return false;
            }
            set { }
        }

        public void Refresh() {
        }

        /// <summary>
        /// The handler is removed before the reference is released, so if the count reaching zero
        /// disposes the exchange offset, it no longer calls into this object.
        /// </summary>
        protected override void dispose() {
            myExchangeTZO.TimeZoneOffsetChanged -= new TimeZoneOffsetChanged(OnTZOChanged);
            myExchangeTZO.DecrementRefCount();
        }

        /// <summary>
        /// Raised with this wrapper as the sender rather than the exchange object, so listeners see
        /// the instance they subscribed to.
        /// </summary>
        protected void OnTZOChanged(TimeZoneOffset exchgTZO) {
            this.TimeZoneOffsetChanged?.Invoke(this);
        }

        public event TimeZoneOffsetChanged TimeZoneOffsetChanged;

        ESignalKit myKit;
        ESignalExchangeTimeZoneOffset myExchangeTZO;
    }

}
