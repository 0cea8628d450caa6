/*
 * Connects a native BoundedTicSet pointer to managed callbacks: it posts deferred
 * backfill-complete and resubscribe calls to the message queue. After StartTimer, a one-minute
 * Windows Forms timer also passes the parent to Module1.cleanUpPendingBars. The resubscribe
 * callback and the timer tick check the parent pointer first, so once Dispose clears it they do
 * nothing. Dispose also stops and releases the timer.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	internal partial class BTSEventsHandler : IDisposable
	{
		public unsafe BTSEventsHandler( BoundedTicSet* parent )
		{
			myParent = parent;
		}
		public unsafe virtual void Dispose()
		{
			if ( myTimer != null )
			{
				myTimer.Stop();
				myTimer.Dispose();
				myTimer = null;
			}
			myParent = null;
		}
		public void StartTimer()
		{
			myTimer = new System.Windows.Forms.Timer();
			// 60000 ms, so pending-bar cleanup runs once a minute.
			myTimer.Interval = 60000;
			myTimer.Tick += new EventHandler( OnTimerTick );
			myTimer.Start();
		}
		public void StopTimer()
		{
			if ( myTimer != null )
			{
				myTimer.Stop();
				myTimer.Dispose();
				myTimer = null;
			}
		}

		public unsafe void PostDelayedBackfillComplete()
		{
			if ( myParent != null )
				MessageQueuePoster.Post( new VoidFunction( DelayedPostBackfillComplete ) );
		}
		public unsafe void PostDelayedResubscribe()
		{
			if ( myParent != null )
				MessageQueuePoster.Post( new VoidFunction( DelayedPostResubscribe ) );
		}
		public unsafe void DelayedPostResubscribe()
		{
			if ( myParent != null )
				Module1.postResubscribeASYNC( myParent );
		}
		public unsafe void OnTimerTick( Object source, EventArgs e )
		{
			if ( myParent != null )
				Module1.cleanUpPendingBars( myParent );
		}
		unsafe BoundedTicSet* myParent = null;
		System.Windows.Forms.Timer myTimer = null;
	}
}
