/*
 * Shows a drop-down list of items inside a PopupWindow and filters it by a typed prefix. The
 * LookupListControl's list box displays the rows, and myFilteredItems holds the same rows in the
 * same order. Setting Items or Filter calls FilterData, which rebuilds both lists together, so an
 * index read from SelectedIndex can be used on FilteredItems. A selection change in the list box
 * is passed on through the SelectedIndexChanged delegate, and the owner controls showing, hiding,
 * sizing and tab stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DalleZo.Utility;

namespace UtilityLibrary.WinControls
{
	public class ACPopup : IDisposable
	{
		/// <summary>
		/// Full item list as the caller supplied it; FilterData never changes it, it only chooses
		/// which entries get copied into the list box.
		/// </summary>
		private Object[] myItems;
		/// <summary>
		/// Same entries as the list box rows, in the same order, so list box indexes can be used on
		/// FilteredItems.
		/// </summary>
		private ArrayList myFilteredItems = new ArrayList();
		private LookupListControl myLookupList;
		private PopupWindow myPopup;
		private string myFilter = "";

		public ACPopup( Font font )
		{
			myLookupList = new LookupListControl( font );

			myPopup = new PopupWindow( myLookupList );

			myLookupList.ListBox.SelectedIndexChanged += new EventHandler( OnListBoxSelectedIndexChanged );
		}

		public void SetFont( Font font )
		{
			myLookupList.SetFont( font );
		}

		private void OnListBoxSelectedIndexChanged( object sender, EventArgs e )
		{
			if ( SelectedIndexChanged != null ) SelectedIndexChanged();
		}

		public bool Visible
		{
			get
			{
				return ( HandleCreated && myPopup.Visible );
			}
		}

		public bool HandleCreated
		{
			get
			{
				return ( myPopup.Handle != IntPtr.Zero );
			}
		}


		public int LookupMode
		{
			set
			{
				myLookupList.LookupMode = value;
			}
		}

		public string Filter
		{
			get
			{
				return myFilter;
			}
			set
			{
				// The value is upper-cased before comparing, so going from "ab" to "AB" does not
				// filter again; a null value throws on ToUpperInvariant.
				if ( myFilter != value.ToUpperInvariant() )
				{
					myFilter = value.ToUpperInvariant();
					FilterData();
				}
			}
		}

		public void SetTabOffsets( int[] offsets )
		{
			myLookupList.ListBox.CustomTabOffsets.Clear();
			myLookupList.ListBox.CustomTabOffsets.AddRange( offsets );
		}

		private void FilterData()
		{
			myLookupList.ListBox.Items.Clear();
			myFilteredItems.Clear();
			if ( ( myItems == null ) || ( myItems.Length == 0 ) ) 
				return;

			// Filtering only happens when the first item is a string and the filter is not empty;
			// otherwise every item is shown. With filter "MS", the items "msft", "Apple" and "MSx"
			// leave "msft" and "MSx".
			if ( ( myItems[0].GetType() != typeof( string ) ) || ( myFilter == null ) || ( myFilter.Length == 0 ) )
			{
				myLookupList.ListBox.Items.AddRange( myItems );
				myFilteredItems.AddRange( myItems );
				return;
			}

			List<string> filteredItems = new List<string>();
			
			// The foreach casts every item to string, so in an array whose first item is a string,
			// a later non-string item throws InvalidCastException.
			foreach (string s in myItems)
			{
				if (s.ToUpperInvariant().StartsWith(myFilter))
				{
					filteredItems.Add(s);
				}
			}

			myLookupList.ListBox.Items.AddRange( filteredItems.ToArray() );
			myFilteredItems.AddRange( filteredItems.ToArray() );
		}

		public void Show( Control parent, int x, int y )
		{
			// AutoClose is off while the popup is shown and back on in Hide, so closing is left to
			// the owner, which calls Hide.
			myPopup.AutoClose = false;
			myPopup.Show( parent, x, y);
		}

		public bool Contains( Control c )
		{
			// True for the popup itself or any control nested in it; false once Dispose has set
			// myPopup to null.
			return ( myPopup != null ) && ( c == myPopup || myPopup.Contains( c ) );
		}

		public void Hide()
		{
			myPopup.AutoClose = true;
			myPopup.Hide();
		}

		public void Dispose()
		{
			if (myPopup != null)
			{
				myPopup.Dispose();
				myPopup = null;
			}
		}

		public object[] Items
		{
			get
			{
				return myItems;
			}
			set
			{
				myItems = value;
				FilterData();
			}
		}

		public object[] FilteredItems
		{
			get
			{
				// Returns a new array on each call, so callers that loop over FilteredItems
				// rebuild it on every access.
				return myFilteredItems.ToArray();
			}
		}

		public VoidFunction SelectedIndexChanged;

		public int SelectedIndex
		{
			get
			{
				return myLookupList.ListBox.SelectedIndex;
			}
			set
			{
				myLookupList.ListBox.SelectedIndex = value;
			}
		}
		public int ListRowHeight
		{
			get
			{
				return myLookupList.ListBox.ItemHeight;
			}
		}
		public int LabelHeight
		{
			get
			{
				return myLookupList.LabelHeight;
			}
		}

		public Rectangle Bounds
		{
			set
			{
				myPopup.Bounds = value;
			}
		}
	}
}
