/*
 * Name-to-DomObject collection backed by a ListDictionary, which enumerates in insertion order,
 * throws from Add on a duplicate name, and returns null from the indexer for an unknown name.
 */
using System.Collections;
using System.Collections.Specialized;

namespace DalleZo.Utility.Undo
{
	public class SimpleDomObjectCollection : DomObjectCollection
	{
		IDictionary myPairs = new ListDictionary();

		public void Add( string name, DomObject obj )
		{
			myPairs.Add( name, obj );
		}

		public DomObject this[string key]
		{
			get { return (DomObject)myPairs[key]; }
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return myPairs.GetEnumerator();
		}

		public ICollection SubObjects
		{
			get
			{
				return myPairs.Values;
			}
		}
	}
}
