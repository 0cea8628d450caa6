namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// What a chart does with a series that has a single point: nothing, or draw it as a horizontal line.
	/// </summary>
	public enum EChartSinglePointAction
	{
		None,
		HorizontalLine
	}
}
