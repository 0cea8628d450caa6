/*
 * Turns a text stream into tokens one at a time. Each Read call skips whitespace, records where
 * the token starts, and then consumes a keyword or identifier, a number, a single-quoted string,
 * or any other single character. The current token's type, value and start location stay available
 * through the properties until the next Read. ExtractTokenValue takes the current value and
 * advances in one step. No token is loaded until Read has run once.
 */
using System;
using System.Text;
using System.IO;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageParserSuite {
	public class StudyLanguageLexer {
		private TextReader mySourceCode;
		private TokenType myTokenType;
		private object myTokenValue;
		private SourceLocation myTokenSourceLocation;
		private SourceLocationExtractor mySourceLocationExtractor;

		public StudyLanguageLexer(TextReader sourceCode, SourceLocationExtractor sourceLocationExtractor) {
			mySourceCode = sourceCode;
			mySourceLocationExtractor = sourceLocationExtractor;
		}

		public bool Read() {
			// Remove whitespace.
			while(true) {
				int peekVal = mySourceCode.Peek();
				if(peekVal == -1 || !Char.IsWhiteSpace((char)peekVal)) {
					break;
				}
				mySourceCode.Read();
			}
			// The location is taken after whitespace is skipped, so it points at the token's first
			// character; for an unterminated string, it is the location of the opening quote.
			myTokenSourceLocation = mySourceLocationExtractor(mySourceCode);

			// At end of input the type becomes EOF, but the value of the previous token is left in
			// place.
			if(mySourceCode.Peek() == -1) {
				myTokenType = TokenType.EOF;
				return false;
			}
			// Keywords are recognised only in lowercase, so If or THIS lexes as an ordinary
			// identifier.
			if(Char.IsLetter((char)mySourceCode.Peek()) || mySourceCode.Peek() == 95 /* Underscore*/) {
				// Identifier.
				StringBuilder sb = new StringBuilder();
				while(mySourceCode.Peek() != -1 && (Char.IsLetterOrDigit((char)mySourceCode.Peek()) || mySourceCode.Peek() == '_')) {
					sb.Append((char)mySourceCode.Read());
				}
				string ident = sb.ToString();
				if(ident == "if") {
					myTokenType = TokenType.If;
				}
				else if(ident == "with") {
					myTokenType = TokenType.With;
				}
				else if(ident == "then") {
					myTokenType = TokenType.Then;
				}
				else if(ident == "else") {
					myTokenType = TokenType.Else;
				}
				else if(ident == "do") {
					myTokenType = TokenType.Do;
				}
				else if(ident == "and") {
					myTokenType = TokenType.And;
				}
				else if(ident == "or") {
					myTokenType = TokenType.Or;
				}
				else if(ident == "not") {
					myTokenType = TokenType.Not;
				}
				else if(ident == "this") {
					myTokenType = TokenType.This;
				}
				else if(ident == "enum") {
					myTokenType = TokenType.Enum;
				}
				else {
					myTokenType = TokenType.Identifier;
				}
				myTokenValue = ident;
				return true;
			}
			else if(Char.IsDigit((char)mySourceCode.Peek())) {
				// Integer or double.
				StringBuilder sb = new StringBuilder();
				while(mySourceCode.Peek() != -1 && Char.IsDigit((char)mySourceCode.Peek())) {
					sb.Append((char)mySourceCode.Read());
				}
				// A dot after the digits makes a double even with no digits after it, so 12.
				// parses as 12.0. A number cannot start with a dot, so .5 gives a Char token
				// followed by Integer 5. Parsing uses the invariant culture, so the dot is always
				// the decimal separator.
				if(mySourceCode.Peek() == '.') {
					// It's a double.
					sb.Append('.');
					mySourceCode.Read();
					while(mySourceCode.Peek() != -1 && Char.IsDigit((char)mySourceCode.Peek())) {
						sb.Append((char)mySourceCode.Read());
					}
					myTokenType = TokenType.Double;
					myTokenValue = Double.Parse(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
				}
				else {
					// Simple integer.
					myTokenType = TokenType.Integer;
					// Digits beyond the int range, such as 3000000000, make Int32.Parse throw an
					// OverflowException.
					myTokenValue = Int32.Parse(sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
				}
				return true;
			}
			else if(mySourceCode.Peek() == '\'') {
				// String token.
				StringBuilder sb = new StringBuilder();
				mySourceCode.Read();	// Move on past the first ' character.
				// Everything up to the next quote is taken literally, with no escape sequence, so
				// a string cannot contain a quote.
				while(mySourceCode.Peek() != -1 && mySourceCode.Peek() != '\'') {
					sb.Append((char)mySourceCode.Read());
				}
				if(mySourceCode.Peek() == -1) {
					// Unexpected EOF.
					throw new ParseException("Unexpected end of file while reading a string", this.SourceLocation);
				}
				else {
					// Move past the trailing ' in 'a string'.
					mySourceCode.Read();
				}
				myTokenType = TokenType.String;
				myTokenValue = sb.ToString();
				return true;
			}
			else {
				// Operators and punctuation arrive as single characters, so a two-character
				// operator such as <> or <= comes out as two consecutive Char tokens.
				myTokenType = TokenType.Char;
				myTokenValue = (char)mySourceCode.Read();
				return true;
			}
		}


		public TokenType TokenType {
			get { return myTokenType; }
		}

		public Object TokenValue {
			get { return myTokenValue; }
		}

		/// <summary>
		/// This method returns myTokenValue and then advances the lexer to the next (current) token.
		/// </summary>
		/// <returns>The value of the previous token.</returns>
		public Object ExtractTokenValue() {
			// The value is saved before Read overwrites it with the next token's value.
			Object temp = myTokenValue;
			this.Read();
			return temp;
		}
		public TextReader SourceCode {
			get { return mySourceCode; }
		}
		public SourceLocation SourceLocation {
			get { return myTokenSourceLocation; }
		}

	}
}
