namespace DalleZo.Avalanche
{
	/// <summary>
	/// The family of a price format: Standard formats decimals or fractions as they are,
	/// Truncated drops the last fraction digit to its quarter steps, and Platts writes decimal
	/// prices with the primary denominator as the number of digits.
	/// </summary>
	public enum PriceFormatType
	{
		Standard = 0,
		Truncated = 1,
		Platts = 2,

		// Other names the parts use for the same families.
		NORMAL = Standard,
		FRACTIONAL = Standard,
		Fractional32 = Standard,
		Decimal = Standard,
		DECIMAL = Standard,
		Fixed = Standard,
		Integer = Standard,
		NORMAL_WITH_FRACTIONS = Truncated,
		HEXATHESIMAL = Truncated,
		UIC_COUNTS = Platts,
		POWER = Platts,
	}
}
