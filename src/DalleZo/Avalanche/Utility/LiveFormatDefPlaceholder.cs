/*
 * Holds a replaceable LiveFormatDef and forwards the format definition, snapshot flag, refresh and
 * status to it, keeping one reference count on the held object. SetLiveFormatDef releases the old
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
	public class LiveFormatDefPlaceholder : RefCountedImpl, LiveFormatDef, StatusSource, IDeserializationCallback
	{
		/// <summary>
		/// Starts without a target, so the forwarding members need SetLiveFormatDef first.
		/// </summary>
		public LiveFormatDefPlaceholder()
		{
		}
			
		protected LiveFormatDefPlaceholder(int forcedRefCount) : base(forcedRefCount)
		{
		}

		public LiveFormatDefPlaceholder(LiveFormatDef formatDef)
		{
			Param.check(!(formatDef == null));

			formatDef.IncrementRefCount();
			myInnerObject = formatDef;
			EventBinder.Bind(this, typeof(LiveFormatDefPlaceholder));
		}

		protected virtual void SubscribeToEventsOnDeserialization()
		{
			EventBinder.Bind(this, typeof(LiveFormatDefPlaceholder));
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

		public void SetLiveFormatDef(LiveFormatDef formatDef)
		{
			Param.check(!(formatDef == null));

			// Setting the same object again returns at once: no reference is doubled and no events
			// are raised.
			if (formatDef == myInnerObject)
			{
				return;
			}

			if (myInnerObject != null)
			{
				EventBinder.Unbind(this, typeof(LiveFormatDefPlaceholder));

				myInnerObject.DecrementRefCount();
				myInnerObject = null;
			}

			if (formatDef != null)
			{
				formatDef.IncrementRefCount();
				myInnerObject = formatDef;
				EventBinder.Bind(this, typeof(LiveFormatDefPlaceholder));

				// Raised only once the new definition is in place, format change first and status
				// second.
				if (FormatDefChanged != null)
				{
					FormatDefChanged(this);
				}
				
				if (StatusChangedEvent != null)
				{
					StatusChangedEvent(this);
				}
			}
		}

		#region LiveFormatDef Members

		public FormatDefinition FormatDef
		{
			get
			{
				return myInnerObject.FormatDef;
			}
		}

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
		public event FormatDefChanged FormatDefChanged;

		[ListensTo("myInnerObject", "FormatDefChanged")]
		public void OnInnerFormatDefChanged(LiveFormatDef d)
		{
			if (FormatDefChanged != null)
			{
			    FormatDefChanged(this);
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
				EventBinder.Unbind(this, typeof(LiveFormatDefPlaceholder));
	
				myInnerObject.DecrementRefCount();
				myInnerObject = null;
			}
		}

		private LiveFormatDef myInnerObject = null;
	}
}
