/*
 * Constant implementations of a time-zone offset and a live price format, both of which report
 * Error status. The offset is zero for any time passed in. The format always comes back as a
 * decimal definition built from the same five arguments. Each StatusDescription read builds a new
 * description from the Error code, so two reads do not return the same object. Nothing here
 * changes state, so the change events are never raised and Refresh and the snapshot setters do
 * nothing.
 */
using System;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite {

    internal class ErrorTimeZoneOffset : RefCountedImpl, TimeZoneOffset, StatusSource {
        protected override void dispose() {
            //nothing to do
        }

        public TimeSpan GetOffsetFromUTC(DateTime t) {
            // Zero ticks, so a time converted with this offset is left unchanged.
            return new TimeSpan(0);
        }

        public event TimeZoneOffsetChanged TimeZoneOffsetChanged;
        public bool IsSnapshot {
            get {
                return false;
            }
            set {
            }
        }

        public void Refresh() {
        }

        public StatusDescription StatusDescription {
            get {
                return new SimpleStatusDescription(StatusCode.Error);
            }
        }

        public event StatusChanged StatusChangedEvent;
        public StatusCode StatusCode {
            get {
                return StatusCode.Error;
            }
        }

    }

    internal class ErrorLiveFormatDef: RefCountedImpl, LiveFormatDef {
        protected override void dispose() {
            //nothing to do
        }

        public FormatDefinition FormatDef {
            get {
                // A new FormatDefinition on every read, built from the same arguments each time.
                return new FormatDefinition(PriceFormatType.Decimal, 2, 1, 1, 1);
            }
        }
        public bool IsSnapshot {
            get {
                return false;
            }
            set {
            }
        }
        public void Refresh() {
        }

        public event FormatDefChanged FormatDefChanged;

        public StatusDescription StatusDescription {
            get {
                return new SimpleStatusDescription(StatusCode.Error);
            }
        }

        public event StatusChanged StatusChangedEvent;

        public StatusCode StatusCode {
            get {
                return StatusCode.Error;
            }
        }
    }
}
