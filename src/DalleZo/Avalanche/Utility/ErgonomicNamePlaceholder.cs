/*
 * Keeps a replaceable ErgonomicName behind a stable object. Names, the snapshot flag, refresh and
 * status all forward to the held inner name, and the placeholder keeps one reference count on it.
 * SetErgonomicName swaps the target and announces the swap, while EventBinder connects the
 * ListensTo handlers so inner events are raised again with the placeholder as sender.
 * Deserialization takes the reference and bindings again, and dispose releases them.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Utility
{
	[Serializable]
	public class ErgonomicNamePlaceholder : RefCountedImpl, ErgonomicName, IDeserializationCallback
	{
		/// <summary>
		/// Starts empty, so the forwarding members need SetErgonomicName before use.
		/// </summary>
		public ErgonomicNamePlaceholder()
		{
		}
			
		protected ErgonomicNamePlaceholder(int forcedRefCount) : base(forcedRefCount)
		{
		}

		/// <summary>
		/// Takes a reference on the given name before binding to its events.
		/// </summary>
		public ErgonomicNamePlaceholder(ErgonomicName ergonomicName)
		{
			Param.NotNull(ergonomicName);

			ergonomicName.IncrementRefCount();
			myInnerObject = ergonomicName;
			EventBinder.Bind(this, typeof(ErgonomicNamePlaceholder));
		}

		protected virtual void SubscribeToEventsOnDeserialization()
		{
			EventBinder.Bind(this, typeof(ErgonomicNamePlaceholder));
		}

		/// <summary>
		/// Event subscribers are not serialized, so the reference and handler bindings are restored
		/// here. Nothing happens without an inner name.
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

		public void SetErgonomicName(ErgonomicName ergonomicName)
		{
			Param.check(!(ergonomicName == null));

			// Passing the same instance returns at once, so no reference is doubled and no event
			// is raised.
			if (myInnerObject == ergonomicName)
			{
				return;
			}

			if (myInnerObject != null)
			{
				EventBinder.Unbind(this, typeof(ErgonomicNamePlaceholder));

				myInnerObject.DecrementRefCount();
				myInnerObject = null;
			}

			if (ergonomicName != null)
			{
				ergonomicName.IncrementRefCount();
				myInnerObject = ergonomicName;
				EventBinder.Bind(this, typeof(ErgonomicNamePlaceholder));
			}
			// Both events fire after every real swap, name change first and status second, with
			// the placeholder as source.
			if (ErgonomicNameChanged != null)
			{
				ErgonomicNameChanged(this);
			}
			
			if (StatusChangedEvent != null)
			{
				StatusChangedEvent(this);
			}
		}


		#region IErgonomicName: Properties

		public string ShortName
		{
			get
			{
				return myInnerObject.ShortName;
			}
		}

		public string LongName
		{
			get
			{
				return myInnerObject.LongName;
			}
		}
        #endregion

		#region IRefresh Members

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


		#endregion

		#region Event source

		[NonSerializedEvent]
		public event ErgonomicNameChanged ErgonomicNameChanged;

		/// <summary>
		/// Raises the inner name's change again, with this placeholder as sender.
		/// </summary>
		[ListensTo("myInnerObject", "ErgonomicNameChanged")]
		public void OnInnerErgonomicNameChanged(ErgonomicName en)
		{
			if (ErgonomicNameChanged != null)
			{
			    ErgonomicNameChanged(this);
			}
		}

		[NonSerializedEvent]
		public event StatusChanged StatusChangedEvent;

		[ListensTo("myInnerObject", "StatusChangedEvent")]
		public void OnInnerStatusChanged(StatusSource s)
		{
			if (StatusChangedEvent != null)
			{
			    StatusChangedEvent(this);
			}
		}


		#endregion

		#region StatusSource Members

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

		#endregion

		/// <summary>
		/// Unbinds before dropping the reference and leaves the placeholder empty.
		/// </summary>
		protected override void dispose()
		{
			if (myInnerObject != null)
			{
				EventBinder.Unbind(this, typeof(ErgonomicNamePlaceholder));
	
				myInnerObject.DecrementRefCount();
				myInnerObject = null;
			}
		}

		private ErgonomicName myInnerObject = null;
	}
}
