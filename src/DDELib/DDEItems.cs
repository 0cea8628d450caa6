/*
 * Keeps an ordered collection of DDEItem objects together with a parallel list of their names, so
 * an index in one list matches the same index in the other. Items are created from a name,
 * attached from a native pointer, or added as existing objects, and each path appends to both
 * lists. Removal and Clear dispose the affected items before dropping them from both lists.
 * Changing the handle passes the new value to every item already held, and items created later by
 * name receive it at construction.
 */
using System;
using System.Collections;

namespace DDELib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DDEItems : System.IDisposable
	{
		private DDEItem myDDEItem;
		/// <summary>
		/// Zero means no handle is set yet, so AddItem(string) builds items with the name-only
		/// constructor.
		/// </summary>
		private int myDDEHandle;
		private ArrayList myDDEItems;
		private ArrayList myDDEItemNames;
		private string myDDEName;

		// Build the class
		public DDEItems()
		{
			myDDEHandle = 0;
			myDDEItems = new ArrayList();
			myDDEItemNames = new ArrayList();
		}

		public DDEItems(int newDDEhandle)
		{
			myDDEHandle = newDDEhandle;
			myDDEItems = new ArrayList();
			myDDEItemNames = new ArrayList();
		}

		public void AddItem(string ItemName)
		{
			myDDEName = ItemName;
			if(myDDEHandle != 0)
			{
				myDDEItem = new DDEItem(ItemName,myDDEHandle);
			}
			else
			{
				myDDEItem = new DDEItem(ItemName);
			}
			myDDEItems.Add(myDDEItem);
			myDDEItemNames.Add(myDDEName);
		}

		/// <summary>
		/// The name stored in the names list is read back from the item after Attach, not taken
		/// from a caller argument.
		/// </summary>
		public void AddItem (IntPtr ItemPtr)
		{
			myDDEItem = new DDEItem();
			myDDEItem.Attach(ItemPtr,myDDEHandle);
			myDDEItems.Add(myDDEItem);
			myDDEItemNames.Add(myDDEItem.ItemName);
		}
		public void AddItem(DDEItem ItemDDE)
		{
			myDDEItems.Add(ItemDDE);
			myDDEItemNames.Add(ItemDDE.ItemName);
		}

		/// <summary>
		/// Disposes the item at the index, then removes it from both lists; an index outside the
		/// list skips the dispose, and RemoveAt throws ArgumentOutOfRangeException.
		/// </summary>
		public void RemoveItem(int index)
		{
			IEnumerator myItemsEnum = myDDEItems.GetEnumerator();
			
			int i = 0;
			myItemsEnum.Reset();
			while(myItemsEnum.MoveNext())
			{
				if(i == index)
				{
					DDEItem myddeitem = (DDEItem) myItemsEnum.Current;
					myddeitem.Dispose();
					break;
				}
				i++;
			}
			myDDEItems.RemoveAt(index);
			myDDEItemNames.RemoveAt(index);
		}

		/// <summary>
		/// Only the first item with a matching name is disposed and removed; an unknown name leaves
		/// both lists untouched.
		/// </summary>
		public void RemoveItem(string Itemname)
		{
			IEnumerator myDDEItemsEnum  = myDDEItems.GetEnumerator();
			int i = -1;
			int index = -1;
			myDDEItemsEnum.Reset();
			while(myDDEItemsEnum.MoveNext())
			{
				i++;
				DDEItem locDDEItem = (DDEItem) myDDEItemsEnum.Current;
				if(locDDEItem.ItemName == Itemname)
				{
					locDDEItem.Dispose();
					index = i;
					break;
				}
			}
			if(index >= 0)
			{
				myDDEItems.RemoveAt(index);
				myDDEItemNames.RemoveAt(index);
			}
		}

		public void Clear()
		{
			IEnumerator myItemsEnum = myDDEItems.GetEnumerator();

			myItemsEnum.Reset();
			while(myItemsEnum.MoveNext())
			{
				DDEItem myDDEItem1 = (DDEItem) myItemsEnum.Current;
				myDDEItem1.Dispose();
			}
			myDDEItems.Clear();
			myDDEItemNames.Clear();
		}

		/// <summary>
		/// An unknown name leaves index at -1, which Item(int) turns into a null return.
		/// </summary>
		public DDEItem Item(string ItemName)
		{
			IEnumerator myItemsEnum = myDDEItems.GetEnumerator();
			int i = -1;
			int index = -1;
			myItemsEnum.Reset();
			while(myItemsEnum.MoveNext())
			{
				i++;
				DDEItem locDDEItem = (DDEItem) myItemsEnum.Current;
				if(locDDEItem.ItemName == ItemName)
				{
					index = i;
					break;
				}
			}
			return this.Item(index);
		}
		public DDEItem Item(int ItemIndex)
		{
			if(ItemIndex >= 0 && ItemIndex < myDDEItems.Count)
			{
				return (DDEItem) myDDEItems[ItemIndex];
			}
			else
			{
				return null;
			}
		}

		public int ItemCount
		{
			get
			{
				return myDDEItems.Count;
			}
		}

		public int DDEHAndle
		{
			get
			{
				return myDDEHandle;
			}
			// Items are re-attached only when the value actually changes, so assigning the same
			// handle does nothing.
			set
			{
				if(value != myDDEHandle)
				{
					myDDEHandle = value;
					IEnumerator myItemsEnum = myDDEItems.GetEnumerator();
					myItemsEnum.Reset();
					while(myItemsEnum.MoveNext())
					{
						DDEItem locDDEItem = (DDEItem) myItemsEnum.Current;
						locDDEItem.AttachToHandle(myDDEHandle);
					}
				}
			}
		}
		/// <summary>
		/// Clear disposes every held item before this object is marked as needing no finalization.
		/// </summary>
		public void Dispose()
		{
			//clean up do not let objects hang around
			Clear();
			System.GC.SuppressFinalize(this);
		}
	}
}
