/*
 * Serves one Quote per symbol that acts as record, format definition, ergonomic name and time zone
 * at once. Add registers a quote with status Ok under the symbol's normalized name and returns it,
 * so its fields can be filled by chained Set calls. Every facet method goes through Get, which
 * creates and caches an Error quote for a symbol never added and raises the quote's reference
 * count on every hand-out.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace Avalanche.Tests
{
	/// <summary>
	/// A data kit the way the program is handed one: records with fixed field values, names and
	/// two-decimal formats. Unknown symbols answer with an error status.
	/// </summary>
	internal class FuturesTestKit : Kit, RecordFacet, SymbolInfoFacet
	{
		/// <summary>
		/// Keeps its field values in a dictionary; the symbol field is filled at construction, and
		/// any other field reads as undefined until set.
		/// </summary>
		internal class Quote : RefCountedStatusSource, Record, LiveFormatDef, ErgonomicName, TimeZoneOffset
		{
			private string mySymbol;
			private Dictionary<RecordField, object> myFields = new Dictionary<RecordField, object>();

			/// <summary>
			/// The status description is the status code's name.
			/// </summary>
			public Quote(string symbol, StatusCode status)
				: base(status, new SimpleStatusDescription(status.ToString()))
			{
				mySymbol = symbol;
				myFields[StandardRecordFields.SYMBOL] = new SymbolName(symbol);
			}

			/// <summary>
			/// Returns the quote so calls can be chained; unlike Update it raises no change event.
			/// </summary>
			public Quote Set(RecordField field, object value)
			{
				myFields[field] = value;
				return this;
			}

			protected override void dispose() { }

			public RecordField[] GetFields() { return new List<RecordField>(myFields.Keys).ToArray(); }
			public object ReadField(RecordField field)
			{
				object value;
				// A missing field answers the undefined value of the field's type rather than
				// null.
				return myFields.TryGetValue(field, out value) ? value : Value.GetUndefinedFor(field.FieldType);
			}
			/// <summary>
			/// Sets a field and reports it to the record's listeners, as a live update does.
			/// </summary>
			public void Update(RecordField field, object value)
			{
				myFields[field] = value;
				if (FieldsChangedEvent != null)
					FieldsChangedEvent(this, new RecordField[] { field });
			}

			public event FieldsChangedDelegate FieldsChangedEvent;
			public bool Initialized { get { return true; } }
			public bool IsSnapshot { get; set; }
			public void Refresh() { }

			/// <summary>
			/// Every quote gets the same format, built anew on each read; its change event never
			/// fires.
			/// </summary>
			public FormatDefinition FormatDef { get { return FormatDefinition.Create(2, 1, 1); } }
			public event FormatDefChanged FormatDefChanged { add { } remove { } }

			public string ShortName { get { return mySymbol; } }
			public string LongName { get { return mySymbol; } }
			public event ErgonomicNameChanged ErgonomicNameChanged { add { } remove { } }

			/// <summary>
			/// A zero offset, so quote times are taken as UTC.
			/// </summary>
			public TimeSpan GetOffsetFromUTC(DateTime t) { return TimeSpan.Zero; }
			public event TimeZoneOffsetChanged TimeZoneOffsetChanged { add { } remove { } }

			public string Symbol { get { return mySymbol; } }
		}

		private Dictionary<string, Quote> myQuotes = new Dictionary<string, Quote>();

		public Quote Add(string symbol)
		{
			Quote quote = new Quote(symbol, StatusCode.Ok);
			// Keyed by the normalized name, so any spelling that normalizes alike finds the same
			// quote; adding a symbol twice replaces the earlier quote.
			myQuotes[new SymbolName(symbol).Normalized] = quote;
			return quote;
		}

		private Quote Get(SymbolName symbol)
		{
			Quote quote;
			if (!myQuotes.TryGetValue(symbol.Normalized, out quote))
			{
				quote = new Quote(symbol.Decoded, StatusCode.Error);
				myQuotes[symbol.Normalized] = quote;
			}
			// Raised on every hand-out, the first included, so each caller holds one reference to
			// release.
			quote.IncrementRefCount();
			return quote;
		}

		public string KitPrefix { get { return ""; } }
		public void Dispose() { }

		public Record GetRecordFor(SymbolName symbol) { return Get(symbol); }
		/// <summary>
		/// The snapshot flag is ignored: snapshot and live requests return the same quote.
		/// </summary>
		public Record GetRecordFor(SymbolName symbol, bool isSnapshot) { return Get(symbol); }
		public bool ThrottleRecordUpdates { get; set; }
		public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime) { throw new NotSupportedException(); }
		/// <summary>
		/// Public and writable; GetFields returns this array itself, independent of any quote's own
		/// fields.
		/// </summary>
		public RecordField[] Fields = { StandardRecordFields.LAST, StandardRecordFields.NET_CHANGE };
		public RecordField[] GetFields() { return Fields; }

		public bool IsQuotesOnlySymbol(SymbolName s) { return false; }
		public LiveFormatDef GetFormatDefFor(SymbolName s) { return Get(s); }
		public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot) { return Get(s); }
		public ErgonomicName GetErgonomicNameFor(SymbolName s) { return Get(s); }
		public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot) { return Get(s); }
		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s) { return Get(s); }
		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot) { return Get(s); }
	}
}
