namespace DalleZo.Avalanche
{
	/// <summary>
	/// A function registered with GlobalExceptionHandler that attaches or detaches the global
	/// exception handlers.
	/// </summary>
	public delegate void GEHDelegate();
}
