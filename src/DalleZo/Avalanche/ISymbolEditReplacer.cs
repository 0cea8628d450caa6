namespace DalleZo.Avalanche
{
	/// <summary>
	/// A form or row that can swap one symbol for another in what it shows.
	/// </summary>
	public interface ISymbolEditReplacer
	{
		/// <summary>
		/// Returns the number of replacements made.
		/// </summary>
		int ReplaceSymbol(string oldSymbol, string newSymbol);
	}
}
