using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// An instrument search in progress. Hits holds the instruments once the status is Ok.
	/// </summary>
	public interface LiveInstrumentSearch : RefCounted, StatusSource
	{
		SearchedInstrument[] Hits { get; }

		void CancelSearch();
	}
}
