namespace DalleZo.Utility
{
    using DalleZo.Avalanche.KitSupport;
    using DalleZo.Utility.Serialization;
	/// <summary>
	/// This is a delegate for an event fired when a refcounted object is disposed
	/// by DecrementRefCount call.
	/// </summary>
	public delegate void RefCountedDisposed(RefCounted obj);

}
