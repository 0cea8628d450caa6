using System;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.InstrumentSuite;

namespace DalleZo.Avalanche.Utility
{
	// Parse an instrument name with or without a field name:
	// GC, GC.LAST, HG.BBPRIME, HG.ACTIVECNTRCT.
	public class SymbolNameParser : Parser
	{
		public SymbolNameParser() {}
		public SymbolNameParser(string str) : base(str) {}

		public string DefaultFieldName {
			get { return myDefaultFieldName; }
			set { myDefaultFieldName = value; }
		}

		// Returns null if not instrument name can be found
		//
		// this implementation parses a string "<symbol>.<fieldname>" but could be
		// overloaded to account for "<txn>,<symbol>,<fieldname>"
		public string GetSymbolName() {
			// The PositionKeeper restores the parse position on exit unless KeepPosition is
			// called, so a failed parse consumes no input.
			using (PositionKeeper pk = new PositionKeeper(this)) {
				if (!IsNextAlpha(false))
					return null;

				string symName = "";
				do {
					// The first character must be alphabetic; after it, C-symbol characters and
					// '!' are accepted.
					symName += GetChar();
				}
				while (IsNextSymbolNameChar());
				pk.KeepPosition();

				return symName;
			}
		}

		// returns symbol name or symbol_name.field_name or null
		// Returned symbol/fields names are case sensitive.
		public string GetSymbolAndFieldName() {
			using (PositionKeeper pk = new PositionKeeper(this)) {
				string symbolName = GetSymbolName();
				if (symbolName == null)
					return null;

				// A dot followed by no valid name fails the whole parse and rewinds, instead of
				// returning only the symbol.
				if (SkipChar('.', false, false)) {
					string fieldName = GetNameToken(false);
					if (fieldName != null) {
						pk.KeepPosition();
						return (symbolName + '.' + fieldName);
					}
					return null;
				}

				pk.KeepPosition();
				return symbolName;
			}
		}

		// Extract symbol and field. If no field, set default (DefaultField) if set.
		// Returned symbol/fields names are case sensitive.
		public bool ExtractSymbolAndFieldName(out string symName, out string fldName) {
			symName = GetSymbolName();
			if (symName != null) {
				// After a dot, fldName can be null if no name follows; without a dot, the default
				// field is used, which may be null too.
				if (SkipChar('.', false, false))
					fldName = GetNameToken(false);
				else
					fldName = myDefaultFieldName;
			}
			else {
				fldName = null;
			}
			// Always returns true, even when symName is null.
			return true;	// we must always return a symbol & field name so that the
							// error, if there is an error is displayed correctly on the art object
		}

		private bool IsNextSymbolNameChar() {
			if (IsNextCSym(false))
				return true;
			if (IsNextCharFromSet(mySymbolExtraSet, false))
				return true;
			return false;
		}

		private string myDefaultFieldName;
		private DalleZo.Utility.CharacterSet mySymbolExtraSet = new DalleZo.Utility.CharacterSet("!");		// Allow trailing ! in instrument names
	}
}
