using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The entries of an enablement category, as they arrive. Hits holds them once the status is
	/// Ok.
	/// </summary>
	public interface LiveEnablementInfoSearch : RefCounted, StatusSource
	{
		EnablementInfo[] Hits { get; }

		void CancelSearch();
	}
}
