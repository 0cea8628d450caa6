namespace DalleZo.Avalanche
{
	/// <summary>
	/// A form that takes symbols sent by linked windows. SymbolLinksManager.PropagateLink hands a
	/// symbol on when the levels match or either side is ESLLAll.
	/// </summary>
	public interface ISymbolLinkReceiver
	{
		ESymbolLinkLevel SymbolLinkLevel { get; }

		void ReceiveSymbolLink(string linkedSymbol);
	}
}
