/*
 * Base for reference-counted objects. The count starts at 1, or at a forced value. When
 * DecrementRefCount brings it to zero, the subclass's dispose runs and then Disposed fires. The
 * count is not serialized, so a deserialized instance holds 0.
 */
using System;
using DalleZo.Utility.Serialization;

namespace DalleZo.Utility
{
	[Serializable]
	public abstract class RefCountedImpl
        :
            MarshalByRefObject,
            RefCounted
	{
		[NonSerialized]
		private int myRefCount;
		protected abstract void dispose();

		public virtual void IncrementRefCount()
		{
			++myRefCount;
		}

		public virtual void DecrementRefCount()
		{
			--myRefCount;
			// Only the exact step to zero disposes; further decrements make the count negative
			// without disposing again.
			if (myRefCount == 0)
			{
				dispose();
                if (Disposed != null)
                    Disposed(this);
			}
		}

        public int RefCount
        {
            get
            {
                return GetRefCount();
            }
        }    
        
        public int GetRefCount()
        {
            return myRefCount;
        }

        [NonSerializedEvent]
        public event RefCountedDisposed Disposed;

		protected RefCountedImpl()
		{
			myRefCount = 1;
		}

        protected RefCountedImpl(int forcedRefCount)
        {
            myRefCount = forcedRefCount;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
	}
}
