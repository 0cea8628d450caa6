namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised after a global time display setting of TimeDisplay changed.
	/// </summary>
	public delegate void TimeDisplayChanged();
}
