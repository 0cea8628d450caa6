namespace DataInspection
{
	/// <summary>
	/// Which kind of entry of an IDataInspection a change is about.
	/// </summary>
	public enum ChangeTarget
	{
		Provider,
		DataEvents,
		StatusEvents,
		LogEvents
	}
}
