/*
 * Holds a replaceable TimeZoneOffset and forwards offset lookups, the snapshot flag, refresh and
 * status to it, keeping one reference count on the held object. SetTimeZoneOffset releases the old
 * target, takes the new one, rebinds the ListensTo handlers through EventBinder and announces the
 * change. Inner events are raised again with the placeholder as sender. Deserialization restores
 * the reference and bindings, and dispose releases them.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Utility
{
	[Serializable]
	public class TimeZoneOffsetPlaceholder : RefCountedImpl, TimeZoneOffset, IDeserializationCallback
	{
		/// <summary>
		/// Starts without a target, so the forwarding members need SetTimeZoneOffset first.
		/// </summary>
		public TimeZoneOffsetPlaceholder()
		{
		}
			
		protected TimeZoneOffsetPlaceholder(int forcedRefCount) : base(forcedRefCount)
		{
		}

		public TimeZoneOffsetPlaceholder(TimeZoneOffset tzOffset)
		{
			Param.check(!(tzOffset == null));

			tzOffset.IncrementRefCount();
			myInnerObject = tzOffset;
			EventBinder.Bind(this, typeof(TimeZoneOffsetPlaceholder));
		}

		protected virtual void SubscribeToEventsOnDeserialization()
		{
			EventBinder.Bind(this, typeof(TimeZoneOffsetPlaceholder));
		}

		/// <summary>
		/// Event subscribers are not serialized, so the reference and handler bindings are taken
		/// again here. This is skipped when no target is held.
		/// </summary>
		protected virtual void OnDeserialization()
		{
			if (myInnerObject != null)
			{
				myInnerObject.IncrementRefCount();
				SubscribeToEventsOnDeserialization();
			}
		}
		
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			OnDeserialization();
		}

		public void SetTimeZoneOffset(TimeZoneOffset tzOffset)
		{
			Param.check(!(tzOffset == null));

			// Setting the same object again returns at once: no reference is doubled and no events
			// are raised.
			if (tzOffset == myInnerObject)
			{
				return;
			}

			if (myInnerObject != null)
			{
				EventBinder.Unbind(this, typeof(TimeZoneOffsetPlaceholder));

				myInnerObject.DecrementRefCount();
				myInnerObject = null;
			}

			if (tzOffset != null)
			{
				tzOffset.IncrementRefCount();
				myInnerObject = tzOffset;
				EventBinder.Bind(this, typeof(TimeZoneOffsetPlaceholder));

				// Raised only once the new offset is in place, offset change first and status
				// second.
				if (TimeZoneOffsetChanged != null)
				{
					TimeZoneOffsetChanged(this);
				}
				
				if (StatusChangedEvent != null)
				{
					StatusChangedEvent(this);
				}
			}
		}

		#region TimeZoneOffset Members

		/// <summary>
		/// Delegates per instant, so each DateTime is answered by whichever target is current at
		/// the time of the call.
		/// </summary>
		public TimeSpan GetOffsetFromUTC(DateTime t)
		{
			return myInnerObject.GetOffsetFromUTC(t);
		}

		#endregion

		#region Refresh and change event Members

		public bool IsSnapshot
		{
			get
			{
				return myInnerObject.IsSnapshot;
			}
			set
			{
				myInnerObject.IsSnapshot = value;
			}
		}

		public void Refresh()
		{
			myInnerObject.Refresh();
		}

		[NonSerializedEvent]
		public event TimeZoneOffsetChanged TimeZoneOffsetChanged;

		[ListensTo("myInnerObject", "TimeZoneOffsetChanged")]
		public void OnInnerTimeZoneOffsetChanged(TimeZoneOffset timeZoneOffset)
		{
			if (TimeZoneOffsetChanged != null)
			{
			    TimeZoneOffsetChanged(this);
			}
		}

		#endregion

		#region DalleZo.Utility.StatusSource Members

		public StatusCode StatusCode
		{
			get
			{
				return myInnerObject.StatusCode;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				return myInnerObject.StatusDescription;
			}
		}

		[NonSerializedEvent]
		public event StatusChanged StatusChangedEvent;

		/// <summary>
		/// Passes inner status changes on, with the placeholder substituted as source.
		/// </summary>
		[ListensTo("myInnerObject", "StatusChangedEvent")]
		public void OnInnerStatusChanged(StatusSource s)
		{
			if (StatusChangedEvent != null)
			{
			    StatusChangedEvent(this);
			}
		}

		#endregion



		/// <summary>
		/// Unbinds before dropping the reference and leaves the placeholder empty.
		/// </summary>
		protected override void dispose()
		{
			if (myInnerObject != null)
			{
				EventBinder.Unbind(this, typeof(TimeZoneOffsetPlaceholder));
	
				myInnerObject.DecrementRefCount();
				myInnerObject = null;
			}
		}

		private TimeZoneOffset myInnerObject = null;
	}
}
