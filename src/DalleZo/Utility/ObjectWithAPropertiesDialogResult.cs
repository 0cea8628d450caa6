namespace DalleZo.Utility
{
	/// <summary>
	/// What ObjectWithAPropertiesDialog.ShowPropertiesDialog gives back when the dialog was
	/// accepted (null when it was cancelled); each kind of object defines its own.
	/// </summary>
	public interface ObjectWithAPropertiesDialogResult
	{
	}
}
