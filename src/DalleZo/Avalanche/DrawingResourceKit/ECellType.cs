namespace DalleZo.Avalanche.DrawingResourceKit
{
	/// <summary>
	/// Kind of grid cell a theme setting applies to. The numbers may be stored with themes, so
	/// they must not change.
	/// </summary>
	public enum ECellType : int
	{
		Alternate = 0,
		Default = 1,
		Title = 2,
		Header = 3
	}
}
