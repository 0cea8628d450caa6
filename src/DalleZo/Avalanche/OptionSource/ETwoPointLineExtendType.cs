namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Which ends of a two-point line are extended to the edges of the plot area.
	/// </summary>
	public enum ETwoPointLineExtendType
	{
		None,
		Left,
		Right,
		Both
	}
}
