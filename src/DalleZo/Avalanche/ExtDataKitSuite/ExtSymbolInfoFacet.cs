/*
 * Supplies fixed symbol information: every symbol gets a zero offset from UTC, one price format
 * definition built from constant arguments, and short and long names formed by prefixing the
 * normalized symbol with "ZE@". The facet creates a new object for each request and passes the
 * snapshot flag to its constructor. The name object's IsSnapshot ignores that flag and always
 * reads false. None of these objects holds anything to dispose, and their Refresh methods do
 * nothing.
 */
using System;

// using familiar namespaces
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite {
    public class ZEDataTimeZoneOffset:RefCountedStatusSource, TimeZoneOffset {
        public ZEDataTimeZoneOffset(SymbolName symbol, bool isSnapshot=false) {
            // The symbol is not stored; the offset below is the same for every symbol.
            IsSnapshot=isSnapshot;
        }

        // RefCountedStatusSource overrides
        protected override void dispose() {
			// nothing to dispose of
		}

        // TimeZoneOffset interface
        public TimeSpan GetOffsetFromUTC(DateTime t) {
            // Zero for every time, so local and UTC times coincide.
            return new TimeSpan(0);
        }

        public event TimeZoneOffsetChanged TimeZoneOffsetChanged;

        public bool IsSnapshot {
            get; set;
        }

        public void Refresh() {
        }
    }
    public class ZEDataFormatDef:RefCountedStatusSource, LiveFormatDef {
        SymbolName mySymbolName;

        public ZEDataFormatDef(SymbolName symbol, bool isSnapShot=false) {
			mySymbolName=symbol;
            IsSnapshot=isSnapShot;
        }
        
        // RefCountedStatusSource overrides
        protected override void dispose() {
			// nothing to dispose of
		}

        // FormatDefinition interface
        public FormatDefinition FormatDef {
            get {
                // A new definition with the same constant arguments is built on every read,
                // independent of the symbol.
                return new FormatDefinition((PriceFormatType.Decimal), 2, 1, 1, 1);
            }
        }

        public event FormatDefChanged FormatDefChanged;

        public bool IsSnapshot {
            get; set;
        }

        public void Refresh() {
        }
    }
    public class ZEDataErgonomicName:RefCountedStatusSource, ErgonomicName {
        SymbolName mySymbolName;

        public ZEDataErgonomicName(SymbolName symbol, bool isSnapshot=false) {
			mySymbolName=symbol;
            IsSnapshot=isSnapshot;
        }

        // RefCountedStatusSource overrides
        protected override void dispose() {
			// nothing to dispose of
		}
        
        // ErgonomicName interface
        public string ShortName {
            get {
                // Short and long names are identical; for example, a symbol whose normalized form
                // is ABC gives ZE@ABC.
                return "ZE@"+mySymbolName.Normalized;
            }
        }

        public string LongName {
            get {
                return "ZE@"+mySymbolName.Normalized;
            }
        }

        public bool IsSnapshot {
            get {
                // Always false; the setter discards the value, unlike the other two classes, which
                // store it.
                return false;
            }
            set {
                // this info is hardcoded, no refresh
            }
        }

        public event ErgonomicNameChanged ErgonomicNameChanged;

        public void Refresh() {
        }
    }
    public class ZEDataSymbolInfoFacet:SymbolInfoFacet {
        // SymbolInfoFacet interface
		public LiveFormatDef GetFormatDefFor(SymbolName s) {
			// The one-argument overloads are the non-snapshot case of the two-argument overloads
			// below.
			return new ZEDataFormatDef(s, false);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s) {
			return new ZEDataErgonomicName(s, false);
		}

        public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s) {
            return new ZEDataTimeZoneOffset(s, false);
        }

        public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot) {
			return new ZEDataFormatDef(s, isSnapshot);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot) {
			return new ZEDataErgonomicName(s, isSnapshot);
		}

        public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot) {
            return new ZEDataTimeZoneOffset(s, isSnapshot);
        }

        public bool IsQuotesOnlySymbol(SymbolName s) {
			// No symbol is treated as quotes-only.
			return false;
		}
    }
}
