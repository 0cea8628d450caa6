namespace DalleZo.Avalanche.ExpressionFunctions
{
	/// <summary>
	/// Chooses record or chart form when both expressions exist.
	/// </summary>
	public enum PreferWhat
	{
		PreferRecordExpression,
		PreferChartExpression,
		Symbol = PreferRecordExpression,
		PREFER_NAMES = PreferRecordExpression,
		TimeSeries = PreferChartExpression
	}
}
