namespace DalleZo.Avalanche
{
	/// <summary>
	/// Writes prices as text and reads them back, in the global value display format or in one
	/// given by the caller.
	/// </summary>
	public interface IPriceFormatter
	{
		string Format(Price p);

		string Format(Price p, ValueDisplayFormat fmt);

		/// <summary>
		/// Gives Price.UNDEFINED for text that is not a price.
		/// </summary>
		Price Parse(string s);

		Price Parse(string s, ValueDisplayFormat fmt);

		string Describe();

		bool IsTruncated { get; }
	}
}
