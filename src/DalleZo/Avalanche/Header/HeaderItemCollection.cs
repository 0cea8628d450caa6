/*
 * Typed list of header items that notifies its owner through CollectionChanged after each add,
 * insert, remove, clear or bulk ratio update, unless events are suspended. The owning HeaderItem
 * uses that notification to recompute its cached ratio sum.
 */
using System;
using System.Collections;


namespace DalleZo.Avalanche.Header
{
	public class HeaderItemCollection : CollectionBase
	{
		internal event HeaderItemCollectionChangedType CollectionChanged;
		private bool mySuspendEvents = false;

		/// <summary>
		/// While suspended, changes raise nothing, and ResumeEvents does not raise a catch-up
		/// event.
		/// </summary>
		internal void SuspendEvents()
		{
			mySuspendEvents = true;
		}
		internal void ResumeEvents()
		{
			mySuspendEvents = false;
		}

		/// <summary>
		/// The getter reports 0 for hidden items, since it reads WidthRatio.
		/// </summary>
		internal double[] WidthRatios
		{
			get
			{
				double[] widthRatios = new double[this.Count];
                for (int i = 0; i < Count; i++)
					widthRatios[i] = ((HeaderItem)this.List[i]).WidthRatio;
				return widthRatios;
			}
			set
			{
				// A length mismatch leaves every ratio unchanged and raises no event.
				if (value.Length != Count)
					return;
                for (int i = 0; i < Count; i++)
                    ((HeaderItem)this.List[i]).WidthRatio = value[i];
				OnCollectionChanged();
			}
		}

		public void Add(HeaderItem item)
		{
			this.List.Add(item);
			OnCollectionChanged();
		}

		public void AddRange(HeaderItem[] items)
		{
			foreach (HeaderItem item in items)
				this.List.Add(item);
			// Raises a single event for the whole batch.
			OnCollectionChanged();
		}

		public void AddAt(int index,HeaderItem item)
		{
			this.List.Insert(index,item);
			OnCollectionChanged();
		}

		public void Remove(HeaderItem item)
		{
			this.List.Remove(item);
			OnCollectionChanged();
		}
		
		/// <summary>
		/// Hides CollectionBase.Clear so clearing raises the event; a call through a base-typed
		/// reference skips it.
		/// </summary>
		public new void Clear()
		{
			base.Clear();
			OnCollectionChanged();
		}

		public int IndexOf(HeaderItem item)
		{
			return this.List.IndexOf(item);
		}

		public bool Contains(HeaderItem item)
		{
			return this.List.Contains(item);
		}
	
		public HeaderItem this[int index]
		{
			get {return (HeaderItem)this.List[index];}
		}
	
		private void OnCollectionChanged()
		{
			if(!mySuspendEvents && CollectionChanged != null)
				CollectionChanged();
		}
	}
}
