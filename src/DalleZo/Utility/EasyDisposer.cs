using System;
using System.Collections;

namespace DalleZo.Utility
{
	/// <summary>
	/// Typed wrapper over CollectionBase that accepts only IDisposable items.
	/// </summary>
	class DisposableCollection : CollectionBase
	{
		internal void Add(IDisposable item)
		{
			this.List.Add(item);
		}

		internal void Remove(IDisposable item)
		{
			this.List.Remove(item);
		}

		internal bool Contains(IDisposable item)
		{
			return this.List.Contains(item);
		}
		
		internal IDisposable this[int index]
		{
			get{ return (IDisposable) this.List[index]; }
		}
	}
}

/*
	DIspose() pattern based on reference counting
*/

namespace DalleZo.Utility
{
	/// <summary>
	/// Maps each resource to its reference count. An entry exists only while the count is non-zero.
	/// </summary>
	class DisposableRefCount : DictionaryBase
	{
		internal void CreateEntry(IDisposable obj)
		{
			object oneObj = 1; 
			// Throws if the resource already has an entry, so callers must check first or use
			// CreateOrIncRefCount.
			this.Dictionary.Add(obj, oneObj);
		}

		internal int GetRefCount(IDisposable obj)
		{
			if (!this.Dictionary.Contains(obj))
				return 0;
			else{
				object count = Dictionary[obj];
				return (int) count;
			}
		}

		/// <summary>
		/// Returns -1 for an unknown resource. A count reaching 0 removes the entry; for example,
		/// an entry at 1 plus -1 is removed and 0 is returned.
		/// </summary>
		internal int AddToRefCount(IDisposable obj, int toAdd)
		{
			if (!this.Dictionary.Contains(obj))
				return -1;
			else{
				int count = (int) Dictionary[obj] + toAdd;
				if (count == 0)
					Dictionary.Remove(obj);
				else{
					Dictionary[obj] = count;
				}
				return count;
			}
		}

		internal int IncRefCount(IDisposable obj)
		{
			return AddToRefCount(obj, +1);
		}

		internal int DecRefCount(IDisposable obj)
		{
			return AddToRefCount(obj, -1);
		}

		internal int CreateOrIncRefCount(IDisposable obj)
		{
			int refCount = IncRefCount(obj);
			if (refCount == -1)
			{
			    CreateEntry(obj);
	            refCount = 1;
			}
			return refCount;
		}

		internal IDisposable[] GetAll()
		{
			IDisposable[] all = new IDisposable[this.Dictionary.Keys.Count]; 
			this.Dictionary.Keys.CopyTo(all, 0);
			return all;
		}
	}
}

namespace DalleZo.Utility
{
	/// <summary>
	/// Tracks resources for one owner against a shared static central disposer. The last live
	/// EasyDisposer disposes that central disposer and clears it.
	/// </summary>
	public class EasyDisposer : IDisposable
	{
		static CentralEasyDisposer ourCentralDisposer = null;
		static int ourCentralDisposerUseCnt = 0;
		static readonly object ourCentralDisposerLock = new object();
		bool myIsReleased = false;
		DisposableRefCount myRefCounter = new DisposableRefCount();

		~EasyDisposer()
		{
			// The finalizer runs on the finalizer thread and touches the shared statics under
			// ourCentralDisposerLock.
			ReleaseAll();
		}

		public EasyDisposer()
		{
			lock (ourCentralDisposerLock)
			{
				if ( ourCentralDisposer == null ){ 
					ourCentralDisposer = new CentralEasyDisposer(); // turn it on.
				}
				// Each instance adds one use of the central disposer, and ReleaseAll takes exactly one
				// away. The myIsReleased flag stops a second Dispose from doing it again.
				ourCentralDisposerUseCnt ++;
			}
		}

		public void Dispose()
		{
			ReleaseAll();
		}

		public void Register(IDisposable resource)
		{
			Param.NotNull(resource);
			ourCentralDisposer.Register(resource);
			// Throws if this disposer already holds the resource. RegisterOrReuse avoids that by
			// checking the central disposer first.
			myRefCounter.CreateEntry(resource);			
		}

		public bool Reuse(IDisposable resource)
		{
			if (resource == null)
				return false;
			else if (myRefCounter.GetRefCount(resource) > 0)
			{	// It is already registered with this disposer, incr the ref count so that
				// it is not released twice.
				myRefCounter.IncRefCount(resource);
				return true;
			}
			// Not registered with this disposer, check whether it is registered with other ones.
			else if (ourCentralDisposer.Reuse(resource))
			{	// OK, it is existent in the central and we have registered it with this one, create the entry in ref counter.
				myRefCounter.CreateEntry(resource);
				return true;
			}
			else // no such object
				return false;
		}

		public void RegisterOrReuse(IDisposable resource)
		{
			Param.NotNull(resource);
			// A resource held elsewhere is shared by reference count rather than registered a
			// second time.
			if (ourCentralDisposer.IsRegistered(resource))
				Reuse(resource);
			else
				Register(resource);
		}

		public bool Release(IDisposable resource)
		{
			if (resource == null)
				return false;
			else
			{
				// in any case lower ref counter.
				int refCount = myRefCounter.DecRefCount(resource); // 0 - registered once and removed, -1 - not in ref count at all
				// release only if just removed from this disposer.
				if (refCount == 0)
					ourCentralDisposer.Release(resource);
				return refCount >= 0;
			}
		}

		public IDisposable Replace(IDisposable oldResource, IDisposable newResource)
		{
			// The new resource is registered before the old one is released, so replacing a
			// resource with itself never drops it to zero.
			if (newResource != null)
				RegisterOrReuse(newResource);
			if (oldResource != null)
				Release(oldResource);
			return newResource;
		}

		public void ReleaseAll()
		{
			if (myIsReleased)
				return; // already released
			else{

				IDisposable[] resources = myRefCounter.GetAll();
				// Each held resource is released from the central disposer once, whatever its
				// local count.
				for (int i = 0; i < resources.Length; i++)
					ourCentralDisposer.Release(resources[i]);

				myRefCounter.Clear();
				lock (ourCentralDisposerLock)
				{
					if ((--ourCentralDisposerUseCnt) == 0){
						ourCentralDisposer.Dispose(); 
						ourCentralDisposer = null; 
					}
				}

				myIsReleased = true;
			}
		}

		// Static helper for freeing easy disposers.
		public static void DoDispose(ref EasyDisposer disposer)
		{
			if (disposer != null)
			{
				disposer.Dispose();
				disposer = null;
			}
		}

	}
}
