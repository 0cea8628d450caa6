namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Where the series headers of a chart stand, or that they are hidden.
	/// </summary>
	public enum EChartHeadersLayout
	{
		Hide,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		// Names of the older visible/hidden setting
		Left = TopLeft,
		Hidden = Hide
	}
}
