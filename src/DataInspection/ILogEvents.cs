namespace DataInspection
{
	/// <summary>
	/// Fires Log with each line of text logged.
	/// </summary>
	public interface ILogEvents
	{
		event LogEvent Log;
	}
}
