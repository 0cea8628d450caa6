using System;
using System.Collections;
using System.Diagnostics;
using DalleZo.Utility;

namespace DalleZo.Utility
{
	/// <summary>
	/// A hashtable that stores keys as a weak reference and thus will allow garbage collection...
	/// </summary>
	public class WeakReferenceHashtable
	{
	    public WeakReferenceHashtable()
		{ }

        /// <summary>
		/// Returns object linked to the key if found, else null if not found...
		/// </summary>
		public object this[object key]
		{
			get	
            {
                Param.NotNull(key);
                // Lookup builds a temporary key; it equals a stored key when both targets are
                // alive and Equal.
                MyKey k = new MyKey(key);
                return myMap[k]; 
            }
			set 
            {
                Param.NotNull(key);
                MyKey k = new MyKey(key);
                myMap[k] = value;
		    }
		}

        /// <summary>
        /// Removes the specified object from the Hashtable, if it exists.
        /// </summary>
        public void Remove(object key)
        {
            if (key == null)
                return;

            myMap.Remove(new MyKey(key));
        }

        /// <summary>
        /// cleans up any references to null objects
        /// </summary>
        public void CleanExpiredReferences()
        {
            ArrayList expired = new ArrayList();
            foreach (MyKey key in myMap.Keys)
            {
                if (key.Ref.Target == null)
                {
                    // don't modify collection while enumerating
                    expired.Add(key); 
                }
            }
            foreach (MyKey key in expired)
            {
                myMap.Remove(key);
            }
        }

        /// <summary>
        /// Helper to return array of value objects...
        /// </summary>
        public ICollection Values
        {
            get { return myMap.Values; }
        }

        /// <summary>
        /// Returns the enumerator with the values as the underlying objects 
        /// being pointed to by the WeakReference objects...
        /// </summary>
        /// <returns></returns>
        public IDictionaryEnumerator GetEnumerator()
        {
            return new MyEnumerator(myMap.GetEnumerator());
        }

        [Conditional("DEBUG")]
        public void Dump()
        {
            IDictionaryEnumerator enm = myMap.GetEnumerator();
            while(enm.MoveNext())
            {
            }
        }

        class MyEnumerator : IDictionaryEnumerator
        {
            public MyEnumerator(IDictionaryEnumerator underlying)
            {
                myUnderlying = underlying;
            }

            public object Current
            {
                get { return Entry; }
            }

            public bool MoveNext()
            {
                return myUnderlying.MoveNext();
            }
            
            public void Reset()
            {
                myUnderlying.Reset();            
            }

            public DictionaryEntry Entry
            {
                get { return new DictionaryEntry(Key, Value); }
            }

            public object Key
            {
                get 
                {
                    MyKey key = (MyKey)myUnderlying.Key;
                    return key.Ref.Target;
                }
            }

            public object Value
            {
                get { return myUnderlying.Value; }
            }
            
            private IDictionaryEnumerator myUnderlying;
        }

        class MyKey
        {
            public readonly int HashCode;
            public readonly WeakReference Ref;
            public MyKey(object o)
            {
                // The hash is captured now so the entry stays in the same bucket after the target
                // is collected.
                HashCode = o.GetHashCode();
                Ref = new WeakReference(o);
            }
            
            // allows us to easily check against a set.
            public override int GetHashCode()
            {
                return HashCode;
            }
            
            // allows us to determine with a target object's host still exists
            public override bool Equals(object other)
            {
                if (other == null)
                    return false;

                if (ReferenceEquals(this, other))
                    return true;

                // when passed to map as key
                var keyOther = other as MyKey;
                if (keyOther == null) 
                    return Ref.Target != null && Ref.Target.Equals(other);

                // another key being compared in map
                return keyOther.Ref.Target != null 
                    && Ref.Target != null 
                    && keyOther.Ref.Target.Equals(Ref.Target);
            }
        }

		// private data
		private Hashtable myMap = new Hashtable();
	}
}
