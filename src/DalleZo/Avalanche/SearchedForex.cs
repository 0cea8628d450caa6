namespace DalleZo.Avalanche
{
	/// <summary>
	/// A forex rate found by a symbol search.
	/// </summary>
	public interface SearchedForex
	{
		string Kit { get; }

		string Symbol { get; }

		string Contributor { get; }

		string Currency { get; }

		string Delivery { get; }

		string Source { get; }

		bool Match { get; }
	}
}
