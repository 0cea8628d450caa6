/*
 * Two base choices, with every other name here an alias that equals one of those two values.
 */
namespace DalleZo.Avalanche.ExpressionFunctions
{
	public enum PreferWhat
	{
		PreferRecordExpression,
		PreferChartExpression,
		Symbol = PreferRecordExpression,
		PREFER_NAMES = PreferRecordExpression,
		TimeSeries = PreferChartExpression,
		Nothing = PreferRecordExpression,
		Symbols = PreferChartExpression,
		STUDY_OR_SYMBOL = PreferChartExpression,
		Credit = PreferChartExpression,
		PreferAggregationSpecific = PreferChartExpression
	}
}
