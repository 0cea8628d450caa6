using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The symbols of a category, as they arrive. Hits holds them once the status is Ok.
	/// </summary>
	public interface LiveSymbolList : RefCounted, StatusSource
	{
		SearchedSymbol[] Hits { get; }

		bool ExactMatch { get; }
	}
}
