namespace DalleZo.Utility
{
	/// <summary>
	/// What the caller hands to ObjectWithAPropertiesDialog.ShowPropertiesDialog; each kind of
	/// object defines its own (a study, for example, gets the chart and an expression validator).
	/// </summary>
	public interface ObjectWithAPropertiesDialogArgument
	{
	}
}
