namespace DataInspection
{
	/// <summary>
	/// Carries the new status of an IStatusEvents&lt;T&gt;.
	/// </summary>
	public delegate void StatusChangedEvent<T>(T status);
}
