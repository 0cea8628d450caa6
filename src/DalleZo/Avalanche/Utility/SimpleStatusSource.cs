/*
 * Holds a status code and description that observers follow through StatusChangedEvent. SetStatus
 * validates, stores and notifies, and SetStatusAsync sends that same call onto the
 * MessageQueuePoster thread when invoked elsewhere. RefCountedStatusSource adds a reference count
 * that calls the subclass's dispose and raises Disposed when the count reaches zero.
 */
namespace DalleZo.Avalanche.Utility {
	using System;
	using DalleZo.Avalanche;
	using DalleZo.Utility;
	using DalleZo.Utility.Serialization;

	[Serializable]
	public class SimpleStatusSource : StatusSource {
		private StatusCode myStatus;
		private StatusDescription myDescription;

		/// <summary>
		/// Subscribers are excluded from serialization, so a serialized copy carries no listeners.
		/// </summary>
		[NonSerializedEvent]
		public event StatusChanged StatusChangedEvent;
		private delegate void SetStatusAsyncDelegate(StatusCode newStatus, StatusDescription statusDescription);

		public SimpleStatusSource(StatusCode status, StatusDescription statusDescription) {
			// Only Ok, Error and Downloading are accepted, both here and in SetStatus.
			Param.check(status == StatusCode.Ok || status == StatusCode.Error || status == StatusCode.Downloading);
			Param.check(statusDescription != null);
			myStatus = status;
			myDescription = statusDescription;
		}

		public void SetStatus(StatusCode newStatus, StatusDescription statusDescription) {
			Param.check(newStatus == StatusCode.Ok || newStatus == StatusCode.Error || newStatus == StatusCode.Downloading);
			Param.check(statusDescription != null);
			// Both fields are set before the event fires, so handlers reading the properties see
			// the new state.
			myDescription = statusDescription;
			myStatus = newStatus;
			if (StatusChangedEvent != null) {
				StatusChangedEvent(this);
			}
		}

		/// <summary>
		/// On the posting thread the change happens at once. From any other thread it is queued, so
		/// the handlers run later and StatusCode may still hold the old value when this returns.
		/// </summary>
		public void SetStatusAsync(StatusCode newStatus, StatusDescription statusDescription) {
			if (MessageQueuePoster.IsPostingThread) {
				SetStatus(newStatus, statusDescription);
			} else {
				MessageQueuePoster.Post(new SetStatusAsyncDelegate(SetStatus), new object[] { newStatus, statusDescription });
			}
		}

		public StatusCode StatusCode {
			get {
				return myStatus;
			}
		}
		public StatusDescription StatusDescription {
			get {
				return myDescription;
			}
			// Replaces the description without validation and without raising StatusChangedEvent.
			set {
				myDescription = value;
			}
		}
	}

	[Serializable]
	public abstract class RefCountedStatusSource : SimpleStatusSource, RefCounted {
		public event RefCountedDisposed Disposed;

		[NonSerialized]
		private int myRefCount;

		protected abstract void dispose();

		/// <summary>
		/// A new instance starts with a count of 1, held by its creator.
		/// </summary>
		protected RefCountedStatusSource() : base(StatusCode.Ok, new SimpleStatusDescription("OK")) {
			myRefCount = 1;
		}

		protected RefCountedStatusSource(StatusCode status, StatusDescription statusDescription) : base(status, statusDescription) {
			myRefCount = 1;
		}

		/// <summary>
		/// Lets a subclass choose the starting count; with 2, two DecrementRefCount calls are
		/// needed before dispose runs.
		/// </summary>
		protected RefCountedStatusSource(int forcedRefCount) : base(StatusCode.Ok, new SimpleStatusDescription("OK")) {
			myRefCount = forcedRefCount;
		}

		protected RefCountedStatusSource(int forcedRefCount, StatusCode status, StatusDescription statusDescription) : base(status, statusDescription) {
			myRefCount = forcedRefCount;
		}

		public virtual void IncrementRefCount() {
			myRefCount++;
		}

		public virtual void DecrementRefCount() {
			myRefCount--;
			// Only the step to exactly 0 disposes, and dispose runs before Disposed listeners are
			// told.
			if (myRefCount == 0) {
				dispose();
				if (Disposed != null) {
					Disposed(this);
				}
			}
		}

		public int RefCount {
			get {
				return GetRefCount();
			}
		}

		protected int GetRefCount() {
			return myRefCount;
		}
	}
}
