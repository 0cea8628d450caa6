using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// A query whether a symbol belongs to a kit. IsMySymbol holds the answer once the status is
	/// Ok.
	/// </summary>
	public interface SymbolBelongsTo : RefCounted, StatusSource
	{
		bool IsMySymbol { get; }

		void CancelQuery();
	}
}
