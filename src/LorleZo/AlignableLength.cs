/*
 * Two non-generic wrappers give typed access to IAlignableLength objects: an ordered list built on
 * CollectionBase and a map from each item to an int built on DictionaryBase. Items are stored as
 * object and cast back to IAlignableLength or int on read.
 */
using System;
using System.Collections;

namespace LorleZo
{
	/// <summary>
	/// Strongly-typed collection of IAlignableLength
	/// </summary>
	internal class AlignableLengthCollection : System.Collections.CollectionBase
	{
		public void Add( IAlignableLength item )
		{
			int i = List.Add( item );
		}

		public void Insert( int index , IAlignableLength item )
		{
			List.Insert( index , item );
		}

		public void AddRange( IAlignableLength[] items )
		{
			foreach ( IAlignableLength item in items )
			{
				int i = List.Add( item );
			}
		}

		public void Remove( IAlignableLength item )
		{
			List.Remove( item );
		}

		public bool Contains( IAlignableLength item )
		{
			return List.Contains( item );
		}

		public int IndexOf( IAlignableLength item )
		{
			return List.IndexOf( item );
		}

		public IAlignableLength this[ int index ]
		{
			get
			{
				return ( IAlignableLength ) List[ index ];
			}
		}

		/// <summary>
		/// Copies in list order into a new array sized to Count, so an empty collection yields a
		/// zero-length array rather than null.
		/// </summary>
		public IAlignableLength[] ToArray()
		{
			var ar = new IAlignableLength[List.Count];
			List.CopyTo( ar , 0 );
			return ar;
		}

		public IAlignableLength First
		{
			get
			{
				// Returns null on an empty collection instead of letting the indexer throw.
				return Count == 0 ? null : this[0];
			}
		}

		public IAlignableLength Last
		{
			get
			{
				int count = Count;
				// Count is read once; with three items this returns this[2].
				return count == 0 ? null : this[count - 1];
			}
		}
	}

	/// <summary>
	/// Strongly-typed dictionary mapping AlignableLength to a
	/// computed min/max length
	/// </summary>
	internal class AlignableLengthToIntMap : DictionaryBase
	{
		public void Add( IAlignableLength key , int val )
		{
			// Uses indexer assignment rather than IDictionary.Add, so adding a key that is already
			// present overwrites its value instead of throwing.
			Dictionary[ key ] = val;
		}

		public void Remove( IAlignableLength key )
		{
			Dictionary.Remove( key );
		}

		public bool Contains( IAlignableLength key )
		{
			return Dictionary.Contains( key );
		}

		public IAlignableLength[] Keys
		{
			get
			{
				// Snapshot of the keys; the order follows the underlying hashtable's enumeration
				// and is not insertion order.
				var keys = new ArrayList( Dictionary.Keys );
				return ( IAlignableLength[] ) keys.ToArray( typeof (IAlignableLength) );
			}
		}

		public int[] Values
		{
			get
			{
				// Each value is looked up from this getter's own key snapshot, so values[i]
				// belongs to keys[i] of that snapshot.
				IAlignableLength[] keys = Keys;
				var values = new int[keys.Length];
				for ( int i = 0; i < keys.Length; i++ )
				{
					values[ i ] = this[ keys[ i ] ];
				}
				return values;
			}
		}

		public int this[ IAlignableLength key ]
		{
			get
			{
				// A missing key comes back as null and is reported as 0, so an absent key and a
				// stored zero look the same to callers.
				var n = ( int? ) Dictionary[ key ];
				return n == null ? 0 : ( int ) n;
			}
			set
			{
				Dictionary[ key ] = value;
			}
		}

		private int SumValues()
		{
			// Adds every stored value, e.g. values 2 and 5 give 7.
			int sum = 0;
			int n;
			foreach ( object o in Dictionary.Values )
			{
				n = ( int ) o;
				sum += n;
			}
			return sum;
		}

	}
}
