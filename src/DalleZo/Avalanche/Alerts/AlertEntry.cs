/*
 * Base for serializable alert entries that holds the shared enabled flag, note and e-mail subject.
 * A change to Enabled is handed to MessageQueuePoster.Post, and the posted handler then has
 * AlertsManager connect or disconnect the entry.
 */
using System;
using System.Windows.Forms;

using DalleZo.Utility;
using Fsutil = DalleZo.Windows.Forms.Utility;
using DalleZo.Windows;


namespace DalleZo.Avalanche.Alerts
{
	[Serializable]
	public abstract class AlertEntry: IDisposable
	{
		protected const int MAX_LOG_ENTRIES = 200;

		public bool IsPlaceholder = false;
		private bool myEnabled = true;
		public string Note = "";
		public string EMailSubject = "";

		public event AlertUpdated AlertUpdatedEvent;
		
		[NonSerialized] public bool IsActive = false;	// is there a snapshot or streaming request?
		
		public bool Enabled
		{
			get
			{
				return myEnabled;
			}
			set
			{
				// Only a real change posts work, so setting the same value again does nothing.
				if (myEnabled != value)
				{
					myEnabled = value;
					MessageQueuePoster.Post( new VoidFunction(OnDelayedEnablementChanged) );
				}
			}
		}
		#region event handlers

		public abstract bool IsValid();
		public abstract void Dispose();
		public virtual void Disconnect() {}

		/// <summary>
		/// Subclasses may override this to add work, and the base connects an enabled entry and
		/// disconnects a disabled one.
		/// </summary>
		protected virtual void OnEnablementChanged()
		{
			if (Enabled)
				AlertsManager.Instance.ConnectAlertEntry(this);
			else
				AlertsManager.Instance.DisconnectAlertEntry(this);
		}

		private void OnDelayedEnablementChanged()
		{
			OnEnablementChanged();
			// The manager is told after connecting or disconnecting, and it gets myEnabled as read
			// when the posted call runs.
			AlertsManager.Instance.OnEntryEnablementChanged(this, myEnabled);
		}

		protected void OnAlertUpdated()
		{
			if (AlertUpdatedEvent != null)
				AlertUpdatedEvent( this );
		}

		#endregion
		
	} //AlertEntry
}
