namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Raised by the tabular display when a letter or digit is typed into it, so that the window
	/// can start entering a symbol.
	/// </summary>
	public delegate void AlNumPressed(char key);
}
