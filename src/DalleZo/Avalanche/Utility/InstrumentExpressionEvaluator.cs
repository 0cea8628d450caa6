/*
 * Evaluates a text expression whose symbols name instruments, optionally with a field, and caches
 * the result. Setting Expression collects the symbols and loads their upper-cased instrument names
 * into an InstrumentSet. When evaluating, the ExpressionEvaluator calls back into Evaluate for
 * each symbol, which asks that set for the field value. Changes reported by the set mark the
 * cached Value stale and raise ContentChangedEvent. Status changes are passed on with this object
 * as the source.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Utility
{
	// Derived from Currency.ExpressionHolder
	// This class evaluates mathematical expressions involving instrument name where
	// an instrument is a symbol (the first character is a alpha "@" or "_") followed by
	// a symbol name (alphanum "@" or "_").
	// The expression is update whenever one of the currencies is updated.
	// There can be more than one field/instrument per expression. If no field is specified
	// for an instrument, then myDefaultField will be used instead. This instrument is
	// added to the expression automatically.
	public class InstrumentExpressionEvaluator : ISymbolMatcher, ISymbolEvaluator, IDisposable, StatusSource {
		/// <summary>
		/// The evaluator gets this object as both matcher and symbol evaluator, so both recognising
		/// and looking up symbols come back to the interface methods below.
		/// </summary>
		public InstrumentExpressionEvaluator(InstrumentSource instrumentSource, string defaultFieldName) {
			myInstrumentSource = instrumentSource;
			myExpressionEvaluator = new ExpressionEvaluator(this, this);
			mySymbolNameParser = new SymbolNameParser();
			mySymbolNameParser.DefaultFieldName = defaultFieldName;
			myInstrumentSet = new InstrumentSet(myInstrumentSource);
			myInstrumentSet.ContentChangedEvent += new EventHandler(OnContentChanged);
			myInstrumentSet.StatusChangedEvent += new StatusChanged(OnStatusChanged);
		}

		/// <summary>
		/// Handlers are detached before the set is disposed so it can no longer call back. The
		/// fields are then nulled, so no other member may be used after Dispose.
		/// </summary>
		public void Dispose() {
			myInstrumentSet.ContentChangedEvent -= new EventHandler(OnContentChanged);
			myInstrumentSet.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
			myInstrumentSet.Dispose();
			myInstrumentSet = null;
			mySymbolNameParser = null;
			myExpressionEvaluator = null;
			myInstrumentSource = null;
		}

		// ISymbolMatcher interface
		int ISymbolMatcher.MaxSymbolLength {
			get { return 128; }
		}

		string ISymbolMatcher.FindLongestMatch(string fromStr) {
			// A fresh parser is used here so the shared mySymbolNameParser, which Evaluate resets
			// and reads, is left untouched.
			SymbolNameParser parser = new SymbolNameParser(fromStr);
			return parser.GetSymbolAndFieldName();
		}

		// ISymbolEvaluator interface
		object ISymbolEvaluator.Evaluate(string symbol) {
			mySymbolNameParser.StringToParse = symbol;
			string symName, fldName;
			if (! mySymbolNameParser.ExtractSymbolAndFieldName(out symName, out fldName)) {
				return null;
			}

			object val = myInstrumentSet.GetValue(symName, fldName);
			if (val == null) {
				return null;
			}
			// Price values are turned into double so the expression arithmetic works on plain
			// numbers. Any other type is passed through unchanged.
			if (val.GetType() == typeof(Price)) {
				return (double) ((Price)val);
			}
			return val;
		}

		// Expression interface
		public string Expression {
			set {
				// Setting the same text again returns early, keeping the instrument set and the
				// cached value.
				if (myExpressionEvaluator.Expression == value)
					return;

				myExpressionEvaluator.Expression = value;
				myInstrumentSet.Clear();
				System.Collections.Specialized.StringCollection set = myExpressionEvaluator.GetSymbols();
				foreach (string symbolName in set) {
					myInstrumentSet.Add(extractInstrumentName(symbolName));
				}
				OnContentChanged();

			}
			get { return myExpressionEvaluator.Expression; }
		}

		public object Value {
			get {
				if (! mySavedValueUpToDate) {
					mySavedValue = myExpressionEvaluator.Evaluate();
					mySavedValueUpToDate = true;
				}
				return mySavedValue;
			}
		}

		public string FormattedPriceValue {
			get {
				object val = Value;
				if (val == null) {
					return LastError;
				}

				try {
					// A non-null result that is not a boxed double makes this cast throw. The
					// catch below turns that into an empty string, as for NaN.
					double f = (double) val;
					if (Double.IsNaN(f))
						return "";

					Price p = new Price(f);
					return myInstrumentSet.FormatCombinedPrice(p);
				}
				catch {
					return "";
				}
			}
		}

		public string LastError {
			get { return myExpressionEvaluator.LastError; }
		}

		// StatusSource interface
		public StatusCode StatusCode {
			get {
				return myInstrumentSet.StatusCode;
			}
		}

		public StatusDescription StatusDescription {
			get {
				return myInstrumentSet.StatusDescription;
			}
		}

		public event StatusChanged StatusChangedEvent;
		protected void OnStatusChanged(StatusSource s) {
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		public event EventHandler ContentChangedEvent;
		protected void OnContentChanged(object source, EventArgs e) {
			OnContentChanged();
		}

		protected void OnContentChanged() {
			// The event fires only on the change from fresh to stale. Several updates before the
			// next read of Value raise it once, and updates before the first read raise nothing.
			if (mySavedValueUpToDate) {
				mySavedValueUpToDate = false;
				if (ContentChangedEvent != null)
					ContentChangedEvent(this, null);
			}
		}

		public InstrumentSet InstrumentSet { get { return myInstrumentSet; } }

		private string extractInstrumentName(string symbolName) {
			SymbolNameParser instrumentNameParser = new SymbolNameParser(symbolName);
			return instrumentNameParser.GetSymbolName().ToUpper();
		}

		private InstrumentSource myInstrumentSource;
		private ExpressionEvaluator myExpressionEvaluator;
		private SymbolNameParser mySymbolNameParser;
		private InstrumentSet myInstrumentSet;
		private object mySavedValue;
		private bool mySavedValueUpToDate;
	}
}
