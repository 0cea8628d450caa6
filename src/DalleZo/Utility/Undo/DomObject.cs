namespace DalleZo.Utility.Undo
{
	/// <summary>
	/// An object of the document object model: one that undo actions and persistent references
	/// reach through an ObjectPath from the registered top objects. Objects holding others
	/// implement DomObjectContainer.
	/// </summary>
	public interface DomObject
	{
	}
}
