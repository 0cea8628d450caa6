/*
 * Builds and parses the text signatures that name an analytics model, a record and a record field,
 * in the forms "model(p1,p2)", "symbol[model(p1,p2)]" and "symbol[model(p1,p2)].field".
 * AnalyticsSignatureComposer nests its three methods, each wrapping the one below, and drops any
 * part that would be empty. AnalyticsSignatureParser reads the same forms from a string through
 * its Parser base. When a parse fails, it records a message that LastError returns.
 * CommonAnalyticsRecordFields holds the two record fields for a model's name and signature.
 */
using System;

using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.PlugIn {
	public class CommonAnalyticsRecordFields {
		/** @stereotype constant */
		public static readonly RecordField ANALYTICS_NAME = new RecordField("Model", "Model", typeof(string));
		/** @stereotype constant */
		public static readonly RecordField ANALYTICS_SIGNATURE = new RecordField("Signature", "Signature", typeof(string), false);
		/// <summary>
		/// Returns a new array on each call, with the name field first and the signature field
		/// second.
		/// </summary>
		public static RecordField[] AsArray() {
			return new RecordField[] {ANALYTICS_NAME, ANALYTICS_SIGNATURE };
		}
	}

    public class AnalyticsSignatureComposer {
		[ParametersCheckedAttribute]
        public static string ComposeAnalyticsSignature(string analyticsName, string[] analyticsParams) {
            System.Text.StringBuilder signature = new System.Text.StringBuilder();
            // A null or empty model name yields "" even when parameters are given, so
            // ComposeRecordSignature then leaves out the brackets.
            if (analyticsName != null && analyticsName.Length > 0) {
                signature.Append(analyticsName);
                // Parentheses are written only when at least one parameter exists, so "MA" with no
                // parameters stays "MA" rather than "MA()".
                if (analyticsParams != null && analyticsParams.Length > 0) {
                    signature.Append('(');
                    for (int p = 0; p < analyticsParams.Length; p++) {
                        if (p > 0) {
                            signature.Append(',');
                        }
                        // A null parameter keeps its comma slot but adds no text: "MA" with {"10",
                        // null, "x"} gives "MA(10,,x)".
                        if (analyticsParams[p] != null) {
                            signature.Append(analyticsParams[p].ToString());
                        }
                    }
                    signature.Append(')');
                }
            }
            return signature.ToString();
        }

        public static string ComposeRecordSignature(string symbolName, string analyticsName, string[] analyticsParams) {
            Param.NotNull(symbolName);
            if (symbolName == null || symbolName.Length == 0) {
                return "";
            } else {
                // For "ABC", "MA" and {"5"} the result is "ABC[MA(5)]". With an empty analytics
                // part it is just "ABC".
                string analSignature = ComposeAnalyticsSignature(analyticsName, analyticsParams);
                if (analSignature.Length > 0) {
                    return symbolName + "[" + analSignature + "]";
                } else {
                    return symbolName;
                }
            }
        }

        public static string ComposeRecordFieldSignature(string symbolName, string analyticsName, string[] analyticsParams, string fieldName) {
            Param.NotNull(symbolName, fieldName);
            if (fieldName == null || fieldName.Length == 0) {
                return "";
            } else {
                string recSignature = ComposeRecordSignature(symbolName, analyticsName, analyticsParams);
                // Extends the record signature with the field, for example "ABC[MA(5)]" and
                // "Close" give "ABC[MA(5)].Close". An empty field name gives "".
                if (recSignature.Length > 0) {
                    return recSignature + "." + fieldName;
                } else {
                    return "";
                }
            }
        }

    }

    // AnalyticsSignatureParser is a class used to parse all record (kit) signatures:
    // -- analytics signature:         <model_name>[(<model_parameter_comma_list>)]
    // -- record signature:            <symbol_name>[[<model_name>[(<model_parameter_comma_list>)]]]
    // -- record field awareness link: <symbol_name>[[<model_name>[(<model_parameter_comma_list>)]]].<field_name>
    public class AnalyticsSignatureParser: Parser {
		private string myLastError = "";
		private CharacterSet mySymbolStartExtraSet = new CharacterSet("@%$");   // simple xml quoting
		private CharacterSet mySymbolExtraSet = new CharacterSet("!;");   // extended symbols
		private CharacterSet myFieldNameExtraSet = new CharacterSet("%-");   // DTL quoting


		public AnalyticsSignatureParser(string signature) : base(signature) {
		}

		// retrieve <symbol>[[<model>[(<params>)]]].<field>
		public string GetValueLink(bool skipBlanks, string defaultFieldName) {
			// First tries a link that already names a field. Only if that fails, and a default
			// field is given, does it read the link without a field and append ".default". For
			// example, "ABC[MA(5)]" with default "Close" gives "ABC[MA(5)].Close".
			string valueLink = GetValueLink(skipBlanks, true);
			if (valueLink == null && defaultFieldName != null && defaultFieldName.Length > 0) {
				valueLink = GetValueLink(skipBlanks, false);
				if (valueLink != null) valueLink += "." + defaultFieldName;
			}
			return valueLink;
		}
		/// <summary>
		/// Every failure return comes before keeper.KeepPosition(), which is reached only once the
		/// whole link has been read.
		/// </summary>
		public string GetValueLink(bool skipBlanks, bool withFieldName) {
			using (PositionKeeper keeper = new PositionKeeper(this)) {
				System.Text.StringBuilder valueLink = new System.Text.StringBuilder();
				string symbolName = GetSymbolName(skipBlanks);
				if (symbolName == null) {
					myLastError = "Symbol name not recognized"; return null;
				}
				valueLink.Append(symbolName);
                if (IsNextChar('[', false, true)) {
					// The text up to ']' is copied as it stands, without splitting out the model
					// or its parameters. The closing ']' is then appended explicitly.
					string analSignature = GetUpToDelimiter(']', false);
					if (analSignature == null) { myLastError = "Missing ']'"; return null; }
					valueLink.Append(analSignature);
					valueLink.Append(']');
				}
				if (withFieldName) {
					if (!IsNextChar('.', false, true)) { myLastError = "Missing field name"; return null; }
					// get '.' with all possible surrounding blanks:
					while(IsNextBlank()) valueLink.Append(GetChar());
                    SkipChar('.', false, false); valueLink.Append('.');
					string fieldName = GetNameToken(true);
					if (fieldName == null) { myLastError = "Missing field name"; return null; }
					valueLink.Append(fieldName);
				}
				keeper.KeepPosition();
				return valueLink.ToString();
			}
		}
		// retrieve <model_name>[(params)]
        public bool ExtractAnalyticsSignature(out string analyticsName, out string[] analyticsParams) {
            analyticsName = null; analyticsParams = null;
            // The model name may contain inner blanks, so a name made of several words is read as
            // a single name.
            analyticsName = GetNameTokenWithBlanks(true);
            if (analyticsName == null) { myLastError = "Model name not recognized"; return false; }
            if (SkipChar('(', false, true)) {
                // extract parameters
                System.Collections.ArrayList parameters = new System.Collections.ArrayList();
                CharacterSet delim = new CharacterSet(",)");
                while (true) {
                    char stopper;
                    // Each parameter runs up to the next ',' or ')' and is trimmed. "MA(10, 20)"
                    // gives {"10","20"} and "MA()" gives one empty parameter {""}. Reaching the
                    // end with no ')' fails.
                    string param = GetUpToDelimiterFromSet(delim, true, out stopper);
                    if (stopper == ',') {
                        parameters.Add(param.Trim());
                    } else if (stopper == ')') {
                        parameters.Add(param.Trim());
                        break;
                    } else {
                        myLastError = "Unexpected end of expression - missing ')'";
                        return false;
                    }
                }
                analyticsParams = (string[])parameters.ToArray(typeof(string));
            } else {
                // With no '(' the parameters are an empty array rather than null, so callers can
                // index or count them directly.
                analyticsParams = new string[0];
            }
            return true;
        }
		// retrieve <symbol>[[<model>[(params)]]]
		public bool ExtractRecordSignature(out string symbolName, out string analyticsName, out string[] analyticsParams) {
			symbolName = null; analyticsName = null; analyticsParams = null;
			symbolName = GetSymbolName(true);
			if (symbolName == null) { myLastError = "Symbol name not recognized"; return false; }
			if (SkipChar('[', false, true)) {
				if (!ExtractAnalyticsSignature(out analyticsName, out analyticsParams)) return false;
				if (!SkipChar(']', false, true)) { myLastError = "Missing ']'"; return false; }
			} else {
				// Empty analytics and no parameters mirror ComposeRecordSignature, which writes no
				// brackets in that case. A record signature read here and composed again therefore
				// keeps its shape.
				analyticsName = "";     // no analytic info specified
				analyticsParams = new string[0];     // no params specified
			}
			return true;
		}
		// retrieve <symbol>[[<model>[(params)]]].<field>
		public bool ExtractRecordFieldSignature(out string symbolName, out string analyticsName, out string[] analyticsParams, out string fieldName) {
			symbolName = null; analyticsName = null; analyticsParams = null; fieldName = null;
			if (!ExtractRecordSignature(out symbolName, out analyticsName, out analyticsParams)) return false;
			if (!SkipChar('.', false, true)) { myLastError = "Missing '.'"; return false; }
			// The field name is read only after the '.' has been consumed, so "ABC.Close" and
			// "ABC[MA(5)].Close" both reach this step.
			fieldName = GetFieldName(true);
			if (fieldName == null) { myLastError = "Field name not recognized"; return false; }
			return true;
		}
		public string LastError {
			get { return myLastError; }
		}
		public string RemainingContent {
			get { return PeekLiteral(100, false); }
		}

		// same as Parser.NameToken() but accepts blank characters within the token text.
		// Note that for V3.0 only, this new GetNameTokenWithBlanks() is used, where as
		// in general the Utility.Parser version of GetNameToken() should be used.
		protected string GetNameTokenWithBlanks(bool skipBlanks) {
			using (PositionKeeper keeper = new PositionKeeper(this)) {
				string name1 = base.GetNameToken(skipBlanks);
				if (name1 == null) { return null; }
				System.Text.StringBuilder nameBld = new System.Text.StringBuilder(name1);
				// After the first token, each further token is appended along with the blanks
				// before it. Blanks are therefore kept only where they sit between words.
				while (IsNextCSym(true)) {
					while (IsNextBlank()) {
						nameBld.Append(GetChar());
					}
					nameBld.Append(base.GetToken(false));
				}
				keeper.KeepPosition();
				return nameBld.ToString();
			}
		}

		private bool IsNextFirstSymbolNameChar() {
			if (IsNextAlpha(false)) return true;
			if (IsNextCharFromSet(mySymbolStartExtraSet, false)) return true;
			return false;
		}
		private bool IsNextSymbolNameChar() {
			if (IsNextCSym(false)) return true;
			if (IsNextCharFromSet(mySymbolExtraSet, false)) return true;
			return false;
		}
		private bool IsNextFieldNameChar() {
			if (IsNextCSym(false)) return true;
			if (IsNextCharFromSet(myFieldNameExtraSet, false)) return true;
			return false;
		}
		/// <summary>
		/// Symbol recognition is handed to SymbolNameEncoder.CutSymbolName on the peeked remaining
		/// text. The parser then skips exactly the characters that were returned.
		/// </summary>
		protected string GetSymbolName(bool skipBlanks) {
            using (PositionKeeper keeper = new PositionKeeper(this)) {
                if (skipBlanks) SkipBlanks();
                string remaining = RemainingContent;
                if (remaining == null) return null;
                string symbolNameCandidate = SymbolNameEncoder.CutSymbolName(remaining);
                if (symbolNameCandidate == null) return null;
                SkipLiteral(symbolNameCandidate, false, false);
                keeper.KeepPosition();
                return symbolNameCandidate;
            }
		}
		protected string GetFieldName(bool skipBlanks) {
            using (PositionKeeper keeper = new PositionKeeper(this)) {
                if (skipBlanks) SkipBlanks();
                // Field names are made of C-symbol characters plus '%' and '-' taken from
                // myFieldNameExtraSet.
                if (!IsNextFieldNameChar()) return null;

                // "DTE TD" contains a blank, which the character loop below would stop at, so it
                // is matched as a whole literal first.
                if (SkipLiteral("DTE TD", true, false)) {
                    keeper.KeepPosition();
                    return "DTE TD";
                }

                string name = "";
                do name += GetChar();
                while (IsNextFieldNameChar());
                keeper.KeepPosition();
                return name;
            }
		}
		/// <summary>
		/// Cuts at the last '[', so "ABC[MA(5)]" gives "ABC". A name with no '[' is returned
		/// unchanged.
		/// </summary>
		public static string StripAnalyticsFromSymbolName(string symbolName) {
			// this code depends on the fact the analytics signature cannot embed a '[' character
			int pos = symbolName.LastIndexOf('[');
			if (pos == -1) return symbolName;
			return symbolName.Substring(0, pos);
		}
	}
}
