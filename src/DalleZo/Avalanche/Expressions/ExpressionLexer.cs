using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// Splits expression text into tokens for ExpressionParser. Text that starts with '=' is an
	/// expression; text without it that is one valid symbol as a whole gives that single symbol,
	/// and any other text is read as an expression too. Words are read with the symbol validity
	/// checker, so what counts as one symbol (quotes, '@', ...) is the kit's rule.
	/// </summary>
	public class ExpressionLexer
	{
		/// <summary>
		/// When false, UpdateExpression leaves expressions as they are and ConvertExpression only
		/// adds the leading '='.
		/// </summary>
		public static bool ConvertExpressionsOnUpdate = true;

		/// <summary>
		/// Maps old symbol names to their current names when expressions are updated.
		/// </summary>
		public static SymbolNameMapperDelegate GlobalSymbolNameMapper = null;

		private readonly string myText;
		private readonly SymbolValidityChecker myValidityChecker;
		private int myPos;
		private LexerToken myCurrent;

		#region Construction
		public static ExpressionLexer Create(string expression, SymbolValidityChecker checker)
		{
			Param.NotNull(expression);
			return new ExpressionLexer(new TextReaderInputSource(new StringReader(expression)), checker);
		}

		/// <summary>
		/// Reads the whole input at once and makes the first token current.
		/// </summary>
		public ExpressionLexer(InputSource input, SymbolValidityChecker checker)
		{
			Param.NotNull(input, checker);

			StringBuilder text = new StringBuilder();
			for (ReadResult r = input.ReadNext(); !r.IsEof; r = input.ReadNext())
				text.Append(r.Char);
			myText = text.ToString();
			myValidityChecker = checker;

			int start = skipWhitespace(0);
			if (start < myText.Length && myText[start] == '=')
			{
				myPos = start + 1;
			}
			else
			{
				string whole = myText.Trim();
				if (whole.Length > 0 && checker.IsValidSymbol(whole))
				{
					myPos = myText.Length;
					myCurrent = new SymbolOrIdentifierTokenImpl(whole, new InputPosition(0, start), whole);
					return;
				}
				myPos = start;
			}
			MoveToNext();
		}
		#endregion

		#region Reading
		public LexerToken Current
		{get{return myCurrent;}}

		public SymbolValidityChecker ValidityChecker
		{get{return myValidityChecker;}}

		public void MoveToNext()
		{
			myCurrent = readToken();
		}

		/// <summary>
		/// Called while the current token is '(': returns the text up to the matching ')' unread,
		/// and leaves that ')' to be the next token.
		/// </summary>
		public string ReadRaw()
		{
			int depth = 0;
			bool inQuotes = false;
			int i = myPos;
			for (; i < myText.Length; i++)
			{
				char c = myText[i];
				if (c == '\'')
					inQuotes = !inQuotes;
				else if (!inQuotes && c == '(')
					depth++;
				else if (!inQuotes && c == ')')
				{
					if (depth == 0)
						break;
					depth--;
				}
			}
			string result = myText.Substring(myPos, i - myPos);
			myPos = i;
			return result;
		}

		private LexerToken readToken()
		{
			myPos = skipWhitespace(myPos);
			int start = myPos;
			if (start >= myText.Length)
				return new EofToken(position(start));

			char c = myText[start];
			if (c == '"')
			{
				int end = myText.IndexOf('"', start + 1);
				if (end < 0)
					throw new ExpressionException("Missing closing quote", position(start));
				myPos = end + 1;
				return new StringValueToken(myText.Substring(start + 1, end - start - 1), position(start), myText.Substring(start, myPos - start));
			}
			if (c == '=' || c == '<' || c == '>')
			{
				int length = (c != '=' && start + 1 < myText.Length && myText[start + 1] == '=') ? 2 : 1;
				myPos = start + length;
				string op = myText.Substring(start, length);
				return new OperatorToken(op, position(start), op);
			}

			int symbolLength = matchSymbol(start);
			if (Char.IsDigit(c))
			{
				bool isDouble;
				int numberLength = matchNumber(start, out isDouble);
				// A kit may allow symbols that begin with digits, such as "10W".
				if (symbolLength > numberLength)
					return word(start, symbolLength);

				string s = myText.Substring(start, numberLength);
				myPos = start + numberLength;
				if (isDouble)
					return new DoubleToken(Double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), position(start), s);
				int value;
				if (!Int32.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value))
					throw new ExpressionException("Number too large", position(start));
				return new IntToken(value, position(start), s);
			}

			int wordLength = Math.Max(symbolLength, matchIdentifier(start));
			if (wordLength > 0)
				return word(start, wordLength);

			myPos = start + 1;
			return new CharToken(c, position(start), c.ToString());
		}

		private LexerToken word(int start, int length)
		{
			myPos = start + length;
			string s = myText.Substring(start, length);
			return new SymbolOrIdentifierTokenImpl(s, position(start), s);
		}

		/// <summary>
		/// The longest valid symbol at start, or 0.
		/// </summary>
		private int matchSymbol(int start)
		{
			int best = 0;
			for (int end = start + 1; end <= myText.Length; end++)
			{
				string s = myText.Substring(start, end - start);
				if (!myValidityChecker.IsValidSymbolBeginning(s))
					break;
				if (myValidityChecker.IsValidSymbol(s))
					best = end - start;
			}
			return best;
		}

		private int matchIdentifier(int start)
		{
			int i = start;
			if (!Char.IsLetter(myText[i]) && myText[i] != '_')
				return 0;
			while (i < myText.Length && (Char.IsLetterOrDigit(myText[i]) || myText[i] == '_'))
				i++;
			return i - start;
		}

		private int matchNumber(int start, out bool isDouble)
		{
			isDouble = false;
			int i = skipDigits(start);
			if (i + 1 < myText.Length && myText[i] == '.' && Char.IsDigit(myText[i + 1]))
			{
				isDouble = true;
				i = skipDigits(i + 1);
			}
			if (i + 1 < myText.Length && (myText[i] == 'e' || myText[i] == 'E'))
			{
				int j = i + 1;
				if (j + 1 < myText.Length && (myText[j] == '+' || myText[j] == '-'))
					j++;
				if (j < myText.Length && Char.IsDigit(myText[j]))
				{
					isDouble = true;
					i = skipDigits(j);
				}
			}
			return i - start;
		}

		private int skipDigits(int i)
		{
			while (i < myText.Length && Char.IsDigit(myText[i]))
				i++;
			return i;
		}

		private int skipWhitespace(int i)
		{
			while (i < myText.Length && Char.IsWhiteSpace(myText[i]))
				i++;
			return i;
		}

		private static InputPosition position(int column)
		{
			return new InputPosition(0, column);
		}
		#endregion

		#region Rewriting
		/// <summary>
		/// Brings an expression to the current form: each symbol the GlobalSymbolNameMapper maps
		/// is replaced by its new name. Does nothing while ConvertExpressionsOnUpdate is false.
		/// </summary>
		public static string UpdateExpression(string expression, SymbolValidityChecker checker)
		{
			if (!ConvertExpressionsOnUpdate || expression == null)
				return expression;
			return ReplaceSymbols(expression, checker, new Converter<string, string>(mapSymbol));
		}

		/// <summary>
		/// Turns an expression of the old form, written without the leading '=', into the current
		/// form, then updates it as UpdateExpression does.
		/// </summary>
		public static string ConvertExpression(string expression, SymbolValidityChecker checker)
		{
			if (expression == null)
				return null;
			string result = expression.Trim();
			if (!result.StartsWith("="))
				result = "=" + result;
			return UpdateExpression(result, checker);
		}

		private static string mapSymbol(string symbol)
		{
			if (GlobalSymbolNameMapper == null)
				return null;
			bool isMapped;
			string newName;
			GlobalSymbolNameMapper(symbol, out isMapped, out newName);
			return isMapped ? newName : null;
		}

		/// <summary>
		/// Rewrites the words of an expression that stand for symbols: replace gets each one and
		/// returns its replacement text, or null to keep it. Function names (a word before '('),
		/// field names (a word after '.') and AND, OR, NOT are not symbols. Text that cannot be
		/// read is returned unchanged.
		/// </summary>
		internal static string ReplaceSymbols(string expression, SymbolValidityChecker checker, Converter<string, string> replace)
		{
			ArrayList tokens = new ArrayList();
			try
			{
				ExpressionLexer lexer = Create(expression, checker);
				while (!(lexer.Current is EofToken))
				{
					tokens.Add(lexer.Current);
					lexer.MoveToNext();
				}
			}
			catch (ExpressionException)
			{
				return expression;
			}

			StringBuilder result = new StringBuilder();
			int copied = 0;
			for (int i = 0; i < tokens.Count; i++)
			{
				SymbolOrIdentifierTokenImpl t = tokens[i] as SymbolOrIdentifierTokenImpl;
				if (t == null || isCharToken(tokens, i + 1, '(') || isCharToken(tokens, i - 1, '.'))
					continue;
				string upper = t.Value.ToUpper(CultureInfo.InvariantCulture);
				if (upper == "AND" || upper == "OR" || upper == "NOT")
					continue;
				string replacement = replace(t.Value);
				if (replacement == null)
					continue;
				result.Append(expression, copied, t.Position.Column - copied);
				result.Append(replacement);
				copied = t.Position.Column + t.OriginalString.Length;
			}
			result.Append(expression, copied, expression.Length - copied);
			return result.ToString();
		}

		private static bool isCharToken(ArrayList tokens, int index, char c)
		{
			return index >= 0 && index < tokens.Count && tokens[index] is CharToken && ((CharToken)tokens[index]).Value == c;
		}
		#endregion
	}
}
