namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised by a StatusSource after its status code or description changed.
	/// </summary>
	public delegate void StatusChanged(StatusSource source);
}
