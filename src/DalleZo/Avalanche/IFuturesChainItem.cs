using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// One contract of a futures chain.
	/// </summary>
	public interface IFuturesChainItem
	{
		string Symbol { get; }

		/// <summary>
		/// DateTime.MinValue when the expiration is not known.
		/// </summary>
		DateTime ExpirationDate { get; }
	}
}
