namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// The part of a two-point line that the mouse drags.
	/// </summary>
	public enum ETwoPointLineDragAnchor
	{
		None,
		StartPoint,
		EndPoint,
		Line
	}
}
