/*
 * Keeps an ordered list of DataHolder objects, one per topic/item pair added, each built with the
 * owning DDEDataProvider. Lookup is a linear scan that returns the first match's index or -1.
 * Removal and Clear dispose holders before dropping them, and enable/disable notices go to every
 * holder in list order.
 */
using System;
using System.Collections;

using DalleZo.Windows.UsefulFunctions;

namespace DalleZo.Avalanche.DDE
{
	internal class DataList : System.IDisposable, IEnumerable
	{
		/// <summary>
		/// Holds only DataHolder objects, which the casts in Contains, GetItem and the loops rely
		/// on.
		/// </summary>
		private ArrayList myDataHolders;
		private DDEDataProvider myOwner;

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return myDataHolders.GetEnumerator();
		}

		#endregion

		#region Create Destroy

		public DataList( DDEDataProvider Owner )
		{
			myOwner = Owner;

			myDataHolders = new ArrayList();
			
		}

		#endregion

		#region External Handlers

		/// <summary>
		/// Add subscription item.
		/// </summary>
		/// <param name="Topic">Private Topic.</param>
		/// <param name="Item">Item.</param>
		public void AddNewData( String Topic, String Item )
		{
			DataHolder lDataHolder = new DataHolder( myOwner, Topic, Item );

			myDataHolders.Add( lDataHolder );
		}

		/// <summary>
		/// AddNewData allows duplicate pairs, so only the first match is ever found; with three
		/// holders where the second matches, the result is 1.
		/// </summary>
		public int Contains( String Topic, String Item )
		{
			IEnumerator myEnumerator = myDataHolders.GetEnumerator();

			int index		= -1;
			int counter		= 0;
			
			myEnumerator.Reset();
			while ( myEnumerator.MoveNext() )
			{
				DataHolder currentHolder = (DataHolder)myEnumerator.Current;

				if( currentHolder.IsItem( Topic, Item ) )
				{
					index = counter;
					break;
				}
				counter += 1;
			}

			return index;
		}
		
		/// <summary>
		/// There is no bounds check, so an index outside 0..Count-1 makes ArrayList throw.
		/// </summary>
		public DataHolder GetItem( int index )
		{
			return (DataHolder)myDataHolders[ index ];
		}

		public void RemoveItem( String Topic, String Item )
		{
			int index = Contains( Topic, Item );

			if( index >= 0 )
			{
				DataHolder lDataHolder = (DataHolder)myDataHolders[ index ];

				lDataHolder.Dispose();
				myDataHolders.RemoveAt( index );
			}
		}


		
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Clear empties the list, so AddNewData still works on this instance afterwards.
		/// </summary>
		public void Dispose()
		{
			Clear();

			GC.SuppressFinalize( this );
		}
		#endregion

		#region Utils

		/// <summary>
		/// Unsubscribes all data
		/// </summary>
		public void Clear()
		{
			foreach( DataHolder holder in myDataHolders )
			{
				holder.Dispose();
			}
			
			myDataHolders.Clear();
		}

		public void OnDataProviderEnabled()
		{
			foreach( DataHolder holder in myDataHolders )
			{
				holder.OnDataProviderEnabled();
			}
		}

		public void OnDataProviderDisabled()
		{
			foreach( DataHolder holder in myDataHolders )
			{
				holder.OnDataProviderDisabled();
			}
		}
		#endregion
	}
}
