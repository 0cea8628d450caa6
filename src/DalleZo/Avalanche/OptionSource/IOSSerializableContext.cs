namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A control whose state is saved with its option source tab.
	/// </summary>
	public interface IOSSerializableContext
	{
	}
}
