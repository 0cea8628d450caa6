namespace DataInspection
{
	/// <summary>
	/// Carries one logged line of an ILogEvents.
	/// </summary>
	public delegate void LogEvent(string text);
}
