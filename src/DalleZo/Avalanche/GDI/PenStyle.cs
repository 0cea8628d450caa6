namespace DalleZo.Avalanche.GDI
{
	/// <summary>
	/// Pen styles for GdiAPI.CreatePen; the values are the Win32 PS_* constants and must keep
	/// their numbers.
	/// </summary>
	public enum PenStyle : int
	{
		PS_SOLID = 0,
		PS_DASH = 1,
		PS_DOT = 2,
		PS_DASHDOT = 3,
		PS_DASHDOTDOT = 4,
		PS_NULL = 5,
		PS_INSIDEFRAME = 6
	}
}
