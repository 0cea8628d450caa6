namespace DalleZo.Utility.Undo
{
	/// <summary>
	/// A DOM object that holds other DOM objects and can be suspended and woken up.
	/// </summary>
	public interface SuspendableDomObjectContainer : SuspendableDomObject, DomObjectContainer
	{
	}
}
