using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The forex rates of a category, as they arrive. Hits holds them once the status is Ok.
	/// </summary>
	public interface LiveForexList : RefCounted, StatusSource
	{
		SearchedForex[] Hits { get; }

		bool ExactMatch { get; }
	}
}
