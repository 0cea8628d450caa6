namespace DalleZo.Avalanche
{
	/// <summary>
	/// How prices are written: Classic packs a fractional price into digits only ("10116" for
	/// 101 16/32), Pretty writes it with separators ("101'16"), Decimal writes the decimal value.
	/// The order matches the choices of the price format menus and lists.
	/// </summary>
	public enum ValueDisplayFormat
	{
		Classic = 0,
		Pretty = 1,
		Decimal = 2,

		// Other names the parts use for the same formats.
		Compact = Classic,
		Formatted = Pretty,
		AllDigits = Pretty,
		DECIMAL = Decimal,
	}
}
