namespace DalleZo.Avalanche
{
	/// <summary>
	/// A search of a kit's own, shown by the symbol choice as a page with its own entry control.
	/// Hits holds the symbols the user picked on it.
	/// </summary>
	public interface AdditionalSearch
	{
		/// <summary>
		/// The key under which the kit hands the search out.
		/// </summary>
		string Designator { get; }

		string Title { get; }

		string[] Hits { get; }

		/// <summary>
		/// When set, the hits carry the prefix of their kit, as a multikit needs them.
		/// </summary>
		bool AppendKitPrefix { set; }

		/// <summary>
		/// Lets the user pick one symbol or several.
		/// </summary>
		void SetMulti(bool multiSearch);

		void SetSymbolTypeFilter(SymbolType stFilter);

		/// <summary>
		/// The control where the user types the query; null when the search has none.
		/// </summary>
		System.Windows.Forms.Control SearchEntryControl { get; }

		void InitiateSymbolSearch();
	}
}
