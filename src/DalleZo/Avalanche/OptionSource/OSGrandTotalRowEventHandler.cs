namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Raised by the grand total row when the set of total rows under it changed.
	/// </summary>
	public delegate void OSGrandTotalRowEventHandler(OSGrandTotalRow source);
}
