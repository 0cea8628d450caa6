using System;
using DalleZo.Utility.Undo;

namespace DetailedQuotes.Actions
{
	/// <summary>
	/// Shows another symbol or record expression in a detailed quotes window; null or empty clears
	/// the window.
	/// </summary>
	[Serializable]
	public class SetSymbolAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		private DetailedQuotesForm myForm;
		private string mySymbol;
		private string myOldSymbol;

		public SetSymbolAction(DetailedQuotesForm form, string symbol)
		{
			myForm = form;
			mySymbol = string.IsNullOrEmpty(symbol) ? null : symbol;
		}

		public string GetActionName()
		{
			return mySymbol == null ? "Clear Symbol" : "Set Symbol " + mySymbol;
		}

		public UndoAction PerformUserAction()
		{
			myOldSymbol = myForm.DetailQuoteDisplayControl.Symbol;
			apply(mySymbol);
			return this;
		}

		public UserAction PerformUndoAction()
		{
			apply(myOldSymbol);
			return this;
		}

		private void apply(string symbol)
		{
			myForm.LastSymbol = symbol;
			myForm.DetailQuoteDisplayControl.Symbol = symbol;
		}
	}
}
