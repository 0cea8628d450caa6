namespace DalleZo.Utility
{
	/// <summary>
	/// RefCounted is an interface implemented by objects managed by reference counting. Typically, these objects
	/// are obtained from a facet, are referenced by a ChartForm or any other component, and was disposed when it is
	/// not referenced at all. A call to IncrementRefCount obtains the reference on the object, and the call to
	/// DecrementRefCount safely realeases it. If the DecrementRefCount is called when the reference count drops to zero,
	/// it is disposed, and calling any methods on the object becomes either undefined or throws an exception. It is
	/// very strongly recommended that calling IncrementRefCount occurs from the constructor of the object, and
	/// calling DecrementRefCount from its destructor if overriden.
	/// </summary>
	public interface RefCounted
	{
		void IncrementRefCount();
		
		/// <summary>
		/// Each IncrementRefCount must be matched by exactly one call here. The call that takes the
		/// count to zero disposes the object, and any later use is undefined or throws.
		/// </summary>
		void DecrementRefCount();
		
		int RefCount
		{
			get;
		}
	}
}
