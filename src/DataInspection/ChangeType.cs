namespace DataInspection
{
	/// <summary>
	/// What happened to an entry of an IDataInspection.
	/// </summary>
	public enum ChangeType
	{
		Added,
		Removed,
		Clear,
		Obsoleted,
		ObjectDisposed
	}
}
