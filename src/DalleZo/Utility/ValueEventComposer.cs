/*
 * Combines several IValueWithEvent values into one: each added value's ValueChangedEvent is routed
 * to OnValueChangedEvent, which sets this composer's changed flag and re-raises the event to its
 * own subscribers. BlockEvent and UnblockEvent nest by count; changes made while blocked are only
 * recorded, and the last UnblockEvent raises a single event with the composer itself as source.
 * Dispose unsubscribes from all values.
 */
using System;
using System.Collections;
using DalleZo.Utility.Undo;

namespace DalleZo.Utility
{
	public class ValueEventComposer : IValueWithEvent, IDisposable
	{
		private ValueChangedEventHandler myValueChangedEvent;
        private bool myChangedFlag;
		private int myBlockEventCount;
		private bool myBlockChangedFlag;
		/// <summary>
		/// Untyped list holding only IValueWithEvent entries, each subscribed exactly once by this
		/// composer.
		/// </summary>
		private ArrayList myList = new ArrayList();

		public ValueEventComposer()
		{
		}

		protected ValueEventComposer(ValueEventComposer other)
		{
			// Subscribes to the same value objects as other rather than to copies, so both
			// composers see the same changes; handlers, flags and block count are not copied.
			foreach (Object o in other.myList)
			{
				IValueWithEvent val = o as IValueWithEvent;
				AddValue(val);
			}
		}

		public virtual IValueWithEvent Clone()
		{
			// Subclasses that don't override this get a plain ValueEventComposer back.
			return new ValueEventComposer(this);
		}

		protected void AddValue(IValueWithEvent val)
		{
            // Contains guards against adding a value twice, which would subscribe twice and raise
            // each change twice.
            bool containsIt = myList.Contains(val);
            if (!containsIt)
            {
                myList.Add(val);
                val.ValueChangedEvent += OnValueChangedEvent;
            }
		}

		protected void AddValues(params IValueWithEvent[] values)
		{
			foreach (IValueWithEvent val in values)
			{
				AddValue(val);
			}
		}

		protected void RemoveValues(params IValueWithEvent[] values)
		{
            bool containsIt;
			foreach (IValueWithEvent val in values)
			{
                containsIt = myList.Contains(val);
                if (containsIt)
                {
                    myList.Remove(val);
				    val.ValueChangedEvent -= OnValueChangedEvent;
                }
			}
		}

		protected void RemoveAllValues()
		{
			foreach (Object o in myList)
			{
				IValueWithEvent val = o as IValueWithEvent;
				val.ValueChangedEvent -= OnValueChangedEvent;
			}
            // Clearing after the loop keeps the list unchanged while it is being iterated.
            myList.Clear();
		}

        /// <summary>
        /// We need to unsubscribe all values be
        /// disposing them. Otherwise this will hang
        /// until the finalizer force them to be disposed.
        /// </summary>
        public void Dispose()
        {
            RemoveAllValues();
        }

		public event ValueChangedEventHandler ValueChangedEvent
		{
			add { myValueChangedEvent = (ValueChangedEventHandler) Delegate.Combine(myValueChangedEvent, value); }
			remove { myValueChangedEvent = (ValueChangedEventHandler) Delegate.Remove(myValueChangedEvent, value); }
		}

        public bool IsValueChanged
        {
            get { return myChangedFlag; }
        }

        public void ClearValueChangedFlag()
        {
            myChangedFlag = false;

            // Each child's own changed flag is reset as well.
            foreach (Object o in myList)
			{
				IValueWithEvent val = o as IValueWithEvent;
				val.ClearValueChangedFlag();
			}
        }

		protected void OnValueChangedEvent(IValueWithEvent source)
		{
			if (IsEventBlocked)
			{
				// While blocked, the change is only recorded: the composer's changed flag stays
				// unset and no event goes out until UnblockEvent.
				myBlockChangedFlag = true;
				return;
			}

			myChangedFlag = true;
			if (myValueChangedEvent != null)
			{
				myValueChangedEvent(source);
			}
		}

        public void BlockEvent()
        {
            // Only the outermost BlockEvent resets the pending flag, so changes made inside nested
            // blocks are kept.
            if (!IsEventBlocked)
            {
                myBlockChangedFlag = false;
            }
            ++myBlockEventCount;
        }

        public void UnblockEvent()
        {
            --myBlockEventCount;
            // Example: Block, Block, a child changes, the first Unblock leaves count 1 and does
            // nothing, the second reaches 0 and raises one event whose source is this composer,
            // not the child.
            if (!IsEventBlocked && myBlockChangedFlag)
            {
                OnValueChangedEvent(this);
            }
        }

        public bool IsEventBlocked
        {
            get { return myBlockEventCount > 0; }
        }
	}
}
