/*
 * Holds toolbar items in insertion order, typed to IToolbarItem, for adding, lookup and copying
 * out to an array. Every method forwards to the inner List of CollectionBase.
 */
using System;
using System.Collections;

namespace LorleZo {
	internal class ToolbarItemCollection : CollectionBase {
		public void Add( IToolbarItem item ) {
			List.Add( item );
		}

		public void AddRange( IToolbarItem[] items ) {
			foreach ( IToolbarItem item in items ) {
				List.Add( item );
			}
		}

		public void Insert( int index, IToolbarItem item ) {
			List.Insert( index, item );
		}

		public void Remove( IToolbarItem item ) {
			List.Remove( item );
		}

		public void Clear() {
			base.Clear();
		}

		public bool Contains( IToolbarItem item ) {
			return List.Contains( item );
		}

		public int IndexOf( IToolbarItem item ) {
			return List.IndexOf( item );
		}

		/// <summary>
		/// Read-only indexer that casts each stored object back to IToolbarItem.
		/// </summary>
		public IToolbarItem this[ int index ] {
			get { return (IToolbarItem) List[ index ]; }
		}

		public IToolbarItem[] ToArray() {
			// Sized to the current count, so the copy fills the array exactly, in list order.
			IToolbarItem[] arr = new IToolbarItem[ List.Count ];
			List.CopyTo( arr, 0 );
			return arr;
		}
	}
}
