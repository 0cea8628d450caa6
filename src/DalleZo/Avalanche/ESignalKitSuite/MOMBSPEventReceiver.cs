/*
 * Connects a native MultiOneMinuteBarSet pointer to managed callbacks. PostDelay queues a call
 * that passes the parent to Module1.postASYNC, and a one-minute timer calls Module1.cleanupBars.
 * Both callbacks check the pointer, so they stop acting after Dispose clears it.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	internal class MOMBSPEventReceiver : IDisposable
	{
		public unsafe MOMBSPEventReceiver( MultiOneMinuteBarSet* parent )
		{
			myParent = parent;
			// Unlike the tic-set handler, the cleanup timer starts in the constructor and runs
			// every 60000 ms until Dispose.
			myCleanupTimer = new System.Windows.Forms.Timer();
			myCleanupTimer.Interval = 60000;
			myCleanupTimer.Tick += new EventHandler( OnCleanupTimerTick );
			myCleanupTimer.Start();
		}

		public unsafe virtual void Dispose()
		{
			if ( myCleanupTimer != null )
			{
				myCleanupTimer.Stop();
				myCleanupTimer.Dispose();
				myCleanupTimer = null;
			}
			myParent = null;
		}
		public unsafe void PostDelay()
		{
			if ( myParent != null )
				MessageQueuePoster.Post( new VoidFunction( DelayedCall ) );
		}
		public unsafe void DelayedCall()
		{
			if ( myParent != null )
				Module1.postASYNC( myParent );
		}
		public unsafe void OnCleanupTimerTick( Object source, EventArgs e )
		{
			if ( myParent != null )
				Module1.cleanupBars( myParent );
		}

		unsafe MultiOneMinuteBarSet* myParent;
		System.Windows.Forms.Timer myCleanupTimer = null;
	}
}
