namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Formats a value for display.
	/// </summary>
	public delegate string FormatDoubleFunction(double val);
}
