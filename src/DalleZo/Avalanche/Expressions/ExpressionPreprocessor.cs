using System;
using System.Collections;
using System.Globalization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// Expands expression shortcuts (macros). Text that is a macro name as a whole becomes the
	/// macro's expression, with a leading '='. In an expression every symbol that names a macro is
	/// replaced by the macro's expression, in parentheses unless it is a single symbol. Macros
	/// used inside macros are expanded too; a macro met again inside its own expansion is kept as
	/// written.
	/// </summary>
	public class ExpressionPreprocessor
	{
		public static string Process(string expression, SymbolValidityChecker checker)
		{
			return Process(expression, MacroManager.Instance, checker);
		}

		public static string Process(string expression, MacroManager macros, SymbolValidityChecker checker)
		{
			Param.NotNull(expression, macros, checker);
			return new ExpressionPreprocessor(macros, checker).expand(expression);
		}

		private readonly MacroManager myMacros;
		private readonly SymbolValidityChecker myChecker;
		private readonly ArrayList myExpanding = new ArrayList();

		private ExpressionPreprocessor(MacroManager macros, SymbolValidityChecker checker)
		{
			myMacros = macros;
			myChecker = checker;
		}

		private string expand(string expression)
		{
			string body = expandMacro(expression.Trim());
			if (body != null)
				return body.StartsWith("=") ? body : "=" + body;
			if (!expression.TrimStart().StartsWith("="))
				return expression;
			return ExpressionLexer.ReplaceSymbols(expression, myChecker, new Converter<string, string>(expandSymbol));
		}

		private string expandSymbol(string symbol)
		{
			string body = expandMacro(symbol);
			if (body == null)
				return null;
			body = body.TrimStart('=').Trim();
			return myChecker.IsValidSymbol(body) ? body : "(" + body + ")";
		}

		/// <summary>
		/// The expanded expression of the macro with that name, or null when there is none.
		/// </summary>
		private string expandMacro(string name)
		{
			string key = name.ToUpper(CultureInfo.InvariantCulture);
			if (key.Length == 0 || myExpanding.Contains(key) || !myMacros.Contains(key))
				return null;
			myExpanding.Add(key);
			try
			{
				return expand(myMacros[key].Expression).Trim();
			}
			finally
			{
				myExpanding.Remove(key);
			}
		}
	}
}
