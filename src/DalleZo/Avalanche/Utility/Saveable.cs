namespace DalleZo.Avalanche.Utility
{
	using System.Xml;
	using DalleZo.Utility.Undo;

	/// <summary>
	/// Maps identifiers of shared objects back to the objects.
	/// </summary>
	public interface IdToObjectMap
	{
		object this[int id]
		{
			get;
		}
	}

	/// <summary>
	/// Maps shared objects to their identifiers.
	/// </summary>
	public interface ObjectToIdMap
	{
		int this[object o]
		{
			get;
		}
	}

	/// <summary>
	/// Implemented by objects that can write themselves to XML.
	/// </summary>
	public interface Saveable
	{
		/// <summary>
		/// Objects referenced from several places can be written as ids from sharedObjects rather
		/// than inline. Loading then needs a matching IdToObjectMap to resolve them back to single
		/// instances.
		/// </summary>
		void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager);
	}

	/// <summary>
	/// Fired when the text of a StringWithListener changes.
	/// </summary>
	public delegate void StringChangedEvent(StringWithListener sender);
}
